using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for WebImage.xaml
    /// </summary>
    public partial class WebImage : Window
    {
        public WebImage()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Set both before the window is shown; they are read only on Loaded.
        /// </summary>
        public string Url = "";
        public string EName = "";

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Caption.Text = EName;
                this.Background = AllColors.WinBackground;
                ShowImage(false);
            }
            catch (Exception oError)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(oError, this.Title);
            }
        }

        /// <summary>
        /// Close the window
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// IsSave is not read; the image is loaded the same way either way.
        /// </summary>
        private void ShowImage(bool IsSave = false)
        {
            try
            {
                // Only a URL containing "http" is fetched; anything else leaves the image empty
                // without an error.
                if (string.IsNullOrEmpty(Url) == false && Url.Contains("http"))
                {
                    ImageBox.Source = Utility.GetImage(Url);
                }
            }
            catch (Exception oError)
            {
                // A failed download clears any previous image before the error is shown.
                ImageBox.Source = null;
                ExceptionMessage.ShowError(oError, "Error");
            }
        }

        /// <summary>
        /// Close the window
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
