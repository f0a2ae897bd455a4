/*
 * Lists supply types in a grid, sorted by legal name, and returns the picked row through
 * RetParams, which must be set before the window loads. On load the grid is built and started,
 * then positioned on RetParams.ID if it is above 0. Selecting copies the current row's hidden ID
 * and its NAME into RetParams, sets Cancelled to false and closes the window. Cancelling only
 * closes it, so the caller sees RetParams as it left it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
	/// <summary>
	/// Interaction logic for SupplyTypeSelection.xaml
	/// </summary>
	public partial class SupplyTypeSelection : Window
	{
		/// <summary>
		/// Unlike a plain field, this is a property, but it is used the same way: read on load and
		/// filled in by Select.
		/// </summary>
		public ReturnValue RetParams { get; set; }

		public SupplyTypeSelection()
		{
			InitializeComponent();

			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();

				// Skips repositioning for an ID of 0 or a negative one, leaving the grid at its
				// start.
				if (RetParams.ID > 0)
				{
					SupplyTypeGrid.RepositionNew(RetParams.ID.ToString());
				}
			}
			catch (Exception ex)
			{
				this.Invalidate();

				ExceptionMessage.ShowError(ex, this.Title);
			}

			// Called outside the try, so the grid gets focus whether or not loading failed.
			PushFocus();
		}

		public void StartGrid()
		{
			DGridColumn Col;

			Col = new DGridColumn(DGridColumnType.TextBox, SupplyTypeGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "Legal Name"; ;
			Col.Footer = "";
			Col.FieldName = "NAME";
			Col.IsSortColumn = true;
			SupplyTypeGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, SupplyTypeGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "Description"; ;
			Col.Footer = "";
			Col.FieldName = "DESCRIPTION";
			Col.FillGrid = true;
			SupplyTypeGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, SupplyTypeGrid);
			Col.DataType = DGridDataType.Integer;
			Col.Header = "ID";
			Col.Footer = "";
			Col.FieldName = "ID";
			Col.IsPrimaryKey = true;
			Col.Hidden = true;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			SupplyTypeGrid.Columns.Add(Col);

			SupplyTypeGrid.ProcessKey = ProcessKey;

			SupplyTypeGrid.BrowseData = new SQLBrowse(SupplyTypeGrid, ConnectionString.Database, "ONEX.SUPPLYTYPE", null, null);

			SupplyTypeGrid.Start();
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

			// Enter and Escape report true as handled; other keys report false.
			return Val;
		}

		private void Select()
		{
			if (this.IsValid())
			{
				try
				{
					FieldValue Val;

					// Selecting from an empty grid does nothing and the window stays open.
					if (SupplyTypeGrid.HasRows() == true)
					{
						Val = SupplyTypeGrid.GetCurrentFieldValue("ID");
						if (Val.Present == true)
						{
							// The ID is written before NAME is checked, so if NAME is missing
							// RetParams already holds the new ID but Cancelled is not cleared.
							RetParams.ID = (int)Val.Value;
						}
						else
							throw new DorlenoException(ErrorStrings.DataReadError);

						Val = SupplyTypeGrid.GetCurrentFieldValue("NAME");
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

		private void Cancel()
		{
			// Cancelled is not changed here, so it keeps the caller's value.
			this.Close();
		}

		public void PushFocus()
		{
			SupplyTypeGrid.Focus();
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
			// Keeps the grid focused when the window did not close.
			PushFocus();
		}

		#endregion
	}
}
