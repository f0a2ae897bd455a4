/*
 * Edits a time of day in two text boxes, Hour and Minute, told apart by their Tag values "H" and
 * "M". The boxes share handlers: arrow keys and the mouse wheel step the value through ChangeTime,
 * other keys are filtered, and SetTime pads and range-checks the value after each step and on lost
 * focus. Clicking the clock fills in the current time and raises NowSelected. GetMinutes and
 * SetMinutes convert between the boxes and minutes since midnight.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno
{
    public partial class TimePicker : UserControl
    {
        /// <summary>
        /// Registered as a direct event, so only handlers on this TimePicker itself receive it and
        /// it does not bubble.
        /// </summary>
        public static readonly RoutedEvent NowSelectedEvent;

        static TimePicker()
        {
            NowSelectedEvent = EventManager.RegisterRoutedEvent("NowSelected", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimePicker));
        }
        public TimePicker()
        {
            InitializeComponent();

            Hour.PreviewKeyDown += PreviewKey;
            Hour.GotFocus += Time_GotFocus;
            Hour.LostFocus += Time_LostFocus;
            Hour.MouseWheel += Time_MouseWheel;

            Minute.PreviewKeyDown += PreviewKey;
            Minute.GotFocus += Time_GotFocus;
            Minute.LostFocus += Time_LostFocus;
            Minute.MouseWheel += Time_MouseWheel;

            Clock.ToolTip = "Click on Clock to enter the current time.\n\nUse mouse wheel when the cursor is over a box\nto change the Hour or Minute.\n\nYou can also use the Up or Down arrow to change\nthe Hour or Minute when the respective box is in focus.";
        }

        public event RoutedEventHandler NowSelected
        {
            add { AddHandler(NowSelectedEvent, value); }
            remove { RemoveHandler(NowSelectedEvent, value); }
        }

        private void Time_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            if (e.Delta > 0)
            {
                ChangeTime(sender as TextBox, Key.Up);
            }
            else
            {
                ChangeTime(sender as TextBox, Key.Down);
            }
        }

        /// <summary>
        /// Steps the number by one. Below zero it wraps to 24 for the hour and to 59 for any other
        /// box, and SetTime resets values above range to 0. Example: hour 24 stepped up gives 25,
        /// which SetTime turns into 00. Text that is not a number is left untouched.
        /// </summary>
        private void ChangeTime(TextBox T, Key key)
        {
            int num = 0;
            if (int.TryParse(T.Text, out num))
            {
                num += key == Key.Up ? 1 : -1;
                if (num < 0)
                {
                    if ((string)T.Tag == "H")
                    {
                        num = 24;
                    }
                    else
                    {
                        num = 59;
                    }
                }
                T.Text = num.ToString();
                SetTime(T);
            }
        }

        /// <summary>
        /// Selecting all lets a typed digit replace the whole value instead of being appended to
        /// it.
        /// </summary>
        private void Time_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Keys outside Utility's number, edit, navigation, lock, shift, alt and enter/escape sets,
        /// other than Tab, are swallowed with a beep so they are not typed into the box.
        /// </summary>
        private void PreviewKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
                ChangeTime(sender as TextBox, e.Key);
                return;
            }

            if (!(Utility.NumberKeys.Contains(e.Key) || Utility.EditKeys.Contains(e.Key) || Utility.NavigationKeys.Contains(e.Key) ||
              Utility.LockKeys.Contains(e.Key) || Utility.ShiftKeys.Contains(e.Key) || Utility.AltKeys.Contains(e.Key) ||
              Utility.EnterEscapeKeys.Contains(e.Key) || e.Key == Key.Tab))
            {
                e.Handled = true;
                Utility.Beep();
            }
        }
        private void Time_LostFocus(object sender, RoutedEventArgs e)
        {
            SetTime(sender as TextBox);
        }

        /// <summary>
        /// Unparsable text counts as 0. Hours above 24 and minutes above 59 become 0, and both are
        /// padded to two digits. Hour 24 stands for end of day and forces the minutes to 00,
        /// whichever box is being set.
        /// </summary>
        private void SetTime(TextBox T)
        {
            int num = 0;
            if (!int.TryParse(T.Text, out num))
            {
                num = 0;
            }

            if ((string)T.Tag == "H")
            {
                if (num > 24)
                {
                    num = 0;
                }
                T.Text = num.ToString().PadLeft(2, '0');
                if (num == 24)
                {
                    Minute.Text = "00";
                }
            }

            if ((string)T.Tag == "M")
            {
                if (num > 59)
                {
                    num = 0;
                }
                T.Text = num.ToString().PadLeft(2, '0');
                if (Hour.Text == "24")
                {
                    Minute.Text = "00";
                }
            }
        }

        /// <summary>
        /// Returns (false, 0) unless both boxes parse; otherwise it returns hours × 60 + minutes,
        /// so 13:05 gives 785 and 24:00 gives 1440.
        /// </summary>
        public Tuple<bool, int> GetMinutes()
        {
            bool Status = false;
            int Minutes = 0;
            int H;
            int M;

            if (int.TryParse(Hour.Text, out H) && int.TryParse(Minute.Text, out M))
            {
                Minutes = H * 60 + M;
                Status = true;
            }
            return new Tuple<bool, int>(Status, Minutes);
        }

        /// <summary>
        /// Inverse of GetMinutes: 785 shows as 13 and 05. The input is not range-checked, so 1440
        /// shows as 24:00.
        /// </summary>
        public void SetMinutes(int InMinutes)
        {
            int H = (int)Math.Floor(InMinutes / 60d);

            Hour.Text = H.ToString().PadLeft(2, '0');
            Minute.Text = (InMinutes % 60).ToString().PadLeft(2, '0');
        }

        /// <summary>
        /// The current hour and minute are written before NowSelected is raised, so handlers can
        /// read the new time through GetMinutes.
        /// </summary>
        private void Time_Click(object sender, RoutedEventArgs e)
        {
            DateTime Now = DateTime.Now;

            Hour.Text = Now.Hour.ToString().PadLeft(2, '0');
            Minute.Text = Now.Minute.ToString().PadLeft(2, '0');

            RoutedEventArgs NewEventArgs = new(TimePicker.NowSelectedEvent, this);
            RaiseEvent(NewEventArgs);
        }
    }
}
