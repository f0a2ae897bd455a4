/*
 * Checks a table of imported goods rows in GoodsImport.T against the units, HSN codes, goods, tax
 * rates, categories and manufacturers in the database, then creates the goods along with their
 * opening stock, packing unit and extra sale rates. On load, a grid is bound straight to
 * GoodsImport.T, so GoodsImport must be set before the window is shown. ValidateAsync reloads the
 * lookup tables and writes resolved IDs, flags and messages into every row. It also fills the
 * missing-name lists that Error_Click and ImportHSNAsync read later. Import is meant to follow a
 * validation that found no errors, because ImportGoodsAsync passes those resolved IDs to the
 * database unchanged.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Goods;
using Dorleno.Printing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Imports
{
    /// <summary>
    /// Interaction logic for ItemImport.xaml
    /// </summary>
    public partial class ItemImport : Window
    {
        /// <summary>
        /// Category Table
        /// </summary>
        DataTable CATEGORY;

        /// <summary>
        /// Company Table
        /// </summary>
        DataTable COMPANY;

        /// <summary>
        /// Unit Table
        /// </summary>
        DataTable UNIT;

        /// <summary>
        /// HSN Table
        /// </summary>
        DataTable HSN;

        /// <summary>
        /// Goods Table
        /// </summary>
        DataTable GOODS;

        /// <summary>
        /// Tax Table
        /// </summary>
        DataTable MAINTAX;

        /// <summary>
        /// Unit List
        /// </summary>
        List<string> Units;

        /// <summary>
        /// HSN List
        /// </summary>
        List<string> HSNs;

        /// <summary>
        /// Tax List
        /// </summary>
        List<string> Taxes;

        /// <summary>
        /// Category List
        /// </summary>
        List<string> Categories;

        /// <summary>
        /// Company List
        /// </summary>
        List<string> Companies;

        /// <summary>
        /// Import Data
        /// </summary>
        public GoodsImport GoodsImport;

        /// <summary>
        /// Is Repeated
        /// </summary>
        bool IsRepeated;

        /// <summary>
        /// Data Errors
        /// </summary>
        bool IsErrors;

        /// <summary>
        /// Constructor
        /// </summary>
        public ItemImport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// On Load
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button label uses the plural manufacturer term from settings. StartGrid only
                // runs here, and each call to it adds the whole set of columns again.
                ComButton.Content = "New " + Settings.Global.Manufacturers;
                StartGrid();
            }
            catch (Exception ex)
            {
                // A failure while building the grid, such as GoodsImport not being set, is shown
                // with the window title and leaves the grid without data.
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        /// <summary>
        /// On Close Button Click
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Push Focus
        /// </summary>
        private void PushFocus()
        {
            // Every action ends here so keyboard focus returns to the grid after dialogs, message
            // boxes and long operations.
            GIGrid.Focus();
        }

        /// <summary>
        /// Start Grid
        /// </summary>
        public void StartGrid()
        {
            //        NAME         CODE         IMPORT    OPEN
            //      PACKING         T         UNIT        HSN
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            // Columns are added in display order, and each one is bound by FieldName to a column
            // of GoodsImport.T. All flag columns in that table hold the strings "Y" or "N".
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, GIGrid);
            C.Header = "I";
            C.Footer = "";
            C.ToolTip = "Item Imported";
            C.FieldName = "IMPORT";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            // Only the exact string "Y" shows as checked; "N" or any other value shows as
            // unchecked.
            C.GetBool = t => t == "Y" ? true : false;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, GIGrid);
            C.Header = "O";
            C.Footer = "";
            C.ToolTip = "Opening Stock Imported";
            C.FieldName = "OPEN";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            C.GetBool = t => t == "Y" ? true : false;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, GIGrid);
            C.Header = "P";
            C.Footer = "";
            C.ToolTip = "Packing Unit Imported";
            C.FieldName = "PACKING";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            C.GetBool = t => t == "Y" ? true : false;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.IconBox, GIGrid);
            C.Header = "T";
            C.Footer = "";
            C.ToolTip = "Goods or Service";
            C.FieldName = "ICON";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Unit";
            C.Footer = "";
            C.FieldName = "UNIT";
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.String;
            C.Header = "HSN";
            C.ToolTip = "HSN Code or SAC";
            C.Footer = "";
            C.FieldName = "HSN";
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, GIGrid);
            C.Header = "B";
            C.Footer = "";
            C.ToolTip = "Use Batches";
            C.FieldName = "BATCH";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            C.GetBool = t => t == "Y" ? true : false;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, GIGrid);
            C.Header = "S";
            C.Footer = "";
            C.ToolTip = "Use Series Numbers";
            C.FieldName = "SERIES";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            C.GetBool = t => t == "Y" ? true : false;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, GIGrid);
            C.Header = "T";
            C.Footer = "";
            C.ToolTip = "Sale Rate is Inclusive of Tax";
            C.FieldName = "IT";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            C.GetBool = t => t == "Y" ? true : false;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            // The header follows the configured tax system name. Three decimals match the "F3"
            // text that ValidateAsync uses for rates it cannot find.
            C.Header = Settings.Global.TaxSystem;
            C.Footer = "";
            C.FieldName = "TAX";
            C.Decimals = 3;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Cess";
            C.Footer = "";
            C.FieldName = "CESS";
            C.Decimals = 3;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Purchase";
            C.ToolTip = "Purchase Price";
            C.Footer = "";
            C.FieldName = "PURCHASE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Sale";
            C.ToolTip = "Sale Price";
            C.Footer = "";
            C.FieldName = "SALE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "MRP";
            C.ToolTip = "Maximum Retail Price";
            C.Footer = "";
            C.FieldName = "MRP";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Cost";
            C.ToolTip = "Cost (Standard Price)";
            C.Footer = "";
            C.FieldName = "COST";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            // Headers come from the configured names of the second and third sale rates. WHOLE and
            // CARD are not sent with the new goods; SaveRatesAsync writes them to the default
            // batch afterwards.
            C.Header = Settings.SellingRates.SaleRateB;
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "WHOLE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = Settings.SellingRates.SaleRateC;
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "CARD";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Quantity";
            C.ToolTip = "Opening Stock Quantity";
            C.Footer = "";
            // This quantity is in the row's own unit. SaveOpenAsync multiplies it by the unit's
            // conversion factor before saving.
            C.FieldName = "QUANTITY";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.ToolTip = "Opening Stock Value";
            C.Footer = "";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Category";
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "CATEGORY";
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.String;
            C.Header = Settings.Global.Manufacturer;
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "COMPANY";
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Packing";
            C.Footer = "";
            C.FieldName = "PUNIT";
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "P.Factor";
            C.ToolTip = "Packing Unit\nConversion Facror";
            C.Footer = "";
            C.FieldName = "PFACTOR";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GIGrid.Columns.Add(C);
            // ERROR is set by ValidateAsync for rows that fail a check, and by SaveGoodsAsync when
            // the database rejects a row.
            C = new DGridColumn(DGridColumnType.CheckBox, GIGrid);
            C.Header = "E";
            C.Footer = "";
            C.ToolTip = "Error";
            C.FieldName = "ERROR";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            C.GetBool = t => t == "Y" ? true : false;
            GIGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, GIGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Error Message";
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "MESSAGE";
            // The message column stretches to fill the rest of the grid's width. It holds the
            // space-separated reasons collected for each row.
            C.FillGrid = true;
            GIGrid.Columns.Add(C);
            // Validation and import write directly into the rows of this same table, and both call
            // GIGrid.Reset when they finish.
            GIGrid.BrowseData = new BrowseTable(GIGrid, GoodsImport.T);
            GIGrid.Start();
        }

        /// <summary>
        /// On Validate Button Click
        /// </summary>
        private void Validate_Data(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited. ValidateAsync catches its own exceptions and
            // reports the result through message boxes.
            ValidateAsync();
        }

        /// <summary>
        /// Validate Data
        /// </summary>
        public async Task<bool> ValidateAsync()
        {
            // Done becomes true only after every lookup table has loaded and every row has been
            // checked. It decides which buttons are enabled afterwards.
            bool Done = false;
            // These controls are switched off while the checks run. BottomPanel is switched back
            // on in the finally block, and the other buttons are set there according to the
            // outcome.
            ErrorButton.IsEnabled = false;
            ImportButton.IsEnabled = false;
            HSNButton.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            StringBuilder SB = new StringBuilder();
            // The lists are rebuilt on each run, so they hold only the names missing at the latest
            // validation. They are null until the first run, which is why Error_Click and
            // ImportHSNAsync depend on a validation having happened first.
            Units = new List<string>();
            HSNs = new List<string>();
            Taxes = new List<string>();
            Categories = new List<string>();
            Companies = new List<string>();
            IsErrors = false;
            IsRepeated = false;
            SqlConnection Connection = null;
            try
            {
                // Every row is reset first, so a second validation (for example after adding
                // missing units) starts clean. A zero ID means "not resolved", and optional fields
                // that stay blank are later sent to NEWGOODS as 0.
                foreach (DataRow R in GoodsImport.T.Rows)
                {
                    R["CONVERSION"] = 0m;
                    R["CATID"] = 0;
                    R["COMID"] = 0;
                    R["BATCHID"] = 0;
                    R["UNITID"] = 0;
                    R["HSNID"] = 0;
                    R["TAXID"] = 0;
                    R["IMPORT"] = "N";
                    R["OPEN"] = "N";
                    R["PACKING"] = "N";
                    R["ERROR"] = "N";
                    R["MESSAGE"] = "";
                }
                // One connection serves all six lookups, and the finally block closes it.
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand CM = new SqlCommand("SELECT ID, UNIT, CONVERSION FROM ONEX.UNIT;", Connection);
                // A timeout of 0 removes the time limit. The same command object is reused for
                // each later query by changing only its CommandText.
                CM.CommandTimeout = 0;
                UNIT = await AsyncSQL.GetTable(new SqlDataAdapter(CM));
                // Lookup names are trimmed and upper-cased the same way as the row values below,
                // so matching ignores case and surrounding spaces. For example, " kg " in the
                // table and "Kg" in a row both become "KG". A NULL name cannot be cast to string
                // and would end validation through the catch block.
                foreach (DataRow R in UNIT.Rows)
                {
                    R["UNIT"] = ((string)R["UNIT"]).Trim().ToUpper();
                }
                CM.CommandText = "SELECT ID, HSN FROM ONEX.HSN";
                HSN = await AsyncSQL.GetTable(new SqlDataAdapter(CM));
                foreach (DataRow R in HSN.Rows)
                {
                    R["HSN"] = ((string)R["HSN"]).Trim().ToUpper();
                }
                CM.CommandText = "SELECT ID, NAME, CODE FROM ONEX.GOODS";
                GOODS = await AsyncSQL.GetTable(new SqlDataAdapter(CM));
                foreach (DataRow R in GOODS.Rows)
                {
                    R["NAME"] = ((string)R["NAME"]).Trim().ToUpper();
                    R["CODE"] = ((string)R["CODE"]).Trim().ToUpper();
                }
                // Tax rates are kept as decimals and compared by value. Decimal equality ignores
                // scale, so a rate of 5 in a row matches a stored 5.000.
                CM.CommandText = "SELECT ID, RATE FROM ONEX.MAINTAX";
                MAINTAX = await AsyncSQL.GetTable(new SqlDataAdapter(CM));
                CM.CommandText = "SELECT ID, NAME FROM ONEX.GOODSGROUP";
                CATEGORY = await AsyncSQL.GetTable(new SqlDataAdapter(CM));
                foreach (DataRow R in CATEGORY.Rows)
                {
                    R["NAME"] = ((string)R["NAME"]).Trim().ToUpper();
                }
                CM.CommandText = "SELECT ID, NAME FROM ONEX.GOODSCOMPANY";
                COMPANY = await AsyncSQL.GetTable(new SqlDataAdapter(CM));
                foreach (DataRow R in COMPANY.Rows)
                {
                    R["NAME"] = ((string)R["NAME"]).Trim().ToUpper();
                }
                // Each row is checked on its own. SB gathers that row's reasons and is cleared at
                // the start of every row.
                foreach (DataRow R in GoodsImport.T.Rows)
                {
                    SB.Clear();
                    // Only these local copies are normalised. The row keeps its original text, and
                    // that original text is what SaveGoodsAsync later sends.
                    string Name = ((string)R["NAME"]).Trim().ToUpper();
                    string Code = ((string)R["CODE"]).Trim().ToUpper();
                    string Unit = ((string)R["UNIT"]).Trim().ToUpper();
                    string HSN = ((string)R["HSN"]).Trim().ToUpper();
                    string Cat = ((string)R["CATEGORY"]).Trim().ToUpper();
                    string Com = ((string)R["COMPANY"]).Trim().ToUpper();
                    // Names are compared only against existing goods, not against other rows in
                    // the import. The first match ends the search.
                    foreach (DataRow G in GOODS.Rows)
                    {
                        if ((string)G["NAME"] == Name)
                        {
                            // When repeated names are allowed, a match is only noted through
                            // IsRepeated. The row is not flagged, but the message is still
                            // written, so a row can show "Name already exists" with ERROR left at
                            // "N".
                            if (!Settings.RepName)
                            {
                                R["ERROR"] = "Y";
                            }
                            else
                            {
                                IsRepeated = true;
                            }
                            SB.Append("Name already exists ");
                            break;
                        }
                    }
                    foreach (DataRow G in GOODS.Rows)
                    {
                        // A blank code is never checked. Any non-blank code that matches an
                        // existing one is an error, whatever the RepName setting.
                        if (!string.IsNullOrEmpty(Code) && (string)G["CODE"] == Code)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Code already exists ");
                            break;
                        }
                    }
                    bool Found = false;
                    // A unit is required. A blank unit goes through the same search, and unless a
                    // stored unit is also blank it is reported as missing and "" is added to
                    // Units. On a match, the unit's ID and its conversion factor are copied into
                    // the row for use during import.
                    foreach (DataRow Row in UNIT.Rows)
                    {
                        if ((string)Row["UNIT"] == Unit)
                        {
                            R["UNITID"] = Row["ID"];
                            R["CONVERSION"] = Row["CONVERSION"];
                            Found = true;
                            break;
                        }
                    }
                    if (!Found)
                    {
                        R["ERROR"] = "Y";
                        SB.Append("Missing Unit ");
                        // Contains keeps each missing name in the list only once, in the order it
                        // was first seen. The other lists below follow the same rule.
                        if (!Units.Contains(Unit))
                        {
                            Units.Add(Unit);
                        }
                    }
                    // Category is optional. When it is blank, CATID stays 0 and no error is
                    // raised. Company and HSN below work the same way.
                    if (!string.IsNullOrEmpty(Cat))
                    {
                        Found = false;
                        foreach (DataRow Row in CATEGORY.Rows)
                        {
                            if ((string)Row["NAME"] == Cat)
                            {
                                R["CATID"] = Row["ID"];
                                Found = true;
                                break;
                            }
                        }
                        if (!Found)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Missing Category ");
                            if (!Categories.Contains(Cat))
                            {
                                Categories.Add(Cat);
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(Com))
                    {
                        Found = false;
                        foreach (DataRow Row in COMPANY.Rows)
                        {
                            if ((string)Row["NAME"] == Com)
                            {
                                R["COMID"] = Row["ID"];
                                Found = true;
                                break;
                            }
                        }
                        if (!Found)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Missing " + Settings.Global.Manufacturer + " ");
                            if (!Companies.Contains(Com))
                            {
                                Companies.Add(Com);
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(HSN))
                    {
                        Found = false;
                        // The field needs this.HSN here, because the local string HSN hides it
                        // inside the loop.
                        foreach (DataRow Row in this.HSN.Rows)
                        {
                            if ((string)Row["HSN"] == HSN)
                            {
                                R["HSNID"] = Row["ID"];
                                Found = true;
                                break;
                            }
                        }
                        if (!Found)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Missing HSN ");
                            if (!HSNs.Contains(HSN))
                            {
                                HSNs.Add(HSN);
                            }
                        }
                    }
                    // Tax is optional: a NULL rate is skipped. Any other value must equal a stored
                    // rate exactly. For example, 18 matches a stored 18.000, while 18.5 with no
                    // match is recorded as "18.500".
                    if (R["TAX"] != DBNull.Value)
                    {
                        decimal Rate = (decimal)R["TAX"];
                        Found = false;
                        foreach (DataRow Row in MAINTAX.Rows)
                        {
                            if ((decimal)Row["RATE"] == Rate)
                            {
                                R["TAXID"] = Row["ID"];
                                Found = true;
                                break;
                            }
                        }
                        if (!Found)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Missing " + Settings.Global.TaxSystem + " ");
                            if (!Taxes.Contains(Rate.ToString("F3")))
                            {
                                Taxes.Add(Rate.ToString("F3"));
                            }
                        }
                    }
                    // A single flagged row is enough to keep Import disabled for the whole table.
                    if ((string)R["ERROR"] == "Y")
                    {
                        IsErrors = true;
                    }
                    // The message is written even when ERROR is "N", so notes such as a repeated
                    // name stay visible.
                    R["MESSAGE"] = SB.ToString();
                }
                Done = true;
            }
            catch (Exception Ex)
            {
                // A failed query or an invalid cell value ends validation here. Done stays false,
                // so the Import button, disabled above, is not switched back on.
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                BottomPanel.IsEnabled = true;
                // Buttons are set by outcome only after a completed run. After an exception, the
                // Error, Import and HSN buttons all stay disabled.
                if (Done)
                {
                    if (IsErrors)
                    {
                        ErrorButton.IsEnabled = true;
                        ImportButton.IsEnabled = false;
                        // HSN import is offered only when some HSN codes were missing, because
                        // ImportHSNAsync creates exactly the codes in HSNs.
                        if (HSNs.Count > 0)
                        {
                            HSNButton.IsEnabled = true;
                        }
                        AlertBox.MessageBoxEx("Errors Found !" + "\n\n" +
                            "Click on Missing List to view missing\n" +
                            "Unit, HSN, Category, " + Settings.Global.Manufacturer + " or " + Settings.Global.TaxSystem + ".\n" +
                            "Find all errors in Error Message column.",
                            Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // A run with no errors enables Import and disables the missing-list
                        // buttons. Repeated names only add a note to the message.
                        ErrorButton.IsEnabled = false;
                        ImportButton.IsEnabled = true;
                        HSNButton.IsEnabled = false;
                        AlertBox.MessageBoxEx("Data is valid." + (IsRepeated ? "\nBut some Names are repeated." : "") + "\n" +
                            "Click on Import to complete the process.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // These steps run after the finally block, whatever the outcome.
            GIGrid.Reset();
            PushFocus();
            return Done;
        }

        /// <summary>
        /// On Import Click
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited. ImportGoodsAsync catches its own exceptions and always ends
            // with a message box.
            ImportGoodsAsync();
        }

        /// <summary>
        /// Import Goods
        /// </summary>
        public async Task<bool> ImportGoodsAsync()
        {
            bool Done = false;
            // Unlike validation, this also disables ValidateButton. The finally block switches
            // only BottomPanel back on, so these buttons remain off after an import.
            ValidateButton.IsEnabled = false;
            ErrorButton.IsEnabled = false;
            ImportButton.IsEnabled = false;
            HSNButton.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            // Count is the total number of rows. Counter counts only goods that were created. For
            // example, 10 rows with 2 rejected gives "Imported 8 of 10 Items".
            int Count = GoodsImport.T.Rows.Count;
            int Counter = 0;
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // Rows are saved one at a time on one shared connection, without a transaction of
                // its own, so rows saved before a failure stay saved.
                for (int i = 0; i < GoodsImport.T.Rows.Count; i++)
                {
                    DataRow R = GoodsImport.T.Rows[i];
                    // SaveGoodsAsync returns 0 when the item could not be created, and the error
                    // is written to the row's message. That row stays at IMPORT "N" and does not count.
                    int Goods = await SaveGoodsAsync(R, Connection);
                    if (Goods > 0)
                    {
                        Counter++;
                        R["IMPORT"] = "Y";
                        // Opening stock is saved only for goods without batches or series numbers
                        // and with a positive quantity. A NULL quantity cannot be cast and would
                        // stop the loop through the catch block.
                        if ((string) R["BATCH"] == "N" && (string)R["SERIES"] == "N" && (decimal)R["QUANTITY"] > 0)
                        {
                            // A failed opening-stock save returns false with no message, and OPEN
                            // simply stays at the "N" set during validation.
                            Done = await SaveOpenAsync(Goods, R, Connection);
                            if (Done)
                            {
                                R["OPEN"] = "Y";
                            }
                        }
                        // The packing unit is stored as the text given. It is not checked against
                        // the unit table.
                        if (!string.IsNullOrEmpty((string)R["PUNIT"]))
                        {
                            Done = await SavePackingAsync(Goods, (string)R["PUNIT"], (decimal)R["PFACTOR"], Connection);
                            if (Done)
                            {
                                R["PACKING"] = "Y";
                            }
                        }
                        // The second and third rates are saved only when at least one of them is
                        // positive. No flag column records whether this succeeded.
                        if ((decimal)R["WHOLE"] > 0 || (decimal)R["CARD"] > 0)
                        {
                            Done = await SaveRatesAsync(Goods, (decimal)R["WHOLE"], (decimal)R["CARD"], Connection);
                        }
                    }
                    // The status is updated after every row, including rejected ones, so it shows
                    // progress during a long import.
                    Status.Text = "Imported " + Counter + " of " + Count + " Items";
                }
            }
            catch (Exception Ex)
            {
                // An exception here, such as a lost connection or a NULL cell, stops the loop.
                // Rows already done keep their IMPORT and OPEN flags.
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                BottomPanel.IsEnabled = true;
                // The summary always shows, even after an exception, and repeats the last status
                // text.
                AlertBox.MessageBoxEx(Status.Text, Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            GIGrid.Reset();
            PushFocus();
            return Done;
        }

        /// <summary>
        /// Save Goods
        /// </summary>
        private async Task<int> SaveGoodsAsync(DataRow R, SqlConnection Connection)
        {
            // An Id of 0 tells ImportGoodsAsync that the item was not created.
            int Id = 0;
            try
            {
                SqlCommand Command = new SqlCommand("", Connection);
                // EXEC passes its arguments by position, so the order of this list must match the
                // parameter order of ONEX.NEWGOODS, not the order of the names below.
                string Text =
                    "EXEC ONEX.NEWGOODS " +
                    "@OPERATOR, " +
                    "@SESSION, " +
                    "@GOODSNAME, " +
                    "@CODE, " +
                    "@TYPE, " +
                    "@UNIT, " +
                    "@HSN, " +
                    "@ITEM, " +
                    "@BATCH, " +
                    "@GOODSGROUP, " +
                    "@GOODSCOMPANY, " +
                    "@MAINTAX, " +
                    "@NONGST, " +
                    "@CESS, " +
                    "@TAXINCLUDED, " +
                    "@ALLOWFRACTION, " +
                    "@PRATE, " +
                    "@RATEA, " +
                    "@RATEB, " +
                    "@MRP, " +
                    "@COST, " +
                    "@GOODSTYPE, " +
                    "@INVENTORY, " +
                    "@ACCOUNTSET, " +
                    "@PRICETABLE, " +
                    "@REPNAME, " +
                    "@BRAND, " +
                    "@ID OUTPUT; ";
                Command.CommandText = Text;
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // The row's original NAME and CODE are sent, not the trimmed upper-case forms used
                // during validation.
                Command.Parameters.AddWithValue("@GOODSNAME", (string)R["NAME"]);
                Command.Parameters.AddWithValue("@CODE", (string)R["CODE"]);
                Command.Parameters.AddWithValue("@TYPE", (string)R["TYPE"]);
                // These IDs were resolved by ValidateAsync. Blank optional fields arrive here as
                // 0.
                Command.Parameters.AddWithValue("@UNIT", (int)R["UNITID"]);
                Command.Parameters.AddWithValue("@HSN", (int)R["HSNID"]);
                // The series flag goes in the @ITEM position.
                Command.Parameters.AddWithValue("@ITEM", (string)R["SERIES"]);
                Command.Parameters.AddWithValue("@BATCH", (string)R["BATCH"]);
                Command.Parameters.AddWithValue("@GOODSGROUP", (int)R["CATID"]);
                Command.Parameters.AddWithValue("@GOODSCOMPANY", (int)R["COMID"]);
                Command.Parameters.AddWithValue("@MAINTAX", (int)R["TAXID"]);
                Command.Parameters.AddWithValue("@NONGST", "N");
                Command.Parameters.AddWithValue("@CESS", (decimal)R["CESS"]);
                Command.Parameters.AddWithValue("@TAXINCLUDED", (string)R["IT"]);
                Command.Parameters.AddWithValue("@ALLOWFRACTION", Settings.GoodsSetting.AllowFraction ? "Y" : "N");
                Command.Parameters.AddWithValue("@PRATE", (decimal)R["PURCHASE"]);
                Command.Parameters.AddWithValue("@RATEA", (decimal)R["SALE"]);
                // Rate B is sent as 0 here. The imported B and C rates are written to the default
                // batch later by SaveRatesAsync.
                Command.Parameters.AddWithValue("@RATEB", 0);
                Command.Parameters.AddWithValue("@MRP", (decimal)R["MRP"]);
                Command.Parameters.AddWithValue("@COST", (decimal)R["COST"]);
                Command.Parameters.AddWithValue("@GOODSTYPE", Settings.GoodsSetting.GoodsType);
                Command.Parameters.AddWithValue("@INVENTORY", Settings.GoodsSetting.Inventory ? "Y" : "N");
                Command.Parameters.AddWithValue("@ACCOUNTSET", Settings.GoodsSetting.AccountSet);
                Command.Parameters.AddWithValue("@PRICETABLE", Settings.GoodsSetting.PriceTable);
                Command.Parameters.AddWithValue("@REPNAME", Settings.RepName ? "Y" : "N");
                Command.Parameters.AddWithValue("@BRAND", 0);
                // The new item's ID comes back through this output parameter.
                Command.Parameters.Add("@ID", SqlDbType.Int);
                Command.Parameters["@ID"].Direction = ParameterDirection.Output;
                await Command.ExecuteNonQueryAsync();
                // If the procedure leaves @ID as NULL, this cast throws, and the catch below
                // treats the row as rejected.
                Id = (int)Command.Parameters["@ID"].Value;
            }
            catch (Exception Ex)
            {
                // The database error replaces the validation message on the row. It is not
                // rethrown, so the import moves on to the next row.
                R["ERROR"] = "Y";
                R["MESSAGE"] = Ex.Message;
            }
            return Id;
        }

        /// <summary>
        /// Save Opening
        /// </summary>
        public async Task<bool> SaveOpenAsync(int Goods, DataRow R, SqlConnection Connection)
        {
            bool Done = false;
            int Batch = 0;
            try
            {
                // Opening stock is attached to the new item's default batch, which is read back
                // from the goods table.
                SqlCommand Command = new SqlCommand("SELECT DEFBATCH FROM ONEX.GOODS WHERE ID = @ID", Connection);
                Command.Parameters.AddWithValue("@ID", Goods);
                object Val = await Command.ExecuteScalarAsync();
                // ExecuteScalar returns null when no goods row matches, so Batch stays 0 and
                // nothing is saved. A NULL DEFBATCH fails the cast and is caught below.
                if (Val != null)
                {
                    Batch = (int)Val;
                }
                if (Batch > 0)
                {
                    decimal Quantity = (decimal)R["QUANTITY"];
                    decimal Amount = (decimal)R["AMOUNT"];
                    decimal Conversion = (decimal)R["CONVERSION"];
                    // The quantity is converted to the base unit and rounded with the quantity
                    // format. For example, 3 with a conversion of 12 gives 36; with a conversion
                    // of 0 the factor 1 is used, so 3 stays 3.
                    decimal Actual = Rounding.GetRounded(Quantity * (Conversion > 0 ? Conversion : decimal.One), RoundedFormats.Quantity);
                    string Text =
                    "EXEC ONEX.SAVEGOODSOS " +
                        "@OPERATOR, " +
                        "@SESSION, " +
                        "@GOODS, " +
                        "@BATCH, " +
                        "@LOCATION, " +
                        "@CONVERSION, " +
                        "@QUANTITY, " +
                        "@AMOUNT; ";
                    Command.CommandText = Text;
                    // The command is reused, so the earlier @ID parameter must be cleared before
                    // the procedure's parameters are added.
                    Command.Parameters.Clear();
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@GOODS", Goods);
                    Command.Parameters.AddWithValue("@BATCH", Batch);
                    // Opening stock always goes to location 1.
                    Command.Parameters.AddWithValue("@LOCATION", 1);
                    // The raw conversion is passed even when it is 0, while the quantity above
                    // used a factor of 1 in that case.
                    Command.Parameters.AddWithValue("@CONVERSION", Conversion);
                    Command.Parameters.AddWithValue("@QUANTITY", Actual);
                    Command.Parameters.AddWithValue("@AMOUNT", Amount);
                    await Command.ExecuteNonQueryAsync();
                    Done = true;
                }
            }
            catch (Exception)
            {
                // Any error is swallowed. The caller sees only false, and the row's message does
                // not change.
                Done = false;
            }
            return Done;
        }

        /// <summary>
        /// On Missing List Click
        /// </summary>
        private void Error_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Printer.CheckDataPath();
                // The file sits in the configured data folder and is rebuilt on every click, so it
                // reflects the latest validation.
                string FilePath = Settings.Global.DataPath + "\\MISSING.TXT";
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
                StringBuilder SB = new StringBuilder();
                // Sections always appear in the same order: units, tax rates, HSN codes,
                // categories, manufacturers. Each lists the names as validation stored them
                // (trimmed, upper-case, rates as "F3"), or a "No missing" line.
                SB.AppendLine("Missing Units of Measurement");
                if (Units.Count > 0)
                {
                    foreach (string S in Units)
                    {
                        SB.AppendLine(S);
                    }
                }
                else
                {
                    SB.AppendLine("No missing Units of Measurement");
                }
                SB.AppendLine("");
                SB.AppendLine("Missing " + Settings.Global.TaxSystem);
                if (Taxes.Count > 0)
                {
                    foreach (string S in Taxes)
                    {
                        SB.AppendLine(S);
                    }
                }
                else
                {
                    SB.AppendLine("No missing " + Settings.Global.TaxSystem);
                }
                SB.AppendLine("");
                SB.AppendLine("Missing HSN Codes");
                if (HSNs.Count > 0)
                {
                    foreach (string S in HSNs)
                    {
                        SB.AppendLine(S);
                    }
                }
                else
                {
                    SB.AppendLine("No missing HSN Codes");
                }
                SB.AppendLine("");
                SB.AppendLine("Missing Categories");
                if (Categories.Count > 0)
                {
                    foreach (string S in Categories)
                    {
                        SB.AppendLine(S);
                    }
                }
                else
                {
                    SB.AppendLine("No missing Categories");
                }
                SB.AppendLine("");
                SB.AppendLine("Missing " + Settings.Global.Manufacturers);
                if (Companies.Count > 0)
                {
                    foreach (string S in Companies)
                    {
                        SB.AppendLine(S);
                    }
                }
                else
                {
                    SB.AppendLine("No missing " + Settings.Global.Manufacturers);
                }
                // The text is written first, then shown modally in a print preview that reads it
                // back from FilePath.
                File.WriteAllText(FilePath, SB.ToString());
                TextPrintPreview TextPrintPreview = new TextPrintPreview();
                TextPrintPreview.FileName = FilePath;
                TextPrintPreview.Owner = this;
                TextPrintPreview.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        /// <summary>
        /// On Unit Click
        /// </summary>
        private void Unit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The unit dialog is modal. New units affect the rows only after Validate Data
                // runs again, because ValidateAsync reloads the unit table each time.
                Goods.Unit UnitUI = new Goods.Unit();
                UnitUI.Owner = this;
                UnitUI.ShowDialog();
                // This runs after the dialog closes, whether or not anything was changed in it.
                MeasurementUnit.RebuildUnits();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// On HSN Click
        /// </summary>
        private void HSN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // As with units, HSN codes added here are matched only on the next validation.
                Goods.HSN HSNUI = new Goods.HSN();
                HSNUI.Owner = this;
                HSNUI.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// On New Category
        /// </summary>
        private void New_Cat(object sender, RoutedEventArgs e)
        {
            try
            {
                // New categories are picked up by the next validation, which reloads the category
                // table.
                GoodsGroups GoodsGroupsUI = new GoodsGroups();
                GoodsGroupsUI.Owner = this;
                GoodsGroupsUI.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// On New Company
        /// </summary>
        private void New_Com(object sender, RoutedEventArgs e)
        {
            try
            {
                // New manufacturers are picked up by the next validation, which reloads the
                // company table.
                Manufacturers ManufacturersUI = new Manufacturers();
                ManufacturersUI.Owner = this;
                ManufacturersUI.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// On HSN Import Click
        /// </summary>
        private void HSN_Import(object sender, RoutedEventArgs e)
        {
            // The task is not awaited. ImportHSNAsync reports its own errors and always ends with
            // a message box.
            ImportHSNAsync();
        }

        /// <summary>
        /// Import HSN Codes
        /// </summary>
        public async Task<bool> ImportHSNAsync()
        {
            bool Done = false;
            // HSNButton is not switched back on afterwards, and Import stays disabled from the
            // failed validation until Validate Data runs again.
            HSNButton.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            // Count is fixed from the codes collected by the last validation. They are saved in
            // their trimmed upper-case form.
            int Count = HSNs.Count;
            int Counter = 0;
            SqlConnection Connection = null;
            try
            {
                Status.Text = "Import HSN Codes";
                Connection = await ConnectionString.GetConnectionAsync();
                for (int i = 0; i < Count; i++)
                {
                    string HSN = HSNs[i];
                    // SaveHSNAsync shows its own error for a code it fails to create and returns
                    // 0, so the loop continues. For example, 5 missing codes with 1 failure gives
                    // "Imported 4 of 5 HSN Codes".
                    if (await SaveHSNAsync(HSN, Connection) > 0)
                    {
                        Counter++;
                    }
                    Status.Text = "Imported " + Counter + " of " + Count + " HSN Codes";
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                BottomPanel.IsEnabled = true;
                // Rows still hold HSNID 0 and their error flags until ValidateAsync reloads the
                // HSN table, hence the prompt to validate again.
                AlertBox.MessageBoxEx(Status.Text + "\nPlease click on Validate Data again.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            GIGrid.Reset();
            PushFocus();
            return Done;
        }

        /// <summary>
        /// Save HSN
        /// </summary>
        private async Task<int> SaveHSNAsync(string HSNCode, SqlConnection Connection)
        {
            int Id = 0;
            try
            {
                SqlCommand Command = new SqlCommand("", Connection);
                // Arguments are positional, as with NEWGOODS. Only the code comes from the import;
                // ID, tax and UQC are sent as 0 and the name is left empty.
                string Text =
                "EXEC ONEX.NEWEDITHSN " +
                "@OPERATOR, " +
                "@SESSION, " +
                "@ID, " +
                "@HSN, " +
                "@HSNNAME, " +
                "@MAINTAX, " +
                "@UQC, " +
                "@NID OUTPUT; ";
                Command.CommandText = Text;
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ID", 0);
                Command.Parameters.AddWithValue("@HSN", HSNCode);
                Command.Parameters.AddWithValue("@HSNNAME", "");
                Command.Parameters.AddWithValue("@MAINTAX", 0);
                Command.Parameters.AddWithValue("@UQC", 0);
                Command.Parameters.Add("@NID", SqlDbType.Int);
                Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                await Command.ExecuteNonQueryAsync();
                // The new HSN ID is read from @NID. A NULL value would fail the cast and end up in
                // the catch below.
                Id = (int)Command.Parameters["@NID"].Value;
            }
            catch (Exception Ex)
            {
                // Each failing code gets its own message box, and 0 is returned so the caller does
                // not count it.
                ExceptionMessage.ShowError(Ex, Title);
            }
            return Id;
        }

        /// <summary>
        /// Save Packing
        /// </summary>
        private async Task<bool> SavePackingAsync(int Goods, string Packing, decimal PFactor, SqlConnection Connection)
        {
            bool Done = false;
            try
            {
                // The packing unit text and factor are written straight onto the goods row just
                // created, identified by its new ID.
                string Text = "UPDATE ONEX.GOODS SET OUNIT = @OUNIT, OFACTOR = @OFACTOR WHERE ID = @ID;";
                SqlCommand Command = new SqlCommand(Text, Connection);
                Command.Parameters.AddWithValue("@OUNIT", Packing);
                Command.Parameters.AddWithValue("@OFACTOR", PFactor);
                Command.Parameters.AddWithValue("@ID", Goods);
                await Command.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception)
            {
                // Errors are swallowed, so PACKING stays "N" and nothing explains why.
                Done = false;
            }
            return Done;
        }

        /// <summary>
        /// Save Rates B and C
        /// </summary>
        private async Task<bool> SaveRatesAsync(int Goods, decimal Whole, decimal Card, SqlConnection Connection)
        {
            bool Done = false;
            try
            {
                // The B and C rates live on the item's default batch, found the same way as in
                // SaveOpenAsync.
                string Text = "SELECT DEFBATCH FROM ONEX.GOODS WHERE ID = @ID;";
                SqlCommand Command = new SqlCommand(Text, Connection);
                Command.Parameters.AddWithValue("@ID", Goods);
                object Val = await Command.ExecuteScalarAsync();
                // A null result means no goods row matched, so no update runs and false is
                // returned.
                if (Val != null)
                {
                    int Batch = (int)Val;
                    if (Batch > 0)
                    {
                        Text = "UPDATE ONEX.BATCH SET SRATEB = @RATEB, SRATEC = @RATEC WHERE ID = @ID;";
                        Command.CommandText = Text;
                        // The @ID parameter is reused with its value switched from the goods ID to
                        // the batch ID. For example, goods 57 with default batch 120 updates batch
                        // 120.
                        Command.Parameters["@ID"].Value = Batch;
                        Command.Parameters.AddWithValue("@RATEB", Whole);
                        Command.Parameters.AddWithValue("@RATEC", Card);
                        await Command.ExecuteNonQueryAsync();
                        Done = true;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure returns false quietly. ImportGoodsAsync does not act on the result.
                Done = false;
            }
            return Done;
        }
    }
}
