// Stand-in for FastReport's Barcode128: the Code 128 symbology.
namespace FastReport.Barcode
{
    public class Barcode128 : BarcodeBase
    {
    }
}
