/*
 * Lists print forms from the ONEX.PRINTFORM table for the report named in the caller-supplied
 * RetParams, optionally narrowed to its Document. When an ID is given, the grid is positioned on
 * that row. Enter or the Select button copies the current row's ID and Name into RetParams and
 * clears its Cancelled flag. Escape or Cancel closes without touching RetParams, so the caller
 * must preset Cancelled.
 */
using System;
using System.Windows;

namespace Dorleno.Designers
{
	/// <summary>
	///  A Window
	/// </summary>
	public partial class PrintFormSelection : System.Windows.Window
	{
		public ReturnValue RetParams { get; set; }
		
		/// <summary>
		///  PrintFormSelection is a Window
		/// </summary>
		public PrintFormSelection()
		{
			InitializeComponent();

			// Set common Behavior
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Start Grid
				StartGrid();

				// Single quotes are doubled, so O'Brien becomes REPORT = 'O''Brien'. A null Report
				// concatenates as empty, giving REPORT = ''.
				var Where = "REPORT = '" + RetParams.Report?.Replace("'", "''") + "'";
				PrintFormGrid.AddWhere("TY", Where);

				// The document condition is added only for a positive Document; zero or a negative
				// value lists every document.
				if (RetParams.Document > 0)
				{
					Where = "DOCUMENT = " + RetParams.Document.ToString();
					PrintFormGrid.AddWhere("DC", Where);
				}

				// Fill Grid
				PrintFormGrid.Reset();

				if (RetParams.ID > 0)
				{
					// Runs after Reset has filled the grid, so it can move to a row that is
					// already loaded.
					PrintFormGrid.RepositionNew(RetParams.ID.ToString());
				}
			}
			catch (Exception err)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(err, Title);
			}

			// Runs even after a failure, so keyboard input still reaches the grid.
			PushFocus();
		}

		/// <summary>
		/// Fill Grid with data according to <see cref="DGrid" />
		/// </summary>
		public void StartGrid()
		{
			var DGridColumn = new DGridColumn(DGridColumnType.TextBox, PrintFormGrid)
			{
				DataType = DGridDataType.String,
				Header = "Name",
				Footer = "",
				FieldName = "NAME",
				IsSortColumn = true,
				Width = 360
			};
			PrintFormGrid.Columns.Add(DGridColumn);


			DGridColumn = new DGridColumn(DGridColumnType.TextBox, PrintFormGrid)
			{
				DataType = DGridDataType.String,
				Header = "Type",
				Footer = "",
				FieldName = "TYPE",
				CoerceString = (string g) =>
				{
					// Any value other than "T", including null, is shown as "Graphical".
					return g == "T" ? "Text" : "Graphical";
				}
			};
			PrintFormGrid.Columns.Add(DGridColumn);

			// This hidden key column is what Select reads the ID from.
			DGridColumn = new DGridColumn(DGridColumnType.TextBox, PrintFormGrid)
			{
				DataType = DGridDataType.Integer,
				Header = "ID",
				Footer = "",
				FieldName = "ID",
				IsPrimaryKey = true,
				Hidden = true,
				HorizontalContentAlignment = HorizontalAlignment.Right
			};
			PrintFormGrid.Columns.Add(DGridColumn);


			// Register Keys
			PrintFormGrid.ProcessKey = ProcessKey;

			// Start Grid
			PrintFormGrid.BrowseData = new SQLBrowse(PrintFormGrid, ConnectionString.Database, "ONEX.PRINTFORM", null, null);
			PrintFormGrid.Start();
		}

		/// <summary>
		/// Returns true only for Enter and Escape, after running Select or Cancel; every other key
		/// returns false.
		/// </summary>
		public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
		{
			bool Processed = false;

			switch (Key)
			{
				case System.Windows.Input.Key.Enter:
					Select();
					Processed = true;
					break;

				case System.Windows.Input.Key.Escape:
					Cancel();
					Processed = true;
					break;
			}

			return Processed;
		}

		private void Select()
		{
			if (this.IsValid() && PrintFormGrid.HasRows())
			{
				try
				{
					// ID is stored before NAME is checked, so a missing NAME raises the error with
					// RetParams.ID already overwritten.
					var FieldValue = PrintFormGrid.GetCurrentFieldValue("ID");
					if (FieldValue.Present)
					{
						RetParams.ID = (int)FieldValue.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}

					FieldValue = PrintFormGrid.GetCurrentFieldValue("NAME");
					if (FieldValue.Present)
					{
						RetParams.Name = (string)FieldValue.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}

					// Cleared only after both values were read, so a failed read leaves Cancelled
					// as the caller set it.
					RetParams.Cancelled = false;
					Close();
				}
				catch (Exception err)
				{
					this.Invalidate();
					ExceptionMessage.ShowError(err, Title);
				}
			}
		}

		private void Cancel()
		{
			Close();
		}

		public void PushFocus()
		{
			PrintFormGrid.Focus();
		}

		private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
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
