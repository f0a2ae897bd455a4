/*
 * Shows one account's movement and running balance, bucketed into daily, weekly, monthly or
 * quarterly periods between Params.From and Params.To. On load it writes the caption, fills
 * Summary with one PeriodData per period by totalling the DEBIT and CREDIT rows of Params.T, then
 * binds the grid to that same list. Changing the period choice refills the list in place and
 * resets the grid. Transactions_Click opens a ledger limited to the selected period's dates.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for AGBalances.xaml
    /// </summary>
    public partial class AGBalances
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads the name, account,
        /// dates, opening balance and transaction table from it without a null check.
        /// </summary>
        public ReportParams Params;
        /// <summary>
        /// Stays false until Window_Loaded has built the report, so Period_Changed ignores events
        /// that controls raise while the window initializes, before Summary exists.
        /// </summary>
        public bool Started = false;
        /// <summary>
        /// The grid's BrowseList wraps this same list instance, so BuildReport clears and refills
        /// it instead of replacing it, and ResetGrid then shows the new rows.
        /// </summary>
        public List<object> Summary;

        public AGBalances()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Account.Text = Params.Name;
            // Only a positive account number shows the button, since Transactions_Click passes
            // Params.Account straight to the ledger.
            Transactions.Visibility = (Params.Account > 0) ? Visibility.Visible : Visibility.Hidden;

            SetCaption();

            // Must exist before BuildReport fills it and before StartGrid hands it to the grid.
            Summary = new List<object> { };
            BuildReport();

            StartGrid();

            Started = true;
            PushFocus();
        }

        private void SetCaption()
        {
            SolidColorBrush entityBrush = Settings.Global.GeneralHighlight;
            this.Detail.AddText("Period : ", FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush)
                .AddText(Params.From.ToString(Settings.Global.DateFormatString) + " To " + Params.To.ToString(Settings.Global.DateFormatString), FontStyles.Normal, FontWeights.Normal, entityBrush);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Period_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // The rebuild reuses the list the grid already holds, so a reset is enough to
                // redisplay it.
                BuildReport();
                LEDGrid.ResetGrid();
                PushFocus();
            }
        }

        public void PushFocus()
        {
            LEDGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn gridColumn = new DGridColumn(DGridColumnType.TextBox, this.LEDGrid);
            gridColumn.DataType = DGridDataType.DateTime;
            gridColumn.Header = "From";
            gridColumn.Footer = "";
            gridColumn.FieldName = "From";
            gridColumn.FormatString = Settings.Global.DateFormatString;
            this.LEDGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.LEDGrid);
            gridColumn.DataType = DGridDataType.DateTime;
            gridColumn.Header = "To";
            gridColumn.Footer = "";
            gridColumn.FieldName = "To";
            gridColumn.FormatString = Settings.Global.DateFormatString;
            this.LEDGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.LEDGrid);
            gridColumn.DataType = DGridDataType.Decimal;
            gridColumn.Header = "Opening";
            gridColumn.Footer = "";
            gridColumn.FieldName = "Opening";
            gridColumn.Width = 108;
            gridColumn.FormatString = Settings.Global.NumberFormat;
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            this.LEDGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.LEDGrid);
            gridColumn.DataType = DGridDataType.String;
            gridColumn.Header = "O";
            gridColumn.Footer = "";
            gridColumn.FieldName = "OSide";
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            this.LEDGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.LEDGrid);
            gridColumn.DataType = DGridDataType.Decimal;
            gridColumn.Header = "Debit";
            gridColumn.Footer = "";
            gridColumn.FieldName = "Debit";
            gridColumn.FormatString = Settings.Global.NumberFormat;
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            this.LEDGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.LEDGrid);
            gridColumn.DataType = DGridDataType.Decimal;
            gridColumn.Header = "Credit";
            gridColumn.Footer = "";
            gridColumn.FieldName = "Credit";
            gridColumn.FormatString = Settings.Global.NumberFormat;
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            this.LEDGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.LEDGrid);
            gridColumn.DataType = DGridDataType.Decimal;
            gridColumn.Header = "Closing";
            gridColumn.Footer = "";
            gridColumn.FieldName = "Closing";
            gridColumn.Width = 108;
            gridColumn.FormatString = Settings.Global.NumberFormat;
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            this.LEDGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.LEDGrid);
            gridColumn.DataType = DGridDataType.String;
            gridColumn.Header = "C";
            gridColumn.Footer = "";
            gridColumn.FieldName = "CSide";
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            this.LEDGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.LEDGrid);
            gridColumn.DataType = DGridDataType.String;
            gridColumn.Header = "";
            gridColumn.Footer = "";
            gridColumn.FillGrid = true;
            gridColumn.FieldName = "Blank";
            this.LEDGrid.Columns.Add(gridColumn);

            // The grid reads PeriodData objects from Summary by the FieldName of each column
            // above.
            this.LEDGrid.BrowseData = new BrowseList(LEDGrid, this.Summary);
            this.LEDGrid.Start();
        }

        public void BuildReport()
        {
            // Daily is the default, and the later tests override earlier ones, so if several
            // options were checked, Quarterly would win over Monthly, which wins over Weekly.
            Period Per = Period.Daily;
            if ((bool)(Weekly.IsChecked)) Per = Period.Weekly;
            if ((bool)(Monthly.IsChecked)) Per = Period.Monthly;
            if ((bool)(Quarterly.IsChecked)) Per = Period.Quarterly;
            // Each tuple is a period whose Item1 and Item2 are both treated as inclusive bounds by
            // the comparison below.
            List<Tuple<DateTime, DateTime>> List = Utility.GetPeriods(Params.From, Params.To, Per);
            Summary.Clear();
            DateTime Date = DateTime.Now;
            decimal Debit, Credit;
            Debit = 0M;
            Credit = 0M;
            foreach (Tuple<DateTime, DateTime> T in List)
            {
                PeriodData LEP = new PeriodData();
                LEP.From = T.Item1;
                LEP.To = T.Item2;
                Summary.Add(LEP);
                // Every period scans all rows of the table, so the work grows as periods times
                // rows; rows outside every period add nothing.
                foreach (DataRow R1 in Params.T.Rows)
                {
                    Date = (DateTime)R1["DATE"];
                    if ((Date >= T.Item1) && (Date <= T.Item2))
                    {
                        Debit = (decimal)R1["DEBIT"];
                        Credit = (decimal)R1["CREDIT"];
                        LEP.Debit += Debit;
                        LEP.Credit += Credit;
                    }
                }
            }
            // The running balance starts at Params.Balance, with debits positive and credits
            // negative. For example, a balance of -100 with a period of Debit 30 and Credit 10
            // gives Opening 100 Cr, then -80, so Closing 80 Cr. If the next period has Debit 100,
            // it gives Opening 80 Cr and Closing 20 with CSide left unset.
            decimal Amount = Params.Balance;
            foreach (PeriodData LEP in Summary)
            {
                LEP.Opening = Math.Abs(Amount);
                // The side is written only for credit balances, and zero or debit balances leave
                // OSide untouched.
                if (Amount < 0) LEP.OSide = "Cr";
                Amount = Amount + LEP.Debit - LEP.Credit;
                LEP.Closing = Math.Abs(Amount);
                if (Amount < 0) LEP.CSide = "Cr";
            }
        }

        private void Transactions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Guards against an empty grid, where there is no current object to cast.
                if (LEDGrid.HasRows())
                {
                    // The selected row is a PeriodData from Summary, and its From and To become
                    // the ledger's date range.
                    PeriodData LEP = (PeriodData)LEDGrid.GetCurrentDataObject();
                    LedgerParams LP = new LedgerParams();
                    LP.Ledger = true;
                    LP.Editable = false;
                    LP.Account = Params.Account;
                    LP.AccountName = Params.Name;
                    LP.Start = LEP.From;
                    LP.End = LEP.To;
                    Ledger L = new Ledger();
                    L.Params = LP;
                    L.Owner = this;
                    L.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Focus returns to the grid whether the ledger opened, was skipped, or threw.
            PushFocus();
        }
    }
}
