/*
 * Browses the consultants table in a read-only grid and lets the user create, edit or delete
 * entries. The grid is built once in Window_Loaded. New and Edit both open NewEditConsultant with
 * an IOParams object and read its Done flag afterwards; New passes no ID and Edit passes the
 * highlighted row's ID. Delete confirms with the user, runs ONEX.DELETECONSULTANT and then drops
 * the row from the grid. Every action ends by returning focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class Consultants : Window
    {
        /// <summary>
        /// Holds the ID of the consultant most recently created in this window and stays 0 when
        /// none was; it is public and is not read anywhere in this class.
        /// </summary>
        public int LastID;

        public Consultants()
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
            catch (Exception error)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(error, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Name is the sort column; the hidden ID column below is the primary key used to read,
            // reposition and delete the current row.
            DGridColumn Col1 = new DGridColumn(DGridColumnType.TextBox, ConsultantGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 360,
            };
            ConsultantGrid.Columns.Add(Col1);

            DGridColumn Col2 = new DGridColumn(DGridColumnType.TextBox, ConsultantGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ConsultantGrid.Columns.Add(Col2);

            ConsultantGrid.BrowseData = new SQLBrowse(
                ConsultantGrid,
                ConnectionString.Database,
                "ONEX.CONSULTANT",
                null,
                null
            );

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
                    // A fresh IOParams with no ID set; Edit_Click differs only by filling ID
                    // before opening the same dialog.
                    IOParams Params = new IOParams();

                    NewEditConsultant _New = new NewEditConsultant
                    {
                        Params = Params,
                        Owner = this
                    };
                    _New.ShowDialog();

                    // Params.ID is read after the dialog closes; the grid repositions on that ID,
                    // passed as text, and it is kept in LastID.
                    if (Params.Done)
                    {
                        LastID = Params.ID;

                        ConsultantGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, Title);
                }
            }

            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ConsultantGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    // The dialog opens only when the row's ID was read; otherwise an error is
                    // thrown and shown by the catch below.
                    FieldValue F1 = ConsultantGrid.GetCurrentFieldValue("ID");

                    if (F1.Present)
                    {
                        Params.ID = (int)F1.Value;

                        NewEditConsultant _New = new NewEditConsultant
                        {
                            Params = Params,
                            Owner = this
                        };
                        _New.ShowDialog();

                        // Nothing is reloaded when the dialog closed without setting Done.
                        if (Params.Done)
                        {
                            ConsultantGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, Title);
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
                FieldValue F1 = ConsultantGrid.GetCurrentFieldValue("ID");
                FieldValue F2 = ConsultantGrid.GetCurrentFieldValue("NAME");

                // Deletion needs the row's ID and name plus a Yes to a prompt warning that the
                // consultant may be used in transactions.
                if (
                    F1.Present
                    && F2.Present
                    && (AlertBox.MessageBoxEx(
                            (string)F2.Value + "\n\nThis might be used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?",
                            Title,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question,
                            false
                        )
                        == MessageBoxResult.Yes)
                )
                {
                    ErrorReturnResult result = ErrorReturnResult.NoError;

                    int uid = (int)F1.Value;

                    SqlConnection SqlCon = null;

                    try
                    {
                        SqlCon = ConnectionString.GetConnection();

                        // CommandTimeout 0 removes the time limit on the procedure.
                        SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETECONSULTANT @OPERATOR, @SESSION, @ID; ", SqlCon)
                        {
                            CommandTimeout = 0
                        };

                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", uid);

                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception error)
                    {
                        result = ExceptionMessage.ShowError(error, "Delete Consultant");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(SqlCon);
                    }

                    // The row is removed from the grid only when the procedure raised no
                    // exception, or when ShowError still returned NoError; otherwise the grid is
                    // left as it was.
                    if (result == ErrorReturnResult.NoError)
                    {
                        ConsultantGrid.RepositionDelete();
                    }
                }
            }

            PushFocus();
        }
    }
}
