/*
 * Shows the rows of ONEX.UQC in a grid and lets the user create, edit and delete them. New and
 * Edit open the NewEditUQC dialog and pass it an IOParams object, which the dialog fills in with
 * Done and the ID. Delete asks for confirmation and then runs the ONEX.DELETEUQC procedure through
 * DeleteUQC. The Forced and ErrorResult fields carry state between Delete_Click and DeleteUQC, so
 * a delete rejected with a Force result can be retried once with forcing on. LastID is public, so
 * a window that opened this one as a dialog can read it afterwards.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Windows;

namespace Dorleno.Goods
{
	public partial class UQC : Window
	{
		public UQC()
		{
			InitializeComponent();

			CommonProperties.SetWindowProperties(this);
		}

		// Local Data

		private string Forced = "N";
		/// <summary>
		/// Outcome of the most recent DeleteUQC call. Delete_Click reads it to choose between a
		/// forced retry and removing the grid row.
		/// </summary>
		public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;

        /// <summary>
        /// ID of the last record created through New in this window. It stays 0 if nothing was
        /// created, and UQCSelection tests it for &gt; 0.
        /// </summary>
        public int LastID;

		// Load
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// If StartGrid throws, the window is invalidated and the error is shown, but focus
				// is still pushed to the grid below.
				StartGrid();
			}
			catch (Exception Excep)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(Excep, this.Title);
			}

			PushFocus();
		}

		public void StartGrid()
		{
			// GetCurrentFieldValue reads the field names "UNIT" and "ID" in Edit and Delete, so
			// they must stay in step with these columns.
			DGridColumn Col = new(DGridColumnType.TextBox, UQCGrid);
			{
				Col.DataType = DGridDataType.String;
				Col.Header = "Unit";
				Col.Footer = "";
				Col.FieldName = "UNIT";
				Col.IsSortColumn = true;

				UQCGrid.Columns.Add(Col);
			}

			Col = new(DGridColumnType.TextBox, UQCGrid);
			{
				Col.DataType = DGridDataType.String;
				Col.Header = "Name";
				Col.Footer = "";
				Col.FieldName = "NAME";
				Col.Width = 300;

				UQCGrid.Columns.Add(Col);
			}

			Col = new(DGridColumnType.TextBox, UQCGrid);
			{
				Col.DataType = DGridDataType.Integer;
				Col.Header = "ID";
				Col.Footer = "";
				Col.FieldName = "ID";
				Col.IsPrimaryKey = true;
				Col.Hidden = true;
				Col.HorizontalContentAlignment = HorizontalAlignment.Center;

				UQCGrid.Columns.Add(Col);
			}

			// Details Grid Properties
			UQCGrid.BrowseData = new SQLBrowse(UQCGrid, ConnectionString.Database, "ONEX.UQC");

			// Start runs only after every column and BrowseData have been set up.
			UQCGrid.Start();
		}

		// Focus
		private void PushFocus()
		{
			UQCGrid.Focus();
		}

		// New
		private void New_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				try
				{
					// The dialog shares this object and sets Done and ID on it. Nothing here
					// changes unless Done is true.
					IOParams Params = new();
					NewEditUQC NewEditUQC = new()
						{ Params = Params, Owner = this };
					NewEditUQC.ShowDialog();
					if (Params.Done)
					{
                        LastID = Params.ID;
						UQCGrid.RepositionNew(Params.ID.ToString());
					}
				}
				catch (Exception Excep)
				{
					ExceptionMessage.ShowError(Excep, this.Title);
				}
			}

			PushFocus();
		}

		// Edit
		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && UQCGrid.HasRows())
			{
				try
				{
					// Create Data

					IOParams Params = new();
					FieldValue FldValu = UQCGrid.GetCurrentFieldValue("ID");
					// The cast relies on the ID column being declared as Integer. A missing value
					// becomes a DataReadError, which the catch below shows.
					if (FldValu.Present) Params.ID = (int)FldValu.Value;
					else throw new DorlenoException(ErrorStrings.DataReadError);

					// Create Dialog
					NewEditUQC NewEditUQC = new()
						{ Params = Params, Owner = this };
					NewEditUQC.ShowDialog();

					// Check
					if (Params.Done)
						UQCGrid.RepositionRefresh();
				}
				catch (Exception Excep)
				{
					ExceptionMessage.ShowError(Excep, this.Title);
				}
			}
			PushFocus();
		}

		// Delete
		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && UQCGrid.HasRows())
			{
				FieldValue idField = UQCGrid.GetCurrentFieldValue("ID");
				FieldValue unitField = UQCGrid.GetCurrentFieldValue("UNIT");

				if (idField.Present && unitField.Present)
				{
					if (AlertBox.MessageBoxEx((string)unitField.Value + "\nDelete this UQC Code ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						// Reset before every delete so that an earlier forced delete does not make
						// this one forced.
						Forced = "N";
                        
                        int ID = (int)idField.Value;

                        DeleteUQC(ID);

                        // Example: the first call fails and ShowError returns Force, so the call
                        // is repeated with "Y". If it then succeeds, ErrorResult is back to
                        // NoError.
                        if (ErrorResult == ErrorReturnResult.Force)
						{
							Forced = "Y";

							DeleteUQC(ID);
						}

						// The row is removed from the grid only when the last attempt ended in
						// NoError. Any other result leaves it in place.
						if (ErrorResult == ErrorReturnResult.NoError)
						    UQCGrid.RepositionDelete();
					}
				}
			}

			PushFocus();
		}
		
	    public void DeleteUQC(int ID)
		{
			// Cleared first so that a result left over from an earlier call cannot leak into this
			// one.
			ErrorResult = ErrorReturnResult.NoError;

			SqlConnection? SQLConn = null;

			try
			{
				SQLConn = ConnectionString.GetConnection();

				SqlCommand SQLC = new("EXEC ONEX.DELETEUQC @OPERATOR, @SESSION, @ID, @FORCED; ", SQLConn);

				SQLC.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				SQLC.Parameters.AddWithValue("@SESSION", Settings.Session);

				SQLC.Parameters.AddWithValue("@ID", ID);
				SQLC.Parameters.AddWithValue("@FORCED", Forced);

				SQLC.ExecuteNonQuery();
			}
			catch (Exception Excep)
			{
				// The return value of ShowError is how a Force answer reaches Delete_Click.
				ErrorResult = ExceptionMessage.ShowError(Excep, "Delete UQC");
			}
			finally
			{
				// Runs on success and on failure alike. SQLConn is still null here if
				// GetConnection threw.
				ConnectionString.CloseConnection(SQLConn);
			}
		}
		
		// Close
		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
