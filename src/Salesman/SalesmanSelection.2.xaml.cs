/*
 * Lets the user pick one active salesman from a grid and returns the choice through RetParams,
 * which the caller must create and fill before the window loads. On load the grid is built over
 * ONEX.SALESMAN, filtered to ACTIVE = 'Y', and moved to RetParams.ID when that is positive. Enter
 * or the Select button copies the current row's ID, NAME and COMMISSION into RetParams and clears
 * Cancelled. Escape and the close and cancel buttons only close the window, leaving Cancelled as
 * the caller set it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Salesman
{
    public partial class SalesmanSelection : Window
    {
        public ReturnValue RetParams { get; set; }

        public SalesmanSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // An ID of zero or below is treated as no previous choice, so the grid keeps its
                // starting position.
                if (RetParams.ID > 0) { SalesmanGrid.RepositionNew(RetParams.ID.ToString()); }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn C;
            C = new DGridColumn(DGridColumnType.TextBox, SalesmanGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 300;
            C.FillGrid = true;
            SalesmanGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, SalesmanGrid);
            // COMMISSION is hidden but still loaded, so that Select can return it together with
            // the chosen row.
            C.DataType = DGridDataType.Decimal;
            C.Header = "D";
            C.Footer = "";
            C.FieldName = "COMMISSION";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            SalesmanGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, SalesmanGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            SalesmanGrid.Columns.Add(C);
            // Sends grid key presses to ProcessKey, so Enter and Escape act as select and cancel.
            SalesmanGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            // The filter is passed to SQLBrowse under the key SFILTER, so only rows with ACTIVE =
            // 'Y' are listed.
            string F = "ACTIVE = 'Y'";
            Dictionary<string, string> AF = new Dictionary<string, string>();
            AF.Add("SFILTER", F);
            SalesmanGrid.BrowseData = new SQLBrowse(SalesmanGrid, ConnectionString.Database, "ONEX.SALESMAN", null, AF);
            SalesmanGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape; every other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Processed = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Processed = true;
                    break;
            }
            return Processed;
        }

        private void Select()
        {
            if (this.IsValid())
            {
                try
                {
                    // With no rows nothing is returned and the window stays open.
                    if (SalesmanGrid.HasRows())
                    {
                        FieldValue F = SalesmanGrid.GetCurrentFieldValue("ID");
                        // Fields are copied one at a time. If NAME or COMMISSION cannot be read,
                        // RetParams keeps the values already written, Cancelled stays unchanged
                        // and the window stays open.
                        if (F.Present) { RetParams.ID = (int)F.Value; }
                        else { throw new DorlenoException(ErrorStrings.DataReadError); }
                        F = SalesmanGrid.GetCurrentFieldValue("NAME");
                        if (F.Present) { RetParams.Name = (string)F.Value; }
                        else { throw new DorlenoException(ErrorStrings.DataReadError); }
                        F = SalesmanGrid.GetCurrentFieldValue("COMMISSION");
                        if (F.Present) { RetParams.Commission = (decimal)F.Value; }
                        else { throw new DorlenoException(ErrorStrings.DataReadError); }
                        // Cancelled is cleared only here, after all three values have been read.
                        RetParams.Cancelled = false;
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        /// <summary>
        /// Closes without touching RetParams, so the caller sees whatever Cancelled value it set
        /// beforehand.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            SalesmanGrid.Focus();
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
            // Focus returns to the grid even when Select did not close the window, for example on
            // an empty grid or a read error.
            PushFocus();
        }
    }
}
