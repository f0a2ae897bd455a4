/*
 * Lists debit and credit note reasons from ONEX.NOTEREASON in a grid sorted on Name, and changes
 * them through a separate NewEditDCNote dialog or a delete stored procedure. New and Edit pass an
 * IOParams object to the dialog, which reports back through its Done and ID fields. The grid is
 * then moved to the new row or refreshed in place. Delete asks for confirmation, calls
 * ONEX.DELETENOTEREASON and removes the grid row only when no error was shown.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class DCNoteReasons : Window
    {
        /// <summary>
        /// Key of the last reason added in this window. It is set only by New_Click after the
        /// dialog reports Done, and is left unchanged by edits and deletes.
        /// </summary>
        public int LastID;

        public DCNoteReasons()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        //Form Related

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Runs even if grid setup failed, so the grid still receives focus.
            PushFocus();
        }

        //Browser Grid
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, DCNoteGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            DCNoteGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, DCNoteGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Hidden primary key column that the handlers below read to find the selected reason.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            DCNoteGrid.Columns.Add(Column);
            DCNoteGrid.BrowseData = new SQLBrowse(DCNoteGrid, ConnectionString.Database, "ONEX.NOTEREASON", null, null);
            DCNoteGrid.Start();
        }

        // Selection Events

        void PushFocus()
        {
            DCNoteGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {

            if (this.IsValid())
            {
                try
                {
                    // A fresh IOParams leaves ID and Name unset. Edit_Click, by contrast, fills
                    // both before showing the dialog.
                    IOParams P = new IOParams();
                    NewEditDCNote NE = new NewEditDCNote();
                    NE.Params = P;
                    NE.Owner = this;
                    NE.ShowDialog();
                    // Nothing is moved or recorded unless the dialog set Done.
                    if (P.Done)
                    {
                        LastID = P.ID;
                        DCNoteGrid.RepositionNew(P.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DCNoteGrid.HasRows())
            {
                try
                {
                    IOParams P = new IOParams();
                    NewEditDCNote NE = new NewEditDCNote();
                    FieldValue F;
                    F = DCNoteGrid.GetCurrentFieldValue("ID");
                    // Both ID and NAME must be readable. If either is missing, DataReadError is
                    // thrown and the catch below shows it.
                    if (F.Present)
                    {
                        P.ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = DCNoteGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        P.Name = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    NE.Params = P;
                    NE.Owner = this;
                    NE.ShowDialog();
                    if (P.Done)
                    {
                        DCNoteGrid.RepositionRefresh();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DCNoteGrid.HasRows())
            {
                FieldValue ID = DCNoteGrid.GetCurrentFieldValue("ID");
                FieldValue Name = DCNoteGrid.GetCurrentFieldValue("NAME");
                // If either value is missing, nothing happens and no message is shown, unlike
                // Edit_Click.
                if (ID.Present && Name.Present)
                {
                    if (AlertBox.MessageBoxEx((string)Name.Value + "\n" +
                        "Delete this ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult Error = ErrorReturnResult.NoError;
                        int XID = (int)ID.Value;
                        SqlConnection connection = null;
                        try
                        {
                            connection = ConnectionString.GetConnection();
                            SqlCommand command = new SqlCommand("EXEC ONEX.DELETENOTEREASON @OPERATOR, @SESSION, @ID; ", connection);
                            // A timeout of 0 lets the delete run without a time limit.
                            command.CommandTimeout = 0;
                            command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            command.Parameters.AddWithValue("@ID", XID);
                            command.ExecuteNonQuery();
                        }
                        catch (Exception Ex)
                        {
                            // The result returned by ShowError decides whether the grid row is
                            // removed.
                            Error = ExceptionMessage.ShowError(Ex, "Delete");
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(connection);
                        }
                        if (Error == ErrorReturnResult.NoError)
                        {
                            // Reached only when the delete raised no exception, so the grid never
                            // drops a row that is still in the table.
                            DCNoteGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }
    }
}
