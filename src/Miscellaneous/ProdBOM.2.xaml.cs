/*
 * Shows a filterable list of bills of material from ONEX.PRODBOM and lets the user create, edit,
 * delete and open the item and machine lists of a BoM. On load, StartGrid defines the grid
 * columns, binds the grid to the table, starts it and applies the first filter through SetFilter.
 * The Started flag stops the type, item and in-use controls from refiltering before that setup is
 * done. Each button handler reads the current row through GetCurrentFieldValue, passes the values
 * to a dialog in an IOParams object, and then repositions or refreshes the grid. Deletion calls a
 * stored procedure directly and removes the grid row only when no error was reported.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for ProdBOM.xaml
    /// </summary>


    public partial class ProdBOM : Window
    {
        /// <summary>
        /// Holds the ID of the last BoM created through New_Click. It is assigned nowhere else in
        /// this class.
        /// </summary>
        public int LastID = 0;
        /// <summary>
        /// Maps the BoMType selector's SelectedIndex to a type code, so each position must match
        /// the order of the selector's items. Index 0 is the empty entry, meaning no type
        /// condition. For example, index 2 gives "B" and adds " AND TYPE = 'B'" to the filter.
        /// </summary>
        private List<string> BTypes = new() { "", "R", "B", "C", "P" };
        /// <summary>
        /// Stays false until Window_Loaded finishes, so selection and click events raised while the
        /// controls initialise do not call SetFilter against a grid that has not started.
        /// </summary>
        private bool Started = false;

        // Constructor
        public ProdBOM()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Builds the grid inside a try block so a setup failure is reported against this window's
        /// title. Focus and Started are still set after a failure.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
            // Started is set only after StartGrid has already applied the first filter itself, so
            // the filter is not applied a second time during load.
            Started = true;
        }


        // Start BOM Grid
        public void StartGrid()
        {
            // Each column maps either to a table field named by FieldName or, when Function is
            // set, to an SQL expression aliased to that FieldName. These FieldName strings are the
            // keys the handlers below pass to GetCurrentFieldValue, so renaming one breaks those
            // reads.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
            };
            BOMGrid.Columns.Add(Column);

            // FieldName here is a whole SQL expression that turns the stored code into a label.
            // Any code other than R, B or C, including an empty one, is shown as Packet.
            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "",
                Footer = "",
                FieldName = "IIF(TYPE = 'R', 'Regular Production', IIF(TYPE = 'B', 'Bundle', IIF(TYPE = 'C', 'Quick Production', 'Packet'))) AS BOMTYPE"
            };
            BOMGrid.Columns.Add(Column);

            // A box is checked only when ACTIVE is exactly "Y". Any other value, including null,
            // shows as unchecked.
            Column = new DGridColumn(DGridColumnType.CheckBox, BOMGrid)
            {
                Header = "U",
                ToolTip = "In Use",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = (string x) => x == "Y" ? true : false,
                HorizontalContentAlignment = HorizontalAlignment.Center

            };
            BOMGrid.Columns.Add(Column);


            // GNAME, BNAME and UNAME are the names Items_Click and Machine_Click read and pass on
            // to their dialogs.
            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "GNAME",
                Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME"
            };
            BOMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                ToolTip = "",
                Footer = "",
                FieldName = "BNAME",
                Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME"
            };
            BOMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Location",
                Footer = "",
                FieldName = "LNAME",
                Function = "ONEX.GETLOCATION(LOCATION) AS LNAME"
            };
            BOMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNAME",
                Function = "ONEX.GETGOODSUNITNAME (GOODS, 'N') AS UNAME"
            };
            BOMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BOMGrid.Columns.Add(Column);

            // Rate is derived rather than stored. For example, AMOUNT 250 and QUANTITY 10 give 25,
            // while a QUANTITY of 0 or below gives 0 instead of dividing by zero.
            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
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
            BOMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BOMGrid.Columns.Add(Column);

            // Kept hidden so Items_Click can read the raw type code rather than the label built by
            // the Type column.
            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.String,
                Header = "T",
                Footer = "",
                FieldName = "TYPE",
                Hidden = true
            };
            BOMGrid.Columns.Add(Column);

            // Hidden primary key. Edit, Delete, Items and Machine read it to identify the row, and
            // New_Click repositions the grid onto it by its text form.
            Column = new DGridColumn(DGridColumnType.TextBox, BOMGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BOMGrid.Columns.Add(Column);

            // Columns are added first, then the data source is bound and the grid started.
            // SetFilter runs last and applies the location, type, item and in-use conditions.
            BOMGrid.BrowseData = new SQLBrowse(BOMGrid, ConnectionString.Database, "ONEX.PRODBOM");
            BOMGrid.Start();
            SetFilter();
        }

        private void PushFocus()
        {
            BOMGrid.Focus();
        }


        #region Button Events

        /// <summary>
        /// Mouse handler for the window's own close control.
        /// </summary>
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        // New Bom
        private void New_Click(object sender, RoutedEventArgs e)
        {
            // Passes the currently selected Goods ID as the item for the new BoM. Params.Done
            // tells whether the dialog saved anything. Only then is the new ID stored in LastID
            // and the grid moved to that row.
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();
                        Params.Goods = Goods.ID;

                    NewEditBJP JPWnd = new NewEditBJP()
                    {
                        Params = Params,
                        Owner = this
                    };
                    JPWnd.ShowDialog();

                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        BOMGrid.RepositionNew($"{Params.ID}");
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        // Edit BoM
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // Requires a current row. If its ID cannot be read, a DataReadError is thrown, caught
            // below and shown without opening the dialog.
            if (this.IsValid() && BOMGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    FieldValue Reader = BOMGrid.GetCurrentFieldValue("ID");
                    if (Reader.Present)
                    {
                        Params.ID = (int)Reader.Value;

                        NewEditBJP JPWnd = new NewEditBJP()
                        {
                            Params = Params,
                            Owner = this
                        };
                        JPWnd.ShowDialog();

                        if (Params.Done)
                        {
                            // Runs only when the dialog reports Done, so cancelling the edit
                            // leaves the grid as it was.
                            BOMGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }


        // Delete BoM
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Both ID and NAME must be readable. NAME is shown in the confirmation text, and the
            // prompt suggests marking the BoM as not in use instead of deleting it.
            if (this.IsValid() && BOMGrid.HasRows())
            {
                FieldValue Reader = BOMGrid.GetCurrentFieldValue("ID");
                FieldValue Reader2 = BOMGrid.GetCurrentFieldValue("NAME");
                if (Reader.Present && Reader2.Present)
                {
                    string QtString = (string)Reader2.Value;
                    MessageBoxResult Res = AlertBox.MessageBoxEx("Delete Bill of Material\n" + QtString + ".\n\nIt is recommended to make\nthis BoM inactive (not In Use) rather than to delete it.\n\nAre you sure you want to delete this BoM ?", Title,
                            MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (Res == MessageBoxResult.Yes)
                    {
                        // Starts as NoError and changes only when the catch block runs, so the
                        // grid row is removed only after the procedure completed without an
                        // exception.
                        ErrorReturnResult Res1 = ErrorReturnResult.NoError;
                        int BoMID = (int)Reader.Value;

                        SqlConnection SqlConn = null;
                        try
                        {

                            SqlConn = ConnectionString.GetConnection();
                            // The procedure receives the operator and session from Settings
                            // together with the BoM ID.
                            string Sql = "EXEC ONEX.DELETEBOM @OPERATOR, @SESSION, @ID; ";

                            // In SqlCommand a CommandTimeout of 0 means no time limit, so the call
                            // waits for DELETEBOM however long it runs.
                            SqlCommand Cmd = new SqlCommand(Sql, SqlConn)
                            {
                                CommandTimeout = 0
                            };

                            Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Cmd.Parameters.AddWithValue("@ID", BoMID);
                            Cmd.ExecuteNonQuery();
                        }
                        catch (Exception Ex)
                        {
                            Res1 = ExceptionMessage.ShowError(Ex, "Delete Bill of Material");
                        }
                        finally
                        {
                            // Runs whether or not the command failed. SqlConn can still be null
                            // here if GetConnection itself threw.
                            ConnectionString.CloseConnection(SqlConn);
                        }

                        if (Res1 == ErrorReturnResult.NoError)
                        {
                            BOMGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // Items List
        private void Items_Click(object sender, RoutedEventArgs e)
        {
            // Gathers six values from the current row. The first one missing throws DataReadError
            // and skips the dialog. The casts rely on each column's declared data type, for
            // example Decimal for QUANTITY.
            if (this.IsValid() && BOMGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue Reader = BOMGrid.GetCurrentFieldValue("ID");
                    if (Reader.Present)
                    {
                        Params.ID = (int)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Reader = BOMGrid.GetCurrentFieldValue("GNAME");
                    if (Reader.Present)
                    {
                        Params.Name = (string)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Reader = BOMGrid.GetCurrentFieldValue("BNAME");
                    if (Reader.Present)
                    {
                        Params.BatchName = (string)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Reader = BOMGrid.GetCurrentFieldValue("UNAME");
                    if (Reader.Present)
                    {
                        Params.UnitName = (string)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Reader = BOMGrid.GetCurrentFieldValue("QUANTITY");
                    if (Reader.Present)
                    {
                        Params.Quantity = (decimal)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Reader = BOMGrid.GetCurrentFieldValue("TYPE");
                    if (Reader.Present)
                    {
                        Params.Type = (string)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Opens the detail window modally with the collected values. Nothing is read
                    // back from Params afterwards.
                    BJDetail DetailWnd = new BJDetail()
                    {
                        Params = Params,
                        Owner = this
                    };
                    DetailWnd.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            // Sits outside the if block, so the grid is refreshed even when no dialog was opened.
            BOMGrid.RepositionRefresh();
            PushFocus();
        }

        // Machine List
        private void Machine_Click(object sender, RoutedEventArgs e)
        {
            // Same reads as Items_Click except TYPE, which BOMMachine is not given.
            if (this.IsValid() && BOMGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    FieldValue Reader = BOMGrid.GetCurrentFieldValue("ID");
                    if (Reader.Present)
                    {
                        Params.ID = (int)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Reader = BOMGrid.GetCurrentFieldValue("GNAME");
                    if (Reader.Present)
                    {
                        Params.Name = (string)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Reader = BOMGrid.GetCurrentFieldValue("BNAME");
                    if (Reader.Present)
                    {
                        Params.BatchName = (string)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Reader = BOMGrid.GetCurrentFieldValue("UNAME");
                    if (Reader.Present)
                    {
                        Params.UnitName = (string)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Reader = BOMGrid.GetCurrentFieldValue("QUANTITY");
                    if (Reader.Present)
                    {
                        Params.Quantity = (decimal)Reader.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    BOMMachine MachWnd = new BOMMachine()
                    {
                        Params = Params,
                        Owner = this
                    };
                    MachWnd.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            // Also runs when the window is invalid or the grid has no rows.
            BOMGrid.RepositionRefresh();
            PushFocus();
        }
        #endregion


        #region ComboBox, ListBox Selection Events

        /// <summary>
        /// Ignored until load completes. After that, each change of type rebuilds the filter.
        /// </summary>
        private void Type_Selected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Started == true)
            {
                SetFilter();
            }
        }

        /// <summary>
        /// Builds the where clause stored under the key "BOM". It always starts with the current
        /// location, then adds type, item and in-use conditions as they apply. For example,
        /// location 3, type index 1, item 12 and Active checked give "LOCATION = 3 AND TYPE = 'R'
        /// AND GOODS = 12 AND ACTIVE = 'Y'". When Active is indeterminate (null), the ACTIVE
        /// condition is left out, so both active and inactive rows show.
        /// </summary>
        public void SetFilter()
        {
            string Filter = "";
            string TFilter = "LOCATION = " + Settings.Location.ToString();
            Filter = TFilter;

            if (BoMType.SelectedIndex > 0)
            {
                TFilter = " AND TYPE = '" + BTypes[BoMType.SelectedIndex] + "'";
                Filter = Filter + TFilter;
            }
            // A Goods ID of 0 or less means no item is chosen, so rows for every item are listed.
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
                BOMGrid.RemoveWhere("BOM", true);
            }
            else
            {
                BOMGrid.AddWhere("BOM", Filter);
            }
            BOMGrid.Reset();
        }

        /// <summary>
        /// Refilters on item change once loading is done.
        /// </summary>
        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                SetFilter();
            }
        }

        /// <summary>
        /// Refilters when the in-use box changes once loading is done. It cycles through checked,
        /// unchecked and indeterminate as SetFilter reads it.
        /// </summary>
        private void Use_Click(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                SetFilter();
            }
        }
        #endregion

    }
}
