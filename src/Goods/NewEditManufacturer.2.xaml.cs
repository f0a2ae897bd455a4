/*
 * Creates or renames a manufacturer record in a modal window that shares the Params object with
 * its caller. On load, a positive Params.ID loads the stored name and short name through GetData;
 * otherwise the window starts blank as a new entry. Save_Click requires a non-empty name, passes
 * both fields to a stored procedure, takes a newly issued ID from its output parameter and sets
 * Params.Done so the caller knows to refresh.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for NewEditManufacturer.xaml
    /// </summary>
    public partial class NewEditManufacturer : Window
    {
        /// <summary>
        /// Must be assigned by the caller before the window loads; ID picks the mode and, together
        /// with Done, carries the save result back.
        /// </summary>
        public IOParams Params; //I/O Parameters

        public NewEditManufacturer()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a positive ID loads a stored record; zero or a negative ID opens a blank
                // form.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;    //Forms and Dialog Title.
                    GetData();
                }
                else 
                {
                    Title = "New " + Title;     //Forms and Dialog Title.
                }
            }
            catch (Exception ex) { this.Invalidate(); ExceptionMessage.ShowError(ex, Title); }
            // Runs after both paths and after a load error, so the name box always gets focus.
            Manufacturer.Focus();
        }
        public void GetData()
        {
            SqlConnection OXconnection = null;
            try
            {
                // Populate data from SQL queryer result set.
                OXconnection = ConnectionString.GetConnection();
                // Only NAME and SHORTNAME are read, and both must be non-null for the string casts
                // to succeed.
                SqlCommand OCommand = new SqlCommand("SELECT NAME, SHORTNAME FROM ONEX." + "GOODSCOMPANY" + " WHERE ID = @ID;", OXconnection);
                OCommand.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ODataSet = new DataSet();
                SqlDataAdapter ODataAdapter = new SqlDataAdapter(OCommand);
                ODataAdapter.Fill(ODataSet, "T");
                DataTable ODataTable = ODataSet.Tables["T"];
                // Any row count other than one shows the "not available" message, worded with the
                // manufacturer label configured in Settings.Global.
                if (ODataTable.Rows.Count == 1)
                {
                    Manufacturer.Text = (string)ODataTable.Rows[0]["NAME"];
                    ShortName.Text = (string)ODataTable.Rows[0]["SHORTNAME"];
                }
                else throw new DorlenoException("Selected " + Settings.Global.Manufacturer + " is not available now !");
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
            if (this.IsValid())
            {
                SqlConnection OXconnection = null;
                try
                {
                    //Validated user inputs.
                    string tManufacturer = Utility.GetValidatedSQLText(Manufacturer.Text).Trim();
                    // Only the name is required; the short name may be sent empty.
                    if (string.IsNullOrEmpty(tManufacturer)) throw new DorlenoException("Name is empty !");

                    OXconnection = ConnectionString.GetConnection();
                    SqlCommand OCommand = new SqlCommand("EXEC ONEX." + "NEWEDITGOODSCOMPANY" + " @OPERATOR, @SESSION, @ID, @COMPANYNAME, @SHORTNAME, @NID OUTPUT; ", OXconnection);
                    OCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    OCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    OCommand.Parameters.AddWithValue("@ID", Params.ID);
                    OCommand.Parameters.AddWithValue("@COMPANYNAME", tManufacturer);
                    OCommand.Parameters.AddWithValue("@SHORTNAME", Utility.GetValidatedSQLText(ShortName.Text).Trim());
                    // Output parameter carrying the ID that the procedure assigns to a new record.
                    OCommand.Parameters.Add("@NID", SqlDbType.Int);
                    OCommand.Parameters["@NID"].Direction = ParameterDirection.Output;
                    OCommand.ExecuteNonQuery();
                    // Example: a new record saved with ID 0 and returned @NID 12 leaves Params.ID
                    // at 12; an existing record keeps its ID.
                    if (Params.ID == 0) Params.ID = (int)OCommand.Parameters["@NID"].Value; //Get new ID of Manufacturer if it's zero (new Manufacturer) from SQL execution output.
                    Params.Done = true; //So, parent form can know if user saved the record or canceled for auto refreshing.
                }
                catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
                finally { ConnectionString.CloseConnection(OXconnection); }
                // Closes only after a successful save; on error the form stays open with focus on
                // the name so the user can correct it.
                if (Params.Done) Close(); else Manufacturer.Focus();
            }
        }
    }
}
