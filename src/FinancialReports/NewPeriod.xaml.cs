/*
 * Collects a named date range. OK accepts it only if From is not after To, the trimmed caption is
 * non-empty, and the range lies inside one financial year, or inside the overall span of all years
 * when the caller set AcrossFinYear. IsCancelled stays true unless OK passes, so the caller should
 * read FromDate, ToDate and CaptionText only when it is false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.FinancialReports;

public partial class NewPeriod : Window
{
    public DateTime FromDate;

    public DateTime ToDate;

    public string CaptionText;

    public bool AcrossFinYear;

    public bool IsCancelled = true;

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
        bool flag = false;
        FromDate = From.Date.Value.GetJustDate();
        ToDate = To.Date.Value.GetJustDate();
        CaptionText = Caption.Text.Trim();
        if (FromDate <= ToDate && !string.IsNullOrEmpty(CaptionText))
        {
            if (!AcrossFinYear)
            {
                // The whole range must fit inside a single year. A range that spans two adjacent
                // years fails even though each of its parts lies within some year.
                foreach (FinancialYear finYear in Settings.FinYears)
                {
                    if (FromDate >= finYear.StartDate && ToDate <= finYear.EndDate)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            else if (FromDate >= Settings.StartAllDate && ToDate <= Settings.EndAllDate)
            {
                flag = true;
            }
        }
        if (!flag)
        {
            AlertBox.MessageBoxEx("Invalid period or name is empty !", "Error", MessageBoxButton.OK, MessageBoxImage.Information, false);
            From.Focus();
        }
        else
        {
            IsCancelled = false;
            Close();
        }
    }
}
