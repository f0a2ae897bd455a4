/*
 * Loads one posted transaction from SQL Server into the shared PrintDataSet.DocumentData, then
 * prints, previews, saves, emails or messages it through a print form the user picks.
 * Window_Loaded sets the mode and calls ReadData, which runs its queries in a fixed order: header,
 * extra info, e-invoice data and finance rows, then one of two paths chosen by document type.
 * Types "REC", "PAY" and "JOU" reuse the finance rows as lines; every other type loads inventory
 * lines with their tax, properties, merging and grouping. Only after a successful read does
 * AddForms fill the form list and enable input. Print_Click and PrintOutputAsync then load the
 * selected form's FORMTEXT and hand the shared data to the graphical, offset, PDF or text
 * printers.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Dorleno.Printing
{
    public partial class PrintDocument : Window
    {
        /// <summary>
        /// Document is the document type id read from the TRANS row and used for every later type
        /// test. Location is the transaction's location id, passed to the bin lookup in the
        /// inventory query. PrintForm starts as the form id stored on the transaction; AddForms may
        /// override it and uses it to choose the preselected form.
        /// </summary>
        public int Document, Location, PrintForm;
        /// <summary>
        /// Set in Window_Loaded only from whether the caller supplied Params.TransSMSEmail. When it
        /// is false, the Email option is hidden and disabled.
        /// </summary>
        public bool IsEmail;
        /// <summary>
        /// Keeps the default text until ReadData reads NUMBER. The PDF paths pass it through
        /// Utility.GetAlphaNum to build the suggested file name.
        /// </summary>
        public string DocNumber = "document";

        /// <summary>
        /// Must be assigned by the caller before the window loads, because Window_Loaded and
        /// ReadData dereference it at once. ID selects the transaction. DefaultAction requests an
        /// automatic print. Printed and SentEmail carry results back to the caller.
        /// </summary>
        public PrintParams Params;
        /// <summary>
        /// Built fresh by BuildAccountsTable on each read. It receives every finance row except
        /// party and bank/cash rows. NumberAccounts then fills its ORDER column.
        /// </summary>
        public DataTable Accounts;
        /// <summary>
        /// Created empty in Window_Loaded and filled by AddForms. It becomes the ItemsSource of the
        /// Forms list, so its indexes match Forms.SelectedIndex.
        /// </summary>
        public List<PrintForm> PrintForms;
        /// <summary>
        /// Line table produced by BuildTable. Each inventory row adds one item row, and helper rows
        /// for native names, descriptions and serials may follow it. NumberRows numbers only the
        /// rows whose INVTRANS is above zero.
        /// </summary>
        public DataTable Data;
        /// <summary>
        /// One dialog is kept for the window's lifetime. The printer, page setup and page range
        /// chosen in Options_MouseDown therefore carry over to later prints and to GetPages.
        /// </summary>
        public PrintDialog printDialog;

        public PDFPrinting pdf;
        /// <summary>
        /// Stays false until ReadData succeeds. Form_Selected and Email_Checked do nothing while it
        /// is false, so selection and check events raised during loading leave the controls alone.
        /// </summary>
        public bool Started;
        /// <summary>
        /// Only the XAML and the shared window settings are applied here. Params must still be set
        /// by the caller before the window is shown.
        /// </summary>
        public PrintDocument()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Runs once when the window loads. It sets the dialog and form list, picks email or print
        /// mode, then starts the data read.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Letting the user choose pages is what makes PageRangeSelection.UserPages possible,
            // and GetPages checks for exactly that.
            printDialog = new PrintDialog() { UserPageRangeEnabled = true };
            PrintForms = new List<PrintForm>();
            // Email mode depends only on the presence of TransSMSEmail; no other parameter is
            // consulted.
            IsEmail = Params.TransSMSEmail != null;
            if (IsEmail)
            {
                Email.IsChecked = true;
                SendCaption.Visibility = SendPanel.Visibility = Visibility.Visible;
                // The underscore makes S the button's access key in WPF.
                PrintButton.Content = "_Send";
            }
            else
            {
                Email.IsEnabled = false;
                Email.Visibility = Visibility.Collapsed;
            }

            // ReadData is async void, so this method returns before any data arrives. InputBorder
            // stays disabled until the read succeeds.
            ReadData();
        }

        /// <summary>
        /// The wait control is made visible and started together, and StopWait reverses both steps.
        /// </summary>
        public void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        public void StopWait()
        {
            Wait.Visibility = Visibility.Collapsed;
            Wait.StopWait();
        }

        /// <summary>
        /// The message used when the TRANS or TRANSINFO query does not return exactly one row for
        /// Params.ID.
        /// </summary>
        public string GetErrorMsg()
        {
            return "Could not read data !" + "\n" + "Document might have been altered or deleted.";
        }

        /// <summary>
        /// The four goods and services totals are later raised with += and no null check. A
        /// nullable decimal that is still null stays null after +=, so these fields must start at
        /// zero before any line is added.
        /// </summary>
        public void SetDefaults()
        {
            PrintField.GetPrintFieldObject("GoodsAmount", PrintDataSet.DocumentData.Fields).DecimalValue = 0;
            PrintField.GetPrintFieldObject("GoodsNet", PrintDataSet.DocumentData.Fields).DecimalValue = 0;
            PrintField.GetPrintFieldObject("ServicesAmount", PrintDataSet.DocumentData.Fields).DecimalValue = 0;
            PrintField.GetPrintFieldObject("ServicesNet", PrintDataSet.DocumentData.Fields).DecimalValue = 0;
        }

        /// <summary>
        /// The read runs in stages on one connection and one SqlCommand whose CommandText is
        /// swapped for each query. A header or info row that is missing, or any other exception,
        /// ends the read with an error and leaves the window unusable except for Cancel. After a
        /// successful read, the form list, copies, preview permission and the optional automatic
        /// print are set up.
        /// </summary>
        public async void ReadData()
        {
            bool Done = false, IsCard = false;
            int WorkOrder = 0;
            // Each run starts from cleared document data and freshly built Data and Accounts
            // tables, so a repeated read does not pile lines on top of old ones.
            StartWait();
            Status.Text = "Reading data. Please wait . . .";
            PrintDataSet.ClearDocumentData();
            Data = BuildTable();
            BuildAccountsTable();
            // Declared outside the try block so the finally block can pass it to CloseConnection
            // whatever step failed.
            SqlConnection Connection = null;
            try
            {
                // Zeroes the running totals before any line adds to them, then adds the common
                // fields that do not depend on this transaction.
                SetDefaults();
                PrintDataSet.ReadCommonFields(PrintDataSet.DocumentData);

                Connection = await ConnectionString.GetConnectionAsync();

                string Query;

                #region TRANS

                // Most names are resolved by ONEX functions in SQL, so the row already holds
                // display strings rather than ids. AMOUNT and PARTYBAL are computed there as well.
                Query = "SELECT DOCUMENT, ONEX.GETDOCUMENT(DOCUMENT) AS DOCUMENTNAME, ONEX.GETLOCATION(LOCATION) AS LOCATIONNAME, ONEX.GETTILLNO(TILL) AS TILLNO, DATE, NUMBER, ONEX.GETDOCNAME(DOCNAME) AS FORMNAME, PRINTFORM, ONEX.GETACCOUNT(ACCOUNT) AS PARTY, ONEX.GETPEOPLE(PEOPLE) AS CASHCUSTOMER, ONEX.GETENTITY('S', SALESMAN) AS SALESMANNAME, ONEX.GETENTITY('R', ROUTE) AS ROUTENAME, ONEX.GETENTITY('C', CARDHOLDER) AS CARDCODE, ONEX.GETENTITY('D', CONSULTANT) AS CONSULTANTNAME, ONEX.GETENTITY('J', JOBWORK) AS JOBWORKNAME, ONEX.GETENTITY('W', WORKORDER) AS WORKORDERNAME, ONEX.GETENTITY('P', PROJECT) AS PROJECTNAME, ONEX.GETENTITY('B', BOM) AS BOMNAME, ONEX.GETENTITY('M', MOVEMENTTYPE) AS MOVEMENTTYPENAME, ONEX.GETENTITY('N', NOTEREASON) AS NOTEREASONNAME, ADVANCE, TAXABLE, TOURIST, EXEMPT, RCM, TIN, ONEX.GETSTATE(STATE) AS STATENAME, ONEX.GETSTATECODE(STATE) AS STATECODE, ONEX.GETCOUNTRY(COUNTRY) AS COUNTRYNAME, ONEX.GETDOCAMOUNT(ID) AS AMOUNT, NAME, SUBDOCUMENT, CREDITPERIOD, LOCATION, RECEIVED, DESCRIPTION, PAYMODE, ONEX.GETPARTYBAL(ACCOUNT, DATE) AS PARTYBAL, WORKORDER, TIMESTAMP, ONEX.GETLOCATION(DLOC) AS SDLNAME FROM ONEX.TRANS WHERE ID = " + Params.ID + ";";
                SqlCommand Command = new(Query, Connection);
                DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Exactly one row must come back. Zero or several rows throw the shared error,
                // which the catch below reports, and Done stays false.
                if (T.Rows.Count == 1)
                {
                    DataRow Row = T.Rows[0];
                    Document = (int)Row["DOCUMENT"];
                    PrintField.GetPrintFieldObject("Id", PrintDataSet.DocumentData.Fields).IntegerValue = Params.ID;
                    PrintField.GetPrintFieldObject("Document", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["DOCUMENTNAME"];
                    PrintField.GetPrintFieldObject("Location", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["LOCATIONNAME"];
                    PrintField.GetPrintFieldObject("SDLocation", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SDLNAME"];
                    PrintField.GetPrintFieldObject("Till", PrintDataSet.DocumentData.Fields).IntegerValue = (int)Row["TILLNO"];
                    PrintField.GetPrintFieldObject("Date", PrintDataSet.DocumentData.Fields).DateValue = (DateTime)Row["DATE"];
                    PrintField.GetPrintFieldObject("Number", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["NUMBER"];
                    // The raw number is kept apart from the print field so the PDF paths can build
                    // a file name from it.
                    DocNumber = (string)Row["NUMBER"];
                    PrintField.GetPrintFieldObject("LocalNumber", PrintDataSet.DocumentData.Fields).StringValue = Utility.GetLocalNumber((string)Row["NUMBER"]);
                    PrintField.GetPrintFieldObject("FormName", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["FORMNAME"];
                    // The form stored on the transaction becomes the default choice in AddForms.
                    PrintForm = (int)Row["PRINTFORM"];
                    PrintField.GetPrintFieldObject("Party", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["PARTY"];
                    PrintField.GetPrintFieldObject("CustomerCash", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["CASHCUSTOMER"];
                    // The name falls back in order: NAME if non-empty, else the cash customer,
                    // else the party account. For example, an empty NAME with CASHCUSTOMER
                    // "Walk-in" prints "Walk-in".
                    PrintField.GetPrintFieldObject("CustomerName", PrintDataSet.DocumentData.Fields).StringValue = !string.IsNullOrEmpty((string)Row["NAME"]) ? (string)Row["NAME"] : !string.IsNullOrEmpty((string)Row["CASHCUSTOMER"]) ? (string)Row["CASHCUSTOMER"] : (string)Row["PARTY"];
                    PrintField.GetPrintFieldObject("Salesman", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SALESMANNAME"];
                    PrintField.GetPrintFieldObject("Route", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["ROUTENAME"];
                    PrintField.GetPrintFieldObject("PointsCard", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["CARDCODE"];
                    // IsCard decides later whether POINTS is read from TRANSINFO.
                    if (!string.IsNullOrEmpty((string)Row["CARDCODE"]))
                        IsCard = true;
                    PrintField.GetPrintFieldObject("Consultant", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["CONSULTANTNAME"];
                    PrintField.GetPrintFieldObject("JobWork", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["JOBWORKNAME"];
                    PrintField.GetPrintFieldObject("WorkOrder", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["WORKORDERNAME"];
                    PrintField.GetPrintFieldObject("Project", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["PROJECTNAME"];
                    PrintField.GetPrintFieldObject("BOM", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["BOMNAME"];
                    PrintField.GetPrintFieldObject("Movement", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["MOVEMENTTYPENAME"];
                    PrintField.GetPrintFieldObject("Reason", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["NOTEREASONNAME"];
                    PrintField.GetPrintFieldObject("RCM", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["RCM"];
                    PrintField.GetPrintFieldObject("TIN", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["TIN"];
                    PrintField.GetPrintFieldObject("State", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["STATENAME"];
                    PrintField.GetPrintFieldObject("StateCode", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["STATECODE"];
                    PrintField.GetPrintFieldObject("Country", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["COUNTRYNAME"];
                    PrintField.GetPrintFieldObject("Amount", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)Row["AMOUNT"];
                    PrintField.GetPrintFieldObject("AmountInWords", PrintDataSet.DocumentData.Fields).StringValue = AmountString.AmountInString((decimal)Row["AMOUNT"]);
                    PrintField.GetPrintFieldObject("Name", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["NAME"];
                    PrintField.GetPrintFieldObject("Message", PrintDataSet.DocumentData.Fields).StringValue = SubDocument.GetSubDocument((int)Row["SUBDOCUMENT"]).Message;
                    PrintField.GetPrintFieldObject("CreditPeriod", PrintDataSet.DocumentData.Fields).IntegerValue = (int)Row["CREDITPERIOD"];

                    // Needed by the GETBIN call in the inventory query further down.
                    Location = (int)Row["LOCATION"];

                    PrintField.GetPrintFieldObject("Description", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["DESCRIPTION"];
                    PrintField.GetPrintFieldObject("PayMode", PrintDataSet.DocumentData.Fields).StringValue = PaymentMode.GetPaymentMode((int)Row["PAYMODE"]);

                    // GETPARTYBAL gives the balance including this document, which is shown as
                    // BalanceAfter. BalanceBefore backs this document out: AMOUNT is added when
                    // the document's MainSide is "C" and subtracted otherwise. With a balance of
                    // 1500 and an amount of 200, that gives 1700 for "C" and 1300 for any other
                    // side.
                    decimal PartyBalance = (decimal)Row["PARTYBAL"];
                    PrintField.GetPrintFieldObject("BalanceAfter", PrintDataSet.DocumentData.Fields).DecimalValue = PartyBalance;
                    if (Dorleno.Document.GetDocument(Document).MainSide == "C")
                        PartyBalance += (decimal)Row["AMOUNT"];
                    else
                        PartyBalance -= (decimal)Row["AMOUNT"];
                    PrintField.GetPrintFieldObject("BalanceBefore", PrintDataSet.DocumentData.Fields).DecimalValue = PartyBalance;
                    // Received and Balance are set only when something was received. Balance is
                    // received minus amount, so 500 received against 430 gives 70.
                    if ((decimal)Row["RECEIVED"] > 0)
                    {
                        PrintField.GetPrintFieldObject("Received", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)Row["RECEIVED"];
                        PrintField.GetPrintFieldObject("Balance", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)Row["RECEIVED"] - (decimal)Row["AMOUNT"];
                    }
                    // Kept for the work-order property merge that runs after the line data is
                    // built.
                    WorkOrder = (int)Row["WORKORDER"];

                    // The preparation date follows the global date format, while the time always
                    // uses 24-hour HH:mm:ss.
                    PrintField.GetPrintFieldObject("PrepDate", PrintDataSet.DocumentData.Fields).StringValue = ((DateTime)Row["TIMESTAMP"]).ToString(Settings.Global.DateFormatString);
                    PrintField.GetPrintFieldObject("PrepTime", PrintDataSet.DocumentData.Fields).StringValue = ((DateTime)Row["TIMESTAMP"]).ToString("HH:mm:ss");
                }
                else
                {
                    throw new DorlenoException(GetErrorMsg());
                }

                // The same Command object is reused by changing its CommandText. TRANSINFO is read
                // with T.* plus display names for the transporter, user, state and ship-to
                // country.
                Query = "SELECT T.*, ONEX.GETTRANSPORTER(TRANSPORTER) AS TRANSPORTERNAME, ONEX.GETUSERNAME(ONEX.GETOPERATOR(CSESSION)) AS USERNAME, ONEX.GETSTATE(SHIPSTATE) AS SHIPTOSTATENAME, ONEX.GETCOUNTRY(SHIPCOUNTRY) AS SHIPCOUNTRYNAME FROM ONEX.TRANSINFO AS T WHERE TRANS = " + Params.ID + ";";
                Command.CommandText = Query;
                T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // As with TRANS, anything other than one row throws the shared error.
                if (T.Rows.Count == 1)
                {
                    DataRow Row = T.Rows[0];
                    PrintField.GetPrintFieldObject("Transporter", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["TRANSPORTERNAME"];
                    PrintField.GetPrintFieldObject("UserName", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["USERNAME"];
                    // The date fields are assigned only when the column is not DBNull, so a
                    // missing date leaves the field as it was.
                    if (Row["REFDATE"] != DBNull.Value)
                        PrintField.GetPrintFieldObject("ReferenceDate", PrintDataSet.DocumentData.Fields).DateValue = (DateTime)Row["REFDATE"];
                    PrintField.GetPrintFieldObject("ReferenceNumber", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["REFNUMBER"];
                    if (Row["ORDDATE"] != DBNull.Value)
                        PrintField.GetPrintFieldObject("OrderDate", PrintDataSet.DocumentData.Fields).DateValue = (DateTime)Row["ORDDATE"];
                    PrintField.GetPrintFieldObject("OrderNumber", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["ORDNUMBER"];
                    PrintField.GetPrintFieldObject("Cheque", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["CHEQUE"];
                    PrintField.GetPrintFieldObject("BankDetails", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["BANK"];
                    // POINTS is read only when the header had a non-empty card code.
                    if (IsCard)
                        PrintField.GetPrintFieldObject("Points", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)Row["POINTS"];
                    PrintField.GetPrintFieldObject("Address1", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["ADDRESSA"];
                    PrintField.GetPrintFieldObject("Address2", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["ADDRESSB"];
                    PrintField.GetPrintFieldObject("City", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["CITY"];
                    // The State set from the header stays unless TRANSINFO has a non-empty
                    // STATENAME, which then replaces it.
                    if (!string.IsNullOrEmpty((string)Row["STATENAME"]))
                        PrintField.GetPrintFieldObject("State", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["STATENAME"];
                    PrintField.GetPrintFieldObject("Pin", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["PIN"];
                    PrintField.GetPrintFieldObject("PAN", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["PAN"];
                    PrintField.GetPrintFieldObject("EFT", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["PAYID"];
                    PrintField.GetPrintFieldObject("Phone", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["PHONE"];
                    // DELIVERY yields both a date field and a zero-padded hour and minute string,
                    // so 9:05 becomes "09:05".
                    if (Row["DELIVERY"] != DBNull.Value)
                    {
                        DateTime DTime = (DateTime)Row["DELIVERY"];
                        PrintField.GetPrintFieldObject("DeliveryDate", PrintDataSet.DocumentData.Fields).DateValue = DTime;
                        PrintField.GetPrintFieldObject("DeliveryTime", PrintDataSet.DocumentData.Fields).StringValue = DTime.Hour.ToString().PadLeft(2, '0') + ":" + DTime.Minute.ToString().PadLeft(2, '0');
                    }
                    PrintField.GetPrintFieldObject("ShipToName", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SHIPNAME"];
                    PrintField.GetPrintFieldObject("ShipToAddress1", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SHIPADDRESSA"];
                    PrintField.GetPrintFieldObject("ShipToAddress2", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SHIPADDRESSB"];
                    PrintField.GetPrintFieldObject("ShipToCity", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SHIPCITY"];
                    // ShipToState is first taken from the name that GETSTATE resolves, then
                    // replaced by the row's own SHIPSTATENAME column when that is non-empty.
                    PrintField.GetPrintFieldObject("ShipToState", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SHIPTOSTATENAME"];
                    if (!string.IsNullOrEmpty((string)Row["SHIPSTATENAME"]))
                        PrintField.GetPrintFieldObject("ShipToState", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SHIPSTATENAME"];
                    PrintField.GetPrintFieldObject("ShipToCountry", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SHIPCOUNTRYNAME"];
                    PrintField.GetPrintFieldObject("ShipToPin", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SHIPPIN"];
                    PrintField.GetPrintFieldObject("ShipToPhone", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["SHIPPHONE"];
                    PrintField.GetPrintFieldObject("Vehicle", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["VEHICLE"];
                    PrintField.GetPrintFieldObject("TransporterDocument", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["TRANSDOC"];
                    if (Row["TRANSDATE"] != DBNull.Value)
                        PrintField.GetPrintFieldObject("TransporterDate", PrintDataSet.DocumentData.Fields).DateValue = (DateTime)Row["TRANSDATE"];
                    PrintField.GetPrintFieldObject("PaymentTerm", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["PAYMENTTERM"];
                    PrintField.GetPrintFieldObject("Narration", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["NARRATION"];
                    PrintField.GetPrintFieldObject("LicenceA", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["LICENCEA"];
                    PrintField.GetPrintFieldObject("LicenceB", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["LICENCEB"];

                    // Property values are reset before this transaction's PROPERTIES are applied,
                    // so values left from an earlier read do not leak through. The later merges
                    // call SetValues with false instead of true.
                    PropertyListItem.ResetValues();
                    if (Row["PROPERTIES"] != DBNull.Value)
                        PropertyListItem.SetValues((string)Row["PROPERTIES"], true);
                }
                else
                {
                    throw new DorlenoException(GetErrorMsg());
                }

                // TRANSCOMM is optional. With no row, IRN, AckNo, SignedQRCode and EwbNo are
                // simply left unset, unlike the two earlier queries, which throw.
                Query = "SELECT * FROM ONEX.TRANSCOMM WHERE TRANS = " + Params.ID + ";";
                Command.CommandText = Query;
                T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                if (T.Rows.Count == 1)
                {
                    DataRow Row = T.Rows[0];
                    PrintField.GetPrintFieldObject("IRN", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["IRN"];
                    PrintField.GetPrintFieldObject("AckNo", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["ACKNO"];
                    PrintField.GetPrintFieldObject("SignedQRCode", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["QRCODE"];
                    PrintField.GetPrintFieldObject("EwbNo", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["EWBNO"];
                }

                // The inner join to ACCOUNT supplies the name, code and cash flag of each finance
                // row.
                Query = "SELECT A.NAME AS ACCOUNTNAME, A.CODE AS ACCOUNTCODE, A.CASH, F.TYPE, F.ACCOUNT, F.DEBIT, F.CREDIT, F.NARRATION FROM ONEX.FINTRANS AS F INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID WHERE F.TRANS = " + Params.ID + ";";
                Command.CommandText = Query;
                T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                decimal TDebit = 0;
                decimal TCredit = 0;
                // Every finance row counts toward the debit and credit totals. Party rows go no
                // further. A bank/cash row only sets CashBankName and CashBankAmount, so with
                // several such rows the last one wins. A round-off row sets RoundOffAmount and is
                // still added to Accounts, like every remaining type.
                foreach (DataRow Row in T.Rows)
                {
                    if ((string)Row["TYPE"] != FinanceObject.GetRowType(FinanceRowType.Party))
                    {
                        if ((string)Row["TYPE"] == FinanceObject.GetRowType(FinanceRowType.BankCash))
                        {
                            PrintField.GetPrintFieldObject("CashBankName", PrintDataSet.DocumentData.Fields).StringValue = (string)Row["ACCOUNTNAME"];
                            // Adding DEBIT and CREDIT gives the row's amount whichever side holds
                            // it, so debit 0 with credit 250 gives 250.
                            PrintField.GetPrintFieldObject("CashBankAmount", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)Row["DEBIT"] + (decimal)Row["CREDIT"];
                        }
                        else
                        {
                            if ((string)Row["TYPE"] == FinanceObject.GetRowType(FinanceRowType.RoundOff))
                            {
                                PrintField.GetPrintFieldObject("RoundOffAmount", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)Row["DEBIT"] + (decimal)Row["CREDIT"];
                            }

                            DataRow AccountsRow = Accounts.NewRow();
                            AccountsRow["TYPE"] = (string)Row["TYPE"];
                            AccountsRow["ACCOUNT"] = (int)Row["ACCOUNT"];
                            AccountsRow["ACCOUNTNAME"] = (string)Row["ACCOUNTNAME"];
                            AccountsRow["ACCOUNTCODE"] = (string)Row["ACCOUNTCODE"];
                            AccountsRow["DEBIT"] = (decimal)Row["DEBIT"];
                            AccountsRow["CREDIT"] = (decimal)Row["CREDIT"];
                            AccountsRow["AMOUNT"] = (decimal)Row["DEBIT"] + (decimal)Row["CREDIT"];
                            AccountsRow["MEMO"] = (string)Row["NARRATION"];
                            // ORDER starts empty so the fourth pass of NumberAccounts can tell
                            // which rows it has not numbered yet.
                            AccountsRow["ORDER"] = "";
                            Accounts.Rows.Add(AccountsRow);
                        }
                    }

                    // The totals include party and bank/cash rows as well, not just the rows
                    // copied into Accounts.
                    TDebit += (decimal)Row["DEBIT"];
                    TCredit += (decimal)Row["CREDIT"];
                }
                // NumberAccounts needs the full Accounts table, so it runs only after the loop.
                NumberAccounts();
                PrintDataSet.DocumentData.Accounts = Accounts;
                PrintField.GetPrintFieldObject("DebitTotal", PrintDataSet.DocumentData.Fields).DecimalValue = TDebit;
                PrintField.GetPrintFieldObject("CreditTotal", PrintDataSet.DocumentData.Fields).DecimalValue = TCredit;

                #endregion

                #region INVTRANS

                // For these three types the Accounts table itself becomes the printed lines, and
                // NumberRows("F") numbers every row by position. Data stays empty, and none of the
                // inventory steps below run.
                if (Dorleno.Document.GetDocument(Document).DType == "REC" || Dorleno.Document.GetDocument(Document).DType == "PAY" || Dorleno.Document.GetDocument(Document).DType == "JOU")
                {
                    PrintDataSet.DocumentData.Lines = Accounts;
                    NumberRows("F");
                }
                else
                {
                    // QTotal adds up only goods lines, where GS is "G", and uses the quantity
                    // after unit conversion.
                    decimal QTotal = 0;
                    // Lines come back in SNO order, so the printout keeps entry order. The inner
                    // join to BATCH keeps only inventory rows that have a matching batch.
                    Query = "SELECT ONEX.GETGOODSNAME(I.GOODS) AS GOODSNAME, ONEX.GETGOODSCODE(I.GOODS) AS GOODSCODE, ONEX.GETDISPLAYGOODSGROUP(I.GOODS) AS DISPLAYGROUP, ONEX.GETGOODSHSNCODE(I.GOODS) AS HSNCODE, ONEX.GETGOODSUNITNAME(I.GOODS, I.DIVISION) AS UNITNAME, ONEX.GETGOODSMAINTAX(I.MAINTAX) AS TAXPERCENT, ONEX.GETATTRIBUTENAME(I.FIRSTAT) AS ATTRIBUTEA, ONEX.GETATTRIBUTENAME(I.SECONDAT) AS ATTRIBUTEB, ONEX.GETGOODSUNITNAME(I.GOODS, 'Y') AS DIVISIONNAME, ONEX.GETGOODSSHORTCOMPANY(I.GOODS) AS COMPANY, ONEX.GETBIN(I.GOODS, " + Location + ") AS BIN, ONEX.GETGOODSGS(I.GOODS) AS GS, ONEX.GETPARTNUMBER(I.GOODS) AS PARTNUMBER, ONEX.GETGOODSCATEGORY(I.GOODS) AS CATEGORY, I.*, B.NAME AS BATCHNAME, B.MANDATE, B.EXPDATE, B.CONVERSION, ONEX.GETNOTE(I.ID) AS ITEMDESCRIPTION, ONEX.GETUNAME(I.GOODS) AS NATIVE, ONEX.GOODSBRAND(I.GOODS) AS BRAND, ONEX.GOODSIMAGE(I.GOODS) AS PICTURE FROM ONEX.INVTRANS AS I INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID WHERE I.TRANS = " + Params.ID + " ORDER BY I.SNO;";
                    Command.CommandText = Query;
                    T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    foreach (DataRow I in T.Rows)
                    {
                        // Each inventory row becomes one item row in Data. Any native-name,
                        // description or serial rows are added right after it.
                        DataRow Row = Data.NewRow();

                        #region ASSIGN_INVTRANS

                        // These columns get zero or empty values before the real ones, so rows
                        // never hold DBNull there, even for lines whose posting flags skip later
                        // steps.
                        Row["INVTRANS"] = 0;
                        Row["GOODS"] = 0;
                        Row["MAINTAX"] = 0;
                        Row["TAXABLE"] = 0;
                        Row["NETRATE"] = 0;
                        Row["SERIALA"] = "";
                        Row["SERIALB"] = "";
                        Row["SERIALC"] = "";
                        Row["SERIALD"] = "";
                        Row["SERIALE"] = "";
                        Row["SERIALF"] = "";
                        Row["SERIALG"] = "";
                        Row["SERIALH"] = "";
                        Row["SERIALI"] = "";
                        Row["SERIALJ"] = "";

                        Row["INVTRANS"] = (int)I["ID"];
                        Row["GOODS"] = (int)I["GOODS"];
                        Row["NAME"] = (string)I["GOODSNAME"];
                        Row["CODE"] = (string)I["GOODSCODE"];
                        Row["BRAND"] = (string)I["BRAND"];
                        Row["PICTURE"] = (string)I["PICTURE"];
                        Row["GS"] = (string)I["GS"];
                        Row["PARTNUMBER"] = (string)I["PARTNUMBER"];
                        Row["NATIVE"] = (string)I["NATIVE"];
                        Row["CATEGORY"] = (string)I["CATEGORY"];
                        Row["GROUP"] = (string)I["DISPLAYGROUP"];
                        Row["HSN"] = (string)I["HSNCODE"];
                        Row["UNIT"] = (string)I["UNITNAME"];
                        // The batch's CONVERSION drives every unit conversion below. A value of
                        // zero or less means no conversion is applied.
                        decimal CNT = (decimal)I["CONVERSION"];
                        Row["TAX"] = (string)I["TAXPERCENT"];
                        Row["TAXED"] = I["TAXED"];
                        // When DIVISION is not "Y" and CNT is positive, the stored quantity is
                        // kept in the DIVISION column and divided by CNT. For example, 24 with CNT
                        // 12 prints QUANTITY 2 and DIVISION 24. When DIVISION is "Y", the quantity
                        // is left as it is.
                        bool IsDivision = (string)I["DIVISION"] == "Y" ? true : false;
                        decimal Quantity = (decimal)I["QUANTITY"];
                        if (!IsDivision)
                        {
                            if (CNT > 0)
                            {
                                Row["DIVISION"] = Quantity;
                                Row["DIVISIONNAME"] = (string)I["DIVISIONNAME"];
                                Quantity = Quantity / CNT;
                                Row["CONVERSION"] = CNT;
                            }
                        }

                        if ((string)Row["GS"] == "G")
                            QTotal += Quantity;

                        Row["QUANTITY"] = Quantity;

                        decimal Amount = (decimal)I["AMOUNT"];

                        // Rates, the amount, cost figures and margins are filled only when
                        // AMDPOSTED is "Y". Otherwise AMOUNT stays DBNull, and the GSTVal step
                        // treats it as zero.
                        if ((string)I["AMDPOSTED"] == "Y")
                        {
                            if (Quantity > 0)
                            {
                                // Rates are per converted quantity, which Quantity > 0 keeps away
                                // from division by zero. With an amount of 1000, DPOSTED of 100
                                // and a quantity of 4, RATE is 250 and RATEAD is 225, each rounded
                                // to RateRoundOff.
                                Row["RATE"] = Rounding.GetRounded(Amount / Quantity, Settings.Global.RateRoundOff);
                                Row["RATEAD"] = Rounding.GetRounded((Amount - (decimal)I["DPOSTED"]) / Quantity, Settings.Global.RateRoundOff);
                                // RATEIT, the applied rate, is set only for tax-included lines
                                // whose APPLIEDRATE is positive.
                                if ((string)I["TAXINCLUDED"] == "Y" && (decimal)I["APPLIEDRATE"] > 0)
                                    Row["RATEIT"] = I["APPLIEDRATE"];
                                Row["NETRATE"] = Rounding.GetRounded((decimal)I["NET"] / Quantity, Settings.Global.RateRoundOff);
                            }
                            Row["AMOUNT"] = Amount;
                            // AmountTotal begins null, so the first line assigns it and later
                            // lines add to it. Adding to null would leave it null.
                            PrintField BAmount = PrintField.GetPrintFieldObject("AmountTotal", PrintDataSet.DocumentData.Fields);
                            if (BAmount.DecimalValue == null)
                                BAmount.DecimalValue = Amount;
                            else
                                BAmount.DecimalValue += Amount;

                            // The U columns keep the stored unit values. MRP is divided by CNT
                            // only for DIVISION "Y" lines, so an MRP of 120 with CNT 12 prints 10.
                            decimal MRP = (decimal)I["MRP"];
                            Row["MRPU"] = MRP;
                            Row["COSTRATEU"] = (decimal)I["COSTRATE"];
                            Row["OLDCOSTRATEU"] = (decimal)I["OLDCOSTRATE"];
                            Row["SRATEU"] = (decimal)I["SRATE"];
                            if (IsDivision && CNT > 0)
                                MRP = Rounding.GetRounded(MRP / CNT, Settings.Global.RateRoundOff);
                            Row["MRP"] = MRP;
                            // The margin percentages divide by COSTRATE, so they are computed only
                            // when it is positive. The OLDCOSTRATE percentage is likewise computed
                            // only when OLDCOSTRATE is positive.
                            if ((decimal)I["COSTRATE"] > 0)
                            {
                                // For example, SRATE 110 and COSTRATE 100 give SALECOST 10 and
                                // SALECOSTP 10.
                                Row["SALECOST"] = (decimal)I["SRATE"] - (decimal)I["COSTRATE"];
                                Row["SALECOSTP"] = (decimal)Row["SALECOST"] * 100 / (decimal)I["COSTRATE"];
                                Row["MRPCOST"] = (decimal)I["MRP"] - (decimal)I["COSTRATE"];
                                Row["MRPCOSTP"] = (decimal)Row["MRPCOST"] * 100 / (decimal)I["COSTRATE"];
                                Row["MRPPCOST"] = (decimal)I["MRP"] - (decimal)I["OLDCOSTRATE"];
                                if ((decimal)I["OLDCOSTRATE"] > 0)
                                    Row["MRPPCOSTP"] = (decimal)Row["MRPPCOST"] * 100 / (decimal)I["OLDCOSTRATE"];
                            }
                            // P_COST is the amount less the posted discount. P_SALES is the stored
                            // quantity over CNT (or over 1) times SRATE. With quantity 24, CNT 12,
                            // SRATE 60, amount 100 and DPOSTED 0, sales are 120 and the margin is
                            // 20.
                            Row["P_COST"] = (decimal)I["AMOUNT"] - (decimal)I["DPOSTED"];
                            Row["P_SALES"] = (decimal)I["QUANTITY"] / (CNT > 0 ? CNT : 1) * (decimal)I["SRATE"];
                            Row["P_MARGIN"] = (decimal)Row["P_SALES"] - (decimal)Row["P_COST"];
                        }

                        // MAINTAX is copied only for taxed lines. Untaxed lines keep the default
                        // 0, which the taxable split below reads as non-taxable.
                        if ((string)I["TAXED"] == "Y")
                        {
                            Row["MAINTAX"] = I["MAINTAX"];
                        }
                        // When amounts or tax are posted, a line's TAXABLE goes to TaxableTotal if
                        // MAINTAX is positive and to NonTaxableTotal otherwise. The row's own
                        // TAXABLE column is set only in the first case.
                        if ((string)I["AMDPOSTED"] == "Y" || (string)I["TAXPOSTED"] == "Y")
                        {
                            if ((int)I["MAINTAX"] > 0)
                            {
                                Row["TAXABLE"] = I["TAXABLE"];
                                if (PrintField.GetPrintFieldObject("TaxableTotal", PrintDataSet.DocumentData.Fields).DecimalValue == null)
                                    PrintField.GetPrintFieldObject("TaxableTotal", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)I["TAXABLE"];
                                else
                                    PrintField.GetPrintFieldObject("TaxableTotal", PrintDataSet.DocumentData.Fields).DecimalValue += (decimal)I["TAXABLE"];
                            }
                            else
                            {
                                if (PrintField.GetPrintFieldObject("NonTaxableTotal", PrintDataSet.DocumentData.Fields).DecimalValue == null)
                                    PrintField.GetPrintFieldObject("NonTaxableTotal", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)I["TAXABLE"];
                                else
                                    PrintField.GetPrintFieldObject("NonTaxableTotal", PrintDataSet.DocumentData.Fields).DecimalValue += (decimal)I["TAXABLE"];
                            }
                        }

                        Row["FREE"] = (string)I["FREE"];
                        // Only non-free lines, where FREE is "N", fill IOAMOUNT, IORATE and
                        // IOTotal. IORATE uses the converted quantity and is skipped when that
                        // quantity is zero.
                        if ((string)I["FREE"] == "N")
                        {
                            Row["IOAMOUNT"] = Amount;
                            if (Quantity > 0)
                                Row["IORATE"] = Rounding.GetRounded(Amount / Quantity, Settings.Global.RateRoundOff);
                            if (PrintField.GetPrintFieldObject("IOTotal", PrintDataSet.DocumentData.Fields).DecimalValue == null)
                                PrintField.GetPrintFieldObject("IOTotal", PrintDataSet.DocumentData.Fields).DecimalValue = Amount;
                            else
                                PrintField.GetPrintFieldObject("IOTotal", PrintDataSet.DocumentData.Fields).DecimalValue += Amount;
                        }

                        // The batch column stays empty for the default batch, so only real batch
                        // names print.
                        if ((string)I["BATCHNAME"] != GlobalStrings.DefaultBatch)
                            Row["BATCH"] = (string)I["BATCHNAME"];
                        if (I["MANDATE"] != DBNull.Value)
                            Row["MANDATE"] = (DateTime)I["MANDATE"];
                        if (I["EXPDATE"] != DBNull.Value)
                            Row["EXPDATE"] = (DateTime)I["EXPDATE"];
                        // Three discount totals build up here. The DISCOUNT column holds DPOSTED,
                        // and the goods and services totals below subtract it.
                        Row["NDISCOUNT"] = (decimal)I["NDISCOUNT"];
                        if (PrintField.GetPrintFieldObject("NDiscountTotal", PrintDataSet.DocumentData.Fields).DecimalValue == null)
                            PrintField.GetPrintFieldObject("NDiscountTotal", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)I["NDISCOUNT"];
                        else
                            PrintField.GetPrintFieldObject("NDiscountTotal", PrintDataSet.DocumentData.Fields).DecimalValue += (decimal)I["NDISCOUNT"];

                        Row["ADISCOUNT"] = (decimal)I["ADISCOUNT"];
                        if (PrintField.GetPrintFieldObject("ADiscountTotal", PrintDataSet.DocumentData.Fields).DecimalValue == null)
                            PrintField.GetPrintFieldObject("ADiscountTotal", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)I["ADISCOUNT"];
                        else
                            PrintField.GetPrintFieldObject("ADiscountTotal", PrintDataSet.DocumentData.Fields).DecimalValue += (decimal)I["ADISCOUNT"];

                        Row["DISCOUNT"] = (decimal)I["DPOSTED"];
                        if (PrintField.GetPrintFieldObject("DiscountTotal", PrintDataSet.DocumentData.Fields).DecimalValue == null)
                            PrintField.GetPrintFieldObject("DiscountTotal", PrintDataSet.DocumentData.Fields).DecimalValue = (decimal)I["DPOSTED"];
                        else
                            PrintField.GetPrintFieldObject("DiscountTotal", PrintDataSet.DocumentData.Fields).DecimalValue += (decimal)I["DPOSTED"];

                        Row["NET"] = (decimal)I["NET"];

                        // PACKING joins the alternate quantity with no decimals and the units with
                        // three, so 3 and 2.5 give "3 : 2.500". The text is empty when both are
                        // zero.
                        if ((decimal)I["ALTQUANTITY"] > 0 || (decimal)I["UNITS"] > 0)
                            Row["PACKING"] = ((decimal)I["ALTQUANTITY"]).ToString("F0") + " : " + ((decimal)I["UNITS"]).ToString("F3");
                        else
                            Row["PACKING"] = "";

                        Row["ATTRIBUTEA"] = (string)I["ATTRIBUTEA"];
                        Row["ATTRIBUTEB"] = (string)I["ATTRIBUTEB"];

                        Row["COMPANY"] = (string)I["COMPANY"];
                        Row["BIN"] = (string)I["BIN"];
                        Row["SCHEME"] = (string)I["SCHEME"];
                        Row["MEMO"] = (string)I["NARRATION"];

                        // INMRP is MRP times the stored quantity, divided by CNT when positive, so
                        // MRP 10, quantity 24 and CNT 12 give 20. MRPNET is INMRP minus NET. Both
                        // totals are set to zero before the first addition.
                        if ((string)I["AMDPOSTED"] == "Y" && (decimal)I["MRP"] > 0 && (decimal)I["QUANTITY"] > 0)
                        {
                            Row["INMRP"] = (decimal)I["MRP"] * (decimal)I["QUANTITY"];
                            if (CNT > 0)
                                Row["INMRP"] = Rounding.GetRounded((decimal)Row["INMRP"] / CNT, Settings.Global.RateRoundOff);
                            if (PrintField.GetPrintFieldObject("MRPTotal", PrintDataSet.DocumentData.Fields).DecimalValue == null)
                                PrintField.GetPrintFieldObject("MRPTotal", PrintDataSet.DocumentData.Fields).DecimalValue = 0;
                            PrintField.GetPrintFieldObject("MRPTotal", PrintDataSet.DocumentData.Fields).DecimalValue += (decimal)Row["INMRP"];

                            Row["MRPNET"] = (decimal)Row["INMRP"] - (decimal)I["NET"];
                            if (PrintField.GetPrintFieldObject("MRPNet", PrintDataSet.DocumentData.Fields).DecimalValue == null)
                                PrintField.GetPrintFieldObject("MRPNet", PrintDataSet.DocumentData.Fields).DecimalValue = 0;
                            PrintField.GetPrintFieldObject("MRPNet", PrintDataSet.DocumentData.Fields).DecimalValue += (decimal)Row["MRPNET"];
                        }

                        #endregion

                        // The row is added before GSTVal is worked out, and GSTVal treats an
                        // AMOUNT still DBNull as zero.
                        Data.Rows.Add(Row);

                        decimal CoreAmount = Row["AMOUNT"] != DBNull.Value ? (decimal)Row["AMOUNT"] : 0;
                        // GSTVal is the line amount less the posted discount. It goes to the goods
                        // totals when GS is "G" and to the services totals otherwise, together
                        // with NET.
                        decimal GSTVal = CoreAmount - (decimal)Row["DISCOUNT"];
                        if ((string)Row["GS"] == "G")
                        {
                            PrintField.GetPrintFieldObject("GoodsAmount", PrintDataSet.DocumentData.Fields).DecimalValue += GSTVal;
                            PrintField.GetPrintFieldObject("GoodsNet", PrintDataSet.DocumentData.Fields).DecimalValue += (decimal)Row["NET"];
                        }
                        else
                        {
                            PrintField.GetPrintFieldObject("ServicesAmount", PrintDataSet.DocumentData.Fields).DecimalValue += GSTVal;
                            PrintField.GetPrintFieldObject("ServicesNet", PrintDataSet.DocumentData.Fields).DecimalValue += (decimal)Row["NET"];
                        }

                        // Helper rows follow the item row in a fixed order: the native name first,
                        // then description lines, then serial rows.
                        PrintNative((string)Row["NATIVE"]);
                        // The shared Command is passed in so the serial query runs on the open
                        // connection. Its CommandText is replaced there, which is safe because
                        // every later query sets its own.
                        await GetItemDescription((string)I["ITEMDESCRIPTION"], (int)I["ID"], Command);
                    }
                    PrintField.GetPrintFieldObject("QTotal", PrintDataSet.DocumentData.Fields).DecimalValue = QTotal;
                    // Item properties are read once, for the first inventory row's ID only, with a
                    // synchronous ExecuteScalar on the same connection.
                    if (Settings.PropMerge && T.Rows.Count > 0)
                    {
                        Command.CommandText = "SELECT ONEX.GETITEMPROPERTIES(" + (int)T.Rows[0]["ID"] + ");";
                        object O = Command.ExecuteScalar();
                        if (O != DBNull.Value)
                            PropertyListItem.SetValues((string)O, false);
                    }

                    // GSTTRANS holds one row per tax type per inventory line.
                    Query = "SELECT * FROM ONEX.GSTTRANS WHERE TRANS = " + Params.ID + ";";
                    Command.CommandText = Query;
                    T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Cess may be null when the tax system has no state cess. In that case
                    // every tax goes into GSTTOTAL and the GSTTotal field.
                    TaxType Cess = TaxType.GetGstTaxType(GstType.StateCess);
                    // Each tax row is matched to its item row by INVTRANS. Tax types that do not
                    // resolve and untaxed lines are skipped, and the break stops at the first
                    // matching row.
                    foreach (DataRow X in T.Rows)
                    {
                        int InvTrans = (int)X["INVTRANS"];
                        TaxType Tax = TaxType.GetTaxType((int)X["TAXTYPE"]);
                        if (Tax == null)
                            continue;
                        foreach (DataRow I in Data.Rows)
                        {
                            if ((int)I["INVTRANS"] != InvTrans)
                                continue;
                            if ((string)I["TAXED"] != "Y")
                                continue;
                            // The line stores the tax amount under the tax type's column and the
                            // rate under the same name with "_P". GSTTOTAL and TAXTOTAL are set to
                            // zero before their first addition.
                            I[Tax.ColumnName] = (decimal)X["TAX"];
                            if (I["GSTTOTAL"] == DBNull.Value)
                                I["GSTTOTAL"] = 0;
                            if (I["TAXTOTAL"] == DBNull.Value)
                                I["TAXTOTAL"] = 0;
                            // State cess counts toward TAXTOTAL but not GSTTOTAL. Tax rows of 9, 9
                            // and a cess of 2 give GSTTOTAL 18 and TAXTOTAL 20.
                            if (Cess == null || Tax.ID != Cess.ID)
                                I["GSTTOTAL"] = (decimal)I["GSTTOTAL"] + (decimal)X["TAX"];
                            I["TAXTOTAL"] = (decimal)I["TAXTOTAL"] + (decimal)X["TAX"];

                            I[Tax.ColumnName + "_P"] = (decimal)X["RATE"];

                            // Document-level totals are kept only for fields this document's field
                            // set defines; a missing field returns null and is skipped.
                            PrintField PField = PrintField.GetPrintFieldObject(Tax.ColumnName + "_Total", PrintDataSet.DocumentData.Fields);
                            if (PField != null)
                            {
                                if (PField.DecimalValue == null)
                                    PField.DecimalValue = (decimal)X["TAX"];
                                else
                                    PField.DecimalValue += (decimal)X["TAX"];
                            }

                            if (Cess == null || Tax.ID != Cess.ID)
                            {
                                PField = PrintField.GetPrintFieldObject("GSTTotal", PrintDataSet.DocumentData.Fields);
                                if (PField != null)
                                {
                                    if (PField.DecimalValue == null)
                                        PField.DecimalValue = (decimal)X["TAX"];
                                    else
                                        PField.DecimalValue += (decimal)X["TAX"];
                                }
                            }

                            PField = PrintField.GetPrintFieldObject("TaxTotal", PrintDataSet.DocumentData.Fields);
                            if (PField != null)
                            {
                                if (PField.DecimalValue == null)
                                    PField.DecimalValue = (decimal)X["TAX"];
                                else
                                    PField.DecimalValue += (decimal)X["TAX"];
                            }

                            // The taxable amount is added once per tax row, so a line carrying two
                            // tax types adds its TAXABLE to each type's own _Taxable field.
                            PField = PrintField.GetPrintFieldObject(Tax.ColumnName + "_Taxable", PrintDataSet.DocumentData.Fields);
                            if (PField != null)
                            {
                                if (PField.DecimalValue == null)
                                    PField.DecimalValue = (decimal)I["TAXABLE"];
                                else
                                    PField.DecimalValue += (decimal)I["TAXABLE"];
                            }

                            // Non-cess taxes are also bucketed by the line's MAINTAX id. With
                            // column name C and MAINTAX 3, the fields are C_3_Total and
                            // C_3_Taxable.
                            if (Tax.Cess == "N")
                            {
                                int R = (int)I["MAINTAX"];
                                PField = PrintField.GetPrintFieldObject(Tax.ColumnName + "_" + R + "_Total", PrintDataSet.DocumentData.Fields);
                                if (PField != null)
                                {
                                    if (PField.DecimalValue == null)
                                        PField.DecimalValue = (decimal)X["TAX"];
                                    else
                                        PField.DecimalValue += (decimal)X["TAX"];
                                }

                                PField = PrintField.GetPrintFieldObject(Tax.ColumnName + "_" + R + "_Taxable", PrintDataSet.DocumentData.Fields);
                                if (PField != null)
                                {
                                    if (PField.DecimalValue == null)
                                        PField.DecimalValue = (decimal)I["TAXABLE"];
                                    else
                                        PField.DecimalValue += (decimal)I["TAXABLE"];
                                }
                            }
                            break;
                        }
                    }

                    // The lines are published before the merges. Merge edits Data in place, so
                    // Lines remains current unless GroupRows replaces it.
                    PrintDataSet.DocumentData.Lines = Data;
                    // Numbering acts on Data. GroupRows copies rows, so grouped lines are built
                    // only after the merges below.
                    if (!Settings.GroupRows)
                        NumberRows();
                }

                // The merges below apply only to the same inventory document types handled above.
                if (Dorleno.Document.GetDocument(Document).DType != "REC" && Dorleno.Document.GetDocument(Document).DType != "PAY" && Dorleno.Document.GetDocument(Document).DType != "JOU")
                {
                    // Work-order properties are merged in only when a work order is linked.
                    if (Settings.PropMerge && WorkOrder > 0)
                    {
                        Command.CommandText = "SELECT PROPERTIES FROM ONEX.WORKORDER WHERE ID = " + WorkOrder + ";";
                        object O = Command.ExecuteScalar();
                        if (O != DBNull.Value)
                            PropertyListItem.SetValues((string)O, false);
                    }

                    // Serial item details are copied onto the matching line rows. When one line
                    // has several items, the last item's CODE, dates and DOCUMENT are the ones
                    // left.
                    if (Settings.PropMerge)
                    {
                        Command.CommandText = "SELECT I.ID AS INVTRANS, S.* FROM ONEX.INVTRANS AS I INNER JOIN ONEX.ITEMTRANS AS T ON I.ID = T.INVTRANS INNER JOIN ONEX.ITEM AS S ON T.ITEM = S.ID WHERE I.TRANS = " + Params.ID + ";";
                        T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        foreach (DataRow I in T.Rows)
                        {
                            int InvTrans = (int)I["INVTRANS"];
                            foreach (DataRow R in Data.Rows)
                            {
                                if ((int)R["INVTRANS"] != InvTrans)
                                    continue;
                                R["SERIALNO"] = I["CODE"];
                                if (I["MANDATE"] != DBNull.Value)
                                    R["MANDATE"] = (DateTime)I["MANDATE"];
                                if (I["EXPDATE"] != DBNull.Value)
                                    R["EXPDATE"] = (DateTime)I["EXPDATE"];
                                R["DOCDETAIL"] = I["DOCUMENT"];
                            }
                        }
                    }

                    // Goods properties are applied row by row through SetRowValues, and goods with
                    // null or empty properties are skipped.
                    if (Settings.ItemProp)
                    {
                        Command.CommandText = "SELECT I.ID AS INVTRANS, G.PROPERTIES AS PROPERTIES FROM ONEX.INVTRANS AS I INNER JOIN ONEX.GOODSINFO AS G ON I.GOODS = G.GOODS WHERE I.TRANS = " + Params.ID + ";";
                        T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        foreach (DataRow I in T.Rows)
                        {
                            if (I["PROPERTIES"] == DBNull.Value)
                                continue;
                            string S = (string)I["PROPERTIES"];
                            if (string.IsNullOrEmpty(S))
                                continue;
                            int InvTrans = (int)I["INVTRANS"];
                            foreach (DataRow R in Data.Rows)
                            {
                                if ((int)R["INVTRANS"] != InvTrans)
                                    continue;
                                PropertyListItem.SetRowValues(S, R);
                            }
                        }
                    }

                    // Merge runs after the other merges. It drops every helper row with INVTRANS 0
                    // and renumbers, so description and serial rows do not survive batch merging.
                    if (Settings.MergeBatch)
                        Merge();
                    // GroupRows reads Data, so it runs after Merge and sees merged rows.
                    if (Settings.GroupRows)
                        PrintDataSet.DocumentData.Lines = GroupRows();
                }

                #endregion

                // Done becomes true only after every query and step has finished.
                Done = true;
            }
            catch (Exception exc)
            {
                Done = false;
                // A missing header row, a bad cast or a SQL error all end up here. The error is
                // shown under the window caption, and the form setup below is skipped.
                ExceptionMessage.ShowError(exc, Caption.Text);
            }
            finally
            {
                // Whatever the result, the connection is closed, the wait indicator stops, the
                // status text is set and Cancel is enabled.
                ConnectionString.CloseConnection(Connection);
                StopWait();
                Status.Text = Done ? "Ready to print." : "Error reading data !";
                CancelButton.IsEnabled = true;
            }

            // These steps run outside the try block, so an exception here is not caught by this
            // method.
            if (Done)
            {
                AddForms();
                // The document looked up by code "SUO" takes its default copy count from
                // Settings.Copies when that is positive.
                if (Dorleno.Document.GetDocument("SUO").ID == Document && Settings.Copies > 0)
                    Copies.OriginalAmount = Settings.Copies;
                InputBorder.IsEnabled = true;
                // Preview is disabled when the user lacks permission for this document type.
                if (!AccessControl.HasPermission(AccessEntity.Document, (AccessToken)Dorleno.Document.GetDocument(Document).DocumentType))
                    Preview.IsEnabled = false;
                Started = true;
                // An automatic print starts immediately and is not awaited. AddForms has already
                // turned DefaultAction off if the expected form was not found.
                if (Params.DefaultAction)
                    PrintOutputAsync((int)Copies.Amount);
            }
        }

        /// <summary>
        /// Applies only to document ids 7 to 9 with Settings.LocalItem on. It adds a helper row
        /// whose NAME and description both hold the native name, and an empty name adds nothing.
        /// </summary>
        public void PrintNative(string NativeName)
        {
            if (Document >= 7 && Document <= 9 && Settings.LocalItem)
            {
                if (!string.IsNullOrEmpty(NativeName))
                {
                    DataRow Row = Data.NewRow();
                    Utility.DataRowSetDefaults(Row);
                    Row["NAME"] = NativeName;
                    Row[PrintHelper.LineDescription] = NativeName;
                    Data.Rows.Add(Row);
                }
            }
        }

        /// <summary>
        /// With MDPrint on, each line of the item description becomes its own helper row. With
        /// PrintSerial on, the line's serials are loaded. A SerialCount of 1 gives one row per
        /// serial; a larger count packs that many codes per row into the SerialList columns, so 5
        /// serials at a count of 2 fill 3 rows. The method always returns true.
        /// </summary>
        public async Task<bool> GetItemDescription(string Description, int InvTrans, SqlCommand Command)
        {
            if (Settings.MDPrint && !string.IsNullOrEmpty(Description))
            {
                List<string> Lines = Utility.GetLines(Description);
                for (int i = 0; i < Lines.Count; i++)
                {
                    DataRow Row = Data.NewRow();
                    Utility.DataRowSetDefaults(Row);
                    Row[PrintHelper.LineDescription] = Lines[i];
                    Data.Rows.Add(Row);
                }
            }

            if (Settings.PrintSerial)
            {
                Command.CommandText = "SELECT I.* FROM ONEX.ITEMTRANS AS T INNER JOIN ONEX.ITEM AS I ON T.ITEM = I.ID WHERE T.INVTRANS = " + InvTrans;
                DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                if (T.Rows.Count > 0)
                {
                    // In one-per-row mode each code goes into both the description column and
                    // SERIALA.
                    if (Settings.SerialCount == 1)
                    {
                        foreach (DataRow I in T.Rows)
                        {
                            DataRow Row = Data.NewRow();
                            Utility.DataRowSetDefaults(Row);
                            Row[PrintHelper.LineDescription] = (string)I["CODE"];
                            Row["SERIALA"] = (string)I["CODE"];
                            Data.Rows.Add(Row);
                        }
                    }
                    else
                    {
                        int C = 0;
                        DataRow Row = null;
                        foreach (DataRow I in T.Rows)
                        {
                            // A new row starts whenever C wraps to zero, so the last row may be
                            // only partly filled.
                            if (C == 0)
                            {
                                Row = Data.NewRow();
                                Utility.DataRowSetDefaults(Row);
                                Data.Rows.Add(Row);
                            }
                            // C indexes PrintHelper.SerialList and goes back to zero after
                            // SerialCount codes.
                            Row[PrintHelper.SerialList[C]] = (string)I["CODE"];
                            C++;
                            if (C >= Settings.SerialCount)
                                C = 0;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// ORDER numbers are handed out in passes. The sales account comes first, or the purchase
        /// account when InOut is not "O", and only its first match is numbered. Charge rows follow,
        /// then GST rows, then every still-unnumbered row except Inventory and RoundOff types, and
        /// the special round-off account comes last. A sales account, two charges and one GST row
        /// get 1, 2, 3 and 4.
        /// </summary>
        public void NumberAccounts()
        {
            int i = 0;
            SpecialAccount Account = SpecialAccount.GetSpecialAccount(Dorleno.Document.GetDocument(Document).InOut == "O" ? SpecialAccountType.Sale : SpecialAccountType.Purchase);
            for (int R = 0; R < Accounts.Rows.Count; R++)
            {
                if ((int)Accounts.Rows[R]["ACCOUNT"] == Account.ID)
                {
                    Accounts.Rows[R]["ORDER"] = (++i).ToString();
                    break;
                }
            }
            for (int R = 0; R < Accounts.Rows.Count; R++)
            {
                if ((string)Accounts.Rows[R]["TYPE"] == FinanceObject.GetRowType(FinanceRowType.Charge))
                    Accounts.Rows[R]["ORDER"] = (++i).ToString();
            }
            for (int R = 0; R < Accounts.Rows.Count; R++)
            {
                if ((string)Accounts.Rows[R]["TYPE"] == FinanceObject.GetRowType(FinanceRowType.GST))
                    Accounts.Rows[R]["ORDER"] = (++i).ToString();
            }
            for (int R = 0; R < Accounts.Rows.Count; R++)
            {
                string Type = (string)Accounts.Rows[R]["TYPE"];
                // Rows numbered in an earlier pass are skipped here, so their numbers stay as they
                // are.
                if (string.IsNullOrEmpty((string)Accounts.Rows[R]["ORDER"]) && Type != FinanceObject.GetRowType(FinanceRowType.Inventory) && Type != FinanceObject.GetRowType(FinanceRowType.RoundOff))
                    Accounts.Rows[R]["ORDER"] = (++i).ToString();
            }
            // The special round-off account's row is numbered last, even though round-off type
            // rows were excluded from the previous pass.
            Account = SpecialAccount.GetSpecialAccount(SpecialAccountType.RoundOff);
            for (int R = 0; R < Accounts.Rows.Count; R++)
            {
                if ((int)Accounts.Rows[R]["ACCOUNT"] == Account.ID)
                {
                    Accounts.Rows[R]["ORDER"] = (++i).ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// This works on PrintDataSet.DocumentData.Lines, so Lines must be set first. Type "I"
        /// numbers only rows with INVTRANS above zero, so item, description and item rows get SNO
        /// 1, empty and 2. Any other type numbers every row.
        /// </summary>
        public void NumberRows(string type = "I")
        {
            int i = 0;
            for (int R = 0; R < PrintDataSet.DocumentData.Lines.Rows.Count; R++)
            {
                if (type == "I")
                {
                    if ((int)PrintDataSet.DocumentData.Lines.Rows[R]["INVTRANS"] > 0)
                        PrintDataSet.DocumentData.Lines.Rows[R]["SNO"] = ++i;
                }
                else
                    PrintDataSet.DocumentData.Lines.Rows[R]["SNO"] = ++i;
            }
        }

        /// <summary>
        /// Group names are gathered trimmed and without duplicates, in first-seen order. If there
        /// are none, Data is returned unchanged. Otherwise a new table with the same schema lists
        /// ungrouped rows first, then for each group a heading row whose NAME is the group,
        /// followed by its rows. Rows A1, none, B1 and A2 come out as none, A, A1, A2, B, B1.
        /// </summary>
        public DataTable GroupRows()
        {
            List<string> GroupList = new();
            foreach (DataRow R in Data.Rows)
            {
                string Group = ((string)R["GROUP"]).Trim();
                if (!string.IsNullOrEmpty(Group))
                {
                    if (!GroupList.Contains(Group))
                        GroupList.Add(Group);
                }
            }
            if (GroupList.Count > 0)
            {
                DataTable Table = BuildTable();
                foreach (DataRow Row in Data.Rows)
                {
                    if (string.IsNullOrEmpty(((string)Row["GROUP"]).Trim()))
                    {
                        DataRow NewRow = Table.NewRow();
                        // Values are copied column by column by Caption, which for these columns
                        // is the column name, because a row cannot be added to a second table
                        // directly.
                        foreach (DataColumn Column in Table.Columns)
                            NewRow[Column.Caption] = Row[Column.Caption];
                        Table.Rows.Add(NewRow);
                    }
                }
                foreach (string Group in GroupList)
                {
                    // The heading row sets only NAME, so its SNO and amounts stay DBNull.
                    DataRow NewRow = Table.NewRow();
                    NewRow["NAME"] = Group;
                    Table.Rows.Add(NewRow);
                    foreach (DataRow Row in Data.Rows)
                    {
                        if (((string)Row["GROUP"]).Trim() == Group)
                        {
                            NewRow = Table.NewRow();
                            foreach (DataColumn Column in Table.Columns)
                                NewRow[Column.Caption] = Row[Column.Caption];
                            Table.Rows.Add(NewRow);
                        }
                    }
                }
                return Table;
            }
            else
                return Data;
        }

        public void AddForms()
        {
            int Selected = 0, Index = -1;
            bool Found = false;

            // For the document with code "SUO", a positive Settings.PrintForm replaces the stored
            // form, and a positive Params.PrintForm replaces both.
            if (Dorleno.Document.GetDocument("SUO").ID == Document)
            {
                if (Settings.PrintForm > 0)
                    PrintForm = Settings.PrintForm;
                if (Params.PrintForm > 0)
                    PrintForm = Params.PrintForm;
            }

            // Only forms with Report "D" for this document are offered. Index tracks each form's
            // position in PrintForms so a match can be selected; with no match, the first form is
            // selected.
            foreach (PrintForm Form in GeneralLists.PrintForms)
            {
                if (Form.Report != "D")
                    continue;
                if (Form.Document != Document)
                    continue;

                PrintForms.Add(Form);
                Index++;
                if (Form.ID == PrintForm)
                {
                    Selected = Index;
                    Found = true;
                }
            }
            Forms.ItemsSource = PrintForms;
            // Print is enabled only when at least one form exists.
            if (PrintForms.Count > 0)
            {
                Forms.SelectedIndex = Selected;
                PrintButton.IsEnabled = true;
            }
            // Without the expected form, the automatic print is cancelled instead of using another
            // form.
            if (!Found)
                Params.DefaultAction = false;
            SetControls();
        }

        /// <summary>
        /// The PDF option is available only for graphical forms. For a text form, a checked PDF
        /// option is switched to Print before PDF is disabled.
        /// </summary>
        private void SetControls()
        {
            if (PrintForms.Count > 0 && Forms.SelectedIndex >= 0)
            {
                if (IsGraphical())
                {
                    PDF.IsEnabled = true;
                }
                else
                {
                    if (PDF.IsChecked == true)
                        Print.IsChecked = true;
                    PDF.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Selection changes are ignored until the read has finished and Started is set.
        /// </summary>
        private void Form_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
                SetControls();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Expects a selected form in the list, since SelectedItem is cast to PrintForm directly.
        /// </summary>
        public bool IsGraphical()
        {
            return ((PrintForm)Forms.SelectedItem).Type == "G" ? true : false;
        }

        /// <summary>
        /// Returns (0, 0) unless the user chose a page range. A chosen range must start at 1 or
        /// later and must not end before it starts, so pages 3 to 2 throw.
        /// </summary>
        public Tuple<int, int> GetPages()
        {
            Tuple<int, int> Pages = new(0, 0);
            if (printDialog.PageRangeSelection == PageRangeSelection.UserPages)
            {
                if (printDialog.PageRange.PageFrom < 1 || printDialog.PageRange.PageFrom > printDialog.PageRange.PageTo)
                    throw new DorlenoException("Can not print !" + "\n" + "Invalid page range selection.");
                Pages = new(printDialog.PageRange.PageFrom, printDialog.PageRange.PageTo);
            }
            return Pages;
        }

        /// <summary>
        /// Copies must be from 1 to 4. The Print option goes through PrintOutputAsync. Any other
        /// choice loads the form synchronously and prints the first copy label, either to PDF or,
        /// for graphical forms, to preview or to a PDF that is sent. Text forms write a file, then
        /// preview or email it.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            string FileName = "";
            int Copies = (int)this.Copies.Amount;
            if (Copies >= 1 && Copies <= 4)
            {
                try
                {
                    // Whether to send a message rather than an email is read here, before any
                    // sending path checks it.
                    if (Email.IsChecked == true)
                        Params.TransSMSEmail.IsMessage = SendMessage.IsChecked == true ? true : false;

                    if (Print.IsChecked == true)
                    {
                        // The printing task is not awaited, so this handler returns while printing
                        // continues.
                        PrintOutputAsync(Copies);
                    }
                    else
                    {
                        bool NoError = false;

                        // Only one copy is produced outside the Print option, so the first copy
                        // label is used.
                        PrintField.GetPrintFieldObject("PrintCopy", PrintDataSet.DocumentData.Fields).StringValue = PrintCopies.GetPrintCopy(1);

                        if (IsGraphical())
                            NoError = GetGraphicalForm();
                        else
                            NoError = GetTextForm();

                        if (NoError)
                        {
                            if (PDF.IsChecked == true)
                            {
                                FileName = PDFPrinter.GetFile(Utility.GetAlphaNum(DocNumber));
                                if (!string.IsNullOrEmpty(FileName))
                                {
                                    // IsOffset selects the PDFPrinterEx variant instead of
                                    // PDFPrinter.
                                    if (!PrintDataSet.DocumentData.IsOffset)
                                    {
                                        PDFPrinter PDFPrinter = new(printDialog, PrintDataSet.DocumentData, 1, false);
                                        Done = PDFPrinter.Print(FileName);
                                    }
                                    else
                                    {
                                        PDFPrinterEx PDFPrinter = new(printDialog, PrintDataSet.DocumentData, 1, false);
                                        Done = PDFPrinter.Print(FileName);
                                    }
                                    if (Done)
                                    {
                                        Status.Text = "Printed to PDF file.";
                                        AlertBox.MessageBoxEx("Saved to" + "\n" + FileName, "PDF Printing", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                }
                            }
                            else
                            {
                                if (IsGraphical())
                                {
                                    if (Preview.IsChecked == true)
                                    {
                                        if (!PrintDataSet.DocumentData.IsOffset)
                                            GraphicalPrinting.Preview(PrintDataSet.DocumentData, this, printDialog, false);
                                        else
                                            GraphicalPrintingEx.Preview(PrintDataSet.DocumentData, this, printDialog, false);
                                    }
                                    else
                                    {
                                        PrintField.GetPrintFieldObject("PrintCopy", PrintDataSet.DocumentData.Fields).StringValue = PrintCopies.GetPrintCopy(1);

                                        // With neither PDF nor Preview checked, the graphical form
                                        // is still rendered to a PDF file, which is then sent
                                        // instead of printed.
                                        FileName = PDFPrinter.GetFile(Utility.GetAlphaNum(DocNumber));
                                        if (!string.IsNullOrEmpty(FileName))
                                        {
                                            if (!PrintDataSet.DocumentData.IsOffset)
                                            {
                                                PDFPrinter PDFPrinter = new(printDialog, PrintDataSet.DocumentData, 1, false);
                                                Done = PDFPrinter.Print(FileName);
                                            }
                                            else
                                            {
                                                PDFPrinterEx PDFPrinter = new(printDialog, PrintDataSet.DocumentData, 1, false);
                                                Done = PDFPrinter.Print(FileName);
                                            }

                                            if (Done)
                                            {
                                                // Pauses 100 ms on the UI thread after the PDF is
                                                // written, before the file is passed on.
                                                Thread.Sleep(100);
                                                if (Params.TransSMSEmail.IsMessage)
                                                    SendDocMessage(FileName);
                                                else
                                                    SendEMail(FileName);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A text form writes a file for the chosen page range. The
                                    // file is either previewed in TextPrintPreview or sent by
                                    // email.
                                    Tuple<int, int> Pages = GetPages();
                                    TextPrinting TextPrinting = new(PrintDataSet.DocumentData, Pages.Item1, Pages.Item2, true);
                                    if (TextPrinting.Print())
                                    {
                                        if (Preview.IsChecked == true)
                                        {
                                            TextPrintPreview textPrintPreview = new()
                                            {
                                                FileName = TextPrinting.FileName,
                                                Owner = this
                                            };
                                            textPrintPreview.ShowDialog();
                                        }
                                        else
                                            SendEMail(TextPrinting.FileName);
                                    }
                                }
                                Status.Text = "Ready to print.";
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Caption.Text);
                }
            }
            else
            {
                // Copy counts outside 1 to 4 print nothing.
                MessageBox.Show("Number of copies" + "\n" + "can not be less than one or exceed four !", "Copies", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Print and Cancel are disabled while the form loads and the copies print, then re-enabled
        /// in finally. Each copy gets its own PrintCopy label before rendering. On success with
        /// DefaultAction set, Printed is reported back and the window closes. Any failure is shown
        /// and the method returns false.
        /// </summary>
        public async Task<bool> PrintOutputAsync(int Count)
        {
            bool Done = false;
            try
            {
                Tuple<int, int> Pages = new(0, 0);
                PrintButton.IsEnabled = false;
                CancelButton.IsEnabled = false;
                Status.Text = "Reading Print Form. Please wait . . .";
                if (IsGraphical())
                {
                    Done = await GetGraphicalFormAsync();
                }
                else
                {
                    // The page range is checked before the form is read, so an invalid range fails
                    // without a database call.
                    Pages = GetPages();
                    Done = await GetTextFormAsync();
                }

                if (Done)
                {
                    // Copies are numbered from 1, and GetPrintCopy(C) gives each one its own
                    // label.
                    for (int C = 1; C <= Count; C++)
                    {
                        PrintField.GetPrintFieldObject("PrintCopy", PrintDataSet.DocumentData.Fields).StringValue = PrintCopies.GetPrintCopy(C);

                        Status.Text = "Printing " + PrintCopies.GetPrintCopy(C) + ". . .";
                        if (IsGraphical())
                        {
                            if (!PrintDataSet.DocumentData.IsOffset)
                            {
                                using GraphicalPrinting GraphicalPrinting = new GraphicalPrinting(printDialog, PrintDataSet.DocumentData, C, false);
                                // The using declaration disposes each paginator once its copy has
                                // been sent to PrintDocument.
                                printDialog.PrintDocument(GraphicalPrinting, "Document");
                            }
                            else
                            {
                                using GraphicalPrintingEx GraphicalPrintingEx = new(printDialog, PrintDataSet.DocumentData, C, false);
                                printDialog.PrintDocument(GraphicalPrintingEx, "Document");
                            }
                        }
                        else
                        {
                            // A text copy is written to a file, and RawPrinter then sends that
                            // file to the queue chosen in printDialog.
                            TextPrinting TextPrinting = new(PrintDataSet.DocumentData, Pages.Item1, Pages.Item2, false);
                            TextPrinting.Print();
                            RawPrinter.SendFileToPrinter(printDialog.PrintQueue.Name, TextPrinting.FileName);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Caption.Text);
            }
            finally
            {
                PrintButton.IsEnabled = true;
                CancelButton.IsEnabled = true;
            }
            Status.Text = Done ? "Ready to print." : "Print error !";
            if (Done && Params.DefaultAction)
            {
                Params.Printed = true;
                Close();
            }
            return Done;
        }

        /// <summary>
        /// Reads the selected form's FORMTEXT and parses it into the controls table that the
        /// graphical printers read. An empty or null text, or a failed parse, returns false. Errors
        /// are shown under the window Title.
        /// </summary>
        public async Task<bool> GetGraphicalFormAsync()
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new("SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = " + ((PrintForm)Forms.SelectedItem).ID + ";", Connection);
                string Value = (string)await Command.ExecuteScalarAsync();
                if (!string.IsNullOrEmpty(Value))
                {
                    Tuple<bool, DataTable> Control = GraphicalField.StringToTables(Value);
                    Done = Control.Item1;
                    if (Done)
                        PrintDataSet.DocumentData.Controls = Control.Item2;
                }
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Done;
        }

        /// <summary>
        /// Blocking twin of GetGraphicalFormAsync, used by Print_Click's single-copy paths.
        /// </summary>
        public bool GetGraphicalForm()
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new("SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = " + ((PrintForm)Forms.SelectedItem).ID + ";", Connection);
                string Value = (string)Command.ExecuteScalar();
                if (!string.IsNullOrEmpty(Value))
                {
                    Tuple<bool, DataTable> Control = GraphicalField.StringToTables(Value);
                    Done = Control.Item1;
                    if (Done)
                        PrintDataSet.DocumentData.Controls = Control.Item2;
                }
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Done;
        }

        /// <summary>
        /// Parses a text form into two tables: the layout goes to Document and the fields to
        /// TextFields. It returns false when the form text is empty or fails to parse.
        /// </summary>
        public async Task<bool> GetTextFormAsync()
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new("SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = " + ((PrintForm)Forms.SelectedItem).ID + ";", Connection);
                string Value = (string)await Command.ExecuteScalarAsync();
                if (!string.IsNullOrEmpty(Value))
                {
                    Tuple<bool, DataTable, DataTable> Control = TextField.StringToTables(Value);
                    Done = Control.Item1;
                    if (Done)
                    {
                        PrintDataSet.DocumentData.Document = Control.Item2;
                        PrintDataSet.DocumentData.TextFields = Control.Item3;
                    }
                }
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Done;
        }

        /// <summary>
        /// Blocking twin of GetTextFormAsync for Print_Click.
        /// </summary>
        public bool GetTextForm()
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new("SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = " + ((PrintForm)Forms.SelectedItem).ID + ";", Connection);
                string Value = (string)Command.ExecuteScalar();
                if (!string.IsNullOrEmpty(Value))
                {
                    Tuple<bool, DataTable, DataTable> Control = TextField.StringToTables(Value);
                    Done = Control.Item1;
                    if (Done)
                    {
                        PrintDataSet.DocumentData.Document = Control.Item2;
                        PrintDataSet.DocumentData.TextFields = Control.Item3;
                    }
                }
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Done;
        }

        /// <summary>
        /// Schema for the finance lines. SNO is filled only when the table is printed as lines
        /// through NumberRows("F"). ORDER is a string, so an empty value marks a row NumberAccounts
        /// has not numbered.
        /// </summary>
        public void BuildAccountsTable()
        {
            Accounts = new DataTable();

            {
                DataColumn column = new("SNO", Type.GetType("System.Int32"));
                Accounts.Columns.Add(column);
            }
            {
                DataColumn column = new("TYPE", Type.GetType("System.String"));
                Accounts.Columns.Add(column);
            }
            {
                DataColumn column = new("ACCOUNT", Type.GetType("System.Int32"));
                Accounts.Columns.Add(column);
            }
            {
                DataColumn column = new("ACCOUNTNAME", Type.GetType("System.String"));
                Accounts.Columns.Add(column);
            }
            {
                DataColumn column = new("ACCOUNTCODE", Type.GetType("System.String"));
                Accounts.Columns.Add(column);
            }
            {
                DataColumn column = new("DEBIT", Type.GetType("System.Decimal"));
                Accounts.Columns.Add(column);
            }
            {
                DataColumn column = new("CREDIT", Type.GetType("System.Decimal"));
                Accounts.Columns.Add(column);
            }
            {
                DataColumn column = new("AMOUNT", Type.GetType("System.Decimal"));
                Accounts.Columns.Add(column);
            }
            {
                DataColumn column = new("MEMO", Type.GetType("System.String"));
                Accounts.Columns.Add(column);
            }
            {
                DataColumn column = new("ORDER", Type.GetType("System.String"));
                Accounts.Columns.Add(column);
            }
        }

        /// <summary>
        /// The page setup is applied only when the dialog is confirmed. The same printDialog then
        /// serves every later print.
        /// </summary>
        private void Options_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (printDialog.ShowDialog() == true)
            {
                Printer.PageSetup(printDialog);
            }
        }

        /// <summary>
        /// Schema for the line table, also used by GroupRows so grouped output keeps the same
        /// columns. The tax type columns depend on Settings.TaxSystem, so the schema follows the
        /// current tax setup. No column has a default value, so any cell not set stays DBNull.
        /// </summary>
        public DataTable BuildTable()
        {
            DataTable Data = new();

            {
                DataColumn column = new("SNO", typeof(int));
                Data.Columns.Add(column);
            }

            {
                DataColumn column = new("INVTRANS", Type.GetType("System.Int32"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("GOODS", Type.GetType("System.Int32"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("NAME", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new(PrintHelper.LineDescription, Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("CODE", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("BRAND", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("PICTURE", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("GS", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("PARTNUMBER", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("CATEGORY", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("GROUP", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("HSN", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("UNIT", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("CONVERSION", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("TAX", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("QUANTITY", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("RATE", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("RATEAD", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("RATEIT", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("AMOUNT", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("FREE", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("BATCH", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MANDATE", Type.GetType("System.DateTime"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("EXPDATE", Type.GetType("System.DateTime"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("NDISCOUNT", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("ADISCOUNT", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("DISCOUNT", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            // Each tax type adds two columns, its amount and its rate under the ColumnName plus
            // "_P" name. These are the names the GSTTRANS loop and Merge write to.
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes)
            {
                DataColumn column = new(Tax.ColumnName, Type.GetType("System.Decimal"));
                Data.Columns.Add(column);

                column = new(Tax.ColumnName + "_P", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("GSTTOTAL", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("TAXTOTAL", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("NET", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MRP", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("TAXED", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("TAXABLE", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MAINTAX", Type.GetType("System.Int32"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("PACKING", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("ATTRIBUTEA", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("ATTRIBUTEB", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("DIVISIONNAME", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("COMPANY", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("BIN", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SCHEME", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MEMO", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("INMRP", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MRPNET", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("DIVISION", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MRPU", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("COSTRATEU", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("OLDCOSTRATEU", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SRATEU", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SALECOST", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SALECOSTP", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MRPCOST", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MRPCOSTP", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MRPPCOST", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("MRPPCOSTP", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("IORATE", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("IOAMOUNT", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALNO", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("DOCDETAIL", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("PONE", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("PTWO", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("PTHREE", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("NATIVE", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("NETRATE", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("P_COST", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("P_SALES", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("P_MARGIN", Type.GetType("System.Decimal"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALA", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALB", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALC", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALD", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALE", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALF", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALG", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALH", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALI", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }
            {
                DataColumn column = new("SERIALJ", Type.GetType("System.String"));
                Data.Columns.Add(column);
            }

            return Data;
        }

        /// <summary>
        /// Only relabels the button, and only after loading; Print_Click reads Email.IsChecked
        /// itself.
        /// </summary>
        private void Email_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
                PrintButton.Content = Email.IsChecked == true ? "_Send" : "_Print";
        }

        /// <summary>
        /// Every occurrence of each token is replaced, and tokens not in the list are left
        /// untouched. AMOUNT uses the "N" format of the current culture, for example 1234.5 as
        /// "1,234.50". POINTS uses four decimals, so 12.5 gives "12.5000". MEDIA becomes
        /// MessagingClient.FileName with ".pdf" added.
        /// </summary>
        public string ReplaceFields(string Body)
        {
            List<string> Fields = new()
            {
                "<PARTY>",
                "<DATE>",
                "<NUMBER>",
                "<CURRENCY>",
                "<AMOUNT>",
                "<CARD>",
                "<POINTS>",
                "<MEDIA>"
            };
            foreach (string Field in Fields)
            {
                string Value = "";
                switch (Field)
                {
                    case "<PARTY>":
                        Value = Params.TransSMSEmail.Name.Trim();
                        break;
                    case "<CARD>":
                        Value = Params.TransSMSEmail.Card.Trim();
                        break;
                    case "<DATE>":
                        Value = Params.TransSMSEmail.Date.ToString(Settings.Global.DateFormatString);
                        break;
                    case "<NUMBER>":
                        Value = Params.TransSMSEmail.Number.Trim();
                        break;
                    case "<CURRENCY>":
                        Value = Settings.Global.CurrencySymbol;
                        break;
                    case "<AMOUNT>":
                        Value = Params.TransSMSEmail.Amount.ToString("N");
                        break;
                    case "<POINTS>":
                        Value = Params.TransSMSEmail.Points.ToString("F4");
                        break;
                    case "<MEDIA>":
                        Value = MessagingClient.FileName + ".pdf";
                        break;
                }

                Body = Body.Replace(Field, Value);
            }
            return Body;
        }

        /// <summary>
        /// Uses the "I" email template with its tokens replaced and attaches the given file. A
        /// false result or an exception marks the send as failed. A message box reports the outcome
        /// either way, and only success sets SentEmail and closes the window.
        /// </summary>
        public async Task<bool> SendEMail(string FileName)
        {
            bool Sent = true;
            try
            {
                TransSMSEmail T = Params.TransSMSEmail;
                EMAILBody EMAILBody = EMAILBody.GetEmailBody("I");
                string Body = ReplaceFields(EMAILBody.Body);
                if (!await EmailingClient.SendPayload(EmailingClient.BuildPayload(T.EMail, T.Name, "Document", Body, FileName)))
                    Sent = false;
            }
            catch (Exception exc)
            {
                Sent = false;
                ExceptionMessage.ShowError(exc, "Send Email");
            }
            MessageBox.Show((Sent ? "Sent" : "Could not send") + " Email to" + "\n" + Params.TransSMSEmail.EMail, "Email", MessageBoxButton.OK, MessageBoxImage.Information);
            if (Sent)
            {
                Params.SentEmail = true;
                Close();
            }
            return Sent;
        }

        /// <summary>
        /// Needs a current message format; without one it throws, and the error is shown. The
        /// format's variable string has its tokens replaced and is split on '#' into ordered
        /// values, so "&lt;PARTY&gt;#&lt;AMOUNT&gt;" gives the name and then the amount. Success
        /// sets SentEmail and closes with no confirmation box.
        /// </summary>
        public async Task<bool> SendDocMessage(string FileName)
        {
            bool Done = false;
            try
            {
                WMessageFormat WMessageFormat = WMessageFormat.GetCurrentWMFormat();
                if (WMessageFormat != null)
                {
                    TransSMSEmail T = Params.TransSMSEmail;
                    List<string> VList = new(ReplaceFields(WMessageFormat.Variables).Split('#'));
                    WSender Sender = new()
                    {
                        MessageFormat = WMessageFormat,
                        recipientNumber = T.Mobile,
                        filePath = FileName,
                        variables = VList
                    };

                    Done = await Sender.SendMessage();
                }
                else
                    throw new DorlenoException("No message format available !" + "\n" + "Select Settings > Messaging and Email");
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, "Messaging");
            }
            if (Done)
            {
                Params.SentEmail = true;
                Close();
            }
            return Done;
        }

        private void Merge()
        {
            // Rows are removed while walking backwards, so removing one does not shift rows still
            // to be checked.
            for (int i = Data.Rows.Count - 1; i >= 0; i--)
            {
                DataRow Row = Data.Rows[i];
                if ((int)Row["INVTRANS"] == 0)
                    Data.Rows.Remove(Row);
            }
            // Each row, taken from the end, is compared with the earlier rows. The first one with
            // the same goods, free flag, rate (DBNull read as zero) and unit absorbs its quantity,
            // amount, discount, taxes, totals, net and taxable, and the later row is removed.
            // Other columns keep the earlier row's values. Rows 0 and 2 for the same goods at rate
            // 100, with quantities 2 and 1, become one row with quantity 3.
            for (int i = Data.Rows.Count - 1; i >= 0; i--)
            {
                for (int j = 0; j < i; j++)
                {
                    DataRow Ref = Data.Rows[j];
                    DataRow Row = Data.Rows[i];
                    if ((int)Row["GOODS"] == (int)Ref["GOODS"] && (string)Row["FREE"] == (string)Ref["FREE"] && GetDefaultValue(Row["RATE"]) == GetDefaultValue(Ref["RATE"]) && (string)Row["UNIT"] == (string)Ref["UNIT"])
                    {
                        Ref["QUANTITY"] = GetDefaultValue(Ref["QUANTITY"]) + GetDefaultValue(Row["QUANTITY"]);
                        Ref["AMOUNT"] = GetDefaultValue(Ref["AMOUNT"]) + GetDefaultValue(Row["AMOUNT"]);
                        Ref["DISCOUNT"] = GetDefaultValue(Ref["DISCOUNT"]) + GetDefaultValue(Row["DISCOUNT"]);
                        foreach (TaxType Tax in Settings.TaxSystem.TaxTypes)
                            Ref[Tax.ColumnName] = GetDefaultValue(Ref[Tax.ColumnName]) + GetDefaultValue(Row[Tax.ColumnName]);
                        Ref["GSTTOTAL"] = GetDefaultValue(Ref["GSTTOTAL"]) + GetDefaultValue(Row["GSTTOTAL"]);
                        Ref["TAXTOTAL"] = GetDefaultValue(Ref["TAXTOTAL"]) + GetDefaultValue(Row["TAXTOTAL"]);
                        Ref["NET"] = GetDefaultValue(Ref["NET"]) + GetDefaultValue(Row["NET"]);
                        Ref["TAXABLE"] = GetDefaultValue(Ref["TAXABLE"]) + GetDefaultValue(Row["TAXABLE"]);
                        Data.Rows.Remove(Row);
                        break;
                    }
                }
            }
            // The merged rows are renumbered. The helper rows are already gone, so every remaining
            // row gets a number.
            NumberRows();
        }

        /// <summary>
        /// Treats DBNull as zero so merged sums work on lines that never had an amount, tax or
        /// taxable set. Any other value must already be a decimal.
        /// </summary>
        private decimal GetDefaultValue(object Amount)
        {
            if (Amount == DBNull.Value)
                return 0;
            return (decimal)Amount;
        }
    }
}
