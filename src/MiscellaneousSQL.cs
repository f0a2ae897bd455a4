/*
 * Builds SQL text for a lookup that lists the transaction lines linked to an item through
 * ONEX.ITEMTRANS.
 */
namespace Dorleno
{
    public static class MiscellaneousSQL
    {
        /// <summary>
        /// ItemId is added to the SQL as a literal. Only transactions of TYPE 'R' with document ID
        /// 11 or lower are kept, ordered by TRANSORT. Amount and discount read 0 unless AMDPOSTED
        /// is 'Y'.
        /// </summary>
        public static string SNOTransSQL(int ItemId)
        {
            return "SELECT T.ID AS TRANS, T.DOCUMENT, T.DATE, T.NUMBER, D.DTYPE, ONEX.GETACCOUNT(T.ACCOUNT) AS NAME, ONEX.GETPEOPLE(T.PEOPLE) AS CUSTOMER, I.QUANTITY, IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0) AS AMOUNT, IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0) AS DISCOUNT, I.NET FROM ONEX.ITEMTRANS AS U INNER JOIN ONEX.INVTRANS AS I ON U.INVTRANS = I.ID INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID WHERE U.ITEM = " + ItemId.ToString() + " AND T.TYPE = 'R' AND T.DOCUMENT <= 11 ORDER BY T.TRANSORT;";
        }
    }
}
