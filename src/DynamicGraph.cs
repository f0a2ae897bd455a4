/*
 * A WPF user control that draws a bar graph of signed values from its two-column table T, with a
 * scale legend on the left, a hover readout, printing and a pie-chart view. Callers fill T and
 * call PaintGraph. PaintGraph finds the largest absolute value, sizes the body and bumps the
 * Render counters of the Legend and Body canvases, which redraw through the RenderLegend and
 * RenderBody delegates wired on load. Both renderers share the Maximum field and a fixed layout:
 * the zero axis is at y 100, with 100 pixels standing for Maximum above and below it. Bars sit in
 * slots of BarWidth plus 6 pixels, and Mouse_Move repeats that spacing for hit-testing.
 */
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno
{
    public partial class DynamicGraph : UserControl
    {
        #region Custom Properties

        /// <summary>
        /// Bar width in pixels; each bar takes BarWidth + 6, so the default gives 21-pixel slots.
        /// </summary>
        private double BarWidth = 15;
        /// <summary>
        /// Largest absolute Y in T, set by PaintGraph and read by both renderers as the value drawn
        /// 100 pixels from the axis.
        /// </summary>
        private double Maximum;
        public string CaptionText = "Graph";
        /// <summary>
        /// Used for the hover readout and handed to the pie chart; the legend uses
        /// Settings.Global.NumberFormat instead.
        /// </summary>
        public string FormatString = Settings.Global.NumberFormat;

        public static DependencyProperty CaptionColorProperty = DependencyProperty.Register("CaptionColor", typeof(Brush), typeof(DynamicGraph), new FrameworkPropertyMetadata(Settings.Global.LabelBrush));
        public static DependencyProperty LegendColorProperty = DependencyProperty.Register("LegendColor", typeof(Brush), typeof(DynamicGraph), new FrameworkPropertyMetadata(Settings.Global.LabelBrush));
        public static DependencyProperty PositiveColorProperty = DependencyProperty.Register("PositiveColor", typeof(Brush), typeof(DynamicGraph), new FrameworkPropertyMetadata(Brushes.SteelBlue));
        public static DependencyProperty NegativeColorProperty = DependencyProperty.Register("NegativeColor", typeof(Brush), typeof(DynamicGraph), new FrameworkPropertyMetadata(Brushes.Chocolate));
        /// <summary>
        /// Text of the hovered bar, written by Mouse_Move; it is empty when the pointer is between
        /// or beyond the bars.
        /// </summary>
        public static DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(string), typeof(DynamicGraph), new FrameworkPropertyMetadata(""));
        /// <summary>
        /// When set, this window becomes the Owner of the pie-chart dialog.
        /// </summary>
        public static DependencyProperty ParentWindowProperty = DependencyProperty.Register("ParentWindow", typeof(Window), typeof(DynamicGraph), new FrameworkPropertyMetadata(null));

        public Brush CaptionColor
        {
            get { return (Brush)GetValue(CaptionColorProperty); }
            set { SetValue(CaptionColorProperty, value); }
        }

        public Brush LegendColor
        {
            get { return (Brush)GetValue(LegendColorProperty); }
            set { SetValue(LegendColorProperty, value); }
        }

        public Brush PositiveColor
        {
            get { return (Brush)GetValue(PositiveColorProperty); }
            set { SetValue(PositiveColorProperty, value); }
        }

        public Brush NegativeColor
        {
            get { return (Brush)GetValue(NegativeColorProperty); }
            set { SetValue(NegativeColorProperty, value); }
        }

        public string CurrentValue
        {
            get { return (string)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        public Window ParentWindow
        {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }

        #endregion Custom Properties

        /// <summary>
        /// Data source: X holds the bar label and Y a decimal value that may be DBNull. BuildTable
        /// creates it empty.
        /// </summary>
        public DataTable T;

        public DynamicGraph()
        {
            InitializeComponent();
            BuildTable();
        }

        #region BuildTable

        public void BuildTable()
        {
            T = new DataTable();

            DataColumn Column;

            Column = new DataColumn("X", typeof(string));   // Name / Label / Desciption ...
            T.Columns.Add(Column);

            Column = new DataColumn("Y", typeof(decimal));   // Value
            T.Columns.Add(Column);
        }

        #endregion BuildTable

        #region Event procedures

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CaptionText = CaptionText.Trim();
            // The delegates must be in place before PaintGraph bumps Render, since GraphCanvas
            // draws nothing while its DrawGraph is null.
            Legend.DrawGraph = RenderLegend;
            Body.DrawGraph = RenderBody;
            PaintGraph();
        }

        public void PaintGraph()
        {
            Caption.Text = CaptionText;
            // Updating the layout here gives the caption the ActualWidth that the width
            // calculation below reads.
            Caption.UpdateLayout();
            Caption.Foreground = CaptionColor;

            Maximum = 0;

            for (int Row = 0; Row < T.Rows.Count; Row++)
            {
                double Put = 0;
                DataRow DRow = T.Rows[Row];
                if (DRow["Y"] != System.DBNull.Value)
                {
                    Put = (double)(decimal)DRow["Y"];
                    Maximum = System.Math.Max(Maximum, System.Math.Abs(Put));
                }
            }

            // Clamping to 1 stops the bar and legend scaling from dividing by zero when all values
            // are zero or null. If every value is below 1, a value of 0.4 draws a 40-pixel bar.
            if (Maximum < 1)
            {
                Maximum = 1;
            }

            // Each row takes BarWidth + 6, plus a 6-pixel left margin: 10 rows give 10 * 21 + 6 =
            // 216.
            Body.Width = T.Rows.Count * (BarWidth + 6) + 6;
            Body.Render++;
            Legend.Render++;

            // The body is never narrower than the caption or 360 pixels, so the 216 above becomes
            // 360.
            Body.Width = System.Math.Max(Body.Width, System.Math.Max(Caption.ActualWidth, 360));

            // The control width is the body width plus the legend, the legend's margins and the
            // body's right margin.
            double w = Legend.Margin.Left + Legend.ActualWidth + Legend.Margin.Right + Body.Margin.Right;
            Width = w + Body.Width;
        }

        /// <summary>
        /// Redraws both canvases with the current Maximum and width; call PaintGraph instead after
        /// T changes.
        /// </summary>
        public void RefreshGraph()
        {
            Body.Render++;
            Legend.Render++;
        }
        
        /// <summary>
        /// Labels sit at 25-pixel steps that match the body's grid lines. Each step's value is
        /// mirrored, so the lines below the axis show the same positive magnitudes as those above
        /// it: with Maximum 80, y 75 and y 125 both read 20.
        /// </summary>
        public void RenderLegend(DrawingContext dc)
        {
            double w = Legend.ActualWidth;
            double h = Legend.ActualHeight;
            dc.DrawRectangle(Settings.Global.White, null, new Rect(0, 0, w, h));

            //0
            FormattedText fText = GetFormattedText((0).ToString(Settings.Global.NumberFormat));
            dc.DrawText(fText, new Point(Legend.ActualWidth - fText.Width - 2, 100 - (fText.Height / 2)));

            //25
            fText = GetFormattedText((Maximum * 0.25).ToString(Settings.Global.NumberFormat));
            dc.DrawText(fText, new Point(Legend.ActualWidth - fText.Width - 2, 75 - (fText.Height / 2)));
            dc.DrawText(fText, new Point(Legend.ActualWidth - fText.Width - 2, 125 - (fText.Height / 2)));

            //50
            fText = GetFormattedText((Maximum * 0.50).ToString(Settings.Global.NumberFormat));
            dc.DrawText(fText, new Point(Legend.ActualWidth - fText.Width - 2, 50 - (fText.Height / 2)));
            dc.DrawText(fText, new Point(Legend.ActualWidth - fText.Width - 2, 150 - (fText.Height / 2)));

            //75
            fText = GetFormattedText((Maximum * 0.75).ToString(Settings.Global.NumberFormat));
            dc.DrawText(fText, new Point(Legend.ActualWidth - fText.Width - 2, 25 - (fText.Height / 2)));
            dc.DrawText(fText, new Point(Legend.ActualWidth - fText.Width - 2, 175 - (fText.Height / 2)));

            //100
            fText = GetFormattedText(Maximum.ToString(Settings.Global.NumberFormat));
            dc.DrawText(fText, new Point(Legend.ActualWidth - fText.Width - 2, 0 - (fText.Height / 2)));
            dc.DrawText(fText, new Point(Legend.ActualWidth - fText.Width - 2, 200 - (fText.Height / 2)));
        }

        /// <summary>
        /// Draws the grid lines at 25-pixel steps and the zero axis at y 100 in DodgerBlue, then
        /// one bar and one rotated label per row.
        /// </summary>
        public void RenderBody(DrawingContext dc)
        {
            double w = Body.ActualWidth;
            double h = Body.ActualHeight;
            Pen BorderPen = new Pen(Settings.Global.BorderBrush, 1);
            dc.DrawRectangle(Settings.Global.White, BorderPen, new Rect(0, 0, w, h));

            dc.DrawLine(BorderPen, new Point(0, 25), new Point(Body.Width, 25));
            dc.DrawLine(BorderPen, new Point(0, 50), new Point(Body.Width, 50));
            dc.DrawLine(BorderPen, new Point(0, 75), new Point(Body.Width, 75));
            dc.DrawLine(BorderPen, new Point(0, 125), new Point(Body.Width, 125));
            dc.DrawLine(BorderPen, new Point(0, 150), new Point(Body.Width, 150));
            dc.DrawLine(BorderPen, new Point(0, 175), new Point(Body.Width, 175));

            Pen BarPen = new Pen(Brushes.DodgerBlue, 1);
            dc.DrawLine(BarPen, new Point(0, 100), new Point(Body.Width, 100));

            if (T.Rows.Count > 0)
            {
                for (int Row = 0; Row < T.Rows.Count; Row++)
                {
                    double Put = 0;
                    double x = 0;

                    DataRow DRow = T.Rows[Row];
                    if (DRow["Y"] != System.DBNull.Value)
                    {
                        Put = (double)(decimal)DRow["Y"];
                    }

                    // Zero or null values draw no bar, but their label is still drawn below the
                    // axis.
                    if (Put != 0)
                    {
                        // Bar height scales the magnitude to 100 pixels at Maximum. Row 2 with Y
                        // -40 and Maximum 80 gets x = 2 * 21 + 6 = 48 and a 50-pixel bar hanging
                        // down from y 100.
                        double BarSize = (System.Math.Abs(Put) * 100) / Maximum;
                        x = (Row * (BarWidth + 6)) + 6;

                        dc.DrawRectangle(Put > 0 ? PositiveColor : NegativeColor, null, new Rect(x, (Put > 0) ? (100 - BarSize) : 100, BarWidth, BarSize));
                    }

                    // Labels are centred on the bar and drawn on the opposite side of the axis.
                    // Positive and zero values rotate 90 degrees to read downward below the axis,
                    // and negative values rotate -90 degrees to read upward above it, with
                    // DisplaceY flipped to keep the text centred.
                    string Label = DRow["X"] != System.DBNull.Value ? (string)DRow["X"] : "";
                    x = (Row * (BarWidth + 6)) + 6 + (BarWidth / 2);
                    FormattedText ftext = GetFormattedText(Label);

                    double DisplaceY = ftext.Height / 2;
                    
                    if (Put < 0)
                    {
                        DisplaceY *= -1;
                    }

                    RotateTransform rt = new RotateTransform(Put >= 0 ? 90 : -90, (x + DisplaceY), Put >= 0 ? 103 : 97);
                    dc.PushTransform(rt);
                    dc.DrawText(ftext, new Point(x + DisplaceY, Put >= 0 ? 102 : 98));
                    dc.Pop();
                }
            }
        }

        /// <summary>
        /// Every label uses a fixed en-US culture, 9-point Arial, LegendColor and the control's DPI
        /// scaling.
        /// </summary>
        public FormattedText GetFormattedText(string Text)
        {
            return new FormattedText(Text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), 9, LegendColor, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        private void Mouse_Move(object sender, MouseEventArgs e)
        {
            CurrentValue = "";

            if (T.Rows.Count > 0)
            {
                Point Position = e.GetPosition(Body);

                for (int Row = 0; Row < T.Rows.Count; Row++)
                {
                    double x = (Row * (BarWidth + 6)) + 6;
                    double nextx = x + BarWidth;

                    // Bounds are inclusive and cover only the bar itself, so the 6-pixel gaps
                    // between bars leave CurrentValue empty.
                    if (Position.X >= x && Position.X <= nextx)
                    {
                        decimal Put = (decimal)T.Rows[Row]["Y"];
                        CurrentValue = ((string)T.Rows[Row]["X"]).Trim() + " : " + Put.ToString(FormatString);

                        // The readout text takes the colour of the hovered bar, blue-side or
                        // negative-side by sign.
                        BarValue.Foreground = Put >= 0 ? PositiveColor : NegativeColor;
                        break;
                    }
                }
            }
        }

        private void Print_Graph(object sender, MouseButtonEventArgs e)
        {
            PrintDialog PDialog = new PrintDialog();
            if (PDialog.ShowDialog() == true)
            {
                // Prints the GraphFrame visual only if the user confirms the print dialog.
                PDialog.PrintVisual(GraphFrame, "Core-Graph");
            }
        }

        private void Pie_Chart(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PieChartBox Box = new PieChartBox();
                Box.Caption = CaptionText;
                Box.FormatString = FormatString;
                // The pie chart receives the same DataTable instance, not a copy.
                Box.T = T;
                if (ParentWindow != null)
                {
                    Box.Owner = ParentWindow;
                }
				Box.ShowDialog();
            }
            catch (System.Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Error");
            }
        }

        #endregion Event procedures
    }
}
