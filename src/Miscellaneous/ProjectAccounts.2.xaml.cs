/*
 * Maintains the accounts flagged PROJECT = 'Y', whose postings count toward project cost, in a
 * list bound to the Accounts collection. GetAccounts reloads that collection from the database and
 * picks a row to select. Adding runs AccountSelection and sets the chosen account's flag to 'Y'.
 * Removing asks for confirmation and sets the selected account's flag to 'N'. Both go through
 * AddRemove, which reloads the list afterwards.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Accounts;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;

namespace Dorleno.Miscellaneous
{
    public partial class ProjectAccounts : Window
    {
        /// <summary>
        /// This is created in Window_Loaded and bound as the list's ItemsSource, so GetAccounts and
        /// AddRemove need the window loaded first. Changes to it show directly in the list.
        /// </summary>
        private ObservableCollection<GeneralClass> Accounts;

        public ProjectAccounts()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Text = "Select every expense or any other account, the amounts posted to it in documents become part of the total Project Cost.";

            Accounts = new ObservableCollection<GeneralClass>();
            AccountList.ItemsSource = Accounts;

            GetAccounts();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// M holds the list index of the row whose ID equals Id, defaulting to 0. Example: rows
        /// ordered by name as accounts 5, 9, 2 with Id 9 give M = 1. An Id that is not found, or 0,
        /// selects the first row.
        /// </summary>
        public void GetAccounts(int Id = 0)
        {
            int M = 0;

            Accounts.Clear();
            SqlConnection ONEQ = null;

            try
            {
                ONEQ = ConnectionString.GetConnection();

                SqlCommand Com = new SqlCommand("SELECT ID, NAME FROM ONEX.ACCOUNT WHERE PROJECT = 'Y' ORDER BY NAME;", ONEQ);
                DataSet Ds = new DataSet();
                SqlDataAdapter Da = new SqlDataAdapter(Com);

                Da.Fill(Ds, "T"); DataTable Dt = Ds.Tables["T"];

                int i = 0;

                foreach (DataRow row in Dt.Rows)
                {
                    GeneralClass C = new GeneralClass() { ID = (int)row["ID"], Name = (string)row["NAME"] };
                    Accounts.Add(C);

                    if (C.ID == Id)
                        M = i;

                    i ++;
                }
            }

            catch (Exception xe)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(xe, this.Title);
            }
            finally
            {
                // The connection is closed even when the query fails, and any rows added before
                // the error stay in the list.
                ConnectionString.CloseConnection(ONEQ);
            }

            // The selection is set only when at least one account loaded, so an empty list keeps
            // no selection.
            if (Accounts.Count > 0)
                AccountList.SelectedIndex = M;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            ReturnValue Params = new ReturnValue() { AllowedTypes = "CPSDRVO" };

            AccountSelection Select = new AccountSelection() { RetParams = Params, Owner = this };
            Select.ShowDialog();

            // Nothing changes when the dialog was cancelled or returned no positive ID.
            if (!Params.Cancelled && Params.ID > 0)
            {
                AddRemove(Params.ID, "Y");
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // A selected row is required, and the confirmation prompt shows its name.
            if (Accounts.Count > 0 && AccountList.SelectedIndex >= 0)
            {
                if (MessageBox.Show("Remove Account\n" + ((GeneralClass)AccountList.SelectedValue).Name + " ?", this.Title,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    AddRemove(((GeneralClass)AccountList.SelectedValue).ID, "N");
                }
            }
        }

        public void AddRemove(int Id, string Project = "Y")
        {
            SqlConnection ONEQ = null;

            try
            {
                ONEQ = ConnectionString.GetConnection();

                SqlCommand Com = new SqlCommand("UPDATE ONEX.ACCOUNT SET PROJECT = @PROJECT WHERE ID = @ID;", ONEQ);
                // A null Project is sent as DBNull, storing NULL in the column.
                Com.Parameters.AddWithValue("@PROJECT", (object)Project ?? DBNull.Value);
                Com.Parameters.AddWithValue("@ID", Id);
                Com.ExecuteNonQuery();
            }
            catch (Exception xe)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(xe, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(ONEQ);
            }

            // The list reloads even if the update failed. After adding, the new account is
            // selected; after removing, Id 0 selects the first row.
            GetAccounts(Project == "Y" ? Id : 0);
        }
    }
}
