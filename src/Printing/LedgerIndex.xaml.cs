/*
 * Shows the caller-supplied Index table of account names and page numbers in a two-column grid and
 * closes on Exit. Index must be assigned before the window loads, because Window_Loaded builds the
 * grid from it and shows any error with the window title.
 */
using System;
using System.Data;
using System.Windows;

namespace Dorleno.Printing;

public partial class LedgerIndex
{
  public DataTable Index;

  public LedgerIndex()
  {
    InitializeComponent();
    CommonProperties.SetWindowProperties(this);
  }

  private void Window_Loaded(object sender, RoutedEventArgs e)
  {
    try
    {
      StartGrid();
    }
    catch (Exception ex)
    {
      ExceptionMessage.ShowError(ex, Title);
    }
  }

  public void StartGrid()
  {
    var AccountColumn = new DGridColumn(DGridColumnType.TextBox, LedgerIndexGrid);
    AccountColumn.DataType = DGridDataType.String;
    AccountColumn.Header = "Account";
    AccountColumn.FieldName = "NAME";
    AccountColumn.FillGrid = true;
    LedgerIndexGrid.Columns.Add(AccountColumn);
    var PageColumn = new DGridColumn(DGridColumnType.TextBox, LedgerIndexGrid);
    PageColumn.DataType = DGridDataType.Integer;
    PageColumn.Header = "Page No.";
    PageColumn.FieldName = "PAGE";
    PageColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
    LedgerIndexGrid.Columns.Add(PageColumn);
    // Both columns are added before the data is bound and Start is called, so NAME and PAGE in
    // Index map to the Account and Page No. columns.
    LedgerIndexGrid.BrowseData = new BrowseTable(LedgerIndexGrid, Index);
    LedgerIndexGrid.Start();
  }

  private void Exit_Click(object sender, RoutedEventArgs e)
  {
    Close();
  }
}
