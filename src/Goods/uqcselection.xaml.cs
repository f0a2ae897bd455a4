/*
 * Lets the user pick a UQC code from ONEX.UQC and returns its ID and UNIT through RetParams, which
 * must be set before the window loads, since Window_Loaded reads RetParams.ID. Enter and Select
 * fill RetParams and close, Escape and Cancel close without touching it, and New UQC opens the UQC
 * maintenance window and moves to any code added there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
  /// <summary>
  /// Interaction logic for UQCSelection.xaml
  /// </summary>
  public partial class UQCSelection : Window
  {
    public ReturnValue RetParams { set; get; }

    public UQCSelection()
    {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        StartGrid();

        // A positive preset ID moves the grid to that code; otherwise the grid keeps the position
        // Start gives it.
        if (RetParams.ID > 0)
        {
          UQCGrid.RepositionNew(RetParams.ID.ToString());
        }
      }
      catch (Exception Fault)
      {
        this.Invalidate();
        ExceptionMessage.ShowError(Fault, this.Title);
      }

      PushFocus();
    }

    public void StartGrid()
    {
      DGridColumn Column;

      Column = new DGridColumn(DGridColumnType.TextBox, UQCGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Unit";
      Column.Footer = "";
      Column.FieldName = "UNIT";
      Column.IsSortColumn = true;
      UQCGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, UQCGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Name";
      Column.Footer = "";
      Column.FieldName = "NAME";
      Column.Width = 300;
      UQCGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, UQCGrid);
      Column.DataType = DGridDataType.Integer;
      Column.Header = "ID";
      Column.Footer = "";
      Column.FieldName = "ID";
      Column.IsPrimaryKey = true;
      Column.Hidden = true;
      Column.HorizontalContentAlignment = HorizontalAlignment.Center;
      UQCGrid.Columns.Add(Column);

      // Enter and Escape pressed in the grid are handled by ProcessKey below.
      UQCGrid.ProcessKey = ProcessKey;

      UQCGrid.BrowseData = new SQLBrowse(UQCGrid, ConnectionString.Database, "ONEX.UQC", null, null);
      UQCGrid.Start();
    }

    /// <summary>
    /// Returns true only for Enter and Escape; other keys return false as unhandled.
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
    /// Both ID and UNIT must be present: a missing one throws, the window is invalidated and stays
    /// open, and RetParams.Cancelled is set false only after both were copied.
    /// </summary>
    private void Select()
    {
      if (this.IsValid() && UQCGrid.HasRows())
      {
        try
        {
          FieldValue Value = UQCGrid.GetCurrentFieldValue("ID");
          if (Value.Present)
          {
            RetParams.ID = (int)Value.Value;
          }
          else
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }

          Value = UQCGrid.GetCurrentFieldValue("UNIT");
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
    /// RetParams is left as the caller set it, so Cancelled keeps its initial value.
    /// </summary>
    private void Cancel()
    {
      Close();
    }

    public void PushFocus()
    {
      UQCGrid.Focus();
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

    private void New_UQC_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        UQC NewUQC = new UQC();
        NewUQC.Owner = this;
        NewUQC.ShowDialog();
        // LastID is positive only after a successful New in the UQC window; no automatic selection
        // follows, so the user still confirms with Select or Enter.
        if (NewUQC.LastID > 0)
        {
          UQCGrid.RepositionNew(NewUQC.LastID.ToString());
        }
        else
        {
          // Edits and deletes leave LastID at 0 and take this branch instead.
          UQCGrid.RepositionRefresh();
        }
      }
      catch (Exception Fault)
      {
        ExceptionMessage.ShowError(Fault, "Error");
      }

      PushFocus();
    }
  }
}
