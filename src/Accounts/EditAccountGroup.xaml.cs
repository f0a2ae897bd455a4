/*
 * Edits an existing account group from the values passed in Params and saves them through a stored
 * procedure chosen by the account grouping setting. Loaded copies Params into the form and locks
 * the name and parent for built-in groups. Save validates the fields, runs the procedure with all
 * of them and sets Params.Done, which decides whether the window closes. The caller fills Params
 * before showing the window and checks Done afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Accounts
{
    public partial class EditAccountGroup : Window
    {
        public IOParams Params;
        private DataTable T;
        /// <summary>
        /// Positions must match the GType combo items in the XAML, since the selected index is
        /// mapped to and from these codes on load and save.
        /// </summary>
        private List<string> Types = new() { "X", "C", "V", "F" };

        public EditAccountGroup()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Trading.ToolTip = "Please select only those Account Groups" + "\n" + "which are direct children of " + (Settings.AccountGrouping == "B" ? "Income or Expenditure" : "Revenue or Expenses");

                Group.Text = Params.Name;
                Groups.ID = Params.ParentID;
                ListOrder.OriginalAmount = Params.ListOrder;
                Schedule.Text = Params.Schedule;
                Total.IsChecked = Params.IsTotal;
                Trading.IsChecked = Params.IsTrading;
                // IndexOf returns -1 when Params.Type is not in Types, which leaves the combo with
                // no selection.
                GType.SelectedIndex = Types.IndexOf(Params.Type);

                if(Params.IsBuiltIn)
                {
                    Group.IsEnabled = false;
                    Groups.IsEnabled = false;
                }

                if (!this.Groups.ReadData())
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

                    // The parent check applies only while Groups is enabled, so a built-in group
                    // is saved with whatever parent ID was loaded, even 0.
                    if (Groups.IsEnabled)
                    {
                        if (Groups.ID == 0)
                        {
                            throw new DorlenoException("A parent group must be selected !");
                        }
                    }

                    Connection = ConnectionString.GetConnection();
                    // An AccountGrouping of "B" picks EDITACCOUNTGROUP and any other value picks
                    // EDITACCOUNTSGROUP; both get the same arguments in this positional order, so
                    // adding or reordering a parameter here must match the procedure.
                    SqlCommand Command = new("EXEC " + (Settings.AccountGrouping == "B" ? "ONEX.EDITACCOUNTGROUP" : "ONEX.EDITACCOUNTSGROUP") + " @OPERATOR, @SESSION, @ID, @GROUPNAME, @PARENT, @ORDER, @SCHEDULE, @TOTAL, @TRADING, @TYPE; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@GROUPNAME", Name);
                    Command.Parameters.AddWithValue("@PARENT", Groups.ID);
                    Command.Parameters.AddWithValue("@ORDER", (int)ListOrder.Amount);
                    Command.Parameters.AddWithValue("@SCHEDULE", Schedule.Text.Trim());
                    // IsChecked is a nullable bool, so an indeterminate box is sent as "N" just
                    // like an unchecked one.
                    Command.Parameters.AddWithValue("@TOTAL", this.Total.IsChecked == true ? "Y" : "N");
                    Command.Parameters.AddWithValue("@TRADING", this.Trading.IsChecked == true ? "Y" : "N");
                    Command.Parameters.AddWithValue("@TYPE", this.Types[GType.SelectedIndex]);
                    Command.ExecuteNonQuery();
                    // Done is set only after ExecuteNonQuery returns; any exception skips it and
                    // the catch shows the message instead.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    // Runs on every path, including validation failures where Connection is still
                    // null.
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

        private void Cancel_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}
