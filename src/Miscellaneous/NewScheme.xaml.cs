/*
 * Creates or edits a sales scheme for either one item or a whole goods category, chosen by whether
 * Params.Goods is positive. Window_Loaded sets captions for that mode and loads any existing
 * ONEX.SCHEME row through GetData. It then raises the Started flag that lets the change and leave
 * handlers act. A scheme is either a rate scheme (rates A to C or a discount, with quantity
 * limits) or a free scheme (another goods item in a set quantity), and the Free/Rate choice
 * switches which grid is visible. Save_Click validates the chosen mode's fields and sends all
 * eighteen parameters to ONEX.SAVESCHEME, zeroing the ones the other mode uses.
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
    /// Interaction logic for NewScheme.xaml
    /// </summary>

    public partial class NewScheme : Window
    {
        /// <summary>
        /// Supplied by the caller before loading. Goods above zero selects item mode, otherwise
        /// GoodsGroup is used; State scopes the scheme, and Done reports a successful save.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Stays false until Window_Loaded ends, so Select_Scheme, Rate_Leave and Discount_Leave
        /// ignore any events raised while GetData fills the controls. Those handlers therefore
        /// cannot hide a grid or clear amounts that were just loaded.
        /// </summary>
        public bool Started;
        public NewScheme() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Appends the mode word to the title set in markup; with Goods at 0 it adds
            // "Category".
            this.Title += Params.Goods > 0 ? "Item" : "Category";
            ItemCaption.Text = Params.Goods > 0 ? "Item" : "Category";
            this.IBox.SettingsIconType = Params.Goods > 0 ? SettingsIconType.Schemes : SettingsIconType.CategorySchemes;
            GoodsName.Text = Params.Name;
            // State.ID is assigned before ReadMemoryData is called on the same control.
            this.State.ID = Params.State;
            GetData();
            this.State.ReadMemoryData();
            Started = true;
            GoodsName.Focus();
        }

        private void Select_Scheme(object sender, RoutedEventArgs e) {
            if (Started) {
                if (Free.IsChecked == true) { 
                    FreeGrid.Visibility = Visibility.Visible;
                    RateGrid.Visibility = Visibility.Hidden;
                }
                else { 
                    FreeGrid.Visibility = Visibility.Hidden;
                    RateGrid.Visibility = Visibility.Visible;
                }
            }
        }

        public void GetData() {
            SqlConnection sqlConn = null;
            try {
                sqlConn = ConnectionString.GetConnection();
                // Only the filter column changes between modes. Its value still goes in as a
                // parameter, so the only text concatenated is a fixed column name.
                SqlCommand sqlCommand = new SqlCommand("SELECT * FROM ONEX.SCHEME WHERE " + (Params.Goods > 0 ? 
                    "GOODS = @GOODS" : "GOODSGROUP = @GOODSGROUP") +
                    " AND STATE = @STATE;", sqlConn);
                if (Params.Goods > 0) sqlCommand.Parameters.AddWithValue("@GOODS", Params.Goods);
                else sqlCommand.Parameters.AddWithValue("@GOODSGROUP", Params.GoodsGroup);
                sqlCommand.Parameters.AddWithValue("@STATE", Params.State);
                DataSet dataSet = new DataSet();
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
                sqlDataAdapter.Fill(dataSet, "T");
                DataTable dataTable = dataSet.Tables["T"];
                // With no existing scheme the controls keep their initial values, and the form
                // acts as a new entry.
                if(dataTable.Rows.Count == 1) {
                    FromDate.Date = (DateTime)dataTable.Rows[0]["BEGINDATE"];
                    ToDate.Date = (DateTime)dataTable.Rows[0]["ENDDATE"];
                    CardHolder.IsChecked = (string)dataTable.Rows[0]["CARDHOLDER"] == "Y";
                    Free.IsChecked = (string)dataTable.Rows[0]["TYPE"] == "F";
                    // TYPE "R" shows only the rate grid and "F" only the free grid; any other
                    // value hides both.
                    RateGrid.Visibility = (string)dataTable.Rows[0]["TYPE"] == "R" ? Visibility.Visible : Visibility.Hidden;
                    FreeGrid.Visibility = (string)dataTable.Rows[0]["TYPE"] == "F" ? Visibility.Visible : Visibility.Hidden;
                    // OTHERGOODS and QUANTITY fill the free-scheme fields, and the remaining
                    // amounts fill the rate-scheme fields, matching how Save_Click sends them.
                    Goods.ID = (int)dataTable.Rows[0]["OTHERGOODS"];
                    Quantity.OriginalAmount = (decimal)dataTable.Rows[0]["QUANTITY"];
                    MinQuantity.OriginalAmount = (decimal)dataTable.Rows[0]["MINQUANTITY"];
                    MaxQuantity.OriginalAmount = (decimal)dataTable.Rows[0]["MAXQUANTITY"];
                    Single.IsChecked = (string)dataTable.Rows[0]["SINGLEBILL"] == "Y";
                    RateA.OriginalAmount = (decimal)dataTable.Rows[0]["SRATEA"];
                    RateB.OriginalAmount = (decimal)dataTable.Rows[0]["SRATEB"];
                    RateC.OriginalAmount = (decimal)dataTable.Rows[0]["SRATEC"];
                    // SRATED loads into Discount, matching the @RATED parameter on save.
                    Discount.OriginalAmount = (decimal)dataTable.Rows[0]["SRATED"];
                }
            }
            catch(Exception ex) {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally {
                ConnectionString.CloseConnection(sqlConn);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e) {
            // Nothing is checked or saved unless IsValid returns true.
            if (this.IsValid()) {
                SqlConnection sqlConn = null;
                try {
                    // Both dates are required for a scheme, and equal dates pass.
                    if (!FromDate.Date.HasValue || !ToDate.Date.HasValue || FromDate.Date > ToDate.Date)
                        throw new DorlenoException("Invalid Sales Scheme period !");
                    if (Rate.IsChecked == true) {
                        // At least one of the three rates or the discount must be positive, so all
                        // zero is rejected.
                        if (RateA.Amount <= 0 && RateB.Amount <= 0 && RateC.Amount <= 0 && Discount.Amount <= 0)
                            throw new DorlenoException("Invalid sale rate(s) or discount !");
                    }
                    else { 
                        // A free scheme needs a selected goods item and a quantity above zero.
                        if (Goods.ID == 0) throw new DorlenoException("Goods or Sevice is not selected !");
                        if (Quantity.Amount <= 0) throw new DorlenoException("Quantity should be greater than zero !");
                    }
                    // A MaxQuantity of 0 skips the comparison, so min 10 with max 0 passes while
                    // min 10 with max 5 fails.
                    if (MaxQuantity.Amount > 0 && MinQuantity.Amount > MaxQuantity.Amount) throw new DorlenoException("Invalid quantities !");
                    // This check runs in both modes, so a discount of 100 or more also blocks a
                    // free scheme, which sends 0 as @RATED.
                    if (Discount.Amount >= 100) throw new DorlenoException("Discount must be less than 100 !");
                    string sqlString = "EXEC ONEX.SAVESCHEME @OPERATOR, @SESSION, @GOODS, @GOODSGROUP, @STATE, @FROM, @TO, @CARDHOLDER," +
                        " @TYPE, @MINQUANTITY, @MAXQUANTITY, @SINGLE, @RATEA, @RATEB, @RATEC, @RATED, @OTHERGOODS, @QUANTITY; ";
                    sqlConn = ConnectionString.GetConnection();
                    SqlCommand sqlCommand = new SqlCommand(sqlString, sqlConn);
                    sqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    sqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    sqlCommand.Parameters.AddWithValue("@GOODS", Params.Goods);
                    // GOODS and GOODSGROUP are both sent whatever the mode.
                    sqlCommand.Parameters.AddWithValue("@GOODSGROUP", Params.GoodsGroup);
                    sqlCommand.Parameters.AddWithValue("@STATE", Params.State);
                    sqlCommand.Parameters.AddWithValue("@FROM", FromDate.Date);
                    sqlCommand.Parameters.AddWithValue("@TO", ToDate.Date);
                    sqlCommand.Parameters.AddWithValue("@CARDHOLDER", CardHolder.IsChecked == true ? "Y" : "N");
                    sqlCommand.Parameters.AddWithValue("@TYPE", Rate.IsChecked == true ? "R" : "F");
                    // Each branch adds the same nine parameters, so the procedure always receives
                    // a complete argument list. The other mode's fields go as 0 or "N".
                    if (Rate.IsChecked == true) {
                        sqlCommand.Parameters.AddWithValue("@MINQUANTITY", MinQuantity.Amount);
                        sqlCommand.Parameters.AddWithValue("@MAXQUANTITY", MaxQuantity.Amount);
                        sqlCommand.Parameters.AddWithValue("@SINGLE", Single.IsChecked == true ? "Y" : "N");
                        sqlCommand.Parameters.AddWithValue("@RATEA", RateA.Amount);
                        sqlCommand.Parameters.AddWithValue("@RATEB", RateB.Amount);
                        sqlCommand.Parameters.AddWithValue("@RATEC", RateC.Amount);
                        sqlCommand.Parameters.AddWithValue("@RATED", Discount.Amount);
                        sqlCommand.Parameters.AddWithValue("@OTHERGOODS", 0);
                        sqlCommand.Parameters.AddWithValue("@QUANTITY", 0);
                    }
                    else {
                        sqlCommand.Parameters.AddWithValue("@MINQUANTITY", 0);
                        sqlCommand.Parameters.AddWithValue("@MAXQUANTITY", 0);
                        sqlCommand.Parameters.AddWithValue("@SINGLE", "N");
                        sqlCommand.Parameters.AddWithValue("@RATEA", 0);
                        sqlCommand.Parameters.AddWithValue("@RATEB", 0);
                        sqlCommand.Parameters.AddWithValue("@RATEC", 0);
                        sqlCommand.Parameters.AddWithValue("@RATED", 0);
                        sqlCommand.Parameters.AddWithValue("@OTHERGOODS", Goods.ID);
                        sqlCommand.Parameters.AddWithValue("@QUANTITY", Quantity.Amount);
                    }
                    sqlCommand.ExecuteNonQuery();
                    // Set only after ExecuteNonQuery returns. A validation or database exception
                    // leaves Done unchanged, and unless an earlier save set it, focus goes back to
                    // FromDate.
                    Params.Done = true;
                }
                catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally {
                    ConnectionString.CloseConnection(sqlConn);
                }
                if (Params.Done) this.Close();
                else FromDate.Focus();
            }
        }

        /// <summary>
        /// Leaving a rate field clears the discount, whatever value the rate holds.
        /// </summary>
        private void Rate_Leave(object sender, RoutedEventArgs e) {
            if(Started) SetRates("R");
        }

        /// <summary>
        /// Leaving the discount field clears all three rates, even when the discount is zero.
        /// </summary>
        private void Discount_Leave(object sender, RoutedEventArgs e) {
            if (Started) SetRates("D");
        }

        /// <summary>
        /// Keeps a rate scheme to either rates or a discount. "R" zeroes Discount, and any other
        /// source zeroes RateA to RateC. Both OriginalAmount and Amount are reset on each control
        /// touched.
        /// </summary>
        private void SetRates(string Source = "R") {
            if (Source == "R") {
                Discount.OriginalAmount = 0.0m;
                Discount.Amount = 0.0m;
            }
            else {
                RateA.OriginalAmount = 0.0m;
                RateB.OriginalAmount = 0.0m;
                RateC.OriginalAmount = 0.0m;
                RateA.Amount = 0.0m;
                RateB.Amount = 0.0m;
                RateC.Amount = 0.0m;
            }
        }
    }
}
