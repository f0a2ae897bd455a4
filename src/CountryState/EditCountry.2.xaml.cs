/*
 * Loads one country record by Params.ID into the form when the window opens, and saves the edited
 * values back through the ONEX.COUNTRYWRITE procedure. A fixed list of date patterns is built
 * first, and GetData then adds the stored patterns and sets the country and state type IDs before
 * their controls read their data. Save_Click checks the required text fields, turns the decimals
 * radio buttons into a number and sends every value as a parameter. Params is shared with the
 * caller: its ID picks the row, and its Done flag is set only after a successful write, which also
 * closes the window.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.CountryState
{
    public partial class EditCountry : Window
    {
        /// <summary>
        /// Set by the caller before the window is shown. ID selects the row both read and written.
        /// Done turns true only after a save succeeds, so the caller can tell a save from a cancel.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Items for the DateFormat combo. It starts with the nine fixed patterns, and GetData
        /// appends the stored default and current patterns when they are missing, so a saved custom
        /// pattern can still be chosen.
        /// </summary>
        private ObservableCollection<string> DateFormats = new ObservableCollection<string>();

        public EditCountry()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before GetData so stored formats are checked against the fixed list; a stored
            // "dd/MM/yyyy" is therefore not added a second time.
            AddDateFormats();

            try
            {
                // GetData sets CountryType.ID and StateType.ID from the row, so it has to run
                // before ReadData on those two controls.
                GetData();

                // A false result from either ReadData invalidates the window but does not stop the
                // rest of the load.
                if (!CountryType.ReadData())
                {
                    this.Invalidate();
                }

                if (!StateType.ReadData())
                {
                    this.Invalidate();
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            Country.Focus();
        }

        /// <summary>
        /// Reads the single ONEX.COUNTRY row for Params.ID. Any error, including a missing row, is
        /// shown and invalidates the window here instead of being rethrown.
        /// </summary>
        public void GetData()
        {
            SqlConnection con = null;

            try
            {
                con = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.COUNTRY WHERE ID = @ID;", con);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new DataSet();
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                adp.Fill(ds, "T");
                DataTable Prices = ds.Tables["T"];

                // Exactly one row is required; zero rows throw, and the catch below reports it.
                if (Prices.Rows.Count == 1)
                {
                    // Direct casts: a DBNull in any of these columns throws InvalidCastException,
                    // which the catch reports. Only EXCHANGEDATE is checked for DBNull.
                    Country.Text = (string)Prices.Rows[0]["NAME"];
                    CountryType.ID = (int)Prices.Rows[0]["COUNTRYTYPE"];
                    StateType.ID = (int)Prices.Rows[0]["STATETYPE"];

                    Currency.Text = (string)Prices.Rows[0]["CURRENCYNAME"];
                    Symbol.Text = (string)Prices.Rows[0]["CURRENCYSYMBOL"];
                    ISOSymbol.Text = (string)Prices.Rows[0]["ISOCURRENCYSYMBOL"];
                    TINName.Text = (string)Prices.Rows[0]["TINNAME"];
                    Coin.Text = (string)Prices.Rows[0]["DENOMINATION"];
                    // Values 1 to 3 check the matching radio button; any other value, such as 0 or
                    // 4, checks Zero.
                    switch ((int)Prices.Rows[0]["DECIMALS"])
                    {
                        case 1:
                            One.IsChecked = true;
                            break;
                        case 2:
                            Two.IsChecked = true;
                            break;
                        case 3:
                            Three.IsChecked = true;
                            break;
                        default:
                            Zero.IsChecked = true;
                            break;
                    }

                    string s = (string)Prices.Rows[0]["DEFDATEFORMAT"];
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (!DateFormats.Contains(s))
                        {
                            DateFormats.Add(s);
                        }
                    }

                    // s is reused here. From now on it holds DATEFORMAT, which drives the
                    // selection below, while DEFDATEFORMAT is only added to the list.
                    s = (string)Prices.Rows[0]["DATEFORMAT"];
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (!DateFormats.Contains(s))
                        {
                            DateFormats.Add(s);
                        }
                    }

                    DateFormat.ItemsSource = DateFormats;
                    // When DATEFORMAT is empty, index 0 is selected, which is "dd-MM-yyyy" from
                    // AddDateFormats.
                    if (!string.IsNullOrEmpty(s))
                    {
                        DateFormat.SelectedItem = s;
                    }
                    else
                    {
                        DateFormat.SelectedIndex = 0;
                    }

                    ExchangeRate.OriginalAmount = (decimal)Prices.Rows[0]["EXCHANGERATE"];
                    // A null EXCHANGEDATE leaves ExchangeDate at its initial value.
                    if (Prices.Rows[0]["EXCHANGEDATE"] != System.DBNull.Value)
                    {
                        ExchangeDate.Date = (DateTime)Prices.Rows[0]["EXCHANGEDATE"];
                    }
                }
                else
                {
                    throw new DorlenoException("Selected Country is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs on success and on failure. con is still null if GetConnection threw.
                ConnectionString.CloseConnection(con);
            }
        }

        /// <summary>
        /// The order matters, because index 0 is the default selection when no format is stored.
        /// </summary>
        private void AddDateFormats()
        {
            DateFormats.Add("dd-MM-yyyy");
            DateFormats.Add("dd/MM/yyyy");
            DateFormats.Add("dd.MM.yyyy");
            DateFormats.Add("MM-dd-yyyy");
            DateFormats.Add("MM/dd/yyyy");
            DateFormats.Add("MM.dd.yyyy");
            DateFormats.Add("yyyy-MM-dd");
            DateFormats.Add("yyyy/MM/dd");
            DateFormats.Add("yyyy.MM.dd");
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Saves only when IsValid passes. On failure the error is shown and the window stays open
        /// with focus on Country; on success Done is set and the window closes.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection con = null;

                try
                {
                    // Each required field goes through GetValidatedSQLText and Trim, so input made
                    // only of spaces counts as empty. These checks throw before any connection is
                    // opened.
                    string s = Utility.GetValidatedSQLText(Country.Text).Trim();
                    if (string.IsNullOrEmpty(s))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    string c = Utility.GetValidatedSQLText(Currency.Text).Trim();
                    if (string.IsNullOrEmpty(c))
                    {
                        throw new DorlenoException("Currency Name is empty !");
                    }

                    string x = Utility.GetValidatedSQLText(Symbol.Text).Trim();
                    if (string.IsNullOrEmpty(x))
                    {
                        throw new DorlenoException("Currency Symbol is empty !");
                    }

                    string i = Utility.GetValidatedSQLText(ISOSymbol.Text).Trim();
                    if (string.IsNullOrEmpty(i))
                    {
                        throw new DorlenoException("ISO Currency Symbol is empty !");
                    }

                    // d stays 0 when Zero is checked or nothing is; the mapping mirrors the switch
                    // in GetData.
                    int d = 0;
                    if (One.IsChecked ?? false)
                    {
                        d = 1;
                    }
                    else if (Two.IsChecked ?? false)
                    {
                        d = 2;
                    }
                    else if (Three.IsChecked ?? false)
                    {
                        d = 3;
                    }

                    // With no decimals the denomination is cleared. @DENOMINATION reads Coin.Text
                    // after this, so the saved value is empty too.
                    if (d == 0)
                    {
                        Coin.Text = "";
                    }

                    // A positive rate requires a date. A rate of zero or less needs no date and is
                    // saved with a null one below.
                    if (ExchangeRate.Amount > 0)
                    {
                        if (ExchangeDate.Date == null)
                        {
                            throw new DorlenoException("Date of Exchange Rate is empty !");
                        }
                    }

                    con = ConnectionString.GetConnection();

                    SqlCommand cmd = new SqlCommand("EXEC ONEX.COUNTRYWRITE @OPERATOR, @SESSION, @ID, @NAME, @COUNTRYTYPE, @STATETYPE, @CURRENCYNAME, @CURRENCYSYMBOL, @ISOCURRENCYSYMBOL, @TINNAME, @DENOMINATION, @DECIMALS, @DATEFORMAT, @EXCHANGERATE, @EXCHANGEDATE", con);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", s);
                    cmd.Parameters.AddWithValue("@COUNTRYTYPE", CountryType.ID);
                    cmd.Parameters.AddWithValue("@STATETYPE", StateType.ID);

                    cmd.Parameters.AddWithValue("@CURRENCYNAME", c);
                    cmd.Parameters.AddWithValue("@CURRENCYSYMBOL", x);
                    cmd.Parameters.AddWithValue("@ISOCURRENCYSYMBOL", i);
                    cmd.Parameters.AddWithValue("@TINNAME", Utility.GetValidatedSQLText(TINName.Text).Trim());
                    cmd.Parameters.AddWithValue("@DENOMINATION", Utility.GetValidatedSQLText(Coin.Text).Trim());
                    cmd.Parameters.AddWithValue("@DECIMALS", d);
                    // ItemsSource holds plain strings and no value path is set, so SelectedValue
                    // is the chosen pattern string itself.
                    cmd.Parameters.AddWithValue("@DATEFORMAT", DateFormat.SelectedValue);

                    cmd.Parameters.AddWithValue("@EXCHANGERATE", ExchangeRate.Amount);
                    // Same test as above: the date is sent only with a positive rate, and
                    // otherwise DBNull is stored.
                    if (ExchangeRate.Amount > 0)
                    {
                        cmd.Parameters.AddWithValue("@EXCHANGEDATE", ExchangeDate.Date);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@EXCHANGEDATE", DBNull.Value);
                    }

                    cmd.ExecuteNonQuery();

                    // Reached only if ExecuteNonQuery returned without throwing.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }

                // Closing happens after the finally block, so the connection is already closed.
                if (Params.Done)
                {
                    Close();
                    return;
                }

                Country.Focus();
            }
        }
    }
}
