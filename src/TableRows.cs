/*
 * Fills a database's tables with starting rows: default settings, the financial year, lookup
 * lists, two parallel account-group trees, core ledger accounts, countries, an administrator
 * operator and one numbering series per document. Each builder method only returns T-SQL text, and
 * CreateTableRowsAsync puts each text in turn into the caller's SqlCommand and executes it, so the
 * whole seed runs as a fixed chain of batches on one connection. Several batches look up rows by
 * NAME that an earlier batch inserted, so the call order in CreateTableRowsAsync is part of the
 * contract. The only outside inputs are the country id text, the two financial-year dates and the
 * current clock.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno;

/// <summary>
/// Static holder with no state of its own; everything shared between steps lives in the database,
/// where later batches find earlier rows by name.
/// </summary>
public static class TableRows
{
    /// <summary>
    /// Runs every seed batch in order on the given command, reusing it by overwriting CommandText
    /// each time, so the command needs an open connection before the call. A failing batch surfaces
    /// as the exception thrown by ExecuteNonQueryAsync, which stops the chain, so later batches
    /// never run. CountryId reaches only AccountRows, and the two dates reach only
    /// FinancialYearRows.
    /// </summary>
    public static async Task<bool> CreateTableRowsAsync(SqlCommand Command,
                                                        string CountryId,
                                                        DateTime StartDate,
                                                        DateTime EndDate)
    {
        // Each builder's text is sent as one batch, so T-SQL variables such as @T or @PID declared
        // inside it vanish when it ends; that is why every block that needs them declares its own.
        Command.CommandText = SettingRows();
        await Command.ExecuteNonQueryAsync();

        // Also adds the 'Today' setting, so the SETTING table is filled by several batches and not
        // by SettingRows alone.
        Command.CommandText = FinancialYearRows(StartDate, EndDate);
        await Command.ExecuteNonQueryAsync();

        // The print copy, printer code and goods setting batches do not read rows written by other
        // batches; the name-based lookups further down are what bind the order.
        Command.CommandText = PrintCopyRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = PrinterCodeRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = GoodsSettingRows();
        await Command.ExecuteNonQueryAsync();

        // Both group trees must exist before AccountRows, which resolves each account's groups by
        // name and throws when a name is not found.
        Command.CommandText = AccountGroupRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = AccountSGroupRows();
        await Command.ExecuteNonQueryAsync();

        // Documents go in here, well before SeriesSubDocumentRows, which walks them by ID; their
        // insertion order decides which rows the later update for documents 10 to 12 touches.
        Command.CommandText = DocumentRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = PriceCategoryRows();
        await Command.ExecuteNonQueryAsync();

        // Needs both group trees from the earlier batches, and also writes the 'TaxExpense'
        // setting.
        Command.CommandText = AccountRows(CountryId);
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = LocationRows();
        await Command.ExecuteNonQueryAsync();

        // Looks up the 'Purchases' and 'Sales' accounts created by AccountRows, so it must stay
        // after it.
        Command.CommandText = AccountSetRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CountryTypeRows();
        await Command.ExecuteNonQueryAsync();

        // Must precede CountryRows, whose India update reads the 'State' row from STATETYPE and is
        // skipped when that row is absent.
        Command.CommandText = StateTypeRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = SupplyTypeRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CountryRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = ShipMethodRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = MovementTypeRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = RoleRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = OperatorRows();
        await Command.ExecuteNonQueryAsync();

        // Depends on the 'Cash' account from AccountRows and on the full DOCUMENT list from
        // DocumentRows; either missing makes the batch THROW.
        Command.CommandText = SeriesSubDocumentRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = PrintFormRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = PayModeRows();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = AutoNumberRows();
        await Command.ExecuteNonQueryAsync();

        // No path returns false; any failure shows up as an exception from one of the awaits
        // above.
        return true;
    }

    public static string SettingRows()
    {
        // Date entries such as 'AuditTrailDate', 'BackUp' and 'RateUpdate' start as NULL, and text
        // entries for names, addresses and the E_ and W_ groups start empty, so code reading them
        // has to cope with those starting values. Property names must match exactly what readers
        // ask for; renaming one here breaks any lookup by the old name.
        return @"INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('Name','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('AddressA','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('AddressB','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('City','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('StateId','I',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('CountryId','I',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('Pin','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('Phone','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('EMail','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('Website','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('TINName','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('TIN','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('Major','I',6);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('Minor','I',69);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('ShowWindowTitleBar','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('TotalCurrency','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('AdjustDelta','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('SITApproximate','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('AccountGrouping','C','B');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('AccountSort','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('GoodsSort','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('BatchSort','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('CardSort','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('UnitSort','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('GroupRows','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('DateFormat','C','D');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('ToolButtonSize','M',21);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('MultiLocation','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DATETIMEVALUE) VALUES ('AuditTrailDate','D',NULL);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('AuditTrailNumber','I',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('PlaySound','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('ToolBar','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('StatusBar','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DATETIMEVALUE) VALUES ('BackUp','D',NULL);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('ChangeLocation','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LockGroup','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LockTax','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LockRate','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LockBalance','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('Import','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('CreditPeriod','I',45);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DATETIMEVALUE) VALUES ('RateUpdate','D',NULL);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('TaxAssessment','C','M');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('MeasureRoundOff','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('RateRoundOff','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('DiscountRoundOff','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('TaxRoundOff','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('ExchangeRoundOff','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('AmountRoundOff','C','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('ClosingStock','C','A');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('Manufacturer','C','M');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('Discount','M',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('CardBase','C','P');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('CardDiscount','M',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('AddDiscount','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('CardFactor','M',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('CardPrice','I',3);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('URDLimit','M',100000);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('DailyLimit','M',5000);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('EWayLimit','M',50000);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('GSTLimit','M',1);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('FontFamily','S','Arial');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('FontSize','M',11);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('GridFontFamily','S','Arial');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('GridFontSize','M',11);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('GridRowBackground','S','DarkSlateGray');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('GridOddRows','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('GridColor','S','Gainsboro');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('GridRows','I',8);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('FreeDCNotes','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('Holiday','I',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('BarWeight','I',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('BarReadDelay','I',500);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('PointsCardBarcode','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('BarAllScan','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('Copies','I',1);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('LicenceA','S','Licence No. A');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('LicenceB','S','Licence No. B');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('MinGST','M',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('SPCess','C','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('NAVCess','C','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('SysDate','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('RepName','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('RepUnit','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('DynFilter','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('Retail','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('MRP','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('Purchase','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('RateFC','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('PropMerge','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('EInvoice','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('E_UserName','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('E_Password','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('E_ClientID','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('E_ClientSecret','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('E_Token','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('E_API','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('ESubscriber','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('WSubscriber','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('EWay','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('W_UserName','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('W_Password','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('W_ClientID','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('W_ClientSecret','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('W_Token','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('W_API','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('GenGoodsCode','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('GoodsCode','I',1);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('AutoSelect','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('RateAlert','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('AlertBump','I',100);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('CostAlert','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('AutoLand','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('AutoLandGST','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('DefFormat','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('ClientID','S','Client ID');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('MDFont','S','Arial');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('MDSize','M',11);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('MDWidth','M',200);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('MDPrint','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('MDItalic','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('SimpleBatch','B','Y');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('BatchName','I',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('UseExpiry','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('BarcodeLabel','I',50);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('PrintFont','S','Arial');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('PrintFontSize','M',11.75);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('PrintMargin','M',1.0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('PrintRightMargin','M',0.5);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('VarCon','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('ShowCharges','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('RunStock','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LastSalePrice','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('GroupMan','C','G');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('OlAccount','I',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('OlCard','I',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('OlPeople','I',0);
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('SalesScheme','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('ItemProp','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('LCID','S','as-IN');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LocalItem','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LocalAmount','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('DEncoding','S','ASCII');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('BEncoding','S','ASCII');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('SerialStamp','S','');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('SalePrice','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('PurchasePrice','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LandExpense','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LandGST','B','N');
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('LandFOC','B','N');";
    }

    /// <summary>
    /// Builds a single DBLOCK insert whose DATE comes from GETDATE(), so the value is the database
    /// server's clock, not the client's.
    /// </summary>
    public static string DBLockRow()
    {
        return @"INSERT INTO ONEX.DBLOCK (DATE) VALUES (GETDATE());";
    }

    /// <summary>
    /// Builds two statements in one batch: the financial-year row and the 'Today' setting. The
    /// current date is kept as 'Today' only when it lies inside the year; otherwise StartDate is
    /// used.
    /// </summary>
    public static string FinancialYearRows(DateTime StartDate, DateTime EndDate)
    {
        // StartDate, EndDate and the current date all go through the same GetJustDate step, so the
        // comparison below works on values converted alike.
        StartDate = StartDate.GetJustDate();
        EndDate = EndDate.GetJustDate();
        // DateTime.Now reads the client's local clock, unlike the GETDATE call in DBLockRow.
        var Today = DateTime.Now.GetJustDate();

        // Both bounds count as inside, so a current date equal to StartDate or EndDate is kept. A
        // current date after a year that has already ended falls back to StartDate, not to
        // EndDate, just as one before the year starts does.
        if (Today < StartDate || Today > EndDate)
        {
            Today = StartDate;
        }

        // The dates are spliced in as GetJustDateSQL text inside single quotes, so that text has
        // to be in a form the server accepts for its date columns.
        return string.Concat("INSERT INTO ONEX.FINYEAR (STARTDATE, ENDDATE) VALUES ('",
                             StartDate.GetJustDateSQL(), "', '", EndDate.GetJustDateSQL(), "'); ",
                             "INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DATETIMEVALUE) ",
                             "VALUES ('Today','D','", Today.GetJustDateSQL(), "'); ");
    }

    /// <summary>
    /// Four copy labels, from 'Original' to 'Quadruplicate'; NAME is the only column set.
    /// </summary>
    public static string PrintCopyRows()
    {
        return @"INSERT INTO ONEX.PRINTCOPY (NAME) VALUES ('Original');
                 INSERT INTO ONEX.PRINTCOPY (NAME) VALUES ('Duplicate');
                 INSERT INTO ONEX.PRINTCOPY (NAME) VALUES ('Triplicate');
                 INSERT INTO ONEX.PRINTCOPY (NAME) VALUES ('Quadruplicate');";
    }

    /// <summary>
    /// Fills the printer code list with NAME, CONTROLCODE and DESCRIPTION. CONTROLCODE is stored as
    /// text of decimal numbers joined by '+', not as raw bytes.
    /// </summary>
    public static string PrinterCodeRows()
    {
        return @"INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('ResetPrinter','27+64', 'Reset Printer');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('NormalPrinting','18', 'Normal Printing');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('CondensedPrinting','15', 'Condensed Printing');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('DoubleWidthSet','27+87+1', 'Set Double Width Printing');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('DoubleWidthRelease','27+87+0', 'Release Double Width Printing');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('DoubleHeightSet','27+119+1', 'Set Double Height Printing');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('DoubleHeightRelease','27+119+0', 'Release Double Height Printing');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('SetPageLength','27+67+72', 'Set Page Length');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('FormFeed','12', 'Form Feed');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('LineFeed','27+74+36', 'Line Feed');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('ReverseLineFeed','27+106+36', 'Reverse Line Feed');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('SetGraphicsMode','27+116+1+27+55', 'Set Graphics Mode');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('PrintOnline','17', 'Print Online');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('PrintOffline','19', 'Print Offline');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('EmphasisedSet','27+69', 'Set Emphasised Printing');
                 INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) VALUES ('EmphasisedRelease','27+70', 'Release Emphasised Printing');";
    }

    public static string GoodsSettingRows()
    {
        return @"INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('Type','C','G');
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('GoodsType','C','S');
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('Unit','I',0);
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('Batch','B','N');
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('Item','B','N');
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('Inventory','B','Y');
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('TaxIncluded','B','N');
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('EditIT','B','N');
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('AllowFraction','B','N');
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('HSN','I',0);
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('MainTax','I',0);
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('PriceTable','I',0);
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('AccountSet','I',0);
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('Decimals','I',3);
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, CHARVALUE) VALUES ('Valuation','C','F');
                 INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('OBBreakUp','B','N');";
    }

    /// <summary>
    /// Builds the first account-group tree in ACCOUNTGROUP in one batch. Top-level groups have
    /// PARENT 0, TOPMOST 'Y', BUILTIN 'Y' and ADDACCOUNT 'N', and carry REPORT and REPORTSIDE:
    /// Assets ('B','A'), Liabilities ('B','L'), Income ('P','I') and Expenditure ('P','E'). Groups
    /// below them have BUILTIN 'N' and allow both accounts and subgroups.
    /// </summary>
    public static string AccountGroupRows()
    {
        // Each INSERT that has OUTPUT INSERTED.ID adds an ID to table variable @T, and the SELECT
        // after it assigns from @T into @TID for a top-level group or @PID for a second-level one;
        // later rows use that variable as PARENT. Rows without OUTPUT are leaves; for example,
        // 'Cash and Banks' gets PARENT @PID from 'Current Assets'. A few rows set extra flags:
        // TYPE 'F', 'C' and 'V' on the gross block, debtors and creditors groups, PANDL on
        // 'Reserves and Surplus', and TRADING on 'Sales' and 'Direct Expenses'.
        return @"DECLARE @T TABLE (ID INT);
                 DECLARE @TID INT = 0;
                 DECLARE @PID INT = 0;
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, REPORT, REPORTSIDE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Assets',0,'Y','Y','N','Y','B','A');
                 SELECT @TID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Fixed Assets',@TID,'N','N','Y','Y');
                 SELECT @PID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, TYPE)
                 VALUES ('Fixed Assets ( Gross Block )',@PID,'N','N','Y','Y','F');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Depreciation Provided',@PID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Capital Work in Progress',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Investments',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Current Assets',@TID,'N','N','Y','Y');
                 SELECT @PID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Cash and Banks',@PID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, TYPE)
                 VALUES ('Sundry Debtors',@PID,'N','N','Y','Y','C');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Inventories',@PID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Other Current Assets',@PID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Loans and Advances',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, REPORT, REPORTSIDE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Liabilities',0,'Y','Y','N','Y','B','L');
                 SELECT @TID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Capital',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, PANDL, ADDACCOUNT, ADDGROUP)
                 VALUES ('Reserves and Surplus',@TID,'N','N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Secured Loans',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Unsecured Loans',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Current Liabilities',@TID,'N','N','Y','Y');
                 SELECT @PID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, TYPE)
                 VALUES ('Sundry Creditors',@PID,'N','N','Y','Y','V');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Taxes and Other Levies',@PID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Provisions',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, REPORT, REPORTSIDE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Income',0,'Y','Y','N','Y','P','I');
                 SELECT @TID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, TRADING, ADDACCOUNT, ADDGROUP)
                 VALUES ('Sales',@TID,'N','N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Other Income',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, REPORT, REPORTSIDE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Expenditure',0,'Y','Y','N','Y','P','E');
                 SELECT @TID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, TRADING, ADDACCOUNT, ADDGROUP)
                 VALUES ('Direct Expenses',@TID,'N','N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Indirect Expenses',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Depreciation',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Interest and Bank Charges',@TID,'N','N','Y','Y');
                 INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Tax ( Expense )',@TID,'N','N','Y','Y');";
    }

    /// <summary>
    /// Builds the second account-group tree, ACCOUNTSGROUP, with the same columns and
    /// parent-tracking scheme as AccountGroupRows but a different layout. Its four top-level groups
    /// are 'Equity and Liabilities' and 'Assets' with REPORT 'B', and 'Revenue' and 'Expenses' with
    /// REPORT 'P'. Every row here has BUILTIN 'Y'; heading groups have ADDACCOUNT and ADDGROUP 'N',
    /// while leaf groups accept accounts and subgroups.
    /// </summary>
    public static string AccountSGroupRows()
    {
        // This tree goes three levels deep under 'Non-Current Assets', so @OID saves that group's
        // ID before @PID moves down to 'Fixed Assets'. After the four fixed-asset leaves, SET @PID
        // = @OID points later rows such as 'Non-Current Investments' back at 'Non-Current Assets';
        // without the save and restore they would be filed under 'Fixed Assets'. 'Trade Payables'
        // gets TYPE 'V', 'Trade Receivables' gets TYPE 'C', and 'Reserves and Surplus' gets PANDL
        // 'Y'.
        return @"DECLARE @T TABLE (ID INT);
                 DECLARE @TID INT = 0;
                 DECLARE @PID INT = 0;
                 DECLARE @OID INT = 0;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, REPORT, REPORTSIDE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Equity and Liabilities',0,'Y','Y','N','N','B','L');
                 SELECT @TID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Shareholders Funds',@TID,'N','Y','N','N');
                 SELECT @PID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Share Capital',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, PANDL, ADDACCOUNT, ADDGROUP)
                 VALUES ('Reserves and Surplus',@PID,'N','Y','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Money Received Against Share Warrants',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Share Application Money Pending Allotment',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Non-Current Liabilities',@TID,'N','Y','N','N');
                 SELECT @PID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Long Term Borrowings',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Deferred Tax Liabilities (Net)',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Other Long Term Liabilities',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Long Term Provisions',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Current Liabilities',@TID,'N','Y','N','N');
                 SELECT @PID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Short Term Borrowings',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, TYPE)
                 VALUES ('Trade Payables',@PID,'N','Y','Y','Y','V');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Other Current Liabilities',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Short Term Provisions',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, REPORT, REPORTSIDE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Assets',0,'Y','Y','N','N','B','A');
                 SELECT @TID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Non-Current Assets',@TID,'N','Y','N','N');
                 SELECT @PID = ID FROM @T;
                 SET @OID = @PID;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Fixed Assets',@PID,'N','Y','N','N');
                 SELECT @PID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Tangible Assets',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Intangible Assets',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Capital Work-in-Progress',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Intangible Assets Under Development',@PID,'N','Y','Y','Y');
                 SET @PID = @OID;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Non-Current Investments',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Deferred Tax Assets (Net)',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Long Term Loans and Advances',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Other Non-Current Assets',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Current Assets',@TID,'N','Y','N','N');
                 SELECT @PID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Current Investments',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Inventories',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, TYPE)
                 VALUES ('Trade Receivables',@PID,'N','Y','Y','Y','C');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Cash and Cash Equivalents',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Short Term Loans and Advances',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Other Current Assets',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, REPORT, REPORTSIDE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Revenue',0,'Y','Y','N','N','P','I');
                 SELECT @TID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Revenue from Operations',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Other Income',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP, REPORT, REPORTSIDE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Expenses',0,'Y','Y','N','N','P','E');
                 SELECT @TID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Purchases',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Employee Benefits Expense',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Finance Costs',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Depreciation and Amortization Expense',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Other Expenses',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Exceptional Items',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Extraordinary Items',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Tax Expense',@TID,'N','Y','N','N');
                 SELECT @PID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Current Tax',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Deferred Tax',@PID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Profit (Loss) from Discontinuing Operations',@TID,'N','Y','Y','Y');
                 INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT, TOPMOST, BUILTIN, ADDACCOUNT, ADDGROUP)
                 VALUES ('Tax Expense of Discontinuing Operations',@TID,'N','Y','Y','Y');";
    }

    /// <summary>
    /// Inserts 17 document kinds, each with a three-letter DTYPE code; columns left out of an
    /// INSERT take the table's defaults. INOUT and MOVEMENT mark each document 'I' or 'O', and the
    /// notes, orders and estimate set BALANCE 'N'.
    /// </summary>
    public static string DocumentRows()
    {
        // Order matters here. SeriesSubDocumentRows walks DOCUMENT by ID from 1 to the row count
        // and then marks DOCUMENT 10 to 12 non-taxable; when IDs follow this insertion order from
        // 1, those are 'Inventory Inward', 'Inventory Outward' and 'Inventory Journal'. Inserting,
        // removing or moving a row shifts those IDs. The codes SUI, DNI, CNI, SUO, DNO and CNO
        // also name columns of ACCOUNTSET in AccountSetRows.
        return @"INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, TRADING, TAXED, INVENTORY, MAINSIDE, VIEWBOX) VALUES ('Receipt','REC','N','N','N','C','F');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, TRADING, TAXED, INVENTORY, VIEWBOX) VALUES ('Payment','PAY','N','N','N','F');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, TRADING, TAXED, INVENTORY, MAINSIDE, VIEWBOX) VALUES ('Journal','JOU','N','N','N','','F');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MAINSIDE, MOVEMENT) VALUES ('Purchase','SUI','I','C','I');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MOVEMENT) VALUES ('Debit Note [ Purchase Return ]','DNI','I','O');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MAINSIDE, MOVEMENT) VALUES ('Credit Note [ Purchase ]','CNI','I','C','I');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MOVEMENT) VALUES ('Sales','SUO','O','O');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MOVEMENT) VALUES ('Debit Note [ Sales ]','DNO','O','O');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MAINSIDE, MOVEMENT) VALUES ('Credit Note [ Sales Return ]','CNO','O','C','I');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, TRADING, INOUT, MAINSIDE, MOVEMENT) VALUES ('Inventory Inward','STI','N','I','C','I');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, TRADING, INOUT, MOVEMENT) VALUES ('Inventory Outward','STO','N','O','O');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, TRADING, TAXED, INOUT, MAINSIDE, VIEWBOX) VALUES ('Inventory Journal','STJ','N','N','','','I');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MAINSIDE, MOVEMENT, BALANCE) VALUES ('Goods Received Note','GRN','I','C','I','N');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MOVEMENT, BALANCE) VALUES ('Delivery Note','DLN','O','O','N');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MAINSIDE, MOVEMENT, BALANCE) VALUES ('Purchase Order','PUO','I','C','I','N');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MOVEMENT, BALANCE) VALUES ('Sales Order','SAO','O','O','N');
                 INSERT INTO ONEX.DOCUMENT (NAME, DTYPE, INOUT, MOVEMENT, BALANCE) VALUES ('Estimate','ETM','O','O','N');";
    }

    /// <summary>
    /// Four price categories, set by name only.
    /// </summary>
    public static string PriceCategoryRows()
    {
        return @"INSERT INTO ONEX.PRICECATEGORY (NAME) VALUES ('Retail');
                 INSERT INTO ONEX.PRICECATEGORY (NAME) VALUES ('Wholesale');
                 INSERT INTO ONEX.PRICECATEGORY (NAME) VALUES ('Card');
                 INSERT INTO ONEX.PRICECATEGORY (NAME) VALUES ('Transfer');";
    }

    /// <summary>
    /// Creates eight core ledger accounts, each linked to one group in each of the two trees and
    /// given an ACCOUNTINFO row with the country. Every group is found by exact NAME through a
    /// scalar subquery, so each name used here must exist and stay unique in ACCOUNTGROUP and in
    /// ACCOUNTSGROUP. A missing group raises error 99999 through THROW.
    /// </summary>
    public static string AccountRows(string CountryId)
    {
        // Only a value that int.TryParse accepts reaches the SQL, and it is re-rendered by
        // ToString, so the text spliced into the batch is either an integer or the literal NULL.
        // For example, "91" gives 91, while "", null or "IN" give NULL, which leaves COUNTRY NULL
        // in every ACCOUNTINFO row.
        string Country = int.TryParse(CountryId, out int Id) ? Id.ToString() : "NULL";

        // Each account follows the same steps: insert into ACCOUNT with OUTPUT into @T, take @AID
        // from @T, add the ACCOUNTINFO row, resolve @GID and @SID by group name, THROW with @ENO
        // and @EMG if either is NULL, then UPDATE the account with both group IDs and its
        // SOUNDEX(NAME) code. Right after 'Purchases' gets its groups, its ID is also stored as
        // the 'TaxExpense' setting. Several accounts share groups; for example, 'Discount Allowed'
        // and 'Round Off' go under 'Sales' and 'Revenue from Operations'.
        return @"DECLARE @T TABLE (ID INT);
                 DECLARE @AID INT = 0;
                 DECLARE @GID INT = 0;
                 DECLARE @SID INT = 0;
                 DECLARE @ENO INT = 99999;
                 DECLARE @EMG VARCHAR(50) = 'Invalid account group !';
                 INSERT INTO ONEX.ACCOUNT (NAME, TYPE, CASH)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Cash','C','Y');
                 SELECT @AID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY)
                 VALUES (@AID, " + Country + @");
                 SET @GID = (SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = 'Cash and Banks');
                 IF @GID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 SET @SID = (SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = 'Cash and Cash Equivalents');
                 IF @SID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID;
                 INSERT INTO ONEX.ACCOUNT (NAME, TYPE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Purchases','P');
                 SELECT @AID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY)
                 VALUES (@AID, " + Country + @");
                 SET @GID = (SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = 'Direct Expenses');
                 IF @GID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 SET @SID = (SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = 'Purchases');
                 IF @SID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID;
                 INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('TaxExpense','I',@AID);
                 INSERT INTO ONEX.ACCOUNT (NAME, TYPE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Sales','S');
                 SELECT @AID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY)
                 VALUES (@AID, " + Country + @");
                 SET @GID = (SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = 'Sales');
                 IF @GID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 SET @SID = (SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = 'Revenue from Operations');
                 IF @SID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID;
                 INSERT INTO ONEX.ACCOUNT (NAME, TYPE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Discount Allowed','D');
                 SELECT @AID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY)
                 VALUES (@AID, " + Country + @");
                 SET @GID = (SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = 'Sales');
                 IF @GID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 SET @SID = (SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = 'Revenue from Operations');
                 IF @SID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID;
                 INSERT INTO ONEX.ACCOUNT (NAME, TYPE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Stock','I');
                 SELECT @AID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY)
                 VALUES (@AID, " + Country + @");
                 SET @GID = (SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = 'Inventories');
                 IF @GID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 SET @SID = (SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = 'Inventories');
                 IF @SID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID;
                 INSERT INTO ONEX.ACCOUNT (NAME, TYPE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Round Off','R');
                 SELECT @AID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY)
                 VALUES (@AID, " + Country + @");
                 SET @GID = (SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = 'Sales');
                 IF @GID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 SET @SID = (SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = 'Revenue from Operations');
                 IF @SID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID;
                 INSERT INTO ONEX.ACCOUNT (NAME, TYPE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Profit and Loss Account','A');
                 SELECT @AID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY)
                 VALUES (@AID, " + Country + @");
                 SET @GID = (SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = 'Reserves and Surplus');
                 IF @GID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 SET @SID = (SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = 'Reserves and Surplus');
                 IF @SID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID;
                 INSERT INTO ONEX.ACCOUNT (NAME, TYPE)
                 OUTPUT INSERTED.ID INTO @T VALUES ('Discount Received','V');
                 SELECT @AID = ID FROM @T;
                 INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY)
                 VALUES (@AID, " + Country + @");
                 SET @GID = (SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = 'Direct Expenses');
                 IF @GID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 SET @SID = (SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = 'Purchases');
                 IF @SID IS NULL
                 BEGIN
                 THROW @ENO, @EMG, 51;
                 END;
                 UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID;";
    }

    /// <summary>
    /// One location named 'Main'.
    /// </summary>
    public static string LocationRows()
    {
        return @"INSERT INTO ONEX.LOCATION (NAME) VALUES ('Main');";
    }

    /// <summary>
    /// Creates the 'Default' account set, pointing the inward document columns SUI, DNI and CNI at
    /// the 'Purchases' account and the outward columns SUO, DNO and CNO at 'Sales'. Both accounts
    /// are looked up by name, so AccountRows must have run first. If either is missing, the batch
    /// raises error 99999 with 'Could not find account !' before inserting.
    /// </summary>
    public static string AccountSetRows()
    {
        return @"DECLARE @PID INT = 0;
	             DECLARE @SID INT = 0;
	             DECLARE @ENO INT = 99999;
	             DECLARE @EMG VARCHAR(50) = 'Could not find account !';
                 SET @PID = (SELECT ID FROM ONEX.ACCOUNT WHERE NAME = 'Purchases');
                 IF @PID IS NULL
                 BEGIN
	                THROW @ENO, @EMG, 51;
                 END;
                 SET @SID = (SELECT ID FROM ONEX.ACCOUNT WHERE NAME = 'Sales');
                 IF @SID IS NULL
                 BEGIN
	                THROW @ENO, @EMG, 51;
                 END;
                 INSERT INTO ONEX.ACCOUNTSET (NAME, SUI, DNI, CNI, SUO, DNO, CNO)
                 VALUES ('Default', @PID, @PID, @PID, @SID, @SID, @SID);";
    }

    /// <summary>
    /// Four country types, set by name, with 'None' first.
    /// </summary>
    public static string CountryTypeRows()
    {
        return @"INSERT INTO ONEX.COUNTRYTYPE (NAME) VALUES ('None');
                 INSERT INTO ONEX.COUNTRYTYPE (NAME) VALUES ('European Union');
                 INSERT INTO ONEX.COUNTRYTYPE (NAME) VALUES ('GCC - VAT');
                 INSERT INTO ONEX.COUNTRYTYPE (NAME) VALUES ('GCC - Non-VAT');";
    }

    /// <summary>
    /// Three state types. The '$' prefix has no placeholders, so the text is used as written.
    /// CountryRows later looks up the 'State' row by that exact name.
    /// </summary>
    public static string StateTypeRows()
    {
        return $@"INSERT INTO ONEX.STATETYPE (NAME) VALUES ('State');
                  INSERT INTO ONEX.STATETYPE (NAME) VALUES ('Province');
                  INSERT INTO ONEX.STATETYPE (NAME) VALUES ('Emirate');";
    }

    /// <summary>
    /// Supply types with NAME as an upper-case key and DESCRIPTION as display text.
    /// </summary>
    public static string SupplyTypeRows()
    {
        return @"INSERT INTO ONEX.SUPPLYTYPE (NAME, DESCRIPTION) VALUES ('INTERSTATE', 'Inter-State');
                 INSERT INTO ONEX.SUPPLYTYPE (NAME, DESCRIPTION) VALUES ('INTRASTATE', 'Intra-State');
                 INSERT INTO ONEX.SUPPLYTYPE (NAME, DESCRIPTION) VALUES ('SEZ', 'Special Economic Zone');
                 INSERT INTO ONEX.SUPPLYTYPE (NAME, DESCRIPTION) VALUES ('EXPORT', 'Export or Import');";
    }

    /// <summary>
    /// Builds one batch with an INSERT for each entry from Utility.GetRegions, then an update that
    /// gives the 'India' row the 'State' state type and its own tax-number settings. Values are
    /// written as quoted literals, so the free-text names pass through Replace to double any single
    /// quote.
    /// </summary>
    public static string CountryRows()
    {
        // A StringBuilder collects the statements because the number of regions is known only at
        // run time.
        System.Text.StringBuilder Statement = new();

        // @SID and @CID start at 0 and are used only in the trailing update block.
        Statement.Append("DECLARE @SID INT = 0; DECLARE @CID INT = 0; ");

        // Each RegionData yields exactly one INSERT, ended by a semicolon.
        foreach (RegionData Data in Utility.GetRegions())
        {
            // Region supplies the names, ISO codes and currency data; LCID, Decimals and
            // DateFormat come from the RegionData item itself.
            var Region = Data.Region;
            // The column order here must match the order of the values appended below: name,
            // three- and two-letter codes, currency name, currency symbol, ISO currency code,
            // LCID, decimals, default date format, date format and TIN name.
            Statement.Append("INSERT INTO ONEX.COUNTRY (NAME, ISOTHREECODE, ISOTWOCODE, CURRENCYNAME, CURRENCYSYMBOL, ISOCURRENCYSYMBOL, LCID, DECIMALS, DEFDATEFORMAT, DATEFORMAT, TINNAME) VALUES (");
            Statement.Append('\'');
            // Doubling quotes keeps a name that contains an apostrophe inside its literal: each
            // apostrophe gains a second one at the same spot, which SQL reads back as one.
            Statement.Append(Region.EnglishName.Replace("'", "''"));
            Statement.Append('\'');
            Statement.Append(", '");
            Statement.Append(Region.ThreeLetterISORegionName);
            Statement.Append('\'');
            Statement.Append(", '");
            Statement.Append(Region.TwoLetterISORegionName);
            Statement.Append('\'');
            Statement.Append(", '");
            Statement.Append(Region.CurrencyEnglishName.Replace("'", "''"));
            Statement.Append('\'');
            // The N prefix makes this a Unicode literal, so currency symbols outside the server's
            // code page are kept; the other text columns use plain literals.
            Statement.Append(", N'");
            Statement.Append(Region.CurrencySymbol.Replace("'", "''"));
            Statement.Append('\'');
            Statement.Append(", '");
            Statement.Append(Region.ISOCurrencySymbol);
            Statement.Append('\'');
            Statement.Append(", '");
            // LCID is written inside quotes, as text.
            Statement.Append(Data.LCID);
            Statement.Append('\'');
            Statement.Append(", ");
            // Decimals is written bare, as a number with no quotes.
            Statement.Append(Data.Decimals.ToString());
            Statement.Append(", '");
            // The same DateFormat value fills both DEFDATEFORMAT and DATEFORMAT, so each country
            // starts with its current format equal to its default.
            Statement.Append(Data.DateFormat);
            Statement.Append('\'');
            Statement.Append(", '");
            Statement.Append(Data.DateFormat);
            Statement.Append("', ");
            // Every country starts with TINNAME 'TIN'; only India is changed below.
            Statement.Append("'TIN'); ");
        }

        // If no STATETYPE row is named 'State', @@ROWCOUNT is 0, the whole India update is
        // skipped, and @SID stays 0.
        Statement.Append("SELECT @SID = ID FROM ONEX.STATETYPE WHERE NAME = 'State'; ");
        Statement.Append("IF @@ROWCOUNT > 0 ");
        Statement.Append("BEGIN ");
        // Matches the English name exactly; if GetRegions yields no entry named 'India', nothing
        // is changed.
        Statement.Append("  SELECT @CID = ID FROM ONEX.COUNTRY WHERE NAME = 'India'; ");
        Statement.Append("  IF @@ROWCOUNT > 0 ");
        Statement.Append("  BEGIN ");
        // India gets the 'State' type, TINNAME 'GSTIN', DENOMINATION 'Paise' and TINFORMATCHECK
        // 'Y'; its other columns keep what the INSERT wrote.
        Statement.Append("    UPDATE ONEX.COUNTRY SET STATETYPE = @SID, TINNAME='GSTIN', DENOMINATION = 'Paise', TINFORMATCHECK = 'Y' WHERE ID = @CID; ");
        Statement.Append("  END; ");
        Statement.Append("END; ");

        // With no regions, the text still holds the declarations and the update block, which then
        // finds no country.
        return Statement.ToString();
    }

    /// <summary>
    /// Four shipping methods, each with the label for its transport document number.
    /// </summary>
    public static string ShipMethodRows()
    {
        return @"INSERT INTO ONEX.SHIPMETHOD (NAME, DOCNAME) VALUES ('Road', 'Transporter Doc. No.');
                 INSERT INTO ONEX.SHIPMETHOD (NAME, DOCNAME) VALUES ('Rail', 'RR No.');
                 INSERT INTO ONEX.SHIPMETHOD (NAME, DOCNAME) VALUES ('Air', 'Airway Bill No.');
                 INSERT INTO ONEX.SHIPMETHOD (NAME, DOCNAME) VALUES ('Ship', 'Bill of Lading No.');";
    }

    /// <summary>
    /// Stock movement reasons: nine 'Issue' types and four 'Receipt' types.
    /// </summary>
    public static string MovementTypeRows()
    {
        return @"INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Issue - Production');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Issue - Job Work');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Issue - Free or Gift');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Issue - Stock Adjustment');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Issue - Own Use');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Issue - Exhibition or Fairs');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Issue - Line Sales');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Issue - Damaged Goods');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Issue - Expired Goods');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Receipt - Production');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Receipt - Job Work Returns');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Receipt - Free or Gift');
                 INSERT INTO ONEX.MOVEMENTTYPE (NAME) VALUES ('Receipt - Stock Adjustment');";
    }

    /// <summary>
    /// One role, 'Guest'.
    /// </summary>
    public static string RoleRows()
    {
        return @"INSERT INTO ONEX.ROLE (NAME) VALUES ('Guest');";
    }

    /// <summary>
    /// Builds the single administrator operator row with ADMIN 'Y' and DATE set to the current date
    /// through GetJustDateSQL. The stored PASSWORD is an integer derived from
    /// Utility.GetPasswordHash plus an offset that depends on the current date.
    /// </summary>
    public static string OperatorRows()
    {
        DateTime Now = DateTime.Now;
        // Sums the day, month and year numbers; a day of 10 and a month of 4 add 14 to the year.
        // The value changes from one creation day to the next, so the same hash gives different
        // stored numbers on different days.
        int Add = Now.Day + Now.Month + Now.Year;
        // Adds 1, Add and 3687 to the hash. C# int arithmetic is unchecked by default, so a hash
        // near int.MaxValue would wrap to a negative number rather than throw.
        int Admin = Utility.GetPasswordHash("Admin") + 1 + Add + 3687;
        int Guest = Utility.GetPasswordHash("Guest");
        // Admin.ToString gives a plain integer literal for the PASSWORD column, while the date
        // goes in quotes as GetJustDateSQL text.
        string Operator = string.Concat("INSERT INTO ONEX.OPERATOR (NAME, USERID, DATE, PASSWORD, ADMIN) VALUES ('Administrator', 'Admin', '", Now.GetJustDateSQL(), "', ", Admin.ToString(), ", 'Y'); ");
        bool Subscription = Settings.IsSubscription;
        // Only the administrator statement is returned.
        return Operator;
    }

    /// <summary>
    /// For each document, creates a numbering series named after it with its DTYPE as PREFIX. It
    /// also creates a sub-document linked to that document and series, with the 'Cash' account as
    /// MAINACCOUNT and the document's INOUT copied across.
    /// </summary>
    public static string SeriesSubDocumentRows()
    {
        // The WHILE loop counts @COUNTER from 1 to the row count of DOCUMENT and reads the
        // document with that ID, so IDs must run from 1 without gaps. A missing ID makes
        // @@ROWCOUNT 0 and throws 'Document list is Invalid !'. With the 17 documents from
        // DocumentRows, this makes 17 series and 17 sub-documents. The final UPDATE switches
        // TAXABLE, AMOUNTPOST and TAXPOST off for DOCUMENT 10 to 12, picked by ID rather than by
        // DTYPE.
        return @"DECLARE @SERIES INT;
                    DECLARE @DTYPE VARCHAR(3);
                    DECLARE @NAME VARCHAR(100);
                    DECLARE @INOUT CHAR(1);
                    DECLARE @COUNTER INT = 0;
                    DECLARE @COUNT INT = 0;
                    DECLARE @CASH INT = 0;
                    DECLARE @O TABLE(ID INT);
                    DECLARE @ENO INT = 99999;

                    SET @CASH = (SELECT ID FROM ONEX.ACCOUNT WHERE NAME = 'Cash');
                    IF @CASH IS NULL
                    BEGIN
                       THROW @ENO, 'Count not find Cash account !', 51; 
                    END;

                    SELECT @COUNT = COUNT(*) FROM ONEX.DOCUMENT;
                    WHILE @COUNTER < @COUNT
                    BEGIN
                       SET @COUNTER = @COUNTER + 1;
                       SELECT @DTYPE = DTYPE, @NAME = NAME, @INOUT = INOUT FROM ONEX.DOCUMENT WHERE ID = @COUNTER;
                       IF @@ROWCOUNT = 0
                       BEGIN
                          THROW @ENO, 'Document list is Invalid !', 51; 
                       END;
                      INSERT INTO ONEX.SERIES(LEGALNAME, PREFIX) OUTPUT INSERTED.ID INTO @O
                                   VALUES(@NAME, @DTYPE);
                      SELECT @SERIES = ID FROM @O;
                      INSERT INTO ONEX.SUBDOCUMENT(DOCUMENT, NAME, SERIES, MAINACCOUNT, INOUT)
                                       VALUES(@COUNTER, @NAME, @SERIES, @CASH, @INOUT);
                    END;

                    UPDATE ONEX.SUBDOCUMENT SET TAXABLE = 'N', AMOUNTPOST = 'N', TAXPOST = 'N'
                    WHERE DOCUMENT >= 10 AND DOCUMENT <= 12;";
    }

    /// <summary>
    /// Ten print layouts: a text ('T') and a graphical ('G') form for each of five reports, coded
    /// in REPORT as L, S, T, P and B.
    /// </summary>
    public static string PrintFormRows()
    {
        return @"INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Ledger - Text', 'L', 'T');
                 INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Ledger - Graphical', 'L', 'G');
                 INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Stores Ledger - Text', 'S', 'T');
                 INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Stores Ledger - Graphical', 'S', 'G');
                 INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Trial Balance - Text', 'T', 'T');
                 INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Trial Balance - Graphical', 'T', 'G');
                 INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Profit or Loss Account - Text', 'P', 'T');
                 INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Profit or Loss Account - Graphical', 'P', 'G');
                 INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Balance Sheet - Text', 'B', 'T');
                 INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Balance Sheet - Graphical', 'B', 'G');";
    }

    /// <summary>
    /// Three payment modes, set by name.
    /// </summary>
    public static string PayModeRows()
    {
        return @"INSERT INTO ONEX.PAYMODE (NAME) VALUES ('Cash');
                 INSERT INTO ONEX.PAYMODE (NAME) VALUES ('Cheque');
                 INSERT INTO ONEX.PAYMODE (NAME) VALUES ('NEFT / RTGS');";
    }

    /// <summary>
    /// Two auto-number entries: TYPE 'B' with prefix 'BAT' and TYPE 'S' with prefix 'SNO'.
    /// </summary>
    public static string AutoNumberRows()
    {
        return @"INSERT INTO ONEX.AUTONUMBER (TYPE, PREFIX) VALUES ('B', 'BAT');
                 INSERT INTO ONEX.AUTONUMBER (TYPE, PREFIX) VALUES ('S', 'SNO');";
    }
}
