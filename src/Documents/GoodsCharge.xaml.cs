/*
 * Edits the list of charges on one inventory line I, which the caller must set before the window
 * loads. StartGrid builds the DGrid columns, wraps I's charges in ChargeObjectWrapper rows and
 * hooks TaxGridProcessKey and TaxGridProcessData as the grid's key and edit callbacks. A key press
 * either opens a number box or acts at once, by copying the taxable value into Base or toggling
 * Effect. A finished edit comes back through TaxGridProcessData, which recomputes Amount from Base
 * and Rate. Both paths end in SetTotals, which refreshes the net total in the Amount footer, and
 * New_Charge appends a charge to both the grid list and I.Goods.Charges.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleno.Accounts;

namespace Dorleno.Documents
{
    public partial class GoodsCharge : Window
    {
        #region Declarations

        /// <summary>
        /// Inventory line whose charges are edited; must be set before the window loads.
        /// </summary>
        public InvetoryObject I;

        private bool Started = false;

        #endregion

        #region Constructors

        public GoodsCharge()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region Methods

        // Window
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // I.Taxable is shown in the caption because the T column copies that same value
                // into a charge's Base.
                Caption.Content = "Goods or Service : " + I.Goods.Name + " [ Taxable : " + I.Taxable.ToString(Settings.Global.NumberFormat) + " ]";
                
                StartGrid();
                SetTotals();
            }
            catch (Exception ae) { ExceptionMessage.ShowError(ae, "Error"); }

            Started = true; PushFocus();
        }

        public void PushFocus()
        {
            GoodsChargeGrid.Focus();
        }

        // Grid
        public void StartGrid()
        {
            DGridColumn C;

            // Start Columns

            // Column 0 -----------------------------------------------------------------------------

            C = new DGridColumn(DGridColumnType.TextBox, GoodsChargeGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Charge";
            C.FieldName = "Name";
            C.FillGrid = true;
            GoodsChargeGrid.Columns.Add(C);

            // Column 1 -----------------------------------------------------------------------------

            C = new DGridColumn(DGridColumnType.TextBox, GoodsChargeGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Base";
            C.ToolTip = "Base Amount";
            C.FieldName = "Base";
            C.MinWidth = 84;
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsChargeGrid.Columns.Add(C);

            // Column 2 -----------------------------------------------------------------------------

            C = new DGridColumn(DGridColumnType.IconBox, GoodsChargeGrid);
            C.Header = "T";
            C.Footer = "";
            C.ToolTip = "Set\nBase Amount\nequal to Taxable";
            C.FieldName = "Taxable";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsChargeGrid.Columns.Add(C);

            // Column 3 -----------------------------------------------------------------------------

            C = new DGridColumn(DGridColumnType.TextBox, GoodsChargeGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Rate(%)";
            C.FieldName = "Rate";
            // Rate keeps three decimals, matching the 3 passed to SetEditMode for this column in
            // TaxGridProcessKey.
            C.Decimals = 3;
            C.FormatString = "F3";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsChargeGrid.Columns.Add(C);

            // Column 4 -----------------------------------------------------------------------------

            C = new DGridColumn(DGridColumnType.TextBox, GoodsChargeGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.FieldName = "Amount";
            C.MinWidth = 84;
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsChargeGrid.Columns.Add(C);

            // Column 5 -----------------------------------------------------------------------------

            C = new DGridColumn(DGridColumnType.TextBox, GoodsChargeGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Effect";
            C.FieldName = "Effect";
            GoodsChargeGrid.Columns.Add(C);

            // End Columns

            GoodsChargeGrid.BrowseData = new BrowseList(GoodsChargeGrid, ChargeObjectWrapper.GetChargeObjectWrappers(I));
            GoodsChargeGrid.ProcessKey = TaxGridProcessKey;
            GoodsChargeGrid.ProcessData = TaxGridProcessData;
            GoodsChargeGrid.Start();
        }

        public void SetTotals()
        {
            try
            {
                decimal TotalCharge;

                // Total Charge **********************************************
                TotalCharge = 0;

                // Net total: rows whose wrapper Effect is "Add" add their Amount, any other Effect
                // subtracts it, and rows with no Amount are skipped; for example, an Add row of
                // 100 and another row of 15 give 85.
                foreach (ChargeObjectWrapper c in ((BrowseList)GoodsChargeGrid.BrowseData).List)
                {
                    if (c.Amount.HasValue == true)
                    {
                        if (c.Effect == "Add") { TotalCharge += c.Amount.Value; }
                        else { TotalCharge -= c.Amount.Value; }
                    }
                }

                GoodsChargeGrid.GetColumn("Amount").Footer = TotalCharge.ToString(Settings.Global.NumberFormat);

                // Get Grid to size
                GoodsChargeGrid.RefreshGrid();
            }
            catch (Exception ae) { ExceptionMessage.ShowError(ae, "Error"); }
        }

        /// <summary>
        /// Key callback for the grid that returns true when the key was dealt with here; Enter on
        /// any column counts as dealt with, even where no case matches, such as the Charge name
        /// column.
        /// </summary>
        public bool TaxGridProcessKey(DGrid grid, Key key)
        {
            bool ReturnBool = false;
            bool SetTotalsBool = false;
            DGridColumn Column = grid.ActiveColumns[grid.CurrentColumn];
            ChargeObjectWrapper Charges = (ChargeObjectWrapper)grid.GetCurrentDataObject();

            try
            {
                bool EK = DGrid.IsEditKey(key);

                // Shortcut conflicts: with Alt held, the key is a shortcut and not an edit key.
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    EK = false;
                }

                if (ReturnBool == false)
                {
                    if (EK || key == Key.Enter)
                    {
                        // Base, Rate and Amount open a number box and finish in
                        // TaxGridProcessData; Taxable and Effect change the charge at once and ask
                        // for new totals.
                        switch (Column.FieldName)
                        {
                            case "Base":
                                grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                ReturnBool = true;
                                break;

                            case "Taxable":
                                // Base takes I.Taxable, and Amount is recomputed as Base × Rate /
                                // 100, rounded by TaxRoundOff, only when Rate is positive; with a
                                // Rate of 0 the old Amount stays. For example, taxable 1000 at a
                                // Rate of 5 gives 50.
                                Charges.Charge.Base = Charges.I.Taxable;

                                if (Charges.Charge.Rate > 0)
                                {
                                    Charges.Charge.Amount = Rounding.GetRounded(Charges.Charge.Base * Charges.Charge.Rate / 100, Settings.Global.TaxRoundOff);
                                }

                                SetTotalsBool = true;
                                ReturnBool = true;
                                break;

                            case "Rate":
                                grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 3, key);
                                ReturnBool = true;
                                break;

                            case "Amount":
                                grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                ReturnBool = true;
                                break;

                            case "Effect":
                                // Toggles between "A" and "D"; any value other than "A" becomes
                                // "A".
                                Charges.Charge.Effect = Charges.Charge.Effect == "A" ? "D" : "A";

                                SetTotalsBool = true;
                                ReturnBool = true;
                                break;
                        }

                        if (key == Key.Enter)
                        {
                            ReturnBool = true;
                        }
                    }
                }
            }
            catch (Exception ae) { ExceptionMessage.ShowError(ae, "Error"); }

            // Totals are refreshed outside the try, and only when a case above completed without
            // throwing.
            if (SetTotalsBool == true)
            {
                SetTotals();
            }

            return ReturnBool;
        }

        /// <summary>
        /// Edit callback that stores the number box value in the edited column's field; it always
        /// returns true, but only a Base, Rate or Amount edit triggers SetTotals.
        /// </summary>
        public bool TaxGridProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            bool ReturnBool = false;
            ChargeObjectWrapper Charges = (ChargeObjectWrapper)grid.EditObject;

            try
            {
                switch (grid.EditColumn.FieldName)
                {
                    case "Base":
                        // Amount is recalculated only with a positive Rate, using the same Base ×
                        // Rate / 100 rounding as the T column.
                        Charges.Charge.Base = grid.NumberBox.Amount;

                        if (Charges.Charge.Rate > 0)
                        {
                            Charges.Charge.Amount = Rounding.GetRounded(Charges.Charge.Base * Charges.Charge.Rate / 100, Settings.Global.TaxRoundOff);
                        }

                        ReturnBool = true;
                        break;

                    case "Rate":
                        Charges.Charge.Rate = grid.NumberBox.Amount;

                        // Needs a positive Base; with Base 200 and a new Rate of 12.5, the Amount
                        // becomes 25 before rounding by TaxRoundOff.
                        if (Charges.Charge.Base > 0)
                        {
                            Charges.Charge.Amount = Rounding.GetRounded(Charges.Charge.Base * Charges.Charge.Rate / 100, Settings.Global.TaxRoundOff);
                        }

                        ReturnBool = true;
                        break;

                    case "Amount":
                        // A typed Amount overrides the computed one, until a later Base, Rate or T
                        // change with positive values recomputes it.
                        Charges.Charge.Amount = grid.NumberBox.Amount;
                        ReturnBool = true;
                        break;
                }
            }
            catch (Exception ae) { ExceptionMessage.ShowError(ae, "Error"); }

            if (ReturnBool == true)
            {
                SetTotals();
            }

            return true;
        }

        // Buttons
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens ChargeSelection preset with the last charge account picked in this session, then
        /// adds the chosen account as a new charge unless the grid already has it.
        /// </summary>
        private void New_Charge(object sender, RoutedEventArgs e)
        {
            try
            {
                ReturnValue R = new ReturnValue();

                ChargeSelection CS = new ChargeSelection();
                R.ID = SessionData.Charge;
                CS.RetParams = R;
                CS.Owner = this;
                CS.ShowDialog();

                if (R.Cancelled == false)
                {
                    foreach (object OI in ((BrowseList)GoodsChargeGrid.BrowseData).List)
                    {
                        if (((ChargeObjectWrapper)OI).Charge.Account == R.ID)
                        {
                            // Thrown to leave the add path; the catch below shows the message and
                            // nothing is added.
                            throw new DorlenoException(R.Name + "\nalready selected !");
                        }
                    }

                    // Create Object -------------------------------------------------

                    ChargeObject C = new ChargeObject();
                    // The same new ChargeObject goes into the grid's wrapper list and into
                    // I.Goods.Charges below, so edits made in the grid reach the inventory line
                    // too.
                    C.Account = R.ID;
                    C.Name = R.Name;

                    // Remembered only after the duplicate check passes, so the next dialog opens
                    // on this account.
                    SessionData.Charge = R.ID;

                    // Add Object into Grid
                    ((BrowseList)GoodsChargeGrid.BrowseData).List.Add(new ChargeObjectWrapper(I, C));

                    // Add Object into main object list
                    I.Goods.Charges.Add(C);

                    GoodsChargeGrid.RepositionObjectNewRow();
                }
            }
            catch (Exception ae) { ExceptionMessage.ShowError(ae, "Error"); }

            // Focus returns to the grid whether the dialog was cancelled, the charge was refused
            // or it was added.
            PushFocus();
        }

        #endregion
    }
}
