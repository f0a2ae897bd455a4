/*
 * Maps a menu click to a report window by comparing the menu item's header text. Each window opens
 * modally with the main window as its owner. Every header except "Update Database" first shows the
 * update notice, and that call sits outside the try block. Exceptions raised while creating or
 * showing a window are caught and shown as an error message instead of reaching the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{

    public static class QuickCommands
    {

        public static bool Execute(FullMode fullMode, MenuItem menuItem)
        {
            // r is never set to true, so Execute returns false for every header, whether it
            // matched or not.
            bool r = false;

            // The header is cast to string here and again in the switch, so both places expect
            // string headers.
            if ((string)menuItem.Header != "Update Database")
            {
                Utility.UpdateNotice();
            }

            try
            {
                // A header that matches no case falls through the switch, and nothing opens.
                switch ((string)menuItem.Header)
                {
                    case "Ledger":
                        {
                            // A fresh LedgerParams is built each time the menu is used rather than
                            // reused between openings.
                            LedgerParams param = new LedgerParams();
                            // ShowDialog blocks until the window closes, so Execute returns only
                            // after the user has closed the report.
                            new QuickReports.LedgerQShow() { Params = param, Owner = fullMode }.ShowDialog();
                            break;
                        }

                    case "Customer or Vendor Ledger":
                        {
                            new OtherReports.CVLedger() { Owner = fullMode }.ShowDialog();
                            break;
                        }

                    case "Print Ledger":
                        {
                            new QuickReports.LedgerQPrint() { Owner = fullMode }.ShowDialog();
                            break;
                        }

                    case "Trial Balance":
                        {
                            new QuickReports.TrialQBalance() { Owner = fullMode }.ShowDialog();
                            break;
                        }

                    case "Day Book":
                        {
                            new QuickReports.DayBook() { Owner = fullMode }.ShowDialog();
                            break;
                        }

                    case "Statement of Profit and Loss":
                        {
                            new QuickReports.ProfitQLoss() { Owner = fullMode }.ShowDialog();
                            break;
                        }

                    case "Balance Sheet":
                        {
                            new QuickReports.BalanceQSheet() { Owner = fullMode }.ShowDialog();
                            break;
                        }

                    case "Purchases and Sales":
                        {
                            // This is the only report behind a permission check. It opens only
                            // when the General entity grants RestrictedReports. Otherwise an
                            // information box titled with the menu header reports the denial, and
                            // no exception is raised.
                            if (AccessControl.HasPermission(AccessEntity.General, AccessToken.RestrictedReports))
                            {
                                new QuickReports.PSReport() { Owner = fullMode }.ShowDialog();
                            }
                            else
                            {
                                AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                            }

                            break;
                        }

                    case "Bulk Print Invoices":
                        {
                            new Printing.BulkPrint() { Owner = fullMode }.ShowDialog();
                            break;
                        }

                    case "Collection Statement":
                        {
                            new OtherReports.CollectionStatement() { Owner = fullMode }.ShowDialog();
                            break;
                        }
                }
            }
            catch (Exception er)
            {
                // Errors are shown to the user and swallowed, so Execute still returns normally
                // afterwards.
                ExceptionMessage.ShowError(er, "Error");
            }

            return r;
        }

    }

}
