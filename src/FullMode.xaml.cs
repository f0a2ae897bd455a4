/*
 * Code-behind for the main full-mode window. It wires custom title-bar commands, swaps the Restore
 * and Maximize buttons as the window state changes, and on load hides or disables menus according
 * to permission checks and the registered user mode. Menu items, toolbar buttons and single-key
 * shortcuts are routed to MenuCommands, QuickCommands, ToolBarSwitch and SelectTransactions. The
 * date, financial-year and location dialogs are followed by a settings re-read through the modal
 * WaitReadSettings window. Closing is refused while the Board holds open documents; otherwise the
 * user confirms the exit and the session is logged out in the database.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno;

public partial class FullMode
{
	public FullMode()
	{
		InitializeComponent();
		StateChanged += MainWindowStateChangeRaised;
		// Runs after InitializeComponent because Initialize uses the named elements CurrentUser
		// and Board.
		Initialize();
	}

	private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		// Every window command bound to this handler is always enabled.
		e.CanExecute = true;
	}

	private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
	{
		SystemCommands.MinimizeWindow(this);
	}
	private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e)
	{
		SystemCommands.MaximizeWindow(this);
	}

	private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e)
	{
		SystemCommands.RestoreWindow(this);
	}

	private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
	{
		SystemCommands.CloseWindow(this);
	}

	/// <summary>
	/// When maximized, the border becomes 8 units thick and Restore replaces Maximize; any other
	/// state reverses both settings.
	/// </summary>
	private void MainWindowStateChangeRaised(object sender, EventArgs e)
	{
		if (WindowState == WindowState.Maximized)
		{
			FullMode_Border.BorderThickness = new Thickness(8);
			RestoreButton.Visibility = Visibility.Visible;
			MaximizeButton.Visibility = Visibility.Collapsed;
		}
		else
		{
			FullMode_Border.BorderThickness = new Thickness(0);
			RestoreButton.Visibility = Visibility.Collapsed;
			MaximizeButton.Visibility = Visibility.Visible;
		}
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		// The tax menu header and its entries are built before any visibility rules are applied.
		GSTMenu.Header = Settings.Global.TaxSystem;
		TaxReturns.BuildTaxMenu();
		// The financial-statements check runs only when reports are permitted, so at most one of
		// the two groups is collapsed here.
		if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.Reports))
		{
			ReportsMenu.Visibility = Visibility.Collapsed;
			Board.StartPage.Graphs.Visibility = Visibility.Collapsed;
		}
		else if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.FinancialStatements))
		{
			FSMenu.Visibility = Visibility.Collapsed;
			QTMenu.Visibility = Visibility.Collapsed;
			QPMenu.Visibility = Visibility.Collapsed;
			QBMenu.Visibility = Visibility.Collapsed;
		}
		// Below PremiumCA, these six menus are hidden whatever permissions are granted; otherwise
		// ProMenu and WarehouseMenu follow their own permissions.
		if (!RegUser.EqualOrAbove(UserModes.PremiumCA))
		{
			ActMenu.Visibility = Visibility.Collapsed;
			ForMenu.Visibility = Visibility.Collapsed;
			BoMMenu.Visibility = Visibility.Collapsed;
			MacMenu.Visibility = Visibility.Collapsed;
			ProReportMenu.Visibility = Visibility.Collapsed;
			WarehouseMenu.Visibility = Visibility.Collapsed;
		}
		else
		{
			if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.FullMode))
				ProMenu.Visibility = Visibility.Collapsed;
			WarehouseMenu.Visibility = AccessControl.HasPermission(AccessEntity.General, AccessToken.Warehouse) ? Visibility.Visible : Visibility.Collapsed;
		}
        if (Settings.IsSalesTeam)
            SalesTeamMenu.Visibility = AccessControl.HasPermission(AccessEntity.General, AccessToken.SalesTeam) ? Visibility.Visible : Visibility.Collapsed;
        else
            SalesTeamMenu.Visibility = Visibility.Collapsed;
        // Basic users get each inventory item's handler swapped; removing MenuCommand first stops
        // a click from running both handlers.
        if (RegUser.IsBasic)
		{
			foreach (MenuItem MI in InvMenu.Items)
			{
				MI.Click -= MenuCommand;
				MI.Click += DisabledMenuCommand;
			}
		}
		SetWarnMessage();
		// Non-administrators holding the document-level RestrictedReports permission get a
		// restricted session with the menu, toolbar and board panels disabled.
		if (!AccessControl.Administrator && AccessControl.HasPermission(AccessEntity.Document, AccessToken.RestrictedReports))
		{
			Settings.Restricted = true;
			DocumentRestricted();
		}
		Utility.UpdateNotice();
	}

	/// <summary>
	/// Builds up to two lines. The price-update line is skipped when that date's year is 2000, and
	/// the backup line is skipped when BackUp has no value. A newline is inserted only when both
	/// lines are present. If neither line applies, GeneralInfo keeps its existing text.
	/// </summary>
	public void SetWarnMessage()
	{
		string WarnMessage = "";
		if (Settings.LastPriceUpdate.Year != 2000)
			WarnMessage += "Date of last price update run : " + Settings.LastPriceUpdate.ToString(Settings.Global.DateFormatString) + ".";
		if (Settings.BackUp != null)
		{
			if (WarnMessage.Length > 0)
				WarnMessage += "\n";
			WarnMessage += "Date and time of last backup : " + Settings.BackUp.Value.ToString(Settings.Global.DateTimeFormatString) + ".";
		}
		if (WarnMessage.Length > 0)
			Board.StartPage.GeneralInfo.Text = WarnMessage;
	}

	private void DocumentRestricted()
	{
		MainMenu.IsEnabled = false;
		Toolbar.IsEnabled = false;
		Board.RPOne.IsEnabled = false;
		Board.SubPanel.IsEnabled = false;
		Board.StartPage.IsEnabled = false;
	}

	private void DisabledMenuCommand(object sender, RoutedEventArgs e)
	{
		MenuItem MI = (MenuItem)sender;
		// Header is cast to string, so this relies on inventory items having text headers.
		_ = AlertBox.MessageBoxEx("Current Mode is " + RegUser.GetMode() + "\n\n" + (string)MI.Header + "\nis not available in this mode !", RegUser.GetMode(), MessageBoxButton.OK, MessageBoxImage.Warning);
	}

	/// <summary>
	/// Records the login time for the tooltip, then registers this window with Board before
	/// AddDocBoxes is called with it.
	/// </summary>
	public void Initialize()
	{
		Settings.LoggedIn = DateTime.Now;
		CurrentUser.Fill = AllColors.GetRandomDarkSolidBrush();
		CurrentUser.ToolTip = "Current User : " + Settings.Global.UserName + "\nLogged In : " + Settings.LoggedIn.ToLongDateString() + " " + Settings.LoggedIn.ToLongTimeString();
		CommonProperties.SetWindowProperties(this);
		Board.FullModeWindow = this;
		Board.StartPage.AddDocBoxes(this);
	}

	private void Window_Activated(object sender, EventArgs e)
	{
		UpdateDisplay();
	}

	/// <summary>
	/// Runs on every activation and after each settings call. The title is refreshed before the
	/// check, so a Location of 0 throws only after the display is updated.
	/// </summary>
	public void UpdateDisplay()
	{
		Settings.Global.NotifyChange();
		SetTitle();
		if (Settings.Location == 0)
			throw new DorlenoException("Inventory Location is Invalid !");
	}

	public void SetTitle()
	{
		Title = Settings.Name + " - " + Settings.Product + " : " + Settings.Global.Version;
	}

	/// <summary>
	/// Executes the stored procedure for Settings.Session and returns NoError, or the result from
	/// ExceptionMessage.ShowError if anything throws.
	/// </summary>
	public ErrorReturnResult Logout()
	{
		ErrorReturnResult ErrResult = ErrorReturnResult.NoError;
		SqlConnection SqlCon = null;
		try
		{
			SqlCon = ConnectionString.GetConnection();
			SqlCommand SqlCmd = new("EXEC ONEX.LOGOUT @SESSION; ", SqlCon);
			SqlCmd.Parameters.AddWithValue("@SESSION", Settings.Session);
			_ = SqlCmd.ExecuteNonQuery();
		}
		catch (Exception ex)
		{
			ErrResult = ExceptionMessage.ShowError(ex, "Log Out");
		}
		finally
		{
			// Runs even when GetConnection threw, in which case SqlCon is still null here.
			ConnectionString.CloseConnection(SqlCon);
		}
		return ErrResult;
	}

	/// <summary>
	/// Open documents always block the exit. Otherwise, unless HasExited is set, a Yes answer logs
	/// out and lets the window close, ignoring Logout's result, and a No answer cancels.
	/// </summary>
	private void OnClosingWindow(object sender, CancelEventArgs e)
	{
		if (Board.Documents.Count > 0)
		{
			_ = AlertBox.MessageBoxEx("Open Documents : " + Board.Documents.Count.ToString() + "\nClose all open Documents before exiting.", "Exit " + Settings.Product, MessageBoxButton.OK, MessageBoxImage.Information);
			e.Cancel = true;
		}
		else if (!Settings.HasExited)
		{
			if (AlertBox.MessageBoxEx("Are you sure you want to exit ?", "Exit " + Settings.Product, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				_ = Logout();
				return;
			}
			else
				e.Cancel = true;
		}
	}

	private void ToolCommand(object sender, MouseButtonEventArgs e)
	{
		Utility.UpdateNotice();
		// The update notice is shown before every toolbar command runs.
		ToolBarSwitch.RunToolBarCommand((ToolButton)sender, this);
	}

	/// <summary>
	/// The overlay text is shown after the wait starts and hidden before it stops, so it never
	/// outlives the wait indicator.
	/// </summary>
	public void StartWait()
	{
		Wait.StartWait();
		WaitText.Visibility = Visibility.Visible;
	}

	public void StopWait()
	{
		WaitText.Visibility = Visibility.Collapsed;
		Wait.StopWait();
	}

	public void CallSettings(SettingsButton settingsButton)
	{
		SettingsSwitch.RunSettings(settingsButton, this);
		UpdateDisplay();
	}

	private void MenuCommand(object sender, RoutedEventArgs e)
	{
		// A true result from the command closes this window, which still passes through
		// OnClosingWindow.
		if (MenuCommands.Execute(this, (MenuItem)sender))
			Close();
	}

	private void QuickCommand(object sender, RoutedEventArgs e)
	{
		if (QuickCommands.Execute(this, (MenuItem)sender))
			Close();
	}

	private void Exit_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}

	/// <summary>
	/// ShowDialog blocks until the settings reader closes.
	/// </summary>
	public void ReadSettings()
	{
		new WaitReadSettings
		{
			Owner = this
		}.ShowDialog();
    }

	private void SelectDate_Click(object sender, RoutedEventArgs e)
	{
		SetToday(true);
	}

	/// <summary>
	/// Only calls that come from the date menu re-read settings. Exceptions are shown and not
	/// rethrown.
	/// </summary>
	public void SetToday(bool FromMainWindow = false)
	{
		try
		{
            new Configuration.Today
			{
				Owner = this
			}.ShowDialog();
			if (FromMainWindow)
				ReadSettings();
		}
		catch (Exception ex)
		{
			_ = ExceptionMessage.ShowError(ex, "Error");
		}
	}

	private void SelectFinYear_Click(object sender, RoutedEventArgs e)
	{
		SelectFinYear();
	}

	public void SelectFinYear()
	{
		try
		{
            new Configuration.SelectFinYear
			{
				Owner = this
			}.ShowDialog();
			ReadSettings();
		}
		catch (Exception ex)
		{
			_ = ExceptionMessage.ShowError(ex, "Error");
		}
	}

	private void RefreshSettings_Click(object sender, RoutedEventArgs e)
	{
		RefreshSettings();
	}

	/// <summary>
	/// Settings are re-read only when no documents or transaction tabs are open; otherwise an
	/// information box is shown.
	/// </summary>
	public void RefreshSettings()
	{
		try
		{
			if (Settings.Global.NoOpenDocuments)
				ReadSettings();
			else
				_ = AlertBox.MessageBoxEx("To refresh settings\nclose all documents and transaction tabs.", "Settings", MessageBoxButton.OK, MessageBoxImage.Information);
		}
		catch (Exception ex)
		{
			_ = ExceptionMessage.ShowError(ex, "Error");
		}
	}

	private void Mode_Click(object sender, RoutedEventArgs e)
	{
		SelectMode();
	}

	public void SelectMode()
	{
		try
		{
			new SingleUser
			{
				Owner = this
			}.ShowDialog();
		}
		catch (Exception ex)
		{
			_ = ExceptionMessage.ShowError(ex, "Error");
		}
	}

	private void SelectLocation_Click(object sender, RoutedEventArgs e)
	{
		ChangeLocation();
	}

	private void Change_Location(object sender, MouseButtonEventArgs e)
	{
		ChangeLocation();
	}

	public void ChangeLocation()
	{
		try
		{
			// The current location is written into Invent before the dialog opens.
			ReturnValue Invent = new();
			Locations.LocationSelection LocationSelection = new()
			{
				RetParams = Invent,
				Owner = this
			};
			Invent.ID = Settings.Location;
			_ = LocationSelection.ShowDialog();
			// On confirmation, the location is stored, the till resets to 0, and the till panel is
			// cleared and saved.
			if (!Invent.Cancelled)
			{
				Settings.Location = Invent.ID;
				Settings.Till = 0;
				Board.StartPage.Till.ResetData();
				Utility.SaveTill();
			}
			// Settings are re-read and the display is updated even after a cancel. The
			// UpdateDisplay exception for location 0 is caught below.
			ReadSettings();
			UpdateDisplay();
		}
		catch (Exception ex)
		{
			_ = ExceptionMessage.ShowError(ex, "Error");
		}
	}

	private void Save_Errors(object sender, RoutedEventArgs e)
	{
		ErrorStrings.SaveAllErrors();
	}

	private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		// Shortcuts fire only when no documents are open, neither Alt key is held, and the key did
		// not come from a FormTextBox.
		if (Settings.FullModeWindow.Board.Documents.Count == 0 && !e.KeyboardDevice.IsKeyDown(Key.LeftAlt) && !e.KeyboardDevice.IsKeyDown(Key.RightAlt))
		{
			bool HasFocus = false;
			if (e.OriginalSource != null)
			{
				if (e.OriginalSource is FormTextBox)
					HasFocus = true;
			}
			if (!HasFocus)
			{
				switch (e.Key)
				{
					case Key.C:
						SelectTransactions("CNO");
						// Marking the key handled stops it from reaching the focused element.
						e.Handled = true;
						break;
					case Key.D:
						SelectTransactions("DNI");
						e.Handled = true;
						break;
					case Key.J:
						SelectTransactions("JOU");
						e.Handled = true;
						break;
					case Key.P:
						SelectTransactions("SUI");
						e.Handled = true;
						break;
					case Key.S:
						SelectTransactions("SUO");
						e.Handled = true;
						break;
					case Key.R:
						SelectTransactions("REC");
						e.Handled = true;
						break;
					case Key.Y:
						SelectTransactions("PAY");
						e.Handled = true;
						break;
					case Key.X:
						// X closes every board pane instead of opening a transaction list.
						Board.CloseAllPanes();
						e.Handled = true;
						break;
				}
			}
		}
	}

	/// <summary>
	/// The type code is mapped to its list position by Document.GetIndex before the transactions
	/// are opened. When an update is required, the update notice is shown instead.
	/// </summary>
	public void SelectTransactions(string Dtype, bool IsContra = false)
	{
		if (!Settings.Global.UpdateRequired)
		{
			Board.DocumentList.SelectedIndex = Document.GetIndex(Dtype);
			Board.ShowTransactions_Click(IsContra);
		}
		else
			Utility.UpdateNotice();
	}

	/// <summary>
	/// Hovered menu items turn black and revert to white on leave.
	/// </summary>
	private void Menu_MouseEnter(object sender, MouseEventArgs e)
	{
		((MenuItem)sender).Foreground = Brushes.Black;
	}

	private void Menu_MouseLeave(object sender, MouseEventArgs e)
	{
		((MenuItem)sender).Foreground = Brushes.White;
	}
}
