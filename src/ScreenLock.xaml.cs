/*
 * Keeps this window open until the stored password is re-entered. On load it shows a spaced "Lite"
 * label in Lite mode and focuses the password box. Unlock trims the entry, hashes it with
 * Utility.GetPasswordHash and compares the result with Settings.Password. On a match the window
 * closes. Otherwise the error is shown and focus returns to the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for ScreenLock.xaml
    /// </summary>
    public partial class ScreenLock : Window
    {
        public ScreenLock()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.Mode == LeadMode.Lite)
            {
                ModeBox.Text = "L  i  t  e";
                ModeBox.FontWeight = FontWeights.ExtraLight;
            }
            Password.Focus();
        }

        private void UnlockScreen(object sender, RoutedEventArgs e)
        {
            if (Unlock() == ErrorReturnResult.NoError)
            {
                this.Close();
                return;
            }
            Password.Focus();
        }

        private ErrorReturnResult Unlock()
        {
            ErrorReturnResult Result = ErrorReturnResult.NoError;
            try
            {
                string Pass = Password.Password.Trim();
                // An empty or all-space entry is rejected before hashing.
                if (Pass.Length == 0) throw new DorlenoException("Password is empty!");
                int Hash = Utility.GetPasswordHash(Pass);
                if (Settings.Password != Hash) throw new DorlenoException("Invalid password !");
            }
            catch (Exception ex)
            {
                Result = ExceptionMessage.ShowError(ex, "Unlock");
            }
            return Result;
        }
    }
}
