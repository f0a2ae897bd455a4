/*
 * Lists ONEX.STATE rows in a grid and opens NewEditState to add or edit them. New passes a fresh
 * IOParams and, after a save, moves the grid to the returned ID. Edit takes the ID from the
 * current row's hidden key column and refreshes in place after a save. Every handler returns focus
 * to the grid.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.CountryState
{
    public partial class States : Window
    {
        public States()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

      
                // StartGrid must run first, because it defines the columns and starts the grid.
                // The grid then opens on the row for Settings.StateId.
                StateGrid.RepositionNew(Settings.StateId.ToString());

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
            // NAME is the sort column and fills the spare width. CODE and SHORTNAME are centred,
            // and the hidden ID column is the primary key that Edit_Click reads.
            DGridColumn col = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name";
            col.Footer = "";
            col.FieldName = "NAME";
            col.IsSortColumn = true;
            col.FillGrid = true;
            StateGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            col.DataType = DGridDataType.String;
            col.Header = "C";
            col.Footer = "";
            col.ToolTip = Settings.Global.StateType + " Code";
            col.FieldName = "CODE";
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            StateGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            col.DataType = DGridDataType.String;
            col.Header = "S";
            col.ToolTip = "Short Name";
            col.FieldName = "SHORTNAME";
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            StateGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID";
            col.Footer = "";
            col.FieldName = "ID";
            col.IsPrimaryKey = true;
            col.Hidden = true;
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            StateGrid.Columns.Add(col);

            // The browse source is set after all columns have been added, and Start is called
            // last.
            StateGrid.BrowseData = new SQLBrowse(StateGrid, ConnectionString.Database, "ONEX.STATE", null, null);

            StateGrid.Start();
        }

        private void PushFocus()
        {
            StateGrid.Focus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// After a save, NewEditState has put the new key into p.ID, and the grid is moved to that
        /// row.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams p = new IOParams();

                    NewEditState w = new NewEditState();
                    w.Params = p;
                    w.Owner = this;
                    w.ShowDialog();

                    if (p.Done)
                    {
                        StateGrid.RepositionNew(p.ID.ToString());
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
            // Needs at least one row. If the current row gives no ID, DataReadError is thrown and
            // shown.
            if (this.IsValid() && StateGrid.HasRows())
            {
                try
                {
                    IOParams p = new IOParams();

                    FieldValue v = StateGrid.GetCurrentFieldValue("ID");
                    if (v.Present)
                    {
                        p.ID = (int)v.Value;

                        NewEditState w = new NewEditState();
                        w.Params = p;
                        w.Owner = this;
                        w.ShowDialog();

                        if (p.Done)
                        {
                            // An edit keeps the same ID, so the grid is refreshed at its current
                            // position instead of being moved by key.
                            StateGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            // Runs whether or not the dialog opened or saved.
            PushFocus();
        }
    }
}
