/*
 * Shows units from ONEX.UNIT for picking one and returns the choice through RetParams, which must
 * be set before the window loads, since Window_Loaded reads RetParams.ID. Enter or the Select
 * button copies the current row's ID and UNIT into RetParams, marks it not cancelled and closes;
 * Escape and Cancel close without touching it. The New Unit button opens the Unit maintenance
 * window, and with Settings.AutoSelect on it can return a freshly added unit in one step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
  /// <summary>
  /// Interaction logic for UnitSelection.xaml
  /// </summary>
  public partial class UnitSelection : Window
  {
    public ReturnValue RetParams { set; get; }

    public UnitSelection()
    {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Hidden rather than Collapsed, so the button keeps its space in the row.
      if (!Settings.Global.NoOpenDocuments)
      {
        NewUnit.Visibility = Visibility.Hidden;
      }

      try
      {
        StartGrid();

        // A positive ID from the caller preselects that row; 0 or less leaves the grid where Start
        // put it.
        if (RetParams.ID > 0)
        {
          UnitGrid.RepositionNew(RetParams.ID.ToString());
        }
      }
      catch (Exception Fault)
      {
        this.Invalidate();
        ExceptionMessage.ShowError(Fault, this.Title);
      }

      PushFocus();
    }

    ///-------------------------------------------------------------------------------
    /// 
    /// <summary>
    ///   Start the grid with columns and sql
    /// </summary>
    ///-------------------------------------------------------------------------------
    public void StartGrid()
    {
      DGridColumn Column;

      Column = new DGridColumn(DGridColumnType.TextBox, UnitGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Unit";
      Column.Footer = "";
      Column.FieldName = "UNIT";
      Column.FillGrid = true;
      Column.IsSortColumn = true;
      UnitGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, UnitGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Division";
      Column.Footer = "";
      Column.FieldName = "DIVISION";
      UnitGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, UnitGrid);
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Conversion";
      Column.Footer = "";
      Column.ToolTip = "Conversion Factor";
      Column.FieldName = "CONVERSION";
      Column.FormatString = "F3";
      Column.HorizontalContentAlignment = HorizontalAlignment.Center;
      UnitGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, UnitGrid);
      Column.DataType = DGridDataType.Integer;
      Column.Header = "ID";
      Column.Footer = "";
      Column.FieldName = "ID";
      Column.IsPrimaryKey = true;
      Column.Hidden = true;
      Column.HorizontalContentAlignment = HorizontalAlignment.Center;
      UnitGrid.Columns.Add(Column);

      // Routes grid key presses to ProcessKey below.
      UnitGrid.ProcessKey = ProcessKey;

      UnitGrid.BrowseData = new SQLBrowse(UnitGrid, ConnectionString.Database, "ONEX.UNIT", null, null);
      UnitGrid.Start();
    }

    /// <summary>
    /// Handles only Enter and Escape and returns true for them; any other key returns false and is
    /// reported as unhandled.
    /// </summary>
    public bool ProcessKey(DGrid Grid, Key Key)
    {
      bool Processed = false;

      switch (Key)
      {
        case Key.Enter:
          Select();
          Processed = true;
          break;
        case Key.Escape:
          Cancel();
          Processed = true;
          break;
      }

      return Processed;
    }

    /// <summary>
    /// ID is written to RetParams before UNIT is read, so a missing UNIT throws after RetParams.ID
    /// has changed while Cancelled keeps its old value; the window then stays open and shows the
    /// error.
    /// </summary>
    private void Select()
    {
      if (this.IsValid() && UnitGrid.HasRows())
      {
        try
        {
          FieldValue Value = UnitGrid.GetCurrentFieldValue("ID");
          if (Value.Present)
          {
            RetParams.ID = (int)Value.Value;
          }
          else
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }

          Value = UnitGrid.GetCurrentFieldValue("UNIT");
          if (Value.Present)
          {
            RetParams.Name = (string)Value.Value;
          }
          else
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }

          RetParams.Cancelled = false;
          Close();
        }
        catch (Exception Fault)
        {
          this.Invalidate();
          ExceptionMessage.ShowError(Fault, this.Title);
        }
      }
    }

    /// <summary>
    /// Leaves RetParams untouched, so Cancelled keeps whatever value the caller set.
    /// </summary>
    private void Cancel()
    {
      Close();
    }

    public void PushFocus()
    {
      UnitGrid.Focus();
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

    private void New_Unit_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // With AutoSelect passed in, the Unit window closes itself as soon as a new unit is saved,
        // and control returns here with LastID set.
        Unit NewUnit = new Unit();
        NewUnit.AutoSelect = Settings.AutoSelect;
        NewUnit.Owner = this;
        NewUnit.ShowDialog();

        // Called after every visit to the Unit window, whether or not anything changed.
        MeasurementUnit.RebuildUnits();

        // LastID stays 0 when only edits or deletes were made, so those cases take the refresh
        // branch.
        if (NewUnit.LastID > 0)
        {
          UnitGrid.RepositionNew(NewUnit.LastID.ToString());
          TrySelect(NewUnit.LastID);
        }
        else
        {
          UnitGrid.RepositionRefresh();
        }
      }
      catch (Exception Fault)
      {
        ExceptionMessage.ShowError(Fault, "Error");
      }

      PushFocus();
    }

    /// <summary>
    /// Selects and closes only when Settings.AutoSelect is on and the current row has the given ID,
    /// as after RepositionNew found the new unit; otherwise the user picks by hand.
    /// </summary>
    public void TrySelect(int ID)
    {
      if (Settings.AutoSelect)
      {
        if (this.IsValid() && UnitGrid.HasRows())
        {
          try
          {
            FieldValue Value = UnitGrid.GetCurrentFieldValue("ID");
            if (Value.Present)
            {
              if ((int)Value.Value == ID)
              {
                Select();
              }
            }
          }
          catch (Exception Fault)
          {
            ExceptionMessage.ShowError(Fault, this.Title);
          }
        }
      }
    }
  }
}
