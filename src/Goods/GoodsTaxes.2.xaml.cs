/*
 * Shows every goods record in a grid with its tax settings, where the "Charge" column gives the
 * rate for the other-tax account picked in OtherTax. Window_Loaded builds the columns once through
 * StartGrid and only then sets Started, so the sort and filter handlers that fire earlier, such as
 * the one raised by setting the sort index at load, leave the grid alone. Group, subgroup and free
 * filters are kept on the grid as the named where clauses "GG" and "GF", and GetSql rebuilds the
 * same conditions as a WHERE string for the bulk update dialog. The chosen Account feeds GetRate
 * and is passed to the edit and bulk dialogs, which open modally and lead to a grid refresh
 * afterwards.
 */
using System;
using System.Windows;
using System.Data.Common;

namespace Dorleno.Goods
{
	public partial class GoodsTaxes : Window
	{
		/// <summary>
		/// Id of the tax chosen in OtherTax; it stays 0 until OtherTax_Changed runs, and it is
		/// written straight into the SQL built by GetRate.
		/// </summary>
		private int Account;
		/// <summary>
		/// Stays false until Window_Loaded has run StartGrid, so SetFilter and Sort_Changed cannot
		/// reset a grid that has no columns yet.
		/// </summary>
		private bool Started;

		public GoodsTaxes()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// "N" picks index 0 (Name) and any other setting picks index 1 (Code); the
			// Sort_Changed this raises does nothing because Started is still false, so the
			// starting sort comes from IsSortColumn in StartGrid instead.
			this.SortOrder.SelectedIndex = (Settings.GoodsSort == "N") ? 0 : 1;
			try {
				this.StartGrid();
			}
			catch (Exception x) {
				this.Invalidate();
				ExceptionMessage.ShowError(x, this.Title);
			}
			// Started is set even when StartGrid failed, so later handlers still run.
			this.Started = true;
			this.PushFocus();
		}

		public void StartGrid()
		{
			// Columns are added in display order; FieldName names the result field, and Function,
			// where set, holds the SQL expression that yields that field.
			var N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.String;
			N.Header = "Name";
			N.Footer = "";
			N.FieldName = "NAME";
			// Only one of NAME and CODE is marked as the sort column, matching the SortOrder index
			// chosen at load.
			if (Settings.GoodsSort == "N") N.IsSortColumn = true;
			N.FillGrid = true;
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.String;
			N.Header = "Unit";
			N.Footer = "";
			N.FieldName = "UNITNAME";
			N.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.String;
			N.Header = "HSN";
			N.ToolTip = "HSN or SAC";
			N.Footer = "";
			N.FieldName = "HSNNAME";
			N.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.CheckBox, this.GoodsTaxGrid);
			N.Header = "B";
			N.ToolTip = "Use Batches";
			N.Footer = "";
			N.FieldName = "BATCH";
			// Only the exact string "Y" shows as checked; any other value, null included, shows
			// unchecked.
			N.GetBool = (v) => {return (v == "Y") ? true : false;};
			N.HorizontalContentAlignment = HorizontalAlignment.Center;
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.CheckBox, this.GoodsTaxGrid);
			N.Header = "S";
			N.ToolTip = "Serial Numbered";
			N.Footer = "";
			N.FieldName = "ITEM";
			N.GetBool = (v) => {return (v == "Y") ? true : false;};
			N.HorizontalContentAlignment = HorizontalAlignment.Center;
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.String;
			N.Header = "Code";
			N.Footer = "";
			N.FieldName = "CODE";
			if (Settings.GoodsSort == "C") N.IsSortColumn = true;
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.IconBox, this.GoodsTaxGrid);
			N.Header = "T";
			N.Footer = "";
			N.ToolTip = "Goods or Service";
			N.FieldName = "ICON";
			// TYPE 'G' and 'S' map to the Goods and Service icons; any other value, null included,
			// maps to 'None'.
			N.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
			N.HorizontalContentAlignment = HorizontalAlignment.Center;
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.String;
			// The header is the configured tax system's name, not a fixed label.
			N.Header = Settings.Global.TaxSystem;
			N.Footer = "";
			N.FieldName = "TNAME";
			N.HorizontalContentAlignment = HorizontalAlignment.Right;
			N.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.Decimal;
			N.Header = "Discount";
			N.Footer = "";
			N.FieldName = "DISCOUNT";
			N.FormatString = "F2";
			N.HorizontalContentAlignment = HorizontalAlignment.Right;
			N.CoerceDecimal = this.CoerceRate;
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.Decimal;
			N.Header = "Cess";
			N.Footer = "";
			N.FieldName = "CESS";
			N.FormatString = "F3";
			N.HorizontalContentAlignment = HorizontalAlignment.Right;
			N.CoerceDecimal = this.CoerceRate;
			this.GoodsTaxGrid.Columns.Add(N);

			// The special cess column exists only when the setting is on, so code looking up
			// "SPLCESS" must allow for it being absent.
			if (Settings.Global.IsSpecialCess) {
				N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
				N.DataType = DGridDataType.Decimal;
				N.Header = Settings.Global.SpecialCessShort;
				N.Footer = "";
				N.FieldName = "SPLCESS";
				N.FormatString = "F3";
				N.HorizontalContentAlignment = HorizontalAlignment.Right;
				N.CoerceDecimal = this.CoerceRate;
				this.GoodsTaxGrid.Columns.Add(N);
			}

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.Decimal;
			N.Header = "Charge";
			N.Footer = "";
			N.FieldName = "RATE";
			N.FormatString = "F3";
			N.HorizontalContentAlignment = HorizontalAlignment.Right;
			// Function carries the expression for the current Account, and FunctionDelegate lets
			// the grid call GetRate again after ResetColumnFields, so the rate follows a new
			// account choice.
			N.Function = this.GetRate();
			N.FunctionDelegate = this.GetRate;
			N.CoerceDecimal = this.CoerceRate;
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.Integer;
			N.Header = "ID";
			N.Footer = "";
			N.FieldName = "ID";
			// The hidden ID is the row key that the edit handlers read from the current row.
			N.IsPrimaryKey = true;
			N.Hidden = true;
			N.HorizontalContentAlignment = HorizontalAlignment.Right;
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.Integer;
			N.Header = "GID";
			N.Footer = "";
			N.FieldName = "GOODSGROUP";
			N.Hidden = true;
			N.HorizontalContentAlignment = HorizontalAlignment.Right;
			this.GoodsTaxGrid.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.GoodsTaxGrid);
			N.DataType = DGridDataType.String;
			N.Header = "Type";
			N.Footer = "";
			N.FieldName = "TYPE";
			N.Hidden = true;
			this.GoodsTaxGrid.Columns.Add(N);

			// Browse source and key handler are set after all columns are added and before Start.
			this.GoodsTaxGrid.BrowseData = new SQLBrowse(this.GoodsTaxGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
			this.GoodsTaxGrid.ProcessKey = this.ProcessKey;
			this.GoodsTaxGrid.Start();
		}

		public string GetRate()
		{
			// With Account 17 this gives "ONEX.GETGOODSTAXRATE(ID, 17)"; before any tax is chosen
			// it passes 0.
			return "ONEX.GETGOODSTAXRATE(ID, " + this.Account.ToString() + ")";
		}

		public void CoerceRate(ref decimal Rate, ref bool IsNull)
		{
			// A zero rate is flagged as null so the grid shows an empty cell instead of 0.00; any
			// nonzero rate passes through unchanged.
			if (Rate == 0) IsNull = true;
		}

		private void OtherTax_Changed(object sender, RoutedEventArgs e)
		{
			// Account has to change before ResetColumnFields so the rebuilt rate expression uses
			// the new id.
			this.Account = this.OtherTax.ID;
			this.GoodsTaxGrid.GetColumn("RATE").SetToolTip(this.OtherTax.EntityName);
			this.GoodsTaxGrid.ResetColumnFields();
			this.PushFocus();
		}

		public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
		{
			var CallBack = false;

			// F2 flips the SortOrder index, which raises Sort_Changed to re-sort; true is returned
			// only for F2.
			if (Key == System.Windows.Input.Key.F2) {
				this.SortOrder.SelectedIndex = (this.SortOrder.SelectedIndex == 0) ? 1 : 0;
				CallBack = true;
			}

			return CallBack;
		}

		private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.Close();
		}

		private void Group_Changed(object sender, RoutedEventArgs e)
		{
			this.SetFilter();
		}

		public void SetFilter()
		{
			if (this.Started) {
				// A group id above zero adds or replaces the "GG" clause; zero or less drops it so
				// every group shows.
				if (this.Groups.ID > 0) {
					var FilterString = this.GetFilterString();
					this.GoodsTaxGrid.AddWhere("GG", FilterString);
				}
				else this.GoodsTaxGrid.RemoveWhere("GG", true);
				this.GoodsTaxGrid.Reset();
				this.PushFocus();
			}
		}

		private string GetFilterString()
		{
			var FilterString = "GOODSGROUP = " + this.Groups.ID.ToString();
			// With SubGroup checked the filter also takes groups returned by
			// ONEX.GOODSGROUPCHILDREN; for group 5 it reads "(GOODSGROUP = 5 OR GOODSGROUP IN
			// (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5)))", and the parentheses keep the OR
			// together when GetSql appends AND.
			if (this.SubGroup.IsChecked == true) FilterString = "(GOODSGROUP = " + this.Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + this.Groups.ID.ToString() + ")))";
			return FilterString;
		}

		private void Subgroup_Checked(object sender, RoutedEventArgs e)
		{
			this.SetFilter();
		}

		private void Subgroup_Unchecked(object sender, RoutedEventArgs e)
		{
			this.SetFilter();
		}

		private void Filter_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.Filter.Visibility = Visibility.Visible;
		}

		private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
		{
			var FilterString = this.Filter.GetFilter();
			// An empty or null filter from the Filter control drops the "GF" clause instead of
			// adding an empty one.
			if (string.IsNullOrEmpty(FilterString)) this.GoodsTaxGrid.RemoveWhere("GF", true);
			else this.GoodsTaxGrid.AddWhere("GF", FilterString);
			this.GoodsTaxGrid.Reset();
			this.PushFocus();
		}

		private string GetSql()
		{
			var SqlString = "";
			// The same conditions as the GG and GF clauses are rebuilt as text: group 5 without
			// subgroups plus filter X gives " WHERE GOODSGROUP = 5 AND X", and no group and no
			// filter gives "".
			if (this.Groups.ID > 0) SqlString = SqlString + " WHERE " + this.GetFilterString();
			var FilterSql = this.Filter.GetFilter();
			if (!string.IsNullOrEmpty(FilterSql)) SqlString = SqlString + ((this.Groups.ID > 0) ? " AND " : " WHERE ") + FilterSql;
			return SqlString;
		}

		private void Sort_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this.Started) {
				if (this.SortOrder.SelectedIndex == 0) this.GoodsTaxGrid.SetSortColumn("NAME");
				else this.GoodsTaxGrid.SetSortColumn("CODE");
				this.GoodsTaxGrid.Reset();
				this.PushFocus();
			}
		}

		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && this.GoodsTaxGrid.HasRows()) {
				try {
					var P = new IOParams();
					// A missing ID or RATE throws DataReadError, which the catch below shows as a
					// message instead of opening the dialog.
					var IDF = this.GoodsTaxGrid.GetCurrentFieldValue("ID");
					if (IDF.Present) P.ID = (int)IDF.Value;
					else throw new DorlenoException(ErrorStrings.DataReadError);
					var RF = this.GoodsTaxGrid.GetCurrentFieldValue("RATE");
					if (RF.Present) P.Rate = (decimal)RF.Value;
					else throw new DorlenoException(ErrorStrings.DataReadError);
					P.Account = this.Account;
					P.Name = this.OtherTax.EntityName;
					var A = new EditGoodsTax() {Params = P, Owner = this};
					A.ShowDialog();
					// The grid is refreshed only when the dialog set Done.
					if (P.Done) this.GoodsTaxGrid.RepositionRefresh();
				}
				catch (Exception X) {ExceptionMessage.ShowError(X, this.Title);}
			}
			this.PushFocus();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		public void PushFocus()
		{
			this.GoodsTaxGrid.Focus();
		}

		private void FullEdit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && this.GoodsTaxGrid.HasRows()) {
				try {
					var P = new IOParams();
					var IDF = this.GoodsTaxGrid.GetCurrentFieldValue("ID");
					if (IDF.Present) P.ID = (int)IDF.Value;
					else throw new DorlenoException(ErrorStrings.DataReadError);
					// The full goods editor gets only the ID, not the account or rate.
					var A = new EditGoods() {Params = P, Owner = this};
					A.ShowDialog();
					if (P.Done) this.GoodsTaxGrid.RepositionRefresh();
				}
				catch (Exception X) {ExceptionMessage.ShowError(X, this.Title);}
			}
			this.PushFocus();
		}

		private void Bulk_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && this.GoodsTaxGrid.HasRows()) {
				try {
					var P = new IOParams();
					P.Account = this.Account;
					P.Name = this.OtherTax.EntityName;
					P.Sql = this.GetSql();
					var A = new GoodsBulkUpdate() {Params = P, Owner = this};
					A.ShowDialog();
					// Unlike the edit handlers, the grid is refreshed whether or not the bulk
					// dialog set Done.
					this.GoodsTaxGrid.RepositionRefresh();
				}
				catch (Exception X) {ExceptionMessage.ShowError(X, this.Title);}
			}
			this.PushFocus();
		}
	}
}
