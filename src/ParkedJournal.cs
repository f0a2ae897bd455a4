/*
 * Represents one parked journal from the ONEX.JTHEAD and ONEX.JTDETAIL tables and moves it onto a
 * FinBox form. GetNextAsync takes the first header still marked USED 'N', reads its detail rows
 * and marks it 'Y' in one serializable transaction, and its returned flag is true when no unused
 * header was found. ImportParkedDocAsync then sets the form's date and number and feeds the detail
 * rows through FinBoxImport.
 */
using Dorleno.Documents;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace Dorleno
{
    public class ParkedJournal
    {
        public DateTime Date { get; set; }
        public string Number { get; set; }
        public DataTable Details { get; set; }
        public bool IsValid { get; set; }
        public bool IsConverted { get; set; }

        /// <summary>
        /// Copies the date and number onto the form and stages each detail row before importing. It
        /// returns true whatever happens, because errors are shown to the user rather than
        /// returned.
        /// </summary>
        public async Task<bool> ImportParkedDocAsync(FinBox F)
        {
            try
            {
                F.DocDate.OriginalDate = Date;
                F.DocNo.Text = Number;

                FinBoxImport Box = new FinBoxImport(F);
                foreach (DataRow R in Details.Rows)
                {
                    int Account = (int)R["ACCOUNT"];
                    string Name = (string)R["NAME"];
                    decimal Debit = (decimal)R["DEBIT"];
                    decimal Credit = (decimal)R["CREDIT"];
                    Box.AddItem(Account, Name, Debit, Credit);
                }
                await Box.ImportAsync();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            return true;
        }

        /// <summary>
        /// Returns the number in brackets with a leading space, or an empty string, for use inside
        /// messages. Number JV1 turns the unreadable-document error into "One Document (JV1) is not
        /// readable now".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Number))
            {
                return $" ({Number})";
            }
            else
            {
                return "";
            }
        }

        public static async Task<Tuple<bool, ParkedJournal>> GetNextAsync()
        {
            // IsLast stays true unless an unused header ID is read, so a failure before that point
            // also reports no more journals.
            bool IsLast = true;
            ParkedJournal PJOU = new ParkedJournal();
            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            Microsoft.Data.SqlClient.SqlTransaction SaveTransaction = null;
            try
            {
                int Id = 0;
                Connection = await ConnectionString.GetConnectionAsync();
                SaveTransaction = Connection.BeginTransaction(System.Data.IsolationLevel.Serializable);
                string SQL = "SELECT TOP(1) ID FROM ONEX.JTHEAD WHERE USED = 'N';";
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(SQL, Connection);
                Command.Transaction = SaveTransaction;
                object O = await Command.ExecuteScalarAsync();
                if (O != null)
                {
                    Id = (int)O;
                    IsLast = false;
                }

                if (Id > 0)
                {
                    // Id is an int read from the first query, and the same command and transaction
                    // serve every later statement.
                    SQL = $"SELECT * FROM ONEX.JTHEAD WHERE ID = {Id};";
                    Command.CommandText = SQL;
                    Microsoft.Data.SqlClient.SqlDataAdapter A = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                    DataTable T = await AsyncSQL.GetTable(A);
                    if (T.Rows.Count == 1)
                    {
                        DataRow R = T.Rows[0];

                        PJOU.Date = (DateTime)R["DATE"];
                        PJOU.Number = (string)R["NUMBER"];
                        // IsConverted is true when the header's USED value is anything but 'N' at
                        // the time it is read.
                        PJOU.IsConverted = ((string)R["USED"] == "N") ? false : true;

                        Command.CommandText = $"SELECT * FROM ONEX.JTDETAIL WHERE JTHEAD = {Id};";
                        Microsoft.Data.SqlClient.SqlDataAdapter A2 = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                        DataTable T2 = await AsyncSQL.GetTable(A2);
                        PJOU.Details = T2;

                        Command.CommandText = $"UPDATE ONEX.JTHEAD SET USED = 'Y' WHERE ID = {Id}; ";
                        // The commit needs exactly one changed row, and it happens even when there
                        // are no details, which leaves IsValid false. Otherwise the exception
                        // rolls back and the header stays unused.
                        if (await Command.ExecuteNonQueryAsync() == 1)
                        {
                            if (PJOU.Details.Rows.Count > 0)
                            {
                                PJOU.IsValid = true;
                            }
                            SaveTransaction.Commit();
                            SaveTransaction = null;
                        }
                        else
                        {
                            throw new DorlenoException($"One Document {PJOU} is not readable now !\nSkipping it.");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("One Document is not readable now !");
                    }
                }
            }
            catch (Exception Ex)
            {
                if (SaveTransaction != null)
                {
                    try
                    {
                        SaveTransaction.Rollback();
                        SaveTransaction = null;
                    }
                    catch (Exception Ex2)
                    {
                        ExceptionMessage.ShowError(Ex2, "Error : Rollback");
                    }
                }
                ExceptionMessage.ShowError(Ex, "Import Journals");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // A valid journal that was already converted is offered again only if the user answers
            // Yes; No clears IsValid.
            if (PJOU.IsValid && PJOU.IsConverted)
            {
                MessageBoxResult R = AlertBox.MessageBoxEx($"Date : {PJOU.Date.ToString(Settings.Global.DateFormatString)}" +
                    $"\nNumber : {PJOU.Number}\nTried to convert this Journal before !\n\nTry again ?", "Convert Journal", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (R == MessageBoxResult.No)
                {
                    PJOU.IsValid = false;
                }
            }
            return new Tuple<bool, ParkedJournal>(IsLast, PJOU);
        }
    }
}
