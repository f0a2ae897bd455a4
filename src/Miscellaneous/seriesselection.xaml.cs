/*
 * Shows series names in a grid so the user can pick one, and returns the choice through RetParams.
 * The caller must set RetParams before the window loads, because Window_Loaded reads its ID and
 * preselects that row when it is above 0. Enter or the Select button copies the current row's ID
 * and LEGALNAME into RetParams, sets Cancelled to false and closes the window. Escape, Cancel or
 * the close control close the window without touching RetParams. New Series opens the Series
 * window modally and afterwards moves to the series created there, or just refreshes the grid.
 */
using Dorleno;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class SeriesSelection: Window
    {
        /// <summary>
        /// Defaults to null, so the opener has to assign it before the window loads.
        /// </summary>
        public ReturnValue RetParams { get; set; } = null;
        public SeriesSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                if (RetParams.ID > 0)
                {
                    SeriesGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, this.Title);
            }
            PushFocus();
        }
        public void StartGrid()
        {
            DGridColumn c;
            c = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Name";
            c.Footer = "";
            c.FieldName = "LEGALNAME";
            c.IsSortColumn = true;
            c.Width = 360;
            SeriesGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            c.IsPrimaryKey = true;
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            SeriesGrid.Columns.Add(c);
            // ProcessKey is hooked in before Start, so Enter and Escape pressed in the grid select
            // or cancel.
            SeriesGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            SeriesGrid.BrowseData = new SQLBrowse(SeriesGrid, ConnectionString.Database, "ONEX.SERIES");
            SeriesGrid.Start();
        }
        /// <summary>
        /// Returns true for Enter and Escape to mark the key as handled; every other key returns
        /// false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool done = false;
            switch(Key)
            {
                case Key.Enter:
                    Select();
                    done = true;
                    break;
                case Key.Escape:
                    Cancel();
                    done = true;
                    break;
                default:
                    break;
            }
            return done;
        }
        private void Select()
        {
            if (this.IsValid() && SeriesGrid.HasRows())
            {
                try
                {
                    FieldValue fv = SeriesGrid.GetCurrentFieldValue("ID");
                    if (fv.Present)
                    {
                        // ID is stored before the name is read, so if LEGALNAME is missing
                        // RetParams keeps the new ID, Cancelled stays unchanged and the window
                        // stays open.
                        RetParams.ID = (int)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    fv = SeriesGrid.GetCurrentFieldValue("LEGALNAME");
                    if (fv.Present)
                    {
                        RetParams.Name = (string)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Only a complete read gets here; after any failure or cancel, Cancelled keeps
                    // the value the caller gave it.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception E)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(E, this.Title);
                }
            }
        }
        /// <summary>
        /// Closing here leaves RetParams exactly as the caller passed it.
        /// </summary>
        private void Cancel()
        {
            Close();
        }
        public void PushFocus()
        {
            SeriesGrid.Focus();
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
        private void New_Series_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Series series = new Series();
                series.Owner = this;
                series.ShowDialog();
                // LastID is above 0 only if a series was created in that window; otherwise the
                // grid is refreshed so it shows any edits or deletions made there.
                if (series.LastID > 0)
                {
                    SeriesGrid.RepositionNew(series.LastID.ToString());
                }
                else
                {
                    SeriesGrid.RepositionRefresh();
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
