/*
 * Manages the transporter list held in ONEX.TRANSPORTER: a grid shows names with a hidden ID key,
 * and toolbar buttons create, edit or delete the current row. New and Edit hand an IOParams to
 * NewEditTransporter as a modal child and act only when it comes back with Done set. Delete asks
 * the user to confirm, then runs ONEX.DELETETRANSPORTER with operator and session. Every action
 * ends by putting focus back on the grid. LastID lets an opener that shows this window modally
 * learn which record was created last.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Windows;

namespace Dorleno.Transporter
{
    // ::::::::::::::::::::::::::::::: Transporters :::::::::::::::::::::::::::::::::::::::::
    public partial class Tranporters : Window
    {
        /// <summary>
        /// Set only by New_Click, to the ID of the most recent record created here, and it stays 0
        /// when nothing was added. TransporterSelection reads it after ShowDialog to move its own
        /// grid to that transporter.
        /// </summary>
        public int LastID;

        public Tranporters()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ................................. LOAD and CLOSE...........
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();   // System crash must stop further data processing.
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            // NAME and ID are the field names that Edit and Delete read back from the current row,
            // so they must match the columns of ONEX.TRANSPORTER.
            Column = new DGridColumn(DGridColumnType.TextBox, TransporterGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            TransporterGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TransporterGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TransporterGrid.Columns.Add(Column);

            TransporterGrid.BrowseData = new SQLBrowse(TransporterGrid, ConnectionString.Database, "ONEX.TRANSPORTER");
            TransporterGrid.Start();
        }

        // ................................. Push Focus..............
        private void PushFocus()
        {
            TransporterGrid.Focus();
        }

        // NEW Toolbar
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Param.ID is not set here, so the dialog sees whatever IOParams starts with.
                    // NewEditTransporter treats any ID not above zero as a new record.
                    IOParams Param = new IOParams();
                    NewEditTransporter w = new NewEditTransporter()
                    {
                        Params = Param,
                        Owner = this
                    };
                    w.ShowDialog();
                    if (Param.Done)
                    {
                        // Example: saving a new carrier that the procedure numbers 57 sets LastID
                        // to 57 and moves the grid to the row keyed "57".
                        LastID = Param.ID;
                        TransporterGrid.RepositionNew(Param.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }

        // EDIT Toolbar
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (TransporterGrid.HasRows())
                {
                    try
                    {
                        IOParams Param = new IOParams();
                        FieldValue Col = TransporterGrid.GetCurrentFieldValue("ID");
                        if (Col.Present)
                        {
                            Param.ID = (int)Col.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        NewEditTransporter w = new NewEditTransporter()
                        {
                            Params = Param,
                            Owner = this
                        };
                        w.ShowDialog();
                        // Edit refreshes in place instead of repositioning, because the row's ID
                        // does not change.
                        if (Param.Done)
                        {
                            TransporterGrid.RepositionRefresh();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            PushFocus();
        }

        // CLOSE Toolbar
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // DELETE Toolbar
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // Delete needs a current row, so an empty grid skips straight to restoring focus.
                if (TransporterGrid.HasRows())
                {
                    FieldValue Col = TransporterGrid.GetCurrentFieldValue("ID");
                    FieldValue Name = TransporterGrid.GetCurrentFieldValue("NAME");
                    // The name is read only for the confirmation text, where it appears on its own
                    // line above the question.
                    if (Col.Present && Name.Present)
                    {
                        if (AlertBox.MessageBoxEx((string)Name.Value + "\nDelete this Transporter ?", Title,
                                                                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            ErrorReturnResult Error = ErrorReturnResult.NoError;
                            int ID = (int)Col.Value;
                            SqlConnection conn = null;
                            try
                            {
                                conn = ConnectionString.GetConnection();

                                SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETETRANSPORTER " +
                                                                           "@OPERATOR, @SESSION, @ID; ", conn);
                                // A CommandTimeout of 0 lets the delete run with no time limit, so
                                // a slow procedure does not fail at the default of 30 seconds.
                                cmd.CommandTimeout = 0; // seconds
                                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                                cmd.Parameters.AddWithValue("@ID", ID);

                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Error = ExceptionMessage.ShowError(ex, "Delete Transporter");
                            }
                            finally
                            {
                                ConnectionString.CloseConnection(conn);
                            }

                            // Error is replaced only by ShowError's result in the catch. The grid
                            // therefore drops the row when ExecuteNonQuery finished without
                            // throwing, or when ShowError itself reports NoError.
                            if (Error == ErrorReturnResult.NoError)
                            {
                                TransporterGrid.RepositionDelete();
                            }
                        }
                    }
                }
            }
            PushFocus();
        }
    }
}
