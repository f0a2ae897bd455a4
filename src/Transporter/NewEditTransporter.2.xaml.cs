/*
 * Dialog that creates or edits one row of PELRINEX.TRANSPORTER, driven by the IOParams object its
 * caller assigns before showing it. On load a positive Params.ID puts it in edit mode, and GetData
 * fills the name, TIN and vehicle boxes from the database; otherwise the fields start empty.
 * Save_Click sends all three values to the PELRINEX.NEWEDITTRANSPORTER procedure, which serves
 * both cases. It reports back through Params: Done marks a successful save, and for a new row ID
 * receives the key the procedure returned.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;


namespace Dorleno.Transporter
{
    /// <summary>
    /// Interaction logic for NewEditTransporter.xaml
    /// </summary>
    public partial class NewEditTransporter : Window
    {
        /// <summary>
        /// Shared with the caller, which sets ID before ShowDialog and reads Done and ID after the
        /// window closes.
        /// </summary>
        public IOParams Params;

        public NewEditTransporter()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Params must be assigned before the window loads; an ID of 0 or below means a new
                // transporter.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                {
                    Title = "New " + Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            Transporter.Focus();
        }

        public void GetData()
        {
            // Declared outside the try so the finally block can reach it whether or not
            // GetConnection succeeded.
            SqlConnection SQLConn = null;
            try
            {
                SQLConn = ConnectionString.GetConnection();
                SqlCommand SelectQuery = new SqlCommand("SELECT * FROM PELRINEX.TRANSPORTER WHERE ID = @ID;", SQLConn);
                SelectQuery.Parameters.AddWithValue("@ID", Params.ID);
                // Populate a new data table and bind it to the form.
                DataSet SetData = new DataSet();
                SqlDataAdapter SelectDA = new SqlDataAdapter(SelectQuery);
                SelectDA.Fill(SetData, "T");
                DataTable MaterialTable = SetData.Tables["T"];

                // Exactly one row is expected for the key; zero rows or more than one raise the
                // message below, which the catch then shows.
                if (MaterialTable.Rows.Count == 1)
                {
                    // The direct string casts expect non-null columns; a database NULL would fail
                    // the cast and be reported by the same catch.
                    Transporter.Text = (string)MaterialTable.Rows[0]["NAME"];
                    Tin.Text = (string)MaterialTable.Rows[0]["TRANSIN"];
                    Vehicle.Text = (string)MaterialTable.Rows[0]["VEHICLE"];
                }
                else
                    throw new DorlenoException("Selected Transporter is not available now !");
            }
            catch (Exception ex)
            {
                // Errors are shown and the window is invalidated, but it stays open.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(SQLConn);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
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
                SqlConnection SQLConn = null;
                try
                {
                    // The name is cleaned and trimmed before the check, so a name of only spaces
                    // counts as empty and never reaches the database.
                    string TransporterName = Utility.GetValidatedSQLText(Transporter.Text).Trim();
                    if (string.IsNullOrEmpty(TransporterName))
                        throw new DorlenoException("Name is empty !");

                    SQLConn = ConnectionString.GetConnection();
                    // One procedure covers insert and update: the ID passed in tells them apart,
                    // and the @NID output returns the resulting key.
                    SqlCommand spNewTransporter = new SqlCommand("EXEC PELRINEX.NEWEDITTRANSPORTER @OPERATOR, @SESSION, @ID, @NAME, @TRANSIN, @VEHICLE, @NID OUTPUT; ", SQLConn);

                    spNewTransporter.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    spNewTransporter.Parameters.AddWithValue("@SESSION", Settings.Session);
                    spNewTransporter.Parameters.AddWithValue("@ID", Params.ID);
                    spNewTransporter.Parameters.AddWithValue("@NAME", TransporterName);
                    spNewTransporter.Parameters.AddWithValue("@TRANSIN", Utility.GetValidatedSQLText(Tin.Text).Trim());
                    spNewTransporter.Parameters.AddWithValue("@VEHICLE", Utility.GetValidatedSQLText(Vehicle.Text).Trim());
                    spNewTransporter.Parameters.Add("@NID", SqlDbType.Int);
                    spNewTransporter.Parameters["@NID"].Direction = ParameterDirection.Output;
                    spNewTransporter.ExecuteNonQuery();

                    // Only a new row needs the returned key; an edit keeps the ID it was opened
                    // with. For example, if the procedure stores a new transporter as 42,
                    // Params.ID becomes 42, and the list window can move to that row.
                    if (Params.ID == 0)
                        Params.ID = (int)spNewTransporter.Parameters["@NID"].Value;
                    // Set only after ExecuteNonQuery and the key read succeed, so any failure
                    // leaves Done as it was.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(SQLConn);
                }
                // After a failed save the dialog stays open with focus back on the name, so the
                // user can correct it and retry.
                if (Params.Done)
                    Close();
                else
                    Transporter.Focus();
            }
        }
    }
}
