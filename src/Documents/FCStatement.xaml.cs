/*
 * Presents a document's totals converted into the currency of the entity's country. On load it
 * builds a decimal format from the country's currency decimals, fills the caption, currency and
 * local and foreign net labels, then builds the statement rows from GenBox and binds them to the
 * grid. The format must be set before StartGrid, since every foreign-currency column takes it,
 * while the local Amount column uses the global number format. Zero foreign values are flagged as
 * null through CoerceAmount.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace Dorleno.Documents
{
    public partial class FCStatement : Window
    {
        #region Private Data Members
        /// <summary>
        /// Fixed-point format for foreign amounts; e.g. a country with 3 currency decimals gives
        /// "F3". It stays empty until Window_Loaded sets it.
        /// </summary>
        string FCFormat = "";

        /// <summary>
        /// Source of the country, exchange rate and net total; the caller must set it before the
        /// window loads.
        /// </summary>
        public GenBox GenBox;
        /// <summary>
        /// Statement rows built from GenBox on load and wrapped as the grid's browse source.
        /// </summary>
        public List<object> FCList;
        #endregion

        #region Constructors
        public FCStatement()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Windows Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FCFormat = "F" + GenBox.EntityObjects.Country.Decimals.ToString();

                Caption.Content = "Country : " + GenBox.EntityObjects.Country.Name;

                // The exchange rate is always shown with six decimals, set apart from the currency
                // by ten spaces.
                Currency.Content = "Currency : " + GenBox.EntityObjects.Country.CurrencyName + " ( " + GenBox.EntityObjects.Country.CurrencySymbol + " )" + new String(' ',10) + "Exchange Rate : " + GenBox.GeneralPanel.Exchange.Amount.ToString("F6");

                LocalCurrency.Content = Settings.Global.CurrencyName + " ( " + Settings.Global.CurrencySymbol + " ) :";
                // The net in local currency, taken from the same GenBox.Net that the foreign
                // figure divides.
                Local.Content = GenBox.Net.ToString(Settings.Global.NumberFormat);

                ForeignCurrency.Content = GenBox.EntityObjects.Country.CurrencyName + " ( " + GenBox.EntityObjects.Country.CurrencySymbol + " ) :";

                // Net is divided by the exchange rate, so the rate is read as local units per
                // foreign unit; e.g. Net 8250 at rate 82.5 gives 100.000 in "F3". A zero or
                // negative rate skips the division and shows the local net unconverted in the
                // foreign format.
                if(GenBox.GeneralPanel.Exchange.Amount > 0)
                {
                    Foreign.Content = ((GenBox.Net) / GenBox.GeneralPanel.Exchange.Amount).ToString(FCFormat);
                }
                else
                {
                    Foreign.Content = GenBox.Net.ToString(FCFormat);
                }

                // Rows must exist before StartGrid, which wraps this list in the grid's
                // BrowseList.
                FCList = ForeignCurrencyObject.ForeignCurrencyObjects(GenBox);
                StartGrid();
            }
            catch (Exception e1)
            {
                // An error in any step above leaves the labels or grid partly filled before the
                // message is shown; focus still moves to the grid afterwards.
                this.Invalidate();

                ExceptionMessage.ShowError(e1, Title);
            }

            PushFocus();
        }
        #endregion

        #region Private Functions
        public void PushFocus()
        {
            FCGrid.Focus();
        }
        #endregion

        #region Grid
        /// <summary>
        /// Builds one text column for the row name, one local-currency Amount column, and six
        /// foreign-currency columns that share the country's decimals, FCFormat and CoerceAmount,
        /// then binds FCList.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, FCGrid);

            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.FieldName = "Name";
            C.FillGrid = true;

            FCGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, FCGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.FieldName = "Amount";
            // The Amount tooltip names the local currency, while the columns after it name the
            // country's currency.
            C.ToolTip = Settings.Global.CurrencyName + " ( " + Settings.Global.CurrencySymbol + " )";
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            FCGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, FCGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Rate";
            C.FieldName = "Rate";
            C.ToolTip = GenBox.EntityObjects.Country.CurrencyName + " ( " + GenBox.EntityObjects.Country.CurrencySymbol + " )";
            C.CoerceDecimal = CoerceAmount;
            C.Decimals = GenBox.EntityObjects.Country.Decimals;
            C.FormatString = FCFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            FCGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, FCGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Debit";
            C.FieldName = "Debit";
            C.ToolTip = GenBox.EntityObjects.Country.CurrencyName + " ( " + GenBox.EntityObjects.Country.CurrencySymbol + " )";
            C.CoerceDecimal = CoerceAmount;
            C.Decimals = GenBox.EntityObjects.Country.Decimals;
            C.FormatString = FCFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            FCGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, FCGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Credit";
            C.FieldName = "Credit";
            C.ToolTip = GenBox.EntityObjects.Country.CurrencyName + " ( " + GenBox.EntityObjects.Country.CurrencySymbol + " )";
            C.CoerceDecimal = CoerceAmount;
            C.Decimals = GenBox.EntityObjects.Country.Decimals;
            C.FormatString = FCFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            FCGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, FCGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Discount";
            C.FieldName = "Discount";
            C.ToolTip = GenBox.EntityObjects.Country.CurrencyName + " ( " + GenBox.EntityObjects.Country.CurrencySymbol + " )";
            C.CoerceDecimal = CoerceAmount;
            C.Decimals = GenBox.EntityObjects.Country.Decimals;
            C.FormatString = FCFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            FCGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, FCGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Taxable";
            C.FieldName = "Taxable";
            C.ToolTip = GenBox.EntityObjects.Country.CurrencyName + " ( " + GenBox.EntityObjects.Country.CurrencySymbol + " )";
            C.CoerceDecimal = CoerceAmount;
            C.Decimals = GenBox.EntityObjects.Country.Decimals;
            C.FormatString = FCFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            FCGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, FCGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Net";
            C.FieldName = "Net";
            C.ToolTip = GenBox.EntityObjects.Country.CurrencyName + " ( " + GenBox.EntityObjects.Country.CurrencySymbol + " )";
            C.CoerceDecimal = CoerceAmount;
            C.Decimals = GenBox.EntityObjects.Country.Decimals;
            C.FormatString = FCFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            FCGrid.Columns.Add(C);

            FCGrid.BrowseData = new BrowseList(FCGrid, FCList);
            FCGrid.Start();
        }
        /// <summary>
        /// Set as the coercion for each foreign-currency column; a value of exactly zero sets
        /// IsNull and leaves the amount unchanged, while any nonzero value, negatives included,
        /// passes through untouched.
        /// </summary>
        public void CoerceAmount(ref decimal Amount, ref bool IsNull)
        {
            if (Amount == 0)
            {
                IsNull = true;
            }
        }
        #endregion

        #region Button Events
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
