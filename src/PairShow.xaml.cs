/*
 * Shows each key/value pair of PropertySet as one two-column row, built when the window loads,
 * with the row background alternating.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace Dorleno
{
    /// <summary>
    /// Interaction logic for PairShow.xaml
    /// </summary>
    public partial class PairShow : Window
    {
        /// <summary>
        /// Must be assigned before the window loads; rows follow the dictionary's enumeration
        /// order.
        /// </summary>
        public Dictionary<string,string> PropertySet;
        public PairShow()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BuildList();
        }
        private void BuildList()
        {
            // Toggles between 0 and 1: the first row is White, the second GhostWhite, and so on.
            int i = 0;
            foreach (var Row in PropertySet)
            {
                Grid g = new()
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                // The shared size group lets key columns in the separate row grids line up where
                // an enclosing shared size scope is set.
                g.ColumnDefinitions.Add(new ColumnDefinition() { SharedSizeGroup = "KEY", Width = GridLength.Auto });
                GridLength w1 = new(1, GridUnitType.Star);
                // The star width gives the value column all remaining width.
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = w1 });
                Label L = new()
                {
                    Content = Row.Key,
                    Foreground = AllColors.LabelBrush,
                    Background = (i == 1 ? Brushes.GhostWhite : Brushes.White),
                    Padding = new Thickness(6, 2, 6, 2),
                    VerticalAlignment = VerticalAlignment.Center,
                    BorderBrush = Brushes.Lavender,
                    BorderThickness = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetRow(L, 0); Grid.SetColumn(L, 0);
                g.Children.Add(L);
                L = new()
                {
                    Content = Row.Value,
                    Foreground = AllColors.LabelBrush,
                    Background = (i == 1 ? Brushes.GhostWhite : Brushes.White),
                    Padding = new Thickness(6, 2, 6, 2),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    BorderBrush = Brushes.Lavender,
                    BorderThickness = new Thickness(1, 0, 0, 0),
                    Margin = new Thickness(0)
                };
                Grid.SetRow(L, 0); Grid.SetColumn(L, 1);
                g.Children.Add(L);
                Body.Children.Add(g);
                i = (i == 0 ? 1 : 0);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
