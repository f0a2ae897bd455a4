/*
 * A WPF dialog that applies one chosen field change to a filtered set of goods in a single
 * database call. On load, it hides or relabels optional controls based on global tax settings and
 * on Params, whose Account value selects between two modes. GetSql builds the statement from the
 * checked caption and records that caption in UpdateCaption. Save_Click asks for confirmation
 * naming that caption, then SaveAsync runs the statement through Save_Async and closes the window
 * on success. InProgress is set before a save starts and cleared when it ends, so clicking Save
 * again while a save is running only shows a wait message.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsBulkUpdate.xaml
    /// </summary>
    public partial class GoodsBulkUpdate : Window
    {
        /// <summary>
        /// Sql is a filter clause appended directly after the generated SET or SELECT text. Account
        /// 0 means there is no charge account, and a nonzero Account enables the Charge controls,
        /// captioned with Name.
        /// </summary>
        public IOParams Params; // SQL and Account as Input

        private string UpdateCaption = "";
        /// <summary>
        /// Stays true from confirmation until SaveAsync finishes, whether or not the save
        /// succeeded.
        /// </summary>
        private bool InProgress = false;

        public GoodsBulkUpdate()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CessCaption.Content = Settings.Global.TaxSystem + " Cess";

                if (!Settings.Global.IsSpecialCess)
                {
                    SpecialCessCaption.Visibility = Visibility.Collapsed;
                    SpecialCessRate.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SpecialCessCaption!.Content = Settings.Global.SpecialCess;
                }

                // With no account, the per-goods charge option is removed from the form.
                if (Params.Account == 0)
                {
                    ChargeCaption.Visibility = Visibility.Collapsed;
                    Charge.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ChargeCaption.Content = Params.Name;
                }

                HSNMainTaxCaption.Content = Settings.Global.TaxSystem + " from HSN/SAC";
                TaxSlabCaption.Content = Settings.Global.TaxSystem + " Slabs";
                Slab.ItemsSource = GSTSlabs.GetSlabList();
                Slab.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            // The layout width and focus are applied even when loading failed.
            Help.Width = TaxInclusiveCaption.ActualWidth + 312;
            MainTax.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public string GetSql()
        {
            string Sql = "";

            // With the charge caption unchecked, the result is one UPDATE on ONEX.GOODS. With it
            // checked, the charges in ONEX.GOODSTAX are rewritten instead.
            if (ChargeCaption.IsChecked == false)
            {
                Sql = "UPDATE ONEX.GOODS SET ";

                if (MainTaxCaption.IsChecked == true)
                {
                    // Each checked caption appends its assignment and overwrites UpdateCaption, so
                    // the last checked one names the update.
                    UpdateCaption = (string)MainTaxCaption.Content;
                    Sql = Sql + "MAINTAX = " + MainTax.ID.ToString();
                };

                if (CessCaption.IsChecked == true)
                {
                    UpdateCaption = (string)CessCaption.Content;
                    // Invariant culture keeps a dot as the decimal separator on any locale; for
                    // example, 12.5 becomes "12.500". Discount uses two decimals instead.
                    Sql = Sql + "CESS = " + CessRate.Amount.ToString("F3", CultureInfo.InvariantCulture);
                }

                if (SpecialCessCaption.IsChecked == true)
                {
                    UpdateCaption = (string)SpecialCessCaption.Content;
                    Sql = Sql + "SPLCESS = " + SpecialCessRate.Amount.ToString("F3", CultureInfo.InvariantCulture);
                }

                if (DiscountCaption.IsChecked == true)
                {
                    UpdateCaption = (string)DiscountCaption.Content;
                    Sql = Sql + "DISCOUNT = " + Discount.Amount.ToString("F2", CultureInfo.InvariantCulture);
                }

                if (TaxInclusiveCaption.IsChecked == true)
                {
                    UpdateCaption = (string)TaxInclusiveCaption.Content;
                    Sql = Sql + "TAXINCLUDED = '" + (TaxInclusive.IsChecked == true ? "Y" : "N") + "'";
                }

                if (HSNCaption.IsChecked == true)
                {
                    UpdateCaption = (string)HSNCaption.Content;
                    Sql = Sql + "HSN = " + HSN.ID.ToString();
                }

                if (AccountSetCaption.IsChecked == true)
                {
                    UpdateCaption = (string)AccountSetCaption.Content;
                    Sql = Sql + "ACCOUNTSET = " + AccountSet.ID.ToString();
                }

                if (PCTCaption.IsChecked == true)
                {
                    UpdateCaption = (string)PCTCaption.Content;
                    Sql = Sql + "PRICETABLE = " + PCT.ID.ToString();
                }

                if (HSNMainTaxCaption.IsChecked == true)
                {
                    UpdateCaption = (string)HSNMainTaxCaption.Content;
                    // The value is computed on the server for each row, from that row's own HSN
                    // and current MAINTAX.
                    Sql = Sql + "MAINTAX = ONEX.GETMAINTAXFROMHSN(HSN, MAINTAX)";
                };

                if (TaxSlabCaption.IsChecked == true)
                {
                    UpdateCaption = (string)TaxSlabCaption.Content;
                    // The slab index is mapped through GSTSlabs; on load it defaults to index 0.
                    Sql = Sql + "TAXSLAB = " + GSTSlabs.GetTaxSlab(Slab.SelectedIndex);
                }

                // The filter follows the assignment directly, for example "UPDATE ONEX.GOODS SET
                // MAINTAX = 5" followed by Params.Sql.
                Sql = Sql + Params.Sql + ";";
            }
            else
            {
                UpdateCaption = (string)ChargeCaption.Content;
                // The matching goods IDs go into the temp table #GOODSID, keyed so each ID appears
                // once. Then every existing rate for this account on those goods is deleted.
                Sql = "CREATE TABLE #GOODSID (GOODS INT PRIMARY KEY); INSERT INTO #GOODSID(GOODS) SELECT ID FROM ONEX.GOODS" + Params.Sql + "; DELETE FROM ONEX.GOODSTAX WHERE ACCOUNT = " + Params.Account.ToString() + " AND EXISTS (SELECT GOODS FROM #GOODSID WHERE #GOODSID.GOODS = GOODSTAX.GOODS); ";

                // When the amount is zero or below, the matched goods are left with no row for
                // this account, which removes the charge. An amount of 2.5 inserts rate 2.500 for
                // each matched goods.
                if(Charge.Amount > 0)
                {
                    Sql = Sql + "INSERT INTO ONEX.GOODSTAX (GOODS, ACCOUNT, RATE) SELECT GOODS, " + Params.Account.ToString() + ", " + Charge.Amount.ToString("F3", CultureInfo.InvariantCulture) + " FROM #GOODSID; ";
                }

                // The stored procedure runs after the GOODSTAX rows have been replaced.
                Sql = Sql + "EXEC ONEX.SAVEGOODSCHARGES;";
            }

            return Sql;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // If validation fails, no statement is built and no confirmation is shown.
            if (!this.IsValid()) { return; }

            if (InProgress == false)
            {
                string Sql = GetSql();

                if (AlertBox.MessageBoxEx("You are about to update" + "\n" + UpdateCaption + "\n" + "in bulk.\n\nAre you sure you want to save changes ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    WaitText.Text = "Update in progress ...";
                    InProgress = true;
                    // This call is not awaited, so the handler returns while the save runs;
                    // InProgress guards against a second start.
                    SaveAsync(Sql);
                }
            }
            else
            {
                WaitText.Text = "An update is in progress. Please wait ...";
            };

        }

        public async Task SaveAsync(string Sql)
        {
            // On failure, Save_Async has already shown the error, and the window stays open so the
            // user can retry.
            if (await Save_Async(Sql) == true)
            {
                AlertBox.MessageBoxEx("Update completed !", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }

            // Reset on both success and failure, so Save works again afterwards.
            InProgress = false;
        }

        public async Task<bool> Save_Async(string SqlParameter)
        {
            // Stays true unless the catch block runs.
            bool Saved = true;
            WaitBox.StartWait();
            WaitText.Visibility = Visibility.Visible;
            SqlConnection? Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // The built statement is not executed directly; it is passed as @SQL to
                // ONEX.EXECUTESQL, together with the operator, the session and a log message.
                SqlCommand Save_Command = new SqlCommand("EXEC ONEX.EXECUTESQL @OPERATOR, @SESSION, @SQL, @MESSAGE; ", Connection);
                Save_Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Save_Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Save_Command.Parameters.AddWithValue("@SQL", SqlParameter);
                Save_Command.Parameters.AddWithValue("@MESSAGE", "Bulk Update : " + UpdateCaption);

                await Save_Command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                Saved = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on success and on failure, closing the connection and clearing the wait
                // display; Connection is still null here if opening it threw.
                ConnectionString.CloseConnection(Connection);
                WaitText.Text = "";
                WaitText.Visibility = Visibility.Collapsed;
                WaitBox.StopWait();
            }

            return Saved;
        }
    }
}
