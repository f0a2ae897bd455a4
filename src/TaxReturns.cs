/*
 * Builds the tax-returns menu and supplies shared helpers for returns files. BuildTaxMenu adds a
 * GSTR 1 item to the full-mode window's GST menu only when that window exists and the global
 * country is India, compared case-insensitively. The item's Tag routes its click through
 * MenuCommand to the GSTROne dialog. GetFile prepares output paths under
 * Settings.Global.ReturnsPath, creating the folder if needed.
 */
using Dorleno.TaxReports;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno
{
    public static class TaxReturns
    {
        public static void BuildTaxMenu()
        {
            // MENU
            if (Settings.FullModeWindow != null)
            {
                MenuItem TaxMenu = null;

                if (Settings.Global.CountryName.ToUpper() == "INDIA")
                {
                    TaxMenu = new MenuItem
                    {
                        Header = "GSTR 1",
                        Tag = "GSTR1"
                    };
                    TaxMenu.Click += MenuCommand;

                    Settings.FullModeWindow.GSTMenu.Items.Add(TaxMenu);
                }
            }
        }

        public static void MenuCommand(object sender, RoutedEventArgs e)
        {
            if ((string)(((MenuItem)sender).Tag) == "GSTR1")
            {
                new GSTROne { Owner = Settings.FullModeWindow }.ShowDialog();
                return;
            }
        }

        /// <summary>
        /// Appends the warning to T as four styled runs through chained AddText calls, with the
        /// step name in heavy OrangeRed.
        /// </summary>
        public static void SetGSTWarning(TextBlock T)
        {
            T.AddText("Always run ", FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush).AddText("Errors and Aberrations", FontStyles.Normal, FontWeights.Heavy, Brushes.OrangeRed)
            .AddText(" first to eliminate possible errors. ", FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush)
            .AddText("Please ensure that the Tax Returns generated are accurate and complete in all respects before their use.", FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush);
        }

        /// <summary>
        /// Builds ReturnsPath\Name.Extension and inserts -From-To in GetDateString form only when
        /// both dates are given; a lone date is ignored. Any existing file at that path is deleted
        /// first, so earlier output under the same name is lost.
        /// </summary>
        public static string GetFile(string Name, string Extension = "CSV", DateTime? From = null, DateTime? To = null)
        {
            string S = Name;

            CheckReturnsPath();

            if (From != null && To != null)
                S += "-" + GetDateString((DateTime)From) + "-" + GetDateString((DateTime)To);

            S = Settings.Global.ReturnsPath + @"\" + S + "." + Extension;

            if (File.Exists(S)) File.Delete(S);

            return S;
        }
        /// <summary>
        /// Two-digit day, then the first three characters of the month name, then the year, with no
        /// separators.
        /// </summary>
        public static string GetDateString(DateTime D)
        {
            return D.Day.ToString().PadLeft(2, '0') + D.GetMonthName().Substring(0, 3) + D.Year.ToString();
        }

        public static void CheckReturnsPath()
        {
            if (!Directory.Exists(Settings.Global.ReturnsPath)) Directory.CreateDirectory(Settings.Global.ReturnsPath);
        }
    }
}
