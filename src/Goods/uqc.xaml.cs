/*
 * Maintains the UQC code list read from ONEX.UQC: New and Edit go through the modal NewEditUQC
 * dialog with an IOParams object, and Delete calls the ONEX.DELETEUQC procedure. A delete first
 * runs unforced, and if the error handler answers Force, the same key is deleted again with the
 * forced flag. Delete_Click and DeleteUQC share the ErrorResult and Forced fields, so DeleteUQC
 * reports its outcome through ErrorResult instead of a return value. LastID lets a caller locate a
 * code added here after the window closes.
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
  ///   Interaction logic for UQC.xaml
  /// </summary>
  /// 
  ///-------------------------------------------------------------------------------
  public partial class UQC : Window
  {
    /// <summary>
    /// Outcome of the latest DeleteUQC call: reset to NoError at its start and replaced by
    /// ShowError's answer on any exception.
    /// </summary>
    public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;
    private string Forced = "N";

    /// <summary>
    /// Key of the last code added through New, 0 until then; Edit and Delete leave it unchanged.
    /// </summary>
    public int LastID = 0;

    public UQC()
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

      Column = new DGridColumn(DGridColumnType.TextBox, UQCGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Unit";
      Column.Footer = "";
      Column.FieldName = "UNIT";
      // UNIT is the sort column, NAME below has a fixed width of 300, and ID is the hidden primary
      // key used to locate rows.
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

      UQCGrid.BrowseData = new SQLBrowse(UQCGrid, ConnectionString.Database, "ONEX.UQC", null, null);
      UQCGrid.Start();
    }

    private void PushFocus()
    {
      UQCGrid.Focus();
    }

    private void New_Click(object sender, RoutedEventArgs e)
    {
      if (this.IsValid())
      {
        try
        {
          // New passes an IOParams with no ID, and on success the dialog sets Done and puts the
          // new key in Params.ID; unlike the Unit window, this one never closes itself afterwards.
          IOParams Params = new IOParams();
          NewEditUQC Frm = new NewEditUQC();
          Frm.Params = Params;
          Frm.Owner = this;
          Frm.ShowDialog();
          if (Params.Done)
          {
            LastID = Params.ID;
            UQCGrid.RepositionNew(Params.ID.ToString());
          }
        }
        catch (Exception Fault)
        {
          ExceptionMessage.ShowError(Fault, this.Title);
        }
      }

      PushFocus();
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
      if (this.IsValid())
      {
        if (this.IsValid() && UQCGrid.HasRows())
        {
          try
          {
            IOParams Params = new IOParams();

            FieldValue Value = UQCGrid.GetCurrentFieldValue("ID");

            if (Value.Present)
            {
              Params.ID = (int)Value.Value;
              NewEditUQC Frm = new NewEditUQC();
              Frm.Params = Params;
              Frm.Owner = this;
              Frm.ShowDialog();
              if (Params.Done)
              {
                UQCGrid.RepositionRefresh();
              }
            }
            else
            {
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

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
      if (this.IsValid() && UQCGrid.HasRows())
      {
        FieldValue Value = UQCGrid.GetCurrentFieldValue("ID");
        FieldValue Name = UQCGrid.GetCurrentFieldValue("UNIT");

        // No prompt and no delete when the ID or UNIT value is missing.
        if (Value.Present && Name.Present && AlertBox.MessageBoxEx((string)Name.Value + "\nDelete this UQC Code ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
        {
          // Reset on every delete so a previous forced retry never carries over to the first
          // attempt.
          Forced = "N";

          int ID = (int)Value.Value;

          // Example: the first call fails and ShowError returns Force, so Forced becomes "Y" and
          // the call repeats; if the retry succeeds, ErrorResult is NoError and the row is
          // removed, and if it fails again there is no third try.
          DeleteUQC(ID);
          if (ErrorResult == ErrorReturnResult.Force)
          {
            Forced = "Y";
            DeleteUQC(ID);
          }

          if (ErrorResult == ErrorReturnResult.NoError)
          {
            UQCGrid.RepositionDelete();
          }
        }
      }

      PushFocus();
    }

    /// <summary>
    /// Runs ONEX.DELETEUQC once with the current Forced flag and never throws, because failures are
    /// shown and turned into ErrorResult; finally reaches CloseConnection even with null if
    /// GetConnection threw.
    /// </summary>
    public void DeleteUQC(int ID)
    {
      ErrorResult = ErrorReturnResult.NoError;

      SqlConnection SQLConnection = null;
      try
      {
        SQLConnection = ConnectionString.GetConnection();

        SqlCommand SQLCommand = new SqlCommand("EXEC ONEX.DELETEUQC @OPERATOR, @SESSION, @ID, @FORCED; ", SQLConnection);

        SQLCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
        SQLCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
        SQLCommand.Parameters.AddWithValue("@ID", ID);
        SQLCommand.Parameters.AddWithValue("@FORCED", Forced);

        SQLCommand.ExecuteNonQuery();
      }
      catch (Exception Fault)
      {
        ErrorResult = ExceptionMessage.ShowError(Fault, "Delete UQC");
      }
      finally
      {
        ConnectionString.CloseConnection(SQLConnection);
      }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
