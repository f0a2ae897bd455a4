/*
 * Panel holding a document's print options, tied to its owning GenBox, which it notifies once
 * loaded and whose sub-document supplies the print form and skip setting.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class PrintPanel : UserControl
    {
        /// <summary>
        /// Registered as a dependency property so GenBox can be bound in markup. It has no default,
        /// and the load handler and Init both use it unchecked.
        /// </summary>
        public static DependencyProperty GenBoxProperty;
        static PrintPanel()
        {
            GenBoxProperty = DependencyProperty.Register("GenBox", typeof(GenBox), typeof(PrintPanel), new FrameworkPropertyMetadata(null));
        }
        public GenBox GenBox
        {
            get { return (GenBox)GetValue(GenBoxProperty); }
            set { SetValue(GenBoxProperty, value); }
        }
        public bool PanelLoaded = false;

        public PrintPanel()
        {
            InitializeComponent();
        }

        private void PrintPanel_Loaded(object sender, RoutedEventArgs e)
        {
            PanelLoaded = true;
            this.GenBox.AllLoaded();
        }

        /// <summary>
        /// Selects report D for the current document, then loads the sub-document's print form.
        /// </summary>
        public void Init()
        {
            PrintForm.Report = "D";
            PrintForm.Document = GenBox.Document.ID;
            ReadFromSubdocument();
        }

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            GenBox.PPanel.IsChecked = false;
        }

        /// <summary>
        /// Focuses DocName after a 100 ms delay; being async void, it returns to the caller before
        /// focus moves.
        /// </summary>
        public async void SetControlFocusAsync()
        {
            await Task.Delay(100);
            DocName.Focus();
        }

        /// <summary>
        /// Skip and ToPrint exclude each other: checking one clears the other.
        /// </summary>
        private void Skip_Checked(object sender, RoutedEventArgs e)
        {
            ToPrint.IsChecked = false;
        }

        private void ToPrint_Checked(object sender, RoutedEventArgs e)
        {
            Skip.IsChecked = false;
        }

        /// <summary>
        /// PrintForm can be changed only when the sub-document allows choosing a form, and Skip
        /// starts checked when the sub-document does not print on save.
        /// </summary>
        public void ReadFromSubdocument()
        {
            PrintForm.ID = GenBox.SubDocument.PrintForm;
            PrintForm.ReadMemoryData(true);
            PrintForm.IsEnabled = GenBox.SubDocument.ChooseForm;
            Skip.IsChecked = !GenBox.SubDocument.PrintOnSave;
        }
    }
}
