/*
 * Shows the account postings held in the DataTable T as a grid of account, debit and credit
 * columns with footer totals. T must be assigned before the window loads. The Loaded handler
 * builds the columns, binds T to the grid, sums debits and credits into the footers and then
 * focuses the grid.
 */
using System;
using System.Data;
using System.Windows;
using Dorleno.Accounts;

namespace Dorleno.Documents
{
	public partial class AmountPosted : Window
	{
		/// <summary>
		/// Rows need NAME, DEBIT and CREDIT columns; SetTotals casts DEBIT and CREDIT directly to
		/// decimal, so those values must be non-null decimals.
		/// </summary>
		public DataTable T;
		public AmountPosted()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			StartGrid();
			SetTotals();
			PushFocus();
		}
		#region "Components"
		public void PushFocus()
		{
			AccountPostGrid.Focus();
		}
		public void StartGrid()
		{
			DGridColumn D = new DGridColumn(DGridColumnType.TextBox, AccountPostGrid);
			D.DataType = DGridDataType.String;
			D.Header = "Account";
			D.FieldName = "NAME";
			D.FillGrid = true;
			AccountPostGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AccountPostGrid);
			D.DataType = DGridDataType.Decimal;
			D.Header = "Debit";
			D.FieldName = "DEBIT";
			D.MinWidth = 84;
			D.Decimals = Settings.Global.Decimals;
			D.FormatString = Settings.Global.NumberFormat;
			D.CoerceDecimal = new DGridCoerceDecimal(CoerceAmount);
			D.HorizontalContentAlignment = HorizontalAlignment.Right;
			AccountPostGrid.Columns.Add(D);

			D = new DGridColumn(DGridColumnType.TextBox, AccountPostGrid);
			D.DataType = DGridDataType.Decimal;
			D.Header = "Credit";
			D.FieldName = "CREDIT";
			D.MinWidth = 84;
			D.Decimals = Settings.Global.Decimals;
			D.FormatString = Settings.Global.NumberFormat;
			D.CoerceDecimal = new DGridCoerceDecimal(CoerceAmount);
			D.HorizontalContentAlignment = HorizontalAlignment.Right;
			AccountPostGrid.Columns.Add(D);

			AccountPostGrid.BrowseData = new BrowseTable(AccountPostGrid, T);
			AccountPostGrid.Start();
		}
		/// <summary>
		/// Marks a zero amount as null for the grid; non-zero amounts pass through unchanged.
		/// </summary>
		public void CoerceAmount(ref decimal Amount, ref bool IsNull)
		{
			if (Amount == Decimal.Zero) { IsNull = true; }
		}
		public void SetTotals()
		{
			decimal D = 0, C = 0;
			foreach (DataRow R in T.Rows)
			{
				D += (decimal)R["DEBIT"];
				C += (decimal)R["CREDIT"];
			}
			// Footers use the same number format as the cells; for example, debits of 100 and
			// 250.5 give a footer of 350.5.
			AccountPostGrid.GetColumn("DEBIT").Footer = D.ToString(Settings.Global.NumberFormat);
			AccountPostGrid.GetColumn("CREDIT").Footer = C.ToString(Settings.Global.NumberFormat);
			AccountPostGrid.RefreshGrid();
		}
		#endregion
		#region "Buttons"
		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		#endregion		
	}
}
