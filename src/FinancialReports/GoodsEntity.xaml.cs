/*
 * Lists one row per party for the transaction type, period, location and GSA text held in Params,
 * with amount, discount, taxable value, one column per configured tax type, net, margin and margin
 * percentage. On load the window copies Params into its header controls, builds the grid on the
 * report named by Params.SQL.MenuReport, then fills that report and resets the grid. Once loading
 * ends, the Goods button is enabled. It writes the selected row's EID and NAME into the same
 * Params object and opens GoodsEntityGoods as a modal child that reads them.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    /// <summary> 
    /// Interaction logic for GoodsEntity.xaml 
    /// </summary>
    public partial class GoodsEntity : Window
    {
        /// <summary>
        /// Must be assigned before the window is shown, because Window_Loaded reads it. The same
        /// instance is handed to GoodsEntityGoods, so values written here reach the child window.
        /// </summary>
        public GDRParams Params;

        public GoodsEntity()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// Order matters: the header fields come from Params, and StartGrid must define the columns
        /// and browse source before the load runs. The load is started without awaiting, so Loaded
        /// returns at once; this catch covers only the synchronous part, since GetEntityAsync
        /// catches and shows its own errors.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Title = Params.ReportName + " - " + Params.Entity;

                TType.Text = Params.Transaction;
                From.OriginalDate = Params.From;
                To.OriginalDate = Params.To;
                LocationName.Text = Params.Location;
                GSA.Text = Params.GSA;

                StartGrid();
                _ = this.GetEntityAsync();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public void PushFocus()
        {
            GEGrid.Focus();
        }
        /// <summary>
        /// Every FieldName below must match a column of the report table the grid browses, and the
        /// hidden ID column is the grid's primary key.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn gridcolumn;

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
            gridcolumn.DataType = DGridDataType.String;
            gridcolumn.Header = "Name";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "NAME";
            gridcolumn.IsSortColumn = true;
            gridcolumn.FillGrid = true;
            GEGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Amount";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "AMOUNT";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Discount";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "DPOSTED";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Taxable";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "TAXABLE";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGrid.Columns.Add(gridcolumn);

            // One decimal column per configured tax type, in the order TaxTypes lists them, named
            // T plus the type's ID, so a tax type with ID 3 is read from field T3 and headed with
            // its short name.
            foreach (TaxType taxtype in Settings.TaxSystem.TaxTypes)
            {
                string fieldname = "T" + taxtype.ID.ToString();

                gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
                gridcolumn.DataType = DGridDataType.Decimal;
                gridcolumn.Header = taxtype.ShortName;
                gridcolumn.Footer = "";
                gridcolumn.FieldName = fieldname;
                gridcolumn.FormatString = Settings.Global.NumberFormat;
                gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
                gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
                GEGrid.Columns.Add(gridcolumn);
            }

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Net";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "NET";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Margin";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "MARGIN";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "%";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "MPERCENT";
            // The margin percentage uses a fixed two-decimal format instead of the global number
            // format used by the money columns.
            gridcolumn.FormatString = "F2";
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGrid.Columns.Add(gridcolumn);

            // Hidden, but GButton_Click reads it to tell the next window which party was chosen.
            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
            gridcolumn.DataType = DGridDataType.Integer;
            gridcolumn.Header = "EID";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "EID";
            gridcolumn.Hidden = true;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGrid);
            gridcolumn.DataType = DGridDataType.Integer;
            gridcolumn.Header = "ID";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "ID";
            gridcolumn.IsPrimaryKey = true;
            gridcolumn.Hidden = true;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGrid.Columns.Add(gridcolumn);

            // The grid's source is the object named ONEX. plus Params.SQL.MenuReport, the same
            // report that GetEntityAsync fills before it calls GEGrid.Reset.
            GEGrid.BrowseData = new SQLBrowse(GEGrid, ConnectionString.Database, "ONEX." + Params.SQL.MenuReport);
            GEGrid.Start();
        }
        /// <summary>
        /// Returns true only when FillMenuReport finished without an exception; on failure the
        /// error is shown and false is returned. Either way the wait indicator stops, the message
        /// hides, the Goods button is enabled and the grid is reset and focused.
        /// </summary>
        public async Task<bool> GetEntityAsync()
        {
            bool result = false;

            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            // Starts as null so the finally block still has a value to pass to CloseConnection
            // when opening the connection throws.
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand cmd = new SqlCommand("", Connection);
                // A CommandTimeout of zero means SqlClient waits for the command without a time
                // limit.
                cmd.CommandTimeout = 0;

                // The empty command only carries the open connection and the timeout to
                // FillMenuReport, which also receives Params.GoodsDocumentReport.
                await Params.SQL.FillMenuReport(cmd, Params.GoodsDocumentReport);

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                // The button starts disabled in the XAML and is enabled here even after a failed
                // load, so drilling down becomes possible only once the first load has ended.
                GButton.IsEnabled = true;
            }
            GEGrid.Reset();
            this.PushFocus();
            return result;
        }
        private void GButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a valid window state and at least one row nothing opens; focus still returns
            // to the grid.
            if (this.IsValid() && GEGrid.HasRows())
            {
                try
                {
                    FieldValue fieldvalue;

                    // A missing EID or NAME raises DataReadError, which the catch below shows; a
                    // value of another type fails the cast and is shown the same way.
                    fieldvalue = GEGrid.GetCurrentFieldValue("EID");
                    if (fieldvalue.Present)
                        Params.EntityId = (int)fieldvalue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    fieldvalue = GEGrid.GetCurrentFieldValue("NAME");
                    if (fieldvalue.Present)
                        Params.EntityName = (string)fieldvalue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // The child gets the same Params instance, now holding this row's EntityId and
                    // EntityName, and ShowDialog blocks until it closes. Each click overwrites
                    // both values before the next child opens.
                    GoodsEntityGoods gtables = new GoodsEntityGoods
                    {
                        Params = this.Params,
                        Owner = this
                    };
                    gtables.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            this.PushFocus();
        }
    }
}
