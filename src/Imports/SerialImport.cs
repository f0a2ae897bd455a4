/*
 * Loads item codes and serial numbers from a CSV file into the in-memory table T, checks each row
 * against the GOODS and ITEM tables, can create the missing serial-number items through a stored
 * procedure, and finally passes every row to a GenBoxImport built on G. Select_File starts
 * ReadFileAsync, which runs ReadData on a background task. Validate_Data, Add_Item and
 * Import_Click each start their own async step. T, the SNO counter and the Repeat index are shared
 * by all of these steps, and T is also the grid's data source. Each step enables the next one's
 * button: VButton after a good read, then either AButton or IButton after validation.
 */
using Microsoft.Data.SqlClient ;
using System;
using System.Collections.Generic;
using System.Data ;
using System.IO ;
using System.Windows ;
using System.Windows.Controls ;
using System.Windows.Input ;
using System.Threading.Tasks ;
using Dorleno.Base ;
using Dorleno.CommonData ;
using Dorleno.Documents ;
using Dorleno.Drivers ;
using Dorleno.Reference.ItemData ;

namespace Dorleno.Imports
{
    /// <summary>
    /// Interaction logic for SerialImport.xaml
    /// </summary>
    public partial class SerialImport : Window
    {
        /// <summary>
        /// Running row number written into SNO by GetNewRow. ReadData resets it to 0 before each
        /// file, so the first data row of every file gets 1.
        /// </summary>
        private int SNO;
        /// <summary>
        /// Set by IsSerialPresent to the 1-based position in T of the matching row, or 0 if there
        /// is no match. ReadData reads it right afterwards to name the earlier line in its
        /// duplicate error.
        /// </summary>
        private int Repeat;
        /// <summary>
        /// Header cells are trimmed and upper-cased before they are checked against this list, so
        /// "code" or " Serial " are accepted. Any other header, including NAME or SNO, is rejected.
        /// </summary>
        private List<string> ValidColumns = new List<string>(["CODE", "SERIAL", "MANDATE", "EXPDATE", "DOCUMENT"]);
        /// <summary>
        /// Set by Select_File before ReadFileAsync runs. ReadData checks that the file exists
        /// before reading it.
        /// </summary>
        private string FileName { get; set; }
        /// <summary>
        /// Holds one row per non-blank CSV data line, with the columns created in BuildTable. It
        /// must exist before GetNewRow or StartGrid runs, which Window_Loaded ensures by calling
        /// BuildTable first.
        /// </summary>
        private DataTable T;

        public GenBox G;

        public SerialImport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing false hides the wait indicator without stopping an animation that has
                // not started, and it shows the column help text.
                StopWait(false);

                // BuildTable must run before StartGrid, because StartGrid binds T to the grid
                // through a BrowseTable.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs whether or not loading failed.
            PushFocus();
        }
        /// <summary>
        /// Builds 13 columns. CODE, SERIAL, MANDATE, EXPDATE and DOCUMENT come from the CSV. NAME,
        /// GOODS, BATCH, ITEM, INAME, MESSAGE and ICON are filled by ValidateAsync or AddItemAsync.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            T.TableName = "IMPORT";

            DataColumn C;

            C = new DataColumn("SNO", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("CODE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("SERIAL", typeof(string));
            T.Columns.Add(C);

            // MANDATE and EXPDATE have no default in GetNewRow, so they stay DBNull unless the CSV
            // gives a date that parses. AddItemAsync checks for DBNull before passing them on.
            C = new DataColumn("MANDATE", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("EXPDATE", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("DOCUMENT", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("GOODS", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("BATCH", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("ITEM", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("INAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("MESSAGE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("ICON", typeof(string));
            T.Columns.Add(C);
        }
        /// <summary>
        /// Every column except the two dates gets a non-null default, so later casts such as
        /// (string)R["CODE"] or (int)R["ITEM"] do not fail on DBNull. The row is added to T at
        /// once, before any field is parsed. A line that fails part-way therefore stays in T, and
        /// ReadData returns false.
        /// </summary>
        public DataRow GetNewRow()
        {
            SNO++;

            DataRow R;

            R = T.NewRow();

            R["SNO"] = SNO;
            R["CODE"] = "";
            R["NAME"] = "";
            R["SERIAL"] = "";
            R["DOCUMENT"] = "";
            R["GOODS"] = 0;
            R["BATCH"] = 0;
            R["ITEM"] = 0;
            R["INAME"] = "";
            R["MESSAGE"] = "";
            // "N" means not ready. The grid's R column shows a check only for "Y", which
            // ValidateAsync sets.
            R["ICON"] = "N";

            T.Rows.Add(R);

            return R;
        }
        /// <summary>
        /// Clears the results of any earlier file and disables VButton, AButton and IButton, so
        /// validation, adding or importing cannot act on stale rows while the new file loads.
        /// </summary>
        private void Select_File(object sender, RoutedEventArgs e)
        {
            try
            {
                string Path = Utility.FileExplorer(this, true, "CSV");

                if(!string.IsNullOrEmpty(Path))
                {
                    VButton.IsEnabled = false;
                    AButton.IsEnabled = false;
                    IButton.IsEnabled = false;

                    ImportFile.Text = Path;
                    FileName = Path;

                    T.Rows.Clear();
                    SerialGrid.Reset();

                    // This call is not awaited. ReadFileAsync handles its own errors and
                    // re-enables the buttons itself.
                    ReadFileAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }
        public Task<bool> ReadDataAsync()
        {
            // Runs ReadData on the thread pool, so the file parse does not block the window while
            // the wait indicator shows.
            return Task.Run(() => { return ReadData(); });
        }
        private void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Text = "Processing.Please wait . . .";
        }
        /// <summary>
        /// StopAnimation is false only on the first load, when no animation is running yet.
        /// </summary>
        private void StopWait(bool StopAnimation = true)
        {
            if(StopAnimation)
            {
                Wait.StopWait();
            }

            Wait.Visibility = Visibility.Hidden;
            Message.Text = "Mandatory Columns : CODE, SERIAL Optional Columns : MANDATE, EXPDATE, DOCUMENT";
        }

        /// <summary>
        /// Disables FButton for the duration of the read. The finally block always re-enables
        /// FButton. VButton is enabled only when ReadData returned true and at least one row was
        /// loaded.
        /// </summary>
        public async Task<bool> ReadFileAsync()
        {
            bool Done = false;

            try
            {
                FButton.IsEnabled = false;
                StartWait();
                Done = await ReadDataAsync();
            }
            catch (Exception ex)
            {
                // ReadData catches its own errors and returns false, so this catch only sees
                // failures of the task itself.
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                StopWait(true);
                SerialGrid.Reset();
                FButton.IsEnabled = true;

                if (Done && T.Rows.Count > 0)
                {
                    VButton.IsEnabled = true;
                }
            }

            return Done;
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The first line is the header, and each later line is one record, split on commas without
        /// any quote handling. The first bad header or data line throws, which the method's own
        /// catch turns into a message and a false result. Rows read before the failure remain in T.
        /// </summary>
        public bool ReadData()
        {
            bool Done = false;

            T.Rows.Clear();
            SNO = 0;

            List<string> LA;

            LA = new List<string>();

            try
            {
                if (File.Exists(FileName) == false)
                {
                    throw new DorlenoException("File" + "\n" + FileName + "\n" + "does not exist !");
                }

                string[] Lines = File.ReadAllLines(FileName);
                // A header alone, or an empty file, counts as no data. At least two lines are
                // needed.
                if (Lines.Length <= 1)
                {
                    throw new DorlenoException("No Data !");
                }

                char[] TAB = ",".ToCharArray();
                string[] LineData = Lines[0].Split(TAB);
                string Name;

                // Each header cell must be a known column and appear only once. A trailing comma
                // such as "CODE,SERIAL," yields an empty cell, which is rejected as an invalid
                // column name.
                for (int i=0;i<LineData.Length;i++)
                {
                    Name = LineData[i].Trim().ToUpper();
                    if (ValidColumns.Contains(Name))
                    {
                        if(!LA.Contains(Name))
                        {
                            LA.Add(Name);
                        }
                        else
                        {
                            throw new DorlenoException(Name + "\n" + "Column is repeated !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException(Name + "\n" + "Invalid column name !");
                    }
                }

                if(LA.Count == 0)
                {
                    throw new DorlenoException("No valid column !");
                }

                // Example: the header "SERIAL,EXPDATE" passes the name checks but fails here,
                // because CODE is missing.
                if(!LA.Contains("CODE") || !LA.Contains("SERIAL"))
                {
                    throw new DorlenoException("Mandatory column(s) missing !");
                }

                string Line;
                string Data;
                DataRow R;

                for (int i=1;i<Lines.Length;i++)
                {
                    Line = Lines[i].Trim();

                    if (!string.IsNullOrEmpty(Line))
                    {
                        LineData = Line.Split(TAB);

                        // A value that contains a comma splits into an extra cell and fails this
                        // check.
                        if(LineData.Length != LA.Count)
                        {
                            throw new DorlenoException("Line : " + i.ToString() + "\n" + "Missing or excess column(s) !");
                        }

                        R = GetNewRow();

                        // Cell j is matched to the header name at LA[j], so columns may appear in
                        // any order.
                        for (int j=0;j<LA.Count;j++)
                        {
                            Data = LineData[j].Trim();
                            Name = LA[j];

                            switch (Name)
                            {
                                case "CODE":
                                    // The 1 to 20 character limit applies to the text after
                                    // GetValidatedSQLText and a trim, not to the raw cell.
                                    Data = Utility.GetValidatedSQLText(Data).Trim();
                                    if(Data.Length <= 0)
                                    {
                                        throw new DorlenoException("Line : " + i.ToString() + "\n" + "CODE is empty !");
                                    }

                                    if(Data.Length > 20)
                                    {
                                        throw new DorlenoException("Line : " + i.ToString() + "\n" + Data + "\n" + "Code is more than 20 characters !");
                                    }

                                    R["CODE"] = Data;
                                    break;

                                case "SERIAL":
                                    Data = Utility.GetValidatedSQLText(Data).Trim();
                                    if(Data.Length <= 0)
                                    {
                                        throw new DorlenoException("Line : " + i.ToString() + "\n" + "SERIAL is empty !");
                                    }

                                    if(Data.Length > 30)
                                    {
                                        throw new DorlenoException("Line : " + i.ToString() + "\n" + Data + "\n" + "Serial Number is more than 30 characters !");
                                    }

                                    // The current row's SERIAL is still "" at this point, so it
                                    // never matches itself. R["CODE"] holds the code only if the
                                    // CODE column comes before SERIAL in the header. With a header
                                    // such as "SERIAL,CODE" the code is still empty, and the
                                    // serial must then be unique across all codes.
                                    if(IsSerialPresent((string)R["CODE"], Data))
                                    {
                                        // Repeat is the 1-based position in T of the earlier row.
                                        // Because T and SNO start fresh for each file, this equals
                                        // that row's No. value.
                                        throw new DorlenoException("Line : " + i.ToString() + "\n" + Data + "\n" + "This Serial Number is repeated !" + "\n(Line : " + Repeat.ToString() + ")");
                                    }
                                    else
                                    {
                                        R["SERIAL"] = Data;
                                    }                                    
                                    break;

                                case "DOCUMENT":
                                    Data = Utility.GetValidatedSQLText(Data).Trim();
                                    // DOCUMENT is optional. An empty cell keeps the "" default set
                                    // in GetNewRow.
                                    if(Data.Length > 0)
                                    {
                                        if(Data.Length > 100)
                                        {
                                            throw new DorlenoException("Line : " + i.ToString() + "\n" + Data + "\n" + "Document is more than 100 characters !");
                                        }

                                        R["DOCUMENT"] = Data;
                                    }
                                    break;

                                case "MANDATE":
                                    Data = Data.Trim() ;
                                    if(Data.Length > 0)
                                    {
                                        DateTime MDT;

                                        // DateTime.TryParse uses the current culture, so a value
                                        // such as 03/04/2024 is read by the machine's date order.
                                        // An empty cell leaves the column DBNull.
                                        if(DateTime.TryParse(Data, out MDT))
                                        {
                                            R["MANDATE"] = MDT;
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Line : " + i.ToString() + "\n" + Data + "\n" + "MANDATE is in invalid format !");
                                        }
                                    }
                                    break;

                                case "EXPDATE":
                                    Data = Data.Trim();
                                    if(Data.Length > 0)
                                    {
                                        DateTime EDT;
                                        if(DateTime.TryParse(Data, out EDT))
                                        {
                                            R["EXPDATE"] = EDT;
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Line : " + i.ToString() + "\n" + Data + "\n" + "EXPDATE is in invalid format !");
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

                // Reached only when every line passed. ReadFileAsync uses this result to decide
                // whether to enable VButton.
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, "Error");
            }

            return Done;
        }
        /// <summary>
        /// Both values are compared after trimming and upper-casing, so "ab1" matches "AB1 ". An
        /// empty Serial never matches. An empty Code matches any row with the same serial. The scan
        /// stops at the first match and records its position in Repeat.
        /// </summary>
        public bool IsSerialPresent(string Code, string Serial)
        {
            bool Done = false;
            Repeat = 0;

            Code = Code.Trim().ToUpper();
            Serial = Serial.ToUpper();

            if(!string.IsNullOrEmpty(Serial))
            {
                DataRow R;

                for (int i=0;i<T.Rows.Count;i++)
                {
                    R = T.Rows[i];

                    if(((string)R["SERIAL"]).Trim().ToUpper() == Serial)
                    {
                        if(string.IsNullOrEmpty(Code) || ((string)R["CODE"]).Trim().ToUpper() == Code)
                        {
                            Done = true;
                            Repeat = i + 1;
                            break;
                        }
                    }
                }
            }

            return Done;
        }
        /// <summary>
        /// Columns are bound to T by FieldName. GOODS, BATCH, ITEM and INAME stay in T but are not
        /// shown in the grid. The two date columns take their format from
        /// Settings.Global.DateFormat, and any other format setting falls back to
        /// Settings.Country.DateFormat.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, SerialGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "No.";
            C.ToolTip = "Serial Number";
            C.FieldName = "SNO";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            SerialGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SerialGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.ToolTip = "Item Code";
            C.Footer = "";
            C.FieldName = "CODE";
            SerialGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SerialGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.ToolTip = "Item Name";
            C.Footer = "";
            C.FieldName = "NAME";
            SerialGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SerialGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Serial Number";
            C.Footer = "";
            C.FieldName = "SERIAL";
            SerialGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SerialGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Expiry";
            C.ToolTip = "Date of Expiry";
            C.Footer = "";
            C.FieldName = "EXPDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    C.FormatString = "MM-yyyy";
                    break;

                case DateFormat.YearMonth:
                    C.FormatString = "yyyy-MM";
                    break;

                default:
                    C.FormatString = Settings.Country.DateFormat;
                    break;
            }
            SerialGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SerialGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "M. Date";
            C.ToolTip = "Date of Manufacture";
            C.Footer = "";
            C.FieldName = "MANDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    C.FormatString = "MM-yyyy";
                    break;

                case DateFormat.YearMonth:
                    C.FormatString = "yyyy-MM";
                    break;

                default:
                    C.FormatString = Settings.Country.DateFormat;
                    break;
            }
            SerialGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SerialGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Document";
            C.ToolTip = "Document Details";
            C.Footer = "";
            C.FieldName = "DOCUMENT";
            SerialGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, SerialGrid);
            C.Header = "R";
            C.ToolTip = "Ready to Import";
            C.Footer = "";
            C.FieldName = "ICON";
            // The R column shows checked only when ICON is exactly "Y".
            C.GetBool = delegate (string source) { return source == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            SerialGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SerialGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Error Message";
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "MESSAGE";
            // The Error Message column takes the remaining grid width.
            C.FillGrid = true;
            SerialGrid.Columns.Add(C);

            SerialGrid.BrowseData = new BrowseTable(SerialGrid, T);

            SerialGrid.Start();
        }
        private void PushFocus()
        {
            SerialGrid.Focus();
        }

        private void Validate_Data(object sender, RoutedEventArgs e)
        {
            // Not awaited. ValidateAsync handles its own errors and sets the button states itself.
            ValidateAsync();
        }

        /// <summary>
        /// Done becomes false on any hard problem: an unknown code, an item not enabled for
        /// serials, a zero BATCH, or an exception. Present becomes false when a serial has no ITEM
        /// row. Afterwards VButton and FButton are always enabled. AButton is enabled when Done is
        /// true and Present is false. IButton is enabled when both are true. For example, three
        /// good codes with one unknown serial enable only AButton.
        /// </summary>
        public async Task<bool> ValidateAsync()
        {
            bool Done = true;
            bool Present = true;

            FButton.IsEnabled = false;
            VButton.IsEnabled = false;
            AButton.IsEnabled = false;
            IButton.IsEnabled = false;

            StartWait();

            SqlConnection Connection = null;

            try
            {
                // Clears the results of any earlier run first, so validating again after
                // AddItemAsync starts clean.
                foreach (DataRow R in T.Rows)
                {
                    R["NAME"] = "";
                    R["GOODS"] = 0;
                    R["BATCH"] = 0;
                    R["ITEM"] = 0;
                    R["INAME"] = "";
                    R["MESSAGE"] = "";
                    R["ICON"] = "N";
                }

                Connection = await ConnectionString.GetConnectionAsync();

                // One connection and one command serve every lookup. The parameters are cleared
                // before each query.
                SqlCommand Command = new SqlCommand("", Connection);
                Command.CommandTimeout = 0;

                foreach (DataRow R in T.Rows)
                {
                    string Code = ((string)R["CODE"]).Trim().ToUpper();

                    Command.CommandText = "SELECT * FROM PELRINEX.GOODS WHERE CODE = @CODE";
                    Command.Parameters.Clear();
                    Command.Parameters.AddWithValue("@CODE", Code);

                    DataTable GT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    // The code must match exactly one GOODS row. Zero or several matches are both
                    // reported as not present.
                    if (GT.Rows.Count == 1)
                    {
                        // Only goods whose ITEM column is "Y" can take serial numbers. For those,
                        // the ID, NAME and DEFBATCH are copied into the row.
                        if ((string)GT.Rows[0]["ITEM"] == "Y")
                        {
                            R["GOODS"] = GT.Rows[0]["ID"];
                            R["NAME"] = GT.Rows[0]["NAME"];
                            R["BATCH"] = GT.Rows[0]["DEFBATCH"];

                            string Serial = ((string)R["SERIAL"]).Trim().ToUpper();

                            Command.CommandText = "SELECT * FROM PELRINEX.ITEM WHERE CODE = @SERIAL AND GOODS = @GOODS;";
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@SERIAL", Serial);
                            Command.Parameters.AddWithValue("@GOODS", (int)R["GOODS"]);

                            DataTable IT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                            // ICON is set to "Y" only when exactly one ITEM row matches both the
                            // serial and the goods ID.
                            if (IT.Rows.Count == 1)
                            {
                                R["ITEM"] = IT.Rows[0]["ID"];
                                R["INAME"] = IT.Rows[0]["NAME"];

                                R["ICON"] = "Y";
                            }
                            else
                            {
                                // A missing serial does not clear Done. It only steers the result
                                // toward AButton, so AddItemAsync can create the item.
                                Present = false;
                                R["MESSAGE"] = "Serial Number : " + Serial + " is not present";
                            }

                            // Checked after the serial lookup, so this message replaces any "not
                            // present" message on the same row.
                            if ((int)R["BATCH"] == 0)
                            {
                                Done = false;
                                R["MESSAGE"] = "Item with code " + Code + " may be invalid !";
                            }
                        }
                        else
                        {
                            Done = false;
                            R["MESSAGE"] = "Item with code " + Code + " is not enabled for Serial Numbers";
                        }
                    }
                    else
                    {
                        Done = false;
                        R["MESSAGE"] = "Item with code " + Code + " is not present";
                    }
                }
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait(true);

                SerialGrid.Reset();

                FButton.IsEnabled = true;
                VButton.IsEnabled = true;

                if (Done)
                {
                    if (!Present)
                    {
                        AButton.IsEnabled = true;
                    }
                    else
                    {
                        IButton.IsEnabled = true;
                    }
                }
            }

            PushFocus();
            return Done;
        }

        private async Task<bool> AddItemAsync()
        {
            bool Done = true;
            int Counter = 0;

            SqlConnection Connection = null;

            StartWait();
            // Disables the whole window while inserts run, so no other step can change T at the
            // same time.
            this.IsEnabled = false;

            try
            {
                string Sql = "EXEC PELRINEX.NEWEDITITEM @OPERATOR, @SESSION, @GOODS, @ID, @NAME, @CODE, @MANDATE, @EXPDATE, @DOCUMENT, @DESCRIPTION, @UDESCRIPTION, @PICTURE, @ACTIVE, @NID OUTPUT; ";

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.CommandTimeout = 0;

                foreach (DataRow R in T.Rows)
                {
                    if((int)R["ITEM"] == 0)
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);

                        Command.Parameters.AddWithValue("@GOODS", (int)R["GOODS"]);
                        Command.Parameters.AddWithValue("@ID", 0);
                        Command.Parameters.AddWithValue("@NAME", (string)R["SERIAL"]);
                        Command.Parameters.AddWithValue("@CODE", (string)R["SERIAL"]);

                        // DBNull here comes from an empty or missing date in the CSV. It is passed
                        // through so the procedure receives a SQL NULL.
                        if (R["MANDATE"] != DBNull.Value)
                        {
                            Command.Parameters.AddWithValue("@MANDATE", R["MANDATE"]);
                        }
                        else
                        {
                            Command.Parameters.AddWithValue("@MANDATE", DBNull.Value);
                        }

                        if (R["EXPDATE"] != DBNull.Value)
                        {
                            Command.Parameters.AddWithValue("@EXPDATE", R["EXPDATE"]);
                        }
                        else
                        {
                            Command.Parameters.AddWithValue("@EXPDATE", DBNull.Value);
                        }

                        Command.Parameters.AddWithValue("@DOCUMENT", (string)R["DOCUMENT"]);
                        Command.Parameters.AddWithValue("@DESCRIPTION", "");
                        Command.Parameters.AddWithValue("@UDESCRIPTION", "");
                        Command.Parameters.AddWithValue("@PICTURE", "");
                        Command.Parameters.AddWithValue("@ACTIVE", "Y");

                        // Added again after each Clear, because the output parameter must exist on
                        // every execution.
                        Command.Parameters.Add("@NID", SqlDbType.Int);
                        Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                        try
                        {
                            Command.ExecuteNonQuery();
                            // Storing the new ID means a second AddItemAsync skips this row. INAME
                            // is set to the serial, which is the name just given to the item.
                            R["ITEM"] = (int)Command.Parameters["@NID"].Value;
                            R["INAME"] = R["SERIAL"];
                            Counter++;
                        }
                        catch (Exception)
                        {
                            Done = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait(true);
                this.IsEnabled = true;
                SerialGrid.Reset();
            }

            string Message = Counter.ToString() + " Serial Number(s) added." + "\n" + "Add Serial Numbers " + (Done ? "succeeded !" : "failed !");
            if(Done)
            {
                // ICON and the button states change only when ValidateAsync runs again, so the
                // user is told to validate once more.
                Message += "\n\n" + "Click on Validate Data again to confirm.";
            }
            AlertBox.MessageBoxEx(Message, Title, MessageBoxButton.OK, Done ? MessageBoxImage.Information : MessageBoxImage.Warning);

            return Done;
        }

        private void Add_Item(object sender, RoutedEventArgs e)
        {
            // Not awaited. AddItemAsync reports its outcome in its own message box.
            AddItemAsync();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            ImportSerialAsync();
        }

        /// <summary>
        /// Every row in T becomes one AddItem call with its GOODS, BATCH, ITEM and INAME values,
        /// and the remaining arguments are fixed. This is reached through IButton, which
        /// ValidateAsync enables only when every row has an ITEM.
        /// </summary>
        private async Task<bool> ImportSerialAsync()
        {
            bool Done = false;

            StartWait();
            this.IsEnabled = false;

            try
            {
                GenBoxImport IM = new GenBoxImport(G, false, false);

                foreach (DataRow R in T.Rows)
                {
                    IM.AddItem((int)R["GOODS"], (int)R["BATCH"], 1, 0, "N", "N", 0, 0, (int)R["ITEM"], (string)R["INAME"]);
                }

                Done = await IM.ImportAsync(false, 0, false, false);
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                StopWait(true);
                this.IsEnabled = true;
            }

            // On success the window closes. On failure it stays open and the grid is refreshed, so
            // the user can correct the data and try again.
            if (Done)
            {
                this.Close();
            }
            else
            {
                SerialGrid.Reset();
            }

            return Done;
        }
    }
}
