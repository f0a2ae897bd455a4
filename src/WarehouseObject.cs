/*
 * Models one editable row of a warehouse receipt, put-away or picking grid, and holds the static
 * routines that drive that grid. StartGrid builds the columns for the transaction type and
 * attaches GridProcessKey and ProcessData. GridProcessKey decides, per key and column, whether to
 * open an editor or call back into the parent window, and ProcessData writes the edited value back
 * to the row. Quantities are kept in base units in public fields and shown divided by Conversion.
 * Before saving, Validate prunes and checks the list and GetTable turns it into a DataTable, while
 * MarkDifference and ReNumber keep flags and serial numbers current after edits.
 */
namespace Dorleno
{
    public class WarehouseObject
    {
        /// <summary>
        /// Serial number shown in the No. column. ReNumber rewrites it as 1..n in list order, so it
        /// is not a stable identity.
        /// </summary>
        public int SNO
        { get; set; }

        /// <summary>
        /// Set to "Y" when the goods keep batches. IsBatch and the B checkbox column compare
        /// against "Y" exactly, so any other value means no.
        /// </summary>
        public string HasBatch { get; set; } = "N";

        public string GoodsName { get; set; } = "";

        public int GoodsId { get; set; }

        public int BatchId { get; set; }

        public string BatchNumber { get; set; } = "";

        /// <summary>
        /// Replacement batch number entered on receipts. MarkDifference compares it with
        /// BatchNumber, and an empty string means no change was asked for.
        /// </summary>
        public string NewBatchNumber { get; set; } = "";

        public string BatchNumberChanged { get; set; } = "N";

        public DateTime? Expiry { get; set; }

        public decimal MRP { get; set; }

        /// <summary>
        /// GetTable writes NewExpiry and NewMRP, not Expiry and MRP. A NewMRP of 0 means none was
        /// entered.
        /// </summary>
        public DateTime? NewExpiry { get; set; }

        public decimal NewMRP { get; set; }

        /// <summary>
        /// The three Changed flags are "Y"/"N" strings that MarkDifference recomputes from scratch,
        /// so a value set by hand lasts only until the next edit.
        /// </summary>
        public string EXPChanged { get; set; } = "N";

        public string MRPChanged { get; set; } = "N";

        public decimal Boxes { get; set; }

        /// <summary>
        /// Quantity in one box, in base units. The BQuantity property divides it by Conversion for
        /// display.
        /// </summary>
        public decimal bquantity;

        /// <summary>
        /// The getter returns null for a row without goods, so the cell shows blank. Otherwise it
        /// converts base units to the goods unit, treating a Conversion of 0 or less as 1:
        /// bquantity 24 with Conversion 12 shows 2. The setter stores the value as given into
        /// bquantity.
        /// </summary>
        public decimal? BQuantity
        {
            get { return HasGoods() ? bquantity / ((Conversion > 0) ? Conversion : 1) : null; }
            set { bquantity = value.Value; }
        }

        /// <summary>
        /// Ordered quantity in base units. Validate, ProcessData and GetTable all work on this
        /// field rather than on the converted property.
        /// </summary>
        public decimal quantity;

        public decimal? Quantity
        {
            get { return HasGoods() ? quantity / ((Conversion > 0) ? Conversion : 1) : null; }
            set { quantity = value.Value; }
        }

        /// <summary>
        /// Factor from base units to the displayed unit. Every getter and ProcessData treat a value
        /// of 0 or less as 1.
        /// </summary>
        public decimal Conversion { get; set; }

        public string Unit { get; set; } = "";

        /// <summary>
        /// Amount already put away or picked, in base units. Quantity may not be lowered below it,
        /// and a row with a nonzero value cannot be cleared or given another item.
        /// </summary>
        public decimal delivered;

        public decimal? Delivered
        {
            get { return HasGoods() ? delivered / ((Conversion > 0) ? Conversion : 1) : null; }
            set { delivered = value.Value; }
        }

        public string Description { get; set; } = "";

        public int Decimals { get; set; }

        public string Type { get; set; } = "";

        public int UnitId { get; set; }

        public int PCT { get; set; }

        public int MainTax { get; set; }

        public string BatchMethod { get; set; } = "";

        /// <summary>
        /// Clears the row back to an empty line. Conversion is left as it was, but with GoodsId at
        /// 0 the quantity properties return null anyway.
        /// </summary>
        public void Reset()
        {
            SNO = 0;

            GoodsId = 0;
            HasBatch = "N";

            GoodsName = "";
            BatchId = 0;
            BatchNumber = "";
            Expiry = null;
            MRP = 0;

            NewBatchNumber = "";
            BatchNumberChanged = "N";

            NewExpiry = null;
            EXPChanged = "N";

            NewMRP = 0;
            MRPChanged = "N";

            Boxes = 0;
            bquantity = 0;

            Unit = "";
            quantity = 0;
            delivered = 0;
            Description = "";

            Decimals = 0;
            Type = "";

            UnitId = 0;
            PCT = 0;
            MainTax = 0;

            BatchMethod = "";
        }

        /// <summary>
        /// A row counts as real only when GoodsId is positive. Rows that fail this are the ones
        /// RemoveInvalidRows drops.
        /// </summary>
        public bool HasGoods()
        {
            return GoodsId > 0;
        }

        public bool IsBatch()
        {
            return HasGoods() && HasBatch == "Y";
        }

        /// <summary>
        /// Quantity editing needs both goods and a chosen batch, so the Boxes, BQuantity and
        /// Quantity cells stay closed until BatchId is set.
        /// </summary>
        public bool HasGoodsBatch()
        {
            if (GoodsId > 0 && BatchId > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Column the grid is moved to on start and when a row is appended by Down. It is also the
        /// only column where Delete clears a row.
        /// </summary>
        public static string StartColumn = "GoodsName";

        /// <summary>
        /// Appends a blank row and renumbers, so the new row's SNO equals the new count.
        /// </summary>
        public static WarehouseObject AddObject(List<object> list)
        {
            WarehouseObject transProduct = new() { };

            list.Add(transProduct);
            ReNumber(list);

            return transProduct;
        }

        /// <summary>
        /// Every item is cast to WarehouseObject, so the list must hold only these rows or the cast
        /// throws. Afterwards SNO runs 1, 2, 3 in list order.
        /// </summary>
        public static void ReNumber(List<object> list)
        {
            int Count = 0;
            for (int Row = 0; Row < list.Count; Row++)
            {
                ((WarehouseObject)list[Row]).SNO = ++Count;
            }
        }

        /// <summary>
        /// Inserts the blank row at the grid's current row index, pushing the current row and those
        /// below it down one place.
        /// </summary>
        public static WarehouseObject InsertObject(DGrid browser, List<object> list)
        {
            WarehouseObject transProduct = new() { };

            list.Insert(((BrowseList)browser.BrowseData).CurrentRow, transProduct);

            ReNumber(list);

            return transProduct;
        }

        /// <summary>
        /// Returns true as soon as one row has goods. An empty or all-blank list returns false.
        /// </summary>
        public static bool HasValidRows(List<object> list)
        {
            for (int Row = 0; Row < list.Count; Row++)
            {
                if (((WarehouseObject)list[Row]).HasGoods())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks backwards so that removing a row does not shift the index of rows still to be
        /// checked.
        /// </summary>
        public static void RemoveInvalidRows(List<object> list)
        {
            for (int Row = list.Count - 1; Row >= 0; Row--)
            {
                if (!((WarehouseObject)list[Row]).HasGoods())
                {
                    list.Remove(list[Row]);
                }
            }
        }

        /// <summary>
        /// Changes the list even when it fails: blank rows are removed and, if none remain, one
        /// blank row is added back so the grid still has a line to edit. The checks run as separate
        /// passes in a fixed order, so a missing batch is reported before a missing quantity even
        /// when it sits on a later row. Any failure is shown under title and returns false instead
        /// of propagating.
        /// </summary>
        public static bool Validate(List<object> list, string title)
        {
            bool Result = false;
            string ErrorMessage;

            try
            {
                RemoveInvalidRows(list);

                ReNumber(list);

                if (list.Count == 0)
                {
                    AddObject(list);

                    ReNumber(list);

                    throw new DorlenoException("No valid rows !");
                }

                foreach (WarehouseObject Record in list)
                {
                    if (Record.BatchId == 0)
                    {
                        ErrorMessage = "Missing " + Settings.BatchCaption + "(s) !\nPlease select or create a new " + Settings.BatchCaption + "(s).";
                        throw new DorlenoException(ErrorMessage);
                    }
                }

                foreach (WarehouseObject Record in list)
                {
                    if (Record.quantity == 0)
                    {
                        throw new DorlenoException("Quantity is Missing !");
                    }
                }

                foreach (WarehouseObject Record in list)
                {
                    // Compares raw base-unit fields, so Conversion plays no part in this check.
                    if (Record.quantity < Record.delivered)
                    {
                        throw new DorlenoException("Quantity is less than Put or Picked !");
                    }
                }

                // Pairwise check of each row against every later row. Two rows with the same goods
                // and batch fail and are named by their serial numbers, which are current because
                // ReNumber ran above: with rows 2 and 4 matching, the message names rows 2 and 4.
                for (int Row = 0; Row < list.Count; Row++)
                {
                    WarehouseObject Record1 = (WarehouseObject)list[Row];

                    for (int Col = Row + 1; Col < list.Count; Col++)
                    {
                        WarehouseObject Record2 = (WarehouseObject)list[Col];

                        if (Record1.GoodsId == Record2.GoodsId && Record1.BatchId == Record2.BatchId)
                        {
                            throw new DorlenoException("Rows " + Record1.SNO.ToString() + " and " + Record2.SNO.ToString() + ",\ncan not select the same item again !");
                        }
                    }
                }

                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;

                ExceptionMessage.ShowError(ex, title);
            }

            return Result;
        }

        /// <summary>
        /// Flags are cleared first and then set only for rows with goods, so a blank row always
        /// ends with all three at "N". A new value counts as a change only when it was supplied: a
        /// non-empty batch number, an MRP above 0, or any expiry. A new expiry against a missing
        /// old expiry also counts as changed.
        /// </summary>
        public static void MarkDifference(List<object> list)
        {
            foreach (WarehouseObject Record in list)
            {
                Record.BatchNumberChanged = "N";
                Record.MRPChanged = "N";
                Record.EXPChanged = "N";

                if (Record.HasGoods())
                {
                    if (!string.IsNullOrEmpty(Record.NewBatchNumber) && Record.BatchNumber != Record.NewBatchNumber)
                    {
                        Record.BatchNumberChanged = "Y";
                    }

                    if (Record.NewMRP > 0 && Record.MRP != Record.NewMRP)
                    {
                        Record.MRPChanged = "Y";
                    }

                    if (Record.NewExpiry.HasValue)
                    {
                        if (!Record.Expiry.HasValue || Record.Expiry.Value != Record.NewExpiry.Value)
                        {
                            Record.EXPChanged = "Y";
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The column set depends on whtType. Receipt adds Boxes, Box Quantity and the three New
        /// columns; PutAway and Picking add a Delivered column headed Put or Picked. When isview is
        /// true the key and data handlers are not attached, so none of this class's editing logic
        /// runs for the grid.
        /// </summary>
        public static void StartGrid(DGrid grid, List<object> list, WHTTypes whtType, bool isview)
        {
            DGridColumn Column;

            Column = new(DGridColumnType.TextBox, grid)
            {
                DataType = DGridDataType.Integer,
                Header = "No.",
                ToolTip = "Serial Number",
                FieldName = "SNO",
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
            };

            grid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, grid)
            {
                DataType = DGridDataType.String,
                Header = "Items",
                FieldName = "GoodsName",
                FillGrid = true,
            };

            grid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, grid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                FieldName = "Unit",
            };

            grid.Columns.Add(Column);

            Column = new(DGridColumnType.CheckBox, grid)
            {
                DataType = DGridDataType.String,
                Header = "B",
                ToolTip = Settings.BatchCaption + " Maintained",
                FieldName = "HasBatch",
                GetBool = g => { return g == "Y" ? true : false; },
                AllowMouseClick = false,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
            };

            grid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, grid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                FieldName = "BatchNumber",
            };

            grid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, grid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Expiry",
                ToolTip = "Date of Expiry",
                FieldName = "Expiry",
            };

            // Month-year and year-month settings get fixed patterns, and any other setting falls
            // back to the country date format. The same switch is repeated for the New Expiry
            // column.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    {
                        Column.FormatString = "MM-yyyy";
                        break;
                    }

                case DateFormat.YearMonth:
                    {
                        Column.FormatString = "yyyy-MM";
                        break;
                    }

                default:
                    {
                        Column.FormatString = Settings.Country.DateFormat;
                        break;
                    }
            }

            grid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, grid)
            {
                DataType = DGridDataType.Decimal,
                Header = "M.R.P.",
                ToolTip = "Maximum Retail Price",
                FieldName = "MRP",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
            };

            grid.Columns.Add(Column);

            if (whtType == WHTTypes.Receipt)
            {
                Column = new(DGridColumnType.TextBox, grid)
                {
                    DataType = DGridDataType.Decimal,
                    Header = "Boxes",
                    ToolTip = "Number of Boxes",
                    FieldName = "Boxes",
                    Decimals = 0,
                    FormatString = "F0",
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                };

                grid.Columns.Add(Column);

                Column = new(DGridColumnType.TextBox, grid)
                {
                    DataType = DGridDataType.Decimal,
                    Header = "Box Quantity",
                    ToolTip = "Quantity in a Box",
                    FieldName = "BQuantity",
                    Decimals = Settings.Global.QuantityDecimals,
                    FormatString = Settings.Global.QuantityFormat,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                };

                grid.Columns.Add(Column);
            }

            Column = new(DGridColumnType.TextBox, grid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                FieldName = "Quantity",
                Decimals = Settings.Global.QuantityDecimals,
                FormatString = Settings.Global.QuantityFormat,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
            };

            grid.Columns.Add(Column);

            if (whtType == WHTTypes.PutAway || whtType == WHTTypes.Picking)
            {
                Column = new(DGridColumnType.TextBox, grid)
                {
                    DataType = DGridDataType.Decimal,
                    Header = whtType == WHTTypes.PutAway ? "Put" : "Picked",
                    FieldName = "Delivered",
                    Decimals = Settings.Global.QuantityDecimals,
                    FormatString = Settings.Global.QuantityFormat,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                };

                grid.Columns.Add(Column);
            }

            Column = new(DGridColumnType.TextBox, grid)
            {
                DataType = DGridDataType.String,
                Header = "Description",
                FieldName = "Description",
            };

            grid.Columns.Add(Column);

            if (whtType == WHTTypes.Receipt)
            {
                Column = new(DGridColumnType.TextBox, grid)
                {
                    DataType = DGridDataType.String,
                    Header = "New " + Settings.BatchCaption,
                    ToolTip = "New " + Settings.BatchCaption,
                    FieldName = "NewBatchNumber",
                };

                grid.Columns.Add(Column);

                Column = new(DGridColumnType.TextBox, grid)
                {
                    DataType = DGridDataType.DateTime,
                    Header = "New Expiry",
                    ToolTip = "New Date of Expiry",
                    FieldName = "NewExpiry",
                };

                switch (Settings.Global.DateFormat)
                {
                    case DateFormat.MonthYear:
                        {
                            Column.FormatString = "MM-yyyy";
                            break;
                        }

                    case DateFormat.YearMonth:
                        {
                            Column.FormatString = "yyyy-MM";
                            break;
                        }

                    default:
                        {
                            Column.FormatString = Settings.Country.DateFormat;
                            break;
                        }
                }

                grid.Columns.Add(Column);

                Column = new(DGridColumnType.TextBox, grid)
                {
                    DataType = DGridDataType.Decimal,
                    Header = "New M.R.P.",
                    ToolTip = "New Maximum Retail Price",
                    FieldName = "NewMRP",
                    Decimals = Settings.Global.Decimals,
                    FormatString = Settings.Global.NumberFormat,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                };

                grid.Columns.Add(Column);
            }

            // The handlers read rows back through BrowseData.List, so this wrapper is the link
            // between grid edits and the list.
            grid.BrowseData = new BrowseList(grid, list);
            if (!isview)
            {
                grid.ProcessKey = (DGridProcessKey)GridProcessKey;
                grid.ProcessData = (DGridProcessData)ProcessData;
            }
            grid.Start();

            grid.SetToColumnName(StartColumn);

            grid.RefreshGrid();
        }

        /// <summary>
        /// Marks a zero rate as null. It only ever sets IsNull to true and leaves it unchanged for
        /// a non-zero rate, so the caller must start it at false.
        /// </summary>
        public static void CoerceDecimal(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == 0)
            {
                IsNull = true;
            }
        }

        /// <summary>
        /// Handles one key for the current cell and returns true when the key was consumed. Escape
        /// and Delete are handled first. Up and Enter do nothing there, and Down on the last row
        /// appends a row. Any remaining edit key, or Enter, is then routed by column name. Errors
        /// are shown and swallowed, and when IsChanged is set the list is renumbered, its flags are
        /// recomputed and the grid is redrawn.
        /// </summary>
        public static bool GridProcessKey(DGrid grid, System.Windows.Input.Key key)
        {
            bool Handled = false, IsChanged = false;

            DGridColumn Column = grid.ActiveColumns[grid.CurrentColumn];

            WarehouseObject RowObject = (WarehouseObject)grid.GetCurrentDataObject();

            // The parent window is cast to NewEditWHTransaction without a check, so this handler
            // works only inside that window.
            Goods.NewEditWHTransaction Parent = ((Goods.NewEditWHTransaction)grid.ParentWindow);

            try
            {
                bool IsEditKey = DGrid.IsEditKey(key);

                // Holding either Alt key turns an edit key into a non-edit key, so Alt shortcuts
                // never start editing.
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt))
                {
                    IsEditKey = false;
                }

                switch (key)
                {
                    case System.Windows.Input.Key.Escape:
                        {
                            Parent.BarToggle();

                            Handled = true;

                            break;
                        }

                    case System.Windows.Input.Key.Delete:
                        {
                            // Delete clears a row only on the item column, and only when nothing
                            // has been delivered against it; otherwise a warning is shown. Either
                            // way the key is consumed and a refresh follows.
                            if (Column.FieldName == StartColumn)
                            {
                                if (RowObject.delivered == 0)
                                {
                                    RowObject.Reset();
                                }
                                else
                                {
                                    AlertBox.MessageBoxEx("Can not delete\n" + RowObject.SNO + ". " + RowObject.GoodsName + "\nPicked or Put is not zero !", "Delete", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                                }

                                IsChanged = true;
                                Handled = true;
                            }

                            break;
                        }

                    case System.Windows.Input.Key.Up:
                        {
                            if (((BrowseList)grid.BrowseData).IsFirstRow)
                            {
                                break;
                            };

                            break;
                        }

                    case System.Windows.Input.Key.Down:
                        {
                            // Moving down from the last row grows the list by one blank row.
                            // Handled stays false, which leaves the move itself to the grid.
                            if (((BrowseList)grid.BrowseData).IsLastRow)
                            {
                                AddObject(((BrowseList)grid.BrowseData).List);

                                grid.SetToColumnName(StartColumn);

                                IsChanged = true;
                            }

                            break;
                        }

                    case System.Windows.Input.Key.Enter:
                        {
                            break;
                        }
                }

                if (!Handled)
                {
                    if (IsEditKey || key == System.Windows.Input.Key.Enter)
                    {
                        switch (Column.FieldName)
                        {
                            case "GoodsName":
                                {
                                    // With the barcode bar enabled, typed characters are collected
                                    // into Parent.GoodsCode. The first character clears the
                                    // buffer, starts the timer and sets BarcodeStarted so later
                                    // characters append. Enter, or a disabled bar, opens goods
                                    // selection instead, passing 0 for Enter and the key
                                    // otherwise.
                                    if (IsEditKey && Parent.BarEnabled)
                                    {
                                        string chr = DGrid.GetKeyChar(key);

                                        if (!Parent.BarcodeStarted)
                                        {
                                            Parent.GoodsCode = "";
                                            Parent.BarcodeTimer.Start();
                                            Parent.BarcodeStarted = true;
                                        }

                                        Parent.GoodsCode += chr;

                                        Parent.BarcodeReader.Text = Parent.GoodsCode;
                                    }
                                    else
                                    {
                                        if (RowObject.delivered == 0)
                                        {
                                            Parent.GetGoods((key == System.Windows.Input.Key.Enter) ? 0 : key);
                                        }
                                        else
                                        {
                                            // Changing the item on a row with delivered stock
                                            // throws. The catch below shows the error, and Handled
                                            // stays false because the throw skips the assignment.
                                            throw new DorlenoException($"Row Number : {RowObject.SNO}\nCan not select another Item here.\nPut or Picked is greater than zero !");
                                        }
                                    }

                                    Handled = true;

                                    break;
                                }

                            case "BatchNumber":
                                {
                                    if (RowObject.IsBatch())
                                    {
                                        Parent.SelectBatch();
                                        Handled = true;
                                    }
                                    break;
                                }

                            case "NewBatchNumber":
                                {
                                    if (RowObject.IsBatch())
                                    {
                                        grid.SetEditMode(DGridEditBoxType.TextBox);

                                        Handled = true;
                                    }
                                    break;
                                }

                            case "Boxes":
                                {
                                    if (RowObject.HasGoodsBatch())
                                    {
                                        // Boxes are edited with 0 decimals, while the quantity
                                        // columns use the row's own Decimals.
                                        grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 0, key);
                                        Handled = true;
                                    }
                                    break;
                                }

                            case "BQuantity":
                                {
                                    if (RowObject.HasGoodsBatch())
                                    {
                                        grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, RowObject.Decimals, key);
                                        Handled = true;
                                    }
                                    break;
                                }

                            case "Quantity":
                                {
                                    if (RowObject.HasGoodsBatch())
                                    {
                                        grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, RowObject.Decimals, key);
                                        Handled = true;
                                    }
                                    break;
                                }

                            case "Description":
                                {
                                    if (RowObject.HasGoods())
                                    {
                                        grid.SetEditMode(DGridEditBoxType.TextBox);

                                        Handled = true;
                                    }
                                    break;
                                }

                            case "NewExpiry":
                                {
                                    if (RowObject.HasGoods())
                                    {
                                        Parent.GetExpiry(RowObject);

                                        Handled = true;
                                    }
                                    break;
                                }

                            case "NewMRP":
                                {
                                    if (RowObject.HasGoods())
                                    {
                                        grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);

                                        Handled = true;
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            if (IsChanged)
            {
                ReNumber(((BrowseList)grid.BrowseData).List);
                MarkDifference(((BrowseList)grid.BrowseData).List);
                grid.RefreshGrid();
            }

            return Handled;
        }

        /// <summary>
        /// Commits the value from the grid's active editor to the row being edited. Text fields are
        /// trimmed and cut to a maximum length. Quantity entries are converted from the goods unit
        /// to base units and rounded, and a result below delivered is rejected without changing the
        /// row. Differences are marked and the grid refreshed even after an error, and true is
        /// returned in every case.
        /// </summary>
        public static bool ProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            int Boxes = 0;
            decimal BQuantity = 0, Quantity = 0;

            WarehouseObject RowObject = (WarehouseObject)grid.EditObject;

            try
            {
                switch (grid.EditColumn.FieldName)
                {
                    case "NewBatchNumber":
                        {
                            RowObject.NewBatchNumber = grid.TextBox.Text.Trim();

                            if (RowObject.NewBatchNumber.Length > 30)
                            {
                                RowObject.NewBatchNumber = RowObject.NewBatchNumber[..30];
                            }

                            break;
                        }

                    case "Description":
                        {
                            RowObject.Description = grid.TextBox.Text.Trim();

                            if (RowObject.Description.Length > 50)
                            {
                                RowObject.Description = RowObject.Description[..50];
                            }

                            break;
                        }

                    case "Boxes":
                        {
                            // The cast drops any fractional part toward zero. When both Boxes and
                            // the stored box quantity are positive, quantity becomes their
                            // product: 3 boxes of 24 give 72. Otherwise the existing quantity is
                            // kept and only Boxes changes.
                            Boxes = (int)grid.NumberBox.Amount;

                            Quantity = RowObject.quantity;

                            if (Boxes > 0 && RowObject.bquantity > 0)
                            {
                                Quantity = Boxes * RowObject.bquantity;

                                Quantity = Rounding.GetRounded(Quantity, RoundedFormats.Quantity);
                            }

                            // The check uses the new quantity, so with 80 already delivered, 3
                            // boxes of 24 (72) is refused and Boxes stays as it was.
                            if (RowObject.delivered == 0 || Quantity >= RowObject.delivered)
                            {

                                RowObject.Boxes = Boxes;

                                RowObject.quantity = Quantity;
                            }
                            else
                            {
                                throw new DorlenoException("Quantity\ncan not be less than Put or Picked !");
                            }
                            break;
                        }

                    case "BQuantity":
                        {
                            // The entered amount is in the goods unit: 2 with Conversion 12 stores
                            // 24 base units, and a Conversion of 0 or less counts as 1.
                            BQuantity = grid.NumberBox.Amount * ((RowObject.Conversion > 0) ? RowObject.Conversion : 1);

                            BQuantity = Rounding.GetRounded(BQuantity, RoundedFormats.Quantity);

                            Quantity = RowObject.quantity;

                            // When Boxes is set, quantity follows as Boxes times the new box
                            // quantity. With Boxes at 0, quantity is left alone.
                            if (BQuantity > 0 && RowObject.Boxes > 0)
                            {
                                Quantity = RowObject.Boxes * BQuantity;

                                Quantity = Rounding.GetRounded(Quantity, RoundedFormats.Quantity);
                            }

                            if (RowObject.delivered == 0 || Quantity >= RowObject.delivered)
                            {
                                RowObject.bquantity = BQuantity;

                                RowObject.quantity = Quantity;
                            }
                            else
                            {
                                throw new DorlenoException("Quantity\ncan not be less than Put or Picked !");
                            }
                            break;
                        }

                    case "Quantity":
                        {
                            Quantity = grid.NumberBox.Amount * ((RowObject.Conversion > 0) ? RowObject.Conversion : 1);

                            Quantity = Rounding.GetRounded(Quantity, RoundedFormats.Quantity);

                            if (RowObject.delivered == 0 || Quantity >= RowObject.delivered)
                            {
                                // Entering a quantity directly clears the box quantity, so later
                                // Boxes edits no longer multiply into quantity until a box
                                // quantity is entered again.
                                RowObject.bquantity = 0;

                                RowObject.quantity = Quantity;
                            }
                            else
                            {
                                throw new DorlenoException("Quantity\ncan not be less than Put or Picked !");
                            }
                            break;
                        }

                    case "NewMRP":
                        {
                            // Stored as entered, without unit conversion. MarkDifference treats 0
                            // as no new MRP.
                            RowObject.NewMRP = grid.NumberBox.Amount;

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            MarkDifference(((BrowseList)grid.BrowseData).List);
            grid.RefreshGrid();

            return true;
        }

        /// <summary>
        /// Builds rows on the schema from WarehouseSQL.GetWarehouseTable, in list order. It writes
        /// the new expiry and MRP rather than the originals, writes a missing expiry as DBNull, and
        /// writes quantities in raw base units rather than the converted properties.
        /// </summary>
        public static System.Data.DataTable GetTable(List<object> list)
        {
            System.Data.DataTable Table = WarehouseSQL.GetWarehouseTable();

            for (int Row = 0; Row < list.Count; Row++)
            {
                WarehouseObject Record = (WarehouseObject)list[Row];

                System.Data.DataRow Row1 = Table.NewRow();

                Row1["SNO"] = Record.SNO;
                Row1["GOODS"] = Record.GoodsId;
                Row1["BATCH"] = Record.BatchId;
                Row1["EXPIRY"] = (Record.NewExpiry.HasValue ? (object)Record.NewExpiry.Value : DBNull.Value);
                Row1["MRP"] = Record.NewMRP;
                Row1["BOXES"] = Record.Boxes;
                Row1["BQUANTITY"] = Record.bquantity;
                Row1["QUANTITY"] = Record.quantity;
                Row1["DELIVERED"] = Record.delivered;
                Row1["DESCRIPTION"] = Record.Description;

                Table.Rows.Add(Row1);
            }

            return Table;
        }
    }
}
