/*
 * Holds the running state shared while a ledger is printed: the drawing context, page size and
 * page number, the current account with its balance and debit and credit totals, and the started
 * and finished flags. Reset clears only the per-account part. ResetAll also takes a new page size
 * and sets the page number to zero.
 */
using System.Windows;
using System.Windows.Media;

namespace Dorleno
{

    /// <summary>
    /// The Token that keeps track of where to print from
    /// </summary>

    public class LedgerPrintToken
    {
        public DrawingContext dc;
        public Size PageSize = new Size(0, 0);
        public int PageNumber = 1;
        public string AccountName = "";
        public bool Started = false;
        public decimal Balance;
        public decimal DebitTotal;
        public decimal CreditTotal;
        public int LedgerPageNumber = 0;
        public int LedgerTotal = 0;
        public bool Finished = false;

        public void Reset()
        {
            Started = false;
            AccountName = "";
            Balance = 0;
            DebitTotal = 0;
            CreditTotal = 0;
            LedgerPageNumber = 0;
            LedgerTotal = 0;
            Finished = false;
        }

        public void ResetAll(Size size)
        {
            Reset();
            PageSize = size;
            // The field starts at 1, but ResetAll sets it to 0, so a full reset starts counting
            // from zero.
            PageNumber = 0;
        }
    }

}
