/*
 * Shows one account's balance for each day, week, month or quarter of a date range, and lets the
 * user pick one row so the caller can open that row's transactions. The caller fills
 * AccountBalances before showing the window. Window_Loaded copies its name and dates into the
 * header, fills Balances, builds the grid columns and binds the grid to that list. Period_Changed
 * refills the same list when the period choice changes, but only after Started is set. Show_Click
 * writes the chosen row's range and ShowTransactions back into AccountBalances and closes, so the
 * caller reads the result from that object after the window is gone.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for LedgerBalances.xaml
    /// </summary>
    public partial class LedgerBalances : Window
    {
        /// <summary>
        /// Window_Loaded reads this without a null check, so it must be assigned before the window
        /// is shown. It is also the channel back to the caller, because Show_Click stores the
        /// selected From/To and ShowTransactions here.
        /// </summary>
        public AccountBalances AccountBalances;

        /// <summary>
        /// The grid's BrowseList is built over this instance in StartGrid. GetBalances therefore
        /// clears and refills it rather than assigning a new list.
        /// </summary>
        public List<object> Balances { get; set; }

        /// <summary>
        /// Balances is still null until Window_Loaded creates it, so Period_Changed checks this
        /// flag before it calls GetBalances.
        /// </summary>
        public bool Started;

        public LedgerBalances()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Account.Text = AccountBalances.AccountName;
                From.Date = AccountBalances.StartDate;
                To.Date = AccountBalances.EndDate;
                // The list must exist before GetBalances clears it and before StartGrid hands it
                // to the grid.
                Balances = [];
                // Rows are loaded before StartGrid, so the grid starts with data already in its
                // source list.
                GetBalances();
                StartGrid();
                // The width is set here because MaximumWidth follows from the columns that
                // StartGrid has just added.
                LedgerBalancesGrid.Width = LedgerBalancesGrid.MaximumWidth;
                LedgerBalancesGrid.RefreshGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // This is outside the try, so later period changes still reload the grid even if
            // loading failed.
            Started = true;
            PushFocus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            LedgerBalancesGrid.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each call appends eight more columns, and Window_Loaded calls it once. OSide and CSide
        /// have empty headers and sit right after Opening and Closing. The four money columns share
        /// one width and the global number format.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new (DGridColumnType.TextBox, LedgerBalancesGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "From",
                Footer = "",
                FieldName = "From",
                FormatString = Settings.Global.DateFormatString,
            };
            LedgerBalancesGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, LedgerBalancesGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "To",
                Footer = "",
                FieldName = "To",
                FormatString = Settings.Global.DateFormatString,
            };
            LedgerBalancesGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, LedgerBalancesGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Opening",
                Footer = "",
                FieldName = "Opening",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LedgerBalancesGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, LedgerBalancesGrid)
            {
                DataType = DGridDataType.String,
                Header = "",
                Footer = "",
                FieldName = "OSide",
            };
            LedgerBalancesGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, LedgerBalancesGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Debit",
                Footer = "",
                FieldName = "Debit",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LedgerBalancesGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, LedgerBalancesGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Credit",
                Footer = "",
                FieldName = "Credit",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LedgerBalancesGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, LedgerBalancesGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Closing",
                Footer = "",
                FieldName = "Closing",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            LedgerBalancesGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, LedgerBalancesGrid)
            {
                DataType = DGridDataType.String,
                Header = "",
                Footer = "",
                FieldName = "CSide",
            };
            LedgerBalancesGrid.Columns.Add(Col);

            // The columns have to be added before Start, which runs against this BrowseList over
            // Balances.
            LedgerBalancesGrid.BrowseData = new BrowseList(LedgerBalancesGrid, Balances);
            LedgerBalancesGrid.Start();
        }

        private void Period_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                GetBalances();
                // Reset redraws the grid from the refilled Balances list.
                LedgerBalancesGrid.Reset();
                PushFocus();
            }
        }

        /// <summary>
        /// The period radio buttons are tested with separate ifs, so if more than one were checked,
        /// the last match would win, in the order Daily, Weekly, Monthly, Quarterly. Daily uses its
        /// own method, and the other three share Periodical with a Period value.
        /// </summary>
        public void GetBalances()
        {
            List<BalanceRow> Bal = null;
            if (Daily.IsChecked == true)
            {
                Bal = AccountBalances.Daily();
            }
            if (Weekly.IsChecked == true)
            {
                Bal = AccountBalances.Periodical(Period.Weekly);
            }
            if (Monthly.IsChecked == true)
            {
                Bal = AccountBalances.Periodical(Period.Monthly);
            }
            if (Quarterly.IsChecked == true)
            {
                Bal = AccountBalances.Periodical(Period.Quarterly);
            }
            // A List<BalanceRow> cannot be assigned to List<object>, so the rows are copied one by
            // one into the bound list.
            Balances.Clear();
            foreach (var p in Bal)
            {
                Balances.Add(p);
            }
        }

        private void Show_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid there is no current row to cast, so the window only returns focus
            // to the grid.
            if (LedgerBalancesGrid.HasRows())
            {
                BalanceRow o = (BalanceRow)LedgerBalancesGrid.GetCurrentDataObject();
                AccountBalances.From = o.From;
                AccountBalances.To = o.To;
                AccountBalances.ShowTransactions = true;
                // Closing hands control back to the caller, which reads the From, To and
                // ShowTransactions that were just set.
                Close();
            }
            else
            {
                PushFocus();
            }
        }
    }
}
