/*
 * Shows an OnlineOrder that the caller assigns: a summary caption plus a DGrid bound to the
 * order's DataTable T. Each grid line has a name, batch and serial flags, the batch name, quantity
 * and amount. For export orders, the Batch button opens FastBatch for the current batched line and
 * writes the chosen batch back into T's row. OK sets Order.IsValid from T for export orders with
 * batches and closes only when IsValid is true. Cancel closes without that check.
 */
using System;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Dorleno.Goods;
using Dorleno.Miscellaneous;
using System.IO.Compression;
using Dorleno;

namespace Dorleno.Documents
{
    public partial class ViewOrder : Window
    {
        /// <summary>
        /// Must be set before loading. T's rows need NAME, ISBATCH, BATCHNAME, ISSERIAL, QUANTITY
        /// and AMOUNT, and batch selection also reads BATCHNO and GOODS.
        /// </summary>
        public OnlineOrder Order;

        public ViewOrder()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only export orders change the buttons: Batch is enabled according to IsBatch,
                // Cancel is shown and Exit is relabelled Import. Other orders keep the buttons as
                // the XAML defines them.
                if (Order.IsExport)
                {
                    BatchButton.IsEnabled = Order.IsBatch;
                    CancelButton.Visibility = Visibility.Visible;
                    ExitButton.Content = "Import";
                }

                StringBuilder CaptionText = new StringBuilder();
                CaptionText.AppendLine("Date : " + Order.Date.ToString(Settings.Global.DateFormatString));
                CaptionText.AppendLine("Number : " + Order.Number);
                CaptionText.AppendLine("Party : " + Order.Name);
                CaptionText.AppendLine("Urgent : " + (Order.Urgent == true ? "Yes" : "No"));
                CaptionText.AppendLine("Message : " + Order.Message);
                // A status of "P" reads "Processed"; any other value, including null, reads "Not
                // Processed".
                CaptionText.AppendLine("Status : " + (Order.Status == "P" ? "" : "Not ") + "Processed");
                Caption.Text = CaptionText.ToString();
                
                StartGrid();
            }
            catch (Exception exp)
            {
                ExceptionMessage.ShowError(exp, Title);
            }
        }

        public void PushFocus()
        {
            ViewOnlineGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, ViewOnlineGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            ViewOnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ViewOnlineGrid);
            Column.Header = "B";
            Column.ToolTip = "Maintain Batches";
            Column.Footer = "";
            Column.FieldName = "ISBATCH";
            // Only the exact text "Y" shows as checked; "y", "N" or an empty value are unchecked.
            Column.GetBool += new DGridGetBool((string TEXT) => { return (TEXT == "Y" ? true : false); });
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ViewOnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ViewOnlineGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Batch";
            Column.Footer = "";
            Column.FieldName = "BATCHNAME";
            ViewOnlineGrid.Columns.Add(Column);
            
            Column = new DGridColumn(DGridColumnType.CheckBox, ViewOnlineGrid);
            Column.Header = "U";
            Column.ToolTip = "Maintain Serial Numbers";
            Column.Footer = "";
            Column.FieldName = "ISSERIAL";
            Column.GetBool += new DGridGetBool((string TEXT) => { return (TEXT == "Y" ? true : false); });
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ViewOnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ViewOnlineGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ViewOnlineGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ViewOnlineGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ViewOnlineGrid.Columns.Add(Column);
            
            // BrowseTable wraps Order.T itself, so the row edits in GetBatch change the same rows
            // that OK_Click scans.
            ViewOnlineGrid.BrowseData = new BrowseTable(ViewOnlineGrid, Order.T);
            ViewOnlineGrid.Start();
        }

        private void GetBatch()
        {
            if (ViewOnlineGrid.HasRows())
            {
                DataRow DR = ViewOnlineGrid.GetCurrentDataRow();
                // Only lines flagged "Y" open the batch picker. Other lines just get the refresh
                // and refocus below.
                if ((string)DR["ISBATCH"] == "Y")
                {
                    ReturnValue Values = new ReturnValue();
                    // The current BATCHNO goes in as the starting ID, together with the goods and
                    // its name.
                    Values.ID = (int)DR["BATCHNO"];
                    Values.Goods = (int)DR["GOODS"];
                    Values.GoodsName = (string)DR["NAME"];
                    try
                    {
                        Goods.FastBatch FB = new Goods.FastBatch();
                        FB.RetParams = Values;
                        FB.Owner = this;
                        FB.ShowDialog();
                        // The row is updated only when Values.Cancelled is false after the dialog
                        // closes.
                        if (Values.Cancelled == false)
                        {
                            DR["BATCHNO"] = Values.ID;
                            DR["BATCHNAME"] = Values.Name;
                        }
                    }
                    catch (Exception exp)
                    {
                        ExceptionMessage.ShowError(exp, Title);
                    }
                }
            }
            // Refreshes so a new BATCHNAME shows in the grid.
            ViewOnlineGrid.RefreshGrid();
            PushFocus();
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            GetBatch();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Example: a row with ISBATCH "Y" and BATCHNO 0 makes Valid false, and the loop stops
            // there. Orders that are not both export and batch keep whatever IsValid already
            // holds.
            if (Order.IsExport && Order.IsBatch)
            {
                bool Valid = true;
                foreach (DataRow DR in Order.T.Rows)
                {
                    if ((string)DR["ISBATCH"] == "Y" && (int)DR["BATCHNO"] == 0)
                    {
                        Valid = false;
                        break;
                    }
                }
                Order.IsValid = Valid;
            }

            if (Order.IsValid == true)
            {
                Close();
            }
            else
            {
                AlertBox.MessageBoxEx("Please select Batche(s) !", "Select Batches", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
