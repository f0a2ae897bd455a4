/*
 * Edits the print settings. On load it fills the controls from Settings and PrintHelper. On save
 * it writes font, size and both margins to the database through PrintHelper, then applies the
 * orientation and output choice in memory. Those in-memory changes and the closing of the window
 * happen only after the database write reports success. On a false result or an exception, the
 * window stays open with the user's entries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using System.Printing;
using System.Threading.Tasks;
namespace Dorleno.Printing {
    // Interaction logic for PrintSetUp.xaml
    public partial class PrintSetUp {
        private List<string> FontList;
        public PrintSetUp() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // The list is rebuilt from the installed font families on every load, so a saved font
            // that is no longer installed leaves the combo with no selection.
            FontList = new List<string>();
            foreach (FontFamily family in Fonts.SystemFontFamilies) {
                FontList.Add(family.ToString());
            }
            PrintFont.ItemsSource = FontList;
            PrintFont.SelectedValue = Settings.PrintFont;
            PrintFontSize.OriginalAmount = Settings.PrintFontSize;
            LMargin.OriginalAmount = Settings.PrintMargin;
            RMargin.OriginalAmount = Settings.PrintRightMargin;
            // Index 0 is Portrait and 1 is Landscape, matching the combo items, so any orientation
            // other than Portrait shows as Landscape.
            Orientation.SelectedIndex = (PrintHelper.Orientation == PageOrientation.Portrait) ? 0 : 1;
            if (PrintHelper.PrintOutput == PrintOutput.Printer) {
                Print.IsChecked = true;
            } else if (PrintHelper.PrintOutput == PrintOutput.PDF) {
                PDF.IsChecked = true;
            } else {
                Preview.IsChecked = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e) {
            SaveSetUp();
        }

        private async Task<bool> SaveSetUp() {
            bool Result = false;
            SqlConnection Connection = null;
            try {
                Connection = await ConnectionString.GetConnectionAsync();
                // The command carries only the open connection, and its timeout of 0 means it
                // waits without a time limit.
                Result = await PrintHelper.SavePrintMetricsAsync(new SqlCommand("", Connection) { CommandTimeout = 0 }, (string)PrintFont.SelectedItem, PrintFontSize.Amount, LMargin.Amount, RMargin.Amount);
            } catch (Exception exception) {
                Result = false;
                ExceptionMessage.ShowError(exception, Title);
            } finally {
                // Runs on success and failure alike, so the connection is handed back even when
                // opening it or saving throws.
                ConnectionString.CloseConnection(Connection);
            }
            if (Result) {
                PrintHelper.Orientation = (Orientation.SelectedIndex == 1) ? PageOrientation.Landscape : PageOrientation.Portrait;
                if (Print.IsChecked == true) {
                    PrintHelper.PrintOutput = PrintOutput.Printer;
                } else if (PDF.IsChecked == true) {
                    PrintHelper.PrintOutput = PrintOutput.PDF;
                } else {
                    PrintHelper.PrintOutput = PrintOutput.Preview;
                }
                Close();
            }
            return Result;
        }

    }
}
