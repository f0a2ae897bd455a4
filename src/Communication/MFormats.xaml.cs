/*
 * Lists message formats in a DGrid backed by ONEX.MESSAGEFORMATS and hands adding and editing to
 * the NewEditMFormats dialog. An IOParams object carries the ID into and out of that dialog. Its
 * Done flag tells this window whether to move the grid to the new row or refresh the current one.
 * A failure while building the grid calls WinExtension.Invalidate, and New and Edit check
 * WinExtension.IsValid before they open the dialog.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Communication
{
    /// <summary>
    /// Message Formats maintenance.
    /// </summary>
    public partial class MFormats : Window
    {
        /// <summary>
        /// ID of the last format added through New. It stays 0 if nothing was added while this
        /// window was open.
        /// </summary>
        public int LastID = 0;

        public MFormats()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region ---------------------------------------------------------------- Control events ------------------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }

            // The grid gets focus even after a failed load.
            PushFocus();
        }

        /// <summary>
        /// Defines ID as the integer primary key, right-aligned, and NAME as the sort column that
        /// takes the spare width. Only then does it attach the SQL browse source and start the
        /// grid.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn row = new DGridColumn(DGridColumnType.TextBox, MFGrid);
            row.DataType = DGridDataType.Integer;
            row.Header = "ID";
            row.Footer = "";
            row.FieldName = "ID";
            row.IsPrimaryKey = true;
            row.HorizontalContentAlignment = HorizontalAlignment.Right;
            MFGrid.Columns.Add(row);

            row = new DGridColumn(DGridColumnType.TextBox, MFGrid);
            row.DataType = DGridDataType.String;
            row.Header = "Name";
            row.Footer = "";
            row.FieldName = "NAME";
            row.IsSortColumn = true;
            row.FillGrid = true;
            MFGrid.Columns.Add(row);

            MFGrid.BrowseData = new SQLBrowse(MFGrid, ConnectionString.Database, "ONEX.MESSAGEFORMATS", null, null);
            MFGrid.Start();
        }

        private void PushFocus()
        {
            MFGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    IOParams param = new IOParams();

                    // The dialog reports back through param, and Done and ID are read once it
                    // closes.
                    NewEditMFormats Editor = new NewEditMFormats() { Params = param, Owner = this };
                    Editor.ShowDialog();

                    if (param.Done)
                    {
                        LastID = param.ID;
                        // Moves the grid to the new row, matched by its ID converted to text.
                        MFGrid.RepositionNew(param.ID.ToString());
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
            // HasRows keeps Edit from acting on an empty list.
            if (WinExtension.IsValid(this) && MFGrid.HasRows())
            {
                try
                {
                    IOParams param = new IOParams();

                    FieldValue fv = MFGrid.GetCurrentFieldValue("ID");
                    if (fv.Present)
                    {
                        // This is an unboxing cast, so the grid must hold the ID as a boxed int;
                        // any other type throws, and the catch shows the error.
                        param.ID = (int)fv.Value;

                        NewEditMFormats Editor = new NewEditMFormats() { Params = param, Owner = this };
                        Editor.ShowDialog();

                        if (param.Done)
                        {
                            // Called only when the dialog reports a save, so cancelling leaves the
                            // grid as it was.
                            MFGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        // A current row with no ID value is reported like other read failures.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            // Focus returns to the grid whether Edit ran, was skipped or failed.
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion ------------------------------------------------------------- Control events --------------------------------------------------------
    }
}
