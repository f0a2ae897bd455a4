/*
 * Builds, as plain strings, the T-SQL CREATE PROCEDURE scripts for ONEX stored procedures that
 * add, edit and delete subdocuments, payment terms, consultants, goods movement types and points
 * card holders, store points card settings, rewrite a short address and change a card date. Each
 * method appends fixed fragments to a StringBuilder and returns the joined text; the methods take
 * no input, share no state and can be called in any order. Every generated procedure has the same
 * frame: a serializable transaction, a session check through ONEX.VALIDATESESSION, the work
 * itself, a commit, and on any error a rollback followed by a rethrow to the caller. The
 * new-or-edit procedures insert when @ID is 0 and hand back the new ID through @NID, otherwise
 * they update the row with that ID, and every delete procedure records its action through
 * ONEX.LOGMESSAGE.
 */
using System;
using System.Text;

namespace Dorleno
{
    public static partial class AuxiliarySQL
    {
        #region SubDocument

        public static string NewEditSubdocument()
        {
            StringBuilder oBuilder = new StringBuilder();

            // Each fragment ends in a space, so the joined script keeps its tokens apart; dropping
            // a trailing space would fuse the last word of one fragment with the first word of the
            // next and break the procedure text.
            oBuilder.Append("CREATE PROCEDURE ONEX.NEWEDITSUBDOCUMENT ");
            oBuilder.Append("(@OPERATOR INT, @SESSION INT, @ID INT, @DOCUMENT INT, @NAME VARCHAR(100), @SHORTNAME VARCHAR(10), @ACTIVE CHAR(1), @SERIES INT, ");
            oBuilder.Append("@AUTONEW CHAR(1), @ROLE INT, @LOCKED CHAR(1), @MAINACCOUNT INT, @TYPE CHAR(1), @GOODSTYPE CHAR(1), @CAPITAL CHAR(1), ");
            oBuilder.Append("@TRADING CHAR(1), @INVENTORY CHAR(1), @NEGATIVE CHAR(1), @EXPIRED CHAR(1), @NOSTOCK CHAR(1), @EXPIRYWARN INT, ");
            oBuilder.Append("@EXPIRYSTOP INT, @LIMIT DECIMAL(18,4), @STOCK CHAR(1), @PRINTONSAVE CHAR(1), @PRINTFORM INT, @CHOOSEFORM CHAR(1), ");
            oBuilder.Append("@INVOICETYPE INT, @SUPPLYTYPE INT, @REGISTERED CHAR(1), @RELATION INT, @COUNTRYTYPE INT, @TAXABLE CHAR(1), ");
            oBuilder.Append("@EXEMPTED CHAR(1), @ZERORATED CHAR(1), @RCM CHAR(1), @ITC CHAR(1), @CESS CHAR(1), @SPLCESS CHAR(1), @NAVCESS CHAR(1), ");
            oBuilder.Append("@AMOUNTPOST CHAR(1), @TAXPOST CHAR(1), @DAILYLIMIT CHAR(1), @TAXFREE CHAR(1), @INOUT CHAR(1), @TOURIST CHAR(1), @MAINTAX INT, ");
            oBuilder.Append("@ALTTAX CHAR(1), @AUTOTAX CHAR(1), @LINKACCOUNT INT, @UNIT CHAR(1), @QUANTITY DECIMAL(18,4), @BARCODE CHAR(1), ");
            oBuilder.Append("@REPEAT CHAR(1), @DISCOUNT DECIMAL(18,4), @ROUNDOFF CHAR(1), @MOVETONEW INT, @MOVETONAME INT, @MOVETOQUANTITY INT, @MOVETORATE INT, ");
            // @NID is the only value the procedure returns: the new row's ID after an insert, 0
            // after an edit.
            oBuilder.Append("@NOSTOCKUPDATE CHAR(1), @NARRATION INT, @PRICECATEGORY INT, @MESSAGE VARCHAR(50), @ACCOUNTGROUP INT, @NID INT OUTPUT) AS ");
            // NOCOUNT stops the "rows affected" messages after each statement; it does not change
            // @@ROWCOUNT, which the checks below rely on.
            oBuilder.Append("SET NOCOUNT ON; ");
            // With XACT_ABORT on, a runtime error in any statement ends the transaction and moves
            // control to CATCH instead of letting later statements run on a partial change.
            oBuilder.Append("SET XACT_ABORT ON; ");
            // Table variable that catches the ID emitted by OUTPUT INSERTED.ID, since OUTPUT
            // cannot assign straight into a scalar variable.
            oBuilder.Append("DECLARE @T TABLE (ID INT); ");
            // Error number used by every THROW below; THROW needs a number of at least 50000, and
            // the 51 passed with it is the error state.
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("DECLARE @LOGMESSAGE VARCHAR(200); ");
            // Set before any work so that the edit path, which never assigns @NID again, reports 0
            // rather than whatever the caller passed in.
            oBuilder.Append("SET @NID = 0; ");
            // Under SERIALIZABLE the rows and ranges read by the duplicate-name lookup stay locked
            // until commit, so another transaction cannot insert the same name between the check
            // and the insert or update.
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            // The session check runs inside the transaction, so an error it raises lands in CATCH
            // and the procedure changes nothing.
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            oBuilder.Append("  IF @ID = 0 ");
            oBuilder.Append("  BEGIN ");
            // @@ROWCOUNT after this lookup tells whether any subdocument already carries the name;
            // a count above 0 aborts the insert.
            oBuilder.Append("    SELECT ID FROM ONEX.SUBDOCUMENT WHERE NAME = @NAME; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            // For a name such as Retail the caller gets "Retail", a carriage return and line feed,
            // then "already exists !"; a 100-character name still fits the 200-character @ERROR.
            oBuilder.Append("      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            // The column list and the VALUES list below must stay in the same order and count.
            // Three parameters land in columns with other names: @EXPIRED goes to EXPIREDBATCH,
            // @NOSTOCK to NOSTOCKBATCH, and @NOSTOCKUPDATE to the NOSTOCK column.
            oBuilder.Append("    INSERT INTO ONEX.SUBDOCUMENT (DOCUMENT, NAME, SHORTNAME, ACTIVE, SERIES, AUTONEW, ROLE, LOCKED, MAINACCOUNT, TYPE, GOODSTYPE, CAPITAL, ");
            oBuilder.Append("    TRADING, INVENTORY, NEGATIVE, EXPIREDBATCH, NOSTOCKBATCH, EXPIRYWARN, EXPIRYSTOP, LIMIT, STOCK, PRINTONSAVE, PRINTFORM, CHOOSEFORM, INVOICETYPE, ");
            oBuilder.Append("    SUPPLYTYPE, REGISTERED, RELATION, COUNTRYTYPE, ");
            oBuilder.Append("    TAXABLE, EXEMPTED, ZERORATED, RCM, ITC, CESS, SPLCESS, NAVCESS, AMOUNTPOST, TAXPOST, DAILYLIMIT, TAXFREE, INOUT, TOURIST, MAINTAX, ");
            oBuilder.Append("    ALTTAX, AUTOTAX, LINKACCOUNT, UNIT, QUANTITY, BARCODE, REPEAT, DISCOUNT, ROUNDOFF, MOVETONEW, MOVETONAME, MOVETOQUANTITY, MOVETORATE, ");
            oBuilder.Append("    NOSTOCK, NARRATION, PRICECATEGORY, MESSAGE, ACCOUNTGROUP) OUTPUT INSERTED.ID INTO @T VALUES ");
            oBuilder.Append("    (@DOCUMENT, @NAME, @SHORTNAME, @ACTIVE, @SERIES, @AUTONEW, @ROLE, @LOCKED, @MAINACCOUNT, @TYPE, @GOODSTYPE, @CAPITAL, @TRADING, @INVENTORY, ");
            oBuilder.Append("    @NEGATIVE, @EXPIRED, @NOSTOCK, @EXPIRYWARN, @EXPIRYSTOP, @LIMIT, @STOCK, @PRINTONSAVE, @PRINTFORM, @CHOOSEFORM, @INVOICETYPE, @SUPPLYTYPE, @REGISTERED, ");
            oBuilder.Append("    @RELATION, @COUNTRYTYPE, ");
            oBuilder.Append("    @TAXABLE, @EXEMPTED, @ZERORATED, @RCM, @ITC, @CESS, @SPLCESS, @NAVCESS, @AMOUNTPOST, @TAXPOST, @DAILYLIMIT, @TAXFREE, @INOUT, @TOURIST, @MAINTAX, ");
            oBuilder.Append("    @ALTTAX, @AUTOTAX, @LINKACCOUNT, @UNIT, @QUANTITY, @BARCODE, @REPEAT, @DISCOUNT, @ROUNDOFF, @MOVETONEW, @MOVETONAME, @MOVETOQUANTITY, ");
            oBuilder.Append("    @MOVETORATE, @NOSTOCKUPDATE, @NARRATION, @PRICECATEGORY, @MESSAGE, @ACCOUNTGROUP); ");
            // @T holds exactly one row here because the insert added one row, so @NID receives
            // that row's ID.
            oBuilder.Append("    SELECT @NID = ID FROM @T; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  ELSE ");
            oBuilder.Append("  BEGIN ");
            // The edit check leaves out the row being edited, so saving a subdocument under its
            // own unchanged name passes while taking another row's name fails.
            oBuilder.Append("    SELECT ID FROM ONEX.SUBDOCUMENT WHERE NAME = @NAME AND ID != @ID; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            // DOCUMENT is set only on insert; an edit never moves a subdocument to another
            // document. The same column mapping as the insert applies: @EXPIRED to EXPIREDBATCH,
            // @NOSTOCK to NOSTOCKBATCH, @NOSTOCKUPDATE to NOSTOCK.
            oBuilder.Append("    UPDATE ONEX.SUBDOCUMENT SET NAME = @NAME, SHORTNAME = @SHORTNAME, ACTIVE = @ACTIVE, SERIES = @SERIES, AUTONEW = @AUTONEW, ROLE = @ROLE, ");
            oBuilder.Append("    LOCKED = @LOCKED, MAINACCOUNT = @MAINACCOUNT, TYPE = @TYPE, GOODSTYPE = @GOODSTYPE, CAPITAL = @CAPITAL, TRADING = @TRADING, INVENTORY = @INVENTORY, ");
            oBuilder.Append("    NEGATIVE = @NEGATIVE, EXPIREDBATCH = @EXPIRED, NOSTOCKBATCH = @NOSTOCK, EXPIRYWARN = @EXPIRYWARN, EXPIRYSTOP = @EXPIRYSTOP, ");
            oBuilder.Append("    LIMIT = @LIMIT, STOCK = @STOCK, ");
            oBuilder.Append("    PRINTONSAVE = @PRINTONSAVE, PRINTFORM = @PRINTFORM, ");
            oBuilder.Append("    CHOOSEFORM = @CHOOSEFORM, INVOICETYPE = @INVOICETYPE, SUPPLYTYPE = @SUPPLYTYPE, REGISTERED = @REGISTERED, RELATION = @RELATION, ");
            oBuilder.Append("    COUNTRYTYPE = @COUNTRYTYPE, TAXABLE = @TAXABLE, EXEMPTED = @EXEMPTED, ZERORATED = @ZERORATED, RCM = @RCM, ITC = @ITC, CESS = @CESS, ");
            oBuilder.Append("    SPLCESS = @SPLCESS, NAVCESS = @NAVCESS, ");
            oBuilder.Append("    AMOUNTPOST = @AMOUNTPOST, TAXPOST = @TAXPOST, DAILYLIMIT = @DAILYLIMIT, TAXFREE = @TAXFREE, INOUT = @INOUT, ");
            oBuilder.Append("    TOURIST = @TOURIST, MAINTAX = @MAINTAX, ALTTAX = @ALTTAX, AUTOTAX = @AUTOTAX, LINKACCOUNT = @LINKACCOUNT, UNIT = @UNIT, QUANTITY = @QUANTITY, ");
            oBuilder.Append("    BARCODE = @BARCODE, REPEAT = @REPEAT, DISCOUNT = @DISCOUNT, ROUNDOFF = @ROUNDOFF, MOVETONEW = @MOVETONEW, MOVETONAME = @MOVETONAME, ");
            oBuilder.Append("    MOVETOQUANTITY = @MOVETOQUANTITY, MOVETORATE = @MOVETORATE, NOSTOCK = @NOSTOCKUPDATE, NARRATION = @NARRATION, PRICECATEGORY = @PRICECATEGORY, ");
            oBuilder.Append("    MESSAGE = @MESSAGE, ACCOUNTGROUP = @ACCOUNTGROUP WHERE ID = @ID; ");
            // A count of 0 means no row has this ID, for example because it was deleted after the
            // caller loaded it; throwing rolls back and reports that instead of silently saving
            // nothing.
            oBuilder.Append("    IF @@ROWCOUNT = 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = 'Subdocument is not available now !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("  END; ");
            // Runs after both branches, so inserts and edits are logged alike. For name Retail
            // with @NEGATIVE 'Y' the text is "Subdocument : Retail : Negative Stock : Allowed";
            // any other value, NULL included, yields "Disallowed".
            oBuilder.Append("  SET @LOGMESSAGE = 'Subdocument : ' + @NAME + ' : Negative Stock : ' + IIF(@NEGATIVE = 'Y', 'Allowed', 'Disallowed'); ");
            oBuilder.Append("  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @LOGMESSAGE; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            // Rolls back only while a transaction is still open, because ROLLBACK with none open
            // raises an error of its own that would hide the first one.
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            // THROW without arguments rethrows the caught error with its original number, message
            // and state, so the caller sees the 99999 messages built above unchanged.
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        /// <summary>
        /// Returns the script for ONEX.DELETESUBDOCUMENT, which deletes a subdocument and its
        /// property list rows only when no transaction refers to it, then logs the deletion.
        /// </summary>
        public static string DeleteSubDocument()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.DELETESUBDOCUMENT (@OPERATOR INT, @SESSION INT, @ID INT) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("DECLARE @NAME VARCHAR(100); ");
            oBuilder.Append("DECLARE @MESSAGE VARCHAR(200); ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            // Reading the name first serves two ends: @@ROWCOUNT shows whether the ID exists, and
            // the name is needed for the error and log texts below.
            oBuilder.Append("  SELECT @NAME = NAME FROM ONEX.SUBDOCUMENT WHERE ID = @ID; ");
            oBuilder.Append("  IF @@ROWCOUNT = 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    SET @ERROR = 'Subdocument is not available now !'; ");
            oBuilder.Append("    THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("  END; ");
            // The message is built before the usage test so the THROW inside the IF only has to
            // raise it; for Retail it reads "Retail", line break, "Can not delete this
            // Subdocument.", line break, "Some transactions use it !", about 160 characters at
            // most.
            oBuilder.Append("  SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Can not delete this Subdocument.' + CHAR(13) + CHAR(10) + 'Some transactions use it !'; ");
            // A subdocument still named by any ONEX.TRANS row is kept; deleting it would leave
            // those transactions pointing at an ID that no longer exists.
            oBuilder.Append("  IF EXISTS (SELECT TOP(1) ID FROM ONEX.TRANS WHERE SUBDOCUMENT = @ID) ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("  END; ");
            // The subdocument row and its ONEX.PROPERTYLIST rows go in the same transaction, so a
            // failure in either leaves both in place.
            oBuilder.Append("  DELETE FROM ONEX.SUBDOCUMENT WHERE ID = @ID; ");
            oBuilder.Append("  DELETE FROM ONEX.PROPERTYLIST WHERE SUBDOCUMENT = @ID; ");
            // Logged only after both deletes have succeeded, inside the same transaction, so the
            // log entry rolls back together with the deletion.
            oBuilder.Append("  SET @MESSAGE = 'Deleted Subdocument : ' + @NAME; ");
            oBuilder.Append("  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        #endregion

        #region CmnCreatePointsCards

        /// <summary>
        /// Returns the script for ONEX.UPDATECARDSETTING, which writes the points card parameters
        /// into named rows of ONEX.SETTING in one transaction and logs nothing.
        /// </summary>
        public static string UpdateCardSetting()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.UPDATECARDSETTING (@OPERATOR INT, @SESSION INT, @CARDBASE CHAR(1), @DISCOUNT DECIMAL(18,4), @ADDDISCOUNT CHAR(1), @CARDFACTOR DECIMAL(18,4), ");
            oBuilder.Append("@CARDPRICE INT, @CARDPOINTS DECIMAL(18,4), @CARDAMOUNT DECIMAL(18,4)) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            // Each setting row keeps its value in the column that matches its kind: CHARVALUE,
            // DECIMALVALUE, BOOLEANVALUE or INTEGERVALUE. These five UPDATEs assume their rows
            // exist; if one is missing, the UPDATE matches no row and the value is dropped without
            // an error.
            oBuilder.Append("  UPDATE ONEX.SETTING SET CHARVALUE = @CARDBASE WHERE PROPERTY = 'CardBase'; ");
            oBuilder.Append("  UPDATE ONEX.SETTING SET DECIMALVALUE = @DISCOUNT WHERE PROPERTY = 'CardDiscount'; ");
            oBuilder.Append("  UPDATE ONEX.SETTING SET BOOLEANVALUE = @ADDDISCOUNT WHERE PROPERTY = 'AddDiscount'; ");
            oBuilder.Append("  UPDATE ONEX.SETTING SET DECIMALVALUE = @CARDFACTOR WHERE PROPERTY = 'CardFactor'; ");
            oBuilder.Append("  UPDATE ONEX.SETTING SET INTEGERVALUE = @CARDPRICE WHERE PROPERTY = 'CardPrice'; ");
            // Unlike the five settings above, CardPoints and CardAmount are created on demand with
            // type 'M' and no value, then filled by the UPDATE after them. The selected column
            // does not matter, only whether a row exists.
            oBuilder.Append("  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CardPoints') ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    INSERT INTO ONEX.SETTING (PROPERTY, TYPE) VALUES ('CardPoints','M'); ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  UPDATE ONEX.SETTING SET DECIMALVALUE = @CARDPOINTS WHERE PROPERTY = 'CardPoints'; ");
            oBuilder.Append("  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CardAmount') ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    INSERT INTO ONEX.SETTING (PROPERTY, TYPE) VALUES ('CardAmount','M'); ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  UPDATE ONEX.SETTING SET DECIMALVALUE = @CARDAMOUNT WHERE PROPERTY = 'CardAmount'; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        #endregion

        #region Payment Term Master
        public static string NewEditPaymentTerm()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.NEWEDITPAYMENTTERM (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @NID INT OUTPUT) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @T TABLE (ID INT); ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("SET @NID = 0; ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            oBuilder.Append("  IF @ID = 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    SELECT ID FROM ONEX.PAYMENTTERM WHERE NAME = @NAME; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("    INSERT INTO ONEX.PAYMENTTERM (NAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME); ");
            oBuilder.Append("    SELECT @NID = ID FROM @T; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  ELSE ");
            oBuilder.Append("  BEGIN ");
            // Excluding the edited row lets a term be saved under its own name, while a name held
            // by any other term aborts the edit.
            oBuilder.Append("    SELECT ID FROM ONEX.PAYMENTTERM WHERE NAME = @NAME AND ID != @ID; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            // Only the name is stored for a payment term, so an edit with an unchanged name still
            // counts one row and passes the not-found check below.
            oBuilder.Append("    UPDATE ONEX.PAYMENTTERM SET NAME = @NAME WHERE ID = @ID; ");
            oBuilder.Append("    IF @@ROWCOUNT = 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = 'Payment Term is not available now !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        /// <summary>
        /// Returns the script for ONEX.DELETEPAYMENTTERM, which removes a payment term, sets the
        /// term of every account that used it back to 0, and logs the deletion.
        /// </summary>
        public static string DeletePaymentTerm()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.DELETEPAYMENTTERM (@OPERATOR INT, @SESSION INT, @ID INT) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("DECLARE @MESSAGE VARCHAR(200); ");
            oBuilder.Append("DECLARE @NAME VARCHAR(100); ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            // The lookup both proves the ID exists and captures the name for the log text; a
            // missing ID aborts before anything is deleted.
            oBuilder.Append("  SELECT @NAME = NAME FROM ONEX.PAYMENTTERM WHERE ID = @ID; ");
            oBuilder.Append("  IF @@ROWCOUNT = 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    SET @ERROR = 'Payment Term is not available now !'; ");
            oBuilder.Append("    THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("  END; ");
            // There is no usage check here: accounts that refer to the term are reset to 0 in the
            // same transaction instead, so the delete and the reset commit or roll back together.
            oBuilder.Append("  DELETE FROM ONEX.PAYMENTTERM WHERE ID = @ID; ");
            oBuilder.Append("  UPDATE ONEX.ACCOUNTINFO SET PAYMENTTERM = 0 WHERE PAYMENTTERM = @ID ");
            oBuilder.Append("  SET @MESSAGE = 'Deleted Payment Term : ' + @NAME; ");
            oBuilder.Append("  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }
        #endregion
        #region Short Address

        /// <summary>
        /// Returns the script for ONEX.SHORTADDRESSWRITE, which overwrites every field of an
        /// existing short address; it never inserts, so the address must already exist.
        /// </summary>
        public static string ShortAddressWrite()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.SHORTADDRESSWRITE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @COMPANY VARCHAR(100), @ADDRESSA VARCHAR(100), ");
            oBuilder.Append("@ADDRESSB VARCHAR(100), @CITY VARCHAR(50), @STATE INT, @STATENAME VARCHAR(50), @COUNTRY INT, @PIN VARCHAR(10), @PHONE VARCHAR(50), @MOBILE VARCHAR(50), @EMAIL VARCHAR(100)) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            oBuilder.Append("  UPDATE ONEX.SHORTADDRESS SET NAME = @NAME, COMPANY = @COMPANY, ADDRESSA = @ADDRESSA, ADDRESSB = @ADDRESSB, CITY = @CITY, STATE = @STATE, ");
            // SOUNDEXCODE is recomputed from the new name on every write so that the stored
            // sound-alike code never falls out of step with NAME.
            oBuilder.Append("  STATENAME = @STATENAME, COUNTRY = @COUNTRY, PIN = @PIN, PHONE = @PHONE, MOBILE = @MOBILE, EMAIL = @EMAIL, SOUNDEXCODE = SOUNDEX(@NAME) WHERE ID = @ID; ");
            // No row with this ID means nothing was written; the THROW passes its message as a
            // literal, so this procedure declares no variable for it.
            oBuilder.Append("  IF @@ROWCOUNT = 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    THROW @ENO, 'Address is not available now !', 51; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        #endregion

        #region Consultant Master

        public static string NewEditConsultant()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.NEWEDITCONSULTANT (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @PROFESSION VARCHAR(100), @ACTIVE CHAR(1), @NID INT OUTPUT) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @T TABLE (ID INT); ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("SET @NID = 0; ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            oBuilder.Append("  IF @ID = 0 ");
            oBuilder.Append("  BEGIN ");
            // A name already in ONEX.CONSULTANT aborts the insert; the serializable transaction
            // holds this check until commit.
            oBuilder.Append("    SELECT ID FROM ONEX.CONSULTANT WHERE NAME = @NAME; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            // OUTPUT hands the new ID to @T, from which @NID is read on the next line.
            oBuilder.Append("    INSERT INTO ONEX.CONSULTANT (NAME, PROFESSION, ACTIVE) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @PROFESSION, @ACTIVE); ");
            oBuilder.Append("    SELECT @NID = ID FROM @T; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  ELSE ");
            oBuilder.Append("  BEGIN ");
            // The edited consultant's own row is left out, so only a name held by another
            // consultant counts as a duplicate.
            oBuilder.Append("    SELECT ID FROM ONEX.CONSULTANT WHERE NAME = @NAME AND ID != @ID; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("    UPDATE ONEX.CONSULTANT SET NAME = @NAME, PROFESSION = @PROFESSION, ACTIVE = @ACTIVE WHERE ID = @ID; ");
            oBuilder.Append("    IF @@ROWCOUNT = 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = 'Consultant is not available now !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        /// <summary>
        /// Returns the script for ONEX.DELETECONSULTANT, which removes a consultant, sets the
        /// consultant of every transaction that named it back to 0, and logs the deletion.
        /// </summary>
        public static string DeleteConsultant()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.DELETECONSULTANT (@OPERATOR INT, @SESSION INT, @ID INT) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("DECLARE @NAME VARCHAR(100); ");
            oBuilder.Append("DECLARE @MESSAGE VARCHAR(200); ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            oBuilder.Append("  SELECT @NAME = NAME FROM ONEX.CONSULTANT WHERE ID = @ID; ");
            oBuilder.Append("  IF @@ROWCOUNT = 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    SET @ERROR = 'Consultant is not available now !'; ");
            oBuilder.Append("    THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("  END; ");
            // Transactions are not checked first; their consultant reference is cleared to 0 in
            // the same transaction, so none is left pointing at the deleted ID.
            oBuilder.Append("  DELETE FROM ONEX.CONSULTANT WHERE ID = @ID; ");
            oBuilder.Append("  UPDATE ONEX.TRANS SET CONSULTANT = 0 WHERE CONSULTANT = @ID; ");
            oBuilder.Append("  SET @MESSAGE = 'Deleted Consultant : ' + @NAME; ");
            oBuilder.Append("  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        #endregion

        #region Goodsmovement type master

        public static string NewEditMovement()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.NEWEDITMOVEMENT (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @NID INT OUTPUT) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @T TABLE (ID INT); ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("SET @NID = 0; ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            oBuilder.Append("  IF @ID = 0 ");
            oBuilder.Append("  BEGIN ");
            // A name already present among movement types stops the insert before any row is
            // written.
            oBuilder.Append("    SELECT ID FROM ONEX.MOVEMENTTYPE WHERE NAME = @NAME; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("    INSERT INTO ONEX.MOVEMENTTYPE (NAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME); ");
            oBuilder.Append("    SELECT @NID = ID FROM @T; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  ELSE ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    SELECT ID FROM ONEX.MOVEMENTTYPE WHERE NAME = @NAME AND ID != @ID; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("    UPDATE ONEX.MOVEMENTTYPE SET NAME = @NAME WHERE ID = @ID; ");
            oBuilder.Append("    IF @@ROWCOUNT = 0 ");
            oBuilder.Append("    BEGIN ");
            // The C# escape \n puts a real line feed inside this SQL literal, so this message
            // breaks after "Type" with a single LF, while the duplicate-name messages use CHAR(13)
            // + CHAR(10).
            oBuilder.Append("      SET @ERROR = 'Goods Movement Type\nis not available now !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        /// <summary>
        /// Returns the script for ONEX.DELETEMOVEMENT, which removes a goods movement type, sets
        /// the type of every transaction that used it back to 0, and logs the deletion.
        /// </summary>
        public static string DeleteMovement()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.DELETEMOVEMENT (@OPERATOR INT, @SESSION INT, @ID INT) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("DECLARE @MESSAGE VARCHAR(200); ");
            oBuilder.Append("DECLARE @NAME VARCHAR(100); ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            oBuilder.Append("  SELECT @NAME = NAME FROM ONEX.MOVEMENTTYPE WHERE ID = @ID; ");
            oBuilder.Append("  IF @@ROWCOUNT = 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    SET @ERROR = 'Goods Movement Type\nis not available now !'; ");
            oBuilder.Append("    THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  DELETE FROM ONEX.MOVEMENTTYPE WHERE ID = @ID; ");
            // Done in the same transaction as the delete, so transactions keep their old movement
            // type if anything after this point fails.
            oBuilder.Append("  UPDATE ONEX.TRANS SET MOVEMENTTYPE = 0 WHERE MOVEMENTTYPE = @ID; ");
            oBuilder.Append("  SET @MESSAGE = 'Deleted Goods Movement Type : ' + @NAME; ");
            oBuilder.Append("  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        #endregion

        #region Points Cards

        public static string NewEditCardHolder()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.NEWEDITCARDHOLDER (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @CODE VARCHAR(20), @MOBILE VARCHAR(50), ");
            // @STATE and @COUNTRY are used only when a holder is created, to seed the new short
            // address; an edit leaves the linked address untouched.
            oBuilder.Append("@TIN VARCHAR(20), @DATE DATETIME, @ACTIVE CHAR(1), @STATE INT, @COUNTRY INT, @PEOPLE INT, @CHFACTOR DECIMAL(18,4), ");
            oBuilder.Append("@NID INT OUTPUT) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @T TABLE (ID INT); ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("DECLARE @ADDRESS INT; ");
            oBuilder.Append("SET @NID = 0; ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            oBuilder.Append("  IF @ID = 0 ");
            oBuilder.Append("  BEGIN ");
            // The name is always checked, while code and mobile are checked only when supplied;
            // each failed check reports which field clashed, such as "Name", line break, the name,
            // line break, "already exists !".
            oBuilder.Append("    SELECT ID FROM ONEX.CARDHOLDER WHERE NAME = @NAME; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            // LEN ignores trailing spaces and LEN(NULL) is NULL, so an empty, all-space or NULL
            // code skips the uniqueness test and many holders may share a blank code.
            oBuilder.Append("    IF LEN(@CODE) > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SELECT ID FROM ONEX.CARDHOLDER WHERE CODE = @CODE; ");
            oBuilder.Append("      IF @@ROWCOUNT > 0 ");
            oBuilder.Append("      BEGIN ");
            oBuilder.Append("        SET @ERROR = 'Code' + CHAR(13) + CHAR(10) + @CODE + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("        THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("      END; ");
            oBuilder.Append("    END; ");
            // Same rule as the code: a blank or NULL mobile number is not checked, so only numbers
            // that are actually given must be unique.
            oBuilder.Append("    IF LEN(@MOBILE) > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SELECT ID FROM ONEX.CARDHOLDER WHERE MOBILE = @MOBILE; ");
            oBuilder.Append("      IF @@ROWCOUNT > 0 ");
            oBuilder.Append("      BEGIN ");
            oBuilder.Append("        SET @ERROR = 'Mobile Number' + CHAR(13) + CHAR(10) + @MOBILE + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("        THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("      END; ");
            oBuilder.Append("    END; ");
            // SHORTADDRESS is not part of this insert; it is filled in below once the address row
            // exists.
            oBuilder.Append("    INSERT INTO ONEX.CARDHOLDER (NAME, CODE, MOBILE, TIN, DATE, ACTIVE, PEOPLE, CHFACTOR) ");
            oBuilder.Append("    OUTPUT INSERTED.ID INTO @T VALUES ");
            oBuilder.Append("    (@NAME, @CODE, @MOBILE, @TIN, @DATE, @ACTIVE, @PEOPLE, @CHFACTOR); ");
            // @T holds just the card holder's ID at this point, which becomes the procedure's
            // output.
            oBuilder.Append("    SELECT @NID = ID FROM @T; ");
            // Clearing @T before it is reused matters: otherwise the next OUTPUT would add a
            // second row, and the assignment from @T that follows could pick up the card holder's
            // ID instead of the address ID.
            oBuilder.Append("    DELETE FROM @T; ");
            // The new address starts with only the holder's name, state and country;
            // ShortAddressWrite can fill in its other fields later.
            oBuilder.Append("    INSERT INTO ONEX.SHORTADDRESS (NAME, STATE, COUNTRY) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @STATE, @COUNTRY); ");
            oBuilder.Append("    SELECT @ADDRESS = ID FROM @T; ");
            // Links the holder to its address. An error here rolls back both inserts, so no holder
            // is left without an address and no address is left unattached.
            oBuilder.Append("    UPDATE ONEX.CARDHOLDER SET SHORTADDRESS = @ADDRESS WHERE ID = @NID; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  ELSE ");
            oBuilder.Append("  BEGIN ");
            // Each edit-time check leaves out the holder's own row, so saving a holder without
            // changing its name, code or mobile does not clash with itself.
            oBuilder.Append("    SELECT ID FROM ONEX.CARDHOLDER WHERE NAME = @NAME AND ID != @ID; ");
            oBuilder.Append("    IF @@ROWCOUNT > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("    IF LEN(@CODE) > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SELECT ID FROM ONEX.CARDHOLDER WHERE CODE = @CODE AND ID != @ID; ");
            oBuilder.Append("      IF @@ROWCOUNT > 0 ");
            oBuilder.Append("      BEGIN ");
            oBuilder.Append("        SET @ERROR = 'Code' + CHAR(13) + CHAR(10) + @CODE + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("        THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("      END; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("    IF LEN(@MOBILE) > 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SELECT ID FROM ONEX.CARDHOLDER WHERE MOBILE = @MOBILE AND ID != @ID;; ");
            oBuilder.Append("      IF @@ROWCOUNT > 0 ");
            oBuilder.Append("      BEGIN ");
            oBuilder.Append("        SET @ERROR = 'Mobile Number' + CHAR(13) + CHAR(10) + @MOBILE + CHAR(13) + CHAR(10) + 'already exists !'; ");
            oBuilder.Append("        THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("      END; ");
            oBuilder.Append("    END; ");
            // Only the card holder row is rewritten here; the linked short address keeps its own
            // name, state and country.
            oBuilder.Append("    UPDATE ONEX.CARDHOLDER SET NAME = @NAME, CODE = @CODE, MOBILE = @MOBILE, TIN = @TIN, DATE = @DATE, ACTIVE = @ACTIVE, ");
            oBuilder.Append("    PEOPLE = @PEOPLE, CHFACTOR = @CHFACTOR WHERE ID = @ID; ");
            oBuilder.Append("    IF @@ROWCOUNT = 0 ");
            oBuilder.Append("    BEGIN ");
            oBuilder.Append("      SET @ERROR = 'Points Card\nis not available now !'; ");
            oBuilder.Append("      THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("    END; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        /// <summary>
        /// Returns the script for ONEX.NEWCARDDATE, which changes only the DATE of one card holder
        /// and fails with a "not available" error when no holder has that ID.
        /// </summary>
        public static string NewCardDate()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append("CREATE PROCEDURE ONEX.NEWCARDDATE (@OPERATOR INT, @SESSION INT, @ID INT, @DATE DATETIME) AS ");
            oBuilder.Append("SET NOCOUNT ON; ");
            oBuilder.Append("SET XACT_ABORT ON; ");
            oBuilder.Append("DECLARE @ENO INT = 99999; ");
            oBuilder.Append("DECLARE @ERROR VARCHAR(200); ");
            oBuilder.Append("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ");
            oBuilder.Append("BEGIN TRY ");
            oBuilder.Append("  BEGIN TRANSACTION; ");
            oBuilder.Append("  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ");
            // Every other column of the card holder is left as it is, so this can run without
            // reloading or resending the rest of the record.
            oBuilder.Append("  UPDATE ONEX.CARDHOLDER SET DATE = @DATE WHERE ID = @ID; ");
            oBuilder.Append("  IF @@ROWCOUNT = 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    SET @ERROR = 'Points Card\nis not available now !'; ");
            oBuilder.Append("    THROW @ENO, @ERROR, 51; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  COMMIT TRANSACTION; ");
            oBuilder.Append("END TRY ");
            oBuilder.Append("BEGIN CATCH ");
            oBuilder.Append("  IF @@TRANCOUNT > 0 ");
            oBuilder.Append("  BEGIN ");
            oBuilder.Append("    ROLLBACK TRANSACTION; ");
            oBuilder.Append("  END; ");
            oBuilder.Append("  THROW; ");
            oBuilder.Append("END CATCH; ");
            oBuilder.Append("RETURN; ");

            return oBuilder.ToString();
        }

        #endregion
    }
}
