/*
 * Shows account linking sets in a grid that reads the PELRINEX.ACCOUNTSET source, sorted by name
 * and keyed by a hidden integer ID. New and Edit open a NewEditAccountSet dialog and pass it an
 * IOParams object, which the dialog reports back through. When its Done flag is set, the grid
 * moves to the new ID or refreshes in place. Delete asks for confirmation, then runs the
 * PELRINEX.DELETEACCOUNTSET procedure with the operator, the session and the ID, and drops the row
 * from the grid only when no error was reported. Every action ends by returning focus to the grid.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class AccountSet : Window
    {
        /// <summary>
        /// ID of the most recently created set, written only by New_Click after a successful
        /// dialog; stays 0 until then.
        /// </summary>
        public int LastID = 0;

        public AccountSet()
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
                // Marks the window through Invalidate before showing the error; the New, Edit and
                // Delete handlers each test IsValid before doing anything.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            // Columns are defined before the grid is bound and started; the name column is the
            // sort column, so rows appear ordered by NAME.
            var Col = new DGridColumn(DGridColumnType.TextBox, AccountSetGrid);

            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.Width = 300;
            AccountSetGrid.Columns.Add(Col);

            // The hidden ID column is the primary key that Edit and Delete read with
            // GetCurrentFieldValue("ID") and that RepositionNew locates by its string form.
            Col = new DGridColumn(DGridColumnType.TextBox, AccountSetGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            AccountSetGrid.Columns.Add(Col);

            AccountSetGrid.BrowseData = new SQLBrowse(AccountSetGrid, ConnectionString.Database, "PELRINEX.ACCOUNTSET", null);
            AccountSetGrid.Start();
        }

        private void PushFocus()
        {
            AccountSetGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    var Parameters = new IOParams();
                    var Window = new NewEditAccountSet();
                    Window.Params = Parameters;
                    Window.Owner = this;
                    Window.ShowDialog();
                    // The dialog signals success only through the shared Parameters object; if
                    // Done stays false, for example on cancel, the grid is left as it was.
                    if (Parameters.Done)
                    {
                        LastID = Parameters.ID;
                        // Repositions by the key as text, so a new set with ID 42 is found as
                        // "42".
                        AccountSetGrid.RepositionNew(Parameters.ID.ToString());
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
            if (this.IsValid() && AccountSetGrid.HasRows())
            {
                try
                {
                    var Parameters = new IOParams();
                    var FV = AccountSetGrid.GetCurrentFieldValue("ID");
                    // A current row with no ID value raises DataReadError, which the catch below
                    // shows like any other failure.
                    if (FV.Present)
                    {
                        // The boxed value is unboxed straight to int; any other type throws
                        // InvalidCastException, which is caught and shown.
                        Parameters.ID = (int)FV.Value;
                        var Window = new NewEditAccountSet();
                        Window.Params = Parameters;
                        Window.Owner = this;
                        Window.ShowDialog();
                        if (Parameters.Done)
                        {
                            AccountSetGrid.RepositionRefresh();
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

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AccountSetGrid.HasRows())
            {
                var IDField = AccountSetGrid.GetCurrentFieldValue("ID");
                var NameField = AccountSetGrid.GetCurrentFieldValue("NAME");
                // Both fields must be present before the question is asked; the && short-circuit
                // means no dialog appears if either is missing. The row's name is the first line
                // of the prompt.
                if (IDField.Present && NameField.Present && MessageBox.Show((string)NameField.Value + "\nDelete this account linking set ?", Title,
                                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Stays NoError unless the catch stores the value returned by ShowError, which
                    // decides whether the grid drops the row.
                    var Result = ErrorReturnResult.NoError;
                    int ID = (int)IDField.Value;
                    // Declared outside the try so the finally block can close it; it is still null
                    // if GetConnection itself throws.
                    var Connect = (SqlConnection?)null;
                    try
                    {
                        Connect = ConnectionString.GetConnection();
                        var Cmd = new SqlCommand("EXEC PELRINEX.DELETEACCOUNTSET @OPERATOR, @SESSION, @ID; ", Connect)
                        {
                            CommandTimeout = 0
                        };
                        Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Cmd.Parameters.AddWithValue("@ID", ID);
                        Cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Result = ExceptionMessage.ShowError(ex, "Delete Account Linking Set");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connect);
                    }
                    if (Result == ErrorReturnResult.NoError)
                    {
                        // The row is removed from the grid only after the procedure ran without an
                        // exception.
                        AccountSetGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }
    }
}
