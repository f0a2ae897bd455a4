/*
 * Edits or creates a points card holder. Its fields are name, code, mobile, tax number, date,
 * points multiplier, active flag and an optional linked customer. A new record starts with today's
 * date and a multiplier of 1. An edit loads every field from ONEX.CARDHOLDER and lets the People
 * control read the linked customer. Save_Click checks the name, the multiplier and that a linked
 * customer rules out a card-level mobile or tax number. It then calls ONEX.NEWEDITCARDHOLDER with
 * the form values plus state and country from Settings, and on success writes the new ID and Done
 * into Params.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditPointsCardHolder : Window
    {
        /// <summary>
        /// The opener sets ID before load; a save writes the new ID and Done back here.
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
                    // A new card defaults to today and a multiplier of 1.0000, so the
                    // positive-multiplier check in Save_Click passes unless the user changes it.
                    Date.Date = DateTime.Now.GetJustDate();
                    Factor.OriginalAmount = 1.0000M;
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
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand command = new("SELECT * FROM ONEX.CARDHOLDER WHERE ID = @ID;", cn);
                command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new();
                SqlDataAdapter aptr = new(command);
                aptr.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                if (dt.Rows.Count == 1)
                {
                    CardName.Text = (string)dt.Rows[0]["NAME"];
                    CardCode.Text = (string)dt.Rows[0]["CODE"];
                    Mobile.Text = (string)dt.Rows[0]["MOBILE"];
                    TIN.Text = (string)dt.Rows[0]["TIN"];
                    Date.Date = (DateTime)dt.Rows[0]["DATE"];
                    // Loading sets OriginalAmount, while Save_Click checks and sends
                    // Factor.Amount.
                    Factor.OriginalAmount = (decimal)dt.Rows[0]["CHFACTOR"];
                    // Only the exact string "Y" counts as active; any other value leaves the box
                    // unchecked.
                    Active.IsChecked = ((string)dt.Rows[0]["ACTIVE"] == "Y") ? true : false;
                    // ReadData is called after the ID is assigned, so it works from the customer
                    // ID just loaded.
                    People.ID = (int)dt.Rows[0]["PEOPLE"];
                    People.ReadData();
                }
                else
                    throw new DorlenoException("Selected\nPoints Card\nis not available now !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally { ConnectionString.CloseConnection(cn); }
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
            if (this.IsValid())
            {
                string sTemp;
                SqlConnection cn = null;
                try
                {
                    sTemp = Utility.GetValidatedSQLText(CardName.Text).Trim();
                    if (string.IsNullOrEmpty(sTemp))
                        throw new DorlenoException("Name is empty !");
                    // Zero or a negative value such as -0.5 stops the save, while 0.0001 passes.
                    if (Factor.Amount <= 0.0000M)
                        throw new DorlenoException("Points Multiplier\nmust be greater than 0 !");

                    string sCode = Utility.GetValidatedSQLText(CardCode.Text).Trim();
                    string sMobile = Utility.GetValidatedSQLText(Mobile.Text).Trim();
                    string sTIN = Utility.GetValidatedSQLText(TIN.Text).Trim();
                    // With a customer linked, mobile and tax number must both be blank here. For
                    // example, People.ID 12 with a mobile typed in stops the save, while People.ID
                    // 0 accepts either field.
                    if (People.ID > 0 && (!string.IsNullOrEmpty(sMobile) || !string.IsNullOrEmpty(sTIN)))
                        throw new DorlenoException("Customer is selected !\nPlease add Mobile Number and "
                            + Settings.Global.TINName + " to the customer.");

                    cn = ConnectionString.GetConnection();
                    SqlCommand command = new("EXEC ONEX.NEWEDITCARDHOLDER @OPERATOR, @SESSION, @ID, @NAME, " +
                        "@CODE, @MOBILE, @TIN, @DATE, @ACTIVE, @STATE, @COUNTRY, @PEOPLE, @CHFACTOR, @NID OUTPUT; ", cn);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@NAME", sTemp);
                    command.Parameters.AddWithValue("@CODE", sCode);
                    command.Parameters.AddWithValue("@MOBILE", sMobile);
                    command.Parameters.AddWithValue("@TIN", sTIN);
                    command.Parameters.AddWithValue("@DATE", Date.Date);
                    // Active is sent as "Y" or "N", the same form that GetData reads back.
                    command.Parameters.AddWithValue("@ACTIVE", (bool)(Active.IsChecked) ? "Y" : "N");
                    // State and country come from the session settings, not from the form, and are
                    // sent on every save.
                    command.Parameters.AddWithValue("@STATE", Settings.StateId);
                    command.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                    command.Parameters.AddWithValue("@PEOPLE", People.ID);
                    command.Parameters.AddWithValue("@CHFACTOR", Factor.Amount);
                    command.Parameters.Add("@NID", SqlDbType.Int);
                    command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    // A new card takes its database ID from @NID. Done is set only after the
                    // procedure succeeds, so a failure keeps the window open with focus on the
                    // name.
                    if (Params.ID == 0)
                        Params.ID = (int)command.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally { ConnectionString.CloseConnection(cn); }
                if (Params.Done)
                    Close();
                else
                    CardName.Focus();
            }
        }
    }
}
