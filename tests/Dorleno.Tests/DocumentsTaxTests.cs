using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorleno;
using Newtonsoft.Json;
using Xunit;

namespace Dorleno.Tests
{
    /// <summary>
    /// Tax rates on a document row (GST split by supply type and direction, cess, manual cess)
    /// and the e-invoice and e-way JSON written by the DTOs and their decimal converters. The
    /// program's Settings class holds a window-typed static, so these tests keep to the paths
    /// that never touch it.
    /// </summary>
    public class DocumentsTaxTests
    {
        const int INTER = 1, INTRA = 2, GST18 = 1;

        /// <summary>
        /// IGST for inter-state, CGST + SGST for intra-state, a default cess on both, a state cess
        /// (none here) and a non-advol cess; the default cess applies to outward supplies only
        /// within the state.
        /// </summary>
        static TaxSystem Gst()
        {
            var T = new TaxSystem { HasComponents = true };
            void Add(int id, string name, string cess, string cessType) =>
                T.TaxTypes.Add(new TaxType { ID = id, Name = name, ShortName = name, Active = "Y", Cess = cess, CessType = cessType, InwAccount = 100 + id, OutAccount = 200 + id });
            Add(1, "IGST", "N", "");
            Add(2, "CGST", "N", "");
            Add(3, "SGST", "N", "");
            Add(4, "CESS", "Y", "D");
            Add(6, "NACESS", "Y", "Q");
            T.MainTaxes.Add(new MainTax { ID = GST18, Name = "GST 18", Rate = 18 });
            T.ComponentTaxes.Add(new ComponentTax { MainTax = GST18, TaxType = 1, Rate = 18 });
            T.ComponentTaxes.Add(new ComponentTax { MainTax = GST18, TaxType = 2, Rate = 9 });
            T.ComponentTaxes.Add(new ComponentTax { MainTax = GST18, TaxType = 3, Rate = 9 });
            foreach (int tt in new[] { 1, 4, 6 }) T.SupplyTypeTaxTypes.Add(new SupplyTypeTaxType { SupplyType = INTER, TaxType = tt, Inwards = "Y", Outwards = "Y" });
            foreach (int tt in new[] { 2, 3, 6 }) T.SupplyTypeTaxTypes.Add(new SupplyTypeTaxType { SupplyType = INTRA, TaxType = tt, Inwards = "Y", Outwards = "Y" });
            T.SupplyTypeTaxTypes.Add(new SupplyTypeTaxType { SupplyType = INTRA, TaxType = 4, Inwards = "N", Outwards = "Y" });
            return T;
        }

        static string Rates(List<TaxRate> rates) => string.Join(" ", rates.Select(r => r.TaxType.ShortName + "=" + r.Rate.ToString("0.##", CultureInfo.InvariantCulture)));

        [Theory]
        [InlineData(INTER, "O", "IGST=18 CESS=1")]
        [InlineData(INTRA, "O", "CGST=9 SGST=9 CESS=1")]
        [InlineData(INTRA, "I", "CGST=9 SGST=9")]
        public void GstIsSplitBySupplyTypeAndDirection(int supply, string inOut, string expected)
        {
            Assert.Equal(expected, Rates(Gst().GetTaxRates(supply, GST18, Cess: 1, InOut: inOut)));
        }

        [Fact]
        public void WithoutComponentsEachTaxTakesTheMainRate()
        {
            var T = Gst();
            T.HasComponents = false;
            Assert.Equal("CGST=18 SGST=18", Rates(T.GetTaxRates(INTRA, GST18, InOut: "I")));
        }

        [Fact]
        public void ManualCessAddsRowsWithoutARate()
        {
            var rates = Gst().GetTaxRates(INTER, GST18, manualCess: new ManualCess(defaultCess: 25, nonAdvolCess: 50));
            Assert.Equal("IGST=18 CESS=0 NACESS=0", Rates(rates));
            Assert.Equal(25m, rates[1].ManualCess.DefaultCess);
            Assert.Equal(50m, rates[2].ManualCess.NonAdvolCess);
            // No main tax, no rates at all.
            Assert.Empty(Gst().GetTaxRates(INTER, 0, Cess: 1));
        }

        [Theory]
        [InlineData("N", "", GstType.GST)]
        [InlineData("Y", "D", GstType.Cess)]
        [InlineData("Y", "S", GstType.StateCess)]
        [InlineData("Y", "Q", GstType.NonAdvolCess)]
        public void CessKindPicksTheEInvoiceColumn(string cess, string cessType, GstType expected)
        {
            Assert.Equal(expected, new TaxType { Cess = cess, CessType = cessType }.GetGstType());
        }

        // ---- e-invoice and e-way JSON ----

        [Fact]
        public void EInvoiceJsonWritesAmountsWithTwoAndRatesWithThreePlaces()
        {
            var I = new gstInvoice();
            I.TranDtls.SupTyp = "B2B";
            I.DocDtls.Dt = gstInvoice.GetDate(new DateTime(2024, 3, 5));
            I.ItemList.Add(new gstItem { Qty = 3, UnitPrice = 1000m / 3, CgstAmt = 90.005m, GstRt = 18, OthChrg = -0.125m });
            I.ValDtls.TotInvVal = 1298.4m;
            string json = gstInvoice.GetJson(I, Formatting.None);

            Assert.Contains("\"TranDtls\":{\"SupTyp\":\"B2B\",\"RegRev\":\"N\",\"EcmGstin\":null,\"IgstOnIntra\":\"N\"}", json);
            Assert.Contains("\"Dt\":\"05/03/2024\"", json);
            Assert.Contains("\"Qty\":3.000", json);
            Assert.Contains("\"UnitPrice\":333.333", json);
            // Halves round away from zero, on both sides of zero.
            Assert.Contains("\"CgstAmt\":90.01", json);
            Assert.Contains("\"OthChrg\":-0.13", json);
            Assert.Contains("\"GstRt\":18.000", json);
            Assert.Contains("\"TotInvVal\":1298.40", json);
            Assert.Contains("\"Discount\":null", json);
        }

        [Fact]
        public void ProviderRequestUsesItsOwnFieldNames()
        {
            var I = new milInvoice();
            I.dispatch_details.company_name = "Depot";
            I.dispatch_details.pincode = milInvoice.GetPIN(" 570001 ");
            I.dispatch_details.state_code = "29";
            I.ewaybill_details.transportation_distance = 120;
            I.value_details.total_other_charge = 0.4m;
            string json = JsonConvert.SerializeObject(I, Formatting.None);

            Assert.Contains("\"dispatch_details\":{\"company_name\":\"Depot\",\"address1\":null,\"address2\":null,\"location\":null,\"pincode\":570001,\"state_code\":\"29\"}", json);
            Assert.Contains("\"transportation_distance\":120", json);
            Assert.Contains("\"total_other_charge\":0.40", json);
            Assert.Contains("\"transaction_details\":{\"supply_type\":\"B2B\",\"charge_type\":\"N\",\"igst_on_intra\":\"N\"", json);
        }

        [Fact]
        public void EWayJsonWritesRatesWithThreePlaces()
        {
            var E = new ewayBill();
            var b = new Bill { totInvValue = 1298.4m };
            b.itemList.Add(new ewayItem { hsnCode = ewayBill.GetHSN("8471"), quantity = 3, cgstRate = 9, taxableAmount = 1000 });
            E.billLists.Add(b);
            string json = ewayBill.GetJson(E, Formatting.None);

            Assert.Contains("\"quantity\":3.000,\"taxableAmount\":1000.00,\"sgstRate\":null,\"cgstRate\":9.000", json);
            Assert.Contains("\"totInvValue\":1298.40", json);
            Assert.Contains("\"hsnCode\":8471", json);
        }

        [Theory]
        [InlineData(2, "Y", "N", "", "B2B")]
        [InlineData(2, "N", "N", "", "B2C")]
        [InlineData(2, "Y", "N", "DEX", "DEXP")]
        [InlineData(3, "Y", "Y", "SEZ", "SEZWOP")]
        [InlineData(4, "N", "N", "", "EXPWP")]
        public void EInvoiceSupplyTypeFollowsTheDocument(int supplyType, string registered, string zeroRated, string partyType, string expected)
        {
            var D = new DocumentData(1) { SupplyType = new SupplyType { ID = supplyType } };
            D.TRANS = new System.Data.DataTable();
            foreach (var c in new[] { "REGISTERED", "ZERORATE", "PARTYTYPE" }) D.TRANS.Columns.Add(c, typeof(string));
            D.TRANS.Rows.Add(registered, zeroRated, partyType);
            Assert.Equal(expected, D.GetSupplyType());
        }

        [Theory]
        [InlineData(" 560001 ", 560001)]
        [InlineData("", 0)]
        [InlineData("56A001", -1)]
        public void PinMustBeNumeric(string pin, int expected)
        {
            if (expected < 0) Assert.Throws<DorlenoException>(() => gstInvoice.GetPIN(pin));
            else Assert.Equal(expected, gstInvoice.GetPIN(pin));
        }
    }
}
