using System;
using System.Collections.Generic;
using Xunit;

namespace Dorleno.Tests
{
    /// <summary>
    /// Rules behind the Miscellaneous jobs (BOM / job work report, project report, their
    /// drill-down details, serial item transactions) that run without WPF or SQL Server: the SQL
    /// text the report classes build over the document IDs.
    /// </summary>
    public class MiscellaneousTests
    {
        public MiscellaneousTests()
        {
            // Document IDs as the database creates them (TableRows insert order).
            Settings.Documents = new List<Document>
            {
                new Document { ID = 1, DType = "REC" },
                new Document { ID = 2, DType = "PAY" },
                new Document { ID = 10, DType = "STI" },
                new Document { ID = 11, DType = "STO" },
            };
            Settings.Operator = 7;
        }

        // BOM / job work report: "B" reads movements tied to the BOM, anything else to the job work.
        [Theory]
        [InlineData("B", "T.BOM = 5 AND (T.DOCUMENT = 10 OR T.DOCUMENT = 11)")]
        [InlineData("J", "T.JOBWORK = 5 AND (T.DOCUMENT = 10 OR T.DOCUMENT = 11)")]
        public void BOMJobReport_CollectsStockMovementsOfTheBOMOrJob(string bj, string where)
        {
            var sql = new BOMJOBSQL(bj, 5);
            Assert.Contains(where, sql.TransactionsSQL());
            Assert.StartsWith("INSERT INTO ONEX.REPORTA7 ", sql.TransactionsSQL());
        }

        // The planned BOM lines are laid over the actual movements: update matched goods, drop
        // them from the plan, then add the planned goods that never moved.
        [Fact]
        public void BOMJobReport_OverlaysPlannedLinesOnce()
        {
            string q = new BOMJOBSQL("B", 5).UpdateGoodsSQL();
            Assert.Contains("WHERE BJ = 'B' AND BOMJOB = 5;", q);
            int upd = q.IndexOf("UPDATE ONEX.REPORTB7 ");
            int del = q.IndexOf("DELETE FROM #BOMDETAIL WHERE GOODS IN (SELECT GOODS FROM ONEX.REPORTB7)");
            int ins = q.IndexOf("INSERT INTO ONEX.REPORTB7 ");
            Assert.True(upd >= 0 && upd < del && del < ins);
        }

        // Goods totals: inward on MAINSIDE C, outward on D, quantities turned into units.
        [Fact]
        public void BOMJobReport_GoodsTotalsSplitInwardOutwardInUnits()
        {
            string q = new BOMJOBSQL("B", 5).GoodsSQL();
            Assert.Contains("SUM(IIF(T.MAINSIDE = 'C', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS INWQ", q);
            Assert.Contains("SUM(IIF(T.MAINSIDE = 'D', I.AMOUNT, 0)) AS OUTA", q);
            Assert.Contains("FROM ONEX.REPORTA7 AS T", q);
        }

        // Project report: inventory rows (STI/STO) tagged I, finance rows (REC/PAY) tagged F.
        [Fact]
        public void ProjectReport_TagsInventoryAndFinanceRows()
        {
            var sql = new ProjectSQL(3);
            Assert.Contains("SELECT 'I', ", sql.InventorySQL());
            Assert.EndsWith("T.PROJECT = 3 AND (T.DOCUMENT = 10 OR T.DOCUMENT = 11)", sql.InventorySQL());
            Assert.Contains("SELECT 'F', ", sql.FinanceSQL());
            Assert.EndsWith("T.PROJECT = 3 AND (T.DOCUMENT = 1 OR T.DOCUMENT = 2)", sql.FinanceSQL());
        }

        // Project accounts: bank and cash rows are left out, credit is inward and debit outward.
        [Fact]
        public void ProjectReport_AccountsLeaveOutBankCash()
        {
            string q = new ProjectSQL(3).AccountsSQL();
            Assert.Contains("SUM(CREDIT) AS INWA, SUM(DEBIT) AS OUTA", q);
            Assert.Contains("WHERE T.TYPE = 'F' AND F.TYPE != 'B' GROUP BY F.ACCOUNT", q);
        }

        // Drill-down details (BJPDetails): one item in units, or one account without bank/cash.
        [Fact]
        public void Details_ItemRowsInUnitsAndAccountRowsWithoutBankCash()
        {
            string g = BJPDetailSQL.GoodsSQL("REPORTA7", "REPORTC7", 15);
            Assert.StartsWith("INSERT INTO ONEX.REPORTC7 ", g);
            Assert.Contains("IIF(I.DIVISION = 'Y', I.QUANTITY, I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1))", g);
            Assert.EndsWith("WHERE T.TYPE = 'I' AND I.GOODS = 15;", g);

            string a = BJPDetailSQL.AccountsSQL("REPORTA7", "REPORTC7", 40);
            Assert.EndsWith("WHERE T.TYPE = 'F' AND F.TYPE != 'B' AND F.ACCOUNT = 40;", a);
        }

        // Serial item transactions: posted lines of the item, amount and discount only if posted.
        [Fact]
        public void SerialItemTransactions_PostedLinesOfTheItem()
        {
            string q = MiscellaneousSQL.SNOTransSQL(42);
            Assert.Contains("IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0) AS AMOUNT", q);
            Assert.EndsWith("WHERE U.ITEM = 42 AND T.TYPE = 'R' AND T.DOCUMENT <= 11 ORDER BY T.TRANSORT;", q);
        }

        // Deleting a job, project or BoM (BOMJob): the procedure takes BOMJob's four parameters,
        // keeps a row that transactions use, and removes the BoM/job lines with it.
        [Fact]
        public void DeleteBJP_KeepsUsedRowsAndDropsLines()
        {
            string q = AuxiliarySQL.DeleteBJP();
            Assert.StartsWith("CREATE PROCEDURE ONEX.DELETEBJP (@OPERATOR INT, @SESSION INT, @TYPE CHAR(1), @ID INT)", q);
            Assert.Contains("IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE (@TYPE = 'J' AND JOBWORK = @ID) OR (@TYPE = 'P' AND PROJECT = @ID) OR (@TYPE NOT IN ('J', 'P') AND BOM = @ID))", q);
            Assert.Contains("DELETE FROM ONEX.BOMDETAIL WHERE BJ = @TYPE AND BOMJOB = @ID;", q);
            Assert.True(q.IndexOf("VALIDATESESSION") < q.IndexOf("ONEX.TRANS") && q.IndexOf("ONEX.TRANS") < q.IndexOf("DELETE FROM ONEX.JOB"));
        }
    }
}
