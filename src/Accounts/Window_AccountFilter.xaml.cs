/*
 * Lets the user pick one account from a grid limited to rows whose CHARGE column is 'Y', and hands
 * its ID and name back through RetParams. Loading builds the columns and data source, applies the
 * filter, then moves to the row named by the caller's ID. Enter and Escape arrive through the
 * grid's key callback, alongside the Select and Cancel buttons.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    public partial class ChargeSelection : Window
    {
        private bool Started = false;

        /// <summary>
        /// Must be set before the window loads. Select writes ID, Name and Cancelled; closing
        /// without a selection leaves it unchanged.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public ChargeSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                SetFilter();

                // An ID of 0 or less means no preselection; otherwise an ID of 42 is passed as
                // "42" to find that row by its key column.
                if (RetParams.ID > 0)
                    ChargeGrid.RepositionNew(RetParams.ID.ToString());
            }

            catch (Exception ex) { this.Invalidate(); ExceptionMessage.ShowError(ex, this.Title); }

            Started = true;
            PushFocus();
        }

        public void SetFilter()
        {
            ChargeGrid.AddWhere("CH", "CHARGE = 'Y'");

            ChargeGrid.Reset();
        }

        public void StartGrid()
        {
            DGridColumn col;

            col = new DGridColumn(DGridColumnType.TextBox, ChargeGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name";
            col.Footer = "";
            col.FieldName = "NAME";
            col.IsSortColumn = true;
            col.Width = 300;
            col.FillGrid = true;
            ChargeGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ChargeGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Code";
            col.Footer = "";
            col.FieldName = "CODE";
            ChargeGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ChargeGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID";
            col.Footer = "";
            // Hidden primary key: rows are repositioned by it, and Select reads the chosen
            // account's ID from it.
            col.FieldName = "ID";
            col.IsPrimaryKey = true;
            col.Hidden = true;
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ChargeGrid.Columns.Add(col);

            ChargeGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            ChargeGrid.BrowseData = new SQLBrowse(ChargeGrid, ConnectionString.Database, "ONEX.ACCOUNT", null, null);
            ChargeGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool bFlag = false;

            // Returns true only for the two keys handled here; any other key returns false.
            switch (Key)
            {
                case Key.Enter: Select(); bFlag = true; break;
                case Key.Escape: Cancel(); bFlag = true; break;
            }

            return bFlag;
        }

        private void Select()
        {
            // An empty grid has no current row to read, so nothing is selected.
            if (this.IsValid() == false || ChargeGrid.HasRows() == false)
                return;

            try
            {
                FieldValue f = ChargeGrid.GetCurrentFieldValue("ID");

                // A missing ID or NAME throws a read error that the catch shows. Cancelled is not
                // changed, though ID may already have been written.
                if (f.Present == true)
                    RetParams.ID = (Int32)f.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);

                f = ChargeGrid.GetCurrentFieldValue("NAME");

                if (f.Present == true)
                    RetParams.Name = (String)f.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);

                RetParams.Cancelled = false;
                Close();
            }
            catch (Exception ex) { this.Invalidate(); ExceptionMessage.ShowError(ex, this.Title); }
        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            ChargeGrid.Focus();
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
            // Puts focus back on the grid for the case where Select leaves the window open.
            Select();
            PushFocus();
        }
    }
}
