/*
 * Keeps a list of note reasons in a grid of names with a hidden ID, and supports add, edit and
 * delete. Adding and editing happen in the modal NewEditDCNote dialog, which shares an IOParams
 * object with this window. ID and Name go in for an edit, and Done plus the record's ID come back.
 * The grid is repositioned only when Done is set. Deleting asks for confirmation, runs a stored
 * procedure, and takes the row out of the grid only when that call raised no error. Each button
 * handler hands focus back to the grid when it finishes.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;
namespace Dorleno.Miscellaneous;

/// <summary>
/// Interaction logic for DCNoteReasons.xaml
/// </summary>
public partial class DCNoteReasons : Window
{
    #region Fields
    /// <summary>
    /// Set only by New_Click, and only after the dialog reports Done.
    /// </summary>
    public int LastID; // Holds the ID of the Last Inserted Record
    #endregion

    public DCNoteReasons()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            this.StartGrid();
        }
        catch (Exception ex)
        {
            this.Invalidate();
            _ = ex.ShowError(Title);
        }

        this.PushFocus();
    }

    public void StartGrid()
    {
        // Name is the visible sort column. The hidden ID primary key below is what Edit_Click and
        // Delete_Click read from the current row.
        DGridColumn dg = new(DGridColumnType.TextBox, DCNoteGrid)
        {
            DataType = DGridDataType.String,
            Header = "Name",
            Footer = "",
            FieldName = "NAME",
            IsSortColumn = true,
            Width = 300
        };
        _ = DCNoteGrid.Columns.Add(dg);

        dg = new DGridColumn(DGridColumnType.TextBox, DCNoteGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "ID",
            Footer = "",
            FieldName = "ID",
            IsPrimaryKey = true,
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        _ = DCNoteGrid.Columns.Add(dg);

        DCNoteGrid.BrowseData = new(DCNoteGrid, ConnectionString.Database, "ONEX.NOTEREASON", null, null);
        DCNoteGrid.Start();
    }

    private void PushFocus()
    {
        _ = DCNoteGrid.Focus();
    }

    #region Events
    private void New_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsValid())
        {
            try
            {
                // R is shared with the dialog. Once ShowDialog returns, R.Done says whether a
                // record was saved and R.ID holds its key.
                IOParams R = new();

                NewEditDCNote F = new()
                {
                    Params = R,
                    Owner = this
                };
                _ = F.ShowDialog();
                if (R.Done)
                {
                    this.LastID = R.ID;
                    DCNoteGrid.RepositionNew(R.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                _ = ex.ShowError(Title);
            }
        }

        this.PushFocus();
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsValid() && DCNoteGrid.HasRows())
        {
            try
            {
                IOParams R = new();
                // Both the ID and the name must come from the current row. If either is missing,
                // DataReadError is raised and no dialog opens.
                FieldValue Row = DCNoteGrid.GetCurrentFieldValue("ID");
                if (Row.Present)
                {
                    R.ID = (int)Row.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                Row = DCNoteGrid.GetCurrentFieldValue("NAME");
                if (Row.Present)
                {
                    R.Name = (string)Row.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                NewEditDCNote F = new()
                {
                    Params = R,
                    Owner = this
                };
                _ = F.ShowDialog();
                if (R.Done)
                {
                    // An edit keeps the same row, so the grid only refreshes it.
                    DCNoteGrid.RepositionRefresh();
                }
            }
            catch (Exception ex)
            {
                _ = ex.ShowError(Title);
            }
        }

        this.PushFocus();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsValid() && DCNoteGrid.HasRows())
        {
            FieldValue RowID = DCNoteGrid.GetCurrentFieldValue("ID");
            FieldValue RowName = DCNoteGrid.GetCurrentFieldValue("NAME");
            // The confirmation shows only when both fields were read. It puts the name on the
            // first line and the question below it.
            if (RowID.Present && RowName.Present && ((string)RowName.Value + "\nDelete this ?").MessageBoxEx(Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // ER changes only when the delete throws, so the row leaves the grid only after
                // the procedure completed.
                ErrorReturnResult ER = ErrorReturnResult.NoError;
                int ID = (int)RowID.Value;
                SqlConnection Conn = null;
                try
                {
                    Conn = ConnectionString.GetConnection();
                    // A CommandTimeout of 0 lets the delete run with no time limit.
                    SqlCommand SqlComm = new("EXEC ONEX.DELETENOTEREASON @OPERATOR, @SESSION, @ID; ", Conn)
                    {
                        CommandTimeout = 0
                    };
                    _ = SqlComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    _ = SqlComm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    _ = SqlComm.Parameters.AddWithValue("@ID", ID);
                    _ = SqlComm.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    ER = ex.ShowError("Delete");
                }
                finally
                {
                    // The connection is closed whether or not the delete succeeded.
                    _ = ConnectionString.CloseConnection(Conn);
                }

                if (ER == ErrorReturnResult.NoError)
                {
                    DCNoteGrid.RepositionDelete();
                }
            }
        }

        this.PushFocus();
    }
    #endregion
}
