/*
 * Runs the main application window: the constructor wires the maximize and restore chrome and
 * fills the user badge, and on load it hides menus that the user's permissions and registration
 * mode don't allow. Menu, toolbar and keyboard input go to shared command helpers, and a true
 * result from the menu helpers closes the window. Date, financial year, mode and location dialogs
 * open modally with this window as owner, and most of them then reload settings through
 * ReadSettings. Each activation refreshes the title and rejects a zero inventory location. Closing
 * is blocked while documents are open; otherwise it is confirmed and followed by a server logout.
 */
using Microsoft.Data.SqlClient;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno
{
    public partial class FullMode : Window
    {
        public FullMode()
        {
            InitializeComponent();
            // The handler is subscribed before Initialize, so the border and caption buttons
            // follow every later maximize or restore.
            StateChanged += MainWindowStateChangeRaised;
            Initialize();
        }

        private void CommandBinding_CanExecute(object sender,
            CanExecuteRoutedEventArgs e)
        {
            // Every command routed through this handler is always executable.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Minimize(object sender,
            ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void CommandBinding_Executed_Maximize(object sender,
            ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void CommandBinding_Executed_Restore(object sender,
            ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void CommandBinding_Executed_Close(object sender,
            ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void MainWindowStateChangeRaised(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                // The border is 8 pixels while maximized and zero otherwise, and the restore and
                // maximize buttons swap so that exactly one of them is visible.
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
            GSTMenu.Header = Settings.Global.TaxSystem;
            TaxReturns.BuildTaxMenu();

            // This is an if/else-if chain: the financial statement menus are checked only when
            // reports are permitted, and without reports only the reports menu and start page
            // graphs are hidden.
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

            // Pro Mode / Warehouse Mode only premium CA
            if (!RegUser.EqualOrAbove(UserModes.PremiumCA))
            {
                // Below premium CA mode, all six production and warehouse menus are hidden
                // whatever the permissions.
                ActMenu.Visibility = Visibility.Collapsed;
                ForMenu.Visibility = Visibility.Collapsed;
                BoMMenu.Visibility = Visibility.Collapsed;
                MacMenu.Visibility = Visibility.Collapsed;
                ProReportMenu.Visibility = Visibility.Collapsed;
                WarehouseMenu.Visibility = Visibility.Collapsed;
            }
            else // Premium CA
            {
                // Pro Mode
                if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.FullMode))
                {
                    // Without the full-mode permission the same six menus are hidden. The
                    // assignment that follows then sets WarehouseMenu from the warehouse
                    // permission alone, so a premium CA user with warehouse but not full-mode
                    // permission still sees it.
                    ActMenu.Visibility = Visibility.Collapsed;
                    ForMenu.Visibility = Visibility.Collapsed;
                    BoMMenu.Visibility = Visibility.Collapsed;
                    MacMenu.Visibility = Visibility.Collapsed;
                    ProReportMenu.Visibility = Visibility.Collapsed;
                    WarehouseMenu.Visibility = Visibility.Collapsed;
                }

                // Warehouse Mode
                WarehouseMenu.Visibility = AccessControl.HasPermission(AccessEntity.General, AccessToken.Warehouse)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }

            if (RegUser.IsBasic)
            {
                // For basic users the inventory menu stays visible, but each item's click is
                // rerouted from MenuCommand to a warning box. Every item must be a MenuItem, or
                // the cast throws.
                foreach (var o in InvMenu.Items)
                {
                    var obj = (MenuItem)o;
                    obj.Click -= MenuCommand;    // Remove standard handler
                    obj.Click += DisabledMenuCommand;  //Add 'not available' handler
                }
            }

            SetWarnMessage();

            // Non-administrators who hold the restricted-reports document permission get the flag
            // set and the menu, toolbar and board panels disabled; administrators never take this
            // path.
            if (!AccessControl.Administrator && AccessControl.HasPermission(AccessEntity.Document, AccessToken.RestrictedReports))
            {
                Settings.Restricted = true;
                DocumentRestricted();
            }

            Utility.UpdateNotice();
        }

        public void SetWarnMessage()
        {
            // Builds up to two lines. For example, a set backup with a price-update year of 2000
            // gives only the backup line, with no leading newline.
            var message = "";

            // A price-update year of exactly 2000 leaves the price line out.
            if (Settings.LastPriceUpdate.Year != 2000)
            {
                message += "Date of last price update run : " + Settings.LastPriceUpdate.ToString(Settings.Global.DateFormatString) + ".";
            }

            if (Settings.BackUp != null)
            {
                // The newline is added only when the price line is already present.
                if (message.Length > 0)
                {
                    message += "\n";
                }

                message = message + "Date and time of last backup : " + Settings.BackUp.Value.ToString(Settings.Global.DateTimeFormatString) + ".";
            }

            // When neither value is present, the start page text is left as it was, not cleared.
            if (message.Length > 0)
            {
                Board.StartPage.GeneralInfo.Text = message;
            }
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
            // The clicked item's header is used as the feature name; the header must be a string,
            // or the cast throws.
            var mi = (MenuItem)sender;
            AlertBox.MessageBoxEx("Current Mode is " + RegUser.GetMode() + "\n\n" +
                                  (string)mi.Header + "\nis not available in this mode !",
                                  RegUser.GetMode(), MessageBoxButton.OK,
                                  MessageBoxImage.Warning);
        }

        public void Initialize()
        {
            // The login time is recorded once, at construction; the tooltip built from it is not
            // rebuilt later.
            Settings.LoggedIn = DateTime.Now;
            CurrentUser.Fill = AllColors.GetRandomDarkSolidBrush();
            CurrentUser.ToolTip = "Current User : " + Settings.Global.UserName +
                                  "\nLogged In : " + Settings.LoggedIn.ToLongDateString() +
                                  " " + Settings.LoggedIn.ToLongTimeString();
            CommonProperties.SetWindowProperties(this);
            // The board gets its back-reference to this window before the start page document
            // boxes are added with it.
            Board.FullModeWindow = this;

            // Start page news buttons
            Board.StartPage.AddDocBoxes(this);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Runs on each activation, so every time focus returns to this window the global
            // settings are re-notified and the title is rebuilt.
            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            Settings.Global.NotifyChange();
            SetTitle();

            // A location of 0 throws. In ChangeLocation the exception is caught and shown by its
            // handler; from Window_Activated and CallSettings it propagates to the caller.
            if (Settings.Location == 0)
            {
                throw new DorlenoException("Inventory Location is Invalid !");
            }
        }

        public void SetTitle()
        {
            // For example, name "A", product "B" and version "1" give "A - B : 1".
            Title = Settings.Name + " - " +
                    Settings.Product + " : " + Settings.Global.Version;
        }

        public ErrorReturnResult Logout()
        {
            // Starts as NoError and is replaced only by what ShowError returns when the call
            // fails.
            var result = ErrorReturnResult.NoError;
            SqlConnection con = null;

            try
            {
                // The finally block hands the connection back even when GetConnection throws and
                // con is still null.
                con = ConnectionString.GetConnection();

                var myCmd = new SqlCommand("EXEC ONEX.LOGOUT @SESSION; ", con);
                // The session id is sent as a parameter, not spliced into the command text.
                myCmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                myCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                result = ExceptionMessage.ShowError(ex, "Log Out");
            }
            finally
            {
                ConnectionString.CloseConnection(con);
            }

            return result;
        }

        private void OnClosingWindow(object sender, CancelEventArgs e)
        {
            // Any open document cancels the close outright with an informational box.
            if (Board.Documents.Count > 0)
            {
                AlertBox.MessageBoxEx("Open Documents : " + Board.Documents.Count + "\nClose all open Documents before exiting.",
                                      "Exit " + Settings.Product, MessageBoxButton.OK,
                                      MessageBoxImage.Information);
                e.Cancel = true;
            }
            else
            {
                // When HasExited is already set, the close goes ahead with no prompt and no logout
                // call from here.
                if (!Settings.HasExited)
                {
                    if (AlertBox.MessageBoxEx("Are you sure you want to exit ?",
                                              "Exit " + Settings.Product, MessageBoxButton.YesNo,
                                              MessageBoxImage.Question) ==
                        MessageBoxResult.Yes)
                    {
                        // The logout result is ignored, so the window closes even if the server
                        // call failed.
                        Logout();
                    }
                    else
                    {
                        // Answering No cancels the close and keeps the session.
                        e.Cancel = true;
                    }
                }
            }
        }

        private void ToolCommand(object sender, MouseButtonEventArgs e)
        {
            Utility.UpdateNotice();
            // The sender must be a ToolButton, or the cast throws.
            ToolBarSwitch.RunToolBarCommand((ToolButton)sender, this);
        }

        public void StartWait()
        {
            // StartWait and StopWait mirror each other: the indicator starts before the text
            // shows, and the text hides before the indicator stops.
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
            // The display is refreshed after the settings action, so a zero location throws to the
            // caller here.
            UpdateDisplay();
        }

        private void MenuCommand(object sender, RoutedEventArgs e)
        {
            // A true return from MenuCommands.Execute closes this window, which runs
            // OnClosingWindow and its open-document and confirmation checks.
            if (MenuCommands.Execute(this, (MenuItem)sender))
            {
                Close();
            }
        }

        private void QuickCommand(object sender, RoutedEventArgs e)
        {
            // Follows the same close-on-true rule as MenuCommand, using the quick command set.
            if (QuickCommands.Execute(this, (MenuItem)sender))
            {
                Close();
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void ReadSettings()
        {
            var w = new WaitReadSettings
            {
                Owner = this
            };
            // Modal and owned by this window, so input here is blocked until the settings reload
            // dialog closes.
            w.ShowDialog();
        }

        private void SelectDate_Click(object sender, RoutedEventArgs e)
        {
            // Passing true makes the date dialog reload settings afterwards; SetToday's default of
            // false skips the reload.
            SetToday(true);
        }

        public void SetToday(bool FromMainWindow = false)
        {
            try
            {
                var setToday = new Configuration.Today
                {
                    Owner = this
                };
                setToday.ShowDialog();
                if (FromMainWindow)
                {
                    ReadSettings();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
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
                var sfy = new Configuration.SelectFinYear
                {
                    Owner = this
                };
                sfy.ShowDialog();
                // Settings are reloaded after the dialog however it was closed.
                ReadSettings();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        private void RefreshSettings_Click(object sender, RoutedEventArgs e)
        {
            RefreshSettings();
        }

        public void RefreshSettings()
        {
            try
            {
                // Settings are reloaded only when no documents or transaction tabs are open;
                // otherwise only a notice is shown.
                if (Settings.Global.NoOpenDocuments)
                {
                    ReadSettings();
                }
                else
                {
                    AlertBox.MessageBoxEx(
                        "To refresh settings\nclose all documents and transaction tabs.",
                        "Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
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
                var s = new SingleUser
                {
                    Owner = this
                };
                // Unlike the date and year dialogs, the mode dialog is not followed by a settings
                // reload here.
                s.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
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
                // The current location goes in through retVal.ID, and ID and Cancelled are read
                // back from the same object after the dialog closes.
                var retVal = new ReturnValue();
                var l = new Locations.LocationSelection();
                retVal.ID = Settings.Location;
                l.RetParams = retVal;
                l.Owner = this;
                l.ShowDialog();

                // A new location resets the till to 0, clears the start page till and saves it. On
                // cancel both stay as they were, yet settings are still reloaded and the display
                // refreshed.
                if (!retVal.Cancelled)
                {
                    Settings.Location = retVal.ID;
                    Settings.Till = 0;
                    Board.StartPage.Till.ResetData();
                    Utility.SaveTill();
                }

                ReadSettings();
                // If the location is still 0, the exception thrown here is caught and shown below.
                UpdateDisplay();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        private void Save_Errors(object sender, RoutedEventArgs e)
        {
            ErrorStrings.SaveAllErrors();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Single-letter shortcuts work only when no documents are open and neither Alt key is
            // held down.
            if (Settings.FullModeWindow.Board.Documents.Count == 0
                && !e.KeyboardDevice.IsKeyDown(Key.LeftAlt)
                && !e.KeyboardDevice.IsKeyDown(Key.RightAlt))
            {
                var edit = false;

                // Keys typed into a FormTextBox are left for editing and not intercepted.
                if (e.OriginalSource != null && e.OriginalSource is FormTextBox)
                {
                    edit = true;
                }

                if (!edit)
                {
                    // Each mapped letter opens the transaction list for a document type code and
                    // marks the key handled; X closes all panes; other keys pass through.
                    switch (e.Key)
                    {
                        case Key.D:
                            SelectTransactions("DNI");
                            e.Handled = true;
                            break;

                        case Key.C:
                            SelectTransactions("CNO");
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
                            Board.CloseAllPanes();
                            e.Handled = true;
                            break;
                    }
                }
            }
        }

        public void SelectTransactions(string Dtype, bool IsContra = false)
        {
            // When an update is required, the list is not opened and the update notice is shown
            // instead.
            if (!Settings.Global.UpdateRequired)
            {
                // The document type code selects the list index through Document.GetIndex before
                // the transactions are shown, as contra when IsContra is true.
                Board.DocumentList.SelectedIndex = Document.GetIndex(Dtype);
                Board.ShowTransactions_Click(IsContra);
            }
            else
            {
                Utility.UpdateNotice();
            }
        }

        /// <summary>
        /// Hovering turns the item text black, and leaving turns it back to white.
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
}
