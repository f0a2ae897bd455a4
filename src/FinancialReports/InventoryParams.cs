using System;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Parameters handed from a stock valuation to the inventory windows (StockStatement,
    /// StockPrice, InventoryValue): the valuation date, the names of the work tables the
    /// valuation filled and, for InventoryValue, the connection those tables live on.
    /// </summary>
    public class InventoryParams
    {
        public DateTime Date;
        /// <summary>Name (without schema) of the valued stock list work table.</summary>
        public string StockList;
        /// <summary>Name (without schema) of the error list work table.</summary>
        public string ErrorList;
        public SqlConnection Connection;
    }
}
