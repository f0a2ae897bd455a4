/*
 * Turns one pair of columns from a source DGrid into a two-column XY table that the user can edit
 * and then draw as a bar or pie chart. On load, the source grid's active columns are split into X
 * candidates (string, date) and Y candidates (integer, decimal) for the two axis pickers. The
 * shared DataTable T is then built and bound to XYGrid. Reading data exports the source grid
 * asynchronously, and FillData refills T from the chosen columns. The Bar and Pie buttons replace
 * the chart control, and DrawGraph feeds T's rows into it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Data.SqlTypes;
using Microsoft.Data.SqlClient;

using Line = System.Windows.Shapes.Line;

namespace Dorleno
{
    public partial class DGridGraphs : Window
    {
        public DGrid Grid;
        /// <summary>
        /// "B" selects the bar chart and "P" the pie chart; DrawGraph treats any value other than
        /// "P" as a bar chart.
        /// </summary>
        public string ChartType = "B";
        private DGridDataType XDataType = DGridDataType.String;
        private DGridDataType YDataType = DGridDataType.Decimal;
        /// <summary>
        /// Set while a chart is being built so that a second Bar or Pie click is ignored until the
        /// first finishes.
        /// </summary>
        public bool Processing;
        /// <summary>
        /// Holds the XAXIS (string) and YAXIS (decimal) columns; XYGrid displays it, FillData fills
        /// it and DrawGraph reads it.
        /// </summary>
        private DataTable T;

        private List<DGridColumn> XCols;
        private List<DGridColumn> YCols;

        public DGridGraphs()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            XCols = [];
            YCols = [];
            // Columns of any other data type go to neither picker, so they can never be charted.
            foreach (DGridColumn C in Grid.ActiveColumns)
            {
                switch (C.DataType)
                {
                    case DGridDataType.String:
                    case DGridDataType.DateTime:
                        XCols.Add(C);
                        break;
                    case DGridDataType.Integer:
                    case DGridDataType.Decimal:
                        YCols.Add(C);
                        break;
                }
            }
            XAxis.ItemsSource = XCols;
            YAxis.ItemsSource = YCols;
            // T must exist before StartGrid, because StartGrid hands it to the grid's BrowseTable.
            CreateGraphTable();
            StartGrid();
        }

        public void StartGrid()
        {
            // The X column fills the remaining width, while the Y column below has a fixed width
            // of 108.
            var C = new DGridColumn(DGridColumnType.TextBox, XYGrid);
            C.DataType = DGridDataType.String;
            C.Header = "X-Axis";
            C.Footer = "";
            C.FieldName = "XAXIS";
            C.FillGrid = true;
            XYGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, XYGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Y-AXIS";
            C.Footer = "";
            C.FieldName = "YAXIS";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            XYGrid.Columns.Add(C);

            // The field names XAXIS and YAXIS must match T's column names, because ProcessData
            // writes into the edit row by those names.
            XYGrid.BrowseData = new BrowseTable(XYGrid, T);
            XYGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            XYGrid.ProcessData = new DGridProcessData(ProcessData);
            XYGrid.Start();
        }

        /// <summary>
        /// For an edit key or Return, opens a text editor on an XAXIS cell or a number editor on a
        /// YAXIS cell; it returns true only for Return, which ends key handling.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            var Q = false; // set to true as exit !
            var gc = Grid.ActiveColumns[Grid.CurrentColumn];
            var dR = Grid.BrowseData.GetRow(Grid.CurrentRow);
            bool isEdit = DGrid.IsEditKey(Key);
            if (isEdit || Key == Key.Return)
            {
                switch (gc.FieldName)
                {
                    case "XAXIS":
                        XYGrid.SetEditMode(DGridEditBoxType.TextBox, null);
                        break;
                    case "YAXIS":
                        XYGrid.SetEditMode(DGridEditBoxType.NumberBox, null);
                        break;
                }
                if(Key == Key.Return)
                {
                    Q = true;
                }
            }
            return Q; // exit after processing this key !
        }

        /// <summary>
        /// Copies the finished edit into the edit row: XAXIS gets the raw text and YAXIS the number
        /// box amount; other columns are left untouched, and the edit is always accepted.
        /// </summary>
        public bool ProcessData(DGrid Grid, DGridEditBoxType EditType)
        {
            switch (Grid.EditColumn.FieldName)
            {
                case "XAXIS":
                    Grid.EditRow["XAXIS"] = Grid.TextBox.Text;
                    break;
                case "YAXIS":
                    Grid.EditRow["YAXIS"] = Grid.NumberBox.Amount;
                    break;
            }
            return true;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void CreateGraphTable()
        {
            T = new DataTable();
            DataColumn T1c = new DataColumn("XAXIS", typeof(System.String));
            T.Columns.Add(T1c);
            T1c = new DataColumn("YAXIS", typeof(System.Decimal));
            T.Columns.Add(T1c);
        }

        private void ReadData_Click(object sender, RoutedEventArgs e)
        {
            // A SelectedIndex of -1 means nothing is picked, so both axes must be chosen before
            // reading.
            if (XAxis.SelectedIndex >= 0 && YAxis.SelectedIndex >= 0)
            {
                // Not awaited; ReadDataAsync catches and shows its own exceptions and always
                // returns true.
                ReadDataAsync();
            }
            else
            {
                MessageBox.Show("X and Y axis" + "\n" +
                    "must be selected !",
                this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public async Task<bool> ReadDataAsync()
        {
            WaitBox.StartWait();
            // Reading, row edits and chart buttons are disabled while T is refilled; the finally
            // block turns them back on even after an error.
            ReadData.IsEnabled = NewRow.IsEnabled = DeleteRow.IsEnabled = BarChart.IsEnabled = PieChart.IsEnabled = false;
            try
            {
                var E = new DGridExport(Grid, this.Title);
                // FillData runs only when the export reports a successful read, so a failed read
                // leaves the previous rows in T.
                if (await E.ReadData())
                {
                    FillData(E);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                BarChart.IsEnabled = PieChart.IsEnabled = ReadData.IsEnabled = NewRow.IsEnabled = DeleteRow.IsEnabled = true;
                WaitBox.StopWait();
            }
            return true;
        }

        public void FillData(DGridExport Export)
        {
            // The pickers are read at fill time, and their data types decide how each cell is
            // converted below.
            string XFN = ((DGridColumn)XAxis.SelectedItem).FieldName;
            XDataType = ((DGridColumn)XAxis.SelectedItem).DataType;
            string YFN = ((DGridColumn)YAxis.SelectedItem).FieldName;
            YDataType = ((DGridColumn)YAxis.SelectedItem).DataType;
            // Each read replaces all earlier rows, including rows the user added or edited by
            // hand.
            T.Rows.Clear();
            foreach (DataRow XR in Export.Table.Rows)
            {
                // A row whose X value is DBNull or an empty string stays with Xn empty and is
                // skipped below.
                string Xn = "";
                if (XR[XFN] != System.DBNull.Value)
                {
                    if (XDataType == DGridDataType.String)
                    {
                        Xn = (string)XR[XFN];
                    }
                    else
                    {
                        // Any non-string X must be a date here, since XCols only ever holds String
                        // and DateTime columns; it is turned into text with the global date
                        // format.
                        Xn = ((DateTime)XR[XFN]).ToString(Settings.Global.DateFormatString);
                    }
                }
                if (!String.IsNullOrEmpty(Xn))
                {
                    // A null Y value is charted as 0.
                    decimal Yn = 0;
                    if (XR[YFN] != System.DBNull.Value)
                    {
                        if (YDataType == DGridDataType.Decimal)
                        {
                            Yn = (decimal)XR[YFN];
                        }
                        else
                        {
                            // Integer columns are widened to decimal so that YAXIS holds a single
                            // type.
                            Yn = (int)XR[YFN];
                        }
                    }
                    // IsChecked != false is true when the box is checked or indeterminate; for
                    // example, with Zero unchecked a row with Y = 0 is dropped, while a row with Y
                    // = 5 is always kept.
                    if (Yn != 0 || Zero.IsChecked != false)
                    {
                        DataRow dR = T.NewRow();
                        dR["XAXIS"] = Xn;
                        dR["YAXIS"] = Yn;
                        T.Rows.Add(dR);
                    }
                }
            }
            // headers
            XYGrid.Columns[0].Header = ((DGridColumn)XAxis.SelectedItem).Header;
            // The grid headers and the Y number format follow the chosen source columns, so
            // changing the pickers only shows after the next read.
            XYGrid.Columns[1].Header = ((DGridColumn)YAxis.SelectedItem).Header;
            XYGrid.Columns[1].FormatString = ((DGridColumn)YAxis.SelectedItem).FormatString;
            XYGrid.Reset();
        }

        private void Bar_Click(object sender, RoutedEventArgs e)
        {
            // An empty T shows a message instead of an empty chart.
            if (T.Rows.Count > 0)
            {
                // A click that arrives while Processing is set is ignored without any message.
                if (!Processing)
                {
                    try
                    {
                        Processing = true;
                        ChartType = "B";
                        ChartArea.Margin = new Thickness(6, 0, 0, 0);
                        // Clearing first leaves the new chart as Children[0], which is where
                        // DrawGraph casts it from.
                        ChartArea.Children.Clear();
                        // The bar chart receives the X-axis height from the XAxisHeight number box
                        // and the Y column's format for its value labels.
                        ChartArea.Children.Add(new BarLineChart((double)XAxisHeight.Amount)
                            { 
                                StringFormat = ((DGridColumn)YAxis.SelectedItem).FormatString,
                                SortItems = (bool)Sort.IsChecked
                            }
                        );
                        DrawGraph();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                    finally
                    {
                        // Processing is reset in finally, so a chart that failed to draw does not
                        // block later clicks.
                        Processing = false;
                    }
                }
            }
            else
            {
                MessageBox.Show("No data for display !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Pie_Click(object sender, RoutedEventArgs e)
        {
            if (T.Rows.Count > 0)
            {
                if (!Processing)
                {
                    try
                    {
                        Processing = true;
                        // Same steps as the bar chart, but ChartType "P" makes DrawGraph cast
                        // Children[0] to PieChart.
                        ChartType = "P";
                        ChartArea.Margin = new Thickness(6, 0, 0, 0);
                        ChartArea.Children.Clear();
                        ChartArea.Children.Add(new PieChart() 
                            { 
                                StringFormat = ((DGridColumn)YAxis.SelectedItem).FormatString,
                                SortItems = (bool)Sort.IsChecked
                            }
                        );
                        DrawGraph();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                    finally
                    {
                        Processing = false;
                    }
                }
            }
            else
            {
                MessageBox.Show("No data for display !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Adds one item per row of T to the chart created by the last Bar or Pie click, then sets
        /// its title and draws it; ChartType must match the control in Children[0], or the cast
        /// fails.
        /// </summary>
        public void DrawGraph()
        {
            foreach (DataRow R in T.Rows)
            {
                // Each bar item gets a one-element value array, which matches the single series
                // title set below.
                if (ChartType == "P")
                {
                    ((PieChart)ChartArea.Children[0]).GraphItems.Add(new PieChartItem((string)R["XAXIS"], (decimal)R["YAXIS"]));
                }
                else
                {
                    ((BarLineChart)ChartArea.Children[0]).GraphItems.Add(new BarChartItem((string)R["XAXIS"], [(decimal)R["YAXIS"]]));
                }
            }
            if (ChartType == "P")
            {
                var PC = (PieChart)ChartArea.Children[0];
                // The title comes from the Caption box at draw time, not from when the chart was
                // created.
                PC.Title = Caption.Text;
                PC.ParentWindow = this;
                PC.DrawPieChart();
            }
            else
            {
                var BL = (BarLineChart)ChartArea.Children[0];
                BL.Title = Caption.Text;
                // Only one series exists, and it is named after the chosen Y column's header.
                BL.Titles = [((DGridColumn)YAxis.SelectedItem).Header];
                BL.ParentWindow = this;
                BL.DrawBarLineChart();
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Removes the grid's current row from the table that DrawGraph draws from.
            XYGrid.DeleteTableRow();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            // The new row starts with placeholder text and Y = 0, so it passes the non-empty X
            // that DrawGraph's string cast needs.
            var iR = XYGrid.GetTable().NewRow();
            iR["XAXIS"] = "[ New Row ]";
            iR["YAXIS"] = 0;
            XYGrid.RepositionTableNewRow(iR);
        }

    } // class

} // namespace
