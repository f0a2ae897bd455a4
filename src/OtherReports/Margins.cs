/*
 * Shows a margin report in a window: cost, sale value and margin per item, rolled up into goods
 * groups or goods companies, with margin percentages on cost and on sales. On load the group and
 * company lists are read and a collapsed tree with zero totals is drawn. A refresh runs
 * server-side statements on one connection, reads inventory items from the #GOODS temporary table,
 * then PrepareTables sums them into Groups and Companies and FillTable flattens the chosen view
 * into T, the table the grid browses. Clicking an expand icon flips a group's EXPAND flag and
 * rebuilds T from the stored totals without querying again. A second action totals sales per
 * salesman and shows them in a separate dialog.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.OtherReports
{
    public partial class Margins : Window
    {
        /// <summary>
        /// Report view: "G" nests goods groups under their parents, "C" lists goods companies, "I"
        /// lists items flat; starts as "G" and is changed by Mode_Checked.
        /// </summary>
        string DrawMode = "G";
        /// <summary>
        /// Location ID sent to the report queries and the transactions dialog; the "Select All
        /// Locations" menu option sets it to 0.
        /// </summary>
        public int Location;

        /// <summary>
        /// Rows the grid displays; FillTable clears and regenerates them every time the view or the
        /// totals change.
        /// </summary>
        DataTable T;
        /// <summary>
        /// Per-item totals read from #GOODS; null until the first successful refresh, and
        /// PrepareTables and FillTable check for that before using it.
        /// </summary>
        DataTable Items;
        /// <summary>
        /// Goods groups with an int EXPAND flag and a PARENT link, plus the PVALUE, SVALUE and
        /// MARGIN total columns added by AddFields.
        /// </summary>
        DataTable Groups;
        /// <summary>
        /// Goods companies with an EXPAND flag, totalled like Groups but with no parent chain.
        /// </summary>
        DataTable Companies;

        /// <summary>
        /// One instance reused for every cell by RowColor, so its Foreground and IsItalic are
        /// overwritten on each call.
        /// </summary>
        DGridRowColor GridRowColor;
        /// <summary>
        /// Stays false until Window_Loaded has run, so Mode_Checked ignores Checked events that
        /// arrive before the tables have been created.
        /// </summary>
        bool Started = false;

        public Margins()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The shared colour object returned by RowColor is given the five display fields
                // it targets; the icon, checkbox and % Sales columns are not listed.
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("NAME");
                GridRowColor.Targets.Add("PVALUE");
                GridRowColor.Targets.Add("SVALUE");
                GridRowColor.Targets.Add("MARGIN");
                GridRowColor.Targets.Add("MARGINP");

                AddContextMenu();

                // The period defaults to the global start and end dates, which the user can change
                // before refreshing.
                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Settings.EndDate;
                Company.Content = Settings.Global.Manufacturers + " and Items";
                SValue.Content = "Sale Value is Net Amount [ Inclusive of " + Settings.Global.TaxSystem + " ]";

                // Not awaited: Window_Loaded carries on while the group and company tables load,
                // and InitAsync reports its own errors, so the catch below only sees exceptions
                // thrown before its first await.
                InitAsync();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            // Set even when loading failed, so later mode changes will still try to draw the
            // report.
            Started = true;
        }
        /// <summary>
        /// Returns keyboard focus to the grid; called after each report run and dialog.
        /// </summary>
        public void PushFocus()
        {
            MarginsGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }
        /// <summary>
        /// Closes only on Yes; on No, focus goes back to the grid so keyboard use can continue.
        /// </summary>
        public void ExitWindow()
        {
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
        /// Opens the location picker modally, passing the current ID in the shared ReturnValue; the
        /// picker writes its choice back into the same object, and a cancelled dialog leaves
        /// Location unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();
            Locations.LocationSelection L = new Locations.LocationSelection();

            R.ID = Location;

            L.RetParams = R;

            L.Owner = this;
            L.ShowDialog();

            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }
        /// <summary>
        /// Updates only the stored ID and the label; the report is not redrawn until the next
        /// refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }
        /// <summary>
        /// Builds the right-click menu on the location control; its two items are told apart by
        /// their Tag, which Menu_Click reads.
        /// </summary>
        void AddContextMenu()
        {
            FontFamilyConverter fontConverter;

            fontConverter = new System.Windows.Media.FontFamilyConverter();
            ContextMenu M = new ContextMenu();
            MenuItem MI = new MenuItem();

            MI = new MenuItem()
            {
                Header = "Select a Location",
                FontFamily = (FontFamily)fontConverter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "Select"
            };
            MI.Click += Menu_Click;
            M.Items.Add(MI);

            MI = new MenuItem()
            {
                Header = "Select All Locations",
                FontFamily = (FontFamily)fontConverter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "All"
            };
            MI.Click += Menu_Click;
            M.Items.Add(MI);

            ChangeLocation.ContextMenu = M;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem MI = (MenuItem)sender;
            string Option = (string)MI.Tag;

            // Any Tag other than "Select" is treated as "All": ID 0 with the name "All" is set
            // without opening the picker.
            if (Option == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }
        private void Mode_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Item takes precedence over Group, and Company is the fallback when neither is
                // checked; for example, checking Company gives "C".
                DrawMode = Item.IsChecked == true ? "I" : Group.IsChecked == true ? "G" : "C";
                // A mode change goes through the full refresh, so the database is queried again,
                // not just the grid.
                DrawReportAsync();
            }
        }
        /// <summary>
        /// ROWTYPE is "GG" for a group or company row, "GO" for an item under one, and "XX" for an
        /// item in the flat view. OUTER is "Y" only at top level, EXPAND holds the icon state text,
        /// and GROUP and GOODS hold the group or company ID and the item ID.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn DC = new DataColumn("ROWTYPE", typeof(string));
            T.Columns.Add(DC);
            DC = new DataColumn("BOLD", typeof(string));
            T.Columns.Add(DC);
            DC = new DataColumn("OUTER", typeof(string));
            T.Columns.Add(DC);
            DC = new DataColumn("EXPAND", typeof(string));
            T.Columns.Add(DC);

            DC = new DataColumn("GROUP", typeof(int));
            T.Columns.Add(DC);
            DC = new DataColumn("GOODS", typeof(int));
            T.Columns.Add(DC);
            DC = new DataColumn("TYPE", typeof(string));
            T.Columns.Add(DC);
            DC = new DataColumn("NAME", typeof(string));
            T.Columns.Add(DC);
            DC = new DataColumn("PVALUE", typeof(decimal));
            T.Columns.Add(DC);
            DC = new DataColumn("SVALUE", typeof(decimal));
            T.Columns.Add(DC);
            DC = new DataColumn("MARGIN", typeof(decimal));
            T.Columns.Add(DC);
            DC = new DataColumn("MARGINP", typeof(decimal));
            T.Columns.Add(DC);
            DC = new DataColumn("MARGINPS", typeof(decimal));
            T.Columns.Add(DC);
            DC = new DataColumn("BLANK", typeof(string));
            T.Columns.Add(DC);
        }
        /// <summary>
        /// The row is added to T before it is returned, so rows appear in creation order, which is
        /// the tree order the grid shows.
        /// </summary>
        public DataRow GetNewRow(string Outer = "N")
        {
            DataRow R;
            R = T.NewRow();

            R["ROWTYPE"] = "XX";
            R["BOLD"] = "N";
            R["OUTER"] = Outer;
            R["EXPAND"] = "None";

            R["GROUP"] = 0;
            R["GOODS"] = 0;
            R["TYPE"] = "";
            R["NAME"] = "";
            R["PVALUE"] = 0;
            R["SVALUE"] = 0;
            R["MARGIN"] = 0;
            R["MARGINP"] = 0;
            R["MARGINPS"] = 0;
            R["BLANK"] = "";

            T.Rows.Add(R);
            return R;
        }
        /// <summary>
        /// Every FieldName must match a column made by BuildTable, so BuildTable has to run first;
        /// InitAsync keeps that order.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.IconBox, MarginsGrid) { Header = "", FieldName = "EXPAND", HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
            MarginsGrid.Columns.Add(C);

            // Ticked only for item rows under a group or company ("GO"); flat item rows ("XX") and
            // group rows stay clear.
            C = new DGridColumn(DGridColumnType.CheckBox, MarginsGrid) { Header = "I", Footer = "", ToolTip = "Item", FieldName = "ROWTYPE", HorizontalContentAlignment = HorizontalAlignment.Center, GetBool = (t) => { return t == "GO" ? true : false; } };
            MarginsGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, MarginsGrid) { DataType = DGridDataType.String, Header = "Particulars", Footer = "", FieldName = "NAME" };
            MarginsGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, MarginsGrid) { DataType = DGridDataType.Decimal, Header = "Cost", ToolTip = "Purchase Value", Footer = "", FieldName = "PVALUE", FormatString = Settings.Global.NumberFormat, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right };
            MarginsGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, MarginsGrid) { DataType = DGridDataType.Decimal, Header = "Sales", ToolTip = "Sale Value", Footer = "", FieldName = "SVALUE", FormatString = Settings.Global.NumberFormat, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right };
            MarginsGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, MarginsGrid) { DataType = DGridDataType.Decimal, Header = "Margin", Footer = "", FieldName = "MARGIN", FormatString = Settings.Global.NumberFormat, HorizontalContentAlignment = HorizontalAlignment.Right };
            MarginsGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, MarginsGrid) { DataType = DGridDataType.Decimal, Header = "% Cost", ToolTip = "Cost Based Margin in Percent", Footer = "", FieldName = "MARGINP", FormatString = "F2", HorizontalContentAlignment = HorizontalAlignment.Right };
            MarginsGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, MarginsGrid) { DataType = DGridDataType.Decimal, Header = "% Sales", ToolTip = "Sales Based Margin in Percent", Footer = "", FieldName = "MARGINPS", FormatString = "F2", HorizontalContentAlignment = HorizontalAlignment.Right };
            MarginsGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, MarginsGrid) { DataType = DGridDataType.String, Header = "", Footer = "", FieldName = "BLANK", FillGrid = true };
            MarginsGrid.Columns.Add(C);

            DGridCellProperties P = new DGridCellProperties() { IsBold = true };
            MarginsGrid.DGridRowProperties = P;

            MarginsGrid.DGridIsDesiredRow = IsHighlighted;
            // The grid browses T itself, so later changes to T's rows appear after Reset or
            // RefreshGrid.
            MarginsGrid.BrowseData = new BrowseTable(MarginsGrid, T);
            MarginsGrid.GetRowColor = RowColor;
            MarginsGrid.ProcessIconData = ProcessIconData;
            MarginsGrid.Start();
        }
        public bool IsHighlighted(object o)
        {
            DataRow R = (DataRow)o;

            if ((string)R["BOLD"] == "Y") 
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Names of item rows under a group or company are italic in the entity colour. Other cells
        /// of nested item rows, and every cell of nested group rows, use the inner brush. Null
        /// keeps the default styling, which covers top-level group rows, non-name cells of
        /// top-level items and all flat item rows.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow R = (DataRow)o;
            // Reset on every call because the object is shared across cells, and an earlier italic
            // name would otherwise carry over.
            GridRowColor.IsItalic = false;

            if ((string)R["ROWTYPE"] == "GO")
            {
                if (column.FieldName == "NAME")
                {
                    GridRowColor.IsItalic = true;
                    GridRowColor.Foreground = AllColors.EntityNameColor;
                    return GridRowColor;
                }
                else if ((string)R["OUTER"] == "N")
                {
                    GridRowColor.Foreground = AllColors.InnerBrush;
                    return GridRowColor;
                }
            }
            else if ((string)R["ROWTYPE"] == "GG")
            {
                if ((string)R["OUTER"] == "N")
                {
                    GridRowColor.Foreground = AllColors.InnerBrush;
                    return GridRowColor;
                }
            }
            return null;
        }
        /// <summary>
        /// Handles a click on an expand icon: finds the company or group behind the row by its
        /// GROUP ID, flips its EXPAND flag between 0 and 1, then rebuilds the rows from the stored
        /// totals. Returns true in every case, including clicks on other columns.
        /// </summary>
        public bool ProcessIconData(DGridColumn column)
        {
            bool Found = false;
            if (column.FieldName == "EXPAND")
            {
                // The item view and rows whose EXPAND is "None" (item rows) have no children, so
                // clicks on them are ignored.
                if (Item.IsChecked == false && (string)column.DataRow["EXPAND"] != "None")
                {
                    int GroupID = (int)column.DataRow["GROUP"];
                    // The table searched follows the Company radio button: companies when it is
                    // checked, groups otherwise.
                    if (Company.IsChecked == true)
                    {
                        for (int i = 0; i < Companies.Rows.Count; i++)
                        {
                            DataRow M = Companies.Rows[i];
                            if ((int)M["ID"] == GroupID)
                            {
                                M["EXPAND"] = (int)M["EXPAND"] == 1 ? 0 : 1;
                                Found = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < Groups.Rows.Count; i++)
                        {
                            DataRow G = Groups.Rows[i];
                            if ((int)G["ID"] == GroupID)
                            {
                                G["EXPAND"] = (int)G["EXPAND"] == 1 ? 0 : 1;
                                Found = true;
                                break;
                            }
                        }
                    }
                }
            }
            if (Found)
            {
                // Only rebuilds T and refreshes the grid; no query runs, so the totals stay as
                // last prepared.
                ReBuildReport();
            }
            return true;
        }
        /// <summary>
        /// First load: reads groups and companies, then prepares and fills with Items null. The
        /// grid therefore shows only the top-level group rows, collapsed and with zero totals,
        /// until a refresh.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            bool Done = false;

            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;

            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            // A null Items makes PrepareTables skip item totals and FillTable skip item rows.
            Items = null;

            // T must exist before StartGrid hands it to the grid's BrowseTable.
            BuildTable();
            SqlConnection Connection = null;

            try
            {
                StartGrid();

                Connection = await ConnectionString.GetConnectionAsync();
                
                // EXPAND comes back as the int 0 for every row, so each group and company starts
                // collapsed; ProcessIconData and ExpandGroup read and toggle this value.
                SqlCommand Command = new SqlCommand("SELECT 0 AS EXPAND, ID, NAME, PARENT FROM ONEX.GOODSGROUP;", Connection);
                // A timeout of 0 lets the command run with no time limit.
                Command.CommandTimeout = 0;
                Groups = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                Command.CommandText = "SELECT 0 AS EXPAND, ID, NAME FROM ONEX.GOODSCOMPANY;";
                Companies = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Adds the total columns that PrepareTables and UpdateGroupValues write to, so it
                // must run before PrepareTablesAsync.
                AddFields();
                
                Done = await PrepareTablesAsync();
                if (Done)
                {
                    Done = await FillTableAsync();
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                Message.Visibility = Visibility.Collapsed;
                // After a failed load TopPanel stays disabled and only BottomPanel is re-enabled.
                if (Done)
                {
                    TopPanel.IsEnabled = true;
                    MarginsGrid.Reset();
                }
                BottomPanel.IsEnabled = true;
            }
            PushFocus();
            return Done;
        }
        /// <summary>
        /// The new columns start as DBNull; PrepareTables sets them to 0 before summing, which the
        /// decimal casts in UpdateGroupValues depend on.
        /// </summary>
        private void AddFields()
        {
            DataColumn DC = new DataColumn("PVALUE", typeof(decimal));
            Groups.Columns.Add(DC);
            DC = new DataColumn("SVALUE", typeof(decimal));
            Groups.Columns.Add(DC);
            DC = new DataColumn("MARGIN", typeof(decimal));
            Groups.Columns.Add(DC);

            DC = new DataColumn("PVALUE", typeof(decimal));
            Companies.Columns.Add(DC);
            DC = new DataColumn("SVALUE", typeof(decimal));
            Companies.Columns.Add(DC);
            DC = new DataColumn("MARGIN", typeof(decimal));
            Companies.Columns.Add(DC);
        }
        /// <summary>
        /// Full refresh: validates the period, runs the server-side statements, reads inventory
        /// items from #GOODS, then re-totals groups and companies and rebuilds T.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Done = false;
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;

            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;

            try
            {
                // Compares dates only; a From later than To raises the application's exception,
                // which the catch below shows like any other error.
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw new DorlenoException("Invalid Period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();
                // Every statement up to the SELECT from #GOODS shares one command and connection;
                // a # temporary table in SQL Server is visible only within the session that
                // created it.
                SqlCommand Command = new SqlCommand(ReportsSQL.VMInventoryTable(), Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = ReportsSQL.VMGoodsTable();
                await Command.ExecuteNonQueryAsync();

                // @NET is "Y" when the sale value box is ticked, @ALL follows the Notes box, and
                // @COST is always passed as "L".
                Command.CommandText = "EXEC ONEX.VOLUMEMARGIN @OPERATOR, @SESSION, @FROM, @TO, @LOCATION, @NET, @COST, @ALL;";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@FROM", From.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@TO", To.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@NET", SValue.IsChecked == true ? "Y" : "N");
                Command.Parameters.AddWithValue("@COST", "L");
                Command.Parameters.AddWithValue("@ALL", Notes.IsChecked == true ? "Y" : "N");
                await Command.ExecuteNonQueryAsync();

                // Keeps only goods flagged INVENTORY = 'Y', sorted by name; that order is the
                // order in which item rows appear within each group.
                Command.CommandText = "SELECT GG.GOODS, GG.PVALUE, GG.SVALUE, GG.MARGIN, G.NAME, G.GOODSGROUP, G.GOODSCOMPANY FROM #GOODS AS GG INNER JOIN ONEX.GOODS AS G ON GG.GOODS = G.ID WHERE G.INVENTORY = 'Y' ORDER BY G.NAME;";
                Items = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // Runs on a worker thread through Task.Run, editing Groups, Companies and Items
                // while both panels are disabled.
                Done = await PrepareTablesAsync();
                if (Done)
                {
                    Done = await FillTableAsync();
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                Message.Visibility = Visibility.Collapsed;
                // StatusBox gets a new time only when the whole refresh succeeded.
                if (Done)
                {
                    MarginsGrid.Reset();
                    StatusBox.Text = Utility.GetUpdatedTime();
                }
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            PushFocus();
            return Done;
        }
        public Task<bool> PrepareTablesAsync()
        {
            return Task.Run(() =>
            {
                return PrepareTables();
            });
        }
        /// <summary>
        /// Zeroes every total first so a refresh does not add onto the previous run. It then adds
        /// each item into its group, every ancestor of that group and its company. Returns true
        /// unconditionally; failures surface as exceptions.
        /// </summary>
        bool PrepareTables()
        {
            foreach (DataRow G in Groups.Rows) 
            { 
                G["PVALUE"] = 0; 
                G["SVALUE"] = 0; 
                G["MARGIN"] = 0; 
            }
            foreach (DataRow C in Companies.Rows)
            {
                C["PVALUE"] = 0;
                C["SVALUE"] = 0;
                C["MARGIN"] = 0;
            }
            if (Items != null)
            {
                foreach (DataRow I in Items.Rows)
                {
                    UpdateGroup(I);
                    UpdateCompany(I);
                }
            }
            return true;
        }
        /// <summary>
        /// A null group ID is written back into the item as 0, and so is an ID with no matching
        /// group, so FillTable later lists such items at top level in group view.
        /// </summary>
        void UpdateGroup(DataRow I)
        {
            if (I["GOODSGROUP"] == DBNull.Value)
            {
                I["GOODSGROUP"] = 0;
            }
            int GroupId = (int)I["GOODSGROUP"];
            if (GroupId > 0)
            {
                DataRow G = GetGroupRow(GroupId);
                if (G != null)
                {
                    UpdateGroupValues(I, G);
                    BubbleGroup(I, G);
                }
                else
                {
                    I["GOODSGROUP"] = 0;
                }
            }
        }
        /// <summary>
        /// Linear scan returning the first group with that ID, or null when there is none.
        /// </summary>
        DataRow GetGroupRow(int GroupId)
        {
            foreach (DataRow G in Groups.Rows)
            {
                if ((int)G["ID"] == GroupId)
                {
                    return G;
                }
            }
            return null;
        }
        /// <summary>
        /// Shared by groups and companies: adds the item's three values onto the target row. For
        /// example, a group at cost 100, sale 130, margin 30 plus an item at 50, 60, 10 becomes
        /// 150, 190, 40.
        /// </summary>
        void UpdateGroupValues(DataRow I, DataRow G)
        {
            G["PVALUE"] = (decimal)G["PVALUE"] + (decimal)I["PVALUE"];
            G["SVALUE"] = (decimal)G["SVALUE"] + (decimal)I["SVALUE"];
            G["MARGIN"] = (decimal)G["MARGIN"] + (decimal)I["MARGIN"];
        }
        /// <summary>
        /// Walks up the PARENT chain, adding the same item to each ancestor, so a parent's totals
        /// include the items of all its subgroups. It stops at a null PARENT or at a parent ID with
        /// no row. For example, an item in C whose parent is B, whose parent is A, is added once
        /// each to C, B and A.
        /// </summary>
        void BubbleGroup(DataRow I, DataRow G)
        {
            if (G["PARENT"] != DBNull.Value)
            {
                DataRow M = GetGroupRow((int)G["PARENT"]);
                if (M != null)
                {
                    UpdateGroupValues(I, M);
                    BubbleGroup(I, M);
                }
            }
        }
        /// <summary>
        /// Works like UpdateGroup, but companies have no parents, so each item counts toward one
        /// company only.
        /// </summary>
        void UpdateCompany(DataRow I)
        {
            if (I["GOODSCOMPANY"] == DBNull.Value)
            {
                I["GOODSCOMPANY"] = 0;
            }
            int CompanyId = (int)I["GOODSCOMPANY"];
            if (CompanyId > 0)
            {
                DataRow G = GetCompanyRow(CompanyId);
                if (G != null)
                {
                    UpdateGroupValues(I, G);
                }
                else
                {
                    I["GOODSCOMPANY"] = 0;
                }
            }
        }
        DataRow GetCompanyRow(int CompanyId)
        {
            foreach (DataRow C in Companies.Rows)
            {
                if ((int)C["ID"] == CompanyId)
                {
                    return C;
                }
            }
            return null;
        }
        /// <summary>
        /// Synchronous rebuild on the calling thread, used after an expand toggle.
        /// </summary>
        public void ReBuildReport()
        {
            FillTable();
            MarginsGrid.RefreshGrid();
        }
        public Task<bool> FillTableAsync()
        {
            return Task.Run(() =>
            {
                return FillTable();
            });
        }
        /// <summary>
        /// Clears T and regenerates every row in display order. The item view lists all items flat,
        /// the company view walks each company, and the group view starts from groups whose PARENT
        /// is 0 and recurses. In both tree views, items with group or company ID 0 follow at top
        /// level after the tree.
        /// </summary>
        public bool FillTable()
        {
            T.Rows.Clear();

            if (DrawMode == "I")
            {
                if (Items != null)
                {
                    foreach (DataRow I in Items.Rows)
                    {
                        AddItemRow(I, 0);
                    }
                }
            }
            else
            {
                if (DrawMode == "C")
                {
                    foreach (DataRow C in Companies.Rows)
                    {
                        ExpandGroup(C, 0);
                    }
                }
                else
                {
                    foreach (DataRow G in Groups.Rows)
                    {
                        if ((int)G["PARENT"] == 0)
                        {
                            ExpandGroup(G, 0);
                        }
                    }
                }
                if (Items != null)
                {
                    foreach (DataRow I in Items.Rows)
                    {
                        // Only ID 0 counts as unassigned here; UpdateGroup and UpdateCompany map
                        // null and unknown IDs to 0.
                        if ((DrawMode == "G" ? (int)I["GOODSGROUP"] : (int)I["GOODSCOMPANY"]) == 0)
                        {
                            AddItemRow(I, 0);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Five spaces per level; for example, level 2 gives ten spaces before the name.
        /// </summary>
        public string GetPrefix(int Level)
        {
            return Level > 0 ? new string(' ', Level * 5) : "";
        }
        /// <summary>
        /// Adds one row for a group or company and, if its EXPAND flag is 1, its child groups
        /// (group view only) and then its items one level deeper. Rows are added depth-first, so
        /// children follow their parent directly.
        /// </summary>
        public void ExpandGroup(DataRow G, int Level)
        {
            int Expand = (int)G["EXPAND"];
            int GroupId = (int)G["ID"];
            string Prefix = GetPrefix(Level);

            // Only level-0 rows are marked outer, and RowColor keeps those rows in the default
            // colour.
            DataRow R = GetNewRow(Level == 0 ? "Y" : "N");
            R["ROWTYPE"] = "GG";
            // A collapsed group shows "Expand"; ProcessIconData treats any value other than "None"
            // as clickable.
            R["EXPAND"] = Expand == 1 ? "Contract" : "Expand";
            R["GROUP"] = G["ID"];
            R["NAME"] = Prefix + G["NAME"]?.ToString();
            R["PVALUE"] = G["PVALUE"];
            R["SVALUE"] = G["SVALUE"];
            R["MARGIN"] = G["MARGIN"];
            // Margin on cost. For example, a margin of 40 on a cost of 150 shows as 26.67 with the
            // F2 format; a zero or negative cost leaves the cell blank instead of dividing.
            if ((decimal)R["PVALUE"] > 0)
            {
                R["MARGINP"] = (decimal)R["MARGIN"] * 100 / (decimal)R["PVALUE"];
            }
            else
            {
                R["MARGINP"] = DBNull.Value;
            }
            // Margin on sales. With a sale of 190 and a margin of 40 this gives 21.05; a zero or
            // negative sale leaves the cell blank.
            if ((decimal)R["SVALUE"] > 0)
            {
                R["MARGINPS"] = (decimal)R["MARGIN"] * 100 / (decimal)R["SVALUE"];
            }
            else
            {
                R["MARGINPS"] = DBNull.Value;
            }

            // Level is raised once, so child groups and items share the same indent.
            if (Expand == 1)
            {
                Level++;
                if (DrawMode == "G")
                {
                    foreach (DataRow g in Groups.Rows)
                    {
                        if ((int)g["PARENT"] == GroupId)
                        {
                            ExpandGroup(g, Level);
                        }
                    }
                }
                if (Items != null)
                {
                    foreach (DataRow I in Items.Rows)
                    {
                        // Matches items by GOODSCOMPANY in company view and by GOODSGROUP in group
                        // view, so an item is listed only under its own direct group; ancestors
                        // include it only through their totals.
                        if ((DrawMode == "G" ? (int)I["GOODSGROUP"] : (int)I["GOODSCOMPANY"]) == GroupId)
                        {
                            AddItemRow(I, Level);
                        }
                    }
                }
            }
        }
        public void AddItemRow(DataRow R, int Level)
        {
            string Prefix = GetPrefix(Level);

            DataRow M = GetNewRow(Level == 0 ? "Y" : "N");
            M["ROWTYPE"] = DrawMode == "I" ? "XX" : "GO";
            M["GOODS"] = R["GOODS"];
            M["NAME"] = Prefix + R["NAME"]?.ToString();
            M["PVALUE"] = R["PVALUE"];
            M["SVALUE"] = R["SVALUE"];
            M["MARGIN"] = R["MARGIN"];
            if ((decimal)M["PVALUE"] > 0)
            {
                M["MARGINP"] = (decimal)M["MARGIN"] * 100 / (decimal)M["PVALUE"];
            }
            else
            {
                M["MARGINP"] = DBNull.Value;
            }
            if ((decimal)M["SVALUE"] > 0)
            {
                M["MARGINPS"] = (decimal)M["MARGIN"] * 100 / (decimal)M["SVALUE"];
            }
            else
            {
                M["MARGINPS"] = DBNull.Value;
            }
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            DrawReportAsync();
        }
        /// <summary>
        /// Opens the transaction list for the selected item with the current period and location;
        /// group rows have GOODS 0 and are skipped.
        /// </summary>
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (MarginsGrid.HasRows())
            {
                DataRow R = MarginsGrid.GetCurrentDataRow();
                _ = MarginsGrid.GetCurrentCell().Column;
                if (R["GOODS"] != DBNull.Value && (int)R["GOODS"] > 0)
                {
                    try
                    {
                        ReportParams RP = new ReportParams();
                        RP.Goods = (int)R["GOODS"];
                        // Trimmed to drop the indent added by GetPrefix.
                        RP.GoodsName = ((string)R["NAME"]).Trim();
                        RP.Location = Location;
                        RP.LocationName = LocationName.Text.Trim();
                        RP.From = From.Date.Value.Date;
                        RP.To = To.Date.Value.Date.GetJustDate();
                        // Document 7 is the same document number the salesman query filters on and
                        // the SMMargins header names.
                        RP.Document = 7;
                        RP.IsMargin = true;
                        RP.IsReady = true;

                        GATransactions GAT = new GATransactions();
                        GAT.Params = RP;
                        GAT.Owner = this;
                        GAT.ShowDialog();
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
            PushFocus();
        }
        private void Salesman_Click(object sender, RoutedEventArgs e)
        {
            ShowSMMarginAsync();
        }
        /// <summary>
        /// Totals sale amount and cost per salesman for the period and location, turns the cost
        /// into a margin, fills in names and opens SMMargins with the result. Only salesmen with an
        /// ID above 0 are included.
        /// </summary>
        public async Task<bool> ShowSMMarginAsync()
        {
            bool Done = false;
            DataTable MT = null;
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;

            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;

            try
            {
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw new DorlenoException("Invalid Period !");
                }

                // MARGIN first holds the summed cost and the loop below replaces it with amount
                // minus cost; NAME starts empty and is filled from ONEX.SALESMAN.
                string Sql = "SELECT T.SALESMAN, '' AS NAME, SUM(C.AMOUNT) AS AMOUNT, SUM(C.COST) AS MARGIN FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENTCOST(@LOCATION, @BEGIN, @END, @NET) AS C ON T.ID = C.TRANS WHERE T.DOCUMENT = 7 AND T.SALESMAN > 0 GROUP BY T.SALESMAN;";

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.Parameters.AddWithValue("@BEGIN", From.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@END", To.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@NET", SValue.IsChecked == true ? "Y" : "N");
                Command.CommandTimeout = 0;

                MT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Cleared so the salesman query, which takes no parameters, can reuse the same
                // command.
                Command.Parameters.Clear();

                Command.CommandText = "SELECT * FROM ONEX.SALESMAN";
                DataTable SM = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in MT.Rows)
                {
                    // For example, an amount of 1000 with a cost of 820 leaves a margin of 180.
                    R["MARGIN"] = (decimal)R["AMOUNT"] - (decimal)R["MARGIN"];
                    // A salesman with no matching ID keeps the empty name from the query.
                    foreach (DataRow S in SM.Rows)
                    {
                        if ((int)R["SALESMAN"] == (int)S["ID"])
                        {
                            R["NAME"] = S["NAME"];
                            break;
                        }
                    }
                }
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                Message.Visibility = Visibility.Collapsed;
                // Unlike InitAsync, both panels are re-enabled even on failure, and the dialog
                // opens only on success.
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            // The dialog opens only after the wait display has been cleared and the panels
            // re-enabled.
            if (Done)
            {
                SMMargins S = new SMMargins();
                S.T = MT;
                S.Info.Text = "Document : " + Document.GetDocument(7).Name + 
                    "\nPeriod : " + From.Date.Value.Date.GetJustDate().ToString(Settings.Global.DateFormatString) + " to " + To.Date.Value.Date.GetJustDate().ToString(Settings.Global.DateFormatString);
                S.Owner = this;
                S.ShowDialog();
            }
            PushFocus();
            return Done;
        }
    }
}
