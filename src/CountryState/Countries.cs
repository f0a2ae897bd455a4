/*
 * Shows the country list in a grid with each country's currency and exchange rate, and downloads
 * the central bank's daily euro reference rates into it. Window_Loaded builds the highlight style
 * that RowColor returns for rows flagged as changed. StartGrid then defines the columns and starts
 * the browse, and the grid is positioned on the configured country. Edit and the states button
 * open modal dialogs. Exchange_Click asks for confirmation and runs GetExchangeRates, which
 * converts the feed into local-currency rates and saves them through a stored procedure; the grid
 * is refreshed only when that save ran.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Dorleno.CountryState
{
    public partial class Countries : Window
    {
        /// <summary>
        /// Window_Loaded builds this style and RowColor returns it, so every changed row shares
        /// this one instance.
        /// </summary>
        DGridRowColor GridRowColor;
        /// <summary>
        /// The daily XML feed read by GetExchangeRates, which quotes each currency as units per one
        /// euro.
        /// </summary>
        string eurl = "https://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml";

        public Countries()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The style must exist before StartGrid runs, because the grid calls RowColor while
            // painting and RowColor returns this field.
            GridRowColor = new DGridRowColor();
            // The targets are the field names of the rate and date columns, so the highlight is
            // tied to those two fields.
            GridRowColor.Targets.Add("EXCHANGERATE");
            GridRowColor.Targets.Add("EXCHANGEDATE");
            GridRowColor.Foreground = AllColors.GridHighlightForeground;
            GridRowColor.Background = AllColors.GridHighlightBackground;

            // The caption starts as the configured state-type word with an "s" appended, so
            // "Region" becomes "Regions"; GridAfterPaint can later replace it with the current
            // row's own type.
            States.Content = Settings.Global.StateType + "s";

            try
            {
                // Positions on Settings.CountryId after the browse has started; RepositionNew
                // takes the primary key as a string.
                StartGrid();
                CountryGrid.RepositionNew(Settings.CountryId.ToString());
            }
            catch (Exception Ex)
            {
                // Marking the window invalid makes the IsValid checks in Edit_Click and
                // States_Click skip their actions.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        /// <summary>
        /// Columns are added in display order, then the browse source and the row-colour callback
        /// are attached, and Start comes last so the grid begins with all of them in place.
        /// </summary>
        public void StartGrid()
        {
            //Add Columns;
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            CountryGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Currency";
            Column.Footer = "";
            Column.FieldName = "CURRENCYNAME";
            CountryGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Symbol";
            Column.ToolTip = "Currency Symbol";
            Column.FieldName = "CURRENCYSYMBOL";
            CountryGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "ISO";
            Column.ToolTip = "ISO Currency Symbol";
            Column.FieldName = "ISOCURRENCYSYMBOL";
            CountryGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Exchange";
            Column.ToolTip = "Exchange Rate";
            Column.Footer = "";
            Column.FieldName = "EXCHANGERATE";
            // Six decimals, so a converted rate such as 83.33333333 displays as 83.333333.
            Column.FormatString = "F6";
            // CoerceRate turns a zero rate into null.
            Column.CoerceDecimal = CoerceRate;
            Column.Width = 108;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountryGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.ToolTip = "Date";
            Column.Footer = "";
            Column.FieldName = "EXCHANGEDATE";
            // Dates follow the configured country's date format.
            Column.FormatString = Settings.Country.DateFormat;
            CountryGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "State";
            Column.Footer = "";
            Column.FieldName = "STATE";
            // STATE is computed by the database function from STATETYPE instead of being read from
            // a stored column; GridAfterPaint reads it to label the states button.
            Column.Function = "ONEX.GETSTATETYPE (STATETYPE)";
            Column.Hidden = true;
            CountryGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "C";
            Column.Footer = "";
            // RowColor reads this hidden flag, and a value of "Y" marks the row for highlighting.
            Column.FieldName = "CHANGED";
            Column.Hidden = true;
            CountryGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // The grid positions by this primary key, and Edit_Click reads it to open a country.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountryGrid.Columns.Add(Column);
            //End of Add Columns;

            //Browse Data;
            CountryGrid.BrowseData = new SQLBrowse(CountryGrid,
                ConnectionString.Database,
                "ONEX.COUNTRY",
                null,
                null);
            // The grid passes each row to RowColor, which casts it to DataRow.
            CountryGrid.GetRowColor = RowColor;
            //End of Browse Data;

            CountryGrid.Start();
        }

        /// <summary>
        /// A zero rate is reported as null, so zero and a missing rate are treated alike.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == 0)
            {
                IsNull = true;
            }
        }

        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            // The column argument is not used, so the answer is the same for every cell of a row;
            // any value other than "Y" gets no highlight.
            string Changed = (string)(((DataRow)o)["CHANGED"]);

            if (Changed == "Y")
            {
                return GridRowColor;
            }

            return null;
        }

        /// <summary>
        /// Sets the states button caption from the current row's STATE value plus "s". With no rows
        /// it falls back to "States". A missing value raises a data-read error, which is shown and
        /// invalidates the window.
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
                        States.Content = (string)Value.Value + "s";
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            else
            {
                States.Content = "States";
            }
        }

        private void PushFocus()
        {
            CountryGrid.Focus();
        }

        /// <summary>
        /// Opens EditCountry modally for the current row's ID, then refreshes the grid so the edits
        /// show once the dialog closes. Errors are shown but, unlike in Window_Loaded, do not
        /// invalidate the window.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && CountryGrid.HasRows())
            {
                try
                {
                    IOParams IO = new IOParams();
                    FieldValue Current = CountryGrid.GetCurrentFieldValue("ID");
                    if (Current.Present)
                    {
                        IO.ID = (int)Current.Value;
                        EditCountry EditCountry = new EditCountry();
                        EditCountry.Params = IO;
                        EditCountry.Owner = this;
                        EditCountry.ShowDialog();
                        CountryGrid.RepositionRefresh();
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns true only when the stored procedure was executed. Any failure in the download,
        /// the parsing or the save is shown to the user and yields false.
        /// </summary>
        private bool GetExchangeRates()
        {
            bool Changed = false;
            SqlConnection Conn = null;

            try
            {
                WebClient client = new WebClient();
                // The download is synchronous, so the window waits until it finishes.
                var content = client.DownloadData(eurl);

                // The bytes are decoded as ASCII before the XML is parsed.
                XElement xml = XElement.Parse(Encoding.ASCII.GetString(content));
                // Keeps only Cube elements that carry both a currency and a rate; the enclosing
                // Cube elements have neither and drop out. Rates parse with the invariant culture,
                // so "1.0823" reads the same under any regional setting. The query is lazy, so a
                // parse failure surfaces in the loop below and lands in the catch.
                var data = from item in xml.Descendants()
                            where item.Name.LocalName == "Cube"
                            where item.Attributes("currency").Count() > 0
                            where item.Attributes("rate").Count() > 0
                            select new { Currency = item.Attribute("currency").Value, Rate = double.Parse(item.Attribute("rate").Value, CultureInfo.InvariantCulture) };

                bool Validated = false;

                string eur = "EUR";
                // The feed is based on the euro and has no euro entry, so when the local currency
                // is the euro LocalRate is 1 from the start.
                decimal LocalRate = Settings.Country.ISOCurrencySymbol == eur ? decimal.One : decimal.Zero;

                DataTable RatesIn = CommonSQL.GetParamsTable();
                foreach (var item in data)
                {
                    decimal Rate = decimal.Zero;
                    string Iso = item.Currency;
                    // Euro rows are skipped because the feed is based on the euro; a euro row is
                    // added separately once the local base is known.
                    if (Iso != eur)
                    {
                        // Zero, negative or unparseable rates are dropped. The local currency's
                        // own rate is not stored but kept as LocalRate: a feed value of 90 for the
                        // local currency sets LocalRate to 90.
                        if (decimal.TryParse(item.Rate.ToString(), out Rate) && Rate > decimal.Zero)
                        {
                            if (Settings.Country.ISOCurrencySymbol == Iso)
                            {
                                LocalRate = Rate;
                            }
                            else
                            {
                                DataRow Row = RatesIn.NewRow();
                                Row["CODE"] = Iso;
                                Row["RATE"] = Rate;
                                RatesIn.Rows.Add(Row);
                            }
                        }
                    }
                }

                // Nothing is saved when no foreign rate was collected, or when the local currency
                // is neither the euro nor in the feed. In that case LocalRate stays zero,
                // Validated stays false, and the method returns false without a message.
                if (RatesIn.Rows.Count > 0)
                {
                    if (LocalRate > decimal.Zero)
                    {
                        // Converts each rate from units per euro into local units per one foreign
                        // unit. With LocalRate 90 and a feed value of 1.08, the stored rate is 90
                        // / 1.08 = 83.333… When the local currency is the euro, LocalRate is 1 and
                        // each feed value is inverted.
                        foreach (DataRow Row in RatesIn.Rows)
                        {
                            if ((string)Row["CODE"] != Settings.Country.ISOCurrencySymbol && (decimal)Row["RATE"] != decimal.Zero)
                            {
                                Row["RATE"] = LocalRate / (decimal)Row["RATE"];
                            }
                        }

                        // The euro row gets LocalRate itself, which is the local units per euro,
                        // for example 90 (1 when the local currency is the euro).
                        DataRow NewRow = RatesIn.NewRow();
                        NewRow["CODE"] = eur;
                        NewRow["RATE"] = LocalRate;
                        RatesIn.Rows.Add(NewRow);
                        Validated = true;
                    }
                }

                if (Validated)
                {
                    // A connection is opened only when there is something to save.
                    Conn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.UPDATEEXCHANGERATE @OPERATOR, @SESSION, @RATES;", Conn);

                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                    // All rates go as one table-valued parameter, so ONEX.PARAMSTABLE must match
                    // the CODE and RATE columns of the table from CommonSQL.GetParamsTable.
                    Cmd.Parameters.Add("@RATES", SqlDbType.Structured);
                    Cmd.Parameters["@RATES"].TypeName = "ONEX.PARAMSTABLE";
                    Cmd.Parameters["@RATES"].Value = RatesIn;
                    Cmd.ExecuteNonQuery();
                    Changed = true;
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs whether the save succeeded or failed, and also when no connection was
                // opened and Conn is still null.
                ConnectionString.CloseConnection(Conn);
            }

            return Changed;
        }

        private void States_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The dialog receives no parameters from this window.
                    States States = new States();
                    States.Owner = this;
                    States.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Exchange_Click(object sender, RoutedEventArgs e)
        {
            // Anything other than Yes leaves the data untouched.
            var res = AlertBox.MessageBoxEx(
                "Source : European Central Bank\n\nBefore proceeding, please ensure that you are\nlegally permitted to access or download any data\nfrom this source.\n\nAre you sure to continue [ Download Data ] ?",
                "Download Exchange Rates",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (res == MessageBoxResult.Yes)
            {
                // The refresh and the success message happen only after a save; failures were
                // already reported inside GetExchangeRates.
                bool Changed = GetExchangeRates();
                if (Changed)
                {
                    CountryGrid.RepositionRefresh();
                    AlertBox.MessageBoxEx(
                        "Exchange Rate download completed !",
                        "Exchange Rate",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            PushFocus();
        }
    }
}
