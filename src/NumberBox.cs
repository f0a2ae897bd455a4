/*
 * A right-aligned TextBox that edits a decimal Amount, with OriginalAmount as the last committed
 * value to fall back on. Changes to Amount, OriginalAmount, Decimals or IsNull all rerun SetText,
 * which rewrites Text from the current Amount. While typing, PreviewKeyDown filters keys and
 * records LastKey, which TextChanged uses to trim extra points and digits; Enter or Escape moves
 * focus away. OnLostFocus then commits the parsed text, reverts on Escape or bad input, or marks
 * an empty nullable box as IsNull, and raises NumberBoxLeave.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno
{
    public class NumberBox : TextBox
    {
        /// <summary>
        /// Changing it rebuilds FormatString and redisplays the value; the default 0 also makes
        /// ValidKey reject the decimal point.
        /// </summary>
        public static DependencyProperty DecimalsProperty = DependencyProperty.Register("Decimals", typeof(int), typeof(NumberBox), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnDecimalsChanged)));

        public static DependencyProperty AmountProperty = DependencyProperty.Register("Amount", typeof(decimal), typeof(NumberBox), new FrameworkPropertyMetadata(0.0m, new PropertyChangedCallback(OnAmountChanged)));

        /// <summary>
        /// The committed value: setting it copies the value into Amount too, and OnLostFocus
        /// restores Amount from it after Escape or an unparseable entry.
        /// </summary>
        public static DependencyProperty OriginalAmountProperty = DependencyProperty.Register("OriginalAmount", typeof(decimal), typeof(NumberBox), new FrameworkPropertyMetadata(0.0m, new PropertyChangedCallback(OnOriginalAmountChanged)));

        public static DependencyProperty MoveFocusToProperty = DependencyProperty.Register("MoveFocusTo", typeof(FrameworkElement), typeof(NumberBox), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// With IsNull true and Amount zero the box shows empty text; Nullable decides whether
        /// leaving an empty box sets this instead of parsing.
        /// </summary>
        public static DependencyProperty IsNullProperty = DependencyProperty.Register("IsNull", typeof(bool), typeof(NumberBox), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsNullChanged)));

        public static DependencyProperty NullableProperty = DependencyProperty.Register("Nullable", typeof(bool), typeof(NumberBox), new FrameworkPropertyMetadata(false));

        public static DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), typeof(NumberBox), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Text placed in the box on its next focus and then cleared, so it is used once.
        /// </summary>
        public static DependencyProperty FirstKeyProperty = DependencyProperty.Register("FirstKey", typeof(string), typeof(NumberBox), new FrameworkPropertyMetadata(""));

        public static readonly RoutedEvent NumberBoxLeaveEvent = EventManager.RegisterRoutedEvent("NumberBoxLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumberBox));

        private string FormatString = "F0";

        /// <summary>
        /// The last key seen by PreviewKeyDown; Key.A serves as a neutral value meaning no special
        /// key is pending.
        /// </summary>
        public Key LastKey = Key.A;

        public int Decimals
        {
            get
            {
                return (int)GetValue(DecimalsProperty);
            }
            set
            {
                SetValue(DecimalsProperty, value);
            }
        }

        public decimal OriginalAmount
        {
            get
            {
                return (decimal)GetValue(OriginalAmountProperty);
            }
            set
            {
                SetValue(OriginalAmountProperty, value);
            }
        }

        public decimal Amount
        {
            get
            {
                return (decimal)GetValue(AmountProperty);
            }
            set
            {
                SetValue(AmountProperty, value);
            }
        }

        public FrameworkElement MoveFocusTo
        {
            get
            {
                return (FrameworkElement)GetValue(MoveFocusToProperty);
            }
            set
            {
                SetValue(MoveFocusToProperty, value);
            }
        }

        public bool IsNull
        {
            get
            {
                return (bool)GetValue(IsNullProperty);
            }
            set
            {
                SetValue(IsNullProperty, value);
            }
        }

        public bool Nullable
        {
            get
            {
                return (bool)GetValue(NullableProperty);
            }
            set
            {
                SetValue(NullableProperty, value);
            }
        }

        public bool HasError
        {
            get
            {
                return (bool)GetValue(HasErrorProperty);
            }
            set
            {
                SetValue(HasErrorProperty, value);
            }
        }

        public string FirstKey
        {
            get
            {
                return (string)GetValue(FirstKeyProperty);
            }
            set
            {
                SetValue(FirstKeyProperty, value);
            }
        }

        private static void OnDecimalsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumberBox numberBox = obj as NumberBox;
            if (!(numberBox == null))
            {
                int num = (int)args.NewValue;
                // Example: Decimals 3, when it differs from the global setting, gives "F3", so
                // 12.5 shows as "12.500"; a value equal to the global setting uses
                // Settings.Global.NumberFormat instead.
                numberBox.FormatString = ((num == Settings.Global.Decimals) ? Settings.Global.NumberFormat : ("F" + num));
                numberBox.SetText();
            }
        }

        private static void OnOriginalAmountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumberBox numberBox = obj as NumberBox;
            if (!(numberBox == null))
            {
                decimal amount = (decimal)args.NewValue;
                // Assigning Amount also runs OnAmountChanged, so the text is refreshed there as
                // well as on the next line.
                numberBox.Amount = amount;
                numberBox.SetText();
            }
        }

        private static void OnAmountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumberBox numberBox = obj as NumberBox;
            if (!(numberBox == null))
            {
                numberBox.SetText();
            }
        }

        private static void OnIsNullChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumberBox numberBox = obj as NumberBox;
            if (!(numberBox == null))
            {
                numberBox.SetText();
            }
        }

        public NumberBox()
        {
            Background = AllColors.TextBoxBackground;
            Foreground = AllColors.LabelBrush;
            BorderBrush = AllColors.BorderBrush;
            if (Settings.IsDark)
            {
                CaretBrush = Brushes.White;
            }
            HorizontalContentAlignment = HorizontalAlignment.Right;
            PreviewKeyDown += NumberBox_PreviewKeyDown;
            TextChanged += NumberBox_TextChanged;
            KeyDown += NumberBox_KeyDown;
            // Runs with the defaults, so a new box shows zero formatted with "F0".
            SetText();
        }

        private void NumberBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (!ValidKey(e.Key))
            {
                e.Handled = true;
            }
        }

        private void SetText()
        {
            // Empty text appears only while IsNull is true and Amount is zero; any other state
            // formats Amount and clears IsNull, so assigning a nonzero Amount ends the null state.
            if (!IsNull || Amount != 0.0m)
            {
                Text = Amount.ToString(FormatString);
                IsNull = false;
            }
            else
            {
                Text = "";
            }
        }

        public bool ValidKey(Key key)
        {
            bool flag = Utility.NumberKeys.Contains(key) || Utility.EditKeys.Contains(key) || Utility.NavigationKeys.Contains(key) || Utility.LockKeys.Contains(key) || Utility.ShiftKeys.Contains(key) || Utility.AltKeys.Contains(key) || key == Key.OemPeriod || key == Key.Decimal || key == Key.Tab;
            // The decimal point keys are allowed only when Decimals is above zero.
            if ((key == Key.OemPeriod || key == Key.Decimal) && Decimals == 0)
            {
                flag = false;
            }
            return flag;
        }

        private void NumberBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Allowed keys pass through to the TextBox; LastKey lets TextChanged and OnLostFocus
            // know what was pressed.
            if (ValidKey(e.Key))
            {
                LastKey = e.Key;
                return;
            }

            if (Utility.EnterEscapeKeys.Contains(e.Key))
            {
                // Escape is kept in LastKey before focus moves, so the resulting OnLostFocus
                // reverts to OriginalAmount instead of parsing the text.
                e.Handled = true;
                LastKey = e.Key;
                if (MoveFocusTo != null)
                {
                    MoveFocusTo.Focus();
                }
                else
                {
                    MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                return;
            }

            if (e.Key == Key.F2)
            {
                Calculator calculator = new Calculator();
                calculator.OriginalAmount = Amount;
                calculator.Decimals = Decimals;
                calculator.ShowDialog();
                if (!calculator.Cancelled)
                {
                    // Only the text changes here; Amount and OriginalAmount are updated when focus
                    // leaves and the text is parsed.
                    Text = calculator.ResultAmount.ToString("F" + Decimals);
                    Select(Text.Length, 0);
                }
            }
            else
            {
                // Every other key beeps and, through the line after this branch, is swallowed.
                Utility.Beep();
            }
            e.Handled = true;
        }

        private void NumberBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int num = CaretIndex;
            if (LastKey == Key.OemPeriod || LastKey == Key.Decimal)
            {
                // After a point key, everything past the first point is dropped: "12.5" with the
                // caret at the end and '.' typed becomes "12.5.", then "12." with the caret at its
                // end.
                Text = Text.Substring(0, Text.IndexOf('.') + 1);
                num = Text.Length;
            }
            // Too many fractional digits with the caret after the point: at the end, the
            // second-to-last character is removed so the newly typed digit replaces it (Decimals
            // 2, "1.23" plus '4' gives "1.24"); elsewhere the last character is dropped.
            if (Text.IndexOf('.') != -1 && num > Text.IndexOf('.') && Text.Length - Text.IndexOf('.') - 1 > Decimals)
            {
                if (num == Text.Length)
                {
                    Text = Text.Substring(0, Text.Length - 2) + Text.Substring(Text.Length - 1, 1);
                }
                else
                {
                    Text = Text.Substring(0, Text.Length - 1);
                }
            }
            CaretIndex = num;
            // Resetting LastKey limits the point rule to the change right after that key.
            LastKey = Key.A;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            HasError = false;
            // Removes the locally set border brush, including the red one from an earlier failed
            // parse.
            ClearValue(Control.BorderBrushProperty);
            // Three outcomes: Escape reverts; a box that is not Nullable, or any nonempty text, is
            // parsed; an empty Nullable box becomes zero with IsNull set.
            if (LastKey == Key.Escape)
            {
                Amount = OriginalAmount;
                // Stays null only if it already was and the restored value is zero.
                IsNull = IsNull && OriginalAmount == 0.0m;
            }
            else if (!Nullable || !string.IsNullOrEmpty(Text))
            {
                if (decimal.TryParse(Text, out var result))
                {
                    Amount = result;
                    OriginalAmount = result;
                }
                else
                {
                    // An unparseable entry keeps the last committed value and flags HasError with
                    // a red border until the next focus loss.
                    Amount = OriginalAmount;
                    HasError = true;
                    BorderBrush = Brushes.Red;
                }
                IsNull = false;
            }
            else
            {
                OriginalAmount = 0.0m;
                Amount = 0.0m;
                IsNull = true;
            }
            // Needed even when Amount did not change, since no change callback would then
            // overwrite the typed text.
            SetText();
            RoutedEventArgs Event = new RoutedEventArgs(NumberBoxLeaveEvent, this);
            RaiseEvent(Event);
            // Runs only when MoveFocusTo is a DGrid, after the value is committed and the leave
            // event raised.
            if (MoveFocusTo != null && MoveFocusTo is DGrid)
            {
                ((DGrid)MoveFocusTo).RemoveEditMode(DGridEditBoxType.NumberBox);
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Without FirstKey, selecting everything makes the first keystroke replace the shown
            // value.
            if (string.IsNullOrEmpty(FirstKey))
            {
                SelectAll();
                return;
            }
            // FirstKey replaces the text and is cleared, so it applies to this focus only; the
            // selection then starts after its first character.
            Text = FirstKey;
            FirstKey = "";
            Select(1, Text.Length);
        }

        /// <summary>
        /// Attaches handlers to the bubbling NumberBoxLeave routed event, raised at the end of
        /// OnLostFocus.
        /// </summary>
        public event RoutedEventHandler NumberBoxLeave
        {
            add
            {
                AddHandler(NumberBoxLeaveEvent, value);
            }
            remove
            {
                RemoveHandler(NumberBoxLeaveEvent, value);
            }
        }
    }
}
