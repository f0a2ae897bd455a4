/*
 * Lets the user pick accounts in a browse grid, choose a ledger print form and date range, and
 * then print, preview or save ledgers as PDF. The opener sets Params before the window loads;
 * Window_Loaded builds the index table, the grid and the form list, then preselects either one
 * account or a whole group through SelectAsync. Accounts is the shared list of selected account
 * IDs: the grid checkbox reads it, ProcessKey toggles entries in it, and GetDataAsync sends it to
 * the server. PrintAsync reads the ledger lines first, then fetches the chosen form and hands the
 * data to the graphical or text printing path. SetPageFields is passed as a callback during
 * pagination and rebuilds the account-to-page Index that Show_Index displays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Dorleno.Printing
{
    ///<summary>
    ///Interaction logic for PrintLedger.xaml
    ///</summary>
    public partial class PrintLedger : Window
    {
        /// <summary>
        /// Data holds the ledger lines read from #LEDGER by GetDataAsync; Index holds one NAME/PAGE
        /// row for each account start found while paginating.
        /// </summary>
        public DataTable Data,
                         Index;
        /// <summary>
        /// Must be assigned by the opener before the window loads, because Window_Loaded reads its
        /// dates and account without a null check.
        /// </summary>
        public LedgerParams Params;
        /// <summary>
        /// IDs of the accounts that will be printed; the grid's print checkbox and the stored
        /// procedure's table parameter both come from this list.
        /// </summary>
        public List<int> Accounts;

        /// <summary>
        /// Only the print forms whose Report code is "L"; this is the Forms combo's item source.
        /// </summary>
        public List<PrintForm> PrintForms;
        /// <summary>
        /// Kept for the life of the window so that the page range and printer chosen in Print_Click
        /// are still available later to GetPages, the printing classes and RawPrinter.
        /// </summary>
        public PrintDialog printDialog;
        /// <summary>
        /// Gates Selection_Changed so that filter changes start a new selection only after loading
        /// has finished and while no selection or print is running; EnableControls keeps it equal
        /// to the panels' enabled state.
        /// </summary>
        public bool Started;

        public PrintLedger()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// Each setup step runs inside one try block, so if CreateIndex or StartGrid throws, the
        /// later steps are skipped and only an error message is shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            From.OriginalDate = Params.Start;
            To.OriginalDate = Params.End;

            Accounts = new List<int>();
            PrintForms = new List<PrintForm>();
            printDialog = new PrintDialog();
            printDialog.UserPageRangeEnabled = true;

            try
            {
                CreateIndex();
                StartGrid();
                AddForms();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }

            // When an account is passed in, only that account is selected and the grid moves to
            // its row. Started is set directly because SelectAsync, which would otherwise set it
            // through EnableControls, is not called in this case.
            if (Params.Account > 0)
            {
                Accounts.Add(Params.Account);
                PrintLedgerGrid.RepositionNew(Params.Account.ToString());
                Started = true;
                PushFocus();
            }
            else
                _ = SelectAsync();
        }
        /// <summary>
        /// The NAME and PAGE column names must match the names AddIndex writes to.
        /// </summary>
        public void CreateIndex()
        {
            Index = new DataTable();
            DataColumn C = new DataColumn("NAME", typeof(string));
            Index.Columns.Add(C);
            C = new DataColumn("PAGE", typeof(int));
            Index.Columns.Add(C);
        }
        /// <summary>
        /// When no ledger form exists, nothing is selected and PrintButton is left in the state the
        /// XAML gives it.
        /// </summary>
        public void AddForms()
        {
            foreach (PrintForm Form in GeneralLists.PrintForms)
            {
                if(Form.Report == "L")
                    PrintForms.Add(Form);
            }

            Forms.ItemsSource = PrintForms;

            if (PrintForms.Count > 0)
            {
                Forms.SelectedIndex = 0;
                PrintButton.IsEnabled = true;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void PushFocus()
        {
            PrintLedgerGrid.Focus();
        }
        /// <summary>
        /// Builds the browse grid over ONEX.ACCOUNT. Columns must be added before BrowseData is set
        /// and Start is called. Settings.AccountSort "N" sorts by name and "C" sorts by code.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, PrintLedgerGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            if (Settings.AccountSort == "N")
                Col.IsSortColumn = true;
            Col.FillGrid = true;
            PrintLedgerGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, PrintLedgerGrid);
            Col.Header = "P";
            Col.ToolTip = "Print";
            Col.Footer = "";
            Col.FieldName = "AID";
            // SQL Server's STR right-justifies the number in a padded field, so AID arrives with
            // leading spaces; Selected trims it before parsing.
            Col.Function = "STR(ID) AS AID";
            Col.GetBool =  i => Selected(i) ? true : false;
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            PrintLedgerGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, PrintLedgerGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.Footer = "";
            Col.FieldName = "CODE";
            if (Settings.AccountSort == "C") 
                Col.IsSortColumn = true;
            PrintLedgerGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, PrintLedgerGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Account Group";
            Col.Footer = "";
            Col.FieldName = "GNAME";
            // The account group name is computed on the server, and the grouping setting decides
            // which of the two group columns it uses.
            Col.Function = "ONEX.GETACCOUNTGROUP ('" + Settings.AccountGrouping + "', ACCOUNTGROUP, ACCOUNTSGROUP)";
            PrintLedgerGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, PrintLedgerGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // ID is the hidden key that RepositionNew and GetCurrentFieldValue("ID") look rows up
            // by.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PrintLedgerGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, PrintLedgerGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Type";
            Col.Footer = "";
            Col.FieldName = "TYPE";
            Col.Hidden = true;
            PrintLedgerGrid.Columns.Add(Col);

            Dictionary<string, string> WhereFields = new Dictionary<string, string>();
            // Hides accounts of type A and I, matching the TYPE filter that SelectAsync uses when
            // it builds Accounts.
            WhereFields.Add("AI", "TYPE != 'A' AND TYPE != 'I'");
            PrintLedgerGrid.BrowseData = new SQLBrowse(PrintLedgerGrid, ConnectionString.Database, "ONEX.ACCOUNT", null, WhereFields);
            PrintLedgerGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            PrintLedgerGrid.Start();
        }
        /// <summary>
        /// Enter or Space on a row toggles that account's ID in Accounts and returns true to mark
        /// the key as handled; any other key returns false. RefreshGrid runs for every key, so the
        /// checkbox column re-reads Selected.
        /// </summary>
        public bool ProcessKey(DGrid grid, Key key)
        {
            bool R = false;
            DGridColumn C = grid.ActiveColumns[grid.CurrentColumn];

            if (PrintLedgerGrid.HasRows())
            {
                if (key == Key.Enter || key == Key.Space)
                {
                    R = true;

                    try
                    {
                        int ID = 0;
                        FieldValue IDValue = PrintLedgerGrid.GetCurrentFieldValue("ID");

                        // A row without an ID value cannot be toggled, so it is reported as a read
                        // error instead.
                        if (IDValue.Present)
                        {
                            ID = (int)IDValue.Value;

                            if (!Accounts.Contains(ID))
                                Accounts.Add(ID);
                            else
                                Accounts.Remove(ID);
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }

            PrintLedgerGrid.RefreshGrid();
            return R;
        }
        public async Task<bool> SelectAsync()
        {
            bool R = false;
            // Disabling the controls also clears Started, so filter events raised while the query
            // runs do not start a second selection.
            EnableControls(false);
            Message.Text = "Selecting Accounts. Please wait . . .";
            Accounts.Clear();

            string W = "TYPE NOT IN ('I', 'A'); ";
            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                string SQL = "SELECT ID FROM ONEX.ACCOUNT WHERE " + W;

                if (All.IsChecked == false)
                {
                    if (Groups.ID > 0)
                    {
                        // A grouping setting of "B" matches on ACCOUNTGROUP; any other value
                        // matches on ACCOUNTSGROUP. In the subgroup form, the child group IDs come
                        // from the server's ACCOUNTGROUPCHILDREN or ACCOUNTSGROUPCHILDREN
                        // function.
                        if (Subgroup.IsChecked == false)
                            SQL = "SELECT ID FROM ONEX.ACCOUNT WHERE " + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " = " + Groups.ID.ToString();
                        else
                            SQL = "SELECT ID FROM ONEX.ACCOUNT WHERE " + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " = " + Groups.ID.ToString() + " AND TYPE NOT IN ('I', 'A') UNION SELECT ID FROM ONEX.ACCOUNT WHERE " + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " IN (SELECT ID FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUPCHILDREN(" : "ACCOUNTSGROUPCHILDREN(") + Groups.ID.ToString() + "))";

                        // The TYPE filter is appended after the group query. With subgroups, it
                        // lands after the UNION, so the first SELECT carries the same filter itself.
                        SQL += " AND " + W;
                    }
                    else
                        SQL = "";
                }

                // An empty SQL means All is unchecked and no group is chosen, so no query runs and
                // the result stays true with no accounts.
                if (!String.IsNullOrEmpty(SQL))
                {
                    Connection = await ConnectionString.GetConnectionAsync();
                    Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(SQL, Connection);
                    Command.CommandTimeout = 0;
                    Microsoft.Data.SqlClient.SqlDataAdapter Adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                    DataTable T = await AsyncSQL.GetTable(Adapter);

                    foreach (DataRow Row in T.Rows)
                        Accounts.Add((int)Row["ID"]);
                }

                R = true;
            }
            catch (Exception Ex)
            {
                R = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs even if the query fails, so the controls come back and Started returns to
                // true.
                ConnectionString.CloseConnection(Connection);
                EnableControls(true);
                Message.Text = "";
            }

            // Reset redraws the grid so the checkbox column reflects the new Accounts list.
            PrintLedgerGrid.Reset();
            PushFocus();
            return R;
        }
        /// <summary>
        /// Ties Started to the panels' enabled state and switches the wait indicator and message on
        /// while the controls are disabled.
        /// </summary>
        public void EnableControls(bool Enabled = false)
        {
            Started = Enabled;
            MiddlePanel.IsEnabled = Enabled;
            BottomPanel.IsEnabled = Enabled;

            if (!Enabled)
            {
                Wait.StartWait();
                Message.Visibility = Visibility.Visible;
            }
            else
            {
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// The ID arrives as the space-padded AID text, so it is trimmed before int.Parse. Text
        /// that is not a number would make int.Parse throw.
        /// </summary>
        public bool Selected(string ID)
        {
            return Accounts.Contains(int.Parse(ID.Trim()));
        }
        /// <summary>
        /// Shared handler for the filter controls. Any change replaces the current selection,
        /// including accounts toggled by hand.
        /// </summary>
        private void Selection_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
                _ = SelectAsync();
        }
        /// <summary>
        /// Only a form Type of "G" counts as graphical. This needs a selected form; with no
        /// selection the cast yields null and reading Type throws.
        /// </summary>
        public bool IsGraphical()
        {
            return ((PrintForm)Forms.SelectedItem).Type == "G" ? true : false;
        }
        /// <summary>
        /// PDF output is offered only for graphical forms. When a text form is chosen while PDF is
        /// checked, the output switches to Print before PDF is disabled.
        /// </summary>
        private void Output_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (PrintForms.Count > 0 && Forms.SelectedIndex >= 0)
            {
                if (IsGraphical())
                    PDF.IsEnabled = true;
                else
                {
                    if (PDF.IsChecked == true)
                        Print.IsChecked = true;

                    PDF.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Fills PrintDataSet.LedgerData with the ledger lines for the selected accounts and
        /// period. The From and To print fields are written before validation runs. Validation
        /// rejects an empty selection, a From date after To, and a Count below 20.
        /// </summary>
        public async Task<bool> GetDataAsync()
        {
            bool R = false;
            Message.Text = "Reading Data. Please wait . . .";
            PrintDataSet.ClearLedgerData();
            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                PrintDataSet.ReadCommonFields(PrintDataSet.LedgerData);
                PrintDataSet.LedgerData.GetPrintField("From").DateValue = From.Date.Value.GetJustDate();
                PrintDataSet.LedgerData.GetPrintField("To").DateValue = To.Date.Value.GetJustDate();

                if (Accounts.Count == 0)
                    throw new DorlenoException("None selected !");

                DateTime FromDate = From.Date.Value.GetJustDate();
                DateTime ToDate = To.Date.Value.GetJustDate();

                if (FromDate > ToDate)
                    throw new DorlenoException("Invalid period !");

                if (Count.Amount < 20)
                    throw new DorlenoException("Maximum Length can not be less than 20 !");

                // The IDs go to the server as a one-column table matching the table type
                // ONEX.IDTYPE.
                DataTable T = new DataTable();
                T.Columns.Add(new DataColumn("ID", typeof(int)));

                foreach (int ID in Accounts)
                {
                    DataRow Row = T.NewRow();
                    Row["ID"] = ID;
                    T.Rows.Add(Row);
                }

                Connection = await ConnectionString.GetConnectionAsync();
                // #LEDGER is a local temporary table, visible only to this connection. The build,
                // the stored procedure and the final SELECT therefore share one command and one
                // connection, and must run in this order.
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(ReportsSQL.BuildLedgerTable(), Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "EXEC ONEX.BUILDLEDGERS @OPERATOR, @SESSION, @FROM, @TO, @GROUPING, @ACCOUNTIDS; ";

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@FROM", FromDate);
                Command.Parameters.AddWithValue("@TO", ToDate);
                Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                Command.Parameters.Add("@ACCOUNTIDS", SqlDbType.Structured);
                Command.Parameters["@ACCOUNTIDS"].TypeName = "ONEX.IDTYPE";
                Command.Parameters["@ACCOUNTIDS"].Value = T;

                await Command.ExecuteNonQueryAsync();
                // The parameters are cleared so that the plain SELECT that follows runs without
                // them.
                Command.Parameters.Clear();

                Command.CommandText = "SELECT * FROM #LEDGER;";
                Microsoft.Data.SqlClient.SqlDataAdapter Adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                Data = await AsyncSQL.GetTable(Adapter);
                PrintDataSet.LedgerData.Lines = Data;

                R = true;
            }
            catch (Exception Ex)
            {
                R = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return R;
        }
        /// <summary>
        /// Reads the selected form's FORMTEXT and parses it into graphical controls. This returns
        /// false when the text is null or empty, which also covers a missing row, or when parsing
        /// reports failure. GetGraphicalForm below does the same synchronously.
        /// </summary>
        public async Task<bool> GetGraphicalFormAsync()
        {
            bool Done = false;
            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                string SQL = "SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = " + ((PrintForm)Forms.SelectedItem).ID.ToString() + ";";
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(SQL, Connection);
                string Text = (string)(await Command.ExecuteScalarAsync());

                if (!String.IsNullOrEmpty(Text))
                {
                    var x = GraphicalField.StringToTables(Text);
                    Done = x.Item1;

                    if (Done)
                        PrintDataSet.LedgerData.Controls = x.Item2;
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
            }

            return Done;
        }
        /// <summary>
        /// Synchronous twin of GetGraphicalFormAsync, used by the preview and PDF branch of
        /// PrintAsync.
        /// </summary>
        public bool GetGraphicalForm()
        {
            bool Done = false;
            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                string SQL = "SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = " + ((PrintForm)Forms.SelectedItem).ID.ToString() + ";";
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(SQL, Connection);
                string Text = (string)(Command.ExecuteScalar());

                if (!String.IsNullOrEmpty(Text))
                {
                    var x = GraphicalField.StringToTables(Text);
                    Done = x.Item1;

                    if (Done)
                        PrintDataSet.LedgerData.Controls = x.Item2;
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
            }

            return Done;
        }
        /// <summary>
        /// Same lookup as the graphical version, but the text parser also returns a document and
        /// its text fields, and both are stored only when parsing succeeds.
        /// </summary>
        public async Task<bool> GetTextFormAsync()
        {
            bool Done = false;
            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                string SQL = "SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = " + ((PrintForm)Forms.SelectedItem).ID.ToString() + ";";
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(SQL, Connection);
                string Text = (string)(await Command.ExecuteScalarAsync());

                if (!String.IsNullOrEmpty(Text))
                {
                    var x = TextField.StringToTables(Text);
                    Done = x.Item1;

                    if (Done)
                    {
                        PrintDataSet.LedgerData.Document = x.Item2;
                        PrintDataSet.LedgerData.TextFields = x.Item3;
                    }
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
            }

            return Done;
        }
        /// <summary>
        /// Synchronous twin of GetTextFormAsync, used by the preview branch of PrintAsync.
        /// </summary>
        public bool GetTextForm()
        {
            bool Done = false;
            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                string SQL = "SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = " + ((PrintForm)Forms.SelectedItem).ID.ToString() + ";";
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(SQL, Connection);
                string Text = (string)(Command.ExecuteScalar());

                if (!String.IsNullOrEmpty(Text))
                {
                    var x = TextField.StringToTables(Text);
                    Done = x.Item1;

                    if (Done)
                    {
                        PrintDataSet.LedgerData.Document = x.Item2;
                        PrintDataSet.LedgerData.TextFields = x.Item3;
                    }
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
            }

            return Done;
        }
        /// <summary>
        /// Returns (0, 0) when the user did not choose a page range in the dialog. A chosen range
        /// is rejected when PageFrom is below 1 or greater than PageTo. For example, pages 3 to 7
        /// return (3, 7), and 5 to 2 throws.
        /// </summary>
        public Tuple<int, int> GetPages()
        {
            Tuple<int, int> Pages = new Tuple<int, int>(0, 0);

            if (printDialog.PageRangeSelection == PageRangeSelection.UserPages)
            {
                if (printDialog.PageRange.PageFrom < 1 || printDialog.PageRange.PageFrom > printDialog.PageRange.PageTo)
                    throw new DorlenoException("Can not print !\nInvalid page range selection.");

                Pages = new Tuple<int, int>(printDialog.PageRange.PageFrom, printDialog.PageRange.PageTo);
            }

            return Pages;
        }
        /// <summary>
        /// For printer output the print dialog must be accepted first, and its settings are passed
        /// to Printer.PageSetup. Preview and PDF skip the dialog and use the printDialog settings
        /// as they already stand.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            bool Done = true;

            if (Print.IsChecked == true)
            {
                Done = (bool)printDialog.ShowDialog();

                if (Done)
                    Printer.PageSetup(printDialog);
            }

            if (Done)
                _ = PrintAsync();
        }
        /// <summary>
        /// The page range is read only for text forms, and before the form is fetched, so an
        /// invalid range throws before the database is queried.
        /// </summary>
        public async Task<bool> PrintOutputAsync()
        {
            bool Done = false;

            try
            {
                Tuple<int, int> Pages = new Tuple<int, int>(0, 0);

                if (IsGraphical())
                    Done = await GetGraphicalFormAsync();
                else
                {
                    Pages = GetPages();
                    Done = await GetTextFormAsync();
                }

                if (Done)
                {
                    if (IsGraphical())
                    {
                        // GraphicalPrinting is passed to PrintDocument as the document's
                        // paginator, and SetPageFields is handed in as the callback that receives
                        // the paged data.
                        using (GraphicalPrinting Printing = new GraphicalPrinting(printDialog, PrintDataSet.LedgerData, 1, true, SetPageFields))
                        {
                            printDialog.PrintDocument(Printing, "Ledger");
                        }
                    }
                    else
                    {
                        // Text output is first written to a file, which RawPrinter then sends
                        // unchanged to the queue chosen in the dialog.
                        TextPrinting Printing = new TextPrinting(PrintDataSet.LedgerData, Pages.Item1, Pages.Item2, false, true, SetPageFields);
                        Printing.Print();
                        RawPrinter.SendFileToPrinter(printDialog.PrintQueue.Name, Printing.FileName);
                    }
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Caption.Text);
            }

            return Done;
        }
        /// <summary>
        /// Runs the whole output sequence: read the data, then either print, save as PDF or
        /// preview. Index is cleared beforehand because SetPageFields refills it during pagination.
        /// The Index button is re-enabled only after a successful run.
        /// </summary>
        public async Task<bool> PrintAsync()
        {
            bool Done = false;
            EnableControls(false);
            IndexButton.IsEnabled = false;
            Index.Rows.Clear();

            try
            {
                //Get data...
                Done = await GetDataAsync();

                if (Done)
                {
                    if (Print.IsChecked == true)
                    {
                        //Print selected output form...
                        Done = await PrintOutputAsync();
                    }
                    else
                    {
                        //Get output form...
                        if (IsGraphical())
                            Done = GetGraphicalForm();
                        else
                            Done = GetTextForm();

                        if (Done)
                        {
                            // The PDF branch is reachable only for graphical forms, because
                            // Output_Changed disables PDF for text forms.
                            if (PDF.IsChecked == true)
                            {
                                //Print output as a PDF file...
                                GraphicalPrinting.PrintToPDF(PrintDataSet.LedgerData, "PDF", printDialog, true, SetPageFields);
                                MessageBox.Show("Saved output as PDF file.", "PDF", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {
                                //Preview...
                                if (IsGraphical())
                                    GraphicalPrinting.Preview(PrintDataSet.LedgerData, this, printDialog, true, SetPageFields);
                                else
                                {
                                    // The text preview also honours the page range from the last
                                    // dialog and shows the file that TextPrinting wrote.
                                    Tuple<int, int> Pages = GetPages();
                                    TextPrinting Printing = new TextPrinting(PrintDataSet.LedgerData, Pages.Item1, Pages.Item2, true, true, SetPageFields);
                                    Printing.Print();
                                    TextPrintPreview Preview = new TextPrintPreview();
                                    Preview.FileName = Printing.FileName;
                                    Preview.Owner = this;
                                    Preview.ShowDialog();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                EnableControls(true);
            }

            if (Done)
                IndexButton.IsEnabled = Done;

            PushFocus();
            return Done;
        }
        /// <summary>
        /// Opens the designer that matches the selected form: "T" opens the text designer and any
        /// other type opens the graphical one. Nothing opens unless IsValid returns true.
        /// </summary>
        private void Open_Designer(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                PrintForm Form = (PrintForm)Forms.SelectedItem;
                IOParams Params = new IOParams();
                Params.ID = Form.ID;
                Params.Name = Form.Name;
                Params.Type = Form.Type;

                if (Params.Type == "T")
                {
                    Designers.TextDocument Designer = new Designers.TextDocument();
                    Designer.PrintFields = PrintDataSet.LedgerData.Fields;
                    Designer.Params = Params;
                    Designer.Owner = this;
                    Designer.ShowDialog();
                }
                else
                {
                    Designers.GraphicalDocument Designer = new Designers.GraphicalDocument();
                    Designer.PrintFields = PrintDataSet.LedgerData.Fields;
                    Designer.Params = Params;
                    Designer.Owner = this;
                    Designer.ShowDialog();
                }
            }

            PushFocus();
        }
        /// <summary>
        /// Pagination callback. Pages is the row count divided by RowsPerPage, rounded up. For
        /// example, 45 rows at 20 per page gives 2 pages plus 1 for the remaining 5 rows, 3 in all.
        /// On each page that has no row with ENDDOC "Y", DECIMALA and DECIMALB on its first row are
        /// cleared. The page index is then rebuilt.
        /// </summary>
        public bool SetPageFields(DataTable T, int RowsPerPage)
        {
            bool Done = false;
            int Pages = T.Rows.Count / RowsPerPage;

            if (T.Rows.Count % RowsPerPage > 0)
                Pages += 1;

            if (Pages > 0)
            {
                for (int Page = 0; Page < Pages; Page++)
                {
                    int RowStart = Page * RowsPerPage;
                    int RowEnd = RowStart + RowsPerPage - 1;

                    // Clamps the final partial page. With 45 rows and 20 per page, page 3 starts
                    // at row 40 and its end of 59 is cut back to row 44.
                    if (RowEnd >= T.Rows.Count)
                        RowEnd = T.Rows.Count - 1;

                    bool IsDocEnd = false;

                    for (int Row = RowStart; Row <= RowEnd; Row++)
                    {
                        if (T.Rows[Row]["ENDDOC"] != DBNull.Value && (string)T.Rows[Row]["ENDDOC"] == "Y")
                        {
                            IsDocEnd = true;
                            break;
                        }
                    }

                    if (!IsDocEnd)
                    {
                        T.Rows[RowStart]["DECIMALA"] = DBNull.Value;
                        T.Rows[RowStart]["DECIMALB"] = DBNull.Value;
                    }
                }

                BuildIndex(T, Pages, RowsPerPage);
            }
            
            return Done;
        }
        /// <summary>
        /// Looks only at the first row of each page and adds an entry whenever that row's ACCOUNT
        /// differs from the last one recorded. Page numbers are 1-based. For example, if rows 0, 20
        /// and 40 have accounts 7, 7 and 9, entries are added for page 1 and page 3. An account
        /// that starts and ends inside a page after its first row gets no entry.
        /// </summary>
        public void BuildIndex(DataTable T, int Pages, int RowsPerPage)
        {
            int Account = 0;

            for (int Page = 0; Page < Pages; Page++)
            {
                int Start = Page * RowsPerPage;

                if ((int)T.Rows[Start]["ACCOUNT"] != Account)
                {
                    AddIndex((string)T.Rows[Start]["STRINGA"], Page + 1);
                    Account = (int)T.Rows[Start]["ACCOUNT"];
                }
            }
        }
        /// <summary>
        /// Appends one row to Index, the table CreateIndex set up with its NAME and PAGE columns.
        /// </summary>
        public void AddIndex(string AccountName, int PageNumber)
        {
            DataRow Row = Index.NewRow();
            Row["NAME"] = AccountName;
            Row["PAGE"] = PageNumber;
            Index.Rows.Add(Row);
        }
        /// <summary>
        /// Shows the page index built by the last successful print or preview; the Index button is
        /// enabled only after one.
        /// </summary>
        private void Show_Index(object sender, RoutedEventArgs e)
        {
            try
            {
                LedgerIndex IndexWindow = new LedgerIndex();
                IndexWindow.Index = Index;
                IndexWindow.Owner = this;
                IndexWindow.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }
   }
}
