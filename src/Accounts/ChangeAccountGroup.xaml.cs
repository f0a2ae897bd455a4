/*
 * A WPF window loads one existing account and lets the user change its name, code, parent group
 * and many party and ledger settings, then writes them back. Window_Loaded fills the header fields
 * from Params, loads the parent group picker and calls ReadData, which runs ONEX.ACCOUNTREAD and
 * copies its output parameters into the controls. Save_Click validates and confirms the one-way
 * sub-account or special-control choice, then SaveAccount sends every control's value to
 * ONEX.ACCOUNTWRITE and sets Params.Done. The Started flag keeps the two checkbox handlers idle
 * while loaded values are being assigned. Once loading is done, checking either box clears the
 * other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Accounts
{
    public partial class ChangeAccountGroup : Window
    {
        /// <summary>
        /// Carries ID, Name, Code, Type and ParentID into the window and Done back out. It must be
        /// assigned before the window loads, otherwise the reads in Window_Loaded throw and land in
        /// its catch.
        /// </summary>
        public IOParams Params;
        public System.Data.DataTable T;
        /// <summary>
        /// Stays false until the end of Window_Loaded, so setting SubAccount or SplControl from
        /// database values in ReadData does not trigger the handlers that uncheck the other box.
        /// </summary>
        private bool Started = false;

        #region Initialize

        public ChangeAccountGroup()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// Order matters here: the party type list is bound before ReadData selects an entry by
        /// index, and Started is raised only after all loaded values are in place.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetHelp();

            try
            {
                Account.Text = Params.Name;
                Code.Text = Params.Code;

                if ("CIR".IndexOf(Params.Type) >= 0) Account.IsReadOnly = true;

                Groups.ID = Params.ParentID;

                // A failed group read invalidates the window but does not stop loading; the rest
                // of the fields are still read.
                if (!Groups.ReadData()) this.Invalidate();

                // ReadData converts the stored party type code to a position in this same list, so
                // it has to be bound first.
                Partytype.ItemsSource = PartyType.PartyTypes;

                ReadData();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Sits outside the try, so it runs even when loading failed. Only administrators can
            // move the account to another group when Settings.LockGroup is on.
            Groups.IsEnabled = Settings.Global.IsAdministrator || !Settings.LockGroup;

            Account.Focus();

            Started = true;
        }
        public void SetHelp()
        {
            // Builds the help tooltip from a heading line followed by a blue label and the shared
            // GlobalStrings.Charge text.
            HelpBox.ToolTip = new TextBlock().AddLineBreak()
                .AddText("Please Note", FontStyles.Normal, FontWeights.ExtraLight, System.Windows.Media.Brushes.Black, 14).AddLineBreak().AddLineBreak()
                .AddText("Charge", FontStyles.Normal, FontWeights.Normal, System.Windows.Media.Brushes.Blue, 11)
                .AddText(GlobalStrings.Charge, FontStyles.Normal, FontWeights.Normal, System.Windows.Media.Brushes.Black, 11).AddLineBreak()
            ;
        }

        /// <summary>
        /// Runs the read procedure once and maps each output parameter onto a control. Flags come
        /// back as "Y"/"N", picker controls receive both an ID and a display name, and amounts go
        /// into OriginalAmount. On any failure the window is invalidated, and the controls filled
        /// so far stay as they are.
        /// </summary>
        public void ReadData()
        {
            SqlConnection cn = null;

            try
            {
                cn = ConnectionString.GetConnection();
                // Each @name in this text must have an entry with the same name in Parameters
                // below. Only @ID is an input; all the others are OUTPUT.
                SqlCommand _Command = new("EXEC ONEX.ACCOUNTREAD @ID, @ACTIVE OUTPUT, @CHARGE OUTPUT, @PRICECATEGORY OUTPUT, @NOINCEXP OUTPUT, @CASH OUTPUT, @PARTYTYPE OUTPUT, @FOREIGNCURRENCY OUTPUT, @LONGNAME OUTPUT, @CHEQUENAME OUTPUT, @PAYMENTTERM OUTPUT, @DISCOUNT OUTPUT, @CREDITLIMIT OUTPUT, @SALESMAN OUTPUT, @COMMISSION OUTPUT, @PRIORPERIOD OUTPUT, @ROUTE OUTPUT, @BILLWISE OUTPUT, @CREDITPERIOD OUTPUT, @SUBACCOUNT OUTPUT, @SPLCONTROL OUTPUT, @CONTROLID OUTPUT, @AGENCY OUTPUT, @REMARKS OUTPUT, @COUNTRYNAME OUTPUT, @PCNAME OUTPUT, @TERM OUTPUT, @SALESMANNAME OUTPUT, @ROUTENAME OUTPUT, @COUNTRY OUTPUT, @PRICINGPOLICY OUTPUT; ", cn);

                _Command.Parameters.AddWithValue("@ID", Params.ID);
                // Character outputs need an explicit size, and SqlClient returns at most that many
                // characters. Each size must therefore be as wide as the value the procedure
                // returns.
                _Command.Parameters.Add("@ACTIVE", System.Data.SqlDbType.Char, 1).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@CHARGE", System.Data.SqlDbType.Char, 1).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@PRICECATEGORY", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@NOINCEXP", System.Data.SqlDbType.Char, 1).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@CASH", System.Data.SqlDbType.Char, 1).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@PARTYTYPE", System.Data.SqlDbType.Char, 4).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@FOREIGNCURRENCY", System.Data.SqlDbType.Char, 1).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@LONGNAME", System.Data.SqlDbType.VarChar, 100).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@CHEQUENAME", System.Data.SqlDbType.VarChar, 100).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@PAYMENTTERM", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@DISCOUNT", System.Data.SqlDbType.Decimal).Direction = System.Data.ParameterDirection.Output;
                // Precision 18 and scale 4 keep four decimal places. Without a scale the returned
                // decimal could lose its fraction.
                _Command.Parameters["@DISCOUNT"].Precision = 18;
                _Command.Parameters["@DISCOUNT"].Scale = 4;
                _Command.Parameters.Add("@CREDITLIMIT", System.Data.SqlDbType.Decimal).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters["@CREDITLIMIT"].Precision = 18;
                _Command.Parameters["@CREDITLIMIT"].Scale = 4;
                _Command.Parameters.Add("@SALESMAN", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@COMMISSION", System.Data.SqlDbType.Decimal).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters["@COMMISSION"].Precision = 18;
                _Command.Parameters["@COMMISSION"].Scale = 4;
                _Command.Parameters.Add("@PRIORPERIOD", System.Data.SqlDbType.Decimal).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters["@PRIORPERIOD"].Precision = 18;
                _Command.Parameters["@PRIORPERIOD"].Scale = 4;
                _Command.Parameters.Add("@ROUTE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@BILLWISE", System.Data.SqlDbType.Char, 1).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@CREDITPERIOD", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@SUBACCOUNT", System.Data.SqlDbType.Char, 1).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@SPLCONTROL", System.Data.SqlDbType.Char, 1).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@CONTROLID", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@AGENCY", System.Data.SqlDbType.Char, 1).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@REMARKS", System.Data.SqlDbType.VarChar, 100).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@COUNTRYNAME", System.Data.SqlDbType.VarChar, 100).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@PCNAME", System.Data.SqlDbType.VarChar, 30).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@TERM", System.Data.SqlDbType.VarChar, 100).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@SALESMANNAME", System.Data.SqlDbType.VarChar, 50).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@ROUTENAME", System.Data.SqlDbType.VarChar, 50).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@COUNTRY", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                _Command.Parameters.Add("@PRICINGPOLICY", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;

                // The output values can be read only after this call returns.
                _Command.ExecuteNonQuery();

                // Only "Y" ticks the box; any other text clears it. A NULL output arrives as
                // DBNull, which fails these string and int casts and sends control to the catch.
                Active.IsChecked = (string)_Command.Parameters["@ACTIVE"].Value == "Y";

                Charge.IsChecked = (string)_Command.Parameters["@CHARGE"].Value == "Y";

                Price.ID = (int)_Command.Parameters["@PRICECATEGORY"].Value;
                Price.EntityName = (string)_Command.Parameters["@PCNAME"].Value;

                NoIncExp.IsChecked = (string)_Command.Parameters["@NOINCEXP"].Value == "Y";

                Cash.IsChecked = (string)_Command.Parameters["@CASH"].Value == "Y";

                // The Char(4) output comes back blank-padded to four characters, so it is trimmed
                // before it is looked up among the party types.
                Partytype.SelectedIndex = PartyType.GetIndex(((string)_Command.Parameters["@PARTYTYPE"].Value).Trim());

                ForeignCurrency.IsChecked = (string)_Command.Parameters["@FOREIGNCURRENCY"].Value == "Y";

                LongName.Text = (string)_Command.Parameters["@LONGNAME"].Value;

                ChequeName.Text = (string)_Command.Parameters["@CHEQUENAME"].Value;

                Terms.ID = (int)_Command.Parameters["@PAYMENTTERM"].Value;
                Terms.EntityName = (string)_Command.Parameters["@TERM"].Value;

                Discount.OriginalAmount = (decimal)_Command.Parameters["@DISCOUNT"].Value;
                CreditLimit.OriginalAmount = (decimal)_Command.Parameters["@CREDITLIMIT"].Value;

                Salesman.ID = (int)_Command.Parameters["@SALESMAN"].Value;
                Salesman.EntityName = (string)_Command.Parameters["@SALESMANNAME"].Value;
                Commision.OriginalAmount = (decimal)_Command.Parameters["@COMMISSION"].Value;

                // Prior balance is stored signed but shown as a side plus a magnitude. For
                // example, -250.5 gives PriorSide 1 and amount 250.5. Zero counts as side 0.
                decimal _Prior = (decimal)_Command.Parameters["@PRIORPERIOD"].Value;
                PriorSide.SelectedIndex = _Prior >= 0 ? 0 : 1;
                PriorPeriod.OriginalAmount = Math.Abs(_Prior);

                Route.ID = (int)_Command.Parameters["@ROUTE"].Value;
                Route.EntityName = (string)_Command.Parameters["@ROUTENAME"].Value;

                Bill.IsChecked = (string)_Command.Parameters["@BILLWISE"].Value == "Y";

                // The integer credit period is shown in an amount control. SaveAccount casts it
                // back to int.
                CreditPeriod.OriginalAmount = (int)_Command.Parameters["@CREDITPERIOD"].Value;

                SubAccount.IsChecked = (string)_Command.Parameters["@SUBACCOUNT"].Value == "Y";

                SplControl.IsChecked = (string)_Command.Parameters["@SPLCONTROL"].Value == "Y";

                ControlId.ID = (int)_Command.Parameters["@CONTROLID"].Value;

                // An account already saved as a sub account or special control has both boxes and
                // the special panel locked. Save_Click reads SubAccount.IsEnabled to tell whether
                // the choice is new and needs confirming.
                if ((bool)SubAccount.IsChecked || (bool)SplControl.IsChecked)
                {
                    SubAccount.IsEnabled = false;
                    SplControl.IsEnabled = false;
                    SplPanel.IsEnabled = false;
                }

                // Details of the linked control account are read only when an ID is set. Zero
                // means there is none.
                if (ControlId.ID > 0) ControlId.ReadData();

                Agency.IsChecked = (string)_Command.Parameters["@AGENCY"].Value == "Y";

                Remarks.Text = (string)_Command.Parameters["@REMARKS"].Value;

                Country.Text = (string)_Command.Parameters["@COUNTRYNAME"].Value;

                // When the account's country equals Settings.CountryId, the foreign currency box
                // cannot be changed. It keeps whatever value was loaded.
                if ((int)_Command.Parameters["@COUNTRY"].Value == Settings.CountryId)
                {
                    ForeignCurrency.IsEnabled = false;
                }

                PricingPolicy.ID = (int)_Command.Parameters["@PRICINGPOLICY"].Value;
                // Unlike ControlId, the pricing policy is read even when its ID is zero.
                PricingPolicy.ReadData();
            }
            catch (Exception ex)
            {
                // Marks the window invalid after a partial load so that the user is warned about
                // it.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs on success and on failure alike, including when GetConnection threw and cn
                // is still null.
                ConnectionString.CloseConnection(cn);
            }
        }

        #endregion Initialize

        #region Main Buttons

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Confirmation is needed only while the sub/special boxes are still editable and one of
        /// them is ticked. Answering No, or choosing special control with no control account,
        /// cancels the save with no database call.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                bool _Allow = true;

                if (SubAccount.IsEnabled && ((bool)SubAccount.IsChecked || (bool)SplControl.IsChecked))
                {
                    // The message names the chosen option using the checkbox's Content, which is
                    // cast to string.
                    if (AlertBox.MessageBoxEx("P L E A S E    N O T E\n\nYou have selected this account as\n" + (SubAccount.IsChecked == true ? (string)SubAccount.Content : (string)SplControl.Content) + ".\nThis can NOT be reversed later !!!\n\nContinue saving ?", "Save", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        _Allow = false;
                    }
                    else if ((bool)SplControl.IsChecked && ControlId.ID == 0)
                    {
                        // This check is reached only after the user answered Yes. A special
                        // control account must point to a control account, and ID 0 means none was
                        // picked.
                        _Allow = false;
                        AlertBox.MessageBoxEx("You must select a Control Account\ncorresponding to this Special Control Account !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                if (_Allow)
                {
                    // Clears a control account picked earlier when special control is no longer
                    // ticked, so that its ID is not written with the account.
                    if (SplControl.IsChecked == false) ControlId.ResetData();
                    
                    SaveAccount();
                }
            }
        }
        /// <summary>
        /// Checks the name and the parent group first and throws a DorlenoException if either
        /// fails. The catch shows the message and nothing is written. Free-text fields pass through
        /// Utility.GetValidatedSQLText and are then trimmed.
        /// </summary>
        public void SaveAccount()
        {
            SqlConnection cn = null;

            try
            {
                string _Name = Utility.GetValidatedSQLText(Account.Text).Trim();
                // A name made only of spaces trims to length 0 and is rejected.
                if (_Name.Length < 1)
                    throw new DorlenoException("Account name is empty !");

                string _Code = Utility.GetValidatedSQLText(Code.Text).Trim();

                // Groups.ID 0 means no parent group is selected.
                if (Groups.ID == 0)
                    throw new DorlenoException("A parent group must be selected !");

                cn = ConnectionString.GetConnection();
                SqlCommand _Command = new("EXEC ONEX.ACCOUNTWRITE @OPERATOR, @SESSION, @ID, @ACCOUNTNAME, @CODE, @GROUP, @PARENT, @ACTIVE, @CHARGE, @PRICECATEGORY, @NOINCEXP, @CASH, @PARTYTYPE, @FOREIGNCURRENCY, @LONGNAME, @CHEQUENAME, @PAYMENTTERM, @DISCOUNT, @CREDITLIMIT, @SALESMAN, @COMMISSION, @PRIORPERIOD, @ROUTE, @BILLWISE, @CREDITPERIOD, @SUBACCOUNT, @SPLCONTROL, @CONTROLID, @AGENCY, @REMARKS, @DATE, @PRICINGPOLICY;", cn);

                _Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                _Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                _Command.Parameters.AddWithValue("@ID", Params.ID);
                _Command.Parameters.AddWithValue("@ACCOUNTNAME", _Name);
                _Command.Parameters.AddWithValue("@CODE", _Code);
                _Command.Parameters.AddWithValue("@GROUP", Settings.AccountGrouping);
                _Command.Parameters.AddWithValue("@PARENT", Groups.ID);
                _Command.Parameters.AddWithValue("@ACTIVE", Active.IsChecked == true ? "Y" : "N");
                _Command.Parameters.AddWithValue("@CHARGE", Charge.IsChecked == true ? "Y" : "N");
                _Command.Parameters.AddWithValue("@PRICECATEGORY", Price.ID);
                _Command.Parameters.AddWithValue("@NOINCEXP", NoIncExp.IsChecked == true ? "Y" : "N");
                _Command.Parameters.AddWithValue("@CASH", Cash.IsChecked == true ? "Y" : "N");
                // With no party type selected, this line throws, and the catch reports the error.
                _Command.Parameters.AddWithValue("@PARTYTYPE", ((PartyType)Partytype.SelectedValue).Type);
                _Command.Parameters.AddWithValue("@FOREIGNCURRENCY", ForeignCurrency.IsChecked == true ? "Y" : "N");
                _Command.Parameters.AddWithValue("@LONGNAME", Utility.GetValidatedSQLText(LongName.Text).Trim());
                _Command.Parameters.AddWithValue("@CHEQUENAME", Utility.GetValidatedSQLText(ChequeName.Text).Trim());
                _Command.Parameters.AddWithValue("@PAYMENTTERM", Terms.ID);
                _Command.Parameters.AddWithValue("@DISCOUNT", Discount.Amount);
                _Command.Parameters.AddWithValue("@CREDITLIMIT", CreditLimit.Amount);
                _Command.Parameters.AddWithValue("@SALESMAN", Salesman.ID);
                _Command.Parameters.AddWithValue("@COMMISSION", Commision.Amount);
                // Turns side and magnitude back into a signed value: side 1 with 250.5 writes
                // -250.5, which matches how ReadData split it.
                decimal _Prior = PriorPeriod.Amount * (PriorSide.SelectedIndex == 0 ? 1 : -1);
                _Command.Parameters.AddWithValue("@PRIORPERIOD", _Prior);
                _Command.Parameters.AddWithValue("@ROUTE", Route.ID);
                _Command.Parameters.AddWithValue("@BILLWISE", Bill.IsChecked == true ? "Y" : "N");
                // The cast drops any fraction toward zero, so 30.9 is written as 30.
                _Command.Parameters.AddWithValue("@CREDITPERIOD", (int)CreditPeriod.Amount);
                _Command.Parameters.AddWithValue("@SUBACCOUNT", SubAccount.IsChecked == true ? "Y" : "N");
                _Command.Parameters.AddWithValue("@SPLCONTROL", SplControl.IsChecked == true ? "Y" : "N");
                _Command.Parameters.AddWithValue("@CONTROLID", ControlId.ID);
                _Command.Parameters.AddWithValue("@AGENCY", Agency.IsChecked == true ? "Y" : "N");
                _Command.Parameters.AddWithValue("@REMARKS", Utility.GetValidatedSQLText(Remarks.Text).Trim());
                // Every save sends Settings.StartAllDate as the date, not a value taken from this
                // window.
                _Command.Parameters.AddWithValue("@DATE", Settings.StartAllDate);
                _Command.Parameters.AddWithValue("@PRICINGPOLICY", PricingPolicy.ID);

                _Command.ExecuteNonQuery();

                // Set only after the write procedure returned without throwing. The check below
                // and the caller both rely on it.
                Params.Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }

            // Closes on success. On failure it stays open with focus on the name so the user can
            // correct it.
            if (Params.Done)
                this.Close();
            else
                Account.Focus();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion Main Buttons

        #region Other Buttons

        /// <summary>
        /// Opens the property dialog modally for this account, passing its name, type "A" and its
        /// ID. Errors raised while the dialog is opening or running are shown, and the window stays
        /// open.
        /// </summary>
        private void Property_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PropertyParams ioParams = new(Params.Name, "A", Params.ID, 0, 0);
                Dorleno.PropertySystem.GetProperty getProperty = new()
                {
                    IOParams = ioParams,
                    Owner = this
                };
                getProperty.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }
        
        #endregion Other Buttons

        #region Special Handling

        /// <summary>
        /// Ignored during loading because Started is false. Afterwards, ticking sub account unticks
        /// special control.
        /// </summary>
        private void Subaccount_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                if ((bool)SubAccount.IsChecked)
                {
                    SplControl.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Mirror of Subaccount_Checked: once loading is done, ticking special control unticks sub
        /// account, so only one of the two can be ticked.
        /// </summary>
        private void SplControl_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                if ((bool)SplControl.IsChecked)
                {
                    SubAccount.IsChecked = false;
                }
            }
        }

        #endregion Special Handling
    }
}
