/*
 * Lists manufacturers from ONEX.GOODSCOMPANY sorted by name and lets the user add, edit or delete
 * them. New and Edit open NewEditManufacturer as a modal dialog that shares an IOParams object,
 * whose Done flag and ID decide whether the grid is repositioned or refreshed. With AutoSelect on,
 * a newly added manufacturer that becomes the current row closes the window, leaving its ID in
 * LastID. A delete first runs unforced and, if the error dialog answers Force, runs again forced;
 * Forced and ErrorResult carry that state between Delete_Click and DeleteManufacturer.
 */
using Microsoft.Data.SqlClient;
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    /// Interaction logic for Manufacturers.xaml
    public partial class Manufacturers : Window
    {
        /// <summary>
        /// When true, a successful add closes this window once the new row is current.
        /// </summary>
        public bool AutoSelect = false;
        private string Forced = "N";
        /// <summary>
        /// ID of the last manufacturer added through New_Click; TrySelect compares the current row
        /// against it.
        /// </summary>
        public int LastID = 0;
        /// <summary>
        /// Outcome of the latest DeleteManufacturer call: NoError when the procedure ran without an
        /// exception, otherwise the value the error dialog returned.
        /// </summary>
        public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;

        public Manufacturers()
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
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Name is the sort column, and the hidden ID is the primary key read by Edit, Delete and
        /// TrySelect.
        /// </summary>
        public void StartGrid()
        {
            ManufacturerGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 440
            });

            ManufacturerGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid)
            {
                DataType = DGridDataType.String,
                Header = "Short Name",
                Footer = "",
                FieldName = "SHORTNAME"
            });

            ManufacturerGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            });

            ManufacturerGrid.BrowseData = new SQLBrowse(ManufacturerGrid, ConnectionString.Database, "ONEX.GOODSCOMPANY", null, null);
            ManufacturerGrid.Start();
        }

        private void PushFocus()
        {
            ManufacturerGrid.Focus();
        }

        //=========================================================================================================================
        // New / Edit
        //=========================================================================================================================
        #region ==== New / Edit ====
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Unlike Edit_Click, no ID is set on Params here before the dialog opens.
                    IOParams Params = new();
                    NewEditManufacturer EditWindow = new()
                    {
                        Params = Params,
                        Owner = this
                    };

                    EditWindow.ShowDialog();

                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        // Moves the grid to the new row by its ID, which TrySelect then checks.
                        ManufacturerGrid.RepositionNew(Params.ID.ToString());
                        TrySelect();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Closes the window only when AutoSelect is on and the current row's ID equals LastID,
        /// that is, when repositioning after an add landed on the new manufacturer.
        /// </summary>
        public void TrySelect()
        {
            if (AutoSelect && this.IsValid() && ManufacturerGrid.HasRows())
            {
                try
                {
                    FieldValue Value = ManufacturerGrid.GetCurrentFieldValue("ID");

                    if (Value.Present && (int)Value.Value == LastID)
                        this.Close();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ManufacturerGrid.HasRows())
            {
                try
                {
                    IOParams Params = new();
                    FieldValue Value = ManufacturerGrid.GetCurrentFieldValue("ID");

                    if (Value.Present)
                    {
                        Params.ID = (int)Value.Value;

                        NewEditManufacturer EditWindow = new()
                        {
                            Params = Params,
                            Owner = this
                        };

                        EditWindow.ShowDialog();

                        // Refreshes only after a completed edit; a cancelled dialog leaves the
                        // grid as it was.
                        if (Params.Done)
                            ManufacturerGrid.RepositionRefresh();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }
        #endregion

        //=========================================================================================================================
        // Delete
        //=========================================================================================================================
        #region ==== Delete ====
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ManufacturerGrid.HasRows())
            {
                FieldValue Value = ManufacturerGrid.GetCurrentFieldValue("ID");
                FieldValue Name = ManufacturerGrid.GetCurrentFieldValue("NAME");

                // Nothing is deleted unless both ID and NAME are present and the user confirms.
                if (Value.Present && Name.Present && AlertBox.MessageBoxEx((string)Name.Value + "\nDelete this manufacturer ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Forced = "N";
                    int ID = (int)Value.Value;

                    // The first attempt is unforced; if the error dialog returns Force, the same
                    // ID is deleted again with Forced "Y", and the row leaves the grid only when
                    // the final attempt ended with NoError. Example: unforced fails, Force is
                    // returned, the forced call succeeds, the row is removed.
                    DeleteManufacturer(ID);

                    if (ErrorResult == ErrorReturnResult.Force)
                    {
                        Forced = "Y";
                        DeleteManufacturer(ID);
                    }

                    if (ErrorResult == ErrorReturnResult.NoError)
                        ManufacturerGrid.RepositionDelete();
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Runs ONEX.DELETEGOODSCOMPANY with the current Forced flag and records the result in
        /// ErrorResult, which Delete_Click reads after each call.
        /// </summary>
        public void DeleteManufacturer(int ID)
        {
            // Reset before every attempt so a Force result from an earlier call can't trigger
            // another forced retry.
            ErrorResult = ErrorReturnResult.NoError;
            SqlConnection? Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                string SQLCommand = "EXEC ONEX.DELETEGOODSCOMPANY @OPERATOR, @SESSION, @ID, @FORCED; ";
                SqlCommand Command = new(SQLCommand, Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ID", ID);
                Command.Parameters.AddWithValue("@FORCED", Forced);

                Command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ErrorResult = ExceptionMessage.ShowError(ex, "Delete Manufacturer");
            }
            finally
            {
                // The connection is closed whether or not the procedure threw.
                ConnectionString.CloseConnection(Connection);
            }
        }
        #endregion

        //=========================================================================================================================
        // Close Window
        //=========================================================================================================================
        #region ==== Close Window ==== 
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
