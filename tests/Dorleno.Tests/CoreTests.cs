using System;
using System.Globalization;
using Dorleno;
using Xunit;

// Every test class sets the program's static settings (Settings, RFIDDecoder), so none run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorleno.Tests
{
    /// <summary>
    /// The shared core's logic that runs without WPF or SQL Server: amounts in words, rounding,
    /// date helpers, the AES round trip, the connection file format and the RFID EPC decoder.
    /// These tests set Settings and RFIDDecoder statics, so they run in one collection.
    /// </summary>
    [Collection("CoreStatics")]
    public class CoreTests
    {
        static decimal D(string s) => decimal.Parse(s, CultureInfo.InvariantCulture);

        // Amounts in words, Indian and international grouping, with and without a denomination.
        [Theory]
        [InlineData("1234567", false, "", "*** Twelve Lakh Thirty Four Thousand Five Hundred Sixty Seven Rupee ***")]
        [InlineData("1500000000", false, "", "*** One Hundred Fifty Crore Rupee ***")]
        [InlineData("1234567", true, "", "*** One Million Two Hundred Thirty Four Thousand Five Hundred Sixty Seven Rupee ***")]
        [InlineData("12.05", false, "", "*** Twelve and 05/100 Rupee ***")]
        [InlineData("12.50", false, "Paise", "*** Rupee Twelve and Paise Fifty ***")]
        [InlineData("0", false, "", "*** Zero Rupee ***")]
        public void AmountInWords(string amount, bool millions, string denomination, string expected)
        {
            var country = Settings.Country;
            bool oldMillions = Settings.Millions;
            try
            {
                Settings.Country = new Country { CurrencyName = "Rupee", Denomination = denomination, Decimals = 2 };
                Settings.Millions = millions;
                Assert.Equal(expected, AmountString.AmountInString(D(amount)));
            }
            finally
            {
                Settings.Country = country;
                Settings.Millions = oldMillions;
            }
        }

        // Rounding rules by stored code: half-up from the floor, ceiling, floor, and the normal
        // half-up to a given multiplier.
        [Theory]
        [InlineData("R", "2.5", "3")]
        [InlineData("R", "-2.5", "-2")]
        [InlineData("R", "2.49", "2")]
        [InlineData("C", "2.1", "3")]
        [InlineData("F", "2.9", "2")]
        public void RoundingByCode(string code, string number, string expected)
        {
            Settings.GoodsSetting ??= new GoodsSetting { Decimals = 3 };
            Assert.Equal(D(expected), D(number).GetRounded(Rounding.GetRoundedFormat(code)));
        }

        [Fact]
        public void NormalRoundingIsHalfUpToTheMultiplier()
        {
            Settings.GoodsSetting ??= new GoodsSetting { Decimals = 3 };
            Assert.Equal(D("1.235"), Rounding.GetNormal(D("1.2345"), 1000));
            Assert.Equal(D("1.234"), Rounding.GetNormal(D("1.2344"), 1000));
            Assert.Equal(RoundedFormats.Normal, Rounding.GetRoundedFormat("X"));
        }

        [Fact]
        public void DateNumbersAndPeriods()
        {
            var date = new DateTime(2024, 3, 5);
            Assert.Equal(20240305, date.GetDateNumber());
            Assert.Equal(79759694, date.GetReverseDateNumber());
            Assert.Equal("March", date.GetMonthName());
            Assert.Equal(new DateTime(2024, 2, 29), new DateTime(2024, 2, 10).MonthEnd());

            new DateTime(2024, 8, 15).GetQuarter(out DateTime qs, out DateTime qe);
            Assert.Equal((new DateTime(2024, 7, 1), new DateTime(2024, 9, 30)), (qs, qe));

            // Weeks run Sunday to Saturday; 2024-03-05 is a Tuesday.
            date.GetWeek(out DateTime ws, out DateTime we);
            Assert.Equal((new DateTime(2024, 3, 3), new DateTime(2024, 3, 9)), (ws, we));
        }

        [Fact]
        public void MomentsAndSqlDateStrings()
        {
            var moment = new DateTime(2020, 1, 2, 1, 30, 45).DateToMoment();
            Assert.Equal(1530, moment);
            Assert.Equal(new DateTime(2020, 1, 2, 1, 30, 0), DateExtension.MomentToDate(moment));
            Assert.Equal("25:30", moment.GetTime());

            var date = new DateTime(2024, 3, 5);
            Assert.Equal("2024-3-5", date.GetJustDateSQL());
            Assert.Equal(date, date.GetJustDateSQL().DateFromSQLString());
            Assert.Throws<Exception>(() => "2024/3/5".DateFromSQLString());
        }

        [Fact]
        public void AesRoundTrip()
        {
            var (encrypted, bytes) = AESEncryptor.Encrypt("Company 42");
            Assert.True(encrypted);
            string stored = AESEncryptor.BytesToString(bytes);
            var (decrypted, text) = AESEncryptor.Decrypt(AESEncryptor.StringToBytes(stored));
            Assert.True(decrypted);
            Assert.Equal("Company 42", text);

            // A cipher text that is not a whole block fails without throwing.
            Assert.False(AESEncryptor.Decrypt(new byte[] { 1, 2, 3 }).Item1);
        }

        // The connection file as NewConnection writes it and MainWindow reads it: marker, connection
        // text, machine tag and name, hash tag and a hash of all that, in Base64.
        [Fact]
        public void ConnectionFileHashCoversMarkerConnectionAndMachine()
        {
            const string MachineTag = "<MACHINE>", HashTag = "<HASH>";
            string con = "L" + "Server=.;Database=Books" + MachineTag + "PC-1" + HashTag;
            con += Utility.ComputeHash(con);
            string file = Utility.StringToBase64String(con);

            string read = Utility.Base64StringToString(file);
            Assert.Equal(con, read);
            int hti = read.IndexOf(HashTag) + HashTag.Length;
            Assert.Equal(read[hti..], Utility.ComputeHash(read[..hti]));

            string tampered = read.Replace("PC-1", "PC-2");
            Assert.NotEqual(tampered[hti..], Utility.ComputeHash(tampered[..hti]));

            // SHA-1 of "abc" in Base64.
            Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", Utility.ComputeHash("abc"));
        }

        [Fact]
        public void RfidEpcRoundTrip()
        {
            RFIDDecoder.CompanyPrefix = "8901234";
            RFIDDecoder.BatchBits = 12;

            string gtin = RFIDDecoder.BuildGTIN14(123, "0", 5);
            Assert.Equal(14, gtin.Length);
            Assert.StartsWith("0890123400123", gtin);

            var epc = RFIDDecoder.GetEPC(gtin, 77, 5, 1, 5);
            Assert.True(epc.IsValid);
            Assert.Equal(24, epc.EPC.Length);
            Assert.StartsWith("30", epc.EPC);

            var r = RFIDDecoder.GetGTIN(epc.EPC.ToLower());
            Assert.True(r.IsValid);
            Assert.Equal(gtin, r.GTIN14);
            Assert.Equal("Y", r.OwnProduct);
            Assert.Equal(123d, r.Goods);
            Assert.Equal(5d, r.Batch);
            Assert.Equal(77d, r.BSNO);
        }

        // Unreadable EPCs: wrong length, a header other than SGTIN-96 (0x30), and a GTIN that is
        // not 14 digits when encoding.
        [Theory]
        [InlineData("3034")]
        [InlineData("310000000000000000000000")]
        public void RfidRejectsUnknownEpc(string epc)
        {
            Assert.False(RFIDDecoder.GetGTIN(epc).IsValid);
        }

        [Fact]
        public void RfidRejectsShortGtin()
        {
            Assert.False(RFIDDecoder.GetEPC("12345", 1, 0, 1, 5).IsValid);
        }
    }
}
