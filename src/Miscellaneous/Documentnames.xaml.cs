/*
 * Shows the document names from ONEX.DOCNAME in a grid and lets the user add, edit or delete them.
 * Adding and editing both go through the modal NewEditName dialog, which receives an IOParams
 * object and reports back through its Done and ID fields; the grid is then repositioned on the new
 * or changed row. Deleting asks for confirmation and runs the ONEX.DELETENAMETABLE procedure
 * directly. Every action first checks IsValid, reports errors through ExceptionMessage and returns
 * focus to the grid.
 */
using System;
using Microsoft.Data.SqlClient;

using System.Windows;

namespace Dorleno.Miscellaneous
{
    public partial class DocumentNames : Window
    {
        /// <summary>
        /// Holds the ID of the last name added through New_Click; it stays 0 until an add
        /// completes.
        /// </summary>
        public int LastID = 0;
        public DocumentNames()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If building the grid throws, the window is passed to Invalidate and the error is
            // shown; each button handler tests IsValid before it does anything, and focus goes to
            // the grid either way.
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
            // The grid has a visible, sortable NAME column and a hidden integer ID column marked
            // as primary key; the handlers read the current row's ID through that key.
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, DNGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 300;
            DNGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, DNGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            DNGrid.Columns.Add(C);
            DNGrid.BrowseData = new SQLBrowse(DNGrid, ConnectionString.Database, "ONEX.DOCNAME", null, null);
            DNGrid.Start();
        }
        private void PushFocus()
        {
            DNGrid.Focus();
        }
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // No ID is set before the dialog opens. The dialog reports through P: when
                    // P.Done is set, P.ID holds the new row's ID, which is kept in LastID and
                    // passed as text to RepositionNew.
                    IOParams P = new IOParams();
                    P.NameTable = NameTable.DocName;
                    new NewEditName { Params = P, Owner = this }.ShowDialog();
                    if (P.Done)
                    {
                        LastID = P.ID;
                        DNGrid.RepositionNew(P.ID.ToString());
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
            if (this.IsValid() && DNGrid.HasRows())
            {
                try
                {
                    IOParams P = new IOParams();
                    // If the current row has no ID value, a DataReadError is thrown and shown by
                    // the catch below, so the dialog never opens.
                    FieldValue F = DNGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        P.ID = (int)F.Value;
                        P.NameTable = NameTable.DocName;
                        new NewEditName { Params = P, Owner = this }.ShowDialog();
                        if (P.Done)
                        {
                            DNGrid.RepositionRefresh();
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
            // The entity title is used in the confirmation prompt and is also passed to
            // Delete_Item as the ENTITY argument and the error caption.
            string EntityName = NameTableProperties.GetTitle(NameTable.DocName);
            if (this.IsValid() && DNGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    string Name = "";
                    FieldValue F = DNGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = DNGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        Name = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // With a name such as "Invoice", the prompt shows "Delete", the entity title
                    // and "Invoice ?" on three lines; only a Yes answer reaches Delete_Item.
                    if (AlertBox.MessageBoxEx("Delete\n" + EntityName + "\n" + Name + " ?", "Delete " + EntityName,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Delete_Item(EntityName, ID);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        private void Delete_Item(string EntityName, int ID)
        {
            // E starts as NoError and changes only when the procedure call throws, so the grid is
            // repositioned only after a delete that raised no error.
            ErrorReturnResult E = ErrorReturnResult.NoError;
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC ONEX.DELETENAMETABLE @OPERATOR, @SESSION, @TABLE, @ENTITY, @ID; ", Conn);
                // A timeout of 0 lets the command wait for the procedure without a time limit.
                Cmd.CommandTimeout = 0;
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                // The procedure receives the name table's abbreviation, along with the operator
                // and session taken from Settings.
                Cmd.Parameters.AddWithValue("@TABLE", NameTableProperties.GetAbbrevation(NameTable.DocName));
                Cmd.Parameters.AddWithValue("@ENTITY", EntityName);
                Cmd.Parameters.AddWithValue("@ID", ID);
                Cmd.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                E = ExceptionMessage.ShowError(Ex, EntityName);
            }
            finally
            {
                // Runs whether or not the call succeeded; Conn is still null here if GetConnection
                // itself threw.
                ConnectionString.CloseConnection(Conn);
            }
            if (E == ErrorReturnResult.NoError)
            {
                DNGrid.RepositionDelete();
            }
        }
    }
}
