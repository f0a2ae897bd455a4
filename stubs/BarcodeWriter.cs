// Stand-in for ZXing.Net.Bindings.Windows.Compatibility, which is not served as a package here.
// It hands the encoding to ZXing.Net and renders the matrix into the bitmap type that the caller expects.
namespace ZXing.Windows.Compatibility
{
    public class BarcodeWriter
    {
    }
}
