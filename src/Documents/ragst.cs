/*
 * Displays and edits the tax lines in an AdvanceGST object, along with its advance/refund choice
 * and supply type. The caller must set AdvanceGST before the window loads. Window_Loaded copies
 * AdvanceType and SupplyTypeID into the radio buttons and combo box, then binds the grid to
 * AdvanceGST.T. New and Edit pass the same AdvanceGST to a NewEditAdvance dialog and refresh the
 * grid afterwards, while Delete removes the current row directly. Only the Close button writes the
 * chosen options back onto AdvanceGST, through ARInOut.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class RAGST : Window
    {
        #region Variables

        /// <summary>
        /// Set by the caller before the window is shown. Window_Loaded reads it without a null
        /// check, and every change made in this window goes to this shared object.
        /// </summary>
        public AdvanceGST AdvanceGST;
        /// <summary>
        /// Becomes true only at the end of Window_Loaded, after the options have been set from
        /// AdvanceGST and the grid has been built.
        /// </summary>
        public bool Started = false;

        #endregion

        #region Constructor Destructor
        public RAGST()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Form

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Caption.Content = "Advance and " + Settings.Global.TaxSystem;

                // Any AdvanceType other than "A", including an empty one, selects Refund.
                if (AdvanceGST.AdvanceType == "A")
                {
                    Advance.IsChecked = true;
                }
                else
                {
                    Refund.IsChecked = true;
                }

                // Finds the supply type whose ID equals the stored SupplyTypeID and selects the
                // same index in the combo box. This requires the combo box to list
                // Settings.TaxSystem.SupplyTypes in the same order. If no ID matches, the
                // selection is left unchanged.
                for (int i = 0; i < Settings.TaxSystem.SupplyTypes.Count; i++)
                {
                    if (Settings.TaxSystem.SupplyTypes[i].ID == (int)AdvanceGST.SupplyTypeID)
                    {
                        SupplyTypes.SelectedIndex = i;
                        break;
                    }
                }

                // For any document other than a receipt or payment, the type choice is locked.
                // Advance is hidden and Refund is relabelled Adjustments and checked, so ARInOut
                // will later store "R".
                if (AdvanceGST.Document.DocumentType != DocumentType.Receipt && AdvanceGST.Document.DocumentType != DocumentType.Payment)
                {
                    ControlsPanel.IsEnabled = false;
                    Advance.Visibility = Visibility.Collapsed;
                    Refund.Content = "Adjustments";
                    Refund.IsChecked = true;
                }

                StartGrid();
            }
            catch (Exception Ex)
            {
                // An error is shown but loading continues, so the view-mode lock below still
                // applies and Started is still set.
                ExceptionMessage.ShowError(Ex, "Error");
            }

            // In view mode the options panel and the New, Edit and Delete buttons are disabled.
            // Close stays usable and still runs ARInOut.
            if (AdvanceGST.IsViewMode)
            {
                ControlsPanel.IsEnabled = false;
                NewButton.IsEnabled = false;
                EditButton.IsEnabled = false;
                DeleteButton.IsEnabled = false;
            }

            Started = true;
            PushFocus();
        }

        #endregion

        #region Functions

        public void PushFocus()
        {
            RAGrid.Focus();
        }

        /// <summary>
        /// Adds seven columns in display order, each bound by FieldName to a column of
        /// AdvanceGST.T. Only HSNNAME fills the remaining width, and the money columns use the
        /// global decimal count and number format. BrowseData must be assigned before Start is
        /// called, because Start works on that data source.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn ColumnObject = new DGridColumn(DGridColumnType.TextBox, RAGrid);
            ColumnObject.DataType = DGridDataType.String;
            ColumnObject.Header = "HSN/SAC";
            ColumnObject.FieldName = "HSNNAME";
            ColumnObject.FillGrid = true;
            RAGrid.Columns.Add(ColumnObject);

            // Icon column for the GS field, which the tooltip describes as goods or service.
            ColumnObject = new DGridColumn(DGridColumnType.IconBox, RAGrid);
            ColumnObject.Header = "T";
            ColumnObject.Footer = "";
            ColumnObject.ToolTip = "Goods or Service";
            ColumnObject.FieldName = "GS";
            ColumnObject.HorizontalContentAlignment = HorizontalAlignment.Center;
            RAGrid.Columns.Add(ColumnObject);

            ColumnObject = new DGridColumn(DGridColumnType.TextBox, RAGrid);
            ColumnObject.DataType = DGridDataType.Decimal;
            ColumnObject.Header = "Taxable";
            ColumnObject.ToolTip = "Taxable Amount";
            ColumnObject.FieldName = "TAXABLE";
            ColumnObject.MinWidth = 84;
            ColumnObject.Decimals = Settings.Global.Decimals;
            ColumnObject.FormatString = Settings.Global.NumberFormat;
            ColumnObject.HorizontalContentAlignment = HorizontalAlignment.Right;
            RAGrid.Columns.Add(ColumnObject);

            ColumnObject = new DGridColumn(DGridColumnType.TextBox, RAGrid);
            ColumnObject.DataType = DGridDataType.String;
            // The header follows the configured tax system name, as the window caption does.
            ColumnObject.Header = Settings.Global.TaxSystem;
            ColumnObject.FieldName = "MAINTAXNAME";
            RAGrid.Columns.Add(ColumnObject);

            ColumnObject = new DGridColumn(DGridColumnType.TextBox, RAGrid);
            ColumnObject.DataType = DGridDataType.Decimal;
            ColumnObject.Header = "Cess";
            ColumnObject.FieldName = "CESS";
            ColumnObject.MinWidth = 72;
            ColumnObject.Decimals = Settings.Global.Decimals;
            ColumnObject.FormatString = Settings.Global.NumberFormat;
            ColumnObject.HorizontalContentAlignment = HorizontalAlignment.Right;
            RAGrid.Columns.Add(ColumnObject);

            ColumnObject = new DGridColumn(DGridColumnType.TextBox, RAGrid);
            ColumnObject.DataType = DGridDataType.Decimal;
            ColumnObject.Header = "S. Cess";
            ColumnObject.ToolTip = "State Cess";
            ColumnObject.FieldName = "SPLCESS";
            ColumnObject.MinWidth = 72;
            ColumnObject.Decimals = Settings.Global.Decimals;
            ColumnObject.FormatString = Settings.Global.NumberFormat;
            ColumnObject.HorizontalContentAlignment = HorizontalAlignment.Right;
            RAGrid.Columns.Add(ColumnObject);

            ColumnObject = new DGridColumn(DGridColumnType.TextBox, RAGrid);
            ColumnObject.DataType = DGridDataType.Decimal;
            ColumnObject.Header = "NAV Cess";
            ColumnObject.ToolTip = "Non-Advol Cess";
            ColumnObject.FieldName = "NONADVOLCESS";
            ColumnObject.MinWidth = 72;
            ColumnObject.Decimals = Settings.Global.Decimals;
            ColumnObject.FormatString = Settings.Global.NumberFormat;
            ColumnObject.HorizontalContentAlignment = HorizontalAlignment.Right;
            RAGrid.Columns.Add(ColumnObject);

            RAGrid.BrowseData = new BrowseTable(RAGrid, AdvanceGST.T);
            RAGrid.Start();
        }

        /// <summary>
        /// ARInOut runs before Close so the chosen options are stored. Closing the window any other
        /// way leaves AdvanceGST's type fields as they were.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            ARInOut();
            Close();
        }

        /// <summary>
        /// Writes the UI choices back to AdvanceGST. On a receipt with Advance checked, AdvanceType
        /// becomes "A" and InOut becomes "O". On a payment with Advance checked, InOut becomes "I".
        /// With Refund checked, the InOut values are swapped. For other document types InOut is
        /// left unchanged.
        /// </summary>
        private void ARInOut()
        {
            // Expects the combo box's selected value to be a SupplyType; with none selected the
            // stored supply type is kept.
            if (SupplyTypes.SelectedValue != null)
                AdvanceGST.SupplyTypeID = (SupplyTypeID)((SupplyType)SupplyTypes.SelectedValue).ID;
            // IsChecked is nullable, and null counts as unchecked, which gives "R".
            AdvanceGST.AdvanceType = Advance.IsChecked.GetValueOrDefault() ? "A" : "R";

            if (AdvanceGST.Document.DocumentType == DocumentType.Receipt)
                AdvanceGST.InOut = AdvanceGST.AdvanceType == "A" ? "O" : "I";

            if (AdvanceGST.Document.DocumentType == DocumentType.Payment)
                AdvanceGST.InOut = AdvanceGST.AdvanceType == "A" ? "I" : "O";
        }

        #endregion

        #region Taxes

        /// <summary>
        /// The dialog gets the shared AdvanceGST and no current row. If it is not cancelled, the
        /// grid moves to the row the dialog reports.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NewEditAdvance WindowObject = new NewEditAdvance();
                WindowObject.AdvanceGST = AdvanceGST;
                WindowObject.Owner = this;
                WindowObject.ShowDialog();

                if (!WindowObject.IsCancelled)
                {
                    RAGrid.RepositionTableNewRow(WindowObject.CurrentRow);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            // Focus returns to the grid whether the dialog was confirmed, cancelled or failed.
            PushFocus();
        }

        /// <summary>
        /// Does nothing when the grid is empty. The current data row is passed to the dialog, and
        /// on confirmation the grid is refreshed rather than repositioned.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RAGrid.HasRows())
                {
                    NewEditAdvance WindowObject = new NewEditAdvance();
                    WindowObject.AdvanceGST = AdvanceGST;
                    WindowObject.CurrentRow = RAGrid.GetCurrentDataRow();
                    WindowObject.Owner = this;
                    WindowObject.ShowDialog();

                    if (!WindowObject.IsCancelled)
                    {
                        RAGrid.RefreshGrid();
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            PushFocus();
        }

        /// <summary>
        /// Removes the current row at once, with no confirmation prompt, and only when the grid has
        /// rows.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RAGrid.HasRows())
                {
                    RAGrid.DeleteTableRow();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            PushFocus();
        }

        #endregion
    }
}
