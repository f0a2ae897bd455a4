/*
 * Maintains budgets or estimates in a window with two linked grids. BudgetGrid browses
 * ONEX.BUDGETS, and BAMGrid shows the dated amounts of whichever budget row is current; those
 * amounts are reloaded into the shared table T through BudgetGrid's after-paint hook. Three hidden
 * panels (BudgetBorder, AmountBorder and AccountBorder) edit a budget's header, add amount periods
 * and attach accounts. Each action opens its panel after EnablePanel(false), and a save, cancel or
 * exit closes it through EnablePanel(true), which clears the form. Writes go through stored
 * procedures that take the operator and session, and afterwards the grids are repositioned or
 * repainted so both views stay in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleno.Accounts;

namespace Dorleno.OtherReports
{
    public partial class Budgets : Window
    {
        private int BudgetId = 0;
        /// <summary>
        /// Name of the current budget, used only in captions and confirmation prompts.
        /// </summary>
        private string BudName = "";
        private bool NewBudget = false;
        /// <summary>
        /// Side codes in the same order as the Side combo's items. Save_Budget turns a combo index
        /// into a code, and Edit_Budget turns a stored code back into an index; for example, the
        /// default index 1 saves "M".
        /// </summary>
        private string[] Sides = new string[] { "D", "M", "C", "N" };

        /// <summary>
        /// Items of the Documents combo, built in Window_Loaded. The combo index refers to a
        /// position in this list, while the entry's ID is the value that gets stored.
        /// </summary>
        private ObservableCollection<Document> DocumentList = new ObservableCollection<Document>();
        /// <summary>
        /// Accounts attached to the current budget. The list is bound to ACList and refilled by
        /// GetAccounts.
        /// </summary>
        private ObservableCollection<GeneralClass> AccountList = new ObservableCollection<GeneralClass>();

        /// <summary>
        /// In-memory source for BAMGrid. Its columns are defined once in Window_Loaded, and
        /// AfterPaint replaces its rows whenever the budget row is repainted. It must exist before
        /// AmountStartGrid binds it.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Stays false until Window_Loaded finishes, so selection changes made during setup skip
        /// TChanged's locking of the Side combo.
        /// </summary>
        private bool Started = false;

        public Budgets()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Fills the Documents list and builds the columns of T, then starts the amount grid before
        /// the budget grid. BudgetGrid.Start can paint and call AfterPaint, which fills T and
        /// resets BAMGrid, so both must already be in place.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FullYear.Content = "For all the Months of the Financial Year : " + Settings.StartDate.Value.ToString(Settings.Global.DateFormatString) + " to " + Settings.EndDate.Value.ToString(Settings.Global.DateFormatString);
                foreach (Document V in Settings.Documents)
                {
                    // Keeps stored document types with an ID of 9 or less, except ID 3, and copies
                    // only their ID and name.
                    if (V.ID != 3 && V.ID <= 9)
                    {
                        DocumentList.Add(new Document() { ID = V.ID, Name = V.Name });
                    }
                }
                // Three extra entries that are not in Settings.Documents. "All Documents" (ID 0)
                // is added last so that the Count - 1 index below selects it by default.
                DocumentList.Add(new Document() { ID = 100, Name = "Purchases Including Dr/Cr Notes ( for Vendors )" });
                DocumentList.Add(new Document() { ID = 101, Name = "Sales Including Dr/Cr Notes ( for Customers )" });
                DocumentList.Add(new Document() { ID = 0, Name = "All Documents" });
                Documents.ItemsSource = DocumentList;
                Documents.SelectedIndex = DocumentList.Count - 1;
                // Index 1 is "M" in Sides.
                Side.SelectedIndex = 1;
                // Column names and types must match what AfterPaint copies from ONEX.BAMOUNT;
                // AfterPaint always writes NAME as an empty string.
                T = new();
                DataColumn c;
                c = new();
                c.DataType = typeof(string);
                c.ColumnName = "NAME";
                T.Columns.Add(c);
                c = new();
                c.DataType = typeof(int);
                c.ColumnName = "ID";
                T.Columns.Add(c);
                c = new();
                c.DataType = typeof(DateTime);
                c.ColumnName = "SDATE";
                T.Columns.Add(c);
                c = new();
                c.DataType = typeof(DateTime);
                c.ColumnName = "EDATE";
                T.Columns.Add(c);
                c = new();
                c.DataType = typeof(decimal);
                c.ColumnName = "AMOUNT";
                T.Columns.Add(c);
                ACList.ItemsSource = AccountList;
                AmountStartGrid();
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Runs even if setup above threw, so the form starts reset with every panel hidden.
            // Started is set only after this reset.
            EnablePanel(true);
            Started = true;
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) => Close();

        private void PushFocus() => BudgetGrid.Focus();

        /// <summary>
        /// Defines the budget list over ONEX.BUDGETS: visible name and group columns, plus hidden
        /// ACCOUNTGROUP and ID columns that the actions read from the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;
            Col = new(DGridColumnType.TextBox, BudgetGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.FillGrid = true;
            BudgetGrid.Columns.Add(Col);
            Col = new(DGridColumnType.TextBox, BudgetGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Account Group";
            Col.Footer = "";
            Col.FieldName = "GNAME";
            // Computed column: the grid selects this SQL expression aliased as GNAME.
            // Settings.AccountGrouping decides which argument slot receives ACCOUNTGROUP. For "B"
            // the text becomes ONEX.GETACCOUNTGROUP ('B', ACCOUNTGROUP ,0) AS GNAME; for any other
            // value, 0 and ACCOUNTGROUP swap places.
            Col.Function = "ONEX.GETACCOUNTGROUP ('" + Settings.AccountGrouping + "', " + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "0") + " ," + (Settings.AccountGrouping != "B" ? "ACCOUNTGROUP" : "0") + ") AS GNAME";
            BudgetGrid.Columns.Add(Col);
            Col = new(DGridColumnType.TextBox, BudgetGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "AG";
            Col.Footer = "";
            // Hidden, but AfterPaint reads it to decide whether AButton is enabled.
            Col.FieldName = "ACCOUNTGROUP";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            BudgetGrid.Columns.Add(Col);
            Col = new(DGridColumnType.TextBox, BudgetGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // Hidden key that the actions read with GetCurrentFieldValue("ID"), and that
            // RepositionNew uses to find a newly saved row.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            BudgetGrid.Columns.Add(Col);
            BudgetGrid.BrowseData = new SQLBrowse(BudgetGrid, ConnectionString.Database, "ONEX.BUDGETS");
            // Every repaint of the budget list reloads the amounts of the current row, so BAMGrid
            // follows the cursor.
            BudgetGrid.AfterPaintAction = new DGridAfterPaintAction(BudgetAfterPaint);
            BudgetGrid.Start();
        }

        /// <summary>
        /// In full-year mode the date range is hidden and the amount becomes a total, which
        /// Save_Period spreads over the financial year. Period mode shows From and To for a single
        /// range.
        /// </summary>
        private void Radio_Clicked(object sender, RoutedEventArgs e)
        {
            if (FullYear.IsChecked.Value)
            {
                PCaption.Visibility = Visibility.Collapsed;
                PPanel.Visibility = Visibility.Collapsed;
                ACaption.Text = "Total Amount";
            }
            else
            {
                PCaption.Visibility = Visibility.Visible;
                PPanel.Visibility = Visibility.Visible;
                ACaption.Text = "Amount";
            }
        }

        private void Transaction_Changed(object sender, SelectionChangedEventArgs e) => TChanged();

        /// <summary>
        /// Locks the Side combo for two fixed positions of the Documents list: index 8 forces Side
        /// index 3 ("N") and index 9 forces index 1 ("M"). These positions are the ID 100 and 101
        /// entries only when exactly eight stored documents passed the filter in Window_Loaded.
        /// </summary>
        private void TChanged()
        {
            if (Started)
            {
                if (Documents.SelectedIndex == 8 || Documents.SelectedIndex == 9)
                {
                    if (Documents.SelectedIndex == 8)
                    {
                        Side.SelectedIndex = 3;
                    }
                    else
                    {
                        Side.SelectedIndex = 1;
                    }
                    Side.IsEnabled = false;
                }
                else
                {
                    Side.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// With true, clears every field of all three panels, hides them and re-enables EditGrid,
        /// and also resets BudgetId, BudName and NewBudget. With false, it only disables EditGrid,
        /// and the caller then shows the panel it needs.
        /// </summary>
        private void EnablePanel(bool enable)
        {
            EditGrid.IsEnabled = enable;
            if (enable)
            {
                BudgetId = 0;
                BudName = "";
                NewBudget = false;
                Budget.Text = "";
                Groups.ResetData();
                // Changing the index raises Transaction_Changed. After load, selecting the All
                // Documents entry this way re-enables the Side combo.
                Documents.SelectedIndex = DocumentList.Count - 1;
                Side.SelectedIndex = 1;
                Amount.OriginalAmount = decimal.Zero;
                AccountList.Clear();
                SPeriod.IsChecked = true;
                Amount.OriginalAmount = decimal.Zero;
                // Both dates start on the first day of the year, which gives a one-day range by
                // default.
                From.Date = Settings.StartDate;
                To.Date = Settings.StartDate;
                BudgetBorder.Visibility = Visibility.Collapsed;
                AmountBorder.Visibility = Visibility.Collapsed;
                AccountBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Opens the header panel for a new budget. NewBudget makes Save_Budget take the key
        /// returned by the procedure and reposition the grid to it.
        /// </summary>
        private void New_Budget(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                EnablePanel(false);
                BudgetBorder.Visibility = Visibility.Visible;
                BCaption.Text = "New Budget or Estimate";
                NewBudget = true;
                Budget.Focus();
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Reloads the current budget row by its key, then maps the stored DOCUMENT ID to a combo
        /// position and the stored SIDE code to an index through Sides. It then loads the account
        /// group and opens the header panel. If the row is no longer there, it resets the form and
        /// reports the error.
        /// </summary>
        private void Edit_Budget(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BudgetGrid.HasRows())
            {
                SqlConnection Con = null;
                try
                {
                    FieldValue ID = BudgetGrid.GetCurrentFieldValue("ID");
                    if (ID.Present)
                    {
                        BudgetId = (int)ID.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Con = ConnectionString.GetConnection();
                    SqlCommand Cmd = new("SELECT * FROM ONEX.BUDGETS WHERE ID = @ID;", Con);
                    Cmd.Parameters.AddWithValue("@ID", BudgetId);
                    DataSet DS = new();
                    SqlDataAdapter SA = new(Cmd);
                    SA.Fill(DS, "T");
                    // This local T hides the field T, so the table bound to BAMGrid is left
                    // untouched.
                    DataTable T = DS.Tables["T"];
                    if (T.Rows.Count == 1)
                    {
                        Budget.Text = (string)T.Rows[0]["NAME"];
                        // Searched by ID rather than used as an index, because list positions
                        // depend on how many stored documents passed the filter.
                        int Doc = (int)(T.Rows[0]["DOCUMENT"]);
                        for (int i = 0; i < DocumentList.Count; i++)
                        {
                            if (DocumentList[i].ID == Doc)
                            {
                                Documents.SelectedIndex = i;
                                break;
                            }
                        }
                        string S = (string)T.Rows[0]["SIDE"];
                        for (int i = 0; i < DocumentList.Count; i++)
                        {
                            if (Sides[i] == S)
                            {
                                Side.SelectedIndex = i;
                                break;
                            }
                        }
                        // Groups loads its own display from the ID assigned here.
                        Groups.ID = (int)T.Rows[0]["ACCOUNTGROUP"];
                        Groups.ReadData();
                        EnablePanel(false);
                        BudgetBorder.Visibility = Visibility.Visible;
                        BCaption.Text = "Edit Budget or Estimate";
                        Budget.Focus();
                    }
                    else
                    {
                        // Resets before throwing, so the catch below shows its message with the
                        // panels already closed.
                        EnablePanel(true);
                        throw new DorlenoException("Selected\nBudget or Estimate\nis not available now !");
                    }
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Con);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Acts only while the header panel is open. The trimmed name must not be empty.
        /// NEWEDITBUDGETS receives BudgetId together with the chosen side code, document ID and
        /// group. On success, the grid moves to the new key or refreshes in place and the panel
        /// closes. On failure, the panel stays open with focus on the name so the user can correct
        /// it.
        /// </summary>
        private void Save_Budget(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BudgetBorder.Visibility == Visibility.Visible)
            {
                bool OK = false;
                SqlConnection Con = null;
                try
                {
                    // The name passes through GetValidatedSQLText before the trim, so the
                    // emptiness check applies to the validated text.
                    string N = Utility.GetValidatedSQLText(Budget.Text).Trim();
                    if (string.IsNullOrEmpty(N))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    Con = ConnectionString.GetConnection();
                    SqlCommand Com = new("EXEC ONEX.NEWEDITBUDGETS @OPERATOR, @SESSION, @ID, @NAME, @SIDE, @DOCUMENT, @ACCOUNTGROUP, @NID OUTPUT; ", Con);
                    Com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Com.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Com.Parameters.AddWithValue("@ID", BudgetId);
                    Com.Parameters.AddWithValue("@NAME", N);
                    // Combo positions are translated into the stored side code and document ID
                    // here.
                    Com.Parameters.AddWithValue("@SIDE", Sides[Side.SelectedIndex]);
                    Com.Parameters.AddWithValue("@DOCUMENT", DocumentList[Documents.SelectedIndex].ID);
                    Com.Parameters.AddWithValue("@ACCOUNTGROUP", Groups.ID);
                    // Output parameter carrying the key that the procedure assigns; it is read
                    // only when NewBudget is set.
                    Com.Parameters.Add("@NID", SqlDbType.Int);
                    Com.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Com.ExecuteNonQuery();
                    if (NewBudget)
                    {
                        BudgetId = (int)Com.Parameters["@NID"].Value;
                    }
                    OK = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Con);
                    if (!OK)
                    {
                        Budget.Focus();
                    }
                    else
                    {
                        if (NewBudget)
                        {
                            BudgetGrid.RepositionNew(BudgetId.ToString());
                        }
                        else
                        {
                            BudgetGrid.RepositionRefresh();
                        }
                        EnablePanel(true);
                        PushFocus();
                    }
                }
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Closes the header panel without saving; the reset also discards the typed name and
        /// selections.
        /// </summary>
        private void Cancel_Budget(object sender, RoutedEventArgs e)
        {
            if (BudgetBorder.Visibility == Visibility.Visible)
            {
                EnablePanel(true);
            }
            PushFocus();
        }

        /// <summary>
        /// Makes no database call. It records the key and name of the current budget for
        /// Save_Period and the caption, then opens the amount panel.
        /// </summary>
        private void Add_Period(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BudgetGrid.HasRows())
            {
                SqlConnection Con = null;
                try
                {
                    FieldValue ID = BudgetGrid.GetCurrentFieldValue("ID");
                    if (ID.Present)
                    {
                        BudgetId = (int)ID.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    ID = BudgetGrid.GetCurrentFieldValue("NAME");
                    if (ID.Present)
                    {
                        BudName = (string)ID.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    BName.Text = "Budget or Estimate : " + BudName;
                    EnablePanel(false);
                    AmountBorder.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    EnablePanel(true);
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Con);
                }
            }
            PushFocus();
        }

        private void Delete_Period(object sender, RoutedEventArgs e)
        {
            bool OK = false;
            SqlConnection Con = null;
            if (BudgetGrid.HasRows() && BAMGrid.HasRows())
            {
                try
                {
                    DataRow R = BAMGrid.BrowseData.CurrentDataRow;
                    if (R != null)
                    {
                        int ID = (int)R["ID"];
                        if (ID > 0)
                        {
                            FieldValue F = BudgetGrid.GetCurrentFieldValue("ID");
                            if (F.Present)
                            {
                                BudgetId = (int)F.Value;
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }
                            F = BudgetGrid.GetCurrentFieldValue("NAME");
                            if (F.Present)
                            {
                                BudName = (string)F.Value;
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }
                            if (BudgetId > 0 && AlertBox.MessageBoxEx("Delete\nthe selected period and its amount from\n" + BudName + " ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                Con = ConnectionString.GetConnection();
                                SqlCommand Com = new("EXEC ONEX.ADDDELETEBAMOUNT @OPERATOR, @SESSION, @BUDGET, @ID, @ACTION, @TYPE, @T; ", Con);
                                // A CommandTimeout of 0 makes SqlCommand wait for the procedure
                                // without a time limit.
                                Com.CommandTimeout = 0;
                                Com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                Com.Parameters.AddWithValue("@SESSION", Settings.Session);
                                Com.Parameters.AddWithValue("@BUDGET", BudgetId);
                                Com.Parameters.AddWithValue("@ID", ID);
                                Com.Parameters.AddWithValue("@ACTION", "D");
                                Com.Parameters.AddWithValue("@TYPE", "P");
                                Com.Parameters.Add("@T", SqlDbType.Structured);
                                Com.Parameters["@T"].TypeName = "ONEX.GENERALTYPE";
                                Com.Parameters["@T"].Value = CommonSQL.GetGeneralTable();
                                Com.ExecuteNonQuery();
                                OK = true;
                            }
                        }
                        else
                        {
                            throw new DorlenoException("Could not read the Period !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Could not read the Period !");
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Con);
                    if (OK)
                    {
                        AfterPaint();
                    }
                }
            }
            PushFocus();
        }

        private void Save_Period(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AmountBorder.Visibility == Visibility.Visible)
            {
                bool OK = false;
                SqlConnection Con = null;
                try
                {
                    decimal Amt = Amount.Amount;
                    // Zero or negative amounts are rejected before any splitting.
                    if (Amt <= 0)
                    {
                        throw new DorlenoException("Invalid amount !");
                    }
                    List<Tuple<DateTime,DateTime,int,decimal>> D = [];
                    if (SPeriod.IsChecked.GetValueOrDefault())
                    {
                        DateTime SDate = From.Date.Value.GetJustDate();
                        DateTime EDate = To.Date.Value.GetJustDate();
                        if (SDate > EDate)
                        {
                            throw new DorlenoException("Invalid period !");
                        }
                        // Single range: the day count is inclusive, so 1 Apr to 30 Apr gives 30.
                        // The whole amount goes on this one row.
                        D.Add(new Tuple<DateTime, DateTime, int, decimal>(SDate, EDate, (int) (EDate - SDate).TotalDays + 1, Amt));
                    }
                    else
                    {
                        DateTime SD = Settings.StartDate.Value.GetJustDate();
                        DateTime ED = Settings.EndDate.Value.GetJustDate();
                        // Full year: the daily rate is the amount divided by the inclusive number
                        // of days, rounded by the global setting. For example, 36,500 over 365
                        // days gives 100 per day. A rate that rounds to 0 or below is refused.
                        decimal P = Amt / (((int) (ED - SD).TotalDays) + 1);
                        P = Rounding.GetRounded(P, Settings.Global.AmountRoundOff);
                        if (P <= 0)
                        {
                            throw new DorlenoException("Amount is too small !");
                        }
                        // RA is the amount still unassigned, SD and D2 are the first and last days
                        // of the current month's run, C counts its days, and M is the month being
                        // counted.
                        decimal RA = Amt;
                        DateTime D2 = SD;
                        int C = 0;
                        int M = SD.Month;
                        // Walks the year one day at a time. A day in month M that is not the last
                        // day extends the run. The first day of a new month closes the run at P *
                        // C. At 100 per day, reaching 1 May closes 1–30 Apr with C 30 and PA
                        // 3,000, leaves RA at 33,500, and starts a new run on 1 May with C 1.
                        for(DateTime D3 = SD; D3 <= ED; D3 = D3.AddDays(1))
                        {
                            if (M == D3.Month && D3 < ED)
                            {
                                D2 = D3;
                                C++;
                            }
                            else
                            {
                                // The last day, when still in month M, is counted before the run
                                // closes, so 31 Mar ends March's run with 31 days.
                                if (M == D3.Month && D3 == ED)
                                {
                                    D2 = D3;
                                    C++;
                                }
                                decimal PA = P * C;
                                // The final row takes whatever remains rather than P * C, so
                                // rounding of the daily rate is absorbed there and the rows sum to
                                // Amt. When P * C exceeds the remainder, the row is capped and the
                                // loop stops once RA reaches 0, so later months get no row.
                                if (PA > RA || D3 == ED)
                                {
                                    PA = RA;
                                }
                                RA = RA - PA;
                                D.Add(new Tuple<DateTime, DateTime, int, decimal>(SD, D2, C, PA));
                                // The new run begins on the day that closed the previous one.
                                SD = D3;
                                M = D3.Month;
                                D2 = D3;
                                C = 1;
                                if (RA <= 0 || D3 == ED)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    int Ser = 0;
                    DataTable T= CommonSQL.GetGeneralTable();
                    foreach (Tuple<DateTime, DateTime, int, decimal > D1 in D)
                    {
                        DataRow r = T.NewRow();
                        // SNO numbers the rows from 1 in the order the ranges were built.
                        r["SNO"] = ++Ser;
                        r["SDATE"] = D1.Item1;
                        r["EDATE"] = D1.Item2;
                        r["AMOUNT"] = D1.Item4;
                        T.Rows.Add(r);
                    }
                    Con = ConnectionString.GetConnection();
                    SqlCommand Com = new("EXEC ONEX.ADDDELETEBAMOUNT @OPERATOR, @SESSION, @BUDGET, @ID, @ACTION, @TYPE, @T; ", Con);
                    Com.CommandTimeout = 0;
                    Com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Com.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Com.Parameters.AddWithValue("@BUDGET", BudgetId);
                    Com.Parameters.AddWithValue("@ID", 0);
                    Com.Parameters.AddWithValue("@ACTION", "A");
                    // Reads the radio state at save time, not when the panel was opened.
                    Com.Parameters.AddWithValue("@TYPE", FullYear.IsChecked.Value ? "F" : "P");
                    Com.Parameters.Add("@T", SqlDbType.Structured);
                    Com.Parameters["@T"].TypeName = "ONEX.GENERALTYPE";
                    Com.Parameters["@T"].Value = T;
                    Com.ExecuteNonQuery();
                    OK = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Con);
                    // Success closes the panel and reloads BAMGrid; on failure the panel stays
                    // open with the entered values.
                    if (OK)
                    {
                        EnablePanel(true);
                        AfterPaint();
                        PushFocus();
                    }
                }
            }
            else
            {
                PushFocus();
            }
        }

        private void Cancel_Period(object sender, RoutedEventArgs e)
        {
            if (AmountBorder.Visibility == Visibility.Visible)
            {
                EnablePanel(true);
            }
            PushFocus();
        }
        
        /// <summary>
        /// Defines the amount grid over the in-memory table T. BrowseTable reads T rather than
        /// querying, so the grid shows only what AfterPaint last loaded.
        /// </summary>
        public void AmountStartGrid()
        {
            DGridColumn Col;
            Col = new(DGridColumnType.TextBox, BAMGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "From";
            Col.Footer = "";
            Col.FieldName = "SDATE";
            Col.FormatString = Settings.Global.DateFormatString;
            BAMGrid.Columns.Add(Col);
            Col = new(DGridColumnType.TextBox, BAMGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "To";
            Col.Footer = "";
            Col.FieldName = "EDATE";
            Col.FormatString = Settings.Global.DateFormatString;
            BAMGrid.Columns.Add(Col);
            Col = new(DGridColumnType.TextBox, BAMGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Amount";
            Col.FieldName = "AMOUNT";
            Col.Decimals = Settings.Global.Decimals;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            BAMGrid.Columns.Add(Col);
            Col = new(DGridColumnType.TextBox, BAMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = ".";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            BAMGrid.Columns.Add(Col);
            BAMGrid.BrowseData = new BrowseTable(BAMGrid, T);
            BAMGrid.Start();
        }

        /// <summary>
        /// Adapter with the signature AfterPaintAction expects; it ignores the grid argument.
        /// </summary>
        public void BudgetAfterPaint(DGrid Grid) => AfterPaint();

        /// <summary>
        /// Clears T first, so amounts from a previously selected budget are gone even when there
        /// are no rows or the read fails. Then it reads the current budget's key and group and
        /// loads that budget's rows from ONEX.BAMOUNT, ordered by start and end date. The finally
        /// block runs in every case: it sets AButton and redraws BAMGrid from whatever T holds.
        /// </summary>
        private void AfterPaint()
        {
            int BID = 0;
            int AGID = 0;
            T.Rows.Clear();
            SqlConnection Con = null;
            try
            {
                if (BudgetGrid.HasRows())
                {
                    FieldValue ID = BudgetGrid.GetCurrentFieldValue("ID");
                    if (ID.Present)
                    {
                        BID = (int)ID.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    ID = BudgetGrid.GetCurrentFieldValue("ACCOUNTGROUP");
                    if (ID.Present)
                    {
                        AGID = (int)ID.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // A key of 0 or less skips the query and leaves T empty.
                    if (BID > 0)
                    {
                        Con = ConnectionString.GetConnection();
                        SqlCommand Cmd = new("SELECT * FROM ONEX.BAMOUNT WHERE BUDGET = @BUDGET ORDER BY SDATE, EDATE; ", Con);
                        Cmd.Parameters.AddWithValue("@BUDGET", BID);
                        DataSet DS = new();
                        SqlDataAdapter SA = new(Cmd);
                        SA.Fill(DS, "T");
                        foreach (DataRow R in DS.Tables["T"].Rows)
                        {
                            DataRow N = T.NewRow();
                            N["ID"] = R["ID"];
                            N["SDATE"] = R["SDATE"];
                            N["EDATE"] = R["EDATE"];
                            N["AMOUNT"] = R["AMOUNT"];
                            N["NAME"] = "";
                            T.Rows.Add(N);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
                // AButton is enabled only when AGID is 0. That includes a failed read or an empty
                // list, since AGID keeps its initial 0.
                AButton.IsEnabled = AGID > 0 ? false : true;
                BAMGrid.Reset();
            }
        }

        /// <summary>
        /// Records the current budget's key and name and loads its accounts. The panel opens only
        /// if GetAccounts returns true; otherwise GetAccounts has already shown the error.
        /// </summary>
        private void Show_Accounts(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BudgetGrid.HasRows())
            {
                try
                {
                    FieldValue F = BudgetGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        BudgetId = (int) F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = BudgetGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        BudName = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if (GetAccounts())
                    {
                        EnablePanel(false);
                        AccountBorder.Visibility = Visibility.Visible;
                        ACCaption.Text = BudName;
                    }
                }
                catch (Exception ex)
                {
                    EnablePanel(true);
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Clears AccountList before querying, so after a failure the list may be empty or partly
        /// filled. Names come from ONEX.GETACCOUNT and are sorted. The first entry is selected when
        /// there is any. Any exception is shown and the method returns false.
        /// </summary>
        private bool GetAccounts()
        {
            bool OK = false;
            SqlConnection Con = null;
            try
            {
                AccountList.Clear();
                Con = ConnectionString.GetConnection();
                SqlCommand Com = new("SELECT ID, ONEX.GETACCOUNT(ACCOUNT) AS NAME FROM ONEX.BACCOUNT WHERE BUDGET = @BUDGET ORDER BY NAME;", Con);
                Com.Parameters.AddWithValue("@BUDGET", BudgetId);
                DataSet DS = new DataSet();
                SqlDataAdapter SA = new(Com);
                SA.Fill(DS, "T");
                foreach (DataRow R in DS.Tables["T"].Rows)
                {
                    AccountList.Add(new GeneralClass() { ID = (int)R["ID"], Name = (string)R["NAME"] });
                }
                if (AccountList.Count > 0)
                {
                    ACList.SelectedIndex = 0;
                }
                OK = true;
            }
            catch (Exception ex)
            {
                OK = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
            }
            return OK;
        }

        private void Account_Exit(object sender, RoutedEventArgs e)
        {
            if (AccountBorder.Visibility == Visibility.Visible)
            {
                EnablePanel(true);
            }
            PushFocus();
        }

        private void Add_Account(object sender, RoutedEventArgs e)
        {
            // Opens the account selection dialog modally with RetParams and AllowedTypes as given.
            // A cancelled dialog adds nothing.
            if (AccountBorder.Visibility == Visibility.Visible)
            {
                ReturnValue RetParams = new();
                RetParams.AllowedTypes = "CPSDRVO";
                AccountSelection F = new() { RetParams = RetParams, Owner = this };
                F.ShowDialog();
                if (!RetParams.Cancelled)
                {
                    ARAccount(RetParams.ID, "A");
                }
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Sends action "A" or "R" for BudgetId and the given ID to ADDDELETEBACCOUNT. On success
        /// it reloads the list, so ACList shows the stored state rather than a local edit.
        /// </summary>
        private bool ARAccount(int Id, string Action)
        {
            bool OK = false;
            SqlConnection Con = null;
            try
            {
                Con = ConnectionString.GetConnection();
                SqlCommand Cmd = new("EXEC ONEX.ADDDELETEBACCOUNT @OPERATOR, @SESSION, @BUDGET, @ACCOUNT, @ACTION; ", Con);
                Cmd.CommandTimeout = 0;
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@BUDGET", BudgetId);
                Cmd.Parameters.AddWithValue("@ACCOUNT", Id);
                Cmd.Parameters.AddWithValue("@ACTION", Action);
                Cmd.ExecuteNonQuery();
                OK = true;
            }
            catch (Exception ex)
            {
                OK = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
            }
            if (OK)
            {
                GetAccounts();
            }
            return OK;
        }

        private void Remove_Account(object sender, RoutedEventArgs e)
        {
            if (AccountBorder.Visibility == Visibility.Visible)
            {
                // Needs at least one account and a selection before asking for confirmation.
                if (AccountList.Count > 0)
                {
                    if (ACList.SelectedIndex >= 0)
                    {
                        // G.ID is the ID column of ONEX.BACCOUNT that GetAccounts loaded, and it
                        // is passed to ARAccount as is.
                        GeneralClass G = AccountList[ACList.SelectedIndex];
                        if (AlertBox.MessageBoxEx("Remove\n" + G.Name + "\nfrom " + BudName + " ?", "Remove Account", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            ARAccount(G.ID, "R");
                        }
                    }
                }
            }
            else
            {
                PushFocus();
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Reads the key and name from the current grid row rather than from BudgetId, then asks
        /// for confirmation by name. EditGrid is disabled while DELETEBUDGET runs. On success,
        /// RepositionDelete moves the grid off the removed row.
        /// </summary>
        private void Delete_Budget(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BudgetGrid.HasRows())
            {
                bool OK = false;
                ErrorReturnResult Result = ErrorReturnResult.NoError;
                SqlConnection Con = null;
                try
                {
                    int ID = 0;
                    string Nam = "";
                    FieldValue F = BudgetGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = BudgetGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        Nam = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if (AlertBox.MessageBoxEx("Delete\n" + Nam + "\n\nAre you sure you want to delete this Budget or Estimate ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        EnablePanel(false);
                        Con = ConnectionString.GetConnection();
                        SqlCommand Com = new("EXEC ONEX.DELETEBUDGET @OPERATOR, @SESSION, @BUDGET; ", Con);
                        Com.CommandTimeout = 0;
                        Com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Com.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Com.Parameters.AddWithValue("@BUDGET", ID);
                        Com.ExecuteNonQuery();
                        OK = true;
                    }
                }
                catch (Exception ex)
                {
                    OK = false;
                    this.Invalidate();
                    Result = ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Con);
                    // Closes the panels and re-enables the form in every outcome: deleted,
                    // declined or failed.
                    EnablePanel(true);
                    if (OK)
                    {
                        if (Result == ErrorReturnResult.NoError)
                        {
                            BudgetGrid.RepositionDelete();
                        }
                        else
                        {
                            BudgetGrid.Reset();
                        }
                    }
                }
            }
            PushFocus();
        }
    }
}
