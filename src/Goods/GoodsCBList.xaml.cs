/*
 * Shows goods in a grid whose opening quantity, opening value and current quantity columns are SQL
 * expressions built from the current Location, so choosing another location resets those columns
 * rather than the grid itself. StartGrid defines the columns and the data source once, at load.
 * Group, subgroup and criteria choices become keyed WHERE conditions on the grid, and the sort
 * combo box switches the sort column. The Started flag stops control events raised during loading
 * from resetting the grid too early. The opening-value total comes from a separate scalar SUM
 * query built from the same group and criteria rules, and the Batches button passes the current
 * row to the batch balance window.
 */
using System;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Data.SqlClient;
using PdfSharpCore.Drawing;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Pdf;
using Excel = Microsoft.Office.Interop.Excel;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsCBList.xaml
    /// </summary>
    public partial class GoodsCBList : Window
    {
        /// <summary>
        /// Set only at the end of Window_Loaded. SetFilter and Sort_Changed do nothing while it is
        /// false, so events raised while the window is still being set up are ignored.
        /// </summary>
        private bool Started = false;

        /// <summary>
        /// Location ID used as the third argument of every balance function call. Menu_Click sets
        /// it to 0 with the name "All".
        /// </summary>
        public int Location = 0;

        public GoodsCBList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A GoodsSort of "N" selects Name (index 0); any other value selects Code. Setting the
            // index raises Sort_Changed, but Started is still false here, so no reset happens
            // before the grid exists.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

            try
            {
                // If building the grid fails, the window is marked with Invalidate and the error
                // is shown. Loading still goes on to add the menu and set Started.
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            AddContextMenu();
            
            Started = true;
            PushFocus();
        }

        private void AddContextMenu()
        {
            // MenuItem.FontFamily needs a FontFamily object, so the font name held as a string in
            // CommonProperties is converted for each item.
            FontFamilyConverter FamilyConverter = new FontFamilyConverter();
            ContextMenu ContextM = new ContextMenu();

            MenuItem MenuItem1 = new MenuItem();
            MenuItem1.Header = "Select a Location";
            MenuItem1.FontFamily = (FontFamily)FamilyConverter.ConvertFromString(CommonProperties.FontFamily);
            // Menu_Click uses the Tag, not the header text, to tell the two items apart. Any tag
            // other than "Select" is handled as "All".
            MenuItem1.Tag = "Select";
            MenuItem1.Click += new RoutedEventHandler(Menu_Click);
            ContextM.Items.Add(MenuItem1);

            MenuItem1 = new MenuItem();
            MenuItem1.Header = "Select All Locations";
            MenuItem1.FontFamily = (FontFamily)FamilyConverter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem1.Tag = "All";
            MenuItem1.Click += new RoutedEventHandler(Menu_Click);
            ContextM.Items.Add(MenuItem1);

            ChangeLocation.ContextMenu = ContextM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            string Tag = (string)((MenuItem)sender).Tag;

            if (Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                // Builds the result by hand instead of opening a dialog. ID 0 with the name "All"
                // goes through the same ApplyLocation path as a chosen location.
                ReturnValue RetVal = new ReturnValue();

                RetVal.ID = 0;
                RetVal.Name = "All";

                ApplyLocation(RetVal);
                PushFocus();
            }
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            ReturnValue RetVal = new ReturnValue();
            Locations.LocationSelection GL = new Locations.LocationSelection();

            // Passing the current Location in lets the dialog start from the location already in
            // use. The same object carries the chosen ID, the name and the Cancelled flag back.
            RetVal.ID = Location;
            GL.RetParams = RetVal;
            GL.Owner = this;
            GL.ShowDialog();

            if (RetVal.Cancelled == false)
            {
                ApplyLocation(RetVal);
            }

            PushFocus();
        }

        /// <summary>
        /// Called with both a dialog result and the hand-built "All" value.
        /// </summary>
        private void ApplyLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            // The balance columns kept GetOQ, GetOV and GetCQ as FunctionDelegate. Those methods
            // read Location each time they run, so their SQL can be rebuilt for the new value.
            // Location must therefore be assigned before this call.
            GoodsGrid.ResetColumnFields();
        }

        public void StartGrid()
        {
            // Each column maps a grid field to a column of ONEX.GOODS or to the SQL expression in
            // Function. The order of Add calls is the left-to-right column order.
            DGridColumn DGColumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DGColumn.DataType = DGridDataType.String;
            DGColumn.Header = "Name";
            DGColumn.Footer = "";
            DGColumn.FieldName = "NAME";
            
            // Only the column that matches GoodsSort is marked for sorting, which agrees with the
            // index chosen in Window_Loaded.
            if (Settings.GoodsSort == "N")
            {
                DGColumn.IsSortColumn = true;
            }

            DGColumn.FillGrid = true;
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            DGColumn.Header = "B";
            DGColumn.ToolTip = "Use Batches";
            DGColumn.Footer = "";
            DGColumn.FieldName = "BATCH";
            // The check box shows ticked only for the exact string "Y". "N", other text and null
            // all show unticked.
            DGColumn.GetBool = new DGridGetBool((string Value) => 
                {
                    if (Value == "Y")
                    {
                        return true;
                    }
                    return false;
                });
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            DGColumn.Header = "S";
            DGColumn.ToolTip = "Serial Numbered";
            DGColumn.Footer = "";
            DGColumn.FieldName = "ITEM";
            DGColumn.GetBool = new DGridGetBool((string Value) => 
                {
                    if (Value == "Y")
                    {
                        return true;
                    }
                    return false;
                });
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DGColumn.DataType = DGridDataType.String;
            DGColumn.Header = "Code";
            DGColumn.Footer = "";
            DGColumn.FieldName = "CODE";
            
            if (Settings.GoodsSort == "C")
            {
                DGColumn.IsSortColumn = true;
            }

            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.IconBox, GoodsGrid);
            DGColumn.Header = "T";
            DGColumn.Footer = "";
            DGColumn.ToolTip = "Goods or Service";
            DGColumn.FieldName = "ICON";
            // Maps the TYPE letter to an icon name: 'G' becomes Goods, 'S' becomes Service and
            // anything else becomes None.
            DGColumn.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DGColumn.DataType = DGridDataType.String;
            // The header text comes from the global tax system setting, not from a fixed label.
            DGColumn.Header = Settings.Global.TaxSystem;
            DGColumn.Footer = "";
            DGColumn.FieldName = "TNAME";
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            DGColumn.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DGColumn.DataType = DGridDataType.String;
            DGColumn.Header = "Unit";
            DGColumn.Footer = "";
            DGColumn.FieldName = "UNITNAME";
            DGColumn.Function = "ONEX.GETUNIT (UNIT, 'U')";
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            DGColumn.Header = "I";
            DGColumn.ToolTip = "Included in\nInventory Value";
            DGColumn.Footer = "";
            DGColumn.FieldName = "INVENTORY";
            DGColumn.GetBool = new DGridGetBool((string Value) => 
                {
                    if (Value == "Y")
                    {
                        return true;
                    }
                    return false;
                });
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DGColumn.DataType = DGridDataType.Decimal;
            DGColumn.Header = "Opening";
            DGColumn.ToolTip = "Opening Quantity";
            DGColumn.Footer = "";
            DGColumn.FieldName = "OQUANTITY";
            DGColumn.Width = 108;
            DGColumn.FormatString = Settings.Global.QuantityFormat;
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            // Function holds the SQL for the Location at start-up. FunctionDelegate keeps the
            // method so the text can be made again after Location changes.
            DGColumn.Function = GetOQ();
            DGColumn.FunctionDelegate = GetOQ;
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DGColumn.DataType = DGridDataType.Decimal;
            DGColumn.Header = "Value";
            DGColumn.ToolTip = "Opening Value";
            DGColumn.Footer = "";
            DGColumn.FieldName = "OVALUE";
            DGColumn.Width = 108;
            DGColumn.FormatString = Settings.Global.NumberFormat;
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            DGColumn.Function = GetOV();
            DGColumn.FunctionDelegate = GetOV;
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DGColumn.DataType = DGridDataType.Decimal;
            DGColumn.Header = "Current";
            DGColumn.ToolTip = "Current Quantity";
            DGColumn.Footer = "";
            DGColumn.FieldName = "CQUANTITY";
            DGColumn.Width = 108;
            DGColumn.FormatString = Settings.Global.QuantityFormat;
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            DGColumn.Function = GetCQ();
            DGColumn.FunctionDelegate = GetCQ;
            GoodsGrid.Columns.Add(DGColumn);

            // Hidden columns still load UNIT and ID, which Batch_Click reads from the current row.
            // ID is also the grid's primary key.
            DGColumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DGColumn.DataType = DGridDataType.Integer;
            DGColumn.Header = "UNIT";
            DGColumn.Footer = "";
            DGColumn.FieldName = "UNIT";
            DGColumn.Hidden = true;
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(DGColumn);

            DGColumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DGColumn.DataType = DGridDataType.Integer;
            DGColumn.Header = "ID";
            DGColumn.Footer = "";
            DGColumn.FieldName = "ID";
            DGColumn.IsPrimaryKey = true;
            DGColumn.Hidden = true;
            DGColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(DGColumn);

            // Rows come from ONEX.GOODS in the configured database. The paint and key handlers
            // must be set before Start so they apply from the first draw.
            GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid, ConnectionString.Database, "ONEX.GOODS");
            GoodsGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            GoodsGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            GoodsGrid.Start();
        }

        public string GetOQ()
        {
            // For Location 3 this gives "ONEX.GETGOODSOBAL(ID, 0, 3, 'Q')", and GetOV gives the
            // same call with 'V'. The number is written straight into the SQL text.
            return "ONEX.GETGOODSOBAL(ID, 0, " + Location.ToString() + ", 'Q')";
        }

        public string GetOV()
        {
            return "ONEX.GETGOODSOBAL(ID, 0, " + Location.ToString() + ", 'V')";
        }

        public string GetCQ()
        {
            return "ONEX.GETGOODSCBAL(ID, 0, " + Location.ToString() + ")";
        }

        /// <summary>
        /// F2 flips the sort between Name and Code. Changing SelectedIndex raises Sort_Changed,
        /// which does the actual re-sort. Returning true tells the grid the key is handled; any
        /// other key is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool PressHandled = false;

        
            if (Key == Key.F2)
            {
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                PressHandled = true;
            }

            return PressHandled;
        }

        /// <summary>
        /// Runs after every grid paint, so the Batches button follows the current row. It is
        /// enabled only when that row's BATCH field is "Y" and disabled when there are no rows.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (GoodsGrid.HasRows() == true)
            {
                try
                {
                    FieldValue FV = GoodsGrid.GetCurrentFieldValue("BATCH");

                    if (FV.Present == true)
                    {
                        if ((string)FV.Value == "Y")
                        {
                            BButton.IsEnabled = true;
                        }
                        else
                        {
                            BButton.IsEnabled = false;
                        }
                    }
                    else
                    {
                        // A missing BATCH field is reported as a read error. The catch below then
                        // marks the window invalid.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            else
            {
                BButton.IsEnabled = false;
            }
        }
        
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Group conditions are stored under the key "GG" and criteria under "GF", so either can be
        /// replaced or removed without touching the other. Group ID 0 or lower means no group
        /// filter.
        /// </summary>
        public void SetFilter()
        {
            if (Started == true)
            {
                if (Groups.ID > 0)
                {
                    string Value = GetFilterString();

                    GoodsGrid.AddWhere("GG", Value);
                }
                else
                {
                    GoodsGrid.RemoveWhere("GG");
                }

                GoodsGrid.Reset();
                PushFocus();
            }
        }

        private string GetFilterString()
        {
            // For group 5 this gives "GOODSGROUP = 5". With subgroups ticked it gives "(GOODSGROUP
            // = 5 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5)))". The outer
            // brackets keep the OR together when GetCommandText joins another condition with AND.
            string Filter = "GOODSGROUP = " + Groups.ID.ToString();

            if (SubGroup.IsChecked == true)
            {
                Filter = "(GOODSGROUP = " + Groups.ID.ToString() + 
                    " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
            }

            return Filter;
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
        /// Builds the total query from Groups and Filter directly, not from the grid's stored
        /// conditions, using the same opening-value expression as the Value column. With a group
        /// and criteria the result is "SELECT SUM(...) FROM ONEX.GOODS WHERE &lt;group&gt; AND
        /// &lt;criteria&gt;".
        /// </summary>
        private string GetCommandText()
        {
            string CommandText = "SELECT SUM(" + GetOV() + ") FROM ONEX.GOODS";

            if (Groups.ID > 0)
            {
                CommandText = CommandText + " WHERE " + GetFilterString();
            }

            string CriteriaText = Filter.GetFilter();

            if (string.IsNullOrEmpty(CriteriaText) == false)
            {
                // The criteria take WHERE only when no group condition has already opened the
                // clause.
                CommandText = CommandText + ((Groups.ID > 0) ? " AND " : " WHERE ") + CriteriaText;
            }

            return CommandText;
        }

        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string Value = Filter.GetFilter();

            if (string.IsNullOrEmpty(Value) == true)
            {
                // An empty criteria string clears the "GF" condition instead of adding an empty
                // one.
                GoodsGrid.RemoveWhere("GF");
            }
            else
            {
                GoodsGrid.AddWhere("GF", Value);
            }

            GoodsGrid.Reset();
            PushFocus();
        }

        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started == true)
            {
                if (SortOrder.SelectedIndex == 0)
                {
                    GoodsGrid.SetSortColumn("NAME");
                }
                else
                {
                    GoodsGrid.SetSortColumn("CODE");
                }

                GoodsGrid.Reset();
                PushFocus();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            GoodsGrid.Focus();
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless IsValid is true and the grid has rows. Focus is always returned
            // to the grid afterwards.
            if (this.IsValid() == true && GoodsGrid.HasRows() == true)
            {
                try
                {
                    GoodsOpeningBalance OB = new GoodsOpeningBalance();
                    FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");

                    if (FV.Present == true)
                    {
                        // ID and UNIT are cast directly to int, and NAME and UNITNAME to string. A
                        // missing field throws a read error, so the batch window never opens with
                        // partly filled parameters.
                        OB.GoodsId = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = GoodsGrid.GetCurrentFieldValue("NAME");

                    if (FV.Present == true)
                    {
                        OB.Goods = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = GoodsGrid.GetCurrentFieldValue("UNITNAME");

                    if (FV.Present == true)
                    {
                        OB.Unit = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = GoodsGrid.GetCurrentFieldValue("UNIT");

                    if (FV.Present == true)
                    {
                        OB.UnitId = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The location is passed as it now stands, so 0 with the name "All" is passed
                    // too.
                    OB.LocationId = Location;
                    OB.Location = LocationName.Text;

                    BatchOCList BOB = new BatchOCList();
                    
                    BOB.Params = OB;
                    BOB.Owner = this;
                    BOB.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            PushFocus();
        }

        public async Task<bool> GetTotalsAsync()
        {
            // The wait icon shows while the query runs and is always stopped in finally. Errors
            // are shown to the user and never passed on, so the method returns true whether or not
            // the total was updated.
            WaitBox.StartWait();

            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
            
                await Get_TotalsAsync(Connection);
            }

            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, this.Title);
            }

            finally
            {
                // Connection is still null here if GetConnectionAsync threw.
                ConnectionString.CloseConnection(Connection);
                WaitBox.StopWait();
            }
        
            return true;
        }

        public async Task<bool> Get_TotalsAsync(SqlConnection Connection)
        {
            using SqlCommand Command = new SqlCommand(GetCommandText(), Connection);

            object Result = await Command.ExecuteScalarAsync();

            // SUM gives NULL when no rows match, which arrives as DBNull and is shown as 0. Any
            // other result is unboxed as decimal, for example 1250.5 shown with NumberFormat.
            decimal Total = (Result != DBNull.Value) ? (decimal)Result : 0;
            
            this.Total.Text = "Total Value : " + Total.ToString(Settings.Global.NumberFormat);

            // The update time is set only after a successful total, so it shows when the displayed
            // total was last calculated.
            Updated.Text = Utility.GetUpdatedTime();
            
            return true;
        }

        private void Graph_Click(object sender, RoutedEventArgs e)
        {
            GoodsOSVGraphs GOSVG = new GoodsOSVGraphs();

            GOSVG.Owner = this;
            GOSVG.ShowDialog();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Called without await, so the click returns at once while the total loads. Errors are
            // handled inside GetTotalsAsync.
            GetTotalsAsync();
        }
    }
}
