/*
 * Tests check financial statement, ledger balance and GST return arithmetic on small hand-built
 * DataTables instead of database queries. Statement creates a FinancialStatement without running
 * its constructor and fills Groups, Accounts and Summary with a tiny ledger. BuildReport then
 * writes amounts back into those same tables, so each test builds its own instance. Balances gives
 * an account with a credit opening and four movements, shared by the daily and period tests.
 * TaxRow makes a one-row table whose columns feed the GSTR-1 row helpers, and the last tests check
 * generated text: a date string and a SQL query.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using Dorleno.FinancialReports;
using Xunit;

namespace Dorleno.Tests
{
    public class ReportsTests
    {
        // ---------- Financial statements: profit and loss and balance sheet arithmetic ----------

        private static FinancialStatement Statement(bool isBeginAll)
        {
            // The constructor copies Finalisation's tables through Utility (WPF statics), so the
            // tables are laid here instead.
            var fs = (FinancialStatement)RuntimeHelpers.GetUninitializedObject(typeof(FinancialStatement));
            // Groups 1 to 4 are top-level (PARENT 0), one for each report side. Group 5 sits under
            // asset group 1, so a test can see a sub-group amount carried up to its parent.
            fs.Groups = new DataTable();
            fs.Groups.Columns.Add("ID", typeof(int));
            fs.Groups.Columns.Add("PARENT", typeof(int));
            fs.Groups.Columns.Add("REPORTSIDE", typeof(string));
            fs.Groups.Columns.Add("AMOUNT", typeof(decimal));
            fs.Groups.Rows.Add(1, 0, "A", 0m);
            fs.Groups.Rows.Add(2, 0, "L", 0m);
            fs.Groups.Rows.Add(3, 0, "I", 0m);
            fs.Groups.Rows.Add(4, 0, "E", 0m);
            fs.Groups.Rows.Add(5, 1, "A", 0m);

            // Account 11 has type "I", account 15 type "A" and the rest "G". Every AMOUNT starts
            // at 0, so whatever the asserts read was written by BuildReport.
            fs.Accounts = new DataTable();
            fs.Accounts.Columns.Add("ID", typeof(int));
            fs.Accounts.Columns.Add("AGROUP", typeof(int));
            fs.Accounts.Columns.Add("TYPE", typeof(string));
            fs.Accounts.Columns.Add("AMOUNT", typeof(decimal));
            fs.Accounts.Rows.Add(10, 5, "G", 0m); // cash
            fs.Accounts.Rows.Add(11, 5, "I", 0m); // stock
            fs.Accounts.Rows.Add(12, 2, "G", 0m); // capital
            fs.Accounts.Rows.Add(13, 3, "G", 0m); // sales
            fs.Accounts.Rows.Add(14, 4, "G", 0m); // rent
            fs.Accounts.Rows.Add(15, 2, "A", 0m); // profit and loss

            fs.Summary = new DataTable();
            fs.Summary.Columns.Add("ACCOUNT", typeof(int));
            fs.Summary.Columns.Add("OPENING", typeof(decimal));
            fs.Summary.Columns.Add("DEBIT", typeof(decimal));
            fs.Summary.Columns.Add("CREDIT", typeof(decimal));
            fs.Summary.Columns.Add("CLOSING", typeof(decimal));
            // CLOSING is OPENING + DEBIT - CREDIT, with credit balances negative: cash 100 + 600 -
            // 200 = 500, and sales -50 - 500 = -550.
            fs.Summary.Rows.Add(10, 100m, 600m, 200m, 500m);
            fs.Summary.Rows.Add(11, 0m, 0m, 0m, 0m);
            fs.Summary.Rows.Add(12, -300m, 0m, 0m, -300m);
            fs.Summary.Rows.Add(13, -50m, 0m, 500m, -550m);
            fs.Summary.Rows.Add(14, 20m, 200m, 0m, 220m);
            fs.Summary.Rows.Add(15, -40m, 10m, 0m, -30m);

            // Closing stock is not in Summary and stock account 11 is all zeros, so group 5's
            // expected 650 is cash 500 plus this 150.
            fs.ClosingStock = 150m;
            fs.IsBeginAll = isBeginAll;
            return fs;
        }

        /// <summary>
        /// Reads AMOUNT from the row with the given ID. A missing ID leaves Select empty, so the
        /// [0] index throws and the test fails.
        /// </summary>
        private static decimal Amount(DataTable t, int id) =>
            (decimal)t.Select("ID = " + id)[0]["AMOUNT"];

        [Theory]
        // Not the first year: income/expense openings go to the profit and loss opening.
        [InlineData(false, 500, 70, 300)]
        // First year: the openings stay in the accounts' own amounts.
        [InlineData(true, 550, 40, 330)]
        public void BuildReport_FlipsProfitAndLossAndBubblesToGroups(bool beginAll, decimal sales, decimal pandlOpening, decimal pandlCurrent)
        {
            var fs = Statement(beginAll);

            Assert.True(fs.BuildReport());

            // Sales is reported positive: 500 is the period's credit alone, while 550 also takes
            // in the -50 opening.
            Assert.Equal(sales, Amount(fs.Accounts, 13));
            // Without BeginAll, the expected 70 is the P&L account's -40 flipped to 40, plus the
            // sales opening 50, less the rent opening 20; with BeginAll only the 40 remains.
            // Closing 360 is opening + current + appropriations in both cases: 70 + 300 - 10 and
            // 40 + 330 - 10.
            Assert.Equal(pandlOpening, fs.PANDLOpening);
            Assert.Equal(pandlCurrent, fs.PANDLCurrent);
            // The P&L account's own debit of 10 shows up as appropriations of -10.
            Assert.Equal(-10m, fs.PANDLAppropriations);
            Assert.Equal(360m, fs.PANDLClosing);
            Assert.Equal(360m, Amount(fs.Accounts, 15));
            // Cash 500 and closing stock 150 reach the sub-group and its parent.
            Assert.Equal(650m, Amount(fs.Groups, 5));
            Assert.Equal(650m, Amount(fs.Groups, 1));
            // Capital 300 plus the profit and loss balance.
            Assert.Equal(660m, Amount(fs.Groups, 2));
            // The top expenditure group takes the period result so it balances income.
            Assert.Equal((beginAll ? 220m : 200m) + pandlCurrent, Amount(fs.Groups, 4));
        }

        [Fact]
        public void ReverseAdjustments_TakesAdjustmentsOutOnce()
        {
            var fs = Statement(false);
            fs.Adjustments = new DataTable();
            fs.Adjustments.Columns.Add("ACCOUNT", typeof(int));
            fs.Adjustments.Columns.Add("DEBIT", typeof(decimal));
            fs.Adjustments.Columns.Add("CREDIT", typeof(decimal));
            fs.Adjustments.Rows.Add(10, 100m, 40m);

            // The second call must change nothing: the asserts expect the figures after a single
            // reversal.
            fs.ReverseAdjustments();
            fs.ReverseAdjustments();

            DataRow cash = fs.Summary.Select("ACCOUNT = 10")[0];
            // Debit is 600 - 100 = 500 and credit is 200 - 40 = 160. Closing is recomputed from
            // the opening: 100 + 500 - 160 = 440.
            Assert.Equal(500m, (decimal)cash["DEBIT"]);
            Assert.Equal(160m, (decimal)cash["CREDIT"]);
            Assert.Equal(440m, (decimal)cash["CLOSING"]);
        }

        // ---------- Ledger balances by period ----------

        private static AccountBalances Balances()
        {
            // The opening of -200 is a credit balance. Negative balances are reported as "Cr" and
            // positive ones as "Dr", with the amount unsigned.
            var b = new AccountBalances(1, "Cash", -1) { OpeningBalance = -200m };
            b.Movements = new DataTable();
            b.Movements.Columns.Add("DATE", typeof(DateTime));
            b.Movements.Columns.Add("DEBIT", typeof(decimal));
            b.Movements.Columns.Add("CREDIT", typeof(decimal));
            b.Movements.Rows.Add(new DateTime(2024, 1, 1), 50m, 10m);
            b.Movements.Rows.Add(new DateTime(2024, 1, 3), 0m, 100m);
            // A second movement on 3 January, to check that same-day movements merge into one
            // daily row.
            b.Movements.Rows.Add(new DateTime(2024, 1, 3), 30m, 0m);
            b.Movements.Rows.Add(new DateTime(2024, 1, 10), 500m, 0m);
            return b;
        }

        [Fact]
        public void Daily_OneRowPerDayWithBalanceCarriedForward()
        {
            // Days without movements get no row, so four movements on three days give three rows.
            var rows = Balances().Daily();

            Assert.Equal(3, rows.Count);
            Assert.Equal((200m, "Cr", 50m, 10m, 160m, "Cr"), (rows[0].Opening, rows[0].OSide, rows[0].Debit, rows[0].Credit, rows[0].Closing, rows[0].CSide));
            // On 3 January, -160 + 30 - 100 = -230, reported as 230 Cr.
            Assert.Equal((160m, "Cr", 30m, 100m, 230m, "Cr"), (rows[1].Opening, rows[1].OSide, rows[1].Debit, rows[1].Credit, rows[1].Closing, rows[1].CSide));
            // The 500 debit on 10 January takes -230 to 270, so the side turns to "Dr".
            Assert.Equal((230m, "Cr", 270m, "Dr"), (rows[2].Opening, rows[2].OSide, rows[2].Closing, rows[2].CSide));
        }

        [Fact]
        public void GetRows_MovementsBeforeThePeriodGoIntoItsOpening()
        {
            // The period 2 to 5 January leaves the 1 January movement before it and the 10 January
            // movement after it.
            var periods = new System.Collections.Generic.List<Tuple<DateTime, DateTime>>
            {
                new(new DateTime(2024, 1, 2), new DateTime(2024, 1, 5))
            };

            var row = Assert.Single(Balances().GetRows(periods));

            // The opening is -200 + 50 - 10 = -160. Only the two 3 January movements fall inside
            // the period, and the 10 January debit stays out of the closing.
            Assert.Equal(160m, row.Opening);
            Assert.Equal(30m, row.Debit);
            Assert.Equal(100m, row.Credit);
            Assert.Equal(230m, row.Closing);
            Assert.Equal("Cr", row.CSide);
        }

        // ---------- GSTR-1 rows (TaxMatrix row helpers) and CSV text ----------

        private static DataRow TaxRow(string docTaxable = "Y", string free = "N", string taxFree = "N", string rcm = "N",
            int document = 7, string nonGst = "N", object gst = null)
        {
            var t = new DataTable();
            t.Columns.Add("DOCTAXABLE", typeof(string));
            t.Columns.Add("TAXPOST", typeof(string));
            t.Columns.Add("FREE", typeof(string));
            t.Columns.Add("TAXFREE", typeof(string));
            t.Columns.Add("RCM", typeof(string));
            t.Columns.Add("DOCUMENT", typeof(int));
            t.Columns.Add("TAXABLE", typeof(decimal));
            t.Columns.Add("RCMTAXABLE", typeof(decimal));
            t.Columns.Add("NONGST", typeof(string));
            t.Columns.Add("GSTNAME", typeof(string));
            t.Columns.Add("GST", typeof(decimal));
            t.Columns.Add("NUMBER", typeof(string));
            t.Columns.Add("PARTY", typeof(string));
            t.Columns.Add("QUANTITY", typeof(decimal));
            t.Columns.Add("CONVERSION", typeof(decimal));
            // The defaults give an ordinary taxable outward row: DOCUMENT 7, TAXABLE 1000,
            // RCMTAXABLE 900, and a null gst becomes 18. NUMBER, PARTY and GSTNAME carry commas
            // and outer spaces for the CSV and name tests.
            return t.Rows.Add(docTaxable, "Y", free, taxFree, rcm, document, 1000m, 900m, nonGst, " GST 18% ",
                gst ?? (object)18m, "INV,12 ", " Acme, Ltd ", 24m, 12m);
        }

        [Theory]
        [InlineData("Y", "N", "N", "N", 7, 1000)]   // ordinary outward line
        [InlineData("N", "N", "N", "N", 7, 0)]      // document not taxable
        [InlineData("Y", "Y", "N", "N", 7, 0)]      // free goods are left out
        [InlineData("Y", "Y", "Y", "N", 7, 1000)]   // ... unless marked tax free
        [InlineData("Y", "N", "N", "Y", 7, 900)]    // RCM outward reads RCMTAXABLE
        [InlineData("Y", "N", "N", "Y", 5, 1000)]   // RCM inward keeps TAXABLE
        public void GetTaxable_FollowsCandidateAndRcmRules(string docTaxable, string free, string taxFree, string rcm, int document, decimal expected)
        {
            Assert.Equal(expected, TaxRow(docTaxable, free, taxFree, rcm, document).GetTaxable());
        }

        [Theory]
        [InlineData("N", 18.0, "GST 18%", false, true)]
        [InlineData("N", 0.0, "GST 18%", true, true)]
        [InlineData("N", null, "GST 18%", true, false)]   // no rate: nil rated, not zero-or-more taxed
        [InlineData("Y", 18.0, "", false, false)]          // non-GST rows have no GST name or rate class
        public void GstRateClass_OfARow(string nonGst, double? gst, string gstName, bool nilRated, bool zeroOrMore)
        {
            // A missing rate is passed as DBNull rather than null, because null would fall back to
            // TaxRow's default of 18.
            DataRow r = TaxRow(nonGst: nonGst, gst: gst.HasValue ? (object)(decimal)gst.Value : DBNull.Value);

            Assert.Equal(gstName, r.GetGSTName());
            Assert.Equal(nilRated, r.IsNilRated());
            Assert.Equal(zeroOrMore, r.IsZeroOrMoreTaxed());
        }

        [Fact]
        public void CsvFields_HaveNoCommasAndQuantityIsInUnits()
        {
            DataRow r = TaxRow();

            // Each comma becomes a space and the outer spaces are trimmed, so "Acme, Ltd" keeps
            // two spaces inside.
            Assert.Equal("INV 12", r.GetNumber());
            Assert.Equal("Acme  Ltd", r.GetParty());
            // QUANTITY 24 divided by CONVERSION 12 gives 2 units.
            Assert.Equal(2m, r.GetQuantityInUnit());
        }

        [Fact]
        public void IsECom_NullEcomCountsAsNoOperator()
        {
            var t = new DataTable();
            t.Columns.Add("ECOM", typeof(string));

            // A DBNull ECOM means no operator.
            Assert.False(TaxMatrix.IsECom(t.Rows.Add(DBNull.Value)));
            Assert.True(TaxMatrix.IsECom(t.Rows.Add("29ABCDE1234F1Z5")));
        }

        [Fact]
        public void ReturnFileDate_IsDayMonthYear()
        {
            // The format is a two-digit day, a three-letter month name and a four-digit year.
            Assert.Equal("05Mar2024", TaxReturns.GetDateString(new DateTime(2024, 3, 5)));
        }

        // ---------- Stock value pivot ----------

        // The positive-stock filter reads GL.CSTOCK, so the goods list subquery must select it.
        [Fact]
        public void PivotInventoryValue_PositiveFilter_SubquerySelectsClosingStock()
        {
            string q = ValuationSQL.PivotInventoryValue("LOCATION", 0, "", 0, 0, 0, true, "");
            // Cuts out the column list between the first "(SELECT " (8 characters) and " FROM
            // #GOODSLIST". Splitting on ", " then requires one selected column to be exactly
            // CSTOCK.
            string columns = q.Substring(q.IndexOf("(SELECT ") + 8, q.IndexOf(" FROM #GOODSLIST") - q.IndexOf("(SELECT ") - 8);

            Assert.Contains("GL.CSTOCK != 0", q);
            Assert.Contains("CSTOCK", columns.Split(", "));
        }
    }
}
