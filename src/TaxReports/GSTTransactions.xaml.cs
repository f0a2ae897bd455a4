/*
 * Lists the tax transactions of one document type for a chosen period, with one row per document
 * or one row per item line, and can group the item lines into summaries. Refresh_Click copies the
 * filter controls into fields and starts BuildTaxMatrixAsync. That method has TaxMatrix fill a
 * report table, reads back the rows of the selected document type, and runs BuildReport on a
 * worker thread. BuildReport splits those rows into runs by transaction. ReadDocument applies the
 * document-level filters to each run, and AddDocument applies the line-level filters and writes
 * rows into T, which the grid browses. AddDocument and BuildReport share the static
 * TaxType.TaxAmount totals, so each resets them before accumulating and reads them only after its
 * own accumulation is done.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.TaxReports
{
    /// <summary>
    /// Interaction logic for GSTTransactions.xaml
    /// </summary>
    public partial class GSTTransactions : Window
    {
        /// <summary>
        /// Copy of the State control's ID, taken by Refresh_Click and passed to
        /// TaxMatrix.BuildTaxMatrixAsync.
        /// </summary>
        private int StateId = 0;
        /// <summary>
        /// Selected location ID. Zero stands for all locations, which is the value Menu_Click and
        /// State_Changed set.
        /// </summary>
        public int Location = 0;
        /// <summary>
        /// Zero means no supply-type filter in ReadDocument; it is the ID of the "(All Supply
        /// Types)" entry.
        /// </summary>
        private int SupplyTypeId = 0;
        /// <summary>
        /// For every nullable flag, null (an indeterminate check box) leaves that condition
        /// unfiltered. True or false requires the matching TaxMatrix test of the row to give the
        /// same value.
        /// </summary>
        private bool? IsRegistered = null;
        private bool? IsRCM = null;
        private bool? IsComposit = null;
        private bool? IsZeroRate = null;
        private bool? IsExempt = null;
        private bool? IsECom = null;
        /// <summary>
        /// True lists one grid row per item line and applies the line filters. False lists one row
        /// per document with summed amounts.
        /// </summary>
        private bool IsListGoods = false;
        /// <summary>
        /// IsGoods and IsService are read only in item-list mode, by AddDocument.
        /// </summary>
        private bool IsGoods = false;
        private bool IsService = false;
        private bool? IsCapital = null;
        private bool? IsNil = null;
        private bool? IsNonGST = null;
        /// <summary>
        /// Main tax ID from MainTax. A value of zero or less disables the main-tax filter.
        /// </summary>
        private int TaxId = 0;
        /// <summary>
        /// Name of the report table that TaxMatrix fills and that BuildTaxMatrixAsync selects from
        /// under the ONEX schema.
        /// </summary>
        private string TableName = Utility.GetReportTableName("A");

        /// <summary>
        /// Rows shown in the grid. Its column names must match the FieldName values set in
        /// StartGrid and the footer lookups in BuildReport.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Raw rows read from the report table, ordered so that all rows of one transaction are
        /// adjacent.
        /// </summary>
        private DataTable TM;
        /// <summary>
        /// HSN code and tax-name groups built from T by BuildHSNSummary.
        /// </summary>
        private DataTable HSN;
        private List<SupplyType> SupplyTypes;

        /// <summary>
        /// Set from IsListGoods at each refresh. It gates both summary buttons, because UQUANTITY,
        /// LAMOUNT, HSNCODE and the per-line tax columns of T are filled only in item-list mode.
        /// </summary>
        public bool IsSummary = false;
        /// <summary>
        /// Stays false until Window_Loaded has built the tables and the grid, so ListGoods_Checked
        /// ignores check events raised before then.
        /// </summary>
        public bool Started = false;

        #region  Window Events

        public GSTTransactions()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// T and HSN must exist before StartGrid, because the grid's BrowseTable wraps T. Started
        /// is set before ListGoods is checked, so that check runs ListGoods_Checked once and shows
        /// the goods panel.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Title + " and " + Settings.Country.TaxSystem;
            HelpBox.ToolTip = Document.GetVisuals();
            AddContextMenu();
            SetPeriod();

            // Each label's text comes from the document looked up by the control's Name.
            // GetDocument uses the same names to find the document IDs.
            SUI.Content = Document.GetDocument(SUI.Name).Name;
            DNI.Content = Document.GetDocument(DNI.Name).Name;
            CNI.Content = Document.GetDocument(CNI.Name).Name;
            SUO.Content = Document.GetDocument(SUO.Name).Name;
            DNO.Content = Document.GetDocument(DNO.Name).Name;
            CNO.Content = Document.GetDocument(CNO.Name).Name;

            SupplyTypes = new List<SupplyType>();
            foreach (SupplyType ST in Settings.TaxSystem.SupplyTypes)
            {
                SupplyTypes.Add(ST);
            }

            // The catch-all entry has ID 0 and is added last. Selecting index Count - 1 makes "no
            // supply-type filter" the default.
            SupplyTypes.Add(new SupplyType { ID = 0, Name = "(All Supply Types)" });
            SupplyType.ItemsSource = SupplyTypes;
            SupplyType.SelectedIndex = SupplyTypes.Count - 1;

            Exempt.Content = Settings.Global.TaxSystem + " Exempted";
            ZeroRate.Content = Settings.Global.TaxSystem + " Zero-Rated";
            NonGST.Content = "Non-" + Settings.Global.TaxSystem + " Supply";
            GroupGST.Content = "Group by " + Settings.Global.TaxSystem;

            // A failure while building the tables or the grid is caught here without a message,
            // and loading continues to set Started.
            try
            {
                BuildHSNTable();
                BuildTable();
                StartGrid();
            }
            catch (Exception)
            {
                this.Invalidate();
            }

            Started = true;
            ListGoods.IsChecked = true;

        }

        /// <summary>
        /// Sets From and To to the whole calendar month before the month of the reference date,
        /// where the reference date is today kept within StartAllDate..EndAllDate.
        /// </summary>
        public void SetPeriod()
        {
            int M = 0;
            // Today is first clamped down to EndAllDate and then up to StartAllDate.
            DateTime D = DateTime.Now.GetJustDate();
            if (D > Settings.EndAllDate.Value)
            {
                D = Settings.EndAllDate.Value;
            }

            // When today is before the start date, D moves to the first day of the month after the
            // start month. The step back below then lands on the last day of the start month.
            // Example: a start of 10 April gives 1 May, then 30 April, so the period is 1 April to
            // 30 April.
            if (D < Settings.StartAllDate.Value)
            {
                D = Settings.StartAllDate.Value;
                M = D.Month;
                while (M == D.Month)
                {
                    D = D.AddDays(1);
                }
            }

            // Steps back one day at a time until the month changes, ending on the last day of the
            // previous month. Example: 15 March becomes 28 February in a non-leap year, giving a
            // period of 1 to 28 February.
            M = D.Month;
            while (M == D.Month)
            {
                D = D.AddDays(-1);
            }

            To.OriginalDate = D;

            From.OriginalDate = new DateTime(D.Year, D.Month, 1);
        }

        /// <summary>
        /// Each checked option overwrites DocId, so if several are checked the last one in the
        /// order SUI, DNI, CNI, SUO, DNO, CNO wins. If none is checked the result is 0.
        /// BuildTaxMatrixAsync puts this ID in the report query, and HSN_Summary uses it for its
        /// title.
        /// </summary>
        public int GetDocument()
        {
            int DocId = 0;

            if (SUI.IsChecked.GetValueOrDefault())
            {
                DocId = Document.GetDocument(SUI.Name).ID;
            }

            if (DNI.IsChecked.GetValueOrDefault())
            {
                DocId = Document.GetDocument(DNI.Name).ID;
            }

            if (CNI.IsChecked.GetValueOrDefault())
            {
                DocId = Document.GetDocument(CNI.Name).ID;
            }

            if (SUO.IsChecked.GetValueOrDefault())
            {
                DocId = Document.GetDocument(SUO.Name).ID;
            }

            if (DNO.IsChecked.GetValueOrDefault())
            {
                DocId = Document.GetDocument(DNO.Name).ID;
            }

            if (CNO.IsChecked.GetValueOrDefault())
            {
                DocId = Document.GetDocument(CNO.Name).ID;
            }

            return DocId;
        }

        #endregion

        #region Build Table

        /// <summary>
        /// Fixed columns come first, then one decimal column for each tax type, named by its
        /// SQLField. StartGrid, AddDocument, BuildReport and the HSN table all address the tax
        /// columns by that same name.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn C = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("DOCUMENT", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("DTYPE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("LOCKED", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("RCM", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("PARTY", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("GOODSNAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("HSNCODE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("FREE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("LAMOUNT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("TAXABLE", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("GSTNAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("TIN", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("POS", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("UNIT", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("UQCNAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("QUANTITY", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("UQUANTITY", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("ODATE", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("ONUMBER", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("RDATE", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("RNUMBER", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("ECOM", typeof(string));
            T.Columns.Add(C);

            foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
            {
                C = new DataColumn(TT.SQLField, typeof(decimal));
                T.Columns.Add(C);
            }
        }

        /// <summary>
        /// Copies the document-level fields of TM row Row into a new row of T and returns it,
        /// already added, so AddDocument can fill the line or total columns. AMOUNT holds the
        /// document total (DOCAMOUNT), so in item-list mode every line of a document repeats the
        /// same value. LAMOUNT holds the line amount.
        /// </summary>
        private DataRow AddRow(int Row)
        {
            DataRow MR = TM.Rows[Row];
            DataRow TR = T.NewRow();

            TR["TRANS"] = MR["TRANS"];
            TR["DOCUMENT"] = MR["DOCUMENT"];
            TR["DATE"] = MR["DATE"];
            // The document type text is looked up from the document ID, because TM holds only the
            // ID.
            TR["DTYPE"] = Document.GetDocument((int)MR["DOCUMENT"]).DType;
            TR["LOCKED"] = MR["LOCKED"];
            TR["RCM"] = MR["RCM"];
            TR["NUMBER"] = MR["NUMBER"];
            TR["PARTY"] = MR["PARTY"];
            TR["AMOUNT"] = MR["DOCAMOUNT"];
            TR["TIN"] = TaxMatrix.GetTIN(MR);
            TR["POS"] = TaxMatrix.GetStateName(MR);
            TR["ODATE"] = MR["RINVDATE"];
            TR["ONUMBER"] = MR["RINVNUMBER"];
            TR["RDATE"] = MR["REFDATE"];
            TR["RNUMBER"] = MR["REFNUMBER"]; 
            TR["ECOM"] = MR["ECOM"];

            T.Rows.Add(TR);

            return TR;
        }

        public void PushFocus()
        {
            GSTTransGrid.Focus();
        }

        #endregion

        #region Top Panel Events

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }

        public void ExitWindow()
        {
            // Closes only after a Yes answer. Otherwise focus returns to the grid.
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// RetVal carries the current location into the dialog and receives the choice back. A
        /// location is accepted only when its state is the one selected in State. Any other choice
        /// shows a message and leaves Location unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetVal = new();
            Locations.LocationSelection DLG = new();

            RetVal.ID = Location;
            DLG.RetParams = RetVal;
            DLG.Owner = this;
            DLG.ShowDialog();

            if (!RetVal.Cancelled)
            {
                if (RetVal.StateId == State.ID)
                {
                    SetLocation(RetVal);
                }
                else
                {
                    AlertBox.MessageBoxEx("Location : " + RetVal.Name + " [ " + RetVal.StateName + " ]\n" + Settings.Global.StateType + " : " + State.EntityName + ".\n\nCan not select this Location !", "Location", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;

            LocationName.Text = R.Name;
        }

        /// <summary>
        /// The menu item Tags "Select" and "All" are what Menu_Click dispatches on.
        /// </summary>
        private void AddContextMenu()
        {
            var FC = new System.Windows.Media.FontFamilyConverter();

            ContextMenu CM = new ContextMenu();

            MenuItem MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (System.Windows.Media.FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += Menu_Click;
            CM.Items.Add(MI);

            MI = new MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (System.Windows.Media.FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "All";
            MI.Click += Menu_Click;
            CM.Items.Add(MI);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        /// <summary>
        /// Any Tag other than "Select" resets the location to all locations (ID 0).
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            string SS = (string)((MenuItem)sender).Tag;

            if (SS == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue RetVal = new();
                RetVal.ID = 0;
                RetVal.Name = "All"; ;

                SetLocation(RetVal);
            }
        }
        #endregion

        #region State Events

        /// <summary>
        /// Changing the state resets the location to all, because GetLocation accepts only
        /// locations of the selected state, and the earlier choice may belong to the previous one.
        /// </summary>
        private void State_Changed(object sender, RoutedEventArgs e)
        {
            ReturnValue RetVal = new();
            RetVal.ID = 0;
            RetVal.Name = "All"; ;

            SetLocation(RetVal);
        }

        #endregion

        #region Grid

        /// <summary>
        /// Adds one grid column for each T field, bound by FieldName, in display order. The
        /// tax-type columns sit between Taxable and TIN. Footers start empty, and BuildReport fills
        /// them for the tax and Taxable columns.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn DC;

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.DateTime;
            DC.Header = "Date";
            DC.Footer = "";
            DC.FieldName = "DATE";
            DC.FormatString = Settings.Global.DateFormatString;
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Type";
            DC.ToolTip = "Document Type";
            DC.Footer = "";
            DC.FieldName = "DTYPE";
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.CheckBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "L";
            DC.Footer = "";
            DC.ToolTip = "Locked";
            DC.FieldName = "LOCKED";
            // Check box columns show checked only for the string "Y". Any other value, including
            // an empty one, shows unchecked.
            DC.GetBool = delegate (string B) { return B == "Y" ? true : false; };
            DC.HorizontalContentAlignment = HorizontalAlignment.Center;
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.CheckBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "R";
            DC.Footer = "";
            DC.ToolTip = "Reverse Charge Mechanism [ RCM ]";
            DC.FieldName = "RCM";
            DC.GetBool = delegate (string B) { return B == "Y" ? true : false; };
            DC.HorizontalContentAlignment = HorizontalAlignment.Center;
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Number";
            DC.Footer = "";
            DC.FieldName = "NUMBER";
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Particulars";
            DC.Footer = "";
            DC.FieldName = "PARTY";
            DC.FillGrid = true;
            GSTTransGrid.Columns.Add(DC);


            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.Decimal;
            DC.Header = "Amount";
            DC.Footer = "";
            DC.ToolTip = "Document Amount";
            DC.FieldName = "AMOUNT";
            DC.FormatString = Settings.Global.NumberFormat;
            DC.CoerceDecimal = Utility.CoerceDecimal;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Item";
            DC.Footer = "";
            DC.FieldName = "GOODSNAME";
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "HSN";
            DC.ToolTip = "HSN Code/SAC";
            DC.Footer = "";
            DC.FieldName = "HSNCODE";
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.CheckBox, GSTTransGrid);
            DC.Header = "F";
            DC.ToolTip = "Free of Cost";
            DC.Footer = "";
            DC.FieldName = "FREE";
            DC.GetBool = delegate (string B) { return B == "Y" ? true : false; };
            DC.HorizontalContentAlignment = HorizontalAlignment.Center;
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = Settings.Global.TaxSystem;
            DC.ToolTip = Settings.Global.TaxSystem + " %";
            DC.Footer = "";
            DC.FieldName = "GSTNAME";
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTTransGrid.Columns.Add(DC);


            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.Decimal;
            DC.Header = "Taxable";
            DC.Footer = "";
            DC.FieldName = "TAXABLE";
            DC.FormatString = Settings.Global.NumberFormat;
            DC.CoerceDecimal = Utility.CoerceDecimal;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTTransGrid.Columns.Add(DC);

            foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
            {
                DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
                DC.DataType = DGridDataType.Decimal;
                DC.Header = TT.ShortName;
                DC.Footer = "";
                DC.FieldName = TT.SQLField;
                DC.FormatString = Settings.Global.NumberFormat;
                DC.CoerceDecimal = Utility.CoerceDecimal;
                DC.HorizontalContentAlignment = HorizontalAlignment.Right;
                GSTTransGrid.Columns.Add(DC);
            }

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = Settings.Global.CountryTINName;
            DC.ToolTip = "";
            DC.Footer = "";
            DC.FieldName = "TIN";
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "POS";
            DC.ToolTip = "Place of Supply";
            DC.Footer = "";
            DC.FieldName = "POS";
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Unit";
            DC.ToolTip = "";
            DC.Footer = "";
            DC.FieldName = "UNIT";
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.Decimal;
            DC.Header = "Quantity";
            DC.Footer = "";
            DC.FieldName = "QUANTITY";
            DC.FormatString = Settings.Global.QuantityFormat;
            DC.CoerceDecimal = Utility.CoerceDecimal;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.DateTime;
            DC.Header = "O. Date";
            DC.ToolTip = "Original\nInvoice Date";
            DC.Footer = "";
            DC.FieldName = "ODATE";
            DC.FormatString = Settings.Global.DateFormatString;
            GSTTransGrid.Columns.Add(DC);            

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "O. Number";
            DC.ToolTip = "Original\nInvoice Number";
            DC.Footer = "";
            DC.FieldName = "ONUMBER";
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.DateTime;
            DC.Header = "R. Date";
            DC.ToolTip = "Reference Date";
            DC.Footer = "";
            DC.FieldName = "RDATE";
            DC.FormatString = Settings.Global.DateFormatString;
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "R. Number";
            DC.ToolTip = "Reference Number";
            DC.Footer = "";
            DC.FieldName = "RNUMBER";
            GSTTransGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, GSTTransGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "E. Com";
            DC.ToolTip = Settings.Global.CountryTINName + "\ne-Commerce";
            DC.Footer = "";
            DC.FieldName = "ECOM";
            GSTTransGrid.Columns.Add(DC);

            // The grid browses T directly, so a later refill of T by BuildReport is shown after
            // GSTTransGrid.Reset.
            GSTTransGrid.BrowseData = new BrowseTable(GSTTransGrid, T);
            GSTTransGrid.Start();
        }

        /// <summary>
        /// After loading, switching the list mode shows or hides the goods options. It also
        /// re-checks both Goods and Service and resets MainTax, so the line filters start from
        /// including both goods and services.
        /// </summary>
        private void ListGoods_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                GoodsPanel.Visibility = ListGoods.IsChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;
                Goods.IsChecked = true;
                Service.IsChecked = true;
                MainTax.ResetData();
            }
        }

        /// <summary>
        /// Disables both panels while it works and returns true only when the matrix build, the
        /// read and the report all succeed. Only on success is the grid reset and the update time
        /// shown.
        /// </summary>
        public async Task<bool> BuildTaxMatrixAsync()
        {
            bool R = false;

            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;
            
            try
            {
                // A From date later than To is rejected before any connection is opened. The catch
                // below shows the message.
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw new DorlenoException("Invalid Period !");
                }
                
                Connection = await ConnectionString.GetConnectionAsync();

                // TaxMatrix fills TableName for the state, location and period. A false result
                // skips the read and the drawing, so R stays false.
                R = await TaxMatrix.BuildTaxMatrixAsync(StateId, Location, From.Date.Value.Date, To.Date.Value.Date, Connection, TableName);
                if (R)
                {
                    R = false;
                    // Reads only the rows of the document type chosen by GetDocument. Ordering by
                    // TRANSORT, TRANS, SNO keeps the lines of each transaction together, which
                    // BuildReport's grouping depends on.
                    string SelectQuery = "SELECT T.* FROM ONEX." + TableName + " AS T WHERE T.DOCUMENT = " + GetDocument().ToString() + " ORDER BY T.TRANSORT, T.TRANS, T.SNO;";

                    // In ADO.NET a CommandTimeout of 0 places no time limit on the query.
                    TM = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(SelectQuery, Connection) { CommandTimeout = 0 }));

                    R = await DrawReportAsync();
                }
            }
            catch (Exception Ex)
            {
                R = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on success and on error alike, so the connection is closed and both panels
                // are re-enabled even after a failure.
                ConnectionString.CloseConnection(Connection);

                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }

            if (R)
            {
                GSTTransGrid.Reset();
                StatusBox.Text = Utility.GetUpdatedTime();
            }

            PushFocus();

            return R;
        }

        /// <summary>
        /// Runs BuildReport on a thread-pool thread, so the window can stay responsive while T is
        /// refilled.
        /// </summary>
        public Task<bool> DrawReportAsync()
        {
            return Task.Run(() =>
            {
                return BuildReport();
            });
        }

        /// <summary>
        /// Clears T, passes each run of TM rows that share one TRANS to ReadDocument, then sums the
        /// tax and taxable columns of the resulting T rows into the column footers.
        /// </summary>
        public bool BuildReport()
        {
            T.Rows.Clear();

            int StartRow = 0;
            int EndRow = 0;

            int TT = TM.Rows.Count;

            // EndRow grows while TRANS stays the same, and a change of TRANS sends the finished
            // run to ReadDocument. Example: TRANS values 5, 5, 7 give ReadDocument(0, 1) inside
            // the loop and ReadDocument(2, 2) after it. An empty TM makes no calls, and every
            // footer becomes zero.
            int OldTrans = TT > 0 ? (int)TM.Rows[0]["TRANS"] : 0;

            for (int I = 0; I < TT; I++)
            {
                if ((int)TM.Rows[I]["TRANS"] != OldTrans)
                {
                    ReadDocument(StartRow, EndRow);

                    StartRow = I;
                    EndRow = I;
                    OldTrans = (int)TM.Rows[StartRow]["TRANS"];
                }
                else
                {
                    EndRow = I;
                }
            }

            if (TT > 0)
            {
                ReadDocument(StartRow, EndRow);
            }

            decimal Taxable = 0;

            // The static totals are reset here, after all AddDocument calls, because AddDocument
            // uses the same TaxAmount fields for per-document sums.
            TaxType.ResetTaxAmount();

            foreach (DataRow DR in T.Rows)
            {
                foreach (TaxType TT2 in Settings.TaxSystem.TaxTypes)
                {
                    // A DBNull value counts as zero in every footer sum.
                    TT2.TaxAmount += DR[TT2.SQLField] != DBNull.Value ? (decimal)DR[TT2.SQLField] : 0;
                }

                Taxable += DR["TAXABLE"] != DBNull.Value ? (decimal)DR["TAXABLE"] : 0;
            }

            foreach (TaxType TT3 in Settings.TaxSystem.TaxTypes) 
            {
                GSTTransGrid.GetColumn(TT3.SQLField).Footer = TT3.TaxAmount.ToString(Settings.Global.NumberFormat);
            }

            GSTTransGrid.GetColumn("TAXABLE").Footer = Taxable.ToString(Settings.Global.NumberFormat);

            return true;
        }

        /// <summary>
        /// Applies the document-level filters to the first row of the run, and the run is kept only
        /// if every filter passes. A run whose first row TaxMatrix.IsTaxable rejects is skipped.
        /// </summary>
        private void ReadDocument(int StartRow, int EndRow)
        {
            DataRow DR = TM.Rows[StartRow];

            if (TaxMatrix.IsTaxable(DR))
            {
                bool Ok = true;

                // A SupplyTypeId of 0 lets every supply type through.
                if (SupplyTypeId != 0 && (int)DR["SUPPLYTYPE"] != SupplyTypeId)
                {
                    Ok = false;
                }

                if (Ok && IsRegistered != null && TaxMatrix.IsRegistered(DR) != IsRegistered)
                {
                    Ok = false;
                }

                if (Ok && IsRCM != null && TaxMatrix.IsRCM(DR) != IsRCM)
                {
                    Ok = false;
                }

                if (Ok && IsComposit != null && TaxMatrix.IsComposit(DR) != IsComposit)
                {
                    Ok = false;
                }

                if (Ok && IsZeroRate != null && TaxMatrix.IsZeroRate(DR) != IsZeroRate)
                {
                    Ok = false;
                }

                if (Ok && IsExempt != null && TaxMatrix.IsExempt(DR) != IsExempt)
                {
                    Ok = false;
                }

                if (Ok && IsECom != null && TaxMatrix.IsECom(DR) != IsECom)
                {
                    Ok = false;
                }

                if (Ok)
                {
                    AddDocument(StartRow, EndRow);
                }
            }
        }

        /// <summary>
        /// Filters the lines from StartRow to EndRow and adds grid rows for the ones that pass. In
        /// item-list mode that is one row per line. In document mode it is a single row carrying
        /// the summed taxable and tax amounts.
        /// </summary>
        private void AddDocument(int StartRow, int EndRow)
        {
            DataRow TR = null;
            bool TS = false;

            decimal Taxable = 0;

            TaxType.ResetTaxAmount();

            for (int I = StartRow; I <= EndRow; I++)
            {
                DataRow DR = TM.Rows[I];

                // Each line must first pass IsCandidateRow. The remaining line filters apply only
                // in item-list mode, and each one runs only while Ok is still true, so the first
                // failure stands.
                bool Ok = TaxMatrix.IsCandidateRow(DR);

                if (Ok && IsListGoods)
                {
                    // A goods line passes only if IsGoods, and a service line only if IsService. A
                    // line that is neither is not affected by these two tests.
                    if (TaxMatrix.IsGoods(DR))
                    {
                        Ok = IsGoods ? true : false;
                    }

                    if (Ok && TaxMatrix.IsService(DR))
                    {
                        Ok = IsService ? true : false;
                    }

                    if (Ok && IsCapital != null && TaxMatrix.IsCapital(DR) != IsCapital)
                    {
                        Ok = false;
                    }

                    if (Ok && IsNil != null && TaxMatrix.IsNilRated(DR) != IsNil)
                    {
                        Ok = false;
                    }

                    if (Ok && IsNonGST != null && TaxMatrix.IsNonGST(DR) != IsNonGST)
                    {
                        Ok = false;
                    }

                    // When a main tax is chosen, only lines whose main tax equals TaxId pass.
                    if (Ok && TaxId > 0 && TaxMatrix.GetMaintax(DR) != TaxId)
                    {
                        Ok = false;
                    }
                }

                if (Ok)
                {
                    if (!IsListGoods)
                    {
                        // In document mode the first passing line creates the document's single
                        // row. Later lines only add to the totals, and if no line passes, no row
                        // is added.
                        if (!TS)
                        {
                            TS = true;
                            TR = AddRow(I);
                        }

                    }
                    else
                    {
                        // In item-list mode each passing line gets its own row, with the document
                        // fields from AddRow plus the line's own columns.
                        TR = AddRow(I);

                        TR["GOODSNAME"] = DR["GOODSNAME"];
                        TR["FREE"] = DR["FREE"];
                        TR["HSNCODE"] = DR["HSNCODE"];
                        TR["TAXABLE"] = TaxMatrix.GetTaxable(DR);
                        TR["GSTNAME"] = DR["GSTNAME"];
                        TR["UNIT"] = TaxMatrix.GetSelectedUnit(DR);
                        TR["UQCNAME"] = DR["UQCNAME"];
                        TR["QUANTITY"] = TaxMatrix.GetSelectedQuantity(DR);
                        TR["LAMOUNT"] = DR["AMOUNT"];
                        TR["UQUANTITY"] = TaxMatrix.GetQuantityInUnit(DR);
                    }

                    // The per-line tax is copied only in item-list mode. TaxAmount accumulates in
                    // both modes but is read only in document mode, below.
                    foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
                    {
                        if (IsListGoods)
                        {
                            TR[TT.SQLField] = DR[TT.SQLField];
                        } 

                        TT.TaxAmount += DR[TT.SQLField] != DBNull.Value ? (decimal)DR[TT.SQLField] : 0;
                    }

                    Taxable += TaxMatrix.GetTaxable(DR);
                }
            }

            // Writes the document's totals into its single row. Example: two passing lines with
            // taxable 100 and 50 and a tax column of 9 and 4.50 give TAXABLE 150 and 13.50 in that
            // column.
            if (!IsListGoods)
            {
                if (TS)
                {
                    TR["TAXABLE"] = Taxable;

                    foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
                    {
                        TR[TT.SQLField] = TT.TaxAmount;
                    }
                }
            }
        }

        /// <summary>
        /// Copies every filter control into the fields so that the build works from one consistent
        /// set of values. It then starts BuildTaxMatrixAsync without awaiting it, and that method
        /// disables the panels until it finishes.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            StateId = State.ID;
            SupplyTypeId = ((SupplyType)SupplyType.SelectedValue).ID;
            IsRegistered = Registered.IsChecked;
            IsRCM = RCM.IsChecked;
            IsComposit = Composit.IsChecked;
            IsZeroRate = ZeroRate.IsChecked;
            IsExempt = Exempt.IsChecked;
            IsECom = ECom.IsChecked;
            // ListGoods, Goods and Service are read with .Value, so a null check state would throw
            // here.
            IsListGoods = ListGoods.IsChecked.Value;
            IsGoods = Goods.IsChecked.Value;
            IsService = Service.IsChecked.Value;
            IsCapital = Capital.IsChecked;
            IsNil = Nil.IsChecked;
            IsNonGST = NonGST.IsChecked;
            IsSummary = IsListGoods;
            TaxId = MainTax.ID;

            #pragma warning disable CS4014
            BuildTaxMatrixAsync();
            #pragma warning restore CS4014
        }

        /// <summary>
        /// Opens the source document of the current grid row only when both TRANS and DOCUMENT are
        /// present and positive. Any error opening it is shown in a message box.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (GSTTransGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int DocumentId = 0;

                    DataRow DR = GSTTransGrid.GetCurrentDataRow();

                    if (DR["TRANS"] != DBNull.Value && (int)DR["TRANS"] > 0)
                    {
                        Trans = (int)DR["TRANS"];
                    }

                    if (DR["DOCUMENT"] != DBNull.Value && (int)DR["DOCUMENT"] > 0)
                    {
                        DocumentId = (int)DR["DOCUMENT"];
                    }

                    if (Trans > 0 && DocumentId > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocumentId), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            PushFocus();
        }
        #endregion

        #region Group sections
        /// <summary>
        /// Passes T itself and the button's Tag, as the summary type, to GSTTSummary. It works only
        /// after a refresh in item-list mode, as tracked by IsSummary.
        /// </summary>
        private void Show_Summary(object sender, RoutedEventArgs e)
        {
            if (IsSummary)
            {
                try
                {
                    GSTTSummary TTS = new();

                    TTS.From.OriginalDate = From.Date.Value.Date;
                    TTS.To.OriginalDate = To.Date.Value.Date;
                    TTS.T = T;
                    TTS.SummaryType = (string)((Button)sender).Tag;
                    TTS.Owner = this;
                    TTS.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Please check\nOptions > List Items\nand click on Refresh first !", (string)((Button)sender).Content, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }

        /// <summary>
        /// Has the same tax-type columns as T, so BuildHSNSummary can add the tax values column for
        /// column.
        /// </summary>
        public void BuildHSNTable()
        {
            HSN = new DataTable();

            DataColumn C = new DataColumn("HSNCODE", typeof(string));
            HSN.Columns.Add(C);

            C = new DataColumn("UQCNAME", typeof(string));
            HSN.Columns.Add(C);

            C = new DataColumn("QUANTITY", typeof(decimal));
            HSN.Columns.Add(C);

            C = new DataColumn("AMOUNT", typeof(decimal));
            HSN.Columns.Add(C);

            C = new DataColumn("TAXABLE", typeof(decimal));
            HSN.Columns.Add(C);

            C = new DataColumn("GSTNAME", typeof(string));
            HSN.Columns.Add(C);

            foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
            {
                C = new DataColumn(TT.SQLField, typeof(decimal));
                HSN.Columns.Add(C);
            }
        }

        /// <summary>
        /// Groups the rows of T by the pair of HSN code and tax name, treating null and empty as
        /// equal, and searches the existing groups one by one. A group's UQCNAME comes from its
        /// first row. Example: two rows with the same code and tax name, quantities 2 and 3, become
        /// one group with QUANTITY 5.
        /// </summary>
        public void BuildHSNSummary()
        {
            HSN.Rows.Clear();

            foreach (DataRow DR in T.Rows)
            {
                string HSNCode = DR["HSNCODE"] != DBNull.Value ? (string)DR["HSNCODE"] : "";
                string GSTName = DR["GSTNAME"] != DBNull.Value ? (string)DR["GSTNAME"] : "";
                string UQCName = DR["UQCNAME"] != DBNull.Value ? (string)DR["UQCNAME"] : "";

                DataRow HR = null;

                foreach (DataRow TR in HSN.Rows)
                {
                    bool Ok = false;
                    
                    // Group rows always hold strings, never DBNull (see below), so the string
                    // casts on TR here read values directly.
                    if (string.IsNullOrEmpty(HSNCode) && string.IsNullOrEmpty((string)TR["HSNCODE"]))
                    {
                        Ok = true;
                    }
                    else if (HSNCode == (string)TR["HSNCODE"])
                    {
                        Ok = true;
                    }

                    if (Ok)
                    {
                        if (string.IsNullOrEmpty(GSTName) && string.IsNullOrEmpty((string)TR["GSTNAME"]))
                        {
                            HR = TR;
                            break;
                        }
                        else if (GSTName == (string)TR["GSTNAME"])
                        {
                            HR = TR;
                            break;
                        }
                    }
                }

                if (HR == null)
                {
                    HR = HSN.NewRow();

                    HR["HSNCODE"] = HSNCode;
                    HR["GSTNAME"] = GSTName;
                    HR["UQCNAME"] = UQCName;
                    HR["QUANTITY"] = 0;
                    HR["AMOUNT"] = 0;
                    HR["TAXABLE"] = 0;

                    foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
                    {
                        HR[TT.SQLField] = 0;
                    }

                    HSN.Rows.Add(HR);
                }

                // QUANTITY sums UQUANTITY and AMOUNT sums LAMOUNT, the line amount, not the
                // document total repeated in AMOUNT.
                HR["QUANTITY"] = (decimal)HR["QUANTITY"] + ((DR["UQUANTITY"] != DBNull.Value) ? (decimal)DR["UQUANTITY"] : 0);
                HR["AMOUNT"] = (decimal)HR["AMOUNT"] + ((DR["LAMOUNT"] != DBNull.Value) ? (decimal)DR["LAMOUNT"] : 0);
                HR["TAXABLE"] = (decimal)HR["TAXABLE"] + ((DR["TAXABLE"] != DBNull.Value) ? (decimal)DR["TAXABLE"] : 0);

                foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
                {
                    HR[TT.SQLField] = (decimal)HR[TT.SQLField] + ((DR[TT.SQLField] != DBNull.Value) ? (decimal)DR[TT.SQLField] : 0);
                }
            }
        }

        /// <summary>
        /// Rebuilds the HSN groups from the current T each time, then shows them titled with the
        /// document chosen by GetDocument.
        /// </summary>
        private void HSN_Summary(object sender, RoutedEventArgs e)
        {
            if (IsSummary)
            {
                try
                {
                    BuildHSNSummary();

                    HSNSummary HS = new();

                    HS.From.OriginalDate = From.Date.Value.Date;
                    HS.To.OriginalDate = To.Date.Value.Date;
                    HS.Transaction.Text = "Transaction : " + Document.GetDocument(GetDocument()).Name;
                    HS.T = HSN;
                    HS.Owner = this;
                    HS.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Please check\nOptions > List Items\nand click on Refresh first !", (string)((Button)sender).Content, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }
        #endregion
    }
}
