/*
 * Picker that lets the user choose one shipping method from ONEX.SHIPMETHOD and hands it back
 * through RetParams. The caller supplies RetParams before showing the window. On load the grid is
 * built and bound to the table, and when RetParams.ID is above zero it is moved to that earlier
 * choice. Enter and the Select button run the same Select path, while Escape, the Cancel button
 * and the close handler all run Cancel. Only a successful Select writes ID and Name and clears
 * Cancelled, and every other way out just closes, leaving RetParams as the caller set it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Transporter
{
    // :::::::::::::::::::::::::::::::::::::: Ship Method Selection :::::::::::::::::::::::::::::::::::::::::::

    public partial class ShipMethodSelection : Window
    {
        /// <summary>
        /// Serves as both input and output. ID preselects a row on load, and ID, Name and Cancelled
        /// are the result the caller reads after the dialog closes.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public ShipMethodSelection()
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
                // RepositionNew is called only after Start, so the grid already has its columns
                // and data source. The ID is passed as text, so 7 becomes "7".
                if (RetParams.ID > 0)
                {
                    ShipMethodGrid.RepositionNew(RetParams.ID.ToString());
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

            // There are two columns: the visible, sortable NAME and the hidden ID marked as
            // primary key. These field names must match ONEX.SHIPMETHOD because Select reads
            // values back by them.
            Column = new DGridColumn(DGridColumnType.TextBox, ShipMethodGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            Column.FillGrid = true;
            ShipMethodGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ShipMethodGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ShipMethodGrid.Columns.Add(Column);

            ShipMethodGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            ShipMethodGrid.BrowseData = new SQLBrowse(ShipMethodGrid, ConnectionString.Database, "ONEX.SHIPMETHOD");
            ShipMethodGrid.Start();
        }

        // ................................. PROCESS KEY.............
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Returns true only for Enter, which selects, and Escape, which closes. Any other key
            // comes back false.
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
                // An empty grid makes Select do nothing, so Enter with no rows neither closes the
                // window nor changes RetParams.
                if (ShipMethodGrid.HasRows())
                {
                    try
                    {
                        FieldValue Col = ShipMethodGrid.GetCurrentFieldValue("ID");
                        if (Col.Present)
                        {
                            RetParams.ID = (int)Col.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // RetParams.ID has already been overwritten when NAME is read. A missing
                        // NAME therefore leaves the new ID in RetParams while Cancelled keeps its
                        // earlier value.
                        Col = ShipMethodGrid.GetCurrentFieldValue("NAME");
                        if (Col.Present)
                        {
                            RetParams.Name = (string)Col.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        
                        // Cancelled is cleared only here. Escape, the Cancel button and the close
                        // handler never touch it.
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
            ShipMethodGrid.Focus();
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
    }
}
