/*
 * Lets the user pick up to two attribute values for an inventory line held in I, which the caller
 * must set before the window loads. Each pair of combo boxes works together: the attribute combo
 * chooses an attribute from GeneralLists.Attributes, and AddDomain refills the matching value
 * combo with that attribute's domain plus a "( None )" entry whose ID is 0. On load, the current
 * FirstAttribute and SecondAttribute IDs are traced back to their attribute and value. Save writes
 * the chosen value IDs back into I.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class GoodsAttribute : Window
    {
        #region Declarations

        /// <summary>
        /// Stays false while Window_Loaded sets the selections, so the SelectionChanged handlers
        /// don't rebuild the value lists during load and wipe the value just restored.
        /// </summary>
        public bool Started = false;
        public InvetoryObject I;

        #endregion

        #region Constructors

        public GoodsAttribute()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region Methods

        // Window
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = I.Goods.Name;

            // Start Combo box

            AtA.ItemsSource = GeneralLists.Attributes;
            AtB.ItemsSource = GeneralLists.Attributes;

            if (GeneralLists.Attributes.Count > 0)
            {
                AtA.SelectedIndex = 0;

                // The break leaves only the inner loop, so the scan goes on through later
                // attributes and the last attribute whose domain holds the ID is the one left
                // selected; with no match the index 0 choice stands.
                foreach (AttributeObject A in GeneralLists.Attributes)
                {
                    foreach (AttributeDomainObject D in A.Domain)
                    {
                        if (D.ID == I.FirstAttribute)
                        {
                            AtA.SelectedItem = A;
                            break;
                        }
                    }
                }
            }

            AddDomain(AtA, VlA);

            if (GeneralLists.Attributes.Count > 0)
            {
                AttributeObject A = (AttributeObject)AtA.SelectedItem;

                // Domain items are added first and "( None )" last, so domain index i is also the
                // combo index; with no match the value stays on "( None )".
                for (int i = 0; i < A.Domain.Count; i++)
                {
                    if (A.Domain[i].ID == I.FirstAttribute)
                    {
                        VlA.SelectedIndex = i;
                        break;
                    }
                }

                AtB.SelectedIndex = 0;

                foreach (AttributeObject A2 in GeneralLists.Attributes)
                {
                    foreach (AttributeDomainObject D in A2.Domain)
                    {
                        if (D.ID == I.SecondAttribute)
                        {
                            AtB.SelectedItem = A2;
                            break;
                        }
                    }
                }
            }

            AddDomain(AtB, VlB);

            if (GeneralLists.Attributes.Count > 0)
            {
                AttributeObject A = (AttributeObject)AtB.SelectedItem;

                for (int i = 0; i < A.Domain.Count; i++)
                {
                    if (A.Domain[i].ID == I.SecondAttribute)
                    {
                        VlB.SelectedIndex = i;
                        break;
                    }
                }
            }

            // End Combo Box

            Started = true; AtA.Focus();
        }

        public void AddDomain(ComboBox A, ComboBox D)
        {
            D.Items.Clear();

            // Domain

            if (GeneralLists.Attributes.Count > 0)
            {
                foreach (AttributeDomainObject AD in ((AttributeObject)A.SelectedItem).Domain)
                {
                    D.Items.Add(AD);
                }
            }

            // Appended after the domain so the value list always offers a no-value choice, even
            // when no attributes exist.
            D.Items.Add(new AttributeDomainObject() { ID = 0, Name = "( None )" });

            // Select
            D.SelectedIndex = D.Items.Count - 1;
        }

        private void AttributeOne_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started) { AddDomain(AtA, VlA); }
        }

        private void AttributeTwo_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started) { AddDomain(AtB, VlB); }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            int A = ((AttributeDomainObject)VlA.SelectedItem).ID;
            int B = ((AttributeDomainObject)VlB.SelectedItem).ID;

            // Both slots may be "( None )" (ID 0), but the same real value in both is refused and
            // the window stays open.
            if (A > 0 && A == B)
            {
                MessageBox.Show("Identical values !", "Attributes", MessageBoxButton.OK, MessageBoxImage.Information); return;
            }

            I.FirstAttribute = ((AttributeDomainObject)VlA.SelectedItem).ID;
            I.SecondAttribute = ((AttributeDomainObject)VlB.SelectedItem).ID;

            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
