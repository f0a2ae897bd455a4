/*
 * Lets the user pick accounts in a grid and print, save as PDF or preview one ledger per picked
 * account for a date range. On load it builds the in-memory Ledger table and drops and recreates
 * three scratch SQL tables in the ONEX schema. BuildAccountsAsync then fills the accounts table,
 * whose SELECTED flag the grid keys and the select buttons change. PrintAsync copies the period's
 * transactions, measures the column layout and draws every ledger into throwaway visuals to count
 * its pages. It then gives each account a page range that GetPage uses to redraw pages through
 * PrintLedger. Token carries the drawing context, running balance, totals and page numbers between
 * these calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Input;
using System.IO;
using Microsoft.Data.SqlClient;
using System.Windows.Documents.Serialization;
using System.Windows.Documents;
using Dorleno.Printing;

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for LedgerQPrint.xaml
    /// </summary>
    public partial class LedgerQPrint : Window
    {
        /// <summary>
        /// ACCOUNT holds the selected accounts with opening balance and page range, filled by
        /// PrintAsync and read by GetPage. Ledger holds the rows of one account at a time and is
        /// rebuilt by BuildLedger.
        /// </summary>
        public DataTable  ACCOUNT, Ledger;
        public List<string> FontList { get; set; }

        /// <summary>
        /// Names of the three scratch tables. Finance receives the period's transactions, Narration
        /// their narrations, and Accounts the pickable account list with its SELECTED flag.
        /// </summary>
        public string Finance = Utility.GetReportTableName("A");
        public string Narration = Utility.GetReportTableName("B");
        public string Accounts = Utility.GetReportTableName("C");

        /// <summary>
        /// Column widths in WPF units (1/96 inch), measured by GetWidthsAsync from sample text in
        /// the chosen print font.
        /// </summary>
        private double DateWidth, TypeWidth, NumberWidth, PartWidth, PartAWidth, PartBWidth, AmountWidth;
        private double LeftMargin, RightMargin;
        
        /// <summary>
        /// Left x positions of the printed columns, each derived from the widths before it plus
        /// PrintHelper.ColumnSpace.
        /// </summary>
        private double DateLeft, TypeLeft, NumberLeft, PartLeft, DebitLeft, PartALeft, PartBLeft, CreditLeft;
        
        /// <summary>
        /// Vertical limits of the page body. BodyBegin is set by PrintHeader(true) and BodyEnd by
        /// PrintFooter(true); PrintLedger only places rows between them.
        /// </summary>
        private double BodyBegin, BodyEnd;
        /// <summary>
        /// Text heights of one bold main row and one non-bold sundry row, measured in
        /// PrintHeader(true).
        /// </summary>
        private double MainRowHeight, SundryRowHeight;
        /// <summary>
        /// Cap passed as MaxTextHeight when a narration is measured or drawn, so one narration
        /// cannot grow past this height.
        /// </summary>
        private double NarMaxHeight = 200;

        /// <summary>
        /// Sum of the page counts of all accounts that will be printed; set in PrintAsync and
        /// handed to LedgerPrinter.
        /// </summary>
        private int TotalPages;
        public string CompanyName, CompanyAddress, Period;
        /// <summary>
        /// Copied from the PrintBold box in GetWidthsAsync; it drives both width measuring and
        /// drawing, so the two stay consistent.
        /// </summary>
        private bool IsBold = true;
        public LedgerPrintToken Token;
        /// <summary>
        /// Stays false until BuildAccountsAsync has filled the accounts table; until then
        /// LedgerAfterPaint skips its count query.
        /// </summary>
        private bool Started;
        public LedgerQPrint()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The scratch tables are recreated before StartGrid because the grid browses the accounts
        /// table. BuildAccountsAsync runs after the finally block, outside the try, so it starts
        /// even when setup failed and reports its own errors.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                Token = new LedgerPrintToken();
                BuildLedgerTable();
                               
                CompanyName   = Settings.Global.CompanyName;
                CompanyAddress = Settings.Global.CompanyAddress;

                // The date boxes start at the full range in Settings; PrintAsync rejects any
                // period outside it.
                From.OriginalDate = Settings.StartDate.Value;
                To.OriginalDate = Settings.EndDate.Value;

                FontList = new List<string>();
                foreach (FontFamily item in Fonts.SystemFontFamilies)
                {
                    FontList.Add(item.ToString());
                }

                PrintFont.ItemsSource = FontList;
                PrintFont.SelectedValue = Settings.PrintFont;
                PrintFontSize.OriginalAmount = Settings.PrintFontSize;
                LMargin.OriginalAmount       = Settings.PrintMargin;
                RMargin.OriginalAmount       = Settings.PrintRightMargin;
                // Number printed on the first output page; PrintLedgers counts on from it across
                // all accounts.
                StartNumber.OriginalAmount   = 1;

                Connection = ConnectionString.GetConnection();
                // Each table is dropped only if it exists and then created again, so every run
                // starts with empty tables of the current schema.
                string Sql = "IF OBJECT_ID('ONEX." + Finance + "','U') IS NOT NULL DROP TABLE ONEX." + Finance + "; ";
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.ExecuteNonQuery();
                Command.CommandText = BuildFinanceTable();
                Command.ExecuteNonQuery();
                
                Sql = "IF OBJECT_ID('ONEX." + Narration + "','U') IS NOT NULL DROP TABLE ONEX." + Narration + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildNarrationTable();
                Command.ExecuteNonQuery();

                Sql = "IF OBJECT_ID('ONEX." + Accounts + "','U') IS NOT NULL DROP TABLE ONEX." + Accounts + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildAccountTable();
                Command.ExecuteNonQuery();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // Not awaited: the load handler returns while the accounts are inserted, and the wait
            // message keeps the window disabled meanwhile.
            BuildAccountsAsync();
        }

        /// <summary>
        /// Disables the whole window and shows a message with a wait cursor. Every caller pairs it
        /// with StopWait in a finally block so the window is enabled again after errors.
        /// </summary>
        public void StartWait(string Msg = "Processing. Please wait . . .")
        {
            Message.Text = Msg;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }
        private void Exit_Click(object sender, RoutedEventArgs e) 
		{
			ConfirmClosing();
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			ConfirmClosing();
        }
        /// <summary>
        /// Closes only on a Yes answer; otherwise it returns focus to the grid.
        /// </summary>
        public void ConfirmClosing()
		{
			if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				this.Close();
			else
				PushFocus();
		}

		public void PushFocus() 
		{
			LedgerQGrid.Focus();
		}

        /// <summary>
        /// Columns of the per-account print rows. ROWTYPE is "M" for a transaction row or "S" for a
        /// sundry line under it. PRINTED changes from "N" to "Y" as PrintLedger places a row, which
        /// is how later pages know where to resume.
        /// </summary>
        public void BuildLedgerTable()
        {
            Ledger = new DataTable();
            
            DataColumn Col;
            Col = new DataColumn("DATE", typeof(DateTime));
            Ledger.Columns.Add(Col);

            Col = new DataColumn("TYPE", typeof(string));
            Ledger.Columns.Add(Col);

            Col = new DataColumn("NUMBER", typeof(string));
            Ledger.Columns.Add(Col);

            Col = new DataColumn("NAME", typeof(string));
            Ledger.Columns.Add(Col);

            Col = new DataColumn("DEBIT", typeof(decimal));
            Ledger.Columns.Add(Col);

            Col = new DataColumn("CREDIT", typeof(decimal));
            Ledger.Columns.Add(Col);

            Col = new DataColumn("NARRATION", typeof(string));
            Ledger.Columns.Add(Col);

            Col = new DataColumn("ROWTYPE", typeof(string));
            Ledger.Columns.Add(Col);

            Col = new DataColumn("PRINTED", typeof(string));
            Ledger.Columns.Add(Col);            
        }

        /// <summary>
        /// Adds the row to Ledger at once, so table order equals creation order and each sundry row
        /// follows its own main row.
        /// </summary>
        public DataRow GetNewRow()
        {
            DataRow NewRow = Ledger.NewRow();
            NewRow["ROWTYPE"] = "M";
            NewRow["PRINTED"] = "N";
            Ledger.Rows.Add(NewRow);
            return NewRow;
        }
        /// <summary>
        /// SELECTED defaults to 'Y', so every account inserted by BuildAccountsAsync starts picked.
        /// </summary>
        public string BuildAccountTable()
        {
            return "CREATE TABLE ONEX." + Accounts + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, SNO INT DEFAULT 0, ACCOUNT INT DEFAULT 0, PARENT INT DEFAULT 0, TYPE CHAR(1) DEFAULT 'O', "
                            + "NAME VARCHAR(50) DEFAULT '', CODE VARCHAR(20) DEFAULT '', PAGE INT DEFAULT 0, SELECTED CHAR(1) DEFAULT 'Y')";            
        }
        /// <summary>
        /// TRANSORT is the sort key BuildLedger uses to order an account's transactions; OACCOUNT =
        /// 0 marks lines whose other side is split over several accounts.
        /// </summary>
        public string BuildFinanceTable()
        {
            return "CREATE TABLE ONEX." + Finance + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, FINTRANS INT DEFAULT 0, TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, TRANSORT VARCHAR(30) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', "
                     + "ACCOUNT INT DEFAULT 0, OACCOUNT INT DEFAULT 0, DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// One narration per transaction, joined later on TRANS.
        /// </summary>
        public string BuildNarrationTable()
        {
            return "CREATE TABLE ONEX." + Narration + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, NARRATION VARCHAR(200) DEFAULT '')";
        }

        public async Task<bool> BuildAccountsAsync()
        {
            bool Result = false;
            StartWait("Processing. Please wait . . .");
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                string Sql = "INSERT INTO ONEX." + Accounts + " (SNO, ACCOUNT, PARENT, TYPE, NAME, CODE) SELECT "
                           + "ROW_NUMBER() OVER(ORDER BY ID) AS SNO, ID, " + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + ", TYPE, NAME, CODE FROM "
                           + "ONEX.ACCOUNT WHERE TYPE NOT IN ('I', 'A');";

                SqlCommand Command = new SqlCommand(Sql, Connection);
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "SELECT NAME FROM ONEX.ACCOUNT WHERE TYPE IN ('I', 'A');";
                DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                string excludes = "";
                foreach (DataRow R in Table.Rows)
                {
                    // Names are joined with " and "; for names P and Q the text becomes "P and Q
                    // are excluded from the list".
                    excludes += (string.IsNullOrEmpty(excludes) ? "" : " and ") + (string)R["NAME"];
                }
                excludes += " are excluded from the list";
                Info.Text = excludes;
                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Only a successful fill turns on the selected-count display and reloads the grid;
            // focus goes back to the grid either way.
            if (Result)
            {
                Started = true;
                LedgerQGrid.Reset();
            }
            PushFocus();

            return Result;
        }


        /// <summary>
        /// Sets up the grid over the accounts table. Name or Code becomes the sort column according
        /// to AccountSort "N" or "C". The S checkbox shows SELECTED, where "Y" means checked. ID is
        /// the hidden primary key, and ACCOUNT and TYPE are hidden too. Key presses go to
        /// ProcessKey and each repaint to LedgerAfterPaint.
        /// </summary>
        public void StartGrid()
		{
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
			Col.FieldName = "NAME";
            if (Settings.AccountSort == "N") { Col.IsSortColumn = true; }
            Col.FillGrid = true;
            LedgerQGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.Footer = "";
			Col.FieldName = "CODE";
            if (Settings.AccountSort == "C") { Col.IsSortColumn = true; }
            LedgerQGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, LedgerQGrid);
			Col.Header = "S";
            Col.ToolTip = "Selected to Print";
            Col.Footer = "";
			Col.FieldName = "SELECTED";
            Col.GetBool = delegate (string value) { return value == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            LedgerQGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "Account Group";
            Col.Footer = "";
            Col.FieldName = "GNAME";
			// GNAME is not a column of the accounts table; its value comes from this SQL
			// expression over PARENT, using the same grouping setting as the insert.
			Col.Function = "ONEX.GETACCOUNTGROUP ('" + Settings.AccountGrouping + "', PARENT, PARENT)";
            LedgerQGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
			Col.IsPrimaryKey = true;
			Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            LedgerQGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = "A";
			Col.Footer = "";
			Col.FieldName = "ACCOUNT";
			Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            LedgerQGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Type";
            Col.Footer = "";
            Col.FieldName = "TYPE";
            Col.Hidden = true;
            LedgerQGrid.Columns.Add(Col);

            // The grid must be fully configured before Start, since its columns, browse source and
            // callbacks are set here first.
            LedgerQGrid.BrowseData = new SQLBrowse(LedgerQGrid, ConnectionString.Database, "ONEX." + Accounts);
            LedgerQGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            LedgerQGrid.AfterPaintAction = new DGridAfterPaintAction(LedgerAfterPaint);
            LedgerQGrid.Start();
        }

        /// <summary>
        /// Recounts the selected accounts in SQL after every grid paint, so the total follows
        /// toggles and bulk selects; the text stays blank until Started is set.
        /// </summary>
        public void LedgerAfterPaint(DGrid Grid)
        {
            Total.Text = "";
            if (Started)
            {
                SqlConnection Connection = null;
                try
                {
                    Connection = ConnectionString.GetConnection();
                    string Sql = "SELECT COUNT(*) FROM ONEX." + Accounts + " WHERE SELECTED = 'Y';";
                    SqlCommand Command = new SqlCommand(Sql, Connection);
                    object Result = Command.ExecuteScalar();
                    // COUNT(*) comes back as an int from SQL Server, hence the direct cast.
                    if (Result != null) { Total.Text = ((int)Result).ToString() + " Account(s) Selected"; }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
        }

        /// <summary>
        /// Space or Enter on a non-empty grid toggles SELECTED between Y and N for the current
        /// row's account. It then refreshes the grid in place. True tells the grid the key was
        /// handled, even when the update fails and shows an error. Other keys return false.
        /// </summary>
        public bool ProcessKey( DGrid grid, Key key)
        {
            bool ReturnValue = false;
			DGridColumn C = grid.ActiveColumns[grid.CurrentColumn];

            if (LedgerQGrid.HasRows())
            {
                if (key == Key.Space || key == Key.Enter)
                {
                    ReturnValue = true;
                    SqlConnection Connection = null;
                    try
                    {                        
                        int ID = 0;
                        FieldValue FV = LedgerQGrid.GetCurrentFieldValue("ACCOUNT");
                        // An absent ACCOUNT value is reported as a read error; an id of 0 or below
                        // is ignored quietly.
                        if (FV.Present)
                        {
                            ID = (int)FV.Value;
                            if (ID > 0)
                            {
                                Connection = ConnectionString.GetConnection();
                                SqlCommand Command = new SqlCommand("", Connection);
                                // The WHERE uses the account id, not the row ID, so every row
                                // holding that account flips together.
                                Command.CommandText = "UPDATE ONEX." + Accounts + " SET SELECTED = CASE WHEN SELECTED = 'Y' THEN 'N' ELSE 'Y' END WHERE ACCOUNT = " + ID.ToString() + ";";                                
                                Command.ExecuteNonQuery();
                                LedgerQGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
            return ReturnValue;
        }

        private void Select_All(object sender, RoutedEventArgs e)
        {
            SelectAsync("S");
        }

        private void Unselect_All(object sender, RoutedEventArgs e)
        {
            SelectAsync("U");
        }

        private void Group_Changed(object sender, RoutedEventArgs e) 
        {
            SelectAsync("G");
        }

        /// <summary>
        /// Bulk selection: "S" sets every account to Y and "U" to N. "G" selects by the group in
        /// Groups, where ID 0 selects all. With Subgroup unchecked only accounts whose PARENT is
        /// the group are picked. With it checked, the group's children are added first. The grid is
        /// reset afterwards whether or not the update worked.
        /// </summary>
        public async Task<bool> SelectAsync(string Type)
        {
            bool Result = false;
            StartWait("Selecting Accounts. Please wait . . .");
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("", Connection);
                // A timeout of 0 lets the command run with no time limit.
                Command.CommandTimeout = 0;
                
                string Sql = "UPDATE ONEX." + Accounts + " SET SELECTED = "; 
                switch (Type)
                {
                    case "S":
                        Sql += "'Y';";
                        break;

                    case "U":
                        Sql += "'N';";
                        break;

                    case "G":
                        if (Groups.ID == 0)
                        {
                            Sql += "'Y';";
                        }
                        else
                        {
                            if (Subgroup.IsChecked == false)
                            {
                                Sql += "CASE WHEN PARENT  = " + Groups.ID.ToString() + " THEN 'Y' ELSE 'N' END;";
                            }
                            else
                            {
                                // The children function matches the grouping setting, the same way
                                // PARENT was filled in BuildAccountsAsync.
                                string SubSql = "SELECT ID FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUPCHILDREN(" : "ACCOUNTSGROUPCHILDREN(") + Groups.ID.ToString() + ");";
                                Command.CommandText = SubSql;
                                
                                DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                                
                                // Includes self, too !
                                SubSql = Groups.ID.ToString();
                                // The list starts with the group's own id and adds each child, so
                                // group 5 with children 7 and 9 gives "5, 7, 9".
                                foreach (DataRow R in Table.Rows)
                                {
                                    SubSql += ", " + R["ID"].ToString();
                                }
                                // Everything is cleared first, because the final statement only
                                // sets Y on accounts inside the list.
                                Sql = "UPDATE ONEX." + Accounts + " SET SELECTED = 'N';";
                                Command.CommandText = Sql;
                                await Command.ExecuteNonQueryAsync();

                                Sql = "UPDATE ONEX." + Accounts + " SET SELECTED = 'Y' WHERE PARENT IN (" + SubSql + ");";
                            }
                        }
                        break;
                }                
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            LedgerQGrid.Reset();
            PushFocus();

            return Result;
        }

        /// <summary>
        /// Page ranges are turned off because every selected ledger is printed. Orientation index 0
        /// means portrait and anything else landscape. PrintAsync is started without awaiting it.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {            
            PrintDialog printDialog = new PrintDialog();
            printDialog.UserPageRangeEnabled = false;
            bool? Result = printDialog.ShowDialog();
            if (Result.Value)
            {
                printDialog.PrintTicket.PageOrientation = Orientation.SelectedIndex == 0 ? PageOrientation.Portrait : PageOrientation.Landscape;
                Printer.PageSetup(printDialog);                
                PrintAsync(printDialog);
            }
        }  

        /// <summary>
        /// Saves the chosen font, size and margins through PrintHelper, then lays out the columns.
        /// Margins are read back from Settings and converted from inches to 96-per-inch units.
        /// Fixed columns are sized from sample strings, and the particulars column takes what is
        /// left. It returns false, after showing an error, when the save fails or the page is too
        /// narrow.
        /// </summary>
        public async Task<bool> GetWidthsAsync(PrintDialog printDialog, SqlCommand Command)
        {
            bool Result = false;
            bool Condition;
            try
			{				
                Result = await PrintHelper.SavePrintMetricsAsync(Command, (string)PrintFont.SelectedItem, PrintFontSize.Amount, LMargin.Amount, RMargin.Amount);
				if (Result)
				{
					IsBold = (bool)PrintBold.IsChecked;
					LeftMargin = 96 * (double)Settings.PrintMargin;
					RightMargin = 96 * (double)Settings.PrintRightMargin;

					// The date column is as wide as a sample date in the configured date format at
					// the current font and weight.
					FormattedText FT = PrintHelper.GetFormattedText(new DateTime(2055, 12, 25).ToString(Settings.Global.DateFormatString), 0, null, IsBold, false, FlowDirection.LeftToRight);
					DateWidth = FT.Width;
					DateLeft = LeftMargin;

					// Three W characters size the document type column; the header text "TYP" is
					// drawn in it.
					FT = PrintHelper.GetFormattedText(new string('W', 3), 0, null, IsBold, false, FlowDirection.LeftToRight);
					TypeWidth = FT.Width;
					TypeLeft = DateLeft + DateWidth + PrintHelper.ColumnSpace;

					FT = PrintHelper.GetFormattedText("SUO999999999", 0, null, IsBold, false, FlowDirection.LeftToRight);
					NumberWidth = FT.Width;
					NumberLeft = TypeLeft + TypeWidth + PrintHelper.ColumnSpace;

					// Debit and credit columns share one width, taken from this large sample
					// amount in the configured number format.
					decimal G = 9999999999.99M;
					FT = PrintHelper.GetFormattedText(G.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);

					AmountWidth = FT.Width;

					// Particulars get the printable width minus the fixed columns, five column
					// gaps and both margins. For example, with width 816, date 70, type 30, number
					// 90, amounts 100 each, gap 8 and margins 48: 816-70-30-90-200-40-96 = 290.
					PartWidth = (printDialog.PrintableAreaWidth - DateWidth - TypeWidth - NumberWidth - (2 * AmountWidth)
													   - PrintHelper.ColumnSpace * 5) - LeftMargin - RightMargin;

					PartLeft = (LeftMargin + DateWidth + PrintHelper.ColumnSpace
									+ TypeWidth + PrintHelper.ColumnSpace
									+ NumberWidth + PrintHelper.ColumnSpace);
					DebitLeft = PartLeft + PartWidth + PrintHelper.ColumnSpace;
					CreditLeft = DebitLeft + AmountWidth + PrintHelper.ColumnSpace;

					Condition = true;

					// Particulars must be wider than 100. With sundries on, that space is split
					// into a name part and a right part one amount wide, and the name part must
					// stay at least 100. In the example it is 290-8-100 = 182.
					if (PartWidth > 100)
					{
						if ((bool)Sundries.IsChecked)
						{
							PartALeft = PartLeft;
							PartAWidth = (PartWidth - PrintHelper.ColumnSpace) - AmountWidth;

							if (PartAWidth < 100) { Condition = false; }

							PartBLeft = (PartLeft + PartWidth) - AmountWidth;
							PartBWidth = AmountWidth;
						}
					}
					else
					{
						Condition = false;
					}
					// The exception is caught just below, so the caller only sees false after the
					// message.
					if (!Condition)
						throw new DorlenoException("Page width is too low !\nPlease try Landscape Page Orientation.");
				}
			}
			catch (Exception ex)
			{
				Result = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}
			return Result;
        }

        /// <summary>
        /// Checks the period, then in one serializable transaction reads the selected accounts with
        /// opening balances and refills the scratch tables. It commits, measures the layout and
        /// counts each account's pages by drawing them into discarded visuals. Accounts with
        /// nothing to print are dropped, page ranges are assigned, and output goes to printer, PDF
        /// or preview.
        /// </summary>
        public async Task<bool> PrintAsync(PrintDialog printDialog)
        {
            bool Result = false;
            Period = From.Date.Value.ToLongDateString() + " to " + To.Date.Value.ToLongDateString();
            StartWait("Gathering data. Please wait . . .");
            SqlConnection Connection = null;
            SqlTransaction ReadTransaction = null;
            try
            {
                // The period must run forwards and lie within the Settings start and end dates.
                if ((From.Date.Value > To.Date.Value) || (From.Date.Value < Settings.StartDate) || (To.Date.Value > Settings.EndDate))
                    throw new DorlenoException("Invalid period !");

                Connection = await ConnectionString.GetConnectionAsync();
                // Serializable isolation makes the balance query and the transaction copies read
                // one consistent state of the data.
                ReadTransaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SqlCommand Command = new SqlCommand("", Connection);
                Command.CommandTimeout = 0;
                Command.Transaction = ReadTransaction;

                // BALANCE is each account's balance from GETACCOUNTBAL at the From date; it is
                // printed as the opening balance. PAGES, STARTPAGE, ENDPAGE and MARK are
                // placeholders filled later. ORDER BY NAME fixes the print order.
                string Sql = "SELECT ACCOUNT, NAME, ONEX.GETACCOUNTBAL(ACCOUNT, @DATE, 'O', @GROUPING) AS BALANCE, 0 AS PAGES, 0 AS STARTPAGE, 0 AS ENDPAGE, 'N' AS MARK " 
                           + "FROM ONEX." + Accounts + " WHERE SELECTED = 'Y' ORDER BY NAME;";
					
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", From.Date.Value.GetJustDate());
                Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                ACCOUNT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                if (ACCOUNT.Rows.Count > 0)
                {

                    // The parameters are cleared because each statement adds its own, and adding
                    // @DATE again would clash.
                    Command.Parameters.Clear();
                    // The finance table is emptied, not dropped; it was created on load.
                    Sql = "DELETE FROM ONEX." + Finance;
                    Command.CommandText = Sql;
                    await Command.ExecuteNonQueryAsync();

                    Sql = "INSERT INTO ONEX." + Finance + " (FINTRANS, TRANS, DOCUMENT, DATE, TRANSORT, NUMBER, ACCOUNT, OACCOUNT, DEBIT, CREDIT) "
                        + "SELECT ID, TRANS, DOCUMENT, DATE, TRANSORT, NUMBER, ACCOUNT, OACCOUNT, DEBIT, CREDIT  "
                        + "FROM ONEX.FINTRANS WHERE DATE >= @FROM AND DATE <= @TO AND TRANSTYPE = 'R' AND DOCUMENT <= 9;";

                    Command.Parameters.AddWithValue("@FROM", From.Date.Value.GetJustDate());
                    Command.Parameters.AddWithValue("@TO", To.Date.Value.GetJustDate());
                    Command.CommandText = Sql;
                    await Command.ExecuteNonQueryAsync();

                    // Narrations are copied only when the option is on; BuildLedger reads them
                    // under the same check.
                    if ((bool)PrintNarration.IsChecked)
                    {
                        Command.Parameters.Clear();
                        Sql = "DELETE FROM ONEX." + Narration;
                        Command.CommandText = Sql;
                        await Command.ExecuteNonQueryAsync();

                        // Only narrations of transactions copied into the finance table are kept.
                        Sql = "INSERT INTO ONEX." + Narration + " (TRANS, NARRATION) SELECT T.TRANS, T.NARRATION FROM ONEX.TRANSINFO AS T INNER JOIN (SELECT DISTINCT TRANS FROM " 
                            + "ONEX." + Finance + ") AS F ON T.TRANS = F.TRANS;";
                        Command.CommandText = Sql;
                        await Command.ExecuteNonQueryAsync();
                    }

                    ReadTransaction.Commit();
                    ReadTransaction = null;

                    // The layout is measured after commit but before any drawing, since every
                    // drawing method reads these widths and positions.
                    Result = await GetWidthsAsync(printDialog, Command);
                    ConnectionString.CloseConnection(Connection);
                    
                    if (Result)
                    {
                        Result = false;
                        // Header and footer are drawn once into a throwaway visual with the
                        // measuring flags on. This sets BodyBegin, BodyEnd and the row heights,
                        // and PrintLedger depends on all of them.
                        Token.ResetAll(new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight));
                        DrawingVisual dv = new DrawingVisual();
                        using (DrawingContext dc = dv.RenderOpen())
                        {
                            Token.dc = dc;
                            PrintHeader(true);
                            PrintFooter(true);
                        }

                        // Counting pass: BuildLedger runs with IsPageCount, so particulars are
                        // empty strings and the per-row particulars function is skipped. Pages are
                        // drawn into visuals that are never used, only to count them. A failed
                        // build stops the loop with Result false, so nothing is printed.
                        foreach (DataRow R in ACCOUNT.Rows)
                        {
                            Result = BuildLedger((int)R["ACCOUNT"], true);
                            if (!Result) { break; }

                            // An account with no transactions and a zero balance is skipped and
                            // keeps MARK "N".
                            if (Ledger.Rows.Count > 0 || (decimal)R["BALANCE"] != 0)
                            {
                                Token.Reset();
                                Token.AccountName = (string)R["NAME"];
                                Token.Balance = (decimal)R["BALANCE"];
                                // A positive opening balance seeds the debit total, otherwise its
                                // absolute value seeds the credit total, matching the side where
                                // PrintLedger draws it.
                                if (Token.Balance > 0)
                                {
                                    Token.DebitTotal = Token.Balance;
                                }
                                else
                                {
                                    Token.CreditTotal = Math.Abs(Token.Balance);
                                }

                                // Each pass draws one page; PrintLedger sets Finished once the
                                // account's last row is placed.
                                while (!Token.Finished)
                                {
                                    DrawingVisual dv2 = new DrawingVisual();
                                    using (DrawingContext dc = dv2.RenderOpen())
                                    {
                                        Token.dc = dc;
                                        PrintLedger();
                                    }
                                }

                                R["MARK"] = "Y";
                                // PAGES takes the ledger page count that PrintLedger raised once
                                // per page.
                                R["PAGES"] = Token.LedgerPageNumber;
                            }
                        }
                    }

                    if (Result)
                    {
                        /// Remove where PAGES = 0
                        Result = false;
                        // Rows are removed from the end backwards so RemoveAt does not shift rows
                        // that are still to be checked.
                        for (int i = ACCOUNT.Rows.Count - 1; i >= 0; i--)
                        {
                            if ((string)ACCOUNT.Rows[i]["MARK"] == "N")
                            {
                                ACCOUNT.Rows.RemoveAt(i);
                            }
                        }

                        // Ranges run back to back from 1. Page counts 2, 1 and 3 give ranges 1–2,
                        // 3–3 and 4–6, and TotalPages becomes 6.
                        int PageCount = 1;
                        TotalPages = 0;
                        for (int i = 0; i < ACCOUNT.Rows.Count; i++)
                        {
                            DataRow R = ACCOUNT.Rows[i];
                            int Pages = (int)R["PAGES"];
                            R["STARTPAGE"] = PageCount;
                            R["ENDPAGE"] = PageCount + Pages - 1;
                            PageCount += Pages;
                            TotalPages += Pages;
                        }

                        if (ACCOUNT.Rows.Count > 0)
                        {
                            StartWait("Printing . . .");
                            // Awaiting the delay returns control to the dispatcher for a second
                            // before the synchronous print call.
                            await Task.Delay(1000);
                            Result = PrintLedgers(printDialog);                            
                        }
                        else
                        { 
                            throw new DorlenoException("No data to print !"); 
                        }
                    }
                }
                else
                {
                    throw new DorlenoException("No account selected !");
                }
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // The transaction is still set only if something failed before commit. It is
                // rolled back while the connection is still open, and a failing rollback is
                // reported separately.
                if (ReadTransaction != null)
                {
                    try
                    {
                        ReadTransaction.Rollback();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, "Reading Data");
                    }
                }
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            PushFocus();
            return Result;
        }

        /// <summary>
        /// Starts a fresh token for the real output. PageNumber is one below StartNumber because
        /// PrintLedger increments it before drawing, so StartNumber 5 puts 5 on the first page. The
        /// Print and PDF radio boxes pick the target, and preview is used otherwise.
        /// </summary>
        public bool PrintLedgers(PrintDialog printDialog)
        {
            bool Result = false;
            try
            {
                Token.ResetAll(new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight));
                Token.PageNumber = ((int)StartNumber.Amount) - 1;
                LedgerPrinter P = new LedgerPrinter(TotalPages, new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight), this);

                if ((bool)Print.IsChecked)
                {
                    printDialog.PrintDocument(P, "Print Ledger");
                }
                else if ((bool)PDF.IsChecked)
                {
                    PrintToPDF(printDialog, P);
                }
                else
                {
                    PreviewGraphical(P);
                }
                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            return Result;
        }

        /// <summary>
        /// Reads the page setup stored under "PDF" into the dialog, prints through it, and then
        /// reports that the output was saved as PDF.
        /// </summary>
        public void PrintToPDF(PrintDialog printDialog, LedgerPrinter LP)
        {            
            Printer.ReadPageSetup(printDialog, "PDF");
            printDialog.PrintDocument(LP, "Print Ledger");
            AlertBox.MessageBoxEx("Saved output as PDF file.", "Print Ledger", MessageBoxButton.OK, MessageBoxImage.Information);                                               
        }

        /// <summary>
        /// Writes the document to an XPS file in the data folder, deleting any older file first. It
        /// closes the package, reopens it read-only for the preview window, and closes it after the
        /// modal viewer returns or on error.
        /// </summary>
        public void PreviewGraphical(LedgerPrinter LP)
        {
            XpsDocument Doc = null;
            try
            {
                Printer.CheckDataPath();
                string filename = Settings.Global.DataPath + "\\" + Printer.XPSFileName;

                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                Doc = new XpsDocument(filename, FileAccess.ReadWrite);
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(Doc);

                writer.Write(LP);
                // The write must be closed before the read-only reopen, because the same file is
                // opened twice.
                Doc.Close();
                Doc = null;
                Doc = new XpsDocument(filename, FileAccess.Read);
                // The package stays open while the viewer loads its pages; finally closes it.
                FixedDocumentSequence Seq = Doc.GetFixedDocumentSequence();

                PrintPreview viewer = new PrintPreview();
                viewer.Document = Seq;
                viewer.Owner = this;
                viewer.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Print");
            }
            finally
            {
                if (Doc != null)
                {
                    Doc.Close();
                    Doc = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds Ledger for one account from the finance table in TRANSORT order. Each
        /// transaction becomes a main row with the first matching narration. If sundries are on and
        /// the line's OACCOUNT is 0, each other line of the same transaction follows as an "S" row.
        /// With IsPageCount the particulars text is left empty. It returns false after showing an
        /// error on any failure.
        /// </summary>
        public bool BuildLedger(int ID, bool IsPageCount = false)
        {
            bool Result = false;
            DataTable Transactions = null, Narrations = null, SundryRows = null;
            SqlConnection Connection = null;
            try
            {
                Ledger.Rows.Clear();
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("", Connection);

                string Sql = "SELECT FINTRANS, TRANS, DOCUMENT, DATE, NUMBER, " 
                          + (IsPageCount ? "''" : "ONEX.GETPARTICULARSEX (TRANS, ACCOUNT, OACCOUNT, DOCUMENT)")  + " AS NAME, OACCOUNT, DEBIT, CREDIT FROM ONEX." + Finance + " WHERE ACCOUNT = " 
                          + ID.ToString() + " ORDER BY TRANSORT;";

                Command.CommandText = Sql;
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                DataSet Data = new DataSet();
                Adapter.Fill(Data, "T");
                Transactions = Data.Tables["T"];

                if ((bool)PrintNarration.IsChecked)
                {
                    Sql = "SELECT N.TRANS, N.NARRATION FROM ONEX." + Narration + " AS N INNER JOIN (SELECT DISTINCT TRANS FROM ONEX." + Finance + " WHERE ACCOUNT = " + ID.ToString() + ") AS F ON N.TRANS = F.TRANS;";
                    Command.CommandText = Sql;
                    SqlDataAdapter NarrationAdapter = new SqlDataAdapter(Command);
                    Data = new DataSet();
                    NarrationAdapter.Fill(Data, "T");
                    Narrations = Data.Tables["T"];
                }

                // Sundry lines are every finance line of the account's split transactions
                // (OACCOUNT = 0), including the account's own line, which the loop below skips.
                if ((bool)Sundries.IsChecked)
                {
                    Sql = "SELECT F.FINTRANS, F.TRANS, F.ACCOUNT, ONEX.GETACCOUNT(F.ACCOUNT) AS NAME, F.DEBIT, F.CREDIT FROM ONEX." + Finance + " AS F INNER JOIN (SELECT DISTINCT "
                          + "TRANS FROM ONEX." + Finance + " WHERE ACCOUNT = " + ID.ToString() + " AND OACCOUNT = 0) AS T ON T.TRANS = F.TRANS;";

                    Command.CommandText = Sql;
                    SqlDataAdapter SundriesAdapter = new SqlDataAdapter(Command);
                    Data = new DataSet();
                    SundriesAdapter.Fill(Data, "T");
                    SundryRows = Data.Tables["T"];
                }

                foreach (DataRow T in Transactions.Rows)
                {
                    int FinID = (int)T["FINTRANS"];
                    int TransactionID = (int)T["TRANS"];
                    int OtherAccountID = (int)T["OACCOUNT"];
                    DataRow R = GetNewRow();

                    R["DATE"] = T["DATE"];
                    // TYPE is the short document type taken from the DOCUMENT number.
                    R["TYPE"] = Document.GetDocument((int)T["DOCUMENT"]).DType;
                    R["NUMBER"] = T["NUMBER"];
                    R["NAME"] = T["NAME"];
                    R["DEBIT"] = T["DEBIT"];
                    R["CREDIT"] = T["CREDIT"];

                    if ((bool)PrintNarration.IsChecked)
                    {
                        // Linear search per transaction; only the first narration with that TRANS
                        // is used.
                        foreach (DataRow N in Narrations.Rows)
                        {
                            if ((int)N["TRANS"] == TransactionID)
                            {
                                R["NARRATION"] = N["NARRATION"];
                                break;
                            }
                        }
                    }

                    if (OtherAccountID == 0 && (bool)Sundries.IsChecked)
                    {
                        foreach (DataRow S in SundryRows.Rows)
                        {
                            if ((int)S["TRANS"] == TransactionID && (int)S["FINTRANS"] != FinID)
                            {
                                DataRow SubRow = GetNewRow();
                                SubRow["ROWTYPE"] = "S";
                                SubRow["NAME"] = S["NAME"];
                                SubRow["DEBIT"] = S["DEBIT"];
                                SubRow["CREDIT"] = S["CREDIT"];
                            }
                        }
                    }
                }

                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Result;
        }

        /// <summary>
        /// Draws one page of the current account and resumes after the last row marked printed. It
        /// raises both page counters and draws the header. The first page shows the opening
        /// balance; later pages show "Balance b/f" unless sundries are on. Rows are added while
        /// they fit above BodyEnd, then the matching page footer is drawn.
        /// </summary>
        public void PrintLedger()
        {
            FormattedText T = null;
            double CurrentY = BodyBegin;
            
            Token.PageNumber++;
            Token.LedgerPageNumber++;
            PrintHeader();
            decimal x;
            if (!Token.Started)
            {
                CurrentY += PrintHelper.RowSpace;
                T = PrintHelper.GetFormattedText("Opening Balance", 0, null, IsBold, false, FlowDirection.LeftToRight);
                Token.dc.DrawText(T, new Point(PartLeft, CurrentY));
                // A positive balance goes in the debit column; zero or negative goes in the credit
                // column as its absolute value, so zero prints as 0 under credit.
                if (Token.Balance > 0)
                {
                    T = PrintHelper.GetFormattedText(Token.Balance.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                    Token.dc.DrawText(T, new Point(DebitLeft + AmountWidth - T.Width, CurrentY));
                }
                else
                {
                    x = Math.Abs(Token.Balance);
                    T = PrintHelper.GetFormattedText(x.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                    Token.dc.DrawText(T, new Point(CreditLeft + AmountWidth - T.Width, CurrentY));
                }
                
                CurrentY += MainRowHeight;
                Token.Started = true;
            }
            else if (Sundries.IsChecked == false)
            {
                CurrentY += PrintHelper.RowSpace;
                T = PrintHelper.GetFormattedText("Balance b/f", 0, null, IsBold, false, FlowDirection.LeftToRight);
                Token.dc.DrawText(T, new Point(PartLeft, CurrentY));
                if (Token.Balance > 0)
                {
                    T = PrintHelper.GetFormattedText(Token.Balance.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                    Token.dc.DrawText(T, new Point(DebitLeft + AmountWidth - T.Width, CurrentY));
                }
                else
                {
                    x = Math.Abs(Token.Balance);
                    T = PrintHelper.GetFormattedText(x.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                    Token.dc.DrawText(T, new Point(CreditLeft + AmountWidth - T.Width, CurrentY));
                }
                CurrentY += MainRowHeight;
            }

            if (Ledger.Rows.Count > 0)
            {
                // Rows are printed strictly in order, so the first row not marked "Y" is where
                // this page resumes.
                int Index = 0;
                for (int i = 0; i < Ledger.Rows.Count; i++)
                {
                    if ((string)Ledger.Rows[i]["PRINTED"] != "Y")
                    {
                        break;
                    }
                    Index++;
                }

                double ExtraHeight = 0;
                for (int i = Index; i < Ledger.Rows.Count; i++)
                {
                    DataRow R = Ledger.Rows[i];
                    string Nar = R["NARRATION"] != DBNull.Value ? (string)R["NARRATION"] : "";
                    if ((string)R["ROWTYPE"] == "M")
                    {
                        // The space needed is the row, its narration and one more row held back
                        // for the balance line at the bottom. With RowSpace 4, row height 16 and
                        // narration 32 that is 4+16+32+4+16 = 72, and the row moves to the next
                        // page if CurrentY + 72 passes BodyEnd.
                        ExtraHeight = PrintHelper.RowSpace + MainRowHeight + NarrationHeight(Nar);
                        ExtraHeight += (PrintHelper.RowSpace + MainRowHeight);

                        if (CurrentY + ExtraHeight > BodyEnd && i > Index)
                            break;

                        CurrentY = PrintMainRow(R, CurrentY);

                        if (!string.IsNullOrEmpty(Nar))
                        {
                            CurrentY = PrintNarText(Nar, CurrentY);
                        }
                        R["PRINTED"] = "Y";
                        // Finished is set only when the last row of the whole table is printed. If
                        // a page breaks before that, the loop in PrintAsync and the paginator call
                        // again. A row taller than the body is still printed when it is first on
                        // its page, so every page makes progress.
                        Token.Finished = IsLastRow(i);
                    }
                    else
                    {
                        // A sundry row needs its own height plus the same held-back row for the
                        // bottom balance line.
                        ExtraHeight = PrintHelper.RowSpace + SundryRowHeight;
                        ExtraHeight += (PrintHelper.RowSpace + MainRowHeight);

                        if (CurrentY + ExtraHeight > BodyEnd && i > Index)
                            break;

                        CurrentY = PrintSundryRow(R, CurrentY);
                        R["PRINTED"] = "Y";
                        Token.Finished = IsLastRow(i);
                    }
                }
            }
            else
            {
                // An account with no rows finishes on one page holding only its opening balance
                // and footer.
                Token.Finished = true;
            }

            if (Sundries.IsChecked == false)
            {
                PrintPageFooter();
            }
            else
            {
                PrintSundriesPageFooter();
            }
        }
        /// <summary>
        /// True when i is the index of the last row in Ledger.
        /// </summary>
        public bool IsLastRow(int i)
        {
            return (i >= Ledger.Rows.Count - 1);
        }
        /// <summary>
        /// Draws the balance on the side opposite its sign so the page balances. A credit balance
        /// goes under debit and a debit balance under credit, and the amount is added to that
        /// total. For debits 500 (opening 300 plus 200), credits 150 and balance 350, c/d 350 goes
        /// under credit and both totals read 500. After the footer the totals are reseeded with the
        /// carried balance for the next page's b/f line.
        /// </summary>
        public void PrintPageFooter()
        {
            double CurrentY = this.BodyEnd - this.MainRowHeight;
            
            FormattedText T = PrintHelper.GetFormattedText(Token.Finished ? "Closing Balance" : "Balance c/d", 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(PartLeft, CurrentY));
            
            if (Token.Balance <= 0)
            {
                T = PrintHelper.GetFormattedText(Math.Abs(Token.Balance).ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                Token.dc.DrawText(T, new Point(DebitLeft + AmountWidth - T.Width, CurrentY));
                Token.DebitTotal += Math.Abs(Token.Balance);
            }
            else
            {                
                T = PrintHelper.GetFormattedText(Token.Balance.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                Token.dc.DrawText(T, new Point(CreditLeft + AmountWidth - T.Width, CurrentY));
                Token.CreditTotal += Math.Abs(Token.Balance);
            }
            
            PrintFooter();

            if (Token.Balance > 0)
            {
                Token.DebitTotal = Token.Balance;
                Token.CreditTotal = 0;
            }
            else
            {
                Token.CreditTotal = Math.Abs(Token.Balance);
                Token.DebitTotal = 0;
            }
        }
        /// <summary>
        /// With sundries on, only the last page gets a closing balance. Totals are not reseeded, so
        /// each page's footer shows the running totals from the opening balance up to that page.
        /// </summary>
        public void PrintSundriesPageFooter()
        {
            FormattedText T = null;
            double CurrentY = this.BodyEnd - this.MainRowHeight;
           
            if (Token.Finished)
            {
                T = PrintHelper.GetFormattedText("Closing Balance", 0, null, IsBold, false, FlowDirection.LeftToRight);
                Token.dc.DrawText(T, new Point(PartLeft, CurrentY));
                if (Token.Balance <= 0)
                {
                    T = PrintHelper.GetFormattedText(Math.Abs(Token.Balance).ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                    Token.dc.DrawText(T, new Point(DebitLeft + AmountWidth - T.Width, CurrentY));
                    Token.DebitTotal += Math.Abs(Token.Balance);
                }
                else
                {
                    T = PrintHelper.GetFormattedText(Token.Balance.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                    Token.dc.DrawText(T, new Point(CreditLeft + AmountWidth - T.Width, CurrentY));
                    Token.CreditTotal += Math.Abs(Token.Balance);
                }
            }
            PrintFooter();
        }
        /// <summary>
        /// Draws date, type, number and particulars, then any non-zero debit and credit,
        /// right-aligned in their columns. Debits raise Balance and credits lower it, and each is
        /// added to its page total. Null amounts count as zero. It returns the y below the row.
        /// </summary>
        public double PrintMainRow(DataRow R, double Y)
        {
            Y += PrintHelper.RowSpace;

            FormattedText T = PrintHelper.GetFormattedText(((DateTime)R["DATE"]).ToString(Settings.Global.DateFormatString), 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(DateLeft, Y));

            T = PrintHelper.GetFormattedText((string)R["TYPE"], 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(TypeLeft, Y));

            T = PrintHelper.GetFormattedText((string)R["NUMBER"], 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(NumberLeft, Y));

            T = PrintHelper.GetFormattedText((string)R["NAME"], 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(PartLeft, Y));
            decimal Money = R["DEBIT"] != DBNull.Value ? (decimal)R["DEBIT"] : 0;

            if (Money > 0)
            {
                T = PrintHelper.GetFormattedText(Money.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                Token.dc.DrawText(T, new Point(DebitLeft + AmountWidth - T.Width, Y));
                Token.Balance += Money;
                Token.DebitTotal += Money;
            }

            Money = R["CREDIT"] != DBNull.Value ? (decimal)R["CREDIT"] : 0;

            if (Money > 0)
            {
                T = PrintHelper.GetFormattedText(Money.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
                Token.dc.DrawText(T, new Point(CreditLeft + AmountWidth - T.Width, Y));
                Token.Balance -= Money;
                Token.CreditTotal += Money;
            }
            Y += MainRowHeight;
            return Y;
        }

        /// <summary>
        /// Draws a sundry line lighter and not bold. The account name is clipped to the name part
        /// and one row height, and the amount is right-aligned in the part-B column with a Dr or Cr
        /// suffix. A zero debit falls back to the credit; if both are zero it shows 0 Dr. Balance
        /// and totals are left unchanged.
        /// </summary>
        public double PrintSundryRow(DataRow R, double Y)
        {
            Y += PrintHelper.RowSpace;

            FormattedText T = PrintHelper.GetFormattedText((string)R["NAME"], 0, null, false, false, FlowDirection.LeftToRight);
            T.MaxTextWidth = PartAWidth;
            T.MaxTextHeight = SundryRowHeight;

            // The opacity pushed here stays on for both texts and is removed by the Pop below.
            Token.dc.PushOpacity(PrintHelper.LighterText);
            Token.dc.DrawText(T, new Point(PartALeft, Y));
            string Side = " Dr";
            decimal Number = R["DEBIT"] != DBNull.Value ? (decimal)R["DEBIT"] : 0;
            if (Number == 0)
            {
                Number = R["CREDIT"] != DBNull.Value ? (decimal)R["CREDIT"] : 0;
                if (Number > 0) { Side = " Cr"; }
            }

            T = PrintHelper.GetFormattedText(Number.ToString(Settings.Global.NumberFormat) + Side, 0, null, false, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(PartBLeft + PartBWidth - T.Width, Y));

            Token.dc.Pop();
            Y += SundryRowHeight;

            return Y;
        }

        /// <summary>
        /// Wraps the narration to the particulars width, caps it at NarMaxHeight and draws it
        /// lighter. NarrationHeight measures with the same settings, so the space held back matches
        /// what is drawn.
        /// </summary>
        public double PrintNarText(string NarText, double Y)
        {
            FormattedText T = PrintHelper.GetFormattedText(NarText, 0, null, false, false, FlowDirection.LeftToRight);
            T.MaxTextWidth = PartWidth;
            T.MaxTextHeight = NarMaxHeight;
            Token.dc.PushOpacity(PrintHelper.LighterText);
            Token.dc.DrawText(T, new Point(PartLeft, Y));

            Token.dc.Pop();
            Y += T.Height;

            return Y;
        }

        /// <summary>
        /// Draws company name, address, ledger name, period and right-aligned page number, then a
        /// rule, the column headings and another rule. The top margin reuses LeftMargin. When
        /// IsBodyBegin is true it also records the row heights and BodyBegin, and GetWidthsAsync
        /// must have run first.
        /// </summary>
        public void PrintHeader(bool IsBodyBegin = false)
        {
            double XPos = this.LeftMargin, YPos = this.LeftMargin;

            // Company Name, Address
            FormattedText T = PrintHelper.GetFormattedText(this.CompanyName, PrintHelper.LargeFontSize, null, false, false, FlowDirection.LeftToRight, false, true);
            Token.dc.DrawText(T, new Point(XPos, YPos));
            YPos += T.Height;

            T = PrintHelper.GetFormattedText(this.CompanyAddress, PrintHelper.SmallFontSize, null, false, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(XPos, YPos));
            YPos += T.Height;
            
            T = PrintHelper.GetFormattedText("Ledger : " + Token.AccountName, PrintHelper.MediumFontSize, null, false, false, FlowDirection.LeftToRight, true);
            Token.dc.DrawText(T, new Point(XPos, YPos));
            YPos += T.Height;

            T = PrintHelper.GetFormattedText("Period : " + this.Period, 0, null, false, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(XPos, YPos));

            T = PrintHelper.GetFormattedText("Page Number : " + Token.PageNumber.ToString(), 0, null, false, false, FlowDirection.LeftToRight);
            // Right-aligned against the right margin using the measured text width.
            Token.dc.DrawText(T, new Point(Token.PageSize.Width - RightMargin - T.Width, YPos));
            YPos += T.Height;
            YPos = PrintLine(YPos);
            YPos += PrintHelper.RowSpace;

            XPos = LeftMargin;
            T = PrintHelper.GetFormattedText("DATE", 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(XPos, YPos));
            XPos += DateWidth + PrintHelper.ColumnSpace;

            T = PrintHelper.GetFormattedText("TYP", 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(XPos, YPos));
            XPos += TypeWidth + PrintHelper.ColumnSpace;

            T = PrintHelper.GetFormattedText("NUMBER", 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(XPos, YPos));
            XPos += NumberWidth + PrintHelper.ColumnSpace;

            T = PrintHelper.GetFormattedText("PARTICULARS", 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(XPos, YPos));
            if (IsBodyBegin)
            {
                MainRowHeight = T.Height;
                T = PrintHelper.GetFormattedText("PARTICULARS", 0, null, false, false, FlowDirection.LeftToRight);
                SundryRowHeight = T.Height;
            }
            XPos += PartWidth + PrintHelper.ColumnSpace;

            T = PrintHelper.GetFormattedText("DEBIT", 0, null, IsBold, false, FlowDirection.LeftToRight);
            // Amount headings are right-aligned to the column's right edge, like the amounts under
            // them.
            Token.dc.DrawText(T, new Point(XPos + AmountWidth - T.Width, YPos));
            XPos += AmountWidth + PrintHelper.ColumnSpace;
            
            T = PrintHelper.GetFormattedText("CREDIT", 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(XPos + AmountWidth - T.Width, YPos));

            YPos += T.Height;
            YPos = PrintLine(YPos);
            if (IsBodyBegin)
            {
                BodyBegin = YPos;
            }
        }

        /// <summary>
        /// Moves down by RowSpace, draws a one-unit black rule from margin to margin and returns
        /// the rule's y.
        /// </summary>
        public double PrintLine(double Y)
        {
            Pen P = new Pen(Brushes.Black, 1);
            Y += PrintHelper.RowSpace;
            Token.dc.DrawLine(P, new Point(LeftMargin, Y), new Point(Token.PageSize.Width - RightMargin, Y));
            return Y;
        }

        /// <summary>
        /// Draws a rule, the page's debit and credit totals, another rule, and the account name
        /// with "Page n / total". With IsBodyEnd it is laid out from y 0 only to measure its
        /// height. BodyEnd then becomes page height minus LeftMargin minus that height; a 1056
        /// page, margin 48 and footer height 80 give 928. Otherwise it is drawn starting at
        /// BodyEnd.
        /// </summary>
        public double PrintFooter(bool IsBodyEnd = false)
        {
            double Y;
            if (IsBodyEnd)
            {
                Y = 0;
            }
            else
            {
                Y = this.BodyEnd;
            }
            Y = PrintLine(Y);

            Y += PrintHelper.RowSpace;
            FormattedText T = PrintHelper.GetFormattedText("T O T A L", 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(PartLeft, Y));

            T = PrintHelper.GetFormattedText(Token.DebitTotal.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(DebitLeft + AmountWidth - T.Width, Y));

            T = PrintHelper.GetFormattedText(Token.CreditTotal.ToString(Settings.Global.NumberFormat), 0, null, IsBold, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(CreditLeft + AmountWidth - T.Width, Y));

            Y += MainRowHeight;
            Y = PrintLine(Y);

            Y += PrintHelper.RowSpace;
            T = PrintHelper.GetFormattedText(Token.AccountName, PrintHelper.TinyFontSize, null, false, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(LeftMargin, Y));

            T = PrintHelper.GetFormattedText("Page " + Token.LedgerPageNumber.ToString() + " / " + Token.LedgerTotal.ToString(), PrintHelper.TinyFontSize, null, false, false, FlowDirection.LeftToRight);
            Token.dc.DrawText(T, new Point(Token.PageSize.Width - RightMargin - T.Width, Y));
            Y += T.Height;

            if (IsBodyEnd)
            {
                this.BodyEnd = Token.PageSize.Height - LeftMargin - Y;
            }
            return Y;
        }

        /// <summary>
        /// Returns 0 for an empty narration; otherwise the height of the text wrapped to the
        /// particulars width and capped at NarMaxHeight.
        /// </summary>
        public double NarrationHeight(string NarText)
        {
            double NarHeight = 0;
            if (!string.IsNullOrEmpty(NarText))
            {
                FormattedText T = PrintHelper.GetFormattedText(NarText, 0, null, false, false, FlowDirection.LeftToRight);
                T.MaxTextWidth = PartWidth;
                T.MaxTextHeight = NarMaxHeight;
                NarHeight = T.Height;
            }
            return NarHeight;
        }

        /// <summary>
        /// Draws the output page for a zero-based index, which is made 1-based to match the page
        /// ranges. On the first page of an account's range it rebuilds Ledger with real particulars
        /// and resets Token from that account's row. Later pages continue from the PRINTED flags
        /// and Token totals left by the previous call, so pages must be drawn in ascending order.
        /// </summary>
        public void GetPage(LedgerPrinter LP, int PageNumber, DrawingContext dc)
        {            
            PageNumber ++;
            foreach (DataRow R in ACCOUNT.Rows)
            {
                int StartPage = (int)R["STARTPAGE"];
                int EndPage = (int)R["ENDPAGE"];

                if(StartPage <= PageNumber && EndPage >= PageNumber)
                {
                    if (StartPage == PageNumber)
                    {
                        bool Result = BuildLedger((int)R["ACCOUNT"]);
                        if (Result)
                        {
                            Token.Reset();
                            Token.AccountName = (string)R["NAME"];
                            Token.Balance = (decimal)R["BALANCE"];
                            Token.LedgerTotal = (int)R["PAGES"];
                            if (Token.Balance > 0)
                            {
                                Token.DebitTotal = Token.Balance;
                            }
                            else
                            {
                                Token.CreditTotal = Math.Abs(Token.Balance);
                            }
                        }
                        else
                        {
                            // A failed rebuild stops the page instead of drawing stale rows left
                            // from the previous account.
                            throw new DorlenoException("Could not print Ledger !");
                        }
                    }
                    break;
                }
            }
            Token.dc = dc;
            PrintLedger();
        }
    }
}
