/*
 * Hosts the main work area: the document list, the tabbed pane that holds the single Transactions
 * view and the open document boxes, the hover or pinned side panes, the tool and status bars, and
 * the till and waiting-time preferences. Choosing a document opens or updates one shared TransBox
 * tab, and each document box is tracked in Documents until RemoveDocument takes its tab away and
 * returns focus to the TransBox. Every change to the TransBox or to the document list calls
 * Settings.Global.NotifyChange. FullModeWindow must be set before the control loads, since loading
 * reads its toolbar and the dialogs use it as their owner.
 */
using System;
using System.IO;
using System.Windows;
using Dorleno.Documents;
using System.Windows.Input;
using Dorleno.OtherReports;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Dorleno.QuickReports;

namespace Dorleno
{
    public partial class DashBoard : UserControl
    {     
        /// <summary>
        /// Host window: it supplies the toolbar toggled by ShowHideToolStatusBars, handles the
        /// settings buttons and owns every dialog opened here.
        /// </summary>
        public FullMode FullModeWindow { get; set; }
        /// <summary>
        /// Backing field for TransBox; assigning it directly skips the NotifyChange call made by
        /// the property setter.
        /// </summary>
        public Documents.TransBox transBox;

        public Documents.TransBox TransBox
        {
            get
            {
                return transBox;
            }
            set
            {
                transBox = value;
                Settings.Global.NotifyChange();
            }
        }

        /// <summary>
        /// False until UserControl_Loaded finishes, so WaitTime_Changed ignores selection changes
        /// raised while the control is still being set up.
        /// </summary>
        bool Started = false;
        /// <summary>
        /// A relative path, so it resolves against the process's current directory.
        /// </summary>
        string TillFile = "Till.TXT";

        /// <summary>
        /// Open document boxes; AddDocument and RemoveDocument keep this list in step with the tabs
        /// and announce each change.
        /// </summary>
        public List<DocumentObject> Documents = new List<DocumentObject>();

        public DashBoard()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initializations

            ShowToolBar.IsChecked = Settings.ToolBar;
            ShowStatusBar.IsChecked = Settings.StatusBar;
            // Called explicitly, since assigning IsChecked raises no event when the value is
            // unchanged.
            ShowHideToolStatusBars();

            // Documents, as WaitReadSettings fills them after the settings are read again
            DocumentList.ItemsSource = Settings.Documents;

            // Till
            ReadTill();

            // Waiting Time
            WMessages.ItemsSource = Settings.MFormats;
            // A first entry is selected only when the list has items.
            if (Settings.MFormats.Count > 0)
                WMessages.SelectedIndex = 0;

            Started = true;
        }
        /// <summary>
        /// Expects TransBox to be non-null; its tab is removed before the reference is cleared.
        /// </summary>
        public void RemoveTransBox()
        {
            MainPane.Items.Remove(TransBox.ParentTab);
            TransBox = null;
            Settings.Global.NotifyChange();
        }
        public void AddDocument(DocumentObject doc)
        {
            Documents.Add(doc);
            Settings.Global.NotifyChange();
        }
        /// <summary>
        /// Only FinBox and GenBox documents have their tab removed here; any other type is only
        /// dropped from Documents. AddNewDocument and subDocument are passed on to the TransBox
        /// once focus returns to it.
        /// </summary>
        public void RemoveDocument(DocumentObject doc, bool AddNewDocument = false, SubDocument subDocument = null)
        {
            switch (doc.DocumentObjectType)
            {
                case DocumentObjectType.FinBox:
                    MainPane.Items.Remove(((Documents.FinBox)doc.Document).ParentTab);
                    break;
                case DocumentObjectType.GenBox:
                    MainPane.Items.Remove(((Documents.GenBox)doc.Document).ParentTab);
                    break;
            }

            Documents.Remove(doc);
            Settings.Global.NotifyChange();

            if (TransBox != null)
            {
                TransBox.ParentTab.Focus();
                TransBox.TransBoxFocusAsync(AddNewDocument, subDocument);
            }
        }

        // Pane Buttons
        private void ButtonMouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering shows the matching pane for as long as the pointer stays on its button.
            switch (((Button)sender).Name)
            {
                case "LeftButton":
                    LeftPane.Visibility = Visibility.Visible;
                    break;
                case "RightOneButton":
                    RightPaneOne.Visibility = Visibility.Visible;
                    break;
                case "RightTwoButton":
                    RightPaneTwo.Visibility = Visibility.Visible;
                    break;
            }
        }
        private void ButtonMouseLeave(object sender, MouseEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "LeftButton":
                    // A clicked (pinned) pane has its button collapsed, so this check keeps a
                    // pinned pane open when the pointer leaves.
                    if (LeftButton.Visibility == Visibility.Visible)
                        LeftPane.Visibility = Visibility.Collapsed;
                    break;
                case "RightOneButton":
                    if (RightOneButton.Visibility == Visibility.Visible)
                        RightPaneOne.Visibility = Visibility.Collapsed;
                    break;
                case "RightTwoButton":
                    if (RightTwoButton.Visibility == Visibility.Visible)
                        RightPaneTwo.Visibility = Visibility.Collapsed;
                    break;
            }
        }
        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                // Clicking pins the pane: the button is collapsed and the pane stays visible until
                // its pin icon is pressed.
                case "LeftButton":
                    LeftButton.Visibility = Visibility.Collapsed;
                    LeftPane.Visibility = Visibility.Visible;
                    break;
                case "RightOneButton":
                    RightOneButton.Visibility = Visibility.Collapsed;
                    RightPaneOne.Visibility = Visibility.Visible;
                    break;
                case "RightTwoButton":
                    RightTwoButton.Visibility = Visibility.Collapsed;
                    RightPaneTwo.Visibility = Visibility.Visible;
                    break;
            }
        }
        private void PinMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The pin icon's Tag names the pane; unpinning collapses the pane and brings its hover
            // button back.
            switch (((IconBox)sender).Tag as string)
            {
                case "Left":
                    LeftPane.Visibility = Visibility.Collapsed;
                    LeftButton.Visibility = Visibility.Visible;
                    break;
                case "RightOne":
                    RightPaneOne.Visibility = Visibility.Collapsed;
                    RightOneButton.Visibility = Visibility.Visible;
                    break;
                case "RightTwo":
                    RightPaneTwo.Visibility = Visibility.Collapsed;
                    RightTwoButton.Visibility = Visibility.Visible;
                    break;
            }
        }
        public void CloseAllPanes()
        {
            LeftPane.Visibility = Visibility.Collapsed;
            LeftButton.Visibility = Visibility.Visible;

            RightPaneOne.Visibility = Visibility.Collapsed;
            RightOneButton.Visibility = Visibility.Visible;

            RightPaneTwo.Visibility = Visibility.Collapsed;
            RightTwoButton.Visibility = Visibility.Visible;
        }

        // Settings Tool Bar
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // The sender must be a SettingsButton; any other sender makes the cast throw.
            FullModeWindow.CallSettings((SettingsButton)sender);
        }

        // Document List
        private void DocumentList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marked handled so the Enter key goes no further once the Transactions view has
                // been opened.
                ShowTransactions_Click();
                e.Handled = true;
            }
        }
        private void DocumentList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ShowTransactions_Click();
        }
        private void DocumentRestricted()
        {
            Document docObj = (Document)DocumentList.SelectedItem;

            // The document's type value is used directly as the AccessToken to check; a refusal
            // throws, and ShowTransactions_Click shows the message.
            if (!AccessControl.HasPermission(AccessEntity.Document, (AccessToken)docObj.DocumentType))
                throw new DorlenoException(((Document)DocumentList.SelectedItem).Name + "\nAccess denied !");
        }
        /// <summary>
        /// Creates the Transactions tab on first use and reuses it afterwards, reloading it only
        /// when the selected document or the contra flag differs from what it already shows.
        /// Nothing happens beyond an update notice while an update is pending.
        /// </summary>
        public void ShowTransactions_Click(bool IsConta = false)
        {
            if (!Settings.Global.UpdateRequired)
            {
                try
                {
                    // Access Control
                    if (!AccessControl.Administrator)
                        if (AccessControl.HasPermission(AccessEntity.Document, AccessToken.RestrictedReports))
                            DocumentRestricted();

                    // Transactions
                    if (TransBox == null)
                    {                        
                        var newTab = new TabItem();
                        TransBox = new Documents.TransBox();
                        TransBox.DashBoard = this;
                        TransBox.ParentTab = newTab;
                        TransBox.Document = (Document)DocumentList.SelectedItem;
                        TransBox.IsContra = IsConta;

                        // External
                        if (Settings.ExternalAccount > 0)
                        {
                            TransBox.Filter.Account.ID = Settings.ExternalAccount;
                            TransBox.Filter.Account.ReadData();
                            TransBox.Filter.Account.IsEnabled = false;
                        }

                        newTab.Header = "Transactions";
                        newTab.Content = TransBox;
                        // Items.Add returns the new tab's index, which is selected at once.
                        MainPane.SelectedIndex = MainPane.Items.Add(newTab);
                        TransBox.StartGridAsync();
                    }
                    else
                    {
                        // For example, choosing the same document again with the same IsConta flag
                        // only refocuses the tab and does not reload it.
                        if (TransBox.Document.ID != ((Document)DocumentList.SelectedItem).ID || TransBox.IsContra != IsConta)
                        {
                            TransBox.Document = (Document)DocumentList.SelectedItem;
                            TransBox.IsContra = IsConta;
                            TransBox.DocumentChanged();
                        }

                        // Focus
                        TransBox.ParentTab.Focus();
                    }
                    Settings.Global.NotifyChange();                                       
                }
                catch (Exception ex)
                {
                    // If the exception came before the new tab was added, the half-built TransBox
                    // is dropped so that the next call builds it afresh.
                    if (TransBox != null && !MainPane.Items.Contains(TransBox.ParentTab))
                        TransBox = null;
                    ExceptionMessage.ShowError(ex, "Transactions");
                }
            }
            else
            {
                Utility.UpdateNotice();
            }
        }

        // Status
        public void WriteStatusMessage(string Message)
        {
            StatusMessage.Text = Message;
        }

        // Preferences
        private void TSChecked(object sender, RoutedEventArgs e)
        {
            ShowHideToolStatusBars();
        }
        public void ShowHideToolStatusBars()
        {
            // An IsChecked of null counts as checked, so a bar is hidden only when its box is
            // explicitly false.
            FullModeWindow.Toolbar.Visibility = ShowToolBar.IsChecked == false ? Visibility.Collapsed : Visibility.Visible;
            Statusbar.Visibility = ShowStatusBar.IsChecked == false ? Visibility.Collapsed : Visibility.Visible;
        }

        // DocBit
        private void DocBit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each dialog is owned by the host window, and any exception it raises is shown
                // under the dialog's own caption.
                new Users.DocBits() { Owner = FullModeWindow }.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Documents");
            }
        }

        // Help
        private void Search_Help(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var help = new Help.ViewHelp
                {
                    Params = new HelpParams() { Search = HelpTopic.Text.Trim().ToUpper(), Type = HelpTopicType.None },
                    Owner = FullModeWindow
                };
                help.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Help");
            }
        }

        // Online
        private void Online_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new Documents.OnlineOrders() { Owner = FullModeWindow }.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Online Orders");
            }
        }
        private void PrintForm_Changed(object sender, RoutedEventArgs e)
        {
            Settings.PrintForm = PrintForm.ID;
        }

        // Online Receipts
        private void Online_Receipts_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new Documents.OnlineReceipts() { Owner = FullModeWindow }.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Online Receipts");
            }
        }

        // Till
        private void Till_Click(object sender, RoutedEventArgs e)
        {
            // Only 1 to 10 is accepted; for example, entering 12 restores the box to the current
            // Settings.Till and shows a warning, and nothing is written.
            int R = (int)TillNumber.Amount;
            if (R >= 1 && R <= 10)
            {                
                Settings.Till = R;
                try
                {
                    // The till number is saved to TillFile so that ReadTill can restore it on the
                    // next load; a failed write is reported, but Settings.Till keeps the new
                    // value.
                    File.WriteAllText(TillFile, Settings.Till.ToString());
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Till Number");
                }
            }
            else
            {
                TillNumber.OriginalAmount = Settings.Till;
                AlertBox.MessageBoxEx("Till Number\ncan not be less than 1 or greater than 10.", "Till Number", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void ReadTill()
        {
            if (File.Exists(TillFile))
            {
                int R;
                // int.TryParse accepts surrounding whitespace, so content such as "5" followed by
                // a newline gives 5; a missing file, unparsable text or a value outside 1 to 10
                // leaves Settings.Till as it was.
                if (int.TryParse(File.ReadAllText(TillFile), out R))
                {
                    if (R >= 1 && R <= 10)
                        Settings.Till = R;
                }
            }
            // The box always shows the effective till, whether it came from the file or not.
            TillNumber.OriginalAmount = Settings.Till;
        }
        private void CashCounter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new CashCounter() { Owner = FullModeWindow }.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Cash Counter");
            }
        }

        // Waiting Time
        private void WaitTime_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                int R;
                // The selected item's content is parsed as a number, so "30" sets WaitTime to 30;
                // non-numeric content leaves the setting unchanged.
                if (int.TryParse(((ComboBoxItem)WaitTime.SelectedValue).Content.ToString(), out R))
                    Settings.WaitTime = R;
            }
        }

        // Damaged Goods
        private void Damaged_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new DamagedGoods() { Owner = FullModeWindow }.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Damaged Goods");
            }
        }
    }
}
