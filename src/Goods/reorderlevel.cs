/*
 * Lets staff browse goods at the current location, edit stock levels for an item or for one of its
 * batches, keep reorder formulas, and recompute reorder levels from past stock movement. On load,
 * a scratch table named by TableName is dropped and recreated, and two grids are built: ROGrid
 * lists goods, and ROBGrid lists the batches of whichever item Goods holds. The fields Goods,
 * GoodsName, Batch, BatchName and Conversion carry the current selection from a button handler to
 * the loader GetROData and on to the saver SaveROSGoods, so they must be set before those run.
 * Overlay panels sit over GridPanel, which stays disabled while one is open. ROCalculateAsync
 * fills the scratch table, evaluates each item's formula through GetQuantityAsync, and sends every
 * result in one table-valued call.
 */
#pragma warning disable CS0618
using System;
using System.Data;
using System.Data.Common;

using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for ReOrderLevel.xaml
    /// </summary>
    public partial class ReOrderLevel : Window
    {

        public ReOrderLevel()
        {
            InitializeComponent();

            // Window settings are applied after InitializeComponent, so the named XAML elements
            // already exist when they are touched.
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Name of this window's scratch table in the ONEX schema. Window_Loaded recreates it,
        /// ROCalculateAsync refills it, and GetQuantityAsync sums from it.
        /// </summary>
        private string TableName = Utility.GetReportTableName("A");
        /// <summary>
        /// Display names of the item and batch being edited. They appear in captions and save
        /// messages and are cleared together with Goods and Batch.
        /// </summary>
        private string GoodsName = "";
        private string BatchName = "";

        /// <summary>
        /// ID of the selected item, where 0 means none. GetData, GetROData, SaveROSGoods and the
        /// batch grid's column expressions all read it, so a handler must set it before reaching
        /// any of them.
        /// </summary>
        private int Goods;
        /// <summary>
        /// ID of the selected batch, where 0 means item-level values. GetROData and SaveROSGoods
        /// load and store the level row for exactly this batch, and GetROData refuses 0 for items
        /// whose levels are kept per batch.
        /// </summary>
        private int Batch;
        /// <summary>
        /// Number of smaller units per larger unit for the item or batch being edited. It is set
        /// only by a successful GetROData, and 0 means levels are entered in a single box.
        /// </summary>
        private decimal Conversion;

        /// <summary>
        /// Set as the last step of Window_Loaded. The change handlers check it so that events
        /// raised while the window is still being built cannot reset grids that do not exist yet;
        /// setting SortOrder on load is one such event.
        /// </summary>
        private bool Started;


        /// <summary>
        /// Prepares the window once: it picks the sort order from settings, recreates the scratch
        /// table, builds both grids, hides every overlay and only then sets Started. If a database
        /// step fails, the error is shown, but the overlays are still hidden and Started is still
        /// set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;

            // Index 0 is Name and 1 is Code. Started is still false here, so the SelectionChanged
            // this raises does nothing.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

            try
            {
                // The seasonal factor starts at 1. ROCalculateAsync refuses any value of 0 or
                // below.
                SFactor.OriginalAmount = 1;
                Connection = ConnectionString.GetConnection();
                // Any leftover copy of the scratch table is dropped first, so the CREATE below
                // cannot fail on an existing table.
                DbCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
                // In SqlClient, a CommandTimeout of 0 means the command waits without a limit.
                Command.CommandTimeout = 0;
                Command.ExecuteNonQuery();

                // The same command object is reused with new text, and the connection stays open
                // until the finally block closes it.
                Command.CommandText = TableSql();
                Command.ExecuteNonQuery();
                // Both grids are built while the connection is open. The batch grid starts with
                // Goods still 0.
                StartGrid();
                StartROBGrid();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Every overlay starts hidden. The buttons that open an overlay disable GridPanel, and
            // the overlay's close path re-enables it.
            ROBox.Visibility = Visibility.Hidden;
            Filter.Visibility = Visibility.Hidden;
            ROBorder.Visibility = Visibility.Hidden;
            SafetyBorder.Visibility = Visibility.Hidden;
            BBorder.Visibility = Visibility.Hidden;

            PushFocus();

            Started = true;
        }

        /// <summary>
        /// Column order matters here. ROCalculateAsync inserts with SELECT * and no column list, so
        /// the function that feeds this table must return the same number of columns in this order.
        /// GetQuantityAsync later reads GOODS, BATCH, DOCUMENT, INWARDS and OUTWARDS from it.
        /// </summary>
        public string TableSql()
        {
            return "CREATE TABLE ONEX." + TableName + " (LOCATION INT DEFAULT 0, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, DOCUMENT INT DEFAULT 0, ACCOUNT INT DEFAULT 0, INWARDS DECIMAL(18,4) DEFAULT 0, OUTWARDS DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0, COST DECIMAL(18,4) DEFAULT 0, MARGIN DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Disables the whole window and shows the wait message during database work. StopWait must
        /// follow in a finally block, or the window stays disabled after an error.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Message.Visibility = Visibility.Hidden;
            Wait.StopWait();
            IsEnabled = true;
        }

        /// <summary>
        /// Defines the item grid's columns. Function holds the SQL select expression for a column
        /// and FieldName the name its value is read back by, so the two must agree for
        /// GetCurrentFieldValue to find the value. Settings.Location is written into the SQL text
        /// here, so the level columns show the location that was current when the window loaded.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Only one of NAME and CODE is marked as the sort column, matching the SortOrder index
            // set in Window_Loaded.
            if (Settings.GoodsSort == "N")
                Column.IsSortColumn = true;
            Column.FillGrid = true;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
                Column.IsSortColumn = true;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.IconBox, ROGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            // Turns the TYPE letter into an icon key. Any letter other than G or S shows 'None'.
            Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ROGrid);
            Column.Header = "B";
            Column.ToolTip = "Use Batches";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            // Checkbox columns treat only 'Y' as checked. 'N' and any other value show unchecked.
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ROGrid);
            Column.Header = "S";
            Column.ToolTip = "Serial Numbered";
            Column.Footer = "";
            Column.FieldName = "ITEM";
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "HSN";
            Column.ToolTip = "HSN or SAC";
            Column.Footer = "";
            Column.FieldName = "HSNNAME";
            Column.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            // The header is the tax system's name taken from global settings, so it changes with
            // the configured system.
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ROGrid);
            Column.Header = "I";
            Column.ToolTip = "Included in\nInventory Value";
            Column.Footer = "";
            Column.FieldName = "INVENTORY";
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Category";
            Column.Footer = "";
            Column.FieldName = "GNAME";
            Column.Function = "ONEX.GETGOODSGROUP (GOODSGROUP)";
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Company";
            Column.ToolTip = "Manufacturer";
            Column.Footer = "";
            Column.FieldName = "MNAME";
            Column.Function = "ONEX.GETGOODSSHORTCOMPANY (ID) AS MNAME";
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ROGrid);
            Column.Header = "V";
            Column.Footer = "";
            Column.ToolTip = "Variable\nConversion Factor";
            Column.FieldName = "VARCON";
            // Items not kept in batches always show 'N' without calling ONEX.VARCON. GetROData
            // uses the same expression.
            Column.Function = "IIF(BATCH = 'N', 'N', ONEX.VARCON(ID)) AS VARCON";
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNITNAME";
            Column.Function = "ONEX.GETUNIT (UNIT, 'U')";
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ROGrid);
            Column.Header = "R";
            Column.ToolTip = "Reorder Level\nfor " + Settings.BatchesCaption + " only";
            Column.Footer = "";
            // GridAfterPaint reads this flag and enables the Batches button only when it is 'Y'.
            Column.FieldName = "BREORDER";
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ROGrid);
            Column.Header = "M";
            Column.ToolTip = "Reorder Level\nSaved Manually";
            Column.Footer = "";
            Column.FieldName = "REOM";
            // The final argument 0 is the batch, so this column and the level columns below show
            // item-level values. The batch grid passes each row's own ID in that place.
            Column.Function = "ONEX.GETREOMANUAL(" + Settings.Location.ToString() + ", ID, 0) AS REOM";
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Reorder";
            Column.Footer = "";
            Column.ToolTip = "Reorder Level";
            Column.FieldName = "ROL";
            Column.FormatString = Settings.Global.QuantityFormat;
            // 'R', 'S' and 'N' select the reorder, safety and minimum levels, as the headers of
            // these three columns show.
            Column.Function = "ONEX.GETREO('R', 'U', " + Settings.Location.ToString() + ", ID, 0) AS ROL";
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Lead";
            Column.ToolTip = "Lead Time in Days";
            Column.Footer = "";
            Column.FieldName = "REOL";
            Column.Function = "ONEX.GETREOLEAD(" + Settings.Location.ToString() + ", ID, 0) AS REOL";
            Column.CoerceInteger = Utility.CoerceInteger;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Safety";
            Column.Footer = "";
            Column.ToolTip = "Safety Level";
            Column.FieldName = "SOL";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.Function = "ONEX.GETREO('S', 'U', " + Settings.Location.ToString() + ", ID, 0) AS SOL";
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Minimum";
            Column.Footer = "";
            Column.ToolTip = "Minimum Level";
            Column.FieldName = "NOL";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.Function = "ONEX.GETREO('N', 'U', " + Settings.Location.ToString() + ", ID, 0) AS NOL";
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Hidden primary key. Every button handler reads the selected item's ID from this
            // field.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            Column.FieldName = "GOODSGROUP";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "UNIT";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "PCT";
            Column.Footer = "";
            Column.FieldName = "PRICETABLE";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.Footer = "";
            Column.FieldName = "TYPE";
            Column.Hidden = true;
            ROGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Div";
            Column.Footer = "";
            Column.FieldName = "DIVISION";
            Column.Function = "ONEX.GETUNIT (UNIT, 'D')";
            Column.Hidden = true;
            ROGrid.Columns.Add(Column);

            // The grid browses ONEX.GOODS. The after-paint and key hooks are attached before
            // Start, so the first paint already sets the Batches button.
            ROGrid.BrowseData = new SQLBrowse(ROGrid, ConnectionString.Database, "ONEX.GOODS");
            ROGrid.AfterPaintAction = GridAfterPaint;
            ROGrid.ProcessKey = ProcessKey;
            ROGrid.Start();
        }

        /// <summary>
        /// Runs after every repaint of ROGrid and keeps the Batches button in step with the current
        /// row. The button is enabled only when BREORDER is 'Y', and disabled for any other value
        /// or when the grid is empty. A missing field is reported as a read error instead of
        /// leaving the button in its previous state.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (ROGrid.HasRows())
                try
                {
                    FieldValue Value = ROGrid.GetCurrentFieldValue("BREORDER");

                    if (Value.Present)
                    {
                        if ((string)Value.Value == "Y")
                            BButton.IsEnabled = true;
                        else
                            BButton.IsEnabled = false;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            else
            {
                BButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// F2 flips SortOrder between Name and Code. The SelectionChanged this raises runs
        /// Sort_Changed, which re-sorts and reloads the grid. Returning false leaves every other
        /// key to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;

            int Column = ROGrid.ActiveColumns[ROGrid.CurrentColumn];

            if (Key == Key.F2)
            {
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                Handled = true;
            }

            return Handled;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Rebuilds the category condition, stored under the key "GG". An ID above 0 filters to
        /// that category, widened through ONEX.GOODSGROUPCHILDREN when Include Subcategories is
        /// ticked. For example, ID 7 with the box ticked gives (GOODSGROUP = 7 OR GOODSGROUP IN
        /// (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7))). An ID of 0 or below removes the condition.
        /// </summary>
        public void SetFilter()
        {           
            // Skipped until the grid exists, because Started is set only at the end of
            // Window_Loaded.
            if (Started)
            {                
                if (Groups.ID > 0)
                {
                    string Filter = "GOODSGROUP = " + Groups.ID.ToString();

                    if ((bool)SubGroup.IsChecked)
                        Filter = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";

                    ROGrid.AddWhere("GG", Filter);
                }
                else
                {
                    ROGrid.RemoveWhere("GG", true);
                }

                // Reset reloads the rows, so the changed condition takes effect at once.
                ROGrid.Reset();

                PushFocus();
            }
        }

        private void Subgroup_Checked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void Subgroup_Unchecked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies the condition from the GoodsFilter panel under its own key "GF", separate from
        /// the category key. An empty string from the panel removes that condition.
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string Filter = this.Filter.GetFilter();

            if (string.IsNullOrEmpty(Filter))
                ROGrid.RemoveWhere("GF", true);
            else
                ROGrid.AddWhere("GF", Filter);

            ROGrid.Reset();

            PushFocus();
        }

        /// <summary>
        /// Index 0 sorts by NAME and any other index by CODE, then the grid reloads. The Started
        /// check ignores the change made during load.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {

                if (SortOrder.SelectedIndex == 0)
                    ROGrid.SetSortColumn("NAME");
                else
                    ROGrid.SetSortColumn("CODE");

                ROGrid.Reset();
                PushFocus();
            }
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {

            ROGrid.Focus();
        }

        public void PushBatchFocus()
        {
            ROBGrid.Focus();
        }

        /// <summary>
        /// Opens ROBox for the global formula. Clearing the selection and passing 0 as the item
        /// makes ReOrder_Click send the result to SaveROGlobal. The box is primed with the formula
        /// and transactions cached in Settings, and the grid stays disabled until ReOrder_Click
        /// re-enables it.
        /// </summary>
        private void RO_Settings(object sender, RoutedEventArgs e)
        {
            Goods = 0;
            GoodsName = "";
            Batch = 0;
            BatchName = "";
            ROBox.SetFormula(Settings.ROFormula);
            ROBox.SetTransactions(Settings.ROTrans);
            ROBox.InitBox(0, "", false, false);
            GridPanel.IsEnabled = false;
        }


        /// <summary>
        /// Ends an ROBox session. The grid is re-enabled whether or not the box was cancelled, and
        /// only a confirmed box is saved: globally when ROBox.Goods is 0, and for that item
        /// otherwise.
        /// </summary>
        private void ReOrder_Click(object sender, RoutedEventArgs e)
        {
            GridPanel.IsEnabled = true;

            if (!ROBox.IsCancelled)
            {
                if (ROBox.Goods == 0)
                    SaveROGlobal();
                else
                    SaveROGoods();
            }

            PushFocus();
        }

        /// <summary>
        /// Saves the location-wide formula, transaction list and default lead time through
        /// ONEX.ROSETTINGS. It then copies them into Settings, so later calculations and
        /// RO_Settings see the new values without rereading them. Settings changes only after the
        /// procedure succeeds, so a failure leaves the cache matching the database.
        /// </summary>
        private void SaveROGlobal()
        {
            bool OK = false;
            SqlConnection Connection = null;

            try
            {
                // The text passes through Utility.GetValidatedSQLText and is trimmed, so a box
                // holding only spaces counts as empty in the check below.
                string ROFormula = Utility.GetValidatedSQLText(ROBox.GetFormula()).Trim();
                string ROTrans = Utility.GetValidatedSQLText(ROBox.GetTransactions()).Trim();

                // Formula and transactions must both be filled or both be empty. For example, a
                // formula with no transaction list is refused before any connection opens.
                if ((ROFormula.Length > 0 && ROTrans.Length == 0) || (ROFormula.Length == 0 && ROTrans.Length > 0))
                {
                    throw new DorlenoException("Invalid formula\nor list of transactions !");
                }

                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("EXEC ONEX.ROSETTINGS @OPERATOR, @SESSION, @ROFORMULA, @DLEADTIME, @ROTRANS; ", Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ROFORMULA", ROFormula);
                Command.Parameters.AddWithValue("@DLEADTIME", ROBox.GetLeadTime());
                Command.Parameters.AddWithValue("@ROTRANS", ROTrans);
                Command.ExecuteNonQuery();

                // These cached values are what ROCalculateAsync falls back on for items that have
                // no formula of their own.
                Settings.ROFormula = ROFormula;
                Settings.DLeadTime = ROBox.GetLeadTime();
                Settings.ROTrans = ROTrans;

                OK = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // The confirmation appears only after the connection has been closed, so the message
            // box never keeps it open.
            if (OK)
                AlertBox.MessageBoxEx("Saved global reorder settings !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);

            PushFocus();
        }

        /// <summary>
        /// Saves one item's own formula and transaction list at the current location through
        /// ONEX.REOFORMULA, with BREORDER taken from ROBox.IsBatch(). It applies the same
        /// both-or-neither rule as SaveROGlobal. The item grid is refreshed only after a successful
        /// save.
        /// </summary>
        private void SaveROGoods()
        {
            if (this.IsValid())
            {
                bool OK = false;
                SqlConnection Connection = null;

                try
                {

                    string ROFormula = Utility.GetValidatedSQLText(ROBox.GetFormula()).Trim();
                    string ROTrans = Utility.GetValidatedSQLText(ROBox.GetTransactions()).Trim();
                    // 'Y' makes the item keep its levels per batch. GetROData then refuses
                    // item-level editing for it, and GridAfterPaint enables the Batches button.
                    string BReorder = ROBox.IsBatch() ? "Y" : "N";

                    if ((ROFormula.Length > 0 && ROTrans.Length == 0) || (ROFormula.Length == 0 && ROTrans.Length > 0))
                    {
                        throw new DorlenoException("Invalid formula\nor list of transactions !");
                    }

                    Connection = ConnectionString.GetConnection();

                    SqlCommand Command = new SqlCommand("EXEC ONEX.REOFORMULA @OPERATOR, @SESSION, @LOCATION, @GOODS, @ROFORMULA, @ROTRANS, @BREORDER; ", Connection);

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    // The item comes from ROBox.Goods, which InitBox set in Formula_Click, not
                    // from the Goods field.
                    Command.Parameters.AddWithValue("@GOODS", ROBox.Goods);
                    Command.Parameters.AddWithValue("@ROFORMULA", ROFormula);
                    Command.Parameters.AddWithValue("@ROTRANS", ROTrans);
                    Command.Parameters.AddWithValue("@BREORDER", BReorder);
                    Command.ExecuteNonQuery();

                    OK = true;
                }
                catch (Exception Ex)
                {
                    OK = false;
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (OK)
                {
                    AlertBox.MessageBoxEx(ROBox.GoodsName + "\nSaved reorder settings !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
                    ROGrid.RepositionRefresh();
                }

                PushFocus();
            }
        }

        /// <summary>
        /// Opens ROBox for the current row's item. It reads ID, NAME, BREORDER and BATCH from the
        /// row and stops with a read error if any is missing. It then loads any stored formula
        /// through GetData and opens the box only if that load succeeded. With no stored formula,
        /// the box opens with empty text.
        /// </summary>
        private void Formula_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ROGrid.HasRows())
                try
                {
                    Goods = 0;
                    GoodsName = "";
                    Batch = 0;
                    BatchName = "";
                    bool BReorder = false;
                    bool VarConv = false;

                    FieldValue Field = ROGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                    {
                        Goods = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = ROGrid.GetCurrentFieldValue("NAME");

                    if (Field.Present)
                    {
                        GoodsName = (string)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = ROGrid.GetCurrentFieldValue("BREORDER");
                    if (Field.Present)
                    {
                        BReorder = (string)Field.Value == "Y" ? true : false;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = ROGrid.GetCurrentFieldValue("BATCH");
                    if (Field.Present)
                    {
                        // The row's BATCH flag is what becomes the fourth InitBox argument.
                        VarConv = (string)Field.Value == "Y" ? true : false;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // When Item1 is false, GetData has already shown its error, so nothing more is
                    // reported here and the box stays closed.
                    Tuple<bool, string, string> GetData = this.GetData();

                    if (GetData.Item1)
                    {
                        ROBox.SetFormula(GetData.Item2);
                        ROBox.SetTransactions(GetData.Item3);
                        ROBox.InitBox(Goods, GoodsName, BReorder, VarConv);
                        GridPanel.IsEnabled = false;
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }

            PushFocus();
        }

        /// <summary>
        /// Reads the item's stored formula row (TYPE 'S') for the current location and for Goods.
        /// It returns (OK, formula, transactions). OK is true even when no row or several rows
        /// match, and both strings then stay empty. Database errors are shown here and return OK as
        /// false.
        /// </summary>
        public Tuple<bool, string, string> GetData()
        {
            string ROFormula = "";
            string ROTrans = "";
            bool OK = false;
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.REO WHERE TYPE = 'S' AND LOCATION = " + Settings.Location.ToString() + " AND GOODS = " + Goods.ToString(), Connection);

                DataSet DSet = new DataSet();
                new SqlDataAdapter(Command).Fill(DSet, "T");
                DataTable Table = DSet.Tables["T"];

                // Only exactly one match fills the strings. With none, the caller opens a blank
                // box.
                if (Table.Rows.Count == 1)
                {
                    ROFormula = (string)Table.Rows[0]["ROFORMULA"];
                    ROTrans = (string)Table.Rows[0]["ROTRANS"];
                }

                OK = true;
            }
            catch (Exception Ex)
            {
                OK = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return new Tuple<bool, string, string>(OK, ROFormula, ROTrans);
        }

        /// <summary>
        /// Loads the levels of the selected item, or of the selected batch when Batch is above 0,
        /// into the SafetyBorder panel. Values are gathered in locals and copied to the fields and
        /// boxes only if every step succeeds, so a failure leaves the panel closed. The load is
        /// refused with a message for services, for per-batch items opened without a batch, and for
        /// batch items with a variable conversion factor opened without a batch.
        /// </summary>
        public async Task<bool> GetROData()
        {
            string GoodsName = "";
            string BatchName = "";
            string Unit = "";
            string Division = "";
            decimal Conversion = 0;
            bool VarConv = false;
            decimal Reorder = 0;
            decimal Safety = 0;
            decimal Minimum = 0;
            decimal Maximum = 0;
            decimal LotSize = 0;
            // When no level row exists yet, the panel opens with zero levels, not marked manual,
            // and with the default lead time.
            int LeadDays = Settings.DLeadTime;
            bool IsManual = false;
            bool OK = false;
            SqlConnection Connection = null;

            try
            {
                // The wait state is cleared in the finally block, so the window is re-enabled even
                // after an error.
                StartWait();

                Connection = await ConnectionString.GetConnectionAsync();
                // The unit is joined so that its names and conversion factor come back in the same
                // row as the item's flags.
                string SQLText = "SELECT G.NAME AS GNAME, G.TYPE AS GTYPE, G.BATCH, IIF(G.BATCH = 'N', 'N', ONEX.VARCON(G.ID)) AS VARCON, G.BREORDER, U.* FROM ONEX.GOODS AS G INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID WHERE G.ID = " + Goods.ToString();

                SqlCommand Command = new SqlCommand(SQLText, Connection);
                Command.CommandTimeout = 0;
                DataTable Table = await new SqlDataAdapter(Command).GetTable();

                if (Table.Rows.Count == 1)
                {
                    GoodsName = (string)Table.Rows[0]["GNAME"];
                    Unit = (string)Table.Rows[0]["UNIT"];
                    Division = (string)Table.Rows[0]["DIVISION"];
                    Conversion = (decimal)Table.Rows[0]["CONVERSION"];
                    VarConv = (string)Table.Rows[0]["VARCON"] == "Y" ? true : false;
                    bool BReorder = (string)Table.Rows[0]["BREORDER"] == "Y" ? true : false;
                    string GType = (string)Table.Rows[0]["GTYPE"];

                    // Services carry no stock levels.
                    if (GType == "S")
                        throw new DorlenoException(GoodsName + "\nis a service !");

                    // Items flagged BREORDER keep their levels per batch only. An item-level edit
                    // (Batch 0) is therefore stopped, and the user is sent to the Batches list.
                    if ((BReorder == true) && (Batch == 0))
                    {
                        throw new DorlenoException(GoodsName + "\nis enabled to maintain Reorder/Safety Levels for its " + Settings.BatchesCaption + " !\n\nPlease click on " + Settings.BatchesCaption + "\nto save Reorder/Safety Levels for each of its " + Settings.BatchCaption + ".");
                    }
                    else if ((VarConv == true) && (Batch == 0))
                    {
                        throw new DorlenoException(GoodsName + "\nis maintained in batches\nwith variable Conversion Factor !\n\nPlease enable this item to maintain Reorder/Safety Levels\nfor its " + Settings.BatchesCaption + " first and then click on\n" + Settings.BatchesCaption + " button to save these values for each of its " + Settings.BatchCaption + ".");
                    }
                }
                else
                {
                    throw new DorlenoException("Could not read data !");
                }


                // For a batch, the batch's own conversion factor replaces the unit's, so the split
                // below uses the batch's figure.
                if (Batch > 0)
                {
                    SQLText = "SELECT * FROM ONEX.BATCH WHERE ID = " + Batch.ToString();
                    Command.CommandText = SQLText;
                    Table = await new SqlDataAdapter(Command).GetTable();

                    if (Table.Rows.Count == 1)
                    {
                        BatchName = (string)Table.Rows[0]["NAME"];
                        Conversion = (decimal)Table.Rows[0]["CONVERSION"];
                    }
                    else
                    {
                        throw new DorlenoException("Could not read data !");
                    }
                }

                // TYPE 'R' rows hold the levels, while TYPE 'S' rows hold formulas. The row is
                // keyed by location, item and batch, with batch 0 standing for the item itself.
                SQLText = "SELECT * FROM ONEX.REO WHERE TYPE = 'R'  AND LOCATION = " + Settings.Location.ToString() + " AND GOODS = " + Goods.ToString() + " AND BATCH = " + Batch.ToString();
                Command.CommandText = SQLText;
                Table = await new SqlDataAdapter(Command).GetTable();

                if (Table.Rows.Count == 1)
                {
                    // A single matching row overrides the defaults set above. With no row, the
                    // defaults stay.
                    IsManual = (string)Table.Rows[0]["ROMANUAL"] == "Y" ? true : false;
                    Reorder = (decimal)Table.Rows[0]["REORDER"];
                    Safety = (decimal)Table.Rows[0]["SAFETY"];
                    Minimum = (decimal)Table.Rows[0]["MINIMUM"];
                    Maximum = (decimal)Table.Rows[0]["MAXIMUM"];
                    LotSize = (decimal)Table.Rows[0]["LOTSIZE"];
                    LeadDays = (int)Table.Rows[0]["LEADTIME"];
                }

                OK = true;
            }
            catch (Exception Ex)
            {
                OK = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            if (OK)
            {
                // The fields are written only at this point. SaveROSGoods relies on
                // this.Conversion being the figure that was used to split the values below.
                this.GoodsName = GoodsName;
                this.BatchName = BatchName;
                this.Conversion = Conversion;
                ROCaption.Text = "Item : " + GoodsName + (!string.IsNullOrEmpty(BatchName) ? "\n" + Settings.BatchCaption + " : " + BatchName : "");
                Manual.IsChecked = IsManual;
                this.Unit.Text = Unit;
                this.Division.Text = Division;
                // The second column of boxes appears only when there is a conversion factor.
                this.Division.Visibility = this.Conversion > 0 ? Visibility.Visible : Visibility.Collapsed;
                DReorder.Visibility = this.Conversion > 0 ? Visibility.Visible : Visibility.Collapsed;
                DSafety.Visibility = this.Conversion > 0 ? Visibility.Visible : Visibility.Collapsed;
                DMinimum.Visibility = this.Conversion > 0 ? Visibility.Visible : Visibility.Collapsed;
                DMaximum.Visibility = this.Conversion > 0 ? Visibility.Visible : Visibility.Collapsed;
                DLotsize.Visibility = this.Conversion > 0 ? Visibility.Visible : Visibility.Collapsed;
                // The reorder level can be typed in only when it is marked manual. Otherwise it is
                // left to ROCalculateAsync, which skips manual rows.
                UReorder.IsEnabled = IsManual;
                DReorder.IsEnabled = IsManual;

                // Without a factor, each level goes whole into the first box and the second box is
                // set to 0, which SaveROSGoods then adds back as 0.
                if (this.Conversion == 0)
                {
                    UReorder.OriginalAmount = Reorder;
                    DReorder.OriginalAmount = 0;
                    USafety.OriginalAmount = Safety;
                    DSafety.OriginalAmount = 0;
                    UMinimum.OriginalAmount = Minimum;
                    DMinimum.OriginalAmount = 0;
                    UMaximum.OriginalAmount = Maximum;
                    DMaximum.OriginalAmount = 0;
                    ULotSize.OriginalAmount = LotSize;
                    DLotsize.OriginalAmount = 0;
                }
                else
                {
                    // With a factor, each level is split into whole larger units and a remainder.
                    // For example, Reorder 25 with Conversion 12 gives 2 in UReorder and 1 in
                    // DReorder.
                    UReorder.OriginalAmount = (decimal)Math.Floor(Reorder / this.Conversion);
                    DReorder.OriginalAmount = Reorder % this.Conversion;
                    USafety.OriginalAmount = (decimal)Math.Floor(Safety / this.Conversion);
                    DSafety.OriginalAmount = Safety % this.Conversion;
                    UMinimum.OriginalAmount = (decimal)Math.Floor(Minimum / this.Conversion);
                    DMinimum.OriginalAmount = Minimum % this.Conversion;
                    UMaximum.OriginalAmount = (decimal)Math.Floor(Maximum / this.Conversion);
                    DMaximum.OriginalAmount = Maximum % this.Conversion;
                    ULotSize.OriginalAmount = (decimal)Math.Floor(LotSize / this.Conversion);
                    DLotsize.OriginalAmount = LotSize % this.Conversion;
                }

                // The lead time is either the stored one or the default set at the top of the
                // method.
                LeadTime.OriginalAmount = LeadDays;
                GridPanel.IsEnabled = false;
                SafetyBorder.Visibility = Visibility.Visible;
            }

            return OK;
        }

        /// <summary>
        /// Opens the item-level edit panel. It clears the selection, takes Goods from the current
        /// row with Batch left at 0, and lets GetROData load and show the values. GetROData reports
        /// its own errors, so the catch here covers only a missing ID.
        /// </summary>
        private async void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ROGrid.HasRows())
                try
                {
                    Goods = 0;
                    GoodsName = "";
                    Batch = 0;
                    BatchName = "";

                    FieldValue Field = ROGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                    {
                        Goods = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    await this.GetROData();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }

            PushFocus();
        }

        /// <summary>
        /// Closes the panel without saving. The selection fields keep their values until the next
        /// handler sets them.
        /// </summary>
        private void ROL_Cancel(object sender, RoutedEventArgs e)
        {
            SafetyBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Ticking Manual unlocks both reorder boxes. The Started check keeps events raised during
        /// load from reaching the boxes.
        /// </summary>
        private void Manual_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                UReorder.IsEnabled = (bool)Manual.IsChecked;
                DReorder.IsEnabled = (bool)Manual.IsChecked;
            }
        }

        /// <summary>
        /// Writes the panel's levels for Goods and Batch through ONEX.REOLEVELS. Each level is
        /// rebuilt from its two boxes as whole units times Conversion plus the remainder, the
        /// inverse of the split in GetROData. For example, with Conversion 12, UReorder 2 and
        /// DReorder 1 give 25. On success the panel closes, and the item grid is refreshed, as is
        /// the batch grid when a batch was edited.
        /// </summary>
        private void SaveROSGoods()
        {
            if (this.IsValid())
            {
                bool OK = false;
                SqlConnection Connection = null;

                try
                {
                    // The lead time must be above 0 days. A value of 0 or below is refused before
                    // any connection opens.
                    if (LeadTime.Amount <= 0)
                        throw new DorlenoException("Lead Time must be greater than zero !");

                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand("EXEC ONEX.REOLEVELS @OPERATOR, @SESSION, @LOCATION, @GOODS, @BATCH, @ROMANUAL, @REORDER, @SAFETY, @MINIMUM, @MAXIMUM, @LOTSIZE, @LEADTIME;", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Command.Parameters.AddWithValue("@GOODS", Goods);
                    Command.Parameters.AddWithValue("@BATCH", Batch);
                    // 'Y' marks the level as manual, so ROCalculateAsync leaves this item or batch
                    // out.
                    Command.Parameters.AddWithValue("@ROMANUAL", (bool)Manual.IsChecked ? "Y" : "N");
                    // Without a factor, the first box is used as it stands, plus the second box,
                    // which GetROData set to 0.
                    Command.Parameters.AddWithValue("@REORDER", (Conversion > 0 ? UReorder.Amount * Conversion : UReorder.Amount) + DReorder.Amount);
                    Command.Parameters.AddWithValue("@SAFETY", (Conversion > 0 ? USafety.Amount * Conversion : USafety.Amount) + DSafety.Amount);
                    Command.Parameters.AddWithValue("@MINIMUM", (Conversion > 0 ? UMinimum.Amount * Conversion : UMinimum.Amount) + DMinimum.Amount);
                    Command.Parameters.AddWithValue("@MAXIMUM", (Conversion > 0 ? UMaximum.Amount * Conversion : UMaximum.Amount) + DMaximum.Amount);
                    Command.Parameters.AddWithValue("@LOTSIZE", (Conversion > 0 ? ULotSize.Amount * Conversion : ULotSize.Amount) + DLotsize.Amount);
                    // The cast to int drops any fraction typed into the lead-time box.
                    Command.Parameters.AddWithValue("@LEADTIME", (int)LeadTime.Amount);
                    Command.ExecuteNonQuery();

                    OK = true;
                }
                catch (Exception Ex)
                {
                    OK = false;
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (OK)
                {
                    AlertBox.MessageBoxEx(GoodsName + (Batch > 0 ? "\n" + Settings.BatchCaption + " : " + BatchName : "") + "\nSaved Reorder and Safety Levels !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
                    SafetyBorder.Visibility = Visibility.Hidden;
                    GridPanel.IsEnabled = true;
                    ROGrid.RepositionRefresh();

                    // The batch grid is refreshed only when a batch was edited, because it shows
                    // per-batch levels.
                    if (Batch > 0)
                        ROBGrid.RepositionRefresh();
                }

                PushFocus();

            }
        }

        private void ROL_Save(object sender, RoutedEventArgs e)
        {
            SaveROSGoods();
        }

        /// <summary>
        /// Recomputes reorder levels for every stocked goods item at the current location. It
        /// refills the scratch table with stock movement for the chosen period. Each item uses its
        /// own formula or else the global one, and items with no formula or with a manual level are
        /// skipped. The formula is evaluated per item or per batch through GetQuantityAsync, and
        /// all results go to ONEX.SAVEREORDER in one call. One command and one connection serve
        /// every step, so each step sets its own text and parameters.
        /// </summary>
        public async Task<bool> ROCalculateAsync()
        {
            bool OK = false;

            DataTable RTable = ExtendibleType.GetTable();

            SqlConnection Connection = null;

            try
            {
                StartWait();
                DateTime SDate = From.Date.Value.Date.GetJustDate();
                DateTime EDate = To.Date.Value.Date.GetJustDate();

                // A start date after the end date is refused. Equal dates are allowed and give a
                // one-day period.
                if (SDate > EDate)
                    throw new DorlenoException("Invalid Period !");

                // Days counts both ends, so the 1st to the 31st of a month gives 31. After the
                // check above it is at least 1, so GetQuantityAsync never divides by 0.
                int Days = (EDate - SDate).Days + 1;
                decimal Factor = SFactor.Amount;

                if (Factor <= 0)
                    throw new DorlenoException("Invalid Seasonal Factor !");

                // The scratch table is emptied first, so figures from an earlier run never mix
                // with this period.
                string SQLText = "DELETE FROM ONEX." + TableName;

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(SQLText, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // Fills the scratch table from ONEX.MATERIALMOVEMENT for the period and location.
                // The insert has no column list, so it depends on the column layout in TableSql.
                SQLText = "INSERT INTO ONEX." + TableName + " SELECT * FROM ONEX.MATERIALMOVEMENT(@FROM, @TO, 'D', @LOCATION, 0, 0, @ROUND);";
                Command.CommandText = SQLText;
                Command.Parameters.AddWithValue("@FROM", SDate);
                Command.Parameters.AddWithValue("@TO", EDate);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Command.Parameters.AddWithValue("@ROUND", Settings.Global.Decimals);
                await Command.ExecuteNonQueryAsync();

                // Returns one row per goods item that counts in inventory. Each row has the item's
                // safety level from GOODSINFO, multiplied by the unit's conversion when that is
                // above 0 (4 with a conversion of 12 gives 48). It also has the item's own formula
                // and transactions for this location, or '' when it has none. Services and
                // non-inventory items never appear.
                SQLText = "SELECT G.ID AS GOODS, G.BATCH, G.BREORDER, (I.SAFETY * IIF(U.CONVERSION > 0, U.CONVERSION, 1)) AS SAFETY, IIF(R.ROFORMULA IS NOT NULL, R.ROFORMULA, '') AS ROFORMULA, IIF(R.ROTRANS IS NOT NULL, R.ROTRANS, '') AS ROTRANS FROM ONEX.GOODS AS G INNER JOIN ONEX.GOODSINFO AS I ON I.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID LEFT OUTER JOIN (SELECT * FROM ONEX.REO WHERE TYPE = 'S' AND LOCATION = @LOCATION) AS R ON R.GOODS = G.ID WHERE G.TYPE = 'G' AND G.INVENTORY = 'Y';";
                Command.CommandText = SQLText;
                // Parameters are cleared before each new statement, because the names from the
                // previous statement would otherwise still be attached.
                Command.Parameters.Clear();
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);

                DataTable GTable = await new SqlDataAdapter(Command).GetTable();

                // Items without their own formula take the global formula and transactions cached
                // in Settings.
                foreach (DataRow Row in GTable.Rows)
                {
                    if (string.IsNullOrEmpty((string)Row["ROFORMULA"]))
                    {
                        Row["ROFORMULA"] = Settings.ROFormula;
                        Row["ROTRANS"] = Settings.ROTrans;
                    }
                }

                // The loop runs backwards so that removing a row does not shift the rows still to
                // be checked. The rows removed are items left with no formula because the global
                // one is empty too.
                for (int I = GTable.Rows.Count - 1; I >= 0; I--)
                {
                    if (string.IsNullOrEmpty((string)GTable.Rows[I]["ROFORMULA"]))
                        GTable.Rows.RemoveAt(I);
                }

                // All level rows for the location are read once, then searched in memory for each
                // item and batch.
                SQLText = "SELECT * FROM ONEX.REO WHERE TYPE = 'R' AND LOCATION = @LOCATION;";
                Command.CommandText = SQLText;
                Command.Parameters.Clear();
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);

                DataTable REOTable = await new SqlDataAdapter(Command).GetTable();

                foreach (DataRow Row in GTable.Rows)
                {
                    int GID = (int)Row["GOODS"];
                    string ROFormuala = (string)Row["ROFORMULA"];
                    string ROTrans = (string)Row["ROTRANS"];
                    decimal Safety = (decimal)Row["SAFETY"];

                    // Items not kept per batch get one level at batch 0. Items with BREORDER 'Y'
                    // get one level per batch.
                    if ((string)Row["BREORDER"] == "N")
                    {
                        int BID = 0;
                        bool IsManual = false;
                        decimal ESafety = 0;
                        int ELeadTime = 0;

                        // Takes the first item-level row that matches. A manual row ends the
                        // search and causes the item to be skipped. Otherwise, the row's stored
                        // safety level and lead time are kept for the formula.
                        foreach (DataRow RORow in REOTable.Rows)
                        {
                            if ((int)RORow["LOCATION"] == Settings.Location && (int)RORow["GOODS"] == GID && (int)RORow["BATCH"] == 0)
                            {
                                if ((string)RORow["ROMANUAL"] == "Y")
                                {
                                    IsManual = true;
                                    break;
                                }
                                else
                                {
                                    ESafety = (decimal)RORow["SAFETY"];
                                    ELeadTime = (int)RORow["LEADTIME"];
                                    break;
                                }
                            }
                        }

                        if (IsManual == false)
                        {
                            // A stored value of 0 falls back: the safety level to the item's
                            // GOODSINFO figure, and the lead time to Settings.DLeadTime. For
                            // example, a stored lead time of 0 with a default of 7 passes 7 to the
                            // formula.
                            ESafety = ESafety > 0 ? ESafety : Safety;
                            ELeadTime = ELeadTime > 0 ? ELeadTime : Settings.DLeadTime;
                            decimal Reorder = await GetQuantityAsync(Command, GID, BID, Days, Factor, ESafety, ELeadTime, ROFormuala, ROTrans);

                            // Negative results are recorded as 0; one arises, for example, when
                            // inwards exceed outwards in the period while Outwards is ticked.
                            Reorder = Reorder > 0 ? Reorder : 0;

                            // The result row carries the location, the item and the computed
                            // quantity.
                            DataRow NewRow = ExtendibleType.NewRow(RTable);
                            NewRow["LOCATION"] = Settings.Location;
                            NewRow["GOODS"] = GID;
                            NewRow["QUANTITY"] = Reorder;
                        }
                    }
                    else
                    {
                        // Batches are listed from ONEX.BATCH by item only. GetQuantityAsync later
                        // changes the same command, but this result has already been read in full
                        // by then.
                        SQLText = "SELECT * FROM ONEX.BATCH WHERE GOODS = @GOODS";
                        Command.CommandText = SQLText;
                        Command.Parameters.Clear();
                        Command.Parameters.AddWithValue("@GOODS", GID);
                        DataTable BTable = await new SqlDataAdapter(Command).GetTable();

                        foreach (DataRow BRow in BTable.Rows)
                        {
                            int BID = (int)BRow["ID"];
                            bool IsManual = false;
                            decimal ESafety = 0;
                            int ELeadTime = 0;

                            foreach (DataRow RORow in REOTable.Rows)
                            {
                                // The same lookup as for items, matched on the batch ID as well.
                                if ((int)RORow["LOCATION"] == Settings.Location && (int)RORow["GOODS"] == GID && (int)RORow["BATCH"] == BID)
                                {
                                    if ((string)RORow["ROMANUAL"] == "Y")
                                    {
                                        IsManual = true;
                                        break;
                                    }
                                    else
                                    {
                                        ESafety = (decimal)RORow["SAFETY"];
                                        ELeadTime = (int)RORow["LEADTIME"];
                                        break;
                                    }
                                }
                            }

                            if (IsManual == false)
                            {
                                ESafety = ESafety > 0 ? ESafety : Safety;
                                ELeadTime = ELeadTime > 0 ? ELeadTime : Settings.DLeadTime;
                                decimal Reorder = await GetQuantityAsync(Command, GID, BID, Days, Factor, ESafety, ELeadTime, ROFormuala, ROTrans);

                                Reorder = Reorder > 0 ? Reorder : 0;

                                DataRow NewRow = ExtendibleType.NewRow(RTable);
                                NewRow["LOCATION"] = Settings.Location;
                                NewRow["GOODS"] = GID;
                                NewRow["BATCH"] = BID;
                                NewRow["QUANTITY"] = Reorder;
                            }
                        }
                    }
                }

                // Renumber runs once, after every row has been built and before the table is sent.
                ExtendibleType.Renumber(RTable);

                SQLText = "EXEC ONEX.SAVEREORDER @OPERATOR, @SESSION, @T; ";
                Command.CommandText = SQLText;
                Command.Parameters.Clear();
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // The results go as one table-valued parameter of type ONEX.EXTENDIBLETYPE, so
                // RTable's columns must match that type.
                Command.Parameters.Add("@T", SqlDbType.Structured);
                Command.Parameters["@T"].TypeName = "ONEX.EXTENDIBLETYPE";
                Command.Parameters["@T"].Value = RTable;
                await Command.ExecuteNonQueryAsync();

                OK = true;
            }
            catch (Exception Ex)
            {
                OK = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // The success message appears only after the wait state has been cleared in the
            // finally block.
            if (OK)
            {
                AlertBox.MessageBoxEx("Calculate Reorder Level\nsuccessfully completed and updated !", "Reorder Level", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return OK;
        }

        /// <summary>
        /// Computes one reorder quantity. It sums inwards and outwards in the scratch table for the
        /// item, and for the batch when BID is above 0, over the documents that ONEX.ISINDOCLIST
        /// accepts for the transaction list. It turns the net movement into a daily figure,
        /// substitutes D, F, L and S in the formula, and evaluates the result with
        /// InlineCalculator. It overwrites the command's text and parameters, so the caller must
        /// set both again before reusing it.
        /// </summary>
        private async Task<decimal> GetQuantityAsync(SqlCommand Command, int GID, int BID, int Days, decimal Factor, decimal Safety, int LeadTime, string ROFormula, string ROTrans)
        {
            // With BID 0, the sum covers every batch of the item, which gives the item-level
            // figure.
            string SQLText = "SELECT SUM(INWARDS) AS INWARDS, SUM(OUTWARDS) AS OUTWARDS FROM ONEX." + TableName + " WHERE GOODS = @GOODS" + (BID > 0 ? " AND BATCH = @BATCH" : "") + " AND ONEX.ISINDOCLIST(DOCUMENT, @DLIST) = 'Y';";

            Command.CommandText = SQLText;
            Command.Parameters.Clear();
            Command.Parameters.AddWithValue("@GOODS", GID);

            if (BID > 0)
                Command.Parameters.AddWithValue("@BATCH", BID);

            Command.Parameters.AddWithValue("@DLIST", ROTrans);

            DataTable TTable = await new SqlDataAdapter(Command).GetTable();

            decimal InQuantity = 0;
            decimal OutQuantity = 0;

            if (TTable.Rows.Count == 1)
            {
                DataRow Row = TTable.Rows[0];
                // SUM over no matching rows returns NULL, which is read here as 0.
                InQuantity = Row["INWARDS"] != System.DBNull.Value ? (decimal)Row["INWARDS"] : 0;
                OutQuantity = Row["OUTWARDS"] != System.DBNull.Value ? (decimal)Row["OUTWARDS"] : 0;
            }

            // With Outwards ticked, the figure is outwards minus inwards, otherwise the reverse.
            // For example, 620 out and 0 in over 31 days gives D = 20.
            decimal DQuantity = ((bool)Outwards.IsChecked ? OutQuantity - InQuantity : InQuantity - OutQuantity) / Days;

            // Only uppercase D, F, L and S are replaced, in this order. Each value is written with
            // six decimals, except L, which is an integer. None of the written values contains a
            // letter, so a later replacement never alters an earlier one. With D = 20, F = 1, L =
            // 7 and S = 50, the formula D*F*L+S becomes 20.000000*1.000000*7+50.000000.
            ROFormula = ROFormula.Trim().Replace("D", DQuantity.ToString("F6"));
            ROFormula = ROFormula.Replace("F", Factor.ToString("F6"));
            ROFormula = ROFormula.Replace("L", LeadTime.ToString());
            ROFormula = ROFormula.Replace("S", Safety.ToString("F6"));

            InlineCalculator Calculator = new InlineCalculator(ROFormula, 6);
            decimal Reorder = Calculator.Compute();

            return Reorder;
        }

        /// <summary>
        /// This is async void because it is an event handler. ROCalculateAsync reports its own
        /// errors through ExceptionMessage.
        /// </summary>
        private async void ROCalculate_Click(object sender, RoutedEventArgs e)
        {
            await ROCalculateAsync();
        }

        /// <summary>
        /// Opens the calculation panel. Nothing is computed until that panel's Calculate button is
        /// pressed.
        /// </summary>
        private void Calculate_Click(object sender, RoutedEventArgs e)
        {
            GridPanel.IsEnabled = false;
            ROBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes the calculation panel and refreshes the item grid, so any recalculated levels
        /// show.
        /// </summary>
        private void RO_Close(object sender, RoutedEventArgs e)
        {
            ROBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            ROGrid.RepositionRefresh();
            PushFocus();
        }

        /// <summary>
        /// Defines the batch grid. The level columns are first built with Goods still 0, and each
        /// also gets a FunctionDelegate that rebuilds its SQL from the current Goods. After an item
        /// is chosen, SetBatchFilter calls ResetColumnFields, so the expressions then name that
        /// item.
        /// </summary>
        public void StartROBGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            if (Settings.BatchSort == "N")
                Column.IsSortColumn = true;
            Column.FillGrid = true;
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "M. Date";
            Column.ToolTip = "Date of Manufacture";
            Column.Footer = "";
            Column.FieldName = "MAN";
            Column.Function = "MANDATE AS MAN";
            // The global date format decides how dates are shown. The two month-and-year styles
            // show no day.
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

            // The column stays hidden when manufacture dates are not in use.
            if (!Settings.UseManDate)
            {
                Column.Hidden = true;
            }
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Expiry";
            Column.ToolTip = "Date of Expiry";
            Column.Footer = "";
            Column.FieldName = "EXP";
            Column.Function = "EXPDATE AS EXP";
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

            if (!Settings.UseExpiry)
            {
                Column.Hidden = true;
            }
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Conversion";
            Column.Footer = "";
            Column.ToolTip = "Conversion Factor";
            Column.FieldName = "CONVERSION";
            // Conversion factors are shown with three decimals. GetROData uses a batch's factor in
            // place of the unit's.
            Column.FormatString = "F3";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Reorder";
            Column.Footer = "";
            Column.ToolTip = "Reorder Level";
            Column.FieldName = "ROL";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.Function = GetReo();
            Column.FunctionDelegate = GetReo;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Lead";
            Column.ToolTip = "Lead Time in Days";
            Column.Footer = "";
            Column.FieldName = "REOL";
            Column.Function = GetLead();
            Column.FunctionDelegate = GetLead;
            Column.CoerceInteger = Utility.CoerceInteger;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Safety";
            Column.Footer = "";
            Column.ToolTip = "Safety Level";
            Column.FieldName = "SOL";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.Function = GetSafety();
            Column.FunctionDelegate = GetSafety;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Minimum";
            Column.Footer = "";
            Column.ToolTip = "Minimum Level";
            Column.FieldName = "NOL";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.Function = GetMinimum();
            Column.FunctionDelegate = GetMinimum;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "ED";
            Column.Footer = "";
            Column.FieldName = "DATESORT";
            // Hidden column that serves only as the sort key when Settings.BatchSort is 'E'.
            if (Settings.BatchSort == "E")
                Column.IsSortColumn = true;
            Column.Hidden = true;
            ROBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ROBGrid.Columns.Add(Column);

            ROBGrid.BrowseData = new SQLBrowse(ROBGrid, ConnectionString.Database, "ONEX.BATCH");
            ROBGrid.Start();
        }

        /// <summary>
        /// Builds the batch reorder-level expression. It is the same ONEX.GETREO call as the item
        /// grid's, but with the selected item and each row's own batch ID in place of 0.
        /// </summary>
        public string GetReo()
        {
            return "ONEX.GETREO('R', 'U', " + Settings.Location.ToString() + ", " + Goods.ToString() + ", ID)";
        }

        /// <summary>
        /// Lead time per batch, built the same way from the current Goods.
        /// </summary>
        public string GetLead()
        {
            return "ONEX.GETREOLEAD(" + Settings.Location.ToString() + ", " + Goods.ToString() + ", ID)";
        }

        public string GetSafety()
        {
            return "ONEX.GETREO('S', 'U', " + Settings.Location.ToString() + ", " + Goods.ToString() + ", ID)";
        }

        public string GetMinimum()
        {
            return "ONEX.GETREO('N', 'U', " + Settings.Location.ToString() + ", " + Goods.ToString() + ", ID)";
        }

        /// <summary>
        /// Closes the batch list and clears the whole selection, so the next action starts with no
        /// item or batch chosen.
        /// </summary>
        private void Batch_Close(object sender, RoutedEventArgs e)
        {
            Goods = 0;
            GoodsName = "";
            Batch = 0;
            BatchName = "";
            BBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            ROGrid.RepositionRefresh();
            PushFocus();
        }

        /// <summary>
        /// Opens the edit panel for the current batch row. Goods stays as Batch_Click set it, and
        /// only Batch and BatchName are replaced. If a field is missing, the batch selection is
        /// cleared again, so the item stays selected without an old batch ID.
        /// </summary>
        private async void BEdit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ROBGrid.HasRows())
                try
                {
                    Batch = 0;
                    BatchName = "";

                    FieldValue Field = ROBGrid.GetCurrentFieldValue("ID");

                    if (Field.Present)
                    {
                        Batch = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = ROBGrid.GetCurrentFieldValue("NAME");

                    if (Field.Present)
                    {
                        BatchName = (string)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    await this.GetROData();
                }
                catch (Exception Ex)
                {
                    Batch = 0;
                    BatchName = "";
                    ExceptionMessage.ShowError(Ex, Title);
                }

            // Focus returns to the batch list, which stays open behind the panel.
            PushBatchFocus();
        }

        /// <summary>
        /// Opens the batch list for the current item. It takes the item's ID and name, disables the
        /// item grid, filters the batch grid to that item and moves focus there. On error, the item
        /// selection is cleared and focus goes back to the item grid.
        /// </summary>
        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ROGrid.HasRows())
                try
                {
                    FieldValue Field = ROGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                    {
                        Goods = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = ROGrid.GetCurrentFieldValue("NAME");
                    if (Field.Present)
                    {
                        GoodsName = (string)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    BMCaption.Text = "Item : " + GoodsName;
                    BBorder.Visibility = Visibility.Visible;
                    GridPanel.IsEnabled = false;
                    // The filter must be set after Goods, because both the condition and the
                    // column expressions read it.
                    SetBatchFilter();
                    PushBatchFocus();
                }
                catch (Exception Ex)
                {
                    Goods = 0;
                    GoodsName = "";
                    ExceptionMessage.ShowError(Ex, Title);
                    PushFocus();
                }
        }

        /// <summary>
        /// Restricts the batch grid to Goods under the key "GD" and reloads it. It then regenerates
        /// the column expressions so the level columns use the new item, and reloads again so the
        /// rows show those values.
        /// </summary>
        private void SetBatchFilter()
        {
            string Filter = "GOODS  = " + Goods.ToString();

            ROBGrid.AddWhere("GD", Filter);
            ROBGrid.Reset();

            ROBGrid.ResetColumnFields();
            ROBGrid.Reset();
        }
    }
}
