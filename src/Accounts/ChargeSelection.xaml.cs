/*
 * Shows a grid of accounts whose CHARGE column is 'Y' and returns the picked account's ID and name
 * through RetParams. On load, the columns and SQL browse source are built, the filter is added,
 * and any preselected ID is passed to the grid. Enter or the Select button copies the current row
 * into RetParams and clears Cancelled before closing. Escape, Cancel or the close glyph just
 * close. The caller must assign RetParams before showing the window, because Window_Loaded reads
 * its ID.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    public partial class ChargeSelection : Window
    {
        private bool Started;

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
                // Order matters: StartGrid builds the columns and browse source, SetFilter then
                // adds the condition and resets, and only after that is RepositionNew given the
                // preselected ID as text, e.g. ID 42 is passed as "42"; an ID of 0 or less means
                // no preselection.
                StartGrid();
                SetFilter();
                if (this.RetParams.ID > 0)
                {
                    this.ChargeGrid.RepositionNew((this.RetParams.ID).ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            Started = true;
            PushFocus();
        }

        public void SetFilter()
        {
            // The "CH" condition limits the browse to rows with CHARGE = 'Y', and Reset is called
            // only after it has been added.
            ChargeGrid.AddWhere("CH", "CHARGE = 'Y'");
            ChargeGrid.Reset();
        }

        public void StartGrid()
        {
            DGridColumn GridColumn;
            GridColumn = new(DGridColumnType.TextBox, this.ChargeGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "Name";
            GridColumn.Footer = "";
            GridColumn.FieldName = "NAME";
            GridColumn.IsSortColumn = true;
            GridColumn.Width = 300;
            GridColumn.FillGrid = true;
            ChargeGrid.Columns.Add(GridColumn);

            GridColumn = new(DGridColumnType.TextBox, this.ChargeGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "Code";
            GridColumn.Footer = "";
            GridColumn.FieldName = "CODE";
            ChargeGrid.Columns.Add(GridColumn);

            GridColumn = new(DGridColumnType.TextBox, this.ChargeGrid);
            GridColumn.DataType = DGridDataType.Integer;
            GridColumn.Header = "ID";
            GridColumn.Footer = "";
            // The hidden ID column is the primary key; both Select and the reposition on load rely
            // on a field named ID existing in the grid.
            GridColumn.FieldName = "ID";
            GridColumn.IsPrimaryKey = true;
            GridColumn.Hidden = true;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            ChargeGrid.Columns.Add(GridColumn);

            // The grid hands key presses to ProcessKey, which returns false for every key other
            // than Enter and Escape so those are reported as not handled.
            ChargeGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            ChargeGrid.BrowseData = new SQLBrowse(ChargeGrid, ConnectionString.Database, "ONEX.ACCOUNT", null, null);
            ChargeGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            switch (Key)
            {
                // Enter
                case Key.Enter:
                    Select();
                    Handled = true;
                    break;

                // Escape
                case Key.Escape:
                    Cancel();
                    Handled = true;
                    break;
            }
            return Handled;
        }

        private void Select()
        {
            // Nothing happens when the grid has no rows. If ID or NAME is missing, a DataReadError
            // is thrown and shown, and the window stays open. ID is written before NAME is
            // checked, so a missing NAME leaves the new ID in RetParams with Cancelled unchanged.
            if (this.IsValid() && this.ChargeGrid.HasRows())
            {
                try
                {
                    FieldValue Value = ChargeGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        this.RetParams.ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = ChargeGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        this.RetParams.Name = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    this.RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Cancel never touches RetParams, so Cancelled keeps whatever the caller set; only a
        /// successful Select sets it to false.
        /// </summary>
        private void Cancel() => this.Close();

        public void PushFocus() => ChargeGrid.Focus();

        private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) => Cancel();

        private void Cancel_Click(object sender, RoutedEventArgs e) => Cancel();

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // PushFocus runs even after a failed Select, putting focus back on the grid so the
            // user can pick again.
            Select();
            PushFocus();
        }
    }
}
