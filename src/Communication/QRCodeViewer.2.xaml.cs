/*
 * Shows the QR code for QRCodeText, which the caller sets before the window loads. On load,
 * QRCodeHelper returns an image stream that is wrapped in a BitmapImage and shown. The stream is
 * kept in M and disposed when the window closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Dorleno.Communication
{
    public partial class QRCodeViewer : Window
    {
        public string QRCodeText = "";

        public QRCodeViewer()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Kept as a field so the stream stays open while the image is in use; it is disposed in
        /// Window_Closing.
        /// </summary>
        private MemoryStream M;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null stream leaves the image empty without an error.
                M = QRCodeHelper.GetQRCodeImage(QRCodeText.Trim());
                if (M != null)
                {
                    BitmapImage Image = new();
                    Image.BeginInit();
                    Image.StreamSource = M;
                    Image.EndInit();
                    QRCode.Source = Image;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (M != null)
            {
                M.Dispose(); // Dispose MemoryStream
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
