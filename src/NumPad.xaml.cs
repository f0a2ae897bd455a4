/*
 * An on-screen keypad dialog that builds a number as text in DisBox and, on Enter, parses it into
 * Amount and closes. Caption and Decimals must be set before the window loads, since Window_Loaded
 * copies them into the caption and the format string; SetDigit limits the decimal point and the
 * count of fractional digits as buttons are pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno
{
    public partial class NumPad : System.Windows.Window
    {
        public decimal Amount { get; set; }

        public bool IsCancelled { get; set; }

        public string Caption { get; set; } = "";


        /// <summary>
        /// Taken from Settings.Global.Decimals when the pad is created; zero forbids the decimal
        /// point.
        /// </summary>
        public int Decimals { get; set; } = Settings.Global.Decimals;


        public Key Key { get; set; } = Key.Escape;


        private string FormatString = "F0";

        public NumPad()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            base.FontSize = 24.0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            NumPadCaption.Text = Caption;
            FormatString = "F" + Decimals;
        }

        private void Digit_Clicked(object sender, RoutedEventArgs e)
        {
            // Each digit button carries its digit as a string in Tag.
            SetDigit((string)((Button)sender).Tag);
        }

        private void SetText()
        {
            DisBox.Text = Amount.ToString(FormatString);
        }

        private void SetDigit(string Digit)
        {
            Error.Text = "";
            if (Digit == ".")
            {
                if (Decimals <= 0)
                {
                    Error.Text = "Decimal point is not allowed";
                    return;
                }

                if (DisBox.Text.Contains("."))
                {
                    Error.Text = "Decimal point is already present";
                    return;
                }

                DisBox.Text += ".";
                return;
            }

            DisBox.Text += Digit;
            // Example with Decimals 2: "1.23" plus "4" becomes "1.234", the part after the point
            // has 3 characters, so the error is shown and the last character removed, leaving
            // "1.23". When the text ends in the point, i equals the length and nothing is checked.
            if (Decimals > 0 && DisBox.Text.Contains("."))
            {
                int i = DisBox.Text.IndexOf(".") + 1;
                if (i < DisBox.Text.Length && DisBox.Text.Substring(i).Length > Decimals)
                {
                    Error.Text = "Only " + Decimals + " decimal(s) are allowed";
                    DisBox.Text = DisBox.Text.Substring(0, DisBox.Text.Length - 1);
                }
            }
        }

        private void Back_Clicked(object sender, RoutedEventArgs e)
        {
            Error.Text = "";
            if (DisBox.Text.Length > 0)
            {
                DisBox.Text = DisBox.Text.Substring(0, DisBox.Text.Length - 1);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Error.Text = "";
            // Enter never sets this, so after a successful entry it keeps its earlier value, false
            // by default.
            IsCancelled = true;
            Close();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            Error.Text = "";
            if (decimal.TryParse(DisBox.Text, out var result))
            {
                Amount = result;
                // Reformats the parsed value with FormatString before the window closes.
                SetText();
                Close();
            }
            else
            {
                Error.Text = "Invalid input";
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            Error.Text = "";
            DisBox.Text = "";
        }
    }
}
