/*
 * Builds a goods movement report in a window backed by a report table named by `SQL.Movement`. On
 * load it creates that table and sets up the grid columns, with a quantity and an amount column
 * pair for each entry in `SQL.Documents`. A refresh empties the table and refills it with one row
 * per filtered goods record. `SQL.GetMovementsAsync` then fills the per-document figures and
 * `SQL.Totals`, and the opening and closing stock are written last. The shared fields `Location`,
 * `FilterProperties` and `InputXML` carry the user's choices from the location and filter dialogs
 * into the next refresh.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Dorleno;
using Dorleno.Funds;
using Dorleno.Locations;
using Dorleno.PropertySystem;
using Dorleno.OtherReports;

namespace Dorleno.FinancialReports
{
    public partial class GoodsMovement : Window
    {
        /// <summary>
        /// Created in `Window_Loaded`. `StartGrid` and `GetMovementsAsync` both read `Documents`,
        /// `Movement` and `Totals` from it, so it must exist before either runs.
        /// </summary>
        public GoodsMovementSQL SQL;
        /// <summary>
        /// Starts at the configured location. `Menu_Click` sets it to 0 for "All". The value is
        /// passed to `SQL.GetMovementsAsync` and to `ONEX.GETSTOCK` on each refresh.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// The property dialog output with the outer `&lt;Properties&gt;` tags removed, ready to
        /// embed in `ONEX.HAVEPROPERTIES`. An empty string means no property condition.
        /// </summary>
        public string FilterProperties = "";
        /// <summary>
        /// The full XML returned by the property dialog. It is handed back to the dialog next time
        /// so the previous selection is shown again.
        /// </summary>
        public string InputXML = "";

        public GoodsMovement()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Users without the `ChangeLocation` permission lose the location selector, so
            // `Location` keeps its initial value for them.
            if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
            {
                ChangeLocation.Visibility = Visibility.Collapsed;
            }

            // Must precede `StartGrid`, which builds its per-document columns from `SQL.Documents`
            // and binds the grid to `ONEX` plus `SQL.Movement`.
            SQL = new GoodsMovementSQL(Utility.GetReportTableName("A"));
            // Default period runs from the configured start date to the report date. Both can be
            // changed before pressing Refresh.
            From.OriginalDate = Settings.StartDate;
            To.OriginalDate = Utility.GetReportDate();
            // Stays null if `GetConnection` throws. `CloseConnection` in the `finally` block is
            // still called with it.
            SqlConnection Connection = null;

            try
            {
                AddContextMenu();
                Connection = ConnectionString.GetConnection();
                // Creates the report table before `StartGrid` binds the grid to it.
                SQL.CreateTable(Connection);
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        // -- WINDOW CLOSING - START

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// On "No" the window stays open and focus goes back to the grid, so keyboard navigation
        /// resumes there.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        // -- WINDOW CLOSING - END
        // -- GOODS LOCATION - START

        public void PushFocus()
        {
            MMGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The current location is sent as `Ret.ID` and the dialog writes its result back into the
        /// same `Ret` object. A cancelled dialog leaves `Location` untouched. The change affects
        /// only the next refresh; rows already shown are not reloaded.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue Ret = new ReturnValue();
            LocationSelection LAccess = new LocationSelection();

            Ret.ID = Location;
            LAccess.RetParams = Ret;
            LAccess.Owner = this;
            LAccess.ShowDialog();
            if (Ret.Cancelled == false)
            {
                SetLocation(Ret);
            }
        }

        /// <summary>
        /// Updates the field and its label only. No query is run until Refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both menu items share `Menu_Click` and are told apart by their `Tag` strings, "Select"
        /// and "All". The font name setting is converted to a `FontFamily` so the menu matches the
        /// window.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FFC = new FontFamilyConverter();
            ContextMenu CM = new ContextMenu();
            MenuItem MI;

            MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += Menu_Click;
            CM.Items.Add(MI);

            MI = new MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "All";
            MI.Click += Menu_Click;
            CM.Items.Add(MI);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" takes the "All" branch. The only other tag set in
            // `AddContextMenu` is "All".
            if ((string)(sender as MenuItem).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue Ret = new ReturnValue();
                // ID 0 stands for all locations and is passed unchanged to the movement and stock
                // queries.
                Ret.ID = 0;
                Ret.Name = "All";
                SetLocation(Ret);
            }
        }

        // -- GOODS LOCATION - END
        // -- FILTER - START

        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            // Only shows the filter panel. Its conditions are read later through
            // `Filter.GetFilter` inside `GetFilter`.
            Filter.Visibility = Visibility.Visible;
        }

        private void Filter_Goods(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // "Items" is the property set requested from the dialog. The previous `InputXML`
                // is sent so the dialog opens with the earlier choice.
                PropertyParams C = new PropertyParams("Items", InputXML);
                GetProperty Win = new GetProperty() { IOParams = C, Owner = this };

                Win.ShowDialog();
                InputXML = C.OutputXML;
                FilterProperties = C.OutputXML;
                // Stripping the wrapper tags turns, for example, `<Properties>X</Properties>` into
                // `X` before trimming.
                FilterProperties = FilterProperties.Replace("<Properties>", "");
                FilterProperties = FilterProperties.Replace("</Properties>", "");
                FilterProperties = FilterProperties.Trim();
            }
            catch (Exception ex)
            {
                // On any error both filter fields are cleared, so a half-read selection is not
                // applied at the next refresh.
                InputXML = "";
                FilterProperties = "";
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Joins up to three conditions with " AND " and returns an empty string when none apply.
        /// For example, with group 5, subgroups checked and a property filter set, it returns
        /// `(GOODSGROUP = 5 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5))) AND
        /// ONEX.HAVEPROPERTIES('G', ID, '...') = 'Y'`.
        /// </summary>
        public string GetFilter()
        {
            string SQLFilter = "";

            // SELECTED GROUP

            if (Groups.ID > 0)
            {
                // Only a group ID above 0 adds a group condition. With SubGroup checked, the plain
                // equality is replaced by one that also matches child groups.
                SQLFilter = "GOODSGROUP = " + Groups.ID.ToString();

                if (SubGroup.IsChecked == true)
                {
                    SQLFilter = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                }
            }

            // GOODS PROPERTIES

            if (!string.IsNullOrEmpty(FilterProperties))
            {
                // Adds " AND " only when an earlier condition exists, so the result never starts
                // with a connector.
                if (!string.IsNullOrEmpty(SQLFilter))
                {
                    SQLFilter += " AND ";
                }

                // Single quotes in the properties text are doubled so they stay inside the SQL
                // string literal.
                SQLFilter += "ONEX.HAVEPROPERTIES('G', ID, '" + FilterProperties.Replace("'", "''") + "') = 'Y'";
            }

            // The panel's own condition is appended exactly as returned.
            string StaticFilter = Filter.GetFilter();

            if (!string.IsNullOrEmpty(StaticFilter))
            {
                if (!string.IsNullOrEmpty(SQLFilter))
                {
                    SQLFilter += " AND ";
                }

                SQLFilter += StaticFilter;
            }

            return SQLFilter;
        }

        // -- FILTER - END
        // -- MOVEMENTS - START

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            GetMovementsAsync();
        }

        /// <summary>
        /// Runs in a fixed order. It checks the period, empties the table and inserts the base
        /// goods rows. It then fills the summarised figures, sets the footers and finally computes
        /// stock. The top panel is disabled while it runs and re-enabled in `finally`. It returns
        /// false if any step threw, after showing the error.
        /// </summary>
        public async Task<bool> GetMovementsAsync()
        {
            bool Success = false;

            TopPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;

            try
            {
                DateTime FromDate = From.Date.Value.Date.GetJustDate();
                DateTime ToDate = To.Date.Value.Date.GetJustDate();

                // A one-day period, where From equals To, is allowed. Only From after To is
                // rejected.
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command;

                // CLEAR

                Command = new SqlCommand("DELETE FROM ONEX." + SQL.Movement, Connection);
                // A timeout of 0 lets the command run without a time limit. The same `Command`
                // object is reused for the insert and the stock update, so the setting applies to
                // those too.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // BASE

                string SQLCommand = "INSERT INTO ONEX." + SQL.Movement + " (GOODS, NAME, CODE, UNIT, TYPE, MAINTAX) SELECT ID, NAME, CODE, UNIT, TYPE, MAINTAX FROM ONEX.GOODS";
                // The filter is evaluated against `ONEX.GOODS`, so only matching goods get a row.
                // Every later step works only on these rows.
                string Filter = GetFilter();

                if (!string.IsNullOrEmpty(Filter))
                {
                    SQLCommand += " WHERE " + Filter;
                }

                Command.CommandText = SQLCommand;
                await Command.ExecuteNonQueryAsync();

                // SUMMARIZED DATA

                await SQL.GetMovementsAsync(Connection, Location, FromDate, ToDate);

                // RECORD TOTAL FOOTERS

                foreach (Document DType in SQL.Documents)
                {
                    // Every document amount footer is first set to zero. Document types with no
                    // entry in `Totals` then show 0 instead of a value left from an earlier
                    // refresh.
                    string Column = DType.DType + "A";
                    MMGrid.GetColumn(Column).Footer = 0.ToString(Settings.Global.NumberFormat);
                }

                foreach (var Item in SQL.Totals)
                {
                    // `Totals` keys are grid field names. Their values overwrite the zeros set
                    // just above.
                    MMGrid.GetColumn(Item.Key).Footer = Item.Value.ToString(Settings.Global.NumberFormat);
                }

                // STOCK

                SQLCommand = "UPDATE ONEX." + SQL.Movement + " SET OSTOCK = ONEX.GETSTOCK (GOODS, 0, " + Location.ToString() + ", @ODATE), CSTOCK = ONEX.GETSTOCK (GOODS, 0, " + Location.ToString() + ", @CDATE); ";
                // Opening stock is taken at the day before From and closing stock at To. For
                // example, for the 10th to the 20th, opening stock is taken at the 9th and closing
                // stock at the 20th.
                Command.CommandText = SQLCommand;
                // The parameters are added once, and `Command` is not executed again afterwards,
                // so the names are not added twice.
                Command.Parameters.AddWithValue("@ODATE", FromDate.AddDays(-1));
                Command.Parameters.AddWithValue("@CDATE", ToDate);
                await Command.ExecuteNonQueryAsync();

                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Cleanup runs whether or not the steps succeeded, so the wait indicator stops and
                // the panel is usable again after an error.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
            }

            // Runs on failure as well. The grid is reloaded from whatever the table holds at that
            // point.
            MMGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            PushFocus();

            return Success;
        }

        // -- MOVEMENTS - END
        // -- GRID - START

        public void StartGrid()
        {
            // Each `FieldName` must match a column of the report table or a `Function` alias.
            // Columns with a `Function` are computed by that SQL expression under the alias equal
            // to their `FieldName`.
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // `Settings.GoodsSort` picks the sort column: "N" sorts by Name, "C" by Code. Any
            // other value marks neither column.
            if (Settings.GoodsSort == "N")
            {
                Column.IsSortColumn = true;
            }

            Column.FillGrid = true;
            MMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNITNAME";
            Column.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            MMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                Column.IsSortColumn = true;
            }

            MMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.IconBox, MMGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            MMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            MMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Op.Stock";
            Column.ToolTip = "Opening Stock";
            Column.Footer = "";
            Column.FieldName = "OSTOCK";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MMGrid.Columns.Add(Column);

            // Adds two columns per document type, with field names `DType` + "Q" and `DType` +
            // "A". The "A" names are the ones `GetMovementsAsync` sets footers on.
            foreach (Document DType in SQL.Documents)
            {
                Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = Document.GetColumnName(DType) + "-Q";
                Column.ToolTip = DType.Name + "\nQuantity";
                Column.Footer = "";
                Column.FieldName = DType.DType + "Q";
                Column.FormatString = Settings.Global.QuantityFormat;
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                MMGrid.Columns.Add(Column);

                Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = Document.GetColumnName(DType) + "-A";
                Column.ToolTip = DType.Name + "\nAmount";
                Column.Footer = "";
                Column.FieldName = DType.DType + "A";
                Column.FormatString = Settings.Global.NumberFormat;
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                MMGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Cl.Stock";
            Column.ToolTip = "Closing Stock";
            Column.Footer = "";
            Column.FieldName = "CSTOCK";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            // Hidden goods ID. `Trans_Click` reads it to open the ledger for the selected row.
            Column.FieldName = "GOODS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Hidden row key of the report table, used as the grid's primary key rather than the
            // goods ID.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MMGrid.Columns.Add(Column);

            // The grid browses the report table directly, so it shows the rows `GetMovementsAsync`
            // last wrote.
            MMGrid.BrowseData = new SQLBrowse(MMGrid, ConnectionString.Database, "ONEX." + SQL.Movement, null, null);
            MMGrid.Start();
        }

        // -- GRID - END
        // -- OPEN GOODS LEDGER - START

        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing but refocus when the grid is empty.
            if (MMGrid.HasRows())
            {
                try
                {
                    IOParams C = new IOParams();

                    // The period is read from the date controls now, so it can differ from the
                    // period of the last refresh if the dates were changed since.
                    C.From = From.Date.Value.Date.GetJustDate();
                    C.To = To.Date.Value.Date.GetJustDate();
                    C.Location = Location;
                    C.LocationName = LocationName.Text;

                    FieldValue FV = MMGrid.GetCurrentFieldValue("GOODS");

                    // A selected row without a `GOODS` value raises a read error instead of
                    // opening the ledger.
                    if (FV.Present)
                    {
                        C.Goods = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    GoodsLedger Win = new GoodsLedger() { Params = C, Owner = this };
                    Win.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }

        // -- OPEN GOODS LEDGER - END
    }
}
