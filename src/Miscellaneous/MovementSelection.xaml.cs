/*
 * Shows the ONEX.MOVEMENTTYPE table in a browsable grid and hands the chosen row back to the
 * caller through RetParams. The caller must assign RetParams before the window loads, because
 * Window_Loaded reads RetParams.ID to preselect a row and Select writes ID, Name and Cancelled
 * into it. Enter and the Select button both run Select. Escape and Cancel just close, leaving
 * RetParams as the caller set it. The New Movement button opens the Movements dialog and then
 * moves the grid onto the row that dialog created.
 */
using Dorleno;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class MovementSelection : System.Windows.Window
    {
        /// <summary>
        /// Shared with the caller: read on load for the starting row, and written only when Select
        /// succeeds.
        /// </summary>
        public ReturnValue RetParams;

        public MovementSelection()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // An ID above zero moves the grid onto that row by its key text, so reopening with
                // an earlier choice such as ID 7 lands on row "7". Zero or a negative ID leaves
                // the grid at its starting row.
                if (RetParams.ID > 0) MovementGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Runs after the catch as well, so the grid gets focus even when loading failed.
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Grid_Column;

            Grid_Column = new DGridColumn(DGridColumnType.TextBox, MovementGrid);
            Grid_Column.DataType = DGridDataType.String;
            Grid_Column.Header = "Name";
            Grid_Column.Footer = "";
            Grid_Column.FieldName = "NAME";
            Grid_Column.Width = 300;
            Grid_Column.IsSortColumn = true;
            MovementGrid.Columns.Add(Grid_Column);

            Grid_Column = new DGridColumn(DGridColumnType.TextBox, MovementGrid);
            Grid_Column.DataType = DGridDataType.Integer;
            Grid_Column.Header = "ID";
            Grid_Column.Footer = "";
            Grid_Column.FieldName = "ID";
            // The hidden ID column is the grid's primary key, which is what RepositionNew matches
            // when it is given an ID as text.
            Grid_Column.IsPrimaryKey = true;
            Grid_Column.Hidden = true;
            Grid_Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            MovementGrid.Columns.Add(Grid_Column);

            MovementGrid.ProcessKey = ProcessKey;
            MovementGrid.BrowseData = new SQLBrowse(MovementGrid, ConnectionString.Database, "ONEX.MOVEMENTTYPE", null, null);

            // Start comes last, after both columns, the key handler and BrowseData are in place.
            MovementGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
        {
            bool Done = false;
            switch (Key)
            {
                // Only Enter and Escape report Done as true; any other key returns false.
                case System.Windows.Input.Key.Enter: Select(); Done = true; break;
                case System.Windows.Input.Key.Escape: Cancel(); Done = true; break;
            }
            return Done;
        }

        private void Select()
        {
            if (this.IsValid() && MovementGrid.HasRows())
            {
                try
                {
                    // The (int) unboxing needs the field to hold an int exactly. Any other type
                    // throws InvalidCastException, which the catch below shows just like a missing
                    // field.
                    FieldValue Ret = MovementGrid.GetCurrentFieldValue("ID");
                    if (Ret.Present) RetParams.ID = (int)Ret.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Ret = MovementGrid.GetCurrentFieldValue("NAME");
                    if (Ret.Present) RetParams.Name = (string)Ret.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cancelled is set false only here, after both fields were read, so a failed
                    // read keeps the window open and leaves Cancelled untouched.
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
            MovementGrid.Focus();
        }

        private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

        private void New_Movement_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Movements wMovements = new Movements();
                wMovements.Owner = this;
                wMovements.ShowDialog();
                // A LastID above zero means the Movements dialog reported a row, so the grid jumps
                // to it. Otherwise the grid is refreshed in place.
                if (wMovements.LastID > 0)
                    MovementGrid.RepositionNew(wMovements.LastID.ToString());
                else
                    MovementGrid.RepositionRefresh();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }
    }
}
