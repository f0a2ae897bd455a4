/*
 * Runs the data integrity restore as soon as the window loads, shows the outcome, and reloads
 * settings if it succeeded. ReStore runs three commands in order on one connection: the SQL from
 * CommonSQL.RemoveProcedureSQL for ONEX.RESTOREINTEGRITY, the script from
 * MaintenanceFunctions.RestoreIntegrity, and then ONEX.RESTOREINTEGRITY itself with the operator
 * and session.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;

namespace Dorleno.Configuration;

public partial class Integrity : Window
{
    public Integrity()
    {
        InitializeComponent(); CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Wait.StartWait();
        // Not awaited: ReStore returns at its first await, so the window can show the waiting icon
        // while the work runs.
        ReStore();
    }

    public async System.Threading.Tasks.Task<bool> ReStore()
    {
        bool Done = false;

        Wait.StartWait();
        SqlConnection Connection = null;

        try
        {
            Connection = await ConnectionString.GetConnectionAsync();
            SqlCommand Command = new("", Connection);
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.RESTOREINTEGRITY");
            // Zero removes the command time limit, so a long restore is not cut off.
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = MaintenanceFunctions.RestoreIntegrity();
            await Command.ExecuteNonQueryAsync();

            // Parameters are added only now because the two earlier texts, run on the same
            // command, take none.
            Command.CommandText = "EXEC ONEX.RESTOREINTEGRITY @OPERATOR, @SESSION;";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();

            Done = true;
        }
        catch (Exception ex)
        {
            Done = false;
            ExceptionMessage.ShowError(ex, Title);
        }
        finally
        {
            ConnectionString.CloseConnection(Connection);

            // Runs whether the restore succeeded or failed, so the Exit button, disabled in the
            // markup, always becomes usable.
            Wait.StopWait();
            Wait.IconType = Done ? IconType.Tick : IconType.Error;
            Message.Text = "Restore data integrity" + (Done ? " completed." : " failed. Please try again.");
            ExitButton.IsEnabled = true;
        }

        // Settings are reloaded only after a successful restore, in a modal dialog owned by this
        // window.
        if (Done) ReadSettings();

        return true;
    }

    private void Exit_Click(object sender, RoutedEventArgs e) { Close(); }

    public void ReadSettings()
    {
        new WaitReadSettings()
        {
            Owner = this
        }.ShowDialog();
    }
}
