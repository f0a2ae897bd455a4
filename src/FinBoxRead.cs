/*
 * Loads one saved financial transaction into a FinBox form by running several queries inside one
 * serializable database transaction. ReadDocument opens that transaction on F.Connection and calls
 * the readers in a fixed order: header, contact details, finance lines, bill allocations when the
 * header marks them, then advance tax rows. Each reader writes straight into controls and lists on
 * the same FinBox, and later readers rely on values that earlier ones set. A missing or unexpected
 * row makes a reader throw, and ReadDocument turns that into a reported error, a rollback and a
 * false result. AdvanceGST keeps the advance tax rows in its own DataTable T and converts the
 * goods/service column between the words shown on screen and the single letters stored in the
 * database.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno
{
    public static class FinBoxRead
    {
        /// <summary>
        /// Builds a three-part message: a fixed heading, the stage name in brackets, then advice to
        /// the user. For example, "Transaction" gives "Could not read data !", then "[ Transaction
        /// ]", then the two advice sentences.
        /// </summary>
        public static string GetErrorMsg(string Stage)
        {
            string m = "Could not read data !" + '\n';
            m = m + @"[ " + Stage + " ]" + '\n';
            m = m + "Original Document might have been altered or deleted.";
            m = m + "\n\nClose Document and Refresh grid.";
            return m;
        }

        /// <summary>
        /// Returns false after any exception instead of letting it reach the caller, because the
        /// error is shown here through ExceptionMessage. The readers either return true or throw,
        /// so a false result in practice means a reader threw.
        /// </summary>
        public async static Task<bool> ReadDocument(
            Dorleno.Documents.FinBox F,
            int Trans)
        {
            bool b = false;

            SqlTransaction ReadTransaction = null;

            try
            {
                // Serializable isolation keeps the rows that the separate queries read from being
                // changed by other sessions until the commit, so the header, lines and bills stay
                // consistent with each other.
                ReadTransaction = F.Connection.BeginTransaction(IsolationLevel.Serializable);

                b = await ReadTrans(F, Trans, ReadTransaction);

                if (b)
                    b = await ReadTransInfo(F, Trans, ReadTransaction);

                if (b)
                    b = await ReadFinTrans(F, Trans, ReadTransaction);

                // BillAllocated is set by ReadTrans, so the bills can only be read after the
                // header. ReadBills also uses F.PartyAccount.ID.
                if (b && F.BillAllocated)
                    b = await ReadBills(F, Trans, ReadTransaction);

                if (b)
                    b = await F.AdvanceGST.ReadAdvance(F.Connection, Trans, ReadTransaction);

                // Commit runs even when b is false. Setting the field to null afterwards is what
                // skips the rollback below. If anything throws before or during Commit, the
                // reference stays set and the transaction is rolled back.
                ReadTransaction.Commit();
                ReadTransaction = null;
            }
            catch (Exception exc)
            {
                b = false;
                ExceptionMessage.ShowError(exc, "Reading Data");
            }

            if (ReadTransaction != null)
            {
                // The rollback has its own try so that a failed rollback is also reported and does
                // not escape the method.
                try
                {
                    ReadTransaction.Rollback();
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Reading Data");
                }
            }

            return b;
        }

        /// <summary>
        /// Reads the header row. It requires exactly one row and throws the "Transaction" message
        /// otherwise. It also throws when the parent's document class differs from
        /// F.ExpectedParentDocumentClass.
        /// </summary>
        public async static Task<bool> ReadTrans(
            Dorleno.Documents.FinBox F,
            int Trans,
            SqlTransaction ReadTransaction)
        {
            bool b = false;

            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.TRANS WHERE ID = @Trans;", F.Connection);
            C.Parameters.AddWithValue("@Trans", Trans);
            C.Transaction = ReadTransaction;

            DataTable Table = await AsyncSQL.GetTable(
                new SqlDataAdapter(C));

            if (Table.Rows.Count == 1)
            {
                DataRow R = Table.Rows[0];

                F.ParentDocumentClass = Document.GetDocumentClass((string)R["TYPE"]);

                if (F.ParentDocumentClass != F.ExpectedParentDocumentClass)
                    throw new DorlenoException("Original (Parent) document is not available now !");

                F.ParentDocument = Document.GetDocument((int)R["DOCUMENT"]);
                F.ParentSubDocument = SubDocument.GetSubDocument((int)R["SUBDOCUMENT"]);

                // SubDocument is copied from the parent unless the form is deriving from a parent
                // whose class is not Draft, Template or Pending. In that case the form keeps its
                // own SubDocument.
                if (F.Mode != DocumentEditMode.Derive ||
                    F.ParentDocumentClass == DocumentClass.Draft ||
                    F.ParentDocumentClass == DocumentClass.Template ||
                    F.ParentDocumentClass == DocumentClass.Pending)
                    F.SubDocument = F.ParentSubDocument;


                // No party is loaded from ACCOUNT when the parent is the document returned by
                // GetDocument(3).
                if (F.ParentDocument != Document.GetDocument(3))
                    await F.GetParty(F.Connection, (int)R["ACCOUNT"], false, ReadTransaction);

                F.Location = (int)R["LOCATION"];
                F.DocDate.Date = (DateTime?)R["DATE"];

                // In Derive mode the stored number is not copied, so the form keeps the number it
                // already shows.
                if (F.Mode != DocumentEditMode.Derive)
                    F.DocNo.Text = (string)R["NUMBER"];

                F.AdvanceGST.InOut = (string)R["GOODSINOUT"];

                F.DocName.ID = (int)R["DOCNAME"];
                F.BillAllocated = (string)R["BILL"] == "Y" ? true : false;
                F.CreditPeriod = (int)R["CREDITPERIOD"];
                // PriorPeriod is taken from the row only when editing. In other modes it keeps its
                // current value.
                if (F.Mode == DocumentEditMode.Edit)
                    F.PriorPeriod = (decimal)R["PRIORPERIOD"];
                F.ToPrint.IsChecked = ((string)R["TOPRINT"] == "Y") ? true : false;
                F.AdvanceGST.SupplyTypeID = (Dorleno.SupplyTypeID)R["SUPPLYTYPE"];
                F.Exchange.OriginalAmount = (decimal)R["EXCHANGE"];
                F.TaxAdjustment.ID = (int)R["TAXADJUSTMENT"];
                F.TaxRule.ID = (int)R["TAXRULE"];

                F.ExchangePL.IsChecked = ((string)R["EXCHANGEPL"] == "Y") ? true : false;
                F.Appropriation.IsChecked = ((string)R["APPROPRIATION"] == "Y") ? true : false;
                F.Advance.IsChecked = ((string)R["ADVANCE"] == "Y") ? true : false;
                F.AdvanceGST.AdvanceType = (string)R["ADVANCETYPE"];

                F.State.ID = (int)R["STATE"];
                F.BillTo = (int)R["BILLTO"];
                F.Description.Text = (string)R["DESCRIPTION"];

                // PAYMODE is stored one-based while SelectedIndex is zero-based. A stored 3
                // selects index 2, and both 1 and 0 (or a negative value) select index 0.
                int n = (int)R["PAYMODE"];

                if (n > 0)
                    n = n - 1;
                else
                    n = 0;

                F.PayMode.SelectedIndex = n;

                F.WorkOrder.ID = (int)R["WORKORDER"];
                F.Project.ID = (int)R["PROJECT"];
                F.Tin.Text = (string)R["TIN"];
                F.IsContra = (string)R["TRANSFER"] == "Y" ? true : false;

                // These calls run after every ID above has been assigned, so each related control
                // loads using the ID just read from the row.
                F.DocName.ReadMemoryData(true);

                F.TaxAdjustment.ReadData();
                F.TaxRule.ReadData();
                F.State.ReadMemoryData(true);
                F.WorkOrder.ReadData();
                F.Project.ReadData();

                // The Adjustment box is set when TAXADJUSTMENT is positive. It is never cleared
                // here.
                if (F.TaxAdjustment.ID > 0)
                    F.Adjustment.IsChecked = true;

                b = true;
            }
            else
            {
                throw new DorlenoException(GetErrorMsg("Transaction"));
            }

            return b;
        }

        /// <summary>
        /// Reads the contact and cheque details and requires exactly one row, throwing the
        /// "Transaction Details" message otherwise. When PROPERTIES is null, XMLProperties keeps
        /// whatever value it already had.
        /// </summary>
        public async static Task<bool> ReadTransInfo(
            Dorleno.Documents.FinBox F,
            int Trans,
            SqlTransaction ReadTransaction)
        {
            bool b = false;

            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.TRANSINFO WHERE TRANS = @Trans;", F.Connection);
            C.Parameters.AddWithValue("@Trans", Trans);
            C.Transaction = ReadTransaction;

            DataTable Table = await AsyncSQL.GetTable(
            new SqlDataAdapter(C));

            if (Table.Rows.Count == 1)
            {
                DataRow R = Table.Rows[0];

                F.Cheque.Text = (string)R["CHEQUE"];
                F.Bank.Text = (string)R["BANK"];
                F.AddressA.Text = (string)R["ADDRESSA"];
                F.AddressB.Text = (string)R["ADDRESSB"];
                F.City.Text = (string)R["CITY"];

                F.StateName.Text = (string)R["STATENAME"];
                F.Pin.Text = (string)R["PIN"];
                F.Phone.Text = (string)R["PHONE"];
                F.PAN.Text = (string)R["PAN"];

                F.Narration.Text = (string)R["NARRATION"];

                if (R["PROPERTIES"] != DBNull.Value)
                    F.XMLProperties = (string)R["PROPERTIES"];

                b = true;
            }
            else
            {
                throw new DorlenoException(GetErrorMsg("Transaction Details"));
            }

            return b;
        }

        /// <summary>
        /// Sorts each finance row by its TYPE. Other rows become FinanceObjects in FinList. The
        /// BankCash row fills the cash account, amount and reconciliation. A Party row supplies
        /// only the sub-account. Any other type throws the "Finance Data" message. The method
        /// returns true whenever it does not throw.
        /// </summary>
        public async static Task<bool> ReadFinTrans(
           Dorleno.Documents.FinBox F,
           int Trans,
           SqlTransaction ReadTransaction)
        {
            int SubAccount = 0;

            // Clearing first stops a repeated read from adding lines after the previous ones.
            F.FinList.Clear();

            SqlCommand C = new SqlCommand(
            "SELECT F.*, ONEX.GETACCOUNT(F.ACCOUNT) AS NAME " +
            "FROM ONEX.FINTRANS AS F WHERE TRANS = @Trans;", F.Connection);
            C.Parameters.AddWithValue("@Trans", Trans);

            C.Transaction = ReadTransaction;

            DataTable fintransTable = await AsyncSQL.GetTable(
            new SqlDataAdapter(C));

            if (fintransTable.Rows.Count > 0)
            {
                foreach (DataRow Row in fintransTable.Rows)
                {
                    if ((string)Row["TYPE"] == FinanceObject.GetRowType(FinanceRowType.Other))
                    {
                        FinanceObject O = new FinanceObject();

                        O.Account = (int)Row["ACCOUNT"];
                        O.Name = (string)Row["NAME"];
                        O.Debit = (decimal)Row["DEBIT"];
                        O.Credit = (decimal)Row["CREDIT"];
                        O.Narration = (string)Row["NARRATION"];

                        F.FinList.Add(O);
                    }
                    else if ((string)Row["TYPE"] == FinanceObject.GetRowType(FinanceRowType.BankCash))
                    {
                        F.CashAccount.ID = (int)Row["ACCOUNT"];
                        F.CashAccount.EntityName = (string)Row["NAME"];
                        // Adding debit and credit gives the amount whichever side it is on,
                        // provided the other side is zero. For example, debit 0 and credit 500
                        // give 500.
                        F.CashAmount.OriginalAmount = (decimal)Row["DEBIT"] + (decimal)Row["CREDIT"];

                        // Reconciled is only ever set here, never cleared, so a row not marked "Y"
                        // leaves the checkbox and ReconDate unchanged.
                        if ((string)Row["RECONCILED"] == "Y")
                        {
                            F.Reconciled.IsChecked = true;
                            F.ReconDate.Date = (DateTime?)Row["RECONDATE"];
                        }
                    }
                    else if ((string)Row["TYPE"] == FinanceObject.GetRowType(FinanceRowType.Party))
                    {
                        SubAccount = (int)Row["SUBACCOUNT"];
                    }
                    else
                    {
                        throw new DorlenoException(GetErrorMsg("Finance Data"));
                    }
                }
            }
            // This check also runs when the query returned no rows, or only BankCash and Party
            // rows. An empty list gets AddObject before it is renumbered and the grid is reset.
            if (F.FinList.Count == 0)
                FinanceObject.AddObject(F.FinList);

            FinanceObject.ReNumber(F.FinList);
            F.FinGrid.Reset();

            // If several Party rows exist, the last one read wins. A sub-account of zero leaves
            // Subaccount untouched.
            if (SubAccount > 0)
            {
                F.Subaccount.ID = SubAccount;
                F.Subaccount.ReadData();
            }

            return true;
        }

        /// <summary>
        /// For bill documents it calls GETPAYMENTS and stores each ID as a Payment. Otherwise it
        /// calls GETBILLS and stores each ID as a Bill. Both calls are filtered by the party and
        /// the transaction, and Bills is cleared first.
        /// </summary>
        public async static Task<bool> ReadBills(
        Dorleno.Documents.FinBox F,
        int Trans,
        SqlTransaction ReadTransaction)
        {
            F.Bills.Clear();

            string commandstring = "SELECT * FROM ONEX.GETPAYMENTS(@Party, @Trans);";

            if (!F.Document.IsBill)
            {
                commandstring = "SELECT * FROM ONEX.GETBILLS(@Party, @Trans);";
            }

            SqlCommand C = new SqlCommand(commandstring, F.Connection);
            C.Parameters.AddWithValue("@Party", F.PartyAccount.ID);
            C.Parameters.AddWithValue("@Trans", Trans);
            C.Transaction = ReadTransaction;

            DataTable billTable = await AsyncSQL.GetTable(
                new SqlDataAdapter(C));

            if (billTable.Rows.Count > 0)
            {
                foreach (DataRow Row in billTable.Rows)
                {
                    BillObject O = new BillObject();

                    if (F.Document.IsBill)
                    {
                        O.Payment = (int)Row["ID"];
                    }
                    else
                    {
                        O.Bill = (int)Row["ID"];
                    }

                    O.Date = (DateTime)Row["DATE"];
                    O.Number = (string)Row["NUMBER"];
                    O.DocumentName = (string)Row["NAME"];

                    // The due date defaults to the row's date. For non-bill documents the rows are
                    // bills, so CREDITPERIOD days are added; a credit period of 30 puts the due
                    // date 30 days after the bill date.
                    O.DueDate = O.Date;

                    if (!F.Document.IsBill)
                        O.DueDate = O.Date.AddDays((int)Row["CREDITPERIOD"]);

                    O.Amount = (decimal)Row["AMOUNT"];
                    O.Balance = (decimal)Row["BALANCE"];
                    O.Allocation = (decimal)Row["ALLOCATION"];

                    F.Bills.Add(O);
                }
            }
            return true;
        }

        /// <summary>
        /// Updates rows that already exist in F.AdvanceGST.T rather than adding new ones. For each
        /// ADVANCE row it copies TAXABLE, CESS and SPLCESS into the first T row whose ID equals
        /// MAINTAX. ADVANCE rows with no match are ignored.
        /// </summary>
        public async static Task<bool> ReadAdvance(
            Dorleno.Documents.FinBox F,
            int Trans,
            SqlTransaction ReadTransaction)
        {
            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.ADVANCE WHERE TRANS = @Trans;", F.Connection);
            C.Parameters.AddWithValue("@Trans", Trans);
            C.Transaction = ReadTransaction;

            DataTable Table = await AsyncSQL.GetTable(
                new SqlDataAdapter(C));

            if (Table.Rows.Count > 0)
            {
                foreach (DataRow R in Table.Rows)
                {
                    foreach (DataRow S in F.AdvanceGST.T.Rows)
                    {
                        if ((int)S["ID"] == (int)R["MAINTAX"])
                        {
                            S["TAXABLE"] = R["TAXABLE"];
                            S["CESS"] = R["CESS"];
                            S["SPLCESS"] = R["SPLCESS"];
                            break;
                        }
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Holds the advance tax settings of a document along with its tax rows. The rows are kept in T
    /// using display values and names.
    /// </summary>
    public class AdvanceGST
    {
        public string InOut { get; set; }
        public string AdvanceType { get; set; }
        public Dorleno.SupplyTypeID SupplyTypeID { get; set; }
        public DataTable T { get; set; }
        public Document Document { get; set; }
        public bool IsViewMode { get; set; }

        /// <summary>
        /// Defaults are InOut "O", AdvanceType "A" and an intrastate supply type. The constructor
        /// also creates the empty table T.
        /// </summary>
        public AdvanceGST(Document document, bool isViewMode)
        {
            this.Document = document;
            this.IsViewMode = isViewMode;
            this.InOut = "O";
            this.AdvanceType = "A";
            this.SupplyTypeID = Dorleno.SupplyTypeID.INTRASTATE;
            BuildTable();
        }

        /// <summary>
        /// Replaces T with a new, empty table. Its columns include the HSNNAME and MAINTAXNAME
        /// display names alongside the stored IDs and amounts.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn T1 = new DataColumn("HSN", typeof(int));
            T.Columns.Add(T1);

            T1 = new DataColumn("HSNNAME", typeof(string));
            T.Columns.Add(T1);

            T1 = new DataColumn("GS", typeof(string));
            T.Columns.Add(T1);

            T1 = new DataColumn("TAXABLE", typeof(decimal));
            T.Columns.Add(T1);

            T1 = new DataColumn("MAINTAX", typeof(int));
            T.Columns.Add(T1);

            T1 = new DataColumn("MAINTAXNAME", typeof(string));
            T.Columns.Add(T1);

            T1 = new DataColumn("CESS", typeof(decimal));
            T.Columns.Add(T1);

            T1 = new DataColumn("SPLCESS", typeof(decimal));
            T.Columns.Add(T1);

            T1 = new DataColumn("NONADVOLCESS", typeof(decimal));
            T.Columns.Add(T1);
        }

        /// <summary>
        /// Returns a new table in the stored form and leaves T unchanged. The name columns are
        /// dropped, and GS becomes "G" for "Goods" and "S" for any other value, reversing the
        /// mapping in ReadAdvance.
        /// </summary>
        public DataTable GetTable()
        {
            DataTable T1 = new DataTable();

            DataColumn T2 = new DataColumn("HSN", typeof(int));
            T1.Columns.Add(T2);

            T2 = new DataColumn("GS", typeof(string));
            T1.Columns.Add(T2);

            T2 = new DataColumn("TAXABLE", typeof(decimal));
            T1.Columns.Add(T2);

            T2 = new DataColumn("MAINTAX", typeof(int));
            T1.Columns.Add(T2);

            T2 = new DataColumn("CESS", typeof(decimal));
            T1.Columns.Add(T2);

            T2 = new DataColumn("SPLCESS", typeof(decimal));
            T1.Columns.Add(T2);

            T2 = new DataColumn("NONADVOLCESS", typeof(decimal));
            T1.Columns.Add(T2);

            foreach (DataRow R in T.Rows)
            {
                DataRow R1 = T1.NewRow();
                R1["HSN"] = R["HSN"];
                R1["GS"] = (string)R["GS"] == "Goods" ? "G" : "S";
                R1["TAXABLE"] = R["TAXABLE"];
                R1["MAINTAX"] = R["MAINTAX"];
                R1["CESS"] = R["CESS"];
                R1["SPLCESS"] = R["SPLCESS"];
                R1["NONADVOLCESS"] = R["NONADVOLCESS"];

                T1.Rows.Add(R1);
            }

            return T1;
        }

        /// <summary>
        /// Rebuilds T from ADVANCE joined to HSN and MAINTAX to pick up the display names. Because
        /// the joins are inner joins, an ADVANCE row without a matching HSN or MAINTAX is left out.
        /// GS "G" becomes "Goods" and any other letter becomes "Service". The method returns true
        /// whenever it does not throw.
        /// </summary>
        public async Task<bool> ReadAdvance(
            SqlConnection Connection,
            int Trans,
            SqlTransaction ReadTransaction)
        {
            // Clearing first means a repeated read replaces the rows instead of appending to them.
            T.Rows.Clear();

            SqlCommand C = new SqlCommand(
                "SELECT A.*, H.HSN AS HSNNAME, M.NAME AS MAINTAXNAME FROM " +
                "ONEX.ADVANCE AS A INNER JOIN ONEX.HSN AS H ON A.HSN = H.ID INNER JOIN ONEX.MAINTAX AS M ON A.MAINTAX = M.ID " +
                "WHERE A.TRANS = @Trans;", Connection);
            C.Parameters.AddWithValue("@Trans", Trans);
            C.Transaction = ReadTransaction;

            DataTable Table = await AsyncSQL.GetTable(
            new SqlDataAdapter(C));

            if (Table.Rows.Count > 0)
            {
                foreach (DataRow R in Table.Rows)
                {
                    DataRow R1 = T.NewRow();

                    R1["HSN"] = R["HSN"];
                    R1["HSNNAME"] = R["HSNNAME"];

                    R1["GS"] = (string)R["GS"] == "G" ? "Goods" : "Service";

                    R1["TAXABLE"] = R["TAXABLE"];
                    R1["MAINTAX"] = R["MAINTAX"];
                    R1["MAINTAXNAME"] = R["MAINTAXNAME"];
                    R1["CESS"] = R["CESS"];
                    R1["SPLCESS"] = R["SPLCESS"];
                    R1["NONADVOLCESS"] = R["NONADVOLCESS"];

                    T.Rows.Add(R1);
                }
            }

            return true;
        }
    }
}
