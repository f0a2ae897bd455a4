/*
 * Reports whether the database is in exclusive (single user) mode and switches it. Loading the
 * window runs ExclusiveMode as a check only; the mode button runs it again as a set. Both paths
 * call one stored procedure, update Settings.IsExclusive and refresh the controls here and in
 * Settings.FullModeWindow. InProgress blocks a second request while one is running.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace Dorleno
{
	/// <summary>
	/// Interaction logic for SingleUser.xaml
	/// </summary>
	public partial class SingleUser : Window
	{
        /// <summary>
        /// Starts true, so the mode button does nothing until the first check finishes; the finally
        /// block clears it.
        /// </summary>
        bool InProgress = true;

        public SingleUser()
		{
			InitializeComponent();
			this.SetWindowProperties();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.Caption.Text = "Use Single User Mode for exclusive use of the data. All other users will not be able log in or save changes when the database is in exclusive mode.";
			// Not awaited; failures are caught inside ExclusiveMode.
			_ = ExclusiveMode();
		}
		
		public void StartWait()
		{
			this.WaitBox.Visibility = Visibility.Visible;
			this.WaitBox.StartWait();
		}

		public void StopWait()
		{
			this.WaitBox.StopWait();
			this.WaitBox.Visibility = Visibility.Collapsed;
		}
		
		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		public async Task<bool> ExclusiveMode(bool SetMode = false)
		{

			int Count = 0;
			bool Done = false;
			this.StartWait();
			this.Status.Text = "Checking current mode. Please wait ...";
			SqlConnection Connection = null;
			try
			{
				Connection = await ConnectionString.GetConnectionAsync();

				string CommandText = "EXEC ONEX.EXCLUSIVEMODE @OPERATOR, @SESSION, @SET, @MODE, @COUNT OUTPUT; ";
				SqlCommand Command = new (CommandText, Connection);
				Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				// @SET says whether to change the mode or only check it. @MODE sends the opposite
				// of the current flag, which is the mode a toggle would request.
				Command.Parameters.AddWithValue("@SET", SetMode ? "Y" : "N");
				Command.Parameters.AddWithValue("@MODE", Settings.IsExclusive ? "N" : "Y");
				Command.Parameters.Add("@COUNT", SqlDbType.Int);
				Command.Parameters["@COUNT"].Direction = ParameterDirection.Output;
				await Command.ExecuteNonQueryAsync();
				// On failure this line is not reached, so Done stays false and the mode button and
				// flag stay as they were.
				Count = (int)Command.Parameters["@COUNT"].Value;
				Done = true;
			}
			catch (Exception ex)
			{
				this.Invalidate();
				this.Status.Text = "Error reading data.";
				_ = ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				this.StopWait();
				InProgress = false;
			}
			if (Done)
			{
				this.ModeButton.Visibility = Visibility.Visible;
				if (!SetMode)
				{
					// In a check, a returned count of 0 marks exclusive mode, so a count of 3
					// gives multi-user.
					Settings.IsExclusive = (Count == 0);
				}
				else
				{
					// After a successful set, the local flag is flipped rather than read back from
					// the count.
					Settings.IsExclusive = !Settings.IsExclusive;
				}
				this.SetControls();
			}
			return true;
		}

		public void SetControls()
		{
			// Updates the status line of the main window as well as this one.
			Settings.FullModeWindow.ModeStatus.Visibility = Visibility.Visible;
			if (Settings.IsExclusive)
			{
				this.Status.Text = "Current mode is Single User.";
				this.ModeStatus.IconType = IconType.SingleUser;
				this.ModeButton.Content = ("_Select Multi-User Mode");
				Settings.FullModeWindow.ModeStatus.Text = "Mode : Single User";
			}
			else
			{
				this.Status.Text = "Current mode is Multi-User.";
				this.ModeStatus.IconType = IconType.MultiUser;
				this.ModeButton.Content = ("_Select Single User Mode");
				Settings.FullModeWindow.ModeStatus.Text = "Mode : Multi-User";
			}
		}

		private void ModeButton_Click(object sender, RoutedEventArgs e)
		{
			if (!this.IsValid())
			{
				return;
			}
			if (!InProgress)
			{
				InProgress = true;
				_ = ExclusiveMode(SetMode: true);
			}
		}
	}
}
