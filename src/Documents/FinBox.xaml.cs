/*
 * Edits one financial voucher for a dashboard tab: a receipt, a payment or a journal, chosen by
 * the code in Document.DType. Start-up waits until both the Loaded event and Start have run. It
 * then opens a connection, sets up the controls and the grid, and either adds a blank row or reads
 * an existing document into the control. Grid key and edit callbacks, together with the party,
 * bill and address handlers, change FinList and the header controls, and most data changes end in
 * UpdateDisplay, which recomputes Debit, Credit and Net. Saving builds the FinHead and FinDetail
 * tables, validates them, and sends them with the bill and advance-tax rows to one stored
 * procedure; the tab is then closed or reopened through the dashboard.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorleno.Documents
{
    public partial class FinBox : UserControl
    {
        // SUBCLASS CONTEXT
        public int ParentId;
        public int Location;
        /// <summary>
        /// Id of the party's POS address whose fields fill the address panel. It is 0 when the
        /// party has no default address or uses subaccounts, and Change_Address does nothing while
        /// it is 0.
        /// </summary>
        public int BillTo;
        /// <summary>
        /// When above zero, a successful write also runs ONEX.OLPOPROCESSED with this value, after
        /// the voucher itself has been saved.
        /// </summary>
        public int Ohead;
        /// <summary>
        /// Set by GetParty when the account's country differs from Settings.CountryId. It decides
        /// whether an address stores a free-text STATENAME or a State id, and it enables the
        /// exchange rate.
        /// </summary>
        public bool IsForeign;
        /// <summary>
        /// Party-side amount computed by UpdateDisplay. It is Debit minus Credit for receipts and
        /// journals and Credit minus Debit for payments, so in a journal a value of zero means the
        /// grid balances.
        /// </summary>
        public decimal Net;
        /// <summary>
        /// Sum of grid debits over rows with an account; for a receipt it also includes the cash
        /// amount.
        /// </summary>
        public decimal Debit;
        /// <summary>
        /// Sum of grid credits over rows with an account; for a payment it also includes the cash
        /// amount.
        /// </summary>
        public decimal Credit;
        /// <summary>
        /// Discount taken from the bill dialog, and only when no cash amount had been entered yet.
        /// The next account picked in the grid of a receipt or payment uses it and then clears it.
        /// </summary>
        public decimal Discount;
        public DocumentClass DocumentClass;
        public DocumentClass ParentDocumentClass;
        public DocumentClass ExpectedParentDocumentClass;
        public Document ParentDocument;
        public SubDocument SubDocument;
        public SubDocument ParentSubDocument;
        public TabItem ParentTab;
        /// <summary>
        /// True when the selected party account has BILLWISE set to "Y"; together with the document
        /// class and balance flag it decides whether the Bill button appears.
        /// </summary>
        public bool Billwise { get; set; }
        /// <summary>
        /// Written to FinHead as BILL "Y"/"N". It is true by default for new billwise documents and
        /// false when the bill dialog's skip box is checked.
        /// </summary>
        public bool BillAllocated { get; set; }
        /// <summary>
        /// Credit period loaded from ACCOUNTINFO and then overwritten by the bill dialog; saved as
        /// CREDITPERIOD.
        /// </summary>
        public int CreditPeriod { get; set; }
        /// <summary>
        /// Amount from the bill dialog that ShowBillStatus adds to the bill allocations before
        /// comparing the total with Net.
        /// </summary>
        public decimal PriorPeriod { get; set; }
        /// <summary>
        /// True when the party is itself a subaccount-bearing account or a special control account.
        /// Saving then requires a Subaccount to be chosen.
        /// </summary>
        public bool SubAccount { get; set; }
        /// <summary>
        /// Host dashboard. It must be assigned before Start, because errors during start, the
        /// dialogs' owner window and the closing of the tab all go through it.
        /// </summary>
        public DashBoardWrapper DashBoard = null;
        /// <summary>
        /// Handle that the dashboard uses to identify this tab in RemoveDocument.
        /// </summary>
        public DocumentObject DocumentObject = null;
        public DocumentEditMode Mode;
        /// <summary>
        /// Grid rows as FinanceObject items. It is created in StartDocument before StartGrid,
        /// because the grid's BrowseList wraps this same list and UpdateDisplay and BuildFinDetail
        /// read it directly.
        /// </summary>
        public List<object> FinList;
        /// <summary>
        /// Connection field shared by StartDocument and several handlers. Each of them sets it,
        /// uses it and closes it within its own try/finally.
        /// </summary>
        public SqlConnection Connection;
        public DataRow TransRow;
        public DataRow TransInfo;
        public ProcessKeys ProcessKeys;
        public bool IsPanelOpen;
        public bool IsViewMode = false;
        public bool IsContra = false;
        public List<object> Bills;
        /// <summary>
        /// One-row header table rebuilt by BuildFinHead on every validation.
        /// </summary>
        public DataTable FinHead;
        /// <summary>
        /// Ledger lines rebuilt by BuildFinDetail on every validation.
        /// </summary>
        public DataTable FinDetail;
        /// <summary>
        /// Advance-tax state created in StartDocument; BuildFinHead reads InOut, SupplyTypeID and
        /// AdvanceType from it, and FinBoxWrite reads its table.
        /// </summary>
        public AdvanceGST AdvanceGST;
        /// <summary>
        /// Taken from Settings.Till when the control is created. Save_Document refuses to save
        /// while Settings.UseTill is set and this is not above zero.
        /// </summary>
        public int Till = Settings.Till;
        /// <summary>
        /// Codes compared with Document.DType throughout the control to choose between the receipt,
        /// payment and journal behaviour.
        /// </summary>
        public string RECEIPT = "REC";
        public string PAYMENT = "PAY";
        public string JOURNAL = "JOU";
        /// <summary>
        /// Defaults to the document looked up for the journal code. Every DType check reads
        /// whatever Document holds when StartDocument runs.
        /// </summary>
        public Document Document = Document.GetDocument("JOU");
        public Country Country = Settings.Country;
        public bool Valid = true;
        public bool Processing = true;
        public string XMLProperties = "";
        /// <summary>
        /// Lock object guarding the check-and-set of DocumentStarted in AllLoaded.
        /// </summary>
        public object SyncObject = new();
        /// <summary>
        /// Set by the Loaded event; both this flag and StartCalled must be true before the document
        /// starts.
        /// </summary>
        private bool FinBoxLoaded = false;
        private bool StartCalled = false;
        /// <summary>
        /// Set inside the lock so that StartDocument runs at most once, even though Loaded can fire
        /// again while the asynchronous start is still running.
        /// </summary>
        private bool DocumentStarted = false;
        /// <summary>
        /// Set by FinBoxWrite after a successful save; Save_Document checks it so that a second
        /// click cannot write the same voucher twice.
        /// </summary>
        public bool Saved = false;
        /// <summary>
        /// Set only after StartDocument finishes without error. Checkbox handlers test it so that
        /// changes made while loading do not clear other boxes or move focus.
        /// </summary>
        public bool Started = false;

        /// <summary>
        /// Builds the XAML tree only; no data is read until both Loaded and Start have happened.
        /// </summary>
        public FinBox()
        {
            InitializeComponent();
        }

        #region FinBoxRead

        // CALLED EVERY TIME A NEW TAB IS CREATED
        private void FinBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded and Start can arrive in either order; whichever comes second makes AllLoaded
            // start the document.
            FinBoxLoaded = true;
            AllLoaded();
        }

        public void Start() // Called by DashBoard
        {
            // Records the dashboard's request; the document only starts once the control has also
            // been loaded.
            StartCalled = true;
            AllLoaded();
        }

        public void AllLoaded()
        {
            // All three conditions are needed: the control has not finished starting, Start was
            // called, and the visual tree is loaded. The lock with a second flag then lets only
            // the first caller proceed.
            if (Started == false && StartCalled == true && FinBoxLoaded == true)
            {
                lock (SyncObject)
                {
                    if (DocumentStarted == false)
                    {
                        DocumentStarted = true;
                        StartDocument();
                    }
                }
            }
        }        

        /// <summary>
        /// Runs the start sequence as async void, so every failure has to be handled here. It shows
        /// a wait panel, connects, prepares the controls, grid and tax state, reads the document,
        /// and only then sets Started and applies view mode, focus and permission checks.
        /// </summary>
        public async void StartDocument()
        {
            // Wait
            StartWait();
            // Cleared so that the finally block never closes a connection left in the field by an
            // earlier handler if GetConnectionAsync throws.
            Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // Runs before StartGrid because the grid's SaltName and the footer setting are
                // assigned in SetControls.
                SetControls();
                // Must exist before StartGrid, which builds the grid's BrowseList over this list.
                FinList = new List<object>();
                StartGrid();

                // Constructed before ReadDatabase so that the read and the later Advance dialog
                // and BuildFinHead all work on this one instance.
                AdvanceGST = new AdvanceGST(Document, IsViewMode);

                await ReadDatabase();
            }
            catch (Exception ee)
            {
                // Any failure while starting is shown to the user and the document is closed;
                // finally still closes the connection and ends the wait.
                ExceptionMessage.ShowError(ee, "Transaction");
                // Closes the tab on failure. The return leaves Started false, but the finally
                // block still runs first.
                DashBoard.RemoveDocument(DocumentObject);
                return;
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // From this point the checkbox and session handlers respond to user changes.
            Started = true;

            if (IsViewMode == true)
            {
                SetViewMode();
            }

            SavedGridColumn.ApplySavedColumns(FinGrid);
            FinGrid.SetToColumnName("Name");
            FinGrid.RefreshGrid();

            // For receipts and payments, the other-details section starts collapsed when the first
            // grid row has no account, as in a new document.
            if (Document.DType != JOURNAL)
            {
                if (FinList.Count <= 0 || ((FinanceObject)FinList[0]).Account <= 0)
                {
                    TableCaption.IsExpanded = false;
                }
            }

            // New receipts and payments start on the cash amount; journals and documents in view
            // mode start on the grid.
            if (IsViewMode == false && Document.DType != JOURNAL)
            {
                CashAmount.Focus();
            }
            else
            {
                PushFocus();
            }
            // The date picker stays editable only for users holding the Date token on
            // DocumentCRUD.
            DocDate.IsEnabled = AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Date);

            //AUTOSAVE PARKED JOURNALS
            if (Settings.Global.AutoSaveParkedDocs == true && Document.DType == JOURNAL && Mode == DocumentEditMode.New && DocumentClass == DocumentClass.Regular)
                await ReadParkedJournalAsync();
            // Runs after any parked-journal import; it gives the party picker the subdocument and
            // sets its IsCash flag.
            PartyAccount.SubDocument = SubDocument;
            PartyAccount.IsCash = true;
            
            // Non-administrators whose role differs from a subdocument role above zero can look at
            // the document but the Save button is disabled.
            if (Settings.Global.IsDataAdministrator == false && SubDocument.Role > 0 && Settings.Role != SubDocument.Role)
            {
                SaveButton.IsEnabled = false;
                AlertBox.MessageBoxEx("Access denied (Role) !", "Role", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Replaces today's date with the remembered Settings.CurrentDate only when the user may
        /// change dates and the remembered date lies between StartDate and EndDate inclusive;
        /// otherwise the Today default set in SetControls stays.
        /// </summary>
        public void GetCurrentDate()
        {
            if (Settings.CurrentDate != null && AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Date))
                if (Settings.CurrentDate.Value >= Settings.StartDate.Value)
                    if (Settings.CurrentDate.Value <= Settings.EndDate.Value)
                        DocDate.OriginalDate = Settings.CurrentDate;
        }

        /// <summary>
        /// Called after a successful write. For new regular documents it remembers the document
        /// date, which GetCurrentDate then offers to the next new document.
        /// </summary>
        public void SetCurrentDate()
        {
            if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Date) && Mode == DocumentEditMode.New && DocumentClass == DocumentClass.Regular)
                Settings.CurrentDate = DocDate.Date;
        }

        /// <summary>
        /// Sets dates, state, captions, pay modes and visibility according to the document type.
        /// Underscores in captions such as "D_ebit" mark WPF access keys, which is why messages
        /// elsewhere strip them with Replace("_", "").
        /// </summary>
        public void SetControls()
        {
            Bills = new List<object>();
            DocDate.OriginalDate = Settings.Today;
            DocDate.StartDate = Settings.StartDate;
            DocDate.EndDate = Settings.EndDate;
            GetCurrentDate();
            State.ID = Settings.StateId;
            State.ReadMemoryData(true);
            // In a receipt the cash account is debited and the party credited; in a payment the
            // sides are reversed, and the labels follow that.
            CashSide.Content = Document.DType == RECEIPT ? "D_ebit" : "Cr_edit";
            Party.Content = (Document.DType == RECEIPT ? "Payor" : "Payee") + " or " + (Document.DType == RECEIPT ? "Income" : "Expense");
            PartySide.Content = (Document.DType == RECEIPT ? "Credit" : "Debit");
            PartyAccount.Description = (string)Party.Content;
            TableCaption.Header = (Document.DType == JOURNAL ? "TRANSACTION DETAILS" : "OTHER TRANSACTION DETAILS");
            TotalCaption.Content = (Document.DType == RECEIPT ? "Received" : "Paid");
            AltKeys.Text = "Hide Side Panels : Alt+X" + (Document.DType == JOURNAL ? "" : "   Bill Payment Tracking : Alt+Z");
            if (Document.DType == JOURNAL) FinGrid.ShowFooter = true;
            // The salt combines document name, subdocument id and type code, so saved column
            // layouts are kept separately for each document variant.
            FinGrid.SaltName = Document.Name + SubDocument.ID.ToString() + Document.DType;

            GST.Header = Settings.Global.TaxSystem + " Adjustments";
            Adjustment.Content = Settings.Global.TaxSystem + " Adjustments";
            AdvanceButton.Content = Settings.Global.TaxSystem + " of Advance or Ref_und";

            // SelectedIndex 0 guarantees a selected PaymentMode, which BuildFinHead casts when
            // saving.
            PayMode.ItemsSource = GeneralLists.PaymentModes;
            PayMode.SelectedIndex = 0;

            // Journals have no cash, party, address or advance section. Receipts and payments hide
            // the journal-only appropriation, exchange, tax adjustment and mode options.
            if (Document.DType == JOURNAL)
            {
                Cash.Visibility = Visibility.Collapsed;
                CashAccount.Visibility = Visibility.Collapsed;
                CashSide.Visibility = Visibility.Collapsed;
                CashAmount.Visibility = Visibility.Collapsed;
                Party.Visibility = Visibility.Collapsed;
                PartyAccount.Visibility = Visibility.Collapsed;
                PartySide.Visibility = Visibility.Collapsed;
                PartyAmount.Visibility = Visibility.Collapsed;
                DocumentName.Visibility = Visibility.Collapsed;
                DocName.Visibility = Visibility.Collapsed;
                CountryName.Visibility = Visibility.Collapsed;
                PartyCountry.Visibility = Visibility.Collapsed;
                PayModePanel.Visibility = Visibility.Collapsed;
                BankDetailCaption.Visibility = Visibility.Collapsed;
                Bank.Visibility = Visibility.Collapsed;
                WorkOrderCaption.Visibility = Visibility.Collapsed;
                WorkOrder.Visibility = Visibility.Collapsed;
                ProjectCaption.Margin = new Thickness(0);
                Address.Visibility = Visibility.Collapsed;
                Advance.Visibility = Visibility.Collapsed;
                AdvanceButton.Visibility = Visibility.Collapsed;
                TotalPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                Appropriation.Visibility = Visibility.Collapsed;
                ExchangePL.Visibility = Visibility.Collapsed;
                Adjustment.Visibility = Visibility.Collapsed;
                GSTAdjustment.Visibility = Visibility.Collapsed;
                ModePanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the control for the current Mode and then sets captions and icons. It returns true
        /// only when an existing document was read; New mode always returns false, and
        /// StartDocument does not use the result.
        /// </summary>
        public async Task<bool> ReadDatabase()
        {
            bool Done = false;

            switch (Mode)
            {
                case DocumentEditMode.New:

                    // Adds the first blank row so the grid has a line to edit.
                    FinanceObject.AddObject(FinList);

                    // Preselects the subdocument's main cash or bank account, but only when the
                    // account-name query returns a row.
                    if (Document.DType != JOURNAL && SubDocument.MainAccount > 0)
                    {
                        string SqlText = "SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @ID;";
                        SqlCommand Command = new SqlCommand(SqlText, Connection);
                        Command.Parameters.AddWithValue("@ID", SubDocument.MainAccount);
                        var obj = await Command.ExecuteScalarAsync();
                        if (obj != null)
                        {
                            CashAccount.ID = SubDocument.MainAccount;
                            CashAccount.EntityName = (string)obj;
                        }
                    }

                    break;

                case DocumentEditMode.View:
                case DocumentEditMode.Edit:

                    // FinBoxRead fills this control's fields for the parent document; if it
                    // reports failure the document can still be viewed but not saved.
                    Done = await FinBoxRead.ReadDocument(this, ParentId);

                    if (Done == false) SaveButton.IsEnabled = false;

                    break;
            }

            if (Document.DType != JOURNAL)
            {
                DocIcon.IconType = Document.DType == RECEIPT ? IconType.Receipt : IconType.Payment;
                // A contra entry reuses the payment or receipt layout with "From"/"To" captions,
                // and the party picker is limited to the same account types as the cash account.
                if (IsContra)
                {
                    DocIcon.IconType = IconType.ContraEntry;
                    Cash.Content = "To";
                    Party.Content = "From";
                    PartyAccount.AllowedTypes = CashAccount.AllowedTypes;
                    TotalCaption.Content = "Amount";
                }
            }

            Caption.Text = (!IsContra ? Document.Name : GlobalStrings.ContraEntry);
            SubCaption.Content = SubDocument.Name;
            DocTypeMode.Content = DocumentClass.ToString() + " [ " + Mode.ToString() + " ]";
            LocationCaption.Text = InventoryLocation.GetLocation(Location);
            // The online receipt button appears only on new regular receipts.
            if (Document.DType == RECEIPT && DocumentClass == DocumentClass.Regular
                && Mode == DocumentEditMode.New)
                OnlineReceipt.Visibility = Visibility.Visible;
            // Recomputes the totals and party amount from whatever was just read.
            UpdateDisplay();
            return Done;
        }
        /// <summary>
        /// Imports one parked journal into this new document and saves it. Item1 true means none
        /// are left, and the user is told how many were imported.
        /// </summary>
        private async Task<bool> ReadParkedJournalAsync()
        {
            var Next = await ParkedJournal.GetNextAsync();
            if (Next.Item1 == true)
            {
                AlertBox.MessageBoxEx("Finished\nImporting " + Settings.Imported.ToString() + " Parked Journal(s) !" +
                    "\n\nPlease restart program.", "Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }

            ParkedJournal Journal = Next.Item2;
            // An invalid parked journal leaves the document open and unsaved.
            if (Journal.IsValid == false)
                return true;
            Settings.Imported += 1;
            // Series 0 is passed as @SERIES when the imported journal is written.
            SubDocument.Series = 0;
            await Journal.ImportParkedDocAsync(this);
            UpdateDisplay();

            // After the configured pause the document is saved. SaveDocument then removes this
            // tab, and any new journal tab that reaches StartDocument under the same settings
            // imports the next parked journal.
            await Task.Delay(Settings.WaitTime);
            SaveDocument();
            return true;
        }
        #endregion FinBoxRead

        #region FinBoxFill

        /// <summary>
        /// Opens the location picker seeded with the current Location; a cancelled dialog keeps the
        /// old location and caption.
        /// </summary>
        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            ReturnValue ReturnParams = new();
            Locations.LocationSelection LocationSelection = new();

            ReturnParams.ID = Location;
            LocationSelection.RetParams = ReturnParams;
            LocationSelection.Owner = DashBoard.Owner;
            LocationSelection.ShowDialog();

            if (ReturnParams.Cancelled == false)
            {
                Location = ReturnParams.ID;
                LocationCaption.Text = ReturnParams.Name;
            }
        }

        /// <summary>
        /// Defines five columns whose FieldName values match FinanceObject properties. ProcessKey
        /// and ProcessData switch on these exact names, so renaming a column means changing those
        /// switches too.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn NewColumn;

            NewColumn = new DGridColumn(DGridColumnType.TextBox, FinGrid);
            NewColumn.DataType = DGridDataType.Integer;
            NewColumn.Header = "No.";
            NewColumn.ToolTip = "Serial Number";
            NewColumn.FieldName = "SNO";
            NewColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            FinGrid.Columns.Add(NewColumn);

            NewColumn = new DGridColumn(DGridColumnType.TextBox, FinGrid);
            NewColumn.DataType = DGridDataType.String;
            NewColumn.Header = "Particulars";
            NewColumn.Footer = "";
            NewColumn.FieldName = "Name";
            NewColumn.Width = 300;
            FinGrid.Columns.Add(NewColumn);

            NewColumn = new DGridColumn(DGridColumnType.TextBox, FinGrid);
            NewColumn.DataType = DGridDataType.Decimal;
            NewColumn.Header = "Debit";
            NewColumn.Footer = "";
            NewColumn.FieldName = "Debit";
            NewColumn.Decimals = Settings.Global.Decimals;
            NewColumn.FormatString = Settings.Global.NumberFormat;
            // Debit and Credit use the global decimals, format and coercion so the entered amounts
            // match how totals are formatted elsewhere.
            NewColumn.CoerceDecimal = Utility.CoerceDecimal;
            NewColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            NewColumn.Width = 108;
            FinGrid.Columns.Add(NewColumn);

            NewColumn = new DGridColumn(DGridColumnType.TextBox, FinGrid);
            NewColumn.DataType = DGridDataType.Decimal;
            NewColumn.Header = "Credit";
            NewColumn.Footer = "";
            NewColumn.FieldName = "Credit";
            NewColumn.Decimals = Settings.Global.Decimals;
            NewColumn.FormatString = Settings.Global.NumberFormat;
            NewColumn.CoerceDecimal = Utility.CoerceDecimal;
            NewColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            NewColumn.Width = 108;
            FinGrid.Columns.Add(NewColumn);

            NewColumn = new DGridColumn(DGridColumnType.TextBox, FinGrid);
            NewColumn.DataType = DGridDataType.String;
            NewColumn.Header = "Narration";
            NewColumn.FieldName = "Narration";
            // FillGrid lets the narration column take the remaining width.
            NewColumn.FillGrid = true;
            FinGrid.Columns.Add(NewColumn);

            FinGrid.Actions.Add("Show Ledger", ShowLedger);
            // The BrowseList wraps the same FinList object, so rows added by ProcessKey or read
            // from the database appear without rebinding.
            FinGrid.BrowseData = new BrowseList(FinGrid, FinList);
            // The key and edit callbacks are cleared again in SetViewMode, which makes the grid
            // read-only.
            FinGrid.ProcessKey = ProcessKey;
            FinGrid.ProcessData = ProcessData;
            FinGrid.Start();
            FinGrid.RefreshGrid();
        }

        public void PushFocus()
        {
            FinGrid.Focus();
        }

        /// <summary>
        /// Recomputes totals and pushes Net into the party amount. Receipt example: cash 1000 and a
        /// discount row with debit 50 give Debit 1050 and Credit 0, so Net is 1050, which is
        /// credited to the party. A payment with cash 1000 and a credit row of 50 gives Net 1050,
        /// which is debited to the party.
        /// </summary>
        public void UpdateDisplay()
        {
            // Called during init, after every data change, after every data read
            Debit = 0;
            Credit = 0;
            foreach (FinanceObject FinObject in FinList)
            {
                // Rows without an account, such as the trailing blank row, are left out of the
                // totals.
                if (FinObject.Account > 0)
                {
                    Debit += FinObject.Debit;
                    Credit += FinObject.Credit;
                }
            }

            if (Document.DType != JOURNAL)
            {
                if (Document.DType == RECEIPT)
                    Debit += CashAmount.Amount;
                else
                    Credit += CashAmount.Amount;
            }
            else
            {
                // Only journals show footers, for example Debit 500.00 and Credit 300.00 while the
                // grid is still 200 out of balance.
                FinGrid.GetColumn("Debit").Footer = Debit.ToString(Settings.Global.NumberFormat);
                FinGrid.GetColumn("Credit").Footer = Credit.ToString(Settings.Global.NumberFormat);
            }

            // For journals Net stays Debit minus Credit; ProcessKey uses its sign to propose a
            // balancing amount.
            Net = Debit - Credit;
            if (Document.DType != JOURNAL)
            {
                if (Document.DType == RECEIPT)
                    Net = Debit - Credit;
                else
                    Net = Credit - Debit;
            }
            // The party amount always follows the computed Net; the Total caption shows only the
            // cash amount.
            PartyAmount.OriginalAmount = Net;
            Total.Content = Utility.GetFormattedAmount(CashAmount.Amount);
            // The bill status depends on Net, so it is refreshed together with it.
            ShowBillStatus();
            FinGrid.RefreshGrid();
        }

        #endregion FinBoxFill        

        #region FinBoxEvents

        /// <summary>
        /// Runs whenever the party picker reports a selection.
        /// </summary>
        private async void Party_Selected(object sender, RoutedEventArgs e)
        {
            await PartySelectedAsync();
        }
        /// <summary>
        /// Loads the newly chosen party's details and then refreshes the totals. With no party
        /// selected it only refreshes the display.
        /// </summary>
        public async Task<bool> PartySelectedAsync()
        {
            if (PartyAccount.ID > 0)
            {
                Connection = null;
                try
                {
                    Connection = ConnectionString.GetConnection();
                    await GetParty(Connection, PartyAccount.ID, true);
                }
                catch (Exception exc)
                {
                    // The caption's access-key underscore is removed before the caption is used as
                    // the error title.
                    ExceptionMessage.ShowError(exc, ((string)Party.Content).Replace("_", ""));
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
            UpdateDisplay();
            return true;
        }

        /// <summary>
        /// Restores the home-country defaults and hides the remarks, bill and subaccount state of
        /// the previous party before a new party is applied.
        /// </summary>
        public void ResetParty()
        {
            Exchange.OriginalAmount = 0;
            Exchange.IsEnabled = false;
            State.IsEnabled = true;
            State.ID = Settings.StateId;
            State.ReadMemoryData(true);
            Country = Settings.Country;
            PartyCountry.Text = Country.Name;

            Remarks.ToolTip = null;                             // Hide Remarks button
            Remarks.Visibility = Visibility.Collapsed;

            BillAllocated = false;                              // Bill
            Bill.Visibility = Visibility.Collapsed;

            SubAccount = false;
            // The subaccount picker is cleared and detached from any control account until
            // GetParty links it again.
            Subaccount.ResetData();                             // Subaccount
            Subaccount.Account = 0;
            Subaccount.AccountName = "";

            ResetAddress();
        }

        /// <summary>
        /// Clears the address fields and hides the foreign state-name field; StateNameCaption takes
        /// the home country's state label.
        /// </summary>
        public void ResetAddress()
        {
            AddressA.Text = "";
            AddressB.Text = "";
            City.Text = "";
            Tin.Text = "";
            PAN.Text = "";
            StateNameCaption.Text = Settings.Country.StateType;
            StateNameCaption.Visibility = Visibility.Collapsed;
            StateName.Visibility = Visibility.Collapsed;
            Pin.Text = "";
            Phone.Text = "";
        }

        /// <summary>
        /// Reads ACCOUNT, then ACCOUNTINFO, and when asked also the default POS address, before
        /// touching the screen. If any read or check fails, the error is shown and false is
        /// returned with the previous party display untouched. The optional transaction is attached
        /// to every query made with this command.
        /// </summary>
        public async Task<bool> GetParty(SqlConnection Connection, int Id, bool GetDefaultBillTo, SqlTransaction ReadTransaction = null)
        {
            bool Done = false;
            int BillToID = 0;
            int AccountCountryID = 0;
            DataRow AccountRow = null, AccountInfoRow = null;
            Country PartyCountry = Settings.Country;
            bool ForeignParty = false;

            DataRow POSAddressRow = null;

            try
            {
                SqlCommand Command = new(@"SELECT * FROM ONEX.ACCOUNT WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Id);
                Command.Transaction = ReadTransaction;
                SqlDataAdapter DataAdapter = new SqlDataAdapter(Command);
                DataTable Table = await AsyncSQL.GetTable(DataAdapter);
                // Exactly one row is required; zero rows produce "Invalid Account !".
                if (Table.Rows.Count == 1)
                {
                    AccountRow = Table.Rows[0];
                    // Accounts whose ACTIVE value is not "Y" are refused with their name in the
                    // message.
                    if ((string)AccountRow["ACTIVE"] != "Y")
                        throw new DorlenoException((string)AccountRow["NAME"] + "\nis not enabled.\n\nCan not select this account here !");
                }
                else
                    throw new DorlenoException("Invalid Account !");

                // The same command object and its @ID parameter are reused, so only the SQL text
                // changes.
                Command.CommandText = "SELECT * FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ID;";
                DataAdapter = new SqlDataAdapter(Command);
                Table = await AsyncSQL.GetTable(DataAdapter);
                if (Table.Rows.Count == 1)
                {
                    AccountInfoRow = Table.Rows[0];
                    AccountCountryID = (int)AccountInfoRow["COUNTRY"];
                    // A country other than the home country marks the party as foreign and loads
                    // that country, with its exchange rate and state label.
                    if (AccountCountryID != Settings.CountryId)
                    {
                        ForeignParty = true;
                        PartyCountry = Country.GetCountry(AccountCountryID, Connection, ReadTransaction);
                    }
                }
                else
                    throw new DorlenoException("Invalid Account Details !");

                if (GetDefaultBillTo == true)
                {
                    BillToID = EntityObjects.GetDefaultPOSAddress(Id, Connection, null);
                    if (BillToID > 0)
                    {
                        Command.CommandText = "SELECT * FROM ONEX.POSADDRESS WHERE ID = @BILLTO;";
                        // @BILLTO is added beside the existing @ID parameter on the reused
                        // command.
                        Command.Parameters.AddWithValue("@BILLTO", BillToID);
                        DataAdapter = new SqlDataAdapter(Command);
                        Table = await AsyncSQL.GetTable(DataAdapter);
                        if (Table.Rows.Count == 1)
                        {
                            POSAddressRow = Table.Rows[0];
                        }
                        else
                            throw new DorlenoException("Invalid Address !");
                    }
                }

                Done = true;
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Select Account");
            }

            if (Done == true)
            {
                // Clears every trace of the old party before the new values are applied.
                ResetParty();

                PartyAccount.ID = Id;
                PartyAccount.EntityName = (string)AccountRow["NAME"];

                // Flags are stored as "Y"/"N" strings; anything else counts as false.
                Billwise = ((string)AccountInfoRow["BILLWISE"] == "Y" ? true : false);
                CreditPeriod = (int)AccountInfoRow["CREDITPERIOD"];

                // SUBACCOUNT "Y" makes the party itself the control for the subaccount picker.
                // Otherwise SPLCONTROL "Y" links the picker to the account in CONTROLID.
                SubAccount = ((string)AccountInfoRow["SUBACCOUNT"] == "Y" ? true : false);
                if (SubAccount == false)
                {
                    SubAccount = ((string)AccountInfoRow["SPLCONTROL"] == "Y" ? true : false);
                    if (SubAccount == true)
                        Subaccount.Account = (int)AccountInfoRow["CONTROLID"];
                }
                else
                    Subaccount.Account = PartyAccount.ID;

                Subaccount.IsEnabled = SubAccount;
                if (SubAccount == true)
                {
                    // With subaccounts the address comes from the chosen subaccount through
                    // Subaccount_EntityChanged, so the default address is dropped.
                    BillToID = 0;
                    Subaccount.AccountName = PartyAccount.EntityName;
                    SubaccountCaption.ToolTip = "Select Subaccount of\n" + PartyAccount.EntityName;
                }
                else SubaccountCaption.ToolTip = null;

                if (string.IsNullOrEmpty((string)AccountInfoRow["REMARKS"]) == false)
                {
                    Remarks.ToolTip = (string)AccountInfoRow["REMARKS"];
                    Remarks.Visibility = Visibility.Visible;
                }

                // Bill tracking appears only for billwise parties on regular documents of a type
                // whose Balance is "Y"; new documents default to allocation being on.
                if (Billwise == true && DocumentClass == DocumentClass.Regular && Document.Balance == "Y")
                {
                    Bill.Visibility = Visibility.Visible;
                    if (Mode == DocumentEditMode.New)
                        BillAllocated = true;
                }

                BillTo = BillToID;

                IsForeign = ForeignParty;
                Country = PartyCountry;
                this.PartyCountry.Text = Country.Name;
                StateNameCaption.Text = Country.StateType;
                // Foreign parties get an exchange rate and a free-text state name in place of the
                // State picker.
                if (IsForeign)
                {
                    Exchange.OriginalAmount = Country.ExchangeRate;
                    Exchange.IsEnabled = true;                      // Enable Exchange Rate
                    State.ResetData();
                    State.IsEnabled = false;                        // Disable State
                    StateNameCaption.Visibility = Visibility.Visible;
                    StateName.Visibility = Visibility.Visible;
                }
                else
                    State.IsEnabled = true;             // Enable State

                // The address row is applied only when a default address survived, which is never
                // the case for subaccount parties.
                if (BillTo > 0)
                    SetAddress(POSAddressRow);
            }
            return Done;
        }

        /// <summary>
        /// Copies an address row into the address fields. Each column is cast directly, so the row
        /// must hold non-null values of these types. IsForeign must already be set, because it
        /// picks STATENAME text or a State id.
        /// </summary>
        public void SetAddress(DataRow POSAddressRow)
        {
            AddressA.Text = (string)POSAddressRow["ADDRESSA"];
            AddressB.Text = (string)POSAddressRow["ADDRESSB"];
            City.Text = (string)POSAddressRow["CITY"];
            Tin.Text = (string)POSAddressRow["TIN"];
            PAN.Text = (string)POSAddressRow["PAN"];
            if (IsForeign == false)
            {
                State.ID = (int)POSAddressRow["STATE"];
                State.ReadMemoryData(true);
            }
            else
                StateName.Text = (string)POSAddressRow["STATENAME"];
            Pin.Text = (string)POSAddressRow["PIN"];
            Phone.Text = (string)POSAddressRow["MOBILE"];
        }

        /// <summary>
        /// Asks for confirmation before closing unsaved work; the status message names the
        /// document, or "contra entry", and its mode.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx((!IsContra ? Document.Name : GlobalStrings.ContraEntry) + "\n" + DocumentClass.ToString() + " [ " + Mode.ToString() + " ]\n\nExit without saving ?"
                , "Transaction", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DashBoard.WriteStatusMessage("Document " + ((!IsContra ? Document.Name : GlobalStrings.ContraEntry)) + " [ " + Mode.ToString() + " ] is not saved [ Cancelled ].");
                DashBoard.RemoveDocument(DocumentObject);
            }
            else PushFocus();
        }

        /// <summary>
        /// Leaving the cash amount recalculates Net and the party amount.
        /// </summary>
        private void Cash_Leave(object sender, RoutedEventArgs e)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// Opens the bill allocation dialog for the current party and copies back the credit
        /// period, the skip state and the prior-period amount. If no cash amount was entered, it
        /// fills the cash amount from the allocation and keeps any discount for the next grid row.
        /// </summary>
        private void Bill_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared first so a discount from an earlier dialog cannot carry over.
                Discount = 0;
                Billwise BillDialog = new();
                BillDialog.Params = new BillParams(this);
                BillDialog.Owner = DashBoard.Owner;
                BillDialog.ShowDialog();

                CreditPeriod = (int)BillDialog.CreditPeriod.Amount;
                BillAllocated = !BillDialog.SkipBill.IsChecked.Value;
                PriorPeriod = BillDialog.PriorPeriod.Amount;

                // Only a zero cash amount is replaced. Example: bills of 1000 with a discount of
                // 50 set the cash to the dialog's allocation and Discount to 50, which ProcessKey
                // later turns into a row.
                if (CashAmount.Amount == 0)
                {
                    if (BillDialog.Discount > 0)
                        Discount = BillDialog.Discount;
                    CashAmount.OriginalAmount = BillDialog.Allocation;
                    UpdateDisplay();
                }

                ShowBillStatus();
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Error");
            }
        }

        /// <summary>
        /// Compares the prior-period amount plus every bill allocation with Net. Example: with Net
        /// 1000, allocations of 600 and 400 give "Fully Allocated", 800 gives "Partially
        /// Allocated", and 1100 gives "Excess Allocated".
        /// </summary>
        public void ShowBillStatus()
        {
            // If Bill allocated Show Bill Status
            if (Bill.Visibility == Visibility.Visible)
            {
                decimal TotalBillAllocation = PriorPeriod;
                foreach (BillObject Bill in Bills)
                    TotalBillAllocation += Bill.Allocation;

                if (TotalBillAllocation == 0)
                    BillStatus.Text = "Bill : Not Allocated" + (BillAllocated == false ? " (Skipped)" : "");
                else if (TotalBillAllocation < Net)
                    BillStatus.Text = "Bill : Partially Allocated";
                else if (TotalBillAllocation == Net)
                    BillStatus.Text = "Bill : Fully Allocated";
                else BillStatus.Text = "Bill : Excess Allocated";
            }
            else BillStatus.Text = "";
        }

        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            DashBoard.CloseAllPanes();
        }

        /// <summary>
        /// Lets the user pick another bill-to address of the party. It reloads the fields only when
        /// a different id comes back, and keeps the old BillTo if the read fails.
        /// </summary>
        private void Change_Address(object sender, RoutedEventArgs e)
        {
            if (PartyAccount.ID > 0 && BillTo > 0)
            {
                ReturnValue ReturnParams = new();
                Accounts.AddressSelection AddressSelection = new();

                ReturnParams.AccountName = PartyAccount.EntityName;
                ReturnParams.Account = PartyAccount.ID;
                ReturnParams.ID = BillTo;
                ReturnParams.AddressType = Accounts.AddressType.BillTo;
                AddressSelection.RetParams = ReturnParams;
                AddressSelection.Owner = DashBoard.Owner;
                AddressSelection.ShowDialog();

                if (ReturnParams.Cancelled == false && ReturnParams.ID != BillTo)
                {
                    Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        string SqlText = "SELECT * FROM ONEX.POSADDRESS WHERE ID = @ID;";
                        SqlCommand Command = new(SqlText, Connection);
                        Command.Parameters.AddWithValue("@ID", ReturnParams.ID);
                        DataSet Ds = new();
                        SqlDataAdapter DataAdapter = new(Command);
                        DataAdapter.Fill(Ds, "T");

                        DataTable Table = Ds.Tables["T"];
                        if (Table.Rows.Count == 1)
                        {
                            DataRow ROW = Table.Rows[0];
                            AddressA.Text = (string)ROW["ADDRESSA"];
                            AddressB.Text = (string)ROW["ADDRESSB"];
                            City.Text = (string)ROW["CITY"];
                            Tin.Text = (string)ROW["TIN"];
                            PAN.Text = (string)ROW["PAN"];
                            // Foreign parties keep a free-text state name; home parties set the
                            // State id and reload its display.
                            if (IsForeign)
                            {
                                StateName.Text = (string)ROW["STATENAME"];
                            }
                            else
                            {
                                State.ID = (int)ROW["STATE"];
                                State.ReadMemoryData(true);
                            }
                            Pin.Text = (string)ROW["PIN"];
                            Phone.Text = (string)ROW["MOBILE"];
                            // BillTo changes only after every field was read without error.
                            BillTo = ReturnParams.ID;
                        }
                        else
                            throw new DorlenoException("Invalid Address !");
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, ((string)Party.Content).Replace("_", ""));
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
        }

        /// <summary>
        /// Grid key callback that returns true when the key was handled. The first switch handles
        /// special keys. If none handled it, edit keys or Enter open an editor for the current
        /// column, or an account picker in the Name column. Any change to an account or amount ends
        /// in UpdateDisplay.
        /// </summary>
        public bool ProcessKey(DGrid grid, Key key)
        {
            bool Done = false;
            bool NameOrDebitOrCredit = false;
            DGridColumn d = grid.ActiveColumns[grid.CurrentColumn];
            FinanceObject f = (FinanceObject)grid.GetCurrentDataObject();
            try
            {
                bool Editing = DGrid.IsEditKey(key);
                // Keys pressed with Alt are shortcuts, so they never start editing.
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) Editing = false;

                switch (key)
                {
                    case Key.Enter:
                        // With JM unchecked in a journal, Enter on an empty amount cell fills the
                        // balancing amount. Example: existing credits of 300 and no debits give
                        // Net -300, so Enter on an empty Debit cell while RM is checked sets Debit
                        // 300.
                        if (Document.DType == JOURNAL && f.Account > 0)
                            if (JM.IsChecked == false)
                            {
                                if (RM.IsChecked == true &&
                                    d.FieldName == "Debit" && f.Debit == 0)
                                {
                                    f.Debit = Math.Abs(Net);
                                    f.Credit = 0;
                                    NameOrDebitOrCredit = true;
                                    Done = true;
                                }
                                if (PM.IsChecked == true &&
                                    d.FieldName == "Credit" && f.Credit == 0)
                                {
                                    f.Credit = Math.Abs(Net);
                                    f.Debit = 0;
                                    NameOrDebitOrCredit = true;
                                    Done = true;
                                }
                            }
                        break;
                    case Key.Delete:
                        // Delete in the Name column clears the whole row but keeps it in the list.
                        if (d.FieldName == "Name" && f.Account > 0)
                        {
                            f.Reset();
                            NameOrDebitOrCredit = true;
                            Done = true;
                        }
                        break;
                    case Key.Up:
                        if (((BrowseList)grid.BrowseData).IsFirstRow)
                        {
                        }
                        break;
                    case Key.Down:
                        // Down on the last row appends a blank row and moves to its Name column,
                        // so the list grows one row at a time.
                        if (((BrowseList)grid.BrowseData).IsLastRow)
                        {
                            FinanceObject.AddObject(((BrowseList)grid.BrowseData).List);
                            grid.SetToColumnName("Name");
                            grid.RefreshGrid();
                        }
                        break;
                    case Key.Escape:
                        break;
                }

                // IF THERE WAS A PROCESS KEY 'ENTER' 'DELETE' STOP NOW 
                if (Done == false)
                {
                    if (Editing == true || key == Key.Enter)
                    {
                        switch (d.FieldName)
                        {
                            case "Name":
                                // GetAccount opens the picker; a newly accepted account with no
                                // amounts yet gets a suggested amount or at least a target column.
                                if (GetAccount(f, key))
                                {
                                    if (f.Debit == 0 && f.Credit == 0)
                                    {
                                        if (Document.DType == JOURNAL)
                                        {
                                            if (JM.IsChecked == true)
                                            {
                                                // With JM checked, the new row takes the amount that
                                                // balances the journal. Example: Net 500 gives
                                                // Credit 500; Net -200 gives Debit 200; Net 0 only
                                                // moves to Debit.
                                                if (Net != 0)
                                                {
                                                    if (Net > 0)
                                                    {
                                                        f.Credit = Net;
                                                        grid.SetToColumnName("Credit");
                                                    }
                                                    else
                                                    {
                                                        f.Debit = Math.Abs(Net);
                                                        grid.SetToColumnName("Debit");
                                                    }
                                                }
                                                else
                                                    grid.SetToColumnName("Debit");
                                            }
                                            else
                                            {
                                                if (PM.IsChecked == true)
                                                    grid.SetToColumnName("Debit");
                                                else
                                                    grid.SetToColumnName("Credit");
                                            }
                                        }
                                        else
                                        {
                                            if (Document.DType == RECEIPT)
                                            {
                                                // For a receipt with cash 1000 and Discount 50, the
                                                // row gets Debit 50 and cash drops to 950.
                                                // UpdateDisplay then still credits the party 1000,
                                                // that is 950 plus 50.
                                                if (Discount > 0 && CashAmount.Amount > Discount)
                                                {
                                                    f.Debit = Discount;
                                                    CashAmount.OriginalAmount = CashAmount.Amount - Discount;
                                                }
                                                grid.SetToColumnName("Debit");
                                            }
                                            else
                                            {
                                                if (Discount > 0 && CashAmount.Amount > Discount)
                                                {
                                                    f.Credit = Discount;
                                                    CashAmount.OriginalAmount = CashAmount.Amount - Discount;
                                                }
                                                grid.SetToColumnName("Credit");
                                            }

                                            // The discount is used by the first account picked
                                            // after the bill dialog and then cleared, whether or
                                            // not it was applied.
                                            Discount = 0;
                                        }
                                    }
                                }
                                // The Name column always counts as handled, even when the picker
                                // was cancelled, so the grid does no default editing.
                                NameOrDebitOrCredit = true;
                                Done = true;
                                break;
                            case "Debit":
                                // Amount and narration cells open an editor only after an account
                                // has been chosen for the row.
                                if (f.Account > 0)
                                {
                                    grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                    Done = true;
                                }
                                break;
                            case "Credit":
                                if (f.Account > 0)
                                {
                                    grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                    Done = true;
                                }
                                break;
                            case "Narration":
                                if (f.Account > 0)
                                {
                                    grid.SetEditMode(DGridEditBoxType.TextBox);
                                    Done = true;
                                }
                                break;
                        }
                        // Enter is always consumed once the column switch has run.
                        if (key == Key.Enter) Done = true;
                    }
                }
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Error");
            }

            if (NameOrDebitOrCredit == true) UpdateDisplay();
            return Done;
        }

        /// <summary>
        /// Opens the account picker for one grid row and writes the chosen id and name into it. It
        /// returns true only when a selection was accepted. Allowed type letters differ for
        /// journals, which gain "C" while JM is unchecked.
        /// </summary>
        public bool GetAccount(FinanceObject F, Key key)
        {
            bool Done = false;
            Accounts.AccountSelection AccountSelection = new();
            ReturnValue ReturnParams = new();

            ReturnParams.ID = F.Account;
            ReturnParams.Key = key;

            ReturnParams.AllowedTypes = Document.DType == JOURNAL ? "PSDRAOV" : "PSDROV";
            if (Document.DType == JOURNAL)
            {
                if (JM.IsChecked == false)
                    ReturnParams.AllowedTypes += "C";
            }

            AccountSelection.RetParams = ReturnParams;
            AccountSelection.Owner = DashBoard.Owner;
            AccountSelection.ShowDialog();

            if (ReturnParams.Cancelled == false)
            {
                if (Document.DType != JOURNAL)
                {
                    // Outside journals, control and special control accounts are refused; marking
                    // the result cancelled leaves the row unchanged.
                    if (ReturnParams.IsControl == true || ReturnParams.IsSpecialControl == true)
                    {
                        ReturnParams.Cancelled = true;
                        AlertBox.MessageBoxEx(ReturnParams.Name + "\nCan not select a " + (ReturnParams.IsControl == true ? "Control" : "Special Control") + " Account here !", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            if (ReturnParams.Cancelled == false)
            {
                F.Account = ReturnParams.ID;
                F.Name = ReturnParams.Name;
                Done = true;
            }
            return Done;
        }

        /// <summary>
        /// Grid edit-commit callback. Entering an amount on one side zeroes the other, so a row
        /// never carries both a debit and a credit. Narrations are trimmed and cut to 50
        /// characters.
        /// </summary>
        public bool ProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            FinanceObject f = (FinanceObject)grid.EditObject;

            try
            {
                string FieldName = grid.EditColumn.FieldName;
                switch (FieldName)
                {
                    case "Debit":
                        f.Debit = grid.NumberBox.Amount;
                        f.Credit = 0;
                        break;
                    case "Credit":
                        f.Credit = grid.NumberBox.Amount;
                        f.Debit = 0;
                        break;
                    case "Narration":
                        f.Narration = grid.TextBox.Text.Trim();
                        if (f.Narration.Length > 50) f.Narration = f.Narration.Substring(0, 50);
                        break;
                }
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Error");
            }

            // Runs even after an error so that the totals always reflect the row as it stands.
            UpdateDisplay();
            return true;
        }

        /// <summary>
        /// A right click on the narration box offers stored narrations; cancelling keeps the text.
        /// </summary>
        private void Narration_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReturnValue ReturnParams = new();
            Miscellaneous.NarrationSelection NarrationSelection = new();
            NarrationSelection.RetParams = ReturnParams;
            NarrationSelection.Owner = DashBoard.Owner;
            NarrationSelection.ShowDialog();

            if (ReturnParams.Cancelled == false)
            {
                Narration.Text = ReturnParams.Narration;
            }
        }

        /// <summary>
        /// Once started, skipping and printing exclude each other.
        /// </summary>
        private void Skip_Checked(object sender, RoutedEventArgs e)
        {
            if (Started) ToPrint.IsChecked = false;
        }

        private void ToPrint_Checked(object sender, RoutedEventArgs e)
        {
            if (Started) Skip.IsChecked = false;
        }

        private void Advance_Click(object sender, RoutedEventArgs e)
        {
            // The advance-tax dialog opens only when the click left the box checked; it edits the
            // shared AdvanceGST instance.
            if (Advance.IsChecked == true)
            {
                try
                {
                    RAGST Advance = new RAGST();
                    Advance.AdvanceGST = AdvanceGST;
                    Advance.Owner = DashBoard.Owner;
                    Advance.ShowDialog();
                }
                catch (Exception Exc)
                {
                    ExceptionMessage.ShowError(Exc, "Error");
                }
            }

            PushFocus();
        }

        /// <summary>
        /// The Tag values "A", "G" and "E" map to Appropriation, Adjustment and ExchangePL.
        /// Checking one clears the other two, so at most one is set.
        /// </summary>
        private void AGE_Checked(object sender, RoutedEventArgs e)
        {
            // Ensure Appropriation / GST / Exchange Rate Gain/Loss is only checkable-one-at-a-time.
            if (Started)
            {
                string Tag = (string)((CheckBox)sender).Tag;
                switch (Tag)
                {
                    case "A":
                        ExchangePL.IsChecked = false;
                        Adjustment.IsChecked = false;
                        break;
                    case "G":
                        ExchangePL.IsChecked = false;
                        Appropriation.IsChecked = false;
                        break;
                    case "E":
                        Appropriation.IsChecked = false;
                        Adjustment.IsChecked = false;
                        break;
                }
            }
        }

        #endregion FinBoxEvents

        #region FinBoxWrite

        /// <summary>
        /// Builds the one-row header table sent as ONEX.FINHEADTYPE. Table-valued parameters match
        /// columns by position, so the column order here must follow that type, and new columns go
        /// where the type has them. Flags are stored as "Y"/"N" strings.
        /// </summary>
        public void BuildFinHead()
        {
            FinHead = new DataTable();
            DataColumn NewColumn;

            NewColumn = new DataColumn("TRANS", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("GOODSINOUT", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("DOCNAME", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("BILL", typeof(string));             // Bill Allocation Y/N
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("CREDITPERIOD", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("PRIORPERIOD", typeof(decimal));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("PRINTFORM", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("TOPRINT", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("LOCKED", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("SUPPLYTYPE", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("ACCOUNT", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("PEOPLE", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("EXCHANGE", typeof(decimal));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("TAXADJUSTMENT", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("TAXRULE", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("EXCHANGEPL", typeof(string));       // Y N
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("APPROPRIATION", typeof(string));    // Y N
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("ADVANCE", typeof(string));          // Y N
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("ADVANCETYPE", typeof(string));      // R A
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("STATE", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("COUNTRY", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("AMOUNT", typeof(decimal));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("BILLTO", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("DESCRIPTION", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("PAYMODE", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("CHEQUE", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("BANK", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("CSESSION", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("ADDRESSA", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("ADDRESSB", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("CITY", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("STATENAME", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("PIN", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("PHONE", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("TIN", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("TRANSFER", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("PAN", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("NARRATION", typeof(string));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("WORKORDER", typeof(int));
            FinHead.Columns.Add(NewColumn);
            NewColumn = new DataColumn("PROJECT", typeof(int));
            FinHead.Columns.Add(NewColumn);

            DataRow ROW = FinHead.NewRow();

            ROW["TRANS"] = 0;
            ROW["GOODSINOUT"] = AdvanceGST.InOut;
            ROW["DOCNAME"] = DocName.ID;
            ROW["BILL"] = (BillAllocated == true) ? "Y" : "N";
            ROW["CREDITPERIOD"] = CreditPeriod;
            ROW["PRIORPERIOD"] = PriorPeriod;
            ROW["PRINTFORM"] = SubDocument.PrintForm;
            ROW["TOPRINT"] = (ToPrint.IsChecked == true ? "Y" : "N");
            ROW["LOCKED"] = (SubDocument.Locked == true ? "Y" : "N");
            ROW["SUPPLYTYPE"] = (int)AdvanceGST.SupplyTypeID;
            ROW["ACCOUNT"] = PartyAccount.ID;
            ROW["PEOPLE"] = Subaccount.ID;
            ROW["EXCHANGE"] = Exchange.Amount;
            // Tax adjustment and rule ids are sent only when Adjustment is checked; otherwise both
            // are 0.
            if (Adjustment.IsChecked == true)
            {
                ROW["TAXADJUSTMENT"] = TaxAdjustment.ID;
                ROW["TAXRULE"] = TaxRule.ID;
            }
            else
            {
                ROW["TAXADJUSTMENT"] = 0;
                ROW["TAXRULE"] = 0;
            }
            ROW["EXCHANGEPL"] = (ExchangePL.IsChecked == true ? "Y" : "N");
            ROW["APPROPRIATION"] = (Appropriation.IsChecked == true ? "Y" : "N");
            ROW["ADVANCE"] = (Advance.IsChecked == true ? "Y" : "N");
            ROW["ADVANCETYPE"] = AdvanceGST.AdvanceType;
            ROW["STATE"] = State.ID;
            ROW["COUNTRY"] = Country.ID;
            // Receipts and payments send the party amount (Net); journals send the debit total,
            // which equals the credit total once BuildFinDetail has passed.
            ROW["AMOUNT"] = (Document.DType != JOURNAL ? Net : Debit);
            ROW["BILLTO"] = BillTo;
            ROW["DESCRIPTION"] = Description.Text;
            ROW["PAYMODE"] = ((PaymentMode)PayMode.SelectedValue).ID;
            ROW["CHEQUE"] = Cheque.Text;
            ROW["BANK"] = Bank.Text;
            ROW["CSESSION"] = Settings.Session;
            ROW["ADDRESSA"] = AddressA.Text;
            ROW["ADDRESSB"] = AddressB.Text;
            ROW["CITY"] = City.Text;
            ROW["STATENAME"] = StateName.Text;
            ROW["PIN"] = Pin.Text;
            ROW["PHONE"] = Phone.Text;
            ROW["TIN"] = Tin.Text;
            // TRANSFER "Y" marks a contra entry.
            ROW["TRANSFER"] = IsContra == true ? "Y" : "N";
            ROW["PAN"] = PAN.Text;
            ROW["NARRATION"] = Narration.Text;
            ROW["WORKORDER"] = WorkOrder.ID;
            ROW["PROJECT"] = Project.ID;

            FinHead.Rows.Add(ROW);
        }

        /// <summary>
        /// Builds the ledger-line table sent as ONEX.FINANCETYPE. Grid rows come first; receipts
        /// and payments then add a cash row and a party row. The totals must balance, and rows get
        /// an opposite account where one side has a single line.
        /// </summary>
        public void BuildFinDetail()
        {
            FinDetail = new DataTable();
            DataColumn NewColumn;

            NewColumn = new DataColumn("TYPE", typeof(string));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("AUTOMATIC", typeof(string));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("ACCOUNT", typeof(int));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("OACCOUNT", typeof(int));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("SUBACCOUNT", typeof(int));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("DEBIT", typeof(decimal));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("CREDIT", typeof(decimal));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("RECONCILED", typeof(string));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("RECONDATE", typeof(System.DateTime));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("EXPENSE", typeof(string));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("NARRATION", typeof(string));
            FinDetail.Columns.Add(NewColumn);
            NewColumn = new DataColumn("COUNTER", typeof(int));
            FinDetail.Columns.Add(NewColumn);

            int Lines = 0;

            foreach (FinanceObject Value in FinList)
            {
                if (Value.Account > 0)
                {
                    // A row with an account but no positive amount stops the save with the account
                    // name. Blank rows without an account are skipped.
                    if (Value.Debit > 0 || Value.Credit > 0)
                    {
                        DataRow ROW = FinDetail.NewRow();
                        ROW["ACCOUNT"] = Value.Account;
                        ROW["OACCOUNT"] = 0;
                        ROW["DEBIT"] = Value.Debit;
                        ROW["CREDIT"] = Value.Credit;
                        ROW["TYPE"] = FinanceObject.GetRowType(FinanceRowType.Other);
                        ROW["SUBACCOUNT"] = 0;
                        ROW["RECONCILED"] = "N";
                        ROW["RECONDATE"] = System.DBNull.Value;
                        ROW["EXPENSE"] = "N";
                        ROW["NARRATION"] = Value.Narration;
                        FinDetail.Rows.Add(ROW);
                        Lines += 1;
                    }
                    else throw new DorlenoException(Value.Name + "\nNo amount !");
                }
            }

            if (Document.DType == JOURNAL)
            {
                // A journal needs at least one line with an account and an amount.
                if (Lines == 0) throw new DorlenoException("No valid row(s) !");
            }
            else
            {
                DataRow ROW = FinDetail.NewRow();
                ROW["ACCOUNT"] = CashAccount.ID;
                ROW["OACCOUNT"] = 0;
                // The cash row is debited for receipts and credited for payments with the cash
                // amount; the party row below takes the opposite side with the party amount.
                ROW["DEBIT"] = (Document.DType == RECEIPT ? CashAmount.Amount : 0);
                ROW["CREDIT"] = (Document.DType == PAYMENT ? CashAmount.Amount : 0);
                ROW["TYPE"] = FinanceObject.GetRowType(FinanceRowType.BankCash);
                ROW["SUBACCOUNT"] = 0;
                ROW["RECONCILED"] = "N";
                ROW["RECONDATE"] = System.DBNull.Value;
                // The cash line is marked reconciled only when the box is checked and a date is
                // present; otherwise RECONDATE stays DBNull.
                if (Reconciled.IsChecked == true && ReconDate.Date != null)
                {
                    ROW["RECONCILED"] = "Y";
                    ROW["RECONDATE"] = ReconDate.Date;
                }
                ROW["EXPENSE"] = "N";
                ROW["NARRATION"] = "";
                FinDetail.Rows.Add(ROW);

                ROW = FinDetail.NewRow();
                ROW["ACCOUNT"] = PartyAccount.ID;
                ROW["OACCOUNT"] = 0;
                ROW["DEBIT"] = (Document.DType == PAYMENT ? PartyAmount.Amount : 0);
                ROW["CREDIT"] = (Document.DType == RECEIPT ? PartyAmount.Amount : 0);
                ROW["TYPE"] = FinanceObject.GetRowType(FinanceRowType.Party);
                // Only the party line carries the chosen subaccount; every other line sends 0.
                ROW["SUBACCOUNT"] = Subaccount.ID;
                ROW["RECONCILED"] = "N";
                ROW["RECONDATE"] = System.DBNull.Value;
                ROW["EXPENSE"] = "N";
                ROW["NARRATION"] = "";
                FinDetail.Rows.Add(ROW);
            }

            // THIS IS A RE-SHIFT OPERATION DONE SOLELY TO GET THE OTHER ACCOUNT
            int DebitCount = 0, DebitAccount = 0, CreditCount = 0, CreditAccount = 0;
            decimal DebitTotal = 0, CreditTotal = 0;
            int Counter = 0;
            foreach (DataRow Finance in FinDetail.Rows)
            {
                if ((decimal)Finance["DEBIT"] > 0)
                {
                    DebitCount += 1;
                    DebitAccount = (int)Finance["ACCOUNT"];
                    DebitTotal += (decimal)Finance["DEBIT"];
                }
                else
                {
                    CreditCount += 1;
                    CreditAccount = (int)Finance["ACCOUNT"];
                    CreditTotal += (decimal)Finance["CREDIT"];
                }
                Finance["COUNTER"] = ++Counter;
            }

            // Example: debits 950 and 50 against a credit of 1000 pass, while 1000 against 900, or
            // zero on both sides, stop the save.
            if (DebitTotal != CreditTotal || DebitTotal == 0)
            {
                throw new DorlenoException("Debit Total : " + DebitTotal.ToString(Settings.Global.NumberFormat) +
                        "\nCredit Total : " + CreditTotal.ToString(Settings.Global.NumberFormat) + "\n\nTotals are not equal or zero !");
            }

            // With one debit line, each credit line gets it as OACCOUNT. Example: cash debit 950
            // and discount debit 50 against a party credit of 1000 give the two debit lines
            // OACCOUNT = party, while the party line keeps 0.
            if (DebitCount == 1)
            {
                foreach (DataRow Finance in FinDetail.Rows)
                {
                    if ((decimal)Finance["CREDIT"] > 0)
                        Finance["OACCOUNT"] = DebitAccount;
                }
            }

            if (CreditCount == 1)
            {
                foreach (DataRow Finance in FinDetail.Rows)
                {
                    if ((decimal)Finance["DEBIT"] > 0)
                        Finance["OACCOUNT"] = CreditAccount;
                }
            }
        }

        /// <summary>
        /// Builds both tables first, so balance errors surface as validation errors. It then checks
        /// the party and cash fields, the advance supply type, bill tracking, the profit-and-loss
        /// rules and the work-order subaccount. Every failure is a shown exception and gives false.
        /// </summary>
        private bool ValidateFinBox()
        {
            bool Valid = false;

            try
            {
                BuildFinHead();
                BuildFinDetail();

                if (Document.DType != JOURNAL)
                {
                    // The messages reuse the on-screen captions without their access-key
                    // underscores.
                    if (PartyAccount.ID == 0) throw new DorlenoException(((string)Party.Content).Replace("_", "") + "\nis not selected !");
                    if (PartyAmount.Amount <= 0) throw new DorlenoException(((string)Party.Content).Replace("_", "") + "\nInvalid Amount !");

                    if (CashAccount.ID == 0) throw new DorlenoException(((string)Cash.Content).Replace("_", "") + "\nis not selected !");
                    if (CashAmount.Amount <= 0) throw new DorlenoException(((string)Cash.Content).Replace("_", "") + "\nInvalid Amount !");

                    if (Advance.IsChecked == true)
                    {
                        // The advance supply type must fit the party's location: export for a
                        // foreign country, intrastate for the home state, and not intrastate for
                        // another home state, which must be selected.
                        if (Settings.CountryId != Country.ID)
                        {
                            if (AdvanceGST.SupplyTypeID != SupplyTypeID.EXPORT)
                                throw new DorlenoException("Supply Type is not " + SupplyType.GetSupplyTypeObject((int)SupplyTypeID.EXPORT).Description + " !");
                        }
                        else
                        {
                            if (State.ID == 0) throw new DorlenoException(Settings.Global.StateType + " is not selected !");
                            if (State.ID == Settings.StateId)
                            {
                                if (AdvanceGST.SupplyTypeID != SupplyTypeID.INTRASTATE) throw new DorlenoException("Supply Type is not " + SupplyType.GetSupplyTypeObject((int)SupplyTypeID.INTRASTATE).Description + " !");
                            }
                            else
                            {
                                if (AdvanceGST.SupplyTypeID == SupplyTypeID.INTRASTATE) throw new DorlenoException("Supply Type can not be " + SupplyType.GetSupplyTypeObject((int)SupplyTypeID.INTRASTATE).Description + " !");
                            }
                        }
                    }

                    // Bill tracking being missing or skipped asks for confirmation; answering No
                    // aborts the save with the re-enter message.
                    if (Bill.Visibility == Visibility.Visible)
                    {
                        if (BillAllocated == true)
                        {
                            if (Bills.Count == 0)
                                if (AlertBox.MessageBoxEx("Payment Tracking (Bill by Bill) is not done !\nAre you sure you want to save this document ?",
                                    "Payment Tracking", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    throw new DorlenoException(ExceptionMessage.ReEnterString);
                        }
                        else
                        {
                            if (AlertBox.MessageBoxEx("You skipped Payment Tracking (Bill by Bill) !\nAre you sure you want to save this document ?",
                                "Payment Tracking", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                throw new DorlenoException(ExceptionMessage.ReEnterString);
                        }
                    }
                }

                // The profit-and-loss account may appear only in journals, and there only when
                // Appropriation is checked, and the other way round.
                SpecialAccount P_L = SpecialAccount.GetSpecialAccount(SpecialAccountType.PandLAccount);

                var Exists = false;
                foreach (DataRow ROW in FinDetail.Rows)
                {
                    if ((int)ROW["ACCOUNT"] == P_L.ID)
                    {
                        Exists = true;
                        break;
                    }
                }
                if (Exists == true && Document.DType != JOURNAL)
                    throw new DorlenoException(Document.Name + "\nCan not select\n" + P_L.Name + "\nin this Document !");

                if (Document.DType == JOURNAL)
                {
                    if (Exists == true)
                    {
                        if (Appropriation.IsChecked == false)
                            throw new DorlenoException(P_L.Name + "\nis selected but\n" + (string)Appropriation.Content + "\nis not checked !");
                    }
                    else
                    {
                        if (Appropriation.IsChecked == true)
                            throw new DorlenoException((string)Appropriation.Content + "\nis checked but\n" + P_L.Name + "\nis not selected !");
                    }
                }

                if (Document.DType == RECEIPT || Document.DType == PAYMENT)
                {
                    // When the work order names a customer, the subaccount must be that customer,
                    // and parties that need a subaccount must have one chosen.
                    if (WorkOrder.ID > 0 && WorkOrder.People > 0 && Subaccount.ID != WorkOrder.People)
                        throw new DorlenoException("Select the Subaccount (Customer)\nLinked to Work Order to Continue Saving !");
                    if (SubAccount && Subaccount.ID == 0)
                        throw new DorlenoException(PartyAccount.EntityName + "\nis a Control or Special Control Account.\nSelect Customer or Vendor to Continue Saving !");
                }
                Valid = true;
            }
            catch (Exception Exc)
            {
                Valid = false;
                ExceptionMessage.ShowError(Exc, "Error");
            }
            return Valid;
        }

        /// <summary>
        /// Saves only when no till is required or one is selected, and only once per control
        /// because of Saved.
        /// </summary>
        private void Save_Document(object sender, RoutedEventArgs e)
        {
            if (!Settings.UseTill || Till > 0)
            {
                if (!Saved)
                {
                    SaveDocument();
                }
            }
            else AlertBox.MessageBoxEx("Please select\nyour Till Number before saving the document !", "Till", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Runs date check, validation and write behind the wait panel. A token id above zero means
        /// the voucher was stored; the transaction list is then refreshed and this tab closed or
        /// replaced. Otherwise focus returns to the grid.
        /// </summary>
        private void SaveDocument()
        {
            DocumentToken Token = new();
            try
            {
                StartWait();

                // The date check comes first, so an invalid date is reported before any tables are
                // built.
                RegUser.ValidateDate(DocDate.Date.Value);

                if (ValidateFinBox())
                {
                    Token = FinBoxWrite();
                    if (Token.ID > 0)
                    {
                        DashBoard.ReturnID = Token.ID;
                        DashBoard.WriteStatusMessage("Document Saved. " + FinBoxName(Token));

                        if (DashBoard.TransBox != null)
                        {
                            if (Document == DashBoard.TransBox.Document && DocumentClass == DashBoard.TransBox.DocumentClass)
                            {
                                // A new document dated within the open list's From–To range is
                                // positioned on by its id; otherwise the list is only refreshed.
                                if (DocDate.Date.Value >= DashBoard.TransBox.From.Date.Value && DocDate.Date.Value <= DashBoard.TransBox.To.Date.Value)
                                    DashBoard.TransBox.TransGrid.RepositionNew(Token.ID.ToString());
                                else
                                    DashBoard.TransBox.TransGrid.RepositionRefresh();
                            }
                            else
                                DashBoard.TransBox.TransGrid.RepositionRefresh();
                        }

                        // AddNewDocument decides whether the dashboard receives the subdocument
                        // back along with the removal.
                        var AddNew = AddNewDocument();
                        if (AddNew == false)
                        {
                            DashBoard.RemoveDocument(DocumentObject, false);
                        }
                        else
                            DashBoard.RemoveDocument(DocumentObject, AddNew, SubDocument);
                    }
                }
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Error");
            }
            finally
            {
                StopWait();
            }
            if (Token.ID == 0) PushFocus();
        }

        /// <summary>
        /// Writes the voucher with one ONEX.SAVEFINBOX call on its own connection and returns the
        /// new id and number from its output parameters. On any exception the token is returned as
        /// constructed, and SaveDocument treats an id that is not above zero as unsaved.
        /// </summary>
        public DocumentToken FinBoxWrite()
        {
            DocumentToken Token = new();

            MemoryStream MemoryStream = null;
            SqlConnection WriteConnection = null;
            try
            {
                WriteConnection = ConnectionString.GetConnection();
                string SqlText = "EXEC ONEX.SAVEFINBOX @OPERATOR, @SESSION, @DOCUMENT, @SUBDOCUMENT, @MODE, @PARENT, @PARENTTYPE, @TYPE, @LOCATION" +
                    ", @TILL, @FINYEAR, @DATE, @REVERSEDATE, @NUMBER, @SERIES" +
                    ", @UPDATE, @FINHEAD, @FINDETAIL, @BILL, @ADVANCE, @PROPERTIES" +
                    ", @NID OUTPUT, @NNUMBER OUTPUT; ";

                SqlCommand Write = new(SqlText, WriteConnection);
                // A timeout of 0 lets the procedure run without a client-side time limit.
                Write.CommandTimeout = 0;
                Write.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Write.Parameters.AddWithValue("@SESSION", Settings.Session);
                Write.Parameters.AddWithValue("@DOCUMENT", Document.ID);
                Write.Parameters.AddWithValue("@SUBDOCUMENT", SubDocument.ID);
                Write.Parameters.AddWithValue("@MODE", Document.GetDocumentEditModeString(Mode));
                Write.Parameters.AddWithValue("@PARENT", ParentId);
                Write.Parameters.AddWithValue("@PARENTTYPE", Document.GetDocumentClassString(ParentDocumentClass));
                Write.Parameters.AddWithValue("@TYPE", Document.GetDocumentClassString(DocumentClass));
                Write.Parameters.AddWithValue("@LOCATION", Location);
                Write.Parameters.AddWithValue("@TILL", Till);
                Write.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                Write.Parameters.AddWithValue("@DATE", DocDate.Date.Value);
                Write.Parameters.AddWithValue("@REVERSEDATE", DateExtension.GetReverseDateString(DocDate.Date.Value));
                Write.Parameters.AddWithValue("@NUMBER", DocNo.Text);
                Write.Parameters.AddWithValue("@SERIES", SubDocument.Series);
                // @UPDATE is "Y" only for regular documents of a type whose Balance is "Y".
                if (Document.Balance == "Y" && DocumentClass == DocumentClass.Regular)
                    Write.Parameters.AddWithValue("@UPDATE", "Y");
                else
                    Write.Parameters.AddWithValue("@UPDATE", "N");

                // The four structured parameters carry the tables built during validation plus the
                // bill and advance rows.
                Write.Parameters.Add("@FINHEAD", System.Data.SqlDbType.Structured);
                Write.Parameters["@FINHEAD"].TypeName = "ONEX.FINHEADTYPE";
                Write.Parameters["@FINHEAD"].Value = FinHead;

                Write.Parameters.Add("@FINDETAIL", System.Data.SqlDbType.Structured);
                Write.Parameters["@FINDETAIL"].TypeName = "ONEX.FINANCETYPE";
                Write.Parameters["@FINDETAIL"].Value = FinDetail;

                Write.Parameters.Add("@BILL", System.Data.SqlDbType.Structured);
                Write.Parameters["@BILL"].TypeName = "ONEX.BILLTYPE";
                Write.Parameters["@BILL"].Value = BillObject.GetTable(Bills);

                Write.Parameters.Add("@ADVANCE", System.Data.SqlDbType.Structured);
                Write.Parameters["@ADVANCE"].TypeName = "ONEX.ADVANCETYPE";
                Write.Parameters["@ADVANCE"].Value = AdvanceGST.GetTable();

                if (string.IsNullOrEmpty(XMLProperties) == false)
                {
                    // The stream stays open until the finally block, after the command has run.
                    MemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(XMLProperties));
                    System.Data.SqlTypes.SqlXml XML = new(MemoryStream);
                    Write.Parameters.AddWithValue("@PROPERTIES", XML);
                }
                else
                    Write.Parameters.AddWithValue("@PROPERTIES", System.DBNull.Value);

                // @NID and @NNUMBER are filled by the procedure and read back after the call.
                Write.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                Write.Parameters["@NID"].Direction = System.Data.ParameterDirection.Output;
                Write.Parameters.Add("@NNUMBER", System.Data.SqlDbType.VarChar, 20);
                Write.Parameters["@NNUMBER"].Direction = System.Data.ParameterDirection.Output;

                Write.ExecuteNonQuery();

                Token.ID = (int)Write.Parameters["@NID"].Value;
                Token.Number = (string)Write.Parameters["@NNUMBER"].Value;

                // Only a write that returned output remembers the date for the next new document.
                SetCurrentDate();

                // The processed call runs after the voucher was saved, on the same connection, and
                // is reached only when the first call succeeded.
                if (Ohead > 0)
                {
                    Write.Parameters.Clear();
                    Write.CommandText = "EXEC ONEX.OLPOPROCESSED @OHEAD";
                    Write.Parameters.AddWithValue("@OHEAD", Ohead);
                    Write.ExecuteNonQuery();
                }
                // Set last, so any earlier failure leaves the document open for another attempt.
                Saved = true;
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Document");
            }
            finally
            {
                ConnectionString.CloseConnection(WriteConnection);
                if (MemoryStream != null)
                    MemoryStream.Close();
            }
            return Token;
        }

        /// <summary>
        /// Builds the status text after a save, for example "(Document : Receipt Party : X Date : …
        /// Number : 12 Amount : 1,000.00)"; journals and contra entries omit the party, and
        /// journals omit the amount.
        /// </summary>
        public string FinBoxName(DocumentToken Token)
        {
            string MenuBoxName = "(Document : " + (!IsContra ? Document.Name : GlobalStrings.ContraEntry);
            if (Document.DType != JOURNAL && IsContra == false)
                MenuBoxName += " Party : " + PartyAccount.EntityName;
            MenuBoxName += " Date : " + DocDate.Date.Value.ToString(Settings.Country.DateFormat)
                + " Number : " + Token.Number;
            if (Document.DType != JOURNAL)
                MenuBoxName += " Amount : " + PartyAmount.Amount.ToString(Settings.Global.NumberFormat);
            MenuBoxName += ")";
            return MenuBoxName;
        }

        /// <summary>
        /// True only for a new regular document whose subdocument has AutoNew, when the dashboard
        /// holds exactly one open document and its transaction list shows the same document and
        /// class.
        /// </summary>
        public bool AddNewDocument()
        {
            if (Mode == DocumentEditMode.New && DocumentClass == DocumentClass.Regular && SubDocument.AutoNew == true &&
                (DashBoard.IsDashBoard == true && DashBoard.TransBox != null && DashBoard.Count == 1 &&
                DashBoard.TransBox.Document == Document && DashBoard.TransBox.DocumentClass == DocumentClass))
            {
                return true;
            }
            return false;
        }

        #endregion FinBoxWrite

        #region FinBoxView

        /// <summary>
        /// Makes the control read-only by disabling the editors and removing the grid callbacks. It
        /// swaps Save and Cancel for OK, properties and session info, and switches Mode to View
        /// with the parent class in the caption.
        /// </summary>
        public void SetViewMode() // Document
        {
            ChangeLocation.Visibility = Visibility.Collapsed;
            DocDate.IsEnabled = false;
            DocNo.IsEnabled = false;
            CashAccount.IsEnabled = false;
            CashAmount.IsEnabled = false;
            PartyAccount.IsEnabled = false;
            StateBorder.IsEnabled = false;

            FinGrid.ProcessKey = null;
            FinGrid.ProcessData = null;
            NarrationPanel.IsEnabled = false;
            BankDetail.IsEnabled = false;
            TaxPanel.IsEnabled = false;
            AddressBorder.IsEnabled = false;
            CheckBorder.IsEnabled = false;

            HideButton.Visibility = Visibility.Collapsed;
            Properties.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Collapsed;
            SaveButton.Visibility = Visibility.Collapsed;
            OKButton.Visibility = Visibility.Visible;
            SessionInfo.Visibility = Visibility.Visible;

            Mode = DocumentEditMode.View;
            DocTypeMode.Content = ParentDocumentClass.ToString() + " [ " + Mode.ToString() + " ]";
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ExitView();
        }
        /// <summary>
        /// Leaving view mode simply closes the tab.
        /// </summary>
        public void ExitView()
        {
            DashBoard.RemoveDocument(DocumentObject);
        }

        private void FinBox_KeyDown(object sender, KeyEventArgs e)
        {
            // In view mode Enter closes the document and is marked handled so no other control
            // reacts to it.
            if (e.Key == Key.Enter && IsViewMode == true)
            {
                ExitView();
                e.Handled = true;
            }
        }
        #endregion FinBoxView

        /// <summary>
        /// Opens a read-only ledger for the current row's account, from the financial-year start to
        /// the document date. Rows without an account open nothing.
        /// </summary>
        public void ShowLedger(string MenuName, DGrid grid)
        {
            try
            {
                LedgerParams LedgerParams = new();
                LedgerParams.Account = 0;
                if (FinGrid.HasRows())
                {
                    FinanceObject Finance = (FinanceObject)FinGrid.GetCurrentDataObject();
                    LedgerParams.Account = Finance.Account;
                    LedgerParams.AccountName = Finance.Name;
                }

                if (LedgerParams.Account > 0)
                {
                    LedgerParams.Start = DateExtension.GetJustDate(Settings.StartDate.Value);
                    LedgerParams.End = DateExtension.GetJustDate(DocDate.Date.Value.Date);
                    LedgerParams.Editable = false;

                    FinancialReports.Ledger LedgerView = new();
                    LedgerView.Params = LedgerParams;
                    LedgerView.Owner = DashBoard.Owner;
                    LedgerView.ShowDialog();
                }
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Error");
            }

            PushFocus();
        }

        /// <summary>
        /// Opens the properties of the parent document, titled with its date and number.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string Name = "Document : ";
                Name += DocDate.Date.Value.ToString(Settings.Global.DateFormatString);
                Name += " : " + DocNo.Text;

                new PropertyParams("D", ParentId) { Name = Name }.ReadProperties();
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// Disables the whole control while work runs. Every caller pairs it with StopWait in a
        /// finally block so the control is always enabled again.
        /// </summary>
        public void StartWait()
        {
            IsEnabled = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        public void StopWait()
        {
            Wait.StopWait();
            WaitPanel.Visibility = Visibility.Collapsed;
            IsEnabled = true;
        }

        private void Mode_Checked(object sender, RoutedEventArgs e)
        {
            // Toggling a mode box returns focus to the grid once the document has started.
            if (Started) PushFocus();
        }

        private void Session_Info(object sender, MouseButtonEventArgs e)
        {
            if (Started)
            {
                DocumentUtility.Session_Info(DashBoard.Owner, null, this);
                PushFocus();
            }
        }

        /// <summary>
        /// For receipts and payments, choosing a work order linked to a customer switches the
        /// subaccount to that customer, which is the rule ValidateFinBox enforces when saving.
        /// </summary>
        private void WO_Changed(object sender, RoutedEventArgs e)
        {
            if (Document.DType == RECEIPT || Document.DType == PAYMENT)
            {
                if (WorkOrder.ID > 0 && WorkOrder.People > 0 && Subaccount.ID != WorkOrder.People)
                {
                    try
                    {
                        Subaccount.ID = WorkOrder.People;
                        Subaccount.ReadData();
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, "Subaccount");
                    }
                }
            }
        }

        /// <summary>
        /// A subaccount change always clears the address, then loads the subaccount's own POS
        /// address when it has one; a missing row is reported as an invalid address.
        /// </summary>
        private void Subaccount_EntityChanged(object sender, RoutedEventArgs e)
        {
            ResetAddress();
            if (Subaccount.ID > 0 && Subaccount.POSAddress > 0)
            {
                Connection = null;
                try
                {
                    Connection = ConnectionString.GetConnection();
                    string SqlText = "SELECT * FROM ONEX.POSADDRESS WHERE ID = @ID;";
                    SqlCommand Command = new(SqlText, Connection);
                    Command.Parameters.AddWithValue("@ID", Subaccount.POSAddress);
                    DataSet Ds = new();
                    SqlDataAdapter DataAdapter = new(Command);
                    DataAdapter.Fill(Ds, "T");

                    DataTable Table = Ds.Tables["T"];
                    if (Table.Rows.Count == 1)
                        SetAddress(Table.Rows[0]);
                    else
                        throw new DorlenoException("Invalid Customer/Vendor Address !");
                }
                catch (Exception Exc)
                {
                    ExceptionMessage.ShowError(Exc, "Address");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
        }

        private void Online_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is discarded, so OnlineOrder.ImportReceiptAsync has to report its
            // own errors.
            _ = OnlineOrder.ImportReceiptAsync(this);
        }
    }
}
