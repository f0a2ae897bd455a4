/*
 * Lets the user pick an active consultant from a grid and passes the chosen ID and name back
 * through RetParams. On load it sets the captions from Settings.Global.Delivery, builds three
 * columns and binds the grid to an SQL browse of ONEX.CONSULTANT. If RetParams.ID is positive, it
 * then moves to that row. Enter or the Select button copies the current row into RetParams and
 * closes the window, while Escape and the Cancel and close controls just close it. The New button
 * opens the Consultants dialog and then moves to the record it reports, or reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for ConsultantSelection.xaml
    /// </summary>
    public partial class ConsultantSelection : Window
    {
        /// <summary>
        /// Read at load for preselection. A successful Select writes ID, Name and Cancelled into
        /// it, and every cancel path leaves it untouched.
        /// </summary>
        public ReturnValue RetParams;

        public ConsultantSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Title = "Select " + Settings.Global.Delivery;
                NewCon.Content = "New " + Settings.Global.Delivery;
                StartGrid();
                // A zero or negative ID means nothing is preselected.
                if (RetParams.ID > 0)
                {
                    ConsultantGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                // Select only proceeds while IsValid is true, so a failed load is followed by this
                // call.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Runs whether or not loading failed.
            PushFocus();
        }

        public void StartGrid()
        {
            // Create the columns
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, ConsultantGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            C.IsSortColumn = true;
            ConsultantGrid.Columns.Add(C);
            
            C = new DGridColumn(DGridColumnType.TextBox, ConsultantGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Profession";
            C.Footer = "";
            C.FieldName = "PROFESSION";
            ConsultantGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, ConsultantGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // Hidden key column that Select reads back by the name "ID".
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ConsultantGrid.Columns.Add(C);
            // Set optional properties
            ConsultantGrid.ProcessKey = ProcessKey;
            // Only rows with ACTIVE = 'Y' are listed. The filter is passed to SQLBrowse under the
            // CFILTER key.
            string filter = "ACTIVE = 'Y'";
            var hidden = new Dictionary<string, string>
            {
                {"CFILTER", filter}
            };
            ConsultantGrid.BrowseData = new SQLBrowse(ConsultantGrid, ConnectionString.Database, "ONEX.CONSULTANT", null, hidden);
            // Called only after the columns and BrowseData are set.
            ConsultantGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Use this procedure to respond to special keys
            bool Done = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Done = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Done = true;
                    break;	
            }
            // False reports keys other than Enter and Escape as unhandled.
            return Done;
        }

        private void Select()
        {
            // Does nothing for an invalid window or an empty grid.
            if (this.IsValid() && ConsultantGrid.HasRows())
            {
                try
                {
                    FieldValue FV = ConsultantGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        // Casts straight to int, which relies on the ID column being declared as
                        // Integer.
                        RetParams.ID = (int)FV.Value;
                    }
                    else
                    {
                        // A missing value throws, and the catch block shows the error while the
                        // window stays open.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = ConsultantGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                    {
                        RetParams.Name = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Cleared only after both reads succeed. If NAME fails, ID may already be
                    // overwritten while Name and Cancelled keep their old values.
                    RetParams.Cancelled = false;

                    this.Close();
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }
        /// <summary>
        /// Closes without writing RetParams, so Cancelled keeps whatever value the caller set.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            ConsultantGrid.Focus();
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
            // Returns focus to the grid when Select did not close the window.
            PushFocus();
        }

        private void New_Consultant_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Consultants win = new Consultants();
                win.Owner = this;
                win.ShowDialog();
                // A positive LastID moves the grid to the newly saved consultant. Otherwise the
                // grid reloads to pick up any edits.
                if (win.LastID > 0)
                {
                    ConsultantGrid.RepositionNew(win.LastID.ToString());
                }
                else
                {
                    ConsultantGrid.RepositionRefresh();
                }
            }
            catch (Exception ex)
            {
                // Unlike load and Select failures, an error here does not invalidate the window.
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }
    }
}
