/*
 * Shows the goods master list in a database-backed grid and opens the dialogs that create, edit,
 * delete or inspect the selected row. On load, the sort combo is set from the saved sort setting,
 * StartGrid defines the visible and hidden columns and starts the grid, and only then is Started
 * set. The filter and sort handlers check Started, so selection changes raised during setup do
 * nothing until the grid exists. Every button handler reads the current row's fields by name
 * through GetCurrentFieldValue, throws a data-read error when a field is absent, passes the values
 * to a child dialog, and finally returns keyboard focus to the grid. AutoSelect and LastID let the
 * window close itself once a newly created goods row becomes current.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Windows.Input;

using Dorleno.Printing;
using Dorleno.PropertySystem;

namespace Dorleno.Goods
{
	/// <summary>
	/// Interaction logic for GoodsList.xaml
	/// </summary>
	public partial class GoodsList : Window
	{
		/// <summary>
		/// When true, a successful New closes the window as soon as the new row is current, leaving
		/// that row's ID in LastID.
		/// </summary>
		public bool AutoSelect;
		/// <summary>
		/// ID of the goods most recently created through New; stays zero until New succeeds.
		/// </summary>
		public int LastID;
		#region Private Variables
		/// <summary>
		/// Key under which the category condition is registered with the grid. Adding and removing
		/// under the same key keeps at most one category condition active, and it stays separate
		/// from the "GF" key that SetFilter_SetFilter uses.
		/// </summary>
		private string FilterName = "GFILTER";
		/// <summary>
		/// False until Window_Loaded has run StartGrid; SetFilter and Sort_Changed do nothing while
		/// it is false.
		/// </summary>
		private bool Started;
		#endregion

		#region Constructor
		public GoodsList()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		#endregion

		#region Loaded and Grid Initialization
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Any GoodsSort value other than "N" selects Code (index 1), so "C" gives 1. Setting
			// the index here raises Sort_Changed, which is ignored because Started is still false,
			// so the initial order comes from the column flagged IsSortColumn in StartGrid.
			SortOrder.SelectedIndex = Settings.GoodsSort != "N" ? 1 : 0;
			try
			{
				StartGrid();
			}
			catch (Exception E)
			{
				// Invalidate pairs with the IsValid guard that every button handler tests before
				// acting on the grid.
				this.Invalidate();
				ExceptionMessage.ShowError(E, Title);
			}
			// Set even when StartGrid failed, so later filter and sort changes still go through to
			// the grid.
			Started = true;
			PushFocus();
		}

		/// <summary>
		/// Columns appear in the order they are added. FieldName is the key that
		/// GetCurrentFieldValue later reads by, and Function holds an SQL expression the database
		/// evaluates for that column. BrowseData, the hooks and Start must come after all columns
		/// are added.
		/// </summary>
		public void StartGrid()
		{
			DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = @"Name";
			Col.Footer = "";
			Col.FieldName = "NAME";
			// Only the column matching the saved sort setting is flagged, so NAME and CODE are
			// never both the sort column.
			if (Settings.GoodsSort == "N")
				Col.IsSortColumn = true;
			Col.FillGrid = true;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = @"Unit";
			Col.Footer = "";
			Col.FieldName = "UNITNAME";
			Col.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = @"HSN";
			Col.ToolTip = "HSN or SAC";
			Col.Footer = "";
			Col.FieldName = "HSNNAME";
			Col.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
			Col.Header = @"B";
			Col.ToolTip = "Maintain " + Settings.BatchesCaption;
			Col.Footer = "";
			Col.FieldName = "BATCH";
			// Only the exact flag "Y" shows as checked; any other value, including null, shows
			// unchecked.
			Col.GetBool = (Value) => { return (Value == "Y") ? true : false; };
			Col.HorizontalContentAlignment = HorizontalAlignment.Center;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
			Col.Header = @"S";
			Col.ToolTip = "Serial Numbered";
			Col.Footer = "";
			Col.FieldName = "ITEM";
			Col.GetBool = (Value) => { return (Value == "Y") ? true : false; };
			Col.HorizontalContentAlignment = HorizontalAlignment.Center;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = @"Code";
			Col.Footer = "";
			Col.FieldName = "CODE";
			if (Settings.GoodsSort == "C")
				Col.IsSortColumn = true;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.IconBox, GoodsGrid);
			Col.Header = @"T";
			Col.Footer = "";
			Col.ToolTip = "Goods or Service";
			Col.FieldName = "ICON";
			// Turns the TYPE letter into an icon name: 'G' gives Goods, 'S' gives Service, and
			// anything else gives None. The raw TYPE is still loaded in a hidden column for the
			// Batches and Items dialogs.
			Col.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
			Col.HorizontalContentAlignment = HorizontalAlignment.Center;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			// The header text comes from the global tax system setting rather than a fixed label.
			Col.Header = Settings.Global.TaxSystem;
			Col.Footer = "";
			Col.FieldName = "TNAME";
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			Col.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "Category";
			Col.Footer = "";
			Col.FieldName = "GNAME";
			Col.Function = "ONEX.GETGOODSGROUP (GOODSGROUP)";
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "Brand";
			Col.Footer = "";
			Col.FieldName = "BDNAME";
			Col.Function = "ONEX.GETBRANDNAME(BRAND) AS BDNAME";
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
			Col.Header = @"R";
			Col.ToolTip = "RFID Enabled";
			Col.Footer = "";
			Col.FieldName = "RFID";
			Col.GetBool = (Value) => { return (Value == "Y") ? true : false; };
			Col.HorizontalContentAlignment = HorizontalAlignment.Center;
			GoodsGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "GTIN";
			Col.ToolTip = "Global Trade Item Number";
			Col.Footer = "";
			Col.FieldName = "GTIN";
			GoodsGrid.Columns.Add(Col);
			/////////////   Hidden Columns   /////////////
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			// The hidden columns below are loaded but not shown, so handlers can read them.
			// Batch_Click needs UNIT, PRICETABLE, EXPDAYS, TYPE, MAINTAX, CESS, SPLCESS and
			// TAXINCLUDED, and Print_Labels needs DEFBATCH.
			Col.DataType = DGridDataType.Integer;
			Col.Header = @"ID";
			Col.Footer = "";
			Col.FieldName = "ID";
			// ID is the primary key and the value every handler reads to identify the selected
			// goods.
			Col.IsPrimaryKey = true;
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = @"GID";
			Col.Footer = "";
			Col.FieldName = "GOODSGROUP";
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = @"UNIT";
			Col.Footer = "";
			Col.FieldName = "UNIT";
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = @"PCT";
			Col.Footer = "";
			Col.FieldName = "PRICETABLE";
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = @"EXPD";
			Col.Footer = "";
			Col.FieldName = "EXPDAYS";
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = @"Type";
			Col.Footer = "";
			Col.FieldName = "TYPE";
			Col.Hidden = true;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = @"GST";
			Col.Footer = "";
			Col.FieldName = "MAINTAX";
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = @"DEF";
			Col.Footer = "";
			Col.FieldName = "DEFBATCH";
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.Decimal;
			Col.Header = @"Cess";
			Col.Footer = "";
			Col.FieldName = "CESS";
			// Three fixed decimals, so a cess of 2.5 is formatted as 2.500.
			Col.FormatString = "F3";
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.Decimal;
			Col.Header = Settings.Global.SpecialCessShort;
			Col.Footer = "";
			Col.FieldName = "SPLCESS";
			Col.FormatString = "F3";
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			Col.Hidden = true;
			GoodsGrid.Columns.Add(Col);
			Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "I";
			Col.Footer = "";
			Col.FieldName = "TAXINCLUDED";
			Col.Hidden = true;
			GoodsGrid.Columns.Add(Col);
			//# Initialize the Grid
			GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
			// GridAfterPaint re-evaluates the button states whenever the grid repaints, and
			// ProcessKey adds the F2 shortcut.
			GoodsGrid.AfterPaintAction = GridAfterPaint;
			GoodsGrid.ProcessKey = ProcessKey;
			GoodsGrid.Start();
		}

		/// <summary>
		/// Enables the row-dependent buttons from the current row's flags. With BATCH "Y", Batches
		/// is enabled and Labels disabled; otherwise the reverse. ITEM "Y" alone enables Items. On
		/// an empty grid all three are disabled, and a missing field is raised as a data-read error
		/// and shown to the user.
		/// </summary>
		public void GridAfterPaint(DGrid Grid)
		{
			if (GoodsGrid.HasRows())
			{
				try
				{
					FieldValue FV = GoodsGrid.GetCurrentFieldValue("BATCH");
					if (FV.Present)
					{
						if ((string)FV.Value == "Y")
						{
							BButton.IsEnabled = true;
							// Labels stays off for batch-tracked goods because Print_Labels only
							// sends the goods' DEFBATCH value.
							BarButton.IsEnabled = false;
						}
						else
						{
							BButton.IsEnabled = false;
							BarButton.IsEnabled = true;
						}
					}
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("ITEM");
					if (FV.Present)
					{
						if ((string)FV.Value == "Y")
							IButton.IsEnabled = true;
						else
							IButton.IsEnabled = false;
					}
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
				}
				catch (Exception E)
				{
					this.Invalidate();
					ExceptionMessage.ShowError(E, Title);
				}
			}
			else
			{
				BButton.IsEnabled = false;
				IButton.IsEnabled = false;
				BarButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// F2 flips the sort combo between index 0 and 1, which raises Sort_Changed and re-sorts
		/// the grid. The method returns true only for F2 and false for every other key.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool Handled = false;
			if (Key == Key.F2)
			{
				SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
				Handled = true;
			}
			return Handled;
		}
		#endregion

		#region Close Window and Event Handlers
		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

		#region SPanel

		private void Group_Changed(object sender, RoutedEventArgs e)
		{
			SetFilter();
		}

		/// <summary>
		/// Builds an SQL condition from the category box. An ID of zero or less means no category
		/// and returns an empty string, which SetFilter treats as removing the condition. For ID 7
		/// with Sub Groups checked, the result is "(GOODSGROUP = 7 OR GOODSGROUP IN (SELECT ID FROM
		/// ONEX.GOODSGROUPCHILDREN(7)))"; unchecked, it is "GOODSGROUP = 7". The ID is an integer,
		/// so only digits enter the text.
		/// </summary>
		public string GetFilter()
		{
			string Filter = "";
			if (Groups.ID > 0)
			{
				// A null IsChecked counts as unchecked.
				if (SubGroup.IsChecked.GetValueOrDefault())
					Filter = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
				else
					Filter = "GOODSGROUP = " + Groups.ID.ToString();
			}
			return Filter;
		}

		/// <summary>
		/// Replaces or removes the category condition under FilterName, then resets the grid so it
		/// reloads with the new condition. Before Started it does nothing.
		/// </summary>
		public void SetFilter()
		{
			if (Started)
            {
                string Filter = GetFilter();
                if (!string.IsNullOrEmpty(Filter))
                    GoodsGrid.AddWhere(FilterName, Filter);
                else
                    GoodsGrid.RemoveWhere(FilterName, true);
                GoodsGrid.Reset();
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
		/// The filter panel's condition lives under its own "GF" key, so it applies alongside the
		/// category condition. Empty text removes only the GF condition.
		/// </summary>
		private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
		{
			string FilterText = Filter.GetFilter();
			if (string.IsNullOrEmpty(FilterText))
				GoodsGrid.RemoveWhere("GF", true);
			else
				GoodsGrid.AddWhere("GF", FilterText);
			GoodsGrid.Reset();
			PushFocus();
		}

		/// <summary>
		/// Index 0 sorts by NAME and any other index by CODE. The Started guard skips the change
		/// raised when Window_Loaded first sets the index, before the grid has columns.
		/// </summary>
		private void Sort_Changed(object sender, SelectionChangedEventArgs e)
		{
			if (Started)
			{
				if (SortOrder.SelectedIndex == 0)
					GoodsGrid.SetSortColumn("NAME");
				else
					GoodsGrid.SetSortColumn("CODE");
				GoodsGrid.Reset();
				PushFocus();
			}
		}

		#endregion

		#region Buttons

		/// <summary>
		/// Passes the current category as ParentID (zero when none is chosen). Only when the dialog
		/// reports Done does it record the new ID, move the grid to that row and let TrySelect
		/// decide whether to close.
		/// </summary>
		private void New_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				try
				{
                    IOParams Params = new IOParams();
                    Params.ParentID = Groups.ID;
                    NewGoods Win = new NewGoods { Params = Params, Owner = this };
					Win.ShowDialog();
					if (Win.Params.Done)
					{
						LastID = Params.ID;
                        GoodsGrid.RepositionNew(Params.ID.ToString());
						TrySelect();
					}
				}
				catch (Exception E)
				{
					ExceptionMessage.ShowError(E, Title);
				}
            }
			PushFocus();
        }
        /// <summary>
        /// Closes only when AutoSelect is on, the window is valid, the grid has rows, and the
        /// current row's ID equals LastID. If the current row is any other goods, the window stays
        /// open.
        /// </summary>
        public void TrySelect()
		{
			if (AutoSelect && this.IsValid() && GoodsGrid.HasRows())
			{
				try
				{
					FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
					if (FV.Present && (int)FV.Value == LastID)
						Close();
				}
				catch (Exception E)
				{
					ExceptionMessage.ShowError(E, Title);
				}
			}
		}

		/// <summary>
		/// Passes only the ID. When the dialog reports Done, the grid is refreshed at its current
		/// position; on cancel it is left untouched.
		/// </summary>
		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && GoodsGrid.HasRows())
			{
				try
				{
					IOParams Params = new IOParams();
					FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
					if (FV.Present)
						Params.ID = (int)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
				//# Edit Goods
					new EditGoods { Params = Params, Owner = this}.ShowDialog();
					if (Params.Done)
						GoodsGrid.RepositionRefresh();
				}
				catch (Exception E)
				{
					ExceptionMessage.ShowError(E, Title);
				}
			}
			PushFocus();
		}

		/// <summary>
		/// Both ID and NAME must be readable; if either is missing, a data-read error is shown and
		/// no properties dialog opens.
		/// </summary>
		private void Properties_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && GoodsGrid.HasRows())
			{
				try
				{
					int ID = 0;
					string Name = "";
					FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
					if (FV.Present)
						ID = (int)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("NAME");
					if (FV.Present)
						Name = (string)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					PropertyParams Params = new PropertyParams(Name, "G", ID, 0, 0);
					new GetProperty { IOParams = Params, Owner = this}.ShowDialog();
				}
				catch (Exception E)
				{
					ExceptionMessage.ShowError(E, Title);
				}
			}
			PushFocus();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Goods_Tree_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				new GoodsTree { Owner = this }.ShowDialog();
			}
			catch (Exception E)
			{
				ExceptionMessage.ShowError(E, Title);
			}
			PushFocus();
		}
		#endregion

		#region Push Focus
		/// <summary>
		/// Every handler ends here, so keyboard navigation and F2 keep working after a dialog
		/// closes or an error is shown.
		/// </summary>
		public void PushFocus()
		{
			GoodsGrid.Focus();
		}
		#endregion
		#endregion
		#region SubWindow Methods

		#region Buttons
		/// <summary>
		/// Copies ten fields of the current row into IOParams. Each cast assumes the DataType given
		/// in StartGrid: Integer as int, Decimal as decimal, String as string. A value of another
		/// type throws InvalidCastException, which the catch reports. Any absent field stops the
		/// copy before BatchList opens.
		/// </summary>
		private void Batch_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && GoodsGrid.HasRows())
			{
				try
				{
					IOParams Params = new IOParams();
					FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
					if (FV.Present)
						Params.Goods = (int)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("NAME");
					if (FV.Present)
						Params.Name = (string)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("UNIT");
					if (FV.Present)
						Params.Unit = (int)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("PRICETABLE");
					if (FV.Present)
						Params.PCT = (int)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("EXPDAYS");
					if (FV.Present)
						Params.Expdays = (int)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("TYPE");
					if (FV.Present)
						Params.Type = (string)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("MAINTAX");
					if (FV.Present)
						Params.MainTax = (int)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("CESS");
					if (FV.Present)
						Params.Cess = (decimal)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("SPLCESS");
					if (FV.Present)
						Params.SpecialCess = (decimal)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("TAXINCLUDED");
					// Only "Y" means tax-included; any other text gives false.
					if (FV.Present)
						Params.TaxIncluded = (string)FV.Value == "Y" ? true : false;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					new BatchList { Params = Params, Owner = this }.ShowDialog();
				}
				catch (Exception E)
				{
					ExceptionMessage.ShowError(E, Title);
				}
			}
			PushFocus();
		}

		/// <summary>
		/// Needs only ID, NAME and TYPE, unlike Batch_Click.
		/// </summary>
		private void Item_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && GoodsGrid.HasRows())
			{
				try
				{
					IOParams Params = new IOParams();
					FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
					if (FV.Present)
						Params.Goods = (int)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("NAME");
					if (FV.Present)
						Params.Name = (string)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					FV = GoodsGrid.GetCurrentFieldValue("TYPE");
					if (FV.Present)
						Params.Type = (string)FV.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					new ItemList { Params = Params, Owner = this }.ShowDialog();
				}
				catch (Exception E)
				{
					ExceptionMessage.ShowError(E, Title);
				}
			}
			PushFocus();
		}

		/// <summary>
		/// Asks for confirmation showing the goods name. If ID or NAME is absent, nothing is
		/// deleted and no error is shown.
		/// </summary>
		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && GoodsGrid.HasRows())
			{
				FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
				FieldValue FV1 = GoodsGrid.GetCurrentFieldValue("NAME");
				if (FV.Present && FV1.Present && MessageBox.Show((string)FV1.Value + "\nAre you sure you want to delete this Item ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					ErrorReturnResult Result = ErrorReturnResult.NoError;
					int Item = (int)FV.Value;
					SqlConnection Connection = null;
					try
					{
						Connection = ConnectionString.GetConnection();
						SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEGOODS @OPERATOR, @SESSION, @GOODS; ", Connection);
						// A timeout of zero lets the delete procedure run with no time limit.
						Command.CommandTimeout = 0;
						Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
						Command.Parameters.AddWithValue("@SESSION", Settings.Session);
						Command.Parameters.AddWithValue("@GOODS", Item);
						Command.ExecuteNonQuery();
					}
					catch (Exception E)
					{
						// The value returned by ShowError becomes the result, so the grid is
						// repositioned only when the command completed without an exception.
						Result = ExceptionMessage.ShowError(E, "Delete Item");
					}
					finally
					{
						// Runs whether or not the command failed, so the connection is always
						// handed back.
						ConnectionString.CloseConnection(Connection);
					}
					if (Result == ErrorReturnResult.NoError)
						GoodsGrid.RepositionDelete();
				}
			}
			PushFocus();
		}

        /// <summary>
        /// Builds a one-row table for the selected goods and its default batch and passes it to
        /// PrintBarcode. INVTRANS and COUNT are fixed at 1 and 0. The Labels button is enabled only
        /// for goods without batches, so DEFBATCH is the batch the label uses.
        /// </summary>
        private void Print_Labels(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    int ItemID = 0;
                    int BatchID = 0;
                    FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                        ItemID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    FV = GoodsGrid.GetCurrentFieldValue("DEFBATCH");
                    if (FV.Present)
                        BatchID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    DataTable table = new DataTable();
                    // The column names and Int32 types form the table layout handed to
                    // PrintBarcode.
                    var column = new DataColumn("INVTRANS", typeof(Int32));
                    table.Columns.Add(column);
                    column = new DataColumn("GOODS", typeof(Int32));
                    table.Columns.Add(column);
                    column = new DataColumn("BATCH", typeof(Int32));
                    table.Columns.Add(column);
                    column = new DataColumn("COUNT", typeof(Int32));
                    table.Columns.Add(column);
                    //# Insert data into table 
                    DataRow row = table.NewRow();
                    row["INVTRANS"] = 1;
                    row["GOODS"] = ItemID;
                    row["BATCH"] = BatchID;
                    row["COUNT"] = 0;
                    table.Rows.Add(row);
                    new PrintBarcode { P = table, Owner = this }.ShowDialog();
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }
            PushFocus();
        }
        #endregion
        #endregion
    }
}
