/*
 * Lets the user browse the subdocuments of the document picked in DocumentList, add, edit or
 * delete them, and open their property sets. On load the grid gets its columns and a browse source
 * over ONEX.SUBDOCUMENT and is filtered to the selected document; each selection change swaps that
 * filter. New and Edit open NewEditSubdocument with an IOParams and reposition the grid only when
 * the dialog reports Done. Delete runs a stored procedure after a confirmation prompt. Every
 * handler returns focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
    public partial class Subdocuments : Window
    {
        // Form Events
        public bool Started;

        public Subdocuments()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The help text takes the grid's width as laid out at load time and only then becomes
            // visible, so it wraps to the grid.
            Help.Width = SubDocumentGrid.ActualWidth;
            Help.Visibility = Visibility.Visible;

            // On failure the window calls Invalidate and shows the error, and loading still
            // completes; the button handlers act only while IsValid holds.
            try
            {
                StartGrid();
                SetFilter();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }

            // Set last, so Document_Changed ignores selection changes made before the grid has its
            // columns and first filter.
            Started = true;
            PushFocus();
        }


        // Get and Set Documents Data

        public void StartGrid()
        {
            DGridColumn NewColumn = new DGridColumn(DGridColumnType.TextBox, SubDocumentGrid);
            NewColumn.DataType = DGridDataType.String;
            NewColumn.Header = "Name";
            NewColumn.Footer = "";
            NewColumn.FieldName = "NAME";
            NewColumn.IsSortColumn = true;
            NewColumn.Width = 300;
            SubDocumentGrid.Columns.Add(NewColumn);

            NewColumn = new DGridColumn(DGridColumnType.TextBox, SubDocumentGrid);
            NewColumn.DataType = DGridDataType.Integer;
            NewColumn.Header = "ID";
            NewColumn.Footer = "";
            NewColumn.FieldName = "ID";
            // The hidden ID key is what Edit, Delete, Properties and repositioning read from the
            // current row.
            NewColumn.IsPrimaryKey = true;
            NewColumn.Hidden = true;
            NewColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubDocumentGrid.Columns.Add(NewColumn);

            SubDocumentGrid.BrowseData = new SQLBrowse(SubDocumentGrid, ConnectionString.Database, "ONEX.SUBDOCUMENT", null, null);

            SubDocumentGrid.Start();
        }

        private Document GetCurrentDocument()
        {
            // Yields null when nothing is selected, and SetFilter then throws.
            return (Document)DocumentList.SelectedItem;
        }

        public void SetFilter()
        {
            // The condition is SQL text kept under the key DC; for example, document ID 7 gives
            // DOCUMENT = 7. Reset then reloads the grid with it.
            string Where = "DOCUMENT = " + GetCurrentDocument().ID.ToString();

            SubDocumentGrid.AddWhere("DC", Where);
            SubDocumentGrid.Reset();
        }

        private void Document_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started && this.IsValid())
            {
                try
                {
                    // The old DC condition is removed first, so only the newly selected document
                    // filters the grid.
                    SubDocumentGrid.RemoveWhere("DC", true);
                    SetFilter();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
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
                    // IOParams carries the document into the dialog and brings Done and the new ID
                    // back out.
                    IOParams P = new IOParams();
                    P.CurrentDocument = GetCurrentDocument();

                    new NewEditSubdocument() { Params = P, Owner = this }.ShowDialog();

                    if (P.Done)
                    {
                        SubDocumentGrid.RepositionNew(P.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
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
                    IOParams P = new IOParams();
                    P.CurrentDocument = GetCurrentDocument();

                    // When the row yields no ID, a data read error is thrown and shown by the
                    // catch below.
                    FieldValue FV = SubDocumentGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        P.ID = (int)FV.Value;

                        new NewEditSubdocument() { Params = P, Owner = this }.ShowDialog();

                        if (P.Done)
                        {
                            SubDocumentGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            PushFocus();
        }

        // Close Form

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && SubDocumentGrid.HasRows())
            {
                FieldValue FVID = SubDocumentGrid.GetCurrentFieldValue("ID");
                FieldValue FVNAME = SubDocumentGrid.GetCurrentFieldValue("NAME");

                // Deletion needs both ID and NAME present and a Yes to a prompt that shows the
                // name.
                if (FVID.Present && FVNAME.Present && AlertBox.MessageBoxEx((string)FVNAME.Value + "\nDelete this Subdocument ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult RR = ErrorReturnResult.NoError;

                    int ID = (int)FVID.Value;

                    SqlConnection Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETESUBDOCUMENT @OPERATOR, @SESSION, @ID; ", Connection);
                        // A timeout of zero lets the procedure run with no time limit.
                        Command.CommandTimeout = 0;

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", ID);

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception Ex)
                    {
                        // ShowError's result replaces NoError, so the grid repositions only when
                        // the procedure ran without an exception.
                        RR = ExceptionMessage.ShowError(Ex, "Delete Subdocument");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }

                    if (RR == ErrorReturnResult.NoError)
                    {
                        SubDocumentGrid.RepositionDelete();
                    }
                }
            }

            PushFocus();
        }

        // Edit Subdocument Properties

        private void PropertySet_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {

                try
                {
                    FieldValue FVID = SubDocumentGrid.GetCurrentFieldValue("ID");
                    FieldValue FVNAME = SubDocumentGrid.GetCurrentFieldValue("NAME");

                    if (FVID.Present && FVNAME.Present)
                    {
                        // Opens the property set editor for the current row with entity code D and
                        // the row's name.
                        new PropertySystem.BuildEntityPropertySet() { ID = (int)FVID.Value, Entity = "D", EntityName = (string)FVNAME.Value, Owner = this }.ShowDialog();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            PushFocus();
        }
    }
}
