// Stand-in for FastReport's Barcode2of5Interleaved: the Interleaved 2 of 5 symbology.
namespace FastReport.Barcode
{
    public class Barcode2of5Interleaved : BarcodeBase
    {
    }
}
