/*
 * Edits one subdocument row that belongs to the parent document in Params.CurrentDocument, or
 * creates a new one. On load the window fills its lists and defaults. When Params.ID is positive
 * it also loads the stored row through GetData and then asks each lookup control to ReadData, so
 * IDs set from the row get resolved. The Started flag stays false until loading ends, so the
 * checkbox handlers skip the changes that GetData makes; SetControls and RepeatChecked keep
 * dependent controls consistent. Save_Click sends every field to one stored procedure, writes the
 * result back into Params and closes only on success.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class NewEditSubdocument : Window
    {
        /// <summary>
        /// Shared with the caller and read in Window_Loaded, so it must be set before the window is
        /// shown. An ID of 0 means a new record and a positive ID means an edit. After the window
        /// closes, the caller can read Done and, for a new record, the generated ID.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Mutex stops ERNIExclusive from running again while its own IsChecked changes raise more
        /// Checked events. Started stays false until Window_Loaded finishes, so changes made while
        /// loading don't fire the dependent-control logic.
        /// </summary>
        public bool Mutex, Started;
        public NewEditSubdocument()
        {
            InitializeComponent();
            // Applies the shared window settings right after the XAML is built.
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults are set first; for an edit, GetData then overwrites most of them with the
            // stored values.
            Document.Text = Params.CurrentDocument.Name;
            GoodsType.ItemsSource = ListType.GetTypeList(ListTypes.AllGoodsTypes);
            GoodsType.SelectedIndex = 0;
            // PrintForm gets the parent document ID before its ReadData call, so the form choices
            // can depend on it.
            PrintForm.Document = Params.CurrentDocument.ID;
            // The direction starts from the parent document; an edit replaces it with the row's
            // INOUT value.
            Outwards.IsChecked = Params.CurrentDocument.InOut == "O" ? true : false;
            // A parent document with Taxed "N" hides the tax, filter and miscellaneous sections
            // and relabels the main account caption.
            if (Params.CurrentDocument.Taxed == "N")
            {
                Filters.Visibility = Visibility.Collapsed;
                Tax.Visibility = Visibility.Collapsed;
                Miscellaneous.Visibility = Visibility.Collapsed;
                MainCaption.Text = "Cash or Bank Account";
            }
            CessCaption.Text = "Enable " + Settings.Global.TaxSystem + " Cess";
            try
            {
                // All four combos share the MoveToTypes list and store their plain SelectedIndex
                // in the database, so the order of that list decides what each saved number means.
                // The defaults here are indexes 1, 2, 0 and 0.
                MoveToNew.ItemsSource = ListType.GetTypeList(ListTypes.MoveToTypes);
                MoveToNew.SelectedIndex = 1;
                MoveToName.ItemsSource = ListType.GetTypeList(ListTypes.MoveToTypes);
                MoveToName.SelectedIndex = 2;
                MoveToQuantity.ItemsSource = ListType.GetTypeList(ListTypes.MoveToTypes);
                MoveToQuantity.SelectedIndex = 0;
                MoveToRate.ItemsSource = ListType.GetTypeList(ListTypes.MoveToTypes);
                MoveToRate.SelectedIndex = 0;
                // GetData must run before the ReadData calls, because it sets the IDs those
                // controls resolve. Every lookup is still read when an earlier one fails; each
                // failure only calls Invalidate.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                    // A false result from ReadData marks the window through Invalidate and doesn't
                    // stop the rest of the loading.
                    if (!Series.ReadData()) this.Invalidate();
                    if (!Role.ReadData()) this.Invalidate();
                    if (!MainAccount.ReadData()) this.Invalidate();
                    if (!PrintForm.ReadData()) this.Invalidate();
                    if (!DocName.ReadData()) this.Invalidate();
                    if (!SupplyType.ReadData()) this.Invalidate();
                    if (!Relation.ReadData()) this.Invalidate();
                    if (!CountryType.ReadData()) this.Invalidate();
                    if (!MainTax.ReadData()) this.Invalidate();
                    if (!LinkAccount.ReadData()) this.Invalidate();
                    if (!Narration.ReadData()) this.Invalidate();
                    if (!PriceCategory.ReadData()) this.Invalidate();
                    if (!AccountGroup.ReadData()) this.Invalidate();
                }
                else
                {
                    Title = "New " + Title;
                }
            }
            catch (Exception ex)
            {
                // Any exception while loading marks the window and shows the error under the
                // window title; SetControls and Started still run after it.
                this.Invalidate();
                ex.ShowError(Title);
            }
            // SetControls runs after the data is loaded so that a stored Service type locks the
            // goods controls. Started is set only afterwards, so no handler reacts to the loading
            // itself.
            SetControls();
            Started = true;
            DocumentName.Focus();
        }
        private void ERNI_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored during loading so that values from the stored row stay as they are.
            if (Started)
            {
                ERNIExclusive(sender as CheckBox);
            }
        }
        /// <summary>
        /// Clears Exempted and RCM, then restores C to the value it had on entry when C isn't
        /// Taxable and Taxable is checked. For example, Exempted checked while Taxable is on: Old
        /// is true, Exempted is cleared and then set back to true, so only RCM ends up cleared.
        /// With Taxable off, Exempted ends cleared. Returns false, doing nothing, when a change it
        /// made has called it again while Mutex is set.
        /// </summary>
        public bool ERNIExclusive(CheckBox C)
        {
            bool BC = false;
            bool Old = C.IsChecked.Value;
            if (!Mutex)
            {
                Mutex = true;
                Exempted.IsChecked = false;
                RCM.IsChecked = false;
                if (C != Taxable)
                {
                    if (Taxable.IsChecked == true)
                    {
                        C.IsChecked = Old;
                    }
                }
                Mutex = false;
                BC = true;
            }
            return BC;
        }
        private void SetControls()
        {
            // An outward parent document clears ITC and disables it.
            if (Params.CurrentDocument.InOut == "O")
            {
                ITC.IsChecked = false;
                ITC.IsEnabled = false;
            }
            // Choosing Service resets the goods type to index 0 and sets Inventory to
            // indeterminate (null), which Save_Click stores as an empty INVENTORY code. It also
            // forces Negative on and locks these controls; otherwise they are editable again.
            if (Service.IsChecked == true)
            {
                GoodsType.SelectedIndex = 0;
                Inventory.IsChecked = null;
                Negative.IsChecked = true;
                GoodsType.IsEnabled = false;
                Inventory.IsEnabled = false;
                NegPanel.IsEnabled = false;
            }
            else
            {
                GoodsType.IsEnabled = true;
                Inventory.IsEnabled = true;
                NegPanel.IsEnabled = true;
            }
        }
        /// <summary>
        /// Both Service handlers and both BarCode handlers only refresh SetControls, and only after
        /// loading has finished.
        /// </summary>
        private void Service_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetControls();
            }
        }
        private void Service_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetControls();
            }
        }
        private void BarCode_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetControls();
            }
        }
        private void BarCode_UnChecked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetControls();
            }
        }
        /// <summary>
        /// Loads the row for Params.ID into the controls. Exactly one row is expected; zero or
        /// several rows throw DorlenoException. That exception is caught here like any other error:
        /// the window is invalidated and the message is shown. The connection is handed to
        /// CloseConnection in every case.
        /// </summary>
        private void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.SUBDOCUMENT WHERE ID = " + Params.ID.ToString() + ";", Connection);
                DataSet DS = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");
                DataTable DT = DS.Tables["T"];
                if (DT.Rows.Count == 1)
                {
                    DataRow Row = DT.Rows[0];
                    // Casts such as (string) and (int) assume the columns are non-null; a DBNull
                    // value throws and ends up in the catch below.
                    DocumentName.Text = (string)Row["NAME"];
                    ShortName.Text = (string)Row["SHORTNAME"];
                    Active.IsChecked = ((string)Row["ACTIVE"] == "Y" ? true : false);
                    Series.ID = (int)Row["SERIES"];
                    AutoNew.IsChecked = ((string)Row["AUTONEW"] == "Y" ? true : false);
                    Role.ID = (int)Row["ROLE"];
                    Locked.IsChecked = ((string)Row["LOCKED"] == "Y" ? true : false);
                    MainAccount.ID = (int)Row["MAINACCOUNT"];
                    // A blank TYPE leaves both Goods and Service unchanged. This matches
                    // Save_Click, which writes an empty TYPE when All is checked.
                    if (!string.IsNullOrEmpty(((string)Row["TYPE"]).Trim()))
                    {
                        if ((string)Row["TYPE"] == "G")
                        {
                            Goods.IsChecked = true;
                        }
                        else
                        {
                            Service.IsChecked = true;
                        }
                    }
                    // Blank codes in GOODSTYPE, CAPITAL, TRADING and INVENTORY leave the control
                    // at its current state. Save_Click writes an empty code back for an
                    // indeterminate checkbox.
                    if (!string.IsNullOrEmpty(((string)Row["GOODSTYPE"]).Trim()))
                    {
                        GoodsType.SetIndex((string)Row["GOODSTYPE"]);
                    }
                    if (!string.IsNullOrEmpty(((string)Row["CAPITAL"]).Trim()))
                    {
                        Capital.IsChecked = ((string)Row["CAPITAL"] == "Y" ? true : false);
                    }
                    if (!string.IsNullOrEmpty(((string)Row["TRADING"]).Trim()))
                    {
                        Trading.IsChecked = ((string)Row["TRADING"] == "Y" ? true : false);
                    }
                    if (!string.IsNullOrEmpty(((string)Row["INVENTORY"]).Trim()))
                    {
                        Inventory.IsChecked = ((string)Row["INVENTORY"] == "Y" ? true : false);
                    }
                    NewDoc.IsChecked = ((string)Row["NEGATIVE"] == "N" ? true : false);
                    Expired.IsChecked = ((string)Row["EXPIREDBATCH"] == "Y" ? true : false);
                    NoStock.IsChecked = ((string)Row["NOSTOCKBATCH"] == "Y" ? true : false);
                    // Numeric boxes are filled through OriginalAmount here and read back through
                    // Amount in Save_Click.
                    ExpiryWarn.OriginalAmount = (int)Row["EXPIRYWARN"];
                    ExpiryStop.OriginalAmount = (int)Row["EXPIRYSTOP"];
                    Limit.OriginalAmount = (decimal)Row["LIMIT"];
                    InStock.IsChecked = ((string)Row["STOCK"] == "Y" ? true : false);
                    PrintOnSave.IsChecked = ((string)Row["PRINTONSAVE"] == "Y" ? true : false);
                    PrintForm.ID = (int)Row["PRINTFORM"];
                    ChooseForm.IsChecked = ((string)Row["CHOOSEFORM"] == "Y" ? true : false);
                    DocName.ID = (int)Row["INVOICETYPE"];
                    SupplyType.ID = (int)Row["SUPPLYTYPE"];
                    // Any code other than U, R or C leaves all three options as they are.
                    // Save_Click sends an empty code when none of them is checked.
                    switch ((string)Row["REGISTERED"])
                    {
                        case "U":
                            Unregistered.IsChecked = true;
                            break;
                        case "R":
                            Registered.IsChecked = true;
                            break;
                        case "C":
                            Composit.IsChecked = true;
                            break;
                    }
                    Relation.ID = (int)Row["RELATION"];
                    CountryType.ID = (int)Row["COUNTRYTYPE"];
                    Taxable.IsChecked = ((string)Row["TAXABLE"] == "Y" ? true : false);
                    Exempted.IsChecked = ((string)Row["EXEMPTED"] == "Y" ? true : false);
                    ZeroRated.IsChecked = ((string)Row["ZERORATED"] == "Y" ? true : false);
                    RCM.IsChecked = ((string)Row["RCM"] == "Y" ? true : false);
                    ITC.IsChecked = ((string)Row["ITC"] == "Y" ? true : false);
                    Cess.IsChecked = ((string)Row["CESS"] == "Y" ? true : false);
                    SplCess.IsChecked = ((string)Row["SPLCESS"] == "Y" ? true : false);
                    NAVCess.IsChecked = ((string)Row["NAVCESS"] == "Y" ? true : false);
                    AmountPost.IsChecked = ((string)Row["AMOUNTPOST"] == "Y" ? true : false);
                    TaxPost.IsChecked = ((string)Row["TAXPOST"] == "Y" ? true : false);
                    DailyLimit.IsChecked = ((string)Row["DAILYLIMIT"] == "Y" ? true : false);
                    TaxFree.IsChecked = ((string)Row["TAXFREE"] == "Y" ? true : false);
                    // Every INOUT value other than "I" selects Outwards, matching the I/O pair
                    // that Save_Click writes.
                    if ((string)Row["INOUT"] == "I")
                    {
                        Inwards.IsChecked = true;
                    }
                    else
                    {
                        Outwards.IsChecked = true;
                    }
                    Tourist.IsChecked = ((string)Row["TOURIST"] == "Y" ? true : false);
                    MainTax.ID = (int)Row["MAINTAX"];
                    AltTax.IsChecked = ((string)Row["ALTTAX"] == "Y" ? true : false);
                    AutoTax.IsChecked = ((string)Row["AUTOTAX"] == "Y" ? true : false);
                    LinkAccount.ID = (int)Row["LINKACCOUNT"];
                    // UNIT "U" selects Unit and any other value selects Division, the reverse of
                    // the U/D mapping in Save_Click.
                    if ((string)Row["UNIT"] == "U")
                    {
                        Unit.IsChecked = true;
                    }
                    else
                    {
                        Division.IsChecked = true;
                    }
                    Quantity.OriginalAmount = (decimal)Row["QUANTITY"];
                    BarCode.IsChecked = ((string)Row["BARCODE"] == "Y" ? true : false);
                    // REPEAT packs two checkboxes into one code: "N" turns both off, "Y" turns on
                    // Repeat only, and "B" turns on both Repeat and BatchRepeat.
                    Repeat.IsChecked = ((string)Row["REPEAT"] != "N" ? true : false);
                    BatchRepeat.IsChecked = ((string)Row["REPEAT"] == "B" ? true : false);
                    Discount.OriginalAmount = (decimal)Row["DISCOUNT"];
                    RoundOff.IsChecked = ((string)Row["ROUNDOFF"] == "Y" ? true : false);
                    // Stored values are used directly as indexes into the MoveToTypes list.
                    MoveToNew.SelectedIndex = (int)Row["MOVETONEW"];
                    MoveToName.SelectedIndex = (int)Row["MOVETONAME"];
                    MoveToQuantity.SelectedIndex = (int)Row["MOVETOQUANTITY"];
                    MoveToRate.SelectedIndex = (int)Row["MOVETORATE"];
                    NoStockUpdate.IsChecked = ((string)Row["NOSTOCK"] == "Y" ? true : false);
                    Narration.ID = (int)Row["NARRATION"];
                    PriceCategory.ID = (int)Row["PRICECATEGORY"];
                    Message.Text = (string)Row["MESSAGE"];
                    AccountGroup.ID = (int)Row["ACCOUNTGROUP"];
                    // Needed here because Repeat_Checked ignores changes made while Started is
                    // false, so BatchRepeat's visibility would otherwise not follow the loaded
                    // value.
                    RepeatChecked();
                }
                else
                {
                    throw (new DorlenoException("Selected Subdocument is not available now !"));
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }
        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent while IsValid reports false; for example, after a lookup failed to
            // read during loading.
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    // The name is cleaned and trimmed before the empty check. An empty name throws
                    // before any connection opens; Done stays false, so focus returns to the name
                    // box.
                    string Name = Utility.GetValidatedSQLText(DocumentName.Text).Trim();
                    if (string.IsNullOrEmpty(Name))
                    {
                        throw (new DorlenoException("Name is empty !"));
                    }
                    Connection = ConnectionString.GetConnection();
                    // A single stored procedure handles both cases, using @ID: 0 for a new record
                    // or the existing ID for an edit. @NID returns the ID it produced.
                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITSUBDOCUMENT @OPERATOR, @SESSION, @ID, @DOCUMENT, @NAME, @SHORTNAME, @ACTIVE, @SERIES, @AUTONEW, @ROLE, @LOCKED, @MAINACCOUNT, @TYPE, @GOODSTYPE, @CAPITAL, @TRADING, @INVENTORY, @NEGATIVE, @EXPIRED, @NOSTOCK, @EXPIRYWARN, @EXPIRYSTOP, @LIMIT, @STOCK, @PRINTONSAVE, @PRINTFORM, @CHOOSEFORM, @INVOICETYPE, @SUPPLYTYPE, @REGISTERED, @RELATION, @COUNTRYTYPE, @TAXABLE, @EXEMPTED, @ZERORATED, @RCM, @ITC, @CESS, @SPLCESS, @NAVCESS, @AMOUNTPOST, @TAXPOST, @DAILYLIMIT, @TAXFREE, @INOUT, @TOURIST, @MAINTAX, @ALTTAX, @AUTOTAX, @LINKACCOUNT, @UNIT, @QUANTITY, @BARCODE, @REPEAT, @DISCOUNT, @ROUNDOFF, @MOVETONEW, @MOVETONAME, @MOVETOQUANTITY, @MOVETORATE, @NOSTOCKUPDATE, @NARRATION, @PRICECATEGORY, @MESSAGE, @ACCOUNTGROUP, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@DOCUMENT", Params.CurrentDocument.ID);
                    Command.Parameters.AddWithValue("@NAME", Name);
                    Command.Parameters.AddWithValue("@SHORTNAME", Utility.GetValidatedSQLText(ShortName.Text).Trim());
                    Command.Parameters.AddWithValue("@ACTIVE", (Active.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@SERIES", Series.ID);
                    Command.Parameters.AddWithValue("@AUTONEW", (AutoNew.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@ROLE", Role.ID);
                    Command.Parameters.AddWithValue("@LOCKED", (Locked.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@MAINACCOUNT", MainAccount.ID);
                    // An indeterminate All (null) also sends an empty TYPE, because only an
                    // explicit false selects between G and S.
                    if (All.IsChecked == false)
                    {
                        Command.Parameters.AddWithValue("@TYPE", (Goods.IsChecked == true ? "G" : "S"));
                    }
                    else
                    {
                        Command.Parameters.AddWithValue("@TYPE", "");
                    }
                    // GoodsForm is reused as a scratch value for several codes below and is reset
                    // before each one. The goods type is sent only for Goods, and the list code
                    // "X" is sent as an empty string.
                    string GoodsForm = "";
                    if (Goods.IsChecked == true)
                    {
                        GoodsForm = ((GoodsType.ItemsSource as ObservableCollection<ListType>)[GoodsType.SelectedIndex].Type);
                        if (GoodsForm == "X")
                        {
                            GoodsForm = "";
                        }
                    }
                    Command.Parameters.AddWithValue("@GOODSTYPE", GoodsForm);
                    GoodsForm = "";
                    // Three-state boxes map to three codes: true gives "Y", false gives "N" and
                    // indeterminate gives an empty string.
                    if (Capital.IsChecked != null)
                    {
                        GoodsForm = (Capital.IsChecked == true ? "Y" : "N");
                    }
                    Command.Parameters.AddWithValue("@CAPITAL", GoodsForm);
                    GoodsForm = "";
                    if (Trading.IsChecked != null)
                    {
                        GoodsForm = (Trading.IsChecked == true ? "Y" : "N");
                    }
                    Command.Parameters.AddWithValue("@TRADING", GoodsForm);
                    GoodsForm = "";
                    if (Inventory.IsChecked != null)
                    {
                        GoodsForm = (Inventory.IsChecked == true ? "Y" : "N");
                    }
                    Command.Parameters.AddWithValue("@INVENTORY", GoodsForm);
                    Command.Parameters.AddWithValue("@NEGATIVE", (Negative.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@EXPIRED", (Expired.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@NOSTOCK", (NoStock.IsChecked == true ? "Y" : "N"));
                    // The cast to int drops any fractional part of the entered amount; 7.9 is sent
                    // as 7.
                    Command.Parameters.AddWithValue("@EXPIRYWARN", (int)ExpiryWarn.Amount);
                    Command.Parameters.AddWithValue("@EXPIRYSTOP", (int)ExpiryStop.Amount);
                    Command.Parameters.AddWithValue("@LIMIT", Limit.Amount);
                    Command.Parameters.AddWithValue("@STOCK", (InStock.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@PRINTONSAVE", (PrintOnSave.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@PRINTFORM", PrintForm.ID);
                    Command.Parameters.AddWithValue("@CHOOSEFORM", (ChooseForm.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@INVOICETYPE", DocName.ID);
                    Command.Parameters.AddWithValue("@SUPPLYTYPE", SupplyType.ID);
                    // When more than one option is checked, the last check wins: Composit over
                    // Registered over Unregistered.
                    GoodsForm = "";
                    if (Unregistered.IsChecked == true) GoodsForm = "U";
                    if (Registered.IsChecked == true) GoodsForm = "R";
                    if (Composit.IsChecked == true) GoodsForm = "C";
                    Command.Parameters.AddWithValue("@REGISTERED", GoodsForm);
                    Command.Parameters.AddWithValue("@RELATION", Relation.ID);
                    Command.Parameters.AddWithValue("@COUNTRYTYPE", CountryType.ID);
                    Command.Parameters.AddWithValue("@TAXABLE", (Taxable.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@EXEMPTED", (Exempted.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@ZERORATED", (ZeroRated.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@RCM", (RCM.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@ITC", (ITC.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@CESS", (Cess.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@SPLCESS", (SplCess.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@NAVCESS", (NAVCess.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@AMOUNTPOST", (AmountPost.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@TAXPOST", (TaxPost.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@DAILYLIMIT", (DailyLimit.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@TAXFREE", (TaxFree.IsChecked == true ? "Y" : "N"));
                    // Anything other than a checked Inwards, including null, is sent as outward.
                    Command.Parameters.AddWithValue("@INOUT", (Inwards.IsChecked == true ? "I" : "O"));
                    Command.Parameters.AddWithValue("@TOURIST", (Tourist.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@MAINTAX", MainTax.ID);
                    Command.Parameters.AddWithValue("@ALTTAX", (AltTax.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@AUTOTAX", (AutoTax.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@LINKACCOUNT", LinkAccount.ID);
                    Command.Parameters.AddWithValue("@UNIT", (Unit.IsChecked == true ? "U" : "D"));
                    Command.Parameters.AddWithValue("@QUANTITY", Quantity.Amount);
                    Command.Parameters.AddWithValue("@BARCODE", (BarCode.IsChecked == true ? "Y" : "N"));
                    // A null Repeat counts as on, and a null BatchRepeat counts as batch. Repeat
                    // true with BatchRepeat false gives "Y"; both true gives "B"; Repeat false
                    // gives "N" whatever BatchRepeat shows.
                    Command.Parameters.AddWithValue("@REPEAT", (Repeat.IsChecked != false ? (BatchRepeat.IsChecked == false ? "Y" : "B") : "N"));
                    Command.Parameters.AddWithValue("@DISCOUNT", Discount.Amount);
                    Command.Parameters.AddWithValue("@ROUNDOFF", (RoundOff.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@MOVETONEW", MoveToNew.SelectedIndex);
                    Command.Parameters.AddWithValue("@MOVETONAME", MoveToName.SelectedIndex);
                    Command.Parameters.AddWithValue("@MOVETOQUANTITY", MoveToQuantity.SelectedIndex);
                    Command.Parameters.AddWithValue("@MOVETORATE", MoveToRate.SelectedIndex);
                    Command.Parameters.AddWithValue("@NOSTOCKUPDATE", (NoStockUpdate.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@NARRATION", Narration.ID);
                    Command.Parameters.AddWithValue("@PRICECATEGORY", PriceCategory.ID);
                    Command.Parameters.AddWithValue("@MESSAGE", Utility.GetValidatedSQLText(Message.Text).Trim());
                    Command.Parameters.AddWithValue("@ACCOUNTGROUP", AccountGroup.ID);
                    // Output parameter added without a value; the procedure fills it in.
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // Only a new record takes the returned ID; an edit keeps the ID it was opened
                    // with.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }
                    // Reached only when the command raised no exception, so the caller can rely on
                    // Done to mean the save went through.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ex.ShowError(Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // On success the window closes; on failure the error has been shown and the user
                // stays in the window to correct it.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    DocumentName.Focus();
                }
            }
        }
        /// <summary>
        /// Skipped during loading; GetData calls RepeatChecked itself once the row has been read.
        /// </summary>
        private void Repeat_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                RepeatChecked();
            }
        }
        /// <summary>
        /// Unchecking Repeat also clears BatchRepeat, so Save_Click never meets a hidden batch flag
        /// with Repeat off. BatchRepeat is visible only while Repeat is true; an indeterminate
        /// Repeat hides it without clearing it.
        /// </summary>
        public void RepeatChecked()
        {
            if (Repeat.IsChecked == false)
            {
                BatchRepeat.IsChecked = false;
            }
            BatchRepeat.Visibility = (Repeat.IsChecked == true ? Visibility.Visible : Visibility.Collapsed);
        }
    }
}
