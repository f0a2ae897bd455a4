/*
 * Shows one ledger account's balances as rows grouped by day, week, month or quarter, and lets the
 * user pick a row to drill into. The caller sets AccountBalances before the window loads.
 * Window_Loaded copies the account name and date range into the header, fills Balances through
 * GetBalances, then builds the grid over that same list with StartGrid. Changing the period radio
 * button refills the same list in place and resets the grid. Show writes the selected row's From
 * and To back into AccountBalances and sets ShowTransactions, which the caller can read once the
 * window closes; OK closes without touching them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.FinancialReports;

public partial class LedgerBalances : Window
{
    /// <summary>
    /// Supplied by the caller before the window is shown. It is read on load for the name, the
    /// dates and the rows, and it is written by Show to hand the chosen period back.
    /// </summary>
    public AccountBalances AccountBalances;

    /// <summary>
    /// Stays false until Window_Loaded has run, so Period_Changed ignores any Checked event raised
    /// before Balances and the grid exist.
    /// </summary>
    public bool Started = false;

    /// <summary>
    /// Holds the BalanceRow objects the grid displays. StartGrid hands this exact list to the grid
    /// once, so later refreshes must refill it rather than replace it.
    /// </summary>
    public List<object> Balances { get; set; }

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
            // Created here because GetBalances only clears and adds to the list and never creates
            // it.
            Balances = [];
            // Rows are loaded before StartGrid so the grid is bound to an already filled list.
            GetBalances();
            StartGrid();
            LedgerBalancesGrid.Width = LedgerBalancesGrid.MaximumWidth;
            LedgerBalancesGrid.RefreshGrid();
        }
        catch (Exception x)
        {
            ExceptionMessage.ShowError(x, Title);
        }
        // Set outside the try, so even after a failed load, later period changes still refill the
        // grid.
        Started = true;
        PushFocus();
    }

    private void Window_Close(object sender, MouseButtonEventArgs e)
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
    /// Defines eight columns in display order: From and To dates; Opening followed by its side in
    /// the untitled OSide column; Debit; Credit; then Closing followed by its side in the untitled
    /// CSide column. Each FieldName picks a value from the BalanceRow items in Balances.
    /// </summary>
    public void StartGrid()
    {
        DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, LedgerBalancesGrid);
        Column.DataType = DGridDataType.DateTime;
        Column.Header = "From";
        Column.Footer = "";
        Column.FieldName = "From";
        Column.FormatString = Settings.Global.DateFormatString;
        LedgerBalancesGrid.Columns.Add(Column);
        Column = new DGridColumn(DGridColumnType.TextBox, LedgerBalancesGrid);
        Column.DataType = DGridDataType.DateTime;
        Column.Header = "To";
        Column.Footer = "";
        Column.FieldName = "To";
        Column.FormatString = Settings.Global.DateFormatString;
        LedgerBalancesGrid.Columns.Add(Column);
        Column = new DGridColumn(DGridColumnType.TextBox, LedgerBalancesGrid);
        Column.DataType = DGridDataType.Decimal;
        Column.Header = "Opening";
        Column.Footer = "";
        Column.FieldName = "Opening";
        Column.Width = 108.0;
        Column.FormatString = Settings.Global.NumberFormat;
        Column.HorizontalContentAlignment = HorizontalAlignment.Right;
        LedgerBalancesGrid.Columns.Add(Column);
        Column = new DGridColumn(DGridColumnType.TextBox, LedgerBalancesGrid);
        Column.DataType = DGridDataType.String;
        Column.Header = "";
        Column.Footer = "";
        Column.FieldName = "OSide";
        LedgerBalancesGrid.Columns.Add(Column);
        Column = new DGridColumn(DGridColumnType.TextBox, LedgerBalancesGrid);
        Column.DataType = DGridDataType.Decimal;
        Column.Header = "Debit";
        Column.Footer = "";
        Column.FieldName = "Debit";
        Column.Width = 108.0;
        Column.FormatString = Settings.Global.NumberFormat;
        Column.HorizontalContentAlignment = HorizontalAlignment.Right;
        LedgerBalancesGrid.Columns.Add(Column);
        Column = new DGridColumn(DGridColumnType.TextBox, LedgerBalancesGrid);
        Column.DataType = DGridDataType.Decimal;
        Column.Header = "Credit";
        Column.Footer = "";
        Column.FieldName = "Credit";
        Column.Width = 108.0;
        Column.FormatString = Settings.Global.NumberFormat;
        Column.HorizontalContentAlignment = HorizontalAlignment.Right;
        LedgerBalancesGrid.Columns.Add(Column);
        Column = new DGridColumn(DGridColumnType.TextBox, LedgerBalancesGrid);
        Column.DataType = DGridDataType.Decimal;
        Column.Header = "Closing";
        Column.Footer = "";
        Column.FieldName = "Closing";
        Column.Width = 108.0;
        Column.FormatString = Settings.Global.NumberFormat;
        Column.HorizontalContentAlignment = HorizontalAlignment.Right;
        LedgerBalancesGrid.Columns.Add(Column);
        Column = new DGridColumn(DGridColumnType.TextBox, LedgerBalancesGrid);
        Column.DataType = DGridDataType.String;
        Column.Header = "";
        Column.Footer = "";
        Column.FieldName = "CSide";
        LedgerBalancesGrid.Columns.Add(Column);
        // Wraps the Balances list itself, which is why GetBalances refills that list instead of
        // assigning a new one.
        LedgerBalancesGrid.BrowseData = new BrowseList(LedgerBalancesGrid, Balances);
        LedgerBalancesGrid.Start();
    }

    private void Period_Changed(object sender, RoutedEventArgs e)
    {
        if (Started)
        {
            GetBalances();
            // Reset follows the refill so the grid shows the new rows from the same list.
            LedgerBalancesGrid.Reset();
            PushFocus();
        }
    }

    /// <summary>
    /// Chooses the row source from the checked period button: Daily calls AccountBalances.Daily,
    /// and the others call Periodical with the matching Period. The checks are separate ifs, so a
    /// later match would override an earlier one.
    /// </summary>
    public void GetBalances()
    {
        List<BalanceRow> list = null;
        // IsChecked is a nullable bool; a null value counts as unchecked.
        if (Daily.IsChecked ?? false)
        {
            list = AccountBalances.Daily();
        }
        if (Weekly.IsChecked ?? false)
        {
            list = AccountBalances.Periodical(Period.Weekly);
        }
        if (Monthly.IsChecked ?? false)
        {
            list = AccountBalances.Periodical(Period.Monthly);
        }
        if (Quarterly.IsChecked ?? false)
        {
            list = AccountBalances.Periodical(Period.Quarterly);
        }
        // Clears and refills in place because the grid's BrowseList keeps a reference to this list
        // object.
        Balances.Clear();
        foreach (BalanceRow item in list)
        {
            Balances.Add(item);
        }
    }

    private void Show_Click(object sender, RoutedEventArgs e)
    {
        // With no rows, Show only returns focus and leaves AccountBalances unchanged.
        if (LedgerBalancesGrid.HasRows())
        {
            // The cast holds because GetBalances only ever adds BalanceRow items to Balances.
            BalanceRow balanceRow = (BalanceRow)LedgerBalancesGrid.GetCurrentDataObject();
            AccountBalances.From = balanceRow.From;
            AccountBalances.To = balanceRow.To;
            AccountBalances.ShowTransactions = true;
            Close();
        }
        else
        {
            PushFocus();
        }
    }
}
