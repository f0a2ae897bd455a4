/*
 * Holds T-SQL text that creates stored procedures in the ONEX schema. They cover scheduled and
 * per-location selling prices, goods description or image records, batch attributes, GRN stock
 * counting, reorder levels and formulas, employees, coupons and tills. Each method only returns a
 * CREATE PROCEDURE string, and nothing here runs it, so the caller must execute the text against
 * the database. Every procedure uses the same frame: SET XACT_ABORT ON, a SERIALIZABLE
 * transaction, a call to ONEX.VALIDATESESSION with operator and session before any change,
 * validation errors raised with THROW 99999 state 51, and a CATCH that rolls back and rethrows.
 * SAVENEWPRICE fills ONEX.NEWPRICE, which RUNPRICEUPDATE later applies and clears, and REOFORMULA
 * sets the BREORDER flag that REOLEVELS checks.
 */
namespace Dorleno
{
    public static partial class AuxiliarySQL
    {
        #region 1.5

        public static string RunPriceUpdate()
        {
            // Rows are copied into @ROWS numbered by ROW_NUMBER over DATE and walked from SNO 1 to
            // the count, so a later-dated price for the same goods and location overwrites an
            // earlier one. Rows sharing a DATE get numbers in an order the query does not fix.
            // LOCATION 0 writes to ONEX.GOODS and to every ONEX.BATCH row of that goods; any other
            // location upserts ONEX.LOCPRICE. A rate of 0 or less leaves the stored rate
            // unchanged, except on a LOCPRICE insert, which stores all three as given. Example:
            // SRATEA 10 dated day 1, then 12 dated day 5, at location 0 leaves GOODS.SRATEA at 12.
            return @"CREATE PROCEDURE ONEX.RUNPRICEUPDATE (@OPERATOR INT, @SESSION INT, @DATE DATETIME) AS SET NOCOUNT ON;
                SET XACT_ABORT ON;
                DECLARE @COUNT INT = 0;
                DECLARE @COUNTER INT = 0;
                DECLARE @LOCATION INT = 0;
                DECLARE @GOODS INT = 0;                
                DECLARE @RATEA DECIMAL(18, 4) = 0;
                DECLARE @RATEB DECIMAL(18, 4) = 0;
                DECLARE @RATEC DECIMAL(18, 4) = 0;
                DECLARE @ROWS TABLE(SNO INT, DATE DATETIME, LOCATION INT, GOODS INT, RATEA DECIMAL(18, 4) DEFAULT 0, RATEB DECIMAL(18, 4) DEFAULT 0, RATEC DECIMAL(18, 4) DEFAULT 0);
                DECLARE @ENO INT = 99999;
                DECLARE @ERROR VARCHAR(200);
                DECLARE @MESSAGE VARCHAR(200);
                SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                BEGIN TRY
	                BEGIN TRANSACTION;
	                EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
                    INSERT INTO @ROWS(SNO, DATE, LOCATION, GOODS, RATEA, RATEB, RATEC)
                    SELECT ROW_NUMBER() OVER(ORDER BY DATE) AS SNO, DATE, LOCATION, GOODS, SRATEA, SRATEB, SRATEC
                    FROM ONEX.NEWPRICE WHERE DATE <= @DATE;
                    SELECT @COUNT = COUNT(*) FROM @ROWS;
                    SET @COUNTER = 0;
                    WHILE @COUNTER < @COUNT
	                    BEGIN
		                    SET @COUNTER = @COUNTER + 1;
                            SELECT @LOCATION = LOCATION, @GOODS = GOODS, @RATEA = RATEA, @RATEB = RATEB, @RATEC = RATEC
                            FROM @ROWS WHERE SNO = @COUNTER;
		                    IF @LOCATION = 0
			                    BEGIN
				                    IF @RATEA > 0
					                    BEGIN
						                    UPDATE ONEX.GOODS SET SRATEA = @RATEA WHERE ID = @GOODS;
						                    UPDATE ONEX.BATCH SET SRATEA = @RATEA WHERE GOODS = @GOODS;
					                    END;
				                    IF @RATEB > 0
					                    BEGIN
						                    UPDATE ONEX.GOODS SET SRATEB = @RATEB WHERE ID = @GOODS;
						                    UPDATE ONEX.BATCH SET SRATEB = @RATEB WHERE GOODS = @GOODS;
					                    END;
				                    IF @RATEC > 0
					                    BEGIN
						                    UPDATE ONEX.GOODS SET SRATEC = @RATEC WHERE ID = @GOODS;
						                    UPDATE ONEX.BATCH SET SRATEC = @RATEC WHERE GOODS = @GOODS;
					                    END;
			                    END;
		                    ELSE
			                    BEGIN
				                    SELECT ID FROM ONEX.LOCPRICE WHERE LOCATION = @LOCATION AND GOODS = @GOODS;
				                    IF @@ROWCOUNT = 0
					                    BEGIN
						                    INSERT INTO ONEX.LOCPRICE(LOCATION, GOODS, SRATEA, SRATEB, SRATEC) VALUES
						                    (@LOCATION, @GOODS, @RATEA, @RATEB, @RATEC);
					                    END;
				                    ELSE
					                    BEGIN
						                    UPDATE ONEX.LOCPRICE SET
						                    SRATEA = IIF(@RATEA > 0, @RATEA, SRATEA),
                                            SRATEB = IIF(@RATEB > 0, @RATEB, SRATEB),
                                            SRATEC = IIF(@RATEC > 0, @RATEC, SRATEC)
						                    WHERE LOCATION = @LOCATION AND GOODS = @GOODS;
					                    END;
			                    END;
	                    END;
                    DELETE FROM ONEX.NEWPRICE WHERE DATE <= @DATE;
                    IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'LastPriceUpdate')
	                    BEGIN
		                    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DATETIMEVALUE) VALUES ('LastPriceUpdate','D','2000-01-01');
	                    END;
                    UPDATE ONEX.SETTING SET DATETIMEVALUE = @DATE WHERE PROPERTY = 'LastPriceUpdate';
	                SET @MESSAGE = 'Price Update done';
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
        /// Returns the text of ONEX.SAVELOCATIONPRICE, which sets or clears one location's own
        /// selling prices for one goods in ONEX.LOCPRICE at once, rather than as a dated entry like
        /// SAVENEWPRICE.
        /// </summary>
        public static string SaveLocationPrice()
        {
            // If any rate is positive, the row is upserted with all three values as passed, so a 0
            // overwrites the stored rate, unlike RUNPRICEUPDATE, which keeps old values for rates
            // of 0 or less. If none is positive, the row is deleted, removing the location
            // override. Example: 5, 0, 0 stores SRATEA 5, SRATEB 0 and SRATEC 0. 0, 0, 0 deletes
            // the row, and a delete with no row to remove still commits without error.
            return @"CREATE PROCEDURE ONEX.SAVELOCATIONPRICE (@OPERATOR INT, @SESSION INT, @LOCATION INT, @GOODS INT, @SRATEA DECIMAL(18,4), @SRATEB DECIMAL(18,4), @SRATEC DECIMAL(18,4)) AS SET NOCOUNT ON;
                SET XACT_ABORT ON;
                DECLARE @ENO INT = 99999;
                DECLARE @ERROR VARCHAR(200);
                SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                BEGIN TRY
	                BEGIN TRANSACTION;
	                EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
	                IF @SRATEA > 0 OR @SRATEB > 0 OR @SRATEC > 0
		                BEGIN
			                SELECT ID FROM ONEX.LOCPRICE WHERE LOCATION = @LOCATION AND GOODS = @GOODS;
			                IF @@ROWCOUNT = 0
				                BEGIN
					                INSERT INTO ONEX.LOCPRICE (LOCATION, GOODS, SRATEA, SRATEB, SRATEC) VALUES
					                (@LOCATION, @GOODS, @SRATEA, @SRATEB, @SRATEC);
				                END;
			                ELSE
				                BEGIN
					                UPDATE ONEX.LOCPRICE SET SRATEA = @SRATEA, SRATEB = @SRATEB, SRATEC = @SRATEC
					                WHERE LOCATION = @LOCATION AND GOODS = @GOODS;
				                END;
		                END;
	                ELSE
		                BEGIN
			                DELETE FROM ONEX.LOCPRICE WHERE LOCATION = @LOCATION AND GOODS = @GOODS;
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

        public static string SaveNewPrice()
        {
            // Rows are keyed by the exact DATE, LOCATION and GOODS, so the same goods and location
            // saved under two different dates keeps two pending rows, applied later in date order.
            // Any positive rate upserts the row with all three rates as given. All rates 0 or less
            // delete the pending row for that exact date, which is how a scheduled change is
            // withdrawn.
            return @"CREATE PROCEDURE ONEX.SAVENEWPRICE (@OPERATOR INT, @SESSION INT, @DATE DATETIME, @LOCATION INT, @GOODS INT, @SRATEA DECIMAL(18,4), @SRATEB DECIMAL(18,4), @SRATEC DECIMAL(18,4)) AS SET NOCOUNT ON;
                SET XACT_ABORT ON;
                DECLARE @ENO INT = 99999;
                DECLARE @ERROR VARCHAR(200);
                SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                BEGIN TRY
	                BEGIN TRANSACTION;
	                EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
	                IF @SRATEA > 0 OR @SRATEB > 0 OR @SRATEC > 0
		                BEGIN
			                SELECT ID FROM ONEX.NEWPRICE WHERE DATE = @DATE AND LOCATION = @LOCATION AND GOODS = @GOODS;
			                IF @@ROWCOUNT = 0
				                BEGIN
					                INSERT INTO ONEX.NEWPRICE (DATE, LOCATION, GOODS, SRATEA, SRATEB, SRATEC) VALUES
					                (@DATE, @LOCATION, @GOODS, @SRATEA, @SRATEB, @SRATEC);
				                END;
			                ELSE
				                BEGIN
					                UPDATE ONEX.NEWPRICE SET SRATEA = @SRATEA, SRATEB = @SRATEB, SRATEC = @SRATEC
					                WHERE DATE = @DATE AND LOCATION = @LOCATION AND GOODS = @GOODS;
				                END;
		                END;
	                ELSE
		                BEGIN
			                DELETE FROM ONEX.NEWPRICE WHERE DATE = @DATE AND LOCATION = @LOCATION AND GOODS = @GOODS;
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

        public static string GDMCRUD()
        {
            // 'N' inserts and returns the new ID in @NID via OUTPUT INSERTED.ID into @T. 'E'
            // updates HEADER and DECIMG by @ID. 'D' deletes by @ID with no check that a row
            // existed. Any other @CRUD value changes nothing and commits, and @NID stays 0 except
            // after 'N'. HEADER must be unique per TYPE and GOODS; the edit check excludes the
            // row's own ID, so saving an unchanged header passes. An edit that matches no ID
            // throws instead of committing nothing. The duplicate message puts the header and a CR
            // LF before its text.
            return @"CREATE PROCEDURE ONEX.GDMCRUD (@OPERATOR INT, @SESSION INT, @CRUD CHAR(1), @TYPE CHAR(1), @ID INT, @GOODS INT, @HEADER VARCHAR(100), @DECIMG VARCHAR(5000), @NID INT OUTPUT) AS SET NOCOUNT ON;
                SET XACT_ABORT ON;
                DECLARE @T TABLE (ID INT);
                DECLARE @ENO INT = 99999;
                DECLARE @ERROR VARCHAR(200);
                SET @NID = 0;
                SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                BEGIN TRY
	                BEGIN TRANSACTION;
	                EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
                    IF @CRUD = 'N'
	                    BEGIN
                            SELECT ID FROM ONEX.GOODSDECIMG WHERE TYPE = @TYPE AND GOODS = @GOODS AND HEADER = @HEADER;
		                    IF @@ROWCOUNT > 0
			                    BEGIN
				                    SET @ERROR = @HEADER + CHAR(13) + CHAR(10) + 'already exists !';
				                    THROW @ENO, @ERROR, 51;
			                    END;
		                    INSERT INTO ONEX.GOODSDECIMG (TYPE, GOODS, HEADER, DECIMG)
		                    OUTPUT INSERTED.ID INTO @T VALUES (@TYPE, @GOODS, @HEADER, @DECIMG);
		                    SELECT @NID = ID FROM @T;
	                    END;
                    IF @CRUD = 'E'
	                    BEGIN
		                    SELECT ID FROM ONEX.GOODSDECIMG WHERE TYPE = @TYPE AND GOODS = @GOODS AND HEADER = @HEADER AND ID != @ID;
		                    IF @@ROWCOUNT > 0
			                    BEGIN
				                    SET @ERROR = @HEADER + CHAR(13) + CHAR(10) + 'already exists !';
				                    THROW @ENO, @ERROR, 51;
			                    END;
		                    UPDATE ONEX.GOODSDECIMG SET HEADER = @HEADER, DECIMG = @DECIMG WHERE ID = @ID;
		                    IF @@ROWCOUNT = 0
			                    BEGIN
				                    SET @ERROR = 'Selected description or image is not available now !';
				                    THROW @ENO, @ERROR, 51;
			                    END;
	                    END;
                    IF @CRUD = 'D'
	                    BEGIN
		                    DELETE FROM ONEX.GOODSDECIMG WHERE ID = @ID;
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
        /// Returns the text of ONEX.BATCHATTRIBUTES, which overwrites the five dimension and weight
        /// attributes of one ONEX.BATCH row.
        /// </summary>
        public static string BatchAttributes()
        {
            // All five values are VARCHAR(30) and are stored as given, with no numeric parsing.
            // Each one is overwritten, so callers must pass every attribute, including unchanged
            // ones. An @ID matching no batch raises 'Could not update Attributes !' and rolls
            // back.
            return @"CREATE PROCEDURE ONEX.BATCHATTRIBUTES (@OPERATOR INT, @SESSION INT, @ID INT, @BLENGTH VARCHAR(30), @BWIDTH VARCHAR(30), @BHEIGHT VARCHAR(30), @BWEIGHT VARCHAR(30), @BVOLUME VARCHAR(30)) AS SET NOCOUNT ON;
                SET XACT_ABORT ON;
                DECLARE @ENO INT = 99999;
                DECLARE @ERROR VARCHAR(200);
                SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                BEGIN TRY
	                BEGIN TRANSACTION;
	                EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
	                UPDATE ONEX.BATCH SET BLENGTH = @BLENGTH, BWIDTH = @BWIDTH, BHEIGHT = @BHEIGHT, BWEIGHT = @BWEIGHT,
	                BVOLUME = @BVOLUME WHERE ID = @ID;
	                IF @@ROWCOUNT = 0
		                BEGIN
			                SET @ERROR = 'Could not update Attributes !';
			                THROW @ENO, @ERROR, 51;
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
        /// Returns the text of ONEX.GRNCOUNTER, which records one barcode scan while counting stock
        /// against a GRN. The GRN must be exactly one ONEX.TRANS row with that ID, TYPE 'R' and
        /// DOCUMENT 13, and its APPROVED must be 'Y'. An empty barcode is rejected first; LEN
        /// ignores trailing spaces, so all-space input counts as empty. A NULL barcode passes that
        /// test but matches nothing in the lookups and ends in the 'does not belong' error.
        /// </summary>
        public static string GRNCounter()
        {
            // The barcode is tried as a goods CODE, then as an ONEX.BARCODE code, then as an
            // ONEX.ITEM serial; COALESCE turns NULL columns back to 0 or 'N'. A goods match finds
            // this GRN's INVTRANS line directly, a serial finds it through ITEMTRANS, and finding
            // no line raises the 'does not belong' error. Each scan adds 1 to INVTRANS.COUNTED, so
            // three scans of one goods barcode add 3. A serial is also marked COUNTED 'Y', so a
            // second scan fails. @DAMAGED must be 'Y' or 'N' for serials and is ignored for goods
            // barcodes. A bad @DAMAGED throws after the increment, and the rollback undoes it.
            return @"CREATE PROCEDURE ONEX.GRNCOUNTER (@OPERATOR INT, @SESSION INT, @TRANS INT, @BARCODE VARCHAR(50), @DAMAGED CHAR(1)) AS SET NOCOUNT ON;
                SET XACT_ABORT ON;
                DECLARE @COUNT INT;
                DECLARE @COUNTER INT;
                DECLARE @APPROVED CHAR(1) = 'N';
                DECLARE @COUNTED CHAR(1) = 'N';
                DECLARE @GOODS INT = 0;
                DECLARE @ITEM INT = 0;
                DECLARE @INVTRANS INT = 0;
                DECLARE @ENO INT = 99999;
                DECLARE @ERROR VARCHAR(200);
                SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                BEGIN TRY
	                BEGIN TRANSACTION;
	                EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
	                IF LEN(@BARCODE) = 0
		                BEGIN
			                SET @ERROR = 'Invalid barcode !';
			                THROW @ENO, @ERROR, 51;
		                END;
	                SELECT @APPROVED = APPROVED FROM ONEX.TRANS WHERE ID = @TRANS AND TYPE = 'R' AND DOCUMENT = 13;
	                IF @@ROWCOUNT != 1
		                BEGIN
			                SET @ERROR = 'Given GRN does not exist !';
			                THROW @ENO, @ERROR, 51;
		                END;
	                IF @APPROVED != 'Y'
		                BEGIN
			                SET @ERROR = 'Given GRN is not Approved yet !';
			                THROW @ENO, @ERROR, 51;
		                END;
                    SELECT @GOODS = ID FROM ONEX.GOODS WHERE CODE = @BARCODE;
                    SET @GOODS = COALESCE(@GOODS, 0);
                    IF @GOODS = 0
	                    BEGIN
                            SELECT @GOODS = GOODS FROM ONEX.BARCODE WHERE CODE = @BARCODE;
                            SET @GOODS = COALESCE(@GOODS, 0);
	                    END;
                    IF @GOODS = 0
	                    BEGIN	
                            SELECT @ITEM = ID, @COUNTED = COUNTED FROM ONEX.ITEM WHERE CODE = @BARCODE;
	                        SET @ITEM = COALESCE(@ITEM, 0);
	                        SET @COUNTED = COALESCE(@COUNTED, 'N');
                            IF @COUNTED = 'Y'
	                            BEGIN
		                            SET @ERROR = 'Given Serial Number is already counted !';
		                            THROW @ENO, @ERROR, 51;
	                            END;
                        END;
                    IF @GOODS > 0
	                    BEGIN
                            SELECT @INVTRANS = ID FROM ONEX.INVTRANS WHERE TRANS = @TRANS AND GOODS = @GOODS;
                            SET @INVTRANS = COALESCE(@INVTRANS, 0);
	                    END;
                    ELSE
	                    BEGIN
                            IF @ITEM > 0
		                        BEGIN
                                    SELECT @INVTRANS = INVTRANS FROM ONEX.ITEMTRANS WHERE TRANS = @TRANS AND ITEM = @ITEM;
                                    SET @INVTRANS = COALESCE(@INVTRANS, 0);
                                END;
                        END;
                    IF @INVTRANS > 0
	                    BEGIN
                            UPDATE ONEX.INVTRANS SET COUNTED = COUNTED + 1 WHERE ID = @INVTRANS;
                            IF @ITEM > 0
	                            BEGIN
	                                IF @DAMAGED != 'Y' AND @DAMAGED != 'N'
	                                    BEGIN
		                                    SET @ERROR = 'Invalid damaged request  !';
		                                    THROW @ENO, @ERROR, 51;
	                                    END; 
                                    UPDATE ONEX.ITEM SET COUNTED = 'Y', DAMAGED = @DAMAGED WHERE ID = @ITEM;
                                END;
                        END;
                    ELSE
	                    BEGIN
		                    SET @ERROR = 'The selected item does not belong to the given GRN  !';
		                    THROW @ENO, @ERROR, 51;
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
        /// Returns the text of ONEX.SAVEREORDER, which bulk-sets REORDER on ONEX.REO rows of TYPE
        /// 'R' from a table-valued parameter of location, goods, batch and quantity rows.
        /// </summary>
        public static string SaveReorder()
        {
            // @T is read by SNO from 1 to its row count, so callers must number rows 1 to N
            // without gaps. A SELECT that finds no row assigns nothing, so the previous row's
            // values are written again, and rows with a larger SNO are never read. Each row's
            // QUANTITY updates REORDER on the matching REO row, or a row is inserted with only
            // TYPE, LOCATION, GOODS, BATCH and REORDER set. An empty @T commits with no change.
            return @"CREATE PROCEDURE ONEX.SAVEREORDER (@OPERATOR INT, @SESSION INT, @T ONEX.EXTENDIBLETYPE READONLY) AS SET NOCOUNT ON;
                SET XACT_ABORT ON;
                DECLARE @COUNT INT;
                DECLARE @COUNTER INT;
                DECLARE @LOCATION INT;
                DECLARE @GOODS INT;
                DECLARE @BATCH INT;
                DECLARE @REORDER DECIMAL(18,4);
                DECLARE @ENO INT = 99999;
                DECLARE @ERROR VARCHAR(200);
                SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                BEGIN TRY
	                BEGIN TRANSACTION;
	                EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
	                SELECT @COUNT = COUNT(*) FROM @T;
	                IF @COUNT > 0
		                BEGIN
			                SET @COUNTER = 0;
			                WHILE @COUNTER < @COUNT
				                BEGIN
					                SET @COUNTER = @COUNTER + 1;
					                SELECT @LOCATION = LOCATION, @GOODS = GOODS, @BATCH = BATCH, @REORDER = QUANTITY
					                FROM @T WHERE SNO = @COUNTER;
					                UPDATE ONEX.REO SET REORDER = @REORDER WHERE TYPE = 'R' AND LOCATION = @LOCATION
					                AND @GOODS = GOODS AND @BATCH = BATCH;
					                IF @@ROWCOUNT = 0
						                BEGIN
						                    INSERT INTO ONEX.REO (TYPE, LOCATION, GOODS, BATCH, REORDER) VALUES
						                    ('R', @LOCATION, @GOODS, @BATCH, @REORDER);
						                END;
				                END;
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

        public static string ReoLevels()
        {
            // GOODS.BREORDER decides which row may be saved: 'N' rejects batch rows (BATCH > 0),
            // and 'Y' rejects the goods-level row (BATCH 0). These match the rows REOFORMULA keeps
            // when it sets that flag. A missing goods raises an error. The level columns are
            // upserted first, and REORDER is written in a second step only when @ROMANUAL is 'Y'.
            // With any other value, the passed @REORDER is ignored and any stored value stays.
            // Example: ROMANUAL 'N' and REORDER 50 on an existing row update SAFETY and the rest
            // but leave REORDER as it was.
            return @"CREATE PROCEDURE ONEX.REOLEVELS (@OPERATOR INT, @SESSION INT, @LOCATION INT, @GOODS INT, @BATCH INT, @ROMANUAL CHAR(1),
                @REORDER DECIMAL(18,4), @SAFETY DECIMAL(18,4), @MINIMUM DECIMAL(18,4), @MAXIMUM DECIMAL(18,4),
                @LOTSIZE DECIMAL(18,4), @LEADTIME INT) AS SET NOCOUNT ON;
                SET XACT_ABORT ON;
                DECLARE @BREORDER CHAR(1) = 'N';
                DECLARE @ENO INT = 99999;
                DECLARE @ERROR VARCHAR(200);
                SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                BEGIN TRY
	                BEGIN TRANSACTION;
	                EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
	                SELECT @BREORDER = BREORDER FROM ONEX.GOODS WHERE ID = @GOODS;
	                IF @@ROWCOUNT = 0
		                BEGIN
			                SET @ERROR = 'Could not find the Item !';
			                THROW @ENO, @ERROR, 51;
		                END;
	                IF @BREORDER = 'N' AND @BATCH > 0
		                BEGIN
			                SET @ERROR = 'Reorder/Safety Level for the Item only\nis enabled, not for its Batches !';
			                THROW @ENO, @ERROR, 51;
		                END;
	                IF @BREORDER = 'Y' AND @BATCH = 0
		                BEGIN
			                SET @ERROR = 'Can not save Reorder/Safety Level for an Item.\nBatch-wise Reorder/Safety Level is enabled for this item !';
			                THROW @ENO, @ERROR, 51;
		                END;
	                /* Safety Minimum Maximum Lot */
	                IF EXISTS (SELECT ID FROM ONEX.REO WHERE TYPE = 'R' AND LOCATION = @LOCATION AND GOODS = @GOODS AND BATCH = @BATCH)
		                BEGIN
			                UPDATE ONEX.REO SET ROMANUAL = @ROMANUAL, SAFETY = @SAFETY, MINIMUM = @MINIMUM, MAXIMUM = @MAXIMUM,
			                LOTSIZE = @LOTSIZE, LEADTIME = @LEADTIME
			                WHERE TYPE = 'R' AND LOCATION = @LOCATION AND GOODS = @GOODS AND BATCH = @BATCH;
		                END;
	                ELSE
	                    BEGIN
		                INSERT INTO ONEX.REO (TYPE, LOCATION, GOODS, BATCH, ROMANUAL, SAFETY, MINIMUM, MAXIMUM, LOTSIZE, LEADTIME) VALUES
		                ('R', @LOCATION, @GOODS, @BATCH, @ROMANUAL, @SAFETY, @MINIMUM, @MAXIMUM, @LOTSIZE, @LEADTIME);
	                END;
	                /* Reorder */
	                IF @ROMANUAL = 'Y'
		                BEGIN
			                UPDATE ONEX.REO SET REORDER = @REORDER WHERE TYPE = 'R' AND LOCATION = @LOCATION AND GOODS = @GOODS AND BATCH = @BATCH;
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
        /// Returns the text of ONEX.REOFORMULA, which stores a goods' formula and transaction list
        /// at one location as the ONEX.REO row of TYPE 'S' and sets the goods' BREORDER flag.
        /// </summary>
        public static string ReoFormula()
        {
            // @ROFORMULA and @ROTRANS must be both empty or both filled. Both empty deletes the
            // 'S' row; otherwise it is updated, or inserted when absent. Setting BREORDER then
            // deletes the 'R' rows of the other mode for that goods at every location, since those
            // deletes have no LOCATION filter. 'N' removes batch rows, and any other value removes
            // the BATCH 0 row, which keeps REO consistent with the checks in REOLEVELS. Example:
            // switching a goods to 'Y' discards its goods-level reorder rows everywhere.
            return @"CREATE PROCEDURE ONEX.REOFORMULA (@OPERATOR INT, @SESSION INT, @LOCATION INT, @GOODS INT, @ROFORMULA VARCHAR(100),
                @ROTRANS VARCHAR(100),
                @BREORDER CHAR(1)
                ) AS SET NOCOUNT ON;
                SET XACT_ABORT ON;
                DECLARE @ENO INT = 99999;
                DECLARE @ERROR VARCHAR(200);
                SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                BEGIN TRY
	                BEGIN TRANSACTION;
	                EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
	                IF LEN(@ROFORMULA) > 0 AND LEN(@ROTRANS) = 0
		                BEGIN
			                SET @ERROR = 'Invalid formula\nor transaction list !';
			                THROW @ENO, @ERROR, 51;
		                END;
	                IF LEN(@ROFORMULA) = 0 AND LEN(@ROTRANS) > 0
		                BEGIN
			                SET @ERROR = 'Invalid formula\nor transaction list !';
			                THROW @ENO, @ERROR, 51;
		                END;
	                IF LEN(@ROFORMULA) = 0 AND LEN(@ROTRANS) = 0
	                    BEGIN
		                    DELETE FROM ONEX.REO WHERE TYPE = 'S' AND LOCATION = @LOCATION AND GOODS = @GOODS;
	                    END;
	                ELSE
	                    BEGIN
		                    UPDATE ONEX.REO SET ROFORMULA = @ROFORMULA, ROTRANS = @ROTRANS
		                    WHERE TYPE = 'S' AND LOCATION = @LOCATION AND GOODS = @GOODS;
		                    IF @@ROWCOUNT = 0
			                    BEGIN
			                        INSERT INTO ONEX.REO (TYPE, LOCATION, GOODS, ROFORMULA, ROTRANS) VALUES
			                        ('S', @LOCATION, @GOODS, @ROFORMULA, @ROTRANS);
			                    END;
	                    END;
	                UPDATE ONEX.GOODS SET BREORDER = @BREORDER WHERE ID = @GOODS;
	                IF @BREORDER = 'N'
		                BEGIN
			                DELETE FROM ONEX.REO WHERE TYPE = 'R' AND GOODS = @GOODS AND BATCH > 0;
		                END;
	                ELSE
		                BEGIN
			                DELETE FROM ONEX.REO WHERE TYPE = 'R' AND GOODS = @GOODS AND BATCH = 0;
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

        public static string NewEditEmployee()
        {
            // EMPNO must be unique across all employees; the edit check skips the row's own ID, so
            // keeping the same number passes. On insert, the new ID comes back in @NID through
            // OUTPUT INSERTED.ID into @T. On edit, @NID stays 0, so callers must keep their own
            // ID. An edit whose ID no longer exists throws 'Employee is not available now !'
            // instead of committing nothing.
            return @"CREATE PROCEDURE ONEX.NEWEDITEMPLOYEE (@OPERATOR INT,@SESSION INT, @ID INT, @LOCATION INT, @EMPNO VARCHAR(50), @NAME VARCHAR(100), @ACTIVE CHAR(1), @DISCOUNT CHAR(1),
                    @MOBILE VARCHAR(50), @EMAIL VARCHAR(100), @CONTACT VARCHAR(100), @CMOBILE VARCHAR(50), @NID INT OUTPUT) AS SET NOCOUNT ON;
                    SET XACT_ABORT ON;
                    DECLARE @T TABLE (ID INT);
                    DECLARE @ENO INT = 99999;
                    DECLARE @ERROR VARCHAR(200);
                    SET @NID = 0;
                    SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                    BEGIN TRY
	                    BEGIN TRANSACTION;
	                    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
	                    IF @ID = 0
		                    BEGIN
			                    SELECT ID FROM ONEX.EMPLOYEE WHERE EMPNO = @EMPNO;
			                    IF @@ROWCOUNT > 0
				                    BEGIN
				                        SET @ERROR = 'Employee Number already exists !';
				                        THROW @ENO, @ERROR, 51;
				                    END;
			                    INSERT INTO ONEX.EMPLOYEE (LOCATION, EMPNO, NAME, ACTIVE, DISCOUNT, MOBILE, EMAIL, CONTACT, CMOBILE)
			                    OUTPUT INSERTED.ID INTO @T VALUES
			                    (@LOCATION, @EMPNO, @NAME, @ACTIVE, @DISCOUNT, @MOBILE, @EMAIL, @CONTACT, @CMOBILE);
			                    SELECT @NID = ID FROM @T;
		                    END;
	                    ELSE
		                    BEGIN
			                    SELECT ID FROM ONEX.EMPLOYEE WHERE EMPNO = @EMPNO AND ID != @ID;
			                    IF @@ROWCOUNT > 0
				                    BEGIN
				                        SET @ERROR = 'Employee Number already exists !';
				                        THROW @ENO, @ERROR, 51;
				                    END;
			                    UPDATE ONEX.EMPLOYEE SET LOCATION = @LOCATION, EMPNO = @EMPNO, NAME = @NAME, ACTIVE = @ACTIVE,
			                    DISCOUNT = @DISCOUNT, MOBILE = @MOBILE, EMAIL = @EMAIL, CONTACT = @CONTACT, CMOBILE = @CMOBILE
			                    WHERE ID = @ID;
			                    IF @@ROWCOUNT = 0
				                    BEGIN
					                    SET @ERROR = 'Employee is not available now !';
					                    THROW @ENO, @ERROR, 51;
				                    END;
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

        public static string NewEditCoupon()
        {
            // Coupon NUMBER must be unique across all locations, not per location; the edit check
            // excludes the coupon's own ID. Parameter names differ from column names: @BDATE fills
            // BEGINDATE, @EDATE fills ENDDATE, @AMOUNT fills MINAMOUNT and @PERCENT fills
            // DPERCENT. @NID returns the new ID only on insert, and an edit matching no row
            // throws.
            return @"CREATE PROCEDURE ONEX.NEWEDITCOUPON (@OPERATOR INT, @SESSION INT, @ID INT, @LOCATION INT, @NUMBER VARCHAR(50), @ACCOUNT INT, @ACTIVE CHAR(1), @SERIES CHAR(1), @BDATE DATETIME, @EDATE DATETIME, @AMOUNT DECIMAL(18,4), @DISCOUNT DECIMAL(18,4), @PERCENT DECIMAL(18,4), @DESCRIPTION VARCHAR(100), @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN SELECT ID FROM ONEX.COUPON WHERE NUMBER = @NUMBER; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Coupon Number already exists !'; THROW @ENO, @ERROR, 51; END; INSERT INTO ONEX.COUPON (LOCATION, ACCOUNT, NUMBER, DESCRIPTION, ACTIVE, SERIES, BEGINDATE, ENDDATE, MINAMOUNT, DISCOUNT, DPERCENT) OUTPUT INSERTED.ID INTO @T VALUES (@LOCATION, @ACCOUNT, @NUMBER, @DESCRIPTION, @ACTIVE, @SERIES, @BDATE, @EDATE, @AMOUNT, @DISCOUNT, @PERCENT); SELECT @NID = ID FROM @T; END; ELSE BEGIN SELECT ID FROM ONEX.COUPON WHERE NUMBER = @NUMBER AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Coupon Number already exists !'; THROW @ENO, @ERROR, 51; END; UPDATE ONEX.COUPON SET LOCATION = @LOCATION, ACCOUNT= @ACCOUNT, NUMBER = @NUMBER, DESCRIPTION = @DESCRIPTION, ACTIVE = @ACTIVE, SERIES = @SERIES, BEGINDATE = @BDATE, ENDDATE = @EDATE, MINAMOUNT = @AMOUNT, DISCOUNT = @DISCOUNT, DPERCENT = @PERCENT WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Coupon is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string NewEditTill()
        {
            // 9999 is rejected as reserved and anything below 1 as invalid, so 1 to 9998 and
            // numbers above 9999 are accepted; for example 0 and 9999 fail and 10000 passes.
            // Numbers are unique per location. An edit changes NUMBER, NAME and ACTIVE but never
            // LOCATION, while its duplicate check uses the @LOCATION passed in. Callers must
            // therefore pass the till's current location for that check to apply. @NID is set only
            // on insert.
            return @"CREATE PROCEDURE ONEX.NEWEDITTILL (@OPERATOR INT, @SESSION INT, @LOCATION INT, @ID INT, @NUMBER INT, @ACTIVE CHAR(1), @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @NUMBER = 9999 BEGIN SET @ERROR = 'Can not use 9999 (Reserved) as Till number !'; THROW @ENO, @ERROR, 51; END; IF @NUMBER < 1 BEGIN SET @ERROR = 'Invalid Till number !'; THROW @ENO, @ERROR, 51; END; IF @ID = 0 BEGIN SELECT ID FROM ONEX.TILL WHERE NUMBER = @NUMBER AND LOCATION = @LOCATION; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Till already exists !'; THROW @ENO, @ERROR, 51; END; INSERT INTO ONEX.TILL (NUMBER, LOCATION, NAME, ACTIVE) OUTPUT INSERTED.ID INTO @T VALUES (@NUMBER, @LOCATION, ONEX.ALPHANUMBEREX(@NUMBER, 3), @ACTIVE); SELECT @NID = ID FROM @T; END; ELSE BEGIN SELECT ID FROM ONEX.TILL WHERE NUMBER = @NUMBER AND LOCATION = @LOCATION AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Till already exists !'; THROW @ENO, @ERROR, 51; END; UPDATE ONEX.TILL SET NUMBER = @NUMBER, NAME = ONEX.ALPHANUMBEREX(@NUMBER, 3), ACTIVE = @ACTIVE WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Till is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        #endregion
    }
}
