/*
 * Lists documents from ONEX.TRANS, filtered by date, document type, location, account and
 * processed state, and then builds a per-item order status for the selected row. Window_Loaded
 * recreates a report table named by Utility.GetReportTableName and builds the in-memory table T
 * before starting both grids, because OSDGrid is bound to T from the start. Status_Click passes
 * the current row's HID and DOCUMENT to GetOrderStatusAsync. That method copies the inventory
 * lines of every related document into the report table, reads them back into OS, and sums them
 * into T as one row per item (or per item and batch), with one column per document type code.
 * GridAfterPaint then uses OS to list which documents feed the selected cell, and Doc_View opens
 * one of them. Started stays false during setup so that filter handlers do not query before the
 * main grid is running.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.QuickReports
{
    public partial class OrderStatus : Window
    {
        /// <summary>
        /// T is the pivot shown in OSDGrid. StartOSGrid binds it once, so it is cleared and
        /// refilled in place, never replaced. OS holds the raw report rows behind the current pivot
        /// and is scanned again by GridAfterPaint.
        /// </summary>
        private DataTable T, OS;
        /// <summary>
        /// The document types offered in DocTypes. Status_Click indexes this list with
        /// DocTypes.SelectedIndex, so its order must stay the same as the combo's items.
        /// </summary>
        private ObservableCollection<Document> DocList;
        /// <summary>
        /// Rebuilt after every paint of OSDGrid with the documents behind the current cell.
        /// Doc_View reads its ID and Document through Transactions.SelectedIndex.
        /// </summary>
        private ObservableCollection<GeneralClass> TransList;
        private string FromString = "";
        private string ToString = "";
        /// <summary>
        /// Set once in Window_Loaded. Every statement against the report table concatenates this
        /// name under the ONEX schema.
        /// </summary>
        private string OSTable = "";
        /// <summary>
        /// Stays false until Window_Loaded ends. The selection and click handlers check it, so
        /// setting DocTypes.SelectedIndex during setup does not run a filter before StartGrid does.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// Zero means all locations: GetFilter adds a LOCATION condition only when this is above
        /// zero.
        /// </summary>
        public int Location = Settings.Location;

        public OrderStatus()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Declared outside the try so that the finally block can close whatever connection was
            // opened.
            SqlConnection Connection = null;

            try
            {
                AddContextMenu();

                // Keeps document IDs 4 through 16 except 12; for example, IDs 3, 12 and 17 are
                // left out.
                DocList = new();
                foreach (Document d in Settings.Documents)
                {
                    if (d.ID > 3 && d.ID < 17 && d.ID != 12) DocList.Add(d);
                }

                DocTypes.ItemsSource = DocList;
                // Preselects the last kept type. Because Started is still false, the
                // SelectionChanged this raises does not filter; the first load comes from
                // StartGrid.
                DocTypes.SelectedIndex = DocList.Count - 1;
                TransList = new();
                Transactions.ItemsSource = TransList;
                Batches.Content = "Show " + Settings.BatchesCaption;

                //Drop previous report table
                OSTable = Utility.GetReportTableName("A");
                Connection = ConnectionString.GetConnection();
                // Dropping any existing table first lets the CREATE below succeed when a table
                // with the same name was left behind. A CommandTimeout of 0 lets the statement
                // wait without limit.
                SqlCommand Command = new("IF OBJECT_ID('ONEX." + OSTable + "','U') IS NOT NULL DROP TABLE ONEX." + OSTable + "; ", Connection);
                Command.CommandTimeout = 0;
                Command.ExecuteNonQuery();

                //Create OS Table
                Command.CommandText = BuildOSTable();
                // The same command object is reused with the CREATE statement from BuildOSTable.
                Command.ExecuteNonQuery();

                //Build Datatable
                BuildTable();

                //Start Grid
                StartGrid();
                // Must run after BuildTable, because StartOSGrid binds OSDGrid to T.
                StartOSGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Set after the try, so the filter handlers become active even when setup reported an
            // error.
            Started = true;
            PushFocus();
        }

        /// <summary>
        /// Returns the DDL for the report table. Its columns must match the INSERT column list in
        /// GetOrderStatusAsync. The values stored in DTYPE later serve as column names in T, and
        /// the identity ID numbers rows in insertion order.
        /// </summary>
        public string BuildOSTable()
        {
            return "CREATE TABLE ONEX." + OSTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DTYPE VARCHAR(10) DEFAULT '', DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', GOODS INT DEFAULT 0, " +
                    "GNAME VARCHAR(50) DEFAULT '', CODE VARCHAR(50) DEFAULT '', BATCH INT DEFAULT 0, BNAME VARCHAR(50) DEFAULT '', UNIT VARCHAR(30) DEFAULT '', QUANTITY DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Defines the pivot schema. Each decimal column name from SAO to SUI must equal a DTYPE
        /// value coming from the report table, because GetOrderStatusAsync writes to Row[DTYPE]; a
        /// DTYPE with no matching column makes the DataRow indexer throw, and that load fails with
        /// an error message.
        /// </summary>
        public void BuildTable()
        {
            T = new();
            DataColumn Column = new("GOODS", typeof(int));
            T.Columns.Add(Column);
            Column = new("BATCH", typeof(int));
            T.Columns.Add(Column);
            Column = new("DOCUMENT", typeof(int));
            T.Columns.Add(Column);
            Column = new("GNAME", typeof(string));
            T.Columns.Add(Column);
            Column = new("CODE", typeof(string));
            T.Columns.Add(Column);
            Column = new("BNAME", typeof(string));
            T.Columns.Add(Column);
            Column = new("UNIT", typeof(string));
            T.Columns.Add(Column);
            // One running total per document type code, holding either quantity or net amount
            // depending on the Show Amounts box.
            Column = new("SAO", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("PUO", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("DLN", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("GRN", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("CNO", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("DNO", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("SUO", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("CNI", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("DNI", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("SUI", typeof(decimal));
            T.Columns.Add(Column);
            // Filled only when the order's document ID is 15 or 16; otherwise it keeps the 0 set
            // when the row was created.
            Column = new("BALANCE", typeof(decimal));
            T.Columns.Add(Column);
            // Empty filler column; the OSDGrid column bound to it uses FillGrid to take up the
            // remaining width.
            Column = new("BLANK", typeof(string));
            T.Columns.Add(Column);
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
            OSGrid.Focus();
        }

        private void PushOSFocus()
        {
            OSDGrid.Focus();
        }

        /// <summary>
        /// Disables the whole window and shows the wait indicator. Every call must be paired with
        /// StopWait; GetOrderStatusAsync does this in its finally block, so the window is enabled
        /// again even after an error.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        //Context Menu
        private void AddContextMenu()
        {
            // Turns the CommonProperties.FontFamily string into a FontFamily, so the menu items
            // use the window's font.
            FontFamilyConverter FamilyConverter = new();           

            ContextMenu menu = new();
            MenuItem Item = new()
            {
                Header = "Select a Location",
                FontFamily = (FontFamily)FamilyConverter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "Select"
            };
            Item.Click += Menu_Click;
            menu.Items.Add(Item);

            Item = new()
            {
                Header = "Select All Locations",
                FontFamily = (FontFamily)FamilyConverter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "All"
            };
            Item.Click += Menu_Click;
            menu.Items.Add(Item);

            ChangeLocation.ContextMenu = menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" applies location ID 0 named "All", which GetFilter
            // treats as no location condition.
            if ((string)((MenuItem)sender).Tag == "Select") GetLocation();
            else
            {
                ReturnValue Ret = new();
                Ret.ID = 0;
                Ret.Name = "All";
                ApplyLocation(Ret);
                PushFocus();
            }
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        //Change Location
        private void GetLocation()
        {
            // The dialog gets this object through RetParams with the current Location as its ID.
            // After ShowDialog returns, the code reads the same object back, and the chosen ID and
            // name are applied only when Cancelled is false.
            ReturnValue Ret = new();
            Locations.LocationSelection Selection = new();
            Ret.ID = Location;
            Selection.RetParams = Ret;
            Selection.Owner = this;
            Selection.ShowDialog();
            if (!Ret.Cancelled) ApplyLocation(Ret);
            PushFocus();
        }

        private void ApplyLocation(ReturnValue R)
        {
            // Stores the chosen ID for GetFilter and shows its name. The grid reloads only after
            // startup.
            Location = R.ID;
            LocationName.Text = R.Name;
            if (Started) Setfilter();
        }

        /// <summary>
        /// Defines the document list columns. A column with a Function is computed by the server
        /// from that SQL expression, and its alias must equal FieldName. The hidden DOCUMENT, HID
        /// and ID columns exist so the buttons can read them through GetCurrentFieldValue. The
        /// method ends with Setfilter, so the first load is already filtered.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            //DATE
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            OSGrid.Columns.Add(Column);

            //NUMBER
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            OSGrid.Columns.Add(Column);

            //PROCESSED
            Column = new(DGridColumnType.IconBox, OSGrid)
            {
                Header = "P",
                Footer = "",
                ToolTip = "Processed" + "\nCan not Edit / Delete / Derive",
                FieldName = "PICON",
                Function = "IIF(PROCESSED = 'Y', 'Processed', 'None') PICON",
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            OSGrid.Columns.Add(Column);

            //PARTICULARS
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "PART",
                Function = "ONEX.GETACCOUNT(ACCOUNT) AS PART",
                FillGrid = true
            };
            OSGrid.Columns.Add(Column);

            //LOCKED
            Column = new(DGridColumnType.CheckBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "L",
                Footer = "",
                ToolTip = "Locked",
                FieldName = "LOCKED",
                GetBool = delegate (string str) { if (str == "Y") return true; else return false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            OSGrid.Columns.Add(Column);

            //COMPLETED
            Column = new(DGridColumnType.CheckBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "C",
                Footer = "",
                ToolTip = "Commit as Completed",
                FieldName = "COMPLETED",
                GetBool = delegate (string str) { if (str == "Y") return true; else return false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            OSGrid.Columns.Add(Column);

            //APPROVED
            Column = new(DGridColumnType.CheckBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "A",
                Footer = "",
                ToolTip = "Approved",
                FieldName = "APPROVED",
                GetBool = delegate (string str) { if (str == "Y") return true; else return false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            OSGrid.Columns.Add(Column);

            //INVOICED
            Column = new(DGridColumnType.CheckBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "I",
                Footer = "",
                ToolTip = "Invoiced or Delivered",
                FieldName = "INVOICED",
                GetBool = delegate (string str) { if (str == "Y") return true; else return false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            OSGrid.Columns.Add(Column);

            //STILL
            Column = new(DGridColumnType.CheckBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "O",
                Footer = "",
                ToolTip = "Source : POS/API",
                FieldName = "STILL",
                Function = "IIF(TILL = 9999, 'Y', 'N') AS STILL",
                GetBool = delegate (string str) { if (str == "Y") return true; else return false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            OSGrid.Columns.Add(Column);

            //EDITED
            Column = new(DGridColumnType.CheckBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "E",
                Footer = "",
                ToolTip = "Edited",
                FieldName = "EDITED",
                Function = "IIF(PREVTRANS > 0, 'Y', 'N') AS EDITED",
                GetBool = delegate (string str) { if (str == "Y") return true; else return false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            OSGrid.Columns.Add(Column);

            //DOCABAMOUNT
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                ToolTip = "Document Amount",
                Footer = "",
                FieldName = "DOCA",
                Function = "ONEX.GETDOCAMOUNT(ID) AS DOCA",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSGrid.Columns.Add(Column);

            //ORDERNUMBER
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "O. Number",
                ToolTip = "Order Number",
                Footer = "",
                FieldName = "ORDNUM",
                Function = "ONEX.RONUMBER(ID, 'O') AS ORDNUM"
            };
            OSGrid.Columns.Add(Column);

            //ORDERDATE
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "O. Date",
                ToolTip = "Order Date",
                Footer = "",
                FieldName = "ORDDATE",
                Function = "ONEX.RODATE(ID, 'O') AS ORDDATE",
                FormatString = Settings.Global.DateFormatString
            };
            OSGrid.Columns.Add(Column);

            //REFNUM
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "R. Number",
                ToolTip = "Reference Number",
                Footer = "",
                FieldName = "REFNUM",
                Function = "ONEX.RONUMBER(ID, 'R') AS REFNUM"
            };
            OSGrid.Columns.Add(Column);

            //REFDATE
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "R. Date",
                ToolTip = "Reference Date",
                Footer = "",
                FieldName = "REFDATE",
                Function = "ONEX.RODATE(ID, 'R') AS REFDATE",
                FormatString = Settings.Global.DateFormatString
            };
            OSGrid.Columns.Add(Column);

            //TRANSORT
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "TRANSORT",
                IsSortColumn = true,
                Hidden = true
            };
            OSGrid.Columns.Add(Column);

            //DOCUMENT
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "D",
                Footer = "",
                FieldName = "DOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSGrid.Columns.Add(Column);
           
            //HID
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "HID",
                Footer = "",
                FieldName = "HID",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSGrid.Columns.Add(Column);

            //ID
            Column = new(DGridColumnType.TextBox, OSGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSGrid.Columns.Add(Column);

            // The list reads ONEX.TRANS, so the filter conditions from GetFilter refer to columns
            // of that table.
            OSGrid.BrowseData = new SQLBrowse(OSGrid, ConnectionString.Database, "ONEX.TRANS");
            OSGrid.Start();
            Setfilter();
        }

        /// <summary>
        /// Replaces the "FIL" condition on the grid and reloads it. GetFilter returns an empty
        /// string when its date lookup fails, and in that case the condition is removed and the
        /// grid reloads without it.
        /// </summary>
        private void Setfilter()
        {
            string Fil = GetFilter();

            if (!string.IsNullOrEmpty(Fil)) OSGrid.AddWhere("FIL", Fil);
            else OSGrid.RemoveWhere("FIL");

            OSGrid.Reset();
            PushFocus();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            Setfilter();
        }

        //Get Filter
        public string GetFilter()
        {
            string Filter = "";
            string From = "";
            string To = "";
            bool Success = false;

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                // The From value is passed as it stands, while the To value below is first cut to
                // midnight and moved forward one day.
                Command.Parameters.AddWithValue("@DATE", this.From.Date.Value);
                From = (string)Command.ExecuteScalar();

                // Reuses the same command and only swaps the parameter value, so one query shape
                // serves both bounds.
                Command.Parameters[0].Value = this.To.Date.Value.Date.AddDays(1);
                To = (string)Command.ExecuteScalar();

                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (Success)
            {
                StringBuilder Fil = new("DATESORT >= '" + From + "' AND DATESORT < '" + To + "'");
                // With no SelectedValuePath set, SelectedValue is the selected Document itself,
                // and its ID picks the document type.
                Fil.Append(" AND DOCUMENT = " + ((Document)DocTypes.SelectedValue).ID.ToString());

                if (Location > 0) Fil.Append(" AND LOCATION = " + Location.ToString());

                // An account ID of zero or less adds no account condition.
                if (Account.ID > 0) Fil.Append(" AND ACCOUNT = " + Account.ID.ToString());

                // The check box has three states: indeterminate adds no condition, checked
                // requires 'Y' and unchecked requires 'N'.
                if (Processed.IsChecked.HasValue)
                {
                    Fil.Append(" AND PROCESSED = '" + (Processed.IsChecked.Value ? "Y" : "N") + "'");
                }

                Filter = Fil.ToString();
            }

            return Filter;
        }

        //View a Doocument
        private void View_Click(object sender, RoutedEventArgs e)
        {
            // Opens the current row's document. A missing ID or DOCUMENT field throws, and the
            // error is shown in the catch; a zero ID opens nothing.
            if (OSGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int DocId = 0;
                    FieldValue F = OSGrid.GetCurrentFieldValue("ID");
                    if (F.Present) Trans = (int)F.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    F = OSGrid.GetCurrentFieldValue("DOCUMENT");
                    if (F.Present) DocId = (int)F.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    if (Trans > 0 && DocId > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocId), DocumentClass.Regular, Trans, this);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }

        private void Tree_Click(object sender, RoutedEventArgs e)
        {
            // Opens the document tree dialog for the current row's transaction ID, modal and owned
            // by this window.
            if (OSGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    FieldValue F = OSGrid.GetCurrentFieldValue("ID");
                    if (F.Present) Trans = (int)F.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    if (Trans > 0)
                    {
                        Documents.DocumentTree Tree = new();
                        Tree.ID = Trans;
                        Tree.Owner = this;
                        Tree.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Document Tree");
                }
            }

            PushFocus();
        }

        //Get Order Status Data
        public async Task<bool> GetOrderStatusAsync(int DocId, int HID)
        {
            bool Success = false;
            SqlConnection Connection = null;

            try
            {
                // Called before the first await, so the window stays disabled while the queries
                // run and the buttons cannot start a second load.
                StartWait();
                Connection = await ConnectionString.GetConnectionAsync();
                //Clear Table
                string SqlCommand = "DELETE FROM ONEX." + OSTable + ";";
                SqlCommand Command = new(SqlCommand, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                //Get Data
                SqlCommand = "INSERT INTO ONEX." + OSTable + " (TRANS, DOCUMENT, DTYPE, DATE, NUMBER, GOODS, GNAME, CODE, BATCH, BNAME, UNIT, QUANTITY, AMOUNT, DISCOUNT) " +
                             "SELECT T.ID AS TRANS, T.DOCUMENT, D.DTYPE, T.DATE, T.NUMBER, I.GOODS, G.NAME, G.CODE, I.BATCH, B.NAME, U.UNIT, IIF(B.CONVERSION > 0, I.QUANTITY / B.CONVERSION, I.QUANTITY) AS QUANTITY, IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0) AS AMOUNT, " +
                             "IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0) AS DISCOUNT " +
                             "FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID INNER JOIN ONEX.INVTRANS AS I ON I.TRANS = T.ID INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID WHERE T.TYPE = 'R'" +
                             " AND T.HID = @HID AND T.DOCUMENT < 17 ORDER BY T.TRANSORT;";
                Command.CommandText = SqlCommand;
                // The parameter is added only now; it is cleared before the SELECT below, which
                // takes none.
                Command.Parameters.AddWithValue("@HID", HID);
                await Command.ExecuteNonQueryAsync();

                //Get Table
                SqlCommand = "SELECT * FROM ONEX." + OSTable + ";";
                Command.CommandText = SqlCommand;
                Command.Parameters.Clear();
                OS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Closed once the rows are in OS, because the summing below does not use the
                // database.
                ConnectionString.CloseConnection(Connection);

                //Get Amounts
                T.Rows.Clear();
                // For each report row, a linear search looks for the T row with the same GOODS,
                // and also the same BATCH when Batches is checked. Example: goods 5 in batches 1
                // and 2 gives two T rows when checked, or one T row with BATCH 0 when unchecked.
                foreach (DataRow R in OS.Rows)
                {
                    //Get Row
                    DataRow? Row = null;
                    if (T.Rows.Count > 0)
                    {
                        foreach (DataRow G in T.Rows)
                        {
                            if ((int)R["GOODS"] == (int)G["GOODS"])
                            {
                                if (Batches.IsChecked.Value)
                                {
                                    if ((int)R["BATCH"] == (int)G["BATCH"])
                                    {
                                        Row = G;
                                        break;
                                    }
                                }
                                else
                                {
                                    Row = G;
                                    break;
                                }
                            }
                        }
                    }

                    if (Row == null)
                    {
                        // A new row starts every document column at 0, so the sum below never
                        // reads DBNull. DOCUMENT, name, code and unit come from the first report
                        // row for that item.
                        Row = T.NewRow();
                        T.Rows.Add(Row);

                        Row["GOODS"] = R["GOODS"];
                        if (Batches.IsChecked.Value)
                        {
                            Row["BATCH"] = R["BATCH"];
                            Row["BNAME"] = R["BNAME"];
                        }
                        else
                        {
                            Row["BATCH"] = 0;
                            Row["BNAME"] = "";
                        }

                        Row["DOCUMENT"] = R["DOCUMENT"];
                        Row["GNAME"] = R["GNAME"];
                        Row["CODE"] = R["CODE"];
                        Row["UNIT"] = R["UNIT"];
                        Row["SAO"] = 0;
                        Row["PUO"] = 0;
                        Row["DLN"] = 0;
                        Row["GRN"] = 0;
                        Row["CNO"] = 0;
                        Row["DNO"] = 0;
                        Row["SUO"] = 0;
                        Row["CNI"] = 0;
                        Row["DNI"] = 0;
                        Row["SUI"] = 0;
                        Row["BALANCE"] = 0;
                        Row["BLANK"] = "";
                    }

                    //Add Amount
                    decimal Qty = (decimal)R["QUANTITY"];
                    if (Amounts.IsChecked.Value) Qty = (decimal)R["AMOUNT"] - (decimal)R["DISCOUNT"];
                    Qty += (decimal)Row[(string)R["DTYPE"]];
                    Row[(string)R["DTYPE"]] = Qty;
                }

                //Get Balance
                if ((DocId == 15) || (DocId == 16))
                {
                    foreach (DataRow R in T.Rows)
                    {
                        decimal Qty = 0;
                        foreach (var Col in T.Columns)
                        {
                            Document Doc = Document.GetDocument(((DataColumn)Col).ColumnName);
                            if (Doc != null)
                            {
                                if (Doc.ID == DocId)
                                {
                                    Qty += (decimal)R[Doc.DType];
                                }
                                else if (Doc.Balance == "Y")
                                {
                                    if (DocId == 15)
                                    {
                                        if (Doc.Movement == "O")
                                        {
                                            Qty += (decimal)R[Doc.DType];
                                        }
                                        else
                                        {
                                            Qty += (-1) * (decimal)R[Doc.DType];
                                        }
                                    }
                                    else
                                    {
                                        if (Doc.Movement == "I")
                                        {
                                            Qty += (decimal)R[Doc.DType];
                                        }
                                        else
                                        {
                                            Qty += (-1) * (decimal)R[Doc.DType];
                                        }
                                    }
                                }
                            }
                        }
                        R["BALANCE"] = Qty;
                    }
                }
                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Only on success is the list panel disabled and the detail panel shown over it. Reset
            // makes OSDGrid redraw from the refilled T.
            if (Success)
            {
                GridPanel.IsEnabled = false;
                OSBorder.Visibility = Visibility.Visible;
                OSDGrid.Reset();
                PushOSFocus();
            }

            return Success;
        }

        //Order Status
        private async void Status_Click(object sender, RoutedEventArgs e)
        {
            if (OSGrid.HasRows())
            {
                try
                {
                    int HID = 0;
                    int DocId = 0;
                    string Cap = DocList[DocTypes.SelectedIndex].Name;

                    //HID
                    FieldValue F = OSGrid.GetCurrentFieldValue("HID");
                    if (F.Present) HID = (int)F.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    //Document
                    F = OSGrid.GetCurrentFieldValue("DOCUMENT");
                    if (F.Present) DocId = (int)F.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    //Caption
                    F = OSGrid.GetCurrentFieldValue("DATE");
                    if (F.Present) Cap += "\nDate : " + ((DateTime)F.Value).ToString(Settings.Global.DateFormatString);
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    F = OSGrid.GetCurrentFieldValue("NUMBER");
                    if (F.Present) Cap += "\nNumber : " + (string)F.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);
                    OCaption.Text = Cap;

                    //Get Order Status
                   await GetOrderStatusAsync(DocId, HID);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            else PushFocus();
        }

        //Return from Order Data
        private void ReturnToMain()
        {
            // Undoes the panel switch made by a successful GetOrderStatusAsync.
            OSBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        //Grid
        private void StartOSGrid()
        {
            // Defines the detail columns, whose FieldNames must exist in T. They are shown in this
            // order, not in T's column order. Each tooltip reads Document.GetDocument(code).Name,
            // so every code used here must resolve to a document when the window loads, or setup
            // fails with an error.
            DGridColumn Column;

            //GOODS
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "GNAME"
            };
            OSDGrid.Columns.Add(Column);

            //CODE
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE"
            };
            OSDGrid.Columns.Add(Column);

            //BNAME
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                Footer = "",
                FieldName = "BNAME"
            };
            OSDGrid.Columns.Add(Column);

            //UNIT
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNIT"
            };
            OSDGrid.Columns.Add(Column);

            //SAO
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "SAO",
                ToolTip = Document.GetDocument("SAO").Name,
                Footer = "",
                FieldName = "SAO",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //SUO
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "SUO",
                ToolTip = Document.GetDocument("SUO").Name,
                Footer = "",
                FieldName = "SUO",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //DLN
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "DLN",
                ToolTip = Document.GetDocument("DLN").Name,
                Footer = "",
                FieldName = "DLN",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //CNO
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "CNO",
                ToolTip = Document.GetDocument("CNO").Name,
                Footer = "",
                FieldName = "CNO",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //DNO
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "DNO",
                ToolTip = Document.GetDocument("DNO").Name,
                Footer = "",
                FieldName = "DNO",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //PUO
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "PUO",
                ToolTip = Document.GetDocument("PUO").Name,
                Footer = "",
                FieldName = "PUO",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //GRN
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "GRN",
                ToolTip = Document.GetDocument("GRN").Name,
                Footer = "",
                FieldName = "GRN",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //SUI
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "SUI",
                ToolTip = Document.GetDocument("SUI").Name,
                Footer = "",
                FieldName = "SUI",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //DNI
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "DNI",
                ToolTip = Document.GetDocument("DNI").Name,
                Footer = "",
                FieldName = "DNI",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //CNI
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "CNI",
                ToolTip = Document.GetDocument("CNI").Name,
                Footer = "",
                FieldName = "CNI",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //BALANCE
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Balance",
                ToolTip = "",
                Footer = "",
                FieldName = "BALANCE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OSDGrid.Columns.Add(Column);

            //BLANK
            Column = new(DGridColumnType.TextBox, OSDGrid)
            {
                DataType = DGridDataType.String,
                Header = ".",
                Footer = "",
                FieldName = "BLANK",
                FillGrid = true
            };
            OSDGrid.Columns.Add(Column);

            // Binds the grid to T and runs GridAfterPaint after each paint. The panel is hidden
            // again after Start, so it appears only after a load.
            OSDGrid.BrowseData = new BrowseTable(OSDGrid, T);
            OSDGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            OSDGrid.Start();
            OSBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Rebuilds TransList for the current cell. The current column's FieldName is looked up as
        /// a document code, so columns such as Item or Balance leave the list empty. Each OS row
        /// with that document ID and the row's GOODS, and BATCH when Batches is checked,
        /// contributes its TRANS once, labelled with its date and number. OS is read only when the
        /// grid has rows, which first happens after GetOrderStatusAsync has filled both OS and T.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            TransList.Clear();
            if (Started)
            {
                if (OSDGrid.HasRows())
                {
                    DataRow R = OSDGrid.GetCurrentDataRow();
                    if (R != null)
                    {
                        DGridColumn C = Grid.ActiveColumns[Grid.CurrentColumn];
                        if (Document.GetDocument(C.FieldName) != null)
                        {
                            int DocId = Document.GetDocument(C.FieldName).ID;
                            int Goods = (int)R["GOODS"];
                            int Batch = (int)R["BATCH"];
                            foreach (DataRow D in OS.Rows)
                            {
                                if ((int)D["DOCUMENT"] == DocId && (int)D["GOODS"] == Goods)
                                {
                                    bool Add = true;
                                    if (Batches.IsChecked.Value)
                                    {
                                        // Batches are compared only when Batches is checked;
                                        // otherwise T's BATCH is 0 and would never match a real
                                        // batch.
                                        if ((int)D["BATCH"] != Batch) Add = false;
                                    }
                                    if (Add)
                                    {
                                        bool Exists = false;
                                        foreach (GeneralClass G in TransList)
                                        {
                                            // Several lines of the same item on one document give
                                            // one entry, because entries are kept unique by TRANS.
                                            if (G.ID == (int)D["TRANS"])
                                            {
                                                Exists = true;
                                                break;
                                            }
                                        }
                                        if (!Exists)
                                        {
                                            TransList.Add(new GeneralClass() { ID = (int)D["TRANS"], Name = ((DateTime)D["DATE"]).ToString(Settings.Global.DateFormatString) + " : " + (string)D["NUMBER"], Document = (int)D["DOCUMENT"] });
                                        }
                                    }
                                }
                            }
                            // Preselects the first listed document, so Doc_View can open it
                            // without the user choosing.
                            Transactions.SelectedIndex = 0;
                        }
                    }
                }
            }
        }

        private void Return_Main(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        private void Doc_View(object sender, RoutedEventArgs e)
        {
            // Opens the document chosen in Transactions, using the transaction and document IDs
            // stored when the list was built; IDs of zero open nothing.
            if (TransList.Count > 0)
            {
                if (Transactions.SelectedIndex >= 0)
                {
                    int Trans = TransList[Transactions.SelectedIndex].ID;
                    int DocId = TransList[Transactions.SelectedIndex].Document;
                    if (Trans > 0 && DocId > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocId), DocumentClass.Regular, Trans, this);
                    }
                }
            }

            PushOSFocus();
        }

        private void Process_Click(object sender, RoutedEventArgs e)
        {
            // Each filter control reloads the list right away, but only once Started shows that
            // the grid is running.
            if (Started) Setfilter();
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if (Started) Setfilter();
        }

        private void T_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started) Setfilter();
        }

        private void Account_Changed(object sender, RoutedEventArgs e)
        {
            if (Started) Setfilter();
        } 
    }
}
