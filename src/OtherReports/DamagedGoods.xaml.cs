/*
 * Lists damaged-goods header records from ONEX.DAMHEAD for the current location and a chosen date
 * range, narrowed by the account, salesman, route and consultant selectors. StartGrid defines the
 * columns and installs the SQLBrowse source once at load. After that, refreshes only swap the
 * single where-clause stored under FilterName, which GetFilter builds after turning both dates
 * into sort keys through ONEX.GETDATESORT on the server. Add opens NewDamaged, Delete runs
 * ONEX.DELETEDAMAGED, and both then reposition the grid. The four report buttons share
 * ReportAsync, which fills a DamParam from the selectors (and, for a single record, from the
 * current row), loads goods through GetGoodsAsync and opens DamReport.
 */
using System;
using System.CodeDom.Compiler;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorleno.OtherReports
{
    public partial class DamagedGoods : Window
    {
        /// <summary>
        /// Key under which the period and selector clause is registered with the grid. StartGrid
        /// passes it in the initial where dictionary and RefreshGrid adds or removes by the same
        /// key, so both paths address one clause.
        /// </summary>
        private string FilterName = "DAMMAT";
        public DamagedGoods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Add and Delete start disabled in the XAML and are enabled only when the operator has
        /// permission on the document type returned by Document.GetDocument(10). The grid is built
        /// whether or not permission is granted.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AccessControl.HasPermission(Document.GetDocument(10).DocumentType))
                {
                    Add.IsEnabled = true;
                    Delete.IsEnabled = true;
                }
                StartGrid();
            }
            catch (Exception ex)
            {
                // If the permission check itself throws, Add and Delete stay disabled; focus is
                // still pushed to the grid below.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Called at the end of every handler so keyboard focus returns to the record list after
        /// dialogs and errors.
        /// </summary>
        public void PushFocus()
        {
            DAMGrid.Focus();
        }
        /// <summary>
        /// Disables the whole window and shows the spinner and message while a report loads, so no
        /// second request can start. Each call must be matched by StopWait, which ReportAsync
        /// guarantees through its finally block.
        /// </summary>
        private void StartWait()
        {
            this.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }
        private void StopWait()
        {
            this.IsEnabled = true;
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Columns appear in the order they are added, and FieldName is the column name read from
        /// the query result.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Date";
            column.Footer = "";
            column.FieldName = "DATE";
            column.FormatString = Settings.Global.DateFormatString;
            DAMGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Number";
            column.Footer = "";
            column.FieldName = "NUMBER";
            DAMGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Account";
            column.Footer = "";
            column.FieldName = "PARTY";
            // Where Function is set, it is an SQL expression whose alias equals FieldName. Here
            // the raw ACCOUNT id is shown as the text returned by ONEX.GETACCOUNT under the name
            // PARTY, which ReportAsync later reads as the account name.
            column.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY";
            DAMGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "#";
            column.ToolTip = "# of Items";
            column.Footer = "";
            column.FieldName = "GOODSCOUNT";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            DAMGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Salesman";
            column.Footer = "";
            column.FieldName = "SMAN";
            column.Function = "ONEX.GETENTITY ('S', SALESMAN) AS SMAN";
            DAMGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Route or Area";
            column.Footer = "";
            column.FieldName = "RORA";
            column.Function = "ONEX.GETENTITY ('R', ROUTE) AS RORA";
            DAMGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.String;
            // The header comes from Settings.Global.Delivery, but the data is the CONSULTANT
            // column, which is the same column the Consultant selector filters on.
            column.Header = Settings.Global.Delivery;
            column.Footer = "";
            column.FieldName = "DMAN";
            column.Function = "ONEX.GETENTITY ('D', CONSULTANT) AS DMAN";
            DAMGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Reason";
            column.Footer = "";
            column.FieldName = "DESCRIPTION";
            column.FillGrid = true;
            DAMGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.String;
            column.Header = "SORT";
            column.Footer = "";
            column.FieldName = "TRANSORT";
            // TRANSORT is hidden and only orders the rows. The hidden ID below is the primary key
            // that Delete and ReportAsync read from the current row and that RepositionNew uses to
            // find a newly added record.
            column.IsSortColumn = true;
            column.Hidden = true;
            DAMGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, DAMGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            DAMGrid.Columns.Add(column);
            // GetFilter gives only the location condition when the period is invalid or the
            // sort-key lookup fails, so the grid then starts with that condition alone.
            Dictionary<string, string> wheres = new Dictionary<string, string>();
            wheres.Add(FilterName, GetFilter());
            DAMGrid.BrowseData = new SQLBrowse(DAMGrid, ConnectionString.Database, "ONEX.DAMHEAD", null, wheres);
            DAMGrid.Start();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        /// <summary>
        /// Replaces the FilterName clause with GetFilter's text (the location condition alone when
        /// the period cannot be read), then reloads through Reset.
        /// </summary>
        public void RefreshGrid()
        {
            DAMGrid.AddWhere(FilterName, GetFilter());
            DAMGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Builds the SQL where text for the grid, always starting with the location condition. If
        /// the period is reversed or the database call fails, the error has already been shown by
        /// then and that condition alone is returned, for example "LOCATION = 3". Otherwise,
        /// location 3 and account 57, with the others unselected, gives "LOCATION = 3 AND
        /// DATESORT &gt;= 'a' AND DATESORT &lt;= 'b' AND ACCOUNT = 57", where a and b are the
        /// strings returned by ONEX.GETDATESORT. A selector whose ID is 0 or less adds nothing.
        /// </summary>
        public string GetFilter()
        {
            bool valid = false;
            string start = "";
            string stop = "";
            SqlConnection Connection = null;
            try
            {
                // A From date later than the To date raises DorlenoException; the catch below
                // displays it and valid stays false.
                if (From.Date.Value.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw new DorlenoException("Invalid Period !");
                }
                Connection = ConnectionString.GetConnection();
                // One command runs twice; only the parameter value changes between the runs,
                // giving the sort key for each end of the period. Comparing those keys against
                // DATESORT with >= and <= makes both end dates inclusive.
                SqlCommand cmd = new SqlCommand("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                cmd.Parameters.AddWithValue("@DATE", From.Date.Value.GetJustDate());
                start = (string)cmd.ExecuteScalar();
                cmd.Parameters[0].Value = To.Date.Value.Date.GetJustDate();
                stop = (string)cmd.ExecuteScalar();
                valid = true;
            }
            catch (Exception ex)
            {
                valid = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs even on failure. Connection is still null here if the period check threw
                // before GetConnection was called.
                ConnectionString.CloseConnection(Connection);
            }
            // The location condition is always present, so no filter crosses locations.
            string Filter = "LOCATION = " + Settings.Location.ToString();
            if (valid)
            {
                Filter += " AND DATESORT >= '" + start + "' AND DATESORT <= '" + stop + "'";
                if (Account.ID > 0)
                {
                    Filter += " AND ACCOUNT = " + Account.ID.ToString();
                }
                if (Salesman.ID > 0)
                {
                    Filter += " AND SALESMAN = " + Salesman.ID.ToString();
                }
                if (Route.ID > 0)
                {
                    Filter += " AND ROUTE = " + Route.ID.ToString();
                }
                if (Consultant.ID > 0)
                {
                    Filter += " AND CONSULTANT = " + Consultant.ID.ToString();
                }
            }
            return Filter;
        }

        /// <summary>
        /// Passes the current selector IDs to NewDamaged as starting values. param and
        /// newDamaged.Params are the same object, so the Id the dialog stores is read back for
        /// RepositionNew when Done is set.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    DamParam param = new DamParam();
                    param.Account = Account.ID;
                    param.Salesman = Salesman.ID;
                    param.Route = Route.ID;
                    param.Consultant = Consultant.ID;
                    NewDamaged newDamaged = new NewDamaged() { Params = param, Owner = this };
                    newDamaged.ShowDialog();
                    if (newDamaged.Params.Done)
                    {
                        DAMGrid.RepositionNew(param.Id.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Reads ID, DATE and NUMBER from the current row and throws DataReadError if any is
        /// missing. It asks for confirmation, showing the date and number, and calls
        /// ONEX.DELETEDAMAGED with the operator and session only on a Yes answer.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DAMGrid.HasRows())
            {
                SqlConnection Connection = null;
                bool Deleted = false;
                try
                {
                    int ID = 0;
                    DateTime Date = DateTime.Now;
                    string Number = "";
                    FieldValue field = DAMGrid.GetCurrentFieldValue("ID");
                    if (field.Present)
                    {
                        ID = (int)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    field = DAMGrid.GetCurrentFieldValue("DATE");
                    if (field.Present)
                    {
                        Date = (DateTime)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    field = DAMGrid.GetCurrentFieldValue("NUMBER");
                    if (field.Present)
                    {
                        Number = (string)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if (AlertBox.MessageBoxEx("Date : " + Date.ToString(Settings.Global.DateFormatString) + "\nNumber : " + Number + "\n\n" + "Delete this transaction ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        Connection = ConnectionString.GetConnection();
                        // CommandTimeout 0 makes SqlCommand wait without a time limit for the
                        // stored procedure.
                        SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETEDAMAGED @OPERATOR, @SESSION, @ID; ", Connection) { CommandTimeout = 0 };
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", ID);
                        cmd.ExecuteNonQuery();
                        Deleted = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Delete");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // Deleted is set only after the procedure ran with no exception, so the grid is
                // repositioned only then.
                if (Deleted)
                {
                    DAMGrid.RepositionDelete();
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Copies the period plus both the ID and the display name of each selector into a new
        /// DamParam. ReportAsync starts from these values for every report type.
        /// </summary>
        private DamParam GetParams()
        {
            DamParam p = new DamParam();
            p.Start = From.Date.Value.GetJustDate();
            p.Stop = To.Date.Value.GetJustDate();
            p.Account = Account.ID;
            p.AccountName = Account.EntityName;
            p.Salesman = Salesman.ID;
            p.SalesmanName = Salesman.EntityName;
            p.Route = Route.ID;
            p.RouteName = Route.EntityName;
            p.Consultant = Consultant.ID;
            p.ConsultantName = Consultant.EntityName;
            return p;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            ReportAsync("T");
        }

        private void Report_Click(object sender, RoutedEventArgs e)
        {
            ReportAsync("R");
        }

        private void Account_Click(object sender, RoutedEventArgs e)
        {
            ReportAsync("A");
        }

        private void Supplier_Click(object sender, RoutedEventArgs e)
        {
            ReportAsync("S");
        }

        /// <summary>
        /// Type selects the report. "T" reports the current record and needs rows in the grid. "R"
        /// uses the selectors unchanged. "A" needs an account selected and asks for a summary. "S"
        /// clears the account and asks for a summary. DamReport opens only when GetGoodsAsync
        /// returns true, and the same value is returned.
        /// </summary>
        private async Task<bool> ReportAsync(string Type)
        {
            bool Done = false;
            DamParam Params = GetParams();
            try
            {
                // StartWait is inside the try so the StopWait in finally always pairs with it,
                // including when validation throws.
                StartWait();
                if (Type == "T")
                {
                    if (this.IsValid() && DAMGrid.HasRows())
                    {
                        FieldValue field = DAMGrid.GetCurrentFieldValue("ID");
                        if (field.Present)
                        {
                            Params.Id = (int)field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        field = DAMGrid.GetCurrentFieldValue("DATE");
                        if (field.Present)
                        {
                            Params.Date = (DateTime)field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        field = DAMGrid.GetCurrentFieldValue("NUMBER");
                        if (field.Present)
                        {
                            Params.Number = (string)field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        field = DAMGrid.GetCurrentFieldValue("PARTY");
                        if (field.Present)
                        {
                            Params.AccountName = (string)field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    else
                    {
                        // Also reached when IsValid fails, so an invalid window shows "No
                        // transaction !" for View.
                        throw new DorlenoException("No transaction !");
                    }
                }
                if (Type == "A")
                {
                    if (Params.Account == 0)
                    {
                        throw new DorlenoException("Account\nis not selected !");
                    }
                    // IsSummary together with a non-zero Account is what makes DamReport show its
                    // Transactions, Import and Batch panel.
                    Params.IsSummary = true;
                }
                if (Type == "S")
                {
                    // Clearing Account makes the supplier summary span all accounts, and it also
                    // keeps DamReport's account panel hidden.
                    Params.Account = 0;
                    Params.IsSummary = true;
                }
                Done = await Params.GetGoodsAsync();
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                StopWait();
                if (Done)
                {
                    // The dialog opens in finally after StopWait, so this window is enabled again
                    // before the modal report appears.
                    new DamReport() { Params = Params, Owner = this }.ShowDialog();
                }
            }
            PushFocus();
            return Done;
        }
    }
}
