/*
 * Lists every goods row from ONEX.GOODS in a grid next to its three selling rates at the current
 * location, and lets a permitted user change those rates in an overlay panel. Window_Loaded builds
 * the grid through StartGrid and only then sets Started, so the group, subgroup and sort handlers
 * do nothing during start-up. Filters live on the grid as named where clauses, GG for the goods
 * group and GF for the free filter, and every change resets the grid. Edit_Click picks the current
 * item, GetDataAsync loads its stored rates and opens the overlay, and Save_Click writes them back
 * and refreshes the row.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data.Common;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    /// Interaction logic for LocationPrice.xaml
    public partial class LocationPrice : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded has finished, so the SelectionChanged and Checked events
        /// raised while the window is being set up don't try to reset a grid that has not been
        /// started.
        /// </summary>
        private bool Started = false;

        public LocationPrice()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        //==================================================================================================
        // Display Data
        //==================================================================================================
        #region ==== Start Up ====

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 'N' selects the Name entry at index 0 and every other value selects Code at index 1;
            // because Started is still false, the SelectionChanged this raises does not reset the
            // grid.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

            try
            {
                // Without the PriceUpdate permission the Edit button is disabled, so the rate
                // overlay can never be opened, but the grid is still built and can be browsed.
                if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate))
                    EditButton.IsEnabled = false;
                
                StartGrid();
            }
            catch (Exception ex)
            {
                // If building or starting the grid throws, the window is marked invalid, and
                // Edit_Click checks IsValid before doing anything.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Both the filter panel and the rate overlay begin hidden; Filter_Click shows the
            // first and GetDataAsync the second.
            Filter.Visibility = Visibility.Hidden;
            LBorder.Visibility = Visibility.Hidden;

            PushFocus();
            // Set last so that only changes made by the user after loading run the filter and sort
            // handlers.
            Started = true;
        }

        /// <summary>
        /// Disables the whole window and shows the wait message while rates load; GetDataAsync
        /// calls StopWait from its finally block, so the window is re-enabled even when the load
        /// fails.
        /// </summary>
        private void StartWait()
        {
            this.IsEnabled = false;

            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Message.Visibility = Visibility.Hidden;
            Wait.StopWait();

            this.IsEnabled = true;
        }

        /// <summary>
        /// Adds the columns in display order and then starts the grid; columns with a Function take
        /// their value from that SQL expression, while the hidden columns carry the ID, group, unit
        /// and related fields used by filtering and editing.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn NameCol = new (DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME"
            };

            // Exactly one of Name and Code becomes the initial sort column, following
            // Settings.GoodsSort being 'N' or 'C'.
            if (Settings.GoodsSort == "N")
                NameCol.IsSortColumn = true;

            NameCol.FillGrid = true; 
            LOPGrid.Columns.Add(NameCol);

            DGridColumn CodeCol = new (DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE",              
            };

            if (Settings.GoodsSort == "C")
                CodeCol.IsSortColumn = true;

            LOPGrid.Columns.Add(CodeCol);
 
            // The type letter maps to an icon key: 'G' gives Goods, 'S' gives Service, and any
            // other value, NULL included, falls to the ELSE branch and gives None.
            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.IconBox, LOPGrid)
            {
                Header = "T",
                Footer = "",
                ToolTip = "Goods or Service",
                FieldName = "ICON",
                Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON",
                HorizontalContentAlignment = HorizontalAlignment.Center
            });

            // Flags are stored as strings and only an exact "Y" shows as ticked, so null, "N" or
            // any other value reads as unchecked; the serial and inventory columns below use the
            // same test.
            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.CheckBox, LOPGrid)
            {
                Header = "B",
                ToolTip = "Use Batches",
                Footer = "",
                FieldName = "BATCH",
                GetBool = (string? Item) => { return Item == "Y"; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            });

            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.CheckBox, LOPGrid)
            {
                Header = "S",
                ToolTip = "Serial Numbered",
                Footer = "",
                FieldName = "ITEM",
                GetBool = (string? Item) => { return Item == "Y"; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            });

            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.String,
                Header = "HSN",
                ToolTip = "HSN or SAC",
                Footer = "",
                FieldName = "HSNNAME",
                Function = "ONEX.GETHSN(HSN) AS HSNNAME"
            });

            // The header is the configured tax-system name rather than a fixed label.
            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.Global.TaxSystem,
                Footer = "",
                FieldName = "TNAME",
                HorizontalContentAlignment = HorizontalAlignment.Right,
                Function = "ONEX.GETGOODSMAINTAX (MAINTAX)"
            });

            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.CheckBox, LOPGrid)
            {
                Header = "I",
                ToolTip = "Included in\nInventory Value",
                Footer = "",
                FieldName = "INVENTORY",
                GetBool = (string? Item) => { return Item == "Y"; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            });

            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            { 
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNITNAME",
                Function = "ONEX.GETUNIT (UNIT, 'U')"
            });

            // SRATEA is the item's base price, shown bold in the highlight colour so it stands
            // apart from the location rates that follow; like them, a zero is turned into null by
            // CoerceRate.
            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            { 
                DataType = DGridDataType.Decimal,
                Header = "Price",
                ToolTip = "Base Price : " + Settings.SellingRates.SaleRateA,
                Footer = "",
                FieldName = "SRATEA",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                DGridColumnProperties = new DGridCellProperties()
                { 
                    IsBold = true,
                    Foreground = Settings.Global.HighlightTextBoxBrush
                },
                CoerceDecimal = new DGridCoerceDecimal(CoerceRate)
            });

            DGridColumn Rate = new (DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = Settings.SellingRates.SaleRateA,
                Footer = "",
                FieldName = "RATEA",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(CoerceRate),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            // Each location rate calls ONEX.GETLOCPRICE with the location, the row's ID and a rate
            // letter, A, B or C; Settings.Location is written into the SQL text here, so the
            // columns stay tied to the location current when the grid was built.
            Rate.Function = "ONEX.GETLOCPRICE(" + Settings.Location.ToString() + ", ID, 'A') AS RATEA";
            LOPGrid.Columns.Add(Rate);

            Rate = new (DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = Settings.SellingRates.SaleRateB,
                Footer = "",
                FieldName = "RATEB",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(CoerceRate),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            Rate.Function = "ONEX.GETLOCPRICE(" + Settings.Location.ToString() + ", ID, 'B') AS RATEB"; 
            LOPGrid.Columns.Add(Rate);

            Rate = new (DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = Settings.SellingRates.SaleRateC,
                Footer = "",
                FieldName = "RATEC",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = new DGridCoerceDecimal(CoerceRate),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            Rate.Function = "ONEX.GETLOCPRICE(" + Settings.Location.ToString() + ", ID, 'C') AS RATEC"; 
            LOPGrid.Columns.Add(Rate);
 
            // The primary key that identifies rows; Edit_Click reads it to choose the item whose
            // prices are edited.
            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            });

            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "GID",
                Footer = "",
                FieldName = "GOODSGROUP",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            });

            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "UNIT",
                Footer = "",
                FieldName = "UNIT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            });

            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "PCT",
                Footer = "",                
                FieldName = "PRICETABLE",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            });

            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            { 
                DataType = DGridDataType.String,
                Header = "Type",
                Footer = "",
                FieldName = "TYPE",
                Hidden = true
            });

            LOPGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, LOPGrid)
            { 
                DataType = DGridDataType.String,
                Header = "Div",
                Footer = "",
                FieldName = "DIVISION",
                Function = "ONEX.GETUNIT (UNIT, 'D')",
                Hidden = true
            });

            // The browse source, the key handler and all columns are set before Start is called.
            LOPGrid.BrowseData = new SQLBrowse(LOPGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
            LOPGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            LOPGrid.Start();
        }

        /// <summary>
        /// Marks a zero rate as null and leaves every other value unchanged: 0 sets IsNull to true,
        /// while 12.50 stays 12.50 with IsNull untouched.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == decimal.Zero)
                IsNull = true;
        }

        /// <summary>
        /// F2 toggles the sort combo between Name and Code, and the SelectionChanged that follows
        /// runs Sort_Changed, which resorts and resets the grid; only F2 returns true, every other
        /// key is reported as unhandled.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;

            DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];

            if (Key == Key.F2) // Sort Order
            {
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                Handled = true;
            }

            return Handled;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        #endregion

        //==================================================================================================
        // Filters and Sort Order Change
        //==================================================================================================
        #region ==== Filters and Sort Order Change ====

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Rebuilds the GG clause from the selected group: group 7 with Sub Groups ticked gives
        /// (GOODSGROUP = 7 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7))), unticked
        /// gives GOODSGROUP = 7, and an ID of 0 or less removes the clause so all groups show.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                if (Groups.ID > 0)
                {
                    string GGWhere = "GOODSGROUP = " + Groups.ID.ToString();

                    if (SubGroup.IsChecked == true)
                        GGWhere = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";

                    LOPGrid.AddWhere("GG", GGWhere);

                }
                else
                    LOPGrid.RemoveWhere("GG", true);

                // The grid reloads after every change, including when the clause was removed.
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

        /// <summary>
        /// The free filter is kept as its own GF clause, separate from the GG group clause, so
        /// changing one leaves the other in place; a null or empty filter removes GF.
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string? SQLWhere = Filter.GetFilter();

            if (string.IsNullOrEmpty(SQLWhere))
                LOPGrid.RemoveWhere("GF", true);
            else
                LOPGrid.AddWhere("GF", SQLWhere);

            LOPGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Index 0 sorts by NAME and any other index by CODE; ignored until Started so the
        /// selection made in Window_Loaded does not reset the grid early.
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

        #endregion

        //==================================================================================================
        // Close Window
        //==================================================================================================
        #region ==== Close Window ====

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Called after each action so keyboard focus returns to the grid, where ProcessKey handles
        /// F2.
        /// </summary>
        public void PushFocus()
        {
            LOPGrid.Focus();
        }

        #endregion

        //==================================================================================================
        // Create and Update Location Prices
        //==================================================================================================
        #region ==== Create and Update Location Prices ====

        private int Goods = 0;
        /// <summary>
        /// Goods holds the ID and GoodsName the name of the item being edited; Edit_Click sets
        /// both, GetDataAsync and Save_Click read Goods, and the caption and save message use
        /// GoodsName.
        /// </summary>
        private string GoodsName = "";

        /// <summary>
        /// Does nothing on an invalid window or an empty grid; errors from reading the row are
        /// shown here, while GetDataAsync shows its own.
        /// </summary>
        private async void Edit_Click(object sender, RoutedEventArgs e)
        { 
            if (this.IsValid() && LOPGrid.HasRows())
            {
                try
                {
                    // Cleared first so a failed read leaves no earlier item's ID or name behind.
                    Goods = 0;
                    GoodsName = "";

                    FieldValue Value = LOPGrid.GetCurrentFieldValue("ID");

                    // A missing ID or NAME on the current row is raised as a read error, which is
                    // shown and leaves the overlay closed.
                    if (Value.Present)
                        Goods = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = LOPGrid.GetCurrentFieldValue("NAME");

                    if (Value.Present)
                        GoodsName = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    await GetDataAsync();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Loads the item's saved rates at the current location into the three boxes and, on
        /// success, opens the overlay with the grid disabled behind it; returns false when the
        /// query fails, in which case the overlay stays hidden and focus goes back to the grid.
        /// </summary>
        public async Task<bool> GetDataAsync()
        {
            bool Result = false;
            SqlConnection? Connection = null;

            try
            {
                StartWait();

                // Reset before the query so an item with no ONEX.LOCPRICE row opens with all three
                // rates at zero instead of the previous item's values.
                RateA.OriginalAmount = decimal.Zero;
                RateB.OriginalAmount = decimal.Zero;
                RateC.OriginalAmount = decimal.Zero;

                Connection = await ConnectionString.GetConnectionAsync();

                string SQLCommand = "SELECT * FROM ONEX.LOCPRICE WHERE LOCATION = @LOCATION AND GOODS = @GOODS";

                // A CommandTimeout of 0 lets the query wait without a time limit.
                SqlCommand Command = new (SQLCommand, Connection)
                {
                    CommandTimeout = 0
                };

                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Command.Parameters.AddWithValue("@GOODS", Goods);

                SqlDataAdapter Adapter = new (Command);
                System.Data.DataTable Data = await AsyncSQL.GetTable(Adapter);

                // Only exactly one matching row fills the boxes; zero rows, or more than one,
                // leave the zeros set above.
                if (Data.Rows.Count == 1)
                {
                    RateA.OriginalAmount = (decimal)Data.Rows[0]["SRATEA"];
                    RateB.OriginalAmount = (decimal)Data.Rows[0]["SRATEB"];
                    RateC.OriginalAmount = (decimal)Data.Rows[0]["SRATEC"];
                }

                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs on both success and failure, so the connection is closed and the window
                // re-enabled before the overlay or the grid takes focus.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            if (Result)
            {
                MCaption.Text = "Location : " + Settings.Global.LocationName + "\nItem : " + GoodsName;
                
                LBorder.Visibility = Visibility.Visible;
                // Disabling GridPanel blocks the grid and its buttons while the overlay is open;
                // ReturnToMain enables it again.
                GridPanel.IsEnabled = false;

                RateA.Focus();
            }
            else
                PushFocus();

            return Result;
        }

        /// <summary>
        /// Closes the overlay without saving; the rate boxes keep their values until the next
        /// GetDataAsync resets them.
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
        /// Saves the three rates for the current location and Goods through ONEX.SAVELOCATIONPRICE,
        /// passing the operator and session as well, in one synchronous call; on failure the error
        /// is shown and the overlay stays open so the user can try again or cancel.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Saved = false;
            SqlConnection? Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                string SQLCommand = "EXEC ONEX.SAVELOCATIONPRICE @OPERATOR, @SESSION, @LOCATION, @GOODS, @SRATEA, @SRATEB, @SRATEC;";
                SqlCommand Command = new (SQLCommand, Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Command.Parameters.AddWithValue("@GOODS", Goods);
                Command.Parameters.AddWithValue("@SRATEA", RateA.Amount);
                Command.Parameters.AddWithValue("@SRATEB", RateB.Amount);
                Command.Parameters.AddWithValue("@SRATEC", RateC.Amount);

                Command.ExecuteNonQuery();
                Saved = true;
            }
            catch (Exception ex)
            {
                Saved = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (Saved)
            {
                AlertBox.MessageBoxEx(GoodsName + "\nSaved Location Prices !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);

                LBorder.Visibility = Visibility.Hidden;
                GridPanel.IsEnabled = true;

                // Refreshes the grid at its current position so the edited row shows the new
                // location rates, then closes the overlay and returns focus to the grid.
                LOPGrid.RepositionRefresh();
                ReturnToMain();
            }
        }

        #endregion
    }
}
