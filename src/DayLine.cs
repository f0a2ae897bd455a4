/*
 * Draws a one-day timeline: a 720-pixel bar from x 10 to 730 with coloured spans for each entry in
 * Slots, hour labels every three hours below it, and the weekday and long date of Date underneath.
 * Slot Start and Stop values are halved into pixels, so the bar covers values 0 to 1440. Redrawing
 * is driven through the Counter dependency property, since Slots and Date are plain fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;


namespace Dorleno
{
    internal class DayLine : FrameworkElement
    {


        public static DependencyProperty CounterProperty;

        /// <summary>
        /// Counter is registered with AffectsRender, so assigning it a new value triggers a
        /// repaint. Changing Slots or Date alone does not redraw.
        /// </summary>
        public int Counter { get { return (int)GetValue(CounterProperty); } set { SetValue(CounterProperty, value); } }

        public DateTime Date = DateTime.Now;


        static DayLine()
        {
            CounterProperty = DependencyProperty.Register("Counter", typeof(int), typeof(DayLine), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
        }


        public List<DayLineItem> Slots = new List<DayLineItem>();
        public DayLine()
        {
            Width = 740;
            Height = 35;
            Focusable = false;
            SnapsToDevicePixels = true;

        }
        protected override void OnRender(DrawingContext dc)
        {

            Pen P = new Pen(Settings.Global.ButtonBackground, 1);

            dc.DrawRectangle(Brushes.Transparent, P, new Rect(new Point(10, 0), new Size(720, 10)));

            foreach (var L in Slots)
            {
                // Each value maps at half a pixel per unit from x = 10, so 0 sits on the 00 mark
                // and 1440 on the 24 mark. For example, Start 480 and Stop 540 give x = 250 and
                // width 30. Both halves use integer division, so Start 481 also begins at 250.
                dc.DrawRectangle(L.Brush, null, new Rect(new Point(L.Start / 2 + 10, 0), new Size(L.Stop / 2 - L.Start / 2, 10)));
            }





            // Labels every three hours sit 90 pixels apart, and each is centred on its tick by
            // subtracting half its measured width.
            FormattedText FT;
            FT = GetFormattedText("00");
            dc.DrawText(FT, new Point(10 - FT.Width / 2, 10 + 2));
            FT = GetFormattedText("03");
            dc.DrawText(FT, new Point(100 - FT.Width / 2, 10 + 2));
            FT = GetFormattedText("06");
            dc.DrawText(FT, new Point(190 - FT.Width / 2, 10 + 2));
            FT = GetFormattedText("09");
            dc.DrawText(FT, new Point(280 - FT.Width / 2, 10 + 2));
            FT = GetFormattedText("12");
            dc.DrawText(FT, new Point(370 - FT.Width / 2, 10 + 2));
            FT = GetFormattedText("15");
            dc.DrawText(FT, new Point(460 - FT.Width / 2, 10 + 2));
            FT = GetFormattedText("18");
            dc.DrawText(FT, new Point(550 - FT.Width / 2, 10 + 2));
            FT = GetFormattedText("21");
            dc.DrawText(FT, new Point(640 - FT.Width / 2, 10 + 2));
            FT = GetFormattedText("24");
            dc.DrawText(FT, new Point(730 - FT.Width / 2, 10 + 2));


            FT = GetFormattedText(Date.DayOfWeek.ToString() + ", " + Date.ToLongDateString());
            // The date line is centred on the bar's midpoint at 370, one text height below the
            // hour labels.
            dc.DrawText(FT, new Point(370 - FT.Width / 2, 10 + FT.Height + 2));


        }
        /// <summary>
        /// Text is 9-point Arial in the fixed en-US culture, using this element's current pixels
        /// per dip. It is used both to draw and to measure widths for centring.
        /// </summary>
        public FormattedText GetFormattedText(string Text)
        {
            return new FormattedText(Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), 9, Dorleno.Settings.Global.LabelBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

    }

    public class DayLineItem
    {
        public int Start { get; set; }
        public int Stop { get; set; }
        public SolidColorBrush Brush { get; set; }
    }

}
