using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.PriceCategory
{
    /// <summary>
    /// Interaction logic for PriceCategorySelection.xaml
    /// </summary>
    public partial class PriceCategorySelection : Window
    {
        /// <summary>
        /// The caller must set this before showing the window; Loaded reads RetParams.ID and throws
        /// if it is null.
        /// </summary>
        public ReturnValue RetParams
        { get; set; }

        public PriceCategorySelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // A positive ID moves the cursor to the current category; zero or negative starts
                // at the grid's default row.
                if (RetParams.ID > 0)
                {
                    PriceCategoryGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception oError)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(oError, this.Title);
            }

            this.PushFocus();
        }

        /// <summary>
        /// The column setup must finish before Start, which loads the rows from ONEX.PRICECATEGORY.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn dGridColumn;

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, PriceCategoryGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "Name";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "NAME";
            dGridColumn.IsSortColumn = true;
            dGridColumn.Width = 300;
            dGridColumn.FillGrid = true;
            PriceCategoryGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, PriceCategoryGrid);
            dGridColumn.DataType = DGridDataType.Integer;
            dGridColumn.Header = "ID";
            dGridColumn.Footer = "";
            // ID is the hidden primary key used by RepositionNew and read back by Select; NAME is
            // the column shown and sorted.
            dGridColumn.FieldName = "ID";
            dGridColumn.IsPrimaryKey = true;
            dGridColumn.Hidden = true;
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            PriceCategoryGrid.Columns.Add(dGridColumn);

            // Enter and Escape are handled here so keyboard users can select or cancel without the
            // buttons.
            PriceCategoryGrid.ProcessKey = ProcessKey;
            PriceCategoryGrid.BrowseData = new SQLBrowse(PriceCategoryGrid, ConnectionString.Database,
                "ONEX.PRICECATEGORY", null, null);

            PriceCategoryGrid.Start();
        }

        /// <summary>
        /// Process cursor keys
        /// </summary>
        /// <param name="Key">The key.</param>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool RetVal = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    RetVal = true;
                    break;
                case Key.Escape:
                    Cancel();
                    RetVal = true;
                    break;
            }

            // Returning true marks the key as handled; other keys keep their default grid
            // behaviour.
            return RetVal;
        }

        /// <summary>
        /// Select the ID from the grid to the calling window
        /// </summary>
        private void Select()
        {
            // Nothing happens on an empty grid, and the window stays open.
            if (this.IsValid() && PriceCategoryGrid.HasRows())
            {
                try
                {
                    // Both ID and NAME must be present; if either is missing an error is shown and
                    // Cancelled is left as it was.
                    FieldValue fieldValue = PriceCategoryGrid.GetCurrentFieldValue("ID");

                    if (fieldValue.Present)
                        RetParams.ID = (int)fieldValue.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    fieldValue = PriceCategoryGrid.GetCurrentFieldValue("NAME");

                    if (fieldValue.Present)
                        RetParams.Name = (string)fieldValue.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    // Cancelled is cleared only here; every other way of closing leaves it
                    // unchanged for the caller to read.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception oError)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(oError, this.Title);
                }
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        private void Cancel()
        {
            // Cancel only closes the window and leaves RetParams unchanged.
            this.Close();
        }

        /// <summary>
        /// Push focus to allow scanning.
        /// </summary>
        public void PushFocus()
        {
            // Focus goes back to the grid so a scanner or keyboard can keep typing into it.
            PriceCategoryGrid.Focus();
        }

        /// <summary>
        /// Handles the MouseUp event of the Close control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        /// <summary>
        /// Handles the Click event of the Cancel_Click control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Handles the Click event of the Select_Click control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            // After a failed select the window stays open, and focus returns to the grid.
            PushFocus();
        }
    }
}
