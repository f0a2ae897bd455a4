/*
 * Rounding helpers for decimal amounts and quantities. The static constructor derives power-of-ten
 * multipliers from the configured decimal places. GetRoundedFormat maps a one-letter code to a
 * RoundedFormats value, and the GetRounded extension applies that mode, using GetNormal with
 * QuantityMultiplier for quantities. FourDigit fixes a value at four decimal places.
 */
using System;
using System.Globalization;

namespace Dorleno
{
    public static class Rounding
    {
        public static decimal Multiplier;
        public static decimal QuantityMultiplier;

        static Rounding()
        {
            Multiplier = 0;
            QuantityMultiplier = 1000;

            // Builds 10^Decimals from text, e.g. Decimals 2 gives "100" and then 100. These values
            // replace the starting values set just above.
            Multiplier = decimal.Parse("1" + new string('0', Settings.Global.Decimals));
            QuantityMultiplier = decimal.Parse("1" + new string('0', Settings.GoodsSetting.Decimals));
        }

        /// <summary>
        /// Rounded is half-up toward positive infinity: 2.5 gives 3 and 2.49 gives 2. For -2.5,
        /// Floor is -3 and the fraction is 0.5, so the result is -2. Normal is passed on to
        /// Utility.TrimmedDecimals.
        /// </summary>
        public static decimal GetRounded(this decimal Number, RoundedFormats RF = RoundedFormats.Normal)
        {
            switch (RF)
            {
                case RoundedFormats.Rounded:
                    if ((Number - Math.Floor(Number)) >= 0.5M)
                    {
                        return (Math.Floor(Number + 1));
                    }
                    else
                    {
                        return Math.Floor(Number);
                    }

                case RoundedFormats.Ceiling:
                    return Math.Ceiling(Number);

                case RoundedFormats.Floor:
                    return Math.Floor(Number);

                case RoundedFormats.Quantity:
                    return GetNormal(Number, QuantityMultiplier);

                default:
                    return Utility.TrimmedDecimals(Number);
            }
        }

        /// <summary>
        /// Half-up rounding to 1/Mul. With Mul 1000, 1.2345 becomes 1234.5, then 1235, then 1.235.
        /// The text cut truncates toward zero; negatives are then stepped down, so they round half
        /// away from zero.
        /// </summary>
        public static decimal GetNormal(decimal Number, decimal Mul)
        {
            decimal Num = Number * Mul;
            // F6 in the invariant culture always contains a point, whatever the current culture,
            // so IndexOf never returns -1 here.
            string S = Num.ToString("F6", CultureInfo.InvariantCulture);
            decimal D = decimal.Parse(S.Substring(0, S.IndexOf('.')), CultureInfo.InvariantCulture);
            // Negative example with Mul 1000: -1.2345 gives Num -1234.5 and text "-1234.500000". D
            // starts at -1234, and since D - Num = 0.5, D becomes -1235, giving -1.235.
            if ((Num - D) >= 0.5M) { D++; }
            else if ((D - Num) >= 0.5M) { D--; }
            return D / Mul;
        }

        /// <summary>
        /// The codes are case-sensitive single letters. Any other string, including null or "r",
        /// gives Normal.
        /// </summary>
        public static RoundedFormats GetRoundedFormat(string RF)
        {
            switch (RF)
            {
                case "R":
                    return RoundedFormats.Rounded;
                case "C":
                    return RoundedFormats.Ceiling;
                case "F":
                    return RoundedFormats.Floor;
                case "Q":
                    return RoundedFormats.Quantity;
                default:
                    return RoundedFormats.Normal;
            }
        }

        /// <summary>
        /// Formats to four decimals and parses back with the same current culture, so the result
        /// carries four decimal places, e.g. 1.23456 becomes 1.2346.
        /// </summary>
        public static decimal FourDigit(this decimal Amount)
        {
            return decimal.Parse(Amount.ToString("F4"));
        }
    }
}
