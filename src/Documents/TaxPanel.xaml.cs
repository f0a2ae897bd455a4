/*
 * Hosts the tax options for the document that GenBox holds, and keeps that document's items and
 * total tax in step with the user's choices. Init must run before the handlers do anything: it
 * fills captions from Settings.Global, loads the check boxes from Document and SubDocument,
 * creates AdvanceGST and only then sets Initialised. Handlers that test Initialised ignore the
 * changes made while loading. The applied-tax grid is built the first time the panel becomes
 * visible after Init, and is only refreshed after that. Enter on a grid row toggles that tax type
 * and recalculates the total through GenBox.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for TaxPanel.xaml
    /// </summary>
    public partial class TaxPanel : UserControl
    {
        public AdvanceGST AdvanceGST;
        public static DependencyProperty GenBoxProperty = DependencyProperty.Register("GenBox", typeof(GenBox), typeof(TaxPanel));
        public GenBox GenBox
        {
            get { return (GenBox)GetValue(GenBoxProperty); }
            set { SetValue(GenBoxProperty, value); }
        }

        /// <summary>
        /// PanelLoaded is set by the Loaded event, Started by StartGrid and Initialised by Init.
        /// </summary>
        public bool PanelLoaded = false;
        public bool Started = false;
        public bool Initialised = false;
        public TaxPanel()
        {
            InitializeComponent();
        }
        private void TaxPanel_Loaded(object sender, RoutedEventArgs e)
        {
            PanelLoaded = true;
            // GenBox is told once this panel has loaded, so GenBox must already be bound when
            // Loaded fires.
            GenBox.AllLoaded();
        }

        public void Init()
        {
            EcomCaption.Text = Settings.Global.TINName + " (e-Commerce)";
            Exempt.Content = Settings.Global.TaxSystem + " Exempted";
            ZeroRate.Content = Settings.Global.TaxSystem + " Zero-Rated";
            AdvanceButton.Content = Settings.Global.TaxSystem + " of Advance Adjustments";

            // Movement "I" selects Inwards and any other value, null included, selects Outwards.
            // ReadFromSubdocument later sets the same pair again from SubDocument.InOut.
            if (GenBox.Document.Movement == "I") Inwards.IsChecked = true;
            else Outwards.IsChecked = true;

            // ITC is disabled before ReadFromSubdocument runs, and ReadFromSubdocument only copies
            // ITC when the box is enabled. For an "O" document ITC therefore stays unchecked,
            // whatever SubDocument.ITC holds.
            if (GenBox.Document.InOut == "O")
            {
                ITC.IsChecked = false;
                ITC.IsEnabled = false;
            }
            AdvanceGST = new AdvanceGST(GenBox.Document, GenBox.IsViewMode);
            ReadFromSubdocument();
            Initialised = true;
        }

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            GenBox.TPanel.IsChecked = false;
        }

        /// <summary>
        /// Being async void, callers cannot await it. The method returns at once, and Port gets
        /// focus about 100 ms later.
        /// </summary>
        public async void SetControlFocusAsync()
        {
            await Task.Delay(100);
            Port.Focus();
        }

        public void StartGrid()
        {
            try
            {
                DGridColumn C;
                C = new DGridColumn(DGridColumnType.TextBox, AppliedGrid);
                C.Header = "Name";
                C.Footer = "";
                C.FieldName = "Name";
                C.FillGrid = true;
                this.AppliedGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.IconBox, AppliedGrid);
                C.Header = "I";
                C.FieldName = "Icon";
                this.AppliedGrid.Columns.Add(C);

                // The grid's rows come from GenBox.TaxTypesList, and ProcessKey handles its key
                // presses.
                this.AppliedGrid.BrowseData = new BrowseList(this.AppliedGrid, GenBox.TaxTypesList);
                this.AppliedGrid.ProcessKey = new DGridProcessKey(ProcessKey);
                this.AppliedGrid.Start();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                // Started is set in finally, so a StartGrid that throws is not retried. Later
                // visibility changes only refresh the grid.
                Started = true;
            }

        }

        /// <summary>
        /// Returns true only for Enter, and false for every other key. The current row is cast to
        /// CandidateTaxType. A row whose Changeable is false is left as it is, yet Enter is still
        /// consumed and the grid refreshed.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;
            if (Key == Key.Enter)
            {
                CandidateTaxType CTT = (CandidateTaxType)AppliedGrid.GetCurrentDataObject();
                if (CTT.Changeable)
                {
                    CTT.Selected = !CTT.Selected;
                    GenBox.SetTotalTax(null);
                }
                AppliedGrid.RefreshGrid();
                Processed = true;
            }
            return Processed;
        }

        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Initialised)
            {
                if (Visibility == Visibility.Visible)
                {
                    if (!Started)
                    {
                        StartGrid();
                    }
                    else
                    {
                        AppliedGrid.RefreshGrid();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the SubDocument flags onto the check boxes one by one. MainTax is given its ID
        /// and then reloaded through ReadMemoryData.
        /// </summary>
        public void ReadFromSubdocument()
        {
            Taxable.IsChecked = GenBox.SubDocument.Taxable;
            Exempt.IsChecked = GenBox.SubDocument.Exempted;
            ZeroRate.IsChecked = GenBox.SubDocument.ZeroRated;
            if (ITC.IsEnabled)
            {
                ITC.IsChecked = GenBox.SubDocument.ITC;
            }
            AmountPost.IsChecked = GenBox.SubDocument.AmountPost;
            TaxPost.IsChecked = GenBox.SubDocument.TaxPost;
            DailyLimit.IsChecked = GenBox.SubDocument.DailyLimit;
            Tourist.IsChecked = GenBox.SubDocument.Tourist;
            AltTax.IsChecked = GenBox.SubDocument.AltTax;
            TaxFree.IsChecked = GenBox.SubDocument.TaxFree;
            if (GenBox.SubDocument.InOut == "I") Inwards.IsChecked = true;
            else Outwards.IsChecked = true;
            MainTax.ID = GenBox.SubDocument.MainTax;
            MainTax.ReadMemoryData(true);
        }

        private void Revised_Checked(object sender, RoutedEventArgs e)
        {
            OriDate.IsEnabled = true;
            OriNumber.IsEnabled = true;
        }

        /// <summary>
        /// Clearing the original date and number when Revised is unchecked means a later save does
        /// not carry stale values.
        /// </summary>
        private void Revised_Unchecked(object sender, RoutedEventArgs e)
        {
            OriDate.DateText.Text = "";
            OriDate.IsEnabled = false;
            OriNumber.Text = "";
            OriNumber.IsEnabled = false;
        }

        private void ERT_Checked(object sender, RoutedEventArgs e)
        {
            if (Initialised)
            {
                // Skipped during Init, so loading an ERT box does not trigger GenBox's exclusivity
                // handling.
                GenBox.ERTExclusive((CheckBox)sender);
            }
        }

        private void PostNonTax_Checked(object sender, RoutedEventArgs e)
        {
            if(Initialised)
            {
            }
        }

        private void PostTax_Checked(object sender, RoutedEventArgs e)
        {
            if (Initialised)
            {
            }
        }
        /// <summary>
        /// Unlike the other handlers, this one does not test Initialised. Every item's FullITC
        /// follows the box, and every GSTObject's ITC is set to 0.
        /// </summary>
        private void ITC_Checked(object sender, RoutedEventArgs e)
        {
            foreach (InvetoryObject I in GenBox.MainList)
            {
                I.FullITC = ITC.IsChecked.Value;
                foreach (GSTObject G in I.GSTS)
                {
                    G.ITC = 0;
                }
            }
        }

        private void MainTax_Changed(object sender, RoutedEventArgs e)
        {
            if(Initialised)
            {
                // Only a positive ID is passed to the items. Clearing MainTax to 0 leaves the
                // goods' MainTax unchanged and the total is not recalculated.
                if (MainTax.ID > 0)
                {
                    foreach (InvetoryObject I in GenBox.MainList)
                    {
                        if (I.HasGoods)
                        {
                            I.Goods.MainTax = MainTax.ID;
                        }

                    }
                    GenBox.SetTotalTax(null);
                }
            }
        }

        private void Advance_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selected supply type sets AdvanceGST's type before the dialog opens. If
                // nothing is selected, the cast gives null and .ID throws, which the catch shows
                // as an error.
                AdvanceGST.SupplyTypeID = (SupplyTypeID)((SupplyType)GenBox.SupplyTypes.SelectedItem).ID;
                RAGST RAGST = new RAGST();
                RAGST.AdvanceGST = AdvanceGST;
                RAGST.Owner = GenBox.DashBoard.Owner;
                RAGST.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }
    }
}
