/*
 * Shows the document-name list in a grid and lets the user add, edit and delete entries.
 * Window_Loaded builds the two grid columns and starts the grid over ONEX.DOCNAME. New and Edit
 * pass an IOParams object to the modal NewEditName dialog and read its Done and ID values back
 * once ShowDialog returns. Delete reads the current row's ID and NAME, asks for confirmation and
 * runs ONEX.DELETENAMETABLE. A load failure calls WinExtension.Invalidate, and New, Edit and
 * Delete check WinExtension.IsValid before doing anything; each of these handlers ends by
 * returning focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class DocumentNames : Window
    {
        /// <summary>
        /// Holds the ID of the last document name created through New_Click. It is 0 until a
        /// creation succeeds and is not changed by edits or deletes.
        /// </summary>
        public int LastID = 0;

        public DocumentNames()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// If building the grid fails, the window is invalidated and the error is shown. Focus
        /// still moves to the grid either way.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception exc)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(exc, Title);
            }

            PushFocus();
        }

        /// <summary>
        /// NAME is the visible sort column. ID is hidden, but it is the primary key that Edit and
        /// Delete read through GetCurrentFieldValue("ID"), and its string form is what
        /// RepositionNew receives.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, DNGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.Width = 300d;
            DNGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, DNGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            DNGrid.Columns.Add(Col);

            DNGrid.BrowseData = new SQLBrowse(DNGrid, ConnectionString.Database, "ONEX.DOCNAME", null, null);
            // Start is called only after BrowseData is assigned, so the grid has a source when it
            // first loads.
            DNGrid.Start();
        }

        private void PushFocus()
        {
            DNGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    // The same IOParams instance is shared with the dialog. The caller sets
                    // NameTable (and ID for edits), and the dialog reports back through Done and
                    // ID.
                    IOParams param = new IOParams();
                    param.NameTable = NameTable.DocName;
                    NewEditName window = new NewEditName();
                    window.Params = param;
                    window.Owner = this;
                    window.ShowDialog();

                    // The grid moves to the new row only when the dialog reports Done. Otherwise
                    // nothing changes apart from the focus.
                    if (param.Done)
                    {
                        LastID = param.ID;
                        DNGrid.RepositionNew(param.ID.ToString());
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
                }
            }

            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && DNGrid.HasRows())
            {
                try
                {
                    IOParams param = new IOParams();
                    // If the current row has no ID value, DataReadError is thrown and then shown
                    // by the catch below, and the dialog is never opened.
                    FieldValue GetFieldValue = DNGrid.GetCurrentFieldValue("ID");

                    if (GetFieldValue.Present)
                    {
                        // The cast relies on the ID column holding an int, which matches the
                        // column's Integer data type.
                        param.ID = (int)GetFieldValue.Value;
                        param.NameTable = NameTable.DocName;
                        NewEditName window = new NewEditName();
                        window.Params = param;
                        window.Owner = this;
                        window.ShowDialog();

                        if (param.Done)
                        {
                            DNGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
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
            // The table title is used twice: it goes into the confirmation text, and it is passed
            // to Delete_Item as the entity name.
            string tableTitle = NameTableProperties.GetTitle(NameTable.DocName);

            if (WinExtension.IsValid(this) && DNGrid.HasRows())
            {
                try
                {
                    int GetID = 0;
                    string GetEntity = "";

                    FieldValue GetFieldValue = DNGrid.GetCurrentFieldValue("ID");

                    if (GetFieldValue.Present)
                    {
                        GetID = (int)GetFieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    GetFieldValue = DNGrid.GetCurrentFieldValue("NAME");

                    if (GetFieldValue.Present)
                    {
                        GetEntity = (string)GetFieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // For a row named "Invoice" the prompt reads "Delete", the table title and
                    // "Invoice ?" on three lines. Only a Yes answer deletes the row.
                    if (AlertBox.MessageBoxEx("Delete\n" + tableTitle + "\n" + GetEntity + " ?", "Delete " + tableTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        Delete_Item(tableTitle, GetID);
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Deletes the row by ID through the stored procedure, tagged with the operator, session
        /// and table abbreviation. Errors are shown with EntityName as the caption, and the grid is
        /// repositioned only when no error was caught.
        /// </summary>
        private void Delete_Item(string EntityName, int ID)
        {
            ErrorReturnResult eRT = ErrorReturnResult.NoError;
            SqlConnection cn = null;

            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand cm = new SqlCommand("EXEC ONEX.DELETENAMETABLE @OPERATOR, @SESSION, @TABLE, @ENTITY, @ID; ", cn);
                // A timeout of 0 makes SqlCommand wait without limit for the procedure to finish.
                cm.CommandTimeout = 0;

                cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                cm.Parameters.AddWithValue("@TABLE", NameTableProperties.GetAbbrevation(NameTable.DocName));
                // @ENTITY receives the table title that Delete_Click passes in, not the row's NAME
                // value.
                cm.Parameters.AddWithValue("@ENTITY", EntityName);
                cm.Parameters.AddWithValue("@ID", ID);

                cm.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                // The value returned by ShowError is kept in eRT, and eRT decides whether the grid
                // is repositioned below.
                eRT = ExceptionMessage.ShowError(exc, EntityName);
            }
            finally
            {
                // The connection is closed whether the delete succeeded or threw.
                ConnectionString.CloseConnection(cn);
            }

            if (eRT == ErrorReturnResult.NoError)
            {
                DNGrid.RepositionDelete();
            }
        }
    }
}
