/*
 * Groups an item's transaction rows from Params.T into consecutive periods (daily, weekly, monthly
 * or quarterly) and shows the quantity, free quantity and amount for each period, with overall
 * totals in the footers. BuildReport fills the shared Summary list and the three totals. StartGrid
 * binds the grid to that same list, so a period change only needs to rebuild the list and reset
 * the grid. The Quantity and Free columns and the Transactions button appear only when
 * Params.Goods is positive. Choosing Transactions on a period row opens a detailed transaction
 * window for that period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Dorleno.FinancialReports
{
    // ═════════════════════════════════════════════════════════════════
    //  StockBalances — Item Transaction Stock Totals
    // ═════════════════════════════════════════════════════════════════
    public partial class StockBalances : Window
    {
        public ReportParams Params;
        /// <summary>
        /// Period_Changed does nothing until this is true. Before load, Summary is still null, so a
        /// rebuild would fail at Summary.Clear.
        /// </summary>
        public bool Started;
        /// <summary>
        /// Holds one PeriodData per period. The grid is bound to this same list instance, so
        /// BuildReport clears and refills it rather than replacing it.
        /// </summary>
        public List<object> Summary;

        /// <summary>
        /// Totals over every row that falls inside any period, recomputed on each BuildReport and
        /// shown by SetFooters.
        /// </summary>
        private decimal TotalQuantity;
        private decimal TotalFree;
        private decimal TotalAmount;

        // ── Constructor & Lifecycle ──────────────────────────────────

        public StockBalances()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = Params.Name;
            // Hidden, unlike Collapsed, keeps the button's layout space when there is no goods
            // item.
            Transactions.Visibility = Params.Goods > 0? Visibility.Visible : Visibility.Hidden;

            SetCaption();

            // Must be created before BuildReport, which clears and fills it, and before StartGrid,
            // which binds to it.
            Summary = new List<object>();

            BuildReport();
            StartGrid();

            Started = true;
            PushFocus();
        }

        // ── Caption ──────────────────────────────────────────────────

        private void SetCaption()
        {
            SolidColorBrush GeneralHighlight = Settings.Global.GeneralHighlight;

            // The innermost call runs first, so the header reads as three lines: the period, then
            // the transaction type, then the location, each as a label followed by a highlighted
            // value.
            InlinesBuilder.AddText
            (
                InlinesBuilder.AddText
                (
                    InlinesBuilder.AddLineBreak
                    (
                        InlinesBuilder.AddText
                        (
                            InlinesBuilder.AddText
                            (
                                InlinesBuilder.AddLineBreak
                                (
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
                                    )
                                ),
                                "Transaction Type : ",
                                FontStyles.Normal,
                                FontWeights.Normal,
                                Settings.Global.LabelBrush
                            ),
                            Params.TransactionType,
                            FontStyles.Normal,
                            FontWeights.Normal,
                            GeneralHighlight
                        )
                    ),
                    "Location : ",
                    FontStyles.Normal,
                    FontWeights.Normal,
                    Settings.Global.LabelBrush
                ),
                Params.LocationName,
                FontStyles.Normal,
                FontWeights.Normal,
                GeneralHighlight
            );
        }

        // ── Navigation ───────────────────────────────────────────────

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Period_Changed(object sender, RoutedEventArgs e)
        {
            // Rebuilds the period list for the newly selected grouping and redraws the grid from
            // the same Summary list.
            if (Started)
            {
                BuildReport();
                ITSGrid.ResetGrid();
                PushFocus();
            }
        }

        public void PushFocus()
        {
            ITSGrid.Focus();
        }

        // ── Grid Initialization ──────────────────────────────────────

        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, ITSGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "From";
            C.Footer = "";
            // Field names must match the PeriodData members, because the grid reads values from
            // the objects in Summary.
            C.FieldName = "From";
            C.FormatString = Settings.Global.DateFormatString;
            ITSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, ITSGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "To";
            C.Footer = "";
            C.FieldName = "To";
            C.FormatString = Settings.Global.DateFormatString;
            ITSGrid.Columns.Add(C);

            // The quantity columns are added only for a goods item, matching the footer update in
            // SetFooters, which also checks Goods.
            if (Params.Goods > 0)
            {
                C = new DGridColumn(DGridColumnType.TextBox, ITSGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Quantity";
                C.Footer = "";
                C.FieldName = "Quantity";
                C.Width = 108;
                C.FormatString = Settings.Global.QuantityFormat;
                C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                ITSGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, ITSGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Free";
                C.Footer = "";
                C.FieldName = "Free";
                C.Width = 108;
                C.FormatString = Settings.Global.QuantityFormat;
                C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                ITSGrid.Columns.Add(C);
            }

            C = new DGridColumn(DGridColumnType.TextBox, ITSGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "";
            C.FieldName = "Amount";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ITSGrid.Columns.Add(C);

            // An empty column that fills the leftover grid width.
            C = new DGridColumn(DGridColumnType.TextBox, ITSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "";
            C.Footer = "";
            C.FillGrid = true;
            C.FieldName = "Blank";
            ITSGrid.Columns.Add(C);

            ITSGrid.BrowseData = new BrowseList(ITSGrid, Summary);
            ITSGrid.Start();
            // Footers are set after Start, once the columns they look up have been added.
            SetFooters();
        }

        // ── Footer Totals ────────────────────────────────────────────

        public void SetFooters()
        {
            if (Params.Goods > 0)
            {
                ITSGrid.GetColumn("Quantity").Footer = TotalQuantity.ToString(Settings.Global.QuantityFormat);
                ITSGrid.GetColumn("Free").Footer = TotalFree.ToString(Settings.Global.QuantityFormat);
            }
            ITSGrid.GetColumn("Amount").Footer = TotalAmount.ToString(Settings.Global.NumberFormat);
            ITSGrid.ResetGrid();
        }

        // ── Report Builder ───────────────────────────────────────────

        public void BuildReport()
        {
            // Daily is the default. The checks run in order, so if more than one option reads as
            // checked, the last checked option among Weekly, Monthly and Quarterly wins.
            Period P = Period.Daily;

            if (Weekly.IsChecked == true) P = Period.Weekly;
            if (Monthly.IsChecked == true) P = Period.Monthly;
            if (Quarterly.IsChecked == true) P = Period.Quarterly;

            List<Tuple<DateTime, DateTime>> Periods = Utility.GetPeriods(Params.From, Params.To, P);

            Summary.Clear();

            // Starts as the current time but is overwritten by each row's DATE before use.
            DateTime D = DateTime.Now;
            decimal Q = 0, F = 0, A = 0;

            TotalQuantity = 0;
            TotalFree = 0;
            TotalAmount = 0;

            // Every row of Params.T is scanned once per period, so the work is periods times rows.
            // Both period bounds are inclusive; a row counts toward every period whose range
            // contains its date.
            foreach (Tuple<DateTime, DateTime> T in Periods)
            {
                PeriodData PD = new PeriodData();
                PD.From = T.Item1;
                PD.To = T.Item2;

                Summary.Add(PD);

                foreach (DataRow R in Params.T.Rows)
                {
                    D = (DateTime)R["DATE"];
                    if (D >= T.Item1 && D <= T.Item2)
                    {
                        // QUANTITY, FREE and AMOUNT are cast directly to decimal, so a DBNull in
                        // any of them throws.
                        Q = (decimal)R["QUANTITY"];
                        F = (decimal)R["FREE"];
                        A = (decimal)R["AMOUNT"];
                        PD.Quantity += Q;
                        PD.Free += F;
                        PD.Amount += A;
                        TotalQuantity += Q;
                        TotalFree += F;
                        TotalAmount += A;
                    }
                }
            }
        }

        // ── Item Transactions ────────────────────────────────────────

        private void Transactions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ITSGrid.HasRows())
                {
                    // The current grid item is cast back to PeriodData, since Summary holds only
                    // those objects.
                    PeriodData PD = (PeriodData)ITSGrid.GetCurrentDataObject();
                    ReportParams RP = new ReportParams();
                    // The new window is limited to the selected period's dates and reuses this
                    // report's document, goods, name and location, with IsReady set.
                    RP.PeriodFrom = PD.From;
                    RP.PeriodTo = PD.To;
                    RP.Document = Params.Document;
                    RP.Goods = Params.Goods;
                    RP.Name = Params.Name;
                    RP.Location = Params.Location;
                    RP.LocationName = Params.LocationName;
                    RP.IsReady = true;
                    var Display = new GSTransactions();
                    Display.Params = RP;
                    Display.Owner = this;
                    Display.ShowDialog();
                }
            }
            catch (Exception Ex)
            {
                // Failures while opening the detail window are shown to the user; focus then
                // returns to the grid either way.
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }
    }
}
