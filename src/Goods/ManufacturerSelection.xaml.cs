/*
 * Lets the user pick one manufacturer from a browsable grid and returns its ID and name through
 * RetParams, which the caller assigns before showing the window and reads after it closes. On
 * load, the grid gets a visible name column and a hidden ID key, is fed from ONEX.GOODSCOMPANY,
 * and is positioned on RetParams.ID when that is positive. Enter, the Select button and
 * auto-selection after creating a manufacturer all lead to Select, which fills RetParams and
 * clears Cancelled before closing. Escape and Cancel close without writing anything. Errors are
 * shown to the user, and a failed load invalidates the window, which Select and TrySelect check
 * through IsValid.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class ManufacturerSelection : Window
    {
        /// <summary>
        /// Owned by the caller: ID is read on load as the starting row and written by Select.
        /// Cancelled is only ever set to false here, so the caller's initial value is what remains
        /// when the user cancels.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public ManufacturerSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The underscore makes N the access key, followed by the configured manufacturer term.
            NewMan.Content = "_New " + Settings.Global.Manufacturer;
            try
            {
                StartGrid();
                // Only a positive ID repositions the grid; 0 leaves it on its starting row.
                if (RetParams.ID > 0)
                {
                    ManufacturerGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Focus is given to the grid even after an error, so Enter and Escape still reach
            // ProcessKey.
            PushFocus();
        }

        /// <summary>
        /// The FieldName values NAME and ID are the keys that Select and TrySelect later pass to
        /// GetCurrentFieldValue, so renaming them here affects both methods.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            ManufacturerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // The hidden key column is the value that RepositionNew receives as text and that
            // Select reads back as an int.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ManufacturerGrid.Columns.Add(Column);

            ManufacturerGrid.ProcessKey = ProcessKey;

            ManufacturerGrid.BrowseData = new SQLBrowse(ManufacturerGrid, ConnectionString.Database, "ONEX.GOODSCOMPANY", null, null);

            ManufacturerGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, to mark the key as handled. Any other key
        /// returns false and is left to the grid.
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
            }
            return P;
        }

        /// <summary>
        /// Nothing happens unless the window is valid and the grid has rows. ID is stored before
        /// NAME is checked, so a missing NAME leaves RetParams.ID changed while Cancelled and the
        /// window stay as they were.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && ManufacturerGrid.HasRows())
            {
                try
                {
                    FieldValue F = ManufacturerGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        RetParams.ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = ManufacturerGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        RetParams.Name = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // This is the only place Cancelled becomes false, immediately before closing.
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

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            ManufacturerGrid.Focus();
        }

        #region BUTTON/FIXED_BUTTON EVENTS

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
            // Focus returns to the grid for the case where Select failed and the window stayed
            // open.
            PushFocus();
        }

        #endregion

        #region BUTTON EVENTS

        /// <summary>
        /// Opens the Manufacturers dialog modally and passes it the AutoSelect setting. A positive
        /// LastID moves the grid to that row and may close this window through TrySelect; otherwise
        /// the grid is only refreshed.
        /// </summary>
        private void New_GSG_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Manufacturers Generic = new Manufacturers();
                Generic.AutoSelect = Settings.AutoSelect;
                Generic.Owner = this;
                Generic.ShowDialog();
                if (Generic.LastID > 0)
                {
                    ManufacturerGrid.RepositionNew(Generic.LastID.ToString());
                    TrySelect(Generic.LastID);
                }
                else
                {
                    ManufacturerGrid.RepositionRefresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// Selects only when AutoSelect is on and the current row's ID equals the given one. For
        /// example, with ID 57, if repositioning landed on row 57 the window closes with it; if the
        /// current row is 12, the list stays open.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && this.IsValid() && ManufacturerGrid.HasRows())
            {
                try
                {
                    FieldValue Field = ManufacturerGrid.GetCurrentFieldValue("ID");
                    if (Field.Present && (int)Field.Value == ID)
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
