/*
 * Lets the user pick which columns of a grid to print and how wide each is, then prints that
 * grid's data either graphically (to a printer or an XPS preview) or as fixed-width text sent raw
 * to a printer or saved to a file. On load, every active grid column becomes an available column,
 * any selection saved in ONEX.PRINTCOLUMN is moved into the selected list, and that list is shown
 * in an inner grid where only the width can be edited. Print_Click validates the selection, gets
 * the printer or target file, captures captions and a timestamp, and then PrintAsync reads the
 * data through DGridExport and sends it to the text or graphical path. The text path's helpers
 * share the Writer, FileName and PageNumber fields, so they work only while PrintTextAsync has the
 * writer open. Save_Settings writes the selection back in the same plus-separated format that
 * GetData reads.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace Dorleno.Printing
{
    public partial class DGridPrint : Window
    {
        public DGrid GridToPrint;
        /// <summary>
        /// Columns not yet chosen, bound to ColumnList; entries move between this list and
        /// SelectedColumns, so each PrintColumn sits in one of the two at a time.
        /// </summary>
        private ObservableCollection<PrintColumn> AvailableColumns;
        /// <summary>
        /// Chosen columns in print order; the inner grid browses this list, and both output paths
        /// take widths and order from it.
        /// </summary>
        private List<object> SelectedColumns;
        private DGridExport Export;
        /// <summary>
        /// Carriage return then line feed, written after every text line.
        /// </summary>
        public char[] LineFeed = new char[] { (char)13, (char)10 };
        public PrintDialog printDialog;
        /// <summary>
        /// FileName holds the text output path set by Print_Click, or the XPS path once Preview has
        /// run; the caption strings and TimeString are captured once per print so every page shows
        /// the same values.
        /// </summary>
        private string FileName, TimeString, CaptionString, SubCaptionString;
        /// <summary>
        /// Pre-incremented by PrintTextFooter and reset to 0 by Print_Click, so the first page
        /// footer reads 1.
        /// </summary>
        private int PageNumber = 0;
        /// <summary>
        /// Open only inside PrintTextAsync; WriteLine and WritePrintCode depend on it being set.
        /// </summary>
        private BinaryWriter Writer;
        /// <summary>
        /// Set after loading so that Output_Checked ignores Checked events raised while the window
        /// is still being built.
        /// </summary>
        public bool Started = false;

        #region Constructor
        public DGridPrint()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Window Events

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                printDialog = new PrintDialog();
                printDialog.UserPageRangeEnabled = false;

                // Defaults from the parent window; GetData may replace them with saved captions.
                Caption.Text = GridToPrint.ParentWindow.Title;
                SubCaption.Text = GridToPrint.ParentWindow.GetTableSubCaption();

                // Available columns must be filled before GetData, because GetData moves matched
                // saved columns out of this list.
                AvailableColumns = new ObservableCollection<PrintColumn>();
                SelectedColumns = new List<object>();
                foreach (DGridColumn c in GridToPrint.ActiveColumns)
                {
                    AvailableColumns.Add(new PrintColumn(c));
                }
                ColumnList.ItemsSource = AvailableColumns;

                GetData();

                // Seed the number controls from current settings; Number_Leave writes edited
                // values back.
                LPP.OriginalAmount = Settings.LinesPerPage;
                CFS.OriginalAmount = Settings.CaptionFontSize;
                RFS.OriginalAmount = Settings.BodyFontSize;
                Margins.OriginalAmount = Settings.PageMargin;

                // StartGrid runs after GetData so that the browse list wraps the already restored
                // selection.
                StartGrid();

            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            // Set even after an exception, so the output panels still respond to later changes.
            Started = true;
        }

        public void PushFocus()
        {
            this.PrintGrid.Focus();
        }

        /// <summary>
        /// Restores saved settings only when exactly one row matches this grid; otherwise the
        /// defaults from Window_Loaded stay in place.
        /// </summary>
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand SQLCommand = new SqlCommand("SELECT * FROM ONEX.PRINTCOLUMN WHERE GRIDNAME = @GridName;", Connection);
                SQLCommand.Parameters.AddWithValue("@GridName", (object)GridToPrint.GridFullName ?? DBNull.Value);
                DataSet SQLDataSet = new DataSet();
                SqlDataAdapter SQLAdapter = new SqlDataAdapter(SQLCommand);
                SQLAdapter.Fill(SQLDataSet, "T");

                DataTable T = SQLDataSet.Tables["T"];
                if (T.Rows.Count == 1)
                {
                    Caption.Text = (string)T.Rows[0]["CAPTION"];
                    if (!string.IsNullOrEmpty((string)T.Rows[0]["SUBCAPTION"]))
                    {
                        SubCaption.Text = (string)T.Rows[0]["SUBCAPTION"];
                    }

                    // SELCOLS is plus-separated entries of a one-character ID followed by a width,
                    // e.g. "A40+C12" selects column A at width 40 and column C at width 12, in
                    // that order.
                    string ColString = ((string)T.Rows[0]["SELCOLS"]).Trim();
                    if (!string.IsNullOrEmpty(ColString))
                    {
                        string[] ColList = ColString.Split('+');
                        for (int i = 0; i < ColList.Length; i++)
                        {
                            // Column ID is first characters
                            string ID = ColList[i].Substring(0, 1);
                            // Width is remaining
                            int Width = 0;
                            // Entries whose width does not parse, or is zero or negative, are
                            // skipped, as are IDs with no available column.
                            if (!int.TryParse(ColList[i].Substring(1), out Width))
                            {
                                continue;
                            }
                            if (Width <= 0)
                            {
                                continue;
                            }

                            // Find in available
                            PrintColumn p = null;
                            foreach (PrintColumn AC in AvailableColumns)
                            {
                                if (AC.ID == ID)
                                {
                                    p = AC;
                                    break;
                                }
                            }
                            if (p != null)
                            {
                                p.Width = Width;
                                AvailableColumns.Remove(p);
                                SelectedColumns.Add(p);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing or malformed saved row, is reported and the
                // columns already moved stay selected.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // Runs whether or not loading succeeded; the first available entry is preselected
                // only when some saved columns were restored.
                if (SelectedColumns.Count > 0)
                {
                    ColumnList.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Builds the two-column editor: a read-only header column that fills the spare width and a
        /// right-aligned integer width column, then attaches the handlers below before starting the
        /// grid.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Column";
            Column.Footer = "";
            Column.FieldName = "Header";
            Column.FillGrid = true;
            PrintGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Width";
            Column.Footer = "";
            Column.FieldName = "Width";
            Column.Decimals = 0;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PrintGrid.Columns.Add(Column);

            // The grid browses SelectedColumns directly, so edits to widths are visible to both
            // print paths.
            PrintGrid.BrowseData = new BrowseList(PrintGrid, SelectedColumns);
            PrintGrid.AfterPaintAction = GridAfterPaint;
            PrintGrid.ProcessKey = GridProcessKey;
            PrintGrid.ProcessData = GridProcessData;
            PrintGrid.Start();
        }

        private void GridAfterPaint(DGrid Grid)
        {
            // Runs after every repaint, so the total width shown follows each width edit and
            // column move.
            Info.Text = "Total width including gaps between columns : " + TablePrinting.GetLineWidth(SelectedColumns).ToString();
        }

        /// <summary>
        /// Returns true when the key was handled, so the grid does no default processing for it. An
        /// edit key or Return on the Width column opens a number box; Return on the header column
        /// is swallowed so that column can't be edited.
        /// </summary>
        public bool GridProcessKey(DGrid grid, Key key)
        {
            bool KeyDone = false;
            DGridColumn GridColumn = grid.ActiveColumns[grid.CurrentColumn];
            PrintColumn Object = (PrintColumn)grid.GetCurrentDataObject();
            try
            {
                bool EditKey = DGrid.IsEditKey(key);
                // With Alt held, keys are treated as non-edit keys and are left to the grid.
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    EditKey = false;
                }

                if (!KeyDone)
                {
                    if (EditKey || key == Key.Return)
                    {
                        if (GridColumn.FieldName == "Width")
                        {
                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 0, key);
                            KeyDone = true;
                        }

                        if (key == Key.Return)
                        {
                            KeyDone = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            return KeyDone;
        }

        /// <summary>
        /// Commits a number box edit to the edited column's width; the cast truncates, so 12.7
        /// becomes 12.
        /// </summary>
        public bool GridProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            PrintColumn EditObject = (PrintColumn)grid.EditObject;
            try
            {
                if (grid.EditColumn.FieldName == "Width")
                {
                    EditObject.Width = (int)grid.NumberBox.Amount;
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            // Refreshes even after an error so the grid and the total width label show the stored
            // value.
            PrintGrid.RefreshGrid();

            return true;
        }

        /// <summary>
        /// Moves the highlighted available column to the end of the selection. The highlight then
        /// stays at the same index, or steps back one when the last entry was taken. For example,
        /// with three entries and index 2 chosen, two remain and index 1 is highlighted.
        /// </summary>
        private void Add_Column(object sender, MouseButtonEventArgs e)
        {
            if (AvailableColumns.Count > 0 && ColumnList.SelectedIndex >= 0)
            {
                int Index = ColumnList.SelectedIndex;
                PrintColumn PC = AvailableColumns[Index];
                AvailableColumns.Remove(PC);
                SelectedColumns.Add(PC);
                if (Index >= AvailableColumns.Count)
                {
                    Index--;
                }
                if (Index < 0)
                {
                    Index = 0;
                }
                // When the list is now empty, no selection is set.
                if (AvailableColumns.Count > 0)
                {
                    ColumnList.SelectedIndex = Index;
                }

                PrintGrid.RepositionObjectNewRow();
            }
        }

        /// <summary>
        /// Takes the grid's current column out of the selection and appends it to the available
        /// list, highlighting it there.
        /// </summary>
        private void Remove_Column(object sender, MouseButtonEventArgs e)
        {
            if (PrintGrid.HasRows())
            {
                object Object = PrintGrid.GetCurrentDataObject();
                PrintGrid.RepositionDeleteObject(Object);
                AvailableColumns.Add((PrintColumn)Object);
                ColumnList.SelectedIndex = AvailableColumns.Count - 1;
            }
        }

        /// <summary>
        /// Shows the wait box for the whole print and hides it in finally, whatever the outcome. An
        /// export with no rows raises an error, which is reported, and false is returned.
        /// </summary>
        public async Task<bool> PrintAsync()
        {
            bool Done = false;

            // Start wait
            WaitBox.Visibility = Visibility.Visible;
            Message.Visibility = Visibility.Visible;
            WaitBox.StartWait();

            try
            {
                Export = new DGridExport(GridToPrint, Title);
                Done = await Export.ReadData();
                if (Export.Table.Rows.Count == 0)
                {
                    throw new DorlenoException("No data to print !");
                }
                if (Done)
                {
                    // Either text option takes the text path; the remaining options use the
                    // graphical path.
                    if (Text.IsChecked == true || TextFile.IsChecked == true)
                    {
                        Done = await PrintTextAsync();
                    }
                    else
                    {
                        Done = await PrintGraphicalAsync();
                    }
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                WaitBox.StopWait();
                Message.Visibility = Visibility.Hidden;
                WaitBox.Visibility = Visibility.Hidden;
            }

            return Done;
        }

        public async Task<bool> PrintGraphicalAsync()
        {
            bool Done = false;

            try
            {
                // Short delay so the wait box can render before printing work begins.
                await Task.Delay(250);

                // The page size is the printable area of the printer chosen in Print_Click.
                TablePrinter Printer = new TablePrinter(new TablePrinting(SelectedColumns, Export.Table, CaptionString, SubCaptionString, TimeString), new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight));

                // Graphical sends to the printer; any other graphical option writes an XPS file
                // and previews it.
                if (Graphical.IsChecked == true)
                {
                    printDialog.PrintDocument(Printer, "Print Table");
                }
                else
                {
                    Preview(Printer);
                }
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }

            return Done;
        }

        /// <summary>
        /// Writes the paginator to an XPS file in the data path, replacing any earlier file, then
        /// shows it in a modal preview window.
        /// </summary>
        public void Preview(TablePrinter printer)
        {
            XpsDocument Document = null;
            try
            {
                // Printer here is the class whose static helpers are used in Print_Click, not the
                // printer parameter.
                Printer.CheckDataPath();
                // Overwrites the shared FileName field with the XPS path.
                FileName = Settings.Global.DataPath + "\\" + Printer.XPSFileName;

                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
                Document = new XpsDocument(FileName, FileAccess.ReadWrite);
                XpsDocumentWriter Writer = XpsDocument.CreateXpsDocumentWriter(Document);
                Writer.Write(printer);
                // The package is closed after writing and reopened read-only to get the document
                // sequence that the preview displays; it stays open while the preview loads its
                // pages, and finally closes it.
                Document.Close();
                Document = null;

                Document = new XpsDocument(FileName, FileAccess.Read);
                var FDS = Document.GetFixedDocumentSequence();

                PrintPreview Preview = new PrintPreview();
                Preview.Document = FDS;
                Preview.Owner = this;
                Preview.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Print");
            }
            finally
            {
                // Closes the read-only package after the modal preview returns, or the
                // half-written one after an error.
                if (Document != null)
                {
                    Document.Close();
                    Document = null;
                }
            }
        }

        /// <summary>
        /// Writes the exported rows as fixed-width text pages to FileName, then either offers to
        /// view the file or sends it raw to the chosen printer queue.
        /// </summary>
        public async Task<bool> PrintTextAsync()
        {
            bool Done = false;

            // Get a copy
            DataTable T = Export.Table;

            // Calculate page length
            int RowsPerPage = Settings.LinesPerPage - 14;
            // RowsPerPage leaves 14 lines for the 9-line header and 5-line footer. For example, 66
            // lines gives 52 rows, and 120 rows need 2 full pages plus 16 rows, so 3 pages.
            int Pages = T.Rows.Count / RowsPerPage;
            if (T.Rows.Count % RowsPerPage != 0)
            {
                Pages++;
            }

            // Amend captions if needed
            if (CaptionString.Length > TablePrinting.GetLineWidth(SelectedColumns))
            {
                // Captions longer than the printed line are cut to its width: with a width of 80,
                // a 95-character caption keeps its first 80 characters. This changes the fields,
                // which Print_Click refills before each print.
                CaptionString = CaptionString.Substring(0, TablePrinting.GetLineWidth(SelectedColumns));
            }
            if (SubCaptionString.Length > TablePrinting.GetLineWidth(SelectedColumns))
            {
                SubCaptionString = SubCaptionString.Substring(0, TablePrinting.GetLineWidth(SelectedColumns));
            }

            try
            {
                // Delay for display
                await Task.Delay(250);

                // Open file
                Writer = new BinaryWriter(File.Open(FileName, FileMode.Create), Encoding.ASCII);

                // Check printing to send
                if (Text.IsChecked == true)
                {
                    // Printer control codes go only to the printer stream, never into a saved text
                    // file.
                    WritePrintCode();
                }

                // Write all pages
                for (int P = 1; P <= Pages; P++)
                {
                    // Start row at page
                    int CurrentRow = 0;
                    // Each page starts RowsPerPage rows after the previous one and stops at
                    // RowsPerPage rows or at the table end.
                    int Start = (P - 1) * RowsPerPage;

                    // Write page header
                    PrintTextHeader();

                    // Write detail lines
                    for (int R = Start; R < T.Rows.Count; R++)
                    {
                        WriteLine(TablePrinting.GetRowString(SelectedColumns, Export.Table, R));
                        CurrentRow++;
                        if (CurrentRow == RowsPerPage)
                        {
                            break;
                        }
                    }

                    // Write empty rows
                    while (CurrentRow < RowsPerPage)
                    {
                        // The last page is padded with blank lines so every page has exactly
                        // LinesPerPage lines.
                        WriteLine(" ");
                        CurrentRow++;
                    }

                    // Write footer
                    PrintTextFooter();
                }

                // Done
                Writer.Close();
                // Cleared so finally does not close the writer a second time.
                Writer = null;
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                if (Writer != null)
                {
                    Writer.Close();
                }
            }

            // Write to printer
            if (Done)
            {
                if (TextFile.IsChecked == true)
                {
                    // Save to file
                    if (AlertBox.MessageBoxEx("Saved to file\n" + FileName + "\n\nView this text file ?", "Text File", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Preview = new TextPrintPreview();
                        Preview.FileName = FileName;
                        Preview.Owner = this;
                        Preview.ShowDialog();
                    }
                }
                else
                {
                    // Raw output goes to the queue picked in the print dialog in Print_Click.
                    RawPrinter.SendFileToPrinter(printDialog.PrintQueue.Name, FileName);
                }
            }

            return Done;
        }

        /// <summary>
        /// Writes the reset code and then the condensed code, each only when a code is configured
        /// and converts to non-null control characters.
        /// </summary>
        private void WritePrintCode()
        {
            string Code = PrintCode.GetPrintCode(PrintCodeType.Reset);
            if (!string.IsNullOrEmpty(Code))
            {
                char[] Control = Printer.GetPrintControlCode(Code);
                if (Control != null)
                {
                    Writer.Write(Control);
                }

            }

            Code = PrintCode.GetPrintCode(PrintCodeType.Condensed);
            if (!string.IsNullOrEmpty(Code))
            {
                char[] Control = Printer.GetPrintControlCode(Code);
                if (Control != null)
                {
                    Writer.Write(Control);
                }
            }
        }

        /// <summary>
        /// Nine lines: three blank, Settings.Name, both captions, and the column headers between
        /// two dashed rules as wide as the printed line.
        /// </summary>
        private void PrintTextHeader()
        {
            WriteLine(" ");
            WriteLine(" ");
            WriteLine(" ");
            WriteLine(Settings.Name);
            WriteLine(CaptionString);
            WriteLine(SubCaptionString);
            WriteLine(new string('-', TablePrinting.GetLineWidth(SelectedColumns)));
            WriteLine(TablePrinting.GetHeaderString(SelectedColumns));
            WriteLine(new string('-', TablePrinting.GetLineWidth(SelectedColumns)));
        }

        /// <summary>
        /// Five lines: a rule, the page number with the print time, and three blank lines; the
        /// counter advances on each call.
        /// </summary>
        private void PrintTextFooter()
        {
            WriteLine(new string('-', TablePrinting.GetLineWidth(SelectedColumns)));
            WriteLine("Page Number : " + (++PageNumber).ToString() + "  [ " + TimeString + " ]");
            WriteLine(" ");
            WriteLine(" ");
            WriteLine(" ");
        }

        /// <summary>
        /// The writer uses ASCII encoding, so characters outside ASCII are written as question
        /// marks.
        /// </summary>
        private void WriteLine(string T)
        {
            char[] c = T.ToCharArray();
            Writer.Write(c);
            Writer.Write(LineFeed);
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure: columns selected, no zero
        /// width, printer dialog accepted, target file chosen. Only then does it capture the print
        /// state and start PrintAsync.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool More = true;
                if (SelectedColumns.Count > 0)
                {
                    // Check widths are not zero
                    foreach (PrintColumn pc in SelectedColumns)
                    {
                        // Every zero-width column raises its own message before printing is
                        // refused.
                        if (pc.Width == 0)
                        {
                            More = false;
                            AlertBox.MessageBoxEx("Column : " + pc.Header + "\nWidth is zero !", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                }
                else
                {
                    More = false;
                    AlertBox.MessageBoxEx("Please select column(s) to print !", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                if (More)
                {
                    // Do printer setup, if needed
                    if (TextFile.IsChecked == false)
                    {
                        // Saving to a text file needs no printer, so the dialog is skipped for
                        // that option.
                        More = (bool)printDialog.ShowDialog();
                        if (More)
                        {
                            Printer.PageSetup(printDialog);
                        }
                    }
                }

                if (More)
                {
                    // Set file
                    if (Text.IsChecked == true || TextFile.IsChecked == true)
                    {
                        // The default text file sits in the data path and is named per operator;
                        // with a text file selected, a folder dialog replaces it and cancelling
                        // stops the print.
                        FileName = Settings.Global.DataPath + "\\GridTable" + Settings.Operator.ToString() + ".TXT";
                        Printer.CheckDataPath();
                        if (TextFile.IsChecked == true)
                        {
                            Miscellaneous.FileFolder FF = new Miscellaneous.FileFolder();
                            FF.FileName = "GridTable";
                            FF.Owner = this;
                            FF.ShowDialog();
                            if (!FF.IsCancelled)
                            {
                                FileName = FF.FolderName + "\\" + FF.FileName + ".TXT";
                            }
                            else
                            {
                                More = false;
                            }
                        }
                        if (File.Exists(FileName))
                        {
                            File.Delete(FileName);
                        }
                    }
                }

                if (More)
                {
                    // The time is captured once here, so every page footer shows the same
                    // timestamp.
                    PageNumber = 0;
                    CaptionString = Caption.Text.Trim();
                    SubCaptionString = SubCaption.Text.Trim();
                    DateTime T = System.DateTime.Now;
                    TimeString = T.ToLongDateString() + " " + T.ToLongTimeString();
                    // The task isn't awaited, so this handler returns while printing goes on and
                    // PrintAsync shows its own errors.
                    PrintAsync();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        /// <summary>
        /// Saves the captions and the selection in the plus-separated ID and width format that
        /// GetData reads back, e.g. "A40+C12", then returns focus to the grid.
        /// </summary>
        private void Save_Settings(object sender, RoutedEventArgs e)
        {
            try
            {
                // Make columns string
                string C = "";
                for (int i = 0; i < SelectedColumns.Count; i++)
                {
                    PrintColumn PC = (PrintColumn)SelectedColumns[i];
                    C += (i > 0 ? "+" : "") + PC.ID + PC.Width.ToString();
                }

                if (SavedGridColumn.SavePrintColumns(GridToPrint.GridFullName, Utility.GetValidatedSQLText(Caption.Text).Trim(), Utility.GetValidatedSQLText(SubCaption.Text).Trim(), C))
                {
                    AlertBox.MessageBoxEx("Saved print settings.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            PushFocus();
        }
        #endregion

        /// <summary>
        /// Shows the text settings panel for either text option and the graphical panel otherwise.
        /// </summary>
        private void Output_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                if (Text.IsChecked == true || TextFile.IsChecked == true)
                {
                    TPanel.Visibility = Visibility.Visible;
                    GPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TPanel.Visibility = Visibility.Collapsed;
                    GPanel.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Stores each edited value only when it is in range: lines per page above 20, caption font
        /// 8 to 24, body font 8 to 16, margin 0 to 2. A value outside its range leaves the previous
        /// setting unchanged.
        /// </summary>
        private void Number_Leave(object sender, RoutedEventArgs e)
        {
            if (LPP.Amount > 20)
            {
                Settings.LinesPerPage = (int)LPP.Amount;
            }

            if (CFS.Amount >= 8 && CFS.Amount <= 24)
            {
                Settings.CaptionFontSize = CFS.Amount;
            }

            if (RFS.Amount >= 8 && RFS.Amount <= 16)
            {
                Settings.BodyFontSize = RFS.Amount;
            }

            if (Margins.Amount >= 0 && Margins.Amount <= 2)
            {
                Settings.PageMargin = Margins.Amount;
            }
        }
    }
}
