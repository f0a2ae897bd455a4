/*
 * Lookup window for picking a main tax from a grid over ONEX.MAINTAX and handing it back through
 * RetParams. Window_Loaded calls StartGrid, which builds the columns and wires the key handler and
 * browse source. It then moves to the row whose ID the caller passed in, if any. Enter or the
 * Select button copies the current row's ID, name, rate and account set into RetParams and clears
 * Cancelled. Escape, the Cancel button and the close area only close the window, so RetParams
 * keeps the values the caller gave it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
  {
  public partial class MainTaxSelection : Window
    {
    /// <summary>
    /// Must be set before the window is shown; Window_Loaded reads its ID and Select writes into
    /// it.
    /// </summary>
    public ReturnValue RetParams { get; set; }
    public MainTaxSelection()
      {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
      }
    private void Window_Loaded(object sender, RoutedEventArgs e)
      {
      try
        {
        StartGrid();
        // Only a positive ID repositions the grid; zero or less leaves it on the row Start chose.
        if (RetParams.ID > 0) { MainTaxGrid.RepositionNew(RetParams.ID.ToString()); }
        }
      catch (Exception ex)
        {
        this.Invalidate();
        ExceptionMessage.ShowError(ex, Title);
        }
      PushFocus();
      }
    public void StartGrid()
      {
      DGridColumn GridColumn;
      GridColumn = new(DGridColumnType.TextBox, MainTaxGrid)
        {
        DataType = DGridDataType.String,
        Header = "Name",
        Footer = "",
        FieldName = "NAME",
        IsSortColumn = true,
        Width = 300,
        FillGrid = true
        };
      MainTaxGrid.Columns.Add(GridColumn);

      // Rate, account set and ID are hidden, but they are still loaded because Select reads all
      // three from the current row.
      GridColumn = new(DGridColumnType.TextBox, MainTaxGrid)
        {
        DataType = DGridDataType.Decimal,
        Header = "Rate",
        Footer = "",
        FieldName = "RATE",
        FormatString = "F3",
        HorizontalContentAlignment = HorizontalAlignment.Right,
        Hidden = true
        };
      MainTaxGrid.Columns.Add(GridColumn);

      GridColumn = new(DGridColumnType.TextBox, MainTaxGrid)
        {
        DataType = DGridDataType.Integer,
        Header = "AC",
        Footer = "",
        FieldName = "ACCOUNTSET",
        Hidden = true,
        HorizontalContentAlignment = HorizontalAlignment.Right
        };
      MainTaxGrid.Columns.Add(GridColumn);

      // Marked as the primary key; RepositionNew in Window_Loaded is given a value of this column
      // as a string.
      GridColumn = new(DGridColumnType.TextBox, MainTaxGrid)
        {
        DataType = DGridDataType.Integer,
        Header = "ID",
        Footer = "",
        FieldName = "ID",
        IsPrimaryKey = true,
        Hidden = true,
        HorizontalContentAlignment = HorizontalAlignment.Right
        };
      MainTaxGrid.Columns.Add(GridColumn);

      // Both the key handler and the data source are assigned before Start is called.
      MainTaxGrid.ProcessKey = ProcessKey;
      MainTaxGrid.BrowseData = new SQLBrowse(MainTaxGrid, ConnectionString.Database, "ONEX.MAINTAX", null, null);
      MainTaxGrid.Start();
      }
    /// <summary>
    /// Returns true only for Enter and Escape, which it handles itself; every other key yields
    /// false.
    /// </summary>
    public bool ProcessKey(DGrid Grid, Key Key)
      {
      var Result = false;
      switch (Key)
        {
        case Key.Enter: Select(); Result = true; break;
        case Key.Escape: Cancel(); Result = true; break;
        }
      return Result;
      }
    private void Select()
      {
      // With no rows, or when the window is not valid, Enter and the Select button do nothing and
      // the window stays open.
      if (this.IsValid() && MainTaxGrid.HasRows())
        {
        try
          {
          FieldValue Field;
          Field = MainTaxGrid.GetCurrentFieldValue("ID");
          // Each field must be present; a missing one raises DataReadError, the window stays open
          // and Cancelled is not cleared.
          if (Field.Present) { RetParams.ID = (int)Field.Value; } else { throw new DorlenoException(ErrorStrings.DataReadError); }
          Field = MainTaxGrid.GetCurrentFieldValue("NAME");
          if (Field.Present) { RetParams.Name = (string)Field.Value; } else { throw new DorlenoException(ErrorStrings.DataReadError); }
          Field = MainTaxGrid.GetCurrentFieldValue("RATE");
          if (Field.Present) { RetParams.Rate = (decimal)Field.Value; } else { throw new DorlenoException(ErrorStrings.DataReadError); }
          Field = MainTaxGrid.GetCurrentFieldValue("ACCOUNTSET");
          if (Field.Present) { RetParams.AccountSet = (int)Field.Value; } else { throw new DorlenoException(ErrorStrings.DataReadError); }
          // Cancelled is cleared only here, so for the caller it marks a completed pick.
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
    private void Cancel()
      {
      Close();
      }
    public void PushFocus()
      {
      MainTaxGrid.Focus();
      }
    private void Close_Click(object sender, MouseButtonEventArgs e)
      {
      Cancel();
      }
    private void Cancel_Click(object sender, RoutedEventArgs e)
      {
      Cancel();
      }
    private void Select_Click(object sender, RoutedEventArgs e)
      {
      Select();
      PushFocus();
      }
    }
  }
