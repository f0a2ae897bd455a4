/*
 * Collects a company name, a financial year and a country, then builds a new company's database
 * objects on SQL Server. Window_Loaded fills in defaults and the country list, and SetToolTip
 * keeps the help tooltip and the date format in step with the chosen country. Save_Click validates
 * the input and asks for confirmation before calling CreateCompany. CreateCompany runs the whole
 * build through one reused SqlCommand: database and schema, tables, seed rows, country rows, the
 * SQL object sets and final settings. It reads the public field CompanyList and writes Database
 * and IsCancelled.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for NewCompany.xaml
    /// </summary>
    public partial class NewCompany : Window
    {
        /// <summary>
        /// Existing companies; CreateCompany passes this list to CompanyData.GetNextDatabase to
        /// pick the new database name, and only off the cloud.
        /// </summary>
        public ObservableCollection<CompanyData> CompanyList;

        /// <summary>
        /// Stays empty on the cloud path; otherwise holds the name of the database CreateCompany
        /// created.
        /// </summary>
        public string Database = "";

        /// <summary>
        /// Remains true unless CreateCompany finishes every step, including when the dialog is
        /// closed with Cancel.
        /// </summary>
        public bool IsCancelled = true;

        /// <summary>
        /// False while Window_Loaded sets up the country list, so selection changes raised during
        /// that setup skip SetToolTip; Window_Loaded then calls SetToolTip once itself.
        /// </summary>
        public bool Started;

        public NewCompany()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetInfo();

            var Today = DateExtension.GetJustDate(DateTime.Now);

            // The financial year runs from 1 April to 31 March. In January of year Y the defaults
            // are 1 April of Y-1 to 31 March of Y; in April of Y they are 1 April of Y to 31 March
            // of Y+1.
            if (DateTime.Now.Month >= 4)
            {
                From.OriginalDate = new DateTime(Today.Year, 4, 1);
                To.OriginalDate = new DateTime(Today.Year + 1, 3, 31);
            }
            else
            {
                From.OriginalDate = new DateTime(Today.Year - 1, 4, 1);
                To.OriginalDate = new DateTime(Today.Year, 3, 31);
            }

            var X = Utility.GetRegions();
            Country.ItemsSource = X;
            // Index 0 stays selected unless a region's English name, upper-cased, equals INDIA;
            // the first such match wins.
            Country.SelectedIndex = 0;
            for (int P = 0; P < X.Count; P++)
            {
                if (X[P].Region.EnglishName.ToUpper() == "INDIA")
                {
                    Country.SelectedIndex = P;
                    break;
                }
            }

            SetToolTip();
            Company.Focus();
            Started = true;
        }

        private void SetInfo()
        {
            // The innermost call runs first, so the three runs read in order, with Admin in
            // orange-red between two label-coloured runs, all in 11-point Arial.
            InlinesBuilder.AddText(
                InlinesBuilder.AddText(
                    InlinesBuilder.AddText(Info, "User ID and Password of the Administrator for this company will be ",
                        FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11, "Arial", null),
                    "Admin", FontStyles.Normal, FontWeights.Normal, Brushes.OrangeRed, 11, "Arial", null),
                ". It is highly recommended to change them at the earliest.",
                FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11, "Arial", null);
        }

        private void Country_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                SetToolTip();
            }
        }

        public void SetToolTip()
        {
            // Besides setting the tooltip, the chosen region's date format becomes the global
            // country date format, and both date boxes redraw their text in it.
            RegionData Region = (RegionData)Country.SelectedValue;
            HelpBox.ToolTip = "Country : " + Region.Region.EnglishName + "\n" +
                "Currency : " + Region.Region.CurrencyEnglishName + " " + Region.Region.ISOCurrencySymbol +
                " (" + Region.Region.CurrencySymbol + ")";
            Settings.CountryDateFormat = Region.DateFormat;
            From.SetDateText();
            To.SetDateText();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A name of only spaces counts as empty; the DorlenoException is caught below and
                // shown like any other error.
                if (Company.Text.Trim().Length == 0)
                    throw new DorlenoException("Name is empty !");

                // Only the date parts are compared, so equal From and To dates pass.
                if (From.Date.Value.Date > To.Date.Value.Date)
                    throw new DorlenoException("Invalid financial year !");

                // Financial year and country cannot be changed after creation, so they are shown
                // back for a yes/no confirmation; any answer but Yes returns without creating
                // anything.
                if (AlertBox.MessageBoxEx("Financial Year\n" + From.Date.Value.Date.ToLongDateString() + " to " + To.Date.Value.Date.ToLongDateString() +
                    "\n\nCountry\n" + ((RegionData)Country.SelectedValue).Region.EnglishName +
                    "\n\nYou can NOT change there values later.\nAre you sure you want to create this Company ?",
                    "Create Company", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    CreateCompany();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }

        public async Task<bool> CreateCompany()
        {
            bool Done = false;

            // Save is disabled and the wait indicator started before any database work; the
            // finally block stops the indicator and reports the outcome.
            SaveButton.IsEnabled = false;
            Message.Text = "Creating company. Please wait . . .";
            Wait.StartWait();

            // The database name is reset before connecting; on the non-cloud path it is set to the
            // new database once that name is chosen.
            ConnectionString.Database = "";
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection);
                // Zero removes the command timeout, so long creation scripts are not cut off.
                Command.CommandTimeout = 0;

                // Off the cloud, a new database is created and switched to on this connection; on
                // the cloud, the objects go into the database the connection already uses.
                if (!ConnectionString.IsCloud)
                {
                    Database = CompanyData.GetNextDatabase(CompanyList);
                    ConnectionString.Database = Database;

                    Command.CommandText = "CREATE DATABASE " + Database + ";";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "USE " + Database + ";";
                    await Command.ExecuteNonQueryAsync();
                }

                // An existing ONEX schema means the target already holds a company, so creation
                // stops before the schema or any tables are made.
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT * FROM SYS.SCHEMAS WHERE NAME LIKE 'ONEX') AS S";
                if ((int)(await Command.ExecuteScalarAsync()) != 0)
                    throw new DorlenoException("Company already exists !");

                // Turned off before any tables exist, so identity values do not jump after a
                // server restart.
                Command.CommandText = "ALTER DATABASE SCOPED CONFIGURATION SET IDENTITY_CACHE = OFF;";
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "CREATE SCHEMA ONEX;";
                await Command.ExecuteNonQueryAsync();

                await CoreTables.CreateTablesAsync(Command);
                await TaxTables.CreateTablesAsync(Command);

                // CountryId is the one-based list position, so the third region gives "3"; the
                // same value is written to the CountryId setting at the end.
                string CountryId = (Country.SelectedIndex + 1).ToString();
                await TableRows.CreateTableRowsAsync(Command, CountryId, From.Date.Value.Date, To.Date.Value.Date);
                // India gets its own rows and state 21 in both the StateId setting and every
                // LOCATION row; any other country gets generic rows and state 1.
                if (((RegionData)Country.SelectedValue).Region.EnglishName.ToUpper() == "INDIA")
                {
                    await India.CreateTableRowsAsync(Command, false, CountryId);

                    Command.CommandText = "UPDATE ONEX.SETTING SET INTEGERVALUE = 21 WHERE PROPERTY = 'StateId'";
                    await Command.ExecuteNonQueryAsync();
                    Command.CommandText = "UPDATE ONEX.LOCATION SET STATE = 21";
                    await Command.ExecuteNonQueryAsync();
                }
                else
                {
                    await UnknownCountry.CreateTableRowsAsync(Command, false, CountryId);

                    Command.CommandText = "UPDATE ONEX.SETTING SET INTEGERVALUE = 1 WHERE PROPERTY = 'StateId'";
                    await Command.ExecuteNonQueryAsync();
                    Command.CommandText = "UPDATE ONEX.LOCATION SET STATE = 1";
                    await Command.ExecuteNonQueryAsync();
                }

                // The SQL object sets run in a fixed order after the tables and rows exist, with
                // SettingsSQL.FinishUpAsync last.
                await CommonSQL.CreateCommonSQLAsync(Command);
                await EntitySQL.CreateEntitySQLAsync(Command);
                await CommonFunctions.CreateCommonFunctionsAsync(Command);
                await AccountsSQL.CreateAccountsSQLAsync(Command);
                await SettingsSQL.CreateSettingsSQLAsync(Command);
                await PropertySQL.CreatePropertySQLAsync(Command);
                await GoodsSQL.CreateGoodsSQLAsync(Command);
                await TaxSystemSQL.CreateTaxSystemSQLAsync(Command);
                await AuxiliarySQL.CreateAuxiliarySQLAsync(Command);
                await DocumentsSQL.CreateDocumentsSQLAsync(Command);
                await ValuationSQL.CreateValuationSQLAsync(Command);
                await FinalisationSQL.CreateFinalisationSQLAsync(Command);
                await ReportsSQL.CreateReportsSQLAsync(Command);
                await OnlineSQL.CreateOnlineSQLAsync(Command);
                await ViewsSQL.CreateViewsSQLAsync(Command);
                await LeadAPI.CreateLEADAPISQLAsync(Command);
                await WarehouseSQL.CreateWarehouseSQLAsync(Command);
                await SettingsSQL.FinishUpAsync(Command);

                // The company name goes in as a parameter. The parameters are cleared afterwards,
                // so the reused command carries nothing over into the next statement.
                Command.CommandText = "UPDATE ONEX.SETTING SET STRINGVALUE = @Name WHERE PROPERTY = 'Name'";
                Command.Parameters.AddWithValue("@Name", Company.Text.Trim());
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();
                Command.CommandText = "UPDATE ONEX.SETTING SET INTEGERVALUE = " + CountryId + " WHERE PROPERTY = 'CountryId'";
                await Command.ExecuteNonQueryAsync();

                Done = true;
            }
            catch (Exception Ex)
            {
                // Any failing step lands here and is shown to the user, and Done stays false.
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed and the wait
                // indicator stopped on both outcomes.
                ConnectionString.CloseConnection(Connection);

                Wait.StopWait();
                if (Done)
                {
                    Message.Text = "Create Company succeeded.";
                    Wait.IconType = IconType.Pass;
                    // Only success clears IsCancelled.
                    IsCancelled = false;
                }
                else
                {
                    Message.Text = "Create Company failed !";
                    Wait.IconType = IconType.Fail;
                }
            }

            return Done;
        }
    }
}
