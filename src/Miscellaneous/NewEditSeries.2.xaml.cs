/*
 * Lets the user create a numbering series or edit an existing one, with the mode chosen by
 * Params.ID at load. For an edit, GetData reads the ONEX.SERIES row and then the suffix stored for
 * that series in the current financial year. Save_Click checks the name and the width and shows
 * the first and last number the settings allow. Only after the user confirms does it pass
 * everything to ONEX.NEWEDITSERIES. Params carries the new ID and the Done flag back to the
 * caller.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditSeries : Window
    {
        /// <summary>
        /// Set by the caller before loading: an ID above zero edits that series and zero creates
        /// one. Save_Click fills in a new ID and sets Done.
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
                    Title = @"Edit " + Title;
                    GetData();
                }
                else
                {
                    Title = @"New " + Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(Title);
            }
            Series.Focus();
        }
        /// <summary>
        /// Runs two queries on one command, the series row and then the year's suffix. Every error,
        /// including a missing row, is shown here.
        /// </summary>
        public void GetData()
        {
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand(@"SELECT * FROM ONEX.SERIES WHERE ID = @ID;", conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet data = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                adapter.Fill(data, "T");
                DataTable table = data.Tables["T"];

                if (table.Rows.Count == 1)
                {
                    Series.Text = (string)table.Rows[0]["LEGALNAME"];
                    Prefix.Text = (string)table.Rows[0]["PREFIX"];
                    SeriesWidth.OriginalAmount = (int)table.Rows[0]["WIDTH"];
                    // Zero is checked only when the stored flag is exactly "Y"; any other value
                    // clears it.
                    Zero.IsChecked = (string)table.Rows[0]["ZERO"] == "Y" ? true : false;
                }
                else
                {
                    throw new DorlenoException("Selected Series is not available now !");
                }
                // The command is reused, so @ID stays attached and only @FINYEAR is added. This
                // reads the suffix for the same series in Settings.FinYear.
                cmd.CommandText = @"SELECT SUFFIX FROM ONEX.YEARSERIES WHERE FINYEAR = @FINYEAR AND SERIES = @ID";
                cmd.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                object value = cmd.ExecuteScalar();
                // ExecuteScalar gives null when this year has no row, and Suffix then keeps its
                // current value.
                if (value != null)
                {
                    Suffix.OriginalAmount = (int)value;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(Title);
            }
            finally
            {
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
                    string series = Utility.GetValidatedSQLText(Series.Text).Trim();
                    if (string.IsNullOrEmpty(series))
                    {
                        throw new DorlenoException(@"Legal Name is empty !");
                    }
                    // The width must leave room for at least one digit after the prefix, so a
                    // three-character prefix needs a width of at least 4.
                    int minimumWidth = Prefix.Text.Length + 1;
                    if (SeriesWidth.Amount < minimumWidth)
                    {
                        throw new DorlenoException(@"Width can not be less than " + minimumWidth + @" !");
                    }
                    // Builds the range shown for confirmation. With prefix AB, width 6 and Zero
                    // checked, "1" is padded to four digits, giving AB0001 to AB9999. With Zero
                    // unchecked, the pad width is 0, giving AB1 to AB9999.
                    string sampleSeries = Prefix.Text + @"1".PadLeft(Zero.IsChecked.Value ? (int)SeriesWidth.Amount - Prefix.Text.Length : 0, '0') + @" to ";
                    sampleSeries += Prefix.Text + new string('9', (int)SeriesWidth.Amount - Prefix.Text.Length);

                    // Answering No skips the save and leaves Done unchanged, so focus returns to
                    // the name box.
                    if (MessageBox.Show("Available numbers for each\nfinancial year are\n" + sampleSeries + "\n\nSave changes ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        conn = ConnectionString.GetConnection();

                        SqlCommand comm = new SqlCommand(@"EXEC ONEX.NEWEDITSERIES @OPERATOR, @SESSION, @ID, @LEGALNAME, @PREFIX, @WIDTH, @ZERO, @FINYEAR, @SUFFIX, @NID OUTPUT; ", conn);
                        comm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        comm.Parameters.AddWithValue("@SESSION", Settings.Session);
                        comm.Parameters.AddWithValue("@ID", Params.ID);
                        comm.Parameters.AddWithValue("@LEGALNAME", series);
                        comm.Parameters.AddWithValue("@PREFIX", Utility.GetValidatedSQLText(Prefix.Text));
                        comm.Parameters.AddWithValue("@WIDTH", SeriesWidth.Amount);
                        comm.Parameters.AddWithValue("@ZERO", Zero.IsChecked.GetValueOrDefault() ? "Y" : "N");
                        comm.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                        // The suffix is saved against Settings.FinYear, the same year GetData used
                        // to read it.
                        comm.Parameters.AddWithValue("@SUFFIX", Suffix.Amount);
                        comm.Parameters.Add("@NID", SqlDbType.Int);
                        comm.Parameters["@NID"].Direction = ParameterDirection.Output;
                        comm.ExecuteNonQuery();
                        // Only a new series takes its key from @NID.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)comm.Parameters["@NID"].Value;
                        }
                        Params.Done = true;
                    }
                }
                catch (Exception ex)
                {
                    ex.ShowError(Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }
                // The window closes after a confirmed, successful save and stays open after an
                // error or a No answer.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    Series.Focus();
                }
            }
        }
    }
}
