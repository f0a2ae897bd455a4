/*
 * A Canvas that draws rulers along its top and left edges, with a tick every 10 units up to 1800
 * and a numeric label every 100. The left ruler is offset by YStart so its numbers follow a
 * scrolled vertical position.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno
{
    public class RuledCanvas : Canvas
    {
        static RuledCanvas()
        {
            var metadata = new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender);
            YStartProperty = DependencyProperty.Register("YStart", typeof(double), typeof(RuledCanvas), metadata);
        }
               
        public static DependencyProperty YStartProperty;
        public double YStart
        {
            get { return (double)GetValue(YStartProperty); }
            set { SetValue(YStartProperty, value); }
        }

        /// <summary>
        /// Ticks are 5 long, 7.5 at multiples of 50 and 10 at multiples of 100, all drawn at 55%
        /// opacity, which is popped at the end.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            Pen pen1 = new Pen(Brushes.Black, 1);
            dc.PushOpacity(0.55);
            double H = 0;            
            for (double x = 10; x <= 1800; x += 10)
            {
                bool Text = false;
                H = 5;
                if ((x % 50) == 0.0)
                {
                    H = 7.5;
                }
                if ((x % 100) == 0.0)
                {
                    H = 10;
                    Text = true;
                }
                dc.DrawLine(pen1, new Point(x, 0), new Point(x, H));
                if (Text)
                {
                    FormattedText ft = GetFormattedText(x);
                    // Rotates the label 90 degrees about its anchor so the number reads downward
                    // beside the tick.
                    dc.PushTransform(new RotateTransform(90, (x+ ft.Height/2), H+2));
                    dc.DrawText(ft, new Point((x+ ft.Height / 2), H+2));
                    dc.Pop();
                    
                }
            }

            // Aligns the left ruler to the next multiple of 10 above YStart. Example: YStart 23
            // gives FloatStart 3 and WholeStart 20; FloatStart becomes 7, and the first tick at y
            // 7 is labelled 30 because WholeStart is raised before use. YStart 20 puts the first
            // tick at y 10, labelled 30.
            double FloatStart = YStart % 10;
            double WholeStart = YStart - FloatStart;
            FloatStart = 10 - FloatStart;
            H = FloatStart;
            for (double x = FloatStart; x <= 1800; x += 10)
            {
                bool Text = false;
                double W = 5;
                WholeStart += 10;
                if ((WholeStart % 50) == 0.0)
                {
                    W = 7.5;
                }
                if ((WholeStart % 100) == 0.0)
                {
                    W = 10;
                    Text = true;
                }
                dc.DrawLine(pen1, new Point(0, x), new Point(W, x));                
                if (Text)
                {
                    FormattedText ft = GetFormattedText(WholeStart);
                    dc.DrawText(ft, new Point(W + 2, x - ft.Height / 2));
                }

            }
            dc.Pop();
        }

        /// <summary>
        /// Labels use en-US number formatting in 9-point Arial, scaled for this control's DPI.
        /// </summary>
        public FormattedText GetFormattedText(double x)
        {
            return new FormattedText(
                x.ToString(),
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                9,
                Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
