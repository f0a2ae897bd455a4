/*
 * Edits one GraphicalField in a dialog whose visible editors depend on the field's
 * PrintFormControl type: Text, Field or Image. The caller sets GraphicalField, and PrintFields and
 * Pictures for the lists, before the window loads. Window_Loaded copies the stored values into the
 * controls, Save_Click copies them back and Cancel closes without writing. Started stays false
 * while loading, so the selection handlers do not redraw grids as lists are filled.
 * ShowHideControls or Image_Selected then shows only the sub-grids that the chosen print field or
 * picture needs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace Dorleno.Designers
{
    public partial class FieldBox
    {
        /// <summary>
        /// Starts empty, so the Image branch of Save_Click sees a count of zero when the caller
        /// supplies no pictures.
        /// </summary>
        public List<string> Pictures = [];
        public List<PrintField> PrintFields;
        public GraphicalField GraphicalField;
        /// <summary>
        /// False until Window_Loaded ends; the selection handlers check it so that filling and
        /// preselecting lists during load does not run ShowHideControls or Image_Selected early.
        /// </summary>
        public bool Started;

        public FieldBox()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Caption.Text = GraphicalField.Description;

                // Each case reveals only the caption and editor for its own control type; the
                // others are left as they are.
                switch (GraphicalField.PrintFormControl.Type)
                {
                    case PrintControlType.Text:
                        TCaption.Visibility = Visibility.Visible;
                        TextField.Visibility = Visibility.Visible;
                        TextField.Text = GraphicalField.Text;
                        break;

                    case PrintControlType.Field:
                        FCaption.Visibility = Visibility.Visible;
                        FieldPanel.Visibility = Visibility.Visible;
                        FieldField.ItemsSource = PrintFields;
                        DateFormat.ItemsSource = PrintField.DateFormatStrings;
                        // Looks up the stored field name in PrintFields; when it is not found
                        // nothing is preselected and ShowHideControls later keeps every option
                        // grid collapsed.
                        PrintField obj = PrintField.GetPrintFieldObject(GraphicalField.Name, PrintFields);
                        if (obj != null)
                        {
                            FieldField.SelectedItem = obj;
                        }
                        // Maps the stored decimal count to a radio button; 0 and any value outside
                        // 1 to 5, such as 7 or -1, fall to Zero.
                        switch (GraphicalField.Decimals)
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
                        // Four and Five get tooltips showing this sample through the standard N
                        // (grouped number) and C (currency) format strings of the current culture.
                        var exampleValue = 1234567.89M;
                        Four.ToolTip = "Eg. " + exampleValue.ToString("N");
                        Five.ToolTip = "Eg. " + exampleValue.ToString("C");

                        // Only an exact "Y" selects Positive; null, "N" or anything else selects
                        // Rational.
                        if (GraphicalField.NonZero == "Y")
                        {
                            Positive.IsChecked = true;
                        }
                        else
                        {
                            Rational.IsChecked = true;
                        }
                        // With no stored format the date list keeps its default selection.
                        if (!string.IsNullOrEmpty(GraphicalField.FormatString))
                        {
                            DateFormat.SelectedItem = GraphicalField.FormatString;
                        }
                        Property.Text = GraphicalField.PropertyName;
                        AccountCode.Text = GraphicalField.AccountCode;
                        break;

                    case PrintControlType.Image:
                        PCaption.Visibility = Visibility.Visible;
                        PictureField.Visibility = Visibility.Visible;
                        PictureField.ItemsSource = Pictures;
                        // Selects the first picture, then writes the stored picture name to the
                        // box text when there is one.
                        PictureField.SelectedIndex = 0;
                        if (!string.IsNullOrEmpty(GraphicalField.Picture))
                        {
                            PictureField.Text = GraphicalField.Picture;
                        }
                        PropertyCaption.Text = "Field or Property Name";
                        // Called directly because Started is still false, so Picture_Selected
                        // ignored the selection changes above.
                        Image_Selected();
                        break;
                }

                // Pages holds one letter for each page kind the field prints on, F, M or L; "FL"
                // ticks First and Last only.
                First.IsChecked = GraphicalField.Pages.IndexOf("F") >= 0;
                Middle.IsChecked = GraphicalField.Pages.IndexOf("M") >= 0;
                Last.IsChecked = GraphicalField.Pages.IndexOf("L") >= 0;
            }
            catch (Exception error)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(error, Title);
            }

            // This runs even after a load error, so the grids still match the field type; with no
            // field selected every grid stays collapsed.
            ShowHideControls();
            Started = true;
        }

        public void ShowHideControls()
        {
            // Only Field controls have these option grids; for Text and Image this does nothing.
            if (GraphicalField.PrintFormControl.Type == PrintControlType.Field)
            {
                DecimalsGrid.Visibility = Visibility.Collapsed;
                NonZeroGrid.Visibility = Visibility.Collapsed;
                DateFormatGrid.Visibility = Visibility.Collapsed;
                PropertyGrid.Visibility = Visibility.Collapsed;
                AccountGrid.Visibility = Visibility.Collapsed;
                // Runs only for Field controls; with no selection every grid stays collapsed.
                if (FieldField.SelectedItem == null)
                {
                    return;
                }
                // Integer and Decimal fields get the non-zero choice and Date fields get the date
                // format. The property box shows only for the String field named Property, and the
                // account box only for the Decimal field named AccountAmount.
                switch (((PrintField)FieldField.SelectedItem).FieldType)
                {
                    case PrintFieldType.String:
                        PropertyGrid.Visibility = ((PrintField)FieldField.SelectedItem).Name == "Property" ? Visibility.Visible : Visibility.Collapsed;
                        break;

                    case PrintFieldType.Integer:
                        NonZeroGrid.Visibility = Visibility.Visible;
                        break;

                    case PrintFieldType.Decimal:
                        DecimalsGrid.Visibility = Visibility.Visible;
                        NonZeroGrid.Visibility = Visibility.Visible;
                        AccountGrid.Visibility = ((PrintField)FieldField.SelectedItem).Name == "AccountAmount" ? Visibility.Visible : Visibility.Collapsed;
                        break;

                    case PrintFieldType.Date:
                        DateFormatGrid.Visibility = Visibility.Visible;
                        break;
                }
            }
        }

        private void FieldField_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                ShowHideControls();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Writes back only the values for the control's type; Pages is written below for every
            // type.
            switch (GraphicalField.PrintFormControl.Type)
            {
                case PrintControlType.Text:
                    GraphicalField.Text = TextField.Text.Trim();
                    break;

                case PrintControlType.Field:
                    // With no field chosen, the method returns before Pages is saved and the
                    // window stays open.
                    if (FieldField.SelectedItem == null)
                    {
                        return;
                    }
                    GraphicalField.Name = ((PrintField)FieldField.SelectedItem).Name;
                    // Resets to 0 for non-Decimal fields, so a count left over from an earlier
                    // Decimal field is not kept.
                    GraphicalField.Decimals = 0;
                    if (((PrintField)FieldField.SelectedItem).FieldType == PrintFieldType.Decimal)
                    {
                        // The chain returns the first checked button; if none of Zero to Four is
                        // checked, the result is 5.
                        GraphicalField.Decimals = Zero.IsChecked.GetValueOrDefault() ? 0 : One.IsChecked.GetValueOrDefault() ? 1 : Two.IsChecked.GetValueOrDefault() ? 2 : Three.IsChecked.GetValueOrDefault() ? 3 : Four.IsChecked.GetValueOrDefault() ? 4 : 5;
                    }
                    // Index 0 is stored as an empty format string; any other entry is stored as
                    // its text.
                    GraphicalField.FormatString = DateFormat.SelectedIndex == 0 ? "" : (string)DateFormat.SelectedItem;
                    // Anything but a checked Rational saves "Y", which matches the load rule where
                    // only "Y" selects Positive.
                    GraphicalField.NonZero = Rational.IsChecked.GetValueOrDefault() ? "N" : "Y";
                    GraphicalField.PropertyName = Property.Text.Trim();
                    GraphicalField.AccountCode = AccountCode.Text.Trim();
                    break;

                case PrintControlType.Image:
                    // Picture and property name are written only when at least one picture was
                    // supplied; with none, the stored values stay.
                    if (Pictures.Count > 0 && PictureField.Text.Length >= 0)
                    {
                        GraphicalField.Picture = PictureField.Text;
                        GraphicalField.PropertyName = Property.Text.Trim();
                    }
                    break;
            }

            // Rebuilds Pages in F, M, L order from the three boxes; Middle alone gives "M", and
            // none ticked gives an empty string.
            GraphicalField.Pages = (First.IsChecked.GetValueOrDefault() ? "F" : "") + (Middle.IsChecked.GetValueOrDefault() ? "M" : "") + (Last.IsChecked.GetValueOrDefault() ? "L" : "");

            Close();
        }

        private void Selection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens a modal picker over the same PrintFields, starting at the current field
                // when one is selected.
                PrintFieldSelection viewPrintFields = new()
                {
                    PrintFields = PrintFields
                };
                if (FieldField.SelectedIndex >= 0)
                {
                    viewPrintFields.Field = (PrintField)FieldField.SelectedValue;
                }
                viewPrintFields.Owner = this;
                viewPrintFields.ShowDialog();

                // Only a confirmed choice replaces the selection; cancelling keeps the field shown
                // before the picker opened.
                if (!viewPrintFields.Cancelled)
                {
                    FieldField.SelectedValue = viewPrintFields.Field;
                }
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, Title);
            }
        }

        private void Picture_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                Image_Selected();
            }
        }

        public void Image_Selected()
        {
            // Only the QR code and barcode entries show the property box, filled from the stored
            // PropertyName; other entries, or no selection, hide it and clear its text.
            if (PictureField.SelectedIndex >= 0 && ((string)PictureField.SelectedItem == PrintHelper.QRCode || (string)PictureField.SelectedItem == PrintHelper.Barcode))
            {
                PropertyGrid.Visibility = Visibility.Visible;
                Property.Text = GraphicalField.PropertyName;
            }
            else
            {
                PropertyGrid.Visibility = Visibility.Collapsed;
                Property.Text = "";
            }
        }
    }
}
