/*
 * Shows the same price calculation method grid as a picker and returns the chosen row through
 * RetParams. The caller supplies RetParams before showing the window; on load, a positive
 * RetParams.ID moves the grid to that row. Enter or Select writes the ID and name and clears
 * Cancelled. Escape or Cancel closes without touching RetParams. New opens the full PCT list and
 * then moves to the last method added there.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class PCTSelection : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads RetParams.ID; if it is
        /// null, the exception is caught and the window is invalidated.
        /// </summary>
        public ReturnValue RetParams
        {
            get;
            set;
        }

        public PCTSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // An ID of 0 or less means nothing was chosen before, so the grid keeps its
                // default position.
                if (RetParams.ID > 0)
                {
                    PCTGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn C = new(DGridColumnType.TextBox, PCTGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 300;
            PCTGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, PCTGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            PCTGrid.Columns.Add(C);

            // Key handling is attached before Start so that Enter and Escape act as soon as the
            // grid is live.
            PCTGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            PCTGrid.BrowseData = new SQLBrowse(PCTGrid, ConnectionString.Database, "ONEX.PRICETABLE", null, null);
            PCTGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape to mark them as handled; every other key returns
        /// false and is left to the grid.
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
            if (this.IsValid() && PCTGrid.HasRows())
            {
                try
                {
                    FieldValue F = PCTGrid.GetCurrentFieldValue("ID");
                    if (F.Present == true)
                    {
                        // ID is written before NAME is checked, so a missing NAME leaves
                        // RetParams.ID changed while Cancelled keeps the value it had before.
                        RetParams.ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    F = PCTGrid.GetCurrentFieldValue("NAME");
                    if (F.Present == true)
                    {
                        RetParams.Name = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Cancelled is cleared only after both fields were read, which is how the
                    // caller tells a real selection from a closed window.
                    RetParams.Cancelled = false;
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
        /// Leaves RetParams exactly as the caller set it, so the caller's own initial Cancelled
        /// value is what it sees after a cancel.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            PCTGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

        private void New_PCT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PCT F = new();
                F.Owner = this;
                F.ShowDialog();
                // For example, adding methods with IDs 7 and then 9 leaves LastID at 9, and the
                // grid moves to "9". Without an add, the grid is refreshed instead, because edits
                // or deletes in the list may have changed its rows.
                if (F.LastID > 0)
                {
                    PCTGrid.RepositionNew(F.LastID.ToString());
                }
                else
                {
                    PCTGrid.RepositionRefresh();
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
