/*
 * Lists transactions of type 'R' for one account and two document IDs in a DGrid that reads
 * ONEX.TRANS through an SQLBrowse, lets the user pick one row, and copies that row's fields into
 * RetParams. Params must be set before the window loads, because Window_Loaded and StartGrid read
 * IsBill, GetDocIDs and Account. When IsBill is true the window offers payments and balances come
 * from PAYMENTBALANCE; otherwise it offers bills, adds a due-date column and balances come from
 * BILLBALANCE. Enter or the Select button copies the current row and closes the window; Escape,
 * the Close image and the Cancel button close it without writing RetParams. The NonZero checkbox
 * adds or removes a filter clause and reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class BillSelection : Window
    {
        /// <summary>
        /// Input settings; IsBill chooses between the bill and payment layouts, and GetDocIDs and
        /// Account build the base filter.
        /// </summary>
        public BillParams Params;
        /// <summary>
        /// Output record filled by Select; it must already be assigned, since Select writes its
        /// fields without creating it.
        /// </summary>
        public ReturnDocument RetParams;
        /// <summary>
        /// Set at the end of Window_Loaded even when StartGrid threw; NonZero_Checked ignores
        /// checkbox events until then, so no filter is applied before the grid has columns and a
        /// browse source.
        /// </summary>
        public bool Started;

        public BillSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// A failure while building the grid invalidates the window, so a later Select, which
        /// checks WinExtension.IsValid, does nothing and the user can only cancel.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Params.IsBill ? "Select Payment" : "Select Bill";

            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }

            Started = true;
            PushFocus();
        }

        public void StartGrid()
        {
            // Each FieldName here is also the key that Select passes to GetCurrentFieldValue, so
            // renaming a field means changing it in both places.
            DGridColumn DateColumn = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid);
            DateColumn.DataType = DGridDataType.DateTime;
            DateColumn.Header = "Date";
            DateColumn.FieldName = "DATE";
            DateColumn.FormatString = Settings.Country.DateFormat;
            BillSelectionGrid.Columns.Add(DateColumn);

            DGridColumn NumberColumn = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid);
            NumberColumn.DataType = DGridDataType.String;
            NumberColumn.Header = "Number";
            NumberColumn.Footer = "";
            NumberColumn.FieldName = "NUMBER";
            BillSelectionGrid.Columns.Add(NumberColumn);

            DGridColumn BillColumn = new DGridColumn(DGridColumnType.CheckBox, BillSelectionGrid);
            BillColumn.Header = "T";
            BillColumn.ToolTip = "Used in Bill Payment Tracking";
            BillColumn.Footer = "";
            BillColumn.FieldName = "BILL";
            // Only the exact string "Y" shows as checked; any other stored value shows unchecked.
            BillColumn.GetBool = (string b) =>
            {
                return (b == "Y" ? true : false);
            };
            BillColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            BillSelectionGrid.Columns.Add(BillColumn);

            DGridColumn DocumentColumn = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid);
            DocumentColumn.DataType = DGridDataType.String;
            DocumentColumn.Header = "Document";
            DocumentColumn.Footer = "";
            DocumentColumn.FieldName = "DOCUMENTNAME";
            // Function supplies an SQL select-list expression whose alias matches FieldName, so
            // the document name comes from the database rather than from a stored column.
            DocumentColumn.Function = "ONEX.GETDOCUMENT(DOCUMENT) AS DOCUMENTNAME";
            DocumentColumn.FillGrid = true;
            BillSelectionGrid.Columns.Add(DocumentColumn);

            if (!Params.IsBill)
            {

                DGridColumn DueColumn = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid);
                DueColumn.DataType = DGridDataType.DateTime;
                DueColumn.Header = "Due On";
                DueColumn.FieldName = "DUEDATE";
                // Due date is DATE plus CREDITPERIOD days, e.g. a date of 1 March with a credit
                // period of 30 gives 31 March. The column exists only when IsBill is false, which
                // is why Select reads DUEDATE only in that case.
                DueColumn.Function = "DATEADD(DAY, CREDITPERIOD, DATE) AS DUEDATE";
                DueColumn.FormatString = Settings.Country.DateFormat;
                BillSelectionGrid.Columns.Add(DueColumn);

            }

            DGridColumn AmountColumn = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid);
            AmountColumn.DataType = DGridDataType.Decimal;
            AmountColumn.Header = "Amount";
            AmountColumn.FieldName = "AMOUNT";
            AmountColumn.MinWidth = 84;
            AmountColumn.Decimals = Settings.Global.Decimals;
            AmountColumn.FormatString = Settings.Global.NumberFormat;
            AmountColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BillSelectionGrid.Columns.Add(AmountColumn);

            DGridColumn BalanceColumn = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid);
            BalanceColumn.DataType = DGridDataType.Decimal;
            BalanceColumn.Header = "Balance";
            BalanceColumn.FieldName = "BPBALANCE";
            // The balance is AMOUNT minus the function result for the row ID, e.g. an amount of
            // 500 with a function result of 200 shows 300. NonZero_Checked repeats the same
            // expressions, so its filter matches the balance shown here.
            if (!Params.IsBill)
            {
                BalanceColumn.Function = "AMOUNT - ONEX.BILLBALANCE(ID, 0) AS BPBALANCE";
            }
            else
            {
                BalanceColumn.Function = "AMOUNT - ONEX.PAYMENTBALANCE(ID, 0) AS BPBALANCE";
            }
            BalanceColumn.MinWidth = 84;
            BalanceColumn.Decimals = Settings.Global.Decimals;
            BalanceColumn.FormatString = Settings.Global.NumberFormat;
            BalanceColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BillSelectionGrid.Columns.Add(BalanceColumn);

            // Marked as the sort column while hidden, so rows are ordered by it without it being
            // displayed.
            DGridColumn ReverseDateColumn = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid);
            ReverseDateColumn.DataType = DGridDataType.String;
            ReverseDateColumn.Header = "RD";
            ReverseDateColumn.Footer = "";
            ReverseDateColumn.FieldName = "REVERSEDATE";
            ReverseDateColumn.IsSortColumn = true;
            ReverseDateColumn.Hidden = true;
            BillSelectionGrid.Columns.Add(ReverseDateColumn);

            // Hidden primary key; Select returns it as RetParams.ID.
            DGridColumn IDColumn = new DGridColumn(DGridColumnType.TextBox, BillSelectionGrid);
            IDColumn.DataType = DGridDataType.Integer;
            IDColumn.Header = "ID";
            IDColumn.Footer = "";
            IDColumn.FieldName = "ID";
            IDColumn.IsPrimaryKey = true;
            IDColumn.Hidden = true;
            IDColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            BillSelectionGrid.Columns.Add(IDColumn);

            Dictionary<string, string> Clauses = new Dictionary<string, string>();
            // Base filter stored under the key "BILL": type 'R', a document equal to either of the
            // first two IDs from GetDocIDs, and the given account. GetDocIDs must return at least
            // two entries, otherwise indexing throws and Window_Loaded reports the error.
            Clauses.Add("BILL", "TYPE = 'R' AND (DOCUMENT = " + Params.GetDocIDs()[0] + " OR DOCUMENT = " + Params.GetDocIDs()[1] + ") AND ACCOUNT = " + Params.Account);
            BillSelectionGrid.ProcessKey = ProcessKey;
            BillSelectionGrid.BrowseData = new SQLBrowse(BillSelectionGrid, ConnectionString.Database, "ONEX.TRANS", null, Clauses);
            // Start comes last, after the columns, key handler and browse source are all set.
            BillSelectionGrid.Start();
        }

        /// <summary>
        /// Branches on IsChecked rather than on the event kind; GetValueOrDefault treats an
        /// indeterminate (null) state as unchecked and removes the filter.
        /// </summary>
        private void NonZero_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                if (NonZero.IsChecked.GetValueOrDefault())
                {
                    if (!Params.IsBill)
                    {
                        // Keeps only rows whose computed balance is not zero, using the same
                        // expression as the Balance column.
                        BillSelectionGrid.AddWhere("NONZERO", "(AMOUNT - ONEX.BILLBALANCE(ID, 0)) != 0");
                    }
                    else
                    {
                        BillSelectionGrid.AddWhere("NONZERO", "(AMOUNT - ONEX.PAYMENTBALANCE(ID, 0)) != 0");
                    }
                }
                else
                {
                    BillSelectionGrid.RemoveWhere("NONZERO", true);
                }

                // Reset reloads the grid with the changed where clauses, and focus goes back to
                // the grid so keyboard selection keeps working.
                BillSelectionGrid.Reset();
                PushFocus();
            }
        }

        /// <summary>
        /// Returns true for Enter and Escape to tell the grid the key was handled; for every other
        /// key it returns false and leaves the key to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;
            switch (Key)
            {
                case Key.Enter:
                    {
                        Select();
                        Processed = true;
                        break;
                    }
                case Key.Escape:
                    {
                        Cancel();
                        Processed = true;
                        break;
                    }
            }
            return Processed;
        }

        /// <summary>
        /// Does nothing when the window was invalidated or the grid has no rows. Every field must
        /// be present; a missing one throws DataReadError, which is caught below, and RetParams may
        /// already hold the fields copied before that point. The casts assume the grid's column
        /// types: Integer as int, DateTime, String and Decimal.
        /// </summary>
        private void Select()
        {
            if (WinExtension.IsValid(this))
            {
                if (BillSelectionGrid.HasRows())
                {
                    try
                    {
                        FieldValue ID = BillSelectionGrid.GetCurrentFieldValue("ID");
                        if (ID.Present)
                        {
                            RetParams.ID = (int)ID.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldValue Date = BillSelectionGrid.GetCurrentFieldValue("DATE");
                        if (Date.Present)
                        {
                            RetParams.Date = (DateTime)Date.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldValue Number = BillSelectionGrid.GetCurrentFieldValue("NUMBER");
                        if (Number.Present)
                        {
                            RetParams.Number = (string)Number.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldValue Document = BillSelectionGrid.GetCurrentFieldValue("DOCUMENTNAME");
                        if (Document.Present)
                        {
                            RetParams.DocumentName = (string)Document.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // DUEDATE is read only for bills, matching the column that StartGrid adds
                        // only when IsBill is false.
                        if (!Params.IsBill)
                        {
                            FieldValue Due = BillSelectionGrid.GetCurrentFieldValue("DUEDATE");
                            if (Due.Present)
                            {
                                RetParams.DueDate = (DateTime)Due.Value;
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }
                        }

                        FieldValue Amount = BillSelectionGrid.GetCurrentFieldValue("AMOUNT");
                        if (Amount.Present)
                        {
                            RetParams.Amount = (decimal)Amount.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldValue Balance = BillSelectionGrid.GetCurrentFieldValue("BPBALANCE");
                        if (Balance.Present)
                        {
                            RetParams.Balance = (decimal)Balance.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        // Cancelled is cleared only after every field has been copied, just before
                        // the window closes.
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        // After any read error the window is invalidated, so further Select calls
                        // return at the IsValid check.
                        WinExtension.Invalidate(this);
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
        }

        /// <summary>
        /// Closes without touching RetParams, so Cancelled keeps whatever value the caller gave it.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            BillSelectionGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Focus is pushed back to the grid for the cases where Select does not close the window,
        /// such as an empty grid.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
    }
}
