/*
 * Charts the opening stock value of inventory goods, summed per goods type or per top-level goods
 * group, for the chosen inventory location, where Location 0 stands for all of them. Bar_Click and
 * Pie_Click set ChartType, reset Count and make a fresh chart control the only child of ChartArea.
 * They then call DrawChartAsync, which opens a connection and lets Draw_ChartAsync run the query
 * from GetSql, adding one item per usable row to that child. Afterwards DrawChartAsync draws the
 * chart only if Count is above zero. Location, ChartType, Count and Reader are fields shared by
 * these calls, so the chart control must be in place before the read starts.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Dorleno.Goods
{
	/// <summary>
	/// Interaction logic for GoodsOSVGraphs.xaml
	/// </summary>
	public partial class GoodsOSVGraphs : Window
	{
		// Class Variables
		Int32 Location = 0;
		/// <summary>
		/// Number of rows with a non-null value added to the current chart. Bar_Click and Pie_Click
		/// reset it, and DrawChartAsync tests it to choose between drawing and the no-data message.
		/// </summary>
		Int32 Count = 0;

		// Graph Variables
		SqlDataReader Reader;
		/// <summary>
		/// 'B' means a BarLineChart and 'P' a PieChart. Both async methods cast
		/// ChartArea.Children[0] to the type this names, so it must match the control the click
		/// handler added.
		/// </summary>
		String ChartType = "B";

		public GoodsOSVGraphs()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{

			AddContextMenu();

		}

		void AddContextMenu()
		{

			FontFamilyConverter FC = new FontFamilyConverter();

			ContextMenu Menu = new ContextMenu();

			MenuItem Item = new MenuItem();
			Item.Header = "Select an Inventory Location";
			Item.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
			Item.Tag = "Select";
			Item.Click += Menu_Click;
			Menu.Items.Add(Item);

			Item = new MenuItem();
			Item.Header = "Select All Inventory Locations";
			Item.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
			Item.Tag = "All";
			Item.Click += Menu_Click;
			Menu.Items.Add(Item);

			ChangeLocation.ContextMenu = Menu;

			ChangeLocation.ToolTip = "Select Inventory Location.\nTo display a menu of options right click here.";

		}

		void Menu_Click(object sender, RoutedEventArgs e)
		{

			MenuItem M = (MenuItem)sender;

			if ((String)M.Tag == "Select") { GetLocation(); }
			else
			{

				// The "All" item applies ID 0 with the name "All", which is the same value the
				// Location field starts with.
				ReturnValue R = new ReturnValue();
				R.ID = 0; R.Name = "All";
				ApplyLocation(R);

			}

		}

		void Window_Close(object sender, MouseButtonEventArgs e)
		{

			Close();

		}

		void OK_Click(object sender, RoutedEventArgs e)
		{

			Close();

		}

		void Change_Location(object sender, MouseButtonEventArgs e)
		{

			GetLocation();

		}

		void GetLocation()
		{

			ReturnValue R = new ReturnValue();
			Locations.LocationSelection LocationWindow = new Locations.LocationSelection();
			R.ID = Location;
			LocationWindow.RetParams = R;
			LocationWindow.Owner = this;
			LocationWindow.ShowDialog();
			// R is checked after the dialog closes, so a cancelled selection leaves Location and
			// the label unchanged.
			if (!R.Cancelled)
			{

				ApplyLocation(R);

			}

		}

		void ApplyLocation(ReturnValue R)
		{

			// Only the stored ID and the label change here; the chart keeps its old figures until
			// Bar or Pie is clicked again.
			Location = R.ID;
			LocationName.Text = R.Name;

		}

		public String GetSql()
		{

			String FilterSql = "";
			if (Groups.ID > 0)
			{

				// With Groups.ID 5 this gives (GOODSGROUP = 5 OR GOODSGROUP IN (SELECT ID FROM
				// ONEX.GOODSGROUPCHILDREN(5))), and the type query then ends with WHERE INVENTORY
				// = 'Y' AND followed by that clause. With an ID of 0 or less nothing is appended.
				FilterSql = "(GOODSGROUP = " + Groups.ID + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID + ")))";

			}

			String SqlString = "";
			if (GoodsType.IsChecked == true)
			{

				SqlString = "SELECT GOODSTYPE AS GROUPNAME, " +
					"SUM(ONEX.GETGOODSOBAL(ID, 0, " + Location + ", 'V')) AS OPSTOCK " +
					"FROM ONEX.GOODS WHERE INVENTORY = 'Y'" + (String.IsNullOrEmpty(FilterSql) ? "" : " AND ") + FilterSql + " GROUP BY GOODSTYPE;";

			}
			else 
			{
				
				// Group mode does not use FilterSql. Each inventory item is stored with the group
				// that ONEX.GETTOPGOODSGROUP returns for Groups.ID, items where it returns -1 are
				// left out, and the sums are grouped by that group with its name looked up per
				// group.
				SqlString = "CREATE TABLE #GOODSOSV (ID INT PRIMARY KEY, ITEM CHAR(1), GOODSGROUP INT); " +

				"INSERT INTO #GOODSOSV(ID, ITEM, GOODSGROUP) SELECT ID, ITEM, ONEX.GETTOPGOODSGROUP(" + Groups.ID + ", GOODSGROUP) " +
				"FROM ONEX.GOODS WHERE INVENTORY = 'Y' AND ONEX.GETTOPGOODSGROUP(" + Groups.ID + ", GOODSGROUP) != -1;" +

				" SELECT GOODSGROUP, ONEX.GETGOODSGROUP(GOODSGROUP) AS GROUPNAME, " +
					"SUM(ONEX.GETGOODSOBAL(ID, 0, " + Location + ", 'V')) AS OPSTOCK " +
					"FROM #GOODSOSV GROUP BY GOODSGROUP;";

			}

			return SqlString;

		}

		void Bar_Click(object sender, RoutedEventArgs e)
		{

			ChartType = "B";

			ChartArea.Margin = new Thickness(6.0, 0.0, 0.0, 0.0);
			Count = 0;
			// Clearing and re-adding the chart control drops the items of any earlier draw, so
			// each click starts from an empty chart with Count at 0.
			ChartArea.Children.Clear();
			ChartArea.Children.Add(new Dorleno.BarLineChart((double)XAxis.Amount) { StringFormat = Settings.Global.NumberFormat, SortItems = true });
			DrawChartAsync();

		}

		void Pie_Click(object sender, RoutedEventArgs e)
		{

			ChartType = "P";

			ChartArea.Margin = new Thickness(6.0, 0.0, 0.0, 0.0);
			Count = 0;
			ChartArea.Children.Clear();
			ChartArea.Children.Add(new Dorleno.PieChart() { StringFormat = Settings.Global.NumberFormat, SortItems = true });
			DrawChartAsync();

		}

		public async Task<Boolean> DrawChartAsync()
		{

			WaitBox.StartWait();

			// Both chart buttons stay disabled until the finally block, so no second click can
			// replace the chart control while this read is still adding items to it.
			this.BarChart.IsEnabled = false;
			this.PieChart.IsEnabled = false;

			#region Do SQL Operation to Return Graph Values

			SqlConnection Connection = null;

			try
			{

				Connection = await ConnectionString.GetConnectionAsync();
				await Draw_ChartAsync(Connection);

			}
			catch (Exception Ex) { ExceptionMessage.ShowError(Ex, this.Title); }
			finally
			{

				// Draw_ChartAsync closes and nulls Reader when it finishes normally, so this only
				// closes a reader that was left open because the read threw.
				if (Reader != null) { Reader.Close(); Reader = null; }
				ConnectionString.CloseConnection(Connection);
				this.BarChart.IsEnabled = true;
				this.PieChart.IsEnabled = true;
				WaitBox.StopWait();

			}

			#endregion

			#region Create and Plot Graph

			try
			{

				// Count stays 0 when the query returned no rows or only rows with a null OPSTOCK,
				// and the no-data message is shown instead.
				if (Count > 0)
				{

					String Title = "Opening Stock Value";
					String Details = "Base : " + (GoodsType.IsChecked == true ? "Type of Goods" : "Goods and Service Group");

					if (ChartType == "P")
					{

						PieChart PChart = (PieChart)ChartArea.Children[0];

						PChart.Title = Title;
						PChart.Details = Details;
						PChart.ParentWindow = this;
						PChart.DrawPieChart();

						return true;

					}
					else
					{

						BarLineChart BarChart = (BarLineChart)ChartArea.Children[0];

						BarChart.Title = Title;
						BarChart.Titles = new List<String>(new String[] { "Value" });
						BarChart.ParentWindow = this;
						BarChart.DrawBarLineChart();

						return true;

					}

				}

				MessageBox.Show("No data for display !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);

			}
			catch (Exception Ex) { ExceptionMessage.ShowError(Ex, this.Title); }

			#endregion

			// Every path returns true, and failures are reported through ExceptionMessage rather
			// than through the result.
			return true;

		}

		public async Task<Boolean> Draw_ChartAsync(SqlConnection Connection)
		{

			Reader = await new SqlCommand(GetSql(), Connection).ExecuteReaderAsync();
			while (await Reader.ReadAsync())
			{
				// Rows with a null OPSTOCK are skipped and are not counted.
				if (Reader["OPSTOCK"] != DBNull.Value)
				{

					String Name = (String)Reader["GROUPNAME"];
					Decimal Value = (Decimal)Reader["OPSTOCK"];

					// In group mode an empty group name is shown as "[ Not Grouped ]". In type
					// mode the GOODSTYPE value is passed through Lists.GetGoodsType for display.
					if (GoodsType.IsChecked == false)
					{
						Name = String.IsNullOrEmpty(Name) ? "[ Not Grouped ]" : Name;
					}
					else { Name = Lists.GetGoodsType(Name); }

					if (ChartType == "P")
					{

						((PieChart)ChartArea.Children[0]).GraphItems.Add(new PieChartItem(Name, Value));

					}
					else
					{

						((BarLineChart)ChartArea.Children[0]).GraphItems.Add(new BarChartItem(Name, new List<Decimal>(new Decimal[] { Value })));

					}

					Count++;

				}
			}
			Reader.Close(); Reader = null;

			return true;

		}

	}

}
