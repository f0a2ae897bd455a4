/*
 * Lets the user pick one batch of a single goods item from a keyboard-driven grid over ONEX.BATCH.
 * Window_Loaded builds the columns, limits the rows to RetParams.Goods plus an optional extra
 * filter, and moves to RetParams.ID if one is given. Enter or the Select button copies the current
 * row's ID and NAME into RetParams, sets Cancelled to false and closes the window. Escape, Cancel
 * and the close icon only close it and leave RetParams unchanged, so the caller learns of a cancel
 * only from the Cancelled value it set itself.
 */
using Dorleno;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for FastBatch.xaml
    /// </summary>
    public partial class FastBatch : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because GoodsName is read before the try block
        /// in Window_Loaded.
        /// </summary>
        public ReturnValue RetParams { get; set; }
        public FastBatch()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Goods.Text = RetParams.GoodsName;

            try
            {
                // StartGrid must run first, because it adds the columns, attaches BrowseData and
                // calls Start before any filter is applied.
                this.StartGrid();
                // For Goods 15 and an empty Filter this gives "GOODS  = 15". A non-empty Filter is
                // appended after " AND ".
                string filter = "GOODS  = " + RetParams.Goods.ToString();
                if (string.IsNullOrEmpty(RetParams.Filter) == false)
                    filter = filter + " AND " + RetParams.Filter;
                // The filter is registered under the key "GD", then Reset is called after it.
                this.FastBatchGrid.AddWhere("GD", filter);
                this.FastBatchGrid.Reset();

                // Only a positive ID repositions the grid; 0 or a negative value leaves it where
                // Reset put it.
                if (RetParams.ID > 0)
                    this.FastBatchGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(this.Title);
            }
            // Runs whether or not loading failed.
            this.PushFocus();
        }



        public void PushFocus()
        {
            this.FastBatchGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastBatchGrid);
            COLNAME.DataType = DGridDataType.String;
            COLNAME.Header = "Name"; COLNAME.Footer = ""; COLNAME.FieldName = "NAME";
            // BatchSort "N" makes Name the sort column, and "E" makes the hidden DATESORT column
            // the sort column. Any other value marks neither column in this method.
            if (Settings.BatchSort == "N")
                COLNAME.IsSortColumn = true;
            COLNAME.FillGrid = true;
            this.FastBatchGrid.Columns.Add(COLNAME);

            COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastBatchGrid);
            COLNAME.DataType = DGridDataType.DateTime;
            COLNAME.Header = "M. Date"; 
            COLNAME.ToolTip = "Date of Manufacture";
            COLNAME.Footer = "";
            COLNAME.FieldName = "MANDATE";
            // MonthYear shows month then four-digit year ("MM-yyyy"), YearMonth shows the reverse,
            // and any other setting uses the country's date format. The expiry column below uses
            // the same rule.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear: COLNAME.FormatString = "MM-yyyy"; break;
                case DateFormat.YearMonth: COLNAME.FormatString = "yyyy-MM"; break;
                default: COLNAME.FormatString = Settings.Country.DateFormat; break;
            }
            // The column is still added when hidden, so only its visibility depends on UseManDate.
            if (Settings.UseManDate == false)
                COLNAME.Hidden = true;
            this.FastBatchGrid.Columns.Add(COLNAME);

            COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastBatchGrid);
            COLNAME.DataType = DGridDataType.DateTime;
            COLNAME.Header = "Expiry"; 
            COLNAME.ToolTip = "Date of Expiry";
            COLNAME.Footer = "";
            COLNAME.FieldName = "EXPDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear: COLNAME.FormatString = "MM-yyyy"; break;
                case DateFormat.YearMonth: COLNAME.FormatString = "yyyy-MM"; break;
                default: COLNAME.FormatString = Settings.Country.DateFormat; break;
            }
            if (Settings.UseExpiry == false)
                COLNAME.Hidden = true;
            this.FastBatchGrid.Columns.Add(COLNAME);

            // The selling rate column is added only in retail mode, with its header taken from the
            // configured rate name.
            if (Settings.Retail == true)
            {
                COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastBatchGrid);
                COLNAME.DataType = DGridDataType.Decimal;
                COLNAME.Header = Settings.SellingRates.SaleRateA; COLNAME.Footer = ""; COLNAME.FieldName = "SRATEA";
                COLNAME.FormatString = Settings.Global.NumberFormat; COLNAME.HorizontalContentAlignment = HorizontalAlignment.Right;
                COLNAME.CoerceDecimal = Utility.CoerceDecimal;
                this.FastBatchGrid.Columns.Add(COLNAME);
            }

            if (Settings.MRP == true)
            {
                COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastBatchGrid);
                COLNAME.DataType = DGridDataType.Decimal;
                COLNAME.Header = "M.R.P."; 
                COLNAME.ToolTip = "Maximum Retail Price";
                COLNAME.Footer = ""; COLNAME.FieldName = "MRP";
                COLNAME.FormatString = Settings.Global.NumberFormat; COLNAME.HorizontalContentAlignment = HorizontalAlignment.Right;
                COLNAME.CoerceDecimal = Utility.CoerceDecimal;
                this.FastBatchGrid.Columns.Add(COLNAME);
            }

            // Hidden string column that exists only to act as the sort key when BatchSort is "E".
            COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastBatchGrid);
            COLNAME.DataType = DGridDataType.String; COLNAME.Header = "ED"; COLNAME.Footer = ""; COLNAME.FieldName = "DATESORT";
            if (Settings.BatchSort == "E")
                COLNAME.IsSortColumn = true;
            COLNAME.Hidden = true;
            this.FastBatchGrid.Columns.Add(COLNAME);

            // Hidden primary key column. RepositionNew locates rows by it, and Select reads "ID"
            // from it.
            COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastBatchGrid);
            COLNAME.DataType = DGridDataType.Integer;
            COLNAME.Header = "ID"; COLNAME.Footer = ""; COLNAME.FieldName = "ID";
            COLNAME.IsPrimaryKey = true; COLNAME.Hidden = true; COLNAME.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.FastBatchGrid.Columns.Add(COLNAME);

            this.FastBatchGrid.BrowseData = new SQLBrowse(this.FastBatchGrid, ConnectionString.Database, "ONEX.BATCH", null, null);

            // Routes grid key presses to ProcessKey below.
            this.FastBatchGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            this.FastBatchGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter (select) and Escape (cancel); every other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                case Key.Enter:
                    this.Select();
                    Processed = true;
                    break;
                case Key.Escape:
                    this.Cancel();
                    Processed = true;
                    break;
            }

            return Processed;
        }

        /// <summary>
        /// Does nothing when IsValid is false or the grid has no rows. If the NAME read fails,
        /// RetParams.ID has already been overwritten by then; the error is shown and the window
        /// stays open.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() == true)
            {
                if (this.FastBatchGrid.HasRows() == true)
                {
                    try
                    {
                        FieldValue Name = this.FastBatchGrid.GetCurrentFieldValue("ID");
                        if (Name.Present == true)
                        {
                            this.RetParams.ID = (int)Name.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Name = this.FastBatchGrid.GetCurrentFieldValue("NAME");
                        if (Name.Present == true)
                        {
                            this.RetParams.Name = (string)Name.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // The only place Cancelled is changed, reached only after both fields were
                        // read.
                        this.RetParams.Cancelled = false;
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                        ex.ShowError(this.Title);
                    }
                }
            }
        }

        //
        //  CANCEL
        //
        private void Cancel()
        {
            // Closes without touching RetParams, so Cancelled keeps the caller's value.
            this.Close();
        }

        //
        //  CLOSE CLICK
        //
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        //
        //  CANCEL CLICK
        //
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel();
        }

        //
        //  SELECT CLICK
        //
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Focus returns to the grid so the keyboard keeps working when the selection did not
            // close the window.
            this.Select();
            this.PushFocus();
        }
    }
}
