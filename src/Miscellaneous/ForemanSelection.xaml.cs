/*
 * Lets the user pick one foreman of the current site from a grid and hands the choice back through
 * RetParams. On load the grid gets its columns, a SQL browse over ONEX.FOREMAN and a LOCATION
 * filter from Settings.Location, then moves to RetParams.ID if the caller set one. Enter or the
 * Select button copies the current row's ID, NAME and LOCATION into RetParams, clears Cancelled
 * and closes. Escape or Cancel closes and leaves RetParams as the caller left it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
	public partial class ForemanSelection : System.Windows.Window
	{
		/// <summary>
		/// Filled by the caller before the window is shown, where an ID above zero preselects that
		/// row, and read back after the window closes.
		/// </summary>
		public ReturnValue RetParams;

		public ForemanSelection()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();
				// An ID of zero or below skips repositioning.
				if (RetParams.ID > 0)
					ForemanGrid.RepositionNew(RetParams.ID.ToString());
			}
			catch (Exception ex)
			{
				// A failure while building or filtering the grid marks the window through
				// WinExtension.Invalidate, and Select checks WinExtension.IsValid before reading
				// any row.
				WinExtension.Invalidate(this);
				ExceptionMessage.ShowError(ex, Title);
			}
			PushFocus();
		}

        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, ForemanGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            Column.IsSortColumn = true;
            ForemanGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ForemanGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Location";
            Column.Footer = "";
            Column.FieldName = "LNAME";
            // The site name comes from ONEX.GETLOCATION applied to LOCATION in the query, aliased
            // LNAME to match FieldName.
            Column.Function = "ONEX.GETLOCATION(LOCATION) AS LNAME";
            ForemanGrid.Columns.Add(Column);
            // LOCATION and ID are hidden but kept as columns so Select can read them from the
            // current row with GetCurrentFieldValue.
            Column = new DGridColumn(DGridColumnType.TextBox, ForemanGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "L";
            Column.Footer = "";
            Column.FieldName = "LOCATION";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ForemanGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ForemanGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ForemanGrid.Columns.Add(Column);
            ForemanGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            ForemanGrid.BrowseData = new SQLBrowse(ForemanGrid, ConnectionString.Database, "ONEX.FOREMAN", null, null);
            ForemanGrid.Start();
            SetFilter();
        }

        public void SetFilter()
        {
            // Restricts rows to the current site, e.g. Settings.Location 3 gives the condition
            // LOCATION = 3, stored under the key FILTER.
            string FilterString = "LOCATION = " + Settings.Location.ToString();
            ForemanGrid.AddWhere("FILTER", FilterString);
            ForemanGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, so the grid learns the key was handled; every
        /// other key returns false.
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
            if (!WinExtension.IsValid(this))
                return;
            // With an empty grid nothing is read and the window stays open.
            if (ForemanGrid.HasRows())
            {
                try
                {
                    // Each field must be Present or a DataReadError is thrown; fields are assigned
                    // in turn, so a failure on NAME or LOCATION leaves ID already overwritten in
                    // RetParams.
                    FieldValue currentFieldValue = ForemanGrid.GetCurrentFieldValue("ID");
                    if (currentFieldValue.Present)
                        RetParams.ID = (int)currentFieldValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    currentFieldValue = ForemanGrid.GetCurrentFieldValue("NAME");
                    if (currentFieldValue.Present)
                        RetParams.Name = (string)currentFieldValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    currentFieldValue = ForemanGrid.GetCurrentFieldValue("LOCATION");
                    if (currentFieldValue.Present)
                        RetParams.Location = (int)currentFieldValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    // Cancelled is cleared only here, since the cancel paths never touch
                    // RetParams.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception ex)
                {
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

		#region "Methods"
		public void PushFocus()
		{
			ForemanGrid.Focus();
		}
		#endregion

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
			// Refocuses the grid for the cases where Select leaves the window open, such as no
			// rows or an error.
			PushFocus();
		}
	}
}
