/*
 * Builds a reorder report. On load it drops and recreates a work table in the ONEX schema and
 * binds a grid to it. Each refresh then refills that table with SQL statements run in sequence on
 * one connection. Radio buttons and the vendor check box set CurrentStock, Variance and AutoVendor
 * through Mode_Checked, while Vendor_Changed and the location menu set Supplier and Location;
 * DrawReportAsync reads all of these as filters. Rows come from a stored procedure's output, get
 * values from the goods tables, are pruned by each filter and only then get their names. If
 * loading fails, the top panel stays disabled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Data.SqlClient;

using Dorleno.Locations;
using Dorleno.Miscellaneous;
using Dorleno.Utilities;

namespace Dorleno.OtherReports
{
  public partial class ReOrder : Window
  {
    /// <summary>
    /// Stock filter code. "A" keeps every row, "P" keeps stock of zero or more, and "N" keeps
    /// negative stock. It is set from the QA and QP radio buttons.
    /// </summary>
    private string CurrentStock = "A";
    /// <summary>
    /// Variance filter code. "A" keeps all rows. "P" keeps items that have a reorder level and
    /// stock above it. "N" keeps items that have a reorder level and stock at or below it.
    /// </summary>
    private string Variance = "A";
    /// <summary>
    /// When true, each row's vendor is replaced by ONEX.GETVENDOR for the chosen location before
    /// the supplier filter runs.
    /// </summary>
    private bool AutoVendor;
    /// <summary>
    /// Account ID to restrict rows to; zero or less turns the filter off.
    /// </summary>
    private int Supplier;
    /// <summary>
    /// Set at the end of Window_Loaded even if loading failed; until then Mode_Checked ignores
    /// radio and check box events.
    /// </summary>
    private bool Started;

    /// <summary>
    /// Location ID passed to the procedure and to GETVENDOR; the "All" menu item sets it to 0.
    /// </summary>
    public int Location = Settings.Location;
    /// <summary>
    /// Work table name, used with the ONEX. prefix in every statement here and by the grid's
    /// browser.
    /// </summary>
    private string TableName = Utility.GetReportTableName("A");

    public ReOrder()
    {
      InitializeComponent();

      Vendor.Unchecked += Mode_Checked;

      CommonProperties.SetWindowProperties( this );
    }

    private void Window_Loaded( object sender, RoutedEventArgs e )
    {
      bool Done = false;

      // Users without this permission can't open the location selector, so they keep
      // Settings.Location.
      if ( ! AccessControl.HasPermission( AccessEntity.General, AccessToken.ChangeLocation ) )
      {
        ChangeLocation.Visibility = Visibility.Hidden;
      }

      // Both panels are disabled during setup so no refresh can run before the work table exists.
      TopPanel.IsEnabled = false;
      BottomPanel.IsEnabled = false;
      Wait.StartWait();
      Message.Visibility = Visibility.Visible;

      SqlConnection Connection = null;

      try
      {
        AddContextMenu();

        SValue.Content = "Sales is Net Amount [ Inclusive of " + Settings.Global.TaxSystem + " ]";

        From.OriginalDate = Settings.StartDate;
        To.OriginalDate = Settings.EndDate;

        Connection = ConnectionString.GetConnection();

        // Dropping then creating gives an empty table with the current schema each time the window
        // opens; OBJECT_ID with 'U' looks for a user table, so the DROP is skipped when none
        // exists.
        SqlCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
        Command.CommandTimeout = 0;
        Command.ExecuteNonQuery();

        // The table must exist before StartGrid, which binds the grid to it.
        Command.CommandText = TableSql();
        Command.ExecuteNonQuery();

        StartGrid();

        Done = true;
      }
      catch ( Exception ex )
      {
        Done = false;
        ExceptionMessage.ShowError( ex, Title );
      }
      finally
      {
        ConnectionString.CloseConnection( Connection );
        Wait.StopWait();
        Message.Visibility = Visibility.Hidden;

        // After a failed setup TopPanel stays disabled, while BottomPanel is enabled in every
        // case.
        if ( Done )
        {
          TopPanel.IsEnabled = true;
        }

        BottomPanel.IsEnabled = true;
      }

      Started = true;
    }

    public void PushFocus()
    {
      ReOrderGrid.Focus();
    }

    private void Window_Close( object sender, MouseButtonEventArgs e )
    {
      ExitWindow();
    }

    private void Exit_Click( object sender, RoutedEventArgs e )
    {
      ExitWindow();
    }

    /// <summary>
    /// Closes only on Yes; on No, focus goes back to the grid.
    /// </summary>
    public void ExitWindow()
    {
      if ( AlertBox.MessageBoxEx( Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question ) == MessageBoxResult.Yes )
      {
        Close();
      }
      else
      {
        PushFocus();
      }
    }

    private void Change_Location( object sender, MouseButtonEventArgs e )
    {
      GetLocation();
    }


    /// <summary>
    /// The current Location goes in as RetParams.ID, the dialog's starting value; the dialog writes
    /// its choice back into the same object, and a cancelled dialog leaves Location unchanged.
    /// </summary>
    private void GetLocation()
    {
      ReturnValue RetParams = new ReturnValue();
      LocationSelection Select = new LocationSelection();

      RetParams.ID = Location;
      Select.RetParams = RetParams;
      Select.Owner = this;
      Select.ShowDialog();

      if ( ! RetParams.Cancelled )
      {
        SetLocation( RetParams );
      }
    }

    public void SetLocation( ReturnValue R )
    {
      Location = R.ID;
      LocationName.Text = R.Name;
    }

    /// <summary>
    /// Both items share Menu_Click, which tells them apart by Tag.
    /// </summary>
    private void AddContextMenu()
    {
      FontFamilyConverter FC = new FontFamilyConverter();
      ContextMenu CM = new ContextMenu();

      MenuItem Item = new MenuItem();
      Item.Header = "Select a Location";
      Item.FontFamily = (FontFamily)FC.ConvertFromString( CommonProperties.FontFamily );
      Item.Tag = "Select";
      Item.Click += Menu_Click;
      CM.Items.Add( Item );

      Item = new MenuItem();
      Item.Header = "Select All Locations";
      Item.FontFamily = (FontFamily)FC.ConvertFromString( CommonProperties.FontFamily );
      Item.Tag = "All";
      Item.Click += Menu_Click;
      CM.Items.Add( Item );

      ChangeLocation.ContextMenu = CM;
      ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
    }

    /// <summary>
    /// "Select" opens the location dialog; any other tag, here "All", sets ID 0 with the name
    /// "All".
    /// </summary>
    private void Menu_Click( object sender, RoutedEventArgs e )
    {
      MenuItem M = (MenuItem)sender;

      string Option = M.Tag as string;

      if ( Option == "Select" )
      {
        GetLocation();
        return;
      }

      ReturnValue R = new ReturnValue();

      R.ID = 0;
      R.Name = "All";

      SetLocation( R );
    }

    /// <summary>
    /// Each radio group maps to a one-letter code. For example, QA checked gives "A", QP gives "P",
    /// and neither gives "N".
    /// </summary>
    private void Mode_Checked( object sender, RoutedEventArgs e )
    {
      if ( Started )
      {
        CurrentStock = QA.IsChecked.GetValueOrDefault() ? "A" : ( QP.IsChecked.GetValueOrDefault() ? "P" : "N" );
        Variance = RA.IsChecked.GetValueOrDefault() ? "A" : ( RP.IsChecked.GetValueOrDefault() ? "P" : "N" );

        // Vendor's Unchecked is also routed to this handler in the constructor, so clearing the box
        // resets AutoVendor.
        AutoVendor = Vendor.IsChecked.Value;
      }
    }

    /// <summary>
    /// Supplier copies Account.ID whenever the vendor selection changes; it is only read on the
    /// next refresh.
    /// </summary>
    private void Vendor_Changed( object sender, RoutedEventArgs e )
    {
      Supplier = Account.ID;
    }

    /// <summary>
    /// Every column has a DEFAULT, so the INSERT in DrawReportAsync, which supplies only GOODS,
    /// QUANTITY, AMOUNT and STOCK, leaves the rest at zero or empty until the later updates fill
    /// them. ID is an identity key that the grid uses as its primary key.
    /// </summary>
    public string TableSql()
    {
      return "CREATE TABLE ONEX." + TableName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, INVENTORY CHAR(1) DEFAULT '', VENDOR INT DEFAULT 0, GOODSNAME VARCHAR(50) DEFAULT '', ACCOUNTNAME VARCHAR(50) DEFAULT '', QUANTITY DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, STOCK DECIMAL(18,4) DEFAULT 0, REORDER DECIMAL(18,4) DEFAULT 0, VARIANCE DECIMAL(18,4) DEFAULT 0, MINIMUM DECIMAL(18,4) DEFAULT 0, MAXIMUM DECIMAL(18,4) DEFAULT 0, ROQUANTITY DECIMAL(18,4) DEFAULT 0)";
    }

    public void StartGrid()
    {
      // Each FieldName must match a column created by TableSql, since the grid reads that table
      // directly.
      DGridColumn Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );

      Column.DataType = DGridDataType.String;
      Column.Header = "Particulars";
      Column.Footer = "";
      Column.FieldName = "GOODSNAME";
      Column.IsSortColumn = true;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Quantity";
      Column.ToolTip = "Quantity Sold";
      Column.Footer = "Sales";
      Column.FieldName = "QUANTITY";
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Amount";
      Column.ToolTip = "Sales Amount";
      Column.Footer = "Sales";
      Column.FieldName = "AMOUNT";
      Column.FormatString = Settings.Global.NumberFormat;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Stock";
      Column.ToolTip = "Current Stock";
      Column.Footer = "";
      Column.FieldName = "STOCK";
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Reorder";
      Column.ToolTip = "Reorder Quantity";
      Column.Footer = "";
      Column.FieldName = "REORDER";
      Column.FormatString = Settings.Global.QuantityFormat;
      // Reorder, Minimum, Maximum and RO Quantity get the decimal coercion routine; the sales,
      // stock and variance columns don't.
      Column.CoerceDecimal = new DGridCoerceDecimal( Utility.CoerceDecimal );
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Variance";
      Column.ToolTip = "";
      Column.Footer = "";
      Column.FieldName = "VARIANCE";
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Minimum";
      Column.ToolTip = "Minimum Stock";
      Column.Footer = "";
      Column.FieldName = "MINIMUM";
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.CoerceDecimal = new DGridCoerceDecimal( Utility.CoerceDecimal );
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Maximum";
      Column.ToolTip = "Maximum Stock";
      Column.Footer = "";
      Column.FieldName = "MAXIMUM";
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.CoerceDecimal = new DGridCoerceDecimal( Utility.CoerceDecimal );
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "RO Quantity";
      Column.ToolTip = "Reorder Quantity";
      Column.Footer = "";
      Column.FieldName = "ROQUANTITY";
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.CoerceDecimal = new DGridCoerceDecimal( Utility.CoerceDecimal );
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.String;
      Column.Header = "Vendor";
      Column.Footer = "";
      Column.FieldName = "ACCOUNTNAME";
      Column.FillGrid = true;
      ReOrderGrid.Columns.Add( Column );

      // GOODS is hidden but kept in the grid so Trans_Click can read it from the current row.
      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Integer;
      Column.Header = "G";
      Column.Footer = "";
      Column.FieldName = "GOODS";
      Column.Hidden = true;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      Column = new DGridColumn( DGridColumnType.TextBox, ReOrderGrid );
      Column.DataType = DGridDataType.Integer;
      Column.Header = "ID";
      Column.Footer = "";
      Column.FieldName = "ID";
      // Marked as primary key to match the table's IDENTITY column, and hidden from view.
      Column.IsPrimaryKey = true;
      Column.Hidden = true;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      ReOrderGrid.Columns.Add( Column );

      // The browser reads ONEX.TableName directly; Start is called only after all columns are
      // added.
      ReOrderGrid.BrowseData = new SQLBrowse( ReOrderGrid, ConnectionString.Database, "ONEX." + TableName, null, null );
      ReOrderGrid.Start();
    }

    public async Task<bool> DrawReportAsync()
    {
      bool Done = false;

      TopPanel.IsEnabled = false;
      BottomPanel.IsEnabled = false;
      Wait.StartWait();
      Message.Visibility = Visibility.Visible;

      SqlConnection Connection = null;

      try
      {
        // Compares date parts only. For example, a From after To throws, and the catch shows
        // "Invalid Period !" before any statement runs.
        if ( From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate() )
        {
          throw new DorlenoException( "Invalid Period !" );
        }

        // All statements below run through one command on this one connection, because #GOODS is a
        // local temporary table, visible only to the session that holds it.
        Connection = await ConnectionString.GetConnectionAsync();

        SqlCommand Command = new SqlCommand( ReportsSQL.VMInventoryTable(), Connection );
        Command.CommandTimeout = 0;
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = ReportsSQL.VMGoodsTable();
        await Command.ExecuteNonQueryAsync();

        // Clears the previous report's rows but keeps the table, so the grid's binding stays
        // valid.
        Command.CommandText = "DELETE FROM ONEX." + TableName;
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = "EXEC ONEX.VOLUMEMARGIN @OPERATOR, @SESSION, @FROM, @TO, @LOCATION, @NET, @COST, @ALL;";
        Command.Parameters.AddWithValue( "@OPERATOR", Settings.Operator );
        Command.Parameters.AddWithValue( "@SESSION", Settings.Session );
        Command.Parameters.AddWithValue( "@FROM", From.Date.Value.Date.GetJustDate() );
        Command.Parameters.AddWithValue( "@TO", To.Date.Value.Date.GetJustDate() );
        Command.Parameters.AddWithValue( "@LOCATION", Location );
        Command.Parameters.AddWithValue( "@NET", SValue.IsChecked.GetValueOrDefault() ? "Y" : "N" );
        Command.Parameters.AddWithValue( "@COST", "P" );
        Command.Parameters.AddWithValue( "@ALL", Notes.IsChecked.GetValueOrDefault() ? "Y" : "N" );
        await Command.ExecuteNonQueryAsync();
        // Cleared so the later statements, built by concatenation, don't carry the procedure's
        // parameters.
        Command.Parameters.Clear();

        // The Notes box chooses both @ALL and which pair is copied: NETOQ and NETOA when checked,
        // SUOQ and SUOA otherwise.
        Command.CommandText = "INSERT INTO ONEX." + TableName + " (GOODS, QUANTITY, AMOUNT, STOCK) SELECT GOODS, " + ( Notes.IsChecked.GetValueOrDefault() ? "NETOQ" : "SUOQ" ) + ", " + ( Notes.IsChecked.GetValueOrDefault() ? "NETOA" : "SUOA" ) + ", STOCK FROM #GOODS;";
        await Command.ExecuteNonQueryAsync();

        // The INNER JOIN updates only rows with a GOODSINFO match; other rows keep REORDER,
        // MINIMUM, MAXIMUM, ROQUANTITY and VENDOR at 0.
        Command.CommandText = "UPDATE ONEX." + TableName + " SET REORDER = G.REORDER, MINIMUM = G.MINIMUM, MAXIMUM = G.MAXIMUM, ROQUANTITY = G.ROQUANTITY, VENDOR = G.VENDOR FROM ONEX." + TableName + " AS T INNER JOIN ONEX.GOODSINFO AS G ON T.GOODS = G.GOODS;";
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = "UPDATE ONEX." + TableName + " SET INVENTORY = G.INVENTORY FROM ONEX." + TableName + " AS T INNER JOIN ONEX.GOODS AS G ON T.GOODS = G.ID;";
        await Command.ExecuteNonQueryAsync();
        // Drops rows whose goods have INVENTORY 'N'; a row with no ONEX.GOODS match keeps the
        // empty default and stays.
        Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE INVENTORY = 'N';";
        await Command.ExecuteNonQueryAsync();

        // For example, stock 12 with reorder 20 gives -8. Rows with reorder 0 keep variance 0,
        // which is why the variance filters first remove them.
        Command.CommandText = "UPDATE ONEX." + TableName + " SET VARIANCE = STOCK - REORDER WHERE REORDER > 0;";
        await Command.ExecuteNonQueryAsync();

        // "P" keeps stock of zero or more, "N" keeps stock below zero, and "A" deletes nothing.
        if ( CurrentStock == "P" )
        {
          Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE STOCK < 0;";
          await Command.ExecuteNonQueryAsync();
        }

        if ( CurrentStock == "N" )
        {
          Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE STOCK >= 0;";
          await Command.ExecuteNonQueryAsync();
        }

        // For example, with "P" a row of stock 30 and reorder 20 (variance 10) stays, while stock
        // 12 and reorder 20 (variance -8) goes; "N" keeps the reverse.
        if ( Variance != "A" )
        {
          Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE REORDER = 0;";
          await Command.ExecuteNonQueryAsync();
       
          if ( Variance == "P" )
          {
            Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE VARIANCE <= 0;";
            await Command.ExecuteNonQueryAsync();
          }

          if ( Variance == "N" )
          {
            Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE VARIANCE > 0;";
            await Command.ExecuteNonQueryAsync();
          }
        }

        // Runs before the supplier filter, so that filter compares against the vendor from
        // GETVENDOR rather than the one from GOODSINFO.
        if ( AutoVendor )
        {
          Command.CommandText = "UPDATE ONEX." + TableName + " SET VENDOR = ONEX.GETVENDOR(GOODS, " + Location.ToString() + ");";
          await Command.ExecuteNonQueryAsync();
        }

        if ( Supplier > 0 )
        {
          Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE VENDOR != " + Supplier.ToString() + ";";
          await Command.ExecuteNonQueryAsync();
        }

        // Names are filled last, only for rows that survived the filters; a vendor with no ACCOUNT
        // match leaves ACCOUNTNAME empty.
        Command.CommandText = "UPDATE ONEX." + TableName + " SET GOODSNAME = G.NAME FROM ONEX." + TableName + " AS T INNER JOIN ONEX.GOODS AS G ON T.GOODS = G.ID;";
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = "UPDATE ONEX." + TableName + " SET ACCOUNTNAME = A.NAME FROM ONEX." + TableName + " AS T INNER JOIN ONEX.ACCOUNT AS A ON T.VENDOR = A.ID;";
        await Command.ExecuteNonQueryAsync();

        Done = true;
      }
      catch ( Exception ex )
      {
        Done = false;
        ExceptionMessage.ShowError( ex, Title );
      }
      finally
      {
        ConnectionString.CloseConnection( Connection );
        Wait.StopWait();
        Message.Visibility = Visibility.Hidden;

        // On failure the grid isn't reset and the timestamp isn't updated; both panels are
        // re-enabled either way.
        if ( Done )
        {
          StatusBox.Text = Utility.GetUpdatedTime();
          ReOrderGrid.Reset();
        }

        TopPanel.IsEnabled = true;
        BottomPanel.IsEnabled = true;
      }

      PushFocus();
      return Done;
    }

    private void Refresh_Click( object sender, RoutedEventArgs e )
    {
      // The task isn't awaited; errors are caught and shown inside DrawReportAsync itself.
      DrawReportAsync();
    }

    /// <summary>
    /// Opens the transaction window for the goods in the current row, using the current location
    /// and period; with no rows, only focus is restored.
    /// </summary>
    private void Trans_Click( object sender, RoutedEventArgs e )
    {
      if ( ReOrderGrid.HasRows() )
      {
        try
        {
          ReportParams P = new ReportParams();
          FieldValue Value = ReOrderGrid.GetCurrentFieldValue( "GOODS" );

          // A missing field throws DataReadError, which the catch shows, and the window isn't
          // opened.
          if ( Value.Present )
          {
            P.Goods = (int)Value.Value;
          }
          else
          {
            throw new DorlenoException( ErrorStrings.DataReadError );
          }
    
          Value = ReOrderGrid.GetCurrentFieldValue( "GOODSNAME" );
    
          if ( Value.Present )
          {
            P.GoodsName = ( (string)Value.Value ).Trim();
          }
          else
          {
            throw new DorlenoException( ErrorStrings.DataReadError );
          }
    
          P.Location = Location;
          P.LocationName = LocationName.Text.Trim();
          P.From = From.Date.Value.Date;
          P.To = To.Date.Value.Date.GetJustDate();
          P.Document = 7;
          P.IsReady = true;
    
          GATransactions Window = new GATransactions();
          Window.Params = P;
          Window.Owner = this;
          Window.ShowDialog();
        }
        catch ( Exception ex )
        {
          ExceptionMessage.ShowError( ex, Title );
        }
      }

      PushFocus();
    }
  }
}
