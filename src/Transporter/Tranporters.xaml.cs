/*
 * Management window for PELRINEX.TRANSPORTER, with new, edit and delete actions around a single
 * grid. New and edit both open NewEditTransporter with a fresh IOParams: new leaves ID unset, edit
 * fills it from the current row. Either action takes effect only when the dialog returns with Done
 * set; a new row becomes the grid's current row and is remembered in LastID. Delete asks for
 * confirmation, runs PELRINEX.DELETETRANSPORTER and removes the row from the grid only if no error
 * was reported. Every action ends by returning focus to the grid.
 */
using System;
using System.Windows;
using Dorleno;
using Microsoft.Data.SqlClient;

namespace Dorleno.Transporter
{
    /// <summary>
    /// Interaction logic for Tranporters.xaml
    /// </summary>
    public partial class Tranporters : Window
    {
        /// <summary>
        /// Holds the ID of the most recent transporter created in this window, or 0 if none was.
        /// TransporterSelection reads it after this window closes so it can move to the new row.
        /// </summary>
        public int LastID;

        public Tranporters()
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
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        /// <summary>
        /// The visible NAME column sorts the list; the hidden integer ID column is the primary key
        /// that RepositionNew uses and that Edit and Delete read back.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn MyColumn;

            MyColumn = new DGridColumn(DGridColumnType.TextBox, TransporterGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 300
            };
            TransporterGrid.Columns.Add(MyColumn);

            MyColumn = new DGridColumn(DGridColumnType.TextBox, TransporterGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            TransporterGrid.Columns.Add(MyColumn);
            TransporterGrid.BrowseData = new SQLBrowse(TransporterGrid, ConnectionString.Database,
                                                      "PELRINEX.TRANSPORTER", null, null);

            TransporterGrid.Start();
        }

        private void PushFocus()
        {
            TransporterGrid.Focus();
        }

        /// <summary>
        /// Has no HasRows check, because a new transporter can be added to an empty list.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();

                    NewEditTransporter NewForm = new NewEditTransporter
                    {
                        Params = Params,
                        Owner = this
                    };
                    NewForm.ShowDialog();
                    // Done means the save worked and Params.ID now holds the key the procedure
                    // returned for the new row.
                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        // Moves the grid to the new row by its primary key; for example, a save
                        // that returned 42 positions the grid on "42".
                        TransporterGrid.RepositionNew(Params.ID.ToString());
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
            if (this.IsValid() && TransporterGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    // Only the ID is passed; the dialog reloads the name, TIN and vehicle itself
                    // through GetData.
                    FieldValue FieldV = TransporterGrid.GetCurrentFieldValue("ID");
                    if (FieldV.Present)
                    {
                        Params.ID = (int)FieldV.Value;
                        NewEditTransporter NewForm = new NewEditTransporter
                        {
                            Params = Params,
                            Owner = this
                        };
                        NewForm.ShowDialog();
                        // Refreshes only after a successful save; a dismissed dialog leaves the
                        // grid alone.
                        if (Params.Done)
                            TransporterGrid.RepositionRefresh();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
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
            // Delete needs a current row, and both its ID and name, before it asks anything.
            if (this.IsValid() && TransporterGrid.HasRows())
            {
                FieldValue FieldV = TransporterGrid.GetCurrentFieldValue("ID");
                FieldValue FieldN = TransporterGrid.GetCurrentFieldValue("NAME");
                if (FieldV.Present && FieldN.Present)
                {
                    // The row's name is shown above the question so the user confirms the right
                    // transporter; any answer other than Yes does nothing.
                    if (AlertBox.MessageBoxEx((string)FieldN.Value + "\n" +
                                              "Delete this Transporter ?",
                                              Title, MessageBoxButton.YesNo,
                                              MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult Result = ErrorReturnResult.NoError;
                        int ID = (int)FieldV.Value;
                        SqlConnection SQLConn = null;
                        try
                        {
                            SQLConn = ConnectionString.GetConnection();
                            SqlCommand spDeleteTransporter = new SqlCommand("EXEC PELRINEX.DELETETRANSPORTER" +
                                                                    " @OPERATOR, @SESSION, @ID; ", SQLConn);
                            // A timeout of 0 makes the command wait without limit instead of the
                            // default 30 seconds.
                            spDeleteTransporter.CommandTimeout = 0; // Process cannot be taking too long so we will allow it to completed
                            spDeleteTransporter.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            spDeleteTransporter.Parameters.AddWithValue("@SESSION", Settings.Session);
                            spDeleteTransporter.Parameters.AddWithValue("@ID", ID);
                            spDeleteTransporter.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // Whatever ShowError returns replaces NoError, and that value decides
                            // below whether the grid drops the row.
                            Result = ExceptionMessage.ShowError(ex, "Delete Transporter");
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(SQLConn);
                        }
                        // If the procedure threw, the row normally stays in the grid, so a failed
                        // delete remains visible.
                        if (Result == ErrorReturnResult.NoError)
                            TransporterGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }
    }
}
