/*
 * Adds or updates a file extension to application mapping stored as one text value in the
 * APPLICATIONS row of ONEX.BULKDATA. Save trims and lowercases both inputs. In one serializable
 * transaction it then creates the row if it is missing, parses the stored list with
 * GeneralClass.GetApplist, replaces or appends the entry, and writes the list back. The window
 * closes with a confirmation only after the commit; on an error the transaction is rolled back and
 * the window stays open.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Communication
{
    public partial class NewApp : Window
    {
        public NewApp()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;

            SqlConnection SqlConn = null;
            SqlTransaction SqlTrans = null;

            try
            {
                // Lowercasing makes PDF and pdf the same key, so entering an extension again in
                // another case replaces its entry instead of adding a second one.
                string AppExtension = Extension.Text.Trim().ToLower();
                string ApplicationName = Application.Text.Trim().ToLower();

                // Checked after trimming, so input made only of spaces is rejected too.
                if (string.IsNullOrEmpty(AppExtension) || string.IsNullOrEmpty(ApplicationName))
                {
                    throw new DorlenoException("Fields can not be empty !");
                }

                SqlConn = ConnectionString.GetConnection();
                // Serializable isolation holds the read locks until commit, so another save cannot
                // change the row between this read and the update below.
                SqlTrans = SqlConn.BeginTransaction(IsolationLevel.Serializable);

                SqlCommand SqlComm = new SqlCommand("SELECT COUNT(*) FROM ONEX.BULKDATA WHERE NAME = 'APPLICATIONS';", SqlConn);
                SqlComm.Transaction = SqlTrans;

                object Verify = SqlComm.ExecuteScalar();

                if (Verify != null && Verify != DBNull.Value)
                {
                    // An empty TEXTDATA row is created on first use so the following read and
                    // update find a row.
                    if ((int)Verify == 0)
                    {
                        SqlComm.CommandText = "INSERT INTO ONEX.BULKDATA (NAME, TEXTDATA) VALUES ('APPLICATIONS', ''); ";
                        SqlComm.ExecuteNonQuery();
                    }

                    SqlComm.CommandText = "SELECT TEXTDATA FROM ONEX.BULKDATA WHERE NAME = 'APPLICATIONS';";

                    string TextData = (string)SqlComm.ExecuteScalar();

                    ObservableCollection<GeneralClass> itmList = GeneralClass.GetApplist(TextData);

                    bool Exists = false;
                    // Only the first entry with the same extension is updated; the loop stops
                    // there.
                    foreach (GeneralClass gc in itmList)
                    {
                        if (gc.Extension == AppExtension)
                        {
                            gc.Application = ApplicationName;
                            Exists = true;
                            break;
                        }
                    }

                    if (!Exists)
                    {
                        itmList.Add(new GeneralClass() { Extension = AppExtension, Application = ApplicationName });
                    }

                    // Rebuilds the text as extension#application pairs joined by ##; for example,
                    // pdf#viewer and txt#editor give pdf#viewer##txt#editor.
                    TextData = "";

                    for (int i = 0; i < itmList.Count; i++)
                    {
                        if (i > 0) { TextData += "##"; }
                        TextData += itmList[i].Extension + "#" + itmList[i].Application;
                    }

                    SqlComm.CommandText = "UPDATE ONEX.BULKDATA SET TEXTDATA = @TEXTDATA WHERE NAME = 'APPLICATIONS';";
                    // The parameter is added once, for this statement only; the earlier statements
                    // use none.
                    SqlComm.Parameters.AddWithValue("@TEXTDATA", TextData);
                    SqlComm.ExecuteNonQuery();

                    SqlTrans.Commit();
                    // Cleared after the commit so the catch block does not try to roll back a
                    // committed transaction.
                    SqlTrans = null;

                    Done = true;
                }
            }
            catch (Exception ex)
            {
                if (SqlTrans != null)
                {
                    try
                    {
                        // A rollback failure is shown on its own, and the original error is still
                        // shown after it.
                        SqlTrans.Rollback();
                        SqlTrans = null;
                    }
                    catch (Exception iex)
                    {
                        ExceptionMessage.ShowError(iex, "Error : Rollback");
                    }
                }

                Done = false;
                ExceptionMessage.ShowError(ex, "Application");
            }
            finally
            {
                ConnectionString.CloseConnection(SqlConn);
            }

            // Done is set only after the commit, so a failed save leaves the window open for
            // correction.
            if (Done)
            {
                AlertBox.MessageBoxEx("Saved application.", "Application", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
        }
    }
}
