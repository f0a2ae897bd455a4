/*
 * Picker window over the same ONEX.UQC list. The caller sets RetParams before showing it, and an
 * ID > 0 makes the grid start on that row. Enter or Select copies the current ID and UNIT into
 * RetParams, clears Cancelled and closes the window. Escape, Cancel and the close handler close it
 * without touching RetParams. New UQC opens the UQC window as a modal dialog and then moves the
 * grid to the record it created, or refreshes the grid if none was created.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class UQCSelection : Window
    {
        /// <summary>
        /// Used both as input and as output. It must be assigned before the window loads, because
        /// Window_Loaded reads its ID.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public UQCSelection()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // With an ID of 0 or below, the grid keeps whatever position Start gave it.
                if (RetParams.ID > 0)
                    UQCGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception Excep)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Excep, this.Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Add columns

            DGridColumn Col = new(DGridColumnType.TextBox, UQCGrid);
            {
                Col.DataType = DGridDataType.String;
                Col.Header = "Unit";
                Col.Footer = "";
                Col.FieldName = "UNIT";
                Col.IsSortColumn = true;

                UQCGrid.Columns.Add(Col);
            }

            Col = new(DGridColumnType.TextBox, UQCGrid);
            {
                Col.DataType = DGridDataType.String;
                Col.Header = "Name";
                Col.Footer = "";
                Col.FieldName = "NAME";
                Col.Width = 300;

                UQCGrid.Columns.Add(Col);
            }

            Col = new(DGridColumnType.TextBox, UQCGrid);
            {
                Col.DataType = DGridDataType.Integer;
                Col.Header = "ID";
                Col.Footer = "";
                Col.FieldName = "ID";
                Col.IsPrimaryKey = true;
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Center;

                UQCGrid.Columns.Add(Col);
            }

            // Details Grid Properties

            UQCGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            UQCGrid.BrowseData = new SQLBrowse(UQCGrid, ConnectionString.Database, "ONEX.UQC");

            UQCGrid.Start();
        }

        // Key

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Returns true only for Enter and Escape. Every other key returns false.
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
            return Done;
        }

        // Select
        private void Select()
        {
            // Does nothing when the window is not valid or the grid is empty, so RetParams stays
            // unchanged.
            if (this.IsValid() && UQCGrid.HasRows())
            {
                try
                {
                    FieldValue FldVlu = UQCGrid.GetCurrentFieldValue("ID");

                    if (FldVlu.Present)
                        RetParams.ID = (int)FldVlu.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    FldVlu = UQCGrid.GetCurrentFieldValue("UNIT");

                    if (FldVlu.Present)
                        RetParams.Name = (string)FldVlu.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cancelled is cleared only here, after both values have been read, so the
                    // caller can rely on it to tell a real selection apart.
                    RetParams.Cancelled = false;

                    this.Close();
                }
                catch (Exception Excep)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Excep, this.Title);
                }
            }
        }

        // Cancel
        private void Cancel()
        {
            // Closing by any route other than Select leaves RetParams.Cancelled as the caller set
            // it.
            this.Close();
        }

        // PushFocus
        public void PushFocus()
        {
            UQCGrid.Focus();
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

        private void New_UQC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UQC UQ = new()
                {
                    Owner = this
                };

                UQ.ShowDialog();

                // LastID > 0 means a record was created in the dialog. For example, if it is 17
                // the grid moves to "17". Otherwise the grid is refreshed to pick up any edits or
                // deletes.
                if (UQ.LastID > 0)
                    UQCGrid.RepositionNew(UQ.LastID.ToString());
                else
                    UQCGrid.RepositionRefresh();
            }
            catch (Exception Excep)
            {
                ExceptionMessage.ShowError(Excep, "Error");
            }

            PushFocus();
        }
    }
}
