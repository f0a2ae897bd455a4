/*
 * Lets the user pick a price category from a grid over ONEX.PRICECATEGORY and returns the choice
 * through RetParams, which the caller must set before the window loads. On load the grid is built,
 * placed on RetParams.ID when that is positive, and focused. Enter or Select copies the current
 * row's ID and NAME into RetParams, clears Cancelled and closes. Escape and Cancel only close,
 * leaving RetParams as the caller set it.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.PriceCategory {
    /// <summary>
    /// Interaction logic for PriceCategorySelection.xaml
    /// </summary>
    public partial class PriceCategorySelection {
        // Call By Reference
        public ReturnValue RetParams { get; set; }
        public PriceCategorySelection() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                StartGrid();
                // With an ID of 0 or less the grid keeps its starting position.
                if (RetParams.ID > 0) {
                    PriceCategoryGrid.RepositionNew(RetParams.ID.ToString());
                }
            } catch (Exception exception) {
                this.Invalidate();
                ExceptionMessage.ShowError(exception, Title);
            }
            // Focus moves to the grid whether or not loading failed.
            PushFocus();
        }

        // DGrid 
        public void StartGrid() {
            // NAME is the only visible column and it sorts the grid; ID is added hidden and marked
            // as the primary key. Select reads both columns by their field names.
            DGridColumn IDGridColumn = new DGridColumn(DGridColumnType.TextBox, PriceCategoryGrid);
            IDGridColumn.DataType = DGridDataType.String;
            IDGridColumn.Header = "Name";
            IDGridColumn.Footer = "";
            IDGridColumn.FieldName = "NAME";
            IDGridColumn.IsSortColumn = true;
            IDGridColumn.Width = 300;
            IDGridColumn.FillGrid = true;
            PriceCategoryGrid.Columns.Add(IDGridColumn);
            IDGridColumn = new DGridColumn(DGridColumnType.TextBox, PriceCategoryGrid);
            IDGridColumn.DataType = DGridDataType.Integer;
            IDGridColumn.Header = "ID";
            IDGridColumn.Footer = "";
            IDGridColumn.FieldName = "ID";
            IDGridColumn.IsPrimaryKey = true;
            IDGridColumn.Hidden = true;
            IDGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            PriceCategoryGrid.Columns.Add(IDGridColumn);
            PriceCategoryGrid.ProcessKey = ProcessKey;
            PriceCategoryGrid.BrowseData = new SQLBrowse(PriceCategoryGrid, ConnectionString.Database, tableName: "ONEX.PRICECATEGORY");
            PriceCategoryGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, marking them as handled; every other key returns
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key) {
            bool Return = false;
            switch (Key) {
                case Key.Enter:
                    Select();
                    Return = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Return = true;
                    break;
            }
            return Return;
        }

        private void Select() {
            // Without rows, or when the window is invalid, nothing is read and RetParams stays
            // unchanged.
            if (this.IsValid() && PriceCategoryGrid.HasRows()) {
                try {
                    FieldValue Value = PriceCategoryGrid.GetCurrentFieldValue("ID");
                    if (Value.Present) {
                        // A missing ID or NAME throws before Cancelled is cleared, so an
                        // incomplete read keeps the caller's Cancelled value, though ID may
                        // already have been overwritten.
                        RetParams.ID = (int)Value.Value;
                    } else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = PriceCategoryGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present) {
                        RetParams.Name = (string)Value.Value;
                    } else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    RetParams.Cancelled = false;
                    Close();
                } catch (Exception exception) {
                    this.Invalidate();
                    ExceptionMessage.ShowError(exception, Title);
                }
            }
        }

        private void Cancel() {
            Close();
        }

        public void PushFocus() {
            PriceCategoryGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e) {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e) {
            // Focus is pushed back to the grid after every click, so after a failed or empty
            // selection the keys still go to the grid.
            Select();
            PushFocus();
        }

    }
}
