/*
 * Shows the price updates recorded for one date in a grid read from ONEX.PRICEUPDATE, and lets the
 * user add or remove them. Window_Loaded widens the date picker's range and seeds it with the
 * report date. StartGrid then defines the columns, and SetFilter limits the rows to the chosen
 * date and reloads them. After Started is set, every date change reruns SetFilter. New opens a
 * NewPriceUpdate dialog for the selected date and moves to the new row by its ID. Delete runs
 * ONEX.DELETEPRICEUPDATE for the current row's hidden ID and removes the row only when no error
 * was reported, and focus returns to the grid after each action.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;
namespace Dorleno.Goods
{
    public partial class GoodsPriceUpdate : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded has built the grid and applied the first filter, so
        /// Date_Changed does nothing before then; it is set even when that setup threw.
        /// </summary>
        private bool Started;

        public GoodsPriceUpdate()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Pushes the picker's upper limit 365 days past its current value so later dates can
            // be chosen, e.g. a limit of day N becomes day N + 365; with no limit set (null, as
            // here) the picker stays without one.
            Date.EndDate = Date.EndDate?.AddDays(365);

            // The report date becomes the starting selection that SetFilter reads.
            Date.OriginalDate = Utility.GetReportDate();

            try
            {
                // Columns must be defined and the grid started before SetFilter adds its condition
                // and resets it.
                StartGrid();

                SetFilter();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            Started = true;

            PushFocus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            PriceUpdateGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NewPriceUpdate update = new NewPriceUpdate();

                // The dialog opens on the date shown here, so a new update defaults to the list
                // being viewed.
                update.Date.OriginalDate = Date.Date.Value;

                update.Owner = this;
                update.ShowDialog();
                // Done and ID are read after ShowDialog returns; when Done is false the grid is
                // left as it is.
                if (update.Done)
                {
                    // The ID goes in as text, matching the hidden primary key column ID defined in
                    // StartGrid.
                    PriceUpdateGrid.RepositionNew(update.ID.ToString());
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
            // Nothing is deleted unless the window passes IsValid and the grid has at least one
            // row; focus still returns to the grid either way.
            if (this.IsValid() && PriceUpdateGrid.HasRows())
            {
                FieldValue field = PriceUpdateGrid.GetCurrentFieldValue("ID");

                // When Present is false, no command is run.
                if (field.Present)
                {
                    // Stays NoError unless the catch below replaces it with what ShowError
                    // returns, and only NoError lets the row leave the grid.
                    ErrorReturnResult result = ErrorReturnResult.NoError;
                    // The cast unboxes directly, so the value must be an int, as the Integer ID
                    // column gives.
                    int id = (int)field.Value;

                    // Declared outside the try so the finally block can hand it to CloseConnection
                    // whether the command succeeds or throws.
                    SqlConnection cn = null;
                    try
                    {
                        cn = ConnectionString.GetConnection();
                        // The procedure receives the operator and session from Settings along with
                        // the row ID, all passed as parameters.
                        SqlCommand cm = new SqlCommand("EXEC ONEX.DELETEPRICEUPDATE @OPERATOR, @SESSION, @ID; ", cn);
                        cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cm.Parameters.AddWithValue("@ID", id);
                        // Zero removes the command time limit, so a slow delete waits rather than
                        // failing.
                        cm.CommandTimeout = 0;
                        cm.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        result = ExceptionMessage.ShowError(ex, "Delete Update Rates");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(cn);
                    }

                    // A delete that raised an error leaves the row in the grid.
                    if (result == ErrorReturnResult.NoError)
                    {
                        PriceUpdateGrid.RepositionDelete();
                    }
                }
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Each column pairs a FieldName with, where needed, a Function expression whose alias
            // matches that FieldName; this is how the GOODS and BATCH values become names and
            // codes.
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "GOODSNAME";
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
            // Every rate column shares the global number format, right alignment and
            // Utility.CoerceDecimal, so the seven decimal columns display and accept values alike.
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "M.R.P.";
            column.ToolTip = "Maximum Retail Price";
            column.Footer = "";
            column.FieldName = "MRP";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Cost";
            column.Footer = "";
            column.FieldName = "COSTRATE";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            // The four selling rate headers come from Settings.SellingRates, so their captions
            // follow configuration rather than being fixed here.
            column.Header = Settings.SellingRates.SaleRateA;
            column.Footer = "";
            column.FieldName = "SRATEA";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = Settings.SellingRates.SaleRateB;
            column.Footer = "";
            column.FieldName = "SRATEB";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = Settings.SellingRates.SaleRateC;
            column.Footer = "";
            column.FieldName = "SRATEC";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = Settings.SellingRates.SaleRateD;
            column.Footer = "";
            column.FieldName = "SRATED";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.CoerceDecimal = Utility.CoerceDecimal;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            // This hidden primary key is the value Delete_Click reads and New_Click repositions
            // to.
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PriceUpdateGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, PriceUpdateGrid);
            column.DataType = DGridDataType.String;
            column.Header = "GOODSSORT";
            column.Footer = "";
            column.FieldName = "GOODSSORT";
            // GOODSSORT is never shown but is flagged as the sort column for the rows.
            column.IsSortColumn = true;
            column.Hidden = true;
            PriceUpdateGrid.Columns.Add(column);

            // The source table is attached only after all columns are added, and Start follows it.
            PriceUpdateGrid.BrowseData = new SQLBrowse(PriceUpdateGrid, ConnectionString.Database, "ONEX.PRICEUPDATE", null, null);

            PriceUpdateGrid.Start();
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            // Until Started is set, date changes are ignored; Window_Loaded applies the first
            // filter itself.
            if (Started)
            {
                SetFilter();
            }
        }

        public void SetFilter()
        {
            // Only rows whose DATE equals the selected day remain; GetJustDateSQL supplies the
            // date text placed inside the quotes.
            string filter = "DATE = '" + Date.Date.Value.GetJustDateSQL() + "'";

            // The condition is registered under the same key, DT, on every call.
            PriceUpdateGrid.AddWhere("DT", filter);

            // Reset follows so the grid reloads its rows under the new condition.
            PriceUpdateGrid.Reset();
        }
    }
}
