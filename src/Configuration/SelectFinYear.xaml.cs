/*
 * Lets the user choose the active financial year from Settings.FinYears and lets administrators
 * lock or unlock the selected year. Window_Loaded preselects the entry whose ID matches
 * Settings.FinYear, and OK writes the chosen ID back. The lock button asks for confirmation first,
 * then LockFinYear calls the server procedure and rebinds the list.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;

namespace Dorleno.Configuration
{    
    public partial class SelectFinYear : Window
    {
        public SelectFinYear()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
            // Falls back to the last year when no entry matches Settings.FinYear; with an empty
            // list this is -1, which leaves nothing selected.
            int Index = Settings.FinYears.Count - 1;
            for (int i = 0; i < Settings.FinYears.Count; i++)
            {
                if (Settings.FinYears[i].ID == Settings.FinYear)
                {
                    Index = i;
                    break;
                }
            }
            Years.SelectedIndex = Index;
            // The lock button is shown only to administrators.
            Lock.Visibility = AccessControl.Administrator ? Visibility.Visible : Visibility.Collapsed;
        }        

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The selected index maps back into Settings.FinYears, the same list LockFinYear binds
            // to Years, so positions line up.
            Settings.FinYear = Settings.FinYears[Years.SelectedIndex].ID;
            Close();
        }
        
        private void Lock_Click(object sender, RoutedEventArgs e)
        {
            FinancialYear FinYear = (FinancialYear)Years.SelectedItem;
            // Only "Y" counts as locked; any other flag value is shown as unlocked and offered for
            // locking.
            if (MessageBox.Show(FinYear.StartDate.ToLongDateString() + " - " + FinYear.EndDate.ToLongDateString() + "\n\n" + "This financial year is " + (FinYear.Locked == "Y" ? "locked" : "unlocked") + ".\nDo you want to " + (FinYear.Locked == "Y" ? "unlock" : "lock") + " it ?", "Lock Financial Year", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                LockFinYear(FinYear);
            }
        }

        /// <summary>
        /// Sends the opposite of the current Locked flag ("Y" or "N") to the server, then flips the
        /// local flag to match once the call succeeds.
        /// </summary>
        private void LockFinYear(FinancialYear FinYear)
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();                
                string NewLocked = FinYear.Locked == "Y" ? "N" : "Y";
                SqlCommand Command = new SqlCommand("EXEC ONEX.LOCKFINYEAR @OPERATOR, @SESSION, @ID, @LOCKED; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ID", FinYear.ID);
                Command.Parameters.AddWithValue("@LOCKED", NewLocked);
                Command.ExecuteNonQuery();
                // The local flag changes only after the procedure returns without throwing, so a
                // failed call leaves it as it was.
                FinYear.Locked = NewLocked;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                int Index = Years.SelectedIndex;
                // Clearing and resetting ItemsSource makes the combo rebuild its items so the new
                // Locked value shows. The index is saved first because clearing the source drops
                // the selection. This runs in finally, so it also happens after a failure.
                Years.ItemsSource = null;
                Years.ItemsSource = Settings.FinYears;
                Years.SelectedIndex = Index;
            }
        }
    }
}
