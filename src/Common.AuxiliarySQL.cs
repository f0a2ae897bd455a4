/*
 * Supplies the CREATE text for SQL Server scalar functions and stored procedures in the ONEX
 * schema; every method only returns a string, and running it is left to the caller. TILLCOUNT,
 * TILLCOLLECTION and GETTILLLOGIN call GETTILLSESSION, and most procedures call
 * ONEX.VALIDATESESSION first, so those objects must exist before the dependents run. The objects
 * share state through tables: the till login procedures write TILL.OPERATOR, which GETTILLSESSION
 * follows to a session, and TILLCASH and TILLDELTACASH write the CASH and TRANS columns that
 * TILLBALANCE reads. Every procedure runs in one SERIALIZABLE transaction with XACT_ABORT on, and
 * its CATCH block rolls back and rethrows.
 */
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Dorleno
{
    public static partial class AuxiliarySQL
    {

        /// <summary>
        /// Returns the definition of ONEX.TILLCOUNT, which counts the ONEX.TRANS rows with TYPE 'R'
        /// and DOCUMENT 7 posted on a till during the session of the operator currently attached to
        /// that till.
        /// </summary>
        public static string TillCount()
        {
            // The count depends on GETTILLSESSION. When the till has no operator or the till row
            // is missing, the session coalesces to 0 and the function returns 0 without reading
            // TRANS. The join on TRANSINFO.CSESSION limits the count to rows recorded under the
            // current session, so rows from earlier sessions at the same till are not counted.
            return
            "CREATE FUNCTION ONEX.TILLCOUNT (@TILL INT) RETURNS INT AS" +
            " BEGIN" +
            "   DECLARE @COUNT INT = 0;" +
            "   DECLARE @SESSION INT;" +
            "   SELECT @SESSION = ONEX.GETTILLSESSION(@TILL);" +
            "   SET @SESSION = COALESCE(@SESSION, 0);" +
            "   IF @SESSION > 0" +
            "   BEGIN" +
            "     SELECT @COUNT = COUNT(*)" +
            "     FROM ONEX.TRANS AS T" +
            "     INNER JOIN ONEX.TRANSINFO AS I ON I.TRANS = T.ID" +
            "     WHERE T.TYPE = 'R' AND T.DOCUMENT = 7 AND T.TILL = @TILL AND I.CSESSION = @SESSION;" +
            "     SET @COUNT = COALESCE(@COUNT, 0);" +
            "   END;" +
            "   RETURN @COUNT;" +
            " END;";
        }

        /// <summary>
        /// Returns the definition of ONEX.TILLCOLLECTION, the amount-side twin of TILLCOUNT: it
        /// applies the same till, session and document filter, but sums ONEX.GETDOCAMOUNT over the
        /// matching transactions instead of counting them.
        /// </summary>
        public static string TillCollection()
        {
            // SUM over zero rows yields NULL, and the COALESCE turns that into 0. A session with
            // no matching transactions and a till with no session therefore both return 0. The sum
            // is stored in a DECIMAL(18,4) variable before it is returned.
            return
            "CREATE FUNCTION ONEX.TILLCOLLECTION (@TILL INT) RETURNS DECIMAL(18,4) AS" +
            " BEGIN" +
            "   DECLARE @SESSION INT;" +
            "   DECLARE @AMOUNT DECIMAL(18,4) = 0;" +
            "   SELECT @SESSION = ONEX.GETTILLSESSION(@TILL);" +
            "   SET @SESSION = COALESCE(@SESSION, 0);" +
            "   IF @SESSION > 0" +
            "   BEGIN" +
            "     SELECT @AMOUNT = SUM(ONEX.GETDOCAMOUNT(T.ID))" +
            "     FROM ONEX.TRANS AS T" +
            "     INNER JOIN ONEX.TRANSINFO AS I ON I.TRANS = T.ID" +
            "     WHERE T.TYPE = 'R' AND T.DOCUMENT = 7 AND T.TILL = @TILL AND I.CSESSION = @SESSION;" +
            "     SET @AMOUNT = COALESCE(@AMOUNT, 0);" +
            "   END;" +
            "   RETURN @AMOUNT;" +
            " END;";
        }

        /// <summary>
        /// Returns the definition of ONEX.GETTILLSESSION, the lookup the other till functions build
        /// on: it maps a till ID to the SESSION of the operator whose ID is stored in
        /// TILL.OPERATOR.
        /// </summary>
        public static string GetTillSession()
        {
            // The inner join drops a till whose OPERATOR is 0 or has no OPERATOR row, and @SESSION
            // then keeps its initial 0. The COALESCE also maps a NULL SESSION column to 0. The
            // calling functions treat any value not above 0 as no active session.
            return
            "CREATE FUNCTION ONEX.GETTILLSESSION (@TILL INT) RETURNS INT AS" +
            " BEGIN" +
            "   DECLARE @SESSION INT = 0;" +
            "   SELECT @SESSION = O.SESSION FROM ONEX.TILL AS T" +
            "   INNER JOIN ONEX.OPERATOR AS O ON T.OPERATOR = O.ID" +
            "   WHERE T.ID = @TILL;" +
            "   SET @SESSION = COALESCE(@SESSION, 0);" +
            "   RETURN @SESSION;" +
            " END;";
        }

        /// <summary>
        /// Returns the definition of ONEX.GETTILLLOGIN, which reports the LOGIN time from
        /// ONEX.SESSION for the session currently attached to a till.
        /// </summary>
        public static string GetTillLogin()
        {
            // Unlike the other till functions, @LOGIN has no default. The result is NULL when the
            // till has no session or no SESSION row has that ID, so callers must handle a NULL
            // DATETIME.
            return
            "CREATE FUNCTION ONEX.GETTILLLOGIN (@TILL INT) RETURNS DATETIME AS" +
            " BEGIN" +
            "   DECLARE @SESSION INT;" +
            "   DECLARE @LOGIN DATETIME;" +
            "   SELECT @SESSION = ONEX.GETTILLSESSION(@TILL);" +
            "   SET @SESSION = COALESCE(@SESSION, 0);" +
            "   IF @SESSION > 0" +
            "   BEGIN" +
            "     SELECT @LOGIN = LOGIN FROM ONEX.SESSION WHERE ID = @SESSION;" +
            "   END;" +
            "   RETURN @LOGIN;" +
            " END;";
        }

        /// <summary>
        /// Returns the definition of ONEX.TILLBALANCE, which computes a till's expected cash. This
        /// is the CASH stored on the till plus the net DEBIT minus CREDIT that this till posted to
        /// its location's PAYMENT account after the transaction marker TILL.TRANS.
        /// </summary>
        public static string TillBalance()
        {
            // Each lookup is coalesced, so a missing till reads as inactive with location 0. Only
            // TRANS rows with an ID above the marker, TYPE 'R' and DOCUMENT 7 through 9 count.
            // Example: CASH 100, plus one later entry with DEBIT 50 and one with CREDIT 20 on the
            // payment account, gives 100 + 30 = 130. An inactive till, a location of 0, or a
            // PAYMENT account of 0 returns 0, not CASH.
            return
            "CREATE FUNCTION ONEX.TILLBALANCE (@TILL INT) RETURNS DECIMAL(18,4) AS" +
            " BEGIN" +
            "   DECLARE @ACTIVE CHAR(1);" +
            "   DECLARE @LOCATION INT;" +
            "   DECLARE @TRANS INT;" +
            "   DECLARE @CASH DECIMAL(18,4) = 0;" +
            "   DECLARE @ACCOUNT INT;" +
            "   DECLARE @BALANCE DECIMAL(18,4) = 0;" +
            "   SELECT @ACTIVE = ACTIVE, @LOCATION = LOCATION, @TRANS = TRANS, @CASH = CASH FROM ONEX.TILL WHERE ID = @TILL;" +
            "   SET @ACTIVE = COALESCE(@ACTIVE, 'N');" +
            "   SET @LOCATION = COALESCE(@LOCATION, 0);" +
            "   SET @TRANS = COALESCE(@TRANS, 0);" +
            "   SET @CASH = COALESCE(@CASH, 0);" +
            "   IF @LOCATION > 0 AND @ACTIVE = 'Y'" +
            "   BEGIN" +
            "     SELECT @ACCOUNT = PAYMENT FROM ONEX.LOCATION WHERE ID = @LOCATION;" +
            "     SET @ACCOUNT = COALESCE(@ACCOUNT, 0);" +
            "     IF @ACCOUNT > 0" +
            "     BEGIN" +
            "       SELECT @BALANCE = SUM(F.DEBIT - F.CREDIT)" +
            "       FROM ONEX.FINTRANS AS F" +
            "       INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID" +
            "       WHERE T.ID > @TRANS AND T.TYPE = 'R' AND T.DOCUMENT >= 7 AND T.DOCUMENT <= 9 AND T.TILL = @TILL" +
            "       AND F.ACCOUNT = @ACCOUNT;" +
            "       SET @BALANCE = COALESCE(@BALANCE, 0);" +
            "       SET @BALANCE = @BALANCE + @CASH;" +
            "     END;" +
            "   END;" +
            "   RETURN @BALANCE;" +
            " END;";
        }

        /// <summary>
        /// Returns the definition of ONEX.TILLLOGIN, which validates the operator's session and
        /// then attaches the operator to a till, detaching them from any till they held before.
        /// </summary>
        public static string TillLogin()
        {
            // Here @TILL is matched against TILL.NUMBER within @LOCATION, and the till must be
            // ACTIVE 'Y'; the other till procedures match @TILL against TILL.ID. If no till
            // matches, error 99999 'Till not found !' is raised. Clearing every till the operator
            // holds before assigning the new one keeps the operator on one till. Because both
            // updates share one transaction, they apply together or not at all.
            return
            "CREATE PROCEDURE ONEX.TILLLOGIN (@OPERATOR INT, @SESSION INT, @LOCATION INT, @TILL INT) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ID INT;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   SELECT @ID = ID FROM ONEX.TILL WHERE NUMBER = @TILL AND LOCATION = @LOCATION AND ACTIVE = 'Y';" +
            "   IF @@ROWCOUNT = 0" +
            "   BEGIN" +
            "     SET @ERROR = 'Till not found !';" +
            "     THROW @ENO, @ERROR, 51;" +
            "   END;" +
            "   UPDATE ONEX.TILL SET OPERATOR = 0 WHERE OPERATOR = @OPERATOR;" +
            "   UPDATE ONEX.TILL SET OPERATOR = @OPERATOR WHERE ID = @ID;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        public static string TillSelected()
        {
            // A @TILL of 0 or less only detaches the operator and writes that value to
            // SESSION.TILL. @TILL gets no existence or ACTIVE check here: an ID with no TILL row
            // changes no till, but it is still written to SESSION.TILL.
            return
            "CREATE PROCEDURE ONEX.TILLSELECTED (@OPERATOR INT, @SESSION INT, @TILL INT) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   UPDATE ONEX.TILL SET OPERATOR = 0 WHERE OPERATOR = @OPERATOR;" +
            "   IF @TILL > 0" +
            "   BEGIN" +
            "     UPDATE ONEX.TILL SET OPERATOR = @OPERATOR WHERE ID = @TILL;" +
            "   END;" +
            "   UPDATE ONEX.SESSION SET TILL = @TILL WHERE ID = @SESSION;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.TILLLOGOUT, which validates the session and then detaches
        /// the operator from every till they hold.
        /// </summary>
        public static string TillLogout()
        {
            // Once OPERATOR is cleared, GETTILLSESSION returns 0 for that till, so TILLCOUNT and
            // TILLCOLLECTION report 0 and GETTILLLOGIN reports NULL. SESSION.TILL is left as it
            // was, unlike in TILLSELECTED. If the operator holds no till, the call succeeds and
            // changes nothing.
            return
            "CREATE PROCEDURE ONEX.TILLLOGOUT (@OPERATOR INT, @SESSION INT) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   UPDATE ONEX.TILL SET OPERATOR = 0 WHERE OPERATOR = @OPERATOR;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.TILLCASH, which sets a till's opening cash and moves its
        /// ledger marker to the newest transaction, so TILLBALANCE restarts from that amount.
        /// </summary>
        public static string TillCash()
        {
            // The marker is MAX(ID) over all of ONEX.TRANS, not only this till's rows, and an
            // empty table gives 0. TILLBALANCE then counts only transactions with a higher ID.
            // Example: with a highest TRANS ID of 5000 and @CASH 200, the till stores TRANS 5000
            // and CASH 200, and its balance reads 200 until a later posting.
            return
            "CREATE PROCEDURE ONEX.TILLCASH (@OPERATOR INT, @SESSION INT, @LOCATION INT, @TILL INT, @CASH DECIMAL(18,4)) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ID INT;" +
            " DECLARE @TRANS INT;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   SELECT @ID = ID FROM ONEX.TILL WHERE ID = @TILL AND LOCATION = @LOCATION AND ACTIVE = 'Y';" +
            "   IF @@ROWCOUNT = 0" +
            "   BEGIN" +
            "     SET @ERROR = 'Till not found !';" +
            "     THROW @ENO, @ERROR, 51;" +
            "   END;" +
            "   SELECT @TRANS = MAX(ID) FROM ONEX.TRANS;" +
            "   SET @TRANS = COALESCE(@TRANS, 0);" +
            "   UPDATE ONEX.TILL SET CASH = @CASH, TRANS = @TRANS WHERE ID = @ID;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.TILLDELTACASH, which adjusts the stored cash of an active
        /// till at the given location by a signed amount instead of replacing it.
        /// </summary>
        public static string TillDeltaCash()
        {
            // The addition happens inside the UPDATE, so it uses the row's current CASH. The TRANS
            // marker does not move, so TILLBALANCE still counts the same ledger rows. Example:
            // CASH 100 with @DELTA -30 leaves 70. A NULL CASH stays NULL after the addition, and
            // TILLBALANCE reads that as 0.
            return
            "CREATE PROCEDURE ONEX.TILLDELTACASH (@OPERATOR INT, @SESSION INT, @LOCATION INT, @TILL INT, @DELTA DECIMAL(18,4)) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ID INT;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   SELECT @ID = ID FROM ONEX.TILL WHERE ID = @TILL AND LOCATION = @LOCATION AND ACTIVE = 'Y';" +
            "   IF @@ROWCOUNT = 0" +
            "   BEGIN" +
            "     SET @ERROR = 'Till not found !';" +
            "     THROW @ENO, @ERROR, 51;" +
            "   END;" +
            "   UPDATE ONEX.TILL SET CASH = (CASH + @DELTA) WHERE ID = @ID;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.UPDATEACNAME, which renames either a PEOPLE row or an
        /// ACCOUNT row and refuses a name already used by another row of the same table.
        /// </summary>
        public static string UpdateACName()
        {
            // @PEOPLE takes priority: when it is positive, @ACCOUNT is ignored, and @ACCOUNT is
            // used only when @PEOPLE is 0 or less. If both are 0 or less, nothing is updated and
            // the call still commits. Each duplicate test runs a SELECT and checks @@ROWCOUNT.
            // Names are compared only within one table, so a person and an account may share a
            // name.
            return
            "CREATE PROCEDURE ONEX.UPDATEACNAME (@OPERATOR INT, @SESSION INT, @ACCOUNT INT, @PEOPLE INT, @NAME VARCHAR(50)) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   IF @PEOPLE > 0" +
            "   BEGIN" +
            "     SELECT ID FROM ONEX.PEOPLE WHERE NAME = @NAME AND ID != @PEOPLE;" +
            "     IF @@ROWCOUNT > 0" +
            "     BEGIN" +
            "       SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "     UPDATE ONEX.PEOPLE SET NAME = @NAME WHERE ID = @PEOPLE;" +
            "   END;" +
            "   ELSE" +
            "   BEGIN" +
            "     IF @ACCOUNT > 0" +
            "     BEGIN" +
            "       SELECT ID FROM ONEX.ACCOUNT WHERE NAME = @NAME AND ID != @ACCOUNT;" +
            "       IF @@ROWCOUNT > 0" +
            "       BEGIN" +
            "         SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';" +
            "         THROW @ENO, @ERROR, 51;" +
            "       END;" +
            "       UPDATE ONEX.ACCOUNT SET NAME = @NAME WHERE ID = @ACCOUNT;" +
            "     END;" +
            "  END;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.ISVALIDROLE, which answers 'Y' or 'N' to whether an
        /// operator may use a subdocument. The answer depends on the operator's ADMIN flag and ROLE
        /// and on the ROLE stored on the SUBDOCUMENT row.
        /// </summary>
        public static string IsValidRole()
        {
            // An unknown operator gets 'N' and an admin gets 'Y'. For anyone else, an unknown
            // subdocument gets 'N', a subdocument ROLE of 0, below 0 or NULL gets 'Y', and any
            // other ROLE gets 'Y' only if it equals the operator's ROLE. Example: a non-admin with
            // ROLE 3 gets 'Y' for subdocument ROLE 3, 'N' for ROLE 4 and 'Y' for ROLE 0.
            return
            "CREATE FUNCTION ONEX.ISVALIDROLE (@OPERATOR INT, @SUBDOCUMENT INT) RETURNS CHAR(1) AS" +
            " BEGIN" +
            "   DECLARE @VALID CHAR(1) = 'N';" +
            "   DECLARE @ADMIN CHAR(1) = 'N';" +
            "   DECLARE @ROLE INT = 0;" +
            "   DECLARE @DROLE INT = 0;" +
            "   DECLARE @ENO INT = 99999;" +
            "   DECLARE @ERROR VARCHAR(200);" +
            "   SELECT @ADMIN = ADMIN, @ROLE = ROLE FROM ONEX.OPERATOR WHERE ID = @OPERATOR;" +
            "   IF @@ROWCOUNT > 0" +
            "   BEGIN" +
            "     IF @ADMIN = 'Y'" +
            "     BEGIN" +
            "       SET @VALID = 'Y';" +
            "     END;" +
            "     ELSE" +
            "     BEGIN" +
            "       SELECT @DROLE = ROLE FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT;" +
            "       IF @@ROWCOUNT > 0" +
            "       BEGIN" +
            "         IF @DROLE > 0" +
            "         BEGIN" +
            "           IF @DROLE = @ROLE" +
            "           BEGIN" +
            "             SET @VALID = 'Y';" +
            "           END;" +
            "         END;" +
            "         ELSE" +
            "         BEGIN" +
            "           SET @VALID = 'Y';" +
            "         END;" +
            "       END;" +
            "     END;" +
            "   END;" +
            "   RETURN @VALID;" +
            " END; ";
        }

        public static string NewEditMessageFormat()
        {
            // An @ID of 0 means insert: the name must not exist yet, and OUTPUT INSERTED.ID into
            // the table variable @T captures the generated ID for @NID. Any other @ID means
            // update: the name must not belong to another row, and an ID that matches no row
            // raises 'not available'. @NID starts at 0, so a successful update returns 0. The \n
            // in the C# literal puts a bare line feed in that message, while the duplicate
            // messages use CHAR(13) + CHAR(10).
            return
            "CREATE PROCEDURE ONEX.NEWEDITMESSAGEFORMAT (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @MESSAGEID VARCHAR(100), @CONTENTID VARCHAR(100), @VARIABLES VARCHAR(100), @ACCESSTOKEN VARCHAR(2000), @PHONEID VARCHAR(100)," +
            " @TEMPLATE VARCHAR(100), @LANGID VARCHAR(30), @FILENAME VARCHAR(50), @NID INT OUTPUT) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @T TABLE (ID INT);" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET @NID = 0;" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   IF @ID = 0" +
            "   BEGIN" +
            "     SELECT ID FROM ONEX.MESSAGEFORMATS WHERE NAME = @NAME;" +
            "     IF @@ROWCOUNT > 0" +
            "     BEGIN" +
            "       SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "     INSERT INTO ONEX.MESSAGEFORMATS (NAME, MESSAGEID, CONTENTID, VARIABLES, ACCESSTOKEN, PHONEID, TEMPLATE, LANGID, FILENAME)" +
            "     OUTPUT INSERTED.ID INTO @T VALUES" +
            "     (@NAME, @MESSAGEID, @CONTENTID, @VARIABLES, @ACCESSTOKEN, @PHONEID, @TEMPLATE, @LANGID, @FILENAME);" +
            "     SELECT @NID = ID FROM @T;" +
            "   END;" +
            "   ELSE" +
            "   BEGIN" +
            "     SELECT ID FROM ONEX.MESSAGEFORMATS WHERE NAME = @NAME AND ID != @ID;" +
            "     IF @@ROWCOUNT > 0" +
            "     BEGIN" +
            "       SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "     UPDATE ONEX.MESSAGEFORMATS SET NAME = @NAME, MESSAGEID = @MESSAGEID, CONTENTID = @CONTENTID," +
            "     VARIABLES = @VARIABLES, ACCESSTOKEN = @ACCESSTOKEN, PHONEID = @PHONEID, TEMPLATE = @TEMPLATE," +
            "     LANGID = @LANGID, FILENAME = @FILENAME WHERE ID = @ID;" +
            "     IF @@ROWCOUNT = 0" +
            "     BEGIN" +
            "       SET @ERROR = 'Message Format\nis not available now !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "   END;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.DELETEPOLICYPRICE, which removes one ONEX.PRICING row by
        /// ID after validating the session.
        /// </summary>
        public static string DeletePolicyPrice()
        {
            // Deleting an ID that does not exist affects no row and still commits without error,
            // unlike the edit procedures, which check @@ROWCOUNT. To remove a price by policy and
            // goods instead of by ID, NEWPOLICYPRICE deletes when purchase, sales and discount are
            // all 0.
            return
            "CREATE PROCEDURE ONEX.DELETEPOLICYPRICE (@OPERATOR INT, @SESSION INT, @ID INT) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   DELETE FROM ONEX.PRICING WHERE ID = @ID;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.NEWPOLICYPRICE, which inserts or updates the price of one
        /// goods item under a pricing policy, or deletes it when the new prices are all zero.
        /// </summary>
        public static string NewPolicyPrice()
        {
            // The policy must exist, or error 99999 is raised. If @PURCHASE, @SALES and @DISCOUNT
            // are all 0, the PRICING rows for that policy and goods pair are deleted; @PDISCOUNT
            // is not part of this test. Otherwise the pair's row is looked up. @ID stays 0 when no
            // row matches, which leads to an INSERT, and a found ID leads to an UPDATE of the
            // dates and prices. Example: SALES 10 with the other two at 0 keeps or creates the
            // row.
            return
            "CREATE PROCEDURE ONEX.NEWPOLICYPRICE (@OPERATOR INT, @SESSION INT, @PRICINGPOLICY INT, @GOODS INT, @STARTED DATETIME, @ENDED DATETIME, @PURCHASE DECIMAL(18,4), @PDISCOUNT DECIMAL(18,4), @SALES DECIMAL(18,4), @DISCOUNT DECIMAL(18,4)) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ID INT = 0;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   SELECT ID FROM ONEX.PRICINGPOLICY WHERE ID = @PRICINGPOLICY;" +
            "   IF @@ROWCOUNT = 0" +
            "   BEGIN" +
            "     SET @ERROR = 'Selected' + CHAR(13) + CHAR(10) + 'Pricing Policy does not exist !';" +
            "     THROW @ENO, @ERROR, 51;" +
            "   END;" +
            "   IF @PURCHASE = 0 AND @SALES = 0 AND @DISCOUNT = 0" +
            "   BEGIN" +
            "     DELETE FROM ONEX.PRICING WHERE PRICINGPOLICY = @PRICINGPOLICY AND GOODS = @GOODS;" +
            "   END;" +
            "   ELSE" +
            "   BEGIN" +
            "     SELECT @ID = ID FROM ONEX.PRICING WHERE PRICINGPOLICY = @PRICINGPOLICY AND GOODS = @GOODS;" +
            "     SET @ID = COALESCE(@ID, 0);" +
            "     IF @ID = 0" +
            "     BEGIN" +
            "       INSERT INTO ONEX.PRICING (PRICINGPOLICY, STARTED, ENDED, GOODS, PURCHASE, PDISCOUNT, SALES, DISCOUNT) VALUES" +
            "       (@PRICINGPOLICY, @STARTED, @ENDED, @GOODS, @PURCHASE, @PDISCOUNT, @SALES, @DISCOUNT);" +
            "     END;" +
            "     ELSE" +
            "     BEGIN" +
            "       UPDATE ONEX.PRICING SET STARTED = @STARTED, ENDED = @ENDED, PURCHASE = @PURCHASE, PDISCOUNT = @PDISCOUNT," +
            "       SALES = @SALES, DISCOUNT = @DISCOUNT WHERE ID = @ID;" +
            "     END;" +
            "   END;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.NEWEDITPRICINGPOLICY, which creates or renames a pricing
        /// policy. It has the same insert-or-update shape as NEWEDITMESSAGEFORMAT, but on
        /// ONEX.PRICINGPOLICY with only a NAME column.
        /// </summary>
        public static string NewEditPricingPolicy()
        {
            // An @ID of 0 inserts after checking that the name is unused, and returns the
            // generated ID in @NID. A nonzero @ID renames after checking that no other policy has
            // the name, and raises 'not available' when no policy has that ID. NEWPOLICYPRICE
            // rejects prices for any policy ID that has no row here.
            return
            "CREATE PROCEDURE ONEX.NEWEDITPRICINGPOLICY (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @NID INT OUTPUT) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @T TABLE (ID INT);" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET @NID = 0;" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   IF @ID = 0" +
            "   BEGIN" +
            "     SELECT ID FROM ONEX.PRICINGPOLICY WHERE NAME = @NAME;" +
            "     IF @@ROWCOUNT > 0" +
            "     BEGIN" +
            "       SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "     INSERT INTO ONEX.PRICINGPOLICY (NAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME);" +
            "     SELECT @NID = ID FROM @T;" +
            "   END;" +
            "   ELSE" +
            "   BEGIN" +
            "     SELECT ID FROM ONEX.PRICINGPOLICY WHERE NAME = @NAME AND ID != @ID;" +
            "     IF @@ROWCOUNT > 0" +
            "     BEGIN" +
            "       SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "     UPDATE ONEX.PRICINGPOLICY SET NAME = @NAME WHERE ID = @ID;" +
            "     IF @@ROWCOUNT = 0" +
            "     BEGIN" +
            "       SET @ERROR = 'Pricing Policy\nis not available now !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "   END;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        public static string UpdatePrices()
        {
            // When only one of cost and MRP is passed, the other is read back from the batch, so
            // both values are current before pricing. Base 'C' marks up cost: COSTRATE 80 and
            // PERCENTA 25 give 80 + 80*25/100 = 100. Base 'M' adds a share of the margin, MRP
            // minus cost: cost 80, MRP 120 and PERCENTA 50 give 80 + 40*50/100 = 100. A negative
            // margin, a zero cost, a PRICETABLE of 0 or another base keeps the old rates. A
            // recomputation overwrites any SRATE written earlier in the same call.
            return
            "CREATE PROCEDURE ONEX.UPDATEPRICES (@GOODS INT, @BATCH INT, @CATEGORY INT, @SRATE DECIMAL(18,4), @PRATE DECIMAL(18,4), @COST DECIMAL(18,4), @MRP DECIMAL(18,4)) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @COSTRATE DECIMAL (18,4) = 0;" +
            " DECLARE @MRPRATE DECIMAL (18,4) = 0;" +
            " DECLARE @PCT INT;" +
            " DECLARE @BASE CHAR(1);" +
            " DECLARE @PA DECIMAL (18,4);" +
            " DECLARE @PB DECIMAL (18,4);" +
            " DECLARE @PC DECIMAL (18,4);" +
            " DECLARE @PD DECIMAL (18,4);" +
            " DECLARE @MARGIN DECIMAL (18,4);" +
            " DECLARE @SUCCESS CHAR(1) = 'N';" +
            " DECLARE @RATEA DECIMAL (18,4) = 0;" +
            " DECLARE @RATEB DECIMAL (18,4) = 0;" +
            " DECLARE @RATEC DECIMAL (18,4) = 0;" +
            " DECLARE @RATED DECIMAL (18,4) = 0;" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   IF @SRATE > 0" +
            "   BEGIN" +
            "     IF @CATEGORY = 1" +
            "     BEGIN" +
            "       UPDATE ONEX.BATCH SET SRATEA = @SRATE WHERE ID = @BATCH;" +
            "     END;" +
            "     IF @CATEGORY = 2" +
            "     BEGIN" +
            "       UPDATE ONEX.BATCH SET SRATEB = @SRATE WHERE ID = @BATCH;" +
            "     END;" +
            "     IF @CATEGORY = 3" +
            "     BEGIN" +
            "       UPDATE ONEX.BATCH SET SRATEC = @SRATE WHERE ID = @BATCH;" +
            "     END;" +
            "     IF @CATEGORY = 4" +
            "     BEGIN" +
            "       UPDATE ONEX.BATCH SET SRATED = @SRATE WHERE ID = @BATCH;" +
            "     END;" +
            "   END;" +
            "   IF @PRATE > 0" +
            "   BEGIN" +
            "     UPDATE ONEX.BATCH SET PRATE = @PRATE WHERE ID = @BATCH;" +
            "   END;" +
            "   IF @COST > 0 OR @MRP > 0" +
            "   BEGIN" +
            "     IF @COST > 0" +
            "     BEGIN" +
            "       UPDATE ONEX.BATCH SET COSTRATE = @COST WHERE ID = @BATCH;" +
            "       SELECT @MRPRATE = MRP FROM ONEX.BATCH WHERE ID = @BATCH;" +
            "       SET @COSTRATE = @COST;" +
            "    END;" +
            "     IF @MRP > 0" +
            "     BEGIN" +
            "       UPDATE ONEX.BATCH SET MRP = @MRP WHERE ID = @BATCH;" +
            "       SELECT @COSTRATE = COSTRATE FROM ONEX.BATCH WHERE ID = @BATCH;" +
            "       SET @MRPRATE = @MRP;" +
            "    END;" +
            "     SELECT @PCT = PRICETABLE FROM ONEX.GOODS WHERE ID = @GOODS;" +
            "     IF @PCT > 0" +
            "     BEGIN" +
            "       SELECT @BASE = BASE, @PA = PERCENTA, @PB = PERCENTB, @PC = PERCENTC, @PD = PERCENTD FROM ONEX.PRICETABLE WHERE ID = @PCT;" +
            "       IF @BASE = 'C' AND @COSTRATE > 0" +
            "       BEGIN" +
            "         SET @RATEA = @COSTRATE + ((@COSTRATE * @PA) / 100);" +
            "         SET @RATEB = @COSTRATE + ((@COSTRATE * @PB) / 100);" +
            "         SET @RATEC = @COSTRATE + ((@COSTRATE * @PC) / 100);" +
            "         SET @RATED = @COSTRATE + ((@COSTRATE * @PD) / 100);" +
            "         SET @SUCCESS = 'Y';" +
            "       END;" +
            "       IF @BASE = 'M' AND @COSTRATE > 0 AND @MRPRATE > 0" +
            "       BEGIN" +
            "         SET @MARGIN = @MRPRATE - @COSTRATE;" +
            "         IF @MARGIN >= 0" +
            "         BEGIN" +
            "           SET @RATEA = @COSTRATE + ((@MARGIN * @PA) / 100);" +
            "           SET @RATEB = @COSTRATE + ((@MARGIN * @PB) / 100);" +
            "           SET @RATEC = @COSTRATE + ((@MARGIN * @PC) / 100);" +
            "           SET @RATED = @COSTRATE + ((@MARGIN * @PD) / 100);" +
            "           SET @SUCCESS = 'Y';" +
            "         END;" +
            "       END;" +
            "       IF @SUCCESS = 'Y'" +
            "       BEGIN" +
            "         UPDATE ONEX.BATCH SET SRATEA = @RATEA, SRATEB = @RATEB, SRATEC = @RATEC, SRATED = @RATED WHERE ID = @BATCH;" +
            "       END;" +
            "     END;" +
            "   END;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.NEWEDITMUREASON, which inserts or renames a row of
        /// ONEX.MACHINEUSEREASON by the same rules as NEWEDITPRICINGPOLICY, except that no new ID
        /// is returned.
        /// </summary>
        public static string NewEditMUReason()
        {
            // With an @ID of 0, an existing name raises error 99999 and nothing is inserted. With
            // any other @ID, the name must not belong to another row, and an ID that matches no
            // row raises 'Reason is not available now !'. The CATCH block rolls back and rethrows,
            // so the caller receives the message text as a SQL error.
            return
            "CREATE PROCEDURE ONEX.NEWEDITMUREASON (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50)) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   IF @ID = 0" +
            "   BEGIN" +
            "     SELECT ID FROM ONEX.MACHINEUSEREASON WHERE NAME = @NAME;" +
            "     IF @@ROWCOUNT > 0" +
            "     BEGIN" +
            "       SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "     INSERT INTO ONEX.MACHINEUSEREASON (NAME) VALUES (@NAME);" +
            "   END;" +
            "   ELSE" +
            "   BEGIN" +
            "     SELECT ID FROM ONEX.MACHINEUSEREASON WHERE NAME = @NAME AND ID != @ID;" +
            "     IF @@ROWCOUNT > 0" +
            "     BEGIN" +
            "       SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "     UPDATE ONEX.MACHINEUSEREASON SET NAME = @NAME WHERE ID = @ID;" +
            "     IF @@ROWCOUNT = 0" +
            "     BEGIN" +
            "       SET @ERROR = 'Reason is not available now !';" +
            "       THROW @ENO, @ERROR, 51;" +
            "     END;" +
            "   END;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

        /// <summary>
        /// Returns the definition of ONEX.UPDATEPRODUCTION, which marks a production order as
        /// calculated with its produced quantity and amount. On request, it also passes the unit
        /// rate to a goods item's cost through ONEX.UPDATEGOODSCOST.
        /// </summary>
        public static string UpdateProduction()
        {
            // The order row is updated first, and if @ID matches nothing, error 99999 is raised
            // and nothing else runs. Only @UPDATE 'Y' touches cost. A @BATCH of 0 falls back to
            // the goods item's DEFBATCH, then to its highest BATCH ID. If neither exists, the cost
            // update is skipped but the order change still commits. Example: @BATCH 0, DEFBATCH 0
            // and batches 12 and 15 pick 15.
            return
            "CREATE PROCEDURE ONEX.UPDATEPRODUCTION (@OPERATOR INT, @SESSION INT, @ID INT, @QUANTITY DECIMAL(18,4), @AMOUNT DECIMAL(18,4), @UPDATE CHAR(1), @GOODS INT, @BATCH INT, @RATE DECIMAL(18,4)) AS" +
            " SET NOCOUNT ON;" +
            " SET XACT_ABORT ON;" +
            " DECLARE @ENO INT = 99999;" +
            " DECLARE @ERROR VARCHAR(200);" +
            " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY" +
            "   BEGIN TRANSACTION;" +
            "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
            "   UPDATE ONEX.PRODUCTION SET CALCULATED = 'Y', PQUANTITY = @QUANTITY, PAMOUNT = @AMOUNT WHERE ID = @ID;" +
            "   IF @@ROWCOUNT = 0" +
            "   BEGIN" +
            "     SET @ERROR = 'Production Order\nis not available now !';" +
            "     THROW @ENO, @ERROR, 51;" +
            "   END;" +
            "   IF @UPDATE = 'Y'" +
            "   BEGIN" +
            "     IF @BATCH = 0" +
            "     BEGIN" +
            "       SELECT @BATCH = DEFBATCH FROM ONEX.GOODS WHERE ID = @GOODS;" +
            "       SET @BATCH = COALESCE(@BATCH, 0);" +
            "       IF @BATCH = 0" +
            "       BEGIN" +
            "         SELECT @BATCH = MAX(ID) FROM ONEX.BATCH WHERE GOODS = @GOODS;" +
            "       END;" +
            "       SET @BATCH = COALESCE(@BATCH, 0);" +
            "     END;" +
            "     IF @BATCH > 0" +
            "     BEGIN" +
            "       EXEC ONEX.UPDATEGOODSCOST @GOODS, @BATCH, @RATE;" +
            "     END;" +
            "   END;" +
            "   COMMIT TRANSACTION;" +
            " END TRY" +
            " BEGIN CATCH" +
            "   IF @@TRANCOUNT > 0" +
            "   BEGIN" +
            "     ROLLBACK TRANSACTION;" +
            "   END;" +
            "   THROW;" +
            " END CATCH;" +
            " RETURN;";
        }

    }
}
