using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Documents {

    public partial class GoodsGST : Window {

        /// <summary>
        /// Must be set before the window loads; Goods, MainTax, FullITC, GenBox and the tax lines
        /// are all read from it.
        /// </summary>
        public InvetoryObject I;
        public bool Started = false;

        public GoodsGST() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                this.Caption.Content = "Goods or Service : " + this.I.Goods.Name + " [ " + Settings.Global.TaxSystem + " : " + I.MainTax + "% ]";
                this.ITC.IsChecked = this.I.FullITC;
                // The ITC box is hidden when the GenBox tax panel's ITC control is disabled, and
                // that hidden state also blocks ITC edits in TaxGridProcessKey.
                if (this.I.GenBox.TaxPanel.ITC.IsEnabled == false) {
                    this.ITC.Visibility = Visibility.Collapsed;
                }
                this.StartGrid();
                this.SetTotals();
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, "Error");
            }
            // Set even when loading failed; from here on, ITC_Checked acts on changes.
            this.Started = true;
            this.PushFocus();
        }

        public void PushFocus() {
            this.TAXGrid.Focus();
        }

        public void StartGrid() {
            DGridColumn column;
            column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Tax Type";
            column.FieldName = "Name";
            column.FillGrid = true;
            this.TAXGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Taxable";
            column.ToolTip = "Taxable Amount";
            column.FieldName = "Taxable";
            column.MinWidth = 84;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.TAXGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Rate";
            column.FieldName = "Rate";
            column.MinWidth = 72;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.TAXGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Tax";
            column.FieldName = "Tax";
            column.MinWidth = 84;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.TAXGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "ITC";
            column.ToolTip = "Available Input Tax Credit";
            column.FieldName = "ITC";
            column.MinWidth = 84;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.TAXGrid.Columns.Add(column);

            // Data
            this.TAXGrid.BrowseData = new BrowseList(this.TAXGrid, GSTObjectWrapper.GetGSTObjectWrappers(this.I));
            // Key handling and edit commits go through the two handlers below.
            this.TAXGrid.ProcessKey = new DGridProcessKey(TaxGridProcessKey);
            this.TAXGrid.ProcessData = new DGridProcessData(TaxGridProcessData);
            this.TAXGrid.Start();
        }

        /// <summary>
        /// Adds the nullable Tax and ITC of every wrapper and skips nulls; for example, taxes of 9
        /// and 9 with ITC values of 9 and null give footers of 18 and 9.
        /// </summary>
        public void SetTotals() {
            try {
                decimal totalTax = 0;
                decimal totalITC = 0;
                foreach (GSTObjectWrapper wrapper in ((BrowseList)this.TAXGrid.BrowseData).List) {
                    if (wrapper.Tax.HasValue) {
                        totalTax += wrapper.Tax.Value;
                    }
                    if (wrapper.ITC.HasValue) {
                        totalITC += wrapper.ITC.Value;
                    }
                }
                this.TAXGrid.GetColumn("Tax").Footer = totalTax.ToString(Settings.Global.NumberFormat);
                this.TAXGrid.GetColumn("ITC").Footer = totalITC.ToString(Settings.Global.NumberFormat);
                this.TAXGrid.RefreshGrid();
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        /// <summary>
        /// An edit opens only when all of these hold: the key is an edit key or Enter, and edit
        /// keys are ignored while Alt is held; the column is ITC; the box is visible and unchecked;
        /// and the line's tax is above 0. Enter is always returned as handled, even when no edit
        /// opens.
        /// </summary>
        public bool TaxGridProcessKey(DGrid grid, Key key) {
            bool Handled = false;
            DGridColumn GridColumn = grid.ActiveColumns[grid.CurrentColumn];
            GSTObjectWrapper wrapper = (GSTObjectWrapper)grid.GetCurrentDataObject();
            try {
                bool canEdit = DGrid.IsEditKey(key);
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) {
                    canEdit = false;
                }
                if (!Handled) {
                    if (canEdit || key == Key.Enter) {
                        if (GridColumn.FieldName == "ITC") {
                            if (this.ITC.Visibility == Visibility.Visible) {
                                if (this.ITC.IsChecked.Value == false) {
                                    if (wrapper.GST.Tax > 0) {
                                        // Opens a number box on the current cell and passes the
                                        // pressed key along.
                                        this.TAXGrid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                        Handled = true;
                                    }
                                }
                            }
                        }
                        if (key == Key.Enter) {
                            Handled = true;
                        }
                    }
                }
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, "Error");
            }
            return Handled;
        }

        /// <summary>
        /// Accepts an ITC up to the line's tax; with a tax of 9.00, an entry of 9.00 is stored,
        /// while 9.01 shows a message and leaves the ITC unchanged. It returns true either way.
        /// </summary>
        public bool TaxGridProcessData(DGrid grid, DGridEditBoxType EditType) {
            GSTObjectWrapper wrapper = (GSTObjectWrapper)grid.EditObject;
            try {
                if (grid.EditColumn.FieldName == "ITC") {
                    if (grid.NumberBox.Amount <= wrapper.GST.Tax) {
                        wrapper.GST.ITC = grid.NumberBox.Amount;
                        SetTotals();
                    } else {
                        MessageBox.Show("Input Tax Credit (ITC)\ncan not be greater than tax !", "ITC", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, "Error");
            }
            return true;
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// After load, copies the box state into I.FullITC. When it is on, each line's ITC is set
        /// to its full tax. Turning it off leaves the existing ITC values as they are. Focus goes
        /// back to the grid in every case.
        /// </summary>
        private void ITC_Checked(object sender, RoutedEventArgs e) {
            if (this.Started) {
                this.I.FullITC = this.ITC.IsChecked.Value;
                if (this.I.FullITC) {
                    foreach (GSTObjectWrapper wrapper in ((BrowseList)this.TAXGrid.BrowseData).List) {
                        wrapper.GST.ITC = wrapper.GST.Tax;
                    }
                }
                this.SetTotals();
            }
            this.PushFocus();
        }

    }

}
