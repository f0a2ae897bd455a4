/*
 * Generates and installs the T-SQL behind a set of reports. Each string-building method returns
 * the text of one CREATE PROCEDURE, CREATE FUNCTION or CREATE TABLE statement.
 * CreateReportsSQLAsync runs the eight object scripts one after another on a single
 * caller-supplied SqlCommand, and RemoveReportsSQLAsync drops the same eight objects. The
 * procedures write their results into session temp tables (#LEDGER, #INVENTORY, #GOODS, #ACCOUNTS,
 * #PROJECT, #PROJECTTRANS), so a caller must create those tables on the same connection before
 * executing a procedure and read them afterwards, using the *Table methods where one exists.
 * LineCost is a shared SQL fragment spliced into three of the generated texts.
 */
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// Holds no state: every member is static and either returns SQL text or executes such text
    /// through the SqlCommand it is given.
    /// </summary>
    public static class ReportsSQL
    {
        /// <summary>
        /// Installs the report objects by reusing one command. Only CommandText changes between
        /// executions, so the command's connection and any transaction set on it apply to every
        /// statement. Each CREATE runs as its own batch, which SQL Server requires for CREATE
        /// PROCEDURE and CREATE FUNCTION. If a statement fails, the exception propagates and the
        /// objects created before it stay in place unless a transaction on the command is rolled
        /// back.
        /// </summary>
        public static async Task<bool> CreateReportsSQLAsync(SqlCommand Command)
        {
            // BUILDLEDGER is created before BUILDLEDGERS, which executes it for each account. The
            // table type ONEX.IDTYPE, used by BUILDLEDGERS and GETROWS, is not created here and
            // has to exist before these statements run.
            Command.CommandText = BuildLedger();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = BuildLedgers();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = VolumeMargin();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetRows();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = LocationIE();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = LocationGM();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ProjectReport();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DocumentCost();
            await Command.ExecuteNonQueryAsync();
            // The result is always true; a failure surfaces as an exception from
            // ExecuteNonQueryAsync rather than as a false return.
            return true;
        }
        /// <summary>
        /// Drops the eight objects created above, again one statement per execution on the shared
        /// command. The drop text for each comes from the CommonSQL helper named for the object's
        /// kind.
        /// </summary>
        public static async Task<bool> RemoveReportsSQLAsync(SqlCommand Command)
        {
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.LOCATIONIE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.LOCATIONGM");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.BUILDLEDGERS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.BUILDLEDGER");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VOLUMEMARGIN");
            await Command.ExecuteNonQueryAsync();
            // GETROWS declares and fills a result table variable, so it is a multi-statement
            // table-valued function and goes through a different drop helper than the procedures.
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.GETROWS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.PROJECTREPORT");
            await Command.ExecuteNonQueryAsync();
            // DOCUMENTCOST is declared as RETURNS TABLE AS RETURN SELECT, an inline function,
            // hence the inline-function helper.
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.DOCUMENTCOST");
            await Command.ExecuteNonQueryAsync();
            return true;
        }

        /*******************************/
        /* Table-Valued function GETROWS */
        /*****************************/

        public static string GetRows()
        {
            string SQL;
            // Builds ONEX.GETROWS, which maps a list of IDs passed as ONEX.IDTYPE to ID and NAME
            // pairs. @TYPE 'A' reads ONEX.ACCOUNT, 'G' reads ONEX.GOODS, and any other value
            // returns an empty table. The inner join drops IDs with no matching row, so passing
            // IDs 3, 7 and 9, where 9 has no account, yields two rows.
            SQL = "CREATE FUNCTION ONEX.GETROWS (@TYPE CHAR(1), @T ONEX.IDTYPE READONLY) RETURNS @TABLE TABLE(ID INT, NAME VARCHAR(100)) AS " +
                    "BEGIN " +
                      "IF @TYPE = 'A' " +
                      "BEGIN " +
                        "INSERT INTO @TABLE (ID, NAME) SELECT A.ID, A.NAME FROM ONEX.ACCOUNT AS A INNER JOIN @T AS T ON A.ID = T.ID; " +
                      "END; " +
                      "IF @TYPE = 'G' " +
                      "BEGIN " +
                        "INSERT INTO @TABLE (ID, NAME) SELECT G.ID, G.NAME FROM ONEX.GOODS AS G INNER JOIN @T AS T ON G.ID = T.ID; " +
                      "END; " +
                      "RETURN; " +
                    "END; ";
            return SQL;
        }

        /****************************************/
        ///* STORED PROCEDURE BUILDLEDGER & BUILDLEDGERS */
        /****************************************/

        public static string BuildLedgerTable()
        {
            string SQL;

            // Creates the session table that BUILDLEDGER appends to; it must exist on the
            // connection before BUILDLEDGERS runs, because the procedures only insert into it.
            // ACCOUNT separates the ledgers of several accounts and ID keeps insertion order. TYPE
            // is 'T' for transaction rows and keeps the default 'B' for opening and closing rows,
            // while ENDDOC is 'Y' only on each account's closing row. STRINGA to STRINGF carry the
            // name, the two address lines, city, pin and joined address; DECIMALA and DECIMALB
            // carry the debit and credit totals.
            SQL = "CREATE TABLE #LEDGER (ID INT IDENTITY, ACCOUNT INT, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', PART VARCHAR(100) DEFAULT '', " +
                  "DEBIT DECIMAL(18,4), CREDIT DECIMAL(18,4), BALANCE DECIMAL(18,4), DRCR CHAR(2) DEFAULT '', CHEQUE VARCHAR(20) DEFAULT '', LNARRATION VARCHAR(50) DEFAULT '', " +
                  "DNARRATION VARCHAR(200) DEFAULT '', STRINGA VARCHAR(100), STRINGB VARCHAR(100), STRINGC VARCHAR(100), STRINGD VARCHAR(100), STRINGE VARCHAR(100), STRINGF VARCHAR(200), " +
                  "DECIMALA DECIMAL(18,4), DECIMALB DECIMAL(18,4), TYPE CHAR(1) DEFAULT 'B', ENDDOC CHAR(1) DEFAULT 'N'); ";
            return SQL;
        }

        /// <summary>
        /// Returns the text of ONEX.BUILDLEDGERS, the entry point that fills #LEDGER for a list of
        /// accounts over one date range.
        /// </summary>
        public static string BuildLedgers()
        {
            // An empty @ACCOUNTIDS, or one whose IDs match no account, skips the loop and commits
            // without adding anything to #LEDGER.
            string SQL;

            // The procedure validates the session, then picks the financial year whose start and
            // end enclose both @FROM and @TO; it sets @FIRSTYEAR to 'N' when any year with a lower
            // ID exists. Requested IDs are joined to ONEX.ACCOUNT, numbered by account name and
            // walked one SNO at a time. For each, @GROUPING 'B' reads ACCOUNTGROUP and any other
            // value reads ACCOUNTSGROUP to get REPORT, throwing error 99999 with the account name
            // when no group row matches. Everything runs in one serializable transaction, so a
            // throw rolls back rows already written to #LEDGER and then rethrows.
            SQL = "CREATE PROCEDURE ONEX.BUILDLEDGERS (@OPERATOR INT, @SESSION INT, @FROM DATETIME, @TO DATETIME, @GROUPING CHAR(1), @ACCOUNTIDS ONEX.IDTYPE READONLY) AS " +
                    "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                    "DECLARE @FINYEAR INT; DECLARE @START DATETIME; DECLARE @FIRSTYEAR CHAR(1) = 'Y'; " +
                    "DECLARE @COUNT INT; DECLARE @COUNTER INT; DECLARE @ACCOUNT INT; DECLARE @NAME VARCHAR(50); DECLARE @GROUP INT; DECLARE @REPORT CHAR(1); " +
                    "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                    "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                    "BEGIN TRY " +
                    "BEGIN TRANSACTION; " +

                    "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                    "SELECT @FINYEAR = ID, @START = STARTDATE FROM ONEX.FINYEAR AS F WHERE @FROM >= F.STARTDATE AND @TO <= F.ENDDATE; " +
                    "IF EXISTS (SELECT ID FROM ONEX.FINYEAR WHERE ID < @FINYEAR) " +
                    "BEGIN " +
                      "SET @FIRSTYEAR = 'N'; " +
                  "END; " +

                  "SELECT @COUNT = COUNT(*) FROM @ACCOUNTIDS; " +
                  "IF @COUNT > 0 " +
                  "BEGIN " +
                  "DECLARE @ACCOUNTS TABLE (SNO INT, ID INT); " +
                    "INSERT INTO @ACCOUNTS (SNO, ID) SELECT ROW_NUMBER() OVER(ORDER BY A.NAME), A.ID " +
                    "FROM @ACCOUNTIDS AS I INNER JOIN ONEX.ACCOUNT AS A ON I.ID = A.ID; " +
                    "SELECT @COUNT = COUNT(*) FROM @ACCOUNTS; " +
                    "SET @COUNTER = 0; " +
                    "WHILE @COUNTER < @COUNT " +
                    "BEGIN " +
                  "SET @COUNTER = @COUNTER + 1; " +
                  "SELECT @ACCOUNT = ID, @NAME = ONEX.GETACCOUNT(ID) FROM @ACCOUNTS WHERE SNO = @COUNTER; " +
                  "SELECT @GROUP = CASE WHEN @GROUPING = 'B' THEN ACCOUNTGROUP ELSE ACCOUNTSGROUP END FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT; " +
                  "IF @GROUPING = 'B' " +
                  "BEGIN " +
                     "SELECT @REPORT = REPORT FROM ONEX.ACCOUNTGROUP WHERE ID = @GROUP; " +
                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                      "SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'does not belong to any Account Group !'; " +
                      "THROW @ENO, @ERROR, 51; " +
                    "END; " +
                  "END; " +
                  "ELSE " +
                  "BEGIN " +
                    "SELECT @REPORT = REPORT FROM ONEX.ACCOUNTSGROUP WHERE ID = @GROUP; " +
                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                      "SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'does not belong to any Account Group !'; " +
                      "THROW @ENO, @ERROR, 51; " +
                    "END; " +
                  "END; " +
                  "EXEC ONEX.BUILDLEDGER @ACCOUNT, @FINYEAR, @FROM, @TO, @START, @FIRSTYEAR, @REPORT; " +
                    "END; " +
                  "END; " +

                  "COMMIT TRANSACTION; " +
                  "END TRY " +
                  "BEGIN CATCH " +
                  "IF @@TRANCOUNT > 0 " +
                  "BEGIN " +
                    "ROLLBACK TRANSACTION; " +
                  "END; " +
                  "THROW; " +
                  "END CATCH; RETURN;";

            return SQL;
        }

        /// <summary>
        /// Returns the text of ONEX.BUILDLEDGER, which appends one account's ledger to #LEDGER. It
        /// has no transaction or session check of its own and relies on BUILDLEDGERS to supply the
        /// year, its start date, the first-year flag and the REPORT code.
        /// </summary>
        public static string BuildLedger()
        {
            // The opening balance is built in layers. AOBAL opening amounts count only when REPORT
            // is 'B' or the year is the first; AYBAL totals of earlier years count only when
            // REPORT is 'B'; ADBAL movements from the year start dated before @FROM always count.
            // For example, AOBAL debit 1000 and credit 200, earlier years debit 300 and credit
            // 500, and a 100 debit since the year start give 800 - 200 + 100 = 700, written as an
            // Opening Balance row with 700 in DEBIT.
            string SQL;

            // Transaction rows come from FINTRANS for the account between @FROM and @TO inclusive,
            // with TRANSTYPE 'R' and DOCUMENT up to 9. Each gets a running DEBIT - CREDIT ordered
            // by TRANSORT, which is then shifted by the opening balance, labelled Dr or Cr and
            // made positive. With an opening of 700 and a first credit of 1000, the window sum is
            // -1000, shifted to -300 and shown as 300 Cr. Rows reach #LEDGER only when the opening
            // balance is non-zero or a transaction exists.
            SQL = "CREATE PROCEDURE ONEX.BUILDLEDGER (@ACCOUNT INT, @FINYEAR INT, @FROM DATETIME, @TO DATETIME, @START DATETIME, @FIRSTYEAR CHAR(1), @REPORT CHAR(1)) AS " +
                    "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                    "DECLARE @DEBIT DECIMAL(18,4) = 0; DECLARE @CREDIT DECIMAL(18,4) = 0; DECLARE @BALANCE DECIMAL(18,4) = 0; DECLARE @OPENING DECIMAL(18,4) = 0; " +
                    "DECLARE @NAME VARCHAR(50); DECLARE @POS INT; DECLARE @ADA VARCHAR(100); DECLARE @ADB VARCHAR(100); DECLARE @CITY VARCHAR(50); DECLARE @PIN VARCHAR(10); " +
                    "DECLARE @ADDRESS VARCHAR(200); DECLARE @COUNT INT; " +

                    "/* Create Table */ " +
                    "DECLARE @LEDGER TABLE (ID INT IDENTITY, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', PART VARCHAR(100) DEFAULT '', " +
                    "DEBIT DECIMAL(18,4), CREDIT DECIMAL(18,4), BALANCE DECIMAL(18,4), DRCR CHAR(2), CHEQUE VARCHAR(20) DEFAULT '', LNARRATION VARCHAR(50) DEFAULT '', " +
                    "DNARRATION VARCHAR(200) DEFAULT '', NAME VARCHAR(50), ADDRESSA VARCHAR(100), ADDRESSB VARCHAR(100), CITY VARCHAR(50), PIN VARCHAR(10), ADDRESS VARCHAR(200), " +
                    "DTOTAL DECIMAL(18,4), CTOTAL DECIMAL(18,4), TYPE CHAR(1) DEFAULT 'B', ENDDOC CHAR(1) DEFAULT 'N'); " +

                    "/* Opening Balance */ " +
                    "IF @REPORT = 'B' OR @FIRSTYEAR = 'Y' " +
                    "BEGIN " +
                     "SELECT @DEBIT = SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE 0 END), @CREDIT = SUM(CASE WHEN SIDE = 'C' THEN AMOUNT ELSE 0 END) " +
                    "FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT; " +
                    "SET @DEBIT = COALESCE(@DEBIT, 0); " +
                    "SET @CREDIT = COALESCE(@CREDIT, 0); " +
                    "SET @BALANCE = @DEBIT - @CREDIT; " +
                  "END; " +
                   "IF @REPORT = 'B' " +
                    "BEGIN " +
                     "SELECT @DEBIT = SUM(DEBIT), @CREDIT = SUM(CREDIT) FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT AND FINYEAR < @FINYEAR " +
                    "SET @DEBIT = COALESCE(@DEBIT, 0); " +
                    "SET @CREDIT = COALESCE(@CREDIT, 0); " +
                    "SET @BALANCE = @BALANCE + @DEBIT - @CREDIT; " +
                  "END; " +
                    "SELECT @DEBIT = SUM(DEBIT), @CREDIT = SUM(CREDIT) FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE >= @START AND DATE < @FROM; " +
                    "SET @DEBIT = COALESCE(@DEBIT, 0); " +
                    "SET @CREDIT = COALESCE(@CREDIT, 0); " +
                    "SET @BALANCE = @BALANCE + @DEBIT - @CREDIT; " +

                    "IF @REPORT = 'B' OR @BALANCE != 0 " +
                    "BEGIN " +
                    "INSERT INTO @LEDGER (PART, DEBIT, CREDIT) VALUES ('Opening Balance', CASE WHEN @BALANCE >= 0 THEN @BALANCE ELSE NULL END, " +
                    "CASE WHEN @BALANCE < 0 THEN -1 * @BALANCE ELSE NULL END); " +
                    "SET @OPENING = @BALANCE; " +
                  "END; " +

                  "/* Transactions */ " +
                   "INSERT INTO @LEDGER (DATE, DTYPE, NUMBER, PART, DEBIT, CREDIT, BALANCE, CHEQUE, LNARRATION, DNARRATION, TYPE) " +
                  "SELECT DATE, ONEX.GETDTYPE(DOCUMENT), NUMBER, ONEX.GETPARTICULARSEX(TRANS, ACCOUNT, OACCOUNT, DOCUMENT), " +
                  "CASE WHEN DEBIT > 0 THEN DEBIT ELSE NULL END, CASE WHEN CREDIT > 0 THEN CREDIT ELSE NULL END, SUM(DEBIT - CREDIT) OVER (ORDER BY TRANSORT), " +
                  "ONEX.GETCHEQUE(TRANS), NARRATION, ONEX.NARRATIONDOCUMENT(TRANS), 'T' FROM ONEX.FINTRANS WHERE ACCOUNT = @ACCOUNT AND DATE >= @FROM AND DATE <= @TO " +
                  "AND TRANSTYPE = 'R' AND DOCUMENT <= 9 ORDER BY TRANSORT; " +

                  "/* Empty Ledger Check  */ " +
                "SELECT @COUNT = COUNT(*) FROM @LEDGER WHERE TYPE = 'T'; " +
                "IF @OPENING != 0 OR @COUNT > 0 " +
                "BEGIN " +
                  "/* Running Balance */ " +
                "UPDATE @LEDGER SET BALANCE = BALANCE + @BALANCE WHERE TYPE = 'T'; " +
                "UPDATE @LEDGER SET DRCR = CASE WHEN BALANCE > 0 THEN 'Dr' WHEN BALANCE < 0 THEN 'Cr' ELSE '' END WHERE TYPE = 'T'; " +
                " UPDATE @LEDGER SET BALANCE = CASE WHEN BALANCE >= 0 THEN BALANCE ELSE -1 * BALANCE END WHERE TYPE = 'T'; " +
                " /* Closing Balance */ " +
                "SELECT @DEBIT = SUM(DEBIT), @CREDIT = SUM(CREDIT) FROM @LEDGER; " +
                "SET @DEBIT = COALESCE(@DEBIT, 0); " +
                "SET @CREDIT = COALESCE(@CREDIT, 0); " +
                "SET @BALANCE = @DEBIT - @CREDIT; " +
                "INSERT INTO @LEDGER (ENDDOC, PART, DEBIT, CREDIT, BALANCE) VALUES ('Y', 'Closing Balance', CASE WHEN @BALANCE < 0 THEN -1 * @BALANCE ELSE NULL END, " +
                "CASE WHEN @BALANCE >= 0 THEN @BALANCE ELSE NULL END, NULL); " +
                "/* Get Totals */ " +
                "SELECT @DEBIT = SUM(DEBIT), @CREDIT = SUM(CREDIT) FROM @LEDGER; " +
                "SET @DEBIT = COALESCE(@DEBIT, 0); " +
                "SET @CREDIT = COALESCE(@CREDIT, 0); " +
                "/* Name and Address */ " +
                "SELECT @NAME = NAME FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT; " +
                "SELECT TOP(1) @POS = ID FROM ONEX.POSADDRESS WHERE ACCOUNT = @ACCOUNT; " +
                "SET @POS = COALESCE(@POS, 0); " +
                "IF @POS > 0 " +
                "BEGIN " +
                "SELECT @ADA = ADDRESSA, @ADB = ADDRESSB, @CITY = CITY, @PIN = PIN FROM ONEX.POSADDRESS WHERE ID = @POS; " +
                "END; " +
                "SET @ADA = COALESCE(@ADA, ''); " +
                "SET @ADB = COALESCE(@ADB, ''); " +
                "SET @CITY = COALESCE(@CITY, ''); " +
                "SET @PIN = COALESCE(@PIN, ''); " +
                "SET @ADDRESS = LTRIM(RTRIM(@ADA)) + ' ' + LTRIM(RTRIM(@ADB)) + ' ' + LTRIM(RTRIM(@CITY)) + ' ' + LTRIM(RTRIM(@PIN)) " +
                "UPDATE @LEDGER SET NAME = @NAME, ADDRESSA = @ADA, ADDRESSB = @ADB, CITY = @CITY, PIN = @PIN, ADDRESS = @ADDRESS, DTOTAL = @DEBIT, CTOTAL = @CREDIT; " +
                "/* Insert Rows */ " +
                "INSERT INTO #LEDGER (ACCOUNT, DATE, DTYPE, NUMBER, PART, DEBIT, CREDIT, BALANCE, DRCR, CHEQUE, LNARRATION, DNARRATION, STRINGA, STRINGB, STRINGC, " +
                "STRINGD, STRINGE, STRINGF, DECIMALA, DECIMALB, TYPE, ENDDOC) " +
                "SELECT @ACCOUNT, DATE, DTYPE, NUMBER, PART, DEBIT, CREDIT, BALANCE, DRCR, CHEQUE, LNARRATION, DNARRATION, NAME, ADDRESSA, ADDRESSB, " +
                "CITY, PIN, ADDRESS, DTOTAL, CTOTAL, TYPE, ENDDOC FROM @LEDGER AS L ORDER BY L.ID; " +
                "END; " +
                "RETURN;";


            // The Closing Balance row takes the difference of all DEBIT and CREDIT so far and puts
            // it on the opposite side, so the totals stored in DTOTAL and CTOTAL come out equal.
            // An opening debit of 700 plus a credit of 1000 gives -300, a closing DEBIT of 300,
            // and totals of 1000 each. Missing address parts become empty strings and are joined
            // with single spaces. The rows are then inserted in ID order, so opening, transactions
            // and closing keep their sequence.
            return SQL;
        }

        /**************************************/
        ///* STORED PROCEDURE VOLUMEMARGIN */
        /*************************************/

        public static string VMInventoryTable()
        {
            string SQL;

            // Creates the per-inventory working table that VOLUMEMARGIN empties and refills; it
            // must exist on the connection before the procedure runs. Each pair ending in Q and A
            // holds quantity and amount for one document type. The NET, cost, rate, STOCK, PVALUE,
            // SVALUE and MARGIN columns are filled by later update steps, which is why every
            // column defaults to 0.
            SQL = "CREATE TABLE #INVENTORY (INVENTORY INT DEFAULT 0, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, LOCATION INT DEFAULT 0, CONVERSION DECIMAL(18,4) DEFAULT 0, " +
                "SUIQ DECIMAL(18,4) DEFAULT 0, SUIA DECIMAL(18,4) DEFAULT 0, " +
                "DNIQ DECIMAL(18,4) DEFAULT 0, DNIA DECIMAL(18,4) DEFAULT 0, " +
                "CNIQ DECIMAL(18,4) DEFAULT 0, CNIA DECIMAL(18,4) DEFAULT 0, " +
                "NETIQ DECIMAL(18,4) DEFAULT 0, NETIA DECIMAL(18,4) DEFAULT 0, " +
                "SUOQ DECIMAL(18,4) DEFAULT 0, SUOA DECIMAL(18,4) DEFAULT 0, " +
                "DNOQ DECIMAL(18,4) DEFAULT 0, DNOA DECIMAL(18,4) DEFAULT 0, " +
                "CNOQ DECIMAL(18,4) DEFAULT 0, CNOA DECIMAL(18,4) DEFAULT 0, " +
                "NETOQ DECIMAL(18,4) DEFAULT 0, NETOA DECIMAL(18,4) DEFAULT 0, " +
                "STIQ DECIMAL(18,4) DEFAULT 0, STIA DECIMAL(18,4) DEFAULT 0, " +
                "STOQ DECIMAL(18,4) DEFAULT 0, STOA DECIMAL(18,4) DEFAULT 0, " +
                "PRATE DECIMAL(18,4) DEFAULT 0, COSTRATE DECIMAL(18,4) DEFAULT 0, SRATE DECIMAL(18,4) DEFAULT 0, STOCK DECIMAL(18,4) DEFAULT 0, " +
                "SUOCOST DECIMAL(18,4) DEFAULT 0, DNOCOST DECIMAL(18,4) DEFAULT 0, CNOCOST DECIMAL(18,4) DEFAULT 0, NETCOST DECIMAL(18,4) DEFAULT 0, " +
                "PVALUE DECIMAL(18,4) DEFAULT 0, SVALUE DECIMAL(18,4) DEFAULT 0, MARGIN DECIMAL(18,4) DEFAULT 0)";

            return SQL;
        }

        public static string VMGoodsTable()
        {
            string SQL;

            // Creates the per-goods result table that VOLUMEMARGIN fills by summing #INVENTORY.
            // This #GOODS has a different column set from the one built by LocationGMTable and
            // from the one PROJECTREPORT inserts into, so a session has to create the shape that
            // matches the procedure it is about to run.
            SQL = "CREATE TABLE #GOODS (GOODS INT DEFAULT 0, " +
                    "SUIQ DECIMAL(18,4) DEFAULT 0, SUIA DECIMAL(18,4) DEFAULT 0, " +
                    "DNIQ DECIMAL(18,4) DEFAULT 0, DNIA DECIMAL(18,4) DEFAULT 0, " +
                    "CNIQ DECIMAL(18,4) DEFAULT 0, CNIA DECIMAL(18,4) DEFAULT 0, " +
                    "NETIQ DECIMAL(18,4) DEFAULT 0, NETIA DECIMAL(18,4) DEFAULT 0, " +
                    "SUOQ DECIMAL(18,4) DEFAULT 0, SUOA DECIMAL(18,4) DEFAULT 0, " +
                    "DNOQ DECIMAL(18,4) DEFAULT 0, DNOA DECIMAL(18,4) DEFAULT 0, " +
                    "CNOQ DECIMAL(18,4) DEFAULT 0, CNOA DECIMAL(18,4) DEFAULT 0, " +
                    "NETOQ DECIMAL(18,4) DEFAULT 0, NETOA DECIMAL(18,4) DEFAULT 0, " +
                    "STIQ DECIMAL(18,4) DEFAULT 0, STIA DECIMAL(18,4) DEFAULT 0, " +
                    "STOQ DECIMAL(18,4) DEFAULT 0, STOA DECIMAL(18,4) DEFAULT 0, STOCK DECIMAL(18,4) DEFAULT 0, " +
                    "PVALUE DECIMAL(18,4) DEFAULT 0, SVALUE DECIMAL(18,4) DEFAULT 0, MARGIN DECIMAL(18,4) DEFAULT 0)";

            return SQL;
        }

        public static string LineCost()
        {
            string Expression;
            // The rate falls back from the line's COSTRATE to the batch COSTRATE to the batch
            // PRATE, taking the first one above zero.
            Expression = "IIF(I.COSTRATE > 0, I.COSTRATE, IIF(B.COSTRATE > 0, B.COSTRATE, B.PRATE))";
            string SQL;
            // Lines whose AMDPOSTED is not 'Y' cost 0. Otherwise a positive rate is multiplied by
            // the quantity in conversion units, with a conversion of 0 or less counting as 1: rate
            // 12, quantity 24 and conversion 12 give 24. With no positive rate, the cost becomes
            // the line's NET when @NET is 'Y', and AMOUNT + DELTAVALUE - DPOSTED otherwise.
            SQL = "IIF(I.AMDPOSTED = 'Y', IIF(" + Expression + " > 0, " + Expression + " * " +
                       "(I.QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1)), IIF(@NET = 'Y', I.NET, (I.AMOUNT + I.DELTAVALUE - I.DPOSTED))), 0) ";
            return SQL;
        }

        /// <summary>
        /// Returns a plain SELECT of one transaction's inventory lines with goods name, unit,
        /// quantity, amount, discount, amount after discount, NET and the LineCost cost. Trans is
        /// an int, so the number is appended directly into the WHERE clause.
        /// </summary>
        public static string DocumentMargin(int Trans)
        {
            string SQL;
            // A DIVISION of 'Y' shows the raw quantity against U.DIVISION. A DIVISION of 'N'
            // divides the quantity by the batch conversion and shows it against U.UNIT, so 24 with
            // conversion 12 reads as 2. AMOUNT, DISCOUNT and AFD are 0 for lines not marked
            // AMDPOSTED 'Y'.
            SQL = "SELECT G.NAME AS NAME, IIF(I.DIVISION = 'N', U.UNIT, U.DIVISION) AS UNIT, IIF(I.DIVISION = 'Y', I.QUANTITY, (I.QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1))) AS QUANTITY, " +
                  "IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0) AS AMOUNT, IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0) AS DISCOUNT, " +
                  "IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0) AS AFD, I.NET, " + LineCost() + " AS COST, I.AMOUNT AS MARGIN, I.AMOUNT AS MP " +
                  "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                  "WHERE I.TRANS = " + Trans.ToString();
            return SQL;
        }

        /*************************************/
        ///* Table-Valued function DOCUMENTCOST */
        /************************************/
        public static string DocumentCost()
        {
            string SQL;

            // Builds the inline function ONEX.DOCUMENTCOST, which gives, per transaction, the
            // amount after posted discount and the summed LineCost; the function declares @NET
            // because LineCost needs it. Only transactions with TYPE 'R' and BALANCE 'Y', dated
            // from @BEGIN to @END inclusive, count. A @LOCATION of 0 or less takes every location,
            // and a positive one takes only that location. A transaction with three posted lines
            // of amount 100 and discount 10 each gives an AMOUNT of 270.
            SQL = "CREATE FUNCTION ONEX.DOCUMENTCOST (@LOCATION INT, @BEGIN DATETIME, @END DATETIME, @NET CHAR(1)) RETURNS TABLE AS RETURN " +
                    "SELECT T.ID AS TRANS, SUM(IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0)) AS AMOUNT, SUM(" + LineCost() + ") AS COST " +
                    "FROM ONEX.TRANS AS T " +
                    "INNER JOIN ONEX.INVTRANS AS I ON I.TRANS = T.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID " +
                    "WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND IIF(@LOCATION > 0, IIF(T.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' " +
                    "GROUP BY T.ID;";

            return SQL;
        }

        /// <summary>
        /// Returns the text of ONEX.VOLUMEMARGIN, which rebuilds #INVENTORY and #GOODS after a
        /// session check, all in one serializable transaction; both tables must already exist in
        /// the session.
        /// </summary>
        public static string VolumeMargin()
        {
            // #INVENTORY is filled from every location, and only the final insert into #GOODS
            // applies @LOCATION, where 0 or less means all. Amounts for SUI, DNI, CNI, SUO, DNO
            // and CNO lines use NET when @NET is 'Y' and AMOUNT - DPOSTED otherwise, and count
            // only AMDPOSTED 'Y' lines; STI and STO use AMOUNT as it is. Quantities are summed in
            // line units and divided by the inventory conversion afterwards, which needs the
            // update that first copies GOODS, BATCH and CONVERSION in.
            string SQL;

            // The net figures combine document types: NETOA = SUOA + DNOA - CNOA and NETCOST =
            // SUOCOST + DNOCOST - CNOCOST, while NETIQ and NETIA add CNI and subtract DNI. @ALL
            // 'Y' sets PVALUE and SVALUE from the net figures, any other value sets them from SUO
            // alone, and MARGIN = SVALUE - PVALUE. With SUOA 500, DNOA 50, CNOA 30 and costs of
            // 400, 40 and 25, @ALL 'Y' gives 520 - 415 = 105, and otherwise 500 - 400 = 100.
            SQL = "CREATE PROCEDURE ONEX.VOLUMEMARGIN (@OPERATOR INT, @SESSION INT, @FROM DATETIME, @TO DATETIME, @LOCATION INT, @NET CHAR(1), @COST CHAR(1), @ALL CHAR(1)) AS " +
                    "SET NOCOUNT ON; SET XACT_ABORT ON; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
                    "BEGIN TRANSACTION; " +

                    "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                    "/* Prepare Generic #INVENTORY */ " +
                    "DELETE FROM #INVENTORY; " +
                    "INSERT INTO #INVENTORY " +
                    "(INVENTORY, SUIQ, SUIA, DNIQ, DNIA, CNIQ, CNIA, SUOQ, SUOA, DNOQ, DNOA, CNOQ, CNOA, STIQ, STIA, STOQ, STOA, SUOCOST, DNOCOST, CNOCOST) " +
                    "SELECT I.INVENTORY, " +
                    "SUM(IIF(D.DTYPE = 'SUI', I.QUANTITY, 0)), " +
                    "SUM(IIF(D.DTYPE = 'SUI', IIF(I.AMDPOSTED = 'Y', IIF(@NET = 'Y', I.NET, (I.AMOUNT - I.DPOSTED)), 0), 0)), " +
                    "SUM(IIF(D.DTYPE = 'DNI', I.QUANTITY, 0)), " +
                    "SUM(IIF(D.DTYPE = 'DNI', IIF(I.AMDPOSTED = 'Y', IIF(@NET = 'Y', I.NET, (I.AMOUNT - I.DPOSTED)), 0), 0)), " +
                    "SUM(IIF(D.DTYPE = 'CNI', I.QUANTITY, 0)), " +
                    "SUM(IIF(D.DTYPE = 'CNI', IIF(I.AMDPOSTED = 'Y', IIF(@NET = 'Y', I.NET, (I.AMOUNT - I.DPOSTED)), 0), 0)), " +
                    "SUM(IIF(D.DTYPE = 'SUO', I.QUANTITY, 0)), " +
                    "SUM(IIF(D.DTYPE = 'SUO', IIF(I.AMDPOSTED = 'Y', IIF(@NET = 'Y', I.NET, (I.AMOUNT - I.DPOSTED)), 0), 0)), " +
                    "SUM(IIF(D.DTYPE = 'DNO', I.QUANTITY, 0)), " +
                    "SUM(IIF(D.DTYPE = 'DNO', IIF(I.AMDPOSTED = 'Y', IIF(@NET = 'Y', I.NET, (I.AMOUNT - I.DPOSTED)), 0), 0)), " +
                    "SUM(IIF(D.DTYPE = 'CNO', I.QUANTITY, 0)), " +
                    "SUM(IIF(D.DTYPE = 'CNO', IIF(I.AMDPOSTED = 'Y', IIF(@NET = 'Y', I.NET, (I.AMOUNT - I.DPOSTED)), 0), 0)), " +
                    "SUM(IIF(D.DTYPE = 'STI', I.QUANTITY, 0)), " +
                    "SUM(IIF(D.DTYPE = 'STI', I.AMOUNT, 0)), " +
                    "SUM(IIF(D.DTYPE = 'STO', I.QUANTITY, 0)), " +
                    "SUM(IIF(D.DTYPE = 'STO', I.AMOUNT, 0)), " +
                    "SUM(IIF(D.DTYPE = 'SUO', " + LineCost() + ", 0)), " +
                    "SUM(IIF(D.DTYPE = 'DNO', " + LineCost() + ", 0)), " +
                    "SUM(IIF(D.DTYPE = 'CNO', " + LineCost() + ", 0)) " +
                    "FROM ONEX.INVTRANS AS I " +
                    "INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " +
                    "INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                    "INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID " +
                    "WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' GROUP BY I.INVENTORY; " +

                    "/* Get other columns */ " +
                    "UPDATE #INVENTORY SET " +
                    "GOODS = IV.GOODS, BATCH = IV.BATCH, LOCATION = IV.LOCATION, CONVERSION = IV.CONVERSION " +
                    "FROM #INVENTORY AS I INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID; " +

                    "/* Get rates */ " +
                    "UPDATE #INVENTORY SET " +
                    "SUIQ = I.SUIQ / IIF(I.CONVERSION > 0, I.CONVERSION, 1), " +
                    "DNIQ = I.DNIQ / IIF(I.CONVERSION > 0, I.CONVERSION, 1), " +
                    "CNIQ = I.CNIQ / IIF(I.CONVERSION > 0, I.CONVERSION, 1), " +
                    "SUOQ = I.SUOQ / IIF(I.CONVERSION > 0, I.CONVERSION, 1), " +
                    "DNOQ = I.DNOQ / IIF(I.CONVERSION > 0, I.CONVERSION, 1), " +
                    "CNOQ = I.CNOQ / IIF(I.CONVERSION > 0, I.CONVERSION, 1), " +
                    "STIQ = I.STIQ / IIF(I.CONVERSION > 0, I.CONVERSION, 1), " +
                    "STOQ = I.STOQ / IIF(I.CONVERSION > 0, I.CONVERSION, 1), " +
                    "PRATE = B.PRATE, " +
                    "COSTRATE = IIF(B.COSTRATE > 0, B.COSTRATE, B.PRATE), " +
                    "SRATE = B.SRATEA " +
                    "FROM #INVENTORY AS I " +
                    "INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID; " +

                    "/* Get Current Stock */ " +
                    "UPDATE #INVENTORY SET STOCK = ONEX.GETCURRENTSTOCK(GOODS, BATCH, LOCATION) FROM #INVENTORY; " +

                    "/* Get Net Values */ " +
                    "UPDATE #INVENTORY SET " +
                    "NETCOST = (I.SUOCOST + I.DNOCOST - I.CNOCOST), " +
                    "NETIQ = (I.SUIQ + I.CNIQ - I.DNIQ), " +
                    "NETIA = (I.SUIA + I.CNIA - I.DNIA), " +
                    "NETOQ = (I.SUOQ + I.DNOQ - I.CNOQ), " +
                    "NETOA = (I.SUOA + I.DNOA - I.CNOA) FROM #INVENTORY AS I; " +

                    "/* Get Margins */ " +
                    "UPDATE #INVENTORY SET PVALUE = IIF(@ALL = 'Y', NETCOST, SUOCOST), " +
                    "SVALUE = IIF(@ALL = 'Y', NETOA, SUOA) FROM #INVENTORY; " +
                    "UPDATE #INVENTORY SET MARGIN = SVALUE - PVALUE FROM #INVENTORY; " +

                    "/* Fill #GOODS */ " +
                    "DELETE FROM #GOODS; " +
                    "INSERT INTO #GOODS " +
                    "(GOODS, SUIQ, SUIA, DNIQ, DNIA, CNIQ, CNIA, SUOQ, SUOA, DNOQ, DNOA, CNOQ, CNOA, STIQ, STIA, STOQ, STOA, " +
                    "STOCK, NETIQ, NETIA, NETOQ, NETOA, PVALUE, SVALUE, MARGIN) " +
                    "SELECT GOODS, " +
                    "SUM(SUIQ), SUM(SUIA), SUM(DNIQ), SUM(DNIA), SUM(CNIQ), SUM(CNIA), " +
                    "SUM(SUOQ), SUM(SUOA), SUM(DNOQ), SUM(DNOA), SUM(CNOQ), SUM(CNOA), " +
                    "SUM(STIQ), SUM(STIA), SUM(STOQ), SUM(STOA), " +
                    "SUM(STOCK), " +
                    "SUM(NETIQ), SUM(NETIA), SUM(NETOQ), SUM(NETOA), " +
                    "SUM(PVALUE), SUM(SVALUE), SUM(MARGIN) FROM #INVENTORY WHERE IIF(@LOCATION > 0, IIF(LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' GROUP BY GOODS; " +

                    "COMMIT TRANSACTION; " +
                    "END TRY " +
                    "BEGIN CATCH " +
                    "IF @@TRANCOUNT > 0 " +
                    "BEGIN " +
                      "ROLLBACK TRANSACTION; " +
                    "END; " +
                    "THROW; " +
                    "END CATCH; RETURN;";

            return SQL;
        }

        /***********************************/
        /* STORED PROCEDURE - LOCATIONIE */
        /***********************************/
        public static string LocationIE()
        {
            // A @GROUPING other than 'B' or 'A' leaves REPORT at its default of '', so the final
            // delete removes no rows.
            string SQL;
            // Builds ONEX.LOCATIONIE, which refills #ACCOUNTS with DEBIT - CREDIT per location and
            // account for TYPE 'R' transactions in the date range with DOCUMENT up to 9. @GROUPING
            // 'B' takes each account's ACCOUNTGROUP and any other value takes ACCOUNTSGROUP. An
            // account left with a null or 0 group, including one not found in ONEX.ACCOUNT, aborts
            // the run with error 99999. REPORT and REPORTSIDE are then read from ACCOUNTGROUP for
            // 'B' or from ACCOUNTSGROUP for 'A', and rows whose REPORT is 'B' are removed.
            SQL = "CREATE PROCEDURE ONEX.LOCATIONIE (@OPERATOR INT, @SESSION INT, @FROM DATETIME, @TO DATETIME, @GROUPING CHAR(1)) AS " +

                         "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                         "DECLARE @ENO INT = 99999; " +
                         "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                         "BEGIN TRY " +
                         "BEGIN TRANSACTION; " +

                         "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                         "/* Prepare Generic #INVENTORY */ " +
                         "DELETE FROM #ACCOUNTS; " +
                         "INSERT INTO #ACCOUNTS " +
                         "(LOCATION, ACCOUNT, AMOUNT) " +
                         "SELECT T.LOCATION, F.ACCOUNT, SUM(F.DEBIT - F.CREDIT) " +
                         "FROM ONEX.FINTRANS AS F " +
                         "INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID " +
                         "WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT <= 9 GROUP BY T.LOCATION, F.ACCOUNT; " +
                         "UPDATE #ACCOUNTS SET NAME = A.NAME, FINGROUP = IIF(@GROUPING = 'B', A.ACCOUNTGROUP, A.ACCOUNTSGROUP) FROM #ACCOUNTS AS AA INNER JOIN " +
                       "ONEX.ACCOUNT AS A ON AA.ACCOUNT = A.ID; " +
                       "IF EXISTS (SELECT ACCOUNT FROM #ACCOUNTS WHERE FINGROUP IS NULL OR FINGROUP = 0) " +
                       "BEGIN " +
                       "THROW @ENO, 'Some Accounts do not belong to any Account Group !', 51; " +
                       "END; " +
                       "IF @GROUPING = 'B' " +
                       "BEGIN " +
                         "UPDATE #ACCOUNTS SET REPORT = G.REPORT, REPORTSIDE = G.REPORTSIDE FROM #ACCOUNTS AS A INNER JOIN ONEX.ACCOUNTGROUP AS G ON A.FINGROUP = G.ID; " +
                       "END; " +
                       "IF @GROUPING = 'A' " +
                       "BEGIN " +
                        "UPDATE #ACCOUNTS SET REPORT = G.REPORT, REPORTSIDE = G.REPORTSIDE FROM #ACCOUNTS AS A INNER JOIN ONEX.ACCOUNTSGROUP AS G ON A.FINGROUP = G.ID; " +
                       "END; " +
                       "DELETE FROM #ACCOUNTS WHERE REPORT = 'B'; " +
                    "COMMIT TRANSACTION; " +
                    "END TRY " +
                    "BEGIN CATCH " +
                    "IF @@TRANCOUNT > 0 " +
                    "BEGIN " +
                      "ROLLBACK TRANSACTION; " +
                    "END; " +
                    "THROW; " +
                    "END CATCH; RETURN;";

            return SQL;
        }

        public static string LocationIETable()
        {
            string SQL;

            // #ACCOUNTS is the result table that LOCATIONIE clears and refills. FINGROUP defaults
            // to 0, which is what lets the procedure detect accounts whose group could not be set.
            SQL = "CREATE TABLE #ACCOUNTS (LOCATION INT DEFAULT 0, ACCOUNT INT DEFAULT 0, FINGROUP INT DEFAULT 0, REPORT CHAR(1) DEFAULT '', REPORTSIDE CHAR(1) DEFAULT '', NAME VARCHAR(50) DEFAULT '', AMOUNT DECIMAL(18,4) DEFAULT 0)";
            return SQL;
        }

        /***********************************/
        /* STORED PROCEDURE - LOCATIONGM */
        /***********************************/
        public static string LocationGMTable()
        {
            string SQL;

            // This #GOODS shape, keyed by LOCATION and GOODS, serves LOCATIONGM. Its INVENTORY
            // column keeps its default, because the procedure never updates it.
            SQL = "CREATE TABLE #GOODS (LOCATION INT DEFAULT 0, GOODS INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', UNIT VARCHAR(20) DEFAULT '', TYPE CHAR(1) DEFAULT 'G', " +
                    "TRADING CHAR(1) DEFAULT 'Y', INVENTORY CHAR(1) DEFAULT 'Y', GOODSGROUP INT DEFAULT 0, GOODSCOMPANY INT DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0, " +
                    "AMOUNT DECIMAL(18,4) DEFAULT 0)";

            return SQL;
        }

        public static string LocationGM()
        {
            string SQL;

            // Each line's quantity is divided by its inventory conversion before summing, so 24
            // and 6 units with conversion 12 give 2.5. @NET 'Y' takes NET from every line;
            // otherwise AMOUNT - DPOSTED counts only for AMDPOSTED 'Y' lines. Name, type, groups
            // and unit are copied from GOODS and UNIT, and goods with TRADING 'N' are then
            // dropped. A goods row that misses either join keeps TRADING 'Y' and stays.
            SQL = "CREATE PROCEDURE ONEX.LOCATIONGM (@OPERATOR INT, @SESSION INT, @FROM DATETIME, @TO DATETIME, @DOCUMENT INT, @NET CHAR(1)) AS " +

                    "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                    "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                    "BEGIN TRY " +
                    "BEGIN TRANSACTION; " +

                    "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                    "DELETE FROM #GOODS; " +
                    "INSERT INTO #GOODS " +
                    "(LOCATION, GOODS, QUANTITY, AMOUNT) " +
                    "SELECT T.LOCATION, I.GOODS, " +
                    "SUM(I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)), " +
                    "SUM(IIF(@NET = 'Y', I.NET, IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0))) " +
                    "FROM ONEX.INVTRANS AS I " +
                    "INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " +
                    "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                    "WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = @DOCUMENT GROUP BY T.LOCATION, I.GOODS; " +

                    "UPDATE #GOODS SET NAME = G.NAME, TYPE = G.TYPE, TRADING = G.TRADING, GOODSGROUP = G.GOODSGROUP, GOODSCOMPANY = G.GOODSCOMPANY, " +
                    "UNIT = U.UNIT FROM #GOODS AS GG " +
                    "INNER JOIN ONEX.GOODS AS G ON GG.GOODS = G.ID " +
                    "INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID; " +

                    "DELETE FROM #GOODS WHERE TRADING = 'N'; " +

                    "COMMIT TRANSACTION; " +
                    "END TRY " +
                    "BEGIN CATCH " +
                    "IF @@TRANCOUNT > 0 " +
                    "BEGIN " +
                      "ROLLBACK TRANSACTION; " +
                    "END; " +
                    "THROW; " +
                    "END CATCH; RETURN;";

            return SQL;
        }

        ///   ///////////////////////////////////////////////////////
        /*  STORED PROCEDURE - PROJECTREPORT */
        ///   //////////////////////////////////////////////////////
        public static string ProjectReport()
        {
            // The caller has to create #PROJECTTRANS, #PROJECT and a #GOODS with ID, NAME, DEBIT
            // and CREDIT columns in the session beforehand; the two #GOODS scripts above have
            // other columns.
            string SQL;
            // Builds ONEX.PROJECTREPORT. It first collects the project's TYPE 'R' transactions in
            // the date range with DOCUMENT up to 12 into #PROJECTTRANS. It then sums financial
            // lines with DOCUMENT up to 9, per account flagged PROJECT 'Y', into #PROJECT, and
            // inventory lines of transactions with DOCUMENT 10 or more, per goods, into #GOODS.
            // Document 11 amounts go to DEBIT and document 10 amounts to CREDIT; goods seen only
            // on document 12 still get a row with 0 on both sides. It deletes nothing first, so
            // repeated calls in one session add to the rows already present.
            SQL = "CREATE PROCEDURE ONEX.PROJECTREPORT (@OPERATOR INT, @SESSION INT, @PROJECT INT, @FROM DATETIME, @TO DATETIME) AS " +

                    "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                    "DECLARE @ENO INT = 99999; " +
                    "DECLARE @ERROR VARCHAR(200); " +
                    "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +

                    "BEGIN TRY " +
                    "BEGIN TRANSACTION; " +

                    "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                    "INSERT INTO #PROJECTTRANS (TRANS, DOCUMENT) " +
                    "SELECT ID, DOCUMENT FROM ONEX.TRANS WHERE DATE >= @FROM AND DATE <= @TO AND TYPE = 'R' AND DOCUMENT <= 12 AND PROJECT = @PROJECT; " +

                    "INSERT INTO #PROJECT (ID, NAME, DEBIT, CREDIT) " +
                    "SELECT F.ACCOUNT AS [ID], ONEX.GETACCOUNT(F.ACCOUNT) AS [NAME], " +
                    "SUM(F.DEBIT) AS [DEBIT], SUM(F.CREDIT) AS [CREDIT] " +
                    "FROM ONEX.FINTRANS AS F INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID WHERE F.TRANS IN (SELECT TRANS FROM #PROJECTTRANS) AND " +
                    "F.DOCUMENT <= 9 AND A.PROJECT = 'Y' GROUP BY F.ACCOUNT; " +

                    "INSERT INTO #GOODS (ID, NAME, DEBIT, CREDIT) " +
                    "SELECT I.GOODS AS [ID], ONEX.GETGOODSNAME(I.GOODS) AS [NAME], " +
                    "SUM(IIF(P.DOCUMENT = 11, AMOUNT, 0)) AS [DEBIT], SUM(IIF(P.DOCUMENT = 10, AMOUNT, 0)) AS [CREDIT] " +
                    "FROM ONEX.INVTRANS AS I INNER JOIN #PROJECTTRANS AS P ON I.TRANS = P.TRANS WHERE P.DOCUMENT >= 10 GROUP BY I.GOODS; " +

                    "COMMIT TRANSACTION; " +
                    "END TRY " +
                    "BEGIN CATCH " +
                    "IF @@TRANCOUNT > 0 " +
                    "BEGIN " +
                      "ROLLBACK TRANSACTION; " +
                    "END; " +
                    "THROW; " +
                    "END CATCH; RETURN;";

            return SQL;
        }

    }
}
