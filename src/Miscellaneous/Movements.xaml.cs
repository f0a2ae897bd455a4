/*
 * Maintains goods movement types in a grid over the ONEX.MOVEMENTTYPE table, with a sortable name
 * and a hidden ID key. New and Edit open the NewEditMovement dialog with an IOParams object. They
 * use its Done and ID results to move the grid to the added row or refresh the edited one. Delete
 * asks for confirmation with a warning that the type may be used in transactions, then runs a
 * stored procedure. It removes the row from the grid only when no error was reported. Every action
 * returns focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous

{
    /// <summary>
    /// Interaction logic for Movements.xaml
    /// </summary>
    public partial class Movements : System.Windows.Window
    {
        /// <summary>
        /// ID of the movement type added by the last successful New dialog; it stays 0 until then.
        /// </summary>
        public int LastID = 0;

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
            DGridColumn ColumnObj;

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MovementGrid);
            ColumnObj.DataType = DGridDataType.String;
            ColumnObj.Header = "Name";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "NAME";
            ColumnObj.IsSortColumn = true;
            ColumnObj.Width = 300;
            MovementGrid.Columns.Add(ColumnObj);

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MovementGrid);
            ColumnObj.DataType = DGridDataType.Integer;
            ColumnObj.Header = "ID";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "ID";
            // The hidden ID is the primary key, used to find the added row and to read the current
            // row's ID for edit and delete.
            ColumnObj.IsPrimaryKey = true;
            ColumnObj.Hidden = true;
            ColumnObj.HorizontalContentAlignment = HorizontalAlignment.Center;
            MovementGrid.Columns.Add(ColumnObj);

            MovementGrid.BrowseData = new SQLBrowse(this.MovementGrid, ConnectionString.Database, "ONEX.MOVEMENTTYPE");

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
                    // New passes IOParams with no ID set, whereas Edit first sets ID to the
                    // current row's value.
                    IOParams Params = new IOParams();

                    new NewEditMovement
                    {
                        Params = Params,
                        Owner = this
                    }.ShowDialog();
                    // When the dialog reports Done, Params.ID holds the new ID, and the grid moves
                    // to that row, given as a string.
                    if (Params.Done)
                    {
                        LastID = Params.ID;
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
                    IOParams Params = new IOParams();
                    FieldValue Field;

                    // The current row must have an ID, or DataReadError is raised and shown.
                    Field = MovementGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                    {
                        Params.ID = (int)Field.Value;
                        new NewEditMovement
                        {
                            Params = Params,
                            Owner = this
                        }.ShowDialog();
                        if (Params.Done)
                        {
                            // Only a completed edit refreshes the grid at the current position.
                            MovementGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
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
            if (this.IsValid() && MovementGrid.HasRows())
            {
                // Both ID and NAME must be present; the name is quoted in the confirmation.
                FieldValue IDField = MovementGrid.GetCurrentFieldValue("ID"), NameField = MovementGrid.GetCurrentFieldValue("NAME");
                // Nothing is deleted unless the answer to the warning is Yes.
                if (IDField.Present && NameField.Present && (AlertBox.MessageBoxEx((string)NameField.Value + "\n\n" + "This might be used in transactions." + "\n" + "Please delete it" + "\n" + "only when it is no longer needed in any manner." + "\n\n" + "Delete it anyway ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
                {
                    // Result stays NoError unless the catch replaces it with the value ShowError
                    // returns.
                    ErrorReturnResult Result = ErrorReturnResult.NoError;
                    int ID = (int)IDField.Value;

                    SqlConnection Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        // Operator, session and ID go to the stored procedure as parameters.
                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEMOVEMENT " +
                        "@OPERATOR, " + "@SESSION, " + "@ID; ", Connection);
                        Command.CommandTimeout = 0;
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", ID);
                        Command.ExecuteNonQuery();
                    }
                    catch (Exception Ex)
                    {
                        Result = ExceptionMessage.ShowError(Ex, "Delete Goods Movement Type");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                    // The row leaves the grid only when Result is still NoError, so a failed
                    // delete keeps it shown.
                    if (Result == ErrorReturnResult.NoError)
                    {
                        MovementGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }
    }
}
