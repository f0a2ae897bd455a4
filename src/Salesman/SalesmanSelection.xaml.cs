/*
 * Lets the user pick one active salesman and returns the ID, name and commission through
 * RetParams, which the caller must set before the window loads. When RetParams already holds a
 * positive ID, the grid opens on that salesman. Enter or the Select button copies the current row
 * into RetParams and marks it not cancelled before closing. Escape, Cancel and the title-bar
 * handler only close, leaving Cancelled as the caller set it.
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
        /// <summary>
        /// Shared with the caller: it is read on load for the starting ID and written by Select,
        /// which is the only code that changes Cancelled.
        /// </summary>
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
                // An ID of 0 or less means there is nothing to preselect, so the grid keeps its
                // default position.
                if (RetParams.ID > 0)
                {
                    SalesmanGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception E)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(E, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            var Column = new DGridColumn(DGridColumnType.TextBox, SalesmanGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 300,
                FillGrid = true
            };

            SalesmanGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SalesmanGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "D",
                Footer = "",
                FieldName = "COMMISSION",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            // COMMISSION is hidden and is there so Select can read the chosen row's commission.
            // The cast there requires the value to arrive as decimal.
            SalesmanGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------

            Column = new DGridColumn(DGridColumnType.TextBox, SalesmanGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };

            SalesmanGrid.Columns.Add(Column);

            //-----------------------------------------------------------------------------------------------------
            SalesmanGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            // ProcessKey is installed before Start. The SFILTER entry hands the condition ACTIVE =
            // 'Y' to SQLBrowse so the list is limited to active salesmen.
            string SFilter = "ACTIVE = 'Y'";
            Dictionary<string, string> BrowseFilter = new Dictionary<string, string>();
            BrowseFilter.Add("SFILTER", SFilter);

            SalesmanGrid.BrowseData = new SQLBrowse(SalesmanGrid, ConnectionString.Database, "ONEX.SALESMAN", null,BrowseFilter);
            SalesmanGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Returns true only for Enter and Escape, the keys handled here; every other key
            // returns false.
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

        private void Select()
        {
            if (this.IsValid() && SalesmanGrid.HasRows())
            {
                try
                {
                    FieldValue Field;

                    Field = SalesmanGrid.GetCurrentFieldValue("ID");
                    // Each field must be present. A missing one throws a read error that the catch
                    // shows, and the window then stays open.
                    if (Field.Present) RetParams.ID = (int)Field.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Field = SalesmanGrid.GetCurrentFieldValue("NAME");
                    if (Field.Present) RetParams.Name = (string)Field.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Field = SalesmanGrid.GetCurrentFieldValue("COMMISSION");
                    if (Field.Present) RetParams.Commission = (decimal)Field.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cancelled becomes false only after all three values have been read.
                    RetParams.Cancelled = false;

                    Close();
                }
                catch (Exception E)
                {
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(E, Title);
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            SalesmanGrid.Focus();
        }

        #region Window components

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
            // Focus is pushed back to the grid even after a successful Select has closed the
            // window.
            Select();

            PushFocus();
        }

        #endregion
    }
}
