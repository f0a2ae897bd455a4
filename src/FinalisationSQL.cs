/*
 * Installs and removes a set of SQL Server stored procedures for year-end finalisation of the
 * accounts. Each procedure's source is a C# string that is run alone on a caller-supplied
 * SqlCommand, since CREATE PROCEDURE must be the only statement in its batch. FINALISATION,
 * BUILDACCOUNTBALANCES, ACCOUNTSNET and RECPAY fill session temporary tables that the caller
 * creates beforehand; AccountTable, AdjustmentsTable and AccountGroup return the CREATE TABLE text
 * whose column order matches FINALISATION's positional INSERTs. DELETEFINYEAR carries the earliest
 * year's balances forward through the CARRY procedures, then deletes that year's rows.
 */
using Microsoft.Data.SqlClient;

namespace Dorleno
{

    /// <summary>
    /// Holds no state: every member either returns SQL text or runs that text on the command it is
    /// given, so connection, transaction and timeout belong to the caller.
    /// </summary>
    public static class FinalisationSQL
    {

        /// <summary>
        /// Creates all eleven procedures, one ExecuteNonQueryAsync per CREATE, reusing the same
        /// command by replacing CommandText each time. Any failing statement throws out of the
        /// awaited call, so procedures created before it stay in place and true is returned only
        /// when every CREATE has run.
        /// </summary>
        public static async Task<bool> CreateFinalisationSQLAsync(SqlCommand Command)
        {
            Command.CommandText = CarryPriorPeriod();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GroupBalance();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = Finalisation();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CarrySubLedger();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CarryBills();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CarryInventory();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CarryAccounts();
            await Command.ExecuteNonQueryAsync();

            // DELETEFINYEAR is created after the five procedures it executes (CARRYSUBLEDGER,
            // CARRYPRIORPERIOD, CARRYBILLS, CARRYINVENTORY, CARRYACCOUNTS).
            Command.CommandText = DeleteFinYear();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = BuildAccountBalances();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AccountsNet();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = RecPay();
            await Command.ExecuteNonQueryAsync();

            // Reached only when no statement threw; failures surface as exceptions, never as
            // false.
            return true;
        }

        /// <summary>
        /// Mirrors CreateFinalisationSQLAsync for the same eleven procedure names, running whatever
        /// statement CommonSQL.RemoveProcedureSQL builds for each name. The order differs from
        /// creation order; as with creation, an exception stops the sequence partway.
        /// </summary>
        public static async Task<bool> RemoveFinalisationSQLAsync(SqlCommand Command)
        {
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.FINALISATION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GROUPBALANCE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEFINYEAR");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.CARRYINVENTORY");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.CARRYACCOUNTS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.CARRYBILLS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.CARRYSUBLEDGER");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.BUILDACCOUNTBALANCES");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ACCOUNTSNET");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.CARRYPRIORPERIOD");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.RECPAY");
            await Command.ExecuteNonQueryAsync();

            // As with creation, the result is always true when the method returns normally.
            return true;
        }

        /// <summary>
        /// Defines the session table FINALISATION fills with one row per account. FINALISATION
        /// inserts into it without a column list, so these twelve columns must stay in this order:
        /// SNO, ACCOUNT, NAME, CODE, TYPE, FINGROUP, REPORT, then the five amounts. The caller must
        /// create it on the same connection before executing FINALISATION, because the procedure
        /// only deletes from it and never creates it.
        /// </summary>
        public static string AccountTable()
        {
            return 
            @"CREATE TABLE #ACCOUNTS (SNO INT DEFAULT 0, ACCOUNT INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', CODE VARCHAR(20) DEFAULT '', TYPE CHAR(1) DEFAULT 'O', FINGROUP INT DEFAULT 0, 
            REPORT CHAR(1) DEFAULT '', OPENING DECIMAL(18,4) DEFAULT 0, DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0, CLOSING DECIMAL(18,4) DEFAULT 0, ADJUSTED DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Column layout for #ADJUSTMENTS, which FINALISATION fills by positional INSERT (account,
        /// blank name, summed debit, summed credit) and then names by joining ONEX.ACCOUNT.
        /// </summary>
        public static string AdjustmentsTable()
        {
            return "CREATE TABLE #ADJUSTMENTS (ACCOUNT INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Layout for #GROUPS, filled by FINALISATION with fifteen positional values and then
        /// updated by GROUPBALANCE. ACCOUNTS counts the non-zero accounts rolled into a group and
        /// its descendants; FINALISATION deletes groups whose count stays 0.
        /// </summary>
        public static string AccountGroup()
        {
            return 
            @"CREATE TABLE #GROUPS (FINGROUP INT DEFAULT 0, ACCOUNTS INT DEFAULT 0, EXPAND INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', PARENT INT DEFAULT 0, LISTORDER INT DEFAULT 0, 
            TOPMOST CHAR(1) DEFAULT 'N', BUILTIN CHAR(1) DEFAULT 'N', TRADING CHAR(1) DEFAULT 'N', PANDL CHAR(1) DEFAULT 'N', REPORT CHAR(1) DEFAULT '', REPORTSIDE CHAR(1) DEFAULT '', 
            OPENING DECIMAL(18,4) DEFAULT 0, CLOSING DECIMAL(18,4) DEFAULT 0, ADJUSTED DECIMAL(18,4) DEFAULT 0)";
        }

        public static string Finalisation()
        {
            // Balances are built per account: AOBAL rows give the base, AYBAL rows of earlier
            // years are added, and ADBAL rows from year start to @DATE give the period. Example:
            // AOBAL debit 500 credit 200, earlier AYBAL debit 1000 credit 1200, so opening is 1500
            // − 1400 = 100; period debit 50 credit 20 gives closing 130. When the account's group
            // REPORT is 'P' and earlier years exist, the 100 moves into the profit-and-loss totals
            // and opening becomes 0, so closing is 30. SUM yields NULL on no rows, hence every
            // COALESCE. If @DATE falls in no year, @FINYEAR and @STARTDATE stay NULL and the
            // earlier-year and period filters match nothing.
            return
            @"CREATE PROCEDURE ONEX.FINALISATION (@OPERATOR INT, @SESSION INT, @DATE DATETIME, @GROUP CHAR(1), @OSTOCK DECIMAL(18,4), @CSTOCK DECIMAL(18,4), 
            @DOSTOCK DECIMAL(18,4), @DCSTOCK DECIMAL(18,4)) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @FINYEAR INT;
            DECLARE @STARTDATE DATETIME;
            DECLARE @FIRSTYEAR CHAR(1) = 'Y';
            DECLARE @ACOUNT INT;
            DECLARE @NAME VARCHAR(50);
            DECLARE @FINGROUP INT;
            DECLARE @ACOUNTER INT;
            DECLARE @ACCOUNT INT;
            DECLARE @TYPE CHAR(1);
            DECLARE @REPORT CHAR(1);
            DECLARE @DEBIT DECIMAL(18,4) = 0;
            DECLARE @CREDIT DECIMAL(18,4) = 0;
            DECLARE @DTEMP DECIMAL(18,4) = 0;
            DECLARE @CTEMP DECIMAL(18,4) = 0;
            DECLARE @OPENING DECIMAL(18,4) = 0;
            DECLARE @CLOSING DECIMAL(18,4) = 0;
            DECLARE @ADJUSTED DECIMAL(18,4) = 0;
            DECLARE @PANDL INT = 0;
            DECLARE @STOCK INT = 0;
            DECLARE @PANDLOPEN DECIMAL(18,4);
            DECLARE @PANDLCLOSE DECIMAL(18,4);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            SET @PANDLOPEN = @DOSTOCK;
            SET @PANDLCLOSE = @DCSTOCK;

            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY

            BEGIN TRANSACTION;
            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
            SELECT @FINYEAR = ID, @STARTDATE = STARTDATE FROM ONEX.FINYEAR AS F WHERE @DATE >= F.STARTDATE AND @DATE <= F.ENDDATE;
            IF EXISTS (SELECT ID FROM ONEX.FINYEAR WHERE ID < @FINYEAR)
            BEGIN
                SET @FIRSTYEAR = 'N';
            END;

            /* Get All Rows from ACCOUNT */
            DELETE FROM #ACCOUNTS;
            IF @GROUP = 'B'
            BEGIN
                INSERT INTO #GROUPS SELECT ID, 0, 0, NAME, PARENT, LISTORDER, TOPMOST, BUILTIN, TRADING, PANDL, REPORT, REPORTSIDE, 0, 0, 0 FROM ONEX.ACCOUNTGROUP;
                INSERT INTO #ACCOUNTS SELECT ROW_NUMBER() OVER(ORDER BY A.ID), A.ID, A.NAME, A.CODE, A.TYPE, A.ACCOUNTGROUP, G.REPORT, 0, 0, 0, 0, 0
                FROM ONEX.ACCOUNT AS A LEFT OUTER JOIN ONEX.ACCOUNTGROUP AS G ON A.ACCOUNTGROUP = G.ID;
            END;
            ELSE
            BEGIN
                INSERT INTO #GROUPS SELECT ID, 0, 0, NAME, PARENT, LISTORDER, TOPMOST, BUILTIN, 'N', PANDL, REPORT, REPORTSIDE, 0, 0, 0 FROM ONEX.ACCOUNTSGROUP;
                INSERT INTO #ACCOUNTS SELECT ROW_NUMBER() OVER(ORDER BY A.ID), A.ID, A.NAME, A.CODE, A.TYPE, A.ACCOUNTSGROUP, G.REPORT, 0, 0, 0, 0, 0
                FROM ONEX.ACCOUNT AS A LEFT OUTER JOIN ONEX.ACCOUNTSGROUP AS G ON A.ACCOUNTSGROUP = G.ID;
            END;
            SELECT @ACOUNT = COUNT(*) FROM #ACCOUNTS;
            SET @ACOUNTER = 0;
            WHILE @ACOUNTER < @ACOUNT
            BEGIN
                SET @ACOUNTER = @ACOUNTER + 1;
                SET @DTEMP = 0;
                SET @CTEMP = 0;
                SET @DEBIT = 0;
                SET @CREDIT = 0;
                SELECT @ACCOUNT = ACCOUNT, @NAME = NAME, @TYPE = TYPE, @FINGROUP = FINGROUP, @REPORT = REPORT FROM #ACCOUNTS WHERE SNO = @ACOUNTER;
                IF @REPORT IS NULL
                BEGIN
                    SET @ERROR = @NAME + '" + "\n" + @"does not belong to any Account Group !';
                    THROW @ENO, @ERROR, 51;
                END;

                /* First Year Opening Balance */
                SELECT @DTEMP = SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE 0 END), @CTEMP = SUM(CASE WHEN SIDE = 'C' THEN AMOUNT ELSE 0 END) FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT;
                SET @DEBIT = COALESCE(@DTEMP, 0);
                SET @CREDIT = COALESCE(@CTEMP, 0);

                /* Previous Finance Years */
                SET @DTEMP = 0;
                SET @CTEMP = 0;
                SELECT @DTEMP = SUM(DEBIT), @CTEMP = SUM(CREDIT) FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT AND FINYEAR < @FINYEAR;
                SET @DTEMP = COALESCE(@DTEMP, 0);
                SET @CTEMP = COALESCE(@CTEMP, 0);
                SET @DEBIT = @DEBIT + @DTEMP;
                SET @CREDIT = @CREDIT + @CTEMP;
                SET @OPENING = @DEBIT - @CREDIT;

                /* Profit and Losss Account : Opening Balance and Adjustments in Last FYs */
                IF @TYPE = 'A'
                BEGIN
                    SET @PANDL = @ACCOUNT;
                    SET @PANDLOPEN = @PANDLOPEN + @OPENING;
                    SET @PANDLCLOSE = @PANDLCLOSE + @OPENING;
                END;

                /* Stock [ Opening Account ] */
                IF @TYPE = 'I'
                BEGIN
                    SET @STOCK = @ACCOUNT;
                END;

                /* Income or Expenditure : Previous Periods */
                IF @REPORT = 'P' AND @FIRSTYEAR = 'N'
                BEGIN
                    SET @PANDLOPEN = @PANDLOPEN + @OPENING;
                    SET @PANDLCLOSE = @PANDLCLOSE + @OPENING;
                    SET @OPENING = 0;
                END;

                /* Current Period */
                SELECT @DEBIT = SUM(DEBIT), @CREDIT = SUM(CREDIT) FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE >= @STARTDATE AND DATE <= @DATE;
                SET @DEBIT = COALESCE(@DEBIT, 0);
                SET @CREDIT = COALESCE(@CREDIT, 0);

                /* Profit and Losss Account : Adjustments Current Period */
                IF @TYPE = 'A'
                BEGIN
                    SET @PANDLCLOSE = @PANDLCLOSE + @DEBIT - @CREDIT;
                END;
                SET @CLOSING = @OPENING + @DEBIT - @CREDIT;

                /* Income or Expenditure */
                IF @REPORT = 'P'
                BEGIN
                    SET @PANDLCLOSE = @PANDLCLOSE + @CLOSING;
                END;
                UPDATE #ACCOUNTS SET OPENING = @OPENING, DEBIT = @DEBIT, CREDIT = @CREDIT, CLOSING = @CLOSING, ADJUSTED = @CLOSING WHERE SNO = @ACOUNTER;
            END;

            /* Special Accounts : Profit and Loss Account and Stock [ Opening Account ] */
            UPDATE #ACCOUNTS SET OPENING = @OSTOCK, CLOSING = @CSTOCK WHERE ACCOUNT = @STOCK;
            UPDATE #ACCOUNTS SET OPENING = @PANDLOPEN, CLOSING = @PANDLCLOSE WHERE ACCOUNT = @PANDL;

            /* Adjustments */
            DELETE FROM #ADJUSTMENTS;
            INSERT INTO #ADJUSTMENTS SELECT F.ACCOUNT, '', SUM(F.DEBIT), SUM(F.CREDIT) FROM ONEX.FINTRANS AS F INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID
            WHERE T.APPROPRIATION = 'Y' AND T.DATE >= @STARTDATE AND T.DATE <= @DATE AND T.TYPE = 'R' AND F.ACCOUNT != @PANDL GROUP BY F.ACCOUNT;
            UPDATE #ADJUSTMENTS SET NAME = A.NAME FROM #ADJUSTMENTS AS D INNER JOIN ONEX.ACCOUNT AS A ON D.ACCOUNT = A.ID;
            UPDATE #ACCOUNTS SET ADJUSTED = ADJUSTED - D.DEBIT + D.CREDIT FROM #ACCOUNTS AS A INNER JOIN #ADJUSTMENTS AS D ON A.ACCOUNT = D.ACCOUNT;

            /* Account Group Total */
            SET @ACOUNTER = 0;
            WHILE @ACOUNTER < @ACOUNT
            BEGIN
                SET @ACOUNTER = @ACOUNTER + 1;
                SELECT @FINGROUP = FINGROUP, @TYPE = TYPE, @OPENING = OPENING, @CLOSING = CLOSING, @ADJUSTED = ADJUSTED FROM #ACCOUNTS WHERE SNO = @ACOUNTER;
                IF @TYPE = 'A' OR @TYPE = 'I'
                BEGIN
                    SET @ADJUSTED = @OPENING;
                    UPDATE #ACCOUNTS SET ADJUSTED = @ADJUSTED WHERE SNO = @ACOUNTER;
                END;
                IF @OPENING != 0 OR @CLOSING != 0 OR @ADJUSTED != 0
                BEGIN
                    EXEC ONEX.GROUPBALANCE @FINGROUP, @OPENING, @CLOSING, @ADJUSTED;
                END;
            END;
            DELETE FROM #GROUPS WHERE ACCOUNTS = 0;
            COMMIT TRANSACTION;
            END TRY
            BEGIN CATCH
                IF @@TRANCOUNT > 0
                BEGIN
                    ROLLBACK TRANSACTION;
                END;
                THROW;
            END CATCH;
            RETURN;";
        }

        /// <summary>
        /// GROUPBALANCE adds one account's three amounts to a group and, by recursion, to every
        /// ancestor. It reads and writes the caller's #GROUPS, so it works only when that table
        /// exists in the session.
        /// </summary>
        public static string GroupBalance()
        {
            // Walks up the PARENT chain one EXEC per level, also counting the account in each
            // group's ACCOUNTS. It stops when PARENT is 0, or when the group is missing from
            // #GROUPS, leaving @PARENT NULL so the update changes no row and the test fails. Each
            // level adds one nesting level, and SQL Server caps nesting at 32. Example: an account
            // with closing 30 in group 5 whose parent is 2 and whose grandparent has PARENT 0 adds
            // 30 to groups 5, 2 and the top group.
            return
            @"CREATE PROCEDURE ONEX.GROUPBALANCE (@FINGROUP INT, @OPENING AS DECIMAL(18,4), @CLOSING AS DECIMAL(18,4), @ADJUSTED AS DECIMAL(18,4)) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @PARENT INT;
            SELECT @PARENT = PARENT FROM #GROUPS WHERE FINGROUP = @FINGROUP;
            UPDATE #GROUPS SET OPENING = OPENING + @OPENING, CLOSING = CLOSING + @CLOSING, ADJUSTED = ADJUSTED + @ADJUSTED, ACCOUNTS = ACCOUNTS + 1 
            WHERE FINGROUP = @FINGROUP;
            IF @PARENT > 0
            BEGIN
                EXEC ONEX.GROUPBALANCE @PARENT, @OPENING, @CLOSING, @ADJUSTED;
            END;
            RETURN;";
        }

        /// <summary>
        /// DELETEFINYEAR removes the earliest financial year after carrying its closing balances
        /// into opening balances. Everything runs in one serializable transaction, so a failure in
        /// any step rolls back all carries and deletes together.
        /// </summary>
        public static string DeleteFinYear()
        {
            // Four checks run before any change. The year must exist (@@ROWCOUNT after the
            // SELECT), be unlocked, have no lower ID, and not be the only year. The carries must
            // precede the deletes because they read this year's AYBAL, STOCK, BILL and TRANS rows.
            // CARRYINVENTORY must precede CARRYACCOUNTS, whose profit-and-loss figure starts from
            // the stock values CARRYINVENTORY returns in @OVALUE and @CVALUE. Child rows of TRANS
            // are then removed by orphan checks once the year's TRANS rows are gone. Operators
            // pointing at the year are reset to 0. MESSAGE, LOG and non-API SESSION rows are cut
            // at the year end's date-sort key.
            return
            @"CREATE PROCEDURE ONEX.DELETEFINYEAR (@OPERATOR INT, @SESSION INT, @FINYEAR INT, @GROUP CHAR(1), @METHOD CHAR(1), @PERIOD VARCHAR(100), @DECIMALS INT) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @STARTDATE DATETIME;
            DECLARE @ENDDATE DATETIME;
            DECLARE @LOCKED CHAR(1);
            DECLARE @DATESORT VARCHAR(10);
            DECLARE @COUNT INT;
            DECLARE @OVALUE DECIMAL(18,4) = 0;
            DECLARE @CVALUE DECIMAL(18,4) = 0;
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            DECLARE @MESSAGE VARCHAR(200);

            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY

            BEGIN TRANSACTION;
            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;

            /* Validate Financial Year */
            SELECT @STARTDATE = STARTDATE, @ENDDATE = ENDDATE, @LOCKED = LOCKED FROM ONEX.FINYEAR WHERE ID = @FINYEAR;
            IF @@ROWCOUNT = 0
            BEGIN
                SET @ERROR = 'Selected Financial Year does not exist !';
                THROW @ENO, @ERROR, 51;
            END;
            IF @LOCKED != 'N'
            BEGIN
                SET @ERROR = 'Selected Financial Year is locked !';
                THROW @ENO, @ERROR, 51;
            END;
            IF EXISTS (SELECT ID FROM ONEX.FINYEAR WHERE ID < @FINYEAR)
            BEGIN
                SET @ERROR = 'Only the first Financial Year" + "\n" + @"is allowed to be deleted !';
                THROW @ENO, @ERROR, 51;
            END;
            SELECT @COUNT = COUNT(*) FROM ONEX.FINYEAR;
            IF @COUNT < 2
            BEGIN
                SET @ERROR = 'There is only one Financial Year." + "\n" + @"It can not be deleted now !';
                THROW @ENO, @ERROR, 51;
            END;

            /* Update Subaccount */
            EXEC ONEX.CARRYSUBLEDGER @FINYEAR;
            /* Carry Account Prior Period Balance */
            EXEC ONEX.CARRYPRIORPERIOD @FINYEAR;
            /* Update Prior Period : Bills */
            EXEC ONEX.CARRYBILLS @FINYEAR;
            /* Update Opening Balance : Goods */
            EXEC ONEX.CARRYINVENTORY @FINYEAR, @METHOD, @DECIMALS, @OVALUE OUTPUT, @CVALUE OUTPUT;
            /* Update Opening Balance : Accounts */
            EXEC ONEX.CARRYACCOUNTS @FINYEAR, @GROUP, @OVALUE, @CVALUE;

            /* Delete Rows */
            /* Delete Account Rows */
            DELETE FROM ONEX.ADBAL WHERE DATE <= @ENDDATE;
            DELETE FROM ONEX.AYBAL WHERE FINYEAR = @FINYEAR;
            /* Delete Goods Rows */
            DELETE FROM ONEX.GDBAL WHERE DATE <= @ENDDATE;
            DELETE FROM ONEX.GPBAL WHERE DATE <= @ENDDATE;
            DELETE FROM ONEX.PRICEUPDATE WHERE DATE <= @ENDDATE;
            DELETE FROM ONEX.STOCK WHERE FINYEAR = @FINYEAR;
            /* Delete Transaction Rows */
            DELETE FROM ONEX.TRANS WHERE FINYEAR = @FINYEAR;
            DELETE FROM ONEX.TRANSINFO WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.TRANSCOMM WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.FINTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.INVTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.ITEMTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.NOTETRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.CHARGETRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.GSTTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.ADVANCE WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.TAXTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            DELETE FROM ONEX.CARDSCHEME WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS);
            /* Update or Delete Other Rows */
            DELETE FROM ONEX.FINYEAR WHERE ID = @FINYEAR;
            DELETE FROM ONEX.YEARSERIES WHERE FINYEAR = @FINYEAR;
            UPDATE ONEX.OPERATOR SET FINYEAR = 0 WHERE FINYEAR = @FINYEAR;
            /* Delete Session and Log Rows */
            SELECT @DATESORT = ONEX.GETDATESORT(@ENDDATE);
            DELETE FROM ONEX.MESSAGE WHERE DATESORT <= @DATESORT;
            DELETE FROM ONEX.SESSION WHERE DATESORT <= @DATESORT AND APIUSER = 'N';
            DELETE FROM ONEX.LOG WHERE DATESORT <= @DATESORT;
            /* Delete Damaged Transaction Rows */
            DELETE FROM ONEX.DAMHEAD WHERE FINYEAR = @FINYEAR;
            DELETE FROM ONEX.DAMDETAIL WHERE FINYEAR = @FINYEAR;
            SET @MESSAGE = 'Deleted Financial Year : ' + @PERIOD;
            EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE;
            COMMIT TRANSACTION;
            END TRY
            BEGIN CATCH
                IF @@TRANCOUNT > 0
                BEGIN
                    ROLLBACK TRANSACTION;
                END;
                THROW;
            END CATCH;
            RETURN;";
        }

        /// <summary>
        /// CARRYSUBLEDGER stores each ONEX.PEOPLE row's balance at the year's end date as an
        /// unsigned amount and a side.
        /// </summary>
        public static string CarrySubLedger()
        {
            // The three updates must run in this order: the side is derived from the signed amount
            // before ABS removes the sign. Example: a balance of −250 becomes SIDE 'C', AMOUNT
            // 250; a zero balance becomes SIDE 'D', AMOUNT 0.
            return
            @"CREATE PROCEDURE ONEX.CARRYSUBLEDGER (@FINYEAR INT) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @DATE DATETIME;
            SELECT @DATE = ENDDATE FROM ONEX.FINYEAR WHERE ID = @FINYEAR;
            UPDATE ONEX.PEOPLE SET AMOUNT = ONEX.PEOPLEBALANCE(ID, @DATE);
            UPDATE ONEX.PEOPLE SET SIDE = CASE WHEN AMOUNT < 0 THEN 'C' ELSE 'D' END;
            UPDATE ONEX.PEOPLE SET AMOUNT = ABS(AMOUNT);
            RETURN;";
        }

        /// <summary>
        /// CARRYINVENTORY rolls stock quantities and values forward item by item and returns the
        /// old and new stock totals for CARRYACCOUNTS to use.
        /// </summary>
        public static string CarryInventory()
        {
            // The 'ClosingStock' setting and a type 'I' account are required, or it throws. In
            // mode 'M' the closing value is the year's ONEX.STOCK value, written as a debit AOBAL
            // row dated the day after year end, and only quantities are computed per item. In
            // other modes the totals restart at 0 and sum @TOVALUE and @TCVALUE over items whose
            // goods have INVENTORY 'Y'. A CONVERSION of 0 is treated as 1 to avoid dividing by
            // zero. In the rate branch, quantity 24 at rate 10 with conversion 12 gives 24 × 10 /
            // 12 = 20. STOCK becomes the carried quantity plus signed type 'T' GDBAL movements
            // dated after year end: 24 plus D 5 minus C 3 gives 26.
            return
            @"CREATE PROCEDURE ONEX.CARRYINVENTORY (@FINYEAR INT, @METHOD CHAR(1), @DECIMALS INT, @OVALUE DECIMAL(18,4) OUTPUT, @CVALUE DECIMAL(18,4) OUTPUT) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @FROM DATETIME;
            DECLARE @TO DATETIME;
            DECLARE @DATE DATETIME;
            DECLARE @MODE CHAR(1);
            DECLARE @STOCK INT;
            DECLARE @COUNT INT;
            DECLARE @COUNTER INT;
            DECLARE @INVENTORY INT;
            DECLARE @TOSTOCK DECIMAL(18,4);
            DECLARE @TOVALUE DECIMAL(18,4);
            DECLARE @TCSTOCK DECIMAL(18,4);
            DECLARE @TCVALUE DECIMAL(18,4);
            DECLARE @TRACKED CHAR(1);
            DECLARE @CONVERSION DECIMAL(18,4);
            DECLARE @RATE DECIMAL(18,4);
            DECLARE @NEGATIVE CHAR(1);
            DECLARE @ZERORATE CHAR(1);
            DECLARE @CSTOCK DECIMAL(18,4) = 0;
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            SET @OVALUE = 0;
            SET @CVALUE = 0;

            /* Get Dates */
            SELECT @FROM = STARTDATE, @TO = ENDDATE FROM ONEX.FINYEAR WHERE ID = @FINYEAR;
            SET @DATE = DATEADD(DAY, 1, @TO);

            /* Get Valuation Mode */
            SELECT @MODE = CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'ClosingStock';
            IF @@ROWCOUNT = 0
            BEGIN
                THROW @ENO, 'Invalid settings !', 51;
            END;

            /* Delete Stock Opening Balance */
            SELECT @STOCK = ID FROM ONEX.ACCOUNT WHERE TYPE = 'I';
            IF @@ROWCOUNT = 0
            BEGIN
                THROW @ENO, 'Account Stock is missing !', 51;
            END;
            SELECT @OVALUE = AMOUNT FROM ONEX.AOBAL WHERE ACCOUNT = @STOCK;
            SET @OVALUE = COALESCE(@OVALUE, 0);
            DELETE FROM ONEX.AOBAL WHERE ACCOUNT = @STOCK;
            IF @MODE = 'M'
            BEGIN
                SELECT @CVALUE = VALUE FROM ONEX.STOCK WHERE FINYEAR = @FINYEAR;
                SET @CVALUE = COALESCE(@CVALUE, 0);
                IF @CVALUE > 0
                BEGIN
                    INSERT INTO ONEX.AOBAL (ACCOUNT, DATE, AMOUNT, SIDE, SORTCOL) VALUES (@STOCK, @DATE, @CVALUE, 'D', ONEX.GETDATESORT(@DATE));
                END;
                UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @STOCK;
            END;
            ELSE
            BEGIN
                SET @OVALUE = 0;
                SET @CVALUE = 0;
            END;

            /* Create Temporary Table */
            CREATE TABLE #INVENTORY (SNO INT, INVENTORY INT, OSTOCK DECIMAL(18,4), OVALUE DECIMAL(18,4), CONVERSION DECIMAL(18,4), RATE DECIMAL(18,4), 
            CSTOCK DECIMAL(18,4), CVALUE DECIMAL(18,4), TRACKED CHAR(1));

            /* Fill Temporary Table */
            INSERT INTO #INVENTORY SELECT ROW_NUMBER() OVER(ORDER BY I.ID), I.ID, I.OSTOCK, I.OVALUE, B.CONVERSION, 
            CASE WHEN @METHOD = 'P' THEN B.PRATE WHEN @METHOD = 'C' THEN B.COSTRATE ELSE B.SRATEA END, 0, 0, G.INVENTORY 
            FROM ONEX.INVENTORY AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID;

            /* Get Values */
            SELECT @COUNT = COUNT(*) FROM #INVENTORY;
            SET @COUNTER = 0;
            WHILE @COUNTER < @COUNT
            BEGIN
                SET @COUNTER = @COUNTER + 1;
                SELECT @INVENTORY = INVENTORY, @TOSTOCK = OSTOCK, @TOVALUE = OVALUE, @CONVERSION = CONVERSION, @RATE = RATE, @TRACKED = TRACKED
                FROM #INVENTORY WHERE SNO = @COUNTER;
                IF @CONVERSION = 0
                BEGIN
                    SET @CONVERSION = 1;
                END;
                SET @TCSTOCK = 0;
                SET @TCVALUE = 0;
                SET @NEGATIVE = 'N';
                SET @ZERORATE = 'N';
                IF @MODE = 'M'
                BEGIN
                    EXEC ONEX.GETQUANTITY @INVENTORY, @FROM, @TO, @TOSTOCK, @TCSTOCK OUTPUT, @NEGATIVE OUTPUT;
                END;
                ELSE
                BEGIN
                    /* FIFO */
                    IF @METHOD = 'F'
                    BEGIN
                        EXEC ONEX.FIFO @INVENTORY, @FROM, @TO, @TOSTOCK, @TOVALUE, @DECIMALS, @TCSTOCK OUTPUT, @TCVALUE OUTPUT, @NEGATIVE OUTPUT;
                    END;
                    /* Weighted Average */
                    IF @METHOD = 'W'
                    BEGIN
                        EXEC ONEX.WAVG @INVENTORY, @FROM, @TO, @TOSTOCK, @TOVALUE, @DECIMALS, @TCSTOCK OUTPUT, @TCVALUE OUTPUT, @NEGATIVE OUTPUT, @ZERORATE OUTPUT;
                    END;
                    /* Rate : Closing Stock X Rate */
                    IF @METHOD != 'F' AND @METHOD != 'W'
                    BEGIN
                        EXEC ONEX.GETQUANTITY @INVENTORY, @FROM, @TO, @TOSTOCK, @TCSTOCK OUTPUT, @NEGATIVE OUTPUT;
                        IF @NEGATIVE = 'N' AND @TCSTOCK != 0
                        BEGIN
                            SET @TCVALUE = (@TCSTOCK * @RATE) / @CONVERSION;
                        END;
                    END;
                END;
                SELECT @CSTOCK = SUM(CASE WHEN SIDE = 'D' THEN QUANTITY ELSE -1 * QUANTITY END) FROM ONEX.GDBAL WHERE INVENTORY = @INVENTORY AND
                TYPE = 'T' AND DATE > @TO AND QUANTITY != 0;
                SET @CSTOCK = COALESCE(@CSTOCK, 0);
                SET @CSTOCK = @CSTOCK + @TCSTOCK;
                IF @MODE != 'M' AND @TRACKED = 'Y'
                BEGIN
                    SET @OVALUE = @OVALUE + @TOVALUE;
                    SET @CVALUE = @CVALUE + @TCVALUE;
                END;
                UPDATE ONEX.INVENTORY SET OSTOCK = @TCSTOCK, OVALUE = @TCVALUE, STOCK = @CSTOCK WHERE ID = @INVENTORY;
            END;
            RETURN;";
        }

        public static string CarryAccounts()
        {
            // The profit-and-loss balance starts at @OVALUE − @CVALUE from CARRYINVENTORY. It then
            // collects the type 'A' account's own balance and every REPORT 'P' account's balance,
            // and those accounts restart at 0. Type 'I' and 'A' accounts are skipped in the loop:
            // the stock row was already written by CARRYINVENTORY, and the profit-and-loss row is
            // written after the loop. Amounts are stored unsigned with a side. Example: opening
            // stock 1000, closing stock 1200, an income balance of −500 and a profit-and-loss
            // balance of 100 give −200 − 500 + 100 = −600, inserted as SIDE 'C', AMOUNT 600. Zero
            // balances get no AOBAL row.
            return
            @"CREATE PROCEDURE ONEX.CARRYACCOUNTS (@FINYEAR INT, @GROUP CHAR(1), @OVALUE DECIMAL(18,4), @CVALUE DECIMAL(18,4)) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @FROM DATETIME;
            DECLARE @TO DATETIME;
            DECLARE @DATE DATETIME;
            DECLARE @COUNTER INT;
            DECLARE @COUNT INT;
            DECLARE @DEBIT DECIMAL(18,4) = 0;
            DECLARE @CREDIT DECIMAL(18,4) = 0;
            DECLARE @ACCOUNT INT;
            DECLARE @NAME VARCHAR(50);
            DECLARE @TYPE CHAR(1);
            DECLARE @REPORT CHAR(1);
            DECLARE @DTEMP DECIMAL(18,4) = 0;
            DECLARE @CTEMP DECIMAL(18,4) = 0;
            DECLARE @PANDL INT = 0;
            DECLARE @STOCK INT = 0;
            DECLARE @BALANCE DECIMAL(18,4) = 0;
            DECLARE @PANDLBALANCE DECIMAL(18,4) = 0;
            DECLARE @SIDE CHAR(1);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            SET @PANDLBALANCE = @OVALUE - @CVALUE;

            SELECT @FROM = STARTDATE, @TO = ENDDATE FROM ONEX.FINYEAR WHERE ID = @FINYEAR;
            SET @DATE = DATEADD(DAY, 1, @TO);

            /* Create Temporary Table */
            CREATE TABLE #ACCOUNTS (SNO INT, ACCOUNT INT, NAME VARCHAR(50), TYPE CHAR(1), REPORT CHAR(1));

            /* Get All Rows from ACCOUNT */
            IF @GROUP = 'B'
            BEGIN
                INSERT INTO #ACCOUNTS SELECT ROW_NUMBER() OVER(ORDER BY A.ID), A.ID, A.NAME, A.TYPE, G.REPORT
                FROM ONEX.ACCOUNT AS A LEFT OUTER JOIN ONEX.ACCOUNTGROUP AS G ON A.ACCOUNTGROUP = G.ID;
            END;
            ELSE
            BEGIN
                INSERT INTO #ACCOUNTS SELECT ROW_NUMBER() OVER(ORDER BY A.ID), A.ID, A.NAME, A.TYPE, G.REPORT
                FROM ONEX.ACCOUNT AS A LEFT OUTER JOIN ONEX.ACCOUNTSGROUP AS G ON A.ACCOUNTSGROUP = G.ID;
            END;
            SELECT @COUNT = COUNT(*) FROM #ACCOUNTS;
            SET @COUNTER = 0;
            WHILE @COUNTER < @COUNT
            BEGIN
                SET @COUNTER = @COUNTER + 1;
                SET @DTEMP = 0;
                SET @CTEMP = 0;
                SET @DEBIT = 0;
                SET @CREDIT = 0;
                SELECT @ACCOUNT = ACCOUNT, @NAME = NAME, @TYPE = TYPE, @REPORT = REPORT FROM #ACCOUNTS WHERE SNO = @COUNTER;
                IF @REPORT IS NULL
                BEGIN
                    SET @ERROR = @NAME + '" + "\n" + @"does not belong to any Account Group !';
                    THROW @ENO, @ERROR, 51;
                END;

                /* Opening Balance */
                SELECT @DTEMP = SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE 0 END), @CTEMP = SUM(CASE WHEN SIDE = 'C' THEN AMOUNT ELSE 0 END) FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT;
                SET @DEBIT = COALESCE(@DTEMP, 0);
                SET @CREDIT = COALESCE(@CTEMP, 0);

                /* Year End Balance */
                SET @DTEMP = 0;
                SET @CTEMP = 0;
                SELECT @DTEMP = DEBIT, @CTEMP = CREDIT FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT AND FINYEAR = @FINYEAR;
                SET @DTEMP = COALESCE(@DTEMP, 0);
                SET @CTEMP = COALESCE(@CTEMP, 0);
                SET @DEBIT = @DEBIT + @DTEMP;
                SET @CREDIT = @CREDIT + @CTEMP;
                SET @BALANCE = @DEBIT - @CREDIT;

                /* Profit and Losss Account : Opening Balance and Adjustments in Last FYs */
                IF @TYPE = 'A'
                BEGIN
                    SET @PANDL = @ACCOUNT;
                    SET @PANDLBALANCE = @PANDLBALANCE + @BALANCE;
                END;

                /* Stock [ Opening Account ] */
                IF @TYPE = 'I'
                BEGIN
                    SET @STOCK = @ACCOUNT;
                END;

                /* Income or Expenditure */
                IF @REPORT = 'P'
                BEGIN
                    SET @PANDLBALANCE = @PANDLBALANCE + @BALANCE;
                    SET @BALANCE = 0;
                END;

                /* Stock : Done in CARRYINVENTORY. Profit and Losss Account : Done Below */
                IF @TYPE != 'A' AND @TYPE != 'I'
                BEGIN
                    DELETE FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT;
                    IF @BALANCE != 0
                    BEGIN
                        SET @SIDE = 'D';
                        IF @BALANCE < 0
                        BEGIN
                            SET @SIDE = 'C';
                            SET @BALANCE = -1 * @BALANCE;
                        END;
                        INSERT INTO ONEX.AOBAL (ACCOUNT, DATE, AMOUNT, SIDE, SORTCOL) VALUES (@ACCOUNT, @DATE, @BALANCE, @SIDE, ONEX.GETDATESORT(@DATE));
                    END;
                    UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @ACCOUNT;
                END;
            END;
            DELETE FROM ONEX.AOBAL WHERE ACCOUNT = @PANDL;
            IF @PANDLBALANCE != 0
            BEGIN
                SET @SIDE = 'D';
                IF @PANDLBALANCE < 0
                BEGIN
                    SET @SIDE = 'C';
                    SET @PANDLBALANCE = -1 * @PANDLBALANCE;
                END;
                INSERT INTO ONEX.AOBAL (ACCOUNT, DATE, AMOUNT, SIDE, SORTCOL) VALUES (@PANDL, @DATE, @PANDLBALANCE, @SIDE, ONEX.GETDATESORT(@DATE));
            END;
            UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @PANDL;
            RETURN;";
        }

        public static string CarryBills()
        {
            // Type 'B' rows are links whose payment is in @FINYEAR but whose bill is not, so the
            // bill's PRIORPERIOD grows. Type 'P' rows are the reverse, so the payment's
            // PRIORPERIOD grows. Links with both ends in @FINYEAR match neither INSERT and are
            // simply deleted. The IDENTITY column numbers #BILL from 1 without gaps, so the
            // counter loop visits each row once. Example: a 300 link whose bill lies in a later
            // year and whose payment lies in @FINYEAR adds 300 to that bill's PRIORPERIOD.
            return
            @"CREATE PROCEDURE ONEX.CARRYBILLS (@FINYEAR INT) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @COUNT INT;
            DECLARE @COUNTER INT;
            DECLARE @TYPE CHAR(1);
            DECLARE @BILL INT;
            DECLARE @PAYMENT INT;
            DECLARE @AMOUNT DECIMAL(18,4);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            
            /* Create Temporary Table */
            CREATE TABLE #BILL (SNO INT IDENTITY, TYPE CHAR(1), BILL INT, PAYMENT INT, AMOUNT DECIMAL(18,4))

            /* Get Future BILL Rows from ONEX.BILL */ 
            INSERT INTO #BILL SELECT 'B', B.BILL, B.PAYMENT, B.AMOUNT FROM ONEX.BILL AS B WHERE ONEX.FINYEARDOCUMENT(B.BILL) != @FINYEAR AND ONEX.FINYEARDOCUMENT(B.PAYMENT) = @FINYEAR;
            /* Get Future PAYMENT Rows from ONEX.BILL */ 
            INSERT INTO #BILL SELECT 'P', B.BILL, B.PAYMENT, B.AMOUNT FROM ONEX.BILL AS B WHERE ONEX.FINYEARDOCUMENT(B.BILL) = @FINYEAR AND ONEX.FINYEARDOCUMENT(B.PAYMENT) != @FINYEAR;

            SELECT @COUNT = COUNT(*) FROM #BILL;
            SET @COUNTER = 0;
            WHILE @COUNTER < @COUNT
            BEGIN
                SET @COUNTER = @COUNTER + 1;
                SELECT @TYPE = TYPE, @BILL = BILL, @PAYMENT = PAYMENT, @AMOUNT = AMOUNT FROM #BILL WHERE SNO = @COUNTER;
                IF @@ROWCOUNT != 0
                BEGIN
                    IF @TYPE = 'B'
                    BEGIN
                        UPDATE ONEX.TRANS SET PRIORPERIOD = PRIORPERIOD + @AMOUNT WHERE ID = @BILL;
                    END;
                    IF @TYPE = 'P'
                    BEGIN
                        UPDATE ONEX.TRANS SET PRIORPERIOD = PRIORPERIOD + @AMOUNT WHERE ID = @PAYMENT;
                    END;
                END;
            END;
            DELETE FROM ONEX.BILL WHERE ONEX.FINYEARDOCUMENT(BILL) = @FINYEAR OR ONEX.FINYEARDOCUMENT(PAYMENT) = @FINYEAR;
            RETURN;";
        }

        public static string BuildAccountBalances()
        {
            // This #ACCOUNTS has ten positional columns, not the twelve of AccountTable, so the
            // caller must create a matching table. Opening and closing come from
            // ONEX.GETACCOUNTBAL with modes 'O' and 'C'. Debit and credit are ADBAL sums inside
            // the range. The year lookup matches only when the whole range lies inside one
            // financial year. An account whose group row is missing throws with its name.
            return
            @"CREATE PROCEDURE ONEX.BUILDACCOUNTBALANCES (@OPERATOR INT, @SESSION INT, @FROM DATETIME, @TO DATETIME, @GROUP CHAR(1)) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @FINYEAR INT;
            DECLARE @STARTDATE DATETIME;
            DECLARE @FIRSTYEAR CHAR(1) = 'Y';
            DECLARE @ACOUNT INT;
            DECLARE @NAME VARCHAR(50);
            DECLARE @FINGROUP INT;
            DECLARE @ACOUNTER INT;
            DECLARE @ACCOUNT INT;
            DECLARE @REPORT CHAR(1);
            DECLARE @DEBIT DECIMAL(18,4);
            DECLARE @CREDIT DECIMAL(18,4);
            DECLARE @OPENING DECIMAL(18,4);
            DECLARE @CLOSING DECIMAL(18,4);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);

            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY

            BEGIN TRANSACTION;
            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
            SELECT @FINYEAR = ID, @STARTDATE = STARTDATE FROM ONEX.FINYEAR AS F WHERE @FROM >= F.STARTDATE AND @TO <= F.ENDDATE;
            IF EXISTS (SELECT ID FROM ONEX.FINYEAR WHERE ID < @FINYEAR)
            BEGIN
                SET @FIRSTYEAR = 'N';
            END;

            /* Get All Rows from ACCOUNT */
            DELETE FROM #ACCOUNTS;
            IF @GROUP = 'B'
            BEGIN
                INSERT INTO #ACCOUNTS SELECT ROW_NUMBER() OVER(ORDER BY A.ID), A.ID, A.NAME, A.CODE, A.ACCOUNTGROUP, G.REPORT, 0, 0, 0, 0
                FROM ONEX.ACCOUNT AS A LEFT OUTER JOIN ONEX.ACCOUNTGROUP AS G ON A.ACCOUNTGROUP = G.ID WHERE A.TYPE != 'I' AND A.TYPE != 'A';
            END;
            ELSE
            BEGIN
                INSERT INTO #ACCOUNTS SELECT ROW_NUMBER() OVER(ORDER BY A.ID), A.ID, A.NAME, A.CODE, A.ACCOUNTSGROUP, G.REPORT, 0, 0, 0, 0
                FROM ONEX.ACCOUNT AS A LEFT OUTER JOIN ONEX.ACCOUNTSGROUP AS G ON A.ACCOUNTSGROUP = G.ID WHERE A.TYPE != 'I' AND A.TYPE != 'A';
            END;

            /* Get Balances */
            SELECT @ACOUNT = COUNT(*) FROM #ACCOUNTS;
            SET @ACOUNTER = 0;
            WHILE @ACOUNTER < @ACOUNT
            BEGIN
                SET @ACOUNTER = @ACOUNTER + 1;
                SELECT @ACCOUNT = ACCOUNT, @NAME = NAME, @FINGROUP = FINGROUP, @REPORT = REPORT FROM #ACCOUNTS WHERE SNO = @ACOUNTER;
                IF @REPORT IS NULL
                BEGIN
                    SET @ERROR = @NAME + '" + "\n" + @"does not belong to any Account Group !';
                    THROW @ENO, @ERROR, 51;
                END;
                SELECT @OPENING = ONEX.GETACCOUNTBAL(@ACCOUNT, @FROM, 'O', @GROUP), @CLOSING = ONEX.GETACCOUNTBAL(@ACCOUNT, @TO, 'C', @GROUP)
                SET @OPENING = COALESCE(@OPENING, 0);
                SET @CLOSING = COALESCE(@CLOSING, 0);

                /* Current Period */
                SELECT @DEBIT = SUM(DEBIT), @CREDIT = SUM(CREDIT) FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE >= @FROM AND DATE <= @TO;
                SET @DEBIT = COALESCE(@DEBIT, 0);
                SET @CREDIT = COALESCE(@CREDIT, 0);
                UPDATE #ACCOUNTS SET OPENING = @OPENING, DEBIT = @DEBIT, CREDIT = @CREDIT, CLOSING = @CLOSING WHERE SNO = @ACOUNTER;
            END;
            COMMIT TRANSACTION;
            END TRY
            BEGIN CATCH
                IF @@TRANCOUNT > 0
                BEGIN
                    ROLLBACK TRANSACTION;
                END;
                THROW;
            END CATCH;
            RETURN;";
        }

        public static string AccountsNet()
        {
            // Opening adds AOBAL, AYBAL rows of earlier years, and ADBAL from year start up to but
            // excluding @FROM. Example: AOBAL net 100, earlier years net −40 and pre-range
            // movement net 15 give opening 75; range debit 30 and credit 10 give closing 95. The
            // #ADJUSTMENTS step sits inside the loop, but its query does not depend on the current
            // account, so each pass rebuilds the same rows. It sums appropriation transactions of
            // type 'R' in range, excluding the type 'A' account.
            return
            @"CREATE PROCEDURE ONEX.ACCOUNTSNET (@OPERATOR INT, @SESSION INT, @FROM DATETIME, @TO DATETIME) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @FINYEAR INT;
            DECLARE @STARTDATE DATETIME;
            DECLARE @ACOUNT INT;
            DECLARE @ACOUNTER INT;
            DECLARE @ACCOUNT INT;
            DECLARE @DEBIT DECIMAL(18,4) = 0;
            DECLARE @CREDIT DECIMAL(18,4) = 0;
            DECLARE @DTEMP DECIMAL(18,4) = 0;
            DECLARE @CTEMP DECIMAL(18,4) = 0;
            DECLARE @OPENING DECIMAL(18,4) = 0;
            DECLARE @CLOSING DECIMAL(18,4) = 0;
            DECLARE @PANDL INT;
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);

            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY

            BEGIN TRANSACTION;
            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
            SELECT @FINYEAR = ID, @STARTDATE = STARTDATE FROM ONEX.FINYEAR AS F WHERE @FROM >= F.STARTDATE AND @TO <= F.ENDDATE;

            DELETE FROM #ACCOUNTS;
            INSERT INTO #ACCOUNTS SELECT ROW_NUMBER() OVER(ORDER BY A.ID), A.ID, 0, 0, 0, 0 FROM ONEX.ACCOUNT AS A WHERE A.TYPE != 'I';
            SELECT @ACOUNT = COUNT(*) FROM #ACCOUNTS;
            SET @ACOUNTER = 0;
            WHILE @ACOUNTER < @ACOUNT
            BEGIN
                SET @ACOUNTER = @ACOUNTER + 1;
                SET @DTEMP = 0;
                SET @CTEMP = 0;
                SET @DEBIT = 0;
                SET @CREDIT = 0;
                SELECT @ACCOUNT = ACCOUNT FROM #ACCOUNTS WHERE SNO = @ACOUNTER;

                /* First Year Opening Balance */
                SELECT @DTEMP = SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE 0 END), @CTEMP = SUM(CASE WHEN SIDE = 'C' THEN AMOUNT ELSE 0 END) 
                FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT;
                SET @DEBIT = COALESCE(@DTEMP, 0);
                SET @CREDIT = COALESCE(@CTEMP, 0);

                /* Previous Finance Years */
                SET @DTEMP = 0;
                SET @CTEMP = 0;
                SELECT @DTEMP = SUM(DEBIT), @CTEMP = SUM(CREDIT) FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT AND FINYEAR < @FINYEAR;
                SET @DTEMP = COALESCE(@DTEMP, 0);
                SET @CTEMP = COALESCE(@CTEMP, 0);
                SET @DEBIT = @DEBIT + @DTEMP;
                SET @CREDIT = @CREDIT + @CTEMP;

                /* Current Period Opening Balance */
                SET @DTEMP = 0;
                SET @CTEMP = 0;
                SELECT @DTEMP = SUM(DEBIT), @CTEMP = SUM(CREDIT) FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE >= @STARTDATE AND DATE < @FROM;
                SET @DTEMP = COALESCE(@DTEMP, 0);
                SET @CTEMP = COALESCE(@CTEMP, 0);
                SET @DEBIT = @DEBIT + @DTEMP;
                SET @CREDIT = @CREDIT + @CTEMP;
                SET @OPENING = @DEBIT - @CREDIT;

                /* Current Period */
                SELECT @DEBIT = SUM(DEBIT), @CREDIT = SUM(CREDIT) FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE >= @FROM AND DATE <= @TO;
                SET @DEBIT = COALESCE(@DEBIT, 0);
                SET @CREDIT = COALESCE(@CREDIT, 0);
                SET @CLOSING = @OPENING + @DEBIT - @CREDIT;
                UPDATE #ACCOUNTS SET OPENING = @OPENING, DEBIT = @DEBIT, CREDIT = @CREDIT, CLOSING = @CLOSING WHERE SNO = @ACOUNTER;

                /* Adjustments */
                SELECT @PANDL = ID FROM ONEX.ACCOUNT WHERE TYPE = 'A';
                DELETE FROM #ADJUSTMENTS;
                INSERT INTO #ADJUSTMENTS SELECT F.ACCOUNT, '', SUM(F.DEBIT), SUM(F.CREDIT) FROM ONEX.FINTRANS AS F INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID
                WHERE T.APPROPRIATION = 'Y' AND T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND F.ACCOUNT != @PANDL GROUP BY F.ACCOUNT;
                UPDATE #ADJUSTMENTS SET NAME = A.NAME FROM #ADJUSTMENTS AS D INNER JOIN ONEX.ACCOUNT AS A ON D.ACCOUNT = A.ID;
            END;
            COMMIT TRANSACTION;
            END TRY
            BEGIN CATCH
                IF @@TRANCOUNT > 0
                BEGIN
                    ROLLBACK TRANSACTION;
                END;
                THROW;
            END CATCH;
            RETURN;";
        }

        /// <summary>
        /// CARRYPRIORPERIOD sets ACCOUNT.PRIORPERIOD for bill-wise accounts (ACCOUNTINFO.BILLWISE
        /// 'Y') as of the year's end date.
        /// </summary>
        public static string CarryPriorPeriod()
        {
            // The value is PRIORPERIODBALANCE plus open bill balances of documents 7 and 8, minus
            // those of documents 4 and 6, counting only type 'R' bill transactions dated on or
            // before year end. Example: prior balance 100, document 7/8 balances 300 and document
            // 4/6 balances 50 give 100 + 300 − 50 = 350. Each sum is coalesced, so an account with
            // no matching bills keeps just its prior balance.
            return 
            @"CREATE PROCEDURE ONEX.CARRYPRIORPERIOD (@FINYEAR INT) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @DATE DATETIME;
            DECLARE @COUNTER INT;
            DECLARE @COUNT INT;
            DECLARE @ACCOUNT INT;
            DECLARE @RECEIVABLE DECIMAL(18,4);
            DECLARE @PAYABLE DECIMAL(18,4);
            DECLARE @PRIORPERIOD DECIMAL(18,4);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);

            SELECT @DATE = ENDDATE FROM ONEX.FINYEAR WHERE ID = @FINYEAR;
            
            /* Create Temporary Table */
            CREATE TABLE #BILLACCOUNTS (SNO INT, ACCOUNT INT);
            
            /* Get Rows from ACCOUNTINFO with Payment Tracking */ 
            INSERT INTO #BILLACCOUNTS SELECT ROW_NUMBER() OVER(ORDER BY ACCOUNT), ACCOUNT FROM ONEX.ACCOUNTINFO WHERE BILLWISE = 'Y';
            SELECT @COUNT = COUNT(*) FROM #BILLACCOUNTS;
            SET @COUNTER = 0;
            WHILE @COUNTER < @COUNT
            BEGIN
                SET @COUNTER = @COUNTER + 1;
                SET @RECEIVABLE = 0;
                SET @PAYABLE = 0;
                SET @PRIORPERIOD = 0;
                SELECT @ACCOUNT = ACCOUNT FROM #BILLACCOUNTS WHERE SNO = @COUNTER;
                SELECT @RECEIVABLE = SUM(ONEX.BILLDATEBALANCE(T.ID, @DATE)) FROM ONEX.TRANS AS T WHERE T.TYPE = 'R' AND T.DATE <= @DATE AND T.BILL = 'Y' AND  
                T.ACCOUNT = @ACCOUNT AND (T.DOCUMENT = 7 OR T.DOCUMENT = 8);
                SET @RECEIVABLE = COALESCE(@RECEIVABLE, 0);
                SELECT @PAYABLE = SUM(ONEX.BILLDATEBALANCE(T.ID, @DATE)) FROM ONEX.TRANS AS T WHERE T.TYPE = 'R' AND T.DATE <= @DATE AND T.BILL = 'Y' AND  
                T.ACCOUNT = @ACCOUNT AND (T.DOCUMENT = 4 OR T.DOCUMENT = 6);
                SET @PAYABLE = COALESCE(@PAYABLE, 0);
                SELECT @PRIORPERIOD = ONEX.PRIORPERIODBALANCE(@ACCOUNT, @DATE);
                SET @PRIORPERIOD = COALESCE(@PRIORPERIOD, 0);
                SET @PRIORPERIOD = @PRIORPERIOD + @RECEIVABLE - @PAYABLE;
                UPDATE ONEX.ACCOUNT SET PRIORPERIOD = @PRIORPERIOD WHERE ID = @ACCOUNT;
            END;
            RETURN;";
        }

        public static string RecPay()
        {
            // #CASH holds every CASH 'Y' account with openings from GETACCOUNTBAL mode 'O' and
            // closings from mode 'R'. #CASHTRANS lists each qualifying transaction touching a cash
            // account once (DISTINCT). #RECPAY sums the other accounts in those transactions with
            // sides swapped, so a 500 credit to a non-cash account lands in DEBIT as the mirror of
            // the cash entry. PARENT then comes from ACCOUNTGROUP when @GROUPING is 'B', else from
            // ACCOUNTSGROUP.
            return 
            @"CREATE PROCEDURE ONEX.RECPAY (@OPERATOR INT, @SESSION INT, @GROUPING CHAR(1), @FROM DATETIME, @TO DATETIME) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);

            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY

            BEGIN TRANSACTION;
            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
            INSERT INTO #CASH (ACCOUNT, NAME, OPENING, CLOSING) 
            SELECT ID AS [ACCOUNT], NAME AS [NAME], ONEX.GETACCOUNTBAL(ID, @FROM, 'O', @GROUPING) AS [OPENING], 
            ONEX.GETACCOUNTBAL(ID, @TO, 'R', @GROUPING) AS [CLOSING] FROM ONEX.ACCOUNT WHERE CASH = 'Y';
            INSERT INTO #CASHTRANS (TRANS) 
            SELECT DISTINCT TRANS FROM ONEX.FINTRANS WHERE ACCOUNT IN (SELECT ACCOUNT FROM #CASH) AND 
            DATE >= @FROM AND DATE <= @TO AND TRANSTYPE = 'R' AND DOCUMENT <= 9;
            INSERT INTO #RECPAY (ACCOUNT, NAME, DEBIT, CREDIT) 
            SELECT ACCOUNT AS [ACCOUNT], ONEX.GETACCOUNT(ACCOUNT) AS [NAME], 
            SUM(CREDIT) AS [DEBIT], SUM(DEBIT) AS [CREDIT] 
            FROM ONEX.FINTRANS WHERE TRANS IN (SELECT TRANS FROM #CASHTRANS) AND ACCOUNT NOT IN (SELECT ACCOUNT FROM #CASH) GROUP BY ACCOUNT;
            UPDATE #RECPAY SET PARENT = IIF(@GROUPING = 'B', A.ACCOUNTGROUP, A.ACCOUNTSGROUP) FROM #RECPAY AS R INNER JOIN ONEX.ACCOUNT AS A 
            ON R.ACCOUNT = A.ID;
            COMMIT TRANSACTION;
            END TRY
            BEGIN CATCH
                IF @@TRANCOUNT > 0
                BEGIN
                    ROLLBACK TRANSACTION;
                END;
                THROW;
            END CATCH;
            RETURN;";
        }

    }

}
