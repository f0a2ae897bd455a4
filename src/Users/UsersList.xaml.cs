/*
 * Lists the user accounts from ONEX.OPERATOR and is the starting point for maintaining them. The
 * grid shows the ID, name, an enabled flag, the session of API users and the account name. The
 * last two are computed in SQL rather than read as stored columns. New and Edit open NewEditUser
 * with a shared IOParams and then reposition or refresh the grid only when the dialog sets Done.
 * Roles and Users open the role list and the current-sessions view as modal children.
 */
using System;
using System.Windows;

namespace Dorleno.Users
{
    public partial class UsersList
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

                // In single-user mode no new accounts can be started from here, because the New
                // button is collapsed.
                if(RegUser.IsSingleUser)
                {
                    NewButton.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            PushFocus();
        }
        
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void StartGrid()
        {
            // ID is visible here and is the primary key that Edit_Click reads from the current
            // row.
            DGridColumn Column = new(DGridColumnType.TextBox, UsersGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            UsersGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, UsersGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            UsersGrid.Columns.Add(Column);

            // Maps ACTIVE to the check box: "Y" shows as checked, and any other value, such as
            // "N", shows as unchecked.
            Column = new(DGridColumnType.CheckBox, UsersGrid)
            {
                Header = "E",
                ToolTip = "Enabled",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = b => b == "Y" ? true : false,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            UsersGrid.Columns.Add(Column);

            // SD comes from a SQL expression rather than a column. The session is returned only
            // for rows with APIUSER = 'Y'. For any other row the expression yields NULL.
            Column = new(DGridColumnType.TextBox, UsersGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "Session",
                ToolTip = "Session ID\nAPI User",
                Footer = "",
                FieldName = "SD",
                Function = "IIF(APIUSER = 'Y', SESSION, NULL) AS SD",
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            UsersGrid.Columns.Add(Column);
            // The account name is resolved in the query by ONEX.GETACCOUNT(ACCOUNT) and exposed
            // under the alias ANAME.
            Column = new(DGridColumnType.TextBox, UsersGrid)
            {
                DataType = DGridDataType.String,
                Header = "Account",
                Footer = "",
                FieldName = "ANAME",
                Function = "ONEX.GETACCOUNT(ACCOUNT) AS ANAME"
            };
            UsersGrid.Columns.Add(Column);

            UsersGrid.BrowseData = new SQLBrowse(UsersGrid, ConnectionString.Database, "ONEX.OPERATOR", null, null);

            UsersGrid.Start();
        }

        private void PushFocus()
        {
            UsersGrid.Focus();
        }

        #region Events

        private void Roles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the role list modally, owned by this window. Errors here also invalidate
                // this window.
                Window Form = new RoleList { Owner = this };
                Form.ShowDialog();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            PushFocus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // A new account starts from an IOParams with no ID assigned. After the dialog
                    // reports Done, the grid moves to the row matching Params.ID as it stands
                    // then.
                    IOParams Params = new();
                    Window wndw = new NewEditUser { Params = Params, Owner = this };
                    wndw.ShowDialog();

                    if (Params.Done)
                    {
                        UsersGrid.RepositionNew(Params.ID.ToString());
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
            if (this.IsValid() && UsersGrid.HasRows())
            {
                try
                {
                    // Editing opens the same dialog as New, but Params.ID is set from the current
                    // row first. Without a readable ID, a DataReadError is raised instead.
                    IOParams Params = new();
                    FieldValue FV = UsersGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        Params.ID = (int)FV.Value;
                        Window wndw = new NewEditUser { Params = Params, Owner = this };
                        wndw.ShowDialog();

                        if (Params.Done)
                        {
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
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }

        private void Users_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the current-sessions view modally. Unlike Roles_Click, errors here do not
                // invalidate the window.
                Window Form = new CurrentUsers() { Owner = this };
                Form.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }

            PushFocus();
        }
        #endregion
    }
}
