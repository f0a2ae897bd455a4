/*
 * Edits how many invoice copies are printed and the text printed on each of four copies. Current
 * values are loaded from Settings. Save writes the values through ONEX.UPDATEPRINTCOPY, copies
 * them into Settings only after the call succeeds, and closes the window only then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Printing
{
	public partial class InvoiceCopy : System.Windows.Window
	{
		public InvoiceCopy()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			Copies.OriginalAmount = Settings.Copies;

			First.Text = Settings.PrintCopies.First;
			Second.Text = Settings.PrintCopies.Second;
			Third.Text = Settings.PrintCopies.Third;
			Fourth.Text = Settings.PrintCopies.Fourth;
			Copies.Focus();
		}

		private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Close();
		}

		private void Save_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			bool Valid = false;

            SqlConnection Connection = null;

			try
			{
				// Only 1 to 4 copies are accepted; for example 5 throws, the catch shows the
				// message, and the window stays open.
				int No = (int)Copies.Amount;
				if (No < 1 || No > 4)
				{
					throw new DorlenoException("Number of Copies can not be\nless than one or greater than four !");
				}

				// Each text is passed through GetValidatedSQLText and then trimmed before it is
				// sent and stored.
				string First = Utility.GetValidatedSQLText(this.First.Text).Trim();
				string Second = Utility.GetValidatedSQLText(this.Second.Text).Trim();
				string Third = Utility.GetValidatedSQLText(this.Third.Text).Trim();
				string Fourth = Utility.GetValidatedSQLText(this.Fourth.Text).Trim();

                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("EXEC ONEX.UPDATEPRINTCOPY @OPERATOR, @SESSION, @COPIES, @COPYA, @COPYB, @COPYC, @COPYD; ", Connection);
				Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				Command.Parameters.AddWithValue("@COPIES", No);
				Command.Parameters.AddWithValue("@COPYA", First);
				Command.Parameters.AddWithValue("@COPYB", Second);
				Command.Parameters.AddWithValue("@COPYC", Third);
				Command.Parameters.AddWithValue("@COPYD", Fourth);
				Command.ExecuteNonQuery();

				// Settings are updated only after the procedure ran without throwing, so a failed
				// save leaves them unchanged.
				Settings.Copies = No;
				Settings.PrintCopies.First = First;
				Settings.PrintCopies.Second = Second;
				Settings.PrintCopies.Third = Third;
				Settings.PrintCopies.Fourth = Fourth;

				Valid = true;

            }
            catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
			}
			if (Valid == true)
			{
				Close();
			}
		}
	}
}
