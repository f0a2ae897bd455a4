/*
 * Lists the HSN codes from ONEX.HSN in a data grid and lets the user add, edit, delete and import
 * them. StartGrid defines the columns, some computed by database functions. A paint callback shows
 * the current row's hidden NOTES value in the Description box. New and Edit pass an IOParams
 * object to the NewEditHSN dialog and read back Done and ID to reposition the grid. Delete shares
 * state with DeleteHSN through the Forced and ErrorResult fields.
 */
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Goods
{
	public partial class HSN : Window
	{
		public HSN()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();
			}
			catch (Exception Exc)
			{
				// The window is marked invalid before the error is shown, and every handler below
				// checks IsValid before acting.
				this.Invalidate();
				ExceptionMessage.ShowError(Exc, Title);
			}
			PushFocus();
		}

		/// <summary>
		/// When AutoSelect is true, adding a code closes the window once the grid sits on the new
		/// row. LastID holds that new row's ID for the comparison.
		/// </summary>
		public bool AutoSelect = false;
		public int LastID = 0;

		public void StartGrid()
		{
			DGridColumn c;

			c = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
			c.DataType = DGridDataType.String;
			c.Header = "HSN Code";
			c.Footer = "";
			c.FieldName = "HSN";
			c.IsSortColumn = true;
			c.Width = 108;
			HSNGrid.Columns.Add(c);

			c = new DGridColumn(DGridColumnType.CheckBox, HSNGrid);
			c.Header = "P";
			c.ToolTip = "Present in HSN/SAC List";
			c.Footer = "";
			c.FieldName = "VHSN";
			// The P column is computed per row by ONEX.VALIDHSN. GetBool shows "Y" as checked and
			// any other value as unchecked.
			c.Function = "ONEX.VALIDHSN(HSN) AS VHSN";
			c.GetBool = new DGridGetBool((B) => { return B == "Y" ? true : false; });
			c.HorizontalContentAlignment = HorizontalAlignment.Center;
			HSNGrid.Columns.Add(c);

			c = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
			c.DataType = DGridDataType.String;
			c.Header = Settings.Global.TaxSystem;
			c.Footer = "";
			c.FieldName = "TNAME";
			c.HorizontalContentAlignment = HorizontalAlignment.Right;
			c.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
			HSNGrid.Columns.Add(c);

			c = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
			c.DataType = DGridDataType.String;
			c.Header = "Name";
			c.Footer = "";
			c.FieldName = "HSNNAME";
			c.Width = 360;
			HSNGrid.Columns.Add(c);

			c = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
			c.DataType = DGridDataType.String;
			c.Header = "Notes";
			c.Footer = "";
			c.FieldName = "NOTES";
			c.Width = 360;
			// Hidden, and loaded only so GridAfterPaint can show the description of the current
			// row.
			c.Function = "ONEX.GETHSNDESCRIPTION(HSN) AS NOTES";
			c.Hidden = true;
			HSNGrid.Columns.Add(c);

			c = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
			c.DataType = DGridDataType.Integer;
			c.Header = "ID";
			c.Footer = "";
			c.FieldName = "ID";
			c.IsPrimaryKey = true;
			c.Hidden = true;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;
			HSNGrid.Columns.Add(c);

			HSNGrid.BrowseData = new SQLBrowse(HSNGrid, ConnectionString.Database, "ONEX.HSN", null, null);
			HSNGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
			HSNGrid.Start();
		}

		/// <summary>
		/// Runs after each repaint and clears the box when NOTES is absent, for example on an empty
		/// grid.
		/// </summary>
		public void GridAfterPaint(DGrid Grid)
		{
			try
			{
				string D = "";
				FieldValue Notes = HSNGrid.GetCurrentFieldValue("NOTES");
				if (Notes.Present)
				{
					D = (string)Notes.Value;
				}
				Description.Text = D;
			}
			catch (Exception Exc)
			{
				ExceptionMessage.ShowError(Exc, Title);
			}
		}

		private void PushFocus()
		{
			HSNGrid.Focus();
		}

		private void New_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				try
				{
					IOParams P = new IOParams();

					NewEditHSN nhsn = new NewEditHSN();
					nhsn.Params = P;
					nhsn.Owner = this;
					nhsn.ShowDialog();

					// P.ID is used only when the dialog reports Done. The grid moves to that row
					// before TrySelect compares it with LastID.
					if (P.Done)
					{
						LastID = P.ID;
						HSNGrid.RepositionNew(P.ID.ToString());
						TrySelect();
					}
				}
				catch (Exception Exc)
				{
					ExceptionMessage.ShowError(Exc, Title);
				}
			}
			PushFocus();
		}

		public void TrySelect()
		{
			// Closes only when the current row's ID equals LastID, meaning the grid actually
			// landed on the new code. Otherwise the window stays open.
			if (AutoSelect && this.IsValid() && HSNGrid.HasRows())
			{
				try
				{
					FieldValue R = HSNGrid.GetCurrentFieldValue("ID");
					if(R.Present && (int)R.Value == LastID)
					{
						Close();
					}
				}
				catch(Exception Exc)
				{
					ExceptionMessage.ShowError(Exc, Title);
				}
			}
		}

		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && HSNGrid.HasRows())
			{
				try
				{
					IOParams P = new IOParams();

					FieldValue F1 = HSNGrid.GetCurrentFieldValue("ID");
					if (F1.Present)
					{
						// Unlike New, P.ID is filled before the dialog opens, and a Done edit
						// refreshes the grid at the same position.
						P.ID = (int)F1.Value;
						NewEditHSN nhsn = new NewEditHSN();
						nhsn.Params = P;
						nhsn.Owner = this;
						nhsn.ShowDialog();
						if (P.Done)
						{
							HSNGrid.RepositionRefresh();
						}
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
				}
				catch (Exception Exc)
				{
					ExceptionMessage.ShowError(Exc, Title);
				}
			}
			PushFocus();
		}

		string Forced = "N";

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && HSNGrid.HasRows())
			{
				FieldValue F1 = HSNGrid.GetCurrentFieldValue("ID");
				FieldValue F2 = HSNGrid.GetCurrentFieldValue("HSN");

				if ((F1.Present) && (F2.Present))
				{
					if (MessageBox.Show(((string)F2.Value) + "\nDelete this HSN Code ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						Forced = "N";
						int id = (int)F1.Value;
						// The first call runs with "N". If the error dialog returns Force, the
						// call is repeated with "Y". The row leaves the grid only when the last
						// call ended with NoError.
						DeleteHSN(id);
						if (ErrorResult == ErrorReturnResult.Force)
						{
							Forced = "Y";
							DeleteHSN(id);
						}
						if(ErrorResult == ErrorReturnResult.NoError)
						{
							HSNGrid.RepositionDelete();
						}
					}
				}
			}
			PushFocus();
		}

		public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;

		public void DeleteHSN(int ID)
		{
			// Reset first so that a result from an earlier delete cannot trigger a retry or a row
			// removal.
			ErrorResult = ErrorReturnResult.NoError;
			SqlConnection con = null;
			try
			{
				con = ConnectionString.GetConnection();
				SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETEHSN @OPERATOR, @SESSION, @ID, @FORCED; ", con);
				cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
				cmd.Parameters.AddWithValue("@ID", ID);
				cmd.Parameters.AddWithValue("@FORCED", Forced);
				cmd.ExecuteNonQuery();
			}
			catch (Exception Exc)
			{
				// The user's answer to the error dialog is kept for Delete_Click, and the
				// exception is not rethrown.
				ErrorResult = ExceptionMessage.ShowError(Exc, "Delete HSN");
			}
			finally
			{
				ConnectionString.CloseConnection(con);
			}
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Import_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				HSNSACImport imp = new HSNSACImport();
				imp.Owner = this;
				imp.ShowDialog();
			}
			catch(Exception Exc)
			{
				ExceptionMessage.ShowError(Exc, Title);
			}
			// Resets the grid even if the import failed or was cancelled, so any newly imported
			// codes appear.
			HSNGrid.Reset();
			PushFocus();
		}
	}
}
