/*
 * Creates or edits a printer control code record with a name, the code text and a description.
 * When Params.ID is above zero, the record is read from ONEX.PRINTERCODE on load; otherwise the
 * form starts empty. On save, the name must be non-empty and pass a per-character check. The code
 * text must parse through Printer.GetPrintControlCode before anything reaches the database. The
 * values then go to ONEX.NEWEDITPRINTERCODE, a new record's output ID is stored into Params, and
 * Params.Done marks the save for the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Net.Mail;
using System.Net.Mime;
using Dorleno.Accounting;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for NewEditPrintCode.xaml
    /// </summary>
    public partial class NewEditPrintCode : Window
    {
        /// <summary>
        /// The ID is read on load and save; after a save, the new ID and the Done flag are written
        /// back.
        /// </summary>
        public IOParams Params;
        public NewEditPrintCode()
        {
            // Required to initialize variables
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    GetData();
                }
                else
                    this.Title = "New " + this.Title;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            CodeName.Focus();
        }

        public void GetData()
        {
            SqlConnection con = null;
            try
            {
                con = ConnectionString.GetConnection();
                string sql, table;
                SqlCommand cmd;

                sql = "SELECT * FROM ONEX.PRINTERCODE WHERE ID = @ID;";
                cmd = new SqlCommand(sql, con);
                cmd.Parameters.AddWithValue("@ID", Params.ID);

                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, table = "T");
                DataTable dt = ds.Tables[table];
                // Exactly one row is expected, and NAME, CONTROLCODE and DESCRIPTION are each cast
                // to string. Any failure, including a missing row, is caught below and shown.
                if (dt.Rows.Count == 1)
                {
                    this.CodeName.Text = (string)dt.Rows[0]["NAME"];
                    this.Code.Text = (string)dt.Rows[0]["CONTROLCODE"];
                    this.Description.Text = (string)dt.Rows[0]["DESCRIPTION"];
                }
                else
                    throw new DorlenoException("Selected Print Control Code is not available now !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);
            }

        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection con = null;
                try
                {
                    string name = Utility.GetValidatedSQLText(CodeName.Text).Trim();
                    if (String.IsNullOrEmpty(name))
                        throw new DorlenoException("Name is empty !");
                    // Each character is upper-cased and looked up in DGrid.ColumnIDs, and the
                    // first one that is not found rejects the whole name. For example, "ab1" is
                    // checked as "A", then "B", then "1".
                    for (int i = 0; i < name.Length; i++)
                        if (DGrid.ColumnIDs.IndexOf(name.Substring(i, 1).ToUpper()) < 0)
                            throw new DorlenoException("Letters and numbers are only allowed for name !");

                    string code = Code.Text.Trim();
                    // The parsed characters serve only as a check: a null or empty result aborts
                    // with the parser's message. The trimmed source text, not the parsed
                    // characters, is what gets saved.
                    char[] chars = Printer.GetPrintControlCode(code);
                    if (chars == null || chars.Length == 0)
                        throw new DorlenoException(Printer.ErrorMsg);

                    // The description is validated and trimmed but may be empty.
                    string desc = Utility.GetValidatedSQLText(Description.Text).Trim();

                    con = ConnectionString.GetConnection();

                    string sql;
                    sql = "EXEC ONEX.NEWEDITPRINTERCODE @OPERATOR, @SESSION, @ID, @NAME, @CONTROLCODE, @DESCRIPTION, @NID OUTPUT; ";
                    SqlCommand cmd = new SqlCommand(sql, con);

                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", name);
                    cmd.Parameters.AddWithValue("@CONTROLCODE", code);
                    cmd.Parameters.AddWithValue("@DESCRIPTION", desc);
                    // @NID is declared as an Int output before execution so that its value can be
                    // read after the call.
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    // A new record (ID 0) takes the returned ID. Done is set only after the
                    // procedure runs, so an error before this point leaves it unchanged.
                    if (Params.ID == 0)
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }

                // After a successful save the window closes. Otherwise it stays open and focus
                // returns to the name.
                if (Params.Done)
                    this.Close();
                else
                    CodeName.Focus();
            }
        }
    }
}
