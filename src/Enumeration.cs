/*
 * Declares the shared enumerations used across the program, such as call modes, browse sources,
 * comparison operators and access categories. AccessToken is a [Flags] set of permission bits that
 * combine with bitwise OR, so New | Edit is 3.
 */
using System;

namespace Dorleno
{
    public enum CallMode { None, New, Edit, Delete }

    public enum BrowseSource { SQL, Table, List }

    public enum ComparisonSymbols { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Contains, NotContains }

    public enum DGridBrushType { Solid, Radial }

    public enum Channels { Default, WH }

    public enum BillsType { All, Due, NotDue }

    public enum AccountListOptions { Accounts, Groups, AccountAndGroups }

    public enum CardBaseType { CollectPoints, AllowDiscount, UsePriceCategory }

    public enum CommAPI { None, MILIndia }

    public enum ControlPart { Left, Top, Right, Bottom, Body, None }

    public enum AccessEntity { Account, Goods, Groups, Document, DocumentCRUD, General, Administrator }

    public enum BatchName { Manual, MRP, Sale, Automatic}

    /// <summary>
    /// Each member is a separate bit, and a permission set is tested with a bitwise AND. For
    /// example, Delete is 1 &lt;&lt; 2 = 4, and SalesTeam is 1 &lt;&lt; 30, the highest bit below
    /// the int sign bit; the shifts 3, 25 and 26 are not assigned.
    /// </summary>
    [Flags]
    public enum AccessToken
    {
        None = 0,
        New = 1,
        Edit = 1 << 1,
        Delete = 1 << 2,
        Rate = 1 << 4,
        Tax = 1 << 5,
        Discount = 1 << 6,
        Date = 1 << 7,
        SupplyType = 1 << 8,
        Margin = 1 << 9,
        Unlock = 1 << 10,
        NoStock = 1 << 11,
        PriceUpdate = 1 << 12,
        DesignDocument = 1 << 13,
        ChangeLocation = 1 << 14,
        FullMode = 1 << 15,
        SaveStock = 1 << 16,
        Reports = 1 << 17,
        FinancialStatements = 1 << 18,
		ColumnSelection = 1 << 19,
		FinYear= 1 << 20,
		GeneralCRUD= 1 << 21,
		SendMessage= 1 << 22,
		MessageLog = 1 << 23,
        ViewRates = 1 << 24,
        Administrator = 1 << 27,
        RestrictedReports = 1 << 28,
        Warehouse = 1 << 29,
        SalesTeam = 1 << 30

    }
}
