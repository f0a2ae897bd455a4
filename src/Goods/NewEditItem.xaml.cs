/*
 * Shows a dialog that creates a new item or edits an existing one, driven by the IOParams object
 * the opener assigns to Params before the window loads. On load, a positive Params.ID fills the
 * form from the item and its info row through GetData; otherwise the form starts empty. Save_Click
 * sends every field to the ONEX.NEWEDITITEM procedure, stores the returned key for a new item in
 * Params.ID, sets Params.Done and closes. Show_Image and Upload_Image work on the Picture text, so
 * they see unsaved edits.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using Dorleno.Imports;
using Dorleno.Printing;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class NewEditItem : Window
    {
        /// <summary>
        /// Must be assigned before the window is shown, because Window_Loaded reads Name, Type and
        /// ID from it; after a successful save it holds the item's ID and Done is true.
        /// </summary>
        public IOParams Params = null;

        public NewEditItem() 
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsName.Text = Params.Name;
                // Type "S" shows the service icon; any other value, including null, shows the item
                // icon.
                GoodsIcon.IconType = Params.Type == "S" ? IconType.Service : IconType.Goods;

                // An ID of 0 or below means a new item; a positive ID is an existing row to edit.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                {
                    Title = "New " + Title;

                    // The Image button stays hidden for a new item and keeps its visibility only
                    // in edit mode.
                    Image.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // GetData reports its own errors, so this catch covers reading Params, for example
                // when it was never assigned.
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }

            // Focus is set outside the try block, so the name box gets focus even when loading
            // failed.
            ItemName.Focus();
        }

        public void GetData()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                // The inner join gives no row when the item has no ITEMINFO row and several when
                // it has more than one; both cases fall into the not-available error below.
                SqlCommand Command = new SqlCommand("SELECT I.NAME, I.CODE, I.MANDATE, I.EXPDATE, I.DOCUMENT, I.PICTURE, I.ACTIVE, F.DESCRIPTION, F.UDESCRIPTION " +
                    "FROM ONEX.ITEM AS I INNER JOIN ONEX.ITEMINFO AS F ON I.ID = F.ITEM WHERE I.ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);

                DataSet DS = new DataSet();

                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");

                DataTable Table = DS.Tables["T"];
                if (Table.Rows.Count == 1)
                {
                    DataRow row = Table.Rows[0];

                    ItemName.Text = (string)row["NAME"];
                    ItemCode.Text = (string)row["CODE"];
                    // A NULL date leaves its date box untouched, but the text columns are cast
                    // directly, so a NULL in any of them throws and the catch below reports it.
                    if (row["MANDATE"] != System.DBNull.Value)
                    {
                        ManDate.Date = (DateTime)row["MANDATE"];
                    }
                    if (row["EXPDATE"] != System.DBNull.Value)
                    {
                        ExpDate.Date = (DateTime)row["EXPDATE"];
                    }
                    Document.Text = (string)row["DOCUMENT"];
                    Description.Text = (string)row["DESCRIPTION"];
                    LocalDescription.Text = (string)row["UDESCRIPTION"];
                    Picture.Text = (string)row["PICTURE"];
                    // Only "Y" checks the box; Save_Click writes back "Y" or "N".
                    Active.IsChecked = (string)row["ACTIVE"] == "Y" ? true : false;
                }
                else
                {
                    throw new DorlenoException("Selected unit is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;

                try
                {
                    // The name and serial code are required after cleaning and trimming; a blank
                    // one throws into the catch below, so nothing is sent and the dialog stays
                    // open.
                    String itemname = Utility.GetValidatedSQLText(this.ItemName.Text).Trim();
                    String itemcode = Utility.GetValidatedSQLText(this.ItemCode.Text).Trim();

                    if (String.IsNullOrEmpty(itemname) || String.IsNullOrEmpty(itemcode))
                    {
                        throw new DorlenoException("Name or Serial Number is empty !");
                    }

                    Connection = ConnectionString.GetConnection();

                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITITEM @OPERATOR, @SESSION, @GOODS, @ID, @NAME, @CODE, @MANDATE, @EXPDATE, @DOCUMENT, @DESCRIPTION, @UDESCRIPTION, @PICTURE, @ACTIVE, @NID OUTPUT; ", Connection);

					Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					Command.Parameters.AddWithValue("@SESSION", Settings.Session);
					Command.Parameters.AddWithValue("@GOODS", Params.Goods);
					Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@NAME", itemname);
                    Command.Parameters.AddWithValue("@CODE", itemcode);
                    // A cleared date box sends DBNull so the procedure receives SQL NULL instead
                    // of a date.
                    if (this.ManDate.Date != null)
                    {
                        Command.Parameters.AddWithValue("@MANDATE", this.ManDate.Date);
                    }
                    else
                    {
                        Command.Parameters.AddWithValue("@MANDATE", DBNull.Value);
                    }

                    if (this.ExpDate.Date != null)
                    {
                        Command.Parameters.AddWithValue("@EXPDATE", this.ExpDate.Date);
                    }
                    else
                    {
                        Command.Parameters.AddWithValue("@EXPDATE", DBNull.Value);
                    }

                    Command.Parameters.AddWithValue("@DOCUMENT", Utility.GetValidatedSQLText(this.Document.Text).Trim());
                    Command.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(this.Description.Text).Trim());
                    Command.Parameters.AddWithValue("@UDESCRIPTION", Utility.GetValidatedSQLText(this.LocalDescription.Text).Trim());
                    Command.Parameters.AddWithValue("@PICTURE", Utility.GetValidatedSQLText(this.Picture.Text).Trim());
                    Command.Parameters.AddWithValue("@ACTIVE", this.Active.IsChecked.Value ? "Y" : "N");
                    
                    // @NID is declared as output so the procedure can return the key it assigned.
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                    Command.ExecuteNonQuery();

                    // Only a new item takes the returned key; an edit keeps its existing ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }

                    // Reached only when ExecuteNonQuery returns without throwing.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                // Done is checked after the connection is closed: success closes the dialog, and a
                // failure returns focus to the name box.
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    this.ItemName.Focus();
                }
            }
        }

        private void Show_Image(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the current name and the trimmed Picture text, so an unsaved or
                // just-uploaded address is the one shown.
                WebImage image = new WebImage()
                {
                    EName = ItemName.Text,
                    Url = Picture.Text.Trim(),
                };

                image.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Upload_Image(object sender, RoutedEventArgs e)
        {
            ImageLoader upload = new ImageLoader();
            upload.Owner = this;
            upload.ShowDialog();

            // An empty FileUrl leaves the existing Picture text as it was.
            if (!String.IsNullOrEmpty(upload.FileUrl))
            {
                Picture.Text = upload.FileUrl;
            }
        }
    }
}
