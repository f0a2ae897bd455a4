/*
 * Lets the user create or edit a numbering series: a legal name, a prefix, a total width, a
 * leading-zeros flag and a per-financial-year suffix. Loading reads the ONEX.SERIES row, then the
 * suffix stored in ONEX.YEARSERIES for the current Settings.FinYear. Save checks that the width
 * leaves room for at least one digit and shows the range of numbers the series will produce. Only
 * if the user confirms does it call ONEX.NEWEDITSERIES. Params carries the ID in, and the new ID
 * and Done flag out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Printing;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditSeries : System.Windows.Window
    {
        /// <summary>
        /// Set by the caller before the window is shown. An ID above zero means edit, and Done
        /// becomes true only after a confirmed, successful save.
        /// </summary>
        public IOParams Params;

        public NewEditSeries()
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
                    base.Title = "Edit " + base.Title;
                    GetData();
                }
                else
                {
                    base.Title = "New " + base.Title;
                }
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, base.Title);
            }
            // Focus is set even when loading failed, because the catch above does not return.
            Series.Focus();
        }

        public void GetData()
        {
            SqlConnection connection = null;
            try
            {
                connection = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.SERIES WHERE ID = @ID;", connection);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet dataSet = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(dataSet, "T");
                DataTable dataTable = dataSet.Tables["T"];
                if (dataTable.Rows.Count == 1)
                {
                    Series.Text = (string)dataTable.Rows[0]["LEGALNAME"];
                    Prefix.Text = (string)dataTable.Rows[0]["PREFIX"];
                    SeriesWidth.OriginalAmount = (int)dataTable.Rows[0]["WIDTH"];
                    // ZERO is stored as a one-letter flag; only "Y" checks the box, and any other
                    // value leaves it clear.
                    Zero.IsChecked = ((string)dataTable.Rows[0]["ZERO"] == "Y" ? true : false);
                    // The same command is reused. @ID stays bound from the first query and
                    // @FINYEAR is added, so the suffix is read for this series in the current
                    // financial year.
                    cmd.CommandText = "SELECT SUFFIX FROM ONEX.YEARSERIES WHERE FINYEAR = @FINYEAR AND SERIES = @ID";
                    cmd.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                    object val = cmd.ExecuteScalar();
                    // ExecuteScalar returns null when the year has no YEARSERIES row, which leaves
                    // Suffix at its initial value.
                    if (val != null) Suffix.OriginalAmount = (int)val;
                }
                else
                {
                    throw new DorlenoException("Selected Series is not available now !");
                }
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, base.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(Object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection connection = null;
                try
                {
                    String name = Utility.GetValidatedSQLText(Series.Text).Trim();
                    if (string.IsNullOrEmpty(name))
                    {
                        throw new DorlenoException("Legal Name is empty !");
                    }
                    // At least one digit must follow the prefix. With prefix "INV", len is 4, so a
                    // width of 3 is rejected and a width of 4 allows INV1 to INV9.
                    Int32 len = Prefix.Text.Length + 1;
                    if (SeriesWidth.Amount < len)
                    {
                        throw new DorlenoException("Width can not be less than " + len.ToString() + " !");
                    }
                    // Builds the preview range. With prefix "INV" and width 6 the digit part is 3
                    // wide: leading zeros give "INV001 to INV999", and without them PadLeft(0)
                    // leaves "1", giving "INV1 to INV999".
                    string st = Prefix.Text + "1".PadLeft(Zero.IsChecked.Value ? (int)(SeriesWidth.Amount - Prefix.Text.Length) : 0, '0') + " to ";
                    st += Prefix.Text + new string('9', (int)(SeriesWidth.Amount - Prefix.Text.Length));
                    // Nothing is written unless the user answers Yes. A No leaves Done false, so
                    // the form stays open for changes.
                    if (MessageBox.Show("Available numbers for each\nfinancial year are\n" + st + "\n\nSave changes ?", base.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        connection = ConnectionString.GetConnection();
                        SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITSERIES @OPERATOR, @SESSION, @ID, @LEGALNAME, @PREFIX, @WIDTH, @ZERO, @FINYEAR, @SUFFIX, @NID OUTPUT; ", connection);
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", Params.ID);
                        cmd.Parameters.AddWithValue("@LEGALNAME", name);
                        // The prefix is passed untrimmed, matching the length used for the width
                        // check above.
                        cmd.Parameters.AddWithValue("@PREFIX", Utility.GetValidatedSQLText(Prefix.Text));
                        cmd.Parameters.AddWithValue("@WIDTH", SeriesWidth.Amount);
                        // Stored as "Y" or "N", the same flag GetData reads back.
                        cmd.Parameters.AddWithValue("@ZERO", (Zero.IsChecked.GetValueOrDefault() ? "Y" : "N"));
                        // The suffix is saved against the current financial year, the same year
                        // GetData reads it for.
                        cmd.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                        cmd.Parameters.AddWithValue("@SUFFIX", Suffix.Amount);
                        cmd.Parameters.Add("@NID", SqlDbType.Int);
                        cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                        cmd.ExecuteNonQuery();
                        // A new series takes the ID returned in @NID; an edit keeps the existing
                        // one.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)cmd.Parameters["@NID"].Value;
                        }
                        Params.Done = true;
                    }
                }
                catch (Exception x)
                {
                    ExceptionMessage.ShowError(x, base.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(connection);
                }
                // Closes only after a successful save. An error or a No answer returns focus to
                // the legal name.
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    Series.Focus();
                }
            }
        }
    }
}
