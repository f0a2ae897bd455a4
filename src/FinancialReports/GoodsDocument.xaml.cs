/*
 * Builds a report table of goods and service lines for one document type, date range and location,
 * then shows it in a browsable grid whose column footers hold the totals. On load the window keeps
 * the document types with ID 4 through 11, sets the default dates, location menu and GSA choice,
 * and creates the report table through the shared SQL object before StartGrid binds the grid to
 * ONEX plus SQL.Report. Refresh runs GetTransactionsAsync, which fills that table and then runs a
 * SUM query over it for the footers. The item property filter only adds or removes a grid WHERE
 * clause, while the document property filter is passed to the next fill. The Entity and
 * Transactions buttons hand a GDRParams snapshot, including the same SQL object, to child dialogs.
 */
namespace Dorleno.FinancialReports
{
    using Microsoft.Data.SqlClient;
    using Dorleno.Locations;
    using Dorleno.PropertySystem;
    using System;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class GoodsDocument : Window
    {
        /// <summary>
        /// Created in Window_Loaded and shared with child windows through GetGDRParams, so they
        /// read the same report table; GSA and Trading are set on it just before each fill.
        /// </summary>
        public GoodsTransactionsSQL SQL;
        public ObservableCollection<Document> Documents;
        /// <summary>
        /// Location ID passed to GetTransactions; the "All" menu item sets it to 0, and it starts
        /// from Settings.Location.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Inner XML of the chosen item properties without the Properties wrapper, used in the
        /// grid's PF WHERE clause; empty means no item filter. InputXML keeps the full XML so the
        /// dialog reopens with the previous choice.
        /// </summary>
        public string FilterProperties = "";
        public string InputXML = "";

        /// <summary>
        /// Same pair for document properties, but these are only used when GetTransactions fills
        /// the table, so a change shows after the next Refresh.
        /// </summary>
        public string DocumentFilterProperties = "";
        public string DocumentInputXML = "";

        public GoodsDocument()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without the permission the location control is hidden, so the report stays on the
            // starting location unless the context menu is reached some other way.
            if (AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation) == false)
                ChangeLocation.Visibility = Visibility.Collapsed;

            TradingText.AddText("Check ", FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11d, "Arial", null)
                       .AddText("Used in Trade or Production", FontStyles.Normal, FontWeights.Normal, Brushes.OrangeRed, 11d, "Arial", null)
                       .AddText(" to select only those goods or services used in trade or production. This excludes capital goods or expenses.", FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11d, "Arial", null);

            // Keeps only documents whose ID is greater than 3 and less than 12, that is 4 to 11.
            // The XAML sets SelectedIndex 0, so the first kept document starts selected.
            Documents = [];
            foreach (Document Doc in Settings.Documents)
            {
                if (Doc.ID > 3 && Doc.ID < 12)
                    Documents.Add(Doc);
            }
            TTypes.ItemsSource = Documents;

            // The period starts at the date part of Settings.StartDate and ends at the report
            // date.
            From.OriginalDate = Settings.StartDate.Value.Date;
            To.OriginalDate = Utility.GetReportDate();

            // SetIndex("A") preselects the entry whose type is "A". On refresh the selected
            // entry's Type goes to SQL.GSA, and its Name is used in GDRParams.
            GSA.ItemsSource = ListType.GetTypeList(ListTypes.GSATypes);
            GSA.SetIndex("A");

            AddContextMenu();

            // CreateTable must succeed before StartGrid, because the grid browses the table named
            // by SQL.Report. If either fails, the window is invalidated and both panels are
            // disabled, so Refresh and the side buttons can't run against the table. The finally
            // block closes the connection on both paths.
            SQL = new GoodsTransactionsSQL();
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SQL.CreateTable(Connection);
                StartGrid();
            }
            catch (Exception O)
            {
                this.Invalidate();
                TopPanel.IsEnabled = false;
                SidePanel.IsEnabled = false;
                ExceptionMessage.ShowError(O, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        #region Window
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// Both the title-bar close and the Exit button come here. Answering No keeps the window
        /// open and puts focus back on the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                Close();
            else
                PushFocus();
        }

        public void PushFocus()
        {
            GDGrid.Focus();
        }
        #endregion

        #region Location
        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// R.ID is seeded with the current Location so the dialog starts from it. A cancelled
        /// dialog leaves both Location and the label unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();
            LocationSelection LocationSelection = new LocationSelection();
            R.ID = Location;
            LocationSelection.RetParams = R;
            LocationSelection.Owner = this;
            LocationSelection.ShowDialog();
            if (!R.Cancelled)
                SetLocation(R);
        }

        /// <summary>
        /// Updates the ID used by the next fill and the label text that GetGDRParams sends to child
        /// windows. It doesn't refresh, so the grid changes only after Refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        private void AddContextMenu()
        {
            FontFamilyConverter familyConverter = new FontFamilyConverter();

            // The Tag strings "Select" and "All" are what Menu_Click uses to tell the two items
            // apart.
            var C = new ContextMenu();

            MenuItem MenuItem = new MenuItem();
            MenuItem.Header = "Select a Location";
            MenuItem.FontFamily = (FontFamily)familyConverter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "Select";
            MenuItem.Click += new RoutedEventHandler(Menu_Click);
            C.Items.Add(MenuItem);

            MenuItem = new MenuItem();
            MenuItem.Header = "Select All Locations";
            MenuItem.FontFamily = (FontFamily)familyConverter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "All";
            MenuItem.Click += new RoutedEventHandler(Menu_Click);
            C.Items.Add(MenuItem);

            ChangeLocation.ContextMenu = C;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" means all locations: ID 0 with the display name "All".
            if ((string)((MenuItem)sender).Tag == "Select")
                GetLocation();
            else
            {
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }
        #endregion

        /// <summary>
        /// Columns with a Function value are computed by the browse query, and their FieldName is
        /// the alias that expression produces. Settings.GoodsSort picks the sort column: "N" for
        /// name, "C" for code, and any other value marks neither.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.String;
            GC.Header = "Name";
            GC.Footer = "";
            GC.FieldName = "NAME";
            if (Settings.GoodsSort == "N")
                GC.IsSortColumn = true;
            GC.FillGrid = true;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.String;
            GC.Header = "Unit";
            GC.Footer = "";
            GC.FieldName = "UNITNAME";
            GC.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.String;
            GC.Header = "Code";
            GC.Footer = "";
            GC.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
                GC.IsSortColumn = true;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.IconBox, GDGrid);
            GC.Header = "T";
            GC.Footer = "";
            GC.ToolTip = "Goods or Service";
            GC.FieldName = "ICON";
            // Maps TYPE 'G' to Goods and 'S' to Service for the icon column; any other type shows
            // None.
            GC.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            GC.HorizontalContentAlignment = HorizontalAlignment.Center;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Quantity";
            GC.Footer = "";
            GC.FieldName = "QUANTITY";
            GC.FormatString = Settings.Global.QuantityFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Free";
            GC.Footer = "";
            GC.FieldName = "FREE";
            GC.FormatString = Settings.Global.QuantityFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Amount";
            GC.Footer = "";
            GC.FieldName = "AMOUNT";
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Discount";
            GC.Footer = "";
            GC.FieldName = "DPOSTED";
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Taxable";
            GC.Footer = "";
            GC.FieldName = "TAXABLE";
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.String;
            GC.Header = Settings.Global.TaxSystem;
            GC.Footer = "";
            GC.FieldName = "TNAME";
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GC.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            GDGrid.Columns.Add(GC);

            // Adds one amount column per tax type, named "T" plus the type ID, so tax type 3
            // becomes T3. GetTransactionsAsync builds the same names for its SUM query and footers,
            // so both loops must use the same naming.
            foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
            {
                string Field = "T" + TT.ID.ToString();
                GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
                GC.DataType = DGridDataType.Decimal;
                GC.Header = TT.ShortName;
                GC.Footer = "";
                GC.FieldName = Field;
                GC.FormatString = Settings.Global.NumberFormat;
                GC.CoerceDecimal = Utility.CoerceDecimal;
                GC.HorizontalContentAlignment = HorizontalAlignment.Right;
                GDGrid.Columns.Add(GC);
            }

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Net";
            GC.Footer = "";
            GC.FieldName = "NET";
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Margin";
            GC.Footer = "";
            GC.FieldName = "MARGIN";
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            // The margin percentage always uses two decimals instead of the global number format.
            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "%";
            GC.Footer = "";
            GC.FieldName = "MPERCENT";
            GC.FormatString = "F2";
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            // GOODS is hidden but is read by Transaction_Click to identify the current item; ID is
            // the hidden primary key the grid uses for its rows.
            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Integer;
            GC.Header = "GID";
            GC.Footer = "";
            GC.FieldName = "GOODS";
            GC.Hidden = true;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            GC.DataType = DGridDataType.Integer;
            GC.Header = "ID";
            GC.Footer = "";
            GC.FieldName = "ID";
            GC.IsPrimaryKey = true;
            GC.Hidden = true;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(GC);

            // The grid browses ONEX plus SQL.Report; Start runs the first browse, and later Reset
            // calls re-read it after a fill or filter change.
            GDGrid.BrowseData = new SQLBrowse (GDGrid, ConnectionString.Database, "ONEX." + SQL.Report, null, null);

            GDGrid.Start();
        }

        public async Task<bool> GetTransactionsAsync()
        {
            bool Return = false;
            // Both panels are disabled while the fill runs so no second refresh or child window
            // can start against the table. The finally block re-enables them.
            TopPanel.IsEnabled = false;
            SidePanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;

            try
            {
                DateTime FromDate = From.Date.Value.Date;
                DateTime ToDate = To.Date.Value.Date;

                // Equal dates give a one-day period. A reversed period throws, the catch shows it,
                // and nothing is filled.
                if (FromDate > ToDate)
                    throw new DorlenoException("Invalid Period !");

                SQL.GSA = ((ObservableCollection<ListType>)GSA.ItemsSource)[GSA.SelectedIndex].Type;
                // Maps the three-state check box: checked gives "Y", unchecked gives "N", and the
                // indeterminate state (null) gives "A".
                SQL.Trading = Trading.IsChecked != null ? Trading.IsChecked == true ? "Y" : "N" : "A";

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("", Connection);
                // A timeout of 0 lets the fill and the sum query run without a time limit.
                Command.CommandTimeout = 0;

                // Fills the report table for the location, the selected document ID, the period
                // and the document property filter. The same command is then reused, and
                // Parameters.Clear drops whatever GetTransactions added so the sum query runs with
                // none.
                await SQL.GetTransactions(Command, 0, 0, Location, ((Document)TTypes.SelectedValue).ID, 0, FromDate, ToDate, DocumentFilterProperties);
                Command.Parameters.Clear();

                // With tax types 1 and 2 this builds "SELECT SUM(AMOUNT) AS AMOUNT, SUM(DPOSTED)
                // AS DPOSTED, SUM(TAXABLE) AS TAXABLE, SUM(T1) AS T1, SUM(T2) AS T2, SUM(NET) AS
                // NET, SUM(MARGIN) AS MARGIN FROM ONEX." plus the report name. Quantity, Free and
                // the percentage get no footer.
                string CommandString = "SELECT SUM(AMOUNT) AS AMOUNT, " +
                                              "SUM(DPOSTED) AS DPOSTED, " +
                                              "SUM(TAXABLE) AS TAXABLE";

                foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
                {
                    string Field = "T" + TT.ID.ToString();
                    CommandString += ", SUM(" + Field + ") AS " + Field;
                    // Tax footers are first set to zero, so they don't keep the previous refresh's
                    // totals if no result row comes back.
                    GDGrid.GetColumn(Field).Footer = 0.ToString(Settings.Global.NumberFormat);
                }

                CommandString += ", SUM(NET) AS NET, " +
                                 "SUM(MARGIN) AS MARGIN " +
                                 "FROM ONEX." + SQL.Report;

                Command.CommandText = CommandString;

                DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // The totals default to zero. SUM over an empty table returns one row of NULLs,
                // and the DBNull checks leave those totals at zero.
                decimal AmountTotal = 0;
                decimal DPostedTotal = 0;
                decimal TaxableTotal = 0;
                decimal NetTotal = 0;
                decimal MarginTotal = 0;

                if (Table.Rows.Count == 1)
                {
                    DataRow Row = Table.Rows[0];
                    if (Row["AMOUNT"] != DBNull.Value)
                        AmountTotal = (decimal)Row["AMOUNT"];
                    if (Row["DPOSTED"] != DBNull.Value)
                        DPostedTotal = (decimal)Row["DPOSTED"];
                    if (Row["TAXABLE"] != DBNull.Value)
                        TaxableTotal = (decimal)Row["TAXABLE"];
                    if (Row["NET"] != DBNull.Value)
                        NetTotal = (decimal)Row["NET"];
                    if (Row["MARGIN"] != DBNull.Value)
                        MarginTotal = (decimal)Row["MARGIN"];

                    foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
                    {
                        decimal TZ = 0;
                        string Field = "T" + TT.ID.ToString();
                        if (Row[Field] != DBNull.Value)
                            TZ = (decimal)Row[Field];
                        GDGrid.GetColumn(Field).Footer = TZ.ToString(Settings.Global.NumberFormat);
                    }
                }
                // These footers are written outside the row check, so they always show either the
                // new totals or zero.
                GDGrid.GetColumn("AMOUNT").Footer = AmountTotal.ToString(Settings.Global.NumberFormat);
                GDGrid.GetColumn("DPOSTED").Footer = DPostedTotal.ToString(Settings.Global.NumberFormat);
                GDGrid.GetColumn("TAXABLE").Footer = TaxableTotal.ToString(Settings.Global.NumberFormat);
                GDGrid.GetColumn("NET").Footer = NetTotal.ToString(Settings.Global.NumberFormat);
                GDGrid.GetColumn("MARGIN").Footer = MarginTotal.ToString(Settings.Global.NumberFormat);

                Return = true;
            }
            catch (Exception O)
            {
                Return = false;
                ExceptionMessage.ShowError(O, Title);
            }
            finally
            {
                // Runs on success and failure alike, restoring the wait indicator, the panels and
                // the Transactions button.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                SidePanel.IsEnabled = true;
                TButton.IsEnabled = true;
            }

            // Runs after the finally block even when the fill failed. It re-reads the grid, stamps
            // the status time and returns focus. The result is true only if the fill and the
            // footers both completed.
            GDGrid.Reset();
            StatusBox.Text = Utility.GetUpdatedTime();
            PushFocus();
            return Return;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is discarded because GetTransactionsAsync shows its own errors and restores
            // the UI itself.
            _ = GetTransactionsAsync();
        }

        #region Entity Buttons
        /// <summary>
        /// Values are read from the controls at click time, not from the last refresh. MinWidth
        /// passes the current window width, and SQL passes the shared report object.
        /// </summary>
        public GDRParams GetGDRParams()
        {
            return new GDRParams {
                ReportName = Title,
                Transaction = ((Document)TTypes.SelectedValue).Name,
                Location = LocationName.Text,
                GSA = ((ObservableCollection<ListType>)GSA.ItemsSource)[GSA.SelectedIndex].Name,
                From = From.Date.Value.Date,
                To = To.Date.Value.Date,
                MinWidth = ActualWidth,
                SQL = SQL
            };
        }

        private void Entity_Click(object sender, RoutedEventArgs e)
        {
            GDRParams Params = GetGDRParams();
            // Each side button's Tag is an integer string, from "0" for Category to "9" for Link,
            // cast to GoodsDocumentReport. Its caption becomes the Entity label.
            Params.GoodsDocumentReport = (GoodsDocumentReport)int.Parse((string)((Button)sender).Tag);
            Params.Entity = (string)((Button)sender).Content;

            try
            {
                GoodsEntity W = new GoodsEntity();
                W.Params = Params;
                W.Owner = this;
                W.ShowDialog();
            }
            catch (Exception X)
            {
                ExceptionMessage.ShowError(X, Title);
            }
            PushFocus();
        }
        #endregion

        #region Transactions
        private void Transaction_Click(object sender, RoutedEventArgs e)
        {
            // IsValid turns false when loading failed and the window was invalidated. HasRows
            // stops the dialog from opening on an empty grid.
            if (this.IsValid() && GDGrid.HasRows())
            {
                try
                {
                    GDRParams Params = GetGDRParams();

                    // Both GOODS and NAME must be present in the current row; if either is
                    // missing, DataReadError is raised and shown by the catch below.
                    FieldValue FV = GDGrid.GetCurrentFieldValue("GOODS");
                    if (FV.Present)
                        Params.Goods = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    FV = GDGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                        Params.GoodsName = (string)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    GDTransactions W = new GDTransactions();
                    W.Params = Params;
                    W.Owner = this;
                    W.ShowDialog();
                }
                catch (Exception X)
                {
                    ExceptionMessage.ShowError(X, Title);
                }
            }
            PushFocus();
        }
        #endregion

        private void Filter_Goods(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The dialog opens with the previous full XML, so earlier choices reappear.
                PropertyParams IOParams = new PropertyParams("Items", InputXML);

                GetProperty W = new GetProperty();
                W.IOParams = IOParams;
                W.Owner = this;
                W.ShowDialog();

                InputXML = IOParams.OutputXML;
                FilterProperties = IOParams.OutputXML;
                // Strips the wrapper and trims, so "<Properties><P/></Properties>" becomes "<P/>",
                // the form HAVEPROPERTIES is given.
                FilterProperties = FilterProperties.Replace("<Properties>", "");
                FilterProperties = FilterProperties.Replace("</Properties>", "");
                FilterProperties = FilterProperties.Trim();
            }
            catch (Exception X)
            {
                // Any failure clears both values, so SetFilter below removes the item filter
                // instead of keeping a half-set one.
                InputXML = "";
                FilterProperties = "";
                ExceptionMessage.ShowError(X, Title);
            }
            SetFilter();
            PushFocus();
        }

        /// <summary>
        /// A non-empty filter adds WHERE entry "PF", which keeps a row only when HAVEPROPERTIES
        /// returns 'Y' for that GOODS ID. Single quotes are doubled so the XML stays inside the SQL
        /// string literal: O'Neil becomes O''Neil. An empty filter removes "PF". Reset re-queries
        /// the existing report table at once, without a new fill.
        /// </summary>
        public void SetFilter()
        {
            if (!string.IsNullOrEmpty(FilterProperties))
            {
                string Where = "ONEX.HAVEPROPERTIES('G', GOODS, '" + FilterProperties.Replace("'", "''") + "') = 'Y'";
                GDGrid.AddWhere("PF", Where);
            }
            else
                GDGrid.RemoveWhere("PF", true);

            GDGrid.Reset();
        }

        /// <summary>
        /// Same dialog flow as Filter_Goods with the Documents list, but it doesn't touch the grid.
        /// The new filter only applies when the next Refresh passes it to GetTransactions.
        /// </summary>
        private void Filter_Documents(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PropertyParams IOParams = new PropertyParams("Documents", DocumentInputXML);

                GetProperty W = new GetProperty();
                W.IOParams = IOParams;
                W.Owner = this;
                W.ShowDialog();

                DocumentInputXML = IOParams.OutputXML;
                DocumentFilterProperties = IOParams.OutputXML;
                DocumentFilterProperties = DocumentFilterProperties.Replace("<Properties>", "");
                DocumentFilterProperties = DocumentFilterProperties.Replace("</Properties>", "");
                DocumentFilterProperties = DocumentFilterProperties.Trim();
            }
            catch (Exception X)
            {
                DocumentInputXML = "";
                DocumentFilterProperties = "";
                ExceptionMessage.ShowError(X, Title);
            }
            PushFocus();
        }
    }
}
