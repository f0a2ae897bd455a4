/*
 * Shows per-person sales totals and opens that person's transactions or a goods summary. The
 * caller must assign Params before the window loads. Window_Loaded fills the document list,
 * creates SQL from Params, calls its CreateTable on a short-lived connection and builds the grid
 * over a database source named from Params.Report. Refresh copies the controls into Params and
 * awaits SQL.GetTransactions, then reloads the grid. Transactions and Items copy the selected
 * row's SAID and NAME into SQL.Params and open a dialog that receives the same SQL object, so
 * those values are shared state.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Dorleno.Locations;
using Dorleno.PropertySystem;
using Dorleno.Salesman;

namespace Dorleno.Salesman
{
  public partial class SAReport : Window
  {
    /// <summary>
    /// Read in Window_Loaded for the caption, icon type, dates and report source, so it must be set
    /// before Show. SetParams overwrites its filter fields from the controls before each query.
    /// </summary>
    public SAParam Params;
    /// <summary>
    /// Created once in Window_Loaded and handed to the SATransactions and SAGoods dialogs, which
    /// see the SAID and SAName written just before they open.
    /// </summary>
    public SATransactionsSQL SQL;
    public ObservableCollection<Document> Documents;

    public SAReport()
    {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Without this permission the picker and its menu are hidden, so the location stays at
      // whatever Params already holds.
      if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
        ChangeLocation.Visibility = Visibility.Collapsed;

      Title = Params.Caption;

      // Only "S" selects the salesman icon; every other Type value gets the consultant icon.
      IBox.SettingsIconType = Params.Type == "S" ? SettingsIconType.SalesmanView : SettingsIconType.Consultant;

      Documents = new();

      foreach (Document D in Settings.Documents)
      {
        // Both bounds are exclusive, so only document IDs 4 through 11 are offered, in the order
        // Settings.Documents lists them.
        if (D.ID > 3 && D.ID < 12)
          Documents.Add(D);
      }

      TTypes.ItemsSource = Documents;
      // Index 3 is the fourth entry of the filtered list, so which document starts selected
      // depends on which IDs exist; e.g. with IDs 4, 5, 6 and 7 present it is ID 7.
      TTypes.SelectedIndex = 3;

      From.OriginalDate = Params.From;
      To.OriginalDate = Params.To;

      AddContextMenu();

      // SQL must exist before CreateTable and before any Refresh, Transactions or Items click.
      SQL = new(Params);

      SqlConnection Connection = null;

      try
      {
        Connection = ConnectionString.GetConnection();
        SQL.CreateTable(Connection);

        StartGrid();
      }
      catch (Exception E)
      {
        // Disabling TopPanel also disables Refresh, so no query can run after the setup failed.
        TopPanel.IsEnabled = false;
        ExceptionMessage.ShowError(E, Title);
      }
      finally
      {
        // Connection is still null if GetConnection threw, and CloseConnection is called with that
        // null.
        ConnectionString.CloseConnection(Connection);
      }
    }

    private void Change_Location(object sender, MouseButtonEventArgs e)
    {
      GetLocation();
    }

    /// <summary>
    /// The dialog reports through the ReturnValue object passed to it. Its starting ID is the
    /// current location, and its ID and Name are applied only when Cancelled is false.
    /// </summary>
    private void GetLocation()
    {
      ReturnValue R = new();

      LocationSelection location = new();

      R.ID = Params.Location;
      location.RetParams = R;
      location.Owner = this;
      location.ShowDialog();

      if (!R.Cancelled)
        SetLocation(R);
    }

    /// <summary>
    /// Stores the name both in the label and in Params; SetParams later copies the label text back
    /// into Params.LocationName.
    /// </summary>
    public void SetLocation(ReturnValue R)
    {
      Params.Location = R.ID;
      LocationName.Text = R.Name;
      Params.LocationName = R.Name;
    }

    /// <summary>
    /// Both items share Menu_Click and are told apart only by their Tag strings.
    /// </summary>
    private void AddContextMenu()
    {
      FontFamilyConverter fonts = new();

      var menu = new ContextMenu();

      var item = new MenuItem
      {
        Header = "Select a Location",
        FontFamily = (FontFamily)fonts.ConvertFromString(CommonProperties.FontFamily),
        Tag = "Select"
      };

      item.Click += Menu_Click;
      _ = menu.Items.Add(item);

      item = new()
      {
        Header = "Select All Locations",
        FontFamily = (FontFamily)fonts.ConvertFromString(CommonProperties.FontFamily),
        Tag = "All"
      };

      item.Click += Menu_Click;
      _ = menu.Items.Add(item);

      ChangeLocation.ContextMenu = menu;
      ChangeLocation.ToolTip = "Select Location." + '\n' + "To display a menu of options right click here.";
    }

    private void Menu_Click(object sender, RoutedEventArgs e)
    {
      MenuItem M = (MenuItem)sender;

      // Any Tag other than "Select" (here only "All") falls through to the all-locations branch.
      if ((string)M.Tag == "Select")
      {
        GetLocation();
        return;
      }

      // Location ID 0 with the name "All" is the all-locations choice.
      ReturnValue R = new()
      {
        ID = 0,
        Name = "All"
      };

      SetLocation(R);
    }

    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
      ConfirmClosing();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
      ConfirmClosing();
    }

    /// <summary>
    /// Used by both the title-bar close and the Exit button; answering No keeps the window open and
    /// returns focus to the grid.
    /// </summary>
    public void ConfirmClosing()
    {
      MessageBoxResult R = AlertBox.MessageBoxEx("Exit"
        + '\n'
        + Title
        + " ?",
        "Exit",
        MessageBoxButton.YesNo, MessageBoxImage.Question, false);

      if (R == MessageBoxResult.Yes)
      {
        Close();
        return;
      }

      PushFocus();
    }

    public void PushFocus()
    {
      _ = SAGrid.Focus();
    }

    private void Filter_Documents(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // The current InputXML goes into the dialog, and its OutputXML is read back after
        // ShowDialog returns.
        PropertyParams PropParams = new("Items", Params.InputXML);

        GetProperty PS = new()
        {
          IOParams = PropParams,
          Owner = this
        };

        _ = PS.ShowDialog();

        // InputXML keeps the full XML so the next opening restores the choices. FilterProperties
        // gets the same text without its wrapper tags, e.g. "<Properties><P/></Properties>"
        // becomes "<P/>".
        Params.InputXML = PropParams.OutputXML;
        Params.FilterProperties = PropParams.OutputXML;
        Params.FilterProperties = Params.FilterProperties.Replace("<Properties>", "");
        Params.FilterProperties = Params.FilterProperties.Replace("</Properties>", "");
        Params.FilterProperties = Params.FilterProperties.Trim();
      }
      catch (Exception E)
      {
        // Clearing both values on error means no half-applied filter remains.
        Params.InputXML = "";
        Params.FilterProperties = "";

        ExceptionMessage.ShowError(E, Title);
      }
    }

    /// <summary>
    /// Dates are reduced to their date part. An empty date box makes Date.Value throw, and the
    /// callers' catch blocks report it. The location ID is not read here because SetLocation sets
    /// it.
    /// </summary>
    public void SetParams()
    {
      Params.Document = (Document)TTypes.SelectedValue;
      Params.From = DateExtension.GetJustDate(From.Date.Value.Date);
      Params.To = DateExtension.GetJustDate(To.Date.Value.Date);
      Params.LocationName = LocationName.Text;
      Params.Salesman = Salesman.ID;
      Params.SalesmanName = Salesman.EntityName;
      Params.Consultant = Consultant.ID;
      Params.ConsultantName = Consultant.EntityName;
    }

    /// <summary>
    /// The controls are disabled for the whole query and re-enabled in finally, whether it succeeds
    /// or fails.
    /// </summary>
    public async Task<bool> GetReportAsync()
    {
      bool OK = false;

      TopPanel.IsEnabled = false;
      TButton.IsEnabled = false;
      IButton.IsEnabled = false;
      Packing.IsEnabled = false;
      Batch.IsEnabled = false;
      Wait.StartWait();
      Message.Visibility = Visibility.Visible;

      SqlConnection Connection = null;

      try
      {
        SetParams();

        // Equal dates are accepted as a one-day period; this exception is caught below and shown
        // like any other error.
        if (Params.From > Params.To)
          throw new DorlenoException("Invalid Period !");

        Connection = await ConnectionString.GetConnectionAsync();
        // CommandTimeout 0 lets the command wait with no time limit. The command starts with empty
        // text and goes to GetTransactions with its open connection.
        SqlCommand Command = new("", Connection)
        {
          CommandTimeout = 0
        };

        await SQL.GetTransactions(Command);

        OK = true;
      }
      catch (Exception E)
      {
        OK = false;
        ExceptionMessage.ShowError(E, Title);
      }
      finally
      {
        ConnectionString.CloseConnection(Connection);
        Wait.StopWait();
        Message.Visibility = Visibility.Hidden;
        TopPanel.IsEnabled = true;
        TButton.IsEnabled = true;
        IButton.IsEnabled = true;
        Packing.IsEnabled = true;
        Batch.IsEnabled = true;
      }

      // Runs even after a failed query, so the grid always reloads and the Updated time always
      // changes.
      SAGrid.Reset();
      Updated.Text = Utility.GetUpdatedTime();
      PushFocus();

      return OK;
    }

    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
      // The task is discarded safely because GetReportAsync catches its own exceptions.
      _ = GetReportAsync();
    }

    /// <summary>
    /// Each FieldName must match a column of the report source. There is one tax column per tax
    /// type, named "T" plus its ID, e.g. ID 2 gives "T2". SAID is hidden but read by Transactions
    /// and Items, and ID is the hidden primary key.
    /// </summary>
    public void StartGrid()
    {
      DGridColumn C = new(DGridColumnType.TextBox, SAGrid)
      {
        DataType = DGridDataType.String,
        Header = "Name",
        Footer = "",
        FieldName = "NAME",
        IsSortColumn = true,
        FillGrid = true
      };

      SAGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, SAGrid)
      {
        DataType = DGridDataType.Integer,
        Header = "#",
        ToolTip = "Number of Documents",
        Footer = "",
        FieldName = "DOCS",
        HorizontalContentAlignment = HorizontalAlignment.Right
      };

      SAGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, SAGrid)
      {
        DataType = DGridDataType.Decimal,
        Header = "Amount",
        Footer = "",
        FieldName = "AMOUNT",
        FormatString = Settings.Global.NumberFormat,
        CoerceDecimal = Utility.CoerceDecimal,
        HorizontalContentAlignment = HorizontalAlignment.Right
      };

      SAGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, SAGrid)
      {
        DataType = DGridDataType.Decimal,
        Header = "Discount",
        Footer = "",
        FieldName = "DPOSTED",
        FormatString = Settings.Global.NumberFormat,
        CoerceDecimal = Utility.CoerceDecimal,
        HorizontalContentAlignment = HorizontalAlignment.Right
      };

      SAGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, SAGrid)
      {
        DataType = DGridDataType.Decimal,
        Header = "Taxable",
        Footer = "",
        FieldName = "TAXABLE",
        FormatString = Settings.Global.NumberFormat,
        CoerceDecimal = Utility.CoerceDecimal,
        HorizontalContentAlignment = HorizontalAlignment.Right
      };

      SAGrid.Columns.Add(C);

      foreach (var TType in Settings.TaxSystem.TaxTypes)
      {
        string Field = "T" + TType.ID.ToString();

        C = new(DGridColumnType.TextBox, SAGrid)
        {
          DataType = DGridDataType.Decimal,
          Header = TType.ShortName,
          Footer = "",
          FieldName = Field,
          FormatString = Settings.Global.NumberFormat,
          CoerceDecimal = Utility.CoerceDecimal,
          HorizontalContentAlignment = HorizontalAlignment.Right
        };

        SAGrid.Columns.Add(C);
      }

      C = new(DGridColumnType.TextBox, SAGrid)
      {
        DataType = DGridDataType.Decimal,
        Header = "Net",
        Footer = "",
        FieldName = "NET",
        FormatString = Settings.Global.NumberFormat,
        CoerceDecimal = Utility.CoerceDecimal,
        HorizontalContentAlignment = HorizontalAlignment.Right
      };

      SAGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, SAGrid)
      {
        DataType = DGridDataType.Integer,
        Header = "SAID",
        Footer = "",
        FieldName = "SAID",
        Hidden = true,
        HorizontalContentAlignment = HorizontalAlignment.Right
      };

      SAGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, SAGrid)
      {
        DataType = DGridDataType.Integer,
        Header = "ID",
        Footer = "",
        FieldName = "ID",
        IsPrimaryKey = true,
        Hidden = true,
        HorizontalContentAlignment = HorizontalAlignment.Right
      };

      SAGrid.Columns.Add(C);

      // The source name is "ONEX." followed by Params.Report; e.g. a Report of "R1" reads
      // "ONEX.R1".
      SAGrid.BrowseData = new(SAGrid, ConnectionString.Database, "ONEX."
        + Params.Report, null, null);
      SAGrid.Start();
    }

    private void Transactions_Click(object sender, RoutedEventArgs e)
    {
      // If either check fails, the click only returns focus to the grid.
      if (this.IsValid() && SAGrid.HasRows())
      {
        try
        {
          SetParams();

          FieldValue FV = SAGrid.GetCurrentFieldValue("SAID");

          // The cast needs the cell value boxed as an int, which matches the column's Integer
          // type.
          if (FV.Present)
            SQL.Params.SAID = (int)FV.Value;
          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          FV = SAGrid.GetCurrentFieldValue("NAME");

          if (FV.Present)
            SQL.Params.SAName = (string)FV.Value;
          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // The dialog shares SQL, so it reads the SAID and SAName set just above.
          SATransactions Trans = new()
          {
            SQL = SQL,
            Owner = this
          };

          _ = Trans.ShowDialog();
        }
        catch (Exception E)
        {
          ExceptionMessage.ShowError(E, Title);
        }
      }

      PushFocus();
    }

    private void Goods_Click(object sender, RoutedEventArgs e)
    {
      if (this.IsValid() && SAGrid.HasRows())
      {
        try
        {
          SetParams();

          // The Packing and Batch checkboxes are read only for the goods report.
          Params.IsSum = Packing.IsChecked == true;
          Params.IsBatch = Batch.IsChecked == true;

          FieldValue FV = SAGrid.GetCurrentFieldValue("SAID");

          if (FV.Present)
            SQL.Params.SAID = (int)FV.Value;
          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          FV = SAGrid.GetCurrentFieldValue("NAME");

          if (FV.Present)
            SQL.Params.SAName = (string)FV.Value;
          else
            throw new DorlenoException(ErrorStrings.DataReadError);

          // Not awaited, so PushFocus below runs before the query finishes. Errors in the query
          // are caught inside GetGoodsReportAsync, and this catch covers only the row reads.
          _ = GetGoodsReportAsync();
        }
        catch (Exception E)
        {
          ExceptionMessage.ShowError(E, Title);
        }
      }

      PushFocus();
    }

    /// <summary>
    /// Unlike GetReportAsync it neither calls SetParams nor checks the period, so the caller must
    /// have prepared Params and SQL.Params.
    /// </summary>
    public async Task<bool> GetGoodsReportAsync()
    {
      bool OK = false;

      TopPanel.IsEnabled = false;
      TButton.IsEnabled = false;
      IButton.IsEnabled = false;
      Packing.IsEnabled = false;
      Batch.IsEnabled = false;
      Wait.StartWait();
      Message.Visibility = Visibility.Visible;

      SqlConnection Connection = null;

      try
      {
        Connection = await ConnectionString.GetConnectionAsync();
        SqlCommand Command = new("", Connection)
        {
          CommandTimeout = 0
        };

        await SQL.FillGoodsReport(Command);

        OK = true;
      }
      catch (Exception E)
      {
        OK = false;
        ExceptionMessage.ShowError(E, Title);
      }
      finally
      {
        ConnectionString.CloseConnection(Connection);
        Wait.StopWait();
        Message.Visibility = Visibility.Hidden;
        TopPanel.IsEnabled = true;
        TButton.IsEnabled = true;
        IButton.IsEnabled = true;
        Packing.IsEnabled = true;
        Batch.IsEnabled = true;
      }

      // The goods window opens only when FillGoodsReport completed without an exception.
      if (OK)
      {
        try
        {
          SAGoods Goods = new()
          {
            SQL = SQL,
            Owner = this
          };

          _ = Goods.ShowDialog();
        }
        catch (Exception E)
        {
          ExceptionMessage.ShowError(E, Title);
        }
      }

      PushFocus();

      return OK;
    }
  }
}
