using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
    public partial class SubLedger
    {
        private string FromSQL = "";
        private string ToSQL = "";
        private DateTime FromDate;
        private DateTime ToDate;
        private string? TableName = Utility.GetReportTableName("A");
        public DGridRowColor? GridRowColor;
        private bool Started;
        public SubLedger()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GridRowColor = new DGridRowColor();
            GridRowColor.Targets.Add("OSIDE");
            GridRowColor.Targets.Add("CSIDE");
            DateTime TDate = DateExtension.GetJustDate(DateTime.Now);
            if (TDate >= Settings.StartDate && TDate <= Settings.EndDate)
            {
                From.OriginalDate = DateExtension.GetJustDate(Settings.StartDate.Value.Date);
                To.OriginalDate = TDate;
            }
            else
            {
                From.OriginalDate = DateExtension.GetJustDate(Settings.StartDate.Value.Date);
                To.OriginalDate = DateExtension.GetJustDate(Settings.EndDate.Value.Date);
            }
            SqlConnection? Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                DbCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
                Command.ExecuteNonQuery();
                Command.CommandText = TableSql();
                Command.ExecuteNonQuery();
                StartGrid();
            }
            catch (Exception Way)
            {
                this.Invalidate();
                TopPanel.IsEnabled = false;
                ExceptionMessage.ShowError(Way, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            Started = true;
        }

        public void PushFocus() => SubLedgerGrid.Focus();

        private void Window_Close(object sender, MouseButtonEventArgs e) => ExitWindow();

        private void Exit_Click(object sender, RoutedEventArgs e) => ExitWindow();

        public void ExitWindow()
        {
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                Close();
            else
                PushFocus();
        }

        public string TableSql()
        {
            return "CREATE TABLE ONEX." + TableName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, PEOPLE INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', OPENING DECIMAL(18,4) DEFAULT 0, OSIDE CHAR(2) DEFAULT 'Dr', CLOSING DECIMAL(18,4) DEFAULT 0, CSIDE CHAR(2) DEFAULT 'Dr')";
        }

        public async Task<bool> DrawReportAsync()
        {
            bool Result = false;
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection? Connection = null;
            try
            {
                if (Account.ID == 0)
                    throw new DorlenoException("Please select Account !");
                if (DateExtension.GetJustDate(From.Date.Value.Date) > DateExtension.GetJustDate(To.Date.Value.Date))
                    throw new DorlenoException("Invalid Period !");
                Connection = await ConnectionString.GetConnectionAsync();
                var SQL = "DELETE FROM ONEX." + TableName;
                SqlCommand Command = new SqlCommand(SQL, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                SQL = "INSERT INTO ONEX." + TableName + " (PEOPLE, NAME, OPENING, CLOSING) SELECT P.ID, P.NAME, ONEX.PEOPLEBALANCE(ID, @OPEN), ONEX.PEOPLEBALANCE(ID, @CLOSE) FROM ONEX.PEOPLE AS P WHERE P.ACCOUNT = " + Account.ID.ToString() + " ORDER BY P.NAME;";
                Command.CommandText = SQL;
                Command.Parameters.AddWithValue("@OPEN", DateExtension.GetJustDate(From.Date.Value.Date.AddDays(-1)));
                Command.Parameters.AddWithValue("@CLOSE", DateExtension.GetJustDate(To.Date.Value.Date));
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();
                SQL = "UPDATE ONEX." + TableName + " SET OSIDE = CASE WHEN OPENING < 0 THEN 'Cr' ELSE 'Dr' END, CSIDE = CASE WHEN CLOSING < 0 THEN 'Cr' ELSE 'Dr' END;";
                Command.CommandText = SQL;
                await Command.ExecuteNonQueryAsync();
                SQL = "UPDATE ONEX." + TableName + " SET OPENING = ABS(OPENING), CLOSING = ABS(CLOSING);";
                Command.CommandText = SQL;
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = "SELECT ONEX.GETDATESORT(@DATE);";
                Command.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(From.Date.Value.Date));
                object? OReturn = await Command.ExecuteScalarAsync();
                FromSQL = (string)OReturn;
                Command.Parameters[0].Value = DateExtension.GetJustDate(To.Date.Value.Date);
                OReturn = await Command.ExecuteScalarAsync();
                ToSQL = (string)OReturn;
                FromDate = DateExtension.GetJustDate(From.Date.Value.Date);
                ToDate = DateExtension.GetJustDate(To.Date.Value.Date);
                Result = true;
            }
            catch (Exception Way)
            {
                Result = false;
                ExceptionMessage.ShowError(Way, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Collapsed;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            if (Result)
            {
                SubLedgerGrid.Reset();
                StatusBox.Text = Utility.GetUpdatedTime();
            }
            PushFocus();
            return Result;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            DrawReportAsync();
        }

        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Opening";
            Column.Footer = "";
            Column.FieldName = "OPENING";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "O";
            Column.Footer = "";
            Column.FieldName = "OSIDE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Closing";
            Column.Footer = "";
            Column.FieldName = "CLOSING";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "C";
            Column.Footer = "";
            Column.FieldName = "CSIDE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "P";
            Column.Footer = "";
            Column.FieldName = "PEOPLE";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubLedgerGrid.Columns.Add(Column);

            SubLedgerGrid.BrowseData = new SQLBrowse(SubLedgerGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            SubLedgerGrid.GetRowColor = RowColor;
            SubLedgerGrid.Start();
        }

        public DGridRowColor? RowColor(object o, DGridColumn column)
        {
            DataRow Row = (DataRow)o;
            if (column.FieldName == "OSIDE")
            {
                if (Row["OSIDE"] != DBNull.Value && (string)Row["OSIDE"] == "Cr")
                {
                    GridRowColor.Foreground = Brushes.Red;
                    return GridRowColor;
                }
            }
            if (column.FieldName == "CSIDE")
            {
                if (Row["CSIDE"] != DBNull.Value && (string)Row["CSIDE"] == "Cr")
                {
                    GridRowColor.Foreground = Brushes.Red;
                    return GridRowColor;
                }
            }
            return null;
        }

        private void Transactions_Click(object sender, RoutedEventArgs e)
        {
            if (SubLedgerGrid.HasRows())
            {
                ReportParams Params = new ReportParams();
                try
                {
                    Params.From = FromDate;
                    Params.FromSQL = FromSQL;
                    Params.To = ToDate;
                    Params.ToSQL = ToSQL;
                    FieldValue Value = SubLedgerGrid.GetCurrentFieldValue("PEOPLE");
                    if (Value.Present)
                        Params.ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Value = SubLedgerGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                        Params.Name = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Value = SubLedgerGrid.GetCurrentFieldValue("OPENING");
                    if (Value.Present)
                        Params.Opening = (decimal)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Value = SubLedgerGrid.GetCurrentFieldValue("OSIDE");
                    if (Value.Present)
                        Params.OSide = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Value = SubLedgerGrid.GetCurrentFieldValue("CLOSING");
                    if (Value.Present)
                        Params.Closing = (decimal)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Value = SubLedgerGrid.GetCurrentFieldValue("CSIDE");
                    if (Value.Present)
                        Params.CSide = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    SATransactions Frm = new SATransactions() { Params = Params, Owner = this };
                    Frm.ShowDialog();
                }
                catch (Exception Way)
                {
                    ExceptionMessage.ShowError(Way, Title);
                }
            }
            PushFocus();
        }
    }
}
