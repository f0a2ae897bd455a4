/*
 * Lets the user edit the serial-numbered items attached to one inventory line, I. The list box is
 * bound straight to I.Goods.Items, so Add and Remove change the caller's collection at once. OK
 * copies the item count into I.quantity; closing any other way leaves the edited items but not the
 * new quantity. Add rejects an item already used on any line of the same document. Trans and Gen
 * open the transaction report for the selected item and the serial-number generator.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Dorleno.Data;
using Dorleno.Goods;
using Dorleno.Reports;
using Dorleno.OtherReports;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for UnitCollection.xaml
    /// </summary>
    public partial class UnitCollection : Window
    {
        /// <summary>
        /// Assigned by the caller before the window is shown; Window_Loaded reads it directly.
        /// </summary>
        public InvetoryObject I;

        public UnitCollection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReUse.Text = "I M P O R T A N T" + "\n" + "Please check the number and type of transactions for each Serial Number" + "\n" + "before you save to prevent reuse of the same Item.";
            Goods.Text = I.Name;
            Units.ItemsSource = I.Goods.Items;
            AutoSNO.ToolTip = "Create and Select" +
                               "\n" + "Serial Numbers Automatically";
            // Automatic serial-number creation is allowed only when the document's movement is
            // "I".
            if (I.GenBox.Document.Movement != "I")
            {
                AutoSNO.IsEnabled = false;
            }
            SetTotal();
        }

        /// <summary>
        /// Selects the last row, so an item just added becomes the selected one.
        /// </summary>
        public void SetTotal()
        {
            Total.Text = "Total : " + I.Goods.Items.Count.ToString();
            // This is the same collection as I.Goods.Items, so the count matches the total shown
            // above.
            int Count = ((ObservableCollection<ItemObject>)Units.ItemsSource).Count;
            if (Count > 0)
            {
                Units.SelectedIndex = Count - 1;
            }
            Units.Focus();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ItemSelection ASelection = new ItemSelection();
                ReturnValue ret = new ReturnValue();

                ret.Goods = I.Goods.ID;
                ret.GoodsName = I.Name;
                ret.Type = I.Goods.Type;
                ret.Location = I.GenBox.Location;
                ret.InOut = I.GenBox.Document.Movement;
                ASelection.RetParams = ret;
                ASelection.Owner = this;
                ASelection.ShowDialog();

                // Scans every line in the document, including this one, and skips lines with no
                // goods or no items. A match throws, so nothing is added.
                if (!ret.Cancelled)
                {
                    foreach (InvetoryObject Inv in I.GenBox.MainList)
                    {
                        if (Inv.HasGoods && Inv.Goods.HasItems)
                        {
                            foreach (ItemObject Item in Inv.Goods.Items)
                            {
                                if (Item.ID == ret.ID)
                                {
                                    throw new DorlenoException(Item.Name + "\n" + "is already selected in this Document !");
                                }
                            }
                        }
                    }
                    // Only ID, Name and Code are copied from the selection result into the new
                    // item.
                    ItemObject T = new ItemObject();
                    T.ID = ret.ID;
                    T.Name = ret.Name;
                    T.Code = ret.Code;
                    I.Goods.Items.Add(T);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            SetTotal();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Needs a non-empty list and a selected row; otherwise the list is left unchanged.
            if (((ObservableCollection<ItemObject>)Units.ItemsSource).Count > 0 &&
                    Units.SelectedIndex >= 0)
            {
                I.Goods.Items.Remove((ItemObject)Units.SelectedItem);
            }
            SetTotal();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The quantity is set only here, from the item count at the moment OK is pressed.
            I.quantity = I.Goods.Items.Count;
            Close();
        }

        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (((ObservableCollection<ItemObject>)Units.ItemsSource).Count > 0 &&
                    Units.SelectedIndex >= 0)
            {
                int SNOId = ((ItemObject)Units.SelectedItem).ID;
                try
                {
                    SNOTransactions Report = new SNOTransactions();
                    Report.SNOId = SNOId;
                    Report.Owner = this;
                    Report.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Serial Number");
                }
            }
        }

        private void Gen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GenSNO Report = new GenSNO();
                Report.I = I;
                Report.Owner = this;
                Report.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Serial Numbers");
            }
        }
    }
}
