/*
 * A WPF user control that values inventory on a chosen date, either by running a server-side
 * valuation or from an amount typed by the user, depending on whether Settings.ClosingStock is
 * "A". On load, and again whenever the date or location changes, SetControls refreshes the caption
 * and buttons; in non-"A" mode at the period end date it also reads back the stored amount.
 * GetValueAsync locks the inputs while Get_ValueAsync creates temp tables, fetches the opening
 * stock, runs the valuation and copies the results into a named table. Both paths share one
 * SqlConnection, and the IsTables flag records whether the temp tables already exist on it. OK and
 * Cancel close a connection the control opened itself, set IsCancelled and raise the bubbling
 * InventoryValueExit event for the host.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    public partial class StockValuation : UserControl
    {
        /// <summary>
        /// Window that owns the location selection dialog opened by GetLocation.
        /// </summary>
        public static DependencyProperty ParentWindowProperty = DependencyProperty.Register("ParentWindow", typeof(Window), typeof(StockValuation), new FrameworkPropertyMetadata(null));

        public static DependencyProperty IsLocationProperty = DependencyProperty.Register("IsLocation", typeof(bool), typeof(StockValuation), new FrameworkPropertyMetadata(false));

        public static DependencyProperty IsReadyProperty = DependencyProperty.Register("IsReady", typeof(bool), typeof(StockValuation), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so a host that reads it after an exit not caused by OK sees a
        /// cancellation; only GetStock sets it to false.
        /// </summary>
        public static DependencyProperty IsCancelledProperty = DependencyProperty.Register("IsCancelled", typeof(bool), typeof(StockValuation), new FrameworkPropertyMetadata(true));

        public static DependencyProperty IsFinancialReportProperty = DependencyProperty.Register("IsFinancialReport", typeof(bool), typeof(StockValuation), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Bubble routing lets any ancestor element handle the exit raised by OK or Cancel.
        /// </summary>
        public static readonly RoutedEvent InventoryValueExitEvent = EventManager.RegisterRoutedEvent("InventoryValueExit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StockValuation));

        public Window ParentWindow
        {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }

        public bool IsLocation
        {
            get { return (bool)GetValue(IsLocationProperty); }
            set { SetValue(IsLocationProperty, value); }
        }

        public bool IsReady
        {
            get { return (bool)GetValue(IsReadyProperty); }
            set { SetValue(IsReadyProperty, value); }
        }

        public bool IsFinancialReport
        {
            get { return (bool)GetValue(IsFinancialReportProperty); }
            set { SetValue(IsFinancialReportProperty, value); }
        }

        public bool IsCancelled
        {
            get { return (bool)GetValue(IsCancelledProperty); }
            set { SetValue(IsCancelledProperty, value); }
        }

        public event RoutedEventHandler InventoryValueExit
        {
            add { AddHandler(InventoryValueExitEvent, value); }
            remove { RemoveHandler(InventoryValueExitEvent, value); }
        }

        /// <summary>
        /// Location is the selected location ID, where 0 stands for "All"; ErrorCount is the number
        /// of negative-stock or zero-rate rows from the last automatic valuation.
        /// </summary>
        public int Location, ErrorCount;

        /// <summary>
        /// Name of the table in the ONEX schema that receives a copy of #INVENTORY after each
        /// automatic valuation.
        /// </summary>
        public string StockList = Utility.GetReportTableName("I");
        public string ErrorList = Utility.GetReportTableName("E");
        /// <summary>
        /// Rows of #STOCK from the latest run; in manual mode the last row's CVALUE holds the
        /// stored amount.
        /// </summary>
        public DataTable StockTable;

        private SqlConnection Connection;

        /// <summary>
        /// IsExternalConnection marks a caller-supplied connection that is never opened or closed
        /// here; IsTables is reset when the owned connection closes because temp tables live only
        /// for that session; Started keeps Date_Changed idle before load and during SetDate.
        /// </summary>
        public bool IsExternalConnection, IsTables, Started;

        public StockValuation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call before any valuation, so that the Get methods skip opening their own connection and
        /// CloseConnection leaves this one open.
        /// </summary>
        public void SetSqlConnection(SqlConnection connection)
        {
            Connection = connection;
            IsExternalConnection = true;
        }

        /// <summary>
        /// Started is set last, so date change events raised during setup do not run SetControls a
        /// second time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetTitle();
            SetControls();
            AddContextMenu();
            Started = true;
        }

        private void SetTitle()
        {
            InlinesBuilder.AddLineBreak
            (
                ControlTitle.AddText("Quantity and value of items with negative stock at the end of a financial year or period will be treated as zero.",
                    FontStyles.Normal,
                    FontWeights.Normal,
                    AllColors.LabelBrush,
                    11
                )
            );
        }

        public void SetCaption()
        {
            DateText.Text = "Value of Inventory as on " + Date.Date.Value.ToString(Settings.Global.DateFormatString);
        }

        /// <summary>
        /// Started is cleared while the date is assigned, so any Date_Changed raised by the
        /// assignment is ignored, and then the previous value is restored; the caller must refresh
        /// the controls itself if needed.
        /// </summary>
        public void SetDate(DateTime NewDate)
        {
            bool ValueChanged = Started;
            Started = false;
            Date.OriginalDate = NewDate;
            Started = ValueChanged;
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetControls();
            }
        }

        /// <summary>
        /// In "A" mode the user must press GetValue before the value can be committed; in any other
        /// mode the amount is editable and the control is ready at once.
        /// </summary>
        public void SetControls()
        {
            SetCaption();

            if (Settings.ClosingStock == "A")
            {
                GetValue.Visibility = Visibility.Visible;
            }
            else
            {
                Stock.IsReadOnly = false;
                OK.IsEnabled = true;
                IsReady = true;
            }

            ChangeLocation.Visibility = IsLocation ? Visibility.Visible : Visibility.Collapsed;
            SaveValue.Visibility = Visibility.Collapsed;

            // SaveValue appears only at the period end date, when the location selector is hidden,
            // the user holds the SaveStock permission, and the mode is not "A" with valuation "F"
            // or "W"; e.g. ClosingStock "A" with Valuation "F" keeps it hidden, while ClosingStock
            // "M" with permission shows it.
            if (Date.Date == Settings.EndDate)
            {
                if (!((Settings.ClosingStock == "A") && (Settings.GoodsSetting.Valuation == "F" || Settings.GoodsSetting.Valuation == "W")))
                {
                    if (ChangeLocation.Visibility != Visibility.Visible)
                    {
                        if (AccessControl.HasPermission(AccessEntity.General, AccessToken.SaveStock))
                        {
                            SaveValue.Visibility = Visibility.Visible;
                        }
                    }
                }
            }

            // In "A" mode everything that commits a value stays disabled until GetValueAsync
            // succeeds, and the early return skips reading a stored manual value.
            if (Settings.ClosingStock == "A")
            {
                SaveValue.IsEnabled = false;
                OK.IsEnabled = false;
                IsReady = false;
                return;
            }

            // At the period end in non-"A" mode, the previously stored amount is loaded into Stock
            // through ReadLastValue.
            if (Date.Date == Settings.EndDate)
            {
                Get_ManualValue(Read: true);
            }
        }

        private void AddContextMenu()
        {
            FontFamilyConverter FontConverter = new FontFamilyConverter();

            ContextMenu ContextMenu = new ContextMenu();

            MenuItem Item = new MenuItem();
            Item.Header = "Select a Location";
            Item.FontFamily = (FontFamily)FontConverter.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "Select";
            Item.Click += Menu_Click;
            ContextMenu.Items.Add(Item);

            Item = new MenuItem();
            Item.Header = "Select All Locations";
            Item.FontFamily = (FontFamily)FontConverter.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "All";
            Item.Click += Menu_Click;
            ContextMenu.Items.Add(Item);

            ChangeLocation.ContextMenu = ContextMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        /// <summary>
        /// The menu item Tag picks the action; "All" applies location ID 0 named "All" without
        /// opening the dialog.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue ReturnData = new ReturnValue
                {
                    ID = 0,
                    Name = "All"
                };

                ApplyLocation(ReturnData);
            }
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            if (IsLocation)
            {
                GetLocation();
            }
        }

        /// <summary>
        /// The dialog is seeded with the current Location and writes its result and Cancelled flag
        /// back into the same ReturnValue object.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue ReturnData = new ReturnValue();

            Dorleno.Locations.LocationSelection Selection = new Dorleno.Locations.LocationSelection();
            ReturnData.ID = Location;
            Selection.RetParams = ReturnData;
            Selection.Owner = ParentWindow;
            Selection.ShowDialog();
            if (!ReturnData.Cancelled)
            {
                ApplyLocation(ReturnData);
            }
        }

        /// <summary>
        /// SetControls is rerun so the caption, button states and stored manual value match the new
        /// selection.
        /// </summary>
        private void ApplyLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            SetControls();
        }

        /// <summary>
        /// The task is discarded because GetValueAsync handles its own exceptions and restores the
        /// controls itself.
        /// </summary>
        private void GetValue_Click(object sender, RoutedEventArgs e)
        {
            _ = GetValueAsync();
        }

        /// <summary>
        /// Every input is disabled for the run so the date or location cannot change mid-query; the
        /// finally block always re-enables them, while OK and IsReady become true only on success
        /// and SaveValue follows Done.
        /// </summary>
        public async Task<bool> GetValueAsync()
        {
            bool Done = false;

            IsReady = false;

            Date.IsEnabled = false;
            ChangeLocation.IsEnabled = false;
            GetValue.IsEnabled = false;
            SaveValue.IsEnabled = false;
            OK.IsEnabled = false;
            CancelButton.IsEnabled = false;

            ErrorCount = 0;

            Caption.Text = "This will take a while. Please wait . . .";

            Caution.Visibility = Visibility.Collapsed;
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();

            try
            {
                _ = await Get_ValueAsync();
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, TitleCaption.Text);
            }

            finally
            {
                // e.g. ErrorCount 3 gives "Negative Stock/Zero Rate Item(s) : 3" and shows
                // Caution; 0 clears both the caption and Caution.
                Caption.Text = ErrorCount > 0 ? "Negative Stock/Zero Rate Item(s) : " + ErrorCount.ToString() : "";
                Caution.Visibility = ErrorCount > 0 ? Visibility.Visible : Visibility.Collapsed;

                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;

                Date.IsEnabled = true;
                ChangeLocation.IsEnabled = true;
                GetValue.IsEnabled = true;
                SaveValue.IsEnabled = Done;
                CancelButton.IsEnabled = true;

                if (Done)
                {
                    OK.IsEnabled = true;
                    IsReady = true;
                }
            }

            return Done;
        }

        /// <summary>
        /// The connection is opened lazily, only when none was supplied externally or opened
        /// earlier.
        /// </summary>
        public async Task<bool> Get_ValueAsync()
        {
            if (!IsExternalConnection && Connection == null)
            {
                Connection = await ConnectionString.GetConnectionAsync();
            }

            SqlCommand Command = new SqlCommand("", Connection);

            #region "Tables"

            // The three temp tables are created once per connection; IsTables stops the creation
            // scripts from running again on the same session.
            if (!IsTables)
            {
                Command.CommandText = ValuationSQL.StockTable();
                _ = await Command.ExecuteNonQueryAsync();

                Command.CommandText = ValuationSQL.InventoryTable();
                _ = await Command.ExecuteNonQueryAsync();

                Command.CommandText = ValuationSQL.StockListTable();
                _ = await Command.ExecuteNonQueryAsync();

                IsTables = true;
            }

            #endregion "Tables"

            #region "Opening Stock"

            // Opening stock is taken as of Settings.StartAllDate and returned through a
            // decimal(18,4) output parameter.
            Command.CommandText = "EXEC ONEX.GETOPENINGSTOCK @OPERATOR, @SESSION, @DATE, @AMOUNT OUTPUT; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@DATE", Settings.StartAllDate);

            Command.Parameters.Add("@AMOUNT", SqlDbType.Decimal);
            Command.Parameters["@AMOUNT"].Precision = 18;
            Command.Parameters["@AMOUNT"].Scale = 4;
            Command.Parameters["@AMOUNT"].Direction = ParameterDirection.Output;

            // A timeout of 0 lets the procedure run without a time limit.
            Command.CommandTimeout = 0;
            _ = await Command.ExecuteNonQueryAsync();

            decimal OpeningStock = (decimal)Command.Parameters["@AMOUNT"].Value;

            // The same SqlCommand is reused, so its parameters are cleared before the next
            // statement binds its own.
            Command.Parameters.Clear();

            #endregion "Opening Stock"

            // The opening stock feeds @RVALUE, and @SOURCE is "F" for a financial report,
            // otherwise "I".
            Command.CommandText = "EXEC ONEX.STOCKVALUATION @OPERATOR, @SESSION, @DATE, @LOCATION, @VALUATION, @RVALUE, @DECIMALS, @SOURCE; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());
            Command.Parameters.AddWithValue("@LOCATION", Location);
            Command.Parameters.AddWithValue("@VALUATION", Settings.GoodsSetting.Valuation);
            Command.Parameters.AddWithValue("@RVALUE", OpeningStock);
            Command.Parameters.AddWithValue("@DECIMALS", Settings.Global.Decimals);
            Command.Parameters.AddWithValue("@SOURCE", IsFinancialReport ? "F" : "I");

            Command.CommandTimeout = 0;
            _ = await Command.ExecuteNonQueryAsync();
            Command.Parameters.Clear();

            Command.CommandText = "SELECT SUM(CVALUE) FROM #INVENTORY; ";
            object Val = await Command.ExecuteScalarAsync();
            // SUM over no rows yields NULL, which is mapped to 0 here.
            Stock.OriginalAmount = (Val != DBNull.Value) ? (decimal)Val : 0;

            Command.CommandText = "SELECT * FROM #STOCK;";
            StockTable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

            Command.CommandText = "SELECT COUNT(*) FROM #INVENTORY WHERE NEGATIVE = 'Y' OR ZERORATE = 'Y'; ";
            object Count = await Command.ExecuteScalarAsync();
            ErrorCount = (Count != DBNull.Value) ? (int)Count : 0;

            // The named table is dropped first because SELECT INTO fails if its target already
            // exists.
            Command.CommandText = "IF OBJECT_ID('ONEX." + StockList + "','U') IS NOT NULL DROP TABLE ONEX." + StockList + "; ";
            _ = await Command.ExecuteNonQueryAsync();

            Command.CommandText = "SELECT * INTO ONEX." + StockList + " FROM #INVENTORY;";
            _ = await Command.ExecuteNonQueryAsync();

            return true;
        }

        /// <summary>
        /// Only a connection opened by this control is closed; IsTables is reset because temp
        /// tables vanish with that session.
        /// </summary>
        public void CloseConnection()
        {
            if (!IsExternalConnection)
            {
                ConnectionString.CloseConnection(Connection);
                Connection = null;
                IsTables = false;
            }
        }

        /// <summary>
        /// Marks the result as cancelled and disables the control before notifying the host.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CloseConnection();
            IsCancelled = true;
            IsEnabled = false;
            RaiseExitEvent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            _ = GetStock();
        }

        /// <summary>
        /// Returns false without action until IsReady; in "M" mode the current amount is written
        /// into StockTable's last row first, and if that fails the control stays open.
        /// </summary>
        public bool GetStock()
        {
            bool Done = IsReady;

            if (IsReady)
            {
                if (Settings.ClosingStock == "M")
                {
                    Done = Get_ManualValue(Write: true);
                }

                if (Done)
                {
                    CloseConnection();
                    IsCancelled = false;
                    IsEnabled = false;
                    RaiseExitEvent();
                }
            }

            return Done;
        }

        public void RaiseExitEvent()
        {
            RoutedEventArgs ExitEventArgs = new RoutedEventArgs(InventoryValueExitEvent, this);
            RaiseEvent(ExitEventArgs);
        }

        #region "Manual Valuation"

        /// <summary>
        /// Synchronous manual path: Update sends "Y" so the procedure stores Stock.Amount, Read
        /// copies the last row's CVALUE into Stock afterwards, and Write copies Stock.Amount into
        /// that row; errors are shown and return false.
        /// </summary>
        public bool Get_ManualValue(bool Update = false, bool Read = false, bool Write = false)
        {
            bool Done = false;

            try
            {
                if (!IsExternalConnection && Connection == null)
                {
                    Connection = ConnectionString.GetConnection();
                }

                SqlCommand Command = new SqlCommand("", Connection);

                #region "Tables"

                // Only #STOCK is created here; if the automatic path ran first on this connection,
                // IsTables is already true and all three tables exist.
                if (!IsTables)
                {
                    Command.CommandText = ValuationSQL.StockTable();
                    _ = Command.ExecuteNonQuery();

                    IsTables = true;
                }

                #endregion "Tables"

                #region "Opening Stock"

                Command.CommandText = "EXEC ONEX.GETOPENINGSTOCK @OPERATOR, @SESSION, @DATE, @AMOUNT OUTPUT; ";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@DATE", Settings.StartAllDate);

                Command.Parameters.Add("@AMOUNT", SqlDbType.Decimal);
                Command.Parameters["@AMOUNT"].Precision = 18;
                Command.Parameters["@AMOUNT"].Scale = 4;
                Command.Parameters["@AMOUNT"].Direction = ParameterDirection.Output;

                Command.CommandTimeout = 0;
                _ = Command.ExecuteNonQuery();

                _ = (decimal)Command.Parameters["@AMOUNT"].Value;

                Command.Parameters.Clear();

                #endregion "Opening Stock"

                Command.CommandText = "EXEC ONEX.MANUALSTOCKVALUATION @OPERATOR, @SESSION, @DATE, @UPDATE, @AMOUNT; ";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());
                Command.Parameters.AddWithValue("@UPDATE", Update ? "Y" : "N");
                // The amount currently shown in the Stock field is passed to the procedure.
                Command.Parameters.AddWithValue("@AMOUNT", Stock.Amount);
                _ = Command.ExecuteNonQuery();
                Command.Parameters.Clear();

                Command.CommandText = "SELECT * FROM #STOCK;";
                SqlDataAdapter DataAdapter = new SqlDataAdapter(Command);
                DataSet DS = new DataSet();
                // The #STOCK rows are filled into a table named "T" and kept as StockTable.
                DataAdapter.Fill(DS, "T");
                StockTable = DS.Tables["T"];

                if (Write)
                {
                    WriteLastValue();
                }

                if (Read)
                {
                    ReadLastValue();
                }

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, TitleCaption.Text);
            }

            return Done;
        }

        /// <summary>
        /// Stores the entered amount on the server without reading back or writing into StockTable.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            _ = Get_ManualValue(Update: true);
        }

        /// <summary>
        /// ^1 selects the last row, so #STOCK must return at least one row; the stored amount
        /// becomes the field's original value.
        /// </summary>
        private void ReadLastValue()
        {
            Stock.OriginalAmount = (decimal)StockTable.Rows[^1]["CVALUE"];
        }

        /// <summary>
        /// Changes only the in-memory StockTable; nothing is written to the server here.
        /// </summary>
        private void WriteLastValue()
        {
            StockTable.Rows[^1]["CVALUE"] = Stock.Amount;
        }

        #endregion "Manual Valuation"
    }
}
