/*
 * Lets the user pick one bill of material of a type fixed by the caller and returns it through
 * RetParams. The caller must fill RetParams before the window loads. Window_Loaded reads its Type,
 * Goods and ID to set the caption, preselect the item and, when ID is above 0, position the grid
 * on that BoM. StartGrid sets up a BoM grid with extra hidden GOODS and BATCH columns and hooks
 * ProcessKey so that Enter selects and Escape cancels. The grid is filtered by type, location,
 * item and in-use state. Select copies the current row into RetParams and clears Cancelled before
 * closing, while Cancel closes without touching RetParams.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for ProdBOMSelection.xaml
    /// </summary>

    public partial class ProdBOMSelection : Window
    {
        /// <summary>
        /// Serves as both input and output. Type, Goods and ID are read on load; ID, Name, Goods,
        /// Batch, Location and Cancelled are written by Select. If it is null, Window_Loaded fails
        /// inside its try block and the error is shown.
        /// </summary>
        public ReturnValue RetParams;

        /// <summary>
        /// Stays false until Window_Loaded ends, so item and in-use events raised during setup do
        /// not refilter.
        /// </summary>
        private bool Started = false;

        // Constructor
        public ProdBOMSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        
        // Window Load
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any type other than R, B or C is captioned as Packet, the same mapping the list
                // window uses.
                Caption.Text = "BoM Type : "
                    + (RetParams.Type == "R" ? "Regular Production"
                    : RetParams.Type == "B" ? "Bundle"
                    : RetParams.Type == "C" ? "Quick Production" : "Packet");
                // Preselects the caller's item and loads its display data, so the first SetFilter
                // already restricts the list to that item.
                Goods.ID = RetParams.Goods;
                Goods.ReadData();

                StartGrid();
                // An ID above 0 means the caller already had a BoM. The grid moves to it after
                // StartGrid has applied the filter.
                if (RetParams.ID > 0)
                {
                    ProdBOMSelGrid.RepositionNew($"{RetParams.ID}");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Set even if loading failed, so later events still reach SetFilter.
            Started = true;
            PushFocus();
        }


        // Window Grid Startup

        public void StartGrid()
        {
            // The FieldName strings are the keys Select passes to GetCurrentFieldValue, so they
            // must stay in step with it.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            ProdBOMSelGrid.Columns.Add(Column);

            // Only "Y" shows as checked. Null or any other value shows as unchecked.
            Column = new DGridColumn(DGridColumnType.CheckBox, ProdBOMSelGrid)
            {
                Header = "U",
                ToolTip = "In Use",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = (string x) => x == "Y" ? true : false,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            ProdBOMSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "GNAME",
                Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME"
            };
            ProdBOMSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                ToolTip = "",
                Footer = "",
                FieldName = "BNAME",
                Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME"
            };
            ProdBOMSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "Location",
                Footer = "",
                FieldName = "LNAME",
                Function = "ONEX.GETLOCATION(LOCATION) AS LNAME"
            };
            ProdBOMSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNAME",
                Function = "ONEX.GETGOODSUNITNAME (GOODS, 'N') AS UNAME"
            };
            ProdBOMSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(Column);

            // Derived per row. For example, AMOUNT 90 and QUANTITY 3 give 30, and a QUANTITY of 0
            // or below gives 0.
            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Rate",
                Footer = "",
                FieldName = "RATE",
                Function = "IIF(QUANTITY > 0, AMOUNT / QUANTITY, 0) AS RATE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.String,
                Header = "T",
                Footer = "",
                FieldName = "TYPE",
                Hidden = true
            };
            ProdBOMSelGrid.Columns.Add(Column);

            // GOODS and BATCH are hidden integer columns so Select can return the raw IDs rather
            // than the display names.
            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "G",
                Footer = "",
                FieldName = "GOODS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "B",
                Footer = "",
                FieldName = "BATCH",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(Column);

            // Hidden primary key. RepositionNew in Window_Loaded looks up rows by its text form,
            // and Select returns it.
            Column = new DGridColumn(DGridColumnType.TextBox, ProdBOMSelGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProdBOMSelGrid.Columns.Add(Column);

            ProdBOMSelGrid.BrowseData = new SQLBrowse(ProdBOMSelGrid, ConnectionString.Database, 
                "ONEX.PRODBOM");
            // Hooks the key handler before the grid starts, so Enter and Escape in the grid act as
            // Select and Cancel.
            ProdBOMSelGrid.ProcessKey = ProcessKey;
            ProdBOMSelGrid.Start();
            SetFilter();
        }

        /// <summary>
        /// The type condition is always present and single quotes in Type are doubled. If Type is
        /// null, the ?. operator yields null and the condition becomes TYPE = ''. For example, Type
        /// "B", location 2, no item and Active unchecked give "TYPE = 'B' AND LOCATION = 2 AND
        /// ACTIVE = 'N'".
        /// </summary>
        public void SetFilter()
        {
            string Filter = "";
            string TFilter = "TYPE = '" + RetParams.Type?.Replace("'", "''") + "' AND LOCATION = " + Settings.Location.ToString();
            Filter = TFilter;
            if (Goods.ID > 0)
            {
                TFilter = " AND GOODS = " + Goods.ID.ToString();
                Filter = Filter + TFilter;
            }
            if (Active.IsChecked.HasValue)
            {
                TFilter = " AND ACTIVE = '"
                    + (Active.IsChecked == true ? "Y" : "N") + "'";
                Filter = Filter + TFilter;
            }

            if ((Filter == null) || Filter == "")
            {
                ProdBOMSelGrid.RemoveWhere("BOM", true);
            }
            else
            {
                ProdBOMSelGrid.AddWhere("BOM", Filter);

            }
            ProdBOMSelGrid.Reset();
        }
        #region EventHandlers



        /// <summary>
        /// Refilters only after load, when the chosen item changes.
        /// </summary>
        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                SetFilter();
            }
        }

        /// <summary>
        /// An indeterminate in-use box drops the ACTIVE condition, so the next filter lists both
        /// states.
        /// </summary>
        private void Use_Click(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                SetFilter();
            }
        }


        /// <summary>
        /// Returns true for Enter and Escape after acting on them, and false for every other key.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Result = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Result = true;
                    break;

                case Key.Escape:
                    Cancel();
                    Result = true;
                    break;
            }
            return Result;
        }

        /// <summary>
        /// Needs a valid window, at least one row, and an item chosen in the Goods selector.
        /// Without an item it only shows a warning and keeps the window open.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && ProdBOMSelGrid.HasRows())
            {
                if (Goods.ID > 0)
                {
                    try
                    {
                        FieldValue Reader = ProdBOMSelGrid.GetCurrentFieldValue("ID");
                        if (Reader.Present)
                        {
                            RetParams.ID = (int)Reader.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Reader = ProdBOMSelGrid.GetCurrentFieldValue("NAME");
                        if (Reader.Present)
                        {
                            RetParams.Name = (string)Reader.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Reader = ProdBOMSelGrid.GetCurrentFieldValue("GOODS");
                        if (Reader.Present)
                        {
                            RetParams.Goods = (int)Reader.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Reader = ProdBOMSelGrid.GetCurrentFieldValue("BATCH");
                        if (Reader.Present)
                        {
                            RetParams.Batch = (int)Reader.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // Location comes from Settings rather than the row. SetFilter limits the
                        // rows to that location in any case.
                        RetParams.Location = Settings.Location;

                        // Reached only after all four reads succeed. If a later read throws,
                        // earlier fields such as ID may already be overwritten while Cancelled is
                        // left as it was.
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
                else
                {
                    AlertBox.MessageBoxEx("Please select an Item first !", "Select"
                        , MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            PushFocus();
        }

        // Cancel
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            ProdBOMSelGrid.Focus();
        }

        #endregion

        #region ButtonEvents

        /// <summary>
        /// Mouse handler for the window's own close control. Like Escape and the Cancel button, it
        /// leaves RetParams unchanged.
        /// </summary>
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Focus is pushed again after Select, which already does this itself on each path.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
        #endregion

    }
}
