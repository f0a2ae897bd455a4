/*
 * Lists one site's manufacturing orders in a browse grid and rebuilds the grid's SQL filter from
 * the location, the date range, the three-state completion box, the chosen item and its batch. It
 * opens dialogs to create, edit, plan, delete and inspect the selected order. Every action reads
 * the current row's hidden ID from the grid and then refreshes or repositions it. The report and
 * compare paths run SQL queries on one connection between StartWait and StopWait, then hand the
 * resulting tables to report windows. The activities path fills the shared ActTimes table, which
 * backs the status grid, and shows the status overlay until Act_Close hides it. IsReport must be
 * set before the window loads, because Window_Loaded uses it to choose which buttons appear.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Dorleno.PropertySystem;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ZXing;

namespace Dorleno.Miscellaneous
{
    public partial class Production : Window
    {
        // Public
        public bool IsReport = false;

        // Private
        private int LastID;
        /// <summary>
        /// Backing collection for BatchList. Window_Loaded creates it and GetBatches refills it, so
        /// it is null only before the window loads.
        /// </summary>
        private ObservableCollection<BatchItem>? Batches;
        /// <summary>
        /// Batch used by the filter and by the comparison query; 0 means no batch condition is
        /// added.
        /// </summary>
        private int BatchId;
        /// <summary>
        /// Shared by the report and activity paths. Each run replaces these tables, and
        /// Act_Trans_Click reads the ones left by the last GetDataAsync.
        /// </summary>
        private DataTable? ProductionOrder, Activities;
        /// <summary>
        /// Per-machine minutes with the columns ID, SEQUENCE, NAME and MINUTES. BuildTable creates
        /// it once and it is bound to POSGrid, so it must exist before StartStatusGrid runs.
        /// </summary>
        private DataTable ActTimes;
        /// <summary>
        /// Stays false during setup and while GetBatches runs, so selection and click events raised
        /// then do not rebuild the filter.
        /// </summary>
        private bool Started = false;

        // Functions
        public Production()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Batches is created and bound here, before StartGrid, because later handlers
                // dereference it with the null-forgiving operator.
                Batches = [];
                BatchList.ItemsSource = Batches;

                // In report mode the title gains a " - Report" suffix.
                Title += IsReport ? " - Report" : "";

                // In report mode New, Edit, Delete and Plan are collapsed and Report and Compare
                // are shown; outside report mode the reverse holds.
                NewButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                EditButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                DeleteButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                PlanButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;

                ReportButton.Visibility = IsReport ? Visibility.Visible : Visibility.Collapsed;
                ComButton.Visibility = IsReport ? Visibility.Visible : Visibility.Collapsed;

                // StartGrid also applies the first filter, so the grid is loaded with the default
                // period before the window is ready.
                StartGrid();

                // BuildTable must run before StartStatusGrid, which binds POSGrid to the ActTimes
                // table created here.
                BuildTable();

                StartStatusGrid();

                // The status overlay starts hidden; GetDataAsync shows it and Act_Close hides it
                // again.
                StatusBorder.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // On any setup failure the window is invalidated and the error shown, yet Started
                // is still set and focus still moves to the grid below.
                this.Invalidate();
                ex.ShowError(Title);
            }

            // Ready

            Started = true;

            PushFocus();
        }

        private void BuildTable()
        {
            // The column names match those selected by GetDataAsync's BOM machine query, whose
            // rows Utility.CopyTable copies into this table.
            ActTimes = new();

            DataColumn Col = new("ID", typeof(int));
            ActTimes.Columns.Add(Col);

            Col = new("SEQUENCE", typeof(string));
            ActTimes.Columns.Add(Col);

            Col = new("NAME", typeof(string));
            ActTimes.Columns.Add(Col);

            // MINUTES is an int that starts at 0 for each copied row; GetDataAsync adds activity
            // minutes to it.
            Col = new("MINUTES", typeof(int));
            ActTimes.Columns.Add(Col);
        }

        /// <summary>
        /// Defines the order grid's columns, binds the grid to ONEX.PRODUCTION and applies the
        /// first filter. Columns with a Function carry an SQL expression aliased to their
        /// FieldName.
        /// </summary>
        public void StartGrid()
        {
            // Grid
            DGridColumn Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            ProductionGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.String,
                Header = "Short",
                Footer = "",
                ToolTip = "Short Name",
                FieldName = "SHORTNAME"
            };
            ProductionGrid.Columns.Add(Col);

            // The flag columns hold text; GetBool shows only "Y" as checked, and any other value
            // shows as unchecked.
            Col = new(DGridColumnType.CheckBox, ProductionGrid)
            {
                Header = "A",
                ToolTip = "Approved",
                Footer = "",
                FieldName = "APPROVED",
                GetBool = (string Check) => (Check == "Y" ? true : false),
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            ProductionGrid.Columns.Add(Col);

            Col = new(DGridColumnType.CheckBox, ProductionGrid)
            {
                Header = "P",
                ToolTip = "Processed",
                Footer = "",
                FieldName = "CALCULATED",
                GetBool = (string Check) => (Check == "Y" ? true : false),
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            ProductionGrid.Columns.Add(Col);

            // The three date columns use the global date format, so only the date part is
            // displayed.
            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Started",
                ToolTip = "Date Started",
                Footer = "",
                FieldName = "STARTED",
                FormatString = Settings.Global.DateFormatString
            };
            ProductionGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Projected",
                ToolTip = "Date Expected to Complete",
                Footer = "",
                FieldName = "PROJECTED",
                FormatString = Settings.Global.DateFormatString
            };
            ProductionGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Completed",
                ToolTip = "Date Completed",
                Footer = "",
                FieldName = "ENDED",
                FormatString = Settings.Global.DateFormatString
            };
            ProductionGrid.Columns.Add(Col);

            // Item, batch and unit names are looked up for each row through the ONEX functions
            // given in Function, aliased to GNAME, BNAME and UNAME.
            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "GNAME",
                Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME",
                FillGrid = true
            };
            ProductionGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                ToolTip = "",
                Footer = "",
                FieldName = "BNAME",
                Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME"
            };
            ProductionGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNAME",
                Function = "ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNAME"
            };
            ProductionGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                ToolTip = "Source : Production Planning",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,              
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProductionGrid.Columns.Add(Col);

            // Planned rate is derived for each row: an AMOUNT of 500 with a QUANTITY of 20 gives
            // 25, and a quantity of 0 or less gives 0 instead of dividing by zero.
            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Rate",
                Footer = "",
                ToolTip = "Source : Production Planning",
                FieldName = "RATE",
                Function = "IIF(QUANTITY > 0, AMOUNT / QUANTITY, 0) AS RATE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProductionGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                ToolTip = "Source : Production Planning",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProductionGrid.Columns.Add(Col);

            // PQUANTITY and PAMOUNT are the produced figures, shown beside the planned QUANTITY
            // and AMOUNT.
            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Production",
                Footer = "",
                FieldName
                 = "PQUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProductionGrid.Columns.Add(Col);

            // Uses the same guard as RATE: a PAMOUNT of 900 over a PQUANTITY of 30 gives 30, and
            // the result is 0 when PQUANTITY is not positive.
            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Rate",
                Footer = "",
                ToolTip = "Source : Production",
                FieldName = "PRATE",
                Function = "IIF(PQUANTITY > 0, PAMOUNT / PQUANTITY, 0) AS PRATE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProductionGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                ToolTip = "Source : Production",
                FieldName = "PAMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProductionGrid.Columns.Add(Col);

            // GetCurrentFieldValue("ID") and RepositionNew rely on this hidden primary key to find
            // the selected order.
            Col = new(DGridColumnType.TextBox, ProductionGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProductionGrid.Columns.Add(Col);

            // Start runs before SetFilter adds its WHERE clause and resets the grid.
            ProductionGrid.BrowseData = new SQLBrowse(ProductionGrid, ConnectionString.Database, "ONEX.PRODUCTION");
            ProductionGrid.Start();

            SetFilter();
        }

        /// <summary>
        /// Rebuilds the whole condition from the current controls each time, passes it under the
        /// key FILTER, and then resets the grid so it queries again.
        /// </summary>
        public void SetFilter()
        {
            // A reversed period is reported and corrected by moving To to From, so From never
            // exceeds To in the query.
            if (From.Date.Value > To.Date.Value)
            {
                AlertBox.MessageBoxEx("Invalid period !", "Date", MessageBoxButton.OK, MessageBoxImage.Warning, false);

                To.Date = From.Date;
            }

            // With location 3, for example, this yields "LOCATION = 3 AND STARTED >= '<from>' AND
            // STARTED <= '<to>'", with both dates written in GetJustDateSQL form.
            string Filter = "LOCATION = " + Settings.Location.ToString() + " AND STARTED >= '" + From.Date.Value.GetJustDateSQL() + "' AND STARTED <= '" + To.Date.Value.GetJustDateSQL() + "'";

            // The box is three-state. Checked adds ENDED IS NOT NULL, unchecked adds ENDED IS
            // NULL, and the indeterminate state (null) adds nothing, so both kinds of order are
            // listed.
            if (Completed.IsChecked.HasValue)
            {
                Filter += " AND ENDED IS " + (Completed.IsChecked.Value ? "NOT NULL" : "NULL");
            }

            // The batch condition is nested under the item, so a leftover BatchId is ignored when
            // no item is chosen.
            if (Goods.ID > 0)
            {
                Filter += " AND GOODS = " + Goods.ID.ToString();

                if (BatchId > 0)
                {
                    Filter += " AND BATCH = " + BatchId.ToString();
                }
            }

            ProductionGrid.AddWhere("FILTER", Filter);
            ProductionGrid.Reset();

            PushFocus();
        }

        /// <summary>
        /// Refills the batches for the newly chosen item with Started held false, so the BatchList
        /// changes made by GetBatches do not each trigger SetFilter. The filter is then applied
        /// once. In report mode Compare is enabled only while an item is chosen, because
        /// GetAnalysisSql filters on Goods.ID.
        /// </summary>
        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            Started = false;
            GetBatches();
            Started = true;

            SetFilter();

            if (IsReport)
            {
                ComButton.IsEnabled = Goods.ID > 0;
            }
        }

        /// <summary>
        /// Resets BatchId and clears the list before loading, so switching items never keeps the
        /// previous item's batch. BatchList is enabled only for batch-tracked items; for other
        /// items the list stays empty.
        /// </summary>
        private void GetBatches()
        {
            BatchId = 0;

            Batches!.Clear();

            if (Goods.ID > 0)
            {
                BatchList.IsEnabled = Goods.IsBatch;

                if (Goods.IsBatch)
                {
                    BatchItem.GetBatches(Goods.ID, Batches, true);

                    // After loading, index 0 is selected, and Batch_Selected treats index 0 as no
                    // batch.
                    BatchList.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Does nothing until Started is set and an item is chosen. An index above 0 picks that
        /// batch's ID; index 0 or an empty list leaves BatchId at 0, so no batch condition is
        /// added.
        /// </summary>
        private void Batch_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started && Goods.ID > 0)
            {
                BatchId = 0;

                if (Batches!.Count > 0)
                {
                    if (BatchList.SelectedIndex > 0)
                    {
                        BatchId = Batches[BatchList.SelectedIndex].ID;
                    }
                }

                SetFilter();
            }
        }

        /// <summary>
        /// Uses the same guard as the other filter handlers: nothing happens before the window is
        /// ready.
        /// </summary>
        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        private void PushFocus()
        {
            // Every action ends by returning keyboard focus to the order grid.
            ProductionGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the order editor with the chosen item preset, which is 0 when no item is chosen.
        /// When the dialog sets Done, the grid is repositioned onto the new order's ID, and that ID
        /// is also kept in LastID.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new()
                    {
                        Goods = Goods.ID
                    };

                    new NewEditProduction()
                    {
                        Params = Params,
                        Owner = this
                    }.ShowDialog();

                    if (Params.Done)
                    {
                        LastID = Params.ID;

                        ProductionGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ex.ShowError(Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Requires a selected row. Its ID is passed in Params so the editor opens that order, and
        /// the grid refreshes in place only if the editor reports Done.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ProductionGrid.HasRows())
            {
                try
                {
                    IOParams Params = new();

                    FieldValue FV = ProductionGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        Params.ID = (int)FV.Value;

                        new NewEditProduction()
                        {
                            Params = Params,
                            Owner = this
                        }.ShowDialog();

                        if (Params.Done)
                        {
                            ProductionGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        // A current row without an ID is treated as a read error and shown through
                        // the catch below.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    ex.ShowError(Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Deletes the selected order only after the user answers Yes to a warning that names it.
        /// The stored procedure receives the operator and session along with the ID, and a
        /// CommandTimeout of 0 lets it run without a time limit.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ProductionGrid.HasRows())
            {
                FieldValue Pri = ProductionGrid.GetCurrentFieldValue("ID");
                FieldValue Name = ProductionGrid.GetCurrentFieldValue("NAME");

                if (Pri.Present && Name.Present)
                {
                    string Message = (string)Name.Value +
                            "\n\nThis Production Order might have been used in transactions." +
                            "\nPlease delete it\nonly when it is no longer needed in any manner." +
                            "\n\nDelete it anyway ?";
                    if (AlertBox.MessageBoxEx(Message, Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        // Result stays NoError unless the catch records what ShowError returns, so
                        // the grid drops the row only after a successful call.
                        ErrorReturnResult Result = ErrorReturnResult.NoError;

                        int Id = (int)Pri.Value;

                        SqlConnection? Connection = null;
                        try
                        {
                            Connection = ConnectionString.GetConnection();

                            SqlCommand Command = new("EXEC ONEX.DELETEPRODUCTION @OPERATOR, @SESSION, @ID; ", Connection)
                            {
                                CommandTimeout = 0
                            };

                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@ID", Id);

                            Command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            Result = ex.ShowError("Delete Production Order");
                        }
                        finally
                        {
                            // The connection is closed here whether the delete succeeded or threw.
                            ConnectionString.CloseConnection(Connection);
                        }

                        // Success

                        if (Result == ErrorReturnResult.NoError)
                        {
                            ProductionGrid.RepositionDelete();
                        }
                    }
                }
            }

            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            // Outside report mode the property dialog opens for the order; in report mode the
            // properties are read through PropertyParams.ReadProperties instead.
            if (IsReport == false)
            {
                Properties_Get();
            }
            else
            {
                Properties_Display();
            }
        }

        /// <summary>
        /// Both ID and NAME must be present, and a missing one throws a read error that is then
        /// shown. The order's name, the type code "J", the order ID and two zeros are passed to the
        /// property dialog.
        /// </summary>
        private void Properties_Get()
        {
            if (this.IsValid() && ProductionGrid.HasRows())
            {
                try
                {
                    int Pri = 0;
                    string Obj = "";

                    FieldValue FV = ProductionGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        Pri = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = ProductionGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                    {
                        Obj = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    PropertyParams Params = new(Obj, "J", Pri, 0, 0);

                    new GetProperty()
                    {
                        IOParams = Params,
                        Owner = this
                    }.ShowDialog();
                }
                catch (Exception ex)
                {
                    ex.ShowError(Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Uses the same "J" type and order ID as Properties_Get, but with the two-argument
        /// constructor and the name set afterwards; errors are shown under the title "Error".
        /// </summary>
        private void Properties_Display()
        {
            if (this.IsValid() && ProductionGrid.HasRows())
            {
                try
                {
                    int Pri = 0;
                    string Obj = "";

                    FieldValue FV = ProductionGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        Pri = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = ProductionGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                    {
                        Obj = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    PropertyParams Params = new("J", Pri)
                    {
                        Name = Obj
                    };
                    Params.ReadProperties();
                }
                catch (Exception ex)
                {
                    ex.ShowError("Error");
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Reads the selected order's ID and hands it to GetReportAsync, which collects and shows
        /// the report and reports its own errors.
        /// </summary>
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ProductionGrid.HasRows())
            {
                try
                {
                    int Id = 0;

                    FieldValue FV = ProductionGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        Id = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    GetReportAsync(Id);
                }
                catch (Exception ex)
                {
                    ex.ShowError(Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Shows the wait icon and message and disables the whole window, so no other action can
        /// start while queries run. Every caller runs StopWait in a finally block.
        /// </summary>
        public void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();

            Message.Visibility = Visibility.Visible;

            IsEnabled = false;
        }

        /// <summary>
        /// Reverses StartWait, hiding the indicators and re-enabling the window.
        /// </summary>
        public void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;

            Message.Visibility = Visibility.Hidden;

            IsEnabled = true;
        }

        /// <summary>
        /// Builds the machine overhead for one order. Usage rows with ENDED set are grouped per
        /// machine, MINUTES sums STOP - START, and OVERHEAD sums MHR times minutes over 60. The 1.0
        /// factor makes SQL Server divide in decimal: 90 minutes at an MHR of 120 gives 180,
        /// whereas integer division would truncate 90 / 60 to 1.
        /// </summary>
        public string GetOverHeadSql(int Production)
        {
            return
                "" +
                "SELECT O.MACHINE, M.NAME, O.MINUTES, O.OVERHEAD " +
                "FROM (SELECT MACHINE, SUM(STOP - START) AS MINUTES, SUM(MHR * ((1.0 * (STOP - START)) / 60.0)) AS OVERHEAD " +
                "FROM ONEX.MACHINEUSAGE WHERE ENDED IS NOT NULL AND PRODUCTION = " + Production.ToString() + " GROUP BY MACHINE) AS O " +
                "INNER JOIN ONEX.MACHINE AS M ON O.MACHINE = M.ID ORDER BY M.NAME;";
        }

        /// <summary>
        /// Lists the balanced 'R' transactions whose BOM is this order and whose DOCUMENT is 10 or
        /// 11, in TRANSORT order, joined to item, batch, unit and document type. Quantity is
        /// divided by the inventory CONVERSION when it is positive, so 12 with a conversion of 4
        /// gives 3. RATE, AMOUNT, INWARDS and OUTWARDS are all read from I.COSTRATE.
        /// </summary>
        public string GetIssueSql(int Production)
        {
            return
                "" +
                "SELECT T.ID AS TRANS, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, I.GOODS, I.BATCH, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) AS QUANTITY, I.COSTRATE AS RATE, I.COSTRATE AS AMOUNT, " +
                "G.NAME AS GNAME, B.NAME AS BNAME, U.UNIT AS UNIT, I.COSTRATE AS INWARDS, I.COSTRATE AS OUTWARDS FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                "INNER JOIN ONEX.GOODS AS G ON IV.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.BOM = " + Production.ToString() +
                " AND (T.DOCUMENT = 10 OR T.DOCUMENT = 11) ORDER BY T.TRANSORT;";
        }

        /// <summary>
        /// Reads the order's lines from ONEX.PRODLINES with the item, batch and unit names
        /// attached.
        /// </summary>
        public string GetProductionSql(int Production)
        {
            return
                "" +
                "SELECT *, ONEX.GETGOODSNAME(GOODS) AS GNAME, ONEX.GETBATCHNAME(BATCH) AS BNAME, ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNIT FROM ONEX.PRODLINES WHERE PRODUCTION = " + Production.ToString() + ";";
        }

        /// <summary>
        /// Reads the order row itself with the same names attached, plus the planned RATE guarded
        /// against a zero quantity as in the grid.
        /// </summary>
        public string GetOrderSql(int Production)
        {
            return
                "" +
                "SELECT *, ONEX.GETGOODSNAME(GOODS) AS GNAME, ONEX.GETBATCHNAME(BATCH) AS BNAME, ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNIT, IIF(QUANTITY > 0, AMOUNT / QUANTITY, 0) AS RATE FROM ONEX.PRODUCTION WHERE ID = " + Production.ToString() + ";";
        }

        /// <summary>
        /// Lists the order's ended machine-usage entries with their machine and foreman. Foreman is
        /// a left join, so a missing foreman yields an empty string instead of dropping the row.
        /// MINUTES is STOP - START, and AMOUNT is MHR times minutes over 60, computed in decimal as
        /// in GetOverHeadSql.
        /// </summary>
        public string GetActivitySql(int Production)
        {
            return
                "" +
                "SELECT M.ID, M.NAME AS MACHINE, IIF(F.NAME IS NOT NULL, F.NAME, '') AS FOREMAN, U.START, U.STOP, U.STOP - U.START AS MINUTES, U.MHR, U.MHR * ((1.0 * (U.STOP - U.START) / 60.0)) AS AMOUNT, U.IQUANTITY, U.QUANTITY " +
                "FROM ONEX.MACHINEUSAGE AS U INNER JOIN ONEX.MACHINE AS M ON U.MACHINE = M.ID LEFT OUTER JOIN ONEX.FOREMAN AS F ON U.FOREMAN = F.ID WHERE U.ENDED IS NOT NULL AND U.PRODUCTION = " + Production.ToString() + ";";
        }

        /// <summary>
        /// Runs seven queries on one connection and one command, changing only CommandText, to
        /// build the PrOrReport inputs: order, lines, planned machines, issues, overhead, usage
        /// list and activities. StopWait runs in finally, so the window is re-enabled on any
        /// failure. The report opens only if every query succeeded, and the returned flag says
        /// whether both collection and display worked.
        /// </summary>
        public async Task<bool> GetReportAsync(int Production)
        {
            bool Good = false;

            DataTable? PT = null, MT = null, IT = null, HT = null;
            ObservableCollection<MachineUse> Usage = [];

            // Collect 

            StartWait();

            SqlConnection? Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new(GetOrderSql(Production), Connection);
                Command.CommandTimeout = 0;
                ProductionOrder = await new SqlDataAdapter(Command).GetTable();

                Command.CommandText = GetProductionSql(Production);
                PT = await new SqlDataAdapter(Command).GetTable();

                // Planned machine cost: ACOST is the machine's MHR times the planned minutes over
                // 60, so 30 minutes at 80 per hour gives 40.
                Command.CommandText = "SELECT PM.*, M.NAME AS MNAME, (M.MHR * (PM.MINUTES / 60.0)) AS ACOST FROM ONEX.PRODUCTIONMACHINE AS PM INNER JOIN ONEX.MACHINE AS M ON PM.MACHINE = M.ID WHERE PM.PRODUCTION = " + Production.ToString();
                MT = await new SqlDataAdapter(Command).GetTable();

                Command.CommandText = GetIssueSql(Production);
                IT = await new SqlDataAdapter(Command).GetTable();

                Command.CommandText = GetOverHeadSql(Production);
                HT = await new SqlDataAdapter(Command).GetTable();

                Command.CommandText = "SELECT *, ONEX.GETMACHINENAME(MACHINE) AS MNAME, ONEX.GETFOREMANNAME(FOREMAN) AS FNAME FROM ONEX.MACHINEUSAGE WHERE PRODUCTION = " + Production.ToString() + " ORDER BY MACHINE, START;";
                DataTable T = await new SqlDataAdapter(Command).GetTable();

                // The first entry holds column captions as text, so the usage list begins with a
                // header row before the data rows.
                Usage.Add(new MachineUse
                {
                    Machine = "Machine",
                    Foreman = "Foreman",
                    Start = "Start",
                    Stop = "Stop",
                    Duration = "Minutes"
                });

                // Each usage row is converted for display: START and STOP moments become formatted
                // date-times. A STOP of 0 or less shows as blank with a duration of 0; otherwise
                // the duration is STOP minus START, so 560 and 500 give "60".
                foreach (DataRow Row in T.Rows)
                {
                    Usage.Add(new MachineUse
                    {
                        Id = (int)Row["ID"],
                        Machine = (string)Row["MNAME"],
                        Foreman = (string)Row["FNAME"],
                        Start = DateExtension.MomentToDate((int)Row["START"]).ToString(Settings.Global.DateTimeFormatString),
                        Stop = (int)Row["STOP"] <= 0L ? "" : DateExtension.MomentToDate((int)Row["STOP"]).ToString(Settings.Global.DateTimeFormatString),
                        IQuantity = (decimal)Row["IQUANTITY"],
                        Quantity = (decimal)Row["QUANTITY"],
                        Duration = ((int)Row["STOP"] > 0 ? (int)Row["STOP"] - (int)Row["START"] : 0).ToString()
                    });
                }

                Command.Parameters.Clear();
                Command.CommandText = GetActivitySql(Production);
                Activities = await new SqlDataAdapter(Command).GetTable();
                // Two DateTime columns are appended and filled from the integer START and STOP
                // moments, so the report gets real times alongside the raw values.
                DataColumn Col = new("STIME", typeof(DateTime));
                Activities.Columns.Add(Col);
                Col = new("ETIME", typeof(DateTime));
                Activities.Columns.Add(Col);
                foreach (DataRow Row in Activities.Rows)
                {
                    Row["STIME"] = DateExtension.MomentToDate((int)Row["START"]);
                    Row["ETIME"] = DateExtension.MomentToDate((int)Row["STOP"]);
                }

                Good = true;
            }
            catch (Exception ex)
            {
                Good = false;
                this.Invalidate();
                ex.ShowError(Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Display

            if (Good)
            {
                try
                {
                    new PrOrReport()
                    {
                        Production = ProductionOrder,
                        BOM = PT,
                        Issue = IT,
                        Machines = MT,
                        OverHead = HT,
                        Usage = Usage,
                        Activities = Activities,
                        Owner = this
                    }.ShowDialog();
                }
                catch (Exception ex)
                {
                    Good = false;
                    this.Invalidate();
                    ex.ShowError(Title);
                }
            }

            // The refresh and the focus change happen even when collection or display failed.
            ProductionGrid.RepositionRefresh();

            PushFocus();

            return Good;
        }

        /// <summary>
        /// Builds a multi-statement batch whose temporary tables exist only on the connection that
        /// runs it. #PRO takes the IDs of up to 24 of the most recently started orders at this
        /// location for the chosen item, and batch if one is set, that are completed and have
        /// CALCULATED = 'Y'. #INV collects the inventory lines of their balanced 'R' transactions
        /// with DOCUMENT 10 or 11, converted by CONVERSION as in GetIssueSql, and recomputes AMOUNT
        /// as QUANTITY times RATE.
        /// </summary>
        public string GetAnalysisSql()
        {
            // #SUM nets each order's items: DOCUMENT 11 rows add and the others subtract, so 10 on
            // DOCUMENT 11 and 4 on DOCUMENT 10 give 6. For the order's own output item, the totals
            // are replaced by PQUANTITY and PAMOUNT. #RESULT divides by PQUANTITY to get per-unit
            // figures, so 200 of an item against a PQUANTITY of 50 gives a UQTY of 4. The output
            // row itself gets a UQTY of 1 and its unit cost, and the final select adds names,
            // dates and DAYS, oldest order first.
            return
                "" +
                "SELECT ID INTO #PRO FROM (SELECT TOP(24) ID FROM ONEX.PRODUCTION WHERE GOODS = " + Goods.ID.ToString() +
                (BatchId > 0 ? " AND BATCH = " + BatchId.ToString() : " ") + "AND LOCATION = " +
                Settings.Location.ToString() +
                " AND ENDED IS NOT NULL AND CALCULATED = 'Y' ORDER BY STARTED DESC) AS P; " +

                "SELECT BOM, DOCUMENT, GOODS, QUANTITY, RATE, AMOUNT INTO #INV FROM " +
                "(SELECT T.BOM, T.DOCUMENT, I.GOODS, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) AS QUANTITY, I.COSTRATE AS RATE, I.AMOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " +
                "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' " +
                "AND T.BOM IN (SELECT ID FROM #PRO) " +
                "AND (T.DOCUMENT = 10 OR T.DOCUMENT = 11)) AS C; " +

                "UPDATE #INV SET AMOUNT = QUANTITY * RATE; " +

                "SELECT BOM, GOODS, QUANTITY, AMOUNT INTO #SUM FROM " +
                "(SELECT BOM, GOODS, SUM(IIF(DOCUMENT = 11, QUANTITY, -1 * QUANTITY)) AS QUANTITY, SUM(IIF(DOCUMENT = 11, AMOUNT, -1 * AMOUNT)) AS AMOUNT FROM #INV GROUP BY BOM, GOODS) AS S; " +

                "UPDATE #SUM SET QUANTITY = P.PQUANTITY, AMOUNT = P.PAMOUNT FROM #SUM AS S INNER JOIN ONEX.PRODUCTION AS P ON S.BOM = P.ID AND S.GOODS = P.GOODS; " +

                "SELECT S.BOM, S.GOODS, S.QUANTITY, S.AMOUNT, (S.QUANTITY / P.PQUANTITY) AS UQTY, (S.AMOUNT / P.PQUANTITY) AS UAMT INTO #RESULT FROM #SUM AS S " +
                "INNER JOIN ONEX.PRODUCTION AS P ON S.BOM = P.ID; " +

                "UPDATE #RESULT SET UQTY = 1, UAMT = (P.PAMOUNT / P.PQUANTITY) FROM #RESULT AS R INNER JOIN ONEX.PRODUCTION AS P ON R.BOM = P.ID AND R.GOODS = P.GOODS; " +

                "SELECT R.BOM, R.GOODS, R.QUANTITY, R.AMOUNT, R.UQTY, R.UAMT, P.NAME, P.SHORTNAME, P.STARTED, P.ENDED, " +
                "DATEDIFF(DAY, P.STARTED, P.ENDED) AS DAYS, G.NAME AS GOODSNAME, U.UNIT AS UNIT " +
                "FROM #RESULT AS R INNER JOIN ONEX.PRODUCTION AS P ON R.BOM = P.ID INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID ORDER BY P.STARTED ASC;";
        }

        private void Com_Click(object sender, RoutedEventArgs e)
        {
            // Starts GetAnalysisAsync, which reports its own errors and result.
            GetAnalysisAsync();
        }

        /// <summary>
        /// Runs GetAnalysisSql as a single command on one connection, so all its temporary tables
        /// are created and read in the same session. ProdComp opens only when the query succeeded
        /// and returned at least one row; an empty result shows nothing. The grid refresh and focus
        /// change follow in every case.
        /// </summary>
        public async Task<bool> GetAnalysisAsync()
        {
            bool Good = false;
            DataTable? AT = null;

            // Collect 

            StartWait();

            SqlConnection? Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                AT = await new SqlDataAdapter(new SqlCommand(GetAnalysisSql(), Connection)
                {
                    CommandTimeout = 0
                }).GetTable();

                Good = true;
            }
            catch (Exception ex)
            {
                Good = false;
                this.Invalidate();
                ex.ShowError(Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Display

            if (Good && AT?.Rows.Count > 0)
            {
                try
                {
                    // GoodsName is set through a nested initializer, which assigns Text on the
                    // window's existing element instead of replacing the element.
                    new ProdComp()
                    {
                        Result = AT,
                        Goods = Goods.ID,
                        GoodsName = { Text = Goods.EntityName },
                        Owner = this
                    }.ShowDialog();
                }
                catch (Exception ex)
                {
                    Good = false;
                    this.Invalidate();
                    ex.ShowError(Title);
                }
            }

            ProductionGrid.RepositionRefresh();

            PushFocus();

            return Good;
        }

        /// <summary>
        /// When the grid has a row, its ID and name are read, and the order must be approved ("Y");
        /// otherwise the message is shown and no dialog opens. With no rows, InvStatus still opens,
        /// with an ID of 0 and an empty order name.
        /// </summary>
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    int Id = 0;
                    string Order = "";

                    if (ProductionGrid.HasRows())
                    {
                        FieldValue FV = ProductionGrid.GetCurrentFieldValue("ID");
                        if (FV.Present)
                        {
                            Id = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FV = ProductionGrid.GetCurrentFieldValue("NAME");
                        if (FV.Present)
                        {
                            Order = (string)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FV = ProductionGrid.GetCurrentFieldValue("APPROVED");
                        if (FV.Present)
                        {
                            if ((string)FV.Value != "Y")
                            {
                                throw new DorlenoException("Selected\nProduction Order is not yet approved !");
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }

                    new InvStatus()
                    {
                        Production = Id,
                        Order = { Text = Order },
                        Owner = this
                    }.ShowDialog();
                }
                catch (Exception ex)
                {
                    ex.ShowError("Error");
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Opens Planning for the selected order, and the grid is refreshed afterwards even when no
        /// row was selected or the dialog failed.
        /// </summary>
        private void Plan_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ProductionGrid.HasRows())
            {
                try
                {
                    int Id = 0;

                    FieldValue FV = ProductionGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        Id = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    new Planning()
                    {
                        Production = Id,
                        Owner = this
                    }.ShowDialog();
                }
                catch (Exception ex)
                {
                    ex.ShowError(Title);
                }
            }

            ProductionGrid.RepositionRefresh();

            PushFocus();
        }

        /// <summary>
        /// Re-filters on every click of the three-state box once the window is ready.
        /// </summary>
        private void Completed_Click(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        /// <summary>
        /// Re-filters when a date changes, but only after setup is finished.
        /// </summary>
        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        /// <summary>
        /// Gathers the data for the status overlay. It reads the selected order, fills ActTimes
        /// with its BOM's machines in SEQUENCE order at zero minutes, loads the order's ended
        /// activities and adds each activity's minutes to the matching machine. Exactly one order
        /// row and a positive PRODBOM are required; otherwise a message is thrown and shown. On
        /// success it builds the caption, disables the main grid and shows the overlay until
        /// Act_Close.
        /// </summary>
        public async Task<bool> GetDataAsync()
        {
            bool Good = false;
            int ProId = 0;
            SqlConnection? Connection = null;
            try
            {
                // StartWait is inside the try here, with StopWait in finally, so the window is
                // re-enabled after any failure.
                StartWait();

                FieldValue ProOrder = ProductionGrid.GetCurrentFieldValue("ID");

                if (ProOrder.Present)
                {
                    ProId = (int)ProOrder.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                Connection = ConnectionString.GetConnection();

                // BNAME is '' when BATCH is not positive, which lets the caption skip the batch
                // line.
                string SQL = "SELECT *, ONEX.GETGOODSNAME(GOODS) AS GNAME, IIF(BATCH > 0, ONEX.GETBATCHNAME(BATCH), '') AS BNAME FROM ONEX.PRODUCTION WHERE ID = " + ProId.ToString();
                SqlCommand Command = new(SQL, Connection)
                {
                    CommandTimeout = 0
                };
                ProductionOrder = await new SqlDataAdapter(Command).GetTable();

                if (ProductionOrder.Rows.Count == 1)
                {
                    int ProBom = (int)ProductionOrder.Rows[0]["PRODBOM"];
                    if (ProBom > 0)
                    {
                        SQL = "SELECT M.ID, B.SEQUENCE, M.NAME, 0 AS MINUTES FROM ONEX.BOMMACHINE AS B INNER JOIN ONEX.MACHINE AS M ON B.MACHINE = M.ID WHERE B.PRODBOM = " + ProBom.ToString() + " ORDER BY B.SEQUENCE;";
                        Command.CommandText = SQL;
                        // The BOM machine list is copied into the ActTimes table already bound to
                        // POSGrid, so the grid keeps the same data source.
                        Utility.CopyTable(await new SqlDataAdapter(Command).GetTable(), ActTimes);

                        SQL = GetActivitySql(ProId);
                        Command.CommandText = SQL;
                        Activities = await new SqlDataAdapter(Command).GetTable();
                        // STIME and ETIME are derived from the integer moments as in
                        // GetReportAsync; Act_Trans_Click later passes this table to PrOrAct.
                        DataColumn Col = new("STIME", typeof(DateTime));
                        Activities.Columns.Add(Col);
                        Col = new("ETIME", typeof(DateTime));
                        Activities.Columns.Add(Col);
                        foreach (DataRow Row in Activities.Rows)
                        {
                            Row["STIME"] = DateExtension.MomentToDate((int)Row["START"]);
                            Row["ETIME"] = DateExtension.MomentToDate((int)Row["STOP"]);
                        }

                        // Accumulate By Operation Times     

                        foreach (DataRow Activity in Activities.Rows)
                        {
                            // Each activity's minutes go to the first ActTimes row with the same
                            // machine ID. The break stops a machine listed twice in the BOM from
                            // being counted twice, and activities on machines outside the BOM are
                            // not counted. For example, two activities on machine 7 of 40 and 25
                            // minutes leave 65 in its row.
                            foreach (DataRow ATime in ActTimes.Rows)
                            {
                                if ((int)Activity["ID"] == (int)ATime["ID"])
                                {
                                    ATime["MINUTES"] = (int)ATime["MINUTES"] + (int)Activity["MINUTES"];
                                    break;
                                }
                            }
                        }

                        Good = true;
                    }
                    else
                    {
                        // A PRODBOM of 0 or less gives no machine list, so the overlay is not
                        // shown.
                        throw new DorlenoException("Could not read BoM !");
                    }
                }
                else
                {
                    throw new DorlenoException("Could not read Production Order !");
                }
            }
            catch (Exception ex)
            {
                Good = false;
                this.Invalidate();
                ex.ShowError(Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Display

            if (Good)
            {
                // Builds the caption from the order row. The batch line appears only for a
                // non-empty BNAME and the Completed line only when ENDED is not null; APPROVED and
                // CALCULATED show Yes only for "Y".
                ACaption.Text =
                    "Production Order : " + (string)ProductionOrder.Rows[0]["NAME"] + "\n" +
                    "Item : " + (string)ProductionOrder.Rows[0]["GNAME"] +
                    (!string.IsNullOrEmpty((string)ProductionOrder.Rows[0]["BNAME"]) ? "\n" + Settings.BatchCaption + " : " + (string)ProductionOrder.Rows[0]["BNAME"] : "") + "\n" +
                    "Approved : " + ((string)ProductionOrder.Rows[0]["APPROVED"] == "Y" ? "Yes" : "No") + "\n" +
                    "Started : " + ((DateTime)ProductionOrder.Rows[0]["STARTED"]).ToString(Settings.Global.DateFormatString) +
                    (ProductionOrder.Rows[0]["ENDED"] != DBNull.Value ? "\nCompleted : " + ((DateTime)ProductionOrder.Rows[0]["ENDED"]).ToString(Settings.Global.DateFormatString) : "") + "\n" +
                    "Processed : " + ((string)ProductionOrder.Rows[0]["CALCULATED"] == "Y" ? "Yes" : "No");

                // The main grid is disabled while the overlay is up, and POSGrid is reset so it
                // redraws ActTimes with the new totals.
                MainGrid.IsEnabled = false;

                POSGrid.Reset();

                StatusBorder.Visibility = Visibility.Visible;
            }

            return Good;
        }

        /// <summary>
        /// Shows the order's loaded activities in PrOrAct. It is reachable only from the overlay,
        /// which appears after GetDataAsync has filled ProductionOrder and Activities.
        /// </summary>
        private void Act_Trans_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PrOrAct Win = new();
                Win.Production.Text = "Production Order : " + (string)ProductionOrder.Rows[0]["NAME"] + "  [ " + (string)ProductionOrder.Rows[0]["GNAME"] + " ]";
                Win.T = Activities;
                Win.Owner = this;

                Win.ShowDialog();
            }
            catch (Exception ex)
            {
                ex.ShowError("Error");
            }

            PushFocus();
        }

        /// <summary>
        /// The handler is async void because WPF event handlers return void; GetDataAsync reports
        /// its own errors.
        /// </summary>
        private async void Act_Click(object sender, RoutedEventArgs e)
        {
            await GetDataAsync();
        }

        /// <summary>
        /// Undoes the overlay state set at the end of GetDataAsync, giving control back to the main
        /// grid.
        /// </summary>
        private void Act_Close(object sender, RoutedEventArgs e)
        {
            StatusBorder.Visibility = Visibility.Hidden;

            MainGrid.IsEnabled = true;
        }

        /// <summary>
        /// Defines the overlay grid's sequence, activity and minutes columns over the in-memory
        /// ActTimes table, so BuildTable must have run first. The rows come from GetDataAsync each
        /// time the overlay opens.
        /// </summary>
        public void StartStatusGrid()
        {
            DGridColumn Col = new(DGridColumnType.TextBox, POSGrid)
            {
                DataType = DGridDataType.String,
                Header = "#",
                Footer = "",
                FieldName = "SEQUENCE"
            };
            POSGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, POSGrid)
            {
                DataType = DGridDataType.String,
                Header = "Activity",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true
            };
            POSGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, POSGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Minutes",
                ToolTip = "",
                FieldName = "MINUTES",
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            POSGrid.Columns.Add(Col);

            POSGrid.BrowseData = new BrowseTable(POSGrid, ActTimes);
            POSGrid.Start();
        }
    }
}
