// Stand-in for FastReport's BarcodeBase: the symbology a barcode object draws.
namespace FastReport.Barcode
{
    public abstract class BarcodeBase
    {
    }
}
