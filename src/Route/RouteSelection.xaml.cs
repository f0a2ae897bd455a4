/**
*   RouteSelection.xaml.cs : Code Behind for Route Selection Window
*/

using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Route
{
    public partial class RouteSelection : Window
    {
        /// <summary>
        /// The caller must set this before the window loads, because Window_Loaded reads ID from it
        /// at once. Select fills ID, Name and Distance and clears Cancelled. Cancel leaves it as
        /// the caller set it.
        /// </summary>
        public ReturnValue RetParams { get; set; }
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
                // A positive ID repositions the grid on that route, using the ID as a string key.
                // Zero or negative keeps the default position.
                if (RetParams.ID > 0)
                {
                    RouteGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // Select tests IsValid before reading a row, so this call on a failed load feeds
                // into that check.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            // Focus goes to the grid even after a load error, so Enter and Escape still reach
            // ProcessKey.
            PushFocus();
        }

        #region Grid
        public void StartGrid()
        {

            DGridColumn NameColumn = new DGridColumn(DGridColumnType.TextBox, RouteGrid);
            NameColumn.DataType = DGridDataType.String;
            NameColumn.Header = "Name";
            NameColumn.Footer = "";
            NameColumn.FieldName = "NAME";
            NameColumn.IsSortColumn = true;
            NameColumn.Width = 300;
            // DISTANCE and ID are both hidden, so NAME is the only visible column and is set to
            // fill the grid width.
            NameColumn.FillGrid = true;
            RouteGrid.Columns.Add(NameColumn);

            DGridColumn DColumn = new DGridColumn(DGridColumnType.TextBox, RouteGrid);
            DColumn.DataType = DGridDataType.Decimal;
            DColumn.Header = "D";
            DColumn.Footer = "";
            DColumn.FieldName = "DISTANCE";
            // Distance is loaded but hidden, only so that Select can return it with the chosen
            // route.
            DColumn.Hidden = true;
            DColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            RouteGrid.Columns.Add(DColumn);

            DGridColumn IDColumn = new DGridColumn(DGridColumnType.TextBox, RouteGrid);
            IDColumn.DataType = DGridDataType.Integer;
            IDColumn.Header = "ID";
            IDColumn.Footer = "";
            IDColumn.FieldName = "ID";
            IDColumn.IsPrimaryKey = true;
            // The hidden ID is the primary key that RepositionNew targets and that Select returns.
            IDColumn.Hidden = true;
            IDColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            RouteGrid.Columns.Add(IDColumn);

            RouteGrid.ProcessKey = ProcessKey;
            // This condition is handed to SQLBrowse under the RFILTER key, which sets which
            // ONEX.ROUTE rows the grid loads.
            String Filter = "ACTIVE = 'Y'";
            System.Collections.Generic.Dictionary<String, String> Params = new System.Collections.Generic.Dictionary<String, String>();
            Params.Add("RFILTER", Filter);
            RouteGrid.BrowseData = new SQLBrowse(RouteGrid, ConnectionString.Database, "ONEX.ROUTE", null, Params);
            RouteGrid.Start();
        }
        #endregion

        #region ProcessKey
        /// <summary>
        /// Returns true only for Enter, which selects, and Escape, which cancels. All other keys
        /// return false so the grid can use them.
        /// </summary>
        public Boolean ProcessKey(DGrid Grid, Key Key)
        {
            Boolean Handled = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Handled = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Handled = true;
                    break;
            }
            return Handled;
        }
        #endregion

        #region Select
        private void Select()
        {
            // With an invalid window or no rows, Enter and the Select button do nothing and the
            // window stays open.
            if (this.IsValid() && RouteGrid.HasRows())
            {
                try
                {
                    // Each of ID, NAME and DISTANCE must be present, or DataReadError is thrown
                    // and shown. Fields read before the failing one are already written into
                    // RetParams.
                    FieldValue Value = RouteGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                        RetParams.ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Value = RouteGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                        RetParams.Name = (String)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Value = RouteGrid.GetCurrentFieldValue("DISTANCE");
                    // The cast to Decimal matches the Decimal type of the DISTANCE column.
                    if (Value.Present)
                        RetParams.Distance = (Decimal)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    // Cancelled is cleared only after all three fields are read, so a failed read
                    // never reports a completed selection.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }
        #endregion

        #region Cancel
        private void Cancel()
        {
            // Cancelled is not touched here, so the caller sees a cancel only if it set Cancelled
            // before showing the window.
            Close();
        }
        #endregion

        #region PushFocus
        public void PushFocus()
        {
            RouteGrid.Focus();
        }
        #endregion

        #region Window Events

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
            // Focus is pushed back to the grid after the click, so keyboard navigation continues
            // if Select left the window open.
            PushFocus();
        }

        #endregion
    }
}
