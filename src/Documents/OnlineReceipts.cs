/*
 * Lists online receipts from ONEX.OHEAD in a grid, filtered by account, salesman, a date range and
 * processed status. From there the user can take one receipt for export, delete one through a
 * dialog, or revert a processed one. Window_Loaded opens the shared connection before StartGrid,
 * because StartGrid builds its first filter through GetFilter, and GetFilter queries that
 * connection for date sort keys. Refresh and the actions that change data rebuild the filter with
 * SetFilters and reset the grid. Order and IsExported are public and are left for whoever opened
 * the window.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class OnlineReceipts : Window
    {
        /// <summary>
        /// Key under which the filter is registered on the grid, both in the initial browse and in
        /// every later AddWhere call, so each rebuild targets the same named condition.
        /// </summary>
        private string FilterName = "OLF";
        /// <summary>
        /// Date sort keys that ONEX.GETDATESORT returns for the From and To pickers. GetDateSort
        /// fills them and GetFilter pastes them into a text comparison on DATESORT.
        /// </summary>
        private string FromDate;
        private string ToDate;
        /// <summary>
        /// Shared by the grid's browse for the window's lifetime. It is opened on load and closed
        /// when the window closes. GetOrder and Revert_Click open their own local connection instead.
        /// </summary>
        private SqlConnection Connection;
        /// <summary>
        /// Receipt handed back to the opener. GetOrder replaces it with a new OnlineOrder on every
        /// call, so it is not null after a Process attempt.
        /// </summary>
        public OnlineOrder? Order;
        /// <summary>
        /// Read by EnableControls at load and on each refresh to enable Process, and passed to each
        /// new OnlineOrder.
        /// </summary>
        public bool IsExport;
        /// <summary>
        /// Set true only after Process_Click reads a valid order and closes the window; Exit sets
        /// it false.
        /// </summary>
        public bool IsExported;
        private bool Started;

        public OnlineReceipts()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// EnableControls runs before the connection is opened, so button states are set even if
        /// GetConnection or StartGrid throws; the error is shown and loading continues.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EnableControls();
            try
            {
                Connection = ConnectionString.GetConnection();
                StartGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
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
            // OnClosed closes the connection.
            this.Close();
        }

        /// <summary>
        /// Runs for every way the window closes, including Process and Exit, so the shared
        /// connection is released in this one place.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ConnectionString.CloseConnection(Connection);
            base.OnClosed(e);
        }

        public void PushFocus()
        {
            OnlineGrid.Focus();
        }

        /// <summary>
        /// Defines the columns, then binds the grid to ONEX.OHEAD through the shared connection, so
        /// Connection must already be open. A column with a Function is read through that SQL
        /// expression, aliased to its field name. TRANSORT is a hidden sort column, and the hidden
        /// ID is the primary key that GetCurrentFieldValue("ID") reads for the selected row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn _Column;
            _Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            _Column.DataType = DGridDataType.DateTime;
            _Column.Header = "Date";
            _Column.Footer = "";
            _Column.FieldName = "DATE";
            _Column.FormatString = Settings.Global.DateFormatString;
            OnlineGrid.Columns.Add(_Column);

            _Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            _Column.DataType = DGridDataType.String;
            _Column.Header = "Number";
            _Column.Footer = "";
            _Column.FieldName = "NUMBER";
            OnlineGrid.Columns.Add(_Column);

            _Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            _Column.DataType = DGridDataType.String;
            _Column.Header = "Customer";
            _Column.Footer = "";
            _Column.FieldName = "PART";
            _Column.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PART";
            OnlineGrid.Columns.Add(_Column);

            _Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            _Column.DataType = DGridDataType.String;
            _Column.Header = "Cash or Bank";
            _Column.Footer = "";
            _Column.FieldName = "BANKPART";
            _Column.Function = "ONEX.GETACCOUNT (BANK) AS BANKPART";
            OnlineGrid.Columns.Add(_Column);

            _Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            _Column.DataType = DGridDataType.Decimal;
            _Column.Header = "Amount";
            _Column.Footer = "";
            _Column.FieldName = "AMOUNT";
            _Column.Width = 108;
            _Column.FormatString = Settings.Global.NumberFormat;
            _Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            OnlineGrid.Columns.Add(_Column);

            _Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            _Column.DataType = DGridDataType.String;
            _Column.Header = "Message";
            _Column.Footer = "";
            _Column.FieldName = "MESSAGE";
            _Column.FillGrid = true;
            OnlineGrid.Columns.Add(_Column);

            _Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            _Column.DataType = DGridDataType.String;
            _Column.Header = "SORT";
            _Column.Footer = "";
            _Column.FieldName = "TRANSORT";
            _Column.IsSortColumn = true;
            _Column.Hidden = true;
            OnlineGrid.Columns.Add(_Column);

            _Column = new DGridColumn(DGridColumnType.TextBox, OnlineGrid);
            _Column.DataType = DGridDataType.Integer;
            _Column.Header = "ID";
            _Column.Footer = "";
            _Column.FieldName = "ID";
            _Column.IsPrimaryKey = true;
            _Column.Hidden = true;
            _Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            OnlineGrid.Columns.Add(_Column);

            // GetFilter queries the connection for the date keys, so the first load already
            // reflects the pickers' dates and the Processed box.
            string NewWhere = GetFilter();
            if (!string.IsNullOrEmpty(NewWhere))
            {
                Dictionary<string, string> DefaultWheres = new Dictionary<string, string>();
                DefaultWheres.Add(this.FilterName, NewWhere);
                OnlineGrid.BrowseData = new SQLBrowse(OnlineGrid, ConnectionString.Database, "ONEX.OHEAD", Connection, DefaultWheres);
            }
            else
            {
                OnlineGrid.BrowseData = new SQLBrowse(OnlineGrid, ConnectionString.Database, "ONEX.OHEAD", Connection, null);
            }
            OnlineGrid.Start();
        }

        /// <summary>
        /// Turns both picker dates into sort keys with ONEX.GETDATESORT, reusing one command and
        /// only swapping its parameter value between the two calls. On any error it shows the
        /// message and returns false.
        /// </summary>
        public bool GetDateSort()
        {
            bool Success = false;
            try
            {
                SqlCommand Command = new SqlCommand("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                Command.Parameters.AddWithValue("@DATE", From.Date.Value.Date.GetJustDate());
                FromDate = (string)Command.ExecuteScalar();
                Command.Parameters[0].Value = To.Date.Value.Date.GetJustDate();
                ToDate = (string)Command.ExecuteScalar();
                Success = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            return Success;
        }

        /// <summary>
        /// Builds the WHERE text. It always limits rows to TYPE 'R' and adds account and salesman
        /// only when their ID is positive. Example: account 15, no salesman, dates read and
        /// Processed unchecked give TYPE = 'R' AND ACCOUNT = 15 AND DATESORT &gt;= from-key AND
        /// DATESORT &lt;= to-key AND STATUS = 'C'.
        /// </summary>
        public string GetFilter()
        {
            string NewWhere = "TYPE = 'R'";
            if (Account.ID > 0)
            {
                NewWhere += " AND ACCOUNT = " + Account.ID.ToString();
            }
            if (Salesman.ID > 0)
            {
                NewWhere += " AND USERID = " + Salesman.ID.ToString();
            }
            // Status is tied to the date condition. If GetDateSort fails, neither the date range
            // nor the status is applied, so processed and unprocessed receipts are listed
            // together. An unchecked box selects STATUS 'C'; checked or indeterminate selects 'P'.
            if (GetDateSort())
            {
                NewWhere += " AND DATESORT >= '" + FromDate + 
                    "' AND DATESORT <= '" + ToDate + 
                    "' AND STATUS = '" + (Processed.IsChecked == false ? "C" : "P") + "'";
            }
            return NewWhere;
        }

        /// <summary>
        /// Returns true when a filter was registered, which RefreshGrid takes as the signal to
        /// reset the grid.
        /// </summary>
        public bool SetFilters()
        {
            string NewWhere = GetFilter();
            if (!string.IsNullOrEmpty(NewWhere))
            {
                OnlineGrid.AddWhere(this.FilterName, NewWhere);
                return true;
            }
            return false;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        /// <summary>
        /// Reapplies the filter and reloads the grid, then recomputes the button states, because
        /// the Processed box may have changed since the last load.
        /// </summary>
        public void RefreshGrid()
        {
            if (SetFilters())
            {
                OnlineGrid.Reset();
            }
            EnableControls();
            PushFocus();
        }

        /// <summary>
        /// Only users holding PriceUpdate on DocumentCRUD get here; without it the controls keep
        /// their current state. Process is enabled only in export mode with Processed unchecked,
        /// and Revert only when Processed is checked, matching the status the grid lists.
        /// </summary>
        private void EnableControls()
        {
            if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.PriceUpdate))
            {
                EditPanel.IsEnabled = true;
                ProcessButton.IsEnabled = IsExport;
                if (IsExport)
                {
                    ProcessButton.IsEnabled = Processed.IsChecked == false;
                }
                RevertButton.IsEnabled = Processed.IsChecked == true;
            }
        }

        /// <summary>
        /// Reads the full header of the selected receipt into a fresh Order through its own
        /// connection, which finally closes. IsValid is set last, so only a row read completely
        /// sets it true. A missing row, a failed cast or a non-positive ID leaves it as the
        /// constructor set it.
        /// </summary>
        private void GetOrder()
        {
            Order = new OnlineOrder(IsExport);
            if (this.IsValid() && OnlineGrid.HasRows())
            {
                int Id = 0;
                SqlConnection? Connection = null;
                try
                {
                    FieldValue Exp = OnlineGrid.GetCurrentFieldValue("ID");
                    if (Exp.Present)
                    {
                        Id = (int)Exp.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if (Id > 0)
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new SqlCommand("SELECT H.*, ONEX.GETACCOUNT(ACCOUNT) AS PARTYNAME, ONEX.GETACCOUNT(BANK) AS BANKNAME FROM ONEX.OHEAD AS H WHERE H.ID = " + Id.ToString(), Connection);
                        DataSet data = new DataSet();
                        SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                        Adapter.Fill(data, "T");
                        DataTable Data = data.Tables["T"];
                        // Any count other than one, for example when the receipt no longer exists,
                        // is reported as not available.
                        if (Data.Rows.Count == 1)
                        {
                            DataRow Row = Data.Rows[0];
                            this.Order.Id = Id;
                            this.Order.Type = (string)Row["TYPE"];
                            this.Order.UserType = (string)Row["USERTYPE"];
                            this.Order.UserId = (int)Row["USERID"];
                            this.Order.Account = (int)Row["ACCOUNT"];
                            this.Order.Status = (string)Row["STATUS"];
                            this.Order.Name = (string)Row["PARTYNAME"];
                            this.Order.Date = (DateTime)Row["DATE"];
                            this.Order.Number = (string)Row["NUMBER"];
                            this.Order.Bank = (int)Row["BANK"];
                            this.Order.BankName = (string)Row["BANKNAME"];
                            this.Order.Amount = (decimal)Row["AMOUNT"];
                            this.Order.Message = (string)Row["MESSAGE"];
                            this.Order.IsValid = true;
                        }
                        else
                        {
                            throw new DorlenoException("Selected Receipt not available now !");
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
        }

        /// <summary>
        /// Acts only while unprocessed receipts are listed. A valid order sets IsExported and
        /// closes the window, and OnClosed then releases the connection.
        /// </summary>
        private void Process_Click(object sender, RoutedEventArgs e)
        {
            if (Processed.IsChecked == false)
            {
                GetOrder();
                if (Order != null)
                {
                    if (Order.IsValid)
                    {
                        IsExported = true;
                        CloseWindow();
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// With an empty grid Id stays 0, and the delete dialog still opens with Ohead 0. The grid
        /// is refreshed after the dialog whatever its outcome, and also after an error.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            int Id = 0;
            try
            {
                if (OnlineGrid.HasRows())
                {
                    FieldValue Exp = OnlineGrid.GetCurrentFieldValue("ID");
                    if (Exp.Present)
                    {
                        Id = (int)Exp.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                DeleteOlReceipt OlRec = new DeleteOlReceipt();
                OlRec.Ohead = Id;
                OlRec.Owner = this;
                OlRec.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            RefreshGrid();
        }

        /// <summary>
        /// Asks for confirmation, then runs ONEX.OLRECREVERSE for the selected receipt with the
        /// current operator and session on a separate connection. The grid is refreshed only when
        /// the procedure ran without error; a declined prompt or an empty grid leaves Done false.
        /// </summary>
        private void Revert_Click(object sender, RoutedEventArgs e)
        {
            int Id = 0;
            bool Done = false;
            if (OnlineGrid.HasRows())
            {
                MessageBoxResult Result = AlertBox.MessageBoxEx("Selected Online Receipt is already processed !\nAre you sure you want to revert the status ?",
                                                                          "Revert",
                                                                          MessageBoxButton.YesNo,
                                                                          MessageBoxImage.Question);
                if (Result == MessageBoxResult.Yes)
                {
                    SqlConnection? Connection = null;
                    try
                    {
                        FieldValue Exp = OnlineGrid.GetCurrentFieldValue("ID");
                        if (Exp.Present)
                        {
                            Id = (int)Exp.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new SqlCommand("EXEC ONEX.OLRECREVERSE @OPERATOR, @SESSION, @OHEAD; ", Connection);
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@OHEAD", Id);
                        Command.ExecuteNonQuery();
                        Done = true;
                    }
                    catch (Exception Ex)
                    {
                        Done = false;
                        ExceptionMessage.ShowError(Ex, this.Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
            if (Done)
            {
                RefreshGrid();
            }
            PushFocus();
        }
    }
}
