/*
 * Lists order headers from ONEX.S_HEADER and lets the user import the selected order as a new
 * document. The list can be filtered by date range, imported flag, region, route, salesman,
 * customer and city. On load the window builds the in-memory item table, sets up both grids and
 * fills the customer list. Region and route changes reload the customers, and the other filter
 * controls only rebuild the header grid's WHERE clause through Setfilter. Importing loads the
 * chosen order into GB and Detail and shows the items panel. Saving copies Detail into GB.lines,
 * writes GB, and marks the source order as imported through ONEX.S_SETIMPORTED.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace Dorleno.SalesTeam
{
    public partial class SalesTeamrOrders
    {
        public SalesTeamrOrders()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);

        }

        #region Data
        private int Id;
        /// <summary>
        /// Code passed to Document.GetDocument. Each import button sets it before ImportAsync runs,
        /// and it picks the caption and message text: "Sales Order" for SAO, "Sales" for anything
        /// else.
        /// </summary>
        private string Dtype = "SAO";
        /// <summary>
        /// Account name read with the loaded header; it is only used in the items panel caption.
        /// </summary>
        private string AccountName = "";
        /// <summary>
        /// Replaced by a new instance each time a header loads, so earlier reference fields and
        /// lines are not carried over. FillData fills its lines and Save_Click writes it.
        /// </summary>
        private GenBoxDirect GB = new GenBoxDirect();
        /// <summary>
        /// Item rows behind STOItemsGrid. BuildTable creates it once, GetTransactionAsync clears
        /// and refills it, and Get_Batch edits its rows in place.
        /// </summary>
        private DataTable Detail;
        /// <summary>
        /// After each load the last entry is the "(All)" item with ID 0, and Setfilter relies on
        /// that position to mean no customer filter.
        /// </summary>
        private ObservableCollection<GeneralClass> Customers;
        /// <summary>
        /// Gates the filter event handlers. It is false until the first customer load finishes and
        /// during every reload, so selection changes raised while the list is cleared and
        /// reselected do not rebuild the filter midway.
        /// </summary>
        private bool Started = false;
        

        #endregion

        #region Events

        /// <summary>
        /// The order matters here. Customers must exist before StartGrid, because StartGrid calls
        /// Setfilter and Setfilter reads Customers.Count. BuildTable must run before
        /// StartItemsGrid, because the items grid binds to Detail.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BButton.Content = "Get " + Settings.BatchCaption;
                Customers = new ObservableCollection<GeneralClass>();
                CustomerList.ItemsSource = Customers;
                BuildTable();
                StartGrid();
                StartItemsGrid();
                await GetCustomersAsync();
                // Each import button needs both its own Document permission and the DocumentCRUD
                // New permission; without both it stays disabled.
                SAOButton.IsEnabled = AccessControl.HasPermission(AccessEntity.Document, AccessToken.FullMode) && AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.New);
                SUOButton.IsEnabled = AccessControl.HasPermission(AccessEntity.Document, AccessToken.Discount) && AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.New);
                // The items panel stays hidden until GetTransactionAsync loads an order.
                ItemsBorder.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PushFocus()
        {
            STOGrid.Focus();
        }

        private void PushItemsFocus()
        {
            STOItemsGrid.Focus();
        }

        /// <summary>
        /// Disables the whole window and shows the wait message. Each async operation below calls
        /// it inside try and calls StopWait in finally, so the window is re-enabled even when the
        /// operation fails.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = System.Windows.Input.Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// A region change scopes the route, city and salesman selectors to the new region and
        /// clears their selections. It then reloads the customers, which also reapplies the filter.
        /// </summary>
        private async void Region_Selected(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Cleared before the selectors are reset, so any handler reached meanwhile does
                // nothing. GetCustomersAsync sets it back to true in its finally block.
                Started = false;
                Route.ResetData();
                Route.Region = Region.ID;
                City.ResetData();
                City.Region = Region.ID;
                Salesman.ResetData();
                Salesman.Region = Region.ID;
                await GetCustomersAsync();
            }
        }

        /// <summary>
        /// The route narrows the customer query, so a route change reloads customers rather than
        /// only refiltering.
        /// </summary>
        private async void Route_Selected(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                await GetCustomersAsync();
            }
        }

        /// <summary>
        /// Salesman, customer, city, period and imported-flag changes do not affect the customer
        /// list, so they only rebuild the header filter.
        /// </summary>
        private void Salesman_Selected(object sender, RoutedEventArgs e)
        {
            if (Started) { Setfilter(); }
        }

        private void Customer_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Started) { Setfilter(); }
        }

        private void City_Changed(object sender, RoutedEventArgs e)
        {
            if (Started) { Setfilter(); }
        }

        private void Period_Changed(object sender, RoutedEventArgs e)
        {
            if (Started) { Setfilter(); }
        }

        private void Import_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started) { Setfilter(); }
        }

        #endregion

        #region Header

        /// <summary>
        /// Rebuilds Customers from customers with LACCOUNT &gt; 0 and returns true on success. The
        /// route takes precedence over the region, so with Route 5 and Region 2 only "AND ROUTE =
        /// 5" is added. The region function is used only when no route is chosen.
        /// </summary>
        private async Task<bool> GetCustomersAsync()
        {
            bool Done = false;
            Started = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                Customers.Clear();
                Connection = await ConnectionString.GetConnectionAsync();
                string cmd = "SELECT S.ID, S.NAME FROM ONEX.S_CUSTOMER AS S WHERE LACCOUNT > 0";
                if (Route.ID > 0) { cmd = cmd + " AND ROUTE = " + Route.ID.ToString(); }
                else if (Region.ID > 0) { cmd = cmd + " AND ONEX.S_CUSTOMERINREGION(S.ID, " + Region.ID.ToString() + ") = 'Y'"; }
                cmd += " ORDER BY S.NAME;";
                SqlCommand myCommand = new SqlCommand(cmd, Connection);
                // In SqlClient a CommandTimeout of 0 means the command waits with no time limit.
                myCommand.CommandTimeout = 0;
                SqlDataAdapter DA = new SqlDataAdapter(myCommand);
                DataTable DT = await AsyncSQL.GetTable(DA);
                foreach (DataRow DR in DT.Rows)
                {
                    Customers.Add(new GeneralClass { ID = (int)DR["ID"], Name = (string)DR["NAME"] });
                }
                // Appended after the sorted names so "(All)" is always the last entry; Setfilter
                // treats the last index as no customer filter.
                Customers.Add(new GeneralClass { ID = 0, Name = "(All)" });
                if (Customers.Count > 0)
                {
                    // Selects "(All)" so a fresh list starts unfiltered by customer. Started is
                    // still false here, so the resulting selection change does not call Setfilter.
                    CustomerList.SelectedIndex = Customers.Count - 1;
                }
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                // Runs in finally, so the header grid is refiltered and Started restored even if
                // the customer query failed. Setfilter runs before Started becomes true, so it is
                // applied once here and not again by an event.
                Setfilter();
                Started = true;
                PushFocus();
            }
            return Done;
        }

        private void Setfilter()
        {
            // From is inclusive and To is extended by one day as an exclusive bound, so the whole
            // To day is covered. For example, From 1 March and To 3 March gives DATE >= 1 March
            // AND DATE < 4 March.
            string Filter = "TYPE = 'C' AND STATUS = 'A' AND ONEX.S_HOMEORDER(ID) = 'Y' AND DATE >= '" + DateExtension.GetJustDate(From.Date.Value).GetJustDateSQL() + "' AND DATE < '" + DateExtension.GetJustDate(To.Date.Value.AddDays(1)).GetJustDateSQL() + "'";
            // A three-state checkbox: null adds no IMPORTED condition, checked requires 'Y', and
            // unchecked requires 'N'.
            if (Imported.IsChecked.HasValue)
            {
                Filter = Filter + " AND IMPORTED = '" + (Imported.IsChecked.Value ? "Y" : "N") + "'";
            }
            if (Region.ID > 0) { Filter = Filter + " AND ONEX.S_CUSTOMERINREGION(CUSTOMER, " + Region.ID.ToString() + ") = 'Y'"; }
            if (Route.ID > 0) { Filter = Filter + " AND ONEX.S_CUSTOMERINROUTE(CUSTOMER, " + Route.ID.ToString() + ") = 'Y'"; }
            if (Salesman.ID > 0) { Filter = Filter + " AND SALESMAN = " + Salesman.ID.ToString(); }
            // Any index below the last adds a customer condition; the last index is "(All)". With
            // 10 customers plus "(All)", index 10 adds nothing and index 3 adds CUSTOMER =
            // Customers[3].ID.
            if (Customers.Count > 0)
                if (CustomerList.SelectedIndex < Customers.Count - 1) { Filter = Filter + " AND CUSTOMER = " + Customers[CustomerList.SelectedIndex].ID.ToString(); }
            if (City.ID > 0) { Filter = Filter + " AND ONEX.S_GETCITY('C', CUSTOMER) = " + City.ID.ToString(); }
            // The condition is registered under the key "FIL", and Reset then reloads the grid
            // with it.
            STOGrid.AddWhere("FIL", Filter);
            STOGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Defines the header grid columns over ONEX.S_HEADER. A column with a Function takes its
        /// value from that SQL expression under the FieldName alias, and the others read the table
        /// field directly.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Date";
            column.Footer = "";
            column.FieldName = "DATE";
            column.FormatString = Settings.Global.DateFormatString;
            STOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Number";
            column.Footer = "";
            column.FieldName = "NUMBER";
            STOGrid.Columns.Add(column);

            // Shows IMPORTED under the alias IMP as a checkbox. GetBool maps "Y" to checked and
            // any other value to unchecked.
            column = new DGridColumn(DGridColumnType.CheckBox, STOGrid);
            column.Header = "I";
            column.ToolTip = "Imported";
            column.Footer = "";
            column.FieldName = "IMP";
            column.Function = "IMPORTED AS IMP";
            column.GetBool = delegate (string Input)
            {
                return Input == "Y" ? true : false;
            };
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            STOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Customer";
            column.Footer = "";
            column.FieldName = "CNAME";
            column.FillGrid = true;
            column.Function = "ONEX.S_GETCUSTOMER(CUSTOMER) AS CNAME";
            STOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Salesman";
            column.Footer = "";
            column.FieldName = "SNAME";
            column.Function = "ONEX.S_GETSALESMAN(SALESMAN) AS SNAME";
            STOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            column.DataType = DGridDataType.String;
            column.Header = "City";
            column.Footer = "";
            column.FieldName = "CTNAME";
            // Uses the same ONEX.S_GETCITY('C', CUSTOMER) expression as the city condition in
            // Setfilter, so the shown city matches the filter.
            column.Function = "ONEX.S_CITYNAME(ONEX.S_GETCITY ('C', CUSTOMER)) AS CTNAME";
            STOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Location";
            column.Footer = "";
            column.FieldName = "LNAME";
            column.Function = "ONEX.GETLOCATION(ONEX.S_CUSTOMERLOCATION(CUSTOMER)) AS LNAME";
            STOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Amount";
            column.Footer = "";
            column.FieldName = "AMOUNT";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            STOGrid.Columns.Add(column);

            // Hiden Data
            column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            // Hidden primary key of the header row; ImportAsync reads it with
            // GetCurrentFieldValue("ID").
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.ToolTip = "Transaction ID";
            column.Footer = "";
            column.FieldName = "ID";
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            STOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            column.DataType = DGridDataType.String;
            column.Header = "SORT";
            column.Footer = "";
            column.FieldName = "HSORT";
            // Hidden column that supplies the grid's sort order.
            column.IsSortColumn = true;
            column.Hidden = true;
            STOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOGrid);
            column.DataType = DGridDataType.String;
            column.Header = "IM";
            column.Footer = "";
            // Raw IMPORTED text kept hidden so ImportAsync can compare it with "Y". The visible
            // IMP column only holds the checkbox form.
            column.FieldName = "IMPORTED";
            column.Hidden = true;
            STOGrid.Columns.Add(column);

            // The browse source is set and Start is called only after all columns are added.
            // Setfilter then applies the first filter, which reads Customers, so Customers must
            // already exist.
            STOGrid.BrowseData = new SQLBrowse(STOGrid, ConnectionString.Database, "ONEX.S_HEADER");
            STOGrid.Start();
            Setfilter();
        }

        private async void SAO_Click(object sender, RoutedEventArgs e)
        {
            // Dtype must be set before ImportAsync, because GetTransactionAsync reads it to choose
            // the document.
            Dtype = "SAO";
            await ImportAsync();
        }

        private async void SUO_Click(object sender, RoutedEventArgs e)
        {
            Dtype = "SUO";
            await ImportAsync();
        }

        /// <summary>
        /// Reads the current header's ID and IMPORTED values and loads that order unless the user
        /// declines a re-import. Id is reset first, so an invalid window, an empty grid or a failed
        /// field read all leave Id at 0 and nothing is loaded.
        /// </summary>
        private async Task<bool> ImportAsync()
        {
            Id = 0;
            string Imported = "";
            if (this.IsValid())
                if (STOGrid.HasRows())
                {
                    try
                    {
                        FieldValue Value = STOGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            Id = (int)Value.Value;
                        }
                        else
                        {
                            // A missing field is turned into an exception so the catch below
                            // resets Id and shows a single error.
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Value = STOGrid.GetCurrentFieldValue("IMPORTED");
                        if (Value.Present)
                        {
                            Imported = (string)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception ex)
                    {
                        Id = 0;
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            if (Id > 0)
            {
                bool GoAhead = true;
                // An order already marked 'Y' can still be imported again, but only after the user
                // confirms; answering No skips the load.
                if (Imported == "Y")
                {
                    if (AlertBox.MessageBoxEx("Selected order\nhas already been imported !\n\nAre you sure you want to import it again ?", "Import", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.No)
                    {
                        GoAhead = false;
                    }
                }
                if (GoAhead)
                {
                    // Any load error is caught and shown inside GetTransactionAsync, so nothing
                    // propagates from here.
                    await GetTransactionAsync();
                }
            }
            PushFocus();
            return true;
        }
        #endregion

        #region Items

        /// <summary>
        /// Column names and types follow the aliases of the detail query in GetTransactionAsync,
        /// and Utility.CopyTable fills this table from that result. FillData's casts depend on
        /// these types: int for GOODS and BATCH, decimal for CONVERSION, QUANTITY, PRICE and
        /// DISCOUNT, and string for FREE and NOTES.
        /// </summary>
        private void BuildTable()
        {
            Detail = new DataTable();
            DataColumn column = new DataColumn("SNO", typeof(int));
            Detail.Columns.Add(column);
            column = new DataColumn("GOODS", typeof(int));
            Detail.Columns.Add(column);
            column = new DataColumn("GNAME", typeof(string));
            Detail.Columns.Add(column);
            column = new DataColumn("ISBATCH", typeof(string));
            Detail.Columns.Add(column);
            column = new DataColumn("BATCH", typeof(int));
            Detail.Columns.Add(column);
            column = new DataColumn("BNAME", typeof(string));
            Detail.Columns.Add(column);
            column = new DataColumn("UNIT", typeof(string));
            Detail.Columns.Add(column);
            column = new DataColumn("CONVERSION", typeof(decimal));
            Detail.Columns.Add(column);
            column = new DataColumn("FREE", typeof(string));
            Detail.Columns.Add(column);
            column = new DataColumn("QUANTITY", typeof(decimal));
            Detail.Columns.Add(column);
            column = new DataColumn("PRICE", typeof(decimal));
            Detail.Columns.Add(column);
            column = new DataColumn("DISCOUNT", typeof(decimal));
            Detail.Columns.Add(column);
            column = new DataColumn("NOTES", typeof(string));
            Detail.Columns.Add(column);
        }

        /// <summary>
        /// Loads the header fields of order Id into a new GB and its detail rows into Detail, then
        /// switches to the items panel. Detail is cleared first, so a failed load leaves no stale
        /// items.
        /// </summary>
        private async Task<bool> GetTransactionAsync()
        {
            bool Done = false;
            Detail.Rows.Clear();
            SqlConnection Connection = null;
            try
            {
                StartWait();
                Connection = await ConnectionString.GetConnectionAsync();
                string cmd = "SELECT " +
                             "H.DATE, H.NUMBER, S.LACCOUNT AS ACCOUNT, L.LSALESMAN AS SALESMAN, R.LROUTE AS AREA, ONEX.GETACCOUNT(S.LACCOUNT) AS ANAME " +
                             "FROM " +
                             "ONEX.S_HEADER AS H INNER JOIN " +
                             "ONEX.S_CUSTOMER AS S ON H.CUSTOMER = S.ID INNER JOIN " +
                             "ONEX.S_SALESMAN AS L ON H.SALESMAN = L.ID INNER JOIN " +
                             "ONEX.S_ROUTE AS R ON S.ROUTE = R.ID " +
                             "WHERE H.ID = " + Id.ToString();
                SqlCommand Command = new SqlCommand(cmd, Connection);
                Command.CommandTimeout = 0;
                SqlDataAdapter DA = new SqlDataAdapter(Command);
                DataTable DT = await AsyncSQL.GetTable(DA);
                // The header query uses inner joins to customer, salesman and route, so a header
                // missing any of them returns no row. That case, and any count other than one,
                // raises "Could not read data".
                if (DT.Rows.Count == 1)
                {
                    GB = new GenBoxDirect();
                    // Both document and subdocument get the ID of the same document looked up from
                    // Dtype.
                    GB.document = Document.GetDocument(Dtype).ID;
                    GB.subdocument = Document.GetDocument(Dtype).ID;
                    DataRow DR = DT.Rows[0];
                    GB.refdate = DateExtension.GetJustDate((DateTime)DR["DATE"]);
                    GB.refnumber = (string)DR["NUMBER"];
                    GB.account = (int)DR["ACCOUNT"];
                    AccountName = (string)DR["ANAME"];
                    GB.salesman = (int)DR["SALESMAN"];
                    GB.route = (int)DR["AREA"];
                    // For goods with BATCH = 'N', the default batch is used with an empty name.
                    // For batch-maintained goods, the joined batch is used, or 0 and an empty name
                    // if there is none. The batch join matches both ID and goods, so a batch
                    // belonging to another item counts as none.
                    cmd = "SELECT " +
                         "0 AS SNO, G.ID AS GOODS, G.NAME AS GNAME, G.BATCH AS ISBATCH, IIF(G.BATCH = 'N', G.DEFBATCH, IIF(B.ID IS NOT NULL, B.ID, 0)) AS BATCH, IIF(G.BATCH = 'N', '', IIF(B.NAME IS NOT NULL, B.NAME, '')) AS BNAME, " +
                         "U.UNIT, U.CONVERSION, D.FREE, D.QUANTITY, D.PRICE, D.DISCOUNT, D.NOTES " +
                         "FROM " +
                         "ONEX.S_DETAIL AS D INNER JOIN " +
                         "ONEX.GOODS AS G ON D.GOODS = G.ID INNER JOIN " +
                         "ONEX.UNIT AS U ON G.UNIT = U.ID LEFT OUTER JOIN " +
                         "ONEX.BATCH AS B ON D.BATCH = B.ID AND D.GOODS = B.GOODS " +
                         "WHERE D.HEADER = " + Id.ToString();
                    // The same command and open connection are reused for the detail query.
                    Command.CommandText = cmd;
                    DataTable Items = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Replaces the 0 placeholders with line numbers in query order; for example,
                    // three rows become 1, 2 and 3.
                    for (int i = 0; i < Items.Rows.Count; i++)
                    {
                        Items.Rows[i]["SNO"] = i + 1;
                    }
                    Utility.CopyTable(Items, Detail);
                    Done = true;
                }
                else
                {
                    throw new DorlenoException("Could not read data !");
                }
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The panel switch happens only on success. MainPanel is disabled so the selected
            // header cannot change while its items are open; ReturnToMain undoes this.
            if (Done)
            {
                TType.Text = Dtype == "SAO" ? "Sales Order" : "Sales";
                // refdate is nullable, so a missing date gives an empty date text in the caption.
                Caption.Text = "Account : " + AccountName + "\nDate : " + GB.refdate?.ToString(Settings.Global.DateFormatString) + "  Number : " + GB.refnumber;
                MainPanel.IsEnabled = false;
                ItemsBorder.Visibility = Visibility.Visible;
                STOItemsGrid.Reset();
                PushItemsFocus();
            }
            return Done;
        }

        /// <summary>
        /// Defines the item grid columns over Detail through a BrowseTable. Changes made to Detail
        /// rows, as in Get_Batch, appear after RefreshGrid.
        /// </summary>
        public void StartItemsGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, STOItemsGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "#";
            column.Footer = "";
            column.FieldName = "SNO";
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            STOItemsGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOItemsGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "GNAME";
            column.FillGrid = true;
            STOItemsGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.CheckBox, STOItemsGrid);
            column.Header = "B";
            column.ToolTip = Settings.BatchCaption + " Maintained";
            column.Footer = "";
            column.FieldName = "ISBATCH";
            column.GetBool = delegate (string Input)
            {
                return Input == "Y" ? true : false;
            };
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            STOItemsGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOItemsGrid);
            column.DataType = DGridDataType.String;
            column.Header = Settings.BatchCaption;
            column.Footer = "";
            column.FieldName = "BNAME";
            STOItemsGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOItemsGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Unit";
            column.Footer = "";
            column.FieldName = "Unit";
            STOItemsGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.CheckBox, STOItemsGrid);
            column.Header = "F";
            column.ToolTip = "Free of Cost";
            column.Footer = "";
            column.FieldName = "FREE";
            column.GetBool = delegate (string Input)
            {
                return Input == "Y" ? true : false;
            };
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            STOItemsGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOItemsGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.FieldName = "QUANTITY";
            // The shown decimals and format come from the global settings: quantity settings here,
            // and the general number settings for price and discount.
            column.Decimals = Settings.Global.QuantityDecimals;
            column.FormatString = Settings.Global.QuantityFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            STOItemsGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOItemsGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Price";
            column.FieldName = "PRICE";
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            STOItemsGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, STOItemsGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Discount";
            column.FieldName = "DISCOUNT";
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            STOItemsGrid.Columns.Add(column);

            STOItemsGrid.BrowseData = new BrowseTable(STOItemsGrid, Detail);
            STOItemsGrid.Start();
        }

        /// <summary>
        /// Lets the user choose a batch for the current item, but only when the item is
        /// batch-maintained. The dialog starts from the row's current batch and goods and returns
        /// its choice in the same Value object.
        /// </summary>
        private void Get_Batch(object sender, RoutedEventArgs e)
        {
            if (STOItemsGrid.HasRows())
            {
                DataRow DR = STOItemsGrid.BrowseData.GetRow(STOItemsGrid.CurrentRow);
                if (DR != null)
                {
                    if ((string)DR["ISBATCH"] == "Y")
                    {
                        ReturnValue Value = new ReturnValue();
                        Value.ID = (int)DR["BATCH"];
                        Value.Goods = (int)DR["GOODS"];
                        Value.GoodsName = (string)DR["GNAME"];
                        SqlConnection Connection = null;
                        try
                        {
                            Goods.FastBatch FB = new Goods.FastBatch();
                            FB.RetParams = Value;
                            FB.Owner = this;
                            FB.ShowDialog();
                            // After a confirmed choice, the batch row is read for its CONVERSION.
                            // The batch ID, name and conversion are written into the Detail row,
                            // and FillData later uses that conversion when computing the quantity.
                            if (!Value.Cancelled)
                            {
                                Connection = ConnectionString.GetConnection();
                                SqlCommand myCommand = new SqlCommand("", Connection);
                                myCommand.CommandText = "SELECT * FROM ONEX.BATCH WHERE ID = " + Value.ID.ToString();
                                DataSet DS = new DataSet();
                                SqlDataAdapter DA = new SqlDataAdapter(myCommand);
                                DA.Fill(DS, "T");
                                DataTable DT = DS.Tables["T"];
                                // Anything other than exactly one batch row leaves the Detail row
                                // unchanged and reports an invalid batch.
                                if (DT.Rows.Count == 1)
                                {
                                    DR["BATCH"] = Value.ID;
                                    DR["BNAME"] = Value.Name;
                                    DR["CONVERSION"] = DT.Rows[0]["CONVERSION"];
                                    STOItemsGrid.RefreshGrid();
                                }
                                else
                                {
                                    throw new DorlenoException("Invalid " + Settings.BatchCaption + " !");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionMessage.ShowError(ex, Title);
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(Connection);
                        }
                    }
                }
            }
            PushItemsFocus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Detail and GB are left as they are; the next GetTransactionAsync clears and replaces
        /// them.
        /// </summary>
        private void ReturnToMain()
        {
            ItemsBorder.Visibility = Visibility.Hidden;
            MainPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Copies Detail into GB.lines and validates each row. The first invalid row throws, so
        /// Save_Click shows the error and never reaches WriteGenBoxAsync. GB.lines may then hold
        /// the rows copied so far, but they are cleared again at the start of the next call.
        /// </summary>
        private void FillData()
        {
            GB.lines.Rows.Clear();
            foreach (DataRow DR in Detail.Rows)
            {
                DataRow DRN = GB.lines.NewRow();
                int GoodsID = (int)DR["GOODS"];
                int BatchID = (int)DR["BATCH"];
                // FREE is upper-cased first, so 'y' and 'n' pass the check below.
                string Free = ((string)DR["FREE"]).ToUpper();
                decimal Quantity = (decimal)DR["QUANTITY"];
                // The quantity is converted with the row's CONVERSION before validation, so it is
                // the converted value that must be positive.
                Quantity = GenBoxDirect.GetQuantity(Quantity, (decimal)DR["CONVERSION"]);
                decimal Rate = (decimal)DR["PRICE"];
                decimal Discount = (decimal)DR["DISCOUNT"];
                string notes = (string)DR["NOTES"];
                if ((GoodsID == 0) || (BatchID == 0))
                {
                    throw new DorlenoException("Invalid item or no batch !");
                }
                // A zero price is rejected even when the line is marked free.
                if ((Quantity <= 0) || (Rate <= 0))
                {
                    throw new DorlenoException("Invalid quantity or price !");
                }
                if ((Free != "Y") && (Free != "N"))
                {
                    throw new DorlenoException("Invalid free marker !");
                }
                if (Discount < 0)
                {
                    throw new DorlenoException("Invalid discount !");
                }
                DRN["GOODS"] = GoodsID;
                // Barcode and batch number are left empty because the batch is given by its ID.
                DRN["BARCODE"] = "";
                DRN["BATCH"] = BatchID;
                DRN["BATCHNUMBER"] = "";
                DRN["QUANTITY"] = Quantity;
                DRN["FREE"] = Free;
                DRN["RATE"] = Rate;
                DRN["DISCOUNT"] = Discount;
                DRN["NARRATION"] = notes;
                GB.lines.Rows.Add(DRN);
            }
            // A loaded order with no detail rows cannot be saved.
            if (GB.lines.Rows.Count == 0)
            {
                throw new DorlenoException("No line items to save !");
            }
            return;
        }

        /// <summary>
        /// Writes GB and then marks the source order as imported. AMsg keeps the failure text
        /// unless ExecuteNonQueryAsync completes. If the write succeeds but marking fails, the
        /// error is shown first, and the final message still reports the saved document with "Could
        /// not mark Order as imported !".
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            string Msg = "", AMsg = "Could not mark Order as imported !";
            SqlConnection Connection = null;
            try
            {
                StartWait();
                FillData();
                // Item1 is the success flag, Item2 is passed as @TRANS, and Item3 is shown as the
                // saved document's reference in the message.
                Tuple<bool, int, string> Result = await GB.WriteGenBoxAsync();
                Done = Result.Item1;
                if (Done)
                {
                    Msg = "Saved " + (Dtype == "SAO" ? "Sales Order" : "Sales") + " Document : " + Result.Item3;
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand("EXEC ONEX.S_SETIMPORTED @OPERATOR, @SESSION, @TRANS, @HEADER, @REFDATE, @REFNUMBER; ", Connection);
                    Command.CommandTimeout = 0;
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@TRANS", Result.Item2);
                    Command.Parameters.AddWithValue("@HEADER", Id);
                    if (GB.refdate.HasValue)
                    {
                        Command.Parameters.AddWithValue("@REFDATE", GB.refdate.Value);
                    }
                    else
                    {
                        // A null refdate is sent as DBNull, since AddWithValue cannot take a null
                        // here.
                        Command.Parameters.AddWithValue("@REFDATE", DBNull.Value);
                    }
                    Command.Parameters.AddWithValue("@REFNUMBER", GB.refnumber);
                    await Command.ExecuteNonQueryAsync();
                    AMsg = "Marked order as imported.";
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                // Done depends only on the document write, so the panel closes and the header grid
                // refreshes whenever the document was saved, whether or not the order was marked.
                if (Done)
                {
                    Msg = Msg + "\n" + AMsg;
                    AlertBox.MessageBoxEx(Msg, "Import", MessageBoxButton.OK, MessageBoxImage.Information, false);
                    ReturnToMain();
                    STOGrid.RepositionRefresh();
                }
            }
        }

        #endregion

    }
}
