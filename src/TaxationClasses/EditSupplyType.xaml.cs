/*
 * Shows one supply type record for creation or editing and saves it through a database procedure.
 * The caller assigns Params before showing the window. Window_Loaded uses Params.ID to choose
 * between edit mode, which loads the row through GetData, and new mode. Save_Click sends the two
 * text fields to ONEX.NEWEDITSUPPLYTYPE, stores any newly issued key back in Params.ID and sets
 * Params.Done, which is how the caller learns, after the window closes, that the save succeeded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.TaxationClasses
{
    /// <summary>
    /// Interaction logic for EditSupplyType.xaml
    /// </summary>
    public partial class EditSupplyType : Window
    {
        #region Internal Declarations
        /// <summary>
        /// Shared with the caller: ID selects the record on entry and carries a new key out, and
        /// Done reports a completed save.
        /// </summary>
        public IOParams Params;
        #endregion

        #region Constructor
        public EditSupplyType()
        {
            InitializeComponent();

            // Add any constructor code after InitializeComponent call
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any ID above zero means edit, and zero or below opens an empty form. Params is
                // read here, so it must be set before the window loads, or the access throws into
                // the catch below.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                {
                    // Start up values required before user processes are started
                    Title = "New " + Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Focus is set even after an error, so the name box is always ready for input.
            SType.Focus();
        }

        /// <summary>
        /// Loads NAME and DESCRIPTION of record Params.ID into the two text boxes. Errors,
        /// including a missing row or a null column that fails the string cast, are shown here and
        /// not rethrown, so Window_Loaded carries on and still sets focus.
        /// </summary>
        public void GetData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.SUPPLYTYPE WHERE ID = @ID;", Conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet dbDataSet = new DataSet();
                SqlDataAdapter dbAdapter = new SqlDataAdapter(cmd);
                dbAdapter.Fill(dbDataSet, "T");
                DataTable dtSTax = dbDataSet.Tables["T"];
                // Exactly one row is required; zero rows means the record is no longer there, and
                // this is reported as an error instead of leaving the form empty.
                if (dtSTax.Rows.Count == 1)
                {
                    SType.Text = (string)dtSTax.Rows[0]["NAME"];
                    SName.Text = (string)dtSTax.Rows[0]["DESCRIPTION"];
                }
                else
                {
                    throw new DorlenoException("Selected Supply Type is not available now !");
                }
            }
            catch(Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);

            }
            finally
            {
                // Runs on success and failure alike; Conn is still null when GetConnection itself
                // failed.
                ConnectionString.CloseConnection(Conn);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        #region Buttons

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Validates, writes through the procedure and closes only when the write succeeded; on any
        /// failure the message is shown and the window stays open with focus on the name box.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Conn = null;
                try
                {
                    string sName = Utility.GetValidatedSQLText(SType.Text).Trim();
                    // The check comes after trimming, so a name of only spaces counts as empty and
                    // stops the save before any connection is opened.
                    if (string.IsNullOrEmpty(sName))
                    {
                        throw new DorlenoException("Legal Name is empty !");
                    }
                    Conn = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITSUPPLYTYPE @OPERATOR, @SESSION, @ID, @NAME, @DESCRIPTION, @NID OUTPUT; ", Conn);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", sName);
                    cmd.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(SName.Text).Trim());
                    // @NID is filled by the procedure; for example, saving a new record with
                    // Params.ID 0 and a returned 17 leaves Params.ID at 17 for the caller.
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    // Only a new record (ID 0) takes the returned key, and an edited record keeps
                    // its ID. If @NID comes back null the int cast throws, the error is shown and
                    // Done is not set here.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
                // Done is read after the finally block, so the connection is closed before the
                // window closes.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    SType.Focus();
                }
            }
        }
        #endregion
        #endregion
    }
}
