using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using Dorleno.PropertySystem;
using Dorleno.Locations;

namespace Dorleno.OtherReports
{
    public partial class SerialNumbers : Window
    {
        #region Constructor 

        /// <summary>
        /// Started stays false until Window_Loaded has run, so InStock clicks during loading do not
        /// rebuild the filters.
        /// </summary>
        private bool Started;
        /// <summary>
        /// Location 0 means all locations. A positive value limits the in-stock column, the
        /// in-stock filter and the stock count to that location.
        /// </summary>
        public int Location = Settings.Location;

        public SerialNumbers()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region Control Events

        /// <summary>
        /// Columns must exist before SetFilters adds WHERE clauses and resets the grid, so this
        /// order matters.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddContextMenu();
                StartGrid();
                SetFilters();
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            // This is set outside the try, so later clicks still work after a load error has
            // invalidated the window.
            Started = true;
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        public void PushFocus()
        {
            ItemStockGrid.Focus();
        }
        
        #region Location Selection

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The dialog writes its result into the ReturnValue passed as RetParams. ID is set first
        /// so the dialog starts from the current location.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue Return = new ReturnValue();
            LocationSelection cd = new LocationSelection();
            Return.ID = Location;
            cd.RetParams = Return;
            cd.Owner = this;
            cd.ShowDialog();
            if (!Return.Cancelled)
            {
                SetLocation(Return);
            }
        }

        /// <summary>
        /// Every location change rebuilds the filters, the in-stock column expression and the stock
        /// count.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            SetFilters();
        }


        private void AddContextMenu()
        {
            FontFamilyConverter FC = new FontFamilyConverter();
            ContextMenu MB = new ContextMenu();
            MenuItem MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += Menu_Click;
            MB.Items.Add(MI);
            MI = new MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "All";
            MI.Click += Menu_Click;
            MB.Items.Add(MI);
            ChangeLocation.ContextMenu = MB;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        /// <summary>
        /// Any item whose Tag is not "Select" is treated as "All". ID 0 removes the location
        /// restriction.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
                return;
            }
            ReturnValue Return = new ReturnValue();
            Return.ID = 0;
            Return.Name = "All";
            SetLocation(Return);
        }
        
        #endregion 
        
        #endregion 

        #region Grid

        /// <summary>
        /// Columns appear in the order they are added. The hidden ID column is the primary key that
        /// Properties and Transactions read from the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Item";
            Col.Footer = "";
            Col.FieldName = "GNAME";
            // Function supplies a computed select expression. Its alias must match FieldName
            // GNAME.
            Col.Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME";
            Col.FillGrid = true;
            ItemStockGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            // Settings.UnitSort picks the sort column: "N" picks Name and "C" picks Serial Number.
            // Any other value marks neither.
            if(Settings.UnitSort == "N") Col.IsSortColumn = true;
            ItemStockGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Serial Number";
            Col.Footer = "";
            Col.FieldName = "CODE";
            if(Settings.UnitSort == "C") Col.IsSortColumn = true;
            ItemStockGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, ItemStockGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "S";
            Col.Footer = "";
            Col.ToolTip = "In Stock";
            Col.FieldName = "INSTOCK";
            // Function gives the starting expression. FunctionDelegate lets ResetColumnFields
            // rebuild it after Location changes.
            Col.Function = GetStock();
            Col.FunctionDelegate = GetStock;
            // Any value other than "Y", including an empty string, shows as unchecked.
            Col.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            ItemStockGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Expiry";
            Col.ToolTip = "Date of Expiry";
            Col.Footer = "";
            Col.FieldName = "EXPDATE";
            // Month-year formats drop the day. Other settings use the country date format.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    Col.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    Col.FormatString = "yyyy-MM";
                    break;
                default: 
                    Col.FormatString = Settings.Country.DateFormat;
                    break;
            }
            ItemStockGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "M. Date";
            Col.ToolTip = "Date of Manufacture";
            Col.Footer = "";
            Col.FieldName = "MANDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    Col.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    Col.FormatString = "yyyy-MM";
                    break;
                default: 
                    Col.FormatString = Settings.Country.DateFormat;
                    break;
            }
            ItemStockGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ItemStockGrid.Columns.Add(Col);

            ItemStockGrid.BrowseData = new SQLBrowse(ItemStockGrid, ConnectionString.Database, "ONEX.ITEM", null, null);
            ItemStockGrid.Start();
        }

        /// <summary>
        /// With Location 5 this gives "IIF(STOCK = 1 AND LOCATION = 5, 'Y', 'N') AS INSTOCK". With
        /// Location 0 an item in stock at any location shows Y.
        /// </summary>
        public string GetStock()
        {
            return "IIF(STOCK = 1" + (Location > 0 ? " AND LOCATION = " + Location.ToString() : "") + ", 'Y', 'N') AS INSTOCK";
        }

        #endregion 

        #region Filters 

        private void InStock_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started)
                SetFilters();
        }

        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            SetFilters();
        }

        /// <summary>
        /// Filters are registered under the keys GOODS and INSTOCK. RemoveWhere drops a key when
        /// its filter is off. A Goods.ID of 0 means no goods filter.
        /// </summary>
        private void SetFilters()
        {
            string Where = "";
            if (Goods.ID > 0)
            {
                Where = "GOODS = " + Goods.ID.ToString();
                ItemStockGrid.AddWhere("GOODS", Where);
            }
            else
            {
                ItemStockGrid.RemoveWhere("GOODS", true);
            }

            // The checkbox has three states: null shows all items, true shows only STOCK = 1 and
            // false shows only STOCK = 0. Location narrows this filter only when a state is set.
            if (InStock.IsChecked != null)
            {
                Where = InStock.IsChecked.Value ? "STOCK = 1" : "STOCK = 0";
                Where += Location > 0 ? " AND LOCATION = " + Location.ToString() : "";
                ItemStockGrid.AddWhere("INSTOCK", Where);
            }
            else
            {
                ItemStockGrid.RemoveWhere("INSTOCK", true);
            }
            // Column fields must be refreshed before Reset so the INSTOCK expression uses the
            // current Location when the grid reloads.
            ItemStockGrid.ResetColumnFields();
            GetBalance();
            ItemStockGrid.Reset();
            PushFocus();
        }


        /// <summary>
        /// The count ignores the InStock checkbox. It always counts STOCK = 1 for the current goods
        /// and location.
        /// </summary>
        public void GetBalance()
        {
            string Value = "Current Stock [ " + LocationName.Text + " ] : ";
            SqlConnection Connection = null;
            try
            {
                int Quantity = 0;
                Connection = ConnectionString.GetConnection();
                Quantity = (int)new SqlCommand("SELECT COUNT(*) FROM ONEX.ITEM WHERE STOCK = 1" + (Goods.ID > 0 ? " AND GOODS = " + Goods.ID.ToString() : "") + (Location > 0 ? " AND LOCATION = " + Location.ToString() : ""), Connection).ExecuteScalar();
                Value += Quantity.ToString();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // The label is written even when the query fails. It then shows the prefix without
                // a number.
                ConnectionString.CloseConnection(Connection);
                Stock.Text = Value;
            }
        }

        #endregion 

        #region Calls 

        #region Properties 

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && ItemStockGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    string Code = "";
                    // Both ID and CODE must be present. A missing field raises a data-read error,
                    // which is shown to the user.
                    FieldValue Field = ItemStockGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                        ID = (int)Field.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Field = ItemStockGrid.GetCurrentFieldValue("CODE");
                    if (Field.Present)
                        Code = (string)Field.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Goods.ID can be 0 here when no goods filter is set.
                    PropertyParams P = new PropertyParams(Code, "U", ID, Goods.ID, 0);
                    GetProperty Prop = new GetProperty();
                    Prop.IOParams = P;
                    Prop.Owner = this;
                    Prop.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        #endregion 

        #region SNO Transactions

        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && ItemStockGrid.HasRows())
            {
                // When the ID field is missing, nothing opens and no message is shown.
                FieldValue Field = ItemStockGrid.GetCurrentFieldValue("ID");
                if (Field.Present)
                {
                    try
                    {
                        SNOTransactions SNOW = new SNOTransactions();
                        SNOW.SNOId = (int)Field.Value;
                        SNOW.Owner = this;
                        SNOW.ShowDialog();
                    }
                    catch (Exception E)
                    {
                        ExceptionMessage.ShowError(E, "Serial Number");
                    }

                }
            }
            PushFocus();
        }
        #endregion 

        #endregion 
    }
}
