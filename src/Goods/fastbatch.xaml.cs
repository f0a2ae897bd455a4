/*
 * Lists the batches of one goods item in a DGrid over ONEX.BATCH and returns the chosen batch's ID
 * and name through RetParams. On load, StartGrid defines the columns and starts the grid. The
 * goods filter is then registered and the grid reset, and the grid moves to a preselected batch if
 * one is given. Enter or the Select button writes the result and closes the window. Escape or
 * Cancel closes it and leaves RetParams as the caller set it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class FastBatch : Window
    {
        /// <summary>
        /// The caller sets Goods, GoodsName, and optionally Filter and ID. Select writes ID and
        /// Name and sets Cancelled to false.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public FastBatch()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = RetParams.GoodsName;
            try
            {
                StartGrid();

                // Filter is appended verbatim as SQL text. For example, Goods 42 with Filter
                // "EXPDATE > GETDATE()" gives "GOODS  = 42 AND EXPDATE > GETDATE()".
                string SearchFilter = "GOODS  = " + RetParams.Goods.ToString();
                if (!string.IsNullOrEmpty(RetParams.Filter))
                {
                    SearchFilter += " AND " + RetParams.Filter;
                }
                // The condition is registered under the key "GD". Reset must follow so the grid
                // reloads with it, because StartGrid has already started the grid without it.
                FastBatchGrid.AddWhere("GD", SearchFilter);
                FastBatchGrid.Reset();

                // An ID of 0 or less means no preselection, and the grid keeps its reset position.
                // Otherwise the ID is passed as text to match the primary key column.
                if (RetParams.ID > 0)
                    FastBatchGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            // Runs after an error as well, so keys still reach ProcessKey.
            PushFocus();
        }

        public void PushFocus()
        {
            FastBatchGrid.Focus();
        }

        /// <summary>
        /// Columns are added in order, and BrowseData and ProcessKey are assigned before Start,
        /// which must come last.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn FastGodCName = new DGridColumn(DGridColumnType.TextBox, FastBatchGrid);
            FastGodCName.DataType = DGridDataType.String;
            FastGodCName.Header = "Name";
            FastGodCName.Footer = "";
            FastGodCName.FieldName = "NAME";
            // BatchSort "N" sorts by name and "E" sorts by the hidden DATESORT column. Any other
            // value marks neither column.
            if (Settings.BatchSort == "N")
                FastGodCName.IsSortColumn = true;
            FastGodCName.FillGrid = true;
            FastBatchGrid.Columns.Add(FastGodCName);

            DGridColumn FastGodCMDate = new DGridColumn(DGridColumnType.TextBox, FastBatchGrid);
            FastGodCMDate.DataType = DGridDataType.DateTime;
            FastGodCMDate.Header = "M. Date";
            FastGodCMDate.ToolTip = "Date of Manufacture";
            FastGodCMDate.Footer = "";
            FastGodCMDate.FieldName = "MANDATE";
            // MonthYear shows the month then the four-digit year ("MM-yyyy"), and YearMonth
            // reverses that. Every other setting uses the country's date format.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    FastGodCMDate.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    FastGodCMDate.FormatString = "yyyy-MM";
                    break;
                default:
                    FastGodCMDate.FormatString = Settings.Country.DateFormat;
                    break;
            }
            // The column is hidden rather than left out when manufacture dates are off. The expiry
            // column below follows the same rule.
            if (!Settings.UseManDate)
                FastGodCMDate.Hidden = true;
            FastBatchGrid.Columns.Add(FastGodCMDate);

            DGridColumn FastGodCExDate = new DGridColumn(DGridColumnType.TextBox, FastBatchGrid);
            FastGodCExDate.DataType = DGridDataType.DateTime;
            FastGodCExDate.Header = "Expiry";
            FastGodCExDate.ToolTip = "Date of Expiry";
            FastGodCExDate.Footer = "";
            FastGodCExDate.FieldName = "EXPDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    FastGodCExDate.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    FastGodCExDate.FormatString = "yyyy-MM";
                    break;
                default:
                    FastGodCExDate.FormatString = Settings.Country.DateFormat;
                    break;
            }
            if (!Settings.UseExpiry)
                FastGodCExDate.Hidden = true;
            FastBatchGrid.Columns.Add(FastGodCExDate);

            // The sale rate and MRP columns are added only when their settings are on, unlike the
            // date columns, which are always added.
            if (Settings.Retail)
            {
                DGridColumn FastGodCSaleA = new DGridColumn(DGridColumnType.TextBox, FastBatchGrid);
                FastGodCSaleA.DataType = DGridDataType.Decimal;
                FastGodCSaleA.Header = Settings.SellingRates.SaleRateA;
                FastGodCSaleA.Footer = "";
                FastGodCSaleA.FieldName = "SRATEA";
                FastGodCSaleA.FormatString = Settings.Global.NumberFormat;
                FastGodCSaleA.HorizontalContentAlignment = HorizontalAlignment.Right;
                FastGodCSaleA.CoerceDecimal = Utility.CoerceDecimal;
                FastBatchGrid.Columns.Add(FastGodCSaleA);
            }

            if (Settings.MRP)
            {
                DGridColumn FastGodCMRP = new DGridColumn(DGridColumnType.TextBox, FastBatchGrid);
                FastGodCMRP.DataType = DGridDataType.Decimal;
                FastGodCMRP.Header = "M.R.P.";
                FastGodCMRP.ToolTip = "Maximum Retail Price";
                FastGodCMRP.Footer = "";
                FastGodCMRP.FieldName = "MRP";
                FastGodCMRP.FormatString = Settings.Global.NumberFormat;
                FastGodCMRP.HorizontalContentAlignment = HorizontalAlignment.Right;
                FastGodCMRP.CoerceDecimal = Utility.CoerceDecimal;
                FastBatchGrid.Columns.Add(FastGodCMRP);
            }

            // This column is never shown; it is there only so BatchSort "E" can sort on it.
            DGridColumn FastGodCDateSort = new DGridColumn(DGridColumnType.TextBox, FastBatchGrid);
            FastGodCDateSort.DataType = DGridDataType.String;
            FastGodCDateSort.Header = "ED";
            FastGodCDateSort.Footer = "";
            FastGodCDateSort.FieldName = "DATESORT";
            if (Settings.BatchSort == "E")
                FastGodCDateSort.IsSortColumn = true;
            FastGodCDateSort.Hidden = true;
            FastBatchGrid.Columns.Add(FastGodCDateSort);

            // The primary key that RepositionNew looks up and that Select reads back.
            DGridColumn FastGodCId = new DGridColumn(DGridColumnType.TextBox, FastBatchGrid);
            FastGodCId.DataType = DGridDataType.Integer;
            FastGodCId.Header = "ID";
            FastGodCId.Footer = "";
            FastGodCId.FieldName = "ID";
            FastGodCId.IsPrimaryKey = true;
            FastGodCId.Hidden = true;
            FastGodCId.HorizontalContentAlignment = HorizontalAlignment.Right;
            FastBatchGrid.Columns.Add(FastGodCId);

            FastBatchGrid.BrowseData = new SQLBrowse(FastBatchGrid, ConnectionString.Database, "ONEX.BATCH", null, null);
            FastBatchGrid.ProcessKey = ProcessKey;
            FastBatchGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, marking them handled. Every other key returns
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Value = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Value = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Value = true;
                    break;
            }
            return Value;
        }

        /// <summary>
        /// Does nothing when the window is invalid or the grid has no rows. If ID or NAME cannot be
        /// read, it shows an error and the window stays open.
        /// </summary>
        private void Select()
        {
            if (WinExtension.IsValid(this))
            {
                if (FastBatchGrid.HasRows())
                {
                    try
                    {
                        FieldValue Value = FastBatchGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                            RetParams.ID = (int)Value.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = FastBatchGrid.GetCurrentFieldValue("NAME");
                        if (Value.Present)
                            RetParams.Name = (string)Value.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // The only place Cancelled is cleared, and only after both fields were
                        // read.
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
        }

        /// <summary>
        /// Closes without touching RetParams, so the caller's values, including Cancelled, stand.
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

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Focus returns to the grid when Select fails and the window stays open.
            Select();
            PushFocus();
        }
    }
}
