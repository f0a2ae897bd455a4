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

        private string fontName = "";
        private double fontSize = 10;

        /// <summary>
        /// The font shown or typed; an empty box gives back the font that was set.
        /// </summary>
        public string SelectedFontName
        {
            get => string.IsNullOrWhiteSpace(FontNameBox.Text) ? fontName : FontNameBox.Text.Trim();
            set { fontName = value; FontNameBox.Text = value; }
        }

        /// <summary>
        /// The size shown or typed; a box that holds no number gives back the size that was set.
        /// </summary>
        public double SelectedFontSize
        {
            get => double.TryParse(FontSizeBox.Text, out double size) && size > 0 ? size : fontSize;
            set { fontSize = value; FontSizeBox.Text = value.ToString(); }
        }
    }
}
