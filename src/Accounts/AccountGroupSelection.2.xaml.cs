/*
 * A modal picker for one account group. On load it builds a two-column grid over a group table
 * and, when RetParams.ID is positive, moves to that group. Enter or the Select button copies the
 * current row's ID and NAME into RetParams, clears Cancelled and closes the window. Escape or
 * either cancel handler closes the window without writing to RetParams, so Cancelled keeps
 * whatever value the caller set. The caller must assign RetParams before the window loads, because
 * Window_Loaded reads RetParams.ID.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.Accounts
{
	public partial class AccountGroupSelection : Window
	{
		public ReturnValue RetParams { get; set; }

		public AccountGroupSelection()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();
				// A positive ID is a preselected group, so the grid is positioned on it, with the
				// key passed as text; zero or a negative ID leaves the grid where Start put it.
				if (RetParams.ID > 0)
					AccountGroupGrid.RepositionNew(RetParams.ID.ToString());
			}
			catch(Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}

			// Focus goes back to the grid even after a load error.
			PushFocus();
		}

		public void StartGrid()
		{
			DGridColumn dgc;

			dgc = new(DGridColumnType.TextBox, AccountGroupGrid);
			dgc.DataType = DGridDataType.String;
			dgc.Header = "Name";
			dgc.Footer = "";
			dgc.FieldName = "NAME";
			dgc.IsSortColumn = true;
			dgc.Width = 440.0;
			AccountGroupGrid.Columns.Add(dgc);

			dgc = new(DGridColumnType.TextBox, AccountGroupGrid);
			dgc.DataType = DGridDataType.Integer;
			dgc.Header = "ID";
			dgc.Footer = "";
			dgc.FieldName = "ID";
			// This hidden key column is where Select reads the chosen group's ID.
			dgc.IsPrimaryKey = true;
			dgc.Hidden = true;
			dgc.HorizontalContentAlignment = HorizontalAlignment.Right;
			AccountGroupGrid.Columns.Add(dgc);

			AccountGroupGrid.ProcessKey = ProcessKey;
			// A setting of "B" selects ONEX.ACCOUNTGROUP, and any other value selects
			// ONEX.ACCOUNTSGROUP.
			AccountGroupGrid.BrowseData = new SQLBrowse(AccountGroupGrid, ConnectionString.Database, Settings.AccountGrouping == "B" ? "ONEX.ACCOUNTGROUP" : "ONEX.ACCOUNTSGROUP", null, null);
			AccountGroupGrid.Start();
		}

		/// <summary>
		/// Returns true only for Enter and Escape, which marks the key as handled; every other key
		/// returns false.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool b = false;

			switch (Key)
			{
				case Key.Enter:
					Select();
					b = true;
					break;
				case Key.Escape:
					Cancel();
					b = true;
					break;
			}

			return b;
		}

		private void Select()
		{
			// If the grid is empty, nothing happens and the window stays open.
			if (this.IsValid() && AccountGroupGrid.HasRows())
			{
				try
				{
					FieldValue fv = AccountGroupGrid.GetCurrentFieldValue("ID");
					// ID is written before NAME is read, so a missing NAME leaves the new ID in
					// RetParams while Cancelled stays unchanged.
					if (fv.Present)
						RetParams.ID = (int)fv.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);

					fv = AccountGroupGrid.GetCurrentFieldValue("NAME");
					if (fv.Present)
						RetParams.Name = (string)fv.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);

					RetParams.Cancelled = false;
					Close();
				}
				catch(Exception ex)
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
			AccountGroupGrid.Focus();
		}

		void Close_Click(object sender, MouseButtonEventArgs e)
		{
			Cancel();
		}

		void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Cancel();
		}

		void Select_Click(object sender, RoutedEventArgs e)
		{
			Select();
			// If Select left the window open, for example on an empty grid, the grid takes focus
			// again.
			PushFocus();
		}

		void New_AccountGroup_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AccountGroups wnd = new();
				wnd.Owner = this;
				wnd.ShowDialog();
				// LastID is positive only when a group was added in that window; otherwise the
				// grid just refreshes in place.
				if (wnd.LastID > 0)
					 AccountGroupGrid.RepositionNew(wnd.LastID.ToString());
				else
					 AccountGroupGrid.RepositionRefresh();
			}
			catch(Exception ex)
			{
				ExceptionMessage.ShowError(ex, "Error");
			}

			PushFocus();
		}
	}
}
