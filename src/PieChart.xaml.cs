/*
 * Draws a pie or ring chart of titled decimal values inside a WPF user control, with a clickable
 * colour legend, a print button and an optional data table. Callers fill GraphItems and then call
 * DrawPieChart; the first call does one-time preparation (sorting, number format, colours) and
 * sets Started, after which resizes and colour changes redraw. In the visual mode a PieChartBoard
 * element is created whose OnRender calls back into Render, so the drawing happens in WPF's render
 * pass, and incrementing the board's Render counter forces a repaint. Each render also rebuilds
 * the legend.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;

namespace Dorleno
{
    public partial class PieChart : UserControl
    {
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PieChart), new FrameworkPropertyMetadata("Pie Chart"));
        /// <summary>
        /// Overwritten with a warning text during rendering when any item is negative.
        /// </summary>
        public static DependencyProperty DetailsProperty = DependencyProperty.Register("Details", typeof(string), typeof(PieChart), new FrameworkPropertyMetadata("Pie Chart"));
        /// <summary>
        /// Chart-wide number format, used for the total in the hole and copied into every item on
        /// the first draw.
        /// </summary>
        public static DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(PieChart), new FrameworkPropertyMetadata("F0"));
        /// <summary>
        /// When true, an inner disc of half the radius is painted over the slices and the total is
        /// printed in its centre.
        /// </summary>
        public static DependencyProperty HoleProperty = DependencyProperty.Register("Hole", typeof(bool), typeof(PieChart), new FrameworkPropertyMetadata(true));
        /// <summary>
        /// When true, items get random colours and the Color button re-randomizes them; when false,
        /// clicking a legend dot opens a colour picker instead.
        /// </summary>
        public static DependencyProperty AutoColorProperty = DependencyProperty.Register("AutoColor", typeof(bool), typeof(PieChart), new FrameworkPropertyMetadata(true));
        public static DependencyProperty ChartTypeProperty = DependencyProperty.Register("ChartType", typeof(PieChartType), typeof(PieChart), new FrameworkPropertyMetadata(PieChartType.Visual));
        public static DependencyProperty BoxWidthProperty = DependencyProperty.Register("BoxWidth", typeof(double), typeof(PieChart), new FrameworkPropertyMetadata(424.00));
        public static DependencyProperty BoxHeightProperty = DependencyProperty.Register("BoxHeight", typeof(double), typeof(PieChart), new FrameworkPropertyMetadata(424.00));
        /// <summary>
        /// When true, items are sorted by title once, before the first draw.
        /// </summary>
        public static DependencyProperty SortItemsProperty = DependencyProperty.Register("SortItems", typeof(bool), typeof(PieChart), new FrameworkPropertyMetadata(false));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string Details
        {
            get { return (string)GetValue(DetailsProperty); }
            set { SetValue(DetailsProperty, value); }
        }
        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }
        public bool Hole
        {
            get { return (bool)GetValue(HoleProperty); }
            set { SetValue(HoleProperty, value); }
        }
        public bool AutoColor
        {
            get { return (bool)GetValue(AutoColorProperty); }
            set { SetValue(AutoColorProperty, value); }
        }
        public PieChartType ChartType
        {
            get { return (PieChartType)GetValue(ChartTypeProperty); }
            set { SetValue(ChartTypeProperty, value); }
        }
        public double BoxWidth
        {
            get { return (double)GetValue(BoxWidthProperty); }
            set { SetValue(BoxWidthProperty, value); }
        }
        public double BoxHeight
        {
            get { return (double)GetValue(BoxHeightProperty); }
            set { SetValue(BoxHeightProperty, value); }
        }
        public bool SortItems
        {
            get { return (bool)GetValue(SortItemsProperty); }
            set { SetValue(SortItemsProperty, value); }
        }

        /// <summary>
        /// Degrees-to-radians factor, so 90 * RM is pi/2.
        /// </summary>
        double RM = (2.00 * Math.PI / 360.00);
        double LineThickness = 0.10;
        /// <summary>
        /// Recomputed on every render from the current board size, so it follows resizing.
        /// </summary>
        public double Radius;
        /// <summary>
        /// Filled by the caller before DrawPieChart; slices are drawn in list order, starting at
        /// the right edge and going clockwise.
        /// </summary>
        public List<PieChartItem> GraphItems;
        public PieChartBoard ChartBoard;
        public Window ParentWindow {  get; set; }
        /// <summary>
        /// Stays null until the table is first shown, and Table_Click uses that to decide whether
        /// to build the grid.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// Set by the first DrawPieChart; it gates one-time preparation, redraws on resize and
        /// colour changes, and rendering itself.
        /// </summary>
        public bool Started;

        public PieChart()
        {
            InitializeComponent();
            Initialize();
        }
        public void Initialize()
        {
            GraphItems = new List<PieChartItem>();
        }
        /// <summary>
        /// The radius is half the shorter side of whichever surface is in use, so the pie always
        /// fits; a 300 by 200 board gives a radius of 100.
        /// </summary>
        public void SetRadius()
        {
            if (ChartType == PieChartType.Path)
            {
                Radius = (Math.Min(Board.ActualHeight, Board.ActualWidth) / 2.00);
            }
            else
            {
                Radius = (Math.Min(ChartBoard.ActualHeight, ChartBoard.ActualWidth) / 2.00);
            }
        }
        /// <summary>
        /// Entry point for drawing, also reused as the redraw path by resize and colour handlers.
        /// </summary>
        public void DrawPieChart()
        {
            if (!Started)
            {
                // Preparation runs only before Started is set, so later redraws keep the order,
                // formats and colours chosen here.
                if (SortItems) { GraphItems.Sort(new PieChartItemComparer()); }
                foreach (PieChartItem P in GraphItems)
                {
                    P.StringFormat = StringFormat;
                }
                if (AutoColor)
                {
                    GetColors();
                }
            }
            Started = true;
            // With no items nothing is created, so ChartBoard can stay null.
            if (GraphItems.Count > 0)
            {
                if (ChartType == PieChartType.Path)
                {
                    DrawPathPieChart();
                }
                else
                {
                    DrawVisualPieChart();
                }
            }
        }
        /// <summary>
        /// Rebuilds the legend from scratch on each render so it always matches current item
        /// colours and order; each entry stacks a colour dot, the title and the formatted number.
        /// </summary>
        public void BuildLegends()
        {
            PieLegend.Children.Clear();
            for (int i = 0; i < GraphItems.Count; i++)
            {
                PieChartItem Item = GraphItems[i];
                StackPanel P = new StackPanel();
                Ellipse E = new Ellipse() { Width = 12.00,Height=12.00 };
                E.Fill = Item.Color;
                E.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                // The dot carries its item in Tag so the click handler knows which item's colour
                // to change.
                E.Tag = Item;
                E.MouseDown += SelectColor;
                P.Children.Add(E);

                TextBlock T = new TextBlock();
                T.FontSize = HelpWriter.Small;
                T.Text = Item.Title;
                T.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                P.Children.Add(T);
                TextBlock S = new TextBlock();
                S.FontSize = HelpWriter.Small;
                S.Text = Item.Number.ToString(Item.StringFormat);
                S.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                P.Children.Add(S);

                // Every entry after the first gets spacing above it.
                if (i > 0) { P.Margin = new Thickness(0.00, 6.00, 0.00, 2.00); }
                PieLegend.Children.Add(P);
            }
        }
        /// <summary>
        /// Redraws only after the first draw, so resizing an empty, unstarted chart does nothing.
        /// </summary>
        void BoardSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Started)
            {
                DrawPieChart();
            }
        }
        private void GetColors()
        {
            foreach (PieChartItem Item in GraphItems)
            {
                // A new random brush per item; colours may repeat.
                Item.Color = AllColors.GetRandomSolidBrush();
            }
        }
        /// <summary>
        /// Manual colour picking applies only when automatic colouring is off; in visual mode the
        /// board's Render counter is incremented because that property is registered with
        /// AffectsRender, which triggers OnRender without rebuilding the board.
        /// </summary>
        private void SelectColor(object sender, MouseButtonEventArgs e)
        {
            if (Started && !AutoColor)
            {
                if (SelectColor(sender))
                {
                    if (ChartType == PieChartType.Path)
                    {
                        DrawPieChart();
                    }
                    else
                    {
                        ChartBoard.Render += 1;
                    }
                }
            }
        }
        /// <summary>
        /// Shows the colour dialog modally and returns true only when the user confirmed, after
        /// building an opaque-or-not brush from the dialog's A, R, G and B values cast to bytes.
        /// </summary>
        private bool SelectColor(object sender)
        {
            bool IsChanged = false;
            PieChartItem Item = (PieChartItem)((Ellipse)sender).Tag;
            Configuration.ColorSelector X = new Configuration.ColorSelector();
            X.ShowDialog();
            if (!X.IsCancelled )
            {
                Color C = new Color();
                C.A = (byte)X.A;
                C.R = (byte)X.R;
                C.G = (byte)X.G;
                C.B = (byte)X.B;
                Item.Color = new SolidColorBrush(C);
                IsChanged = true;
            }
            return IsChanged;
        }
        public void DrawPathPieChart()
        {
        }
        public void DrawSegment(Point StartPoint,Point EndPoint,Brush Brush,bool IsLargearc,string Title,string DisplayNumber,double Degree)
        {
        }
        /// <summary>
        /// Hover handlers for path shapes: entering paints them dark slate grey, and leaving
        /// restores the original brush kept in the shape's Tag.
        /// </summary>
        void P_MouseLeave(object sender, MouseEventArgs e)
        {
            Path N = (Path)sender;
            N.Fill = (Brush)N.Tag;
        }
        void P_MouseEnter(object sender, MouseEventArgs e)
        {
            Path N = (Path)sender;
            N.Fill = Brushes.DarkSlateGray; ;
        }

        /// <summary>
        /// Replaces the render surface rather than reusing it, so each call discards the previous
        /// board and its drawing.
        /// </summary>
        public void DrawVisualPieChart()
        {
            // The old board must be removed first, or boards would pile up in the same grid cell.
            if (ChartBoard != null) { GraphHolder.Children.Remove(ChartBoard); }
            ChartBoard = new PieChartBoard(this);
            Grid.SetRow(ChartBoard, 1);
            Grid.SetColumn(ChartBoard, 0);
            ChartBoard.Margin = new Thickness(12.00);
            ChartBoard.ClipToBounds = true;
            ChartBoard.SnapsToDevicePixels = true;
            ChartBoard.Background = Brushes.White;
            // The path-mode surface is hidden so only the new board shows.
            Board.Visibility = System.Windows.Visibility.Collapsed;
            GraphHolder.Children.Add(ChartBoard);
        }
        /// <summary>
        /// Called from PieChartBoard.OnRender; before the first draw, or with no items, the board
        /// paints nothing.
        /// </summary>
        public void Render(DrawingContext dc)
        {
            if (Started)
            {
                if (GraphItems.Count > 0)
                {
                    DrawVisualPieChart(dc);
                }
            }
        }
        /// <summary>
        /// Computes each slice's angle from its share of the absolute total, walks the circle edge
        /// from angle 0 accumulating angles, draws each wedge, then the optional hole and total,
        /// then rebuilds the legend.
        /// </summary>
        public void DrawVisualPieChart(DrawingContext dc)
        {
            double Total = 0.00;
            for (int i = 0; i < GraphItems.Count; i++)
            {
                // Absolute values are summed so negative figures still get a slice sized by their
                // magnitude.
                Total += Math.Abs((double)GraphItems[i].Number);
                if (GraphItems[i].Number < 0) { Details = "Some figures are negative !"; }
            }
            string TotalString = Total.ToString(StringFormat);
            SetRadius();
            // Angle 0 is the point on the right edge at (2R, R); because screen Y grows downward,
            // increasing angles move clockwise on screen.
            Point StartPoint = new Point(2.00 * Radius, Radius);
            Point EndPoint = new Point(0.00, 0.00);
            double Value = 0.00;
            for (int i = 0; i < GraphItems.Count; i++)
            {
                double Degree = 0.00;
                if (Total > 0.00)
                {
                    // For items 30 and 10, Total is 40, so the first slice spans 270 degrees and
                    // the second 90; with a zero total every slice gets 0 degrees.
                    Degree = Math.Abs((double)GraphItems[i].Number * 360.00 / Total);
                }
                Value = Value + Degree;
                // Arcs of 180 degrees or more need the large-arc flag, otherwise WPF would take
                // the shorter way between the two points.
                bool IsLargearc = Degree >= 180.00;
                // End point at the accumulated angle; in the 30/10 example the first slice ends at
                // 270 degrees, which is (R, 0), the top of the circle.
                EndPoint.X = (Radius * Math.Cos(Value * RM)) + Radius;
                EndPoint.Y = (Radius * Math.Sin(Value * RM)) + Radius;
                Brush B = GraphItems[i].Color;
                DrawSegment(dc, StartPoint, EndPoint, B, IsLargearc);
                // Each slice begins where the previous one ended, so the slices tile the circle.
                StartPoint.X = EndPoint.X;
                StartPoint.Y = EndPoint.Y;
                // A single item spans 360 degrees, so its start and end points coincide and the
                // arc has no extent; a full circle is drawn in the same brush.
                if (GraphItems.Count == 1)
                {
                    dc.DrawEllipse(B, null, new Point(Radius, Radius), Radius, Radius);
                }
            }
            if (Hole)
            {
                dc.DrawEllipse(Settings.Global.LightDark, null, new Point(Radius, Radius), Radius / 2.00, Radius / 2.00);
                // The total is laid out in bold 12-point text with en-us culture and centred in
                // the hole by subtracting half its measured width and height.
                FormattedText F = new FormattedText(TotalString, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(this.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), 12.00, Settings.Global.LabelBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                dc.DrawText(F, new Point(Radius - (F.Width / 2.00), Radius - (F.Height / 2.00)));

            }
            BuildLegends();
        }
        /// <summary>
        /// Builds one wedge as two figures: the region between the chord and the arc, and the
        /// triangle from the centre to the start and end points.
        /// </summary>
        public void DrawSegment(DrawingContext dc, Point StartPoint, Point EndPoint, Brush Brush,bool IsLargearc)
        {
            ArcSegment Arc = new ArcSegment();
            Arc.Size = new Size(Radius, Radius);
            Arc.Point = EndPoint;
            Arc.SweepDirection = System.Windows.Media.SweepDirection.Clockwise;
            Arc.IsLargeArc = IsLargearc;
            PathFigure segArc = new PathFigure();
            segArc.IsClosed = true;
            segArc.StartPoint = StartPoint;
            segArc.Segments.Add(Arc);
            PathGeometry pathGeo1 = new PathGeometry();
            pathGeo1.Figures.Add(segArc);

            LineSegment Line1 = new LineSegment();
            Line1.Point = StartPoint;


            LineSegment Line2 = new LineSegment();
            Line2.Point = EndPoint;


            PathFigure segLine = new PathFigure();
            segLine.IsClosed = true;
            segLine.StartPoint = new Point(Radius, Radius);
            segLine.Segments.Add(Line1);
            segLine.Segments.Add(Line2);
            PathGeometry pathGeo2 = new PathGeometry();
            pathGeo2.Figures.Add(segLine);
            // The group's default even-odd fill makes both cases work: under 180 degrees the two
            // figures do not overlap and join into the wedge, and over 180 degrees the triangle
            // lies inside the arc region and is cut out of it, leaving the wedge.
            GeometryGroup GG = new GeometryGroup();
            GG.Children.Add(pathGeo1);
            GG.Children.Add(pathGeo2);
            // A zero-thickness pen in the slice's own brush.
            dc.DrawGeometry(Brush, new Pen(Brush, 0.00), GG);
        }
        void Print_Click(object sender, RoutedEventArgs e)
        {
            // Prints the chart area with the chart title as the job title.
            Utility.PrintVisual(ParentWindow, Title, this, GraphHolder);
        }
        /// <summary>
        /// Re-randomizes colours only in automatic mode; the null check covers a visual chart that
        /// was never drawn because it had no items.
        /// </summary>
        void Color_Click(object sender, RoutedEventArgs e)
        {
            if (Started && AutoColor)
            {
                GetColors();

                if (ChartType == PieChartType.Path)
                {
                    DrawPieChart();
                }
                else if (ChartBoard != null)
                {
                    ChartBoard.Render += 1;
                }
            }
        }
        /// <summary>
        /// Builds the table from the column layout returned by BarLineChart.GetGraphTable, one row
        /// per item in current list order.
        /// </summary>
        public void FillTable()
        {
            T = BarLineChart.GetGraphTable();
            foreach (PieChartItem P in GraphItems)
            {
                DataRow N = T.NewRow();
                N["XAXIS"] = P.Title;
                // Stores the formatted string, so the table shows values as the chart formats
                // them, not raw decimals.
                N["YAXISA"] = P.DisplayNumber;
                T.Rows.Add(N);
            }
        }
        /// <summary>
        /// The first click builds the table and grid; later clicks only toggle visibility, so the
        /// table keeps the data from the first click even if the items change.
        /// </summary>
        void Table_Click(object sender, RoutedEventArgs e)
        {
            if (T == null)
            {
                // The table border is sized to the chart area's width at the moment of the first
                // click.
                TableBorder.Width = GraphHolder.ActualWidth;
                TableBorder.Visibility = System.Windows.Visibility.Visible;
                
                FillTable();

                DGridColumn C = new DGridColumn(DGridColumnType.TextBox, DataGrid);
                C.DataType = DGridDataType.String;
                C.Header = "Particulars";
                C.Footer = "";
                C.FieldName = "XAXIS";
                C.FillGrid = true;
                DataGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, DataGrid);
                C.DataType = DGridDataType.String;
                C.Header = "Value";
                C.Footer = "";
                C.FieldName = "YAXISA";
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                DataGrid.Columns.Add(C);

                DataGrid.BrowseData = new BrowseTable(DataGrid, T);
                DataGrid.Start();
            }
            else if (TableBorder.Visibility == System.Windows.Visibility.Visible)
            {
                TableBorder.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                TableBorder.Visibility = System.Windows.Visibility.Visible;
            }
            // The tooltip is reset after every branch so it names the action the next click will
            // take.
            ShowTable.ToolTip = TableBorder.Visibility == Visibility.Visible ? "Hide Table" : "Show Table"; 
        }
    }
    /// <summary>
    /// One slice: its title, value, format and brush, with a change notification on Color so legend
    /// bindings can refresh.
    /// </summary>
    public class PieChartItem : INotifyPropertyChanged
    {
        public string Title { get; set; }
        public decimal Number { get; set; }
        /// <summary>
        /// Starts from the global number format but is replaced by the chart's StringFormat on the
        /// chart's first draw.
        /// </summary>
        private string stringFormat = Settings.Global.NumberFormat;
        public string StringFormat
        {
            get { return stringFormat; }
            set { stringFormat = value; }
        }
        public string DisplayNumber
        {
            get { return Number.ToString(StringFormat); }
        }
        private Brush color = Brushes.DodgerBlue;
        public Brush Color
        {
            get { return color; }
            set
            {
                color = value;
                NotifyPropertyChanged("Color");
            }
        }

        public PieChartItem(string title, decimal number)
        {
            Title = title; Number = number;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// A bare element the chart draws into; it holds its owning chart and forwards OnRender to it.
    /// </summary>
    public class PieChartBoard : FrameworkElement
    {
        public static DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(PieChartBoard), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty GraphProperty = DependencyProperty.Register("Graph", typeof(PieChart), typeof(PieChartBoard), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Its value carries no meaning; it is incremented only to force a repaint through
        /// AffectsRender.
        /// </summary>
        public static DependencyProperty RenderProperty = DependencyProperty.Register("Render", typeof(int), typeof(PieChartBoard), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }
        public PieChart Graph
        {
            get { return (PieChart)GetValue(GraphProperty); }
            set { SetValue(GraphProperty, value); }
        }
        public int Render
        {
            get { return (int)GetValue(RenderProperty); }
            set { SetValue(RenderProperty, value); }
        }
        public PieChartBoard(PieChart graph)
        {
            Graph = graph;
        }
        protected override void OnRender(DrawingContext dc)
        {
            Graph.Render(dc);
        }
    }
    /// <summary>
    /// A print button that draws its own 20 by 20 icon from a white background and three outlined
    /// rectangles.
    /// </summary>
    public class GraphPrint : DGridBox
    {
        public GraphPrint()
            : base()
        {
            this.ToolTip = "Print";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, new Pen(Brushes.White, 1.00), new Rect(new Point(0.00, 0.00), new Size(20.00, 20.00)));
            Pen P = new Pen(Brushes.DarkSlateGray, 1.00);
            dc.DrawRectangle(Brushes.Transparent, P, new Rect(new Point(2.00, 9.00), new Size(16.00, 6.00)));
            dc.DrawRectangle(Brushes.White, P, new Rect(new Point(6.00, 12.00), new Size(8.00, 5.00)));
            dc.DrawRectangle(Brushes.White, P, new Rect(new Point(6.00, 3.00), new Size(8.00, 6.00)));
        }
    }
    /// <summary>
    /// Orders items by title, with null items placed after all others.
    /// </summary>
    public class PieChartItemComparer : IComparer<PieChartItem>
    {
        public int Compare(PieChartItem x, PieChartItem y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            else if (x == null)
            {
                return 1;
            }
            else if (y == null)
            {
                return -1;
            }
            else
            {
                // Plain string.Compare, so the order is culture-sensitive and case-sensitive.
                return string.Compare(x.Title, y.Title);
            }
        }
    }
}
