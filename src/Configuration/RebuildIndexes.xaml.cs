/*
 * Brings the database up to date. First it runs a series of versioned data-upgrade procedures,
 * then it drops and recreates every group of SQL objects, and last it rebuilds the indexes. All of
 * this runs on one connection that ReIndex opens and closes. UpgradeDataAsync lets its exceptions
 * reach ReIndex, but RebuildCode catches its own and returns false, so the index step runs only
 * when the code rebuild worked. When everything succeeds, the settings are read again in a modal
 * window.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{
    public partial class RebuildIndexes : Window
    {
        public RebuildIndexes() { InitializeComponent(); CommonProperties.SetWindowProperties(this); }
        /// <summary>
        /// ReIndex is started without being awaited, so the window finishes loading while the
        /// update runs. The Exit button stays disabled until the finally block in ReIndex enables
        /// it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) { Wait.StartWait(); ReIndex(); }
        public async Task<bool> ReIndex()
        {
            bool Done = false;
            Wait.StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                await UpgradeDataAsync(Connection);
                // If RebuildCode returns false, it has already shown its error. The index step is
                // then skipped, and the finally block reports failure.
                Done = await RebuildCode(Connection);
                if (Done)
                {
                    // Done is reset here so that an exception in the index step is reported as a
                    // failure, not as the success of the code rebuild.
                    Done = false;
                    // Turning off identity caching for this database keeps a server restart from
                    // leaving gaps in identity values. The same command object is then reused for
                    // the index procedure.
                    SqlCommand Command = new("ALTER DATABASE SCOPED CONFIGURATION SET IDENTITY_CACHE = OFF;", Connection); await Command.ExecuteNonQueryAsync();
                    Command.CommandText = "EXEC ONEX.CREATEINDEXES @OPERATOR, @SESSION, @INDEXES;";
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // @INDEXES is a table-valued parameter. The value from
                    // IndexClasses.GetIndexTable must match the columns of the server type
                    // ONEX.INDEXTYPE named on the next line.
                    Command.Parameters.Add("@INDEXES", SqlDbType.Structured);
                    Command.Parameters["@INDEXES"].TypeName = "ONEX.INDEXTYPE";
                    Command.Parameters["@INDEXES"].Value = IndexClasses.GetIndexTable();
                    Command.CommandTimeout = 0;
                    await Command.ExecuteNonQueryAsync();
                    // The flag that asks for an update is cleared only after the index procedure
                    // has finished without an exception.
                    Settings.UpdateRequired = false;
                    Done = true;
                }
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                // The icon, the message and the Exit button are set in finally, so the user always
                // gets a result and a way to close the window, whether the update worked or
                // failed.
                Wait.IconType = Done ? IconType.Tick : IconType.Error;
                Message.Text = "Update database" + (Done ? " completed." : " failed. Please try again.");
                ExitButton.IsEnabled = true;
            }
            if (Done) { ReadSettings(); }
            return Done;
        }
        private void Exit_Click(object sender, RoutedEventArgs e) { Close(); }
        /// <summary>
        /// All the groups are dropped first and then created again, on one shared command with no
        /// time limit. CommonSQL is dropped last and created first, and Views is dropped first. The
        /// creation order is not the exact reverse of the removal order, so any reordering should
        /// be checked against what each group's objects reference. The Sales group is removed and
        /// created only for a sales team. FinishUpAsync runs after every group is in place. Any
        /// exception stops the sequence, is shown here and gives false. Groups already dropped are
        /// then not recreated.
        /// </summary>
        private async Task<bool> RebuildCode(SqlConnection Connection)
        {
            bool Done = false;
            try
            {
                SqlCommand Command = new("", Connection) { CommandTimeout = 0 };
                await ViewsSQL.RemoveViewsSQLAsync(Command);
                if (Settings.IsSalesTeam) { await SalesSQL.RemoveSalesSQLAsync(Command); }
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
                if (Settings.IsSalesTeam) { await SalesSQL.CreateSalesSQLAsync(Command); }
                await SettingsSQL.FinishUpAsync(Command);
                Done = true;
            }
            catch (Exception ex) { Done = false; ExceptionMessage.ShowError(ex, Title); }
            return Done;
        }
        /// <summary>
        /// Each version step follows the same pattern: clear the parameters, drop the procedure,
        /// create it from UpgradeSQL, then run it with the operator and session. Parameters.Clear
        /// comes first so that each EXEC gets only its own parameters and no names left over from
        /// the step before. Versions three and four also pass ProductMinor, and version six passes
        /// a Y/N sales flag. Every step runs on every update. Any failure is thrown to ReIndex, so
        /// the method only ever returns true.
        /// </summary>
        public async Task<bool> UpgradeDataAsync(SqlConnection Connection)
        {
            SqlCommand Command = new("", Connection) { CommandTimeout = 0 };
            Command.Parameters.Clear(); Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONONE"); await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionOne(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONONE @OPERATOR, @SESSION; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            await Command.ExecuteNonQueryAsync();

            Command.Parameters.Clear(); Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONTWO"); await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionTwo(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONTWO @OPERATOR, @SESSION; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            await Command.ExecuteNonQueryAsync();

            Command.Parameters.Clear(); Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONTHREE"); await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionThree(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONTHREE @OPERATOR, @SESSION, @NEWMINOR; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@NEWMINOR", Settings.ProductMinor);
            await Command.ExecuteNonQueryAsync();

            Command.Parameters.Clear(); Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONFOUR"); await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionFour(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONFOUR @OPERATOR, @SESSION, @NEWMINOR; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@NEWMINOR", Settings.ProductMinor);
            await Command.ExecuteNonQueryAsync();

            Command.Parameters.Clear(); Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONFIVE"); await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionFive(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONFIVE @OPERATOR, @SESSION; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            await Command.ExecuteNonQueryAsync();

            if (Settings.IsSalesTeam)
            {
                // The sales tables are created before the version-six procedure is run, and only
                // for a sales team.
                Command.Parameters.Clear(); await SalesTables.CreateTablesAsync(Command);
            }

            Command.Parameters.Clear(); Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VERSIONSIX"); await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpgradeSQL.VersionSix(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = "EXEC ONEX.VERSIONSIX @OPERATOR, @SESSION, @SALES; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@SALES", Settings.IsSalesTeam ? "Y" : "N");
            await Command.ExecuteNonQueryAsync();

            return true;
        }
        /// <summary>
        /// Runs as a modal dialog owned by this window, so this window cannot be used until the
        /// settings have been read.
        /// </summary>
        public void ReadSettings() { new WaitReadSettings() { Owner = this }.ShowDialog(); }
    }
}
