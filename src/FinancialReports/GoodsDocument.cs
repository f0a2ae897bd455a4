/*
 * Implements a WPF report window that lists goods and services moved by one kind of document over
 * a period, with quantity, amount, discount, tax, net and margin columns. Window_Loaded fills the
 * selectors, creates the GoodsTransactionsSQL object, calls its CreateTable and then builds the
 * grid, which browses the ONEX table named by SQL.Report. The refresh button runs
 * GetTransactionsAsync, which refills that table from the chosen location, document type, period,
 * goods-or-service type, trading flag and document filter, then sums it into column footers. The
 * goods property filter works differently, as a WHERE condition on the grid itself. The Entity and
 * Transaction buttons pass a GDRParams snapshot of the current selections, including the same SQL
 * object, to modal child windows.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    public partial class GoodsDocument : Window
    {
        /// <summary>
        /// Holds the report settings and table name shared by the grid, the totals query and the
        /// child windows. GSA and Trading are rewritten on every refresh, so they always match the
        /// last successful run.
        /// </summary>
        public GoodsTransactionsSQL SQL;
        /// <summary>
        /// Location ID passed to GetTransactions; the "Select All Locations" menu sets it to 0. A
        /// change only takes effect on the next refresh.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Goods filter with the outer Properties element removed; it is embedded in the grid's
        /// "PF" WHERE condition by SetFilter.
        /// </summary>
        public string FilterProperties = "";
        /// <summary>
        /// Full XML from the goods property dialog, handed back to the dialog so it reopens with
        /// the previous choices.
        /// </summary>
        public string InputXML         = "";
        /// <summary>
        /// Document filter in the same stripped form; it is not a grid condition but is passed to
        /// GetTransactions on refresh.
        /// </summary>
        public string DocumentFilterProperties = "";
        public string DocumentInputXML = "";
        /// <summary>
        /// Document types offered in TTypes, a filtered copy of Settings.Documents built in
        /// Window_Loaded.
        /// </summary>
        public ObservableCollection <Document> Documents;

        public GoodsDocument()
        {
            // Initialize the values for the controls

            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        //---------------------------------------- START OF CONTROL EVENTS ----------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without the ChangeLocation permission the control is hidden, so Location stays at
            // Settings.Location for the life of the window.
            if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
            {
                ChangeLocation.Visibility = Visibility.Collapsed;
            }

            // Builds the explanatory label for the Trading check box with the check box's caption
            // highlighted; the chained result is discarded because only the side effect on
            // TradingText matters.
            _ = TradingText.AddText("Check "          , fontStyle : FontStyles.Normal, fontWeight: FontWeights.Normal, textColour: AllColors.LabelBrush)
                           .AddText("Used in Trade or Production", fontStyle : FontStyles.Normal, fontWeight: FontWeights.Normal, textColour: Brushes.OrangeRed)
                           .AddText(" to select only those goods or services used in trade or production. This excludes capital goods or expenses.", fontStyle : FontStyles.Normal, fontWeight: FontWeights.Normal, textColour: AllColors.LabelBrush);
      
            Documents = new ObservableCollection<Document>();

            foreach (Document D in Settings.Documents)
            {
                // Keeps only IDs 4 through 11 inclusive, so for example IDs 3 and 12 never appear
                // in the selector.
                if (D.ID > 3
                    && D.ID < 12
                    )
                {
                    Documents.Add(D);
                }
            }

            TTypes.ItemsSource = Documents;

            // The period defaults from the configured start date to the report date; the user can
            // change both before refreshing.
            From.OriginalDate = Settings.StartDate.Value.Date;
            To  .OriginalDate = Utility.GetReportDate();

            // The goods-or-service list starts at the entry typed "A"; its Type is copied to
            // SQL.GSA on refresh.
            GSA.ItemsSource = ListType.GetTypeList(ListTypes.GSATypes);
            GSA.SetIndex   ("A");

            AddContextMenu();

            // SQL must exist before StartGrid, which reads SQL.Report to name the browsed table.
            SQL = new GoodsTransactionsSQL();

            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                // The table has to exist before the grid starts browsing it. If anything here
                // fails, both panels are disabled below so the user cannot refresh against it and
                // can only close the window.
                SQL.CreateTable(Connection);

                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate        ();
                TopPanel .IsEnabled  = false;
                SidePanel.IsEnabled  = false;

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on success and failure; Connection is still null here if GetConnection
                // itself threw.
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// Yes closes the window; No leaves it open and returns focus to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx($"Exit\n{Title} ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        public void PushFocus()
        {
            GDGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The dialog receives the current location ID in RetParams and writes its choice back into
        /// that same object, which is read after ShowDialog returns.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetParams = new ReturnValue();

            Dorleno.Locations.LocationSelection Win = new Dorleno.Locations.LocationSelection();

            RetParams.ID = Location;
            Win.RetParams = RetParams;
            Win.Owner = this;

            Win.ShowDialog();

            // A cancelled dialog leaves Location and the displayed name unchanged.
            if (!RetParams.Cancelled)
            {
                SetLocation(RetParams);
            }
        }

        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both menu items share one handler and are told apart only by their Tag strings.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter F = new FontFamilyConverter();

            ContextMenu M = new ContextMenu();

            MenuItem I;

            I = new MenuItem();
            I.Header = "Select a Location";
            // The configured font name string is converted so the menu matches the window's font.
            I.FontFamily = (FontFamily)F.ConvertFromString(CommonProperties.FontFamily);
            I.Tag = "Select";
            I.Click += Menu_Click;
            M.Items.Add(I);

            I = new MenuItem();
            I.Header = "Select All Locations";
            I.FontFamily = (FontFamily)F.ConvertFromString(CommonProperties.FontFamily);
            I.Tag = "All";
            I.Click += Menu_Click;
            M.Items.Add(I);

            ChangeLocation.ContextMenu = M;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any Tag other than "Select" is handled as the all-locations choice.
            if (((MenuItem)sender).Tag.ToString() == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue RetParams = new ReturnValue();

                RetParams.ID   = 0;
                RetParams.Name = "All";
                SetLocation(RetParams);
            }
        }

        /// <summary>
        /// Defines the grid columns. Each FieldName must match a column of the report table or an
        /// alias produced by Function, an SQL expression evaluated when the grid reads rows. The
        /// sort column is Name when Settings.GoodsSort is "N" and Code when it is "C"; any other
        /// value marks neither here.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            if (Settings.GoodsSort=="N")
              C.IsSortColumn = true;
            C.FillGrid = true;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Unit";
            C.Footer = "";
            C.FieldName = "UNITNAME";
            // Unit is not stored as text; the unit name is looked up per row through ONEX.GETUNIT.
            C.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
              C.IsSortColumn = true;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.IconBox, GDGrid);
            C.Header = "T";
            C.Footer = "";
            C.ToolTip = "Goods or Service";
            C.FieldName = "ICON";
            // Maps TYPE to an icon key, for example 'G' to 'Goods'; any other value gives 'None'.
            C.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Quantity";
            C.Footer = "";
            C.FieldName = "QUANTITY";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Free";
            C.Footer = "";
            C.FieldName = "FREE";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Discount";
            C.Footer = "";
            C.FieldName = "DPOSTED";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Taxable";
            C.Footer = "";
            C.FieldName = "TAXABLE";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.String;
            C.Header = Settings.Global.TaxSystem;
            C.Footer = "";
            C.FieldName = "TNAME";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            C.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            GDGrid.Columns.Add(C);

            // Adds one column per tax type named "T" plus its ID, for example ID 2 gives T2. The
            // totals query in GetTransactionsAsync uses the same naming, so both must change
            // together.
            foreach (TaxType R in Settings.TaxSystem.TaxTypes)
            {
                string TID = "T" + R.ID.ToString();

                C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = R.ShortName;
                C.Footer = "";
                C.FieldName = TID;
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                GDGrid.Columns.Add(C);
            }

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Net";
            C.Footer = "";
            C.FieldName = "NET";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Margin";
            C.Footer = "";
            C.FieldName = "MARGIN";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "%";
            C.Footer = "";
            C.FieldName = "MPERCENT";
            // The percentage always shows two decimals, independent of the configured number
            // format.
            C.FormatString = "F2";
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            // Hidden goods ID, read from the current row by Transaction_Click.
            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "GID";
            C.Footer = "";
            C.FieldName = "GOODS";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            // Hidden row key the grid uses as its primary key.
            C = new DGridColumn(DGridColumnType.TextBox, GDGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDGrid.Columns.Add(C);

            // Points the grid at the report table in the ONEX schema; Start then begins browsing
            // it.
            GDGrid.BrowseData = new SQLBrowse(GDGrid, ConnectionString.Database, "ONEX." + SQL.Report);
            GDGrid.Start();
        }

        //---------------------------------------- END OF CONTROL EVENTS ----------------------------------------

        public async Task<bool> GetTransactionsAsync()
        {
            // Returns true only when both the table refill and the totals query succeed; any
            // error, including an invalid period, is shown here and gives false.
            bool Success = false;

            // The panels are locked while the query runs so the selections cannot change
            // mid-refresh; finally unlocks them.
            TopPanel.IsEnabled  = false;
            SidePanel.IsEnabled = false;
            Wait.StartWait();

            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;

            try
            {
                DateTime FromDate = From.Date.Value.Date;
                DateTime ToDate = To.Date.Value.Date;

                // For example From 10 March and To 1 March throws here, the catch below shows
                // "Invalid Period !" and nothing is queried.
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                SQL.GSA  = GSA.ListTypes()[GSA.SelectedIndex].Type;

                // The three-state check box maps checked to "Y", unchecked to "N" and undetermined
                // (null) to "A".
                SQL.Trading = (Trading.IsChecked == true) ? "Y" :
                              (Trading.IsChecked == false) ? "N" :
                              "A";

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection);
                // A timeout of 0 makes SqlCommand wait indefinitely, because the refill can be
                // long.
                Command.CommandTimeout = 0;

                // Refills the report table for the location, the selected document type, the
                // period and the document property filter.
                await SQL.GetTransactions(Command, 0, 0, Location, ((Document)TTypes.SelectedValue).ID, 0, FromDate, ToDate, DocumentFilterProperties);

                // Clearing parameters lets the same command run the plain totals query below.
                Command.Parameters.Clear();

                // Builds the totals query; with tax types 1 and 2 it becomes "SELECT SUM(AMOUNT)…,
                // SUM(T1) AS T1, SUM(T2) AS T2, SUM(NET) AS NET, SUM(MARGIN) AS MARGIN FROM
                // ONEX.<Report>".
                string Q = "SELECT SUM(AMOUNT) AS AMOUNT, SUM(DPOSTED) AS DPOSTED, SUM(TAXABLE) AS TAXABLE";

                foreach (TaxType R in Settings.TaxSystem.TaxTypes)
                {
                    string TID = "T" + R.ID.ToString();

                    Q = Q + $", SUM({TID}) AS {TID}";

                    // Tax footers are first reset to zero so they read 0 if no totals row is
                    // returned.
                    GDGrid.GetColumn(TID).Footer = 0.ToString(Settings.Global.NumberFormat);
                }

                Q = Q + $", SUM(NET) AS NET, SUM(MARGIN) AS MARGIN FROM ONEX.{SQL.Report}";

                Command.CommandText = Q;

                DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                decimal Amount = 0, DPosted = 0, Taxable = 0, NetProfit = 0, MarginProfit = 0;

                // An aggregate with no GROUP BY returns one row, whose SUMs are NULL when the
                // table is empty. The DBNull checks then leave each total at 0.
                if (T.Rows.Count == 1)
                {
                    DataRow R = T.Rows[0];

                    if (R["AMOUNT"] != DBNull.Value)
                    {
                        Amount = (decimal)R["AMOUNT"];
                    }

                    if (R["DPOSTED"] != DBNull.Value)
                    {
                        DPosted = (decimal)R["DPOSTED"];
                    }

                    if (R["TAXABLE"] != DBNull.Value)
                    {
                        Taxable = (decimal)R["TAXABLE"];
                    }

                    if (R["NET"] != DBNull.Value)
                    {
                        NetProfit = (decimal)R["NET"];
                    }

                    if (R["MARGIN"] != DBNull.Value)
                    {
                        MarginProfit = (decimal)R["MARGIN"];
                    }

                    foreach (TaxType X in Settings.TaxSystem.TaxTypes)
                    {
                        decimal Tax = 0;

                        string TID = "T" + X.ID.ToString();

                        if (R[TID] != DBNull.Value)
                        {
                            Tax = (decimal)R[TID];
                        }

                        GDGrid.GetColumn(TID).Footer = Tax.ToString (Settings.Global.NumberFormat);
                    }
                }

                // These footers are set even when no row came back, showing the zero defaults.
                // Quantity, Free and the percentage get no total.
                GDGrid.GetColumn("AMOUNT").Footer = Amount.ToString (Settings.Global.NumberFormat);
                GDGrid.GetColumn("DPOSTED").Footer = DPosted.ToString(Settings.Global.NumberFormat);
                GDGrid.GetColumn("TAXABLE").Footer = Taxable.ToString(Settings.Global.NumberFormat);
                GDGrid.GetColumn("NET").Footer = NetProfit.ToString(Settings.Global.NumberFormat);
                GDGrid.GetColumn("MARGIN").Footer = MarginProfit.ToString(Settings.Global.NumberFormat);

                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Restores the UI whether or not the query succeeded and also enables TButton.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                SidePanel.IsEnabled = true;
                TButton.IsEnabled = true;
            }

            // Runs after the finally block, so the grid re-reads the table even after a failure.
            GDGrid.Reset();
            StatusBox.Text = Utility.GetUpdatedTime();
            PushFocus();
            return Success;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is discarded; errors are shown inside GetTransactionsAsync, so nothing is
            // lost by not awaiting it.
            _ = GetTransactionsAsync();
        }

        /// <summary>
        /// Snapshots the current selections and display names for a child window. It reads the
        /// dates and the selected document directly, so it expects both to be set.
        /// </summary>
        public GDRParams GetGDRParams()
        {
            GDRParams P = new GDRParams 
            {
                ReportName = Title,
                Transaction = ((Document)TTypes.SelectedValue).Name,
                Location = LocationName.Text,
                GSA = GSA.ListTypes()[GSA.SelectedIndex].Name,
                From = From.Date.Value.Date,
                To = To.Date.Value.Date,
                MinWidth = ActualWidth,
                SQL = SQL
            };
         
            return P;
        }

        private void Entity_Click(object sender, RoutedEventArgs e)
        {
            GDRParams P = GetGDRParams();

            // The button's Tag holds an integer string that selects the GoodsDocumentReport kind,
            // and its caption becomes the entity label.
            P.GoodsDocumentReport = (GoodsDocumentReport)int.Parse((string)((Button)sender).Tag);
            P.Entity = (string)((Button)sender).Content;

            try
            { 
                GoodsEntity W = new GoodsEntity();

                W.Params = P;
                W.Owner = this;
                W.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            this.PushFocus();
        }

        private void Transaction_Click(object sender, RoutedEventArgs e)
        {

            // Opens the detail window only when the window's controls validate and the grid has
            // rows. Otherwise it just refocuses the grid.
            if (this.IsValid() && GDGrid.HasRows())
            {
                try
                {
                    GDRParams P = GetGDRParams();

                    // The current row must yield both GOODS and NAME; if either is absent, a data
                    // read error is shown instead of opening the window.
                    FieldValue fv = GDGrid.GetCurrentFieldValue("GOODS");
                    if (fv.Present)
                    {
                        P.Goods = (int)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    fv = GDGrid.GetCurrentFieldValue("NAME");
                    if (fv.Present)
                    {
                        P.GoodsName = (string)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    GDTransactions W = new GDTransactions();
                   
                    W.Params = P;
                    W.Owner = this;
                    W.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            this.PushFocus();
        }

        private void Filter_Goods(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The dialog gets the previous XML so earlier selections reappear, and writes the
                // new XML back into IOParams.
                PropertyParams IOParams = new ("Items", InputXML);

                Dorleno.PropertySystem.GetProperty Win = new Dorleno.PropertySystem.GetProperty { IOParams = IOParams, Owner = this };
                Win.ShowDialog();

                InputXML = IOParams.OutputXML;

                // The stripped text is what goes into the SQL condition; for an empty selection it
                // is empty and SetFilter removes the condition.
                FilterProperties = IOParams.OutputXML;
                FilterProperties = FilterProperties.Replace("<Properties>", "");
                FilterProperties = FilterProperties.Replace("</Properties>", "");
                FilterProperties = FilterProperties.Trim();
            }
            catch (Exception ex)
            {
                // On error both values are cleared, so SetFilter below removes any goods filter
                // instead of keeping a stale one.
                InputXML = "";
                FilterProperties = "";
                ExceptionMessage.ShowError(ex, Title);
            }

            SetFilter();
            PushFocus();
        }

        public void SetFilter()
        {
            if (!string.IsNullOrEmpty(FilterProperties))
            {
                // Single quotes are doubled to fit inside the SQL string literal, for example
                // O'Neil becomes O''Neil. Using the fixed key "PF" makes each call target the same
                // condition.
                string W = $"ONEX.HAVEPROPERTIES('G', GOODS, '{FilterProperties.Replace("'", "''")}') = 'Y'";

                GDGrid.AddWhere("PF", W);
            }
            else
            {
                GDGrid.RemoveWhere("PF", true);
            }

            // Reset makes the grid re-read rows with the changed condition at once, unlike the
            // document filter.
            GDGrid.Reset();
        }

        /// <summary>
        /// Stores the document filter the same way as the goods filter but applies nothing to the
        /// grid. It takes effect only when GetTransactionsAsync next refills the table.
        /// </summary>
        private void Filter_Documents(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PropertyParams IOParams = new("Documents", DocumentInputXML);

                Dorleno.PropertySystem.GetProperty Win = new() { IOParams = IOParams, Owner = this };
                Win.ShowDialog();

                DocumentInputXML = IOParams.OutputXML;

                DocumentFilterProperties = IOParams.OutputXML;
                DocumentFilterProperties = DocumentFilterProperties.Replace("<Properties>", "");
                DocumentFilterProperties = DocumentFilterProperties.Replace("</Properties>", "");
                DocumentFilterProperties = DocumentFilterProperties.Trim();
            }
            catch (Exception ex)
            {
                // An error clears both document filter values, so the next refresh runs
                // unfiltered.
                DocumentInputXML = "";
                DocumentFilterProperties = "";
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

    }
}
