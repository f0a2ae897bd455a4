/*
 * Shows a dialog in which the user picks one batch of a single goods item at one location, and
 * returns the choice through RetParams. Window_Loaded sets captions and checkbox states, then
 * StartGrid builds the columns and the browse source. Only after that does it set Started, which
 * lets the sort, filter, paint and key handlers act. GetBalance runs after each grid paint to show
 * the stock of the current row. Select reads ID and NAME from the current row, runs expiry and
 * stock checks for one kind of document, and clears Cancelled before closing; Auto_Batch does the
 * same with a batch created by a stored procedure. Row filters are kept as named where-clauses
 * ("GOODS", "EXPIRY", "NEGATIVE", "AT"), so each can be removed and added again on its own.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class BatchSelection : Window
    {
        /// <summary>
        /// Carries data both ways. Window_Loaded and StartGrid read the goods, unit, location and
        /// document context from it, so it must be set before the window loads. Select and
        /// Auto_Batch write ID, Name and Cancelled = false into it. Cancel leaves Cancelled as the
        /// caller set it.
        /// </summary>
        public ReturnValue RetParams { get; set; }
        /// <summary>
        /// Stays false until Window_Loaded has started the grid. SortChanged, Filter_Checked,
        /// GridAfterPaint and Window_PreviewKeyDown do nothing while it is false, because setting
        /// SelectedIndex and IsChecked during loading can raise their events before the grid
        /// exists.
        /// </summary>
        public bool Started;

        public BatchSelection()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The checkbox states are set from SubDocument before StartGrid runs, because StartGrid
        /// reads IsChecked to pick the filters in the first where set. Moving StartGrid above those
        /// lines would build the grid with the wrong filters.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "Select " + Settings.BatchCaption;
            this.AutoBatch.ToolTip = "Create a " + Settings.BatchCaption + "\nand select it automatically";
            this.SortOrder.ToolTip = "Sort " + Settings.BatchesCaption + " by (Key : F2)";
            this.Negative.ToolTip = "Include 0 or Negative Stock " + Settings.BatchesCaption + " (Key : F4)";
            this.Expired.ToolTip = "Include Expired " + Settings.BatchesCaption + " (Key : F3)";
            this.Expired.Content = "Expired " + Settings.BatchesCaption;
            this.NewButton.Content = "New " + Settings.BatchCaption;
            this.Goods.Text = this.RetParams.GoodsName;
            MeasurementUnit unit = MeasurementUnit.GetUnit(this.RetParams.Unit);
            this.LocationLabel.Text = InventoryLocation.GetLocation(this.RetParams.Location);
            // "N" maps to index 0 (sort by name), and any other value maps to index 1 (date sort).
            // StartGrid marks the matching column from the same setting, so the combo box and the
            // grid agree at start.
            this.SortOrder.SelectedIndex = (Settings.BatchSort == "N" ? 0 : 1);
            this.Expired.IsChecked = this.RetParams.SubDocument.ExpiredBatch;
            this.Negative.IsChecked = this.RetParams.SubDocument.NoStockBatch;
            // Creating a batch automatically is allowed only when the document's movement is "I".
            this.AutoBatch.IsEnabled = (this.RetParams.GenBox.Document.Movement == "I" ? true : false);

            // With batch fields on, the filter button is shown and shifted left to make room.
            // Otherwise it is hidden and the stock text moves into its space.
            if (Settings.BFields)
            {
                this.Filter.Margin = new Thickness(0, 0, 420, 0);
            }
            else
            {
                this.Filter.Visibility = Visibility.Hidden;
                this.StockText.Margin = new Thickness(0, 0, 180, 0);
            }
            this.SetHelp();
            try
            {
                // If building the grid throws, Invalidate is called and the error is shown.
                // Loading still goes on, so Started becomes true and GetBalance runs either way.
                this.StartGrid();
                if (this.RetParams.ID > 0)
                {
                    // When the caller passes an existing batch ID, the grid is moved to that row,
                    // so reopening the dialog lands on the batch picked last time.
                    this.BatchGrid.RepositionNew(this.RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // The attribute filter panel starts hidden; Filter_Down shows it.
            this.BAT.Visibility = Visibility.Hidden;
            this.Started = true;
            // Paints that happened during Start ran while Started was false, so the first balance
            // has to be fetched here.
            this.GetBalance();
            this.PushFocus();
        }

        private void SetHelp()
        {
            // The calls are nested, so read them from the inside out. A new TextBlock gets the F2
            // line, then a line break, the F3 line, another break and the F4 line. Only the F2
            // line uses ExtraLight weight.
            this.HelpBox.ToolTip = InlinesBuilder.AddText(InlinesBuilder.AddLineBreak(InlinesBuilder.AddText(InlinesBuilder.AddLineBreak(InlinesBuilder.AddText(new TextBlock(), "F2 : Change sorting order", FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 11, "Arial")), "F3 : Show expired batches also", FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11, "Arial")), "F4 : Show batches with zero or negative stock also", FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11, "Arial");
        }

        /// <summary>
        /// Switches the grid's sort column between NAME (index 0) and DATESORT (index 1), then
        /// reloads the grid with Reset.
        /// </summary>
        private void SortChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Started)
            {
                if (this.SortOrder.SelectedIndex == 0)
                {
                    this.BatchGrid.SetSortColumn("NAME");
                }
                else
                {
                    this.BatchGrid.SetSortColumn("DATESORT");
                }
                this.BatchGrid.Reset();
                this.PushFocus();
            }
        }

        /// <summary>
        /// Returns keyboard focus to the batch grid. Most actions in this window end with this
        /// call, after a dialog, a message box or a button click.
        /// </summary>
        public void PushFocus()
        {
            this.BatchGrid.Focus();
        }

        /// <summary>
        /// Columns are added in display order. Several of them are hidden but still added, because
        /// GetBalance and Select read CONVERSION, STOCK, EXPDATE and ID from the current row by
        /// field name.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "NAME";
            // Only one of NAME or DATESORT is marked as the sort column, chosen by BatchSort. A
            // value other than "N" or "E" marks neither of them.
            if (Settings.BatchSort == "N")
            {
                column.IsSortColumn = true;
            }
            column.FillGrid = true;
            this.BatchGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.Footer = "";
            column.FieldName = "CODE";
            this.BatchGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "M. Date";
            column.ToolTip = "Date of Manufacture";
            column.Footer = "";
            column.FieldName = "MANDATE";
            // MonthYear gives "MM-yyyy" and YearMonth gives "yyyy-MM". Any other format falls back
            // to the country's date format. The Expiry column below uses the same switch.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    column.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    column.FormatString = "yyyy-MM";
                    break;
                default:
                    column.FormatString = Settings.Country.DateFormat;
                    break;
            }
            // The column is only hidden, not left out, so the data stays in the row when the
            // setting is off.
            if (!Settings.UseManDate)
            {
                column.Hidden = true;
            }
            this.BatchGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Expiry";
            column.ToolTip = "Date of Expiry";
            column.Footer = "";
            column.FieldName = "EXPDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    column.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    column.FormatString = "yyyy-MM";
                    break;
                default:
                    column.FormatString = Settings.Country.DateFormat;
                    break;
            }
            // Select still reads EXPDATE for its expiry prompts even when this column is hidden.
            if (!Settings.UseExpiry)
            {
                column.Hidden = true;
            }
            this.BatchGrid.Columns.Add(column);

            // The sale rate column appears only in retail mode, and its header comes from the
            // configured rate name.
            if (Settings.Retail)
            {
                column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
                column.DataType = DGridDataType.Decimal;
                column.Header = Settings.SellingRates.SaleRateA;
                column.Footer = "";
                column.FieldName = "SRATEA";
                column.FormatString = Settings.Global.NumberFormat;
                column.HorizontalContentAlignment = HorizontalAlignment.Right;
                column.CoerceDecimal = Utility.CoerceDecimal;
                this.BatchGrid.Columns.Add(column);
            }

            // The price column is added only when MRP is enabled. It uses the same number format
            // and decimal coercion as the sale rate.
            if (Settings.MRP)
            {
                column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
                column.DataType = DGridDataType.Decimal;
                column.Header = "M.R.P.";
                column.ToolTip = "Maximum Retail Price";
                column.Footer = "";
                column.FieldName = "MRP";
                column.FormatString = Settings.Global.NumberFormat;
                column.HorizontalContentAlignment = HorizontalAlignment.Right;
                column.CoerceDecimal = Utility.CoerceDecimal;
                this.BatchGrid.Columns.Add(column);
            }

            column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "C.F.";
            column.Footer = "";
            column.ToolTip = "Conversion Factor";
            column.FieldName = "CONV";
            // The shown column is computed from the query: CONVERSION when it is above 0,
            // otherwise NULL, so a zero or negative factor shows blank. The raw value stays in the
            // hidden CONVERSION column below, and GetBalance divides by it.
            column.Function = "CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE NULL END AS CONV";
            column.FormatString = "F3";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            if (!Settings.VarCon)
            {
                column.Hidden = true;
            }
            this.BatchGrid.Columns.Add(column);

            // This hidden CONVERSION column is the one GetBalance reads. Zero there means the
            // stock has no sub-division.
            column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "C";
            column.Footer = "";
            column.FieldName = "CONVERSION";
            column.FormatString = "F3";
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.BatchGrid.Columns.Add(column);

            // Stays hidden because GetBalance shows the stock beside the grid. Select still reads
            // it for the zero-stock check, and the "STOCK > 0" filter tests this field.
            column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Stock";
            column.ToolTip = "Current Stock";
            column.Footer = "";
            column.FieldName = "STOCK";
            column.Width = 96;
            column.FormatString = Settings.Global.QuantityFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.Hidden = true;
            this.BatchGrid.Columns.Add(column);

            // The five free-text batch fields take their headers from settings and are added only
            // when BFields is on. The attribute filter panel is only usable in the same case.
            if (Settings.BFields)
            {
                column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
                column.DataType = DGridDataType.String;
                column.Header = Settings.BLength;
                column.Footer = "";
                column.FieldName = "BLENGTH";
                this.BatchGrid.Columns.Add(column);

                column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
                column.DataType = DGridDataType.String;
                column.Header = Settings.BWidth;
                column.Footer = "";
                column.FieldName = "BWIDTH";
                this.BatchGrid.Columns.Add(column);

                column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
                column.DataType = DGridDataType.String;
                column.Header = Settings.BHeight;
                column.Footer = "";
                column.FieldName = "BHEIGHT";
                this.BatchGrid.Columns.Add(column);

                column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
                column.DataType = DGridDataType.String;
                column.Header = Settings.BWeight;
                column.Footer = "";
                column.FieldName = "BWEIGHT";
                this.BatchGrid.Columns.Add(column);

                column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
                column.DataType = DGridDataType.String;
                column.Header = Settings.BVolume;
                column.Footer = "";
                column.FieldName = "BVOLUME";
                this.BatchGrid.Columns.Add(column);
            }

            // Holds the hidden key used when sorting by date. SortChanged switches to it when
            // SortOrder index 1 is chosen.
            column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
            column.DataType = DGridDataType.String;
            column.Header = "ED";
            column.Footer = "";
            column.FieldName = "DATESORT";
            if (Settings.BatchSort == "E")
            {
                column.IsSortColumn = true;
            }
            column.Hidden = true;
            this.BatchGrid.Columns.Add(column);

            // The primary key of the grid. RepositionNew finds a row by the string form of this
            // value, and Select, TrySelect and Properties_Click read it.
            column = new DGridColumn(DGridColumnType.TextBox, this.BatchGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.BatchGrid.Columns.Add(column);

            // Each dictionary key names a where-clause that AddWhere and RemoveWhere can target
            // later. The GOODS clause is never removed in this window.
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("GOODS", "GOODS  = " + this.RetParams.Goods.ToString());

            // The checkboxes mean "include". A filter is added only when its box is unchecked.
            if (this.Expired.IsChecked == false)
            {
                where.Add(this.GetExpiryFilter().Key, this.GetExpiryFilter().Value);
            }

            if (this.Negative.IsChecked == false)
            {
                where.Add(this.GetNegativeFilter().Key, this.GetNegativeFilter().Value);
            }
            // Rows come from ONEX.GETBATCHES, called with this goods ID and location ID, and then
            // narrowed by the where set above.
            this.BatchGrid.BrowseData = new SQLBrowse(this.BatchGrid, ConnectionString.Database, "ONEX.GETBATCHES(" + this.RetParams.Goods.ToString() + ", " + this.RetParams.Location.ToString() + ")", null, where);
            // Both hooks must be attached before Start, so the first paint and key press already
            // go through this window's code.
            this.BatchGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            this.BatchGrid.AfterPaintAction = new DGridAfterPaintAction(this.GridAfterPaint);
            this.BatchGrid.Start();
        }

        /// <summary>
        /// Runs after each repaint of the grid, so the stock shown beside it follows the current
        /// row as the user moves through the list.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (this.Started)
            {
                this.GetBalance();
            }
        }

        /// <summary>
        /// Shows the stock of the current batch from ONEX.GETCURRENTSTOCK, split into whole units
        /// and divisions when the batch has a conversion factor. The labels stay hidden when the
        /// grid has no rows or when any step throws.
        /// </summary>
        public void GetBalance()
        {
            bool gotbalance = false;
            if (this.BatchGrid.HasRows())
            {
                SqlConnection Conn = null;
                try
                {
                    int id = 0;
                    decimal conversion = 0;

                    // A missing ID or CONVERSION field throws DataReadError. The catch below shows
                    // it, and the labels are left hidden.
                    FieldValue retVal = this.BatchGrid.GetCurrentFieldValue("ID");
                    if (retVal.Present)
                    {
                        id = (int)retVal.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    retVal = this.BatchGrid.GetCurrentFieldValue("CONVERSION");
                    if (retVal.Present)
                    {
                        conversion = (decimal)retVal.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    decimal stock = 0, bal = 0, divisions = 0;
                    MeasurementUnit unit = MeasurementUnit.GetUnit(this.RetParams.Unit);
                    Conn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("SELECT ONEX.GETCURRENTSTOCK (@GOODS, @BATCH, @LOCATION)", Conn);
                    Cmd.Parameters.AddWithValue("@GOODS", this.RetParams.Goods);
                    Cmd.Parameters.AddWithValue("@BATCH", id);
                    Cmd.Parameters.AddWithValue("@LOCATION", this.RetParams.Location);
                    object obj = Cmd.ExecuteScalar();
                    // A NULL result leaves stock at 0.
                    if (obj != DBNull.Value)
                    {
                        stock = (decimal)obj;
                    }

                    // A conversion of zero means the stock has no sub-division. This branch also
                    // keeps the divisions below from ever dividing by zero.
                    if (conversion == decimal.Zero)
                    {
                        this.Stock.OriginalAmount = stock;
                        this.StockText.Text = unit.Unit;
                    }
                    else
                    {
                        // Gives the stock in whole units. Example: stock 25 with conversion 12
                        // gives 2.0833…
                        this.Stock.OriginalAmount = stock / conversion;
                        // Splits stock into whole units and a remainder. Example: stock 25 with
                        // conversion 12 gives bal 2 and divisions 1, so the text reads "2 unit 1
                        // division". The subtraction before dividing keeps bal whole. With
                        // negative stock, % keeps the sign of the dividend, so -25 gives bal -2
                        // and divisions -1.
                        bal = (stock - (stock % conversion)) / conversion;
                        divisions = (stock % conversion);
                        // The text shows the unit name, then the breakdown in brackets. The whole
                        // part is formatted with no decimals, and the remainder uses the quantity
                        // format.
                        this.StockText.Text = unit.Unit + " (" + bal.ToString("F0") + " " + unit.Unit + " " + divisions.ToString(Settings.Global.QuantityFormat) + " " + unit.Division + ")";
                    }
                    gotbalance = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
            }
            // gotbalance is true only when every step above succeeded. In all other cases the
            // caption, amount and text are hidden together.
            this.BCaption.Visibility = gotbalance ? Visibility.Visible : Visibility.Hidden;
            this.Stock.Visibility = gotbalance ? Visibility.Visible : Visibility.Hidden;
            this.StockText.Visibility = gotbalance ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Keeps only batches whose expiry date is set and falls strictly after the document date,
        /// not today's date. So while Expired is unchecked, batches without an expiry date are left
        /// out as well.
        /// </summary>
        public KeyValuePair<string, string> GetExpiryFilter()
        {
            return new KeyValuePair<string, string>("EXPIRY", "EXPDATE IS NOT NULL AND EXPDATE > '" + this.RetParams.GenBox.DocDate.Date.Value.GetJustDateSQL() + "'");
        }

        public KeyValuePair<string, string> GetNegativeFilter()
        {
            // Hides batches whose STOCK value from the browse source is zero or negative.
            return new KeyValuePair<string, string>("NEGATIVE", "STOCK > 0");
        }

        /// <summary>
        /// Both named filters are removed first and then added again from the current checkbox
        /// states. A toggle of either box therefore leaves exactly the intended set, with no
        /// duplicate keys.
        /// </summary>
        private void Filter_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                this.BatchGrid.RemoveWhere(this.GetExpiryFilter().Key, true);
                this.BatchGrid.RemoveWhere(this.GetNegativeFilter().Key, true);

                if (this.Expired.IsChecked == false)
                {
                    this.BatchGrid.AddWhere(this.GetExpiryFilter().Key, this.GetExpiryFilter().Value);
                }

                if (this.Negative.IsChecked == false)
                {
                    this.BatchGrid.AddWhere(this.GetNegativeFilter().Key, this.GetNegativeFilter().Value);
                }
                this.BatchGrid.Reset();
                this.PushFocus();
            }
        }

        /// <summary>
        /// Key hook for the grid. Enter selects and Escape cancels. F2 to F4 toggle the same
        /// controls the user can click, so the controls' own change handlers reload the grid. It
        /// returns true only for these five keys.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool result = false;
            switch (Key)
            {
                case Key.Return:
                    this.Select();
                    result = true;
                    break;
                case Key.Escape:
                    this.Cancel();
                    result = true;
                    break;
                case Key.F2:
                    this.SortOrder.SelectedIndex = (this.SortOrder.SelectedIndex == 0 ? 1 : 0);
                    result = true;
                    break;
                case Key.F3:
                    this.Expired.IsChecked = !this.Expired.IsChecked.GetValueOrDefault();
                    result = true;
                    break;
                case Key.F4:
                    this.Negative.IsChecked = !this.Negative.IsChecked.GetValueOrDefault();
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Select can end three ways. The user confirms and the window closes with Cancelled false.
        /// The user declines a prompt and the window stays open. Or an error is shown and the
        /// window stays open.
        /// </summary>
        private void Select()
        {
            // Needs a valid window and at least one row. Otherwise nothing happens.
            if (this.IsValid() && this.BatchGrid.HasRows())
            {
                bool selected = true;
                try
                {
                    FieldValue colval = this.BatchGrid.GetCurrentFieldValue("ID");
                    if (colval.Present)
                    {
                        // ID and Name are written before the checks run. If the user then
                        // declines, they stay written, but Cancelled is not cleared.
                        this.RetParams.ID = (int)colval.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    colval = this.BatchGrid.GetCurrentFieldValue("NAME");
                    if (colval.Present)
                    {
                        this.RetParams.Name = (string)colval.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The expiry and stock checks run only for a new outward document in the
                    // Regular class, dated today, on a document type that affects balance. Every
                    // other case selects without prompting.
                    if (this.RetParams.GenBox.Mode == DocumentEditMode.New && this.RetParams.GenBox.DocumentClass == DocumentClass.Regular && this.RetParams.GenBox.Document.Movement == "O" && this.RetParams.GenBox.DocDate.Date.Value == Settings.Today && this.RetParams.GenBox.Document.Balance == "Y")
                    {
                        // A missing EXPDATE field throws DataReadError. A NULL expiry skips the
                        // expiry prompts altogether.
                        colval = this.BatchGrid.GetCurrentFieldValue("EXPDATE");
                        if (colval.Present)
                        {
                            if (colval.Value != DBNull.Value)
                            {
                                DateTime exp = (DateTime)colval.Value;
                                // A batch that expires on or before the document date counts as
                                // expired and needs explicit confirmation.
                                if (exp <= this.RetParams.GenBox.DocDate.Date.Value)
                                {
                                    if (AlertBox.MessageBoxEx(this.RetParams.Name + "\nExpired Batch !\nAre you sure you want to select it ?", "Expired Batch", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    {
                                        selected = false;
                                    }
                                }
                                else
                                {
                                    // ts.Days counts whole days. Example: expiry 10 days after the
                                    // document date with ExpiryStop 15 gives the prompt.
                                    // ExpiryStop is tested first, then ExpiryWarn, and a value of
                                    // 0 turns either test off.
                                    TimeSpan ts = exp - this.RetParams.GenBox.DocDate.Date.Value;
                                    if (this.RetParams.SubDocument.ExpiryStop > 0 && ts.Days <= this.RetParams.SubDocument.ExpiryStop)
                                    {
                                        if (AlertBox.MessageBoxEx(this.RetParams.Name + "\nBatch will expire in " + ts.Days.ToString() + " days !\nSelect anyway ?", "Expiry", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                        {
                                            selected = false;
                                        }
                                    }
                                    else if (this.RetParams.SubDocument.ExpiryWarn > 0 && ts.Days <= this.RetParams.SubDocument.ExpiryWarn)
                                    {
                                        if (AlertBox.MessageBoxEx(this.RetParams.Name + "\nBatch will expire in " + ts.Days.ToString() + " days !\nSelect anyway ?", "Expiry", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                        {
                                            selected = false;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        // Runs only if the expiry checks have not already stopped selection. When
                        // the sub-document's Negative is "N", a batch whose row STOCK is zero,
                        // negative or NULL is refused. The throw is caught below and shown as an
                        // error, and the window stays open.
                        if (selected && this.RetParams.SubDocument.Negative == "N")
                        {
                            colval = this.BatchGrid.GetCurrentFieldValue("STOCK");
                            if (colval.Present)
                            {
                                decimal stock = 0;
                                if (colval.Value != DBNull.Value)
                                {
                                    stock = (decimal)colval.Value;
                                }
                                if (stock <= decimal.Zero)
                                {
                                    throw new DorlenoException(this.RetParams.Name + "\nCurrent stock is zero or negative !\nCan not select.");
                                }
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }
                        }
                    }

                    // Closing happens only when every applicable prompt was confirmed.
                    if (selected)
                    {
                        this.RetParams.Cancelled = false;
                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Closes without touching RetParams, so the caller sees whatever Cancelled value it set
        /// before opening.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel();
        }

        /// <summary>
        /// Focus goes back to the grid for the case where Select left the window open.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            this.Select();
            this.PushFocus();
        }

        /// <summary>
        /// Selects automatically only when AutoSelect is on and the current row is the given batch.
        /// After a reposition, that confirms the new batch was actually found.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && this.IsValid() && this.BatchGrid.HasRows())
            {
                try
                {
                    FieldValue colval = this.BatchGrid.GetCurrentFieldValue("ID");
                    if (colval.Present && (int)colval.Value == ID)
                    {
                        this.Select();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Opens the property editor for the current batch. It passes the batch's name, ID and
        /// goods, the literal "B" and 0.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.BatchGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    string name = "";
                    FieldValue retVal = this.BatchGrid.GetCurrentFieldValue("ID");
                    if (retVal.Present)
                    {
                        ID = (int)retVal.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    retVal = this.BatchGrid.GetCurrentFieldValue("NAME");
                    if (retVal.Present)
                    {
                        name = (string)retVal.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    PropertyParams Params = new PropertyParams(name, "B", ID, this.RetParams.Goods, 0);
                    Params.Name = name;
                    Params.ReadProperties();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            this.PushFocus();
        }

        /// <summary>
        /// Handles F2 to F4 and Escape at window level before the focused control sees them. Enter
        /// is not handled here, so it reaches the grid's ProcessKey. Only these four keys are
        /// marked handled.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.Started)
            {
                bool handled = false;
                switch (e.Key)
                {
                    case Key.F2:
                        this.SortOrder.SelectedIndex = (this.SortOrder.SelectedIndex == 0 ? 1 : 0);
                        handled = true;
                        break;
                    case Key.F3:
                        this.Expired.IsChecked = !this.Expired.IsChecked.GetValueOrDefault();
                        handled = true;
                        break;
                    case Key.F4:
                        this.Negative.IsChecked = !this.Negative.IsChecked.GetValueOrDefault();
                        handled = true;
                        break;
                    case Key.Escape:
                        this.Cancel();
                        handled = true;
                        break;
                }
                e.Handled = handled;
            }
        }

        /// <summary>
        /// After confirmation, ONEX.GENERATEBATCH creates a batch for this goods item using the
        /// session's operator, session and Settings.Location. Its output ID and name (up to 30
        /// characters) go into RetParams. On success the window closes at once, with no expiry or
        /// stock checks. Otherwise focus returns to the grid.
        /// </summary>
        private void Auto_Batch(object sender, MouseButtonEventArgs e)
        {
            bool proceed = false;
            if (AlertBox.MessageBoxEx("Create a new " + Settings.BatchCaption + "\nand select it automatically ?", "Create " + Settings.BatchCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SqlConnection Conn = null;
                try
                {
                    Conn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.GENERATEBATCH @OPERATOR, @SESSION, @LOCATION, @GOODS, @NID OUTPUT, @NAME OUTPUT; ", Conn);
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Cmd.Parameters.AddWithValue("@GOODS", this.RetParams.Goods);
                    Cmd.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                    Cmd.Parameters["@NID"].Direction = System.Data.ParameterDirection.Output;
                    Cmd.Parameters.Add("@NAME", System.Data.SqlDbType.VarChar, 30);
                    Cmd.Parameters["@NAME"].Direction = System.Data.ParameterDirection.Output;
                    Cmd.ExecuteNonQuery();
                    // A NULL output would make these casts throw. The catch then leaves proceed
                    // false, but if only the NAME cast fails, ID has already been written.
                    this.RetParams.ID = (int)Cmd.Parameters["@NID"].Value;
                    this.RetParams.Name = (string)Cmd.Parameters["@NAME"].Value;
                    this.RetParams.Cancelled = false;
                    proceed = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
            }
            if (proceed)
            {
                this.Close();
            }
            else
            {
                this.PushFocus();
            }
        }

        /// <summary>
        /// Opens the batch list dialog in new-batch mode, with goods, unit and tax details copied
        /// from RetParams. When it reports a new LastID, the grid moves to that batch and TrySelect
        /// may pick it. Otherwise the grid refreshes in place.
        /// </summary>
        private void New_Batch_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();
                    Params.Goods = this.RetParams.Goods;
                    Params.Name = this.RetParams.GoodsName;
                    Params.Unit = this.RetParams.Unit;
                    Params.PCT = this.RetParams.PCT;
                    Params.Type = this.RetParams.Type;
                    Params.MainTax = this.RetParams.MainTax;
                    Params.Cess = this.RetParams.Cess;
                    Params.SpecialCess = this.RetParams.SpecialCess;
                    Params.TaxIncluded = this.RetParams.TaxIncluded;
                    Params.IsNew = true;

                    BatchList BL = new BatchList();
                    BL.AutoSelect = Settings.AutoSelect;
                    BL.Params = Params;
                    BL.Owner = this;
                    BL.ShowDialog();
                    if (BL.LastID > 0)
                    {
                        this.BatchGrid.RepositionNew(BL.LastID.ToString());
                        this.TrySelect(BL.LastID);
                    }
                    else
                    {
                        this.BatchGrid.RepositionRefresh();
                    }

                    // An empty result after repositioning is reloaded with Reset.
                    if (!this.BatchGrid.HasRows())
                    {
                        this.BatchGrid.Reset();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            this.PushFocus();
        }

        /// <summary>
        /// Runs when the attribute panel is applied. It enables MainPanel again and hides the
        /// panel. A non-empty filter replaces the "AT" clause and an empty one removes it; the grid
        /// then reloads.
        /// </summary>
        private void BAT_Attribute(object sender, RoutedEventArgs e)
        {
            this.MainPanel.IsEnabled = true;
            this.BAT.Visibility = Visibility.Hidden;
            if (!String.IsNullOrEmpty(this.BAT.GetFilter()))
            {
                this.BatchGrid.AddWhere("AT", this.BAT.GetFilter());
            }
            else
            {
                this.BatchGrid.RemoveWhere("AT", true);
            }
            this.BatchGrid.Reset();
            this.PushFocus();
        }

        /// <summary>
        /// Shows the attribute panel and disables MainPanel, so the grid can't be used until
        /// BAT_Attribute enables it again. Focus starts in the BLength field.
        /// </summary>
        private void Filter_Down(object sender, MouseButtonEventArgs e)
        {
            this.BAT.Visibility = Visibility.Visible;
            this.MainPanel.IsEnabled = false;
            this.BAT.BLength.Focus();
        }
    }
}
