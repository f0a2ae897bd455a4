/*
 * Lists price calculation methods in a grid read from ONEX.PRICETABLE and lets the user add, edit
 * or delete them. New and Edit both open the NewEditPCT dialog and share an IOParams object with
 * it, reading its Done and ID fields after the dialog closes to decide whether to reposition the
 * grid. Delete asks for confirmation by name, then runs ONEX.DELETEPCT with the operator and
 * session, and updates the grid only if no error was returned. The handlers act only when IsValid
 * holds, and each ends by returning focus to the grid.
 */
namespace Dorleno.Goods;

using System;
using System.Windows;
using Microsoft.Data.SqlClient;
using Dorleno.Strings;

/// <summary>
/// Interaction logic for PCT.xaml
/// </summary>
public partial class PCT : Window
{
    /// <summary>
    /// Stays 0 until a New dialog reports Done, then holds that entry's ID; a later successful New
    /// overwrites it. PCTSelection reads it after this window closes and treats any value above 0
    /// as a row to move to.
    /// </summary>
    public int LastID; // To be used for getting the ID of a new entry

    public PCT()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    /// <summary>
    /// A failure while building the grid is shown to the user, and Invalidate is called so that the
    /// IsValid checks in the handlers below stop them from acting.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            StartGrid();
        }
        catch (Exception Excep)
        {
            this.Invalidate();
            ExceptionMessage.ShowError(Excep, this.Title);
        }

        PushFocus();
    }

    /// <summary>
    /// The field names NAME and ID must match the names read back through GetCurrentFieldValue in
    /// Edit_Click and Delete_Click. NAME is the visible sort column and ID is a hidden primary key;
    /// both columns and BrowseData are set before Start is called last.
    /// </summary>
    public void StartGrid()
    {
        DGridColumn Col;

        Col = new DGridColumn(DGridColumnType.TextBox, PCTGrid);
        Col.DataType = DGridDataType.String;
        Col.Header = "Name";
        Col.Footer = "";
        Col.FieldName = "NAME";
        Col.IsSortColumn = true;
        Col.Width = 300;
        PCTGrid.Columns.Add(Col);

        Col = new DGridColumn(DGridColumnType.TextBox, PCTGrid);
        Col.DataType = DGridDataType.Integer;
        Col.Header = "ID";
        Col.Footer = "";
        Col.FieldName = "ID";
        Col.IsPrimaryKey = true;
        Col.Hidden = true;
        Col.HorizontalContentAlignment = HorizontalAlignment.Right;
        PCTGrid.Columns.Add(Col);

        PCTGrid.BrowseData = new SQLBrowse(PCTGrid, ConnectionString.Database, "ONEX.PRICETABLE");

        PCTGrid.Start();
    }

    private void PushFocus()
    {
        PCTGrid.Focus();
    }

    private void New_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsValid())
        {
            try
            {
                // ShowDialog blocks until the dialog closes, so P's Done and ID are read only
                // after the dialog has filled them in.
                IOParams P = new();
                NewEditPCT NewEditPCT = new()
                {
                    Params = P,
                    Owner = this
                };

                NewEditPCT.ShowDialog();

                // If Done is false, LastID and the grid are left unchanged.
                if (P.Done)
                {
                    LastID = P.ID;
                    PCTGrid.RepositionNew(P.ID.ToString());
                }
            }
            catch (Exception Excep)
            {
                ExceptionMessage.ShowError(Excep, this.Title);
            }
        }

        PushFocus();
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        // HasRows guards against reading a current row from an empty grid.
        if (this.IsValid() && PCTGrid.HasRows())
        {
            try
            {
                IOParams P = new();

                FieldValue FID = PCTGrid.GetCurrentFieldValue("ID");

                if (FID.Present)
                {
                    // New leaves P.ID at its default, while Edit sets it to the current row's ID
                    // before showing the same dialog.
                    P.ID = (int)FID.Value;

                    NewEditPCT NewEditPCT = new()
                    {
                        Params = P,
                        Owner = this
                    };

                    NewEditPCT.ShowDialog();

                    if (P.Done)
                    {
                        PCTGrid.RepositionRefresh();
                    }
                }
                else
                {
                    // A missing ID goes to the same catch below and is shown like any other error.
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
            }
            catch (Exception Excep)
            {
                ExceptionMessage.ShowError(Excep, this.Title);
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
        if (this.IsValid() && PCTGrid.HasRows())
        {
            FieldValue FID = PCTGrid.GetCurrentFieldValue("ID");
            FieldValue FName = PCTGrid.GetCurrentFieldValue("NAME");

            // Both values are needed: the name for the confirmation text and the ID for the
            // procedure call.
            if (FID.Present && FName.Present)
            {
                string Name = (string)FName.Value;

                if (AlertBox.MessageBoxEx(Name + "\nDelete this Price Calculation Method ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Stays NoError unless the command throws, in which case it takes the result
                    // returned by ShowError.
                    ErrorReturnResult RetVal = ErrorReturnResult.NoError;
                    int ID = (int)FID.Value;
                    SqlConnection SQLConn = null;

                    try
                    {
                        SQLConn = ConnectionString.GetConnection();

                        SqlCommand SQLCmd = new("EXEC ONEX.DELETEPCT @OPERATOR, @SESSION, @ID; ", SQLConn);

                        SQLCmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        SQLCmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        SQLCmd.Parameters.AddWithValue("@ID", ID);

                        SQLCmd.ExecuteNonQuery();
                    }
                    catch (Exception Excep)
                    {
                        RetVal = ExceptionMessage.ShowError(Excep, "Delete Price Calculation Method");
                    }
                    finally
                    {
                        // Runs whether or not the command succeeded; SQLConn is still null here if
                        // GetConnection threw.
                        ConnectionString.CloseConnection(SQLConn);
                    }

                    // The grid is repositioned only after a delete that raised no exception.
                    if (RetVal == ErrorReturnResult.NoError)
                    {
                        PCTGrid.RepositionDelete();
                    }
                }
            }
        }

        PushFocus();
    }
}
