/*
 * Holds app-wide font, grid and tooltip defaults in static properties and applies them to windows
 * and DGrid controls. SetWindowProperties runs on a window to set its fonts and attach a fresh
 * WinProperties to Tag, which the WinExtension helpers read. It also flattens the named border
 * elements and, when the title-bar setting is on and the window is opaque, chooses between the
 * XAML title bar and a system frame. SetDGridProperties fills in row count and font only where the
 * grid, and then the grid-specific defaults, leave them unset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno
{
    public static class CommonProperties
    {
        public static double FontSize { get; set; } = 11;
        public static string FontFamily { get; set; } = "Arial";
        public static double DGridFontSize { get; set; } = 11;
        public static string DGridFontFamily { get; set; } = "Arial";
        public static int DGridRows { get; set; } = 0;
        public static int ToolTipDuration { get; set; } = 120000;
        public static string POSFile { get; set; } = "POS.POS";
        public static double DefaultFontSize
        {
            // Zero or a negative FontSize falls back to 12, so FontSize 0 gives 12.
            get { return FontSize > 0 ? FontSize : 12; }
        }

        public static void SetWindowProperties(this Window win)
        {
            win.SnapsToDevicePixels = true;

            if (FontSize > 0)
                win.FontSize = FontSize;

            if (!string.IsNullOrEmpty(FontFamily))
                win.FontFamily = new FontFamily(FontFamily);

            // Any Tag the window had before this call is replaced.
            win.Tag = new WinProperties();

            win.ResizeMode = ResizeMode.CanResizeWithGrip;

            Border WinBorder = (Border)win.FindName("Window_Border");
            Border NoBorder = (Border)win.FindName("Window_NoBorder");
            Border FullBorder = (Border)win.FindName("FullMode_Border");

            if (WinBorder != null)
                WinBorder.BorderThickness = new Thickness(0);

            if (NoBorder != null)
                NoBorder.BorderThickness = new Thickness(0);

            // A transparent window must keep WindowStyle None (WPF throws otherwise), so it keeps its own title bar.
            if (Settings.ShowWindowTitleBar && !win.AllowsTransparency)
            {
                Grid G = (Grid)win.FindName("Container_Grid");

                // A window with neither a Container_Grid nor a FullMode_Border gets the system 3D
                // frame.
                if (G == null && FullBorder == null)
                    win.WindowStyle = WindowStyle.ThreeDBorderWindow;

                DockPanel D = (DockPanel)win.FindName("Title_Bar");
                G = (Grid)win.FindName("Window_Grid");

                if (D != null && G != null)
                {
                    // Hides the XAML title bar and gives the window grid a 12-unit margin on the
                    // left, right and bottom, with none at the top.
                    G.Margin = new Thickness(12, 0, 12, 12);
                    D.Visibility = Visibility.Collapsed;
                }

                // Full-mode and 3D-frame windows keep their style; other bordered windows without a
                // NoBorder element become fixed-size.
                if (FullBorder == null && win.FindName("Container_Grid") != null)
                {
                    if (NoBorder != null)
                    {
                        win.ResizeMode = ResizeMode.CanResizeWithGrip;
                        win.WindowStyle = WindowStyle.None;
                    }
                    else
                    {
                        win.ResizeMode = ResizeMode.NoResize;
                        win.WindowStyle = WindowStyle.SingleBorderWindow;
                    }
                }
            }

            if (Settings.IsDark)
                DarkTheme.SetWinDarkTheme(win);
        }

        public static void SetDGridProperties(DGrid grid)
        {
            // A row count of zero means unset: DGridRows is used when positive, otherwise 5. A
            // grid that already has rows keeps them.
            if (grid.Rows == 0)
            {
                if (DGridRows > 0)
                    grid.Rows = DGridRows;
                else
                    grid.Rows = 5;
            }

            // Font size and family prefer the grid-specific defaults, then the window defaults.
            // When both are unset, the grid keeps its own.
            if (DGridFontSize > 0)
                grid.FontSize = DGridFontSize;
            else if (FontSize > 0)
                grid.FontSize = FontSize;

            if (!string.IsNullOrEmpty(DGridFontFamily))
                grid.FontFamily = new FontFamily(DGridFontFamily);
            else if (!string.IsNullOrEmpty(FontFamily))
                grid.FontFamily = new FontFamily(FontFamily);
        }
    }
}
