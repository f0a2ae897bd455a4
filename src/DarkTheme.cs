/*
 * Holds a dark palette as static brushes and applies it to the shared AllColors and DGridColors
 * fields and to the application's LabelBrush resource. The palette is applied only when a marker
 * file exists in the working directory. SetDarkTheme sets the IsDark flag from that file and then
 * calls SetDarkResources, which applies the palette at most once per process, guarded by
 * IsSetDarkResources. SetWinDarkTheme runs per window: it attempts the same one-time apply, then
 * paints whichever of four named borders the window contains with AllColors.WinBackground. The
 * assignments replace the shared fields, so anything that read an old brush reference earlier
 * keeps that old brush.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno;

public static class DarkTheme
{
	/// <summary>
	/// This is a relative path, so File.Exists resolves it against the process's current directory;
	/// only the file's existence matters, and its contents are never read.
	/// </summary>
	public static string FileName = "Theme.Dark";

	public static SolidColorBrush UltraLight { get; set; } = new SolidColorBrush(Color.FromArgb(255, 48, 48, 48));

	/// <summary>
	/// Light, Medium, Dark, ToolBar and GridColor are pure black and differ only in alpha (208,
	/// 210, 228, 240 and 32 of 255), so content behind them shows through by varying amounts.
	/// </summary>
	public static SolidColorBrush Light { get; set; } = new SolidColorBrush(Color.FromArgb(208, 0, 0, 0));

	public static SolidColorBrush Medium { get; set; } = new SolidColorBrush(Color.FromArgb(210, 0, 0, 0));

	public static SolidColorBrush Dark { get; set; } = new SolidColorBrush(Color.FromArgb(228, 0, 0, 0));

	public static SolidColorBrush FullDark { get; set; } = new SolidColorBrush(Color.FromArgb(255, 24, 24, 24));

	public static SolidColorBrush GridColor { get; set; } = new SolidColorBrush(Color.FromArgb(32, 0, 0, 0));

	public static SolidColorBrush EvenRow { get; set; } = new SolidColorBrush(Color.FromArgb(144, 24, 24, 24));

	public static SolidColorBrush OddRow { get; set; } = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));

	/// <summary>
	/// Captures whatever brush AllColors.GridBlueBrush references when this class is first
	/// initialised; reassigning that AllColors field later does not change Cell.
	/// </summary>
	public static SolidColorBrush Cell { get; set; } = AllColors.GridBlueBrush;

	public static SolidColorBrush Row { get; set; } = AllColors.DarkColorBrush;

	public static SolidColorBrush HeaderFooter { get; set; } = new SolidColorBrush(Color.FromArgb(255, 20, 23, 43));

	public static SolidColorBrush ToolBar { get; set; } = new SolidColorBrush(Color.FromArgb(240, 0, 0, 0));

	/// <summary>
	/// Header and footer use the same two greys (48 and 24) and the same points (0,0) and (0,1),
	/// with the colour order reversed, so each mirrors the other.
	/// </summary>
	public static Brush HeaderBackground = LGBrush.GetBrush(Color.FromArgb(255, 48, 48, 48), Color.FromArgb(255, 24, 24, 24), new Point(0.0, 0.0), new Point(0.0, 1.0));

	public static Brush FooterBackground = LGBrush.GetBrush(Color.FromArgb(255, 24, 24, 24), Color.FromArgb(255, 48, 48, 48), new Point(0.0, 0.0), new Point(0.0, 1.0));

	public static Color WhiteSmokeColor = Color.FromArgb(255, 210, 210, 210);

	public static SolidColorBrush WhiteSmokeBrush = new SolidColorBrush(WhiteSmokeColor);

	/// <summary>
	/// Set once the palette has been applied and never reset here, so later calls to
	/// SetDarkResources do nothing even if Settings.IsDark changes.
	/// </summary>
	public static bool IsSetDarkResources = false;

	public static void SetDarkTheme()
	{
		// Overwrites IsDark on every call; deleting the file makes it false, but colours already
		// applied remain because the guard in SetDarkResources is never cleared.
		Settings.IsDark = File.Exists(FileName);
		SetDarkResources();
	}

	/// <summary>
	/// Returns true only on the single call that actually applies the palette, and false when dark
	/// mode is off or already applied; SetWinDarkTheme uses this to decide whether to refresh
	/// layout.
	/// </summary>
	public static bool SetDarkResources()
	{
		bool result = false;
		if (Settings.IsDark && !IsSetDarkResources)
		{
			// The ResourceDictionary indexer yields null for a missing key, so this replaces an
			// existing LabelBrush resource but never adds one.
			if (Application.Current.Resources["LabelBrush"] != null)
			{
				Application.Current.Resources["LabelBrush"] = WhiteSmokeBrush;
			}
			// LabelBrush must be set before the DGridColors foregrounds below, which read it;
			// moving these two lines down would give the grids the previous label brush.
			AllColors.LabelColor = WhiteSmokeColor;
			AllColors.LabelBrush = WhiteSmokeBrush;
			DGridColors.HeaderBackground = HeaderBackground;
			DGridColors.HeaderForeground = AllColors.LabelBrush;
			DGridColors.FooterBackground = FooterBackground;
			DGridColors.FooterForeground = AllColors.LabelBrush;
			DGridColors.CellForeground = AllColors.LabelBrush;
			DGridColors.CellBackground = Brushes.DarkOliveGreen;
			DGridColors.RowForeground = Brushes.White;
			DGridColors.RowBackground = Row;
			DGridColors.RowCellForeground = AllColors.LabelBrush;
			DGridColors.RowCellBackground = Cell;
			DGridColors.EvenRowForeground = AllColors.LabelBrush;
			DGridColors.EvenRowBackground = EvenRow;
			DGridColors.OddRowForeground = AllColors.LabelBrush;
			DGridColors.OddRowBackground = OddRow;
			DGridColors.CanvasBackground = GridColor;
			DGridColors.StatusBarBackground = ToolBar;
			AllColors.CheckBorderBrush = WhiteSmokeBrush;
			AllColors.CheckStroke = WhiteSmokeBrush;
			AllColors.TextBoxBackground = Brushes.Black;
			AllColors.CheckBackground = Brushes.Black;
			AllColors.RadioEllipse = WhiteSmokeBrush;
			AllColors.ButtonForeground = WhiteSmokeBrush;
			AllColors.ButtonBackground = UltraLight;
			AllColors.BorderBrush = Brushes.DarkSlateGray;
			AllColors.ButtonBorderBrush = Brushes.DarkSlateGray;
			AllColors.BorderBackground = Brushes.Black;
			AllColors.ExpanderBackground = UltraLight;
			AllColors.BlueText = Brushes.DodgerBlue;
			AllColors.SaddleBrown = Settings.Global.LabelBrush;
			AllColors.DarkSlateGray = Brushes.LightGray;
			AllColors.WinBackground = AllColors.Dark;
			// White and Black receive opposite brushes, so anything drawn with AllColors.White now
			// paints black, and the reverse.
			AllColors.White = Brushes.Black;
			AllColors.Black = Brushes.White;
			AllColors.Selected = Brushes.Chocolate;
			AllColors.DisabledForeground = Brushes.DarkSlateGray;
			AllColors.DisabledBackground = Brushes.Black;
			AllColors.GhostWhite = Color.FromArgb(255, 40, 40, 40);
			AllColors.ControlForeground = AllColors.LabelBrush;
			AllColors.ControlBackground = Brushes.Black;
			AllColors.SelectedForeground = Brushes.White;
			AllColors.SelectedBackground = Light;
			AllColors.MenuBackground = Brushes.Black;
			AllColors.ToggleBackground = UltraLight;
			AllColors.DocumentCaption = Colors.DodgerBlue;
			AllColors.ButtonSelectedBackground = Brushes.Black;
			AllColors.ButtonSelectedForeground = Brushes.White;
			AllColors.ComboBorder = Brushes.DarkSlateGray;
			AllColors.ComboBackground = UltraLight;
			AllColors.ComboPopupBackground = Brushes.Black;
			AllColors.ComboForeground = WhiteSmokeBrush;
			AllColors.ComboItemHighlight = UltraLight;
			AllColors.MenuItemHighlight = UltraLight;
			AllColors.HighlightTextBoxBrush = Brushes.Khaki;
			AllColors.GeneralHighlight = Brushes.DodgerBlue;
			AllColors.GoldenBrush = Brushes.Goldenrod;
			AllColors.GreenBrush = Brushes.Lime;
			AllColors.HighlightText = Brushes.CadetBlue;
			// Reads the GoldenBrush assigned just above, so InnerBrush and EntityNameColor both
			// become Goldenrod; this depends on that order.
			AllColors.InnerBrush = AllColors.GoldenBrush;
			AllColors.EntityNameColor = AllColors.GoldenBrush;
			AllColors.HighlightTextBoxColor = WhiteSmokeColor;
			AllColors.BlueHighlight = new SolidColorBrush(Color.FromArgb(255, 78, 167, 245));
			IsSetDarkResources = true;
			result = true;
		}
		return result;
	}

	public static void SetWinDarkTheme(Window win)
	{
		// The direct cast throws InvalidCastException if a named element exists but is not a
		// Border; FindName returns null when the name is absent.
		Border border = (Border)win.FindName("Window_Border");
		Border border2 = (Border)win.FindName("Window_NoBorder");
		Border border3 = (Border)win.FindName("Dark_Border");
		Border border4 = (Border)win.FindName("FullMode_Border");
		// A window with none of the four borders is left untouched and does not trigger the
		// palette apply.
		if (border == null && border3 == null && border4 == null && border2 == null)
		{
			return;
		}
		if (SetDarkResources())
		{
			// Only the first window to reach this point after dark mode is enabled forces a layout
			// pass.
			win.UpdateLayout();
		}
		// These border changes run on every call, whether dark mode is on or not, using whatever
		// AllColors.WinBackground currently holds; each of the first three borders also disables
		// window resizing.
		if (border != null)
		{
			border.BorderThickness = new Thickness(1.0);
			border.Background = AllColors.WinBackground;
			win.ResizeMode = ResizeMode.NoResize;
		}
		if (border2 != null)
		{
			border2.BorderThickness = new Thickness(1.0);
			border2.Background = AllColors.WinBackground;
			win.ResizeMode = ResizeMode.NoResize;
		}
		if (border3 != null)
		{
			border3.BorderThickness = new Thickness(1.0);
			border3.Background = AllColors.WinBackground;
			win.ResizeMode = ResizeMode.NoResize;
		}
		if (border4 != null)
		{
			// FullMode_Border gets no outline and leaves the window's ResizeMode unchanged.
			border4.BorderThickness = new Thickness(0.0);
			border4.Background = AllColors.WinBackground;
		}
	}
}
