/*
 * Shows the stored general settings in one window grouped by tab and writes each tab back to the
 * database separately. Window_Loaded copies values from Settings into the controls and creates the
 * shared table T. Each tab's save handler clears T, adds one typed row per property through
 * AddRow, then calls Save_Settings and reports the result through WriteStatus. Save_Settings
 * numbers the rows and sends the whole table to a stored procedure as a table-valued parameter.
 * GenerateCode is separate: it runs a different procedure asynchronously while the window's input
 * panels are disabled.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using static Dorleno.Configuration.GeneralSettings;


namespace Dorleno.Configuration
{
    /// <summary>
    /// Interaction logic for GeneralSettings.xaml
    /// </summary>
    public partial class GeneralSettings : Window
    {
        /// <summary>
        /// Shared row buffer reused by every save handler, created by Window_Loaded; each save
        /// clears it, so it only ever holds the rows of the tab being saved. Its PROPERTY, TYPE,
        /// COUNTER and value columns are what AddRow and RowNumber write, and the table is sent as
        /// ONEX.SETTINGTYPE, so its layout must match that server type.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// Stays false until Window_Loaded has filled every control, so AutoGen_Checked ignores the
        /// change events raised while values are being loaded.
        /// </summary>
        private bool Started;

        public GeneralSettings()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Fills every control from Settings, tab by tab. The literal codes read here have to match
        /// what the matching save handler writes, or a value saved on one visit will load
        /// differently on the next.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GSTLimitCaption.Text = Settings.Global.TaxSystem + " Tolerable Difference [ Error Check ]";
            AutoLandGST.Content = "Include " + Settings.Global.TaxSystem;
            T = Settings.SettingTable();

            // --- Sorting ---
            ACode.IsChecked = Settings.AccountSort == "C" ? true : false;
            // Only the code option is set here; the save handler reads the paired name option
            // (GName and so on) instead, writing "N" when it is checked and the code value
            // otherwise.
            GCode.IsChecked = Settings.GoodsSort == "C" ? true : false;
            // Batches use "E" rather than "C" as their non-name value, both here and in Sort_Save.
            BDate.IsChecked = Settings.BatchSort == "E" ? true : false;
            CCode.IsChecked = Settings.CardSort == "C" ? true : false;
            UCode.IsChecked = Settings.UnitSort == "C" ? true : false;

            // --- Rounding ---
            Rates.ItemsSource = ListType.GetTypeList(ListTypes.RoundOffTypes);
            // Rounding_Save turns the selected index back into a code by reading the Type of the
            // selected ListType entry.
            Rates.SetIndex(Settings.RateRoundOff);
            Discounts.ItemsSource = ListType.GetTypeList(ListTypes.RoundOffTypes);
            Discounts.SetIndex(Settings.DiscountRoundOff);
            Taxes.ItemsSource = ListType.GetTypeList(ListTypes.RoundOffTypes);
            Taxes.SetIndex(Settings.TaxRoundOff);
            Exchange.ItemsSource = ListType.GetTypeList(ListTypes.RoundOffTypes);
            Exchange.SetIndex(Settings.ExchangeRoundOff);
            Amounts.ItemsSource = ListType.GetTypeList(ListTypes.RoundOffTypes);
            Amounts.SetIndex(Settings.AmountRoundOff);

            // --- Limits ---
            CreditPeriod.OriginalAmount = Settings.CreditPeriod;
            EWay.OriginalAmount = Settings.EWayLimit;
            RCM.OriginalAmount = Settings.DailyLimit;
            URD.OriginalAmount = Settings.URDLimit;
            GSTLimit.OriginalAmount = Settings.GSTLimit;

            // --- Barcode ---
            BarWeight.OriginalAmount = Settings.BarWeight;
            CountFA.OriginalAmount = Settings.CountFA;
            BarDelay.OriginalAmount = Settings.BarReadDelay;
            BarcodeLabel.OriginalAmount = Settings.BarcodeLabel;
            BarBatch.OriginalAmount = Settings.BarBatch;
            BarAllScan.IsChecked = Settings.BarAllScan;
            PBReader.IsChecked = Settings.PointsCardBarcode;
            RFID.IsChecked = Settings.RFID;
            AutoCode.IsChecked = Settings.GenGoodsCode;
            // Called directly because Started is still false, so the checkbox event raised by the
            // line above did not update GenButton.
            EnableGenerate();
            StartCode.OriginalAmount = Settings.GoodsCode;

            // --- Locks ---
            LockTax.Content = "Lock Changing " + Settings.Global.TaxSystem + " of Items";
            LockTax.IsChecked = Settings.LockTax;
            LockRate.IsChecked = Settings.LockRate;
            LockGroup.IsChecked = Settings.LockGroup;
            LockBalance.IsChecked = Settings.LockBalance;

            // --- Document ---
            Land.Content = "Add " + Settings.Global.TaxSystem + " to Cost [ Landed Cost ]";
            Land.IsChecked = Settings.LandGST;
            FOC.IsChecked = Settings.LandFOC;
            Expense.IsChecked = Settings.LandExpense;
            Currency.IsChecked = Settings.TotalCurrency;
            Delta.IsChecked = Settings.AdjustDelta;
            Category.IsChecked = Settings.GroupRows;
            FreeDC.IsChecked = Settings.FreeDCNotes;
            RedeemDiscount.IsChecked = Settings.RedeemDiscount;
            SysDate.IsChecked = Settings.SysDate;
            UseTill.IsChecked = Settings.UseTill;
            RateFC.IsChecked = Settings.RateFC;
            FourDigits.IsChecked = Settings.FourDigits;
            SITApproximate.IsChecked = Settings.SITApproximate;
            PropMerge.IsChecked = Settings.PropMerge;
            AutoLand.IsChecked = Settings.AutoLand;
            AutoLandGST.IsChecked = Settings.AutoLandGST;
            RateAlert.IsChecked = Settings.RateAlert;
            AlertBump.OriginalAmount = Settings.AlertBump;
            CostAlert.IsChecked = Settings.CostAlert;
            ShowCharges.IsChecked = Settings.ShowCharges;
            Approval.IsChecked = Settings.Approval;
            Committal.IsChecked = Settings.Committal;
            RunStock.IsChecked = Settings.RunStock;
            PricingPolicy.IsChecked = Settings.PricingPolicy;
            MRPCheck.IsChecked = Settings.MRPCheck;
            LastPrice.IsChecked = Settings.LastSalePrice;
            SalePrice.IsChecked = Settings.SalePrice;
            PurchasePrice.IsChecked = Settings.PurchasePrice;
            ItemProp.IsChecked = Settings.ItemProp;
            MergeBatch.IsChecked = Settings.MergeBatch;
            Discount.OriginalAmount = Settings.Discount;
            MinGSTCaption.Text = "Minimum " + Settings.Global.TaxSystem + " for " + Settings.Global.SpecialCess;
            MinGST.OriginalAmount = Settings.MinGST;
            SPCessCaption.Text = (!string.IsNullOrEmpty(Settings.Global.SpecialCess) ?
                Settings.Global.SpecialCess : "State Cess") + " : Applied Dealers";
            // Maps the stored code to an index: "R" gives 1, "U" gives 2, and anything else,
            // including an empty value, gives 0. Document_Save reverses this and writes index 0 as
            // an empty string.
            SPCess.SelectedIndex = Settings.SPCess == "R" ? 1 : Settings.SPCess == "U" ? 2 : 0;
            NAVCessCaption.Text = "Non-Advol Cess : Applied Dealers";
            NAVCess.SelectedIndex = Settings.NAVCess == "R" ? 1 : Settings.NAVCess == "U" ? 2 : 0;

            // --- Display ---
            POSLock.IsChecked = Settings.POSLock;
            QDeno.IsChecked = Settings.QDeno;
            UserFilter.IsChecked = Settings.UserFilter;
            LPrice.IsChecked = Settings.LPrice;
            ShowImages.IsChecked = Settings.ShowImages;

            // --- Server ---
            DifSign.SelectedIndex = Settings.DifSign <= 0 ? 1 : 0;
            DifHours.OriginalAmount = Settings.DifHours;
            DifMinutes.OriginalAmount = Settings.DifMinutes;

            // --- Miscellaneous ---
            DateFormat.ItemsSource = ListType.GetTypeList(ListTypes.DateFormatType);
            DateFormat.SetIndex(Settings.DateFormat);
            Period.ItemsSource = ListType.GetTypeList(ListTypes.PeriodTypes);
            Period.SetIndex(Settings.TaxAssessment);
            Holiday.ItemsSource = Enum.GetNames(typeof(DayOfWeek));
            // The list comes from Enum.GetNames(typeof(DayOfWeek)), so the index equals the
            // DayOfWeek value: 0 is Sunday and 6 is Saturday. Miscellaneous_Save stores that index
            // unchanged.
            Holiday.SelectedIndex = Settings.Holiday;
            Company.IsChecked = Settings.GroupMan == "M" ? true : false;
            // Loading checks Manual, but Miscellaneous_Save reads Automatic and writes "A" when it
            // is checked and "M" otherwise.
            Manual.IsChecked = Settings.ClosingStock == "M" ? true : false;
            LicenceA.Text = Settings.LicenceA;
            LicenceB.Text = Settings.LicenceB;
            ClientID.Text = Settings.ClientID;
            RepName.IsChecked = Settings.RepName;
            RepUnit.IsChecked = Settings.RepUnit;
            Retail.Content = Settings.Global.SellingRates.SaleRateA;
            Retail.IsChecked = Settings.Retail;
            Customer.IsChecked = Settings.Customer;
            MRP.IsChecked = Settings.MRP;
            Purchase.IsChecked = Settings.Purchase;
            DynFilter.IsChecked = Settings.DynFilter;
            LongName.IsChecked = Settings.LongName;
            AutoSelect.IsChecked = Settings.AutoSelect;
            // The sample uses the current culture's "N" format; under en-US it reads
            // 123,456,789.00.
            DefFormat.Content = "Format Amounts ( Eg. " + 123456789.00M.ToString("N") + " )";
            DefFormat.IsChecked = Settings.DefFormat;
            Millions.SelectedIndex = Settings.Millions == true ? 1 : 0;
            ToolBar.IsChecked = Settings.ToolBar;
            StatusBar.IsChecked = Settings.StatusBar;
            NoOverlap.IsChecked = Settings.NoOverlap;
            SalesScheme.IsChecked = Settings.SalesScheme;
            SchemeDiscount.IsChecked = Settings.SchemeDiscount;

            // Set last, so AutoGen_Checked only reacts to changes made by the user.
            Started = true;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns true only when the procedure ran without throwing. Any failure, including a
        /// failure to open the connection, is shown through ExceptionMessage and returns false. The
        /// connection is handed to CloseConnection in the finally block on every path, so it is
        /// also called when GetConnection threw and connection is still null.
        /// </summary>
        private bool Save_Settings()
        {
            bool Done = false;
            SqlConnection connection = null;

            try
            {
                // Numbers the rows before they are sent, so the COUNTER column is filled for every
                // row the caller added.
                RowNumber();
                connection = ConnectionString.GetConnection();

                SqlCommand command = new SqlCommand("EXEC ONEX.GENERALSETTING @OPERATOR, @SESSION, " +
                    "@SETTING, @NEGATIVE;", connection);

                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // A structured parameter sends T as a table-valued parameter of the server type
                // named on the next line, and the column layout of T must match that type.
                command.Parameters.Add("@SETTING", SqlDbType.Structured);
                command.Parameters["@SETTING"].TypeName = "ONEX.SETTINGTYPE";
                command.Parameters["@SETTING"].Value = T;
                // This flag always comes from the current RunStock checkbox, even when the save
                // came from a tab other than Document and the box has been changed but not saved.
                command.Parameters.AddWithValue("@NEGATIVE", RunStock.IsChecked == true ? "Y" : "N");
                command.ExecuteNonQuery();

                Done = true;
            }
            catch (Exception exception)
            {
                Done = false;
                ExceptionMessage.ShowError(exception, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }

            return Done;
        }

        /// <summary>
        /// Writes 1, 2, 3 and so on into COUNTER in row order; for a table of five rows the values
        /// are 1 through 5. It depends on T already being loaded.
        /// </summary>
        public void RowNumber()
        {
            int Counter = 0;
            for (int i = 0; i < T.Rows.Count; i++)
                T.Rows[i]["COUNTER"] = (Counter += 1);
        }

        /// <summary>
        /// Sets PROPERTY and TYPE, then fills only the value column chosen by the type code,
        /// leaving the other value columns at the table's defaults. An unknown type code adds a row
        /// with no value. Type "D" needs a DateValue, because DateValue.Value throws
        /// InvalidOperationException when it is null.
        /// </summary>
        public void AddRow(string Property, string Type, string CSBValue = "",
            int IntegerValue = 0, decimal DecimalValue = 0M, DateTime? DateValue = null)
        {
            DataRow D = T.NewRow();
            D["PROPERTY"] = Property;
            D["TYPE"] = Type;

            switch (Type)
            {
                case "C": D["CHARVALUE"] = CSBValue; break;
                case "S": D["STRINGVALUE"] = CSBValue; break;
                // Booleans go in as the "Y"/"N" string the callers build; no conversion happens
                // here.
                case "B": D["BOOLEANVALUE"] = CSBValue; break;
                case "I": D["INTEGERVALUE"] = IntegerValue; break;
                case "M": D["DECIMALVALUE"] = DecimalValue; break;
                case "D": D["DATETIMEVALUE"] = DateValue.Value; break;
            }

            T.Rows.Add(D);
        }

        /// <summary>
        /// Message is the header of the tab that was saved, and a timestamp from
        /// Utility.GetUpdatedTime is added only on success.
        /// </summary>
        public void WriteStatus(bool Done, string Message)
        {
            if (Done == true)
                Status.Text = "Saved General Settings (" + Message + ") : " + Utility.GetUpdatedTime();
            else
                Status.Text = "Could not save General Settings (" + Message + ")";
        }

        /// <summary>
        /// Each save handler clears T first so that only this tab's properties are sent. A checked
        /// name option writes "N"; otherwise the code value ("C", or "E" for batches) is written.
        /// </summary>
        private void Sort_Save(object sender, RoutedEventArgs e)
        {
            T.Rows.Clear();
            AddRow("AccountSort", "C", AName.IsChecked == true ? "N" : "C");
            AddRow("GoodsSort", "C", GName.IsChecked == true ? "N" : "C");
            AddRow("BatchSort", "C", BName.IsChecked == true ? "N" : "E");
            AddRow("CardSort", "C", CName.IsChecked == true ? "N" : "C");
            AddRow("UnitSort", "C", UName.IsChecked == true ? "N" : "C");
            bool Done = Save_Settings();
            WriteStatus(Done, SortingTab.Header.ToString());
        }

        private void Rounding_Save(object sender, RoutedEventArgs e)
        {
            T.Rows.Clear();
            // Assumes GetTypeList returned an ObservableCollection<ListType> and that a row is
            // selected; a SelectedIndex of -1 makes the indexer throw.
            string Type = ((ObservableCollection<ListType>)Rates.ItemsSource)[Rates.SelectedIndex].Type;
            AddRow("RateRoundOff", "C", Type);
            Type = ((ObservableCollection<ListType>)Discounts.ItemsSource)[Discounts.SelectedIndex].Type;
            AddRow("DiscountRoundOff", "C", Type);
            Type = ((ObservableCollection<ListType>)Taxes.ItemsSource)[Taxes.SelectedIndex].Type;
            AddRow("TaxRoundOff", "C", Type);
            Type = ((ObservableCollection<ListType>)Exchange.ItemsSource)[Exchange.SelectedIndex].Type;
            AddRow("ExchangeRoundOff", "C", Type);
            Type = ((ObservableCollection<ListType>)Amounts.ItemsSource)[Amounts.SelectedIndex].Type;
            AddRow("AmountRoundOff", "C", Type);
            bool Done = Save_Settings();
            WriteStatus(Done, RoundingTab.Header.ToString());
        }

        private void Limit_Save(object sender, RoutedEventArgs e)
        {
            T.Rows.Clear();
            // Casting to int truncates toward zero, so an entered 30.7 is saved as 30.
            AddRow("CreditPeriod", "I", IntegerValue: (int)CreditPeriod.Amount);
            AddRow("EWayLimit", "M", DecimalValue: EWay.Amount);
            AddRow("DailyLimit", "M", DecimalValue: RCM.Amount);
            AddRow("URDLimit", "M", DecimalValue: URD.Amount);
            AddRow("GSTLimit", "M", DecimalValue: GSTLimit.Amount);
            bool Done = Save_Settings();
            WriteStatus(Done, LimitTab.Header.ToString());
        }

        private void Barcode_Save(object sender, RoutedEventArgs e)
        {
            // The count divisor must be positive. Otherwise a warning is shown, and nothing is
            // cleared or saved.
            if (CountFA.Amount > 0)
            {
                T.Rows.Clear();
                AddRow("BarWeight", "I", IntegerValue: (int)BarWeight.Amount);
                AddRow("CountFA", "I", IntegerValue: (int)CountFA.Amount);
                AddRow("BarReadDelay", "I", IntegerValue: (int)BarDelay.Amount);
                // Label values below 5 are raised to 5: an entry of 3 is saved as 5, and 8 stays
                // 8.
                AddRow("BarcodeLabel", "I", IntegerValue: BarcodeLabel.Amount >= 5 ? (int)BarcodeLabel.Amount : 5);
                AddRow("BarBatch", "I", IntegerValue: (int)BarBatch.Amount);
                AddRow("BarAllScan", "B", BarAllScan.IsChecked == true ? "Y" : "N");
                AddRow("PointsCardBarcode", "B", PBReader.IsChecked == true ? "Y" : "N");
                AddRow("RFID", "B", RFID.IsChecked == true ? "Y" : "N");
                AddRow("GenGoodsCode", "B", AutoCode.IsChecked == true ? "Y" : "N");
                AddRow("GoodsCode", "I", IntegerValue: (int)StartCode.Amount);
                bool Done = Save_Settings();
                WriteStatus(Done, BarcodeTab.Header.ToString());
            }
            else
                AlertBox.MessageBoxEx("Weight : Divisor for Counted Items\nmust be greater than zero !",
                    "Divisor", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Locks_Save(object sender, RoutedEventArgs e)
        {
            T.Rows.Clear();
            AddRow("LockTax", "B", LockTax.IsChecked == true ? "Y" : "N");
            AddRow("LockRate", "B", LockRate.IsChecked == true ? "Y" : "N");
            AddRow("LockGroup", "B", LockGroup.IsChecked == true ? "Y" : "N");
            AddRow("LockBalance", "B", LockBalance.IsChecked == true ? "Y" : "N");
            bool Done = Save_Settings();
            WriteStatus(Done, LocksTab.Header.ToString());
        }

        /// <summary>
        /// Saves the Document group together with the Display group (POSLock through ShowImages) in
        /// one call, so both tabs' values are sent whenever either one is saved this way.
        /// </summary>
        private void Document_Save(object sender, RoutedEventArgs e)
        {
            T.Rows.Clear();
            AddRow("LandGST", "B", Land.IsChecked == true ? "Y" : "N");
            AddRow("LandFOC", "B", FOC.IsChecked == true ? "Y" : "N");
            AddRow("LandExpense", "B", Expense.IsChecked == true ? "Y" : "N");
            AddRow("TotalCurrency", "B", Currency.IsChecked == true ? "Y" : "N");
            AddRow("AdjustDelta", "B", Delta.IsChecked == true ? "Y" : "N");
            AddRow("GroupRows", "B", Category.IsChecked == true ? "Y" : "N");
            AddRow("FreeDCNotes", "B", FreeDC.IsChecked == true ? "Y" : "N");
            AddRow("RedeemDiscount", "B", RedeemDiscount.IsChecked == true ? "Y" : "N");
            AddRow("SysDate", "B", SysDate.IsChecked == true ? "Y" : "N");
            AddRow("UseTill", "B", UseTill.IsChecked == true ? "Y" : "N");
            AddRow("RateFC", "B", RateFC.IsChecked == true ? "Y" : "N");
            AddRow("FourDigits", "B", FourDigits.IsChecked == true ? "Y" : "N");
            AddRow("SITApproximate", "B", SITApproximate.IsChecked == true ? "Y" : "N");
            AddRow("PropMerge", "B", PropMerge.IsChecked == true ? "Y" : "N");
            AddRow("AutoLand", "B", AutoLand.IsChecked == true ? "Y" : "N");
            AddRow("AutoLandGST", "B", AutoLandGST.IsChecked == true ? "Y" : "N");
            AddRow("RateAlert", "B", RateAlert.IsChecked == true ? "Y" : "N");
            AddRow("ShowCharges", "B", ShowCharges.IsChecked == true ? "Y" : "N");
            AddRow("Approval", "B", Approval.IsChecked == true ? "Y" : "N");
            AddRow("Committal", "B", Committal.IsChecked == true ? "Y" : "N");
            AddRow("RunStock", "B", RunStock.IsChecked == true ? "Y" : "N");
            AddRow("PricingPolicy", "B", PricingPolicy.IsChecked == true ? "Y" : "N");
            AddRow("MRPCheck", "B", MRPCheck.IsChecked == true ? "Y" : "N");
            AddRow("LastSalePrice", "B", LastPrice.IsChecked == true ? "Y" : "N");
            AddRow("SalePrice", "B", SalePrice.IsChecked == true ? "Y" : "N");
            AddRow("PurchasePrice", "B", PurchasePrice.IsChecked == true ? "Y" : "N");
            AddRow("ItemProp", "B", ItemProp.IsChecked == true ? "Y" : "N");
            AddRow("MergeBatch", "B", MergeBatch.IsChecked == true ? "Y" : "N");
            AddRow("AlertBump", "I", IntegerValue: (int)AlertBump.Amount);
            AddRow("CostAlert", "B", CostAlert.IsChecked == true ? "Y" : "N");
            AddRow("Discount", "M", DecimalValue: Discount.Amount);
            AddRow("MinGST", "M", DecimalValue: MinGST.Amount);
            // The reverse of the load mapping: index 1 gives "R", index 2 gives "U", and index 0
            // gives an empty string, which loads back as index 0.
            AddRow("SPCess", "C", SPCess.SelectedIndex == 1 ? "R" :
                SPCess.SelectedIndex == 2 ? "U" : "");
            AddRow("NAVCess", "C", NAVCess.SelectedIndex == 1 ? "R" :
                NAVCess.SelectedIndex == 2 ? "U" : "");
            AddRow("POSLock", "B", POSLock.IsChecked == true ? "Y" : "N");
            AddRow("QDeno", "B", QDeno.IsChecked == true ? "Y" : "N");
            AddRow("UserFilter", "B", UserFilter.IsChecked == true ? "Y" : "N");
            AddRow("LPrice", "B", LPrice.IsChecked == true ? "Y" : "N");
            AddRow("ShowImages", "B", ShowImages.IsChecked == true ? "Y" : "N");
            bool Done = Save_Settings();
            WriteStatus(Done, DocumentTab.Header.ToString());
        }

        private void Miscellaneous_Save(object sender, RoutedEventArgs e)
        {
            T.Rows.Clear();
            string Type = ((ObservableCollection<ListType>)DateFormat.ItemsSource)[DateFormat.SelectedIndex].Type;
            AddRow("DateFormat", "C", Type);
            Type = ((ObservableCollection<ListType>)Period.ItemsSource)[Period.SelectedIndex].Type;
            AddRow("TaxAssessment", "C", Type);
            // Saves the DayOfWeek index directly, so choosing Monday stores 1.
            AddRow("Holiday", "I", IntegerValue: Holiday.SelectedIndex);
            AddRow("GroupMan", "C", Company.IsChecked == true ? "M" : "G");
            AddRow("ClosingStock", "C", Automatic.IsChecked == true ? "A" : "M");
            // Text is passed through Utility.GetValidatedSQLText and then trimmed before it is
            // stored.
            AddRow("LicenceA", "S", Utility.GetValidatedSQLText(LicenceA.Text).Trim());
            AddRow("LicenceB", "S", Utility.GetValidatedSQLText(LicenceB.Text).Trim());
            string ID = Utility.GetValidatedSQLText(ClientID.Text).Trim();
            // An ID that is empty after trimming is saved as the literal text "Client ID", so the
            // stored value is never empty.
            if (ID.Length == 0)
                ID = "Client ID";
            AddRow("ClientID", "S", ID);
            AddRow("RepName", "B", RepName.IsChecked == true ? "Y" : "N");
            AddRow("RepUnit", "B", RepUnit.IsChecked == true ? "Y" : "N");
            AddRow("Retail", "B", Retail.IsChecked == true ? "Y" : "N");
            AddRow("Customer", "B", Customer.IsChecked == true ? "Y" : "N");
            AddRow("MRP", "B", MRP.IsChecked == true ? "Y" : "N");
            AddRow("Purchase", "B", Purchase.IsChecked == true ? "Y" : "N");
            AddRow("DynFilter", "B", DynFilter.IsChecked == true ? "Y" : "N");
            AddRow("LongName", "B", LongName.IsChecked == true ? "Y" : "N");
            AddRow("AutoSelect", "B", AutoSelect.IsChecked == true ? "Y" : "N");
            AddRow("DefFormat", "B", DefFormat.IsChecked == true ? "Y" : "N");
            AddRow("Millions", "B", Millions.SelectedIndex == 1 ? "Y" : "N");
            AddRow("ToolBar", "B", ToolBar.IsChecked == true ? "Y" : "N");
            AddRow("StatusBar", "B", StatusBar.IsChecked == true ? "Y" : "N");
            AddRow("NoOverlap", "B", NoOverlap.IsChecked == true ? "Y" : "N");
            AddRow("SalesScheme", "B", SalesScheme.IsChecked == true ? "Y" : "N");
            AddRow("SchemeDiscount", "B", SchemeDiscount.IsChecked == true ? "Y" : "N");
            bool Done = Save_Settings();
            WriteStatus(Done, MiscellaneousTab.Header.ToString());
        }

        /// <summary>
        /// Disables Tablets and BottomPanel and shows the wait indicator, then runs the procedure
        /// with the AutoCode flag and the starting number from the control. Any failure, including
        /// the start check, is caught, shown and turns Done false. The finally block always
        /// restores the UI, and the closing message box then reports Succeeded or Failed, after the
        /// error dialog when there was one.
        /// </summary>
        public async Task<bool> GenerateCode()
        {
            bool Done = false;
            SqlConnection? Connection = null;

            try
            {
                Tablets.IsEnabled = false;
                BottomPanel.IsEnabled = false;
                Wait.StartWait();
                Wait.Visibility = Visibility.Visible;
                Message.Visibility = Visibility.Visible;
                // Truncated like the other integer fields, so 1.9 becomes 1 and 0.5 becomes 0,
                // which the next check rejects. The value is the one currently on screen, not the
                // saved GoodsCode setting.
                int Start = (int)StartCode.Amount;
                if (Start < 1)
                    throw new DorlenoException("Starting Number for Item Code\ncan not be less than 1 !");
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand cmd = new SqlCommand("EXEC ONEX.GENALLGOODSCODE @OPERATOR, @SESSION, @GENERATE, @START;", Connection);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@GENERATE", AutoCode.IsChecked == true ? "Y" : "N");
                cmd.Parameters.AddWithValue("@START", Start);
                await cmd.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception exception)
            {
                Done = false;
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Hidden;
                Message.Visibility = Visibility.Hidden;
                Tablets.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }

            MessageBox.Show((Done == true ? "Succeeded" : "Failed") + " !\n[ Generate Item Codes ]", "Generate Code",
                MessageBoxButton.OK, MessageBoxImage.Information);

            return Done;
        }

        private void Generate_All(object sender, RoutedEventArgs e)
        {
            // The task is discarded, so the click handler returns at the first await; GenerateCode
            // catches its own errors and resets the UI itself.
            _ = GenerateCode();
        }

        /// <summary>
        /// Ignores events raised while Window_Loaded is still setting AutoCode.
        /// </summary>
        private void AutoGen_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
                EnableGenerate();
        }

        public void EnableGenerate()
        {
            // Reading .Value requires AutoCode to hold true or false; a null (indeterminate) state
            // would throw InvalidOperationException.
            GenButton.IsEnabled = AutoCode.IsChecked.Value;
        }

        /// <summary>
        /// Hours outside 0–23 or minutes outside 0–59 only produce a warning, and nothing is saved
        /// in that case.
        /// </summary>
        private void Save_Server(object sender, RoutedEventArgs e)
        {
            if (DifHours.Amount < 0 || DifHours.Amount > 23 ||
                DifMinutes.Amount < 0 || DifMinutes.Amount > 59)
                AlertBox.MessageBoxEx("Invalid time difference !\n\nHours should be in the range of 0-23" +
                    "\nand minutes in the range of 0-59.", "Server Time", MessageBoxButton.OK, MessageBoxImage.Warning);
            else
            {
                // Index 0 means +1 and index 1 means -1. A zero offset is always saved as +1, so
                // index 1 with 0 h 0 m gives +1, while index 1 with 5 h 30 m gives -1.
                int Sign = DifSign.SelectedIndex == 0 ? 1 : -1;
                if (DifHours.Amount == 0 && DifMinutes.Amount == 0)
                    Sign = 1;
                T.Rows.Clear();
                AddRow("DifSign", "I", IntegerValue: Sign);
                AddRow("DifHours", "I", IntegerValue: (int)DifHours.Amount);
                AddRow("DifMinutes", "I", IntegerValue: (int)DifMinutes.Amount);
                bool Done = Save_Settings();
                WriteStatus(Done, ServerTab.Header.ToString());
            }
        }
    }
}
