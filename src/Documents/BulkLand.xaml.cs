/*
 * Merges a document's quantity lines into one row per goods-and-batch pair, works out a per-unit
 * landed cost for each row, and saves selected costs, MRP, purchase price and derived sale rates
 * through a stored procedure. On load, GetRows builds and totals the rows, converts quantities by
 * the batch conversion factor and calls CalculateCost; StartGrid then binds List to LCGrid. Typing
 * an Expense in the grid reruns CalculateCost, and so does spreading a total from the Expenses box
 * over the selected rows. Saving runs asynchronously behind a wait overlay and copies saved values
 * back into each row's source batch.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
namespace Dorleno.Documents
{
    public partial class BulkLand : Window
    {
        /// <summary>
        /// Source document whose MainList supplies the lines merged by GetRows; it must be assigned
        /// before the window loads.
        /// </summary>
        public GenBox GenBox;
        /// <summary>
        /// Holds only DocumentRow objects though typed as object; the grid browses it and every
        /// loop casts back.
        /// </summary>
        public List<object> List;
        /// <summary>
        /// Sum of all row expenses, rebuilt from zero on each CalculateCost and shown in the
        /// Expense footer.
        /// </summary>
        private decimal TotalExpense = 0;
        /// <summary>
        /// Stays false while GetRows first calls CalculateCost, so the footer is not written before
        /// StartGrid has built the columns; it is set after loading even if loading failed.
        /// </summary>
        private bool Started = false;
        public BulkLand()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The landed-cost settings control is enabled only for users holding the
                // price-update permission.
                if (AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate))
                {
                    LCSettings.IsEnabled = true;
                }
                GetRows();
                StartGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            Started = true;
            PushFocus();
        }
        private void PushFocus()
        {
            LCGrid.Focus();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The Selected flag set here decides which rows receive distributed expenses and which
        /// rows are saved.
        /// </summary>
        private void SelectRows(bool selected)
        {
            foreach (DocumentRow R in List)
            {
                R.Selected = selected ? "Y" : "N";
            }
            LCGrid.RefreshGrid();
            PushFocus();
        }
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            SelectRows(true);
        }
        private void Unselect_Click(object sender, RoutedEventArgs e)
        {
            SelectRows(false);
        }
        /// <summary>
        /// Rebuilds List from GenBox.MainList, taking only lines that have goods and a positive
        /// quantity; lines sharing goods ID and batch ID merge into one row, found by a linear
        /// search of the rows built so far.
        /// </summary>
        private void GetRows()
        {
            List = new List<object>();
            foreach (InvetoryObject I in GenBox.MainList)
            {
                if (I.HasGoods && I.quantity > 0)
                {
                    DocumentRow Selected = null;
                    foreach (DocumentRow R in List)
                    {
                        if (R.Goods == I.Goods.ID && R.Batch == I.Goods.Batch.ID)
                        {
                            Selected = R;
                            break;
                        }
                    }
                    if (Selected == null)
                    {
                        Selected = new DocumentRow()
                        {
                            Goods = I.Goods.ID,
                            Batch = I.Goods.Batch.ID,
                            GoodsName = I.Goods.Name,
                            BatchName = I.Goods.Batch.Name,
                            PriceTable = I.Goods.PriceTable,
                            Type = I.Goods.Type,
                            Conversion = I.Goods.Batch.Conversion,
                            Unit = MeasurementUnit.GetUnitName(I.Goods.Unit, false),
                            Replaced = I.Replaced,
                            MRP = I.Goods.Batch.MRP,
                            I = I,
                            Selected = I.Goods.Type == "G" ? "Y" : "N",
                        };
                        List.Add(Selected);
                    }
                    // Paid lines add quantity, amount and discount, with a null amount or discount
                    // counted as zero; free lines add only to Free and so carry no amount.
                    if (I.Free == "N")
                    {
                        Selected.Quantity += I.quantity;
                        Selected.Amount += I.Amount ?? 0;
                        Selected.Discount += I.Discount ?? 0;
                    }
                    else
                    {
                        Selected.Free += I.quantity;
                    }
                    // Tax adds up the valid GST entries of each tax-posted line, so a merged row
                    // carries the tax of all its lines.
                    if (I.TaxPosted() == "Y")
                    {
                        foreach (GSTObject G in I.GSTS)
                        {
                            if (G.Valid)
                            {
                                Selected.Tax += G.Tax;
                            }
                        }
                    }
                }
            }
            // Unit to sale unit qty conversion and rate conversion
            foreach (DocumentRow R in List)
            {
                // For example, 24 units with Conversion 12 become 2; a zero or negative conversion
                // leaves the quantity as it is.
                R.Quantity /= R.Conversion > 0 ? R.Conversion : 1;
                R.Free /= R.Conversion > 0 ? R.Conversion : 1;
                // Price is amount per converted unit, rounded by RateRoundOff, e.g. amount 240
                // over quantity 2 gives 120; rows with only free quantity keep their initial
                // Price.
                if(R.Quantity > 0)
                {
                    R.Price = Rounding.GetRounded(R.Amount / R.Quantity, Settings.Global.RateRoundOff);
                }
            }
            // Serial numbers follow List order, which is the order pairs first appear in MainList.
            int SlNo = 0;
            foreach (DocumentRow R in List)
            {
                R.SlNo = ++SlNo;
            }
            // Costs are filled before the grid exists; Started is still false here, so the footer
            // is left alone.
            CalculateCost();
        }
        /// <summary>
        /// Disables the whole window and shows the message overlay so nothing can be edited and no
        /// second save started while SaveCostAsync runs; StopWait undoes each step.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = System.Windows.Visibility.Visible;
            Wait.StartWait();
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = System.Windows.Visibility.Hidden;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// Columns are added before BrowseData, the key and data callbacks and Start are set; the
        /// switch statements in GridProcessKey and GridProcessData match these FieldName strings,
        /// so renaming one disables its editing.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "No.",
                ToolTip = "Serial Number",
                FieldName = "SlNo",
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.String,
                Header = "Items",
                FieldName = "GoodsName",
                FillGrid = true,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.String,
                Header = "Batch",
                FieldName = "BatchName",
            };
            LCGrid.Columns.Add(C);
            // Check box columns read "Y"/"N" strings, so any other value shows unchecked; mouse
            // clicks are off, and Selected is toggled only from the keyboard in GridProcessKey.
            C = new DGridColumn(DGridColumnType.CheckBox, LCGrid)
            {
                DataType = DGridDataType.String,
                Header = "R",
                ToolTip = "Replacement\nof Damaged Goods",
                FieldName = "Replaced",
                GetBool = new DGridGetBool((string g) => { return g == "Y" ? true : false; }),
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                FieldName = "Unit",
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                FieldName = "Quantity",
                Decimals = Settings.Global.QuantityDecimals,
                FormatString = Settings.Global.QuantityFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Free",
                ToolTip = "Free of Cost",
                FieldName = "Free",
                Decimals = Settings.Global.QuantityDecimals,
                FormatString = Settings.Global.QuantityFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Price",
                FieldName = "Price",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                FieldName = "Amount",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Discount",
                FieldName = "Discount",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            // The header text comes from the configured tax system name.
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = Settings.Global.TaxSystem,
                FieldName = "Tax",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Expenses",
                ToolTip = "Eg. Freight",
                FieldName = "Expense",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, LCGrid)
            {
                Header = "S",
                ToolTip = "Update\nCost [ Landed Cost ]\nor\nDistribute Expenses [ Freight ]",
                Footer = "",
                FieldName = "Selected",
                GetBool = new DGridGetBool((string B) => { return B == "Y" ? true : false; }),
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, LCGrid)
            {
                Header = "U",
                ToolTip = "Updated\nCost [ Landed Cost ]",
                Footer = "",
                FieldName = "Updated",
                GetBool = new DGridGetBool((string B) => { return B == "Y" ? true : false; }),
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "MRP",
                ToolTip = "Maximum Retail Price",
                FieldName = "MRP",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, LCGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Cost",
                ToolTip = "Landed Cost",
                FieldName = "Cost",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LCGrid.Columns.Add(C);
            // The grid browses List itself, so row objects changed elsewhere show after
            // RefreshGrid.
            LCGrid.BrowseData = new BrowseList(LCGrid, List);
            LCGrid.ProcessKey = new DGridProcessKey(GridProcessKey);
            LCGrid.ProcessData = new DGridProcessData(GridProcessData);
            LCGrid.Start();
        }
        /// <summary>
        /// Decides for the current cell whether the key is consumed: Enter, or Space when
        /// DGrid.IsEditKey accepts it, flips Selected; an edit key on Expense, Price, MRP or Cost
        /// opens a number box; Enter is consumed on every column.
        /// </summary>
        public bool GridProcessKey(DGrid grid, Key key)
        {
            bool Handled = false;
            bool Refresh = false;
            DGridColumn Col = grid.ActiveColumns[grid.CurrentColumn];
            DocumentRow R = (DocumentRow)grid.GetCurrentDataObject();
            try
            {
                // Holding either Alt key blocks edit mode so Alt shortcuts reach the window.
                bool DoEdit = DGrid.IsEditKey(key);
                // No edit mode while alt key is pressed
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    DoEdit = false;
                }
                if (!Handled && (DoEdit || key == Key.Enter))
                {
                    switch (Col.FieldName)
                    {
                        case "Selected":
                            if (key == Key.Enter || key == Key.Space)
                            {
                                R.Selected = (R.Selected == "Y" ? "N" : "Y");
                                Refresh = true;
                                Handled = true;
                            }
                            break;
                        case "Expense":
                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                            Handled = true;
                            break;
                        case "Price":
                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                            Handled = true;
                            break;
                        case "MRP":
                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                            Handled = true;
                            break;
                        case "Cost":
                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                            Handled = true;
                            break;
                    }
                    if (key == Key.Enter)
                    {
                        Handled = true;
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            if (Refresh)
            {
                LCGrid.RefreshGrid();
            }
            return Handled;
        }
        /// <summary>
        /// Writes the number box value into the edited row and always returns true; only an Expense
        /// change reruns CalculateCost, so a Cost typed by hand stays until the next Expense edit
        /// or distribution recomputes every cost.
        /// </summary>
        public bool GridProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            DocumentRow O = (DocumentRow)grid.EditObject;
            bool Refresh = false;
            try
            {
                switch(grid.EditColumn.FieldName)
                {
                    case "Expense":
                        O.Expense = grid.NumberBox.Amount;
                        Refresh = true;
                        break;
                    case "Price":
                        O.Price = grid.NumberBox.Amount;
                        break;
                    case "MRP":
                        O.MRP = grid.NumberBox.Amount;
                        break;
                    case "Cost":
                        O.Cost = grid.NumberBox.Amount;
                        break;
                }
            }
            catch(Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            if (Refresh)
            {
                CalculateCost();
            }
            return true;
        }
        /// <summary>
        /// Cost per unit is (Amount − Discount + Tax + Expense) / quantity, where discount, tax,
        /// expense and free quantity count only when their Land setting is on; with all on, amount
        /// 1000, discount 50, tax 90, expense 60 and quantity 8 plus 2 free give 1100 / 10 = 110.
        /// </summary>
        private void CalculateCost()
        {
            TotalExpense = 0;
            foreach (DocumentRow R in List)
            {
                decimal Cost = 0;
                decimal Quantity = R.Quantity + (Settings.LandFOC ? R.Free : 0);
                // A row with no countable quantity gets cost 0 rather than a division by zero.
                if(Quantity > 0)
                {
                    Cost = Rounding.GetRounded(
                        (R.Amount
                        - (Settings.LandDiscount ? R.Discount : 0)
                        + (Settings.LandGST ? R.Tax : 0)
                        + (Settings.LandExpense ? R.Expense : 0)) / Quantity,
                        Settings.Global.RateRoundOff);
                }
                R.Cost = Cost;
                TotalExpense += R.Expense;
                // The footer is rewritten on each pass, so after the loop it shows the full total.
                if (Started)
                {
                    LCGrid.SetFooter("Expense", TotalExpense.ToString(Settings.Global.NumberFormat));
                }
            }
        }
        /// <summary>
        /// Opens the landed-cost settings modally; costs are not recalculated when it closes, so
        /// changed settings apply from the next CalculateCost.
        /// </summary>
        private void LS_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Dorleno.Configuration.LandSettings L = new Dorleno.Configuration.LandSettings();
                L.Owner = this;
                L.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Settings");
            }
            PushFocus();
        }

        /// <summary>
        /// Spreads the Expenses total over selected rows with a positive amount in proportion to
        /// Amount, rounded by RateRoundOff; the last such row takes the remainder so the shares add
        /// up to the total, e.g. 100 over amounts 1, 1, 1 with two-decimal rounding gives 33.33,
        /// 33.33 and 34.34 is wrong, it gives 33.34.
        /// </summary>
        private void Expenses_Leave(object sender, RoutedEventArgs e)
        {
            int Count = 0;
            int Counter = 0;
            decimal SelectedTotal = 0;
            decimal Total = Expenses.Amount;
            // A zero or negative total, or no qualifying rows, leaves every expense and cost
            // unchanged.
            if (Total > 0)
            {
                foreach (DocumentRow R in List)
                {
                    if (R.Amount > 0 && R.Selected == "Y")
                    {
                        SelectedTotal += R.Amount;
                        Count++;
                    }
                }
                if (SelectedTotal > 0)
                {
                    decimal DistributeTotal = Total;
                    foreach (DocumentRow R in List)
                    {
                        // Rows are cleared as they are visited, so rows past the row where the
                        // loop stops keep their earlier expense.
                        R.Expense = 0;
                        if (R.Amount > 0 && R.Selected == "Y")
                        {
                            Counter++;
                            if (Counter < Count)
                            {
                                R.Expense = Rounding.GetRounded((R.Amount * Total) / SelectedTotal, Settings.Global.RateRoundOff);
                                DistributeTotal -= R.Expense;
                                // If rounding pushes the remainder below zero, distribution stops
                                // and the last qualifying row gets no remainder.
                                if (DistributeTotal < 0)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                R.Expense = DistributeTotal;
                                break;
                            }
                        }
                    }
                    CalculateCost();
                    LCGrid.RefreshGrid();
                }
            }
            PushFocus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // The save task is not awaited; its errors are shown inside SaveCostAsync.
                _ = SaveCostAsync();
            }
        }

        /// <summary>
        /// Resets every Updated flag and counts selected rows, then runs UPDATECOST once per saved
        /// row on one connection, reusing one command with its parameters cleared each time.
        /// </summary>
        private async Task<bool> SaveCostAsync()
        {
            int Count = 0;
            int Counter = 0;
            bool Done = false;
            SqlConnection Connection = null;
            StartWait();
            try
            {
                foreach (object O in List)
                {
                    DocumentRow R = (DocumentRow)O;
                    R.Updated = "N";
                    if(R.Selected == "Y")
                    {
                        Count++;
                    }
                }
                string Sql = "EXEC ONEX.UPDATECOST @OPERATOR, @SESSION, @ID, @UCOST, @COST, @UMRP, @MRP, @USALE, @SALE, @UPURCHASE, @PURCHASE, @PCT, @RA, @RB, @RC, @RD; ";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                foreach (object O in List)
                {
                    decimal RA = 0;
                    decimal RB = 0;
                    decimal RC = 0;
                    decimal RD = 0;
                    bool Sales = false;
                    Done = false;
                    DocumentRow R = (DocumentRow)O;
                    if (R.Selected == "Y")
                    {
                        // With a price table and a positive cost, the row is saved only if the
                        // price table yields rates, and rates A to D are then sent with the sale
                        // update on; without either, the row is saved with the sale update off.
                        if (R.PriceTable > 0 && R.Cost > 0)
                        {
                            var IPCT = RatesFromPCT.GetRatesFromPCT(R.PriceTable, R.Cost, R.MRP);
                            if (IPCT.Success)
                            {
                                RA = IPCT.RateA;
                                RB = IPCT.RateB;
                                RC = IPCT.RateC;
                                RD = IPCT.RateD;
                                Sales = true;
                                Done = true;
                            }
                        }
                        else
                        {
                            Done = true;
                        }
                        if (Done)
                        {
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@ID", R.Batch);
                            // Cost is flagged for update only when positive; MRP and purchase
                            // price are flagged only when positive and their Land setting is on.
                            Command.Parameters.AddWithValue("@UCOST", R.Cost > 0 ? "Y" : "N");
                            Command.Parameters.AddWithValue("@COST", R.Cost);
                            if (R.MRP > 0)
                            {
                                Command.Parameters.AddWithValue("@UMRP", Settings.LandMrp ? "Y" : "N");
                            }
                            else
                            {
                                Command.Parameters.AddWithValue("@UMRP", "N");
                            }
                            Command.Parameters.AddWithValue("@MRP", R.MRP);
                            Command.Parameters.AddWithValue("@USALE", Sales ? "Y" : "N");
                            // The sale value sent is rate A.
                            Command.Parameters.AddWithValue("@SALE", RA);
                            if (R.Price > 0)
                            {
                                Command.Parameters.AddWithValue("@UPURCHASE", Settings.LandPurchase ? "Y" : "N");
                            }
                            else
                            {
                                Command.Parameters.AddWithValue("@UPURCHASE", "N");
                            }
                            Command.Parameters.AddWithValue("@PURCHASE", R.Price);
                            Command.Parameters.AddWithValue("@PCT", R.PriceTable);
                            Command.Parameters.AddWithValue("@RA", RA);
                            Command.Parameters.AddWithValue("@RB", RB);
                            Command.Parameters.AddWithValue("@RC", RC);
                            Command.Parameters.AddWithValue("@RD", RD);
                            await Command.ExecuteNonQueryAsync();
                            R.Updated = "Y";
                            Counter++;
                            // After each successful call the in-memory batch takes the new cost,
                            // the MRP when LandMrp is on, and the rates when sale rates were
                            // computed.
                            R.I.Goods.Batch.CostRate = R.Cost;
                            if (Settings.LandMrp)
                            {
                                R.I.Goods.Batch.MRP = R.MRP;
                            }
                            if (Sales)
                            {
                                R.I.Goods.Batch.RateA = RA;
                                R.I.Goods.Batch.RateB = RB;
                                R.I.Goods.Batch.RateC = RC;
                                R.I.Goods.Batch.RateD = RD;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // An exception ends the loop; rows already saved keep Updated "Y" and are counted
                // in the message.
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed and the window
                // re-enabled either way.
                ConnectionString.CloseConnection(Connection);
                StopWait();
                LCGrid.RefreshGrid();
            }
            // Reports saved rows over selected rows, e.g. "3 / 5" when two selected rows were
            // skipped.
            _ = AlertBox.MessageBoxEx("Saved\n" + Counter + " / " + Count + " selected Cost price(s).", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            PushFocus();
            return Done;
        }
    }
}
