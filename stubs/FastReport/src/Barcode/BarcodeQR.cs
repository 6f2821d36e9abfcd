// Stand-in for FastReport's BarcodeQR: the QR code symbology.
namespace FastReport.Barcode
{
    public class BarcodeQR : BarcodeBase
    {
    }
}
