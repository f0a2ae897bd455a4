/*
 * Shows a caption from EName and an image loaded from Url, and the caller sets both before the
 * window opens.
 */
using System;
using System.Security.Policy;
using System.Windows;
using System.Windows.Input;
using Dorleno.Miscellaneous;

namespace Dorleno.Printing {
    // Interaction logic for WebImage.xaml
    public partial class WebImage {
        public string Url = "";
        public string EName = "";

        public WebImage() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                Caption.Text = EName;
                Background = AllColors.WinBackground;
                ShowImage();
            } catch (Exception exception) {
                this.Invalidate();
                ExceptionMessage.ShowError(exception, Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) {
            Close();
        }

        /// <summary>
        /// An image is loaded only when Url is non-empty and contains http; otherwise the image is
        /// left as it is. A load error clears the image and is reported here, so a bad image does
        /// not stop the window from opening.
        /// </summary>
        private void ShowImage(bool IsSave = false) {
            try {
                if (!string.IsNullOrEmpty(Url) && Url.Contains("http")) {
                    ImageBox.Source = Utility.GetImage(Url);
                }
            } catch (Exception exception) {
                ImageBox.Source = null;
                ExceptionMessage.ShowError(exception, "Error");
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e) {
            Close();
        }

    }
}
