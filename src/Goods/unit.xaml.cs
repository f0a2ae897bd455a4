/*
 * Lists units of measurement from ONEX.UNIT in a DGrid and lets the user add, edit and delete
 * them. New and Edit open NewEditUnit as a modal dialog that reports back through a shared
 * IOParams object, and the grid then moves to the affected row. Delete calls the ONEX.DELETEUNIT
 * procedure directly. When a caller sets AutoSelect, a successful New closes this window so the
 * caller can read LastID and use the new unit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
  ///-------------------------------------------------------------------------------
  ///
  /// <summary>
  ///   Interaction logic for Unit.xaml
  /// </summary>
  /// 
  ///-------------------------------------------------------------------------------
  public partial class Unit : Window
  {
    /// <summary>
    /// When true, TrySelect closes the window right after a new unit is saved and found in the
    /// grid; the caller sets it before ShowDialog.
    /// </summary>
    public bool AutoSelect = false;

    /// <summary>
    /// Key of the most recently added unit, 0 until New succeeds, and read by callers after the
    /// window closes; Edit and Delete never change it.
    /// </summary>
    public int LastID = 0;

    public Unit()
    {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
    }

    ///-------------------------------------------------------------------------------
    ///
    /// <summary>
    ///   Entry point for this Window
    /// </summary>
    /// 
    /// <param name="sender"> </param>
    /// <param name="e">      </param>
    ///-------------------------------------------------------------------------------
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // If building the grid fails, the window is invalidated before the error is shown, and the
      // button handlers check IsValid before acting; focus is still pushed afterwards.
      try
      {
        StartGrid();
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

      // F3 shows three decimals, so a factor of 2.5 displays as 2.500.
      Column = new DGridColumn(DGridColumnType.TextBox, UnitGrid);
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Conversion";
      Column.Footer = "";
      Column.ToolTip = "Conversion Factor";
      Column.FieldName = "CONVERSION";
      Column.FormatString = "F3";
      Column.HorizontalContentAlignment = HorizontalAlignment.Center;
      UnitGrid.Columns.Add(Column);

      // ID is the hidden primary key: RepositionNew finds rows by its value as text, and every
      // handler reads the current row's key from it.
      Column = new DGridColumn(DGridColumnType.TextBox, UnitGrid);
      Column.DataType = DGridDataType.Integer;
      Column.Header = "ID";
      Column.Footer = "";
      Column.FieldName = "ID";
      Column.IsPrimaryKey = true;
      Column.Hidden = true;
      Column.HorizontalContentAlignment = HorizontalAlignment.Center;
      UnitGrid.Columns.Add(Column);

      UnitGrid.BrowseData = new SQLBrowse(UnitGrid, ConnectionString.Database, "ONEX.UNIT", null, null);
      UnitGrid.Start();
    }

    private void PushFocus()
    {
      UnitGrid.Focus();
    }

    private void New_Click(object sender, RoutedEventArgs e)
    {
      if (this.IsValid())
      {
        try
        {
          // A fresh IOParams with no ID is passed to the dialog, and NewEditUnit reports success
          // through Params.Done and the new key through Params.ID, both read after ShowDialog
          // returns.
          IOParams Params = new IOParams();
          NewEditUnit Frm = new NewEditUnit();
          Frm.Params = Params;
          Frm.Owner = this;
          Frm.ShowDialog();
          if (Params.Done)
          {
            LastID = Params.ID;
            // Moves to the new row first, because TrySelect only closes the window when the
            // current row's ID equals LastID.
            UnitGrid.RepositionNew(Params.ID.ToString());
            TrySelect();
          }
        }
        catch (Exception Fault)
        {
          ExceptionMessage.ShowError(Fault, this.Title);
        }
      }

      PushFocus();
    }

    /// <summary>
    /// Closes only when AutoSelect is on, the window is valid, the grid has rows and the current
    /// row's ID matches LastID; e.g. with LastID 12 and the grid on row 12 it closes, but on row 7
    /// it stays open.
    /// </summary>
    public void TrySelect()
    {
      if (AutoSelect)
      {
        if (this.IsValid() && UnitGrid.HasRows())
        {
          try
          {
            FieldValue Value = UnitGrid.GetCurrentFieldValue("ID");
            if (Value.Present)
            {
              if ((int)Value.Value == LastID)
              {
                this.Close();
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

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
      if (this.IsValid())
      {
        if (this.IsValid() && UnitGrid.HasRows())
        {
          try
          {
            IOParams Params = new IOParams();

            FieldValue Value = UnitGrid.GetCurrentFieldValue("ID");

            if (Value.Present)
            {
              // Unlike New, the dialog receives the existing key in Params.ID; after a successful
              // save the grid is refreshed in place and LastID is left alone.
              Params.ID = (int)Value.Value;
              NewEditUnit Frm = new NewEditUnit();
              Frm.Params = Params;
              Frm.Owner = this;
              Frm.ShowDialog();
              if (Params.Done)
              {
                UnitGrid.RepositionRefresh();
              }
            }
            else
            {
              // A current row without an ID is reported through the catch below like any other
              // failure.
              throw new DorlenoException(ErrorStrings.DataReadError);
            }
          }
          catch (Exception Fault)
          {
            ExceptionMessage.ShowError(Fault, this.Title);
          }
        }
      }

      PushFocus();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
      if (this.IsValid() && UnitGrid.HasRows())
      {
        FieldValue Value = UnitGrid.GetCurrentFieldValue("ID");
        FieldValue Name = UnitGrid.GetCurrentFieldValue("UNIT");

        // If either the ID or the UNIT value is missing, no prompt appears and nothing is deleted;
        // the prompt shows the unit name on its own line.
        if (Value.Present && Name.Present && MessageBox.Show((string)Name.Value + "\nDelete this Unit of Measurement ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;

          int ID = (int)Value.Value;

          // The connection is opened inside try so that finally always reaches CloseConnection,
          // passing null if GetConnection itself threw.
          SqlConnection SQLConnection = null;
          try
          {
            SQLConnection = ConnectionString.GetConnection();

            SqlCommand SQLCommand = new SqlCommand("EXEC ONEX.DELETEUNIT @OPERATOR, @SESSION, @ID; ", SQLConnection);

            SQLCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            SQLCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
            SQLCommand.Parameters.AddWithValue("@ID", ID);

            SQLCommand.ExecuteNonQuery();
          }
          catch (Exception Fault)
          {
            // ShowError's answer decides whether the row is removed below; any value other than
            // NoError keeps it.
            ErrorResult = ExceptionMessage.ShowError(Fault, "Delete Unit");
          }
          finally
          {
            ConnectionString.CloseConnection(SQLConnection);
          }

          if (ErrorResult == ErrorReturnResult.NoError)
          {
            UnitGrid.RepositionDelete();
          }
        }
      }

      PushFocus();
    }
  }
}
