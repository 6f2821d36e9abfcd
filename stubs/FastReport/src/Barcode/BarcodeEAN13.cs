// Stand-in for FastReport's BarcodeEAN13: the EAN-13 symbology.
namespace FastReport.Barcode
{
    public class BarcodeEAN13 : BarcodeBase
    {
    }
}
