/*
 * Loads a CSV of item codes and serial numbers into the shared table T, checks each row against
 * the database, can create serial numbers that are missing, and passes the rows to GenBoxImport.
 * The buttons enforce the order: choosing a file enables only Validate Data. A validation that
 * finds every serial enables Import. One that finds all items but not every serial enables Add
 * Serial Numbers, after which Validate must run again. T is the single store that every step reads
 * and fills, and the grid shows it directly. Long steps run async and show a wait indicator.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Threading.Tasks;
using Dorleno.Documents;
using Microsoft.Data.SqlClient;

namespace Dorleno.Imports
{
    /// <summary>
    /// Interaction logic for SerialImport.xaml
    /// </summary>
    public partial class SerialImport : Window
    {
        /// <summary>
        /// Running row number handed out by GetNewRow. ReadData resets it to 0, so each file
        /// numbers its rows from 1.
        /// </summary>
        private int SNO = 0;

        /// <summary>
        /// Set by IsSerialPresent to the 1-based position in T of the earlier matching row, or 0
        /// when none matches. ReadData reads it right after the call to build its message.
        /// </summary>
        private int Repeat;

        private string FileName { get; set; }

        /// <summary>
        /// Header names accepted in the CSV, compared after trimming and upper-casing. Any other
        /// header name rejects the whole file.
        /// </summary>
        private List<string> ValidColumns = new List<string> { "CODE", "SERIAL", "MANDATE", "EXPDATE", "DOCUMENT" };

        /// <summary>
        /// Target handed to GenBoxImport when importing. Nothing in this class assigns it.
        /// </summary>
        public GenBox G;

        /// <summary>
        /// Shared working table: ReadData fills it, ValidateAsync and AddItemAsync enrich it,
        /// ImportSerialAsync reads it, and SerialGrid displays it.
        /// </summary>
        private DataTable T;

        public SerialImport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hides the wait icon and shows the column hint without stopping an animation,
                // since none has been started yet.
                StopWait(false);
                // BuildTable must run before StartGrid, because StartGrid binds the grid to T.
                this.BuildTable();
                this.StartGrid();
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, this.Title);
            }
            this.PushFocus();
        }

        /// <summary>
        /// Only CODE, SERIAL, MANDATE, EXPDATE and DOCUMENT come from the file. NAME, GOODS, BATCH,
        /// ITEM, INAME, MESSAGE and ICON are filled during validation and adding. The two dates are
        /// DateTime columns so they can stay DBNull when absent.
        /// </summary>
        public void BuildTable()
        {
            this.T = new DataTable();
            this.T.TableName = "IMPORT";
            DataColumn A = new DataColumn("SNO", typeof(int));
            this.T.Columns.Add(A);
            A= new DataColumn("CODE", typeof(string));
            this.T.Columns.Add(A);
            A = new DataColumn("NAME", typeof(string));
            this.T.Columns.Add(A);
            A = new DataColumn("SERIAL", typeof(string));
            this.T.Columns.Add(A);
            A = new DataColumn("MANDATE", typeof(DateTime));
            this.T.Columns.Add(A);
            A = new DataColumn("EXPDATE", typeof(DateTime));
            this.T.Columns.Add(A);
            A = new DataColumn("DOCUMENT", typeof(string));
            this.T.Columns.Add(A);
            A = new DataColumn("GOODS", typeof(int));
            this.T.Columns.Add(A);
            A = new DataColumn("BATCH", typeof(int));
            this.T.Columns.Add(A);
            A = new DataColumn("ITEM", typeof(int));
            this.T.Columns.Add(A);
            A = new DataColumn("INAME", typeof(string));
            this.T.Columns.Add(A);
            A = new DataColumn("MESSAGE", typeof(string));
            this.T.Columns.Add(A);
            A = new DataColumn("ICON", typeof(string));
            this.T.Columns.Add(A);
        }

        /// <summary>
        /// Adds the row to T at once, with defaults in every string and int column, so later casts
        /// such as (string)R["CODE"] or (int)R["ITEM"] never meet DBNull. Only MANDATE and EXPDATE
        /// stay DBNull until a value is parsed. Because the row is in T before its fields are set,
        /// IsSerialPresent sees it with an empty SERIAL, which never matches.
        /// </summary>
        public DataRow GetNewRow()
        {
            this.SNO++;
            DataRow R = this.T.NewRow();
            R["SNO"] = this.SNO;
            R["CODE"] = "";
            R["NAME"] = "";
            R["SERIAL"] = "";
            R["DOCUMENT"] = "";
            R["GOODS"] = 0;
            R["BATCH"] = 0;
            R["ITEM"] = 0;
            R["INAME"] = "";
            R["MESSAGE"] = "";
            R["ICON"] = "N";
            this.T.Rows.Add(R);
            return R;
        }
        private void Select_File(object sender, RoutedEventArgs e)
        {
            try
            {
                string FileName = Utility.FileExplorer(this, true, "CSV");
                if (!string.IsNullOrEmpty(FileName))
                {
                    // All action buttons are turned off so no step can run on old or half-read
                    // rows. ReadFileAsync turns on only Validate, and only after a good read.
                    this.VButton.IsEnabled = false;
                    this.AButton.IsEnabled = false;
                    this.IButton.IsEnabled = false;
                    this.ImportFile.Text = FileName;
                    // The local FileName hides the property. ReadData opens the property, so this
                    // assignment is required.
                    this.FileName = FileName;
                    T.Rows.Clear();
                    this.SerialGrid.Reset();
                    // Not awaited, so the UI stays responsive. ReadFileAsync catches and shows its
                    // own errors.
                    _ = this.ReadFileAsync();
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
        }

        /// <summary>
        /// Runs ReadData on a thread-pool thread. The result is ReadData's success flag.
        /// </summary>
        public Task<bool> ReadDataAsync()
        {
            return Task.Run(() =>
            {
                return this.ReadData();
            });
        }

        /// <summary>
        /// Always paired with StopWait in a finally block, so the indicator cannot stay on after an
        /// error.
        /// </summary>
        private void StartWait()
        {
            this.Wait.Visibility = Visibility.Visible;
            this.Wait.StartWait();
            this.Message.Text = "Processing.Please wait . . .";
        }

        private void StopWait(bool StopAnimation = true)
        {
            if (StopAnimation)
            {
                this.Wait.StopWait();
            }
            this.Wait.Visibility = Visibility.Hidden;
            // Putting back the column hint replaces the "Processing" text that StartWait showed.
            this.Message.Text = "Mandatory Columns : CODE, SERIAL Optional Columns : MANDATE, EXPDATE, DOCUMENT";
        }

        /// <summary>
        /// The finally block always stops the wait indicator and refreshes the grid. Validate is
        /// enabled only when the read succeeded and produced at least one row. Add and Import
        /// remain off until a validation run decides.
        /// </summary>
        public async Task<bool> ReadFileAsync()
        {
            bool Done = false;
            try
            {
                this.FButton.IsEnabled = false;
                this.StartWait();
                Done = await this.ReadDataAsync();
            }
            catch (Exception E)
            {
                Done = false;
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                this.StopWait(true);
                this.SerialGrid.Reset();
                this.FButton.IsEnabled = true;
                if (Done && this.T.Rows.Count > 0)
                {
                    this.VButton.IsEnabled = true;
                }
            }
            return Done;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) => this.Close();

        private void Close_Click(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>
        /// Checks the header, then each data line in order. The first problem throws, is shown to
        /// the user, and makes the method return false. Rows added before the failure stay in T,
        /// but Validate stays disabled for them.
        /// </summary>
        public bool ReadData()
        {
            bool Done = false;
            this.T.Rows.Clear();
            this.SNO = 0;
            List<string> Columns = new List<string>();
            try
            {
                if (!File.Exists(this.FileName))
                {
                    throw new DorlenoException("File\n" +  this.FileName +
                        "\ndoes not exist !");
                }
                string[] Lines = File.ReadAllLines(this.FileName);
                // A file with only a header, or with nothing in it, fails here.
                if (Lines.Length <= 1)
                {
                    throw new DorlenoException("No Data !");
                }
                char[] Comma = new char[] { ',' };
                // Splits on every comma with no handling of quotes. A value containing a comma
                // therefore adds a field and fails the field-count check below.
                string[] Values = Lines[0].Split(Comma);
                for (int I = 0; I < Values.Length; I++)
                {
                    // For example, " code " becomes "CODE". An empty name, such as one produced by
                    // a trailing comma, is rejected as invalid.
                    string One = Values[I].Trim().ToUpper();
                    if (this.ValidColumns.Contains(One))
                    {
                        if (!Columns.Contains(One))
                        {
                            Columns.Add(One);
                        }
                        else
                        {
                            throw new DorlenoException(One + "\nColumn is repeated !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException(One + "\nInvalid column name !");
                    }
                }

                if (Columns.Count == 0)
                {
                    throw new DorlenoException("No valid column !");
                }

                // CODE and SERIAL may appear in any order. The position of each name in Columns
                // tells which field J of a data line belongs to it.
                if (!Columns.Contains("CODE") || !Columns.Contains("SERIAL"))
                {
                    throw new DorlenoException("Mandatory column(s) missing !");
                }

                for (int I = 1; I < Lines.Length; I++)
                {
                    string Line = Lines[I].Trim();
                    if (!string.IsNullOrEmpty(Line))
                    {
                        Values = Line.Split(Comma);
                        // Every non-blank line must have exactly as many fields as the header.
                        if (Values.Length != Columns.Count)
                        {
                            throw new DorlenoException("Line : " + I.ToString() + "\nMissing or excess column(s) !");
                        }
                        DataRow R = this.GetNewRow();
                        for (int J = 0; J < Columns.Count; J++)
                        {
                            string Value = Values[J].Trim();
                            string Column = Columns[J];
                            switch (Column)
                            {
                                case "CODE":
                                    Value = (Utility.GetValidatedSQLText(Value)).Trim();
                                    // After GetValidatedSQLText and trimming, CODE must be 1 to 20
                                    // characters long.
                                    if (Value.Length <= 0)
                                    {
                                        throw new DorlenoException("Line : " + I.ToString() + "\nCODE is empty !");
                                    }
                                    else if (Value.Length > 20)
                                    {
                                        throw new DorlenoException("Line : " + I.ToString() + "\n" + Value + "\nCode is more than 20 characters !");
                                    }
                                    else
                                    {
                                        R["CODE"] = Value;
                                    }
                                    break;
                                // The repeat check uses R["CODE"] as set so far. If CODE comes
                                // before SERIAL in the header, it holds this line's code. If
                                // SERIAL comes first, it is still "", so any earlier row with the
                                // same serial counts as a repeat whatever its code.
                                case "SERIAL":
                                    Value = (Utility.GetValidatedSQLText(Value)).Trim();
                                    if (Value.Length <= 0)
                                    {
                                        throw new DorlenoException("Line : " + I.ToString() + "\nSERIAL is empty !");
                                    }
                                    else if (Value.Length > 30)
                                    {
                                        throw new DorlenoException("Line : " + I.ToString() + "\n" + Value + "\nSerial Number is more than 30 characters !");
                                    }
                                    else if (this.IsSerialPresent((string)R["CODE"], Value))
                                    {
                                        // Repeat is a position in T, so it equals the earlier
                                        // row's SNO rather than its line in the file.
                                        throw new DorlenoException("Line : " + I.ToString() + "\n" + Value + "\nThis Serial Number is repeated !\n" +
                                            "(Line : " + this.Repeat.ToString() + ")");
                                    }
                                    else 
                                    {
                                        R["SERIAL"] = Value;
                                    }
                                    break;

                                case "DOCUMENT":
                                    Value = (Utility.GetValidatedSQLText(Value)).Trim();
                                    // DOCUMENT is optional. Empty leaves the "" default, and the
                                    // limit is 100 characters.
                                    if (Value.Length > 0)
                                    {
                                        if (Value.Length > 100)
                                        {
                                            throw new DorlenoException("Line : " + I.ToString() + "\n" + Value + "\nDocument is more than 100 characters !");
                                        }
                                        else
                                        {
                                            R["DOCUMENT"] = Value;
                                        }
                                    }
                                    break;

                                case "MANDATE":
                                    Value = Value.Trim();
                                    if (Value.Length > 0)
                                    {
                                        // DateTime.TryParse uses the current culture's formats. An
                                        // empty field leaves the column DBNull.
                                        if (DateTime.TryParse(Value, out DateTime Mandate))
                                        {
                                            R["MANDATE"] = Mandate;
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Line : " + I.ToString() + "\n" + Value + "\nMANDATE is in invalid format !");

                                        }
                                    }
                                    break;

                                case "EXPDATE":
                                    Value = Value.Trim();
                                    if (Value.Length > 0)
                                    {
                                        if (DateTime.TryParse(Value, out DateTime Exp))
                                        {
                                            R["EXPDATE"] = Exp;
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Line : " + I.ToString() + "\n" + Value + "\nEXPDATE is in invalid format !");
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
                // True only when every non-blank line parsed without an exception.
                Done = true;
            }
            catch (Exception E)
            {
                Done = false;
                ExceptionMessage.ShowError(E, "Error");
            }
            return Done;
        }

        /// <summary>
        /// Case-insensitive scan of T. Returns true when an earlier row has the same serial and
        /// either the same code or, when Code is empty, any code. Example: with row 1 holding A1
        /// and S9, checking B2 with s9 gives false, and checking A1 with s9 gives true and sets
        /// Repeat to 1. An empty serial always gives false.
        /// </summary>
        public bool IsSerialPresent(string Code, string Serial)
        {
            bool Done = false;
            this.Repeat = 0;
            Code = Code.Trim().ToUpper();
            // Serial is not trimmed here. ReadData passes an already trimmed value.
            Serial = Serial.ToUpper();
            if (!string.IsNullOrEmpty(Serial))
            {
                for (int I = 0; I < this.T.Rows.Count; I++)
                {
                    DataRow R = this.T.Rows[I];
                    string S = ((string)R["SERIAL"]).Trim().ToUpper();
                    if (S == Serial)
                    {
                        string C = ((string)R["CODE"]).Trim().ToUpper();
                        if (string.IsNullOrEmpty(Code))
                        {
                            Done = true;
                            this.Repeat = I + 1;
                            break;
                        }
                        else if (C == Code)
                        {
                            Done = true;
                            this.Repeat = I + 1;
                            break;
                        }
                    }
                }
            }
            return Done;
        }

        /// <summary>
        /// Defines the visible columns, each bound to a T column through FieldName. GOODS, BATCH,
        /// ITEM and INAME are not shown. Must run after BuildTable, because the last step wraps T
        /// in a BrowseTable.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, this.SerialGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "No.";
            Column.ToolTip = "Serial Number";
            Column.FieldName = "SNO";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.SerialGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.SerialGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.ToolTip = "Item Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            this.SerialGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.SerialGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.ToolTip = "Item Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            this.SerialGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.SerialGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Serial Number";
            Column.Footer = "";
            Column.FieldName = "SERIAL";
            this.SerialGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.SerialGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Expiry";
            Column.ToolTip = "Date of Expiry";
            Column.Footer = "";
            Column.FieldName = "EXPDATE";
            // MonthYear and YearMonth settings show only month and year. Any other setting uses
            // the country's date format.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    Column.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    Column.FormatString = "yyyy-MM";
                    break;
                default:
                    Column.FormatString = Settings.Country.DateFormat;
                    break;
            }
            this.SerialGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.SerialGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "M. Date";
            Column.ToolTip = "Date of Manufacture";
            Column.Footer = "";
            Column.FieldName = "MANDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    Column.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    Column.FormatString = "yyyy-MM";
                    break;
                default:
                    Column.FormatString = Settings.Country.DateFormat;
                    break;
            }
            this.SerialGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.SerialGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Document";
            Column.ToolTip = "Document Details";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            this.SerialGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, this.SerialGrid);
            Column.Header = "R";
            Column.ToolTip = "Ready to Import";
            Column.Footer = "";
            Column.FieldName = "ICON";
            // ICON "Y" shows as checked. The "N" default, or any other value, shows unchecked.
            // ValidateAsync sets "Y" once the serial is found.
            Column.GetBool = (R) =>
            {
                return R == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.SerialGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.SerialGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Error Message";
            Column.ToolTip = "";
            Column.Footer = "";
            Column.FieldName = "MESSAGE";
            Column.FillGrid = true;
            this.SerialGrid.Columns.Add(Column);

            // The grid reads T directly, which is why every step that changes T calls
            // SerialGrid.Reset afterwards.
            this.SerialGrid.BrowseData = new BrowseTable(this.SerialGrid, this.T);
            this.SerialGrid.Start();
        }

        private void PushFocus()
        {
            this.SerialGrid.Focus();
        }

        private void Validate_Data(object sender, RoutedEventArgs e)
        {
            _ = this.ValidateAsync();
        }

        /// <summary>
        /// Tracks two flags. Done turns false when an item code is missing, duplicated, not
        /// serial-enabled or has a zero default batch, or when an exception occurs. Present turns
        /// false when a serial number is not in ITEM. The finally block uses them to choose which
        /// of Add or Import to enable.
        /// </summary>
        public async Task<bool> ValidateAsync()
        {
            bool Done = true;
            bool Present = true;
            this.FButton.IsEnabled = false;
            this.VButton.IsEnabled = false;
            this.AButton.IsEnabled = false;
            this.IButton.IsEnabled = false;
            this.StartWait();
            SqlConnection Connection = null;
            try
            {
                // Clears every derived column first, so a second run after Add starts clean and no
                // stale ITEM id or message survives.
                foreach (DataRow R in this.T.Rows)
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
                SqlCommand Command = new SqlCommand("", Connection);
                // A CommandTimeout of 0 removes the time limit in SqlClient. One command is reused
                // for every query, with its parameters cleared before each.
                Command.CommandTimeout = 0;
                foreach (DataRow R in this.T.Rows)
                {
                    string Code = ((string)R["CODE"]).Trim().ToUpper();
                    Command.CommandText = "SELECT * FROM ONEX.GOODS WHERE CODE = @CODE";
                    Command.Parameters.Clear();
                    Command.Parameters.AddWithValue("@CODE", Code);
                    SqlDataAdapter A = new SqlDataAdapter(Command);
                    // This local T hides the field and holds the GOODS query result.
                    DataTable T = await AsyncSQL.GetTable(A);
                    // Exactly one matching goods row is required. Zero or several both report the
                    // item as not present.
                    if (T.Rows.Count == 1)
                    {
                        // Only goods whose ITEM flag is "Y" can carry serial numbers.
                        if ((string)T.Rows[0]["ITEM"] == "Y")
                        {
                            R["GOODS"] = T.Rows[0]["ID"];
                            R["NAME"] = T.Rows[0]["NAME"];
                            R["BATCH"] = T.Rows[0]["DEFBATCH"];
                            string Serial = ((string)R["SERIAL"]).Trim().ToUpper();
                            Command.CommandText = "SELECT * FROM ONEX.ITEM WHERE CODE = @CODE AND GOODS = @GOODS;";
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@CODE", Serial);
                            Command.Parameters.AddWithValue("@GOODS", (int)R["GOODS"]);
                            A = new SqlDataAdapter(Command);
                            DataTable I = await AsyncSQL.GetTable(A);
                            // A missing serial does not clear Done, because Add Serial Numbers can
                            // create it. It only clears Present.
                            if (I.Rows.Count == 1)
                            {
                                R["ITEM"] = I.Rows[0]["ID"];
                                R["INAME"] = I.Rows[0]["NAME"];
                                R["ICON"] = "Y";
                            }
                            else
                            {
                                Present = false;
                                R["MESSAGE"] = "Serial Number : " + Serial + " is not present";
                            }
                            // This check runs after the serial lookup, so its message overwrites a
                            // serial-missing message. A zero batch blocks both Add and Import.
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
            catch (Exception E)
            {
                // Rows checked before the exception keep their filled values. Rows after it keep
                // the reset values.
                Done = false;
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                this.StopWait(true);
                this.SerialGrid.Reset();
                this.FButton.IsEnabled = true;
                this.VButton.IsEnabled = true;
                // Example: three rows with valid items and one missing serial give Done true and
                // Present false, so only Add is enabled. With all three serials found, only Import
                // is enabled. Any Done failure enables neither.
                if (Done)
                {
                    if (!Present)
                    {
                        this.AButton.IsEnabled = true;
                    }
                    else
                    {
                        this.IButton.IsEnabled = true;
                    }
                }
            }
            this.PushFocus();
            return Done;
        }

        /// <summary>
        /// Creates a serial number for each row whose ITEM is still 0. It relies on ValidateAsync
        /// having filled GOODS, and the whole window is disabled while it runs.
        /// </summary>
        private async Task<bool> AddItemAsync()
        {
            bool Done = true;
            int Counter = 0;
            SqlConnection Connection = null;
            this.StartWait();
            this.IsEnabled = false;
            try
            {
                // The procedure is called with @ID 0, and the new record's id comes back through
                // the @NID output parameter.
                string Sql = "EXEC ONEX.NEWEDITITEM @OPERATOR, @SESSION, @GOODS, @ID, @NAME, @CODE, @MANDATE, @EXPDATE, @DOCUMENT, @DESCRIPTION, @UDESCRIPTION, @PICTURE, @ACTIVE, @NID OUTPUT; ";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand C = new SqlCommand(Sql, Connection);
                C.CommandTimeout = 0;
                foreach (DataRow R in this.T.Rows)
                {
                    // Rows that already have an ITEM id are skipped, so running this again touches
                    // only those still missing.
                    if ((int)R["ITEM"] == 0)
                    {
                        C.Parameters.Clear();
                        C.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        C.Parameters.AddWithValue("@SESSION", Settings.Session);
                        C.Parameters.AddWithValue("@GOODS", (int)R["GOODS"]);
                        C.Parameters.AddWithValue("@ID", 0);
                        // The serial text is used as both the new record's name and its code.
                        C.Parameters.AddWithValue("@NAME", (string)R["SERIAL"]);
                        C.Parameters.AddWithValue("@CODE", (string)R["SERIAL"]);
                        // An empty date goes as DBNull.Value, which SqlClient sends as SQL NULL.
                        if (R["MANDATE"] != DBNull.Value)
                        {
                            C.Parameters.AddWithValue("@MANDATE", R["MANDATE"]);
                        }
                        else
                        {
                            C.Parameters.AddWithValue("@MANDATE", DBNull.Value);
                        }
                        if (R["EXPDATE"] != DBNull.Value)
                        {
                            C.Parameters.AddWithValue("@EXPDATE", R["EXPDATE"]);
                        }
                        else
                        {
                            C.Parameters.AddWithValue("@EXPDATE", DBNull.Value);
                        }
                        C.Parameters.AddWithValue("@DOCUMENT", (string)R["DOCUMENT"]);
                        C.Parameters.AddWithValue("@DESCRIPTION", "");
                        C.Parameters.AddWithValue("@UDESCRIPTION", "");
                        C.Parameters.AddWithValue("@PICTURE", "");
                        C.Parameters.AddWithValue("@ACTIVE", "Y");
                        // The output parameter must be added again on every row, because
                        // Parameters.Clear removed it.
                        C.Parameters.Add("@NID", SqlDbType.Int);
                        C.Parameters["@NID"].Direction = ParameterDirection.Output;
                        // A failing row is not reported on its own. Done turns false, the loop
                        // goes on, and the row keeps ITEM 0 so a later Add retries it. Counter
                        // counts only rows that succeeded.
                        try
                        {
                            C.ExecuteNonQuery();
                            R["ITEM"] = (int)C.Parameters["@NID"].Value;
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
            catch (Exception E)
            {
                Done = false;
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                this.StopWait(true);
                this.IsEnabled = true;
                this.SerialGrid.Reset();
            }
            // Example: five missing serials with four created and one failed give "4 Serial
            // Number(s) added." followed by "Add Serial Numbers failed !".
            string Message = Counter.ToString() + " Serial Number(s) added.\n" +
                "Add Serial Numbers " + (Done ? "succeeded !" : "failed !");
            // Button states are not changed here. Import is enabled only after another validation
            // finds every serial.
            if (Done)
            {
                Message = Message + "\n\nClick on Validate Data again to confirm.";
            }
            AlertBox.MessageBoxEx(Message, this.Title,
                MessageBoxButton.OK, Done ? MessageBoxImage.Information : MessageBoxImage.Warning, false);
            return Done;
        }

        private void Add_Item(object sender, RoutedEventArgs e)
        {
            _ = this.AddItemAsync();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            _ = this.ImportSerialAsync();
        }

        /// <summary>
        /// Adds one GenBoxImport entry per row, carrying its goods, batch, item id and item name,
        /// then runs the import. On success the window closes. Otherwise the grid is refreshed and
        /// the window stays open for another try.
        /// </summary>
        private async Task<bool> ImportSerialAsync()
        {
            bool Done = false;
            this.StartWait();
            this.IsEnabled = false;
            try
            {
                GenBoxImport Imp = new GenBoxImport(this.G, false, false);
                foreach (DataRow R in this.T.Rows)
                {
                    // No per-row check is made here. Import is enabled only after a validation
                    // that cleared Done of all failures and found every serial, so each row has
                    // GOODS, BATCH and ITEM filled.
                    Imp.AddItem((int)R["GOODS"], (int)R["BATCH"], 1, 0, "N", "N", 0, 0, (int)R["ITEM"], (string)R["INAME"]);
                }
                Done = await Imp.ImportAsync(false, 0, false, false);
            }
            catch (Exception E)
            {
                Done = false;
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                this.StopWait(true);
                this.IsEnabled = true;
            }
            if (Done)
            {
                this.Close();
            }
            else
            {
                this.SerialGrid.Reset();
            }
            return Done;
        }
    }
}
