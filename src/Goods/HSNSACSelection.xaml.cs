/*
 * Lets the user pick a goods or service code from ONEX.HSNSAC and returns it through RetParams.
 * The grid is filtered by a TYPE clause, which SetType sets from the SAC option. Search adds or
 * removes a description clause kept under the name NOTES. Enter selects and Escape closes, and
 * only a successful selection clears RetParams.Cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
	public partial class HSNSACSelection : Window
	{
		/// <summary>
		/// Select writes into this object without creating it, so the caller must supply it.
		/// </summary>
		public ReturnValue RetParams { get; set; }

		public HSNSACSelection()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		/// <summary>
		/// Guards SetType, since the type option's Checked event can fire before the grid is built.
		/// It becomes true only after StartGrid has run.
		/// </summary>
		private bool Started = false;

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();
				Started = true;
				SetType();
			}
			catch (Exception Exc)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(Exc, Title);
			}
		}

		public void StartGrid()
		{
			DGridColumn c;

			c = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
			c.DataType = DGridDataType.String;
			c.Header = "HSN/SAC";
			c.Footer = "";
			c.FieldName = "CODE";
			c.IsSortColumn = true;
			HSNGrid.Columns.Add(c);

			c = new DGridColumn(DGridColumnType.IconBox, HSNGrid);
			c.Header = "T";
			c.Footer = "";
			c.ToolTip = "HSN Code or SAC";
			c.FieldName = "ICON";
			// Shows the icon name 'Goods', 'Service' or 'None' for the row's TYPE letter.
			c.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
			c.HorizontalContentAlignment = HorizontalAlignment.Center;
			HSNGrid.Columns.Add(c);

			c = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
			c.DataType = DGridDataType.String;
			c.Header = "Description";
			c.Footer = "";
			c.FieldName = "DESCRIBED";
			// Descriptions over 50 characters show their first 47 plus "...", so a 60-character
			// text displays 50 characters. The full text is in hidden NOTES.
			c.Function = "CASE WHEN LEN(DESCRIPTION) > 50 THEN SUBSTRING(DESCRIPTION,1,47) + '...' ELSE DESCRIPTION END AS DESCRIBED";
			c.FillGrid = true;
			HSNGrid.Columns.Add(c);

			c = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
			c.DataType = DGridDataType.String;
			c.Header = "D";
			c.Footer = "";
			c.FieldName = "NOTES";
			c.Function = "DESCRIPTION AS NOTES";
			c.Hidden = true;
			HSNGrid.Columns.Add(c);

			c = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
			c.DataType = DGridDataType.Integer;
			c.Header = "ID";
			c.Footer = "";
			c.FieldName = "ID";
			c.IsPrimaryKey = true;
			c.Hidden = true;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;
			HSNGrid.Columns.Add(c);

			HSNGrid.BrowseData = new SQLBrowse(HSNGrid, ConnectionString.Database, "ONEX.HSNSAC", null, null);
			HSNGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
			HSNGrid.ProcessKey = new DGridProcessKey(ProcessKey);
			HSNGrid.Start();
		}

		private void SetType()
		{
			if (Started)
			{
				string ColumnName = "TYPE";
				// With SAC checked the clause is TYPE = 'S', otherwise TYPE = 'G'.
				string Clause = "TYPE = '" + (SAC.IsChecked == true ? "S" : "G")  +"'" ;
				HSNGrid.AddWhere(ColumnName, Clause);
				HSNGrid.Reset();
				PushFocus();
			}
		}

		public void GridAfterPaint(DGrid Grid)
		{
			try
			{
				string D = "";
				FieldValue Notes = HSNGrid.GetCurrentFieldValue("NOTES");
				if (Notes.Present)
				{
					D = (string)Notes.Value;
				}
				Description.Text = D;
			}
			catch (Exception Exc)
			{
				ExceptionMessage.ShowError(Exc, Title);
			}
		}

		/// <summary>
		/// Reports Enter and Escape as handled and returns false for every other key.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool Handled = false;

			switch (Key)
			{
				case Key.Enter: 
					Select(); 
					Handled = true; 
					break; 

				case Key.Escape:
					Cancel();
					Handled = true;
					break;
			}
			return Handled;
		}

		private void Select()
		{
			if (this.IsValid() && HSNGrid.HasRows())
			{
				try
				{
					FieldValue F1 = HSNGrid.GetCurrentFieldValue("CODE");
					if (F1.Present)
					{
						RetParams.Code = (string)F1.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					// Cleared only here, after the code was read, so any other way of closing
					// leaves the caller's value unchanged.
					RetParams.Cancelled = false;
					Close();
				}
				catch (Exception Exc)
				{
					this.Invalidate();
					ExceptionMessage.ShowError(Exc, Title);
				}
			}
		}

		private void Cancel()
		{
			Close();
		}

		public void PushFocus()
		{
			HSNGrid.Focus();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Cancel();
		}

		private void Select_Click(object sender, RoutedEventArgs e)
		{
			Select();
			PushFocus();
		}

		private void Search_Click(object sender, RoutedEventArgs e)
		{
			string ColumnName = "NOTES";
			string Match = Notes.Text.Trim();
			if (Match.Length > 0)
			{
				// Single quotes are doubled, so O'Neil gives '%O''Neil%'. An empty box removes the
				// filter instead.
				string Clause = "DESCRIPTION LIKE '%" + Match.Replace("'", "''") + "%'";
				HSNGrid.AddWhere(ColumnName, Clause);
			}
			else
			{
				HSNGrid.RemoveWhere(ColumnName, true);
			}
			HSNGrid.Reset();
			PushFocus();
		}

		private void Type_Checked(object sender, RoutedEventArgs e)
		{
			SetType();
		}
	}
}
