/*
 * Dialog that lists tax adjustment types read from the ONEX.TAXADJUSTMENT table and hands the
 * picked one back through RetParams. If RetParams.ID is positive on load, the grid is positioned
 * on that ID. Enter or the Select button copies the current row's ID and NAME into RetParams, sets
 * Cancelled to false and closes the dialog. Escape, the Cancel button or the title-bar handler
 * close it without touching RetParams.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
	/* Selection of Tax Adjusment */
	/// <summary>
	/// Interaction logic for AdjustmentSelection.xaml
	/// </summary>

	public partial class AdjustmentSelection : Window
	{
		/// <summary>
		/// Must be set by the caller before the dialog is shown, because Window_Loaded reads its
		/// ID. Cancelled is cleared only on a successful pick, so after a cancel it keeps whatever
		/// value the caller set.
		/// </summary>
		public ReturnValue RetParams;

		/* Constructor */
		public AdjustmentSelection()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();
				if (RetParams.ID > 0)
				{
					AdjustGrid.RepositionNew(RetParams.ID.ToString());
				}
			}
			catch (Exception ex)
			{
				WinExtension.Invalidate(this);
				ExceptionMessage.ShowError(ex, Title);
			}
			PushFocus();
		}

		public void StartGrid()
		{
			DGridColumn G;

			G = new DGridColumn(DGridColumnType.TextBox, AdjustGrid);
			G.DataType = DGridDataType.String;
			G.Header = "Name";
			G.Footer = "";
			G.FieldName = "NAME";
			G.IsSortColumn = true;
			G.FillGrid = true;
			AdjustGrid.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, AdjustGrid);
			G.DataType = DGridDataType.String;
			G.Header = "Applied To";
			G.Footer = "";
			G.FieldName = "INOUT";
			// Only "I" maps to the first label; every other stored value shows as the second, both
			// here and in the Effect column.
			G.CoerceString = delegate (string g)
			{
				return (g == "I") ? "Inwards Tax" : "Outwards Tax";
			};
			AdjustGrid.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, AdjustGrid);
			G.DataType = DGridDataType.String;
			G.Header = "Effect";
			G.Footer = "";
			G.FieldName = "CHANGE";
			G.CoerceString = delegate (string g)
			{
				return (g == "I") ? "Increase" : "Decrease";
			};
			AdjustGrid.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, AdjustGrid);
			G.DataType = DGridDataType.Integer;
			G.Header = "ID";
			G.Footer = "";
			G.FieldName = "ID";
			// Hidden primary key that RepositionNew and Select use to find rows by ID.
			G.IsPrimaryKey = true;
			G.Hidden = true;
			G.HorizontalContentAlignment = HorizontalAlignment.Right;
			AdjustGrid.Columns.Add(G);

			AdjustGrid.ProcessKey = ProcessKey;
			AdjustGrid.BrowseData = new SQLBrowse(AdjustGrid, ConnectionString.Database, "ONEX.TAXADJUSTMENT", null, null);
			AdjustGrid.Start(); // All Columns Defined
		}

		public bool ProcessKey(DGrid Grid, Key Key)
		{
			// Returns true when Enter or Escape was handled; every other key returns false.
			bool B = false;
			switch (Key)
			{
				case Key.Enter: Select(); B = true; break;
				case Key.Escape: Cancel(); B = true; break;
				default: break;
			}
			return B;
		}

		private void Select()
		{
			// Nothing happens on an invalidated window or an empty grid. A missing ID or NAME
			// raises a data read error, which invalidates the window and shows the message, so the
			// dialog stays open.
			if (WinExtension.IsValid(this) && AdjustGrid.HasRows())
			{
				try
				{
					FieldValue F = AdjustGrid.GetCurrentFieldValue("ID");
					if (F.Present)
					{
						RetParams.ID = (int)F.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					F = AdjustGrid.GetCurrentFieldValue("NAME");
					if (F.Present)
					{
						RetParams.Name = (string)F.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					RetParams.Cancelled = false;
					this.Close();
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
			this.Close();
		}

		public void PushFocus()
		{
			AdjustGrid.Focus();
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
	}
}
