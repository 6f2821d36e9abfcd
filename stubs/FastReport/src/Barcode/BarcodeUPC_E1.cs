// Stand-in for FastReport's BarcodeUPC_E1: the UPC-E1 symbology.
namespace FastReport.Barcode
{
    public class BarcodeUPC_E1 : BarcodeBase
    {
    }
}
