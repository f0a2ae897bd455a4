/*
 * Lists goods in a grid with their online flag and lets the user set that flag to "Y" or "N" for
 * the current row or in bulk. StartGrid defines the columns and binds the grid to ONEX.GOODS. The
 * group, sub-group and free filter controls add or remove keyed WHERE clauses on the grid, and the
 * sort box switches the sort between name and code. A single change runs ONEX.ONLINEGOODS with the
 * row's hidden ID. A bulk change builds an UPDATE whose WHERE part GetSql rebuilds from the same
 * group and filter controls, and runs it through ONEX.EXECUTESQL after the user confirms.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
	public partial class GoodsOnline : Window
	{

		/// <summary>
		/// Set at the end of Window_Loaded even when StartGrid throws. Until then SetFilter and
		/// Sort_Changed return without touching the grid.
		/// </summary>
		Boolean Started;

		public GoodsOnline()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{

			// Index 0 means sort by name and 1 means sort by code, matching the IsSortColumn
			// choice StartGrid makes from the same setting.
			SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

			try { StartGrid(); }
			catch (Exception Ex) 
			{ 
				WinExtension.Invalidate(this);
				ExceptionMessage.ShowError(Ex, this.Title);
			}
			Started = true;
			PushFocus();

		}

		public void StartGrid()
		{

			// In the unit, HSN and icon columns, Function holds a SQL expression aliased to the
			// column's FieldName instead of a plain column name.
			DGridColumn C = new DGridColumn(DGridColumnType.TextBox, GoodsOLGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Name";
			C.Footer = "";
			C.FieldName = "NAME";
			if (Settings.GoodsSort == "N") { C.IsSortColumn = true; }
			C.FillGrid = true;
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.CheckBox, GoodsOLGrid);
			C.Header = "O"; 
			C.ToolTip = "Available Online";
			C.Footer = "";
			C.FieldName = "ONLINE";
			// Checkbox columns show a stored "Y" as checked and any other value, including "N", as
			// unchecked.
			C.GetBool = delegate(string StringBool) { return StringBool == "Y" ? true : false; };
			C.HorizontalContentAlignment = HorizontalAlignment.Center;
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GoodsOLGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Unit";
			C.Footer = "";
			C.FieldName = "UNITNAME";
			C.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GoodsOLGrid);
			C.DataType = DGridDataType.String;
			C.Header = "HSN";
			C.ToolTip = "HSN or SAC";
			C.Footer = "";
			C.FieldName = "HSNNAME";
			C.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.CheckBox, GoodsOLGrid);
			C.Header = "B"; 
			C.ToolTip = "Maintain Batches";
			C.Footer = "";
			C.FieldName = "BATCH";
			C.GetBool = delegate(string StringBool) { return StringBool == "Y" ? true : false; };
			C.HorizontalContentAlignment = HorizontalAlignment.Center;
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.CheckBox, GoodsOLGrid);
			C.Header = "U"; 
			C.ToolTip = "Maintain Serial Numbers";
			C.Footer = "";
			C.FieldName = "ITEM"; 
			C.GetBool = delegate(string StringBool) { return StringBool == "Y" ? true : false; };
			C.HorizontalContentAlignment = HorizontalAlignment.Center;
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GoodsOLGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Code";
			C.Footer = "";
			C.FieldName = "CODE";
			if (Settings.GoodsSort == "C") { C.IsSortColumn = true; }
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.IconBox, GoodsOLGrid);
			C.Header = "T";
			C.Footer = "";
			C.ToolTip = "Goods or Service";
			C.FieldName = "ICON";
			// TYPE 'G' gives 'Goods', 'S' gives 'Service' and any other value gives 'None'.
			C.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
			C.HorizontalContentAlignment = HorizontalAlignment.Center;
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GoodsOLGrid);
			C.DataType = DGridDataType.String;
			C.Header = Settings.Global.TaxSystem;
			C.Footer = "";
			C.FieldName = "TNAME";
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			C.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GoodsOLGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Category";
			C.Footer = "";
			C.FieldName = "GNAME";
			C.Function = "ONEX.GETGOODSGROUP (GOODSGROUP)";
			this.GoodsOLGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GoodsOLGrid);
			C.DataType = DGridDataType.Integer;
			C.Header = "ID";
			C.Footer = "";
			C.FieldName = "ID";
			// SelectSingle reads this hidden key column with GetCurrentFieldValue to find the
			// goods row to change.
			C.IsPrimaryKey = true;
			C.Hidden = true;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			this.GoodsOLGrid.Columns.Add(C);

			GoodsOLGrid.BrowseData = new SQLBrowse(GoodsOLGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
			GoodsOLGrid.ProcessKey = ProcessKey;
			GoodsOLGrid.Start();

		}

		public Boolean ProcessKey(DGrid Grid, Key Key)
		{

			Boolean Processed = false;

			// F2 is the only key reported as processed. It flips SortOrder between index 0 and 1,
			// which chooses between the name and code sort columns.
			if (Key == Key.F2)
			{

				SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0) ? 1 : 0; Processed = true;

			}

			return Processed;

		}

		void Window_Close(object sender, MouseButtonEventArgs e)
		{

			Close();

		}

		void Group_Changed(object sender, RoutedEventArgs e)
		{

			SetFilter();

		}

		public void SetFilter()
		{

			if (Started)
			{

				// The group clause is kept under the key "GG", apart from the free filter's "GF",
				// so either can be replaced or removed without touching the other. With ID 4 and
				// sub-groups checked the clause becomes (GOODSGROUP = 4 OR GOODSGROUP IN (SELECT
				// ID FROM ONEX.GOODSGROUPCHILDREN(4))). With an ID of 0 or less the clause is
				// removed.
				if (Groups.ID > 0)
				{

					String FilterSt = "GOODSGROUP = " + Groups.ID;

					if (SubGroup.IsChecked == true)
					{
						FilterSt = "(GOODSGROUP = " + Groups.ID + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID + ")))";
					}

					this.GoodsOLGrid.AddWhere("GG", FilterSt);

				} else { this.GoodsOLGrid.RemoveWhere("GG", true); }
				// Reset is called after every clause change, and focus then goes back to the grid.
				this.GoodsOLGrid.Reset();
				PushFocus();

			}

		}

		void Subgroup_Checked(object sender, RoutedEventArgs e)
		{

			SetFilter();

		}

		void Subgroup_Unchecked(object sender, RoutedEventArgs e)
		{

			SetFilter();

		}

		void Filter_Click(object sender, MouseButtonEventArgs e)
		{

			Filter.Visibility = Visibility.Visible;

		}

		void SetFilter_SetFilter(object sender, RoutedEventArgs e)
		{

			String FilterSt = Filter.GetFilter();
			// An empty filter string removes the "GF" clause; any other string replaces it.
			if (String.IsNullOrEmpty(FilterSt))
			{

				this.GoodsOLGrid.RemoveWhere("GF", true); 

			} else { this.GoodsOLGrid.AddWhere("GF", FilterSt); }

			this.GoodsOLGrid.Reset();
			PushFocus();

		}

		void Sort_Changed(object sender, SelectionChangedEventArgs e)
		{

			if (Started)
			{

				// Index 0 sorts by NAME, and any other index sorts by CODE.
				if (SortOrder.SelectedIndex == 0)
				{

					this.GoodsOLGrid.SetSortColumn("NAME");

				}
				else
				{

					this.GoodsOLGrid.SetSortColumn("CODE");

				}
				this.GoodsOLGrid.Reset();
				PushFocus();

			}

		}

		void Close_Click(object sender, RoutedEventArgs e)
		{

			Close();

		}

		public void PushFocus()
		{

			this.GoodsOLGrid.Focus();

		}

		void Select_Click(object Sender, RoutedEventArgs E)
		{

			SelectSingle("Y");

		}

		void Unselect_Click(object Sender, RoutedEventArgs E)
		{

			SelectSingle("N");

		}

		void SelectSingle(String Online)
		{

			if (this.IsValid())
			{
				// Acts only when the grid has a row to read the ID from. Focus returns to the grid
				// in every case.
				if (GoodsOLGrid.HasRows())
				{

					Boolean OK = false;
					SqlConnection Connection = null;

					try
					{

						int ID = 0;
						FieldValue FV = GoodsOLGrid.GetCurrentFieldValue("ID");
						// A missing ID raises DorlenoException, which the catch below reports like
						// a database error, and the procedure is not run.
						if (FV.Present) { ID = (int)FV.Value; }
						else { throw new DorlenoException(ErrorStrings.DataReadError); }

						Connection = ConnectionString.GetConnection();
						// The single-row change passes the operator, session, goods ID and the 'Y'
						// or 'N' value as parameters.
						SqlCommand Command = new SqlCommand("EXEC ONEX.ONLINEGOODS @OPERATOR, @SESSION, @GOODS, @ONLINE;", Connection);
						Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
						Command.Parameters.AddWithValue("@SESSION", Settings.Session);
						Command.Parameters.AddWithValue("@GOODS", ID);
						Command.Parameters.AddWithValue("@ONLINE", Online);
						Command.ExecuteNonQuery();
						OK = true;

					}
					catch (Exception Ex) { ExceptionMessage.ShowError(Ex, this.Title); }
					finally { ConnectionString.CloseConnection(Connection); }
					// The grid is refreshed only when the procedure ran without error.
					if (OK) { GoodsOLGrid.RepositionRefresh(); }
				}
			}
			PushFocus();

		}

		void SelectAll_Click(object Sender, RoutedEventArgs E)
		{

			SelectMultiple("Y");

		}

		void UnselectAll_Click(object Sender, RoutedEventArgs E)
		{

			SelectMultiple("N");

		}

		void SelectMultiple(String Online)
		{

			// GetSql supplies only the WHERE part. With Groups.ID 3, sub-groups unchecked and a
			// filter F, the statement is UPDATE ONEX.GOODS SET ONLINE = 'Y' WHERE GOODSGROUP = 3
			// AND F. With no group and no filter it has no WHERE clause and covers every row of
			// ONEX.GOODS.
			String SqlString = "UPDATE ONEX.GOODS SET ONLINE = '" + Online + "'" + GetSql();

			MessageBoxResult Result = AlertBox.MessageBoxEx("You are about to " + (Online == "Y" ? "select" : "unselect") + "\nitems available online in bulk.\n\nAre you sure you want to save changes ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

			if (Result == MessageBoxResult.Yes)
			{

				SqlConnection Connection = null;

				try
				{

					Connection = ConnectionString.GetConnection();
					// The statement goes to ONEX.EXECUTESQL as text, together with the operator,
					// the session and a message naming the bulk action.
					SqlCommand Command = new SqlCommand("EXEC ONEX.EXECUTESQL @OPERATOR, @SESSION, @SQL, @MESSAGE; ", Connection);
					Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					Command.Parameters.AddWithValue("@SESSION", Settings.Session);
					Command.Parameters.AddWithValue("@SQL", SqlString);
					Command.Parameters.AddWithValue("@MESSAGE", "Bulk Update : Items Online : " + (Online == "Y" ? "Selected" : "Unselected"));
					Command.ExecuteNonQuery();

				}
				catch (Exception Ex) { ExceptionMessage.ShowError(Ex, this.Title); }
				finally { ConnectionString.CloseConnection(Connection); }
				// After a confirmed attempt the grid is refreshed whether or not the command
				// succeeded.
				GoodsOLGrid.RepositionRefresh();

			}
			PushFocus();

		}

		String GetFilterString()
		{

			// Builds the same group clause from the same controls as SetFilter. GetSql calls it
			// only when Groups.ID is above 0.
			String GroupString = "GOODSGROUP = " + Groups.ID;
			if (SubGroup.IsChecked == true)
			{
				GroupString = "(GOODSGROUP = " + Groups.ID + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID + ")))";
			}
			return GroupString;

		}

		String GetSql()
		{

			String SqlString = "";
			if (Groups.ID > 0) { SqlString += " WHERE " + GetFilterString(); }
			String FilterSt = Filter.GetFilter();

			if (!String.IsNullOrEmpty(FilterSt))
			{

				// The free filter is joined with AND after a group clause, or starts the WHERE
				// clause when there is no group.
				SqlString += (Groups.ID > 0) ? " AND " : " WHERE ";
				SqlString += FilterSt;

			}

			return SqlString;

		}

	}

}
