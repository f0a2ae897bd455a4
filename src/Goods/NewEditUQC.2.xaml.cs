/*
 * Creates or edits one UQC record, a unit code with a name, in ONEX.UQC. When the window loads, a
 * positive Params.ID puts it in edit mode and GetData fills the fields from the database; any
 * other ID starts a blank new record. Save_Click sends the trimmed fields, with the operator and
 * session from Settings, to the ONEX.NEWEDITUQC procedure. It stores the returned key in Params.ID
 * for new records and sets Params.Done, so the holder of Params can read both once the window
 * closes. Errors go to ExceptionMessage and are not rethrown.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditUQC : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads Params.ID on
        /// entry.
        /// </summary>
        public IOParams Params;

        public NewEditUQC()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // An ID of zero or below counts as a new record, so nothing is loaded.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;

                    GetData();
                }
                else
                {
                    Title = "New " + Title;
                }
            }
            catch (Exception exxx)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(exxx, Title);
            }

            // Focus is set even when loading failed, so the user can still type.
            Unit.Focus();
        }

        public void GetData()
        {
            SqlConnection conn = null;

            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand com = new SqlCommand("SELECT UNIT, NAME FROM ONEX.UQC WHERE ID = @ID;", conn);
                com.Parameters.AddWithValue("@ID", Params.ID);

                DataSet ds = new DataSet();

                SqlDataAdapter da = new SqlDataAdapter(com);
                da.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];

                // Any row count other than one, including zero for a deleted record, is reported
                // as unavailable; the throw is caught just below and the window stays open.
                if (dt.Rows.Count == 1)
                {
                    // A NULL column would make the string cast throw, which the same catch
                    // reports.
                    Unit.Text = (string)dt.Rows[0]["UNIT"];

                    UnitName.Text = (string)dt.Rows[0]["NAME"];
                }
                else
                {
                    throw new DorlenoException("Selected UQC is not available now !");
                }
            }
            catch (Exception exxx)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(exxx, Title);
            }
            finally
            {
                // Runs on every path; conn is still null if GetConnection itself threw.
                ConnectionString.CloseConnection(conn);
            }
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
                SqlConnection conn = null;

                try
                {
                    // Trimming happens after GetValidatedSQLText, so input made only of spaces
                    // becomes empty and is rejected here.
                    string txt_unit = Utility.GetValidatedSQLText(Unit.Text).Trim();

                    if (string.IsNullOrEmpty(txt_unit))
                    {
                        throw new DorlenoException("UQC is empty !");
                    }

                    conn = ConnectionString.GetConnection();

                    SqlCommand com = new SqlCommand("EXEC ONEX.NEWEDITUQC @OPERATOR, @SESSION, @ID, @UNIT, @NAME, @NID OUTPUT; ", conn);

                    com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    com.Parameters.AddWithValue("@SESSION", Settings.Session);
                    com.Parameters.AddWithValue("@ID", Params.ID);
                    com.Parameters.AddWithValue("@UNIT", txt_unit);
                    com.Parameters.AddWithValue("@NAME", Utility.GetValidatedSQLText(UnitName.Text).Trim());
                    com.Parameters.Add("@NID", SqlDbType.Int);
                    com.Parameters["@NID"].Direction = ParameterDirection.Output;
                    com.ExecuteNonQuery();

                    // Only a new record takes its key from @NID; an edit keeps the ID it was
                    // opened with.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)com.Parameters["@NID"].Value;
                    }

                    // Reached only if ExecuteNonQuery did not throw, so Done marks a completed
                    // save.
                    Params.Done = true;
                }
                catch (Exception exxx)
                {
                    ExceptionMessage.ShowError(exxx, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }

                // On failure the window stays open and focus returns to the unit field for
                // correction.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    Unit.Focus();
                }
            }
        }
    }

}
