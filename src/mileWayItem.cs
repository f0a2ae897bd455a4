/*
 * Describes one item line for JSON output, using the property names as its keys. The rate fields
 * and quantity are written through ThreeDecimalJSONConverter. cessNonAdvol and taxable_amount use
 * TwoDecimalJSONConverter. Values that are never set stay null.
 */
using Newtonsoft.Json;
namespace Dorleno
{
    public class mileWayItem
    {
        public string product_name { get; set; } = "";

        public string product_description { get; set; } = "";

        public string hsn_code { get; set; } = "";

        public string unit_of_product { get; set; } = "";

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? cgst_rate { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? sgst_rate { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? igst_rate { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? cess_rate { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? quantity { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? cessNonAdvol { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? taxable_amount { get; set; }
    }
}
