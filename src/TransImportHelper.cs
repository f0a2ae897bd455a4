/*
 * Reads a comma-separated transaction file and checks each line against lookup tables loaded from
 * ONEX.ACCOUNT, ONEX.GOODS and ONEX.BATCH. The result is parked in ONEX.ITHEAD and ONEX.ITDETAIL.
 * ReadFileAsync rebuilds the in-memory table T, loads the lookups through ReadTablesAsync, and
 * validates the header and every data line, resolving account, item and batch codes into IDs
 * through GetAccount and GetGoods. Codes that do not resolve become zero IDs, set Missing and are
 * gathered for GetMissing instead of stopping the read. SaveDataAsync then replaces both parking
 * tables in one transaction, writing one header per distinct date, number and account and one
 * detail row per row of T.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace Dorleno
{
    public class TransImportHelper
    {
        /// <summary>
        /// T holds one row per non-blank data line, and SNO numbers them from 1 in file order; both
        /// are reset by every ReadFileAsync.
        /// </summary>
        public DataTable T;
        public int SNO;

        /// <summary>
        /// Lookup tables filled by ReadTablesAsync; GetAccount, GetGoods and the conversion pass
        /// need them loaded first.
        /// </summary>
        private DataTable ACCOUNTS, GOODS, BATCH;

        /// <summary>
        /// Unresolved codes, recreated at the start of each ReadFileAsync; GetMissing reads these
        /// lists, so it needs a read to have run.
        /// </summary>
        private List<string> AccountCodes;
        private List<string> GoodsCodes;
        /// <summary>
        /// Each tuple is (goods ID, item code in upper case, batch number); no two entries share
        /// both goods ID and batch number.
        /// </summary>
        public List<Tuple<int, string, string>> BatchCodes;
        /// <summary>
        /// Number of headers inserted by the last SaveDataAsync, not the number of detail rows.
        /// </summary>
        public int Count;

        /// <summary>
        /// Set once any account, item or batch fails to resolve; ReadFileAsync still returns true
        /// in that case, so callers check this flag separately.
        /// </summary>
        public bool Missing;

        public string FileName { get; set; }

        /// <summary>
        /// The header line must name each of these exactly once, in any order, with case and
        /// surrounding spaces ignored.
        /// </summary>
        public List<string> ValidColumns = new(new string[] { "DATE", "NUMBER", "ACCOUNT", "ITEM", "BATCH", "UNIT", "QUANTITY", "RATE", "DISCOUNT" });

        public TransImportHelper(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Returns true only when the file exists, has data lines, the lookups load and every line
        /// passes its checks; any failure is shown to the user and yields false.
        /// </summary>
        public async Task<bool> ReadFileAsync()
        {
            var Done = false;

            BuildTable();

            SNO = 0;
            Missing = false;

            List<string> Columns = [];
            AccountCodes = [];
            GoodsCodes = [];
            BatchCodes = [];

            try
            {
                if (!File.Exists(FileName))
                {
                    throw new DorlenoException("File\n" + FileName + "\ndoes not exist !");
                }

                var Lines = File.ReadAllLines(FileName);
                // A file that is empty or holds only the header line is rejected before any
                // database access.
                if (Lines.Length <= 1)
                {
                    throw new DorlenoException("No Data !");
                }

                // ReadTablesAsync shows its own error before returning false, so a load failure
                // produces two messages.
                Done = await ReadTablesAsync();
                if (!Done)
                {
                    throw new DorlenoException("Could not read Data !");
                }

                char[] Comma = [','];

                // Fields are split on plain commas with no quoting, so a value containing a comma
                // shifts the fields and fails the count check below.
                var Fields = Lines[0].Split(Comma);

                for (var I = 0; I < Fields.Length; I++)
                {
                    var C = Fields[I].Trim().ToUpper();
                    if (ValidColumns.Contains(C))
                    {
                        if (!Columns.Contains(C))
                        {
                            Columns.Add(C);
                        }
                        else
                        {
                            throw new DorlenoException(C + "\nColumn is repeated !" + GetColumnNames());
                        }
                    }
                    else
                    {
                        throw new DorlenoException(C + "\nInvalid column name !" + GetColumnNames());
                    }
                }

                if (Columns.Count == 0)
                {
                    throw new DorlenoException("No valid column !" + GetColumnNames());
                }

                // Every header field has already been checked as valid and unique, so a count
                // equal to the nine valid names means all of them are present.
                if (Columns.Count != ValidColumns.Count)
                {
                    throw new DorlenoException("Required column(s) missing !" + GetColumnNames());
                }

                for (var I = 1; I < Lines.Length; I++)
                {
                    var S = Lines[I].Trim();
                    // Blank lines are skipped without adding a row, but they still advance I, so
                    // later line numbers stay aligned with the file.
                    if (!string.IsNullOrEmpty(S))
                    {
                        Fields = S.Split(Comma);

                        if (Fields.Length != Columns.Count)
                        {
                            throw new DorlenoException("Line : " + I + "\nMissing or excess column(s) !");
                        }

                        // The row is added to T before its fields are checked; if a field throws,
                        // the read fails with that partial row still in T.
                        var NewRow = GetNewRow();

                        decimal D;
                        DateTime Dt;

                        // Fields are matched to columns by header position through Columns[J]; the
                        // BATCH column has no case of its own and is only read while handling
                        // ITEM.
                        for (var J = 0; J < Columns.Count; J++)
                        {
                            var V = Fields[J].Trim();

                            switch (Columns[J])
                            {
                                case "DATE":
                                    if (V.Length > 0)
                                    {
                                        // Parsed with the current culture's date format; the range
                                        // check includes both StartDate and EndDate.
                                        Done = DateTime.TryParse(V, out Dt);
                                        if (Done)
                                        {
                                            Done = Dt >= Settings.StartDate.Value && Dt <= Settings.EndDate.Value;
                                            if (Done)
                                            {
                                                NewRow["DATE"] = Dt;
                                            }
                                            else
                                            {
                                                throw new DorlenoException("Line : " + I + "\n" + Dt.ToLongDateString() + "\nDATE is out of range !");
                                            }
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Line : " + I + "\nInvalid DATE !");
                                        }
                                    }
                                    else
                                    {
                                        throw new DorlenoException("Line : " + I + "\nDATE is empty !");
                                    }
                                    break;
                                case "NUMBER":
                                    // The NUMBER limit is 15 characters after validation and
                                    // trimming, although ITHEAD.NUMBER allows up to 20.
                                    V = Utility.GetValidatedSQLText(V).Trim();
                                    if (V.Length > 0)
                                    {
                                        if (V.Length > 15)
                                        {
                                            throw new DorlenoException("Line : " + I + "\n" + V + "\nNUMBER is more than 15 characters !");
                                        }
                                        else
                                        {
                                            NewRow["NUMBER"] = V.ToUpper();
                                        }
                                    }
                                    else
                                    {
                                        throw new DorlenoException("Line : " + I + "\nNUMBER is empty !");
                                    }
                                    break;
                                case "ACCOUNT":
                                    if (V.Length > 0)
                                    {
                                        // An unknown account is not an error here: GetAccount
                                        // stores 0 and records the code for GetMissing.
                                        NewRow["ACCOUNT"] = GetAccount(V);
                                    }
                                    else
                                    {
                                        throw new DorlenoException("Line : " + I + "\nACCOUNT is empty !");
                                    }
                                    break;
                                case "ITEM":
                                    if (V.Length > 0)
                                    {
                                        var BatchNumber = "";
                                        // After the header checks BATCH is always among the
                                        // columns, so K is found and the batch text is read from
                                        // this same line.
                                        var K = Columns.IndexOf("BATCH");
                                        if (K >= 0)
                                        {
                                            BatchNumber = Fields[K].Trim().ToUpper();
                                        }
                                        var (Id, Batch, NeedsBatch) = GetGoods(V, BatchNumber);
                                        NewRow["GOODS"] = Id;
                                        NewRow["BATCH"] = Batch;
                                        // A batch-kept item with a blank batch number stops the
                                        // read, while a non-blank but unknown batch continues with
                                        // batch 0 and is listed in BatchCodes.
                                        if (NeedsBatch && string.IsNullOrEmpty(BatchNumber))
                                        {
                                            throw new DorlenoException("Line : " + I + "\nBatch Number is missing !");
                                        }
                                    }
                                    else
                                    {
                                        throw new DorlenoException("Line : " + I + "\nITEM is empty !");
                                    }
                                    break;
                                case "UNIT":
                                    // A blank UNIT keeps the "U" default from GetNewRow; only "D"
                                    // is accepted as a non-blank value.
                                    V = Utility.GetValidatedSQLText(V).Trim().ToUpper();
                                    if (V.Length > 0)
                                    {
                                        if (V == "D")
                                        {
                                            NewRow["UNIT"] = V;
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Line : " + I + "\n" + V + "\nInvalid UNIT ( Must be D or blank ) !");
                                        }                                        
                                    }
                                    break;
                                case "QUANTITY":
                                    if (V.Length > 0)
                                    {
                                        // QUANTITY and RATE must parse with the current culture
                                        // and be strictly positive; DISCOUNT below may be zero.
                                        if (decimal.TryParse(V, out D))
                                        {
                                            if (D > 0)
                                            {
                                                NewRow["QUANTITY"] = D;
                                            }
                                            else
                                            {
                                                throw new DorlenoException("Line : " + I + "\nInvalid QUANTITY !");
                                            }
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Line : " + I + "\nInvalid QUANTITY !");
                                        }
                                    }
                                    else
                                    {
                                        throw new DorlenoException("Line : " + I + "\nInvalid QUANTITY !");
                                    }
                                    break;
                                case "RATE":
                                    if (V.Length > 0)
                                    {
                                        if (decimal.TryParse(V, out D))
                                        {
                                            if (D > 0)
                                            {
                                                NewRow["RATE"] = D;
                                            }
                                            else
                                            {
                                                throw new DorlenoException("Line : " + I + "\nInvalid RATE !");
                                            }
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Line : " + I + "\nInvalid RATE !");
                                        }
                                    }
                                    else
                                    {
                                        throw new DorlenoException("Line : " + I + "\nInvalid RATE !");
                                    }
                                    break;
                                case "DISCOUNT":
                                    // A blank DISCOUNT leaves the default 0; a negative value is rejected.
                                    if (V.Length > 0)
                                    {
                                        if (decimal.TryParse(V, out D))
                                        {
                                            if (D >= 0)
                                            {
                                                NewRow["DISCOUNT"] = D;
                                            }
                                            else
                                            {
                                                throw new DorlenoException("Line : " + I + "\nInvalid DISCOUNT !");
                                            }
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Line : " + I + "\nInvalid DISCOUNT !");
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

                // Runs after all lines are read, and applies only to rows whose UNIT is not "D".
                // Each such row takes the CONVERSION of its batch through a linear search of
                // BATCH. Batch 0, a missing batch or a conversion of zero or less leaves the
                // quantity unchanged.
                foreach (DataRow Dr in T.Rows)
                {
                    if ((string)Dr["UNIT"] != "D")
                    {
                        var Conv = 0.0M;

                        var Batch = (int)Dr["BATCH"];

                        foreach (DataRow B in BATCH.Rows)
                        {
                            if ((int)B["ID"] == Batch)
                            {
                                Conv = (decimal)B["CONVERSION"];
                                break;
                            }
                        }

                        if (Conv > 0)
                        {
                            // For example, 3 × 12 gives 36, and 2.5 × 0.5 gives 1.25.
                            Dr["QUANTITY"] = (decimal)Dr["QUANTITY"] * Conv;
                        }
                    }
                }

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, "Error");
            }

            return Done;
        }

        /// <summary>
        /// Loads all three lookup tables under one serializable transaction, so they are read as
        /// one consistent set. The command is reused, so CommandTimeout 0, which waits without a
        /// limit, applies to every query. NAME and CODE are upper-cased by SQL, which lets
        /// GetAccount and GetGoods compare them against upper-cased input.
        /// </summary>
        public async Task<bool> ReadTablesAsync()
        {
            var Done = false;

            SqlConnection Connection = null;
            SqlTransaction SaveTransaction = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SaveTransaction = Connection.BeginTransaction(IsolationLevel.Serializable);

                // Only accounts of TYPE 'O' or 'C' can be resolved from the file.
                SqlCommand Command = new("SELECT ID, UPPER(NAME) AS NAME, UPPER(CODE) AS CODE FROM ONEX.ACCOUNT WHERE TYPE IN ('O', 'C');", Connection)
                {
                    CommandTimeout = 0,
                    Transaction = SaveTransaction
                };
                ACCOUNTS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // Only goods with ITEM = 'N' can be resolved; BATCH 'Y' marks goods kept in
                // batches, and DEFBATCH supplies the batch used for other goods.
                Command.CommandText = "SELECT ID, UPPER(NAME) AS NAME, UPPER(CODE) AS CODE, BATCH, DEFBATCH FROM ONEX.GOODS WHERE ITEM = 'N'";
                GOODS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                Command.CommandText = "SELECT ID, GOODS, UPPER(NAME) AS NAME, CONVERSION FROM ONEX.BATCH";
                BATCH = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // Nulling the transaction after commit keeps the catch block from rolling back a
                // finished transaction.
                SaveTransaction.Commit();
                SaveTransaction = null;

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                if (SaveTransaction != null)
                {
                    try
                    {
                        SaveTransaction.Rollback();
                        SaveTransaction = null;
                    }
                    catch (Exception ex1)
                    {
                        ExceptionMessage.ShowError(ex1, "Error : Rollback");
                    }
                }
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return Done;
        }

        /// <summary>
        /// Returns the ID of the first account whose NAME or CODE equals the upper-cased input, for
        /// example "abc" matching CODE "ABC". ID 0 stands for not found: the code is recorded once
        /// in AccountCodes and Missing is set.
        /// </summary>
        public int GetAccount(string Code)
        {
            var Id = 0;
            Code = Code.ToUpper();

            for (var I = 0; I < ACCOUNTS.Rows.Count; I++)
            {
                var R = ACCOUNTS.Rows[I];
                if ((string)R["NAME"] == Code || (string)R["CODE"] == Code)
                {
                    Id = (int)R["ID"];
                    break;
                }
            }

            if (Id == 0)
            {
                if (!AccountCodes.Contains(Code))
                {
                    AccountCodes.Add(Code);
                }
                Missing = true;
            }

            return Id;
        }

        /// <summary>
        /// Returns the goods ID, its batch ID and whether the goods are kept in batches. For goods
        /// without batches the batch is DEFBATCH. For batch-kept goods it is the BATCH row with the
        /// same goods ID whose NAME equals BatchNumber. For example, batch-kept item "ABC" with ID
        /// 7 and unknown batch "B9" returns (7, 0, true) and adds (7, "ABC", "B9") to BatchCodes.
        /// </summary>
        public (int, int, bool) GetGoods(string Code, string BatchNumber)
        {
            var Id = 0;
            var Batch = 0;
            var NeedsBatch = false;
            Code = Code.ToUpper();

            for (var I = 0; I < GOODS.Rows.Count; I++)
            {
                var R = GOODS.Rows[I];
                if ((string)R["NAME"] == Code || (string)R["CODE"] == Code)
                {
                    Id = (int)R["ID"];

                    Batch = (int)R["DEFBATCH"];
                    if ((string)R["BATCH"] == "Y")
                    {
                        Batch = 0;
                        NeedsBatch = true;
                        // There is no break in this inner loop, so when several batch rows match,
                        // the last one wins.
                        for (var J = 0; J < BATCH.Rows.Count; J++)
                        {
                            if ((int)BATCH.Rows[J]["GOODS"] == Id && (string)BATCH.Rows[J]["NAME"] == BatchNumber)
                            {
                                Batch = (int)BATCH.Rows[J]["ID"];
                            }
                        }
                    }
                    break;
                }
            }

            // Missing is set whenever the goods or the batch resolves to 0, including goods
            // without batches whose DEFBATCH is 0. Only unknown item codes and named but unknown
            // batches are listed.
            if (Id == 0 || Batch == 0)
            {
                if (Id == 0)
                {
                    if (!GoodsCodes.Contains(Code))
                    {
                        GoodsCodes.Add(Code);
                    }
                }
                else if (Batch == 0 && !string.IsNullOrEmpty(BatchNumber))
                {
                    var F = false;

                    foreach (var B in BatchCodes)
                    {
                        if (B.Item1 == Id && B.Item3 == BatchNumber)
                        {
                            F = true;
                            break;
                        }
                    }

                    if (!F)
                    {
                        BatchCodes.Add(new(Id, Code, BatchNumber));
                    }
                }
                Missing = true;
            }

            return (Id, Batch, NeedsBatch);
        }

        /// <summary>
        /// Builds a report in the order items, batches, accounts; each section appears only when
        /// its list is non-empty, so the result is empty when nothing is missing.
        /// </summary>
        public string GetMissing()
        {
            var Text = new System.Text.StringBuilder();

            if (GoodsCodes.Count > 0)
            {
                Text.AppendLine("Missing Item Code(s)");
                Text.AppendLine("--------------------");
                foreach (var G in GoodsCodes)
                {
                    Text.AppendLine(G);
                }
                Text.AppendLine("--------------------");
                Text.AppendLine("");
            }

            if (BatchCodes.Count > 0)
            {
                Text.AppendLine("Missing Batch Number(s)");
                Text.AppendLine("-----------------------");
                foreach (var B in BatchCodes)
                {
                    Text.AppendLine(B.Item2 + " : " + B.Item3);
                }
                Text.AppendLine("-----------------------");
                Text.AppendLine("");
            }

            if (AccountCodes.Count > 0)
            {
                Text.AppendLine("Missing Account Code(s)");
                Text.AppendLine("-----------------------");
                foreach (var A in AccountCodes)
                {
                    Text.AppendLine(A);
                }
                Text.AppendLine("-----------------------");
                Text.AppendLine("");
            }

            return Text.ToString();
        }

        /// <summary>
        /// Replaces T with a fresh table, discarding rows from an earlier read. ITEM from the file
        /// is stored as the resolved GOODS ID, and SNO is added; the column types match the casts
        /// used in SaveDataAsync.
        /// </summary>
        public void BuildTable()
        {
            T = new()
            {
                TableName = "IMPORT"
            };

            DataColumn Dc = new("SNO", typeof(int));
            T.Columns.Add(Dc);

            Dc = new("DATE", typeof(DateTime));
            T.Columns.Add(Dc);

            Dc = new("NUMBER", typeof(string));
            T.Columns.Add(Dc);

            Dc = new("ACCOUNT", typeof(int));
            T.Columns.Add(Dc);

            Dc = new("GOODS", typeof(int));
            T.Columns.Add(Dc);

            Dc = new("BATCH", typeof(int));
            T.Columns.Add(Dc);

            Dc = new("UNIT", typeof(string));
            T.Columns.Add(Dc);

            Dc = new("QUANTITY", typeof(decimal));
            T.Columns.Add(Dc);

            Dc = new("RATE", typeof(decimal));
            T.Columns.Add(Dc);

            Dc = new("DISCOUNT", typeof(decimal));
            T.Columns.Add(Dc);
        }

        /// <summary>
        /// Increments SNO, fills defaults and adds the row to T at once. The DATE default is today
        /// and the UNIT default "U" treats a blank unit as not "D" in the conversion pass. DISCOUNT
        /// stays 0 when its field is blank.
        /// </summary>
        public DataRow GetNewRow()
        {
            SNO++;
            var NewRow = T.NewRow();

            NewRow["SNO"] = SNO;
            NewRow["DATE"] = DateTime.Now.GetJustDate();
            NewRow["NUMBER"] = "";
            NewRow["ACCOUNT"] = 0;
            NewRow["GOODS"] = 0;
            NewRow["BATCH"] = 0;
            NewRow["UNIT"] = "U";
            NewRow["QUANTITY"] = 0.0M;
            NewRow["RATE"] = 0.0M;
            NewRow["DISCOUNT"] = 0.0M;

            T.Rows.Add(NewRow);

            return NewRow;
        }

        /// <summary>
        /// Appended to header errors so the message lists every required column with its meaning.
        /// </summary>
        public static string GetColumnNames()
        {
            return "\n\nRequired Columns\n\n" +
                   "DATE : Document Date in System Format\n" +
                   "NUMBER : Document Number\n" +
                   "ACCOUNT : Party Account Name or Code\n" +
                   "ITEM : Line Item Name or Code\n" +
                   "BATCH : Batch Number for Items maintained in Batches\n" +
                   "UNIT : D for Denomination else blank \n" +
                   "QUANTITY : Quantity\n" +
                   "RATE : Rate\n" +
                   "DISCOUNT : Discount Amount\n";
        }

        /// <summary>
        /// ID is an identity key that ITDETAIL.ITHEAD refers to, and USED defaults to 'N', the flag
        /// ParkedDocument.GetNextAsync claims by setting 'Y'.
        /// </summary>
        public string BuildHeader()
        {
            return "CREATE TABLE ONEX.ITHEAD (ID INT IDENTITY PRIMARY KEY CLUSTERED, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', ACCOUNT INT DEFAULT 0, USED CHAR(1) DEFAULT 'N', ITSORT VARCHAR(30) DEFAULT '')";
        }

        /// <summary>
        /// Detail rows have no key of their own and are linked to their header only through ITHEAD.
        /// </summary>
        public string BuildDetail()
        {
            return "CREATE TABLE ONEX.ITDETAIL (ITHEAD INT DEFAULT 0, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0, RATE DECIMAL(18,4) DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Drops and recreates both parking tables, so each save replaces every parked document,
        /// including any not yet converted. Everything runs in one serializable transaction, and
        /// because SQL Server DDL is transactional, a failure also rolls back the drops. The
        /// success message is shown only after a full commit.
        /// </summary>
        public async Task<bool> SaveDataAsync()
        {
            var Done = false;

            Count = 0;

            SqlConnection Connection = null;
            SqlTransaction SaveTransaction = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SaveTransaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SqlCommand Command = new("", Connection)
                {
                    Transaction = SaveTransaction
                };

                Command.CommandText = "IF OBJECT_ID('ONEX.ITHEAD','U') IS NOT NULL DROP TABLE ONEX.ITHEAD; ";
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "IF OBJECT_ID('ONEX.ITDETAIL','U') IS NOT NULL DROP TABLE ONEX.ITDETAIL; ";
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = BuildHeader();
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = BuildDetail();
                await Command.ExecuteNonQueryAsync();

                // Each row of T gets its header found or created first, and then its own detail
                // row.
                var I = 0;

                while (I < T.Rows.Count)
                {
                    var R = T.Rows[I];

                    var Head = await GetHeaderAsync(Command, R);

                    // GetHeaderAsync returns 0 on any failure; throwing here rolls back every
                    // insert and both drops.
                    if (Head == 0)
                    {
                        throw new DorlenoException("Could not save data (Header) !"); // if something wrong then just bail out
                    }

                    else
                    {
                        var GOODS = (int)R["GOODS"];
                        var BATCH = (int)R["BATCH"];

                        var QUANTITY = (decimal)R["QUANTITY"];
                        var RATE = (decimal)R["RATE"];
                        var DISCOUNT = (decimal)R["DISCOUNT"];

                        // The command is shared with GetHeaderAsync, which leaves its own
                        // parameters behind, so clearing is needed before adding the detail
                        // parameters.
                        Command.Parameters.Clear();

                        Command.CommandText = "INSERT INTO ONEX.ITDETAIL (ITHEAD, GOODS, BATCH, QUANTITY, RATE, DISCOUNT) VALUES (@ITHEAD, @GOODS, @BATCH, @QUANTITY, @RATE, @DISCOUNT); ";

                        Command.Parameters.AddWithValue("@ITHEAD", Head);
                        Command.Parameters.AddWithValue("@GOODS", GOODS);
                        Command.Parameters.AddWithValue("@BATCH", BATCH);

                        Command.Parameters.AddWithValue("@QUANTITY", QUANTITY);
                        Command.Parameters.AddWithValue("@RATE", RATE);
                        Command.Parameters.AddWithValue("@DISCOUNT", DISCOUNT);

                        // Zero affected rows is treated as a failure and abandons the whole save.
                        if (await Command.ExecuteNonQueryAsync() == 0)
                        {
                            throw new DorlenoException("Could not save data (Details) !"); // if something wrong then just bail out
                        }
                    }

                    I++;
                }

                SaveTransaction.Commit(); // if everything we done… commit

                SaveTransaction = null;

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                if (SaveTransaction != null)
                {
                    try
                    {
                        SaveTransaction.Rollback();
                        SaveTransaction = null;
                    }
                    catch (Exception ex1)
                    {
                        ExceptionMessage.ShowError(ex1, "Error : Rollback");
                    }
                }
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // Shown only after a successful commit and after the connection is closed. For
                // example, five rows spread over two distinct date, number and account
                // combinations report 2 transactions.
                if (Done)
                {
                    AlertBox.MessageBoxEx("Imported and Parked\n" + Count + " transaction(s) !", "Import and Park", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }

            return Done;
        }

        /// <summary>
        /// Finds or creates the header keyed by DATE, NUMBER and ACCOUNT, so rows sharing all three
        /// values fold into one document, and Count rises only on an insert. It runs on the
        /// caller's command and therefore inside its transaction. Any exception is swallowed and
        /// returned as 0.
        /// </summary>
        private async Task<int> GetHeaderAsync(SqlCommand Command, DataRow R)
        {
            var Id = 0;

            try
            {
                var Date = (DateTime)R["DATE"];
                var Number = (string)R["NUMBER"];
                var Account = (int)R["ACCOUNT"];

                Command.Parameters.Clear();

                Command.CommandText = "SELECT ID FROM ONEX.ITHEAD WHERE DATE = @DATE AND NUMBER = @NUMBER AND ACCOUNT = @ACCOUNT; ";
                Command.Parameters.AddWithValue("@DATE", Date);
                Command.Parameters.AddWithValue("@NUMBER", Number);
                Command.Parameters.AddWithValue("@ACCOUNT", Account);

                var Obj = await Command.ExecuteScalarAsync();
                if (Obj != null)
                {
                    Id = (int)Obj;
                }

                if (Id == 0)
                {
                    Command.Parameters.Clear();

                    // ITSORT is computed on the server as ONEX.GETDATESORT(@DATE) followed by the
                    // number.
                    Command.CommandText = "INSERT INTO ONEX.ITHEAD (DATE, NUMBER, ACCOUNT, ITSORT) VALUES (@DATE, @NUMBER, @ACCOUNT, ONEX.GETDATESORT(@DATE) + @NUMBER); ";
                    Command.Parameters.AddWithValue("@DATE", Date);
                    Command.Parameters.AddWithValue("@NUMBER", Number);
                    Command.Parameters.AddWithValue("@ACCOUNT", Account);

                    if (await Command.ExecuteNonQueryAsync() > 0)
                    {
                        Command.Parameters.Clear();

                        // The ID is read back through the same key: the earlier lookup found no
                        // such header, so the only matching row is the one just inserted.
                        Command.CommandText = "SELECT ID FROM ONEX.ITHEAD WHERE DATE = @DATE AND NUMBER = @NUMBER AND ACCOUNT = @ACCOUNT; ";
                        Command.Parameters.AddWithValue("@DATE", Date);
                        Command.Parameters.AddWithValue("@NUMBER", Number);
                        Command.Parameters.AddWithValue("@ACCOUNT", Account);

                        Obj = await Command.ExecuteScalarAsync();
                        if (Obj != null)
                        {
                            Id = (int)Obj;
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
}
