/*
 * Creates or edits a loyalty points card holder, with a name, code, mobile, tax number, date,
 * points multiplier, customer link and active flag. A new card starts dated today with a
 * multiplier of 1. An existing one is read from ONEX.CARDHOLDER: the Y/N ACTIVE column is mapped
 * to the check box, and the linked customer is loaded through People. Save checks the name, the
 * multiplier and the rule that a card linked to a customer carries no mobile or tax number of its
 * own. It then sends every field, plus the state and country from Settings, to
 * ONEX.NEWEDITCARDHOLDER. Params carries the ID in, the new ID back from @NID, and the Done flag
 * that closes the window.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditPointsCardHolder
    {
        /// <summary>
        /// Must be set before loading, because Window_Loaded uses Params.ID to choose between
        /// defaults for a new card and reading an existing one.
        /// </summary>
        public IOParams Params;

        public NewEditPointsCardHolder()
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
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                {
                    Title = "New " + Title;
                    // Defaults only for a new card: the date comes from GetJustDate applied to the
                    // current time, and the multiplier starts at 1, which passes the
                    // greater-than-zero check on save.
                    Date.Date = DateExtension.GetJustDate(DateTime.Now);
                    Factor.OriginalAmount = 1;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            CardName.Focus();
        }

        public void GetData()
        {
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                SqlCommand cmd = new("SELECT * FROM ONEX.CARDHOLDER WHERE ID = @ID;", conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new();
                SqlDataAdapter adp = new(cmd);
                _ = adp.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                // Exactly one row must match; zero rows or several rows both raise the
                // not-available message.
                if (dt.Rows.Count == 1)
                {
                    CardName.Text = (string)dt.Rows[0]["NAME"];
                    CardCode.Text = (string)dt.Rows[0]["CODE"];
                    Mobile.Text = (string)dt.Rows[0]["MOBILE"];
                    TIN.Text = (string)dt.Rows[0]["TIN"];
                    // DATE and CHFACTOR are cast to DateTime and decimal, so a DBNull or a column
                    // of another type throws here, and the catch below shows the error.
                    Date.Date = (DateTime)dt.Rows[0]["DATE"];
                    Factor.OriginalAmount = (decimal)dt.Rows[0]["CHFACTOR"];
                    // Only the exact value Y checks the box; N or any other text leaves it
                    // unchecked.
                    Active.IsChecked = (string)dt.Rows[0]["ACTIVE"] == "Y" ? true : false;
                    // The customer ID has to be assigned before ReadData, which loads the customer
                    // shown in the selection box.
                    People.ID = (int)dt.Rows[0]["PEOPLE"];
                    People.ReadData();
                }
                else
                {
                    throw new DorlenoException("Selected\nPoints Card\nis not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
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
                    // The trimmed name must be non-empty. For example, a name that is only spaces
                    // is rejected before any connection is opened.
                    string cardName = Utility.GetValidatedSQLText(CardName.Text).Trim();
                    if (string.IsNullOrEmpty(cardName))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    else if (Factor.Amount <= 0)
                    {
                        // Reached when Factor.Amount is zero or negative. Values such as 0.5 or 2
                        // pass; 0 and -1 stop here.
                        throw new DorlenoException("Points Multiplier\nmust be greater than 0 !");
                    }
                    else
                    {
                        string cardCode = Utility.GetValidatedSQLText(CardCode.Text).Trim();
                        string mobile = Utility.GetValidatedSQLText(Mobile.Text).Trim();
                        string tin = Utility.GetValidatedSQLText(TIN.Text).Trim();
                        // A positive People.ID means a customer is linked. In that case any typed
                        // mobile or tax number is refused, and the message asks for them to be
                        // stored on the customer instead; with both left blank, the save goes
                        // ahead with empty strings.
                        if (People.ID > 0)
                        {
                            if (!string.IsNullOrEmpty(mobile) || !string.IsNullOrEmpty(tin))
                            {
                                // The label for the tax number in the message comes from
                                // Settings.Global.TINName rather than fixed text.
                                throw new DorlenoException("Customer is selected !\nPlease add Mobile Number and " + Settings.Global.TINName + " to the customer.");
                            }
                        }
                        conn = ConnectionString.GetConnection();
                        SqlCommand cmd = new("EXEC ONEX.NEWEDITCARDHOLDER @OPERATOR, @SESSION, @ID, @NAME, @CODE, @MOBILE, @TIN, @DATE, @ACTIVE, @STATE, @COUNTRY, @PEOPLE, @CHFACTOR, @NID OUTPUT; ", conn);
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", Params.ID);
                        cmd.Parameters.AddWithValue("@NAME", cardName);
                        cmd.Parameters.AddWithValue("@CODE", cardCode);
                        cmd.Parameters.AddWithValue("@MOBILE", mobile);
                        cmd.Parameters.AddWithValue("@TIN", tin);
                        cmd.Parameters.AddWithValue("@DATE", Date.Date);
                        // Stored as Y or N, the same values that GetData maps back to the check
                        // box.
                        cmd.Parameters.AddWithValue("@ACTIVE", Active.IsChecked.Value ? "Y" : "N");
                        // State and country come from Settings, not from the form, so every card
                        // saved here gets the current session's values.
                        cmd.Parameters.AddWithValue("@STATE", Settings.StateId);
                        cmd.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                        // Sent even when no customer is linked, in which case the value is the
                        // unselected ID that failed the check above.
                        cmd.Parameters.AddWithValue("@PEOPLE", People.ID);
                        cmd.Parameters.AddWithValue("@CHFACTOR", Factor.Amount);
                        cmd.Parameters.Add("@NID", SqlDbType.Int);
                        cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                        _ = cmd.ExecuteNonQuery();
                        // On insert, the procedure's @NID becomes the card's ID in Params; on
                        // edit, the existing ID is kept.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)cmd.Parameters["@NID"].Value;
                        }
                        // Set only when every check passed and the procedure returned without
                        // throwing; otherwise the window stays open below with focus on the name.
                        Params.Done = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }

                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    CardName.Focus();
                }
            }
        }
    }
}
