        /*
         * Lists the accounts of one account group that have a non-zero closing balance, puts each
         * balance in either the debit or the credit column, and totals both columns in the
         * footers. Load creates the in-memory table T, fills it from Params.Accounts for the
         * chosen group while summing Debits and Credits, binds the grid to T, then writes those
         * sums as footers; the steps depend on running in that order. Pressing Enter on a row
         * opens a read-only ledger for that account from Params.StartDate to Params.Date, and
         * Escape closes the window.
         */
        using System;
        using System.Linq;
        using System.Windows;
        using System.Windows.Controls;
        using System.Windows.Documents;
        using System.Windows.Input;
        using System.Data;

        namespace Dorleno.FinancialReports
        {
            public partial class Schedule : Window
            {
                #region Variables
                // Additional Variables
                public FSParams Params;
                /// <summary>
                /// These are running totals of positive amounts. BuildAccountsTable resets them,
                /// and only AddAccountRow adds to them.
                /// </summary>
                public decimal Debits, Credits;
                /// <summary>
                /// T holds ACCOUNT and ACCOUNTTYPE, which have no grid column but are read by
                /// ProcessKey for the drill-down.
                /// </summary>
                public DataTable T;
                public bool Started = false;
                #endregion

                #region Constructor
                public Schedule ()
                {
                    InitializeComponent ();
                    CommonProperties.SetWindowProperties ( this );
                }
                #endregion

                #region Window-Wide Events
                /// <summary>
                /// All load steps share one try block, so a failure stops the remaining steps,
                /// shows the error and leaves the window open.
                /// </summary>
                private void Window_Loaded ( object sender, RoutedEventArgs e )
                {
                    try
                    {
                        AccountGroup.Text = Params.AccountGroupName;
                        Date.Date = Params.Date;
                        BuildTable ();
                        BuildAccountsTable ();
                        StartGrid ();
                        SetFooters ();
                    }
                    catch ( Exception E )
                    { ExceptionMessage.ShowError ( E, Title ); }

                    Started = true;
                    PushFocus ();
                }

                private void PushFocus ()
                { ScheduleGrid.Focus (); }

                private void Window_Close ( object sender, MouseButtonEventArgs e )
                { Close (); }

                private void Close_Click ( object sender, RoutedEventArgs e )
                { Close (); }
                #endregion

                #region Build Table
                public void BuildTable ()
                {
                    T = new DataTable ();

                    DataColumn C = new DataColumn ( "ACCOUNT", typeof ( Int32 ) );
                    T.Columns.Add ( C );
                    C = new DataColumn ( "ACCOUNTTYPE", typeof ( string ) );
                    T.Columns.Add ( C );
                    C = new DataColumn ( "NAME", typeof ( string ) );
                    T.Columns.Add ( C );
                    C = new DataColumn ( "CODE", typeof ( string ) );
                    T.Columns.Add ( C );
                    C = new DataColumn ( "DEBIT", typeof ( decimal ) );
                    T.Columns.Add ( C );
                    C = new DataColumn ( "CREDIT", typeof ( decimal ) );
                    T.Columns.Add ( C );
                }

                /// <summary>
                /// Clearing the rows and totals first means a repeat call rebuilds the table
                /// instead of doubling it. Every row of Params.Accounts must hold an int in
                /// FINGROUP, or the unboxing cast throws.
                /// </summary>
                public void BuildAccountsTable ()
                {
                    T.Rows.Clear ();
                    Debits = Credits = 0m;
                    foreach ( DataRow R in Params.Accounts.Rows )
                    {
                        if ( (int)R["FINGROUP"] == Params.AccountGroup )
                            AddAccountRow ( R );
                    }
                }

                /// <summary>
                /// The row joins T before any field is set, so callers fill in a row that is
                /// already in the table. Fields left unset stay DBNull.
                /// </summary>
                public DataRow GetNewRow ()
                {
                    DataRow R = T.NewRow ();
                    T.Rows.Add ( R );
                    return R;
                }

                /// <summary>
                /// The sign of CLOSING picks the side, and zero adds no row at all. For example,
                /// CLOSING 100.00 gives DEBIT 100.00 and Debits += 100.00, while CLOSING -250.00 is
                /// negated to give CREDIT 250.00 and Credits += 250.00. The unused column of each
                /// row stays DBNull, not zero.
                /// </summary>
                public void AddAccountRow ( DataRow R )
                {
                    decimal A0 = (decimal)R["CLOSING"];
                    if ( A0 != Decimal.Zero )
                    {
                        DataRow R0 = GetNewRow ();
                        R0["ACCOUNT"] = R["ACCOUNT"];
                        R0["ACCOUNTTYPE"] = R["TYPE"];
                        R0["NAME"] = R["NAME"];
                        R0["CODE"] = R["CODE"];
                        if ( A0 > Decimal.Zero )
                        {
                            R0["DEBIT"] = A0;
                            Debits += A0;
                        }
                        else
                        {
                            A0 = -1 * A0;
                            R0["CREDIT"] = A0;
                            Credits += A0;
                        }
                    }
                }
                #endregion

                #region Start Grid
                /// <summary>
                /// Must run after StartGrid, because GetColumn looks up the columns StartGrid
                /// added. The footers use the same number format as the cells.
                /// </summary>
                public void SetFooters ( bool IsTree = false )
                {
                    ScheduleGrid.GetColumn ( "DEBIT" ).Footer = Debits.ToString ( Settings.Global.NumberFormat );
                    ScheduleGrid.GetColumn ( "CREDIT" ).Footer = Credits.ToString ( Settings.Global.NumberFormat );
                    ScheduleGrid.RefreshGrid ();
                }

                /// <summary>
                /// Only four of T's six columns are shown. T is already filled when BrowseTable
                /// receives it.
                /// </summary>
                public void StartGrid ()
                {
                    // NAME, CODE, DEBIT, CREDIT

                    DGridColumn C = new DGridColumn ( DGridColumnType.TextBox, ScheduleGrid );
                    C.DataType = DGridDataType.String;
                    C.Header = "Name";
                    C.Footer = "";
                    C.FieldName = "NAME";
                    C.FillGrid = true;
                    ScheduleGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, ScheduleGrid );
                    C.DataType = DGridDataType.String;
                    C.Header = "Code";
                    C.Footer = "";
                    C.FieldName = "CODE";
                    ScheduleGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, ScheduleGrid );
                    C.DataType = DGridDataType.Decimal;
                    C.Header = "Debit";
                    C.Footer = "";
                    C.FieldName = "DEBIT";
                    C.Width = 108;
                    C.FormatString = Settings.Global.NumberFormat;
                    C.HorizontalContentAlignment = HorizontalAlignment.Right;
                    ScheduleGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, ScheduleGrid );
                    C.DataType = DGridDataType.Decimal;
                    C.Header = "Credit";
                    C.Footer = "";
                    C.FieldName = "CREDIT";
                    C.Width = 108;
                    C.FormatString = Settings.Global.NumberFormat;
                    C.HorizontalContentAlignment = HorizontalAlignment.Right;
                    ScheduleGrid.Columns.Add ( C );

                    ScheduleGrid.BrowseData = new BrowseTable ( ScheduleGrid, T );
                    // Keys typed in the grid are routed to ProcessKey.
                    ScheduleGrid.ProcessKey = ProcessKey;
                    ScheduleGrid.Start ();
                }

                /// <summary>
                /// Returns true only for Enter and Escape. Enter counts as handled even when the
                /// grid is empty or no drill-down happens.
                /// </summary>
                public bool ProcessKey ( DGrid Grid, Key Key )
                {
                    bool Flag = false;
                    switch ( Key )
                    {
                        case Key.Enter:
                            if ( ScheduleGrid.HasRows () )
                            {
                                DataRow R = ScheduleGrid.GetCurrentDataRow ();
                                // A drill-down needs a non-null, positive ACCOUNT and an
                                // ACCOUNTTYPE string that is not contained in "AI". The NAME is
                                // trimmed before it is used as the ledger heading.
                                if ( R["ACCOUNT"] != System.DBNull.Value && (int)R["ACCOUNT"] > 0 && !"AI".Contains ( (string)R["ACCOUNTTYPE"] ) )
                                    Transactions ( (int)R["ACCOUNT"], ((string)R["NAME"]).Trim () );
                            }
                            Flag = true;
                            break;
                        case Key.Escape:
                            Close ();
                            Flag = true;
                            break;
                    }
                    return Flag;
                }

                /// <summary>
                /// The local LedgerParams named Params hides the field, so the report dates are
                /// read through this.Params. The ledger opens as a non-editable modal dialog owned
                /// by this window, and focus returns to the grid after it closes or fails.
                /// </summary>
                private void Transactions ( int Account, string AccountName )
                {
                    try
                    {
                        LedgerParams Params = new LedgerParams ();
                        Params.Ledger = false;
                        Params.Editable = false;
                        Params.Account = Account;
                        Params.AccountName = AccountName;
                        Params.Start = this.Params.StartDate;
                        Params.End = this.Params.Date;

                        Ledger SP = new Ledger ();
                        SP.Params = Params;
                        SP.Owner = this;
                        SP.ShowDialog ();
                    }
                    catch ( Exception E )
                    { ExceptionMessage.ShowError ( E, Title ); }

                    PushFocus ();
                }
                #endregion
            }
        }
