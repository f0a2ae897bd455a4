/*
 * Dialog that collects an item and a positive quantity. IsCancelled stays true unless Save accepts
 * both, so the opener can read it after the window closes.
 */
using System.Windows;

namespace Dorleno.OtherReports
{
    public partial class AddNewDamaged
    {
        public bool IsCancelled = true;

        public AddNewDamaged()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The quantity starts at 1.
            Quantity.OriginalAmount = 1;
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both values must be positive. Otherwise a warning is shown and the window stays
            // open.
            if (Goods.ID > 0 && Quantity.Amount > 0)
            {
                IsCancelled = false;
                this.Close();
            }
            else
            {
                AlertBox.MessageBoxEx("Item or Quantity is invalid !", "Add", MessageBoxButton.OK, MessageBoxImage.Warning, false);
            }
        }
    }
}
