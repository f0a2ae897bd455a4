/*
 * Adds or replaces one extension-to-application pair inside a single text value kept in
 * ONEX.BULKDATA under the name APPLICATIONS. Save_Click reads that text, parses it into a list
 * with GeneralClass.GetApplist, changes or appends the entry and writes the whole list back as one
 * string. All of these steps run in one serializable transaction, so two saves cannot read the
 * same old list and overwrite each other's entry.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Communication
{
    /// <summary>
    /// Setup new applications for reports.
    /// </summary>
    public partial class NewApp : Window
    {
        public NewApp()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region ---------------------------------------------------------------- Control events ------------------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool save = false;

            SqlConnection conn = null;
            SqlTransaction tran = null;

            try
            {
                // Both values are lower-cased, so typing "PDF" or "pdf" matches the same stored
                // entry.
                string extn = Extension.Text.Trim().ToLower();
                string app = Application.Text.Trim().ToLower();
                if (string.IsNullOrEmpty(extn) || string.IsNullOrEmpty(app))
                {
                    throw new DorlenoException("Fields can not be empty !");
                }

                conn = ConnectionString.GetConnection();
                tran = conn.BeginTransaction(System.Data.IsolationLevel.Serializable);

                SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM ONEX.BULKDATA WHERE NAME = 'APPLICATIONS';", conn);
                // The same command object is reused for every statement below, so they all run
                // inside this transaction.
                cmd.Transaction = tran;
                object value = cmd.ExecuteScalar();
                if (value != null && value != System.DBNull.Value)
                {
                    // First use: the row is created with empty text, so the read and update below
                    // always find it.
                    if ((int)value == 0)
                    {
                        cmd.CommandText = "INSERT INTO ONEX.BULKDATA (NAME, TEXTDATA) VALUES ('APPLICATIONS', ''); ";
                        cmd.ExecuteNonQuery();
                    }

                    cmd.CommandText = "SELECT TEXTDATA FROM ONEX.BULKDATA WHERE NAME = 'APPLICATIONS';";
                    string apps = (string)cmd.ExecuteScalar();

                    ObservableCollection<GeneralClass> applist = GeneralClass.GetApplist(apps);

                    bool found = false;
                    foreach (GeneralClass item in applist)
                    {
                        // Extensions act as unique keys. A match has its application replaced, and
                        // the loop stops at the first match.
                        if (item.Extension == extn)
                        {
                            item.Application = app;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        applist.Add(new GeneralClass() { Extension = extn, Application = app });
                    }

                    // The rebuilt text joins pairs with "##" and separates extension from
                    // application with "#". For example, pdf→viewer and csv→editor become
                    // "pdf#viewer##csv#editor".
                    apps = "";
                    for (int i = 0; i < applist.Count; i++)
                    {
                        if (i > 0)
                        {
                            apps += "##";
                        }

                        apps += applist[i].Extension + "#" + applist[i].Application;
                    }

                    cmd.CommandText = "UPDATE ONEX.BULKDATA SET TEXTDATA = @TEXTDATA WHERE NAME = 'APPLICATIONS';";
                    cmd.Parameters.AddWithValue("@TEXTDATA", apps);
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                    // Cleared after commit so the catch block never tries to roll back a
                    // transaction that has already been committed.
                    tran = null;

                    save = true;
                }
            }
            catch (Exception ex)
            {
                if (tran != null)
                {
                    try
                    {
                        tran.Rollback();
                        tran = null;
                    }
                    catch (Exception rex)
                    {
                        // A failed rollback is shown on its own, and the original error is still
                        // shown below.
                        ExceptionMessage.ShowError(rex, "Error : Rollback");
                    }
                }

                save = false;
                ExceptionMessage.ShowError(ex, "Application");
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }

            // The window closes only after a successful save. On failure it stays open with the
            // entered values.
            if (save)
            {
                AlertBox.MessageBoxEx("Saved application.", "Application", MessageBoxButton.OK, MessageBoxImage.Information, false);

                this.Close();
            }
        }

        #endregion ------------------------------------------------------------ Control events ------------------------------------------------------
    }
}
