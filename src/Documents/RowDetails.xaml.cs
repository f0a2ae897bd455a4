/*
 * Shows the detail lines of one inventory row as a two-column list of keys and values, built in
 * code when the window loads.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{    
    public partial class RowDetails : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded calls GetLineDetail on it.
        /// </summary>
        public InvetoryObject I;
        public RowDetails()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int i = 0;
            foreach (LineObject L in I.GetLineDetail())
            {
                // One grid row is added per line and i tracks it, so each key and its value sit
                // side by side.
                Datagrid.RowDefinitions.Add(new RowDefinition());
                TextBlock KeyText = new()
                { VerticalAlignment = VerticalAlignment.Center, Text = L.Key };
                Grid.SetRow(KeyText, i);
                Grid.SetColumn(KeyText, 0);
                Datagrid.Children.Add(KeyText);

                TextBlock ValueText = new()
                { VerticalAlignment = VerticalAlignment.Center, Text = L.Value, Margin = new(12, 0, 0, 0) };
                Grid.SetRow(ValueText, i);
                Grid.SetColumn(ValueText, 1);
                Datagrid.Children.Add(ValueText);

                // The highlight colour and right alignment apply to the value text only.
                if (L.IsHighLighted) ValueText.Foreground = Settings.Global.GeneralHighlight;
                if (L.IsRightAligned) ValueText.HorizontalAlignment= HorizontalAlignment.Right;
                i++;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
