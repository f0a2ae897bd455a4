/*
 * Lists operators from ONEX.OPERATOR in a sortable grid and lets the user pick one, returning its
 * ID and name through RetParams, which the caller must set before showing the window. A positive
 * RetParams.ID preselects that row at load. Enter or the Select button fills RetParams, sets
 * Cancelled to false and closes the window, while Escape or either cancel control only closes it.
 * TrySelect lets other code confirm the current row automatically when Settings.AutoSelect is on
 * and the row's ID matches.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Users
{
    public partial class UserSelection : Window
    {
        /// <summary>
        /// Read at load for preselection; written by Select with the chosen ID and Name and with
        /// Cancelled set to false.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public UserSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Only positive IDs reposition the grid; the value goes in as text, so 12 becomes
                // "12".
                if (RetParams.ID > 0) OperatorGrid.RepositionNew(RetParams.ID.ToString());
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
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, OperatorGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 300
            };
            OperatorGrid.Columns.Add(Col);

            // Hidden primary-key column: it is not displayed, but Select and TrySelect read its
            // value under "ID".
            Col = new DGridColumn(DGridColumnType.TextBox, OperatorGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OperatorGrid.Columns.Add(Col);

            OperatorGrid.ProcessKey = ProcessKey;
            OperatorGrid.BrowseData = new SQLBrowse(OperatorGrid, ConnectionString.Database, "ONEX.OPERATOR");
            OperatorGrid.Start();
        }

        /// <summary>
        /// Claims only Return and Escape as handled; other keys return false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;

            switch (Key)
            {
                case Key.Return:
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
            // Skipped for an invalid window or an empty grid, so RetParams stays unchanged.
            if (this.IsValid() && OperatorGrid.HasRows())
            {
                try
                {
                    // A missing field throws before Cancelled is cleared and before Close. If only
                    // NAME is missing, ID has already been written.
                    FieldValue FV = OperatorGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                        RetParams.ID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    FV = OperatorGrid.GetCurrentFieldValue("NAME");

                    if (FV.Present)
                        RetParams.Name = (string)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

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
            OperatorGrid.Focus();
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

        /// <summary>
        /// Selects the current row only if it already has the given ID; it never moves the grid.
        /// With the cursor on ID 7, TrySelect(7) fills RetParams and closes, while TrySelect(3)
        /// does nothing. It also does nothing when AutoSelect is off, the window is invalid or the
        /// grid is empty.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && this.IsValid() && OperatorGrid.HasRows())
            {
                try
                {
                    FieldValue FV = OperatorGrid.GetCurrentFieldValue("ID");

                    // A missing ID is passed over silently here, whereas Select reports it as a
                    // read error.
                    if (FV.Present)
                    {
                        if ((int)FV.Value == ID)
                        {
                            Select();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the load path, errors here do not call Invalidate().
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }
    }
}
