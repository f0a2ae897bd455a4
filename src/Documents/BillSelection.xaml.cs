/*
 * Lists an account's bills or payments from ONEX.TRANS in a grid and hands the chosen row back
 * through RetParams. The caller fills Params and RetParams before showing the window.
 * Window_Loaded builds the columns and browse source in StartGrid, then sets Started so the
 * non-zero checkbox only acts on a running grid. Enter, Escape and the buttons all lead to Select
 * or Cancel. Select copies the current row into RetParams and clears Cancelled before closing,
 * while Cancel only closes.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Input;

namespace Dorleno.Documents
{
    public partial class BillSelection : Window
    {
        /// <summary>
        /// Must be assigned before the window loads. IsBill switches the title, the balance
        /// expression, the due-date column and the non-zero filter between their two forms.
        /// </summary>
        public BillParams Params;
        /// <summary>
        /// Only Select writes to this. Cancel leaves it as the caller passed it, so after Escape
        /// the caller sees whatever Cancelled value it set beforehand.
        /// </summary>
        public ReturnDocument RetParams;                    // Returned Credit Note or Payment
        /// <summary>
        /// Stays false until Window_Loaded has run, so NonZero_Checked ignores toggles that come
        /// before the grid has columns and a browse source.
        /// </summary>
        public bool Started = false;

        // Constructor
        public BillSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // Event Handling
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs outside the try block, so Params must already be set or the Loaded event
            // throws.
            Title = Params.IsBill ? "Select Payment" : "Select Bill";

            try
            {
                // A failure while building the grid is reported to the user rather than leaving
                // the Loaded event, and the window stays open.
                StartGrid();
            }
            catch (Exception Error)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Error, Title);
            }

            Started = true;
            PushFocus();
        }

        // Custom
        public void StartGrid()
        {
            DGridColumn c;

            c = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid) { DataType = DGridDataType.DateTime, Header = "Date", FieldName = "DATE", FormatString = Settings.Country.DateFormat };
            BillSelectionGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid) { DataType = DGridDataType.String, Header = "Number", Footer = "", FieldName = "NUMBER" };
            BillSelectionGrid.Columns.Add(c);

            // Only the exact string "Y" shows as checked; any other value, null included, shows
            // unchecked.
            c = new DGridColumn(DGridColumnType.CheckBox, BillSelectionGrid) { Header = "T", ToolTip = "Used in Bill Payment Tracking", Footer = "", FieldName = "BILL", GetBool = b => { return b == "Y" ? true : false; }, HorizontalContentAlignment = HorizontalAlignment.Center };
            BillSelectionGrid.Columns.Add(c);

            // The database expression is aliased to the field name, and the grid binds the column
            // through that alias.
            c = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid) { DataType = DGridDataType.String, Header = "Document", Footer = "", FieldName = "DOCUMENTNAME", Function = "ONEX.GETDOCUMENT(DOCUMENT) AS DOCUMENTNAME", FillGrid = true };
            BillSelectionGrid.Columns.Add(c);

            if (!Params.IsBill)
            {
                // Added only for bills. For example, a bill with a CREDITPERIOD of 30 gets a due
                // date 30 days after its DATE.
                c = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid) { DataType = DGridDataType.DateTime, Header = "Due On", FieldName = "DUEDATE", Function = "DATEADD(DAY, CREDITPERIOD, DATE) AS DUEDATE", FormatString = Settings.Country.DateFormat };
                BillSelectionGrid.Columns.Add(c);
            }

            c = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid) { DataType = DGridDataType.Decimal, Header = "Amount", FieldName = "AMOUNT", MinWidth = 84, Decimals = Settings.Global.Decimals, FormatString = Settings.Global.NumberFormat, HorizontalContentAlignment = HorizontalAlignment.Right };
            BillSelectionGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid) { DataType = DGridDataType.Decimal, Header = "Balance", FieldName = "BPBALANCE" };

            // The same subtraction feeds the NONZERO filter below. For example, an AMOUNT of 500
            // with 200 returned by the balance function shows a balance of 300.
            if (!Params.IsBill)
                c.Function = "AMOUNT - ONEX.BILLBALANCE(ID, 0) AS BPBALANCE";
            else
                c.Function = "AMOUNT - ONEX.PAYMENTBALANCE(ID, 0) AS BPBALANCE";

            c.MinWidth = 84;
            c.Decimals = Settings.Global.Decimals;
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            BillSelectionGrid.Columns.Add(c);

            // This hidden column sets the row order without being shown.
            c = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid) { DataType = DGridDataType.String, Header = "RD", Footer = "", FieldName = "REVERSEDATE", IsSortColumn = true, Hidden = true };
            BillSelectionGrid.Columns.Add(c);

            // Marks the row key. Select reads it back from this hidden column.
            c = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid) { DataType = DGridDataType.Integer, Header = "ID", Footer = "", FieldName = "ID", IsPrimaryKey = true, Hidden = true, HorizontalContentAlignment = HorizontalAlignment.Right };
            BillSelectionGrid.Columns.Add(c);

            Dictionary<string, string> sWhere = new();
            // GetDocIDs must return at least two entries. For example, IDs 4 and 7 with account 12
            // give "... (DOCUMENT = 4 OR DOCUMENT = 7) AND ACCOUNT = 12".
            sWhere.Add("BILL", "TYPE = 'R' AND (DOCUMENT = " + Params.GetDocIDs()[0] + " OR DOCUMENT = " + Params.GetDocIDs()[1] + ") AND ACCOUNT = " + Params.Account);

            // The key handler and the browse source are set before Start.
            BillSelectionGrid.ProcessKey = ProcessKey;
            BillSelectionGrid.BrowseData = new SQLBrowse(BillSelectionGrid, ConnectionString.Database, "ONEX.TRANS", null, sWhere);
            BillSelectionGrid.Start();
        }

        // Control Event Handling

        private void NonZero_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // A null IsChecked counts as unchecked. The filter repeats the Balance column's
                // expression, so checking the box hides rows whose balance is zero.
                if (NonZero.IsChecked ?? false)
                {
                    if (!Params.IsBill)
                        BillSelectionGrid.AddWhere("NONZERO", "(AMOUNT - ONEX.BILLBALANCE(ID, 0)) != 0");
                    else
                        BillSelectionGrid.AddWhere("NONZERO", "(AMOUNT - ONEX.PAYMENTBALANCE(ID, 0)) != 0");
                }
                else
                    BillSelectionGrid.RemoveWhere("NONZERO", true);

                BillSelectionGrid.Reset();

                // Clicking the checkbox takes focus, so focus goes back to the grid for Enter and
                // Escape.
                PushFocus();
            }
        }

        // Event handling and logic

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Returns true only for Escape and Enter, which marks them as handled by this dialog.
            // Every other key returns false.
            bool Result = false;

            switch (Key)
            {
                case Key.Escape:
                    Cancel();
                    Result = true;
                    break;

                case Key.Enter:
                    Select();
                    Result = true;
                    break;
            }
            return Result;
        }

        private void Select()
        {
            // Does nothing when the window is not valid or the grid is empty. In that case
            // RetParams stays untouched and the window stays open.
            if (this.IsValid() && BillSelectionGrid.HasRows())
            {
                try
                {
                    FieldValue fv;

                    // Each value is unboxed to an exact type, so a wrong stored type raises an
                    // exception that the catch below shows. Because fields are copied one by one,
                    // fields read before a failure stay in RetParams.
                    fv = BillSelectionGrid.GetCurrentFieldValue("ID");
                    if (fv.Present)
                        RetParams.ID = (int)fv.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    fv = BillSelectionGrid.GetCurrentFieldValue("DATE");
                    if (fv.Present)
                        RetParams.Date = (DateTime)fv.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    fv = BillSelectionGrid.GetCurrentFieldValue("NUMBER");
                    if (fv.Present)
                        RetParams.Number = (string)fv.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    fv = BillSelectionGrid.GetCurrentFieldValue("DOCUMENTNAME");
                    if (fv.Present)
                        RetParams.DocumentName = (string)fv.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    // DUEDATE exists only when its column was added for bills, so it is read under
                    // the same condition.
                    if (!Params.IsBill)
                    {
                        fv = BillSelectionGrid.GetCurrentFieldValue("DUEDATE");
                        if (fv.Present)
                            RetParams.DueDate = (DateTime)fv.Value;
                        else
                            throw (new DorlenoException(ErrorStrings.DataReadError));
                    }

                    fv = BillSelectionGrid.GetCurrentFieldValue("AMOUNT");
                    if (fv.Present)
                        RetParams.Amount = (decimal)fv.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    fv = BillSelectionGrid.GetCurrentFieldValue("BPBALANCE");
                    if (fv.Present)
                        RetParams.Balance = (decimal)fv.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    // This is set only after every field was copied, right before closing.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Error)
                {
                    // On failure the window is marked invalid and stays open.
                    this.Invalidate();
                    ExceptionMessage.ShowError(Error, Title);
                }
            }
        }

        private void Cancel()
        {
            // Closes without touching RetParams.
            Close();
        }

        public void PushFocus()
        {
            BillSelectionGrid.Focus();
        }

        // Event Handlers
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
            // Clicking the button moves focus off the grid, so focus is returned to it and keys go
            // through ProcessKey again.
            PushFocus();
        }
    }
}
