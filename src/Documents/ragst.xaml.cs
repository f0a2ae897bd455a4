/*
 * Shows and edits the advance, refund or adjustment tax lines held in an AdvanceGST object for one
 * document. AdvanceGST must be assigned before the window loads. On load, the radio buttons and
 * supply-type list are set from it, the choice is locked to adjustments for document types other
 * than receipt and payment, and the grid is bound to its table T. New and Edit open a
 * NewEditAdvance dialog that shares the same AdvanceGST, and Delete removes the current row.
 * Closing writes the chosen supply type and direction back to AdvanceGST.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class RAGST : Window
    {
        /// <summary>
        /// Read throughout Window_Loaded, including the view-mode check that sits outside the try
        /// block, so it has to be set before Show or ShowDialog.
        /// </summary>
        public AdvanceGST AdvanceGST;
        /// <summary>
        /// Becomes true only at the very end of Window_Loaded, after the grid is started and any
        /// view-mode lockout has been applied.
        /// </summary>
        public bool Started;

        public RAGST()
        {
            InitializeComponent();
            this.SetWindowProperties();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Caption.Content = "Advance and " + Settings.Global.TaxSystem;

                // Any AdvanceType other than "A", including null or an empty value, selects
                // Refund.
                if (AdvanceGST.AdvanceType == "A")
                    Advance.IsChecked = true;
                else
                    Refund.IsChecked = true;

                // Selects the supply type by matching ID rather than by position. If no ID
                // matches, SelectedIndex stays unset and ARInOut keeps the stored supply type.
                for (int i = 0; i < Settings.TaxSystem.SupplyTypes.Count; i++)
                {
                    if (Settings.TaxSystem.SupplyTypes[i].ID == (int)AdvanceGST.SupplyTypeID)
                    {
                        SupplyTypes.SelectedIndex = i;
                        break;
                    }
                }

                // For any other document type the dialog is fixed to adjustments: Refund is
                // relabelled and checked, so ARInOut stores "R". Neither InOut branch in ARInOut
                // applies, so the stored InOut is left unchanged.
                if (AdvanceGST.Document.DocumentType != DocumentType.Receipt && AdvanceGST.Document.DocumentType != DocumentType.Payment)
                {
                    ControlsPanel.IsEnabled = false;
                    Advance.Visibility = Visibility.Collapsed;
                    Refund.Content = "Adjustments";
                    Refund.IsChecked = true;
                }

                // Inside the try block, so a failure while setting the controls above also skips
                // building the grid.
                StartGrid();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }

            // Placed after the try/catch, so view mode still disables editing even when loading
            // failed partway.
            if (AdvanceGST.IsViewMode)
            {
                ControlsPanel.IsEnabled = false;
                NewButton.IsEnabled = false;
                EditButton.IsEnabled = false;
                DeleteButton.IsEnabled = false;
            }

            Started = true;

            this.PushFocus();
        }

        public void PushFocus()
        {
            RAGrid.Focus();
        }

        /// <summary>
        /// Adds seven columns whose FieldName values must match the column names of AdvanceGST.T,
        /// then binds the grid to that table through BrowseTable. Edits made by the dialogs and
        /// Delete therefore land directly in AdvanceGST.T.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn c;

            c = new DGridColumn(DGridColumnType.TextBox, this.RAGrid);
            c.DataType = DGridDataType.String;
            c.Header = "HSN/SAC";
            c.FieldName = "HSNNAME";
            c.FillGrid = true;
            RAGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.IconBox, this.RAGrid);
            c.Header = "T";
            c.Footer = "";
            c.ToolTip = "Goods or Service";
            c.FieldName = "GS";
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            RAGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, this.RAGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Taxable";
            c.ToolTip = "Taxable Amount";
            c.FieldName = "TAXABLE";
            c.MinWidth = 84;
            // The decimal columns all take their precision and display format from the global
            // settings, so amounts match the rest of the program.
            c.Decimals = Settings.Global.Decimals;
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            RAGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, this.RAGrid);
            c.DataType = DGridDataType.String;
            // The header follows the configured tax system name, the same text used in the window
            // caption.
            c.Header = Settings.Global.TaxSystem;
            c.FieldName = "MAINTAXNAME";
            RAGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, this.RAGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Cess";
            c.FieldName = "CESS";
            c.MinWidth = 72;
            c.Decimals = Settings.Global.Decimals;
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            RAGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, this.RAGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "S. Cess";
            c.ToolTip = "State Cess";
            c.FieldName = "SPLCESS";
            c.MinWidth = 72;
            c.Decimals = Settings.Global.Decimals;
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            RAGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, this.RAGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "NAV Cess";
            c.ToolTip = "Non-Advol Cess";
            c.FieldName = "NONADVOLCESS";
            c.MinWidth = 72;
            c.Decimals = Settings.Global.Decimals;
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            RAGrid.Columns.Add(c);

            RAGrid.BrowseData = new BrowseTable(RAGrid, this.AdvanceGST.T);
            RAGrid.Start();
        }

        private void Close_Click(object sender, RoutedEventArgs args)
        {
            // Writes the supply type and direction back to AdvanceGST before closing. It runs even
            // in view mode, and keeps the stored supply type if none is selected.
            ARInOut();
            this.Close();
        }

        /// <summary>
        /// Derives InOut from the document type and the advance/refund choice. For example, a
        /// Receipt marked Advance gets "O" and a Receipt marked Refund gets "I"; a Payment reverses
        /// this, giving Advance "I" and Refund "O". Other document types keep whatever InOut they
        /// had.
        /// </summary>
        private void ARInOut()
        {
            // The cast assumes the list items are SupplyType objects; the same collection is
            // searched by ID in Window_Loaded.
            if (SupplyTypes.SelectedValue != null)
                AdvanceGST.SupplyTypeID = (SupplyTypeID)((SupplyType)SupplyTypes.SelectedValue).ID;

            if (Advance.IsChecked == true)  AdvanceGST.AdvanceType = "A";
            else                            AdvanceGST.AdvanceType = "R";

            if (AdvanceGST.Document.DocumentType == DocumentType.Receipt)
            {
                if (AdvanceGST.AdvanceType == "A")  this.AdvanceGST.InOut = "O";
                else                                this.AdvanceGST.InOut = "I";
            }

            if (AdvanceGST.Document.DocumentType == DocumentType.Payment)
            {
                if (AdvanceGST.AdvanceType == "A")  this.AdvanceGST.InOut = "I";
                else                                this.AdvanceGST.InOut = "O";
            }
        }

        /// <summary>
        /// The dialog fills NEAdv.CurrentRow with the new row. The grid moves to that row only when
        /// the dialog is not cancelled.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                NewEditAdvance NEAdv = new NewEditAdvance();
                NEAdv.AdvanceGST = this.AdvanceGST;

                NEAdv.Owner = this;
                NEAdv.ShowDialog();

                if (!NEAdv.IsCancelled)
                {
                    RAGrid.RepositionTableNewRow(NEAdv.CurrentRow);
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }

            this.PushFocus();
        }

        /// <summary>
        /// The dialog edits the current row in place, so a refresh is enough to show the change.
        /// Nothing is repositioned.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                    // On an empty grid this does nothing, so Edit never opens the dialog without a
                    // row.
                    if (RAGrid.HasRows())
                    {
                        NewEditAdvance NEAdv = new NewEditAdvance();
                        NEAdv.AdvanceGST = this.AdvanceGST;
                        NEAdv.CurrentRow = RAGrid.GetCurrentDataRow();
                        NEAdv.Owner = this;
                        NEAdv.ShowDialog();
                        if (!NEAdv.IsCancelled)
                        {
                            RAGrid.RefreshGrid();
                        }
                    }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }

            this.PushFocus();
        }

        /// <summary>
        /// Removes the current row from the bound table at once, without asking the user to
        /// confirm.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                    if (RAGrid.HasRows())
                    {
                        RAGrid.DeleteTableRow();
                    }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }

            this.PushFocus();
        }
    }
}
