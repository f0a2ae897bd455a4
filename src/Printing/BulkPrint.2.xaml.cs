/*
 * Lets the user list inventory documents for a period, tick some of them and print each ticked one
 * with a chosen form. On load it fills the form list, builds the in-memory DataTable T and starts
 * a grid that reads T. The query, the selection keys, the select-all buttons and printing all
 * share T, so BuildTable must run before StartGrid and before any refresh. Print sends each row
 * with SELECTED = Y to DocumentUtility.DirectPrint, then records it through ONEX.SETPRINTED. Both
 * flags are kept as the strings Y and N.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for BulkPrint.xaml
    /// </summary>
    public partial class BulkPrint : Window
    {
        /// <summary>
        /// Rows shown in BulkPrintGrid; its columns come from BuildTable and its rows from
        /// GetTransAsync.
        /// </summary>
        DataTable T;

        /// <summary>
        /// ID of the form to preselect in Forms; it stays 0 unless Settings.PrintForm is positive.
        /// </summary>
        public int PrintForm;
        public List<PrintForm> PrintForms;

        public BulkPrint()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Order matters: BuildTable creates T, which StartGrid then hands to the grid.
                PrintForms = new List<PrintForm>();
                AddForms();
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        public void AddForms()
        {
            // Index defaults to 0, so the first qualifying form is chosen when none matches
            // PrintForm. i counts only qualifying forms, so Index is a position in
            // this.PrintForms. For example, if forms with IDs 3, 5 and 8 qualify and PrintForm is
            // 5, Index ends at 1.
            int Index = 0;
            int i = -1;
            if (Settings.PrintForm > 0)
            {
                PrintForm = (int)Settings.PrintForm;
            }
            foreach (PrintForm PF in GeneralLists.PrintForms)
            {
                if ((PF.Report == "D") && (PF.Document == TransactionDocument.Inventory))
                {
                    this.PrintForms.Add(PF);
                    i++;
                    if (PF.ID == PrintForm)
                    {
                        Index = i;
                    }
                }
            }
            Forms.ItemsSource = this.PrintForms;
            // The Print button is enabled here only when at least one form qualifies.
            if (this.PrintForms.Count > 0)
            {
                Forms.SelectedIndex = Index;
                PrintButton.IsEnabled = true;
            }
        }

        public bool IsGraphical()
        {
            // Returns true only when the selected form's Type is G.
            PrintForm P = (PrintForm)Forms.SelectedItem;
            if (P.Type == "G") return true;
            return false;
        }

        void BuildTable()
        {
            // Column names match the aliases in the GetTransAsync query and the FieldName values
            // in StartGrid. SNO is only a display counter, while ID is what printing and viewing
            // use.
            T = new DataTable();
            DataColumn Column;

            Column = new DataColumn("SNO", typeof(Int32));
            T.Columns.Add(Column);

            Column = new DataColumn("ID", typeof(Int32));
            T.Columns.Add(Column);

            Column = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(Column);

            Column = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("SELECTED", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("PRINTED", typeof(string));
            T.Columns.Add(Column);
        }

        /// <summary>
        /// Disables the whole window and shows a wait cursor; both callers pair it with StopWait in
        /// a finally block, so the window is re-enabled after an error.
        /// </summary>
        public void StartWait()
        {
            Message.Text = "Processing. Please wait . . .";
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            // Clears Message, so anything meant to stay visible, such as the printed count, must
            // be written after this call.
            Message.Text = "";
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        public void PushFocus()
        {
            BulkPrintGrid.Focus();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, this.BulkPrintGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "No."; Column.ToolTip = "Serial Number"; Column.FieldName = "SNO";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.BulkPrintGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.BulkPrintGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date"; Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            this.BulkPrintGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.BulkPrintGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number"; Column.Footer = "";
            Column.FieldName = "NUMBER";
            this.BulkPrintGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.BulkPrintGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars"; Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            this.BulkPrintGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.BulkPrintGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount"; Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.BulkPrintGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, this.BulkPrintGrid);
            Column.Header = "S"; Column.Footer = ""; Column.ToolTip = "Selected"; Column.FieldName = "SELECTED";
            Column.HorizontalContentAlignment = HorizontalAlignment.Left;
            // Y maps to a ticked box; every other value, including N, maps to an empty one.
            Column.GetBool = (string t) =>
            {
                if (t == "Y") return true;
                return false;
            };
            // With mouse clicks off, SELECTED is changed through GridProcessKey and the Sel and
            // Unsel buttons.
            Column.AllowMouseClick = false;
            this.BulkPrintGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, this.BulkPrintGrid);
            Column.Header = "P"; Column.Footer = ""; Column.ToolTip = "Printed"; Column.FieldName = "PRINTED";
            Column.HorizontalContentAlignment = HorizontalAlignment.Left;
            Column.GetBool = (string t) =>
            {
                if (t == "Y") return true;
                return false;
            };
            // PRINTED has no key handling, so only a successful SetPrinted in Print_Click sets it.
            Column.AllowMouseClick = false;
            this.BulkPrintGrid.Columns.Add(Column);

            // The grid reads T directly, so changes to T's rows show after RefreshGrid or Reset.
            this.BulkPrintGrid.BrowseData = new BrowseTable(this.BulkPrintGrid, T);

            this.BulkPrintGrid.ProcessKey = GridProcessKey;
            this.BulkPrintGrid.Start();
        }

        public bool GridProcessKey(DGrid grid, Key key)
        {
            bool Handled = false;
            DGridColumn Column = grid.ActiveColumns[grid.CurrentColumn];

            DataRow R = grid.GetCurrentDataRow();

            try
            {
                bool EditKey = DGrid.IsEditKey(key);
                // While F9 or F10 is held, a key no longer counts as an edit key, so it cannot
                // toggle the flag.
                if (Keyboard.IsKeyDown(Key.F9) || Keyboard.IsKeyDown(Key.F10)) EditKey = false;
                if (EditKey || key == Key.Enter)
                {
                    if (Column.FieldName == "SELECTED")
                    {
                        // Enter always toggles SELECTED on this column; Space does so only when
                        // DGrid.IsEditKey accepts it. A row with N becomes Y, and a second press
                        // returns it to N.
                        if (key == Key.Enter || key == Key.Space)
                        {
                            R["SELECTED"] = ((string)R["SELECTED"] == "Y" ? "N" : "Y");
                            Handled = true;
                        }
                    }
                }

                // Enter is reported as handled on every column, not only on SELECTED.
                if (key == Key.Enter)
                {
                    Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            // Redraws after every key, including keys that changed nothing or threw.
            grid.RefreshGrid();
            return Handled;
        }

        public async Task<bool> GetTransAsync()
        {
            bool OK = false;
            // GetJustDate drops the time of day, so both bounds compare as whole dates.
            DateTime StartDate = From.Date.Value.GetJustDate();
            DateTime EndDate = To.Date.Value.GetJustDate();

            SqlConnection Connection = null;

            StartWait();

            // Rows are cleared before validation, so a rejected period or a failed query leaves
            // the grid empty.
            T.Rows.Clear();

            try
            {
                // The period must be in order and lie within Settings.StartAllDate to
                // Settings.EndAllDate; otherwise the catch below shows the error and OK stays
                // false.
                if ((StartDate > EndDate) || (StartDate < Settings.StartAllDate) || (EndDate > Settings.EndAllDate))
                {
                    throw new DorlenoException("Invalid period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection)
                {
                    CommandTimeout = 0
                };
                
                // SELECTED starts as N on every row. SNO is first copied from ID only to give the
                // column a value until the loop below renumbers it.
                string sql = "SELECT ID AS SNO, ID, DATE, NUMBER, ONEX.GETACCOUNT(ACCOUNT) AS NAME, AMOUNT, 'N' AS SELECTED, PRINTED FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 7 "
                    + " AND LOCATION = @LOCATION AND DATE >= @FROM AND DATE <= @TO";
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);

                // Each of the four filters is added only when its picker holds an ID above 0, so 0
                // means no filter; every value goes in as a parameter.
                if (this.Account.ID > 0)
                {
                    sql += " AND ACCOUNT = @ACCOUNT";
                    Command.Parameters.AddWithValue("@ACCOUNT", this.Account.ID);
                }

                if (this.Salesman.ID > 0)
                {
                    sql += " AND SALESMAN = @SALESMAN";
                    Command.Parameters.AddWithValue("@SALESMAN", this.Salesman.ID);
                }

                if (this.Route.ID > 0)
                {
                    sql += " AND ROUTE = @ROUTE";
                    Command.Parameters.AddWithValue("@ROUTE", this.Route.ID);
                }

                if (this.Consultant.ID > 0)
                {
                    sql += " AND CONSULTANT = @CONSULTANT";
                    Command.Parameters.AddWithValue("@CONSULTANT", this.Consultant.ID);
                }
                // ORDER BY is appended after all filters so it stays the last clause.
                sql += " ORDER BY TRANSORT;";

                Command.CommandText = sql;
                // The date parameters can be added after the filters because SqlClient matches
                // parameters by name.
                Command.Parameters.AddWithValue("@FROM", StartDate);
                Command.Parameters.AddWithValue("@TO", EndDate);

                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Utility.CopyTable(await AsyncSQL.GetTable(Adapter), T);

                // Numbers rows 1, 2, 3 and so on in TRANSORT order, overwriting the copy of ID.
                for (int i = 0; i < T.Rows.Count; i++)
                {
                    T.Rows[i]["SNO"] = i + 1;
                }

                OK = true;
            }
            catch (Exception ex)
            {
                OK = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // Runs on both success and failure, after StopWait has re-enabled the window.
            BulkPrintGrid.Reset();
            PushFocus();
            return OK;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited and its result is dropped. GetTransAsync shows its own
            // errors, and StartWait keeps the window disabled until the query finishes.
            GetTransAsync();
        }

        void Select(string Choice)
        {
            for (int i = 0; i < T.Rows.Count; i++)
            {
                T.Rows[i]["SELECTED"] = Choice;
            }
            // Sets the flag on every row in T whatever its current value, then redraws.
            BulkPrintGrid.RefreshGrid();
            PushFocus();
        }

        private void Sel_Click(object sender, RoutedEventArgs e)
        {
            Select("Y");
        }

        private void Unsel_Click(object sender, RoutedEventArgs e)
        {
            Select("N");
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            int PrintedCount = 0;

            try
            {
                StartWait();
                // The form is read once, before the loop, so every document prints with the same
                // form.
                PrintForm PForm = (PrintForm)Forms.SelectedItem;
                int form = PForm.ID;

                foreach (DataRow r in T.Rows)
                {
                    if ((string)r["SELECTED"] == "Y")
                    {
                        int Id = (int)r["ID"];
                        // Rows print in T's order, and a false return skips counting and marking.
                        // For example, with three rows selected and the second failing, the count
                        // ends at 2, and only the first and third get PRINTED = Y.
                        if (DocumentUtility.DirectPrint(Id, this, form))
                        {
                            PrintedCount++;
                            Message.Text = "Printed : " + PrintedCount.ToString() + " document(s)";
                            // PRINTED changes in T only when the database update succeeded; a
                            // failed SetPrinted leaves the document counted but unmarked.
                            if (SetPrinted(Id)) r["PRINTED"] = "Y";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, but documents printed before it stay counted and
                // marked.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                StopWait();
                // Written after StopWait, which clears Message, so the final count stays visible.
                Message.Text = "Printed : " + PrintedCount.ToString() + " document(s)";
            }
            BulkPrintGrid.RefreshGrid();
            PushFocus();
        }

        /// <summary>
        /// Opens its own connection for each document and turns any failure into false, so a failed
        /// update never interrupts the print loop.
        /// </summary>
        bool SetPrinted(int Id)
        {
            bool OK = false;
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                string sql = "EXEC ONEX.SETPRINTED @OPERATOR, @SESSION, @ID; ";

                SqlCommand Command = new SqlCommand(sql, Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ID", Id);

                Command.ExecuteNonQuery();
                OK = true;
            }
            catch (Exception)
            {
                OK = false;
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return OK;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (BulkPrintGrid.HasRows())
            {
                try
                {
                    int Id = 0;
                    DataRow R = BulkPrintGrid.GetCurrentDataRow();
                    if (R != null)
                    {
                        // The unboxing cast expects ID to hold an int; only IDs above 0 are
                        // opened.
                        Id = (int)R["ID"];
                        if (Id > 0)
                        {
                            // Every row is opened as an inventory document of the Regular class.
                            DocumentView.ViewDocument(Document.GetDocument(TransactionDocument.Inventory), DocumentClass.Regular, Id, this, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

    }
}
