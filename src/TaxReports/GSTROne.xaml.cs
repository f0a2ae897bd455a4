/*
 * Builds a set of GST annexure CSV files for a chosen period, state and location from a window.
 * The export click records the state, then BuildTaxMatrixAsync asks TaxMatrix to fill a report
 * table, loads it into TM sorted so that each transaction's rows sit together, loads document
 * counts into DC, and DrawReportAsync writes each annexure to its own file in a fixed order. Each
 * report method walks TM through GetNextDocument, which moves the shared Index, StartRow and
 * EndRow over one transaction at a time, and formats its lines in the shared StringBuilder SB, so
 * the reports must run one after another and never together. Per-document reports write lines as
 * each transaction is finished, while B2CS, HSN and HSNO gather totals for the whole period and
 * write them at the end.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.TaxReports
{
    public partial class GSTROne : Window
    {
        /// <summary>
        /// Name of the report table under the ONEX schema that TaxMatrix fills and
        /// BuildTaxMatrixAsync reads back; it is fixed for the lifetime of the window.
        /// </summary>
        string TableName = Utility.GetReportTableName("A");
        /// <summary>
        /// State ID captured on export and passed to TaxMatrix, so the matrix is built for the
        /// state chosen when the button was pressed, not for any later change.
        /// </summary>
        int StateId;
        /// <summary>
        /// Chosen location ID. The menu and a state change set it to zero together with the name
        /// All, and it is passed unchanged to TaxMatrix.
        /// </summary>
        public int Location;
        /// <summary>
        /// Rows of the report table ordered by TRANSORT, TRANS and SNO; every report except DOCS
        /// reads from it.
        /// </summary>
        DataTable TM;
        /// <summary>
        /// Document number ranges and counts read with TaxMatrix.DocumentCountSql; only DOCS reads
        /// it.
        /// </summary>
        DataTable DC;
        /// <summary>
        /// Period taken from the date controls when a build starts, used both for building the
        /// matrix and for naming each output file.
        /// </summary>
        DateTime FromDate, ToDate;
        /// <summary>
        /// Cursor shared by GetNextDocument and the report methods: Index is the next unread row of
        /// TM, and StartRow to EndRow is the inclusive row range of the current transaction. Each
        /// report that walks TM sets Index to zero before it starts.
        /// </summary>
        int Index, StartRow, EndRow;
        /// <summary>
        /// One builder reused for every output line of every report; each line begins with Clear,
        /// so two reports running at the same time would mix their text.
        /// </summary>
        StringBuilder SB;
        /// <summary>
        /// State looked up from StateId on export; its Code is compared with each row's state code
        /// to pick invoice types and to decide B2CL eligibility.
        /// </summary>
        State SelectedState;
        /// <summary>
        /// Set once Window_Loaded finishes, whether or not its setup threw.
        /// </summary>
        public bool Started = false;

        public GSTROne()
        {
            InitializeComponent();
            // Applies the program's shared window settings after the XAML controls exist.
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // SB must exist before any report runs, since every report method clears and
                // appends to it without a null check.
                SB = new StringBuilder();
                TaxReturns.SetGSTWarning(Warn);
                AddContextMenu();
                // Fills From and To last, once the menu is in place; a failure in any earlier step
                // skips these period defaults.
                SetPeriod();
            }
            catch (Exception Ex)
            {
                // Any setup failure is absorbed here; the window stays open and Started is still
                // set below.
                this.Invalidate();
            }
            Started = true;
        }

        /// <summary>
        /// Defaults the period to the last whole calendar month before a reference day, kept inside
        /// the allowed range. The reference is today, pulled down to EndAllDate when later; when
        /// earlier than StartAllDate it is moved to the first day of the month after StartAllDate,
        /// so the month stepped back into is StartAllDate's own month.
        /// </summary>
        public void SetPeriod()
        {
            int m = 0;
            DateTime TempDate = DateExtension.GetJustDate(DateTime.Now);
            // A today past EndAllDate is replaced by EndAllDate; the step back below then lands in
            // the month before EndAllDate's month, even when EndAllDate is itself a month end.
            if (TempDate > Settings.EndAllDate.Value)
                TempDate = Settings.EndAllDate.Value;
            if (TempDate < Settings.StartAllDate.Value)
            {
                TempDate = Settings.StartAllDate.Value;
                m = TempDate.Month;
                // Steps forward day by day into the next month, so a start in mid-April moves to
                // the first of May before the step back.
                while (m == TempDate.Month)
                    TempDate = TempDate.AddDays(1);
            }
            m = TempDate.Month;
            // Steps back one day at a time until the month changes, reaching the last day of the
            // previous month: a reference in mid-March ends on the last day of February, 28 or 29
            // as the calendar gives.
            while (m == TempDate.Month)
                TempDate = TempDate.AddDays(-1);
            To.OriginalDate = TempDate;
            // From is the first day of the same month as To, so the default period covers exactly
            // one whole month.
            From.OriginalDate = new DateTime(TempDate.Year, TempDate.Month, 1);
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
        /// Both the title-bar close and the Exit button come here; the window closes only on a Yes
        /// answer.
        /// </summary>
        public void ExitWindow()
        {
            if (AlertBox.MessageBoxEx(this.Title + "\nAre you sure you want to exit !", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                this.Close();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location picker modally, seeded with the current Location through the shared
        /// ReturnValue that the dialog fills in.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();
            Locations.LocationSelection Dialog = new Locations.LocationSelection();
            R.ID = Location;
            Dialog.RetParams = R;
            Dialog.Owner = this;
            // ShowDialog blocks until the picker closes, so R holds the user's choice by the time
            // the next line reads it.
            Dialog.ShowDialog();
            // Cancelling leaves Location as it was.
            if (!R.Cancelled)
            {
                // A location is accepted only when its state matches the state selected in the
                // State control; otherwise a message names both and Location is left unchanged.
                if (R.StateId == this.State.ID)
                {
                    SetLocation(R);
                }
                else
                {
                    AlertBox.MessageBoxEx("Location : " + R.Name + " [ " + R.StateName + " ]\n" + Settings.Global.StateType + " : " + this.State.EntityName + ".\n\nCan not select this Location !", "Location", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        public void SetLocation(ReturnValue R)
        {
            // Sets only the ID and its display name; nothing is rebuilt until the next export.
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Builds the right-click menu on ChangeLocation with two items whose Tag strings, Select
        /// and All, tell Menu_Click which action to take.
        /// </summary>
        private void AddContextMenu()
        {
            var converter = new System.Windows.Media.FontFamilyConverter();
            ContextMenu menu = new ContextMenu();
            MenuItem item = new MenuItem();
            item.Header = "Select a Location";
            // The font name string from CommonProperties is turned into a FontFamily so the menu
            // items use the program's font.
            item.FontFamily = (System.Windows.Media.FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            item.Tag = "Select";
            item.Click += Menu_Click;
            menu.Items.Add(item);
            item = new MenuItem();
            item.Header = "Select All Locations";
            item.FontFamily = (System.Windows.Media.FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            item.Tag = "All";
            item.Click += Menu_Click;
            menu.Items.Add(item);
            ChangeLocation.ContextMenu = menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than Select takes the All branch.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                // Clears the location filter: ID zero with the display name All, the same pair
                // State_Changed uses.
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }

        /// <summary>
        /// A change of state drops back to all locations, since a location picked for the old state
        /// would not pass the state check in GetLocation.
        /// </summary>
        private void State_Changed(object sender, RoutedEventArgs e)
        {
            ReturnValue R = new ReturnValue();
            R.ID = 0;
            R.Name = "All";
            SetLocation(R);
        }

        #region Annexure Reports.

        /// <summary>
        /// Runs a whole export: locks the panels, checks the period, has TaxMatrix fill the report
        /// table, reads it into TM and DC, then writes every annexure through DrawReportAsync.
        /// Returns true only when the build and every file succeed; any exception is shown to the
        /// user and turns into false.
        /// </summary>
        public async Task<bool> BuildTaxMatrixAsync()
        {
            bool Result = false;
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            // Puts every annexure icon back to waiting and clears old file names before new output
            // starts.
            ResetControls();
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try
            {
                // Time parts are dropped so the period compares whole days.
                FromDate = From.Date.Value.Date.GetJustDate();
                ToDate = To.Date.Value.Date.GetJustDate();
                // A From later than To stops here; the finally block still restores the panels and
                // the wait display.
                if (FromDate > ToDate) { throw new DorlenoException("Invalid Period !"); }
                Connection = await ConnectionString.GetConnectionAsync();
                // The matrix is built for the state captured on export and the current Location,
                // which may be zero for all locations.
                Result = await TaxMatrix.BuildTaxMatrixAsync(StateId, Location, FromDate, ToDate, Connection, TableName);
                if (Result)
                {
                    // Reset so that a failure while reading the tables or writing files cannot
                    // leave a stale true.
                    Result = false;
                    // The sort order matters: GetNextDocument treats each run of equal TRANS
                    // values as one document, so rows of one transaction must be adjacent, and SNO
                    // keeps their line order within it.
                    SqlCommand Command = new SqlCommand("SELECT * FROM ONEX." + TableName + " AS T" + " ORDER BY T.TRANSORT, T.TRANS, T.SNO;", Connection);
                    // Zero removes the command time limit, so a large period waits for the query
                    // rather than timing out.
                    Command.CommandTimeout = 0;
                    // TM is replaced on every run, so no rows from an earlier period remain.
                    TM = await new SqlDataAdapter(Command).GetTable();
                    // The same command and connection are reused for the document-count query.
                    Command.CommandText = TaxMatrix.DocumentCountSql(TableName);
                    DC = await new SqlDataAdapter(Command).GetTable();
                    // Files are only written when TaxMatrix reports success; a false result skips
                    // them and is returned as it is.
                    Result = await DrawReportAsync();
                }
            }
            catch (Exception Ex)
            {
                Result = false;
                Ex.ShowError(this.Title);
            }
            finally
            {
                // Runs on success and failure alike, so the connection is closed and the panels
                // are re-enabled even after an invalid period or a SQL error.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                Message.Visibility = Visibility.Collapsed;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            // The status text shows the update time only after a fully successful run.
            if (Result) StatusBox.Text = Utility.GetUpdatedTime();
            return Result;
        }

        /// <summary>
        /// Sets each annexure's wait icon to the waiting state and clears its file-name text; the
        /// count texts are not touched here.
        /// </summary>
        public void ResetControls()
        {
            B2BW.IconType = IconType.Wait;
            B2BT.Text = "";
            B2CLW.IconType = IconType.Wait;
            B2CLT.Text = "";
            B2CSW.IconType = IconType.Wait;
            B2CST.Text = "";
            CDNRW.IconType = IconType.Wait;
            CDNRT.Text = "";
            CDNURW.IconType = IconType.Wait;
            CDNURT.Text = "";
            EXPW.IconType = IconType.Wait;
            EXPT.Text = "";
            ATW.IconType = IconType.Wait;
            ATT.Text = "";
            ATADJW.IconType = IconType.Wait;
            ATADJT.Text = "";
            EXEMPW.IconType = IconType.Wait;
            EXEMPT.Text = "";
            HSNW.IconType = IconType.Wait;
            HSNT.Text = "";
            HSNOW.IconType = IconType.Wait;
            HSNOT.Text = "";
            DOCSW.IconType = IconType.Wait;
            DOCST.Text = "";
        }

        /// <summary>
        /// Captures the selected state before the build starts, so the reports use this state's
        /// code throughout the run; the build catches and shows its own errors.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            StateId = this.State.ID;
            SelectedState = Dorleno.State.GetState(StateId);
            BuildTaxMatrixAsync();
        }

        /// <summary>
        /// Writes the ten annexure files in a fixed order, each to a file named by
        /// TaxReturns.GetFile from its tag and the period. Each step shows its spinner, runs the
        /// report on a worker thread, closes the file, then shows the line count, a tick and the
        /// file name. The first exception stops the remaining files, is shown to the user, and
        /// resets every indicator.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Result = false;
            int LineCount = 0;
            StreamWriter S = null;
            try
            {
                string FileName = TaxReturns.GetFile("B2B", "CSV", FromDate, ToDate);
                B2BW.StartWait();

                // A new StreamWriter on this path replaces any earlier file of the same name.
                S = new StreamWriter(FileName);
                // Task.Run takes the async lambda and unwraps it, so the await yields the report's
                // line count while the window stays responsive. Each report is awaited before the
                // next starts, which keeps the shared Index, StartRow, EndRow and SB from being
                // used by two reports at once.
                LineCount = await Task.Run(() => { return B2B(S); });
                S.Close();
                // Nulling S after Close means the finally block only closes a writer left open by
                // an exception.
                S = null;
                // The count covers data lines only; the header line each report writes first is
                // not counted.
                B2BC.Text = LineCount.ToString();
                B2BW.StopWait();
                B2BW.IconType = IconType.TickBox;
                B2BT.Text = FileName;

                FileName = TaxReturns.GetFile("B2CL", "CSV", FromDate, ToDate);
                B2CLW.StartWait();

                S = new StreamWriter(FileName);
                LineCount = await Task.Run(() => { return B2CL(S); });
                S.Close();
                S = null;
                B2CLC.Text = LineCount.ToString();
                B2CLW.StopWait();
                B2CLW.IconType = IconType.TickBox;
                B2CLT.Text = FileName;

                FileName = TaxReturns.GetFile("B2CS", "CSV", FromDate, ToDate);
                B2CSW.StartWait();

                S = new StreamWriter(FileName);
                LineCount = await Task.Run(() => { return B2CS(S); });
                S.Close();
                S = null;
                B2CSC.Text = LineCount.ToString();
                B2CSW.StopWait();
                B2CSW.IconType = IconType.TickBox;
                B2CST.Text = FileName;

                FileName = TaxReturns.GetFile("CDNR", "CSV", FromDate, ToDate);
                CDNRW.StartWait();

                S = new StreamWriter(FileName);
                LineCount = await Task.Run(() => { return CDNR(S); });
                S.Close();
                S = null;
                CDNRC.Text = LineCount.ToString();
                CDNRW.StopWait();
                CDNRW.IconType = IconType.TickBox;
                CDNRT.Text = FileName;

                FileName = TaxReturns.GetFile("CDNUR", "CSV", FromDate, ToDate);
                CDNURW.StartWait();

                S = new StreamWriter(FileName);
                LineCount = await Task.Run(() => { return CDNUR(S); });
                S.Close();
                S = null;
                CDNURC.Text = LineCount.ToString();
                CDNURW.StopWait();
                CDNURW.IconType = IconType.TickBox;
                CDNURT.Text = FileName;

                FileName = TaxReturns.GetFile("EXP", "CSV", FromDate, ToDate);
                EXPW.StartWait();

                S = new StreamWriter(FileName);
                LineCount = await Task.Run(() => { return EXP(S); });
                S.Close();
                S = null;
                EXPC.Text = LineCount.ToString();
                EXPW.StopWait();
                EXPW.IconType = IconType.TickBox;
                EXPT.Text = FileName;

                FileName = TaxReturns.GetFile("EXEMP", "CSV", FromDate, ToDate);
                EXEMPW.StartWait();

                S = new StreamWriter(FileName);
                LineCount = await Task.Run(() => { return EXEMP(S); });
                S.Close();
                S = null;
                EXEMPC.Text = LineCount.ToString();
                EXEMPW.StopWait();
                EXEMPW.IconType = IconType.TickBox;
                EXEMPT.Text = FileName;

                // The HSN table is split into two files: registered outward documents go to this
                // one, the rest to the next.
                FileName = TaxReturns.GetFile("hsn(b2b)", "CSV", FromDate, ToDate);
                HSNW.StartWait();

                S = new StreamWriter(FileName);
                LineCount = await Task.Run(() => { return HSN(S); });
                S.Close();
                S = null;
                HSNC.Text = LineCount.ToString();
                HSNW.StopWait();
                HSNW.IconType = IconType.TickBox;
                HSNT.Text = FileName;

                FileName = TaxReturns.GetFile("hsn(b2c)", "CSV", FromDate, ToDate);
                HSNOW.StartWait();

                S = new StreamWriter(FileName);
                LineCount = await Task.Run(() => { return HSNO(S); });
                S.Close();
                S = null;
                HSNOC.Text = LineCount.ToString();
                HSNOW.StopWait();
                HSNOW.IconType = IconType.TickBox;
                HSNOT.Text = FileName;

                FileName = TaxReturns.GetFile("DOCS", "CSV", FromDate, ToDate);
                DOCSW.StartWait();

                S = new StreamWriter(FileName);
                // DOCS reads DC rather than TM, so it does not depend on TM's rows.
                LineCount = await Task.Run(() => { return DOCS(S); });
                S.Close();
                S = null;
                DOCSC.Text = LineCount.ToString();
                DOCSW.StopWait();
                DOCSW.IconType = IconType.TickBox;
                DOCST.Text = FileName;

                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                Ex.ShowError(this.Title);
            }
            finally
            {
                // Closes the writer of the report that threw, so its partial file is released.
                if (S != null) { S.Close(); }
            }
            // On failure every indicator returns to waiting, including those of files already
            // written.
            if (!Result) ResetControls();
            return Result;
        }

        /// <summary>
        /// Advances the shared cursor over the next run of rows sharing one TRANS value and returns
        /// true when such a run exists. StartRow and EndRow bound the run inclusively and Index is
        /// left on the first row after it. With TRANS values 5, 5, 7, the first call gives rows 0
        /// to 1 and Index 2, the second gives 2 to 2 and Index 3, and the third returns false.
        /// </summary>
        public bool GetNextDocument()
        {
            bool Found = false;
            int RowCount = TM.Rows.Count;
            // An empty table or a cursor past the end returns false without touching StartRow or
            // EndRow.
            if (RowCount > 0 && Index < RowCount)
            {
                StartRow = Index;
                EndRow = StartRow;
                // A null TRANS would make this cast throw, which ends the current report through
                // DrawReportAsync's handler.
                int TRANS = (int)TM.Rows[Index]["TRANS"];
                while (Index < RowCount)
                {
                    if ((int)TM.Rows[Index]["TRANS"] != TRANS)
                        break;
                    Found = true;
                    EndRow = Index;
                    Index++;
                }
            }
            return Found;
        }

        /// <summary>
        /// Writes one line per tax rate for each outward invoice to a registered party that is
        /// taxable, not an export and not exempt, as judged from the document's first row. Rows
        /// that are candidates, not non-GST and not nil-rated are summed by rate name; the other
        /// columns come from the document's last row, since R is left on EndRow after the summing
        /// loop.
        /// </summary>
        public async Task<int> B2B(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            List<TaxReturnsRow> Lines = new List<TaxReturnsRow>();
            // The header is written even when no document qualifies, so an empty period gives a
            // file with just this line and a count of zero.
            await S.WriteLineAsync("GSTIN/UIN of Recipient,Receiver Name,Invoice Number,Invoice date,Invoice Value,Place Of Supply,Reverse Charge,Applicable % of Tax Rate,Invoice Type,E-Commerce GSTIN,Rate,Taxable Value,Cess Amount");
            while (GetNextDocument())
            {
                DataRow R = TM.Rows[StartRow];
                // These checks read only the first row of the document, so the whole document is
                // kept or skipped together.
                if (R.IsTaxable())
                    if (R.GetDocumentType() == DocumentType.SuppliesOutwards)
                        if (R.IsRegistered())
                            if (R.GetSupplyType() != SupplyTypeID.EXPORT)
                                if (!R.IsExempt())
                                {
                                    // Lines is reused per document; clearing it keeps one
                                    // invoice's rate totals out of the next.
                                    Lines.Clear();
                                    for (int i = StartRow; i <= EndRow; i++)
                                    {
                                        R = TM.Rows[i];
                                        if (R.IsCandidateRow())
                                        {
                                            if (!R.IsNonGST())
                                            {
                                                if (!R.IsNilRated())
                                                {
                                                    string GSTName = R.GetGSTName();
                                                    TaxReturnsRow Item = null;
                                                    // Linear search by rate name; the list keeps
                                                    // first-seen order, which becomes the order of the
                                                    // output lines.
                                                    foreach (TaxReturnsRow T in Lines)
                                                    {
                                                        if (T.GSTName == GSTName)
                                                        {
                                                            Item = T;
                                                            break;
                                                        }
                                                    }
                                                    if (Item == null)
                                                    {
                                                        Item = new TaxReturnsRow();
                                                        Item.GSTName = GSTName;
                                                        Lines.Add(Item);
                                                    }
                                                    // Two rows of one rate name with taxable 100 and 50
                                                    // and one row of another with 200 give two lines,
                                                    // with totals 150 and 200.
                                                    Item.Taxable = Item.Taxable + R.GetTaxable();
                                                    Item.NormalCess = Item.NormalCess + R.GetNormalCess();
                                                }
                                            }
                                        }
                                    }
                                    // A document whose rows were all filtered out writes nothing
                                    // and adds nothing to the count.
                                    if (Lines.Count > 0)
                                    {
                                        foreach (TaxReturnsRow Item in Lines)
                                        {
                                            SB.Clear();
                                            // R here is the last row of the document; TIN, party,
                                            // number, date and value are taken from it and
                                            // repeated on every rate line.
                                            SB.Append(R.GetTIN() + ",");
                                            SB.Append(R.GetParty() + ",");
                                            SB.Append(R.GetNumber() + ",");
                                            SB.Append(R.GetFormattedDate() + ",");
                                            SB.Append(R.GetDocAmount().ToString(Settings.Global.BaseNumberFormat) + ",");
                                            SB.Append(R.GetStateCode() + ",");
                                            SB.Append(R.GetRCM() + ",");
                                            // This empty field is the Applicable % of Tax Rate
                                            // column.
                                            SB.Append(",");
                                            // Invoice type precedence: SEZ first, split by whether
                                            // the row is zero-rated; then a deemed-export party;
                                            // then an inter-state supply whose place-of-supply
                                            // code equals the selected state's code; anything else
                                            // is regular.
                                            if (R.GetSupplyType() == SupplyTypeID.SEZ)
                                            {
                                                if (!R.IsZeroRate())
                                                {
                                                    SB.Append("SEZ supplies with payment,");
                                                }
                                                else
                                                {
                                                    SB.Append("SEZ supplies without payment,");
                                                }
                                            }
                                            else if (R.GetPartyType() == DealerType.Deemed_Export)
                                            {
                                                SB.Append("Deemed Exp,");
                                            }
                                            else if (R.GetSupplyType() == SupplyTypeID.INTERSTATE && R.GetStateCode() == SelectedState.Code)
                                            {
                                                SB.Append("Intra-State supplies attracting IGST,");
                                            }
                                            else
                                            {
                                                SB.Append("Regular B2B,");
                                            }
                                            SB.Append(R.GetECom() + ",");
                                            SB.Append(Item.GSTName + ",");
                                            SB.Append(Item.Taxable.ToString(Settings.Global.BaseNumberFormat) + ",");
                                            // Cess is written only when positive; otherwise the
                                            // last field is left empty.
                                            if (Item.NormalCess > 0)
                                                SB.Append(Item.NormalCess.ToString(Settings.Global.BaseNumberFormat));
                                            await S.WriteLineAsync(SB.ToString());
                                            Count++;
                                        }
                                    }
                                }
            }
            return Count;
        }

        /// <summary>
        /// Writes per-rate lines for large outward invoices to unregistered parties: taxable, not
        /// export, not exempt, inter-state or IsIntraButInter for the selected state, and a
        /// document amount strictly above Settings.URDLimit. A limit of zero or less leaves this
        /// file with only its header.
        /// </summary>
        public async Task<int> B2CL(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            List<TaxReturnsRow> Lines = new List<TaxReturnsRow>();
            await S.WriteLineAsync("Invoice Number,Invoice date,Invoice Value,Place Of Supply,Applicable % of Tax Rate,Rate,Taxable Value,Cess Amount,E-Commerce GSTIN");
            while (GetNextDocument())
            {
                DataRow R = TM.Rows[StartRow];
                // As in B2B, every filter reads the document's first row.
                if (R.IsTaxable())
                    if (!R.IsRegistered())
                        if (R.GetSupplyType() != SupplyTypeID.EXPORT)
                            if (R.GetDocumentType() == DocumentType.SuppliesOutwards)
                                if (!R.IsExempt())
                                    if (Settings.URDLimit > 0)
                                        if (R.GetSupplyType() == SupplyTypeID.INTERSTATE || R.IsIntraButInter(SelectedState.Code))
                                            if (R.GetDocAmount() > Settings.URDLimit)
                                            {
                                                Lines.Clear();
                                                bool IntraButInter = R.IsIntraButInter(SelectedState.Code);
                                                for (int i = StartRow; i <= EndRow; i++)
                                                {
                                                    R = TM.Rows[i];
                                                    if (R.IsCandidateRow())
                                                    {
                                                        if (!R.IsNonGST())
                                                        {
                                                            if (!R.IsNilRated())
                                                            {
                                                                string GSTName = R.GetGSTName();
                                                                TaxReturnsRow Item = null;
                                                                foreach (TaxReturnsRow T in Lines)
                                                                {
                                                                    if (T.GSTName == GSTName)
                                                                    {
                                                                        Item = T;
                                                                        break;
                                                                    }
                                                                }
                                                                if (Item == null)
                                                                {
                                                                    Item = new TaxReturnsRow();
                                                                    Item.GSTName = GSTName;
                                                                    Lines.Add(Item);
                                                                }
                                                                Item.Taxable = Item.Taxable + R.GetTaxable();
                                                                Item.NormalCess = Item.NormalCess + R.GetNormalCess();
                                                            }
                                                        }
                                                    }
                                                }
                                                if (Lines.Count > 0)
                                                {
                                                    foreach (TaxReturnsRow Item in Lines)
                                                    {
                                                        SB.Clear();
                                                        // R is the document's last row, as in B2B.
                                                        SB.Append(R.GetNumber() + ",");
                                                        SB.Append(R.GetFormattedDate() + ",");
                                                        SB.Append(R.GetDocAmount().ToString(Settings.Global.BaseNumberFormat) + ",");
                                                        // The second comma leaves the Applicable % of Tax
                                                        // Rate column empty.
                                                        SB.Append(R.GetStateCode() + ",,");
                                                        SB.Append(Item.GSTName + ",");
                                                        SB.Append(Item.Taxable.ToString(Settings.Global.BaseNumberFormat) + ",");
                                                        if (Item.NormalCess > 0)
                                                            SB.Append(Item.NormalCess.ToString(Settings.Global.BaseNumberFormat));
                                                        // E-commerce GSTIN is the last column here, after
                                                        // cess, matching this report's header.
                                                        SB.Append("," + R.GetECom());
                                                        await S.WriteLineAsync(SB.ToString());
                                                        Count++;
                                                    }
                                                }
                                            }
            }
            return Count;
        }

        /// <summary>
        /// Totals outward invoices and debit and credit notes to unregistered parties, not export
        /// and not exempt, that B2CL and CDNUR do not take. Unlike the per-document reports, Lines
        /// is never cleared, so totals build up across the whole period, keyed by place-of-supply
        /// code, rate name and e-commerce GSTIN, and are written after the last document.
        /// </summary>
        public async Task<int> B2CS(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            List<TaxReturnsRow> Lines = new List<TaxReturnsRow>();
            await S.WriteLineAsync("Type,Place Of Supply,Rate,Applicable % of Tax Rate,Taxable Value,Cess Amount,E-Commerce GSTIN");
            while (GetNextDocument())
            {
                DataRow R = TM.Rows[StartRow];
                if (R.IsTaxable())
                    if (!R.IsRegistered())
                        if (R.GetSupplyType() != SupplyTypeID.EXPORT)
                            if (R.GetDocumentType() == DocumentType.SuppliesOutwards || R.GetDocumentType() == DocumentType.DebitNoteOutwards || R.GetDocumentType() == DocumentType.CreditNoteOutwards)
                                if (!R.IsExempt())
                                {
                                    // Avail decides the split with the other unregistered reports;
                                    // it only changes when URDLimit is positive, and with no limit
                                    // every such document stays here.
                                    bool Avail = true;
                                    if (Settings.URDLimit > 0)
                                        if (R.GetDocumentType() == DocumentType.SuppliesOutwards)
                                        {
                                            // The same test B2CL applies on top of the shared
                                            // filters above, so an invoice lands in exactly one of
                                            // the two files.
                                            if ((R.GetSupplyType() == SupplyTypeID.INTERSTATE || R.IsIntraButInter(SelectedState.Code)) && R.GetDocAmount() > Settings.URDLimit)
                                            { Avail = false; }
                                        }
                                        else if (R.IsB2CLDCNote())
                                        {
                                            Avail = false;
                                        }
                                    if (Avail)
                                    {
                                        // Credit notes subtract: an invoice with taxable 1000 and
                                        // a credit note with 200 under the same key leave 800. The
                                        // sign comes from the document's first row.
                                        int Sign = R.GetDocumentType() == DocumentType.CreditNoteOutwards ? -1 : 1;
                                        for (int i = StartRow; i <= EndRow; i++)
                                        {
                                            R = TM.Rows[i];
                                            if (R.IsCandidateRow())
                                            {
                                                if (!R.IsNonGST())
                                                {
                                                    if (!R.IsNilRated())
                                                    {
                                                        TaxReturnsRow Item = null;
                                                        foreach (TaxReturnsRow T in Lines)
                                                        {
                                                            // Matching uses each row's own state code, rate name
                                                            // and e-commerce value, so rows of one document can
                                                            // land on different lines.
                                                            if (T.StateCode == R.GetStateCode() && T.GSTName == R.GetGSTName() && T.ECom == R.GetECom())
                                                            {
                                                                Item = T;
                                                                break;
                                                            }
                                                        }
                                                        if (Item == null)
                                                        {
                                                            Item = new TaxReturnsRow();
                                                            Item.StateCode = R.GetStateCode();
                                                            Item.GSTName = R.GetGSTName();
                                                            Item.ECom = R.GetECom();
                                                            // Type is OE when the e-commerce GSTIN is null or
                                                            // empty and E otherwise.
                                                            Item.Type = string.IsNullOrEmpty(Item.ECom) ? "OE" : "E";
                                                            Lines.Add(Item);
                                                        }
                                                        Item.Taxable = Item.Taxable + R.GetTaxable() * Sign;
                                                        Item.NormalCess = Item.NormalCess + R.GetNormalCess() * Sign;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
            }
            // Written once after all documents; the line count equals the number of distinct keys.
            if (Lines.Count > 0)
            {
                foreach (TaxReturnsRow Item in Lines)
                {
                    SB.Clear();
                    SB.Append(Item.Type + ",");
                    SB.Append(Item.StateCode + ",");
                    // The double comma leaves Applicable % of Tax Rate empty, which in this header
                    // follows Rate.
                    SB.Append(Item.GSTName + ",,");
                    SB.Append(Item.Taxable.ToString(Settings.Global.BaseNumberFormat) + ",");
                    // A cess total of zero or below leaves the field empty, while taxable is
                    // always printed, negative totals included.
                    if (Item.NormalCess > 0)
                        SB.Append(Item.NormalCess.ToString(Settings.Global.BaseNumberFormat));
                    SB.Append("," + Item.ECom);
                    await S.WriteLineAsync(SB.ToString());
                    Count++;
                }
            }
            return Count;
        }


        /// <summary>
        /// Writes per-rate lines for debit and credit notes to registered parties that are taxable,
        /// not export and not exempt. Amounts are summed without a sign, since the Note Type
        /// column, D or C, carries the direction.
        /// </summary>
        public async Task<int> CDNR(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            List<TaxReturnsRow> Lines = new List<TaxReturnsRow>();
            await S.WriteLineAsync("GSTIN/UIN of Recipient,Receiver Name,Note Number,Note Date,Note Type,Place Of Supply,Reverse Charge,Note Supply Type,Note Value,Applicable % of Tax Rate,Rate,Taxable Value,Cess Amount");
            while (GetNextDocument())
            {
                DataRow R = TM.Rows[StartRow];
                if (R.IsTaxable())
                    if (R.IsRegistered())
                        if (R.GetSupplyType() != SupplyTypeID.EXPORT)
                            if (R.GetDocumentType() == DocumentType.DebitNoteOutwards || R.GetDocumentType() == DocumentType.CreditNoteOutwards)
                                if (!R.IsExempt())
                                {
                                    Lines.Clear();
                                    for (int i = StartRow; i <= EndRow; i++)
                                    {
                                        R = TM.Rows[i];
                                        if (R.IsCandidateRow())
                                        {
                                            if (!R.IsNonGST())
                                            {
                                                if (!R.IsNilRated())
                                                {
                                                    string GSTName = R.GetGSTName();
                                                    TaxReturnsRow Item = null;
                                                    foreach (TaxReturnsRow T in Lines)
                                                    {
                                                        if (T.GSTName == GSTName)
                                                        {
                                                            Item = T;
                                                            break;
                                                        }
                                                    }
                                                    if (Item == null)
                                                    {
                                                        Item = new TaxReturnsRow();
                                                        Item.GSTName = GSTName;
                                                        Lines.Add(Item);
                                                    }
                                                    Item.Taxable = Item.Taxable + R.GetTaxable();
                                                    Item.NormalCess = Item.NormalCess + R.GetNormalCess();
                                                }
                                            }
                                        }
                                    }
                                    if (Lines.Count > 0)
                                    {
                                        foreach (TaxReturnsRow Item in Lines)
                                        {
                                            SB.Clear();
                                            SB.Append(R.GetTIN() + ",");
                                            SB.Append(R.GetParty() + ",");
                                            SB.Append(R.GetNumber() + ",");
                                            SB.Append(R.GetFormattedDate() + ",");
                                            // Any note that is not a debit note here is a credit
                                            // note, since only those two types pass the filter.
                                            SB.Append((R.GetDocumentType() == DocumentType.DebitNoteOutwards ? "D" : "C") + ",");
                                            SB.Append(R.GetStateCode() + ",");
                                            SB.Append(R.GetRCM() + ",");
                                            // Note supply type uses the same precedence as the
                                            // invoice type in B2B.
                                            if (R.GetSupplyType() == SupplyTypeID.SEZ)
                                            {
                                                if (!R.IsZeroRate())
                                                {
                                                    SB.Append("SEZ supplies with payment,");
                                                }
                                                else
                                                {
                                                    SB.Append("SEZ supplies without payment,");
                                                }
                                            }
                                            else if (R.GetPartyType() == DealerType.Deemed_Export)
                                            {
                                                SB.Append("Deemed Exp,");
                                            }
                                            else if (R.GetSupplyType() == SupplyTypeID.INTERSTATE && R.GetStateCode() == SelectedState.Code)
                                            {
                                                SB.Append("Intra-State supplies attracting IGST,");
                                            }
                                            else
                                            {
                                                SB.Append("Regular B2B,");
                                            }
                                            // Note value followed by an empty Applicable % of Tax
                                            // Rate column.
                                            SB.Append(R.GetDocAmount().ToString(Settings.Global.BaseNumberFormat) + ",,");
                                            SB.Append(Item.GSTName + ",");
                                            SB.Append(Item.Taxable.ToString(Settings.Global.BaseNumberFormat) + ",");
                                            if (Item.NormalCess > 0)
                                                SB.Append(Item.NormalCess.ToString(Settings.Global.BaseNumberFormat));
                                            await S.WriteLineAsync(SB.ToString());
                                            Count++;
                                        }
                                    }
                                }
            }
            return Count;
        }

        /// <summary>
        /// Writes per-rate lines for notes to unregistered parties that are either exports or pass
        /// IsB2CLDCNote; other unregistered notes are totalled in B2CS. There is no URDLimit check
        /// here.
        /// </summary>
        public async Task<int> CDNUR(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            List<TaxReturnsRow> Lines = new List<TaxReturnsRow>();
            await S.WriteLineAsync("UR Type,Note Number,Note Date,Note Type,Place Of Supply,Note Value,Applicable % of Tax Rate,Rate,Taxable Value,Cess Amount");
            while (GetNextDocument())
            {
                DataRow R = TM.Rows[StartRow];
                if (R.IsTaxable())
                    if (!R.IsRegistered())
                        if (R.GetDocumentType() == DocumentType.DebitNoteOutwards || R.GetDocumentType() == DocumentType.CreditNoteOutwards)
                            if (!R.IsExempt())
                                if (R.GetSupplyType() == SupplyTypeID.EXPORT || R.IsB2CLDCNote())
                                {
                                    Lines.Clear();
                                    // UR type comes from the first row: B2CL for non-export notes,
                                    // and for exports EXPWOP when zero-rated or EXPWP otherwise.
                                    string DebitCredit = "B2CL";
                                    if (R.GetSupplyType() == SupplyTypeID.EXPORT)
                                    {
                                        DebitCredit = R.IsZeroRate() ? "EXPWOP" : "EXPWP";
                                    }
                                    for (int i = StartRow; i <= EndRow; i++)
                                    {
                                        R = TM.Rows[i];
                                        if (R.IsCandidateRow())
                                        {
                                            if (!R.IsNonGST())
                                            {
                                                if (!R.IsNilRated())
                                                {
                                                    string GSTName = R.GetGSTName();
                                                    TaxReturnsRow Item = null;
                                                    foreach (TaxReturnsRow T in Lines)
                                                    {
                                                        if (T.GSTName == GSTName)
                                                        {
                                                            Item = T;
                                                            break;
                                                        }
                                                    }
                                                    if (Item == null)
                                                    {
                                                        Item = new TaxReturnsRow();
                                                        Item.GSTName = GSTName;
                                                        Lines.Add(Item);
                                                    }
                                                    Item.Taxable = Item.Taxable + R.GetTaxable();
                                                    Item.NormalCess = Item.NormalCess + R.GetNormalCess();
                                                }
                                            }
                                        }
                                    }
                                    if (Lines.Count > 0)
                                    {
                                        foreach (TaxReturnsRow Item in Lines)
                                        {
                                            SB.Clear();
                                            SB.Append(DebitCredit + ",");
                                            SB.Append(R.GetNumber() + ",");
                                            SB.Append(R.GetFormattedDate() + ",");
                                            SB.Append((R.GetDocumentType() == DocumentType.DebitNoteOutwards ? "D" : "C") + ",");
                                            // Exports leave Place Of Supply empty; other notes
                                            // give the row's state code.
                                            if (R.GetSupplyType() == SupplyTypeID.EXPORT)
                                            {
                                                SB.Append(",");
                                            }
                                            else
                                            {
                                                SB.Append(R.GetStateCode() + ",");
                                            }
                                            SB.Append(R.GetDocAmount().ToString(Settings.Global.BaseNumberFormat) + ",,");
                                            SB.Append(Item.GSTName + ",");
                                            SB.Append(Item.Taxable.ToString(Settings.Global.BaseNumberFormat) + ",");
                                            if (Item.NormalCess > 0)
                                                SB.Append(Item.NormalCess.ToString(Settings.Global.BaseNumberFormat));
                                            await S.WriteLineAsync(SB.ToString());
                                            Count++;
                                        }
                                    }
                                }
            }
            return Count;
        }

        /// <summary>
        /// Writes one line per TM row, each the number 1, a space and the GOODSNAME text; the outer
        /// loop runs once, and Count is never increased, so the result is zero.
        /// </summary>
        public async Task<int> AT(StreamWriter S)
        {
            int Count = 0;
            for (int i = 0; i < 1; i++)
            {
                for (int j = 0; j < TM.Rows.Count; j++)
                {
                    await S.WriteLineAsync((i + 1).ToString() + " " + (string)TM.Rows[j]["GOODSNAME"]);
                }
            }
            return Count;
        }

        /// <summary>
        /// Same output as AT: one line per TM row with the prefix 1 and the GOODSNAME text,
        /// returning zero.
        /// </summary>
        public async Task<int> ATADJ(StreamWriter S)
        {
            int Count = 0;
            for (int i = 0; i < 1; i++)
            {
                for (int j = 0; j < TM.Rows.Count; j++)
                {
                    await S.WriteLineAsync((i + 1).ToString() + " " + (string)TM.Rows[j]["GOODSNAME"]);
                }
            }
            return Count;
        }

        /// <summary>
        /// Fills a fixed four-line summary of nil-rated, exempt and non-GST amounts from outward
        /// invoices that are taxable and not exports. The line index comes from each row: 1 for
        /// registered intra-state, 0 for registered anything else, 3 for unregistered intra-state
        /// and 2 for unregistered anything else, matching the order of the Type texts added below.
        /// </summary>
        public async Task<int> EXEMP(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            List<TaxReturnsRow> Lines = new List<TaxReturnsRow>();
            // The four lines are always written, even when every amount is zero, so this report
            // always returns 4.
            Lines.Add(new TaxReturnsRow() { Type = "Inter-State supplies to registered persons" });
            Lines.Add(new TaxReturnsRow() { Type = "Intra-State supplies to registered persons" });
            Lines.Add(new TaxReturnsRow() { Type = "Inter-State supplies to unregistered persons" });
            Lines.Add(new TaxReturnsRow() { Type = "Intra-State supplies to unregistered persons" });
            await S.WriteLineAsync("Description,Nil Rated Supplies,Exempted(other than nil rated/non GST supply),Non-GST Supplies");
            while (GetNextDocument())
            {
                DataRow R = TM.Rows[StartRow];
                if (R.IsTaxable())
                    if (R.GetSupplyType() != SupplyTypeID.EXPORT)
                        if (R.GetDocumentType() == DocumentType.SuppliesOutwards)
                        {
                            for (int i = StartRow; i <= EndRow; i++)
                            {
                                R = TM.Rows[i];
                                int At = 0;
                                if (R.IsRegistered())
                                {
                                    if (R.GetSupplyType() == SupplyTypeID.INTRASTATE)
                                    {
                                        At = 1;
                                    }
                                }
                                else
                                {
                                    if (R.GetSupplyType() == SupplyTypeID.INTRASTATE)
                                    {
                                        At = 3;
                                    }
                                    else
                                    {
                                        At = 2;
                                    }
                                }
                                // Each row goes to one column at most, checked in order: non-GST
                                // first, then nil-rated, then exempt; a row with none of these
                                // flags adds nothing.
                                if (R.IsCandidateRow())
                                {
                                    if (R.IsNonGST())
                                    {
                                        // Amounts here are after discount, not the taxable value
                                        // the other reports sum.
                                        Lines[At].NonGST = Lines[At].NonGST + R.GetAmountAfterDiscount();
                                    }
                                    else if (R.IsNilRated())
                                    {
                                        Lines[At].NilRated = Lines[At].NilRated + R.GetAmountAfterDiscount();
                                    }
                                    else if (R.IsExempt())
                                    {
                                        Lines[At].Exempted = Lines[At].Exempted + R.GetAmountAfterDiscount();
                                    }
                                }
                            }
                        }
            }
            foreach (TaxReturnsRow Item in Lines)
            {
                SB.Clear();
                SB.Append(Item.Type + ",");
                // Zero or negative totals leave the column empty rather than printing 0.
                if (Item.NilRated > 0)
                    SB.Append(Item.NilRated.ToString(Settings.Global.BaseNumberFormat));
                SB.Append(",");
                if (Item.Exempted > 0)
                    SB.Append(Item.Exempted.ToString(Settings.Global.BaseNumberFormat));
                SB.Append(",");
                if (Item.NonGST > 0)
                    SB.Append(Item.NonGST.ToString(Settings.Global.BaseNumberFormat));
                await S.WriteLineAsync(SB.ToString());
                Count++;
            }
            return Count;
        }

        /// <summary>
        /// Writes one line per DC row: the document's legal name, first and last serial numbers,
        /// number of documents, and a fixed 0 for cancelled.
        /// </summary>
        public async Task<int> DOCS(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            await S.WriteLineAsync("Nature of Document,Sr. No. From,Sr. No. To,Total Number,Cancelled");
            foreach (DataRow R in DC.Rows)
            {
                SB.Clear();
                // The casts expect non-null values; a DBNull in any of these columns throws and
                // stops the export through DrawReportAsync's handler.
                SB.Append((string)R["LEGALNAME"] + ",");
                SB.Append((string)R["STARTNUM"] + ",");
                SB.Append((string)R["ENDNUM"] + ",");
                SB.Append(((int)R["DOCUMENTS"]).ToString() + ",0");
                await S.WriteLineAsync(SB.ToString());
                Count++;
            }
            return Count;
        }

        #endregion Annexure Reports.

        #region Tables Reports.

        /// <summary>
        /// Writes per-rate lines for outward export invoices that are taxable, with no registration
        /// or exemption check, grouping rows the same way as B2B.
        /// </summary>
        public async Task<int> EXP(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            List<TaxReturnsRow> Lines = new List<TaxReturnsRow>();
            await S.WriteLineAsync("Export Type,Invoice Number,Invoice date,Invoice Value,Port Code,Shipping Bill Number,Shipping Bill Date,Rate,Taxable Value,Cess Amount");
            while (GetNextDocument())
            {
                DataRow R = TM.Rows[StartRow];
                // As elsewhere, the filters read only the document's first row.
                if (R.IsTaxable())
                    if (R.GetDocumentType() == DocumentType.SuppliesOutwards)
                        if (R.GetSupplyType() == SupplyTypeID.EXPORT)
                        {
                            Lines.Clear();
                            for (int i = StartRow; i <= EndRow; i++)
                            {
                                R = TM.Rows[i];
                                if (R.IsCandidateRow())
                                {
                                    if (!R.IsNonGST())
                                    {
                                        if (!R.IsNilRated())
                                        {
                                            string GSTName = R.GetGSTName();
                                            TaxReturnsRow Item = null;
                                            foreach (TaxReturnsRow T in Lines)
                                            {
                                                if (T.GSTName == GSTName)
                                                {
                                                    Item = T;
                                                    break;
                                                }
                                            }
                                            if (Item == null)
                                            {
                                                Item = new TaxReturnsRow();
                                                Item.GSTName = GSTName;
                                                Lines.Add(Item);
                                            }
                                            Item.Taxable = Item.Taxable + R.GetTaxable();
                                            Item.NormalCess = Item.NormalCess + R.GetNormalCess();
                                        }
                                    }
                                }
                            }
                            if (Lines.Count > 0)
                            {
                                foreach (TaxReturnsRow Item in Lines)
                                {
                                    SB.Clear();
                                    // Export type comes from the last row: WOPAY when it is
                                    // zero-rated, WPAY otherwise.
                                    if (!R.IsZeroRate())
                                    {
                                        SB.Append("WPAY,");
                                    }
                                    else
                                    {
                                        SB.Append("WOPAY,");
                                    }
                                    SB.Append(R.GetNumber() + ",");
                                    SB.Append(R.GetFormattedDate() + ",");
                                    SB.Append(R.GetDocAmount().ToString(Settings.Global.BaseNumberFormat) + ",");
                                    SB.Append(R.GetPort() + ",");
                                    SB.Append(R.GetShipBillNo() + ",");
                                    SB.Append(R.GetShipBillDate() + ",");
                                    SB.Append(Item.GSTName + ",");
                                    SB.Append(Item.Taxable.ToString(Settings.Global.BaseNumberFormat) + ",");
                                    if (Item.NormalCess > 0)
                                        SB.Append(Item.NormalCess.ToString(Settings.Global.BaseNumberFormat));
                                    await S.WriteLineAsync(SB.ToString());
                                    Count++;
                                }
                            }
                        }
            }
            return Count;
        }

        /// <summary>
        /// Totals quantity, value, taxable value and each tax by goods line across the whole period
        /// for registered outward invoices and notes that are taxable, not exports and not exempt.
        /// Credit notes subtract, and lines are written once after the last document.
        /// </summary>
        public async Task<int> HSN(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            List<TaxReturnsRow> Lines = new List<TaxReturnsRow>();
            await S.WriteLineAsync("HSN,Description,UQC,Total Quantity,Total Value,Taxable Value,Integrated Tax Amount,Central Tax Amount,State/UT Tax Amount,Cess Amount,Rate");
            while (GetNextDocument())
            {
                DataRow R = TM.Rows[StartRow];
                if (R.IsTaxable())
                    if (R.GetDocumentType() == DocumentType.SuppliesOutwards || R.GetDocumentType() == DocumentType.DebitNoteOutwards || R.GetDocumentType() == DocumentType.CreditNoteOutwards)
                        if (R.IsRegistered())
                            if (R.GetSupplyType() != SupplyTypeID.EXPORT)
                                if (!R.IsExempt())
                                {
                                    // Sign taken from the document's first row, so every row of a
                                    // credit note counts negatively.
                                    int Sign = R.GetDocumentType() == DocumentType.CreditNoteOutwards ? -1 : 1;
                                    for (int i = StartRow; i <= EndRow; i++)
                                    {
                                        R = TM.Rows[i];
                                        // Uses IsTaxableRow and IsZeroOrMoreTaxed rather than the
                                        // candidate and nil-rated checks of the per-document
                                        // reports.
                                        if (R.IsTaxableRow())
                                        {
                                            if (!R.IsNonGST())
                                            {
                                                if (R.IsZeroOrMoreTaxed())
                                                {
                                                    string GoodsName = R.GetGoodsName();
                                                    string HSNCode = R.GetHSNCode();
                                                    // A code starting with 0 gets a leading apostrophe,
                                                    // so 0123 becomes '0123; every code goes through
                                                    // this step before matching, so codes still compare
                                                    // alike.
                                                    if (!string.IsNullOrEmpty(HSNCode) && HSNCode.Substring(0, 1) == "0")
                                                    {
                                                        HSNCode = "'" + HSNCode;
                                                    }
                                                    string GSTName = R.GetGSTName();
                                                    TaxReturnsRow Item = null;
                                                    // A row joins an existing line when its HSN code and
                                                    // rate both match, or failing that when its goods
                                                    // name and rate match. A new line is keyed by HSN code and
                                                    // rate when a code exists, and by goods name and
                                                    // rate otherwise.
                                                    foreach (TaxReturnsRow T in Lines)
                                                    {
                                                        if (!string.IsNullOrEmpty(HSNCode) && !string.IsNullOrEmpty(T.HSNCode) && T.HSNCode == HSNCode && T.GSTName == GSTName)
                                                        {
                                                            Item = T;
                                                            break;
                                                        }
                                                        else if (!string.IsNullOrEmpty(GoodsName) && !string.IsNullOrEmpty(T.GoodsName) && T.GoodsName == GoodsName && T.GSTName == GSTName)
                                                        {
                                                            Item = T;
                                                            break;
                                                        }
                                                    }
                                                    if (Item == null)
                                                    {
                                                        Item = new TaxReturnsRow();
                                                        // A new line stores either the code or the goods
                                                        // name, never both, so a code-keyed line prints an
                                                        // empty Description.
                                                        if (!string.IsNullOrEmpty(HSNCode))
                                                        {
                                                            Item.HSNCode = HSNCode;
                                                            Item.GSTName = GSTName;
                                                        }
                                                        else
                                                        {
                                                            Item.GoodsName = GoodsName;
                                                            Item.GSTName = GSTName;
                                                        }
                                                        // The unit comes from the row that opens the line;
                                                        // later rows add their quantity to it as it is.
                                                        Item.UQC = R.GetUQC();
                                                        Lines.Add(Item);
                                                    }
                                                    // An invoice row with quantity 10 and a credit-note
                                                    // row with 4 under the same key total 6.
                                                    Item.Quantity = Item.Quantity + R.GetQuantityInUnit() * Sign;
                                                    Item.Amount = Item.Amount + R.GetAmountAfterDiscount() * Sign;
                                                    Item.Taxable = Item.Taxable + R.GetTaxable() * Sign;
                                                    Item.SGST = Item.SGST + R.GetTaxAmount("SGST") * Sign;
                                                    Item.CGST = Item.CGST + R.GetTaxAmount("CGST") * Sign;
                                                    Item.IGST = Item.IGST + R.GetTaxAmount("IGST") * Sign;
                                                    Item.CESS = Item.CESS + R.GetTaxAmount("CESS") * Sign;
                                                }
                                            }
                                        }
                                    }
                                }
            }
            if (Lines.Count > 0)
            {
                foreach (TaxReturnsRow Item in Lines)
                {
                    SB.Clear();
                    SB.Append(Item.HSNCode + ",");
                    SB.Append(Item.GoodsName + ",");
                    SB.Append(Item.UQC + ",");
                    SB.Append(Item.Quantity.ToString(Settings.Global.BaseNumberFormat) + ",");
                    SB.Append(Item.Amount.ToString(Settings.Global.BaseNumberFormat) + ",");
                    SB.Append(Item.Taxable.ToString(Settings.Global.BaseNumberFormat) + ",");
                    // Tax columns are printed in the header's order, IGST, CGST, then SGST.
                    SB.Append(Item.IGST.ToString(Settings.Global.BaseNumberFormat) + ",");
                    SB.Append(Item.CGST.ToString(Settings.Global.BaseNumberFormat) + ",");
                    SB.Append(Item.SGST.ToString(Settings.Global.BaseNumberFormat) + ",");
                    // Cess is left empty unless the total is positive; the other tax columns
                    // always print, zero included.
                    if (Item.CESS > 0)
                        SB.Append(Item.CESS.ToString(Settings.Global.BaseNumberFormat));
                    SB.Append("," + Item.GSTName);
                    await S.WriteLineAsync(SB.ToString());
                    Count++;
                }
            }
            return Count;
        }

        /// <summary>
        /// Same totals as HSN for the outward documents HSN leaves out: those to unregistered
        /// parties, exports, or exempt documents, tested on the first row. Together the two files
        /// cover every taxable outward invoice and note.
        /// </summary>
        public async Task<int> HSNO(StreamWriter S)
        {
            int Count = 0;
            Index = 0;
            List<TaxReturnsRow> Lines = new List<TaxReturnsRow>();
            await S.WriteLineAsync("HSN,Description,UQC,Total Quantity,Total Value,Taxable Value,Integrated Tax Amount,Central Tax Amount,State/UT Tax Amount,Cess Amount,Rate");
            while (GetNextDocument())
            {
                DataRow R = TM.Rows[StartRow];
                if (R.IsTaxable())
                    if (R.GetDocumentType() == DocumentType.SuppliesOutwards || R.GetDocumentType() == DocumentType.DebitNoteOutwards || R.GetDocumentType() == DocumentType.CreditNoteOutwards)
                        if (!R.IsRegistered() || R.GetSupplyType() == SupplyTypeID.EXPORT || R.IsExempt())
                        {
                            // Credit notes subtract here as in HSN.
                            int Sign = R.GetDocumentType() == DocumentType.CreditNoteOutwards ? -1 : 1;
                            for (int i = StartRow; i <= EndRow; i++)
                            {
                                R = TM.Rows[i];
                                if (R.IsTaxableRow())
                                {
                                    if (!R.IsNonGST())
                                    {
                                        if (R.IsZeroOrMoreTaxed())
                                        {
                                            string GoodsName = R.GetGoodsName();
                                            string HSNCode = R.GetHSNCode();
                                            // Same apostrophe prefix and matching rule as in HSN.
                                            if (!string.IsNullOrEmpty(HSNCode) && HSNCode.Substring(0, 1) == "0")
                                            {
                                                HSNCode = "'" + HSNCode;
                                            }
                                            string GSTName = R.GetGSTName();
                                            TaxReturnsRow Item = null;
                                            foreach (TaxReturnsRow T in Lines)
                                            {
                                                if (!string.IsNullOrEmpty(HSNCode) && !string.IsNullOrEmpty(T.HSNCode) && T.HSNCode == HSNCode && T.GSTName == GSTName)
                                                {
                                                    Item = T;
                                                    break;
                                                }
                                                else if (!string.IsNullOrEmpty(GoodsName) && !string.IsNullOrEmpty(T.GoodsName) && T.GoodsName == GoodsName && T.GSTName == GSTName)
                                                {
                                                    Item = T;
                                                    break;
                                                }
                                            }
                                            if (Item == null)
                                            {
                                                Item = new TaxReturnsRow();
                                                if (!string.IsNullOrEmpty(HSNCode))
                                                {
                                                    Item.HSNCode = HSNCode;
                                                    Item.GSTName = GSTName;
                                                }
                                                else
                                                {
                                                    Item.GoodsName = GoodsName;
                                                    Item.GSTName = GSTName;
                                                }
                                                Item.UQC = R.GetUQC();
                                                Lines.Add(Item);
                                            }
                                            Item.Quantity = Item.Quantity + R.GetQuantityInUnit() * Sign;
                                            Item.Amount = Item.Amount + R.GetAmountAfterDiscount() * Sign;
                                            Item.Taxable = Item.Taxable + R.GetTaxable() * Sign;
                                            Item.SGST = Item.SGST + R.GetTaxAmount("SGST") * Sign;
                                            Item.CGST = Item.CGST + R.GetTaxAmount("CGST") * Sign;
                                            Item.IGST = Item.IGST + R.GetTaxAmount("IGST") * Sign;
                                            Item.CESS = Item.CESS + R.GetTaxAmount("CESS") * Sign;
                                        }
                                    }
                                }
                            }
                        }
            }
            // Written once after all documents, one line per distinct code or goods name with its
            // rate.
            if (Lines.Count > 0)
            {
                foreach (TaxReturnsRow Item in Lines)
                {
                    SB.Clear();
                    SB.Append(Item.HSNCode + ",");
                    SB.Append(Item.GoodsName + ",");
                    SB.Append(Item.UQC + ",");
                    SB.Append(Item.Quantity.ToString(Settings.Global.BaseNumberFormat) + ",");
                    SB.Append(Item.Amount.ToString(Settings.Global.BaseNumberFormat) + ",");
                    SB.Append(Item.Taxable.ToString(Settings.Global.BaseNumberFormat) + ",");
                    SB.Append(Item.IGST.ToString(Settings.Global.BaseNumberFormat) + ",");
                    SB.Append(Item.CGST.ToString(Settings.Global.BaseNumberFormat) + ",");
                    SB.Append(Item.SGST.ToString(Settings.Global.BaseNumberFormat) + ",");
                    if (Item.CESS > 0)
                        SB.Append(Item.CESS.ToString(Settings.Global.BaseNumberFormat));
                    SB.Append("," + Item.GSTName);
                    await S.WriteLineAsync(SB.ToString());
                    Count++;
                }
            }
            return Count;
        }

        #endregion Tables Reports.
    }
}
