/*
 * Maintenance window for all points card holders, active and inactive, with buttons to add, edit,
 * delete and open the short address of the current row. Add and edit open NewEditPointsCardHolder
 * with a fresh IOParams and check its Done flag afterwards to decide whether to reposition or
 * refresh the grid. Delete asks for confirmation, runs the ONEX.DELETECARDHOLDER procedure with
 * operator, session and id, and removes the row only when no error was reported. The id of the
 * last holder added is kept in LastID for the calling window. Every handler returns focus to the
 * grid.
 */
namespace Dorleno.Miscellaneous
{
    using Microsoft.Data.SqlClient;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class PointsCardHolders : Window
    {
        // Last ID - saved when user selects it, used by caller
        public int LastID;

        #region Window Functions

        // Constructor
        public PointsCardHolders()
        {
            // Initialize Components
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // Load Window
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Load window after load - to enable viewable action
            try
            {
                // Prepare bundle
                this.StartGrid();
            }
            catch (Exception ex)
            {
                // Set invalid
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Runs even when StartGrid failed.
            this.PushFocus();
        }

        // Prepares bundle
        public void StartGrid()
        {
            // Initialize the columns
            DGridColumn column;

            // initialize the name column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "NAME";
            // sort by this column if the setting is so
            if (Settings.CardSort == "N")
            {
                column.IsSortColumn = true;
            }
            column.FillGrid = true;
            this.CardGrid.Columns.Add(column);

            // Initialize the code column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.Footer = "";
            column.FieldName = "CODE";
            // sort by this column if the setting is so
            if (Settings.CardSort == "C")
            {
                column.IsSortColumn = true;
            }
            this.CardGrid.Columns.Add(column);
            
            // Initialize the active in use column
            column = new DGridColumn(DGridColumnType.CheckBox, this.CardGrid);
            column.Header = "U";
            column.ToolTip = "In Use";
            column.Footer = "";
            column.FieldName = "ACTIVE";
            column.GetBool = delegate (string param)
            {
                // Only "Y" shows as checked; any other value shows as unchecked.
                return param == "Y" ? true : false;
            };
            System.Windows.HorizontalAlignment horAlignment = HorizontalAlignment.Center;
            column.HorizontalContentAlignment = horAlignment;
            this.CardGrid.Columns.Add(column);

            // Initialize the mobile column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Mobile";
            column.Footer = "";
            column.FieldName = "PHONE";
            // Shows the holder's own MOBILE when it has a length above zero, otherwise
            // ONEX.CARDMOBILE(0, PEOPLE). A NULL MOBILE also falls back, because LEN(NULL) > 0 is
            // not true in SQL Server.
            column.Function = "IIF(LEN(MOBILE) > 0, MOBILE, ONEX.CARDMOBILE(0, PEOPLE)) AS PHONE";
            this.CardGrid.Columns.Add(column);

            // Initialize the Short Address column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "AD";
            column.Footer = "";
            column.FieldName = "SHORTADDRESS";
            // Hidden but loaded, because Address_Click reads it.
            column.Hidden = true;
            horAlignment = HorizontalAlignment.Right;
            column.HorizontalContentAlignment = horAlignment;
            this.CardGrid.Columns.Add(column);

            //Initialize the ID column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            // Edit and delete read this key, and New_Click repositions by it.
            column.IsPrimaryKey = true;
            column.Hidden = true;
            horAlignment = HorizontalAlignment.Right;
            column.HorizontalContentAlignment = horAlignment;
            this.CardGrid.Columns.Add(column);

            // Set up Browse
            this.CardGrid.BrowseData = new SQLBrowse(this.CardGrid, ConnectionString.Database, "ONEX.CARDHOLDER", null, null);

            // Start the grid
            this.CardGrid.Start();
        }

        // Push Focus
        private void PushFocus()
        {
            // push focus onto grid first
            this.CardGrid.Focus();
        }

        // Window_Close Click.
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        // New_Click Click.
        private void New_Click(object sender, RoutedEventArgs e)
        {
            // Checks only validity, not HasRows, so a holder can be added to an empty grid.
            if (this.IsValid())
            {
                try
                {
                    // Set a specific structure with relevant parameters
                    IOParams returnparams = new IOParams();

                    // Pop up the appropriate window
                    NewEditPointsCardHolder window1 = new NewEditPointsCardHolder();
                    // The edit window reports back through returnparams, and Done is read after
                    // ShowDialog returns.
                    window1.Params = returnparams;
                    window1.Owner = this;
                    window1.ShowDialog();                    

                    // See if anything changed
                    if(returnparams.Done)
                    {
                        // save the last id for caller
                        this.LastID = returnparams.ID;

                        // Position on newly added row
                        this.CardGrid.RepositionNew(returnparams.ID.ToString());
                    }                    
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            
            this.PushFocus();
        }

        // Edit_Click Click.
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.CardGrid.HasRows())
            {
                try
                {
                    IOParams returnparams = new IOParams();
                    FieldValue field = this.CardGrid.GetCurrentFieldValue("ID");
                    if (field.Present)
                    {
                        // A preset ID opens the window for that holder rather than a new one.
                        returnparams.ID = (int)field.Value;

                        // Pop up the appropriate window
                        NewEditPointsCardHolder window1 = new NewEditPointsCardHolder();
                        window1.Params = returnparams;
                        window1.Owner = this;
                        window1.ShowDialog();

                        // reposition the grid if anything happened
                        if (returnparams.Done)
                        {
                            // The row already exists, so a refresh is enough; no repositioning is
                            // needed.
                            this.CardGrid.RepositionRefresh();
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
            
            this.PushFocus();
        }

        // Delete_Click Click.
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.CardGrid.HasRows())
            {
                FieldValue field = this.CardGrid.GetCurrentFieldValue("ID");
                FieldValue field1 = this.CardGrid.GetCurrentFieldValue("NAME");
                // Both ID and NAME must be present and the user must answer Yes; otherwise nothing
                // is deleted and no message is shown.
                if (field.Present && field1.Present && AlertBox.MessageBoxEx((string)field1.Value + "\n\nThis card might have been used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {

                    ErrorReturnResult result = ErrorReturnResult.NoError;
                    int paramid = (int)field.Value;

                    // start processing
                    SqlConnection connection = null;
                    try
                    {
                        connection = ConnectionString.GetConnection();

                        // The values are passed as SQL parameters, not concatenated into the
                        // command text.
                        SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETECARDHOLDER @OPERATOR, @SESSION, @ID; ", connection);
                        // A timeout of 0 makes the command wait without limit.
                        cmd.CommandTimeout = 0;
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", paramid);
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The value returned by ShowError replaces NoError, which keeps the grid
                        // row in place below.
                        result = ExceptionMessage.ShowError(ex, "Delete Points Card");
                    }
                    finally
                    {
                        // The connection is closed whether the delete succeeded or failed.
                        ConnectionString.CloseConnection(connection);
                    }

                    // Make adjustment in screen list
                    if (result == ErrorReturnResult.NoError)
                    {
                        // The grid drops the current row only after the procedure ran without an
                        // exception.
                        this.CardGrid.RepositionDelete();
                    }
                }                
            }
            
            this.PushFocus();
        }

        // Close
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // Address_Click Click.
        private void Address_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.CardGrid.HasRows())
            {
                try
                {
                    IOParams returnparams = new IOParams();
                    FieldValue field = this.CardGrid.GetCurrentFieldValue("SHORTADDRESS");
                    if (field.Present)
                    {
                        // The short address value is passed as the ID of the ShortAddress window,
                        // and the grid is not refreshed afterwards.
                        returnparams.ID = (int)field.Value;

                        // Pop up the appropriate window
                        ShortAddress window1 = new ShortAddress();
                        window1.Params = returnparams;
                        window1.Owner = this;
                        window1.ShowDialog();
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
            
            this.PushFocus();
        }

        #endregion Window Functions
    }
}
