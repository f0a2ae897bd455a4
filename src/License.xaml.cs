/*
 * License window: the constructor loads its markup and applies the shared window settings, each
 * hyperlink opens its NavigateUri through the shell's default handler, and the Exit handler closes
 * the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;

namespace Dorleno
{
public partial class License : Window
{
    public License()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void Link_Click(object sender, RoutedEventArgs e) 
    {
        Process.Start(new ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()) { UseShellExecute = true });
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
}
