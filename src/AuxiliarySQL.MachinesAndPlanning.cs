/*
 * Each method builds and returns the T-SQL text of one CREATE PROCEDURE statement for the ONEX
 * schema, covering goods cost pricing, machine allocation and usage, foremen, production planning
 * and approval, bill-of-material machines, machines and people. The methods only assemble strings;
 * none opens a connection or runs SQL. Every procedure except UPDATEGOODSCOST has the same shape:
 * XACT_ABORT on, a SERIALIZABLE transaction, ONEX.VALIDATESESSION called first, checks that THROW
 * error 99999 with state 51, and a CATCH that rolls back and rethrows. The procedures depend on
 * each other's state: ADDPLANNING refuses an approved order, while ADDMACHINEALLOCATION and
 * NEWEDITMACHINEUSAGE need an approved order whose plan lists the machine.
 */
namespace Dorleno
{
    /// <summary>
    /// Helper class for creating stored procedures.
    /// </summary>
    public static partial class AuxiliarySQL
    {
        
        /// <summary>
        /// Returns the text of ONEX.UPDATEGOODSCOST, which stores a batch's cost and then derives
        /// the four selling rates SRATEA to SRATED from the goods' price table.
        /// </summary>
        public static string UpdateGoodsCost()
        {
            // @DOWN starts as 'Y' and becomes 'N' at the first lookup that finds no row, so later
            // steps are skipped. There is no transaction, so the COSTRATE update stays even when
            // no rates are derived. With base 'C', cost 100 and PERCENTA 20, RATEA = 100 +
            // 2000/100 = 120. With base 'M', MRP 150 and the same cost, the margin is 50 and RATEA
            // = 100 + 50*20/100 = 110. The rates are written only when @SUCCESS is 'Y'. That
            // requires base 'C' or 'M', cost above zero and, for 'M', MRP above zero with MRP not
            // below cost.
            return "CREATE PROCEDURE ONEX.UPDATEGOODSCOST (@GOODS INT, @BATCH INT, @COST DECIMAL(18,4)) AS " +
            "SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @PCT INT; DECLARE @MRP DECIMAL (18,4); DECLARE @BASE CHAR(1); " +
            "DECLARE @PA DECIMAL (18,4); DECLARE @PB DECIMAL (18,4); DECLARE @PC DECIMAL (18,4); DECLARE @PD DECIMAL (18,4); " +
            "DECLARE @MARGIN DECIMAL (18,4); DECLARE @DOWN CHAR(1) = 'Y'; DECLARE @SUCCESS CHAR(1) = 'N'; " +
            "DECLARE @RATEA DECIMAL (18,4) = 0; DECLARE @RATEB DECIMAL (18,4) = 0; DECLARE @RATEC DECIMAL (18,4) = 0; " +
            "DECLARE @RATED DECIMAL (18,4) = 0; BEGIN " +

            "UPDATE ONEX.BATCH SET COSTRATE = @COST WHERE ID = @BATCH; " +
            "IF @@ROWCOUNT = 0 BEGIN SET @DOWN = 'N' END; " +

            "IF @DOWN = 'Y' BEGIN SELECT @PCT = PRICETABLE FROM ONEX.GOODS WHERE ID = @GOODS; " +
            "IF @@ROWCOUNT = 0 BEGIN SET @DOWN = 'N' END; END; " +

            "IF @PCT > 0 AND @DOWN = 'Y' BEGIN SELECT @MRP = MRP FROM ONEX.BATCH WHERE ID = @BATCH; " +
            "IF @@ROWCOUNT = 0 BEGIN SET @DOWN = 'N' END; END; " +

            "IF @DOWN = 'Y' BEGIN SELECT @BASE = BASE, @PA = PERCENTA,  @PB = PERCENTB, @PC = PERCENTC, @PD = PERCENTD " +
            "FROM ONEX.PRICETABLE WHERE ID = @PCT; IF @@ROWCOUNT = 0 BEGIN SET @DOWN = 'N' END; END; " +

            "IF @DOWN = 'Y' BEGIN " +
            "IF @BASE = 'C' AND @COST > 0 BEGIN SET @RATEA = @COST + ((@COST * @PA) / 100); SET @RATEB = @COST + ((@COST * @PB) / 100); " +
            "SET @RATEC = @COST + ((@COST * @PC) / 100);  SET @RATED = @COST + ((@COST * @PD) / 100); SET @SUCCESS = 'Y'; END; " +

            "IF @BASE = 'M' AND @COST > 0 AND @MRP > 0 BEGIN SET @MARGIN = @MRP - @COST; IF @MARGIN >= 0 " +
            "BEGIN SET @RATEA = @COST + ((@MARGIN * @PA) / 100); SET @RATEB = @COST + ((@MARGIN * @PB) / 100); " +
            "SET @RATEC = @COST + ((@MARGIN * @PC) / 100); SET @RATED = @COST + ((@MARGIN * @PD) / 100); SET @SUCCESS = 'Y'; END; END; " +

            "IF @SUCCESS = 'Y' BEGIN UPDATE ONEX.BATCH SET SRATEA = @RATEA, SRATEB = @RATEB, SRATEC = @RATEC, SRATED = @RATED " +
            "WHERE ID = @BATCH; END; END; END; RETURN;";
        }

        /// <summary>
        /// Returns the text of ONEX.DELETEMACHINEALLOCATION, which removes one MACHINEALLOCATION
        /// row only while its production order has no ENDED date.
        /// </summary>
        public static string DeleteMachineAllocation()
        {
            // The allocation is read first to find its production order. A missing allocation, a
            // missing order or an order with ENDED set each THROW before the DELETE. The CATCH
            // rolls back and rethrows the original error, so the caller sees the message text. The
            // \n in the C# string becomes a real line break inside the SQL message.
            return "CREATE PROCEDURE ONEX.DELETEMACHINEALLOCATION (@OPERATOR INT, @SESSION INT, @ID INT) AS " +
            "SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @PRODUCTION INT; DECLARE @ENDED DATETIME; " +
            "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
            "BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "SELECT @PRODUCTION = PRODUCTION FROM ONEX.MACHINEALLOCATION WHERE ID = @ID; IF @@ROWCOUNT = 0 " +
            "BEGIN SET @ERROR = 'Selected Activity Scheduling\nis not available now !'; THROW @ENO, @ERROR, 51; END; " +
            "SELECT @ENDED = ENDED FROM ONEX.PRODUCTION WHERE ID = @PRODUCTION; IF @@ROWCOUNT = 0 " +
            "BEGIN SET @ERROR = 'Selected Production Order\nis not available now !'; THROW @ENO, @ERROR, 51; END; " +
            "IF @ENDED IS NOT NULL BEGIN SET @ERROR = 'Can not delete !\nThe Production Order has completed.'; " +
            "THROW @ENO, @ERROR, 51; END; DELETE FROM ONEX.MACHINEALLOCATION WHERE ID = @ID; COMMIT TRANSACTION; END TRY BEGIN CATCH " +
            "IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Returns the text of ONEX.ADDMACHINEALLOCATION, which schedules a machine for a
        /// production order on a date between START and STOP.
        /// </summary>
        public static string AddMachineAllocation()
        {
            // The checks run in this order: the machine exists; the order exists, has not ended
            // and is approved; the machine is listed in PRODUCTIONMACHINE for that order, which
            // ADDPLANNING writes; and no allocation for the same machine and date overlaps. Ranges
            // are half-open. For an existing allocation 600–720, a new 700–800 is rejected because
            // 700 lies in [600,720). A new 720–800 passes all three tests, so back-to-back ranges
            // are allowed. The third test catches a new range that encloses an existing one.
            return "CREATE PROCEDURE ONEX.ADDMACHINEALLOCATION (@OPERATOR INT, @SESSION INT, @PRODUCTION INT, @MACHINE INT, " +
            "@DATE DATETIME, @START INT, @STOP INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @APPROVED CHAR(1); " +
            "DECLARE @ENDED DATETIME; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "SELECT ID FROM ONEX.MACHINE WHERE ID = @MACHINE; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Selected Activity' + CHAR(13) + CHAR(10) + " +
            "'is not available now !'; THROW @ENO, @ERROR, 51; END; SELECT @APPROVED = APPROVED, @ENDED = ENDED FROM ONEX.PRODUCTION " +
            "WHERE ID = @PRODUCTION; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Selected Production Order' + CHAR(13) + CHAR(10) + 'is not available now !'; " +
            "THROW @ENO, @ERROR, 51; END; IF @ENDED IS NOT NULL BEGIN SET @ERROR = 'Can not add Activity Scheduling !\nSelected Production Order\n" +
            "has completed.'; THROW @ENO, @ERROR, 51; END; IF @APPROVED != 'Y' BEGIN SET @ERROR = 'Can not add Activity Scheduling !\nSelected Production Order\n" +
            "is not Approved.'; THROW @ENO, @ERROR, 51; END;  IF NOT EXISTS (SELECT ID FROM ONEX.PRODUCTIONMACHINE WHERE MACHINE = @MACHINE AND " +
            "PRODUCTION = @PRODUCTION) BEGIN THROW @ENO, 'This Activity is not selected\nin the Planning of the Production Order !', 51; END; " +
            "IF EXISTS (SELECT ID FROM ONEX.MACHINEALLOCATION WHERE DATE = @DATE AND MACHINE = @MACHINE AND " +
            "((@START >= START AND @START < STOP) OR (@STOP > START AND @STOP <= STOP) OR (@START <= START AND @STOP >= STOP))) " +
            "BEGIN THROW @ENO, 'Activity Allocation overlaps !', 51; END; INSERT INTO ONEX.MACHINEALLOCATION (PRODUCTION, MACHINE, DATE, START, STOP) " +
            "VALUES (@PRODUCTION, @MACHINE, @DATE, @START, @STOP); COMMIT TRANSACTION; END TRY BEGIN CATCH " +
            "IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }
        
        /// <summary>
        /// Returns the text of ONEX.DELETEMACHINEUSAGE, which removes one recorded MACHINEUSAGE row
        /// unless its production order has ended.
        /// </summary>
        public static string DeleteMachineUsage()
        {
            // This has the same guard sequence as DELETEMACHINEALLOCATION but targets
            // MACHINEUSAGE. The usage row gives the production ID, and an order with ENDED set
            // blocks the delete.
            return "CREATE PROCEDURE ONEX.DELETEMACHINEUSAGE (@OPERATOR INT, @SESSION INT, @ID INT) AS " +
            "SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @PRODUCTION INT; DECLARE @ENDED DATETIME; " +
            "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
            "BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "SELECT @PRODUCTION = PRODUCTION FROM ONEX.MACHINEUSAGE WHERE ID = @ID; IF @@ROWCOUNT = 0 " +
            "BEGIN SET @ERROR = 'Selected Activity Usage\nis not available now !'; THROW @ENO, @ERROR, 51; END; " +
            "SELECT @ENDED = ENDED FROM ONEX.PRODUCTION WHERE ID = @PRODUCTION; IF @@ROWCOUNT = 0 " +
            "BEGIN SET @ERROR = 'Selected Production Order\nis not available now !'; THROW @ENO, @ERROR, 51; END; " +
            "IF @ENDED IS NOT NULL BEGIN SET @ERROR = 'Can not delete !\nThe Production Order has completed.'; " +
            "THROW @ENO, @ERROR, 51; END; DELETE FROM ONEX.MACHINEUSAGE WHERE ID = @ID; COMMIT TRANSACTION; END TRY BEGIN CATCH " +
            "IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;"; 
        }

        public static string NewEditMachineUsage()
        {
            // MHR is read from MACHINE on every save and stored on the usage row, so later changes
            // to the machine rate do not alter saved rows. The existence, completion, approval and
            // planning checks run for both insert and edit, using the passed IDs. Overlap checks
            // apply only when ONEX.GETNOOVERLAP() returns 'Y'. On insert, three conditions are
            // rejected: an open usage (ENDED null) on the machine; a start inside an existing
            // [START,STOP); and, when STOP > 0, a range that spans an existing START. For example,
            // with an existing 100–200, start 150 fails and 50–120 fails. The edit branch applies
            // only the spanning test, excluding its own row. The edit updates ENDED, STOP, MHR,
            // the quantities and the reason; PRODUCTION, MACHINE, FOREMAN, DATE and START stay as
            // stored. @NID is set to 0 up front and remains 0 on edit. On insert it receives the
            // new identity through OUTPUT INTO @T.
            return "CREATE PROCEDURE ONEX.NEWEDITMACHINEUSAGE (@OPERATOR INT, @SESSION INT, @ID INT, @MACHINE INT, @PRODUCTION INT, " +
            "@FOREMAN INT, @DATE DATETIME, @ENDED DATETIME, @START INT, @STOP INT, @IQUANTITY DECIMAL(18,4), @QUANTITY DECIMAL(18,4), " +
            "@REASON INT, @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @PENDED DATETIME; " +
            "DECLARE @APPROVED CHAR(1); DECLARE @MHR DECIMAL(18, 4); DECLARE @NOOVERLAP CHAR(1); DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; " +
            "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT @NOOVERLAP = ONEX.GETNOOVERLAP(); SELECT @MHR = MHR FROM ONEX.MACHINE WHERE ID = @MACHINE; " +
            "IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Selected Activity' + CHAR(13) + CHAR(10) + 'is not available now !'; THROW @ENO, @ERROR, 51; END; " +
            "SELECT ID FROM ONEX.FOREMAN WHERE ID = @FOREMAN; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Selected Foreman' + CHAR(13) + CHAR(10) + 'is not available now !'; " +
            "THROW @ENO, @ERROR, 51; END; SELECT @APPROVED = APPROVED, @PENDED = ENDED FROM ONEX.PRODUCTION WHERE ID = @PRODUCTION; IF @@ROWCOUNT = 0 " +
            "BEGIN SET @ERROR = 'Selected Production Order' + CHAR(13) + CHAR(10) + 'is not available now !'; THROW @ENO, @ERROR, 51; END; " +
            "IF @PENDED IS NOT NULL BEGIN SET @ERROR = 'Can not add or edit Activity Usage !\nSelected Production Order\nhas completed !'; " +
            "THROW @ENO, @ERROR, 51; END; IF @APPROVED != 'Y' BEGIN SET @ERROR = 'Can not add Activity Usage !\nSelected Production Order\n" +
            "is not Approved.'; THROW @ENO, @ERROR, 51; END; IF NOT EXISTS (SELECT ID FROM ONEX.PRODUCTIONMACHINE WHERE MACHINE = @MACHINE AND " +
            "PRODUCTION = @PRODUCTION) BEGIN THROW @ENO, 'This Activity is not selected\nin the Planning of the Production Order !', 51; END; " +
            "IF @ID = 0 BEGIN IF @NOOVERLAP = 'Y' BEGIN IF EXISTS (SELECT ID FROM ONEX.MACHINEUSAGE WHERE MACHINE = @MACHINE AND ENDED IS NULL) BEGIN " +
            "THROW @ENO, 'The seleted Activity is still on  !', 51; END; IF EXISTS (SELECT ID FROM ONEX.MACHINEUSAGE WHERE MACHINE = @MACHINE AND " +
            "@START >= START AND @START < STOP) BEGIN THROW @ENO, 'Activity Usage overlaps !', 51; END; IF @STOP > 0 BEGIN IF EXISTS " +
            "(SELECT ID FROM ONEX.MACHINEUSAGE WHERE MACHINE = @MACHINE AND " +
            "@START < START AND @STOP > START) BEGIN THROW @ENO, 'Activity Usage overlaps !', 51; END; END; END; " +
            "INSERT INTO ONEX.MACHINEUSAGE (PRODUCTION, MACHINE, FOREMAN, DATE, ENDED, START, STOP, MHR, " +
            "IQUANTITY, QUANTITY, MACHINEUSEREASON) " +
            "OUTPUT INSERTED.ID INTO @T VALUES " +
            "(@PRODUCTION, @MACHINE, @FOREMAN, @DATE, @ENDED, @START, @STOP, @MHR, " +
            "@IQUANTITY, @QUANTITY, @REASON); SELECT @NID = ID FROM @T; END; ELSE BEGIN " +
            "IF @STOP > 0 AND @NOOVERLAP = 'Y' BEGIN IF EXISTS (SELECT ID FROM ONEX.MACHINEUSAGE WHERE ID != @ID AND MACHINE = @MACHINE AND " +
            "@START < START AND @STOP > START) BEGIN THROW @ENO, 'Activity Usage overlaps !', 51; END; END; " +
            "UPDATE ONEX.MACHINEUSAGE SET ENDED = @ENDED, STOP = @STOP, MHR = @MHR, " +
            "IQUANTITY = @IQUANTITY, QUANTITY = @QUANTITY, MACHINEUSEREASON = @REASON WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Activity Usage is not available now !';" +
            "THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string NewEditForeman()
        {
            // Names must be unique across the whole FOREMAN table, regardless of location. On
            // edit, the duplicate check excludes the row's own ID, so saving a foreman under its
            // current name succeeds. An UPDATE that touches no row means the ID no longer exists
            // and raises an error. @NID gets the inserted ID on insert and stays 0 on edit.
            return "CREATE PROCEDURE ONEX.NEWEDITFOREMAN (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @LOCATION INT, @NID INT OUTPUT) " +
            "AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN " +
            "SELECT ID FROM ONEX.FOREMAN WHERE NAME = @NAME; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
            "THROW @ENO, @ERROR, 51; END; INSERT INTO ONEX.FOREMAN (NAME, LOCATION) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @LOCATION); SELECT @NID = ID " +
            "FROM @T; END; ELSE BEGIN SELECT ID FROM ONEX.FOREMAN WHERE NAME = @NAME AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + " +
            "CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; UPDATE ONEX.FOREMAN SET NAME = @NAME, LOCATION = @LOCATION WHERE ID = @ID; " +
            "IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Foreman is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; END TRY BEGIN CATCH " +
            "IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;"; 
        }

        /// <summary>
        /// Returns the text of ONEX.ADDPLANNING, which replaces a production order's material lines
        /// and planned machines from two table-valued parameters of type ONEX.GENERALTYPE and
        /// recomputes the order AMOUNT.
        /// </summary>
        public static string AddPlanning()
        {
            // Planning is rejected once the order has ended or is approved, so this must run
            // before APPROVEPRODUCTION. Existing PRODLINES and PRODUCTIONMACHINE rows are deleted
            // and fully replaced, so an empty @R or @M clears them. AMOUNT is the sum of line
            // amounts plus each machine's MHR times planned minutes divided by 60. For example,
            // lines of 500 and 250 plus a machine at MHR 120 for 30 minutes give 750 + 60 = 810.
            // The 1.0 factor keeps 30/60 from being integer division to 0. COALESCE turns the NULL
            // that SUM returns on no rows into 0.
            return "CREATE PROCEDURE ONEX.ADDPLANNING (@OPERATOR INT, @SESSION INT, @PRODUCTION INT, @R ONEX.GENERALTYPE READONLY, " +
            "@M ONEX.GENERALTYPE READONLY) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @APPROVED CHAR(1); DECLARE @SUM DECIMAL(18,4); " +
            "DECLARE @ENDED DATETIME; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT @ENDED = ENDED, @APPROVED = " +
            "APPROVED FROM ONEX.PRODUCTION WHERE ID = @PRODUCTION; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Production Order is not available !'; " +
            "THROW @ENO, @ERROR, 51; END; IF @ENDED IS NOT NULL BEGIN SET @ERROR = 'Can not save Planning.\nProduction Order is already completed !'; " +
            "THROW @ENO, @ERROR, 51; END; IF @APPROVED = 'Y' BEGIN SET @ERROR = 'Can not save Planning.\nProduction Order is already Approved !'; " +
            "THROW @ENO, @ERROR, 51; END; DELETE FROM ONEX.PRODLINES WHERE PRODUCTION = @PRODUCTION; INSERT INTO ONEX.PRODLINES (PRODUCTION, GOODS, BATCH, INOUT, " +
            "SCRAP, QUANTITY, RATE, AMOUNT) SELECT @PRODUCTION, GOODS, BATCH, INOUT, SCRAP, QUANTITY, RATE, AMOUNT FROM @R; DELETE FROM ONEX.PRODUCTIONMACHINE " +
            "WHERE PRODUCTION = @PRODUCTION; INSERT INTO ONEX.PRODUCTIONMACHINE (PRODUCTION, MACHINE, MINUTES) SELECT @PRODUCTION, MACHINE, MINUTES FROM @M; " +
            "SELECT @SUM = SUM(AMOUNT) FROM ONEX.PRODLINES WHERE PRODUCTION = @PRODUCTION; SET @SUM = COALESCE(@SUM, 0); UPDATE ONEX.PRODUCTION SET AMOUNT = @SUM " +
            "WHERE ID = @PRODUCTION; SET @SUM = 0; SELECT @SUM = SUM(M.MHR * ((1.0 * P.MINUTES) / 60.0)) FROM ONEX.PRODUCTIONMACHINE AS P INNER JOIN ONEX.MACHINE AS M " +
            "ON P.MACHINE = M.ID WHERE P.PRODUCTION = @PRODUCTION; SET @SUM = COALESCE(@SUM, 0); UPDATE ONEX.PRODUCTION SET AMOUNT = AMOUNT + @SUM " +
            "WHERE ID = @PRODUCTION; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";       
        }

        /// <summary>
        /// Returns the text of ONEX.APPROVEPRODUCTION, which marks a production order as approved.
        /// </summary>
        public static string ApproveProduction()
        {
            // The only state check is that APPROVED is not already 'Y'; ENDED is not examined
            // here. After approval, ADDPLANNING refuses changes, and machine allocation and usage
            // become possible.
            return "CREATE PROCEDURE ONEX.APPROVEPRODUCTION (@OPERATOR INT, @SESSION INT, @PRODUCTION INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @APPROVED CHAR(1); " +
            "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; " +
            "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT @APPROVED = APPROVED FROM ONEX.PRODUCTION WHERE ID = @PRODUCTION; IF @@ROWCOUNT = 0 BEGIN " +
            "SET @ERROR = 'Production Order\nis not available now !'; THROW @ENO, @ERROR, 51; END; IF @APPROVED = 'Y' BEGIN SET @ERROR = 'This Production Order\n" +
            "is already Approved !'; THROW @ENO, @ERROR, 51; END; UPDATE ONEX.PRODUCTION SET APPROVED = 'Y' WHERE ID = @PRODUCTION; COMMIT TRANSACTION; END TRY BEGIN " +
            "CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string AddBOMMachines()
        {
            // The bill of material must exist. Its BOMMACHINE rows are then deleted and
            // re-inserted from @T with MACHINE, MINUTES and SEQUENCE. An empty @T leaves the bill
            // with no machines, and the delete and insert commit or roll back together.
            return "CREATE PROCEDURE ONEX.ADDBOMMACHINES (@OPERATOR INT, @SESSION INT, @PRODBOM INT, @T ONEX.GENERALTYPE " +
            "READONLY) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; " +
            "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT ID FROM ONEX.PRODBOM WHERE ID = @PRODBOM; IF @@ROWCOUNT = 0 BEGIN " +
            "SET @ERROR = 'Bill of Material is not available !'; THROW @ENO, @ERROR, 51; END; DELETE FROM ONEX.BOMMACHINE WHERE PRODBOM = @PRODBOM; " +
            "INSERT INTO ONEX.BOMMACHINE (PRODBOM, MACHINE, MINUTES, SEQUENCE) SELECT @PRODBOM, MACHINE, MINUTES, SEQUENCE FROM @T; COMMIT TRANSACTION; " +
            "END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string NewEditMachine()
        {
            // Machine names must be unique within a location: the same name may exist at another
            // LOCATION. On edit, the duplicate check uses the passed @LOCATION and excludes the
            // row's own ID, while the UPDATE leaves the stored LOCATION unchanged. @NID returns
            // the new ID on insert and 0 on edit.
            return "CREATE PROCEDURE ONEX.NEWEDITMACHINE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), " +
            "@LOCATION INT, @ACTIVE CHAR(1), @START INT, @STOP INT, @MHR DECIMAL(18,4), @RATE DECIMAL(18,4), @NID INT OUTPUT) AS SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION " +
            "ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN " +
            "SELECT ID FROM ONEX.MACHINE WHERE NAME = @NAME AND LOCATION = @LOCATION; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + " +
            "CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; INSERT INTO ONEX.MACHINE (NAME, LOCATION, ACTIVE, START, STOP, " +
            "MHR, RATE) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @LOCATION, @ACTIVE, @START, @STOP, @MHR, @RATE); SELECT @NID = ID FROM @T; END; " +
            "ELSE BEGIN SELECT ID FROM ONEX.MACHINE WHERE NAME = @NAME AND LOCATION = @LOCATION AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + " +
            "CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; UPDATE ONEX.MACHINE SET NAME = @NAME, ACTIVE = @ACTIVE, START = @START, STOP = @STOP, " +
            "MHR = @MHR, RATE = @RATE WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Activity is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; " +
            "END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Returns the text of ONEX.NEWPEOPLE, which creates a person together with a billing
        /// address (POSADDRESS) and links the two in both directions.
        /// </summary>
        public static string NewPeople()
        {
            // @MOBILE is trimmed before any check, so a mobile of only spaces counts as empty and
            // skips the mobile uniqueness check. The name uniqueness check runs only when @DUP is
            // exactly 'N'; any other value allows duplicate names. The PEOPLE row is inserted
            // first, storing SOUNDEX(@NAME), because POSADDRESS needs its ID. The table variable
            // @T is emptied with DELETE before it is reused, so the second SELECT reads only the
            // new POSADDRESS ID, which is then written back to PEOPLE.POSADDRESS. @NID returns the
            // person's ID.
            return "CREATE PROCEDURE ONEX.NEWPEOPLE (@OPERATOR INT, @SESSION INT, @NAME VARCHAR(100), @MOBILE VARCHAR(50), @TINNAME VARCHAR(20), " +
            "@STATE INT, @COUNTRY INT, @DUP CHAR(1), @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @POS INT = 0; DECLARE @T TABLE (ID INT); " +
            "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; " +
            "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SET @MOBILE = LTRIM(RTRIM(@MOBILE)); IF @DUP = 'N' BEGIN SELECT ID FROM " +
            "ONEX.PEOPLE WHERE NAME = @NAME; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
            "THROW @ENO, @ERROR, 51; END; END; IF LEN(@MOBILE) > 0 BEGIN SELECT ID FROM ONEX.POSADDRESS WHERE MOBILE = @MOBILE; " +
            "IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Billing Address with Mobile Number' + CHAR(13) + CHAR(10) + @MOBILE + CHAR(13) + CHAR(10) + " +
            "'already exists !'; THROW @ENO, @ERROR, 51; END; END; INSERT INTO ONEX.PEOPLE (NAME, COUNTRY, SOUNDEXCODE) OUTPUT INSERTED.ID INTO @T VALUES " +
            "(@NAME, @COUNTRY, SOUNDEX(@NAME)); SELECT @NID = ID FROM @T; DELETE FROM @T; INSERT INTO ONEX.POSADDRESS (NAME, PEOPLE, TINNAME, STATE, MOBILE) " +
            "OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @NID, @TINNAME, @STATE, @MOBILE); SELECT @POS = ID FROM @T; UPDATE ONEX.PEOPLE SET POSADDRESS = @POS WHERE ID = @NID; " +
            "COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }
    }
}
