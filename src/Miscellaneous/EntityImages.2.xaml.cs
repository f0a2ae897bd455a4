/*
 * Displays the stored image for one entity record and, in edit mode, lets the user pick a
 * replacement file. On load, the image path is looked up from ImageEntity and ID and then shown.
 * Choosing a file loads it, and when that load succeeds, saves the new path for the record. The
 * caller sets ImageEntity, ID, IsEdit and optionally EntityName before showing the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for EntityImages.xaml
    /// </summary>
    public partial class EntityImages : Window
    {
        /// <summary>
        /// Text for the Entity label; it stays "Goods" unless the caller changes it.
        /// </summary>
        public string EntityName = "Goods";
        public ImageEntity ImageEntity;
        public int ID;
        /// <summary>
        /// When false, the select button is collapsed, leaving the window view-only.
        /// </summary>
        public bool IsEdit;
        public string FullPath = "";
        public EntityImages()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Entity.Content = EntityName;

            if (!IsEdit)
                SelectButton.Visibility = Visibility.Collapsed;

            FullPath = ImageHelper.GetImageFile(ImageEntity, ID);
            ShowImage();
        }

        /// <summary>
        /// IsSave is true only from Select_Click, so loading from Window_Loaded never writes
        /// anything back.
        /// </summary>
        private void ShowImage(bool IsSave=false)
        {
            if (!string.IsNullOrEmpty(FullPath))
            {
                try
                {
                    // Clearing first removes the previous picture even if the new file then fails
                    // to load.
                    ImageBox.Source = null;
                    BitmapImage source = new BitmapImage();

                    source.BeginInit();

                    // UriKind.Absolute needs a full path; a relative one throws and is handled by
                    // the catch below.
                    source.UriSource = new Uri(FullPath, UriKind.Absolute);
                    source.EndInit();
                    ImageBox.Source = source;
                }
                catch(Exception ex)
                {
                    // A load failure blanks the path, so the text below shows nothing, and skips
                    // the save so the stored path is kept.
                    FullPath = "";
                    IsSave = false;
                    ImageBox.Source = null;
                    ExceptionMessage.ShowError(ex,"Error");
                }
                GoodsImage.Text = FullPath;
            }

            // Saving runs only when loading succeeded above.
            if(IsSave)
                ImageHelper.SaveImageFile(ImageEntity,ID,FullPath);

        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty result changes nothing, so the current image and stored path stay as
            // they are.
            string img=Utility.FileExplorer(this, true, "");
            if(!string.IsNullOrEmpty(img))
            {
                FullPath = img;
                ShowImage(true);
            }
        }
    }
}
