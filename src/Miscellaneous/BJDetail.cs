/*
 * A window that lists the lines of one bill of material, chosen by Params.ID, in a DGrid that
 * reads ONEX.PRODBOMLINES. Window_Loaded fills the header from Params. StartGrid then defines the
 * columns, attaches the SQL source, starts the grid, and applies the PRODBOM filter through
 * SetFilter. Add_Click opens NewEditBJDetail with the same Params and repositions onto the
 * returned RetID. Remove_Click deletes the selected line through ONEX.REMOVEBOMDETAIL and then
 * drops it from the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class BJDetail : Window
    {
        /// <summary>
        /// Holds the ID of the most recently added line. It is written only in Add_Click.
        /// </summary>
        public int LastID = 0;
        /// <summary>
        /// Supplies the header values and the bill-of-material ID. The same object is handed to
        /// NewEditBJDetail, and Add_Click reads Done and RetID from it afterwards.
        /// </summary>
        public IOParams Params;
        public BJDetail()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "Bill of Material (BoM) - Items";

            // The batch name is appended in parentheses only when it is not empty, so "Steel" with
            // batch "L7" shows "Steel ( L7 )".
            this.Goods.Text = Params.Name + (string.IsNullOrEmpty(Params.BatchName) ? "" : " ( " + Params.BatchName + " )");
            this.Unit.Text = Params.UnitName;
            this.Quantity.OriginalAmount = Params.Quantity;

            try
            {
                // If setting up the grid fails, the window is invalidated. Add_Click and
                // Remove_Click act only when IsValid returns true.
                this.StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Runs even after a failure, so focus still lands on the grid.
            this.PushFocus();
        }

        private void PushFocus()
        {
            this.BJDGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Columns must be added before BrowseData is attached and Start is called. Each Function
        /// is an SQL expression whose alias matches its FieldName, for example "... AS ITEM" for
        /// ITEM.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "ITEM",
                Function = "ONEX.GETGOODSNAME (GOODS) AS ITEM",
                FillGrid = true,
            };
            this.BJDGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                ToolTip = "",
                Footer = "",
                FieldName = "BNAME",
                Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME",
            };
            this.BJDGrid.Columns.Add(column);

            // Together with the next column, this splits the single INOUT code into two
            // checkboxes. 'I' gives INWARDS 'Y' and OUTWARDS 'N', 'O' gives the reverse, and any
            // other code leaves both 'N'.
            column = new DGridColumn(DGridColumnType.CheckBox, BJDGrid)
            {
                Header = "I",
                ToolTip = "Inwards",
                Footer = "",
                FieldName = "INWARDS",
                Function = "CASE WHEN INOUT = 'I' THEN 'Y' ELSE 'N' END AS INWARDS",
                GetBool = (v) => { return v == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            this.BJDGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.CheckBox, BJDGrid)
            {
                Header = "O",
                ToolTip = "Outwards",
                Footer = "",
                FieldName = "OUTWARDS",
                Function = "CASE WHEN INOUT = 'O' THEN 'Y' ELSE 'N' END AS OUTWARDS",
                GetBool = (v) => { return v == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            this.BJDGrid.Columns.Add(column);

            // Has no Function. Its GetBool maps exactly "Y" to true and any other value to false.
            column = new DGridColumn(DGridColumnType.CheckBox, BJDGrid)
            {
                Header = "S",
                ToolTip = "Scrap",
                Footer = "",
                FieldName = "SCRAP",
                GetBool = (v) => { return v == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            this.BJDGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNIT",
                Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT",

            };
            this.BJDGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            this.BJDGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Standard Cost",
                ToolTip = "In Primary Unit",
                Footer = "",
                FieldName = "RATE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            this.BJDGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            this.BJDGrid.Columns.Add(column);

            // A hidden column flagged as the grid's sort column.
            column = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "SORTCOL",
                IsSortColumn = true,
                Hidden = true,
            };
            this.BJDGrid.Columns.Add(column);

            // The hidden primary key. Remove_Click reads it to identify the row, and RepositionNew
            // is given a value of this key.
            column = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            this.BJDGrid.Columns.Add(column);

            //SQLBrowse
            BJDGrid.BrowseData = new SQLBrowse(BJDGrid, ConnectionString.Database, "ONEX.PRODBOMLINES", null, null);

            //Grid - Start
            BJDGrid.Start();

            // Runs after Start, so the filter is applied to a grid that is already running.
            this.SetFilter();
        }

        public void SetFilter()
        {
            // An ID of 42 gives the condition "PRODBOM = 42", which limits the rows to this bill
            // of material.
            string FILTER = "PRODBOM = " + this.Params.ID.ToString();

            this.BJDGrid.AddWhere("FILTER", FILTER);

            // Reset follows AddWhere so that the new condition is in place when the grid resets.
            this.BJDGrid.Reset();

            this.PushFocus();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Both are cleared before the dialog opens, so values left by an earlier add
                    // cannot trigger a reposition.
                    this.Params.RetID = 0;
                    this.Params.Done = false;
                    NewEditBJDetail window = new NewEditBJDetail() { Params = this.Params, Owner = this };
                    window.ShowDialog();
                    if (this.Params.Done)
                    {
                        this.LastID = this.Params.RetID;
                        // RetID is passed as a string to match against the ID primary-key column.
                        this.BJDGrid.RepositionNew(Params.RetID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            this.PushFocus();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.BJDGrid.HasRows())
            {
                FieldValue keyValue = this.BJDGrid.GetCurrentFieldValue("ID");
                FieldValue name = this.BJDGrid.GetCurrentFieldValue("ITEM");
                // Both the key and the item name must be present on the current row before the
                // user is asked to confirm.
                if (keyValue.Present && name.Present && AlertBox.MessageBoxEx("Remove item\n" + (string)name.Value + " ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult ret = ErrorReturnResult.NoError;

                    // The cast expects the boxed value to be an int, which matches the Integer
                    // data type of the ID column.
                    int KEYID = (int)keyValue.Value;

                    SqlConnection sqlConnection = null;
                    try
                    {
                        sqlConnection = ConnectionString.GetConnection();
                        string text = "EXEC ONEX.REMOVEBOMDETAIL @OPERATOR, @SESSION, @PRODBOM, @ID; ";
                        SqlCommand sqlCommand = new SqlCommand(text, sqlConnection);
                        sqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        sqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                        sqlCommand.Parameters.AddWithValue("@PRODBOM", this.Params.ID);
                        sqlCommand.Parameters.AddWithValue("@ID", KEYID);
                        sqlCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The result of ShowError decides the outcome below. Any result other than
                        // NoError skips updating the grid.
                        ret = ExceptionMessage.ShowError(ex, "Remove Item");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(sqlConnection);
                    }

                    if (ret == ErrorReturnResult.NoError)
                    {
                        // The row leaves the grid only after the server-side removal has
                        // succeeded.
                        this.BJDGrid.RepositionDelete();
                    }

                }
            }
            // Focus returns to the grid whether or not anything was removed.
            this.PushFocus();
        }

    }
}
