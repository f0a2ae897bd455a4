/*
 * Shows the roles from ONEX.ROLE in a sortable grid and lets the user pick one, returning its ID
 * and name through RetParams. The caller sets RetParams before showing the window, and an ID above
 * zero moves the grid to that row at load. Enter or the Select button fills RetParams, clears
 * Cancelled and closes the window. Escape, the Cancel button or the close area only close it,
 * leaving RetParams as the caller set it.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Users
{
    public partial class RoleSelection : Window
    {
        /// <summary>
        /// Must be assigned before load: Window_Loaded reads ID from it, and Select writes ID, Name
        /// and Cancelled into it.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public RoleSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Only positive IDs are looked up, so 0 leaves the grid at its starting position;
                // the ID is passed as text, so 5 becomes "5".
                if (RetParams.ID > 0) RoleGrid.RepositionNew(RetParams.ID.ToString());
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

            Col = new DGridColumn(DGridColumnType.TextBox, RoleGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 360,
                FillGrid = true
            };
            RoleGrid.Columns.Add(Col);

            // Hidden primary-key column: the user does not see it, but Select reads its value
            // under "ID".
            Col = new DGridColumn(DGridColumnType.TextBox, RoleGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            RoleGrid.Columns.Add(Col);

            RoleGrid.ProcessKey = ProcessKey;
            RoleGrid.BrowseData = new SQLBrowse(RoleGrid, ConnectionString.Database, "ONEX.ROLE");
            RoleGrid.Start();
        }

        /// <summary>
        /// Claims only Return and Escape as handled; any other key returns false.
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
            // Does nothing when the window is invalid or the grid is empty, so RetParams is
            // untouched and the dialog stays open.
            if (this.IsValid() && RoleGrid.HasRows())
            {
                try
                {
                    // Both fields must be present. A missing one throws before Cancelled is
                    // cleared and before Close, so the dialog stays open, although ID may already
                    // be written if only NAME is missing.
                    FieldValue FV = RoleGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                        RetParams.ID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    FV = RoleGrid.GetCurrentFieldValue("NAME");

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
            RoleGrid.Focus();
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
    }
}
