/*
 * Shows one picture for the entity chosen by ImageEntity and ID. On load it resolves a local file
 * path and, for goods only, an image URL. ShowImage then loads from the URL when it contains http,
 * and otherwise from the local file. Any failure clears the picture and reports the error.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Dorleno.OtherReports
{ 
    public partial class DisplayImage : Window
    {
        /// <summary>
        /// Callers set ImageEntity, ID and EntityName before showing the window; Url and FullPath
        /// are filled on load.
        /// </summary>
        public ImageEntity ImageEntity = ImageEntity.Goods;
        public int ID = 0;
        public string EntityName = "Goods";
        public string Url = "";
        public string FullPath = "";

        public DisplayImage()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Caption.Text = EntityName;
                this.Background = AllColors.WinBackground;
                FullPath = ImageHelper.GetImageFile(this.ImageEntity, ID);
                if(ImageEntity == ImageEntity.Goods)
                {
                    Url = Utility.GetImageUrl(ID);
                }
                ShowImage();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void ShowImage(bool IsSave = false)
        {
            try
            {
                // Url stays empty for entities other than goods, so those always load from the
                // local file.
                if(!string.IsNullOrEmpty(Url) && Url.Contains("http"))
                {
                    ImageBox.Source = Utility.GetImage(Url);
                }
                else
                {           // ......... Again Get Image for Url = ""
                    ImageBox.Source = null;
                    BitmapImage bi = new();
                    bi.BeginInit();
                    // An absolute Uri is required. An empty or relative FullPath throws here and
                    // is handled by the catch.
                    bi.UriSource = new(FullPath, UriKind.Absolute);
                    bi.EndInit();
                    ImageBox.Source = bi;
                }
            }
            catch (Exception ex)
            {
                // Clearing FullPath leaves no stale path after a failed load.
                FullPath = "";
                ImageBox.Source = null;
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
