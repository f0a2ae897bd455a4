/*
 * Creates or edits a TextField inside the caller's TextFields list. The caller sets TextField
 * (null for a new field), TextFields and PrintFields before showing the window. Window_Loaded
 * fills the lists and copies an existing field into the controls. ShowHideControls then shows only
 * the rows that suit RadioText and the type of the selected document field. Save checks the
 * number, width and start. It then writes into the existing object or a new one, adds a new one to
 * the list, re-sorts the list by number and sets Done. The window closes only after a save
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.Designers
{
    public partial class NewEditTextField : Window
    {
        /// <summary>
        /// Null means a new field. Save assigns the created object here and also adds it to
        /// TextFields.
        /// </summary>
        public TextField TextField;
        /// <summary>
        /// Each element is cast to TextField in Save. Save adds to this list and sorts it in place.
        /// </summary>
        public List<object> TextFields;
        /// <summary>
        /// Used as the DocFields source, for name lookup on load, and by the selection dialog.
        /// </summary>
        public List<PrintField> PrintFields;
        /// <summary>
        /// Set only after a Save passes every check, so the caller can tell a save from a cancel.
        /// </summary>
        public bool Done;
        /// <summary>
        /// False during loading, so selection and radio events skip ShowHideControls until the
        /// window is filled.
        /// </summary>
        public bool Started;

        public NewEditTextField()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                int n;
                // The global default is used for new fields and print codes. It is replaced by
                // TextField.Decimals only when an existing document field is loaded.
                n = Settings.Global.Decimals;
                DocFields.ItemsSource = PrintFields;
                PrintCodes.ItemsSource = Settings.PrintCodes;
                DateFormat.ItemsSource = PrintField.DateFormatStrings;
                Alignments.ItemsSource = PrintField.Alignments;
                if (TextField == null)
                    Title = "New " + Title;
                else
                {
                    Title = "Edit " + Title;
                    Number.OriginalAmount = TextField.Number;
                    // A "Y" print code is looked up by name. If the lookup returns null,
                    // PrintCodes is left with no selection.
                    if (TextField.PrintCode == "Y")
                    {
                        RadioPrintCode.IsChecked = true;
                        PrintCode cd = Dorleno.PrintCode.GetPrintCodeObject(TextField.Name);
                        if (cd != null)
                            PrintCodes.SelectedItem = cd;
                    }
                    else
                    {
                        PrintField fd = PrintField.GetPrintFieldObject(TextField.Name, PrintFields);
                        if (fd != null)
                            DocFields.SelectedItem = fd;
                        FieldWidth.OriginalAmount = TextField.FieldWidth;
                        Start.OriginalAmount = TextField.Start;
                        n = TextField.Decimals;
                        if (TextField.NonZero == "Y")
                            Positive.IsChecked = true;
                        else
                            Rational.IsChecked = true;
                        if (!string.IsNullOrEmpty(TextField.FormatString))
                            DateFormat.SelectedItem = TextField.FormatString;
                        // "C" selects index 1 and "R" selects index 2. Any other value, null
                        // included, falls to index 0. Save maps these indexes back the same way.
                        switch (TextField.HAlignment)
                        {
                            default:
                                Alignments.SelectedIndex = 0;
                                break;
                            case "C":
                                Alignments.SelectedIndex = 1;
                                break;
                            case "R":
                                Alignments.SelectedIndex = 2;
                                break;
                        }
                    }
                    Property.Text = TextField.PropertyName;
                    AccountCode.Text = TextField.AccountCode;
                    // Pages stores one letter per page kind, for example "FL" for first and last.
                    First.IsChecked = TextField.Pages.IndexOf("F") >= 0;
                    Middle.IsChecked = TextField.Pages.IndexOf("M") >= 0;
                    Last.IsChecked = TextField.Pages.IndexOf("L") >= 0;
                }
                // Values 1 to 5 check their matching radio. Any other value, such as 0 or 7,
                // checks Zero.
                switch (n)
                {
                    case 1:
                        One.IsChecked = true;
                        break;
                    case 2:
                        Two.IsChecked = true;
                        break;
                    case 3:
                        Three.IsChecked = true;
                        break;
                    case 4:
                        Four.IsChecked = true;
                        break;
                    case 5:
                        Five.IsChecked = true;
                        break;
                    default:
                        Zero.IsChecked = true;
                        break;
                }
                decimal am;
                // 123456789 with scale 2 is 1234567.89. The tooltips show it in the current
                // culture's "N" and "C" formats.
                am = new decimal(123456789, 0, 0, false, 2);
                Four.ToolTip = "Eg. " + am.ToString("N");
                Five.ToolTip = "Eg. " + am.ToString("C");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // This runs even after a load failure. It reads DocFields.SelectedItem, and with no
            // document field selected only the common text rows are shown.
            ShowHideControls();
            Started = true;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Collapses every optional row and then turns some back on. For text fields, the width and
        /// alignment rows are always shown. A String field adds the property row only when it is
        /// named "Property". Integer adds the non-zero row. Decimal adds decimals, non-zero, and
        /// the account row only for "AccountAmount". Date adds the date format row. The ?. operator
        /// sends a null selection to no case. Without RadioText checked, only the print code row is
        /// shown.
        /// </summary>
        public void ShowHideControls()
        {
            TextGrid.Visibility = Visibility.Collapsed;
            PrintGrid.Visibility = Visibility.Collapsed;
            WidthGrid.Visibility = Visibility.Collapsed;
            DecimalsGrid.Visibility = Visibility.Collapsed;
            NonZeroGrid.Visibility = Visibility.Collapsed;
            DateFormatGrid.Visibility = Visibility.Collapsed;
            AlignmentGrid.Visibility = Visibility.Collapsed;
            PropertyGrid.Visibility = Visibility.Collapsed;
            AccountGrid.Visibility = Visibility.Collapsed;
            if ((bool)RadioText.IsChecked)
            {
                TextGrid.Visibility = Visibility.Visible;
                WidthGrid.Visibility = Visibility.Visible;
                AlignmentGrid.Visibility = Visibility.Visible;
                switch (((PrintField)DocFields.SelectedItem)?.FieldType)
                {
                    case PrintFieldType.String:
                        PropertyGrid.Visibility = ((PrintField)(DocFields.SelectedItem)).Name == "Property" ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case PrintFieldType.Integer:
                        NonZeroGrid.Visibility = Visibility.Visible;
                        break;
                    case PrintFieldType.Decimal:
                        DecimalsGrid.Visibility = Visibility.Visible;
                        NonZeroGrid.Visibility = Visibility.Visible;
                        AccountGrid.Visibility = ((PrintField)(DocFields.SelectedItem)).Name == "AccountAmount" ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case PrintFieldType.Date:
                        DateFormatGrid.Visibility = Visibility.Visible;
                        break;
                }
            }
            else
                PrintGrid.Visibility = Visibility.Visible;
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
                ShowHideControls();
        }

        private void TextField_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
                ShowHideControls();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextField p = null;
                // Accepts 1 to 99. Example: 0 and 100 both fail.
                if (this.Number.Amount <= 0 || this.Number.Amount >= 100)
                    throw new DorlenoException("Field Number must be\nbetween 1 to 99 (inclusive) !");
                // The duplicate test skips the field being edited by reference. Editing field 5
                // and keeping number 5 passes, but taking another field's number fails.
                foreach (object ifield in TextFields)
                {
                    p = (TextField)ifield;
                    if (TextField == null || (object)TextField != (object)p)
                        if (p.Number == this.Number.Amount)
                            throw new DorlenoException("Field Number already exists !");
                }
                // The width and start checks apply only to text fields, since print codes store
                // fixed values for these.
                if ((bool)RadioText.IsChecked && this.FieldWidth.Amount < 3)
                    throw new DorlenoException("Field width can not be less than three !");
                if ((bool)RadioText.IsChecked && this.Start.Amount < 1)
                    throw new DorlenoException("Start From Character can not be less than one !");

                if (TextField == null)
                    p = new TextField();
                else
                    p = TextField;
                p.Name = (bool)RadioText.IsChecked ? ((PrintField)DocFields.SelectedItem).Name : ((PrintCode)PrintCodes.SelectedItem).Name;
                p.Number = (int)this.Number.Amount;
                // Reset first, so a print code always saves width 0, start 1 and decimals 0.
                // Decimals come from the radios only for Decimal document fields.
                p.FieldWidth = 0;
                p.Start = 1;
                p.Decimals = 0;
                if ((bool)RadioText.IsChecked)
                {
                    p.FieldWidth = (int)this.FieldWidth.Amount;
                    p.Start = (int)this.Start.Amount;
                    if (((PrintField)DocFields.SelectedItem).FieldType == PrintFieldType.Decimal)
                        p.Decimals = (bool)Zero.IsChecked ? 0 : (bool)One.IsChecked ? 1 : (bool)Two.IsChecked ? 2 : (bool)Three.IsChecked ? 3 : (bool)Four.IsChecked ? 4 : 5;
                }
                // Index 0 counts as no format and saves an empty string. The other settings below
                // are written whatever the field type.
                p.FormatString = DateFormat.SelectedIndex == 0 ? "" : (string)DateFormat.SelectedItem;
                p.NonZero = (bool)Rational.IsChecked ? "N" : "Y";
                p.HAlignment = Alignments.SelectedIndex == 0 ? "L" : Alignments.SelectedIndex == 1 ? "C" : "R";
                p.PropertyName = p.Name == "Property" ? Property.Text.Trim() : "";
                p.AccountCode = AccountCode.Text.Trim();
                // Concatenated in F, M, L order. Example: First and Last checked gives "FL", which
                // Window_Loaded reads back with IndexOf.
                p.Pages = ((bool)First.IsChecked ? "F" : "") + ((bool)Middle.IsChecked ? "M" : "") + ((bool)Last.IsChecked ? "L" : "");
                p.PrintCode = (bool)RadioText.IsChecked ? "N" : "Y";
                // An edited field is already in the list and was changed in place, so only a new
                // one is added.
                if (TextField == null)
                {
                    TextField = p;
                    TextFields.Add(TextField);
                }
                // Re-sorted after every save because a changed or new Number can move the field's
                // position.
                TextFields.Sort(new Comparison<object>(Dorleno.TextField.CompareByNumber));
                Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // A failed check leaves Done false, so the window stays open for correction.
            if (Done)
                Close();
        }

        private void Select_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the current document field so the dialog can start on it. The result is
                // applied only when the dialog was not cancelled.
                PrintFieldSelection w = new();
                w.PrintFields = PrintFields;
                if (DocFields.SelectedIndex >= 0)
                    w.Field = (PrintField)DocFields.SelectedValue;
                w.Owner = this;
                w.ShowDialog();
                if (!w.Cancelled)
                    DocFields.SelectedValue = w.Field;
            }
            catch(Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
    }
}
