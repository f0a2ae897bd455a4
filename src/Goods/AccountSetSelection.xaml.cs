/*
 * Lets the user pick one account set from a grid that browses ONEX.ACCOUNTSET, and hands the
 * choice back through RetParams. The caller fills RetParams before showing the window. On load the
 * grid is built and, if RetParams.ID is positive, positioned on that set. Enter or the Select
 * button copies the current row's ID and NAME into RetParams, clears Cancelled and closes. Escape,
 * Cancel or the close icon close without touching RetParams, and New opens the AccountSet dialog,
 * then moves to whatever set it reports.
 */
using System;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Windows.Controls;
using System.Windows;

namespace Dorleno.Goods
{
    public partial class AccountSetSelection : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads its ID. Cancelled is
        /// cleared only in Select, so a caller that presets it to true can tell a cancel from a
        /// pick.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public AccountSetSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // An ID of zero or less skips repositioning and leaves the grid where Start put
                // it.
                if (RetParams.ID > 0)
                    AccountSetGrid.RepositionNew(RetParams.ID.ToString());
            }

            catch (Exception excp)
            {
                // Invalidate is called on every failure in this window, and Select acts only while
                // IsValid() holds.
                this.Invalidate(); ExceptionMessage.ShowError(excp, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            // NAME is the visible, sortable column. ID is hidden but marked as primary key, and it
            // is the value later passed as text to RepositionNew.
            Column = new DGridColumn(DGridColumnType.TextBox, AccountSetGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME"; Column.IsSortColumn = true;
            Column.Width = 300;
            AccountSetGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, AccountSetGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID"; Column.IsPrimaryKey = true;
            Column.Hidden = true; Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            AccountSetGrid.Columns.Add(Column);

            // Grid keystrokes are routed to ProcessKey, so Enter and Escape act like the Select
            // and Cancel buttons.
            AccountSetGrid.ProcessKey = ProcessKey;
            AccountSetGrid.BrowseData = new SQLBrowse(AccountSetGrid, ConnectionString.Database, "ONEX.ACCOUNTSET");
            AccountSetGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Result = false;

            // Returns true only for Return and Escape, reporting those two keys as handled; any
            // other key yields false.
            switch (Key)
            {
                case Key.Return:
                    Select(); Result = true;
                    break;

                case Key.Escape:
                    Cancel(); Result = true;
                    break;
            }

            return Result;
        }

        private void Select()
        {
            if (this.IsValid() && AccountSetGrid.HasRows())
            {
                try
                {
                    FieldValue FieldReturnValue;
                    // A missing field throws, and the catch shows the error. If only NAME is
                    // missing, ID has already been written, but Cancelled stays unchanged and the
                    // window stays open.
                    FieldReturnValue = AccountSetGrid.GetCurrentFieldValue("ID");
                    if (FieldReturnValue.Present)
                        RetParams.ID = (int)FieldReturnValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    FieldReturnValue = AccountSetGrid.GetCurrentFieldValue("NAME");
                    if (FieldReturnValue.Present)
                        RetParams.Name = (string)FieldReturnValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    RetParams.Cancelled = false;
                    Close();
                }

                catch (Exception excp)
                {
                    this.Invalidate(); ExceptionMessage.ShowError(excp, Title);
                }
            }
        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            AccountSetGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select(); PushFocus();
        }

        private void New_AS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountSet AccountSetWindow = new AccountSet(); AccountSetWindow.Owner = this;
                AccountSetWindow.ShowDialog();
                // A positive LastID moves the grid to that new set; otherwise the grid is only
                // refreshed, for example after the dialog was closed without saving.
                if (AccountSetWindow.LastID > 0)
                    AccountSetGrid.RepositionNew(AccountSetWindow.LastID.ToString());
                else
                    AccountSetGrid.RepositionRefresh();
            }

            catch (Exception excp)
            {
                ExceptionMessage.ShowError(excp, "Error");
            }

            PushFocus();
        }
    }
}
