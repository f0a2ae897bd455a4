namespace Dorleno.FinancialReports
{
    /// <summary>
    /// One batch (inventory row) of a goods item as the stores ledger shows it: opening and
    /// closing stock in base units with their values, the batch conversion factor, and whether
    /// the valuation found negative stock or a zero rate in it.
    /// </summary>
    public class BatchInfo
    {
        public int Inventory { get; set; }
        public string Batch { get; set; } = "";
        public string ManDate { get; set; } = "";
        public string ExpDate { get; set; } = "";
        public decimal Conversion { get; set; }
        public string Location { get; set; } = "";
        public decimal OStock { get; set; }
        public decimal OValue { get; set; }
        public decimal CStock { get; set; }
        public decimal CValue { get; set; }
        public bool Negative { get; set; }
        public bool ZeroRate { get; set; }

        /// <summary>"Pass" when the batch has neither negative stock nor a zero rate.</summary>
        public string Status { get { return (Negative || ZeroRate) ? "Fail" : "Pass"; } }

        /// <summary>The text the batch list shows.</summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Location) ? Batch : Batch + " (" + Location + ")";
        }
    }
}
