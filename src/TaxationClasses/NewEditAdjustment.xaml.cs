/*
 * Creates or edits one tax adjustment: a name, a direction (in or out) and whether it increases or
 * decreases. The caller sets Params before showing the window. Window_Loaded opens edit mode and
 * calls GetData when Params.ID is positive; otherwise it leaves the XAML defaults of In and
 * Increase. Save_Click maps the radio buttons to one-letter codes and passes them to
 * ONEX.NEWEDITADJUSTMENT. It takes a new key from @NID for new records and sets Params.Done, so
 * the caller can tell that a save happened.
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
    /// Interaction logic for NewEditAdjustment.xaml
    /// </summary>
    public partial class NewEditAdjustment : Window
    {
        #region Internal Declarations
        /// <summary>
        /// Shared with the caller: ID picks the record, or is 0 for a new one and then receives the
        /// new key; Done reports a completed save.
        /// </summary>
        public IOParams Params;
        #endregion

        #region Constructor
        public NewEditAdjustment()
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
                // A positive ID means edit; otherwise the form opens with an empty name and both
                // groups at their first choice.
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
            Adjustment.Focus();
        }
        /// <summary>
        /// Fills the form from the single row whose ID is Params.ID. Errors are shown here and not
        /// passed on, so after a failed cast partway through, the window stays open with whatever
        /// was already filled in.
        /// </summary>
        public void GetData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.TAXADJUSTMENT WHERE ID = @ID;", Conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet dbDataSet = new DataSet();
                SqlDataAdapter dbAdapter = new SqlDataAdapter(cmd);
                dbAdapter.Fill(dbDataSet, "T");
                DataTable dtAdjustment = dbDataSet.Tables["T"];
                if (dtAdjustment.Rows.Count == 1)
                {
                    Adjustment.Text = (string)dtAdjustment.Rows[0]["NAME"];
                    // Only "I" checks In, and any other value, such as "O", checks Out. Checking
                    // one radio button clears the other in its group, which replaces the default
                    // In choice.
                    if((string)dtAdjustment.Rows[0]["INOUT"]=="I")
                    {
                        IN.IsChecked = true;
                    }
                    else
                    {
                        OUT.IsChecked = true;
                    }
                    // CHANGE follows the same rule: "I" checks Increase and anything else checks
                    // Decrease. These are the codes Save_Click writes back.
                    if ((string)dtAdjustment.Rows[0]["CHANGE"] == "I")
                    {
                        INC.IsChecked = true;
                    }
                    else
                    {
                        DEC.IsChecked = true;
                    }
                }
                else
                {
                    throw new DorlenoException("Selected Tax Adjustment is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);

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

        #region Buttons

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes the form through the procedure and closes only on success; on any error the
        /// message is shown and focus returns to the name box.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Conn = null;
                try
                {
                    string sName = Utility.GetValidatedSQLText(Adjustment.Text).Trim();
                    // A name of only spaces trims to empty, so it stops the save before a
                    // connection is opened.
                    if (string.IsNullOrEmpty(sName))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    Conn = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITADJUSTMENT @OPERATOR, @SESSION, @ID, @NAME, @INOUT, @CHANGE, @NID OUTPUT; ", Conn);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", sName);
                    // IsChecked is bool?, so comparing with true treats null like false. For
                    // example, Out with Decrease sends "O" and "D", and In with Increase sends "I"
                    // and "I".
                    cmd.Parameters.AddWithValue("@INOUT", IN.IsChecked==true?"I":"O");
                    cmd.Parameters.AddWithValue("@CHANGE", INC.IsChecked==true?"I":"D");
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    // Only a new record takes the key from @NID. A null @NID fails the int cast,
                    // the error is shown and Done is not set.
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
                // Checked after finally, so the connection is closed before the window closes.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    Adjustment.Focus();
                }
            }
        }
        #endregion
        #endregion
    }
}
