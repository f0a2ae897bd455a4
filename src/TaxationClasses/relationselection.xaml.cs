/*
 * Shows the rows of ONEX.RELATION in a grid and lets the user choose one. Enter or the Select
 * button copies the current row's ID and NAME into RetParams and marks it as not cancelled.
 * Escape, Cancel or the close button shut the window without touching RetParams. The caller must
 * set RetParams before the window loads, because loading reads its ID to preselect a row.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
namespace Dorleno.TaxationClasses
{
	public partial class RelationSelection : Window
	{
		/// <summary>
		/// Shared with the caller: its ID on entry picks the starting row, and ID, Name and
		/// Cancelled carry the result back.
		/// </summary>
		public ReturnValue RetParams
		{
			get;
			set;
		}
		public RelationSelection()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				this.StartGrid();
				// An ID above zero moves the grid to that relation, using the hidden ID column as
				// the key.
				if (RetParams.ID > 0)
				{
					RelationGrid.RepositionNew(RetParams.ID.ToString());
				}
			}
			catch (Exception Ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(Ex, this.Title);
			}
			this.PushFocus();
		}
		public void StartGrid()
		{
			DGridColumn SelectColumn = new DGridColumn(DGridColumnType.TextBox, RelationGrid);
			SelectColumn.DataType = DGridDataType.String;
			SelectColumn.Header = "Name";
			SelectColumn.Footer = "";
			SelectColumn.FieldName = "NAME";
			SelectColumn.IsSortColumn = true;
			SelectColumn.Width = 360;
			SelectColumn.FillGrid = true;
			RelationGrid.Columns.Add(SelectColumn);
			SelectColumn = new DGridColumn(DGridColumnType.TextBox, RelationGrid);
			SelectColumn.DataType = DGridDataType.Integer;
			SelectColumn.Header = "ID";
			SelectColumn.Footer = "";
			SelectColumn.FieldName = "ID";
			// The hidden ID column is the key that RepositionNew matches on and that Select reads
			// back.
			SelectColumn.IsPrimaryKey = true;
			SelectColumn.Hidden = true;
			SelectColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			RelationGrid.Columns.Add(SelectColumn);
			RelationGrid.ProcessKey = new DGridProcessKey(ProcessKey);
			RelationGrid.BrowseData = new SQLBrowse(RelationGrid, ConnectionString.Database, "ONEX.RELATION");
			RelationGrid.Start();
		}
		/// <summary>
		/// Handles only Enter and Escape. Returning false for any other key leaves it to the grid's
		/// default handling.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool Processed = false;
			switch (Key)
			{
				case Key.Enter:
				{
					this.Select();
					Processed = true;
					break;
				}
				case Key.Escape:
				{
					this.Cancel();
					Processed = true;
					break;
				}
			}
			return Processed;
		}
		private void Select()
		{
			// Does nothing when the grid is empty. A missing ID or NAME throws, so Cancelled is
			// never cleared with partial data.
			if (this.IsValid() && RelationGrid.HasRows())
			{
				try
				{
					FieldValue TField;
					TField = RelationGrid.GetCurrentFieldValue("ID");
					if (TField.Present)
					{
						RetParams.ID = (int)TField.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					TField = RelationGrid.GetCurrentFieldValue("NAME");
					if (TField.Present)
					{
						RetParams.Name = (string)TField.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					RetParams.Cancelled = false;
					this.Close();
				}
				catch (Exception Ex)
				{
					this.Invalidate();
					ExceptionMessage.ShowError(Ex, this.Title);
				}
			}
		}
		private void Cancel()
		{
			this.Close();
		}
		public void PushFocus()
		{
			RelationGrid.Focus();
		}
		private void Close_Click(object sender, MouseButtonEventArgs e)
		{
			this.Cancel();
		}
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Cancel();
		}
		private void Select_Click(object sender, RoutedEventArgs e)
		{
			// When the selection fails the window stays open, and focus goes back to the grid.
			this.Select();
			this.PushFocus();
		}
	}
}
