/*
 * Edits the default settings used for goods, loading them from Settings.GoodsSetting into the
 * controls when the window opens and sending them to ONEX.UPDATEGOODSSETTING when the user saves.
 * Event handlers link some controls: Batch and Item exclude each other, GoodsType can be changed
 * only while the first Type entry is selected, and choosing an HSN can fill in its main tax. The
 * Started flag stays false while Window_Loaded fills the controls, so those handlers ignore the
 * changes it makes. The window closes only after the save command succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{
    /// <summary>
    /// Interaction logic for GoodsSettings.xaml
    /// </summary>
    public partial class GoodsSettings : Window
    {
        /// <summary>
        /// Set to true as the last step of Window_Loaded. Before that, handlers skip their side
        /// effects, so loading a stored Batch value cannot clear Item, and loading a stored HSN
        /// cannot replace the stored MainTax.
        /// </summary>
        public bool Started = false;

        public GoodsSettings()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Type.ItemsSource = ListType.GetTypeList(ListTypes.GoodsServiceTypes);
            Type.SetIndex(Settings.GoodsSetting.Type);

            GoodsType.ItemsSource = ListType.GetTypeList(ListTypes.GoodsTypes);
            GoodsType.SetIndex(Settings.GoodsSetting.GoodsType);

            Unit.ID = Settings.GoodsSetting.Unit;
            Unit.ReadData();

            Batch.IsChecked = Settings.GoodsSetting.Batch;
            Item.IsChecked = Settings.GoodsSetting.Item;

            Inventory.IsChecked = Settings.GoodsSetting.Inventory;
            OBBreakUp.IsChecked = Settings.GoodsSetting.OBBreakUp;

            // Once opening-stock break-up has been saved as on, the box is locked on the next load
            // so it cannot be switched off again.
            if (OBBreakUp.IsChecked == true)
            {
                OBBreakUp.IsEnabled = false;
            }

            TaxIncluded.IsChecked = Settings.GoodsSetting.TaxIncluded;
            EditIT.IsChecked = Settings.GoodsSetting.EditIT;

            AllowFraction.IsChecked = Settings.GoodsSetting.AllowFraction;

            // The stored decimal count is used directly as the list position, and Save sends the
            // position back, so position 2 stands for 2 decimals.
            QDecimals.SelectedIndex = Settings.GoodsSetting.Decimals;

            MainTax.ID = Settings.GoodsSetting.MainTax;
            MainTax.ReadData();

            HSN.ID = Settings.GoodsSetting.HSN;
            HSN.ReadData();

            Valuation.ItemsSource = ListType.GetTypeList(ListTypes.ValuationMethodTypes);
            Valuation.SetIndex(Settings.GoodsSetting.Valuation);

            AccountSet.ID = Settings.GoodsSetting.AccountSet;
            AccountSet.ReadData();

            PCT.ID = Settings.GoodsSetting.PriceTable;
            PCT.ReadData();

            // This is the same rule Type_Changed applies, run once here because that handler
            // ignores changes made before Started is set.
            GoodsType.IsEnabled = Type.SelectedIndex == 0;

            Started = true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Saved = false;

            // Declared outside the try so that the finally block can hand it to CloseConnection
            // whether or not the command ran.
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new
                    SqlCommand
                    (
                        "EXEC ONEX.UPDATEGOODSSETTING @OPERATOR, @SESSION, @TYPE, @GOODSTYPE, @UNIT, @BATCH, @ITEM, @INVENTORY, @OBBREAKUP, @LOG, @TAXINCLUDED, @EDITIT, @ALLOWFRACTION, @DECIMALS, @HSN, @MAINTAX, @PRICETABLE, @ACCOUNTSET, @VALUATION;",
                        Connection
                    );

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);

                // Each list value is read by casting ItemsSource and indexing it with
                // SelectedIndex. If nothing is selected, index -1 throws, the catch shows the
                // error, and the window stays open.
                Command.Parameters.AddWithValue("@TYPE", ((ObservableCollection<ListType>)Type.ItemsSource)[Type.SelectedIndex].Type);
                Command.Parameters.AddWithValue("@GOODSTYPE", ((ObservableCollection<ListType>)GoodsType.ItemsSource)[GoodsType.SelectedIndex].Type);
                Command.Parameters.AddWithValue("@UNIT", Unit.ID);

                // Check boxes are sent as "Y" or "N". An unset (null) IsChecked counts as "N".
                Command.Parameters.AddWithValue("@BATCH", Batch.IsChecked == true ? "Y" : "N");
                Command.Parameters.AddWithValue("@ITEM", Item.IsChecked == true ? "Y" : "N");
                Command.Parameters.AddWithValue("@INVENTORY", Inventory.IsChecked == true ? "Y" : "N");
                Command.Parameters.AddWithValue("@OBBREAKUP", OBBreakUp.IsChecked == true ? "Y" : "N");
                
                // @LOG is "Y" only when break-up was off at load and is now checked. Stored off
                // and then checked gives Y; stored on, which leaves the box disabled, gives N.
                if (OBBreakUp.IsEnabled == true &&  OBBreakUp.IsChecked == true)
                {
                    Command.Parameters.AddWithValue("@LOG", "Y");
                }
                else
                {
                    Command.Parameters.AddWithValue("@LOG", "N");
                }

                Command.Parameters.AddWithValue("@TAXINCLUDED", TaxIncluded.IsChecked == true ? "Y" : "N");

                Command.Parameters.AddWithValue("@EDITIT", EditIT.IsChecked == true ? "Y" : "N");
                Command.Parameters.AddWithValue("@ALLOWFRACTION", AllowFraction.IsChecked == true ? "Y" : "N");

                int Decimals = QDecimals.SelectedIndex;
                Command.Parameters.AddWithValue("@DECIMALS", Decimals);   

                Command.Parameters.AddWithValue("@HSN", HSN.ID);
                Command.Parameters.AddWithValue("@MAINTAX", MainTax.ID);

                Command.Parameters.AddWithValue("@PRICETABLE", PCT.ID);
                Command.Parameters.AddWithValue("@ACCOUNTSET", AccountSet.ID);
                Command.Parameters.AddWithValue("@VALUATION", ((ObservableCollection<ListType>)Valuation.ItemsSource)[Valuation.SelectedIndex].Type);

                Command.ExecuteNonQuery();

                Saved = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // A failed save leaves the window open with the user's edits still in place.
            if (Saved == true)
            {
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Type_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started == true)
            {
                GoodsType.IsEnabled = Type.SelectedIndex == 0;
            }
        }

        private void Batch_Checked(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                Item.IsChecked = false;
            }
        }

        private void Item_Checked(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                Batch.IsChecked = false;
            }
        }

        /// <summary>
        /// Only a positive HSN.MainTax replaces the current main tax. Zero or less keeps the user's
        /// choice.
        /// </summary>
        private void HSN_Changed(object sender, RoutedEventArgs e)
        {
            if (Started == true && HSN.MainTax > 0)
            {
                MainTax.ID = HSN.MainTax;                
                MainTax.ReadData();
            }
        }

        private void BreakUp_Checked(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                // Warns on check because the next load disables the box once the value has been
                // saved.
                MessageBox.Show
                (
                    "You have allowed break-up of\nOpening Stock for Goods.\n\nThis can NOT be reverted after saving !",
                    "Please Note",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning
                );
            }
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens as a modal window owned by this one. Errors raised while opening it are
                // shown, not thrown.
                BatchSettings OpenWindow = new BatchSettings() { Owner = this };
                OpenWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
    }
}
