/*
 * Runs one document-entry screen as a WPF user control. It waits until its own Loaded event and an
 * explicit Start call have both happened and all six side panels report loaded, then opens a
 * connection, builds the candidate tax types, links the panels and grids to itself and reads or
 * prepares the document according to Mode. Goods rows live in MainList and finance rows in
 * ChargeList, GSTList and OtherList. Most actions change rows or header controls, then call
 * GenBoxSupport.RecalculateAllUpdateDisplay and PushFocus to return to the main grid. Started
 * keeps most handlers idle until start-up succeeds, and saving validates, writes, repositions the
 * dashboard list and closes the document.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;


namespace Dorleno.Documents
{
    public partial class GenBox : UserControl
    {
        // Entity Related
        public int Employee,
                   ParentId,
                   Location ,
                   BillTo ,
                   ShipTo ,
                   RepositionAccount, Ohead ,
                   RId ,
                   RDocument ,
                   SeqNo ;
        /// <summary>
        /// Running document amounts; Net is also the base for the change shown in Balance (Received
        /// minus Net) and the amount printed in the saved-status caption.
        /// </summary>
        public decimal Net,
                       DocTotal,
                       Discount,
                       Redeemed,
                       LastPoints,
                       LastRedeemed ;
        /// <summary>
        /// Optional date kept alongside the document; it can be null, so any reader must check
        /// HasValue first.
        /// </summary>
        public DateTime? OldDate ;
        // Mode Related
        public DocumentClass DocumentClass,
                             ParentDocumentClass,
                             ExpectedParentDocumentClass ;
        public Document Document,
                        ParentDocument;
        public SubDocument SubDocument,
                           ParentSubDocument ;
        /// <summary>
        /// Till defaults to the configured till when the control is created; Save_Document refuses
        /// to save while Settings.UseTill is on and this is still zero or less.
        /// </summary>
        public TabItem ParentTab ;
        public int Till = Settings.Till;
        public string Negative = "N",
                      ManualDiscount = "N",
                      XMLProperties = "",
                      GoodsCode = "",
                      Stamp = "X",
                      SerialStamp = "X";
        /// <summary>
        /// IsMixed starts true and is recomputed only for "STI" and "STO" documents in
        /// CheckPureInventory, where it is the inverse of the IDOnly check box and drives which
        /// controls are shown.
        /// </summary>
        public bool IsMixed { get; set; } = true;
        public DashBoardWrapper DashBoard;
        public DocumentObject DocumentObject;
        public InterLocTransfer InterLocTransfer;
        public DocumentEditMode Mode;
        public List<Object> ChargeList, GSTList, OtherList, MainList;
        public List<object> TaxTypesList;
        public EntityObjects EntityObjects;
        public SqlConnection Connection;
        public DataRow TransRow, TransInfo;
        /// <summary>
        /// Flags shared with the other document helpers; nothing in this file reads Valid or
        /// Processing, so their meaning comes from whoever sets them.
        /// </summary>
        public bool Valid = true;
        public bool Processing = true;
        /// <summary>
        /// Lock object used by AllLoaded so that the check-and-set of DocumentStarted happens as
        /// one step.
        /// </summary>
        public object SyncObject = new object();
        public ProcessKeys ProcessKeys;
        public DispatcherTimer BarcodeTimer;
        public DGridRowColor GridRowColor;
        // Barcode Related
        public bool BarcodeStarted = false;
        // Panels
        public bool IsPanelOpen = false;
        /// <summary>
        /// Backing fields for IsBarcodeEnabled and IsBarAllScan; writing through the properties
        /// instead of these fields is what pushes the value on to BarcodeReader.
        /// </summary>
        private bool isBarcodeEnabled, isBarAllScan;
        /// <summary>
        /// GenBoxLoaded and StartCalled are the two gates AllLoaded waits for; they can arrive in
        /// either order, and whichever comes last triggers the start.
        /// </summary>
        private bool GenBoxLoaded = false;
        /// <summary>
        /// Re-entry guard for ERTExclusive: while it is true a nested call changes nothing and
        /// returns false.
        /// </summary>
        public bool Mutex = false;
        public bool ShowImages = Settings.ShowImages;
        public bool IsViewMode = false;
        private bool StartCalled = false;
        /// <summary>
        /// Set once inside the lock in AllLoaded so StartDocument runs at most once; Started is
        /// only set after the awaited start work, so it cannot serve as that guard.
        /// </summary>
        private bool DocumentStarted;
        /// <summary>
        /// Once true, Save_Document does nothing, which prevents a second save of the same
        /// document.
        /// </summary>
        public bool Saved;
        public int ImageId;
        /// <summary>
        /// Becomes true only after StartDocument finishes without an exception; handlers check it
        /// so that changes made during start-up do not trigger tax or rate recalculation.
        /// </summary>
        public bool Started;
        /// <summary>
        /// Setting this property also calls BarcodeReading, so the reader control follows the flag;
        /// toggling the field directly would leave the two out of step.
        /// </summary>
        public bool IsBarcodeEnabled
        {
            get { return isBarcodeEnabled; }
            set { isBarcodeEnabled = value; BarcodeReading(); }
        }
        public bool IsBarAllScan
        {
            get { return isBarAllScan; }
            set { isBarAllScan = value; AllColumnScanning(); }
        }

        // Initialise All Controls

        public GenBox()
        {
            // Control Declration
            InitializeComponent();
            // On a POS terminal the whole control takes the configured POS font size, and child
            // controls that do not set their own size follow it.
            if (Settings.IsPOS)
            {
                // Adjust control size
                FontSize = (double)Settings.POSFontSize;
            }

            // Set Process Keys Object
            ProcessKeys = new(this);
        }

        // Start all

        private void GenBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire before or after Start is called; recording it and calling AllLoaded
            // lets the later of the two start the document.
            GenBoxLoaded = true;
            AllLoaded();
        }
        /// <summary>
        /// Called by the code that hosts this control once its public fields (Mode, Document,
        /// SubDocument, DashBoard and so on) are set; start-up does not begin without it.
        /// </summary>
        public void Start()
        {
            StartCalled = true;
            AllLoaded();
        }
        /// <summary>
        /// Starts the document only when Start has been called, the control is loaded and every
        /// side panel reports PanelLoaded; otherwise it returns, and a later call to AllLoaded will
        /// try again.
        /// </summary>
        public void AllLoaded()
        {
            if (!Started && StartCalled && GenBoxLoaded)
            {
                if (AddressPanel.PanelLoaded
                    && DeliveryPanel.PanelLoaded
                    && GeneralPanel.PanelLoaded
                    && NarrationPanel.PanelLoaded
                    && PrintPanel.PanelLoaded
                    && TaxPanel.PanelLoaded)
                {
                    // The lock and DocumentStarted together make sure that two calls passing the
                    // outer checks before Started becomes true still launch StartDocument only
                    // once.
                    lock (SyncObject)
                    {
                        if (!DocumentStarted)
                        {
                            DocumentStarted = true;
                            StartDocument();
                        }
                    }
                }
            }
        }
        // Set Current Date
        public void GetCurrentDate()
        {
            // Applies the remembered working date only when one is set, the user holds the date
            // permission and it lies within StartDate..EndDate inclusive; for example with a range
            // of 1 Apr to 31 Mar, a remembered 15 May is used, while 10 Apr of the following year
            // leaves today's date.
            if (Settings.CurrentDate.HasValue
                && AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Date))
            {
                if (Settings.CurrentDate.Value >= Settings.StartDate.Value)
                {
                    if (Settings.CurrentDate.Value <= Settings.EndDate.Value)
                    {
                        DocDate.OriginalDate = Settings.CurrentDate;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the date of a new Regular document back into Settings.CurrentDate when the user
        /// may change dates, so that GetCurrentDate can offer it to the next document that starts;
        /// edits, derived and other classes never change it.
        /// </summary>
        public void SetCurrentDate()
        {
            if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Date))
            {
                if (Mode == DocumentEditMode.New)
                {
                    if (DocumentClass == DocumentClass.Regular)
                    {
                        Settings.CurrentDate = DocDate.Date;
                    }
                }
            }
        }
        /// <summary>
        /// Async void, so callers cannot await it; any exception inside the try is shown and the
        /// document is removed, and the finally block still closes the connection and ends the
        /// wait. The steps after the try run only when start-up succeeded.
        /// </summary>
        public async void StartDocument()
        {
            StartWait();

            // Set grid row alert color for marginal rate
            GridRowColor = new();
            // Colour used by RowColor for the Rate cell of rows whose Alert is "Y"; both
            // foreground and background are switched to the alert colours.
            GridRowColor.Targets.Add("Rate");
            GridRowColor.ForeColor = true;
            GridRowColor.Foreground = DGridColors.AlertForeground;
            GridRowColor.BackColor = true;
            GridRowColor.Background = DGridColors.AlertBackground;

            // Manage Visibilty
            if (IsViewMode)
            {
                CancelButton.Visibility = Visibility.Collapsed;
                SaveButton.Visibility = Visibility.Collapsed;
                OKButton.Visibility = Visibility.Visible;
            }

            // Open Connection
            Connection = null;
            // The connection opened here is shared through the Connection field with the read
            // helpers during ReadDatabase and is closed in finally whatever happens.
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                // Set Supply Type...first time
                SetSupplyType((int)SupplyTypeID.INTRASTATE);

                // Set Date
                DocDate.OriginalDate = Settings.Today;
                // Limits the date picker to the configured period before GetCurrentDate may
                // replace today's date with a remembered one.
                DocDate.StartDate = Settings.StartDate;
                DocDate.EndDate = Settings.EndDate;
                GetCurrentDate();

                // Bind TINBox Country
                Binding vb = new();
                // Binds the GSTIN box's country to the Text of the address panel's country
                // control, so that validation of the number follows the chosen country.
                vb.Source = AddressPanel.Country;
                vb.Path = new("Text");
                GSTIN.SetBinding(TINBox.CountryNameProperty, vb);

                // Set Tax Types
                TaxTypesList = new();
                // Each configured tax type is wrapped in a CandidateTaxType that carries the
                // Selected and Changeable flags SetTaxTypes works on; this list must exist before
                // SetTaxTypes or GetTaxes runs.
                foreach (TaxType T in Settings.TaxSystem.TaxTypes)
                {
                    TaxTypesList.Add(new CandidateTaxType(T));
                }

                // Objects
                EntityObjects = new(this);
                // Each side panel receives a reference back to this control so that it can read
                // and change the document directly.
                AddressPanel.GenBox = this;
                DeliveryPanel.GenBox = this;
                GeneralPanel.GenBox = this;
                NarrationPanel.GenBox = this;
                PrintPanel.GenBox = this;
                TaxPanel.GenBox = this;
                InterLocTransfer = new();

                // The four row lists must exist before StartGrids binds them to their grids and
                // before ReadDatabase fills them.
                ChargeList = new();
                GSTList = new();
                OtherList = new();
                MainList = new();

                // Setup Industry
                GenBoxSupport.Init(this);

                // Start Grid
                StartGrids();

                // Read Database
                await ReadDatabase();
            }
            catch (Exception Ex)
            {
                // Any failure while starting is shown to the user and the document is closed;
                // finally still closes the connection and ends the wait.
                ExceptionMessage.ShowError(Ex, "Transaction");
                // Removing the document here closes the tab after a failed start; the return skips
                // all later set-up, while the finally block still runs first.
                DashBoard.RemoveDocument(DocumentObject);
                return;
            }
            finally
            {
                // Close Connection
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Manage Options
            CheckPureInventory();

            // Mark as Started = True
            Started = true;
            // View mode is applied only after a successful read so that the read can still fill
            // the controls it then disables.
            if (IsViewMode)
            {
                SetViewMode();
            }

            // Set Column Focus
            SavedGridColumn.ApplySavedColumns(MainGrid);
            // Restores saved column layout and places the cursor on the column named by the
            // sub-document's MoveToNew setting.
            MainGrid.SetToColumnName(SubDocument.MoveToNew.ToString());
            MainGrid.RefreshGrid();
            
            // Permissions
            SupplyTypes.IsEnabled = AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.SupplyType);
            // Supply type and date are enabled only for users holding the matching document
            // permissions; these lines run after SetViewMode, so they also decide
            // SupplyTypes.IsEnabled in view mode.
            DocDate.IsEnabled = AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Date);

            // Barcode Setup
            BarcodeSetup();

            // All set so run Recalcualte
            GenBoxSupport.RecalculateAllUpdateDisplay(this);
            PushFocus();

            // Auto Save Parked Documents
            if (Settings.Global.AutoSaveParkedDocs && Mode == DocumentEditMode.New && DocumentClass == DocumentClass.Regular)
            {
                // With auto save on, each new Regular document started here imports and saves the
                // next parked document, if any.
                await ReadParkedTransactionAsync();
            }

            Account.IsCash = true;
            Account.SubDocument = SubDocument;
            // Users who are not data administrators cannot save a sub-document restricted to a
            // different role; the document stays open for viewing but Save is disabled.
            if (!Settings.Global.IsDataAdministrator && SubDocument.Role > 0 && Settings.Role != SubDocument.Role)
            {
                SaveButton.IsEnabled = false;
                AlertBox.MessageBoxEx("Access denied (Role) !", "Role", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Sales Plan
            SalesType.Document = Document.ID;
        }

        // ---------------------------------------------------------
        // Barcode Reader Setup
        // ---------------------------------------------------------
        public void BarcodeSetup()
        {
            // Interval is in milliseconds, for example a BarReadDelay of 80 gives an 80 ms timer;
            // Timer_Tick stops the timer, so each start produces a single tick.
            BarcodeTimer = new();
            BarcodeTimer.Interval = new TimeSpan(0, 0, 0, 0, Settings.BarReadDelay);
            BarcodeTimer.Tick += Timer_Tick;
            IsBarAllScan = Settings.BarAllScan;
        }
        // On Tick
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick one-shot, and clearing BarcodeStarted marks that the
            // next input begins a new code.
            BarcodeTimer.Stop();
            BarcodeStarted = false;
            // GoodsCode is cleared before the lookup so that characters arriving while
            // BarcodeGoods runs go into a fresh code; whitespace-only input is dropped without a
            // message.
            string Temp = GoodsCode.Trim();
            GoodsCode = "";
            if(!string.IsNullOrEmpty(Temp))
            {
                BarcodeGoods(Temp);
            }
        }

        // Read Database

        public async Task<bool> ReadDatabase()
        {
            // Found stays false for New mode; for Edit and Derive it reports whether the parent
            // document was read, and the caller in StartDocument ignores it.
            bool Found = false;

            // Switches on the numeric value of Mode; any mode other than New, Edit or Derive skips
            // the read and only sets up captions and visibility below.
            switch ((int)Mode)
            {
                // Add 
                case (int)DocumentEditMode.New:
                    {
                        // A new document starts with one empty row in OtherList and one in
                        // MainList; when the sub-document names a main account it is read in at
                        // once.
                        FinanceObject.AddObject(OtherList);
                        InvetoryObject.AddObject(MainList, this);
                        // if main account in no
                        if (SubDocument.MainAccount > 0)
                        {
                            EntityObjects.Account.ReadAccount(SubDocument.MainAccount, Connection, 0, 0, true);
                        }
                        break;
                    }
                // Edit
                case (int)DocumentEditMode.Edit:
                    // Read document
                    Found = await GenBoxRead.ReadDocument(this, ParentId);

                    // Edit related checks
                    if (!Found)
                    {
                        // When the document to edit cannot be read the screen still opens, but
                        // Save is disabled.
                        SaveButton.IsEnabled = false;
                    }
                    break;
                // Derive
                case (int)DocumentEditMode.Derive:
                    {
                        // Derive reads the parent document like Edit, then clears RDocument and
                        // RId so the saved result is not tied to the parent's reference values.
                        Found = await GenBoxRead.ReadDocument(this, ParentId);
                        if (!Found)
                        {
                            SaveButton.IsEnabled = false;
                        }
                        RDocument = 0;
                        RId = 0;
                        break;
                    }
            }

            // Icon,Caption
            DocIcon.IconType = Document.Movement == "I" ? IconType.Purchase : IconType.Sales ;
            Caption.Text = Document.Name;

            // SubDocument and Mode
            SubCaption.Content = SubDocument.Name;
            DocTypeMode.Content = DocumentClass.ToString() + " [ " + Mode.ToString() + " ]";

            // Location related
            LocationCaption.Text = InventoryLocation.GetLocation(Location);

            // The landed cost and auto-land controls appear only for "SUI", "CNI" and "STI"
            // documents of the Regular class; auto-land starts checked only for a new "SUI"
            // document when Settings.AutoLand is on.
            if (Document.DType == "SUI" || Document.DType == "CNI" || Document.DType == "STI")
            {
                if (DocumentClass == DocumentClass.Regular)
                {
                    LandedCost.Visibility = Visibility.Visible;
                    AutoLand.Visibility = Visibility.Visible;
                    AutoLand.ToolTip = "Calculate and Save\nLanded Cost (Standard Cost) Automatically";
                    if (Document.DType == "SUI" && Settings.AutoLand && Mode == DocumentEditMode.New)
                    {
                        AutoLand.IsChecked = true;
                    }
                }
            }

            // Online Order
            if (Document.DType == "SUO" && DocumentClass == DocumentClass.Regular && Mode == DocumentEditMode.New)
            {
                // Online order import and recurring invoices are offered only for a new Regular
                // "SUO" document.
                OnlineOrder.Visibility = Visibility.Visible;
                RecurInv.Visibility = Visibility.Visible;
            }

            // General
            MainGrid.SaltName = Document.Name + SubDocument.ID.ToString() + Document.DType;
            // The salt keys MainGrid's saved layout per document and sub-document, for example
            // name "Invoice", sub-document 2 and type "SUO" give "Invoice2SUO".
            if (Document.ID <= 6 || Document.ID == 10)
            {
                CVLabel.Content = "Vendor";
            }
            SetPOS();

            // Done
            GenBoxSupport.RecalculateAllUpdateDisplay(this);

            return Found;
        }

        // Parked Transactions

        private async Task<bool> ReadParkedTransactionAsync()
        {
            // Item1 true means no parked document is left, so the user gets the import count;
            // otherwise Item2 holds the next parked document.
            var Item = await ParkedDocument.GetNextAsync();
            if (Item.Item1)
            {
                AlertBox.MessageBoxEx("Finished\nImporting " + Settings.Imported.ToString() + " Parked Document(s) !\n\nPlease restart program.", "Import", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                ParkedDocument P = Item.Item2;
                if (P.IsValid)
                {
                    Settings.Imported++;
                    // Series is set to 0 before importing so the parked document takes its own
                    // numbering path.
                    SubDocument.Series = 0;
                    await P.ImportParkedDocAsync(this);

                    // Tax types and Show totals/
                    SetTaxTypesAndRecalculate();

                    // Save
                    await Task.Delay(Settings.WaitTime);
                    // The delay gives the screen time to settle after the import; SaveDocument
                    // then runs its normal validation, so a parked document that fails validation
                    // stays open.
                    SaveDocument();
                }
            }

            return true;
        }

        // Set POS
        private void SetPOS()
        {
            // On POS terminals party, tax and charge controls and several general-panel fields are
            // hidden, and Received becomes read-only so that it is changed only through the
            // Receive button's number pad.
            if (Settings.IsPOS)
            {
                RegisteredBorder.Visibility = Visibility.Collapsed;
                GSTButton.Visibility = Visibility.Collapsed;
                ChargesButton.Visibility = Visibility.Collapsed;
                Received.IsReadOnly = true;
                ReceiveButton.Visibility = Visibility.Visible;
                // Controls not for POS
                GeneralPanel.WorkCaption.Visibility = Visibility.Collapsed;
                GeneralPanel.WorkOrder.Visibility = Visibility.Collapsed;
                GeneralPanel.ProjectCaption.Visibility = Visibility.Collapsed;
                GeneralPanel.Project.Visibility = Visibility.Collapsed;
                NPanel.Visibility = Visibility.Collapsed;
                SalesType.Visibility = Visibility.Collapsed;
                AmountPost.Visibility = Visibility.Collapsed;
                ImportGoods.Visibility = Visibility.Collapsed;
                ImportSNO.Visibility = Visibility.Collapsed;
                Commit.Visibility = Visibility.Collapsed;
                GDM.Visibility = Visibility.Collapsed;
            }
        }

        // Set supply type
        public void SetSupplyType(int ID)
        {

            // Selects the first supply type whose ID matches; if none matches, the current
            // selection is left as it is.
            for (int i = 0; i < Settings.Global.SupplyTypes.Count; i++)
            {
                if (Settings.Global.SupplyTypes[i].ID == ID) 
                {
                    SupplyTypes.SelectedIndex = i;
                    return;
                }
            }
        }

        // Set tax types based on supply type
        public void SetTaxTypes(List<int> Applied = null) {
            // Set all as unselected
            foreach (CandidateTaxType C in TaxTypesList)
            {
                // Every candidate is first cleared; only types the tax system returns for the
                // current supply type and document direction end up Changeable, and the rest stay
                // unselected and locked.
                C.Selected = false;
                C.Changeable = false;
            }
            // The cast needs a supply type to be selected; SetSupplyType runs first during
            // start-up for this reason.
            foreach(TaxType T in Settings.TaxSystem.GetTaxTypes(((SupplyType)SupplyTypes.SelectedItem).ID, Document.InOut))
            { 
                // Candidate Tax Types
                foreach (CandidateTaxType C in TaxTypesList)
                {
                    if (C.TaxType == T)
                    {
                        // With no Applied list the selection is rebuilt from document settings;
                        // with a list (when editing) exactly the listed type IDs are selected, so
                        // a saved document keeps its taxes.
                        if (Applied == null)
                        {
                            // Refit
                            if (C.TaxType.Cess == "Y")
                            {
                                // Cess Dependant
                                if (SubDocument.Cess && C.TaxType.CessType == "D")
                                    C.Selected = true;
                                // Special and quantity-based cess are limited by registration:
                                // setting "R" keeps them only for registered parties and "U" only
                                // for unregistered ones; for example with SPCess "R" and
                                // Registered unchecked, the "S" cess ends up unselected.
                                if (SubDocument.SpecialCess && C.TaxType.CessType == "S")
                                {
                                    C.Selected = true;
                                    if (Settings.SPCess == "R" && Registered.IsChecked == false)
                                        C.Selected = false;
                                    if (Settings.SPCess == "U" && Registered.IsChecked == true)
                                        C.Selected = false;
                                }
                                if (SubDocument.NAVCess && C.TaxType.CessType == "Q")
                                {
                                    C.Selected = true;
                                    if (Settings.NAVCess == "R" && Registered.IsChecked == false)
                                        C.Selected = false;
                                    if (Settings.NAVCess == "U" && Registered.IsChecked == true)
                                        C.Selected = false;
                                }

                            }
                            else
                            {
                                C.Selected = true;
                            }
                        }
                        else
                        {
                            // Editing
                            foreach (int I in Applied)
                            {
                                if (I == C.TaxType.ID)
                                {
                                    C.Selected = true;
                                    break;
                                }
                            }
                        }
                        // Only types applicable under the current supply type and direction may be
                        // changed by the user.
                        C.Changeable = true;
                    }
                }
            }

            // To reset
            SetTotalTax(null);
        }

        // On Supply Type Changed
        private void SupplyTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SetSupplyType runs during start-up before TaxTypesList exists, so without this guard
            // the selection change would reach SetTaxTypes too early.
            if(Started)
            {
                SetTaxTypesAndRecalculate();
            }
        }

        // Set Tax and Recalcualte
        public void SetTaxTypesAndRecalculate()
        {
            // Rebuilds the tax selection, which also recomputes every row's total tax, then
            // recalculates all totals and returns focus to the grid.
            SetTaxTypes();
            GenBoxSupport.RecalculateAllUpdateDisplay(this);
            PushFocus();
        }

        // ---------------------------------------
        // Panel Movements
        // ---------------------------------------

        // Panel  Align at Titlebar loaded

        private void TitlePanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Pushes the side panel down to sit 4 pixels below the title panel's measured height.
            SidePanel.Margin = new Thickness(0, TitlePanel.ActualHeight + 4 , 0, 0);
        }

        // Start Grids

        public void StartGrids()
        {
            // All four grids call MenuAction, which decides by the menu text and the grid's name;
            // the menu strings added here must match the strings MenuAction compares.
            FinanceObject.StartFinanceGrid(this, ChargeGrid, ChargeList);
            FinanceObject.StartFinanceGrid(this, GSTGrid, GSTList);
            FinanceObject.StartFinanceGrid(this, OtherGrid, OtherList);
            InvetoryObject.StartInventoryGrid(this, MainGrid, MainList);
            // Actions
            string Act = "Show Ledger"; 
            ChargeGrid.Actions.Add(Act, MenuAction);
            GSTGrid.Actions.Add(Act, MenuAction);
            OtherGrid.Actions.Add(Act, MenuAction);
            MainGrid.Actions.Add(Act, MenuAction);
            MainGrid.Actions.Add("Show Transactions", MenuAction);
            MainGrid.Actions.Add("Insert Row", MenuAction);
            MainGrid.Actions.Add("Item Details", MenuAction);
            // The parked transactions item exists only when parking is enabled in settings.
            if (Settings.IsParked)
            {
                MainGrid.Actions.Add("Parked Transactions", MenuAction);
            }
        }

        // Change Location

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            // Location can change only while the goods list has no valid rows, since rows already
            // added were priced and checked against the old location.
            if (!InvetoryObject.HasValidRows(MainList))
            {
                ReturnValue R = new();
                Dorleno.Locations.LocationSelection L = new();
                R.ID = Location;
                L.RetParams = R;
                L.Owner = DashBoard.Owner;
                L.ShowDialog();
                if (!R.Cancelled)
                {
                    Location = R.ID;
                    LocationCaption.Text = R.Name;
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Change location\nbefore selecting any Goods or Service !", "Change Location", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }

        // Focus
        public void PushFocus() 
        {
            // Almost every action ends here so keyboard entry continues in the goods grid.
            MainGrid.Focus();
        }
        // if any panel closes
        public void SidePanelClosed()
        {
            // Recalculate
            GenBoxSupport.RecalculateAllUpdateDisplay(this);
            PushFocus();
        }
        // Hides all panel display only
        public void HidePanels()
        {
            // Switchover Panels
            GPanel.Visibility = Visibility.Visible;
            // Each side panel has a collapsed tab and an expanded panel; this shows all tabs and
            // hides all panels, and the narration pair is left alone on POS because SetPOS hides
            // its tab there.
            GeneralPanel.Visibility = Visibility.Collapsed;
            TPanel.Visibility = Visibility.Visible;
            TaxPanel.Visibility = Visibility.Collapsed;
            APanel.Visibility = Visibility.Visible;
            AddressPanel.Visibility = Visibility.Collapsed;
            DPanel.Visibility = Visibility.Visible;
            DeliveryPanel.Visibility = Visibility.Collapsed;
            PPanel.Visibility = Visibility.Visible;
            PrintPanel.Visibility = Visibility.Collapsed;
            if (!Settings.IsPOS)
            {
                NPanel.Visibility = Visibility.Visible;
                NarrationPanel.Visibility = Visibility.Collapsed;
            }
        }
        // Panel CheckBox Checked/unChecked
        private void PanelCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Runs for both checking and unchecking: everything is hidden first, and if a panel
            // had been open SidePanelClosed recalculates, since the panel may have changed values
            // that affect totals.
            try
            {
                // Hide All
                HidePanels();

                // Some panel is open
                if (IsPanelOpen)
                {
                    SidePanelClosed();
                    IsPanelOpen = false;
                }

                // Selected one
                if ((sender as CheckBox).IsChecked == true)
                {
                    // The check box Tag chooses which panel opens; an unknown tag leaves all
                    // panels closed and IsPanelOpen false.
                    switch ((string)(sender as CheckBox).Tag)
                    {
                        case "General":
                            GPanel.Visibility = Visibility.Collapsed;
                            GeneralPanel.Visibility = Visibility.Visible;
                            IsPanelOpen = true;
                            GeneralPanel.SetControlFocusAsync();
                            break;
                        case "Tax":
                            TPanel.Visibility = Visibility.Collapsed;
                            TaxPanel.Visibility = Visibility.Visible;
                            IsPanelOpen = true;
                            TaxPanel.SetControlFocusAsync();
                            break;
                        case "Address":
                            APanel.Visibility = Visibility.Collapsed;
                            AddressPanel.Visibility = Visibility.Visible;
                            IsPanelOpen = true;
                            AddressPanel.SetControlFocusAsync();
                            break;
                        case "Delivery":
                            DPanel.Visibility = Visibility.Collapsed;
                            DeliveryPanel.Visibility = Visibility.Visible;
                            IsPanelOpen = true;
                            DeliveryPanel.SetControlFocusAsync();
                            break;
                        case "Print":
                            PPanel.Visibility = Visibility.Collapsed;
                            PrintPanel.Visibility = Visibility.Visible;
                            IsPanelOpen = true;
                            PrintPanel.SetControlFocusAsync();
                            break;
                        case "Narration":
                            NPanel.Visibility = Visibility.Collapsed;
                            NarrationPanel.Visibility = Visibility.Visible;
                            IsPanelOpen = true;
                            NarrationPanel.SetControlFocusAsync();
                            break;
                    }
                }
                // Re-applies the "STI"/"STO" visibility rules, because HidePanels just made tabs
                // visible that those rules may hide.
                CheckPureInventory();
            }
            catch (Exception Ex)
            { 
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        // Hide Button = Hides Tabs

        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands closing of the dashboard panes to the dashboard; this control's side panels
            // are not touched.
            DashBoard.CloseAllPanes();
        }
        // ---------------------------------------
        // Party Changed
        // ---------------------------------------

        // On Party Selected

        private void Party_Selected(object sender, RoutedEventArgs e)
        {
            SelectParty();
        }

        /// <summary>
        /// Reads the chosen account on a connection opened and closed here, separate from the
        /// start-up connection; an account ID of 0 or less skips the read but still recalculates.
        /// </summary>
        public void SelectParty()
        {        
            if (Account.ID > 0)
            {
                Connection = null;
                try
                {
                    Connection = ConnectionString.GetConnection();
                    // Account
                    EntityObjects.Account.ReadAccount(Account.ID, Connection, 0, 0, true);
                    // Others...only basic doc, outwards and new
                    if (Account.ID > 1 && DocumentClass == DocumentClass.Regular && Mode == DocumentEditMode.New && Document.DType == "SUO")
                    {
                        // Prefill Salesman, Area, Consultant if selected in configuration
                        if (Salesman.ID == 0 && Settings.Salesman > 0)
                        {
                            // Defaults apply only for new Regular "SUO" documents whose account ID
                            // is above 1, and each one fills only a field that is still empty (ID
                            // 0), so existing choices are never overwritten.
                            Salesman.ID = Settings.Salesman;
                            Salesman.ReadData();
                        }
                        if (Route.ID == 0 && Settings.Area > 0)
                        {
                            Route.ID = Settings.Area;
                            Route.ReadData();
                        }
                        if (Consultant.ID == 0 && Settings.DelevryPerson > 0)
                        {
                            Consultant.ID = Settings.DelevryPerson;
                            Consultant.ReadData();
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Select Party");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
            // Runs even when no account is selected or the read failed, so totals always reflect
            // the current header.
            GenBoxSupport.RecalculateAllUpdateDisplay(this);
        }
        private void People_Selected(object sender, RoutedEventArgs e)  //People or billto changed
        {
            PeopleSelected();
        }
        /// <summary>
        /// Clears bill-to data first; a contact whose control account differs from the selected
        /// account is rejected with a message and reset.
        /// </summary>
        public void PeopleSelected()
        {
            // Some Init
            EntityObjects.ResetBillToData();
            // People must belong to the selected account
            if (People.ID > 0 && People.ControlAccount > 0 && People.ControlAccount != EntityObjects.Account.ID)
            {
                AlertBox.MessageBoxEx(People.EntityName + "\nis not a subaccount of\n" + EntityObjects.Account.Name + " !", "", MessageBoxButton.OK, MessageBoxImage.Information);
                People.ResetData();
            }
            // When the account uses subaccounts, the chosen contact is copied into the general
            // panel's subaccount field with its POS address.
            if (EntityObjects.Account.Subaccount && People.ID > 0)
            {
                GeneralPanel.Subaccount.ID = People.ID;
                GeneralPanel.Subaccount.EntityName = People.EntityName;
                GeneralPanel.Subaccount.POSAddress = People.POSAddress;
            }
            // People POS Address
            if (People.ID > 0 && People.POSAddress > 0)
            {
                // A contact carrying a POS address replaces the billing address in the address
                // panel.
                AddressPanel.GetBillingAddress(People.POSAddress);
            }
        }

        // ---------------------------------------

        // Barcode Scan

        // Enable Barcode
        public void ToggleBarcodeScan()
        {
            // Goes through the property so the barcode reader control is updated too.
            IsBarcodeEnabled = !IsBarcodeEnabled;
        }
        public void ToggleAllColumnScan()
        {
            IsBarAllScan = !IsBarAllScan;
        }
        public void BarcodeReading()
        {
            // Both methods copy the backing field into BarcodeReader, which is how the property
            // setters keep the control in step.
            BarcodeReader.ScanEnabled = isBarcodeEnabled;
        }
        public void AllColumnScanning()
        {
            BarcodeReader.AllScanEnabled = isBarAllScan;
        }

        // Items Input Methods

        // Refresh Grid and move focus to avalable goods current row
        public void RefreshAll()
        {
            // Main Grid
            MainGrid.RefreshGrid();
            // Charges
            ChargeGrid.Reset();
            // GST
            GSTGrid.Reset();
            // Non Posting
            FinanceObject M = null;
            // RepositionAccount requests a one-off jump to the OtherList row with that account;
            // when more than one row matches, the last one wins, and with no match the grid is
            // simply reset.
            if (RepositionAccount > 0)
            {
                foreach (object o in OtherList)
                {
                    if (((FinanceObject)o).Account == RepositionAccount)
                    {
                        M = (FinanceObject)o;
                    }
                }
            }
            if (M != null)
            {
                OtherGrid.RepositionObjectRow(M);
            }
            else
            {
                OtherGrid.Reset();
            }
            // Reset RepositionAccount
            RepositionAccount = 0;
            // check new row
            if (MainGrid.AddNewRow)
            {
                // A pending new-row request from the grid is served after the refresh so that the
                // new row appears after the repositioned data.
                MainGrid.AddNewRow = false;
                MainGrid.AddNewListItem();
            }
        }

        // Goods by Barcode
        public void BarcodeGoods(string Code, OrderItem orderItem = null)
        {
            // Get Goods
            if (Code.Length > 0)
            {
                try
                {
                    // Looks goods up by code only; an invalid result adds nothing and shows no
                    // message, while an empty code gets a message.
                    GoodsObject M = GoodsObject.GetGoodsObject(this, 0, 0, Code);
                    if (M.IsValid)
                    {
                        // reset current
                        if (orderItem == null)
                        {
                            // The beep confirms a scanned item; order items added through this
                            // path get no beep.
                            AddGoodsOrService(M, true);
                            Utility.BarCodeBeep();
                        }
                        else
                        { 
                            AddGoodsOrService(M, true, orderItem);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Error");
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Barcode input is empty !", "Barcode Reader", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }

        // Goods By Keyboard (Master or Group or General)
        public void KeyboardGoods(GoodsObject M)
        {
            // Keyboard-selected goods go in through the non-barcode path, which overwrites the
            // current row rather than merging.
            if (M.IsValid)
            {
                AddGoodsOrService(M);
            }
            PushFocus();
        }
        // Add Goods to document

        public void AddGoodsOrService(GoodsObject M, bool IsBarcode = false, OrderItem orderItem = null)
        {
            // Current DataRow
            InvetoryObject I = (InvetoryObject)MainGrid.GetCurrentDataObject();
            // Barcode
            if (IsBarcode)
            {
                // Barcode path: a row with the same goods and batch gets the quantity added
                // instead of a new row, unless a scheme limit is already reached.
                bool Found = false;
                bool IsSchemable = GenBoxSupport.IsSchemable(this);
                InvetoryObject Exist = null;
                foreach (object x in MainList)
                {
                    Exist = (InvetoryObject)x;
                    if (Exist.HasGoods && Exist.Goods.ID == M.ID && Exist.Goods.Batch.ID == M.Batch.ID)
                    {
                        Found = true;     // Same found hurray
                        // Allow only if Not schemed or not first or schemed first but qty below max
                        // 1- Chk for scheme
                        if (IsSchemable && GenBoxSupport.HasScheme(Exist) && Exist.IsFirst
                            && Exist.Goods.CurrentScheme.MaxQuantity != decimal.Zero
                            && Exist.quantity >= Exist.GetQuantityInDivision(Exist.Goods.CurrentScheme.MaxQuantity))
                        {
                            // The first scheme row of an item stops taking more quantity once it
                            // reaches the scheme's maximum (0 means no maximum); for example with
                            // a maximum of 10 and a quantity of 10, the next scan starts a new
                            // row.
                            Found = false;
                        }
                        if (Found)
                        {
                            break;
                        }
                    }
                }
                // Not Found :(
                if (!Found)
                {
                    // When no matching row exists, the current row is reused if it is empty;
                    // otherwise a new row is appended and the grid moves to it.
                    if (I.HasGoods)
                    {
                        // Append Row
                        I = InvetoryObject.AddObject(MainList, this);
                        MainGrid.RepositionObjectNewRow();
                    }
                }
                else
                {
                    I = Exist;
                }
                MainGrid.RepositionObjectRow(I);
            }
            // Reset Current Row even Not Posting Modified for new Goods !
            else
            {
                // Keyboard entry always replaces whatever goods the current row held and clears
                // its values first.
                I.Reset();
            }
            I.Goods = M;

            // Set Quantity, weight,rate,tax for new goods in document
            if (!IsBarcode)
            {
                // Keyboard entry starts with the sub-document's default quantity and moves the
                // cursor to the configured column.
                I.AddQuantity(SubDocument.Quantity, false);
                MainGrid.SetToColumnName(SubDocument.MoveToName.ToString());
            }
            else
            {
                // A barcode adds one unit, or the order item's quantity for online orders; goods
                // carrying a weight add that weight instead, with the flag set to true.
                if (I.Goods.Weight == 0)
                {
                    if (orderItem == null)
                    {
                        I.AddQuantity(1, false);
                    }
                    else
                    {
                        // for online order
                        I.Goods.IsDivision = orderItem.IsDivision;
                        I.Free = orderItem.Free;
                        I.AddQuantity(orderItem.Quantity, false);
                    }
                }
                else
                {
                    I.AddQuantity((decimal)I.Goods.Weight, true);
                }
            }
            // After quantity, the rate is fetched and only this row's total tax is recomputed,
            // then the discount is applied before the row is recalculated.
            GenBoxSupport.GetRate(this, I, true);
            SetTotalTax(I);             // Only for Current

            // Discount Related
            GenBoxSupport.SetDiscount(I);
            // For document IDs 10 and 11 the row's rate is treated as tax exclusive and its
            // percent is forced to 0.
            if (Document.ID == 10 || Document.ID == 11) { I.Goods.IsTaxIncluded = false; I.percent = 0; }

            // Recalculate and Display
            GenBoxSupport.RecalculateRowUpdateDisplay(this, I);

            // Tell dashboard about last used item along with SNO only if barcode
            if (I.HasGoods)
            {
                // The status bar shows the serial number and name of the row just filled.
                DashBoard.WriteStatusMessage("Last Item Selected : " + I.SNO.ToString() + ". " + I.Name);
            }
        }


        // ---------------------------------------
        // Check/Update
        // ---------------------------------------
        // Schemes
        public void MarkSchemed()
        {
            // When schemes apply, the first row of each goods ID that has a scheme is marked
            // IsFirst and later rows of the same goods are not; for rows A, B, A the third row
            // gets IsFirst false, and rows without a scheme always stay IsFirst.
            if (GenBoxSupport.IsSchemable(this))
            {
                List<int> AddedID = new();
                foreach (InvetoryObject I in MainList)
                {
                    I.IsFirst = true;
                    if (GenBoxSupport.HasScheme(I))
                    {
                        if (AddedID.Contains(I.Goods.ID))
                            I.IsFirst = false;
                        else
                            AddedID.Add(I.Goods.ID);
                    }
                }
            }
        }

        public void CheckSchemed()
        {
            // Depends on IsFirst as set by MarkSchemed; it also clears and re-tags card and scheme
            // IDs on every row.
            if (GenBoxSupport.IsSchemable(this))
            {
                // 1- Are any below maximum ?
                List<InvetoryObject> Any = new();
                foreach (InvetoryObject I in MainList)
                {
                    I.CardID = 0;
                    I.SchemeID = 0;
                    if(GenBoxSupport.HasScheme(I) && I.IsFirst)
                    {
                        // A first row counts as still below its limit when the maximum is 0 or its
                        // quantity is under the maximum converted into the row's division.
                        if (I.Goods.CurrentScheme.MaxQuantity == decimal.Zero 
                            || I.quantity < I.GetQuantityInDivision(I.Goods.CurrentScheme.MaxQuantity))
                        {
                            Any.Add(I);
                        }
                        // Tag Points to Scheme transactions
                        if (Card.ID > 0 && I.Goods.CurrentScheme.SchemeType == SchemeType.RateDiscount)
                        {
                            // Rows on a rate-discount scheme are tagged with the card and scheme
                            // IDs when a points card is selected, so points can be tied to scheme
                            // sales.
                            I.CardID = Card.ID;
                            I.SchemeID = I.Goods.CurrentScheme.ID;
                        }
                    }
                }
                // List is not empty
                if (Any.Count > 0)
                {
                    // 2- Search
                    foreach (InvetoryObject I in MainList)
                    {
                        // Each later row of an item whose first row is still below its limit
                        // triggers a question; answering No throws, which stops the caller's save
                        // with that message.
                        if (GenBoxSupport.HasScheme(I) && !I.IsFirst)
                        {
                            foreach (InvetoryObject Ix in Any)
                            {
                                if (I.Goods.ID == Ix.Goods.ID)
                                {
                                    // Option to allow
                                    StringBuilder SB = new();
                                    SB.AppendLine("Sales Scheme").AppendLine(Ix.Goods.Name).AppendLine();
                                    SB.AppendLine("Minimum quantity is " + Ix.Goods.CurrentScheme.MinQuantity.ToString(Settings.Global.QuantityFormat)  + " " + Ix.Goods.GoodsUnit.Unit + ".");
                                    SB.AppendLine("Maximum quantity is " + (Ix.Goods.CurrentScheme.MaxQuantity == decimal.Zero ? "unlimited." : Ix.Goods.CurrentScheme.MaxQuantity.ToString(Settings.Global.QuantityFormat) + " " + Ix.Goods.GoodsUnit.Unit + "."));
                                    SB.AppendLine("Quantity did not exceed the limit set").AppendLine("But the same item is selected again !");
                                    SB.AppendLine().AppendLine("Are you sure you want to continue saving ?");
                                    if (AlertBox.MessageBoxEx(SB.ToString(), "Schemes", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    {
                                        throw new DorlenoException("Sales Scheme : Please check quantities !");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // ---------------------------------------
        // Tax Related
        // ---------------------------------------

        // Get Taxes

        public List<TaxRate> GetTaxes(GoodsObject M, decimal Amount = 100, ManualCess manualCess = null)
        {
            // Default amount is 100, so the returned taxes can be read as a percentage; direction
            // is "O" when the tax panel's Outwards box is checked and "I" when it is unchecked or
            // null.
            return Settings.TaxSystem.GetTaxes(((SupplyType)SupplyTypes.SelectedItem).ID, M.MainTax, M.Cess, M.SpecialCess, Document.InOut, TaxPanel.Outwards.IsChecked.GetValueOrDefault() ? "O" : "I", TaxTypesList, Amount, manualCess);
        }

        // Update Total Tax

        public void SetTotalTax(InvetoryObject i = null)
        {
            try
            {
                // With no row given every row with goods is updated; with a row only that one is,
                // its TotalTax becoming the sum of GetTaxes over that goods item.
                foreach (InvetoryObject I in MainList)
                {
                    if (i == null || I == i)
                    {
                        if (I.HasGoods)
                        {
                            I.Goods.TotalTax = 0;
                            foreach (TaxRate T in GetTaxes(I.Goods))
                            {
                                I.Goods.TotalTax += T.Tax;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        // --------------------------------------------------
        //  Mutually Exclusive - Registered/Composition/
        // --------------------------------------------------
        // Registered/Composition Mutually Exclusvie and refit
        private void Registered_Composition_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Composition cannot stay checked without Registered, so unchecking Registered
                // clears it; the tax selection then depends on Registered in SetTaxTypes.
                CheckBox C = (CheckBox)sender;
                if (Registered.IsChecked == false)
                {
                    Composition.IsChecked = false;
                }
                // Set Tax Types and Recalculate
                SetTaxTypesAndRecalculate();
            }
            PushFocus();
        }
        private void ERT_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Recalculation happens only when ERTExclusive did its work, not when it was
                // blocked by Mutex.
                if (ERTExclusive((CheckBox)sender))
                {
                    GenBoxSupport.RecalculateAllUpdateDisplay(this);
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Exempt and RCM are cleared together; the box that raised the event keeps its new state
        /// only when Taxable is checked. For example with Taxable checked, checking RCM clears
        /// Exempt and leaves RCM checked; with Taxable unchecked, RCM ends up cleared.
        /// </summary>
        public bool ERTExclusive(CheckBox C)
        {
            bool Done = false;
            // NewState is read before the boxes are cleared so that it can be restored onto the
            // sender afterwards.
            bool NewState = (bool)C.IsChecked;
            // Changing the boxes here can raise further checked events; Mutex makes those nested
            // calls return false without touching anything.
            if (!Mutex)
            {
                Mutex = true;
                TaxPanel.Exempt.IsChecked = false;
                RCM.IsChecked = false;
                if (C != TaxPanel.Taxable)
                {
                    if (TaxPanel.Taxable.IsChecked == true)
                        C.IsChecked = NewState;
                }
                Mutex = false;
                Done = true;
            }
            return Done;
        }

        // Points Card Changed

        private void PointsCard_Selected(object sender, RoutedEventArgs e)
        {
            CardSelected();
        }
        public void CardSelected()
        {
            // A card linked to a contact selects that contact, then every row is repriced;
            // discounts are reapplied only when the card base allows discounts.
            if (Started)
            {
                if (Card.People > 0)
                {
                    People.ID = Card.People;
                    People.ReadData();
                    PeopleSelected();
                }
                GenBoxSupport.GetAllRate(this);
                if (Settings.Global.CardBase == CardBaseType.AllowDiscount)
                {
                    GenBoxSupport.SetAllDiscount(this);
                }
                GenBoxSupport.RecalculateAllUpdateDisplay(this);
            }
        }

        // Date Changed
        // Check for Schemes with associated card
        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if(Started)
            {
                // Scheme rates always follow the date; full repricing happens only when the
                // pricing policy setting is on.
                GenBoxSupport.GetSchemeRatesAndUpdate(this);
                if (Settings.PricingPolicy)
                {
                    GenBoxSupport.GetAllRate(this);
                    GenBoxSupport.RecalculateAllUpdateDisplay(this);
                }
            }
        }
        // GST Button Clicked

        private void GST_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The GST dialog works on this control directly through its GenBox reference, and
                // errors opening it are shown without closing the document.
                GSTGrid GST = new()
                {
                    GenBox = this,
                    Owner = DashBoard.Owner
                };
                GST.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        // Margins/Sundries Clicked

        private void Margins_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the same totals dialog as the Totals button.
                DocTotals ST = new()
                {
                    G = this,
                    Owner = DashBoard.Owner
                };
                ST.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        // Receive Amount Changed

        private void Received_Changed(object sender, RoutedEventArgs e)
        {
            ReceivedChanged();
        }
        public void ReceivedChanged()
        {
            // Balance is the received amount minus Net and goes negative when short; for example
            // Received 500 and Net 430 give 70, Received 400 gives -30.
            Balance.OriginalAmount = Received.Amount - Net;
        }

        // Foreigb Currency

        private void ForeignCurrency_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FCStatement FC = new()
                {
                    GenBox = this,
                    Owner = DashBoard.Owner
                };
                FC.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        // Discount Clicked

        private void Discount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On confirmation, the percent and amount are applied across the document,
                // optionally resetting existing discounts, and totals are recalculated; cancelling
                // changes nothing.
                TotalDiscount T = new();
                T.GenBox = this;
                T.Owner = DashBoard.Owner;
                T.ShowDialog();
                if (!T.Cancelled)
                {
                    GenBoxSupport.TotalDiscount(this, T.Percent.Amount, T.Discount.Amount, T.ResetDiscount.IsChecked.Value);
                    GenBoxSupport.RecalculateAllUpdateDisplay(this);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        // Amount Posted

        private void AmountPosted_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AmountPosted T = new();
                // The dialog receives the finance table built from this document with its flag set
                // to true.
                T.T = FinanceObject.GetTable(this, true);
                T.Owner = DashBoard.Owner;
                T.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }
        // TaxTypes Data table for saving

        public DataTable GetTaxTypes()
        {
            // Builds a one-column table holding the ID of each selected tax type for the save;
            // with nothing selected it returns an empty table with the column present.
            DataTable T = new();
            DataColumn Col;
            Col = new("ID",typeof(int));
            T.Columns.Add(Col);
            foreach (CandidateTaxType C in TaxTypesList)
            {
                if (C.Selected)
                {
                    DataRow N = T.NewRow();
                    N["ID"] = C.TaxType.ID;
                    T.Rows.Add(N);
                }
            }
            return T;
        }

        // ---------------------------------------//
        // Save                                 //
        // ---------------------------------------//

        // Save Document
        private void Save_Document(object sender, RoutedEventArgs e)
        {
            // Till must be selected
            if (!Settings.UseTill || Till > 0)
            {
                // Saved blocks repeat saves, and UpdateNewPrice returning false (new price dialog
                // cancelled) abandons this save.
                if (!Saved)
                {
                    // Credit entries are converted to cash only after the price check passes and
                    // just before the save.
                    if (UpdateNewPrice())      // Set NewPrice as YN
                    {
                        // Credit to Cash
                        GenBoxSupport.CreditToCash(this);

                        // Save Document and return Document Header ID
                        SaveDocument();
                    }
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Please select\nyour Till Number before saving the document !", "Till", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // Save Begins really
        public void SaveDocument()
        {
            // Token keeps its new value unless the write returns one, so a failed validation or an
            // exception leaves it as created and the check at the end returns focus to the grid.
            DocumentToken Token = new();
            // For all
            try
            {
                // Totals are recalculated before validation so that the checks and the write see
                // current figures.
                StartWait();

                // Recalculate Totals
                GenBoxSupport.RecalculateAllUpdateDisplay(this);

                // Is Date within user covered range ?
                RegUser.ValidateDate((DateTime)DocDate.Date);

                // Validate/Save
                if (GenBoxRead.GenBoxValidate(this))
                {
                    // landed cost for Supplies Inwards and manually selected
                    GenBoxSupport.GetLand(this);
                    // Landed cost is computed only after validation passes, just before the write;
                    // an ID above zero means the document was written.
                    Token = GenBoxRead.GenBoxWrite(this);
                    if (Token.ID > 0)
                    {
                        DashBoard.ReturnID = Token.ID;
                        DashBoard.WriteStatusMessage("Document Saved. " + GenBoxName(Token));
                        // Reposition Current Transaction Document

                        if (DashBoard.TransBox != null)
                        {
                            bool IsRepositioned = false;         //If don't reposition by explicit then available repositioning fails
                            // The dashboard list jumps to the new record only when it shows the
                            // same document and class and the saved date lies within its From..To
                            // range; otherwise the list is refreshed.
                            if (Document == DashBoard.TransBox.Document && DocumentClass == DashBoard.TransBox.DocumentClass && DocDate.Date.Value >= DashBoard.TransBox.From.Date.Value && DocDate.Date.Value <= DashBoard.TransBox.To.Date.Value)
                            {
                                DashBoard.TransBox.TransGrid.RepositionNew(Token.ID.ToString());
                                IsRepositioned = true;
                            }
                            if (!IsRepositioned)
                            {
                                DashBoard.TransBox.TransGrid.RepositionRefresh();
                            }

                            // Save and Print

                            if (DocumentClass == DocumentClass.Regular && Mode == DocumentEditMode.New && SubDocument.PrintOnSave)
                            {
                                // Print on save applies only to new Regular documents and only
                                // when the dashboard has a transaction list to print through.
                                DashBoard.TransBox.PrintDocument(Token.ID, true);
                            }
                        }

                        // Add New if required
                        bool AddedNew = AddNewDocument();

                        // The document is always removed after a successful save; when
                        // AddNewDocument holds, the removal also passes the sub-document so
                        // another entry can follow.
                        if (!AddedNew)
                        {
                            DashBoard.RemoveDocument(DocumentObject, false);
                        }
                        else
                        {
                            DashBoard.RemoveDocument(DocumentObject, AddedNew, SubDocument);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                StopWait();
            }
            // Focus goes back to the grid only when nothing was saved, since after a save the
            // control has been removed.
            if (Token.ID == 0)
            {
                PushFocus();
            }
        }
        // Cancel
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation naming the document, class and mode; No keeps the document
            // open with focus back in the grid.
            if (AlertBox.MessageBoxEx(Document.Name + "\n" + DocumentClass.ToString() + " [ " + Mode.ToString() + " ]\n\nExit without saving ?", "Transaction", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DashBoard.WriteStatusMessage("Document " + Document.Name + " [ " + Mode.ToString() + " ] is not saved [ Cancelled ].");
                DashBoard.RemoveDocument(DocumentObject);
            }
            else
            {
                PushFocus();
            }
        }

        // Bill Adjustment
        private void Bill_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // After the dialog closes, its credit period, bill-skip flag and prior period are
                // copied onto the account, with BillAllocated the inverse of SkipBill, and the
                // bill status is refreshed.
                Billwise B = new();
                B.Params = new BillParams(this);
                B.Owner = this.DashBoard.Owner;
                B.ShowDialog();

                // Credit Period
                EntityObjects.Account.CreditPeriod = (int)B.CreditPeriod.Amount;
                // Bill Checking
                EntityObjects.Account.BillAllocated = !(bool)B.SkipBill.IsChecked;
                EntityObjects.Account.PriorPeriod = B.PriorPeriod.Amount; 
                GenBoxSupport.BillStatus(this);
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        // Popluate view mode specific settings

        public void SetViewMode()
        {
            // Locks every editable area: header fields, panels, grid key and data handlers, and
            // action buttons; view-only extras such as Properties, Print and Session Info are
            // shown instead.
            SupplyTypes.IsEnabled = false;
            ChangeLocation.Visibility = Visibility.Collapsed;
            Account.IsEnabled = false; 
            CustomerName.IsReadOnly = true;
            TINStateGrid.IsEnabled = false;
            RegisteredBorder.IsEnabled = false;
            CustomerBorder.IsEnabled = false;
            NumberBorder.IsEnabled = false;
            AddressPanel.AddressBorder.IsEnabled = false;
            AddressPanel.Bill.IsEnabled = false;
            DeliveryPanel.DeliveryBorder.IsEnabled = false;
            GeneralPanel.GeneralBorder.IsEnabled = false;
            NarrationPanel.NarrationBorder.IsEnabled = false;
            PrintPanel.PrintBorder.IsEnabled = false;
            TaxPanel.TaxBorder.IsEnabled = false;
            // Clearing ProcessKey and ProcessData on the main and other grids stops them from
            // editing rows.
            MainGrid.ProcessKey = null;
            MainGrid.ProcessData = null;
            OtherGrid.ProcessKey = null;
            OtherGrid.ProcessData = null;
            Salesman.IsEnabled = false;
            Route.IsEnabled = false;
            Received.IsEnabled = false;
            BarcodeReader.Visibility = Visibility.Collapsed;
            DiscountButton.Visibility = Visibility.Collapsed;
            LandedCost.Visibility = Visibility.Collapsed;
            HideButton.Visibility = Visibility.Collapsed;
            RateUpdate.Visibility = Visibility.Collapsed;
            Properties.Visibility = Visibility.Visible;
            PrintButton.Visibility = Visibility.Visible;
            SessionInfo.Visibility = Visibility.Visible;
            Cesses.Visibility=Visibility.Collapsed;
            ImportGoods.Visibility = Visibility.Collapsed;
            ImportSNO.Visibility = Visibility.Collapsed;
            CustData.Visibility = Visibility.Collapsed;


            // Mode becomes View only here, after ReadDatabase used the real mode, and the caption
            // shows the parent document class.
            Mode = DocumentEditMode.View;
            DocTypeMode.Content = ParentDocumentClass.ToString() + " [ " + Mode.ToString() + " ]";
            Commit.Visibility = Visibility.Collapsed;
        }
        // Window
        private void GenBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Close Side Panels
            if ((Keyboard.GetKeyStates(Key.X) & KeyStates.Down) > 0)
            {
                // Alt+X is detected by checking that X and either Alt key are down, since the
                // pressed key reported for Alt combinations is not X itself.
                if ((Keyboard.GetKeyStates(Key.LeftAlt) & KeyStates.Down) > 0 || (Keyboard.GetKeyStates(Key.RightAlt) & KeyStates.Down) > 0)
                {
                    HidePanels();
                    PushFocus();
                    e.Handled = true;
                }
            }
            // Escape closes the screen only in view mode; in edit modes it is left for other
            // handlers.
            if (e.Key == Key.Escape && IsViewMode)
            {
                // Exit view mode
                ExitView();
                e.Handled = true;
            }
        }
        // OK
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ExitView();
        }

        /// <summary>
        /// Closing a viewed document just removes it from the dashboard; nothing is saved.
        /// </summary>
        public void ExitView()
        {
            DashBoard.RemoveDocument(DocumentObject);
        }
        // Landed Cost
        private void LandedCost_Click(object sender, RoutedEventArgs e)
        {
            // Needs the price-update permission; bulk mode opens one dialog for the whole
            // document, otherwise only a paid row with goods not excluded from landing and not
            // itself a landing expense opens the per-row dialog.
            if (AccessControl.HasPermission(AccessEntity.General,AccessToken.PriceUpdate))
            {
                try
                {
                    if(Settings.BulkLand)
                    {
                        BulkLand L = new()
                        {
                            GenBox = this,
                            Owner = DashBoard.Owner
                        };
                        L.ShowDialog();

                    }
                    else
                    { 
                    InvetoryObject I = (InvetoryObject)MainGrid.GetCurrentDataObject();
                    if (I.HasGoods && I.Free == "N" && !I.Goods.IsLandExcluded && !I.Goods.IsLandExpense)
                    {
                        LandedCost L = new()
                        {
                            I = I,
                            GenBox = this,
                            Owner = DashBoard.Owner
                        };
                        L.ShowDialog();
                    }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Error");
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Access Denied !", "Update Price", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }
        // Tax Posted Checking
        public bool IsTaxPosted()
        {
            // Tax is posted only when the document is taxable, not exempt, not zero rated and tax
            // posting is on; an outward document under reverse charge (RCM checked) does not post.
            bool Result = false;
            if (TaxPanel.Taxable.IsChecked == true && TaxPanel.Exempt.IsChecked == false && TaxPanel.ZeroRate.IsChecked == false && TaxPanel.TaxPost.IsChecked == true)
            {
                Result = true;
                if (Document.InOut == "O")
                {
                    if (RCM.IsChecked == true)
                    {
                        Result = false;
                    }
                }
            }
            return Result;
        }
        // Continual Transaction
        public bool AddNewDocument()
        {
            // A new entry follows a save only for a new Regular document whose sub-document asks
            // for it, when the dashboard has exactly one document open and its transaction list
            // shows the same document and class.
            if (Mode == DocumentEditMode.New && DocumentClass == DocumentClass.Regular && SubDocument.AutoNew
                && DashBoard.IsDashBoard && DashBoard.TransBox != null && DashBoard.Count == 1 
                && DashBoard.TransBox.Document == Document && DashBoard.TransBox.DocumentClass == DocumentClass)
            {
                return true;
            }
            return false;
        }
        // Caption when saved
        public string GenBoxName(DocumentToken Token)
        {
            // Builds the status text after a save from the document name, party, date in the
            // country format, saved number and Net.
            return "(Document : " + Document.Name +
                   " Party : " + Account.EntityName +
                   " Date : " + DocDate.Date.Value.ToString(Settings.Country.DateFormat) +
                   " Number : " + Token.Number +
                   " Amount : " + Net.ToString(Settings.Global.NumberFormat) + ")";
        }

        // Pure Inventory Imports Check
        public void CheckPureInventory()
        {
            // The shortcut hint is rebuilt on each call, so it always matches the current IDOnly
            // state.
            AltKeys.Text = "Hide Side Panels : Alt+X" + 
                           "   Salesman : Alt+K" + 
                           "   Route or Area : Alt+Q" +
                           "   Bill Payment Tracking : Alt+Z" + 
                           "   "+ Settings.Global.TaxSystem + " : Alt+F";
            // Only "STI" and "STO" documents support the inventory-only mode; other types force
            // IDOnly off and hide its panel.
            if (Document.DType == "STI" || Document.DType == "STO")
            { 
                // Display
                IDPanel.Visibility = Visibility.Visible;
                // Inventory-only mode removes tax posting and forces account ID 1 through
                // SelectCash, since the party controls are hidden.
                IsMixed = !(bool)IDOnly.IsChecked;
                if(!IsMixed) 
                {
                    AltKeys.Text = "Hide Side Panels : Alt+X" +
                               "   Properties : Alt+J";

                    // Panles
                    // Stop tax for ID-Only
                    TaxPanel.Taxable.IsChecked = false;
                    TaxPanel.AmountPost.IsChecked = false;
                    TaxPanel.TaxPost.IsChecked = false;
                    SelectCash();
                }
                // Each control below follows IsMixed: financial controls show only in mixed mode,
                // while job work, work order, bill and BOM controls show only in inventory-only
                // mode.
                SupplyTypeCaption.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                SupplyTypes.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                PartyBorder.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                RegisteredBorder.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                CustomerBorder.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                BottomGrid.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GSTButton.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                ChargesButton.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                StockTransfer.Visibility = (IsMixed) ? Visibility.Collapsed : Visibility.Visible;
                // Going back to mixed mode clears any inter-location transfer details entered
                // while inventory-only.
                if (IsMixed)  // IDO Check Update
                { InterLocTransfer.Reset(); }
                // Landed cost visibility is changed here only for documents whose InOut is not
                // "O"; for "O" documents it is left as set elsewhere.
                if (Document.InOut != "O")
                {
                    LandedCost.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                }
                DiscountButton.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                Cesses.Visibility=(IsMixed)? Visibility.Visible : Visibility.Collapsed;
                APanel.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                DPanel.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.PointsCaption.Visibility = (IsMixed) ?  Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.CommissionCaption.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.ExRateCaption.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.ChequeCaption.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.BankCaption.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.ExpectedCaption.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.ReconCaption.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.ReasonCaption.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.SubaccountCaption.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                
                // The bottom margin grows in inventory-only mode, where these controls become the
                // last visible ones in the panel.
                GeneralPanel.BillCaption.Margin = (IsMixed) ? new(12, 3, 6, 3) : new(12, 3, 6, 12);
                GeneralPanel.Points.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.Commission.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.Exchange.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.Cheque.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.Bank.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.Expected.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.ReconPanel.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.NoteReason.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.Subaccount.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;

                GeneralPanel.BOM.Margin = (IsMixed) ? new(6, 3, 12, 3) : new(6, 3, 12, 12);
                GeneralPanel.JobCaption.Visibility = (!IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.JobWork.Visibility = (!IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.WorkCaption.Visibility = (!IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.WOImport.Visibility = Visibility.Collapsed;
                GeneralPanel.WorkOrder.Visibility = (!IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.BillCaption.Visibility = (!IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                GeneralPanel.BOM.Visibility = (!IsMixed) ? Visibility.Visible : Visibility.Collapsed;

                NarrationPanel.PaymentTermPanel.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                NarrationPanel.PaymentTerm.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                TPanel.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                CustData.Visibility = (IsMixed) ? Visibility.Visible : Visibility.Collapsed;
                
                GenBoxSupport.RecalculateAllUpdateDisplay(this);
            }
            else
            {
                // Other types also show work order fields for "SUO", "DNO", "CNO", "ETM" and "SAO"
                // documents.
                IDOnly.IsChecked = false;
                IDPanel.Visibility = Visibility.Collapsed;
                // Sales Order : Manage Visiblity of Work Order and Project
                if (Document.DType == "SUO" || Document.DType == "DNO" || Document.DType == "CNO" || Document.DType == "ETM" || Document.DType == "SAO")
                {
                    GeneralPanel.WorkCaption.Visibility = Visibility.Visible;
                    GeneralPanel.WorkOrder.Visibility = Visibility.Visible;
                }
            }
        }
        private void IDO_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                CheckPureInventory();
                PushFocus();
            }
        }
        // Cash Account Selection
        public void SelectCash()
        {
            // Skips the account read when account ID 1 is already selected; otherwise sets it and
            // runs the full party selection.
            if (Account.ID != 1)
            {
                Account.ID = 1;
                SelectParty();
            }
        }
        // Update Price
        private void RateUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The price update dialog opens only with the price-update permission and only for
            // document IDs 4 and 7.
            if (AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate))
            {
                try
                {
                    if (Document.ID == 4 || Document.ID == 7)
                    {
                        UpdatePrice U = new()
                        {
                            G = this,
                            Owner = DashBoard.Owner
                        };
                        U.ShowDialog();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Error");
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Access Denied !", "Update Price", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }

        // Menu Action
        public void MenuAction(string MenuName, DGrid grid)
        {
            try
            {
                // Each action is matched by exact menu text, the same strings StartGrids
                // registered.
                if (MenuName == "Show Ledger")
                {
                    LedgerParams P = new();
                    // Account stays 0 when the chosen grid has no usable row, and no ledger opens
                    // then.
                    P.Account = 0;
                    switch (grid.GridName)
                    {
                        case "MainGrid":
                            {
                                InvetoryObject I = (InvetoryObject)MainGrid.GetCurrentDataObject();
                                // The main grid row gives its own account; the finance grids give
                                // the current finance row's account and name.
                                if (!I.HasGoods) break;
                                P.Account = I.Account; P.AccountName = I.AccountName;
                                break;
                            }
                        case "ChargeGrid":
                            {
                                if (!ChargeGrid.HasRows()) break;
                                FinanceObject F = (FinanceObject)ChargeGrid.GetCurrentDataObject();
                                P.Account = F.Account; P.AccountName = F.Name;
                                break;
                            }
                        case "GSTGrid":
                            {
                                if (!GSTGrid.HasRows()) break;
                                FinanceObject F = (FinanceObject)GSTGrid.GetCurrentDataObject();
                                P.Account = F.Account; P.AccountName = F.Name;
                                break;
                            }
                        case "OtherGrid":
                            {
                                if (OtherGrid.HasRows())
                                {
                                    FinanceObject F = (FinanceObject)OtherGrid.GetCurrentDataObject();
                                    P.Account = F.Account; P.AccountName = F.Name;
                                }
                                break;
                            }
                    }
                    if (P.Account > 0)
                    {
                        // The ledger covers the period start up to the document date and is opened
                        // read-only.
                        P.Start = Settings.StartDate.Value.GetJustDate();
                        P.End = DocDate.Date.Value.Date.GetJustDate();
                        P.Editable = false;
                        Dorleno.FinancialReports.Ledger L = new()
                        {
                            Params = P,
                            Owner = DashBoard.Owner
                        };
                        L.ShowDialog();
                    }
                }
                if (MenuName == "Show Transactions")
                {
                    GenBoxSupport.ShowTransactions(this);
                }
                if (MenuName == "Insert Row")
                {
                    GenBoxSupport.InsertRow(this);
                }
                if (MenuName == "Item Details")
                {
                    GenBoxSupport.GoodsDetails(this);
                }
                if (MenuName == "Parked Transactions")
                {
                    GenBoxSupport.ParkedDocs(this);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }
        // Properties
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The caption reads "Document : " followed by the date and the document number,
                // and properties are read for type "D" with ParentId as the key.
                string MetaData = "Document : ";
                MetaData += DocDate.Date.Value.ToString(Settings.Global.DateFormatString);
                MetaData += " : " + DocNo.Text;
                PropertyParams P = new("D", ParentId)
                {
                    Name = MetaData
                };
                P.ReadProperties();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }
        // Print
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints the stored document by ParentId, so it is offered in view mode, where
                // that ID refers to the document being shown.
                DocumentUtility.Print(ParentId, DashBoard.Owner);
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Print Document");
            }
            PushFocus();
        }
        // View Item Units

        private void Units_Click(object sender, RoutedEventArgs e)
        {
            // Units open only for a row whose goods have items; focus returns to the grid in every
            // case.
            if(MainGrid.HasRows())
            {
                try
                {
                    InvetoryObject I = (InvetoryObject)MainGrid.GetCurrentDataObject();
                    if (I.HasGoods && I.Goods.HasItems)
                    {
                        ViewUnits V = new()
                        { 
                            I = I,
                            Owner = DashBoard.Owner
                        };
                        V.ShowDialog();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Error");
                }
            }
            PushFocus();
        }

        // Start or Stop Wait
        public void StartWait()
        {
            // Disables the whole control and shows the wait panel; each call needs a matching
            // StopWait, which the start and save paths place in finally blocks.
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

        // Cess Amounts
        private void Cess_Click(object sender, RoutedEventArgs e)
        {
            // Totals are recalculated after the cess dialog even when no row was eligible.
            if (MainGrid.HasRows())
            {
                try
                {
                    InvetoryObject I = (InvetoryObject)MainGrid.GetCurrentDataObject();
                    if (I.HasGoods)
                    {
                        CessAmounts C = new()
                        { 
                            InvetoryObject = I,
                            Owner = DashBoard.Owner
                        };
                        C.ShowDialog();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Error");
                }
            }
            GenBoxSupport.RecalculateAllUpdateDisplay(this);
            PushFocus();
        }

        
        // Row Color

        public bool AlertRow(object o)
        {
            // Rows flagged with Alert "Y" are the ones the grid highlights.
            return ((o as InvetoryObject).Alert == "Y") ? true : false;
        }

        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            // Only the Rate cell of an alert row gets the shared GridRowColor; every other cell
            // returns null and keeps the grid's default colours.
            if(column.FieldName == "Rate" && (o as InvetoryObject).Alert == "Y" )
            {
                return GridRowColor ;
            }
            return null;
        }

        // Autoland Check

        private void AutoLand_Checked(object sender, RoutedEventArgs e)
        {
            // Checking auto-land only moves focus; the flag itself is used later when landed cost
            // is computed during save.
            if(Started)
            {
                PushFocus();
            }
        }

        // Session Info

        private void Session_Info(object sender, MouseButtonEventArgs e)
        {
            // Session details are shown only after start-up, when the document has been read.
            if (Started)
            {
                DocumentUtility.Session_Info(DashBoard.Owner, this);
                PushFocus();
            }
        }

        // Material Description

        private void MD_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The material description dialog opens for the current row only when it holds
                // goods.
                InvetoryObject I = (InvetoryObject)MainGrid.GetCurrentDataObject();
                if (I.HasGoods)
                {
                    MatDesc M = new()
                    {
                        I = I,
                        Owner = DashBoard.Owner
                    };
                    M.ShowDialog();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        // Import Goods

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // Goods import from the button passes false as IsPrimary, the same as the stock
            // transfer path.
            ImportDocument(false);
        }

        /// <summary>
        /// Imports rows held in StickyBoard.DocGoodsExport; every row is marked selected before the
        /// dialog so that the user deselects rather than selects, and no data or no selected row is
        /// shown as an error.
        /// </summary>
        private void ImportDocument(bool IsPrimary = true)
        {
            // Sel cnt
            int Cnt = 0;

            try
            {
                if (StickyBoard.DocGoodsExport != null)
                {
                    // Select all rows
                    foreach (DataRow R in StickyBoard.DocGoodsExport.T.Rows)
                    {
                        R["SELECTED"] = "Y";
                    }
                    ImportDocGoods Imports = new();
                    Imports.Owner = DashBoard.Owner;
                    Imports.ShowDialog();
                    if (!Imports.IsCancelled)
                    {
                        GenBoxImport M = new(this, Imports.IsAmount);
                        M.IsPrimary = IsPrimary;
                        foreach (DataRow R in StickyBoard.DocGoodsExport.T.Rows)
                        {
                            // Each selected row is passed with its goods, batch, quantity, amount,
                            // free flag, tax-included flag, posted discount and applied rate;
                            // these casts need the columns to hold exactly those types.
                            if ((string)R["SELECTED"] == "Y")
                            {
                                M.AddItem((int)R["GOODS"], (int)R["BATCH"], (decimal)R["QUANTITY"], (decimal)R["AMOUNT"], (string)R["FREE"], (string)R["TAXINCLUDED"], (decimal)R["DPOSTED"], (decimal)R["APPLIEDRATE"]);
                                Cnt ++;
                            }
                        }
                        if (Cnt > 0)
                        {
                            M.ImportAsync(false);
                        }
                        else
                        {
                            throw new DorlenoException("No item(s) selected for import !");
                        }
                    }
                }
                else
                {
                    throw new DorlenoException("No data available for import !");
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Import");
            }
            PushFocus();
        }

        // Totals

        private void Totals_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the same totals dialog as the Margins button.
                DocTotals ST = new()
                {
                    G = this,
                    Owner = DashBoard.Owner
                };
                ST.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        // Online Order - Push
        private void Online_Click(object sender, RoutedEventArgs e)
        {
            // The online order import works on this control directly.
            Dorleno.OnlineOrder.ImportOrder(this);
            PushFocus();
        }

        // Serial
        private void Serial_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The serial import dialog receives this control and works on it.
                Dorleno.Imports.SerialImport SN = new()
                {
                    G = this,
                    Owner = DashBoard.Owner
                };
                SN.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        // Recurring Invoices        
        private void Recur_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The recurring invoice dialog receives this control and works on it.
                RecurInv R = new()
                {
                    G = this,
                    Owner = DashBoard.Owner
                };
                R.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }
        // Customer Data        
        private void CD_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The customer data dialog receives this control and works on it.
                CustomerData R = new()
                {
                    GenBox = this,
                    Owner = DashBoard.Owner
                };
                R.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        // Receipt Modifier

        private void Receive_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The number pad starts with the current received amount and its decimals; a
                // confirmed value replaces Received and updates the balance, and cancelling
                // changes nothing.
                NumPad N = new();
                N.Decimals = Received.Decimals;
                N.Caption = "Received";
                N.Amount = Received.Amount;
                N.Owner = DashBoard.Owner;
                N.ShowDialog();
                if (!N.IsCancelled)
                {
                    Received.OriginalAmount = N.Amount;
                    ReceivedChanged();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Received");
            }
        }

        // Stock Transfer

        private void StockTransfer_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                ILTransfer T = new();
                // Direction follows the document type: "STI" is inward and any other type outward.
                InterLocTransfer.InOut = Document.DType == "STI" ? "I" : "O";
                T.IL = InterLocTransfer;
                T.IsViewMode = IsViewMode;
                T.Owner = DashBoard.Owner;
                T.ShowDialog();

                // Import items for inter location transfer supply inwards
                if (!IsViewMode && InterLocTransfer.Tloc && InterLocTransfer.InOut == "I")
                {
                    // For an inward transfer outside view mode with Tloc set, the transfer's goods
                    // are placed on StickyBoard and imported straight into the document.
                    StickyBoard.DocGoodsExport = InterLocTransfer.DocGoodsExport;
                    ImportDocument(false);
                }

            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }
        // Damaged

        private void Damage_Clicked(object sender, RoutedEventArgs e)
        {
            // The task is started without awaiting, so the handler returns while the lookup runs.
            DamagedAsync();
        }
        
        private async Task<bool> DamagedAsync()
        {
            // Done decides whether the report is shown, and IsImported on the parameters decides
            // whether goods come back into this document.
            bool Done = false;

            // Params
            DamParam Params = new DamParam();
            Params.IsSummary = true;

            // Get
            try
            {
                StartWait();
                // Document IDs below 10 need an account, which is passed with its name and this
                // control; without one the lookup is cancelled with a message.
                if (Document.ID < 10)
                {
                    if (Account.ID > 0)
                    {
                        Params.Account = Account.ID; Params.AccountName = Account.EntityName; Params.GenBox = this;
                    }
                    else
                    {
                        throw new DorlenoException("Account is not selected !");
                    }
                }
                Done = await Params.GetGoodsAsync();
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, "Damaged Goods");
            }
            finally
            {
                StopWait();
                // The report opens in finally, after the wait ends, and only when the lookup
                // succeeded.
                if (Done)
                {
                    Dorleno.OtherReports.DamReport D = new()
                    {
                        Params = Params,
                        Owner = DashBoard.Owner
                    };
                    D.ShowDialog();
                }
            }
            // Import

            if (Params.IsImported)
            {
                // After import every row in MainList, old rows included, is marked Replaced "Y"
                // and the grids are refreshed.
                await Params.ImportItemsAsync();
                // Take care of Replacements
                foreach (object o in MainList)
                {
                    ((InvetoryObject)o).Replaced = "Y";
                }
                RefreshAll();
            }

            PushFocus();
            return Done;
        }

        // Select Batches

        private void SelBatch_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The batch dialog follows the sub-document's rules on expired and no-stock
                // batches; confirmed selections are imported into the document.
                Dorleno.Goods.SelectBatches S = new();
                S.IsExpired = SubDocument.ExpiredBatch;
                S.IsNegative = SubDocument.NoStockBatch;
                S.Owner = DashBoard.Owner;
                S.ShowDialog();
                if (!S.IsCancelled)
                {
                    GeneralImport.ImportAsync(this, S.T, true, false);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Select Batches");
            }
        }

        // Update New Price    
        public bool UpdateNewPrice()
        {
            // Returns true unless the new price dialog was cancelled; only Regular documents are
            // checked.
            bool Result = true;
            if (DocumentClass == DocumentClass.Regular)
            {
                bool Required = false;
                // Price capture applies to inward supplies when purchase prices are updated and to
                // outward supplies when sale prices are updated.
                if (Document.DocumentType == DocumentType.SuppliesInwards && Settings.PurchasePrice)
                {
                    Required = true;
                }
                if (Document.DocumentType == DocumentType.SuppliesOutwards && Settings.SalePrice)
                {
                    Required = true;
                }
                // Found me
                if (Required)
                {
                    List<Object> List = new();
                    foreach (InvetoryObject I in MainList)
                    {
                        // Paid rows with a manually entered rate are marked NewPrice "Y" and
                        // listed for the dialog; with none, no dialog opens and the save goes
                        // ahead.
                        if (I.HasGoods && I.Free == "N" && I.ManualRate == "Y")
                        {
                            I.NewPrice = "Y";
                            List.Add(I);
                        }

                    }
                    // List not empty
                    if (List.Count > 0)
                    {
                        NewRates N = new()
                        {
                            list = List,
                            G = this,
                            Owner = DashBoard.Owner
                        };
                        N.ShowDialog();
                        // Cancelling the dialog returns false, and Save_Document then stops before
                        // saving.
                        Result = !N.IsCancelled;
                    }
                }
            }
            PushFocus();
            return Result;
        }

        // Redeem Points
        private void Redeem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RedeemPoints R = new()
                {
                    G = this,
                    Owner = DashBoard.Owner
                };
                R.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            // Redeemed points can change totals, so everything is recalculated after the dialog
            // however it closed.
            GenBoxSupport.RecalculateAllUpdateDisplay(this);
            PushFocus();
        }

        // GDM

        private void GDM_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog opens for the current row's goods, and the grid is refreshed
                // afterwards since the dialog can change this document.
                InvetoryObject I = (InvetoryObject)MainGrid.GetCurrentDataObject();
                if (I.HasGoods)
                {
                    IOParams P = new();
                    P.Goods = I.Goods.ID;
                    P.GoodsName = I.Goods.Name;
                    GDMShow D = new()
                    {
                        Params = P,
                        G = this,
                        Owner = DashBoard.Owner
                    };
                    D.ShowDialog();
                    MainGrid.RefreshGrid();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }
    }

}
