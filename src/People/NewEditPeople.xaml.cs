/*
 * Shows a modal form that creates or edits one customer or vendor row. The caller passes IOParams:
 * ID 0 means a new entry, and Account preselects the control account. On load, an existing row is
 * read into the controls, then the account and country boxes read their data. EnableControls then
 * decides whether an opening balance can be entered and, for new entries, takes the country from
 * the chosen account. Save_Click checks the inputs, runs ONEX.NEWEDITPEOPLE, writes the new ID
 * back into Params and sets Params.Done, which the caller reads after ShowDialog returns.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using Dorleno.Accounts;

namespace Dorleno.People
{
    /// <summary>
    /// Interaction Window New and Edit People
    /// </summary>
    public partial class NewEditPeople : Window
    {
        #region Definitions

        /// <summary>
        /// Stays false until Window_Loaded finishes, so Account_Changed ignores the changes that
        /// loading itself makes to Account.ID and EnableControls runs only once during load.
        /// </summary>
        private bool Started = false;

        // Parameters
        public IOParams Params;

        #endregion Definitions
        #region Constructors

        public NewEditPeople()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion Constructors
        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetHelp();
            try
            {
                // An ID above zero means edit: the stored row fills the controls and the country
                // is locked because it cannot change once saved. Otherwise the account comes from
                // the caller and the country starts at the default from Settings.
                if (Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    GetData();
                    Country.IsEnabled = false;
                }
                else
                {
                    this.Title = "New " + this.Title;
                    Account.ID = Params.Account;
                    Country.ID = Settings.CountryId;
                }
                // Runs in both modes after Account.ID is set, so the box shows the account loaded
                // from the row or passed by the caller; a failed read marks the window invalid,
                // and Save_Click checks validity before saving.
                if (!Account.ReadData())
                {
                    WinExtension.Invalidate(this);
                }
                EnableControls();
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Set even after a failure, so later account changes still reach EnableControls.
            Started = true;
            People.Focus();
        }

        #endregion Window Events
        #region Methods

        private void SetHelp()
        {
            HelpBox.ToolTip = new TextBlock().AddLineBreak().
                AddText("Please Note", FontStyles.Normal, FontWeights.ExtraLight, Brushes.Black, 14, "Arial", null).AddLineBreak().AddLineBreak().
                AddText("Subaccount of", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11, "Arial", null).AddLineBreak().
                AddText("is an optional property and can be used to group", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null).AddLineBreak().
                AddText(GlobalStrings.People + ".", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null).AddLineBreak().AddLineBreak().
                AddText("Country", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11, "Arial", null).AddLineBreak().
                AddText("Once saved can not be changed later.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null).AddLineBreak();
        }

        /// <summary>
        /// Reads the row with Params.ID and copies it into the controls. Any failure, including a
        /// missing row, is shown and marks the window invalid instead of propagating, so
        /// Window_Loaded carries on. ACTIVE 'Y' checks the box and any other value clears it; SIDE
        /// 'C' checks Credit, otherwise Debit keeps the default it has in the markup.
        /// </summary>
        public void GetData()
        {
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.PEOPLE WHERE ID = " + Params.ID.ToString() + ";", cn);
                DataSet ds = new DataSet();
                SqlDataAdapter adap = new SqlDataAdapter(cmd);
                adap.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                // Zero rows means the entry is not there any more; the exception is caught below
                // and reported like any other read error.
                if (dt.Rows.Count == 1)
                {
                    People.Text = (string)dt.Rows[0]["NAME"];
                    Active.IsChecked = ((string)dt.Rows[0]["ACTIVE"]) == "Y" ? true : false;
                    Balance.OriginalAmount = (decimal)dt.Rows[0]["AMOUNT"];
                    if (((string)dt.Rows[0]["SIDE"]) == "C")
                    {
                        Credit.IsChecked = true;
                    }
                    Account.ID = (int)dt.Rows[0]["ACCOUNT"];
                    Country.ID = (int)dt.Rows[0]["COUNTRY"];
                }
                else
                {
                    throw new DorlenoException("Selected\n" + GlobalStrings.Person + "\nis not available now !");
                }
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }
        }

        #endregion Methods
        #region Controls Event Handlers

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Account_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                EnableControls();
            }
        }

        /// <summary>
        /// An account above zero enables the opening balance panel and, for a new entry, fetches
        /// that account's country. With no account, for example Account.ID 0, the balance is reset
        /// to 0.0 and the panel disabled, so no leftover amount sits in a panel the user cannot
        /// reach. Country.ReadData runs last so the box reflects whatever ID GetCountry may have
        /// just set.
        /// </summary>
        private void EnableControls()
        {
            if (Account.ID > 0)
            {
                OBal.IsEnabled = true;
                if (Params.ID == 0)
                {
                    GetCountry();
                }
            }
            else
            {
                Balance.OriginalAmount = 0.0M;
                OBal.IsEnabled = false;
            }
            if (!Country.ReadData())
            {
                WinExtension.Invalidate(this);
            }
        }

        /// <summary>
        /// Looks up the country stored for the chosen control account in ONEX.ACCOUNTINFO. A stored
        /// 0 falls back to Settings.CountryId, so account 12 with country 0 yields the default
        /// country. Anything other than exactly one row is reported and marks the window invalid.
        /// </summary>
        public void GetCountry()
        {
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand("SELECT COUNTRY FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = " + Account.ID.ToString() + ";", cn);
                DataSet ds = new DataSet();
                SqlDataAdapter adap = new SqlDataAdapter(cmd);
                adap.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                if (dt.Rows.Count == 1)
                {
                    Country.ID = (int)dt.Rows[0]["COUNTRY"];
                    if (Country.ID == 0)
                    {
                        Country.ID = Settings.CountryId;
                    }
                }
                else
                {
                    throw new DorlenoException("Could not read data !");
                }
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }
        }

        /// <summary>
        /// Nothing runs while the window is invalid. Input errors are thrown as DorlenoException
        /// and land in the same catch as database errors, which leaves Params.Done false, so the
        /// window stays open and focus returns to the name.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                SqlConnection cn = null;
                try
                {
                    string name = Utility.GetValidatedSQLText(People.Text).Trim();
                    if (String.IsNullOrEmpty(name))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    // A new entry whose country differs from the default needs a confirmation
                    // because the country cannot be edited later; answering No aborts the save
                    // with the re-enter message.
                    if (Country.ID > 0)
                    {
                        if (Params.ID == 0 && Country.ID != Settings.CountryId)
                        {
                            if (MessageBox.Show("Selected country is\n" + Country.EntityName + "\nThis can not be changed later." + "\n\nContinue saving ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                throw new DorlenoException(ExceptionMessage.ReEnterString);
                            }
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Country must be selected !");
                    }
                    cn = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand
                    (
                        "EXEC ONEX.NEWEDITPEOPLE @OPERATOR, @SESSION, @ID, @NAME, @ACTIVE, @BALANCE, @SIDE, @ACCOUNT, @COUNTRY, @DUP, @NID OUTPUT; ", cn
                    );

                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", name);
                    cmd.Parameters.AddWithValue("@ACTIVE", Active.IsChecked == true ? "Y" : "N");
                    cmd.Parameters.AddWithValue("@BALANCE", Balance.Amount);
                    cmd.Parameters.AddWithValue("@SIDE", Debit.IsChecked == true ? "D" : "C");
                    cmd.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                    cmd.Parameters.AddWithValue("@COUNTRY", Country.ID);
                    // The @DUP flag comes from Settings.Customer, not from anything on this form.
                    cmd.Parameters.AddWithValue("@DUP", Settings.Customer == true ? "Y" : "N");

                    // @NID is an output parameter. After the call it holds an ID from the
                    // procedure, which is copied into Params only for a new entry, so the list
                    // window can move to the new row.
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    }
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
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    People.Focus();
                }
            }
        }

        #endregion Controls Event Handlers
    }
}
