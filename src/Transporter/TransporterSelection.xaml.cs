/*
 * Picker for choosing one transporter from ONEX.TRANSPORTER, returning the choice through
 * RetParams. The caller sets RetParams first. Loading builds and starts the grid, then moves it to
 * RetParams.ID when that is above zero. Enter and the Select button run Select, which copies ID
 * and Name of the current row and clears Cancelled before closing, while Escape and Cancel just
 * close. New_Transporter_Click opens the full Tranporters manager from here, then moves to the
 * record it created last or refreshes to show other changes.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Transporter
{
    // :::::::::::::::::::::::::::::::::::::: Transporter Selection :::::::::::::::::::::::::::::::::::::::::::

    public partial class TransporterSelection : Window
    {
        /// <summary>
        /// Must be assigned before the window loads. ID preselects a row, and after closing the
        /// caller reads ID, Name and Cancelled from this same object.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public TransporterSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ................................. LOAD and CLOSE...........
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Example: a RetParams.ID of 12 moves the started grid to the row keyed "12",
                // while 0 skips repositioning.
                if (RetParams.ID > 0)
                {
                    TransporterGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();   // System crash must stop further data processing.
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, TransporterGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            // FillGrid is set on NAME here, as in the shipping method picker, but not in the
            // Tranporters manager grid.
            Column.FillGrid = true;
            TransporterGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TransporterGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TransporterGrid.Columns.Add(Column);

            // Enter and Escape handling comes through this delegate. ProcessKey returns true only
            // for those two keys.
            TransporterGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            TransporterGrid.BrowseData = new SQLBrowse(TransporterGrid, ConnectionString.Database, "ONEX.TRANSPORTER");
            TransporterGrid.Start();
        }

        // ................................. PROCESS KEY.............
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;
            switch (Key)
            {
                case Key.Enter: // to select the currently highlighted row
                    Select();
                    Done = true;
                    break;

                case Key.Escape:
                    Cancel();   // to close form
                    Done = true;
                    break;
            }
            return Done;
        }

        // ................................. Select..................
        private void Select()
        {
            if (this.IsValid())
            {
                // An empty grid leaves RetParams untouched and the window open.
                if (TransporterGrid.HasRows())
                {
                    try
                    {
                        FieldValue Col = TransporterGrid.GetCurrentFieldValue("ID");
                        if (Col.Present)
                        {
                            RetParams.ID = (int)Col.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // A missing NAME is reported after RetParams.ID has already been replaced,
                        // while Cancelled keeps its earlier value.
                        Col = TransporterGrid.GetCurrentFieldValue("NAME");
                        if (Col.Present)
                        {
                            RetParams.Name = (string)Col.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        
                        // Only a completed Select clears Cancelled. Every other close path leaves
                        // it as the caller set it.
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        this.Invalidate();   // System crash must stop further data processing.
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
        }

        // ................................. Cancel..................
        private void Cancel()
        {
             Close();
        }

        // ................................. Push Focus..............
        public void PushFocus()
        {
            TransporterGrid.Focus();
        }

        // ::::::::::::::::::::::::::::::::::::: UTILITY ::::::::::::::::::::::::::::::::::::::::::

        // CLOSE Button
        void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        // CANCEL Button
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        // SELECT Button
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

        // New_Transporter
        private void New_Transporter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A fresh manager window is created each time, so its LastID starts at 0 and
                // becomes positive only if a transporter is added during this visit.
                Tranporters w = new Tranporters();
                w.Owner = this;
                w.ShowDialog();
                // Example: adding a transporter numbered 57 moves this grid to "57". With no
                // additions the grid is refreshed, so edits and deletions made in the manager show
                // up.
                if (w.LastID > 0)
                {
                    TransporterGrid.RepositionNew(w.LastID.ToString());
                }
                else
                {
                    TransporterGrid.RepositionRefresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }
    }
}
