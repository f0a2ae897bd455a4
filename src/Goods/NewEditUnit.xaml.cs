/*
 * Window that creates a new unit of measure or edits an existing one, depending on whether
 * Params.ID is above zero. On load, an existing unit is read from ONEX.UNIT into the form and its
 * quantity code selector is loaded. The conversion factor box is then disabled so a saved factor
 * cannot change. Save checks the unit, division, factor and code against each other and passes
 * them to the ONEX.NEWEDITUNIT procedure, which returns a new unit's ID through an output
 * parameter. Params carries the ID in, carries the resulting ID and the Done flag back out, and
 * the window closes only once Done is set.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditUnit : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads Params.ID; an ID
        /// of zero means a new unit.
        /// </summary>
        public IOParams Params;

        public NewEditUnit()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetHelp();

            try
            {
                // Any positive ID is treated as an existing row, while zero or a negative ID opens
                // an empty form for a new unit.
                if (Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    // GetData catches and shows its own errors, so a failed read never reaches the
                    // catch below. It also sets UQC.ID, which must happen before UQC.ReadData
                    // runs.
                    GetData();
                    if (!UQC.ReadData()) this.Invalidate();
                    // Disabled when editing so the factor saved earlier stays fixed, matching the
                    // note in the help tooltip.
                    Conversion.IsEnabled = false;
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

        private void SetHelp()
        {
            HelpBox.ToolTip = new System.Windows.Controls.TextBlock()
                .AddLineBreak()
                .AddText("Please Note", FontStyles.Normal, FontWeights.ExtraLight, System.Windows.Media.Brushes.Black, 14, "Arial")
                .AddLineBreak()
                .AddLineBreak()
                .AddText("Conversion Factor", FontStyles.Normal, FontWeights.Normal, System.Windows.Media.Brushes.Blue, 11, "Arial")
                .AddLineBreak()
                .AddText("once set, can ", FontStyles.Normal, FontWeights.Normal, System.Windows.Media.Brushes.Black, 11, "Arial")
                .AddText("NOT", FontStyles.Normal, FontWeights.Heavy, System.Windows.Media.Brushes.Red, 11, "Arial")
                .AddText(" be changed after saving.", FontStyles.Normal, FontWeights.Normal, System.Windows.Media.Brushes.Black, 11, "Arial")
                .AddLineBreak();
        }

        /// <summary>
        /// Expects exactly one row for the ID. Zero or several rows, or a NULL in any of the cast
        /// columns, raise an exception that is shown here rather than passed to the caller, and the
        /// connection is closed either way.
        /// </summary>
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT UNIT, DIVISION, CONVERSION, UQC FROM ONEX.UNIT WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);

                System.Data.DataSet DS = new System.Data.DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");

                System.Data.DataTable DT = DS.Tables["T"];
                if (DT.Rows.Count == 1)
                {
                    Unit.Text = (string)DT.Rows[0]["UNIT"];
                    Division.Text = (string)DT.Rows[0]["DIVISION"];
                    Conversion.OriginalAmount = (decimal)DT.Rows[0]["CONVERSION"];
                    UQC.ID = (int)DT.Rows[0]["UQC"];
                }
                else throw new DorlenoException("Selected Unit is not available now !");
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
            // Nothing is sent unless IsValid passes. The checks below then run in order, and the
            // first failure is thrown and shown, leaving the window open.
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    string NewUnit = Utility.GetValidatedSQLText(Unit.Text).Trim();
                    if (string.IsNullOrEmpty(NewUnit)) throw new DorlenoException("Unit is empty !");

                    string NewDivision = Utility.GetValidatedSQLText(Division.Text).Trim();

                    // The comparison is exact and is made on the cleaned, trimmed text.
                    if (NewUnit == NewDivision) throw new DorlenoException("Unit and Division are same !");

                    // A unit without a division must have a zero factor, and a unit with one needs
                    // a factor that is neither 0 nor 1. For example, Unit PCS, Division BOX and
                    // factor 12 pass; factor 0 or 1 with BOX is rejected, and factor 12 with an
                    // empty division is rejected too.
                    if (string.IsNullOrEmpty(NewDivision))
                        { if (Conversion.Amount > 0.00M) throw new DorlenoException("Division is empty.\nBut Conversion Factor is greater than zero !"); }
                    else
                    {
                        if (Conversion.Amount == 0.00M) throw new DorlenoException("Division is not empty.\nBut Conversion Factor is zero !");
                        if (Conversion.Amount == 1.00M) throw new DorlenoException("Conversion Factor can not be 1 !");
                    }

                    // Zero means no quantity code was chosen, and every unit must link to one.
                    if (UQC.ID == 0) throw new DorlenoException("Unit Quantity Code (UQC)\nis not selected !");

                    Connection = ConnectionString.GetConnection();

                    SqlCommand Command = new("EXEC ONEX.NEWEDITUNIT @OPERATOR, @SESSION, @ID, @UNIT, @DIVISION, @CONVERSION, @UQC, @DUAL, @REPUNIT, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@UNIT", NewUnit);
                    Command.Parameters.AddWithValue("@DIVISION", NewDivision);
                    Command.Parameters.AddWithValue("@CONVERSION", Conversion.Amount);
                    Command.Parameters.AddWithValue("@UQC", UQC.ID);
                    // DUAL is derived from the division: Y when one was entered, N otherwise.
                    Command.Parameters.AddWithValue("@DUAL", string.IsNullOrEmpty(NewDivision) ? "N" : "Y");
                    Command.Parameters.AddWithValue("@REPUNIT", Settings.RepUnit ? "Y" : "N");
                    Command.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = System.Data.ParameterDirection.Output;

                    Command.ExecuteNonQuery();

                    // The output ID is read only for a new unit; an edit keeps the ID it was
                    // opened with.
                    if (Params.ID == 0) Params.ID = (int)Command.Parameters["@NID"].Value;
                    // Reached only when the procedure has run without throwing.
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

                // On failure, focus returns to Unit so the entry can be corrected and saved again.
                if (Params.Done) { this.Close(); return; }

                Unit.Focus();
            }
        }
    }
}
