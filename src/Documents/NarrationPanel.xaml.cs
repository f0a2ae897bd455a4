/*
 * Side panel of a GenBox document editor, holding the narration, description and payment term. The
 * host GenBox is supplied through a dependency property and must be set before the panel loads.
 * Loading reports back to the host through AllLoaded, and the other members read the host's
 * sub-document, connection and account. Right-clicking the payment term or narration box opens a
 * modal picker, whose result fills the box unless it was cancelled.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for NarrationPanel.xaml
    /// </summary>
    public partial class NarrationPanel : UserControl
    {
        public static DependencyProperty GenBoxProperty = DependencyProperty.Register("GenBox", typeof(GenBox), typeof(NarrationPanel), new FrameworkPropertyMetadata(null) { });

        /// <summary>
        /// Set true when the panel's Loaded event runs; it is never reset here.
        /// </summary>
        public bool PanelLoaded;


        public GenBox GenBox
        {
            get { return (GenBox)GetValue(GenBoxProperty); }
            set { SetValue(GenBoxProperty, value); }
        }


        public NarrationPanel()
        {
            InitializeComponent();
        }//Constructor

        private void NarrationPanel_Loaded(object sender, RoutedEventArgs e)
        {
            PanelLoaded = true;
            GenBox.AllLoaded();
        }//NarrationPanel_Loaded

        public void Init()
        {
            ReadFromSubdocument();
        }//Init

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking the host's NPanel toggle is what hides the panel; the panel does not
            // change its own visibility.
            GenBox.NPanel.IsChecked = false;
        }//Hide_Click

        public async void SetControlFocusAsync()
        {
            // Waits 100 ms before focusing Description; because the method is async void, the
            // caller returns at once and cannot await it.
            await Task.Delay(100);
            Description.Focus();
        }//SetControlFocus

        private void PaymentTerm_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReturnValue x = new ReturnValue();
            Dorleno.PaymentTerm.PaymentTermSelection _PaymentTermSelection = new Dorleno.PaymentTerm.PaymentTermSelection() { RetParams = x, Owner = GenBox.DashBoard.Owner };
            _PaymentTermSelection.ShowDialog();

            if (!x.Cancelled)
            {
                PaymentTerm.Text = x.Name;
            }
        }//PaymentTerm_MouseRightButtonUp

        private void Narration_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReturnValue x = new ReturnValue();
            Miscellaneous.NarrationSelection _NarrationSelection = new Miscellaneous.NarrationSelection() { RetParams = x, Owner = GenBox.DashBoard.Owner };
            _NarrationSelection.ShowDialog();

            if (!x.Cancelled)
            {
                Narration.Text = x.Narration;
            }
        }//Narration_MouseRightButtonUp

        public void ReadFromSubdocument()
        {
            // A narration ID of zero or less means none is stored, and the box keeps its current
            // text.
            if (GenBox.SubDocument.Narration > 0)
            {
                Narration.Text = EntityObjects.GetNarration(GenBox.SubDocument.Narration, GenBox.Connection, null);
            }
        }//ReadFromSubdocument

        public void ReadAccountData()
        {
            // An empty payment term on the account leaves any text already in the box, for example
            // one picked by right-click.
            if (!string.IsNullOrEmpty(GenBox.EntityObjects.Account.PaymentTermString))
            {
                PaymentTerm.Text = GenBox.EntityObjects.Account.PaymentTermString;
            }
        }//ReadAccountData
    }//NarrationPanel
}
