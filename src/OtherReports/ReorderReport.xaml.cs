using System.Windows;
using System.Windows.Controls;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for ReorderReport.xaml
    /// </summary>
    public partial class ReorderReport : Window
    {
    }
}
