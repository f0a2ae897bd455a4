/*
 * Shows a stock-ageing report in a WPF window as a grid with one row per item: opening stock,
 * quantity and value in age bands, and closing stock. The caller sets info, table, sdate and rdate
 * before the window loads. Window_Loaded puts info into the Info text block and calls StartGrid,
 * which builds the columns and binds the grid to a database table named from table. Closing,
 * whether by the close gesture or the Exit button, asks for confirmation first. Declining the
 * exit, or an error during loading, returns focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorleno.OtherReports
{
	public partial class StockAgeCol : Window
	{
		public StockAgeCol()
		{
 			InitializeComponent();

			// Runs after InitializeComponent, so it works on a window whose XAML content has
			// already been built.
			CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Text shown in the Info element when the window loads; setting it after loading does not
        /// update the display.
        /// </summary>
        public string		info			= "";
		/// <summary>
		/// Name appended to the "ONEX." prefix to form the source the grid browses, so a value of
		/// "AGE1" gives "ONEX.AGE1".
		/// </summary>
		public string		table			= "";
        /// <summary>
        /// Closing date, used only as the tooltip on the two closing-stock columns; if it is never
        /// set it keeps DateTime's default value.
        /// </summary>
        public DateTime		rdate;
        /// <summary>
        /// Opening date, used only as the tooltip on the two opening-stock columns; StartGrid reads
        /// it at load time, so it must be set before the window is shown.
        /// </summary>
        public DateTime		sdate;
        
        #region Window Events

        void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Both steps share one handler, so a failure while setting Info.Text means StartGrid
			// never runs.
			try
			{
				Info.Text 			= info;
				StartGrid();
			}
			catch(Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}
			// Runs after both success and failure, so the grid receives focus even when an error
			// was shown.
			PushFocus();
		}

		/// <summary>
		/// Shares ConfirmClosing with the Exit button, so both ways of leaving ask the same
		/// question.
		/// </summary>
		void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ConfirmClosing();
		}

		void Exit_Click(object sender, RoutedEventArgs e)
		{
			ConfirmClosing();
		}
		
		public void ConfirmClosing()
		{
			// Only a Yes answer closes the window; any other result leaves it open.
			if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", 
				MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				this.Close();
                // Returning here skips PushFocus, so the code does not try to focus a grid in a
                // window that has just closed.
                return;
			}
			PushFocus();
		}
		public void PushFocus()
		{
			AgeColGrid.Focus();
		}
		#endregion

		public void StartGrid()
		{
			DGridColumn c;
			
			AgeColGrid.ColumnOrder =   "ABCDFHJLNP";
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.String;
			c.Header 					= "Name";
			c.Footer 					= "";
			c.FieldName 				= "NAME";
			// A GoodsSort of "N" makes Name the sort column and "C" makes Code the sort column;
			// any other value marks neither of them here.
			if (Settings.GoodsSort == "N")
			{
				c.IsSortColumn 			= true;
			}
			// Name is the only column given FillGrid.
			c.FillGrid					= true;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.String;
			c.Header 					= "Code";
			c.Footer 					= "";
			c.FieldName 				= "CODE";
			if (Settings.GoodsSort == "C")
			{
				c.IsSortColumn			= true;
			}
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.String;
			c.Header 					= "Unit";
			c.Footer					= "";
			c.FieldName					= "UNIT";
			AgeColGrid.Columns.Add(c);
			
			// The opening pair shows sdate in the global date format as its tooltip. Quantity
			// columns use QuantityFormat and value columns use NumberFormat, and every decimal
			// column shares Utility.CoerceDecimal and right alignment.
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "Op.Stock";
			c.ToolTip					= sdate.ToString(Settings.Global.DateFormatString);
			c.Footer 					= "";
			c.FieldName 				= "OQUANTITY";
			c.FormatString				= Settings.Global.QuantityFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "Op.Value";
			c.ToolTip					= sdate.ToString(Settings.Global.DateFormatString);
			c.Footer 					= "";
			c.FieldName 				= "OAMOUNT";
			c.FormatString				= Settings.Global.NumberFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			// Age bands come in pairs: a Q-prefixed quantity field followed by an A-prefixed value
			// field. Their tooltips read under 30, 30 to 60, 60 to 90, 90 to 120, and 120 days or
			// more.
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "30 Stock";
			c.ToolTip					= "< 30 days";
			c.Footer 					= "";
			c.FieldName 				= "Q30";
			c.FormatString				= Settings.Global.QuantityFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "30 Value";
			c.ToolTip					= "< 30 days";
			c.Footer 					= "";
			c.FieldName 				= "A30";
			c.FormatString				= Settings.Global.NumberFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "60 Stock";
			c.ToolTip					= "30 - 60 days";
			c.Footer 					= "";
			c.FieldName 				= "Q60";
			c.FormatString				= Settings.Global.QuantityFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "60 Value";
			c.ToolTip					= "30 - 60 days";
			c.Footer 					= "";
			c.FieldName 				= "A60";
			c.FormatString				= Settings.Global.NumberFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "90 Stock";
			c.ToolTip					= "60 - 90 days";
			c.Footer 					= "";
			c.FieldName 				= "Q90";
			c.FormatString				= Settings.Global.QuantityFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "90 Value";
			c.ToolTip					= "60 - 90 days";
			c.Footer 					= "";
			c.FieldName 				= "A90";
			c.FormatString				= Settings.Global.NumberFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "120 Stock";
			c.ToolTip					= "90 - 120 days";
			c.Footer 					= "";
			c.FieldName 				= "Q120";
			c.FormatString				= Settings.Global.QuantityFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "120 Value";
			c.ToolTip					= "90 - 120 days";
			c.Footer 					= "";
			c.FieldName 				= "A120";
			c.FormatString				= Settings.Global.NumberFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			// This pair repeats the headers of the 90 to 120 pair. Only the ">= 120 days" tooltip
			// and the QABOVE and AABOVE fields tell them apart.
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "120 Stock";
			c.ToolTip					= ">= 120 days";
			c.Footer 					= "";
			c.FieldName 				= "QABOVE";
			c.FormatString				= Settings.Global.QuantityFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "120 Value";
			c.ToolTip					= ">= 120 days";
			c.Footer 					= "";
			c.FieldName 				= "AABOVE";
			c.FormatString				= Settings.Global.NumberFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			// The closing pair uses rdate for its tooltip, in the same date format as the opening
			// pair.
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "Cl.Stock";
			c.ToolTip					= rdate.ToString(Settings.Global.DateFormatString);
			c.Footer 					= "";
			c.FieldName 				= "CQUANTITY";
			c.FormatString				= Settings.Global.QuantityFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Decimal;
			c.Header 					= "Cl.Value";
			c.ToolTip					= rdate.ToString(Settings.Global.DateFormatString);
			c.Footer 					= "";
			c.FieldName 				= "CAMOUNT";
			c.FormatString				= Settings.Global.NumberFormat;
			c.CoerceDecimal 			= (DGridCoerceDecimal)Utility.CoerceDecimal;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			// An integer ID column that is marked as the primary key and hidden, so it is never
			// displayed.
			c = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
			c.DataType 					= DGridDataType.Integer;
			c.Header 					= "ID";
			c.Footer 					= "";
			c.FieldName 				= "ID";
			c.IsPrimaryKey 				= true;
			c.Hidden 					= true;
			c.HorizontalContentAlignment= HorizontalAlignment.Right;
			AgeColGrid.Columns.Add(c);
			
			// Set after every column has been added. The SQLBrowse receives the grid, the database
			// from ConnectionString and the "ONEX."-prefixed table name, with its last two
			// arguments left null.
			AgeColGrid.BrowseData 		= new SQLBrowse(AgeColGrid, ConnectionString.Database, "ONEX." + this.table, null, null);

			// Called last, once the columns and BrowseData are in place.
			AgeColGrid.Start();
		}
	}
}
