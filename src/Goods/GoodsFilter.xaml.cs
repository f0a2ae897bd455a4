/*
 * Turns a set of checkboxes and pickers into a text filter of column conditions for goods records,
 * and can preset those controls from a SubDocument. InitFilter copies the SubDocument's stored
 * values into the controls, and GetFilter reads the controls back into one string of conditions
 * joined by AND. When the Filter button is clicked, the control raises the bubbling SetFilter
 * routed event so a parent can call GetFilter, then hides itself. The Checked and Unchecked
 * handlers tie some boxes together: MainTax needs Taxable, and Batch and Item lock each other out.
 */
using Microsoft.Data.SqlClient;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsFilter.xaml
    /// </summary>
    public partial class GoodsFilter : UserControl
    {
        /// <summary>
        /// Bubbling routed event raised by Filter_Click; a containing element handles it to pick up
        /// the filter.
        /// </summary>
        public static readonly RoutedEvent SetFilterEvent = EventManager.RegisterRoutedEvent("SetFilter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GoodsFilter));
        public event RoutedEventHandler SetFilter { add { AddHandler(SetFilterEvent, value); } remove { RemoveHandler(SetFilterEvent, value); } }

        /// <summary>
        /// InitFilter reads this without a null check, so it has to be assigned before InitFilter
        /// is called.
        /// </summary>
        public SubDocument SubDocument;

        public GoodsFilter()
        {
            InitializeComponent();
        }
        private void Filter_Loaded(object sender, RoutedEventArgs e)
        {
            // GetFilter casts this ItemsSource to ObservableCollection<ListType>, so it depends on
            // GetTypeList returning that type.
            TypeGoods.ItemsSource = ListType.GetTypeList(ListTypes.GoodsTypes);
        }

        /// <summary>
        /// Only non-empty SubDocument fields change a control, and the method returns true if at
        /// least one did; with every field empty nothing is touched and the result is false.
        /// </summary>
        public bool InitFilter()
        {
            bool Found = false;
            if (!(string.IsNullOrEmpty(SubDocument.Type)))
            {
                TypeCheck.IsChecked = true;
                // Any non-empty Type other than "G" selects Service.
                if (SubDocument.Type == "G")
                {
                    Goods.IsChecked = true;
                }
                else
                {
                    Service.IsChecked = true;
                }
                Found = true;
            }
            if (!(string.IsNullOrEmpty(SubDocument.Trading)))
            {
                // Only "Y" gives true; "N" or any other non-empty value leaves the box unchecked
                // instead of indeterminate.
                Trading.IsChecked = SubDocument.Trading == "Y" ? true : false;
                Found = true;
            }
            if (!(string.IsNullOrEmpty(SubDocument.Inventory)))
            {
                Inventory.IsChecked = SubDocument.Inventory == "Y" ? true : false;
                Found = true;
            }
            if (!(string.IsNullOrEmpty(SubDocument.Capital)))
            {
                Capital.IsChecked = SubDocument.Capital == "Y" ? true : false;
                Found = true;
            }
            if (!(string.IsNullOrEmpty(SubDocument.GoodsType)))
            {
                TypeGoodsCheck.IsChecked = true;
                TypeGoods.SetIndex(SubDocument.GoodsType);
                Found = true;
            }
            return Found;
        }

        /// <summary>
        /// An IsChecked of null (the indeterminate state of a three-state box) leaves that column
        /// out, so each flag box gives a 'Y' clause, an 'N' clause or no clause; for example
        /// Trading checked, Active unchecked and all others indeterminate gives "TRADING = 'Y' AND
        /// ACTIVE = 'N'", and with nothing set the result is an empty string.
        /// </summary>
        public string GetFilter()
        {
            StringBuilder SB = new("");
            if (Trading.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("TRADING = '" + ((bool)Trading.IsChecked ? "Y" : "N") + "'");
            }
            if (Inventory.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("INVENTORY = '" + ((bool)Inventory.IsChecked ? "Y" : "N") + "'");
            }
            if (Capital.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("CAPITAL = '" + ((bool)Capital.IsChecked ? "Y" : "N") + "'");
            }
            if (Batch.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("BATCH = '" + ((bool)Batch.IsChecked ? "Y" : "N") + "'");
            }
            if (Item.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("ITEM = '" + ((bool)Item.IsChecked ? "Y" : "N") + "'");
            }
            if (Taxable.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("TAXABLE = '" + ((bool)Taxable.IsChecked ? "Y" : "N") + "'");
            }
            if (RCM.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("RCM = '" + ((bool)RCM.IsChecked ? "Y" : "N") + "'");
            }
            if (NoITC.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("NOITC = '" + ((bool)NoITC.IsChecked ? "Y" : "N") + "'");
            }
            if (TaxInclude.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("TAXINCLUDED = '" + ((bool)TaxInclude.IsChecked ? "Y" : "N") + "'");
            }
            if (HSNList.IsChecked != null)
            {
                AddSuffix(SB);
                // This condition tests the result of database functions applied to the HSN column,
                // not a stored flag column.
                SB.Append("ONEX.VALIDHSN(ONEX.GETHSN(HSN)) = '" + ((bool)HSNList.IsChecked ? "Y" : "N") + "'");
            }
            if (Active.IsChecked != null)
            {
                AddSuffix(SB);
                SB.Append("ACTIVE = '" + ((bool)Active.IsChecked ? "Y" : "N") + "'");
            }
            if (TypeCheck.IsChecked == true)
            {
                AddSuffix(SB);
                // With TypeCheck on, an unchecked Goods radio is taken to mean Service, giving
                // 'S'.
                SB.Append("TYPE = '" + (Goods.IsChecked == true ? "G" : "S") + "'");
            }
            if (TypeGoodsCheck.IsChecked == true && TypeGoods.SelectedIndex >= 0)
            {
                AddSuffix(SB);
                // SelectedIndex is -1 when nothing is picked, and ItemsSource is null until
                // Filter_Loaded has run, so this clause is added only when the combo has been
                // filled and has a selection.
                SB.Append("GOODSTYPE = '" + ((ObservableCollection<ListType>)TypeGoods.ItemsSource)[TypeGoods.SelectedIndex].Type + "'");
            }
            if (HSNCheck.IsChecked == true)
            {
                AddSuffix(SB);
                // The ID-based clauses from here on compare numeric keys, so their values are
                // written without quotes.
                SB.Append("HSN = " + HSN.ID.ToString());
            }
            if (MainTaxCheck.IsChecked == true)
            {
                AddSuffix(SB);
                SB.Append("MAINTAX = " + MainTax.ID.ToString());
            }
            if (ManCheck.IsChecked == true)
            {
                AddSuffix(SB);
                SB.Append("GOODSCOMPANY = " + Manufacturer.ID.ToString());
            }
            if (PCTCheck.IsChecked == true)
            {
                AddSuffix(SB);
                SB.Append("PRICETABLE = " + PCT.ID.ToString());
            }
            if (BrandCheck.IsChecked == true)
            {
                AddSuffix(SB);
                SB.Append("BRAND = " + Brand.ID.ToString());
            }
            return SB.ToString();
        }

        /// <summary>
        /// Writes the joining " AND " only when a condition is already in the builder, so the first
        /// clause has no leading connector; GetFilter has to call it before each Append.
        /// </summary>
        public void AddSuffix(StringBuilder SB)
        {
            if (SB.Length > 0)
            {
                SB.Append(" AND ");
            }
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            // RaiseEvent runs the handlers synchronously, so they can still read the controls
            // before the control hides itself on the next line.
            RoutedEventArgs newEventArgs = new(SetFilterEvent, this);
            RaiseEvent(newEventArgs);
            Visibility = Visibility.Hidden;
        }
        private void Taxable_Checked(object sender, RoutedEventArgs e)
        {
            MainTaxCheck.IsEnabled = true;
        }

        private void Taxable_UnChecked(object sender, RoutedEventArgs e)
        {
            // Clearing MainTaxCheck before disabling it keeps an untaxed filter from also carrying
            // a main-tax condition.
            MainTaxCheck.IsChecked = false;
            MainTaxCheck.IsEnabled = false;
        }

        private void MainTax_Checked(object sender, RoutedEventArgs e)
        {
            // Forcing Taxable on and locking it keeps MainTax from being chosen for untaxed goods
            // until MainTax is cleared again.
            Taxable.IsChecked = true;
            Taxable.IsEnabled = false;
        }

        private void MainTax_UnChecked(object sender, RoutedEventArgs e)
        {
            Taxable.IsEnabled = true;
        }
        private void Batch_Checked(object sender, RoutedEventArgs e)
        {
            // The other box is set false and disabled, so once either Batch or Item is checked,
            // the pair cannot both be true through these clicks.
            Item.IsChecked = false;
            Item.IsEnabled = false;
        }
        private void Item_Checked(object sender, RoutedEventArgs e)
        {
            Batch.IsChecked = false;
            Batch.IsEnabled = false;
        }
        private void Batch_UnChecked(object sender, RoutedEventArgs e)
        {
            Item.IsEnabled = true;
        }
        private void Item_UnChecked(object sender, RoutedEventArgs e)
        {
            Batch.IsEnabled = true;
        }
    }
}
