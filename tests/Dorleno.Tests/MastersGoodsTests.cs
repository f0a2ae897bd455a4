using System.Data;
using System.Runtime.CompilerServices;
using Dorleno;
using Xunit;

namespace Dorleno.Tests
{
    /// <summary>
    /// Masters and goods rules that run without SQL Server or WPF: dual units and their
    /// conversions on an inventory line, packs, the account set chosen by document type, special
    /// accounts by type code, party types and the country date format check.
    /// </summary>
    [Collection("Settings")]
    public class MastersGoodsTests
    {
        const int DUAL = 9101, SINGLE = 9102;

        public MastersGoodsTests()
        {
            // Units are looked up in the cache first, so seeding it keeps SQL out of the way.
            GeneralLists.Units.RemoveAll(u => u.ID == DUAL || u.ID == SINGLE);
            GeneralLists.Units.Add(new MeasurementUnit { ID = DUAL, Unit = "BOX", Division = "NOS", Conversion = 10, Dual = true });
            GeneralLists.Units.Add(new MeasurementUnit { ID = SINGLE, Unit = "KG", Division = "", Conversion = 1000, Dual = false });
        }

        static GoodsObject Goods(int unit, decimal conversion, bool byDivision = false, decimal oFactor = 0) => new GoodsObject
        {
            ID = 1, Name = "Soap", IsValid = true, Unit = unit, IsDivision = byDivision, OFactor = oFactor,
            Batch = new BatchObject { Conversion = conversion }
        };

        // The only constructor wants a document (GenBox) with its tax panel; the quantity getters
        // read nothing but the goods and the stored quantity.
        static InvetoryObject Line(GoodsObject g, decimal quantity)
        {
            var line = (InvetoryObject)RuntimeHelpers.GetUninitializedObject(typeof(InvetoryObject));
            line.Goods = g;
            line.quantity = quantity;
            return line;
        }

        // ---- unit conversion and dual quantities ----

        [Theory]
        [InlineData(true, 1000, 3, false)]   // dual unit in powers of ten: decimals from the conversion
        [InlineData(true, 12, 0, true)]      // dual unit of 12: whole main units plus a remainder
        [InlineData(false, 1000, 0, false)]  // single unit
        public void DualUnitDecimals(bool dual, decimal conversion, int decimals, bool nonDecimal)
        {
            var unit = new MeasurementUnit { Dual = dual };
            var g = Goods(SINGLE, conversion);
            Assert.Equal(decimals, unit.GetDecimals(g));
            Assert.Equal(nonDecimal, unit.IsNonDecimal(g));
        }

        [Fact]
        public void UnitRowAndCachedNames()
        {
            var t = new DataTable();
            foreach (var c in new[] { "ID", "UNIT", "DIVISION", "DUAL" }) t.Columns.Add(c, typeof(string));
            t.Columns["ID"].DataType = typeof(int);
            t.Columns.Add("CONVERSION", typeof(decimal));
            t.Columns.Add("UQC", typeof(int));
            var r = t.Rows.Add(5, "DOZ", "NOS", "y", 12m, 3);
            var u = new MeasurementUnit();
            MeasurementUnit.ReadRow(r, u);
            Assert.False(u.Dual); // only an exact "Y" makes a dual unit
            Assert.Equal("NOS", MeasurementUnit.GetUnitName(DUAL, true));
            Assert.Equal("BOX", MeasurementUnit.GetUnitName(DUAL, false));
            Assert.True(MeasurementUnit.HasDivision(DUAL));
        }

        // Stored quantity is in the division unit: 25 NOS of a 10-NOS box.
        [Theory]
        [InlineData(DUAL, false, 2.5, 2.5, 1, 10)]   // entered in boxes
        [InlineData(DUAL, true, 25, 2.5, 10, 1)]     // entered in pieces
        [InlineData(SINGLE, false, 25, 25, 1, 1)]    // single unit: no conversion
        public void InventoryLineQuantities(int unit, bool byDivision, decimal shown, decimal inUnit, decimal conversion, decimal reverse)
        {
            var line = Line(Goods(unit, 10, byDivision), 25);
            Assert.Equal(shown, line.Quantity);
            Assert.Equal(inUnit, line.QuantityInUnit);
            Assert.Equal(conversion, line.Conversion);
            Assert.Equal(reverse, line.ReverseConversion);
            Assert.Equal(unit == DUAL ? (byDivision ? "NOS" : "BOX") : "KG", line.Unit);
        }

        [Fact]
        public void LineWithoutValidGoodsHasNoQuantity()
        {
            var line = Line(new GoodsObject { IsValid = false }, 25);
            Assert.Null(line.Quantity);
            Assert.Equal(0m, line.QuantityInUnit);
            Assert.Equal(1m, line.Conversion);
        }

        [Theory]
        [InlineData(12, 2, 1, "2 : 1.000")]  // 250 NOS = 25 boxes = 2 packs of 12 and 1 box
        [InlineData(1, null, null, "")]      // a factor of 1 means no outer pack
        public void PacksAndLooseUnits(decimal oFactor, int? packs, int? units, string packing)
        {
            var line = Line(Goods(DUAL, 10, oFactor: oFactor), 250);
            Assert.Equal((decimal?)packs, line.Packs);
            Assert.Equal((decimal?)units, line.Units);
            Assert.Equal(packing, line.Packing);
        }

        // ---- accounts ----

        [Theory]
        [InlineData("SUI", 1)] [InlineData("PUO", 1)] [InlineData("STI", 1)] [InlineData("GRN", 1)]
        [InlineData("DNI", 2)] [InlineData("CNI", 3)]
        [InlineData("SUO", 4)] [InlineData("STO", 4)] [InlineData("ETM", 4)] [InlineData("DLN", 4)] [InlineData("SAO", 4)]
        [InlineData("DNO", 5)] [InlineData("CNO", 6)]
        [InlineData("JOU", 0)]
        public void AccountSetByDocumentType(string dtype, int account)
        {
            var set = new AccountsSet { SUI = 1, DNI = 2, CNI = 3, SUO = 4, DNO = 5, CNO = 6,
                SUIName = "A1", DNIName = "A2", CNIName = "A3", SUOName = "A4", DNOName = "A5", CNOName = "A6" };
            Assert.Equal(account, set.GetAccountID(dtype));
            Assert.Equal(account == 0 ? "" : "A" + account, set.GetAccountName(dtype));
        }

        [Theory]
        [InlineData(SpecialAccountType.Cash, "C")]
        [InlineData(SpecialAccountType.Purchase, "P")]
        [InlineData(SpecialAccountType.DiscountReceived, "V")]
        [InlineData(SpecialAccountType.Sale, "S")]
        [InlineData(SpecialAccountType.DiscountAllowed, "D")]
        [InlineData(SpecialAccountType.Stock, "I")]
        [InlineData(SpecialAccountType.RoundOff, "R")]
        [InlineData(SpecialAccountType.PandLAccount, "A")]
        [InlineData(SpecialAccountType.Other, null)]   // falls to type "O", which is never loaded
        public void SpecialAccountByType(SpecialAccountType type, string code)
        {
            foreach (var c in "CPVSDIRA")
                if (!GeneralLists.SpecialAccounts.Exists(a => a.Type == c.ToString()))
                    GeneralLists.SpecialAccounts.Add(new SpecialAccount { ID = 100 + c, Name = "Account " + c, Type = c.ToString() });
            Assert.Equal(code, SpecialAccount.GetSpecialAccount(type)?.Type);
        }

        [Theory]
        [InlineData("GOV", 4)]
        [InlineData("SEZD", 2)]
        [InlineData("gov", 0)]   // case-sensitive: unknown codes fall back to "Others"
        public void PartyTypeIndexOfStoredCode(string code, int index)
        {
            Assert.Equal(index, PartyType.GetIndex(code));
        }

        // Whole units after conversion do not depend on the machine's decimal separator.
        [Fact]
        public void DirectQuantityInCommaDecimalCulture()
        {
            var saved = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal(30M, GenBoxDirect.GetQuantity(2.5M, 12M));
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = saved; }
        }

        // ---- countries ----

        [Theory]
        [InlineData("dd/MM/yyyy", "dd/MM/yyyy")]
        [InlineData("dd.MM.yy", "dd.MM.yy")]
        [InlineData("dd-MMM-yyyy hh:mm", "yyyy-MM-dd")]   // anything but y, M, d and separators is refused
        public void CountryDateFormatIsChecked(string stored, string used)
        {
            var r = new RegionData { DateFormat = stored };
            Assert.Equal(used, r.DateFormat);
        }

        // ---- re-order formula ----

        // A bracket that comes out negative is written back with a leading minus and still computes.
        [Fact]
        public void ReorderFormulaTakesANegativeBracket()
        {
            Assert.Equal(-9m, new InlineCalculator("(2-5)*3", 0).Compute());
        }
    }
}
