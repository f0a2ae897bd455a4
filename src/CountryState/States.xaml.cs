/*
 * Lists ONEX.STATE rows in a DGrid and opens NewEditState to add or change one. The grid's columns
 * are defined first, then its browse source is set, then it is started, and on load it moves to
 * the row whose ID is Settings.StateId. New and Edit both pass an IOParams to a modal NewEditState
 * and update the grid when Done comes back true. Focus returns to the grid after each action, even
 * after an error.
 */
using System;

using System.Windows;


namespace Dorleno.CountryState
{
	public partial class States : System.Windows.Window
	{
		public States()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();
				// Runs after StartGrid, so the grid has been started before it is positioned.
				StateGrid.RepositionNew(Settings.StateId.ToString());
			}
			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}
			PushFocus();
		}
		public void StartGrid()
		{
			DGridColumn Column;
			Column = new DGridColumn(DGridColumnType.TextBox, StateGrid); Column.DataType = DGridDataType.String;
			Column.Header = "Name"; Column.Footer = "";
			Column.FieldName = "NAME"; Column.IsSortColumn = true;
			Column.FillGrid = true;
			StateGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, StateGrid); Column.DataType = DGridDataType.String;
			Column.Header = "C"; Column.Footer = "";
			Column.ToolTip = Settings.Global.StateType + " Code";
			Column.FieldName = "CODE";
			Column.HorizontalContentAlignment = HorizontalAlignment.Center;
			StateGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, StateGrid); Column.DataType = DGridDataType.String;
			Column.Header = "S";
			Column.ToolTip = "Short Name";
			Column.FieldName = "SHORTNAME";
			Column.HorizontalContentAlignment = HorizontalAlignment.Center;
			StateGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, StateGrid); Column.DataType = DGridDataType.Integer;
			Column.Header = "ID"; Column.Footer = "";
			Column.FieldName = "ID";
			// This hidden key column is where Edit reads the row's ID, and its values match the
			// IDs used for repositioning.
			Column.IsPrimaryKey = true;
			Column.Hidden = true;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			StateGrid.Columns.Add(Column);

			// All columns are added before the browse source is set and Start is called.
			StateGrid.BrowseData = new SQLBrowse(StateGrid, ConnectionString.Database, "ONEX.STATE", null, null);
			StateGrid.Start();
		}
		private void PushFocus()
		{
			StateGrid.Focus();
		}
		private void Close_Click(object sender, RoutedEventArgs e) { this.Close(); }

		private void New_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				try
				{
					IOParams Params = new IOParams();
					NewEditState NewWindow = new NewEditState();
					NewWindow.Params = Params;
					NewWindow.Owner = this;

					NewWindow.ShowDialog();

					// Once the dialog closes, Params.ID holds the ID returned for the new row, so
					// the grid moves onto it.
					if (Params.Done)
					{
						StateGrid.RepositionNew(Params.ID.ToString());
					}
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
			PushFocus();
		}

		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			// With no rows, Edit does nothing except return focus to the grid.
			if (this.IsValid() && StateGrid.HasRows())
			{
				try
				{
					IOParams Params = new IOParams();
					FieldValue Field = StateGrid.GetCurrentFieldValue("ID");
					// A current row with no ID value is reported as a read error instead of
					// opening an empty form.
					if (Field.Present)
					{
						Params.ID = (int)Field.Value;
						NewEditState EditWindow = new NewEditState();
						EditWindow.Params = Params;
						EditWindow.Owner = this;
						EditWindow.ShowDialog();

						if (Params.Done)
						{
							// An edit keeps the same ID, so the grid refreshes in place rather
							// than moving to another row.
							StateGrid.RepositionRefresh();
						}
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
			PushFocus();
		}
	}
}
