/*
 * Lists delivery documents (TYPE 'R', DOCUMENT 7) for a period and optional filters, lets the user
 * tick rows, and prints each ticked one with the chosen print layout, marking it printed in the
 * database. Window_Loaded fills the layout list, builds the DataTable T and binds the grid to it.
 * GetTransAsync later refills T from ONEX.TRANS, and key handling, selection and printing all read
 * and write T's SELECTED and PRINTED columns as 'Y'/'N' strings. StartWait and StopWait disable
 * the window around database and print work.
 */
using Dorleno;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Printing
{
    public partial class BulkPrint : Window 
    {
        public BulkPrint()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);   
        }

        /// <summary>
        /// T is the one table behind the grid. Its columns are defined once in BuildTable, and
        /// GetTransAsync copies query results into it, so the query's column names must match
        /// these.
        /// </summary>
        DataTable T;

        /// <summary>
        /// Layout ID to preselect; AddForms overwrites it with Settings.PrintForm when that is
        /// positive and otherwise keeps whatever value the field already holds.
        /// </summary>
        public int PrintForm;
        
        public List<PrintForm> PrintForms;       

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list must exist before AddForms adds to it, and T must be built before
                // StartGrid binds the grid to it.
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
            // Index is the position of the preferred layout within the filtered list, and SI is
            // the position of the layout just added. With qualifying layouts whose IDs are 4, 9
            // and 12 and PrintForm 9, SI runs 0, 1, 2 and Index becomes 1. With no match Index
            // stays 0, so the first layout is chosen.
            int Index = 0;

            int SI = -1;

            if (Settings.PrintForm > 0)
            {
                PrintForm = Settings.PrintForm;
            }

            foreach (PrintForm PF in GeneralLists.PrintForms)
            {
                // Only layouts with Report "D" for document 7 are offered, the same document
                // number that the query and the viewer use.
                if (PF.Report == "D")
                {
                    if (PF.Document == 7)
                    {
                        PrintForms.Add(PF);

                        SI++;

                        if (PF.ID == PrintForm)
                        {
                            Index = SI;
                        }
                    }
                }
            }

            Forms.ItemsSource = PrintForms;   
           
            // When no layout qualifies, nothing is selected and the Print button stays disabled as
            // declared in the markup, which keeps Print_Click from running with an empty list.
            if(PrintForms.Count > 0)
            {
                Forms.SelectedIndex = Index;
                PrintButton.IsEnabled = true;
            }
        }
                
        public bool IsGraphical()
        {
            var FF = (PrintForm)Forms.SelectedItem;
            return FF.Type == "G" ? true : false;            
        }
        
        private void BuildTable()
        {
            T = new DataTable();
 
            // SELECTED and PRINTED hold 'Y' or 'N' strings rather than booleans; the check box
            // columns convert them through their GetBool delegates.
            DataColumn Col = new ("SNO", typeof(int));
            T.Columns.Add(Col);

            Col = new DataColumn("ID", typeof(int));
            T.Columns.Add(Col);

            Col = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(Col);

            Col = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(Col);

            Col = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Col);

            Col = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(Col);
            
            Col = new DataColumn("SELECTED", typeof(string));
            T.Columns.Add(Col);
 
            Col = new DataColumn("PRINTED", typeof(string));
            T.Columns.Add(Col);
        }

        public void StartWait()
        {
            Message.Text = "Processing. Please wait . . .";
            Wait.StartWait();
            this.Cursor = Cursors.Wait;
            // Disabling the window blocks all input while work runs; StopWait reverses each step
            // and clears the message.
            IsEnabled = false;
        }
        
        public void StopWait()
        {
            Wait.StopWait();
            Message.Text = "";
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;            
        }

        public void PushFocus()
        {
            BulkPrintGrid.Focus();
        }
        
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }    
        
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, BulkPrintGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "No.";
            Col.ToolTip = "Serial Number";
            Col.FieldName = "SNO";
            Col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            BulkPrintGrid.Columns.Add(Col);
            
            Col = new DGridColumn(DGridColumnType.TextBox, BulkPrintGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Date";
            Col.Footer = "";
            Col.FieldName = "DATE";
            Col.FormatString = Settings.Global.DateFormatString;
            BulkPrintGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, BulkPrintGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Number";
            Col.Footer = "";
            Col.FieldName = "NUMBER";
            BulkPrintGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, BulkPrintGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Particulars";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            BulkPrintGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, BulkPrintGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Amount";
            Col.Footer = "";
            Col.FieldName = "AMOUNT";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            BulkPrintGrid.Columns.Add(Col);

            // Both check box columns ignore mouse clicks. SELECTED changes only through
            // GridProcessKey or the select buttons, and PRINTED only after a successful print.
            Col = new DGridColumn(DGridColumnType.CheckBox, BulkPrintGrid);
            Col.Header = "S";
            Col.Footer = "";
            Col.ToolTip = "Selected";
            Col.FieldName = "SELECTED";
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            Col.GetBool = (string t) => { return t == "Y" ? true : false; };
            Col.AllowMouseClick = false;
            BulkPrintGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, BulkPrintGrid);
            Col.Header = "P";
            Col.Footer = "";
            Col.ToolTip = "Printed";
            Col.FieldName = "PRINTED";
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            Col.GetBool = (string t) => { return t == "Y" ? true : false; };
            Col.AllowMouseClick = false;
            BulkPrintGrid.Columns.Add(Col);

            BulkPrintGrid.BrowseData = new BrowseTable(BulkPrintGrid, T);

            // Key presses go to GridProcessKey first, and its return value tells the grid whether
            // the key was consumed.
            BulkPrintGrid.ProcessKey = GridProcessKey;

            BulkPrintGrid.Start();
        }
        
        public bool GridProcessKey(DGrid grid, Key key)
        {
           
            bool Handled = false;

            DGridColumn Col =  grid.ActiveColumns[grid.CurrentColumn];
            DataRow DR = grid.GetCurrentDataRow();

            try
            {
                // While F10 or F11 is held a key does not count as an edit key, so only Enter can
                // still toggle the check box.
                bool EditKey = DGrid.IsEditKey(key);

                if(Keyboard.IsKeyDown(Key.F10) || Keyboard.IsKeyDown(Key.F11))
                {
                    EditKey = false;
                }

                if (EditKey || key == Key.Enter)
                {
                    if(Col.FieldName == "SELECTED")
                    {
                        // On the SELECTED column, Enter, or Space when it counts as an edit key,
                        // flips 'N' to 'Y' and back.
                        if(key == Key.Enter || key == Key.Space)
                        { 
                            DR["SELECTED"] = ((string)DR["SELECTED"] == "Y" ? "N" : "Y");
                            Handled = true;
                        }                         
                    }
                }
                // Enter is reported as handled on every column, not only on SELECTED.
                if(key == Key.Enter)
                {
                    Handled = true;
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            // The grid is redrawn after every key, whether or not a value changed.
            grid.RefreshGrid();

            return Handled;
 
        }

        public async Task<bool> GetTransAsync()
        {
            bool Result = false;

            // Both ends are cut to whole dates, and the query uses DATE >= @FROM and DATE <= @TO,
            // so both end days are included.
            DateTime Start = DateExtension.GetJustDate(From.Date.Value);
            DateTime End = DateExtension.GetJustDate(To.Date.Value);

            StartWait();

            // The rows are cleared before the checks, so an invalid period or a failed query
            // leaves an empty grid.
            T.Rows.Clear();

            SqlConnection Connection = null;

            try
            {

                // The period must run forwards and lie within Settings.StartAllDate to
                // Settings.EndAllDate; otherwise the exception is shown by the catch below.
                if (Start > End || Start < Settings.StartAllDate || End > Settings.EndAllDate)
                {
                    throw new DorlenoException("Invalid period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new()
                {
                    CommandTimeout = 0,
                    Connection = Connection
                };

                // SNO is first filled with ID only to give the column a value, and the loop below
                // replaces it. Every row starts with SELECTED 'N'.
                string CommandText = "SELECT ID AS SNO, ID, DATE, NUMBER, ONEX.GETACCOUNT(ACCOUNT) AS NAME, AMOUNT, 'N' AS SELECTED, PRINTED FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 7 AND LOCATION = @LOCATION AND DATE >= @FROM AND DATE <= @TO";
              
                // Each filter is appended only when its box holds an ID above zero, so an empty
                // box puts no limit on that column. Each parameter is added together with its
                // clause, so the text and the parameters stay in step.
                if (Account.ID > 0)
                {
                    CommandText = CommandText + " AND ACCOUNT = @ACCOUNT";
                    Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                }
                if(Salesman.ID > 0)
                {
                    CommandText = CommandText + " AND SALESMAN = @SALESMAN";
                    Command.Parameters.AddWithValue("@SALESMAN", Salesman.ID);
                }
                if (Route.ID > 0)
                {
                    CommandText = CommandText + " AND ROUTE = @ROUTE";
                    Command.Parameters.AddWithValue("@ROUTE", Route.ID);
                }
                if (Consultant.ID > 0)
                {
                    CommandText = CommandText + " AND CONSULTANT = @CONSULTANT";
                    Command.Parameters.AddWithValue("@CONSULTANT", Consultant.ID);
                }

                // ORDER BY is appended after all the filters so that it stays the last clause.
                CommandText = CommandText + " ORDER BY TRANSORT;";

                Command.CommandText = CommandText;

                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Command.Parameters.AddWithValue("@FROM", Start);
                Command.Parameters.AddWithValue("@TO", End);

                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);

                // Serial Numbers

                for (int I = 0; I < T.Rows.Count; I++)
                {
                    // Serial numbers follow the TRANSORT order of the result: for example, three
                    // rows get 1, 2 and 3 whatever their IDs are.
                    T.Rows[I]["SNO"] = I + 1;
                }

                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // StopWait runs in finally so the window is re-enabled after a failure as well.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Reset runs on both success and failure so that the grid shows the new contents of T.
            BulkPrintGrid.Reset();
            PushFocus();
            return Result;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited; GetTransAsync catches and shows its own errors.
            _ = GetTransAsync();
        }        

        private void Select(string Choice)
        {
            for (int I = 0; I < T.Rows.Count; I++)
            {
                // Every row is set, including rows already marked printed.
                T.Rows[I]["SELECTED"] = Choice;
            }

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
            int Printed = 0;

            try
            {
                StartWait();

                // The layout is read once, so every document in this run prints with the same
                // layout.
                int FormID = ((PrintForm)Forms.SelectedItem).ID;

                foreach (DataRow DR in T.Rows)
                {
                    if ((string)DR["SELECTED"] == "Y")
                    {
                        int ID = (int)DR["ID"];
                        
                        // A row counts only when DirectPrint returns true. Rows for which it
                        // returns false are skipped and the loop goes on, but an exception ends
                        // the whole run and leaves the later rows unprinted.
                        if (DocumentUtility.DirectPrint(ID, this, FormID))
                        {
                            Printed++;

                            Message.Text = "Printed : " + Printed.ToString() + " document(s)";

                            // The grid's P mark is set only when the database update also
                            // succeeded, so it follows the stored flag.
                            if (SetPrinted(ID))
                            {
                                DR["PRINTED"] = "Y";
                            }
                        }
                    }
                }               
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                StopWait();
                // The count is written again after StopWait because StopWait clears Message.Text.
                // For example, five documents printed before a failure still show "Printed : 5
                // document(s)".
                Message.Text = "Printed : " + Printed.ToString() + " document(s)";
            }

            BulkPrintGrid.RefreshGrid();
            PushFocus();
        }

        /// <summary>
        /// Returns true only when ONEX.SETPRINTED ran without an exception. Any exception gives
        /// false with no message, and the connection is closed in finally either way.
        /// </summary>
        private bool SetPrinted(int Id)
        {
            bool Result = false;

            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new("EXEC ONEX.SETPRINTED @OPERATOR, @SESSION, @ID; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ID", Id);
                Command.ExecuteNonQuery();

                Result = true;
            }
            catch(Exception)
            {
                Result = false;
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return Result;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            if(BulkPrintGrid.HasRows() == true)
            {
                try
                {
                    // Nothing opens when there is no current row or its ID is zero or less.
                    int ID = 0;

                    DataRow DR = BulkPrintGrid.GetCurrentDataRow(); 

                    if(DR != null)
                    {
                        ID = (int)DR["ID"];

                        if(ID > 0)
                        {
                            // The current row's ID is opened as a document 7 record, the same
                            // document number the query selects.
                            DocumentView.ViewDocument(Document.GetDocument(7), DocumentClass.Regular, ID, this, true);                            
                        }
                    }
                   
                }
                catch(Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }

            }
            PushFocus();
        }
    }
}
