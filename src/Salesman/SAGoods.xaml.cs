/*
 * Shows an item-wise sales breakdown for one salesman or area in a grid whose rows come from a
 * database report chosen by the caller. The caller must assign SQL before the window loads.
 * Window_Loaded copies the report parameters into the header and footer fields, then calls
 * StartGrid. StartGrid defines every column and only then binds and starts the grid. Column
 * FieldName values must match the columns the report source returns, including one column per
 * configured tax type.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.Salesman
{
    //=========================================================================================================

    public partial class SAGoods : Window
    {
        /// <summary>
        /// Holds the report parameters read on load and must be set before the window is shown.
        /// Window_Loaded reads SQL.Params without a null check, so a missing value ends in the
        /// catch block instead of a filled window.
        /// </summary>
        public SATransactionsSQL SQL;

    //=========================================================================================================

        public SAGoods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

    //=========================================================================================================

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Everything that reads SQL.Params is inside the try, so a missing SQL object or
            // parameter shows an error instead of escaping the Loaded handler; the grid then gets
            // no columns.
            try
            {
                // The title is the caption with " - Items" appended, and that title is also the
                // caption of any error shown below.
                Title = SQL.Params.Caption + " - Items";

                // Type "S" selects the salesman icon; any other value, for example "A", selects
                // the route or area icon.
                IBox.SettingsIconType = SQL.Params.Type == "S" ? SettingsIconType.Salesman : SettingsIconType.Route;

                SACaption.Text = SQL.Params.Caption;
                SAName.Text = SQL.Params.SAName;
            
                TType.Text = SQL.Params.Document.Name;
                // From and To show the report's date range through OriginalDate.
                From.OriginalDate = SQL.Params.From;
                To.OriginalDate = SQL.Params.To;
                LocationName.Text = SQL.Params.LocationName;

                // Salesman and Consultant come from their own parameters, separate from SAName
                // shown at the top.
                Salesman.Text = SQL.Params.SalesmanName;
                Consultant.Text = SQL.Params.ConsultantName;

                // StartGrid runs last, so the header is already filled if building the grid
                // throws.
                StartGrid();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
        }

    //=========================================================================================================

        void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

    //=========================================================================================================

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    //=========================================================================================================

        public void PushFocus()
        {
            SAGGrid.Focus();
        }

    //=========================================================================================================

        public void StartGrid()
        {
            // Each column is built in this variable and appended to SAGGrid.Columns before the
            // next one replaces it. Columns are appended and never cleared, so StartGrid is meant
            // to run once per window.
            DGridColumn Column;

            //-----------------------------------------------------------------------------------------------------    

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };

            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------    

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                Footer = "",
                FieldName = "BNAME"
            };

            // The batch column heading comes from Settings.BatchCaption, so it follows the
            // configured batch wording.
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNITNAME",
                Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME"
            };

            // UNITNAME is not read as a stored field. Function holds the SQL expression
            // ONEX.GETUNIT(UNIT, 'U') aliased AS UNITNAME, and that alias matches FieldName so the
            // value lands in this column.
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            
            // Quantity and Free use the quantity format, while the money columns that follow use
            // the number format.
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Free",
                Footer = "",
                ToolTip = "Free of Cost",
                FieldName = "FREE",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Discount",
                Footer = "",
                FieldName = "DPOSTED",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            // The Discount column reads the DPOSTED field, not a field named DISCOUNT.
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Taxable",
                Footer = "",
                FieldName = "TAXABLE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.Global.TaxSystem,
                Footer = "",
                FieldName = "TNAME",
                HorizontalContentAlignment = HorizontalAlignment.Right,
                Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME"
            };

            // The header is the configured tax system name. The cell text comes from
            // ONEX.GETGOODSMAINTAX(MAINTAX) aliased as TNAME, built the same way as UNITNAME.
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            foreach (TaxType TaxType in Settings.TaxSystem.TaxTypes)
            {
                // Each configured tax type gets its own column named "T" plus the type ID, so a
                // tax type with ID 3 reads field T3. The report source must return one such column
                // for every tax type, and these columns follow the order of
                // Settings.TaxSystem.TaxTypes.
                string FieldName = "T" + TaxType.ID.ToString();

                Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
                {
                    DataType = DGridDataType.Decimal,
                    Header = TaxType.ShortName,
                    Footer = "",
                    FieldName = FieldName,
                    FormatString = Settings.Global.NumberFormat,
                    CoerceDecimal = Utility.CoerceDecimal,
                    HorizontalContentAlignment = HorizontalAlignment.Right
                };

                SAGGrid.Columns.Add(Column);
            }

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Net",
                Footer = "",
                FieldName = "NET",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Packs",
                ToolTip = "Quantity in Packing Units",
                FieldName = "PACKS",
                Decimals = Settings.Global.QuantityDecimals,
                CoerceDecimal = InvetoryObject.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            // Packs and Units set Decimals from the quantity decimal setting instead of a
            // FormatString, and use InvetoryObject.CoerceDecimal rather than
            // Utility.CoerceDecimal.
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Units",
                ToolTip = "Quantity in Primary Units",
                FieldName = "UNITS",
                Decimals = Settings.Global.QuantityDecimals,
                CoerceDecimal = InvetoryObject.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "MRP",
                ToolTip = "Maximum Retail Price",
                FieldName = "MRP",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = InvetoryObject.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            // MRP uses InvetoryObject.CoerceDecimal like Packs and Units, but is formatted with
            // the number format.
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SAGGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            // ID is the hidden primary key of each row, so it is kept out of view but marks the
            // row.
            SAGGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            SAGGrid.BrowseData = new SQLBrowse(SAGGrid, ConnectionString.Database, "ONEX." + SQL.Params.GoodsReport, null, null);
            // The browse source is "ONEX." followed by SQL.Params.GoodsReport, so the caller picks
            // which database object feeds the rows. The filter argument, which SalesmanSelection
            // fills, is null here. Start runs only after BrowseData and all columns are set.
            SAGGrid.Start();
        }
    }

    //=========================================================================================================
}
