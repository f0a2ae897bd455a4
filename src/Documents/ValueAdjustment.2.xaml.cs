using System;
using System.Windows;

namespace Dorleno.Documents
{
    public partial class ValueAdjustment : Window
    {
        public InvetoryObject I;
        public ValueAdjustment()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = I.Name;
            Amount.OriginalAmount = Math.Abs(I.DeltaValue);
            // Example: DeltaValue -15 shows 15 with index 1; saving 15 with index 1 writes back
            // -15, and with index 0 writes 15.
            Effect.SelectedIndex = I.DeltaValue < 0 ? 1 : 0;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            I.DeltaValue = Amount.Amount;
            if (Effect.SelectedIndex == 1)
            {
                I.DeltaValue *= -1;
            }
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
