/*
 * Builds a per-item summary of inward and outward transactions for the items whose vendor is the
 * selected account, over a chosen date range and location. On load the window sets a default
 * account, creates the in-memory table T and binds it to VendorGrid. Refresh runs Get_ReportAsync,
 * which queries the database into V; BuildReport then folds V into one T row per item and writes
 * column totals to the grid footers. The location chosen through the context menu or the selection
 * dialog is kept in a field, so each refresh uses the current choice.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Locations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.OtherReports
{
    public partial class Vendors : Window
    {
        /// <summary>
        /// Period bounds, set from the From and To pickers with the time part dropped at the start
        /// of each refresh.
        /// </summary>
        private DateTime FromDate;
        private DateTime ToDate;
        /// <summary>
        /// Location ID passed to MaterialTransactions; it starts at 0, the same value the "Select
        /// All Locations" menu item sets.
        /// </summary>
        private int Location;

        /// <summary>
        /// Grid source with one row per item; BuildTable creates it and each refresh clears and
        /// refills it.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Raw per-item, per-document rows from the final query. BuildReport removes rows from it
        /// when Net is unchecked, so it is good for one pass only.
        /// </summary>
        private DataTable V;

        public Vendors()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Order matters: BuildTable must create T before StartGrid binds it to the grid. The
        /// account defaults to the first entry of GeneralLists.TopAccounts; if that list is empty
        /// the index throws, and the error is shown instead of the grid being built.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.AddContextMenu();

                this.Account.ID = GeneralLists.TopAccounts[0].ID;
                this.Account.EntityName = GeneralLists.TopAccounts[0].Name;

                this.BuildTable();
                this.StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        /// <summary>
        /// Asks for confirmation first; on No the window stays open and focus goes back to the
        /// grid.
        /// </summary>
        new public void WindowClose()
        {

            if (AlertBox.MessageBoxEx(this.Title + "\nAre you sure you want to exit !", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.Close();
            }
            else
            {
                this.PushFocus();
            }

        }

        private void PushFocus()
        {
            this.VendorGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.WindowClose();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.WindowClose();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            this.GetLocation();
        }

        /// <summary>
        /// The current Location goes into R.ID before the dialog opens, and the dialog reports back
        /// through the same ReturnValue. Nothing changes if it comes back Cancelled.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();
            LocationSelection S = new LocationSelection();

            R.ID = this.Location;

            S.RetParams = R;
            S.Owner = this;
            S.ShowDialog();

            if (!R.Cancelled)
            {
                this.SetLocation(R);
            }
        }

        /// <summary>
        /// Only stores the ID and shows the name; the report is not rerun until the next refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            this.Location = R.ID;
            this.LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both items share Menu_Click and are told apart by their Tag strings, so any new item
        /// needs a Tag that Menu_Click handles.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter C = new FontFamilyConverter();

            System.Windows.Controls.ContextMenu C1 = new ContextMenu();
            System.Windows.Controls.MenuItem M1 = new MenuItem();

            M1.Header = "Select a Location";
            M1.FontFamily = (FontFamily)C.ConvertFromString(CommonProperties.FontFamily);
            M1.Tag = "Select";
            M1.Click += new RoutedEventHandler(this.Menu_Click);

            C1.Items.Add(M1);

            M1 = new MenuItem();

            M1.Header = "Select All Locations";
            M1.FontFamily = (FontFamily)C.ConvertFromString(CommonProperties.FontFamily);
            M1.Tag = "All";
            M1.Click += new RoutedEventHandler(this.Menu_Click);

            C1.Items.Add(M1);

            this.ChangeLocation.ContextMenu = C1;
            this.ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            ReturnValue R = new ReturnValue();

            // Any Tag other than "Select" falls through to the all-locations branch.
            if (((MenuItem)sender).Tag as string == "Select")
            {

                this.GetLocation();
                return;

            }

            // ID 0 with the name "All" is the all-locations choice.
            R.ID = 0;
            R.Name = "All";
            this.SetLocation(R);
        }

        /// <summary>
        /// Column names must match the keys used by GetNewRow and BuildReport and the FieldName of
        /// each grid column in StartGrid. The SUI columns feed the inward grid columns and the SUO
        /// columns the outward ones.
        /// </summary>
        public void BuildTable()
        {

            DataColumn Dc;

            this.T = new DataTable();

            Dc = new DataColumn("GOODS", typeof(int));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("NAME", typeof(string));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("CODE", typeof(string));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("ICON", typeof(string));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("UNIT", typeof(string));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("SUIQ", typeof(decimal));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("SUIA", typeof(decimal));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("SUIT", typeof(decimal));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("SUIN", typeof(decimal));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("SUOQ", typeof(decimal));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("SUOA", typeof(decimal));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("SUOT", typeof(decimal));
            this.T.Columns.Add(Dc);

            Dc = new DataColumn("SUON", typeof(decimal));
            this.T.Columns.Add(Dc);

        }

        /// <summary>
        /// The zeros are needed because BuildReport casts these cells to decimal before adding to
        /// them, and a DBNull cell would make that cast throw. The row is already added to T here,
        /// so callers only fill the remaining fields.
        /// </summary>
        private DataRow GetNewRow()
        {

            DataRow DR;

            DR = this.T.NewRow();

            DR["SUIQ"] = 0;
            DR["SUIA"] = 0;
            DR["SUIT"] = 0;
            DR["SUIN"] = 0;
            DR["SUOQ"] = 0;
            DR["SUOA"] = 0;
            DR["SUOT"] = 0;
            DR["SUON"] = 0;

            this.T.Rows.Add(DR);

            return DR;
        }

        private void BuildReport()
        {
            DataRow DR = null;

            List<int> G;

            decimal SUIA;
            decimal SUIT;
            decimal SUIN;
            decimal SUOA;
            decimal SUOT;
            decimal SUON;

            // Without Net, only rows with document code 4 or 7 are kept, so codes 5, 6, 8 and 9
            // drop out. Example: an item with a code 4 row of quantity 10 and a code 5 row of
            // quantity 2 shows an In-Quantity of 8 with Net checked and 10 without.
            if (this.Net.IsChecked == false)
            {
                // Walks backwards so that RemoveAt does not shift rows that are still to be
                // checked.
                for (int I = this.V.Rows.Count - 1; I >= 0; I--)
                {
                    int D;

                    D = (int)this.V.Rows[I]["DOCUMENT"];

                    switch (D)
                    {
                        case 4:
                        case 7:
                            continue;
                        default:
                            this.V.Rows.RemoveAt(I);
                            break;
                    }
                }
            }

            // Distinct goods IDs in first-seen order. The query sorts V by item name, so T rows
            // come out in name order.
            G = new List<int>();

            foreach (DataRow R in this.V.Rows)
            {
                if (!G.Contains((int)R["GOODS"]))
                {
                    G.Add((int)R["GOODS"]);
                }
            }

            foreach (int I in G)
            {

                // Reset for each item so that each goods ID gets its own T row, created on its
                // first matching V row.
                DR = null;

                foreach (DataRow R in this.V.Rows)
                {
                    int D = (int)R["DOCUMENT"];

                    if ((int)R["GOODS"] != I)
                    {
                        continue;
                    }

                    // The row is created before the switch, so an item whose only rows have
                    // unlisted document codes still appears, with all totals zero.
                    if (DR == null)
                    {
                        DR = this.GetNewRow();

                        DR["GOODS"] = R["GOODS"];
                        DR["NAME"] = R["NAME"];
                        DR["CODE"] = R["CODE"];
                        // A TYPE of "G" shows as "Goods"; any other value shows as "Service".
                        DR["ICON"] = (string)R["TYPE"] == "G" ? "Goods" : "Service";
                        DR["UNIT"] = R["UNIT"];
                    }

                    // Codes 4 and 6 add to the inward columns and code 5 subtracts from them.
                    // Codes 7 and 8 add to the outward columns and code 9 subtracts. Any other
                    // code leaves the totals unchanged.
                    switch (D)
                    {
                        case 4:
                        case 6:
                            DR["SUIQ"] = (decimal)DR["SUIQ"] + (decimal)R["QUANTITY"];
                            DR["SUIA"] = (decimal)DR["SUIA"] + (decimal)R["AMOUNT"];
                            DR["SUIT"] = (decimal)DR["SUIT"] + (decimal)R["TAX"];
                            DR["SUIN"] = (decimal)DR["SUIN"] + (decimal)R["NET"];
                            break;
                        case 5:
                            DR["SUIQ"] = (decimal)DR["SUIQ"] - (decimal)R["QUANTITY"];
                            DR["SUIA"] = (decimal)DR["SUIA"] - (decimal)R["AMOUNT"];
                            DR["SUIT"] = (decimal)DR["SUIT"] - (decimal)R["TAX"];
                            DR["SUIN"] = (decimal)DR["SUIN"] - (decimal)R["NET"];
                            break;
                        case 7:
                        case 8:
                            DR["SUOQ"] = (decimal)DR["SUOQ"] + (decimal)R["QUANTITY"];
                            DR["SUOA"] = (decimal)DR["SUOA"] + (decimal)R["AMOUNT"];
                            DR["SUOT"] = (decimal)DR["SUOT"] + (decimal)R["TAX"];
                            DR["SUON"] = (decimal)DR["SUON"] + (decimal)R["NET"];
                            break;
                        case 9:
                            DR["SUOQ"] = (decimal)DR["SUOQ"] - (decimal)R["QUANTITY"];
                            DR["SUOA"] = (decimal)DR["SUOA"] - (decimal)R["AMOUNT"];
                            DR["SUOT"] = (decimal)DR["SUOT"] - (decimal)R["TAX"];
                            DR["SUON"] = (decimal)DR["SUON"] - (decimal)R["NET"];
                            break;
                        default:
                            continue;
                    }

                }

            }

            // Footer totals cover only amount, tax and net; the quantity columns keep the empty
            // footer set in StartGrid.
            SUIA = decimal.Zero;
            SUIT = decimal.Zero;
            SUIN = decimal.Zero;
            SUOA = decimal.Zero;
            SUOT = decimal.Zero;
            SUON = decimal.Zero;

            foreach (DataRow R in this.T.Rows)
            {
                SUIA = SUIA + (decimal)R["SUIA"];
                SUIT = SUIT + (decimal)R["SUIT"];
                SUIN = SUIN + (decimal)R["SUIN"];
                SUOA = SUOA + (decimal)R["SUOA"];
                SUOT = SUOT + (decimal)R["SUOT"];
                SUON = SUON + (decimal)R["SUON"];
            }

            this.VendorGrid.GetColumn("SUIA").Footer = SUIA.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUIT").Footer = SUIT.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUIN").Footer = SUIN.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUOA").Footer = SUOA.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUOT").Footer = SUOT.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUON").Footer = SUON.ToString(Settings.Global.NumberFormat);

        }

        /// <summary>
        /// Each column's FieldName binds it to the T column of the same name. Quantity columns use
        /// QuantityFormat and money columns use NumberFormat; the tax headers take their text from
        /// Settings.Global.TaxSystem. BrowseTable binds this T object, and later refreshes clear
        /// and refill that same T, so the binding stays valid.
        /// </summary>
        public void StartGrid()
        {

            DGridColumn DGC;

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.String;
            DGC.Header = "Name";
            DGC.Footer = "";
            DGC.FieldName = "NAME";
            DGC.FillGrid = true;

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.String;
            DGC.Header = "Code";
            DGC.Footer = "";
            DGC.FieldName = "CODE";

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.IconBox, this.VendorGrid);

            DGC.Header = "T";
            DGC.Footer = "";
            DGC.ToolTip = "Goods or Service";
            DGC.FieldName = "ICON";
            DGC.HorizontalContentAlignment = HorizontalAlignment.Center;

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.String;
            DGC.Header = "Unit";
            DGC.Footer = "";
            DGC.FieldName = "UNIT";

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "In-Quantity";
            DGC.Footer = "";
            DGC.ToolTip = "Inwards";
            DGC.FieldName = "SUIQ";
            DGC.FormatString = Settings.Global.QuantityFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Purchases";
            DGC.Footer = "";
            DGC.FieldName = "SUIA";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "In-" + Settings.Global.TaxSystem;
            DGC.Footer = "";
            DGC.ToolTip = "Inwards";
            DGC.FieldName = "SUIT";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "In-Net";
            DGC.Footer = "";
            DGC.ToolTip = "Inwards";
            DGC.FieldName = "SUIN";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Out-Quantity";
            DGC.Footer = "";
            DGC.ToolTip = "Outwards";
            DGC.FieldName = "SUOQ";
            DGC.FormatString = Settings.Global.QuantityFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Sales";
            DGC.Footer = "";
            DGC.FieldName = "SUOA";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Out-" + Settings.Global.TaxSystem;
            DGC.Footer = "";
            DGC.FieldName = "SUOT";
            DGC.ToolTip = "Outwards";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.VendorGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.VendorGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Out-Net";
            DGC.Footer = "";
            DGC.FieldName = "SUON";
            DGC.ToolTip = "Outwards";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.VendorGrid.Columns.Add(DGC);

            this.VendorGrid.BrowseData = new BrowseTable(this.VendorGrid, this.T);
            this.VendorGrid.Start();

        }

        /// <summary>
        /// Builds an SQL expression that adds one column per configured tax type. Example: tax
        /// types with IDs 1 and 3 give "T1 + T3". With no tax types it returns "0", so SUM(...) in
        /// the query still has an operand.
        /// </summary>
        public String GSTFieldList()
        {
            String L = "";

            foreach (TaxType t in Settings.TaxSystem.TaxTypes)
            {
                L = L + (String.IsNullOrEmpty(L) ? "" : " + ") + "T" + t.ID.ToString();
            }

            if (String.IsNullOrEmpty(L))
            {
                L = "0";
            }

            return L;
        }

        /// <summary>
        /// Returns true only when the transactions were fetched and the report was built. On any
        /// exception the error is shown and false is returned. The window is disabled during the
        /// work and re-enabled in finally whatever happens.
        /// </summary>
        async public Task<bool> Get_ReportAsync()
        {
            bool R = false;

            // Cleared first, with the footers zeroed below, so a failed refresh leaves an empty
            // grid instead of stale figures.
            this.T.Rows.Clear();

            this.Wait.Visibility = Visibility.Visible;
            this.Status.Visibility = Visibility.Visible;
            this.Wait.StartWait();
            this.IsEnabled = false;

            this.VendorGrid.GetColumn("SUIA").Footer = 0.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUIT").Footer = 0.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUIN").Footer = 0.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUOA").Footer = 0.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUOT").Footer = 0.ToString(Settings.Global.NumberFormat);
            this.VendorGrid.GetColumn("SUON").Footer = 0.ToString(Settings.Global.NumberFormat);

            SqlConnection Connection = null;

            try
            {

                this.FromDate = this.From.Date.Value.GetJustDate();
                this.ToDate = this.To.Date.Value.GetJustDate();

                // Equal dates are allowed; only a start after the end is rejected.
                if (this.FromDate > this.ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                this.SetTableSubCaption(this.Account.EntityName.Trim() + " [" + this.FromDate.ToLongDateString() + " To " + this.ToDate.ToLongDateString() + "]");

                // The queries below read the table named by M.Transactions, and they run only when
                // GetRowsAsync returns true. Otherwise the method returns false.
                MaterialTransactions M = new MaterialTransactions(this.Location, this.FromDate, this.ToDate, "A");

                Connection = await ConnectionString.GetConnectionAsync();

                R = await M.GetRowsAsync(Connection);

                if (R)
                {
                    String S;

                    R = false;

                    // Groups the transactions into one row per goods ID and document code.
                    // QUANTITY includes FREE, AMOUNT subtracts DPOSTED, and TAX sums the tax
                    // columns listed by GSTFieldList.
                    S = "SELECT GOODS, DOCUMENT, SUM(QUANTITY + FREE) AS QUANTITY, SUM(AMOUNT - DPOSTED) AS AMOUNT, SUM(NET) AS NET, SUM(" + this.GSTFieldList() + ") AS TAX INTO #VA " +
                        "FROM ONEX." + M.Transactions + " " +
                        "GROUP BY GOODS, DOCUMENT;";

                    // The #VA and #VB temporary tables exist only in this connection's session, so
                    // all three commands must run on this same Connection before finally closes
                    // it.
                    SqlCommand Command = new SqlCommand(S, Connection);

                    // A timeout of 0 lets the command run with no time limit.
                    Command.CommandTimeout = 0;

                    await Command.ExecuteNonQueryAsync();

                    // Keeps only grouped rows whose item has the selected account as its vendor in
                    // GOODSINFO.
                    S = "SELECT V.* " +
                        "INTO #VB " +
                        "FROM #VA AS V " +
                        "INNER JOIN ONEX.GOODSINFO AS G ON V.GOODS = G.GOODS " +
                        "WHERE G.VENDOR = " + this.Account.ID.ToString();

                    Command.CommandText = S;

                    await Command.ExecuteNonQueryAsync();

                    // Adds name, code, type and unit to each row and orders by name, which sets
                    // the row order of the report.
                    Command.CommandText = "SELECT V.*, G.NAME, G.CODE, G.TYPE, ONEX.GETUNIT(G.UNIT, 'U') AS UNIT " +
                        "FROM #VB AS V " +
                        "INNER JOIN ONEX.GOODS AS G ON V.GOODS = G.ID " +
                        "ORDER BY G.NAME;";

                    // BuildReport reads GOODS, DOCUMENT, QUANTITY, AMOUNT, TAX, NET, NAME, CODE,
                    // TYPE and UNIT from this table by name, so the query's column aliases must
                    // keep those names.
                    this.V = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    this.BuildReport();

                    this.Updated.Text = Utility.GetUpdatedTime();

                    R = true;
                }

            }
            catch (Exception ex)
            {
                R = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                this.Wait.StopWait();
                this.Wait.Visibility = Visibility.Hidden;
                this.Status.Visibility = Visibility.Hidden;
                this.IsEnabled = true;
            }

            // Runs after finally on both success and failure, so the grid shows whatever T now
            // holds.
            this.VendorGrid.Reset();
            this.PushFocus();

            return R;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited; Get_ReportAsync handles its own errors.
            this.Get_ReportAsync();
        }

    }
}
