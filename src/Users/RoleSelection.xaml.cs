/*
 * Lets the user pick one role from the ONEX.ROLE table and hands the choice back through
 * RetParams. On load the grid is built and pointed at the table. When RetParams already holds a
 * positive ID, the grid moves to that role. Enter or the Select button copies the current row's ID
 * and NAME into RetParams, sets Cancelled to false and closes the window. Escape or Cancel closes
 * without touching RetParams, so the caller must assign RetParams before showing the window and
 * read it after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Users
{
    public partial class RoleSelection
    {
        /// <summary>
        /// Shared with the caller. It is read on load to preselect a row and written by Select.
        /// Cancelled is only ever set to false here, so a cancelled or failed pick leaves it as the
        /// caller set it.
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

                // IDs of 0 or below skip the reposition. RepositionNew takes the key as text, so
                // ID 12 is passed as "12".
                if (RetParams.ID > 0)
                {
                    RoleGrid.RepositionNew(RetParams.ID.ToString());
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
            DGridColumn Column = new(DGridColumnType.TextBox, RoleGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 360,
                FillGrid = true
            };
            RoleGrid.Columns.Add(Column);
            // Hidden primary key column: it is not shown, but Select still reads it through
            // GetCurrentFieldValue("ID").
            Column = new(DGridColumnType.TextBox, RoleGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            RoleGrid.Columns.Add(Column);
            RoleGrid.ProcessKey = ProcessKey;

            RoleGrid.BrowseData = new SQLBrowse(RoleGrid, ConnectionString.Database, "ONEX.ROLE", null, null);

            // Start runs last, after the columns, the key handler and the data source are
            // assigned.
            RoleGrid.Start();
        }
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Only Enter and Escape are reported as handled (true). Every other key returns false.
            bool retValue = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    retValue = true;
                    break;
                case Key.Escape:
                    Cancel();
                    retValue = true;
                    break;
            }

            return retValue;
        }
        private void Select()
        {
            // On an empty grid, or when IsValid() fails, nothing is read and the window stays
            // open.
            if (this.IsValid() && RoleGrid.HasRows())
            {
                try
                {
                    FieldValue FV = RoleGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        RetParams.ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Both fields must be present. If NAME is missing after ID was read,
                    // RetParams.ID is already overwritten while Cancelled keeps its earlier value.
                    FV = RoleGrid.GetCurrentFieldValue("NAME");

                    if (FV.Present)
                    {
                        RetParams.Name = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    RetParams.Cancelled = false;

                    Close();
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, this.Title);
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
        #region Events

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
        #endregion
    }
}
