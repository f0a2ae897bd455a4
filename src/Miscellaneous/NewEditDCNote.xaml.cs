/*
 * Adds or edits one reason text for debit or credit notes without reading the database. In edit
 * mode the caller supplies the current text in Params.Name along with a nonzero Params.ID. Save
 * sends the trimmed text to a stored procedure, copies the generated ID back into Params for a new
 * reason, and closes only once Params.Done is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
    {
    public partial class NewEditDCNote : System.Windows.Window
        {
        public IOParams Params;

        public NewEditDCNote()
            {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            }

        #region EVENTS
        private void Window_Loaded(object sender, RoutedEventArgs e)
            {
            // The caption, not the window title, carries the mode: ID 0 gives "New Reason for
            // Debit or Credit Note".
            Caption.Text = (Params.ID == 0 ? "New" : "Edit") + " Reason for Debit or Credit Note";
            if (Params.ID > 0)
                NoteReason.Text = Params.Name;
            NoteReason.Focus();
            }
        #endregion

        #region CONTROL EVENTS
        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }
        private void Save_Click(object sender, RoutedEventArgs e)
            {
            if (WinExtension.IsValid(this))
                {
                SqlConnection cn = null;
                try
                    {
                    string Name = Utility.GetValidatedSQLText(NoteReason.Text).Trim();
                    // Rejected after trimming, before any connection opens.
                    if (string.IsNullOrEmpty(Name))
                        throw new DorlenoException("Text is empty !");
                    cn = ConnectionString.GetConnection();
                    SqlCommand Cm = new ("EXEC ONEX.NEWEDITNOTEREASON @OPERATOR, @SESSION, @ID, @NAME, @NID OUTPUT; ", cn);
                    Cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cm.Parameters.AddWithValue("@ID", Params.ID);
                    Cm.Parameters.AddWithValue("@NAME", Name);
                    Cm.Parameters.Add("@NID", SqlDbType.Int);
                    Cm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Cm.ExecuteNonQuery();
                    // Only a new reason takes the @NID output. If the procedure fails, Done keeps
                    // the caller's value and the dialog stays open on the text box.
                    if (Params.ID == 0)
                        Params.ID = (int)Cm.Parameters["@NID"].Value;
                    Params.Done = true;
                    }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
                finally { ConnectionString.CloseConnection(cn); }
                if (Params.Done) Close();
                else NoteReason.Focus();
                }
            }
        #endregion
        }
    }
