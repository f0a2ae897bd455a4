/*
 * Window that creates or edits a unit quantity code, a short code with a name, depending on
 * whether Params.ID is above zero. On load, an existing code is read from ONEX.UQC into the two
 * boxes. Save sends the trimmed values to the ONEX.NEWEDITUQC procedure and closes once
 * Params.Done is set, and a new code's ID comes back in Params.ID.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditUQC : Window
    {
        /// <summary>
        /// Read in Window_Loaded and Save_Click, so it must be set before the window is shown; an
        /// ID of zero means a new code.
        /// </summary>
        public IOParams Params;

        public NewEditUQC()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    // GetData catches and shows its own errors, so the catch below does not see
                    // them.
                    GetData();
                }
                else
                {
                    this.Title = "New " + this.Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            Unit.Focus();
        }

        /// <summary>
        /// Expects exactly one row for the ID. Any other count, or a NULL in either column, throws
        /// and is shown here, and the connection is closed either way.
        /// </summary>
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT UNIT, NAME FROM ONEX.UQC WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);

                System.Data.DataSet DS = new System.Data.DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");

                System.Data.DataTable DT = DS.Tables["T"];
                if (DT.Rows.Count == 1)
                {
                    Unit.Text = (string)DT.Rows[0]["UNIT"];
                    UnitName.Text = (string)DT.Rows[0]["NAME"];
                }
                else throw new DorlenoException("Selected UQC is not available now !");
            }
            catch (Exception X)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(X, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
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
                    string NewUnit = Utility.GetValidatedSQLText(Unit.Text).Trim();
                    // Only the code itself is required; the name may be empty and is sent as
                    // cleaned, trimmed text.
                    if (string.IsNullOrEmpty(NewUnit)) throw new DorlenoException("UQC is empty !");

                    Connection = ConnectionString.GetConnection();

                    SqlCommand Command = new("EXEC ONEX.NEWEDITUQC @OPERATOR, @SESSION, @ID, @UNIT, @NAME, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@UNIT", NewUnit);
                    Command.Parameters.AddWithValue("@NAME", Utility.GetValidatedSQLText(UnitName.Text).Trim());
                    Command.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = System.Data.ParameterDirection.Output;

                    Command.ExecuteNonQuery();

                    // Only a new code takes the ID returned in @NID; an edit keeps the one it was
                    // opened with.
                    if (Params.ID == 0) Params.ID = (int)Command.Parameters["@NID"].Value;
                    // Reached only when the procedure ran without throwing. Otherwise the error is
                    // shown and focus returns to the code box for another try.
                    Params.Done = true;
                }
                catch (Exception runtimeError)
                {
                    ExceptionMessage.ShowError(runtimeError, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (Params.Done) { this.Close(); return; }

                Unit.Focus();
            }
        }
    }
}
