/*
 * Lets a user pick one account group from a grid and returns its ID and Name through RetParams,
 * which the caller must set before the window loads. A positive RetParams.ID on entry preselects
 * that row. Enter or Select copies the current row into RetParams and clears Cancelled, while
 * Escape or Cancel closes without touching RetParams. New Group opens the maintenance screen and
 * repositions on any group created there.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleno;

namespace Dorleno.Accounts
{
    /// <summary>
    /// Interaction logic for AccountGroupSelection.xaml
    /// </summary>
    public partial class AccountGroupSelection : Window
    {
        /// <summary>
        /// Shared with the caller: it is read on load for the starting row and written on Select.
        /// Cancelled is only ever set to false here, so the caller's initial value is what a cancel
        /// returns.
        /// </summary>
        public ReturnValue RetParams { get; set; }
        public AccountGroupSelection()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.StartGrid();
                // If RetParams is null this throws and the window is invalidated, after which
                // Select does nothing.
                if (RetParams.ID > 0)
                {
                    AccountGroupGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception E)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(E, Title);
            }

            this.PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, AccountGroupGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 440d;
            AccountGroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, AccountGroupGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            AccountGroupGrid.Columns.Add(C);

            // Routes keys from the grid to ProcessKey, so Enter and Escape act without using the
            // buttons.
            AccountGroupGrid.ProcessKey = ProcessKey;

            AccountGroupGrid.BrowseData = new SQLBrowse(AccountGroupGrid, ConnectionString.Database,
                Settings.AccountGrouping == "B" ? "ONEX.ACCOUNTGROUP" : "ONEX.ACCOUNTSGROUP");
            AccountGroupGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape so the grid treats them as handled. Any other key
        /// returns false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            switch (Key)
            {
                case Key.Enter:
                    this.Select();
                    Handled = true;
                    break;
                case Key.Escape:
                    this.Cancel();
                    Handled = true;
                    break;
                default:
                    break;
            }

            return Handled;
        }

        /// <summary>
        /// ID is read and written before Name, so a failed Name read leaves RetParams.ID changed
        /// but Cancelled untouched. The error also invalidates the window, which makes later Select
        /// calls do nothing.
        /// </summary>
        private void Select()
        {
            if (WinExtension.IsValid(this) && AccountGroupGrid.HasRows())
            {
                try
                {
                    FieldValue F = AccountGroupGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        RetParams.ID = (int)F.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = AccountGroupGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        RetParams.Name = (string)F.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception E)
                {
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(E, Title);
                }
            }
        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            AccountGroupGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            this.Select();
            this.PushFocus();
        }

        /// <summary>
        /// LastID is positive only when a group was created in the maintenance screen. Otherwise
        /// the grid is refreshed in place so that edits and deletes made there show up.
        /// </summary>
        private void New_AccountGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountGroups W = new AccountGroups();
                W.Owner = this;
                W.ShowDialog();
                if (W.LastID > 0)
                {
                    AccountGroupGrid.RepositionNew(W.LastID.ToString());
                }
                else
                {
                    AccountGroupGrid.RepositionRefresh();
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
            this.PushFocus();
        }

    }

}
