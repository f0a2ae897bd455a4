// Stand-in for Microsoft.Office.Interop.Excel. Excel is a host program that is not served as a package
// and does not run here; this file holds only the types and members that the program calls.
namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
    }
}
