/*
 * Lists the damaged goods records of the current location, filtered by period, account, salesman,
 * route and consultant, and lets the operator add, delete and report on them. GetFilter turns the
 * form's selections into an SQL condition. StartGrid hands that condition to the browse at load,
 * and RefreshGrid replaces it under the same key. Add and Delete go through the NewDamaged dialog
 * or a stored procedure, then reposition the grid by its hidden ID key. The four report buttons
 * share ReportAsync, which builds a DamParam from the form and the current row, loads its goods
 * and opens DamReport on it.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for DamagedGoods.xaml
    /// </summary>
    public partial class DamagedGoods : Window
    {
        #region Interface
        /// <summary>
        /// Key of the grid filter built by GetFilter. StartGrid registers it and RefreshGrid
        /// overwrites it, so both must use this one key.
        /// </summary>
        private string FilterName = "DAMMAT";

        public DamagedGoods()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Add and Delete are turned on only when the operator holds the access token for
                // document 10's type; otherwise they keep their initial state.
                if (AccessControl.HasPermission(AccessEntity.Document, (AccessToken)Document.GetDocument(10).DocumentType))
                {
                    Add.IsEnabled = true;
                    Delete.IsEnabled = true;
                }

                StartGrid();
            }
            catch (Exception ex)
            {
                // After a load failure the window is marked with Invalidate. The IsValid checks in
                // Add_Click, Delete_Click and the 'T' path of ReportAsync test that mark before
                // doing anything.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Utilities
        public void PushFocus()
        {
            DAMGrid.Focus();
        }

        /// <summary>
        /// Disables the window during a report so a second click cannot start another one.
        /// ReportAsync ends the wait in its finally block.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();

            Message.Visibility = Visibility.Visible;
        }

        private void StopWait()
        {
            IsEnabled = true;
            Wait.StopWait();

            Message.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Grid
        public void StartGrid()
        {
            // DATE holds a DateTime, which Delete_Click and ReportAsync cast back directly.
            DGridColumn DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            DAMGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER",
            };
            DAMGrid.Columns.Add(DGC);

            // Columns with a Function are computed in SQL from ids stored in ONEX.DAMHEAD, such as
            // the account name from ACCOUNT. Each FieldName matches the alias at the end of its
            // Function, which is how ReportAsync can read PARTY.
            DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Account",
                Footer = "",
                FieldName = "PARTY",
                Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY"
            };
            DAMGrid.Columns.Add(DGC);

            // GOODSCOUNT is an integer shown right aligned; its header "#" is explained by the
            // tooltip.
            DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "#",
                ToolTip = "# of Items",
                Footer = "",
                FieldName = "GOODSCOUNT",
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            DAMGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Salesman",
                Footer = "",
                FieldName = "SMAN",
                Function = "ONEX.GETENTITY ('S', SALESMAN) AS SMAN"
            };
            DAMGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Route or Area",
                Footer = "",
                FieldName = "RORA",
                Function = "ONEX.GETENTITY ('R', ROUTE) AS RORA"
            };
            DAMGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.Global.Delivery,
                Footer = "",
                FieldName = "DMAN",
                Function = "ONEX.GETENTITY ('D', CONSULTANT) AS DMAN"
            };
            DAMGrid.Columns.Add(DGC);

            // The reason column takes the spare width of the grid.
            DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Reason",
                Footer = "",
                FieldName = "DESCRIPTION",
                FillGrid = true
            };
            DAMGrid.Columns.Add(DGC);

            // TRANSORT is hidden and marked as the sort column, so it sets the row order rather
            // than the visible Date column.
            DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "TRANSORT",
                IsSortColumn = true,
                Hidden = true
            };
            DAMGrid.Columns.Add(DGC);

            // The ID column is the primary key that RepositionNew and RepositionDelete use to find
            // rows, and Delete and View read it back as an int.
            DGC = new DGridColumn(DGridColumnType.TextBox, DAMGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            DAMGrid.Columns.Add(DGC);

            // When GetFilter fails, for example on an invalid period, it gives only the location
            // condition, and the grid then opens with that condition alone.
            Dictionary<string, string> Filters = new Dictionary<string, string>
            {
                { FilterName, GetFilter() }
            };
            // The browse reads ONEX.DAMHEAD on the configured database, with the condition from
            // GetFilter stored under FilterName.
            DAMGrid.BrowseData = new SQLBrowse(DAMGrid, ConnectionString.Database, "ONEX.DAMHEAD", null, Filters);

            DAMGrid.Start();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        public void RefreshGrid()
        {
            // The filter under FilterName is replaced on each refresh, so filters never pile up.
            // When the filter cannot be built, GetFilter gives only the location condition, so the
            // grid never shows other locations.
            DAMGrid.AddWhere(FilterName, GetFilter());

            // Reset reloads the rows under the replaced filter before focus returns to the grid.
            DAMGrid.Reset();

            PushFocus();
        }

        /// <summary>
        /// Builds the SQL where clause from the selected location, period and entities, and returns
        /// the location condition alone if the period is invalid or the date lookup fails.
        /// </summary>
        public string GetFilter()
        {
            // Done becomes true only when both period bounds were read. Without it, the date and
            // entity conditions are all left out.
            bool Done = false;
            string Begin = "";
            string End = "";

            SqlConnection Connection = null;
            try
            {
                // From must not be after To. For example, From 10th and To 9th raises "Invalid
                // Period !" and only the location condition is returned.
                if (From.Date.Value.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw new DorlenoException("Invalid Period !");
                }

                // Both dates go through ONEX.GETDATESORT so they are in the same form as the
                // DATESORT column they are compared with. One command is reused by changing the
                // value of its only parameter.
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                Command.Parameters.AddWithValue("@DATE", From.Date.Value.GetJustDate());
                Begin = (string)Command.ExecuteScalar();

                Command.Parameters[0].Value = To.Date.Value.Date.GetJustDate();
                End = (string)Command.ExecuteScalar();

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                // The error is shown here and not rethrown, so callers always get a usable filter
                // string.
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // The location condition is always present, so no filter crosses locations.
            string Filter = "LOCATION = " + Settings.Location.ToString();
            if (Done)
            {
                // Both period bounds are quoted and inclusive. For example, with From and To on
                // the same day, Begin and End are equal and only that day's records match.
                Filter += " AND DATESORT >= '" + Begin + "' AND DATESORT <= '" + End + "'";

                // Each entity with an ID above 0 narrows the filter, and an ID of 0 adds nothing.
                // For example, Account 15 with every other entity 0 adds only " AND ACCOUNT = 15"
                // after the period.
                if (Account.ID > 0)
                {
                    Filter += " AND ACCOUNT = " + Account.ID.ToString();
                }

                if (Salesman.ID > 0)
                {
                    Filter += " AND SALESMAN = " + Salesman.ID.ToString();
                }

                if (Route.ID > 0)
                {
                    Filter += " AND ROUTE = " + Route.ID.ToString();
                }

                if (Consultant.ID > 0)
                {
                    Filter += " AND CONSULTANT = " + Consultant.ID.ToString();
                }
            }

            return Filter;
        }

        #endregion

        #region Buttons
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The new record starts with the account, salesman, route and consultant
                    // chosen on the form.
                    DamParam Params = new DamParam
                    {
                        Account = Account.ID,
                        Salesman = Salesman.ID,
                        Route = Route.ID,
                        Consultant = Consultant.ID,
                    };
                    NewDamaged Win = new NewDamaged
                    {
                        Params = Params,
                        Owner = this
                    };
                    Win.ShowDialog();

                    // The dialog's Done flag decides whether the grid moves. RepositionNew is
                    // given the Id as text and finds the new row by the hidden ID key.
                    if (Win.Params.Done)
                    {
                        DAMGrid.RepositionNew(Params.Id.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DAMGrid.HasRows())
            {
                SqlConnection Connection = null;
                // The grid drops the current row only when the delete ran and raised no error. If
                // the operator answers No, Deleted stays false and the row is kept.
                bool Deleted = false;

                try
                {
                    int AutoInc = 0;
                    DateTime RecordDate = DateTime.Now;
                    string RecordNumber = "";

                    // ID, DATE and NUMBER of the current row are all required. A missing field
                    // throws a read error, so nothing is deleted and Deleted stays false.
                    FieldValue Field = DAMGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                    {
                        AutoInc = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = DAMGrid.GetCurrentFieldValue("DATE");
                    if (Field.Present)
                    {
                        RecordDate = (DateTime)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = DAMGrid.GetCurrentFieldValue("NUMBER");
                    if (Field.Present)
                    {
                        RecordNumber = (string)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The prompt shows the record's date and number so the operator confirms the
                    // right one, and only Yes runs the delete.
                    if (AlertBox.MessageBoxEx
                        (
                            "Date : " + RecordDate.ToString(Settings.Global.DateFormatString) + "\nNumber : " + RecordNumber + "\n\nDelete this transaction ?", "Delete", 
                            MessageBoxButton.YesNo, MessageBoxImage.Question
                        ) == MessageBoxResult.Yes)
                    {
                        Connection = ConnectionString.GetConnection();
                        // A CommandTimeout of 0 removes the time limit, so the stored procedure
                        // may run as long as it needs.
                        SqlCommand Command = new SqlCommand
                        (
                            "EXEC ONEX.DELETEDAMAGED @OPERATOR, @SESSION, @ID; ", Connection
                        )
                        {
                            CommandTimeout = 0
                        };
                        // The operator and session are sent with the record id to
                        // ONEX.DELETEDAMAGED.
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", AutoInc);
                        Command.ExecuteNonQuery();
                        Deleted = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Delete");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (Deleted)
                {
                    DAMGrid.RepositionDelete();
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Every report starts from the period and the four entities with their names. ReportAsync
        /// then adds what each report type needs.
        /// </summary>
        private DamParam GetParams()
        {
            return new DamParam
            {
                Start = From.Date.Value.GetJustDate(),
                Stop = To.Date.Value.GetJustDate(),
                Account = Account.ID,
                AccountName = Account.EntityName,
                Salesman = Salesman.ID,
                SalesmanName = Salesman.EntityName,
                Route = Route.ID,
                RouteName = Route.EntityName,
                Consultant = Consultant.ID,
                ConsultantName = Consultant.EntityName
            };
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // The letter chooses the ReportAsync mode. 'T' is the selected transaction, 'R' the
            // form's selections as they are, 'A' a summary of the chosen account, and 'S' a
            // summary with the account cleared. The handlers do not await the task; errors are
            // shown inside it.
            ReportAsync("T");
        }

        private void Report_Click(object sender, RoutedEventArgs e)
        {
            ReportAsync("R");
        }

        private void Account_Click(object sender, RoutedEventArgs e)
        {
            ReportAsync("A");
        }
        private void Supplier_Click(object sender, RoutedEventArgs e)
        {
            ReportAsync("S");
        }

        /// <summary>
        /// Returns true only when the parameters were built and GetGoodsAsync succeeded. DamReport
        /// opens only then, from the finally block, after StopWait has enabled the window again.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ReportAsync(string Type)
        {
            bool Done = false;
            DamParam Params = GetParams();

            try
            {
                StartWait();

                if (Type == "T")
                {
                    // 'T' copies the current row's ID, DATE, NUMBER and PARTY into Params, so
                    // PARTY replaces the account name from the form. With no valid row it fails
                    // with "No transaction !", and no report opens.
                    if (this.IsValid() && DAMGrid.HasRows())
                    {
                        FieldValue Field = DAMGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            Params.Id = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Field = DAMGrid.GetCurrentFieldValue("DATE");
                        if (Field.Present)
                        {
                            Params.Date = (DateTime)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Field = DAMGrid.GetCurrentFieldValue("NUMBER");
                        if (Field.Present)
                        {
                            Params.Number = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Field = DAMGrid.GetCurrentFieldValue("PARTY");
                        if (Field.Present)
                        {
                            Params.AccountName = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    else
                    {
                        throw new DorlenoException("No transaction !");
                    }
                }

                if (Type == "A")
                {
                    // 'A' needs an account chosen on the form. IsSummary together with a nonzero
                    // Account makes DamReport show its account panel.
                    if(Params.Account == 0)
                    {
                        throw new DorlenoException("Account\nis not selected !");
                    }
                    Params.IsSummary = true;
                }

                if (Type == "S")
                {
                    // 'S' clears the account even if one was chosen, so DamReport shows the
                    // summary without the account panel.
                    Params.Account = 0;
                    Params.IsSummary = true;
                }

                // The result of GetGoodsAsync alone decides whether DamReport opens. DamReport
                // binds its grid to Params.T.
                Done = await Params.GetGoodsAsync();
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                StopWait();

                if (Done)
                {
                    DamReport Win = new DamReport
                    {
                        Params = Params,
                        Owner = this
                    };
                    Win.ShowDialog();
                }
            }

            // Focus returns to the grid after the report closes or after an error.
            PushFocus();
            return Done;
        }
        #endregion
    }
}
