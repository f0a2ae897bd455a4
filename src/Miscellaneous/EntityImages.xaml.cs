/*
 * Shows the image stored for one record and, in edit mode, lets the user pick a replacement file,
 * display it and save it for that record. The caller sets ImageEntity, ID, IsEdit and EntityName
 * before showing the window. Window_Loaded gets the stored path through ImageHelper, and both
 * loading and selecting go through ShowImage, which loads the bitmap and, when asked, saves the
 * path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Dorleno.Miscellaneous
{
    public partial class EntityImages : Window
    {
        public ImageEntity ImageEntity;
        public int ID;
        public bool IsEdit;
        public string EntityName = "Goods";
        public string FullPath = "";

        public EntityImages()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Entity.Content = EntityName;
            // Hiding Select in view mode leaves no way to reach ShowImage(true), so nothing can be
            // saved.
            if (IsEdit == false)
            {
                SelectButton.Visibility = Visibility.Collapsed;
            }
            FullPath = ImageHelper.GetImageFile(ImageEntity, ID);
            ShowImage();
        }

        /// <summary>
        /// An empty FullPath skips loading and leaves the path text unchanged. A failed load clears
        /// FullPath and the path text, and skips the save so the stored path is kept.
        /// </summary>
        private void ShowImage(bool IsSave = false)
        {
            if (!string.IsNullOrEmpty(FullPath))
            {
                try
                {
                    ImageBox.Source = null;
                    var Bitmap = new BitmapImage();
                    Bitmap.BeginInit();
                    Bitmap.UriSource = new Uri(FullPath, UriKind.Absolute);
                    Bitmap.EndInit();
                    ImageBox.Source = Bitmap;
                }
                catch (Exception ex)
                {
                    FullPath = "";
                    IsSave = false;
                    ImageBox.Source = null;
                    ExceptionMessage.ShowError(ex, "Error");
                }
                GoodsImage.Text = FullPath;
            }
            if (IsSave)
            {
                ImageHelper.SaveImageFile(ImageEntity, ID, FullPath);
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            string _FullPath = Utility.FileExplorer(this, true, "");
            // An empty result leaves the current image and path as they were and saves nothing.
            if (!string.IsNullOrEmpty(_FullPath))
            {
                FullPath = _FullPath;
                ShowImage(true);
            }
        }
    }
}
