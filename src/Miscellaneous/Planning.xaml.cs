/*
 * Sets up the production planning window: its state fields, the two data grids and their columns,
 * the wait overlay and the close paths. On load the raw material and machine grids are built and
 * wired to the key and data handlers, then ReadDataAsync fills the shared lists. Cancel and the
 * close control ask for confirmation whenever IsChanged is set.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for Planning.xaml
    /// </summary>
    public partial class Planning : Window
    {
        /// <summary>
        /// Id of the production order, read on load by every query and by the Save and Approve
        /// calls; set it before the window is shown.
        /// </summary>
        public      int
            Production          = 0;
        /// <summary>
        /// Row objects shown by the grids: Machines holds Machine items and RawMaterials holds
        /// RawMaterial items, filled by ReadDataAsync and handed to each grid's BrowseList.
        /// </summary>
        private     List<object>
            Machines            = new List<object>(),
            RawMaterials        = new List<object>();
        /// <summary>
        /// IsChanged marks unsaved edits or derived defaults; IsEnded starts true so nothing is
        /// editable until ReadDataAsync has read the order.
        /// </summary>
        private     bool
            IsChanged           = false,
            IsApproved          = false,
            IsEnded             = true;

        /********************** Window : Initialization ********************/

        public Planning()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// Grids are built before the load so the Reset calls in ReadDataAsync act on started
        /// grids; the load runs even when grid setup throws, and it is not awaited.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.StartMaterialGrid();
                this.StartMachineGrid();
            }
            catch (Exception Error)
            {
                this.Invalidate();
                ExceptionMessage.ShowError( Error, this.Title);
            }
            this.ReadDataAsync();
        }
        /// <summary>
        /// Handler for the window's own close control: no prompt when nothing changed.
        /// </summary>
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            if (IsChanged == false)
            {
                this.Close();
                return;
            }
            this.ConfirmClosing();
        }
        /// <summary>
        /// OK is visible only for ended or approved orders, where closing needs no prompt.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (IsChanged == false)
            {
                this.Close();
                return;
            }
            this.ConfirmClosing();
        }
        /// <summary>
        /// Shared by Cancel and the close control when IsChanged is set; answering No keeps the
        /// window open.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + this.Title + "\nwithout saving ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }
        /// <summary>
        /// Returns focus to the raw material grid after loads, saves and dialogs.
        /// </summary>
        private void PushFocus()
        {
            ProRawGrid.Focus();
        }
        /// <summary>
        /// Disables the whole window while data loads so no key reaches the grids; StopWait must
        /// follow, which ReadDataAsync calls in its finally block.
        /// </summary>
        private void StartWait()
        {
            this.IsEnabled = false;
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }
        private void StopWait()
        {
            this.IsEnabled = true;
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;
            Message.Visibility = Visibility.Hidden;
        }

        /***************** Machine Data Grid Initialization ****************/

        public  void    StartMachineGrid()
        {
            DGridColumn     Column;

            Column = new DGridColumn(DGridColumnType.TextBox, ProMachineGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Activity";
            Column.Footer = "";
            Column.FieldName = "Name";
            Column.FillGrid = true;
            ProMachineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProMachineGrid);
            Column.DataType = DGridDataType.Integer;
            // Minutes is the only machine field with an editor; its FieldName must stay in step
            // with the switch cases in MachineProcessKey and MachineProcessData.
            Column.Header = "Minutes";
            Column.FieldName = "Minutes";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProMachineGrid.Columns.Add(Column);

            // Duration is display only; no key handler case edits it.
            Column = new DGridColumn(DGridColumnType.TextBox, ProMachineGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Duration";
            Column.FieldName = "Duration";
            ProMachineGrid.Columns.Add(Column);

            // The key and data handlers are assigned before Start is called.
            ProMachineGrid.BrowseData = new BrowseList(ProMachineGrid, Machines);
            ProMachineGrid.ProcessKey = new DGridProcessKey(MachineProcessKey);
            ProMachineGrid.ProcessData = new DGridProcessData(MachineProcessData);
            ProMachineGrid.Start();
        }

        /***************** Raw Material Data Grid Initialization ******************/

        public  void    StartMaterialGrid()
        {
            DGridColumn     Column;

            Column = new DGridColumn(DGridColumnType.TextBox, ProRawGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Raw Material";
            Column.Footer = "";
            Column.FieldName = "GoodsName";
            Column.FillGrid = true;
            ProRawGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProRawGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = Settings.BatchCaption;
            Column.ToolTip = "";
            Column.Footer = "";
            Column.FieldName = "BatchName";
            ProRawGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ProRawGrid);
            Column.Header = "M";
            Column.ToolTip = "Inwards or Outwards";
            Column.Footer = "";
            Column.FieldName = "InOut";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ProRawGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ProRawGrid);
            Column.Header = "S";
            Column.ToolTip = "Scrap";
            Column.Footer = "";
            Column.FieldName = "Scrap";
            // Scrap holds text, and GetBool shows a tick only for Y.
            Column.GetBool = x => x == "Y" ? true : false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ProRawGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProRawGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "Unit";
            ProRawGrid.Columns.Add(Column);

            // Quantity is the only editable raw material column, matching the cases in
            // RMProcessKey and RMProcessData.
            Column = new DGridColumn(DGridColumnType.TextBox, ProRawGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.Footer = "";
            Column.FieldName = "Quantity";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProRawGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProRawGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Rate";
            Column.Footer = "";
            Column.FieldName = "Rate";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProRawGrid.Columns.Add(Column);

            // Amount is recalculated by RMProcessData whenever Quantity is edited and has no
            // editor of its own.
            Column = new DGridColumn(DGridColumnType.TextBox, ProRawGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "Amount";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProRawGrid.Columns.Add(Column);

            // Same wiring as the machine grid, over the RawMaterials list.
            ProRawGrid.BrowseData = new BrowseList(ProRawGrid, RawMaterials);
            ProRawGrid.ProcessKey = new DGridProcessKey(RMProcessKey);
            ProRawGrid.ProcessData = new DGridProcessData(RMProcessData);
            ProRawGrid.Start();
        }
     }
}
