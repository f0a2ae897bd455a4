/*
 * A settings window that loads the e-invoice and E-Way credentials from the global Settings into
 * its controls, lets the user maintain three lookup name tables through grids built on demand, and
 * saves the credentials back. Save_Click fills the DataTable T through AddRow, numbers the rows
 * with RowNumber and sends T to a stored procedure as one table-valued parameter. Settings are
 * updated only after that call succeeds. Each grid tab's GotFocus handler builds its grid once,
 * using CommonConnection, which Window_Loaded opens and Window_Unloaded closes. The New, Edit and
 * Delete buttons go through shared helpers that take the grid and its NameTable.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Miscellaneous
{
 public partial class EWAYSettings : Window
 {
  /// <summary>
  /// Set in Window_Loaded once CommonConnection exists; until it is true the tab GotFocus handlers
  /// do nothing.
  /// </summary>
  private bool Started = false;
  /// <summary>
  /// OTStarted, VTStarted and CRStarted each record that the matching tab's grid has been built, so
  /// StartGrid runs only once per grid.
  /// </summary>
  private bool OTStarted = false;
  private bool VTStarted = false;
  private bool CRStarted = false;
  /// <summary>
  /// Holds the settings rows for saving, with the schema from Settings.SettingTable; it is cleared
  /// and refilled on every save.
  /// </summary>
  private DataTable T;
  /// <summary>
  /// Stays open for the window's lifetime and is handed to every grid's SQLBrowse; saves and
  /// deletes open their own connections instead.
  /// </summary>
  private SqlConnection CommonConnection;

  public EWAYSettings()
  {
   this.InitializeComponent();
   CommonProperties.SetWindowProperties((Window.GetWindow((DependencyObject) this)));
  }

  private void Window_Loaded(object sender, RoutedEventArgs e)
  {
   try
   {
    this.ETIN.Text = ($"Subscriber {Settings.Global.TINName}");
    this.WTIN.Text = ($"Subscriber {Settings.Global.TINName}");
    this.T = Settings.SettingTable();
    // If an earlier line or this one throws, CommonConnection stays null, Started stays false
    // below and no grid is ever built.
    this.CommonConnection = ConnectionString.GetConnection();
    this.EInvoice.IsChecked = new bool?(Settings.EInvoice);
    this.EUserName.Text = Settings.E_UserName;
    this.EPassword.Password = Settings.E_Password;
    this.EClientID.Text = Settings.E_ClientID;
    this.EClientSecret.Password = Settings.E_ClientSecret;
    this.ESubscriber.Text = Settings.ESubscriber;
    this.EAPI.Text = Settings.E_API;
    this.EWay.IsChecked = new bool?(Settings.EWay);
    this.WUserName.Text = Settings.W_UserName;
    this.WPassword.Password = Settings.W_Password;
    this.WClientID.Text = Settings.W_ClientID;
    this.WClientSecret.Password = Settings.W_ClientSecret;
    this.WSubscriber.Text = Settings.WSubscriber;
    this.WAPI.Text = Settings.W_API;
   }
   catch (Exception ex)
   {
    // NewItem, EditItem and DeleteItem check WinExtension.IsValid before opening any dialog.
    WinExtension.Invalidate((Window) this);
    ExceptionMessage.ShowError(ex, this.Title);
   }
   // Started is set only when the shared connection was obtained. Focusing the first tab afterwards
   // is what builds the E-Way Type grid.
   this.Started = this.CommonConnection != null;
   (this.MainTab.Items[0] as TabItem).Focus();
  }

  private void Window_Unloaded(object sender, RoutedEventArgs e)
  {
   // The connection is null when loading failed before it was obtained, so there is nothing to
   // close.
   if (this.CommonConnection != null)
    ConnectionString.CloseConnection(this.CommonConnection);
  }

  private void Close_Click(object sender, RoutedEventArgs e)
  {
   this.Close();
  }

  /// <summary>
  /// Adds a NAME column, which is the sort column, and an ID column, which is the primary key; only
  /// VehicleType also gets SHORTNAME between them. It then binds the grid to the ONEX table named
  /// for nameTable over the shared connection and starts it. For example, VehicleType gets three
  /// columns and the other two tables get two.
  /// </summary>
  public void StartGrid(DGrid grid, NameTable nameTable)
  {
   grid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, grid)
   {
    DataType = DGridDataType.String,
    Header = "Name",
    Footer = "",
    FieldName = "NAME",
    FillGrid = true,
    IsSortColumn = true
   });
   if (nameTable == NameTable.VehicleType)
    grid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, grid)
   {
    DataType = DGridDataType.String,
    Header = "S",
    ToolTip = "Short Name",
    Footer = "",
    FieldName = "SHORTNAME"
   });
   grid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, grid)
   {
    DataType = DGridDataType.Integer,
    Header = "ID",
    Footer = "",
    FieldName = "ID",
    IsPrimaryKey = true,
    HorizontalContentAlignment = HorizontalAlignment.Right
   });
   grid.BrowseData = new SQLBrowse(grid, ConnectionString.Database, $"ONEX.{NameTableProperties.GetTableName(nameTable)}", this.CommonConnection);
   grid.Start();
  }

  /// <summary>
  /// Opens NewEditName modally for nameTable. When the dialog reports Done, the grid moves to the
  /// new row using the ID the dialog wrote into ioParams. Focus returns to the grid whether or not
  /// anything was added.
  /// </summary>
  private void NewItem(DGrid grid, NameTable nameTable)
  {
   if (WinExtension.IsValid((Window) this))
   {
    try
    {
     IOParams ioParams = new IOParams();
     ioParams.NameTable = nameTable;
     new NewEditName() { Params = ioParams, Owner = ((Window) this) }.ShowDialog();
     if (ioParams.Done)
      grid.RepositionNew($"{ioParams.ID}");
    }
    catch (Exception ex)
    {
     ExceptionMessage.ShowError(ex, this.Title);
    }
   }
   grid.Focus();
  }

  /// <summary>
  /// Passes the current row's ID and nameTable to NewEditName, and refreshes the grid in place when
  /// the dialog reports Done. An empty grid skips straight to refocusing.
  /// </summary>
  private void EditItem(DGrid grid, NameTable nameTable)
  {
   if (WinExtension.IsValid((Window) this) && grid.HasRows())
   {
    try
    {
     IOParams ioParams = new IOParams();
     FieldValue currentFieldValue = grid.GetCurrentFieldValue("ID");
     if (currentFieldValue.Present)
      ioParams.ID = (int) currentFieldValue.Value;
     else
      throw new DorlenoException(ErrorStrings.DataReadError);
     ioParams.NameTable = nameTable;
     NewEditName newEditName = new NewEditName() { Params = ioParams, Owner = ((Window) this) };
     newEditName.ShowDialog();
     if (newEditName.Params.Done)
      grid.RepositionRefresh();
    }
    catch (Exception ex)
    {
     ExceptionMessage.ShowError(ex, this.Title);
    }
   }
   grid.Focus();
  }

  /// <summary>
  /// Reads ID and NAME from the current row and asks for confirmation, showing the table title and
  /// the entity name; on Yes it calls Delete_Item. If either field is missing, a DataReadError is
  /// shown and nothing is deleted.
  /// </summary>
  private void DeleteItem(DGrid grid, NameTable nameTable)
  {
   string title = NameTableProperties.GetTitle(nameTable);
   if (WinExtension.IsValid((Window) this) && grid.HasRows())
   {
    try
    {
     int ID = 0;
     string EntityName = "";
     FieldValue currentFieldValue = grid.GetCurrentFieldValue("ID");
     if (currentFieldValue.Present)
      ID = (int) currentFieldValue.Value;
     else
      throw new DorlenoException(ErrorStrings.DataReadError);
     FieldValue currentFieldValue1 = grid.GetCurrentFieldValue("NAME");
     if (currentFieldValue1.Present)
      EntityName = (string) currentFieldValue1.Value;
     else
      throw new DorlenoException(ErrorStrings.DataReadError);
     // Delete_Item receives the table title as its EntityName argument, which also serves as its
     // error caption.
     if (AlertBox.MessageBoxEx($"Delete\n{title}\n{EntityName} ?", $"Delete {title}", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      this.Delete_Item(grid, title, nameTable, ID);
    }
    catch (Exception ex)
    {
     ExceptionMessage.ShowError(ex, this.Title);
    }
   }
   grid.Focus();
  }

  /// <summary>
  /// Runs ONEX.DELETENAMETABLE on a new connection with the operator, session, table abbreviation,
  /// entity label and row ID. The grid removes the row only when no error was reported, so a failed
  /// delete leaves the grid as it was.
  /// </summary>
  private void Delete_Item(DGrid grid, string EntityName, NameTable nameTable, int ID)
  {
   ErrorReturnResult returnResult = ErrorReturnResult.NoError;
   SqlConnection connection = (SqlConnection) null;
   try
   {
    connection = ConnectionString.GetConnection();
    SqlCommand sqlCommand = new SqlCommand("EXEC ONEX.DELETENAMETABLE @OPERATOR, @SESSION, @TABLE, @ENTITY, @ID; ", connection);
    // A timeout of zero puts no client-side time limit on the procedure.
    sqlCommand.CommandTimeout = 0;
    sqlCommand.Parameters.AddWithValue("@OPERATOR", (object) Settings.Operator);
    sqlCommand.Parameters.AddWithValue("@SESSION", (object) Settings.Session);
    sqlCommand.Parameters.AddWithValue("@TABLE", (object) NameTableProperties.GetAbbrevation(nameTable));
    sqlCommand.Parameters.AddWithValue("@ENTITY", (object) EntityName);
    sqlCommand.Parameters.AddWithValue("@ID", (object) ID);
    ((DbCommand) sqlCommand).ExecuteNonQuery();
   }
   catch (Exception ex)
   {
    returnResult = ExceptionMessage.ShowError(ex, EntityName);
   }
   finally
   {
    // Closing in finally releases the connection when the delete fails as well.
    ConnectionString.CloseConnection(connection);
   }
   if (returnResult != ErrorReturnResult.NoError)
    return;
   grid.RepositionDelete();
  }

  /// <summary>
  /// Builds the E-Way Type grid the first time the tab gets focus after the shared connection
  /// exists; later focus events return at once.
  /// </summary>
  private void OT_GotFocus(object sender, RoutedEventArgs e)
  {
   if (!this.Started || this.OTStarted)
    return;
   this.StartGrid(this.OTGrid, NameTable.EWAYType);
   this.OTStarted = true;
  }

  private void OT_New(object sender, RoutedEventArgs e) => this.NewItem(this.OTGrid, NameTable.EWAYType);

  private void OT_Edit(object sender, RoutedEventArgs e) => this.EditItem(this.OTGrid, NameTable.EWAYType);

  private void OT_Delete(object sender, RoutedEventArgs e) => this.DeleteItem(this.OTGrid, NameTable.EWAYType);

  /// <summary>
  /// Builds the vehicle type grid once, the only grid that gets the SHORTNAME column.
  /// </summary>
  private void VT_GotFocus(object sender, RoutedEventArgs e)
  {
   if (!this.Started || this.VTStarted)
    return;
   this.StartGrid(this.VTGrid, NameTable.VehicleType);
   this.VTStarted = true;
  }

  private void VT_New(object sender, RoutedEventArgs e) => this.NewItem(this.VTGrid, NameTable.VehicleType);

  private void VT_Edit(object sender, RoutedEventArgs e) => this.EditItem(this.VTGrid, NameTable.VehicleType);

  private void VT_Delete(object sender, RoutedEventArgs e) => this.DeleteItem(this.VTGrid, NameTable.VehicleType);

  /// <summary>
  /// Builds the cancel reason grid once, under the same Started and one-time checks.
  /// </summary>
  private void CR_GotFocus(object sender, RoutedEventArgs e)
  {
   if (!this.Started || this.CRStarted)
    return;
   this.StartGrid(this.CRGrid, NameTable.EWAYCancelReason);
   this.CRStarted = true;
  }

  private void CR_New(object sender, RoutedEventArgs e) => this.NewItem(this.CRGrid, NameTable.EWAYCancelReason);

  private void CR_Edit(object sender, RoutedEventArgs e) => this.EditItem(this.CRGrid, NameTable.EWAYCancelReason);

  private void CR_Delete(object sender, RoutedEventArgs e) => this.DeleteItem(this.CRGrid, NameTable.EWAYCancelReason);

  /// <summary>
  /// Sends all fourteen setting rows to ONEX.ECOMMSETTING as a structured parameter of type
  /// ONEX.SETTINGTYPE. The in-memory Settings and the status text change only when the command
  /// completes, so a failed save keeps the previous values.
  /// </summary>
  private void Save_Click(object sender, RoutedEventArgs e)
  {
   bool flag = false;
   SqlConnection connection = (SqlConnection) null;
   try
   {
    // Clearing first keeps rows from an earlier save out of this one.
    this.T.Rows.Clear();
    // Checkboxes are stored as Y or N, and an unset (null) state counts as N.
    this.AddRow("EInvoice", "B", this.EInvoice.IsChecked.GetValueOrDefault() ? "Y" : "N");
    this.AddRow("E_UserName", "S", this.EUserName.Text.Trim());
    this.AddRow("E_Password", "S", this.EPassword.Password.Trim());
    this.AddRow("E_ClientID", "S", this.EClientID.Text.Trim());
    this.AddRow("E_ClientSecret", "S", this.EClientSecret.Password.Trim());
    this.AddRow("ESubscriber", "S", this.ESubscriber.Text.Trim());
    this.AddRow("E_API", "S", this.EAPI.Text.Trim());
    this.AddRow("EWay", "B", this.EWay.IsChecked.GetValueOrDefault() ? "Y" : "N");
    this.AddRow("W_UserName", "S", this.WUserName.Text.Trim());
    this.AddRow("W_Password", "S", this.WPassword.Password.Trim());
    this.AddRow("W_ClientID", "S", this.WClientID.Text.Trim());
    this.AddRow("W_ClientSecret", "S", this.WClientSecret.Password.Trim());
    this.AddRow("WSubscriber", "S", this.WSubscriber.Text.Trim());
    this.AddRow("W_API", "S", this.WAPI.Text.Trim());
    // COUNTER is filled only after every row has been added.
    this.RowNumber();
    connection = ConnectionString.GetConnection();
    SqlCommand sqlCommand = new SqlCommand("EXEC ONEX.ECOMMSETTING @OPERATOR, @SESSION, @SETTING;", connection);
    sqlCommand.Parameters.AddWithValue("@OPERATOR", (object) Settings.Operator);
    sqlCommand.Parameters.AddWithValue("@SESSION", (object) Settings.Session);
    sqlCommand.Parameters.Add("@SETTING", SqlDbType.Structured);
    (sqlCommand.Parameters["@SETTING"]).TypeName = "ONEX.SETTINGTYPE";
    (sqlCommand.Parameters["@SETTING"]).Value = (object) this.T;
    ((DbCommand) sqlCommand).ExecuteNonQuery();
    flag = true;
   }
   catch (Exception ex)
   {
    flag = false;
    ExceptionMessage.ShowError(ex, this.Title);
   }
   finally
   {
    ConnectionString.CloseConnection(connection);
   }
   if (!flag)
    return;
   Settings.EInvoice = this.EInvoice.IsChecked.Value;
   Settings.E_UserName = this.EUserName.Text.Trim();
   Settings.E_Password = this.EPassword.Password.Trim();
   Settings.E_ClientID = this.EClientID.Text.Trim();
   Settings.E_ClientSecret = this.EClientSecret.Password.Trim();
   Settings.ESubscriber = this.ESubscriber.Text.Trim();
   Settings.E_API = this.EAPI.Text.Trim();
   Settings.EWay = this.EWay.IsChecked.Value;
   Settings.W_UserName = this.WUserName.Text.Trim();
   Settings.W_Password = this.WPassword.Password.Trim();
   Settings.W_ClientID = this.WClientID.Text.Trim();
   Settings.W_ClientSecret = this.WClientSecret.Password.Trim();
   Settings.WSubscriber = this.WSubscriber.Text.Trim();
   Settings.W_API = this.WAPI.Text.Trim();
   // Shows when the save completed.
   this.StatusBox.Text = Utility.GetUpdatedTime();
  }

  /// <summary>
  /// Appends one row to T and writes the value into the column that matches Type: C, S, B, I, M or
  /// D. Any other Type leaves every value column unset. For example, AddRow("EWay", "B", "Y") sets
  /// PROPERTY to EWay, TYPE to B and BOOLEANVALUE to Y. For D, DateValue must not be null, because
  /// reading Value throws otherwise.
  /// </summary>
  public void AddRow(
   string Property,
   string Type,
   string CSBValue = "",
   int IntegerValue = 0,
   decimal DecimalValue = 0.0M,
   DateTime? DateValue = null)
  {
   DataRow row = this.T.NewRow();
   row["PROPERTY"] = (Property);
   row["TYPE"] = (Type);
   switch (Type)
   {
    case "C":
     row["CHARVALUE"] = (CSBValue);
     break;
    case "S":
     row["STRINGVALUE"] = (CSBValue);
     break;
    case "B":
     row["BOOLEANVALUE"] = (CSBValue);
     break;
    case "I":
     row["INTEGERVALUE"] = (IntegerValue);
     break;
    case "M":
     row["DECIMALVALUE"] = (DecimalValue);
     break;
    case "D":
     row["DATETIMEVALUE"] = (DateValue.Value);
     break;
   }
   this.T.Rows.Add(row);
  }

  /// <summary>
  /// Numbers T's rows in order from 1 into COUNTER, so with fourteen rows the last one gets 14. An
  /// empty table is left as it is.
  /// </summary>
  public void RowNumber()
  {
   int num = 0;
   for (int index = 0; index < this.T.Rows.Count; ++index)
    this.T.Rows[index]["COUNTER"] = (++num);
  }
 }
}
