/*
 * Lists the batches of one goods item in a grid, with their dates, conversion factor and rates,
 * and opens a batch editor for the selected row. On load, the window shows the item name, sets the
 * sort combo from Settings.BatchSort, builds the grid columns, limits the batch table to the item
 * in Params, and loads the rows. If loading fails, the window is invalidated. Enter in the grid or
 * the Edit button calls EditRates. It turns the current column into a rate type code and passes
 * the item's fields plus the row ID to NewEditBatch, and the grid refreshes only if the dialog
 * reports Done. F2 flips the sort combo, whose change handler re-sorts and reloads the grid once
 * Started is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class BatchRates
    {
        /// <summary>
        /// The caller must set this before the window is shown. Window_Loaded reads Name and Goods
        /// from it, and EditRates copies the item's unit and tax fields from it into the editor's
        /// parameters.
        /// </summary>
        public IOParams Params;

        /// <summary>
        /// Stays false until Window_Loaded has run, so SortChanged ignores the SelectionChanged
        /// event that setting SelectedIndex raises before the grid has any columns.
        /// </summary>
        private bool Started = false;

        public BatchRates()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Goods.Text = Params.Name;
            // "N" selects index 0, the name order, and any other value selects index 1, the expiry
            // order. The SelectionChanged this raises is ignored because Started is still false.
            SortOrder.SelectedIndex = Settings.BatchSort == "N" ? 0 : 1;
            try
            {
                // The columns and the browse source must exist before the filter is added and
                // Reset loads rows.
                StartGrid();
                // Ties the grid to the single goods item; if Params.Goods is 42, the clause reads
                // "GOODS  = 42".
                string Where = "GOODS  = " + Params.Goods.ToString();
                BatchGrid.AddWhere("GD", Where);
                BatchGrid.Reset();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // This is set even when loading failed. Sort changes and edits are then blocked by
            // IsValid, because the window was invalidated.
            Started = true;
            // Gives the grid keyboard focus so that Enter and F2 reach ProcessKey.
            PushFocus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Called after loading, sorting and editing, so that keys go back to the grid each time.
        /// </summary>
        public void PushFocus()
        {
            BatchGrid.Focus();
        }

        /// <summary>
        /// Adds the columns in display order, then attaches an SQLBrowse over ONEX.BATCH and starts
        /// the grid. SortChanged, EditRates and GetCurrentFieldValue refer to columns by FieldName,
        /// so renaming a field means updating those calls as well.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.String;
            BColumn.Header = "Name";
            BColumn.Footer = "";
            BColumn.FieldName = "NAME";
            // Exactly one of NAME and DATESORT is flagged as the sort column, because the DATESORT
            // test is the opposite of this one.
            if (Settings.BatchSort == "N")
            {
                BColumn.IsSortColumn = true;
            }
            BColumn.FillGrid = true;
            BatchGrid.Columns.Add(BColumn);

            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.DateTime;
            BColumn.Header = "Expiry";
            BColumn.ToolTip = "Date of Expiry";
            BColumn.Footer = "";
            BColumn.FieldName = "EXP";
            // Selects EXPDATE under the alias EXP, which must match FieldName so that the grid can
            // find the value.
            BColumn.Function = "EXPDATE AS EXP";
            // Month-year settings show a two-digit month and a four-digit year in the configured
            // order. Any other setting uses the country's full date format.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear: {
                    BColumn.FormatString = "MM-yyyy";
                    break;
                }
                case DateFormat.YearMonth: {
                    BColumn.FormatString = "yyyy-MM";
                    break;
                }
                default: {
                    BColumn.FormatString = Settings.Country.DateFormat;
                    break;
                }
            }
            BatchGrid.Columns.Add(BColumn);

            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.DateTime;
            BColumn.Header = "M. Date";
            BColumn.ToolTip = "Date of Manufacture";
            BColumn.Footer = "";
            BColumn.FieldName = "MAN";
            BColumn.Function = "MANDATE AS MAN";
            // Makes the same choice as for the expiry column, so the two switches should be
            // changed together.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear: {
                    BColumn.FormatString = "MM-yyyy";
                    break;
                }
                case DateFormat.YearMonth: {
                    BColumn.FormatString = "yyyy-MM";
                    break;
                }
                default: {
                    BColumn.FormatString = Settings.Country.DateFormat;
                    break;
                }
            }
            BatchGrid.Columns.Add(BColumn);
            
            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.Decimal;
            BColumn.Header = "Conversion";
            BColumn.Footer = "";
            BColumn.ToolTip = "Conversion Factor";
            BColumn.FieldName = "CONVERSION";
            // Shows three decimals, so a factor of 2.5 appears as 2.500.
            BColumn.FormatString = "F3";
            BColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BatchGrid.Columns.Add(BColumn);

            // Purchase and Cost columns are added only with the ViewRates permission, so column
            // positions differ between users. EditRates therefore matches on FieldName, never on
            // position.
            if (AccessControl.HasPermission(AccessEntity.General, AccessToken.ViewRates))
            {
                BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
                BColumn.DataType = DGridDataType.Decimal;
                BColumn.Header = "Purchase";
                BColumn.Footer = "";
                BColumn.FieldName = "PRATE";
                BColumn.FormatString = Settings.Global.NumberFormat;
                BColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
                // Through CoerceRate, a stored zero rate is treated as null instead of as 0.
                BColumn.CoerceDecimal = CoerceRate;
                BatchGrid.Columns.Add(BColumn);
            }

            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.Decimal;
            BColumn.Header = "M.R.P.";
            BColumn.ToolTip = "Maximum Retail Price";
            BColumn.Footer = "";
            BColumn.FieldName = "MRP";
            BColumn.FormatString = Settings.Global.NumberFormat;
            BColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BColumn.CoerceDecimal = CoerceRate;
            BatchGrid.Columns.Add(BColumn);

            if (AccessControl.HasPermission(AccessEntity.General, AccessToken.ViewRates))
            {
                BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
                BColumn.DataType = DGridDataType.Decimal;
                BColumn.Header = "Cost";
                BColumn.Footer = "";
                BColumn.FieldName = "COSTRATE";
                BColumn.FormatString = Settings.Global.NumberFormat;
                BColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
                BColumn.CoerceDecimal = CoerceRate;
                BatchGrid.Columns.Add(BColumn);
            }

            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.Decimal;
            BColumn.Header = Settings.SellingRates.SaleRateA;
            BColumn.Footer = "";
            BColumn.FieldName = "SRATEA";
            BColumn.FormatString = Settings.Global.NumberFormat;
            BColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BColumn.CoerceDecimal = CoerceRate;
            BatchGrid.Columns.Add(BColumn);

            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.Decimal;
            BColumn.Header = Settings.SellingRates.SaleRateB;
            BColumn.Footer = "";
            BColumn.FieldName = "SRATEB";
            BColumn.FormatString = Settings.Global.NumberFormat;
            BColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BColumn.CoerceDecimal = CoerceRate;
            BatchGrid.Columns.Add(BColumn);

            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.Decimal;
            BColumn.Header = Settings.SellingRates.SaleRateC;
            BColumn.Footer = "";
            BColumn.FieldName = "SRATEC";
            BColumn.FormatString = Settings.Global.NumberFormat;
            BColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BColumn.CoerceDecimal = CoerceRate;
            BatchGrid.Columns.Add(BColumn);

            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.Decimal;
            BColumn.Header = Settings.SellingRates.SaleRateD;
            BColumn.Footer = "";
            BColumn.FieldName = "SRATED";
            BColumn.FormatString = Settings.Global.NumberFormat;
            BColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BColumn.CoerceDecimal = CoerceRate;
            BatchGrid.Columns.Add(BColumn);

            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.String;
            BColumn.Header = "ED";
            BColumn.Footer = "";
            // Hidden string column that serves as the key for expiry order. SortChanged selects it
            // by name.
            BColumn.FieldName = "DATESORT";
            // Any BatchSort value other than "N" selects Expiry in the combo box and marks this
            // column.
            if (Settings.BatchSort != "N")
            {
                BColumn.IsSortColumn = true;
            }
            BColumn.Hidden = true;
            BatchGrid.Columns.Add(BColumn);

            BColumn = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            BColumn.DataType = DGridDataType.Integer;
            BColumn.Header = "ID";
            BColumn.Footer = "";
            BColumn.FieldName = "ID";
            // Hidden primary key; EditRates reads it to tell the editor which batch to open.
            BColumn.IsPrimaryKey = true;
            BColumn.Hidden = true;
            BColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BatchGrid.Columns.Add(BColumn);

            // Set after all columns are added and before Start, together with the key handler.
            // Window_Loaded then adds the filter and calls Reset.
            BatchGrid.BrowseData = new SQLBrowse(BatchGrid, ConnectionString.Database, "ONEX.BATCH", null, null);
            BatchGrid.ProcessKey = ProcessKey;
            BatchGrid.Start();
        }

        /// <summary>
        /// Only an exact zero changes anything: it sets IsNull and leaves Rate as it is. Negative
        /// and positive rates pass through unchanged.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == 0.0M)
            {
                IsNull = true;
            }
        }

        /// <summary>
        /// Returns true for Enter and F2 to tell the grid the key was handled. Any other key
        /// returns false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;
            switch (Key)
            {
                case Key.Enter: {
                    EditRates();
                    Processed = true;
                    break;
                }
                case Key.F2: {
                    // Toggles between 0 and 1. The SelectionChanged this raises makes SortChanged
                    // do the re-sort, so nothing is reloaded here.
                    SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                    Processed = true;
                    break;
                }
            }
            return Processed;
        }

        private void SortChanged(object sender, SelectionChangedEventArgs e)
        {
            // Started blocks the event raised during loading, and IsValid blocks sorting after a
            // failed load.
            if (Started == true && this.IsValid())
            {
                if (SortOrder.SelectedIndex == 0)
                {
                    BatchGrid.SetSortColumn("NAME");
                }
                else
                {
                    BatchGrid.SetSortColumn("DATESORT");
                }
                // Reloads the rows so that the new sort column takes effect.
                BatchGrid.Reset();
                PushFocus();
            }
        }

        public void EditRates()
        {
            // With no rows, nothing is opened, but focus still returns to the grid below.
            if (this.IsValid() && BatchGrid.HasRows())
            {
                try
                {
                    IOParams GParams = new IOParams();
                    GParams.IsRate = true;
                    // The current column chooses the rate type: PRATE gives P, MRP gives M,
                    // COSTRATE gives O, and SRATEA to SRATED give A to D. On the name, date or
                    // conversion columns no case matches, and RateType keeps the value it had when
                    // IOParams was constructed.
                    switch (BatchGrid.ActiveColumns[BatchGrid.CurrentColumn].FieldName)
                    {
                        case "PRATE": {
                            GParams.RateType = "P";
                            break;
                        }
                        case "MRP": {
                            GParams.RateType = "M";
                            break;
                        }
                        case "COSTRATE": {
                            GParams.RateType = "O";
                            break;
                        }
                        case "SRATEA": {
                            GParams.RateType = "A";
                            break;
                        }
                        case "SRATEB": {
                            GParams.RateType = "B";
                            break;
                        }
                        case "SRATEC": {
                            GParams.RateType = "C";
                            break;
                        }
                        case "SRATED": {
                            GParams.RateType = "D";
                            break;
                        }
                    }
                    // The item's fields are copied into a new IOParams, so the editor writes its
                    // Done flag and any changes there and leaves this window's Params untouched.
                    GParams.Goods = Params.Goods;
                    GParams.Name = Params.Name;
                    GParams.Type = Params.Type;
                    GParams.Unit = Params.Unit;
                    GParams.PCT = Params.PCT;
                    GParams.MainTax = Params.MainTax;
                    GParams.Cess = Params.Cess;
                    GParams.SpecialCess = Params.SpecialCess;
                    GParams.TaxIncluded = Params.TaxIncluded;
                    FieldValue PK = BatchGrid.GetCurrentFieldValue("ID");
                    // A row without an ID value raises a DataReadError, which the catch below
                    // shows like any other failure.
                    if (PK.Present)
                    {
                        // The cast expects the field value to hold an int.
                        GParams.ID = (int)PK.Value;
                        NewEditBatch window = new NewEditBatch();
                        window.Params = GParams;
                        window.Owner = this;
                        window.ShowDialog();
                        // Done is read only after ShowDialog returns. If the editor closes without
                        // setting it, the grid is left as it was.
                        if (GParams.Done)
                        {
                            // Refreshes the rows while keeping the current position, so edited
                            // rates appear without losing the selection.
                            BatchGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception classException)
                {
                    ExceptionMessage.ShowError(classException, this.Title);
                }
            }
            // Runs whether the edit was opened, skipped or failed.
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // The button takes the same path as the Enter key in the grid.
            EditRates();
        }
    }
}
