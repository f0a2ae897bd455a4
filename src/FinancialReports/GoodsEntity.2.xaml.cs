/*
 * Shows a per-entity summary grid for a goods report and lets the user open one entity's goods
 * from it. The opener assigns Params before the window loads. On load, the header fields are
 * filled from Params, StartGrid defines the columns and binds the grid to the object named "ONEX."
 * plus Params.SQL.MenuReport, and GetEntityAsync runs Params.SQL.FillMenuReport before resetting
 * the grid. GButton_Click copies the selected row's EID and NAME into Params and hands Params to a
 * modal GoodsEntityGoods window.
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
    public partial class GoodsEntity : Window
    {
        /// <summary>
        /// Window_Loaded reads this at once, so it must be assigned before the window is shown.
        /// GButton_Click writes EntityId and EntityName into it before passing it on.
        /// </summary>
        public GDRParams Params;

        public GoodsEntity()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        
        /// <summary>
        /// StartGrid runs before GetEntityAsync so the columns and BrowseData exist by the time the
        /// fill ends and the grid is reset. GetEntityAsync is not awaited: this handler returns
        /// once that method first yields, and errors raised after that point are handled inside
        /// GetEntityAsync rather than by this catch.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                base.Title = Params.ReportName + " - " + Params.Entity;

                TType.Text = Params.Transaction;
                From.OriginalDate = Params.From;
                To.OriginalDate = Params.To;
                LocationName.Text = Params.Location;
                GSA.Text = Params.GSA;

                StartGrid();
                GetEntityAsync();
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
            GEGrid.Focus();
        }

        /// <summary>
        /// Columns are added in display order, and BrowseData is attached and Start called only
        /// after all columns are in place. NAME and EID are the fields GButton_Click later reads
        /// from the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column; 

            Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);                                                  
            Column.DataType = DGridDataType.String;                                      
            Column.Header = "Name";            
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true; 
            GEGrid.Columns.Add(Column);          

            Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Amount";            
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGrid.Columns.Add(Column);          

            Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Discount";            
            Column.Footer = "";
            Column.FieldName = "DPOSTED";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGrid.Columns.Add(Column);          

            Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Taxable";            
            Column.Footer = "";
            Column.FieldName = "TAXABLE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGrid.Columns.Add(Column);

            // Adds one decimal column per configured tax type between Taxable and Net, named "T"
            // plus the tax ID and headed by its ShortName. For example, a tax with ID 3 gives
            // field "T3". With no tax types, Taxable is followed directly by Net.
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes){
                string FieldName = "T" + Tax.ID.ToString();
                Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = Tax.ShortName;
                Column.Footer = "";
                Column.FieldName = FieldName;
                Column.FormatString = Settings.Global.NumberFormat;
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                GEGrid.Columns.Add(Column);
            }
         
            Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Net";            
            Column.Footer = "";
            Column.FieldName = "NET";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal; 
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGrid.Columns.Add(Column);
         
            Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "Margin";            
            Column.Footer = "";
            Column.FieldName = "MARGIN";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGrid.Columns.Add(Column);          

            Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);                                                  
            Column.DataType = DGridDataType.Decimal;              
            Column.Header = "%";            
            Column.Footer = "";
            Column.FieldName = "MPERCENT";
            // This column uses the fixed "F2" format instead of NumberFormat, so 12.5 shows as
            // 12.50.
            Column.FormatString = "F2";
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGrid.Columns.Add(Column);

            // EID is hidden but is the value GButton_Click reads to identify the selected entity.
            Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);                                                  
            Column.DataType = DGridDataType.Integer;              
            Column.Header = "EID";            
            Column.Footer = "";
            Column.FieldName = "EID";            
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGrid.Columns.Add(Column);

            // ID is the hidden primary key of each row. It is kept apart from EID, which is the
            // entity reference.
            Column = new DGridColumn(DGridColumnType.TextBox,GEGrid);                                                  
            Column.DataType = DGridDataType.Integer;              
            Column.Header = "ID";            
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;   
            GEGrid.Columns.Add(Column); 
            
            // The grid browses the same object that FillMenuReport populates in GetEntityAsync.
            GEGrid.BrowseData = new SQLBrowse(GEGrid,ConnectionString.Database,"ONEX." + Params.SQL.MenuReport,null,null);
                              
            GEGrid.Start();                                    
        }

        /// <summary>
        /// Shows the wait indicator and Message while it opens a connection and has FillMenuReport
        /// populate the report data for Params.GoodsDocumentReport. CommandTimeout 0 lifts the
        /// client-side time limit, so a long fill is not cut off. Returns true only when the fill
        /// finished without an exception; any failure is shown to the user and yields false.
        /// </summary>
        public async Task<bool> GetEntityAsync()
        {  
            bool InitSuccess = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("",Connection);
                Command.CommandTimeout = 0;

                await Params.SQL.FillMenuReport(Command,Params.GoodsDocumentReport);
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
                GButton.IsEnabled = true;
            }             
            // Reset and refocus happen on both paths, after the wait state has been cleared.
            GEGrid.Reset();
            PushFocus();
            return InitSuccess;
        }

        /// <summary>
        /// Does nothing but refocus unless the window validates and the grid has a row. A missing
        /// EID or NAME throws DorlenoException with DataReadError, which the catch shows, and no
        /// dialog opens. The (int) and (string) casts throw if the stored values are of other
        /// types, and those errors are shown the same way.
        /// </summary>
        private void GButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == true && GEGrid.HasRows() == true) {
                try {
                    FieldValue fieldValue = GEGrid.GetCurrentFieldValue("EID");
                    if (fieldValue.Present == true) 
                        Params.EntityId = (int)fieldValue.Value;     
                    else 
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    fieldValue = GEGrid.GetCurrentFieldValue("NAME");
                    if (fieldValue.Present == true) 
                        Params.EntityName = (string)fieldValue.Value;     
                    else 
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // ShowDialog blocks until the child closes. The Owner link keeps it above this
                    // window, and focus returns to the grid afterward.
                    GoodsEntityGoods TR = new GoodsEntityGoods();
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
