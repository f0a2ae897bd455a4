/*
 * Edits the price of one goods item under one pricing policy. The caller supplies Params with the
 * policy and goods IDs and names. Window_Loaded shows the names and calls ReadData, which fills
 * the date and amount controls from the existing ONEX.PRICING row when exactly one matches.
 * Save_Click checks the period and passes everything to the ONEX.NEWPOLICYPRICE procedure. On
 * success it marks Params.Done, which decides whether the window closes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for NewPrice.xaml
    /// </summary>

    public partial class NewPrice : Window
    {
        /// <summary>
        /// Must be set before the window loads. ID selects the pricing policy and Goods the item,
        /// Name and GoodsName are only displayed, and Done becomes true once a save succeeds.
        /// </summary>
        public IOParams Params { get; set; }

        public NewPrice() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                // A null Params throws here, and the error is shown through the catch instead of
                // ending the load abruptly.
                Policy.Text = Params.Name;
                Goods.Text = Params.GoodsName;
                ReadData();
            }
            catch(Exception ex) {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        private void ReadData() {
            SqlConnection sqlConn = null;
            try {
                string sqlString = "SELECT * FROM ONEX.PRICING WHERE PRICINGPOLICY = @PRICINGPOLICY AND GOODS = @GOODS;";
                sqlConn = ConnectionString.GetConnection();
                SqlCommand sqlCommand = new SqlCommand(sqlString, sqlConn);
                sqlCommand.Parameters.AddWithValue("@PRICINGPOLICY", Params.ID);
                sqlCommand.Parameters.AddWithValue("@GOODS", Params.Goods);
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
                DataSet dataSet = new DataSet();
                sqlDataAdapter.Fill(dataSet, "T");
                DataTable dataTable = dataSet.Tables["T"];
                // Zero or several matching rows leave the controls untouched, so the form starts
                // as a new price.
                if(dataTable.Rows.Count == 1) {
                    // Nullable columns are compared with DBNull.Value first, because casting
                    // DBNull.Value to DateTime? throws. An empty Ended date means the price has no
                    // end.
                    Started.Date = dataTable.Rows[0]["STARTED"] == DBNull.Value?null: (DateTime?)dataTable.Rows[0]["STARTED"];
                    Ended.Date = dataTable.Rows[0]["ENDED"] == DBNull.Value ? null : (DateTime?)dataTable.Rows[0]["ENDED"];
                    Purchase.OriginalAmount = (decimal)dataTable.Rows[0]["PURCHASE"];
                    PDiscount.OriginalAmount = (decimal)dataTable.Rows[0]["PDISCOUNT"];
                    Sales.OriginalAmount = (decimal)dataTable.Rows[0]["SALES"];
                    Discount.OriginalAmount = (decimal)dataTable.Rows[0]["DISCOUNT"];
                }
            }
            catch(Exception ex) {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally {
                // Runs on success and failure alike, so the connection is handed back even when
                // Fill throws.
                ConnectionString.CloseConnection(sqlConn);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e) {
            SqlConnection sqlConn = null;
            try {
                // Validation throws DorlenoException so it reaches the same catch and message as
                // database errors, and Done stays unchanged.
                if (!Started.Date.HasValue) throw new DorlenoException("Please select a Start Date !");
                // The dates are compared only when both exist. A start later than the end is
                // rejected, while equal dates pass.
                if(Ended.Date.HasValue)
                    if (Started.Date > Ended.Date) throw new DorlenoException("Invalid period !");
                string sqlString = "EXEC ONEX.NEWPOLICYPRICE @OPERATOR, @SESSION, @PRICINGPOLICY, @GOODS, @STARTED, @ENDED, @PURCHASE," +
                    " @PDISCOUNT, @SALES, @DISCOUNT; ";
                sqlConn = ConnectionString.GetConnection();
                SqlCommand sqlCommand = new SqlCommand(sqlString, sqlConn);
                sqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                sqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                sqlCommand.Parameters.AddWithValue("@PRICINGPOLICY", Params.ID);
                sqlCommand.Parameters.AddWithValue("@GOODS", Params.Goods);
                sqlCommand.Parameters.AddWithValue("@STARTED", Started.Date);
                // A missing end date is sent as DBNull.Value, giving an open-ended price.
                if (Ended.Date.HasValue) sqlCommand.Parameters.AddWithValue("@ENDED", Ended.Date);
                else sqlCommand.Parameters.AddWithValue("@ENDED", DBNull.Value);
                sqlCommand.Parameters.AddWithValue("@PURCHASE", Purchase.Amount);
                sqlCommand.Parameters.AddWithValue("@PDISCOUNT", PDiscount.Amount);
                sqlCommand.Parameters.AddWithValue("@SALES", Sales.Amount);
                sqlCommand.Parameters.AddWithValue("@DISCOUNT", Discount.Amount);
                sqlCommand.ExecuteNonQuery();
                // Reached only if ExecuteNonQuery did not throw.
                Params.Done = true;
            }
            catch(Exception ex) {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally {
                ConnectionString.CloseConnection(sqlConn);
            }
            // Checked after the finally, so the connection is closed before the window goes. On
            // failure, focus returns to Purchase for correction.
            if (Params.Done) this.Close();
            else Purchase.Focus();
        }
    }
}
