/*
 * Lets the user pick one user from the ONEX.OPERATOR table and returns the ID and NAME through
 * RetParams. The flow follows the role picker. Load builds the grid and, for a positive
 * RetParams.ID, moves to that row. Enter or Select copies the row, sets Cancelled to false and
 * closes. Escape or Cancel closes and leaves RetParams alone. TrySelect lets the caller confirm a
 * preselected user automatically when Settings.AutoSelect is on.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Users
{
    public partial class UserSelection
    {
        /// <summary>
        /// Must be assigned before the window loads. It carries the preselected ID in and the
        /// chosen ID and NAME out. Only a successful Select sets Cancelled to false.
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

                // A preselection happens only for IDs above 0. The ID is converted to text, so 7
                // becomes "7", before RepositionNew.
                if (RetParams.ID > 0)
                {
                    OperatorGrid.RepositionNew(RetParams.ID.ToString());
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
            DGridColumn Column = new(DGridColumnType.TextBox, OperatorGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 300
            };
            OperatorGrid.Columns.Add(Column);
            // Hidden primary key column, still readable by Select and TrySelect through
            // GetCurrentFieldValue("ID").
            Column = new(DGridColumnType.TextBox, OperatorGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            OperatorGrid.Columns.Add(Column);
            OperatorGrid.ProcessKey = ProcessKey;

            OperatorGrid.BrowseData = new SQLBrowse(OperatorGrid, ConnectionString.Database, "ONEX.OPERATOR", null, null);

            // Start runs after the columns, the key handler and BrowseData are in place.
            OperatorGrid.Start();
        }
        public bool ProcessKey(DGrid Grid, Key Key)
        {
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
            // An empty grid or a failed IsValid() leaves the window open and RetParams untouched.
            if (this.IsValid() && OperatorGrid.HasRows())
            {
                try
                {
                    FieldValue FV = OperatorGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        RetParams.ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // NAME must also be present. If it is missing, ID has already been written
                    // into RetParams while Cancelled stays as it was.
                    FV = OperatorGrid.GetCurrentFieldValue("NAME");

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
            OperatorGrid.Focus();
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

        #region Helpers
        /// <summary>
        /// Selects only when AutoSelect is on and the current row already holds the given ID. For
        /// example, TrySelect(7) with the grid on user 7 calls Select and closes the window. With
        /// the grid on user 5, the window stays open. Unlike the other error paths, a failure here
        /// is shown without invalidating the window.
        /// </summary>
        public void TrySelect(int ID)
        {
            if(Settings.AutoSelect && this.IsValid() && OperatorGrid.HasRows())
            {
                try
                {
                    FieldValue FV = OperatorGrid.GetCurrentFieldValue("ID");
                    if (FV.Present && (int)FV.Value == ID)
                    {
                        Select();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }
        #endregion
    }
}
