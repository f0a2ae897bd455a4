/*
 * Shows goods in a grid with their opening and current quantity and value at one chosen location,
 * plus a separate total of opening value. Window_Loaded builds the columns through StartGrid. The
 * balance columns carry SQL text from GetOQ, GetOV and GetCQ, which embed the current Location, so
 * changing location makes the grid reset its column fields. The group, subgroup, filter and sort
 * controls each add or remove a named where clause ("GG" or "GF"), or set the sort column, and
 * then reset the grid. Refresh runs a scalar SUM query built from the same group and filter text.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Goods
{
  public partial class GoodsCBList : Window
  {
  
    /// <summary>
    /// Stays false until Window_Loaded finishes. SetFilter and Sort_Changed check it, so the
    /// SortOrder assignment during loading, and any group event fired before the grid exists, leave
    /// the grid alone.
    /// </summary>
    bool Started = false;
  
    /// <summary>
    /// Location ID pasted into the balance SQL. It starts at the default 0, the same ID the "Select
    /// All Locations" menu item assigns.
    /// </summary>
    public int Location;

    public GoodsCBList()
    {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Setting "N" gives index 0 (sort by name) and anything else gives 1 (code). The resulting
      // Sort_Changed does nothing because Started is still false, and StartGrid marks the sort
      // column from the same setting.
      SortOrder.SelectedIndex = (Settings.GoodsSort == "N" ? 0 : 1);
      try
      {
        StartGrid();
      }
      catch (Exception ex)
      {
        // On failure the window is invalidated, which later blocks Batch_Click through IsValid.
        // The context menu and Started are still set afterwards.
        this.Invalidate();
        ExceptionMessage.ShowError(ex, this.Title);
      }
      AddContextMenu();
      Started = true;
      PushFocus();
    }

    private void AddContextMenu()
    {
      FontFamilyConverter Convert = new();
      ContextMenu Menu = new();
      MenuItem Item = new();
      Item.Header = "Select a Location";
      // Each item gets the shared font family, converted from its string name.
      Item.FontFamily = (FontFamily)Convert.ConvertFromString(CommonProperties.FontFamily);
      // Menu_Click tells the two items apart by Tag: "Select" opens the location dialog, and any
      // other tag applies "All".
      Item.Tag = "Select";
      Item.Click += new RoutedEventHandler(Menu_Click);
      Menu.Items.Add(Item);
      Item = new();
      Item.Header = "Select All Locations";
      Item.FontFamily = (FontFamily)Convert.ConvertFromString(CommonProperties.FontFamily);
      Item.Tag = "All";
      Item.Click += new RoutedEventHandler(Menu_Click);
      Menu.Items.Add(Item);
      ChangeLocation.ContextMenu = Menu;
      ChangeLocation.ToolTip = "Select Location.\n" + "To display a menu of options right click here.";
    }

    private void Menu_Click(object sender, RoutedEventArgs e)
    {
      if ((string)((MenuItem)sender).Tag == "Select")
      {
        GetLocation();
      }
      else
      {
        // "All" is represented as location ID 0 named "All", applied without opening a dialog.
        ReturnValue RetParams = new();
        RetParams.ID = 0;
        RetParams.Name = "All";
        ApplyLocation(RetParams);
        PushFocus();
      }
    }

    private void Change_Location(object sender, MouseButtonEventArgs e)
    {
      GetLocation();
    }

    private void GetLocation()
    {
      ReturnValue RetParams = new();
      Dorleno.Locations.LocationSelection SelectProduct = new();
      // The dialog is seeded with the current location and writes the chosen ID, Name and
      // Cancelled back into the same RetParams object. When the dialog is cancelled, the location
      // is kept.
      RetParams.ID = Location;
      SelectProduct.RetParams = RetParams;
      SelectProduct.Owner = this;
      SelectProduct.ShowDialog();
      if (RetParams.Cancelled == false)
      {
        ApplyLocation(RetParams);
      }
      PushFocus();
    }

    private void ApplyLocation(ReturnValue R)
    {
      this.Location = R.ID;
      LocationName.Text = R.Name;
      // The balance columns' SQL contains the location, so the grid resets its column fields after
      // the ID changes.
      GoodsGrid.ResetColumnFields();
    }

    public void StartGrid()
    {
      DGridColumn Column;
      // The FieldName values set here are the keys that GetCurrentFieldValue, SetSortColumn and
      // the totals query depend on.
      Column = new(DGridColumnType.TextBox, GoodsGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Name";
      Column.Footer = "";
      Column.FieldName = "NAME";
      if (Settings.GoodsSort == "N")
      {
        Column.IsSortColumn = true;
      }
      Column.FillGrid = true;
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.CheckBox, GoodsGrid);
      Column.Header = "B";
      Column.ToolTip = "Use Batches";
      Column.Footer = "";
      Column.FieldName = "BATCH";
      // Only the stored value "Y" shows as checked; any other value, including null, shows as
      // unchecked.
      Column.GetBool = delegate (string V) { return (V == "Y" ? true : false); };
      Column.HorizontalContentAlignment = HorizontalAlignment.Center;
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.CheckBox, GoodsGrid);
      Column.Header = "S";
      Column.ToolTip = "Serial Numbered";
      Column.Footer = "";
      Column.FieldName = "ITEM";
      Column.GetBool = delegate (string V) { return (V == "Y" ? true : false); };
      Column.HorizontalContentAlignment = HorizontalAlignment.Center;
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.TextBox, GoodsGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Code";
      Column.Footer = "";
      Column.FieldName = "CODE";
      if (Settings.GoodsSort == "C")
      {
        Column.IsSortColumn = true;
      }
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.IconBox, GoodsGrid);
      Column.Header = "T";
      Column.Footer = "";
      Column.ToolTip = "Goods or Service";
      Column.FieldName = "ICON";
      // ICON is computed in SQL from TYPE: 'G' gives Goods, 'S' gives Service, and anything else
      // gives None.
      Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
      Column.HorizontalContentAlignment = HorizontalAlignment.Center;
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.TextBox, GoodsGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = Settings.Global.TaxSystem;
      Column.Footer = "";
      Column.FieldName = "TNAME";
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      // The tax and unit names are produced by database functions rather than read from stored
      // columns.
      Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.TextBox, GoodsGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Unit";
      Column.Footer = "";
      Column.FieldName = "UNITNAME";
      Column.Function = "ONEX.GETUNIT (UNIT, 'U')";
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.CheckBox, GoodsGrid);
      Column.Header = "I";
      Column.ToolTip = "Included in\nInventory Value";
      Column.Footer = "";
      Column.FieldName = "INVENTORY";
      Column.GetBool = delegate (string V) { return (V == "Y" ? true : false); };
      Column.HorizontalContentAlignment = HorizontalAlignment.Center;
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.TextBox, GoodsGrid);
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Opening";
      Column.ToolTip = "Opening Quantity";
      Column.Footer = "";
      Column.FieldName = "OQUANTITY";
      Column.Width = 108;
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      // Function holds the SQL for the current Location, which is 0 at start. FunctionDelegate
      // keeps GetOQ so the text can be regenerated after the location changes. The next two
      // columns follow the same pattern.
      Column.Function = GetOQ();
      Column.FunctionDelegate = new Func<string>(GetOQ);
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.TextBox, GoodsGrid);
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Value";
      Column.ToolTip = "Opening Value";
      Column.Footer = "";
      Column.FieldName = "OVALUE";
      Column.Width = 108;
      Column.FormatString = Settings.Global.NumberFormat;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      Column.Function = GetOV();
      Column.FunctionDelegate = new Func<string>(GetOV);
      GoodsGrid.Columns.Add(Column);
      Column = new(DGridColumnType.TextBox, GoodsGrid);
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Current";
      Column.ToolTip = "Current Quantity";
      Column.Footer = "";
      Column.FieldName = "CQUANTITY";
      Column.Width = 108;
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      Column.Function = GetCQ();
      Column.FunctionDelegate = new Func<string>(GetCQ);
      GoodsGrid.Columns.Add(Column);
      // Hidden, but Batch_Click reads UNIT as the unit ID.
      Column = new(DGridColumnType.TextBox, GoodsGrid);
      Column.DataType = DGridDataType.Integer;
      Column.Header = "UNIT";
      Column.Footer = "";
      Column.FieldName = "UNIT";
      Column.Hidden = true;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      GoodsGrid.Columns.Add(Column);
      // The hidden primary key ID identifies the current row for Batch_Click.
      Column = new(DGridColumnType.TextBox, GoodsGrid);
      Column.DataType = DGridDataType.Integer;
      Column.Header = "ID";
      Column.Footer = "";
      Column.FieldName = "ID";
      Column.IsPrimaryKey = true;
      Column.Hidden = true;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      GoodsGrid.Columns.Add(Column);
      //  We use this to pass the SQL command to the grid
      GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
      // The paint callback keeps BButton in step with the current row, and the key callback lets
      // F12 switch the sort.
      GoodsGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
      GoodsGrid.ProcessKey = new DGridProcessKey(ProcessKey);
      GoodsGrid.Start();
    }

    public string GetOQ()
    {
      // Example: with Location 5 this returns "ONEX.GETGOODSOBAL(ID, 0, 5, 'Q')". GetOV differs
      // only in passing 'V'.
      return ("ONEX.GETGOODSOBAL(ID, 0, " + Location.ToString() + ", 'Q')");
    }

    public string GetOV()
    {
      return ("ONEX.GETGOODSOBAL(ID, 0, " + Location.ToString() + ", 'V')");
    }

    public string GetCQ()
    {
      // The current balance function takes no quantity/value selector.
      return ("ONEX.GETGOODSCBAL(ID, 0, " + Location.ToString() + ")");
    }

    public bool ProcessKey(DGrid Grid, Key Key)
    {
      bool Processed = false;
      // F12 flips SortOrder between 0 and 1, and its SelectionChanged handler re-sorts the grid.
      // Returning true marks the key as handled; every other key returns false and is left to the
      // grid.
      if (Key == Key.F12)
      {
        SortOrder.SelectedIndex = ((SortOrder.SelectedIndex == 0) ? 1 : 0);
        Processed = true;
      }
      return (Processed);
    }

    public void GridAfterPaint(DGrid Grid)
    {
      // Runs after every repaint. An empty grid disables the batch button; otherwise the button is
      // enabled only when the current row's BATCH value is "Y".
      if (GoodsGrid.HasRows() == false)
      {
        BButton.IsEnabled = false;
      }
      else
      {
        try
        {
          FieldValue FV = GoodsGrid.GetCurrentFieldValue("BATCH");
          if (FV.Present == false)
          {
            // A missing field is treated as a read error: the window is invalidated and the error
            // shown.
            throw new DorlenoException(ErrorStrings.DataReadError);
          }
          if ((string)FV.Value == "Y")
          {
            BButton.IsEnabled = true;
          }
          else
          {
            BButton.IsEnabled = false;
          }
        }
        catch (Exception Excp)
        {
          this.Invalidate();
          ExceptionMessage.ShowError(Excp, this.Title);
        }
      }
    }

    //  Manage the title bar buttons
    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
      Close();
    }

    //  If the selected goods group changes reapply the filter to the grid
    private void Group_Changed(object sender, RoutedEventArgs e)
    {
      SetFilter();
    }

    public void SetFilter()
    {
      // After loading, this both applies and clears the group clause.
      if (Started == true)
      {
        // A Groups.ID of 0 or less means no group, so the "GG" clause is removed.
        if (Groups.ID > 0)
        {
          string GroupFilter = GetFilterString();
          GoodsGrid.AddWhere("GG", GroupFilter);
        }
        else
        {
          GoodsGrid.RemoveWhere("GG", true);
        }
        GoodsGrid.Reset();
        PushFocus();
      }
    }

    private string GetFilterString()
    {
      string GroupFilter;
      // Example: group 7 gives "GOODSGROUP = 7". With SubGroup checked it gives "(GOODSGROUP = 7
      // OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7)))", so child groups are
      // included.
      GroupFilter = ("GOODSGROUP = " + Groups.ID.ToString());
      if (SubGroup.IsChecked == true)
      {
        GroupFilter = ("(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString()) + ")))";
      }
      return (GroupFilter);
    }

    private void Subgroup_Checked(object sender, RoutedEventArgs e)
    {
      SetFilter();
    }

    private void Subgroup_Unchecked(object sender, RoutedEventArgs e)
    {
      SetFilter();
    }

    private void Filter_Click(object sender, MouseButtonEventArgs e)
    {
      // This only shows the filter panel. The panel's event, handled in SetFilter_SetFilter,
      // applies the filter.
      Filter.Visibility = Visibility.Visible;
    }

    private string GetCommandText()
    {
      // Sums opening value at the current location over the same group and filter conditions the
      // grid uses. Example: group 7 and filter text F give "SELECT SUM(...) FROM ONEX.GOODS WHERE
      // GOODSGROUP = 7 AND F". With no group, the filter follows WHERE instead.
      string RetStr = ("SELECT SUM(" + GetOV() + ") FROM ONEX.GOODS");
      if (Groups.ID > 0)
      {
        RetStr = RetStr + " WHERE " + GetFilterString();
      };
      string Filter = this.Filter.GetFilter();
      if (string.IsNullOrEmpty(Filter) == false)
      {
        RetStr = RetStr + (Groups.ID > 0 ? " AND " : " WHERE ") + Filter;
      }
      return (RetStr);
    }

    private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
    {
      // Uses the key "GF", separate from the group's "GG", so the filter and group clauses are
      // added and removed independently.
      string Filter = this.Filter.GetFilter();
      if (string.IsNullOrEmpty(Filter) == true)
      {
        GoodsGrid.RemoveWhere("GF", true);
      }
      else
      {
        GoodsGrid.AddWhere("GF", Filter);
      }
      GoodsGrid.Reset();
      PushFocus();
    }

    private void Sort_Changed(object sender, SelectionChangedEventArgs e)
    {
      if (Started == true)
      {
        if (SortOrder.SelectedIndex == 0)
        {
          GoodsGrid.SetSortColumn("NAME");
        }
        else
        {
          GoodsGrid.SetSortColumn("CODE");
        }
        GoodsGrid.Reset();
        PushFocus();
      }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    public void PushFocus()
    {
      GoodsGrid.Focus();
    }

    private void Batch_Click(object sender, RoutedEventArgs e)
    {
      // Does nothing when the window was invalidated or the grid is empty.
      if (this.IsValid() && GoodsGrid.HasRows())
      {
        try
        {
          FieldValue FV;
          GoodsOpeningBalance Parms = new();
          FV = GoodsGrid.GetCurrentFieldValue("ID");
          if (FV.Present == false)
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }
          // The casts assume ID and UNIT arrive as int and NAME and UNITNAME as string. A mismatch
          // throws and is reported by the catch below.
          Parms.GoodsId = (int)FV.Value;
          FV = GoodsGrid.GetCurrentFieldValue("NAME");
          if (FV.Present == false)
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }
          Parms.Goods = (string)FV.Value;
          FV = GoodsGrid.GetCurrentFieldValue("UNITNAME");
          if (FV.Present == false)
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }
          Parms.Unit = (string)FV.Value;
          FV = GoodsGrid.GetCurrentFieldValue("UNIT");
          if (FV.Present == false)
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }
          Parms.UnitId = (int)FV.Value;
          // The location comes from the window's state and its displayed name, not from the grid
          // row.
          Parms.LocationId = Location;
          Parms.Location = LocationName.Text;
          BatchOCList Dlg = new();
          Dlg.Params = Parms;
          Dlg.Owner = this;
          Dlg.ShowDialog();
        }
        catch (Exception Excp)
        {
          ExceptionMessage.ShowError(Excp, this.Title);
        }
      }
      PushFocus();
    }

    public async Task<bool> GetTotalsAsync()
    {
      // The wait indicator and the connection are released in finally, whether or not the
      // connection opened, so Connection may still be null there. Errors are shown, and true is
      // returned in every case.
      WaitBox.StartWait();
      SqlConnection Connection = null;
      try
      {
        Connection = await ConnectionString.GetConnectionAsync();
        await Get_TotalsAsync(Connection);
      }
      catch (Exception Excp)
      {
        ExceptionMessage.ShowError(Excp, this.Title);
      }
      finally
      {
        ConnectionString.CloseConnection(Connection);
        WaitBox.StopWait();
      }
      return (true);
    }

    public async Task<bool> Get_TotalsAsync(SqlConnection Connection)
    {
      SqlCommand Command = new(GetCommandText(), Connection);
      object Result = await Command.ExecuteScalarAsync();
      // SUM over no rows returns NULL, which arrives as DBNull and is shown as 0. Any other result
      // is cast directly to decimal.
      decimal TotalValue = Result != System.DBNull.Value ? (decimal)Result : 0;
      Total.Text = "Total Value : " + TotalValue.ToString(Settings.Global.NumberFormat);
      Updated.Text = Utility.GetUpdatedTime();
      return (true);
    }

    private void Graph_Click(object sender, RoutedEventArgs e)
    {
      GoodsOSVGraphs Dlg = new();
      Dlg.Owner = this;
      Dlg.ShowDialog();
    }

    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
      // Started without awaiting. GetTotalsAsync catches and shows its own errors.
      _ = GetTotalsAsync();
    }
  }
}
