/*
 * Shows a read-only, item-level breakdown of sales or sales returns for the filters held in
 * SQL.Params. Window_Loaded copies the caption, document type, date range, location, salesman and
 * consultant into the header fields, then calls StartGrid. StartGrid builds a fixed set of item,
 * quantity and amount columns, adds one column per configured tax type, and binds the grid to the
 * source named by SQL.Params.GoodsReport. The caller must set SQL before the window loads, since
 * every header value and the data source come from it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Windows.Documents;
using Microsoft.Data.SqlClient;
using Dorleno.Inventory;
using Dorleno.Reports;
using Dorleno.Printing;
using Dorleno.Payroll;
using Dorleno.Integration;

namespace Dorleno.Salesman
{
    public partial class SAGoods : Window
    {
        /// <summary>
        /// Supplied by the caller. Only its Params are read here, for the header fields and for the
        /// name of the report source.
        /// </summary>
        public SATransactionsSQL SQL;
        public SAGoods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Type "S" picks the sales settings icon, and any other type falls back to the
                // sales-return one.
                Title = SQL.Params.Caption + " - Items";
                IBox.SettingsIconType = (SQL.Params.Type == "S" ? SettingsIconType.InvestigateSaleVouchersForSales : SettingsIconType.InvestigateSaleVouchersSalesReturn);
                SACaption.Text = SQL.Params.Caption;
                SAName.Text = SQL.Params.SAName;
                TType.Text = SQL.Params.Document.Name;
                From.OriginalDate = SQL.Params.From;
                To.OriginalDate = SQL.Params.To;
                LocationName.Text = SQL.Params.LocationName;
                Salesman.Text = SQL.Params.SalesmanName;
                Consultant.Text = SQL.Params.ConsultantName;
                // The grid is built last, so a failure in any earlier header assignment skips the
                // grid entirely. The error is shown, but the window is not invalidated.
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            SAGGrid.Focus();
        }

        /// <summary>
        /// Column order sets display order. Each FieldName is the field the grid reads from the
        /// report source, which must supply every one of them, including one T column per tax type.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            // FillGrid is set on this column only, so Particulars takes the remaining width.
            Column.FillGrid = true;
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.String;
            // The batch column header comes from settings rather than a fixed text.
            Column.Header = Settings.BatchCaption;
            Column.Footer = "";
            Column.FieldName = "BNAME";
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNITNAME";
            // Function supplies a SQL expression whose alias matches FieldName, so the unit name
            // is computed by ONEX.GETUNIT from the UNIT code rather than read as a stored field.
            Column.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            // Quantity and Free use the quantity format, while the money columns below use the
            // number format.
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Free";
            Column.Footer = "";
            Column.ToolTip = "Free of Cost";
            Column.FieldName = "FREE";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Discount";
            Column.Footer = "";
            // The Discount header shows the DPOSTED field.
            Column.FieldName = "DPOSTED";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Taxable";
            Column.Footer = "";
            Column.FieldName = "TAXABLE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            // The tax name comes from ONEX.GETGOODSMAINTAX applied to MAINTAX, and the header is
            // the configured tax-system name.
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            SAGGrid.Columns.Add(Column);
            // Adds one decimal column per tax type, in the order TaxTypes lists them. For example,
            // a tax type with ID 3 and short name "CGST" gives a column headed CGST that reads
            // field T3, so the number of columns varies with the tax setup.
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes)
            {
                string Name = "T" + Tax.ID.ToString();

                Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = Tax.ShortName;
                Column.Footer = "";
                Column.FieldName = Name;
                Column.FormatString = Settings.Global.NumberFormat;
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                SAGGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Net";
            Column.Footer = "";
            Column.FieldName = "NET";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            // Packs, Units and MRP use InvetoryObject.CoerceDecimal instead of
            // Utility.CoerceDecimal. Packs and Units set Decimals rather than a FormatString.
            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Packs";
            Column.ToolTip = "Quantity in Packing Units";
            Column.FieldName = "PACKS";
            Column.Decimals = Settings.Global.QuantityDecimals;
            Column.CoerceDecimal = InvetoryObject.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Units";
            Column.ToolTip = "Quantity in Primary Units";
            Column.FieldName = "UNITS";
            Column.Decimals = Settings.Global.QuantityDecimals;
            Column.CoerceDecimal = InvetoryObject.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "MRP";
            Column.ToolTip = "Maximum Retail Price";
            Column.FieldName = "MRP";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = InvetoryObject.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            // The hidden ID column is the grid's primary key.
            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SAGGrid.Columns.Add(Column);

            // The source name is "ONEX." plus GoodsReport, so it varies with the report the caller
            // picked. Start runs only after every column, tax columns included, has been added.
            SAGGrid.BrowseData = new SQLBrowse(SAGGrid, ConnectionString.Database, "ONEX." + SQL.Params.GoodsReport);
            SAGGrid.Start();
        }
    }
}
