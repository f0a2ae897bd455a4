/*
 * Shows a browsable grid of the accounts in ONEX.ACCOUNT and opens the dialogs that create,
 * regroup, describe, attach to, address or delete the account on the current row. Window_Loaded
 * builds the grid through StartGrid and then sets Started, which the group and sort handlers check
 * so that selection changes made during loading neither filter nor re-sort the grid. Each row
 * action reads the fields it needs from the current row through GetCurrentFieldValue and throws
 * DataReadError when one is absent. It then opens a modal dialog owned by this window, repositions
 * or refreshes the grid as the action needs, and returns focus to the grid.
 * Settings.AccountGrouping decides which of the two group ID columns is filtered on and sent as a
 * parent.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

using Dorleno.PropertySystem;
using Dorleno.Communication;

namespace Dorleno.Accounts
{
	/// <summary>
	/// Interaction logic for AccountList.xaml
	/// </summary>
	public partial class AccountList : Window
	{
		/// <summary>
		/// When true, TrySelect closes the window as soon as a newly created account becomes the
		/// current row, leaving that account's ID in LastID.
		/// </summary>
		public bool AutoSelect = false;
		/// <summary>
		/// ID of the last account created through New_Click; stays 0 until one is created.
		/// </summary>
		public int LastID = 0;

		DataTable T = null;
		/// <summary>
		/// Stays false while the window loads, so Group_Changed and SortChanged ignore selection
		/// changes raised before the grid is built.
		/// </summary>
		bool Started = false;

		public AccountList()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			DButton.Visibility = Visibility.Collapsed;

			// This index is set before Started is true, so SortChanged does not re-sort the grid
			// here; StartGrid marks the matching sort column itself.
			SortOrder.SelectedIndex = Settings.AccountSort == "N" ? 0 : 1;

			Groups.ToolTip = "Accounts direcly under\nthe selected group are displayed";

			try
			{
				// A failure while building the grid is shown instead of propagated; Started is
				// still set below, and the row handlers each check IsValid before acting.
				StartGrid();
			}
			catch (Exception Ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(Ex, this.Title);
			}

			Started = true;
			PushFocus();
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		public void PushFocus()
		{
			AccountGrid.Focus();
		}

		public void StartGrid()
		{
			// Builds the visible Name, Code and group-name columns, then the hidden ID, group ID,
			// type and country columns. The sort column is Name when Settings.AccountSort is "N"
			// and Code otherwise, and only one of the two is marked.
			DGridColumn C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Name";
			C.Footer = "";
			C.FieldName = "NAME";
			if (Settings.AccountSort == "N")
			{
				C.IsSortColumn = true;
			}
			C.FillGrid = true;
			AccountGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Code";
			C.Footer = "";
			C.FieldName = "CODE";
			if (Settings.AccountSort != "N")
			{
				C.IsSortColumn = true;
			}
			AccountGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Account Group";
			C.Footer = "";
			C.FieldName = "GNAME";
			// The group name is not a stored field but the result of ONEX.GETACCOUNTGROUP, called
			// with the grouping setting and both group IDs of the row.
			C.Function = "ONEX.GETACCOUNTGROUP ('" + Settings.AccountGrouping + "', ACCOUNTGROUP, ACCOUNTSGROUP)";
			C.Width = 440;
			AccountGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
			C.DataType = DGridDataType.Integer;
			C.Header = "ID";
			C.Footer = "";
			C.FieldName = "ID";
			C.IsPrimaryKey = true; // DGrid will take care of WHERE
			C.Hidden = true;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			AccountGrid.Columns.Add(C);

			// Both group ID columns are loaded, hidden, so that Edit_Click can read whichever one
			// Settings.AccountGrouping selects.
			C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
			C.DataType = DGridDataType.Integer;
			C.Header = "BID";
			C.Footer = "";
			C.FieldName = "ACCOUNTGROUP";
			C.Hidden = true;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			AccountGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
			C.DataType = DGridDataType.Integer;
			C.Header = "AID";
			C.Footer = "";
			C.FieldName = "ACCOUNTSGROUP";
			C.Hidden = true;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			AccountGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Type";
			C.Footer = "";
			C.FieldName = "TYPE";
			C.Hidden = true;
			AccountGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "Country";
            C.Footer = "";
            C.FieldName = "COUNTRY";
            // COUNTRY is computed for each row by ONEX.GETACCOUNTCOUNTRY from the account ID, and
            // is read by Ship_Click and POS_Click.
            C.Function = "ONEX.GETACCOUNTCOUNTRY (ID) AS COUNTRY";
            C.Hidden = true;
            AccountGrid.Columns.Add(C);

            // Columns, data source and key handler are all set before Start is called.
            AccountGrid.BrowseData = new SQLBrowse(AccountGrid, ConnectionString.Database, "ONEX.ACCOUNT", null, null);
			AccountGrid.ProcessKey = new DGridProcessKey(ProcessKey);

			AccountGrid.Start();
		}

		/// <summary>
		/// Handles F2 by flipping the sort choice between index 0 (Name) and index 1 (Code), the
		/// mapping that SortChanged uses. It returns true only for F2, so every other key is left
		/// to the grid.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool IsHandled = false;

			if (Key == Key.F2)
			{
				SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0) ? 1 : 0;
				IsHandled = true;
			}

			return IsHandled;
		}

		public void SetFilter()
		{
			// A group ID of 0 or less means no group is selected, so the "AG" condition is removed
			// and all accounts show. For example, with grouping "B" and group 12 the condition is
			// ACCOUNTGROUP = 12, while any other grouping value gives ACCOUNTSGROUP = 12.
			if (Groups.ID > 0)
			{
				string W = (Settings.AccountGrouping == "B" ?  "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " = " + Groups.ID.ToString();
				AccountGrid.AddWhere("AG", W);
			}
			else
			{
				AccountGrid.RemoveWhere("AG", true);
			}
			// Reset reloads the grid so that the added or removed condition takes effect.
			AccountGrid.Reset();
		}

		private void Group_Changed(object sender, RoutedEventArgs e)
		{
			if (Started)
			{
				SetFilter();
				PushFocus();
			}
		}

		private void SortChanged(object sender, SelectionChangedEventArgs e)
		{
			if (Started)
			{
				if (SortOrder.SelectedIndex == 0)
				{
					AccountGrid.SetSortColumn("NAME");
				}
				else
				{
					AccountGrid.SetSortColumn("CODE");
				}
				// Reset reloads the rows in the newly chosen order.
				AccountGrid.Reset();

				PushFocus();
			}
		}

        private void Account_Tree_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // The tree dialog is only shown; the grid is not refreshed afterwards.
                AccountsTree ST = new AccountsTree() { Owner = this };
                ST.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        private void New_Click(Object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				try
				{
					IOParams P = new IOParams();
					P.ParentID = Groups.ID; // ALWAYS send to selected group
					NewAccount NA = new NewAccount() { Params = P, Owner = this };
					NA.ShowDialog();
					// NA.Params is the same object as P, so the ID that the dialog stores is read
					// back from P.
					if (NA.Params.Done)
					{
						LastID = P.ID;
						// The grid moves to the new row by its key. TrySelect then closes the
						// window if AutoSelect is on and that row became current.
						AccountGrid.RepositionNew(P.ID.ToString());
						TrySelect();
					}
				}
				catch (Exception Ex)
				{
					ExceptionMessage.ShowError(Ex, this.Title);
				}
			}

			PushFocus();
		}

		/// <summary>
		/// Closes the window only when AutoSelect is on, the grid has rows and the current row's ID
		/// equals LastID. If repositioning left a different row current, the window stays open.
		/// </summary>
		public void TrySelect()
		{
			if (this.AutoSelect == true)
			{
				if (this.IsValid() && AccountGrid.HasRows())
				{
					try
					{
						FieldValue V = AccountGrid.GetCurrentFieldValue("ID");
						if (V.Present)
						{
							if ((int)V.Value == LastID)
							{
								this.Close();
							}
						}
					}
					catch (Exception Ex)
					{
						ExceptionMessage.ShowError(Ex, this.Title);
					}
				}
			}
		}

		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && AccountGrid.HasRows())
			{
				try
				{
					// Collects the ID, Name, Code, Type and parent group of the current row. Any
					// absent value throws DataReadError, which the catch below shows without the
					// dialog being opened.
					IOParams P = new IOParams();
					FieldValue V = AccountGrid.GetCurrentFieldValue("ID");
					if (V.Present)
					{
						P.ID = (int)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					V = AccountGrid.GetCurrentFieldValue("NAME");
					if (V.Present)
					{
						P.Name = (string)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					V = AccountGrid.GetCurrentFieldValue("CODE");
					if (V.Present)
					{
						P.Code = (string)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					V = AccountGrid.GetCurrentFieldValue("TYPE");
					if (V.Present)
					{
						P.Type = (string)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}

					// The parent is read from the same group column that SetFilter filters on,
					// chosen by Settings.AccountGrouping.
					if (Settings.AccountGrouping == "B")
					{
						V = AccountGrid.GetCurrentFieldValue("ACCOUNTGROUP");
					}
					else
					{
						V = AccountGrid.GetCurrentFieldValue("ACCOUNTSGROUP");
					}

					if (V.Present)
					{
						P.ParentID = (int)V.Value;
					}
					else
					{ 
						throw new DorlenoException(ErrorStrings.DataReadError);
					}

					ChangeAccountGroup CAG = new ChangeAccountGroup() { Params = P, Owner = this };
					CAG.ShowDialog();
					// The grid is refreshed only if the dialog reports the change as done.
					if (P.Done)
					{
						AccountGrid.RepositionRefresh();
					}
				}
				catch (Exception Ex)
				{
					ExceptionMessage.ShowError(Ex, this.Title);
				}
			}
			PushFocus();
		}

		private void Properties_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && AccountGrid.HasRows())
			{
				try
				{
					int ID = 0;
					string Name = "";

					FieldValue V = AccountGrid.GetCurrentFieldValue("ID");
					if (V.Present)
					{
						ID = (int)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					V = AccountGrid.GetCurrentFieldValue("NAME");
					if (V.Present)
					{
						Name = (string)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}

					// The property dialog gets the account's name and ID under the type code "A",
					// the same code that Attachments_Click passes below.
					PropertyParams P = new PropertyParams(Name, "A", ID, 0, 0);

					GetProperty F = new GetProperty() { IOParams = P, Owner = this };
					F.ShowDialog();
				}
				catch (Exception Ex)
				{
					ExceptionMessage.ShowError(Ex, this.Title);
				}
			}
			PushFocus();
		}

		private void Ship_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && AccountGrid.HasRows())
			{
				try
				{
					IOParams P = new IOParams();
					FieldValue V = AccountGrid.GetCurrentFieldValue("ID");
					if (V.Present)
					{
						P.ID = (int)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					V = AccountGrid.GetCurrentFieldValue("NAME");
					if (V.Present)
					{
						P.Name = (string)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					
                    // COUNTRY comes from the hidden computed column; when it is absent, the dialog
                    // is not opened, just as for the other fields.
                    V = AccountGrid.GetCurrentFieldValue("COUNTRY");
                    if (V.Present)
                    {
                        P.Country = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    ShipAddress Address = new ShipAddress() { Params = P, Owner = this };
					Address.ShowDialog();
				}
				catch (Exception Ex)
				{
					ExceptionMessage.ShowError(Ex, this.Title);
				}
			}
			PushFocus();
		}

		private void POS_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && AccountGrid.HasRows())
			{
				try
				{
					IOParams P = new IOParams();
					FieldValue V = AccountGrid.GetCurrentFieldValue("ID");
					if (V.Present)
					{
						P.ID = (int)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					V = AccountGrid.GetCurrentFieldValue("NAME");
					if (V.Present)
					{
						P.Name = (string)V.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}

                    V = AccountGrid.GetCurrentFieldValue("COUNTRY");
                    if (V.Present)
                    {
                        P.Country = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    POSAddress Address = new POSAddress() { Params = P, Owner = this };
					Address.ShowDialog();

					// Unlike Ship_Click, this refreshes the grid after the dialog whatever the
					// dialog did.
					AccountGrid.RepositionRefresh();
				}
				catch (Exception Ex)
				{
					ExceptionMessage.ShowError(Ex, this.Title);
				}
			}
			PushFocus();
		}

        private void Delete_Click(Object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AccountGrid.HasRows())
            {
                // Both values are read before the question is asked; if either is absent, nothing
                // is deleted and no error is shown.
                FieldValue IDV = AccountGrid.GetCurrentFieldValue("ID");
                FieldValue NameV = AccountGrid.GetCurrentFieldValue("NAME");
                if (IDV.Present && NameV.Present)
                {
                    string Name = (string)NameV.Value;
                    MessageBoxResult R = MessageBox.Show((Name + "\nAre you sure you want to delete this Account ?"), this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (R == MessageBoxResult.Yes)
                    {
                        // E keeps NoError unless the catch stores the result of ShowError, so the
                        // row is removed from the grid only after the procedure ran without an
                        // exception.
                        ErrorReturnResult E = ErrorReturnResult.NoError;

                        int ID = (int)IDV.Value;
                        SqlConnection C = null;
                        try
                        {
                            C = ConnectionString.GetConnection();
                            SqlCommand Cmd = new SqlCommand("EXEC ONEX.DELETEACCOUNT @OPERATOR, @SESSION, @ACCOUNT; ", C);
                            // A CommandTimeout of 0 lets the delete procedure run with no time
                            // limit.
                            Cmd.CommandTimeout = 0x00;
                            Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Cmd.Parameters.AddWithValue("@ACCOUNT", ID);
                            Cmd.ExecuteNonQuery();
                        }
                        catch (Exception Ex)
                        {
                            E = ExceptionMessage.ShowError(Ex, "Delete Account");
                        }
                        finally
                        {
                            // The connection is closed in finally whether the command succeeded or
                            // threw.
                            ConnectionString.CloseConnection(C);
                        }
                        if (E == ErrorReturnResult.NoError)
                        {
                            AccountGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }

        private void Attach_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AccountGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    string Name = "";

                    FieldValue V = AccountGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                    {
                        ID = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    V = AccountGrid.GetCurrentFieldValue("NAME");
                    if (V.Present)
                    {
                        Name = (string)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Attachments F = new Attachments() { EId = ID, Type = "A", EntityName = Name, Owner = this };
                    F.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }
    }
}
