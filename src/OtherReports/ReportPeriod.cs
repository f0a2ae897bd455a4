using System;
using System.Data;
using System.Threading;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// One period of the customer or supplier report (CustSup): its date range and caption, the
    /// rows its query returned (ID, QUANTITY, AMOUNT) and the names of its quantity and amount
    /// columns in the report table. Each period gets its own number, so the column names of two
    /// periods never clash, even when their dates or captions are the same.
    /// </summary>
    public class ReportPeriod
    {
        private static int LastNumber;
        private readonly int Number = Interlocked.Increment(ref LastNumber);

        public DateTime From { get; set; }
        public DateTime To { get; set; }
        /// <summary>
        /// Shown in the period list and as the column headers.
        /// </summary>
        public string Caption { get; set; } = "";

        /// <summary>
        /// The rows of this period's query; null until the query has run.
        /// </summary>
        public DataTable T;

        public decimal QuantityTotal;
        public decimal AmountTotal;

        public string QuantityField
        {
            get { return "Q" + Number.ToString(); }
        }

        public string AmountField
        {
            get { return "A" + Number.ToString(); }
        }

        /// <summary>
        /// Sums QUANTITY and AMOUNT over T into QuantityTotal and AmountTotal; a DBNull counts as
        /// 0, and a period whose table was never filled totals 0.
        /// </summary>
        public void GetTotals()
        {
            QuantityTotal = 0;
            AmountTotal = 0;

            if (T == null)
            {
                return;
            }

            foreach (DataRow R in T.Rows)
            {
                if (R["QUANTITY"] != DBNull.Value)
                {
                    QuantityTotal += Convert.ToDecimal(R["QUANTITY"]);
                }
                if (R["AMOUNT"] != DBNull.Value)
                {
                    AmountTotal += Convert.ToDecimal(R["AMOUNT"]);
                }
            }
        }
    }
}
