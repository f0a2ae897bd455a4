/*
 * Lets the user pick one serial-numbered unit of a goods from ONEX.ITEM, either by browsing a grid
 * or by scanning a barcode, and returns the choice in RetParams. The grid shows only active units
 * of RetParams.Goods, and a three-state In Stock checkbox narrows it further. While scan mode is
 * on, ProcessKey sends keystrokes into the ItemCode buffer. The first key starts BarcodeTimer, and
 * on its tick the buffered code is looked up and the grid moves to the matching row. Select copies
 * ID, NAME and CODE from the current row into RetParams, clears Cancelled and closes the window.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Documents;
using Dorleno.OtherReports;
using Dorleno.Printing;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Dorleno.Common;

namespace Dorleno.Goods;

public partial class ItemSelection : Window
{
    /// <summary>
    /// Must be set before the window loads. It supplies Goods, GoodsName, InOut, Location and an
    /// optional preselected ID, and receives the ID, Name, Code and Cancelled values of the
    /// selection.
    /// </summary>
    public ReturnValue RetParams { get; set; }
    /// <summary>
    /// Started on the first key of a scan and stopped on its first tick, so each scan produces one
    /// lookup.
    /// </summary>
    public DispatcherTimer BarcodeTimer;
    /// <summary>
    /// True from the first buffered key until the timer ticks. During that time IsBarCode returns
    /// true and Enter and Escape are swallowed.
    /// </summary>
    public bool BarcodeStarted = false;

    /// <summary>
    /// Setting this property also runs BarcodeReading, so the reader control and the grid's search
    /// mode always follow the flag.
    /// </summary>
    public bool IsBarcodeEnabled
    {
        get { return isBarcodeEnabled; }
        set
        {
            isBarcodeEnabled = value;
            BarcodeReading();
        }
    }

    public string ItemCode = "";
    bool isBarcodeEnabled;
    private bool Started = false;

    /// <summary>
    /// Turns the grid's dynamic search off while scanning so that typed characters only fill the
    /// barcode buffer. When scanning is turned off, it re-enables either prefix search or contained
    /// search, depending on Settings.DynFilter.
    /// </summary>
    public void BarcodeReading()
    {
        BarcodeReader.ScanEnabled = isBarcodeEnabled;
        BarcodeReader.AllScanEnabled = true;
        if (isBarcodeEnabled)
        {
            ItemGrid.AllowDynamicSearch = false;
            ItemGrid.AllowDynamicSearchContained = false;
        }
        else
        {
            if (!Settings.DynFilter)
                ItemGrid.AllowDynamicSearch = true;
            else
                ItemGrid.AllowDynamicSearchContained = true;
        }
    }

    public ItemSelection()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Goods.Text = RetParams.GoodsName;
        // An InOut value of "O" starts the window with only in-stock units at RetParams.Location
        // shown.
        InStock.IsChecked = RetParams.InOut == "O" ? true : false;

        try
        {
            StartGrid();
            string Where = "ACTIVE = 'Y' AND GOODS  = " + RetParams.Goods.ToString();
            ItemGrid.AddWhere("GD", Where);
            ItemGrid.Reset();
            // A positive ID from the caller reopens the grid on the previously chosen unit.
            if (RetParams.ID > 0)
            {
                ItemGrid.RepositionNew(RetParams.ID.ToString());
            }
        }
        catch (Exception Ex)
        {
            WinExtension.Invalidate(this);
            ExceptionMessage.ShowError(Ex, Title);
        }
        BarcodeSetup();

        // Started is set here so that InStock_Clicked cannot change the filter before the grid
        // exists. IsInStock is then called directly to apply the checkbox's initial state.
        Started = true;
        IsInStock();
        PushFocus();
    }

    public void BarcodeSetup()
    {
        BarcodeTimer = new DispatcherTimer();
        // Settings.BarReadDelay is in milliseconds and is counted from the first key of a scan,
        // not from the last. With a delay of 200, a code that arrives within 200 ms is read whole,
        // and keys arriving later begin a new scan.
        BarcodeTimer.Interval = new TimeSpan(0, 0, 0, 0, Settings.BarReadDelay);
        BarcodeTimer.Tick += Timer_Tick;

        IsBarcodeEnabled = false;
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
        // The buffer is cleared before the lookup, so a code that is not found is simply dropped.
        BarcodeTimer.Stop();
        BarcodeStarted = false;

        string Code = ItemCode.Trim();
        ItemCode = "";
        if (!string.IsNullOrEmpty(Code))
        {
            BarcodeRead(Code);
        }
    }

    public void StartGrid()
    {
        DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ItemGrid);
        Column.DataType = DGridDataType.String;
        Column.Header = "Name";
        Column.Footer = "";
        Column.FieldName = "NAME";
        // Settings.UnitSort "N" sorts by name and "C" by serial number. Any other value marks
        // neither column as the sort column.
        if (Settings.UnitSort == "N")
        {
            Column.IsSortColumn = true;
        }
        Column.FillGrid = true;
        ItemGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, ItemGrid);
        Column.DataType = DGridDataType.String;
        Column.Header = "Serial Number";
        Column.Footer = "";
        Column.FieldName = "CODE";
        if (Settings.UnitSort == "C")
        {
            Column.IsSortColumn = true;
        }
        ItemGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.CheckBox, ItemGrid);
        Column.DataType = DGridDataType.String;
        Column.Header = "S";
        Column.Footer = "";
        Column.ToolTip = "In Stock";
        Column.FieldName = "INSTOCK";
        // A row counts as in stock only at the caller's location. For example, a unit with STOCK =
        // 1 at location 5 shows 'N' when RetParams.Location is 3.
        Column.Function = "IIF(LOCATION = " + RetParams.Location.ToString() + " AND STOCK = 1,'Y','N') AS INSTOCK";
        Column.GetBool = (string Value) =>
        {
            return Value == "Y" ? true : false;
        };
        Column.HorizontalContentAlignment = HorizontalAlignment.Center;
        ItemGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, ItemGrid);
        Column.DataType = DGridDataType.DateTime;
        Column.Header = "Expiry";
        Column.ToolTip = "Date of Expiry";
        Column.Footer = "";
        Column.FieldName = "EXPDATE";
        // Month-year formats apply to both date columns. Any other setting falls back to the
        // country's full date format.
        switch (Settings.Global.DateFormat)
        {
            case DateFormat.MonthYear:
                Column.FormatString = "MM-yyyy";
                break;
            case DateFormat.YearMonth:
                Column.FormatString = "yyyy-MM";
                break;
            default:
                Column.FormatString = Settings.Country.DateFormat;
                break;
        }
        ItemGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, ItemGrid);
        Column.DataType = DGridDataType.DateTime;
        Column.Header = "M. Date";
        Column.ToolTip = "Date of Manufacture";
        Column.Footer = "";
        Column.FieldName = "MANDATE";
        switch (Settings.Global.DateFormat)
        {
            case DateFormat.MonthYear:
                Column.FormatString = "MM-yyyy";
                break;
            case DateFormat.YearMonth:
                Column.FormatString = "yyyy-MM";
                break;
            default:
                Column.FormatString = Settings.Country.DateFormat;
                break;
        }
        ItemGrid.Columns.Add(Column);


        Column = new DGridColumn(DGridColumnType.TextBox, ItemGrid);
        Column.DataType = DGridDataType.String;
        Column.Header = "Location";
        Column.ToolTip = "Available at";
        Column.Footer = "";
        Column.FieldName = "LOC";
        // The location name is shown only for units in stock. All other rows get an empty string.
        Column.Function = "IIF(STOCK = 1, ONEX.GETLOCATION(LOCATION), '') AS LOC";
        ItemGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, ItemGrid);
        Column.DataType = DGridDataType.String;
        Column.Header = "I";
        Column.Footer = "";
        // This column is hidden but holds the picture address that Show_Image reads.
        Column.FieldName = "PICTURE";
        Column.Hidden = true;
        ItemGrid.Columns.Add(Column);


        Column = new DGridColumn(DGridColumnType.TextBox, ItemGrid);
        Column.DataType = DGridDataType.Integer;
        Column.Header = "ID";
        Column.Footer = "";
        Column.FieldName = "ID";
        Column.IsPrimaryKey = true;
        Column.Hidden = true;
        Column.HorizontalContentAlignment = HorizontalAlignment.Right;
        ItemGrid.Columns.Add(Column);

        // ProcessKey is attached before Start so that the grid routes Enter, Escape, F11 and
        // scanner keys through this window from the start.
        ItemGrid.ProcessKey = ProcessKey;
        ItemGrid.BrowseData = new SQLBrowse(ItemGrid, ConnectionString.Database, "ONEX.ITEM", null, null);
        ItemGrid.Start();
    }

    private void InStock_Clicked(object sender, RoutedEventArgs e)
    {
        if (Started)
        {
            IsInStock();
        }
    }

    private void IsInStock()
    {
        // The checkbox has three states. Unchecked shows units with STOCK = 0 at any location,
        // checked shows stock at RetParams.Location, and indeterminate (null) removes the
        // "INSTOCK" filter. Each change reloads the grid.
        if (InStock.IsChecked.HasValue)
        {
            string Where = "";
            if (InStock.IsChecked == false)
            {
                Where = "STOCK = 0";
            }
            else
            {
                Where = "LOCATION = " + RetParams.Location.ToString() + " AND STOCK = 1";
            }
            ItemGrid.AddWhere("INSTOCK", Where);
        }
        else
        {
            ItemGrid.RemoveWhere("INSTOCK", true);
        }

        ItemGrid.Reset();
    }

    public bool ProcessKey(DGrid Grid, Key Key)
    {
        bool Handled = false;
        switch (Key)
        {
            // When a code is being collected, Enter and Escape neither select nor cancel, and they
            // are still reported as handled.
            case Key.Enter:
                if (!IsBarCode())
                {
                    Select();
                }
                Handled = true;
                break;
            case Key.Escape:
                if (!IsBarCode())
                {
                    Cancel();
                }
                Handled = true;
                break;
            // F11 toggles scan mode, which goes through IsBarcodeEnabled's setter.
            case Key.F11:
                ToggleBarcodeScan();
                Handled = true;
                break;
        }

        // Only keys not already handled above reach the barcode buffer.
        if (IsBarcodeEnabled && !Handled) //capture bar code begin
        {
            Handled = HandleKey(Key);
        }

        return Handled;
    }

    public bool IsBarCode()
    {
        if (IsBarcodeEnabled && BarcodeStarted)
        {
            return true;
        }
        return false;
    }

    public bool HandleKey(Key key)
    {
        bool Handled = false;
        // GetKeyChar turns the key into the text that is appended. The buffer is echoed in
        // BarcodeReader, and the method returns false, so ProcessKey reports these keys as
        // unhandled.
        string KeyChar = DGrid.GetKeyChar(key);

        if (!BarcodeStarted)
        {
            BarcodeTimer.Start();
            BarcodeStarted = true;
        }

        ItemCode += KeyChar;
        BarcodeReader.Text = ItemCode;

        return Handled;
    }

    public void ToggleBarcodeScan()
    {
        IsBarcodeEnabled = !IsBarcodeEnabled;
    }

    private void BarcodeRead(string Code)
    {
        // A positive ID means the code matched an item, and the grid moves to it. Otherwise
        // nothing changes.
        int ID = Utility.GetIdFromCode("ITEM", Code);
        if (ID > 0)
        {
            ItemGrid.RepositionNew(ID.ToString());
            PushFocus();
        }
    }

    private void Select()
    {
        if (WinExtension.IsValid(this) && ItemGrid.HasRows())
        {
            try
            {
                // ID, NAME and CODE must all be present. If any one is missing, the code throws
                // DataReadError, the window stays open and Cancelled is not changed.
                FieldValue PK = ItemGrid.GetCurrentFieldValue("ID");
                if (PK.Present)
                {
                    RetParams.ID = (int)PK.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                PK = ItemGrid.GetCurrentFieldValue("NAME");
                if (PK.Present)
                {
                    RetParams.Name = (string)PK.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                PK = ItemGrid.GetCurrentFieldValue("CODE");
                if (PK.Present)
                {
                    RetParams.Code = (string)PK.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                // Cancelled is cleared only on this path, and it is the value the caller tests.
                RetParams.Cancelled = false;
                Close();
            }
            catch (Exception Ex)
            {
                // A read failure marks the window through WinExtension.Invalidate, which is the
                // state the IsValid test at the top of this method reads.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
        }
    }

    private void Cancel()
    {
        Close();
    }

    public void PushFocus()
    {
        ItemGrid.Focus();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Cancel();
    }

    private void Select_Click(object sender, RoutedEventArgs e)
    {
        Select();
        PushFocus();
    }

    private void New_Item_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            IOParams Params = new IOParams();
            Params.Goods = RetParams.Goods;
            Params.Name = RetParams.GoodsName;
            Params.Type = RetParams.Type;

            ItemList ItemWin = new ItemList();
            ItemWin.Params = Params;
            ItemWin.Owner = this;
            ItemWin.ShowDialog();
            // A positive LastID from ItemList moves the grid to that unit. Otherwise the grid is
            // refreshed in place so that any edits made there show up.
            if (ItemWin.LastID > 0)
            {
                ItemGrid.RepositionNew(ItemWin.LastID.ToString());
            }
            else
            {
                ItemGrid.RepositionRefresh();
            }
        }
        catch (Exception Ex)
        {
            ExceptionMessage.ShowError(Ex, Title);
        }
        PushFocus();
    }

    private void Properties_Click(object sender, RoutedEventArgs e)
    {
        if (ItemGrid.HasRows())
        {
            try
            {
                int ID = 0;
                string Code = "";
                FieldValue PK = ItemGrid.GetCurrentFieldValue("ID");
                if (PK.Present)
                {
                    ID = (int)PK.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                PK = ItemGrid.GetCurrentFieldValue("CODE");
                if (PK.Present)
                {
                    Code = (string)PK.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                // The current row's serial code serves as both key text and display name, and the
                // unit's ID and RetParams.Goods identify the record whose properties are read.
                PropertyParams Params = new PropertyParams(Code, "U", ID, RetParams.Goods, 0);
                Params.Name = Code;
                Params.ReadProperties();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }
        PushFocus();
    }

    private void Show_Image(object sender, RoutedEventArgs e)
    {
        if (ItemGrid.HasRows())
        {
            try
            {
                string Name = "";
                string Url = "";
                FieldValue PK = ItemGrid.GetCurrentFieldValue("NAME");
                if (PK.Present)
                {
                    Name = (string)PK.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                // The name and picture address of the current row are passed to a WebImage dialog.
                PK = ItemGrid.GetCurrentFieldValue("PICTURE");
                if (PK.Present)
                {
                    Url = (string)PK.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                WebImage web = new WebImage();
                web.EName = Name;
                web.Url = Url;
                web.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }
        PushFocus();
    }

    private void Trans_Click(object sender, RoutedEventArgs e)
    {
        if (WinExtension.IsValid(this) && ItemGrid.HasRows())
        {
            FieldValue PK = ItemGrid.GetCurrentFieldValue("ID");
            // Unlike the other handlers, a missing ID here silently does nothing instead of
            // raising DataReadError.
            if (PK.Present)
            {
                try
                {
                    SNOTransactions Win = new SNOTransactions();
                    Win.SNOId = (int)PK.Value;
                    Win.Owner = this;
                    Win.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Serial Number");
                }
            }
        }
        PushFocus();
    }
}
