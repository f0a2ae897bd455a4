/*
 * Holds the finance rows (account, particulars, debit, credit and flags) that a document edits in
 * its grids, and turns a whole document into a balanced posting table. AddObject and ReNumber keep
 * the 1-based SNO sequence in step with list order. StartFinanceGrid binds such a list to a DGrid
 * with a particulars column, an optional expense flag, and debit and credit columns. GetTable
 * gathers inventory totals per account, charge, GST and other rows, round-off and the party net
 * into one DataTable, drops empty rows, checks that debits equal credits and fills contra
 * accounts. GetRowType and GetFinanceRowType translate between row kinds and the one-letter TYPE
 * codes stored in that table.
 */
using Dorleno.Printing;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorleno
{
    /// <summary>
    /// One row of a finance grid; an Account of 0 means no account has been chosen, which GetTable
    /// rejects for rows that carry an amount.
    /// </summary>
    public class FinanceObject
    {
        /// <summary>
        /// Appends a blank row and renumbers the whole list, so the new row's SNO equals the new
        /// list count; for example, the third row gets 3.
        /// </summary>
        public static void AddObject(List<Object> list)
        {
            list.Add(new FinanceObject());
            ReNumber(list);
        }

        /// <summary>
        /// Returns a row to the same blank values as the property initializers; SNO and Cash are
        /// left as they are, so a reset row keeps its place in the numbering.
        /// </summary>
        public void Reset()
        {
            Account = 0;
            Name = "";
            Debit = 0;
            Credit = 0;
            Automatic = "N";
            Expense = "N";
            Narration = "";
        }

        /// <summary>
        /// Numbers rows 1, 2, 3 and so on in list order, and calling it after inserts or removals
        /// keeps SNO matching position. Every element must be a FinanceObject, because the cast
        /// throws InvalidCastException otherwise.
        /// </summary>
        public static void ReNumber(List<Object> list)
        {
            int count = 0;
            for (int i = 0; i < list.Count; i++)
            {
                ((FinanceObject)list[i]).SNO = ++count;
            }
        }

        /// <summary>
        /// Builds the columns in display order, then sets the list as the data source, attaches the
        /// GenBox key and data handlers for editable grids, and starts the grid last.
        /// </summary>
        public static void StartFinanceGrid(Documents.GenBox genBox, DGrid grid, List<Object> list)
        {
            // The particulars column edits Name and fills the remaining grid width.
            DGridColumn c = new DGridColumn(DGridColumnType.TextBox, grid);
            c.DataType = DGridDataType.String;
            c.Header = "Particulars";
            c.Footer = "";
            c.FieldName = "Name";
            c.FillGrid = true;
            grid.Columns.Add(c);

            if (list == genBox.OtherList && genBox.Document.DType == "SUI" || genBox.Document.DType == "CNI")
            {
                // The E column shows Expense as a checkbox: "Y" reads as checked and any other
                // value as unchecked, and mouse clicks do not toggle it.
                c = new DGridColumn(DGridColumnType.CheckBox, grid);
                c.DataType = DGridDataType.String;
                c.Header = "E";
                c.ToolTip = "Other Expenses\n(Landed Cost Calculation)";
                c.FieldName = "Expense";
                c.GetBool = (g) => { return g == "Y" ? true : false; };
                c.AllowMouseClick = false;
                c.VerticalContentAlignment = VerticalAlignment.Center;
                c.HorizontalContentAlignment = HorizontalAlignment.Center;
                grid.Columns.Add(c);
            }

            // Debit uses the global decimal places and number format, and typed input passes
            // through Utility.CoerceDecimal.
            c = new DGridColumn(DGridColumnType.TextBox, grid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Debit";
            c.Footer = "";
            c.FieldName = "Debit";
            c.Decimals = Settings.Global.Decimals;
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(c);

            // Credit has the same settings as Debit, so both sides round and display alike.
            c = new DGridColumn(DGridColumnType.TextBox, grid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Credit";
            c.Footer = "";
            c.FieldName = "Credit";
            c.Decimals = Settings.Global.Decimals;
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(c);

            grid.BrowseData = new BrowseList(grid, list);
            // Key and data handlers are attached only to editable grids; a read-only grid gets
            // none.
            if (grid.Editable)
            {
                grid.ProcessKey = genBox.ProcessKeys.OtherGridProcessKey;
                grid.ProcessData = genBox.ProcessKeys.OtherGridProcessData;
            }

            // Start is called only after all columns, the data source and any handlers are
            // assigned.
            grid.Start();
        }

        /// <summary>
        /// Maps a row kind to the one-letter TYPE code; any kind without its own case, such as
        /// Other, gives "O".
        /// </summary>
        public static String GetRowType(FinanceRowType financeRowType)
        {
            switch (financeRowType)
            {
                case FinanceRowType.Charge: return "C";
                case FinanceRowType.GST: return "G";
                case FinanceRowType.Party: return "P";
                case FinanceRowType.RoundOff: return "R";
                case FinanceRowType.Inventory: return "I";
                case FinanceRowType.BankCash: return "B";
                default: return "O";
            }
        }

        /// <summary>
        /// Reverses GetRowType. Any unrecognised or null code, for example "X", gives Other, so
        /// feeding the result of GetRowType back in returns the same kind for each listed case.
        /// </summary>
        public static FinanceRowType GetFinanceRowType(string type)
        {
            switch (type)
            {
                case "C": return FinanceRowType.Charge;
                case "G": return FinanceRowType.GST;
                case "P": return FinanceRowType.Party;
                case "R": return FinanceRowType.RoundOff;
                case "I": return FinanceRowType.Inventory;
                case "B": return FinanceRowType.BankCash;
                default: return FinanceRowType.Other;
            }
        }

        /// <summary>
        /// Builds the posting table for document G and throws a DorlenoException with a user
        /// message on any missing account, missing amount, negative total or unbalanced entry. NAME
        /// is added only when WithName is true.
        /// </summary>
        public static System.Data.DataTable GetTable(Documents.GenBox G, Boolean WithName = false)
        {
            // Columns are declared before any rows are added. NAME exists only when WithName is
            // true, which is why every later NAME write checks the same flag.
            System.Data.DataTable t = new System.Data.DataTable();

            System.Data.DataColumn c = new System.Data.DataColumn("TYPE", typeof(String));
            t.Columns.Add(c);

            c = new System.Data.DataColumn("AUTOMATIC", typeof(String));
            t.Columns.Add(c);

            c = new System.Data.DataColumn("ACCOUNT", typeof(int));
            t.Columns.Add(c);

            if (WithName)
            {
                c = new System.Data.DataColumn("NAME", typeof(String));
                t.Columns.Add(c);
            }

            // OACCOUNT holds the contra account and starts at 0; it is filled only at the end,
            // once the debit and credit sides are known.
            c = new System.Data.DataColumn("OACCOUNT", typeof(int));
            t.Columns.Add(c);
            c = new System.Data.DataColumn("SUBACCOUNT", typeof(int));
            t.Columns.Add(c);

            c = new System.Data.DataColumn("DEBIT", typeof(decimal));
            t.Columns.Add(c);
            c = new System.Data.DataColumn("CREDIT", typeof(decimal));
            t.Columns.Add(c);
            c = new System.Data.DataColumn("RECONCILED", typeof(String));
            t.Columns.Add(c);
            c = new System.Data.DataColumn("RECONDATE", typeof(DateTime));
            t.Columns.Add(c);

            c = new System.Data.DataColumn("EXPENSE", typeof(String));
            t.Columns.Add(c);
            c = new System.Data.DataColumn("NARRATION", typeof(String));
            t.Columns.Add(c);

            // COUNTER is a 1-based sequence that is assigned only after the empty rows have been
            // removed.
            c = new System.Data.DataColumn("COUNTER", typeof(int));
            t.Columns.Add(c);

            // Inventory lines post only when the tax panel's AmountPost box is checked, and free
            // lines or lines without goods are skipped.
            if (G.TaxPanel.AmountPost.IsChecked == true)
            {
                foreach (InvetoryObject io in G.MainList)
                {
                    if (io.HasGoods && io.Free == "N")
                    {
                        // A zero amount is allowed only for a manually taxable line with a nonzero
                        // taxable value; otherwise the error names the line.
                        if (io.amount == 0)
                        {
                            if (io.ManualTaxable == "N" || io.Taxable == 0)
                                throw new DorlenoException(io.Name + "\nAmount is zero !");
                        }
                        if (io.Account == 0)
                        {
                            throw new DorlenoException(io.Name + "\nNo account selected !");
                        }
                        // Lines that share an account merge into one row; for example, lines of
                        // 100 and 250 on account 12 give a single row of 350.
                        System.Data.DataRow row = null;
                        foreach (System.Data.DataRow t1 in t.Rows)
                        {
                            if ((int)t1["ACCOUNT"] == io.Account)
                            {
                                row = t1;
                                break;
                            }
                        }
                        if (row == null)
                        {
                            row = t.NewRow();
                            row["ACCOUNT"] = io.Account;
                            if (WithName)
                            {
                                row["NAME"] = io.AccountName;
                            }

                            row["OACCOUNT"] = 0;
                            row["DEBIT"] = 0;
                            row["CREDIT"] = 0;
                            row["TYPE"] = GetRowType(FinanceRowType.Inventory);
                            row["AUTOMATIC"] = "N";
                            row["SUBACCOUNT"] = 0;
                            row["RECONCILED"] = "N";
                            row["RECONDATE"] = DBNull.Value;
                            row["EXPENSE"] = "N";
                            row["NARRATION"] = "";
                            t.Rows.Add(row);
                        }
                        // Inventory goes on the side opposite the party: with MainSide "D" the
                        // party is debited, so inventory is credited.
                        if (G.Document.MainSide == "D")
                            row["CREDIT"] = (decimal)row["CREDIT"] + io.amount;
                        else
                            row["DEBIT"] = (decimal)row["DEBIT"] + io.amount;
                    }
                } //Foreach
            }
            // Charge and GST rows are copied as they are and marked automatic, with no validation;
            // any zero rows among them are removed later.
            foreach (FinanceObject f in G.ChargeList)
            {
                System.Data.DataRow row = t.NewRow();
                row["ACCOUNT"] = f.Account;
                if (WithName)
                {
                    row["NAME"] = f.Name;
                }

                row["OACCOUNT"] = 0;
                row["DEBIT"] = f.Debit;
                row["CREDIT"] = f.Credit;
                row["TYPE"] = GetRowType(FinanceRowType.Charge);
                row["AUTOMATIC"] = "Y";
                row["SUBACCOUNT"] = 0;
                row["RECONCILED"] = "N";
                row["RECONDATE"] = DBNull.Value;
                row["EXPENSE"] = "N";
                row["NARRATION"] = "";
                t.Rows.Add(row);
            }
            foreach (FinanceObject f in G.GSTList)
            {
                System.Data.DataRow row = t.NewRow();
                row["ACCOUNT"] = f.Account;
                if (WithName)
                {
                    row["NAME"] = f.Name;
                }

                row["OACCOUNT"] = 0;
                row["DEBIT"] = f.Debit;
                row["CREDIT"] = f.Credit;
                row["TYPE"] = GetRowType(FinanceRowType.GST);
                row["AUTOMATIC"] = "Y";
                row["SUBACCOUNT"] = 0;
                row["RECONCILED"] = "N";
                row["RECONDATE"] = DBNull.Value;
                row["EXPENSE"] = "N";
                row["NARRATION"] = "";
                t.Rows.Add(row);
            }
            foreach (FinanceObject f in G.OtherList)
            {
                // Other rows with neither an account nor an amount are blank grid lines and are
                // skipped, while any partly filled row stops the build.
                if (f.Account > 0 || f.Debit > 0 || f.Credit > 0)
                {
                    if (f.Account > 0)
                    {
                        if (f.Debit > 0 || f.Credit > 0)
                        {
                            System.Data.DataRow row = t.NewRow();
                            row["ACCOUNT"] = f.Account;
                            if (WithName)
                            {
                                row["NAME"] = f.Name;
                            }

                            row["OACCOUNT"] = 0;
                            row["DEBIT"] = f.Debit;
                            row["CREDIT"] = f.Credit;
                            row["TYPE"] = GetRowType(FinanceRowType.Other);
                            row["AUTOMATIC"] = f.Automatic;
                            row["SUBACCOUNT"] = 0;
                            row["RECONCILED"] = "N";
                            row["RECONDATE"] = DBNull.Value;
                            row["EXPENSE"] = f.Expense;
                            row["NARRATION"] = "";
                            t.Rows.Add(row);
                        }
                        else
                        {
                            throw new DorlenoException(f.Name + "\nNo amount !");
                        }
                    }
                    else
                    {
                        // The message shows the combined amount; for example, a debit of 0 and a
                        // credit of 50 shows 50 in the global number format.
                        throw new DorlenoException((f.Debit + f.Credit).ToString(Settings.Global.NumberFormat) + "\nNo account selected !");
                    }
                }
            }
            // A positive round-off goes on the side opposite the party and a negative one on the
            // party's side; for example, with MainSide "D" a value of -0.40 becomes a debit of
            // 0.40.
            if (G.RoundOff.Amount != 0)
            {
                // A nonzero round-off needs the RoundOff special account, and the build fails
                // without it.
                SpecialAccount sa = SpecialAccount.GetSpecialAccount(SpecialAccountType.RoundOff);
                if (sa != null)
                {
                    System.Data.DataRow row = t.NewRow();
                    row["ACCOUNT"] = sa.ID;
                    if (WithName)
                    {
                        row["NAME"] = sa.Name;
                    }

                    row["OACCOUNT"] = 0;

                    if (G.Document.MainSide == "D")
                    {
                        if (G.RoundOff.Amount > 0)
                        {
                            row["CREDIT"] = G.RoundOff.Amount;
                            row["DEBIT"] = 0;
                        }
                        else
                        {
                            row["DEBIT"] = Math.Abs(G.RoundOff.Amount);
                            row["CREDIT"] = 0;
                        }
                    }
                    else
                    {
                        if (G.RoundOff.Amount > 0)
                        {
                            row["DEBIT"] = G.RoundOff.Amount;
                            row["CREDIT"] = 0;
                        }
                        else
                        {
                            row["CREDIT"] = Math.Abs(G.RoundOff.Amount);
                            row["DEBIT"] = 0;
                        }
                    }
                    row["TYPE"] = GetRowType(FinanceRowType.RoundOff);
                    row["AUTOMATIC"] = "Y";
                    row["SUBACCOUNT"] = 0;
                    row["RECONCILED"] = "N";
                    row["RECONDATE"] = DBNull.Value;
                    row["EXPENSE"] = "N";
                    row["NARRATION"] = "";
                    t.Rows.Add(row);
                }
                else
                {
                    throw new DorlenoException("Could not find Round Off account !");
                }
            }
            // This check runs before the net checks, so a missing party fails even when Net is
            // zero.
            if (G.Account.ID == 0)
            {
                throw new DorlenoException("Party account is not selected !");
            }
            // A zero net adds no party row, and a negative net is rejected.
            if (G.Net > 0)
            {
                System.Data.DataRow row = t.NewRow();
                row["ACCOUNT"] = G.Account.ID;
                if (WithName)
                {
                    row["NAME"] = G.Account.EntityName;
                }

                row["OACCOUNT"] = 0;

                if (G.Document.MainSide == "D")
                {
                    row["DEBIT"] = G.Net;
                    row["CREDIT"] = 0;
                }
                else
                {
                    row["CREDIT"] = G.Net;
                    row["DEBIT"] = 0;
                }

                row["TYPE"] = GetRowType(FinanceRowType.Party);
                row["AUTOMATIC"] = "N";
                // Only the party row carries the subaccount and reconciliation. It is marked
                // reconciled only when the box is checked and a date is set; otherwise RECONCILED
                // stays "N" with a null date.
                row["SUBACCOUNT"] = G.GeneralPanel.Subaccount.ID;
                row["RECONCILED"] = "N";
                row["RECONDATE"] = DBNull.Value;
                if (G.GeneralPanel.Reconciled.IsChecked == true)
                {
                    if (G.GeneralPanel.ReconDate.Date.HasValue)
                    {
                        row["RECONCILED"] = "Y";
                        row["RECONDATE"] = G.GeneralPanel.ReconDate.Date.Value;
                    }
                }
                row["EXPENSE"] = "N";
                row["NARRATION"] = "";
                t.Rows.Add(row);
            }
            else if (G.Net < 0)
            {
                throw new DorlenoException(G.Net.ToString(Settings.Global.NumberFormat) + "\nInvalid Total Amount !");
            }
            // Walks backward so that removing a row does not shift rows still to be visited; rows
            // with both sides at zero are dropped.
            for (int i = t.Rows.Count - 1; i >= 0; i--)
            {
                System.Data.DataRow row1 = t.Rows[i];
                if ((decimal)row1["DEBIT"] == 0 && (decimal)row1["CREDIT"] == 0)
                {
                    t.Rows.Remove(row1);
                }
            }
            // dc and ccount count the debit and credit rows, and dcAccount and ccAccount keep the
            // last account seen on each side, which is the only one when that side's count is 1.
            int dc = 0;
            int dcAccount = 0;
            int ccount = 0;
            int ccAccount = 0;
            decimal dcTotal = 0;
            decimal ccTotal = 0;
            int count = 0;
            foreach (System.Data.DataRow t1 in t.Rows)
            {
                // A row with a positive debit counts as debit, and every other remaining row
                // counts as credit.
                if ((decimal)t1["DEBIT"] > 0)
                {
                    dc++;
                    dcAccount = (int)t1["ACCOUNT"];
                    dcTotal += (decimal)t1["DEBIT"];
                }
                else
                {
                    ccount++;
                    ccAccount = (int)t1["ACCOUNT"];
                    ccTotal += (decimal)t1["CREDIT"];
                }

                t1["COUNTER"] = ++count;
            }
            // The totals must match exactly as decimals, with no tolerance allowed.
            if (dcTotal != ccTotal)
            {
                throw new DorlenoException("Debit Total : " + dcTotal.ToString(Settings.Global.NumberFormat) + "\nCredit Total : " + ccTotal.ToString(Settings.Global.NumberFormat) + "\n\nTotals are not equal !");
            }
            // With one debit row, every credit row gets that debit account as its contra. For
            // example, a party debit of 1180 against sales of 1000 and GST of 180 sets OACCOUNT on
            // both credit rows to the party account.
            if (dc == 1)
            {
                foreach (System.Data.DataRow row in t.Rows)
                {
                    if ((decimal)row["CREDIT"] > 0)
                    {
                        row["OACCOUNT"] = dcAccount;
                    }
                }
            }
            // Applies the same rule for a single credit row; when both sides have several rows,
            // OACCOUNT stays 0 on every row.
            if (ccount == 1)
            {
                foreach (System.Data.DataRow row in t.Rows)
                {
                    if ((decimal)row["DEBIT"] > 0)
                    {
                        row["OACCOUNT"] = ccAccount;
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// The 1-based position assigned by ReNumber.
        /// </summary>
        public int SNO { get; set; }
        public int Account { get; set; }
        public string Name { get; set; } = "";
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        /// <summary>
        /// Automatic and Expense hold "Y" or "N" and are copied into AUTOMATIC and EXPENSE for
        /// other rows.
        /// </summary>
        public string Automatic { get; set; } = "N";
        public string Expense { get; set; } = "N";
        public string Cash { get; set; } = "N";
        public string Narration { get; set; } = "";
    }
}
