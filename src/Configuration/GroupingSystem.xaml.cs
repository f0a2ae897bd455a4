/*
 * Lets the user choose basic or advanced account grouping, starting from Settings.AccountGrouping,
 * and saves the choice through ONEX.CHANGEACCOUNTGROUPING, closing only on success.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;

namespace Dorleno.Configuration;

public partial class GroupingSystem : Window
{
    public GroupingSystem()
    {
        InitializeComponent(); CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Any value other than "B" is shown as Advanced.
        if (Settings.AccountGrouping == "B")
        {
            Basic.IsChecked = true;
            Advanced.IsChecked = false;
        }
        else
        {
            Basic.IsChecked = false;
            Advanced.IsChecked = true;
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        bool Done = false;
        SqlConnection Connection = null;

        try
        {
            // Basic selected gives "B"; anything else, including Advanced selected, gives "A".
            string Grouping = (bool)Basic.IsChecked ? "B" : "A";

            Connection = ConnectionString.GetConnection();
            SqlCommand Command = new("EXEC ONEX.CHANGEACCOUNTGROUPING @OPERATOR, @SESSION, @GROUPING; ", Connection);
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@GROUPING", Grouping);
            Command.ExecuteNonQuery();
            // Updated only after the procedure succeeds, so the in-memory setting matches the
            // server; on failure the error is shown and the dialog stays open.
            Settings.AccountGrouping = Grouping;
            Done = true;
        }
        catch (Exception ex)
        {
            ExceptionMessage.ShowError(ex, Title);
        }
        finally
        {
            ConnectionString.CloseConnection(Connection);
        }

        if (Done) Close();
    }
}
