/*
 * Lists consultants by name in a grid backed by ONEX.CONSULTANT and lets the user create, edit or
 * delete them. New and Edit both open NewEditConsultant with an IOParams: New passes one with no
 * ID set, and Edit passes one that carries the selected row's ID. The dialog signals a save
 * through Params.Done. Delete asks for confirmation and then runs ONEX.DELETECONSULTANT. After
 * each change the grid is repositioned to match, and focus returns to the grid.
 */
using System;
using System.Media;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Dorleno.Miscellaneous
{
    public partial class Consultants : Window
    {
        #region Fields

        /// <summary>
        /// ID of the consultant most recently created in this window, taken from Params.ID after
        /// the dialog; stays 0 until a creation is saved.
        /// </summary>
        public int LastID = 0;

        #endregion
        public Consultants()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region Control Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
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
            DGridColumn Column = new(DGridColumnType.TextBox, ConsultantGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 360
            };
            ConsultantGrid.Columns.Add(Column);

            // Hidden primary key; Edit and Delete read the selected consultant's ID from it.
            Column = new(DGridColumnType.TextBox, ConsultantGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            ConsultantGrid.Columns.Add(Column);

            ConsultantGrid.BrowseData = new(ConsultantGrid, ConnectionString.Database, "ONEX.CONSULTANT", null, null);

            ConsultantGrid.Start();
        }

        private void PushFocus()
        {
            ConsultantGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Unlike Edit, no ID is set before the dialog opens; after a save, Params.ID
                    // holds the new consultant's ID.
                    IOParams Params = new();

                    NewEditConsultant Consultant = new()
                    {
                        Params = Params,
                        Owner = this
                    };

                    Consultant.ShowDialog();

                    if (Params.Done)
                    {
                        LastID = Params.ID;

                        // Moves the grid to the new row, identified by its ID passed as text.
                        ConsultantGrid.RepositionNew(Params.ID.ToString());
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
            // Editing needs a selected row; without rows nothing opens, though focus still returns
            // to the grid.
            if (this.IsValid() && ConsultantGrid.HasRows())
            {
                try
                {
                    IOParams Params = new();

                    FieldValue V = ConsultantGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                    {
                        Params.ID = (int)V.Value;
                    }
                    else
                    {
                        // Caught by the handler below and shown, so the dialog never opens without
                        // an ID.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    NewEditConsultant Consultant = new()
                    {
                        Params = Params,
                        Owner = this
                    };

                    Consultant.ShowDialog();

                    if (Params.Done)
                    {
                       // After an edit the grid is refreshed in place rather than repositioned to
                       // a new row.
                       ConsultantGrid.RepositionRefresh();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ConsultantGrid.HasRows())
            {
                FieldValue IDField = ConsultantGrid.GetCurrentFieldValue("ID");
                FieldValue NameField = ConsultantGrid.GetCurrentFieldValue("NAME");

                // Deletion needs both fields present and a Yes to a warning that the consultant
                // may be used in transactions.
                if (IDField.Present && NameField.Present && AlertBox.MessageBoxEx((string)NameField.Value + "\n\nThis might be used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult Result = ErrorReturnResult.NoError;

                    int SelectedID = (int)IDField.Value;

                    SqlConnection Connection = null;

                    try
                    {
                        Connection = ConnectionString.GetConnection();

                        // A CommandTimeout of 0 removes the time limit on the delete.
                        SqlCommand Command = new("EXEC ONEX.DELETECONSULTANT @OPERATOR, @SESSION, @ID; ", Connection) { CommandTimeout = 0 };

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", SelectedID);

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // A failure replaces NoError here, so the grid is left unchanged.
                        Result = ExceptionMessage.ShowError(ex, "Delete Consultant");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }

                    // The grid drops the row only after the procedure succeeded and finally has
                    // closed the connection.
                    if (Result == ErrorReturnResult.NoError)
                    {
                        ConsultantGrid.RepositionDelete();
                    }

                }
            }

            PushFocus();
        }
        #endregion
    }
}
