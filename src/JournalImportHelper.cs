/*
 * Reads a comma-separated journal file into the table T and checks it against the accounts in the
 * database. The first line must name exactly the five ValidColumns, and each later line becomes
 * one row. Unknown account texts and document numbers whose debits and credits differ are
 * collected in AccountCodes and Numbers and flag Missing, and GetMissing formats them as a report.
 * SaveDataAsync then rebuilds the ONEX.JTHEAD and ONEX.JTDETAIL tables from T, giving each date
 * and number pair one header and each row one detail. ReadFileAsync must run first, since it
 * builds T and the two lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class JournalImportHelper
    {
        /// <summary>
        /// Rows parsed from the file; BuildTable recreates it at the start of each ReadFileAsync,
        /// and SaveDataAsync reads it.
        /// </summary>
        public DataTable T;
        public string FileName { get; set; }
        /// <summary>
        /// Header names the file must contain, each exactly once and in any order.
        /// </summary>
        public List<string> ValidColumns = [ "DATE", "NUMBER", "ACCOUNT", "DEBIT", "CREDIT" ];
        public int SNO;
        /// <summary>
        /// Accounts loaded by ReadTablesAsync with uppercased NAME and CODE, searched by
        /// GetAccount.
        /// </summary>
        private DataTable ACCOUNTS;
        /// <summary>
        /// Unknown account texts and unbalanced document numbers; ReadFileAsync sets both to new
        /// lists, so GetMissing needs a prior read.
        /// </summary>
        private List<string> AccountCodes, Numbers;
        /// <summary>
        /// Number of new header rows created during SaveDataAsync, shown in its final message.
        /// </summary>
        public int Count;
        /// <summary>
        /// Set when any account is unknown or any document is unbalanced; ReadFileAsync still
        /// returns true in those cases.
        /// </summary>
        public bool Missing;

        public JournalImportHelper(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Parses and validates the whole file into T. The first invalid value stops the read,
        /// shows the error and returns false.
        /// </summary>
        public async Task<bool> ReadFileAsync()
        {
            bool Done = false;
            BuildTable();
            SNO = 0;
            Missing = false;
            List<string> Columns = [];
            AccountCodes = [];
            Numbers = [];
            SqlConnection Connection = null;
            try
            {
                if (!File.Exists(FileName))
                {
                    throw new DorlenoException($"File\n{FileName}\ndoes not exist !");
                }
                string[] Lines = File.ReadAllLines(FileName);
                // The first line is the header, so a file needs at least one more line to carry
                // any data.
                if (Lines.Length <= 1)
                {
                    throw new DorlenoException("No Data !");
                }
                // The connection is used only to load accounts, and the finally block closes it.
                Connection = await ConnectionString.GetConnectionAsync();

                Done = await ReadTablesAsync(Connection);
                if (!Done)
                {
                    throw new DorlenoException("Could not read Data !");
                }

                // Values are split on plain commas with no quoting, so a comma inside a value adds
                // a field and the line fails the column count check.
                char[] Splitter = new[] { ',' };
                string[] StringValues = Lines[0].Split(Splitter);
                foreach (string Value in StringValues)
                {
                    // Header names are trimmed and uppercased, so " date" matches DATE. Columns
                    // keeps the file's order, so value j of each line belongs to Columns[j].
                    string Column = Value.Trim().ToUpper();
                    if (ValidColumns.Contains(Column))
                    {
                        if (!Columns.Contains(Column))
                        {
                            Columns.Add(Column);
                        }
                        else
                        {
                            throw new DorlenoException($"{Column}\nColumn is repeated !" + GetColumnNames());
                        }
                    }
                    else
                    {
                        throw new DorlenoException($"{Column}\nInvalid column name !" + GetColumnNames());
                    }
                }
                if (Columns.Count == 0)
                {
                    throw new DorlenoException("No valid column !" + GetColumnNames());
                }
                // Every accepted name is valid and distinct, so a shorter list means at least one
                // of the five columns was absent.
                if (Columns.Count != ValidColumns.Count)
                {
                    throw new DorlenoException("Required column(s) missing !" + GetColumnNames());
                }

                // i indexes Lines with the header at 0, so the first data line is reported as Line
                // : 1. Blank lines are skipped but still counted in i, while SNO counts only the
                // rows actually added.
                for (int i = 1; i < Lines.Length; i++)
                {
                    string Line = Lines[i].Trim();
                    if (!string.IsNullOrEmpty(Line))
                    {
                        StringValues = Line.Split(Splitter);
                        if (StringValues.Length != Columns.Count)
                        {
                            throw new DorlenoException($"Line : {i}\nMissing or excess column(s) !");
                        }
                        // The row joins T before its values are checked. Any later error aborts
                        // the whole read, so a partly filled table never comes back as success.
                        DataRow R = GetNewRow();
                        decimal Value = 0;
                        DateTime Date = DateTime.Now;
                        for (int j = 0; j < Columns.Count; j++)
                        {
                            string StringValue = StringValues[j].Trim();
                            string Column = Columns[j];
                            switch (Column)
                            {
                                case "DATE":
                                    if (StringValue.Length > 0)
                                    {
                                        // DateTime.TryParse uses the current culture, which
                                        // GetColumnNames calls the system format. The date must
                                        // fall between the settings' start and end dates, both
                                        // inclusive.
                                        if (DateTime.TryParse(StringValue, out Date))
                                        {
                                            if (Date >= Settings.StartDate.Value && Date <= Settings.EndDate.Value)
                                            {
                                                R[Column] = Date;
                                            }
                                            else
                                            {
                                                throw new DorlenoException($"Line : {i}\n{Date.ToLongDateString()}\nDATE is out of range !");
                                            }
                                        }
                                        else
                                        {
                                            throw new DorlenoException($"Line : {i}\nInvalid DATE !");
                                        }
                                    }
                                    else
                                    {
                                        throw new DorlenoException($"Line : {i}\nDATE is empty !");
                                    }
                                    break;
                                case "NUMBER":
                                    // The text passes through Utility.GetValidatedSQLText and a
                                    // trim before the length test, so the 15 character limit
                                    // applies to that result, which is then stored in upper case.
                                    StringValue = Utility.GetValidatedSQLText(StringValue).Trim();
                                    if (StringValue.Length > 0)
                                    {
                                        if (StringValue.Length <= 15)
                                        {
                                            R[Column] = StringValue.ToUpper();
                                        }
                                        else
                                        {
                                            throw new DorlenoException($"Line : {i}\n{StringValue}\nNUMBER is more than 15 characters !");
                                        }
                                    }
                                    else
                                    {
                                        throw new DorlenoException($"Line : {i}\nNUMBER is empty !");
                                    }
                                    break;
                                case "ACCOUNT":
                                    if (StringValue.Length > 0)
                                    {
                                        // An unknown account does not fail the line: GetAccount
                                        // returns 0 and an empty name and records the text for
                                        // GetMissing.
                                        Tuple<int, string> Account = GetAccount(StringValue);
                                        R["ACCOUNT"] = Account.Item1;
                                        R["NAME"] = Account.Item2;
                                    }
                                    else
                                    {
                                        throw new DorlenoException($"Line : {i}\nACCOUNT is empty !");
                                    }
                                    break;
                                case "DEBIT":
                                    // An empty DEBIT or CREDIT keeps the 0 that GetNewRow put in
                                    // the row, while a negative or unparsable value fails the
                                    // line.
                                    if (StringValue.Length > 0)
                                    {
                                        if (decimal.TryParse(StringValue, out Value))
                                        {
                                            if (Value >= 0)
                                            {
                                                R[Column] = Value;
                                            }
                                            else
                                            {
                                                throw new DorlenoException($"Line : {i}\nInvalid DEBIT !");
                                            }
                                        }
                                        else
                                        {
                                            throw new DorlenoException($"Line : {i}\nInvalid DEBIT !");
                                        }
                                    }
                                    break;
                                case "CREDIT":
                                    if (StringValue.Length > 0)
                                    {
                                        if (decimal.TryParse(StringValue, out Value))
                                        {
                                            if (Value >= 0)
                                            {
                                                R[Column] = Value;
                                            }
                                            else
                                            {
                                                throw new DorlenoException($"Line : {i}\nInvalid CREDIT !");
                                            }
                                        }
                                        else
                                        {
                                            throw new DorlenoException($"Line : {i}\nInvalid CREDIT !");
                                        }
                                    }
                                    break;
                            }
                        }
                        decimal Debit = (decimal)R["DEBIT"];
                        decimal Credit = (decimal)R["CREDIT"];
                        // Exactly one side must be positive. DEBIT empty with CREDIT 250 passes,
                        // while 0 and 0, or 100 and 100, fail.
                        if ((Debit == 0 && Credit ==0) || (Debit > 0 && Credit > 0))
                        {
                            throw new DorlenoException($"Line : {i}\nInvalid DEBIT and CREDIT !");
                        }
                    }
                }

                // Totals are grouped by NUMBER alone, so rows with the same number on different
                // dates are summed together. For example, JV1 with debit 100 and JV1 with credit
                // 60 give 100 against 60, so JV1 goes into Numbers and Missing is set.
                Dictionary<string, DrCrTotals> Totals = [];

                foreach (DataRow R in T.Rows)
                {
                    string Number = (string)R["NUMBER"];
                    DrCrTotals D = null;
                    if (Totals.ContainsKey(Number))
                    {
                        D = Totals[Number];
                    }
                    else
                    {
                        D = new DrCrTotals();
                        Totals.Add(Number, D);
                    }
                    D.Debit += (decimal)R["DEBIT"];
                    D.Credit += (decimal)R["CREDIT"];
                }

                foreach (KeyValuePair<string, DrCrTotals> Total in Totals)
                {
                    if (Total.Value.Debit != Total.Value.Credit)
                    {
                        Numbers.Add(Total.Key);
                        Missing = true;
                    }
                }

                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Done;
        }

        /// <summary>
        /// Loads all accounts except those of TYPE 'I' into ACCOUNTS, uppercasing NAME and CODE so
        /// GetAccount can compare them with an uppercased input. Any failure is swallowed and
        /// reported only as false.
        /// </summary>
        public async Task<bool> ReadTablesAsync(SqlConnection Connection)
        {
            bool Done = false;
            try
            {
                SqlCommand Command = new SqlCommand("SELECT ID, UPPER(NAME) AS NAME, UPPER(CODE) AS CODE FROM ONEX.ACCOUNT WHERE TYPE NOT IN ('I');", Connection) { CommandTimeout = 0 };
                SqlDataAdapter A = new SqlDataAdapter(Command);
                DataTable Table = await AsyncSQL.GetTable(A);
                ACCOUNTS = Table;
                Done = true;
            }
            catch (Exception)
            {
                Done = false;
            }
            return Done;
        }

        /// <summary>
        /// Scans ACCOUNTS in order and takes the first row whose NAME or CODE equals the uppercased
        /// text, returning its ID and stored uppercase name. With no match it returns 0 and an
        /// empty name, adds the text to AccountCodes once and sets Missing.
        /// </summary>
        public Tuple<int, string> GetAccount(string Code)
        {
            int Account = 0;
            string Name = "";
            Code = Code.ToUpper();

            for (int i = 0; i < ACCOUNTS.Rows.Count; i++)
            {
                DataRow R = ACCOUNTS.Rows[i];
                if ((string)R["NAME"] == Code || (string)R["CODE"] == Code)
                {
                    Account = (int)R["ID"];
                    Name = (string)R["NAME"];
                    break;
                }
            }

            if (Account == 0)
            {
                if (!AccountCodes.Contains(Code))
                {
                    AccountCodes.Add(Code);
                }
                Missing = true;
            }

            return new Tuple<int, string>(Account, Name);
        }

        /// <summary>
        /// Builds a report with one section for unknown accounts and one for unbalanced numbers,
        /// each present only when its list has items; with neither it returns an empty string.
        /// </summary>
        public string GetMissing()
        {
            StringBuilder MissingData = new StringBuilder();
            if (AccountCodes.Count > 0)
            {
                MissingData.AppendLine("Missing Account Name(s) or Code(s)");
                MissingData.AppendLine("----------------------------------");
                foreach (string Code in AccountCodes)
                {
                    MissingData.AppendLine(Code);
                }
                MissingData.AppendLine("----------------------------------");
                MissingData.AppendLine("");
            }

            if (Numbers.Count > 0)
            {
                MissingData.AppendLine("Debits are not Equal to Credits");
                MissingData.AppendLine("-------------------------------");
                foreach (string Number in Numbers)
                {
                    MissingData.AppendLine(Number);
                }
                MissingData.AppendLine("-------------------------------");
                MissingData.AppendLine("");
            }
            return MissingData.ToString();
        }

        /// <summary>
        /// The column layout matches what GetNewRow fills and what SaveDataAsync reads back.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            T.TableName = "IMPORT";

            DataColumn Column = new DataColumn("SNO", typeof(int));
            T.Columns.Add(Column);

            Column = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(Column);

            Column = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(Column);

            Column = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("DEBIT", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("CREDIT", typeof(decimal));
            T.Columns.Add(Column);
        }

        /// <summary>
        /// SNO rises by one per row created, so rows in one read are numbered 1, 2, 3. The 0
        /// defaults for DEBIT and CREDIT let an empty field mean no amount on that side.
        /// </summary>
        public DataRow GetNewRow()
        {
            SNO++;
            DataRow R = T.NewRow();
            R["SNO"] = SNO;
            R["DATE"] = DateTime.Now.GetJustDate();
            R["NUMBER"] = "";
            R["ACCOUNT"] = 0;
            R["NAME"] = "";
            R["DEBIT"] = 0m;
            R["CREDIT"] = 0m;
            T.Rows.Add(R);
            return R;
        }

        public static string GetColumnNames()
        {
            return "\n\nRequired Columns\n" +
                "\nDATE : Document Date in System Format" +
                "\nNUMBER : Document Number" +
                "\nACCOUNT : Account Name or Code" +
                "\nDEBIT : Debit Amount" +
                "\nCREDIT : Credit Amount\n";
        }

        /// <summary>
        /// USED starts as 'N', which ParkedJournal.GetNextAsync uses to find journals not yet
        /// taken. JTSORT holds a sort key set when the header is inserted.
        /// </summary>
        public string BuildHeader()
        {
            return "CREATE TABLE ONEX.JTHEAD (ID INT IDENTITY PRIMARY KEY CLUSTERED, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', USED CHAR(1) DEFAULT 'N', JTSORT VARCHAR(30) DEFAULT '')";
        }

        /// <summary>
        /// The JTHEAD column holds the ID of the owning JTHEAD row; details are tied to headers
        /// only by this value.
        /// </summary>
        public string BuildDetail()
        {
            return "CREATE TABLE ONEX.JTDETAIL (JTHEAD INT DEFAULT 0, ACCOUNT INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Replaces the parked journal tables with the contents of T. Both tables are dropped and
        /// recreated, so journals parked before are gone. Every statement runs on one command
        /// inside one serializable transaction, so a failure rolls back the drops and inserts
        /// together. Each row finds or creates its header by date and number and then inserts one
        /// detail line.
        /// </summary>
        public async Task<bool> SaveDataAsync()
        {
            bool Done = false;
            Count = 0;
            SqlConnection Connection = null;
            SqlTransaction SaveTransaction = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SaveTransaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SqlCommand Command = new SqlCommand("", Connection);
                Command.Transaction = SaveTransaction;
                Command.CommandTimeout = 0;

                Command.CommandText = "IF OBJECT_ID('ONEX.JTHEAD','U') IS NOT NULL DROP TABLE ONEX.JTHEAD; ";
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "IF OBJECT_ID('ONEX.JTDETAIL','U') IS NOT NULL DROP TABLE ONEX.JTDETAIL; ";
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = BuildHeader();
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = BuildDetail();
                await Command.ExecuteNonQueryAsync();

                for (int i = 0; i < T.Rows.Count; i++)
                {
                    DataRow R = T.Rows[i];
                    int ID = await GetHeaderAsync(Command, R);
                    if (ID == 0)
                    {
                        throw new DorlenoException("Could not save data (Header) !");
                    }
                    else
                    {
                        int Account = (int)R["ACCOUNT"];
                        string Name = (string)R["NAME"];
                        decimal Debit = (decimal)R["DEBIT"];
                        decimal Credit = (decimal)R["CREDIT"];
                        // The command is shared with GetHeaderAsync, so its parameters are cleared
                        // before the detail insert is bound.
                        Command.Parameters.Clear();
                        Command.CommandText = "INSERT INTO ONEX.JTDETAIL (JTHEAD, ACCOUNT, NAME, DEBIT, CREDIT) VALUES (@JTHEAD, @ACCOUNT, @NAME, @DEBIT, @CREDIT); ";
                        Command.Parameters.AddWithValue("@JTHEAD", ID);
                        Command.Parameters.AddWithValue("@ACCOUNT", Account);
                        Command.Parameters.AddWithValue("@NAME", Name);
                        Command.Parameters.AddWithValue("@DEBIT", Debit);
                        Command.Parameters.AddWithValue("@CREDIT", Credit);

                        if (await Command.ExecuteNonQueryAsync() == 0)
                        {
                            throw new DorlenoException("Could not save data (Details) !");
                        }
                    }
                }
                // Setting the transaction to null after the commit keeps the catch block from
                // attempting a rollback.
                SaveTransaction.Commit();
                SaveTransaction = null;
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                // A rollback failure is shown on its own, and the original error is still shown
                // after it.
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
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // The success message appears only after the connection is closed and only when
                // the transaction committed.
                if (Done)
                {
                    AlertBox.MessageBoxEx($"Imported and Parked\n{Count} Journal(s) !", "Import and Park", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            return Done;
        }

        /// <summary>
        /// Returns the ID of the header for the row's DATE and NUMBER, inserting one if none
        /// exists. Rows sharing a date and number share a header, so three rows for JV1 on one date
        /// plus one row for JV2 make two headers and Count ends at 2. Any exception yields 0, which
        /// SaveDataAsync turns into its header error.
        /// </summary>
        private async Task<int> GetHeaderAsync(SqlCommand Command, DataRow R)
        {
            int Id = 0;
            try
            {
                DateTime Date = (DateTime)R["DATE"];
                string Number = (string)R["NUMBER"];

                Command.Parameters.Clear();
                Command.CommandText = "SELECT ID FROM ONEX.JTHEAD WHERE DATE = @DATE AND NUMBER = @NUMBER; ";
                Command.Parameters.AddWithValue("@DATE", Date);
                Command.Parameters.AddWithValue("@NUMBER", Number);
                object O = await Command.ExecuteScalarAsync();
                if (O != null)
                {
                    Id = (int)O;
                }

                if (Id == 0)
                {
                    Command.Parameters.Clear();
                    // JTSORT is set by the database function ONEX.GETDATESORT applied to the date,
                    // with the number appended. The ID is then read back with the same lookup,
                    // which sees the new row because it runs in the same transaction.
                    Command.CommandText = "INSERT INTO ONEX.JTHEAD (DATE, NUMBER, JTSORT) VALUES (@DATE, @NUMBER, ONEX.GETDATESORT(@DATE) + @NUMBER); ";
                    Command.Parameters.AddWithValue("@DATE", Date);
                    Command.Parameters.AddWithValue("@NUMBER", Number);
                    if (await Command.ExecuteNonQueryAsync() > 0)
                    {
                        Command.Parameters.Clear();
                        Command.CommandText = "SELECT ID FROM ONEX.JTHEAD WHERE DATE = @DATE AND NUMBER = @NUMBER; ";
                        Command.Parameters.AddWithValue("@DATE", Date);
                        Command.Parameters.AddWithValue("@NUMBER", Number);
                        O = await Command.ExecuteScalarAsync();
                        if (O != null)
                        {
                            Id = (int)O;
                            // Count grows only when a new header is created, not for rows that
                            // reuse an existing one.
                            Count++;
                        }
                    }
                }
            }
            catch
            {
                Id = 0;
            }
            return Id;
        }
    }

    /// <summary>
    /// Running debit and credit sums for one document number while ReadFileAsync checks balance.
    /// </summary>
    public class DrCrTotals
    {
        public decimal Debit;
        public decimal Credit;

        public DrCrTotals()
        {
        }
    }
}
