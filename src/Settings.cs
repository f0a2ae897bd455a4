/*
 * Holds the program's settings as one shared set of static properties, loaded from the ONEX schema
 * of a SQL Server database. ReadSettings maps each ONEX.SETTING row onto the static property it
 * names, using reflection, and picks the value column from the row's type code. ResetAll calls
 * ReadSettings first, then refreshes the cached lists and objects. It reads newer tables only when
 * IsValidVersion, comparing the just-loaded Major and Minor, allows them. GetFinYear resolves the
 * financial year and its date bounds, and GetToday checks the system date against the StartDate
 * and EndDate that GetFinYear sets. Values that no table row names keep the defaults from the
 * property initializers and the static constructor.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Media;

namespace Dorleno
{
    /// <summary>
    /// All state is static and shared by the whole process. ReadSettings and ResetAll overwrite it
    /// in place, so readers see each new value as soon as its setter runs.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// This is a field, not a property, so the GetProperty lookup in ReadSettings never matches
        /// it. ResetAll fills it from GoodsSetting.GetGoodsSetting instead.
        /// </summary>
        public static GoodsSetting GoodsSetting;

        /// <summary>
        /// The static constructor creates this once. ResetAll calls Global.NotifyChange as its last
        /// step, after every setting and list has been reloaded.
        /// </summary>
        public static GlobalBindableProperties Global { get; set; }
        /// <summary>
        /// Backing list for FinYears. The static constructor creates it empty, and ResetAll passes
        /// this same list object to FinancialYear.GetFinYears rather than assigning a new one, so
        /// every holder of the reference shares it.
        /// </summary>
        static List<FinancialYear> finyears;
        public static List<FinancialYear> FinYears { get { return finyears; } set { finyears = value; } }

        static List<Document> documents;
        public static List<Document> Documents { get { return documents; } set { documents = value; } }

        static List<SubDocument> subDocuments;
        public static List<SubDocument> SubDocuments { get { return subDocuments; } set { subDocuments = value; } }

        static List<InventoryLocation> inventoryLocations;
        public static List<InventoryLocation> InventoryLocations { get { return inventoryLocations; } set { inventoryLocations = value; } }

        /// <summary>
        /// Like the other lists here, its loader in ResetAll receives the existing object; only the
        /// setter can replace it.
        /// </summary>
        static List<SavedGridColumn> savedGridColumns;
        public static List<SavedGridColumn> SavedGridColumns { get { return savedGridColumns; } set { savedGridColumns = value; } }

        static List<PrintCode> printCodes;
        public static List<PrintCode> PrintCodes { get { return printCodes; } set { printCodes = value; } }

        /// <summary>
        /// GetEmailBodies fills this only when IsValidVersion(5, 7) passes; below that level it
        /// stays as the static constructor left it.
        /// </summary>
        static List<EMAILBody> emailBodies;
        public static List<EMAILBody> EmailBodies { get { return emailBodies; } set { emailBodies = value; } }

        /// <summary>
        /// GetGSTSlabs fills this only when IsValidVersion(5, 106) passes.
        /// </summary>
        static List<GSTSlabs> taxslabs;
        public static List<GSTSlabs> TaxSlabs { get { return taxslabs; } set { taxslabs = value; } }

        /// <summary>
        /// GetMessageFormats fills this only when IsValidVersion(6, 25) passes.
        /// </summary>
        static List<WMessageFormat> mformats;
        public static List<WMessageFormat> MFormats { get { return mformats; } set { mformats = value; } }

        public static List<GeneralClass> WTransactions { get; set; }

        #region "Settings Variables"
        /// <summary>
        /// Any of these that ONEX.SETTING names in its PROPERTY column is overwritten by
        /// ReadSettings; the rest keep the values set in the static constructor.
        /// </summary>
        public static string Product { get; set; }
        public static string Company { get; set; }
        public static string UserName { get; set; }
        public static string UserId { get; set; }
        public static string TaxExpenseName { get; set; }
        public static string CountryDateFormat { get; set; }
        public static int Password { get; set; }
        /// <summary>
        /// Key of the ONEX.OPERATOR row that GetDocBits reads DOCBITS from.
        /// </summary>
        public static int Operator { get; set; }
        public static int Session { get; set; }
        /// <summary>
        /// ReadEPCLocation looks this ID up in ONEX.LOCATION to read its LOCTYPE.
        /// </summary>
        public static int Location { get; set; }
        public static int Till { get; set; }
        public static int FinYear { get; set; }
        /// <summary>
        /// GetFinYear sets these; GetToday falls back to StartDate when the system date lies
        /// outside StartDate to EndDate.
        /// </summary>
        public static DateTime? StartDate { get; set; }
        public static DateTime? EndDate { get; set; }
        public static DateTime? StartAllDate { get; set; }
        public static DateTime? EndAllDate { get; set; }
        /// <summary>
        /// GetFinYear sets this to fifty years before StartAllDate.
        /// </summary>
        public static DateTime? PriorDate { get; set; }
        public static DateTime? CurrentDate { get; set; }
        public static bool DGridSQLIndefiniteWait { get; set; }
        public static bool Locked { get; set; }
        public static bool IsExclusive { get; set; }
        public static string FixedFont { get; set; }
        public static string DisplayCompanyName { get; set; }
        public static DateTime LoggedIn { get; set; }
        /// <summary>
        /// True whenever TrialStart holds a value. It has no setter; a 'D' row with a null
        /// DATETIMEVALUE clears TrialStart and so turns this false.
        /// </summary>
        public static bool TrialPeriod { get { return (TrialStart != null); } }
        #endregion

        #region "Version Major 5"
        #region "Company"
        public static string Name { get; set; }
        public static string AddressA { get; set; }
        public static string AddressB { get; set; }
        public static string City { get; set; }
        public static int StateId { get; set; }
        /// <summary>
        /// ResetAll passes this to Country.GetCountry, after ReadSettings has loaded it.
        /// </summary>
        public static int CountryId { get; set; }
        public static string Pin { get; set; }
        public static string Phone { get; set; }
        public static string EMail { get; set; }
        public static string Website { get; set; }
        public static string TIN { get; set; }
        #endregion

        #region "Options"
        /// <summary>
        /// GetToday compares the clamped system date with this value and opens the
        /// Configuration.Today dialog only when the two differ.
        /// </summary>
        public static DateTime? Today { get; set; }
        /// <summary>
        /// Together with Minor, this is the level IsValidVersion compares against. It is 0 until
        /// ReadSettings loads it, so every IsValidVersion call with a positive major fails before
        /// then.
        /// </summary>
        public static int Major { get; set; }
        public static bool ShowWindowTitleBar { get; set; }
        public static bool TotalCurrency { get; set; }
        public static bool AdjustDelta { get; set; }
        public static bool SITApproximate { get; set; }
        public static string AccountGrouping { get; set; }
        public static string AccountSort { get; set; }
        public static string GoodsSort { get; set; }
        public static string BatchSort { get; set; }
        public static string CardSort { get; set; }
        public static string UnitSort { get; set; }
        public static bool GroupRows { get; set; }
        public static string DateFormat { get; set; }
        public static decimal ToolButtonSize { get; set; }
        public static bool MultiLocation { get; set; }
        #endregion

        #region "Audit Trail, BackUp, Lock, Import"
        public static DateTime? AuditTrailDate { get; set; }
        public static int AuditTrailNumber { get; set; }
        public static bool PlaySound { get; set; }
        public static bool ToolBar { get; set; }
        public static bool StatusBar { get; set; }
        public static DateTime? BackUp { get; set; }
        public static bool ChangeLocation { get; set; }
        public static bool LockGroup { get; set; }
        public static bool LockTax { get; set; }
        public static bool LockRate { get; set; }
        public static bool LockBalance { get; set; }
        public static bool Import { get; set; }
        #endregion

        #region "Invoice"
        public static int CreditPeriod { get; set; }
        public static DateTime? RateUpdate { get; set; }
        public static string TaxAssessment { get; set; }
        public static string MeasureRoundOff { get; set; }
        public static string RateRoundOff { get; set; }
        public static string DiscountRoundOff { get; set; }
        public static string TaxRoundOff { get; set; }
        public static string ExchangeRoundOff { get; set; }
        public static string AmountRoundOff { get; set; }
        public static string ClosingStock { get; set; }
        public static string Manufacturer { get; set; }
        public static string Delivery { get; set; }
        #endregion

        #region "Card"
        public static decimal Discount { get; set; }
        public static string CardBase { get; set; }
        public static decimal CardDiscount { get; set; }
        public static bool AddDiscount { get; set; }
        public static decimal CardFactor { get; set; }
        public static int CardPrice { get; set; }
        public static decimal CardPoints { get; set; }
        public static decimal CardAmount { get; set; }
        public static decimal ColDiscount { get; set; }
        public static decimal URDLimit { get; set; }
        public static decimal DailyLimit { get; set; }
        public static decimal EWayLimit { get; set; }
        #endregion

        #region "Font"
        /// <summary>
        /// SetCommonProperties copies these font settings into CommonProperties on every call,
        /// converting the decimal sizes to double.
        /// </summary>
        public static string FontFamily { get; set; }
        public static decimal FontSize { get; set; }
        public static string GridFontFamily { get; set; }
        public static decimal GridFontSize { get; set; }
        /// <summary>
        /// A color string that ColorConverter parses in SetCommonProperties, but only at bootstrap
        /// and only when IsDark is false. A value it cannot parse shows the 'Invalid Color
        /// Settings' error.
        /// </summary>
        public static string GridRowBackground { get; set; }
        /// <summary>
        /// When false, SetCommonProperties gives odd rows the same brush as even rows.
        /// </summary>
        public static bool GridOddRows { get; set; }
        public static string GridColor { get; set; }
        public static int GridRows { get; set; }
        #endregion

        #region "Today"
        public static bool FreeDCNotes { get; set; }
        public static int Holiday { get; set; }
        public static int BarWeight { get; set; }
        public static int BarReadDelay { get; set; }
        public static bool PointsCardBarcode { get; set; }
        public static bool BarAllScan { get; set; }
        public static int Copies { get; set; }
        #endregion

        #region "Tax Rates"
        /// <summary>
        /// ResetAll creates this on the first reset only. Later resets call GetTaxSystem on the
        /// same instance.
        /// </summary>
        public static TaxSystem TaxSystem { get; set; } = null;
        public static string LicenceA { get; set; }
        public static string LicenceB { get; set; }
        public static decimal MinGST { get; set; }
        public static string SPCess { get; set; }
        public static string NAVCess { get; set; }
        #endregion #region
        #endregion

        #region "Version Major 6"
        /// <summary>
        /// Turns on the system-date check in GetToday. Inside that method a local variable with the
        /// same name hides this property.
        /// </summary>
        public static bool SysDate { get; set; }
        public static bool RepName { get; set; }
        public static bool RepUnit { get; set; }
        public static bool DynFilter { get; set; }
        public static bool Retail { get; set; }
        public static bool MRP { get; set; }
        public static bool Purchase { get; set; }
        public static bool RateFC { get; set; }
        public static bool LandExpense { get; set; }
        public static bool LandGST { get; set; }
        public static bool LandFOC { get; set; }
        public static int TaxExpense { get; set; }
        #endregion

        #region "Version Major 5.7 EMAIL"
        /// <summary>
        /// The static constructor assigns the same host and port again; ReadSettings can replace
        /// both.
        /// </summary>
        public static string SMTPHost { get; set; } = "smtp.gmail.com";
        public static int SMTPPort { get; set; } = 587;
        public static string FromAddress { get; set; }
        public static string DisplayName { get; set; }
        public static string FromPassword { get; set; }
        #endregion

        #region "Version Major 5.7 EMAIL"
        public static bool PropMerge { get; set; }
        #endregion

        #region "Version 5.16 E-Invoice"
        public static bool EInvoice { get; set; }
        public static string E_UserName { get; set; }
        public static string E_Password { get; set; }
        public static string E_ClientID { get; set; }
        public static string E_ClientSecret { get; set; }
        public static string E_Token { get; set; }
        #endregion

        #region "Version 6.9 EWay Bill"
        public static bool EWay { get; set; }
        #endregion
        #region "Version 6.9 EWay Bill API Properties"
        public static string W_UserName { get; set; }
        public static string W_Password { get; set; }
        public static string W_ClientID { get; set; }
        public static string W_ClientSecret { get; set; }
        public static string W_Token { get; set; }
        #endregion

        #region "Version 6.15 Trial Period"
        public static DateTime? TrialStart { get; set; }
        #endregion

        #region "Version Minor 6.69"
        /// <summary>
        /// These are separate from Major and Minor. IsValidVersion reads those, not these.
        /// </summary>
        public static int ProductMajor { get; set; } = 6;
        public static int ProductMinor { get; set; } = 69;
        public static int ProductRelease { get; set; } = 1;
        public static LeadMode Mode { get; set; } = LeadMode.Regular;
        /// <summary>
        /// Picks which activation reader runs at the end of ResetAll: Subscription.ReadActivation
        /// when true, RegUser.ReadActivation when false.
        /// </summary>
        public static bool IsSubscription { get; set; } = true;
        #endregion

        #region "Independant Variables"
        public static bool UpdateRequired { get; set; } = false;
        public static bool HasExited { get; set; } = false;
        public static bool DetailedError { get; set; } = false;
        public static int DocSelBits { get; set; } = 0;
        #endregion

        #region "Version Minor 7"

        #region "Version Minor 7.40"
        public static bool BillDiscount { get; set; } = false;
        public static string MenuFontName { get; set; } = "Arial";
        public static double MenuFontSize { get; set; } = 10;
        #endregion

        #endregion

        #region "Version Minor 8"

        #region "Version Minor 8.24"
        public static int PrintForm { get; set; } = 0;
        /// <summary>
        /// When true, SetCommonProperties leaves the grid colors untouched.
        /// </summary>
        public static bool IsDark { get; set; } = false;
        /// <summary>
        /// ReadParked recomputes this on every ResetAll, so a stored value for it does not survive
        /// a reset.
        /// </summary>
        public static bool IsParked { get; set; } = false;
        /// <summary>
        /// ResetAll sets this from whether a file named Debug.Mode exists. The relative path
        /// resolves against the process's current directory, and any loaded value is overwritten.
        /// </summary>
        public static bool IsDebug { get; set; } = false;
        public static bool AutoSaveParkedDocs { get; set; } = false;
        public static int WaitTime { get; set; } = 200;
        #endregion

        #region "Version Minor 8.29"
        public static int Imported { get; set; } = 0;
        #endregion

        #region "Version Minor 8.38"
        public static int Salesman { get; set; } = 0;
        public static int Area { get; set; } = 0;
        public static int DelevryPerson { get; set; } = 0;
        #endregion

        #region "Version Minor 8.46"
        public static bool IsCash { get; set; } = false;
        #endregion
        #endregion

        #region "Version Minor 9"

        #region "Version Minor 9.1"
        /// <summary>
        /// IsValidVersion compares this only when Major equals the requested major.
        /// </summary>
        public static int Minor { get; set; } = 1;
        public static decimal GSTLimit { get; set; } = 1;
        public static decimal CaptionFontSize { get; set; } = 11;
        public static decimal BodyFontSize { get; set; } = 11;
        public static decimal PageMargin { get; set; } = 1;
        public static int LinesPerPage { get; set; } = 72;
        public static string E_API { get; set; } = "";
        public static string ESubscriber { get; set; } = "";
        public static string WSubscriber { get; set; } = "";
        public static string W_API { get; set; } = "";
        #endregion

        #region "Version Minor 9.4"
        public static bool GenGoodsCode { get; set; } = false;
        public static int GoodsCode { get; set; } = 1;
        #endregion

        #region "Version Minor 9.5"
        public static bool AutoSelect { get; set; } = true;
        public static bool RateAlert { get; set; } = false;
        public static int AlertBump { get; set; } = 100;
        public static bool CostAlert { get; set; } = false;
        #endregion

        #region "Version Minor 9.6"
        public static bool AutoLand { get; set; } = true;
        public static bool AutoLandGST { get; set; } = false;
        public static bool DefFormat { get; set; } = true;
        #endregion

        #region "Version Minor 9.7"
        public static string ClientID { get; set; } = "Client ID";
        public static string SMSUrl { get; set; } = "";
        public static string DOCCon { get; set; } = "";
        #endregion

        #region "Version Minor 9.8"
        public static string MDFont { get; set; } = "Arial";
        public static decimal MDSize { get; set; } = 11;
        public static decimal MDWidth { get; set; } = 200;
        public static bool MDPrint { get; set; } = false;
        public static bool MDItalic { get; set; } = false;
        #endregion

        #region "Version Minor 9.12"
        public static bool SimpleBatch { get; set; } = false;
        public static int BatchName { get; set; } = 0;
        public static bool UseExpiry { get; set; } = false;
        public static bool UseManDate { get; set; } = false;
        public static int BarcodeLabel { get; set; } = 50;
        #endregion

        #region "Version Minor 9.13"
        public static bool VarCon { get; set; } = false;
        public static string PrintFont { get; set; } = "Arial";
        public static decimal PrintFontSize { get; set; } = (decimal)11.75;
        public static decimal PrintMargin { get; set; } = (decimal)1.0;
        public static decimal PrintRightMargin { get; set; } = (decimal)0.5;
        #endregion

        #region "Version Minor 9.15"
        public static bool ShowCharges { get; set; } = false;
        #endregion

        #region "Version Minor 9.16"
        public static bool RunStock { get; set; } = false;
        public static bool LastSalePrice { get; set; } = false;
        #endregion

        #region "Version Minor 9.17"
        public static bool SalesScheme { get; set; } = false;
        #endregion

        #region "Version Minor 9.18"
        public static string GroupMan { get; set; } = "G";
        #endregion

        #region "Version Minor 9.19"
        public static int OlAccount { get; set; } = 0;
        public static int OlCard { get; set; } = 0;
        public static int OlPeople { get; set; } = 0;
        #endregion

        #region "Version Minor 9.20"
        public static bool ItemProp { get; set; } = false;
        #endregion

        #region "Version Minor 9.20"
        public static decimal POSFontSize { get; set; } = 14;
        public static int POSRows { get; set; } = 6;
        /// <summary>
        /// SetCommonProperties sets this from whether CommonProperties.POSFile exists, replacing
        /// any value ReadSettings loaded.
        /// </summary>
        public static bool IsPOS { get; set; } = false;
        #endregion

        #region "Version Minor 9.21"
        public static string LCID { get; set; } = "as-IN";
        public static bool LocalItem { get; set; } = false;
        public static bool LocalAmount { get; set; } = false;
        public static string DEncoding { get; set; } = "ASCII";
        public static string BEncoding { get; set; } = "ASCII";
        public static bool IsPageBreak { get; set; } = true;
        #endregion

        #region "Version Minor 9.23"
        public static bool FourDigits { get; set; } = false;
        #endregion

        #region "Version Minor 9.24"
        public static bool MergeBatch { get; set; } = false;
        public static string BatchCaption { get; set; } = "Batch";
        public static string BatchesCaption { get; set; } = "Batches";
        #endregion

        #region "Version Minor 9.25"
        public static bool LocalName { get; set; } = false;
        #endregion

        #region "Version Minor 9.26"
        public static string AccountId { get; set; } = "";
        public static string AuthToken { get; set; } = "";
        public static string CountryCode { get; set; } = "+91";
        public static string SenderMobile { get; set; } = "";
        #endregion

        #region "Version Minor 9.27"
        public static int CountFA { get; set; } = 1000;
        #endregion

        #region "Version Minor 9.28"
        public static bool QTotal { get; set; } = true;
        #endregion

        #region "Version Minor 9.29"
        public static int PDFLimit { get; set; } = 500;
        #endregion

        #region "Version Minor 9.30"
        public static bool SalePrice { get; set; } = false;
        public static bool PurchasePrice { get; set; } = false;
        public static bool Customer { get; set; } = false;
        public static bool PricingPolicy { get; set; } = false;
        #endregion

        #region "Version Minor 9.31"
        public static bool Millions { get; set; } = false;
        #endregion

        #region "Version Minor 9.32"
        public static bool LandDiscount { get; set; } = false;
        public static bool BulkLand { get; set; } = false;
        public static bool LandMrp { get; set; } = false;
        #endregion

        #region "Version Minor 9.36"
        public static bool LandPurchase { get; set; } = false;
        #endregion

        #region "Version Minor 9.37"
        public static int BarBatch { get; set; } = 0;
        #endregion

        #region "Version Minor 9.38"
        public static bool SchemeDiscount { get; set; } = true;
        #endregion

        #region "Version Minor 9.39"
        public static int Role { get; set; } = 0;
        #endregion

        #region "Version Minor 9.40"
        public static bool Approval { get; set; } = false;
        #endregion

        #region "Version Minor 9.42"
        public static bool Committal { get; set; } = false;
        #endregion

        #region "Version Minor 9.43"
        public static bool UniqueBin { get; set; } = true;
        #endregion

        #region "Version Minor 9.46"
        public static bool WBarcode { get; set; } = true;
        #endregion
        #endregion

        #region "Version Major 11"
        public static int RECTrans { get; set; } = 0;
        public static int PTAList { get; set; } = 0;
        public static int PICList { get; set; } = 0;
        public static int INWTrans { get; set; } = 0;
        public static int OUTTrans { get; set; } = 0;
        #endregion

        #region "Version Major 11.1"
        public static string AIProvider { get; set; } = "";
        public static string AIKey { get; set; } = "";
        public static string AIModel { get; set; } = "";
        #endregion

        #region "Version Major 12"
        public static bool MRPCheck { get; set; } = true;
        #endregion

        #region "Version Major 13"
        public static int UserCount { get; set; } = 1;
        public static int LocationCount { get; set; } = 3;
        #endregion

        public static int Redeem { get; set; } = 0;

        #region "Version Major 13.1228"
        public static bool UseTill { get; set; } = false;
        #endregion

        #region "Version Major 14"
        public static int DifHours { get; set; } = 0;
        public static int DifMinutes { get; set; } = 0;
        public static int DifSign { get; set; } = 1;
        #endregion

        #region "Version Major 15"
        public static int ColAccount { get; set; } = 0;
        #endregion

        #region "Version Major 17"
        public static bool RedeemDiscount { get; set; } = false;
        #endregion

        #region "Version Major 18"
        public static bool NoOverlap { get; set; } = true;
        #endregion

        #region "Version Major 19"
        public static string ROFormula { get; set; } = "((D*F)*L)+S";
        public static string ROTrans { get; set; } = "";
        #endregion

        #region "Version Major 20"
        public static int DLeadTime { get; set; } = 15;
        #endregion

        #region "Version Major 21"
        public static int ExternalAccount { get; set; } = 0;
        #endregion

        #region "Version Major 23"
        public static bool BFields { get; set; } = false;
        public static string BLength { get; set; } = "Length";
        public static string BWidth { get; set; } = "Width";
        public static string BHeight { get; set; } = "Height";
        public static string BWeight { get; set; } = "Weight";
        public static string BVolume { get; set; } = "Volume";
        #endregion

        #region "Version Major 25"
        public static bool AnyBase { get; set; } = false;
        #endregion

        #region "Version Major 26"
        public static bool PrintSerial { get; set; } = true;
        public static int SerialCount { get; set; } = 4;
        #endregion

        #region "Version Major 28"
        public static bool POSLock { get; set; } = true;
        #endregion

        #region "Version Major 29"
        public static bool QDeno { get; set; } = false;
        #endregion

        #region "Version Major 30"
        public static bool UserFilter { get; set; } = false;
        public static bool Restricted { get; set; } = false;
        #endregion

        #region "Version Major 31"
        public static bool LPrice { get; set; } = false;
        public static DateTime LastPriceUpdate { get; set; } = new DateTime(2000, 1, 1);
        #endregion

        #region "Version Major 34"
        public static bool ShowImages { get; set; } = false;
        /// <summary>
        /// ResetAll copies ShowImages into this near its end, so a stored value for it does not
        /// survive a reset.
        /// </summary>
        public static bool ShowImagesInSelection { get; set; } = false;
        public static string ImageServer { get; set; } = "";
        #endregion

        #region "Version Major 35"
        public static int LabelCount { get; set; } = 1;
        public static decimal LabelOffset { get; set; } = 270;
        #endregion

        #region "Version Major 36"
        public static bool LongName { get; set; } = false;
        #endregion

        #region "Version Major 42"
        public static bool RFIDEnabled { get; set; } = false;
        public static bool RFID { get; set; } = false;
        /// <summary>
        /// SetRFID copies Filter through CompanyPrefix into RFIDDecoder. ResetAll calls SetRFID
        /// only after ReadSettings, so the decoder gets the loaded values.
        /// </summary>
        public static double Filter { get; set; } = 1;
        public static double Partition { get; set; } = 5;
        public static int BatchBits { get; set; } = 12;
        public static string Indicator { get; set; } = "0";
        public static string CompanyPrefix { get; set; } = "";
        /// <summary>
        /// Where EPCs are counted at the current location: "B" bin, "W" warehouse, "L" location;
        /// the location's LOCTYPE, as ReadEPCLocation reads it and the RFID settings window saves it.
        /// </summary>
        public static string EPCLocation { get; set; } = "B";
        /// <summary>
        /// RFID is enabled for the company: the RFIDEnabled setting, as the function ONEX.ISRFID reads it.
        /// </summary>
        public static bool IsRFID { get { return RFIDEnabled; } }
        #endregion

        #region "Version Major 47"
        public static string UserEmail { get; set; } = "";
        #endregion

        #region "Version Major 50"
        public static string ComId { get; set; } = "";
        public static string UserNo { get; set; } = "";
        public static int UserMode { get; set; } = -1;
        public static string Expiry { get; set; } = "";
        #endregion

        #region "Version Minor 54.1"
        public static string ISO { get; set; } = "IN";
        public static string ModeHash { get; set; } = "";
        #endregion

        #region "Sales Team"
        /// <summary>
        /// Set by the 'IsSalesTeam' row that the sales-team upgrade adds.
        /// </summary>
        public static bool IsSalesTeam { get; set; } = false;
        #endregion

        #region "Web Forms"
        public static FullMode FullModeWindow;
        #endregion

        /// <summary>
        /// These are fields, not properties, so ReadSettings never sets them; ResetAll fills each
        /// from its own loader. Inside ResetAll, Country.GetCountry calls the type's static method
        /// even though this field has the same name.
        /// </summary>
        public static Country Country = null;
        public static State State = null;
        public static SaleRates SellingRates = null;
        public static PrintCopies PrintCopies = null;

        /// <summary>
        /// Runs once, before Settings is first used and after the property initializers. Where both
        /// set a value (SMTPHost, SMTPPort, SMSUrl, DetailedError), the constructor's assignment is
        /// the one that stays. Because every list is created here, the loaders in ResetAll get a
        /// non-null list unless a caller has assigned null through a setter.
        /// </summary>
        static Settings()
        {
            Product = "LEAD";
            Company = "beltera";
            UserName = "";
            UserId = "";
            TaxExpenseName = "";
            Password = 0;
            Operator = 0;
            Session = 0;
            Location = 0;
            Till = 0;
            FinYear = 0;
            Delivery = "D";
            DGridSQLIndefiniteWait = true;
            Locked = false;
            IsExclusive = false;
            Global = new GlobalBindableProperties();
            FinYears = new List<FinancialYear>();
            Documents = new List<Document>();
            SubDocuments = new List<SubDocument>();
            InventoryLocations = new List<InventoryLocation>();
            SavedGridColumns = new List<SavedGridColumn>();
            PrintCodes = new List<PrintCode>();
            EmailBodies = new List<EMAILBody>();
            TaxSlabs = new List<GSTSlabs>();
            MFormats = new List<WMessageFormat>();
            WTransactions = new List<GeneralClass>();
            FixedFont = "Consolas";
            SMTPHost = "smtp.gmail.com";
            SMTPPort = 587;
            SMSUrl = "";
            DetailedError = false;
        }

        public static void ReadSettings(SqlConnection Connection)
        {
            // SqlDataAdapter.Fill opens and closes the connection itself when it is closed, so
            // this method also works on a closed connection.
            SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.SETTING", Connection);
            DataSet ds = new DataSet();
            SqlDataAdapter adp = new SqlDataAdapter(cmd);
            // The whole table is loaded before any setter runs. Rows are applied in the order the
            // query returns them, so a duplicated PROPERTY ends with the last row's value.
            adp.Fill(ds, "T");

            foreach (DataRow dr in ds.Tables["T"].Rows)
            {
                PropertyInfo pi = typeof(Settings).GetProperty((string)dr["PROPERTY"]);

                if (pi != null)
                {
                    MethodInfo mi = pi.SetMethod;

                    switch (dr["TYPE"].ToString())
                    {
                        case "C":
                            // ToString turns a null column into an empty string, so a null text
                            // value never reaches a setter as null.
                            mi.Invoke(null, new object[] { dr["CHARVALUE"].ToString() });
                            break;
                        case "S":
                            mi.Invoke(null, new object[] { dr["STRINGVALUE"].ToString() });
                            break;
                        case "I":
                            // The unboxing cast needs the column to hold a non-null int; a null or
                            // a value of another numeric type throws InvalidCastException.
                            mi.Invoke(null, new object[] { (int)dr["INTEGERVALUE"] });
                            break;
                        case "M":
                            mi.Invoke(null, new object[] { (decimal)dr["DECIMALVALUE"] });
                            break;
                        case "D":
                            // A null date is passed on as null, which clears a DateTime? property
                            // such as TrialStart.
                            if (dr["DATETIMEVALUE"] != DBNull.Value)
                                mi.Invoke(null, new object[] { ((DateTime)dr["DATETIMEVALUE"]) });
                            else
                                mi.Invoke(null, new object[] { null });
                            break;
                        case "B":
                            // Only exactly 'Y' gives true; 'N', lower-case 'y', an empty value and
                            // null all give false.
                            mi.Invoke(null, new object[] { dr["BOOLEANVALUE"].ToString() == "Y" ? true : false });
                            break;
                    }
                }
            }

            // This runs after the loop, so DisplayCompanyName always ends up equal to the loaded
            // Name, even if a row set it separately.
            DisplayCompanyName = Name;
        }

        /// <summary>
        /// Asks ONEX.GETFINYEAR to resolve FinYear, then stores the returned year and its four date
        /// bounds. ExecuteNonQuery is called directly, so the connection must already be open.
        /// </summary>
        public static void GetFinYear(SqlConnection Connection)
        {
            SqlCommand cmd = new SqlCommand("EXEC ONEX.GETFINYEAR @FINYEARIN, @FINYEAROUT OUTPUT, @STARTDATE OUTPUT, @ENDDATE OUTPUT, @STARTALLDATE OUTPUT, @ENDALLDATE OUTPUT;", Connection);

            cmd.Parameters.AddWithValue("@FINYEARIN", FinYear);
            cmd.Parameters.Add("@FINYEAROUT", SqlDbType.Int); cmd.Parameters["@FINYEAROUT"].Direction = ParameterDirection.Output;
            cmd.Parameters.Add("@STARTDATE", SqlDbType.DateTime); cmd.Parameters["@STARTDATE"].Direction = ParameterDirection.Output;
            cmd.Parameters.Add("@ENDDATE", SqlDbType.DateTime); cmd.Parameters["@ENDDATE"].Direction = ParameterDirection.Output;
            cmd.Parameters.Add("@STARTALLDATE", SqlDbType.DateTime); cmd.Parameters["@STARTALLDATE"].Direction = ParameterDirection.Output;
            cmd.Parameters.Add("@ENDALLDATE", SqlDbType.DateTime); cmd.Parameters["@ENDALLDATE"].Direction = ParameterDirection.Output;

            cmd.ExecuteNonQuery();

            // Each cast needs its output parameter filled; a SQL NULL comes back as DBNull, and
            // the cast then throws.
            FinYear = (int)cmd.Parameters["@FINYEAROUT"].Value;
            StartDate = (DateTime)cmd.Parameters["@STARTDATE"].Value;
            EndDate = (DateTime)cmd.Parameters["@ENDDATE"].Value;
            StartAllDate = (DateTime)cmd.Parameters["@STARTALLDATE"].Value;
            EndAllDate = (DateTime)cmd.Parameters["@ENDALLDATE"].Value;

            // The result keeps the day and month of StartAllDate, fifty years earlier. AddYears
            // moves a 29 February start to 28 February when the target year is not a leap year.
            PriorDate = StartAllDate.Value.AddYears(-50);
        }

        /// <summary>
        /// Reloads everything after login or a context change. ReadSettings must run first, because
        /// later steps read values it loads: CountryId, Major and Minor for the version checks,
        /// Operator, Location, TaxExpense, the fonts and the RFID numbers. BootStrap is passed on
        /// to GetFinYears, SetCommonProperties (which applies grid colors only when it is true) and
        /// Subscription.ReadActivation. Unlike the adapter fills, the ExecuteScalar calls below
        /// need Connection to be open already.
        /// </summary>
        public static void ResetAll(SqlConnection Connection, bool BootStrap = false)
        {
            ReadSettings(Connection);

            if (TaxSystem == null) TaxSystem = new TaxSystem();
            Settings.TaxSystem.GetTaxSystem(Connection);
            Settings.GoodsSetting = GoodsSetting.GetGoodsSetting(Connection);
            Settings.Country = Country.GetCountry(CountryId, Connection, null);
            Settings.State = State.GetStateFromLocation(Connection);
            Settings.SellingRates = SaleRates.GetSaleRates(Connection);
            Settings.PrintCopies = PrintCopies.GetPrintCopies(Connection);

            // These loaders receive the shared list objects created by the static constructor, not
            // new lists.
            FinancialYear.GetFinYears(Connection, Settings.FinYears, BootStrap);
            Document.GetDocuments(Connection, Documents);
            SubDocument.GetSubDocuments(Connection, SubDocuments);
            InventoryLocation.GetLocations(Connection, InventoryLocations);
            SavedGridColumn.GetSavedGridColumns(Connection, SavedGridColumns);
            PrintCode.GetPrintCodes(Connection, PrintCodes);

            // Each check compares the loaded Major and Minor. With Major 6 and Minor 69, (5, 106)
            // passes because 6 > 5, while (6, 73) fails because 69 < 73, so EPCLocation keeps its
            // current value.
            if (IsValidVersion(5, 7))
                EMAILBody.GetEmailBodies(Connection, EmailBodies);

            if (IsValidVersion(5, 21))
                GetBulkData(Connection);

            if (IsValidVersion(5, 24))
                GetDocBits(Connection);

            if (IsValidVersion(5, 106))
                GSTSlabs.GetGSTSlabs(Connection, Settings.TaxSlabs);

            if (IsValidVersion(6, 25))
                WMessageFormat.GetMessageFormats(Connection, MFormats);

            // Login, a location change and the RFID settings window all reload here once the
            // location is set; LOCTYPE exists from version 6.73.
            if (IsValidVersion(6, 73))
                ReadEPCLocation(Connection);

            WarehouseMethods.BuildWTransactions();
            GetTaxExpense(Connection);
            GeneralLists.ReadGeneralLists(Connection);

            ReadParked(Connection);

            #region "Other Stuff"

            IsDebug = File.Exists("Debug.Mode");
            // Called after ReadSettings, so the fonts, grid colors and row count copied into
            // CommonProperties are the freshly loaded ones.
            SetCommonProperties(BootStrap);
            SetRFID();

            if (!IsSubscription)
            {
                RegUser.ReadActivation();
            }
            else
            {
                Subscription.ReadActivation(BootStrap);
            }

            ShowImagesInSelection = ShowImages;
            Global.NotifyChange();
            #endregion
        }

        /// <summary>
        /// Copies the five RFID encoding settings into RFIDDecoder's static properties, as they
        /// stand at the time of the call.
        /// </summary>
        public static void SetRFID()
        {
            RFIDDecoder.Filter = Filter;
            RFIDDecoder.Partition = Partition;
            RFIDDecoder.BatchBits = BatchBits;
            RFIDDecoder.Indicator = Indicator;
            RFIDDecoder.CompanyPrefix = CompanyPrefix;
        }

        /// <summary>
        /// Takes EPCLocation from the current location's LOCTYPE; an unknown location leaves it as it is.
        /// </summary>
        public static void ReadEPCLocation(SqlConnection Connection)
        {
            SqlCommand Command = new SqlCommand("SELECT LOCTYPE FROM ONEX.LOCATION WHERE ID = @ID;", Connection);
            Command.Parameters.AddWithValue("@ID", Location);
            // ExecuteScalar gives null when no row matches and DBNull when LOCTYPE is NULL.
            // Neither is a string, so both leave EPCLocation unchanged.
            if (Command.ExecuteScalar() is string LocType)
                EPCLocation = LocType;
        }

        public static void ReadParked(SqlConnection Connection)
        {
            // Cleared before the query, so a failure cannot leave a value from an earlier
            // connection.
            IsParked = false;
            try
            {
                // Returns 'Y' only when both names exist as user tables (type 'U'); a view or
                // other object with either name gives 'N'.
                IsParked = (string)new SqlCommand("SELECT IIF(OBJECT_ID('ONEX.ITHEAD','U') IS NOT NULL AND OBJECT_ID('ONEX.ITDETAIL','U') IS NOT NULL, 'Y', 'N');", Connection).ExecuteScalar() == "Y" ? true : false;
            }
            catch (Exception)
            {
                IsParked = false;
            }
        }

        /// <summary>
        /// Compares the requested level with Major and Minor as loaded from settings, not with
        /// ProductMajor and ProductMinor. It passes when Major is greater, or when Major is equal
        /// and Minor is at least minor. For example, with Major 9 and Minor 5, (9, 5) and (6, 73)
        /// pass, while (9, 6) and (10, 0) fail.
        /// </summary>
        public static bool IsValidVersion(int major, int minor)
        {
            bool Pass = false;
            if (Major > major)
                Pass = true;
            if (Major == major && Minor >= minor)
                Pass = true;

            return Pass;
        }

        /// <summary>
        /// An extension method on int, so callers can write id.GetDocument(). It scans Documents in
        /// order and returns the first entry with that ID, or null when none matches.
        /// </summary>
        public static Document GetDocument(this int Id)
        {
            foreach (var item in Documents)
            {
                if (item.ID == Id)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// The same first-match linear search over SubDocuments, but called as an ordinary static
        /// method.
        /// </summary>
        public static SubDocument GetSubDocument(int Id)
        {
            foreach (var item in SubDocuments)
            {
                if (item.ID == Id)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Builds an empty table with the value columns ReadSettings reads from ONEX.SETTING, plus
        /// COUNTER; nothing in this class fills it. BOOLEANVALUE is a text column so it can hold
        /// the 'Y' and 'N' flags that ReadSettings tests.
        /// </summary>
        public static DataTable SettingTable()
        {
            DataTable dt = new DataTable();
            DataColumn dc;

            dc = new DataColumn("COUNTER", typeof(int));
            dt.Columns.Add(dc);

            dc = new DataColumn("PROPERTY", typeof(string));
            dt.Columns.Add(dc);

            dc = new DataColumn("TYPE", typeof(string));
            dt.Columns.Add(dc);

            dc = new DataColumn("CHARVALUE", typeof(string));
            dt.Columns.Add(dc);

            dc = new DataColumn("STRINGVALUE", typeof(string));
            dt.Columns.Add(dc);

            dc = new DataColumn("INTEGERVALUE", typeof(int));
            dt.Columns.Add(dc);

            dc = new DataColumn("DECIMALVALUE", typeof(decimal));
            dt.Columns.Add(dc);

            dc = new DataColumn("DATETIMEVALUE", typeof(DateTime));
            dt.Columns.Add(dc);

            dc = new DataColumn("BOOLEANVALUE", typeof(string));
            dt.Columns.Add(dc);

            return dt;
        }

        /// <summary>
        /// Reads ONEX.BULKDATA and copies TEXTDATA from the rows named SMS, DOC and AIKEY into
        /// SMSUrl, DOCCon and AIKey; other names are ignored. It runs after ReadSettings, so these
        /// rows override any setting row for the same properties. The casts need NAME and TEXTDATA
        /// to be non-null text.
        /// </summary>
        public static void GetBulkData(SqlConnection Connection)
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.BULKDATA;", Connection);
            DataSet ds = new DataSet();
            SqlDataAdapter adp = new SqlDataAdapter(cmd);
            adp.Fill(ds, "T");

            foreach (DataRow dr in ds.Tables["T"].Rows)
            {
                switch ((string)dr["NAME"])
                {
                    case "SMS":
                        SMSUrl = (string)dr["TEXTDATA"];
                        break;
                    case "DOC":
                        DOCCon = (string)dr["TEXTDATA"];
                        break;
                    case "AIKEY":
                        AIKey = (string)dr["TEXTDATA"];
                        break;
                }
            }
        }

        public static void GetDocBits(SqlConnection Connection)
        {
            SqlCommand cmd = new SqlCommand("SELECT DOCBITS FROM ONEX.OPERATOR WHERE ID = @ID;", Connection);
            cmd.Parameters.AddWithValue("@ID", Settings.Operator);
            object o = cmd.ExecuteScalar();
            // ExecuteScalar returns null when the operator has no row, and DocSelBits then keeps
            // its previous value.
            if (o != null)
            {
                DocSelBits = (int)o;
            }
        }

        /// <summary>
        /// Does nothing unless the SysDate setting is on. It takes today's date without the time,
        /// falls back to StartDate when that date lies outside StartDate to EndDate, and prompts
        /// only when the result differs from Today. For example, a machine date one day after
        /// EndDate gives StartDate, so the dialog opens unless Today already equals StartDate.
        /// </summary>
        public static void GetToday(SqlConnection Connection)
        {
            if (SysDate)
            {
                // This local hides the SysDate property for the rest of the block; every SysDate
                // below refers to the local.
                DateTime? SysDate = DateExtension.GetJustDate(DateTime.Now);

                // Lifted comparisons against a null StartDate or EndDate are false, so a year
                // range that was never loaded skips the fallback.
                if (SysDate < Settings.StartDate || SysDate > Settings.EndDate)
                    SysDate = Settings.StartDate;

                // A null Today differs from any date, so it also opens the dialog.
                if (SysDate != Settings.Today)
                {
                    Configuration.Today Prompt = new Configuration.Today
                    {
                        SysDate = SysDate,
                        Connection = Connection
                    };
                    Prompt.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Stores what the scalar function ONEX.GETACCOUNT returns for the TaxExpense ID in
        /// TaxExpenseName. The cast needs the function to return text.
        /// </summary>
        public static void GetTaxExpense(SqlConnection Connection)
        {
            SqlCommand cmd = new SqlCommand("SELECT ONEX.GETACCOUNT(@ID)", Connection);
            cmd.Parameters.AddWithValue("@ID", Settings.TaxExpense);
            TaxExpenseName = (string)cmd.ExecuteScalar();
        }

        /// <summary>
        /// Copies fonts and grid row count on every call, but grid colors only on bootstrap. A
        /// later ResetAll without BootStrap therefore leaves the colors already applied. IsPOS is
        /// then set from whether CommonProperties.POSFile exists.
        /// </summary>
        public static void SetCommonProperties(bool BootStrap = false)
        {
            CommonProperties.FontFamily = Settings.FontFamily;
            CommonProperties.FontSize = Convert.ToDouble(Settings.FontSize);
            CommonProperties.DGridFontFamily = Settings.GridFontFamily;
            CommonProperties.DGridFontSize = Convert.ToDouble(Settings.GridFontSize);

            if (BootStrap)
            {
                try
                {
                    if (!Settings.IsDark)
                    {
                        // RowBackground is assigned before GridColor is parsed, so when GridColor
                        // is bad the new row color is already in place as the error is shown.
                        DGridColors.RowBackground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(Settings.GridRowBackground)));
                        DGridColors.CanvasBackground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(Settings.GridColor)));
                        if (!Settings.GridOddRows)
                            DGridColors.OddRowBackground = DGridColors.EvenRowBackground;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Invalid Color Settings");
                }
            }
            CommonProperties.DGridRows = Settings.GridRows;
            Settings.IsPOS = File.Exists(CommonProperties.POSFile);
        }
    }
}
