/*
 * Lists the machines of the current location from PELRINEX.MACHINE and opens dialogs to add or edit
 * a machine or to manage reasons. Window_Loaded builds the columns, binds an SQLBrowse to the
 * table and applies the location filter. New and Edit pass an IOParams to NewEditMachine; when the
 * dialog sets Done, the grid moves to the new row or refreshes the current one. Each handler ends
 * by returning focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
	/// <summary>
	/// Interaction logic for Machines.xaml
	/// </summary>
	public partial class Machines : System.Windows.Window
	{
		/// <summary>
		/// Id of the last machine created in this window; it stays 0 until New succeeds.
		/// </summary>
		public int LastID = 0;

		public Machines()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		#region Window Methods
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();
			}
			catch (Exception E)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(E, Title);
			}
			PushFocus();
		}

		public void StartGrid()
		{
			DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, MachineGrid)
			{
				DataType = DGridDataType.String,
				Header = "Name",
				Footer = "",
				FieldName = "NAME",
				IsSortColumn = true,
				Width = 360,
			};
			MachineGrid.Columns.Add(Col);

			// ACTIVE is shown as a check box that is ticked only when the value is "Y".
			Col = new DGridColumn(DGridColumnType.CheckBox, MachineGrid)
			{
				Header = "A",
				ToolTip = "Available",
				Footer = "",
				FieldName = "ACTIVE",
				GetBool = (x) =>  { return x == "Y" ? true : false; },
				HorizontalContentAlignment = HorizontalAlignment.Center
			};
			MachineGrid.Columns.Add(Col);

			// The hidden primary-key column supplies the ID that Edit_Click reads and that
			// RepositionNew looks up.
			Col = new DGridColumn(DGridColumnType.TextBox, MachineGrid)
			{
				DataType = DGridDataType.Integer,
				Header = "ID",
				Footer = "",
				FieldName = "ID",
				IsPrimaryKey = true,
				Hidden = true,
				HorizontalContentAlignment = HorizontalAlignment.Right
			};
			MachineGrid.Columns.Add(Col);

			MachineGrid.BrowseData = new SQLBrowse(MachineGrid, ConnectionString.Database, "PELRINEX.MACHINE", null, null);
			MachineGrid.Start();

			SetFilter();
		}

		public void SetFilter()
		{
			// Adds a where clause under the key "FILTER" that limits rows to Settings.Location,
			// then Reset reloads the grid with it.
			string SQLString = "LOCATION = " + Settings.Location;
			MachineGrid.AddWhere("FILTER", SQLString);
			MachineGrid.Reset();
			PushFocus();
		}

		private void PushFocus()
		{
			MachineGrid.Focus();
		}

		private void New_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				try
				{
					IOParams Params = new IOParams();
					NewEditMachine AddWindow = new NewEditMachine() { Params = Params, Owner = this };
					AddWindow.ShowDialog();

					if (Params.Done)
					{
						// Only when the dialog reports Done are its new ID stored and the grid
						// moved to that row.
						LastID = Params.ID;
						MachineGrid.RepositionNew(Params.ID.ToString());
					}
				}
				catch (Exception E)
				{ ExceptionMessage.ShowError(E, Title); }
			}
			PushFocus();
		}

		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && MachineGrid.HasRows())
			{
				try
				{
					IOParams Params = new IOParams();
					// If the current row has no ID value, a DataReadError is raised and shown by
					// the catch, and no dialog opens.
					FieldValue Value = MachineGrid.GetCurrentFieldValue("ID");
					if (Value.Present)
					{
						Params.ID = (int)Value.Value;
						NewEditMachine AddWindow = new NewEditMachine() { Params = Params, Owner = this };
						AddWindow.ShowDialog();

						if (Params.Done)
							MachineGrid.RepositionRefresh();
					}
					else
						throw new DorlenoException(ErrorStrings.DataReadError);
				}
				catch (Exception E)
				{ ExceptionMessage.ShowError(E, Title); }
			}
			PushFocus();
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Reason_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MUReasonList MUReasonList = new MUReasonList() {Owner=this};
				MUReasonList.ShowDialog();
			}
			catch (Exception E)
			{ ExceptionMessage.ShowError(E, Title); }

			PushFocus();
		}
		#endregion
	}
}
