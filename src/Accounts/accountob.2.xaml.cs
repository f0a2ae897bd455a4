/*
 * Lets the user enter or change one opening balance of an account: its date, amount, debit or
 * credit side, exchange value, reconciliation flag and date, and description. Params supplies the
 * account, its name and default side, and whether break-up and a foreign currency apply.
 * Window_Loaded hides the break-up and exchange fields when these are off and sets defaults, then
 * ReadData overwrites the defaults from any stored row. Save_Click validates the entries and runs
 * ONEX.SAVEACCOUNTOB; on success it writes the returned ID and Done into Params and closes the
 * window.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Data.SqlClient;


namespace Dorleno.Accounts
{
	/// <summary>
	/// Interaction logic for AccountOB.xaml
	/// </summary>
	public partial class AccountOB : Window
	{
		/// <summary>
		/// Must be set before the window loads, since Window_Loaded reads it at once; it receives
		/// ID and Done after a successful save.
		/// </summary>
		public IOParams Params;

		public AccountOB()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Account.Text = Params.Name;

				// Defaults shown when no stored row is found: the date is Settings.StartAllDate
				// and both amounts are zero.
				Date.Date = Settings.StartAllDate;

				OBal.OriginalAmount = 0M;
				// A Side of "CREDIT" selects index 1 (Credit); any other value selects Debit.
				OBSide.SelectedIndex = (Params.Side == "CREDIT") ? 1 : 0;
				
				Exchange.OriginalAmount = 0M;

				ReconcileDate.Date = null;

				if (Params.BreakUp == false)
				{
					DCaption.Visibility = Visibility.Collapsed;
					Date.Visibility = Visibility.Collapsed;

					RCCaption.Visibility = Visibility.Collapsed;
					Reconciled.Visibility = Visibility.Collapsed;
					RDCaption.Visibility = Visibility.Collapsed;
					ReconcileDate.Visibility = Visibility.Collapsed;
				}

				if (Params.ForeignCurrency == false)
				{
					ENCaption.Visibility = Visibility.Collapsed;
					Exchange.Visibility = Visibility.Collapsed;
				}

				ReadData();
			}
			catch (Exception Ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(Ex, this.Title);
			}

			OBal.Focus();
		}

		/// <summary>
		/// Without break-up, the row is looked up by account, and more than one row is an error.
		/// With break-up, it is looked up by OldID, and a positive OldID with no row is an error.
		/// Zero rows in other cases, such as break-up with OldID 0, leave the defaults for a new
		/// entry.
		/// </summary>
		public void ReadData()
		{
			SqlConnection C = null;
			try
			{
				C = ConnectionString.GetConnection();

				// Break-up is possible with only one opening balance row per account
				string SQL = "SELECT * FROM ONEX.AOBAL WHERE ACCOUNT = @KEY;";
				int Key = Params.Account;
				if (Params.BreakUp == true)
				{
					SQL = "SELECT * FROM ONEX.AOBAL WHERE ID = @KEY;";
					Key = Params.OldID;
				}
				SqlCommand Cmd = new SqlCommand(SQL, C);
				Cmd.Parameters.AddWithValue("@KEY", Key);
				DataSet DS = new DataSet();
				SqlDataAdapter Adapter = new SqlDataAdapter(Cmd);
				Adapter.Fill(DS, "T");
				DataTable T = DS.Tables["T"];
				if (Params.BreakUp == false && T.Rows.Count > 1)
				{
					throw new DorlenoException("Break-up of Opening Balance is available !");
				}
				if (Params.BreakUp == true && Params.OldID > 0 && T.Rows.Count == 0)
				{
					throw new DorlenoException("This row is not available now !");
				}

				// A single row fills every field. SIDE "D" maps to Debit and anything else to
				// Credit, and a null RECONDATE keeps the reconcile date empty.
				if (T.Rows.Count == 1)
				{
					DataRow R = T.Rows[0];

					Date.Date = (DateTime)R["DATE"];
					OBal.OriginalAmount = (decimal)R["AMOUNT"];
					OBSide.SelectedIndex = ((string)R["SIDE"] == "D") ? 0 : 1;
					Exchange.OriginalAmount = (decimal)R["EXCHANGE"];
					Reconciled.IsChecked = ((string)R["RECONCILED"] == "Y") ? true : false;
					if (R["RECONDATE"] != System.DBNull.Value)
					{
						ReconcileDate.Date = (DateTime)R["RECONDATE"];
					}
					Description.Text = (string)R["DESCRIPTION"];
				}
			}
			catch (Exception Ex)
			{
				// Errors are shown here, not thrown, so Window_Loaded's own catch never receives
				// them.
				this.Invalidate();
				ExceptionMessage.ShowError(Ex, this.Title);
			}
			finally
			{
				ConnectionString.CloseConnection(C);
			}
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				SqlConnection C = null;
				try
				{
					string D = Utility.GetValidatedSQLText(Description.Text).Trim();

					if (Date.Date == null)
					{
						throw new DorlenoException("Enter date of opening balance !");
					}
					// The date may equal Settings.StartAllDate but may not fall after it; when no
					// start date is set, this check is skipped.
					if (Settings.StartAllDate.HasValue && Date.Date.Value > Settings.StartAllDate.Value)
					{
						throw new DorlenoException("Date can not be later than " + Settings.StartAllDate.Value.ToShortDateString() + " !");
					}

					if (Reconciled.IsChecked == true)
					{
						if (ReconcileDate.Date == null)
						{
							throw new DorlenoException("Enter Date of Reconciliation !");
						}
					}
					// Reaching here with Reconciled checked means ReconcileDate was filled, so
					// reading .Value does not fail on null. A reconcile date earlier than the
					// balance date is rejected.
					if (Reconciled.IsChecked == true)
					{
						if (ReconcileDate.Date.Value < Date.Date.Value)
						{
							throw new DorlenoException("Date can not be later than\nDate of Recnciliation !");
						}
					}

					// Stock A/c. OB must be Debit
					if (OBal.Amount > 0M)
					{
						// The side rule is checked only for a positive amount, so a zero balance
						// on the stock account may be saved on either side.
						SpecialAccount Stock = SpecialAccount.GetSpecialAccount(SpecialAccountType.Stock); 
						if (Stock.ID == Params.Account && OBSide.SelectedIndex != 0)
						{
							throw new DorlenoException("Opening balance of\n" + Stock.Name + "\nmust be Debit !");
						}
					}

					C = ConnectionString.GetConnection();
					SqlCommand Cmd = new SqlCommand("EXEC ONEX.SAVEACCOUNTOB @OPERATOR, @SESSION, @ACCOUNT, @OID, @DATE, @AMOUNT, @SIDE, @EXCHANGE, @RECONCILED, @RECONDATE, @DESCRIPTION, @ID OUTPUT; ", C);
					Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

					Cmd.Parameters.AddWithValue("@ACCOUNT", Params.Account);
					Cmd.Parameters.AddWithValue("@OID", Params.OldID);
					Cmd.Parameters.AddWithValue("@DATE", Date.Date);
					Cmd.Parameters.AddWithValue("@AMOUNT", OBal.Amount);
					// Index 0 is stored as "D" and index 1 as "C", matching the mapping that
					// ReadData reads back.
					Cmd.Parameters.AddWithValue("@SIDE", (OBSide.SelectedIndex == 0) ? "D" : "C");
					Cmd.Parameters.AddWithValue("@EXCHANGE", Exchange.Amount);
					// Unreconciled rows save "N" with a null RECONDATE, even if a date was
					// entered.
					if (Reconciled.IsChecked == true)
					{
						Cmd.Parameters.AddWithValue("@RECONCILED", "Y");
						Cmd.Parameters.AddWithValue("@RECONDATE", ReconcileDate.Date);
					}
					else
					{
						Cmd.Parameters.AddWithValue("@RECONCILED", "N");
						Cmd.Parameters.AddWithValue("@RECONDATE", System.DBNull.Value);
					}
					Cmd.Parameters.AddWithValue("@DESCRIPTION", D);
					Cmd.Parameters.Add("@ID", SqlDbType.Int);
					Cmd.Parameters["@ID"].Direction = ParameterDirection.Output;

					Cmd.ExecuteNonQuery();

					// @ID is an Int output parameter that the procedure fills and that is cast
					// only after ExecuteNonQuery. Done is set only when both steps succeed.
					Params.ID = (int)Cmd.Parameters["@ID"].Value;
					Params.Done = true;
				}
				catch (Exception Ex)
				{
					ExceptionMessage.ShowError(Ex, this.Title);
				}
				finally
				{
					ConnectionString.CloseConnection(C);
				}

				// On failure, Done keeps its earlier value and focus returns to the amount for
				// correction.
				if (Params.Done == true)
				{
					this.Close();
				}
				else
				{
					OBal.Focus();
				}
			}
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
