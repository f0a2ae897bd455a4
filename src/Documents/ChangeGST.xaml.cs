/*
 * Dialog that changes the main tax of an InvetoryObject's goods, which the caller must assign
 * before showing it. OK writes the chosen tax ID back; Cancelled becomes true only through Cancel,
 * so closing by other means also leaves it false with the tax unchanged.
 */
using System.Windows;
namespace Dorleno.Documents
{
    public partial class ChangeGST : Window
    {
        public bool Cancelled = false;
        public InvetoryObject InvetoryObject;
        public ChangeGST()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = InvetoryObject.Goods.Name;
            MainTax.ID = InvetoryObject.Goods.MainTax;
            MainTax.ReadMemoryData(true);
            MainTax.Focus();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
            this.Close();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            InvetoryObject.Goods.MainTax = MainTax.ID;
            this.Close();
        }
    }
}
