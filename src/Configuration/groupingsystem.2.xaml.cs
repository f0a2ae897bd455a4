/*
 * Lets the user switch the account grouping between basic ("B") and advanced ("A"). The current
 * value is read from Settings.AccountGrouping on load. Save sends the choice to
 * ONEX.CHANGEACCOUNTGROUPING and closes the window on success.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{
    /// <summary>
    /// Interaction logic for GroupingSystem.xaml
    /// </summary>
    public partial class GroupingSystem : Window
    {
        public GroupingSystem()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any stored value other than "B", including null, selects Advanced.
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

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Saved = false;

            SqlConnection Connection = null;

            try
            {
                // Anything other than a checked Basic box saves "A".
                string System = Basic.IsChecked == true ? "B" : "A";

                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new
                    SqlCommand
                    (
                        "EXEC ONEX.CHANGEACCOUNTGROUPING @OPERATOR, @SESSION, @GROUPING; ",
                        Connection
                    );

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);

                Command.Parameters.AddWithValue("@GROUPING", System);

                Command.ExecuteNonQuery();

                // The in-memory setting changes only after the command succeeds, so a failure
                // leaves Settings matching the database.
                Settings.AccountGrouping = System;

                Saved = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (Saved == true)
            {
                Close();
            }
        }
    }
}
