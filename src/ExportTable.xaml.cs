/*
 * Lets the user pick and order a grid's columns and export the grid's rows to a CSV file, an .XLS
 * workbook, or a visible Excel window. When the window loads, ReadDataAsync fills a DGridExport
 * with the grid's data. Only if that succeeds does Initialize split the grid's headed columns into
 * available and selected lists, restore the saved selection from the database and enable
 * exporting. The Started flag holds back some event handlers until then. Export_Click asks for a
 * target file unless Excel is to be shown directly, then runs WriteCSVAsync or WriteExcelAsync,
 * which both read the same selected column order, date format choice and exported table.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Dorleno.Miscellaneous;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for ExportTable.xaml
    /// </summary>
    public partial class ExportTable : System.Windows.Window
    {
        /// <summary>
        /// Source grid. It must be assigned before the window loads, since Window_Loaded and every
        /// later step read its columns, captions and name.
        /// </summary>
        public DGrid Grid;
        /// <summary>
        /// Columns not chosen for export. Together with SelectedColumns it holds the active grid
        /// columns that have a non-empty header, and the move handlers shift columns between the
        /// two lists.
        /// </summary>
        public ObservableCollection<DGridColumn> AvailableColumns;
        /// <summary>
        /// Columns to export, in output order; both writers emit columns in this order.
        /// </summary>
        public ObservableCollection<DGridColumn> SelectedColumns;
        /// <summary>
        /// Holds the rows read by ReadDataAsync; both writers iterate its Table.
        /// </summary>
        public DGridExport Export;
        /// <summary>
        /// Number of title rows WriteToExcel placed above the column header row, recomputed on each
        /// Excel export. The header sits on row Delta + 1 and data starts on row Delta + 2.
        /// </summary>
        public int Delta = 0;
        /// <summary>
        /// Set at the end of Initialize. Until then DateFormat_Changed and Excel_Checked do
        /// nothing, so selection and check events raised while the window is being set up are
        /// ignored.
        /// </summary>
        public bool Started = false;

        public ExportTable()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Fills the date format list with the global setting preselected and shows its sample. It
        /// then starts loading data without awaiting it; the rest of the setup happens in
        /// Initialize once the load completes.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DateFormat.ItemsSource = GeneralLists.AllDateFormats();
            DateFormat.SelectedItem = Settings.Global.DateFormatString;
            ShowExample();
            // Captions come from the parent window only when there is one. Non-empty captions
            // later become title rows in the Excel export.
            if (Grid.ParentWindow != null)
            {
                Caption.Text = Grid.ParentWindow.GetTableCaption();
                SubCaption.Text = Grid.ParentWindow.GetTableSubCaption();
            }
            _ = ReadDataAsync();
        }

        /// <summary>
        /// Runs only after a successful ReadDataAsync. Columns with a null or empty header are left
        /// out of both lists, so they can never be exported. GetData runs after the lists are bound
        /// because it moves saved columns between them. EnableButtons then sets a default selection
        /// and the arrow buttons' state.
        /// </summary>
        public void Initialize()
        {
            AvailableColumns = new ObservableCollection<DGridColumn>();
            SelectedColumns = new ObservableCollection<DGridColumn>();
            for (int i = 0; i < Grid.ActiveColumns.Count; i++)
                if (!string.IsNullOrEmpty(Grid.ActiveColumns[i].Header))
                    AvailableColumns.Add(Grid.ActiveColumns[i]);
            AvailableList.ItemsSource = AvailableColumns;
            SelectedList.ItemsSource = SelectedColumns;
            GetData();
            EnableButtons();
            ExportButton.IsEnabled = true;
            Started = true;
        }

        /// <summary>
        /// Restores the saved export selection for this grid. SELCOLS is read one character at a
        /// time and each character is compared with ColumnID, so only single-character IDs can
        /// match. For SELCOLS "CAB" the columns with IDs C, A and B are selected in that order.
        /// Characters with no available column are skipped, including a repeat of one already
        /// moved. Nothing is restored unless exactly one row exists for the grid name.
        /// </summary>
        public void GetData()
        {
            Microsoft.Data.SqlClient.SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                Microsoft.Data.SqlClient.SqlCommand SQLCommand = new Microsoft.Data.SqlClient.SqlCommand("SELECT * FROM ONEX.EXPORTCOLUMN WHERE GRIDNAME = @GridName;", Conn);
                // A null grid name is sent as an empty string so the parameter always has a value.
                SQLCommand.Parameters.AddWithValue("@GridName", Grid.GridFullName ?? "");
                System.Data.DataSet DS = new System.Data.DataSet();
                var DA = new Microsoft.Data.SqlClient.SqlDataAdapter(SQLCommand);
                DA.Fill(DS, "T");
                System.Data.DataTable DT = DS.Tables["T"];
                if (DT.Rows.Count == 1)
                {
                    string SelCols = ((string)DT.Rows[0]["SELCOLS"]).Trim();
                    if (!string.IsNullOrEmpty(SelCols))
                    {
                        for (int i = 0; i < SelCols.Length; i++)
                        {
                            string Mask = SelCols.Substring(i, 1);
                            DGridColumn Col = null;
                            foreach (var myCol in AvailableColumns)
                                if (myCol.ColumnID == Mask)
                                {
                                    Col = myCol;
                                    break;
                                }
                            if (Col != null)
                            {
                                AvailableColumns.Remove(Col);
                                SelectedColumns.Add(Col);
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // On failure the error is shown, and the lists keep whatever was moved before the
                // exception.
                this.Invalidate();
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
                // Runs on success and failure alike, so the first selected column is highlighted
                // whenever any was restored.
                if (SelectedColumns.Count > 0 )
                    SelectedList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Stores the selection as the concatenation of ColumnIDs in display order, the same form
        /// GetData reads back. An empty selection is saved as an empty string. The confirmation
        /// appears only when SaveExportColumns returns true.
        /// </summary>
        private void Save_Columns(object sender, RoutedEventArgs e)
        {
            try
            {
                string SelectedCols = "";
                for (int i = 0; i < SelectedColumns.Count; i++)
                {
                    DGridColumn Col = SelectedColumns[i];
                    SelectedCols += Col.ColumnID;
                }
                if (SavedGridColumn.SaveExportColumns(Grid.GridFullName, SelectedCols))
                    AlertBox.MessageBoxEx("Saved\nselected columns to export.", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, this.Title);
            }
        }

        /// <summary>
        /// Shows the wait box while DGridExport reads the grid's data. The finally block hides it
        /// on both outcomes, but Initialize runs only when the read succeeded. After a failure the
        /// lists stay unbound and this code never enables the Export button. Window_Loaded discards
        /// the returned flag.
        /// </summary>
        public async Task<bool> ReadDataAsync()
        {
            bool Done = false;
            WaitBox.Visibility = Visibility.Visible;
            Message.Visibility = Visibility.Visible;
            WaitBox.StartWait();
            try
            {
                Export = new DGridExport(Grid, this.Title);
                await Export.ReadData();
                Done = true;
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                WaitBox.StopWait();
                Message.Visibility = Visibility.Collapsed;
                WaitBox.Visibility = Visibility.Collapsed;
                if (Done)
                    Initialize();
            }
            return Done;
        }

        /// <summary>
        /// Moves the highlighted available column to the end of the selected list and highlights it
        /// there. It indexes with SelectedIndex directly. It relies on EnableButtons to keep an
        /// item selected whenever the list has items and to disable the button when the list is
        /// empty.
        /// </summary>
        private void MoveRightClick(object sender, RoutedEventArgs e)
        {
            int I = AvailableList.SelectedIndex;
            DGridColumn Col = AvailableColumns[I];
            AvailableColumns.Remove(Col);
            // Keeps the highlight at the same position, or on the new last item when the removed
            // one was last. With three items and index 2 removed, the count drops to 2 and the
            // index becomes 1.
            I = Math.Min(I, AvailableColumns.Count - 1);
            if (AvailableColumns.Count > 0)
                AvailableList.SelectedIndex = I;
            SelectedColumns.Add(Col);
            SelectedList.SelectedIndex = SelectedColumns.Count - 1;
            EnableButtons();
        }

        /// <summary>
        /// Mirror of MoveRightClick. The column goes back to the end of the available list, not to
        /// its original grid position.
        /// </summary>
        private void MoveLeftClick(object sender, RoutedEventArgs e)
        {
            int I = SelectedList.SelectedIndex;
            DGridColumn Col = SelectedColumns[I];
            SelectedColumns.Remove(Col);
            I = Math.Min(I, SelectedColumns.Count - 1);
            if (SelectedColumns.Count > 0)
                SelectedList.SelectedIndex = I;
            AvailableColumns.Add(Col);
            AvailableList.SelectedIndex = AvailableColumns.Count - 1;
            EnableButtons();
        }
        /// <summary>
        /// Swaps the highlighted selected column with the one above by removing it and reinserting
        /// it one place earlier, which changes the export order. At the top it only beeps. Setting
        /// SelectedIndex raises SelectedList_Selection_Changed, which refreshes the arrow buttons.
        /// </summary>
        private void MoveUpClick(object sender, RoutedEventArgs e)
        {
            if (SelectedList.SelectedIndex>0)
            {
                int I = SelectedList.SelectedIndex;
                DGridColumn Col = SelectedColumns[I];
                SelectedColumns.Remove(Col);
                I--;
                SelectedColumns.Insert(I,Col);
                SelectedList.SelectedIndex = I;
            }
            else
                Utility.Beep();
        }

        /// <summary>
        /// Same as MoveUpClick in the other direction, bounded by the last item of the list.
        /// </summary>
        private void MoveDownClick(object sender, RoutedEventArgs e)
        {
            if (SelectedList.SelectedIndex <SelectedList.Items.Count -1 )
            {
                int I = SelectedList.SelectedIndex;
                DGridColumn Col = SelectedColumns[I];
                SelectedColumns.Remove(Col);
                I++;
                SelectedColumns.Insert(I, Col);
                SelectedList.SelectedIndex = I;
            }
            else
                Utility.Beep();
        }

        /// <summary>
        /// Keeps the arrow buttons consistent with the lists. When a list has items but nothing is
        /// highlighted, it highlights the last item, which the move handlers depend on. Up is
        /// enabled only below the first position and Down only above the last, so a single selected
        /// column disables both.
        /// </summary>
        public void EnableButtons()
        {
            //1st ListBox
            if (AvailableList.Items.Count > 0)
            {
                if (AvailableList.SelectedIndex < 0)
                    AvailableList.SelectedIndex = AvailableList.Items.Count -1;
                MoveRight.IsEnabled = true;
            }
            else
                MoveRight.IsEnabled = false;
            //2nd List
            if (SelectedList.Items.Count > 0)
            {
                if (SelectedList.SelectedIndex < 0)
                    SelectedList.SelectedIndex = SelectedList.Items.Count -1;
                MoveLeft.IsEnabled = true;
                if (SelectedList.SelectedIndex < SelectedList.Items.Count - 1)
                    MoveDown.IsEnabled = true;
                else
                    MoveDown.IsEnabled = false;
                if (SelectedList.SelectedIndex > 0)
                    MoveUp.IsEnabled = true;
                else
                    MoveUp.IsEnabled = false;
            }
            else
            {
                MoveLeft.IsEnabled = false;
                MoveDown.IsEnabled = false;
                MoveUp.IsEnabled = false;
            }
        }

        private void SelectedList_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            EnableButtons();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DateFormat_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Ignored before Initialize; Window_Loaded shows the first sample itself.
            if (Started)
                ShowExample();
        }

        public void ShowExample()
        {
            // Formats a fixed date, March 24 of the current year, with the chosen format so the
            // user sees where day, month and year go. Because 24 cannot be a month, day and month
            // are told apart in the sample. The tooltip shows the same date in the current
            // culture's long form. With no format chosen the sample is blank.
            if (DateFormat.SelectedIndex >= 0)
            {
                DateTime D = new DateTime(DateTime.Now.Year, 3, 24);
                Example.Text = D.ToString((string)DateFormat.SelectedItem);
                Example.ToolTip = D.ToLongDateString();
            }
            else
                Example.Text = "";
        }

        private void Excel_Checked(object sender, RoutedEventArgs e)
        {
            // The Excel options panel is shown only while CSV output is not checked.
            if (Started)
                ExcelPanel.Visibility = CSVFile.IsChecked == false ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            string F = "";
            bool Go = true;
            try
            {
                // When ExcelInstance is checked no file is asked for and F stays empty, which
                // WriteToExcel treats as opening Excel visibly instead of saving. Otherwise the
                // dialog supplies folder and name, the extension follows the CSV choice, and any
                // existing file of that name is deleted first. Cancelling stops the export.
                if (ExcelInstance.IsChecked == false)
                {
                    Printer.CheckDataPath();
                    FileFolder FF = new FileFolder()
                    {
                        FileName = "Export",
                        Owner = this
                    };
                    FF.ShowDialog();
                    if (!FF.IsCancelled)
                    {
                        F = FF.FolderName + "\\" + FF.FileName + (CSVFile.IsChecked == true ? ".CSV" : ".XLS");
                        if (File.Exists(F))
                            File.Delete(F);
                    }
                    else
                        Go = false;
                }
                // The write is started without being awaited, so this handler returns at once and
                // the writer shows its own errors.
                if (Go)
                {
                    if (CSVFile.IsChecked == true)
                        _ = WriteCSVAsync(F);
                    else
                        _ = WriteExcelAsync(F);
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
        }

        public async Task<bool> WriteCSVAsync(string FileName)
        {
            // Writes a header line of DisplayHeaders, then one line per exported row with fields
            // in SelectedColumns order separated by commas. Null values and data types outside the
            // switch become empty fields. The whole window is disabled while writing and
            // re-enabled in finally.
            bool Done = false;
            WaitBox.Visibility = Visibility.Visible;
            Message.Text = "Writing to file. Please wait . . .";
            Message.Visibility = Visibility.Visible;
            WaitBox.StartWait();
            this.IsEnabled = false;
            string DateFormatString = Settings.Global.DateFormatString;
            // The chosen date format overrides the global one only when an item is selected.
            if (DateFormat.SelectedIndex >= 0)
                DateFormatString = (string)DateFormat.SelectedItem;
            StreamWriter W = null;
            try
            {
                // Thrown inside the try, so the message goes through the same error display and
                // cleanup as any other failure.
                if (SelectedColumns.Count == 0)
                    throw new DorlenoException("Please select column(s) to export !");
                Printer.CheckDataPath();
                if (File.Exists(FileName))
                    File.Delete(FileName);
                W = new StreamWriter(FileName);
                StringBuilder SB = new StringBuilder();
                bool First = true;
                foreach (var V in SelectedColumns)
                {
                    // Headers are written as they are; only String cell values pass through
                    // QuickGrid.CsvField.
                    SB.Append((First ? "" : ",") + V.DisplayHeader);
                    First = false;
                }
                await W.WriteLineAsync(SB.ToString());
                foreach (System.Data.DataRow R in Export.Table.Rows)
                {
                    SB.Clear();
                    First = true;
                    foreach (var V in SelectedColumns)
                    {
                        string S = "";
                        if (R[V.FieldName] != DBNull.Value)
                        {
                            switch (V.DataType)
                            {
                                case DGridDataType.String:
                                    S = QuickGrid.CsvField((string)R[V.FieldName]);
                                    break;
                                case DGridDataType.Integer:
                                    S = R[V.FieldName].ToString();
                                    break;
                                case DGridDataType.Decimal:
                                    // A column with Decimals set uses fixed-point with that many
                                    // places. For example, with Decimals 2, 1234.5 is written as
                                    // "1234.50" in a culture with a dot decimal separator.
                                    // Otherwise the global base number format is used.
                                    if (V.Decimals != 0)
                                        S = ((decimal)R[V.FieldName]).ToString("F" + V.Decimals.ToString());
                                    else
                                        S = ((decimal)R[V.FieldName]).ToString(Settings.Global.BaseNumberFormat);
                                    break;
                                case DGridDataType.DateTime:
                                    S = ((DateTime)R[V.FieldName]).ToString(DateFormatString);
                                    break;
                            }
                        }
                        SB.Append((First ? "" : ",") + S);
                        First = false;
                    }
                    await W.WriteLineAsync(SB.ToString());
                }
                Done = true;
            }
            catch (Exception E)
            {
                Done = false;
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                // Closing the writer in finally flushes and releases the file on both outcomes.
                if (W != null)
                    W.Close();
                Message.Text = Done ? "Export completed." : "Export failed !";
                WaitBox.StopWait();
                WaitBox.Visibility = Visibility.Collapsed;
                this.IsEnabled = true;
            }
            // The success box appears only after the window is enabled again.
            if (Done)
                MessageBox.Show("Table is exported to file\n" + FileName, this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return Done;
        }

        public async Task<bool> WriteExcelAsync(string FileName="")
        {
            // Wraps WriteToExcel with the wait box and a disabled window. There is no catch
            // because WriteToExcel handles its own exceptions and returns false. An empty
            // FileName, the default, means the workbook is shown in Excel rather than saved.
            bool Done = false;
            WaitBox.Visibility = Visibility.Visible;
            Message.Text = "Exporting data. Please wait . . .";
            Message.Visibility = Visibility.Visible;
            WaitBox.StartWait();
            this.IsEnabled = false;
            try
            {
                Done = await WriteToExcelTask(FileName);
            }
            finally
            {
                Message.Text = Done ? "Export completed." : "Export failed !";
                WaitBox.StopWait();
                WaitBox.Visibility = Visibility.Collapsed;
                this.IsEnabled = true;
            }
            return Done;
        }

        public async Task<bool> WriteToExcelTask(string FileName)
        {
            // Yields to the dispatcher for half a second so the wait box and message can render.
            // After the await, WriteToExcel runs synchronously on the UI thread, which stays
            // blocked until it returns.
            await Task.Delay(500);
            return WriteToExcel(FileName);
        }

        public bool WriteToExcel(string FileName)
        {
            // Builds the workbook through Excel automation in this order: optional merged title
            // rows, a bordered header row, the data rows, per-column fonts, alignment and number
            // formats, and optional borders on the last row for a footer. It then either leaves
            // Excel visible or saves the workbook and quits Excel. With Basic checked, fonts are
            // left at Excel's defaults while borders and shading still apply.
            bool Done = false;
            bool BasicX = Basic.IsChecked.Value;
            // Maps a zero-based column position to its Excel column letter, which is why more than
            // 26 selected columns are rejected below.
            string[] Row = new[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L",
                "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"};
            Microsoft.Office.Interop.Excel._Application   App = null;
            Microsoft.Office.Interop.Excel.Workbook     Book = null;
            Microsoft.Office.Interop.Excel.Worksheet    Sheet = null;
            Microsoft.Office.Interop.Excel.Range        Cell = null;
            object Missing = Type.Missing;
            string DateFormatString = Settings.Global.DateFormatString;
            if (DateFormat.SelectedIndex >=0)
                DateFormatString = (string)DateFormat.SelectedItem;
            try
            {
                // Checked before Excel is started, so these cases never launch an Excel process.
                if (SelectedColumns.Count == 0)
                    throw new DorlenoException("No column(s) to export !");
                if (Export.Table.Rows.Count == 0)
                    throw new DorlenoException("No row(s) to export !");
                if (SelectedColumns.Count > 26)
                    throw new DorlenoException("Can not export more than 26 columns !");
                App = new ApplicationClass();
                Book = App.Workbooks.Add(Missing);
                Sheet = (Worksheet)Book.Worksheets[1];
                // Reset so each export counts its own title rows. With company name, address and
                // caption present but no sub-caption, Delta ends at 3, the header is row 4 and
                // data starts on row 5.
                Delta = 0;
                // The address row is written only together with the company name.
                if (Company.IsChecked == true && !string.IsNullOrEmpty(Settings.Global.CompanyName))
                {
                    Delta++;
                    // Each title row is merged from column A to the letter of the last selected
                    // column, so with four columns it spans A to D.
                    Cell = Sheet.get_Range("A" + Delta.ToString(), Row[SelectedColumns.Count - 1] + Delta.ToString());
                    Cell.Merge(false);
                    Cell.FormulaR1C1 = Settings.Global.CompanyName.Trim();
                    Cell.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                    if (!BasicX)
                    {
                        Cell.Font.Name = Settings.PrintFont;
                        Cell.Font.Size = PrintHelper.LargeFontSize;
                    }
                    if (!string.IsNullOrEmpty(Settings.Global.CompanyAddress))
                    {
                        Delta++;
                        Cell = Sheet.get_Range("A" + Delta.ToString(), Row[SelectedColumns.Count - 1] + Delta.ToString());
                        Cell.Merge(false);
                        Cell.FormulaR1C1 = Settings.Global.CompanyAddress.Trim();
                        Cell.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                        if (!BasicX)
                        {
                            Cell.Font.Name = Settings.PrintFont;
                            Cell.Font.Size = PrintHelper.SmallFontSize;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(Caption.Text))
                {
                    Delta++;
                    Cell = Sheet.get_Range("A" + Delta.ToString(), Row[SelectedColumns.Count - 1] + Delta.ToString());
                    Cell.Merge(false);
                    Cell.FormulaR1C1 = Caption.Text.Trim();
                    Cell.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                    if (!BasicX)
                    { 
                        Cell.Font.Name = Settings.PrintFont;
                        Cell.Font.Size = PrintHelper.MediumFontSize;
                        Cell.Font.Bold = true;
                    }
                }
                if (!string.IsNullOrEmpty(SubCaption.Text))
                {
                    Delta++;
                    Cell = Sheet.get_Range("A" + Delta.ToString(), Row[SelectedColumns.Count - 1] + Delta.ToString());
                    Cell.Merge(false);
                    Cell.FormulaR1C1 = SubCaption.Text.Trim();
                    Cell.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                    if (!BasicX)
                    {
                        Cell.Font.Name = Settings.PrintFont;
                        Cell.Font.Size = PrintHelper.SmallFontSize;
                    }
                }
                for (int c = 0; c < SelectedColumns.Count; c++)
                {
                    var Col = SelectedColumns[c];
                    // Cells use one-based row and column numbers, hence c + 1.
                    Sheet.Cells[Delta + 1, c + 1] = Col.DisplayHeader;
                }
                Cell = Sheet.get_Range("A" + (Delta +1).ToString(), Row[SelectedColumns.Count - 1] + (Delta+1).ToString());
                if (!BasicX)
                    Cell.Font.Bold = true;
                Cell.Borders[XlBordersIndex.xlEdgeTop].LineStyle = XlLineStyle.xlContinuous;
                Cell.Borders[XlBordersIndex.xlEdgeTop].Weight = XlBorderWeight.xlMedium;
                Cell.Borders[XlBordersIndex.xlEdgeBottom].LineStyle = XlLineStyle.xlContinuous;
                Cell.Borders[XlBordersIndex.xlEdgeBottom].Weight = XlBorderWeight.xlMedium;
                // The header is shaded dark slate gray with white text. Data rows then alternate
                // white and beige, starting with white.
                if (Alternate.IsChecked.Value)
                {
                    Cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.DarkSlateGray);
                    Cell.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.White);
                }
                bool White = false;
                for (int i = 0; i < Export.Table.Rows.Count; i++)
                {
                    var R = Export.Table.Rows[i];
                    for (int c = 0; c < SelectedColumns.Count; c++)
                    {
                        string S = "";
                        var Col = SelectedColumns[c];
                        // Excel values are written as plain strings without CSV quoting. Dates use
                        // a fixed year/month/day form and decimals are unformatted, because
                        // display formats are applied per column afterwards. Empty values leave
                        // the cell untouched.
                        if (R[Col.FieldName] != DBNull.Value)
                        {
                            switch (Col.DataType)
                            {
                                case DGridDataType.String:
                                    S = (string)R[Col.FieldName];
                                    break;
                                case DGridDataType.Integer:
                                    S = R[Col.FieldName].ToString();
                                    break;
                                case DGridDataType.Decimal:
                                    S = ((decimal)R[Col.FieldName]).ToString();
                                    break;
                                case DGridDataType.DateTime:
                                    S = ((DateTime)R[Col.FieldName]).ToString("yyyy/MM/dd");
                                    break;
                            }
                        }
                        if (!string.IsNullOrEmpty(S))
                            Sheet.Cells[Delta + i + 2, c + 1] = S;
                    }
                    if (Alternate.IsChecked.Value)
                    {
                        Cell = Sheet.get_Range("A" + (Delta + i + 2).ToString(), Row[SelectedColumns.Count - 1] + (Delta + i + 2).ToString());
                        Cell.Interior.Color = White ? System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Beige)
                            : System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.White);
                    }
                    // Toggled for every row, whether or not shading is on.
                    White = !White;
                }
                for (int c = 0; c < SelectedColumns.Count; c++)
                {
                    var Col = SelectedColumns[c];
                    // This range covers the header and all data rows, so AutoFit accounts for
                    // header widths too.
                    Cell = Sheet.get_Range(Row[c] + (Delta+1).ToString(), Row[c] + (Delta + Export.Table.Rows.Count + 1).ToString());
                    if (!BasicX)
                    {
                        Cell.Font.Name = Settings.PrintFont;
                        Cell.Font.Size = Settings.PrintFontSize;
                    }
                    Cell.Columns.AutoFit();
                    if (Col.DataType == DGridDataType.Integer || Col.DataType == DGridDataType.Decimal)
                        Cell.HorizontalAlignment = XlHAlign.xlHAlignRight;
                    else
                        Cell.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                    if (Export.Table.Rows.Count > 0)
                    {
                        // Number formats are set on data rows only, leaving the header text as it
                        // is.
                        Cell = Sheet.get_Range(Row[c] + (Delta + 2).ToString(), Row[c] + (Delta + Export.Table.Rows.Count + 1).ToString());
                        switch (Col.DataType)
                        {
                            case DGridDataType.Decimal:
                                // The format is taken from Decimals if set, else the column's
                                // FormatString, else the global number format. If
                                // GetExcelNumberFormat finds no decimal point in its sample, the
                                // cells keep Excel's default format.
                                string Format = Col.Decimals != 0 ? "F" + Col.Decimals.ToString() : 
                                    !string.IsNullOrEmpty(Col.FormatString) ? Col.FormatString : Settings.Global.NumberFormat;
                                bool Changed = false;
                                Format = GetExcelNumberFormat(Format, out Changed);
                                if(Changed)
                                    Cell.NumberFormat = Format;
                                break;
                            case DGridDataType.DateTime:
                                Cell.NumberFormat = DateFormatString;
                                break;
                        }
                    }
                }
                if (Export.IsFooter)
                {
                    // This range is the last data row, so when the table ends with a footer row it
                    // gets the same medium top and bottom borders as the header.
                    Cell = Sheet.get_Range("A" + (Delta + Export.Table.Rows.Count + 1).ToString(), Row[SelectedColumns.Count - 1] + (Delta + Export.Table.Rows.Count + 1).ToString());
                    if (!BasicX)
                        Cell.Font.Bold = true;
                    Cell.Borders[XlBordersIndex.xlEdgeTop].LineStyle = XlLineStyle.xlContinuous;
                    Cell.Borders[XlBordersIndex.xlEdgeTop].Weight = XlBorderWeight.xlMedium;
                    Cell.Borders[XlBordersIndex.xlEdgeBottom].LineStyle = XlLineStyle.xlContinuous;
                    Cell.Borders[XlBordersIndex.xlEdgeBottom].Weight = XlBorderWeight.xlMedium;
                }
                if (string.IsNullOrEmpty(FileName))
                {
                    // Visible mode hands the open workbook to the user; nothing is saved or quit
                    // here.
                    App.Visible = true;
                }
                else
                {
                    // xlExcel8 is the binary workbook format used by .xls files, matching the
                    // extension chosen in Export_Click.
                    Book.SaveAs(FileName, XlFileFormat.xlExcel8, Missing, Missing, Missing, Missing, XlSaveAsAccessMode.xlNoChange,
                        System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                    Book.Close(true, Missing, Missing);
                    App.Quit();
                    // Each reference is nulled after release so the finally block does not release
                    // it again.
                    ReleaseCOMObject(Sheet); Sheet = null;
                    ReleaseCOMObject(Book); Book = null;
                    ReleaseCOMObject(App); App = null;
                    MessageBox.Show("Table is exported to file\n" + FileName, this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                Done = true;
            }
            catch (Exception E)
            {
                Done = false;
                // Quits Excel without save prompts. Any error from that is swallowed so the
                // original exception is the one shown.
                if (App != null)
                {
                    try
                    {
                        App.DisplayAlerts = false;
                        App.Quit();
                    }
                    catch (Exception) { }
                }
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                // Release applies when a file was written or the export failed. An open Excel
                // window must keep its references.
                if(!string.IsNullOrEmpty(FileName) || !Done)
                {
                    if (Sheet != null)
                        ReleaseCOMObject(Sheet);
                    if (Book != null)
                        ReleaseCOMObject(Book);
                    if (App != null)
                        ReleaseCOMObject(App);
                }
                // Set on both outcomes; WriteExcelAsync sets it again from the same result.
                Message.Text = Done ? "Export completed." : "Export failed !";
            }
            return Done;
        }

        /// <summary>
        /// Microsoft Excel doesn't recognize a thousand separator in cell format.
        /// </summary>
        /// <param name="DefFormat">Dorleno number format</param>
        /// <param name="Changed">Excel format has been changed.</param>
        public string GetExcelNumberFormat(string DefFormat, out bool Changed)
        {
            // Formats a sample decimal made of ones with the given .NET format and turns it into
            // an Excel pattern. Ones before the last integer digit become '#', that digit and the
            // fraction become '0', and separators stay. For "N2" with comma groups and a dot
            // decimal, the sample is "11,111,111,111.11" with the dot at index 14. B is
            // "##,###,###,##" and A is "0.00", giving "##,###,###,##0.00". Without a dot past
            // index 0, DefFormat is returned and Changed stays false.
            Changed = false;
            string S = DefFormat;
            string Sample = 11111111111.111111M.ToString(DefFormat);
            int Index = Sample.IndexOf(".");
            if (Index > 0)
            {
                string B = Sample.Substring(0,Index -1).Replace('1', '#');
                string A = Sample.Substring(Index - 1 ).Replace('1', '0');
                S = B + A;
                Changed = true;
            }
            return S;
        }

        public void ReleaseCOMObject(object obj)
        {
            // Releases the wrapper only for actual COM objects, so other arguments are ignored. A
            // failure is shown to the user rather than thrown. GC.Collect runs in finally on every
            // call, whether or not anything was released.
            try
            {
                if (Marshal.IsComObject(obj))
                    Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception E)
            {
                obj = null;
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                GC.Collect();
            }
        }
    }
}
