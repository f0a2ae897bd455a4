/*
 * Manages operator accounts. A grid over ONEX.OPERATOR shows each operator's ID, name, enabled
 * flag, API session and account, and buttons open child dialogs for roles, for new and edited
 * operators and for current users. New and Edit hand a fresh IOParams to NewEditUser. When it
 * comes back with Done set, the grid moves to the new row or refreshes around the edited one.
 * Every handler ends by returning focus to the grid, and the New button is hidden in single-user
 * mode.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;

namespace Dorleno.Users
{
    public partial class UsersList : Window
    {
        public UsersList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // Hidden only after StartGrid succeeds; if grid setup throws, the button keeps its
                // default visibility.
                if (RegUser.IsSingleUser)
                {
                    NewButton.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void StartGrid()
        {
            DGridColumn Col;


            // Visible primary-key column: Edit reads it to choose the record, and New repositions
            // by it.
            Col = new DGridColumn(DGridColumnType.TextBox, UsersGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            UsersGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UsersGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            UsersGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, UsersGrid)
            {
                Header = "E",
                ToolTip = "Enabled",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = delegate (string T)
                {
                    // Only the exact string "Y" counts as enabled, so "N", "y", an empty string or
                    // null all show unchecked.
                    if (T == "Y") return true;
                    else return false;
                },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            UsersGrid.Columns.Add(Col);

            // Computed column whose Function text is an SQL select expression with the alias SD,
            // matching FieldName. It yields SESSION only for rows with APIUSER = 'Y' and NULL
            // otherwise, so an ordinary user with session 42 shows an empty cell.
            Col = new DGridColumn(DGridColumnType.TextBox, UsersGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Session",
                ToolTip = "Session ID\nAPI User",
                Footer = "",
                FieldName = "SD",
                Function = "IIF(APIUSER = 'Y', SESSION, NULL) AS SD",
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            UsersGrid.Columns.Add(Col);

            // The account name comes from the ONEX.GETACCOUNT database function applied to the
            // ACCOUNT column and aliased to ANAME, matching FieldName.
            Col = new DGridColumn(DGridColumnType.TextBox, UsersGrid)
            {
                DataType = DGridDataType.String,
                Header = "Account",
                Footer = "",
                FieldName = "ANAME",
                Function = "ONEX.GETACCOUNT(ACCOUNT) AS ANAME"
            };
            UsersGrid.Columns.Add(Col);

            UsersGrid.BrowseData = new SQLBrowse(UsersGrid, ConnectionString.Database, "ONEX.OPERATOR");
            UsersGrid.Start();
        }

        private void PushFocus()
        {
            UsersGrid.Focus();
        }

        private void Roles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Modal, owned by this window; on return focus goes back to the grid, and a
                // failure here invalidates the window.
                RoleList Window = new RoleList
                {
                    Owner = this
                };
                Window.ShowDialog();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // A fresh IOParams with ID unset; the reposition below relies on NewEditUser
                    // filling ID and setting Done.
                    IOParams NewParams = new IOParams();

                    NewEditUser Window = new NewEditUser()
                    {
                        Params = NewParams,
                        Owner = this
                    };
                    Window.ShowDialog();

                    if (NewParams.Done)
                    {
                        // Positions the grid on the new operator by its ID as text, so ID 15 is
                        // passed as "15".
                        UsersGrid.RepositionNew(NewParams.ID.ToString());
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
            if (this.IsValid() && UsersGrid.HasRows())
            {
                try
                {
                    IOParams EditParams = new IOParams();
                    // The current row's ID selects the record to edit. If it cannot be read, the
                    // error path below runs and no dialog opens.
                    FieldValue FV = UsersGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        EditParams.ID = (int)FV.Value;

                        NewEditUser NewEditWindow = new NewEditUser()
                        {
                            Params = EditParams,
                            Owner = this
                        };
                        NewEditWindow.ShowDialog();

                        if (EditParams.Done)
                        {
                            // Refreshes in place instead of repositioning by ID as New does.
                            UsersGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    // New, Edit and Users report errors without Invalidate(); only failures during
                    // load and in Roles mark the window invalid.
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }

        private void Users_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentUsers Window = new CurrentUsers
                {
                    Owner = this
                };
                Window.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }
    }
}
