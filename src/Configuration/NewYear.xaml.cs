/*
 * Lets the user create the next financial year. On load it proposes a From date the day after the
 * end of the latest known year and a To date about a year on. Save checks the range, asks for
 * confirmation and runs ONEX.NEWFINYEAR with FinYear, which carries the latest existing year's ID
 * from Window_Loaded. The window closes only after the procedure succeeds; otherwise focus returns
 * to From.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Windows;

namespace Dorleno.Configuration
{
    public partial class NewYear : Window
    {
        public int FinYear;

        public NewYear()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DateTime D = DateTime.Now;
            // Because FinYear rises with each match, the loop ends on the year with the highest ID
            // whatever the list order. If no year exceeds FinYear, From is not set here and D
            // stays at the current date.
            foreach (FinancialYear Y in Settings.FinYears)
            {
                if (Y.ID > FinYear)
                {
                    FinYear           = Y.ID;
                    From.OriginalDate = Y.EndDate.AddDays(1);
                    D                 = Y.EndDate.AddDays(1);
                }
            }

            // D moves to the first day of the month before its own month, one year later, and
            // January maps to December of the same year. For a year ending on the last day of
            // March of year Y, D is 1 April of Y and becomes 1 March of Y+1 before MonthEnd is
            // applied.
            D = D.Month == 1 ? new DateTime(D.Year, 12, 1) : new DateTime(D.Year + 1, D.Month - 1, 1);
            D = D.MonthEnd();

            To.OriginalDate = D.GetJustDate();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A From date after To is rejected before any prompt; an empty picker makes .Value
                // throw, and both cases land in the catch.
                if (From.Date.Value.Date > To.Date.Value.Date)
                {
                    throw new DorlenoException("Invalid financial year !");
                }

                MessageBoxResult Result = AlertBox.MessageBoxEx("Financial Year\n" + From.Date.Value.Date.ToLongDateString() + " to " + To.Date.Value.Date.ToLongDateString() + "\n\nYou can NOT change there values later.\nAre you sure you want to create this new year ?",
                                                                "Create New Financial Year",
                                                                MessageBoxButton.YesNo,
                                                                MessageBoxImage.Question);
                if (Result == MessageBoxResult.Yes)
                {
                    CreateFinYear();
                }
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }
        }

        /// <summary>
        /// Flag stays false on any failure, so the window stays open with focus on From; on success
        /// a confirmation is shown and the window closes.
        /// </summary>
        public void CreateFinYear()
        {
            bool Flag = false;
            SqlConnection Conn = null;

            try
            {
                Conn = ConnectionString.GetConnection();

                SqlCommand SCmd = new SqlCommand("EXEC ONEX.NEWFINYEAR @OPERATOR, @SESSION, @FINYEAR, @BEGIN, @END", Conn);

                SCmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                SCmd.Parameters.AddWithValue("@SESSION",  Settings.Session);
                SCmd.Parameters.AddWithValue("@FINYEAR",  FinYear);
                SCmd.Parameters.AddWithValue("@BEGIN",    From.Date.Value.Date);
                SCmd.Parameters.AddWithValue("@END",      To.Date.Value.Date);

                SCmd.ExecuteNonQuery();

                Flag = true;
            }
            catch (Exception exception)
            {
                Flag = false;
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }

            if (Flag)
            {
                AlertBox.MessageBoxEx("New Financial Year\n" + From.Date.Value.Date.ToLongDateString() + " to " + To.Date.Value.Date.ToLongDateString() + "\nhas been created.",
                                      "New Financial Year", 
                                      MessageBoxButton.OK, 
                                      MessageBoxImage.Information);
                Close();
            }
            else
            {
                From.Focus();
            }

        }
    }
}
