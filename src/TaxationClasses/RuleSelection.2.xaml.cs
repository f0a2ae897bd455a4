/*
 * Lists tax rules in a grid and writes the chosen row back into RetParams, which the caller must
 * assign before the window loads. Window_Loaded builds the columns, starts the browse and moves to
 * the row whose ID matches a positive RetParams.ID. Enter or the Select button copies the current
 * row's ID and rule number into RetParams, clears Cancelled and closes the window. Escape and the
 * cancel and close controls close it without touching RetParams.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
	/// <summary>
	/// Interaction logic for RuleSelection.xaml
	/// </summary>
	public partial class RuleSelection : Window
	{
		/// <summary>
		/// Both read on load to preselect a row and written by Select.
		/// </summary>
		public ReturnValue RetParams;

		public RuleSelection()
		{
			InitializeComponent();

			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();

				// An ID of 0 or less means there is nothing to preselect.
				if (RetParams.ID > 0)
				{
					RuleGrid.RepositionNew(RetParams.ID.ToString());
				}
			}
			catch (Exception ex)
			{
				this.Invalidate();

				ExceptionMessage.ShowError(ex, this.Title);
			}

			// Runs even after a load error, so focus still lands on the grid.
			PushFocus();
		}

		public void StartGrid()
		{
			DGridColumn Col;

			Col = new DGridColumn(DGridColumnType.TextBox, RuleGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "Section or Rule"; ;
			Col.Footer = "";
			Col.FieldName = "RULENUMBER";
			Col.IsSortColumn = true;
			RuleGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, RuleGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "Description"; ;
			Col.Footer = "";
			Col.FieldName = "DESCRIPTION";
			Col.FillGrid = true;
			RuleGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, RuleGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = "ID";
			Col.Footer = "";
			Col.FieldName = "ID";
			Col.IsPrimaryKey = true;
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			RuleGrid.Columns.Add(Col);

			RuleGrid.ProcessKey = ProcessKey;

			RuleGrid.BrowseData = new SQLBrowse(RuleGrid, ConnectionString.Database, "ONEX.TAXRULE", null, null);

			RuleGrid.Start();
		}

		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool Val = false;

			switch (Key)
			{
				case Key.Enter:
					Select();
					Val = true;
					break;
				case Key.Escape:
					Cancel();
					Val = true;
					break;
			}

			// True only for Enter and Escape, marking them handled; any other key returns false.
			return Val;
		}

		private void Select()
		{
			if (this.IsValid())
			{
				try
				{
					FieldValue Val;

					// On an empty grid nothing is written and the window stays open.
					if (RuleGrid.HasRows() == true)
					{
						Val = RuleGrid.GetCurrentFieldValue("ID");
						if (Val.Present == true)
						{
							// ID is stored before RULENUMBER is read, so a failed second read
							// leaves the new ID in RetParams while Cancelled keeps its old value.
							RetParams.ID = (int)Val.Value;
						}
						else
							throw new DorlenoException(ErrorStrings.DataReadError);

						Val = RuleGrid.GetCurrentFieldValue("RULENUMBER");
						if (Val.Present == true)
						{
							RetParams.Name = (string)Val.Value;
						}
						else
							throw new DorlenoException(ErrorStrings.DataReadError);

						RetParams.Cancelled = false;
						this.Close();
					}
				}
				catch (Exception ex)
				{
					this.Invalidate();

					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
		}

		/// <summary>
		/// Leaves RetParams untouched, so Cancelled keeps whatever value the caller set.
		/// </summary>
		private void Cancel()
		{
			this.Close();
		}

		public void PushFocus()
		{
			RuleGrid.Focus();
		}

		#region User Interface Events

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
			// Puts focus back on the grid when Select left the window open, such as on an empty
			// grid or a read error.
			PushFocus();
		}

		#endregion
	}
}
