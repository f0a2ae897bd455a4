/*
 * Implements a WPF date entry control: a text box that parses typed dates in several separator
 * styles, plus a popup calendar, with the result held in the Date dependency property. Typed text
 * is parsed when the text box loses focus, by ReadDate or, for non-default formats,
 * ReadDateUsingDateFormat. The parsed date is then clamped to StartDate/EndDate, and an empty
 * result is replaced by OriginalDate or Settings.StartDate. The calendar path writes Date straight
 * from its selection. Any change to Date redraws the text through OnDateChanged, and both paths
 * finish by raising the bubbling DateChanged event.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno
{
    public partial class DateSelectionBox
    {
        /// <summary>
        /// Date drives the display: its change callback reformats the text box, so assigning Date
        /// from any code path keeps the text in step. The callback runs only when the value
        /// actually changes, which is why methods that may leave Date null call SetDateText
        /// themselves.
        /// </summary>
        public static DependencyProperty DateProperty = DependencyProperty.Register(nameof(Date), typeof(DateTime?), typeof(DateSelectionBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnDateChanged));
        /// <summary>
        /// StartDate and EndDate are optional bounds applied only on focus loss; a date picked in
        /// the calendar is not clamped.
        /// </summary>
        public static DependencyProperty StartDateProperty = DependencyProperty.Register(nameof(StartDate), typeof(DateTime?), typeof(DateSelectionBox), new FrameworkPropertyMetadata(null));
        public static DependencyProperty EndDateProperty = DependencyProperty.Register(nameof(EndDate), typeof(DateTime?), typeof(DateSelectionBox), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Any value other than Default switches focus-loss parsing to ReadDateUsingDateFormat,
        /// which also accepts two-part month and year input.
        /// </summary>
        public static DependencyProperty DateFormatProperty = DependencyProperty.Register(nameof(DateFormat), typeof(DateFormat), typeof(DateSelectionBox), new FrameworkPropertyMetadata(Dorleno.DateFormat.Default));
        /// <summary>
        /// Setting OriginalDate overwrites Date through OnOriginalDateChanged, and OriginalDate is
        /// also the fallback when the typed text gives no date.
        /// </summary>
        public static DependencyProperty OriginalDateProperty = DependencyProperty.Register(nameof(OriginalDate), typeof(DateTime?), typeof(DateSelectionBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnOriginalDateChanged));
        /// <summary>
        /// When true, an empty or invalid entry with no OriginalDate leaves Date null instead of
        /// falling back to Settings.StartDate.
        /// </summary>
        public static DependencyProperty IsNullProperty = DependencyProperty.Register(nameof(IsNull), typeof(bool), typeof(DateSelectionBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty CounterProperty = DependencyProperty.Register(nameof(Counter), typeof(int), typeof(DateSelectionBox), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime? StartDate { get => (DateTime?)GetValue(StartDateProperty); set => SetValue(StartDateProperty, value); }
        public DateTime? EndDate { get => (DateTime?)GetValue(EndDateProperty); set => SetValue(EndDateProperty, value); }
        public DateFormat DateFormat { get => (DateFormat)GetValue(DateFormatProperty); set => SetValue(DateFormatProperty, value); }
        public DateTime? OriginalDate { get => (DateTime?)GetValue(OriginalDateProperty); set => SetValue(OriginalDateProperty, value); }
        public bool IsNull { get => (bool)GetValue(IsNullProperty); set => SetValue(IsNullProperty, value); }
        public int Counter { get => (int)GetValue(CounterProperty); set => SetValue(CounterProperty, value); }

        private static void OnDateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var cn = obj as DateSelectionBox;
            cn.SetDateText();
        }

        private static void OnOriginalDateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var cn = obj as DateSelectionBox;
            // Assigning Date fires OnDateChanged when the value differs, so the text shows the new
            // original date.
            cn.Date = cn.OriginalDate;
        }

        public DateSelectionBox()
        {
            InitializeComponent();
            Background = AllColors.TextBoxBackground;
            Foreground = AllColors.LabelBrush;
            BorderBrush = AllColors.BorderBrush;
            if (Settings.IsDark)
                DateText.CaretBrush = Brushes.White;
        }

        // Routed Event
        public static readonly RoutedEvent DateChangedEvent = EventManager.RegisterRoutedEvent("DateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DateSelectionBox));
        public event RoutedEventHandler DateChanged
        {
            add { AddHandler(DateChangedEvent, value); }
            remove { RemoveHandler(DateChangedEvent, value); }
        }
        /// <summary>
        /// Template parts such as the watermark can only be found once the template is applied, so
        /// the watermark and initial text are set on Loaded. The key handler is attached here too.
        /// </summary>
        private void Date_Loaded(object sender, RoutedEventArgs e)
        {
            SetWaterMark();
            SetDateText();
            DateText.KeyDown += DateText_KeyDown;
        }

        /// <summary>
        /// Moving focus on Escape or Enter triggers DateText_LostFocus, and with it parsing,
        /// clamping and the DateChanged event.
        /// </summary>
        private void DateText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Enter || e.Key == Key.Return)
                DateText.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public void SetWaterMark()
        {
            var Template = DateText.Template;
            // A template without PART_Watermark is left unchanged.
            var TWatermark = Template.FindName("PART_Watermark", DateText) as System.Windows.Controls.ContentControl;
            if (TWatermark != null)
                TWatermark.Content = "Enter Date";
        }

        public void ClearDate()
        {
            // The text is emptied first so that SetDateText paints the empty box gray rather than
            // flagging it red as invalid.
            DateText.Text = "";
            Date = null;
            OriginalDate = null;
            // Called explicitly because Date may already have been null, in which case no change
            // callback fires.
            SetDateText();
        }

        public void SetDateText()
        {
            // There are three display states: a valid date shown in the global format with the
            // long date as tooltip, an empty box in gray, or leftover unparsed text in red with an
            // Invalid Date tooltip.
            DateText.ToolTip = null;
            if (Date.HasValue)
            {
                DateText.Foreground = AllColors.LabelBrush;
                DateText.Text = Date.Value.ToString(Settings.Global.DateFormatString);
                DateText.ToolTip = Date.Value.ToString("D");
            }
            else
            {
                if (string.IsNullOrEmpty(DateText.Text))
                    DateText.Foreground = Brushes.Gray;
                else
                {
                    DateText.Foreground = Brushes.Red;
                    DateText.ToolTip = "Invalid Date";
                }
            }
        }

        private void DateText_GotFocus(object sender, RoutedEventArgs e)
        {
            BorderBrush = Brushes.DodgerBlue;
            // Clears any gray or red state so the user edits in the normal colour; SelectAll lets
            // typing replace the whole entry.
            DateText.Foreground = AllColors.LabelBrush;
            DateText.SelectAll();
        }

        private void DateText_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderBrush = Brushes.Gray;
            if (DateFormat != DateFormat.Default)
                ReadDateUsingDateFormat();
            else
                ReadDate();
            // Clamping example: with StartDate 1 Jan 2024, a typed 15 Dec 2023 becomes 1 Jan 2024.
            // Assigning Date refreshes the text through OnDateChanged.
            if (Date != null)
            {
                if (StartDate != null)
                {
                    var startDate = (DateTime)StartDate;
                    if (Date < startDate)
                        Date = StartDate;
                }
                if (EndDate != null)
                {
                    var endDate = (DateTime)EndDate;
                    if (Date > endDate)
                        Date = EndDate;
                }
            }
            // An empty or invalid entry falls back to OriginalDate, then to Settings.StartDate
            // unless IsNull permits a null date.
            if (Date == null)
            {
                if (OriginalDate != null)
                    Date = OriginalDate;
                else
                if (!IsNull)
                    Date = Settings.StartDate;
            }
            var newEventArgs = new RoutedEventArgs(DateChangedEvent, this);
            RaiseEvent(newEventArgs);
        }

        public void ReadDate()
        {
            // Unparseable text yields null. SetDateText is still called so the invalid text turns
            // red even when Date was already null.
            Date = ReadDateFromString();
            SetDateText();
        }

        public void ReadDateUsingDateFormat()
        {
            // A full three-part date is tried first. Only if that fails is the text read as two
            // numbers split at the first '/', '-' or '.'. The result is the last day of that
            // month: with MonthYear, '2/23' gives month 2 and year 23, which becomes 2023, and 1
            // Feb 2023 plus one month minus one day is 28 Feb 2023.
            DateTime? newDate = null;
            if (!string.IsNullOrEmpty(DateText.Text))
            {
                newDate = ReadDateFromString();
                if (newDate == null)
                {
                    var seperator = -1;
                    var searchString = "/";
                    seperator = DateText.Text.IndexOf(searchString);
                    if (seperator < 0)
                    {
                        searchString = "-";
                        seperator = DateText.Text.IndexOf(searchString);
                    }
                    if (seperator < 0)
                    {
                        searchString = ".";
                        seperator = DateText.Text.IndexOf(searchString);
                    }
                    // A separator at index 0, with no number before it, is rejected, as is text
                    // with no separator.
                    if (seperator > 0)
                    {
                        if (int.TryParse(DateText.Text.Substring(0, seperator), out var x1) && 
                            int.TryParse(DateText.Text.Substring(seperator + 1), out var x2))
                        {
                            int month = 0;
                            int year = 0;
                            // Any format other than MonthYear reads the first number as the year
                            // and the second as the month.
                            if (DateFormat == Dorleno.DateFormat.MonthYear)
                            {
                                month = x1;
                                year = x2;
                            }
                            else
                            {
                                year = x1;
                                month = x2;
                            }
                            if (month >= 1 && month <= 12 && year >= 0 && year < 2999)
                            {
                                // Years below 1000 are counted from 2000, so 5 becomes 2005 and 99
                                // becomes 2099.
                                if (year < 1000)
                                    year += 2000;
                                var startDate = new DateTime(year, month, 1);
                                startDate = startDate.AddMonths(1);
                                newDate = startDate.AddDays(-1);
                            }
                        }
                    }
                }
            }
            Date = newDate;
            SetDateText();
        }

        private void OpenCalendar()
        {
            // The current text is parsed first so the calendar opens on what the user typed;
            // otherwise it opens on EndDate, or on today when that is also unset.
            ReadDate();
            if (Date.HasValue)
            {
                CalendarBox.SelectedDate = Date;
                CalendarBox.DisplayDate = (DateTime)Date;
            }
            else
            if (EndDate.HasValue)
            {
                var date = (DateTime)EndDate;
                CalendarBox.SelectedDate = date.Date;
                CalendarBox.DisplayDate = date.Date;
            }
            else
            {
                CalendarBox.SelectedDate = DateTime.Now.Date;
                CalendarBox.DisplayDate = DateTime.Now.Date;
            }
            CalendarPopUp.IsOpen = true;
        }

        private void Calendar_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            CalSetDate();
        }

        private void CalSetDate()
        {
            // The popup's child must be the Calendar control. Its selection replaces Date without
            // StartDate/EndDate clamping, and a null selection clears Date.
            Date = ((System.Windows.Controls.Calendar)CalendarPopUp.Child).SelectedDate;
            SetDateText();
            CalendarPopUp.IsOpen = false;
            var newEventArgs = new RoutedEventArgs(DateChangedEvent, this);
            RaiseEvent(newEventArgs);
        }

        private void Calendar_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the calendar without taking its selection and repaints the text.
            if (e.Key == Key.Escape)
            {
                CalendarPopUp.IsOpen = false;
                SetDateText();
            }
        }

        /// <summary>
        /// Splits on the first separator found, in the order '/', '-', '.', and requires exactly
        /// three parts; the position of year, month and day comes from Utility.DatePartIndex. The
        /// day is checked against the month's last day, computed as the first of the next month
        /// minus one day: for day 30 in February 2023 that limit is 28, so null is returned.
        /// Non-numeric parts, out-of-range values or a wrong part count also return null.
        /// </summary>
        public DateTime? ReadDateFromString()
        {
            DateTime? newDate = null;
            if (!string.IsNullOrEmpty(DateText.Text))
            {
                var seperator = -1;
                var searchString = "/";
                var dateSeperator = '/';
                seperator = DateText.Text.IndexOf(searchString);
                if (seperator < 0)
                {
                    searchString = "-";
                    dateSeperator = '-';
                    seperator = DateText.Text.IndexOf(searchString);
                }
                if (seperator < 0)
                {
                    searchString = ".";
                    dateSeperator = '.';
                    seperator = DateText.Text.IndexOf(searchString);
                }
                if (seperator > 0)
                {
                    var d = DateText.Text.Split(dateSeperator);
                    if (d.Length == 3)
                    {
                        int year = 0;
                        int month = 0;
                        int day = 0;
                        if (int.TryParse(d[Utility.DatePartIndex(DatePart.Year)], out year) && int.TryParse(d[Utility.DatePartIndex(DatePart.Month)], out month) && int.TryParse(d[Utility.DatePartIndex(DatePart.Day)], out day))
                        {
                            // These are coarse range checks; the exact day limit for the month is
                            // tested below.
                            if (day >= 1 && day <= 31 && month >= 1 && month <= 12 && year >= 0 && year < 2999)
                            {
                                if (year < 1000)
                                    year += 2000;
                                var startDate = new DateTime(year, month, 1);
                                startDate = startDate.AddMonths(1);
                                startDate = startDate.AddDays(-1);
                                if (startDate.Day >= day)
                                {
                                    newDate = new DateTime(year, month, day);
                                }
                            }
                        }
                    }
                }
            }
            return newDate;
        }

        private void DateBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus landing on the outer control is passed to the inner text box so the user can
            // type straight away.
            if (IsEnabled)
                DateText.Focus();
        }

        private void CalButton_Click(object sender, RoutedEventArgs e)
        {
            OpenCalendar();
        }

        private void DateBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview handling catches Enter and Escape before the calendar handles them. Enter
            // commits the calendar's current selection and Escape closes the popup.
            if (CalendarPopUp.IsOpen)
            {
                if (e.Key == Key.Enter || e.Key == Key.Return)
                    CalSetDate();
                if (e.Key == Key.Escape)
                    CalendarPopUp.IsOpen = false;
            }
        }
    }
}
