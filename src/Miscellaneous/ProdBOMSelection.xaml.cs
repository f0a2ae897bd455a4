/*
 * Lets a caller pick one bill of material of a given type for the current location and hands the
 * choice back through RetParams. The caller fills RetParams with the type, the item and optionally
 * a BOM ID before showing the window; Window_Loaded uses them for the caption, the item box and
 * the starting row, and builds the grid through StartGrid, which applies SetFilter. Enter or the
 * Select button copies the current row's ID, name, item and batch, plus the current location, into
 * RetParams and clears Cancelled; Escape or Cancel only closes the window.
 */
using System;
using System.Windows;

namespace Dorleno.Miscellaneous
{
    public partial class ProdBOMSelection : Window
    {
        /// <summary>
        /// Set once Window_Loaded has run, so the item and In Use handlers only filter a grid that
        /// has been started.
        /// </summary>
        private bool Started;
        /// <summary>
        /// Filled by the caller before the window loads: Type, Goods and ID are read on load, and
        /// Select writes ID, Name, Goods, Batch, Location and Cancelled back. Closing without
        /// Select leaves it as the caller set it, Cancelled included.
        /// </summary>
        public ReturnValue RetParams;

        public ProdBOMSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        //---Window Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any type other than R, B or C is shown as Packet, the same labels the BOM list
                // uses.
                Caption.Text = "BoM Type : " + (RetParams.Type == "R" ? "Regular Production" : RetParams.Type == "B" ? "Bundle" : RetParams.Type == "C" ? "Quick Production" : "Packet");
                // The item box starts on the caller's item and is loaded before the grid is built,
                // so when Goods is above 0 the first SetFilter already limits the list to that
                // item.
                Goods.ID = RetParams.Goods;
                Goods.ReadData();

                StartGrid();

                // A caller that passes an existing BOM ID gets the grid moved to that row; this
                // runs after StartGrid, once the grid is started and filtered.
                if (RetParams.ID > 0)
                {
                    ProdBOMSelGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Exp)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Exp, Title);
            }

            Started = true;
            PushFocus();
        }

        //---Data grid start
        public void StartGrid()
        {
            DGridColumn dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.CheckBox, ProdBOMSelGrid)
            {
                Header = "U",
                ToolTip = "In Use",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = (Data) => Data == "Y" ? true : false,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "GNAME",
                Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME"
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                ToolTip = "",
                Footer = "",
                FieldName = "BNAME",
                Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME"
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "Location",
                Footer = "",
                FieldName = "LNAME",
                Function = "ONEX.GETLOCATION(LOCATION) AS LNAME"
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNAME",
                Function = "ONEX.GETGOODSUNITNAME (GOODS, 'N') AS UNAME"
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Rate",
                Footer = "",
                FieldName = "RATE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            dgcGen.Function = "IIF(QUANTITY > 0, AMOUNT / QUANTITY, 0) AS RATE";
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "T",
                Footer = "",
                FieldName = "TYPE",
                Hidden = true
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            // GOODS and BATCH are loaded as hidden integer columns only so Select can return their
            // ids; the visible item and batch columns hold names.
            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "G",
                Footer = "",
                FieldName = "GOODS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "B",
                Footer = "",
                FieldName = "BATCH",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            // Hidden primary key used by RepositionNew on load and read back by Select.
            dgcGen = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(dgcGen);

            ProdBOMSelGrid.BrowseData = new SQLBrowse(ProdBOMSelGrid, ConnectionString.Database, tableName: "ONEX.PRODBOM");
            // Key presses in the grid reach ProcessKey, so Enter and Escape act as Select and
            // Cancel.
            ProdBOMSelGrid.ProcessKey = ProcessKey;
            ProdBOMSelGrid.Start();

            SetFilter();
        }

        //---Get Filter
        public void SetFilter()
        {
            // The requested type is always part of the filter, so only BOMs of that type appear.
            // Type R at location 2, with no item and In Use indeterminate, gives TYPE = 'R' AND
            // LOCATION = 2; ticking In Use adds AND ACTIVE = 'Y'.
            string Where = "TYPE = '" + RetParams.Type + "' AND LOCATION = " + Settings.Location.ToString();
            if (Goods.ID > 0) Where += " AND GOODS = " + Goods.ID.ToString();

            if (Active.IsChecked != null) Where += " AND ACTIVE = '" + (Active.IsChecked.Value ? "Y" : "N") + "'";

            if (string.IsNullOrEmpty(Where)) ProdBOMSelGrid.RemoveWhere(Key: "BOM");
            else ProdBOMSelGrid.AddWhere(Key: "BOM", Where);

            ProdBOMSelGrid.Reset();
        }

        //---Goods
        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            if (Started) SetFilter();
        }

        //---Active
        private void Use_Click(object sender, RoutedEventArgs e)
        {
            if (Started) SetFilter();
        }

        //---Process Key
        public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
        {
            // Returns true only for Enter and Escape, which this method handles itself; any other
            // key returns false and is left to the grid.
            bool Return = false;
            switch (Key)
            {
                case System.Windows.Input.Key.Enter:
                    Select();
                    Return = true;
                    break;
                case System.Windows.Input.Key.Escape:
                    Cancel();
                    Return = true;
                    break;
            }
            return Return;
        }

        //---Select
        private void Select()
        {
            if (this.IsValid())
            {
                if (ProdBOMSelGrid.HasRows())
                {
                    // A row can only be chosen once an item is set in the item box; with Goods.ID
                    // at 0 or below the grid lists the BOMs of every item of this type, and the
                    // user is asked to pick an item first.
                    if (Goods.ID > 0)
                    {
                        try
                        {
                            // All four fields must be present; a missing one throws DataReadError,
                            // which the catch reports while the window stays open.
                            FieldValue Value = ProdBOMSelGrid.GetCurrentFieldValue("ID");
                            if (Value.Present) RetParams.ID = (int)Value.Value;
                            else throw new DorlenoException(ErrorStrings.DataReadError);

                            Value = ProdBOMSelGrid.GetCurrentFieldValue("NAME");
                            if (Value.Present) RetParams.Name = (string)Value.Value;
                            else throw new DorlenoException(ErrorStrings.DataReadError);

                            Value = ProdBOMSelGrid.GetCurrentFieldValue("GOODS");
                            if (Value.Present) RetParams.Goods = (int)Value.Value;
                            else throw new DorlenoException(ErrorStrings.DataReadError);

                            Value = ProdBOMSelGrid.GetCurrentFieldValue("BATCH");
                            if (Value.Present) RetParams.Batch = (int)Value.Value;
                            else throw new DorlenoException(ErrorStrings.DataReadError);

                            // The location comes from Settings rather than the row, which agrees
                            // with the row because the filter limits rows to the current location.
                            // Cancelled is cleared only here, just before closing.
                            RetParams.Location = Settings.Location;
                            RetParams.Cancelled = false;
                            Close();
                        }
                        catch (Exception Exp)
                        {
                            this.Invalidate();
                            ExceptionMessage.ShowError(Exp, Title);
                        }
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Please select an Item first !", "Select", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }

            PushFocus();
        }

        //---Cancel
        private void Cancel()
        {
            // Closes without touching RetParams.
            Close();
        }

        //---PushFocus
        public void PushFocus()
        {
            ProdBOMSelGrid.Focus();
        }

        //---Close
        private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Cancel();
        }

        //---Cancel
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        //---Select
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
    }
}
