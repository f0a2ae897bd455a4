/*
 * Lists the transactions of one item for one account from the caller-filled DataTable T, with
 * DamParam supplying the names shown in the caption. On load, StartGrid binds five columns over T.
 * The View button drills into the current row. When the row has both an ID and a DOCUMENT id, it
 * opens that document. Otherwise it builds a new DamParam from the row, loads goods data
 * asynchronously with the window disabled, and then shows a modal DamReport with the result.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorleno.OtherReports
{
    public partial class DamTransactions : Window
    {
        // ----------------------------------------------------> Start

        public DataTable T;
        /// <summary>
        /// Must be set before the window loads. Its AccountName and GoodsName fill the caption, and
        /// AccountName is carried into each drill-down. If it is null, the caption line throws and
        /// the catch shows the error, leaving the grid unbuilt.
        /// </summary>
        public DamParam DamParam = null;

        public DamTransactions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Caption.Text = "Account : " + DamParam.AccountName +
                    "\nItem : " + DamParam.GoodsName;

                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Runs whether or not loading failed.
            PushFocus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // ............. Close
            this.Close();
        }

        // ----------------------------------------------------> Move Focus

        public void PushFocus()
        {
            DTRGrid.Focus();
        }


        // ----------------------------------------------------> Start, Stop Wait

        public void StartWait()
        {
            // Disables the whole window so no second View click or other input can act while goods
            // are being fetched.
            this.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }
        public void StopWait()
        {
            Wait.StopWait();
            // Hidden rather than Collapsed, so the message keeps its layout space.
            Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
        }


        // ----------------------------------------------------> Start Grid

        public void StartGrid()
        {
            DGridColumn c = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
            c.DataType = DGridDataType.DateTime;
            c.Header = "Date";
            c.Footer = "";
            c.FieldName = "DATE";
            c.FormatString = Settings.Global.DateFormatString;
            DTRGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Number";
            c.Footer = "";
            c.FieldName = "NUMBER";
            DTRGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Particulars";
            c.Footer = "";
            c.FieldName = "PART";
            c.FillGrid = true;
            DTRGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Inwards";
            c.Footer = "";
            c.FieldName = "INWARDS";
            c.FormatString = Settings.Global.QuantityFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DTRGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Outwards";
            c.Footer = "";
            c.FieldName = "OUTWARDS";
            c.FormatString = Settings.Global.QuantityFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DTRGrid.Columns.Add(c);

            DTRGrid.BrowseData = new BrowseTable(DTRGrid, T);
            DTRGrid.Start();
        }
        private void View_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid, nothing happens beyond refocusing.
            if (DTRGrid.HasRows())
            {
                try
                {
                    DamParam Params = new DamParam();
                    // Both start at 0, so a row without a positive ID and DOCUMENT falls through
                    // to the goods report.
                    int Id = 0;
                    int DocumentId = 0;
                    DataRow R = DTRGrid.GetCurrentDataRow();
                    if (R != null)
                    {
                        // Each cast throws if the column is null or of another type. The catch
                        // below reports it and nothing opens.
                        Id = (int)R["ID"];
                        DocumentId = (int)R["DOCUMENT"];
                        Params.Date = (DateTime)R["DATE"];
                        Params.Id = (int)R["ID"];
                        Params.Number = (string)R["NUMBER"];
                        Params.AccountName = DamParam.AccountName;
                        if (Id > 0 && DocumentId > 0)
                        {
                            DocumentView.ViewDocument(
                                Document.GetDocument(DocumentId), DocumentClass.Regular, Id, 
                                this, true);
                        }
                        else
                        {
                            // Not awaited: View_Click refocuses at once, while ReportAsync handles
                            // its own errors and refocuses again when it finishes.
                            ReportAsync(Params);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }


        // ----------------------------------------------------> Report

        private async Task<bool> ReportAsync(DamParam Params)
        {
            bool Done = false;
            try
            {
                StartWait();

                Done = await Params.GetGoodsAsync();

            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // In finally so the window is re-enabled even when fetching throws. The report
                // opens only after this, once the wait state has been cleared.
                StopWait();
                if (Done)
                {
                    // Opened as a modal child, so control returns here only after it closes.
                    DamReport ObjectOfSecondForm =
                        new() { Params = Params, Owner = this };
                    ObjectOfSecondForm.ShowDialog();
                }
            }
            PushFocus();
            return Done;
        }
    }
}
