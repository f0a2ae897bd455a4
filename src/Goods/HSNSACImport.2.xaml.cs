/*
 * Reads a CSV of codes and descriptions into the in-memory table T and sends it as a table-valued
 * parameter to ONEX.IMPORTHSNSAC. Window_Loaded creates T. File_Click clears and refills T, and
 * enables Import only when at least one line was accepted. ImportAsync then sends T with a Goods
 * or Service type taken from the SAC checkbox, locking the window until the call finishes.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class HSNSACImport : Window
    {
        private DataTable T;

        public HSNSACImport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BuildTable();
        }

        private void BuildTable()
        {
            T = new DataTable();
            
            DataColumn C = new DataColumn("SNO", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("CODE", typeof(String));
            T.Columns.Add(C);

            C = new DataColumn("DESCRIPTION", typeof(String));
            T.Columns.Add(C);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void WriteMessage(String msg)
        {
            Message.Text = msg;
        }

        private void File_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String FilePath = Utility.FileExplorer(this, true, "CSV");
                if(String.IsNullOrEmpty(FilePath) == false)
                {
                    WriteMessage("");
                    // The table is cleared and Import disabled before parsing, so a file that
                    // fails to parse leaves nothing importable from an earlier file.
                    T.Rows.Clear();
                    Import.IsEnabled = false;

                    FileName.Text = FilePath;

                    String[] Data = File.ReadAllLines(FilePath);

                    int Index = 0;
                    //  The first row is skipped as a header.
                    for(int i = 1; i < Data.Length; i++)
                    {
                        String Line = Data[i];
                        // The line is split at its first comma. nPos > 0 skips lines with no comma
                        // and lines starting with a comma, which would have an empty code.
                        int nPos = Line.IndexOf(',');
                        if(nPos > 0)
                        {
                            String Code = Line.Substring(0, nPos).Replace('"', ' ').Trim();
                            // Quotes are blanked in both parts; semicolons and apostrophes are
                            // also blanked in the text. For example, "0101","Live horses; asses"
                            // gives the code 0101 and the text Live horses  asses.
                            String Text = Line.Substring(nPos + 1).Replace('"', ' ').Replace(';', ' ').Replace(@"'", " ").Trim();
                            if(Code.Length > 0 && Text.Length > 0)
                            {
                                DataRow Row = T.NewRow();
                                // SNO counts only accepted lines, from 1, so skipped lines leave
                                // no gaps in the numbering.
                                Row["SNO"] = ++Index;
                                Row["CODE"] = Code;
                                Row["DESCRIPTION"] = Text;
                                T.Rows.Add(Row);
                            }
                        }
                    }

                    if(T.Rows.Count == 0)
                    {
                        WriteMessage("No valid data in the file !");
                        // Throwing sends the message to the error dialog below and leaves Import
                        // disabled.
                        throw new DorlenoException(Message.Text);
                    }
                    Message.Text = T.Rows.Count.ToString() + " rows available. Click on Import to save.";
                    Import.IsEnabled = true;
                }
            }
            catch(Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        public async Task<bool> ImportAsync()
        {
            bool Done = false;

            // Disabling the container prevents a second import or a file change while the call
            // runs; the finally block re-enables it.
            Container_Grid.IsEnabled = false;
            Wait.Visibility = Visibility.Visible;
            WriteMessage("Importing HSN/SAC.  Please wait . . .");
            Wait.StartWait();

            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("EXEC ONEX.IMPORTHSNSAC @OPERATOR, @SESSION, @TYPE, @HSNSAC;", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TYPE", SAC.IsChecked == true ? "S" : "G");

                Command.Parameters.Add("@HSNSAC", SqlDbType.Structured);
                Command.Parameters["@HSNSAC"].TypeName = "ONEX.HSNSACTYPE";
                Command.Parameters["@HSNSAC"].Value = T;
                // A timeout of 0 makes the command wait without limit, so a large file is not cut
                // off.
                Command.CommandTimeout = 0;

                await Command.ExecuteNonQueryAsync();
                Done = true;
            }
            catch(Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                // The final message reflects Done, which stays false if any step, including
                // opening the connection, threw.
                WriteMessage("Import " + (Done == true ? "succeeded !" : "failed !"));
                Container_Grid.IsEnabled = true;
            }

            return (Done);
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            _ = ImportAsync();
        }
    }
}
