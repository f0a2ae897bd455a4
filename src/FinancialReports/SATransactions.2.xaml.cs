/*
 * Shows a read-only list of ledger transactions for one sub-account over a date range. On load it
 * writes the period and the opening and closing balances into the Detail header. It then defines
 * the grid columns and gives the grid a SQL browse over ONEX.FINTRANS, restricted by the condition
 * from GetFilter. Params must be assigned before the window is shown, because the load handler and
 * GetFilter read it directly. The View action uses the hidden TRANS and DOCUMENT columns of the
 * current row to open that document. Leaving the window asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Dorleno.FinancialReports
{
    // ═════════════════════════════════════════════════════════════════
    //  SATransactions — Sub-Account Transaction Browser
    // ═════════════════════════════════════════════════════════════════
    public partial class SATransactions : Window
    {
        /// <summary>
        /// Filled by the caller before showing the window. It supplies the name, the From/To dates
        /// and their SQL string forms, the opening and closing balances with their sides, and the
        /// sub-account ID.
        /// </summary>
        public ReportParams Params;

        // ── Constructor & Lifecycle ──────────────────────────────────

        public SATransactions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This read happens outside the try block below, so a missing Params fails here rather
            // than being reported through ExceptionMessage.
            SubAccount.Text = Params.Name;

            SolidColorBrush GeneralHighlight = Settings.Global.GeneralHighlight;

            // The inner call's result is the target of the outer call, so the label is added in
            // the label brush before the value in the highlight brush.
            InlinesBuilder.AddText
            (
                InlinesBuilder.AddText
                (
                    Detail,
                    "Period : ",
                    FontStyles.Normal,
                    FontWeights.Normal,
                    Settings.Global.LabelBrush
                ),
                Params.From.ToString(Settings.Global.DateFormatString) + " To " + Params.To.ToString(Settings.Global.DateFormatString),
                FontStyles.Normal,
                FontWeights.Normal,
                GeneralHighlight
            );

            // The line break is applied to Detail first, so the opening balance starts on its own
            // line; the side text follows the formatted amount after a space.
            InlinesBuilder.AddText
            (
                InlinesBuilder.AddText
                (
                    InlinesBuilder.AddLineBreak
                    (
                        Detail
                    ),
                    "Opening Balance : ",
                    FontStyles.Normal,
                    FontWeights.Normal,
                    Settings.Global.LabelBrush
                ),
                Params.Opening.ToString(Settings.Global.NumberFormat) + " " + Params.OSide,
                FontStyles.Normal,
                FontWeights.Normal,
                GeneralHighlight
            );

            InlinesBuilder.AddText
            (
                InlinesBuilder.AddText
                (
                    InlinesBuilder.AddLineBreak
                    (
                        Detail
                    ),
                    "Closing Balance : ",
                    FontStyles.Normal,
                    FontWeights.Normal,
                    Settings.Global.LabelBrush
                ),
                Params.Closing.ToString(Settings.Global.NumberFormat) + " " + Params.CSide,
                FontStyles.Normal,
                FontWeights.Normal,
                GeneralHighlight
            );

            HelpBox.ToolTip = Document.GetVisuals();
            // Grid setup errors are shown to the user instead of propagating, so the window still
            // opens and focus still moves to the grid.
            try
            {
                StartGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        // ── Navigation ───────────────────────────────────────────────

        public void PushFocus()
        {
            SATGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }

        // ── Exit Logic ───────────────────────────────────────────────

        public void ExitWindow()
        {
            // Only a Yes answer closes the window; any other answer keeps it open and returns
            // focus to the grid.
            if (AlertBox.MessageBoxEx(Caption.Text + "\nAre you sure you want to exit !",
                Caption.Text,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
                ) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        // ── Grid Initialization ──────────────────────────────────────

        public void StartGrid()
        {
            // Columns are added one at a time, reusing C for each new column object.
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.Footer = "";
            C.FieldName = "DATE";
            C.FormatString = Settings.Global.DateFormatString;
            SATGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Type";
            C.ToolTip = "Document Type";
            C.Footer = "";
            C.FieldName = "DTYPE";
            // DTYPE is not a stored field; it is computed in the query by ONEX.GETDTYPE from the
            // DOCUMENT value.
            C.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
            SATGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = "";
            C.FieldName = "NUMBER";
            SATGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "";
            C.FieldName = "PART";
            // PART is also computed in the query, from the TRANS, ACCOUNT, OACCOUNT and DOCUMENT
            // fields of each row.
            C.Function = "ONEX.GETPARTICULARSEX (TRANS, ACCOUNT, OACCOUNT, DOCUMENT) AS PART";
            SATGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Debit";
            C.Footer = "";
            C.FieldName = "DEBIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Credit";
            C.Footer = "";
            C.FieldName = "CREDIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Narration";
            C.Footer = "";
            C.FieldName = "NARRATION";
            SATGrid.Columns.Add(C);

            // Hidden, but marked as the sort column, so TRANSORT sets the row order without being
            // displayed.
            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.String;
            C.Header = "SORT";
            C.Footer = "";
            C.FieldName = "TRANSORT";
            C.IsSortColumn = true;
            C.Hidden = true;
            SATGrid.Columns.Add(C);

            // DOCUMENT and TRANS are hidden but must stay in the column set, because View_Click
            // reads both from the current row.
            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "DOC";
            C.Footer = "";
            C.FieldName = "DOCUMENT";
            C.Hidden = true;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "TRANS";
            C.Footer = "";
            C.FieldName = "TRANS";
            C.Hidden = true;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(C);

            // ID is the hidden primary key the grid uses to identify rows.
            C = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(C);

            // The filter is passed to SQLBrowse under the key "SAT", along with the database
            // connection and the table name.
            Dictionary<string, string> Data = new Dictionary<string, string>();
            Data.Add("SAT", GetFilter());
            SATGrid.BrowseData = new SQLBrowse(SATGrid, ConnectionString.Database, "ONEX.FINTRANS", null, Data);
            SATGrid.Start();
        }

        // ── Data Filtering ───────────────────────────────────────────

        public string GetFilter()
        {
            // Both date bounds are inclusive. For example, with Params.ID 42 the condition starts
            // "SUBACCOUNT = 42 AND DOCUMENT <= 9", then adds the two DATESORT bounds and TRANSTYPE
            // = 'R'.
            return "SUBACCOUNT = " + Params.ID.ToString()
                + " AND DOCUMENT <= 9"
                + " AND DATESORT >= '" + Params.FromSQL + "'"
                + " AND DATESORT <= '" + Params.ToSQL + "'"
                + " AND TRANSTYPE = 'R'";
        }

        // ── Transaction Viewing ──────────────────────────────────────

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid nothing opens; focus still returns to the grid.
            if (SATGrid.HasRows())
            {
                try
                {
                    int TRANS = 0;
                    int DNO = 0;
                    FieldValue FVT;
                    FieldValue FVD;

                    // A missing TRANS or DOCUMENT value throws DataReadError, which is caught
                    // below and shown instead of opening a document.
                    FVT = SATGrid.GetCurrentFieldValue("TRANS");
                    if (FVT.Present)
                    {
                        TRANS = (int)FVT.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FVD = SATGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FVD.Present)
                    {
                        DNO = (int)FVD.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // A zero value in either field skips the view without any message.
                    if (TRANS > 0 && DNO > 0)
                    {
                        // The document is looked up by number and opened as a Regular document at
                        // this transaction, with this window as owner.
                        DocumentView.ViewDocument(Document.GetDocument(DNO), DocumentClass.Regular, TRANS, this, true);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }
    }
}
