/*
 * Turns a clicked menu item into the window or action it stands for. Execute compares the item's
 * Header text with a fixed list of captions in one if/else chain, and each match opens a modal
 * dialog owned by the main FullMode window. Some branches check first: either
 * Settings.Global.IsAdministrator or an AccessControl permission token, with an "Access Denied !"
 * box shown instead on failure. Others read the item's Tag to choose between an editing form ("E")
 * and a report form. Commands that rewrite the database ask Utility.GetExclusiveMode first and go
 * on only if Settings.Global.IsExclusive is then true. The bool returned comes only from the
 * delete-year dialog's ShutDown flag.
 */
using System;
using System.IO.Compression;
using System.Net.Mail;
using System.Net.Mime;
using System.Windows;
using System.Windows.Controls;
using Dorleno.Configuration;
using Dorleno.Communication;
using Dorleno.FinancialReports;
using Dorleno.About;
using Dorleno.Printing;
using Dorleno.Goods;
using Dorleno.People;
using Dorleno.Accounts;
using Dorleno.OtherReports;
using Dorleno.Users;
using Dorleno.QuickReports;
using Dorleno.RFID;


namespace Dorleno
{   public static class MenuCommands
    {
        /// <summary>
        /// Runs the command named by the item's Header and returns true only when the "Delete
        /// Financial Year" branch opened DeleteYear and that dialog set ShutDown; every other
        /// branch leaves the result false. A header that matches no caption, including a null or
        /// non-string one, falls through the whole chain, so nothing opens and false is returned.
        /// Matching uses exact, case-sensitive string equality, so a caption renamed in the menu
        /// definition must also be renamed here or the item silently does nothing.
        /// </summary>
        public static bool Execute(FullMode fullMode, System.Windows.Controls.MenuItem menuItem)
        {
            // Starts false and is written only after DeleteYear closes, so an exception or any
            // other command leaves it false.
            bool shutDown = false;

            // Every command except "Update Database" is preceded by Utility.UpdateNotice. The
            // Update Database branch does its own version comparison further down instead.
            if ((string)menuItem.Header != "Update Database")
            {
                Utility.UpdateNotice();
            }

            // One try covers every branch, so a failure while building or showing any dialog is
            // reported by the catch below and does not reach the menu handler that called Execute.
            try
            {
                // The "as" cast yields null for a non-string Header, and null equals none of the
                // captions. Each caption below appears once in the chain, so the order of the
                // branches does not change which dialog opens.
                var header = menuItem.Header as string;
                
                if (header == "Account Tree") 
                { 
                    // The pattern used throughout: Owner is set in the initializer before
                    // ShowDialog, so the dialog is modal over the main window and Execute does not
                    // continue until it is closed.
                    new AccountsTree { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Activities") 
                { 
                    new Miscellaneous.Machines { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Activity Performance") 
                { 
                    new Miscellaneous.Performance { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Activity Usage") 
                { 
                    new Miscellaneous.MachineUsage { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Accounts") 
                { 
                    new AccountList { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Account Statement") 
                { 
                    new Dorleno.OtherReports.AccountStatement { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Account Groups") 
                { 
                    new AccountGroups { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Accounts - Transactions") 
                { 
                    // The same Ledger window also serves the "Ledger" caption. The two captions
                    // differ only in the LedgerParams handed over: here Ledger is set to false,
                    // while "Ledger" passes a default-constructed LedgerParams.
                    var ledger = new Ledger { Params = new LedgerParams { Ledger = false }, Owner = fullMode }; ledger.ShowDialog(); 
                }
                else if (header == "Aging Stock") 
                { 
                    new Dorleno.OtherReports.StockAge { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Batches and Expiry Date") 
                { 
                    new Dorleno.OtherReports.ExpBatches { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Bill of Materials (BoM)") 
                { 
                    new Miscellaneous.ProdBOM { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Balances and Breakup") 
                { 
                    new Dorleno.FinancialReports.BalanceSummary { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Brands") 
                { 
                    new Brand { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "About Lead") 
                { 
                    new About.AboutInfo { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Bank Reconciliation Statement") 
                { 
                    new Dorleno.FinancialReports.BankReconciliation { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Budgets or Estimates") 
                { 
                    new BudgetReport { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Coupons") 
                { 
                    // Admin-only command. Non-administrators get an information box titled with
                    // the menu caption, and no window opens.
                    if (Settings.Global.IsAdministrator)
                    {
                        new Miscellaneous.Coupons { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Consultants") 
                { 
                    new Miscellaneous.Consultants { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Customer Field Visits")
                {
                    // GetSalesTeamSalesperson returns whether the current user may act for the
                    // sales team, plus the salesperson's id and name, which are passed into the
                    // dialog. When auth is false this branch opens nothing and shows no message,
                    // unlike the "Salespersons" and "Regions" branches.
                    var (auth, user, name) = Utility.GetSalesTeamSalesperson();
                    if (auth) { new SalesTeam.SalesCall { Salesman = user, SalesmanName = name, Owner = fullMode }.ShowDialog(); }
                }
                else if (header == "Committed Stock") 
                { 
                    new Dorleno.OtherReports.Committed { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Customers or Vendors") 
                { 
                    new People.PeopleList { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Customer or Supplier - Items") 
                { 
                    // CustSup serves two captions. This one sets IsItem to false, while "Item -
                    // Customers or Suppliers" opens it without setting IsItem.
                    new Dorleno.OtherReports.CustSup { IsItem = false, Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Customer Cards") 
                { 
                    // A Tag of "E" opens the card-holder editing window. Any other Tag, including
                    // a null one, opens the CardPoints report.
                    if ((string)menuItem.Tag == "E")
                    {
                        new Miscellaneous.PointsCardHolders { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        new Dorleno.FinancialReports.CardPoints { Owner = fullMode }.ShowDialog();
                    }
                }
                else if (header == "Customer - Transactions") 
                { 
                    new Dorleno.FinancialReports.CustomerTransactions { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Customers and Vendors")
                {
                    new Dorleno.FinancialReports.SubLedger { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Delete Financial Year")
                { 
                    // Deleting a year is refused while any document is open on the main window's
                    // Board; with two open, for example, the box reads "Open Documents : 2"
                    // followed by the instruction to close them.
                    if (fullMode.Board.Documents.Count > 0)
                    {
                        AlertBox.MessageBoxEx("Open Documents : " + fullMode.Board.Documents.Count.ToString() + "\nClose all open Documents\nbefore deleting financial year.", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // GetExclusiveMode does not return its outcome; the result is read from
                        // Settings.Global.IsExclusive afterwards. The check must therefore follow
                        // this call, and if exclusive mode is not granted nothing else happens.
                        Utility.GetExclusiveMode((string)menuItem.Header, fullMode);
                        if (Settings.Global.IsExclusive)
                        {
                            var deleteYear = new DeleteYear { Owner = fullMode };
                            deleteYear.ShowDialog();
                            // ShutDown is read after the modal dialog has closed and becomes the
                            // method's return value, telling the caller whether the application
                            // should close.
                            shutDown = deleteYear.ShutDown;
                        }
                    }
                }
                else if (header == "Delivery Persons") 
                { 
                    new Miscellaneous.Consultants { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Departments") 
                { 
                    new Manufacturers { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Document Types") 
                { 
                    // Brand is reused with Type "S" for document types. "Brands" opens the same
                    // window without setting Type.
                    new Brand { Type = "S", Owner = fullMode }.ShowDialog();   //Document Type
                }
                else if (header == "Document and Items")
                {
                    // Gated by the RestrictedReports permission rather than by administrator
                    // status. The same token also guards "Inventory Value and Stores Ledger" and
                    // "Movements".
                    if (AccessControl.HasPermission(AccessEntity.General, AccessToken.RestrictedReports))
                    {
                        new Dorleno.FinancialReports.GoodsDocument { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Denomination Unit")
                {
                    new TurboFIFODeno { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Employees") 
                {
                    if (Settings.Global.IsAdministrator) 
                    { 
                        new Miscellaneous.Employee { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Errors and Aberrations") 
                { 
                    new Dorleno.TaxReports.GSTErrors { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "EPC - Physical Stock")
                {
                    new PhysicalEPC { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Find Customers") 
                { 
                    new Dorleno.SalesTeam.FindCustomer { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Find All Transactions") 
                {
                    new Dorleno.FinancialReports.FindAllTransactions { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Financial Statements") 
                {
                    // Two-step report: a ReportDate dialog collects the date first, and the
                    // statement opens only if that dialog was not cancelled. Its DateReport
                    // becomes the statement's NewDate.
                    var reportDate = new Dorleno.OtherReports.ReportDate { Title = (string)menuItem.Header, Owner = fullMode };
                    reportDate.ShowDialog();
                    if (!reportDate.IsCancelled)
                    {
                        new Dorleno.FinancialReports.FinancialStatements { NewDate = reportDate.DateReport, Owner = fullMode }.ShowDialog();
                    }
                }
                else if (header == "Financial Statements (Columnar)") 
                { 
                    new Dorleno.FinancialReports.FSCReport { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Foremen") 
                { 
                    new Miscellaneous.Foremen { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Generate GTIN")
                {
                    if (Settings.Global.IsAdministrator)
                    {
                        new GenerateGTIN { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Inventory Value and Stores Ledger")
                {
                    // Combines both gates: the RestrictedReports permission is checked first, then
                    // a report date is asked for, and the StockReport opens only when the date
                    // dialog was not cancelled.
                    if (AccessControl.HasPermission(AccessEntity.General, AccessToken.RestrictedReports))
                    {
                        var reportDate = new Dorleno.OtherReports.ReportDate { Title = (string)menuItem.Header, Owner = fullMode };
                        reportDate.ShowDialog();
                        if (!reportDate.IsCancelled)
                        {
                            new Dorleno.FinancialReports.StockReport { NewDate = reportDate.DateReport, Owner = fullMode }.ShowDialog();
                        }
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Items")
                {
                    new GoodsList { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Items - Transactions")
                {
                    // GSTransactions receives a fresh default ReportParams each time, so no filter
                    // carries over from an earlier run.
                    new Dorleno.FinancialReports.GSTransactions { Params = new ReportParams(), Owner = fullMode }.ShowDialog();
                }
                else if (header == "Items Tree")
                {
                    new GoodsTree { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Item Categories")
                {
                    new GoodsGroups { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Images and Descriptions") 
                { 
                    new Dorleno.Goods.GoodsDM { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Item - Customers or Suppliers")
                {
                    new Dorleno.OtherReports.CustSup { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Items - Filtered Transactions")
                {
                    new GoodsTransactions { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Locations and Items")
                {
                    // Gated by the ChangeLocation permission token, not by RestrictedReports.
                    if (AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                    {
                        new Dorleno.OtherReports.LocationGM { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Locations - Income and Expenses") 
                {
                    new Dorleno.OtherReports.LocationIE { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Location and Prices") 
                {
                    new Dorleno.Goods.LocationPrice { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Ledger") 
                {
                    var ledger = new Ledger { Params = new LedgerParams(), Owner = fullMode }; ledger.ShowDialog();
                }
                else if (header == "License Agreement")
                {
                    new License { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Opening Stock")
                {
                    new GoodsOBList { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Opening Balance")
                {
                    new Dorleno.Accounts.AccountOBList { Owner = fullMode }.ShowDialog();
                }              
                else if (header == "Orders")
                {
                    new Dorleno.SalesTeam.SalesTeamrOrders { Owner = fullMode }.ShowDialog();
                }              
                else if (header == "Messaging")
                {
                    // Bulk messaging needs the SendMessage permission and the log needs
                    // MessageLog. The two tokens are checked separately, so a user may hold one
                    // without the other.
                    if (AccessControl.HasPermission(AccessEntity.General, AccessToken.SendMessage))
                    {
                        new Dorleno.Communication.BulkMessaging { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Message Log")
                {
                    if (AccessControl.HasPermission(AccessEntity.General, AccessToken.MessageLog))
                    {
                        new Dorleno.Configuration.MessageLog { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Manufacturers")
                {
                    new Manufacturers { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Movements")
                {
                    if (AccessControl.HasPermission(AccessEntity.General, AccessToken.RestrictedReports))
                    {
                        new Dorleno.FinancialReports.GoodsMovement { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Margins ( FIFO )")
                {
                    // The FIFO margin report opens only when the user answers Yes to the warning
                    // about run time; No leaves the method with nothing opened.
                    if (AlertBox.MessageBoxEx("This report will calculate\nmargins based on cost valued using the FIFO method.\n\nThe process may take a longer time depending on the\nnumber of transactions for all years available in the database.\nRun this process when there is less load on the database.\n\nAre you sure you want to run this process ?", "Margins ( FIFO )", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        new Dorleno.OtherReports.FIFOMargin { Owner = fullMode }.ShowDialog();
                    }
                }
                else if (header == "Margins ( Standard Cost )")
                {
                    new Dorleno.OtherReports.Margins { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Mailbox")
                { 
                    // Same sales-team check as "Customer Field Visits": the mailbox is opened for
                    // the returned salesperson, and nothing happens when auth is false.
                    var (auth, user, name) = Utility.GetSalesTeamSalesperson();
                    if (auth) { new SalesTeam.SalesMailBox { Salesman = user, SalesmanName = name, Owner = fullMode }.ShowDialog(); }
                }
                else if (header == "Post Transactions")
                {
                    new Dorleno.Miscellaneous.Consumption { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Primary Unit")
                {
                    new TurboFIFO { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Prices")
                {
                    new Dorleno.Goods.GoodsRates { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Pricing Policies")
                {
                    // Pricing policies need the PriceUpdate permission token.
                    if (AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate))
                    {
                        new Dorleno.Miscellaneous.PricingPolicy { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Payables (Customers or Vendors)")
                {
                    // ControlBills serves both directions: IsReceivable false here for payables,
                    // true in the "Receivables (Customers or Vendors)" branch.
                    new Dorleno.OtherReports.ControlBills { IsReceivable = false, Owner = fullMode }.ShowDialog();
                }
                else if (header == "Production Orders")
                {
                    // IsReport is the negation of the Tag test: Tag "E" gives false and opens the
                    // production orders for editing, and any other Tag, null included, gives true.
                    // "Projects" and "Work Orders" below make the same choice by building the
                    // window in two different ways.
                    new Miscellaneous.Production { IsReport = (string)menuItem.Tag != "E", Owner = fullMode }.ShowDialog();
                }
                else if (header == "Projects")
                {
                    if ((string)menuItem.Tag == "E")
                    {
                        new Miscellaneous.Projects { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        new Miscellaneous.Projects { IsReport = true, Owner = fullMode }.ShowDialog();
                    }
                }
                else if (header == "Reorder Level and Variance")
                {
                    new ReorderReport { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Reorder Level")
                {
                    if (Settings.Global.IsAdministrator)
                    {
                        new Dorleno.Goods.ReOrderLevel { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Route Visits")
                { 
                    var (auth, user, name) = Utility.GetSalesTeamSalesperson();
                    if (auth) { new SalesTeam.RouteVisits { Salesman = user, SalesmanName = name, Owner = fullMode }.ShowDialog(); }
                }
                else if (header == "RFID Encoder")
                {
                    new RFIDEncoder { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Receivables (on Bill)") 
                {
                    // Receivables pass a default RPParams. The payables branches below set Type to
                    // "P" on the same class, and the bill-wise and balance-wise windows are shared
                    // between the two directions.
                    var rpp = new RPParams();
                    new Dorleno.FinancialReports.RPBillwise { Params = rpp, Owner = fullMode }.ShowDialog();
                }
                else if (header == "Receivables (on Balance)") 
                {
                    var rpp = new RPParams();
                    new Dorleno.FinancialReports.RPAccountwise { Params = rpp, Owner = fullMode }.ShowDialog();
                }
                else if (header == "Payables (on Bill)") 
                {
                    var rpp = new RPParams { Type = "P" };
                    new Dorleno.FinancialReports.RPBillwise { Params = rpp, Owner = fullMode }.ShowDialog();
                }
                else if (header == "Payables (on Balance)") 
                {
                    var rpp = new RPParams { Type = "P" };
                    new Dorleno.FinancialReports.RPAccountwise { Params = rpp, Owner = fullMode }.ShowDialog();
                }
                else if (header == "Print Ledger (Custom)") 
                { 
                    new PrintLedger { Params = new LedgerParams { Account = 0, AccountName = "" }, Owner = fullMode }.ShowDialog();
                }
                else if (header == "Salesman")
                {
                    // Inside this branch the header is "Salesman", so the test yields Type "S".
                    // The "Route or Area" branch evaluates the same expression and gets "R". Both
                    // open the same SAReport.
                    var salesType = new SAParam { Type = (string)menuItem.Header == "Salesman" ? "S" : "R" };
                    new Dorleno.Salesman.SAReport { Params = salesType, Owner = fullMode }.ShowDialog();
                }
                else if (header == "Route or Area")
                {
                    var salesType = new SAParam { Type = (string)menuItem.Header == "Salesman" ? "S" : "R" };
                    new Dorleno.Salesman.SAReport { Params = salesType, Owner = fullMode }.ShowDialog();
                }
                else if (header == "Special Accounts") 
                { 
                    if (Settings.Global.IsAdministrator) 
                    { 
                        new SpecialAccounts { Owner = fullMode }.ShowDialog(); 
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Settings") 
                { 
                    if (Settings.Global.IsAdministrator)
                    {
                        new SalesTeam.SalesSettings { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Stock Transfer Documents")
                {
                    new Dorleno.OtherReports.TransferDocs { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Serial Numbers")
                {
                    new SerialNumbers { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Salespersons")
                { 
                    var (auth, user, name) = Utility.GetSalesTeamSalesperson();
                    // Here the header is "Salespersons", so IsRex evaluates to false. The
                    // "Regions" branch evaluates the same expression to true and otherwise opens
                    // the same SalesTargets window. A user who is not on the sales team gets a
                    // warning naming Settings.UserName.
                    if (auth) { new SalesTeam.SalesTargets { Salesman = user, SalesmanName = name, IsRex = (string)menuItem.Header == "Regions" ? true : false, Owner = fullMode }.ShowDialog(); }
                    else { AlertBox.MessageBoxEx(Settings.UserName + "\nis not a member of the Sales Team !", "Access Denied", MessageBoxButton.OK, MessageBoxImage.Warning); }
                }
                else if (header == "Salesperson - Leave")
                {
                    var (auth, user, name) = Utility.GetSalesTeamSalesperson();
                    if (auth) { new SalesTeam.Leave { Salesman = user, SalesmanName = name, Owner = fullMode }.ShowDialog(); }
                }
                else if (header == "Sales Organization")
                {
                    // Editing the sales organization is admin-only, while the per-salesperson
                    // windows above depend on sales-team membership instead.
                    if (Settings.Global.IsAdministrator)
                    {
                        new SalesTeam.SMRegions { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Regions") 
                { 
                    var (auth, user, name) = Utility.GetSalesTeamSalesperson();
                    if (auth) {  new SalesTeam.SalesTargets { Salesman = user, SalesmanName = name, IsRex = (string)menuItem.Header == "Regions" ? true : false, Owner = fullMode }.ShowDialog(); }
                    else { AlertBox.MessageBoxEx(Settings.UserName + "\nis not a member of the Sales Team !", "Access Denied", MessageBoxButton.OK, MessageBoxImage.Warning); }
                }
                else if (header == "Skipped Payment Tracking") 
                { 
                    new Dorleno.OtherReports.SkippedBill { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Today - Transactions")
                {
                    new TodayTransactions { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Transactions and GST")
                {
                    new Dorleno.TaxReports.GSTTransactions { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Transactions")
                {
                    // GoodsLedger gets a fresh default IOParams each time it opens.
                    new GoodsLedger { Params = new IOParams(), Owner = fullMode }.ShowDialog();
                }
                else if (header == "Tills")
                {
                    if (Settings.Global.IsAdministrator)
                    {
                        new Miscellaneous.Tills { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Access Denied !", (string)menuItem.Header, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (header == "Taxes and Bulk Update")
                {
                    new GoodsTaxes { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Update Database")
                {
                    // Decides whether the database update may run by comparing
                    // Settings.ProductMajor/ProductMinor with Settings.Major/Minor.
                    var isNewVersion = false;
                    // Traced: ProductMajor 5 against Major 4 passes here. With both majors at 5,
                    // the minor test below passes when ProductMinor is 3 and Minor is 3 or less,
                    // and fails when Minor is 4.
                    if (Settings.ProductMajor > Settings.Major)
                    {
                        isNewVersion = true;
                    }
                    else
                    {
                        // Equal minors count as passing because of the >= here. A lower
                        // ProductMajor fails both tests and falls through to VersionMessage.
                        if (Settings.ProductMajor == Settings.Major &&  Settings.ProductMinor >= Settings.Minor)
                        {
                            isNewVersion = true;
                        }
                    }

                    if (isNewVersion)
                    {
                        // Index rebuilding needs exclusive mode in the same way as deleting a
                        // year: the flag is read from Settings after GetExclusiveMode returns.
                        Utility.GetExclusiveMode((string)menuItem.Header, fullMode);
                        if (Settings.Global.IsExclusive)
                        {
                            new Dorleno.Configuration.RebuildIndexes { Owner = fullMode }.ShowDialog();
                        }
                    }
                    else
                    {
                        Utility.VersionMessage();
                    }
                }
                else if (header == "User Documents")
                { 
                    // Opens the attachment list for the logged-in operator: Settings.Operator is
                    // the entity id, "U" the entity type and Settings.UserName the displayed name.
                    new Communication.Attachments { EId = Settings.Operator, Type = "U", EntityName = Settings.UserName, Owner = fullMode }.ShowDialog();
                }
                else if (header == "View Help") 
                { 
                    new Help.ViewHelp { Params = new HelpParams { Search = "", Type = HelpTopicType.None }, Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "View Opening and Current Stock") 
                { 
                    new Dorleno.Goods.GoodsCBList { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Volume and Breakup") 
                { 
                    new Dorleno.FinancialReports.VolumeSummary { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Vendor Report") 
                { 
                    new Dorleno.OtherReports.Vendors { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Work Orders")
                {
                    if ((string)menuItem.Tag == "E")
                    {
                        new Miscellaneous.WorkOrders { Owner = fullMode }.ShowDialog();
                    }
                    else
                    {
                        new Miscellaneous.WorkOrders { IsReport = true, Owner = fullMode }.ShowDialog();
                    }
                }
                else if (header == "Warehouses")
                {
                    new Dorleno.Goods.Warehouse { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Warehouse Transactions") 
                {
                    new WHTransactions { Owner = fullMode }.ShowDialog(); 
                }
                else if (header == "Restore Data Integrity")
                {
                    // Needs two consents before running. First the user must answer Yes to the
                    // backup warning, then exclusive mode must be granted, and only then is the
                    // Integrity window shown.
                    if (AlertBox.MessageBoxEx("Restore Data Integrity ?" + "\n" + "\n" + "Do NOT run this if your data is still valid and" + "\n" + "execute it as the last option to restore data integrity." + "\n" + "Take enough backups before you proceed." + "\n" + "\n" + "Are you sure you want to proceed ?", (string)menuItem.Header, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Utility.GetExclusiveMode((string)menuItem.Header, fullMode);
                        if (Settings.Global.IsExclusive)
                        {
                            new Dorleno.Configuration.Integrity { Owner = fullMode }.ShowDialog();
                        }
                    }
                }
                else if (header == "Report Generator")
                {
                    new ReportGenerator { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Receipts and Payments")
                {
                    new Dorleno.OtherReports.RecPayFS { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Receivables (Customers or Vendors)")
                {
                    // Receivables counterpart of the "Payables (Customers or Vendors)" branch,
                    // sharing the ControlBills window.
                    new Dorleno.OtherReports.ControlBills { IsReceivable = true, Owner = fullMode }.ShowDialog();
                }
                else if (header == "Update Prices")
                {
                    new PriceUpdates { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Order Status")
                {
                    new OrderStatus { Owner = fullMode }.ShowDialog();
                }
                else if (header == "Change Your Password")
                {
                    new ChangePassword { Owner = fullMode }.ShowDialog();
                }
                
            }
            catch (Exception err)
            {
                // Shows any exception from the chosen command under the title "Error". Execute
                // then returns normally with shutDown unchanged, which is false unless DeleteYear
                // had already closed and set it.
                ExceptionMessage.ShowError(err, "Error");
            }

            // The caller receives true only after a DeleteYear dialog that set ShutDown, and false
            // in every other case.
            return shutDown;
        }

    }
}
