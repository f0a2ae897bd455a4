/*
 * Builds a per-item stock price report for one location or for all locations on a chosen date. On
 * load it drops and recreates a work table, binds the grid to it, then StockValueAsync refills it
 * from the stock list table named in StockParams. The fill sums each goods item's stock across
 * inventory rows and multiplies it by the batch purchase, selling, cost and MRP rates, and the
 * column footers show the totals of those amounts. Location starts at 0, meaning all locations;
 * choosing another location only stores it, and the figures change on the next refresh.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Locations;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    public partial class StockPrice : Window
    {
        /// <summary>
        /// Location ID used to filter inventory rows; 0 (the field's default and the value set by
        /// "Select All Locations") adds no filter, and any positive value restricts rows to that
        /// location.
        /// </summary>
        public int Location;
        /// <summary>
        /// Must be set by the caller before the window loads; its Date labels the report and its
        /// StockList names the table the stock figures are read from.
        /// </summary>
        public InventoryParams StockParams;
        /// <summary>
        /// Name of the work table under the ONEX schema that this window drops, creates, fills and
        /// browses.
        /// </summary>
        public string TableName = Utility.GetReportTableName("SP");

        public StockPrice()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this); // Set Window Properties
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Declared outside the try so finally can close it even when opening the connection or
            // running a command fails.
            SqlConnection Connection = null;
            try
            {
                AddContextMenu();
                Date.Date = StockParams.Date;
                this.SetTableSubCaption("Report Date : " + StockParams.Date.Date.ToLongDateString());
                Connection = ConnectionString.GetConnection();

                // Dropping first lets the following CREATE TABLE succeed when a table of that name
                // remains from an earlier run.
                DbCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
                Command.ExecuteNonQuery();

                Command.CommandText = BuildSQLTable();

                Command.ExecuteNonQuery(); // Execute the Query for Creating the Table
                // The grid is built only after the table exists, since its browse source points at
                // that table.
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Filling starts after the finally block, so it runs even when setup failed; it is not
            // awaited, so the load handler returns while rows are still being inserted.
            _ = StockValueAsync();
        }

        private void PushFocus()
        {
            SPGrid.Focus();
        }

        // Close the Report
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            ReturnValue RetParams = new();
            LocationSelection Locations = new();

            // The current location goes in through RetParams.ID, and the dialog writes the chosen
            // ID, name and cancel state back into the same object.
            RetParams.ID = Location;
            Locations.RetParams = RetParams;
            Locations.Owner = this;
            Locations.ShowDialog();
            // On cancel the previous location stays in effect.
            if (RetParams.Cancelled == false)
            {
                SetLocation(RetParams);
            }
        }

        /// <summary>
        /// Only stores the ID and shows the name; the figures are recomputed when StockValueAsync
        /// runs again, for example through Refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both menu items share Menu_Click and are told apart by their Tag strings, so the tags
        /// set here and the test in Menu_Click must match.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FC = new();
            ContextMenu C = new();
            MenuItem M = new();

            M.Header = "Select a Location";
            M.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);  // Set Font Family
            M.Tag = "Select";
            M.Click += Menu_Click;
            C.Items.Add(M);

            M = new MenuItem();
            M.Header = "Select All Locations";
            M.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);  // Set Font Family
            M.Tag = "All";
            M.Click += Menu_Click;
            C.Items.Add(M);

            ChangeLocation.ContextMenu = C;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" is treated as the all-locations choice.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue R = new();
                // ID 0 is the value StockValueAsync reads as no location filter.
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }

        /// <summary>
        /// Column names and types here must match the INSERT in StockValueAsync and the FieldName
        /// of each grid column; ID is an identity key filled by the server, and every other column
        /// has a default.
        /// </summary>
        public string BuildSQLTable()
        {
            return "CREATE TABLE ONEX." + TableName + " (" +
                "ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "GOODS INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', CODE VARCHAR(50) DEFAULT '', UNIT VARCHAR(20) DEFAULT '', " +
                "STOCK DECIMAL(18,4) DEFAULT 0, VALUE DECIMAL(18,4) DEFAULT 0, PRATE DECIMAL(18,4) DEFAULT 0, SRATEA DECIMAL(18,4) DEFAULT 0, SRATEB DECIMAL(18,4) DEFAULT 0, SRATEC DECIMAL(18,4) DEFAULT 0, SRATED DECIMAL(18,4) DEFAULT 0, MRP DECIMAL(18,4) DEFAULT 0, COST DECIMAL(18,4) DEFAULT 0);";
        }

        public void StartGrid()
        {
            // Columns are added in display order, and each FieldName binds the column to the work
            // table column of the same name.
            DGridColumn C = new(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true,
                IsSortColumn = true
            };
            SPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE",
            };
            SPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNIT",
            };
            SPGrid.Columns.Add(C);

            // Stock uses the quantity format while the money columns below use the number format.
            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Stock",
                ToolTip = "",
                Footer = "",
                FieldName = "STOCK",
                FormatString = Settings.Global.QuantityFormat, // Number Format
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            // Value is the summed CVALUE from the stock list, not stock times a batch rate like
            // the columns after it.
            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Value",
                ToolTip = "Valuation Method",
                Footer = "",
                FieldName = "VALUE",
                FormatString = Settings.Global.NumberFormat, // Number Format
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Purchase",
                ToolTip = "",
                Footer = "",
                FieldName = "PRATE",
                FormatString = Settings.Global.NumberFormat, // Number Format
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            // The four selling-rate headers come from the configured rate names, while their field
            // names stay fixed.
            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = Settings.SellingRates.SaleRateA,
                ToolTip = "",
                Footer = "",
                FieldName = "SRATEA",
                FormatString = Settings.Global.NumberFormat, // Number Format
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = Settings.SellingRates.SaleRateB,
                ToolTip = "",
                Footer = "",
                FieldName = "SRATEB",
                FormatString = Settings.Global.NumberFormat, // Number Format
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = Settings.SellingRates.SaleRateC,
                ToolTip = "",
                Footer = "",
                FieldName = "SRATEC",
                FormatString = Settings.Global.NumberFormat, // Number Format
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = Settings.SellingRates.SaleRateD,
                ToolTip = "",
                Footer = "",
                FieldName = "SRATED",
                FormatString = Settings.Global.NumberFormat, // Number Format
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "M.R.P.",
                ToolTip = "",
                Footer = "",
                FieldName = "MRP",
                FormatString = Settings.Global.NumberFormat, // Number Format
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Cost",
                ToolTip = "",
                Footer = "",
                FieldName = "COST",
                FormatString = Settings.Global.NumberFormat, // Number Format
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            // ID
            C = new DGridColumn(DGridColumnType.TextBox, SPGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                Hidden = true,
                IsPrimaryKey = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SPGrid.Columns.Add(C);

            // Grid Browse Properties
            SPGrid.BrowseData = new SQLBrowse(SPGrid, ConnectionString.Database, "ONEX." + TableName, null, null);

            // Start is called only after every column and the browse source are set.
            SPGrid.Start();
        }

        // Fill Stock Details in Grid Display
        public async Task<bool> StockValueAsync()
        {
            // Returns true only when the delete, insert and total query all finish; any exception
            // is shown to the user and gives false.
            bool Done = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();
            SqlConnection Connection = null;

            try
            {
                // Clear Footer
                SPGrid.GetColumn("VALUE").Footer = (0).ToString(Settings.Global.NumberFormat);

                // Clear Footer
                SPGrid.GetColumn("PRATE").Footer = (0).ToString(Settings.Global.NumberFormat);

                // Clear Footer
                SPGrid.GetColumn("SRATEA").Footer = (0).ToString(Settings.Global.NumberFormat);
                // Clear Footer
                SPGrid.GetColumn("SRATEB").Footer = (0).ToString(Settings.Global.NumberFormat);

                // Clear Footer
                SPGrid.GetColumn("SRATEC").Footer = (0).ToString(Settings.Global.NumberFormat);

                // Clear Footer
                SPGrid.GetColumn("SRATED").Footer = (0).ToString(Settings.Global.NumberFormat);

                // Clear Footer
                SPGrid.GetColumn("COST").Footer = (0).ToString(Settings.Global.NumberFormat);

                // Clear Footer
                SPGrid.GetColumn("MRP").Footer = (0).ToString(Settings.Global.NumberFormat);


                // The footers were reset to zero above, so a failure before the totals are read
                // leaves zero totals instead of figures from the last run.
                Connection = await ConnectionString.GetConnectionAsync();
                // Rows from the previous run are removed before the insert; DELETE does not reset
                // the identity counter, so IDs keep rising across refreshes.
                DbCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName + ";", Connection);
                Command.CommandTimeout = 0; // No TimeOut
                _ = await Command.ExecuteNonQueryAsync();

                // Each goods item becomes one row. Stock is divided by CONVERSION when that is
                // non-zero, e.g. CSTOCK 24 with CONVERSION 12 gives 2, and a zero CONVERSION keeps
                // CSTOCK as is. Rate columns hold stock times the batch rate summed over the
                // item's inventory rows, e.g. 2 at PRATE 5 plus 3 at PRATE 4 gives PRATE 22. Items
                // with no inventory row at the chosen location get no row.
                string CM = "INSERT INTO ONEX." + TableName +
                    " (GOODS, NAME, CODE, UNIT, STOCK, VALUE, PRATE, SRATEA, SRATEB, SRATEC, SRATED, COST, MRP) " +
                    "SELECT G.ID, G.NAME, G.CODE, ONEX.GETUNIT(G.UNIT, 'U') AS UNIT, S.STOCK, S.VALUE, S.PRATE, S.SRATEA, S.SRATEB, S.SRATEC, S.SRATED, S.COST, S.MRP FROM " +
                    "(SELECT I.GOODS AS GOODS, SUM(IV.STOCK) AS STOCK, SUM(IV.VALUE) AS VALUE, SUM(IV.STOCK * B.PRATE) AS PRATE, SUM(IV.STOCK * B.SRATEA) AS SRATEA, SUM(IV.STOCK * B.SRATEB) AS SRATEB, SUM(IV.STOCK * B.SRATEC) AS SRATEC, SUM(IV.STOCK * B.SRATED) AS SRATED, " +
                    "SUM(IV.STOCK * B.COSTRATE) AS COST, SUM(IV.STOCK * B.MRP) AS MRP FROM " +
                    "(SELECT INVENTORY, CASE WHEN CONVERSION != 0 THEN CSTOCK / CONVERSION ELSE CSTOCK END AS STOCK, CVALUE AS VALUE " +
                    "FROM ONEX." + StockParams.StockList + ") AS IV " +
                    "INNER JOIN ONEX.INVENTORY AS I ON IV.INVENTORY = I.ID " +
                    "INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID" +
                    (Location > 0 ? " WHERE I.LOCATION = " + Location.ToString() : "") +
                    " GROUP BY I.GOODS) AS S " +
                    "INNER JOIN ONEX.GOODS AS G ON S.GOODS = G.ID " +
                    "ORDER BY G.NAME;";

                // Insert Data
                Command.CommandText = CM;
                _ = await Command.ExecuteNonQueryAsync();

                // An aggregate without GROUP BY returns one row even for an empty table, and
                // ISNULL turns the NULL sums of an empty table into 0, which the decimal casts
                // below rely on.
                Command.CommandText = "SELECT ISNULL(SUM(VALUE), 0) AS VALUE, ISNULL(SUM(PRATE), 0) AS PRATE, ISNULL(SUM(SRATEA), 0) AS SRATEA, ISNULL(SUM(SRATEB), 0) AS SRATEB, ISNULL(SUM(SRATEC), 0) AS SRATEC, ISNULL(SUM(SRATED), 0) AS SRATED, ISNULL(SUM(COST), 0) AS COST, ISNULL(SUM(MRP), 0) AS MRP FROM ONEX." + TableName + ";";
                // The adapter runs the same command object, now holding this total query.
                DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter((SqlCommand)Command));
                if (T.Rows.Count == 1)
                {
                    DataRow DR = T.Rows[0];
                    SPGrid.GetColumn("VALUE").Footer = ((decimal)DR["VALUE"]).ToString(Settings.Global.NumberFormat);
                    // Load Purchase
                    SPGrid.GetColumn("PRATE").Footer = ((decimal)DR["PRATE"]).ToString(Settings.Global.NumberFormat);
                    // Load Rate A
                    SPGrid.GetColumn("SRATEA").Footer = ((decimal)DR["SRATEA"]).ToString(Settings.Global.NumberFormat);
                    // Load Rate B
                    SPGrid.GetColumn("SRATEB").Footer = ((decimal)DR["SRATEB"]).ToString(Settings.Global.NumberFormat);
                    // Load Rate C
                    SPGrid.GetColumn("SRATEC").Footer = ((decimal)DR["SRATEC"]).ToString(Settings.Global.NumberFormat);
                    // Load Rate D
                    SPGrid.GetColumn("SRATED").Footer = ((decimal)DR["SRATED"]).ToString(Settings.Global.NumberFormat);
                    // Load Cost
                    SPGrid.GetColumn("COST").Footer = ((decimal)DR["COST"]).ToString(Settings.Global.NumberFormat);
                    // Load MRP
                    SPGrid.GetColumn("MRP").Footer = ((decimal)DR["MRP"]).ToString(Settings.Global.NumberFormat);
                }

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Hidden;
            }

            // Reset and focus run whether or not the fill succeeded, after the wait panel has been
            // hidden.
            SPGrid.Reset();
            PushFocus();

            return Done;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the rows and totals for the current Location; the task is not awaited.
            _ = StockValueAsync();
        }
    }
}
