/*
 * Presents account linking sets in a modal picker and writes the chosen row's ID and name into the
 * caller's RetParams. Enter or the Select button takes the current row, clears Cancelled and
 * closes. Escape, the Cancel button and the close handler close without touching RetParams. When
 * RetParams.ID is above zero on load, the grid starts on that set. A button opens the AccountSet
 * maintenance window and afterwards moves to the set added there or refreshes.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class AccountSetSelection : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded and Select read and
        /// write it directly.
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
                // An ID of 0 or less means no preselection, so the grid keeps its starting
                // position.
                if (RetParams.ID > 0)
                {
                    AccountSetGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, AccountSetGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.Width = 300;
            AccountSetGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, AccountSetGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            AccountSetGrid.Columns.Add(Col);
            // Routes grid key presses to ProcessKey so Enter selects and Escape cancels from
            // inside the grid.
            AccountSetGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            AccountSetGrid.BrowseData = new SQLBrowse(AccountSetGrid, ConnectionString.Database, "ONEX.ACCOUNTSET");
            AccountSetGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Handled = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Handled = true;
                    break;
            }
            // Returns false for every other key, leaving it to the grid.
            return Handled;
        }

        void Select()
        {
            if (WinExtension.IsValid(this) && AccountSetGrid.HasRows())
            {
                try
                {
                    // Both ID and NAME must be present; a missing value raises a read error that
                    // the catch below handles.
                    FieldValue V = AccountSetGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                    {
                        RetParams.ID = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    V = AccountSetGrid.GetCurrentFieldValue("NAME");
                    if (V.Present)
                    {
                        RetParams.Name = (string)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Cancelled is set only here, and only to false; closing any other way leaves
                    // the value the caller gave it.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    // A failed read invalidates the window, so later Select calls do nothing and
                    // the window can only be closed.
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        void Cancel()
        {
            Close();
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
            Select();
            PushFocus();
        }

        private void New_AS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountSet AS = new AccountSet();
                AS.Owner = this;
                AS.ShowDialog();
                // LastID above zero means a set was added there, so the grid moves to it;
                // otherwise a refresh shows edits or deletions made there.
                if (AS.LastID > 0)
                {
                    AccountSetGrid.RepositionNew(AS.LastID.ToString());
                }
                else
                {
                    AccountSetGrid.RepositionRefresh();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }
    }
}
