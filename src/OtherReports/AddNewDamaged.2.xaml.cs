/*
 * Collects an item and a quantity. IsCancelled stays true unless Save succeeds, so code reading it
 * after the window closes can tell a valid entry from a cancel.
 */
using System.Windows;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for AddNewDamaged.xaml
    /// </summary>
    public partial class AddNewDamaged : Window
    {
        public bool IsCancelled = true;

        public AddNewDamaged()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Quantity.OriginalAmount = 1;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Both an item and a positive quantity are required. Otherwise the window stays open
            // and shows a warning.
            if (Goods.ID > 0 && Quantity.Amount > 0)
            {
                IsCancelled = false;
                Close();
                return;
            }

            AlertBox.MessageBoxEx("Item or Quantity is invalid !", "Add", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
