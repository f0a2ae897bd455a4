/*
 * Creates or edits one unit in ONEX.UNIT: a unit name, an optional second "division" unit with a
 * conversion factor between the two, and a linked UQC. When the window loads, a positive Params.ID
 * calls GetData, which fills the text fields and sets UQC.ID. UQC.ReadData then runs against that
 * ID, and the conversion field is locked, which matches the tooltip built by SetHelp. Save_Click
 * checks the unit, division, factor and UQC rules in order and throws on the first one that fails.
 * It then calls ONEX.NEWEDITUNIT, passes the new key back through @NID into Params.ID, and sets
 * Params.Done.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditUnit : Window
    {
        /// <summary>
        /// Must be assigned before the window loads; ID selects edit or new mode and receives the
        /// new key, and Done reports a successful save.
        /// </summary>
        public IOParams Params;

        public NewEditUnit()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Placed before the try so the help tooltip is present even if loading fails.
            SetHelp();
            try
            {
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;

                    GetData();

                    // Must follow GetData, which sets UQC.ID from the row; a false result marks
                    // the window invalid, the same call a load exception makes.
                    if (!UQC.ReadData())
                    {
                        this.Invalidate();
                    }

                    // In edit mode the factor is read-only, as the help tooltip states.
                    Conversion.IsEnabled = false;
                }
                else
                {
                    Title = "New " + Title;
                }
            }
            catch (Exception exxx)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(exxx, Title);
            }

            Unit.Focus();
        }

        /// <summary>
        /// Only builds the tooltip text; it reads no data, so its position in Window_Loaded does
        /// not depend on the record.
        /// </summary>
        private void SetHelp()
        {
            HelpBox.ToolTip = new TextBlock()
                .AddLineBreak()
                .AddText("Please Note", FontStyles.Normal, FontWeights.ExtraLight, Brushes.Black, 14, "Arial")
                .AddLineBreak()
                .AddLineBreak()
                .AddText("Conversion Factor", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11, "Arial")
                .AddLineBreak()
                .AddText("once set, can ", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial")
                .AddText("NOT", FontStyles.Normal, FontWeights.Heavy, Brushes.Red, 11, "Arial")
                .AddText(" be changed after saving.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial")
                .AddLineBreak()
                ;
        }

        public void GetData()
        {
            SqlConnection conn = null;

            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand com = new SqlCommand ("SELECT UNIT, DIVISION, CONVERSION, UQC FROM ONEX.UNIT WHERE ID = @ID;", conn);
                com.Parameters.AddWithValue("@ID", Params.ID);

                DataSet ds = new DataSet();

                SqlDataAdapter da = new SqlDataAdapter(com);
                da.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];

                // Zero rows, or more than one, throw into the catch below and leave the fields
                // unfilled.
                if (dt.Rows.Count == 1)
                {
                    Unit.Text = (string)dt.Rows[0]["UNIT"];

                    Division.Text = (string)dt.Rows[0]["DIVISION"];

                    // The stored factor goes into OriginalAmount, while Save_Click reads
                    // Conversion.Amount.
                    Conversion.OriginalAmount = (decimal)dt.Rows[0]["CONVERSION"];

                    UQC.ID = (int)dt.Rows[0]["UQC"];
                }
                else
                {
                    throw new DorlenoException("Selected Unit is not available now !");
                }
            }
            catch (Exception exxx)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(exxx, Title);
            }
            finally
            {
                // conn is null here if GetConnection threw before assigning it.
                ConnectionString.CloseConnection(conn);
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
                SqlConnection conn = null;

                try
                {
                    string txt_unit = Utility.GetValidatedSQLText(Unit.Text).Trim();

                    // Whitespace-only input is empty after Trim and is rejected before the
                    // division is read.
                    if (string.IsNullOrEmpty(txt_unit))
                    {
                        throw new DorlenoException("Unit is empty !");
                    }

                    string txt_division = Utility.GetValidatedSQLText(Division.Text).Trim();

                    // The comparison is ordinal and case-sensitive, so "Box" and "box" count as
                    // different and pass.
                    if (txt_unit == txt_division)
                    {
                        throw new DorlenoException("Unit and Division are same !");
                    }

                    // The division and the factor must be set together. No division with factor 0
                    // passes as a single unit, and division "Pcs" with factor 12 passes. No
                    // division with factor 5 fails, as does a division with factor 0, and a factor
                    // of exactly 1 is always rejected.
                    if (string.IsNullOrEmpty(txt_division))
                    {
                        if (Conversion.Amount > 0)
                        {
                            throw new DorlenoException("Division is empty.\nBut Conversion Factor is greater than zero !");
                        }
                    }
                    else
                    {
                        if (Conversion.Amount == 0)
                        {
                            throw new DorlenoException("Division is not empty.\nBut Conversion Factor is zero !");
                        }
                        else if (Conversion.Amount == 1)
                        {
                            throw new DorlenoException("Conversion Factor can not be 1 !");
                        }
                    }

                    // A UQC ID of 0 means none was selected; the text rules above are checked and
                    // reported first.
                    if (UQC.ID == 0)
                    {
                        throw new DorlenoException("Unit Quantity Code (UQC)\nis not selected !");
                    }

                    conn = ConnectionString.GetConnection();

                    SqlCommand com = new SqlCommand("EXEC ONEX.NEWEDITUNIT @OPERATOR, @SESSION, @ID, @UNIT, @DIVISION, @CONVERSION, @UQC, @DUAL, @REPUNIT, @NID OUTPUT; ", conn);

                    com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    com.Parameters.AddWithValue("@SESSION", Settings.Session);              
                    com.Parameters.AddWithValue("@ID", Params.ID);
                    com.Parameters.AddWithValue("@UNIT", txt_unit);
                    com.Parameters.AddWithValue("@DIVISION", txt_division);
                    com.Parameters.AddWithValue("@CONVERSION", Conversion.Amount);
                    com.Parameters.AddWithValue("@UQC",UQC.ID);
                    // "Y" exactly when a division was given, matching the factor rule checked
                    // above.
                    com.Parameters.AddWithValue("@DUAL", string.IsNullOrEmpty(txt_division) ? "N" : "Y");
                    // This flag comes from global Settings, not from any field in this window.
                    com.Parameters.AddWithValue("@REPUNIT", Settings.RepUnit ? "Y" : "N");
                    com.Parameters.Add("@NID", SqlDbType.Int);
                    com.Parameters["@NID"].Direction = ParameterDirection.Output;
                    com.ExecuteNonQuery();

                    // Only a new record adopts the generated key; an edit keeps its own ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)com.Parameters["@NID"].Value;
                    }

                    // Set only after the procedure ran without an exception.
                    Params.Done = true;
                }
                catch (Exception exxx)
                {
                    ExceptionMessage.ShowError(exxx, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }

                // A failed save keeps the window open and returns focus to the unit field.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    Unit.Focus();
                }
            }
        }
    }
}
