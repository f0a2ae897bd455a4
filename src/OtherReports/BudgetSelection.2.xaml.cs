/*
 * Shows a grid of budget names read from ONEX.BUDGETS and hands the chosen budget back through
 * RetParams, which the caller must set before the window loads. On load the grid is built and, if
 * RetParams already carries an ID, moved to that row. Enter, the Select button or a matching
 * TrySelect copy the current row's ID and NAME into RetParams and close. Escape and the close
 * buttons shut the window without writing to RetParams.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    public partial class BudgetSelection : Window
    {
        /// <summary>
        /// Shared with the caller. It is read on load to pick the starting row and written by
        /// Select. If it is null, the load fails into the error message.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public BudgetSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // An ID of zero or less means no preselection, so the grid stays at its starting
                // position.
                if (RetParams.ID > 0)
                {
                    BGrid.RepositionNew(RetParams.ID.ToString());
                }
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
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, BGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 300;
            BGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // ID is the primary key, so RepositionNew can find a row by it. It stays hidden
            // because only NAME is meant to be seen.
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BGrid.Columns.Add(C);

            BGrid.ProcessKey = ProcessKey;
            BGrid.BrowseData = new SQLBrowse(BGrid, ConnectionString.Database, "ONEX.BUDGETS");
            BGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, which it handles itself. Any other key returns
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool P = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    P = true;
                    break;
                case Key.Escape:
                    Cancel();
                    P = true;
                    break;
                default:
                    break;
            }
            return P;
        }

        private void Select()
        {
            // Both ID and NAME must be present. If one is missing, DataReadError is shown and the
            // window stays open, and RetParams.ID may already hold the new value.
            if (this.IsValid() && BGrid.HasRows())
            {
                try
                {
                    FieldValue FV = BGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        RetParams.ID = (int) FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = BGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                    {
                        RetParams.Name = (string) FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Cancelled is set false only here. Cancel closes without touching it, so it
                    // keeps whatever value the caller gave it.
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

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            BGrid.Focus();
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
            PushFocus();
        }

        public void TrySelect(int ID)
        {
            // Selects only when the AutoSelect setting is on and the current row's ID equals ID.
            // For example, TrySelect(12) with row 12 current closes the window, while any other
            // current row leaves it open.
            if (Settings.AutoSelect && this.IsValid() && BGrid.HasRows())
            {
                try
                {
                    FieldValue FV = BGrid.GetCurrentFieldValue("ID");
                    if (FV.Present && ((int)FV.Value) == ID)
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
