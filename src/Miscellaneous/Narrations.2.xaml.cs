/*
 * Maintenance window that lists narrations from ONEX.NARRATION and offers New, Edit and Delete.
 * New and Edit open NewEditNarration modally and share an IOParams object with it. When the dialog
 * sets Done, the grid moves to the new ID after New, or reloads in place after Edit. Delete asks
 * for confirmation showing the row's name, runs a stored procedure, and removes the row from the
 * grid only when no error was reported. Each button handler ends by returning focus to the grid.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;

namespace Dorleno.Miscellaneous
{
    public partial class Narrations : Window
    {
        public Narrations()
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
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }
		
		/// <summary>
		/// Adds the visible Name column and the hidden primary-key ID column before attaching the
		/// SQL source and calling Start. No ProcessKey handler is assigned here.
		/// </summary>
		public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, NarrationGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            NarrationGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NarrationGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            NarrationGrid.Columns.Add(Column);

            NarrationGrid.BrowseData = new SQLBrowse(NarrationGrid, ConnectionString.Database, "ONEX.NARRATION", null, null);
            NarrationGrid.Start();
        }

        private void PushFocus()
        {
            NarrationGrid.Focus();
        }
		
		private void New_Click(object sender, RoutedEventArgs e)
        {
			// Unlike Edit and Delete, New needs only a valid window, not existing rows.
			if (WinExtension.IsValid(this))
            {
                try
                {
                    // The dialog receives X itself, so the Done and ID values read after
                    // ShowDialog are whatever the dialog left in it.
                    IOParams X = new IOParams();

                    NewEditNarration Win = new NewEditNarration();
                    Win.Params = X;
                    Win.Owner = this;
                    Win.ShowDialog();

                    if (X.Done)
                    {
                        // Moves the grid to the row whose primary key matches the ID the dialog
                        // returned.
                        NarrationGrid.RepositionNew(X.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }
        
		private void Edit_Click(object sender, RoutedEventArgs e)
        {
			if (WinExtension.IsValid(this) && NarrationGrid.HasRows())
            {
                try
                {
                    IOParams X = new IOParams();

                    FieldValue F = NarrationGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        // Set before the dialog opens, so the dialog works on the current row.
                        X.ID = (int)F.Value;

                        NewEditNarration Win = new NewEditNarration();
                        Win.Params = X;
                        Win.Owner = this;
                        Win.ShowDialog();

                        if (X.Done)
                        {
                            // Reloads in place, because the edited row keeps its ID.
                            NarrationGrid.RepositionRefresh();
                        }
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }
		
		private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
		
		private void Delete_Click(object sender, RoutedEventArgs e)
        {
			if (WinExtension.IsValid(this) && NarrationGrid.HasRows())
            {
                FieldValue F1 = NarrationGrid.GetCurrentFieldValue("ID");
                FieldValue F2 = NarrationGrid.GetCurrentFieldValue("NAME");
                // If either field cannot be read, nothing happens and no message is shown, unlike
                // Edit, which throws.
                if (F1.Present && F2.Present)
                {
                    if (MessageBox.Show((string)F2.Value + "\nDelete this Narration ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult ReturnValue = ErrorReturnResult.NoError;

                        // Read before the connection opens, so the grid position is not needed
                        // after the command runs.
                        int ID = (int)F1.Value;

                        SqlConnection cn = null;
                        try
                        {
                            cn = ConnectionString.GetConnection();
                            SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETENARRATION @OPERATOR, @SESSION, @ID; ", cn);
                            // In SqlClient a timeout of 0 means no limit: the command waits until
                            // the procedure finishes.
                            cmd.CommandTimeout = 0;
                            cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                            cmd.Parameters.AddWithValue("@ID", ID);
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // Stores the result of ShowError; only NoError, which stays set when
                            // no exception occurs, lets the grid drop the row.
                            ReturnValue = ExceptionMessage.ShowError(ex, "Delete Narration");
                        }
                        finally
                        {
                            // Closes the connection before the grid is touched, whether or not the
                            // delete succeeded.
                            ConnectionString.CloseConnection(cn);
                        }

                        if (ReturnValue == ErrorReturnResult.NoError)
                        {
                            // Removes the current row from the grid without reloading the whole
                            // table.
                            NarrationGrid.RepositionDelete();
                        }
                    }
                }
            }

            PushFocus();
        }
    }
}
