/*
 * Shows goods from ONEX.GOODS in a grid whose columns mix stored fields with server-side
 * expressions that compute the opening quantity, value and bin for Settings.Location, and opens
 * dialogs for the selected row. StartGrid must run before anything else uses the grid, and the
 * Started flag keeps group and sort events from resetting the grid until it has. Every row action
 * reads its inputs from the current row with GetCurrentFieldValue and throws a data read error
 * when a field is absent. Each then opens a modal dialog owned by this window, refreshes the grid
 * and returns focus to it. GridAfterPaint keeps the Batches button in step with the current row,
 * and the named where clauses GG and GF let the group filter and the general filter change
 * independently.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
  /// <summary>
  /// Interaction logic for GoodsOBList.xaml
  /// </summary>
  /// 
  public partial class GoodsOBList : Window
  {
    /// <summary>
    /// False until Window_Loaded has run StartGrid; SetFilter and Sort_Changed do nothing while it
    /// is false, so setting SortOrder.SelectedIndex during loading does not reset a grid that has
    /// no columns yet.
    /// </summary>
    bool Started;

    public GoodsOBList ()
    {
      InitializeComponent();
      CommonProperties.SetWindowProperties (this);
    }

    // Implementation


    private void Window_Loaded (object sender, RoutedEventArgs e)
    {
      // Set Sorting Option 
 
      SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

      // Start the grid
 
      try { StartGrid(); }

      catch (Exception ex)
      {
        // Marks the window invalid after a failed start; the Enter key, Batches and Bin handlers
        // all check IsValid before acting on the grid.
        this.Invalidate();
        ExceptionMessage.ShowError (ex, Title);
      }

      // Set whether or not StartGrid succeeded; from here on, group, subgroup and sort changes
      // reset the grid.
      Started = true;

      // Set Focus

      PushFocus();
    }

    /// <summary>
    /// Builds the visible columns, then hidden ones that only supply values for the dialogs, then
    /// the browse source, and only then starts the grid. With GoodsSort "N" the Name column is
    /// marked as the sort column, and with any other value the Code column.
    /// </summary>
    public void StartGrid()
    {
      // Set Columns 

      DGridColumn col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.String;
      col.Header = "Name";
      col.Footer = "";
      col.FieldName = "NAME";

      if (Settings.GoodsSort == "N")
        col.IsSortColumn = true;

      col.FillGrid = true;
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.String;
      col.Header = "Unit";
      col.Footer = "";
      col.FieldName = "UNITNAME";
      // Function supplies this column from a server-side expression instead of a stored field; the
      // unit name comes from the UNIT id with option 'U', while the hidden Div column uses the
      // same function with 'D'.
      col.Function = "ONEX.GETUNIT (UNIT, 'U')";
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.String;
      col.Header = "HSN";
      col.ToolTip = "HSN or SAC";
      col.Footer = "";
      col.FieldName = "HSNNAME";
      col.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.CheckBox, GoodsGrid);
      col.Header = "B";
      col.ToolTip = "Use Batches";
      col.Footer = "";
      col.FieldName = "BATCH";
      // Only "Y" is ticked, so "N", any other letter and null all show unticked.
      col.GetBool = (s) => { return s == "Y" ? true : false; };
      col.HorizontalContentAlignment = HorizontalAlignment.Center;
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.CheckBox, GoodsGrid);
      col.Header = "S";
      col.ToolTip = "Serial Numbered";
      col.Footer = "";
      col.FieldName = "ITEM";
      col.GetBool = (s) => { return s == "Y" ? true : false; };
      col.HorizontalContentAlignment = HorizontalAlignment.Center;
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.String;
      col.Header = "Code";
      col.Footer = "";
      col.FieldName = "CODE";

      if (Settings.GoodsSort != "N")
        col.IsSortColumn = true;

      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.IconBox, GoodsGrid);
      col.Header = "T";
      col.Footer = "";
      col.ToolTip = "Goods or Service";
      col.FieldName = "ICON";
      // Turns the TYPE letter into an icon name: 'G' gives Goods, 'S' gives Service, anything else
      // None.
      col.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
      col.HorizontalContentAlignment = HorizontalAlignment.Center;
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.String;
      // The header text comes from the configured tax system name rather than a fixed label.
      col.Header = Settings.Global.TaxSystem;
      col.Footer = "";
      col.FieldName = "TNAME";
      col.HorizontalContentAlignment = HorizontalAlignment.Right;
      col.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.CheckBox, GoodsGrid);
      col.Header = "I";
      col.ToolTip = "Included in\nInventory Value";
      col.Footer = "";
      col.FieldName = "INVENTORY";
      col.GetBool = (s) => { return s == "Y" ? true : false; };
      col.HorizontalContentAlignment = HorizontalAlignment.Center;
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.String;
      col.Header = "Bin";
      col.ToolTip = "Bin Number";
      col.Footer = "";
      col.FieldName = "BIN";
      // The location number is written into the expression text when StartGrid runs, so with
      // Settings.Location 3 this becomes ONEX.GETBIN(ID, 3) AS BIN and shows the bin for that
      // location only.
      col.Function = "ONEX.GETBIN(ID, " + Settings.Location.ToString() + ") AS BIN";
      GoodsGrid.Columns.Add(col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.Decimal;
      col.Header = "Quantity";
      col.Footer = "";
      col.FieldName = "QUANTITY";
      col.Width = 108;
      col.FormatString = Settings.Global.QuantityFormat;
      col.HorizontalContentAlignment = HorizontalAlignment.Right;
      // Opening quantity for the current location, for example ONEX.GETGOODSOBAL(ID, 0, 3, 'Q') at
      // location 3; the Value column below differs only in the final 'V'.
      col.Function = "ONEX.GETGOODSOBAL(ID, 0, " + Settings.Location.ToString() + ", 'Q')";
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.Decimal;
      col.Header = "Value";
      col.Footer = "";
      col.FieldName = "VALUE";
      col.Width = 108;
      col.FormatString = Settings.Global.NumberFormat;
      col.HorizontalContentAlignment = HorizontalAlignment.Right;
      col.Function = "ONEX.GETGOODSOBAL(ID, 0, " + Settings.Location.ToString() + ", 'V')";
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.Integer;
      col.Header = "ID";
      col.Footer = "";
      col.FieldName = "ID";
      // Hidden key column; New_Goods_Click passes a new item's ID as text to RepositionNew to move
      // the grid to that row.
      col.IsPrimaryKey = true;
      col.Hidden = true;
      col.HorizontalContentAlignment = HorizontalAlignment.Right;
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.Integer;
      col.Header = "GID";
      col.Footer = "";
      col.FieldName = "GOODSGROUP";
      col.Hidden = true;
      col.HorizontalContentAlignment = HorizontalAlignment.Right;
      GoodsGrid.Columns.Add (col);

      // Hidden columns are still fetched so the handlers can read them from the current row. UNIT
      // and PRICETABLE feed the batch dialog, TYPE feeds both balance dialogs, and DIVISION and
      // CONVERSION feed the per-stock one.
      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.Integer;
      col.Header = "UNIT";
      col.Footer = "";
      col.FieldName = "UNIT";
      col.Hidden = true;
      col.HorizontalContentAlignment = HorizontalAlignment.Right;
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.Integer;
      col.Header = "PCT";
      col.Footer = "";
      col.FieldName = "PRICETABLE";
      col.Hidden = true;
      col.HorizontalContentAlignment = HorizontalAlignment.Right;
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.String;
      col.Header = "Type";
      col.Footer = "";
      col.FieldName = "TYPE";
      col.Hidden = true;
      GoodsGrid.Columns.Add(col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.String;
      col.Header = "Div";
      col.Footer = "";
      col.FieldName = "DIVISION";
      col.Function = "ONEX.GETUNIT (UNIT, 'D')";
      col.Hidden = true;
      GoodsGrid.Columns.Add (col);

      col = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);
      col.DataType = DGridDataType.Decimal;
      col.Header = "Con";
      col.Footer = "";
      col.FieldName = "CONVERSION";
      col.Function = "ONEX.GETCONVERSION (UNIT)";
      col.Hidden = true;
      col.HorizontalContentAlignment = HorizontalAlignment.Right;
      GoodsGrid.Columns.Add (col);

      // Browse

      GoodsGrid.BrowseData = new SQLBrowse (GoodsGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
      // After each paint GridAfterPaint updates the Batches button, and ProcessKey handles Enter
      // and F2 pressed in the grid.
      GoodsGrid.AfterPaintAction = new DGridAfterPaintAction (GridAfterPaint);
      GoodsGrid.ProcessKey = new DGridProcessKey (ProcessKey);

      // Start

      GoodsGrid.Start();
    }

    /// <summary>
    /// Enables Batches only when the current row has BATCH "Y"; with no rows it is disabled. A row
    /// without a BATCH field raises a read error, which invalidates the window.
    /// </summary>
    public void GridAfterPaint (DGrid Grid)
    {
      if (GoodsGrid.HasRows())
      {
        // Only use Batches per Stock

        try
        {
          FieldValue fv = GoodsGrid.GetCurrentFieldValue ("BATCH");

          if (fv.Present)
          {
            if ((string)fv.Value == "Y")
              BButton.IsEnabled = true;

            else
              BButton.IsEnabled = false;
          }

          else
            throw new DorlenoException(ErrorStrings.DataReadError);
        }

        catch (Exception ex) 
        {
          this.Invalidate();
          ExceptionMessage.ShowError (ex, Title);
        }
      }

      else
        BButton.IsEnabled = false;
    }

    /// <summary>
    /// Returns true only for keys it consumed. Enter counts only on the Quantity or Value column,
    /// when the user may save stock and balances are not locked; F2 always counts. Enter anywhere
    /// else, or without permission, returns false.
    /// </summary>
    public bool ProcessKey (DGrid Grid, Key Key)
    {
      bool Done = false;
      // The active column is found by the grid's current column index, and its FieldName decides
      // whether Enter opens a balance dialog.
      DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];

      switch (Key)
      {
        case Key.Enter: // Opening balance

          // Both must hold: the SaveStock permission and Settings.LockBalance being false.
          bool CanUpdate = AccessControl.HasPermission(AccessEntity.General, AccessToken.SaveStock) && Settings.LockBalance == false;

          if (this.IsValid())
          {
            if (Column.FieldName == "QUANTITY" || Column.FieldName == "VALUE")
            {
              if (CanUpdate)
              {
                try
                {
                  // Use Batches?

                  FieldValue batch = GoodsGrid.GetCurrentFieldValue ("BATCH");

                  // BATCH is read first because it picks the path. "N" opens the per-stock GoodsOB
                  // dialog, while "Y" opens nothing here, since batched items go through the
                  // Batches button, and only refreshes.
                  if (batch.Present)
                  {
                    GoodsOpeningBalance p = new GoodsOpeningBalance();

                    // ID

                    FieldValue fv = GoodsGrid.GetCurrentFieldValue("ID");

                    // Each required field is read the same way: an absent field throws, sending
                    // control to the catch, which shows the error without opening a dialog.
                    if (fv.Present)
                      p.GoodsId = (int)fv.Value;

                    else
                      throw new DorlenoException(ErrorStrings.DataReadError);

                    // Goods

                    fv = GoodsGrid.GetCurrentFieldValue ("NAME");

                    if (fv.Present)
                      p.Goods = (string)fv.Value;

                    else
                      throw new DorlenoException (ErrorStrings.DataReadError);

                    // Type

                    fv = GoodsGrid.GetCurrentFieldValue ("TYPE");

                    if (fv.Present)
                      p.Type = (string)fv.Value;

                    else
                      throw new DorlenoException(ErrorStrings.DataReadError);

                    // Per Stock or Batch

                    if ((string)batch.Value == "N")
                    {
                      // Unit

                      fv = GoodsGrid.GetCurrentFieldValue ("UNITNAME");

                      if (fv.Present)
                        p.Unit = (string)fv.Value;

                      else
                        throw new DorlenoException (ErrorStrings.DataReadError);

                      // Division

                      fv = GoodsGrid.GetCurrentFieldValue ("DIVISION");

                      if (fv.Present)
                        p.Division = (string)fv.Value;

                      else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                      // Conversion

                      fv = GoodsGrid.GetCurrentFieldValue ("CONVERSION");

                      if (fv.Present)
                      {
                        p.Conversion = (decimal)fv.Value;
                        // A conversion of zero or less is replaced by 1, so 0 becomes 1 while 12
                        // stays 12; GoodsOB never receives a zero conversion.
                        p.Conversion = p.Conversion > 0 ? p.Conversion : 1;
                      }

                      else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                      // ShowDialog blocks until GoodsOB closes, so the refresh below runs only
                      // after the dialog is done.
                      GoodsOB dlg = new GoodsOB();
                      dlg.Params = p;
                      dlg.Owner = this;
                      dlg.ShowDialog();
                    }
                    
                    // Runs after the dialog closes, and also for batched items where no dialog was
                    // opened.
                    GoodsGrid.RepositionRefresh();
                  }

                  else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                catch (Exception ex)
                {
                  ExceptionMessage.ShowError (ex, Title);
                }

                // Set even when reading a field failed, so the key counts as handled once the
                // error has been shown.
                Done = true;
              }
            }
          }
          break;

        case Key.F2: // Toggle Sort Order

          // Changing the index raises Sort_Changed, which applies the sort column and resets the
          // grid; 0 (Name) becomes 1 (Code) and 1 becomes 0.
          SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0 ? 1 : 0);
          Done = true;
          break;
      }

        return Done;
    }

    // Common Events

    private void Window_Close (object sender, MouseButtonEventArgs e)
    {
      this.Close();
    }

    // Local Events

    private void Group_Changed (object sender, RoutedEventArgs e)
    {
      SetFilter();
    }

    /// <summary>
    /// Builds the GG clause from the group box. It adds no clause when Groups.ID is zero or less,
    /// the group alone otherwise, and the group with its descendants when Subgroups is ticked. For
    /// group 7 with Subgroups ticked, the clause is (GOODSGROUP = 7 OR GOODSGROUP IN (SELECT ID
    /// FROM ONEX.GOODSGROUPCHILDREN(7))), replacing the plain one set just before.
    /// </summary>
    public void SetFilter()
    {
      if (Started)
      {
        string where = null;

        // Group

        if (Groups.ID > 0)
          where = "GOODSGROUP = " + Groups.ID.ToString();

        // Subgroups

        if (Groups.ID > 0 && (SubGroup.IsChecked ?? false))
          where = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN " + "(SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";

        // Keeping the group clause under its own name, GG, lets it be replaced or removed without
        // touching the GF clause from the filter panel.
        if (string.IsNullOrEmpty (where) == false)
          GoodsGrid.AddWhere ("GG", where);

        else
          GoodsGrid.RemoveWhere ("GG", true);

        // Reset Grid

        GoodsGrid.Reset();
        PushFocus();
      }
    }

    private void Subgroup_Checked (object sender, RoutedEventArgs e)
    {
      SetFilter();
    }

    private void Subgroup_Unchecked (object sender, RoutedEventArgs e)
    {
      SetFilter();
    }

    private void Filter_Click (object sender, MouseButtonEventArgs e)
    {
      Filter.Visibility = Visibility.Visible; 
    }

    /// <summary>
    /// Takes the text from the GoodsFilter panel and stores it as the GF clause, removing GF when
    /// the text is null or empty, then resets the grid.
    /// </summary>
    private void SetFilter_SetFilter (object sender, RoutedEventArgs e)
    {
      string filter = Filter.GetFilter();

      if (string.IsNullOrEmpty(filter))
        GoodsGrid.RemoveWhere ("GF", true);

      else
        GoodsGrid.AddWhere ("GF", filter);

      // Reset Grid

      GoodsGrid.Reset();
      PushFocus();
    }

    /// <summary>
    /// Ignored before Started, because StartGrid has already marked the sort column from Settings;
    /// afterwards index 0 sorts by NAME and any other index by CODE.
    /// </summary>
    private void Sort_Changed (object sender, SelectionChangedEventArgs e)
    {
      if (Started)
      {
        if (SortOrder.SelectedIndex == 0)
          GoodsGrid.SetSortColumn ("NAME");

        else
          GoodsGrid.SetSortColumn ("CODE");

        GoodsGrid.Reset();
        PushFocus();
      }
    }

    private void Close_Click (object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    public void PushFocus()
    {
      GoodsGrid.Focus();
    }

    // Local Events

    private void Batch_Click (object sender, RoutedEventArgs e)
    {
      // Needs a valid window and a current row. GridAfterPaint enables this button only when that
      // row's BATCH is "Y", so BatchOBList is reached for batched items.
      if (this.IsValid() && GoodsGrid.HasRows())
      {
        try
        {
          // Collects more than the Enter path does: UnitId and PCT as well, but no Conversion.
          GoodsOpeningBalance p = new GoodsOpeningBalance();
          FieldValue fv;

          // ID

          fv = GoodsGrid.GetCurrentFieldValue ("ID");
 
          if (fv.Present)
            p.GoodsId = (int)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Goods

          fv = GoodsGrid.GetCurrentFieldValue ("NAME");

          if (fv.Present)
            p.Goods = (string)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Unit

          fv = GoodsGrid.GetCurrentFieldValue ("UNITNAME");

          if (fv.Present)
            p.Unit = (string)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Division

          fv = GoodsGrid.GetCurrentFieldValue ("DIVISION");

          if (fv.Present)
            p.Division = (string)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Unit ID

          fv = GoodsGrid.GetCurrentFieldValue ("UNIT");

          // Unboxing to int requires the field to hold an int; any other type throws
          // InvalidCastException, which the catch below shows like a read error.
          if (fv.Present)
            p.UnitId = (int)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // PCT

          fv = GoodsGrid.GetCurrentFieldValue ("PRICETABLE");

          if (fv.Present)
            p.PCT = (int)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Type

          fv = GoodsGrid.GetCurrentFieldValue ("TYPE");

          if (fv.Present)
            p.Type = (string)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Batches

          BatchOBList d = new BatchOBList();
          d.Params = p;
          d.Owner = this;
          d.ShowDialog();

         // Refreshes once the batch dialog has closed, so the row's Quantity and Value expressions
         // are read again.
         GoodsGrid.RepositionRefresh();
        }

        catch (Exception ex)
        {
          ExceptionMessage.ShowError (ex, Title);
        }
      }

      // Focus returns to the grid even when the window was invalid or had no rows.
      PushFocus();
    }

    /// <summary>
    /// Opens the goods list modally. A positive LastID is handed to RepositionNew as the key of the
    /// row to show; zero or less just refreshes in place.
    /// </summary>
    private void New_Goods_Click (object sender, RoutedEventArgs e)
    {
      GoodsList d = new GoodsList();
      d.Owner = this;
      d.ShowDialog();

      if (d.LastID > 0)
        GoodsGrid.RepositionNew (d.LastID.ToString());

      else
        GoodsGrid.RepositionRefresh();
    }

    /// <summary>
    /// Passes the ID, the name and the current bin text to the BinNumber dialog. The bin comes from
    /// the ONEX.GETBIN expression for the current location, and the refresh afterwards reads it
    /// again.
    /// </summary>
    private void Bin_Click (object sender, RoutedEventArgs e)
    {
      if (this.IsValid() && GoodsGrid.HasRows())
      {
        try
        {
          IOParams p = new IOParams();
          FieldValue fv;

          // ID

          fv = GoodsGrid.GetCurrentFieldValue ("ID");

          if (fv.Present)
            p.ID = (int)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Goods

          fv = GoodsGrid.GetCurrentFieldValue ("NAME");

          if (fv.Present)
            p.Name = (string)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Bin

          fv = GoodsGrid.GetCurrentFieldValue ("BIN");

          if (fv.Present)
            p.BinNumber = (string)fv.Value;

          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Open Dialog

          BinNumber d = new BinNumber();
          d.Params = p;
          d.Owner = this;
          d.ShowDialog();
        
          // Reset

          GoodsGrid.RepositionRefresh();   
        }

        catch (Exception ex)
        {
          // Errors from reading fields or from the dialog are shown but do not invalidate the
          // window, unlike failures in Window_Loaded and GridAfterPaint.
          ExceptionMessage.ShowError (ex, Title);
        }
      }

      PushFocus();
    }
  }
}
