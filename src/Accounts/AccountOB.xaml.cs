/*
 * Edits one opening-balance row of an account in ONEX.AOBAL. That is either the account's single
 * row or, in break-up mode, the row whose ID is Params.OldID. Window_Loaded fills defaults from
 * Params and Settings and hides the fields the mode does not use, then calls ReadData, which
 * overwrites the defaults when exactly one row comes back. Save_Click checks the dates, the
 * reconciliation and the stock account's side, saves through ONEX.SAVEACCOUNTOB, and hands the new
 * ID and Done back through Params. Params must therefore be set before the window loads.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System;

namespace Dorleno.Accounts
{
	/// <summary>
	/// Interaction logic for AccountOB.xaml
	/// </summary>
	public partial class AccountOB : Window
	{
        /// <summary>
        /// Read for Name, Account, OldID, Side, BreakUp and ForeignCurrency. ID and Done are
        /// written only by a successful save.
        /// </summary>
        public IOParams Params;
        
        public AccountOB()
		{
			this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
				this.Account.Text = this.Params.Name;
				this.Date.Date = Settings.StartAllDate;
                this.OBal.OriginalAmount = 0.0M;
                // Preselects Credit (index 1) only when Side is exactly "CREDIT"; any other value
                // gives Debit.
                this.OBSide.SelectedIndex = this.Params.Side == "CREDIT" ? 1 : 0;
                this.Exchange.OriginalAmount = 0.0M;
                this.ReconcileDate.Date = null;

                // Without break-up the date and reconciliation fields are hidden, but Date still
                // holds StartAllDate or the stored date, and Save_Click still checks and saves it.
                if (this.Params.BreakUp == false)
                {
                    this.DCaption.Visibility = Visibility.Collapsed;
                    this.Date.Visibility = Visibility.Collapsed;
                    this.RCCaption.Visibility = Visibility.Collapsed;
                    this.Reconciled.Visibility = Visibility.Collapsed;
                    this.RDCaption.Visibility = Visibility.Collapsed;
                    this.ReconcileDate.Visibility = Visibility.Collapsed;
                }

                if (this.Params.ForeignCurrency == false)
                {
                    this.ENCaption.Visibility = Visibility.Collapsed;
                    this.Exchange.Visibility = Visibility.Collapsed;
                }

                this.ReadData();
            }
            catch (Exception Exc)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Exc, this.Title);
            }

            this.OBal.Focus();
        }

        public void ReadData()
        {
            SqlConnection Connection = null;
            SqlCommand C;
            SqlDataAdapter DA;
            DataSet ResultSet;
            DataTable T;
            DataRow R;
            string S;

            try
            {
                Connection = ConnectionString.GetConnection();
                
                S = "SELECT * " +
                    "FROM ONEX.AOBAL " +
                    "WHERE ACCOUNT = @ACCOUNT;";

                // Break-up mode selects by row ID instead of by account. Both parameters are bound
                // either way, and the query text decides which one is used.
                if (this.Params.BreakUp == true)
                {
                    S = "SELECT * " +
                        "FROM ONEX.AOBAL " +
                        "WHERE ID = @ID;";
                }

                C = new SqlCommand(S, Connection);
                C.Parameters.AddWithValue("@ACCOUNT", this.Params.Account);
                C.Parameters.AddWithValue("@ID", this.Params.OldID);
                ResultSet = new DataSet();
                DA = new SqlDataAdapter(C);
                DA.Fill(ResultSet, "T");
                T = ResultSet.Tables["T"];

                // Without break-up, more than one row is refused and no row at all keeps the
                // defaults. With break-up, an OldID above 0 must find its row, while an OldID of 0
                // starts a new row from the defaults.
                if (this.Params.BreakUp == false)
                {
                    if (T.Rows.Count > 1)
                        throw new DorlenoException("Break-up of Opening Balance is available !");
                }

                if (this.Params.BreakUp == true)
                {
                    if (this.Params.OldID > 0)
                    {
                        if (T.Rows.Count == 0)
                            throw new DorlenoException("This row is not available now !");
                    }
                }

                if (T.Rows.Count == 1)
                {
                    R = T.Rows[0];
                    this.Date.Date = (DateTime)R["DATE"];
                    this.OBal.OriginalAmount = (decimal)R["AMOUNT"];
                    // Stored side "D" maps to Debit (index 0) and anything else to Credit.
                    // Reconciled is checked only for "Y".
                    this.OBSide.SelectedIndex = (string)R["SIDE"] == "D" ? 0 : 1;
                    this.Exchange.OriginalAmount = (decimal)R["EXCHANGE"];
                    this.Reconciled.IsChecked = (string)R["RECONCILED"] == "Y" ? true : false;

                    // A null reconciliation date leaves the picker empty, as set in Window_Loaded.
                    if (R["RECONDATE"] != DBNull.Value)
                        this.ReconcileDate.Date = (DateTime)R["RECONDATE"];

                    this.Description.Text = (string)R["DESCRIPTION"];
                }
            }
            catch (Exception Exc)
            {
                // A read failure invalidates the window so that Save_Click's IsValid check can
                // stop a save over data that was never loaded.
                this.Invalidate();
                ExceptionMessage.ShowError(Exc, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            SqlCommand SC;
            string D;

            if (this.IsValid())
            {
                try
                {
                    D = Utility.GetValidatedSQLText(this.Description.Text).Trim();

                    // Checks run in order, and the first failure is thrown and shown. A date must
                    // exist and must not be later than StartAllDate. A reconciled row needs a
                    // reconciliation date no earlier than the opening date.
                    if (this.Date.Date == null)
                        throw new DorlenoException("Enter date of opening balance !");

                    if (this.Date.Date.Value > Settings.StartAllDate)
                        throw new DorlenoException("Date can not be later than " + Settings.StartAllDate.Value.ToShortDateString() + " !");

                    if (this.Reconciled.IsChecked == true)
                    {
                        if (this.ReconcileDate.Date == null)
                            throw new DorlenoException("Enter Date of Reconciliation !");
                    }

                    if (this.Reconciled.IsChecked == true)
                    {
                        if (this.ReconcileDate.Date.Value < this.Date.Date.Value)
                            throw new DorlenoException("Date can not be later than\nDate of Recnciliation !");
                    }

                    // Only a positive amount is checked, and then the special stock account must
                    // be on the Debit side.
                    if (this.OBal.Amount > 0)
                    {
                        SpecialAccount Stock = SpecialAccount.GetSpecialAccount(SpecialAccountType.Stock);

                        if ((Stock.ID == this.Params.Account) && (this.OBSide.SelectedIndex != 0))
                            throw new DorlenoException("Opening balance of\n" + Stock.Name + "\nmust be Debit !");
                    }

                    Connection = ConnectionString.GetConnection();
                    SC = new SqlCommand("EXEC ONEX.SAVEACCOUNTOB @OPERATOR, @SESSION, @ACCOUNT, @OID, " +
                        "@DATE, @AMOUNT, @SIDE, @EXCHANGE, @RECONCILED, @RECONDATE, " +
                        "@DESCRIPTION, @ID OUTPUT; ", Connection);
                    SC.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    SC.Parameters.AddWithValue("@SESSION", Settings.Session);
                    SC.Parameters.AddWithValue("@ACCOUNT", this.Params.Account);
                    SC.Parameters.AddWithValue("@OID", this.Params.OldID);
                    SC.Parameters.AddWithValue("@DATE", this.Date.Date);
                    SC.Parameters.AddWithValue("@AMOUNT", this.OBal.Amount);
                    // Debit (index 0) is saved as "D" and Credit as "C", the codes ReadData maps
                    // back.
                    SC.Parameters.AddWithValue("@SIDE", this.OBSide.SelectedIndex == 0 ? "D" : "C");
                    SC.Parameters.AddWithValue("@EXCHANGE", this.Exchange.Amount);

                    // An unreconciled row always saves "N" with a null date, so any date left in
                    // the picker is dropped.
                    if (this.Reconciled.IsChecked == true)
                    {
                        SC.Parameters.AddWithValue("@RECONCILED", "Y");
                        SC.Parameters.AddWithValue("@RECONDATE", this.ReconcileDate.Date);
                    }
                    else
                    {
                        SC.Parameters.AddWithValue("@RECONCILED", "N");
                        SC.Parameters.AddWithValue("@RECONDATE", DBNull.Value);
                    }

                    SC.Parameters.AddWithValue("@DESCRIPTION", D);
                    SC.Parameters.Add("@ID", SqlDbType.Int);
                    SC.Parameters["@ID"].Direction = ParameterDirection.Output;
                    SC.ExecuteNonQuery();
                    // The procedure returns the saved row's ID through the output parameter. Done
                    // is set last, so any failure before it leaves Done false and keeps the dialog
                    // open with focus on the amount.
                    this.Params.ID = (int)SC.Parameters["@ID"].Value;
                    this.Params.Done = true;
                }
                catch (Exception Exc)
                {
                    ExceptionMessage.ShowError(Exc, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (this.Params.Done)
                    this.Close();
                else
                    this.OBal.Focus();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
