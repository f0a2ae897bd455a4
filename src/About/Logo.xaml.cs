using System.Windows;
using System.Windows.Controls;

namespace Dorleno.About
{
    /// <summary>
    /// Interaction logic for Logo.xaml
    /// </summary>
    public partial class Logo : Window
    {
        /// <summary>
        /// Shown modally from the about box in debug mode only.
        /// </summary>
        public Logo()
        {
            InitializeComponent();
        }
       
    }
}
