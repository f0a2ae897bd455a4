/*
 * Dialog that edits three cess amounts of an InvetoryObject, which the caller must assign before
 * showing it. The current values load as the boxes' original amounts; Save writes all three back
 * and closes, while Cancel closes without touching the object.
 */
using System.Windows;
namespace Dorleno.Documents
{
    public partial class CessAmounts : Window
    {
        public InvetoryObject InvetoryObject;
        public CessAmounts()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = InvetoryObject.Name;
            Cess.OriginalAmount = InvetoryObject.DefaultCess;
            StateCess.OriginalAmount = InvetoryObject.StateCess;
            NonAdvolCess.OriginalAmount = InvetoryObject.NonAdvolCess;
            Cess.Focus();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            InvetoryObject.DefaultCess = Cess.Amount;
            InvetoryObject.StateCess = StateCess.Amount;
            InvetoryObject.NonAdvolCess = NonAdvolCess.Amount;
            this.Close();
        }
    }
}
