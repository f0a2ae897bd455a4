/*
 * Shows the tax settings of one goods record in a dialog and saves them. The settings are main
 * tax, cess, special cess, tax slab and an optional account charge. Window_Loaded fills the slab
 * list and calls GetData, which reads the row for Params.ID into the controls. It then hides the
 * special cess and charge fields according to the settings and Params.Account, and moves margins
 * onto the rows that stay visible. Save_Click sends every value, with the operator and session, to
 * ONEX.SAVEGOODSTAX and sets Params.Done so the caller can tell a save from a cancel after the
 * window closes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    //
    //  EDIT GOODS TAX
    //
    public partial class EditGoodsTax : Window
    {
        /// <summary>
        /// Set by the caller before the window loads. ID picks the goods row, Account of 0 hides
        /// the charge, Name captions the charge and Rate is its starting amount; Done is set to
        /// true here only after a save succeeds.
        /// </summary>
        public IOParams Params;
        
        public EditGoodsTax()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        //
        //  WINDOW LOADED
        //
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SlabCaption.Text = Settings.Global.TaxSystem + " Slabs";
                // The slab list must be bound before GetData runs, because GetData sets
                // Slab.SelectedIndex from the stored TAXSLAB value.
                this.Slab.ItemsSource = GSTSlabs.GetSlabList();
                this.GetData();
                // ReadData runs after GetData has set MainTax.ID from the row; if it returns
                // false, Invalidate is called.
                if (this.MainTax.ReadData() == false)
                    this.Invalidate();

                if (Settings.Global.IsSpecialCess == false)
                {
                    this.SpecialCessCaption.Visibility = System.Windows.Visibility.Hidden;
                    this.SpecialCessRate.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.SpecialCessCaption.Text = Settings.Global.SpecialCess;
                }

                if (this.Params.Account == 0)
                {
                    this.ChargeCaption.Visibility = System.Windows.Visibility.Hidden;
                    this.Charge.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                    this.ChargeCaption.Text = Params.Name;

                // With the charge hidden, the margins move to another row. If special cess is also
                // hidden, the cess row gets them: for example, Account 0 and IsSpecialCess false
                // give CessCaption a zero margin and CessRate (12,3,0,3). Otherwise the special
                // cess row gets them.
                if (this.ChargeCaption.Visibility == System.Windows.Visibility.Hidden)
                {
                    if (this.SpecialCessCaption.Visibility == System.Windows.Visibility.Hidden)
                    {
                        this.CessCaption.Margin = new Thickness(0, 0, 0, 0);
                        this.CessRate.Margin = new Thickness(12, 3, 0, 3);
                    }
                    else
                    {
                        this.SpecialCessCaption.Margin = new Thickness(0, 0, 0, 0);
                        this.SpecialCessRate.Margin = new Thickness(12, 3, 0, 3);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(this.Title);
            }
            // Reached even after an error, because the catch does not return.
            this.MainTax.Focus();
        }

        //
        //  GET DATA
        //
        public void GetData()
        {
            SqlConnection TConnection = null;

            try
            {
                TConnection = ConnectionString.GetConnection();

                string CommandText = "SELECT NAME, MAINTAX, CESS, SPLCESS, TAXSLAB FROM ONEX.GOODS WHERE ID = @ID;";
                SqlCommand TCommand = new SqlCommand(CommandText, TConnection);
                TCommand.Parameters.AddWithValue("@ID", this.Params.ID);
                DataSet TData = new DataSet();
                SqlDataAdapter ADITEM = new SqlDataAdapter(TCommand);
                ADITEM.Fill(TData, "T");
                DataTable temptable = TData.Tables["T"];

                // Exactly one row is required; no row throws, and the catch below calls Invalidate
                // and shows the message.
                if (temptable.Rows.Count == 1)
                {
                    this.Goods.Text = (string)temptable.Rows[0]["NAME"];
                    // The direct casts need non-null columns; a DBNull value throws
                    // InvalidCastException, which the same catch handles.
                    this.MainTax.ID = (int)temptable.Rows[0]["MAINTAX"];
                    this.CessRate.OriginalAmount = (decimal)temptable.Rows[0]["CESS"];
                    this.SpecialCessRate.OriginalAmount = (decimal)temptable.Rows[0]["SPLCESS"];
                    // The charge comes from Params.Rate, not from the goods row.
                    this.Charge.OriginalAmount = this.Params.Rate;
                    this.Slab.SelectedIndex = GSTSlabs.GetSlabIndex((int)temptable.Rows[0]["TAXSLAB"]);
                }
                else
                    throw new DorlenoException("Selected Goods or Service is not available now !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(TConnection);
            }
        }

        //
        //  WINDOW CLOSE
        //
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        //
        //  CANCEL CLICK
        //
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //
        //  SAVE CLICK
        //
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written unless IsValid returns true.
            if (this.IsValid() == true)
            {
                SqlConnection TConnection = null;
                try
                {
                    TConnection = ConnectionString.GetConnection();
                    string CommandText = "EXEC ONEX.SAVEGOODSTAX @OPERATOR, @SESSION, @GOODS, @MAINTAX, @CESS, @SPLCESS, @ACCOUNT, @RATE, @TAXSLAB; ";

                    SqlCommand TCommand = new SqlCommand(CommandText, TConnection);

                    TCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    TCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    TCommand.Parameters.AddWithValue("@GOODS", this.Params.ID);
                    TCommand.Parameters.AddWithValue("@MAINTAX", this.MainTax.ID);
                    // The saved rates come from Amount, while GetData loaded the stored values
                    // into OriginalAmount.
                    TCommand.Parameters.AddWithValue("@CESS", this.CessRate.Amount);
                    TCommand.Parameters.AddWithValue("@SPLCESS", this.SpecialCessRate.Amount);
                    // Account is sent even when it is 0 and the charge field is hidden, together
                    // with Charge.Amount.
                    TCommand.Parameters.AddWithValue("@ACCOUNT", this.Params.Account);
                    TCommand.Parameters.AddWithValue("@RATE", this.Charge.Amount);
                    // GetTaxSlab maps the selected list index back to a slab value, which is the
                    // reverse of the GetSlabIndex lookup in GetData.
                    TCommand.Parameters.AddWithValue("@TAXSLAB", GSTSlabs.GetTaxSlab(this.Slab.SelectedIndex));

                    TCommand.ExecuteNonQuery();
                    // Set only if ExecuteNonQuery returned without throwing; on an error Done
                    // keeps whatever value it already had.
                    this.Params.Done = true;
                }
                catch (Exception ex)
                {
                    ex.ShowError(this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(TConnection);
                }

                // After a failed save the window stays open, and focus goes back to MainTax for
                // another try.
                if (this.Params.Done == true)
                    this.Close();
                else
                    this.MainTax.Focus();
            }
        }
    }
}
