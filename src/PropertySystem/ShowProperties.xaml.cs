/*
 * Shows a read-only two-column table of property names and values. Window_Loaded puts Params.Name
 * in the caption, and BuildList adds one Grid row to Body for each entry of PropertySet. The
 * caller must set both public fields before the window loads, because Window_Loaded reads Params
 * and BuildList enumerates PropertySet without checking either for null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Collections.Generic;
using WPF = System.Windows.Controls;

namespace Dorleno.PropertySystem
{
    public partial class ShowProperties : Window
    {
        /// <summary>
        /// Key and value pairs to display, one row each; an empty dictionary gives an empty body.
        /// </summary>
        public Dictionary<string,string> PropertySet;
        public PropertyParams Params;

        //----------------------------------------------------------------------------------------------------------------------

        public ShowProperties()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }
        //----------------------------------------------------------------------------------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Caption.Text = Params.Name;
            BuildList();
        }

        //----------------------------------------------------------------------------------------------------------------------
        private void BuildList()
        {
            // Toggles 0, 1, 0 and so on per row, so the first row gets OddRowBackground, the
            // second EvenRowBackground, and the third odd again.
            int color = 0;
            FontFamily font = new FontFamily(Settings.MenuFontName);
            foreach (var pair in PropertySet)
            {
                Grid RowGrid = new Grid();
                RowGrid.MinHeight = 21;
                RowGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                RowDefinition Row = new RowDefinition();
                Row.Height = GridLength.Auto;
                RowGrid.RowDefinitions.Add(Row);
                ColumnDefinition Column = new ColumnDefinition();
                // The key columns share the size group "KEY", so when Body lies in a shared size
                // scope every row's key column takes the widest key's width and the values line
                // up.
                Column.SharedSizeGroup = "KEY";
                Column.Width = GridLength.Auto;
                RowGrid.ColumnDefinitions.Add(Column);
                // The value column takes all remaining width, and its label stretches to fill it.
                GridLength FillWidth = new GridLength(1, GridUnitType.Star);
                RowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = FillWidth });

                Label KeyLabel = new Label();
                KeyLabel.Content = pair.Key;
                KeyLabel.FontFamily = font;
                KeyLabel.Foreground = Settings.Global.LabelBrush;
                KeyLabel.Background = (color == 1) ? DGridColors.EvenRowBackground : DGridColors.OddRowBackground;
                KeyLabel.Padding = new Thickness(6, 2, 6, 2);
                KeyLabel.VerticalAlignment = VerticalAlignment.Center;
                KeyLabel.BorderBrush = Settings.Global.BorderBrush;
                KeyLabel.BorderThickness = new Thickness(0);
                KeyLabel.Margin = new Thickness(0);
                Grid.SetRow(KeyLabel, 0);
                Grid.SetColumn(KeyLabel, 0);
                RowGrid.Children.Add(KeyLabel);

                Label ValueLabel = new Label();
                ValueLabel.Content = pair.Value;
                ValueLabel.FontFamily = font;
                ValueLabel.Foreground = Settings.Global.LabelBrush;
                ValueLabel.Background = (color == 1) ? DGridColors.EvenRowBackground : DGridColors.OddRowBackground;
                ValueLabel.Padding = new Thickness(6, 2, 6, 2);
                ValueLabel.VerticalAlignment = VerticalAlignment.Center;
                ValueLabel.HorizontalAlignment = HorizontalAlignment.Stretch;
                ValueLabel.BorderBrush = Settings.Global.BorderBrush;
                // Only a left border is drawn on the value label, forming the divider between key
                // and value, while the key label has none.
                ValueLabel.BorderThickness = new Thickness(1,0,0,0);
                ValueLabel.Margin = new Thickness(0);
                Grid.SetRow(ValueLabel, 0);
                Grid.SetColumn(ValueLabel, 1);
                RowGrid.Children.Add(ValueLabel);

                // Each pair becomes its own Grid added to Body in dictionary enumeration order.
                Body.Children.Add(RowGrid);

                color = (color == 0) ? 1 : 0;
            }
        }

        //-------------------------------------------------------------------------------------------------------
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        //-------------------------------------------------------------------------------------------------------
    }
}
