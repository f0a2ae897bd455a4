/*
 * Shows a modal picker that lists one kind of record in a grid fed by an SQL browse source, lets
 * the user narrow the list by name or code, and copies the chosen row's fields into RetParams.
 * RetParams.EntitySelectionBoxType decides the table or function queried, the columns built, the
 * filters applied and the checks made on selection. The caller must fill RetParams before the
 * window loads; Window_Loaded builds the grid through StartGrid, adds WHERE clauses, moves to any
 * preselected ID and only then sets Started, which switches on the text, checkbox and paint
 * handlers. Enter or the Select button runs Select, which reads the current row, refuses rows that
 * fail the type, active, expiry or stock checks, and closes with RetParams.Cancelled set to false;
 * Escape or Cancel closes without setting it. For goods and batches a stock panel shows the
 * highlighted row's current balance, fetched by a scalar database query after each grid paint.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class GeneralSelection : Window
    {
        #region Variable Declarations

        /// <summary>
        /// Carries data both ways: the caller sets the selection type, filters and context before
        /// the window loads, and Select writes the chosen row's fields back. Window_Loaded reads it
        /// at once, so it must not be null by then.
        /// </summary>
        public ReturnValue RetParams;

        string Key = "";
        /// <summary>
        /// The grid WHERE key shared by the name and code search boxes. Because both boxes register
        /// under this one key, a name filter replaces a code filter and the other way round, so
        /// they never stack.
        /// </summary>
        string FilterKey = "NACO";

        /// <summary>
        /// Stays false until Window_Loaded has finished its setup. The text, checkbox and
        /// after-paint handlers do nothing while it is false, so setup steps that change those
        /// controls don't trigger queries early. Name_Changed and Code_Changed also clear it for a
        /// moment to blank the other box without re-entering.
        /// </summary>
        bool Started = false;
        /// <summary>
        /// Set by StartGrid when the entity's sort setting is "C". It makes the code box, not the
        /// name box, take focus and receive any preset filter text.
        /// </summary>
        bool IsCode = false;

        #endregion
        public GeneralSelection()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);

            // In point-of-sale mode the window's font size comes from the setting, and child
            // controls inherit it unless they set their own.
            if (Settings.IsPOS)
            {
                this.FontSize = (double)Settings.POSFontSize;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Budgets)
            {
                VBox.Height = 30.0;
                VBox.Width = 30.0;
            }

            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Goods)
            {
                StockPanel.Visibility = Visibility.Visible;
            }

            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Batch)
            {
                StockPanel.Visibility = Visibility.Visible;
                BatchPanel.Visibility = Visibility.Visible;
                // These box states must be in place before StartGrid runs, because StartGrid reads
                // Expired and Negative to decide which batch filters start active. Started is
                // still false here, so any Checked event raised now is ignored by Filter_Checked.
                Expired.IsChecked = RetParams.SubDocument.ExpiredBatch;
                Negative.IsChecked = RetParams.SubDocument.NoStockBatch;
            }
            try
            {
                // Adds the entity's display name to the title, so the same window reads correctly
                // for every selection type.
                this.Title += " " + Utility.GetEntityName(RetParams.EntitySelectionBoxType);

                if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Batch)
                {
                    GoodsName.Text = RetParams.GoodsName;
                    GoodsName.Visibility = Visibility.Visible;
                }

                // StartGrid must run first: it creates the browse source that SetPeopleFilter and
                // SetActiveFilter add their WHERE clauses to, and it sets IsCode, which the focus
                // and preset-filter steps below read.
                StartGrid();

                if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.People)
                {
                    if (RetParams.Account > 0)
                    {
                        GoodsName.Text = RetParams.AccountName;
                        GoodsName.Visibility = Visibility.Visible;
                        // Limits the people list to those linked to the caller's account. The
                        // goods-name label is reused to show which account that is.
                        SetPeopleFilter();
                    }
                }

                SetActiveFilter();

                if (RetParams.ID > 0)
                {
                    // Moves the grid to the caller's current record after all filters are in
                    // place. It only finds the ID if it is among the filtered rows.
                    GenGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                // Marks the window invalid so Select, which checks WinExtension.IsValid, refuses
                // to return a row from a grid that did not set up fully.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }
            // Set even when setup failed, so typing and filter changes still work. From here on,
            // paint and text events run their handlers.
            Started = true;
            PushFocus();
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Goods)
            {
                // The first balance is fetched directly because the after-paint handlers skipped
                // the paints that happened while Started was false.
                GetGoodsBalance();
            }
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Batch)
            {
                GetBatchBalance();
            }
            // Because Started is already true, assigning the text raises the matching Changed
            // handler, which applies the LIKE filter and clears the other box. SelectionStart = 1
            // puts the caret after the first character; for a one-character filter that is the end
            // of the text.
            if (!string.IsNullOrEmpty(RetParams.Filter))
            {
                if (IsCode)
                {
                    ECode.Text = RetParams.Filter; 
                    ECode.SelectionStart = 1;
                }
                else
                {
                    EName.Text = RetParams.Filter;
                    EName.SelectionStart = 1;
                }
            }
        }
        /// <summary>
        /// Puts focus on whichever search box matches the sort column, as chosen by IsCode in
        /// StartGrid.
        /// </summary>
        private void PushFocus()
        {
            if (IsCode)
            {
                ECode.Focus();
            }
            else
            {
                EName.Focus();
            }
        }
        /// <summary>
        /// Maps the selection type to the name added after the "ONEX." prefix to make the browse
        /// source in StartGrid. Batch is not listed because batches use the table-function branch
        /// there; any unlisted type gets an empty string.
        /// </summary>
        private string GetTable()
        {
            string TableName = "";

            switch (RetParams.EntitySelectionBoxType)
            {
                case EntitySelectionBoxType.Account:
                    TableName = "ACCOUNT";
                    break;

                case EntitySelectionBoxType.State:
                    TableName = "STATE";
                    break;

                case EntitySelectionBoxType.Salesman:
                    TableName = "SALESMAN";
                    break;

                case EntitySelectionBoxType.Route:
                    TableName = "ROUTE";
                    break;

                case EntitySelectionBoxType.Goods:
                    TableName = "GOODS";
                    break;

                case EntitySelectionBoxType.PointsCard:
                    TableName = "CARDHOLDER";
                    break;

                case EntitySelectionBoxType.People:
                    TableName = "PEOPLE";
                    break;

                case EntitySelectionBoxType.Consultant:
                    TableName = "CONSULTANT";
                    break;

                case EntitySelectionBoxType.Budgets:
                    TableName = "BUDGETS";
                    break;
            }
            return TableName;
        }
        /// <summary>
        /// Builds the column list for the current selection type, creates the SQL browse source and
        /// starts the grid. NAME always comes first and ID always last. Hidden columns are still
        /// fetched, because Select and the balance methods read them by field name through
        /// GetCurrentFieldValue. Removing one breaks those reads.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            // Sorts by name when the type's sort setting is "N". Types with no sort setting
            // (State, Salesman, Route, People, Consultant, Budgets) always sort by name through
            // the default branch. For example, GoodsSort "C" leaves this column unsorted, and the
            // code column below becomes the sort column instead.
            switch (RetParams.EntitySelectionBoxType)
            {
                case EntitySelectionBoxType.Account:
                    if (Settings.AccountSort == "N")
                    {
                        Col.IsSortColumn = true;
                    }
                    break;

                case EntitySelectionBoxType.Goods:
                    if (Settings.GoodsSort == "N")
                    {
                        Col.IsSortColumn = true;
                    }
                    break;

                case EntitySelectionBoxType.PointsCard:
                    if (Settings.CardSort == "N")
                    {
                        Col.IsSortColumn = true;
                    }
                    break;

                case EntitySelectionBoxType.Batch:
                    if (Settings.BatchSort == "N")
                    {
                        Col.IsSortColumn = true;
                    }
                    break;

                default:
                    Col.IsSortColumn = true;
                    break;
            }
            Col.FillGrid = true;
            GenGrid.Columns.Add(Col);

            // Only these four types have a visible code column and code search box. State has no
            // case in the inner switch, so its code column is never the sort column and its list
            // stays sorted by name.
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Account || RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Goods || 
                RetParams.EntitySelectionBoxType == EntitySelectionBoxType.State || RetParams.EntitySelectionBoxType == EntitySelectionBoxType.PointsCard)
            {
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "Code";
                Col.Footer = "";
                Col.FieldName = "CODE";
                switch(RetParams.EntitySelectionBoxType)
                {
                    case EntitySelectionBoxType.Account:
                        if (Settings.AccountSort == "C")
                        {
                            Col.IsSortColumn = true;
                            IsCode = true;
                        }
                        break;

                    case EntitySelectionBoxType.Goods:
                        if (Settings.GoodsSort == "C")
                        {
                            Col.IsSortColumn = true;
                            IsCode = true;
                        }
                        break;

                    case EntitySelectionBoxType.PointsCard:
                        if(Settings.CardSort == "C")
                        {
                            Col.IsSortColumn = true;
                            IsCode = true;
                        }
                        break;
                }
                GenGrid.Columns.Add(Col);
                Caption.Visibility = Visibility.Visible;
                ECode.Visibility = Visibility.Visible;
            }
            // Account type, charge, cash and active flags, read by Select to check and fill
            // RetParams.
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Account)
            {
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "T";
                Col.Footer = "";
                Col.FieldName = "TYPE";
                Col.Hidden = true;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "C";
                Col.Footer = "";
                Col.FieldName = "CHARGE";
                Col.Hidden = true;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "B";
                Col.Footer = "";
                Col.FieldName = "CASH";
                Col.Hidden = true;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "A";
                Col.Footer = "";
                Col.FieldName = "ACTIVE";
                Col.Hidden = true;
                GenGrid.Columns.Add(Col);
            }
            // Commission is hidden but read by Select into RetParams.Commission.
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Salesman)
            {
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Decimal;
                Col.Header = "D";
                Col.Footer = "";
                Col.FieldName = "COMMISSION";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
            }
            // Distance is hidden but read by Select into RetParams.Distance.
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Route)
            {
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Decimal;
                Col.Header = "D";
                Col.Footer = "";
                Col.FieldName = "DISTANCE";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
            }
            // Goods get a type icon, a unit name, batch and serial check boxes, an optional retail
            // rate, and hidden fields that Select and GetGoodsBalance need.
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Goods)
            {
                Col = new DGridColumn(DGridColumnType.IconBox, GenGrid);
                Col.Header = "T";
                Col.Footer = "";
                Col.ToolTip = "Goods or Service";
                Col.FieldName = "ICON";
                // Function supplies an SQL select expression whose alias matches FieldName. A TYPE
                // of 'G' gives 'Goods', 'S' gives 'Service', and any other value gives 'None'.
                Col.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
                Col.HorizontalContentAlignment = HorizontalAlignment.Center;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "Unit";
                Col.Footer = "";
                Col.FieldName = "UNITNAME";
                Col.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.CheckBox, GenGrid);
                Col.Header = "B";
                Col.ToolTip = "Maintain Batches";
                Col.Footer = "";
                Col.FieldName = "BATCH";
                // Only the exact text "Y" shows as checked; "N", a lowercase "y" or any other
                // value shows as unchecked.
                Col.GetBool = (string Value) => { return (Value == "Y") ? true : false; };
                Col.HorizontalContentAlignment = HorizontalAlignment.Center;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.CheckBox, GenGrid);
                Col.Header = "U";
                Col.ToolTip = "Maintain Serial Numbers";
                Col.Footer = "";
                Col.FieldName = "ITEM";
                Col.GetBool = (string Value) => { return (Value == "Y") ? true : false; };
                Col.HorizontalContentAlignment = HorizontalAlignment.Center;
                GenGrid.Columns.Add(Col);
                // The retail rate column appears only in retail mode. Its header is the configured
                // name of rate A, and its value comes from the goods' DEFBATCH through the rate
                // function.
                if (Settings.Retail)
                {
                    Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                    Col.DataType = DGridDataType.Decimal;
                    Col.Header = Settings.SellingRates.SaleRateA;
                    Col.Footer = "";
                    Col.FieldName = "RETAIL";
                    Col.Function = "ONEX.GETGOODSRATE(DEFBATCH, 'A') AS RETAIL";
                    Col.FormatString = Settings.Global.NumberFormat;
                    Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                    Col.CoerceDecimal = Utility.CoerceDecimal;
                    GenGrid.Columns.Add(Col);
                }
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "GS";
                Col.Footer = "";
                // TYPE is read by Select into RetParams.Type and by GetGoodsBalance, which fetches
                // stock only for "G".
                Col.FieldName = "TYPE";
                Col.Hidden = true;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Integer;
                Col.Header = "PCT";
                Col.Footer = "";
                Col.FieldName = "PRICETABLE";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "A";
                Col.Footer = "";
                Col.FieldName = "ACTIVE";
                Col.Hidden = true;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Integer;
                Col.Header = "U";
                Col.Footer = "";
                // The unit ID that GetGoodsBalance uses to load the measurement unit for the stock
                // display.
                Col.FieldName = "UNIT";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
            }
            // Points card fields, all hidden, read by Select into ShortAddress, People, CHFactor
            // and Points.
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.PointsCard)
            {
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Integer;
                Col.Header = "AD";
                Col.Footer = "";
                Col.FieldName = "SHORTADDRESS";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Integer;
                Col.Header = "PL";
                Col.Footer = "";
                Col.FieldName = "PEOPLE";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Decimal;
                Col.Header = "F";
                Col.Footer = "";
                Col.FieldName = "CHFACTOR";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Decimal;
                Col.Header = "P";
                Col.Footer = "";
                Col.FieldName = "POINTS";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
            }
            // People show a mobile number computed from POSADDRESS. The address IDs and the linked
            // account are hidden but returned by Select; ACCOUNT is also the field SetPeopleFilter
            // filters on.
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.People)
            {
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "Mobile";
                Col.Footer = "";
                Col.FieldName = "MOBILE";
                Col.Function = "ONEX.PEOPLEMOBILE (POSADDRESS)";
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Integer;
                Col.Header = "POS";
                Col.Footer = "";
                Col.FieldName = "POSADDRESS";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Integer;
                Col.Header = "ADR";
                Col.Footer = "";
                Col.FieldName = "ADDRESS";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Integer;
                Col.Header = "ACT";
                Col.Footer = "";
                Col.FieldName = "ACCOUNT";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
            }
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Batch)
            {
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.DateTime;
                Col.Header = "Expiry";
                Col.ToolTip = "Date of Expiry";
                Col.Footer = "";
                Col.FieldName = "EXPDATE";
                // MonthYear and YearMonth show only the month and four-digit year, in that order.
                // Any other setting falls back to the country's full date format.
                switch(Settings.Global.DateFormat)
                {
                    case DateFormat.MonthYear:
                        Col.FormatString = "MM-yyyy";
                        break;

                    case DateFormat.YearMonth:
                        Col.FormatString = "yyyy-MM";
                        break;

                    default:
                        Col.FormatString = Settings.Country.DateFormat;
                        break;
                }
                // When expiry is turned off the column is only hidden, not dropped, so Select can
                // still read EXPDATE for its expiry checks.
                if (!Settings.UseExpiry)
                {
                    Col.Hidden = true;
                }
                GenGrid.Columns.Add(Col);
                if (Settings.Retail)
                {
                    Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                    Col.DataType = DGridDataType.Decimal;
                    Col.Header = Settings.SellingRates.SaleRateA;
                    Col.Footer = "";
                    Col.FieldName = "SRATEA";
                    Col.FormatString = Settings.Global.NumberFormat;
                    Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                    Col.CoerceDecimal = Utility.CoerceDecimal;
                    GenGrid.Columns.Add(Col);
                }
                if (Settings.MRP)
                {
                    Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                    Col.DataType = DGridDataType.Decimal;
                    Col.Header = "M.R.P.";
                    Col.ToolTip = "Maximum Retail Price";
                    Col.Footer = "";
                    Col.FieldName = "MRP";
                    Col.FormatString = Settings.Global.NumberFormat;
                    Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                    Col.CoerceDecimal = Utility.CoerceDecimal;
                    GenGrid.Columns.Add(Col);
                }
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Decimal;
                Col.Header = "C";
                Col.Footer = "";
                Col.FieldName = "CONVERSION";
                // Shown with three decimals when visible. GetBatchBalance reads it to split the
                // stock into whole units and a remainder.
                Col.FormatString = "F3";
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.Decimal;
                Col.Header = "Stock";
                Col.ToolTip = "Current Stock";
                Col.Footer = "";
                // Hidden, but Select reads it to refuse zero or negative stock when the
                // sub-document does not allow negative stock.
                Col.FieldName = "STOCK";
                Col.Width = 96;
                Col.FormatString = Settings.Global.QuantityFormat;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                Col.Hidden = true;
                GenGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = "ED";
                Col.Footer = "";
                Col.FieldName = "DATESORT";
                // The DATESORT column sorts batches by expiry when BatchSort is "E"; "N" sorts by
                // name as set above.
                if (Settings.BatchSort == "E")
                {
                    Col.IsSortColumn = true;
                }
                Col.Hidden = true;
                GenGrid.Columns.Add(Col);
            }
            // Added for every type and marked as the primary key. Select returns it as
            // RetParams.ID, and Window_Loaded repositions on it.
            Col = new DGridColumn(DGridColumnType.TextBox, GenGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GenGrid.Columns.Add(Col);

            // Batches come from a table function taking the goods and location. The goods filter
            // is always on. The expiry and stock filters start on only when their boxes are
            // unchecked, and they use the same keys that Filter_Checked later removes and re-adds.
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Batch)
            {
                Dictionary<string, string> SQLFilters = new();
                SQLFilters.Add("GOODS", "GOODS  = " + RetParams.Goods);
                if (Expired.IsChecked == false)
                {
                    SQLFilters.Add(GetExpiryFilter().Key, GetExpiryFilter().Value);
                }
                if (Negative.IsChecked == false)
                {
                    SQLFilters.Add(GetNegativeFilter().Key, GetNegativeFilter().Value);
                }
                GenGrid.BrowseData = new SQLBrowse(GenGrid, ConnectionString.Database, "ONEX.GETBATCHES(" + RetParams.Goods + ", " + RetParams.Location + ")", null, SQLFilters);
                // Refreshes the batch stock panel after each grid paint; the handler does nothing
                // until Started is true.
                GenGrid.AfterPaintAction = GenGridAfterPaint;
            }
            else
            {
                // Every other type browses "ONEX." plus GetTable's name. Only goods get an
                // after-paint action, for the goods stock panel.
                GenGrid.BrowseData = new SQLBrowse(GenGrid, ConnectionString.Database, "ONEX." + GetTable(), null, null);
                if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Goods)
                {
                    GenGrid.AfterPaintAction = GoodsGridAfterPaint;
                }
            }
            // Routes grid key presses to ProcessKey so Enter selects and Escape closes.
            GenGrid.ProcessKey = ProcessKey;
            GenGrid.Start();

            // A cash-only request restricts accounts to CASH = 'Y' and resets the grid to reload
            // with the new clause.
            if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Account)
            {
                if (RetParams.IsCash)
                {
                    string Filter = "CASH  = 'Y'";
                    GenGrid.AddWhere("CASH", Filter);
                    GenGrid.Reset();
                }
            }
        }
        /// <summary>
        /// Adds the account restriction under its own key "AC", separate from the search and active
        /// filters, so it stays in place while the user types.
        /// </summary>
        public void SetPeopleFilter()
        {
            if (RetParams.Account > 0)
            {
                string Filter = "ACCOUNT = " + RetParams.Account;
                GenGrid.AddWhere("AC", Filter);
                GenGrid.Reset();
            }
        }
        /// <summary>
        /// Hides rows whose ACTIVE is not 'Y' for every type except Batch, State and Budgets.
        /// Select still rejects an ACTIVE "N" account or goods row, as a second guard.
        /// </summary>
        public void SetActiveFilter()
        {
            if (RetParams.EntitySelectionBoxType != EntitySelectionBoxType.Batch && RetParams.EntitySelectionBoxType != EntitySelectionBoxType.State && RetParams.EntitySelectionBoxType != EntitySelectionBoxType.Budgets)
            {
                string Filter = "ACTIVE = 'Y'";
                GenGrid.AddWhere("ACTIVE", Filter);
                GenGrid.Reset();
            }
        }
        /// <summary>
        /// Refreshes the goods stock panel after each paint, once setup has finished.
        /// </summary>
        public void GoodsGridAfterPaint(DGrid Grid)
        {
            if (Started)
            {
                GetGoodsBalance();
            }
        }
        /// <summary>
        /// Refreshes the batch stock panel after each paint, once setup has finished.
        /// </summary>
        public void GenGridAfterPaint(DGrid Grid)
        {
            if (Started)
            {
                GetBatchBalance();
            }
        }
        /// <summary>
        /// Returns true only for Escape and Enter. Every other key returns false and is left to the
        /// grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            switch (Key)
            {
                case Key.Escape:
                    Cancel();
                    Handled = true;
                    break;

                case Key.Enter:
                    Select();
                    Handled = true;
                    break;
            }
            return (Handled);
        }
        /// <summary>
        /// Does nothing when setup failed or the grid is empty. The ID and name are read for every
        /// type, and each type then reads its own fields. A missing field or a failed check throws
        /// a DorlenoException, which is shown at the end while the window stays open. RetParams
        /// fields written before the throw keep their new values.
        /// </summary>
        private void Select()
        {
            if (WinExtension.IsValid(this) && GenGrid.HasRows())
            {
                bool OK = true;
                try
                {
                    FieldValue FV;
                    FV = GenGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        RetParams.ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = GenGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                    {
                        RetParams.Name = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if(RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Account)
                    {
                        FV = GenGrid.GetCurrentFieldValue("TYPE");
                        if (FV.Present)
                        {
                            RetParams.Type = (string)FV.Value;
                            // An account whose Type is not found in AllowedTypes (IndexOf below
                            // zero) cannot be chosen from this caller.
                            if (RetParams.AllowedTypes.IndexOf(RetParams.Type) < 0)
                            {
                                throw new DorlenoException(RetParams.Name + "\nCan not select this account here !");
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("CHARGE");
                        if (FV.Present)
                        {
                            RetParams.Charge = (string)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("CASH");
                        if (FV.Present)
                        {
                            RetParams.Cash = (string)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("ACTIVE");
                        if (FV.Present)
                        {
                            if ((string)FV.Value == "N")
                            {
                                throw new DorlenoException(RetParams.Name + "\nThis account is not enabled !");
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        // GetControls looks up the account's control details using the ID already
                        // stored above, so it must come after the ID is read. A false result also
                        // aborts the selection.
                        if (!GetControls())
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    // Only State and points cards return their code. Accounts and goods show a
                    // code column, but Select does not copy it.
                    if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.State || RetParams.EntitySelectionBoxType == EntitySelectionBoxType.PointsCard)
                    {
                        FV = GenGrid.GetCurrentFieldValue("CODE");
                        if (FV.Present)
                        {
                            RetParams.Code = (string)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Salesman)
                    {
                        FV = GenGrid.GetCurrentFieldValue("COMMISSION");
                        if (FV.Present)
                        {
                            RetParams.Commission = (decimal)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Route)
                    {
                        FV = GenGrid.GetCurrentFieldValue("DISTANCE");
                        if (FV.Present)
                        {
                            RetParams.Distance = (decimal)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    // Goods return type and price table, and an inactive goods row is refused even
                    // if the active filter let it through.
                    if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Goods)
                    {
                        FV = GenGrid.GetCurrentFieldValue("TYPE");
                        if (FV.Present)
                        {
                            RetParams.Type = (string)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("PRICETABLE");
                        if (FV.Present)
                        {
                            RetParams.PCT = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("ACTIVE");
                        if (FV.Present)
                        {
                            if ((string)FV.Value == "N")
                            {
                                throw new DorlenoException(RetParams.Name + "\nThis Goods or Service is not enabled !");
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.PointsCard)
                    {
                        FV = GenGrid.GetCurrentFieldValue("SHORTADDRESS");
                        if (FV.Present)
                        {
                            RetParams.ShortAddress = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("PEOPLE");
                        if (FV.Present)
                        {
                            RetParams.People = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("CHFACTOR");
                        if (FV.Present)
                        {
                            RetParams.CHFactor = (decimal)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("POINTS");
                        if (FV.Present)
                        {
                            RetParams.Points = (decimal)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.People)
                    {
                        FV = GenGrid.GetCurrentFieldValue("ADDRESS");
                        if (FV.Present)
                        {
                            RetParams.Address = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("POSADDRESS");
                        if (FV.Present)
                        {

                            RetParams.POSAddress = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("ACCOUNT");
                        if (FV.Present)
                        {
                            RetParams.ControlAccount = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    // The expiry and stock checks run only when the calling box has Mode 0 and
                    // DocumentClass 0, the document's Movement is "O", its Balance flag is "Y" and
                    // its date is today. In any other case a batch is accepted without these
                    // checks.
                    if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Batch)
                    {
                        if (RetParams.GenBox.Mode == 0)
                        {
                            if (RetParams.GenBox.DocumentClass == 0)
                            {
                                if (RetParams.GenBox.Document.Movement == "O")
                                {
                                    if (RetParams.GenBox.DocDate.Date.Value == Settings.Today && RetParams.GenBox.Document.Balance == "Y")
                                    {
                                        FV = GenGrid.GetCurrentFieldValue("EXPDATE");
                                        if(FV.Present)
                                        {
                                            // A batch with no expiry date skips every expiry
                                            // check.
                                            if (FV.Value != DBNull.Value)
                                            {
                                                DateTime ExpDate = (DateTime)FV.Value;
                                                if (ExpDate <= RetParams.GenBox.DocDate.Date.Value)
                                                {
                                                    throw new DorlenoException(RetParams.Name + "\nExpired Batch !\nCan not select.");
                                                }
                                                // Days counts whole days, dropping any part day. For
                                                // example, an expiry 5 days after the document date
                                                // with ExpiryStop 7 is refused. With ExpiryStop 3
                                                // and ExpiryWarn 10, the user is asked instead, and
                                                // answering No clears OK. A zero stop or warn value
                                                // turns that check off.
                                                TimeSpan FromDaysToExpiry = ExpDate - RetParams.GenBox.DocDate.Date.Value;
                                                if (RetParams.SubDocument.ExpiryStop > 0)
                                                {
                                                    if (FromDaysToExpiry.Days <= RetParams.SubDocument.ExpiryStop)
                                                    {
                                                        throw new DorlenoException(RetParams.Name + "\nBatch will expire in " + FromDaysToExpiry.Days + " days !\nCan not select.");
                                                    }
                                                }
                                                if (RetParams.SubDocument.ExpiryWarn > 0)
                                                {
                                                    if (FromDaysToExpiry.Days <= RetParams.SubDocument.ExpiryWarn)
                                                    {
                                                        if(MessageBox.Show(RetParams.Name + "\nBatch will expire in " + FromDaysToExpiry.Days + " days !\nSelect anyway ?","Expiry",MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                                                        {
                                                            OK = false;
                                                        }
                                                    }
                                                }
                                            }
                                                
                                        }
                                        else
                                        {
                                            throw new DorlenoException(ErrorStrings.DataReadError);
                                        }
                                        // Skipped when the user has already declined the warning.
                                        // When negative stock is not allowed, a null stock counts
                                        // as 0, so both null and negative stock are refused.
                                        if (OK && RetParams.SubDocument.Negative == "N")
                                        {
                                            FV = GenGrid.GetCurrentFieldValue("STOCK");
                                            if (FV.Present)
                                            {
                                                decimal Stock = 0;
                                                if (FV.Value != DBNull.Value)
                                                {
                                                    Stock = (decimal)FV.Value;
                                                }
                                                if (Stock <= 0)
                                                {
                                                    throw new DorlenoException(RetParams.Name + "\nCurrent stock is zero or negative !\nCan not select.");
                                                }
                                            }
                                            else
                                            {
                                                throw new DorlenoException(ErrorStrings.DataReadError);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A batch closes only if the user did not decline the expiry warning; other
                    // types close at once. Setting Cancelled to false is how the caller learns
                    // that a row was chosen.
                    if (RetParams.EntitySelectionBoxType == EntitySelectionBoxType.Batch)
                    {
                        if (OK)
                        {
                            RetParams.Cancelled = false;
                            Close();
                        }
                    }
                    else
                    {
                        RetParams.Cancelled = false;
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    // Shows the error and leaves the window open on the same row so the user can
                    // choose again.
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }
        /// <summary>
        /// Reads the control details for the account whose ID Select has just stored. It needs
        /// exactly one ACCOUNTINFO row; zero or several rows return false. SUBACCOUNT and
        /// SPLCONTROL become true only for "Y". A null in any of the three columns fails its cast,
        /// so the error is shown and false is returned.
        /// </summary>
        public bool GetControls()
        {
            bool Result = false;

            SqlConnection C = null;

            try
            {
                C = ConnectionString.GetConnection();

                string SQL = "SELECT * FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ACCOUNT";
                SqlCommand SC = new(SQL, C);
                SC.Parameters.AddWithValue("@ACCOUNT", RetParams.ID);

                DataSet DS = new();
                SqlDataAdapter SA = new(SC);
                SA.Fill(DS, "T");
                if (DS.Tables["T"].Rows.Count == 1)
                {
                    DataRow Row = DS.Tables["T"].Rows[0];
                    RetParams.IsControl = (string)Row["SUBACCOUNT"] == "Y" ? true : false;
                    RetParams.IsSpecialControl = (string)Row["SPLCONTROL"] == "Y" ? true : false;
                    RetParams.ControlId = (int)Row["CONTROLID"];
                    Result = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs whether the query succeeded or failed, so the connection is handed back
                // every time.
                ConnectionString.CloseConnection(C);
            }
            return (Result);
        }
        /// <summary>
        /// Closes without touching RetParams.Cancelled, so the caller sees whatever value it set
        /// before opening the window.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }
        /// <summary>
        /// Focus goes back to the search box afterwards, which matters when Select refused the row
        /// and the window stays open.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
        /// <summary>
        /// Started is cleared while the code box is blanked, so Code_Changed ignores that change.
        /// Single quotes are doubled for the SQL literal: typing it's gives NAME LIKE '%it''s%'.
        /// Blank or whitespace-only text removes the search filter. Every change resets the grid,
        /// which reloads its rows.
        /// </summary>
        private void Name_Changed(object sender, TextChangedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                ECode.Text = "";
                Started = true;
                string S = EName.Text.Trim();
                if (S.Length > 0)
                {
                    string Filter = "NAME LIKE '%" + S.Replace("'", "''") + "%'";
                    GenGrid.AddWhere(FilterKey, Filter);
                }
                else
                {
                    GenGrid.RemoveWhere(FilterKey, true);
                }
                GenGrid.Reset();
            }
        }

        /// <summary>
        /// Mirrors Name_Changed for the code box. It blanks the name box and registers a CODE LIKE
        /// clause under the same filter key, so the two searches replace each other.
        /// </summary>
        private void Code_Changed(object sender, TextChangedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                EName.Text = "";
                Started = true;
                string S = ECode.Text.Trim();
                if (S.Length > 0)
                {
                    string Filter = "CODE LIKE '%" + S.Replace("'", "''") + "%'";
                    GenGrid.AddWhere(FilterKey, Filter);
                }
                else
                {
                    GenGrid.RemoveWhere(FilterKey, true);
                }
                GenGrid.Reset();
            }
        }
        /// <summary>
        /// Shows stock only for goods whose TYPE is "G"; services and empty grids collapse the
        /// panel. It reads the stock for batch 0 at the caller's location, and for batch-managed
        /// goods with dual units it also reads a second scalar. The unit's Dual and Conversion
        /// values decide how the amount and the text are formed.
        /// </summary>
        public void GetGoodsBalance()
        {
            bool Shown = false;
            if (GenGrid.HasRows())
            {
                SqlConnection C = null;
                try
                {
                    string Type = "";
                    int ID = 0;
                    int UnitID = 0;
                    bool Manage = false;

                    FieldValue FV;
                    FV = GenGrid.GetCurrentFieldValue("TYPE");
                    if (FV.Present)
                    {
                        Type = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if(Type == "G")
                    {
                        FV = GenGrid.GetCurrentFieldValue("ID");
                        if (FV.Present)
                        {
                            ID = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("UNIT");
                        if (FV.Present)
                        {
                            UnitID = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = GenGrid.GetCurrentFieldValue("BATCH");
                        if (FV.Present)
                        {
                            string Maintain = (string)FV.Value;
                            if (Maintain == "Y")
                            {
                                Manage = true;
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        decimal Balance = 0;
                        decimal CBalance = 0;
                        decimal Whole = 0;
                        decimal Fraction = 0;

                        MeasurementUnit U = MeasurementUnit.GetUnit(UnitID);


                        C = ConnectionString.GetConnection();
                        SqlCommand S = new("SELECT ONEX.GETCURRENTSTOCK (@GOODS, 0, @LOCATION)", C);
                        S.Parameters.AddWithValue("@GOODS", ID);
                        S.Parameters.AddWithValue("@LOCATION", RetParams.Location);
                        // A null database result leaves the balance at 0.
                        object R = S.ExecuteScalar();
                        if (R != DBNull.Value)
                        {
                            Balance = (decimal)R;
                        }
                        if(Manage && U.Dual)
                        {
                            S.CommandText = "SELECT ONEX.GETGOODSCBAL (@GOODS, 0, @LOCATION)";
                            R = S.ExecuteScalar();
                            if (R != DBNull.Value)
                            {
                                CBalance = (decimal)R;
                            }
                        }
 
                        if (!U.Dual)
                        {
                            Stock.OriginalAmount = Balance;
                            StockText.Text = U.Unit;
                        }
                        else if(!Manage)
                        {
                            // The balance is split into whole units and a remainder in the
                            // division unit. For example, Balance 25 with Conversion 12 gives a
                            // fraction of 1, whole units of (25 - 1) / 12 = 2, and a panel amount
                            // of about 2.083. C# % keeps the sign of the balance, so -25 gives -1
                            // and -2.
                            Stock.OriginalAmount = Balance / U.Conversion;
                            Whole = (Balance - (Balance % U.Conversion)) / U.Conversion;
                            Fraction = Balance % U.Conversion;
                            StockText.Text = U.Unit + "    (" + Whole.ToString("F0") + " " + U.Unit + " " + Fraction.ToString(Settings.Global.QuantityFormat) + " " + U.Division + ")";
                        }
                        else
                        {
                            // For batch-managed dual-unit goods, the panel amount is the second
                            // scalar's value, and the text shows the first balance in the division
                            // unit.
                            Stock.OriginalAmount = CBalance;
                            StockText.Text = U.Unit + "    (" + Balance.ToString(Settings.Global.QuantityFormat) + " " + U.Division + ")";
                        }

                        Shown = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(C);
                }
            }
            // The panel stays visible only when a balance was actually computed. An error, a
            // service or an empty grid hides it.
            StockPanel.Visibility = Shown ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Keeps only batches that have an expiry date later than the document date, so batches
        /// with no expiry are hidden too while this filter is on. The date text comes from
        /// GetJustDateSQL.
        /// </summary>
        public KeyValuePair<string, string> GetExpiryFilter()
        {
            return new KeyValuePair<string, string>("EXPIRY", "EXPDATE IS NOT NULL AND EXPDATE > '" + Convert.ToDateTime(RetParams.GenBox.DocDate.Date.Value).GetJustDateSQL() + "'");
        }
        /// <summary>
        /// Excludes batches whose stock is zero as well as those with negative stock.
        /// </summary>
        public KeyValuePair<string, string> GetNegativeFilter()
        {
            return new KeyValuePair<string, string>("NEGATIVE", "STOCK > 0");
        }
        /// <summary>
        /// Removes both batch filters and re-adds whichever ones are still wanted, so any change to
        /// either box rebuilds the set from the current state of both. It is ignored before
        /// Started, which covers the box states set in Window_Loaded.
        /// </summary>
        private void Filter_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                GenGrid.RemoveWhere(GetExpiryFilter().Key, true);
                GenGrid.RemoveWhere(GetNegativeFilter().Key, true);
                if (Expired.IsChecked == false)
                {
                    GenGrid.AddWhere(GetExpiryFilter().Key, GetExpiryFilter().Value);
                }
                if (Negative.IsChecked == false)
                {
                    GenGrid.AddWhere(GetNegativeFilter().Key, GetNegativeFilter().Value);
                }
                GenGrid.Reset();
                PushFocus();
            }
        }
        /// <summary>
        /// Reads the highlighted batch's stock for the caller's goods and location, and the batch's
        /// own conversion from its hidden column. The unit comes from RetParams.Unit, not from the
        /// row.
        /// </summary>
        public void GetBatchBalance()
        {
            bool Shown = false;
            if (GenGrid.HasRows())
            {
                SqlConnection C = null;
                try
                {
                    int ID = 0;
                    decimal Conversion = 0;
                    FieldValue FV;
                    FV = GenGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = GenGrid.GetCurrentFieldValue("CONVERSION");
                    if (FV.Present)
                    {
                        Conversion = (decimal)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    decimal Balance = 0;
                    decimal Whole = 0;
                    decimal Fraction = 0;
                    MeasurementUnit U = MeasurementUnit.GetUnit(RetParams.Unit);

                    C = ConnectionString.GetConnection();
                    SqlCommand S = new("SELECT ONEX.GETCURRENTSTOCK (@GOODS, @BATCH, @LOCATION)", C);
                    S.Parameters.AddWithValue("@GOODS", RetParams.Goods);
                    S.Parameters.AddWithValue("@BATCH", ID);
                    S.Parameters.AddWithValue("@LOCATION", RetParams.Location);
                    object R = S.ExecuteScalar();
                    if (R != DBNull.Value)
                    {
                        Balance = (decimal)R;
                    }

                    // A zero conversion shows the raw balance with the unit name and avoids
                    // dividing by zero.
                    if (Conversion == 0)
                    {
                        Stock.OriginalAmount = Balance;
                        StockText.Text = U.Unit;
                    }
                    else
                    {
                        // For example, Balance 30 with Conversion 12 gives a fraction of 6, whole
                        // units of 2 and a panel amount of 2.5.
                        Stock.OriginalAmount = Balance / Conversion;
                        Whole = (Balance - (Balance % Conversion)) / Conversion;
                        Fraction = Balance % Conversion;
                        StockText.Text = U.Unit + " (" + Whole.ToString("F0") + " " + U.Unit + " " + Fraction.ToString(Settings.Global.QuantityFormat) + " " + U.Division + ")";
                    }
                    Shown = true;

                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(C);
                }
            }
            // As in GetGoodsBalance, the panel is hidden when the grid is empty or the lookup
            // failed.
            StockPanel.Visibility = Shown ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
