/*
 * Draws one horizontal strip split into coloured bars, one per PieChartItem, each as wide as its
 * share of the summed Numbers, with each title drawn rotated in a band above the bars and a legend
 * bound to the same items. DrawBarLineChart must run first: it totals and colours the items, sizes
 * the label band (XMargin), creates a LineGraphBoard and sets Started. The drawing itself happens
 * later, when the board's OnRender calls back into Render and DrawLineGraph. Colour changes edit
 * the shared GraphItems and then increment Board.Render to force a repaint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Globalization;

namespace Dorleno {
    public partial class LineGraph : UserControl {
        /// <summary>
        /// Height of the label band above the bars, taken from the widest title because titles are
        /// drawn rotated; DrawBarLineChart starts from its current value, not from zero.
        /// </summary>
        public double XMargin;
        /// <summary>
        /// Sum of all item Numbers, recomputed by DrawBarLineChart; DrawLineGraph divides each
        /// Number by it.
        /// </summary>
        public decimal Total;
        public List<PieChartItem> GraphItems;
        public LineGraphBoard Board;
        /// <summary>
        /// Set only once DrawBarLineChart has built Board; Render, GetColors and SelectColor do
        /// nothing before then, when Board is still null.
        /// </summary>
        public bool Started;
        /// <summary>
        /// Passed to Utility.PrintVisual; nothing in this class assigns it.
        /// </summary>
        public Window ParentWindow {
            get;
            set;
        }

        /// <summary>
        /// Registers the dependency properties with their defaults: StringFormat "F0", BoxWidth
        /// 424, BoxHeight 120, AutoColor true, Title "Line Chart".
        /// </summary>
        static LineGraph() {
            StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(LineGraph), new FrameworkPropertyMetadata("F0"));
            BoxWidthProperty = DependencyProperty.Register("BoxWidth", typeof(double), typeof(LineGraph), new FrameworkPropertyMetadata((double)424));
            BoxHeightProperty = DependencyProperty.Register("BoxHeight", typeof(double), typeof(LineGraph), new FrameworkPropertyMetadata((double)120));
            AutoColorProperty = DependencyProperty.Register("AutoColor", typeof(bool), typeof(LineGraph), new FrameworkPropertyMetadata(true));
            TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(LineGraph), new FrameworkPropertyMetadata("Line Chart"));
        }

        public static DependencyProperty StringFormatProperty;
        /// <summary>
        /// Copied onto every item in DrawBarLineChart, so a later change reaches the items only on
        /// the next call.
        /// </summary>
        public string StringFormat {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        public static DependencyProperty BoxWidthProperty;
        public double BoxWidth {
            get { return (double)GetValue(BoxWidthProperty); }
            set { SetValue(BoxWidthProperty, value); }
        }

        public static DependencyProperty BoxHeightProperty;
        public double BoxHeight {
            get { return (double)GetValue(BoxHeightProperty); }
            set { SetValue(BoxHeightProperty, value); }
        }

        public static DependencyProperty AutoColorProperty;
        public bool AutoColor {
            get { return (bool)GetValue(AutoColorProperty); }
            set { SetValue(AutoColorProperty, value); }
        }

        public static DependencyProperty TitleProperty;
        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public LineGraph() {
            InitializeComponent();
            Initialize();
        }

        public void Initialize() {
            GraphItems = new List<PieChartItem>();
        }

        public void DrawBarLineChart() {
            Total = 0;

            // Every item gets a random brush here, whatever AutoColor says; AutoColor only gates
            // later recolouring.
            foreach (PieChartItem Row in GraphItems) {
                Row.StringFormat = StringFormat;
                Total = Total + Row.Number;
                Row.Color = AllColors.GetRandomSolidBrush();
                XMargin = Math.Max(XMargin, GetFormattedText(Row.Title).Width);
            }

            // The widest title's width plus 2 becomes the band height; a widest title of 50 gives
            // XMargin 52.
            XMargin = XMargin + 2;

            // Minimum chart height 40

            if(BoxHeight - XMargin < 40) {
                // With the default BoxHeight 120, a widest title of 95 gives XMargin 97, leaving
                // 23, so XMargin is cut to 80 and the bars keep 40.
                XMargin = BoxHeight - 40;
            }
            
            // A new board is created and added to GraphHolder on each call.
            Board = new LineGraphBoard(this);
            Grid.SetRow(Board, 0);
            Grid.SetColumn(Board, 0);
            Board.Margin = new Thickness(12);
            Board.ClipToBounds = true;
            Board.SnapsToDevicePixels = true;
            Board.Background = Brushes.White;

            // Started is set before the board joins the tree, so its first OnRender already finds
            // the chart ready.
            Started = true;
            GraphHolder.Children.Add(Board);
            Legend.ItemsSource = GraphItems;

        }

        public void Render(DrawingContext dc) {
            
            if(Started && GraphItems.Count > 0) { 
                DrawLineGraph(dc);
            }
        }

        /// <summary>
        /// The bars fill the full board width below the label band, laid left to right by advancing
        /// StartX.
        /// </summary>
        public void DrawLineGraph(DrawingContext dc) {
            double StartX = 0;
            double StartY = XMargin;
            double ActualBoardWidth = Board.ActualWidth;
            double ActualBoardHeight = Board.ActualHeight - XMargin;
            double Width;
            Brush LineColor;
            FormattedText Text;

            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, Board.ActualWidth , Board.ActualHeight));
            foreach (PieChartItem Row in GraphItems) {
                // With a board 400 wide and Numbers 30 and 10, Total is 40 and the widths are 300
                // and 100; Total must be nonzero, as decimal division by zero throws.
                Width = ActualBoardWidth * (double)(Row.Number / Total);
                LineColor = Row.Color;

                // Bar
                dc.DrawRectangle(LineColor, null, new Rect(StartX, StartY, Width, ActualBoardHeight));

                // Rotated Vertical Text
                if(Width >= 10) {
                    // Only bars at least 10 wide get a label. For StartX 0 and Width 50, Middle is
                    // 30 and the text origin is (20, XMargin - 2); rotating -90 about that origin
                    // makes the text run upward from the bars' top edge.
                    double Middle = StartX + 10 + (Width - 10) / 2;

                    Text = GetFormattedText(Row.Title);

                    RotateTransform myTransform = new RotateTransform(-90, Middle - 10, (XMargin - 2));

                    dc.PushTransform(myTransform);
                    dc.DrawText(Text, new Point(Middle - 10, (XMargin - 2)));
                    dc.Pop();
                }
                
                StartX = StartX + Width;
            }
        }

        /// <summary>
        /// Used both to measure titles for XMargin and to draw them, so the band fits the drawn
        /// labels: Arial 9 in en-us at this control's DPI.
        /// </summary>
        public FormattedText GetFormattedText(string Text) {
            return new FormattedText(
                               Text,
                               CultureInfo.GetCultureInfo("en-us"),
                               FlowDirection.LeftToRight,
                               new Typeface("Arial"),
                               9,
                               Brushes.DarkSlateGray,
                               VisualTreeHelper.GetDpi(this).PixelsPerDip
                               );
                                }

        /// <summary>
        /// Gives every item a new random brush only when AutoColor is on, then increments
        /// Board.Render; the counter's value means nothing, changing it makes the board repaint.
        /// </summary>
        public void GetColors(){
            if (Started && AutoColor && GraphItems.Count > 0) {
                foreach (PieChartItem Row in GraphItems) {
                    Row.Color = AllColors.GetRandomSolidBrush();
                }
                Board.Render++;
            }
        }

        private void ChangeColors(object sender, MouseButtonEventArgs e) {
            GetColors();
        }

        private void SelectColor(object sender, MouseButtonEventArgs e) {
            // Manual picking works only while AutoColor is off, and the board repaints only when
            // the dialog was not cancelled.
            if (Started && !AutoColor && SelectColor(sender)) {
                Board.Render++;
            }
        }

        private bool SelectColor(object sender) {
            bool Status = false;

            // The sender must be a Rectangle whose DataContext is a PieChartItem; the chosen
            // colour is written into that shared item, which the board reads on its next render.
            PieChartItem Data = (PieChartItem)((Rectangle)sender).DataContext;
            Configuration.ColorSelector Dialog = new Configuration.ColorSelector();
            Dialog.ShowDialog();

            if (!Dialog.IsCancelled) {
                Data.Color = new SolidColorBrush(Color.FromArgb((byte)Dialog.A, (byte)Dialog.R, (byte)Dialog.G, (byte)Dialog.B));
                Status = true;
            }

            return Status;
        }

        private void PrintGraph(object sender, MouseButtonEventArgs e) {
            Utility.PrintVisual(ParentWindow, Title, this, GraphHolder);
        }
    }
}
