/*
 * A WPF user control that shows one chosen record of a configurable kind and lets the user pick
 * another through a modal picker window. EntityType decides the behaviour. ShowSelectionWindow
 * opens the matching picker and copies its ReturnValue back into the dependency properties.
 * ReadData fills the same properties from a single-row SQL query for the current ID.
 * ReadMemoryData resolves names through in-memory helper classes for the kinds that OnTypeChanged
 * marks with ReadFromMemory. A successful pick, a discard or a SetId call raises the bubbling
 * EntityChanged event, and ResetData is the shared fallback that clears the selection whenever a
 * lookup fails or the ID is not positive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno {
   /// <summary>
   /// Interaction logic for EntitySelectionBox.xaml
   /// </summary>
   public partial class EntitySelectionBox : UserControl {

      #region Properties

      // Regular properties
      public static DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(int), typeof(EntitySelectionBox), new PropertyMetadata(0));
      /// <summary>
      /// Key of the selected record; a value of 0 or less means nothing is selected, and ReadData,
      /// ReadMemoryData and SetId all fall back to ResetData in that case. Assigning it does not
      /// load anything by itself: the name and companion values are only filled when ReadData,
      /// ReadMemoryData or SetId runs afterwards, or when a picker returns a result.
      /// </summary>
      public int ID { get { return (int)GetValue(IDProperty); } set { SetValue(IDProperty, value); } }

      /// <summary>
      /// Chooses the picker window, the SQL query and the memory lookup used by every other method.
      /// The OnTypeChanged callback fires only when the value actually changes, so a box left at
      /// the default Account never runs it and keeps ReadFromMemory at its own default of false.
      /// </summary>
      public static DependencyProperty EntityTypeProperty = DependencyProperty.Register("EntityType", typeof(EntitySelectionBoxType), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(EntitySelectionBoxType.Account, FrameworkPropertyMetadataOptions.AffectsRender, OnTypeChanged));
      public EntitySelectionBoxType EntityType { get { return (EntitySelectionBoxType)GetValue(EntityTypeProperty); } set { SetValue(EntityTypeProperty, value); } }

      public static DependencyProperty EntityNameProperty = DependencyProperty.Register("EntityName", typeof(string), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(""));
      /// <summary>
      /// Text displayed for the selection. It comes from the picker's Name, from a query column or
      /// from a memory lookup, and ResetData sets it to DefaultName. ReadMemoryData treats an empty
      /// value after its lookup as a failed read.
      /// </summary>
      public string EntityName { get { return (string)GetValue(EntityNameProperty); } set { SetValue(EntityNameProperty, value); } }

      public static DependencyProperty EntityCodeProperty = DependencyProperty.Register("EntityCode", typeof(string), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(""));
      /// <summary>
      /// Secondary code filled only for State and PointsCard selections, from the picker's Code or
      /// the CODE column; other kinds leave it untouched until ResetData clears it.
      /// </summary>
      public string EntityCode { get { return (string)GetValue(EntityCodeProperty); } set { SetValue(EntityCodeProperty, value); } }

      public static DependencyProperty MainTaxProperty = DependencyProperty.Register("MainTax", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Tax key that accompanies an HSN selection, taken from the picker's MainTax or the MAINTAX
      /// column of ONEX.HSN. It is separate from the MainTax entity kind, which keeps its own key
      /// in ID.
      /// </summary>
      public int MainTax { get { return (int)GetValue(MainTaxProperty); } set { SetValue(MainTaxProperty, value); } }

      public static DependencyProperty HSNProperty = DependencyProperty.Register("HSN", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Set from a GoodsGroup selection, either from the picker or from the HSN column of
      /// ONEX.GOODSGROUP.
      /// </summary>
      public int HSN { get { return (int)GetValue(HSNProperty); } set { SetValue(HSNProperty, value); } }

      public static DependencyProperty AccountSetProperty = DependencyProperty.Register("AccountSet", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Set from a MainTax selection together with Rate, from the picker or the ACCOUNTSET column.
      /// </summary>
      public int AccountSet { get { return (int)GetValue(AccountSetProperty); } set { SetValue(AccountSetProperty, value); } }

      public static DependencyProperty RateProperty = DependencyProperty.Register("Rate", typeof(decimal), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0M));
      /// <summary>
      /// Decimal rate of a MainTax selection, read from the picker or the RATE column of
      /// ONEX.MAINTAX.
      /// </summary>
      public decimal Rate { get { return (decimal)GetValue(RateProperty); } set { SetValue(RateProperty, value); } }

      public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(""));
      /// <summary>
      /// Label for the kind of record. Box_Loaded uses it in the Select menu header and the
      /// tooltip, and ReadData uses it in the message of the exception it throws when no single row
      /// is found, and passes it to ExceptionMessage.ShowError.
      /// </summary>
      public string Description { get { return (string)GetValue(DescriptionProperty); } set { SetValue(DescriptionProperty, value); } }

      public static DependencyProperty AllowDiscardProperty = DependencyProperty.Register("AllowDiscard", typeof(bool), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(true));
      /// <summary>
      /// When true, Box_Loaded adds the Discard item that clears the selection. It is read while
      /// the menu is being built on load, so a later change does not alter a menu that already
      /// exists.
      /// </summary>
      public bool AllowDiscard { get { return (bool)GetValue(AllowDiscardProperty); } set { SetValue(AllowDiscardProperty, value); } }

      public static DependencyProperty ParentWindowProperty = DependencyProperty.Register("ParentWindow", typeof(Window), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(null));
      /// <summary>
      /// When set, it becomes the Owner of every picker dialog opened by ShowSelectionWindow; when
      /// null, the dialogs are shown without an owner.
      /// </summary>
      public Window ParentWindow { get { return (Window)GetValue(ParentWindowProperty); } set { SetValue(ParentWindowProperty, value); } }

      public static DependencyProperty ListIconForegroundProperty = DependencyProperty.Register("ListIconForeground", typeof(Brush), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
      public Brush ListIconForeground { get { return (Brush)GetValue(ListIconForegroundProperty); } set { SetValue(ListIconForegroundProperty, value); } }

      public static DependencyProperty ListIconBackgroundProperty = DependencyProperty.Register("ListIconBackground", typeof(Brush), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(Brushes.WhiteSmoke, FrameworkPropertyMetadataOptions.AffectsRender));
      public Brush ListIconBackground { get { return (Brush)GetValue(ListIconBackgroundProperty); } set { SetValue(ListIconBackgroundProperty, value); } }

      public static DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(""));
      /// <summary>
      /// Copied unchanged into ReturnValue.Filter for every picker, whatever the EntityType.
      /// </summary>
      public string Filter { get { return (string)GetValue(FilterProperty); } set { SetValue(FilterProperty, value); } }

      public static DependencyProperty NameTableProperty = DependencyProperty.Register("NameTable", typeof(NameTable), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(Dorleno.NameTable.DocName));
      /// <summary>
      /// Selects the table for the NameTable kind. The picker receives it as ReturnValue.NameTable,
      /// and ReadData turns it into a table name through NameTableProperties.GetTableName. The
      /// default is DocName.
      /// </summary>
      public NameTable NameTable { get { return (NameTable)GetValue(NameTableProperty); } set { SetValue(NameTableProperty, value); } }

      public static DependencyProperty ReportProperty = DependencyProperty.Register("Report", typeof(string), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(""));
      /// <summary>
      /// Passed, together with Document, to the PrintForm picker only.
      /// </summary>
      public string Report { get { return (string)GetValue(ReportProperty); } set { SetValue(ReportProperty, value); } }

      public static DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Document number handed to the PrintForm, SaleType and Transaction pickers. For Transaction
      /// it also chooses the source table in ReadData, and a successful read overwrites it with the
      /// DOCUMENT column of the row found.
      /// </summary>
      public int Document { get { return (int)GetValue(DocumentProperty); } set { SetValue(DocumentProperty, value); } }

      public static DependencyProperty ShortAddressProperty = DependencyProperty.Register("ShortAddress", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Set from a PointsCard selection, from the SHORTADDRESS column or the picker.
      /// </summary>
      public int ShortAddress { get { return (int)GetValue(ShortAddressProperty); } set { SetValue(ShortAddressProperty, value); } }

      public static DependencyProperty JWPBNTypeProperty = DependencyProperty.Register("JWPBNType", typeof(JWPBNTypes), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(JWPBNTypes.BOM));
      /// <summary>
      /// Subtype for the JWPBNList kind. It is sent to the picker, and ReadData converts it to a
      /// table name with Utility.GetJWPBNTable.
      /// </summary>
      public JWPBNTypes JWPBNType { get { return (JWPBNTypes)GetValue(JWPBNTypeProperty); } set { SetValue(JWPBNTypeProperty, value); } }

      public static DependencyProperty EWAYIOVCProperty = DependencyProperty.Register("EWAYIOVCType", typeof(EWAYIOVCTypes), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(EWAYIOVCTypes.EWAYType));
      /// <summary>
      /// Subtype for the EWAYIOVCList kind, used in the same way through Utility.GetEWAYIOVCTable.
      /// The dependency property is registered under the name EWAYIOVCType, which is the name
      /// bindings must use.
      /// </summary>
      public EWAYIOVCTypes EWAYIOVCType { get { return (EWAYIOVCTypes)GetValue(EWAYIOVCProperty); } set { SetValue(EWAYIOVCProperty, value); } }

      public static DependencyProperty DistanceProperty = DependencyProperty.Register("Distance", typeof(decimal), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0M));
      /// <summary>
      /// Set from a Route selection, from the picker or the DISTANCE column.
      /// </summary>
      public decimal Distance { get { return (decimal)GetValue(DistanceProperty); } set { SetValue(DistanceProperty, value); } }

      public static DependencyProperty CommissionProperty = DependencyProperty.Register("Commission", typeof(decimal), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0M));
      /// <summary>
      /// Set from a Salesman selection, from the picker or the COMMISSION column.
      /// </summary>
      public decimal Commission { get { return (decimal)GetValue(CommissionProperty); } set { SetValue(CommissionProperty, value); } }

      public static DependencyProperty ReadFromMemoryProperty = DependencyProperty.Register("ReadFromMemory", typeof(bool), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(false));
      /// <summary>
      /// When true, SelectEntity and ReadData follow their own work with ReadMemoryData(false), so
      /// the displayed name comes from the in-memory helpers. OnTypeChanged overwrites it each time
      /// EntityType changes, so a value set before EntityType is replaced.
      /// </summary>
      public bool ReadFromMemory { get { return (bool)GetValue(ReadFromMemoryProperty); } set { SetValue(ReadFromMemoryProperty, value); } }

      public static DependencyProperty AddressProperty = DependencyProperty.Register("Address", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Address keys of a People selection: Address from ADDRESS and POSAddress from POSADDRESS,
      /// or both from the picker.
      /// </summary>
      public int Address { get { return (int)GetValue(AddressProperty); } set { SetValue(AddressProperty, value); } }

      public static DependencyProperty POSAddressProperty = DependencyProperty.Register("POSAddress", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      public int POSAddress { get { return (int)GetValue(POSAddressProperty); } set { SetValue(POSAddressProperty, value); } }

      public static DependencyProperty AllowedTypesProperty = DependencyProperty.Register("AllowedTypes", typeof(string), typeof(EntitySelectionBox), new FrameworkPropertyMetadata("O"));
      /// <summary>
      /// Passed only to the Account pickers through ReturnValue.AllowedTypes. The default is "O".
      /// </summary>
      public string AllowedTypes { get { return (string)GetValue(AllowedTypesProperty); } set { SetValue(AllowedTypesProperty, value); } }

      public static DependencyProperty AccountProperty = DependencyProperty.Register("Account", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Two roles. It is an input to the People picker together with AccountName, and an output of
      /// a Transaction selection. ReadData's Transaction query returns the ACCOUNT column for
      /// documents below 100 and the literal 0 otherwise.
      /// </summary>
      public int Account { get { return (int)GetValue(AccountProperty); } set { SetValue(AccountProperty, value); } }

      public static DependencyProperty ControlAccountProperty = DependencyProperty.Register("ControlAccount", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Set from a People selection, from the picker's ControlAccount or the ACCOUNT column of
      /// ONEX.PEOPLE.
      /// </summary>
      public int ControlAccount { get { return (int)GetValue(ControlAccountProperty); } set { SetValue(ControlAccountProperty, value); } }

      public static DependencyProperty AccountNameProperty = DependencyProperty.Register("AccountName", typeof(string), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(""));
      /// <summary>
      /// Sent with Account to the People picker. No method in this control assigns it.
      /// </summary>
      public string AccountName { get { return (string)GetValue(AccountNameProperty); } set { SetValue(AccountNameProperty, value); } }

      public static DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime?), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(null));
      /// <summary>
      /// Report date sent to the Account pickers, and the transaction date read back from a
      /// Transaction selection. ResetData does not clear it.
      /// </summary>
      public DateTime? Date { get { return (DateTime?)GetValue(DateProperty); } set { SetValue(DateProperty, value); } }

      public static DependencyProperty GoodsProperty = DependencyProperty.Register("Goods", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Goods key. It is an input to the Item and BOM pickers and an output of Production and BOM
      /// selections.
      /// </summary>
      public int Goods { get { return (int)GetValue(GoodsProperty); } set { SetValue(GoodsProperty, value); } }

      public static DependencyProperty GoodsNameProperty = DependencyProperty.Register("GoodsName", typeof(string), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(""));
      /// <summary>
      /// Sent with Goods and Type to the Item picker.
      /// </summary>
      public string GoodsName { get { return (string)GetValue(GoodsNameProperty); } set { SetValue(GoodsNameProperty, value); } }

      public static DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(string), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(""));
      /// <summary>
      /// Goods type read back from a Goods selection and fed to the Item and BOM pickers. Brand and
      /// SaleType put fixed letters into ReturnValue.Type instead of this property, and ResetData
      /// leaves it as it is.
      /// </summary>
      public string Type { get { return (string)GetValue(TypeProperty); } set { SetValue(TypeProperty, value); } }

      public static DependencyProperty PriceTableProperty = DependencyProperty.Register("PriceTable", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Set from a Goods selection, from the picker's PCT or the PRICETABLE column.
      /// </summary>
      public int PriceTable { get { return (int)GetValue(PriceTableProperty); } set { SetValue(PriceTableProperty, value); } }

      public static DependencyProperty PeopleProperty = DependencyProperty.Register("People", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// People key from a PointsCard or WorkOrder selection.
      /// </summary>
      public int People { get { return (int)GetValue(PeopleProperty); } set { SetValue(PeopleProperty, value); } }

      public static DependencyProperty UsePOSProperty = DependencyProperty.Register("UsePOS", typeof(bool), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(false));
      /// <summary>
      /// Together with Settings.IsPOS, this sends Account, Route, Salesman, State, People,
      /// Consultant and PointsCard to the shared GeneralSelection window instead of their own
      /// pickers. The other kinds ignore it.
      /// </summary>
      public bool UsePOS { get { return (bool)GetValue(UsePOSProperty); } set { SetValue(UsePOSProperty, value); } }

      public static DependencyProperty IsBatchProperty = DependencyProperty.Register("IsBatch", typeof(bool), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(false));
      /// <summary>
      /// For Goods, the picker supplies it directly, and ReadData sets it true when the BATCH
      /// column holds "Y" and false for any other string.
      /// </summary>
      public bool IsBatch { get { return (bool)GetValue(IsBatchProperty); } set { SetValue(IsBatchProperty, value); } }

      public static DependencyProperty BatchProperty = DependencyProperty.Register("Batch", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Batch key from a Production or BOM selection.
      /// </summary>
      public int Batch { get { return (int)GetValue(BatchProperty); } set { SetValue(BatchProperty, value); } }

      public static DependencyProperty StartedProperty = DependencyProperty.Register("Started", typeof(DateTime?), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(null));
      /// <summary>
      /// Production start; ReadData maps a NULL STARTED column to null instead of casting it.
      /// </summary>
      public DateTime? Started { get { return (DateTime?)GetValue(StartedProperty); } set { SetValue(StartedProperty, value); } }

      public static DependencyProperty EndedProperty = DependencyProperty.Register("Ended", typeof(DateTime?), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(null));
      /// <summary>
      /// Production end; a NULL ENDED column becomes null in ReadData.
      /// </summary>
      public DateTime? Ended { get { return (DateTime?)GetValue(EndedProperty); } set { SetValue(EndedProperty, value); } }

      public static DependencyProperty IsApprovedProperty = DependencyProperty.Register("IsApproved", typeof(bool), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(false));
      /// <summary>
      /// Production approval flag; "Y" in the APPROVED column gives true, anything else false.
      /// </summary>
      public bool IsApproved { get { return (bool)GetValue(IsApprovedProperty); } set { SetValue(IsApprovedProperty, value); } }

      public static DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Location key returned by Production, Machine, Foreman and Till selections.
      /// </summary>
      public int Location { get { return (int)GetValue(LocationProperty); } set { SetValue(LocationProperty, value); } }

      /// <summary>
      /// A sales-team region that narrows the selection window's list; 0 for none.
      /// </summary>
      public static DependencyProperty RegionProperty = DependencyProperty.Register("Region", typeof(int), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0));
      /// <summary>
      /// Copied into ReturnValue.Region for every picker, alongside Filter.
      /// </summary>
      public int Region { get { return (int)GetValue(RegionProperty); } set { SetValue(RegionProperty, value); } }

      public static DependencyProperty CHFactorProperty = DependencyProperty.Register("CHFactor", typeof(decimal), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0M));
      /// <summary>
      /// Set from a PointsCard selection, from the picker or the CHFACTOR column.
      /// </summary>
      public decimal CHFactor { get { return (decimal)GetValue(CHFactorProperty); } set { SetValue(CHFactorProperty, value); } }

      public static DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(decimal), typeof(EntitySelectionBox), new FrameworkPropertyMetadata(0M));
      /// <summary>
      /// Set from a PointsCard selection, from the picker or the POINTS column.
      /// </summary>
      public decimal Points { get { return (decimal)GetValue(PointsProperty); } set { SetValue(PointsProperty, value); } }


      /// <summary>
      /// Placeholder text for an empty selection: "(None)" for the MainTax kind and an empty string
      /// for every other kind. ResetData and Box_Loaded both write it into EntityName, so an empty
      /// MainTax box still shows text.
      /// </summary>
      public string DefaultName {
         get {
            if (EntityType == EntitySelectionBoxType.MainTax)
               return "(None)";
            else
               return "";
         }
      }
      #endregion Properties

      #region Variables

      /// <summary>
      /// Bubbling routed event, registered in the static constructor. It is raised after a pick,
      /// after a discard, by SetId, and by ReadMemoryData when called with true. ReadData and
      /// ResetData do not raise it on their own.
      /// </summary>
      public static readonly RoutedEvent EntityChangedEvent;
      /// <summary>
      /// Alternate date and number from a Transaction selection; ResetData sets them back to null
      /// and an empty string.
      /// </summary>
      public DateTime? AltDate = null;
      public string AltName = "";
      /// <summary>
      /// Passed only to the Account pickers; the Goods picker receives a new empty SubDocument
      /// instead of this value.
      /// </summary>
      public SubDocument? SubDocument = null;
      /// <summary>
      /// Sent with WarehouseName to the Transaction picker. ReadData overwrites both for a
      /// Transaction from the WID and WNAME columns, which are 0 and an empty string when Document
      /// is below 100. ResetData does not clear them.
      /// </summary>
      public int Warehouse = 0;
      public string WarehouseName = "";
      /// <summary>
      /// Passed to the Account pickers. The POS route sets ReturnValue.IsCash to true without
      /// changing this field.
      /// </summary>
      public bool IsCash = false;
      /// <summary>
      /// Measurement unit key from a Goods selection; GetDecimals and GetUnit read it, and
      /// ResetData sets it to 0.
      /// </summary>
      public int Unit = 0;
      /// <summary>
      /// ResetData sets it to null; no method in this control assigns it anything else.
      /// </summary>
      public object? Entity = null;

      #endregion Variables

      /// <summary>
      /// CLR event wrapper, so handlers can be attached with += in code or as an attribute in XAML
      /// and are routed through EntityChangedEvent.
      /// </summary>
      public event RoutedEventHandler EntityChanged {
         add { AddHandler(EntityChangedEvent, value); }
         remove { RemoveHandler(EntityChangedEvent, value); }
      }

      #region OnTypeChanged

      /// <summary>
      /// Property-changed callback for EntityType. It sets ReadFromMemory to true for nine kinds
      /// and to false for all others, which keeps it in step with the kinds that ReadMemoryData can
      /// resolve. For example, changing a box from Account to State sets ReadFromMemory to true, so
      /// a later pick or ReadData also runs the memory lookup. Changing it back to Account clears
      /// the flag.
      /// </summary>
      private static void OnTypeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
         var n = obj as EntitySelectionBox;
         switch(n.EntityType) {
            case EntitySelectionBoxType.State:
            case EntitySelectionBoxType.MainTax:
            case EntitySelectionBoxType.Unit:
            case EntitySelectionBoxType.AccountSet:
            case EntitySelectionBoxType.Route:
            case EntitySelectionBoxType.Salesman:
            case EntitySelectionBoxType.ShipMethod:
            case EntitySelectionBoxType.Transporter:
            case EntitySelectionBoxType.Movement:
               n.ReadFromMemory = true;
               break;
            default:
               n.ReadFromMemory = false;
               break;
         }
      } // OnTypeChanged

      #endregion OnTypeChanged

      #region Constructor

      /// <summary>
      /// Registers the routed event once for the type, before any instance exists, so
      /// EntityChangedEvent is already set when the first handler is attached.
      /// </summary>
      static EntitySelectionBox() {
         EntityChangedEvent = EventManager.RegisterRoutedEvent("EntityChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EntitySelectionBox));
      } // EntitySelectionBox

      public EntitySelectionBox() {
         // Loads the XAML part of the control, which creates SelectIcon; the handlers below use
         // it.
         InitializeComponent();
      } // EntitySelectionBox

      #endregion Constructor

      #region ResetData
      /// <summary>
      /// Clears the selection and its companion values and shows DefaultName. It does not raise
      /// EntityChanged, so callers that need the host to react raise it themselves. Date, Account,
      /// Type, Warehouse, WarehouseName, AccountName and configuration properties such as
      /// EntityType, Filter, Description and Document keep their values.
      /// </summary>
      public void ResetData() {
         ID = 0;
         // DefaultName depends only on EntityType, so a cleared MainTax box shows "(None)" and any
         // other kind shows nothing.
         EntityName = DefaultName;
         EntityCode = "";
         MainTax = 0;
         HSN = 0;
         AccountSet = 0;
         Rate = 0;
         Entity = null;
         Address = 0;
         POSAddress = 0;
         ControlAccount = 0;
         Goods = 0;
         GoodsName = "";
         People = 0;
         PriceTable = 0;
         IsBatch = false;
         Batch = 0;
         Started = null;
         Ended = null;
         CHFactor = 0.0M;
         Commission = 0.0M;
         AltDate = null;
         AltName = "";
         Unit = 0;
         Points = 0.0M;
         ShortAddress = 0;
         Distance = 0.0M;
         Location = 0;
         IsApproved = false;
      } // ResetData

      #endregion ResetData

      #region Event Handlers

      /// <summary>
      /// Builds the icon's context menu each time the control loads: a Select item always, and a
      /// Discard item when AllowDiscard is true. Menu_Click treats the "Select" tag as a pick and
      /// any other tag as a discard, so the tag strings decide what each item does.
      /// </summary>
      private void Box_Loaded(object sender, RoutedEventArgs e) {
         // Converts the font name in CommonProperties.FontFamily into a FontFamily so both menu
         // items use the application's font; the same converter serves both items.
         FontFamilyConverter converter = new FontFamilyConverter();
         ContextMenu menu = new ContextMenu();
         MenuItem item;

         item = new MenuItem { Header = "Select " + Description, FontFamily = (FontFamily)converter.ConvertFromString(CommonProperties.FontFamily), Tag = "Select" };
         item.Click += new RoutedEventHandler(Menu_Click); menu.Items.Add(item);

         if(AllowDiscard) {
            item = new MenuItem { Header = "Discard Current Selection", FontFamily = (FontFamily)converter.ConvertFromString(CommonProperties.FontFamily), Tag = "Discard" };
            item.Click += new RoutedEventHandler(Menu_Click); menu.Items.Add(item);
         }

         // Attaching the menu to SelectIcon means a right click on the icon opens it, as the
         // tooltip below tells the user.
         SelectIcon.ContextMenu = menu;
         SelectIcon.ToolTip = "Select " + Description + ".\nTo display a menu of options right click here.";

         // An unselected box shows DefaultName. A box whose ID was set and loaded before this
         // event keeps the name it already has.
         if(ID == 0)  EntityName = DefaultName;
      } // Box_Loaded

      /// <summary>
      /// Select goes through SelectEntity, which raises EntityChanged itself after a pick. Discard
      /// clears with ResetData and then raises the event here, because ResetData does not.
      /// </summary>
      private void Menu_Click(object sender, RoutedEventArgs e) {
         if((string)((MenuItem)sender).Tag  == "Select") {
            SelectEntity();
         } else {
            ResetData();
            var routedEventArgs = new RoutedEventArgs(EntityChangedEvent, this);
            this.RaiseEvent(routedEventArgs);
         }
      } // Menu_Click

      #endregion Event Handlers

      #region SetID

      /// <summary>
      /// Sets the selection from code without a picker and resolves it from memory. A positive id
      /// must be resolved by ReadMemoryData; when that fails, ReadMemoryData has already reset the
      /// control, and a DorlenoException is thrown before any event is raised. Zero or a negative
      /// id clears the control. ReadMemoryData is called with false so that EntityChanged is raised
      /// exactly once, here.
      /// </summary>
      public void SetId(int id) {
         ID = id;
         if(id > 0) {
            // Only the kinds in ReadMemoryData's switch are looked up. For other kinds, success
            // depends on whether EntityName was already non-empty.
            if(ReadMemoryData(false) == false)
               throw new DorlenoException("Could not read from memory !");
         } else {
            ResetData();
         }
         // Raised for both a positive and a clearing id, so hosts see every programmatic change.
         var routedEventArgs = new RoutedEventArgs(EntityChangedEvent, this);
         RaiseEvent(routedEventArgs);
      } // SetID

      #endregion SetID

      #region SelectEntity
      /// <summary>
      /// Shared entry point for the icon, the Select menu item, the Enter key and a mouse press.
      /// ShowSelectionWindow returns true on cancel, so the body runs only after a pick;
      /// memory-backed kinds then refresh their name, and EntityChanged is raised. Any exception
      /// from a picker or a lookup is shown in an error box and not passed on to the caller.
      /// </summary>
      private void SelectEntity() {
         try {
            if(ShowSelectionWindow() == false) {
               // The result of ReadMemoryData is ignored here, and the event is raised even if
               // that lookup resets the control.
               if(ReadFromMemory) ReadMemoryData(false);
               var routedEventArgs = new RoutedEventArgs(EntityChangedEvent, this);
               RaiseEvent(routedEventArgs);
            }
         } catch(Exception e) {
            ExceptionMessage.ShowError(e, "Error");
         }
      } // SelectEntity
      #endregion SelectEntity

      #region ShowSelectionWindow

      /// <summary>
      /// Fills a ReturnValue from the control's properties, opens the picker that matches
      /// EntityType as a modal dialog, and copies the results back when it was not cancelled. Every
      /// kind gets Filter and Region; the other inputs vary by case. The method returns the
      /// dialog's Cancelled flag, so false means a selection was made.
      /// </summary>
      private bool ShowSelectionWindow() {
         var retParams = new ReturnValue();
         retParams.Filter = Filter;
         retParams.Region = Region;

         switch(EntityType) {
            case EntitySelectionBoxType.Account:
               // With nothing selected yet, the picker starts from the account last chosen in this
               // session, and a pick stores the new ID back into SessionData.Account. For example,
               // after account 42 is picked in one box, another Account box whose ID is 0 opens
               // with 42 as its starting ID.
               retParams.ID = ID > 0 ? ID : SessionData.Account;
               retParams.AllowedTypes = AllowedTypes;
               retParams.ReportDate = Date;
               retParams.SubDocument = SubDocument;
               retParams.IsCash = IsCash;
               // In POS mode with UsePOS set, the shared GeneralSelection window is used. It
               // learns which kind to list from ReturnValue.EntitySelectionBoxType, and IsCash is
               // forced to true for it; otherwise AccountSelection opens.
               if(Settings.IsPOS && UsePOS) {
                  retParams.EntitySelectionBoxType = EntitySelectionBoxType.Account;
                  retParams.IsCash = true;
                  var window = new Miscellaneous.GeneralSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               } else {
                  var window = new Accounts.AccountSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               }
               // Only ID and name come back for an account, and both picker windows feed the same
               // session value.
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.Account = retParams.ID; }
            break;
            // Charge uses the same session pattern as Account: it starts from SessionData.Charge
            // when ID is 0 and remembers the pick there. AccountGroup, PaymentTerm, ShipMethod,
            // Transporter, State, MainTax, HSN, GoodsGroup, Manufacturer, UQC, Unit, PCT and
            // Salesman do the same with their own SessionData members.
            case EntitySelectionBoxType.Charge:
               var chargeSelection = new Accounts.ChargeSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.Charge;
               if(ParentWindow != null) chargeSelection.Owner = ParentWindow;
               chargeSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.Charge = retParams.ID; }
            break;
            case EntitySelectionBoxType.AccountGroup:
               var accountGroupSelection = new Accounts.AccountGroupSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.AccountGroup;
               if(ParentWindow != null) accountGroupSelection.Owner = ParentWindow;
               accountGroupSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.AccountGroup = retParams.ID; }
            break;
            // Goods starts from the current ID with no session fallback and sends a new, empty
            // SubDocument. A pick brings back Type, PriceTable, IsBatch and Unit besides the name;
            // these are the same values ReadData reads from ONEX.GOODS.
            case EntitySelectionBoxType.Goods:
               var goodsSelection = new Goods.GoodsSelection { RetParams = retParams };
               retParams.ID = ID;
               retParams.SubDocument = new SubDocument { };
               if(ParentWindow != null) goodsSelection.Owner = ParentWindow;
               goodsSelection.ShowDialog();
               if(!retParams.Cancelled) {
                  ID = retParams.ID;
                  EntityName = retParams.Name;
                  Type = retParams.Type;
                  PriceTable = retParams.PCT;
                  IsBatch = retParams.IsBatch;
                  Unit = retParams.Unit;
               } // if
            break;
            // PriceCategory, Country, AccountSet, Property, Relation, the type pickers, Narration,
            // Series and the remaining simple kinds start from the current ID as it is, with no
            // session fallback, and return only ID and name.
            case EntitySelectionBoxType.PriceCategory:
               var priceCategorySelection = new PriceCategory.PriceCategorySelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) priceCategorySelection.Owner = ParentWindow;
               priceCategorySelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // Route has no session fallback. In POS mode it goes through GeneralSelection like
            // Account, and a pick also brings back Distance.
            case EntitySelectionBoxType.Route:
               retParams.ID = ID;
               if(Settings.IsPOS && UsePOS) {
                  retParams.EntitySelectionBoxType = EntitySelectionBoxType.Route;
                  var window = new Miscellaneous.GeneralSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               } else {
                  var window = new Route.RouteSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               }
               if(!retParams.Cancelled) {
                  ID = retParams.ID;
                  EntityName = retParams.Name;
                  Distance = retParams.Distance;
               } // if
            break;
            // Salesman combines the session fallback with the POS route, and a pick also stores
            // Commission.
            case EntitySelectionBoxType.Salesman:
               retParams.ID = ID > 0 ? ID : SessionData.Salesman;
               if(Settings.IsPOS && UsePOS) {
                  retParams.EntitySelectionBoxType = EntitySelectionBoxType.Salesman;
                  var window = new Miscellaneous.GeneralSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               } else {
                  var window = new Salesman.SalesmanSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               }
               if(!retParams.Cancelled) {
                  ID = retParams.ID; EntityName = retParams.Name;
                  Commission = retParams.Commission;
                  SessionData.Salesman = retParams.ID;
               }
            break;
            case EntitySelectionBoxType.PaymentTerm:
               var paymentTermSelection = new PaymentTerm.PaymentTermSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.PaymentTerm;
               if(ParentWindow != null) paymentTermSelection.Owner = ParentWindow;
               paymentTermSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.PaymentTerm = retParams.ID; }
            break;
            case EntitySelectionBoxType.ShipMethod:
               var shipMethodSelection = new Transporter.ShipMethodSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.ShipMethod;
               if(ParentWindow != null) shipMethodSelection.Owner = ParentWindow;
               shipMethodSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.ShipMethod = retParams.ID; }
            break;
            case EntitySelectionBoxType.Transporter:
               var transporterSelection = new Transporter.TransporterSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.Transporter;
               if(ParentWindow != null) transporterSelection.Owner = ParentWindow;
               transporterSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.Transporter = retParams.ID; }
            break;
            // State combines the session fallback with the POS route, and a pick also fills
            // EntityCode from the picker's Code, as ReadData does from the CODE column.
            case EntitySelectionBoxType.State:
               retParams.ID = ID > 0 ? ID : SessionData.State;
               if(Settings.IsPOS && UsePOS) {
                  retParams.EntitySelectionBoxType = EntitySelectionBoxType.State;
                  var window = new Miscellaneous.GeneralSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               } else {
                  var window = new CountryState.StateSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               }
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; EntityCode = retParams.Code; SessionData.State = retParams.ID; }
            break;
            // A MainTax pick also brings back Rate and AccountSet, the same values ReadData reads
            // from ONEX.MAINTAX.
            case EntitySelectionBoxType.MainTax:
               var mainTaxSelection = new TaxationClasses.MainTaxSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.MainTax;
               if(ParentWindow != null) mainTaxSelection.Owner = ParentWindow;
               mainTaxSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; Rate = retParams.Rate; AccountSet = retParams.AccountSet; SessionData.MainTax = retParams.ID; }
            break;
            // An HSN pick also sets the MainTax property to the tax linked to that HSN.
            case EntitySelectionBoxType.HSN:
               var hsnSelection = new Goods.HSNSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.HSN;
               if(ParentWindow != null) hsnSelection.Owner = ParentWindow;
               hsnSelection.ShowDialog();
               if(!retParams.Cancelled) { MainTax = retParams.MainTax; ID = retParams.ID; EntityName = retParams.Name; SessionData.HSN = retParams.ID; }
            break;
            case EntitySelectionBoxType.Country:
               var countrySelection = new CountryState.CountrySelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) countrySelection.Owner = ParentWindow;
               countrySelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // A GoodsGroup pick also sets the HSN property to the group's HSN key.
            case EntitySelectionBoxType.GoodsGroup:
               var goodsGroupSelection = new Goods.GoodsGroupSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.GoodsGroup;
               if(ParentWindow != null) goodsGroupSelection.Owner = ParentWindow;
               goodsGroupSelection.ShowDialog();
               if(!retParams.Cancelled) { HSN = retParams.HSN; ID = retParams.ID; EntityName = retParams.Name; SessionData.GoodsGroup = retParams.ID; }
            break;
            // Manufacturer keeps its session value under SessionData.GoodsCompany.
            case EntitySelectionBoxType.Manufacturer:
               var manufacturerSelection = new Goods.ManufacturerSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.GoodsCompany;
               if(ParentWindow != null) manufacturerSelection.Owner = ParentWindow;
               manufacturerSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.GoodsCompany = retParams.ID; }
            break;
            case EntitySelectionBoxType.UQC:
               var uqcSelection = new Goods.UQCSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.UQC;
               if(ParentWindow != null) uqcSelection.Owner = ParentWindow;
               uqcSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.UQC = retParams.ID; }
            break;
            case EntitySelectionBoxType.Unit:
               var unitSelection = new Goods.UnitSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.Unit;
               if(ParentWindow != null) unitSelection.Owner = ParentWindow;
               unitSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.Unit = retParams.ID; }
            break;
            case EntitySelectionBoxType.PCT:
               var pctSelection = new Goods.PCTSelection { RetParams = retParams };
               retParams.ID = ID > 0 ? ID : SessionData.PCT;
               if(ParentWindow != null) pctSelection.Owner = ParentWindow;
               pctSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; SessionData.PCT = retParams.ID; }
            break;
            // AccountSet starts from the current ID without a session fallback, unlike most other
            // memory-backed kinds.
            case EntitySelectionBoxType.AccountSet:
               var accountSetSelection = new Goods.AccountSetSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) accountSetSelection.Owner = ParentWindow;
               accountSetSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.Property:
               var propertySelection = new PropertySystem.PropertySelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) propertySelection.Owner = ParentWindow;
               propertySelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // The Item picker receives the current Goods, GoodsName and Type, so the host sets
            // them before the user opens the box. Only ID and name come back.
            case EntitySelectionBoxType.Item:
               var itemSelection = new Goods.ItemSelection { RetParams = retParams };
               retParams.ID = ID;
               retParams.Goods = Goods;
               retParams.GoodsName = GoodsName;
               retParams.Type = Type;
               if(ParentWindow != null) itemSelection.Owner = ParentWindow;
               itemSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.Relation:
               var relationSelection = new TaxationClasses.RelationSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) relationSelection.Owner = ParentWindow;
               relationSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.CountryType:
               var countryTypeSelection = new CountryState.CountryTypeSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) countryTypeSelection.Owner = ParentWindow;
               countryTypeSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.StateType:
               var stateTypeSelection = new CountryState.StateTypeSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) stateTypeSelection.Owner = ParentWindow;
               stateTypeSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.Narration:
               var narrationSelection = new Miscellaneous.NarrationSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) narrationSelection.Owner = ParentWindow;
               narrationSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.Series:
               var seriesSelection = new Miscellaneous.SeriesSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) seriesSelection.Owner = ParentWindow;
               seriesSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // People sends Account and AccountName to the picker and can use the POS route. A pick
            // returns the two address keys and ControlAccount, matching the ADDRESS, POSADDRESS
            // and ACCOUNT columns that ReadData reads.
            case EntitySelectionBoxType.People:
               retParams.ID = ID;
               retParams.Account = Account;
               retParams.AccountName = AccountName;
               if(Settings.IsPOS && UsePOS) {
                  retParams.EntitySelectionBoxType = EntitySelectionBoxType.People;
                  var window = new Miscellaneous.GeneralSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               } else {
                  var window = new People.PeopleSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               }
               if(!retParams.Cancelled) {
                  ID = retParams.ID;
                  EntityName = retParams.Name;
                  Address = retParams.Address;
                  POSAddress = retParams.POSAddress;
                  ControlAccount = retParams.ControlAccount;
               }
            break;
            // The picker receives NameTable so that it lists the chosen table; ReadData resolves
            // the same value to a table name.
            case EntitySelectionBoxType.NameTable:
               var nameTableSelection = new Miscellaneous.NameTableSelection { RetParams = retParams };
               retParams.ID = ID;
               retParams.NameTable = NameTable;

               if(ParentWindow != null) nameTableSelection.Owner = ParentWindow;
               nameTableSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.Role:
               var roleSelection = new Users.RoleSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) roleSelection.Owner = ParentWindow;
               roleSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // PrintForm passes both Report and Document to its picker.
            case EntitySelectionBoxType.PrintForm:
               var printFormSelection = new Designers.PrintFormSelection { RetParams = retParams };
               retParams.ID = ID;
               retParams.Report = Report;
               retParams.Document = Document;
               if(ParentWindow != null) printFormSelection.Owner = ParentWindow;
               printFormSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.SupplyType:
               var supplyTypeSelection = new TaxationClasses.SupplyTypeSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) supplyTypeSelection.Owner = ParentWindow;
               supplyTypeSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // Consultant uses the POS route like Account but starts from the current ID and
            // returns only ID and name.
            case EntitySelectionBoxType.Consultant:
               retParams.ID = ID;
               if(Settings.IsPOS && UsePOS) {
                  retParams.EntitySelectionBoxType = EntitySelectionBoxType.Consultant;
                  var window = new Miscellaneous.GeneralSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               } else {
                  var window = new Miscellaneous.ConsultantSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               }
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.Movement:
               var movementSelection = new Miscellaneous.MovementSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) movementSelection.Owner = ParentWindow;
               movementSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.Rule:
               var ruleSelection = new TaxationClasses.RuleSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) ruleSelection.Owner = ParentWindow;
               ruleSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.TaxAdjustment:
               var adjustmentSelection = new TaxationClasses.AdjustmentSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) adjustmentSelection.Owner = ParentWindow;
               adjustmentSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // PointsCard can use the POS route, and a pick returns the code, short address, people
            // key, CHFactor and Points, the same set ReadData reads from ONEX.CARDHOLDER.
            case EntitySelectionBoxType.PointsCard:
               retParams.ID = ID;
               if(Settings.IsPOS && UsePOS) {
                  retParams.EntitySelectionBoxType = EntitySelectionBoxType.PointsCard;
                  var window = new Miscellaneous.GeneralSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               } else {
                  var window = new Miscellaneous.PointsCardHolderSelection { RetParams = retParams };
                  if(ParentWindow != null) window.Owner = ParentWindow;
                  window.ShowDialog();
               }
               if(!retParams.Cancelled) {
                  ID = retParams.ID;
                  EntityName = retParams.Name;
                  EntityCode = retParams.Code;
                  ShortAddress = retParams.ShortAddress;
                  People = retParams.People;
                  CHFactor = retParams.CHFactor;
                  Points = retParams.Points;
               }
            break;
            case EntitySelectionBoxType.DocumentName:
               var docNameSelection = new Designers.DocNameSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) docNameSelection.Owner = ParentWindow;
               docNameSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // JWPBNList tells its picker which subtype to list through JWPBNType.
            case EntitySelectionBoxType.JWPBNList:
               var jwpbSelection = new Miscellaneous.JWPBSelection { RetParams = retParams };
               retParams.ID = ID;
               retParams.JWPBNType = JWPBNType;
               if(ParentWindow != null) jwpbSelection.Owner = ParentWindow;
               jwpbSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // A WorkOrder pick also sets People.
            case EntitySelectionBoxType.WorkOrder:
               var workOrderSelection = new Miscellaneous.WorkOrderSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) workOrderSelection.Owner = ParentWindow;
               workOrderSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; People = retParams.People; }
            break;
            // EWAYIOVCList tells its picker which subtype to list through EWAYIOVCType.
            case EntitySelectionBoxType.EWAYIOVCList:
               var ewayIOVCSelection = new Miscellaneous.EWAYIOVCSelection { RetParams = retParams };
               retParams.ID = ID;
               retParams.EWAYIOVCType = EWAYIOVCType;
               if(ParentWindow != null) ewayIOVCSelection.Owner = ParentWindow;
               ewayIOVCSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.InvoiceType:
               var invoiceTypeSelection = new Miscellaneous.InvoiceTypeSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) invoiceTypeSelection.Owner = ParentWindow;
               invoiceTypeSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.Operator:
               var userSelection = new Users.UserSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) userSelection.Owner = ParentWindow;
               userSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // A Production pick copies Goods, Batch, both dates, IsApproved and Location, matching
            // the columns of ReadData's Production query.
            case EntitySelectionBoxType.Production:
               var productionSelection = new Miscellaneous.ProductionSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) productionSelection.Owner = ParentWindow;
               productionSelection.ShowDialog();
               if(!retParams.Cancelled) {
                  ID = retParams.ID; EntityName = retParams.Name; Goods = retParams.Goods; Batch = retParams.Batch; Started = retParams.Started;
                  Ended = retParams.Ended; IsApproved = retParams.IsApproved; Location = retParams.Location; }
            break;
            // Machine, Foreman and Till each return a Location besides ID and name.
            case EntitySelectionBoxType.Machine:
               var machineSelection = new Miscellaneous.MachineSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) machineSelection.Owner = ParentWindow;
               machineSelection.ShowDialog();
               if(!retParams.Cancelled) {
                  ID = retParams.ID; EntityName = retParams.Name; Location = retParams.Location; }
            break;
            case EntitySelectionBoxType.Foreman:
               var foremanSelection = new Miscellaneous.ForemanSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) foremanSelection.Owner = ParentWindow;
               foremanSelection.ShowDialog();
               if(!retParams.Cancelled) {
                  ID = retParams.ID; EntityName = retParams.Name; Location = retParams.Location; }
            break;
            case EntitySelectionBoxType.PricingPolicy:
               var pricingPolicySelection = new Miscellaneous.PricingPolicySelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) pricingPolicySelection.Owner = ParentWindow;
               pricingPolicySelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.Budgets:
               var budgetSelection = new OtherReports.BudgetSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) budgetSelection.Owner = ParentWindow;
               budgetSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // Brand and SaleType share the BrandSelection window; ReturnValue.Type of "B" or "S"
            // tells it which list to show.
            case EntitySelectionBoxType.Brand:
               var brandSelection = new Goods.BrandSelection { RetParams = retParams };
               retParams.Type = "B";
               retParams.ID = ID;
               if(ParentWindow != null) brandSelection.Owner = ParentWindow;
               brandSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // SaleType also passes Document to the shared window; Brand does not.
            case EntitySelectionBoxType.SaleType:
               var saleTypeSelection = new Goods.BrandSelection { RetParams = retParams };
               retParams.Type = "S";
               retParams.ID = ID;
               retParams.Document = Document;
               if(ParentWindow != null) saleTypeSelection.Owner = ParentWindow;
               saleTypeSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // The Transaction picker receives Document and the warehouse fields. On a pick,
            // EntityName is built from the date formatted with Settings.Global.DateFormatString,
            // then " : ", then the number, which is the same text ReadData builds from the DATE
            // and NUMBER columns. The alternate date and number go into AltDate and AltName, and
            // Account is copied.
            case EntitySelectionBoxType.Transaction:
               var tranSelection = new Documents.TranSelection { RetParams = retParams };
               retParams.ID = ID;
               retParams.Document = Document;
               retParams.Warehouse = Warehouse;
               retParams.WarehouseName = WarehouseName;
               if(ParentWindow != null) tranSelection.Owner = ParentWindow;
               tranSelection.ShowDialog();
               if(!retParams.Cancelled) {
                  ID = retParams.ID;
                  Date = retParams.Date;
                  EntityName = retParams.Date.ToString(Settings.Global.DateFormatString) + " : " + retParams.Number;
                  AltDate = retParams.AltDate;
                  AltName = retParams.AltNumber;
                  Account = retParams.Account;
               }
            break;
            case EntitySelectionBoxType.Till:
               var tillSelection = new Miscellaneous.TillSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) tillSelection.Owner = ParentWindow;
               tillSelection.ShowDialog();
               if(!retParams.Cancelled) {
                  ID = retParams.ID; EntityName = retParams.Name; Location = retParams.Location; }
            break;
            // BOM sends the current Type and Goods to its picker. A pick can replace Goods and
            // sets Batch.
            case EntitySelectionBoxType.BOM:
               var prodBOMSelection = new Miscellaneous.ProdBOMSelection { RetParams = retParams };
               retParams.Type = Type;
               retParams.Goods = Goods;
               retParams.ID = ID;
               if(ParentWindow != null) prodBOMSelection.Owner = ParentWindow;
               prodBOMSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; Goods = retParams.Goods; Batch = retParams.Batch; }
            break;
            // SMSalesman and SMRegion return only ID and name, like the other simple kinds.
            case EntitySelectionBoxType.SMSalesman:
               var smSalesmanSelection = new SalesTeam.SMSalesmanSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) smSalesmanSelection.Owner = ParentWindow;
               smSalesmanSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            case EntitySelectionBoxType.SMRegion:
               var regionSelection = new SalesTeam.RegionSelection { RetParams = retParams };
               retParams.ID = ID;
               if(ParentWindow != null) regionSelection.Owner = ParentWindow;
               regionSelection.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
            // These four kinds differ only in the window class. The switch expression picks the
            // class, and its default arm is reached only for Location, because the case labels let
            // no other kind in.
            case EntitySelectionBoxType.SMCity:
            case EntitySelectionBoxType.SMRoute:
            case EntitySelectionBoxType.SMPartner:
            case EntitySelectionBoxType.Location:
               retParams.ID = ID;
               // Typed as Window so Owner and ShowDialog are written once for all four pickers.
               Window selectionWindow = EntityType switch {
                  EntitySelectionBoxType.SMCity => new SalesTeam.CitySelection { RetParams = retParams },
                  EntitySelectionBoxType.SMRoute => new SalesTeam.SMRouteSelection { RetParams = retParams },
                  EntitySelectionBoxType.SMPartner => new SalesTeam.PartnerSelection { RetParams = retParams },
                  _ => new Locations.LocationSelection { RetParams = retParams }
               };
               if(ParentWindow != null) selectionWindow.Owner = ParentWindow;
               selectionWindow.ShowDialog();
               if(!retParams.Cancelled) { ID = retParams.ID; EntityName = retParams.Name; }
            break;
         }
         // A kind with no case opens no window and returns whatever Cancelled holds in a new
         // ReturnValue.
         return retParams.Cancelled;
      } // ShowSelectionWindow

      #endregion ShowSelectionWindow

      #region Selection Handler

      /// <summary>
      /// Click handler for the select icon, routed to the same SelectEntity path as the menu.
      /// </summary>
      private void Select_Entity(object sender, RoutedEventArgs e) {
         SelectEntity();
      } // Select_Entity

      /// <summary>
      /// Highlights the icon while the control has focus, with colours chosen by Settings.IsDark.
      /// Control_LostFocus puts back the label brush and a transparent background.
      /// </summary>
      private void Control_GotFocus(object sender, RoutedEventArgs e) {
         SelectIcon.IconForeground = Settings.IsDark ? Brushes.White : Settings.Global.LabelBrush;
         SelectIcon.IconBackground = Settings.IsDark ? Brushes.DarkSlateGray : Brushes.LightGray;
      } // Control_GotFocus

      private void Control_LostFocus(object sender, RoutedEventArgs e) {
         // The foreground returns to the label brush in both themes, so only the focused state
         // depends on Settings.IsDark.
         SelectIcon.IconForeground = Settings.Global.LabelBrush;
         SelectIcon.IconBackground = Brushes.Transparent;
      } // Control_LostFocus

      /// <summary>
      /// Enter opens the picker; every other key passes through untouched.
      /// </summary>
      private void Selection_KeyDown(object sender, KeyEventArgs e) {
         if(e.Key == Key.Enter) { SelectEntity(); }
      } // Selection_KeyDown

      #endregion Selection Handler

      #region ReadData

      /// <summary>
      /// Loads the display name and companion values for the current ID directly from the database,
      /// with one query per kind. It returns false only when a query runs and fails; the control is
      /// then reset and the error is shown. An ID of 0 or less, or a kind with no query, resets the
      /// control and returns true. It never raises EntityChanged. ShipMethod, Transporter and
      /// PaymentTerm have no query here, while ShipMethod and Transporter are resolved by
      /// ReadMemoryData.
      /// </summary>
      public bool ReadData() {
         var ret = true;
         if(ID > 0) {
            var query = "";
            switch(EntityType) {
               case EntitySelectionBoxType.Account:
               case EntitySelectionBoxType.Charge:
                  // Account and Charge read the same table, so a Charge ID is looked up among
                  // accounts.
                  query = "SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.AccountGroup:
                  // A Settings.AccountGrouping of "B" selects ONEX.ACCOUNTGROUP; any other value
                  // selects ONEX.ACCOUNTSGROUP.
                  query = "SELECT NAME FROM " + (Settings.AccountGrouping == "B" ? "ONEX.ACCOUNTGROUP" : "ONEX.ACCOUNTSGROUP") + " WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.MainTax:
                  query = "SELECT NAME, RATE, ACCOUNTSET FROM ONEX.MAINTAX WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Country:
                  query = "SELECT NAME FROM ONEX.COUNTRY WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.State:
                  query = "SELECT NAME, CODE FROM ONEX.STATE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.HSN:
                  // For HSN the displayed name is the HSN column itself, read together with its
                  // MAINTAX key.
                  query = "SELECT HSN, MAINTAX FROM ONEX.HSN WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.GoodsGroup:
                  query = "SELECT NAME, HSN FROM ONEX.GOODSGROUP WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Manufacturer:
                  query = "SELECT NAME FROM ONEX.GOODSCOMPANY WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.UQC:
                  // UQC and Unit display their UNIT column rather than a NAME column.
                  query = "SELECT UNIT FROM ONEX.UQC WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Unit:
                  query = "SELECT UNIT FROM ONEX.UNIT WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.PCT:
                  query = "SELECT NAME FROM ONEX.PRICETABLE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.AccountSet:
                  query = "SELECT NAME FROM ONEX.ACCOUNTSET WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Property:
                  query = "SELECT NAME FROM ONEX.PROPERTY WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Item:
                  query = "SELECT NAME FROM ONEX.ITEM WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Relation:
                  query = "SELECT NAME FROM ONEX.RELATION WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.CountryType:
                  query = "SELECT NAME FROM ONEX.COUNTRYTYPE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.StateType:
                  query = "SELECT NAME FROM ONEX.STATETYPE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Narration:
                  query = "SELECT NAME FROM ONEX.NARRATION WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Series:
                  // Series displays its LEGALNAME column.
                  query = "SELECT LEGALNAME FROM ONEX.SERIES WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.People:
                  query = "SELECT NAME, ADDRESS, POSADDRESS, ACCOUNT FROM ONEX.PEOPLE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.NameTable:
                  // The table name comes from NameTableProperties.GetTableName for the current
                  // NameTable, so one case serves every name table.
                  query = "SELECT NAME FROM ONEX." + NameTableProperties.GetTableName(NameTable) + " WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Role:
                  query = "SELECT NAME FROM ONEX.ROLE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.PrintForm:
                  query = "SELECT NAME FROM ONEX.PRINTFORM WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.SupplyType:
                  query = "SELECT NAME FROM ONEX.SUPPLYTYPE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.PriceCategory:
                  query = "SELECT NAME FROM ONEX.PRICECATEGORY WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Consultant:
                  query = "SELECT NAME FROM ONEX.CONSULTANT WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Movement:
                  query = "SELECT NAME FROM ONEX.MOVEMENTTYPE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Rule:
                  // Rule displays its RULENUMBER column as the name.
                  query = "SELECT RULENUMBER FROM ONEX.TAXRULE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.TaxAdjustment:
                  query = "SELECT NAME FROM ONEX.TAXADJUSTMENT WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.PointsCard:
                  query = "SELECT NAME, CODE, SHORTADDRESS, PEOPLE, CHFACTOR, POINTS FROM ONEX.CARDHOLDER WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.DocumentName:
                  query = "SELECT NAME FROM ONEX.DOCNAME WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.JWPBNList:
                  // The table name comes from Utility.GetJWPBNTable for the current JWPBNType.
                  query = "SELECT NAME FROM ONEX." + Utility.GetJWPBNTable(JWPBNType) + " WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.WorkOrder:
                  query = "SELECT NAME, PEOPLE FROM ONEX.WORKORDER WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.EWAYIOVCList:
                  // The table name comes from Utility.GetEWAYIOVCTable for the current
                  // EWAYIOVCType.
                  query = "SELECT NAME FROM ONEX." + Utility.GetEWAYIOVCTable(EWAYIOVCType) + " WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Route:
                  query = "SELECT NAME, DISTANCE FROM ONEX.ROUTE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Salesman:
                  query = "SELECT NAME, COMMISSION FROM ONEX.SALESMAN WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.InvoiceType:
                  query = "SELECT NAME FROM ONEX.INVOICETYPE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Operator:
                  query = "SELECT NAME FROM ONEX.OPERATOR WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Goods:
                  query = "SELECT NAME, TYPE, PRICETABLE, BATCH, UNIT FROM ONEX.GOODS WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Production:
                  query = "SELECT NAME, GOODS, BATCH, STARTED, ENDED, APPROVED, LOCATION FROM ONEX.PRODUCTION WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Machine:
                  query = "SELECT NAME, LOCATION FROM ONEX.MACHINE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Foreman:
                  query = "SELECT NAME, LOCATION FROM ONEX.FOREMAN WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.PricingPolicy:
                  query = "SELECT NAME FROM ONEX.PRICINGPOLICY WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Budgets:
                  query = "SELECT NAME FROM ONEX.BUDGETS WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Brand:
                  query = "SELECT NAME FROM ONEX.BRAND WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.SaleType:
                  query = "SELECT NAME FROM ONEX.SALETYPE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Transaction:
                  // The shape of the query depends on Document. For Document 5, it selects
                  // DOCUMENT, DATE, NUMBER, ACCOUNT, 0 AS WID and '' AS WNAME from ONEX.TRANS. For
                  // Document 150, it selects DOCUMENT, DATE, NUMBER, 0 AS ACCOUNT, WAREHOUSE AS
                  // WID and ONEX.WAREHOUSENAME(WAREHOUSE) AS WNAME from ONEX.WHTRANS. The aliases
                  // keep the column names the same, so a single reading block handles both.
                  query = "SELECT DOCUMENT, DATE, NUMBER, " +
                     (Document < 100 ? "ACCOUNT" : "0") + " AS ACCOUNT, " +
                     (Document < 100 ? "0" : "WAREHOUSE") + " AS WID, " +
                     (Document < 100 ? "''" : "ONEX.WAREHOUSENAME(WAREHOUSE)") + " AS WNAME FROM " + (Document < 100 ? "ONEX.TRANS" : "ONEX.WHTRANS") +
                  " WHERE TYPE = 'R' AND ID = @ID;";
               break;
               case EntitySelectionBoxType.Till:
                  query = "SELECT NAME, LOCATION FROM ONEX.TILL WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.BOM:
                  // BOM, SMSalesman and SMRegion select every column; the code below reads NAME,
                  // plus GOODS and BATCH for BOM.
                  query = "SELECT * FROM ONEX.PRODBOM WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.SMSalesman:
                  query = "SELECT * FROM ONEX.S_SALESMAN WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.SMRegion:
                  query = "SELECT * FROM ONEX.S_REGION WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.SMCity:
                  query = "SELECT NAME FROM ONEX.S_CITY WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.SMRoute:
                  query = "SELECT NAME FROM ONEX.S_ROUTE WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.SMPartner:
                  query = "SELECT NAME FROM ONEX.S_PARTNER WHERE ID = @ID;";
               break;
               case EntitySelectionBoxType.Location:
                  query = "SELECT NAME FROM ONEX.LOCATION WHERE ID = @ID;";
               break;
            }
            // An empty query means the kind has no database lookup here; the control is reset
            // without touching the connection.
            if(string.IsNullOrEmpty(query) == false) {
               SqlConnection cnn = null;
               try {
                  cnn = ConnectionString.GetConnection();
                  var cmd = new SqlCommand(query, cnn);
                  // ID is sent as the @ID parameter rather than joined into the text; only table
                  // names are concatenated into the query.
                  cmd.Parameters.AddWithValue("@ID", ID);
                  var ds = new DataSet();
                  var da = new SqlDataAdapter(cmd);
                  // The adapter opens and uses the connection to fill a table named "T", which is
                  // then read back by that name.
                  da.Fill(ds, "T");
                  var table = ds.Tables["T"];
                  // Exactly one row is required. Zero rows, for a missing ID, or more than one row
                  // both lead to the throw below, which the catch handles like any other failure.
                  if(table.Rows.Count == 1) {
                     switch(EntityType) {
                        case EntitySelectionBoxType.Account:
                        case EntitySelectionBoxType.Charge:
                           // Each column is cast directly to its expected type, so a NULL in any
                           // of these columns throws InvalidCastException and ends in the catch.
                           // STARTED and ENDED are the only columns checked for DBNull first.
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.AccountGroup:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.MainTax:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Rate = (decimal)table.Rows[0]["RATE"];
                           AccountSet = (int)table.Rows[0]["ACCOUNTSET"];
                        break;
                        case EntitySelectionBoxType.Country:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.State:
                           EntityName = (string)table.Rows[0]["NAME"];
                           EntityCode = (string)table.Rows[0]["CODE"];
                        break;
                        case EntitySelectionBoxType.HSN:
                           // The HSN code is shown as the name, and MainTax receives the linked
                           // tax key.
                           EntityName = (string)table.Rows[0]["HSN"];
                           MainTax = (int)table.Rows[0]["MAINTAX"];
                        break;
                        case EntitySelectionBoxType.GoodsGroup:
                           EntityName = (string)table.Rows[0]["NAME"];
                           HSN = (int)table.Rows[0]["HSN"];
                        break;
                        case EntitySelectionBoxType.Manufacturer:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.UQC:
                           EntityName = (string)table.Rows[0]["UNIT"];
                        break;
                        case EntitySelectionBoxType.Unit:
                           EntityName = (string)table.Rows[0]["UNIT"];
                        break;
                        case EntitySelectionBoxType.PCT:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.AccountSet:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Property:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Item:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Relation:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.CountryType:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.StateType:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Narration:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Series:
                           EntityName = (string)table.Rows[0]["LEGALNAME"];
                        break;
                        case EntitySelectionBoxType.People:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Address = (int)table.Rows[0]["ADDRESS"];
                           POSAddress = (int)table.Rows[0]["POSADDRESS"];
                           ControlAccount = (int)table.Rows[0]["ACCOUNT"];
                        break;
                        case EntitySelectionBoxType.NameTable:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Role:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.PrintForm:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.SupplyType:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.PriceCategory:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Consultant:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Movement:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Rule:
                           EntityName = (string)table.Rows[0]["RULENUMBER"];
                        break;
                        case EntitySelectionBoxType.TaxAdjustment:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.PointsCard:
                           EntityName = (string)table.Rows[0]["NAME"];
                           EntityCode = (string)table.Rows[0]["CODE"];
                           ShortAddress = (int)table.Rows[0]["SHORTADDRESS"];
                           People = (int)table.Rows[0]["PEOPLE"];
                           CHFactor = (decimal)table.Rows[0]["CHFACTOR"];
                           Points = (decimal)table.Rows[0]["POINTS"];
                        break;
                        case EntitySelectionBoxType.DocumentName:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.JWPBNList:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.WorkOrder:
                           EntityName = (string)table.Rows[0]["NAME"];
                           People = (int)table.Rows[0]["PEOPLE"];
                        break;
                        case EntitySelectionBoxType.EWAYIOVCList:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Route:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Distance = (decimal)table.Rows[0]["DISTANCE"];
                        break;
                        case EntitySelectionBoxType.Salesman:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Commission = (decimal)table.Rows[0]["COMMISSION"];
                        break;
                        case EntitySelectionBoxType.InvoiceType:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Operator:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Goods:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Type = (string)table.Rows[0]["TYPE"];
                           PriceTable = (int)table.Rows[0]["PRICETABLE"];
                           // BATCH is a one-letter flag: "Y" gives true and any other string gives
                           // false.
                           IsBatch = (string)table.Rows[0]["BATCH"] == "Y" ? true : false;
                           Unit = (int)table.Rows[0]["UNIT"];
                        break;
                        case EntitySelectionBoxType.Production:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Goods = (int)table.Rows[0]["GOODS"];
                           Batch = (int)table.Rows[0]["BATCH"];
                           // A NULL date becomes null instead of failing the cast, so an
                           // unfinished production still loads.
                           Started = table.Rows[0]["STARTED"] != DBNull.Value ? (DateTime)table.Rows[0]["STARTED"] : null;
                           Ended = table.Rows[0]["ENDED"] != DBNull.Value ? (DateTime)table.Rows[0]["ENDED"] : null;
                           IsApproved = (string)table.Rows[0]["APPROVED"] == "Y" ? true : false;
                           Location = (int)table.Rows[0]["LOCATION"];
                           break;
                        case EntitySelectionBoxType.Machine:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Location = (int)table.Rows[0]["LOCATION"];
                        break;
                        case EntitySelectionBoxType.Foreman:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Location = (int)table.Rows[0]["LOCATION"];
                        break;
                        case EntitySelectionBoxType.PricingPolicy:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Budgets:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Brand:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.SaleType:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.Transaction:
                           Document = (int)table.Rows[0]["DOCUMENT"];
                           // Document is overwritten from the row before Date and EntityName are
                           // set; the name has the same date " : " number shape that
                           // ShowSelectionWindow builds after a pick.
                           Date = (DateTime)table.Rows[0]["DATE"]; EntityName = Date.Value.ToString(Settings.Global.DateFormatString) + " : " + (string)table.Rows[0]["NUMBER"];
                           Account = (int)table.Rows[0]["ACCOUNT"];
                           // WID and WNAME are aliases produced by the query, holding 0 and an
                           // empty string for documents below 100.
                           Warehouse = (int)table.Rows[0]["WID"];
                           WarehouseName = (string)table.Rows[0]["WNAME"];
                        break;
                        case EntitySelectionBoxType.Till:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Location = (int)table.Rows[0]["LOCATION"];
                        break;
                        case EntitySelectionBoxType.BOM:
                           EntityName = (string)table.Rows[0]["NAME"];
                           Goods = (int)table.Rows[0]["GOODS"];
                           Batch = (int)table.Rows[0]["BATCH"];
                        break;
                        case EntitySelectionBoxType.SMSalesman:
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                        case EntitySelectionBoxType.SMRegion:
                        case EntitySelectionBoxType.SMCity:
                        case EntitySelectionBoxType.SMRoute:
                        case EntitySelectionBoxType.SMPartner:
                        case EntitySelectionBoxType.Location:
                           // These five kinds read only NAME, even where the query selected every
                           // column.
                           EntityName = (string)table.Rows[0]["NAME"];
                        break;
                     }
                  } else {
                     // The message includes Description, so the user can tell which box failed to
                     // read.
                     throw new DorlenoException("Could not read " + Description + " !");
                  }
               } catch(Exception e) {
                  // Any failure, from opening the connection to a single cast, sets the result to
                  // false, clears the control with ResetData, which also sets ID to 0, and passes
                  // the exception and Description to ExceptionMessage.ShowError. Values assigned
                  // before the failing column are wiped along with the rest.
                  ret = false;
                  ResetData();
                  ExceptionMessage.ShowError(e, Description);
               } finally {
                  // Runs after a success and after a failure alike. If GetConnection itself threw,
                  // cnn is still null when it reaches CloseConnection.
                  ConnectionString.CloseConnection(cnn);
               }
               // ResetData in the catch sets ID to 0, so this test lets only a successful read
               // continue to the memory lookup, which runs without raising EntityChanged.
               if(ID > 0) {
                  if(ReadFromMemory == true) ReadMemoryData(false);
               }
            } else {
               // A kind with no query is cleared even though its ID was positive, and the method
               // still returns true.
               ResetData();
            }
         } else {
            ResetData();
         }
         return ret;
      } // ReadData

      #endregion ReadData

      #region ReadMemoryData
      /// <summary>
      /// Resolves EntityName from in-memory helper classes without touching the database. Eight
      /// kinds are looked up by ID alone, and nine pass the whole control to their helper; these
      /// nine are the kinds OnTypeChanged marks with ReadFromMemory. Success means EntityName is
      /// non-empty after the lookup. Otherwise, or when ID is not positive, the control is reset
      /// and false is returned. When the flag is true, EntityChanged is raised whether or not the
      /// lookup succeeded.
      /// </summary>
      public bool ReadMemoryData(bool RaiseEvent = true) {
         var ret = true;
         if(ID > 0) {
            switch(EntityType) {
               case EntitySelectionBoxType.InvoiceType:
                  EntityName = InvoiceType.GetInvoiceName(ID);
               break;
               case EntitySelectionBoxType.PriceCategory:
                  EntityName = SaleRates.GetSaleRate(ID);
               break;
               case EntitySelectionBoxType.Relation:
                  EntityName = Relation.GetRelation(ID);
               break;
               case EntitySelectionBoxType.DocumentName:
                  EntityName = DocName.GetDocName(ID);
               break;
               case EntitySelectionBoxType.PrintForm:
                  EntityName = PrintForm.GetPrintForm(ID);
               break;
               case EntitySelectionBoxType.CountryType:
                  EntityName = CountryType.GetCountryType(ID);
               break;
               case EntitySelectionBoxType.StateType:
                  EntityName = StateType.GetStateType(ID);
               break;
               case EntitySelectionBoxType.SupplyType:
                  EntityName = SupplyType.GetSupplyType(ID);
               break;
               case EntitySelectionBoxType.MainTax:
                  // Dorleno.MainTax is written out in full because the control's own MainTax
                  // property has the same name.
                  EntityName = Dorleno.MainTax.GetMainTax(this);
               break;
               case EntitySelectionBoxType.State:
                  EntityName = StateList.GetState(this);
               break;
               case EntitySelectionBoxType.Transporter:
                  EntityName = Transport.GetTransporter(this);
               break;
               case EntitySelectionBoxType.ShipMethod:
                  EntityName = ShipMethod.GetShipMethod(this);
               break;
               case EntitySelectionBoxType.Salesman:
                  EntityName = SalesMan.GetSalesMan(this);
               break;
               case EntitySelectionBoxType.Route:
                  EntityName = Area.GetRoute(this);
               break;
               case EntitySelectionBoxType.Unit:
                  EntityName = MeasurementUnit.GetUnit(this);
               break;
               case EntitySelectionBoxType.AccountSet:
                  EntityName = AccountsSet.GetAccountSet(this);
               break;
               case EntitySelectionBoxType.Movement:
                  EntityName = MovementType.GetMovementType(this);
                  break;
            }
            // A kind outside the switch leaves EntityName unchanged, so the result then depends on
            // the text the box already held.
            if(string.IsNullOrEmpty(EntityName)) { ret = false; ResetData(); }
         } else {
            // A non-positive ID is a failure here, unlike in ReadData, which returns true in the
            // same case.
            ret = false;
            ResetData();
         }
         if(RaiseEvent) {
            var routedEventArgs = new RoutedEventArgs(EntityChangedEvent, this);
            // The parameter named RaiseEvent hides the inherited method inside this body, so
            // base.RaiseEvent is needed to call the UIElement method.
            base.RaiseEvent(routedEventArgs);
         }
         return ret;
      } // ReadMemoryData

      #endregion ReadMemoryData

      /// <summary>
      /// A mouse press on the text area opens the picker, in the same way as the icon and the Enter
      /// key.
      /// </summary>
      private void FormTextBox_MouseDown(object sender, MouseButtonEventArgs e) {
         SelectEntity();
      }

      /// <summary>
      /// Decimal places for the selected unit. The default is 3, kept when Unit is 0 or less, when
      /// MeasurementUnit.GetOne returns null, or when Utility.IsDual reports true for the unit's
      /// Conversion. Otherwise the count is whatever Utility.GetDecimals derives from that
      /// Conversion. For example, with Unit 0 the method returns 3 without any lookup.
      /// </summary>
      public int GetDecimals() {
         var decimals = 3;
         if(Unit > 0) {
            var unit = MeasurementUnit.GetOne(Unit);
            if(unit != null && Utility.IsDual(unit.Conversion) == false)
               decimals = Utility.GetDecimals(unit.Conversion);
         } // if
         return decimals;
      } // GetDecimals

      /// <summary>
      /// Returns a new, empty MeasurementUnit when Unit is 0 or less, and otherwise whatever
      /// MeasurementUnit.GetOne returns for that key, which replaces the empty instance.
      /// </summary>
      public MeasurementUnit GetUnit() {
         var unit = new MeasurementUnit();
         if(Unit > 0) unit = MeasurementUnit.GetOne(Unit);
         return unit;
      } // GetUnit
   } // EntitySelectionBox class
} // Dorleno namespace
