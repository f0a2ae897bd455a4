/*
 * Shows the bills of material for the current location in a DGrid that reads ONEX.PRODBOM, and
 * lets the user add, edit, delete and open the items or machines of the selected one.
 * Window_Loaded builds the columns, starts the grid and applies the first filter through
 * StartGrid, then sets Started so the type, item and In Use controls re-run SetFilter from then
 * on. Each action reads the current row through GetCurrentFieldValue, passes the values to a modal
 * dialog in an IOParams object, and afterwards repositions or refreshes the grid. Deletion calls
 * the ONEX.DELETEBOM procedure directly over a SQL connection.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Dorleno.Miscellaneous
{
    public partial class ProdBOM : Window
    {
        /// <summary>
        /// False until Window_Loaded has run, so a selection change raised before or during loading
        /// does not filter a grid that StartGrid has not set up yet.
        /// </summary>
        private bool Started;
        /// <summary>
        /// ID of the last BOM created through New_Click, taken from the dialog's Params.ID; only
        /// New_Click in this class sets it.
        /// </summary>
        public int LastID;
        /// <summary>
        /// Type codes indexed by BoMType.SelectedIndex, in the same order as the combo box items:
        /// index 0 is All and its empty string is never used because SetFilter only adds a type
        /// condition above index 0, while indexes 1 to 4 give R, B, C and P.
        /// </summary>
        private List<string> BTypes = new List<string>() { "", "R", "B", "C", "P" };

        public ProdBOM()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        //---Window Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception Exp)
            {
                // If building the grid fails, the window is marked with Invalidate before the
                // error is shown; every action handler starts with an IsValid check, and Started
                // is still set afterwards.
                this.Invalidate();
                ExceptionMessage.ShowError(Exp, Title);
            }

            PushFocus();
            Started = true;
        }

        //---Data grid start
        public void StartGrid()
        {
            DGridColumn dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            BOMGrid.Columns.Add(dgcGen);

            // The type code is turned into a label in SQL: R, B and C get their own names and
            // every other value, P included, shows as Packet. The raw code is loaded separately in
            // the hidden TYPE column.
            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "",
                Footer = "",
                FieldName = "IIF(TYPE = 'R', 'Regular Production', IIF(TYPE = 'B', 'Bundle', IIF(TYPE = 'C', 'Quick Production', 'Packet'))) AS BOMTYPE"
            };
            BOMGrid.Columns.Add(dgcGen);

            // GetBool turns the stored 'Y' into a ticked box and any other value, including 'N',
            // into an empty one.
            dgcGen = new DGridColumn(DGridColumnType.CheckBox, BOMGrid)
            {
                Header = "U",
                ToolTip = "In Use",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = (Data) => Data == "Y" ? true : false,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            BOMGrid.Columns.Add(dgcGen);

            // Item, batch, location and unit names are computed per row by the ONEX functions
            // given in Function, from the GOODS, BATCH and LOCATION ids; the aliases GNAME, BNAME,
            // LNAME and UNAME are the names the action handlers read back.
            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "GNAME",
                Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME"
            };
            BOMGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                ToolTip = "",
                Footer = "",
                FieldName = "BNAME",
                Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME"
            };
            BOMGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Location",
                Footer = "",
                FieldName = "LNAME",
                Function = "ONEX.GETLOCATION(LOCATION) AS LNAME"
            };
            BOMGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNAME",
                Function = "ONEX.GETGOODSUNITNAME (GOODS, 'N') AS UNAME"
            };
            BOMGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BOMGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Rate",
                Footer = "",
                FieldName = "RATE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            // The rate is not stored: its Function is an SQL expression dividing AMOUNT by
            // QUANTITY, so amount 100 and quantity 4 give 25, and any quantity of 0 or below
            // gives 0 instead of a division.
            dgcGen.Function = "IIF(QUANTITY > 0, AMOUNT / QUANTITY, 0) AS RATE";
            BOMGrid.Columns.Add(dgcGen);

            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BOMGrid.Columns.Add(dgcGen);

            // Hidden column that keeps each row's raw type code so Items_Click can pass it to
            // BJDetail.
            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "T",
                Footer = "",
                FieldName = "TYPE",
                Hidden = true
            };
            BOMGrid.Columns.Add(dgcGen);

            // Hidden primary key; New, Edit, Delete and the item and machine dialogs all identify
            // the row through this ID.
            dgcGen = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BOMGrid.Columns.Add(dgcGen);

            // Start is called only after every column has been added, and SetFilter runs last so
            // the first load is already limited to the current location.
            BOMGrid.BrowseData = new SQLBrowse(BOMGrid, ConnectionString.Database, tableName: "ONEX.PRODBOM");
            BOMGrid.Start();
            SetFilter();
        }

        private void PushFocus()
        {
            BOMGrid.Focus();
        }

        //---Get Filter
        public void SetFilter()
        {
            // Every filter begins with the current location and adds one condition for each
            // control that narrows it. Location 3, Bundle, item 15 and In Use ticked give LOCATION
            // = 3 AND TYPE = 'B' AND GOODS = 15 AND ACTIVE = 'Y'.
            string Where = "LOCATION = " + Settings.Location.ToString();
            if (BoMType.SelectedIndex > 0) Where += " AND TYPE = '" + BTypes[BoMType.SelectedIndex] + "'";
            // A Goods.ID of 0 or below means no item is chosen, so no item condition is added.
            if (Goods.ID > 0) Where += " AND GOODS = " + Goods.ID.ToString();

            // The In Use box has three states: ticked adds ACTIVE = 'Y', cleared adds ACTIVE =
            // 'N', and the indeterminate state adds nothing, so both kinds are listed.
            if (Active.IsChecked != null) Where += " AND ACTIVE = '" + (Active.IsChecked.Value ? "Y" : "N") + "'";

            if (string.IsNullOrEmpty(Where)) BOMGrid.RemoveWhere(Key: "BOM");
            else BOMGrid.AddWhere(Key: "BOM", Where);

            // Reset runs after the where clause has been stored under the BOM table name, so the
            // grid shows the new filter.
            BOMGrid.Reset();
        }

        //------------------------Buttons-Clicked-Procedure-------------------------------
        //---Close
        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        //---New
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    NewEditBJP NewEditBJ = new NewEditBJP();
                    IOParams Params = new IOParams();

                    // A new BOM starts with the item chosen in the filter box, or 0 when none is
                    // chosen.
                    Params.Goods = Goods.ID;

                    NewEditBJ.Params = Params;
                    NewEditBJ.Owner = this;

                    NewEditBJ.ShowDialog();

                    // Done and ID are read only after the modal dialog closes; when Done is true
                    // the new ID is kept in LastID and the grid moves to the row with that primary
                    // key.
                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        BOMGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Exp)
                {
                    ExceptionMessage.ShowError(Exp, Title);
                }
            }
            PushFocus();
        }

        //---Edit
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (BOMGrid.HasRows())
                {
                    try
                    {
                        NewEditBJP EditBJ = new NewEditBJP();
                        IOParams Params = new IOParams();

                        // Without an ID for the current row the edit has no record to target, so
                        // DataReadError is thrown, and the catch below reports it instead of
                        // opening the dialog.
                        FieldValue Value = BOMGrid.GetCurrentFieldValue("ID");
                        if (Value.Present) Params.ID = (int)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        EditBJ.Params = Params;
                        EditBJ.Owner = this;

                        EditBJ.ShowDialog();

                        // The grid is refreshed only when the dialog reports Done.
                        if (Params.Done)
                        {
                            BOMGrid.RepositionRefresh();
                        }
                    }
                    catch (Exception Exp)
                    {
                        ExceptionMessage.ShowError(Exp, Title);
                    }
                }
            }
            PushFocus();
        }

        //---Delete
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (BOMGrid.HasRows())
                {
                    FieldValue Value = BOMGrid.GetCurrentFieldValue("ID");

                    FieldValue ValueName = BOMGrid.GetCurrentFieldValue("NAME");

                    // Both the ID and the name must be readable, or nothing happens and no message
                    // appears; the name is used only in the confirmation text.
                    if (Value.Present && ValueName.Present)
                    {
                        MessageBoxResult Answer = AlertBox.MessageBoxEx("Delete Bill of Material" + "\n" + (string)ValueName.Value + ".\n" + "\n" + "It is recommended to make" + "\n" + "this BoM inactive (not In Use) rather than to delete it." + "\n" + "\n" + "Are you sure you want to delete this BoM ?",
                            Title,
                            MessageBoxButton.YesNo, MessageBoxImage.Question);

                        if (Answer == MessageBoxResult.Yes)
                        {
                            int ID = (int)Value.Value;
                            ErrorReturnResult RetVal = ErrorReturnResult.NoError;
                            Microsoft.Data.SqlClient.SqlConnection Connection = null;
                            try
                            {
                                Connection = ConnectionString.GetConnection();
                                // The operator and session from Settings go to the procedure
                                // together with the ID, all as command parameters.
                                Microsoft.Data.SqlClient.SqlCommand InsertCommand = new Microsoft.Data.SqlClient.SqlCommand("EXEC ONEX.DELETEBOM @OPERATOR, @SESSION, @ID; ", Connection);
                                InsertCommand.CommandTimeout = 0; // 0 is no timeout .. just wait
                                InsertCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                InsertCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                                InsertCommand.Parameters.AddWithValue("@ID", ID);
                                InsertCommand.ExecuteNonQuery();
                            }
                            catch (Exception Exp)
                            {
                                // On failure RetVal takes the result of ShowError, and the grid
                                // keeps the row unless that result is NoError.
                                RetVal = ExceptionMessage.ShowError(Exp, "Delete Bill of Material");
                            }
                            finally
                            {
                                // CloseConnection is called in every case, including when
                                // GetConnection threw and Connection is still null.
                                ConnectionString.CloseConnection(Connection);
                            }

                            if (RetVal == ErrorReturnResult.NoError)
                            {
                                // Reached only when the delete raised no error.
                                BOMGrid.RepositionDelete();
                            }
                        }
                    }
                }
            }
            PushFocus();
        }

        //---Close
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //---BOM Items
        private void Items_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (BOMGrid.HasRows())
                {
                    try
                    {
                        BJDetail BJD = new BJDetail();
                        IOParams Params = new IOParams();

                        // The ID, item name, batch name, unit name, quantity and type code of the
                        // current row are all required for BJDetail; the first one missing throws
                        // DataReadError before the dialog opens.
                        FieldValue Value = BOMGrid.GetCurrentFieldValue("ID");
                        if (Value.Present) Params.ID = (int)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = BOMGrid.GetCurrentFieldValue("GNAME");
                        if (Value.Present) Params.Name = (string)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = BOMGrid.GetCurrentFieldValue("BNAME");
                        if (Value.Present) Params.BatchName = (string)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = BOMGrid.GetCurrentFieldValue("UNAME");
                        if (Value.Present) Params.UnitName = (string)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = BOMGrid.GetCurrentFieldValue("QUANTITY");
                        if (Value.Present) Params.Quantity = (decimal)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = BOMGrid.GetCurrentFieldValue("TYPE");
                        if (Value.Present) Params.Type = (string)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        BJD.Params = Params;
                        BJD.Owner = this;

                        BJD.ShowDialog();
                    }
                    catch (Exception Exp)
                    {
                        ExceptionMessage.ShowError(Exp, Title);
                    }
                }
            }

            // This refresh runs after every click, even when IsValid fails, the grid is empty or
            // the dialog threw, so changes made in BJDetail appear in the list.
            BOMGrid.RepositionRefresh();
            PushFocus();
        }

        //---BOM Machines
        private void Machine_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (BOMGrid.HasRows())
                {
                    try
                    {
                        BOMMachine BJD = new BOMMachine();
                        IOParams Params = new IOParams();

                        // Reads the same row fields as Items_Click except the type code, and
                        // passes them to BOMMachine.
                        FieldValue Value = BOMGrid.GetCurrentFieldValue("ID");
                        if (Value.Present) Params.ID = (int)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = BOMGrid.GetCurrentFieldValue("GNAME");
                        if (Value.Present) Params.Name = (string)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = BOMGrid.GetCurrentFieldValue("BNAME");
                        if (Value.Present) Params.BatchName = (string)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = BOMGrid.GetCurrentFieldValue("UNAME");
                        if (Value.Present) Params.UnitName = (string)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = BOMGrid.GetCurrentFieldValue("QUANTITY");
                        if (Value.Present) Params.Quantity = (decimal)Value.Value;
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        BJD.Params = Params;
                        BJD.Owner = this;

                        BJD.ShowDialog();
                    }
                    catch (Exception Exp)
                    {
                        ExceptionMessage.ShowError(Exp, Title);
                    }
                }
            }

            BOMGrid.RepositionRefresh();
            PushFocus();
        }

        //---Type
        private void Type_Selected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The type, item and In Use handlers all re-run SetFilter, but only once loading has
            // finished.
            if (Started) SetFilter();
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
    }
}
