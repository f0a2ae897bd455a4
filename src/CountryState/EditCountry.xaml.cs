/*
 * Loads one ONEX.COUNTRY row by Params.ID into the form, lets the user change it, and writes it
 * back through ONEX.COUNTRYWRITE. On load the fixed date formats are added first, then GetData
 * fills the fields and adds the row's stored formats to that list, and then the two selection
 * boxes read their data after their IDs have been set. Any load failure invalidates the window,
 * and Save does nothing unless IsValid still holds. A successful save sets Params.Done and closes
 * the window; otherwise the window stays open with focus on the name.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;


namespace Dorleno.CountryState
{
	public partial class EditCountry : System.Windows.Window
	{
		/// <summary>
		/// Set by the caller before the window loads. ID picks the country row, and Done is set
		/// true here only after a save succeeds, so the caller can tell a save from a cancel.
		/// </summary>
		public IOParams Params;
        /// <summary>
        /// Items for the DateFormat combo: the nine fixed patterns plus any stored format not
        /// already among them, so each entry appears only once.
        /// </summary>
        private ObservableCollection<string> DateFormats = new ObservableCollection<string>();

		public EditCountry()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // Must run before GetData, which skips stored formats already in this list and then
            // binds the list to the combo.
            AddDateFormats();
            try
			{
				GetData();
				// Runs after GetData has set CountryType.ID and StateType.ID. A false result
				// invalidates the window but does not stop the next read.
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
			this.Country.Focus();
		}
		public void GetData()
		{
			SqlConnection Connection = null;
			try
			{
				Connection = ConnectionString.GetConnection();
				// Row columns are cast directly, so a NULL in any of them except EXCHANGEDATE
				// throws, and the catch below invalidates the window.
				SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.COUNTRY WHERE ID = " + Params.ID.ToString() + ";", Connection);
				DataSet DataSet = new DataSet();
				SqlDataAdapter Adapter = new SqlDataAdapter(Command);
				Adapter.Fill(DataSet, "T");
				DataTable Table = DataSet.Tables["T"];
				// Zero rows and more than one row are both treated as an unavailable country.
				if (Table.Rows.Count == 1)
				{
                    this.Country.Text = (string)Table.Rows[0]["NAME"];
					this.CountryType.ID = (int)Table.Rows[0]["COUNTRYTYPE"];
					this.StateType.ID = (int)Table.Rows[0]["STATETYPE"];
                    this.Currency.Text = (string)Table.Rows[0]["CURRENCYNAME"];
                    this.Symbol.Text = (string)Table.Rows[0]["CURRENCYSYMBOL"];
                    this.ISOSymbol.Text = (string)Table.Rows[0]["ISOCURRENCYSYMBOL"];
                    this.TINName.Text = (string)Table.Rows[0]["TINNAME"];
                    this.Coin.Text = (string)Table.Rows[0]["DENOMINATION"];
                    // A stored 1, 2 or 3 checks the matching button. Any other value, such as 0 or
                    // 5, checks Zero, and Save then writes 0 back.
                    switch ((int)Table.Rows[0]["DECIMALS"])
                    {
                        case 1: 
                            this.One.IsChecked = true; 
                            break;
                        case 2: 
                            this.Two.IsChecked = true; 
                            break;
                        case 3: 
                            this.Three.IsChecked = true;
                            break;
                        default:
                            this.Zero.IsChecked = true;
                            break;
                    }
                    string DateFormat = (string)Table.Rows[0]["DEFDATEFORMAT"];
                    if (!string.IsNullOrEmpty(DateFormat) && !this.DateFormats.Contains(DateFormat))
                    {
                        this.DateFormats.Add(DateFormat);
                    }
                    // DateFormat now holds the country's own format, which decides the selection
                    // below; DEFDATEFORMAT is only offered as a choice. Example: a stored "dd MMM
                    // yyyy" is appended as a tenth item and selected, while an empty value selects
                    // the first item, "dd-MM-yyyy".
                    DateFormat = (string)Table.Rows[0]["DATEFORMAT"];
                    if (!string.IsNullOrEmpty(DateFormat) && !this.DateFormats.Contains(DateFormat))
                    {
                        this.DateFormats.Add(DateFormat);
                    }
                    this.DateFormat.ItemsSource = this.DateFormats;
                    if (!string.IsNullOrEmpty(DateFormat))
                    {
                        this.DateFormat.SelectedItem = DateFormat;
                    }
                    else
                    {
                        this.DateFormat.SelectedIndex = 0;
                    }
                    this.ExchangeRate.OriginalAmount = (decimal)Table.Rows[0]["EXCHANGERATE"];
					// A NULL date leaves the date box unchanged.
					if (Table.Rows[0]["EXCHANGEDATE"] != System.DBNull.Value)
					{
                        this.ExchangeDate.Date = (DateTime)Table.Rows[0]["EXCHANGEDATE"];
					}
				}
				else
				{
					throw new DorlenoException("Selected Country is not available now !");
				}
			}
			catch (Exception ex)
			{
				// Errors are handled here rather than passed up, so the catch in Window_Loaded
				// does not see them.
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				// Runs on both success and failure. Connection is still null here if GetConnection
				// threw.
				ConnectionString.CloseConnection(Connection);
			}
		}
        private void AddDateFormats()
        {
            this.DateFormats.Add("dd-MM-yyyy");
            this.DateFormats.Add("dd/MM/yyyy");
            this.DateFormats.Add("dd.MM.yyyy");
            this.DateFormats.Add("MM-dd-yyyy");
            this.DateFormats.Add("MM/dd/yyyy");
            this.DateFormats.Add("MM.dd.yyyy");
            this.DateFormats.Add("yyyy-MM-dd");
            this.DateFormats.Add("yyyy/MM/dd");
            this.DateFormats.Add("yyyy.MM.dd");
        }
		private void Window_Close(object sender, MouseButtonEventArgs e) { this.Close(); }
		private void Cancel_Click(object sender, RoutedEventArgs e) { this.Close(); }

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				SqlConnection Connection = null;
				try
				{
					// Each required text is trimmed after GetValidatedSQLText, so a field holding
					// only spaces counts as empty. That stops the save with a message before any
					// connection opens.
					string TName = Utility.GetValidatedSQLText(this.Country.Text).Trim();
					if (string.IsNullOrEmpty(TName))
					{
						throw new DorlenoException("Name is empty !");
					}
					string TCurrency = Utility.GetValidatedSQLText(this.Currency.Text).Trim();
					if (string.IsNullOrEmpty(TCurrency))
					{
						throw new DorlenoException("Currency Name is empty !");
					}
					string TSymbol = Utility.GetValidatedSQLText(this.Symbol.Text).Trim();
					if (string.IsNullOrEmpty(TSymbol))
					{
						throw new DorlenoException("Currency Symbol is empty !");
					}
					string TISOSymbol = Utility.GetValidatedSQLText(this.ISOSymbol.Text).Trim();
					if (string.IsNullOrEmpty(TISOSymbol))
					{
						throw new DorlenoException("ISO Currency Symbol is empty !");
					}
					// Maps the radio buttons back to the stored number. If none is checked, the
					// result is 0.
					int TDecimals = 0;
					if (One.IsChecked == true)
					{
						TDecimals = 1;
					}
					else if (Two.IsChecked == true)
					{
						TDecimals = 2;
					}
					else if (Three.IsChecked == true)
					{
						TDecimals = 3;
					}
					// With no decimal places the denomination is cleared, so an empty value is
					// written.
					if (TDecimals == 0)
					{
						this.Coin.Text = "";
					}
					// A positive rate such as 1.25 requires a date. A rate of zero or less needs
					// none, and NULL is sent below even if a date was chosen.
					if (this.ExchangeRate.Amount > 0)
					{
						if (this.ExchangeDate.Date == null)
						{
							throw new DorlenoException("Date of Exchange Rate is empty !");
						}
					}
					Connection = ConnectionString.GetConnection();
					SqlCommand Command = new SqlCommand("EXEC ONEX.COUNTRYWRITE @OPERATOR, @SESSION, @ID, @NAME, @COUNTRYTYPE, @STATETYPE, @CURRENCYNAME, @CURRENCYSYMBOL, @ISOCURRENCYSYMBOL, @TINNAME, @DENOMINATION, @DECIMALS, @DATEFORMAT, @EXCHANGERATE, @EXCHANGEDATE", Connection);
					Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					Command.Parameters.AddWithValue("@SESSION", Settings.Session);
					Command.Parameters.AddWithValue("@ID", this.Params.ID);
					Command.Parameters.AddWithValue("@NAME", TName);
					Command.Parameters.AddWithValue("@COUNTRYTYPE", this.CountryType.ID);
					Command.Parameters.AddWithValue("@STATETYPE", this.StateType.ID);
					Command.Parameters.AddWithValue("@CURRENCYNAME", TCurrency);
					Command.Parameters.AddWithValue("@CURRENCYSYMBOL", TSymbol);
					Command.Parameters.AddWithValue("@ISOCURRENCYSYMBOL", TISOSymbol);
					Command.Parameters.AddWithValue("@TINNAME", Utility.GetValidatedSQLText(this.TINName.Text).Trim());
					Command.Parameters.AddWithValue("@DENOMINATION", Utility.GetValidatedSQLText(this.Coin.Text).Trim());
					Command.Parameters.AddWithValue("@DECIMALS", TDecimals);
					Command.Parameters.AddWithValue("@DATEFORMAT", this.DateFormat.SelectedValue);
					Command.Parameters.AddWithValue("@EXCHANGERATE", this.ExchangeRate.Amount);
					if (this.ExchangeRate.Amount > 0)
					{
						Command.Parameters.AddWithValue("@EXCHANGEDATE", this.ExchangeDate.Date);
					}
					else
					{
						Command.Parameters.AddWithValue("@EXCHANGEDATE", System.DBNull.Value);
					}
					// Done is set only when the procedure runs without throwing. A validation
					// exception above also skips it.
					Command.ExecuteNonQuery();
                    this.Params.Done = true;
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
				finally
				{
					ConnectionString.CloseConnection(Connection);
				}

                // Checked after finally, so the connection is released before the window closes.
                if (this.Params.Done)
                {
                    this.Close();
				}
				else
				{
					this.Country.Focus();
				}
			}
		}
	}
}
