/*
 * Keeps the set of ledger accounts whose PROJECT flag is 'Y' and lists them by name. Add opens
 * AccountSelection and sets the flag on the chosen account. Remove asks for confirmation and sets
 * it to 'N'. Every change is written to the database at once, and GetAccounts then reloads the
 * list, so OK only closes the window.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Dorleno.Accounts;

namespace Dorleno.Miscellaneous
{
    public partial class ProjectAccounts : Window
    {
        /// <summary>
        /// Created and bound as the list's ItemsSource in Window_Loaded before the first
        /// GetAccounts. GetAccounts clears and refills this same instance, so the ListBox follows
        /// it without rebinding.
        /// </summary>
        ObservableCollection<GeneralClass> Accounts;

        public ProjectAccounts()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Info.Text = "Select every expense or any other account, the amounts posted to it in documents become part of the total Project Cost.";
            this.Accounts = new ObservableCollection<GeneralClass>();
            this.AccountList.ItemsSource = this.Accounts;

            this.GetAccounts();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Id picks the row to select after the reload; when it is 0 or not in the list, the first
        /// row is selected. For example, with accounts sorted A(5), B(9), C(2) and Id 9, the
        /// counter is 1 at B, so SelectedIndex becomes 1. If the query fails, the error is shown
        /// and any rows already added stay in the list.
        /// </summary>
        public void GetAccounts(int Id = 0)
        {
            int Item = 0;
            this.Accounts.Clear();
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT ID, NAME FROM ONEX.ACCOUNT WHERE PROJECT = 'Y' ORDER BY NAME;", Connection);
                DataSet ResultSet = new DataSet();
                SqlDataAdapter SQLAdapter = new SqlDataAdapter(Command);

                SQLAdapter.Fill(ResultSet, "T");

                DataTable Result = ResultSet.Tables["T"];
                int Counter = 0;

                foreach (DataRow row in Result.Rows)
                {
                    var Account = new GeneralClass()
                    {
                        ID = (int)row["ID"],
                        Name = (string)row["NAME"]
                    };

                    this.Accounts.Add(Account);

                    if (Account.ID == Id)
                    {
                        Item = Counter;
                    }

                    Counter++;
                }
            }
            catch (Exception Exc)
            {
                WinExtension.Invalidate(this);

                ExceptionMessage.ShowError(Exc, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (this.Accounts.Count > 0)
            {
                this.AccountList.SelectedIndex = Item;
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // AccountSelection fills Params. The account is flagged only when the dialog was not
            // cancelled and returned a positive ID.
            var Params = new ReturnValue();

            Params.AllowedTypes = "CPSDRVO";

            var Selection = new AccountSelection
            {
                RetParams = Params,
                Owner = this
            };

            Selection.ShowDialog();

            if (!Params.Cancelled && Params.ID > 0)
            {
                this.AddRemove(Params.ID);
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when there are accounts, one is selected and the user answers Yes.
            // SelectedValue is the GeneralClass item itself, because the items are GeneralClass
            // objects.
            if (this.Accounts.Count > 0 && this.AccountList.SelectedIndex >= 0 && MessageBox.Show("Remove Account\n" + ((GeneralClass)this.AccountList.SelectedValue).Name + " ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.AddRemove(((GeneralClass)this.AccountList.SelectedValue).ID, "N");
            }
        }

        /// <summary>
        /// Project "Y" adds the account to project cost and "N" removes it. The list is reloaded
        /// even after a failed update. After an add, the new account is selected; after a remove,
        /// the first row is. Adding an account that is already flagged just writes 'Y' again.
        /// </summary>
        public void AddRemove(int Id, string Project = "Y")
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("UPDATE ONEX.ACCOUNT SET PROJECT = @Project WHERE ID = @Id;", Connection);

                Command.Parameters.AddWithValue("@Project", Project);
                Command.Parameters.AddWithValue("@Id", Id);

                Command.ExecuteNonQuery();
            }
            catch (Exception Exc)
            {
                WinExtension.Invalidate(this);

                ExceptionMessage.ShowError(Exc, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            this.GetAccounts((Project == "Y" ? Id : 0));
        }
    } // End of ProjectAccount 
}
