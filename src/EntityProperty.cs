/*
 * Describes one editable property of an entity and builds the WPF row that edits it: a title label
 * and one input control chosen by ControlType. PropertyGrid calls GetUserInterface once per
 * property to create the row, later writes values straight into the created control, and calls
 * ReadValue to turn the control's state back into the string Value. Every control type has an
 * empty state that ReadValue maps to an empty string: blank text, a null number or date, the
 * appended "(None)" list item, or an indeterminate check box. Focus handlers point the owning
 * grid's DataContext at the focused property and highlight its row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno
{
    public class EntityProperty : INotifyPropertyChanged
    {
        //====================================================================
        public int ID;
        public string Title = "";
        /// <summary>
        /// Digits after the decimal point for a NumberBox; it is passed to the control and used as
        /// the "F" format precision in ReadValue.
        /// </summary>
        public int Decimals;
        /// <summary>
        /// Selects which control GetUserInterface creates; every switch in both files dispatches on
        /// it.
        /// </summary>
        public EntityPropertyType ControlType;
        /// <summary>
        /// String form of the control's state, refreshed only by ReadValue; an empty string means
        /// no value.
        /// </summary>
        public string Value = "";
        /// <summary>
        /// Choices for a ListBox property; GetUserInterface appends "(None)" to this same list, so
        /// its last index means no selection.
        /// </summary>
        public List<string> ListItems;
        /// <summary>
        /// GetUserInterface assigns only the control field that matches ControlType.
        /// </summary>
        public FormTextBox TextBox;
        public NumberBox NumberBox;
        public DateSelectionBox DateBox;
        public ComboBox ComboBox;
        public CheckBox CheckBox;
        /// <summary>
        /// Row container returned by GetUserInterface; the focus handlers change its background to
        /// highlight the active row.
        /// </summary>
        public Grid Grid;

        //--------------------------------------------------------------------
        private string description = "";
        public string Description
        {
            // Non-empty text gets a leading newline, e.g. "Unit price" becomes "\nUnit price",
            // while an empty description stays empty so no blank line appears.
            get { return string.IsNullOrEmpty(description) ? description : "\n" + description; }
            set { description = value;
                // Raised so bindings through the grid's DataContext, which Control_GotFocus sets
                // to this object, pick up the new text.
                NotifyPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Owning grid, stored by GetUserInterface and used by Control_GotFocus, so it must be set
        /// before focus events arrive.
        /// </summary>
        PropertyGrid PropertyGrid;

        //--------------------------------------------------------------------
        public Grid GetUserInterface(int TabIndex, PropertyGrid propertyGrid)
        {
            // Each call creates a fresh row and keeps it in Grid for the focus highlight.
            Grid = new Grid();
            Grid.Focusable = false;
            Grid.Background = Brushes.Transparent;
            Grid.Margin = new Thickness(0, 3, 0, 3);
            Grid.MinHeight = 21;
            // Added title column
            ColumnDefinition gridCol1 = new ColumnDefinition();
            // The shared size groups make the title and value columns the same width across all
            // rows, provided an ancestor enables a shared size scope.
            gridCol1.SharedSizeGroup = "TITLE";
            gridCol1.Width = GridLength.Auto;
            Grid.ColumnDefinitions.Add(gridCol1);
            // Added value column
            gridCol1 = new ColumnDefinition();
            gridCol1.SharedSizeGroup = "VALUE";
            Grid.ColumnDefinitions.Add(gridCol1);
            // Title
            TextBlock textBlock = new TextBlock();
            textBlock.Text = Title;
            textBlock.Margin = new Thickness(12, 0, 12, 0);
            textBlock.Padding = new Thickness(0);
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Foreground = Settings.Global.LabelBrush;
            Grid.Children.Add(textBlock);

            // Only one case runs. Each control gets Tag = this so the focus handlers can find the
            // owning property from the sender, and TabIndex comes from the caller's running
            // counter to set tab order.
            switch (ControlType)
            {
                // TEXT BOX   
                case EntityPropertyType.TextBox:
                    TextBox = new FormTextBox();
                    TextBox.Tag = this;
                    TextBox.GotFocus += Control_GotFocus;
                    TextBox.LostFocus += Control_LostFocus;
                    TextBox.MinWidth = 200;
                    TextBox.VerticalAlignment = VerticalAlignment.Center;
                    TextBox.TabIndex = TabIndex;
                    TextBox.Margin = new Thickness(0, 0, 12, 0);
                    // TryFindResource returns null when the key is missing, which leaves the
                    // default style in place.
                    TextBox.Style = (Style)propertyGrid.TryFindResource("TextBoxStyle"); 

                    Grid.SetColumn(TextBox, 1);
                    Grid.Children.Add(TextBox);
                    break;

                // NUMBER BOX
                case EntityPropertyType.NumberBox:
                    NumberBox = new NumberBox();
                    NumberBox.Nullable = true; // Must be null for entities
                    NumberBox.Tag = this;
                    NumberBox.GotFocus += Control_GotFocus;
                    NumberBox.LostFocus += Control_LostFocus;
                    NumberBox.LastKey = Key.A;
                    NumberBox.Decimals = Decimals;
                    NumberBox.OriginalAmount = 0.0m;
                    NumberBox.VerticalAlignment = VerticalAlignment.Center;
                    NumberBox.HorizontalAlignment = HorizontalAlignment.Left;
                    NumberBox.TabIndex = TabIndex;
                    NumberBox.Margin = new Thickness(0, 0, 12, 0);
                    Grid.SetColumn(NumberBox, 1);
                    Grid.Children.Add(NumberBox);
                    break;

                // DATE BOX
                case EntityPropertyType.DateBox:
                    DateBox = new DateSelectionBox();
                    // Starts with no date, so an unset property reads back as empty.
                    DateBox.IsNull = true;
                    DateBox.Tag = this;
                    DateBox.GotFocus += Control_GotFocus;
                    DateBox.LostFocus += Control_LostFocus;

                    // Keyboard focus events are hooked as well and go to the same handlers;
                    // repeated calls only reassign the same DataContext and background.
                    DateBox.GotKeyboardFocus += Control_GotFocus;
                    DateBox.LostKeyboardFocus += Control_LostFocus;

                    DateBox.VerticalAlignment = VerticalAlignment.Center;
                    DateBox.HorizontalAlignment = HorizontalAlignment.Left;
                    DateBox.TabIndex = TabIndex;
                    DateBox.Margin = new Thickness(0, 0, 12, 0);
                    Grid.SetColumn(DateBox, 1);
                    Grid.Children.Add(DateBox);
                    break;

                // LIST BOX (COMBO BOX)
                case EntityPropertyType.ListBox:
                    ComboBox = new ComboBox();
                    ComboBox.Tag = this;
                    ComboBox.GotFocus += Control_GotFocus;
                    ComboBox.LostFocus += Control_LostFocus;
                    ComboBox.VerticalAlignment = VerticalAlignment.Center;
                    ComboBox.HorizontalAlignment = HorizontalAlignment.Left;
                    ComboBox.TabIndex = TabIndex;
                    // The appended item is last, so selecting index Count - 1 shows "(None)" by
                    // default. ReadValue, ResetProperties and SetProperty all treat that index as
                    // no value.
                    ListItems.Add("(None)");
                    ComboBox.ItemsSource = ListItems;
                    ComboBox.SelectedIndex = ListItems.Count - 1;
                    ComboBox.Margin = new Thickness(0, 0, 12, 0);
                    ComboBox.Style = (Style)propertyGrid.TryFindResource("ComboBoxStyle");
                    Grid.SetColumn(ComboBox, 1);
                    Grid.Children.Add(ComboBox);
                    break;

                // CHECK BOX
                case EntityPropertyType.CheckBox:
                    CheckBox = new CheckBox();
                    // Three states let null stand for "not set", which ReadValue writes as an
                    // empty string.
                    CheckBox.IsThreeState = true;
                    CheckBox.Tag = this;
                    CheckBox.GotFocus += Control_GotFocus;
                    CheckBox.LostFocus += Control_LostFocus;
                    CheckBox.VerticalAlignment = VerticalAlignment.Center;
                    CheckBox.HorizontalAlignment = HorizontalAlignment.Left;
                    CheckBox.TabIndex = TabIndex;
                    CheckBox.IsChecked = null;
                    CheckBox.Margin = new Thickness(0, 0, 12, 0);
                    CheckBox.Style = (Style)propertyGrid.TryFindResource("CheckBoxStyle");
                    Grid.SetColumn(CheckBox, 1);
                    Grid.Children.Add(CheckBox);
                    break;
            }

            PropertyGrid = propertyGrid;

            return Grid;
        }

        /// <summary>
        /// Precondition: GetUserInterface has already run; otherwise the control field for
        /// ControlType is null.
        /// </summary>
        public void SetFocus()
        {
            switch (ControlType)
            {
                // TEXT BOX   
                case EntityPropertyType.TextBox:
                    TextBox.Focus();
                    break;

                // NUMBER BOX
                case EntityPropertyType.NumberBox:
                    NumberBox.Focus();
                    break;

                // DATE BOX
                case EntityPropertyType.DateBox:
                    DateBox.Focus();
                    break;

                // LIST BOX (COMBO BOX)
                case EntityPropertyType.ListBox:
                    ComboBox.Focus();
                    break;

                // CHECK BOX
                case EntityPropertyType.CheckBox:
                    CheckBox.Focus();
                    break;
            }
        }

        private void Control_GotFocus(object sender, RoutedEventArgs e)
        {
            // The sender's Tag is the owning EntityProperty, set in GetUserInterface.
            EntityProperty property = (EntityProperty)(((Control)sender).Tag);
            // Makes the grid show this property's data, such as Description, while its control has
            // focus.
            PropertyGrid.DataContext = this;
            property.Grid.Background = Settings.Global.ButtonBackground;
        }

        private void Control_LostFocus(object sender, RoutedEventArgs e)
        {
            EntityProperty property = (EntityProperty)(((Control)sender).Tag);
            // Restores the transparent background that GetUserInterface gave the row.
            property.Grid.Background = Brushes.Transparent;
        }

        //--------------------------------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        //--------------------------------------------------------------------
        public void ReadValue()
        {
            switch (ControlType)
            {
                // TEXT BOX   
                case EntityPropertyType.TextBox:
                    Value = Utility.CleanSQLText(TextBox.Text);
                    break;

                // NUMBER BOX
                case EntityPropertyType.NumberBox:
                    if (!NumberBox.IsNull)
                    {
                        // Uses fixed-point format with Decimals digits, e.g. Decimals 2 and Amount
                        // 3.5 give "3.50"; a null box yields an empty string.
                        Value = NumberBox.Amount.ToString("F" + Decimals.ToString());
                    }
                    else
                    {
                        Value = "";
                    }
                    break;

                // DATE BOX
                case EntityPropertyType.DateBox:
                    if (DateBox.Date != null)
                    {
                        // SetProperty reads this date string back through
                        // Utility.GetDateFromString.
                        Value = DateBox.Date.Value.GetDateString();
                    }
                    else
                    {
                        Value = "";
                    }
                    break;

                // LIST BOX (COMBO BOX)
                case EntityPropertyType.ListBox:
                    // Reads the list back from ItemsSource, which GetUserInterface set to
                    // ListItems with "(None)" last.
                    List<string> listItems = (List<string>)ComboBox.ItemsSource;
                    // Any index below the last returns that item's text, and the "(None)" index
                    // gives an empty value. For example, with items A, B, (None), index 1 gives
                    // "B" and index 2 gives "".
                    if (ComboBox.SelectedIndex < listItems.Count - 1)
                    {
                        Value = listItems[ComboBox.SelectedIndex];
                    }
                    else
                    {
                        Value = "";
                    }
                    break;

                // CHECK BOX
                case EntityPropertyType.CheckBox:
                    if (CheckBox.IsChecked != null)
                    {
                        // Writes "True" or "False", which bool.TryParse in SetProperty reads back.
                        Value = CheckBox.IsChecked.ToString();
                    }
                    else
                    {
                        Value = "";
                    }
                    break;
            }
        }
    }
}
