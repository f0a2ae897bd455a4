/*
 * Mirrors the accounts import window for goods: the user picks a CSV file, a GoodsImport is built
 * from it and read on a background thread, and the ItemImport dialog receives that same object.
 * File selection is disabled while reading. Import is enabled only after a successful read, and a
 * failed read gives file selection back to the user.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Imports
{
    /// <summary>
    /// Interaction logic for GoodsIMP.xaml
    /// </summary>
    public partial class GoodsIMP : Window
    {
        /// <summary>
        /// A new instance replaces this on every file chosen; the item import dialog receives
        /// whichever one was read last.
        /// </summary>
        public GoodsImport GoodsImport = null!;

        public GoodsIMP()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HelpBox.ToolTip = "Format of CSV Import File" + GoodsImport.GetColumnNames();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Select_File(object sender, RoutedEventArgs e)
        {
            try
            {
                string filename = Utility.FileExplorer(this, true, "CSV");
                if (!string.IsNullOrEmpty(filename))
                {
                    ImportFile.Text = filename;
                    GoodsImport = new GoodsImport(filename);
                    // Fire-and-forget: errors and control states are handled inside ReadFileAsync,
                    // not by the try block here.
                    ReadFileAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }


        public Task<bool> ReadDataAsync()
        {
            // Task.Run keeps the possibly long CSV read off the UI thread; the awaiting method
            // resumes on the UI thread before touching controls.
            return Task.Run(() =>
            {
                return GoodsImport.ReadData();
            });
        }

        public async Task<bool> ReadFileAsync()
        {
            bool Done = false;
            try
            {
                Wait.StartWait();
                Message.Visibility = Visibility.Visible;
                SelectFile.IsEnabled = false;
                Done = await ReadDataAsync();
                return Done;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
                return Done;
            }
            finally
            {
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                // The message is hidden first and shown again only on success, with the number of
                // rows read; on failure or exception the Import button stays disabled.
                if (Done)
                {
                    Wait.Visibility = Visibility.Collapsed;
                    Message.Text = GoodsImport.T.Rows.Count.ToString() + " Items available for import.";
                    Message.Visibility = Visibility.Visible;
                    ImportButton.IsEnabled = true;
                }
                else //On Error
                {
                    SelectFile.IsEnabled = true;
                }
            }
        }

        private void Import_Items(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            try
            {
                new ItemImport()
                {
                    GoodsImport = GoodsImport,
                    Owner = this,
                }.ShowDialog();
                // Set once the modal dialog returns without an exception, so this window closes
                // after any normal close of the item import dialog.
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            if (Done)
            {
                Close();
            }
        }
    }
}
