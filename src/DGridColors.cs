/*
 * Static brushes shared by the grid's header, footer, rows and cells. Because they are static, a
 * change affects every grid that reads them afterwards.
 */
using System.Windows;
using System.Windows.Media;

namespace Dorleno
{
    public static class DGridColors
    {
        public static Brush CanvasBackground { get; set; } = Brushes.Gainsboro;

        /// <summary>
        /// The header and footer pass the same two colors with the same points in reverse order, so
        /// the footer's shading mirrors the header's.
        /// </summary>
        public static Brush HeaderBackground = LGBrush.GetBrush(Colors.LightGray, Colors.White, new Point(0.0, 0.0), new Point(0.0, 1.0));
        public static Brush HeaderForeground = Brushes.Black;

        public static Brush FooterBackground = LGBrush.GetBrush(Colors.White, Colors.LightGray, new Point(0.0, 0.0), new Point(0.0, 1.0));
        public static Brush FooterForeground = Brushes.Black;

        public static Brush CellForeground = Brushes.Black;
        public static Brush CellBackground = Brushes.White;

        public static Brush RowForeground = Brushes.White;
        public static Brush RowBackground = Brushes.Teal;

        public static Brush RowCellForeground = Brushes.White;
        public static Brush RowCellBackground = AllColors.GridBlueBrush;

        public static Brush EvenRowForeground = Brushes.Black;
        public static Brush EvenRowBackground = Brushes.White;

        public static Brush OddRowForeground = Brushes.Black;
        /// <summary>
        /// An opaque, very light gray, so odd rows differ only slightly from the white even rows.
        /// </summary>
        public static Brush OddRowBackground = new SolidColorBrush(Color.FromArgb(255, 242, 242, 242));

        public static Brush StatusBarBackground = Brushes.White;

        public static Brush AlertForeground = Brushes.White;
        public static Brush AlertBackground = Brushes.Red;
    }
}
