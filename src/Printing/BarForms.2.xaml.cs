/*
 * Lists the print forms from ONEX.PRINTFORM that pass the REPORT = 'R' filter, showing NAME and
 * keeping ID in a hidden column. New and Edit open NewEditBarForm modally and share one IOParams
 * instance with it. After the dialog closes, Done says whether to update the grid, and for New, ID
 * names the row to move to. Delete asks for confirmation, runs ONEX.DELETELABEL with the operator
 * and session, and removes the grid row only when that call raised no error. Every handler ends by
 * returning focus to the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for BarForms.xaml
    /// </summary>
    public partial class BarForms : Window
    {
        public BarForms()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setup runs here rather than in the constructor, so a failure can be shown with
                // the window's title after the window is passed to Invalidate.
                StartGrid();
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
            DGridColumn Column;

            // NAME is the only visible column and is the one marked for sorting.
            Column = new DGridColumn(DGridColumnType.TextBox, this.BarcodeGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name"; Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            this.BarcodeGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.BarcodeGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID"; Column.Footer = "";
            Column.FieldName = "ID";
            // ID is hidden but marked as the primary key so RepositionNew, RepositionRefresh and
            // GetCurrentFieldValue("ID") can find rows by it.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.BarcodeGrid.Columns.Add(Column);

            // The filter is handed to SQLBrowse together with the ONEX.PRINTFORM source and limits
            // the browse to rows with REPORT = 'R'.
            Dictionary<string, string> Filter = new Dictionary<string, string>
            {
                { "BF", "REPORT = 'R'" }
            };
            this.BarcodeGrid.BrowseData = new SQLBrowse(this.BarcodeGrid, ConnectionString.Database, "ONEX.PRINTFORM", null, Filter);

            this.BarcodeGrid.Start();
        }

        private void PushFocus()
        {
            BarcodeGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams P = new IOParams();
                    // The dialog is modal, so P is read only after it closes; Done and ID are
                    // expected to come back through this same instance.
                    new NewEditBarForm { Params = P, Owner = this }.ShowDialog();
                    if (P.Done == true)
                    {
                        BarcodeGrid.RepositionNew($"{P.ID}");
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
            // Edit and Delete do nothing on an empty grid, since there is no current ID to read.
            if (this.IsValid() && BarcodeGrid.HasRows())
            {
                try
                {
                    IOParams P = new IOParams();
                    FieldValue FV = BarcodeGrid.GetCurrentFieldValue("ID");
                    if (FV.Present == false)
                    {
                        // A missing ID aborts before the dialog opens; the throw lands in the
                        // catch below and is shown like any other error.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // The unboxing cast expects a boxed int; any other value throws
                    // InvalidCastException into the same catch.
                    P.ID = (int)FV.Value;
                    new NewEditBarForm { Params = P, Owner = this }.ShowDialog();
                    if (P.Done == true)
                    {
                        // An edit keeps the row's ID, so the grid is refreshed in place instead of
                        // being repositioned to a new ID.
                        BarcodeGrid.RepositionRefresh();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BarcodeGrid.HasRows())
            {
                FieldValue VId = BarcodeGrid.GetCurrentFieldValue("ID");
                FieldValue VName = BarcodeGrid.GetCurrentFieldValue("NAME");
                // Both values must be present before the prompt appears, and && stops at the first
                // missing one; the form's NAME is shown above the question.
                if (VId.Present && VName.Present && (MessageBox.Show(VName.Value + "\nAre you sure you want to delete this ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes))
                {
                    // Error changes only in the catch, where it takes ShowError's result, so the
                    // row is removed only when it is still NoError.
                    ErrorReturnResult Error = ErrorReturnResult.NoError;

                    int label = (int)VId.Value;
                    SqlConnection Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        string sql = "EXEC ONEX.DELETELABEL @OPERATOR, @SESSION, @ID; ";
                        SqlCommand Command = new SqlCommand(sql, Connection)
                        {
                            CommandTimeout = 0
                        };
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", label);

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Error = ExceptionMessage.ShowError(ex, "Delete Barcode Label Form");
                    }
                    finally
                    {
                        // Runs after success and failure alike; Connection is still null here if
                        // GetConnection itself threw.
                        ConnectionString.CloseConnection(Connection);
                    }

                    if (Error == ErrorReturnResult.NoError)
                    {
                        BarcodeGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }
    }
}
