/*
 * Edits an existing account group taken from Params. Its name, parent, list order, schedule, total
 * and trading flags and type are loaded into the form and saved with one stored procedure call.
 * The procedure name and the Trading tooltip depend on whether Settings.AccountGrouping is "B".
 * Params.Done is set only after the call succeeds, and it decides whether Save closes the window
 * or returns focus to the name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    public partial class EditAccountGroup : Window
    {
        private DataTable T;

        public IOParams Params;
        /// <summary>
        /// Type codes in GType's item order: the index found here on load is used to read the code
        /// back on save, so index 1 gives "C".
        /// </summary>
        private List<String> Types = new List<string>() { "X", "C", "V", "F" };

        public EditAccountGroup()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Trading.ToolTip = "Please select only those Account Groups\nwhich are direct children of " + (Settings.AccountGrouping == "B" ? "Income or Expenditure" : "Revenue or Expenses");

                Group.Text = Params.Name;
                Groups.ID = Params.ParentID;

                ListOrder.OriginalAmount = Params.ListOrder;
                Schedule.Text = Params.Schedule;
                
                Total.IsChecked = Params.IsTotal;
                Trading.IsChecked = Params.IsTrading;
                // A type not in the list gives -1, which leaves GType with no selection.
                GType.SelectedIndex = Types.IndexOf(Params.Type);

                if (Params.IsBuiltIn == true)
                {
                    Group.IsEnabled = false;
                    Groups.IsEnabled = false;
                }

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

                // Built-in groups have the parent picker disabled, so they skip this check and
                // keep the parent ID they loaded with.
                if (Groups.IsEnabled == true && Groups.ID == 0)
                    throw new DorlenoException("A parent group must be selected !");

                Connection = ConnectionString.GetConnection();
                // Both procedures take the same ten arguments in the same order.
                SqlCommand Cmd = new SqlCommand("EXEC " + (Settings.AccountGrouping == "B" ? "ONEX.EDITACCOUNTGROUP" : "ONEX.EDITACCOUNTSGROUP") + " @OPERATOR, @SESSION, " +
                     "@ID, @GROUPNAME, @PARENT, @ORDER, @SCHEDULE, @TOTAL, @TRADING, @TYPE; ", Connection);

                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                Cmd.Parameters.AddWithValue("@ID", Params.ID);
                Cmd.Parameters.AddWithValue("@GROUPNAME", Group);
                Cmd.Parameters.AddWithValue("@PARENT", Groups.ID);

                Cmd.Parameters.AddWithValue("@ORDER", (Int32)ListOrder.Amount);
                Cmd.Parameters.AddWithValue("@SCHEDULE", Schedule.Text.Trim());
                // An unchecked or indeterminate box is sent as "N".
                Cmd.Parameters.AddWithValue("@TOTAL", Total.IsChecked == true ? "Y" : "N");
                Cmd.Parameters.AddWithValue("@TRADING", Trading.IsChecked == true ? "Y" : "N");

                // With no type selected, this index is -1 and the lookup throws; the catch reports
                // it and the window stays open.
                Cmd.Parameters.AddWithValue("@TYPE", Types[GType.SelectedIndex]);

                Cmd.ExecuteNonQuery();

                Params.Done = true;
            }
            catch (Exception ex) { ExceptionMessage.ShowError(ex, this.Title); }
            finally { ConnectionString.CloseConnection(Connection); }

            if (Params.Done == true)
                Close();
            else
                Group.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
