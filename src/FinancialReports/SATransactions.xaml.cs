        /*
         * Shows one sub-account's transactions between two dates, with the period and the opening
         * and closing balances printed above a grid. On load, the header text is filled from
         * Params, then StartGrid defines the grid columns and gives the grid a SQL browse over
         * ONEX.FINTRANS, narrowed by the condition string that GetFilter builds. Params must be
         * assigned between construction and showing, because every step reads it. The View button
         * reads the hidden TRANS and DOCUMENT values of the current row and opens that document.
         * Both ways of closing go through a Yes/No confirmation.
         */
        using System;
        using System.Collections.Generic;
        using System.Windows;
        using System.Windows.Controls;
        using System.Windows.Input;

        namespace Dorleno.FinancialReports
        {
            public partial class SATransactions : Window
            {
                #region Variables
                // Additional Variables
                public ReportParams Params;
                #endregion

                #region Constructor
                public SATransactions ()
                {
                    InitializeComponent ();
                    CommonProperties.SetWindowProperties ( this );
                }
                #endregion

                #region Window-Wide Events
                /// <summary>
                /// The header lines read Params outside the try block, so an unassigned Params
                /// fails here before the grid is built.
                /// </summary>
                private void Window_Loaded ( object sender, RoutedEventArgs e )
                {
                    SubAccount.Text = Params.Name;
                    var X = Settings.Global.GeneralHighlight;
                    // Each label is followed by its value drawn with the highlight brush, and
                    // AddLineBreak starts the next pair. For a balance, the side text from Params
                    // follows the formatted amount after one space, as in "1,500.00 " plus OSide.
                    Detail.AddText ( "Period : " ).AddText ( Params.From.ToString ( Settings.Global.DateFormatString ) + " To " + Params.To.ToString ( Settings.Global.DateFormatString ), brush: X );
                    Detail.AddLineBreak ().AddText ( "Opening Balance : " ).AddText ( Params.Opening.ToString ( Settings.Global.NumberFormat ) + " " + Params.OSide, brush: X );
                    Detail.AddLineBreak ().AddText ( "Closing Balance : " ).AddText ( Params.Closing.ToString ( Settings.Global.NumberFormat ) + " " + Params.CSide, brush: X );

                    HelpBox.ToolTip = Document.GetVisuals ();

                    // If the grid setup throws, the error is shown and the window stays open with
                    // whatever columns were added, and focus still moves to the grid.
                    try
                    {
                        StartGrid ();
                    }
                    catch ( Exception E )
                    { ExceptionMessage.ShowError ( E, Title ); }

                    PushFocus ();
                }

                public void PushFocus ()
                { SATGrid.Focus (); }

                private void Window_Close ( object sender, MouseButtonEventArgs e )
                {
                    ExitWindow ();
                }

                private void OK_Click ( object sender, RoutedEventArgs e )
                {
                    ExitWindow ();
                }

                /// <summary>
                /// The caption text serves as both the first line and the title of the
                /// confirmation. Answering No sends focus back to the grid so keyboard work can
                /// continue.
                /// </summary>
                public void ExitWindow ()
                {
                    if ( AlertBox.MessageBoxEx ( Caption.Text + "\nAre you sure you want to exit !", Caption.Text, MessageBoxButton.YesNo, MessageBoxImage.Question ) == MessageBoxResult.Yes )
                        Close ();
                    else
                        PushFocus ();
                }
                #endregion

                #region Start Grid
                /// <summary>
                /// Seven visible columns come first. They are followed by four hidden ones that
                /// carry the sort order, the document and transaction numbers, and the row key.
                /// </summary>
                public void StartGrid ()
                {
                    // Date, Document Type, Number, Particulars,Debit, Credit, Narration

                    DGridColumn C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.DateTime;
                    C.Header = "Date";
                    C.Footer = "";
                    C.FieldName = "DATE";
                    C.FormatString = Settings.Global.DateFormatString;
                    SATGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.String;
                    C.Header = "Type";
                    C.ToolTip = "Document Type";
                    C.Footer = "";
                    C.FieldName = "DTYPE";
                    // DTYPE is not read directly from a table column; Function holds a SQL
                    // expression whose alias matches FieldName.
                    C.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
                    SATGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.String;
                    C.Header = "Number";
                    C.Footer = "";
                    C.FieldName = "NUMBER";
                    SATGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.String;
                    C.Header = "Particulars";
                    C.Footer = "";
                    C.FieldName = "PART";
                    // Particulars is computed from four fields of the transaction row. Like
                    // DTYPE, this expression carries its alias.
                    C.Function = "ONEX.GETPARTICULARSEX (TRANS, ACCOUNT, OACCOUNT, DOCUMENT) AS PART";
                    SATGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.Decimal;
                    C.Header = "Debit";
                    C.Footer = "";
                    C.FieldName = "DEBIT";
                    C.Width = 108;
                    C.FormatString = Settings.Global.NumberFormat;
                    C.CoerceDecimal = Utility.CoerceDecimal;
                    C.HorizontalContentAlignment = HorizontalAlignment.Right;
                    SATGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.Decimal;
                    C.Header = "Credit";
                    C.Footer = "";
                    C.FieldName = "CREDIT";
                    C.Width = 108;
                    C.FormatString = Settings.Global.NumberFormat;
                    C.CoerceDecimal = Utility.CoerceDecimal;
                    C.HorizontalContentAlignment = HorizontalAlignment.Right;
                    SATGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.String;
                    C.Header = "Narration";
                    C.Footer = "";
                    C.FieldName = "NARRATION";
                    SATGrid.Columns.Add ( C );

                    // TRANSORT is the only column flagged IsSortColumn, and it is hidden, so rows
                    // follow its order without it being shown.
                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.String;
                    C.Header = "SORT";
                    C.Footer = "";
                    C.FieldName = "TRANSORT";
                    C.IsSortColumn = true;
                    C.Hidden = true;
                    SATGrid.Columns.Add ( C );

                    // DOCUMENT and TRANS stay hidden but must remain, because View_Click reads
                    // both by field name from the current row.
                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.Integer;
                    C.Header = "DOC";
                    C.Footer = "";
                    C.FieldName = "DOCUMENT";
                    C.Hidden = true;
                    C.HorizontalContentAlignment = HorizontalAlignment.Right;
                    SATGrid.Columns.Add ( C );

                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.Integer;
                    C.Header = "TRANS";
                    C.Footer = "";
                    C.FieldName = "TRANS";
                    C.Hidden = true;
                    C.HorizontalContentAlignment = HorizontalAlignment.Right;
                    SATGrid.Columns.Add ( C );

                    // ID is the only column marked IsPrimaryKey.
                    C = new DGridColumn ( DGridColumnType.TextBox, SATGrid );
                    C.DataType = DGridDataType.Integer;
                    C.Header = "ID";
                    C.Footer = "";
                    C.FieldName = "ID";
                    C.IsPrimaryKey = true;
                    C.Hidden = true;
                    C.HorizontalContentAlignment = HorizontalAlignment.Right;
                    SATGrid.Columns.Add ( C );

                    // Build the function dictionary
                    Dictionary<string, string> Functions = new Dictionary<string, string> ();
                    Functions.Add ( "SAT", GetFilter () );
                    SATGrid.BrowseData = new SQLBrowse ( SATGrid, ConnectionString.Database, "ONEX.FINTRANS", null, Functions );
                    SATGrid.Start ();
                }

                /// <summary>
                /// Joins five conditions with AND. Both date bounds are inclusive, and FromSQL and
                /// ToSQL are placed inside single quotes exactly as given. For example, with
                /// Params.ID = 42 the result begins "SUBACCOUNT = 42 AND DOCUMENT &lt;= 9 AND
                /// DATESORT &gt;= '" and then continues with the two date bounds and the TRANSTYPE
                /// test.
                /// </summary>
                public string GetFilter ()
                {
                    string S = "SUBACCOUNT = " + Params.ID.ToString ();
                    S = S + " AND DOCUMENT <= 9";
                    S = S + " AND DATESORT >= '" + Params.FromSQL + "'"; // DateSort >= Start
                    S = S + " AND DATESORT <= '" + Params.ToSQL + "'"; // DateSort <= End
                    S = S + " AND TRANSTYPE = 'R'";

                    return S;
                }
                #endregion

                #region Other Methods
                /// <summary>
                /// With no rows, this only returns focus to the grid.
                /// </summary>
                private void View_Click ( object sender, RoutedEventArgs e )
                {
                    if ( SATGrid.HasRows () )
                    {
                        try
                        {
                            int Trans = 0, Document = 0;
                            FieldValue Value = SATGrid.GetCurrentFieldValue ( "TRANS" );
                            // A missing TRANS or DOCUMENT value throws DataReadError, which the
                            // catch below shows as a message. The unboxing cast needs an int in
                            // Value.Value; any other type throws InvalidCastException, which is
                            // caught the same way.
                            if ( Value.Present )
                                Trans = (int)Value.Value;
                            else
                                throw new DorlenoException ( ErrorStrings.DataReadError );

                            Value = SATGrid.GetCurrentFieldValue ( "DOCUMENT" );
                            if ( Value.Present )
                                Document = (int)Value.Value;
                            else
                                throw new DorlenoException ( ErrorStrings.DataReadError );

                            // Rows whose TRANS or DOCUMENT is zero or negative are skipped without
                            // any message. The type is written as Dorleno.Document because the
                            // local int named Document hides the bare name.
                            if ( Trans > 0 && Document > 0 )
                                DocumentView.ViewDocument ( Dorleno.Document.GetDocument ( Document ), DocumentClass.Regular, Trans, this, true );
                        }
                        catch ( Exception E )
                        { ExceptionMessage.ShowError ( E, Title ); }
                    }

                    // Focus returns to the grid after the view closes, after an error, or when
                    // nothing was opened.
                    PushFocus ();
                }
                #endregion
            }
        }
