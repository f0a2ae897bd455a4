using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Data;
using Dorleno;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dorleno.Tests
{
    /// <summary>
    /// Tax rates on a document row (GST split by supply type and direction, cess, manual cess,
    /// the minimum-GST rule for state cess), the tax amounts the tax system computes from a row's
    /// taxable value (rounded by the TaxRoundOff setting, cess on another tax, manual cess,
    /// circular bases), the total tax percentage, and the e-invoice, provider and e-way JSON the
    /// program builds from a document's data (item lines, per-line and document totals). Tests
    /// set Settings (tax system, company, rounding) and restore them afterwards. Rounding codes
    /// "R", "F" and "C" are used because the normal code goes through Utility, which does not
    /// load here; the document's own totals on screen live in the WPF document window and are
    /// not covered.
    /// </summary>
    public class DocumentsTaxTests : IDisposable
    {
        // Settings these tests change, restored after each test.
        readonly TaxSystem savedTaxSystem = Settings.TaxSystem;
        readonly GoodsSetting savedGoods = Settings.GoodsSetting;
        readonly string savedRound = Settings.TaxRoundOff, savedTin = Settings.TIN, savedName = Settings.Name,
            savedAddrA = Settings.AddressA, savedAddrB = Settings.AddressB, savedCity = Settings.City, savedPin = Settings.Pin,
            savedESub = Settings.ESubscriber, savedToken = mileInvoice.Token;
        readonly decimal savedMinGst = Settings.MinGST;
        readonly State savedState = Settings.State;
        readonly int savedStateId = Settings.StateId;

        public void Dispose()
        {
            Settings.TaxSystem = savedTaxSystem;
            Settings.GoodsSetting = savedGoods;
            Settings.TaxRoundOff = savedRound;
            Settings.TIN = savedTin;
            Settings.Name = savedName;
            Settings.AddressA = savedAddrA;
            Settings.AddressB = savedAddrB;
            Settings.City = savedCity;
            Settings.Pin = savedPin;
            Settings.ESubscriber = savedESub;
            mileInvoice.Token = savedToken;
            Settings.MinGST = savedMinGst;
            Settings.State = savedState;
            Settings.StateId = savedStateId;
        }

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

        // ---- tax amounts on a row ----

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Every tax type charged on the row's amount (base type "A").</summary>
        static TaxSystem GstOnAmount()
        {
            var T = Gst();
            foreach (var t in T.TaxTypes) t.TaxBases.Add(new TaxBase { TaxType = t.ID, Type = "A" });
            return T;
        }

        static List<object> Selected(TaxSystem T, params string[] except) =>
            T.TaxTypes.Select(t => (object)new CandidateTaxType(t) { Selected = !except.Contains(t.ShortName) }).ToList();

        static string Taxes(List<TaxRate> rates) => string.Join(" ", rates.Select(r => r.TaxType.ShortName + "=" + r.Tax.ToString("0.##", Inv)));

        static void RoundTaxBy(string code)
        {
            Settings.GoodsSetting ??= new GoodsSetting { Decimals = 3 };
            Settings.TaxRoundOff = code;
        }

        [Theory]
        [InlineData("R", "CGST=91 SGST=91 CESS=10")]
        [InlineData("F", "CGST=90 SGST=90 CESS=10")]
        [InlineData("C", "CGST=91 SGST=91 CESS=11")]
        public void RowTaxIsRoundedByTheTaxRoundOffSetting(string code, string expected)
        {
            // 9% of 1006 is 90.54 and 1% is 10.06.
            RoundTaxBy(code);
            var T = GstOnAmount();
            Assert.Equal(expected, Taxes(T.GetTaxes(INTRA, GST18, 1, 0, "O", "O", Selected(T), 1006)));
        }

        [Fact]
        public void OnlySelectedTaxTypesWithAnAccountAreCharged()
        {
            RoundTaxBy("R");
            var T = GstOnAmount();
            T.TaxTypes.Single(t => t.ShortName == "SGST").OutAccount = 0;
            Assert.Equal("CGST=0 SGST=0 CESS=10", Taxes(T.GetTaxes(INTRA, GST18, 1, 0, "O", "O", Selected(T, "CGST"), 1000)));
        }

        [Theory]
        [InlineData(0, "CESS=18 IGST=180")]
        [InlineData(25, "CESS=25 IGST=180")]
        public void CessOnATaxWaitsForThatTaxAndAManualAmountReplacesIt(int manual, string expected)
        {
            RoundTaxBy("R");
            var T = Gst();
            // The cess comes first in the list but is charged at 10% of the IGST (account 201).
            var cess = T.TaxTypes.Single(t => t.ShortName == "CESS");
            T.TaxTypes.Remove(cess);
            T.TaxTypes.Insert(0, cess);
            cess.TaxBases.Add(new TaxBase { Type = "T", Account = 201 });
            T.TaxTypes.Single(t => t.ShortName == "IGST").TaxBases.Add(new TaxBase { Type = "A" });
            var rates = T.GetTaxes(INTER, GST18, 10, 0, "O", "O", Selected(T), 1000, new ManualCess(defaultCess: manual));
            Assert.Equal(expected, Taxes(rates));
        }

        [Fact]
        public void CircularTaxBasesStopWithAnError()
        {
            RoundTaxBy("R");
            var T = Gst();
            T.TaxTypes.Single(t => t.ShortName == "CGST").TaxBases.Add(new TaxBase { Type = "T", Account = 203 });
            T.TaxTypes.Single(t => t.ShortName == "SGST").TaxBases.Add(new TaxBase { Type = "T", Account = 202 });
            var ex = Assert.Throws<DorlenoException>(() => T.GetTaxes(INTRA, GST18, 0, 0, "O", "O", Selected(T), 1000));
            Assert.Contains("Deadlock", ex.Message);
        }

        [Theory]
        [InlineData("O", 19)]
        [InlineData("I", 18)]
        public void TaxPercentIsTheTaxOnAHundred(string inOut, int expected)
        {
            RoundTaxBy("R");
            Settings.TaxSystem = GstOnAmount();
            Assert.Equal(expected, TaxSystem.GetTaxPercent(GST18, 1, 0, INTRA, inOut));
        }

        [Theory]
        [InlineData(0, "IGST=18 SCESS=2")]
        [InlineData(28, "IGST=18")]
        public void StateCessIsDroppedBelowTheMinimumGst(int minGst, string expected)
        {
            var T = Gst();
            T.TaxTypes.Add(new TaxType { ID = 5, Name = "SCESS", ShortName = "SCESS", Active = "Y", Cess = "Y", CessType = "S" });
            T.SupplyTypeTaxTypes.Add(new SupplyTypeTaxType { SupplyType = INTER, TaxType = 5, Inwards = "Y", Outwards = "Y" });
            Settings.MinGST = minGst;
            Assert.Equal(expected, Rates(T.GetTaxRates(INTER, GST18, SplCess: 2)));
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

            Assert.Contains("\"TranDtls\":{\"TaxSch\":\"GST\",\"SupTyp\":\"B2B\",\"RegRev\":\"N\",\"EcmGstin\":null,\"IgstOnIntra\":\"N\"}", json);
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
            // ---- JSON built from a document ----

        /// <summary>One-row table; a Type in place of a value gives a null cell of that type.</summary>
        static DataTable OneRow(params (string Name, object Value)[] cells)
        {
            var t = new DataTable();
            foreach (var (n, v) in cells) t.Columns.Add(n, v as Type ?? v.GetType());
            t.Rows.Add(cells.Select(c => c.Value is Type ? DBNull.Value : c.Value).ToArray());
            return t;
        }

        /// <summary>
        /// The company in Karnataka (29), and an inter-state invoice to a registered buyer in the
        /// same state, shipped to a named consignee in Kerala (32): a taxed line with IGST and
        /// cess whose stored net is 0.40 above its parts, a free line, and a service line. The
        /// stored document amount is 1297.00.
        /// </summary>
        static DocumentData Invoice(string movement = "O", bool despatch = false)
        {
            Settings.TaxSystem = Gst();
            Settings.TIN = "29AAACS1234A1Z5"; Settings.Name = "Seller"; Settings.AddressA = "1 Main Road"; Settings.AddressB = "";
            Settings.City = "Mysuru"; Settings.Pin = "570001"; Settings.StateId = 29; Settings.State = new State { ID = 29, Code = "29" };
            Settings.ESubscriber = ""; mileInvoice.Token = "tok";

            var D = new DocumentData(7)
            {
                Document = new Document { DocumentType = DocumentType.SuppliesOutwards, Movement = movement },
                SupplyType = new SupplyType { ID = INTER },
                State = new State { ID = 29, Code = "29" },
                ShipState = new State { ID = 32, Code = "32" },
                DespatchState = new State { ID = 33, Code = "33" },
            };
            D.TRANS = OneRow(("REGISTERED", "Y"), ("ZERORATE", "N"), ("PARTYTYPE", ""), ("RCM", "N"), ("NUMBER", "INV/12"),
                ("DATE", new DateTime(2024, 3, 5)), ("TIN", "29BBBCS9999B1Z1"), ("PARTY", "Buyer"), ("AMOUNT", 1297.00m), ("DOCTYPE", "INV"), ("REFUND", "N"));
            D.TRANSINFO = OneRow(("ECOM", ""), ("ADDRESSA", "2 Lake View"), ("ADDRESSB", ""), ("CITY", "Bengaluru"), ("PIN", "560001"),
                ("SHIPTIN", ""), ("SHIPNAME", "Depot B"), ("SHIPADDRESSA", ""), ("SHIPADDRESSB", ""), ("SHIPCITY", "Kochi"), ("SHIPPIN", "682001"),
                ("DISTANCE", 120), ("TRANSDOC", "LR-5"), ("TRANSDATE", typeof(DateTime)), ("VEHICLE", "KA09AB1234"), ("SHIPMETHOD", 1),
                ("EWAYINOUT", 1), ("VEHTYPE", "R "), ("BILLNUMBER", ""), ("BILLDATE", typeof(DateTime)), ("PORT", ""));
            if (despatch)
                D.DESPATCH = OneRow(("COMPANY", "Store"), ("ADDRESSA", "3 Dock Road"), ("ADDRESSB", ""), ("CITY", "Chennai"), ("PIN", "600001"));

            var I = new DataTable();
            foreach (var c in new[] { "SNO:i", "NAME", "GS", "HSN", "UQC", "QUANTITY:d", "FREE", "GST:d", "AMOUNT:d", "DISCOUNT:d", "TAXABLE:d", "NET:d", "TAXED", "TAXPOSTED" })
            {
                var p = c.Split(':');
                I.Columns.Add(p[0], p.Length == 1 ? typeof(string) : p[1] == "i" ? typeof(int) : typeof(decimal));
            }
            foreach (var t in Settings.TaxSystem.TaxTypes)
            {
                I.Columns.Add(t.ColumnName, typeof(decimal));
                I.Columns.Add(t.ColumnName + "_P", typeof(decimal));
            }
            void Line(object[] cells, params (string Col, decimal Value)[] taxes)
            {
                var r = I.NewRow();
                for (int i = 0; i < cells.Length; i++) r[i] = cells[i];
                foreach (var (col, v) in taxes) r[col] = v;
                I.Rows.Add(r);
            }
            Line(new object[] { 1, "Widget", "G", "8471", "NOS", 3m, "N", 18m, 1000m, 10m, 990m, 1178.50m, "Y", "Y" },
                ("IGST", 178.20m), ("IGST_P", 18m), ("CESS", 9.90m), ("CESS_P", 1m));
            Line(new object[] { 2, "Sample", "G", "8473", "NOS", 1m, "Y", 18m, 0m, 0m, 0m, 0m, "Y", "N" });
            Line(new object[] { 3, "Fitting", "S", "9987", "OTH", 1m, "N", 18m, 100m, 0m, 100m, 118m, "Y", "Y" },
                ("IGST", 18m), ("IGST_P", 18m));
            D.INVTRANS = I;
            return D;
        }

        /// <summary>Values by JSON path, as written (decimals keep the scale the converters gave).</summary>
        static string Values(string json, params string[] paths)
        {
            var J = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal });
            return string.Join(" ", paths.Select(p => J.SelectToken(p) is JValue v && v.Type == JTokenType.String ? (string)v : J.SelectToken(p)?.ToString(Formatting.None) ?? "null"));
        }

        [Fact]
        public void EInvoiceFromADocumentCarriesLinesAndTotals()
        {
            var E = new gstInvoice();
            E.FillData(Invoice());
            string json = gstInvoice.GetJson(E, Formatting.None);

            Assert.Equal("B2B Y INV INV/12 05/03/2024 INV/12", Values(json, "TranDtls.SupTyp", "TranDtls.IgstOnIntra", "DocDtls.Typ", "DocDtls.No", "DocDtls.Dt", "RefDtls.PrecDocDtls[0].InvNo"));
            // Dispatched from the seller; shipped to the named consignee, otherwise the buyer's details.
            Assert.Equal("Seller 1 Main Road null 570001 29", Values(json, "DispDtls.Nm", "DispDtls.Addr1", "DispDtls.Addr2", "DispDtls.Pin", "DispDtls.Stcd"));
            Assert.Equal("Depot B 2 Lake View Kochi 682001 32 29", Values(json, "ShipDtls.LglNm", "ShipDtls.Addr1", "ShipDtls.Loc", "ShipDtls.Pin", "ShipDtls.Stcd", "BuyerDtls.Pos"));
            // Taxed line: the stored net less amount, discount and taxes is its other charge.
            Assert.Equal("N 333.333 1000.00 10.00 990.00 18.000 178.20 1.000 9.90 0.40 1178.50",
                Values(json, "ItemList[0].IsServc", "ItemList[0].UnitPrice", "ItemList[0].TotAmt", "ItemList[0].Discount", "ItemList[0].AssAmt",
                    "ItemList[0].GstRt", "ItemList[0].IgstAmt", "ItemList[0].CesRt", "ItemList[0].CesAmt", "ItemList[0].OthChrg", "ItemList[0].TotItemVal"));
            // Free line: only the free quantity; service line flagged.
            Assert.Equal("1.000 0.00 0.00 0.00 Y", Values(json, "ItemList[1].FreeQty", "ItemList[1].TotAmt", "ItemList[1].AssAmt", "ItemList[1].OthChrg", "ItemList[2].IsServc"));
            // Document totals: sums of the lines, the invoice value as stored.
            Assert.Equal("1090.00 0.00 196.20 9.90 10.00 0.40 0.00 1297.00",
                Values(json, "ValDtls.AssVal", "ValDtls.CgstVal", "ValDtls.IgstVal", "ValDtls.CesVal", "ValDtls.Discount", "ValDtls.OthChrg", "ValDtls.RndOffAmt", "ValDtls.TotInvVal"));
        }

        [Fact]
        public void ProviderInvoiceFromADocumentSendsNoTotalDiscount()
        {
            var M = new milInvoice();
            M.FillData(Invoice());
            string json = JsonConvert.SerializeObject(M, Formatting.None);

            Assert.Equal("tok 29AAACS1234A1Z5 erp B2B Y Seller", Values(json, "access_token", "user_gstin", "data_source", "transaction_details.supply_type", "transaction_details.igst_on_intra", "dispatch_details.company_name"));
            Assert.Equal("0.40 1.000 0.00", Values(json, "item_list[0].other_charge", "item_list[1].free_quantity", "item_list[1].other_charge"));
            Assert.Equal("1090.00 196.20 9.90 0.00 0.40 0.00 1297.00",
                Values(json, "value_details.total_assessable_value", "value_details.total_igst_value", "value_details.total_cess_value", "value_details.total_discount",
                    "value_details.total_other_charge", "value_details.round_off_amount", "value_details.total_invoice_value"));
        }

        // The non-advol cess of the lines counts in the invoice cess total of both e-invoice forms.
        [Fact]
        public void InvoiceCessTotalIncludesNonAdvolCess()
        {
            var D = Invoice();
            D.INVTRANS.Rows[0]["NACESS"] = 5m;
            var E = new gstInvoice();
            E.FillData(D);
            var M = new milInvoice();
            M.FillData(D);
            Assert.Equal("14.90", Values(gstInvoice.GetJson(E, Formatting.None), "ValDtls.CesVal"));
            Assert.Equal("14.90", Values(JsonConvert.SerializeObject(M, Formatting.None), "value_details.total_cess_value"));
        }

        [Fact]
        public void EWayBillFromADocumentListsGoodsOnly()
        {
            var E = new ewayBill();
            E.FillData(Invoice(despatch: true));
            string json = ewayBill.GetJson(E, Formatting.None);

            // Shipped to a consignee and despatched from another place: transaction type 4.
            Assert.Equal("O 1 INV 05/03/2024 29AAACS1234A1Z5 29 33 29BBBCS9999B1Z1 29 32 4",
                Values(json, "billLists[0].supplyType", "billLists[0].subSupplyType", "billLists[0].docType", "billLists[0].docDate", "billLists[0].fromGstin",
                    "billLists[0].fromStateCode", "billLists[0].actualFromStateCode", "billLists[0].toGstin", "billLists[0].toStateCode", "billLists[0].actualToStateCode", "billLists[0].transType"));
            Assert.Equal("120 LR-5  R", Values(json, "billLists[0].transDistance", "billLists[0].transDocNo", "billLists[0].transDocDate", "billLists[0].vehicleType"));
            // The service line is left out, so its value ends up in OthValue (1297 - 990 - 178.20 - 9.90).
            Assert.Equal("null 8471 990.00 178.20 9.90 1297.00 118.90",
                Values(json, "billLists[0].itemList[2]", "billLists[0].mainHsnCode", "billLists[0].totalValue", "billLists[0].igstValue",
                    "billLists[0].cessValue", "billLists[0].totInvValue", "billLists[0].OthValue"));
            Assert.Equal("8473 1.000 0.00 18.000 1.000", Values(json, "billLists[0].itemList[1].hsnCode", "billLists[0].itemList[1].quantity", "billLists[0].itemList[1].taxableAmount", "billLists[0].itemList[0].igstRate", "billLists[0].itemList[0].cessRate"));
        }

        [Fact]
        public void WaybillByIrnLeavesEmptyTransportCellsNull()
        {
            var D = Invoice();
            D.TRANSINFO = OneRow(("SHIPMETHOD", 1), ("DISTANCE", typeof(int)), ("TRANSDOC", typeof(string)), ("TRANSDATE", typeof(DateTime)), ("VEHICLE", typeof(string)));
            var W = new milIrnEWay();
            W.FillData(D);
            Assert.Equal(("1", (int?)null, (string)null, (string)null), (W.transportation_mode, W.distance, W.transporter_document_number, W.vehicle_number));
        }

        // GST seeding: every ID read back from @T belongs to the insert just before it.
        [Fact]
        public void GstSeedingClearsTheIdTableAfterEachRead()
        {
            string sql = India.AccountRows(false, "91") + India.TaxTypeRows(false) + India.MainTaxRows(false);
            int reads = sql.Split("= ID FROM @T; ").Length - 1;
            Assert.True(reads > 3);
            Assert.Equal(reads, sql.Split("= ID FROM @T; DELETE FROM @T; ").Length - 1);
        }

        // GST slabs: the bands are read in order and a zero rate ends the chain; in the slab list
        // "(None)" follows the slabs and maps to slab 0 both ways.
        [Theory]
        [InlineData(5, 12, 0, "0:5 1000:12")]
        [InlineData(5, 0, 18, "0:5")]
        public void SlabBandsStopAtTheFirstEmptyRateAndNoneFollowsTheSlabs(int taxA, int taxB, int taxD, string expected)
        {
            var T = new System.Data.DataTable();
            foreach (var c in new[] { "ID", "TAXA", "TAXB", "TAXC", "TAXD" }) T.Columns.Add(c, typeof(int));
            foreach (var c in new[] { "STARTB", "STARTC", "STARTD" }) T.Columns.Add(c, typeof(decimal));
            T.Columns.Add("NAME", typeof(string));
            var R = T.Rows.Add(7, taxA, taxB, 0, taxD, 1000M, 2500M, 5000M, "Garments");
            var G = new GSTSlabs();
            GSTSlabs.ReadRow(R, G);
            Assert.Equal(expected, string.Join(" ", G.Slabs.Select(b => b.Amount.ToString("0") + ":" + b.MainTax)));

            var saved = Settings.TaxSlabs;
            try
            {
                Settings.TaxSlabs = new List<GSTSlabs> { G };
                Assert.Equal(new[] { "Garments", "(None)" }, GSTSlabs.GetSlabList());
                Assert.Equal((7, 0, 0, 1), (GSTSlabs.GetTaxSlab(0), GSTSlabs.GetTaxSlab(1), GSTSlabs.GetSlabIndex(7), GSTSlabs.GetSlabIndex(0)));
            }
            finally { Settings.TaxSlabs = saved; }
        }

        // Editing a document: the parent is marked deleted only after the core reversal, which
        // reverses card points and damaged stock of regular ('R') documents only.
        [Fact]
        public void EditedParentIsMarkedDeletedAfterTheReversal()
        {
            string q = DocumentsSQL.AddTrans();
            Assert.True(q.IndexOf("EXEC ONEX.DELETEGENBOXCORE @PARENT") < q.IndexOf("UPDATE ONEX.TRANS SET TYPE = 'D' WHERE ID = @PARENT"));
        }

        // Reversing an outward line takes back the AMOUNT that ADDINVTRANS added, without DELTAVALUE.
        [Fact]
        public void OutwardReversalSubtractsTheSavedAmount()
        {
            Assert.Contains("@QUANTITY = QUANTITY, @AMOUNT = AMOUNT, @NOSTOCK = NOSTOCK FROM #INVDELETE", DocumentsSQL.DeleteGenBoxCore());
        }
    }
}
