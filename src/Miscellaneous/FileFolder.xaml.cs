/*
 * Asks for an export file name and a folder. The caller presets FileName and FolderName, shows the
 * window, then reads both back along with IsCancelled. IsCancelled turns false only when OK is
 * pressed with neither value empty.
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
        /// Stays true on Cancel, Escape or closing the window; only OK_Click clears it.
        /// </summary>
        public bool IsCancelled = true;

        public FileFolder()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            File.Text = FileName;

            // With no preset folder, the global data path is offered instead.
            if (string.IsNullOrEmpty(FolderName))
            {
                FolderName = Settings.Global.DataPath;
            }
            Folder.Text = FolderName;

            try
            {
                Printer.CheckDataPath();                
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            FolderButton.Focus();
        }

        public void GetFolder()
        {
            string message = Utility.FileExplorer(this);

            // An empty result keeps the current folder text.
            if (!string.IsNullOrEmpty(message))
            {
                Folder.Text = message;
            }
        }

        private void Folder_Click(object sender, RoutedEventArgs e)
        {
            GetFolder();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Trims, then turns spaces into underscores, so " May sales " comes back as
            // "May_sales"; the folder text is taken as typed.
            FileName = File.Text.Trim().Replace(' ', '_');
            FolderName = Folder.Text;

            if (!string.IsNullOrEmpty(FileName) && !string.IsNullOrEmpty(FolderName))
            {
                IsCancelled = false;
                this.Close();
            }
            else
            {
                AlertBox.MessageBoxEx("File or Folder name is empty !", Caption.Text, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
