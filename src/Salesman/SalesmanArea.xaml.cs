/*
 * Lists either salesmen or routes/areas and lets the user add, edit and delete them. The choice
 * comes from the AreaSalesman field set before the window loads, and it drives the title, icon,
 * grid source and the flag sent with deletes. New and Edit open NewEditSalesmanArea modally with a
 * shared IOParams object and update the grid only when the dialog reports Done. Delete asks for
 * confirmation, runs a stored procedure, and removes the row only if no error was reported.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Salesman
{
    #region Salesman area

    public partial class SalesmanArea : Window
    {
        /// <summary>
        /// Defaults to salesmen. Set it to AreaOrRoute before the window loads to manage routes or
        /// areas, because Window_Loaded and every button handler read it.
        /// </summary>
        public AreaSalesman AreaSalesman = AreaSalesman.Salesman;

        public SalesmanArea()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Title is set before StartGrid so error captions and the delete prompt, which both
            // embed Title, already name the right kind of record.
            Title = AreaSalesman == AreaSalesman.Area ? "Route or Area" : "Salesman";
            WindowIcon.SettingsIconType = AreaSalesman == AreaSalesman.Area ? SettingsIconType.Route : SettingsIconType.Salesman;
            try
            {
                StartGrid();
            }
            catch (Exception E)
            {
                // On a failed start the window is passed to WinExtension.Invalidate before the
                // error is shown, and focus is still pushed to the grid afterwards.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(E, Title);
            }
            PushFocus();
        }


        public void StartGrid()
        {
            var Column = new DGridColumn(DGridColumnType.TextBox, AreaSalesmanGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };

            AreaSalesmanGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, AreaSalesmanGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            AreaSalesmanGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            AreaSalesmanGrid.BrowseData = new SQLBrowse(AreaSalesmanGrid, ConnectionString.Database, "ONEX." + (AreaSalesman == AreaSalesman.Salesman ? "SALESMAN" : "ROUTE"), null, null);
            // Salesman reads ONEX.SALESMAN and any other value reads ONEX.ROUTE. Unlike
            // SalesmanSelection, no ACTIVE filter is passed.
            AreaSalesmanGrid.Start();
        }


        private void PushFocus()
        {
            AreaSalesmanGrid.Focus();
        }


        void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }


        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // New passes a fresh IOParams with no ID set, while Edit sets Params.ID first.
                    // The dialog reports Done and the ID back through the same object, and
                    // RepositionNew moves to that ID as a string.
                    IOParams Params = new IOParams();
                    NewEditSalesmanArea Win = new NewEditSalesmanArea
                    {
                        AreaSalesman = AreaSalesman,
                        Params = Params,
                        Owner = this
                    };

                    Win.ShowDialog();
                    // If the dialog ends without Done, the grid is left untouched.
                    if (Params.Done)
                    {
                        AreaSalesmanGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }

            PushFocus();
        }


        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // HasRows guards Edit and Delete so there is a current row to read ID from.
            if (this.IsValid() && AreaSalesmanGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    FieldValue ID = AreaSalesmanGrid.GetCurrentFieldValue("ID");
                    if (ID.Present)
                    {
                        // The cast needs the ID field to hold an int. A missing field is treated
                        // as a read error and shown through the catch below.
                        Params.ID = (int)ID.Value;
                        NewEditSalesmanArea Win = new NewEditSalesmanArea
                        {
                            AreaSalesman = AreaSalesman,
                            Params = Params,
                            Owner = this
                        };
                        Win.ShowDialog();

                        if (Params.Done)
                        {
                            // An edited row keeps its ID, so the grid refreshes in place instead
                            // of repositioning to a new key.
                            AreaSalesmanGrid.RepositionRefresh();
                        }
                    }
                    else { throw new DorlenoException(ErrorStrings.DataReadError); }
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }

            PushFocus();
        }


        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AreaSalesmanGrid.HasRows())
            {
                FieldValue V1 = AreaSalesmanGrid.GetCurrentFieldValue("ID");
                FieldValue V2 = AreaSalesmanGrid.GetCurrentFieldValue("NAME");

                // Both ID and NAME must be present; otherwise the click does nothing beyond
                // refocusing the grid.
                if (V1.Present && V2.Present)
                {
                    // The prompt shows the name on one line and, for a salesman list, "Delete this
                    // Salesman ?" below it.
                    if (AlertBox.MessageBoxEx((string)V2.Value + "\n" +
                        "Delete this " + Title + " ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult Result = ErrorReturnResult.NoError;

                        // con is declared outside the try so the finally block can pass it to
                        // CloseConnection on every path. It is still null there if GetConnection
                        // throws.
                        SqlConnection con = null;
                        try
                        {
                            con = ConnectionString.GetConnection();

                            SqlCommand SqlCommand = new SqlCommand("EXEC ONEX.DELETEAREASALESMAN @OPERATOR, @SESSION, @ID, @SA; ", con);

                            // A timeout of 0 lets the command wait without limit for the procedure
                            // to finish.
                            SqlCommand.CommandTimeout = 0;
                            SqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            SqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                            SqlCommand.Parameters.AddWithValue("@ID", (int)V1.Value);
                            // The flag is "A" for routes or areas and "S" for salesmen, matching
                            // the table the grid was browsing.
                            SqlCommand.Parameters.AddWithValue("@SA", AreaSalesman == AreaSalesman.Area ? "A": "S");
                            SqlCommand.ExecuteNonQuery();
                        }
                        catch (Exception E)
                        {
                            Result = ExceptionMessage.ShowError(E, "Delete " + Title);
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(con);
                        }

                        // Result stays NoError only when ExecuteNonQuery returned without
                        // throwing; otherwise it holds what ShowError returned. The row is removed
                        // from the grid only while Result equals NoError.
                        if (Result == ErrorReturnResult.NoError)
                        {
                            AreaSalesmanGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }

    #endregion
}
