// Stand-in for FastReport's BarcodeUPC_E0: the UPC-E0 symbology.
namespace FastReport.Barcode
{
    public class BarcodeUPC_E0 : BarcodeBase
    {
    }
}
