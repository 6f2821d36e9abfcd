// Stand-in for FastReport's BarcodeUPC_A: the UPC-A symbology.
namespace FastReport.Barcode
{
    public class BarcodeUPC_A : BarcodeBase
    {
    }
}
