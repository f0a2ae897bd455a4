/*
 * Lets the user pick a billing or shipping address for one account from a grid, and passes the
 * choice back through the caller's RetParams object. Window_Loaded titles the window, builds the
 * grid, moves to any preselected ID and focuses the grid. Enter or the Select button runs Select,
 * which copies the current row's ID and NAME into RetParams and clears Cancelled before closing.
 * Escape and the cancel and close controls only close, and leave RetParams unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utility;

namespace Dorleno.Accounts;

///<summary>
/// Address Selection class for BillTo and ShipTo.
/// </summary>
public partial class AddressSelection : Window
{
    public AddressSelection() {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    /// <summary>
    /// Set by the caller before the window loads, because Window_Loaded and StartGrid read it at
    /// once; after closing, the caller reads ID, Name and Cancelled from it.
    /// </summary>
    public ReturnValue RetParams;

    private void Window_Loaded(object sender, RoutedEventArgs e) {
        Title = "Select " + (RetParams.AddressType == ReturnValue.TransactionType.Bill ? "Billing" : "Shipping") + " Address";
        Account.Text = RetParams.AccountName;
        try
        {
            StartGrid();
            // Only a positive ID counts as an earlier selection; zero or a negative ID leaves the
            // grid where Start put it.
            if (RetParams.ID > 0) { AddressGrid.RepositionNew(RetParams.ID.ToString()); }
        }
        catch (Exception ex)
        {
            // A failure while building the grid is reported, but PushFocus still runs afterwards.
            this.Invalidate();
            ExceptionMessage.ShowError(ex, Title);
        }
        PushFocus();
    }

    public void StartGrid() {
        DGridColumn col1 = new(DGridColumnType.TextBox, AddressGrid);
        col1.DataType = DGridDataType.String;
        col1.Header = "Name";
        col1.Footer = "";
        col1.FieldName = "NAME";
        col1.IsSortColumn = true;
        col1.Width = 300;
        AddressGrid.Columns.Add(col1);

        DGridColumn col2 = new(DGridColumnType.TextBox, AddressGrid);
        col2.DataType = DGridDataType.Integer;
        col2.Header = "ID";
        col2.Footer = "";
        col2.FieldName = "ID";
        col2.IsPrimaryKey = true;
        // The key column is hidden from view, but Select can still read it by the field name "ID".
        col2.Hidden = true;
        col2.HorizontalContentAlignment = HorizontalAlignment.Right;
        AddressGrid.Columns.Add(col2);

        // The condition text comes from the account number; for example, Account 42 gives "ACCOUNT
        // = 42".
        Dictionary<string, string> flags = new()
        {
            { "Account", "ACCOUNT = " + RetParams.Account.ToString() }
        };
        AddressGrid.ProcessKey = new DGridProcessKey(ProcessKey);
        // Bill reads the POSADDRESS table, and any other address type reads ADDRESS.
        AddressGrid.BrowseData = new SQLBrowse(AddressGrid, ConnectionString.Database, "ONEX." + (RetParams.AddressType == ReturnValue.TransactionType.Bill ? "POSADDRESS" : "ADDRESS"), null, flags);
        AddressGrid.Start();
    }

    /// <summary>
    /// Returns true only for Enter and Escape, which marks those keys as handled; every other key
    /// returns false.
    /// </summary>
    public bool ProcessKey(DGrid Grid, Key Key) {
        bool ret = false;
        switch (Key)
        {
            case Key.Enter:
                Select();
                ret = true;
                break;
            case Key.Escape:
                Cancel();
                ret = true;
                break;
        }
        return ret;
    }

    void Select() {
        // If validation fails or the grid is empty, nothing happens and the window stays open.
        if (this.IsValid() && AddressGrid.HasRows())
        {
            try
            {
                FieldValue value = AddressGrid.GetCurrentFieldValue("ID");
                if (value.Present)
                {
                    RetParams.ID = (int)value.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                // If NAME is missing after ID was read, RetParams.ID has already been overwritten
                // even though the selection fails.
                value = AddressGrid.GetCurrentFieldValue("NAME");
                if (value.Present)
                {
                    RetParams.Name = (string)value.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                RetParams.Cancelled = false;
                Close();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
        }
    }

    void Cancel() {
        Close();
    }

    public void PushFocus() {
        AddressGrid.Focus();
    }

    private void Close_Click(object sender, MouseButtonEventArgs e) {
        Cancel();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) {
        Cancel();
    }

    private void Select_Click(object sender, RoutedEventArgs e) {
        // A failed Select leaves the window open, so focus goes back to the grid from the button
        // for further keyboard use.
        Select();
        PushFocus();
    }
}
