/*
 * Shows the stored defaults for new goods from Settings.GoodsSetting and keeps a few controls
 * consistent while the user edits them. On Save it passes every value to ONEX.UPDATEGOODSSETTING
 * and closes only if that call succeeds. Window_Loaded fills the controls first and sets Started
 * last, and each change handler checks Started so that filling the controls does not fire their
 * side effects. Booleans go to the server as "Y" or "N", list choices as the Type of the selected
 * ListType entry, and lookup boxes as their ID.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Configuration;

/// <summary>
/// Interaction logic for GoodsSettings.xaml
/// </summary>
public partial class GoodsSettings : Window
{
    public GoodsSettings() { InitializeComponent(); CommonProperties.SetWindowProperties(this); }

    /// <summary>
    /// Stays false while Window_Loaded assigns saved values, so the Checked and SelectionChanged
    /// handlers ignore those assignments; otherwise loading Batch as true would clear Item, and
    /// loading OBBreakUp as true would show the warning.
    /// </summary>
    public bool Started = false;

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
        // Once break-up has been saved as on, it is shown checked and disabled, so it cannot be
        // turned off here.
        if ((bool)OBBreakUp.IsChecked) OBBreakUp.IsEnabled = false;

        TaxIncluded.IsChecked = Settings.GoodsSetting.TaxIncluded;
        EditIT.IsChecked = Settings.GoodsSetting.EditIT;

        AllowFraction.IsChecked = Settings.GoodsSetting.AllowFraction;

        // The list holds 0 to 4 in order, so the index equals the number of decimals; for example,
        // a saved 2 selects the item "2".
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

        // Set here because Type_Changed ignores changes made before Started is set; Goods Type can
        // be edited only when the first type in the list is selected.
        GoodsType.IsEnabled = Type.SelectedIndex == 0;

        Started = true;
    }
    private void Save_Click(object sender, RoutedEventArgs e)
    {
        bool Done = false;
        SqlConnection Connection = null;

        try
        {
            Connection = ConnectionString.GetConnection();

            SqlCommand Command = new(
                "EXEC ONEX.UPDATEGOODSSETTING @OPERATOR, @SESSION, @TYPE, @GOODSTYPE, @UNIT, @BATCH, @ITEM, @INVENTORY, @OBBREAKUP, @LOG, " +
                "@TAXINCLUDED, @EDITIT, @ALLOWFRACTION, @DECIMALS, @HSN, @MAINTAX, @PRICETABLE, @ACCOUNTSET, @VALUATION;", Connection);

            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            // The selected entry is read from ItemsSource by SelectedIndex; with no selection the
            // index is -1, the lookup throws, and the catch shows the error without closing.
            Command.Parameters.AddWithValue("@TYPE", ((ObservableCollection<ListType>)Type.ItemsSource)[Type.SelectedIndex].Type);
            Command.Parameters.AddWithValue("@GOODSTYPE", ((ObservableCollection<ListType>)GoodsType.ItemsSource)[GoodsType.SelectedIndex].Type);
            Command.Parameters.AddWithValue("@UNIT", Unit.ID);
            Command.Parameters.AddWithValue("@BATCH", (bool)Batch.IsChecked ? "Y" : "N");
            Command.Parameters.AddWithValue("@ITEM", (bool)Item.IsChecked ? "Y" : "N");
            Command.Parameters.AddWithValue("@INVENTORY", (bool)Inventory.IsChecked ? "Y" : "N");
            Command.Parameters.AddWithValue("@OBBREAKUP", (bool)OBBreakUp.IsChecked ? "Y" : "N");

            // @LOG is "Y" only when break-up is both enabled and checked, meaning it was off at
            // load and has been turned on now; a break-up already saved as on is disabled and
            // sends "N".
            if (OBBreakUp.IsEnabled)
            {
                if ((bool)OBBreakUp.IsChecked)
                    Command.Parameters.AddWithValue("@LOG", "Y");
                else
                    Command.Parameters.AddWithValue("@LOG", "N");
            }
            else
                Command.Parameters.AddWithValue("@LOG", "N");

            Command.Parameters.AddWithValue("@TAXINCLUDED", (bool)TaxIncluded.IsChecked ? "Y" : "N");
            Command.Parameters.AddWithValue("@EDITIT", (bool)EditIT.IsChecked ? "Y" : "N");
            Command.Parameters.AddWithValue("@ALLOWFRACTION", (bool)AllowFraction.IsChecked ? "Y" : "N");
            int Decimals = QDecimals.SelectedIndex;
            Command.Parameters.AddWithValue("@DECIMALS", Decimals);
            Command.Parameters.AddWithValue("@HSN", HSN.ID);
            Command.Parameters.AddWithValue("@MAINTAX", MainTax.ID);
            Command.Parameters.AddWithValue("@PRICETABLE", PCT.ID);
            Command.Parameters.AddWithValue("@ACCOUNTSET", AccountSet.ID);
            Command.Parameters.AddWithValue("@VALUATION", ((ObservableCollection<ListType>)Valuation.ItemsSource)[Valuation.SelectedIndex].Type);
            Command.ExecuteNonQuery();
            // Set only after the procedure has run, so a failure keeps the dialog open with the
            // user's entries.
            Done = true;
        }
        catch (Exception ex)
        {
            ExceptionMessage.ShowError(ex, Title);
        }
        finally
        {
            // Runs on success and on failure alike; Connection is still null if GetConnection
            // threw, and it is passed as it is.
            ConnectionString.CloseConnection(Connection);
        }

        if (Done) Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }

    private void Type_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (Started)
            GoodsType.IsEnabled = Type.SelectedIndex == 0;
    }

    /// <summary>
    /// Batch and Item exclude each other: checking one clears the other.
    /// </summary>
    private void Batch_Checked(object sender, RoutedEventArgs e)
    {
        if (Started) Item.IsChecked = false;
    }
    private void Item_Checked(object sender, RoutedEventArgs e)
    {
        if (Started) Batch.IsChecked = false;
    }
    /// <summary>
    /// A selected HSN whose MainTax is above zero replaces the main tax; a zero leaves the current
    /// main tax unchanged.
    /// </summary>
    private void HSN_Changed(object sender, RoutedEventArgs e)
    {
        if (Started)
            if (HSN.MainTax > 0)
            {
                MainTax.ID = HSN.MainTax;
                MainTax.ReadData();
            }
    }
    private void BreakUp_Checked(object sender, RoutedEventArgs e)
    {
        if (Started)
            MessageBox.Show("You have allowed break-up of\nOpening Stock for Goods.\n\nThis can NOT be reverted after saving !", "Please Note",
            MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    /// <summary>
    /// Opens the batch settings as a modal dialog owned by this window; errors from it are shown
    /// rather than thrown.
    /// </summary>
    private void Batch_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            BatchSettings BatchSettings = new()
            {
                Owner = this
            };
            BatchSettings.ShowDialog();
        }
        catch (Exception ex)
        {
            ExceptionMessage.ShowError(ex, Title);
        }
    }
}
