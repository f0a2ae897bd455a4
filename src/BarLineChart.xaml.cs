/*
 * Draws a chart of grouped decimal values in a WPF control and offers colour, print and table
 * views of the same data. The caller fills GraphItems and Titles and then calls DrawBarLineChart,
 * which formats each item, scales Total and adds a BarChartBoard to GraphHolder. The board's
 * OnRender calls back into Render, which draws the frame and then either bars or lines, depending
 * on whether every value can get a 10-unit slot. Colour and opacity handlers request a redraw by
 * incrementing Board.Render, and Started keeps them and Render idle until the first
 * DrawBarLineChart call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Windows.Shapes;
using Dorleno.Configuration;

namespace Dorleno
{
    public partial class BarLineChart : UserControl
    {
        /// <summary>
        /// Used as the caption for printing and for error messages from the bar dialog.
        /// </summary>
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(BarLineChart), new FrameworkPropertyMetadata("Bar Chart"));
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        /// <summary>
        /// Has the same default text as Title; BuildLegends replaces it with a warning when any
        /// legend value is negative.
        /// </summary>
        public static DependencyProperty DetailsProperty = DependencyProperty.Register("Details", typeof(string), typeof(BarLineChart), new FrameworkPropertyMetadata("Bar Chart"));
        public string Details { get { return (string)GetValue(DetailsProperty); } set { SetValue(DetailsProperty, value); } }
        /// <summary>
        /// Copied into every item by DrawBarLineChart and used for the legend and table values; the
        /// axis labels use Settings.Global.NumberFormat instead.
        /// </summary>
        public static DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(BarLineChart), new FrameworkPropertyMetadata("F0"));
        public string StringFormat { get { return (string)GetValue(StringFormatProperty); } set { SetValue(StringFormatProperty, value); } }
        /// <summary>
        /// DrawBarLineChart overwrites GraphWidth and GraphHeight from BoxWidth and BoxHeight, so
        /// setting them directly lasts only until the next draw call.
        /// </summary>
        public static DependencyProperty GraphWidthProperty = DependencyProperty.Register("GraphWidth", typeof(double), typeof(BarLineChart), new FrameworkPropertyMetadata(400.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double GraphWidth { get { return (double)GetValue(GraphWidthProperty); } set { SetValue(GraphWidthProperty, value); } }
        public static DependencyProperty GraphHeightProperty = DependencyProperty.Register("GraphHeight", typeof(double), typeof(BarLineChart), new FrameworkPropertyMetadata(400.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double GraphHeight { get { return (double)GetValue(GraphHeightProperty); } set { SetValue(GraphHeightProperty, value); } }
        /// <summary>
        /// Height of the band kept below the plot for the rotated item titles; the plot area is
        /// GraphHeight minus XAxis.
        /// </summary>
        public static DependencyProperty XAxisProperty = DependencyProperty.Register("XAxis", typeof(double), typeof(BarLineChart), new FrameworkPropertyMetadata(80.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double XAxis { get { return (double)GetValue(XAxisProperty); } set { SetValue(XAxisProperty, value); } }
        public static DependencyProperty BoxWidthProperty = DependencyProperty.Register("BoxWidth", typeof(double), typeof(BarLineChart), new FrameworkPropertyMetadata(424.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double BoxWidth { get { return (double)GetValue(BoxWidthProperty); } set { SetValue(BoxWidthProperty, value); } }
        public static DependencyProperty BoxHeightProperty = DependencyProperty.Register("BoxHeight", typeof(double), typeof(BarLineChart), new FrameworkPropertyMetadata(424.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double BoxHeight { get { return (double)GetValue(BoxHeightProperty); } set { SetValue(BoxHeightProperty, value); } }
        /// <summary>
        /// True enables the random-colour button; false instead lets a click on a legend swatch
        /// open the colour picker.
        /// </summary>
        public static DependencyProperty AutoColorProperty = DependencyProperty.Register("AutoColor", typeof(bool), typeof(BarLineChart), new FrameworkPropertyMetadata(true));
        public bool AutoColor { get { return (bool)GetValue(AutoColorProperty); } set { SetValue(AutoColorProperty, value); } }
        /// <summary>
        /// Read on every draw and pushed as opacity around each bar and line segment.
        /// </summary>
        public static DependencyProperty BarChartOpacityProperty = DependencyProperty.Register("BarChartOpacity", typeof(double), typeof(BarLineChart), new FrameworkPropertyMetadata(1.0));
        public double BarChartOpacity { get { return (double)GetValue(BarChartOpacityProperty); } set { SetValue(BarChartOpacityProperty, value); } }
        /// <summary>
        /// When true, GraphItems is sorted in place by Title on each DrawBarLineChart call.
        /// </summary>
        public static DependencyProperty SortItemsProperty = DependencyProperty.Register("SortItems", typeof(bool), typeof(BarLineChart), new FrameworkPropertyMetadata(false));
        public bool SortItems { get { return (bool)GetValue(SortItemsProperty); } set { SetValue(SortItemsProperty, value); } }
        /// <summary>
        /// Copied into BrushOne by Initialize and again at the end of DrawBarLineChart, so a colour
        /// picked for the first series is replaced on the next draw call.
        /// </summary>
        public static DependencyProperty DefaultBrushProperty = DependencyProperty.Register("DefaultBrush", typeof(SolidColorBrush), typeof(BarLineChart), new FrameworkPropertyMetadata(Brushes.Chocolate));
        public SolidColorBrush DefaultBrush { get { return (SolidColorBrush)GetValue(DefaultBrushProperty); } set { SetValue(DefaultBrushProperty, value); } }

        /// <summary>
        /// Created in DrawBarLineChart and used by DrawFrame, which Render reaches only after
        /// Started is set.
        /// </summary>
        Pen P;
        public double LineWidth = 0.25;
        /// <summary>
        /// Top of the value scale: the largest absolute value among all items, rounded up by
        /// SetTotal. Bar heights and line points are fractions of it.
        /// </summary>
        public decimal Total;

        /// <summary>
        /// Series colours chosen by value index through GetBrush; every index of 2 or more uses
        /// BrushThree.
        /// </summary>
        public Brush BrushOne { get; set; }
        public Brush BrushTwo { get; set; }
        public Brush BrushThree { get; set; }
        /// <summary>
        /// Series names; DrawBarLineChart copies this list into every item, and the legend and
        /// table use at most its first three entries.
        /// </summary>
        public List<string> Titles { get; set; }

        /// <summary>
        /// Each item is one group on the x axis. Render, SetLegend and DrawLineGraph use the first
        /// item's Numbers count for all items.
        /// </summary>
        public List<BarChartItem> GraphItems;
        public BarChartBoard Board;
        /// <summary>
        /// Built on the first Table_Click; while it is null the grid has not been set up.
        /// </summary>
        public DataTable T;

        /// <summary>
        /// Builds an empty table with a string column for the group title and three string columns
        /// for formatted values, so values past the third are not stored.
        /// </summary>
        public static DataTable GetGraphTable()
        {
            DataTable T = new DataTable();
            DataColumn dataColumn = new DataColumn("XAXIS", typeof(string));
            DataColumn dataColumn1 = new DataColumn("YAXISA", typeof(string));
            DataColumn dataColumn2 = new DataColumn("YAXISB", typeof(string));
            DataColumn dataColumn3 = new DataColumn("YAXISC", typeof(string));
            T.Columns.Add(dataColumn);
            T.Columns.Add(dataColumn1);
            T.Columns.Add(dataColumn2);
            T.Columns.Add(dataColumn3);
            return T;
        }

        public Window ParentWindow { get; set; }
        /// <summary>
        /// Set at the end of DrawBarLineChart; Render and the event handlers return early while it
        /// is false.
        /// </summary>
        public bool Started;

        public BarLineChart()
        {
            InitializeComponent();
            Initialize();
        }
        public BarLineChart(double xAxis)
        {
            this.XAxis = xAxis;
            InitializeComponent();
            Initialize();
        }
        /// <summary>
        /// Sets the starting brushes and series names and replaces GraphItems with an empty list,
        /// so items must be added after construction.
        /// </summary>
        public void Initialize()
        {
            BrushOne = DefaultBrush;
            BrushTwo = Settings.Global.GeneralHighlight;
            BrushThree = Brushes.Green;
            Titles = new List<string>() { "One", "Two", "Three" };
            GraphItems = new List<BarChartItem>();
        }
        /// <summary>
        /// Order matters: items get Titles and formatted text first, Total is taken from their
        /// values and rounded, and only then is the board created, because its rendering reads
        /// Total.
        /// </summary>
        public void DrawBarLineChart()
        {
            P = new Pen(Settings.Global.BorderBrush, LineWidth);

            Total = 0;

            GraphWidth = BoxWidth;
            GraphHeight = BoxHeight;
            if (SortItems) GraphItems.Sort(new BarChartItemComparer());

            foreach (BarChartItem d in this.GraphItems)
            {
                d.Titles = Titles;
                d.StringFormat = StringFormat;
                d.SetDisplayNumbers();
                // Absolute values are used, so negative values are scaled against the same top as
                // positive ones.
                foreach (decimal i in d.Numbers) Total = Math.Max(Total, Math.Abs(i));
            }
            SetTotal();
            Board = new BarChartBoard(this);
            Grid.SetRow(Board, 1);
            Grid.SetColumn(Board, 0);
            Board.Margin = new Thickness(0, 0, 0, 0);
            Board.Width = GraphWidth;
            Board.Height = GraphHeight;
            Board.ClipToBounds = true;
            Board.SnapsToDevicePixels = true;
            GraphHolder.Children.Add(Board);

            // Restores the first series colour to DefaultBrush, replacing any colour chosen
            // earlier.
            BrushOne = DefaultBrush;
            Started = true;
        }
        public void SetTotal()
        {
            // Rounds Total up to the next 1/40 step of the power of ten just above its
            // whole-number digit count, so the four axis labels come out as round figures.
            // Example: Total 730 gives "730".Length 3, i = 1000, steps of 25, and Total becomes
            // 750. The division i / 40 is decimal division, so when i is below 40 (Total under 10)
            // the steps are fractions of a unit and Total is rounded up to them. A Total that prints with nine or more
            // digits makes i too large for int.Parse to accept.
            int i = int.Parse("1" + new string('0', (Total.ToString("F0").Length)));
            // The loop always finds a step, because Total is below i and j = 40 reaches i itself.
            // A Total of 0 gives i = 10 and becomes 0.25 at j = 1, so Total is above zero after
            // this call.
            for (int j = 1; j <= 40; j++)
            {
                if (Total <= i / 40m * j)
                {
                    Total = i / 40m * j;
                    break;
                }
            }
        }
        /// <summary>
        /// Shows one swatch and name per value of the first item, up to three. It needs GraphItems
        /// to be non-empty and Titles to have an entry for each swatch shown; Render calls it only
        /// when items exist.
        /// </summary>
        public void SetLegend()
        {
            if (GraphItems[0].Numbers.Count > 0)
            {
                OneColor.Fill = BrushOne;
                OneTitle.Text = Titles[0];
            }
            if (GraphItems[0].Numbers.Count > 1)
            {
                TwoColor.Fill = BrushTwo;
                TwoTitle.Text = Titles[1];
            }
            if (GraphItems[0].Numbers.Count > 2)
            {
                ThreeColor.Fill = BrushThree;
                ThreeTitle.Text = Titles[2];
            }
        }
        /// <summary>
        /// Called from BarChartBoard.OnRender. It chooses bars when GraphWidth gives each value a
        /// 10-unit slot. Example: width 424 allows 42 slots, so 14 items of 3 values (42) are drawn
        /// as bars and 15 items (45) as lines.
        /// </summary>
        public void Render(DrawingContext dc)
        {
            if (Started == false) return;

            // The clamp writes to the XAxis property itself, so it keeps the band between 40 units
            // and half the height for every later draw.
            if (XAxis < 40) XAxis = 40;
            if (XAxis > GraphHeight / 2) XAxis = GraphHeight / 2;

            this.DrawFrame(dc);
            if (GraphItems.Count > 0)
            {
                int z = GraphItems.Count * GraphItems[0].Numbers.Count;
                if ((int)(GraphWidth / 10.0) >= z)
                {
                    this.DrawBarGraph(dc);
                }
                else
                {
                    this.DrawLineGraph(dc);
                }
                SetLegend();
                BuildLegends();
            }
        }
        /// <summary>
        /// Rewrites the text legend on every render; it clears the inlines first so repeated
        /// renders do not add duplicate text. Each line pairs a title with the value at the same
        /// index.
        /// </summary>
        public void BuildLegends()
        {
            BarLegend.Inlines.Clear();
            for (int i = 0; i < GraphItems.Count; i++)
            {
                BarChartItem G = GraphItems[i];
                if (i > 0) HelpWriter.WriteNewLine(HelpWriter.WriteNewLine(BarLegend));
                HelpWriter.WriteSmallHighlight(BarLegend, G.Title);
                for (int j = 0; j < G.Titles.Count; j += 1)
                {
                    HelpWriter.WriteSmall(HelpWriter.WriteNewLine(BarLegend), G.Titles[j] + " : " + G.Numbers[j].ToString(G.StringFormat));
                    if (G.Numbers[j] < 0) Details = "Some figures are negative !";
                }
            }
        }

        /// <summary>
        /// Draws the plot outline and gridlines at quarter heights of GraphHeight minus XAxis. Each
        /// gridline is labelled at both edges with its share of Total. Example: Total 750 gives 750
        /// at the top, then 562.5, 375 and 187.5 going down, shown in the global number format.
        /// </summary>
        public void DrawFrame(DrawingContext dc)
        {
            double YAxisH = GraphHeight - XAxis;

            dc.DrawRectangle(Brushes.Transparent, P, new Rect(new Point(0, 0), new Size(GraphWidth, YAxisH)));
            dc.DrawLine(P, new Point(0, YAxisH / 4), new Point(GraphWidth, YAxisH / 4));
            dc.DrawLine(P, new Point(0, YAxisH / 2), new Point(GraphWidth, YAxisH / 2));
            dc.DrawLine(P, new Point(0, YAxisH * 3 / 4), new Point(GraphWidth, YAxisH * 3 / 4));

            FormattedText f = GetFormattedText(Total.ToString(Settings.Global.NumberFormat));
            dc.DrawText(f, new Point(2, 2));
            dc.DrawText(f, new Point(GraphWidth - f.Width - 2, 2));

            f = GetFormattedText((Total * 3 / 4).ToString(Settings.Global.NumberFormat));
            dc.DrawText(f, new Point(2, YAxisH / 4 + 2));
            dc.DrawText(f, new Point(GraphWidth - f.Width - 2, YAxisH / 4 + 2));

            f = GetFormattedText((Total / 2).ToString(Settings.Global.NumberFormat));
            dc.DrawText(f, new Point(2, YAxisH / 2 + 2));
            dc.DrawText(f, new Point(GraphWidth - f.Width - 2, YAxisH / 2 + 2));

            f = GetFormattedText((Total / 4).ToString(Settings.Global.NumberFormat));
            dc.DrawText(f, new Point(2, YAxisH * 3 / 4 + 2));
            dc.DrawText(f, new Point(GraphWidth - f.Width - 2, YAxisH * 3 / 4 + 2));
        }
        /// <summary>
        /// Every value takes a 10-unit slot. A further 10 units is left after each group when the
        /// total width still fits. Example: 3 items of 3 values need 90 + 20 = 110 units, which
        /// fits in 424, so gaps are used.
        /// </summary>
        public void DrawBarGraph(DrawingContext dc)
        {
            double x = 0;
            bool groupGap = false;
            double barMargin = 1;

            Pen barBorder = new Pen(Brushes.Transparent, 1);
            double YAxisH = GraphHeight - XAxis;
            if ((GraphItems.Count * (GraphItems[0].Numbers.Count * 10)) + ((GraphItems.Count - 1) * 10) <= GraphWidth) groupGap = true;
            foreach (BarChartItem d in GraphItems)
            {
                double xx = x;
                for (int i = 0; i < d.Numbers.Count; i++)
                {
                    double h = 0;
                    // Total is at least every absolute value after SetTotal, so h is at most the
                    // plot height. The Total > 0 check leaves bars flat if Total is zero.
                    if (Total > 0) h = Math.Abs(YAxisH * (double)(d.Numbers[i] / Total));
                    Brush xBrush;
                    // Negative values are drawn red whatever their series and still rise from the
                    // baseline, because h uses the absolute value.
                    if (d.Numbers[i] >= 0) xBrush = GetBrush(i); else xBrush = Brushes.Red;
                    dc.PushOpacity(BarChartOpacity);
                    // barMargin leaves a 1-unit margin on each side, so each bar is 8 units wide within
                    // its 10-unit slot.
                    dc.DrawRectangle(xBrush, barBorder, new Rect(x + barMargin, YAxisH - h, 10 - (2 * barMargin), h));
                    dc.Pop();
                    x += 10;
                }
                if (groupGap) x += 10;
                // Places the title near the middle of the group. Example: a group starting at 0
                // with 3 values puts it at (10 * 4) / 2 = 20. 10 * (n + 1) is always even, so the
                // integer division loses nothing.
                xx += ((10 * (d.Numbers.Count + 1)) / 2) - 0;
                // Rotating 90 degrees about the text origin makes the title run downward into the
                // XAxis band below the baseline.
                RotateTransform rt = new RotateTransform(90, xx, YAxisH + 2);
                dc.PushTransform(rt);
                FormattedText f = GetFormattedText(d.Title);
                dc.DrawText(f, new Point(xx, YAxisH + 2));
                dc.Pop();
            }
        }
        public Brush GetBrush(int i)
        {
            if (i == 0) return BrushOne;
            if (i == 1) return BrushTwo;
            return BrushThree;
        }
        /// <summary>
        /// Draws one line per value index across all items. Each item's point sits at the right
        /// edge of its share of the width; the first segment starts at x = 0 at the first point's
        /// height. Example: 4 items on width 400 give points at 100, 200, 300 and 400.
        /// </summary>
        public void DrawLineGraph(DrawingContext dc)
        {
            double xx = 0;
            int rows = GraphItems[0].Numbers.Count;
            double ww = GraphWidth / GraphItems.Count;
            double hh = GraphHeight - XAxis;
            for (int c = 0; c < rows; c++)
            {
                bool firstPointDrawn = false;
                Point pa = new Point(0, 0);
                Point pz = new Point(0, 0);
                Pen pen = new Pen(GetBrush(c), 1);
                foreach (BarChartItem d in GraphItems)
                {
                    double h = 0;
                    // Y is measured down from the top: a value equal to Total lands at 0 and zero
                    // lands at the baseline hh. A negative value gives more than hh, so its point
                    // falls in the label band.
                    if (Total > 0) h = Math.Abs(hh - (hh * (double)(d.Numbers[c] / Total)));
                    if (!firstPointDrawn) pa.Y = h;
                    pz.X = pz.X + ww;
                    pz.Y = h;
                    dc.PushOpacity(BarChartOpacity);
                    dc.DrawLine(pen, pa, pz);
                    dc.Pop();
                    pa.X = pz.X;
                    pa.Y = pz.Y;
                    // Only the first series places titles, and only when a point is more than 20
                    // units past the last label. Example: with ww = 8, labels fall at 24, 48 and
                    // so on, which is every third item.
                    if (c == 0 && pa.X - xx > 20)
                    {
                        xx = pa.X;
                        RotateTransform rt = new RotateTransform(90, xx, hh + 2);
                        dc.PushTransform(rt);
                        FormattedText f = GetFormattedText(d.Title);
                        dc.DrawText(f, new Point(xx, hh + 2));
                        dc.Pop();
                    }
                    firstPointDrawn = true;
                }
            }
        }
        /// <summary>
        /// All chart text is 9-point Arial in en-US culture, in the global label brush and scaled
        /// to this control's DPI.
        /// </summary>
        public FormattedText GetFormattedText(string Text)
        {
            return new FormattedText(Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), 9, Settings.Global.LabelBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        /// <summary>
        /// The sender's Name picks which brush is replaced, so the ellipse names in the markup must
        /// match these cases. The new colour is built from the picker's A, R, G and B values cast
        /// to bytes.
        /// </summary>
        private void SelectColor(object sender)
        {
            Ellipse e = (Ellipse)sender;
            ColorSelector c = new ColorSelector();
            c.ShowDialog();
            if (c.IsCancelled == false)
            {
                Color x = new Color();
                x.A = (byte)c.A;
                x.R = (byte)c.R;
                x.G = (byte)c.G;
                x.B = (byte)c.B;
                switch (e.Name)
                {
                    case "OneColor": BrushOne = new SolidColorBrush(x); break;
                    case "TwoColor": BrushTwo = new SolidColorBrush(x); break;
                    case "ThreeColor": BrushThree = new SolidColorBrush(x); break;
                }
                // Render is an AffectsRender property, so changing its value makes the board draw
                // again with the new brush.
                Board.Render++;
            }
        }
        /// <summary>
        /// Mouse handler for the legend swatches, active only after drawing and only when AutoColor
        /// is off.
        /// </summary>
        private void SelectColor(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Started == false) return;
            if (AutoColor == true) return;
            SelectColor(sender);
        }
        /// <summary>
        /// Only requests a redraw; BarChartOpacity is read at draw time.
        /// </summary>
        private void ChangeOpacity(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Started == false) return;
            Board.Render++;
        }
        /// <summary>
        /// Gives all three series random colours from AllColors, but only when AutoColor is on.
        /// </summary>
        private void Color_Click(object sender, RoutedEventArgs e)
        {
            if (Started == false) return;
            if (AutoColor == false) return;
            BrushOne = new SolidColorBrush((Color)ColorConverter.ConvertFromString(AllColors.GetRandomColorString()));
            BrushTwo = new SolidColorBrush((Color)ColorConverter.ConvertFromString(AllColors.GetRandomColorString()));
            BrushThree = new SolidColorBrush((Color)ColorConverter.ConvertFromString(AllColors.GetRandomColorString()));
            Board.Render++;
        }
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            Utility.PrintVisual(ParentWindow, Title, this, GraphHolder);
        }
        /// <summary>
        /// Needs the DisplayNumbers strings from SetDisplayNumbers, so it must run after
        /// DrawBarLineChart. Each item becomes one row, and values past the third are skipped.
        /// </summary>
        public void FillTable()
        {
            T = GetGraphTable();
            foreach (BarChartItem d in GraphItems)
            {
                DataRow r = T.NewRow();
                r["XAXIS"] = d.Title;
                int i = 0;
                foreach (string n in d.DisplayNumbers)
                {
                    switch (i)
                    {
                        case 0: r["YAXISA"] = d.DisplayNumbers[i]; break;
                        case 1: r["YAXISB"] = d.DisplayNumbers[i]; break;
                        case 2: r["YAXISC"] = d.DisplayNumbers[i]; break;
                    }
                    i++;
                }
                T.Rows.Add(r);
            }
        }
        /// <summary>
        /// The first click builds the table and grid columns: X-Axis, then one column per title up
        /// to three. Later clicks only toggle visibility, so the width set here and the table
        /// contents are not refreshed after that.
        /// </summary>
        private void Table_Click(object sender, RoutedEventArgs e)
        {
            if (T == null)
            {
                TableBorder.Width = GraphHolder.ActualWidth;
                DataGrid.Width = TableBorder.Width;
                TableBorder.Visibility = Visibility.Visible;
                FillTable();
                DGridColumn c;
                c = new DGridColumn(DGridColumnType.TextBox, DataGrid);
                c.DataType = DGridDataType.String;
                c.Header = "X-Axis";
                c.Footer = "";
                c.FieldName = "XAXIS";
                c.FillGrid = true;
                DataGrid.Columns.Add(c);
                c = new DGridColumn(DGridColumnType.TextBox, DataGrid);
                c.DataType = DGridDataType.String;
                c.Header = Titles[0];
                c.Footer = "";
                c.FieldName = "YAXISA";
                c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                DataGrid.Columns.Add(c);
                if (Titles.Count > 1)
                {
                    c = new DGridColumn(DGridColumnType.TextBox, DataGrid);
                    c.DataType = DGridDataType.String;
                    c.Header = Titles[1];
                    c.Footer = "";
                    c.FieldName = "YAXISB";
                    c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                    DataGrid.Columns.Add(c);
                }
                if (Titles.Count > 2)
                {
                    c = new DGridColumn(DGridColumnType.TextBox, DataGrid);
                    c.DataType = DGridDataType.String;
                    c.Header = Titles[2];
                    c.Footer = "";
                    c.FieldName = "YAXISC";
                    c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                    DataGrid.Columns.Add(c);
                }
                DataGrid.BrowseData = new BrowseTable(DataGrid, T);
                DataGrid.Start();
            }
            else
            {
                if (TableBorder.Visibility == Visibility.Visible) TableBorder.Visibility = Visibility.Hidden; else TableBorder.Visibility = Visibility.Visible;
            }
            // The tooltip describes what the next click will do.
            ShowTable.ToolTip = TableBorder.Visibility == System.Windows.Visibility.Visible ? "Hide Table" : "Show Table";
        }
        /// <summary>
        /// Opens the bar dialog for this chart, owned by ParentWindow; any exception is shown with
        /// Title as the caption.
        /// </summary>
        private void Bar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DoubleBarBox db = new DoubleBarBox();
                db.Graph = this;
                db.Owner = ParentWindow;
                db.ShowDialog();
            }
            catch (Exception xe)
            {
                ExceptionMessage.ShowError(xe, Title);
            }
        }
    }
    /// <summary>
    /// Drawing surface that hands its OnRender to the chart. The chart raises Render to force a
    /// redraw without changing any other state.
    /// </summary>
    public class BarChartBoard : FrameworkElement
    {
        public static DependencyProperty GraphProperty = DependencyProperty.Register("Graph", typeof(BarLineChart), typeof(BarChartBoard), new FrameworkPropertyMetadata(null));
        public BarLineChart Graph { get { return (BarLineChart)GetValue(GraphProperty); } set { SetValue(GraphProperty, value); } }

        /// <summary>
        /// A redraw counter: its value has no meaning, but any change invalidates the visual
        /// because it is registered with AffectsRender.
        /// </summary>
        public static DependencyProperty RenderProperty = DependencyProperty.Register("Render", typeof(int), typeof(BarChartBoard), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
        public int Render { get { return (int)GetValue(RenderProperty); } set { SetValue(RenderProperty, value); } }

        public BarChartBoard(BarLineChart graph)
        {
            Graph = graph;
        }
        protected override void OnRender(DrawingContext dc)
        {
            Graph.Render(dc);
        }
    }
    /// <summary>
    /// One x-axis group: a title plus up to three values. With the first constructor, Titles stays
    /// null until DrawBarLineChart assigns the chart's list.
    /// </summary>
    public class BarChartItem
    {
        public string Title { get; set; }
        public List<string> Titles { get; set; }
        public List<decimal> Numbers { get; set; }
        public List<string> DisplayNumbers { get; set; }
        /// <summary>
        /// Starts as the global number format and is replaced by the chart's StringFormat during
        /// DrawBarLineChart.
        /// </summary>
        private string stringFormat = Settings.Global.NumberFormat;
        public string StringFormat { get { return stringFormat; } set { stringFormat = value; } }

        public BarChartItem(string title, List<decimal> numbers)
        {
            Title = title;
            Numbers = numbers;
        }
        public BarChartItem(string title, string onetitle, decimal onenumber)
        {
            Title = title;
            Titles = new List<string>() { onetitle };
            Numbers = new List<decimal>() { onenumber };
        }
        /// <summary>
        /// Rebuilds the list on each call, so the strings follow the current StringFormat and
        /// Numbers.
        /// </summary>
        public void SetDisplayNumbers()
        {
            DisplayNumbers = new List<string>();
            foreach (decimal i in this.Numbers) DisplayNumbers.Add(i.ToString(StringFormat));
        }
    }
    public class BarChartItemComparer : IComparer<BarChartItem>
    {
        /// <summary>
        /// Null items sort after non-null ones. Titles are compared with string.Compare in the
        /// current culture, where a null title sorts before any text.
        /// </summary>
        public int Compare(BarChartItem x, BarChartItem y)
        {
            if (x == null && y == null) return 0;
            if (x == null) return 1;
            if (y == null) return -1;
            return string.Compare(x.Title, y.Title);
        }
    }
}
