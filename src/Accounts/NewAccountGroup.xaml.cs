/*
 * Creates an account group under a parent, with the parent defaulting to Params.ParentID, and
 * returns the new group's ID in Params. Save requires a name and a parent, then runs the procedure
 * that matches the account grouping setting. The window closes only when Params.Done is set after
 * a successful save.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Accounts
{
    public partial class NewAccountGroup : Window
    {
        public IOParams Params;
        private DataTable T;

        public NewAccountGroup()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If ReadData reports failure for the preset parent, the window is invalidated but
                // stays open.
                Groups.ID = Params.ParentID;
                if (!Groups.ReadData())
                {
                    this.Invalidate();
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            Group.Focus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e) => this.Close();

        private void Cancel_Click(object sender, RoutedEventArgs e) => this.Close();

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    string Name = Utility.GetValidatedSQLText(Group.Text).Trim();
                    if (string.IsNullOrEmpty(Name))
                    {
                        throw new DorlenoException("Group name is empty !");
                    }

                    // A parent ID of 0 means nothing is selected, and it is rejected before any
                    // connection is opened.
                    if (Groups.ID == 0)
                    {
                        throw new DorlenoException("A parent group must be selected !");
                    }

                    Connection = ConnectionString.GetConnection();
                    // An AccountGrouping of "B" selects NEWACCOUNTGROUP and any other value
                    // selects NEWACCOUNTSGROUP; both take the same positional arguments, ending
                    // with the @ID output.
                    SqlCommand Command = new("EXEC " + (Settings.AccountGrouping == "B" ? "ONEX.NEWACCOUNTGROUP" : "ONEX.NEWACCOUNTSGROUP") + " @OPERATOR, @SESSION, @GROUPNAME, @PARENT, @ID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@GROUPNAME", Name);
                    Command.Parameters.AddWithValue("@PARENT", Groups.ID);
                    Command.Parameters.Add("@ID", SqlDbType.Int);
                    Command.Parameters["@ID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // The output is the new group's ID; a DBNull result makes the cast throw, so
                    // Done stays false and the window stays open.
                    Params.ID = (int)Command.Parameters["@ID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    // Called on every path, including early validation failures where Connection
                    // is still null.
                    ConnectionString.CloseConnection(Connection);
                }

                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    Group.Focus();
                }
            }
        }
    }
}
