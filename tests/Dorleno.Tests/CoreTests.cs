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

        // Negatives are rounded by the same half rule as positives, not cut toward zero.
        [Fact]
        public void NormalRoundingRoundsNegativesLikePositives()
        {
            Settings.GoodsSetting ??= new GoodsSetting { Decimals = 3 };
            Assert.Equal(D("-1.235"), Rounding.GetNormal(D("-1.2346"), 1000));
            Assert.Equal(D("-1.234"), Rounding.GetNormal(D("-1.2344"), 1000));
        }

        // A comma decimal separator in the current culture does not change the rounding.
        [Fact]
        public void NormalRoundingInCommaDecimalCulture()
        {
            Settings.GoodsSetting ??= new GoodsSetting { Decimals = 3 };
            var saved = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(D("1.235"), Rounding.GetNormal(D("1.2345"), 1000));
            }
            finally { CultureInfo.CurrentCulture = saved; }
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

        // Base64 round trip keeps accented characters.
        [Fact]
        public void AesBase64KeepsNonAsciiText()
        {
            Assert.Equal("Caf\u00e9", AESEncryptor.Base64StringToString(AESEncryptor.StringToBase64String("Caf\u00e9")));
        }
    }
}
