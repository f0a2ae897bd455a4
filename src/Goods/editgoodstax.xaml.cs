/*
 * Loads one goods row by Params.ID and shows its tax, cess, special cess and tax slab in editable
 * controls. It writes the edited values back through the ONEX.SAVEGOODSTAX procedure.
 * Window_Loaded fills the slab list, then calls GetData, then MainTax.ReadData, and hides the
 * optional rows. Params is shared with the caller: the caller supplies ID, Account, Name and Rate,
 * and Save_Click sets Done to true only after the save succeeds. The caller can read Done once the
 * window closes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class EditGoodsTax : Window
    {
        /// <summary>
        /// Must be set before the window loads: Window_Loaded reads Account and Name, GetData reads
        /// ID and Rate, and Save_Click reads Account and sets Done.
        /// </summary>
        public IOParams Params;

        public EditGoodsTax()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SlabCaption.Text = Settings.Global.TaxSystem + " Slabs";
                // The slab list must be in place before GetData runs, because GetData sets
                // Slab.SelectedIndex from the stored slab.
                Slab.ItemsSource = GSTSlabs.GetSlabList();
                // GetData sets MainTax.ID before ReadData is called. It catches its own errors, so
                // a failure there invalidates the window without leaving this try block.
                GetData();
                if(!MainTax.ReadData()) WinExtension.Invalidate(this);

                if (!Settings.Global.IsSpecialCess)
                {
                    SpecialCessCaption.Visibility = Visibility.Collapsed;
                    SpecialCessRate.Visibility = Visibility.Collapsed;
                }
                else
                    SpecialCessCaption.Text = Settings.Global.SpecialCess;

                // An Account of 0 hides the charge row. Save_Click still sends Params.Account and
                // Charge.Amount.
                if (Params.Account == 0)
                {
                    ChargeCaption.Visibility = Visibility.Collapsed;
                    Charge.Visibility = Visibility.Collapsed;
                }
                else
                    ChargeCaption.Text = Params.Name;

                // With the charge row hidden, fixed margins go to the lowest visible row of the
                // inner grid: the cess row if special cess is also hidden, otherwise the special
                // cess row.
                if(ChargeCaption.Visibility == Visibility.Collapsed)
                {
                    if (SpecialCessCaption.Visibility == Visibility.Collapsed)
                    {
                        CessCaption.Margin = new Thickness(0, 0, 0, 0);
                        CessRate.Margin = new Thickness(12, 3, 0, 3);
                    }
                    else
                    {
                        SpecialCessCaption.Margin = new Thickness(0, 0, 0, 0);
                        SpecialCessRate.Margin = new Thickness(12, 3, 0, 3);
                    }
                }
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            // Runs after an error as well, so the tax box always gets the initial focus.
            MainTax.Focus();
        }

        public void GetData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT NAME, MAINTAX, CESS, SPLCESS, TAXSLAB FROM ONEX.GOODS WHERE ID = @ID;", Conn);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet GodownDataSet = new DataSet();
                SqlDataAdapter BillAdapter = new SqlDataAdapter(Command);
                BillAdapter.Fill(GodownDataSet, "T");
                System.Data.DataTable GodownTable = GodownDataSet.Tables["T"];
                // Anything other than exactly one row, for example a goods ID that no longer
                // exists, raises the error below and invalidates the window.
                if (GodownTable.Rows.Count == 1)
                {
                    Goods.Text = (string)GodownTable.Rows[0]["NAME"];
                    // A DBNull in any of these columns fails the cast and goes to the same catch,
                    // which invalidates the window.
                    MainTax.ID = (int)GodownTable.Rows[0]["MAINTAX"];
                    CessRate.OriginalAmount = (decimal)GodownTable.Rows[0]["CESS"];
                    SpecialCessRate.OriginalAmount = (decimal)GodownTable.Rows[0]["SPLCESS"];
                    // The charge comes from the caller's Params.Rate, not from this query.
                    Charge.OriginalAmount = Params.Rate;
                    Slab.SelectedIndex = GSTSlabs.GetSlabIndex((int)GodownTable.Rows[0]["TAXSLAB"]);
                }
                else
                    throw new DorlenoException("Selected Goods or Service is not available now !");
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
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
            // The save runs only when WinExtension.IsValid accepts the window; the load paths
            // above call WinExtension.Invalidate when they fail.
            if (WinExtension.IsValid(this))
            {
                SqlConnection Conn = null;
                try
                {
                    Conn = ConnectionString.GetConnection();
                    // The procedure takes its arguments by position, so their order here must
                    // match its parameter list.
                    SqlCommand Command = new SqlCommand("EXEC ONEX.SAVEGOODSTAX @OPERATOR, @SESSION, @GOODS, @MAINTAX, @CESS, @SPLCESS, @ACCOUNT, @RATE, @TAXSLAB; ", Conn);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@GOODS", Params.ID);
                    Command.Parameters.AddWithValue("@MAINTAX", MainTax.ID);
                    Command.Parameters.AddWithValue("@CESS", CessRate.Amount);
                    Command.Parameters.AddWithValue("@SPLCESS", SpecialCessRate.Amount);
                    Command.Parameters.AddWithValue("@ACCOUNT", Params.Account);
                    Command.Parameters.AddWithValue("@RATE", Charge.Amount);
                    // Turns the combo index back into a stored slab value, the reverse of
                    // GetSlabIndex in GetData.
                    Command.Parameters.AddWithValue("@TAXSLAB", GSTSlabs.GetTaxSlab(Slab.SelectedIndex));
                    Command.ExecuteNonQuery();
                    // Reached only when ExecuteNonQuery returns without an exception.
                    Params.Done = true;
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
                // On failure the window stays open with focus back on the tax box, so the user can
                // retry.
                if (Params.Done)
                    Close();
                else
                    MainTax.Focus();
            }
        }
    }
}
