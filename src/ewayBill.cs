/*
 * Declares the e-way bill payload classes that ewayBill.FillData fills and GetJson serializes.
 * Bill carries the header, the two parties, transport details and a list of ewayItem lines. Money
 * goes through the two-decimal converter, while quantities and rates go through the three-decimal
 * one. AuthClass holds token-request fields, and ClientAddress is a plain address record.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dorleno {
    /// <summary>
    /// Strings default to empty and the GSTINs to "URP", so any value FillData leaves unset still
    /// serializes as that default rather than null. transType starts at 1 because FillData derives
    /// 2, 3 and 4 from it.
    /// </summary>
    public class Bill {
        public string userGstin { get; set; } = "";
        public string supplyType { get; set; } = "";
        public int subSupplyType { get; set; }
        public string docType { get; set; } = "";
        public string docNo { get; set; } = "";
        public string docDate { get; set; } = "";

        public int transType { get; set; } = 1;
        public string fromGstin { get; set; } = "URP";
        public string fromTrdName { get; set; } = "";
        public string fromAddr1 { get; set; } = "";
        public string fromAddr2 { get; set; } = "";

        /// <summary>
        /// PIN and state codes come from GetPIN and GetStateCode, so 0 means no code was stored.
        /// </summary>
        public int fromPincode { get; set; }
        public string fromPlace { get; set; } = "";
        public int fromStateCode { get; set; }
        /// <summary>
        /// FillData first sets each actual state code equal to the matching nominal one. They
        /// differ only when despatch or ship-to details are present.
        /// </summary>
        public int actualFromStateCode { get; set; }

        public string toGstin { get; set; } = "URP";
        public string toTrdName { get; set; } = "";
        public string toAddr1 { get; set; } = "";
        public string toAddr2 { get; set; } = "";

        public int toPincode { get; set; }
        public string toPlace { get; set; } = "";
        public int toStateCode { get; set; }
        public int actualToStateCode { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? totalValue { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? cgstValue { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? sgstValue { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? igstValue { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? cessValue { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? TotNonAdvolVal { get; set; }

        /// <summary>
        /// FillData sets this to the invoice total minus the taxable value and all taxes.
        /// </summary>
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? OthValue { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? totInvValue { get; set; }

        public int transMode { get; set; }
        public int transDistance { get; set; }
        public string transporterName { get; set; } = "";
        public string transporterId { get; set; } = "";
        public string transDocNo { get; set; } = "";
        public string transDocDate { get; set; } = "";
        public string vehicleNo { get; set; } = "";
        public string vehicleType { get; set; } = "";
        /// <summary>
        /// HSN code of the item with the highest taxable amount, picked in FillData.
        /// </summary>
        public int mainHsnCode { get; set; }
        public List<ewayItem> itemList { get; set; } = new List<ewayItem>();
    }

    /// <summary>
    /// One goods line. hsnCode is an int parsed by GetHSN, so a stored "0401" becomes 401.
    /// </summary>
    public class ewayItem {
        public int itemNo { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? quantity { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? taxableAmount { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? sgstRate { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? cgstRate { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? igstRate { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? cessRate { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? cessNonAdvol { get; set; }

        public string productName { get; set; }
        public string productDesc { get; set; }
        public int hsnCode { get; set; }
        public string qtyUnit { get; set; } = "";
    }

    /// <summary>
    /// Property names follow the OAuth 2.0 token-request form, with grant_type set to password.
    /// </summary>
    public class AuthClass {
        public string username { get; set; } = "ewaybill.user@mail.example";
        public string password { get; set; } = "<PASSWORD>";
        public string client_id { get; set; } = "<CLIENT_ID>";
        public string client_secret { get; set; } = "<CLIENT_SECRET>";
        public string grant_type { get; set; } = "password";
    }

    /// <summary>
    /// StateId defaults to 0 and the strings to empty, so an unset address serializes as blanks.
    /// </summary>
    public class ClientAddress {
        public string Name { get; set; } = "";
        public string ADA { get; set; } = "";
        public string ADB { get; set; } = "";
        public string City { get; set; } = "";
        public string State { get; set; } = "";
        public int StateId { get; set; } = 0;
        public string PIN { get; set; } = "";
    }
}
