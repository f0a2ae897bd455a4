/*
 * Turns a clicked menu item into the matching modal window: Execute switches on the item's Header
 * text, creates the window for that entry with fullMode as its Owner and blocks in ShowDialog
 * until the user closes it. Some entries first check an administrator flag or an AccessControl
 * permission and show an "Access Denied !" alert instead, some ask for a date or a Yes/No
 * confirmation first, and some read the item's Tag to choose between an editing form and a report
 * form. Database-wide tasks call Utility.GetExclusiveMode first and go on only if
 * Settings.Global.IsExclusive is true afterwards. Any exception thrown inside the switch is caught
 * and shown, and the method returns a shut-down flag that only the Delete Financial Year path can
 * set.
 */
using Dorleno.About;
using Dorleno.Accounts;
using Dorleno.Communication;
using Dorleno.Configuration;
using Dorleno.FinancialReports;
using Dorleno.QuickReports;
using Dorleno.Goods;
using Dorleno.Miscellaneous;
using Dorleno.OtherReports;
using Dorleno.People;
using Dorleno.Printing;
using Dorleno.Salesman;
using Dorleno.SalesTeam;
using Dorleno.Users;
using Dorleno.TaxReports;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    /// <summary>
    /// Static dispatcher with no fields, so every call to Execute is independent and keeps no state
    /// between menu clicks.
    /// </summary>
    public static class MenuCommands
    {
        /// <summary>
        /// Opens the window named by menuItem.Header, owned by fullMode, and returns true only when
        /// the Delete Financial Year dialog reports ShutDown; every other header, and any header
        /// that matches no case, returns false.
        /// </summary>
        public static bool Execute(FullMode fullMode, MenuItem menuItem)
        {
            // Starts false and is assigned only after the DeleteYear dialog closes, so a denied,
            // cancelled or failed command leaves it false.
            bool ShutDown = false;

            // Utility.UpdateNotice runs before every command except "Update Database", which is
            // the command that handles the version check itself further down.
            if ((string)menuItem.Header != "Update Database")
            {
                Utility.UpdateNotice();
            }

            // The try wraps the whole switch, so an exception from any window's constructor or
            // ShowDialog is reported by ExceptionMessage.ShowError instead of reaching the caller,
            // and the flag is still returned.
            try
            {
                // Cases match the exact Header text, so a renamed menu item silently does nothing;
                // a Header that is not a string becomes null through "as" and matches no case
                // either.
                switch (menuItem.Header as string)
                {
                    case "About Lead":
                        new AboutInfo() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Accounts":
                        new AccountList() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Account Groups":
                        new AccountGroups() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Account Statement":
                        new AccountStatement() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Account Tree":
                        new AccountsTree() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Activity Performance":
                        new Performance() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Activity Usage":
                        new MachineUsage() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Activities":
                        new Machines() { Owner = fullMode }.ShowDialog();
                        break;
                    // Both headers share one body; the only difference is that "Accounts -
                    // Transactions" turns Params.Ledger off, while "Ledger" keeps whatever a new
                    // LedgerParams starts with.
                    case "Accounts - Transactions":
                    case "Ledger":
                        // Params is set before Owner and ShowDialog so the Ledger window already
                        // has its parameters when it is shown.
                        var ledger1 = new Ledger();
                        ledger1.Params = new LedgerParams();

                        if ((string)menuItem.Header == "Accounts - Transactions")
                        {
                            ledger1.Params.Ledger = false;
                        }

                        ledger1.Owner = fullMode;
                        ledger1.ShowDialog();
                        break;
                    case "Aging Stock":
                        new StockAge() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Bill of Materials (BoM)":
                        new ProdBOM() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Balances and Breakup":
                        new BalanceSummary() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Batches and Expiry Date":
                        new ExpBatches() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Bank Reconciliation Statement":
                        new BankReconciliation() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Brands":
                        new Brand() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Budgets or Estimates":
                        new BudgetReport() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Committed Stock":
                        new Committed() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Consultants":
                        new Consultants() { Owner = fullMode }.ShowDialog();
                        break;
                    // Coupons, Employees, Reorder Level, Special Accounts and Tills are gated by
                    // Settings.Global.IsAdministrator, not by an AccessControl token, so per-user
                    // permissions do not open them.
                    case "Coupons":
                        if (Settings.Global.IsAdministrator)
                        {
                            new Coupons() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", menuItem.Header as string);
                        }
                        break;
                    case "Customers and Vendors":
                        new SubLedger() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Customers or Vendors":
                        new PeopleList() { Owner = fullMode }.ShowDialog();
                        break;
                    // The same CustSup window serves two menu entries: this one sets IsItem to
                    // false, while "Item - Customers or Suppliers" below leaves IsItem at its
                    // default.
                    case "Customer or Supplier - Items":
                        new CustSup() { IsItem = false, Owner = fullMode }.ShowDialog();
                        break;
                    case "Item - Customers or Suppliers":
                        new CustSup() { Owner = fullMode }.ShowDialog();
                        break;
                    // "Departments" and "Manufacturers" open the same Manufacturers window with
                    // identical settings.
                    case "Departments":
                    case "Manufacturers":
                        new Manufacturers() { Owner = fullMode }.ShowDialog();
                        break;
                    // A Tag of "E" opens the PointsCardHolders window; any other Tag, including
                    // null, opens CardPoints instead.
                    case "Customer Cards":
                        if ((String)menuItem.Tag == "E")
                        {
                            new PointsCardHolders() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            new CardPoints() { Owner = fullMode }.ShowDialog();
                        }
                        break;
                    // Opens the same Consultants window as the "Consultants" entry, with no
                    // property set to tell the two apart.
                    case "Delivery Persons":
                        new Consultants() { Owner = fullMode }.ShowDialog();
                        break;
                    // Deleting a year needs no documents open on fullMode.Board; with, say, 3
                    // open, the alert shows "Open Documents : 3" and nothing else happens.
                    case "Delete Financial Year":
                        if (fullMode.Board.Documents.Count > 0)
                        {
                            AlertBox.MessageBoxEx("Open Documents : " + fullMode.Board.Documents.Count + "\nClose all open Documents\nbefore deleting financial year.", (string)menuItem.Header);
                        }
                        else
                        {
                            // GetExclusiveMode is called first and Settings.Global.IsExclusive is
                            // read right after; if it is false the break leaves the switch without
                            // opening DeleteYear.
                            Utility.GetExclusiveMode((string)menuItem.Header, fullMode);

                            if (Settings.Global.IsExclusive == false)
                            {
                                break;
                            }

                            var deleteYear = new DeleteYear() { Owner = fullMode };
                            deleteYear.ShowDialog();
                            // The dialog's ShutDown value becomes the method's return value, so
                            // the caller learns from Execute whether to close the application
                            // after the year is deleted.
                            ShutDown = deleteYear.ShutDown;
                        }
                        break;
                    case "Denomination Unit":
                         new TurboFIFODeno() { Owner = fullMode }.ShowDialog();
                       break;
                    // "Document and Items", "Inventory Value and Stores Ledger" and "Movements"
                    // all require the RestrictedReports token under AccessEntity.General.
                    case "Document and Items":
                        if (AccessControl.HasPermission(AccessEntity.General, AccessToken.RestrictedReports))
                        {
                            new GoodsDocument() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    // Reuses the Brand window with Type set to "S"; the "Brands" entry opens Brand
                    // without setting Type.
                    case "Document Types":
                        new Brand() { Type = "S", Owner = fullMode }.ShowDialog();
                        break;
                    case "Order Status":
                        new OrderStatus() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Employees":
                        if (Settings.Global.IsAdministrator)
                        {
                            new Employee() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    case "Errors and Aberrations":
                        new GSTErrors() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Financial Statements":
                        // A ReportDate dialog is shown first with the menu text as its title, so
                        // the user picks the statement date before the report window exists.
                        ReportDate datePicker = new ReportDate();

                        datePicker.Title = (string)menuItem.Header;
                        datePicker.Owner = fullMode;
                        datePicker.ShowDialog();

                        // Cancelling the date dialog breaks out of the switch, so no
                        // FinancialStatements window is created.
                        if (datePicker.IsCancelled)
                        {
                            break;
                        }

                        // The chosen DateReport is handed over as NewDate in the initializer,
                        // before ShowDialog runs.
                        new FinancialStatements() { NewDate = datePicker.DateReport, Owner = fullMode }.ShowDialog();
                        break;
                    case "Financial Statements (Columnar)":
                        new FSCReport() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Find All Transactions":
                        new FindAllTransactions() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Items":
                        new GoodsList() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Items - Transactions":
                        // GSTransactions gets a fresh ReportParams on every open, so no filter
                        // carries over from an earlier run.
                        new GSTransactions() { Params = new ReportParams(),  Owner = fullMode }.ShowDialog();
                        break;
                    case "Items - Filtered Transactions":
                        new GoodsTransactions() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Item Categories":
                        new GoodsGroups() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Items Tree":
                        new GoodsTree() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Images and Descriptions":
                        new GoodsDM() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Inventory Value and Stores Ledger":
                        // The permission is checked before the date prompt, so a user without
                        // RestrictedReports never sees the ReportDate dialog.
                        if (AccessControl.HasPermission(AccessEntity.General, AccessToken.RestrictedReports))
                        {
                            ReportDate dateChooser = new ReportDate();
                            dateChooser.Title = (string)menuItem.Header;
                            dateChooser.Owner = fullMode;

                            dateChooser.ShowDialog();

                            // The break here sits inside the if block but still leaves the whole
                            // switch, skipping the StockReport window.
                            if (dateChooser.IsCancelled)
                            {
                                break;
                            }

                            StockReport inventory = new StockReport();
                            inventory.NewDate = dateChooser.DateReport;
                            inventory.Owner = fullMode;
                            inventory.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    case "License Agreement":
                        new License() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Location and Prices":
                        new LocationPrice() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Locations - Income and Expenses":
                        new LocationIE() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Locations and Items":
                        // "Locations and Items" is gated by the ChangeLocation token, not by
                        // RestrictedReports.
                        if (AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                        {
                            new LocationGM() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    case "Margins ( FIFO )":
                        // A Yes/No warning comes first; only a Yes result opens FIFOMargin, and No
                        // or closing the box does nothing.
                        if (AlertBox.MessageBoxEx("This report will calculate\nmargins based on cost valued using the FIFO method.\n\nThe process may take a longer time depending on the\nnumber of transactions for all years available in the database.\nRun this process when there is less load on the database.\n\nAre you sure you want to run this process ?",
                            (string)menuItem.Header, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            new FIFOMargin() { Owner = fullMode }.ShowDialog();
                        }
                        break;
                    case "Margins ( Standard Cost )":
                        new Margins() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Movements":
                        if (AccessControl.HasPermission(AccessEntity.General, AccessToken.RestrictedReports))
                        {
                            new GoodsMovement() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    // Messaging and Message Log use separate tokens, SendMessage and MessageLog,
                    // so a user can hold one without the other.
                    case "Messaging":
                        if (AccessControl.HasPermission(AccessEntity.General, AccessToken.SendMessage))
                        {
                            new BulkMessaging() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    case "Message Log":
                        if (AccessControl.HasPermission(AccessEntity.General, AccessToken.MessageLog))
                        {
                            // The type is qualified as Configuration.MessageLog so this window
                            // class is the one created.
                            new Configuration.MessageLog() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    case "Opening Balance":
                        new AccountOBList() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Opening Stock":
                        new GoodsOBList() { Owner = fullMode }.ShowDialog();
                        break;
                    // The two "Payables" report cases differ from the matching "Receivables" cases
                    // only in setting Type to "P"; the Receivables cases pass a new RPParams with
                    // Type left unset.
                    case "Payables (on Bill)":
                        var params1 = new RPParams();
                        params1.Type = "P";

                        // The same RPBillwise window serves both "Payables (on Bill)" and
                        // "Receivables (on Bill)"; only the Params object passed in tells them
                        // apart.
                        RPBillwise billwise1 = new RPBillwise() { Params = params1, Owner = fullMode };
                        billwise1.ShowDialog();
                        break;
                    case "Projects":
                        // Tag "E" opens Projects for editing; any other Tag, including null, opens
                        // it with IsReport set to true.
                        if ((string)menuItem.Tag == "E")
                        {
                            new Projects() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            new Projects() { IsReport = true, Owner = fullMode }.ShowDialog();
                        }
                        break;
                    // "Pricing Policies" requires the PriceUpdate token under
                    // AccessEntity.General.
                    case "Pricing Policies":
                        if (AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate))
                        {
                            new PricingPolicy() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    case "Prices":
                        new GoodsRates() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Production Orders":
                        // Same Tag rule as Projects and Work Orders written as one expression:
                        // IsReport is false only when Tag equals "E", so a null Tag gives the
                        // report form.
                        new Production() { IsReport = (!((string)menuItem.Tag == "E")), Owner = fullMode }.ShowDialog();
                        break;
                    case "Payables (Customers or Vendors)":
                        // ControlBills opens for payables with IsReceivable false; the receivables
                        // entry opens the same window with true.
                        new ControlBills() { IsReceivable = false, Owner = fullMode }.ShowDialog();
                        break;
                    case "Payables (on Balance)":
                        var account1 = new RPParams();
                        account1.Type = "P";

                        // Same pattern as "Payables (on Bill)" but through RPAccountwise;
                        // "Receivables (on Balance)" passes an RPParams with Type left unset.
                        var rPAccountwise1 = new RPAccountwise() { Params = account1, Owner = fullMode };
                        rPAccountwise1.ShowDialog();
                        break;
                    case "Primary Unit":
                        new TurboFIFO() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Post Transactions":
                        new Consumption() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Print Ledger (Custom)":
                        new PrintLedger() { Params = new LedgerParams() { AccountName = "", Account = 0 }, Owner = fullMode }.ShowDialog();
                        break;
                    case "Receivables (on Bill)":
                        // Unlike the payables cases, Type is left unset here; this distinction is
                        // all that separates the two RPBillwise reports.
                        var @params = new RPParams();

                        RPBillwise billwise = new RPBillwise() { Params = @params, Owner = fullMode };
                        billwise.ShowDialog();
                        break;
                    case "Reorder Level":
                        if (Settings.Global.IsAdministrator)
                        {                
                            new ReOrderLevel() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    case "Reorder Level and Variance":
                        new ReorderReport { Owner = fullMode }.ShowDialog();
                        break;
                    case "Receipts and Payments":
                        new RecPayFS { Owner = fullMode }.ShowDialog();
                        break;
                    case "Receivables (Customers or Vendors)":
                        new ControlBills() { IsReceivable = true, Owner = fullMode }.ShowDialog();
                        break;
                    case "Receivables (on Balance)":
                        var account = new RPParams();

                        RPAccountwise rPAccountwise = new RPAccountwise() { Params = account, Owner = fullMode };
                        rPAccountwise.ShowDialog();
                        break;
                    case "Report Generator":
                        new ReportGenerator() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Restore Data Integrity":
                        // The user must answer Yes to the warning before exclusive mode is even
                        // requested, and the Integrity window opens only if IsExclusive is true
                        // after that request.
                        if (AlertBox.MessageBoxEx("Restore Data Integrity ?\n\nDo NOT run this if your data is still valid and\nexecute it as the last option to restore data integrity.\nTake enough backups before you proceed.\n\nAre you sure you want to proceed ?",
                            (string)menuItem.Header, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            Utility.GetExclusiveMode((string)menuItem.Header, fullMode);

                            if (Settings.Global.IsExclusive == false)
                            {
                                break;
                            }

                            new Integrity() { Owner = fullMode }.ShowDialog();
                        }
                        break;
                    case "Route or Area":
                    case "Salesman":
                        // Both headers share one SAReport window: "Salesman" sets Type to "S" and
                        // "Route or Area" sets it to "R".
                        SAParam account2 = new SAParam();
                        account2.Type = ((string)menuItem.Header == "Salesman") ? "S" : "R";

                        SAReport saReport = new SAReport() { Params = account2, Owner = fullMode };
                        saReport.ShowDialog();
                        break;
                    case "Skipped Payment Tracking":
                        new SkippedBill() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Sales Organization":
                        new SMRegions() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Serial Numbers":
                        new SerialNumbers() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Special Accounts":
                        if (Settings.Global.IsAdministrator)
                        {
                            new SpecialAccounts() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    case "Stock Transfer Documents":
                        new TransferDocs() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Transactions and GST":
                        new GSTTransactions() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Transactions":
                        // GoodsLedger gets a new IOParams on every open, so earlier filters are
                        // not reused.
                        new GoodsLedger() { Params = new IOParams(), Owner = fullMode }.ShowDialog();
                        break;
                    case "Foremen":
                        new Foremen() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Today - Transactions":
                        new TodayTransactions() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Tills":
                        if (Settings.Global.IsAdministrator)
                        {
                            new Tills() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header);
                        }
                        break;
                    case "Taxes and Bulk Update":
                        new GoodsTaxes() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Customer - Transactions":
                        new CustomerTransactions() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Update Database":
                        // A database rebuild is allowed only when the product version is not older
                        // than the Settings version; e.g. ProductMajor 5 with Major 4 passes, 4.3
                        // against 4.3 passes, 4.2 against 4.3 fails.
                        bool productOK = false;

                        // A higher product major number passes regardless of either minor number.
                        if (Settings.ProductMajor > Settings.Major)
                        {
                            productOK = true;
                        }
                        else
                        {
                            // With equal major numbers the minors decide, and equal minors count
                            // as passing because of >=.
                            if (Settings.ProductMajor == Settings.Major && Settings.ProductMinor >= Settings.Minor)
                            {
                                productOK = true;
                            }
                        }

                        if (productOK)
                        {
                            // Once the version passes, exclusive mode is still required; if
                            // IsExclusive stays false the break skips RebuildIndexes.
                            Utility.GetExclusiveMode((string)menuItem.Header, fullMode);

                            if (Settings.Global.IsExclusive == false)
                            {
                                break;
                            }

                            new RebuildIndexes() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            // A failed version check shows the version message and opens nothing.
                            Utility.VersionMessage();
                        }
                        break;
                    case "Update Prices":
                        new PriceUpdates() { Owner = fullMode }.ShowDialog();
                        break;
                    case "User Documents":
                        // Attachments is opened for the current operator, with EId taken from
                        // Settings.Operator, EntityName from Settings.UserName and Type set to
                        // "U".
                        new Attachments() { EId = Settings.Operator, Type = "U", EntityName = Settings.UserName, Owner = fullMode }.ShowDialog();
                        break;
                    case "Change Your Password":
                        new ChangePassword() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Vendor Report":
                        new Vendors() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Volume and Breakup":
                        new VolumeSummary() { Owner = fullMode }.ShowDialog();
                        break;
                    case "View Opening and Current Stock":
                        new GoodsCBList() { Owner = fullMode }.ShowDialog();
                        break;
                    case "View Help":
                        // The help window starts with a HelpParams whose Type is
                        // HelpTopicType.None and whose Search is empty, so no topic is requested
                        // up front.
                        new Help.ViewHelp() { Params = new HelpParams() { Type = HelpTopicType.None, Search = "" }, Owner = fullMode }.ShowDialog();
                        break;
                    case "Warehouses":
                        new Warehouse() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Warehouse Transactions":
                        new WHTransactions() { Owner = fullMode }.ShowDialog();
                        break;
                    case "Work Orders":
                        // Tag "E" opens WorkOrders for editing; any other Tag opens the same
                        // window with IsReport set to true.
                        if ((string)menuItem.Tag == "E")
                        {
                            new WorkOrders() { Owner = fullMode }.ShowDialog();
                        }
                        else
                        {
                            new WorkOrders() { IsReport = true, Owner = fullMode }.ShowDialog();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from any window are shown with the title "Error"; the method then
                // continues to the return, so a failure never sets the shut-down flag.
                ExceptionMessage.ShowError(ex, "Error");
            }

            // The caller gets true only after a DeleteYear dialog that set ShutDown; every other
            // path returns false.
            return ShutDown;
        }
    }
}
