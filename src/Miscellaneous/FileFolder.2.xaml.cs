/*
 * A dialog for choosing a file name and a target folder, with the folder defaulting to the global
 * data path and a button that opens a folder picker. The caller sets FileName and FolderName
 * before showing it and reads them back afterwards, after checking IsCancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Miscellaneous
{
    public partial class FileFolder : Window
    {
        public string FileName = "";
        public string FolderName = "";
        /// <summary>
        /// Becomes false only when OK accepts a file name and a folder that are both non-empty.
        /// </summary>
        public bool IsCancelled = true;

        public FileFolder()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties((Window.GetWindow((DependencyObject)this)));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.File.Text = this.FileName;
            if (string.IsNullOrEmpty(this.FolderName))
                this.FolderName = Settings.Global.DataPath;
            this.Folder.Text = this.FolderName;
            try
            {
                // A failure here is only reported, and the dialog stays usable.
                Printer.CheckDataPath();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            FolderButton.Focus();
        }

        public void GetFolder()
        {
            string path = Utility.FileExplorer((Window)this, false);
            if (string.IsNullOrEmpty(path))
                return;
            this.Folder.Text = (path);
        }

        private void Folder_Click(object sender, RoutedEventArgs e) => GetFolder();

        private void Cancel_Click(object sender, RoutedEventArgs e) => this.Close();

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Spaces become underscores, so "my report" comes back as "my_report".
            this.FileName = this.File.Text.Trim().Replace(' ', '_');
            this.FolderName = this.Folder.Text;
            if (!string.IsNullOrEmpty(this.FileName) && !string.IsNullOrEmpty(this.FolderName))
            {
                this.IsCancelled = false;
                this.Close();
            }
            else
            {
                AlertBox.MessageBoxEx("File or Folder name is empty !", this.Caption.Text, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
