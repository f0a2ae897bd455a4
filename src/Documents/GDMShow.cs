/*
 * Shows a goods item's description texts and images in two lists. Window_Loaded binds empty
 * collections to the lists and starts GetDataAsync, which runs one query for descriptions and one
 * for images, fills the collections and then shows the first entry of each. The Started flag keeps
 * the selection handlers idle while loading. Afterwards, picking an entry in either list shows
 * that entry's Description as text or as an image. The window is disabled behind a wait indicator
 * while data loads.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class GDMShow : Window
    {
        public IOParams Params;

        #region "-  Collections -"
        private ObservableCollection<GeneralClass> Images;
        private ObservableCollection<GeneralClass> Descriptions;
        #endregion

        public GenBox G;
        /// <summary>
        /// False while GetDataAsync loads, so selection changes raised as items are added are
        /// ignored. It is set back to true at the end, even after a failure.
        /// </summary>
        private bool Started;

        public GDMShow()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Caption.Text = this.Params.GoodsName;

                this.Images = new ObservableCollection<GeneralClass>();
                this.ImageList.ItemsSource = this.Images;

                this.Descriptions = new ObservableCollection<GeneralClass>();
                this.DecList.ItemsSource = this.Descriptions;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Not awaited: Window_Loaded returns at the first await inside, the returned bool is
            // dropped, and errors are reported inside GetDataAsync.
            this.GetDataAsync();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// StopWait undoes each step, and GetDataAsync pairs the two in its try and finally.
        /// </summary>
        private void StartWait()
        {
            this.Message.Visibility = Visibility.Visible;

            this.Wait.StartWait();
            this.IsEnabled = false;
        }

        private void StopWait()
        {

            this.Wait.StopWait();
            this.Message.Visibility = Visibility.Hidden;

            this.IsEnabled = true;
        }

        public async Task<bool> GetDataAsync()
        {
            var Result = false;

            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                this.StartWait();
                this.Started = false;

                // The first SELECT gives a row named Default from the goods' long text, and the
                // second adds its type D rows; UNION also removes duplicate rows.
                String SQL = "SELECT 'Default' AS HEADER, I.LONGTEXT AS DECIMG FROM ONEX.GOODSINFO AS I WHERE GOODS = @GOODS" +
                    " UNION" +
                    " SELECT HEADER, DECIMG FROM ONEX.GOODSDECIMG WHERE TYPE = 'D' AND GOODS = @GOODS;";

                Connection = await ConnectionString.GetConnectionAsync();
                var Command = new Microsoft.Data.SqlClient.SqlCommand(SQL, Connection);

                // A timeout of 0 lets the query run without a time limit.
                Command.CommandTimeout = 0;
                Command.Parameters.AddWithValue("@GOODS", this.Params.Goods);

                var adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                var Table = await AsyncSQL.GetTable(adapter);

                foreach (DataRow Row in Table.Rows)
                {
                    var Img = new GeneralClass();

                    // The HEADER cast throws if the column is DBNull. The catch then reports it, and the
                    // rows added so far stay in the list. A DBNull DECIMG becomes an empty string.
                    Img.Name = (String)Row["HEADER"];
                    Img.Description = Convert.ToString(Row["DECIMG"]);

                    this.Descriptions.Add(Img);
                }

                SQL = "SELECT 'Default' AS HEADER, G.PICTURE AS DECIMG FROM ONEX.GOODS AS G WHERE ID = @GOODS" +
                    " UNION" +
                    " SELECT HEADER, DECIMG FROM ONEX.GOODSDECIMG WHERE TYPE = 'I' AND GOODS = @GOODS;";

                Command.CommandText = SQL;
                Command.Parameters.Clear();
                Command.Parameters.AddWithValue("@GOODS", this.Params.Goods);

                adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                Table = await AsyncSQL.GetTable(adapter);

                foreach (DataRow Row in Table.Rows)
                {
                    var Img = new GeneralClass();

                    Img.Name = (String)Row["HEADER"];
                    Img.Description = Convert.ToString(Row["DECIMG"]);

                    this.Images.Add(Img);
                }

                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs on success and failure, so the connection is closed and the window
                // re-enabled even when a query or a row cast throws.
                ConnectionString.CloseConnection(Connection);
                this.StopWait();
            }

            // Started is still false here, so the first item of each list is selected and shown
            // directly; after a failure nothing is preselected.
            if (Result)
            {
                if (this.Images.Count > 0)
                {
                    this.ImageList.SelectedIndex = 0;
                    this.ChangeImage();
                }

                if (this.Descriptions.Count > 0)
                {
                    this.DecList.SelectedIndex = 0;
                    this.ChangeDescription();
                }
            }

            this.Started = true;

            return Result;
        }

        private void Image_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (this.Started) this.ChangeImage();
        }

        private void ChangeImage()
        {
            if (this.Images.Count > 0) this.ShowImage(this.Images[this.ImageList.SelectedIndex].Description);
        }

        private void Description_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (this.Started) this.ChangeDescription();
        }

        private void ChangeDescription()
        {
            if (this.Descriptions.Count > 0) this.Description.Text = this.Descriptions[this.DecList.SelectedIndex].Description;
        }

        private void ShowImage(String Url)
        {
            // Errors are shown but not rethrown, so a bad image leaves the previous one displayed.
            try
            {
                this.ImageBox.Source = Utility.GetImage(Url);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }
    }
}
