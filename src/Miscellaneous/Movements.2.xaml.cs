/*
 * Maintains the movement types stored in ONEX.MOVEMENTTYPE through a grid and New, Edit and Delete
 * buttons. New and Edit open NewEditMovement with an IOParams and act on the grid only when the
 * dialog reports Done. Delete asks for confirmation, runs a stored procedure and removes the row
 * from the grid only when no error came back. Each grid update goes through a Reposition call on
 * the affected row, and focus returns to the grid at the end of each handler.
 */
using System;
using System.Windows;

namespace Dorleno.Miscellaneous
{
    public partial class Movements : Window
    {
        /// <summary>
        /// Public; holds the ID of the last type created in this window and stays 0 until New
        /// succeeds.
        /// </summary>
        public int LastID;

        public Movements()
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
            catch (Exception Ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(Ex, this.Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn X;

            // Name is the fixed-width sort column. The hidden ID column is the primary key that
            // RepositionNew and the Edit and Delete lookups rely on.
            X = new DGridColumn(DGridColumnType.TextBox, MovementGrid);
            X.DataType = DGridDataType.String;
            X.Header = "Name";
            X.Footer = "";
            X.FieldName = "NAME";
            X.IsSortColumn = true;
            X.Width = 300;
            MovementGrid.Columns.Add(X);

            X = new DGridColumn(DGridColumnType.TextBox, MovementGrid);
            X.DataType = DGridDataType.Integer;
            X.Header = "ID";
            X.Footer = "";
            X.FieldName = "ID";
            X.IsPrimaryKey = true;
            X.Hidden = true;
            X.HorizontalContentAlignment = HorizontalAlignment.Right;
            MovementGrid.Columns.Add(X);

            // The grid browses the ONEX.MOVEMENTTYPE table directly rather than a list held in
            // memory.
            MovementGrid.BrowseData = new SQLBrowse(MovementGrid, ConnectionString.Database, "ONEX.MOVEMENTTYPE");

            MovementGrid.Start();
        }
        private void PushFocus()
        {
            MovementGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params;

                    // An IOParams with no ID is what NewEditMovement is given for a new record.
                    Params = new IOParams();

                    new NewEditMovement
                    {
                        Params = Params,
                        Owner = this
                    }.ShowDialog();

                    if (Params.Done)
                    {
                        this.LastID = Params.ID;

                        // Moves the grid to the new row by its primary key value.
                        MovementGrid.RepositionNew(Params.ID.ToString());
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
            if (this.IsValid() && MovementGrid.HasRows())
            {
                try
                {
                    IOParams Params;

                    FieldValue Val;

                    // Edit needs the hidden ID; if it is absent, a read error is thrown and shown.
                    Val = MovementGrid.GetCurrentFieldValue("ID");

                    if (Val.Present)
                    {
                        Params = new IOParams();
                        Params.ID = (int)Val.Value;

                        new NewEditMovement
                        {
                            Params = Params,
                            Owner = this
                        }.ShowDialog();

                        // The current row is refreshed only if the dialog saved.
                        if (Params.Done)
                            MovementGrid.RepositionRefresh();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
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
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && MovementGrid.HasRows())
            {
                FieldValue ValID;
                FieldValue ValNAME;

                ValID = MovementGrid.GetCurrentFieldValue("ID");
                ValNAME = MovementGrid.GetCurrentFieldValue("NAME");

                // Both ID and NAME must be present; if either is missing, or the user answers No,
                // nothing is deleted.
                if (ValID.Present && ValNAME.Present && AlertBox.MessageBoxEx((string)ValNAME.Value + "\n\nThis might be used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult Result;
                    int ID;

                    // Stays NoError unless an exception occurs, in which case ShowError's return
                    // value decides whether the row is removed.
                    Result = ErrorReturnResult.NoError;
                    ID = (int)ValID.Value;

                    Microsoft.Data.SqlClient.SqlConnection? Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();

                        // The stored procedure receives the operator, the session and the ID of
                        // the type to delete.
                        Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand("EXEC ONEX.DELETEMOVEMENT @OPERATOR, @SESSION, @ID; ", Connection);

                        Command.CommandTimeout = 0;

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);

                        Command.Parameters.AddWithValue("@ID", ID);

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception E)
                    {
                        Result = ExceptionMessage.ShowError(E, "Delete Goods Movement Type");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }

                    if (Result == ErrorReturnResult.NoError)
                    {
                        // Removes the current row from the grid without reloading it.
                        MovementGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }
    }
}
