/*
 * Lists online order headers from OHEAD, filtered by a WHERE fragment built from the date range,
 * the ticked user-type radio button with its entity, and the Processed box. Window_Loaded opens
 * Connection, which the grid and GetDateSort share until the window closes. GetFilter builds
 * the fragment, SetFilters hands it to the grid, and RefreshGrid reloads. Process, View, Delete
 * and Revert act on the current row's hidden ID. GetOrder loads that order into Order on its own
 * connection. The caller sets IsExport before showing and reads IsExported and Order after close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
    public partial class OnlineOrders : Window
    {
        /// <summary>
        /// Sort-key strings returned by GETDATESORT for the From and To dates; GetDateSort fills
        /// them, and GetFilter pastes them into the filter as quoted literals.
        /// </summary>
        private string FromDate;
        private string ToDate;
        /// <summary>
        /// StartGrid and SetFilters both register the filter under this same key, so every refresh
        /// refers to the same filter entry on the grid.
        /// </summary>
        private string FilterName = "OLF";
        /// <summary>
        /// Opened in Window_Loaded and used by the grid's SQLBrowse and by GetDateSort; it is
        /// closed when the window closes. GetOrder and Revert_Click declare their own local connections,
        /// which hide this field.
        /// </summary>
        private SqlConnection Connection;

        public OnlineOrder Order;
        /// <summary>
        /// With Processed unticked, this decides whether Process is enabled; it is also passed to
        /// each OnlineOrder that GetOrder creates.
        /// </summary>
        public bool IsExport;
        /// <summary>
        /// Set true by Process once an order is accepted; it is reset when ViewOrder leaves the
        /// order invalid, and Exit sets it back to false.
        /// </summary>
        public bool IsExported = false;

        private bool Started = false;

        public OnlineOrders()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            Closed += (s, e) => ConnectionString.CloseConnection(Connection);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the grid exists, so button states come from the permission and the
            // Processed box as they stand at load.
            EnableControls();

            try
            {
                // If opening the connection or building the grid throws, the error is shown and
                // the window stays open without a working grid.
                Connection = ConnectionString.GetConnection();
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }

            Started = true;

            PushFocus();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            IsExported = false;
            CloseWindow();
        }

        private void CloseWindow()
        {
            // The Closed handler set in the constructor closes the connection.
            this.Close();
        }

        public void PushFocus()
        {
            OnlineGrid.Focus();
        }

        /// <summary>
        /// Columns with a Function are computed in the query; each Function string ends with an
        /// alias equal to its FieldName, e.g. "AS PART" for PART, so the grid can find the computed
        /// value under that name.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            OnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            OnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "PART";
            Column.Function = "PELRINEX.GETONLINENAME (USERTYPE, USERID, ACCOUNT) AS PART";
            Column.FillGrid = true;
            OnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.PathBox, OnlineGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "U";
            Column.ToolTip = "Urgent";
            Column.Footer = "";
            Column.FieldName = "UR";
            Column.GeometryName = Geometries.Ellipse;
            Column.StrokeThickness = 1d;
            Column.BrushType = DGridBrushType.Radial;
            // URGENT 'Y' gives 'Red'; any other value, including NULL (because NULL = 'Y' is not
            // true), gives 'DarkCyan'.
            Column.Function = "IIF(URGENT = 'Y','Red','DarkCyan') AS UR";
            OnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Items";
            Column.ToolTip = "Number of Items";
            Column.Footer = "";
            Column.FieldName = "IC";
            Column.Function = "PELRINEX.GETONLINECOUNT(ID) AS IC";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            OnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMT";
            Column.Width = 108d;
            Column.Function = "PELRINEX.GETONLINEAMOUNT(ID) AS AMT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            OnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Message";
            Column.Footer = "";
            Column.FieldName = "MESSAGE";
            // MESSAGE, TRANSORT and ID are hidden but still fetched: GridAfterPaint reads MESSAGE,
            // while GetOrder, Delete and Revert read ID from the current row.
            Column.Hidden = true;
            OnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "TRANSORT";
            Column.IsSortColumn = true;
            Column.Hidden = true;
            OnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            OnlineGrid.Columns.Add(Column);

            // GetFilter calls GetDateSort, which runs on Connection, so the connection must
            // already be open when this runs.
            string Filter = GetFilter();
            if (!string.IsNullOrEmpty(Filter))
            {
                Dictionary<string, string> WhereClauses = new Dictionary<string, string>();
                WhereClauses.Add(FilterName, Filter);
                OnlineGrid.BrowseData = new SQLBrowse(OnlineGrid, ConnectionString.Database, "PELRINEX.OHEAD", Connection, WhereClauses);
            }
            else
            {
                OnlineGrid.BrowseData = new SQLBrowse(OnlineGrid, ConnectionString.Database, "PELRINEX.OHEAD", Connection, null);
            }
            OnlineGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            OnlineGrid.Start();
        }

        /// <summary>
        /// After each paint, the Message line shows the current row's MESSAGE text and is blank for
        /// an empty grid. If the field is missing, a read error is raised and shown.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            Message.Text = "";
            
            if (OnlineGrid.HasRows())
            {
                try
                {
                    FieldValue F = OnlineGrid.GetCurrentFieldValue("MESSAGE");
                    if (F.Present)
                    {
                        Message.Text = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception e)
                {
                    ExceptionMessage.ShowError(e, this.Title);
                }
            }
        }

        /// <summary>
        /// Turns the From and To dates into sort keys with GETDATESORT, reusing one command and
        /// replacing its single parameter between the two calls. On any error it shows the message
        /// and returns false. GetFilter then omits the date and status conditions entirely, so the
        /// grid shows all dates and statuses for the chosen user type.
        /// </summary>
        public bool GetDateSort()
        {
            bool Done = false;
            try
            {
                SqlCommand scmd = new SqlCommand("SELECT PELRINEX.GETDATESORT(@DATE);", Connection);

                scmd.Parameters.AddWithValue("@DATE", ((DateTime)From.Date.Value.Date).GetJustDate());
                FromDate = (string)scmd.ExecuteScalar();
                scmd.Parameters[0].Value = ((DateTime)To.Date.Value.Date).GetJustDate();
                ToDate = (string)scmd.ExecuteScalar();
                Done = true;
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
            return Done;
        }

        /// <summary>
        /// Starts from TYPE = 'O'. The radio buttons share one group, so at most one user-type
        /// block is added, and an entity ID of 0 or less means all users of that type. Example:
        /// People ticked with ID 15, dates resolved, Processed unticked gives "TYPE = 'O' AND
        /// USERTYPE = 'P' AND USERID = 15 AND DATESORT &gt;= '…' AND DATESORT &lt;= '…' AND STATUS
        /// = 'C'".
        /// </summary>
        public string GetFilter()
        {
            string Filter = "TYPE = 'O'";

            if (RAccount.IsChecked == true)
            {
                Filter += " AND USERTYPE = 'A'";

                if (Account.ID > 0)
                    Filter += " AND USERID = " + Account.ID.ToString();
            }

            if (RPeople.IsChecked == true)
            {
                Filter += " AND USERTYPE = 'P'";

                if (People.ID > 0)
                    Filter += " AND USERID = " + People.ID.ToString();
            }

            if (RCard.IsChecked == true)
            {
                Filter += " AND USERTYPE = 'C'";

                if (Card.ID > 0)
                    Filter += " AND USERID = " + Card.ID.ToString();
            }

            if (RSalesman.IsChecked == true)
            {
                Filter += " AND USERTYPE = 'S'";

                if (Salesman.ID > 0)
                    Filter += " AND USERID = " + Salesman.ID.ToString();
            }

            if (GetDateSort())
            {
                // Only an unticked box selects 'C'. Ticked selects 'P', and so does an
                // indeterminate null state, because null == false is false.
                Filter += " " + "AND DATESORT >= '" + FromDate + "' AND DATESORT <= '" + ToDate + "' AND STATUS = '" + (Processed.IsChecked == false ? "C" : "P") + "'";
            }

            return Filter;
        }

        /// <summary>
        /// Builds a fresh filter and stores it on the grid under FilterName; RefreshGrid resets the
        /// grid only when this returns true.
        /// </summary>
        public bool SetFilters()
        {
            string Filter = GetFilter();
            if (!string.IsNullOrEmpty(Filter))
            {
                OnlineGrid.AddWhere(FilterName, Filter);
                return true;
            }
            return false;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        /// <summary>
        /// Rebuilds the filter, reloads the grid, and then recomputes button states, since
        /// Processed may have changed since the last refresh.
        /// </summary>
        public void RefreshGrid()
        {
            if (SetFilters())
                OnlineGrid.Reset();

            EnableControls();
            PushFocus();
        }

        /// <summary>
        /// Without the PriceUpdate permission nothing changes here, so EditPanel keeps the disabled
        /// state set in the window markup. With the permission, Process is enabled only when
        /// IsExport is true and Processed is unticked, and Revert only when Processed is ticked.
        /// Example: IsExport true and Processed unticked gives Process on and Revert off.
        /// </summary>
        private void EnableControls()
        {
            if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.PriceUpdate))
            {
                EditPanel.IsEnabled = true;
                ProcessButton.IsEnabled = IsExport;
                if (IsExport)
                {
                    ProcessButton.IsEnabled = !(bool)Processed.IsChecked;
                }
                RevertButton.IsEnabled = (bool)Processed.IsChecked;
            }
        }

        /// <summary>
        /// Always replaces Order with a new instance; callers then test Order.IsValid, which this
        /// method sets true only after exactly one header row and at least one item row are loaded.
        /// An empty grid, an ID of 0, a missing header or any error skips that step. Errors are
        /// shown here, so callers only check IsValid.
        /// </summary>
        private void GetOrder()
        {
            Order = new OnlineOrder(IsExport);
            if (this.IsValid())
            {
                if (OnlineGrid.HasRows())
                {
                    int Id = 0;

                    SqlConnection Connection = null;
                    try
                    {
                        FieldValue F = OnlineGrid.GetCurrentFieldValue("ID");
                        if (F.Present)
                        {
                            Id = (int)F.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        if (Id > 0)
                        {
                            // A local connection separate from the field, closed in finally
                            // whether the load succeeds or throws.
                            Connection = ConnectionString.GetConnection();

                            string sqlText = "SELECT H.*, PELRINEX.GETONLINENAME (USERTYPE, USERID, ACCOUNT) AS NAME FROM PELRINEX.OHEAD AS H " +
                                                "WHERE ID = @ID";
                            SqlCommand command = new SqlCommand(sqlText, Connection);
                            command.Parameters.AddWithValue("@ID", Id);

                            DataSet ds = new DataSet();
                            SqlDataAdapter da = new SqlDataAdapter(command);
                            da.Fill(ds, "T");
                            DataTable Temp = ds.Tables["T"];

                            // Exactly one header row is required; zero rows are reported as the
                            // order not being available.
                            if (Temp.Rows.Count == 1)
                            {
                                DataRow dr = Temp.Rows[0];

                                Order.Id = Id;
                                Order.Type = (string)dr["TYPE"];
                                Order.UserType = (string)dr["USERTYPE"];
                                Order.UserId = (int)dr["USERID"];
                                Order.Account = (int)dr["ACCOUNT"];
                                Order.Status = (string)dr["STATUS"];
                                Order.Name = (string)dr["NAME"];
                                Order.Urgent = (dr["URGENT"] as string) == "Y";
                                Order.Date = (DateTime)dr["DATE"];
                                Order.Number = (string)dr["NUMBER"];
                                Order.Message = (string)dr["MESSAGE"];

                                sqlText = "SELECT D.*, G.NAME, G.BATCH AS ISBATCH, G.ITEM AS ISSERIAL, G.DEFBATCH AS BATCHNO, B.NAME AS BATCHNAME FROM PELRINEX.ODETAIL AS D " +
                                                    "INNER JOIN PELRINEX.GOODS AS G ON D.GOODS = G.ID " +
                                                    "LEFT OUTER JOIN PELRINEX.BATCH AS B ON G.DEFBATCH = B.ID " +
                                                    "WHERE D.OHEAD = @ID";
                                // The same command, with its @ID parameter, is reused so that the
                                // item rows are read for the same header that was just loaded.
                                command.CommandText = sqlText;

                                ds = new DataSet();
                                da = new SqlDataAdapter(command);
                                da.Fill(ds, "T");
                                Order.T = ds.Tables["T"];

                                if (Order.T.Rows.Count == 0)
                                {
                                    throw new DorlenoException("No item(s) in this Purchase Order !");
                                }
                                else
                                {
                                    foreach (DataRow dr1 in Order.T.Rows)
                                    {
                                        // For batch-tracked items, the default batch from the join
                                        // is cleared to 0 with an empty name. Order.IsBatch is
                                        // set, which makes Process open ViewOrder before accepting
                                        // the order.
                                        if ((string)dr1["ISBATCH"] == "Y")
                                        {
                                            dr1["BATCHNO"] = 0;
                                            dr1["BATCHNAME"] = "";
                                            Order.IsBatch = true;
                                        }
                                    }
                                }

                                Order.IsValid = true;
                            }
                            else
                            {
                                throw new DorlenoException("Selected Purchase Order not available now !");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionMessage.ShowError(e, this.Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only while unprocessed orders are listed. An order without batch items is accepted
        /// at once: IsExported becomes true and the window closes. A batch order is marked invalid
        /// before ViewOrder opens. The window then closes only if Order.IsValid is true again after
        /// the dialog; otherwise IsExported is reset and the window stays open.
        /// </summary>
        private void Process_Click(object sender, RoutedEventArgs e)
        {
            if (Processed.IsChecked == false)
            {
                GetOrder();
                if (Order.IsValid)
                {
                    IsExported = true;
                    if (Order.IsBatch)
                    {
                        Order.IsValid = false;
                        try
                        {
                            ViewOrder View = new ViewOrder();
                            View.Order = Order;
                            View.Owner = this;
                            View.ShowDialog();
                        }
                        catch (Exception E)
                        {
                            ExceptionMessage.ShowError(E, this.Title);
                        }
                    }
                    if (Order.IsValid)
                        CloseWindow();
                    else
                        IsExported = false;
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Uses the same load as Process but switches IsExport off on the loaded order before
        /// ViewOrder receives it; nothing here changes IsExported or closes the window.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            GetOrder();
            if (Order.IsValid)
            {
                try
                {
                    Order.IsExport = false;
                    ViewOrder View = new ViewOrder();
                    View.Order = Order;
                    View.Owner = this;
                    View.ShowDialog();
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// With an empty grid, Ohead stays 0 and that value is passed to DeleteOlOrder. The grid is
        /// refreshed afterwards in every case, including after an error.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            int Ohead = 0;
            try
            {
                if (OnlineGrid.HasRows())
                {
                    FieldValue F = OnlineGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        Ohead = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                DeleteOlOrder Delete = new DeleteOlOrder();
                Delete.Ohead = Ohead;
                Delete.Owner = this;
                Delete.ShowDialog();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, this.Title);
            }

            RefreshGrid();
        }

        /// <summary>
        /// Asks for confirmation only when the grid has rows. OLPOREVERSE receives the operator and
        /// session from Settings along with the order ID. The grid reloads only after the call
        /// succeeds; on failure the error is shown and the list stays as it was.
        /// </summary>
        private void Revert_Click(object sender, RoutedEventArgs e)
        {
            int Ohead = 0;

            bool Done = false;
            if (OnlineGrid.HasRows() && AlertBox.MessageBoxEx("Selected Online Order is already processed !\nAre you sure you want to revert the status ?", "Revert", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SqlConnection Connection = null;
                try
                {
                    FieldValue F = OnlineGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        Ohead = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Connection = ConnectionString.GetConnection();

                    const string sqlText = "EXEC PELRINEX.OLPOREVERSE @OPERATOR, @SESSION, @OHEAD; ";

                    SqlCommand Command = new SqlCommand(sqlText, Connection);

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@OHEAD", Ohead);

                    Command.ExecuteNonQuery();
                    Done = true;
                }
                catch (Exception E)
                {
                    Done = false;
                    ExceptionMessage.ShowError(E, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
            if (Done) RefreshGrid();
            PushFocus();
        }
    }
}
