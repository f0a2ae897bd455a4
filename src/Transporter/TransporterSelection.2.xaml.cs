/*
 * Modal picker over PELRINEX.TRANSPORTER that returns the chosen transporter's ID and name through
 * RetParams, and works like the shipping-method picker. The caller sets RetParams first, and on
 * load a positive ID is preselected. Enter or Select copies the current row and clears Cancelled
 * before closing; Escape, Cancel and the close control leave RetParams unchanged.
 * New_Transporter_Click opens the Tranporters management window on top. Once that window closes,
 * the grid moves to any transporter created there, or otherwise reloads to show edits and
 * deletions.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Transporter
{
    /// <summary>
    /// Interaction logic for TransporterSelection.xaml
    /// </summary>
    public partial class TransporterSelection : Window
    {
        /// <summary>
        /// Set by the caller before the window is shown. ID gives the row to preselect, and once
        /// the window closes, ID, Name and Cancelled carry the result.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public TransporterSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Runs after StartGrid, because the grid holds no data until Start is called.
                if (RetParams.ID > 0)
                    TransporterGrid.RepositionNew(RetParams.ID.ToString());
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
            DGridColumn MyColumn;

            MyColumn = new DGridColumn(DGridColumnType.TextBox, TransporterGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 300,
                FillGrid = true
            };
            TransporterGrid.Columns.Add(MyColumn);

            MyColumn = new DGridColumn(DGridColumnType.TextBox, TransporterGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            TransporterGrid.Columns.Add(MyColumn);
            // Routes Enter and Escape pressed in the grid to this window's Select and Cancel.
            TransporterGrid.ProcessKey = ProcessKey;
            TransporterGrid.BrowseData = new SQLBrowse(TransporterGrid, ConnectionString.Database,
                                                      "PELRINEX.TRANSPORTER", null, null);
            TransporterGrid.Start();
        }

        /// <summary>
        /// Returns true for the two keys it handles so the grid treats them as consumed; all other
        /// keys return false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;

            switch (Key)
            {
                case Key.Enter:    // Select
                    Select();
                    Done = true;
                    break;
                case Key.Escape:    // Cancel
                    Cancel();
                    Done = true;
                    break;
            }
            return Done;
        }


        private void Select()
        {
            // On an empty grid Select does nothing, so Enter on an empty list neither closes the
            // window nor changes RetParams.
            if (this.IsValid() && TransporterGrid.HasRows())
            {
                try
                {
                    FieldValue Value;

                    Value = TransporterGrid.GetCurrentFieldValue("ID");
                    // If either field is missing, an exception is shown and the window stays open
                    // with Cancelled not cleared, even if ID has already been written.
                    if (Value.Present)
                        RetParams.ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = TransporterGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                        RetParams.Name = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);


                    // Set last, only after both values are in place.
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

        /// <summary>
        /// Leaves RetParams exactly as the caller set it.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            TransporterGrid.Focus();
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
            // Restores focus for the case where Select did not close the window.
            PushFocus();
        }

        private void New_Transporter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A fresh Tranporters window is created each time, so LastID reflects only
                // transporters added during this visit.
                Tranporters NewForm = new Tranporters();
                NewForm.Owner = this;
                NewForm.ShowDialog();
                // For example, a LastID of 42 positions the grid on transporter 42. A value of 0
                // means nothing was added, but edits or deletes may have happened there, so the
                // list is refreshed instead.
                if (NewForm.LastID > 0)
                    TransporterGrid.RepositionNew(NewForm.LastID.ToString());
                else
                    TransporterGrid.RepositionRefresh();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }
    }
}
