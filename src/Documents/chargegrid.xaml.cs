/*
 * Shows the extra charges of a GenBox document in a grid, with a charge picker below it and a
 * signed total in the Amount footer. On load the window copies GenBox's charge list into the
 * combo, builds row wrappers through ChargeWrapper.GetList with GetCharge as a callback, then
 * builds the grid columns and computes the total. GenBox must be assigned before the window is
 * shown, because Window_Loaded reads it straight away. Started stays false until the grid exists,
 * so selection changes raised during loading do not try to total a grid that has no data yet.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class ChargeGrid : Window
    {
        public GenBox GenBox;
        public List<FinanceObject> ChargeList;
        /// <summary>
        /// Row objects handed to the grid's BrowseList; SetTotals reads them back as ChargeWrapper,
        /// so every entry must be of that type.
        /// </summary>
        public List<object> ChargeWrappers;
        /// <summary>
        /// Set only at the end of Window_Loaded; Charge_Changed checks it before totalling.
        /// </summary>
        public bool Started;

        public ChargeGrid()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ChargeList = new List<FinanceObject>();

            foreach (var c in this.GenBox.ChargeList)
            {
                // Each entry is cast, so an item in GenBox.ChargeList that is not a FinanceObject
                // makes loading throw.
                this.ChargeList.Add((FinanceObject)c);
            }
            this.Charges.ItemsSource = this.ChargeList;
            // Selecting the first item raises SelectionChanged before the grid has its data; the
            // Started check in Charge_Changed ignores that event.
            this.Charges.SelectedIndex = 0;

            // Wrappers are built before StartGrid because StartGrid binds them to the grid.
            this.ChargeWrappers = ChargeWrapper.GetList(this.GenBox, this.GetCharge);

            StartGrid();
            SetTotals();
            this.Started = true;
            PushFocus();
        }

        /// <summary>
        /// Returns the Account of the charge picked in the combo, or 0 when the combo is empty or
        /// nothing is selected. It is handed over as a delegate, so the wrappers get the selection
        /// current at the time they call it.
        /// </summary>
        public int GetCharge()
        {
            if (this.Charges.HasItems && this.Charges.SelectedIndex >= 0)
            {
                FinanceObject c = (FinanceObject)this.Charges.SelectedItem;
                return c.Account;
            }
            return 0;
        }

        #region FOCUS

        public void PushFocus()
        {
            this.ChargesGrid.Focus();
        }
        #endregion

        #region GRID

        public void StartGrid()
        {
            // Five columns are added in display order; Name is the only one set to fill the spare
            // width.
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, this.ChargesGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Goods or Service";
            column.FieldName = "Name";
            column.FillGrid = true;
            this.ChargesGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.ChargesGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Base";
            column.FieldName = "Base";
            column.MinWidth = 84;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.ChargesGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.ChargesGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Rate";
            column.FieldName = "Rate";
            column.MinWidth = 72;
            // Rate always shows two decimals, while Base and Amount follow the global decimals and
            // number format.
            column.Decimals = 2;
            column.FormatString = "F2";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.ChargesGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.ChargesGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Amount";
            column.FieldName = "Amount";
            column.MinWidth = 84;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.ChargesGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.ChargesGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Effect";
            column.FieldName = "Effect";
            this.ChargesGrid.Columns.Add(column);

            // Data is attached and Start is called only after all five columns exist.
            this.ChargesGrid.BrowseData = new BrowseList(this.ChargesGrid, this.ChargeWrappers);
            this.ChargesGrid.Start();
        }
        #endregion

        #region OPERATION

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Charge_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (this.Started)
            {
                SetTotals();
            }
            // Focus returns to the grid even when the totals are skipped.
            PushFocus();
        }

        public void SetTotals()
        {
            try
            {
                // Rows with no Amount are skipped; Effect "Add" adds and any other Effect
                // subtracts, so one row of 100.00 with "Add" and one of 30.00 with another Effect
                // give a footer of 70.00.
                decimal amount = 0;
                var rows = ((BrowseList)ChargesGrid.BrowseData).List;
                foreach (ChargeWrapper row in rows)
                {
                    if (row.Amount.HasValue)
                    {
                        if (row.Effect == "Add")
                        {
                            amount += row.Amount.Value;
                        }
                        else
                        {
                            amount -= row.Amount.Value;
                        }
                    }
                }
                // Only the Amount column gets a footer; RefreshGrid redraws the grid so the new
                // footer shows.
                this.ChargesGrid.GetColumn("Amount").Footer = amount.ToString(Settings.Global.NumberFormat);
                this.ChargesGrid.RefreshGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        #endregion
    }
}
