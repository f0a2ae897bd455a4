/*
 * Shows a scrolling window over the rows of the DataTable T, using a fixed pool of cells rather
 * than virtualization. The constructor builds Rows+1 grid rows (row 0 for headers, then Rows data
 * rows) by 101 columns of QuickGridCell once. ResetCells then hides them all and shows only those
 * T's column count needs. PaintAsync returns to the first row and calls DrawAsync, which clamps
 * CurrentRow, fills the header and the visible slice, and writes the status text. Buttons, the
 * mouse wheel and cell wheel events move CurrentRow through NavigateAsync, which InProcess guards.
 * Export_Click writes the whole table to a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Dorleno.Miscellaneous;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for QuickGrid.xaml
    /// </summary>

    public partial class QuickGrid : UserControl
    {
        /// <summary>
        /// The table being displayed and exported. It starts as an empty table. ResetCells,
        /// PaintAsync and Export_Click check it for null; the other members read it directly.
        /// </summary>
        public DataTable T = new DataTable();

        /// <summary>
        /// The number of data rows visible at once. Loops use &lt;= Rows, so the board has Rows+1
        /// rows. The cell pool is sized from this value once in the constructor, so later changes
        /// add no cells.
        /// </summary>
        public int Rows = 15;

        /// <summary>
        /// Indexed as cells[gridRow][gridColumn], matching each cell's Grid.Row and Grid.Column on
        /// Board, so DrawAsync can reach a cell without searching Board.Children.
        /// </summary>
        public List<List<QuickGridCell>> cells = [];

        /// <summary>
        /// The index in T.Rows of the first data row shown. NavigateAsync may push it out of range,
        /// and DrawAsync pulls it back before drawing.
        /// </summary>
        public int CurrentRow = 0;

        /// <summary>
        /// True while NavigateAsync is moving and drawing. Wheel and button events that arrive then
        /// are dropped, not queued.
        /// </summary>
        public bool InProcess = false;

        public QuickGrid()
        {
            InitializeComponent();

            BottomPanel.Background = DGridColors.OddRowBackground;

            GoTop.Text = "|";
            PageUp.Text = "<<";
            LineUp.Text = "<";

            LineDown.Text = ">";
            PageDown.Text = ">>";
            GoBottom.Text = "|";

            //Add Rows, columns

            for (int i = 0; i <= Rows; i++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                Board.RowDefinitions.Add(rd);

            }

            // 101 columns give up to 100 data columns plus one spare column, which ResetCells
            // stretches to fill the remaining width.
            for (int i = 0; i <= 100; i++)
            {

                ColumnDefinition cd = new ColumnDefinition() { };
                Board.ColumnDefinitions.Add(cd);

            }


            for (int i = 0; i <= Rows; i++)
            {
                List<QuickGridCell> c = [];

                for (int j = 0; j <= 100; j++)
                {
                    QuickGridCell qc = new QuickGridCell("", this);

                    // Rows alternate by grid index. Row 0 first gets the even-row colours, then
                    // the header foreground and weight below override its text style.
                    if (i % 2 == 1)
                    {
                        qc.Foreground = DGridColors.OddRowForeground;
                        qc.Background = DGridColors.OddRowBackground;
                    }
                    else
                    {
                        qc.Foreground = DGridColors.EvenRowForeground;
                        qc.Background = DGridColors.EvenRowBackground;
                    }

                    if (i == 0)
                    {
                        qc.Foreground = Settings.Global.HighlightTextBoxBrush;
                        qc.FontWeight = FontWeights.DemiBold;
                    }

                    Grid.SetRow(qc, i);
                    Grid.SetColumn(qc, j);

                    Board.Children.Add(qc);
                    c.Add(qc);
                }
                cells.Add(c);
            }

            ResetCells();
        }

        /// <summary>
        /// Clears and hides every cell, sets all columns back to auto width, then shows grid rows
        /// 0..Rows for columns 0..T.Columns.Count inclusive. The last of these is the empty filler
        /// column, given star width so it absorbs the leftover space. Example: a 3-column table
        /// shows columns 0–3, with column 3 stretching. With more than 100 columns, index 101 would
        /// be out of range, and PaintAsync rejects that case before drawing.
        /// </summary>
        private void ResetCells()
        {
            // The cast in foreach expects every child of Board to be a QuickGridCell, as the
            // constructor adds.
            foreach (QuickGridCell qc in Board.Children)
            {
                qc.Text = "";
                qc.Visibility = Visibility.Collapsed;
            }

            for (int j = 0; j <= 100; j++)
            {
                Board.ColumnDefinitions[j].Width = GridLength.Auto;
            }

            if (T != null)
            {
                // only load visible cells

                for (int i = 0; i <= Rows; i++)
                {
                    for (int j = 0; j <= T.Columns.Count; j++)
                    {
                        cells[i][j].Visibility = Visibility.Visible;
                    }
                }

                Board.ColumnDefinitions[T.Columns.Count].Width = new GridLength(1, GridUnitType.Star);

            }
        }

        /// <summary>
        /// Measures one cell by placing a sample cell in PlaceHolder and forcing layout. It then
        /// sets Board's minimum height to Rows cell heights plus one unit per row and hides the
        /// placeholder. Example: 20-unit cells and Rows 15 give 15×20+15 = 315; the header row is
        /// not counted. ActualHeight is 0 until layout has run, so the result depends on the
        /// placeholder being laid out.
        /// </summary>
        public void SetHeight()
        {
            QuickGridCell qc = new QuickGridCell("Placeholder", this);

            PlaceHolder.Content = qc;
            PlaceHolder.UpdateLayout();

            Board.MinHeight = (qc.ActualHeight * Rows) + Rows;

            PlaceHolder.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Resets to the first row and redraws. The 100-column limit matches the 101-column pool,
        /// one of which is the filler. The exception is not caught here and reaches the caller.
        /// When T is null, only the position and status are cleared.
        /// </summary>
        public async Task<bool> PaintAsync()
        {
            CurrentRow = 0;
            Status.Text = "";

            if (T != null)
            {
                if (T.Columns.Count <= 100)
                {
                    await DrawAsync();
                }
                else
                {
                    throw new DorlenoException("Number of columns can not be greater than 100 !");
                }
            }

            return true;
        }

        public async Task<bool> DrawAsync()
        {
            bool done = false;
            int endRow = 0;
            int rows = 0;
            try
            {
                // Clamps to the last row first, then to zero, so an empty table (Count−1 = −1)
                // ends at 0. Example: 40 rows with CurrentRow 45 becomes 39.
                if (CurrentRow >= T.Rows.Count)
                {
                    CurrentRow = T.Rows.Count - 1;
                }

                if (CurrentRow < 0)
                {
                    CurrentRow = 0;
                }

                // Cells are cleared on every draw, so rows past the table's end stay empty on the
                // last page.
                ResetCells();
                int columns = T.Columns.Count;

                // Fills columns+1 header cells, with the filler column given empty text.
                for (int j = 0; j <= columns; j++)
                {
                    QuickGridCell qc = cells[0][j];
                    qc.Text = j < columns ? T.Columns[j].ColumnName : "";
                    qc.HorizontalContentAlignment = GetAlignment(j);
                }

                if (T.Rows.Count > 0)
                {
                    // endRow is exclusive. Example: 40 rows, CurrentRow 30 and Rows 15 give endRow
                    // 40, so table rows 30–39 fill grid rows 1–10.
                    endRow = Math.Min(T.Rows.Count, CurrentRow + Rows);

                    for (int i = CurrentRow; i < endRow; i++)
                    {
                        for (int j = 0; j < columns; j++)
                        {
                            string data = "";
                            if (j < T.Columns.Count)
                            {
                                data = GetValue(i, j);
                            }

                            // Shifts by CurrentRow and adds 1 to skip the header row.
                            QuickGridCell qc = cells[(i - CurrentRow) + 1][j];
                            qc.Text = data;

                            qc.HorizontalContentAlignment = GetAlignment(j);

                        }

                        rows += 1;
                    }

                    // The status uses 1-based numbers, for example "Rows 31-40 of the total rows
                    // 40".
                    Status.Text = "Rows " + ((T.Rows.Count > 0) ? (CurrentRow + 1) : 0) + "-" + endRow + " of the total rows " + T.Rows.Count;
                }
                else
                {
                    Status.Text = "0 Rows";
                }
                done = true;
            } 
            catch (Exception er)
            {
                //Show the error
                done = false;
                // Errors are shown and reported as false rather than rethrown, so navigation keeps
                // working after a bad draw.
                ExceptionMessage.ShowError(er, "Error");
            }

            await Task.Delay(10);
            return done;
        }

        /// <summary>
        /// Formats one cell by the lower-cased .NET type name of its column. The checks are
        /// substring tests run in sequence, so "int" covers Int16/32/64 and UInt types, and "byte"
        /// covers Byte and SByte. Decimals get four places, so 12.5 becomes "12.5000". Dates use
        /// the fixed pattern "dd:MM:yyyy", unlike the CSV export, which uses the global date
        /// format. DBNull and unmatched types such as Boolean, Single or Guid give an empty string.
        /// Number formatting follows the current culture.
        /// </summary>
        public string GetValue(int row, int column)
        {
            string r = "";
            string datatype = T.Columns[column].DataType.Name.ToLower();
            DataRow dr = T.Rows[row];

            if (datatype.Contains("byte") && dr[column] != DBNull.Value)
            {
                r = (dr[column]).ToString();
            }

            if (datatype.Contains("int") && dr[column] != DBNull.Value)
            {
                r = (dr[column]).ToString();
            }

            if (datatype.Contains("decimal") || datatype.Contains("numeric"))
            {
                if (dr[column] != DBNull.Value)
                {
                    r = ((decimal)dr[column]).ToString("F4");
                }
            }

            if (datatype.Contains("money") && dr[column] != DBNull.Value)
            {
                r = ((decimal)dr[column]).ToString("F4");
            }

            if (datatype.Contains("double") && dr[column] != DBNull.Value)
            {
                r = ((double)dr[column]).ToString();
            }

            if ((datatype == "date" || datatype == "datetime"))
            {
                if (dr[column] != DBNull.Value)
                {
                    r = ((DateTime)dr[column]).ToString("dd:MM:yyyy");
                }
            }

            if (datatype == "timespan" && dr[column] != DBNull.Value)
            {
                r = (dr[column]).ToString();
            }

            if (datatype == "datetimeoffset" && dr[column] != DBNull.Value)
            {
                r = (dr[column]).ToString();
            }

            if (datatype == "string" && dr[column] != DBNull.Value)
            {
                r = (string)dr[column];
            }

            return r;
        }

        /// <summary>
        /// Right-aligns by default, which suits numbers. Text, date and time columns, the filler
        /// column at index Count, and every column when the table has no rows are left-aligned.
        /// </summary>
        public HorizontalAlignment GetAlignment(int i)
        {
            HorizontalAlignment h = HorizontalAlignment.Right;
            if (T.Rows.Count == 0 || i == T.Columns.Count)
            {
                h = HorizontalAlignment.Left;
            }
            else
            {
                string datatype = T.Columns[i].DataType.Name.ToLower();

                if (datatype == "date" || datatype == "datetime" || datatype == "timespan" || datatype == "datetimeoffset" || datatype == "string")
                {
                    h = HorizontalAlignment.Left;
                }

            }
            return h;
        }

        /// <summary>
        /// A positive Delta, which is the wheel turned away from the user, moves up one row;
        /// otherwise the view moves down one row.
        /// </summary>
        public async void Grid_Wheel(object sender, MouseWheelEventArgs e)
        {
            await NavigateAsync((e.Delta > 0) ? "Up" : "Down");
        }

        /// <summary>
        /// Only moves CurrentRow and leaves the clamping to DrawAsync. Example with Rows 15: PageUp
        /// from row 5 gives −10, which is drawn from 0. GoBottom on 40 rows gives 25, showing rows
        /// 26–40. With fewer rows than Rows it goes negative and is drawn from 0. An unknown
        /// direction just redraws. The method does nothing when T has no rows and returns true in
        /// every case.
        /// </summary>
        public async Task<bool> NavigateAsync(string direction)
        {
            if (T.Rows.Count > 0)
            {
                // The draw awaits, so further UI events can run before it finishes. This flag
                // makes those overlapping calls return without moving.
                if (InProcess == false)
                {
                    try
                    {
                        InProcess = true;
                        switch (direction)
                        {
                            case "GoTop":
                                {
                                    CurrentRow = 0;
                                    break;
                                }

                            case "PageUp":
                                {
                                    CurrentRow = CurrentRow - Rows;
                                    break;
                                }

                            case "Up":
                                {
                                    CurrentRow = CurrentRow - 1;
                                    break;
                                }

                            case "Down":
                                {
                                    CurrentRow = CurrentRow + 1;
                                    break;
                                }

                            case "PageDown":
                                {
                                    CurrentRow = CurrentRow + Rows;
                                    break;
                                }

                            case "GoBottom":
                                {
                                    CurrentRow = T.Rows.Count - Rows;
                                    break;
                                }
                        }
                        await DrawAsync();
                    }
                    catch (Exception er)
                    {
                        ExceptionMessage.ShowError(er, "Error");
                    }
                    finally
                    {
                        // Cleared in finally, so a failed draw does not leave navigation locked.
                        InProcess = false;
                    }

                    await Task.Delay(10);
                }
            }
            return true;
        }

        /// <summary>
        /// The task is discarded. NavigateAsync catches and shows its own drawing errors.
        /// </summary>
        private void Go_Top(object sender, MouseButtonEventArgs e)
        {
            _ = NavigateAsync("GoTop");
        }

        private void Page_Up(object sender, MouseButtonEventArgs e)
        {
            _ = NavigateAsync("PageUp");
        }

        private void Line_Up(object sender, MouseButtonEventArgs e)
        {
            _ = NavigateAsync("Up");
        }

        private void Line_Down(object sender, MouseButtonEventArgs e)
        {
            _ = NavigateAsync("Down");
        }

        private void Page_Down(object sender, MouseButtonEventArgs e)
        {
            _ = NavigateAsync("PageDown");
        }

        private void Go_Bottom(object sender, MouseButtonEventArgs e)
        {
            _ = NavigateAsync("GoBottom");
        }

        /// <summary>
        /// Asks for a folder and file name, builds folder\name.CSV, deletes any existing file, and
        /// starts WriteCSVAsync without awaiting it. The handler returns while the file is still
        /// being written, and WriteCSVAsync reports its own success or failure. A null or empty
        /// table raises DorlenoException, which the catch below shows as an error.
        /// </summary>
        private void Export_Click(object sender, MouseButtonEventArgs e)
        {
            string fileName = "";
            try
            {
                if (T != null && T.Rows.Count > 0)
                {
                    Printer.CheckDataPath();

                    FileFolder fileFolder = new FileFolder
                    {
                        FileName = "Export"
                    };
                    fileFolder.ShowDialog();

                    if (!fileFolder.IsCancelled)
                    {
                        fileName = fileFolder.FolderName + @"\" + fileFolder.FileName + ".CSV";
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }

                        _ = WriteCSVAsync(fileName);

                    }
                }
                else
                {
                    throw new DorlenoException("No data to export !");
                }
            }
            catch (Exception er)
            {
                ExceptionMessage.ShowError(er, "Error");
            }

        }

        /// <summary>
        /// Writes a header line of column names, then one line per table row, passing each field
        /// through CsvField. Only string, int, decimal (four places) and DateTime (in the global
        /// date format) values are written. Other types and DBNull become empty fields, so each
        /// line keeps one field per column. The control is disabled while writing. The finally
        /// block closes the writer and re-enables the control even on error, and the success
        /// message appears only when every row was written.
        /// </summary>
        public async Task<bool> WriteCSVAsync(string fileName)
        {
            bool done = false;

            IsEnabled = false;

            string dateFormatString = Settings.Global.DateFormatString;
            StreamWriter w = null;

            try
            {
                Printer.CheckDataPath();
                // The existing file is deleted here as well, because this method is public and can
                // be called without Export_Click.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // This StreamWriter constructor creates or overwrites the file and writes UTF-8
                // without a byte order mark.
                w = new StreamWriter(fileName);
                StringBuilder sb = new StringBuilder();

                bool first = true;
                for (int j = 0; j < T.Columns.Count; j++)
                {
                    sb.Append(((first) ? "" : ",") + CsvField(T.Columns[j].ColumnName));
                    first = false;
                }

                await w.WriteLineAsync(sb.ToString());
                foreach (DataRow dr in T.Rows)
                {
                    sb.Clear();

                    first = true;
                    for (int j = 0; j < T.Columns.Count; j++)
                    {

                        string data = "";
                        // Values are read by column name here, not by index as in GetValue.
                        if (dr[T.Columns[j].ColumnName] != DBNull.Value)
                        {
                            if (T.Columns[j].DataType == typeof(String))
                            {
                                data = (string)dr[T.Columns[j].ColumnName];
                            }

                            if (T.Columns[j].DataType == typeof(int))
                            {
                                data = ((int)dr[T.Columns[j].ColumnName]).ToString();
                            }

                            if (T.Columns[j].DataType == typeof(decimal))
                            {
                                data = ((decimal)dr[T.Columns[j].ColumnName]).ToString("F4");
                            }

                            if (T.Columns[j].DataType == typeof(DateTime))
                            {
                                data = ((DateTime)dr[T.Columns[j].ColumnName]).ToString(dateFormatString);
                            }
                        }

                        sb.Append(((first) ? "" : ",") + CsvField(data));
                        first = false;

                    }

                    await w.WriteLineAsync(sb.ToString());
                }

                done = true;
            }
            catch (Exception er)
            {
                done = false;
                ExceptionMessage.ShowError(er, "Error");
            }
            finally
            {
                if (w != null)
                {
                    w.Close();
                }

                IsEnabled = true;
            }

            if (done)
            {
                AlertBox.MessageBoxEx("Table is exported to file\n" + fileName, "Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return done;
        }

        /// <summary>
        /// Quotes a CSV field when it contains a comma, quote or line break, doubling inner quotes.
        /// </summary>
        internal static string CsvField(string s)
        {
            // Example: a,b is written as "a,b" and He said "hi" as "He said ""hi""". Text without
            // these characters passes through unchanged.
            if (s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            }
            return s;
        }

    }
}
