/*
 * Builds and runs the T-SQL that sets up the ONEX schema on SQL Server. Each table has its own
 * static method that returns one CREATE TABLE statement as a string, and CreateTablesAsync sends
 * those strings one at a time through a single SqlCommand supplied by the caller. The builders
 * take no input and hold no state, so every call returns the same text, and any one of them can be
 * executed alone. Tables relate to each other only through plain INT columns that default to 0 or
 * 1. No FOREIGN KEY, CHECK or UNIQUE constraint is declared, so the order of creation has no
 * dependency, and every rule between rows has to be kept by the code that writes them.
 */
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// Static holder with no fields. Each member is either a public builder that returns one
    /// statement string or the runner that executes them, so nothing here needs an instance or
    /// disposal.
    /// </summary>
    public static class CoreTables
    {
        /// <summary>
        /// Runs the statements in a fixed sequence on one command. It overwrites CommandText and
        /// awaits ExecuteNonQueryAsync before moving on, so only one statement is in flight on the
        /// connection at a time. Whatever connection, transaction and timeout are already set on
        /// Command apply to every statement. The connection must be open and the ONEX schema must
        /// already exist. If a statement fails, the server error surfaces as an exception and the
        /// later statements are not sent. Tables created before the failure stay in place unless a
        /// transaction set by the caller is rolled back.
        /// </summary>
        public static async Task<bool> CreateTablesAsync(SqlCommand Command)
        {
            // Running this against a database that already holds one of these tables stops at that
            // table, because CREATE TABLE raises an error for a name that already exists in the
            // schema. Nothing here checks for existing tables first.
            Command.CommandText = Account();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AccountGroup();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AccountInfo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AccountSet();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AccountSGroup();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ADBal();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Address();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Advance();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AOBal();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Attribute();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AttributeDomain();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AYBal();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Barcode();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Batch();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Bill();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Bin();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Bom();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = BomDetail();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Budget();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = BulkData();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CardHolder();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CardScheme();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ChargeTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Consultant();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Copy();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Country();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CountryType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Despatch();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DocName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Document();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EMail();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EWAYCancelReason();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EWAYType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ExportColumn();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = FinTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = FinYear();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GDBal();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Goods();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GoodsCompany();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GoodsGroup();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GoodsInfo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GoodsSetting();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GPBal();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GridColumn();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GSTTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = HSN();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = HSNSAC();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Image();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Inventory();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = InvoiceType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = InvTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Item();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ItemInfo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ItemTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Job();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ListDomain();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Location();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Log();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Message();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = MovementType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Narration();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = NoteReason();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = NoteTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Operator();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PaymentTerm();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PayMode();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = People();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PinDis();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = POSAddress();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PriceCategory();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PriceTable();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PriceUpdate();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PrinterCode();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PrintCopy();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PrintForm();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PrintColumn();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Project();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ProdBom();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ProdBomLines();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Production();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ProdLines();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Property();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PropertyList();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Ohead();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Odetail();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = OlAddress();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Role();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Route();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Salesman();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Scheme();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Series();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Session();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Setting();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ShipMethod();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ShortAddress();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = State();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = StateType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Stock();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SubDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TaxAdjustment();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TaxRule();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TaxSlab();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TaxTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TaxSetting();
            await Command.ExecuteNonQueryAsync();
            // TRANS is created after CARDSCHEME, CHARGETRANS, FINTRANS and other tables that carry
            // a TRANS column. There are no foreign keys, so this placement has no effect on
            // whether the statements succeed.
            Command.CommandText = Trans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TransComm();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TransInfo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Transporter();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Unit();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UQC();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = VehicleType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = WorkOrder();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = YearSeries();
            await Command.ExecuteNonQueryAsync();
            // The foreman and machine tables come after PRODUCTION and PRODBOM in the sequence,
            // but like every other pair here they do not depend on each other at creation time.
            Command.CommandText = Foreman();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Machine();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = BomMachine();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ProductionMachine();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = MachineAllocation();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = MachineUsage();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = MachineUseReason();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AutoNumber();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DamHead();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DamDetail();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DamCustomer();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DamSupplier();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PricingPolicy();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Pricing();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = MessageFormats();
            await Command.ExecuteNonQueryAsync();
            // Budgets creates ONEX.BUDGETS, which is a separate table from ONEX.BUDGET created
            // earlier by Budget. BudAccount and BudAmount, which follow, create ONEX.BACCOUNT and
            // ONEX.BAMOUNT.
            Command.CommandText = Budgets();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = BudAccount();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = BudAmount();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Brand();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SaleType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Warehouse();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = WHGoods();
            await Command.ExecuteNonQueryAsync();
            // WHHeader, WHDetail and WHGoodsFlow create tables named WHTRANS, WHINVTRANS and
            // WHDBAL. Queries have to use those table names, not the method names.
            Command.CommandText = WHHeader();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = WHDetail();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = WHGoodsFlow();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = BINTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ExTable();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = POSPayments();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Till();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Coupon();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Employee();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Reo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GoodsDecImg();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = LocPrice();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = NewPrice();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = RFIDTrans();
            await Command.ExecuteNonQueryAsync();
            // This line is reached only after every statement above has completed without an
            // exception, so the method returns true whenever it returns at all. Callers detect
            // failure by catching the exception, not by testing the result.
            return true;
        }
        /// <summary>
        /// Year table with an identity ID, a STARTDATE and ENDDATE pair, and a LOCKED flag that
        /// starts as 'N'. Nothing checks that STARTDATE comes before ENDDATE or that the ranges of
        /// two rows do not overlap. Code that looks up the year for a given date must therefore
        /// handle zero or several matching rows.
        /// </summary>
        public static string FinYear()
        {
            // DATETIME holds values from the year 1753 onward, in steps of about 3 ms. A time such
            // as 23:59:59.999 is rounded on insert up to midnight of the next day, which matters
            // when a range end is compared with a date.
            return "CREATE TABLE [ONEX].[FINYEAR] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[STARTDATE] DATETIME, " +
                 "[ENDDATE] DATETIME, " +
                 "[LOCKED] CHAR (1) DEFAULT 'N')";
        }
        /// <summary>
        /// Settings store keyed by PROPERTY text, with one value slot for each kind (char, string,
        /// integer, decimal, datetime, boolean) beside a TYPE flag that starts as 'S'. The table
        /// has no key, so the same PROPERTY can be inserted twice, and a reader that expects one
        /// row must pick one itself. The table does not tie TYPE to the slot that is filled, so
        /// writers and readers have to agree on it.
        /// </summary>
        public static string Setting()
        {
            // PROPERTY is VARCHAR(25) here but VARCHAR(50) in TAXSETTING and GOODSSETTING, which
            // otherwise share this layout. With the usual ANSI_WARNINGS ON connection setting, a
            // 30-character name fits the other two tables but is rejected here with a truncation
            // error.
            return "CREATE TABLE [ONEX].[SETTING] (" +
                "[PROPERTY] VARCHAR (25) DEFAULT '', " +
                "[TYPE] CHAR (1) DEFAULT 'S', " +
                "[CHARVALUE] CHAR (1) DEFAULT '', " +
                "[STRINGVALUE] VARCHAR (100) DEFAULT '', " +
                "[INTEGERVALUE] INT DEFAULT 0, " +
                "[DECIMALVALUE] DECIMAL (18, 4) DEFAULT 0, " +
                "[DATETIMEVALUE] DATETIME, " +
                "[BOOLEANVALUE] CHAR (1) DEFAULT 'N')";
        }
        /// <summary>
        /// Stores a COLUMNORDER string per GRIDNAME, with no ID and no key. Two rows for the same
        /// grid can coexist, and the table alone cannot tell which one is newer. COLUMNORDER allows
        /// only 50 characters, against 1000 for PRINTCOLUMN.SELCOLS.
        /// </summary>
        public static string GridColumn()
        {
            return "CREATE TABLE [ONEX].[GRIDCOLUMN] (" +
                 "[GRIDNAME] VARCHAR (100) DEFAULT '', " +
                 "[COLUMNORDER] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Lookup table of ID and NAME. COUNTRY.COUNTRYTYPE defaults to 1, which equals the first
        /// ID assigned here, because IDENTITY with no arguments starts at 1 and steps by 1.
        /// </summary>
        public static string CountryType()
        {
            return "CREATE TABLE [ONEX].[COUNTRYTYPE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// Per-country settings in one wide row: name codes, tax and TIN options, currency text,
        /// date formats and an exchange rate. COUNTRYTYPE and STATETYPE default to 1, DECIMALS
        /// defaults to 2, and every text column starts empty. CURRENCYSYMBOL is the only NVARCHAR
        /// column in the table. The other text columns are VARCHAR, so they are limited to the code
        /// page of the database collation.
        /// </summary>
        public static string Country()
        {
            // EXCHANGERATE is DECIMAL(18,6), which allows 12 digits before the point and 6 after,
            // so a rate with seven decimals loses its last digit on insert. Most money columns in
            // this file use (18,4) instead. EXCHANGEDATE has no default and stays NULL until it is
            // written.
            return "CREATE TABLE [ONEX].[COUNTRY] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[LCID] VARCHAR (10) DEFAULT '', " +
                 "[ISOTHREECODE] VARCHAR(10) DEFAULT '', " +
                 "[ISOTWOCODE] VARCHAR(10) DEFAULT '', " +
                 "[COUNTRYTYPE] INT DEFAULT 1, " +
                 "[STATETYPE] INT DEFAULT 1, " +
                 "[TAXSYSTEM] CHAR (1) DEFAULT 'G', " +
                 "[TINFORMATCHECK] CHAR (1) DEFAULT 'N', " +
                 "[TINNAME] VARCHAR (20) DEFAULT '', " +
                 "[CURRENCYNAME] VARCHAR (100) DEFAULT '', " +
                 "[CURRENCYSYMBOL] NVARCHAR (30) DEFAULT '', " +
                 "[ISOCURRENCYSYMBOL] VARCHAR (10) DEFAULT '', " +
                 "[DENOMINATION] VARCHAR (20) DEFAULT '', " +
                 "[DECIMALS] INT DEFAULT 2, " +
                 "[DATEFORMAT] VARCHAR (20) DEFAULT '', " +
                 "[DEFDATEFORMAT] VARCHAR (20) DEFAULT '', " +
                 "[CHANGED] CHAR (1) DEFAULT '', " +
                 "[EXCHANGERATE] DECIMAL(18,6) DEFAULT 0, " +
                 "[EXCHANGEDATE] DATETIME)";
        }
        /// <summary>
        /// Lookup table of ID and NAME. COUNTRY.STATETYPE defaults to 1, which equals the first
        /// IDENTITY value here.
        /// </summary>
        public static string StateType()
        {
            return "CREATE TABLE [ONEX].[STATETYPE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// Region rows with a NAME of up to 50 characters, CODE and SHORTNAME of up to 10, and a
        /// TYPE flag that starts as 'S'. LOCATION, DESPATCH, ADDRESS, SCHEME and other tables keep
        /// a STATE INT that defaults to 0. Because IDENTITY starts at 1, a value of 0 matches no
        /// row created here.
        /// </summary>
        public static string State()
        {
            return "CREATE TABLE [ONEX].[STATE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[CODE] VARCHAR (10) DEFAULT '', " +
                 "[SHORTNAME] VARCHAR (10) DEFAULT '', " +
                 "[TYPE] CHAR (1) DEFAULT 'S')";
        }
        /// <summary>
        /// Named binary blob with a NAME of up to 30 characters. DATA is VARBINARY(MAX), which
        /// holds up to 2 GB per row and has no default, so a row inserted without data keeps NULL
        /// in that column.
        /// </summary>
        public static string Image()
        {
            return "CREATE TABLE [ONEX].[IMAGE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (30) DEFAULT '', " +
                 "[DATA] VARBINARY(MAX))";
        }
        /// <summary>
        /// Named control strings: NAME of up to 30 characters, DESCRIPTION up to 50 and CONTROLCODE
        /// up to 100. A longer control sequence is rejected rather than cut.
        /// </summary>
        public static string PrinterCode()
        {
            return "CREATE TABLE [ONEX].[PRINTERCODE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (30) DEFAULT '', " +
                 "[DESCRIPTION] VARCHAR (50) DEFAULT '', " +
                 "[CONTROLCODE] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// Form definitions. REPORT starts as 'D', TYPE as 'G' and VALID as 'N', so a newly
        /// inserted form is not marked valid until a writer sets the flag. FORMTEXT is
        /// NVARCHAR(MAX) and keeps Unicode text. DOCUMENT is an INT that defaults to 0.
        /// </summary>
        public static string PrintForm()
        {
            return "CREATE TABLE [ONEX].[PRINTFORM] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[REPORT] CHAR (1) DEFAULT 'D', " +
                 "[DOCUMENT] INT DEFAULT 0, " +
                 "[TYPE] CHAR (1) DEFAULT 'G', " +
                 "[FORMTEXT] NVARCHAR (MAX) DEFAULT '', " +
                 "[VALID] CHAR (1) DEFAULT 'N')";
        }
        /// <summary>
        /// Plain list of ID and NAME, with each name up to 50 characters.
        /// </summary>
        public static string PrintCopy()
        {
            return "CREATE TABLE [ONEX].[PRINTCOPY] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Print layout per grid. GRIDNAME ties a row to a grid by text, not by ID. SELCOLS allows
        /// 1000 characters, against 50 in EXPORTCOLUMN.SELCOLS and GRIDCOLUMN.COLUMNORDER, so a
        /// selection copied from here into those columns can be too long and be rejected.
        /// </summary>
        public static string PrintColumn()
        {
            return "CREATE TABLE [ONEX].[PRINTCOLUMN] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[GRIDNAME] VARCHAR (100) DEFAULT '', " +
                 "[CAPTION] VARCHAR (100) DEFAULT '', " +
                 "[SUBCAPTION] VARCHAR (100) DEFAULT '', " +
                 "[SELCOLS] VARCHAR (1000) DEFAULT '')";
        }
        /// <summary>
        /// Same GRIDNAME-to-SELCOLS shape as PRINTCOLUMN, without the caption columns and with
        /// SELCOLS cut to 50 characters. Each row has its own identity ID, so several rows for one
        /// grid can coexist.
        /// </summary>
        public static string ExportColumn()
        {
            return "CREATE TABLE [ONEX].[EXPORTCOLUMN] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[GRIDNAME] VARCHAR (100) DEFAULT '', " +
                 "[SELCOLS] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Body store: TYPE starts as 'I', HTML starts as 'N', and BODY is VARCHAR(MAX). A body can
        /// be very large, but it is held in the database code page, not as Unicode.
        /// </summary>
        public static string EMail()
        {
            return "CREATE TABLE [ONEX].[EMAIL] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TYPE] CHAR (1) DEFAULT 'I', " +
                 "[BODY] VARCHAR(MAX) DEFAULT '', " +
                "[HTML] CHAR (1) DEFAULT 'N')";
        }
        /// <summary>
        /// Same typed-slot layout as SETTING, with PROPERTY widened to 50 characters. This table
        /// has no key either, so keeping property names unique is up to the writer.
        /// </summary>
        public static string TaxSetting()
        {
            // CHARVALUE is CHAR(1) with an empty default. CHAR pads values to its length, so the
            // stored value is one space. That space equals '' in T-SQL comparisons but reads back
            // into .NET as " ".
            return "CREATE TABLE [ONEX].[TAXSETTING] (" +
                "[PROPERTY] VARCHAR (50) DEFAULT '', " +
                "[TYPE] CHAR (1) DEFAULT 'S', " +
                "[CHARVALUE] CHAR (1) DEFAULT '', " +
                "[STRINGVALUE] VARCHAR (100) DEFAULT '', " +
                "[INTEGERVALUE] INT DEFAULT 0, " +
                "[DECIMALVALUE] DECIMAL (18, 4) DEFAULT 0, " +
                "[DATETIMEVALUE] DATETIME, " +
                "[BOOLEANVALUE] CHAR (1) DEFAULT 'N')";
        }

        /// <summary>
        /// Named kinds with two flags, INOUT and CHANGE, both starting as 'I'. TRANS.TAXADJUSTMENT
        /// is an INT that defaults to 0, which no IDENTITY row here can have.
        /// </summary>
        public static string TaxAdjustment()
        {
            return "CREATE TABLE [ONEX].[TAXADJUSTMENT] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[NAME] VARCHAR (100) DEFAULT '', " +
                "[INOUT] CHAR (1) DEFAULT 'I', " +
                "[CHANGE] CHAR (1) DEFAULT 'I')";
        }
        /// <summary>
        /// RULENUMBER is text (VARCHAR(20)), not a number, so ordering by it follows character
        /// order: '10' sorts before '9' unless values are padded to the same width.
        /// </summary>
        public static string TaxRule()
        {
            return "CREATE TABLE [ONEX].[TAXRULE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[RULENUMBER] VARCHAR (20) DEFAULT '', " +
                 "[DESCRIPTION] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// Role rows with six INT columns (ACCOUNT, GOODS, GROUPS, DOCUMENT, DOCUMENTCRUD,
        /// GENERAL), each starting at 0 for a new role. OPERATOR.ROLE defaults to 1, which equals
        /// the first IDENTITY value of this table.
        /// </summary>
        public static string Role()
        {
            return "CREATE TABLE [ONEX].[ROLE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[GROUPS] INT DEFAULT 0, " +
                 "[DOCUMENT] INT DEFAULT 0, " +
                 "[DOCUMENTCRUD] INT DEFAULT 0, " +
                 "[GENERAL] INT DEFAULT 0)";
        }
        /// <summary>
        /// User rows with login text, one-character flags and INT links to other tables. ROLE and
        /// LOCATION start at 1, the first IDENTITY value of those tables. SALESMAN, FINYEAR,
        /// SESSION and OLSESSION start at 0, which matches no IDENTITY row. ACTIVE starts as 'Y',
        /// USERTYPE as 'A', and ADMIN, SINGLEUSER, APIUSER and POSMANAGER as 'N'.
        /// </summary>
        public static string Operator()
        {
            return "CREATE TABLE [ONEX].[OPERATOR] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[SHORTADDRESS] INT DEFAULT 0, " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[USERID] VARCHAR (20) DEFAULT '', " +
                 "[PASSWORD] INT DEFAULT 0, " +
                 "[ADMIN] CHAR (1) DEFAULT 'N', " +
                 "[SINGLEUSER] CHAR (1) DEFAULT 'N', " +
                 "[ROLE] INT DEFAULT 1, " +
                 "[LOCATION] INT DEFAULT 1, " +
                 "[DATE] DATETIME, " +
                 "[DOCBITS] INT DEFAULT 0, " +
                 "[FINYEAR] INT DEFAULT 0, " +
                 "[ONLINE] CHAR (1) DEFAULT 'N', " +
                 "[PRICE] CHAR (1) DEFAULT 'N', " +
                 "[DISCOUNT] CHAR (1) DEFAULT 'N', " +
                 "[USERTYPE] CHAR (1) DEFAULT 'A', " +
                 "[APIUSER] CHAR (1) DEFAULT 'N', " +
                 "[SALESMAN] INT DEFAULT 0, " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[OLPASSWORD] VARCHAR (10) DEFAULT '', " +
                 "[OLSESSION] INT DEFAULT 0, " +
                 "[POSMANAGER] CHAR(1) DEFAULT 'N', " +
                 "[PIN] VARCHAR (30) DEFAULT '', " +
                 "[SESSION] INT DEFAULT 0)";
        }
        /// <summary>
        /// One row per login. LOGIN and LOGOUT are DATETIME with no defaults, so a session whose
        /// end has not been recorded has NULL in LOGOUT. DATESORT is a 10-character text column
        /// next to them, and ordering by it is string order, not date order. TILL defaults to 0.
        /// </summary>
        public static string Session()
        {
            return "CREATE TABLE [ONEX].[SESSION] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[OPERATOR] INT DEFAULT 0, " +
                 "[LOGIN] DATETIME, " +
                 "[DATESORT] VARCHAR (10) DEFAULT '', " +
                 "[LOGOUT] DATETIME, " +
                 "[MACHINE] VARCHAR (100) DEFAULT '', " +
                 "[APIUSER] CHAR (1) DEFAULT 'N', " +
                 "[TILL] INT DEFAULT 0)";
        }
        /// <summary>
        /// Messages between two INT ids. SENDER defaults to 1 and RECEIPIENT defaults to 0; queries
        /// must use the column name exactly as RECEIPIENT. SUBJECT allows 50 characters and MESSAGE
        /// 300. TYPE starts as 'M', and URGENT and DISCARD start as 'N'.
        /// </summary>
        public static string Message()
        {
            return "CREATE TABLE [ONEX].[MESSAGE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[MID] INT DEFAULT 0, " +
                 "[DATE] DATETIME, " +
                 "[DATESORT] VARCHAR (10) DEFAULT '', " +
                 "[SENDER] INT DEFAULT 1, " +
                 "[RECEIPIENT] INT DEFAULT 0, " +
                 "[TYPE] CHAR (1) DEFAULT 'M', " +
                 "[SUBJECT] VARCHAR (50) DEFAULT '', " +
                 "[MESSAGE] VARCHAR (300) DEFAULT '', " +
                 "[URGENT] CHAR (1) DEFAULT 'N', " +
                 "[DISCARD] CHAR (1) DEFAULT 'N')";
        }
        /// <summary>
        /// Activity rows holding operator, session, date, an optional document reference and a
        /// message of up to 200 characters. TYPE is CHAR(1) with an empty default, so an unset
        /// value is stored as one space. SORTID is a 15-character text column separate from the
        /// identity ID, and any ordering drawn from it is string order.
        /// </summary>
        public static string Log()
        {
            return "CREATE TABLE [ONEX].[LOG] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[SORTID] VARCHAR (15) DEFAULT '', " +
                 "[OPERATOR] INT DEFAULT 0, " +
                 "[SESSION] INT DEFAULT 0, " +
                 "[DATE] DATETIME, " +
                 "[DATESORT] VARCHAR (10) DEFAULT '', " +
                 "[TYPE] CHAR (1) DEFAULT '', " +
                 "[DOCUMENT] INT DEFAULT 0, " +
                 "[DOCDATE] DATETIME, " +
                 "[NUMBER] VARCHAR (20) DEFAULT '', " +
                 "[MESSAGE] VARCHAR (200) DEFAULT '')";
        }
        /// <summary>
        /// Property definitions: TYPE starts as 'T', DECIMALS starts at 0, and NAME and DESCRIPTION
        /// allow up to 50 characters each. LISTDOMAIN and PROPERTYLIST each hold a PROPERTY INT
        /// that defaults to 0.
        /// </summary>
        public static string Property()
        {
            return "CREATE TABLE [ONEX].[PROPERTY] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[TYPE] CHAR (1) DEFAULT 'T', " +
                 "[DECIMALS] INT DEFAULT 0, " +
                 "[DESCRIPTION] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Name list keyed only by the PROPERTY INT. With no ID and no key, the same name can
        /// appear twice under one property, and rows can be told apart only by their values. An
        /// UPDATE or DELETE filtered on PROPERTY and NAME affects every duplicate.
        /// </summary>
        public static string ListDomain()
        {
            return "CREATE TABLE [ONEX].[LISTDOMAIN] (" +
                 "[PROPERTY] INT DEFAULT 0, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Link rows with ENTITY defaulting to 'G' and three INT columns, GOODS, SUBDOCUMENT and
        /// PROPERTY, all defaulting to 0. There is no key, so the same link can be stored more than
        /// once, and nothing stops a single row from setting both GOODS and SUBDOCUMENT.
        /// </summary>
        public static string PropertyList()
        {
            return "CREATE TABLE [ONEX].[PROPERTYLIST] (" +
                "[ENTITY] CHAR(1) DEFAULT 'G', " +
                "[GOODS] INT DEFAULT 0, " +
                "[SUBDOCUMENT] INT DEFAULT 0, " +
                "[PROPERTY] INT DEFAULT 0)";
        }
        /// <summary>
        /// Group tree. Each row has a PARENT INT (default 0) and a LISTORDER. TOPMOST, BUILTIN,
        /// TRADING, PANDL and TOTAL start as 'N', and ADDACCOUNT and ADDGROUP start as 'Y'. A new
        /// group's PARENT of 0 matches no IDENTITY row. Nothing prevents a cycle, such as a group
        /// naming itself or one of its descendants as parent, so code that walks up the tree must
        /// guard against loops.
        /// </summary>
        public static string AccountGroup()
        {
            // REPORT and REPORTSIDE are CHAR(1) with '' defaults, so an unset value is one space.
            // SCHEDULE is CHAR(2), so '' is stored as two spaces and a one-letter value such as
            // 'A' is padded to 'A '.
            return "CREATE TABLE [ONEX].[ACCOUNTGROUP] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[NAME] VARCHAR (100) DEFAULT '', " +
                "[PARENT] INT DEFAULT 0, " +
                "[LISTORDER] INT DEFAULT 0, " +
                "[TOPMOST] CHAR(1) DEFAULT 'N', " +
                "[BUILTIN] CHAR (1) DEFAULT 'N', " +
                "[TRADING] CHAR (1) DEFAULT 'N', " +
                "[PANDL] CHAR (1) DEFAULT 'N', " +
                "[REPORT] CHAR (1) DEFAULT '', " +
                "[REPORTSIDE] CHAR (1) DEFAULT '', " +
                "[TOTAL] CHAR (1) DEFAULT 'N', " +
                "[SCHEDULE] CHAR (2) DEFAULT '', " +
                "[TYPE] CHAR (1) DEFAULT 'X', " +
                "[ADDACCOUNT] CHAR (1) DEFAULT 'Y', " +
                "[ADDGROUP] CHAR (1) DEFAULT 'Y')";
        }
        /// <summary>
        /// Uses exactly the same column definitions as ACCOUNTGROUP under a different table name.
        /// The two builders are independent, so a column added to one must be added to the other by
        /// hand if the tables are to stay alike. ACCOUNT and BUDGET each carry both an ACCOUNTGROUP
        /// and an ACCOUNTSGROUP column.
        /// </summary>
        public static string AccountSGroup()
        {
            return "CREATE TABLE [ONEX].[ACCOUNTSGROUP] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[NAME] VARCHAR (100) DEFAULT '', " +
                "[PARENT] INT DEFAULT 0, " +
                "[LISTORDER] INT DEFAULT 0, " +
                "[TOPMOST] CHAR(1) DEFAULT 'N', " +
                "[BUILTIN] CHAR (1) DEFAULT 'N', " +
                "[TRADING] CHAR (1) DEFAULT 'N', " +
                "[PANDL] CHAR (1) DEFAULT 'N', " +
                "[REPORT] CHAR (1) DEFAULT '', " +
                "[REPORTSIDE] CHAR (1) DEFAULT '', " +
                "[TOTAL] CHAR (1) DEFAULT 'N', " +
                "[SCHEDULE] CHAR (2) DEFAULT '', " +
                "[TYPE] CHAR (1) DEFAULT 'X', " +
                "[ADDACCOUNT] CHAR (1) DEFAULT 'Y', " +
                "[ADDGROUP] CHAR (1) DEFAULT 'Y')";
        }
        /// <summary>
        /// Ledger account master. ACTIVE starts as 'Y', TYPE as 'O', and most flags as 'N'.
        /// ACCOUNTGROUP, ACCOUNTSGROUP and PRICINGPOLICY start at 0, while PRICECATEGORY starts at
        /// 1, the first IDENTITY value of PRICECATEGORY. NAME is limited to 50 characters here,
        /// although ACCOUNTINFO.LONGNAME and CHEQUENAME allow 100.
        /// </summary>
        public static string Account()
        {
            // UPDATED defaults to GETDATE(), the server's local clock at insert time. The default
            // applies only when an insert omits the column, and an UPDATE leaves the value
            // unchanged unless the statement sets it. PRIORPERIOD is DECIMAL(18,4), which allows
            // 14 digits before the point and 4 after, so 1234.56789 is stored as 1234.5679.
            return "CREATE TABLE [ONEX].[ACCOUNT] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[CODE] VARCHAR (20) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[TYPE] CHAR (1) DEFAULT 'O', " +
                 "[CASH] CHAR (1) DEFAULT 'N', " +
                 "[ACCOUNTGROUP] INT DEFAULT 0, " +
                 "[ACCOUNTSGROUP] INT DEFAULT 0, " +
                 "[CHARGE] CHAR (1) DEFAULT 'N', " +
                 "[PRICECATEGORY] INT DEFAULT 1, " +
                 "[PRICINGPOLICY] INT DEFAULT 0, " +
                 "[OBBREAKUP] CHAR (1) DEFAULT 'N', " +
                 "[DEPOSIT] CHAR (1) DEFAULT 'N', " +
                 "[PROJECT] CHAR (1) DEFAULT 'N', " +
                 "[PARTYTYPE] CHAR (4) DEFAULT '', " +
                 "[FOREIGNCURRENCY] CHAR (1) DEFAULT 'N', " +
                 "[NOINCEXP] CHAR (1) DEFAULT 'N', " +
                 "[PRIORPERIOD] DECIMAL (18, 4) DEFAULT 0, " +
                 "[UPDATED] DATETIME DEFAULT GETDATE(), " +
                 "[OLPASSWORD] VARCHAR (10) DEFAULT '', " +
                 "[OLSESSION] INT DEFAULT 0, " +
                 "[ONLINE] CHAR (1) DEFAULT 'N', " +
                 "[SOUNDEXCODE] VARCHAR (10) DEFAULT '')";
        }
        /// <summary>
        /// Extra details for an account, joined on ACCOUNT. The table has no key, so one account
        /// can gain several info rows, and a join from ACCOUNT then repeats the account row once
        /// for each. PROPERTIES is untyped XML: SQL Server rejects text that is not well-formed XML
        /// on insert, and leaves the column NULL when it is omitted.
        /// </summary>
        public static string AccountInfo()
        {
            // DISCOUNT, CREDITLIMIT and COMMISSION are DECIMAL(18,4) columns that default to 0, so
            // an unset credit limit and a limit of zero are the same stored value. CREDITPERIOD
            // and VERSION are INT columns that start at 0.
            return "CREATE TABLE [ONEX].[ACCOUNTINFO] (" +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[LONGNAME] VARCHAR (100) DEFAULT '', " +
                 "[CHEQUENAME] VARCHAR (100) DEFAULT '', " +
                 "[PAYMENTTERM] INT DEFAULT 0, " +
                 "[DISCOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[CREDITLIMIT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[SALESMAN] INT DEFAULT 0, " +
                 "[COMMISSION] DECIMAL (18, 4) DEFAULT 0, " +
                 "[ROUTE] INT DEFAULT 0, " +
                 "[BILLWISE] CHAR (1) DEFAULT 'N', " +
                 "[CREDITPERIOD] INT DEFAULT 0, " +
                 "[SUBACCOUNT] CHAR (1) DEFAULT 'N', " +
                 "[SPLCONTROL] CHAR (1) DEFAULT 'N', " +
                 "[CONTROLID] INT DEFAULT 0, " +
                 "[COUNTRY] INT DEFAULT 0, " +
                 "[AGENCY] CHAR (1) DEFAULT 'N', " +
                 "[SESSION] INT DEFAULT 0, " +
                 "[REMARKS] VARCHAR (100) DEFAULT '', " +
                 "[VERSION] INT DEFAULT 0, " +
                "[PROPERTIES] XML)";
        }
        /// <summary>
        /// Dated balance entries per account, stored as an AMOUNT with a SIDE flag ('D' by default)
        /// rather than as separate debit and credit columns. Any sum over these rows must take its
        /// sign from SIDE. The key is declared as PRIMARY KEY without CLUSTERED. SQL Server still
        /// makes it clustered when, as here, the table has no other clustered index.
        /// </summary>
        public static string AOBal()
        {
            // EXCHANGE is DECIMAL(18,4) here, two places fewer than COUNTRY.EXCHANGERATE and
            // TRANS.EXCHANGE. A rate such as 0.012345 copied into this column is held as 0.0123.
            return "CREATE TABLE [ONEX].[AOBAL] (" +
                "[ID] INT IDENTITY PRIMARY KEY, " +
                "[ACCOUNT] INT DEFAULT 0, " +
                "[DATE] DATETIME, " +
                "[SORTCOL] VARCHAR (10) DEFAULT '', " +
                "[AMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                "[SIDE] CHAR (1) DEFAULT 'D', " +
                "[EXCHANGE] DECIMAL (18, 4) DEFAULT 0, " +
                "[RECONCILED] CHAR (1) DEFAULT 'N', " +
                "[RECONDATE] DATETIME, " +
                "[DESCRIPTION] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Dated totals per account, kept as separate DEBIT and CREDIT columns. With no key, two
        /// rows can exist for the same ACCOUNT and DATE, so a figure taken from this table is the
        /// sum over all matching rows. DATE is DATETIME, so a row written with a time part does not
        /// equal a midnight value in an equality test.
        /// </summary>
        public static string ADBal()
        {
            return "CREATE TABLE [ONEX].[ADBAL] (" +
                "[ACCOUNT] INT DEFAULT 0, " +
                "[DATE] DATETIME, " +
                "[DEBIT] DECIMAL (18, 4) DEFAULT 0, " +
                "[CREDIT] DECIMAL (18, 4) DEFAULT 0)";
        }

        /// <summary>
        /// Same DEBIT and CREDIT pair as ADBAL, but split by an INT FINYEAR instead of a date.
        /// There is again no key, so nothing limits an account to one row per year. A debit of
        /// 500.0000 and a credit of 120.0000 differ by 380.0000, and with DECIMAL inputs that
        /// difference is exact.
        /// </summary>
        public static string AYBal()
        {
            return "CREATE TABLE [ONEX].[AYBAL] (" +
                "[ACCOUNT] INT DEFAULT 0, " +
                "[FINYEAR] INT DEFAULT 0, " +
                "[DEBIT] DECIMAL (18, 4) DEFAULT 0, " +
                "[CREDIT] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Budget figures with a YEAR total, one DECIMAL(18,4) column per month from JAN to DEC, a
        /// TYPE that starts as 'A' and a SIDE flag that starts as 'N'. Nothing ties YEAR to the
        /// month columns, so a row with 100 in every month and 0 in YEAR is accepted. Keeping them
        /// consistent is left to the writer.
        /// </summary>
        public static string Budget()
        {
            // DEC is a reserved word in T-SQL. It works as a column name here only because it is
            // bracketed, and every query that names it must also write [DEC].
            return "CREATE TABLE [ONEX].[BUDGET] (" +
                "[TYPE] CHAR (1) DEFAULT 'A', " +
                "[ACCOUNT] INT DEFAULT 0, " +
                "[ACCOUNTGROUP] INT DEFAULT 0, " +
                "[ACCOUNTSGROUP] INT DEFAULT 0, " +
                "[YEAR] DECIMAL (18, 4) DEFAULT 0, " +
                "[JAN] DECIMAL (18, 4) DEFAULT 0, " +
                "[FEB] DECIMAL (18, 4) DEFAULT 0, " +
                "[MAR] DECIMAL (18, 4) DEFAULT 0, " +
                "[APR] DECIMAL (18, 4) DEFAULT 0, " +
                "[MAY] DECIMAL (18, 4) DEFAULT 0, " +
                "[JUN] DECIMAL (18, 4) DEFAULT 0, " +
                "[JUL] DECIMAL (18, 4) DEFAULT 0, " +
                "[AUG] DECIMAL (18, 4) DEFAULT 0, " +
                "[SEP] DECIMAL (18, 4) DEFAULT 0, " +
                "[OCT] DECIMAL (18, 4) DEFAULT 0, " +
                "[NOV] DECIMAL (18, 4) DEFAULT 0, " +
                "[DEC] DECIMAL (18, 4) DEFAULT 0, " +
                "[SIDE] CHAR(1) DEFAULT 'N')";
        }
        /// <summary>
        /// Third copy of the typed-slot settings layout, with the same 50-character PROPERTY as
        /// TAXSETTING. A change to the slot columns of one settings builder does not reach the
        /// other two.
        /// </summary>
        public static string GoodsSetting()
        {
            return "CREATE TABLE [ONEX].[GOODSSETTING] (" +
                "[PROPERTY] VARCHAR (50) DEFAULT '', " +
                "[TYPE] CHAR (1) DEFAULT 'S', " +
                "[CHARVALUE] CHAR (1) DEFAULT '', " +
                "[STRINGVALUE] VARCHAR (100) DEFAULT '', " +
                "[INTEGERVALUE] INT DEFAULT 0, " +
                "[DECIMALVALUE] DECIMAL (18, 4) DEFAULT 0, " +
                "[DATETIMEVALUE] DATETIME, " +
                "[BOOLEANVALUE] CHAR (1) DEFAULT 'N')";
        }

        /// <summary>
        /// Category names of at most 10 characters. ACCOUNT.PRICECATEGORY starts at 1, the first
        /// IDENTITY value here, while TRANS.PRICECATEGORY and SUBDOCUMENT.PRICECATEGORY start at 0.
        /// </summary>
        public static string PriceCategory()
        {
            return "CREATE TABLE [ONEX].[PRICECATEGORY] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (10) DEFAULT '')";
        }
        /// <summary>
        /// Named rule with a BASE flag that starts as 'C' and four DECIMAL(18,4) percentage
        /// columns, PERCENTA to PERCENTD, that start at 0. No CHECK caps them, so values above 100
        /// or below 0 are stored as given.
        /// </summary>
        public static string PriceTable()
        {
            return "CREATE TABLE [ONEX].[PRICETABLE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[BASE] CHAR (1) DEFAULT 'C', " +
                 "[PERCENTA] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PERCENTB] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PERCENTC] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PERCENTD] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Goods group tree through a PARENT INT (default 0), with DISPLAY and SCHEME flags,
        /// PICTURE text of up to 200 characters and an HSN INT. As with the account groups, nothing
        /// stops a group from naming itself or a descendant as its PARENT.
        /// </summary>
        public static string GoodsGroup()
        {
            return "CREATE TABLE [ONEX].[GOODSGROUP] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[PARENT] INT DEFAULT 0, " +
                 "[DISPLAY] CHAR(1) DEFAULT 'N', " +
                 "[SCHEME] CHAR(1) DEFAULT 'N', " +
                 "[PICTURE] VARCHAR(200) DEFAULT '', " +
                 "[HSN] INT DEFAULT 0)";
        }
        /// <summary>
        /// ID, a NAME of up to 100 characters and a SHORTNAME of up to 15. GOODS.GOODSCOMPANY
        /// defaults to 0, which matches no row here.
        /// </summary>
        public static string GoodsCompany()
        {
            return "CREATE TABLE [ONEX].[GOODSCOMPANY] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[SHORTNAME] VARCHAR (15) DEFAULT '')";
        }
        /// <summary>
        /// Site rows with address text, contact text and a TIN, plus WORKSERIES and JOBSERIES INTs
        /// that default to 0 and a PAYMENT INT that defaults to 1. INVENTORY, GDBAL, GPBAL and
        /// OPERATOR default their LOCATION to 1, the first IDENTITY value here, while ITEM, TRANS
        /// and PROJECT default theirs to 0.
        /// </summary>
        public static string Location()
        {
            return "CREATE TABLE [ONEX].[LOCATION] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[STATE] INT DEFAULT 0, " +
                "[COMPANY] VARCHAR (100) DEFAULT '', " +
                "[ADDRESSONE] VARCHAR (100) DEFAULT '', " +
                "[ADDRESSTWO] VARCHAR (100) DEFAULT '', " +
                "[CITY] VARCHAR (100) DEFAULT '', " +
                "[PIN] VARCHAR (20) DEFAULT '', " +
                "[PHONE] VARCHAR (100) DEFAULT '', " +
                "[EMAIL] VARCHAR (100) DEFAULT '', " +
                "[WEBSITE] VARCHAR (100) DEFAULT '', " +
                "[TIN] VARCHAR (20) DEFAULT '', " +
                "[WORKSERIES] INT DEFAULT 0, " +
                "[JOBSERIES] INT DEFAULT 0, " +
                "[PAYMENT] INT DEFAULT 1, " +
                "[CODE] VARCHAR (20) DEFAULT '', " +
                "[NAME] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// Unit rows with a UNIT and a DIVISION name and a CONVERSION factor that defaults to 0,
        /// not 1. Code that divides by CONVERSION has to handle a row where it was never set,
        /// because division by 0 raises an error in T-SQL and throws in .NET decimal arithmetic.
        /// </summary>
        public static string Unit()
        {
            return "CREATE TABLE [ONEX].[UNIT] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[UNIT] VARCHAR (20) DEFAULT '', " +
                 "[DIVISION] VARCHAR (20) DEFAULT '', " +
                 "[CONVERSION] DECIMAL (18, 4) DEFAULT 0, " +
                 "[UQC] INT DEFAULT 0, " +
                 "[DUAL] CHAR(1) DEFAULT 'N')";
        }
        /// <summary>
        /// A short UNIT code of up to 10 characters and a NAME of up to 50. UNIT.UQC and HSN.UQC
        /// hold INT values that default to 0.
        /// </summary>
        public static string UQC()
        {
            return "CREATE TABLE [ONEX].[UQC] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[UNIT] VARCHAR (10) DEFAULT '', " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Plain list of ID and NAME. ATTRIBUTEDOMAIN rows name an ATTRIBUTE through an INT column.
        /// </summary>
        public static string Attribute()
        {
            return "CREATE TABLE [ONEX].[ATTRIBUTE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Names under an ATTRIBUTE, each with its own identity ID. No unique constraint is
        /// declared, so the same NAME can be stored twice under one attribute.
        /// </summary>
        public static string AttributeDomain()
        {
            return "CREATE TABLE [ONEX].[ATTRIBUTEDOMAIN] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[ATTRIBUTE] INT DEFAULT 0, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Named set of six INT columns (SUI, SUO, DNI, CNI, DNO, CNO), all defaulting to 0.
        /// GOODS.ACCOUNTSET defaults to 1, so a new goods row carries the ID of the first set
        /// created through IDENTITY.
        /// </summary>
        public static string AccountSet()
        {
            return "CREATE TABLE [ONEX].[ACCOUNTSET] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[NAME] VARCHAR (50) DEFAULT '', " +
                "[SUI] INT DEFAULT 0, " +
                "[SUO] INT DEFAULT 0, " +
                "[DNI] INT DEFAULT 0, " +
                "[CNI] INT DEFAULT 0, " +
                "[DNO] INT DEFAULT 0, " +
                "[CNO] INT DEFAULT 0)";
        }
        /// <summary>
        /// Code rows: the HSN code as text of up to 20 characters, a name of up to 100, and UQC and
        /// MAINTAX INTs that default to 0. Because the code is text, leading zeros are kept: '0401'
        /// stays four characters.
        /// </summary>
        public static string HSN()
        {
            return "CREATE TABLE [ONEX].[HSN] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[HSN] VARCHAR (20) DEFAULT '', " +
                "[HSNNAME] VARCHAR (100) DEFAULT '', " +
                "[UQC] INT DEFAULT 0, " +
                "[MAINTAX] INT DEFAULT 0)";
        }
        /// <summary>
        /// CODE of up to 20 characters, a TYPE that starts as 'G', and a DESCRIPTION of type
        /// VARCHAR(MAX). The HSN table keeps its own code list, and nothing in either table links
        /// the two.
        /// </summary>
        public static string HSNSAC()
        {
            return "CREATE TABLE [ONEX].[HSNSAC] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[CODE] VARCHAR (20) DEFAULT '', " +
                "[TYPE] CHAR (1) DEFAULT 'G', " +
                "[DESCRIPTION] VARCHAR(MAX) DEFAULT '')";
        }
        /// <summary>
        /// Goods master in one wide row: names, classification flags, unit and tax settings, INT
        /// links to other tables, and default rates. TRADING, INVENTORY, ACTIVE, TAXABLE and ITC
        /// start as 'Y', and most other flags start as 'N'. ACCOUNTSET and OFACTOR default to 1 and
        /// OUNIT to 'Box'. PARTITION and FILTER are the only columns in this file that default to
        /// -1, so a test for 0 does not match them on a fresh row.
        /// </summary>
        public static string Goods()
        {
            // Only SRATEA to SRATEC exist here, while BATCH, SCHEME and PRICEUPDATE also carry
            // SRATED, so a full rate set copied from those tables has no column for the fourth
            // rate. The literal default of the PRICEUPDATE column has 01 for both month and day,
            // so it parses the same under any DATEFORMAT setting.
            return "CREATE TABLE [ONEX].[GOODS] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[NAME] VARCHAR (50) DEFAULT '', " +
                "[SHORTNAME] VARCHAR (15) DEFAULT '', " +
                "[CODE] VARCHAR (50) DEFAULT '', " +
                "[TYPE] CHAR (1) DEFAULT 'G', " +
                "[GOODSTYPE] CHAR (1) DEFAULT 'S', " +
                "[TRADING] CHAR (1) DEFAULT 'Y', " +
                "[INVENTORY] CHAR (1) DEFAULT 'Y', " +
                "[CAPITAL] CHAR (1) DEFAULT 'N', " +
                "[NONGST] CHAR (1) DEFAULT 'N', " +
                "[CHARGE] CHAR (1) DEFAULT 'N', " +
                "[UNIT] INT DEFAULT 0, " +
                "[SUOUNIT] CHAR(1) DEFAULT 'U', " +
                "[HSN] INT DEFAULT 0, " +
                "[ITEM] CHAR (1) DEFAULT 'N', " +
                "[BATCH] CHAR (1) DEFAULT 'N', " +
                "[COUNTED] CHAR (1) DEFAULT 'N', " +
                "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                "[GOODSGROUP] INT DEFAULT 0, " +
                "[GOODSCOMPANY] INT DEFAULT 0, " +
                "[ACCOUNTSET] INT DEFAULT 1, " +
                "[ACCOUNT] INT DEFAULT 0, " +
                "[ALLOWFRACTION] CHAR(1) DEFAULT 'N', " +
                "[TAXABLE] CHAR(1) DEFAULT 'Y', " +
                "[MAINTAX] INT DEFAULT 0, " +
                "[CESS] DECIMAL(18,4) DEFAULT 0, " +
                "[SPLCESS] DECIMAL(18,4) DEFAULT 0, " +
                "[NONADVOLCESS] DECIMAL(18,4) DEFAULT 0, " +
                "[SCHEME] CHAR(1) DEFAULT 'N', " +
                "[DEPOSIT] CHAR (1) DEFAULT 'N', " +
                "[CHARGES] CHAR (1) DEFAULT 'N', " +
                "[PRICETABLE] INT DEFAULT 0, " +
                "[RCM] CHAR(1) DEFAULT 'N', " +
                "[ITC] CHAR(1) DEFAULT 'Y', " +
                "[TAXINCLUDED] CHAR(1) DEFAULT 'N', " +
                "[DISCOUNT] DECIMAL(18,4) DEFAULT 0, " +
                "[DEFBATCH] INT DEFAULT 0, " +
                "[TAXSLAB] INT DEFAULT 0, " +
                "[OUNIT] VARCHAR (10) DEFAULT 'Box', " +
                "[OFACTOR] DECIMAL (18, 4) DEFAULT 1, " +
                "[ONLINE] CHAR (1) DEFAULT 'N', " +
                "[BRAND] INT DEFAULT 0, " +
                "[BATCHMETHOD] CHAR(1) DEFAULT 'T', " +
                "[PICTURE] VARCHAR(200) DEFAULT '', " +
                "[EXPDAYS] INT DEFAULT 0, " +
                "[PRATE] DECIMAL (18, 4) DEFAULT 0, " +
                "[MRP] DECIMAL (18, 4) DEFAULT 0, " +
                "[COSTRATE] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEA] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEB] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEC] DECIMAL (18, 4) DEFAULT 0, " +
                "[MODEL] VARCHAR (20) DEFAULT '', " +
                "[BREORDER] CHAR (1) DEFAULT 'N', " +
                "[RFID] CHAR (1) DEFAULT 'N', " +
                "[PARTITION] INT DEFAULT -1, " +
                "[INDICATOR] VARCHAR (10) DEFAULT '', " +
                "[FILTER] INT DEFAULT -1, " +
                "[SERIALNUMBER] INT DEFAULT 0, " +
                "[BSNO] INT DEFAULT 0, " +
                "[ISNO] INT DEFAULT 0, " +
                "[PRICEUPDATE] DATETIME DEFAULT '2000-01-01', " +
                "[GTIN] VARCHAR (30) DEFAULT '', " +
                "[LONGNAME] VARCHAR (100) DEFAULT '', " +
                "[SOUNDEXCODE] VARCHAR (10) DEFAULT '')";
        }

        /// <summary>
        /// Extra details for a goods row, joined on GOODS with no key, so one goods ID can carry
        /// several info rows. UNAME is NVARCHAR(100) and keeps Unicode text, unlike the VARCHAR
        /// columns DESCRIPTION and LONGNAME. LONGTEXT is VARCHAR(MAX) and PROPERTIES is untyped
        /// XML.
        /// </summary>
        public static string GoodsInfo()
        {
            // MINIMUM, MAXIMUM, REORDER, ROQUANTITY and SAFETY are independent DECIMAL(18,4)
            // columns that default to 0. Nothing requires MINIMUM to be at most MAXIMUM, so a row
            // with MINIMUM 50 and MAXIMUM 20 is accepted. CHFACTOR starts at 0 here, while
            // CARDHOLDER.CHFACTOR starts at 1.
            return "CREATE TABLE [ONEX].[GOODSINFO] (" +
                "[GOODS] INT DEFAULT 0, " +
                "[DESCRIPTION] VARCHAR (100) DEFAULT '', " +
                "[UNAME] NVARCHAR (100) DEFAULT '', " +
                "[SCHEDULE] VARCHAR (20) DEFAULT '', " +
                "[FRACTION] DECIMAL (18, 4) DEFAULT 0, " +
                "[MINIMUM] DECIMAL (18, 4) DEFAULT 0, " +
                "[MAXIMUM] DECIMAL (18, 4) DEFAULT 0, " +
                "[REORDER] DECIMAL (18, 4) DEFAULT 0, " +
                "[ROQUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                "[SAFETY] DECIMAL (18, 4) DEFAULT 0, " +
                "[PARTNUMBER] VARCHAR (20) DEFAULT '', " +
                "[VENDOR] INT DEFAULT 0, " +
                "[SESSION] INT DEFAULT 0, " +
                "[CHEXCLUDE] CHAR(1) DEFAULT 'N', " +
                "[CHDISCOUNT] DECIMAL(18,4) DEFAULT 0, " +
                "[CHFACTOR] DECIMAL(18,4) DEFAULT 0, " +
                "[LONGTEXT] VARCHAR (MAX) DEFAULT '', " +
                "[LONGNAME] VARCHAR(100) DEFAULT '', " +
                "[PROPERTIES] XML)";
        }
        /// <summary>
        /// Batch rows for goods. A new batch is ACTIVE 'Y' and is named 'Default Batch' unless a
        /// name is given. MANDATE and EXPDATE are DATETIME columns that stay NULL when omitted.
        /// SRATEA to SRATED, PRATE, MRP and COSTRATE are DECIMAL(18,4) and start at 0.
        /// </summary>
        public static string Batch()
        {
            // BLENGTH, BWIDTH, BHEIGHT, BWEIGHT and BVOLUME are VARCHAR(30), not numbers. Any text
            // is accepted, and sorting or summing them needs a conversion first. CONVERSION
            // defaults to 0 here, as it does in UNIT and INVENTORY.
            return "CREATE TABLE [ONEX].[BATCH] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[GOODS] INT DEFAULT 0, " +
                "[ACTIVE] CHAR(1) DEFAULT 'Y', " +
                "[NAME] VARCHAR (30) DEFAULT 'Default Batch', " +
                "[CODE] VARCHAR (20) DEFAULT '', " +
                "[MANDATE] DATETIME, " +
                "[EXPDATE] DATETIME, " +
                "[DATESORT] VARCHAR (10) DEFAULT '', " +
                "[CONVERSION] DECIMAL (18, 4) DEFAULT 0, " +
                "[PRATE] DECIMAL (18, 4) DEFAULT 0, " +
                "[MRP] DECIMAL (18, 4) DEFAULT 0, " +
                "[COSTRATE] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEA] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEB] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEC] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATED] DECIMAL (18, 4) DEFAULT 0, " +
                "[BLENGTH] VARCHAR (30) DEFAULT '', " +
                "[BWIDTH] VARCHAR (30) DEFAULT '', " +
                "[BHEIGHT] VARCHAR (30) DEFAULT '', " +
                "[BWEIGHT] VARCHAR (30) DEFAULT '', " +
                "[BVOLUME] VARCHAR (30) DEFAULT '', " +
                "[BSNO] INT DEFAULT 0, " +
                "[SERIALNUMBER] INT DEFAULT 0, " +
                "[PROPERTIES] XML)";
        }

        /// <summary>
        /// Holding rows for a GOODS, BATCH and LOCATION combination, each with its own identity ID.
        /// No unique constraint covers that combination, so the same three values can appear twice,
        /// and a lookup by them may return several rows. LOCATION defaults to 1, and GOODS and
        /// BATCH to 0.
        /// </summary>
        public static string Inventory()
        {
            // OSTOCK, OVALUE and STOCK are DECIMAL(18,4), and with no CHECK declared they accept
            // negative values. A quantity of 2.5 is stored exactly, but 0.33333 is held as 0.3333.
            return "CREATE TABLE [ONEX].[INVENTORY] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[LOCATION] INT DEFAULT 1, " +
                 "[CONVERSION] DECIMAL (18, 4) DEFAULT 0, " +
                 "[OSTOCK] DECIMAL (18, 4) DEFAULT 0, " +
                 "[OVALUE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[STOCK] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Individually tracked items. NAME defaults to 'Default Name', ACTIVE to 'Y', and DAMAGED
        /// and COUNTED to 'N'. STOCK is an INT here, unlike the DECIMAL stock columns elsewhere, so
        /// fractions are not kept. DOCUMENT is VARCHAR(100) here, while most tables keep DOCUMENT
        /// as an INT.
        /// </summary>
        public static string Item()
        {
            return "CREATE TABLE [ONEX].[ITEM] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT 'Default Name', " +
                 "[CODE] VARCHAR (50) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[MANDATE] DATETIME, " +
                 "[EXPDATE] DATETIME, " +
                 "[DOCUMENT] VARCHAR (100) DEFAULT '', " +
                 "[STOCK] INT DEFAULT 0, " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[COUNTED] CHAR (1) DEFAULT 'N', " +
                 "[ISNO] INT DEFAULT 0, " +
                 "[PICTURE] VARCHAR(200) DEFAULT '', " +
                 "[DAMAGED] CHAR(1) DEFAULT 'N', " +
                 "[GOODS] INT DEFAULT 0)";
        }
        /// <summary>
        /// Per-item text joined on ITEM, with no key. DESCRIPTION is VARCHAR(MAX) and UDESCRIPTION
        /// is NVARCHAR(MAX); only the second keeps characters outside the database code page.
        /// PROPERTIES is untyped XML.
        /// </summary>
        public static string ItemInfo()
        {
            return "CREATE TABLE [ONEX].[ITEMINFO] (" +
                 "[ITEM] INT DEFAULT 0, " +
                 "[DESCRIPTION] VARCHAR (MAX) DEFAULT '', " +
                 "[UDESCRIPTION] NVARCHAR (MAX) DEFAULT '', " +
                 "[PROPERTIES] XML)";
        }
        /// <summary>
        /// Movement rows for a GOODS, BATCH, LOCATION and INVENTORY, each with a DATE, a TRANS INT,
        /// a QUANTITY, an AMOUNT and a SIDE flag that defaults to 'C'. TYPE starts as 'T'. As with
        /// AOBAL, a signed total has to be built from SIDE, because QUANTITY and AMOUNT are stored
        /// without a sign rule of their own.
        /// </summary>
        public static string GDBal()
        {
            // This statement, like several later ones, writes ONEX.GDBAL without brackets. Both
            // forms name the same object because neither part is a reserved word. SORTCOL is
            // 10-character text, and ordering by it is string order.
            return "CREATE TABLE ONEX.GDBAL (" +
                 "[ID] INT IDENTITY PRIMARY KEY, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[LOCATION] INT DEFAULT 1, " +
                 "[INVENTORY] INT DEFAULT 0, " +
                 "[SORTCOL] VARCHAR (10) DEFAULT '', " +
                 "[TYPE] CHAR (1) DEFAULT 'T', " +
                 "[DATE] DATETIME, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[SIDE] CHAR (1) DEFAULT 'C', " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Book and physical quantity pair for a GOODS, BATCH and LOCATION, with a SESSION and a
        /// DATE. There is no key, so two counts for the same goods on the same date are both kept,
        /// and a reader has to choose between them.
        /// </summary>
        public static string GPBal()
        {
            return "CREATE TABLE ONEX.GPBAL (" +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[LOCATION] INT DEFAULT 1, " +
                 "[SESSION] INT DEFAULT 0, " +
                 "[DATE] DATETIME, " +
                 "[BOOKSTOCK] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PHYSICALSTOCK] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Only two columns: an INT FINYEAR and a DECIMAL(18,4) VALUE. There is no key, so one year
        /// can have several VALUE rows, and the reader decides which one applies.
        /// </summary>
        public static string Stock()
        {
            return "CREATE TABLE ONEX.STOCK (" +
                 "[FINYEAR] INT DEFAULT 0, " +
                 "[VALUE] DECIMAL (18, 4) DEFAULT 0)";
        }


        /// <summary>
        /// Rules on goods, each with a BEGINDATE and ENDDATE (NULL when omitted), a TYPE that
        /// starts as 'R', quantity bounds and four rates. MINQUANTITY and MAXQUANTITY both default
        /// to 0 and no constraint orders them, so a rule with a minimum of 10 and a maximum of 5 is
        /// accepted. What a bound of 0 means is left to the code that applies the rule.
        /// </summary>
        public static string Scheme()
        {
            // CARDHOLDER is a CHAR(1) flag in this table, while CARDSCHEME.CARDHOLDER and
            // TRANS.CARDHOLDER are INT columns. The same column name carries two different types
            // across tables.
            return "CREATE TABLE [ONEX].[SCHEME] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[GOODS] INT DEFAULT 0, " +
                "[STATE] INT DEFAULT 0, " +
                "[BEGINDATE] DATETIME, " +
                "[ENDDATE] DATETIME, " +
                "[TYPE] CHAR (1) DEFAULT 'R', " +
                "[CARDHOLDER] CHAR (1) DEFAULT 'N', " +
                "[OTHERGOODS] INT DEFAULT 0, " +
                "[GOODSGROUP] INT DEFAULT 0, " +
                "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                "[MINQUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                "[MAXQUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                "[SINGLEBILL] CHAR (1) DEFAULT 'N', " +
                "[SRATEA] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEB] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEC] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATED] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Links a TRANS, a SCHEME and a CARDHOLDER (all INT, default 0) with a QUANTITY. Each link
        /// has its own identity ID, so the same three values can be recorded more than once.
        /// </summary>
        public static string CardScheme()
        {
            return "CREATE TABLE [ONEX].[CARDSCHEME] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[SCHEME] INT DEFAULT 0, " +
                 "[CARDHOLDER] INT DEFAULT 0, " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Queued rate rows per GOODS and BATCH on a DATE, with a full set of seven rates and a
        /// DONE flag that starts as 'N' and keeps that value until a writer changes it. GOODSSORT
        /// is a 15-character text column next to the INT GOODS, and ordering by it is text order.
        /// </summary>
        public static string PriceUpdate()
        {
            return "CREATE TABLE [ONEX].[PRICEUPDATE] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[GOODSSORT] VARCHAR (15) DEFAULT '', " +
                "[GOODS] INT DEFAULT 0, " +
                "[BATCH] INT DEFAULT 0, " +
                "[DATE] DATETIME, " +
                "[PRATE] DECIMAL (18, 4) DEFAULT 0, " +
                "[MRP] DECIMAL (18, 4) DEFAULT 0, " +
                "[COSTRATE] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEA] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEB] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEC] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATED] DECIMAL (18, 4) DEFAULT 0, " +
                "[DONE] CHAR (1) DEFAULT 'N')";
        }
        /// <summary>
        /// Maps a GOODS and LOCATION pair to a BIN label of up to 20 characters. There is no key,
        /// so one goods item can have several bin labels at the same location.
        /// </summary>
        public static string Bin()
        {
            return "CREATE TABLE [ONEX].[BIN] (" +
                 "[GOODS] INT DEFAULT 0, " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[BIN] VARCHAR (20) DEFAULT '')";
        }
        /// <summary>
        /// Extra codes for goods. Each row pairs a GOODS INT with a CODE of up to 50 characters and
        /// has its own ID. CODE has no unique constraint, so the same code can be stored for two
        /// goods, and a lookup by code may return more than one row.
        /// </summary>
        public static string Barcode()
        {
            return "CREATE TABLE [ONEX].[BARCODE] (" +
                    "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                    "[GOODS] INT DEFAULT 0, " +
                     "[CODE] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Stand-alone address rows with contact numbers, e-mail, TIN and PAN text. STATE is an INT
        /// that defaults to 0. PIN is text of up to 10 characters, so leading zeros are kept.
        /// </summary>
        public static string Despatch()
        {
            return "CREATE TABLE [ONEX].[DESPATCH] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[COMPANY] VARCHAR (50) DEFAULT '', " +
                 "[ADDRESSA] VARCHAR (100) DEFAULT '', " +
                 "[ADDRESSB] VARCHAR (100) DEFAULT '', " +
                 "[CITY] VARCHAR (50) DEFAULT '', " +
                 "[STATE] INT DEFAULT 0, " +
                 "[PIN] VARCHAR (10) DEFAULT '', " +
                 "[PHONE] VARCHAR (50) DEFAULT '', " +
                 "[MOBILE] VARCHAR (50) DEFAULT '', " +
                 "[EMAIL] VARCHAR (100) DEFAULT '', " +
                 "[TIN] VARCHAR (20) DEFAULT '', " +
                 "[PAN] VARCHAR (20) DEFAULT '')";
        }
        /// <summary>
        /// Address rows tied to an ACCOUNT and a PEOPLE row, with tax identifiers, REGISTERED and
        /// COMPOSIT flags that start as 'N', shipping links, address and contact text, two licence
        /// fields and a VERSION INT. ADDRESS shares most of these columns but not all. This table
        /// has RELATION and CONTACTJOB where ADDRESS has TAXATION and CONTACTSTATUS. It has the
        /// licence columns but lacks COMPANY, COUNTRY and SOUNDEXCODE. A row copied between the two
        /// tables needs these columns mapped by hand.
        /// </summary>
        public static string POSAddress()
        {
            return "CREATE TABLE [ONEX].[POSADDRESS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[PEOPLE] INT DEFAULT 0, " +
                 "[TINNAME] VARCHAR (20) DEFAULT '', " +
                 "[TIN] VARCHAR (20) DEFAULT '', " +
                 "[PAN] VARCHAR (20) DEFAULT '', " +
                 "[REGISTERED] CHAR (1) DEFAULT 'N', " +
                 "[COMPOSIT] CHAR(1) DEFAULT 'N', " +
                 "[RELATION] INT DEFAULT 0, " +
                 "[SHIPMETHOD] INT DEFAULT 0, " +
                 "[TRANSPORTER] INT DEFAULT 0, " +
                 "[ADDRESSA] VARCHAR (100) DEFAULT '', " +
                 "[ADDRESSB] VARCHAR (100) DEFAULT '', " +
                 "[CITY] VARCHAR (50) DEFAULT '', " +
                 "[STATE] INT DEFAULT 0, " +
                 "[STATENAME] VARCHAR(50) DEFAULT '', " +
                 "[PIN] VARCHAR (10) DEFAULT '', " +
                 "[PHONE] VARCHAR (50) DEFAULT '', " +
                 "[MOBILE] VARCHAR (50) DEFAULT '', " +
                 "[EMAIL] VARCHAR (100) DEFAULT '', " +
                 "[WEBSITE] VARCHAR (100) DEFAULT '', " +
                 "[CONTACTNAME] VARCHAR (50) DEFAULT '', " +
                 "[CONTACTJOB] VARCHAR (50) DEFAULT '', " +
                 "[CONTACTPHONE] VARCHAR (50) DEFAULT '', " +
                 "[LICENCEA] VARCHAR (50) DEFAULT '', " +
                 "[LICENCEB] VARCHAR (50) DEFAULT '', " +
                 "[VERSION] INT DEFAULT 0)";
        }

        /// <summary>
        /// General address rows with the same tax, shipping and contact layout as POSADDRESS, plus
        /// COMPANY, COUNTRY and SOUNDEXCODE. STATE is an INT, and STATENAME holds the state name as
        /// text beside it. Nothing keeps the two in step, so changing STATE leaves STATENAME as it
        /// was.
        /// </summary>
        public static string Address()
        {
            // PIN is VARCHAR(10) here, while LOCATION.PIN allows 20. A 12-character value stored
            // for a location cannot be copied into this column without a truncation error.
            return "CREATE TABLE [ONEX].[ADDRESS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                  "[PEOPLE] INT DEFAULT 0, " +
                 "[TINNAME] VARCHAR (20) DEFAULT '', " +
                 "[TIN] VARCHAR (20) DEFAULT '', " +
                 "[PAN] VARCHAR (20) DEFAULT '', " +
                 "[REGISTERED] CHAR (1) DEFAULT 'N', " +
                 "[COMPOSIT] CHAR(1) DEFAULT 'N', " +
                 "[TAXATION] INT DEFAULT 0, " +
                 "[SHIPMETHOD] INT DEFAULT 0, " +
                 "[TRANSPORTER] INT DEFAULT 0, " +
                 "[COMPANY] VARCHAR (50) DEFAULT '', " +
                 "[ADDRESSA] VARCHAR (100) DEFAULT '', " +
                 "[ADDRESSB] VARCHAR (100) DEFAULT '', " +
                 "[CITY] VARCHAR (50) DEFAULT '', " +
                 "[STATE] INT DEFAULT 0, " +
                 "[STATENAME] VARCHAR(50) DEFAULT '', " +
                 "[COUNTRY] INT DEFAULT 0, " +
                 "[PIN] VARCHAR (10) DEFAULT '', " +
                 "[PHONE] VARCHAR (50) DEFAULT '', " +
                 "[MOBILE] VARCHAR (50) DEFAULT '', " +
                 "[EMAIL] VARCHAR (100) DEFAULT '', " +
                 "[WEBSITE] VARCHAR (100) DEFAULT '', " +
                 "[CONTACTNAME] VARCHAR (50) DEFAULT '', " +
                 "[CONTACTSTATUS] VARCHAR (50) DEFAULT '', " +
                 "[CONTACTPHONE] VARCHAR (50) DEFAULT '', " +
                 "[VERSION] INT DEFAULT 0, " +
                 "[SOUNDEXCODE] VARCHAR (10) DEFAULT '')";
        }
        /// <summary>
        /// Compact address rows with company, street lines, city, a STATE INT plus STATENAME text,
        /// COUNTRY, PIN, phones, e-mail, TIN and a 10-character SOUNDEXCODE. OPERATOR, JOB,
        /// SALESMAN, CARDHOLDER, WORKORDER and WAREHOUSE each keep a SHORTADDRESS INT that defaults
        /// to 0.
        /// </summary>
        public static string ShortAddress()
        {
            return "CREATE TABLE [ONEX].[SHORTADDRESS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[COMPANY] VARCHAR (100) DEFAULT '', " +
                 "[ADDRESSA] VARCHAR (100) DEFAULT '', " +
                 "[ADDRESSB] VARCHAR (100) DEFAULT '', " +
                 "[CITY] VARCHAR (50) DEFAULT '', " +
                 "[STATE] INT DEFAULT 0, " +
                 "[STATENAME] VARCHAR(50) DEFAULT '', " +
                 "[COUNTRY] INT DEFAULT 0, " +
                 "[PIN] VARCHAR (10) DEFAULT '', " +
                 "[PHONE] VARCHAR (50) DEFAULT '', " +
                 "[MOBILE] VARCHAR (50) DEFAULT '', " +
                 "[EMAIL] VARCHAR (100) DEFAULT '', " +
                 "[TIN] VARCHAR (20) DEFAULT '', " +
                 "[SOUNDEXCODE] VARCHAR (10) DEFAULT '')";
        }

        /// <summary>
        /// Each row pairs a SUBDOCUMENT INT and a COPY INT with a NAME of up to 50 characters.
        /// There is no key, so nothing stops the same pair from repeating.
        /// </summary>
        public static string Copy()
        {
            return "CREATE TABLE [ONEX].[COPY] (" +
                 "[SUBDOCUMENT] INT DEFAULT 0, " +
                 "[COPY] INT DEFAULT 0, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// List of ID and NAME. ACCOUNTINFO.PAYMENTTERM is an INT, but TRANSINFO.PAYMENTTERM is
        /// VARCHAR(100), so a transaction row holds text in that column, not an ID.
        /// </summary>
        public static string PaymentTerm()
        {
            return "CREATE TABLE [ONEX].[PAYMENTTERM] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// List of ID and NAME. TRANS.NOTEREASON defaults to 0, which matches none of these rows.
        /// </summary>
        public static string NoteReason()
        {
            return "CREATE TABLE [ONEX].[NOTEREASON] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// Numbering rows with a LEGALNAME, a PREFIX of up to 15 characters, a ZERO flag that
        /// starts as 'Y', and a WIDTH INT that starts at 10. YEARSERIES and SUBDOCUMENT each hold a
        /// SERIES INT that defaults to 0.
        /// </summary>
        public static string Series()
        {
            return "CREATE TABLE [ONEX].[SERIES] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[LEGALNAME] VARCHAR (100) DEFAULT '', " +
                 "[PREFIX] VARCHAR (15) DEFAULT '', " +
                 "[ZERO] CHAR (1) DEFAULT 'Y', " +
                 "[WIDTH] INT DEFAULT 10)";
        }
        /// <summary>
        /// Links a SERIES to a FINYEAR with a SUFFIX INT that starts at 0. There is no key, so the
        /// same series and year can have two rows with different SUFFIX values, and a reader must
        /// choose between them.
        /// </summary>
        public static string YearSeries()
        {
            return "CREATE TABLE [ONEX].[YEARSERIES] (" +
                "[SERIES] INT DEFAULT 0, " +
                "[FINYEAR] INT DEFAULT 0, " +
                "[SUFFIX] INT DEFAULT 0)";
        }
        /// <summary>
        /// Named TEMPLATE text of up to 200 characters. TRANSINFO.NARRATION also allows 200
        /// characters, while FINTRANS.NARRATION and INVTRANS.NARRATION allow only 50, so longer
        /// text cannot be copied into those two.
        /// </summary>
        public static string Narration()
        {
            return "CREATE TABLE [ONEX].[NARRATION] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[TEMPLATE] VARCHAR (200) DEFAULT '')";
        }
        /// <summary>
        /// Document kinds with a NAME, a three-character DTYPE and one-character flags. DTYPE is
        /// CHAR(3), so a two-letter code such as 'SA' is stored padded as 'SA ' and reads back with
        /// the trailing space. T-SQL equality still matches 'SA', but a plain .NET string
        /// comparison does not.
        /// </summary>
        public static string Document()
        {
            return "CREATE TABLE [ONEX].[DOCUMENT] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[DTYPE] CHAR (3) DEFAULT '', " +
                 "[TRADING] CHAR (1) DEFAULT 'Y', " +
                 "[TAXED] CHAR (1) DEFAULT 'Y', " +
                 "[INOUT] CHAR (1) DEFAULT '', " +
                 "[INVENTORY] CHAR (1) DEFAULT 'Y', " +
                 "[BALANCE] CHAR (1) DEFAULT 'Y', " +
                 "[MAINSIDE] CHAR (1) DEFAULT 'D', " +
                 "[VIEWBOX] CHAR(1) DEFAULT 'G', " +
                "[MOVEMENT] CHAR (1) DEFAULT '')";
        }
        /// <summary>
        /// Settings per sub-document: a DOCUMENT INT, names, a numbering SERIES, print, stock, tax
        /// and link options, defaults for new lines, and a MESSAGE of up to 50 characters. Most
        /// flags are 'Y' or 'N'. TYPE, GOODSTYPE, CAPITAL, TRADING, INVENTORY and REGISTERED
        /// default to '', so they hold a single space until set, and an unset value differs from
        /// both 'Y' and 'N'.
        /// </summary>
        public static string SubDocument()
        {
            // Not all INT defaults are 0: SUPPLYTYPE starts at 2, MOVETONEW at 1, MOVETONAME at 2,
            // EXPIRYWARN at 60 and EXPIRYSTOP at 30, so a new row already carries non-zero values
            // in these columns. LIMIT, QUANTITY and DISCOUNT are DECIMAL(18,4) and start at 0.
            return "CREATE TABLE [ONEX].[SUBDOCUMENT] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[DOCUMENT] INT DEFAULT 0, " +
                "[NAME] VARCHAR (100) DEFAULT '', " +
                "[SHORTNAME] VARCHAR (10) DEFAULT '', " +
                "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                "[SERIES] INT DEFAULT 0, " +
                "[AUTONEW] CHAR (1) DEFAULT 'Y', " +
                "[NOSTOCK] CHAR (1) DEFAULT 'N', " +
                "[STOCK] CHAR (1) DEFAULT 'N', " +
                "[ROLE] INT DEFAULT 0, " +
                "[LOCKED] CHAR (1) DEFAULT 'N', " +
                "[MAINACCOUNT] INT DEFAULT 0, " +
                "[TYPE] CHAR (1) DEFAULT '', " +
                "[GOODSTYPE] CHAR (1) DEFAULT '', " +
                "[CAPITAL] CHAR (1) DEFAULT '', " +
                "[TRADING] CHAR (1) DEFAULT '', " +
                "[INVENTORY] CHAR (1) DEFAULT '', " +
                "[NEGATIVE] CHAR (1) DEFAULT 'N', " +
                "[EXPIREDBATCH] CHAR (1) DEFAULT 'N', " +
                "[NOSTOCKBATCH] CHAR (1) DEFAULT 'N', " +
                "[EXPIRYWARN] INT DEFAULT 60, " +
                "[EXPIRYSTOP] INT DEFAULT 30, " +
                "[LIMIT] DECIMAL (18, 4) DEFAULT 0, " +
                "[PRINTONSAVE] CHAR (1) DEFAULT 'N', " +
                "[PRINTFORM] INT DEFAULT 0, " +
                "[CHOOSEFORM] CHAR (1) DEFAULT 'N', " +
                "[DOCNAME] INT DEFAULT 0, " +
                "[SUPPLYTYPE] INT DEFAULT 2, " +
                "[REGISTERED] CHAR (1) DEFAULT '', " +
                "[RELATION] INT DEFAULT 0, " +
                "[COUNTRYTYPE] INT DEFAULT 0, " +
                "[TAXABLE] CHAR (1) DEFAULT 'Y', " +
                "[EXEMPTED] CHAR (1) DEFAULT 'N', " +
                "[ZERORATED] CHAR (1) DEFAULT 'N', " +
                "[RCM] CHAR (1) DEFAULT 'N', " +
                "[ITC] CHAR (1) DEFAULT 'Y', " +
                "[CESS] CHAR (1) DEFAULT 'Y', " +
                "[SPLCESS] CHAR (1) DEFAULT 'N', " +
                "[NAVCESS] CHAR (1) DEFAULT 'N', " +
                "[AMOUNTPOST] CHAR (1) DEFAULT 'Y', " +
                "[TAXPOST] CHAR (1) DEFAULT 'Y', " +
                "[DAILYLIMIT] CHAR (1) DEFAULT 'N', " +
                "[TAXFREE] CHAR (1) DEFAULT 'N', " +
                "[INOUT] CHAR (1) DEFAULT 'I', " +
                "[TOURIST] CHAR (1) DEFAULT 'N', " +
                "[MAINTAX] INT DEFAULT 0, " +
                "[ALTTAX] CHAR (1) DEFAULT 'N', " +
                "[AUTOTAX] CHAR (1) DEFAULT 'Y', " +
                "[LINKACCOUNT] INT DEFAULT 0, " +
                "[UNIT] CHAR (1) DEFAULT 'U', " +
                "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                "[BARCODE] CHAR (1) DEFAULT 'N', " +
                "[REPEAT] CHAR(1) DEFAULT 'N', " +
                "[DISCOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                "[ROUNDOFF] CHAR (1) DEFAULT 'N', " +
                "[MOVETONEW] INT DEFAULT 1, " +
                "[MOVETONAME] INT DEFAULT 2, " +
                "[MOVETOQUANTITY] INT DEFAULT 0, " +
                "[MOVETORATE] INT DEFAULT 0, " +
                "[NARRATION] INT DEFAULT 0, " +
                "[INVOICETYPE] INT DEFAULT 0, " +
                "[PRICECATEGORY] INT DEFAULT 0, " +
                "[ACCOUNTGROUP] INT DEFAULT 0, " +
                "[MESSAGE] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// ID with a SHORTNAME of up to 10 characters and a NAME of up to 50. TRANS and SUBDOCUMENT
        /// each have an INVOICETYPE INT that defaults to 0.
        /// </summary>
        public static string InvoiceType()
        {
            return "CREATE TABLE [ONEX].[INVOICETYPE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[SHORTNAME] VARCHAR (10) DEFAULT '', " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        public static string SupplySubType()
        {
            return "CREATE TABLE [ONEX].[SUPPLYSUBTYPE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// List of ID and NAME. TRANS.MOVEMENTTYPE is an INT that defaults to 0, while
        /// DOCUMENT.MOVEMENT is a separate CHAR(1) flag.
        /// </summary>
        public static string MovementType()
        {
            return "CREATE TABLE [ONEX].[MOVEMENTTYPE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// Transaction header: document kind, numbering, date, parties, tax flags, totals and
        /// status flags for one transaction in a single row. FINTRANS, INVTRANS, GSTTRANS,
        /// TRANSINFO and other tables carry a TRANS INT. Link columns such as ACCOUNT, SALESMAN,
        /// ROUTE, PROJECT and NEXTTRANS default to 0, while PAYMODE defaults to 1.
        /// </summary>
        public static string Trans()
        {
            // DATESORT (10 characters), TRANSORT (30) and REVERSEDATE (8) are text columns beside
            // the DATETIME DATE. Ordering on them is character order, so it follows the intended
            // sequence only if every writer fills them in the same fixed-width layout. EXCHANGE is
            // DECIMAL(18,6), matching COUNTRY.EXCHANGERATE. COMPLETED starts as 'Y', while
            // PROCESSED, PRINTED, APPROVED and LOCKED start as 'N'.
            return "CREATE TABLE [ONEX].[TRANS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[HID] INT DEFAULT 0, " +
                 "[LID] INT DEFAULT 0, " +
                 "[PID] INT DEFAULT 0, " +
                 "[NEXTTRANS] INT DEFAULT 0, " +
                 "[PREVTRANS] INT DEFAULT 0, " +
                 "[DOCUMENT] INT DEFAULT 0, " +
                 "[SUBDOCUMENT] INT DEFAULT 0, " +
                 "[TYPE] CHAR (1) DEFAULT 'R', " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[TILL] INT DEFAULT 0, " +
                 "[FINYEAR] INT DEFAULT 0, " +
                 "[DATE] DATETIME, " +
                 "[DATESORT] VARCHAR (10) DEFAULT '', " +
                 "[TRANSORT] VARCHAR (30) DEFAULT '', " +
                 "[REVERSEDATE] VARCHAR (8) DEFAULT '', " +
                 "[NUMBER] VARCHAR (20) DEFAULT '', " +
                 "[GOODSINOUT] CHAR (1) DEFAULT 'O', " +
                 "[BALANCE] CHAR (1) DEFAULT 'Y', " +
                 "[DOCNAME] INT DEFAULT 0, " +
                 "[BILL] CHAR (1) DEFAULT 'N', " +
                 "[TRANSFER] CHAR (1) DEFAULT 'N', " +
                 "[CREDITPERIOD] INT DEFAULT 0, " +
                 "[PRIORPERIOD] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PRINTFORM] INT DEFAULT 0, " +
                 "[PRINTED] CHAR (1) DEFAULT 'N', " +
                 "[APPROVED] CHAR (1) DEFAULT 'N', " +
                 "[INVOICED] CHAR (1) DEFAULT 'N', " +
                 "[TOPRINT] CHAR (1) DEFAULT 'N', " +
                 "[LOCKED] CHAR (1) DEFAULT 'N', " +
                 "[MIXED] CHAR (1) DEFAULT 'Y', " +
                 "[EMAIL] CHAR (1) DEFAULT 'N', " +
                 "[MISSING] CHAR (1) DEFAULT 'N', " +
                 "[REFUND] CHAR (1) DEFAULT 'N', " +
                 "[CLOSED] CHAR (1) DEFAULT 'N', " +
                 "[SUPPLYTYPE] INT DEFAULT 0, " +
                 "[RELATION] INT DEFAULT 0, " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[PEOPLE] INT DEFAULT 0, " +
                 "[EMPLOYEE] INT DEFAULT 0, " +
                 "[SALESMAN] INT DEFAULT 0, " +
                 "[ROUTE] INT DEFAULT 0, " +
                 "[CARDHOLDER] INT DEFAULT 0, " +
                 "[CONSULTANT] INT DEFAULT 0, " +
                 "[JOBWORK] INT DEFAULT 0, " +
                 "[WORKORDER] INT DEFAULT 0, " +
                 "[PROJECT] INT DEFAULT 0, " +
                 "[BOM] INT DEFAULT 0, " +
                 "[MOVEMENTTYPE] INT DEFAULT 0, " +
                 "[NOTEREASON] INT DEFAULT 0, " +
                 "[INVOICETYPE] INT DEFAULT 0, " +
                 "[PRICECATEGORY] INT DEFAULT 0, " +
                 "[PAYMODE] INT DEFAULT 1, " +
                 "[EXCHANGE] DECIMAL (18, 6) DEFAULT 0, " +
                 "[EXCHANGEPL] CHAR(1) DEFAULT 'N', " +
                 "[APPROPRIATION] CHAR (1) DEFAULT 'N', " +
                 "[ADVANCE] CHAR (1) DEFAULT 'N', " +
                 "[ADVANCETYPE] CHAR (1) DEFAULT 'A', " +
                 "[TAXADJUSTMENT] INT DEFAULT 0, " +
                 "[TAXRULE] INT DEFAULT 0, " +
                 "[TAXABLE] CHAR (1) DEFAULT 'Y', " +
                 "[AMOUNTPOST] CHAR (1) DEFAULT 'Y', " +
                 "[TAXPOST] CHAR (1) DEFAULT 'Y', " +
                 "[TAXFREE] CHAR (1) DEFAULT 'N', " +
                 "[REVISED] CHAR (1) DEFAULT 'N', " +
                 "[INOUT] CHAR (1) DEFAULT '', " +
                 "[MAINTAX] INT DEFAULT 0, " +
                 "[ALTTAX] CHAR (1) DEFAULT 'N', " +
                 "[REGISTERED] CHAR (1) DEFAULT 'N', " +
                 "[COMPOSIT] CHAR(1) DEFAULT 'N', " +
                 "[TOURIST] CHAR (1) DEFAULT 'N', " +
                 "[ZERORATE] CHAR (1) DEFAULT 'N', " +
                 "[EXEMPT] CHAR (1) DEFAULT 'N', " +
                 "[RCM] CHAR (1) DEFAULT 'N', " +
                 "[DAILYLIMIT] CHAR (1) DEFAULT 'N', " +
                 "[ITC] CHAR (1) DEFAULT 'Y', " +
                 "[TIN] VARCHAR (20) DEFAULT '', " +
                 "[STATE] INT DEFAULT 0, " +
                 "[COUNTRY] INT DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[RECEIVED] DECIMAL (18, 4) DEFAULT 0, " +
                 "[EXTRACOST] DECIMAL (18, 4) DEFAULT 0, " +
                 "[BILLTO] INT DEFAULT 0, " +
                 "[SHIPTO] INT DEFAULT 0, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[TIMESTAMP] DATETIME, " +
                 "[TLOC] CHAR (1) DEFAULT 'N', " +
                 "[DLOC] INT DEFAULT 0, " +
                 "[OPER] INT DEFAULT 0, " +
                 "[SDID] INT DEFAULT 0, " +
                 "[SALETYPE] INT DEFAULT 0, " +
                 "[RDOCUMENT] INT DEFAULT 0, " +
                 "[RID] INT DEFAULT 0, " +
                 "[SEQNO] INT DEFAULT 0, " +
                 "[COMPLETED] CHAR (1) DEFAULT 'Y', " +
                 "[PROCESSED] CHAR (1) DEFAULT 'N', " +
                 "[DESCRIPTION] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Secondary details for a transaction, joined on TRANS with no key, so a second row for
        /// the same TRANS makes a join return the header twice. Reference and order numbers are
        /// text of up to 20 characters, each next to its own DATETIME. Bill-to and ship-to address
        /// text is held in this row itself, so later edits to an ADDRESS row do not change it.
        /// </summary>
        public static string TransInfo()
        {
            // PAYMENTTERM is VARCHAR(100) here, though it is an INT elsewhere. DISTANCE is an INT
            // here, while PINDIS.DISTANCE and ROUTE.DISTANCE are DECIMAL(18,4), so fractions are
            // lost when a distance is copied into this column. POINTS, REDEEMED, SAVINGS,
            // COMMISSION, WEIGHT and DISCOUNT are DECIMAL(18,4).
            return "CREATE TABLE [ONEX].[TRANSINFO] (" +
                 "[TRANS] INT DEFAULT 0, " +
                 "[REFDATE] DATETIME, " +
                 "[REFNUMBER] VARCHAR (20) DEFAULT '', " +
                 "[ORDDATE] DATETIME, " +
                 "[ORDNUMBER] VARCHAR (20) DEFAULT '', " +
                 "[ORIDATE] DATETIME, " +
                 "[ORINUMBER] VARCHAR (20) DEFAULT '', " +
                 "[OINVDATE] DATETIME, " +
                 "[OINVNUMBER] VARCHAR (20) DEFAULT '', " +
                 "[EXPECTED] DATETIME, " +
                 "[COMMISSION] DECIMAL (18, 4) DEFAULT 0, " +
                 "[CHEQUE] VARCHAR (20) DEFAULT '', " +
                 "[BANK] VARCHAR (100) DEFAULT '', " +
                 "[CSESSION] INT DEFAULT 0, " +
                 "[DSESSION] INT DEFAULT 0, " +
                 "[DELDATE] DATETIME, " +
                 "[POINTS] DECIMAL (18, 4) DEFAULT 0, " +
                 "[REDEEMED] DECIMAL (18, 4) DEFAULT 0, " +
                 "[ECOM] VARCHAR (20) DEFAULT '', " +
                 "[PORT] VARCHAR (10) DEFAULT '', " +
                 "[BILLDATE] DATETIME, " +
                 "[BILLNUMBER] VARCHAR (20) DEFAULT '', " +
                 "[IMPORTPERMIT] VARCHAR (20) DEFAULT '', " +
                 "[MANUALDISCOUNT] CHAR (1) DEFAULT 'N', " +
                 "[DISCOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[ADDRESSA] VARCHAR (100) DEFAULT '', " +
                 "[ADDRESSB] VARCHAR (100) DEFAULT '', " +
                 "[CITY] VARCHAR (100) DEFAULT '', " +
                 "[STATENAME] VARCHAR (50) DEFAULT '', " +
                 "[PIN] VARCHAR (10) DEFAULT '', " +
                 "[PHONE] VARCHAR (50) DEFAULT '', " +
                 "[DESPATCH] INT DEFAULT 0, " +
                 "[DELIVERY] DATETIME, " +
                 "[SHIPNAME] VARCHAR (100) DEFAULT '', " +
                 "[SHIPTIN] VARCHAR (20) DEFAULT '', " +
                 "[SHIPADDRESSA] VARCHAR (100) DEFAULT '', " +
                 "[SHIPADDRESSB] VARCHAR (100) DEFAULT '', " +
                 "[SHIPCITY] VARCHAR (100) DEFAULT '', " +
                 "[SHIPSTATE] INT DEFAULT 0, " +
                 "[SHIPSTATENAME] VARCHAR (100) DEFAULT '', " +
                 "[SHIPCOUNTRY] INT DEFAULT 0, " +
                 "[SHIPPIN] VARCHAR (10) DEFAULT '', " +
                 "[SHIPPHONE] VARCHAR (50) DEFAULT '', " +
                 "[SHIPMETHOD] INT DEFAULT 0, " +
                 "[TRANSPORTER] INT DEFAULT 0, " +
                 "[DISTANCE] INT DEFAULT 0, " +
                 "[WEIGHT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[VEHICLE] VARCHAR (20) DEFAULT '', " +
                 "[TRANSDOC] VARCHAR (20) DEFAULT '', " +
                 "[TRANSDATE] DATETIME, " +
                 "[EWAY] VARCHAR (20) DEFAULT '', " +
                 "[ENAME] VARCHAR (100) DEFAULT '', " +
                 "[EADDRESSA] VARCHAR (100) DEFAULT '', " +
                 "[EADDRESSB] VARCHAR (100) DEFAULT '', " +
                 "[ECITY] VARCHAR (100) DEFAULT '', " +
                 "[ESTATE] INT DEFAULT 0, " +
                 "[EPIN] VARCHAR (10) DEFAULT '', " +
                 "[EWAYINOUT] INT DEFAULT 0, " +
                 "[VEHICLETYPE] INT DEFAULT 0, " +
                 "[EWAYCANCELREASON] INT DEFAULT 0, " +
                 "[IMPORTED] CHAR (1) DEFAULT 'N', " +
                 "[IMPORTID] VARCHAR (50) DEFAULT '', " +
                 "[AUDIT] CHAR (1) DEFAULT 'N', " +
                 "[AUDITDATE] DATETIME, " +
                 "[AUDITREMARKS] VARCHAR (100) DEFAULT '', " +
                 "[PAYMENTTERM] VARCHAR (100) DEFAULT '', " +
                 "[NARRATION] VARCHAR (200) DEFAULT '', " +
                 "[LICENCEA] VARCHAR (50) DEFAULT '', " +
                 "[LICENCEB] VARCHAR (50) DEFAULT '', " +
                 "[PAN] VARCHAR (20) DEFAULT '', " +
                 "[PAYID] VARCHAR (100) DEFAULT '', " +
                 "[SAVINGS] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PROPERTIES] XML)";
        }
        /// <summary>
        /// Ledger lines. Each row belongs to a TRANS and carries ACCOUNT, OACCOUNT and SUBACCOUNT
        /// INTs, with DEBIT and CREDIT as separate DECIMAL(18,4) columns. No CHECK stops both from
        /// being non-zero on one row. SUM(DEBIT) minus SUM(CREDIT) over one transaction's lines is
        /// 0 only when those lines balance, and the table itself does not enforce that.
        /// </summary>
        public static string FinTrans()
        {
            // DOCUMENT, DATE, DATESORT, TRANSORT and NUMBER repeat columns that also exist in
            // TRANS. They are independent copies, so a change to the header's date or number has
            // to be written to these lines as well to keep them equal. RECONDATE stays NULL until
            // it is written.
            return "CREATE TABLE [ONEX].[FINTRANS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[DOCUMENT] INT DEFAULT 0, " +
                 "[TRANSTYPE] CHAR (1) DEFAULT 'R', " +
                 "[DATE] DATETIME, " +
                 "[DATESORT] VARCHAR (10) DEFAULT '', " +
                 "[TRANSORT] VARCHAR (30) DEFAULT '', " +
                 "[NUMBER] VARCHAR (20) DEFAULT '', " +
                 "[TYPE] CHAR (1) DEFAULT 'O', " +
                 "[AUTOMATIC] CHAR (1) DEFAULT 'N', " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[OACCOUNT] INT DEFAULT 0, " +
                 "[SUBACCOUNT] INT DEFAULT 0, " +
                 "[DEBIT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[CREDIT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[RECONCILED] CHAR (1) DEFAULT 'N', " +
                 "[RECONDATE] DATETIME, " +
                 "[EXPENSE] CHAR (1) DEFAULT 'N', " +
                 "[POSPAY] INT DEFAULT 0, " +
                 "[COUPON] INT DEFAULT 0, " +
                 "[SERIES] VARCHAR (50) DEFAULT '', " +
                 "[NARRATION] VARCHAR (50) DEFAULT '')";
        }

        /// <summary>
        /// Goods lines of a transaction. Each line has an SNO INT and a TRANS, and names GOODS,
        /// BATCH and INVENTORY INTs together with a QUANTITY, rates, discounts, tax fields, cost
        /// fields and one-character flags. Most flags start as 'N', while FULLITC, TAXED, AMDPOSTED
        /// and TAXPOSTED start as 'Y'.
        /// </summary>
        public static string InvTrans()
        {
            // AMOUNT, DISCOUNT, TAXABLE and NET are stored values, not computed ones, so a stored
            // NET need not equal AMOUNT minus DISCOUNT unless the writer keeps it so. Each column
            // rounds to four places on its own. For example, 3 × 3.33335 written as a product is
            // kept as 10.0000, but storing the factor as 3.3334 and multiplying later gives
            // 10.0002.
            return "CREATE TABLE [ONEX].[INVTRANS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[SNO] INT DEFAULT 0, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[INVENTORY] INT DEFAULT 0, " +
                 "[DIVISION] CHAR (1) DEFAULT 'N', " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[APPLIEDRATE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[TAXINCLUDED] CHAR (1) DEFAULT 'N', " +
                 "[FREE] CHAR (1) DEFAULT 'N', " +
                 "[NOSTOCK] CHAR (1) DEFAULT 'N', " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DISCOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DPERCENT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[NDISCOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[ADISCOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[TAXABLE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DPOSTED] DECIMAL (18, 4) DEFAULT 0, " +
                 "[NET] DECIMAL (18, 4) DEFAULT 0, " +
                 "[SCHEME] CHAR (1) DEFAULT 'N', " +
                 "[DEFAULTCESS] DECIMAL (18, 4) DEFAULT 0, " +
                 "[STATECESS] DECIMAL (18, 4) DEFAULT 0, " +
                 "[NONADVOLCESS] DECIMAL (18, 4) DEFAULT 0, " +
                 "[MAINTAX] INT DEFAULT 0, " +
                 "[FULLITC] CHAR (1) DEFAULT 'Y', " +
                 "[MANUALRATE] CHAR (1) DEFAULT 'N', " +
                 "[MANUALDISCOUNT] CHAR (1) DEFAULT 'N', " +
                 "[MANUALLINK] CHAR (1) DEFAULT 'N', " +
                 "[MANUALTAXABLE] CHAR(1) DEFAULT 'N', " +
                 "[REPLACED] CHAR (1) DEFAULT 'N', " +
                 "[FIRSTAT] INT DEFAULT 0, " +
                 "[SECONDAT] INT DEFAULT 0, " +
                 "[TAXED] CHAR (1) DEFAULT 'Y', " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[DELTAVALUE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[ORDERED] DECIMAL (18, 4) DEFAULT 0, " +
                 "[ALTQUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[UNITS] DECIMAL (18, 4) DEFAULT 0, " +
                 "[COSTRATE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[OLDCOSTRATE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[MRP] DECIMAL (18, 4) DEFAULT 0, " +
                 "[SRATE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[EXPENSES] DECIMAL (18, 4) DEFAULT 0, " +
                 "[AMDPOSTED] CHAR (1) DEFAULT 'Y', " +
                 "[TAXPOSTED] CHAR (1) DEFAULT 'Y', " +
                 "[COST] DECIMAL (18, 4) DEFAULT 0, " +
                 "[COUNTED] INT DEFAULT 0, " +
                 "[NARRATION] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Links an ITEM to a TRANS, an INVTRANS line and an INVENTORY row. Each link has its own
        /// ID and there is no unique constraint, so an item can be linked twice to the same line.
        /// </summary>
        public static string ItemTrans()
        {
            return "CREATE TABLE [ONEX].[ITEMTRANS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[INVTRANS] INT DEFAULT 0, " +
                 "[INVENTORY] INT DEFAULT 0, " +
                 "[ITEM] INT DEFAULT 0)";
        }
        /// <summary>
        /// Charge lines on a TRANS, with an INVTRANS INT that defaults to 0, an ACCOUNT, a BASE, a
        /// RATE and an AMOUNT. EFFECT starts as 'A'. AMOUNT is stored rather than derived from BASE
        /// and RATE, so the three can disagree if only one of them is updated.
        /// </summary>
        public static string ChargeTrans()
        {
            return "CREATE TABLE [ONEX].[CHARGETRANS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[INVTRANS] INT DEFAULT 0, " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[BASE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[RATE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[EFFECT] CHAR (1) DEFAULT 'A')";
        }

        /// <summary>
        /// Tax lines per TRANS and INVTRANS: one row per TAXTYPE INT, with a RATE, a TAXABLE base,
        /// a TAX amount and an ITC amount, all DECIMAL(18,4). Nothing in the table computes TAX
        /// from TAXABLE and RATE, so the writer has to store all three consistently.
        /// </summary>
        public static string GSTTrans()
        {
            return "CREATE TABLE [ONEX].[GSTTRANS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[INVTRANS] INT DEFAULT 0, " +
                 "[TAXTYPE] INT DEFAULT 0, " +
                 "[RATE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[TAXABLE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[TAX] DECIMAL (18, 4) DEFAULT 0, " +
                 "[ITC] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Rows per TRANS with an HSN INT, a GS flag that starts as 'G', a TAXABLE amount, a
        /// MAINTAX INT and three cess amounts, all DECIMAL(18,4). Several rows can share one TRANS.
        /// </summary>
        public static string Advance()
        {
            return "CREATE TABLE [ONEX].[ADVANCE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[HSN] INT DEFAULT 0, " +
                 "[GS] CHAR (1) DEFAULT 'G', " +
                 "[TAXABLE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[MAINTAX] INT DEFAULT 0, " +
                 "[CESS] DECIMAL (18, 4) DEFAULT 0, " +
                 "[SPLCESS] DECIMAL (18, 4) DEFAULT 0, " +
                 "[NONADVOLCESS] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Holds only a TRANS and a TAXTYPE INT beside the ID. A transaction can list several tax
        /// types, and the same one twice, because nothing makes the pair unique.
        /// </summary>
        public static string TaxTrans()
        {
            return "CREATE TABLE [ONEX].[TAXTRANS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[TAXTYPE] INT DEFAULT 0)";
        }
        /// <summary>
        /// Acknowledgement, IRN and EWB text per TRANS, with no key, so a transaction can gain more
        /// than one row. ACKDATE, EWBDATE, EWBVALID and CANCELDATE are VARCHAR(50), not DATETIME,
        /// so the server neither checks nor converts them, and ordering by them is text order.
        /// QRCODE is VARCHAR(MAX), so a long value fits.
        /// </summary>
        public static string TransComm()
        {
            return "CREATE TABLE [ONEX].[TRANSCOMM] (" +
                 "[TRANS] INT DEFAULT 0, " +
                 "[ACKNO] VARCHAR (50) DEFAULT '', " +
                 "[ACKDATE] VARCHAR (50) DEFAULT '', " +
                 "[IRN] VARCHAR (100) DEFAULT '', " +
                 "[QRCODE] VARCHAR (MAX) DEFAULT '', " +
                 "[EWBNO] VARCHAR (50) DEFAULT '', " +
                 "[EWBDATE] VARCHAR (50) DEFAULT '', " +
                 "[EWBVALID] VARCHAR (50) DEFAULT '', " +
                 "[CANCELDATE] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Distance from a LOCATION to a PIN text value, stored as DECIMAL(18,4). There is no key,
        /// so one location and PIN pair can hold two distances, and a lookup must expect that.
        /// </summary>
        public static string PinDis()
        {
            return "CREATE TABLE [ONEX].[PINDIS] (" +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[PIN] VARCHAR (10) DEFAULT '', " +
                 "[DISTANCE] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Free-text NOTE of type VARCHAR(MAX), attached to a TRANS and, through INT links that
        /// default to 0, to an INVTRANS line and an INVENTORY row.
        /// </summary>
        public static string NoteTrans()
        {
            return "CREATE TABLE [ONEX].[NOTETRANS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[INVTRANS] INT DEFAULT 0, " +
                 "[INVENTORY] INT DEFAULT 0, " +
                 "[NOTE] VARCHAR (MAX) DEFAULT '')";
        }
        /// <summary>
        /// Pairs a BILL INT with a PAYMENT INT and the AMOUNT applied between them. Nothing
        /// compares the sum of AMOUNT for one BILL with any other figure, so three rows of 400 are
        /// accepted even if the bill was for less.
        /// </summary>
        public static string Bill()
        {
            return "CREATE TABLE [ONEX].[BILL] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[BILL] INT DEFAULT 0, " +
                 "[PAYMENT] INT DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Work order rows with a NUMBER, a contact MOBILE and NAME, CLIENTID text, links to
        /// LOCATION, SESSION, PEOPLE and SHORTADDRESS, and STARTED, PROJECTED and ENDED DATETIMEs
        /// that stay NULL until set. NOTES is VARCHAR(MAX) and PROPERTIES is untyped XML.
        /// </summary>
        public static string WorkOrder()
        {
            return "CREATE TABLE [ONEX].[WORKORDER] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NUMBER] VARCHAR (20) DEFAULT '', " +
                 "[MOBILE] VARCHAR (20) DEFAULT '', " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[CLIENTID] VARCHAR (30) DEFAULT '', " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[SESSION] INT DEFAULT 0, " +
                 "[PEOPLE] INT DEFAULT 0, " +
                 "[SHORTADDRESS] INT DEFAULT 0, " +
                 "[STARTED] DATETIME, " +
                 "[PROJECTED] DATETIME, " +
                 "[ENDED] DATETIME, " +
                 "[NOTES] VARCHAR (MAX) DEFAULT '', " +
                 "[PROPERTIES] XML)";
        }
        /// <summary>
        /// Card holder rows with NAME, CODE, an ACTIVE flag, SHORTADDRESS and PEOPLE links, a DATE,
        /// online login columns, a CHFACTOR that defaults to 1 and a POINTS value that defaults to
        /// 0. POINTS is DECIMAL(18,4), so a fractional value such as 12.5 is kept exactly.
        /// </summary>
        public static string CardHolder()
        {
            return "CREATE TABLE [ONEX].[CARDHOLDER] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[CODE] VARCHAR (20) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[SHORTADDRESS] INT DEFAULT 0, " +
                 "[PEOPLE] INT DEFAULT 0, " +
                 "[DATE] DATETIME, " +
                 "[OLPASSWORD] VARCHAR (10) DEFAULT '', " +
                 "[OLSESSION] INT DEFAULT 0, " +
                 "[CHFACTOR] DECIMAL(18,4) DEFAULT 1, " +
                 "[MOBILE] VARCHAR (50) DEFAULT '', " +
                 "[TIN] VARCHAR (20) DEFAULT '', " +
                 "[POINTS] DECIMAL(18,4) DEFAULT 0)";
        }
        /// <summary>
        /// Named project at a LOCATION for a PEOPLE row, with STARTED, PROJECTED and ENDED
        /// DATETIMEs, a DESCRIPTION of up to 200 characters and XML PROPERTIES. BOM and JOB reuse
        /// the same three dates, and nothing orders the three against each other.
        /// </summary>
        public static string Project()
        {
            return "CREATE TABLE [ONEX].[PROJECT] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[PEOPLE] INT DEFAULT 0, " +
                 "[STARTED] DATETIME, " +
                 "[PROJECTED] DATETIME, " +
                 "[ENDED] DATETIME, " +
                 "[DESCRIPTION] VARCHAR (200) DEFAULT '', " +
                 "[PROPERTIES] XML)";
        }
        /// <summary>
        /// Same shape as PROJECT without the PEOPLE column. BOMDETAIL has a BOMJOB INT and a BJ
        /// flag that defaults to 'J'.
        /// </summary>
        public static string Bom()
        {
            return "CREATE TABLE [ONEX].[BOM] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[STARTED] DATETIME, " +
                 "[PROJECTED] DATETIME, " +
                 "[ENDED] DATETIME, " +
                 "[DESCRIPTION] VARCHAR (200) DEFAULT '', " +
                 "[PROPERTIES] XML)";
        }

        /// <summary>
        /// Same columns as BOM plus SHORTADDRESS. BOM and JOB each number their rows from 1 through
        /// their own IDENTITY, so the same ID value exists in both tables.
        /// </summary>
        public static string Job()
        {
            return "CREATE TABLE [ONEX].[JOB] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[SHORTADDRESS] INT DEFAULT 0, " +
                 "[STARTED] DATETIME, " +
                 "[PROJECTED] DATETIME, " +
                 "[ENDED] DATETIME, " +
                 "[DESCRIPTION] VARCHAR (200) DEFAULT '', " +
                 "[PROPERTIES] XML)";
        }
        /// <summary>
        /// Lines with a BOMJOB INT, a BJ flag that defaults to 'J', SORTCOL text of up to 15
        /// characters, GOODS, a DIRECTION flag that starts as 'O', a SCRAP flag, a QUANTITY and an
        /// AMOUNT. SORTCOL is ordered as text, so '10' sorts before '2' unless the writer pads
        /// values with leading zeros ('02').
        /// </summary>
        public static string BomDetail()
        {
            return "CREATE TABLE [ONEX].[BOMDETAIL] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[BOMJOB] INT DEFAULT 0, " +
                 "[SORTCOL] VARCHAR (15) DEFAULT '', " +
                 "[BJ] CHAR (1) DEFAULT 'J', " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[DIRECTION] CHAR (1) DEFAULT 'O', " +
                 "[SCRAP] CHAR (1) DEFAULT 'N', " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0)";
        }

        /// <summary>
        /// Salesman rows with NAME, ACTIVE, SHORTADDRESS, online login columns and a COMMISSION
        /// DECIMAL(18,4) that starts at 0. ACCOUNTINFO.COMMISSION and TRANSINFO.COMMISSION are
        /// separate columns, and nothing ties them to this one.
        /// </summary>
        public static string Salesman()
        {
            return "CREATE TABLE [ONEX].[SALESMAN] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[SHORTADDRESS] INT DEFAULT 0, " +
                 "[OLPASSWORD] VARCHAR (10) DEFAULT '', " +
                 "[OLSESSION] INT DEFAULT 0, " +
                 "[COMMISSION] DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Route rows with NAME, ACTIVE, a DISTANCE of type DECIMAL(18,4) and a DESCRIPTION of up
        /// to 200 characters. ACCOUNTINFO, TRANS and DAMHEAD each keep a ROUTE INT that defaults to
        /// 0.
        /// </summary>
        public static string Route()
        {
            return "CREATE TABLE [ONEX].[ROUTE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[DISTANCE] DECIMAL(18,4) DEFAULT 0, " +
                 "[DESCRIPTION] VARCHAR (200) DEFAULT '')";
        }
        /// <summary>
        /// ID, NAME and DOCNAME. DOCNAME is VARCHAR(50) text here, while the DOCNAME columns in
        /// SUBDOCUMENT and TRANS are INTs.
        /// </summary>
        public static string ShipMethod()
        {
            return "CREATE TABLE [ONEX].[SHIPMETHOD] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[DOCNAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Rows with a NAME, a TRANSIN value of up to 20 characters and VEHICLE text of up to 20
        /// characters. TRANSINFO.VEHICLE is a separate 20-character column that is not linked to
        /// this one.
        /// </summary>
        public static string Transporter()
        {
            return "CREATE TABLE [ONEX].[TRANSPORTER] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[TRANSIN] VARCHAR (20) DEFAULT '', " +
                 "[VEHICLE] VARCHAR (20) DEFAULT '')";
        }
        /// <summary>
        /// Rows with a NAME, an ACTIVE flag, a PROFESSION and a 10-character SOUNDEXCODE. TRANS and
        /// DAMHEAD keep a CONSULTANT INT that defaults to 0.
        /// </summary>
        public static string Consultant()
        {
            return "CREATE TABLE [ONEX].[CONSULTANT] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[PROFESSION] VARCHAR (100) DEFAULT '', " +
                 "[SOUNDEXCODE] VARCHAR(10) DEFAULT '')";
        }
        /// <summary>
        /// Person rows linking ACCOUNT, COUNTRY, POSADDRESS and ADDRESS through INTs that default
        /// to 0, with an AMOUNT and SIDE pair (SIDE is 'D' by default) and online login columns.
        /// POSADDRESS and ADDRESS also each hold a PEOPLE INT, so the link is stored at both ends,
        /// and nothing keeps the two ends in step.
        /// </summary>
        public static string People()
        {
            return "CREATE TABLE [ONEX].[PEOPLE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[COUNTRY] INT DEFAULT 0, " +
                 "[POSADDRESS] INT DEFAULT 0, " +
                 "[ADDRESS] INT DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[SIDE] CHAR (1) DEFAULT 'D', " +
                 "[OLPASSWORD] VARCHAR (10) DEFAULT '', " +
                 "[OLSESSION] INT DEFAULT 0, " +
                 "[SOUNDEXCODE] VARCHAR(10) DEFAULT '')";
        }
        /// <summary>
        /// List of ID and NAME. TRANS.DOCNAME and SUBDOCUMENT.DOCNAME hold INT values that default
        /// to 0.
        /// </summary>
        public static string DocName()
        {
            return "CREATE TABLE [ONEX].[DOCNAME] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// List of ID and NAME. TRANSINFO.EWAYCANCELREASON is an INT that defaults to 0.
        /// </summary>
        public static string EWAYCancelReason()
        {
            return "CREATE TABLE [ONEX].[EWAYCANCELREASON] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// List of ID and NAME, with names of up to 50 characters.
        /// </summary>
        public static string EWAYType()
        {
            return "CREATE TABLE [ONEX].[EWAYTYPE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// ID with a SHORTNAME of up to 10 characters and a NAME of up to 50. TRANSINFO.VEHICLETYPE
        /// is an INT that defaults to 0.
        /// </summary>
        public static string VehicleType()
        {
            return "CREATE TABLE [ONEX].[VEHICLETYPE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[SHORTNAME] VARCHAR (10) DEFAULT '', " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// List of ID and NAME. TRANS.PAYMODE defaults to 1, the first ID created here, so a new
        /// transaction row carries that value unless another is given.
        /// </summary>
        public static string PayMode()
        {
            return "CREATE TABLE [ONEX].[PAYMODE] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Named store with three payload columns: VARBINARY(MAX), VARCHAR(MAX) and XML. Only
        /// TEXTDATA has a default (''). BINARYDATA and XMLDATA stay NULL when omitted, so a reader
        /// has to check which payload is set.
        /// </summary>
        public static string BulkData()
        {
            return "CREATE TABLE [ONEX].[BULKDATA] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[BINARYDATA] VARBINARY (MAX), " +
                 "[TEXTDATA] VARCHAR (MAX) DEFAULT '', " +
                 "[XMLDATA] XML)";
        }
        /// <summary>
        /// Header rows with TYPE 'O', USERTYPE 'P' and STATUS 'O' by default, USERID and ACCOUNT
        /// INTs, CDATE and DATE DATETIMEs, sort text, a NUMBER of up to 15 characters, a BANK INT,
        /// an AMOUNT and a MESSAGE of up to 200 characters. ODETAIL rows point to a header through
        /// an OHEAD INT.
        /// </summary>
        public static string Ohead()
        {
            return "CREATE TABLE [ONEX].[OHEAD] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TYPE] CHAR (1) DEFAULT 'O', " +
                 "[USERTYPE] CHAR (1) DEFAULT 'P', " +
                 "[USERID] INT DEFAULT 0, " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[STATUS] CHAR (1) DEFAULT 'O', " +
                 "[URGENT] CHAR (1) DEFAULT 'N', " +
                 "[CDATE] DATETIME, " +
                 "[DATE] DATETIME, " +
                 "[DATESORT] VARCHAR (10) DEFAULT '', " +
                 "[NUMBER] VARCHAR (15) DEFAULT '', " +
                 "[TRANSORT] VARCHAR (30) DEFAULT '', " +
                 "[BANK] INT DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[MESSAGE] VARCHAR (200) DEFAULT '')";
        }
        /// <summary>
        /// Lines with OHEAD, GOODS, BATCH and ACCOUNT INTs and QUANTITY, RATE and AMOUNT columns.
        /// AMOUNT is stored separately, so a quantity of 3 at a RATE of 2.50 shows 7.50 only if the
        /// writer stores that value.
        /// </summary>
        public static string Odetail()
        {
            return "CREATE TABLE [ONEX].[ODETAIL] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[OHEAD] INT DEFAULT 0, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[RATE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0)";

        }
        /// <summary>
        /// Address rows with contact text and a DATE column, which is the only column in this file
        /// declared NOT NULL. DATE defaults to GETDATE() when omitted, but an INSERT that passes
        /// NULL for it explicitly is rejected.
        /// </summary>
        public static string OlAddress()
        {
            return "CREATE TABLE [ONEX].[OLADDRESS] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[ADA] VARCHAR (100) DEFAULT '', " +
                 "[ADB] VARCHAR (100) DEFAULT '', " +
                 "[CITY] VARCHAR (50) DEFAULT '', " +
                 "[PIN] VARCHAR (10) DEFAULT '', " +
                 "[MOBILE] VARCHAR (50) DEFAULT '', " +
                 "[DATE] DATETIME NOT NULL DEFAULT GETDATE(), " +
                 "[EMAIL] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// Header rows with NAME, TYPE 'R', ACTIVE 'Y', GOODS and BATCH, a LOCATION, a QUANTITY, an
        /// AMOUNT and a DATE. PRODBOMLINES, BOMMACHINE and PRODUCTION each carry a PRODBOM INT.
        /// </summary>
        public static string ProdBom()
        {
            return "CREATE TABLE ONEX.PRODBOM (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[TYPE] CHAR (1) DEFAULT 'R', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DATE] DATETIME)";
        }
        /// <summary>
        /// Lines with a PRODBOM INT, GOODS, BATCH, an INOUT flag that starts as 'O', SCRAP,
        /// SORTCOL, QUANTITY, a DIVISION flag, RATE and AMOUNT. PRODLINES has the same columns
        /// except that it uses a PRODUCTION link and has no DIVISION, so lines copied into
        /// PRODLINES have no column for DIVISION.
        /// </summary>
        public static string ProdBomLines()
        {
            return "CREATE TABLE ONEX.PRODBOMLINES (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[PRODBOM] INT DEFAULT 0, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[INOUT] CHAR(1) DEFAULT 'O', " +
                 "[SCRAP] CHAR (1) DEFAULT 'N', " +
                 "[SORTCOL] VARCHAR (15) DEFAULT '', " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DIVISION] CHAR(1) DEFAULT 'N', " +
                 "[RATE] DECIMAL(18,4) DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0)";
        }

        //THE PRODUCTION TABLES
        public static string Production()
        {
            // Rows with name text, LOCATION and PRODBOM links, the STARTED, PROJECTED and ENDED
            // dates, APPROVED and CALCULATED flags that start as 'N', GOODS and BATCH, and two
            // quantity and amount pairs, QUANTITY/AMOUNT and PQUANTITY/PAMOUNT, all DECIMAL(18,4).
            // PRODLINES, PRODUCTIONMACHINE, MACHINEALLOCATION and MACHINEUSAGE carry a PRODUCTION
            // INT.
            return "CREATE TABLE ONEX.PRODUCTION (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[SHORTNAME] VARCHAR(10) DEFAULT '', " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[PRODBOM] INT DEFAULT 0, " +
                 "[STARTED] DATETIME, " +
                 "[PROJECTED] DATETIME, " +
                 "[ENDED] DATETIME, " +
                 "[APPROVED] CHAR (1) DEFAULT 'N', " +
                 "[CALCULATED] CHAR (1) DEFAULT 'N', " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PQUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PAMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PROPERTIES] XML)";
        }
        /// <summary>
        /// Lines under a PRODUCTION ID, with the same columns as PRODBOMLINES apart from DIVISION.
        /// There is no foreign key, so lines remain if their PRODUCTION row is deleted, unless the
        /// deleting code removes them too.
        /// </summary>
        public static string ProdLines()
        {
            return "CREATE TABLE ONEX.PRODLINES (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[PRODUCTION] INT DEFAULT 0, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[INOUT] CHAR(1) DEFAULT 'O', " +
                 "[SCRAP] CHAR (1) DEFAULT 'N', " +
                 "[SORTCOL] VARCHAR (15) DEFAULT '', " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[RATE] DECIMAL(18,4) DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Name tied to a LOCATION. MACHINEUSAGE.FOREMAN is an INT that defaults to 0.
        /// </summary>
        public static string Foreman()
        {
            return "CREATE TABLE ONEX.FOREMAN (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[LOCATION] INT DEFAULT 0)";
        }
        /// <summary>
        /// Machine rows with NAME, LOCATION, ACTIVE, the DECIMAL(18,4) columns MHR and RATE, and a
        /// START and STOP pair of INTs. A new row gets START 0 and STOP 1440, while
        /// MACHINEALLOCATION and MACHINEUSAGE default both ends to 0. Nothing checks that START is
        /// below STOP.
        /// </summary>
        public static string Machine()
        {
            return "CREATE TABLE ONEX.MACHINE (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '', " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[MHR] DECIMAL(18,4) DEFAULT 0, " +
                 "[RATE] DECIMAL(18,4) DEFAULT 0, " +
                 "[START] INT DEFAULT 0, " +
                 "[STOP] INT DEFAULT 1440)";
        }
        /// <summary>
        /// Rows tying a MACHINE to a PRODBOM with a SEQUENCE and a MINUTES INT. SEQUENCE is
        /// VARCHAR(3), so ordering is text order, and '10' comes before '9' unless values are
        /// zero-padded ('009').
        /// </summary>
        public static string BomMachine()
        {
            return "CREATE TABLE ONEX.BOMMACHINE (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[PRODBOM] INT DEFAULT 0, " +
                 "[SEQUENCE] VARCHAR(3) DEFAULT '', " +
                 "[MACHINE] INT DEFAULT 0, " +
                 "[MINUTES] INT DEFAULT 0)";
        }
        /// <summary>
        /// Same MACHINE and MINUTES pair as BOMMACHINE, but under a PRODUCTION row and without
        /// SEQUENCE, so the order stored in BOMMACHINE has no column to carry over into.
        /// </summary>
        public static string ProductionMachine()
        {
            return "CREATE TABLE ONEX.PRODUCTIONMACHINE (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[PRODUCTION] INT DEFAULT 0, " +
                 "[MACHINE] INT DEFAULT 0, " +
                 "[MINUTES] INT DEFAULT 0)";
        }
        /// <summary>
        /// Rows for a PRODUCTION, a MACHINE and a DATE, with TYPE 'A' and a START and STOP pair of
        /// INTs that default to 0. Two rows for the same machine and date with overlapping START to
        /// STOP ranges are both accepted.
        /// </summary>
        public static string MachineAllocation()
        {
            return "CREATE TABLE ONEX.MACHINEALLOCATION (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[PRODUCTION] INT DEFAULT 0, " +
                 "[MACHINE] INT DEFAULT 0, " +
                 "[DATE] DATETIME, " +
                 "[TYPE] CHAR(1) DEFAULT 'A', " +
                 "[START] INT DEFAULT 0, " +
                 "[STOP] INT DEFAULT 0)";
        }
        /// <summary>
        /// Rows with PRODUCTION, MACHINE, FOREMAN and MACHINEUSEREASON INTs, DATE and ENDED
        /// DATETIMEs, START and STOP INTs, MHR, and two DECIMAL quantities, IQUANTITY and QUANTITY.
        /// The STOP minus START difference is not stored and has to be computed when read; for
        /// example, START 480 and STOP 600 differ by 120.
        /// </summary>
        public static string MachineUsage()
        {
            return "CREATE TABLE ONEX.MACHINEUSAGE (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[PRODUCTION] INT DEFAULT 0, " +
                 "[MACHINE] INT DEFAULT 0, " +
                 "[FOREMAN] INT DEFAULT 0, " +
                 "[MACHINEUSEREASON] INT DEFAULT 0, " +
                 "[DATE] DATETIME, " +
                 "[ENDED] DATETIME, " +
                 "[START] INT DEFAULT 0, " +
                 "[STOP] INT DEFAULT 0, " +
                 "[MHR] DECIMAL(18,4) DEFAULT 0, " +
                 "[IQUANTITY] DECIMAL(18,4) DEFAULT 0, " +
                 "[QUANTITY] DECIMAL(18,4) DEFAULT 0)";
        }
        /// <summary>
        /// List of ID and NAME. MACHINEUSAGE.MACHINEUSEREASON defaults to 0.
        /// </summary>
        public static string MachineUseReason()
        {
            return "CREATE TABLE ONEX.MACHINEUSEREASON (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Four pairs per row, each a DECIMAL STARTn value with a TAXn INT, for A to D. All start
        /// at 0, and nothing requires STARTA &lt; STARTB &lt; STARTC &lt; STARTD, so code that
        /// picks a pair must sort or check the values itself. A fifth pair would need new columns.
        /// GOODS.TAXSLAB is an INT that defaults to 0.
        /// </summary>
        public static string TaxSlab()
        {
            return "CREATE TABLE [ONEX].[TAXSLAB] (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[STARTA] DECIMAL (18, 4) DEFAULT 0, " +
                 "[TAXA] INT DEFAULT 0, " +
                 "[STARTB] DECIMAL (18, 4) DEFAULT 0, " +
                 "[TAXB] INT DEFAULT 0, " +
                 "[STARTC] DECIMAL (18, 4) DEFAULT 0, " +
                 "[TAXC] INT DEFAULT 0, " +
                 "[STARTD] DECIMAL (18, 4) DEFAULT 0, " +
                 "[TAXD] INT DEFAULT 0)";
        }
        /// <summary>
        /// Rows with TYPE 'B', a PREFIX of up to 10 characters, a SUFFIX INT that starts at 0, a
        /// GOODS link, SNOFORMAT text of up to 100 characters and a WIDTH that defaults to 15.
        /// SUFFIX is a plain INT, so its largest value is 2,147,483,647, and the table itself does
        /// not advance it.
        /// </summary>
        public static string AutoNumber()
        {
            return "CREATE TABLE ONEX.AUTONUMBER (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[TYPE] CHAR(1) DEFAULT 'B', " +
                "[PREFIX] VARCHAR(10) DEFAULT '', " +
                "[SUFFIX] INT DEFAULT 0, " +
                "[GOODS] INT DEFAULT 0, " +
                "[SNOFORMAT] VARCHAR(100) DEFAULT '', " +
                "[WIDTH] INT DEFAULT 15)";
        }
        /// <summary>
        /// Header rows with LOCATION, FINYEAR, DATE, a NUMBER of up to 15 characters, sort text,
        /// ACCOUNT, SALESMAN, ROUTE and CONSULTANT links, a GOODSCOUNT INT and a DESCRIPTION.
        /// GOODSCOUNT is a stored value, and nothing updates it when rows in DAMDETAIL change.
        /// </summary>
        public static string DamHead()
        {
            return "CREATE TABLE [ONEX].[DAMHEAD] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[LOCATION] INT DEFAULT 0, " +
                "[FINYEAR] INT DEFAULT 0, " +
                "[DATE] DATETIME, " +
                "[NUMBER] VARCHAR (15) DEFAULT '', " +
                "[DATESORT] VARCHAR (10) DEFAULT '', " +
                "[TRANSORT] VARCHAR (25) DEFAULT '', " +
                "[ACCOUNT] INT DEFAULT 0, " +
                "[SALESMAN] INT DEFAULT 0, " +
                "[ROUTE] INT DEFAULT 0, " +
                "[CONSULTANT] INT DEFAULT 0, " +
                "[GOODSCOUNT] INT DEFAULT 0, " +
                "[DESCRIPTION] VARCHAR (200) DEFAULT '')";
        }

        /// <summary>
        /// Lines with a DAMHEAD INT, SNO, FINYEAR, GOODS and QUANTITY. DAMHEAD also has a FINYEAR
        /// column, and the two are independent, so nothing keeps them equal.
        /// </summary>
        public static string DamDetail()
        {
            return "CREATE TABLE [ONEX].[DAMDETAIL] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[SNO] INT DEFAULT 0, " +
                "[DAMHEAD] INT DEFAULT 0, " +
                "[FINYEAR] INT DEFAULT 0, " +
                "[GOODS] INT DEFAULT 0, " +
                "[QUANTITY] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// QUANTITY per LOCATION, ACCOUNT and GOODS, each row with its own ID. The three values
        /// have no unique constraint, so a total for one combination needs a SUM over all matching
        /// rows.
        /// </summary>
        public static string DamCustomer()
        {
            return "CREATE TABLE [ONEX].[DAMCUSTOMER] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[LOCATION] INT DEFAULT 0, " +
                "[ACCOUNT] INT DEFAULT 0, " +
                "[GOODS] INT DEFAULT 0, " +
                "[QUANTITY] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Same as DAMCUSTOMER without ACCOUNT: a QUANTITY per LOCATION and GOODS, with repeats
        /// allowed.
        /// </summary>
        public static string DamSupplier()
        {
            return "CREATE TABLE [ONEX].[DAMSUPPLIER] (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[LOCATION] INT DEFAULT 0, " +
                "[GOODS] INT DEFAULT 0, " +
                "[QUANTITY] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// List of ID and NAME. ACCOUNT.PRICINGPOLICY and PRICING.PRICINGPOLICY are INTs that
        /// default to 0.
        /// </summary>
        public static string PricingPolicy()
        {
            return "CREATE TABLE ONEX.PRICINGPOLICY (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (50) DEFAULT '')";
        }
        /// <summary>
        /// Terms per policy and goods over a STARTED to ENDED range (both NULL when omitted), with
        /// DISCOUNT, PDISCOUNT, PURCHASE and SALES as DECIMAL(18,4). Ranges for the same policy and
        /// goods may overlap, since no constraint prevents it, so a lookup for one date can match
        /// several rows.
        /// </summary>
        public static string Pricing()
        {
            return "CREATE TABLE ONEX.PRICING (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[PRICINGPOLICY] INT DEFAULT 0, " +
                 "[STARTED] DATETIME, " +
                 "[ENDED] DATETIME, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[DISCOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PDISCOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[PURCHASE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[SALES] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Named rows with identifier text, an ACCESSTOKEN of up to 2000 characters, a TEMPLATE
        /// name, a LANGID that defaults to 'en_US', a FILEPATH of up to 200 characters, a FILENAME
        /// that defaults to 'Invoice.pdf', and VARIABLES text of up to 100 characters.
        /// </summary>
        public static string MessageFormats()
        {
            return "CREATE TABLE ONEX.MESSAGEFORMATS (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[NAME] VARCHAR(50) DEFAULT '', " +
                "[MESSAGEID] VARCHAR(100) DEFAULT '', " +
                "[CONTENTID] VARCHAR(100) DEFAULT '', " +
                "[ACCESSTOKEN] VARCHAR(2000) DEFAULT '', " +
                "[PHONEID] VARCHAR(100) DEFAULT '', " +
                "[TEMPLATE] VARCHAR(100) DEFAULT '', " +
                "[LANGID] VARCHAR(30) DEFAULT 'en_US', " +
                "[FILEPATH] VARCHAR(200) DEFAULT '', " +
                "[FILENAME] VARCHAR(50) DEFAULT 'Invoice.pdf', " +
                "[VARIABLES] VARCHAR(100) DEFAULT '')";
        }
        /// <summary>
        /// Named rows with ACCOUNTGROUP and DOCUMENT INTs and a SIDE flag that starts as 'M'.
        /// BACCOUNT and BAMOUNT rows carry a BUDGET INT. This is a separate table from BUDGET,
        /// which keeps month columns instead.
        /// </summary>
        public static string Budgets()
        {
            return "CREATE TABLE ONEX.BUDGETS (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[ACCOUNTGROUP] INT DEFAULT 0, " +
                 "[DOCUMENT] INT DEFAULT 0, " +
                 "[SIDE] CHAR (1) DEFAULT 'M')";
        }
        /// <summary>
        /// Creates ONEX.BACCOUNT, not a table named after the method. Each row links a BUDGET INT
        /// to an ACCOUNT INT, and nothing stops the same pair from being stored twice.
        /// </summary>
        public static string BudAccount()
        {
            return "CREATE TABLE ONEX.BACCOUNT (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[BUDGET] INT DEFAULT 0, " +
                 "[ACCOUNT] INT DEFAULT 0)";
        }
        /// <summary>
        /// Creates ONEX.BAMOUNT: an AMOUNT for a BUDGET over an SDATE to EDATE range. Ranges are
        /// not checked, so two rows for one budget can overlap, and a date inside both is counted
        /// twice if amounts are summed by date.
        /// </summary>
        public static string BudAmount()
        {
            return "CREATE TABLE ONEX.BAMOUNT (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[BUDGET] INT DEFAULT 0, " +
                 "[SDATE] DATETIME, " +
                 "[EDATE] DATETIME, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// ID with a SHORTNAME of up to 10 characters and a NAME of up to 100. GOODS.BRAND is an
        /// INT that defaults to 0.
        /// </summary>
        public static string Brand()
        {
            return "CREATE TABLE ONEX.BRAND (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[SHORTNAME] VARCHAR (10) DEFAULT '', " +
                 "[NAME] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// ID, a DOCUMENT INT, a SHORTNAME and a NAME. TRANS.SALETYPE is an INT that defaults to 0.
        /// </summary>
        public static string SaleType()
        {
            return "CREATE TABLE ONEX.SALETYPE (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[DOCUMENT] INT DEFAULT 0, " +
                 "[SHORTNAME] VARCHAR (10) DEFAULT '', " +
                 "[NAME] VARCHAR (100) DEFAULT '')";
        }

        /// <summary>
        /// Tree of rows linked through a PARENT INT (0 by default), with TYPE starting as 'W' and
        /// INUSE as 'Y', and each row tied to a LOCATION and a SHORTADDRESS. As with the group
        /// tables, no constraint stops a cycle through PARENT.
        /// </summary>
        public static string Warehouse()
        {
            return "CREATE TABLE ONEX.WAREHOUSE (" +
                  "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                  "[NAME] VARCHAR (100) DEFAULT '', " +
                  "[TYPE] CHAR(1) DEFAULT 'W', " +
                  "[LOCATION] INT DEFAULT 0, " +
                  "[SHORTADDRESS] INT DEFAULT 0, " +
                  "[PARENT] INT DEFAULT 0, " +
                  "[INUSE] CHAR(1) DEFAULT 'Y')";
        }
        /// <summary>
        /// QUANTITY of a GOODS and BATCH held in a WAREHOUSE, with no unique constraint on the
        /// three values. The string ends with a semicolon, which SQL Server accepts as a statement
        /// terminator, so the text runs the same way as the others.
        /// </summary>
        public static string WHGoods()
        {
            return "CREATE TABLE ONEX.WHGOODS (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[WAREHOUSE] INT DEFAULT 0, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[QUANTITY] DECIMAL(18, 4) DEFAULT 0);";
        }
        /// <summary>
        /// Creates ONEX.WHTRANS: TYPE 'R', DOCUMENT, LOCATION, WAREHOUSE, FINYEAR, date and sort
        /// text, NUMBER, an RDOCUMENT and RID pair, APPROVED and CLOSED flags, TILL, OPERATOR,
        /// SESSION, TIMESTAMP, SEQNO and a DESCRIPTION of up to 500 characters. TRANS has its own
        /// RDOCUMENT, RID and SEQNO columns with the same types.
        /// </summary>
        public static string WHHeader()
        {
            return "CREATE TABLE ONEX.WHTRANS (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[TYPE] CHAR(1) DEFAULT 'R', " +
                 "[DOCUMENT] INT DEFAULT 0, " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[WAREHOUSE] INT DEFAULT 0, " +
                 "[FINYEAR] INT DEFAULT 0, " +
                 "[DATE] DATETIME, " +
                 "[DATESORT] VARCHAR (10) DEFAULT '', " +
                 "[TRANSORT] VARCHAR (30) DEFAULT '', " +
                 "[NUMBER] VARCHAR (20) DEFAULT '', " +
                 "[RDOCUMENT] INT DEFAULT 0, " +
                 "[RID] INT DEFAULT 0, " +
                 "[APPROVED] CHAR(1) DEFAULT 'N', " +
                 "[CLOSED] CHAR(1) DEFAULT 'N', " +
                 "[TILL] INT DEFAULT 0, " +
                 "[OPERATOR] INT DEFAULT 0, " +
                 "[SESSION] INT DEFAULT 0, " +
                 "[TIMESTAMP] DATETIME, " +
                 "[SEQNO] INT DEFAULT 0, " +
                 "[DESCRIPTION] VARCHAR (500) DEFAULT '')";
        }
        /// <summary>
        /// Creates ONEX.WHINVTRANS, whose rows carry a WHTRANS INT, SNO, GOODS, BATCH, EXPIRY, MRP,
        /// BOXES, BQUANTITY, QUANTITY and DELIVERED. DELIVERED and QUANTITY are independent
        /// DECIMAL(18,4) columns, and nothing keeps DELIVERED at or below QUANTITY.
        /// </summary>
        public static string WHDetail()
        {
            return "CREATE TABLE ONEX.WHINVTRANS (" +
              "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
              "[SNO] INT DEFAULT 0, " +
              "[WHTRANS] INT DEFAULT 0, " +
              "[GOODS] INT DEFAULT 0, " +
              "[BATCH] INT DEFAULT 0, " +
              "[EXPIRY] DATETIME, " +
              "[MRP] DECIMAL (18, 4) DEFAULT 0, " +
              "[BOXES] INT DEFAULT 0, " +
              "[BQUANTITY] DECIMAL(18, 4) DEFAULT 0, " +
              "[QUANTITY] DECIMAL(18, 4) DEFAULT 0, " +
              "[DELIVERED] DECIMAL(18, 4) DEFAULT 0, " +
              "[DESCRIPTION] VARCHAR(50) DEFAULT '')";
        }
        /// <summary>
        /// Creates ONEX.WHDBAL: dated INWARDS and OUTWARDS figures per WAREHOUSE, GOODS and BATCH,
        /// each row with its own ID. A net figure is INWARDS minus OUTWARDS summed over the rows;
        /// for example, rows (10, 4) and (0, 3) give 3.
        /// </summary>
        public static string WHGoodsFlow()
        {
            return "CREATE TABLE ONEX.WHDBAL (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[WAREHOUSE] INT DEFAULT 0, " +
                 "[DATE] DATETIME, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[INWARDS] DECIMAL(18, 4) DEFAULT 0, " +
                 "[OUTWARDS] DECIMAL(18, 4) DEFAULT 0)";
        }

        /// <summary>
        /// Rows with a DATE, DOCUMENT, SEQNO, WAREHOUSE, OPERATOR, SESSION, GOODS and BATCH.
        /// QUANTITY is DECIMAL(18,4) with no CHECK, so it accepts negative values.
        /// </summary>
        public static string BINTrans()
        {
            return "CREATE TABLE ONEX.BINTRANS (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[DATE] DATETIME, " +
                 "[DOCUMENT] INT DEFAULT 0, " +
                 "[SEQNO] INT DEFAULT 0, " +
                 "[WAREHOUSE] INT DEFAULT 0, " +
                 "[OPERATOR] INT DEFAULT 0, " +
                 "[SESSION] INT DEFAULT 0, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[BATCH] INT DEFAULT 0, " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Rows per TRANS, INVTRANS line and GOODS, with quantities, amounts, cost, margin, a
        /// CONVERSION factor, a GIO flag that starts as 'I', and a BALANCE. RATE is DECIMAL(18,7),
        /// the only seven-place column in the file, which leaves 11 digits before the point;
        /// 1.23456789 is held as 1.2345679.
        /// </summary>
        public static string ExTable()
        {
            // DATESORT has no DEFAULT here, unlike the DATESORT columns in other tables, so an
            // insert that omits it stores NULL rather than an empty string, and a filter such as
            // DATESORT = '' skips those rows.
            return "CREATE TABLE ONEX.EXTABLE (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[SNO] INT DEFAULT 0, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[INVTRANS] INT DEFAULT 0, " +
                 "[GOODS] INT DEFAULT 0, " +
                 "[QUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DQUANTITY] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DAMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[AMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[COST] DECIMAL (18, 4) DEFAULT 0, " +
                 "[MARGIN] DECIMAL (18, 4) DEFAULT 0, " +
                 "[CONVERSION] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DATESORT] VARCHAR (10), " +
                 "[GIO] CHAR (1) DEFAULT 'I', " +
                 "[BALANCE] DECIMAL (18, 4) DEFAULT 0, " +
                 "[RATE] DECIMAL (18, 7) DEFAULT 0)";
        }
        /// <summary>
        /// Rows tied to an ACCOUNT, with MODE of up to 20 characters, TYPE of up to 10 and NAME of
        /// up to 100. TYPE is VARCHAR(10) here, not the CHAR(1) used by other tables.
        /// FINTRANS.POSPAY is an INT that defaults to 0.
        /// </summary>
        public static string POSPayments()
        {
            return "CREATE TABLE ONEX.POSPAYMENTS (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[MODE] VARCHAR (20) DEFAULT '', " +
                 "[TYPE] VARCHAR (10) DEFAULT '', " +
                 "[NAME] VARCHAR (100) DEFAULT '')";
        }
        /// <summary>
        /// Rows with a LOCATION, a NUMBER INT, a NAME, an ACTIVE flag, OPERATOR and TRANS INTs, and
        /// CASH as DECIMAL(18,4). NUMBER is an INT here, while TRANS.NUMBER is text. SESSION.TILL,
        /// TRANS.TILL and WHTRANS.TILL each hold an INT that defaults to 0.
        /// </summary>
        public static string Till()
        {
            return "CREATE TABLE ONEX.TILL (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[NUMBER] INT DEFAULT 0, " +
                 "[NAME] VARCHAR (20) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[OPERATOR] INT DEFAULT 0, " +
                 "[TRANS] INT DEFAULT 0, " +
                 "[CASH] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Rows with LOCATION and ACCOUNT, a NUMBER of up to 50 characters, ACTIVE and SERIES flags
        /// that start as 'Y', a BEGINDATE and ENDDATE that stay NULL when omitted, MINAMOUNT and
        /// MAXAMOUNT, and both a DISCOUNT and a DPERCENT. Nothing stops both discounts from being
        /// non-zero, or MINAMOUNT from exceeding MAXAMOUNT. FINTRANS.COUPON is an INT that defaults
        /// to 0.
        /// </summary>
        public static string Coupon()
        {
            return "CREATE TABLE ONEX.COUPON (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[ACCOUNT] INT DEFAULT 0, " +
                 "[NUMBER] VARCHAR (50) DEFAULT '', " +
                 "[DESCRIPTION] VARCHAR (100) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[SERIES] CHAR(1) DEFAULT 'Y', " +
                 "[BEGINDATE] DATETIME, " +
                 "[ENDDATE] DATETIME, " +
                 "[MINAMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[MAXAMOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DISCOUNT] DECIMAL (18, 4) DEFAULT 0, " +
                 "[DPERCENT] DECIMAL (18, 4) DEFAULT 0)";
        }

        /// <summary>
        /// Rows with a LOCATION, EMPNO text of up to 50 characters, a NAME, ACTIVE and DISCOUNT
        /// flags that both start as 'Y', and two sets of contact text. EMPNO has no unique
        /// constraint, so two rows can share a number. TRANS.EMPLOYEE is an INT that defaults to 0.
        /// </summary>
        public static string Employee()
        {
            return "CREATE TABLE ONEX.EMPLOYEE (" +
                 "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                 "[LOCATION] INT DEFAULT 0, " +
                 "[EMPNO] VARCHAR (50) DEFAULT '', " +
                 "[NAME] VARCHAR (100) DEFAULT '', " +
                 "[ACTIVE] CHAR (1) DEFAULT 'Y', " +
                 "[DISCOUNT] CHAR (1) DEFAULT 'Y', " +
                 "[MOBILE] VARCHAR (50) DEFAULT '', " +
                 "[EMAIL] VARCHAR (100) DEFAULT '', " +
                 "[CONTACT] VARCHAR (100) DEFAULT '', " +
                 "[CMOBILE] VARCHAR (50) DEFAULT '')";
        }

        /// <summary>
        /// Rows per LOCATION, GOODS and BATCH with TYPE 'R', ROMANUAL 'N', two 100-character text
        /// columns (ROFORMULA and ROTRANS), a LEADTIME INT, and DECIMAL columns REORDER, SAFETY,
        /// MINIMUM, MAXIMUM and LOTSIZE. GOODSINFO keeps its own REORDER, SAFETY, MINIMUM and
        /// MAXIMUM columns, and nothing links those to these. The trailing semicolon is accepted by
        /// SQL Server.
        /// </summary>
        public static string Reo()
        {
            return "CREATE TABLE ONEX.REO (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[TYPE] CHAR(1) DEFAULT 'R', " +
                "[LOCATION] INT DEFAULT 0, " +
                "[GOODS] INT DEFAULT 0, " +
                "[BATCH] INT DEFAULT 0, " +
                "[ROMANUAL] CHAR(1) DEFAULT 'N', " +
                "[ROFORMULA] VARCHAR(100) DEFAULT '', " +
                "[ROTRANS] VARCHAR(100) DEFAULT '', " +
                "[LEADTIME] INT DEFAULT 0, " +
                "[REORDER] DECIMAL(18, 4) DEFAULT 0, " +
                "[SAFETY] DECIMAL(18, 4) DEFAULT 0, " +
                "[MINIMUM] DECIMAL(18, 4) DEFAULT 0, " +
                "[MAXIMUM] DECIMAL(18, 4) DEFAULT 0, " +
                "[LOTSIZE] DECIMAL(18, 4) DEFAULT 0);";
        }

        /// <summary>
        /// Rows for a GOODS with TYPE 'I', a HEADER of up to 100 characters and DECIMG of up to
        /// 5000. VARCHAR without MAX can go up to 8000, so 5000 is valid, and a longer value is
        /// rejected rather than cut.
        /// </summary>
        public static string GoodsDecImg()
        {
            return "CREATE TABLE ONEX.GOODSDECIMG (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[TYPE] CHAR(1) DEFAULT 'I', " +
                "[GOODS] INT DEFAULT 0, " +
                "[HEADER] VARCHAR(100) DEFAULT '', " +
                "[DECIMG] VARCHAR(5000) DEFAULT ''); ";
        }

        /// <summary>
        /// Three rates, SRATEA to SRATEC, per LOCATION and GOODS, the same set as GOODS. There is
        /// no unique constraint, so one location and goods pair can hold two rows, and a reader
        /// must choose between them.
        /// </summary>
        public static string LocPrice()
        {
            return "CREATE TABLE ONEX.LOCPRICE (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[LOCATION] INT DEFAULT 0, " +
                "[GOODS] INT DEFAULT 0, " +
                "[SRATEA] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEB] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEC] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Same rate columns as LOCPRICE plus a DATE that stays NULL when omitted. Several dated
        /// rows can exist for one location and goods pair.
        /// </summary>
        public static string NewPrice()
        {
            return "CREATE TABLE ONEX.NEWPRICE (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[DATE] DATETIME, " +
                "[LOCATION] INT DEFAULT 0, " +
                "[GOODS] INT DEFAULT 0, " +
                "[SRATEA] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEB] DECIMAL (18, 4) DEFAULT 0, " +
                "[SRATEC] DECIMAL (18, 4) DEFAULT 0)";
        }
        /// <summary>
        /// Text values of up to 50 characters attached to a TRANS and an INVTRANS line. GOODS.RFID
        /// is a separate CHAR(1) flag, and no unique constraint stops the same value from being
        /// recorded on two lines.
        /// </summary>
        public static string RFIDTrans()
        {
            return "CREATE TABLE ONEX.RFIDTRANS (" +
                "[ID] INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "[TRANS] INT DEFAULT 0, " +
                "[INVTRANS] INT DEFAULT 0, " +
                "[RFID] VARCHAR (50) DEFAULT '')";
        }

    }
}
