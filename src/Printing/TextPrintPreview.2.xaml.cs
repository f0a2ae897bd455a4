using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for TextPrintPreview.xaml
    /// </summary>
    public partial class TextPrintPreview : Window
    {
        public TextPrintPreview()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        public string FileName;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing or unset file leaves the preview empty rather than throwing.
            if (File.Exists(FileName))
                PreviewBox.Text = File.ReadAllText(FileName);

            bool showWindowTitleBar = Settings.ShowWindowTitleBar;
        }

        #region Main Events

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the ZoomIn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ZoomIn(object sender, MouseButtonEventArgs e)
        {
            // Zoom moves in half-point steps and stops once the size reaches 24, so it can end
            // slightly above 24 if it started off the half-point grid.
            if (PreviewBox.FontSize < 24)
                PreviewBox.FontSize = PreviewBox.FontSize + 0.5;
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the ZoomOut control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ZoomOut(object sender, MouseButtonEventArgs e)
        {
            // The lower limit of 2 keeps the text readable; a size starting between 2 and 2.5 can
            // end just below 2.
            if (PreviewBox.FontSize > 2)
                PreviewBox.FontSize = PreviewBox.FontSize - 0.5;
        }

        /// <summary>
        /// Handles the MouseUp event of the SaveText control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void SaveText(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The data path is checked first because it is the dialog's starting folder.
                Printer.CheckDataPath();

                Dorleno.Miscellaneous.FileFolder fileFolder = new Dorleno.Miscellaneous.FileFolder();
                fileFolder.FileName = "";
                fileFolder.FolderName = Settings.Global.DataPath;
                fileFolder.Owner = this.Owner;
                fileFolder.ShowDialog();

                if (fileFolder.IsCancelled == false)
                {
                    // The ".txt" extension is always appended, so "report" becomes "report.txt" in
                    // the chosen folder.
                    string FileName = fileFolder.FolderName + "\\" + fileFolder.FileName + ".txt";

                    // An existing file of that name is replaced without asking.
                    if (File.Exists(FileName))
                        File.Delete(FileName);

                    File.WriteAllText(FileName, PreviewBox.Text);

                    AlertBox.MessageBoxEx("Save to\n" + FileName, "Save",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception oError)
            {
                // Dialog, delete and write errors all end here, so a failed save leaves the
                // preview open.
                ExceptionMessage.ShowError(oError, "Error");
            }
        }

        /// <summary>
        /// Handles the MouseUp event of the Close control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
