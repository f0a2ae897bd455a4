/*
 * Lists account linking sets in a grid fed from ONEX.ACCOUNTSET and lets the user add, edit or
 * delete them. New and Edit open NewEditAccountSet as a modal dialog that shares one IOParams
 * object, and its Done flag and ID, read back after the dialog closes, decide how the grid is
 * repositioned. Delete asks for confirmation with the row's name, then runs ONEX.DELETEACCOUNTSET
 * with the operator and session. The row is removed from the grid only if that call raised no
 * error. LastID keeps the ID of the latest set added, for AccountSetSelection to read after this
 * window closes.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class AccountSet : Window
    {
        /// <summary>
        /// Stays 0 until New saves a set. AccountSetSelection moves its grid to this ID when it is
        /// above zero. A later addition overwrites it.
        /// </summary>
        public int LastID;
        public AccountSet()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception Ex)
            {
                // Invalidating the window makes the IsValid checks in New, Edit and Delete fail,
                // so a grid that failed to start is never acted on.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            // A visible, sortable NAME column plus a hidden ID column marked as primary key; the
            // handlers below read the current row's ID from it.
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
            AccountSetGrid.BrowseData = new SQLBrowse(AccountSetGrid, ConnectionString.Database, "ONEX.ACCOUNTSET");
            AccountSetGrid.Start();
        }

        void PushFocus()
        {
            AccountSetGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    // A fresh IOParams carries no existing ID into the dialog; Done and ID are
                    // read from it after ShowDialog returns.
                    IOParams Params = new IOParams();
                    NewEditAccountSet NewEdit = new NewEditAccountSet();
                    NewEdit.Params = Params;
                    NewEdit.Owner = this;
                    NewEdit.ShowDialog();
                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        // The grid is moved to the new row by its ID as text, for example ID 17
                        // becomes "17".
                        AccountSetGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && AccountSetGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue V = AccountSetGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                    {
                        // Setting Params.ID before ShowDialog hands the dialog the current row's
                        // set; the cast expects the field to hold an int.
                        Params.ID = (int)V.Value;
                        NewEditAccountSet NewEdit = new NewEditAccountSet();
                        NewEdit.Params = Params;
                        NewEdit.Owner = this;
                        NewEdit.ShowDialog();
                        if (Params.Done)
                        {
                            AccountSetGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        // A row without an ID value goes to the catch below as a read error
                        // instead of opening the dialog.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && AccountSetGrid.HasRows())
            {
                FieldValue V = AccountSetGrid.GetCurrentFieldValue("ID");
                FieldValue N = AccountSetGrid.GetCurrentFieldValue("NAME");
                // If either value is missing, nothing is asked and nothing is deleted.
                if (V.Present && N.Present)
                {
                    MessageBoxResult Result = MessageBox.Show((string)N.Value + "\nDelete this account linking set ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (Result == MessageBoxResult.Yes)
                    {
                        // Stays NoError unless the catch replaces it with ShowError's return
                        // value, and that value decides whether the grid row is removed.
                        ErrorReturnResult SQLResult = ErrorReturnResult.NoError;
                        int AccountSetID = (int)V.Value;
                        SqlConnection Con = null;
                        try
                        {
                            Con = ConnectionString.GetConnection();
                            string SQL = "EXEC ONEX.DELETEACCOUNTSET @OPERATOR, @SESSION, @ID; ";
                            SqlCommand Cmd = new SqlCommand(SQL, Con);
                            // A CommandTimeout of 0 lets the procedure run with no time limit.
                            Cmd.CommandTimeout = 0;
                            Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Cmd.Parameters.AddWithValue("@ID", AccountSetID);
                            Cmd.ExecuteNonQuery();
                        }
                        catch (Exception Exc)
                        {
                            SQLResult = ExceptionMessage.ShowError(Exc, "Delete Account Linking Set");
                        }
                        finally
                        {
                            // The connection is closed whether the procedure succeeded or threw.
                            ConnectionString.CloseConnection(Con);
                        }
                        if (SQLResult == ErrorReturnResult.NoError)
                        {
                            AccountSetGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }
    }
}
