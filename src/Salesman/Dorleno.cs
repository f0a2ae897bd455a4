using System;
using System.Collections.Generic;
using System.Windows.Media;


namespace Dorleno.Salesman
{
    public enum AreaSalesman
    {
        Area,
        Salesman
    }
}


namespace Dorleno.Accounts
{
    public enum AddressType
    {
        BillTo,
        ShipTo
    }
}

namespace Dorleno
{
    public delegate void DrawGraph(DrawingContext dc);
    public enum RoundedFormats
    {
        Normal,
        Rounded,
        Ceiling,
        Floor,
        Quantity
    }
    public enum DateFormat
    {
        Default,
        MonthYear,
        YearMonth
    }
    public enum DatePart
    {
        Year,
        Month,
        Day
    }


    /// <summary>
    /// The trailing comma is allowed by C#. Any new list type must also get a handler wherever
    /// these values are turned into lists.
    /// </summary>
    public enum ListTypes
    {
        PropertyTypes,
        EntityTypes,
        GSATypes,
        ChargeBaseTypes,
        AddDeductTypes,
        ValuationMethodTypes,
        UnitValuationMethodTypes,
        GoodsTypes,
        AllGoodsTypes,
        GoodsServiceTypes,
        MoveToTypes,
        RoundOffTypes,
        PeriodTypes,
        DateFormatType,
        UserType,
        
    }
    public enum EntityPropertyType
    {
        TextBox,
        ListBox,
        NumberBox,
        DateBox,
        CheckBox,
    }
    public enum StockListOptions
    {
        Items,
        Categories,
        ItemAndCategories
    }
    public enum EntitySelectionBoxType
    {
        Country,
        CountryType,
        State,
        StateType,
        Property,
        Taxation,
        Relation,
        MainTax,
        HSN,
        Unit,
        UQC,
        PCT,
        AccountSet,
        Account,
        Charge,
        AccountGroup,
        Goods,
        GoodsGroup,
        Manufacturer,
        PriceCategory,
        Item,
        Route,
        Salesman,
        PaymentTerm,
        ShipMethod,
        Transporter,
        Narration,
        Series,
        People,
        NameTable,
        Role,
        PrintForm,
        SupplyType,
        Consultant,
        Movement,
        Rule,
        TaxAdjustment,
        PointsCard,
        DocumentName,
        JWPBNList,
        EWAYIOVCList,
        InvoiceType,
        WorkOrder,
        Operator,
        Production,
        Batch,
        Machine,
        Foreman,
        PricingPolicy,
        Budgets,
        Brand,
        SaleType,
        Transaction,
        Till,
        BOM,
        SMSalesman,
        SMRegion,
        SMCity,
        SMRoute,
        SMPartner,
        Location
    }
    public enum NameTable
    {
        DocName,
        EWAYCancelReason,
        EWAYType,
        VehicleType
    }
    public enum EWAYIOVCTypes
    {
        EWAYType,
        VehicleType,
        CancelReason
    }


    public enum SpecialAccountType
    {
        Cash,
        Purchase,
        DiscountReceived,
        Sale,
        DiscountAllowed,
        Stock,
        RoundOff,
        PandLAccount,
        Other
    }
    public enum GoodsDocumentReport
    {
        Category,
        Manufacturer,
        Tax,
        Party,
        Salesman,
        PointsCard,
        CustomerCash,
        SupplyType,
        State,
        Link,
        /// <summary>
        /// None is the last member rather than the first, so the default value 0 is Category, not
        /// None.
        /// </summary>
        None,
    }
    /// <summary>
    /// These are process-wide static fields, so every window in the session reads and writes the
    /// same values. Each one starts at 0 until it is set.
    /// </summary>
    public static class SessionData
    {
        public static int AccountGroup;
        public static int Account;
        public static int Charge;
        public static int Salesman;
        public static int PaymentTerm;
        public static int ShipMethod;
        public static int Transporter;
        public static int State;
        public static int GoodsGroup;
        public static int GoodsCompany;
        public static int Goods;
        public static int Unit;
        public static int UQC;
        public static int HSN;
        public static int PCT;
        public static int MainTax;
    }
    public enum IconType
    {
        /// <summary>
        /// None is the first member, so a default IconType draws no icon.
        /// </summary>
        None,
        Dorleno,
        Lock,
        ZoomIn,
        ZoomOut,
        Mail,
        Save,
        Color,
        Print,
        User,
        Net,
        Settings,
        Goods,
        Service,
        Options,
        Export,
        Copy,
        Reset,
        Server,
        Message,
        Notification,
        New,
        Cut,
        Delete,
        Cloud,
        Edit,
        Wrench,
        Search,
        Wait,
        Right,
        Left,
        Refresh,
        GoTop,
        GoBottom,
        SelectColumn,
        Connection,
        BreakUp,
        Next,
        Previous,
        Soundex,
        Focus,
        SelectAll,
        SelectNone,
        Pass,
        Fail,
        AllocationStatus,
        Security,
        Activation,
        Update,
        Keyboard,
        Restore,
        Key,
        Image,
        PieChart,
        BarChart,
        Backup,
        Help,
        Information,
        Exclamation,
        Character,
        Stop,
        Pin,
        UnPin,
        Account,
        General,
        RoundLock,
        Close,
        Day,
        Month,
        Year,
        Add,
        Remove,
        List,
        Filter,
        PriceUpdate,
        Caution,
        SendMessage,
        Rate,
        Bulk,
        Table,
        Show,
        Hide,
        Slide,
        Collapse,
        Remark,
        Bill,
        Attributes,
        Document,
        PriceList,
        LandedCost,
        Exclusive,
        Purchase,
        Sales,
        Locations,
        Margin,
        Receipt,
        Payment,
        Journal,
        SingleUser,
        MultiUser,
        Reconcile,
        Alignment,
        Size,
        Schemes,
        Expand,
        Contract,
        NewYear,
        FinYear,
        DirectConnect,
        Copies,
        Bin,
        File,
        Session,
        DynamicFilter,
        Taxation,
        Charge,
        Tick,
        TickBox,
        GridPrint,
        EMail,
        Yes,
        No,
        Paste,
        Notes,
        DocSel,
        Upload,
        Download,
        Select,
        LeftArrow,
        RightArrow,
        Error,
        Question,
        DoubleBar,
        ContraEntry,
        Totals,
        Down,
        Up,
        AddRow,
        DeleteRow,
        NumPad,
        Clock,
        StockTransfer,
        Damaged,
        Batches,
        Warehouse,
        TreePlus,
        TreeMinus,
        Symbol,
        AI,
        FIFO,
        Lead,
        Coupon,
        Calculator,
        Counter,
        Hierarchy,
        Discount,
        Status,
        Processed,
        Check,
        Plus,
        Minus,
        Barcode,
        PlainDocument,
        SalesTeam
    }

    public enum SettingsIconType
    {
        Organization,
        ChangeGroup,
        PropertySystem,
        FontsizeColors,
        CountryState,
        AccessControl,
        Taxation,
        HSN,
        Locations,
        UQC,
        Unit,
        PCT,
        PriceCategory,
        AccountSet,
        GoodsDefaults,
        Attributes,
        Schemes,
        CategorySchemes,
        Subdocument,
        BarCode,
        General,
        Narration,
        Series,
        TaxationDefaults,
        EWAY,
        DocNames,
        Payments,
        PointsCard,
        Movement,
        NoteReason,
        FinYear,
        NewYear,
        DeleteYear,
        Today,
        Transporter,
        ShippingMethod,
        Charge,
        Salesman,
        Route,
        Image,
        Print,
        Designer,
        DeleteTrans,
        InvoiceType,
        Units,
        Despatch,
        Email,
        PayModes,
        Import,
        Export,
        AccountImport,
        StockImport,
        TransImport,
        Net,
        Parking,
        Activation,
        BatchImport,
        Document,
        Local,
        Production,
        AutoGen,
        JournalImport,
        TaxSlab,
        Budgets,
        NumPad,
        GST,
        Warehouse,
        Rupee,
        RFID
    }
    public enum ReportDuration
    {
        Session,
        Today,
        Week,
        Month,
        Quarter,
        Year
    }
    public enum ImageType
    {
        BMP,
        PNG,
        JPG
    }
    public enum ImageEntity
    {
        Goods,
        SerialNumber,
        User,
        People,
        Card,
        Marketing
    }

    /// <summary>
    /// Other is the last member and works as the catch-all row type.
    /// </summary>
    public enum ReportRowType
    {
        /// <summary>
        /// Related rows are grouped on single lines. Because the order here sets the numeric
        /// values, a new row type should be added at the end if the numbers are stored anywhere.
        /// </summary>
        Account, Group, IncomeTotal, ExpenseTotal, AssetTotal, LiabilityTotal, DifferenceInInventories, ProfitForThePeriod,
        OpeningBalance, Appropriations, ProfitCarriedToBalanceSheet, OpeningStock, ClosingStock, Other
    }

    public enum ReportSide
    {
        Asset, Liability, Income, Expenditure
    }
    public enum PermisionReturnType
    {
        Boolean,
        Visibility
    }
    public enum DrawRows
    {
        FromTop,
        FromBottom,
    }
    /// <summary>
    /// The numbers are explicit, so any value stored or compared as an integer keeps its meaning
    /// even if members are reordered. Trial is the only negative value, which puts it below every
    /// paid edition in a numeric comparison.
    /// </summary>
    public enum UserModes
    {
        /// <summary>
        /// With Trial at -1, the default value of 0 is BasicSingle, not Trial. An unset UserModes
        /// field therefore reads as BasicSingle.
        /// </summary>
        Trial = -1,
        BasicSingle = 0,
        BasicMulti = 1,
        StandardSingle = 2,
        StandardMulti = 3,
        PremiumCA = 4,
        Premium = 5
    }
    /// <summary>
    /// AccountOBRowDeleted and GoodsOSRowDeleted share their names with SqlErrorState members.
    /// Converting between the two enums therefore has to go by name, because the underlying numbers
    /// differ.
    /// </summary>
    public enum ErrorReturnResult
    {
        Okay, Cancel, Yes, No, Force, Error, NoError, AccountOBRowDeleted, GoodsOSRowDeleted
    }
    /// <summary>
    /// These values start at 51 and each one names a specific database failure. If they are matched
    /// against a state number raised on the server side, both ends must keep the same numbers.
    /// </summary>
    public enum SqlErrorState
    {
        /// <summary>
        /// The enum has no member for 0, so an error with an unmatched state casts to an unnamed
        /// value instead of falling back to General.
        /// </summary>
        General = 51, MultipleSession = 52, GroupWithAccounts = 53, AccountOBRowDeleted = 54, PropertyDeleted = 55,
        GroupWithGoods = 56, CompanyWithGoods = 57, HSNWithGoodsAndGroups = 58, UQCUnit = 59, GoodsOSRowDeleted = 60
    }
    public enum GstType
    {
        GST, Cess, StateCess, NonAdvolCess, StateNonAdvolCess
    }


    public enum Geometries
    {
        Ellipse, Rectangle
    }
    public enum FinanceRowType
    {
        Charge, GST, Party, RoundOff, Inventory, BankCash, Other
    }
    /// <summary>
    /// The numbering starts at 1, so the default value 0 is not a valid supply type. An unset field
    /// can be told apart from a real one this way.
    /// </summary>
    public enum SupplyTypeID
    {
        INTERSTATE = 1, INTRASTATE=2, SEZ=3, EXPORT=4
    }
    /// <summary>
    /// The numbers are fixed, so a stored value keeps its meaning. Adding a member in the middle of
    /// the list would not shift the numbers of the others.
    /// </summary>
    public enum JWPBNTypes { JobWork=0, WorkOrder=1, Project=2, BOM=3, NoteReason=4 }
    public enum DocumentClass
    {
        Regular, Draft, Template, Deleted, Pending
    }
    public enum HelpTokenType
    {
        H1, H2, Linebreak, Highlight, Bold, Italic, Normal, HyperLink
    };
    public enum DocumentEditMode
    {
        New, Edit, Derive, View
    };
    public enum Period
    {
        Daily, Weekly, Monthly, Quarterly, Hourly
    };

    public enum GraphType
    {
        Daily, Weekly, Monthly, Quarterly, Hourly, Top, Breakup, Count
    };
    public enum PieChartType
    {
        Path, Visual
    };
    public enum DocumentObjectType
    {
        FinBox, GenBox, InvBox
    }
#if COPY_ELSEWHERE // built from DataMap.cs
    public delegate int GetCharge();
#endif
    public enum IconState
    {
        /// <summary>
        /// The states rise in order from None through Partial and Full to Excess. A numeric
        /// comparison such as being at least Full depends on this order being kept.
        /// </summary>
        None, Partial, Full, Excess
    }

    public enum PrintOutput
    {
        PDF, Printer, Preview
    }

    public enum MoveTo
    {
        None,
        Name,
        Quantity,
        Rate,
        Amount,
        Down
    }

    /// <summary>
    /// Values run from 101 to 105, so none of them clashes with a small integer. The default value
    /// 0 is not a named member.
    /// </summary>
    public enum WHTTypes
    {
        Receipt = 101,
        PutAway = 102,
        Picking = 103,
        Inwards = 104,
        Outwards = 105,
    }
    public enum LeadMode
    {
        Lite, Regular
    }
    public enum DealerType
    {
        Others,
        SEZ,
        SEZ_Developer,
        Deemed_Export,
        Government,
        ECom,
        RCM
    }

    /// <summary>
    /// Values are single bits, so several document kinds can be OR-ed into one mask and tested with
    /// HasFlag or a bitwise AND. A new kind must take the next unused power of two, or it will
    /// overlap an existing one.
    /// </summary>
    [Flags]
    public enum DocumentType
    {
        Receipt = 0x1,
        Payment = 0x2,
        Journal = 0x4,
        SuppliesInwards = 0x8,
        DebitNoteInwards = 0x10,
        CreditNoteInwards = 0x20,
        SuppliesOutwards = 0x40,
        DebitNoteOutwards = 0x80,
        CreditNoteOutwards = 0x100,
        InventoryInwards = 0x200,
        InventoryOutwards = 0x400,
        InventoryJournal = 0x800,
        GoodsReceivedNote = 0x1000,
        DeliveryNote = 0x2000,
        PurchaseOrder = 0x4000,
        SalesOrder = 0x8000,
        /// <summary>
        /// Estimate is the highest document kind bit so far. Everything from here up to DenyRegular
        /// is unused, which leaves room for new kinds.
        /// </summary>
        Estimate = 0x10000,
        
        /// <summary>
        /// These two high bits sit far above the document kinds and act as modifiers on a mask
        /// rather than kinds of their own. A document kind added later must stay below them, or a
        /// mask could not tell the two apart.
        /// </summary>
        DenyRegular = 0x08000000,
        DocumentsOnly = 0x10000000
    }


    public enum DocumentWindowTypes
    {
        MainWindow, FinBoxView, GenBoxView
    }

    public enum SchemeType
    {
        RateDiscount,
        QuantityDiscount
    }

    public enum PrintPagePart
    {
        Header, Body, Footer
    };

    public enum PrintControlType
    {
        Text, Field, Line, Rectangle, Image, Watermark
    }

    public enum PrintDocumentTokenType
    {
        Text, Field
    };
    public enum PrintFieldType
    {
        String, Integer, Decimal, Date, Image, PrintCode, Property
    };
    public enum PrintCodeType
    {
        /// <summary>
        /// Reset is pinned to 1 and the members after it follow on as 2 and 3. The value 0 is not a
        /// named print code.
        /// </summary>
        Reset = 1, Normal, Condensed
    };

    public delegate bool DGridSaveColumns(string GridName, string ColumnList);

    public delegate void GoLink(string topic);
    public enum HelpTopicType
    {
        None, Introduction, Accounts, Goods, Barcode, Workorder, Projects
    }

    public delegate void WaitAction();
}
