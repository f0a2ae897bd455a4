using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno.Designers
{
    /// <summary>
    /// Font name, size, bold and italic of a printed field, as the designer's FontAlign window edits them.
    /// </summary>
    public partial class FontBox : UserControl
    {
        public FontBox()
        {
            InitializeComponent();
            FontNameBox.ItemsSource = Fonts.SystemFontFamilies.Select(f => f.Source).OrderBy(f => f).ToList();
            FontSizeBox.ItemsSource = Enumerable.Range(6, 67).Select(s => s.ToString()).ToList();
        }

        public string SelectedFontName => FontNameBox.SelectedValue as string ?? FontNameBox.Text;

        public double SelectedFontSize => double.TryParse(FontSizeBox.SelectedValue as string, out double size) ? size : 10;
    }
}
