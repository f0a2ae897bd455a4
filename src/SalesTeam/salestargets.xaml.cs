/*
 * Shows a tree of salespeople (or only regions) with their activity figures, and lets the user
 * view and save targets for the selected row. On load the window drops and recreates a scratch
 * table whose name comes from Utility.GetReportTableName. It then defines the grid columns over
 * that table and fills the table from ONEX.S_SALESMANTREE for the linked Salesman; Refresh repeats
 * only the fill. Visit, order, amount, lead and period figures are computed by server functions
 * named in the column definitions. EditTargets_Click copies the current row's REGION, SALESMAN and
 * TYPE into RId, SId and Type and opens the target panel, and Save_Targets sends those same fields
 * to ONEX.ES_TARGET, so a save always depends on a successful edit before it.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.SalesTeam
{
    /// <summary>
    /// Interaction logic for SalesTargets.xaml
    /// </summary>
    public partial class SalesTargets : Window
    {
        /// <summary>
        /// When true, the tree keeps only region rows and every server function and target query
        /// receives 'Y' as its REX flag; the caller must set it before the window loads, because
        /// Window_Loaded and StartGrid both read it.
        /// </summary>
        public bool IsRex;
        /// <summary>
        /// Region and salesman of the row being edited; EditTargets_Click sets them and
        /// Save_Targets reads them, with SId forced to 0 for region rows.
        /// </summary>
        private int RId;
        private int SId;
        /// <summary>
        /// TYPE value of the edited row; "R" marks a region, and any other value is shown as a
        /// salesperson.
        /// </summary>
        private string Type = "";
        /// <summary>
        /// Root of the tree passed to ONEX.S_SALESMANTREE; the caller sets it before the window
        /// loads.
        /// </summary>
        public int Salesman;
        public string SalesmanName = "";
        /// <summary>
        /// Fixed when the window is constructed: Window_Loaded drops and recreates this table,
        /// GetRowsAsync refills it and the grid browses it.
        /// </summary>
        private string TableName = "ONEX." + Utility.GetReportTableName("A");
        /// <summary>
        /// Single colour setting that RowColor returns for every row whose TYPE is 'S'.
        /// </summary>
        public DGridRowColor GridRowColor;

        public SalesTargets()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;


            try
            {
                // The title suffix tells the user which kind of tree is shown.
                Title = Title + " - " + (IsRex ? "Regions" : "Salespersons");
                User.Text = "Current User : " + Settings.UserName + "    [ Linked to Salesperson : " + SalesmanName + " ]";
                // The target panel stays hidden until EditTargets_Click completes without error.
                TargetBorder.Visibility = Visibility.Hidden;

                // Targets lists the visible field names whose text takes the highlight colour; the
                // hidden columns are left out.
                GridRowColor = new();
                GridRowColor.Targets.Add("PART");
                GridRowColor.Targets.Add("ACTIVE");
                GridRowColor.Targets.Add("CODE");
                GridRowColor.Targets.Add("TEAMLEADER");
                GridRowColor.Targets.Add("PD");
                GridRowColor.Targets.Add("VI");
                GridRowColor.Targets.Add("SO");
                GridRowColor.Targets.Add("OA");
                GridRowColor.Targets.Add("NL");
                GridRowColor.ForeColor = true;
                GridRowColor.Foreground = Settings.Global.HighlightTextBoxBrush;

                // The old table is dropped first, because the CREATE TABLE that follows raises an
                // error in SQL Server if a table with that name already exists.
                string Sql = "IF OBJECT_ID('" + TableName + "','U') IS NOT NULL DROP TABLE " + TableName + "; ";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new(Sql, Connection);
                await Command.ExecuteNonQueryAsync();

                // The same command and connection are reused to create the empty table with the
                // layout from BuildSQLTable.
                Command.CommandText = BuildSQLTable();
                await Command.ExecuteNonQueryAsync();

                // Columns and the browse source must be set up before rows are loaded, because
                // GetRowsAsync ends by resetting the grid.
                StartGrid();
                await GetRowsAsync();


            }
            catch (Exception m)
            {
                // Errors from the drop, the create or the grid setup are shown here and the window
                // stays open; GetRowsAsync reports its own errors and does not rethrow them.
                ExceptionMessage.ShowError(m, Title);
            }
            finally
            {
                // This runs on every path, so Connection may still be null if opening the
                // connection failed.
                ConnectionString.CloseConnection(Connection);
            }

            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PushFocus()
        {
            TargetGrid.Focus();
        }

        /// <summary>
        /// Shows the wait message and disables the whole window; GetRowsAsync always pairs this
        /// call with StopWait in its finally block.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }

        /// <summary>
        /// The column order must match what ONEX.S_SALESMANTREE returns, column for column, because
        /// GetRowsAsync uses INSERT ... SELECT * without a column list. ACTIVE defaults to 'N',
        /// which the grid shows as unchecked.
        /// </summary>
        public string BuildSQLTable()
        {
            return "CREATE TABLE " + TableName + " (ID INT, TYPE CHAR(1), REGION INT, SALESMAN INT, NAME VARCHAR(100), PARENT INT, LEVEL INT, ACTIVE CHAR(1) DEFAULT 'N', ORDINAL VARCHAR(500), TEAMLEADER VARCHAR(100), CODE VARCHAR(20))";

        }

        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            await GetRowsAsync();
        }

        /// <summary>
        /// Empties the scratch table and refills it from the tree function. It returns true only
        /// when both statements succeed; errors are shown, not thrown, and the wait state and grid
        /// reset run either way.
        /// </summary>
        public async Task<bool> GetRowsAsync()
        {
            bool Done = false;
            SqlConnection Connection = null;

            try
            {
                StartWait();

                string Sql = "DELETE FROM " + TableName + ";";
                Connection = await ConnectionString.GetConnectionAsync();
                // A CommandTimeout of 0 lets the statements run with no time limit.
                SqlCommand Command = new(Sql, Connection) { CommandTimeout = 0 };
                await Command.ExecuteNonQueryAsync();

                // In region mode only rows with TYPE 'R' are inserted. The order shown on screen
                // comes from the ORDINAL sort column defined in StartGrid.
                Sql = "INSERT INTO " + TableName + " SELECT * FROM ONEX.S_SALESMANTREE(@SALESMAN) " + (IsRex ? "WHERE TYPE = 'R' " : "") + "ORDER BY ORDINAL;";
                Command.CommandText = Sql;
                // The parameter is added only after the DELETE has run; a fresh command is created
                // on each call, so @SALESMAN is never added twice.
                Command.Parameters.AddWithValue("@SALESMAN", Salesman);
                await Command.ExecuteNonQueryAsync();

                Done = true;
            }
            catch (Exception m)
            {
                ExceptionMessage.ShowError(m, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                TargetGrid.Reset();
            }

            return Done;
        }

        /// <summary>
        /// Visible columns come first. They are followed by hidden columns that are still loaded,
        /// because RowColor and EditTargets_Click read TYPE, NAME, REGION, SALESMAN and LEVEL from
        /// the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C;

            // The indent grows five spaces per level below the top: a LEVEL 1 row gets no spaces
            // and a LEVEL 3 row gets ten before NAME.
            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "PART",
                Function = "REPLICATE(' ', (LEVEL - 1) * 5) + NAME",
                FillGrid = true,
            };

            TargetGrid.Columns.Add(C);

            // Only 'Y' shows as checked; 'N', the table default, and any other value show
            // unchecked.
            C = new DGridColumn(DGridColumnType.CheckBox, TargetGrid)
            {
                Header = "A",
                ToolTip = "Active",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = new DGridGetBool((string b) => { return (b == "Y" ? true : false); }),
                HorizontalContentAlignment = HorizontalAlignment.Center
            };

            TargetGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE",
            };

            TargetGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.String,
                Header = "Team Leader",
                Footer = "",
                FieldName = "TEAMLEADER",
            };

            TargetGrid.Columns.Add(C);

            // Each figure column passes its REX flag as a quoted literal built from IsRex, along
            // with the row's own TYPE, REGION and SALESMAN.
            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.String,
                Header = "Period",
                Footer = "",
                FieldName = "PD",
                Function = "ONEX.S_PERIOD('" + (IsRex ? "Y" : "N") + "', TYPE, REGION, SALESMAN) AS PD",
            };

            TargetGrid.Columns.Add(C);

            // Visits, Orders and Leads all come from ONEX.S_VOC and differ only in the second
            // argument: 'V', 'O' or 'C'.
            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Visits",
                ToolTip = "Count of Customer Visits",
                Footer = "",
                FieldName = "VI",
                Function = "ONEX.S_VOC('" + (IsRex ? "Y" : "N") + "', 'V', TYPE, REGION, SALESMAN) AS VI",
                CoerceInteger = Utility.CoerceInteger,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            TargetGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Orders",
                ToolTip = "Number of Sales Orders",
                Footer = "",
                FieldName = "SO",
                Function = "ONEX.S_VOC ('" + (IsRex ? "Y" : "N") + "', 'O', TYPE, REGION, SALESMAN) AS SO",
                CoerceInteger = Utility.CoerceInteger,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            TargetGrid.Columns.Add(C);

            // This is the only decimal column; it is formatted with the global number format.
            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                ToolTip = "Sum of Sales Order Amounts",
                Footer = "",
                FieldName = "OA",
                Function = "ONEX.S_AMOUNT('" + (IsRex ? "Y" : "N") + "', TYPE, REGION, SALESMAN) AS OA",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            TargetGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Leads",
                ToolTip = "Count of New Leads",
                Footer = "",
                FieldName = "NL",
                Function = "ONEX.S_VOC('" + (IsRex ? "Y" : "N") + "', 'C', TYPE, REGION, SALESMAN) AS NL",
                CoerceInteger = Utility.CoerceInteger,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            TargetGrid.Columns.Add(C);

            // TYPE is hidden but is read by RowColor for colouring and by EditTargets_Click to
            // tell region rows from salesperson rows.
            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.String,
                Header = "T",
                Footer = "",
                FieldName = "TYPE",
                Hidden = true
            };

            TargetGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                Hidden = true
            };

            TargetGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Region",
                Footer = "",
                FieldName = "REGION",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            TargetGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Salesman",
                Footer = "",
                FieldName = "SALESMAN",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            TargetGrid.Columns.Add(C);

            // LEVEL drives the indent of the Name column and the non-administrator check in
            // EditTargets_Click.
            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Level",
                Footer = "",
                FieldName = "LEVEL",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            TargetGrid.Columns.Add(C);

            // ORDINAL is the sort key that puts rows in tree order.
            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.String,
                Header = "Sort",
                Footer = "",
                FieldName = "ORDINAL",
                IsSortColumn = true,
                Hidden = true
            };

            TargetGrid.Columns.Add(C);

            // ID is marked as the grid's primary key.
            C = new DGridColumn(DGridColumnType.TextBox, TargetGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            TargetGrid.Columns.Add(C);

            // The browse reads from the scratch table rather than the tree function, so the figure
            // columns are computed against the copied rows.
            TargetGrid.BrowseData = new SQLBrowse(TargetGrid, ConnectionString.Database, TableName, null, null);
            TargetGrid.GetRowColor = RowColor;

            // Start is called only after every column, the browse source and the row colour
            // callback are in place.
            TargetGrid.Start();
        }

        /// <summary>
        /// Returns the shared highlight for salesperson rows ('S') and null for all others, such as
        /// region rows.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            if ((string)((DataRow)o)["TYPE"] == "S")
            {
                return GridRowColor;
            }

            return null;
        }

        /// <summary>
        /// Clears the panel so an entity with no saved target shows zeros and the first period
        /// entry, which maps to 'D'.
        /// </summary>
        private void ResetTargets()
        {
            Period.SelectedIndex = 0;
            Visits.OriginalAmount = 0;
            Orders.OriginalAmount = 0;
            Amount.OriginalAmount = 0;
            Customers.OriginalAmount = 0;
        }

        /// <summary>
        /// RId, SId and Type are cleared first, so values from an earlier edit do not carry over
        /// when a field read fails partway.
        /// </summary>
        private void EditTargets_Click(object sender, RoutedEventArgs e)
        {
            RId = 0;
            SId = 0;
            Type = "";
            bool Done = false;

            if (this.IsValid() && TargetGrid.HasRows())
            {
                SqlConnection Connection = null;

                try
                {
                    // Each required field of the current row must be present; a missing one throws
                    // DataReadError, and the panel is not opened.
                    FieldValue Return = TargetGrid.GetCurrentFieldValue("REGION");
                    if (Return.Present)
                    {
                        RId = (int)Return.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Return = TargetGrid.GetCurrentFieldValue("SALESMAN");
                    if (Return.Present)
                    {
                        SId = (int)Return.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Return = TargetGrid.GetCurrentFieldValue("TYPE");
                    if (Return.Present)
                    {
                        Type = (string)Return.Value;
                        Entity.Text = (Type == "R" ? "Region" : "Salesperson");
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Return = TargetGrid.GetCurrentFieldValue("NAME");
                    if (Return.Present)
                    {
                        EntityName.Text = (string)Return.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Users who are not administrators may not edit top-level rows (LEVEL 1).
                    if (!Settings.Global.IsAdministrator)
                    {
                        Return = TargetGrid.GetCurrentFieldValue("LEVEL");
                        if (Return.Present)
                        {
                            if ((int)Return.Value == 1)
                            { 
                                throw new DorlenoException("Access denied !"); 
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }

                    // A region id of 0 or less is treated as a read error.
                    if (RId > 0)
                    {
                        // Region targets are stored and looked up with SALESMAN 0, so the salesman
                        // id read from the row is dropped; Save_Targets later sends this same 0.
                        if (Type == "R")
                        {
                            SId = 0;
                        }

                        Connection = ConnectionString.GetConnection();
                        // Looks up any saved target for this REX flag, region and salesman.
                        SqlCommand Command = new("SELECT * FROM ONEX.S_TARGET WHERE REX = '" + (IsRex ? "Y" : "N") + "' AND REGION = @REGION AND SALESMAN = @SALESMAN;", Connection)
                        {
                            CommandTimeout = 0
                        };
                        Command.Parameters.AddWithValue("@REGION", RId);
                        Command.Parameters.AddWithValue("@SALESMAN", SId);
                        DataSet MyDataSet = new();
                        SqlDataAdapter MyDataAdapter = new(Command);
                        MyDataAdapter.Fill(MyDataSet, "T");
                        DataTable Table = MyDataSet.Tables["T"];

                        // More than one matching row is treated as an error; no rows means there
                        // is no saved target yet, and the panel opens with the cleared values.
                        if (Table.Rows.Count > 1)
                        {
                            throw new DorlenoException("Could not read data !");
                        }

                        ResetTargets();

                        if (Table.Rows.Count == 1)
                        {
                            // The stored period maps to a list index: 'D' gives 0, 'W' gives 1,
                            // and any other value gives 2. Save_Targets applies the reverse
                            // mapping.
                            Period.SelectedIndex = ((string)Table.Rows[0]["PERIOD"] == "D" ? 0 : ((string)Table.Rows[0]["PERIOD"] == "W" ? 1 : 2));
                            Visits.OriginalAmount = (int)Table.Rows[0]["VISITS"];
                            Orders.OriginalAmount = (int)Table.Rows[0]["ORDERS"];
                            Amount.OriginalAmount = (decimal)Table.Rows[0]["AMOUNT"];
                            Customers.OriginalAmount = (int)Table.Rows[0]["CUSTOMERS"];
                        }

                        Done = true;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                }
                catch (Exception m)
                {
                    Done = false;
                    ExceptionMessage.ShowError(m, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }

            // The main panel is disabled while the target panel is open, so the selected row, and
            // with it RId and SId, cannot change before a save.
            if (Done)
            {
                MainPanel.IsEnabled = false;
                TargetBorder.Visibility = Visibility.Visible;
            }

            PushFocus();
        }

        /// <summary>
        /// Closes the target panel and gives control back to the grid; it is used by both cancel
        /// and a successful save.
        /// </summary>
        private void TargetsDismiss()
        {
            TargetBorder.Visibility = Visibility.Hidden;
            MainPanel.IsEnabled = true;
            PushFocus();
        }

        private void Targets_Cancel(object sender, RoutedEventArgs e)
        {
            TargetsDismiss();
        }

        /// <summary>
        /// Asks for confirmation, then sends the entered targets for the RId, SId and REX flag
        /// captured by EditTargets_Click.
        /// </summary>
        private void Save_Targets(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            if (AlertBox.MessageBoxEx("Save Targets.\n" +
                          "Are you sure you want to continue saving ?", "Save Targets", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                SqlConnection Connection = null;

                try
                {
                    TargetWait.StartWait();
                    TargetBorder.IsEnabled = false;
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new("EXEC ONEX.ES_TARGET @OPERATOR, @SESSION, @REGION, @SALESMAN, @REX, @PERIOD, @VISITS, @ORDERS, @AMOUNT, @CUSTOMERS; ", Connection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@REGION", RId);
                    Command.Parameters.AddWithValue("@SALESMAN", SId);
                    Command.Parameters.AddWithValue("@REX", (IsRex ? "Y" : "N"));
                    // The index maps back to the stored code: 0 gives 'D', 1 gives 'W', and any
                    // other index gives 'M'.
                    Command.Parameters.AddWithValue("@PERIOD", (Period.SelectedIndex == 0 ? "D" : (Period.SelectedIndex == 1 ? "W" : "M")));
                    // Visits, orders and customers are sent as int; the amount is sent without a
                    // cast.
                    Command.Parameters.AddWithValue("@VISITS", (int)Visits.Amount);
                    Command.Parameters.AddWithValue("@ORDERS", (int)Orders.Amount);
                    Command.Parameters.AddWithValue("@AMOUNT", Amount.Amount);
                    Command.Parameters.AddWithValue("@CUSTOMERS", (int)Customers.Amount);
                    Command.ExecuteNonQuery();

                    Done = true;
                }
                catch (Exception m)
                {
                    Done = false;
                    ExceptionMessage.ShowError(m, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                    TargetWait.StopWait();
                    TargetBorder.IsEnabled = true;
                }

                // On success the grid refreshes at its current position to show the new figures
                // and the panel closes; on failure the panel stays open with the entered values
                // kept.
                if (Done)
                {
                    TargetGrid.RepositionRefresh();
                    TargetsDismiss();
                }
            }            
        }
    }
}
