/*
 * Shows the lines of one bill of material in a grid read from ONEX.PRODBOMLINES, filtered to
 * PRODBOM equal to Params.ID, with the goods, unit and quantity from Params shown above the grid.
 * Add opens NewEditBJDetail with the same Params object and, if that dialog reports Done, moves
 * the grid to the returned ID. Remove calls ONEX.REMOVEBOMDETAIL for the current row and takes the
 * row out of the grid only when no error came back. Params must be set before loading, and focus
 * returns to the grid after every action.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for BJDetail.xaml
    /// </summary>
    public partial class BJDetail : Window
    {
        /// <summary>
        /// ID of the last line added through this window; it stays 0 until an add succeeds.
        /// </summary>
        public int LastID = 0;
        /// <summary>
        /// Handed as the same object to NewEditBJDetail, and RetID and Done are read back from it
        /// after that dialog closes.
        /// </summary>
        public IOParams Params = null;

        public BJDetail()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Bill of Material (BoM) - Items";

            // The batch name is appended in parentheses only when it is not empty, so "Bolt" with
            // batch "B12" shows "Bolt ( B12 )".
            Goods.Text = Params.Name + (string.IsNullOrEmpty(Params.BatchName) ? "" : " ( " + Params.BatchName + " )");
            Unit.Text = Params.UnitName;

            Quantity.OriginalAmount = Params.Quantity;

            // Grid setup runs inside its own try, so a failure marks the window invalid and blocks
            // Add and Remove. PushFocus below still runs.
            try { StartGrid(); }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        private void PushFocus() => BJDGrid.Focus(); 

        private void Window_Close(object sender, MouseButtonEventArgs e) => Close();

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        public void StartGrid()
        {
            // Columns appear in the order they are added. Where Function is given, it is an SQL
            // expression whose alias matches FieldName.
            DGridColumn col = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "ITEM",
                Function = "ONEX.GETGOODSNAME (GOODS) AS ITEM",
                FillGrid = true,
            };
            BJDGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                ToolTip = "",
                Footer = "",
                FieldName = "BNAME",
                Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME"
            };
            BJDGrid.Columns.Add(col);

            // INWARDS and OUTWARDS both come from the single INOUT value, so a row has at most one
            // of them set to Y. GetBool maps "Y" to true and any other value to false.
            col = new DGridColumn(DGridColumnType.CheckBox, BJDGrid)
            {
                Header = "I",
                ToolTip = "Inwards",
                Footer = "",
                FieldName = "INWARDS",
                Function = "CASE WHEN INOUT = 'I' THEN 'Y' ELSE 'N' END AS INWARDS",
                GetBool = delegate (string value) { return value == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            BJDGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.CheckBox, BJDGrid)
            {
                Header = "O",
                ToolTip = "Outwards",
                Footer = "",
                FieldName = "OUTWARDS",
                Function = "CASE WHEN INOUT = 'O' THEN 'Y' ELSE 'N' END AS OUTWARDS",
                GetBool = delegate (string value) { return value == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            BJDGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.CheckBox, BJDGrid)
            {
                Header = "S",
                ToolTip = "Scrap",
                Footer = "",
                FieldName = "SCRAP",
                GetBool = delegate (string value) { return value == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            BJDGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNIT",
                Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT"
            };
            BJDGrid.Columns.Add(col);

            // Quantities use QuantityFormat, while the cost and amount columns use NumberFormat.
            col = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            BJDGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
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
            BJDGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            BJDGrid.Columns.Add(col);

            // Hidden column that the grid uses for ordering only.
            col = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "SORTCOL",
                IsSortColumn = true,
                Hidden = true,
            };
            BJDGrid.Columns.Add(col);

            // Hidden primary key. Remove reads it from the current row, and RepositionNew looks
            // rows up by its value in text form.
            col = new DGridColumn(DGridColumnType.TextBox, BJDGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJDGrid.Columns.Add(col);

            BJDGrid.BrowseData = new SQLBrowse(BJDGrid, ConnectionString.Database, "ONEX.PRODBOMLINES", null, null);

            // Start is called only after every column has been added and BrowseData is set.
            BJDGrid.Start();

            SetFilter();
        }

        public void SetFilter()
        {
            // Params.ID is joined into the text, so an ID of 15 gives "PRODBOM = 15".
            string Filter = "PRODBOM = " + Params.ID;

            BJDGrid.AddWhere("FILTER", Filter);
            // Reset comes after AddWhere, so the grid reloads with the filter in place.
            BJDGrid.Reset();

            PushFocus();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Both values are cleared before the dialog opens, so a Done or RetID left
                    // over from an earlier add cannot be taken as a new success.
                    Params.RetID = 0;
                    Params.Done = false;

                    // ShowDialog blocks until the child window closes. Owner ties that window to
                    // this one.
                    new NewEditBJDetail { Params = Params, Owner = this }.ShowDialog();

                    if (Params.Done)
                    {
                        LastID = Params.RetID;
                        BJDGrid.RepositionNew(Params.RetID.ToString());
                    }
                }
                catch (Exception exp) { ExceptionMessage.ShowError(exp, Title); }
            }

            PushFocus();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // With the window invalid or the grid empty there is nothing to remove, so only focus
            // is restored.
            if (!this.IsValid() || !BJDGrid.HasRows())
            {
                PushFocus();
                return;
            }

            FieldValue ID = BJDGrid.GetCurrentFieldValue("ID");
            FieldValue ITEM = BJDGrid.GetCurrentFieldValue("ITEM");

            // The question is asked only when the current row has both an ID and an item name. A
            // No answer, or a missing value, leaves everything unchanged.
            if (ID.Present && ITEM.Present &&
                AlertBox.MessageBoxEx("Remove item\n" + (string)ITEM.Value + " ?",
                    Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
            {
                // Stays NoError unless the catch replaces it with the value that ShowError
                // returns.
                ErrorReturnResult Result = ErrorReturnResult.NoError;

                int ITM_ID = (int)ID.Value;

                SqlConnection SQLConnection = null;

                try
                {
                    SQLConnection = ConnectionString.GetConnection();

                    SqlCommand SQLCommand = new SqlCommand("EXEC ONEX.REMOVEBOMDETAIL @OPERATOR, @SESSION, @PRODBOM, @ID; ", SQLConnection);

                    SQLCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    SQLCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // The bill's ID and the line's ID are both passed to the procedure.
                    SQLCommand.Parameters.AddWithValue("@PRODBOM", Params.ID);
                    SQLCommand.Parameters.AddWithValue("@ID", ITM_ID);

                    SQLCommand.ExecuteNonQuery();
                }
                catch (Exception exp) { Result = ExceptionMessage.ShowError(exp, "Remove Item"); }
                finally { ConnectionString.CloseConnection(SQLConnection); }

                // The row leaves the grid only after the procedure succeeded, so after a failure
                // the grid still matches the stored lines.
                if (Result == ErrorReturnResult.NoError)
                    BJDGrid.RepositionDelete();
            }

            PushFocus();
        }
    }
}
