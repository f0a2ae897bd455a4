/*
 * Lists the images stored in ONEX.IMAGE, shows the selected one and lets the user add or remove
 * images. The list is read from the table ordered by name into an observable collection bound to
 * ImageList. Each image is downloaded by name to the local data path and loaded from there into
 * Picture. Add and Remove call stored procedures and then reload the whole list. ImageData is
 * created in Window_Loaded, so GetImages must not run before load.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace Dorleno.Printing
{	
	public partial class Images : System.Windows.Window
	{	
        /// <summary>
        /// Cleared while GetImages refills the list so Image_Changed does not draw during the
        /// reload; GetImages draws once itself at the end.
        /// </summary>
        private bool Started = false;

        /// <summary>
        /// Created and bound to ImageList in Window_Loaded; GetImages clears and refills it.
        /// </summary>
        public ObservableCollection<ImageData> ImageData;

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
            ImageData = new ObservableCollection<ImageData>();
            ImageList.ItemsSource = ImageData;
			GetImages();
        }

		public Images()
		{
			InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// ID picks the row to reselect after reloading; 0 or an ID not in the table leaves index
        /// 0. Example: a new image with ID 12 that sorts third gives Index 2.
        /// </summary>
        public void GetImages(int ID = 0)
        {
            int Index = 0;

            Started = false;

            ImageData.Clear();
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT ID, NAME FROM ONEX.IMAGE ORDER BY NAME;", Connection);
                DataSet ImageSet = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                _ = Adapter.Fill(ImageSet, "T");
                DataTable Images = ImageSet.Tables["T"];

                for (int ctr = 0; ctr < Images.Rows.Count; ctr++)
                {
                    ImageData Image = new ImageData
                    {
                        ID = (int)Images.Rows[ctr]["ID"],
                        Name = (string)Images.Rows[ctr]["NAME"]
                    };

                    ImageData.Add(Image);
                    if (Image.ID == ID)
                    {
                        Index = ctr;
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // Restored in finally, so drawing is re-enabled even after a failed load.
                Started = true;
            }

            // An empty list leaves no selection, and DrawImage then just clears the picture.
            if (ImageList.Items.Count > 0)
            {
                ImageList.SelectedIndex = Index;
            }

            DrawImage();
            ImageList.Focus();
        }

        private void Add_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            // Only a non-empty path is saved, and only a positive ID from SaveImage triggers a
            // reload that selects the new image.
            string FileName = Utility.FileExplorer(this, true);
            if (!string.IsNullOrEmpty(FileName))
            {
                int ID = SaveImage(FileName);
                if (ID > 0)
                {
                    GetImages(ID);
                }
            }
        }

		/// <summary>
		/// Reads the whole file into memory and stores it under its file name without the
		/// directory. Returns the new ID, or 0 when any step failed.
		/// </summary>
		public int SaveImage(string FileName)
		{
			int ID = 0;
			SqlConnection Connection = null;

			try
			{
				FileInfo File = new FileInfo(FileName);
				FileStream fs = System.IO.File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

				// The length is cast to int so the whole file is read with one ReadBytes call.
				int Length = (int)fs.Length; 
				BinaryReader br = new BinaryReader(fs);
				byte[] Data = br.ReadBytes(Length);
				br.Close();
				fs.Close();

				Connection = ConnectionString.GetConnection();
				SqlCommand Command = new SqlCommand("EXEC ONEX.SAVEIMAGE @OPERATOR, @SESSION, @NAME, @DATA, @NID OUTPUT", Connection);
				Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@NAME", File.Name);
                // The VarBinary parameter size is set to the file length.
                Command.Parameters.Add("@DATA", SqlDbType.VarBinary, Length).Value = Data;
				Command.Parameters.Add("@NID", SqlDbType.Int);
				Command.Parameters["@NID"].Direction = ParameterDirection.Output;
				Command.ExecuteNonQuery();
				ID = (int)Command.Parameters["@NID"].Value;
                // Called with the same file name that DrawImage later downloads and looks up under
                // DataPath.
                Dorleno.ImageData.DownloadImage(File.Name);
            }
            catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
			}
			return ID;
		}

		private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Close();
		}

		private void Image_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if(Started)
			{
				DrawImage();
			}
		}

        /// <summary>
        /// The picture is cleared first, so it stays empty when nothing is selected, the local file
        /// is missing, or loading throws.
        /// </summary>
        public void DrawImage()
        {
            Picture.Source = null;
            if (ImageList.Items.Count > 0 && ImageList.SelectedIndex >= 0)
            {
                try
                {
                    Dorleno.ImageData.DownloadImage(((ImageData)ImageList.SelectedItem).Name);
                    // Example: DataPath "D:\Data" and name "logo.png" give "D:\Data\logo.png".
                    string FileName = Settings.Global.DataPath + "\\" + ((ImageData)ImageList.SelectedItem).Name;

                    if (File.Exists(FileName) == true)
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        // UriSource must be set between BeginInit and EndInit.
                        bitmapImage.BeginInit();
                        bitmapImage.UriSource = new Uri(FileName, UriKind.RelativeOrAbsolute);
                        bitmapImage.EndInit();

                        Picture.Source = bitmapImage;
                    }
                    else
                    {
                        Picture.Source = null;
                    }
                }

                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        private void Remove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Images are removed by name, not ID; after a successful removal the list reloads with
            // the first image selected.
            if (ImageList.Items.Count > 0 && ImageList.SelectedIndex >= 0)
            {
                string Name = ((ImageData)ImageList.SelectedItem).Name;

                if (AlertBox.MessageBoxEx("Image : " + Name + "\nRemove this image ?", "Remove Image", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    bool Removed = false;
                    SqlConnection Connection = null;

                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new SqlCommand("EXEC ONEX.REMOVEIMAGE @OPERATOR, @SESSION, @NAME", Connection);
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@NAME", Name);
                        Command.ExecuteNonQuery();
                        Removed = true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                    if (Removed == true)
                    {
                        GetImages();
                    }
                }
            }
        }
	}
}
