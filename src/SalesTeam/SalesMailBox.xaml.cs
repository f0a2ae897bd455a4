/*
 * Runs a mailbox window in which a salesperson browses the messages they sent or received, reads
 * whole conversation threads, sends new messages or replies, dismisses or deletes received
 * messages, and maintains the list of message categories. On load, Window_Loaded creates the bound
 * collections and defines the message and category grids. ReadDataAsync then fills the category,
 * team leader, region and salesperson lists from the database, switches on the Started flag and
 * applies the first filter. The filter controls rebuild one SQL condition through SetFilter, and
 * GridAfterPaint shows the full text of the current row. Sending, replying, category editing and
 * thread reading each open an overlay while MainPanel is disabled, and ReturnToMain collapses all
 * four overlays and re-enables it.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.SalesTeam
{
    public partial class SalesMailBox : Window
    {
        public int Salesman;
        /// <summary>
        /// Copied into User and SelfName when the window loads.
        /// </summary>
        public string SalesmanName = "";

        private int CId; // CategoryId
        /// <summary>
        /// RSalesman, RRegion, RCategory and RThread describe the outgoing message.
        /// ResetMessageData zeroes them, Reply_Click fills RSalesman and RThread from the message
        /// being answered, and SendMessageAsync fills the rest from the form before passing all
        /// four to the send procedure.
        /// </summary>
        private int RSalesman;
        private int RRegion;
        private int RCategory;
        /// <summary>
        /// Id of the message being answered, read from the grid's hidden ID column in Reply_Click.
        /// </summary>
        private int RId;
        private int RThread;

        /// <summary>
        /// Data sources for the list controls. TeamLeaders, Regions and Salespersons supply the
        /// recipient choices, and Salespersons is rebuilt from Salesmen whenever the region
        /// changes.
        /// </summary>
        private ObservableCollection<GeneralClass> TeamLeaders;
        private ObservableCollection<GeneralClass> Regions;
        private ObservableCollection<GeneralClass> Salespersons;
        /// <summary>
        /// Categories for the browse filter, plus an extra "(All)" entry with ID 0 at the end that
        /// turns the category condition off.
        /// </summary>
        private ObservableCollection<GeneralClass> BCategories;
        /// <summary>
        /// The same categories for composing, without "(All)", so a chosen category is never the
        /// zero that SendMessageAsync rejects.
        /// </summary>
        private ObservableCollection<GeneralClass> MCategories;
        /// <summary>
        /// Messages of one thread, bound to MList once in Window_Loaded and refilled by
        /// ReadThreadAsync.
        /// </summary>
        private ObservableCollection<GeneralClass> Conversation;

        /// <summary>
        /// Every salesperson row from the tree, each tagged with its region in Parent.
        /// RegionChanged filters this list into Salespersons.
        /// </summary>
        private List<GeneralClass> Salesmen;

        /// <summary>
        /// Stays false until ReadDataAsync has filled the lists, so the selection and check
        /// handlers ignore the change events raised while SelectedIndex values are set during
        /// loading.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// True makes SendMessageAsync keep the recipient and thread taken from the answered
        /// message. False makes it build the recipient from the choices on the compose panel. The
        /// flag also picks the word used in the send prompt.
        /// </summary>
        private bool IsReply = true;

        public SalesMailBox()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The collections are created first because ReadDataAsync and the paint handler use them.
        /// Overlays start collapsed, and a failure during setup is shown in a message box.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TeamLeaders = [];
                Regions = [];
                Salespersons = [];
                BCategories = [];
                MCategories = [];
                Conversation = [];
                // Bound once here. Later code only clears and refills Conversation, so MList
                // follows without rebinding.
                MList.ItemsSource = Conversation;

                Salesmen = [];

                User.Text = SalesmanName;
                SelfName.Text = SalesmanName;
                
                // Both grids are defined before ReadDataAsync runs, because its finally block
                // calls SetFilter on MailBoxGrid.
                StartGrid();
                StartCategoryGrid();

                CategoryBorder.Visibility = Visibility.Collapsed;
                NECategoryBorder.Visibility = Visibility.Collapsed;
                SRMessageBorder.Visibility = Visibility.Collapsed;
                ThreadBorder.Visibility = Visibility.Collapsed;

                // ReadDataAsync shows its own errors, so the catch below only sees failures in the
                // setup steps above.
                await ReadDataAsync();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PushFocus()
        {
            MailBoxGrid.Focus();
        }

        private void CategoryPushFocus()
        {
            MCatGrid.Focus();
        }

        /// <summary>
        /// Shows the wait indicator and disables the whole window. Each caller pairs it with
        /// StopWait in a finally block, so the window is re-enabled even after an error.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;

            Wait.StartWait();

            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Collapsed;

            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Defines the columns of the mailbox grid over ONEX.S_MAILBOX. A column with a Function is
        /// computed by the SQL expression given, whose alias matches its FieldName. Hidden columns
        /// carry values the code reads from the current row without showing them.
        /// </summary>
        public void StartGrid()
        {
            // Date
            DGridColumn Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.DateTime, Header = "Date", Footer = "", FieldName = "DATE", FormatString = Settings.Global.DateTimeFormatString };
            MailBoxGrid.Columns.Add(Column);

            // Number
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.String, Header = "Number", Footer = "", FieldName = "NUMBER" };
            MailBoxGrid.Columns.Add(Column);

            // Sender
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.String, Header = "Sender", Footer = "", FieldName = "SND", Function = "ONEX.S_GETSALESMAN(SENDER) AS SND" };
            // Database functions turn the sender and recipient ids into names, while filtering
            // still uses the raw SENDER and RECEIPIENT ids.
            MailBoxGrid.Columns.Add(Column);

            // Recipient
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.String, Header = "Recipient", Footer = "", FieldName = "REC", Function = "ONEX.S_GETSALESMAN(RECEIPIENT) AS REC" };
            MailBoxGrid.Columns.Add(Column);

            // Read
            Column = new(DGridColumnType.CheckBox, MailBoxGrid) { Header = "R", ToolTip = "Read the Message", Footer = "", FieldName = "DISMISS", GetBool = (string B) => { return B == "Y" ? true : false; }, HorizontalContentAlignment = HorizontalAlignment.Center };
            // The DISMISS flag is shown as a check box, ticked only for "Y". Dismiss_Click reads
            // the same value to skip messages already marked.
            MailBoxGrid.Columns.Add(Column);

            // Category
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.String, Header = "Category", Footer = "", FieldName = "CAT", Function = "ONEX.S_GETCATEGORY(CATEGORY) AS CAT" };
            MailBoxGrid.Columns.Add(Column);

            // Message
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.String, Header = "Message", Footer = "", FieldName = "TXT", Function = "IIF(LEN(TEXT) <= 100, TEXT, SUBSTRING(TEXT, 1, 97) + ' . . .') AS TXT", FillGrid = true };
            // Long texts are shortened on the server. Text of up to 100 characters shows in full,
            // while a 150-character text shows its first 97 characters followed by " . . .". The
            // full text comes from the hidden TEXT column.
            MailBoxGrid.Columns.Add(Column);

            // Amount
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.Decimal, Header = "Amount", Footer = "", FieldName = "AMOUNT", FormatString = Settings.Global.NumberFormat, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right };
            MailBoxGrid.Columns.Add(Column);

            // Sort
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.String, Header = "Sort", Footer = "", FieldName = "DATESORT", IsSortColumn = true, Hidden = true };
            // Hidden sort key. ReadThreadAsync orders a thread by the same DATESORT column.
            MailBoxGrid.Columns.Add(Column);

            // Text
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.String, Header = "TX", Footer = "", FieldName = "TEXT", Hidden = true };
            // Full message text, read by GridAfterPaint for the detail pane.
            MailBoxGrid.Columns.Add(Column);

            // Thread
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.Integer, Header = "TH", Footer = "", FieldName = "THREAD", Hidden = true, HorizontalContentAlignment = HorizontalAlignment.Right };
            // Thread id of each message, read by ReadThreadAsync to load the whole conversation.
            MailBoxGrid.Columns.Add(Column);

            // Id
            Column = new(DGridColumnType.TextBox, MailBoxGrid) { DataType = DGridDataType.Integer, Header = "ID", Footer = "", FieldName = "ID", IsPrimaryKey = true, Hidden = true, HorizontalContentAlignment = HorizontalAlignment.Right };
            // Primary key used when the grid repositions, and read by Reply_Click and
            // GetMessageId.
            MailBoxGrid.Columns.Add(Column);

            MailBoxGrid.BrowseData = new SQLBrowse(MailBoxGrid, ConnectionString.Database, "ONEX.S_MAILBOX", null, null);
            // After each paint, the full text of the current row is copied into the message pane.
            MailBoxGrid.AfterPaintAction = GridAfterPaint;
            MailBoxGrid.Start();
        }

        /// <summary>
        /// Builds the whole mailbox condition from the controls and stores it under the key "FT".
        /// An end date earlier than the start date is moved up to the start date. The upper bound
        /// is the day after the end date with a strict less-than, so a range from day D to day D
        /// becomes DATE &gt;= D AND DATE &lt; D + 1, which covers every time on that day.
        /// </summary>
        private void SetFilter()
        {
            if (From.Date.Value > To.Date.Value)
            {
                To.Date = From.Date;
            }

            string FilterText = "DATE >= '" + From.Date.Value.GetJustDateSQL() + "' AND DATE < '" + To.Date.Value.AddDays(1).GetJustDateSQL() + "'";

            int Category = 0;
            // No category condition is added when the list is empty, when nothing is selected, or
            // when the "(All)" entry with ID 0 is chosen.
            if (BCategories.Count > 0 && BCategoryList.SelectedIndex >= 0)
            {
                Category = BCategories[BCategoryList.SelectedIndex].ID;

                if (Category > 0)
                {
                    FilterText = FilterText + " AND CATEGORY = " + Category.ToString();
                }
            }

            // An indeterminate Read box adds no condition, so read and unread messages both show.
            // Checked asks for "Y" and unchecked for "N".
            if (Read.IsChecked.HasValue)
            {
                FilterText = FilterText + " AND DISMISS = '" + (Read.IsChecked.Value ? "Y" : "N") + "'";
            }

            // The received option matches the salesperson as recipient. Otherwise the salesperson
            // is matched as sender, which lists sent messages.
            FilterText = FilterText + " AND " + (RReceived.IsChecked.Value ? "RECEIPIENT" : "SENDER") + " = " + Salesman.ToString();

            MailBoxGrid.AddWhere("FT", FilterText);
            MailBoxGrid.Reset();

            PushFocus();
        }

        /// <summary>
        /// Clears the message pane, then fills it with the TEXT value of the current row when the
        /// grid has rows. If the TEXT field cannot be read, a read error is raised, the window is
        /// invalidated and the error is shown.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            TMessage.Text = "";

            if (MailBoxGrid.HasRows())
            {
                try
                {
                    FieldValue FV = MailBoxGrid.GetCurrentFieldValue("TEXT");
                    if (FV.Present)
                    {
                        TMessage.Text = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        /// <summary>
        /// Hides the message pane and shows the button that brings it back. M_Show does the
        /// reverse.
        /// </summary>
        private void M_Down(object sender, MouseButtonEventArgs e)
        {
            MessageBorder.Visibility = Visibility.Collapsed;
            MButton.Visibility = Visibility.Visible;
        }

        private void M_Show(object sender, RoutedEventArgs e)
        {
            MessageBorder.Visibility = Visibility.Visible;
            MButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Loads the lookup lists in order: categories, team leaders, regions, then salespersons.
        /// It reuses a single command and adapter by swapping CommandText and parameters. The
        /// finally block always closes the connection, ends the wait, sets Started and applies the
        /// first filter, so the grid loads even when a lookup failed. Returns true only when every
        /// query succeeded.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            bool Status = false;
            SqlConnection? Connection = null;

            try
            {
                StartWait();

                Connection = await ConnectionString.GetConnectionAsync();

                string Sql = "SELECT * FROM ONEX.S_CATEGORY ORDER BY NAME;";
                // A timeout of zero lets these queries run without a time limit.
                SqlCommand Command = new(Sql, Connection) { CommandTimeout = 0 };
                SqlDataAdapter Adapter = new(Command);
                DataTable CategoryTable = await AsyncSQL.GetTable(Adapter);

                foreach (DataRow Row in CategoryTable.Rows)
                {
                    // Each list gets its own objects, so the browse list and the compose list
                    // never share entries.
                    BCategories.Add(new GeneralClass() { ID = (int)Row["ID"], Name = (string)Row["NAME"] });
                    MCategories.Add(new GeneralClass() { ID = (int)Row["ID"], Name = (string)Row["NAME"] });
                }

                // Appended after the loop so "(All)" sits last. Selecting Count - 1 then opens the
                // mailbox with no category condition.
                BCategories.Add(new GeneralClass() { ID = 0, Name = "(All)" });
                BCategoryList.ItemsSource = BCategories;
                BCategoryList.SelectedIndex = BCategories.Count - 1;

                MCategoryList.ItemsSource = MCategories;

                if (MCategories.Count > 0)
                {
                    MCategoryList.SelectedIndex = 0;
                }

                // Clearing first keeps exactly one @SALESMAN parameter on the shared command for
                // each query that follows.
                Command.Parameters.Clear();

                // Each team leader is shown by name, with the region they lead in square brackets,
                // after both parts are trimmed.
                Sql = "SELECT S.ID, LTRIM(RTRIM(S.NAME)) +  ' [ ' + LTRIM(RTRIM(R.NAME)) + ' ]' AS NAME " +
                      "FROM ONEX.S_TLFSALESMAN(@SALESMAN) AS TL " +
                      "INNER JOIN ONEX.S_SALESMAN AS S ON TL.TEAMLEADER = S.ID " +
                      "INNER JOIN ONEX.S_REGION AS R ON TL.TLREGION = R.ID ORDER BY S.NAME; ";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@SALESMAN", Salesman);
                DataTable TeamLeaderTable = await AsyncSQL.GetTable(Adapter);

                foreach (DataRow Row in TeamLeaderTable.Rows)
                {
                    int TL = (int)Row["ID"];

                    // The salesperson is never offered as their own team leader. A leader returned
                    // in several rows is added once, keeping the name from the first such row.
                    if (TL != Salesman)
                    {
                        bool IsAdded = false;

                        foreach (GeneralClass GC in TeamLeaders)
                        {
                            if (GC.ID == TL)
                            {
                                IsAdded = true; break;
                            }
                        }

                        if (!IsAdded)
                        {
                            TeamLeaders.Add(new GeneralClass() { ID = (int)Row["ID"], Name = (string)Row["NAME"] });
                        }
                    }
                }

                TLList.ItemsSource = TeamLeaders;

                if (TeamLeaders.Count > 0)
                {
                    TLList.SelectedIndex = 0;
                }

                Command.Parameters.Clear();

                // Only region rows (TYPE 'R') that belong to this salesperson are taken.
                Sql = "SELECT R.ID, R.NAME FROM ONEX.S_SALESMANTREE(@SALESMAN) AS RS INNER JOIN ONEX.S_REGION AS R ON RS.REGION = R.ID " +
                      "WHERE RS.TYPE = 'R' AND RS.SALESMAN = @SALESMAN ORDER BY R.NAME;";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@SALESMAN", Salesman);
                DataTable RegionTable = await AsyncSQL.GetTable(Adapter);

                foreach (DataRow Row in RegionTable.Rows)
                {
                    Regions.Add(new GeneralClass() { ID = (int)Row["ID"], Name = (string)Row["NAME"] });
                }

                RegionList.ItemsSource = Regions;

                if (Regions.Count > 0)
                {
                    RegionList.SelectedIndex = 0;
                }

                Command.Parameters.Clear();

                // Salesperson rows (TYPE 'S') from the same tree. Each keeps its REGION so
                // RegionChanged can group them.
                Sql = "SELECT REGION, SALESMAN, NAME FROM ONEX.S_SALESMANTREE(@SALESMAN) WHERE TYPE = 'S' ORDER BY NAME;";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@SALESMAN", Salesman);
                DataTable SalesmanTable = await AsyncSQL.GetTable(Adapter);

                foreach (DataRow Row in SalesmanTable.Rows)
                {
                    Salesmen.Add(new GeneralClass() { Parent = (int)Row["REGION"], ID = (int)Row["SALESMAN"], Name = (string)Row["NAME"] });
                }

                // Salespersons starts empty and is filled by the direct RegionChanged call below,
                // because Region_Changed ignores events until Started is set.
                SalespersonList.ItemsSource = Salespersons;

                RegionChanged();

                Status = true;
            }
            catch (Exception Ex)
            {
                Status = false; ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs after both success and failure. Started is set only here so the handlers
                // stay quiet during loading. SetFilter still applies the date and direction
                // condition when some lists stayed empty.
                ConnectionString.CloseConnection(Connection);

                StopWait();

                Started = true;

                SetFilter();
            }

            return Status;
        }

        /// <summary>
        /// Rebuilds Salespersons from Salesmen, keeping the rows whose Parent equals the selected
        /// region's ID, then selects the first one. With no region selected, the previous list is
        /// left as it is.
        /// </summary>
        private void RegionChanged()
        {
            if (Regions.Count > 0 && RegionList.SelectedIndex >= 0)
            {
                Salespersons.Clear();

                foreach (GeneralClass Salesman in Salesmen)
                {
                    if (Salesman.Parent == Regions[RegionList.SelectedIndex].ID)
                    {
                        // New objects are created without Parent, which the recipient list does
                        // not use.
                        Salespersons.Add(new() { ID = Salesman.ID, Name = Salesman.Name });
                    }
                }
            }

            if (Salespersons.Count > 0)
            {
                SalespersonList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Acts only after loading. Before then, the SelectedIndex assignments in ReadDataAsync
        /// would trigger it early.
        /// </summary>
        private void Region_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                RegionChanged();
            }
        }

        /// <summary>
        /// Every filter control change rebuilds the full condition through SetFilter.
        /// </summary>
        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        private void Cat_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        private void Read_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        private void SR_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        /// <summary>
        /// Defines the category grid over ONEX.S_CATEGORY, sorted by name.
        /// </summary>
        public void StartCategoryGrid()
        {
            // Name
            DGridColumn Column = new(DGridColumnType.TextBox, MCatGrid) { DataType = DGridDataType.String, Header = "Name", Footer = "", FieldName = "NAME", IsSortColumn = true, FillGrid = true };
            MCatGrid.Columns.Add(Column);

            // Priority
            Column = new(DGridColumnType.TextBox, MCatGrid) { DataType = DGridDataType.String, Header = "Priority", Footer = "", FieldName = "PTY", Function = "IIF(PRIORITY = 'A', 'Immediate', IIF(PRIORITY = 'B', 'High', IIF(PRIORITY = 'C', 'Normal', 'Low'))) AS PTY" };
            // The server shows priority letters as words: A as Immediate, B as High, C as Normal
            // and any other letter as Low. EditCategory_Click and Save_Category map the same
            // letters to Priority indexes 0 to 3, so the combo box order has to stay in step with
            // this.
            MCatGrid.Columns.Add(Column);

            // Id
            Column = new(DGridColumnType.TextBox, MCatGrid) { DataType = DGridDataType.Integer, Header = "ID", Footer = "", FieldName = "ID", IsPrimaryKey = true, Hidden = true, HorizontalContentAlignment = HorizontalAlignment.Right };
            MCatGrid.Columns.Add(Column);

            MCatGrid.BrowseData = new SQLBrowse(MCatGrid, ConnectionString.Database, "ONEX.S_CATEGORY", null, null);
            MCatGrid.Start();
        }

        /// <summary>
        /// Opens the category overlay over a disabled MainPanel, and resets the category grid
        /// before focusing it.
        /// </summary>
        private void Category_Click(object sender, RoutedEventArgs e)
        {
            MainPanel.IsEnabled = false;

            CategoryBorder.Visibility = Visibility.Visible;

            MCatGrid.Reset();
            
            CategoryPushFocus();
        }

        private void Category_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Collapses all four overlays, whichever is open, and re-enables MainPanel. The close and
        /// cancel handlers of the category, message and thread overlays, and a successful send, all
        /// end here.
        /// </summary>
        private void ReturnToMain()
        {
            CategoryBorder.Visibility = Visibility.Collapsed;
            NECategoryBorder.Visibility = Visibility.Collapsed;
            SRMessageBorder.Visibility = Visibility.Collapsed;
            ThreadBorder.Visibility = Visibility.Collapsed;

            MainPanel.IsEnabled = true;

            PushFocus();
        }

        private void Cat_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Index 0 is the one Save_Category sends as priority A.
        /// </summary>
        private void ResetCategory()
        {
            CategoryName.Text = "";
            Priority.SelectedIndex = 0;
        }

        /// <summary>
        /// Prepares the edit panel for a new record. CId is zeroed so Save_Category inserts and
        /// reads the new id back. The category list behind the panel is disabled until
        /// NECategoryDismiss re-enables it.
        /// </summary>
        private void NewCategory_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    CId = 0;

                    ResetCategory();
                  
                    CategoryBorder.IsEnabled = false;

                    CTitle.Text = "New Category";
                    NECategoryBorder.Visibility = Visibility.Visible;
                   
                    CategoryName.Focus();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            CategoryPushFocus();
        }

        /// <summary>
        /// Loads the selected category by ID into the edit panel and keeps its id in CId, so
        /// Save_Category updates that record. If the ID field cannot be read or the row is not
        /// found, an error is shown and the panel stays closed.
        /// </summary>
        private void EditCategory_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && MCatGrid.HasRows())
            {
                SqlConnection? Connection = null;

                try
                {
                    FieldValue FV = MCatGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        CId = (int)FV.Value;

                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new("SELECT * FROM ONEX.S_CATEGORY WHERE ID = " + CId.ToString() + ";", Connection);
                        DataSet Data = new();
                        SqlDataAdapter I = new(Command);
                        I.Fill(Data, "T");

                        DataTable Table = Data.Tables["T"];

                        // Exactly one row is expected. Any other count is reported as the category
                        // being unavailable.
                        if (Table.Rows.Count == 1)
                        {
                            ResetCategory();

                            CategoryName.Text = (string)Table.Rows[0]["NAME"];

                            // Maps the stored letter back to a combo index. Any letter other than
                            // A, B or C selects the last entry, matching the "Low" shown in the
                            // grid.
                            switch ((string)Table.Rows[0]["PRIORITY"])
                            {
                                case "A":
                                    Priority.SelectedIndex = 0;
                                    break;
                                case "B":
                                    Priority.SelectedIndex = 1;
                                    break;
                                case "C":
                                    Priority.SelectedIndex = 2;
                                    break;
                                default:
                                    Priority.SelectedIndex = 3;
                                    break;
                            }

                            CategoryBorder.IsEnabled = false;

                            CTitle.Text = "Edit Category";
                            NECategoryBorder.Visibility = Visibility.Visible;
                           
                            CategoryName.Focus();
                        }
                        else
                        {
                            throw new DorlenoException("Selected Message Category\nis not available now !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }

            CategoryPushFocus();
        }

        private void NECategoryDismiss()
        {
            NECategoryBorder.Visibility = Visibility.Collapsed;
            CategoryBorder.IsEnabled = true;

            CategoryPushFocus();
        }

        private void NECategory_Cancel(object sender, RoutedEventArgs e)
        {
            NECategoryDismiss();
        }

        private void Save_Category(object sender, RoutedEventArgs e)
        {
            bool Status = false;
            int NId = 0;

            if (AlertBox.MessageBoxEx("Save Message Category.\nAre you sure you want to continue saving ?", "Save City", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, false) == MessageBoxResult.Yes)
            {
                SqlConnection? Connection = null;

                try
                {
                    NECategoryWait.StartWait();
                    NECategoryBorder.IsEnabled = false;

                    // The name passes through Utility.GetValidatedSQLText and is trimmed, so a
                    // name of only spaces is refused before any connection opens.
                    string Name = Utility.GetValidatedSQLText(CategoryName.Text).Trim();

                    if (string.IsNullOrEmpty(Name))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    Connection = ConnectionString.GetConnection();

                    string Sql = "EXEC ONEX.NES_CATEGORY @OPERATOR, @SESSION, @ID, @NAME, @PRIORITY, @NID OUTPUT; ";
                    SqlCommand Command = new(Sql, Connection) { CommandTimeout = 0 };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", CId);
                    Command.Parameters.AddWithValue("@NAME", Name);
                    // Indexes 0 to 2 send A to C. Any other index, including -1 when nothing is
                    // selected, sends D.
                    Command.Parameters.AddWithValue("@PRIORITY", Priority.SelectedIndex == 0 ? "A" : Priority.SelectedIndex == 1 ? "B" : Priority.SelectedIndex == 2 ? "C" : "D");
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();

                    // The output @NID is read only for a new category. An update leaves NId at 0.
                    if (CId == 0)
                    {
                        NId = (int)Command.Parameters["@NID"].Value;
                    }

                    Status = true;
                }
                catch (Exception Ex)
                {
                    Status = false;
                    ExceptionMessage.ShowError(Ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);

                    NECategoryWait.StopWait();
                    NECategoryBorder.IsEnabled = true;
                }

                // Grid and panel changes happen after the finally block, so the wait state is
                // already cleared when the grid repositions.
                if (Status)
                {
                    if (CId == 0)
                    {
                        MCatGrid.RepositionNew(NId.ToString());
                    }
                    else
                    {
                        MCatGrid.RepositionRefresh();
                    }

                    NECategoryDismiss();
                }
            }
        }

        /// <summary>
        /// Clears the amount and text of the compose panel. The recipient and category choices keep
        /// their earlier selections.
        /// </summary>
        private void ResetMessage()
        {
            Amount.OriginalAmount = 0;
            MText.Text = "";
        }

        /// <summary>
        /// Opens the compose panel for a new message. IsReply is cleared so SendMessageAsync takes
        /// the recipients from the choices. ResetMessageData keeps values from an earlier reply,
        /// such as its thread, from being sent along.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            IsReply = false;

            ResetMessageData();

            MainPanel.IsEnabled = false;

            ResetMessage();

            SRMessageBorder.Visibility = Visibility.Visible;

            NewPanel.Visibility = Visibility.Visible;
            ReplyPanel.Visibility = Visibility.Hidden;
        }

        private void ResetMessageData()
        {
            RId = 0;
            RSalesman = 0;
            RRegion = 0;
            RCategory = 0;
            RThread = 0;
        }

        /// <summary>
        /// Works only in the received view with a row selected. It reads the message by ID together
        /// with its sender's name. It keeps the sender as recipient and the thread id, so the reply
        /// joins the same conversation. Messages sent by the salesperson are refused.
        /// </summary>
        private async void Reply_Click(object sender, RoutedEventArgs e)
        {
            if (RReceived.IsChecked.Value && this.IsValid() && MailBoxGrid.HasRows())
            {
                bool Status = false;

                IsReply = true;

                ResetMessageData();

                SqlConnection? Connection = null;
                try
                {
                    StartWait();

                    MainPanel.IsEnabled = false;

                    FieldValue FV = MailBoxGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        RId = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    string Sql = "SELECT M.*, S.NAME AS SNAME FROM ONEX.S_MAILBOX AS M INNER JOIN ONEX.S_SALESMAN AS S ON M.SENDER = S.ID WHERE M.ID = " + RId.ToString();
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new(Sql, Connection) { CommandTimeout = 0 };
                    SqlDataAdapter Adapter = new(Command);
                    DataTable Table = await AsyncSQL.GetTable(Adapter);

                    if (Table.Rows.Count == 1)
                    {
                        Reply.Text = (string)Table.Rows[0]["SNAME"];
                        RSalesman = (int)Table.Rows[0]["SENDER"];
                        // Carrying the thread id makes SendMessageAsync pass it as @THREAD,
                        // instead of the zero a new message gets.
                        RThread = (int)Table.Rows[0]["THREAD"];
                    }
                    else
                    {
                        throw new DorlenoException("Could not read\nthe selected message !");
                    }

                    // Replying to one's own message is refused. Status stays false, so the reply
                    // panel does not open.
                    if (RSalesman == Salesman)
                    {
                        throw new DorlenoException("Can not reply to self !");
                    }

                    Status = true;
                }
                catch (Exception Ex)
                {
                    Status = false; ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);

                    StopWait();

                    // MainPanel is re-enabled in every case, and disabled again below only when
                    // the reply panel opens.
                    MainPanel.IsEnabled = true;
                }

                if (Status)
                {
                    MainPanel.IsEnabled = false;

                    ResetMessage();

                    SRMessageBorder.Visibility = Visibility.Visible;

                    NewPanel.Visibility = Visibility.Hidden;
                    ReplyPanel.Visibility = Visibility.Visible;
                }
            }

            PushFocus();
        }

        private void MCancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Resolves the recipient, category and text, then runs ONEX.SR_MESSAGE with the
        /// salesperson as sender. Validation failures are thrown and shown like database errors,
        /// leaving the compose panel open. Success shows a confirmation and returns to the main
        /// view.
        /// </summary>
        private async Task<bool> SendMessageAsync()
        {
            bool Status = false;
            SqlConnection? Connection = null;

            try
            {
                MWait.StartWait();
                SRMessageBorder.IsEnabled = false;

                // For a new message, each ticked choice that has a selection writes the recipient
                // in turn, so with several ticked the later one wins for RSalesman (Salesperson
                // over Teamleader over Self). Region sets RRegion alongside it. A reply skips this
                // block and keeps the sender set by Reply_Click.
                if (!IsReply)
                {
                    if (Self.IsChecked.Value)
                    {
                        RSalesman = Salesman;
                    }

                    if (Teamleader.IsChecked.Value)
                    {
                        if (TeamLeaders.Count > 0 && TLList.SelectedIndex >= 0)
                        {
                            RSalesman = TeamLeaders[TLList.SelectedIndex].ID;
                        }
                    }

                    if (Region.IsChecked.Value)
                    {
                        if (Regions.Count > 0 && RegionList.SelectedIndex >= 0)
                        {
                            RRegion = Regions[RegionList.SelectedIndex].ID;
                        }
                    }

                    if (Salesperson.IsChecked.Value)
                    {
                        if (Salespersons.Count > 0 && SalespersonList.SelectedIndex >= 0)
                        {
                            RSalesman = Salespersons[SalespersonList.SelectedIndex].ID;
                        }
                    }
                }

                // At least one recipient salesperson or one region is required. Both at zero means
                // nothing was chosen.
                if (RSalesman == 0 && RRegion == 0)
                {
                    throw new DorlenoException("Please select\nthe message receipient(s) !");
                }

                // The category comes from the compose list, so it stays zero only when no category
                // is selected.
                if (MCategories.Count > 0 && MCategoryList.SelectedIndex >= 0)
                {
                    RCategory = MCategories[MCategoryList.SelectedIndex].ID;
                }

                if (RCategory == 0)
                {
                    throw new DorlenoException("Please select\na message category !");
                }

                // The text passes through GetValidatedSQLText and is trimmed, so text of only
                // spaces is refused.
                string Msg = Utility.GetValidatedSQLText(MText.Text).Trim();

                if (string.IsNullOrEmpty(Msg))
                {
                    throw new DorlenoException("No message text!");
                }
                    
                string Sql = "EXEC ONEX.SR_MESSAGE @OPERATOR, @SESSION, @SOURCE, @SENDER, @RECEIPIENT, @REGION, @THREAD, @CATEGORY, @TEXT, @AMOUNT; ";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new(Sql, Connection) { CommandTimeout = 0 };
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@SOURCE", "D");
                Command.Parameters.AddWithValue("@SENDER", Salesman);
                Command.Parameters.AddWithValue("@RECEIPIENT", RSalesman);
                Command.Parameters.AddWithValue("@REGION", RRegion);
                Command.Parameters.AddWithValue("@THREAD", RThread);
                Command.Parameters.AddWithValue("@CATEGORY", RCategory);
                Command.Parameters.AddWithValue("@TEXT", Msg);
                Command.Parameters.AddWithValue("@AMOUNT", Amount.Amount);
                await Command.ExecuteNonQueryAsync();

                Status = true;
            }
            catch (Exception Ex)
            {
                Status = false; ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                MWait.StopWait();
                SRMessageBorder.IsEnabled = true;
            }

            // Runs after the finally block, so the overlay is re-enabled before the confirmation
            // appears.
            if (Status)
            {
                AlertBox.MessageBoxEx("Message(s)\nsent successfully !", "Send", MessageBoxButton.OK, MessageBoxImage.Information, false);

                ReturnToMain();
            }

            return Status;
        }

        /// <summary>
        /// Asks for confirmation before sending, naming a reply or a message according to IsReply.
        /// </summary>
        private async void MSend_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Send " + (IsReply ? "reply" : "message") + ".\nAre you sure you want to continue ?", 
                                "Message", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, false) == MessageBoxResult.Yes)
            {
                await SendMessageAsync();
            }
        }

        /// <summary>
        /// Returns the ID of the current mailbox row, or 0 when the window is not valid or the grid
        /// is empty. A row whose ID cannot be read throws instead, and the callers catch and show
        /// that error.
        /// </summary>
        private int GetMessageId()
        {
            int Id = 0;

            if (this.IsValid() && MailBoxGrid.HasRows())
            {
                FieldValue FV = MailBoxGrid.GetCurrentFieldValue("ID");
                if (FV.Present)
                {
                    Id = (int)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
            }

            return Id;
        }

        /// <summary>
        /// After confirmation, passes the current received message to DisMissDelete with type "R".
        /// It does nothing in the sent view or when the row's DISMISS flag is already "Y". The grid
        /// is refreshed only when the procedure succeeded.
        /// </summary>
        private async void Dismiss_Click(object sender, RoutedEventArgs e)
        {
            if (RReceived.IsChecked.Value)
            {
                try
                {
                    bool ReadStatus = false;

                    FieldValue FV = MailBoxGrid.GetCurrentFieldValue("DISMISS");
                    if (FV.Present)
                    {
                        ReadStatus = (string)FV.Value == "Y" ? true : false;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (!ReadStatus)
                    {
                        int Id = GetMessageId();

                        if (Id > 0 && AlertBox.MessageBoxEx("Dismiss\nthe selected message ?", "Dismiss", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, false) == MessageBoxResult.Yes)
                        {
                            if (await DisMissDelete("R", Id))
                            {
                                MailBoxGrid.RepositionRefresh();
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// After confirmation, passes the current received message to DisMissDelete with type "D",
        /// then calls RepositionDelete on the grid only if the procedure succeeded. The sent view
        /// is ignored.
        /// </summary>
        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (RReceived.IsChecked.Value)
            {
                try
                {
                    int Id = GetMessageId();

                    if (Id > 0 && AlertBox.MessageBoxEx("Delete\nthe selected message ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, false) == MessageBoxResult.Yes)
                    {
                        if (await DisMissDelete("D", Id))
                        {
                            MailBoxGrid.RepositionDelete();
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Runs ONEX.S_DELDIS for one message with the given type letter, inside the window's wait
        /// state. Errors are shown here and turned into a false return, so callers only check the
        /// result before updating the grid.
        /// </summary>
        private async Task<bool> DisMissDelete(string Type, int Id)
        {
            bool Status = false;

            SqlConnection? Connection = null;

            try
            {
                StartWait();

                string Sql = "EXEC ONEX.S_DELDIS @OPERATOR, @SESSION, @SOURCE, @TYPE, @ID; ";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new(Sql, Connection) { CommandTimeout = 0 };
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@SOURCE", "D");
                Command.Parameters.AddWithValue("@TYPE", Type);
                Command.Parameters.AddWithValue("@ID", Id);
                await Command.ExecuteNonQueryAsync();

                Status = true;
            }
            catch (Exception Ex)
            {
                Status = false; ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }

            return Status;
        }

        /// <summary>
        /// Loads every message that shares the current row's THREAD into Conversation, ordered by
        /// DATESORT, and opens the thread overlay over a disabled MainPanel. Nothing happens
        /// without a selected row. On failure the overlay stays closed and Conversation stays
        /// empty, because it was cleared first.
        /// </summary>
        private async Task<bool> ReadThreadAsync()
        {
            bool Status = false;

            if (this.IsValid() && MailBoxGrid.HasRows())
            {
                SqlConnection? Connection = null;

                try
                {
                    StartWait();

                    Conversation.Clear();

                    FieldValue FV = MailBoxGrid.GetCurrentFieldValue("THREAD");
                    if (FV.Present)
                    {
                        int TId = (int)FV.Value;

                        // The sender column MS reads "You" for the salesperson's own messages and
                        // the sender's name otherwise.
                        string Sql = "SELECT *, IIF(SENDER = " + Salesman.ToString() + ", 'You', ONEX.S_GETSALESMAN(SENDER)) AS MS FROM ONEX.S_MAILBOX WHERE THREAD = " + TId.ToString() + " ORDER BY DATESORT;";

                        Connection = await ConnectionString.GetConnectionAsync();
                        SqlCommand Command = new(Sql, Connection);
                        SqlDataAdapter Adapter = new(Command);
                        DataTable Table = await AsyncSQL.GetTable(Adapter);

                        foreach (DataRow Row in Table.Rows)
                        {
                            // The subtitle joins the date and number, and adds the amount only
                            // when it is above zero. An amount of 0 leaves just the date and
                            // number.
                            Conversation.Add(new GeneralClass() { Name = (string)Row["MS"], Description = (string)Row["TEXT"], 
                                                                  SubTitle = "Date : " + ((DateTime)Row["DATE"]).ToString(Settings.Global.DateTimeFormatString) + 
                                                                             " Number : " + (string)Row["NUMBER"] +
                                                                             ((decimal)Row["AMOUNT"] > 0 ? " Amount : " + ((decimal)Row["AMOUNT"]).ToString(Settings.Global.NumberFormat) : "") });
                        }

                        Status = true;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    Status = false; ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);

                    StopWait();
                }

                if (Status)
                {
                    // The first message of the thread is selected.
                    if (Conversation.Count > 0)
                    {
                        MList.SelectedIndex = 0;
                    }

                    MainPanel.IsEnabled = false;

                    ThreadBorder.Visibility = Visibility.Visible;
                }
            }

            PushFocus();

            return Status;
        }

        private async void Thread_Click(object sender, RoutedEventArgs e)
        {
            await ReadThreadAsync();
        }

        private void Thread_Close(object sender, MouseButtonEventArgs e)
        {
            ReturnToMain();
        }
    }
}
