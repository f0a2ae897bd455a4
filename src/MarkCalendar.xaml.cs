/*
 * Shows one month as a grid of day buttons and marks holidays, today and tooltips on it. Setting
 * Date runs OnDateChanged, which calls Draw to rebuild the grid. Draw also stores Month and Year,
 * which Date_Clicked later uses to build CurrentDate. The arrow handlers move Date by a month and
 * then raise MonthChanged, so a handler can call SetHoliDays for the new month.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Dorleno {
    public partial class MarkCalendar {
        /// <summary>
        /// Default is DateTime.Now. Draw casts Date to DateTime, so a null Date throws there.
        /// </summary>
        public static DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime?), typeof(MarkCalendar),
            new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.AffectsRender, OnDateChanged));

        public static DependencyProperty HolidayProperty = DependencyProperty.Register("Holiday", typeof(bool), typeof(MarkCalendar),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public DateTime? Date {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        /// <summary>
        /// Draw writes Date again and may re-enter this callback. WPF skips the callback when the
        /// value is unchanged, so the re-entry stops after one extra pass.
        /// </summary>
        private static void OnDateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            MarkCalendar Calendar = obj as MarkCalendar;
            Calendar.Draw();
        }

        public static readonly RoutedEvent DateClickEvent = EventManager.RegisterRoutedEvent(
            "DateClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MarkCalendar));

        public event RoutedEventHandler DateClick { add => AddHandler(DateClickEvent, value); remove => RemoveHandler(DateClickEvent, value); }

        public static readonly RoutedEvent MonthChangedEvent = EventManager.RegisterRoutedEvent(
            "MonthChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MarkCalendar));

        public event RoutedEventHandler MonthChanged { add => AddHandler(MonthChangedEvent, value); remove => RemoveHandler(MonthChangedEvent, value); }

        /// <summary>
        /// Set by each Draw, so Date_Clicked builds its date in the month now on screen.
        /// </summary>
        private int Month;
        private int Year;
        public DateTime CurrentDate { get; set; }
        public List<GeneralClass> HoliDays = new List<GeneralClass>();

        public MarkCalendar() {
            InitializeComponent();
        }

        private void Calendar_Loaded(object sender, RoutedEventArgs e) {
            Holiday.Content = "Exclude " + ((DayOfWeek)Settings.Holiday).ToString();
            Draw();
        }

        /// <summary>
        /// Fills a 6 by 7 grid of buttons named R{row}C{col}. Column numbers match DayOfWeek, so
        /// column 0 is Sunday. Six rows cover the worst case: a 31-day month starting in column 6
        /// needs 6 + 31 = 37 of the 42 cells.
        /// </summary>
        private void Draw() {
            Date = ((DateTime)Date).GetJustDate();
            Month = ((DateTime)Date).Month;
            Year = ((DateTime)Date).Year;
            Caption.Text = ((DateTime)Date).GetMonthName() + "  " + Year.ToString();
            DateTime RunDate = ((DateTime)Date).MonthBegin();
            DateTime MonthEnd = ((DateTime)Date).MonthEnd();
            Boolean Started = false;
            for(int rw = 0; rw <= 5; rw++) {
                for(int cl = 0; cl <= 6; cl++) {
                    // Cells stay hidden until the column equals RunDate's weekday. If RunDate is a
                    // Wednesday (3), then R0C0 to R0C2 are hidden and R0C3 shows RunDate.Day.
                    if(!Started && (int)RunDate.DayOfWeek == cl) {
                        Started = true;
                    }
                    Button button = (Button)CalendarGrid.FindName("R" + rw.ToString() + "C" + cl.ToString());
                    // Reset every cell first so tooltip, day and tag from the previous month do
                    // not carry over.
                    button.ToolTip = null;
                    button.SetDay(0);
                    button.Tag = "";
                    if(!Started) {
                        button.Visibility = Visibility.Hidden;
                    } else {
                        if(RunDate <= MonthEnd) {
                            button.Visibility = Visibility.Visible;
                            button.Content = RunDate.Day.ToString();
                            button.SetDay(RunDate.Day);
                            // Tag codes: "R" marks a holiday, "D" marks today when Today is
                            // checked, and "L" marks today on a holiday.
                            if(IsHoliday(RunDate)) button.Tag = "R";
                            if(Today.IsChecked.Value && RunDate == DateTime.Now.GetJustDate()) {
                                button.Tag = "D";
                                if(IsHoliday(RunDate)) button.Tag = "L";
                            }
                            if(!string.IsNullOrEmpty(GetToolTip(RunDate))) button.ToolTip = GetToolTip(RunDate);
                            RunDate = RunDate.AddDays(1);
                        }else {
                            button.Visibility = Visibility.Hidden;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The weekly day in Settings.Holiday counts only while the Holiday box is unchecked.
        /// Listed dates always count, and each entry's GeneralDate must be non-null for the cast.
        /// </summary>
        private Boolean IsHoliday(DateTime RunDate) {
            Boolean IsHol = ((bool)Holiday.IsChecked==false && (Int32)RunDate.DayOfWeek == Settings.Holiday);
            if(IsHol==false) {
                foreach(GeneralClass obj in HoliDays) {
                    if(((DateTime)obj.GeneralDate).GetJustDate() == RunDate) {
                        IsHol = true;
                        break;
                    }
                }
            }
            return IsHol;
        }

        /// <summary>
        /// Returns the Description of the first entry on that date, or an empty string if none
        /// matches.
        /// </summary>
        private string GetToolTip(DateTime RunDate) {
            string ToolTip = "";
            foreach(GeneralClass obj in HoliDays) {
                if(((DateTime)obj.GeneralDate).GetJustDate() == RunDate) {
                    ToolTip = obj.Description;
                    break;
                }
            }
            return ToolTip;
        }

        /// <summary>
        /// The clicked button's attached Day holds the day number. CurrentDate is set before the
        /// event is raised, so DateClick handlers can read it.
        /// </summary>
        private void Date_Clicked(object sender, RoutedEventArgs e) {
            CurrentDate = new DateTime(Year, Month, ((Button)sender).GetDay());
            RoutedEventArgs newEventArgs = new(MarkCalendar.DateClickEvent, this);
            RaiseEvent(newEventArgs);
        }

        private void Next_Month(object sender, RoutedEventArgs e) {
            // Setting Date redraws through OnDateChanged before MonthChanged is raised, so
            // handlers see the new month already drawn.
            Date = ((DateTime)Date).GetJustDate().MonthBegin().AddMonths(1);
            RoutedEventArgs newEventArgs = new(MarkCalendar.MonthChangedEvent, this);
            RaiseEvent(newEventArgs);
        }

        private void Prev_month(object sender, RoutedEventArgs e) {
            Date = ((DateTime)Date).GetJustDate().MonthBegin().AddMonths(-1);
            RoutedEventArgs newEventArgs = new(MarkCalendar.MonthChangedEvent, this);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Copies the entries into this control's own list, so later changes to the caller's list
        /// do not affect it until the next call.
        /// </summary>
        public void SetHoliDays(List<GeneralClass> Days) {
            HoliDays.Clear();
            foreach(GeneralClass obj in Days) {
                HoliDays.Add(obj);
            }
            Draw();
        }

        private void Holiday_Click(object sender, RoutedEventArgs e) {
            Draw();
        }
    }
    /// <summary>
    /// The day of the month a calendar button stands for, kept beside its Content and Tag; 0 for a
    /// button outside the month.
    /// </summary>
    public static class CalendarButtonDay {
        /// <summary>
        /// An attached property lets a plain Button carry the day number. The default 0 matches the
        /// reset in Draw.
        /// </summary>
        public static readonly DependencyProperty DayProperty = DependencyProperty.RegisterAttached("Day", typeof(int), typeof(CalendarButtonDay),
            new PropertyMetadata(0));

        public static void SetDay(this Button button, int day) => button.SetValue(DayProperty, day);

        public static int GetDay(this Button button) => (int)button.GetValue(DayProperty);
    }
}
