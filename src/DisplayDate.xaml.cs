/*
 * Shows a date split into year, month, day and weekday text blocks. They are coloured red when the
 * weekday equals Settings.Global.Holiday and dark cyan otherwise. Setting Date fires
 * OnDateChanged, which redraws through DrawDate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno
{
    public partial class DisplayDate : UserControl
    {
        public static DependencyProperty DateProperty;
        static DisplayDate()
        {
            // The default is null, so a new control shows nothing until Date is set.
            FrameworkPropertyMetadata M = new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnDateChanged));
            DateProperty = DependencyProperty.Register("Date", typeof(DateTime?), typeof(DisplayDate), M);
        }
        public DateTime? Date
        {
            get { return (DateTime?)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }
        private static void OnDateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DisplayDate D = obj as DisplayDate;
            // A null Date skips drawing, so the texts of the previous date stay on screen.
            if (D.Date != null)
            {
                D.DrawDate();
            }
        }
        public DisplayDate()
        {
            InitializeComponent();
        }

        public void DrawDate()
        {

            SolidColorBrush SB = Date.Value.DayOfWeek == Settings.Global.Holiday ? Brushes.Red : Brushes.DarkCyan;

            Year.Foreground = SB;
            Year.Text = Date.Value.Year.ToString();
            Month.Foreground = SB;
            Month.Text = Date.Value.GetMonthName().ToUpper();
            Day.Foreground = SB;
            Day.Text = Date.Value.Day.ToString();
            Week.Foreground = SB;
            // The weekday text is the DayOfWeek enum name, so it reads e.g. SUNDAY whatever the
            // culture.
            Week.Text = Date.Value.DayOfWeek.ToString().ToUpper();
        }
    }
}
