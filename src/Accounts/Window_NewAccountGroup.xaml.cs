/*
 * Creates a new account group under the parent chosen in Groups, which starts at Params.ParentID.
 * Save requires a name and a parent. It then calls ONEX.NEWACCOUNTGROUP when
 * Settings.AccountGrouping is "B" and ONEX.NEWACCOUNTSGROUP otherwise, reading the new group's ID
 * from the output parameter into Params.ID. Params.Done is set only after that succeeds, and it
 * decides whether the window closes or focus returns to the name.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    public partial class NewAccountGroup : Window
    {
        private DataTable T;
        public IOParams Params;

        public NewAccountGroup()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Groups.ID = Params.ParentID;

                if (Groups.ReadData() == false)
                    this.Invalidate();
            }

            catch (Exception ex) { this.Invalidate(); ExceptionMessage.ShowError(ex, this.Title); }

            Group.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == false)
                return;

            SqlConnection Connection = null;

            try
            {
                String Group = Utility.GetValidatedSQLText(this.Group.Text).Trim();

                if (String.IsNullOrEmpty(Group) == true)
                    throw new DorlenoException("Group name is empty !");

                // A parent ID of 0 means none is chosen; unlike editing, every new group needs a
                // parent.
                if (Groups.ID == 0)
                    throw new DorlenoException("A parent group must be selected !");

                Connection = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC " + (Settings.AccountGrouping == "B" ? "ONEX.NEWACCOUNTGROUP" : "ONEX.NEWACCOUNTSGROUP") + " @OPERATOR, @SESSION, " +
                     "@GROUPNAME, @PARENT, @ID OUTPUT; ", Connection);

                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                Cmd.Parameters.AddWithValue("@GROUPNAME", Group);
                Cmd.Parameters.AddWithValue("@PARENT", Groups.ID);

                // Output parameter that the procedure fills with the new group's ID; it is read
                // only after ExecuteNonQuery returns.
                Cmd.Parameters.Add("@ID", SqlDbType.Int);
                Cmd.Parameters["@ID"].Direction = ParameterDirection.Output;
                Cmd.ExecuteNonQuery();

                Params.ID = (Int32)Cmd.Parameters["@ID"].Value;

                Params.Done = true;
            }
            catch (Exception ex) { ExceptionMessage.ShowError(ex, this.Title); }
            finally { ConnectionString.CloseConnection(Connection); }

            if (Params.Done == true)
                Close();
            else
                Group.Focus();
        }
    }
}
