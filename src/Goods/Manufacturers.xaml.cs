/*
 * Lists manufacturers from ONEX.GOODSCOMPANY in a browsing grid and lets the user add, edit or
 * delete them. New and Edit open NewEditManufacturer as a modal dialog, passing an IOParams object
 * and reading its Done and ID values after the dialog closes. When AutoSelect is set, adding a
 * manufacturer whose new row becomes current closes the window and leaves its ID in LastID.
 * Deletion goes through DeleteManufacturer, which records the outcome in ErrorResult and may be
 * called a second time with Forced set to "Y".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class Manufacturers : Window
    {
        /// <summary>
        /// Public so that the opening code can turn on AutoSelect and read LastID once the window
        /// has closed.
        /// </summary>
        public bool AutoSelect = false;
        public int LastID = 0;
        private string Forced = "N";

        /// <summary>
        /// Holds the outcome of the last DeleteManufacturer call: NoError on success, otherwise
        /// whatever ExceptionMessage.ShowError returned.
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
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Rows are ordered by name, and no other sort is offered.
            Column.IsSortColumn = true;
            Column.Width = 440;
            ManufacturerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Short Name";
            Column.Footer = "";
            Column.FieldName = "SHORTNAME";
            ManufacturerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ManufacturerGrid.Columns.Add(Column);

            ManufacturerGrid.BrowseData = new SQLBrowse(ManufacturerGrid, ConnectionString.Database, "ONEX.GOODSCOMPANY");
            ManufacturerGrid.Start();
        }

        private void PushFocus()
        {
            ManufacturerGrid.Focus();
        }

        /// <summary>
        /// Done is read from the IOParams object after the dialog closes. Only then is the grid
        /// moved to the new ID and TrySelect given the chance to close the window.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams p = new IOParams();
                    NewEditManufacturer wnd = new NewEditManufacturer();
                    wnd.Params = p;
                    wnd.Owner = this;
                    wnd.ShowDialog();
                    if (p.Done)
                    {
                        LastID = p.ID;
                        ManufacturerGrid.RepositionNew(p.ID.ToString());
                        TrySelect();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Closes only when AutoSelect is on and the current row's ID equals LastID. For example,
        /// after adding ID 42 the window closes if RepositionNew left row 42 current; otherwise it
        /// stays open.
        /// </summary>
        public void TrySelect()
        {
            if (AutoSelect && this.IsValid())
            {
                if (ManufacturerGrid.HasRows())
                {
                    try
                    {
                        FieldValue Value;
                        Value = ManufacturerGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            int ID = (int)Value.Value;
                            if (ID == LastID)
                                Close();
                        }
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
        }

        /// <summary>
        /// A missing ID raises DataReadError, which the catch below shows. The grid is refreshed
        /// only when the dialog reports Done.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ManufacturerGrid.HasRows())
                {
                    try
                    {
                        IOParams p = new IOParams();
                        FieldValue Value;
                        Value = ManufacturerGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            p.ID = (int)Value.Value;
                            NewEditManufacturer wnd = new NewEditManufacturer();
                            wnd.Params = p;
                            wnd.Owner = this;
                            wnd.ShowDialog();
                            if (p.Done)
                                ManufacturerGrid.RepositionRefresh();
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Nothing is deleted unless both ID and NAME can be read and the user answers Yes. The
        /// first attempt is unforced. If it returns Force, the delete is repeated with Forced set
        /// to "Y". The row is removed from the grid only when the final attempt returns NoError.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ManufacturerGrid.HasRows())
                {
                    FieldValue Value, Value1;
                    Value = ManufacturerGrid.GetCurrentFieldValue("ID");
                    Value1 = ManufacturerGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present && Value1.Present && AlertBox.MessageBoxEx((string)Value1.Value + "\nDelete this manufacturer ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Forced = "N";
                        int ID = (int)Value.Value;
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
            }

            PushFocus();
        }

        /// <summary>
        /// ErrorResult is reset at the start so that a success after an earlier failure reports
        /// NoError. Any exception is shown under the title "Delete Manufacturer" and its result is
        /// kept for Delete_Click. The connection is closed in finally in every case.
        /// </summary>
        public void DeleteManufacturer(int ID)
        {
            ErrorResult = ErrorReturnResult.NoError;

            SqlConnection Con = null;
            try
            {
                Con = ConnectionString.GetConnection();

                string str = "EXEC ONEX.DELETEGOODSCOMPANY @OPERATOR, @SESSION, @ID, @FORCED; ";
                SqlCommand Cmd = new SqlCommand(str, Con);
                Cmd.Parameters.AddWithValue("@OPERATOR", Dorleno.Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Dorleno.Settings.Session);
                Cmd.Parameters.AddWithValue("@ID", ID);
                Cmd.Parameters.AddWithValue("@FORCED", Forced);
                Cmd.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                ErrorResult = ExceptionMessage.ShowError(Ex, "Delete Manufacturer");
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
