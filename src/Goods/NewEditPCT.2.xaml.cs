/*
 * Creates or edits a price calculation table made of a name, a base flag and four percentages A to
 * D. On load, a positive Params.ID fills these from the PRICETABLE row through GetData; otherwise
 * the form starts empty. Save_Click requires a name, sends the base as "M" when the Margin box is
 * checked and "C" otherwise, passes the four rate amounts to a stored procedure, and returns the
 * new ID and a Done flag to the caller through Params.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows.Controls;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for NewEditPCT.xaml
    /// </summary>
    public partial class NewEditPCT : Window
    {
        /// <summary>
        /// Must be set by the caller before load; ID chooses new or edit mode, and ID and Done
        /// carry the save result back.
        /// </summary>
        public IOParams Params; //I/O Parameters

        public NewEditPCT()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a positive ID loads the stored table; any other value opens an empty form.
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
            // Reached even after a load error, so the name box always receives focus.
            PCTName.Focus();
        }
        public void GetData()
        {
            SqlConnection OXconnection = null;
            try
            {
                // Populate data from SQL queryer result set.
                OXconnection = ConnectionString.GetConnection();
                SqlCommand OCommand = new SqlCommand("SELECT NAME, BASE, PERCENTA, PERCENTB, PERCENTC, PERCENTD FROM ONEX." + "PRICETABLE" + " WHERE ID = @ID;", OXconnection);
                OCommand.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ODataSet = new DataSet();
                SqlDataAdapter ODataAdapter = new SqlDataAdapter(OCommand);
                ODataAdapter.Fill(ODataSet, "T");
                DataTable ODataTable = ODataSet.Tables["T"];
                // Exactly one row is expected; none, or more than one, shows the "not available"
                // message.
                if (ODataTable.Rows.Count == 1)
                {
                    PCTName.Text = (string)ODataTable.Rows[0]["NAME"];
                    // Only "M" sets Margin; any other stored base leaves the control in its
                    // initial state instead of clearing it.
                    if ((string)ODataTable.Rows[0]["BASE"] == "M") Margin.IsChecked = true;
                    // Stored percentages go into OriginalAmount, while Save reads Amount back from
                    // the same four controls, in A to D order.
                    RateAP.OriginalAmount = (decimal)ODataTable.Rows[0]["PERCENTA"];
                    RateBP.OriginalAmount = (decimal)ODataTable.Rows[0]["PERCENTB"];
                    RateCP.OriginalAmount = (decimal)ODataTable.Rows[0]["PERCENTC"];
                    RateDP.OriginalAmount = (decimal)ODataTable.Rows[0]["PERCENTD"];
                }
                else throw new DorlenoException("Selected\nPrice Calculation Method\nis not available now !");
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
                    string tPriceTableName = Utility.GetValidatedSQLText(PCTName.Text).Trim();
                    // A name made only of spaces is rejected before any connection is opened.
                    if (string.IsNullOrEmpty(tPriceTableName)) throw new DorlenoException("Name is empty !");

                    OXconnection = ConnectionString.GetConnection();
                    SqlCommand OCommand = new SqlCommand("EXEC ONEX." + "NEWEDITPCT" + " @OPERATOR, @SESSION, @ID, @NAME, @BASE, @PERCENTA, @PERCENTB, @PERCENTC, @PERCENTD, @NID OUTPUT; ", OXconnection);
                    OCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    OCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    OCommand.Parameters.AddWithValue("@ID", Params.ID);
                    OCommand.Parameters.AddWithValue("@NAME", tPriceTableName);
                    // GetValueOrDefault treats an unset Margin box as unchecked: a checked box
                    // sends "M", and an unchecked or null box sends "C".
                    OCommand.Parameters.AddWithValue("@BASE", Margin.IsChecked.GetValueOrDefault() ? "M" : "C");
                    OCommand.Parameters.AddWithValue("@PERCENTA", RateAP.Amount);
                    OCommand.Parameters.AddWithValue("@PERCENTB", RateBP.Amount);
                    OCommand.Parameters.AddWithValue("@PERCENTC", RateCP.Amount);
                    OCommand.Parameters.AddWithValue("@PERCENTD", RateDP.Amount);
                    // Output parameter through which the procedure returns the ID of a newly
                    // created table.
                    OCommand.Parameters.Add("@NID", SqlDbType.Int);
                    OCommand.Parameters["@NID"].Direction = ParameterDirection.Output;
                    OCommand.ExecuteNonQuery();
                    // Example: saving a new table with ID 0 and receiving @NID 5 sets Params.ID to
                    // 5, so the caller can select it.
                    if (Params.ID == 0) Params.ID = (int)OCommand.Parameters["@NID"].Value; //Get new ID of PCT if it's zero (new PCT) from SQL execution output.
                    Params.Done = true; //So, parent form can know if user saved the record or canceled for auto refreshing.
                }
                catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
                finally { ConnectionString.CloseConnection(OXconnection); }
                // Done is set only after the procedure succeeds, so a failed save keeps the form
                // open with focus on the name.
                if (Params.Done) Close(); else PCTName.Focus();
            }
        }
    }
}
