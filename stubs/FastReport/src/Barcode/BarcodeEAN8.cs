// Stand-in for FastReport's BarcodeEAN8: the EAN-8 symbology.
namespace FastReport.Barcode
{
    public class BarcodeEAN8 : BarcodeBase
    {
    }
}
