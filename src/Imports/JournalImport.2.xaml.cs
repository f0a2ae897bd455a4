/*
 * Lets the user pick a CSV file of journals, reads it through a JournalImportHelper, and then
 * offers either a report of missing items or an import that parks the journals. Select_File
 * disables both action buttons, stores the path and starts ReadFileAsync, which builds a fresh
 * helper and enables exactly one of the two buttons depending on the helper's Missing flag.
 * Missing_Click and Import_Data both work on the helper left in JIHelper, so they depend on a read
 * having completed first.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Dorleno;
using Dorleno.Imports;

namespace Dorleno.Imports
{
    public partial class JournalImport : Window
    {
        /// <summary>
        /// Path of the chosen CSV; stays empty until a file is picked and is repeated in the import
        /// confirmation message.
        /// </summary>
        private string FileName = "";
        /// <summary>
        /// Replaced on every read; the only code here that enables the Missing and Import buttons
        /// runs after a read has created it.
        /// </summary>
        private JournalImportHelper JIHelper;

        public JournalImport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses .Value on both settings dates, so both must be set when the window loads.
            FinYear.Text = "Period : " + Settings.StartDate.Value.ToString(Settings.Global.DateFormatString) + " to " + Settings.EndDate.Value.ToString(Settings.Global.DateFormatString);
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
                // Both actions are disabled before choosing, so the previous file's helper cannot
                // be used; if the dialog is cancelled they stay disabled.
                ImportButton.IsEnabled = false;
                MissingButton.IsEnabled = false;

                string Result = Utility.FileExplorer(this, true, "CSV");
                if (!string.IsNullOrEmpty(Result))
                {
                    FileName = Result;
                    ImportFile.Text = FileName;

                    // Not awaited: the handler returns at once, and ReadFileAsync reports its own
                    // errors in its catch.
                    ReadFileAsync();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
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

        private async Task<bool> ReadFileAsync()
        {
            bool Done = false;
            StartWait();
            try
            {
                SelectFile.IsEnabled = false;
                // A new helper per read drops any results from an earlier file.
                JIHelper = new JournalImportHelper(FileName);
                Done = await JIHelper.ReadFileAsync();
                if (Done)
                {
                    // Only one action is offered: with missing items the data cannot be imported,
                    // only the report opened.
                    if (JIHelper.Missing)
                    {
                        MissingButton.IsEnabled = true;
                    }
                    else
                    {
                        ImportButton.IsEnabled = true;
                    }
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                StopWait();
                // The Select File button is enabled again once the read has finished, whatever
                // its outcome.
                SelectFile.IsEnabled = true;
            }
            return Done;
        }

        private void Missing_Click(object sender, RoutedEventArgs e)
        {
            // Fixed file name, overwritten on each report.
            string TextFile = Settings.Global.DataPath + "\\Missing.TXT";
            try
            {
                Printer.CheckDataPath();
                File.WriteAllText(TextFile, JIHelper.GetMissing());

                Printing.TextPrintPreview View = new Printing.TextPrintPreview();
                {
                    View.Title = "Missing Items";
                    View.FileName = TextFile;
                }
                View.Owner = this;
                View.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        private void Import_Data(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Existing parked Journals, if any,\nwill be overwritten by the contents of\n" + FileName + "\n\nAre you sure you want to proceed ?", "Import and Park Journals", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Disabled before the save starts so repeat clicks do not save the same data
                // again; SaveDataAsync is not awaited.
                ImportButton.IsEnabled = false;
                JIHelper.SaveDataAsync();
            }
        }
    }
}
