/*
 * Dialog that asks for a report date, preloaded from Utility.GetReportDate when it loads. After it
 * closes, the caller reads IsCancelled and, if it is false, DateReport.
 */
using System;
using System.Windows;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for ReportDate.xaml
    /// </summary>
    public partial class ReportDate : Window
    {
        public DateTime DateReport;
        /// <summary>
        /// Starts true, so any close other than OK, including the title-bar button, counts as
        /// cancelled.
        /// </summary>
        public bool IsCancelled = true;

        public ReportDate()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Date.OriginalDate = Utility.GetReportDate();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DateReport = this.Date.Date.Value.Date.GetJustDate();
            // Set only after DateReport is filled, so a false IsCancelled always comes with a
            // date.
            IsCancelled = false;
            Close();
        }
    }
}
