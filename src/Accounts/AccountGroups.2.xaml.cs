/*
 * Manages account groups through two views of the same table. One is a flat, editable grid. The
 * other is a read-only tree built from a separate query ordered by LISTORDER. New, Edit and Delete
 * all act on the grid's current row. New and Edit pass values to NewAccountGroup or
 * EditAccountGroup through a shared IOParams object, and Delete runs a stored procedure; each then
 * repositions the grid. The tree is rebuilt only on load and by RefreshTree. LastID lets the
 * window that opened this one find the last group created here.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.Accounts
{
	public partial class AccountGroups : Window
	{
		/// <summary>
		/// Stays zero unless New_Click gets Done back from the dialog; AccountGroupSelection reads
		/// it after ShowDialog returns.
		/// </summary>
		public int LastID = 0;

		public AccountGroups()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();
				// The grid is started first, and the tree then takes the grid's rendered height.
				TreeGrid.Height = GroupGrid.ActualHeight;
				BuildGroupTree();
			}
			catch(Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}

			PushFocus();
		}

		public void StartGrid()
		{
			DGridColumn dgc;

			dgc = new(DGridColumnType.TextBox, GroupGrid);
			dgc.DataType = DGridDataType.String;
			dgc.Header = "Name";
			dgc.Footer = "";
			dgc.FieldName = "NAME";
			dgc.IsSortColumn = true;
			dgc.FillGrid = true;
			GroupGrid.Columns.Add(dgc);

			dgc = new(DGridColumnType.TextBox, GroupGrid);
			dgc.DataType = DGridDataType.Integer;
			dgc.Header = "ID";
			dgc.Footer = "";
			dgc.FieldName = "ID";
			dgc.IsPrimaryKey = true;
			dgc.Hidden = true;
			dgc.HorizontalContentAlignment = HorizontalAlignment.Right;
			GroupGrid.Columns.Add(dgc);

			// PARENT, LISTORDER, BUILTIN and TYPE are hidden but still loaded, because Edit_Click
			// reads all of them from the current row.
			dgc = new(DGridColumnType.TextBox, GroupGrid);
			dgc.DataType = DGridDataType.Integer;
			dgc.Header = "PARENT";
			dgc.Footer = "";
			dgc.FieldName = "PARENT";
			dgc.Hidden = true;
			dgc.HorizontalContentAlignment = HorizontalAlignment.Right;
			GroupGrid.Columns.Add(dgc);

			dgc = new(DGridColumnType.TextBox, GroupGrid);
			dgc.DataType = DGridDataType.Integer;
			dgc.Header = "LISTORDER";
			dgc.Footer = "";
			dgc.FieldName = "LISTORDER";
			dgc.Hidden = true;
			dgc.HorizontalContentAlignment = HorizontalAlignment.Right;
			GroupGrid.Columns.Add(dgc);

			dgc = new(DGridColumnType.CheckBox, GroupGrid);
			dgc.Header = "T";
			dgc.Footer = "";
			dgc.ToolTip = "Part of Trading Account";
			dgc.FieldName = "TRADING";
			// The field holds text, and only exactly "Y" shows as checked, so "y", "N" or null all
			// show unchecked.
			dgc.GetBool = delegate (string Value)
			{
				return (Value == "Y");
			};
			dgc.HorizontalContentAlignment = HorizontalAlignment.Center;
			GroupGrid.Columns.Add(dgc);

			dgc = new(DGridColumnType.TextBox, GroupGrid);
			dgc.DataType = DGridDataType.String;
			dgc.Header = "S";
			dgc.ToolTip = "Schedule";
			dgc.Footer = "";
			dgc.FieldName = "SCHEDULE";
			GroupGrid.Columns.Add(dgc);

			dgc = new(DGridColumnType.CheckBox, GroupGrid);
			dgc.Header = "R";
			dgc.Footer = "";
			dgc.ToolTip = "Show Amount Below Sub-Groups in Quick Reports";
			dgc.FieldName = "TOTAL";
			dgc.GetBool = delegate (string Value)
			{
				return (Value == "Y");
			};
			dgc.HorizontalContentAlignment = HorizontalAlignment.Center;
			GroupGrid.Columns.Add(dgc);

			dgc = new(DGridColumnType.TextBox, GroupGrid);
			dgc.DataType = DGridDataType.String;
			dgc.Header = "B";
			dgc.Footer = "";
			dgc.FieldName = "BUILTIN";
			dgc.Hidden = true;
			GroupGrid.Columns.Add(dgc);

			dgc = new(DGridColumnType.TextBox, GroupGrid);
			dgc.DataType = DGridDataType.String;
			dgc.Header = "TY";
			dgc.Footer = "";
			dgc.FieldName = "TYPE";
			dgc.Hidden = true;
			GroupGrid.Columns.Add(dgc);

			dgc = new(DGridColumnType.TextBox, GroupGrid);
			dgc.DataType = DGridDataType.String;
			dgc.Header = "Type";
			dgc.Footer = "";
			dgc.FieldName = "TNAME";
			// TNAME is computed from a SQL expression: TYPE 'C' gives Customers, 'V' Vendors, 'F'
			// Fixed Assets, and anything else an empty string.
			dgc.Function = "IIF(TYPE = 'C', 'Customers', IIF(TYPE = 'V', 'Vendors', IIF(TYPE = 'F', 'Fixed Assets', ''))) AS TNAME";
			GroupGrid.Columns.Add(dgc);

			// Uses the same "B" test as BuildGroupTree and Delete_Click, so all three read or
			// change the same table.
			GroupGrid.BrowseData = new SQLBrowse(GroupGrid, ConnectionString.Database, Settings.AccountGrouping == "B" ? "ONEX.ACCOUNTGROUP" : "ONEX.ACCOUNTSGROUP", null, null);
			GroupGrid.Start();
		}

		void Window_Close(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Fetches every group once, ordered by LISTORDER. Each row with PARENT 0 becomes a root,
		/// and Traverse attaches its descendants, so siblings appear in LISTORDER order at every
		/// level.
		/// </summary>
		private void BuildGroupTree()
		{
			DataTable dt = null;

			ErrorReturnResult Result = ErrorReturnResult.NoError;
			SqlConnection Connection = null;

			try
			{
				Connection = ConnectionString.GetConnection();
				// The table name is one of two fixed strings chosen by the setting.
				SqlCommand dcmd = new("SELECT ID, NAME, PARENT, SCHEDULE, TOTAL, LISTORDER FROM " + (Settings.AccountGrouping == "B" ? "ONEX.ACCOUNTGROUP" : "ONEX.ACCOUNTSGROUP") + " ORDER BY LISTORDER; ", Connection);
				DataSet dset = new();
				SqlDataAdapter da = new(dcmd);
				da.Fill(dset, "T");
				dt = dset.Tables["T"];
			}
			catch(Exception ex)
			{
				// On a read error, Result is not NoError, so the existing tree is kept rather than
				// cleared.
				Result = ExceptionMessage.ShowError(ex, "Group Tree Read Error");
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
			}

			if (Result == ErrorReturnResult.NoError)
			{
				GroupTree.Items.Clear();
				foreach (DataRow r in dt.Rows)
				{
					// Only PARENT 0 rows are roots; a row whose PARENT matches no ID never appears
					// in the tree.
					if ((int)r["PARENT"] == 0)
					{
						int ID = (int)r["ID"];
						TreeViewItem item = new();
						// The header is two runs: the name in the highlight brush, then a gray 9pt
						// tail of five spaces, the schedule and "+" when TOTAL is "Y". For
						// example, schedule "A" with TOTAL "Y" shows as "     A+".
						item.Header =
							InlinesBuilder.AddText(InlinesBuilder.AddText(new TextBlock(), (string)r["NAME"], FontStyles.Normal, FontWeights.Normal, Settings.Global.HighlightTextBoxBrush, CommonProperties.DefaultFontSize, "Arial", null),
							"     " + (string)r["SCHEDULE"] + ((string)r["TOTAL"] == "Y" ? "+" : ""), FontStyles.Normal, FontWeights.Normal, System.Windows.Media.Brushes.Gray, 9, "Arial", null);
						item.IsExpanded = true;
						GroupTree.Items.Add(item);
						Traverse(item, dt, ID);
					}
				}
			}
		}

		/// <summary>
		/// Adds under TV every row whose PARENT equals ParentID, then recurses on each one. The
		/// whole table is scanned again at every node, and children are drawn in the label brush
		/// instead of the root highlight.
		/// </summary>
		private void Traverse(TreeViewItem TV, DataTable T, int ParentID)
		{
			foreach (DataRow r in T.Rows)
			{
				if ((int)r["PARENT"] == ParentID)
				{
					TreeViewItem item = new();
					item.Header =
						InlinesBuilder.AddText(InlinesBuilder.AddText(new TextBlock(), (string)r["NAME"], FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, CommonProperties.DefaultFontSize, "Arial", null),
						"     " + (string)r["SCHEDULE"] + ((string)r["TOTAL"] == "Y" ? "+" : ""), FontStyles.Normal, FontWeights.Normal, System.Windows.Media.Brushes.Gray, 9, "Arial", null);
					item.IsExpanded = true;
					TV.Items.Add(item);
					int ID = (int)r["ID"];
					Traverse(item, T, ID);
				}
			}
		}

		/// <summary>
		/// Re-reads the tree from the database; the grid itself is not reloaded.
		/// </summary>
		private void RefreshTree(object sender, RoutedEventArgs e)
		{
			BuildGroupTree();
			PushFocus();
		}

		private void PushFocus()
		{
			GroupGrid.Focus();
		}

		/// <summary>
		/// Opens the accounts tree modally; neither the grid nor the tree is refreshed when it
		/// closes.
		/// </summary>
		private void AccountsTree(object sender, RoutedEventArgs e)
		{
			try
			{
				AccountsTree wnd = new();
				wnd.Owner = this;
				wnd.ShowDialog();
			}
			catch(Exception ex)
			{
				ExceptionMessage.ShowError(ex, this.Title);
			}

			PushFocus();
		}

		void Close_Click(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

		void New_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				try
				{
					IOParams p = new();
					// The selected row's ID becomes the parent, so the new group is created as a
					// child of the current one.
					FieldValue fv = GroupGrid.GetCurrentFieldValue("ID");
					if (fv.Present)
						p.ParentID = (int)fv.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);

					NewAccountGroup wnd = new();
					wnd.Params = p;
					wnd.Owner = this;
					wnd.ShowDialog();
					// The dialog sets Done and ID on the same IOParams instance, so they are read
					// back here after it closes.
					if (p.Done)
					{
						LastID = p.ID;
						GroupGrid.RepositionNew(p.ID.ToString());
					}
				}
				catch(Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
				
			PushFocus();
		}

		void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && GroupGrid.HasRows())
			{
				try
				{
					IOParams p = new IOParams();
					FieldValue fv1 = GroupGrid.GetCurrentFieldValue("ID");
					FieldValue fv2 = GroupGrid.GetCurrentFieldValue("PARENT");
					FieldValue fv3 = GroupGrid.GetCurrentFieldValue("NAME");
					FieldValue fv4 = GroupGrid.GetCurrentFieldValue("LISTORDER");
					FieldValue fv5 = GroupGrid.GetCurrentFieldValue("TRADING");
					FieldValue fv6 = GroupGrid.GetCurrentFieldValue("BUILTIN");
					FieldValue fv7 = GroupGrid.GetCurrentFieldValue("SCHEDULE");
					FieldValue fv8 = GroupGrid.GetCurrentFieldValue("TOTAL");
					FieldValue fv9 = GroupGrid.GetCurrentFieldValue("TYPE");
					// All nine fields must be present; if any one is missing, DataReadError is
					// thrown and no dialog opens.
					if (fv1.Present && fv2.Present && fv3.Present && fv4.Present && fv5.Present && fv6.Present && fv7.Present && fv8.Present && fv9.Present)
					{
						p.ID = (int)fv1.Value;
						p.ParentID = (int)fv2.Value;
						p.Name = (string)fv3.Value;
						p.ListOrder = (int)fv4.Value;
						// The flag columns are stored as text, and only "Y" becomes true.
						p.IsTrading = ((string)fv5.Value == "Y");
						p.IsBuiltIn = ((string)fv6.Value == "Y");
						p.Schedule = (string)fv7.Value;
						p.IsTotal = ((string)fv8.Value == "Y");
						p.Type = (string)fv9.Value;

						EditAccountGroup wnd = new();
						wnd.Params = p;
						wnd.Owner = this;
						wnd.ShowDialog();
						// Only the grid is refreshed here, so the tree shows old names until
						// RefreshTree runs.
						if (p.Done)
						{
							GroupGrid.RepositionRefresh();
						}
					}
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
				}
				catch(Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}

			PushFocus();
		}

		void Delete_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && GroupGrid.HasRows())
			{
				FieldValue fv1 = GroupGrid.GetCurrentFieldValue("ID");
				FieldValue fv2 = GroupGrid.GetCurrentFieldValue("NAME");
				if (fv1.Present && fv2.Present)
				{
					// The group name is shown above the question, and answering No changes
					// nothing.
					if (System.Windows.MessageBox.Show((string)fv2.Value + "\nDelete this group ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						ErrorReturnResult Result = ErrorReturnResult.NoError;
						int ID = (int)fv1.Value;
						SqlConnection Connection = null;
						try
						{
							Connection = ConnectionString.GetConnection();
							// The procedure name is one of two fixed names, while operator,
							// session and ID are passed as parameters.
							SqlCommand dcmd = new("EXEC " + (Settings.AccountGrouping == "B" ? "ONEX.DELETEACCOUNTGROUP" : "ONEX.DELETEACCOUNTSGROUP") + " @OPERATOR, @SESSION, @ID; ", Connection);
							dcmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
							dcmd.Parameters.AddWithValue("@SESSION", Settings.Session);
							dcmd.Parameters.AddWithValue("@ID", ID);
							dcmd.ExecuteNonQuery();
						}
						catch(Exception ex)
						{
							Result = ExceptionMessage.ShowError(ex, "Delete Group");
						}
						finally
						{
							ConnectionString.CloseConnection(Connection);
						}

						// The row is dropped from the grid only if the procedure ran without
						// error; otherwise the error is shown and the row stays.
						if (Result == ErrorReturnResult.NoError)
							GroupGrid.RepositionDelete();
					}
				}
			}

			// Focus returns to the grid on every path, including a declined or failed delete.
			PushFocus();
		}
	}
}
