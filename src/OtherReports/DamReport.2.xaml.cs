/*
 * Shows a per-line margin table for a document held in the public DataTable T, which the caller
 * must fill before the window loads. On load, StartGrid builds ten bound columns over T. SetTotals
 * then works out each row's margin and margin percent, writes them back into T and fills the
 * column footers. The OnNet check box chooses whether margin is taken from the net amount or the
 * taxable amount. Toggling it reruns SetTotals, guarded by Started so nothing runs before the grid
 * exists.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorleno.OtherReports
{
    public partial class DispDocMargin : Window
    {
        /// <summary>
        /// Stays false until the first grid build and totals pass have finished, so check box
        /// events raised earlier are ignored.
        /// </summary>
        private bool Started = false;
        // ----------------------------------------------------> Start

        public DataTable T;

        public DispDocMargin()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartGrid();
            SetTotals();
            Started = true;
        }


        // ----------------------------------------------------> Move Focus

        public void PushFocus()
        {
            DMGrid.Focus();
        }


        // ----------------------------------------------------> Start Grid

        public void StartGrid()
        {
            // Columns are added in display order. Only NAME fills the spare width. The decimal
            // columns use the shared number or quantity format, except MP, which is fixed at two
            // decimals.
            DGridColumn c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Item";
            c.FieldName = "NAME";
            c.FillGrid = true;
            DMGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Unit";
            c.FieldName = "UNIT";
            DMGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Quantity";
            c.FieldName = "QUANTITY";
            c.FormatString = Settings.Global.QuantityFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Amount";
            c.FieldName = "AMOUNT";
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Discount";
            c.FieldName = "DISCOUNT";
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Taxable";
            c.ToolTip = "Amount less Discount";
            c.FieldName = "AFD";
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Net";
            c.ToolTip = "Amount After " + Settings.Global.TaxSystem;
            c.FieldName = "NET";
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Cost";
            c.FieldName = "COST";
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Margin";
            c.FieldName = "MARGIN";
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "%";
            c.FieldName = "MP";
            c.FormatString = "F2";
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(c);

            // T is bound only after every column has been added, and Start is called last.
            DMGrid.BrowseData = new BrowseTable(DMGrid, T);
            DMGrid.Start();
        }

        /// <summary>
        /// Recomputes MARGIN and MP on every row, then the footer totals. It can run any number of
        /// times, since each pass overwrites the previous row values.
        /// </summary>
        public void SetTotals()
        {
            decimal Amount = 0;
            decimal Net = 0;
            decimal Margin = 0;
            decimal Cost = 0;
            decimal MP = 0;

            // Read once before the loop so every row uses the same basis. The check box must hold
            // a definite checked state.
            bool OnNetFlag = OnNet.IsChecked.Value;
            foreach (DataRow Row in T.Rows)
            {
                // AFD, NET and COST are cast directly, so each must be a non-null decimal in every
                // row.
                decimal afd = (decimal)Row["AFD"];
                decimal net = (decimal)Row["NET"];
                decimal cost = (decimal)Row["COST"];
                Amount += afd;
                Net += net;
                Cost += cost;
                // Example: AFD 120, NET 132 and COST 100 give a margin of 20 and MP 20 with the
                // box clear, or 32 and 32 with it checked.
                decimal Mar = (OnNetFlag ? net : afd) - cost;
                // Reset for each row so a zero-cost row shows 0 percent instead of the previous
                // row's value.
                MP = 0;
                if (cost != 0)
                {
                    MP = (Mar * 100) / cost;
                }
                Row["MARGIN"] = Mar;
                Row["MP"] = MP;
                Margin += Mar;
            }
            // The footer percent is total margin over total cost, not an average of row percents.
            // Margins of 10 on cost 100 and 30 on cost 50 give 40 over 150, which is 26.67.
            MP = 0;
            if (Cost != 0)
            {
                MP = (Margin * 100) / Cost;
            }
            // The summed AFD goes under the Taxable column; AMOUNT and DISCOUNT get no footer.
            DMGrid.GetColumn("AFD").Footer = Amount.ToString(Settings.Global.NumberFormat);
            DMGrid.GetColumn("NET").Footer = Net.ToString(Settings.Global.NumberFormat);
            DMGrid.GetColumn("COST").Footer = Cost.ToString(Settings.Global.NumberFormat);
            DMGrid.GetColumn("MARGIN").Footer = Margin.ToString(Settings.Global.NumberFormat);
            // A zero total percent, including one from a zero total cost, leaves the footer blank.
            DMGrid.GetColumn("MP").Footer = MP == 0 ? "" : MP.ToString("F2");
            // Needed because MARGIN and MP were written straight into T, not through the grid.
            DMGrid.RefreshGrid();
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void NetChecked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetTotals();
            }
        }
    }
}
