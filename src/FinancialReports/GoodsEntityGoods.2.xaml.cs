/*
 * Lists the goods behind the entity chosen in GoodsEntity and lets the user open one item's
 * transactions. Params arrives from the opener carrying EntityId and EntityName. On load, the
 * window takes its minimum width, title and header from Params, StartGrid builds the columns and
 * binds the grid to "ONEX." plus Params.SQL.MenuGoods, and GetEntityGoodsAsync fills that object
 * through Params.SQL.FillReport, filtered to the chosen entity. Transaction_Click writes the
 * selected row's GOODS and NAME into Params and passes it to a modal GDTransactions window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks; 
using System.Windows.Controls;
using Microsoft.Win32;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Controls.Primitives;
using Microsoft.Data.SqlClient;
using PdfSharpCore;


namespace Dorleno.FinancialReports
{
    public partial class GoodsEntityGoods : Window
    {
        /// <summary>
        /// Must be set before the window loads, including EntityId and EntityName. EntityId feeds
        /// the fill filter and EntityName the title. Transaction_Click adds Goods and GoodsName
        /// before passing Params on.
        /// </summary>
        public GDRParams Params;

        public GoodsEntityGoods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        
        /// <summary>
        /// The columns are built before the fill starts so the grid is ready when
        /// GetEntityGoodsAsync resets it. That call is not awaited, so its failures are reported
        /// inside it rather than by this catch.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                base.MinWidth = Params.MinWidth;
                base.Title = Params.ReportName + " - " + Params.Entity + " - " + Params.EntityName;

                TType.Text = Params.Transaction;
                From.OriginalDate = Params.From;
                To.OriginalDate = Params.To;
                LocationName.Text = Params.Location;
                GSA.Text = Params.GSA;

                StartGrid();
                GetEntityGoodsAsync();
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, base.Title); 
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            GEGGrid.Focus();
        }

        /// <summary>
        /// Fills the goods data for one entity. The filter is the text returned by GetTableORField
        /// for GoodsDocumentReport with "F", then " = ", then EntityId. For example, a returned
        /// name COL and EntityId 42 give "COL = 42". CommandTimeout 0 removes the client-side time
        /// limit. Returns true only when FillReport completes without an exception; any error is
        /// shown and yields false.
        /// </summary>
        public async Task<bool> GetEntityGoodsAsync()
        {  
            bool InitSuccess = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("",Connection);
                Command.CommandTimeout = 0;

                await Params.SQL.FillReport(Command,Params.SQL.MenuGoods,Params.SQL.GetTableORField(Params.GoodsDocumentReport,"F") + " = " + Params.EntityId.ToString());
                InitSuccess = true;
            }
            catch (Exception ex) {
                InitSuccess = false;
                ExceptionMessage.ShowError(ex, base.Title); 
            }
            finally {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TButton.IsEnabled = true;
            }             
            // The grid is reset and focused whether or not the fill succeeded.
            GEGGrid.Reset();
            PushFocus();
            return InitSuccess;
        }

        /// <summary>
        /// Columns are added in display order before BrowseData is attached and Start is called.
        /// GOODS and NAME are the fields Transaction_Click reads back.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column; 

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.String;                                      
            Column.Header = "Name";            
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Settings.GoodsSort chooses the sort column: "N" sorts by Name and "C" by Code. Any
            // other value marks neither column as the sort column.
            if (Settings.GoodsSort == "N")  Column.IsSortColumn = true;  
            Column.FillGrid = true;             
            GEGGrid.Columns.Add(Column);             

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.String;                                     
            Column.Header = "Unit";            
            Column.Footer = "";
            Column.FieldName = "UNITNAME"; 
            // Function supplies a SQL select expression whose alias equals FieldName. UNITNAME is
            // computed by ONEX.GETUNIT from UNIT with 'U', not read as a stored column.
            Column.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            GEGGrid.Columns.Add(Column); 

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.String;                                     
            Column.Header = "Code";            
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.GoodsSort == "C")  Column.IsSortColumn = true; 
            GEGGrid.Columns.Add(Column); 

            Column = new DGridColumn(DGridColumnType.IconBox,GEGGrid);  
            Column.Header = "T";            
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON"; 
            // The CASE maps TYPE 'G' to 'Goods' and 'S' to 'Service'. Any other value, including
            // NULL, maps to 'None', and the IconBox column displays from these strings.
            Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GEGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Quantity";            
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            // Quantity and Free use QuantityFormat, while the money columns below use
            // NumberFormat.
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGGrid.Columns.Add(Column);          

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Free";            
            Column.Footer = "";
            Column.FieldName = "FREE";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGGrid.Columns.Add(Column);          

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Amount";            
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGGrid.Columns.Add(Column);          

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Discount";            
            Column.Footer = "";
            Column.FieldName = "DPOSTED";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGGrid.Columns.Add(Column);          

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Taxable";            
            Column.Footer = "";
            Column.FieldName = "TAXABLE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGGrid.Columns.Add(Column);
         
            // The header is the tax system name from settings. TNAME is text computed by
            // ONEX.GETGOODSMAINTAX from MAINTAX, right-aligned like the numeric columns.
            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.String;
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            GEGGrid.Columns.Add(Column); 

            // Adds one decimal column per tax type after the main-tax name column, with the field
            // named "T" plus the tax ID, so ID 3 becomes "T3". The fill must produce matching
            // fields for these columns to show values.
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes){
                string FieldName = "T" + Tax.ID.ToString();
                Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = Tax.ShortName;
                Column.Footer = "";
                Column.FieldName = FieldName;
                Column.FormatString = Settings.Global.NumberFormat;
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                GEGGrid.Columns.Add(Column);
            }
         
            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Net";            
            Column.Footer = "";
            Column.FieldName = "NET";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal; 
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGGrid.Columns.Add(Column);
         
            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Margin";            
            Column.Footer = "";
            Column.FieldName = "MARGIN";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGGrid.Columns.Add(Column);          

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "%";            
            Column.Footer = "";
            Column.FieldName = "MPERCENT";
            // Fixed two decimals, so 7.456 displays as 7.46.
            Column.FormatString = "F2";
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGGrid.Columns.Add(Column);          

            // Hidden goods reference, headed GID but stored as GOODS. Transaction_Click reads it
            // to choose the item for GDTransactions.
            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Integer;              
            Column.Header = "GID";            
            Column.Footer = "";
            Column.FieldName = "GOODS";            
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox,GEGGrid);                                                  
            Column.DataType = DGridDataType.Integer;              
            Column.Header = "ID";            
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGGrid.Columns.Add(Column); 
            
            // The browsed object is the same MenuGoods name passed to FillReport, so the grid
            // reads what that fill produced.
            GEGGrid.BrowseData = new SQLBrowse(GEGGrid,ConnectionString.Database,"ONEX." + Params.SQL.MenuGoods,null,null);
                              
            GEGGrid.Start();                                      
        }

        /// <summary>
        /// Acts only when the window validates and the grid has a current row; otherwise it just
        /// refocuses the grid. If GOODS or NAME is absent, DorlenoException with DataReadError is
        /// raised, shown by the catch, and GDTransactions is not opened. The casts need an int and
        /// a string respectively. After the modal dialog closes, or after an error, focus returns
        /// to the grid.
        /// </summary>
        private void Transaction_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == true && GEGGrid.HasRows() == true) {
                try {
                    FieldValue fieldValue = GEGGrid.GetCurrentFieldValue("GOODS");
                    if (fieldValue.Present == true) 
                        Params.Goods = (int)fieldValue.Value;     
                    else 
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    fieldValue = GEGGrid.GetCurrentFieldValue("NAME");
                    if (fieldValue.Present == true) 
                        Params.GoodsName = (string)fieldValue.Value;     
                    else 
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    GDTransactions TR = new GDTransactions();
                    TR.Params = Params;
                    TR.Owner = this;  
                    TR.ShowDialog();                       
                }
                catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, base.Title); 
                }
            }
            this.PushFocus();
        }
    }
}
