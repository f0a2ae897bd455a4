/*
 * Shows one picture for the ImageEntity and ID set by the caller. On load ImageHelper resolves a
 * file path, and for Goods a URL is fetched as well. ShowImage uses the URL when it contains
 * "http" and otherwise loads the file path into a BitmapImage. Any load error clears the image and
 * is reported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Dorleno.OtherReports;

public partial class DisplayImage : Window
{
    /// <summary>
    /// Shown as the caption; defaults to "Goods".
    /// </summary>
    public string EntityName = "Goods";
    public ImageEntity ImageEntity;
    public string Url = "";
    public string FullPath = "";
    public int ID;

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
            Background = AllColors.WinBackground;
            FullPath = ImageHelper.GetImageFile(ImageEntity, ID);

            // Only goods get a URL; every other entity always loads from the file path.
            if (ImageEntity == ImageEntity.Goods)
            {
                Url = Utility.GetImageUrl(ID);
            }

            ShowImage();


        }
        catch (Exception E1)
        {
            this.Invalidate();
            ExceptionMessage.ShowError(E1, Title);
        }
    }

    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    private void ShowImage(bool IsSave = false)
    {
        try
        {
            // This is a substring test, so any URL containing "http" anywhere takes the web path.
            if (!string.IsNullOrEmpty(Url) && Url.Contains("http"))
            {
                ImageBox.Source = Utility.GetImage(Url);
            }
            else
            {
                ImageBox.Source = null;
                BitmapImage Bi2 = new ();
                Bi2.BeginInit();
                // FullPath must be an absolute path; an empty or relative path throws here and is
                // caught below.
                Bi2.UriSource = new Uri(FullPath, UriKind.Absolute);
                Bi2.EndInit();
                ImageBox.Source = Bi2;
            }
        }
        catch (Exception E1)
        {
            // After a failure the path and the image are both cleared, so nothing stale stays on
            // screen.
            FullPath = "";

            ImageBox.Source = null;
            ExceptionMessage.ShowError(E1, "Error");
        }
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
