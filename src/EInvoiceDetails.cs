namespace Dorleno
{
    /// <summary>
    /// Transaction section of the e-invoice JSON (gstInvoice.TranDtls); the defaults match those
    /// of milTransactionDetails and hold unless FillData sets the field.
    /// </summary>
    public class gstTransactionDetails
    {
        // The tax scheme; the e-invoice schema requires it and knows only "GST".
        public string TaxSch { get; set; } = "GST";
        public string SupTyp { get; set; } = "B2B";
        public string RegRev { get; set; } = "N";
        public string EcmGstin { get; set; }
        public string IgstOnIntra { get; set; } = "N";
    }
    /// <summary>
    /// Seller section of the e-invoice JSON (gstInvoice.SellerDtls).
    /// </summary>
    public class gstSellerDetails
    {
        public string Gstin { get; set; }
        public string LglNm { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        public int? Pin { get; set; }
        public string Stcd { get; set; }
    }
    /// <summary>
    /// Buyer section of the e-invoice JSON (gstInvoice.BuyerDtls); Pos is the place of supply.
    /// </summary>
    public class gstBuyerDetails
    {
        public string Gstin { get; set; }
        public string LglNm { get; set; }
        public string TrdNm { get; set; }
        public string Pos { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        public int? Pin { get; set; }
        public string Stcd { get; set; }
    }
    /// <summary>
    /// Despatch-from section of the e-invoice JSON (gstInvoice.DispDtls).
    /// </summary>
    public class gstDespatchDetails
    {
        public string Nm { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        public int? Pin { get; set; }
        public string Stcd { get; set; }
    }
    /// <summary>
    /// Ship-to section of the e-invoice JSON (gstInvoice.ShipDtls).
    /// </summary>
    public class gstShipDetails
    {
        public string Gstin { get; set; }
        public string LglNm { get; set; }
        public string TrdNm { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        public int? Pin { get; set; }
        public string Stcd { get; set; }
    }
}
