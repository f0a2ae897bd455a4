/*
 * Lets the user edit the print font, font size, margins, page orientation and output target.
 * Window_Loaded fills the controls from Settings and PrintHelper; SaveSetUp writes font, size and
 * margins to the database through PrintHelper.SavePrintMetricsAsync, and only when that reports
 * success copies orientation and output choice into PrintHelper and closes the window. Cancel
 * closes without changing anything.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Printing;
using Microsoft.Data.SqlClient;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for PrintSetUp.xaml
    /// </summary>
    public partial class PrintSetUp : Window
    {
        public PrintSetUp()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private List<string> FontList;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FontList = new List<string>();
            foreach (FontFamily oItem in Fonts.SystemFontFamilies)
            {
                FontList.Add(oItem.ToString());
            }

            PrintFont.ItemsSource = FontList;
            PrintFont.SelectedValue = Settings.PrintFont;
            PrintFontSize.OriginalAmount = Settings.PrintFontSize;
            LMargin.OriginalAmount = Settings.PrintMargin;
            RMargin.OriginalAmount = Settings.PrintRightMargin;

            // Portrait maps to index 0 and every other orientation to index 1; SaveSetUp reverses
            // this mapping.
            Orientation.SelectedIndex = PrintHelper.Orientation == PageOrientation.Portrait ? 0 : 1;

            // Exactly one output option is checked; any output other than Printer or Pdf shows as
            // Preview.
            if (PrintHelper.PrintOutput == PrintOutput.Printer)
                Print.IsChecked = true;
            else if (PrintHelper.PrintOutput == PrintOutput.Pdf)
                PDF.IsChecked = true;
            else
                Preview.IsChecked = true;
        }

        /// <summary>
        /// Cancelling the Window
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited, so this handler returns at once and closing
            // happens when the save completes.
            SaveSetUp();
        }

        /// <summary>
        /// Saves the set up.
        /// </summary>
        /// <returns>Success.</returns>
        private async Task<bool> SaveSetUp()
        {
            bool RetVal = false;

            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                RetVal = await PrintHelper.SavePrintMetricsAsync(new SqlCommand("", Connection) { CommandTimeout = 0 }, (string)PrintFont.SelectedItem,
                        PrintFontSize.Amount, LMargin.Amount, RMargin.Amount);
            }
            catch (Exception oError)
            {
                RetVal = false;
                ExceptionMessage.ShowError(oError, this.Title);
            }
            finally
            {
                // Runs whether the save succeeded or threw; Connection is still null here if
                // GetConnectionAsync failed.
                ConnectionString.CloseConnection(Connection);
            }

            // On failure the window stays open and PrintHelper keeps its previous orientation and
            // output.
            if (RetVal)
            {
                PrintHelper.Orientation = Orientation.SelectedIndex == 1 ? PageOrientation.Landscape : PageOrientation.Portrait;
                // With neither Print nor PDF checked, output falls back to PrintPreview.
                PrintHelper.PrintOutput = Print.IsChecked == true ? PrintOutput.Printer
                    : PDF.IsChecked == true ? PrintOutput.Pdf : PrintOutput.PrintPreview;

                this.Close();
            }

            return RetVal;
        }
    }
}
