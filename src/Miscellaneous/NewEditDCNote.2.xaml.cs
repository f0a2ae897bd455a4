/*
 * Shows a dialog to add or edit one reason text for debit or credit notes. It reads nothing from
 * the database: in edit mode the current text arrives through Params.Name. Save_Click sends the
 * text and Params.ID to a stored procedure. For a new entry it stores the returned key in Params,
 * then sets Params.Done and closes.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Dorleno;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for NewEditDCNote.xaml
    /// </summary>
    public partial class NewEditDCNote : Window
    {
        #region  Properties & Declarations

        public IOParams Params;

        #endregion

        public NewEditDCNote()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ID 0 gives the "New" caption, and any other value, negative included, gives "Edit".
            Caption.Text = (Params.ID == 0 ? "New" : "Edit") + " Reason for Debit or Credit Note";

            // Only a positive ID copies the passed-in text; otherwise the box starts empty.
            if (Params.ID > 0)
            {
                NoteReason.Text = Params.Name;
            }

            NoteReason.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection myConnection = null;

                try
                {
                    string S;
                    // Trim runs after validation, so text of only spaces is rejected below.
                    S = Utility.GetValidatedSQLText(NoteReason.Text).Trim();

                    if (string.IsNullOrEmpty(S))
                    {
                        throw new DorlenoException("Text is empty !");
                    }

                    myConnection = ConnectionString.GetConnection();

                    string sql = "EXEC ONEX.NEWEDITNOTEREASON @OPERATOR, @SESSION, @ID, @NAME, @NID OUTPUT; ";

                    // CREATE COMMAND OBJECT
                    SqlCommand myCommand = new(sql, myConnection);

                    // SET PARAMETERS
                    myCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    myCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    myCommand.Parameters.AddWithValue("@ID", Params.ID);
                    myCommand.Parameters.AddWithValue("@NAME", S);
                    myCommand.Parameters.Add("@NID", SqlDbType.Int);
                    myCommand.Parameters["@NID"].Direction = ParameterDirection.Output;

                    myCommand.ExecuteNonQuery();

                    // @NID carries the key of a new entry; an edit keeps its ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)myCommand.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(myConnection);
                }

                // Done is set only after a successful execute, so a failed save leaves the dialog
                // open with focus back on the text.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    NoteReason.Focus();
                }
            }
        }
    }
}
