/*
 * Maintains the ONEX.NARRATION table: a grid lists the texts, and buttons create, edit or delete
 * them. New and Edit share the NewEditNarration dialog through an IOParams object. For an edit its
 * ID is set from the current row; for a new narration it is left as constructed. Its Done flag
 * decides whether the grid is moved or refreshed afterwards. Delete asks for confirmation, runs
 * ONEX.DELETENARRATION, and updates the grid only when no error came back. Every button handler
 * ends by returning focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class Narrations : System.Windows.Window
    {
        public Narrations()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Grid_Column;

            Grid_Column = new DGridColumn(DGridColumnType.TextBox, NarrationGrid);
            Grid_Column.DataType = DGridDataType.String;
            Grid_Column.Header = "Name";
            Grid_Column.Footer = "";
            Grid_Column.FieldName = "NAME";
            Grid_Column.IsSortColumn = true;
            Grid_Column.Width = 300;
            NarrationGrid.Columns.Add(Grid_Column);

            Grid_Column = new DGridColumn(DGridColumnType.TextBox, NarrationGrid);
            Grid_Column.DataType = DGridDataType.Integer;
            Grid_Column.Header = "ID";
            Grid_Column.Footer = "";
            Grid_Column.FieldName = "ID";
            Grid_Column.IsPrimaryKey = true;
            Grid_Column.Hidden = true;
            Grid_Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            NarrationGrid.Columns.Add(Grid_Column);

            // No ProcessKey handler is assigned here, unlike the two selection windows.
            NarrationGrid.BrowseData = new SQLBrowse(NarrationGrid, ConnectionString.Database, "ONEX.NARRATION", null, null);

            NarrationGrid.Start();
        }

        private void PushFocus()
        {
            NarrationGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();
                    new NewEditNarration() { Params = Params, Owner = this }.ShowDialog();
                    // After a save the grid moves to Params.ID as the dialog left it. When Done is
                    // false the grid is left as it was.
                    if (Params.Done) NarrationGrid.RepositionNew(Params.ID.ToString());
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
            if (this.IsValid() && NarrationGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    FieldValue Ret = NarrationGrid.GetCurrentFieldValue("ID");
                    if (Ret.Present)
                    {
                        // The same unboxing rule applies: the ID field must hold an int, or the
                        // cast throws and the catch shows the error.
                        Params.ID = (int)Ret.Value;
                        new NewEditNarration() { Params = Params, Owner = this }.ShowDialog();
                        // An edit refreshes the grid at its current position, rather than
                        // repositioning by ID as New does.
                        if (Params.Done) NarrationGrid.RepositionRefresh();
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);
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

        private void Delete_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.IsValid() && NarrationGrid.HasRows())
            {
                FieldValue Key = NarrationGrid.GetCurrentFieldValue("ID");
                // Both the ID and the text are read first: the text goes into the confirmation
                // prompt and the ID into the delete command. If either is missing, nothing
                // happens.
                FieldValue Memo = NarrationGrid.GetCurrentFieldValue("NAME");
                if (Key.Present && Memo.Present)
                {
                    // The prompt shows the narration text on its own line above the question, for
                    // example "Opening stock" followed by "Delete this Narration ?".
                    if (MessageBox.Show((string)Memo.Value + "\nDelete this Narration ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Starts as NoError and changes only in the catch, to whatever ShowError
                        // returns, so a command that completes always leads to the grid update
                        // below.
                        ErrorReturnResult Answer = ErrorReturnResult.NoError;
                        int ID = (int)Key.Value;

                        SqlConnection Connection = null;
                        try
                        {
                            Connection = ConnectionString.GetConnection();

                            SqlCommand Command = new SqlCommand("EXEC ONEX.DELETENARRATION @OPERATOR, @SESSION, @ID; ", Connection);
                            // A CommandTimeout of 0 makes SqlClient wait for the procedure with no
                            // time limit.
                            Command.CommandTimeout = 0;

                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@ID", ID);
                            Command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            Answer = ExceptionMessage.ShowError(ex, "Delete Narration");
                        }
                        finally
                        {
                            // The connection is closed on success and failure alike, before the
                            // grid is touched.
                            ConnectionString.CloseConnection(Connection);
                        }

                        if (Answer == ErrorReturnResult.NoError)
                        {
                            // Reached only after the database call; when ShowError returned
                            // anything other than NoError, the grid is left as it is.
                            NarrationGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }
    }
}
