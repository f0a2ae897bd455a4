/*
 * Maintains the list of series. The window builds a grid over the ONEX.SERIES table. The user can
 * add or edit a series through the NewEditSeries dialog and delete one through the
 * ONEX.DELETESERIES procedure. Each action reads the current row's hidden ID column and, on
 * success, moves the grid to the new row, refreshes it or removes the row. LastID keeps the ID of
 * the last series added, so an opening window such as SeriesSelection can select it after this
 * dialog closes. Every handler returns focus to the grid when it finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class Series : Window
    {
        /// <summary>
        /// ID of the last series created through New in this window; stays 0 when none was added,
        /// which callers test with LastID &gt; 0.
        /// </summary>
        public int LastID;
        
        public Series()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// If building the grid fails, the window is marked invalid and the error is shown; the
        /// New, Edit and Delete handlers check IsValid before acting.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) 
        {
            try
            {
                StartGrid();
            }
            catch(Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        /// <summary>
        /// Columns are added in display order. LEGALNAME is the sort column and fills the spare
        /// width. The hidden ID column is the primary key that the handlers and the Reposition
        /// calls use to find rows. BrowseData and the columns must be set before Start.
        /// </summary>
        public void StartGrid()
        {
          DGridColumn Col;
        
          Col = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
          Col.DataType = DGridDataType.String;
          Col.Header = "Name";
          Col.Footer = "";
          Col.FieldName = "LEGALNAME";
          Col.IsSortColumn = true;
          Col.FillGrid = true; 
          SeriesGrid.Columns.Add(Col);

          Col = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
          Col.DataType = DGridDataType.String;
          Col.Header = "Prefix";
          Col.Footer = "";
          Col.FieldName = "PREFIX";
          SeriesGrid.Columns.Add(Col);
          
          Col = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
          Col.DataType = DGridDataType.Integer;
          Col.ToolTip = "Total width including Prefix";
          Col.Header = "Width";
          Col.FieldName = "WIDTH";
          Col.HorizontalContentAlignment = HorizontalAlignment.Right; 
          SeriesGrid.Columns.Add(Col);
          
          Col = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
          Col.DataType = DGridDataType.Integer;
          Col.Header = "ID";
          Col.Footer = "";
          Col.FieldName = "ID";
          Col.IsPrimaryKey = true;
          Col.Hidden = true; 
          Col.HorizontalContentAlignment = HorizontalAlignment.Right;
          SeriesGrid.Columns.Add(Col);

          SeriesGrid.BrowseData = new SQLBrowse(SeriesGrid,  ConnectionString.Database,
            "ONEX.SERIES"); 

          SeriesGrid.Start();
        }

        private void PushFocus()
        {
            SeriesGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if(this.IsValid())
            {
                try
                {
                    // Params is shared with the dialog, which reports back through Done and ID;
                    // Params.ID is not set here, whereas Edit fills it from the current row.
                    IOParams Params = new IOParams();
                    NewEditSeries NESeries = new NewEditSeries();
                    NESeries.Params = Params;
                    NESeries.Owner = this;
                    // ShowDialog blocks until the dialog closes, so Params.Done is read only after
                    // the user has saved or cancelled.
                    NESeries.ShowDialog();
                    if(Params.Done)
                    {//  Update Grid accordingly
                      // The grid seeks the new row by its primary key as text; for example, ID 42
                      // becomes "42".
                      LastID = Params.ID;
                      SeriesGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch(Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if(this.IsValid() && SeriesGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue ID = SeriesGrid.GetCurrentFieldValue("ID");
                    // A missing ID means the current row could not be read; the thrown
                    // DataReadError is caught below and shown instead of opening the dialog.
                    if(ID.Present)
                    {
                        Params.ID = (int)ID.Value;
                        NewEditSeries NESeries = new NewEditSeries();
                        NESeries.Params = Params;
                        NESeries.Owner = this;
                        NESeries.ShowDialog();
                        if(Params.Done)
                        {//  Update Grid accordingly
                          // Editing keeps the row's key, so the grid refreshes in place rather
                          // than seeking a new ID.
                          SeriesGrid.RepositionRefresh();
                        }
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch(Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if(this.IsValid() && SeriesGrid.HasRows())
            {
                FieldValue ID = SeriesGrid.GetCurrentFieldValue("ID");
                FieldValue Name = SeriesGrid.GetCurrentFieldValue("LEGALNAME");
                // The confirmation box appears only when both the ID and the name were read;
                // otherwise the click just returns focus to the grid.
                if (ID.Present && Name.Present &&
                    MessageBox.Show((string)Name.Value + "\nDelete this Series ?",
                        this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question)
                            == MessageBoxResult.Yes)
                {
                    // Starts as NoError and is replaced by ShowError's result only when an
                    // exception is caught, so the grid row is removed only after the procedure ran
                    // without one.
                    ErrorReturnResult        DorlenoResult = ErrorReturnResult.NoError;
                    int                      SERIESID = (int)ID.Value;
                    SqlConnection             Connection = null;

                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command =
                            new SqlCommand("EXEC ONEX.DELETESERIES @OPERATOR, @SESSION, @ID; ",
                             Connection);
                        // A timeout of 0 lets the delete run without a time limit.
                        Command.CommandTimeout = 0;

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", SERIESID);

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception Ex)
                    {
                        DorlenoResult = ExceptionMessage.ShowError(Ex, "Delete Narration");
                    }
                    finally
                    {
                        // Runs whether or not the command failed, so the connection is handed back
                        // in both cases; Connection is still null if GetConnection threw.
                        ConnectionString.CloseConnection(Connection);
                    }

                    if (DorlenoResult == ErrorReturnResult.NoError)
                        SeriesGrid.RepositionDelete();
                }

            }
            PushFocus();
        }
    }
}
