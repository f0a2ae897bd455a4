/*
 * Edits one item row of a goods or service entry in a modal window driven by the shared Params
 * object, which the caller fills before showing it and reads back afterward. On load, a positive
 * Params.ID switches to edit mode, and GetData fills the fields from the item row joined to its
 * info row; otherwise the window starts empty as a new entry. Save_Click sends every field to a
 * stored procedure, copies a newly issued ID into Params.ID and sets Params.Done so the caller can
 * refresh. The picture field can be previewed, or filled from an image upload dialog.
 */
using Dorleno.Imports;
using Dorleno.Printing;
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for NewEditItem.xaml
    /// </summary>
    public partial class NewEditItem : Window
    {
        /// <summary>
        /// Shared with the caller: it is read for ID, Name, Type and Goods, and written back with
        /// ID and Done after a save, so it must be assigned before the window loads.
        /// </summary>
        public IOParams Params; //I/O Parameters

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
                // Type "S" shows the service icon; any other value, including null, shows the
                // goods icon.
                GoodsIcon.IconType = Params.Type == "S" ? IconType.Service : IconType.Goods;
                // Zero or negative IDs take the new-entry path; only positive IDs load a stored
                // row.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;    //Forms and Dialog Title.
                    GetData();
                }
                else
                {
                    Title = "New " + Title;     //Forms and Dialog Title.
                    // A new entry has no stored picture yet, so the image control is hidden.
                    Image.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex) { this.Invalidate(); ExceptionMessage.ShowError(ex, Title); }
            // Runs even after a load error, so the name field gets focus in both modes.
            ItemName.Focus();
        }
        /// <summary>
        /// GetData catches and shows its own errors with the window title as caption, so a failed
        /// load never reaches the catch in Window_Loaded.
        /// </summary>
        public void GetData()
        {
            SqlConnection OXconnection = null;
            try
            {
                // Populate data from SQL queryer result set.
                OXconnection = ConnectionString.GetConnection();
                SqlCommand OCommand = new SqlCommand("SELECT I.NAME, I.CODE, I.MANDATE, I.EXPDATE, I.DOCUMENT, I.PICTURE, I.ACTIVE, F.DESCRIPTION, F.UDESCRIPTION FROM ONEX." + "ITEM" + " AS I INNER JOIN ONEX." + "ITEMINFO" + " AS F ON I.ID = F.ITEM WHERE I.ID = @ID;", OXconnection);
                OCommand.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ODataSet = new DataSet();
                SqlDataAdapter ODataAdapter = new SqlDataAdapter(OCommand);
                ODataAdapter.Fill(ODataSet, "T");
                DataTable ODataTable = ODataSet.Tables["T"];
                // Exactly one joined row is required; any other count, including an item with no
                // matching ITEMINFO row under the inner join, shows the "not available" message.
                if (ODataTable.Rows.Count == 1)
                {
                    DataRow ORow = ODataTable.Rows[0];
                    // These string casts expect non-null columns; a NULL throws, the error is
                    // shown, and the fields after it stay unfilled.
                    ItemName.Text = (string)ORow["NAME"];
                    ItemCode.Text = (string)ORow["CODE"];
                    // Both dates are optional: a NULL column leaves the date control as it was.
                    if (ORow["MANDATE"] != DBNull.Value) ManDate.Date = (DateTime)ORow["MANDATE"];
                    if (ORow["EXPDATE"] != DBNull.Value) ExpDate.Date = (DateTime)ORow["EXPDATE"];
                    Document.Text = (string)ORow["DOCUMENT"];
                    Description.Text = (string)ORow["DESCRIPTION"];
                    LocalDescription.Text = (string)ORow["UDESCRIPTION"];
                    Picture.Text = (string)ORow["PICTURE"];
                    // Only "Y" checks the box; any other stored value leaves it unchecked.
                    Active.IsChecked = (string)ORow["ACTIVE"] == "Y" ? true : false;
                }
                else throw new DorlenoException("Selected unit is not available now !");
            }
            catch (Exception ex) { this.Invalidate(); ExceptionMessage.ShowError(ex, Title); }
            finally { ConnectionString.CloseConnection(OXconnection); }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            //Close window on mouse button click.
            Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent to the database unless the window's validation passes.
            if (this.IsValid())
            {
                SqlConnection OXconnection = null;
                try
                {
                    //Validated user inputs.
                    string tItemName = Utility.GetValidatedSQLText(ItemName.Text).Trim();
                    string tItemCode = Utility.GetValidatedSQLText(ItemCode.Text).Trim();
                    // Name and code are checked after cleaning and trimming, so input of spaces
                    // alone is rejected before a connection is opened.
                    if (string.IsNullOrEmpty(tItemName) || string.IsNullOrEmpty(tItemCode)) throw new DorlenoException("Name or Serial Number is empty !");

                    OXconnection = ConnectionString.GetConnection();
                    SqlCommand OCommand = new SqlCommand("EXEC ONEX." + "NEWEDITITEM" + " @OPERATOR, @SESSION, @GOODS, @ID, @NAME, @CODE, @MANDATE, @EXPDATE, @DOCUMENT, @DESCRIPTION, @UDESCRIPTION, @PICTURE, @ACTIVE, @NID OUTPUT; ", OXconnection);
                    OCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    OCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    OCommand.Parameters.AddWithValue("@GOODS", Params.Goods);
                    OCommand.Parameters.AddWithValue("@ID", Params.ID);
                    OCommand.Parameters.AddWithValue("@NAME", tItemName);
                    OCommand.Parameters.AddWithValue("@CODE", tItemCode);
                    // An empty date control sends SQL NULL instead of a date.
                    if (ManDate.Date != null) OCommand.Parameters.AddWithValue("@MANDATE", ManDate.Date); else OCommand.Parameters.AddWithValue("@MANDATE", DBNull.Value);
                    if (ExpDate.Date != null) OCommand.Parameters.AddWithValue("@EXPDATE", ExpDate.Date); else OCommand.Parameters.AddWithValue("@EXPDATE", DBNull.Value);
                    OCommand.Parameters.AddWithValue("@DOCUMENT", Utility.GetValidatedSQLText(Document.Text).Trim());
                    OCommand.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(Description.Text).Trim());
                    OCommand.Parameters.AddWithValue("@UDESCRIPTION", Utility.GetValidatedSQLText(LocalDescription.Text).Trim());
                    OCommand.Parameters.AddWithValue("@PICTURE", Utility.GetValidatedSQLText(Picture.Text).Trim());
                    OCommand.Parameters.AddWithValue("@ACTIVE", (bool)Active.IsChecked ? "Y" : "N");
                    // @NID is an int output parameter through which the procedure returns the
                    // row's ID.
                    OCommand.Parameters.Add("@NID", SqlDbType.Int);
                    OCommand.Parameters["@NID"].Direction = ParameterDirection.Output;
                    OCommand.ExecuteNonQuery();
                    // Example: a new item saved with ID 0 whose procedure returns @NID 57 leaves
                    // Params.ID at 57, while an edited item keeps its own ID.
                    if (Params.ID == 0) Params.ID = (int)OCommand.Parameters["@NID"].Value; //Get new ID of ItemName if it's zero (new item) from SQL execution output.
                    Params.Done = true; //So, parent form can know if user saved the record or canceled for auto refreshing.
                }
                catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
                finally { ConnectionString.CloseConnection(OXconnection); }
                // Done is set only after the procedure succeeds, so after an error the window
                // stays open with focus back on the name, unless Done was already true.
                if (Params.Done) Close(); else ItemName.Focus();
            }
        }
        private void Show_Image(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens a modal preview of the trimmed picture address, passing the current name
                // as EName; any failure is shown rather than rethrown.
                new WebImage() { EName = ItemName.Text, Url = Picture.Text.Trim() }.ShowDialog();
            }
            catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
        }
        private void Upload_Image(object sender, RoutedEventArgs e)
        {
            ImageLoader tData = new ImageLoader();
            tData.Owner = this;
            tData.ShowDialog();
            // An empty FileUrl keeps the existing picture path; otherwise the returned path
            // replaces it.
            if (!string.IsNullOrEmpty(tData.FileUrl)) Picture.Text = tData.FileUrl;
        }
    }
}
