/*
 * Shows the user roles in a browse grid and opens a NewEditRole dialog to add or edit one.
 * Window_Loaded builds the grid columns and starts the grid, and every button handler returns
 * focus to the grid when it finishes. The dialog reports back through an IOParams object: when
 * Done is set, the grid moves to the new row or refreshes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Users
{
    public partial class RoleList : Window
    {
        #region Constructor
        public RoleList()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Form Events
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
            // Runs even when building the grid failed.
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void StartGrid()
        {
            // The visible Name column is the sort column and fills the grid width.
            DGridColumn NameCol = new DGridColumn(DGridColumnType.TextBox, RolesGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
                Width = 600d
            };
            RolesGrid.Columns.Add(NameCol);
            // The variable is reused for a hidden integer ID column; as primary key it is the
            // field Edit_Click reads.
            NameCol = new DGridColumn(DGridColumnType.TextBox, RolesGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            RolesGrid.Columns.Add(NameCol);
            // Rows come from ONEX.ROLE; Start is called only after both columns and the browse
            // source are set.
            RolesGrid.BrowseData = new SQLBrowse(RolesGrid, ConnectionString.Database, "ONEX.ROLE", null, null);
            RolesGrid.Start();
        }

        private void PushFocus()
        {
            RolesGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            IOParams Params;
            if (this.IsValid())
            {
                try
                {
                    // A fresh IOParams, with no ID set, opens the dialog for a new role.
                    Params = new IOParams();
                    NewEditRole NewRole = new NewEditRole
                    {
                        Params = Params,
                        Owner = this
                    };
                    _ = NewRole.ShowDialog();
                    // Done is checked after the modal dialog closes; the grid then moves to the
                    // new role, passing its ID as text.
                    if (Params.Done)
                    {
                        RolesGrid.RepositionNew(Params.ID.ToString());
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
            IOParams Params;
            // Edit needs at least one row; otherwise the click only returns focus to the grid.
            if (this.IsValid() && RolesGrid.HasRows())
            {
                try
                {
                    Params = new IOParams();
                    FieldValue CurrentID = RolesGrid.GetCurrentFieldValue("ID");
                    // If the current row has no ID value, a read error is raised and shown instead
                    // of opening the dialog.
                    if (CurrentID.Present)
                    {
                        Params.ID = (int)CurrentID.Value;
                        NewEditRole NewRole = new NewEditRole
                        {
                            Params = Params,
                            Owner = this
                        };
                        _ = NewRole.ShowDialog();
                        if (Params.Done)
                        {
                            // An edited role keeps its place, so the grid is refreshed in position
                            // instead.
                            RolesGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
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
        #endregion
    }
}
