        /*
         * Groups the stock rows of Params.T into consecutive daily, weekly, monthly or quarterly
         * periods. It shows the summed quantity, free quantity and amount for each period, with
         * grand totals in the footers. Load writes the header, builds the Summary list of
         * PeriodData objects, defines the grid over that same list and then enables period
         * switching. Each radio button rebuilds Summary in place and resets the grid. The quantity
         * columns and the Transactions button appear only when Params.Goods is positive, and
         * Transactions opens the selected period's transactions in a GSTransactions dialog.
         */
        using System;
        using System.Collections.Generic;
        using System.Windows;
        using System.Windows.Controls;
        using System.Windows.Documents;
        using System.Data;

        namespace Dorleno.FinancialReports
        {
            public partial class StockBalances : Window
            {
                #region Variables
                // Additional Variables
                public ReportParams Params;
                /// <summary>
                /// Period_Changed does nothing until load has created Summary and the grid, because
                /// BuildReport and ResetGrid need both.
                /// </summary>
                public bool Started = false;
                /// <summary>
                /// These are totals across all periods. BuildReport resets them at its start, and
                /// SetFooters displays them.
                /// </summary>
                decimal TotalQuantity = 0.0m, TotalFree = 0m, TotalAmount = 0.0m;
                /// <summary>
                /// The grid's BrowseList receives this same list object. For that reason
                /// BuildReport clears and refills it and never replaces it; a new list would leave
                /// the grid showing the old one.
                /// </summary>
                public List<Object> Summary;
                #endregion

                #region Constructor
                public StockBalances ()
                {
                    InitializeComponent ();
                    CommonProperties.SetWindowProperties ( this );
                }
                #endregion

                #region Window-Wide Events
                /// <summary>
                /// Unlike the other steps, load has no try block here, so an error while building
                /// the report escapes this handler. Hidden, not Collapsed, keeps the button's
                /// layout space when Goods is zero or less.
                /// </summary>
                private void Window_Loaded ( object sender, RoutedEventArgs e )
                {
                    Goods.Text = Params.Name;
                    Transactions.Visibility = (Params.Goods > 0) ? Visibility.Visible : Visibility.Hidden;
                    SetCaption ();
                    Summary = new List<object> ();
                    BuildReport ();
                    StartGrid ();
                    Started = true;
                    PushFocus ();
                }

                private void SetCaption ()
                {
                    var X = Settings.Global.GeneralHighlight;

                    // Three label and value pairs are written, with each value in the highlight
                    // brush: the date range, the transaction type and the location name.
                    Detail.AddText ( "Period : " ).AddText ( Params.From.ToString ( Settings.Global.DateFormatString ) + " To " + Params.To.ToString ( Settings.Global.DateFormatString ), brush: X );
                    Detail.AddLineBreak ().AddText ( "Transaction Type : " ).AddText ( Params.TransactionType, brush: X );
                    Detail.AddLineBreak ().AddText ( "Location : " ).AddText ( Params.LocationName, brush: X );
                }

                private void OK_Click ( object sender, RoutedEventArgs e )
                {
                    Close ();
                }

                /// <summary>
                /// Runs only for the radio button that becomes checked, so each switch rebuilds
                /// once.
                /// </summary>
                private void Period_Changed ( object sender, RoutedEventArgs e )
                {
                    if ( Started )
                    {
                        BuildReport ();
                        ITSGrid.ResetGrid ();                        
                        PushFocus ();
                    }
                }

                public void PushFocus ()
                { ITSGrid.Focus (); }
                #endregion

                #region Methods
                /// <summary>
                /// The columns are added in order From, To, then Quantity and Free when Goods is
                /// positive, then Amount, then a blank column that fills the remaining width.
                /// SetFooters comes last, after Start.
                /// </summary>
                public void StartGrid ()
                {
                    DGridColumn C = new DGridColumn ( DGridColumnType.TextBox, ITSGrid );
                    C.DataType = DGridDataType.DateTime;
                    C.Header = "From";
                    C.Footer = "";
                    C.FieldName = "From";
                    C.FormatString = Settings.Global.DateFormatString;
                    ITSGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, ITSGrid );
                    C.DataType = DGridDataType.DateTime;
                    C.Header = "To";
                    C.Footer = "";
                    C.FieldName = "To";
                    C.FormatString = Settings.Global.DateFormatString;
                    ITSGrid.Columns.Add ( C );

                    if ( Params.Goods > 0 )
                    {
                        C = new DGridColumn ( DGridColumnType.TextBox, ITSGrid );
                        C.DataType = DGridDataType.Decimal;
                        C.Header = "Quantity";
                        C.Footer = "";
                        C.FieldName = "Quantity";
                        C.Width = 108;
                        C.FormatString = Settings.Global.QuantityFormat;
                        C.HorizontalContentAlignment = HorizontalAlignment.Right;
                        ITSGrid.Columns.Add ( C );

                        C = new DGridColumn ( DGridColumnType.TextBox, ITSGrid );
                        C.DataType = DGridDataType.Decimal;
                        C.Header = "Free";
                        C.Footer = "";
                        C.FieldName = "Free";
                        C.Width = 108;
                        C.FormatString = Settings.Global.QuantityFormat;
                        C.HorizontalContentAlignment = HorizontalAlignment.Right;
                        ITSGrid.Columns.Add ( C );
                    }

                    C = new DGridColumn ( DGridColumnType.TextBox, ITSGrid );
                    C.DataType = DGridDataType.Decimal;
                    C.Header = "Amount";
                    C.Footer = "";
                    C.FieldName = "Amount";
                    C.Width = 108;
                    C.FormatString = Settings.Global.NumberFormat;
                    C.HorizontalContentAlignment = HorizontalAlignment.Right;
                    ITSGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, ITSGrid );
                    C.DataType = DGridDataType.String;
                    C.Header = "";
                    C.Footer = "";
                    C.FillGrid = true;
                    C.FieldName = "Blank";
                    ITSGrid.Columns.Add ( C );

                    ITSGrid.BrowseData = new BrowseList ( ITSGrid, Summary );
                    ITSGrid.Start ();
                    SetFooters ();
                }

                /// <summary>
                /// Quantity and Free exist only when Goods is positive, so this check must match
                /// the one in StartGrid; if the two differ, the GetColumn lookup fails.
                /// </summary>
                public void SetFooters ()
                {
                    if ( Params.Goods > 0 )
                    {
                        ITSGrid.GetColumn ( "Quantity" ).Footer = TotalQuantity.ToString ( Settings.Global.QuantityFormat );
                        ITSGrid.GetColumn ( "Free" ).Footer = TotalFree.ToString ( Settings.Global.QuantityFormat );
                    }
                    ITSGrid.GetColumn ( "Amount" ).Footer = TotalAmount.ToString ( Settings.Global.NumberFormat );
                    ITSGrid.ResetGrid ();
                }

                public void BuildReport ()
                {
                    // Daily is the default, and each later check overrides it. Because the four
                    // buttons are grouped radios, at most one of these checks is true.
                    Period P = Period.Daily;
                    if ( Weekly.IsChecked == true )
                        P = Period.Weekly;
                    if ( Monthly.IsChecked == true )
                        P = Period.Monthly;
                    if ( Quarterly.IsChecked == true )
                        P = Period.Quarterly;

                    List<Tuple<DateTime, DateTime>> PerTuples = Utility.GetPeriods ( Params.From, Params.To, P );

                    Summary.Clear ();
                    DateTime RowDate = DateTime.Now;
                    decimal Quantity = 0m, Free = 0m, Amount = 0m;
                    TotalQuantity = decimal.Zero;
                    TotalFree = decimal.Zero;
                    TotalAmount = decimal.Zero;

                    // A PeriodData is added before its rows are summed, so a period with no
                    // matching rows still appears in the grid. Every row of Params.T is scanned
                    // for every period.
                    foreach ( Tuple<DateTime, DateTime> Tup in PerTuples )
                    {
                        PeriodData T0 = new PeriodData ();
                        T0.From = Tup.Item1;
                        T0.To = Tup.Item2;
                        Summary.Add ( T0 );

                        foreach ( DataRow R in Params.T.Rows )
                        {
                            // DATE, QUANTITY, FREE and AMOUNT must hold DateTime and decimal
                            // values; DBNull or any other type makes the unboxing casts throw.
                            RowDate = (DateTime)R["DATE"];
                            // Both bounds are inclusive and compare full DateTime values. For
                            // example, two rows inside one period, each with QUANTITY 5, FREE 1
                            // and AMOUNT 50, give that period 10, 2 and 100, and add the same
                            // amounts to the grand totals.
                            if ( RowDate >= Tup.Item1 && RowDate <= Tup.Item2 )
                            {
                                Quantity = (decimal)R["QUANTITY"];
                                Free = (decimal)R["FREE"];
                                Amount = (decimal)R["AMOUNT"];

                                T0.Quantity += Quantity;
                                T0.Free += Free;
                                T0.Amount += Amount;

                                TotalQuantity += Quantity;
                                TotalFree += Free;
                                TotalAmount += Amount;
                            }
                        }
                    }
                }
                #endregion

                #region Other Methods
                /// <summary>
                /// Does nothing when the grid has no rows. Errors are shown as a message, and focus
                /// returns to the grid afterwards in every case.
                /// </summary>
                private void Transactions_Click ( object sender, RoutedEventArgs e )
                {
                    try
                    {
                        if ( ITSGrid.HasRows () )
                        {
                            // The cast holds because BuildReport adds only PeriodData objects to
                            // Summary. The selected period's From and To become the new report's
                            // PeriodFrom and PeriodTo, and the goods, document and location
                            // settings are copied from this report's Params.
                            PeriodData D = (PeriodData)ITSGrid.GetCurrentDataObject ();
                            ReportParams T = new ReportParams ();
                            T.PeriodFrom = D.From;
                            T.PeriodTo = D.To;
                            T.Document = Params.Document;
                            T.Goods = Params.Goods;
                            T.Name = Params.Name;
                            T.Location = Params.Location;
                            T.LocationName = Params.LocationName;
                            T.IsReady = true;

                            GSTransactions GSTrans = new GSTransactions ();
                            GSTrans.Params = T;
                            GSTrans.Owner = this;
                            GSTrans.ShowDialog ();
                        }
                    }
                    catch ( Exception E )
                    { ExceptionMessage.ShowError ( E, Title ); }

                    PushFocus ();
                }
                #endregion
            }
        }
