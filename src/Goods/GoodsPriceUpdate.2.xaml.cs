/*
 * Shows the price update rows stored for one chosen date in a browse grid over ONEX.PRICEUPDATE,
 * and lets the user add or delete rows. Loading builds the grid columns once and then applies a
 * date filter. Later date changes reapply the filter only after the Started flag is set. New rows
 * come from a modal NewPriceUpdate dialog that opens on the selected date. Deletes run a stored
 * procedure with the current row's hidden ID. Each handler except the close handlers ends by
 * returning focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dorleno;
using Microsoft.Data.SqlClient;
using System.Windows.Controls;

namespace Dorleno.Goods
{
    public partial class GoodsPriceUpdate : Window
    {
        /// <summary>
        /// Date_Changed checks this flag, so date-change events raised while Window_Loaded is still
        /// setting up the picker do not filter a grid that StartGrid has not yet configured.
        /// </summary>
        private bool Started = false;

        public GoodsPriceUpdate()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Extends the selectable range one year past its current end so future-dated price
            // changes can be picked; with no end set (null) the range stays open.
            Date.EndDate = Date.EndDate?.AddDays(365);
            Date.OriginalDate = Utility.GetReportDate();
            try
            {
                // StartGrid must run before SetFilter, because SetFilter adds a where clause to
                // the BrowseData that StartGrid creates; if StartGrid throws, SetFilter is skipped
                // and the error is shown.
                StartGrid();
                SetFilter();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Set outside the try block, so it becomes true even when loading failed, and later
            // date changes will call SetFilter anyway.
            Started = true;
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Called at the end of each action handler so keyboard input returns to the grid after
        /// dialogs and errors.
        /// </summary>
        public void PushFocus()
        {
            PriceUpdateGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NewPriceUpdate create = new NewPriceUpdate();
                // Date.Date.Value throws if no date is selected; the catch below reports that
                // instead of opening the dialog.
                create.Date.OriginalDate = Date.Date.Value;
                create.Owner = this;
                create.ShowDialog();
                // Done is read only after ShowDialog returns; if the dialog was cancelled the grid
                // is left as it is.
                if (create.Done)
                {
                    // The new row's ID is passed as text so the grid can move to the row whose
                    // primary key (the hidden ID column) matches.
                    PriceUpdateGrid.RepositionNew(create.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (PriceUpdateGrid.HasRows())
                {
                    FieldValue id = PriceUpdateGrid.GetCurrentFieldValue("ID");
                    // When the current row has no ID value, nothing is deleted and only focus is
                    // restored.
                    if (id.Present)
                    {
                        ErrorReturnResult Result = ErrorReturnResult.NoError;
                        // The cast relies on the ID column being declared with the Integer data
                        // type in StartGrid.
                        int ID = (int)id.Value;
                        SqlConnection Conn = null;
                        try
                        {
                            Conn = ConnectionString.GetConnection();
                            SqlCommand Comm = new SqlCommand("EXEC ONEX.DELETEPRICEUPDATE @OPERATOR, @SESSION, @ID; ", Conn);
                            // A timeout of zero makes the command wait without limit for the
                            // procedure to finish.
                            Comm.CommandTimeout = 0;
                            // Operator and session are sent with the row ID in the same order the
                            // EXEC text lists the parameters.
                            Comm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Comm.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Comm.Parameters.AddWithValue("@ID", ID);
                            Comm.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // Result takes whatever ShowError returns, and the grid drops the row
                            // only when that value is NoError.
                            Result = ExceptionMessage.ShowError(ex, "Delete Update Rates");
                        }
                        finally
                        {
                            // Runs on success and failure alike; Conn is still null here if
                            // GetConnection itself threw.
                            ConnectionString.CloseConnection(Conn);
                        }
                        if (Result == ErrorReturnResult.NoError)
                        {
                            PriceUpdateGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Adds the columns in display order, then binds the grid to its data source and starts it;
        /// each FieldName repeats the alias used in its Function expression, so the grid can find
        /// the computed value.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn column;

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "GOODSNAME";
            // Name, code and batch columns are computed in SQL from the GOODS and BATCH values of
            // each row.
            column.Function = "ONEX.GETGOODSNAME(GOODS) AS GOODSNAME";
            column.FillGrid = true;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.Footer = "";
            column.FieldName = "GOODSCODE";
            column.Function = "ONEX.GETGOODSCODE(GOODS) AS GOODSCODE";
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Batch";
            column.Footer = "";
            column.FieldName = "BATCHNAME";
            column.Function = "ONEX.GETBATCHNAME(BATCH) AS BATCHNAME";
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Purchase";
            column.Footer = "";
            column.FieldName = "PRATE";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            // Each decimal column shares the global number format, centring and
            // Utility.CoerceDecimal, so purchase, M.R.P., cost and the four sale rates behave
            // alike.
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "M.R.P.";
            column.ToolTip = "Maximum Retail Price";
            column.Footer = "";
            column.FieldName = "MRP";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Cost";
            column.Footer = "";
            column.FieldName = "COSTRATE";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            // The four sale-rate headers come from Settings, so their labels follow the configured
            // rate names rather than fixed text.
            column.Header = Settings.SellingRates.SaleRateA;
            column.Footer = "";
            column.FieldName = "SRATEA";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = Settings.SellingRates.SaleRateB;
            column.Footer = "";
            column.FieldName = "SRATEB";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = Settings.SellingRates.SaleRateC;
            column.Footer = "";
            column.FieldName = "SRATEC";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = Settings.SellingRates.SaleRateD;
            column.Footer = "";
            column.FieldName = "SRATED";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            // Hidden primary key read by Delete_Click and used by RepositionNew to locate rows.
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.String;
            column.Header = "GOODSSORT";
            column.Footer = "";
            column.FieldName = "GOODSSORT";
            // Hidden column that sets the grid's row order.
            column.IsSortColumn = true;
            column.Hidden = true;
            PriceUpdateGrid.Columns.Add(column);

            // BrowseData is assigned only after every column is added, and Start is called last.
            PriceUpdateGrid.BrowseData = new SQLBrowse(PriceUpdateGrid, ConnectionString.Database, "ONEX.PRICEUPDATE", null, null);
            PriceUpdateGrid.Start();
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            // Ignores changes made before Window_Loaded has finished.
            if (Started)
            {
                SetFilter();
            }
        }

        public void SetFilter()
        {
            // The filter compares the DATE column with the picker's date as a quoted SQL literal;
            // Date.Date.Value throws if the picker is empty.
            string filter = "DATE = '" + Date.Date.Value.GetJustDateSQL() + "'";
            // The clause is stored under the key DT, and Reset then reloads the grid for the new
            // date.
            PriceUpdateGrid.AddWhere("DT", filter);
            PriceUpdateGrid.Reset();
        }
    }
}
