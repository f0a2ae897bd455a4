/*
 * Shows the QR code for QRCodeText, which the caller sets before the window loads. On load
 * QRCodeHelper returns the image as a MemoryStream, which becomes the source of a BitmapImage. The
 * stream is kept in M while the window is open and disposed when it closes.
 */
namespace Dorleno.Communication;

using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.QrCode;
/// <summary>
/// Interaction logic for QRCodeViewer.xaml
/// </summary>
public partial class QRCodeViewer : Window
{
    public string QRCodeText = "";
    private MemoryStream M;
    public QRCodeViewer()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // The text is trimmed first; a null stream leaves the image empty without an error.
            M = QRCodeHelper.GetQRCodeImage(QRCodeText.Trim());
            if (M != null)
            {
                BitmapImage bImg = new();
                bImg.BeginInit();
                bImg.StreamSource = M;
                bImg.EndInit();
                QRCode.Source = bImg;
            }
        }
        catch (Exception error)
        {
            Dorleno.ExceptionMessage.ShowError(error, Title);
        }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        if (M != null)
        {
            M.Dispose();
        }
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
