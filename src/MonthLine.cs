/*
 * Draws a month as a bar chart, with one bar per entry in Slots, numbered from day 01 and scaled
 * to the largest absolute value. The bars sit in a 100-pixel-high box with quarter gridlines.
 * Negative values draw red and others use LineBrush, and each day whose weekday equals the
 * configured holiday gets a red dot under its label. Redrawing is triggered through the Counter
 * dependency property, since Slots, Date and the other settings are plain fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;


namespace Dorleno
{
    internal class MonthLine : FrameworkElement
    {
       

        public static DependencyProperty CounterProperty;
        public int Counter { get { return (int)GetValue(CounterProperty); } set { SetValue(CounterProperty, value); } }
        public double LineWidth = 10;
        public DateTime Date = DateTime.Now;
        public bool IsPercent = false;
        static MonthLine()
        {
            CounterProperty = DependencyProperty.Register("Counter", typeof(int), typeof(MonthLine), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        }

        public SolidColorBrush LineBrush = Brushes.Chocolate;

        public List<MonthLineItem> Slots = new List<MonthLineItem>();
        public MonthLine()
        {
            // Leaves room for 31 bars of LineWidth plus 150 pixels, which is 460 with the default
            // width. Changing LineWidth afterwards does not resize the element.
            Width = 31 * LineWidth + 150;
            Height = 140;
            Focusable = false;
            SnapsToDevicePixels = true;
        }
        protected override void OnRender(DrawingContext dc)
        {
            int C = Slots.Count;
            // With no slots, nothing at all is drawn, not even the frame or title.
            if (C > 0)
            {
                // Bars are LineWidth wide with 5-pixel gaps. For example, 30 slots at width 10
                // give 300 + 145 = 445.
                double W = C * LineWidth + (C - 1) * 5;
                Pen P = new Pen(Settings.Global.ButtonBackground, 1);
                dc.DrawRectangle(null, P, new Rect(new Point(0, 20), new Point(W, 120)));

                // Gridlines every 25 pixels mark quarters of the scale inside the 20 to 120 frame.
                dc.DrawLine(P, new Point(0, 45), new Point(W, 45));
                dc.DrawLine(P, new Point(0, 70), new Point(W, 70));
                dc.DrawLine(P, new Point(0, 95), new Point(W, 95));

                FormattedText FT;



                FT = GetFormattedText(Date.GetMonthName() + ", " + Date.Year.ToString());
                dc.DrawText(FT, new Point((W / 2 - FT.Width / 2), 7));


                double X = 0;
                double Y = 122;
                decimal D;
                D = 0;
                // The scale D is the largest absolute value. It becomes 100 when every value is
                // zero, which avoids dividing by zero, and always in percent mode, where bars are
                // read against a fixed 100. D is printed at the top left as the value the top of
                // the box stands for.
                foreach (var Item in Slots)
                {
                    D = Math.Max(Math.Abs(Item.Number), D);
                }
                if (D == 0) D = 100;
                if (IsPercent) D = 100;
                FT = GetFormattedText(D.ToString(IsPercent? "F2": Settings.Global.NumberFormat));
                dc.DrawText(FT, new Point((0), 7));


                for (int I = 0; I < C; I++)
                {
                    X = (I) * (LineWidth + 5);
                    // Bar height in pixels is |value| / D * 100, so the largest bar fills the box.
                    // For example, D = 250 and a value of -50 give 20 pixels, drawn red from y 100
                    // to 120.
                    double S = (double)((Math.Abs(Slots[I].Number) / D) * 100);


                    dc.DrawRectangle(Slots[I].Number >= 0 ? LineBrush : Brushes.Red, null, new Rect(X, 120 - S, LineWidth, S));

                    FT = GetFormattedText((I + 1).ToString().PadLeft(2, '0'));
                    dc.DrawText(FT, new Point(X + (LineWidth - FT.Width) / 2, Y));

                    if (new DateTime(Date.Year, Date.Month, I+1).DayOfWeek == Settings.Global.Holiday)
                    {
                        dc.DrawEllipse(Brushes.Red, null, new Point(X + 5, Y + FT.Height + 3), 2, 2);
                    }
                }

            }


        }

        public FormattedText GetFormattedText(string Text)
        {
            return new FormattedText(Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), 9, Dorleno.Settings.Global.LabelBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }


    }

    public class MonthLineItem
    {
        public decimal Number { get; set; }
    }
}
