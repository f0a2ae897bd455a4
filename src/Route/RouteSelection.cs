/*
 * Lets the user pick an active route from ONEX.ROUTE. The grid shows only NAME and keeps DISTANCE
 * and ID hidden, so Select can still read them. RetParams supplies the ID of the starting row and
 * receives ID, Name, Distance and Cancelled = false when a row is chosen. Enter and the Select
 * button choose the current row, and Escape, the Cancel button and the close glyph close without
 * writing anything. A read error shows a message and keeps the window open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;


namespace Dorleno.Route
{
    /// <summary>
    /// Interaction logic for RouteSelection.xaml
    /// </summary>

    public partial class RouteSelection : Window
    {
        /// <summary>
        /// Window_Loaded reads ID from it, so it must be set before the window loads; Select writes
        /// the chosen route into it.
        /// </summary>
        public ReturnValue RetParams {get; set;}

        public RouteSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // A positive ID moves the grid to the matching primary-key row; any other value
                // leaves the default position.
                if (RetParams.ID > 0)
                    RouteGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }

            // Runs after the try block, so the grid gets focus even when setup failed.
            PushFocus();
        }

        /// <summary>
        /// Columns must be added before BrowseData and Start. NAME is the only visible column and
        /// fills the remaining width.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, RouteGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            Column.FillGrid = true;
            RouteGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RouteGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DISTANCE";
            // Hidden from view but still loaded, because Select reads DISTANCE as a decimal to
            // match this column's Decimal type.
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            RouteGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RouteGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Primary key used by RepositionNew and read by Select. It stays hidden because users
            // pick routes by name.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            RouteGrid.Columns.Add(Column);

            RouteGrid.ProcessKey = ProcessKey;
            // The filter limits the list to rows with ACTIVE = 'Y'. It reaches SQLBrowse under the
            // key RFILTER.
            string Filter = "ACTIVE = 'Y'";
            Dictionary<string, string> Params = new Dictionary<string, string>();
            Params.Add("RFILTER", Filter);
            RouteGrid.BrowseData = new SQLBrowse(RouteGrid, ConnectionString.Database, "ONEX.ROUTE", null, Params);
            RouteGrid.Start();
        }

        /// <summary>
        /// Enter selects and Escape cancels, and both return true as handled; other keys return
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Result = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Result = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Result = true;
                    break;
            }

            return Result;
        }

        /// <summary>
        /// Reads ID, then NAME, then DISTANCE from the current row. Each one is written to
        /// RetParams as soon as it is read, so a failure on a later field leaves the earlier values
        /// already changed.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && RouteGrid.HasRows())
            {
                try
                {
                    FieldValue fld = RouteGrid.GetCurrentFieldValue("ID");

                    if (fld.Present)
                        RetParams.ID = (int)fld.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    fld = RouteGrid.GetCurrentFieldValue("NAME");

                    if (fld.Present)
                        RetParams.Name = (string)fld.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    fld = RouteGrid.GetCurrentFieldValue("DISTANCE");

                    // The cast depends on the DISTANCE column being declared Decimal.
                    if (fld.Present)
                        RetParams.Distance = (decimal)fld.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cleared only after all three fields have been read, just before the window
                    // closes.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        /// <summary>
        /// Closes without writing to RetParams.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            RouteGrid.Focus();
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
            // Refocuses the grid after the button click.
            PushFocus();
        }
    }
}
