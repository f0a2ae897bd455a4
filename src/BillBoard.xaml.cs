/*
 * User control that shows a caption, a subcaption and body text set by its callers, painted with
 * the window background colour and the fixed-width font from settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno;

public partial class BillBoard : UserControl
{
    public BillBoard()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        Background = AllColors.WinBackground;
        ContentText.FontFamily = new FontFamily(Settings.FixedFont);
    }

    public void SetText(string text)
    {
        ContentText.Text = text;
    }

    public void SetCaption(string text)
    {
        Caption.Text = text;
    }

    public void SetSubCaption(string text)
    {
        SubCaption.Text = text;
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        // Only hides the control, so callers can set new text and show it again.
        Visibility = Visibility.Hidden;
    }
}
