/*
 * Lets the user pick one invoice type from a grid over ONEX.INVOICETYPE and returns the choice
 * through the RetParams field. The caller sets RetParams before the window loads; an ID above zero
 * there moves the grid onto that type. Enter or the Select button copies the current row's ID and
 * Name into RetParams, clears Cancelled and closes the window. Escape or Cancel closes without
 * touching RetParams, so Cancelled keeps whatever value the caller gave it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleno;
using Dorleno.Miscellaneous;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for InvoiceTypeSelection.xaml
    /// </summary>
    public partial class InvoiceTypeSelection : Window
    {
        /// <summary>
        /// Read in Window_Loaded and written by Select, so it must be assigned before the window is
        /// shown.
        /// </summary>
        public ReturnValue RetParams;
              
        public InvoiceTypeSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Zero or less means no preselection, and the grid keeps its own starting row.
                if (RetParams.ID > 0)
                    ITSelectGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch(Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ITSelectGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            Column.IsSortColumn = true;
            ITSelectGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ITSelectGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ITSelectGrid.Columns.Add(Column);

            // Key presses on the grid are routed to ProcessKey, which gives keyboard selection and
            // cancellation.
            ITSelectGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            ITSelectGrid.BrowseData = new SQLBrowse(ITSelectGrid, ConnectionString.Database, "ONEX.INVOICETYPE", null, null);
            ITSelectGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, after running Select or Cancel; any other key
        /// returns false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            switch(Key)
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

        private void Select()
        {
            if (this.IsValid() && ITSelectGrid.HasRows())
            {
                try
                {
                    // Both ID and NAME must be present. A missing one throws DataReadError, which
                    // is caught, so the window stays open with Cancelled unchanged. An ID copied
                    // before the failure stays in RetParams.
                    FieldValue FV = ITSelectGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                        RetParams.ID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    FV = ITSelectGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                        RetParams.Name = (string)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cancelled is cleared only here, after both values were copied, so a false
                    // Cancelled always comes with a full selection.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        private void Cancel()
        {
            // Closes without writing to RetParams.
            this.Close();
        }

        public void PushFocus()
        {
            ITSelectGrid.Focus();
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
        /// Focus is pushed after Select whether or not Select closed the window.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
    }
}
