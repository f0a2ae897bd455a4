/*
 * Code-behind for a window that creates a new goods or service record. On load it fills the form
 * from the stored goods defaults, and when a parent group is passed in Params it cascades group,
 * then HSN, then main tax, so each lookup seeds the next. The Batch and Item toggles exclude each
 * other and either zero and lock the rate fields or re-enable them. Saving can first check for a
 * duplicate name, then runs the ONEX.NEWGOODS procedure with form values and defaults, and writes
 * the new ID and a done flag back into Params for the caller before closing.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.Goods
{
    public partial class NewGoods
    {
        #region || Class Variables ||

        /// <summary>
        /// Must be assigned before the window loads: Window_Loaded reads ParentID from it, and
        /// Save_Click writes ID and Done back for the opener to read after the window closes.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Becomes true when Window_Loaded finishes, including after a load error.
        /// </summary>
        public bool Started;
        #endregion

        #region || Window Initiations ||
        public NewGoods()
        {
            InitializeComponent();
            this.SetWindowProperties();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetHelp();
            try
            {
                // Only the value "S" checks the service option; any other stored type leaves it
                // unchecked.
                ServiceType.IsChecked = Settings.GoodsSetting.Type == "S" ? true : false;
                // Each lookup is given its ID first and then ReadData loads its details.
                Unit.ID = Settings.GoodsSetting.Unit;
                Unit.ReadData();
                HSN.ID = Settings.GoodsSetting.HSN;
                HSN.ReadData();
                Batch.IsChecked = Settings.GoodsSetting.Batch;
                Item.IsChecked = Settings.GoodsSetting.Item;
                MainTax.ID = Settings.GoodsSetting.MainTax;
                MainTax.ReadData();
                // The label follows the configured tax system name, so a TaxSystem of "GST" gives
                // "Non-GST Supply".
                NonGST.Content = "Non-" + Settings.Global.TaxSystem + " Supply";
                TaxIncluded.IsChecked = Settings.GoodsSetting.TaxIncluded;
                TaxIncluded.IsEnabled = Settings.GoodsSetting.EditIT;
                // With a parent group, the group's HSN and that HSN's main tax may replace the
                // defaults loaded above, through ReadHSN.
                if (Params.ParentID > 0)
                {
                    Groups.ID = Params.ParentID;
                    Groups.ReadData();
                    ReadHSN();
                }
            }
            catch (Exception ex)
            {
                // The window is marked with Invalidate before the error is shown; Save_Click only
                // proceeds when IsValid returns true.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Started and focus are set even when loading failed.
            Started = true;
            Goods.Focus();
        }
        /// <summary>
        /// Builds the help tooltip every time, and shows the caution box only when duplicate names
        /// or units are allowed; with only RepName set, the caution reads "create multiple Items to
        /// have the same name".
        /// </summary>
        private void SetHelp()
        {
            SolidColorBrush scb = Settings.Global.LabelBrush;
            HelpBox.ToolTip = new System.Windows.Controls.TextBlock().
                AddLineBreak().AddText("Please Note", FontStyles.Normal, FontWeights.ExtraLight, scb, 14, "Arial").
                AddLineBreak().AddLineBreak().AddText("Use Batches, Track Each Unit, Unit of Measurement", FontStyles.Normal, FontWeights.Normal, Settings.Global.GeneralHighlight, 11, "Arial").
                AddLineBreak().AddText("once set, can ", FontStyles.Normal, FontWeights.Normal, scb, 11, "Arial").
                AddText("NOT", FontStyles.Normal, FontWeights.Normal, Brushes.OrangeRed, 11, "Arial").
                AddText(" be changed after saving.", FontStyles.Normal, FontWeights.Normal, scb, 11, "Arial").
                AddLineBreak();
            if (Settings.RepName || Settings.RepUnit)
            {
                System.Windows.Controls.TextBlock tb = new System.Windows.Controls.TextBlock();
                tb.AddText("C A U T I O N", FontStyles.Normal, FontWeights.ExtraLight, scb, 14, "Arial").
                    AddLineBreak().AddText("Current settings enable you to create multiple", FontStyles.Normal, FontWeights.Normal, scb, 11, "Arial").
                    AddLineBreak();
                if (Settings.RepName) { tb.AddText("Items", FontStyles.Normal, FontWeights.Normal, Settings.Global.GeneralHighlight, 11, "Arial"); }
                if (Settings.RepUnit)
                {
                    // " or " is only added when both flags are set, giving "Items or Units of
                    // Measurement".
                    tb.AddText(Settings.RepName ? " or " : "", FontStyles.Normal, FontWeights.Normal, scb, 11, "Arial");
                    tb.AddText("Units of Measurement", FontStyles.Normal, FontWeights.Normal, Settings.Global.GeneralHighlight, 11, "Arial");
                }
                tb.AddLineBreak().AddText("to have the same name.", FontStyles.Normal, FontWeights.Normal, scb, 11, "Arial");
                WarnBox.ToolTip = tb;
                WarnBox.Visibility = Visibility.Visible;
            }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection cn = null;
                try
                {
                    // The name is sanitised and then trimmed, so an all-blank name becomes empty
                    // and is rejected on the next line.
                    string name = Utility.GetValidatedSQLText(Goods.Text).Trim();
                    // These checks throw inside the try, so the catch shows the message and the
                    // window stays open with focus on Goods.
                    if (string.IsNullOrEmpty(name)) { throw new DorlenoException("Goods or Service name is empty !"); }
                    if (Unit.ID == 0) { throw new DorlenoException("Unit is empty !"); }
                    string code = Utility.GetValidatedSQLText(Code.Text).Trim();
                    cn = ConnectionString.GetConnection();
                    // The same command object serves both the duplicate-name query and the
                    // procedure call.
                    SqlCommand cm = new SqlCommand(@"", cn);
                    // Only when duplicate names are allowed does the code look up an existing name
                    // and ask the user; the procedure also receives the setting as @REPNAME.
                    if (Settings.RepName)
                    {
                        cm.CommandText = @"SELECT ID FROM ONEX.GOODS WHERE NAME = @NAME";
                        cm.Parameters.AddWithValue("@NAME", name);
                        object id = cm.ExecuteScalar();
                        // ExecuteScalar gives null when no row matches, and an ID of 0 is also
                        // treated as no match.
                        if (id != null && (int)id != 0)
                        {
                            if (MessageBox.Show(name + "\nalready exits !\n\nCreate anyway ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            {
                                // Answering No ends the save through the catch, which shows the
                                // re-enter message.
                                throw new DorlenoException(ExceptionMessage.ReEnterString);
                            }
                        }
                    }
                    String str = "EXEC ONEX.NEWGOODS @OPERATOR, @SESSION, @GOODSNAME, @CODE, @TYPE, @UNIT, @HSN, " +
                        "@ITEM, @BATCH, @GOODSGROUP, @GOODSCOMPANY, @MAINTAX, @NONGST, @CESS, @TAXINCLUDED, @ALLOWFRACTION, " +
                        "@PRATE, @RATEA, @RATEB, @MRP, @COST, @GOODSTYPE, @INVENTORY, @ACCOUNTSET, @PRICETABLE, @REPNAME, @BRAND, @ID OUTPUT; ";
                    cm.CommandText = str;
                    cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cm.Parameters.AddWithValue("@GOODSNAME", name);
                    cm.Parameters.AddWithValue("@CODE", code);
                    // "G" when GoodsType is checked, otherwise "S"; an unset check state counts as
                    // unchecked.
                    cm.Parameters.AddWithValue("@TYPE", GoodsType.IsChecked.GetValueOrDefault() ? "G" : "S");
                    cm.Parameters.AddWithValue("@UNIT", Unit.ID);
                    cm.Parameters.AddWithValue("@HSN", HSN.ID);
                    cm.Parameters.AddWithValue("@ITEM", Item.IsChecked.GetValueOrDefault() ? "Y" : "N");
                    cm.Parameters.AddWithValue("@BATCH", Batch.IsChecked.GetValueOrDefault() ? "Y" : "N");
                    cm.Parameters.AddWithValue("@GOODSGROUP", Groups.ID);
                    cm.Parameters.AddWithValue("@GOODSCOMPANY", Manufacturer.ID);
                    cm.Parameters.AddWithValue("@MAINTAX", MainTax.ID);
                    // A selected main tax forces @NONGST to "N"; the Non-GST box only counts when
                    // MainTax.ID is 0.
                    if (MainTax.ID > 0)
                    {
                        cm.Parameters.AddWithValue("@NONGST", "N");
                    }
                    else
                    {
                        cm.Parameters.AddWithValue("@NONGST", NonGST.IsChecked.GetValueOrDefault() ? "Y" : "N");
                    }
                    cm.Parameters.AddWithValue("@CESS", CessRate.Amount);
                    cm.Parameters.AddWithValue("@TAXINCLUDED", TaxIncluded.IsChecked.GetValueOrDefault() ? "Y" : "N");
                    cm.Parameters.AddWithValue("@ALLOWFRACTION", Settings.GoodsSetting.AllowFraction ? "Y" : "N");
                    cm.Parameters.AddWithValue("@PRATE", PRate.Amount);
                    cm.Parameters.AddWithValue("@RATEA", RateA.Amount);
                    cm.Parameters.AddWithValue("@RATEB", RateB.Amount);
                    cm.Parameters.AddWithValue("@MRP", MRP.Amount);
                    // A new record always starts with a cost of 0.
                    cm.Parameters.AddWithValue("@COST", 0);
                    cm.Parameters.AddWithValue("@GOODSTYPE", Settings.GoodsSetting.GoodsType);
                    cm.Parameters.AddWithValue("@INVENTORY", Settings.GoodsSetting.Inventory ? "Y" : "N");
                    cm.Parameters.AddWithValue("@ACCOUNTSET", Settings.GoodsSetting.AccountSet);
                    cm.Parameters.AddWithValue("@PRICETABLE", Settings.GoodsSetting.PriceTable);
                    cm.Parameters.AddWithValue("@REPNAME", Settings.RepName ? "Y" : "N");
                    cm.Parameters.AddWithValue("@BRAND", Brand.ID);
                    // Receives the new record's key; if it came back as DBNull the int cast would
                    // throw, the error would be shown, and Done would stay false.
                    cm.Parameters.Add("@ID", SqlDbType.Int);
                    cm.Parameters["@ID"].Direction = ParameterDirection.Output;
                    cm.ExecuteNonQuery();
                    Params.ID = (int)cm.Parameters["@ID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    // Runs whether the save succeeded or failed.
                    ConnectionString.CloseConnection(cn);
                }
                // The window closes only after a successful save; otherwise the user stays to
                // correct the input.
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    Goods.Focus();
                }
            }
        }
        /// <summary>
        /// Batch and Item exclude each other; checking Batch clears Item, zeroes the four rates and
        /// locks them together with the Margins button.
        /// </summary>
        private void Batch_Checked(object sender, RoutedEventArgs e)
        {
            Item.IsChecked = false;
            PRate.OriginalAmount = 0;
            PRate.IsEnabled = false;
            RateA.OriginalAmount = 0;
            RateA.IsEnabled = false;
            RateB.OriginalAmount = 0;
            RateB.IsEnabled = false;
            MRP.OriginalAmount = 0;
            MRP.IsEnabled = false;
            Margins.IsEnabled = false;
        }

        /// <summary>
        /// Re-enables the rate fields but leaves the zeroed values as they are.
        /// </summary>
        private void Batch_Unchecked(object sender, RoutedEventArgs e)
        {
            PRate.IsEnabled = true;
            RateA.IsEnabled = true;
            RateB.IsEnabled = true;
            MRP.IsEnabled = true;
            Margins.IsEnabled = true;
        }
        /// <summary>
        /// Checking Item clears Batch and re-enables the four rate fields.
        /// </summary>
        private void Item_Checked(object sender, RoutedEventArgs e)
        {
            Batch.IsChecked = false;
            PRate.IsEnabled = true;
            RateA.IsEnabled = true;
            RateB.IsEnabled = true;
            MRP.IsEnabled = true;
        }
        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            ReadHSN();
        }
        private void HSN_Changed(object sender, RoutedEventArgs e)
        {
            ReadMainTax();
        }
        /// <summary>
        /// A group with an HSN replaces the current HSN and then moves on to its main tax; a group
        /// without one leaves both unchanged.
        /// </summary>
        public void ReadHSN()
        {
            if(Groups.HSN > 0)
            {
                HSN.ID = Groups.HSN;
                HSN.ReadData();
                ReadMainTax();
            }
        }
        /// <summary>
        /// Takes the HSN's main tax only when it has one, so an HSN without a tax keeps the current
        /// selection.
        /// </summary>
        public void ReadMainTax()
        {
            if(HSN.MainTax > 0)
            {
                MainTax.ID = HSN.MainTax;
                MainTax.ReadData();
            }
        }
        /// <summary>
        /// Copies the current name, tax, cess, purchase rate and Rate A into a RateAndMargin and
        /// opens RateMargin as a modal dialog; nothing from it is read back here.
        /// </summary>
        private void Margin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RateAndMargin ram = new RateAndMargin();
                ram.Goods = Goods.Text;
                ram.MainTax = MainTax.ID;
                ram.Cess = CessRate.Amount;
                ram.Purchase = PRate.Amount;
                ram.RateA = RateA.Amount;
                // IsChecked.Value throws when the state is unset, and the catch below reports it.
                ram.IsTaxIncluded = TaxIncluded.IsChecked.Value;
                RateMargin rm = new RateMargin();
                rm.Margin = ram;
                rm.Owner = this;
                rm.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }
        #endregion

    }
}
