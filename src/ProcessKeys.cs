/*
 * Handles key presses and finished cell edits for the two DGrid grids of one GenBox: the main
 * grid, whose rows are InvetoryObject items, and the other grid, whose rows are FinanceObject
 * lines. The key handlers act on the active column. They toggle a Y/N or boolean field, open a
 * modal dialog owned by the dashboard's owner window, or put the grid into edit mode (or the POS
 * amount prompt). When that edit is committed, the matching ProcessData method writes the entered
 * number or text back into the row object. Each path ends by recalculating the row or refreshing
 * totals through GenBoxSupport. The key handlers report whether the key counts as handled.
 */
using Dorleno.Documents;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.Data;
using W = System.Windows.Controls;
using Dorleno.Miscellaneous;
using Dorleno.Accounts;

namespace Dorleno
{
    /// <summary>
    /// Holds no state except the GenBox reference, so one instance can serve both grids of that
    /// GenBox.
    /// </summary>
    public class ProcessKeys
    {
        /// <summary>
        /// Set once by the constructor. Every handler reads its settings, barcode buffer,
        /// sub-document options and dashboard owner through it.
        /// </summary>
        public GenBox GenBox;

        public ProcessKeys(GenBox G)
        {
            GenBox = G;
        }

        /// <summary>
        /// Runs in three stages. A switch on the key first handles keys that do not depend on the
        /// column. If none of them fully handled the key, edit keys and Enter are dispatched by the
        /// active column's field name. The flags collected on the way decide, after the try block,
        /// whether the row is recalculated and the grid redrawn. That last step runs even when a
        /// step threw, using whatever flags had been set before the exception. The method returns
        /// FullHandled.
        /// </summary>
        public bool MainGridProcessKey(DGrid grid, Key key)
        {
            bool FullHandled = false;
            bool UpdateGridData = false;
            bool UpdateGridDisplay = false;
            // UpdateRowCalculation asks for recalculation of only the current row, and
            // UpdateGridDisplay asks for a full grid redraw. The two are independent, so a case
            // may request either or both.
            bool UpdateRowCalculation = false;
            // Both lookups run before the try block, so an exception here reaches the caller
            // instead of the error box. The cast expects every main-grid row to be an
            // InvetoryObject.
            DGridColumn ActiveColumn = grid.ActiveColumns[grid.CurrentColumn];
            InvetoryObject I = (InvetoryObject)grid.GetCurrentDataObject();
            try
            {
                bool EditKey = DGrid.IsEditKey(key);

                // While either Alt key is down the key is not treated as an edit key, so Alt
                // combinations never start typing into a cell. Enter can still reach the column
                // dispatch.
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    EditKey = false;

                // F9 and F11 set FullHandled and never reach the column dispatch. F3 and Down
                // leave it false, so they go on to the dispatch below only if IsEditKey counts
                // them.
                switch (key)
                {
                    case Key.F3:
                        // Only acts when images are enabled in Settings. Each toggle clears the
                        // shown image source and its id, and shows or collapses the image view to
                        // match the new state.
                        if (Settings.ShowImages)
                        {
                            grid.GenBox.ShowImages = !grid.GenBox.ShowImages;
                            grid.GenBox.ImageBox.Source = null;
                            grid.GenBox.ImageId = 0;

                            grid.GenBox.ImageView.Visibility = grid.GenBox.ShowImages ? Visibility.Visible : Visibility.Collapsed;
                            UpdateGridDisplay = true;
                        }
                        break;

                    case Key.F9:
                        GenBox.ToggleAllColumnScan();
                        FullHandled = true;
                        break;

                    case Key.F11:
                        GenBox.ToggleBarcodeScan();
                        FullHandled = true;
                        break;

                    // Only the Name column of a row that already has goods is cleared. Delete on
                    // any other column falls through unhandled.
                    case Key.Delete:
                        if (ActiveColumn.FieldName == "Name" && I.Goods != null)
                        {
                            I.Reset();
                            UpdateRowCalculation = true;
                            FullHandled = true;
                        }
                        break;

                    case Key.Down:
                        // Appends a new row only while the cursor is on the last row, then moves
                        // to the column named by MoveToNew and redraws. FullHandled stays false,
                        // so the caller still sees Down as unhandled and can act on it too.
                        if (((BrowseList)grid.BrowseData).IsLastRow)
                        {
                            InvetoryObject.AddObject(((BrowseList)grid.BrowseData).List, grid.GenBox);
                            grid.SetToColumnName(grid.GenBox.SubDocument.MoveToNew.ToString());
                            grid.RefreshGrid();
                        }
                        break;
                }

                if (!FullHandled)
                {
                    if ((EditKey) || key == Key.Enter)
                    {
                        string columnname = ActiveColumn.FieldName;

                        // With barcode input enabled and all-column scanning on, every edit key is
                        // routed as if the Name column were active, whatever column the cursor is
                        // in.
                        if (GenBox.IsBarcodeEnabled && GenBox.IsBarAllScan)
                            columnname = "Name";

                        switch (columnname)
                        {
                            case "Name":

                                // With barcode input on, keys are buffered instead of opening
                                // goods selection. The one exception is an Enter that arrives
                                // before any buffered character, which falls back to normal
                                // selection. Example: a scanner sends 1, 2, 3. The 1 starts
                                // BarcodeTimer and sets BarcodeStarted, each character is appended
                                // to GoodsCode and mirrored in BarcodeReader, and the Enter that
                                // follows is passed through GetKeyChar like the digits.
                                bool passthru = GenBox.IsBarcodeEnabled;
                                if (passthru && key == Key.Enter && !GenBox.BarcodeStarted)
                                    passthru = false;

                                // Goods selection starts from the row's current goods ID, or 0 for
                                // an empty row, and is given the pressed key.
                                if (!passthru)
                                    GenBox.KeyboardGoods(GoodsObject.GetGoodsObject(GenBox, I.HasGoods ? I.Goods.ID : 0, key, ""));
                                else
                                {
                                    string ch = DGrid.GetKeyChar(key);

                                    // The timer starts only on the first character of a burst.
                                    // BarcodeStarted stays true for the following keys, so they
                                    // only append.
                                    if (GenBox.BarcodeStarted == false)
                                    {
                                        GenBox.BarcodeTimer.Start();
                                        GenBox.BarcodeStarted = true;
                                    }

                                    GenBox.GoodsCode += ch;
                                    GenBox.BarcodeReader.Text = GenBox.GoodsCode;
                                }

                                // Name is always fully handled, whether the key was buffered or
                                // opened selection.
                                FullHandled = true;
                                break;

                            case "Code":
                                // Forces the goods sort to "C" just for this lookup and puts the
                                // previous sort setting back right after it.
                                string So = Settings.GoodsSort;
                                Settings.GoodsSort = "C";
                                GenBox.KeyboardGoods(GoodsObject.GetGoodsObject(GenBox, I.HasGoods ? I.Goods.ID : 0, key, ""));
                                Settings.GoodsSort = So;
                                FullHandled = true;
                                break;

                            case "Unit":
                                // Only Enter on a goods row whose unit is Dual flips IsDivision.
                                // Any other unit or key leaves the cell unhandled.
                                if (key == Key.Enter && I.HasGoods)
                                {
                                    if (I.Goods.GoodsUnit.Dual)
                                    {
                                        I.Goods.IsDivision = !I.Goods.IsDivision;
                                        UpdateRowCalculation = true;
                                        UpdateGridDisplay = true;
                                        FullHandled = true;
                                    }
                                }
                                break;

                            case "MainTax":
                                // Needs Enter, the Tax permission and a goods row. After a
                                // confirmed ChangeGST dialog, SetTotalTax runs before the row
                                // recalculation so the recalculation sees the new tax. Enter
                                // counts as handled even when the dialog is cancelled.
                                if (key == Key.Enter)
                                {
                                    if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Tax))
                                    {
                                        if (I.HasGoods)
                                        {
                                            ChangeGST c = new ChangeGST();
                                            c.InvetoryObject = I;
                                            c.Owner = grid.GenBox.DashBoard.Owner;
                                            c.ShowDialog();

                                            if (c.Cancelled == false)
                                            {
                                                grid.GenBox.SetTotalTax(I);
                                                UpdateRowCalculation = true;
                                                UpdateGridDisplay = true;
                                            }
                                            FullHandled = true;
                                        }
                                    }
                                }
                                break;

                            case "NoStock":
                                // Applies only when the sub-document allows NoStock and the user
                                // holds the NoStock permission. It flips the row between "Y" and
                                // "N".
                                if ((key == Key.Enter || key == Key.Space) && GenBox.SubDocument.NoStock)
                                {
                                    if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.NoStock))
                                    {
                                        if (I.HasGoods)
                                        {
                                            I.NoStock = I.NoStock == "Y" ? "N" : "Y";
                                            UpdateRowCalculation = true;
                                            FullHandled = true;
                                        }
                                    }
                                }
                                break;

                            case "Quantity":
                                // Picks one of three entry paths. Goods with items on a document
                                // whose ID is below 15 open UnitCollection. Non-decimal units that
                                // are not divided open the DualQuantity dialog. Everything else
                                // uses inline number entry. Example: goods with items on a
                                // document with ID 15 skip UnitCollection and take one of the
                                // other two paths.
                                if (I.HasGoods)
                                {
                                    if (!I.Goods.HasItems || I.GenBox.Document.ID >= 15)
                                    {
                                        if (I.Goods.GoodsUnit.IsNonDecimal(I.Goods) && I.Goods.IsDivision == false)
                                        {
                                            // The dialog is seeded with the current quantity. Only
                                            // a confirmed result is copied back, followed by the
                                            // scheme check and a move to the column named by
                                            // MoveToQuantity.
                                            DualQuantity d = new DualQuantity(I.Goods, I.quantity);
                                            GetDualQuantity g = new GetDualQuantity();

                                            g.DualQuantity = d;
                                            g.Owner = grid.GenBox.DashBoard.Owner;
                                            g.ShowDialog();

                                            if (g.DualQuantity.Cancelled == false)
                                            {
                                                I.quantity = g.DualQuantity.Quantity;
                                                UpdateRowCalculation = true;
                                                CheckSchemeLimit(I);
                                                I.GenBox.MainGrid.SetToColumnName(I.GenBox.SubDocument.MoveToQuantity.ToString());
                                            }
                                        }
                                        else
                                        {
                                            // Decimal places allowed in the entry: the global
                                            // QuantityDecimals when the goods allow fractions; the
                                            // unit's own decimals for a Dual unit that is not
                                            // divided; otherwise 0, which means whole numbers
                                            // only.
                                            int Decimals = 0;
                                            if (I.Goods.AllowFraction)
                                                Decimals = Settings.Global.QuantityDecimals;
                                            else
                                                if (I.Goods.GoodsUnit.Dual && !I.Goods.IsDivision)//let the user edit Secondary quantity in divided items
                                                    Decimals = I.Goods.GoodsUnit.GetDecimals(I.Goods);

                                            // Recurs in every numeric column: in POS mode on a
                                            // grid with UsePOS a titled GetAmount prompt is used,
                                            // otherwise the cell enters NumberBox edit with the
                                            // pressed key. Both calls get the same decimals flag
                                            // and count, and the value is committed later through
                                            // MainGridProcessData.
                                            if (!Settings.IsPOS || !grid.UsePOS)
                                                grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, Decimals, key);
                                            else
                                                grid.GetAmount("Quantity", GenBox.DashBoard.Owner, true, Decimals);
                                        }
                                    }
                                    else
                                    {
                                        // The dialog edits the goods' Items list. Quantity is then
                                        // set to the number of items, with no check on how the
                                        // dialog closed.
                                        UnitCollection s = new UnitCollection();
                                        s.I = I;
                                        s.Owner = grid.GenBox.DashBoard.Owner;
                                        s.ShowDialog();

                                        I.quantity = I.Goods.Items.Count;
                                        UpdateRowCalculation = true;
                                        CheckSchemeLimit(I);
                                        I.GenBox.MainGrid.SetToColumnName(I.GenBox.SubDocument.MoveToQuantity.ToString());
                                    }

                                    // Any key on a goods row counts as handled here, including the
                                    // paths that only start an inline edit.
                                    FullHandled = true;
                                }
                                break;

                            case "Free":
                                // Free and Replaced are kept consistent. Setting Free to "Y"
                                // zeroes both discounts, and clearing Free also clears Replaced,
                                // so Replaced can be "Y" only while Free is "Y".
                                if ((key == Key.Enter || key == Key.Space) && I.HasGoods)
                                {
                                    I.Free = I.Free == "Y" ? "N" : "Y";

                                    if (I.Free == "Y")
                                    {
                                        I.NDiscount = 0;
                                        I.ADiscount = 0;
                                    }
                                    else
                                    {
                                        I.Replaced = "N";
                                    }

                                    UpdateRowCalculation = true;
                                    FullHandled = true;
                                }
                                break;

                            case "Replaced":
                                if ((key == Key.Enter || key == Key.Space) && I.HasGoods)
                                {
                                    // Replaced may toggle only on a free row. Otherwise it is
                                    // forced to "N" and a warning is shown, and the key still
                                    // counts as handled.
                                    if (I.Free == "Y")
                                        I.Replaced = I.Replaced == "Y" ? "N" : "Y";
                                    else
                                    {
                                        I.Replaced = "N";
                                        AlertBox.MessageBoxEx("Free of Cost\nshould be checked before Replacement !\n", "Replacement", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    }
                                    UpdateRowCalculation = true;
                                    FullHandled = true;
                                }
                                break;

                            case "Taxable":
                                if (I.HasGoods)
                                {
                                    // The taxable value may be typed only when quantity is 0 and
                                    // the rate excludes tax. In any other state every edit key
                                    // shows the message and stays unhandled, unless it is Enter.
                                    if (I.quantity == 0 && !I.Goods.IsTaxIncluded)
                                    {
                                        grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                        FullHandled = true;
                                    }
                                    else
                                        MessageBox.Show(I.Name + "\n\nTo edit Taxable value, Quantity should be zero\nand Rate must be exclusive of tax !", "Edit Taxable Value", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                break;

                            case "TaxIncluded":
                                // Only on outward documents (InOut "O") and for goods that carry
                                // tax above 0 can tax-inclusion be flipped.
                                if ((key == Key.Enter || key == Key.Space) && I.HasGoods && GenBox.Document.InOut == "O" && I.Goods.TotalTax > 0)
                                {
                                    I.Goods.IsTaxIncluded = !I.Goods.IsTaxIncluded;
                                    UpdateRowCalculation = true;
                                    FullHandled = true;
                                }
                                break;

                            case "Rate":
                                if (I.HasGoods)
                                {
                                    // Both Rate and Amount need the Rate permission and allow no
                                    // fixed decimal places.
                                    if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Rate))
                                    {
                                        if (!Settings.IsPOS || !grid.UsePOS)
                                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                        else
                                            grid.GetAmount("Rate", GenBox.DashBoard.Owner, false, 0);

                                        FullHandled = true;
                                    }
                                }
                                break;

                            case "Amount":
                                if (I.HasGoods)
                                {
                                    // Amount entry needs a quantity in unit above 0, because
                                    // MainGridProcessData divides the typed amount by it to derive
                                    // the rate.
                                    if (I.QuantityInUnit > 0)
                                    {
                                        if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Rate))
                                        {
                                            if (!Settings.IsPOS || !grid.UsePOS)
                                                grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                            else
                                                grid.GetAmount("Amount", GenBox.DashBoard.Owner, false, 0);

                                            FullHandled = true;
                                        }
                                    }
                                }
                                break;

                            case "RateFC":
                                if (I.HasGoods)
                                {
                                    // Needs the Rate permission, a foreign account and an exchange
                                    // amount above 0, since the committed value is multiplied by
                                    // that exchange amount. Entry allows 4 decimal places.
                                    if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Rate) &&
                                        GenBox.EntityObjects.Account.IsForeign && GenBox.GeneralPanel.Exchange.Amount > 0)
                                    {
                                        if (!Settings.IsPOS || !grid.UsePOS)
                                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 4, key);
                                        else
                                            grid.GetAmount("Rate in Foreign Currency", GenBox.DashBoard.Owner, true, 4);

                                        FullHandled = true;
                                    }
                                }
                                break;

                            case "Percent":
                                if (I.HasGoods)
                                {
                                    // Percent allows 2 decimal places. It and both discount
                                    // columns below share the Discount permission, and the prompt
                                    // titles are the texts passed to GetAmount.
                                    if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Discount))
                                    {
                                        if (!Settings.IsPOS || !grid.UsePOS)
                                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 2, key);
                                        else
                                            grid.GetAmount("Discount in %", GenBox.DashBoard.Owner, true, 2);

                                        FullHandled = true;
                                    }
                                }
                                break;

                            case "NDiscount":
                                if (I.HasGoods)
                                {
                                    if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Discount))
                                    {
                                        if (!Settings.IsPOS || !grid.UsePOS)
                                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                        else
                                            grid.GetAmount("Normal Discount", GenBox.DashBoard.Owner, false, 0);

                                        FullHandled = true;
                                    }
                                }
                                break;

                            case "ADiscount":
                                if (I.HasGoods)
                                {
                                    if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Discount))
                                    {
                                        if (!Settings.IsPOS || !grid.UsePOS)
                                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                        else
                                            grid.GetAmount("Special Discount", GenBox.DashBoard.Owner, false, 0);

                                        FullHandled = true;
                                    }
                                }
                                break;

                            case "GST":
                                // GST, Charge and Attributes each open a modal dialog on the row
                                // and always recalculate and redraw afterwards, whatever the
                                // dialog's outcome. An exception inside is shown locally, so the
                                // case's flags stay unset.
                                if (I.HasGoods && key == Key.Enter)
                                {
                                    try
                                    {
                                        GoodsGST g = new GoodsGST();

                                        g.I = I;
                                        g.Owner = grid.GenBox.DashBoard.Owner;
                                        g.ShowDialog();

                                        UpdateRowCalculation = true;
                                        UpdateGridDisplay = true;
                                        FullHandled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        ExceptionMessage.ShowError(ex, "Error");
                                    }
                                }
                                break;

                            case "Charge":
                                if (I.HasGoods && key == Key.Enter)
                                {
                                    try
                                    {
                                        GoodsCharge g = new GoodsCharge();

                                        g.I = I;
                                        g.Owner = grid.GenBox.DashBoard.Owner;
                                        g.ShowDialog();

                                        UpdateRowCalculation = true;
                                        UpdateGridDisplay = true;
                                        FullHandled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        ExceptionMessage.ShowError(ex, "Error");
                                    }
                                }
                                break;

                            case "Attributes":
                                if (I.HasGoods && key == Key.Enter)
                                {
                                    try
                                    {
                                        GoodsAttribute g = new GoodsAttribute();

                                        g.I = I;
                                        g.Owner = grid.GenBox.DashBoard.Owner;
                                        g.ShowDialog();

                                        UpdateRowCalculation = true;
                                        UpdateGridDisplay = true;
                                        FullHandled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        ExceptionMessage.ShowError(ex, "Error");
                                    }
                                }
                                break;

                            case "LineDetails":
                                if (I.HasGoods && key == Key.Enter)
                                {
                                    // Needs the Margin permission. Only a redraw follows, with no
                                    // row recalculation.
                                    if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Margin))
                                    {
                                        try
                                        {
                                            RowDetails g = new RowDetails();
                                            g.I = I;
                                            g.Owner = grid.GenBox.DashBoard.Owner;
                                            g.ShowDialog();
                                            UpdateGridDisplay = true;
                                            FullHandled = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            ExceptionMessage.ShowError(ex, "Error");
                                        }
                                    }
                                }
                                break;

                            case "AccountName":
                                // Any edit key or Enter on a goods row opens the account picker
                                // through GetLink, which fills the row's link only when it is not
                                // cancelled.
                                if (I.HasGoods)
                                {
                                    try
                                    {
                                        GetLink(I, key);
                                        UpdateGridDisplay = true;
                                        FullHandled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        ExceptionMessage.ShowError(ex, "Error");
                                    }
                                }
                                break;

                            case "DeltaValue":
                                if (I.HasGoods && key == Key.Enter)
                                    if (!(grid.GenBox.Document.DocumentType == DocumentType.CreditNoteOutwards && Settings.AdjustDelta))
                                    {
                                        try
                                        {
                                            ValueAdjustment v = new ValueAdjustment();

                                            v.I = I;
                                            v.Owner = grid.GenBox.DashBoard.Owner;
                                            v.ShowDialog();
                                            UpdateGridDisplay = true;
                                            FullHandled = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            ExceptionMessage.ShowError(ex, "Error");
                                        }
                                    }
                                break;

                            case "Ordered":
                                if (I.HasGoods)
                                {
                                    // Ordered quantity always uses the global quantity decimals,
                                    // whatever the goods allow.
                                    if (!Settings.IsPOS || !grid.UsePOS)
                                        grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, Settings.Global.QuantityDecimals, key);
                                    else
                                        grid.GetAmount("Ordered Quantity", GenBox.DashBoard.Owner, true, Settings.Global.QuantityDecimals);

                                    FullHandled = true;
                                }
                                break;

                            case "Narration":
                                if (I.HasGoods)
                                {
                                    // Text entry is started with Key.None, so the key that
                                    // triggered it is not passed to the text box.
                                    grid.SetEditMode(DGridEditBoxType.TextBox, null, false, 0, Key.None);
                                    FullHandled = true;
                                }
                                break;

                            case "Packing":
                                // Goods with items are not handled here. The packing dialog opens
                                // only for a factor above 0 other than 1. For example, a factor of
                                // 12 opens it, while 0 or 1 shows nothing but still marks the key
                                // handled.
                                if (I.HasGoods && !I.Goods.HasItems)
                                {
                                    if ((I.Goods.OFactor > 0) && (I.Goods.OFactor != 1))
                                    {
                                        DualQuantity d = new DualQuantity(I.Goods, I.quantity);
                                        PackingQuantity g = new PackingQuantity();

                                        g.DualQuantity = d;
                                        g.Owner = grid.GenBox.DashBoard.Owner;
                                        g.ShowDialog();

                                        if (g.DualQuantity.Cancelled == false)
                                        {
                                            I.quantity = g.DualQuantity.Quantity;
                                            UpdateRowCalculation = true;
                                            CheckSchemeLimit(I);
                                            I.GenBox.MainGrid.SetToColumnName(I.GenBox.SubDocument.MoveToQuantity.ToString());
                                        }
                                    }

                                    FullHandled = true;
                                }
                                break;
                        }

                        // Enter that reaches the column dispatch is always reported handled, even
                        // when no column case took it.
                        if (key == Key.Enter)
                            FullHandled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            // UpdateGridData selects recalculation of the whole document instead of the current
            // row. The row recalculation runs before the refresh so the redraw shows the new
            // values.
            if (UpdateGridData == false)
            {
                if (UpdateRowCalculation)
                    GenBoxSupport.RecalculateRowUpdateDisplay(GenBox,I);
            }
            else
                GenBoxSupport.RecalculateAllUpdateDisplay(GenBox);

            if (UpdateGridDisplay)
                grid.RefreshGrid();

            return FullHandled;
        }

        /// <summary>
        /// Does the same as Delete on the Name column, but is triggered directly. It is guarded so
        /// it does nothing while editing, when the grid is not interactive, or when the current
        /// cell is past the end of the list.
        /// </summary>
        public void ClearRow(DGrid grid)
        {
            try
            {
                if (grid.IsEditMode != true && grid.IsInteractive == true && grid.GetCurrentCell().EndOfList != true)
                {
                    DGridColumn ActiveColumn = grid.ActiveColumns[grid.CurrentColumn];
                    InvetoryObject I = (InvetoryObject)grid.GetCurrentDataObject();

                    if (ActiveColumn.FieldName == "Name" && I.Goods != null)
                    {
                        I.Reset();
                        GenBoxSupport.RecalculateRowUpdateDisplay(GenBox, I);
                        grid.RefreshGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        /// <summary>
        /// Appends a row only from the last row, with the same guards as ClearRow. After the
        /// refresh it sends Down to the grid so the cursor moves into the new row.
        /// </summary>
        public void AddRow(DGrid grid)
        {
            try
            {
                if (grid.IsEditMode != true && grid.IsInteractive == true && grid.GetCurrentCell().EndOfList != true)
                {
                    if (((BrowseList)grid.BrowseData).IsLastRow)
                    {
                        InvetoryObject.AddObject(((BrowseList)grid.BrowseData).List, grid.GenBox);
                        grid.SetToColumnName(grid.GenBox.SubDocument.MoveToNew.ToString());
                        grid.RefreshGrid();
                        grid.HandleKey(Key.Down);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        /// <summary>
        /// Called when an edit box commits. EditObject and EditColumn identify the row and column
        /// being edited. Values failing a check are rejected with a message, but the row is still
        /// recalculated afterwards, and the method always returns true.
        /// </summary>
        public bool MainGridProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            InvetoryObject I = (InvetoryObject)grid.EditObject;

            try
            {
                string s = grid.EditColumn.FieldName;
                switch (s)
                {
                    case "Quantity":
                        // The typed quantity is scaled by ReverseConversion, while the rate cases
                        // below scale by Conversion. After the change, the scheme rate is
                        // re-checked and the cursor moves to the MoveToQuantity column.
                        I.quantity = grid.NumberBox.Amount * I.ReverseConversion;
                        CheckSchemeLimit(I);
                        I.GenBox.MainGrid.SetToColumnName(I.GenBox.SubDocument.MoveToQuantity.ToString());
                        break;

                    case "Rate":
                        I.AppliedRate = grid.NumberBox.Amount * I.Conversion;
                        // ManualRate "Y" marks the rate as typed by hand, as opposed to looked up.
                        I.ManualRate = "Y";

                        I.GenBox.MainGrid.SetToColumnName(I.GenBox.SubDocument.MoveToRate.ToString());
                        break;

                    case "Amount":
                        if (I.QuantityInUnit > 0)
                        {
                            // The rate is derived as amount divided by quantity in unit. Example:
                            // an amount of 250 over 4 units gives 62.5, which is then rounded by
                            // RateRoundOff or cut to four digits depending on Settings.FourDigits.
                            // The guard above avoids a decimal division by zero.
                            decimal R = grid.NumberBox.Amount / I.QuantityInUnit;
                            I.AppliedRate = !Settings.FourDigits ? R.GetRounded(Settings.Global.RateRoundOff) : R.FourDigit();

                            I.ManualRate = "Y";
                            I.GenBox.MainGrid.SetToColumnName(I.GenBox.SubDocument.MoveToRate.ToString());
                        }
                        break;

                    case "RateFC":
                        // The foreign-currency rate becomes a local rate. Example: 2 × Conversion
                        // 1 × exchange 80 gives 160, rounded with ExchangeRoundOff.
                        I.AppliedRate = (grid.NumberBox.Amount * I.Conversion * GenBox.GeneralPanel.Exchange.Amount).GetRounded(Settings.Global.ExchangeRoundOff);
                        I.ManualRate = "Y";
                        break;

                    case "Taxable":
                        I.Taxable = grid.NumberBox.Amount;
                        // Entering 0 sets ManualTaxable back to "N"; any positive value marks it
                        // "Y".
                        I.ManualTaxable = I.Taxable > 0 ? "Y" : "N";
                        break;

                    case "Percent":
                        // Only values strictly below 100 are accepted: 99.99 passes, 100 is
                        // rejected. Setting a percent zeroes the fixed discount, so only one form
                        // of normal discount is held.
                        if (grid.NumberBox.Amount < 100)
                        {
                            I.percent = grid.NumberBox.Amount;
                            I.ndiscount = 0;
                            I.ManualDiscount = "Y";
                        }
                        else
                            MessageBox.Show("Discount must be less than 100 % !", "Discount", MessageBoxButton.OK, MessageBoxImage.Information);

                        break;

                    case "NDiscount":
                        // Accepted only if strictly less than the amount minus the other discount.
                        // Example: amount 500 with ADiscount 100 accepts 399 and rejects 400.
                        // Setting it zeroes the percent.
                        if (GenBoxSupport.GetValue(I.Amount) - I.ADiscount > grid.NumberBox.Amount)
                        {
                            I.NDiscount = grid.NumberBox.Amount;
                            I.percent = 0;
                            I.ManualDiscount = "Y";
                        }
                        else
                            MessageBox.Show("Total Discount must be less than the Amount !", "Discount", MessageBoxButton.OK, MessageBoxImage.Information);

                        break;

                    case "ADiscount":
                        // Same limit checked against NDiscount. Unlike the other discount cases,
                        // it leaves percent and ManualDiscount as they are.
                        if (GenBoxSupport.GetValue(I.Amount) - I.NDiscount > grid.NumberBox.Amount)
                            I.ADiscount = grid.NumberBox.Amount;
                        else
                            MessageBox.Show("Total Discount must be less than the Amount !", "Discount", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;

                    case "Ordered":
                        I.Ordered = grid.NumberBox.Amount;
                        break;

                    case "Narration":
                        // Surrounding spaces are trimmed, then the text is cut to its first 50
                        // characters.
                        I.Narration = grid.TextBox.Text.Trim();
                        if (I.Narration.Length > 50)
                            I.Narration = I.Narration.Substring(0, 50);
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            GenBoxSupport.RecalculateRowUpdateDisplay(GenBox, I);

            return true;
        }

        /// <summary>
        /// Called after every quantity change. Only rows that have a scheme get their rate looked
        /// up again, through GetRate with the flag set to true.
        /// </summary>
        public void CheckSchemeLimit(InvetoryObject I)
        {
            bool hs = GenBoxSupport.HasScheme(I);
            if (hs)
                GenBoxSupport.GetRate(I.GenBox, I, true);
        }

        /// <summary>
        /// Same structure as MainGridProcessKey, for FinanceObject rows. Rows with Automatic "Y"
        /// ignore Delete, Name and Expense keys and cannot have Debit or Credit entered. The single
        /// UpdateDisplay flag refreshes totals through GenBoxSupport after the try block.
        /// </summary>
        public bool OtherGridProcessKey(DGrid grid, Key key)
        {
            bool FullHandled = false;
            bool UpdateDisplay = false;
            DGridColumn ActiveColumn = grid.ActiveColumns[grid.CurrentColumn];
            FinanceObject I = (FinanceObject)grid.GetCurrentDataObject();

            try
            {
                bool EditKey = DGrid.IsEditKey(key);

                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    EditKey = false;

                switch (key)
                {
                    case Key.Delete:
                        // Delete resets only non-automatic rows, and only on the Name column.
                        if (I.Automatic != "Y")
                        {
                            if (ActiveColumn.FieldName == "Name")
                            {
                                I.Reset();
                                UpdateDisplay = true;
                                FullHandled = true;
                            }
                        }
                        break;

                    default:
                        break;
                }

                if (!FullHandled)
                {
                    if ((EditKey) || key == Key.Enter)
                    {
                        switch (ActiveColumn.FieldName)
                        {
                            case "Name":
                                // Name opens the account picker, and the display is refreshed
                                // whether or not a choice was made.
                                if (I.Automatic != "Y")
                                {
                                    GetAccount(I, key);
                                    UpdateDisplay = true;
                                    FullHandled = true;
                                }
                                break;

                            case "Expense":
                                if ((key == Key.Enter || key == Key.Space) && I.Automatic != "Y")
                                {
                                    // Expense can flip only once an account is chosen (Account
                                    // above 0). It redraws the grid directly instead of setting
                                    // UpdateDisplay.
                                    if (I.Account > 0)
                                    {
                                        I.Expense = I.Expense == "Y" ? "N" : "Y";
                                        grid.RefreshGrid();
                                        FullHandled = true;
                                    }
                                }
                                break;

                            case "Debit":
                                // Debit and Credit need a non-automatic row with an account. Their
                                // values are committed in OtherGridProcessData.
                                if (I.Automatic != "Y" && I.Account > 0)
                                {
                                    if (!Settings.IsPOS || !grid.UsePOS)
                                        grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                    else
                                        grid.GetAmount("Debit", GenBox.DashBoard.Owner, false, 0);

                                    FullHandled = true;
                                }
                                break;

                            case "Credit":
                                if (I.Automatic != "Y" && I.Account > 0)
                                {
                                    if (!Settings.IsPOS || !grid.UsePOS)
                                        grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                    else
                                        grid.GetAmount("Credit", GenBox.DashBoard.Owner, false, 0);

                                    FullHandled = true;
                                }
                                break;
                        }

                        if (key == Key.Enter)
                            FullHandled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            if (UpdateDisplay)
                GenBoxSupport.UpdateDisplay(GenBox);

            return FullHandled;
        }

        /// <summary>
        /// Keeps each line one-sided: entering a debit zeroes the credit, and entering a credit
        /// zeroes the debit. RepositionAccount is set to the line's account, totals are refreshed
        /// even after an error, and the method returns true.
        /// </summary>
        public bool OtherGridProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            FinanceObject I = (FinanceObject)grid.EditObject;

            try
            {
                string s = grid.EditColumn.FieldName;
                switch (s)
                {
                    case "Debit":
                        I.Debit = grid.NumberBox.Amount;
                        I.Credit = 0;
                        GenBox.RepositionAccount = I.Account;
                        break;

                    case "Credit":
                        I.Credit = grid.NumberBox.Amount;
                        I.Debit = 0;
                        GenBox.RepositionAccount = I.Account;
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            GenBoxSupport.UpdateDisplay(GenBox);

            return true;
        }

        public void GetAccount(FinanceObject F, Key key)
        {
            // The picker is seeded with the current account and the pressed key, and limited by
            // the type string "CO". The dialog writes its result and Cancelled flag back into r.
            ReturnValue r = new ReturnValue();

            r.ID = F.Account;
            r.Key = key;
            r.AllowedTypes = "CO";

            // In POS mode on an other-grid with UsePOS, the general selection box is used in
            // account mode; otherwise the account selection dialog opens.
            if (Settings.IsPOS && GenBox.OtherGrid.UsePOS)
            {
                GeneralSelection g = new GeneralSelection();

                r.EntitySelectionBoxType = EntitySelectionBoxType.Account;
                g.RetParams = r;
                g.Owner = GenBox.DashBoard.Owner;
                g.ShowDialog();
            }
            else
            {
                AccountSelection a = new AccountSelection();

                a.RetParams = r;
                a.Owner = GenBox.DashBoard.Owner;
                a.ShowDialog();
            }

            // Only a confirmed choice copies the account's ID, name, Charge (as Expense) and Cash
            // into the line. It also sets RepositionAccount to the chosen account.
            if (r.Cancelled == false)
            {
                F.Account = r.ID;
                F.Name = r.Name;
                F.Expense = r.Charge;
                F.Cash = r.Cash;
                GenBox.RepositionAccount = F.Account;
            }
        }

        /// <summary>
        /// Links a goods row to an account chosen from the types "PSO". A confirmed choice also
        /// sets ManualLink to "Y", marking the link as picked by hand.
        /// </summary>
        public void GetLink(InvetoryObject I, Key key)
        {
            ReturnValue r = new ReturnValue();

            r.ID = I.Account;
            r.Key = key;
            r.AllowedTypes = "PSO";
            AccountSelection a = new AccountSelection();

            a.RetParams = r;
            a.Owner = GenBox.DashBoard.Owner;
            a.ShowDialog();

            if (r.Cancelled == false)
            {
                I.Account = r.ID;
                I.AccountName = r.Name;
                I.ManualLink = "Y";
            }
        }
    }
}
