/*
 * Keeps reorder, safety and minimum levels of goods at the current location, in a WPF window
 * backed by SQL Server. A goods grid and a batch grid read their level values through server
 * functions. Buttons open overlay panels for three jobs: editing the formula and transaction list
 * that levels are computed from (globally or for one item), editing stored levels by hand for an
 * item or one of its batches, and recomputing levels for every inventory item. The fields Goods,
 * Batch, GoodsName, BatchName and Conversion carry the selection from a button handler to
 * GetROData and the save methods, so each handler sets them before it loads or saves.
 * Window_Loaded must run first: it recreates the work table that ROCalculateAsync fills with
 * movements, builds both grids and only then sets Started, which the filter, sort and manual-check
 * handlers wait for.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.ComponentModel;

/// ReorderLevel Class

namespace Dorleno.Goods
{
    /************************************** ReOrderLevel *************************************/

    public partial class ReOrderLevel : Window
    {
        #region Data Members
        /// <summary>
        /// Name of the item being edited, used in captions and save messages. It is set from the
        /// grid row or by GetROData, and cleared whenever a handler starts a new selection.
        /// </summary>
        private string GoodsName = "";
        /// <summary>
        /// Name of the batch being edited. It stays empty while item-level values (Batch 0) are
        /// edited.
        /// </summary>
        private string BatchName = "";
        /// <summary>
        /// ID of the selected goods row. It is 0 when ROBox is opened through RO_Settings. GetReo,
        /// GetLead, GetSafety and GetMinimum write its current value into the batch grid's SQL.
        /// </summary>
        private int Goods = 0;
        /// <summary>
        /// ID of the selected batch, where 0 means levels are read and saved for the item itself.
        /// GetROData and SaveROSGoods both pass it as the BATCH key of the level row.
        /// </summary>
        private int Batch = 0;
        /// <summary>
        /// Conversion factor from the last successful GetROData, taken from the unit or, for a
        /// batch, from the batch row. SaveROSGoods multiplies the whole-unit boxes by it, so it
        /// must come from the same load as the values on screen. A value of 0 means quantities have
        /// no divisions.
        /// </summary>
        private decimal Conversion = 0;
        /// <summary>
        /// Stays false until Window_Loaded has built both grids. Handlers that can fire during
        /// setup, such as Sort_Changed when the sort index is first set, check it and do nothing
        /// before then.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// Name of the work table for material movements, fetched once per window. Window_Loaded
        /// drops and recreates it under the ONEX schema; ROCalculateAsync fills it and
        /// GetQuantityAsync totals it.
        /// </summary>
        private string TableName = Utility.GetReportTableName("A");
        #endregion Data Members

        #region Constructor
        public ReOrderLevel()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion Constructor

        #region Event Handlers
        /// <summary>
        /// Prepares the window: it recreates the movement work table, defines both grids, hides
        /// every overlay panel and sets Started last. The connection opened here is closed in
        /// finally whether table creation or grid setup succeeds or fails.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
            SqlConnection Connection = null;
            // Setting the index raises Sort_Changed, but Started is still false, so that handler
            // leaves the grid alone. Index 0 means sort by name and 1 by code, matching how
            // StartGrid picks its sort column from the same setting.
            SortOrder.SelectedIndex = (Settings.GoodsSort == "N" ? 0 : 1);
            try
            {
                // The seasonal factor starts at 1, a neutral multiplier. ROCalculateAsync rejects
                // any factor at or below zero.
                SFactor.OriginalAmount = 1M;
                Connection = ConnectionString.GetConnection();
                // The table is dropped when it exists and then recreated with TableSql. This way
                // it always has the column layout defined there, even when an earlier run left a
                // table of the same name behind.
                SqlCommand TableCommand = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
                // A timeout of 0 lets the command wait with no limit.
                TableCommand.CommandTimeout = 0;
                TableCommand.ExecuteNonQuery();
                TableCommand.CommandText = TableSql();
                TableCommand.ExecuteNonQuery();
                StartGrid();
                StartROBGrid();
            }
            catch (Exception Ex)
            {
                // A setup error is shown under the window title. The code after finally still
                // runs: it hides the panels and sets Started.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // Every overlay starts hidden; each button that opens one also disables GridPanel
            // until the panel is closed.
            ROBox.Visibility = Visibility.Hidden;
            Filter.Visibility = Visibility.Hidden;
            ROBorder.Visibility = Visibility.Hidden;
            SafetyBorder.Visibility = Visibility.Hidden;
            BBorder.Visibility = Visibility.Hidden;
            PushFocus();
            // Set last, so filter and sort changes begin reloading grids only once both grids
            // exist.
            Started = true;
        }
        #endregion Event Handlers

        #region Start
        /// <summary>
        /// Builds the CREATE TABLE text for the work table. ROCalculateAsync fills it with INSERT
        /// ... SELECT * and no column list, so SQL Server maps the columns by position. The order
        /// and count here must therefore match the columns returned by ONEX.MATERIALMOVEMENT.
        /// GetQuantityAsync later reads GOODS, BATCH, DOCUMENT, INWARDS and OUTWARDS from this
        /// table.
        /// </summary>
        public string TableSql()
        {
            return "CREATE TABLE ONEX." + TableName + " (" +
                          "LOCATION INT DEFAULT 0, " +
                          "GOODS INT DEFAULT 0, " +
                          "BATCH INT DEFAULT 0, " +
                          "DOCUMENT INT DEFAULT 0, " +
                          "ACCOUNT INT DEFAULT 0, " +
                          "INWARDS DECIMAL(18,4) DEFAULT 0, " +
                          "OUTWARDS DECIMAL(18,4) DEFAULT 0, " +
                          "AMOUNT DECIMAL(18,4) DEFAULT 0, " +
                          "DISCOUNT DECIMAL(18,4) DEFAULT 0, " +
                          "COST DECIMAL(18,4) DEFAULT 0, " +
                          "MARGIN DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Disables the whole window and shows the wait message while an async database job runs,
        /// so no other handler can change Goods, Batch or the grids in the meantime. Every caller
        /// pairs it with StopWait in a finally block.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        /// <summary>
        /// Undoes StartWait, re-enabling the window as the last step.
        /// </summary>
        private void StopWait()
        {
            Message.Visibility = Visibility.Hidden;
            Wait.StopWait();
            IsEnabled = true;
        }

        /// <summary>
        /// Defines the goods grid columns in display order, then attaches the data source and
        /// callbacks and starts the grid. FieldName is the name that handlers read back with
        /// GetCurrentFieldValue. Where Function is set, it holds the SQL expression the column is
        /// computed from. Columns that depend on the location write the value of Settings.Location
        /// into their text at this point.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Only one of NAME and CODE is marked as the sort column, depending on whether
            // GoodsSort is "N" or "C". Sort_Changed moves the mark later.
            if (Settings.GoodsSort == "N")
            {
                Column.IsSortColumn = true;
            }
            Column.FillGrid = true;
            ROGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                Column.IsSortColumn = true;
            }
            ROGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.IconBox, ROGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            // The icon column shows text keyed on TYPE: G gives Goods, S gives Service, and any
            // other value gives None.
            Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, ROGrid);
            Column.Header = "B";
            Column.ToolTip = "Use Batches";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            // These flags are stored as text, so only "Y" reads as checked and any other value
            // shows unchecked.
            Column.GetBool = (b) => { return b == "Y" ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, ROGrid);
            Column.Header = "S";
            Column.ToolTip = "Serial Numbered";
            Column.Footer = "";
            Column.FieldName = "ITEM";
            Column.GetBool = (b) => { return b == "Y" ? true : false; };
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
            Column.GetBool = (b) => { return b == "Y" ? true : false; };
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
            // Goods whose BATCH is "N" always show N here, and ONEX.VARCON is called only for
            // batched goods.
            Column.Function = "IIF(BATCH = 'N', 'N', ONEX.VARCON(ID)) AS VARCON";
            Column.GetBool = (b) => { return b == "Y" ? true : false; };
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
            // GridAfterPaint and Formula_Click read this value from the current row to learn
            // whether levels are kept per batch.
            Column.FieldName = "BREORDER";
            Column.GetBool = (b) => { return b == "Y" ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, ROGrid);
            Column.Header = "M";
            Column.ToolTip = "Reorder Level\nSaved Manually";
            Column.Footer = "";
            Column.FieldName = "REOM";
            // The last argument 0 asks for the item-level row. The batch grid makes the same kind
            // of call with each batch ID instead.
            Column.Function = "ONEX.GETREOMANUAL(" + Settings.Location.ToString() + ", ID, 0) AS REOM";
            Column.GetBool = (b) => { return b == "Y" ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ROGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ROGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Reorder";
            Column.Footer = "";
            Column.ToolTip = "Reorder Level";
            Column.FieldName = "ROL";
            Column.FormatString = Settings.Global.QuantityFormat;
            // ONEX.GETREO serves the Reorder, Safety and Minimum columns, which differ only in the
            // first argument ('R', 'S' or 'N'). The batch grid makes the same calls with the batch
            // ID in place of 0.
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
            // ID is the hidden primary key. Formula_Click, Edit_Click and Batch_Click read it to
            // set Goods.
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
            // Rows come from ONEX.GOODS. The paint callback drives the batch button and the key
            // callback handles F2.
            ROGrid.BrowseData = new SQLBrowse(ROGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
            ROGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            ROGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            // Start is called only after every column and callback is in place.
            ROGrid.Start();
        }
        #endregion Start

        #region Getting Started

        /// <summary>
        /// Runs after each repaint and enables BButton only when the current row has BREORDER "Y",
        /// so per-batch editing is offered just for items that keep levels per batch. An empty grid
        /// disables the button. A row without the field is reported as a read error.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (ROGrid.HasRows())
            {
                try
                {
                    FieldValue FV = ROGrid.GetCurrentFieldValue("BREORDER");
                    if (FV.Present)
                    {
                        if ((string)FV.Value == "Y")
                        {
                            BButton.IsEnabled = true;
                        }
                        else
                        {
                            BButton.IsEnabled = false;
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            else
            {
                BButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Key hook for the goods grid. F2 flips SortOrder between its two entries, which raises
        /// Sort_Changed to re-sort and reload. Returning true marks the key as handled; every other
        /// key returns false, so the grid processes it itself.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Ret = false;
            DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];
            if (Key == Key.F2)
            {
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                Ret = true;
            }
            return Ret;
        }

        #endregion Getting Started

        #region Navigation
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        #endregion Navigation

        #region Selection and Filtering
        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Rebuilds the group condition of the goods grid under the where key "GG" and reloads the
        /// grid. Before Started it does nothing. A group ID of 0 or less removes the condition, so
        /// all goods show.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                if (Groups.ID > 0)
                {
                    string Filter = "GOODSGROUP = " + Groups.ID.ToString();
                    // With the subgroup box checked, the filter also admits every group returned
                    // by ONEX.GOODSGROUPCHILDREN. For group 5, for example, the clause becomes
                    // (GOODSGROUP = 5 OR GOODSGROUP IN (SELECT ID FROM
                    // ONEX.GOODSGROUPCHILDREN(5))).
                    if (SubGroup.IsChecked.GetValueOrDefault())
                    {
                        Filter = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                    }
                    ROGrid.AddWhere("GG", Filter);
                }
                else
                {
                    ROGrid.RemoveWhere("GG", true);
                }
                // Reset reloads the rows so that the changed where set takes effect.
                ROGrid.Reset();
                PushFocus();
            }
        }

        /// <summary>
        /// Both checking and unchecking rebuild the filter, since either one changes the group
        /// clause.
        /// </summary>
        private void Subgroup_Checked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void Subgroup_Unchecked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Opens the filter panel; applying it raises the event handled by SetFilter_SetFilter.
        /// </summary>
        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies the free filter text under the key "GF", separate from the group key "GG", so
        /// either can be changed or cleared without losing the other. A null or empty text removes
        /// the condition.
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string FilterText = Filter.GetFilter();
            if (string.IsNullOrEmpty(FilterText))
            {
                ROGrid.RemoveWhere("GF", true);
            }
            else
            {
                ROGrid.AddWhere("GF", FilterText);
            }
            ROGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Moves the sort to NAME for index 0 or to CODE for index 1, then reloads. It is skipped
        /// before Started because Window_Loaded sets the index during setup.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (SortOrder.SelectedIndex == 0)
                {
                    ROGrid.SetSortColumn("NAME");
                }
                else
                {
                    ROGrid.SetSortColumn("CODE");
                }
                ROGrid.Reset();
                PushFocus();
            }
        }
        #endregion Selection

        #region Window Selection
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion Window Selection 

        #region Grid Processing

        /// <summary>
        /// Returns keyboard focus to the goods grid after a panel or message closes.
        /// </summary>
        public void PushFocus()
        {
            ROGrid.Focus();
        }

        /// <summary>
        /// Puts keyboard focus on the batch grid while the batch panel is open.
        /// </summary>
        public void PushBatchFocus()
        {
            ROBGrid.Focus();
        }
        #endregion Grid Processing 

        #region ROSettings

        /// <summary>
        /// Opens ROBox for the global formula. Goods is cleared, and InitBox is called with goods
        /// 0, which makes ReOrder_Click treat the result as a global save. The box is seeded with
        /// the formula and transactions held in Settings. GridPanel stays disabled until
        /// ReOrder_Click runs.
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
        #endregion ROSettings 

        #region ReOrderLevel Formula
        /// <summary>
        /// Runs when ROBox closes. It re-enables the grid first so the grid is usable on every
        /// path. Unless the box was cancelled, it then saves globally when the box was opened with
        /// goods 0, and for that goods otherwise.
        /// </summary>
        private void ReOrder_Click(object sender, RoutedEventArgs e)
        {
            GridPanel.IsEnabled = true;
            if (!ROBox.IsCancelled)
            {
                if (ROBox.Goods == 0)
                {
                    SaveROGlobal();
                }
                else
                {
                    SaveROGoods();
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Saves the global formula, transaction list and default lead time through
        /// ONEX.ROSETTINGS. Settings is updated only after the procedure returns, so a failed save
        /// leaves the values in memory unchanged.
        /// </summary>
        private void SaveROGlobal()
        {
            bool retval = false;
            SqlConnection Connection = null;
            try
            {
                string Formula = Utility.GetValidatedSQLText(ROBox.GetFormula()).Trim();
                string Trans = Utility.GetValidatedSQLText(ROBox.GetTransactions()).Trim();
                // The formula and the list must be both empty or both filled. A formula with an
                // empty list, or a list with no formula, is rejected before any connection opens.
                if ((Formula.Length > 0 && Trans.Length == 0) || (Formula.Length == 0 && Trans.Length > 0))
                {
                    throw new DorlenoException("Invalid formula\nor list of transactions !");
                }
                Connection = ConnectionString.GetConnection();
                SqlCommand Update = new SqlCommand("EXEC ONEX.ROSETTINGS @OPERATOR, @SESSION, @ROFORMULA, @DLEADTIME, @ROTRANS; ", Connection);
                Update.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Update.Parameters.AddWithValue("@SESSION", Settings.Session);
                Update.Parameters.AddWithValue("@ROFORMULA", Formula);
                Update.Parameters.AddWithValue("@DLEADTIME", ROBox.GetLeadTime());
                Update.Parameters.AddWithValue("@ROTRANS", Trans);
                Update.ExecuteNonQuery();
                // These values are what RO_Settings shows next time, and what ROCalculateAsync
                // falls back to for items without their own formula.
                Settings.ROFormula = Formula;
                Settings.DLeadTime = ROBox.GetLeadTime();
                Settings.ROTrans = Trans;
                retval = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (retval)
            {
                // The confirmation shows only when every step succeeded, and only after the
                // connection is closed.
                AlertBox.MessageBoxEx("Saved global reorder settings !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }

        /// <summary>
        /// Saves a formula, a transaction list and the per-batch flag for the single item in
        /// ROBox.Goods, through ONEX.REOFORMULA at the current location. The form is checked with
        /// IsValid first, and the same both-or-neither rule as the global save applies.
        /// </summary>
        private void SaveROGoods()
        {
            if (this.IsValid())
            {
                bool retval = false;
                SqlConnection Connection = null;
                try
                {
                    string Formula = Utility.GetValidatedSQLText(ROBox.GetFormula()).Trim();
                    string Trans = Utility.GetValidatedSQLText(ROBox.GetTransactions()).Trim();
                    // This local string named Batch hides the int field Batch inside this method.
                    // It holds "Y" or "N" for @BREORDER.
                    string Batch = ROBox.IsBatch() ? "Y" : "N";
                    if ((Formula.Length > 0 && Trans.Length == 0) || (Formula.Length == 0 && Trans.Length > 0))
                    {
                        throw new DorlenoException("Invalid formula\nor list of transactions !");
                    }
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Update = new SqlCommand("EXEC ONEX.REOFORMULA @OPERATOR, @SESSION, @LOCATION, @GOODS, @ROFORMULA, @ROTRANS, @BREORDER; ", Connection);
                    Update.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Update.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Update.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Update.Parameters.AddWithValue("@GOODS", ROBox.Goods);
                    Update.Parameters.AddWithValue("@ROFORMULA", Formula);
                    Update.Parameters.AddWithValue("@ROTRANS", Trans);
                    Update.Parameters.AddWithValue("@BREORDER", Batch);
                    Update.ExecuteNonQuery();
                    retval = true;
                }
                catch (Exception Ex)
                {
                    retval = false;
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                if (retval)
                {
                    AlertBox.MessageBoxEx(ROBox.GoodsName + "\nSaved reorder settings !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The goods grid is refreshed only after a successful save; after a failure it
                    // is left as it was.
                    ROGrid.RepositionRefresh();
                }
                PushFocus();
            }
        }

        /// <summary>
        /// Opens ROBox for the current goods row. It reads ID, NAME, BREORDER and BATCH from the
        /// row, and any missing field aborts with a read error. It then loads that item's own
        /// formula with GetData, which reads the Goods field, so Goods must be set before that
        /// call.
        /// </summary>
        private void Formula_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ROGrid.HasRows())
            {
                try
                {
                    Goods = 0;
                    GoodsName = "";
                    Batch = 0;
                    BatchName = "";

                    bool Batches = false;
                    bool Varying = false;
                    FieldValue FV = ROGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        Goods = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = ROGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                    {
                        GoodsName = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = ROGrid.GetCurrentFieldValue("BREORDER");
                    if (FV.Present)
                    {
                        // Batches comes from BREORDER and Varying from the BATCH column; both are
                        // passed to InitBox.
                        Batches = (string)FV.Value == "Y" ? true : false;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = ROGrid.GetCurrentFieldValue("BATCH");
                    if (FV.Present)
                    {
                        Varying = (string)FV.Value == "Y" ? true : false;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // When GetData fails it has already shown the error, and the box stays closed.
                    // When the item has no row of its own, the box opens with an empty formula and
                    // list.
                    var (retval, formula, toptrans) = GetData();
                    if (retval)
                    {
                        ROBox.SetFormula(formula);
                        ROBox.SetTransactions(toptrans);
                        ROBox.InitBox(Goods, GoodsName, Batches, Varying);
                        GridPanel.IsEnabled = false;
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Reads the item's formula and transaction list from the ONEX.REO row with TYPE 'S' for
        /// the current location and Goods. Exactly one matching row fills both strings. Zero rows,
        /// or more than one, leave them empty and still return true. Only an exception returns
        /// false, after it has been shown.
        /// </summary>
        public Tuple<bool, string, string> GetData()
        {
            string formula = "";
            string translist = "";
            bool retval = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand GetRowsQuery = new SqlCommand("SELECT * FROM ONEX.REO WHERE TYPE = 'S' AND LOCATION = " + Settings.Location.ToString() + " AND GOODS = " + Goods.ToString(), Connection);
                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(GetRowsQuery);
                DA.Fill(DS, "T");
                DataTable DT = DS.Tables["T"];
                if (DT.Rows.Count == 1)
                {
                    // A NULL in either column makes the string cast throw, and the catch turns
                    // that into a false result.
                    formula = (string)DT.Rows[0]["ROFORMULA"];
                    translist = (string)DT.Rows[0]["ROTRANS"];
                }
                retval = true;
            }
            catch (Exception Ex)
            {
                retval = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return new Tuple<bool, string, string>(retval, formula, translist);
        }

        /// <summary>
        /// Loads everything the level editor needs for Goods and, when Batch is above 0, for that
        /// batch; then fills the editor and opens SafetyBorder. It makes three reads on one
        /// command: the goods with its unit, the batch row, and the stored level row with TYPE 'R'.
        /// Fields and controls are changed only after the connection is closed and the wait has
        /// ended, and only when every read succeeded. On failure the editor stays closed and the
        /// method returns false.
        /// </summary>
        public async Task<bool> GetROData()
        {
            string goodsname = "";
            string batchname = "";
            string unit = "";
            string division = "";

            decimal conversion = 0;
            bool varying = false;
            decimal reorder = 0;
            decimal safety = 0;
            decimal minimum = 0;
            decimal maximum = 0;
            decimal lotsize = 0;
            // Defaults used when no level row exists: every quantity 0, manual off, and the lead
            // time from the global default.
            Int32 leadtime = Settings.DLeadTime;
            bool manual = false;
            bool retval = false;

            SqlConnection connection = null;
            try
            {
                StartWait();
                connection = await ConnectionString.GetConnectionAsync();

                string sql = "SELECT G.NAME AS GNAME, G.TYPE AS GTYPE, G.BATCH, IIF(G.BATCH = 'N', 'N', ONEX.VARCON(G.ID)) AS VARCON, G.BREORDER, U.* " +
                             "FROM ONEX.GOODS AS G INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID WHERE G.ID = " + Goods.ToString();
                SqlCommand command = new SqlCommand(sql, connection);
                command.CommandTimeout = 0;
                DataTable table = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                if (table.Rows.Count == 1)
                {
                    goodsname = (string)table.Rows[0]["GNAME"];
                    unit = (string)table.Rows[0]["UNIT"];
                    division = (string)table.Rows[0]["DIVISION"];
                    conversion = (decimal)table.Rows[0]["CONVERSION"];
                    varying = (string)table.Rows[0]["VARCON"] == "Y" ? true : false;
                    bool batches = (string)table.Rows[0]["BREORDER"] == "Y" ? true : false;
                    // A service has no stock levels to keep, so it is refused.
                    if ((string)table.Rows[0]["GTYPE"] == "S")
                    {
                        throw new DorlenoException(goodsname + "\nis a service !");
                    }
                    // An item that keeps levels per batch can be edited only with a batch chosen,
                    // which happens through BEdit_Click. Edit_Click always leaves Batch at 0, so
                    // for such items it ends here.
                    if (batches && Batch == 0)
                    {
                        throw new DorlenoException(goodsname + "\nis enabled to maintain Reorder/Safety Levels for its " + Settings.BatchesCaption + " !" +
                                                    "\n\nPlease click on " + Settings.BatchesCaption + "\nto save Reorder/Safety Levels for each of its " + Settings.BatchCaption + ".");
                    }
                    // Batched goods with a variable conversion factor also need a batch, because
                    // for a batch the conversion used to split quantities comes from the batch
                    // row.
                    if (varying && Batch == 0)
                    {
                        throw new DorlenoException(goodsname + "\nis maintained in batches\nwith variable Conversion Factor !" +
                                                    "\n\nPlease enable this item to maintain Reorder/Safety Levels" +
                                                    "\nfor its " + Settings.BatchesCaption + " first and then click on" +
                                                    "\n" + Settings.BatchesCaption + " button to save these values for each of its " + Settings.BatchCaption + ".");
                    }
                }
                else
                {
                    throw new DorlenoException("Could not read data !");
                }

                // For a batch, its own CONVERSION replaces the unit's. With a unit conversion of
                // 12 and a batch conversion of 10, for example, quantities are split by 10.
                if (Batch > 0)
                {
                    sql = "SELECT * FROM ONEX.BATCH WHERE ID = " + Batch.ToString();
                    command.CommandText = sql;
                    table = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                    if (table.Rows.Count == 1)
                    {
                        batchname = (string)table.Rows[0]["NAME"];
                        conversion = (decimal)table.Rows[0]["CONVERSION"];
                    }
                    else
                    {
                        throw new DorlenoException("Could not read data !");
                    }
                }

                // A level row is keyed by location, goods and batch; Batch 0 reads the item-level
                // row.
                sql = "SELECT * FROM ONEX.REO WHERE TYPE = 'R'  AND LOCATION = " + Settings.Location.ToString() + " AND GOODS = " + Goods.ToString() + " AND BATCH = " + Batch.ToString();
                command.CommandText = sql;
                table = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                // Any other row count keeps the defaults above, so the editor opens blank rather
                // than failing.
                if (table.Rows.Count == 1)
                {
                    manual = (string)table.Rows[0]["ROMANUAL"] == "Y" ? true : false;
                    reorder = (decimal)table.Rows[0]["REORDER"];
                    safety = (decimal)table.Rows[0]["SAFETY"];
                    minimum = (decimal)table.Rows[0]["MINIMUM"];
                    maximum = (decimal)table.Rows[0]["MAXIMUM"];
                    lotsize = (decimal)table.Rows[0]["LOTSIZE"];
                    leadtime = (Int32)table.Rows[0]["LEADTIME"];
                }

                retval = true;
            }
            catch (Exception Ex)
            {
                retval = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopWait();
            }

            if (retval)
            {
                GoodsName = goodsname;
                BatchName = batchname;
                Conversion = conversion;
                // The caption names the batch on a second line only when a batch name was loaded.
                ROCaption.Text = "Item : " + goodsname + (!String.IsNullOrEmpty(batchname) ? "\n" + Settings.BatchCaption + " : " + batchname : "");
                Manual.IsChecked = manual;
                Unit.Text = unit;
                Division.Text = division;
                // The division boxes matter only when quantities split into units and divisions.
                // With conversion 0 they collapse, and their amounts are set to 0 below, so
                // SaveROSGoods adds nothing from them.
                Division.Visibility = Conversion > 0M ? Visibility.Visible : Visibility.Collapsed;
                DReorder.Visibility = Conversion > 0M ? Visibility.Visible : Visibility.Collapsed;
                DSafety.Visibility = Conversion > 0M ? Visibility.Visible : Visibility.Collapsed;
                DMinimum.Visibility = Conversion > 0M ? Visibility.Visible : Visibility.Collapsed;
                DMaximum.Visibility = Conversion > 0M ? Visibility.Visible : Visibility.Collapsed;
                DLotsize.Visibility = Conversion > 0M ? Visibility.Visible : Visibility.Collapsed;
                // The reorder boxes are editable only when levels are kept by hand; Manual_Clicked
                // keeps this in step when the box is toggled. The safety, minimum, maximum and
                // lot-size boxes stay editable either way.
                UReorder.IsEnabled = manual;
                DReorder.IsEnabled = manual;
                // Conversion 0 means no division, so each whole stored value goes into its unit
                // box.
                if (Conversion == 0M)
                {
                    UReorder.OriginalAmount = reorder;
                    DReorder.OriginalAmount = 0M;
                    USafety.OriginalAmount = safety;
                    DSafety.OriginalAmount = 0M;
                    UMinimum.OriginalAmount = minimum;
                    DMinimum.OriginalAmount = 0M;
                    UMaximum.OriginalAmount = maximum;
                    DMaximum.OriginalAmount = 0M;
                    ULotSize.OriginalAmount = lotsize;
                    DLotsize.OriginalAmount = 0M;
                }
                else
                {
                    // Splits the stored quantity, which is held in divisions, into whole units and
                    // a remainder of divisions. For example, with conversion 12 and reorder 30,
                    // Floor(30/12) = 2 units and 30 % 12 = 6 divisions. The decimal remainder
                    // keeps any fraction of a division.
                    UReorder.OriginalAmount = Math.Floor(reorder / Conversion);
                    DReorder.OriginalAmount = reorder % Conversion;
                    USafety.OriginalAmount = Math.Floor(safety / Conversion);
                    DSafety.OriginalAmount = safety % Conversion;
                    UMinimum.OriginalAmount = Math.Floor(minimum / Conversion);
                    DMinimum.OriginalAmount = minimum % Conversion;
                    UMaximum.OriginalAmount = Math.Floor(maximum / Conversion);
                    DMaximum.OriginalAmount = maximum % Conversion;
                    ULotSize.OriginalAmount = Math.Floor(lotsize / Conversion);
                    DLotsize.OriginalAmount = lotsize % Conversion;
                }
                LeadTime.OriginalAmount = leadtime;
                // The grid stays locked while the editor is open. ROL_Cancel or a successful save
                // unlocks it.
                GridPanel.IsEnabled = false;
                SafetyBorder.Visibility = Visibility.Visible;
            }
            return retval;
        }

        /// <summary>
        /// Edits the item-level values of the current goods row. It clears the selection fields,
        /// sets Goods from the row and calls GetROData with Batch 0. GetROData shows its own
        /// errors; the catch here covers a missing ID. Since nothing awaits an async void handler,
        /// exceptions must be caught inside it.
        /// </summary>
        private async void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ROGrid.HasRows())
            {
                try
                {
                    Goods = 0;
                    GoodsName = "";
                    Batch = 0;
                    BatchName = "";

                    FieldValue FV = ROGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        Goods = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    await GetROData();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Closes the editor without saving. Anything typed is discarded when the next GetROData
        /// reloads the boxes.
        /// </summary>
        private void ROL_Cancel(object sender, RoutedEventArgs e)
        {
            SafetyBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Keeps the reorder boxes editable only while Manual is checked, matching the state
        /// GetROData sets when the editor opens.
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
        /// Writes the edited levels for Goods and Batch at the current location through
        /// ONEX.REOLEVELS. The checkbox becomes ROMANUAL "Y" or "N". Each quantity is rebuilt from
        /// its two boxes as units × Conversion + divisions, the inverse of the split in GetROData.
        /// For example, 2 units and 6 divisions at conversion 12 give 30. With conversion 0 the
        /// multiplier is 1, and the division box, held at 0, adds nothing.
        /// </summary>
        private void SaveROSGoods()
        {
            if (this.IsValid())
            {
                bool retval = false;
                SqlConnection Connection = null;
                try
                {
                    // A lead time of 0 or less is refused before any connection opens.
                    if (LeadTime.Amount <= 0)
                    {
                        throw new DorlenoException("Lead Time must be greater than zero !");
                    }
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Update = new SqlCommand("EXEC ONEX.REOLEVELS @OPERATOR, @SESSION, @LOCATION, @GOODS, @BATCH, @ROMANUAL, @REORDER, @SAFETY, @MINIMUM, @MAXIMUM, @LOTSIZE, @LEADTIME;", Connection);
                    Update.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Update.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Update.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Update.Parameters.AddWithValue("@GOODS", Goods);
                    Update.Parameters.AddWithValue("@BATCH", Batch);
                    Update.Parameters.AddWithValue("@ROMANUAL", Manual.IsChecked.Value ? "Y" : "N");
                    Update.Parameters.AddWithValue("@REORDER", (UReorder.Amount * (Conversion > 0M ? Conversion : 1M)) + DReorder.Amount);
                    Update.Parameters.AddWithValue("@SAFETY", (USafety.Amount * (Conversion > 0M ? Conversion : 1M)) + DSafety.Amount);
                    Update.Parameters.AddWithValue("@MINIMUM", (UMinimum.Amount * (Conversion > 0M ? Conversion : 1M)) + DMinimum.Amount);
                    Update.Parameters.AddWithValue("@MAXIMUM", (UMaximum.Amount * (Conversion > 0M ? Conversion : 1M)) + DMaximum.Amount);
                    Update.Parameters.AddWithValue("@LOTSIZE", (ULotSize.Amount * (Conversion > 0M ? Conversion : 1M)) + DLotsize.Amount);
                    // The decimal amount is cast to Int32, which drops any fraction; 7.9 days, for
                    // example, are sent as 7.
                    Update.Parameters.AddWithValue("@LEADTIME", (Int32)LeadTime.Amount);
                    Update.ExecuteNonQuery();
                    retval = true;
                }
                catch (Exception Ex)
                {
                    retval = false;
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                if (retval)
                {
                    AlertBox.MessageBoxEx(GoodsName + (Batch > 0 ? "\n" + Settings.BatchCaption + " : " + BatchName : "") + "\nSaved Reorder and Safety Levels !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
                    SafetyBorder.Visibility = Visibility.Hidden;
                    GridPanel.IsEnabled = true;
                    // The goods grid is refreshed after every save. After a batch save the batch
                    // grid is refreshed as well, since it shows the batch's own values.
                    ROGrid.RepositionRefresh();
                    if (Batch > 0)
                    {
                        ROBGrid.RepositionRefresh();
                    }
                }
                PushFocus();
            }
        }

        /// <summary>
        /// Save button of the level editor.
        /// </summary>
        private void ROL_Save(object sender, RoutedEventArgs e)
        {
            SaveROSGoods();
        }

        /// <summary>
        /// Recomputes levels for every inventory item at the location and saves them in one call.
        /// It checks the period and the seasonal factor, refills the work table with the period's
        /// movements, and picks each item's formula: its own, or the global one. For each item, or
        /// each batch of an item kept per batch, it skips levels kept by hand and evaluates the
        /// formula with GetQuantityAsync. Results collect in ExtendibleParameters and go to
        /// ONEX.SAVEREORDER as a table-valued parameter. Any error is shown and returns false, and
        /// the wait ends in finally.
        /// </summary>
        public async Task<bool> ROCalculateAsync()
        {
            bool retval = false;
            DataTable ExtendibleParameters = ExtendibleType.GetTable();

            SqlConnection connection = null;
            try
            {
                StartWait();
                decimal quantity = 0;

                DateTime sdate = DateExtension.GetJustDate(From.Date.Value.Date);
                DateTime edate = DateExtension.GetJustDate(To.Date.Value.Date);
                if (sdate > edate)
                {
                    throw new DorlenoException("Invalid Period !");
                }
                TimeSpan ts = edate - sdate;
                // The period counts both end dates. Dates 29 days apart give 30 days, and equal
                // dates give 1, so the divisor in GetQuantityAsync is never 0.
                int days = ts.Days + 1;
                decimal factor = SFactor.Amount;
                // The factor replaces F in the formula, so only a positive multiplier is accepted.
                if (factor <= 0M)
                {
                    throw new DorlenoException("Invalid Seasonal Factor !");
                }
                // The work table is emptied first so the totals cover only this period; without
                // this, rows left from an earlier run would be counted again.
                string sql = "DELETE FROM ONEX." + TableName;
                connection = await ConnectionString.GetConnectionAsync();
                SqlCommand command = new SqlCommand(sql, connection);
                command.CommandTimeout = 0;
                await command.ExecuteNonQueryAsync();
                // The work table's columns are filled by position from ONEX.MATERIALMOVEMENT for
                // the chosen dates and location, rounded to the global number of decimals.
                sql = "INSERT INTO ONEX." + TableName + " SELECT * FROM ONEX.MATERIALMOVEMENT(@FROM, @TO, 'D', @LOCATION, 0, 0, @ROUND);";
                command.CommandText = sql;
                command.Parameters.AddWithValue("@FROM", sdate);
                command.Parameters.AddWithValue("@TO", edate);
                command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                command.Parameters.AddWithValue("@ROUND", Settings.Global.Decimals);
                await command.ExecuteNonQueryAsync();
                // Reads inventory goods (TYPE 'G', INVENTORY 'Y') with their goods-info safety,
                // scaled by the unit conversion when that is positive. A left join adds the item's
                // own formula row (REO TYPE 'S' for this location). IIF turns a missing formula or
                // list into an empty string, so the casts below never meet DBNull.
                sql = "SELECT G.ID AS GOODS, G.BATCH, G.BREORDER, (I.SAFETY * IIF(U.CONVERSION > 0, U.CONVERSION, 1)) AS SAFETY, IIF(R.ROFORMULA IS NOT NULL, R.ROFORMULA, '') AS ROFORMULA, IIF(R.ROTRANS IS NOT NULL, R.ROTRANS, '') AS ROTRANS " +
                             "FROM ONEX.GOODS AS G INNER JOIN ONEX.GOODSINFO AS I ON I.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID LEFT OUTER JOIN (SELECT * FROM ONEX.REO WHERE TYPE = 'S' AND LOCATION = @LOCATION) AS R ON R.GOODS = G.ID " +
                             "WHERE G.TYPE = 'G' AND G.INVENTORY = 'Y';";
                command.CommandText = sql;
                // The command is reused for every query and keeps its parameters between runs, so
                // each step clears them before adding its own.
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                DataTable GT = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                foreach (DataRow Row in GT.Rows)
                {
                    // An item without its own formula takes both the global formula and the global
                    // list, so it never mixes its own formula with the global list.
                    if (string.IsNullOrEmpty((string)Row["ROFORMULA"]))
                    {
                        Row["ROFORMULA"] = Settings.ROFormula;
                        Row["ROTRANS"] = Settings.ROTrans;
                    }
                }

                // Rows still without a formula, because the global one is empty too, are removed.
                // Looping from the end keeps RemoveAt from shifting rows that have not been
                // visited yet.
                for (int i = GT.Rows.Count - 1; i >= 0; i--)
                {
                    if (String.IsNullOrEmpty((string)GT.Rows[i]["ROFORMULA"]))
                    {
                        GT.Rows.RemoveAt(i);
                    }
                }

                // Every level row of the location is loaded once and then searched in memory for
                // each item and batch.
                sql = "SELECT * FROM ONEX.REO WHERE TYPE = 'R' AND LOCATION = @LOCATION;";
                command.CommandText = sql;
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                DataTable RT = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                foreach (DataRow Row in GT.Rows)
                {
                    int goods = (int)Row["GOODS"];
                    string formula = (string)Row["ROFORMULA"];
                    string trans = (string)Row["ROTRANS"];
                    decimal safety = (decimal)Row["SAFETY"];
                    // BREORDER "N" gives one calculation per item, at batch 0. Any other value
                    // calculates each batch of the item separately.
                    if ((string)Row["BREORDER"] == "N")
                    {
                        int batch = 0;
                        bool manual = false;
                        decimal safetyLevel = 0;
                        int leadTime = 0;
                        foreach (DataRow Row1 in RT.Rows)
                        {
                            // The match on location, goods and batch 0 finds the item's level row.
                            // A row kept by hand stops the search and marks the item to be
                            // skipped. Otherwise its stored safety and lead time are taken.
                            if ((int)Row1["LOCATION"] == Settings.Location && (int)Row1["GOODS"] == goods && (int)Row1["BATCH"] == 0)
                            {
                                if ((string)Row1["ROMANUAL"] == "Y")
                                {
                                    manual = true;
                                    break;
                                }
                                safetyLevel = (decimal)Row1["SAFETY"];
                                leadTime = (int)Row1["LEADTIME"];
                                break;
                            }
                        }
                        if (!manual)
                        {
                            // A stored value of 0 falls back: safety to the scaled goods-info
                            // value, and lead time to Settings.DLeadTime. For example, a stored
                            // safety of 0 with a goods-info safety of 2 at conversion 12 gives 24.
                            safetyLevel = safetyLevel > 0M ? safetyLevel : safety;
                            leadTime = leadTime > 0 ? leadTime : Settings.DLeadTime;
                            quantity = await GetQuantityAsync(command, goods, batch, days, factor, safetyLevel, leadTime, formula, trans);
                            // Negative results are clamped to 0, as happens when the net movement
                            // runs the other way from the one the Outwards option expects.
                            quantity = quantity > 0M ? quantity : 0M;
                            // The new row from ExtendibleParameters gets location, goods and
                            // quantity. BATCH is not set in this branch; the batch branch below
                            // sets it.
                            DataRow Report1 = ExtendibleType.NewRow(ExtendibleParameters);
                            Report1["LOCATION"] = Settings.Location;
                            Report1["GOODS"] = goods;
                            Report1["QUANTITY"] = quantity;
                        }
                    }
                    else
                    {
                        // Batches are read per item. The command text and parameters are set again
                        // here because GetQuantityAsync replaced them for the previous item.
                        sql = "SELECT * FROM ONEX.BATCH WHERE GOODS = @GOODS";
                        command.CommandText = sql;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@GOODS", goods);
                        DataTable BT = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                        foreach (DataRow Row1 in BT.Rows)
                        {
                            int batch = (int)Row1["ID"];
                            bool manual = false;
                            decimal safetyLevel = 0;
                            int leadTime = 0;
                            foreach (DataRow Row2 in RT.Rows)
                            {
                                // Same lookup as for items, but keyed on this batch's ID, so each
                                // batch can be kept by hand or use its own stored safety and lead
                                // time.
                                if ((int)Row2["LOCATION"] == Settings.Location && (int)Row2["GOODS"] == goods && (int)Row2["BATCH"] == batch)
                                {
                                    if ((string)Row2["ROMANUAL"] == "Y")
                                    {
                                        manual = true;
                                        break;
                                    }
                                    safetyLevel = (decimal)Row2["SAFETY"];
                                    leadTime = (int)Row2["LEADTIME"];
                                    break;
                                }
                            }
                            if (!manual)
                            {
                                safetyLevel = safetyLevel > 0M ? safetyLevel : safety;
                                leadTime = leadTime > 0 ? leadTime : Settings.DLeadTime;
                                quantity = await GetQuantityAsync(command, goods, batch, days, factor, safetyLevel, leadTime, formula, trans);
                                quantity = quantity > 0M ? quantity : 0M;
                                DataRow Report1 = ExtendibleType.NewRow(ExtendibleParameters);
                                Report1["LOCATION"] = Settings.Location;
                                Report1["GOODS"] = goods;
                                Report1["BATCH"] = batch;
                                Report1["QUANTITY"] = quantity;
                            }
                        }
                    }
                }
                // Renumber is applied once all rows are made, just before the table is sent.
                ExtendibleType.Renumber(ExtendibleParameters);
                sql = "EXEC ONEX.SAVEREORDER @OPERATOR, @SESSION, @T; ";
                command.CommandText = sql;
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // A Structured parameter sends the DataTable as a table-valued parameter. TypeName
                // must name the table type on the server, and the DataTable's columns must match
                // that type.
                command.Parameters.Add("@T", SqlDbType.Structured);
                command.Parameters["@T"].TypeName = "ONEX.EXTENDIBLETYPE";
                command.Parameters["@T"].Value = ExtendibleParameters;
                await command.ExecuteNonQueryAsync();
                retval = true;
            }
            catch (Exception Ex)
            {
                retval = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopWait();
            }

            // The success message shows only after the connection is closed and the wait has
            // ended.
            if (retval)
            {
                AlertBox.MessageBoxEx("Calculate Reorder Level\nsuccessfully completed and updated !", "Reorder Level", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return retval;
        }

        /// <summary>
        /// Computes one quantity by evaluating the formula on the movements in the work table. It
        /// totals INWARDS and OUTWARDS for the goods, and for one batch when bid is above 0. Only
        /// documents that ONEX.ISINDOCLIST accepts for the transaction list rotrans are counted.
        /// The net total becomes a daily rate, the formula's letters are replaced by numbers, and
        /// the text is computed. It overwrites the shared command's text and parameters.
        /// </summary>
        private async Task<decimal> GetQuantityAsync(SqlCommand command, int gid, int bid, int days, decimal factor, decimal safety, int leadtime, string roformula, string rotrans)
        {
            string sql = "SELECT SUM(INWARDS) AS INWARDS, SUM(OUTWARDS) AS OUTWARDS FROM ONEX." + TableName +
                         " WHERE GOODS = @GOODS" + (bid > 0 ? " AND BATCH = @BATCH" : "") + " AND ONEX.ISINDOCLIST(DOCUMENT, @DLIST) = 'Y';";
            command.CommandText = sql;
            command.Parameters.Clear();
            command.Parameters.AddWithValue("@GOODS", gid);
            if (bid > 0)
            {
                command.Parameters.AddWithValue("@BATCH", bid);
            }
            command.Parameters.AddWithValue("@DLIST", rotrans);
            DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(command));
            decimal inwards = 0M;
            decimal outwards = 0M;
            if (Table.Rows.Count == 1)
            {
                DataRow Row = Table.Rows[0];
                // SUM over no matching rows returns NULL, which is read here as 0.
                inwards = Row["INWARDS"] != DBNull.Value ? (decimal)Row["INWARDS"] : 0M;
                outwards = Row["OUTWARDS"] != DBNull.Value ? (decimal)Row["OUTWARDS"] : 0M;
            }
            // With Outwards checked the net figure is outwards minus inwards; otherwise it is
            // inwards minus outwards. The result is divided by days. For example, 400 out and 100
            // in over 30 days give 10 per day.
            decimal qty = ((bool)Outwards.IsChecked ? outwards - inwards : inwards - outwards) / days;
            // Replace is case-sensitive, so only capital D, F, L and S are replaced, and D goes
            // first. The inserted numbers contain no letters, so later replacements leave them
            // intact. For example, "D*L+S" with rate 10, lead time 7 and safety 20 becomes
            // "10.000000*7+20.000000" under a culture whose decimal separator is a dot.
            roformula = roformula.Trim().Replace("D", qty.ToString("F6"));
            roformula = roformula.Replace("F", factor.ToString("F6"));
            roformula = roformula.Replace("L", leadtime.ToString());
            roformula = roformula.Replace("S", safety.ToString("F6"));
            // The substituted text goes to InlineCalculator with 6, and the result of Compute is
            // returned as the quantity.
            InlineCalculator Calc = new InlineCalculator(roformula, 6);
            return Calc.Compute();
        }

        /// <summary>
        /// Runs the calculation. ROCalculateAsync catches and shows its own errors, so nothing
        /// escapes this async void handler.
        /// </summary>
        private async void ROCalculate_Click(object sender, RoutedEventArgs e)
        {
            await ROCalculateAsync();
        }

        /// <summary>
        /// Opens the ROBorder panel and locks the goods grid; RO_Close undoes both.
        /// </summary>
        private void Calculate_Click(object sender, RoutedEventArgs e)
        {
            GridPanel.IsEnabled = false;
            ROBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closing the panel refreshes the goods grid so that levels saved by a calculation appear.
        /// </summary>
        private void RO_Close(object sender, RoutedEventArgs e)
        {
            ROBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            ROGrid.RepositionRefresh();
            PushFocus();
        }
        #endregion ReOrderLevel Formula

        #region Batches

        /// <summary>
        /// Defines the batch grid. Its rows come from ONEX.BATCH and are limited to one item by
        /// SetBatchFilter. The level columns call the same server functions as the goods grid, but
        /// pass Goods and each row's batch ID.
        /// </summary>
        public void StartROBGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ROBGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            if (Settings.BatchSort == "N")
            {
                Column.IsSortColumn = true;
            }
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
            // The month-year and year-month formats show no day; any other setting uses the
            // country's date format.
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
            // The manufacture date column stays defined but hidden when manufacture dates are not
            // used, and the expiry column likewise.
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
            // Function is built now, while Goods is still 0 during Window_Loaded. GetReo itself is
            // also handed to the column as FunctionDelegate, so the grid holds a way to build the
            // text again with whatever Goods is at that time.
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
            // The hidden DATESORT column serves only as the sort key when BatchSort is "E"; with
            // "N" the name column sorts instead.
            if (Settings.BatchSort == "E")
            {
                Column.IsSortColumn = true;
            }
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
            ROBGrid.BrowseData = new SQLBrowse(ROBGrid, ConnectionString.Database, "ONEX.BATCH", null, null);
            ROBGrid.Start();
        }

        /// <summary>
        /// Builds the SQL expression for the batch grid's Reorder column. The location and the
        /// current Goods are written in as numbers, and ID refers to each batch row. Location 1 and
        /// goods 42, for example, give ONEX.GETREO('R', 'U', 1, 42, ID). The text goes stale
        /// whenever Goods changes.
        /// </summary>
        public string GetReo()
        {
            return "ONEX.GETREO('R', 'U', " + Settings.Location.ToString() + ", " + Goods.ToString() + ", ID)";
        }

        /// <summary>
        /// Same pattern for the lead time column, through ONEX.GETREOLEAD.
        /// </summary>
        public string GetLead()
        {
            return "ONEX.GETREOLEAD(" + Settings.Location.ToString() + ", " + Goods.ToString() + ", ID)";
        }

        /// <summary>
        /// Same pattern for the safety column, passing 'S'.
        /// </summary>
        public string GetSafety()
        {
            return "ONEX.GETREO('S', 'U', " + Settings.Location.ToString() + ", " + Goods.ToString() + ", ID)";
        }

        /// <summary>
        /// Same pattern for the minimum column, passing 'N'.
        /// </summary>
        public string GetMinimum()
        {
            return "ONEX.GETREO('N', 'U', " + Settings.Location.ToString() + ", " + Goods.ToString() + ", ID)";
        }

        /// <summary>
        /// Closes the batch panel and clears the selection, so a later RO_Settings or Edit_Click
        /// starts from nothing. It then refreshes the goods grid so its values reflect any batch
        /// saves.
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
        /// Edits one batch's levels. It keeps Goods from Batch_Click, takes Batch and BatchName
        /// from the current batch row, and calls GetROData, which then uses the batch's conversion.
        /// Focus returns to the batch grid afterwards.
        /// </summary>
        private async void BEdit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ROBGrid.HasRows())
            {
                try
                {
                    Batch = 0;
                    BatchName = "";

                    FieldValue FV = ROBGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        Batch = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = ROBGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                    {
                        BatchName = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    await GetROData();
                }
                catch (Exception Ex)
                {
                    // A failed read resets the batch fields, so Batch keeps no value from a
                    // selection that did not load.
                    Batch = 0;
                    BatchName = "";
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushBatchFocus();
        }

        /// <summary>
        /// Opens the batch panel for the current goods row. It sets Goods and GoodsName, which
        /// SetBatchFilter and the column builders such as GetReo read, shows the item caption and
        /// locks the goods grid. On an error Goods is cleared again and focus goes back to the
        /// goods grid.
        /// </summary>
        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ROGrid.HasRows())
            {
                try
                {
                    FieldValue FV = ROGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        Goods = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = ROGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                    {
                        GoodsName = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    BMCaption.Text = "Item : " + GoodsName;
                    BBorder.Visibility = Visibility.Visible;
                    GridPanel.IsEnabled = false;

                    // SetBatchFilter must run after Goods holds the new item, since both its
                    // filter and the column expressions are built from it.
                    SetBatchFilter();
                    PushBatchFocus();
                }
                catch (Exception Ex)
                {
                    Goods = 0;
                    GoodsName = "";
                    ExceptionMessage.ShowError(Ex, this.Title);
                    PushFocus();
                }
            }
        }

        /// <summary>
        /// Limits the batch grid to batches of Goods, under the where key "GD", and reloads it.
        /// ResetColumnFields is called only once Goods holds the new item, which is the value the
        /// column delegates read.
        /// </summary>
        private void SetBatchFilter()
        {
            string Filter = "GOODS  = " + Goods.ToString();
            ROBGrid.AddWhere("GD", Filter);
            ROBGrid.Reset();
            ROBGrid.ResetColumnFields();
            ROBGrid.Reset();
        }
        #endregion Batches
    }
    /************************************ ReOrderLevel Ends ***********************************/
}
