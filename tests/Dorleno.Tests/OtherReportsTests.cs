using System;
using System.Data;
using Dorleno.OtherReports;
using Xunit;

namespace Dorleno.Tests
{
    public class OtherReportsTests
    {
        // CustSup footers: totals of a period's query rows, DBNull counting as 0; a second call
        // starts again from 0 rather than adding to the last totals.
        [Fact]
        public void CustSup_GetTotals_SumsRowsAndSkipsDBNull()
        {
            DataTable rows = new DataTable();
            rows.Columns.Add("ID", typeof(int));
            rows.Columns.Add("QUANTITY", typeof(decimal));
            rows.Columns.Add("AMOUNT", typeof(decimal));
            rows.Rows.Add(1, 2.5M, 100.25M);
            rows.Rows.Add(2, DBNull.Value, 50M);
            rows.Rows.Add(3, 4M, DBNull.Value);

            ReportPeriod P = new() { T = rows };
            P.GetTotals();
            P.GetTotals();

            Assert.Equal(6.5M, P.QuantityTotal);
            Assert.Equal(150.25M, P.AmountTotal);
        }

        // After a failed rebuild CustSup still sets the footers: a period never queried totals 0.
        [Fact]
        public void CustSup_GetTotals_PeriodNeverFilled_IsZero()
        {
            ReportPeriod P = new() { Caption = "New" };

            P.GetTotals();

            Assert.Equal(0M, P.QuantityTotal);
            Assert.Equal(0M, P.AmountTotal);
        }
    }
}
