using System;

namespace Dorleno
{
    /// <summary>
    /// Seller section of the request body (milInvoice.seller_details).
    /// </summary>
    public class milSellerDetails
    {
        public String gstin { get; set; }//MANDATORY if Supply Type is Div-3 & 26
        public String legal_name { get; set; }//Required
        public String address1 { get; set; }
        public String address2 { get; set; }
        public String location { get; set; }//Required
        public int? pincode { get; set; }//Optional
        public String state_code { get; set; }//Required
    }
    /// <summary>
    /// Buyer section of the request body (milInvoice.buyer_details).
    /// </summary>
    public class milBuyerDetails
    {
        public String gstin { get; set; }
        public String legal_name { get; set; }//Required
        public String trade_name { get; set; }//Optional
        public String address1 { get; set; }
        public String address2 { get; set; }
        public String location { get; set; }//Required
        public int? pincode { get; set; }//Optional
        public String place_of_supply { get; set; }//Required for interstate transactions
        public String state_code { get; set; }//Required
    }
    /// <summary>
    /// Dispatch-from section of the request body (milInvoice.dispatch_details).
    /// </summary>
    public class milDespatchDetails
    {
        public String company_name { get; set; }//Required
        public String address1 { get; set; }//Required
        public String address2 { get; set; }//Optional
        public String location { get; set; }//Required
        public int? pincode { get; set; }//Optional
        public String state_code { get; set; }//Required
    }
    /// <summary>
    /// Ship-to section of the request body (milInvoice.ship_details).
    /// </summary>
    public class milShipDetails
    {
        public String gstin { get; set; }
        public String legal_name { get; set; }
        public String trade_name { get; set; }
        public String address1 { get; set; }
        public String address2 { get; set; }
        public String location { get; set; }
        public int? pincode { get; set; }
        public String state_code { get; set; }
    }
    /// <summary>
    /// Export section of the request body (milInvoice.export_details), filled for exports only.
    /// </summary>
    public class milExportDetails
    {
        public String ship_bill_number { get; set; }
        public String ship_bill_date { get; set; }//dd/mm/yyyy
        public String country_code { get; set; }//ISO two letter code
        public String foreign_currency { get; set; }//ISO three letter code
        public String refund_claim { get; set; }
        public String port_code { get; set; }
    }
    /// <summary>
    /// Payment section of the request body (milInvoice.payment_details); FillData sends it empty.
    /// </summary>
    public class milPaymentDetails
    {
    }
    /// <summary>
    /// E-way bill section of the request body (milInvoice.ewaybill_details).
    /// </summary>
    public class milEWayDetails
    {
        public String transporter_id { get; set; }
        public String transporter_name { get; set; }
        public String transportation_mode { get; set; }
        public int? transportation_distance { get; set; }
        public String transporter_document_number { get; set; }
        public String transporter_document_date { get; set; }//dd/mm/yyyy
        public String vehicle_number { get; set; }
        public String vehicle_type { get; set; }
    }
    /// <summary>
    /// Contract entry of the reference section (milReferenceDetails.contract_details); FillData
    /// sends the seeded entry empty.
    /// </summary>
    public class milContractDetails
    {
    }
}
