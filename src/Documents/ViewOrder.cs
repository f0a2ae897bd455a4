/*
 * Shows one online order in a dialog: a caption block with its date, number, party, urgency,
 * message and status, plus a grid of its lines bound to Order.T through BrowseTable. When the
 * order is an export, the dialog acts as an import step. Staff can pick a stock batch for any
 * batch-tracked line through FastBatch, and the choice is written back into the grid's current
 * row. OK, relabelled Import, closes only once every such line in Order.T has a batch. Order must
 * be assigned before the window loads, because Window_Loaded, StartGrid, GetBatch and OK_Click all
 * read it.
 */
using System;
using System.Data;
using System.Text;

using System.Windows;
using System.Windows.Controls;

using Dorleno.Presentation.Controls;
using Dorleno.Presentation.Controls.UDF;

using Dorleno.Goods;
using Dorleno.Miscellaneous;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for ViewOrder.xaml
    /// </summary>
    public partial class ViewOrder : Window
    {
        /// <summary>
        /// Set by the caller before the window is shown; OK_Click recomputes IsValid on it for
        /// batch-keeping exports.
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
                // Export orders switch the window into import mode. Batch is usable only when the
                // order keeps batches, Cancel appears so the user can leave without importing, and
                // the OK button reads Import. For other orders Batch stays enabled, as the layout
                // declares it.
                if (this.Order.IsExport)
                {
                    BatchButton.IsEnabled = this.Order.IsBatch;

                    CancelButton.Visibility = Visibility.Visible;
                    ExitButton.Content = "Import";
                }

                StringBuilder Captions = new StringBuilder();

                Captions.AppendLine("Date : " + this.Order.Date.ToString(Settings.Global.DateFormatString));
                Captions.AppendLine("Number : " + this.Order.Number);
                Captions.AppendLine("Party : " + this.Order.Name);

                Captions.AppendLine("Urgent : " + ((this.Order.Urgent) ? "Yes" : "No"));
                Captions.AppendLine("Message : " + this.Order.Message);
                // Status code "P" yields "Processed"; any other value, including an empty one,
                // yields "Not Processed".
                Captions.AppendLine("Status : " + ((this.Order.Status == "P") ? "" : "Not ") + "Processed");

                this.Caption.Text = Captions.ToString();

                this.StartGrid();
            }
            catch (Exception e1)
            {
                ExceptionMessage.ShowError(e1, this.Title);
            }
        }

        public void PushFocus()
        {
            this.ViewOnlineGrid.Focus();
        }

        /// <summary>
        /// Builds six columns in display order and then binds the grid to Order.T. Each FieldName
        /// must match a column of Order.T, the same columns that GetBatch and OK_Click read by
        /// name.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn c = new DGridColumn(DGridColumnType.TextBox, this.ViewOnlineGrid);
            c.DataType = DGridDataType.String;

            c.Header = "Name";
            c.Footer = "";
            c.FieldName = "NAME";
            c.FillGrid = true;

            this.ViewOnlineGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.CheckBox, this.ViewOnlineGrid);

            c.Header = "B";
            c.ToolTip = "Maintain Batches";
            c.Footer = "";
            c.FieldName = "ISBATCH";

            // The flag columns hold strings; only "Y" shows as checked, and anything else shows
            // unchecked.
            c.GetBool = s => { return (s == "Y") ? true : false; };

            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.ViewOnlineGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, this.ViewOnlineGrid);
            c.DataType = DGridDataType.String;

            c.Header = "Batch";
            c.Footer = "";
            c.FieldName = "BATCHNAME";

            this.ViewOnlineGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.CheckBox, this.ViewOnlineGrid);

            c.Header = "U";
            c.ToolTip = "Maintain Serial Numbers";
            c.Footer = "";
            c.FieldName = "ISSERIAL";

            c.GetBool = s => { return (s == "Y") ? true : false; };

            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.ViewOnlineGrid.Columns.Add(c);
            
            c = new DGridColumn(DGridColumnType.TextBox, this.ViewOnlineGrid);
            c.DataType = DGridDataType.Decimal;

            c.Header = "Quantity";
            c.Footer = "";
            c.FieldName = "QUANTITY";
            // Quantity and Amount use separate global format strings, so they can show different
            // precision.
            c.FormatString = Settings.Global.QuantityFormat;

            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.ViewOnlineGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, this.ViewOnlineGrid);
            c.DataType = DGridDataType.Decimal;

            c.Header = "Amount";
            c.Footer = "";
            c.FieldName = "AMOUNT";
            c.FormatString = Settings.Global.NumberFormat;

            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.ViewOnlineGrid.Columns.Add(c);

            this.ViewOnlineGrid.BrowseData = new BrowseTable(this.ViewOnlineGrid, this.Order.T);
            this.ViewOnlineGrid.Start();
        }

        /// <summary>
        /// Acts only when the grid has rows and the current row has ISBATCH "Y"; for any other row
        /// it just refreshes and refocuses the grid.
        /// </summary>
        private void GetBatch()
        {
            if (ViewOnlineGrid.HasRows())
            {
                DataRow R = ViewOnlineGrid.GetCurrentDataRow();
                // The casts expect ISBATCH to be a non-null string and BATCHNO and GOODS to be
                // non-null ints, or they throw.
                if ((string)R["ISBATCH"] == "Y")
                {
                    ReturnValue RetParams = new ReturnValue();

                    // RetParams is shared with FastBatch, which reads the current batch ID, goods
                    // ID and name from it and reports its result back through the same object.
                    RetParams.ID = (int)R["BATCHNO"];
                    RetParams.Goods = (int)R["GOODS"];
                    RetParams.GoodsName = (string)R["NAME"];

                    try
                    {
                        FastBatch B = new FastBatch() { RetParams = RetParams, Owner = this };
                        B.ShowDialog();

                        // Only a confirmed pick changes the row; a cancelled dialog leaves BATCHNO
                        // and BATCHNAME as they were.
                        if (!RetParams.Cancelled)
                        {
                            R["BATCHNO"] = RetParams.ID;
                            R["BATCHNAME"] = RetParams.Name;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }

            // The refresh makes a newly written BATCHNAME visible in the grid.
            ViewOnlineGrid.RefreshGrid();
            PushFocus();
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            GetBatch();
        }

        /// <summary>
        /// Closes without running the batch check, so Order.IsValid keeps whatever value it had.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // For batch-keeping exports, IsValid is recomputed on every click. NotBatched stays
            // true only when every row with ISBATCH "Y" has a non-zero BATCHNO. For example, rows
            // (Y,12), (N,0), (Y,0) stop the scan at the third row, so IsValid becomes false and
            // the window stays open with the alert. Other orders keep the IsValid value the caller
            // set.
            if (this.Order.IsExport && this.Order.IsBatch)
            {
                bool NotBatched = true;

                foreach (DataRow R in this.Order.T.Rows)
                {
                    if ((string)R["ISBATCH"] == "Y" && (int)R["BATCHNO"] == 0)
                    {
                        NotBatched = false;
                        break;
                    }
                }
                this.Order.IsValid = NotBatched;
            }

            if (this.Order.IsValid)
                this.Close();
            else
                AlertBox.MessageBoxEx("Please select Batche(s) !", "Select Batches", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
