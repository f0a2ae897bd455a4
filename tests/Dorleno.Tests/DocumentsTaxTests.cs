using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dorleno;
using Newtonsoft.Json;
using Xunit;

namespace Dorleno.Tests
{
    /// <summary>
    /// Tax on a document's rows (GST split by supply type, cess, rounding) and the e-invoice and
    /// e-way JSON built from a stored document, through the program's own classes.
    /// </summary>
    [Collection("Settings")]
    public class DocumentsTaxTests
    {
        const int INTER = 1, INTRA = 2, GST18 = 1;

        public DocumentsTaxTests()
        {
            // Rounding's static constructor reads these two, so they are set before any rounding.
            Settings.Country = new Country { Decimals = 2, TaxSystem = "GST", ISOTwoCode = "IN", ISOCurrencySymbol = "INR" };
            Settings.GoodsSetting = new GoodsSetting { Decimals = 3 };
            Settings.TaxRoundOff = "";
            Settings.MinGST = 0;

            var T = new TaxSystem { HasComponents = true };
            TaxType Add(int id, string name, string cess, string cessType)
            {
                var t = new TaxType { ID = id, Name = name, ShortName = name, Active = "Y", Cess = cess, CessType = cessType, InwAccount = 100 + id, OutAccount = 200 + id };
                t.TaxBases.Add(new TaxBase { TaxType = id, Type = "A" });
                T.TaxTypes.Add(t);
                return t;
            }
            Add(1, "IGST", "N", "");
            Add(2, "CGST", "N", "");
            Add(3, "SGST", "N", "");
            Add(4, "CESS", "Y", "D");
            Add(5, "STCESS", "Y", "S");
            Add(6, "NACESS", "Y", "Q");
            T.MainTaxes.Add(new MainTax { ID = GST18, Name = "GST 18", Rate = 18 });
            T.ComponentTaxes.Add(new ComponentTax { MainTax = GST18, TaxType = 1, Rate = 18 });
            T.ComponentTaxes.Add(new ComponentTax { MainTax = GST18, TaxType = 2, Rate = 9 });
            T.ComponentTaxes.Add(new ComponentTax { MainTax = GST18, TaxType = 3, Rate = 9 });
            foreach (int tt in new[] { 1, 4, 5, 6 }) T.SupplyTypeTaxTypes.Add(new SupplyTypeTaxType { SupplyType = INTER, TaxType = tt, Inwards = "Y", Outwards = "Y" });
            foreach (int tt in new[] { 2, 3, 4, 5, 6 }) T.SupplyTypeTaxTypes.Add(new SupplyTypeTaxType { SupplyType = INTRA, TaxType = tt, Inwards = "Y", Outwards = "Y" });
            T.SupplyTypes.Add(new SupplyType { ID = INTER, Name = "INTERSTATE" });
            T.SupplyTypes.Add(new SupplyType { ID = INTRA, Name = "INTRASTATE" });
            Settings.TaxSystem = T;

            Settings.TIN = "32AAAAA0000A1Z5";
            Settings.Name = "Seller Ltd";
            Settings.AddressA = "1 Main Road";
            Settings.AddressB = "";
            Settings.City = "Kochi";
            Settings.Pin = "682001";
            Settings.StateId = 32;
            Settings.State = new State { ID = 32, Code = "32", Name = "Kerala" };
        }

        static Dictionary<string, decimal> Taxes(int supply, decimal amount, decimal cess = 0, decimal splCess = 0, ManualCess manual = null) =>
            Settings.TaxSystem.GetTaxes(supply, GST18, cess, splCess, "O", "O", CandidateTaxType.GetAllTaxTypes(), amount, manual)
                .ToDictionary(r => r.TaxType.ShortName, r => r.Tax);

        // ---- tax on a row ----

        [Theory]
        [InlineData(INTER, 180, 0, 0)]
        [InlineData(INTRA, 0, 90, 90)]
        public void GstIsSplitBySupplyType(int supply, decimal igst, decimal cgst, decimal sgst)
        {
            var t = Taxes(supply, 1000, cess: 1);
            Assert.Equal(igst, t.GetValueOrDefault("IGST"));
            Assert.Equal(cgst, t.GetValueOrDefault("CGST"));
            Assert.Equal(sgst, t.GetValueOrDefault("SGST"));
            Assert.Equal(10m, t["CESS"]);
            Assert.Equal(supply == INTER, t.ContainsKey("IGST"));
        }

        [Theory]
        [InlineData("R", 90)]
        [InlineData("C", 91)]
        [InlineData("F", 90)]
        [InlineData("", 90.45)]
        public void TaxIsRoundedBySetting(string roundOff, decimal cgst)
        {
            Settings.TaxRoundOff = roundOff;
            Assert.Equal(cgst, Taxes(INTRA, 1005)["CGST"]);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(28, false)]
        public void StateCessIsDroppedBelowMinimumGst(decimal minGst, bool kept)
        {
            Settings.MinGST = minGst;
            var t = Taxes(INTRA, 1000, splCess: 2);
            Assert.Equal(kept, t.ContainsKey("STCESS"));
            if (kept) Assert.Equal(20m, t["STCESS"]);
        }

        [Fact]
        public void ManualCessReplacesThePercentage()
        {
            var t = Taxes(INTER, 1000, cess: 1, manual: new ManualCess(defaultCess: 25, nonAdvolCess: 50));
            Assert.Equal(25m, t["CESS"]);
            Assert.Equal(50m, t["NACESS"]);
        }

        [Fact]
        public void TaxOnTaxWaitsForItsBase()
        {
            // Cess charged on the IGST amount instead of the row amount.
            var cess = Settings.TaxSystem.TaxTypes.Single(x => x.ShortName == "CESS");
            cess.TaxBases.Clear();
            cess.TaxBases.Add(new TaxBase { TaxType = 4, Type = "T", Account = 201 });
            Assert.Equal(18m, Taxes(INTER, 1000, cess: 10)["CESS"]);
        }

        [Fact]
        public void CircularTaxBasesThrow()
        {
            var types = Settings.TaxSystem.TaxTypes;
            var cgst = types.Single(x => x.ShortName == "CGST");
            var sgst = types.Single(x => x.ShortName == "SGST");
            cgst.TaxBases.Clear(); cgst.TaxBases.Add(new TaxBase { Type = "T", Account = sgst.OutAccount });
            sgst.TaxBases.Clear(); sgst.TaxBases.Add(new TaxBase { Type = "T", Account = cgst.OutAccount });
            var e = Assert.Throws<DorlenoException>(() => Taxes(INTRA, 1000));
            Assert.Contains("Deadlock", e.Message);
        }

        [Fact]
        public void TaxPercentSumsTheRates()
        {
            Assert.Equal(18m, TaxSystem.GetTaxPercent(GST18, 0, 0, INTRA));
        }

        // ---- documents read for e-invoice and e-way ----

        static DataTable Table(params string[] cols)
        {
            var t = new DataTable();
            foreach (var c in cols)
            {
                var p = c.Split(':');
                t.Columns.Add(p[0], p.Length == 1 ? typeof(string) : p[1] switch { "d" => typeof(decimal), "i" => typeof(int), _ => typeof(DateTime) });
            }
            return t;
        }

        /// <summary>
        /// An outward intra-state invoice: one taxed goods line (amount 1000, 3 units, 9+9 %, a NET
        /// of 1180.40), one free goods line and one taxed service line.
        /// </summary>
        static DocumentData Sale(string shipName = "", bool despatch = false, string partyType = "", string registered = "Y")
        {
            var D = new DocumentData(7)
            {
                Document = new Document { DocumentType = DocumentType.SuppliesOutwards, Movement = "O", DType = "SUO" },
                SupplyType = Settings.TaxSystem.SupplyTypes.Single(s => s.ID == INTRA),
                State = new State { ID = 32, Code = "32" },
                ShipState = new State { ID = 33, Code = "33" },
                DespatchState = new State { ID = 29, Code = "29" },
            };
            D.TRANS = Table("NUMBER", "DATE:t", "TIN", "PARTY", "AMOUNT:d", "REGISTERED", "ZERORATE", "PARTYTYPE", "RCM", "DOCTYPE", "REFUND");
            D.TRANS.Rows.Add("INV/1", new DateTime(2024, 3, 5), "32BBBBB1111B1Z1", "Buyer & Co", 1298.40m, registered, "N", partyType, "N", "INV", "");
            D.TRANSINFO = Table("ECOM", "ADDRESSA", "ADDRESSB", "CITY", "PIN", "SHIPTIN", "SHIPNAME", "SHIPADDRESSA", "SHIPADDRESSB", "SHIPCITY", "SHIPPIN",
                "EWAYINOUT:i", "SHIPMETHOD:i", "DISTANCE:i", "TRANSDOC", "TRANSDATE:t", "VEHICLE", "VEHTYPE");
            D.TRANSINFO.Rows.Add("", "2 Park Street", "", "Thrissur", " 680001 ", "", shipName, "", "", "Palakkad", "", 1, 1, 120, "", DBNull.Value, "KL07A1234", "R ");
            if (despatch)
            {
                D.DESPATCH = Table("COMPANY", "ADDRESSA", "ADDRESSB", "CITY", "PIN");
                D.DESPATCH.Rows.Add("Depot", "Yard 4", "", "Mysuru", "570001");
            }
            D.INVTRANS = Table("SNO:i", "NAME", "GS", "HSN", "UQC", "QUANTITY:d", "AMOUNT:d", "DISCOUNT:d", "TAXABLE:d", "TAXED", "TAXPOSTED", "FREE", "NET:d",
                "GST:d", "CGST:d", "SGST:d", "IGST:d", "CGST_P:d", "SGST_P:d", "IGST_P:d", "CESS:d", "CESS_P:d", "STCESS:d", "STCESS_P:d", "NACESS:d");
            D.INVTRANS.Rows.Add(1, "Widget", "G", "8471", "NOS", 3m, 1000m, 0m, 1000m, "Y", "Y", "N", 1180.40m, 18m, 90m, 90m, DBNull.Value, 9m, 9m, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            D.INVTRANS.Rows.Add(2, "Widget", "G", "8471", "NOS", 1m, 0m, 0m, 0m, "N", "N", "Y", 0m, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            D.INVTRANS.Rows.Add(3, "Fitting", "S", "9987", "OTH", 1m, 100m, 0m, 100m, "Y", "Y", "N", 118m, 18m, 9m, 9m, DBNull.Value, 9m, 9m, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            return D;
        }

        [Fact]
        public void EInvoiceJsonCarriesRowsTotalsAndParties()
        {
            var I = new gstInvoice();
            I.FillData(Sale());
            string json = gstInvoice.GetJson(I, Formatting.None);

            Assert.Contains("\"SupTyp\":\"B2B\"", json);
            Assert.Contains("\"Dt\":\"05/03/2024\"", json);
            // Rates and quantities with three places, amounts with two.
            Assert.Contains("\"Qty\":3.000", json);
            Assert.Contains("\"UnitPrice\":333.333", json);
            Assert.Contains("\"CgstAmt\":90.00", json);
            Assert.Contains("\"FreeQty\":1.000", json);
            // NET less amount and taxes is the line's other charge, summed at invoice level.
            Assert.Equal(0.40m, I.ItemList[0].OthChrg);
            Assert.Contains("\"OthChrg\":0.40,\"RndOffAmt\":0.00,\"TotInvVal\":1298.40", json);
            Assert.Equal(new decimal?[] { 1100m, 99m, 99m, 0m }, new[] { I.ValDtls.AssVal, I.ValDtls.CgstVal, I.ValDtls.SgstVal, I.ValDtls.IgstVal });
            Assert.Equal("Y", I.ItemList[2].IsServc);
            // No despatch row: goods leave from the seller. Ship-to starts as the buyer and takes
            // the ship city; without a ship name the buyer's state stays.
            Assert.Equal(("Seller Ltd", "32"), (I.DispDtls.Nm, I.DispDtls.Stcd));
            Assert.Equal(682001, I.DispDtls.Pin);
            Assert.Equal(680001, I.BuyerDtls.Pin);
            Assert.Equal(("Buyer & Co", "Palakkad", "32"), (I.ShipDtls.LglNm, I.ShipDtls.Loc, I.ShipDtls.Stcd));
            Assert.Equal(("INV/1", "05/03/2024"), (I.RefDtls.PrecDocDtls[0].InvNo, I.RefDtls.PrecDocDtls[0].InvDt));
        }

        [Theory]
        [InlineData("Y", "", "B2B")]
        [InlineData("N", "", "B2C")]
        [InlineData("Y", "DEX", "DEXP")]
        public void EInvoiceSupplyTypeFollowsTheParty(string registered, string partyType, string supTyp)
        {
            var I = new gstInvoice();
            I.FillData(Sale(partyType: partyType, registered: registered));
            Assert.Equal(supTyp, I.TranDtls.SupTyp);
        }

        [Fact]
        public void ProviderInvoiceJsonUsesItsOwnFieldNames()
        {
            var I = new milInvoice();
            I.FillData(Sale(shipName: "Branch", despatch: true));
            string json = JsonConvert.SerializeObject(I, Formatting.None);

            Assert.Contains("\"user_gstin\":\"32AAAAA0000A1Z5\"", json);
            Assert.Contains("\"dispatch_details\":{\"company_name\":\"Depot\",\"address1\":\"Yard 4\",\"address2\":\"\",\"location\":\"Mysuru\",\"pincode\":570001,\"state_code\":\"29\"}", json);
            Assert.Equal(("Branch", "33"), (I.ship_details.legal_name, I.ship_details.state_code));
            Assert.Contains("\"unit_price\":333.333", json);
            Assert.Contains("\"total_other_charge\":0.40", json);
        }

        [Theory]
        [InlineData("", false, 1)]
        [InlineData("Branch", false, 2)]
        [InlineData("", true, 3)]
        [InlineData("Branch", true, 4)]
        public void EWayTransactionTypeFollowsShipToAndDespatch(string shipName, bool despatch, int transType)
        {
            var E = new ewayBill();
            E.FillData(Sale(shipName, despatch));
            var b = E.billLists.Single();
            Assert.Equal(transType, b.transType);
            Assert.Equal(despatch ? 29 : 32, b.actualFromStateCode);
            Assert.Equal(shipName == "" ? 32 : 33, b.actualToStateCode);
        }

        [Fact]
        public void EWayBillListsGoodsOnlyAndKeepsTheRest()
        {
            var E = new ewayBill();
            E.FillData(Sale());
            var b = E.billLists.Single();
            string json = ewayBill.GetJson(E, Formatting.None);

            Assert.Equal(2, b.itemList.Count);
            Assert.Equal(8471, b.mainHsnCode);
            Assert.Equal((1000m, 90m, 90m), (b.totalValue.Value, b.cgstValue.Value, b.sgstValue.Value));
            // The service line's 100 + 18 stays in the other value with the 0.40 residual.
            Assert.Equal(118.40m, b.OthValue);
            Assert.Contains("\"cgstRate\":9.000", json);
            Assert.Contains("\"totInvValue\":1298.40", json);
            Assert.Equal("R", b.vehicleType);
            Assert.Equal("", b.transDocDate);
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
