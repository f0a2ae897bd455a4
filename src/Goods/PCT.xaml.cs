/*
 * Lists the price calculation methods from ONEX.PRICETABLE in a grid and lets the user add, edit
 * or delete them. New and Edit open NewEditPCT as a modal dialog with a shared IOParams object,
 * then read its Done flag and ID to decide how to reposition the grid. Delete asks for
 * confirmation and calls the ONEX.DELETEPCT stored procedure directly. Every action ends by
 * returning focus to the grid.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;

namespace Dorleno.Goods
{
    public partial class PCT : Window
    {
        /// <summary>
        /// Stays 0 until New_Click sees a completed add, then holds the ID of the most recently
        /// added method; PCTSelection reads it after this window closes to move to that row.
        /// </summary>
        public int LastID = 0;

        public PCT()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure while building or starting the grid marks the window invalid through
                // Invalidate, so the IsValid checks in the button handlers skip their work
                // afterwards.
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Builds a visible, sortable Name column 300 wide and a hidden integer ID column
            // marked as the primary key, which the handlers read through
            // GetCurrentFieldValue("ID"). The columns and the ONEX.PRICETABLE source are set
            // before Start is called.
            DGridColumn C = new(DGridColumnType.TextBox, PCTGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 300;
            PCTGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, PCTGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            PCTGrid.Columns.Add(C);

            PCTGrid.BrowseData = new SQLBrowse(PCTGrid, ConnectionString.Database, "ONEX.PRICETABLE", null, null);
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
                    // P is filled in by the dialog; a Done of true means a row was saved, and P.ID
                    // then carries its key, for example 12, which becomes LastID and the grid
                    // position "12".
                    IOParams P = new();
                    NewEditPCT F = new() { Params = P, Owner = this };
                    F.ShowDialog();
                    if (P.Done == true)
                    {
                        LastID = P.ID;
                        PCTGrid.RepositionNew(P.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && PCTGrid.HasRows())
            {
                try
                {
                    IOParams P = new();
                    // The dialog gets the current row's ID so it opens in edit mode; a missing
                    // value raises DataReadError before the dialog is shown.
                    FieldValue FV = PCTGrid.GetCurrentFieldValue("ID");
                    if (FV.Present == true)
                    {
                        P.ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    NewEditPCT F = new() { Params = P, Owner = this };
                    F.ShowDialog();

                    if (P.Done == true)
                    {
                        // Only a saved edit refreshes the grid, so a cancelled dialog leaves the
                        // current row and its position unchanged.
                        PCTGrid.RepositionRefresh();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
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
                FieldValue ID = PCTGrid.GetCurrentFieldValue("ID");
                FieldValue NAME = PCTGrid.GetCurrentFieldValue("NAME");

                // Because of short-circuit evaluation, the confirmation box appears only when both
                // ID and NAME are present, and it shows the name first so the user can see which
                // row will be deleted.
                if (ID.Present == true && NAME.Present == true && AlertBox.MessageBoxEx((string)NAME.Value + "\nDelete this Price Calculation Method ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                {
                    // RetVal stays NoError unless the stored procedure throws; C starts null so
                    // the finally block always gets the connection in whatever state it reached.
                    ErrorReturnResult RetVal = ErrorReturnResult.NoError;
                    int pID = (int)ID.Value;
                    SqlConnection C = null;
                    try
                    {
                        C = ConnectionString.GetConnection();
                        SqlCommand Cmd = new("EXEC ONEX.DELETEPCT @OPERATOR, @SESSION, @ID; ", C);
                        Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Cmd.Parameters.AddWithValue("@ID", pID);
                        Cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        RetVal = ExceptionMessage.ShowError(ex, "Delete Price Calculation Method");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(C);
                    }

                    // The row leaves the grid only after a successful delete; after a failed call
                    // the error has already been shown and the grid stays as it was.
                    if (RetVal == ErrorReturnResult.NoError)
                    {
                        PCTGrid.RepositionDelete();
                    }
                }
            }

            PushFocus();
        }
    }
}
