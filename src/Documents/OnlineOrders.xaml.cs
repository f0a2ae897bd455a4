/*
 * Browses online orders in ONEX.OHEAD through a grid, filtered by user type, user, date range and
 * processed status. From the grid the user can take an order for export, view it, delete it or
 * revert a processed one. One connection lasts as long as the window and serves the grid and
 * GetDateSort. GetOrder and Revert_Click each open and close their own connection. GetFilter
 * builds a SQL condition that is stored on the grid under FilterName; RefreshGrid rebuilds it and
 * resets the grid. Process_Click loads the selected order into Order and closes the window with
 * IsExported true once the order is valid. Batch-tracked orders first pass through ViewOrder.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Dorleno.Documents
{
    public partial class OnlineOrders : Window
    {
        /// <summary>
        /// The key under which the filter condition is handed to the grid. SetFilters reuses it, so
        /// a refresh supplies the condition again under the same name.
        /// </summary>
        private string FilterName = "OLF";
        /// <summary>
        /// Sortable date strings returned by ONEX.GETDATESORT. They stay null until GetDateSort
        /// succeeds.
        /// </summary>
        private string? FromDate;
        private string? ToDate;
        private SqlConnection Connection;
        /// <summary>
        /// GetOrder replaces it with a new object on every call. Its IsValid is set true only after
        /// both the head and the detail rows load.
        /// </summary>
        public OnlineOrder Order;
        /// <summary>
        /// Set by the caller. It decides whether the Process button can be enabled and is passed
        /// into each new OnlineOrder.
        /// </summary>
        public bool IsExport;
        /// <summary>
        /// True only when Process_Click closes the window with a valid order. Exit sets it false.
        /// </summary>
        public bool IsExported;
        private bool Started;

        public OnlineOrders()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
            Closed += (s, e) => ConnectionString.CloseConnection(Connection);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before any connection is opened, because it only reads permissions and check
            // boxes.
            EnableControls();
            
            try
            {
                // This connection lives as long as the window. The grid browses through it, and
                // it is closed when the window closes.
                Connection = ConnectionString.GetConnection();
                StartGrid();
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, Title);
            }
            
            Started = true;
            
            PushFocus();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Leaving through Exit reports that no order was exported.
            IsExported = false;
         
            CloseWindow();
        }

        private void CloseWindow()
        {
            // The Closed handler set in the constructor closes the connection.
            Close();
        }

        #region Window Grid

        public void PushFocus()
        {
            OnlineGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn C = new(DGridColumnType.TextBox, OnlineGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            OnlineGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, OnlineGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            OnlineGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, OnlineGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "PART",
                Function = "ONEX.GETONLINENAME (USERTYPE, USERID, ACCOUNT) AS PART",
                FillGrid = true
            };
            OnlineGrid.Columns.Add(C);

            C = new(DGridColumnType.PathBox, OnlineGrid)
            {
                DataType = DGridDataType.String,
                Header = "U",
                ToolTip = "Urgent",
                Footer = "",
                FieldName = "UR",
                GeometryName = Geometries.Ellipse,
                StrokeThickness = 1,
                BrushType = DGridBrushType.Radial,
                Function = "IIF(URGENT = 'Y','Red','DarkCyan') AS UR"
            };
            OnlineGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, OnlineGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Items",
                ToolTip = "Number of Items",
                Footer = "",
                FieldName = "IC",
                Function = "ONEX.GETONLINECOUNT(ID) AS IC",
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OnlineGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, OnlineGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMT",
                Width = 108,
                Function = "ONEX.GETONLINEAMOUNT(ID) AS AMT",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OnlineGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, OnlineGrid)
            {
                DataType = DGridDataType.String,
                Header = "Message",
                Footer = "",
                FieldName = "MESSAGE",
                Hidden = true
            };
            OnlineGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, OnlineGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "TRANSORT",
                IsSortColumn = true,
                Hidden = true
            };
            OnlineGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, OnlineGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OnlineGrid.Columns.Add(C);

            var Filter = GetFilter();
            
            if (!string.IsNullOrEmpty(Filter))
            {
                // The filter is passed to the browser under FilterName so a later AddWhere with
                // the same key can supply it again.
                Dictionary<string, string> Where = new()
                {
                    { FilterName, Filter }
                };

                OnlineGrid.BrowseData = new SQLBrowse
                    (OnlineGrid, ConnectionString.Database, "ONEX.OHEAD", Connection, Where);
            }
            else
                OnlineGrid.BrowseData = new SQLBrowse
                    (OnlineGrid, ConnectionString.Database, "ONEX.OHEAD", Connection, null);
           
            OnlineGrid.AfterPaintAction = GridAfterPaint;

            OnlineGrid.Start();
        }

        public void GridAfterPaint(DGrid Grid)
        {
            // Cleared first so an empty grid leaves no stale message behind.
            Message.Text = "";

            if (OnlineGrid.HasRows())
            {
                try
                {
                    // After every repaint, shows the current row's MESSAGE. A missing field raises
                    // DataReadError, which is reported in a message box.
                    FieldValue Value = OnlineGrid.GetCurrentFieldValue("MESSAGE");

                    if (Value.Present)
                        Message.Text = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, Title);
                }
            }
        }

        #endregion Window Grid

        public bool GetDateSort()
        {
            bool retValue = false;

            try
            {
                // Runs on the window's shared connection. The same command is executed twice, with
                // only its parameter value changed between the From and To dates.
                SqlCommand Command = new("SELECT ONEX.GETDATESORT(@DATE);", Connection);

                Command.Parameters.AddWithValue("@DATE", From.Date.Value.Date.GetJustDate());

                FromDate = (string)Command.ExecuteScalar();

                Command.Parameters[0].Value = To.Date.Value.Date.GetJustDate();

                ToDate = (string)Command.ExecuteScalar();

                retValue = true;
            }
            catch (Exception error)
            {
                // Any failure is shown and false is returned. FromDate and ToDate then keep their
                // earlier values, and GetFilter leaves out the date and status conditions.
                ExceptionMessage.ShowError(error, "Error");
            }

            return retValue;
        }

        public string GetFilter()
        {
            // Every filter starts with TYPE = 'O' and grows by AND clauses. For example, People
            // ticked with ID 42, working dates and Processed unticked give TYPE = 'O' AND USERTYPE
            // = 'P' AND USERID = 42 AND DATESORT >= from AND DATESORT <= to AND STATUS = 'C'.
            string Filter = "TYPE = 'O'";

            if (RAccount.IsChecked == true)
            {
                Filter += " AND USERTYPE = 'A'";

                // An ID of 0 or less keeps every user of the chosen type.
                if (Account.ID > 0)
                    Filter += " AND USERID = " + Account.ID;
            }

            if (RPeople.IsChecked == true)
            {
                Filter += " AND USERTYPE = 'P'";

                if (People.ID > 0)
                    Filter += " AND USERID = " + People.ID;
            }

            if (RCard.IsChecked == true)
            {
                Filter += " AND USERTYPE = 'C'";

                if (Card.ID > 0)
                    Filter += " AND USERID = " + Card.ID;
            }

            if (RSalesman.IsChecked == true)
            {
                Filter += " AND USERTYPE = 'S'";

                if (Salesman.ID > 0)
                    Filter += " AND USERID = " + Salesman.ID;
            }

            // The status condition rides with the date range. If the date lookup fails, both
            // processed and unprocessed orders are listed. Status is 'C' unless Processed is
            // ticked, in which case it is 'P'.
            if (GetDateSort())
                Filter += " AND DATESORT >= '" + FromDate + "'" +
                        " AND DATESORT <= '" + ToDate + "'" +
                        " AND STATUS = '" + (Processed.IsChecked == false ? "C": "P") + "'";

            return Filter;
        }

        public bool SetFilters()
        {
            var Filter = GetFilter();
            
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

        public void RefreshGrid()
        {
            // The grid is reset only when a filter was produced.
            if (SetFilters())
                OnlineGrid.Reset();

            EnableControls();
            
            PushFocus();
        }

        private void EnableControls()
        {
            // Without the PriceUpdate permission the buttons keep whatever state the window markup
            // gives them.
            if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.PriceUpdate))
            {
                EditPanel.IsEnabled = true;

                // Export
                ProcessButton.IsEnabled = IsExport;

                if (IsExport)
                    ProcessButton.IsEnabled = !(bool)Processed.IsChecked!;

                // Revert
                RevertButton.IsEnabled = (bool)Processed.IsChecked!; 
            }
        }

        #region Actions

        private void GetOrder()
        {
            // A fresh order is created before any check, so an early return or error leaves
            // IsValid unset rather than carrying over the previous order.
            Order = new(IsExport);

            if (this.IsValid())
            {
                if (OnlineGrid.HasRows())
                {
                    int Id = 0;
                    
                    SqlConnection? Connection = null;

                    try
                    {
                        FieldValue Value = OnlineGrid.GetCurrentFieldValue("ID");

                        if (Value.Present)
                            Id = (int)Value.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError); ;

                        // An ID of 0 loads nothing and leaves the order invalid without an error.
                        if (Id > 0)
                        {
                            Connection = ConnectionString.GetConnection();

                            string Sql = "SELECT H.*, ONEX.GETONLINENAME (USERTYPE, USERID, ACCOUNT) AS NAME " +
                                        "FROM ONEX.OHEAD AS H WHERE ID = " + Id;

                            SqlCommand Command = new(Sql, Connection);

                            DataSet DS = new();

                            SqlDataAdapter HeadAdapter = new(Command);
                            HeadAdapter.Fill(DS, "T");
                            
                            DataTable h = DS.Tables["T"];

                            // Exactly one head row is required; anything else is reported as the
                            // order no longer being available.
                            if (h.Rows.Count == 1)
                            {
                                DataRow r = h.Rows[0];

                                Order.Id = Id;
                                Order.Type = (string)r["TYPE"];
                                Order.UserType = (string)r["USERTYPE"];
                                Order.UserId = (int)r["USERID"];
                                Order.Account = (int)r["ACCOUNT"];
                                Order.Status = (string)r["STATUS"];  
                                Order.Name = (string)r["NAME"];
                                // URGENT is read with as, so a null value counts as not urgent.
                                // The other columns are cast directly and throw on null.
                                Order.Urgent = (r["URGENT"] as string) == "Y";
                                Order.Date = (DateTime)r["DATE"];
                                Order.Number = (string)r["NUMBER"];
                                Order.Message = (string)r["MESSAGE"];

                                // Detail
                                Sql = "SELECT D.*, G.NAME, G.BATCH AS ISBATCH, G.ITEM AS ISSERIAL, G.DEFBATCH AS BATCHNO, B.NAME AS BATCHNAME " + 
                                        "FROM ONEX.ODETAIL AS D " +
                                        "INNER JOIN ONEX.GOODS AS G ON D.GOODS = G.ID " + 
                                        "LEFT OUTER JOIN ONEX.BATCH AS B ON G.DEFBATCH = B.ID " +
                                        "WHERE D.OHEAD = " + Id;

                                Command.CommandText = Sql;

                                // A new DataSet keeps the detail rows from being filled into the
                                // head table that already exists under the name T.
                                DS = new();
                                SqlDataAdapter DetailAdapter = new(Command);
                                DetailAdapter.Fill(DS, "T");
                                Order.T = DS.Tables["T"];

                                // An order with no detail lines is rejected.
                                if (Order.T.Rows.Count == 0)
                                    throw new DorlenoException("No item(s) in this Purchase Order !");

                                // Check Batch
                                foreach (DataRow DetailRow in Order.T.Rows)
                                    if ((string)DetailRow["ISBATCH"] == "Y")
                                    {
                                        // For batch-tracked goods the default batch is cleared to
                                        // 0 and an empty name, so none is preselected. IsBatch
                                        // then makes Process_Click open ViewOrder.
                                        DetailRow["BATCHNO"] = 0;
                                        DetailRow["BATCHNAME"] = "";
                                        Order.IsBatch = true;
                                    }

                                Order.IsValid = true;
                            }
                            else
                                throw new DorlenoException("Selected Purchase Order not available now !");
                        }
                    }
                    catch (Exception error)
                    {
                        ExceptionMessage.ShowError(error, Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
        }

        private void Process_Click(object sender, RoutedEventArgs e)
        {
            // Processing applies only while unprocessed orders are listed.
            if ((bool)Processed.IsChecked! == false)
            {
                GetOrder();

                if (Order.IsValid)
                {
                    IsExported = true;
                    
                    if (Order.IsBatch)
                    {
                        // A batch order is marked invalid before the dialog opens. The window
                        // closes only if the order is valid again once ViewOrder returns.
                        Order.IsValid = false;

                        try
                        {
                            ViewOrder Window = new() { Order = Order, Owner = this };

                            Window.ShowDialog();
                        }
                        catch (Exception error)
                        {
                            ExceptionMessage.ShowError(error, Title);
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

        private void View_Click(object sender, RoutedEventArgs e)
        {
            GetOrder();
            
            if (Order.IsValid)
            {
                try
                {
                    // Clears export on the loaded order before it is shown.
                    Order.IsExport = false;
                    
                    ViewOrder Window = new() { Order = Order, Owner= this };
                    
                    Window.ShowDialog();
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, Title);
                }
            }

            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            int Id = 0;

            try
            {
                if (OnlineGrid.HasRows())
                {
                    FieldValue Value = OnlineGrid.GetCurrentFieldValue("ID");

                    if (Value.Present)
                        Id = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }

                // With an empty grid, Id stays 0 and the dialog still opens with that value.
                DeleteOlOrder Window = new()
                {
                    Ohead = Id,
                    Owner = this
                };

                Window.ShowDialog();
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, Title);
            }

            // The grid is refreshed whatever the dialog did, so a deleted order disappears from
            // the list.
            RefreshGrid();
        }

        private void Revert_Click(object sender, RoutedEventArgs e)
        {
            int Id = 0;
            bool retValue = false;

            // Runs only when there is a current row and the user answers Yes.
            if (OnlineGrid.HasRows() && AlertBox.MessageBoxEx
            (
                "Selected Online Order is already processed !\nAre you sure you want to revert the status ?",
                "Revert", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes
            )
            {
                SqlConnection? Connection = null;

                try
                {
                    FieldValue Value = OnlineGrid.GetCurrentFieldValue("ID");

                    if (Value.Present)
                        Id = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError); ;
                    
                    Connection = ConnectionString.GetConnection();

                    SqlCommand Delete = new("EXEC ONEX.OLPOREVERSE @OPERATOR, @SESSION, @OHEAD; ", Connection);

                    // The stored procedure is called with the operator and session from Settings,
                    // together with the order ID.
                    Delete.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Delete.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Delete.Parameters.AddWithValue("@OHEAD", Id);
                    
                    Delete.ExecuteNonQuery();

                    retValue = true;
                }
                catch (Exception error)
                {
                    retValue = false;

                    ExceptionMessage.ShowError(error, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }

            // The grid reloads only after a successful revert.
            if (retValue)
                RefreshGrid();
            
            PushFocus();
        }

        #endregion Actions
    }
}
