/*
 * Validates a tax identification number typed into TINTextBox and shows the result through colour,
 * tooltip and IsValid. The text is checked again on load, on lost focus, on every edit, and
 * whenever the bound country name or state code changes. CheckTIN picks a country-specific rule.
 * For India that rule is a 15-character, state-prefixed number whose last character must match the
 * one GetGSTINWithCheckSum computes. F2 reports the checksum result in a message box, and Enter
 * moves focus to the next control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno
{
    public partial class TINBox : UserControl
    {
        /// <summary>
        /// Country and State hold other controls. CountryName and StateCode mirror their text and
        /// entity code through bindings made on load.
        /// </summary>
        public static DependencyProperty TextProperty;
        public static DependencyProperty IsValidProperty;
        public static DependencyProperty StateProperty;
        public static DependencyProperty StateCodeProperty;
        public static DependencyProperty CountryProperty;
        public static DependencyProperty CountryNameProperty;

        static TINBox()
        {
            // Two separate metadata objects are used because WPF does not allow one metadata
            // instance to be registered for two properties. Both route changes to
            // OnCountryStateChanged, so a new country name or state code triggers a recheck.
            FrameworkPropertyMetadata StatePropertyMetadata = new("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnCountryStateChanged));
            FrameworkPropertyMetadata CountryPropertyMetadata = new("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnCountryStateChanged));

            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TINBox), new FrameworkPropertyMetadata(""));
            IsValidProperty = DependencyProperty.Register("IsValid", typeof(bool), typeof(TINBox), new FrameworkPropertyMetadata(false));
            StateProperty = DependencyProperty.Register("State", typeof(EntitySelectionBox), typeof(TINBox), new FrameworkPropertyMetadata(null));
            StateCodeProperty = DependencyProperty.Register("StateCode", typeof(string), typeof(TINBox), StatePropertyMetadata);
            CountryProperty = DependencyProperty.Register("Country", typeof(TextBox), typeof(TINBox), new FrameworkPropertyMetadata(null));
            CountryNameProperty = DependencyProperty.Register("CountryName", typeof(string), typeof(TINBox), CountryPropertyMetadata);
        }

        #region Get / Set

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        public EntitySelectionBox State
        {
            get { return (EntitySelectionBox)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
        public string StateCode
        {
            get { return (string)GetValue(StateCodeProperty); }
            set { SetValue(StateCodeProperty, value); }
        }
        public TextBox Country
        {
            get { return (TextBox)GetValue(CountryProperty); }
            set { SetValue(CountryProperty, value); }
        }
        public string CountryName
        {
            get { return (string)GetValue(CountryNameProperty); }
            set { SetValue(CountryNameProperty, value); }
        }

        private static void OnCountryStateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as TINBox).CheckTIN();
        }

        #endregion

        public TINBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The bindings are made only if Country and State were set before load. Any value they
        /// bring in reaches CheckTIN through the property callback, and CheckTIN also runs at the
        /// end.
        /// </summary>
        private void TINBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Country != null)
            {
                Binding BCountry = new() { Source = this.Country, Path = new PropertyPath("Text") };
                SetBinding(TINBox.CountryNameProperty, BCountry);
            }

            if (this.State != null)
            {
                Binding BState = new() { Source = this.State, Path = new PropertyPath("EntityCode") };
                SetBinding(TINBox.StateCodeProperty, BState);
            }

            CheckTIN();
        }

        private void TINBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckTIN();
        }

        private void TIN_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckTIN();
        }
        /// <summary>
        /// Starts from a neutral state: no tooltip, the label colour and IsValid false. A rule is
        /// applied only when the entry's country is blank or matches the global country. India is
        /// the only country with a rule, so for any other country IsValid stays false without the
        /// warning colour. A failing rule paints the text OrangeRed and sets its own tooltip.
        /// </summary>
        public void CheckTIN()
        {
            ToolTip = null;
            TINTextBox.Foreground = Settings.Global.LabelBrush;
            IsValid = false;

            if (string.IsNullOrEmpty(CountryName) || CountryName == Settings.Global.CountryName)
            {
                Func<bool> F = null;

                switch (Settings.Global.CountryName)
                {
                    case "India":
                        F = India;
                        break;
                    default:
                        break;
                }

                if (F != null)
                {
                    IsValid = F();
                    if (!IsValid) TINTextBox.Foreground = Brushes.OrangeRed;
                }
            }
        }

        private void TINBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                CheckSum();
                e.Handled = true;
            }

            // Enter is consumed here so it does not reach parent controls, and focus moves on as
            // with Tab.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                TINTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return;
            }
        }

        /// <summary>
        /// Unlike India, this skips the length and state-code tests. A 14-character entry still
        /// gets a checksum and is reported as NOT valid, because the 15-character result differs
        /// from it. Entries shorter than 14 characters show no message.
        /// </summary>
        public void CheckSum()
        {
            if (string.IsNullOrEmpty(CountryName) || CountryName == Settings.Global.CountryName)
            {

                string Msg = "";

                if (Settings.Global.CountryName == "India")
                {
                    if (TINBox.GetGSTINWithCheckSum(TINTextBox.Text, out string GSTIN))
                    {
                        if (TINTextBox.Text == GSTIN)
                        {
                            Msg = "Checksum is valid !";
                        }
                        else
                        {
                            Msg = "Checksum is NOT valid !";
                        }
                    }
                }

                if (!string.IsNullOrEmpty(Msg))
                    MessageBox.Show(Msg, "Verify Checksum", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Checks run in order: exact length 15, then the first two characters against StateCode
        /// when one is bound, then the checksum. The first failure sets the tooltip and returns
        /// false. The comparison is against an upper-cased result, so lower-case letters fail the
        /// checksum test.
        /// </summary>
        public bool India()
        {
            bool Status = false;
            if (TINTextBox.Text.Length == 15)
            {
                if (!string.IsNullOrEmpty(StateCode) && TINTextBox.Text.Substring(0, 2) != StateCode)
                {
                    ToolTip = "State code mismatch !";
                    return Status;
                }
                if (TINBox.GetGSTINWithCheckSum(TINTextBox.Text, out string GSTIN))
                {
                    if (TINTextBox.Text == GSTIN)
                    {
                        Status = true;
                    }
                    else
                    {
                        ToolTip = "Invalid checksum !";
                    }
                }
            }
            else
            {
                ToolTip = "Not 15 characters wide !";
            }

            return Status;
        }

        /// <summary>
        /// Returns the first 14 characters, upper-cased, plus a computed check character. Each
        /// character's value is its index in Chars (0–9, then A–Z as 10–35). Values at the second,
        /// fourth and later even positions are doubled, and the two base-36 digits of each product
        /// are added. Example: 'Z' second gives 35×2 = 70 = 1×36 + 34, adding 35. A total of 100
        /// leaves 28, so the check value is 8, giving "8". Any exception, such as input shorter
        /// than 14 characters, returns false with GSTIN left as the input.
        /// </summary>
        public static bool GetGSTINWithCheckSum(string S, out string GSTIN)
        {
            GSTIN = S;
            try
            {
                string[] Chars = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
                S = S.ToUpper().Substring(0, 14);

                int Factor = 0;
                int Sum = 0;
                int Codepoint = 0;

                for (int i = 0; i < S.Length; i++)
                {
                    for (Codepoint = 0; Codepoint < Chars.Length; Codepoint++)
                    {
                        if (Chars[Codepoint] == S.Substring(i, 1))
                        {
                            break;
                        }
                    }
                    int Multiplier = ((i + 1) % 2 == 0) ? 2 : 1;
                    int Product = Codepoint * Multiplier;
                    int Quotient = Product / 36;
                    Sum = Product - (36 * Quotient);
                    int Digit = Quotient + Sum;
                    Factor += Digit;
                }

                Sum = Factor % 36;
                Codepoint = (36 - Sum) % 36;
                S += Chars[Codepoint];
                GSTIN = S;
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

    }
}
