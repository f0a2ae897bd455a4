/*
 * Lists goods in a browsing grid together with their selling rates for the current location, and
 * lets a user with price-update permission edit three location rates for one item. Window_Loaded
 * builds the columns through StartGrid and only then sets Started, so group, subgroup and sort
 * handlers do nothing until the grid exists. Group and free-text filters are kept as named where
 * clauses, "GG" and "GF", and the grid is reset after each change. Edit_Click stores the current
 * row's ID and NAME in Goods and GoodsName, GetDataAsync loads that item's existing rates into the
 * edit panel LBorder, and Save_Click sends the entered rates to a stored procedure, refreshes the
 * grid and returns to the list.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class LocationPrice : Window
    {
        /// <summary>
        /// Goods and GoodsName describe the row chosen by Edit_Click; Save_Click and the
        /// saved-message text reuse them, so they must stay unchanged while the edit panel is open.
        /// </summary>
        private int Goods = 0;
        private string GoodsName = "";
        /// <summary>
        /// Stays false until Window_Loaded finishes. Setting SortOrder.SelectedIndex during loading
        /// can raise Sort_Changed, and this flag keeps that handler and SetFilter from resetting a
        /// grid that has not been started.
        /// </summary>
        private bool Started = false;

        public LocationPrice()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 means name order and is chosen only when the stored setting is "N". Any
            // other value, such as "C", selects index 1, which is code order.
            SortOrder.SelectedIndex = Settings.GoodsSort != "N" ? 1 : 0;

            try
            {
                // Without the PriceUpdate right only the Edit button is disabled; the grid still
                // loads and can be browsed.
                if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate))
                    EditButton.IsEnabled = false;

                StartGrid();
            }
            catch (Exception Ex)
            {
                // A failure while building the grid is reported under the window title, and the
                // rest of the loading steps still run.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }

            // The filter panel and the edit panel both start hidden. Filter_Click shows the
            // filter, and a successful GetDataAsync shows LBorder.
            Filter.Visibility = Visibility.Hidden;
            LBorder.Visibility = Visibility.Hidden;

            PushFocus();

            Started = true;
        }

        /// <summary>
        /// Disables the whole window and shows the Message overlay. Every call needs a matching
        /// StopWait, which GetDataAsync guarantees by calling it in its finally block.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Message.Visibility = Visibility.Hidden;
            Wait.StopWait();
            IsEnabled = true;
        }

        /// <summary>
        /// Each column's FieldName is the result column the grid reads. Where Function is set, the
        /// browse query gets an SQL expression for that column instead of a plain field, for
        /// example a lookup of the unit name or the tax name.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            if (Settings.GoodsSort == "N") Column.IsSortColumn = true;
            Column.FillGrid = true;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.GoodsSort == "C") Column.IsSortColumn = true;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.IconBox, LOPGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            // Maps the stored TYPE code to an icon name: 'G' becomes Goods, 'S' becomes Service,
            // and any other value becomes None.
            Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, LOPGrid);
            Column.Header = "B";
            Column.ToolTip = "Use Batches";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            Column.GetBool = b => b == "Y" ? true : false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, LOPGrid);
            Column.Header = "S";
            Column.ToolTip = "Serial Numbered";
            Column.Footer = "";
            Column.FieldName = "ITEM";
            Column.GetBool = b => b == "Y" ? true : false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "HSN";
            Column.ToolTip = "HSN or SAC";
            Column.Footer = "";
            Column.FieldName = "HSNNAME";
            Column.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, LOPGrid);
            Column.Header = "I";
            Column.ToolTip = "Included in\nInventory Value";
            Column.Footer = "";
            Column.FieldName = "INVENTORY";
            Column.GetBool = b => b == "Y" ? true : false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNITNAME";
            Column.Function = "ONEX.GETUNIT (UNIT, 'U')";
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Price";
            // The bold Price column is the goods table's own SRATEA value. Its tooltip pairs it
            // with the name of the first rate, so it can be compared with the location rate A
            // column next to it.
            Column.ToolTip = string.Concat("Base Price : ", Settings.SellingRates.SaleRateA);
            Column.Footer = "";
            Column.FieldName = "SRATEA";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.DGridColumnProperties = new DGridCellProperties();
            Column.DGridColumnProperties.IsBold = true;
            Column.DGridColumnProperties.Foreground = Settings.Global.HighlightTextBoxBrush;
            // CoerceRate makes a zero price show as an empty cell rather than as 0.
            Column.CoerceDecimal = CoerceRate;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = Settings.SellingRates.SaleRateA;
            Column.Footer = "";
            Column.FieldName = "RATEA";
            Column.FormatString = Settings.Global.NumberFormat;
            // The location is written into the SQL text as its ToString value, and each rate
            // column passes the row ID and a letter. For location 3 this column produces
            // "ONEX.GETLOCPRICE(3, ID, 'A') AS RATEA", and the next two columns use 'B' and 'C'.
            Column.Function = string.Concat("ONEX.GETLOCPRICE(", Settings.Location.ToString(), ", ID, 'A') AS RATEA");
            Column.CoerceDecimal = CoerceRate;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = Settings.SellingRates.SaleRateB;
            Column.Footer = "";
            Column.FieldName = "RATEB";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.Function = string.Concat("ONEX.GETLOCPRICE(", Settings.Location.ToString(), ", ID, 'B') AS RATEB");
            Column.CoerceDecimal = CoerceRate;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = Settings.SellingRates.SaleRateC;
            Column.Footer = "";
            Column.FieldName = "RATEC";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.Function = string.Concat("ONEX.GETLOCPRICE(", Settings.Location.ToString(), ", ID, 'C') AS RATEC");
            Column.CoerceDecimal = CoerceRate;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // This hidden key is what Edit_Click reads through GetCurrentFieldValue("ID") and
            // casts to int, so the column must stay an integer.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LOPGrid.Columns.Add(Column);

            // This hidden column loads the group of each row. SetFilter's "GG" where clause
            // filters on the same GOODSGROUP field.
            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            Column.FieldName = "GOODSGROUP";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "UNIT";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "PCT";
            Column.Footer = "";
            Column.FieldName = "PRICETABLE";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.Footer = "";
            Column.FieldName = "TYPE";
            Column.Hidden = true;
            LOPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LOPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Div";
            Column.Footer = "";
            Column.FieldName = "DIVISION";
            Column.Function = "ONEX.GETUNIT (UNIT, 'D')";
            Column.Hidden = true;
            LOPGrid.Columns.Add(Column);

            // The rows come from ONEX.GOODS. ProcessKey is attached before Start so that F2 is
            // handled from the moment the grid is running.
            LOPGrid.BrowseData = new SQLBrowse(LOPGrid, ConnectionString.Database, "ONEX.GOODS");
            LOPGrid.ProcessKey = ProcessKey;
            LOPGrid.Start();
        }


        /// <summary>
        /// Marks a rate of exactly zero as null so the cell is left blank. For example, 0.00 is
        /// shown blank, while 12.50 passes through unchanged.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == Decimal.Zero)
                IsNull = true;
        }

        /// <summary>
        /// F2 flips SortOrder between index 0 and index 1, which raises Sort_Changed and re-sorts
        /// the grid. Only F2 returns true; every other key returns false, meaning this method does
        /// not handle it.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Result = false;
            DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];

            if (Key == System.Windows.Input.Key.F2)
            {
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                Result = true;
            }

            return Result;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Does nothing before Started. A Groups.ID above 0 sets the "GG" clause to that group.
        /// With SubGroup checked, the clause also covers the group's children. For group 7 that
        /// gives "(GOODSGROUP = 7 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7)))".
        /// An ID of 0 or less removes the clause, and Reset then reloads the rows.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                if (Groups.ID > 0)
                {
                    string where = "GOODSGROUP = " + Groups.ID.ToString();
                    if (SubGroup.IsChecked == true)
                        where = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                    LOPGrid.AddWhere("GG", where);
                }
                else
                {
                    LOPGrid.RemoveWhere("GG", true);
                }

                LOPGrid.Reset();
                PushFocus();
            }
        }

        private void Subgroup_Checked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void Subgroup_Unchecked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            // Empty filter text removes the "GF" clause and any other text replaces it. The group
            // clause "GG" is left as it is.
            String str = Filter.GetFilter();
            if (String.IsNullOrEmpty(str))
                LOPGrid.RemoveWhere("GF", true);
            else
                LOPGrid.AddWhere("GF", str);
            LOPGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Index 0 sorts by NAME and index 1 sorts by CODE, matching the choice made in
        /// Window_Loaded and the F2 toggle.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (SortOrder.SelectedIndex == 0)
                    LOPGrid.SetSortColumn("NAME");
                else
                    LOPGrid.SetSortColumn("CODE");
                LOPGrid.Reset();
                PushFocus();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            LOPGrid.Focus();
        }

        /// <summary>
        /// Goods and GoodsName are cleared first so that a failed read cannot leave the previous
        /// row's item in place. A missing ID or NAME raises DataReadError, which is shown in the
        /// catch. GetDataAsync reports its own errors.
        /// </summary>
        private async void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (LOPGrid.HasRows())
                {
                    try
                    {
                        Goods = 0;
                        GoodsName = "";

                        FieldValue Value;
                        Value = LOPGrid.GetCurrentFieldValue("ID");
                        if (!Value.Present)
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        Goods = (int)Value.Value;

                        Value = LOPGrid.GetCurrentFieldValue("NAME");
                        if (!Value.Present)
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        GoodsName = (string)Value.Value;

                        await GetDataAsync();
                    }
                    catch(Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }

            PushFocus();
        }
        /// <summary>
        /// Returns true even when the item has no LOCPRICE row, because the three rates are first
        /// reset to zero and the item then opens with zeros. The connection is closed and the wait
        /// overlay removed in finally, whether the load succeeds or fails. On success the caption
        /// is set, LBorder is shown, GridPanel is disabled so the list cannot change under the
        /// edit, and RateA receives focus.
        /// </summary>
        public async Task<Boolean> GetDataAsync()
        {
            bool Result = false;
            SqlConnection Con = null;
            try
            {
                StartWait();

                RateA.OriginalAmount = Decimal.Zero;
                RateB.OriginalAmount = Decimal.Zero;
                RateC.OriginalAmount = Decimal.Zero;

                Con = await ConnectionString.GetConnectionAsync();

                string str = "SELECT * FROM ONEX.LOCPRICE WHERE LOCATION = @LOCATION AND GOODS = @GOODS";
                SqlCommand Cmd = new SqlCommand(str, Con);
                Cmd.Parameters.AddWithValue("@LOCATION", Dorleno.Settings.Location);
                Cmd.Parameters.AddWithValue("@GOODS", Goods);
                // A CommandTimeout of 0 lets the query run with no time limit.
                Cmd.CommandTimeout = 0;
                DataTable Tab = await AsyncSQL.GetTable(new SqlDataAdapter(Cmd));
                // Values are copied only when exactly one row comes back; zero rows or several
                // rows leave the zeros in place. A DBNull rate would make the decimal cast throw,
                // and that is caught below.
                if (Tab.Rows.Count == 1)
                {
                    RateA.OriginalAmount = (decimal)Tab.Rows[0]["SRATEA"];
                    RateB.OriginalAmount = (decimal)Tab.Rows[0]["SRATEB"];
                    RateC.OriginalAmount = (decimal)Tab.Rows[0]["SRATEC"];
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
                StopWait();
            }

            if (Result)
            {
                MCaption.Text = "Location : " + Settings.Global.LocationName + "\nItem : " + GoodsName;
                LBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
                RateA.Focus();
            }
            else
            {
                PushFocus();
            }

            return Result;
        }

        /// <summary>
        /// Re-enables the list, hides the edit panel and returns focus to the grid. Both Cancel and
        /// a successful save end here.
        /// </summary>
        private void ReturnToMain()
        {
            GridPanel.IsEnabled = true;
            LBorder.Visibility = Visibility.Hidden;

            PushFocus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Sends the operator, session, location, Goods and the three entered Amount values to
        /// SAVELOCATIONPRICE in a single synchronous call. If it fails, the error is shown and the
        /// edit panel stays open so the user can try again or cancel. On success the user is told,
        /// the grid is refreshed in place to show the new rates, and the window returns to the
        /// list.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Result = false;
            SqlConnection Con = null;
            try
            {
                Con = ConnectionString.GetConnection();

                string str = "EXEC ONEX.SAVELOCATIONPRICE @OPERATOR, @SESSION, @LOCATION, @GOODS, @SRATEA, @SRATEB, @SRATEC;";
                SqlCommand Cmd = new SqlCommand(str, Con);
                Cmd.Parameters.AddWithValue("@OPERATOR", Dorleno.Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Dorleno.Settings.Session);
                Cmd.Parameters.AddWithValue("@LOCATION", Dorleno.Settings.Location);
                Cmd.Parameters.AddWithValue("@GOODS", Goods);
                Cmd.Parameters.AddWithValue("@SRATEA", RateA.Amount);
                Cmd.Parameters.AddWithValue("@SRATEB", RateB.Amount);
                Cmd.Parameters.AddWithValue("@SRATEC", RateC.Amount);
                Cmd.ExecuteNonQuery();
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
            }

            if (Result)
            {
                AlertBox.MessageBoxEx(GoodsName + "\nSaved Location Prices !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
                LBorder.Visibility = Visibility.Hidden;
                GridPanel.IsEnabled = true;
                LOPGrid.RepositionRefresh();

                ReturnToMain();
            }
        }
    }
}
