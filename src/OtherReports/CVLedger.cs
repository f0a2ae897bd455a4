/*
 * Shows the ledger rows of one selected customer or vendor from ONEX.FINTRANS, with optional
 * opening and closing balances. Window_Loaded sets the default period, builds the grid and its
 * data source under one named filter, and draws at once when People names a party. DrawReportAsync
 * checks the inputs and turns both dates into date-sort strings by calling the database. It stores
 * them in FromSQL and ToSQL, which GetFilter reads, and only then swaps the filter into the grid
 * and reloads it. View_Click opens the source document of the current row from its hidden TRANS
 * and DOCUMENT values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.OtherReports
{
    public partial class CVLedger : Window
    {
        /// <summary>
        /// Party ID to preselect; when greater than zero, Window_Loaded loads that party into
        /// Customer and draws the report straight away.
        /// </summary>
        public int People = 0;
        /// <summary>
        /// Becomes true at the end of Window_Loaded, even when loading raised an error.
        /// </summary>
        public bool Started = false;

        /// <summary>
        /// Date-sort text for the From date, filled by DrawReportAsync before GetFilter is used to
        /// refresh the grid; empty until the first successful draw.
        /// </summary>
        public string FromSQL = "";
        public string ToSQL = "";
        /// <summary>
        /// Key of the ledger filter in the grid's browse; StartGrid registers it and
        /// DrawReportAsync passes the same key to AddWhere.
        /// </summary>
        public string FilterString = "CVF";

        public CVLedger()
        {
            InitializeComponent();
            
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HelpBox.ToolTip = Document.GetVisuals();

            try
            {
                // The period starts as the global start and end dates from Settings.
                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Settings.EndDate;

                // The grid and its filter are set up before any party is chosen, so a draw
                // triggered below can already reset it.
                StartGrid();

                if (People > 0)
                {
                    Customer.ID = People;
                    Customer.ReadData();

                    // The task is discarded. DrawReportAsync runs synchronously up to its first
                    // await and shows its own errors, so the lines below run while its queries are
                    // still pending.
                    _ = DrawReportAsync();
                }
            }
            catch (Exception x)
            {
                ExceptionMessage.ShowError(x, Title);
            }

            // Reached even when the try block failed, because the catch only shows the error.
            Started = true;
            PushFocus();
        }

        public void PushFocus()
        {
            CVGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }

        public void ExitWindow()
        {
            // Closes only on Yes; any other answer returns focus to the grid.
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title,
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Columns are added in display order. FieldName names the result column, and where
        /// Function is set, that SQL expression produces the column instead of a plain field.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString,
            };
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE",
                Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE"
            };
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER",
            };
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "PART",
                Function = "ONEX.GETPARTICULARSEX (TRANS, ACCOUNT, OACCOUNT, DOCUMENT) AS PART" //For Backward Support of Transactions
            };
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Debit",
                Footer = "",
                FieldName = "DEBIT",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Credit",
                Footer = "",
                FieldName = "CREDIT",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CVGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.String,
                Header = "Narration",
                Footer = "",
                FieldName = "NARRATION"
            };
            CVGrid.Columns.Add(C);

            // Hidden column that orders the rows; it is the only column marked as the sort column.
            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "TRANSORT",
                IsSortColumn = true,
                Hidden = true
            };
            CVGrid.Columns.Add(C);

            // DOCUMENT and TRANS stay hidden but are read by View_Click to open the selected row's
            // source document.
            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "DOC",
                Footer = "",
                FieldName = "DOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "TRANS",
                Footer = "",
                FieldName = "TRANS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CVGrid.Columns.Add(C);

            // Hidden primary key that identifies each row to the grid.
            C = new DGridColumn(DGridColumnType.TextBox, CVGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CVGrid.Columns.Add(C);

            // At this point GetFilter uses whatever Customer.ID, FromSQL and ToSQL already hold,
            // so before the first draw the date bounds are empty strings.
            Dictionary<string, string?> F = new()
            {
                { FilterString, GetFilter() }
            };

            CVGrid.BrowseData = new SQLBrowse(CVGrid, ConnectionString.Database, "ONEX.FINTRANS", null, F);
            CVGrid.Start();
        }

        public string GetFilter()
        {
            // Keeps rows whose SUBACCOUNT is the selected party, whose DOCUMENT is at most 9,
            // whose TRANSTYPE is 'R', and whose DATESORT lies between FromSQL and ToSQL, inclusive
            // at both ends as a text comparison.
            return "SUBACCOUNT = " + Customer.ID + " AND DOCUMENT <= 9 AND DATESORT >= '" + FromSQL + "' AND DATESORT <= '" + ToSQL + "' AND TRANSTYPE = 'R'";
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // With no rows nothing is opened, but focus still returns to the grid.
            if (CVGrid.HasRows())
            {
                try
                {
                    int T = 0;
                    int C = 0;

                    FieldValue F = CVGrid.GetCurrentFieldValue("TRANS");

                    if (F.Present)
                    {
                        T = (int)F.Value;
                    }
                    else
                    {
                        // A missing field is raised as a read error and shown by the catch below.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    F = CVGrid.GetCurrentFieldValue("DOCUMENT");

                    if (F.Present)
                    {
                        C = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // A zero transaction or document value is skipped silently.
                    if (T > 0 && C > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(C), DocumentClass.Regular, T, this, true);
                    }
                }
                catch (Exception X)
                {
                    ExceptionMessage.ShowError(X, Title);
                }
            }

            PushFocus();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = DrawReportAsync();
        }

        /// <summary>
        /// Returns true only when the checks, the date conversion and any balance queries all
        /// succeed. The window is disabled and the wait indicator shown for the whole run.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool R = false;

            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            SqlConnection? Connection = null;

            try
            {
                // An ID of 0 means no party is selected in Customer.
                if (Customer.ID == 0)
                {
                    throw new DorlenoException("Please select a Customer or Vendor !");
                }

                // From must not be after To; equal dates give a one-day period.
                if (From.Date!.Value.Date.GetJustDate() > To.Date!.Value.Date.GetJustDate())
                {
                    throw new DorlenoException("Invalid Period !");
                }

                // Balances are shown only for parties with a control account; otherwise both
                // panels are hidden and no balance query runs.
                OpenPanel.Visibility = Customer.ControlAccount > 0 ? Visibility.Visible : Visibility.Hidden;
                ClosePanel.Visibility = Customer.ControlAccount > 0 ? Visibility.Visible : Visibility.Hidden;

                Connection = await ConnectionString.GetConnectionAsync();

                // A timeout of 0 lets the queries wait without limit.
                SqlCommand Command = new("", Connection)
                {
                    CommandTimeout = 0
                };

                Command.CommandText = "SELECT ONEX.GETDATESORT(@DATE);";
                Command.Parameters.AddWithValue("@DATE", From.Date.Value.Date.GetJustDate());

                object Result = await Command.ExecuteScalarAsync();

                FromSQL = (string)Result;

                // The same command is reused, so only the value of @DATE at index 0 changes.
                Command.Parameters[0].Value = To.Date.Value.Date.GetJustDate();

                Result = await Command.ExecuteScalarAsync();

                ToSQL = (string)Result;

                if (Customer.ControlAccount > 0)
                {
                    Command.CommandText = "SELECT ONEX.PEOPLEBALANCE(@ID, @DATE);";

                    // @ID is added after @DATE, so index 0 still refers to @DATE in the balance
                    // queries.
                    Command.Parameters.AddWithValue("@ID", Customer.ID);
                    // The opening balance is taken at the day before From. A From of the 10th asks
                    // ONEX.PEOPLEBALANCE for the balance at the 9th, so From's own entries count
                    // toward the closing balance.
                    Command.Parameters[0].Value = From.Date.Value.Date.AddDays(-1).GetJustDate();

                    decimal Balance = (decimal)await Command.ExecuteScalarAsync();

                    // A non-negative balance shows as Dr. and a negative one shows its absolute
                    // value as Cr.; for example -250 shows 250 Cr., and zero shows 0 Dr.
                    if (Balance >= 0)
                    {
                        Opening.Content = Balance.ToString(Settings.Global.NumberFormat);
                        OSide.Text = "Dr.";
                    }
                    else
                    {
                        Opening.Content = Math.Abs(Balance).ToString(Settings.Global.NumberFormat);
                        OSide.Text = "Cr.";
                    }

                    // The closing balance is taken at To itself, so it includes the last day of
                    // the period.
                    Command.Parameters[0].Value = To.Date.Value.Date.GetJustDate();

                    Balance = (decimal)await Command.ExecuteScalarAsync();

                    if (Balance >= 0)
                    {
                        Closing.Content = Balance.ToString(Settings.Global.NumberFormat);
                        CSide.Text = "Dr.";
                    }
                    else
                    {
                        Closing.Content = Math.Abs(Balance).ToString(Settings.Global.NumberFormat);
                        CSide.Text = "Cr.";
                    }
                }

                R = true;
            }
            catch (Exception X)
            {
                R = false;

                ExceptionMessage.ShowError(X, Title);
            }
            finally
            {
                // Runs on success and failure alike, so the connection is released and the window
                // is enabled again before the grid is touched.
                ConnectionString.CloseConnection(Connection);

                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                IsEnabled = true;
            }

            // The grid is refreshed only after a successful run, so the filter always uses the
            // freshly computed FromSQL and ToSQL. After a failure the grid keeps its previous
            // rows.
            if (R)
            {
                string T = GetFilter();

                if (!string.IsNullOrEmpty(T))
                {
                    // Swaps in the new filter under the key registered in StartGrid before the
                    // grid reloads.
                    CVGrid.AddWhere(FilterString, T);
                }

                // Reloads the grid with the updated filter; Updated then shows when this happened.
                CVGrid.Reset();

                Updated.Text = Utility.GetUpdatedTime();
            }

            PushFocus();

            return R;
        }
    }
}
