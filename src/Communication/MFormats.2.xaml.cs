/*
 * Lists message formats from ONEX.MESSAGEFORMATS in a browse grid and opens NewEditMFormats to add
 * or change one. StartGrid defines the columns and binds the SQLBrowse source before starting the
 * grid. New and Edit pass an IOParams object to the dialog, read back whether it saved and which
 * ID it used, and then reposition the grid on that row. Both actions run only while the window is
 * valid, and focus returns to the grid after every action.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Communication
{
    public partial class MFormats : Window
    {
        /// <summary>
        /// ID of the last format created through New; edits and cancelled dialogs leave it
        /// unchanged.
        /// </summary>
        public int LastID;

        public MFormats()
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
                // Marks the window with Invalidate when grid setup fails; New and Edit check
                // IsValid before doing any work.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Columns are added before BrowseData is set and Start is called.
            DGridColumn GCol;

            GCol = new DGridColumn(DGridColumnType.TextBox, MFGrid);
            GCol.DataType = DGridDataType.Integer;
            GCol.Header = "ID";
            GCol.Footer = "";
            GCol.FieldName = "ID";
            // ID is the key that Edit reads from the current row and that RepositionNew looks up.
            GCol.IsPrimaryKey = true;
            GCol.HorizontalContentAlignment = HorizontalAlignment.Right;
            MFGrid.Columns.Add(GCol);

            GCol = new DGridColumn(DGridColumnType.TextBox, MFGrid);
            GCol.DataType = DGridDataType.String;
            GCol.Header = "Name";
            GCol.Footer = "";
            GCol.FieldName = "NAME";
            GCol.IsSortColumn = true;
            // The name column takes the remaining width and is the sort column.
            GCol.FillGrid = true;
            MFGrid.Columns.Add(GCol);

            // Binds the grid to ONEX.MESSAGEFORMATS on the configured database.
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
            if (this.IsValid())
            {
                try
                {
                    // No ID is set here, unlike in Edit; the dialog sets Done and ID when it
                    // saves.
                    IOParams iop = new IOParams();

                    NewEditMFormats nfv = new NewEditMFormats();
                    nfv.Params = iop;
                    nfv.Owner = this;
                    nfv.ShowDialog();

                    if (iop.Done)
                    {
                        LastID = iop.ID;
                        // Moves to the new row by its ID; for example, a saved ID 12 is looked up
                        // as the string "12".
                        MFGrid.RepositionNew(iop.ID.ToString());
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
            // HasRows keeps Edit from running on an empty grid.
            if (this.IsValid() && MFGrid.HasRows())
            {
                try
                {
                    IOParams iop = new IOParams();
                    FieldValue iFV = MFGrid.GetCurrentFieldValue("ID");

                    if (iFV.Present)
                    {
                        // The unboxing cast requires the ID field value to be a boxed int.
                        iop.ID = (int)iFV.Value;

                        NewEditMFormats nfv = new NewEditMFormats();
                        nfv.Params = iop;
                        nfv.Owner = this;
                        nfv.ShowDialog();

                        if (iop.Done)
                        {
                            // Reloads the grid while keeping the current row, so the edited name
                            // shows.
                            MFGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        // A missing ID on the current row is reported through the same error box
                        // as other failures.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
