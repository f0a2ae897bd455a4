/*
 * Lets the user pick a CSV file, reads it through JournalImportHelper, and then turns on exactly
 * one of two actions. The Missing action is enabled when the file has entries that reference
 * unknown items, and the Import action when it has none. The helper built during the read is the
 * state that both actions share, so their buttons stay disabled until a read succeeds. Missing
 * writes a text report and previews it. Import asks for confirmation before parking, because
 * parking replaces existing parked journals.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Dorleno.Printing;

namespace Dorleno.Imports
{
    /// <summary>
    /// Interaction logic for JournalImport.xaml
    /// </summary>
    public partial class JournalImport : Window
    {
        /// <summary>
        /// Path of the chosen CSV, empty until a file is picked; it is also quoted in the import
        /// confirmation prompt.
        /// </summary>
        String FileName = "";
        /// <summary>
        /// Built by ReadFileAsync for the current FileName; Missing_Click and Import_Data call into
        /// it.
        /// </summary>
        JournalImportHelper JIHelper;

        public JournalImport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FinYear.Text = "Period : " + Settings.StartDate.Value.ToString(Settings.Global.DateFormatString) +
                " to " + Settings.EndDate.Value.ToString(Settings.Global.DateFormatString);
            // The tooltip on the help icon shows the column names the helper expects in the CSV.
            HelpBox.ToolTip = JournalImportHelper.GetColumnNames();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Select_File(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both actions are switched off as soon as a new pick starts, so an earlier file's
                // result cannot be used; they stay off if the dialog is cancelled.
                ImportButton.IsEnabled = false;
                MissingButton.IsEnabled = false;

                String Excel = Utility.FileExplorer(this, true, "CSV");

                // An empty path means no file was chosen, and FileName keeps its old value.
                if (!String.IsNullOrEmpty(Excel))
                {
                    FileName = Excel;
                    ImportFile.Text = FileName;
                    // The returned task is not awaited, so this handler returns while the read
                    // goes on; failures are handled inside ReadFileAsync.
                    ReadFileAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        private void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns true only when the helper reports a successful read; any exception is treated as
        /// a failed read and its message is shown.
        /// </summary>
        private async Task<bool> ReadFileAsync()
        {
            bool Done = false;

            StartWait();

            try
            {
                SelectFile.IsEnabled = false;

                JIHelper = new JournalImportHelper(FileName);

                Done = await JIHelper.ReadFileAsync();
                
                if (Done)
                {
                    if (JIHelper.Missing == true)
                    {
                        MissingButton.IsEnabled = true;
                    }
                    else
                    {
                        ImportButton.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                StopWait();

                // Select File is enabled again once the read has finished, whatever its outcome;
                // a new pick switches both actions off first.
                SelectFile.IsEnabled = true;
            }

            return Done;
        }   
        private void Missing_Click(object sender, RoutedEventArgs e)
        {
            // Same fixed file for every report, overwritten each time.
            String MissingFile = Settings.Global.DataPath + "\\Missing.TXT";

            try
            {

                Printer.CheckDataPath();

                System.IO.File.WriteAllText(MissingFile, JIHelper.GetMissing());

                TextPrintPreview TPP = new TextPrintPreview();
                TPP.Title = "Missing Items";
                TPP.FileName = MissingFile;
                TPP.Owner = this;
                TPP.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        private void Import_Data(object sender, RoutedEventArgs e)
        {
            MessageBoxResult MsgResult = AlertBox.MessageBoxEx("Existing parked Journals, if any,\n" +
                "will be overwritten by the contents of\n" + FileName + "\n\n" +
                "Are you sure you want to proceed ?", "Import and Park Journals",
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (MsgResult == MessageBoxResult.Yes)
            {
                ImportButton.IsEnabled = false;
                // Import is disabled first so the same file cannot be parked twice from this
                // window.
                JIHelper.SaveDataAsync();
            }
        }    
    }
}
