/*
 * Shows the country list in a browse grid, lets the user edit a country or open the states list,
 * and can refresh exchange rates from the European Central Bank daily feed. Window_Loaded prepares
 * the highlight style and calls StartGrid, which defines the columns, attaches the SQL browse over
 * ONEX.COUNTRY and the row-colour callback, then starts the grid. The hidden STATE, CHANGED and ID
 * columns feed the States button label, the row highlight and the row lookup in Edit_Click.
 * Exchange_Click asks for confirmation, then GetExchangeRates downloads, converts and writes all
 * rates in one stored-procedure call before the grid is refreshed.
 */
using System;
using System.Data;
using System.Globalization;
using System.Net;
using System.Linq;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Xml.Linq;

namespace Dorleno.CountryState
{
    public partial class Countries : Window
    {
        /// <summary>
        /// Highlight style shared by every row flagged as changed; Window_Loaded creates it before
        /// calling StartGrid, which registers RowColor.
        /// </summary>
        private DGridRowColor GridRowColor;
        /// <summary>
        /// Feed of daily reference rates, each quoted as units of a currency per one euro.
        /// </summary>
        private readonly string eurl = @"https://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml";

        public Countries()
        {
            InitializeComponent();
            // Applies the shared window settings once the XAML content exists.
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GridRowColor = new DGridRowColor();
            // Lists the exchange rate and date fields as the highlight's targets.
            GridRowColor.Targets.Add("EXCHANGERATE");
            GridRowColor.Targets.Add("EXCHANGEDATE");
            GridRowColor.Foreground = AllColors.GridHighlightForeground;
            GridRowColor.Background = AllColors.GridHighlightBackground;
            // Labels the States button with the configured state type plus "s", so a type of
            // "Province" gives "Provinces"; GridAfterPaint later replaces it with the current
            // row's type.
            States.Content = Settings.Global.StateType + "s";
            try
            {
                StartGrid();
                // Moves the grid to the row whose ID key matches the current country setting.
                CountryGrid.RepositionNew(Settings.CountryId.ToString());
            }
            catch (Exception excep)
            {
                // A failed load marks the window invalid; Edit_Click and States_Click check
                // IsValid and then do nothing.
                this.Invalidate();
                ExceptionMessage.ShowError(excep, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            // NAME sets the browse order and takes up any spare width.
            Col.IsSortColumn = true;
            Col.FillGrid = true;
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Currency";
            Col.Footer = "";
            Col.FieldName = "CURRENCYNAME";
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Symbol";
            Col.ToolTip = "Currency Symbol";
            Col.FieldName = "CURRENCYSYMBOL";
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "ISO";
            Col.ToolTip = "ISO Currency Symbol";
            Col.FieldName = "ISOCURRENCYSYMBOL";
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Exchange";
            Col.ToolTip = "Exchange Rate";
            Col.Footer = "";
            Col.FieldName = "EXCHANGERATE";
            // F6 shows six decimal places, so 0.5 appears as 0.500000.
            Col.FormatString = "F6";
            // CoerceRate turns a stored zero into null before display.
            Col.CoerceDecimal = new DGridCoerceDecimal(CoerceRate);
            Col.Width = 108;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Date";
            Col.ToolTip = "Date";
            Col.Footer = "";
            Col.FieldName = "EXCHANGEDATE";
            // Dates follow the home country's configured format.
            Col.FormatString = Settings.Country.DateFormat;
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "State";
            Col.Footer = "";
            Col.FieldName = "STATE";
            // The state type comes from a SQL function over STATETYPE; the column stays hidden and
            // only supplies GridAfterPaint with the label for the States button.
            Col.Function = "ONEX.GETSTATETYPE (STATETYPE)";
            Col.Hidden = true;
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "C";
            Col.Footer = "";
            // Hidden flag read by RowColor; a value of "Y" highlights the row.
            Col.FieldName = "CHANGED";
            Col.Hidden = true;
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // Hidden primary key, used by RepositionNew and by Edit_Click to identify the country.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountryGrid.Columns.Add(Col);

            // Columns, browse source and colour callback must all be set before Start loads the
            // rows.
            CountryGrid.BrowseData = new SQLBrowse(CountryGrid, ConnectionString.Database, "ONEX.COUNTRY");
            CountryGrid.GetRowColor = new DGridGetRowColor(RowColor);
            CountryGrid.Start();
        }

        /// <summary>
        /// Marks a zero rate as null, so a country without a rate shows as empty rather than
        /// 0.000000; other values pass through unchanged.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == decimal.Zero)
            {
                IsNull = true;
            }
        }

        /// <summary>
        /// Called by the grid for a row and column; returns the shared highlight for rows with
        /// CHANGED = "Y" and null otherwise. The cast requires CHANGED to hold a string value.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow dr = (DataRow)o;
            return ((string)dr["CHANGED"] == "Y" ? GridRowColor : null);
        }

        /// <summary>
        /// After a repaint, relabels the States button with the current row's state type plus "s",
        /// or "States" when the grid is empty. A missing STATE value is raised as a read error,
        /// shown, and marks the window invalid.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            
            if (CountryGrid.HasRows())
            {
                try
                {
                    FieldValue Value = CountryGrid.GetCurrentFieldValue("STATE");
                    if (Value.Present)
                    {
                        States.Content = ((string)Value.Value) + "s";
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception excep)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(excep, Title);
                }
            }
            else
            {
                States.Content = "States";
            }
            
        }

        private void PushFocus()
        {
            // Returns keyboard focus to the grid after each action so navigation can continue.
            CountryGrid.Focus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // On an invalid window or an empty grid nothing opens, but focus still returns to the
            // grid.
            if (this.IsValid() && CountryGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    // The current row's hidden ID selects the country to edit.
                    FieldValue Value = CountryGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        Params.ID = (int)Value.Value;    
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    EditCountry Win = new EditCountry
                    {
                        Params = Params,
                        Owner = this
                    };
                    Win.ShowDialog();
                    // ShowDialog blocks until the editor closes; the grid is then reloaded so the
                    // edits appear.
                    CountryGrid.RepositionRefresh();
                }
                catch (Exception excep)
                {
                    ExceptionMessage.ShowError(excep, Title);
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns true only when rates were converted and the stored procedure ran without an
        /// exception; any failure in download, parsing or the database is shown to the user and
        /// yields false.
        /// </summary>
        private bool GetExchangeRates()
        {
            bool Result = false;
            SqlConnection con = null;
            try
            {
                byte[] xmlBytes;
                using (var client = new WebClient())
                {
                    // Downloads the whole feed synchronously, so the window waits until it
                    // completes.
                    xmlBytes = client.DownloadData(eurl);
                }
                var xml = XElement.Parse(System.Text.Encoding.ASCII.GetString(xmlBytes));

                // Cube elements lacking either attribute are skipped. The query is deferred, so a
                // rate that fails double.Parse throws inside the foreach below and lands in the
                // catch.
                var rates = from item in xml.Descendants()
                            where item.Name.LocalName == "Cube"
                            where item.Attributes("currency").Count() > 0
                            where item.Attributes("rate").Count() > 0
                            select new
                            {
                                Currency = item.Attribute("currency").Value,
                                Rate = double.Parse(item.Attribute("rate").Value, CultureInfo.InvariantCulture)
                            };

                bool Changed = false;
                string EURCode = "EUR";
                // The feed is based on the euro and has no EUR entry, so for a euro home currency
                // the home rate is 1 from the start.
                decimal EURRate = Settings.Country.ISOCurrencySymbol == EURCode ? decimal.One : decimal.Zero;

                // Rows carry CODE and RATE and are sent as the table-valued parameter below.
                DataTable RateTable = CommonSQL.GetParamsTable();
                foreach (var rate in rates)
                {
                    decimal R = decimal.Zero;
                    // Any EUR entry in the feed is ignored; EUR is added once after conversion.
                    if (rate.Currency != EURCode)
                    {
                        // Rates that do not parse or are not above zero are dropped.
                        if (decimal.TryParse(rate.Rate.ToString(), out R) && (R > decimal.Zero))
                        {
                            // The home currency's own rate is kept apart as EURRate and is not
                            // added to the table. If the feed has no entry for a non-euro home
                            // currency, EURRate stays zero.
                            if (Settings.Country.ISOCurrencySymbol == rate.Currency)
                            {
                                EURRate = R;
                            }
                            else
                            {
                                DataRow dr = RateTable.NewRow();
                                dr["CODE"] = rate.Currency;
                                dr["RATE"] = R;
                                RateTable.Rows.Add(dr);
                            }
                        }    
                    }
                }

                // An empty table leaves Changed false, so nothing is written.
                if (RateTable.Rows.Count > 0)
                {
                    // If a non-euro home currency was missing from the feed, nothing is written
                    // and the method returns false without a message.
                    if (EURRate > decimal.Zero)
                    {
                        foreach (DataRow dra in RateTable.Rows)
                        {
                            if (((string)dra["CODE"] != Settings.Country.ISOCurrencySymbol) && ((decimal)dra["RATE"] != decimal.Zero))
                            {
                                // Converts each rate to home units per foreign unit. Example:
                                // home 2.0 per EUR and foreign 4.0 per EUR gives 2.0 / 4.0 =
                                // 0.5 home units per foreign unit. For a euro home currency
                                // EURRate is 1, so each feed value is inverted.
                                dra["RATE"] = EURRate / (decimal)dra["RATE"];
                            }
                        }
                        DataRow Row = RateTable.NewRow();
                        Row["CODE"] = EURCode;
                        // One EUR costs EURRate home units, so EUR gets the home currency's
                        // raw feed rate (1 for a euro home currency).
                        Row["RATE"] = EURRate;
                        RateTable.Rows.Add(Row);
                        Changed = true;
                    }
                }

                if (Changed)
                {
                    // The connection is obtained only when there is data to write; the finally
                    // block hands it to CloseConnection either way.
                    con = ConnectionString.GetConnection();
                    // All rates go in one call, tagged with the current operator and session.
                    SqlCommand Command = new SqlCommand("EXEC ONEX.UPDATEEXCHANGERATE @OPERATOR, @SESSION, @RATES;", con);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // The structured parameter must name the server-side table type
                    // ONEX.PARAMSTABLE.
                    Command.Parameters.Add("@RATES", SqlDbType.Structured);
                    Command.Parameters["@RATES"].TypeName = "ONEX.PARAMSTABLE";
                    Command.Parameters["@RATES"].Value = RateTable;
                    Command.ExecuteNonQuery();
                    Result = true;
                }
            }
            catch (Exception excep)
            {
                ExceptionMessage.ShowError(excep, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);   
            }
            return Result;
        }

        /// <summary>
        /// Opens the states list modally; afterwards only focus returns to the grid.
        /// </summary>
        private void States_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    States Win = new States
                    {
                        Owner = this
                    };
                    Win.ShowDialog();
                }
                catch (Exception excep)
                {
                    ExceptionMessage.ShowError(excep, Title);
                }
            }
            PushFocus();
        }

        private void Exchange_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is downloaded unless the user answers Yes.
            MessageBoxResult Result = AlertBox.MessageBoxEx("Source : European Central Bank" + "\n\n" +
                                                            "Before proceeding, please ensure that you are\nlegally permitted to access or download any data\nfrom this source." + "\n\n" +
                                                            "Are you sure to continue [ Download Data ] ?", "Download Exchange Rates", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (Result == MessageBoxResult.Yes)
            {
                // On false the grid is left as it is; GetExchangeRates has already shown any
                // error.
                if (GetExchangeRates())
                {
                    CountryGrid.RepositionRefresh();
                    AlertBox.MessageBoxEx("Exchange Rate download completed !", "Exchange Rate", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            PushFocus();
        }

    }
}
