/*
 * Shows a lookup window that lists the rows of a table chosen by RetParams.EWAYIOVCType and hands
 * the chosen row back through RetParams. The caller must fill RetParams before the window loads.
 * Loading builds two grid columns, binds the grid to the table and, when RetParams.ID is positive,
 * moves to that row. Enter or the select button copies the current row's ID and NAME into
 * RetParams, clears Cancelled and closes the window. Escape or the close controls just close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for EWAYIOVCSelection.xaml
    /// </summary>
    public partial class EWAYIOVCSelection : Window
    {
        /// <summary>
        /// Serves as both input and output. EWAYIOVCType and ID are read on load, and ID, Name and
        /// Cancelled are written on selection. It must be set before the window is shown, because
        /// load reads it outside any try block.
        /// </summary>
        public ReturnValue RetParams;
        public EWAYIOVCSelection()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "Select " + Utility.GetEWAYIOVCName(RetParams.EWAYIOVCType);

            try
            {
                StartGrid();
                // With an ID of zero or less, the grid is left wherever Start placed it.
                if (RetParams.ID > 0)
                    EWAYIOVCGrid.RepositionNew(RetParams.ID.ToString());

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
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, EWAYIOVCGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.Width = 360;
            Col.IsSortColumn = true;
            EWAYIOVCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, EWAYIOVCGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // The column is hidden from the user but still fetched, so Select can read the row's
            // ID and cast it to int.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            EWAYIOVCGrid.Columns.Add(Col);

            EWAYIOVCGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            // The table name is prefixed with "ONEX.". Start must come after the columns, key
            // handler and browse source are all set up.
            EWAYIOVCGrid.BrowseData = new SQLBrowse(EWAYIOVCGrid, ConnectionString.Database,  "ONEX." +  Utility.GetEWAYIOVCTable(RetParams.EWAYIOVCType), null, null);

            EWAYIOVCGrid.Start();

        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed;

            Processed = false;
            // Returning true for Enter and Escape tells the grid the key was handled. Every other
            // key returns false and is left to the grid.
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
            if (this.IsValid() && EWAYIOVCGrid.HasRows())
            {
                try
                {
                    FieldValue Field;

                    Field = EWAYIOVCGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                        RetParams.ID = (int)Field.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Field = EWAYIOVCGrid.GetCurrentFieldValue("NAME");
                    if (Field.Present)
                        RetParams.Name = (string)Field.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // This is reached only after both fields were read, so a missing field leaves
                    // Cancelled as it was and the window stays open.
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
        /// Closing without a choice leaves RetParams.Cancelled untouched, so the caller sees
        /// whatever value it set beforehand.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            this.EWAYIOVCGrid.Focus();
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
            // Focus returns to the grid when Select did not close the window, for example with no
            // rows or after a read error.
            PushFocus();
        }
    }
}
