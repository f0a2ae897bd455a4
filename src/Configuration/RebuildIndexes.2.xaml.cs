/*
 * Brings the database up to date: it runs six versioned upgrade procedures, drops and recreates
 * each module's stored code, creates the indexes and then reloads the settings. Window_Loaded
 * starts the run as soon as the window appears, and ReIndex drives it over one connection that it
 * opens and closes. UpgradeDataAsync lets its exceptions reach ReIndex, while RebuildCode catches
 * its own and reports failure through its return value. In either case index creation is skipped
 * and the window shows the failed state. Only a full success clears Settings.UpdateRequired and
 * opens the modal settings reload.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Configuration
{
    public partial class RebuildIndexes : Window
    {
        public RebuildIndexes()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Wait.StartWait();
            // ReIndex is started without being awaited. It reports its own outcome through the
            // wait icon, the message text and the exit button.
            ReIndex();
        }
        /// <summary>
        /// Runs in order: data upgrades, stored code rebuild, identity cache change, index
        /// creation, then a settings reload. Any exception from the upgrade scripts lands in the
        /// catch and the run counts as failed. The return value is the outcome, as shown in the UI.
        /// </summary>
        public async Task<bool> ReIndex()
        {
            bool Done = false;
            Wait.StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                //Process Database Updates
                await UpgradeDataAsync(Connection);
                // A false result means RebuildCode has already shown its error, so the index step
                // is skipped and Done stays false without a second message.
                Done = await RebuildCode(Connection);

                //Rebuild Database Indexes
                if (Done)
                {
                    Done = false;
                    // One command runs the configuration change and then the index procedure. Its
                    // parameters are added only after the ALTER, which takes none.
                    SqlCommand Command = new("ALTER DATABASE SCOPED CONFIGURATION SET IDENTITY_CACHE = OFF;", Connection);
                    await Command.ExecuteNonQueryAsync();
                    Command.CommandText = "EXEC ONEX.CREATEINDEXES @OPERATOR, @SESSION, @INDEXES;";
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // The index list is sent as a table-valued parameter, so its rows must match
                    // the server type ONEX.INDEXTYPE or the call fails.
                    Command.Parameters.Add("@INDEXES", SqlDbType.Structured);
                    Command.Parameters["@INDEXES"].TypeName = "ONEX.INDEXTYPE";
                    Command.Parameters["@INDEXES"].Value = IndexClasses.GetIndexTable();
                    Command.CommandTimeout = 0;
                    await Command.ExecuteNonQueryAsync();
                    // This flag is cleared only here, after the indexes exist, so any earlier
                    // failure leaves an update still required.
                    Settings.UpdateRequired = false;
                    Done = true;
                }
            }
            catch (Exception Error)
            {
                Done = false;
                ExceptionMessage.ShowError(Error, Title);
            }
            finally
            {
                // This block runs on both success and failure, so the exit button is re-enabled
                // and the icon and text match Done.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.IconType = Done ? IconType.Success : IconType.Failed;
                Message.Text = "Update database" + (Done ? " completed." : " failed. Please try again.");
                ExitButton.IsEnabled = true;
            }
            // Settings are reloaded only after a successful run, through the modal ReadSettings
            // dialog.
            if (Done)
                ReadSettings();
            return Done;
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Errors are shown here and turned into false, so ReIndex gets no exception from this
        /// step. One command with no timeout is reused for every module, and each call sets its own
        /// text.
        /// </summary>
        private async Task<bool> RebuildCode(SqlConnection Connection)
        {
            bool Done = false;
            try
            {
                SqlCommand Command = new("", Connection);
                Command.CommandTimeout = 0;

                // Modules are dropped starting with views and ending with the common functions and
                // common SQL, and recreated starting with common SQL. A module placed between
                // those ends in both lists is dropped before the common objects and created after
                // them.
                await ViewsSQL.RemoveViewsSQLAsync(Command);
                await OnlineSQL.RemoveOnlineSQLAsync(Command);
                await ReportsSQL.RemoveReportsSQLAsync(Command);
                await FinalisationSQL.RemoveFinalisationSQLAsync(Command);
                await ValuationSQL.RemoveValuationSQLAsync(Command);
                await DocumentsSQL.RemoveDocumentsSQLAsync(Command);
                await AccountsSQL.RemoveAccountsSQLAsync(Command);
                await SettingsSQL.RemoveSettingsSQLAsync(Command);
                await PropertySQL.RemovePropertySQLAsync(Command);
                await GoodsSQL.RemoveGoodsSQLAsync(Command);
                await TaxSystemSQL.RemoveTaxSystemSQLAsync(Command);
                await AuxiliarySQL.RemoveAuxiliarySQLAsync(Command);
                await EntitySQL.RemoveEntitySQLAsync(Command);
                await LeadAPI.RemoveLEADAPIAsync(Command);
                await WarehouseSQL.RemoveWarehouseSQLAsync(Command);

                await CommonFunctions.RemoveCommonFunctionsAsync(Command);
                await CommonSQL.RemoveCommonSQLAsync(Command);

                //Rebuild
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
                // FinishUpAsync runs last, once every module exists again.
                await SettingsSQL.FinishUpAsync(Command);
                Done = true;
            }
            catch (Exception Failed)
            {
                Done = false;
                ExceptionMessage.ShowError(Failed, Title);
            }
            return Done;
        }
        /// <summary>
        /// Each of the six steps drops its procedure, recreates it from UpgradeSQL and runs it, in
        /// version order. Parameters are cleared before each step because the command is shared and
        /// each EXEC names its own set. Versions three and four also pass the product minor number.
        /// There is no catch here, so the first failing statement stops the remaining steps and
        /// propagates to ReIndex.
        /// </summary>
        public async Task<bool> UpgradeDataAsync(SqlConnection Connection)
        {
            SqlCommand Command = new("", Connection)
            {
                CommandTimeout = 0
            };
            Command.Parameters.Clear();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONONE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionOne();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONONE @OPERATOR, @SESSION; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            await Command.ExecuteNonQueryAsync();

            Command.Parameters.Clear();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONTWO");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionTwo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONTWO @OPERATOR, @SESSION; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            await Command.ExecuteNonQueryAsync();

            Command.Parameters.Clear();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONTHREE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionThree();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONTHREE @OPERATOR, @SESSION, @NEWMINOR; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@NEWMINOR", Settings.ProductMinor);
            await Command.ExecuteNonQueryAsync();

            Command.Parameters.Clear();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONFOUR");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionFour();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONFOUR @OPERATOR, @SESSION, @NEWMINOR; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@NEWMINOR", Settings.ProductMinor);
            await Command.ExecuteNonQueryAsync();

            Command.Parameters.Clear();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONFIVE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionFive();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONFIVE @OPERATOR, @SESSION; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            await Command.ExecuteNonQueryAsync();

            Command.Parameters.Clear();
            Command.Parameters.Clear();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONSIX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionSix();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONSIX @OPERATOR, @SESSION; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            await Command.ExecuteNonQueryAsync();

            return true;
        }
        /// <summary>
        /// ShowDialog blocks until the reload window closes, and setting Owner keeps that window
        /// above this one.
        /// </summary>
        public void ReadSettings()
        {
            WaitReadSettings Wait = new() { Owner = this };
            Wait.ShowDialog();
        }
    }
}
