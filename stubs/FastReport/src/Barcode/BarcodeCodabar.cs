// Stand-in for FastReport's BarcodeCodabar: the Codabar symbology.
namespace FastReport.Barcode
{
    public class BarcodeCodabar : BarcodeBase
    {
    }
}
