/*
 * Shows a salesman picker: a grid over ONEX.S_SALESMAN with a visible NAME column and a hidden ID
 * key, whose chosen row is handed back through RetParams. On load the columns are built and the
 * grid started, and a positive RetParams.ID moves the grid to that row. Enter or the Select button
 * copies the current row's ID and NAME into RetParams, clears Cancelled and closes. Escape, the
 * Cancel button or the close control close without writing to RetParams. The caller sets RetParams
 * before the window loads, because Window_Loaded and Select both read it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Windows.Documents;
using Microsoft.Data.SqlClient;
using Dorleno.Reports;
using Dorleno.Payroll;
using Dorleno.Integration;

namespace Dorleno.SalesTeam
{
    public partial class SMSalesmanSelection : Window
    {
        /// <summary>
        /// Works both ways: the ID read on load picks the starting row, and a successful Select
        /// writes ID, Name and Cancelled = false back for the caller.
        /// </summary>
        public ReturnValue RetParams
        {
            get;
            set;
        }

        public SMSalesmanSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Only a positive ID repositions. Zero or a negative ID leaves the grid on the row
                // Start chose. The key is passed to the grid as text.
                if (RetParams.ID > 0)
                    TLGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception ex)
            {

                // Select and TrySelect both require IsValid(), so this ties a failed load to those
                // checks.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Runs after the try/catch, so the grid gets keyboard focus even when loading failed.
            PushFocus();
        }

        /// <summary>
        /// Columns are added before BrowseData is set and Start is called. NAME is the sort column,
        /// and ID is the hidden primary key that Select and TrySelect read by field name.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, TLGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            TLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TLGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TLGrid.Columns.Add(Column);

            // Sends the grid's key presses to this window, so Enter and Escape act as Select and
            // Cancel.
            TLGrid.ProcessKey = ProcessKey;
            TLGrid.BrowseData = new SQLBrowse(TLGrid, ConnectionString.Database, "ONEX.S_SALESMAN");
            TLGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, and false for any other key.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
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

        /// <summary>
        /// Does nothing on an invalidated window or an empty grid. ID is written before NAME is
        /// read, so a missing NAME leaves RetParams.ID already changed and Cancelled untouched. The
        /// thrown error invalidates the window, which then stays open.
        /// </summary>
        void Select()
        {
            if (this.IsValid() && TLGrid.HasRows())
            {
                try
                {
                    FieldValue Value = TLGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                        RetParams.ID = (int)Value.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));
                    Value = TLGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                        RetParams.Name = (string)Value.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            TLGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Focus goes back to the grid because the window stays open whenever Select fails or has
        /// nothing to select.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

        /// <summary>
        /// Selects only when auto-select is on, the window is valid, the grid has rows and the
        /// current row's ID equals the argument. For example, TrySelect(7) closes the dialog when
        /// the cursor sits on ID 7 and does nothing when it sits on ID 5. Errors are shown here
        /// without invalidating the window.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && this.IsValid() && TLGrid.HasRows())
            {
                try
                {
                    FieldValue Value = TLGrid.GetCurrentFieldValue("ID");
                    if (Value.Present && (int)Value.Value == ID)
                        Select();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }
    }
}
