/*
 * Edits the serial-numbered units on one document line passed in as I, showing I.Goods.Items
 * directly in the list box, so adding or removing changes the line's own collection. Adding opens
 * an item selection dialog and refuses a unit whose ID is already on any line of the document's
 * MainList; removing drops the selected unit. OK writes the unit count into the line quantity,
 * while closing any other way keeps the old quantity even though the list has changed. Other
 * buttons show a unit's transactions and, for inward documents only, generate units automatically.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class UnitCollection : Window
    {
        #region Variables
        // Passing Object
        public InvetoryObject I = null!;
        #endregion

        public UnitCollection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReUse.Text = "I M P O R T A N T" + "\nPlease check the number and type of transactions for each Serial Number" +
                "\nbefore you save to prevent reuse of the same Item.";

            Goods.Text = I.Name;

            // The list box uses the line's own collection, so each add and remove edits the line
            // itself.
            Units.ItemsSource = I.Goods.Items;
            AutoSNO.ToolTip = "Create and Select" + "\nSerial Numbers Automatically";

            // Auto Serial Number Generation only admissible for Inward Movement
            if (I.GenBox!.Document!.Movement != "I")
            {
                AutoSNO.IsEnabled = false;
            }

            SetTotal();
        }
        #endregion

        #region SetTotal
        /// <summary>
        /// Selects the last unit so a newly added one is current and returns focus to the list;
        /// with no units nothing is selected.
        /// </summary>
        public void SetTotal()
        {
            Total.Text = "Total : " + I.Goods.Items.Count.ToString();
            int Count = Units.Items.Count;

            if (Count > 0)
                Units.SelectedIndex = Count - 1;

            Units.Focus();
        }
        #endregion

        #region Add - Click
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dorleno.Goods.ItemSelection Form = new Dorleno.Goods.ItemSelection();

                // ItemSelection takes a ReturnValue
                ReturnValue R = new ReturnValue();
                R.Goods       = I.Goods.ID;
                R.GoodsName   = I.Name;
                R.Type        = I.Goods.Type;
                R.Location    = I.GenBox!.Location;
                R.InOut       = I.GenBox!.Document!.Movement;

                Form.RetParams = R;
                Form.Owner     = this;
                Form.ShowDialog();

                // Only a confirmed selection is checked and added; cancelling leaves the list
                // unchanged.
                if (R.Cancelled == false)
                {
                    // Check for Duplicates

                    foreach (InvetoryObject G in I.GenBox.MainList)
                    {
                        // Scans every line of the document, this one included, by unit ID:
                        // choosing ID 42 while any line already holds 42 throws, and the unit is
                        // not added.
                        if (G.HasGoods && G.Goods.HasItems)
                        {
                            foreach (var D in G.Goods.Items)
                            {
                                if (D.ID == R.ID)
                                {
                                    // The throw skips the add; the catch shows the message and
                                    // SetTotal still runs.
                                    throw new DorlenoException(D.Name + "\nis already selected in this Document !");
                                }
                            }
                        }
                    }

                    ItemObject D2 = new ItemObject();
                    D2.ID         = R.ID;
                    D2.Name       = R.Name;
                    D2.Code       = R.Code;

                    I.Goods.Items.Add(D2);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            SetTotal();
        }
        #endregion

        #region Remove - Click
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected object; with nothing selected only the total is refreshed.
            if (Units.Items.Count > 0 && Units.SelectedIndex >= 0)
                I.Goods.Items.Remove((ItemObject)Units.SelectedItem);
                
            SetTotal();
        }
        #endregion

        #region OK
        /// <summary>
        /// The quantity becomes the unit count, for example 3 units give a quantity of 3; this is
        /// the only place the dialog changes it.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Changing Quantity
            I.quantity = (decimal)I.Goods.Items.Count;
            this.Close();
        }
        #endregion

        #region Transaction - Click
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            // The report opens only when a unit is selected, and gets that unit's ID.
            if (Units.Items.Count > 0 && Units.SelectedIndex >= 0)
            {
                int SNOId = ((ItemObject)Units.SelectedItem).ID;

                try
                {
                    var Form = new OtherReports.SNOTransactions();
                    Form.SNOId = SNOId;
                    Form.Owner = this;
                    Form.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Serial Number");
                }
            }
        }
        #endregion

        #region Auto SNO Generation - Click
        private void Gen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var Form = new GenSNO();
                // GenSNO receives the same line object, so it works on the same unit list.
                Form.I = I;
                Form.Owner = this;
                Form.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Serial Numbers");
            }
        }
        #endregion
    }
}
