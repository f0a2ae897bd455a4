/*
 * Two pick-list windows, one for routes and one for salesmen, fill a DGrid from a server-side
 * browse source and write the chosen row back into a ReturnValue supplied by the caller. On load
 * each window restores the caller's region into the Region control, builds the grid columns,
 * starts the grid, applies a region filter under the key "RG" and moves to the caller's ID if one
 * was given. Enter or the Select button copies ID and NAME from the current row into RetParams,
 * clears Cancelled and closes. Escape or Cancel closes without writing anything. The Started flag
 * keeps change handlers from refiltering until loading has finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Dorleno.SalesTeam
{
	/// <summary>
	/// Interaction logic for SMRouteSelection.xaml
	/// </summary>
	public partial class SMRouteSelection : Window
	{
		/// <summary>
		/// The caller must set this before the window loads, because Window_Loaded reads Region and
		/// ID from it. Cancelled is only set to false by Select, so the caller's initial value
		/// stands when the window is closed any other way.
		/// </summary>
		public ReturnValue RetParams { get; set; }
		/// <summary>
		/// Set true only at the end of Window_Loaded, so Region_Changed ignores changes made while
		/// loading, including the assignment of Region.ID from RetParams.
		/// </summary>
		private bool Started = false;

		public SMRouteSelection()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// A Region of 0 or less means no preset region, so the control keeps its default
				// and RegionFilter removes the filter.
				if (RetParams.Region > 0)
				{
					Region.ID = RetParams.Region;
					Region.ReadData();
				}

				StartGrid();

				// RepositionNew takes the key as text, so an ID of 42 is passed as "42" to find
				// the row by its primary key.
				if (RetParams.ID > 0)
					SMRGrid.RepositionNew(RetParams.ID.ToString());
			}
			catch (Exception ex)
			{
				// Marking the window invalid makes the IsValid check in Select fail, so no row is
				// returned after a failed load.
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}

			// Focus and Started run even after an error, so Escape still reaches ProcessKey.
			PushFocus();
			Started = true;
		}

		public void StartGrid()
		{
			DGridColumn dc;

			dc = new DGridColumn(DGridColumnType.TextBox, SMRGrid);
			dc.DataType = DGridDataType.String;
			dc.Header = "Name";
			dc.Footer = "";
			dc.FieldName = "NAME";
			dc.IsSortColumn = true;
			dc.Width = 300;
			dc.FillGrid = true;
			SMRGrid.Columns.Add(dc);

			dc = new DGridColumn(DGridColumnType.TextBox, SMRGrid);
			dc.DataType = DGridDataType.String;
			dc.Header = "Region";
			dc.Footer = "";
			dc.FieldName = "RNAME";
			// RNAME is not a stored column: Function gives the SQL expression that computes it
			// from REGION, aliased to match FieldName.
			dc.Function = "ONEX.S_GETREGION(REGION) AS RNAME";
			SMRGrid.Columns.Add(dc);

			dc = new DGridColumn(DGridColumnType.TextBox, SMRGrid);
			dc.DataType = DGridDataType.Integer;
			dc.Header = "ID";
			dc.Footer = "";
			dc.FieldName = "ID";
			// ID is the hidden key that RepositionNew searches and that Select reads back.
			dc.IsPrimaryKey = true;
			dc.Hidden = true;
			dc.HorizontalContentAlignment = HorizontalAlignment.Right;
			SMRGrid.Columns.Add(dc);

			SMRGrid.ProcessKey = new DGridProcessKey(ProcessKey);
			SMRGrid.BrowseData = new SQLBrowse(
				SMRGrid, ConnectionString.Database, "ONEX.S_ROUTE"
			);

			SMRGrid.Start();
			// The first filter is applied after Start, and RegionFilter also resets the grid and
			// focuses it.
			RegionFilter();
		}

		public void RegionFilter()
		{
			if (Region.ID > 0)
			{
				// For region 7 the clause is "REGION = 7". Keying it "RG" lets a later call
				// replace or remove the same clause.
				string clnWhere = "REGION = " + Region.ID.ToString();

				SMRGrid.AddWhere("RG", clnWhere);
			}
			else
				SMRGrid.RemoveWhere("RG");

			// Reset reloads the rows so the changed where clause takes effect.
			SMRGrid.Reset();
			PushFocus();
		}

		private void Region_Changed(object sender, RoutedEventArgs e)
		{
			if (Started)
				RegionFilter();
		}

		/// <summary>
		/// Returns true for Enter and Escape to tell the grid the key was handled, and false for
		/// any other key.
		/// </summary>
		public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
		{
			bool ret = false;

			switch (Key)
			{
				case System.Windows.Input.Key.Enter:
					Select();
					ret = true;
					break;
				case Key.Escape:
					Cancel();
					ret = true;
					break;
			}

			return ret;
		}

		private void Select()
		{
			// Does nothing when the window is invalid or the grid is empty, so the window stays
			// open.
			if (this.IsValid() && SMRGrid.HasRows())
			{
				try
				{
					FieldValue fv;

					fv = SMRGrid.GetCurrentFieldValue("ID");
					// A missing field raises DataReadError, which the catch below shows, leaving
					// the window open.
					if (fv.Present)
						RetParams.ID = (int)fv.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);

					fv = SMRGrid.GetCurrentFieldValue("NAME");
					if (fv.Present)
						RetParams.Name = (string)fv.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);

					RetParams.Cancelled = false;
					Close();
				}
				catch (Exception ex)
				{
					this.Invalidate();
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
		}

		private void Cancel()
		{
			Close();
		}

		public void PushFocus()
		{
			SMRGrid.Focus();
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
	}

	/// <summary>
	/// Interaction logic for SMSalesmanSelection.xaml
	/// </summary>
	public partial class SMSalesmanSelection : Window
	{
		public ReturnValue RetParams { get; set; }
		/// <summary>
		/// Same role as in the route window, and also checked by Active_Click before refiltering.
		/// </summary>
		private bool Started;

		public SMSalesmanSelection()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try {
				if(RetParams.Region > 0) {
					Region.ID = RetParams.Region;
					Region.ReadData();
				}
				StartGrid();
				if (RetParams.ID > 0) {
					TLGrid.RepositionNew(RetParams.ID.ToString());
				}
			} catch (Exception ex) {
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}
			Started = true;
			PushFocus();
		}
		public void StartGrid()
		{
			DGridColumn dc;
			dc = new DGridColumn(DGridColumnType.TextBox, TLGrid);
			dc.DataType = DGridDataType.String;
			dc.Header = "Name";
			dc.Footer = "";
			dc.FieldName = "NAME";
			dc.IsSortColumn = true;
			dc.FillGrid = true;
			TLGrid.Columns.Add(dc);
			dc = new DGridColumn(DGridColumnType.CheckBox, TLGrid);
			dc.Header = "A";
			dc.ToolTip = "Active";
			dc.Footer = "";
			dc.FieldName = "ACTIVE";
			// Only the exact text "Y" shows as checked; any other value shows unchecked.
			dc.GetBool = (string value) => {return value == "Y"  ? true : false;};
			dc.HorizontalContentAlignment = HorizontalAlignment.Center;
			TLGrid.Columns.Add(dc);
			dc = new DGridColumn(DGridColumnType.TextBox, TLGrid);
			dc.DataType = DGridDataType.String;
			dc.Header = "Code";
			dc.Footer = "";
			dc.FieldName = "CODE";
			TLGrid.Columns.Add(dc);
			dc = new DGridColumn(DGridColumnType.TextBox, TLGrid);
			dc.DataType = DGridDataType.Integer;
			dc.Header = "ID";
			dc.Footer = "";
			dc.FieldName = "ID";
			dc.IsPrimaryKey = true;
			dc.Hidden = true;
			dc.HorizontalContentAlignment = HorizontalAlignment.Right;
			TLGrid.Columns.Add(dc);

			TLGrid.ProcessKey = new DGridProcessKey(ProcessKey);
			TLGrid.BrowseData = new SQLBrowse(TLGrid, ConnectionString.Database, "ONEX.S_SALESMAN");

			TLGrid.Start();
			SetFilter();
		}
		public void SetFilter()
		{
			string clnWhere = "";

			// Active is three-state: null adds no clause, checked gives ACTIVE = 'Y' and unchecked
			// gives ACTIVE = 'N'.
			if(Active.IsChecked.HasValue)
				clnWhere = "ACTIVE = '" + (Active.IsChecked.Value ? "Y" : "N") + "'";
			if (Region.ID > 0) {
				// Clauses are joined with AND. For example, checked with region 3 gives "ACTIVE =
				// 'Y' AND ONEX.SALESMANATREGION(3, ID) = 'Y'".
				if (!string.IsNullOrEmpty(clnWhere)) clnWhere += " AND ";
				clnWhere += "ONEX.SALESMANATREGION(" + Region.ID.ToString() +", ID) = 'Y'";
			}

			// When neither condition applies, the "RG" clause is removed rather than set to empty
			// text.
			if(string.IsNullOrEmpty(clnWhere))
				TLGrid.RemoveWhere("RG");
			else
				TLGrid.AddWhere("RG", clnWhere);

			TLGrid.Reset();
			PushFocus();
		}
		private void Region_Changed(object sender, RoutedEventArgs e)
		{
			if(Started)
				SetFilter();
		}
		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool ret = false;

			switch (Key) {
				case Key.Enter:
					Select();
					ret = true;
					break;
				case Key.Escape:
					Cancel();
					ret = true;
					break;
			}
			return ret;
		}

		private void Select()
		{
			if (this.IsValid() && TLGrid.HasRows())
			{
				try {
					FieldValue fv;
					fv = TLGrid.GetCurrentFieldValue("ID");
					if (fv.Present)
						RetParams.ID = (int)fv.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					fv = TLGrid.GetCurrentFieldValue("NAME");
					if (fv.Present)
						RetParams.Name = (string)fv.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
					// Also returns the region the list was filtered by, which is 0 when none is
					// chosen.
					RetParams.Region = Region.ID;

					RetParams.Cancelled = false;
					Close();
				} catch (Exception ex) {
					this.Invalidate();
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
		}
		private void Cancel()
		{
			Close();
		}
		public void PushFocus()
		{
			TLGrid.Focus();
		}

		private void Close_Click(object sender, MouseButtonEventArgs e)
		{
			Cancel();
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

		/// <summary>
		/// Selects only when Settings.AutoSelect is on and the current row's ID equals the given
		/// ID; otherwise the window stays open. Errors are shown without invalidating the window.
		/// </summary>
		public void TrySelect(int ID)
		{
			if (Settings.AutoSelect && this.IsValid() && TLGrid.HasRows())
			{
				try
				{
					FieldValue fv;

					fv = TLGrid.GetCurrentFieldValue("ID");
					if (fv.Present)
					{
						if ((int)fv.Value == ID)
							Select();
					}
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
		}

		private void Active_Click(object sender, RoutedEventArgs e)
		{
			if(Started)
				SetFilter();
		}
		/// <summary>
		/// Opens the OnLeave dialog modally for the current salesman and region. Focus returns to
		/// the grid whether or not the dialog opened.
		/// </summary>
		private void Leave_click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && TLGrid.HasRows()) {
				int ID = 0;
				try {
					FieldValue fv;
					fv = TLGrid.GetCurrentFieldValue("ID");
					if (fv.Present) {
						ID = (int)fv.Value;
						new OnLeave { SId = ID, RId = Region.ID, Owner = this}.ShowDialog();
					} else
						throw new DorlenoException(ErrorStrings.DataReadError);
				} catch (Exception ex) {
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
			PushFocus();
		}
	}
}
