// Stand-in for FastReport's Barcode39: the Code 39 symbology.
namespace FastReport.Barcode
{
    public class Barcode39 : BarcodeBase
    {
    }
}
