/*
 * Shows the charges of a GenBox in a read-only summary grid and totals their signed amounts. On
 * load it copies GenBox.ChargeList into the Charges selector and builds ChargeWrapper rows for
 * ChargesGrid through ChargeWrapper.GetList. It passes GetCharge to GetList, so the rows can ask
 * which charge account is selected. Window_Loaded must run in its set order: the columns and
 * BrowseData are set up before SetTotals reads them. Started then opens the selection handler to
 * recompute the footer total.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class ChargeGrid : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads its ChargeList and
        /// hands it to ChargeWrapper.GetList.
        /// </summary>
        public GenBox GenBox;
        public List<FinanceObject> ChargeList;
        public List<object> ChargeWrappers;
        /// <summary>
        /// False until Window_Loaded has built the grid. Setting ItemsSource and SelectedIndex
        /// raises Charge_Changed early, when ChargesGrid.BrowseData is still unset and SetTotals
        /// would fail.
        /// </summary>
        public bool Started;

        public ChargeGrid()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each entry of GenBox.ChargeList is cast to FinanceObject, so an entry of any other
            // type throws InvalidCastException here.
            ChargeList = new List<FinanceObject>();

            foreach (var c in GenBox.ChargeList)
            {
                ChargeList.Add((FinanceObject)c);
            }

            Charges.ItemsSource = ChargeList;
            Charges.SelectedIndex = 0;

            // GetCharge is passed as a method, not a value, so the wrappers can read the selected
            // account at any later time.
            ChargeWrappers = ChargeWrapper.GetList(GenBox, GetCharge);
            StartGrid();
            SetTotals();

            Started = true;

            PushFocus();
        }

        /// <summary>
        /// Gives the Account of the charge selected in the Charges selector. It returns 0 when the
        /// list is empty or nothing is selected.
        /// </summary>
        public int GetCharge()
        {
            if (Charges.HasItems && Charges.SelectedIndex >= 0)
            {
                return ((FinanceObject)Charges.SelectedItem).Account;
            }

            return 0;
        }

        public void PushFocus()
        {
            ChargesGrid.Focus();
        }

        /// <summary>
        /// Builds five columns bound by nameof to ChargeWrapper properties. Base and Amount use the
        /// global decimals and number format, while Rate is fixed at two decimals with "F2".
        /// BrowseData is attached only after every column exists, and Start is called last.
        /// </summary>
        public void StartGrid()
        {
            var column = new DGridColumn(DGridColumnType.TextBox, ChargesGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Goods or Service";
            column.FieldName = nameof(ChargeWrapper.Name);
            column.FillGrid = true;
            ChargesGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, ChargesGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Base";
            column.FieldName = nameof(ChargeWrapper.Base);
            column.MinWidth = 84;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ChargesGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, ChargesGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Rate";
            column.FieldName = nameof(ChargeWrapper.Rate);
            column.MinWidth = 72;
            column.Decimals = 2;
            column.FormatString = "F2";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ChargesGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, ChargesGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Amount";
            column.FieldName = nameof(ChargeWrapper.Amount);
            column.MinWidth = 84;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ChargesGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, ChargesGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Effect";
            column.FieldName = nameof(ChargeWrapper.Effect);
            ChargesGrid.Columns.Add(column);

            ChargesGrid.BrowseData = new BrowseList(ChargesGrid, ChargeWrappers);
            ChargesGrid.Start();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Recomputes the total only after loading has finished. Focus returns to the grid in
        /// either case.
        /// </summary>
        private void Charge_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                SetTotals();
            }

            PushFocus();
        }

        /// <summary>
        /// Sums every wrapper's Amount, adding it when Effect is exactly "Add" and subtracting it
        /// otherwise. Null amounts are skipped. For example, 100 "Add", 30 with any other Effect
        /// and a null amount give 70. The total goes into the Amount column footer.
        /// </summary>
        public void SetTotals()
        {
            try
            {
                decimal amount = 0;

                foreach (ChargeWrapper w in ((BrowseList)ChargesGrid.BrowseData).List)
                {
                    if (w.Amount != null)
                    {
                        if (w.Effect == "Add")
                        {
                            amount += (decimal)w.Amount;
                        }
                        else
                        {
                            amount -= (decimal)w.Amount;
                        }
                    }
                }

                ChargesGrid.GetColumn("Amount").Footer = amount.ToString(Settings.Global.NumberFormat);
                ChargesGrid.RefreshGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }
    }
}
