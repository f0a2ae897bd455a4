/*
 * Shows one stock transfer as sender and receiver details in text, plus a grid of items with their
 * sent and received quantities. The caller must set STD and Result before the window loads,
 * because Window_Loaded reads STD and StartGrid binds Result. The two view handlers open the
 * linked sender and receiver documents.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.OtherReports
{
    public partial class ViewStockTransfer : Window
    {
        /// <summary>
        /// Item rows for the grid; StartGrid reads them through the GNAME, BNAME, UNIT, SENT and
        /// RECEIVED columns.
        /// </summary>
        public DataTable Result;
        public StockTransferDocument STD;

        public ViewStockTransfer()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If STD is null this throws, the error is shown, and the grid is not started.
                this.Sender.Text = "Sender\n\nDate : " + this.STD.SDate + "\nNumber : " + this.STD.SNumber + "\nLocation : " + this.STD.SLocation + "\nDestination : " + this.STD.Destination + "\nResponsible Person : " + this.STD.SOperator;

                // When DId is 0 or less, the receiver panel gets no details.
                if (this.STD.DId > 0)
                {

                    this.Receiver.Text = "Receiver\n\nDate : " + this.STD.DDate + "\nNumber : " + this.STD.DNumber + "\nLocation : " + this.STD.DLocation + "\nResponsible Person : " + this.STD.DOperator;

                }

                this.StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Focus moves to the grid even when loading failed.
            this.PushFocus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            this.TDocViewGrid.Focus();
        }

        public void StartGrid()
        {

            DGridColumn DGC;

            DGC = new DGridColumn(DGridColumnType.TextBox, this.TDocViewGrid);

            DGC.DataType = DGridDataType.String;
            DGC.Header = "Item";
            DGC.FieldName = "GNAME";
            DGC.FillGrid = true;

            this.TDocViewGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.TDocViewGrid);

            DGC.DataType = DGridDataType.String;
            DGC.Header = "Batch";
            DGC.FieldName = "BNAME";

            this.TDocViewGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.TDocViewGrid);

            DGC.DataType = DGridDataType.String;
            DGC.Header = "Unit";
            DGC.FieldName = "UNIT";

            this.TDocViewGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.TDocViewGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Sent";
            DGC.FieldName = "SENT";
            DGC.MinWidth = 84;
            DGC.Decimals = Settings.Global.Decimals;
            DGC.FormatString = Settings.Global.QuantityFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(this.CoerceAmount);
            DGC.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;

            this.TDocViewGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, this.TDocViewGrid);

            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Received";
            DGC.FieldName = "RECEIVED";
            DGC.MinWidth = 84;
            DGC.Decimals = Settings.Global.Decimals;
            DGC.FormatString = Settings.Global.QuantityFormat;
            DGC.CoerceDecimal = new DGridCoerceDecimal(this.CoerceAmount);
            DGC.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;

            this.TDocViewGrid.Columns.Add(DGC);

            this.TDocViewGrid.BrowseData = new BrowseTable(this.TDocViewGrid, this.Result);
            this.TDocViewGrid.Start();

        }

        /// <summary>
        /// Turns a zero quantity into null so the cell shows blank instead of 0; other values pass
        /// through unchanged.
        /// </summary>
        public void CoerceAmount(ref decimal Amount, ref bool IsNull)
        {
            if (Amount == decimal.Zero)
            {
                IsNull = true;
            }
        }

        /// <summary>
        /// Opens the sender document only when SId is positive; focus goes back to the grid either
        /// way.
        /// </summary>
        private void Sender_View(object sender, RoutedEventArgs e)
        {
            if (this.STD.SId > 0)
            {
                DocumentView.ViewDocument(Document.GetDocument(11), DocumentClass.Regular, this.STD.SId, this, true);
            }

            this.PushFocus();
        }

        /// <summary>
        /// Works like Sender_View for the receiver side, using DId and Document.GetDocument(10).
        /// </summary>
        private void Receiver_View(object sender, RoutedEventArgs e)
        {
            if (this.STD.DId > 0)
            {
                DocumentView.ViewDocument(Document.GetDocument(10), DocumentClass.Regular, this.STD.DId, this, true);
            }

            this.PushFocus();
        }

    }

}
