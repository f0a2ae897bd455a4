/*
 * Collects a named date range in a dialog. The caller may set AcrossFinYear before showing it, and
 * reads IsCancelled, FromDate, ToDate and CaptionText after it closes. OK_Click accepts the input
 * only when From is not after To and the trimmed caption is non-empty. The range must also fit
 * inside a single entry of Settings.FinYears, or inside Settings.StartAllDate to
 * Settings.EndAllDate when AcrossFinYear is true.
 */
using System;
using System.Windows;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for NewPeriod.xaml
    /// </summary>
    public partial class NewPeriod : Window
    {
        /// <summary>
        /// This stays true unless OK_Click passes validation, so Cancel and any other way of
        /// closing both read as cancelled.
        /// </summary>
        public bool IsCancelled = true;

        public DateTime FromDate, ToDate;

        public string CaptionText;

        public bool AcrossFinYear;

        public NewPeriod()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            From.OriginalDate = Settings.StartDate;
            To.OriginalDate = Settings.EndDate;
            From.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            bool DatesOk = false;
            FromDate = From.Date.Value.GetJustDate();
            ToDate = To.Date.Value.GetJustDate();
            CaptionText = Caption.Text.Trim();

            if (FromDate <= ToDate && !string.IsNullOrEmpty(CaptionText))
            {
                if (!AcrossFinYear)
                {
                    // Both ends must fall within the same financial year. A range that starts near
                    // the end of one year and ends early in the next fits no single year, so it is
                    // rejected.
                    foreach (FinancialYear f in Settings.FinYears)
                    {
                        if (FromDate >= f.StartDate && ToDate <= f.EndDate)
                        {
                            DatesOk = true;
                            break;
                        }
                    }
                }
                else
                {
                    if (FromDate >= Settings.StartAllDate)
                    {
                        if (ToDate <= Settings.EndAllDate)
                        {
                            DatesOk = true;
                        }
                    }
                }
            }

            // One message covers every failure. The fields keep their values so the user can
            // correct them.
            if (!DatesOk)
            {
                AlertBox.MessageBoxEx("Invalid period or name is empty !", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                From.Focus();
                return;
            }

            IsCancelled = false;
            Close();
        }
    }
}
