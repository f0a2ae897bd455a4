using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{    
    public partial class RowDetails : Window
    {
        public InvetoryObject I;
        public RowDetails()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // i is the grid row for each detail line; a grid row is added per line so the key and
            // value sit side by side.
            int i = 0;
            foreach (LineObject L in I.GetLineDetail())
            {
                Datagrid.RowDefinitions.Add(new RowDefinition());
                TextBlock K1 = new()
                { VerticalAlignment = VerticalAlignment.Center, Text = L.Key };
                Grid.SetRow(K1, i);
                Grid.SetColumn(K1, 0);
                Datagrid.Children.Add(K1);

                TextBlock K2 = new()
                { VerticalAlignment = VerticalAlignment.Center, Text = L.Value, Margin = new(12, 0, 0, 0) };
                Grid.SetRow(K2, i);
                Grid.SetColumn(K2, 1);
                Datagrid.Children.Add(K2);

                // Highlighting and right alignment apply only to the value column, never the key.
                if (L.IsHighLighted) K2.Foreground = Settings.Global.GeneralHighlight;
                if (L.IsRightAligned) K2.HorizontalAlignment= HorizontalAlignment.Right;
                i++;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
