/*
 * Lists document numbering series in a grid fed from ONEX.SERIES and lets the user add, edit or
 * delete them. New and Edit open NewEditSeries modally with a fresh IOParams, and the grid is
 * repositioned only when Params.Done is true after the dialog closes. Delete runs the
 * ONEX.DELETESERIES procedure directly and moves the grid only when no error was reported. Every
 * action handler checks IsValid first and returns focus to the grid when it ends. LastID lets
 * whoever opened this window learn which series was created last.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;

namespace Dorleno.Miscellaneous
{
    public partial class Series : Window
    {
        /// <summary>
        /// Holds the ID of the most recent series created through New, or 0 if none was created
        /// while this window was open; SeriesSelection reads it after this window closes so it can
        /// move to the new row.
        /// </summary>
        public int LastID = 0;
        public Series()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// If the grid fails to start, Invalidate is called before the error is shown, and focus
        /// still goes to the grid.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, this.Title);
            }
            PushFocus();
        }
        /// <summary>
        /// All columns are added before BrowseData is assigned and Start is called, so the grid
        /// already has its fields, its sort column (LEGALNAME) and its hidden key (ID) when it
        /// loads rows.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn c;
            c = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Name";
            c.Footer = "";
            c.FieldName = "LEGALNAME";
            c.IsSortColumn = true;
            c.FillGrid = true;
            SeriesGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Prefix";
            c.Footer = "";
            c.FieldName = "PREFIX";
            SeriesGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
            c.DataType = DGridDataType.Integer;
            c.ToolTip = "Total width including Prefix";
            c.Header = "Width";
            c.FieldName = "WIDTH";
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            SeriesGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            // ID is the hidden primary key: Edit and Delete read it from the current row, and New
            // repositions on it.
            c.IsPrimaryKey = true;
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            SeriesGrid.Columns.Add(c);
            SeriesGrid.BrowseData = new SQLBrowse(SeriesGrid, ConnectionString.Database, "ONEX.SERIES");
            SeriesGrid.Start();
        }
        private void PushFocus()
        {
            SeriesGrid.Focus();
        }
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams p = new IOParams();
                    NewEditSeries n = new NewEditSeries();
                    n.Params = p;
                    n.Owner = this;
                    // ShowDialog blocks until the dialog closes, so p.Done and p.ID are read only
                    // after it is gone.
                    n.ShowDialog();
                    if (p.Done)
                    {
                        // The new ID is stored for openers and passed to RepositionNew as text;
                        // for example, ID 42 is passed as "42".
                        LastID = p.ID;
                        SeriesGrid.RepositionNew(p.ID.ToString());
                    }
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, this.Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && SeriesGrid.HasRows())
            {
                try
                {
                    IOParams p = new IOParams();
                    var fv = SeriesGrid.GetCurrentFieldValue("ID");
                    // If the current row yields no ID, the DataReadError exception is raised and
                    // shown by the catch below, and no dialog opens.
                    if (fv.Present)
                    {
                        // The cast expects the ID field to hold a boxed int, which matches the
                        // Integer column type.
                        p.ID = (int)fv.Value;
                        NewEditSeries n = new NewEditSeries();
                        n.Params = p;
                        n.Owner = this;
                        n.ShowDialog();
                        if (p.Done)
                        {
                            SeriesGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, this.Title);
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
            if (this.IsValid() && SeriesGrid.HasRows())
            {
                FieldValue ID = SeriesGrid.GetCurrentFieldValue("ID");
                FieldValue NAME = SeriesGrid.GetCurrentFieldValue("LEGALNAME");
                // The confirmation appears only when both ID and name are present, with the name
                // on its own line above the question.
                if (ID.Present && NAME.Present && MessageBox.Show((string)NAME.Value + "\nDelete this Series ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // ret stays NoError unless the catch below stores the value returned by
                    // ShowError; that value decides whether the grid removes the row.
                    ErrorReturnResult ret = ErrorReturnResult.NoError;
                    int IID = (int)ID.Value;
                    SqlConnection oCon = null;
                    try
                    {
                        oCon = ConnectionString.GetConnection();
                        SqlCommand cmdWrite = new SqlCommand("EXEC ONEX.DELETESERIES @OPERATOR, @SESSION, @ID; ", oCon);
                        // A timeout of 0 lets the delete run with no time limit.
                        cmdWrite.CommandTimeout = 0;
                        cmdWrite.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmdWrite.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmdWrite.Parameters.AddWithValue("@ID", IID);
                        cmdWrite.ExecuteNonQuery();
                    }
                    catch (Exception E)
                    {
                        ret = ExceptionMessage.ShowError(E, "Delete Narration");
                    }
                    finally
                    {
                        // The connection is closed whether or not the delete succeeded.
                        ConnectionString.CloseConnection(oCon);
                    }
                    if (ret == ErrorReturnResult.NoError)
                    {
                        SeriesGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }
    }
}
