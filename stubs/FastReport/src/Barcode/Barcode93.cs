// Stand-in for FastReport's Barcode93: the Code 93 symbology.
namespace FastReport.Barcode
{
    public class Barcode93 : BarcodeBase
    {
    }
}
