/*
 * Maintains the subdocuments of the document chosen in DocumentList through a grid backed by the
 * ONEX.SUBDOCUMENT table. Window_Loaded builds the grid columns and filters on the selected
 * document, and only then sets Started, so selection changes before that point are ignored. New,
 * Edit and the property-set button open modal dialogs keyed by the current document or row, and
 * New and Edit reposition the grid when the dialog reports Done. Delete runs a stored procedure
 * directly, and all four of these handlers end by returning focus to the grid.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class Subdocuments : Window
    {
        /// <summary>
        /// Guards Document_Changed; it becomes true after the load attempt even when grid setup
        /// threw.
        /// </summary>
        public bool Started = false;

        public Subdocuments()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Help.Width = SubDocumentGrid.ActualWidth;
            Help.Visibility = Visibility.Visible;

            try
            {
                StartGrid();
                SetFilter();
            }
            catch (Exception ex)
            {
                // Marks the window through Invalidate; the handlers below each test IsValid before
                // acting.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            Started = true;
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, SubDocumentGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Name is the sort column, while ID is the hidden primary key that the handlers read
            // to identify the current row.
            Column.IsSortColumn = true;
            Column.Width = 300;
            SubDocumentGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubDocumentGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubDocumentGrid.Columns.Add(Column);

            // Binds the grid to the ONEX.SUBDOCUMENT table on the current database; the FieldName
            // values above name its columns.
            SubDocumentGrid.BrowseData = new SQLBrowse(SubDocumentGrid, ConnectionString.Database, "ONEX.SUBDOCUMENT");
            SubDocumentGrid.Start();
        }

        private Document GetCurrentDocument()
        {
            return (Document)DocumentList.SelectedItem;
        }

        public void SetFilter()
        {
            // The filter is plain text built from the document ID; for example, a document with ID
            // 5 gives "DOCUMENT = 5". With no selected document, reading ID throws, which the
            // callers catch and show.
            string WhereClause = "DOCUMENT = " + GetCurrentDocument().ID.ToString();

            // Stored under the key "DC", the same key Document_Changed removes before calling here
            // again.
            SubDocumentGrid.AddWhere("DC", WhereClause);
            SubDocumentGrid.Reset();
        }

        private void Document_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started && this.IsValid())
            {
                try
                {
                    SubDocumentGrid.RemoveWhere("DC", true);
                    SetFilter();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }

                PushFocus();
            }
        }

        private void PushFocus()
        {
            SubDocumentGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();
                    Params.CurrentDocument = GetCurrentDocument();

                    NewEditSubdocument Form = new NewEditSubdocument();
                    Form.Params = Params;
                    Form.Owner = this;
                    Form.ShowDialog();

                    if (Params.Done)
                    {
                        // The new row is located by the ID the dialog writes back into Params.
                        SubDocumentGrid.RepositionNew(Params.ID.ToString());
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
            if (this.IsValid() && SubDocumentGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    Params.CurrentDocument = GetCurrentDocument();

                    // The ID comes from the hidden primary-key column of the current row; if it is
                    // absent, the exception below is caught just after and shown like any other
                    // error.
                    FieldValue IDField = SubDocumentGrid.GetCurrentFieldValue("ID");
                    if (IDField.Present)
                    {
                        Params.ID = (int)IDField.Value;

                        NewEditSubdocument Form = new NewEditSubdocument();
                        Form.Params = Params;
                        Form.Owner = this;
                        Form.ShowDialog();

                        if (Params.Done)
                        {
                            SubDocumentGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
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
            if (this.IsValid() && SubDocumentGrid.HasRows())
            {
                FieldValue IDField = SubDocumentGrid.GetCurrentFieldValue("ID");
                FieldValue NameField = SubDocumentGrid.GetCurrentFieldValue("NAME");

                // Both fields must be present and the user must answer Yes; the prompt shows the
                // subdocument name above the question.
                if (IDField.Present && NameField.Present && AlertBox.MessageBoxEx((string)NameField.Value + "\nDelete this Subdocument ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult Result = ErrorReturnResult.NoError;

                    SqlConnection Connection = null;

                    int Number = (int)IDField.Value;

                    try
                    {
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETESUBDOCUMENT @OPERATOR, @SESSION, @ID; ", Connection);
                        // A timeout of zero lets the procedure run with no time limit.
                        Command.CommandTimeout = 0;

                        // The procedure receives the signed-in operator and session along with the
                        // row ID.
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", Number);
                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Result = ExceptionMessage.ShowError(ex, "Delete Subdocument");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }

                    // The grid is repositioned only when no error was reported, so a failed delete
                    // leaves the row where it was.
                    if (Result == ErrorReturnResult.NoError)
                    {
                        SubDocumentGrid.RepositionDelete();
                    }
                }
            }

            PushFocus();
        }

        private void PropertySet_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    FieldValue IDField = SubDocumentGrid.GetCurrentFieldValue("ID");
                    FieldValue NameField = SubDocumentGrid.GetCurrentFieldValue("NAME");

                    if (IDField.Present && NameField.Present)
                    {
                        Dorleno.PropertySystem.BuildEntityPropertySet Form = new Dorleno.PropertySystem.BuildEntityPropertySet();
                        Form.ID = (int)IDField.Value;
                        // The entity code is passed as the literal "D", together with the current
                        // row's ID and name.
                        Form.Entity = "D";
                        Form.EntityName = (string)NameField.Value;
                        Form.Owner = this;
                        Form.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }

    }
}
