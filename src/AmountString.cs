/*
 * Spells a decimal amount out in English words for printing, framed as "*** ... ***" with the
 * currency name. AmountInString splits the whole part from the fractional digits. The whole part
 * goes to StringFromAmount, which peels off place values from largest to smallest with GetNumber
 * and recurses for any group above a hundred. Settings.Millions chooses between Billion/Million
 * and Crore/Lakh grouping. Settings.Global.Decimals sets how many fractional digits are read.
 * Settings.Country.Denomination chooses whether the fraction is spelled out or written as a ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dorleno
{
    public static class AmountString
    {
        /// <summary>
        /// Indices 0 to 20 hold the words for those numbers. StringFromAmount only indexes it with
        /// values below 20 (units, teens, hundreds digits) or 0.
        /// </summary>
        public static List<string> NumberString;
        /// <summary>
        /// Index i holds the word for i*10, and index 10 holds "Hundred". StringFromAmount only
        /// reads indices 2 to 9, because tens are extracted only when the remainder is above 19.
        /// </summary>
        public static List<string> Tens;

        static AmountString()
        {
            NumberString = new List<string>();
            NumberString.Add("Zero");
            NumberString.Add("One");
            NumberString.Add("Two");
            NumberString.Add("Three");
            NumberString.Add("Four");
            NumberString.Add("Five");
            NumberString.Add("Six");
            NumberString.Add("Seven");
            NumberString.Add("Eight");
            NumberString.Add("Nine");
            NumberString.Add("Ten");
            NumberString.Add("Eleven");
            NumberString.Add("Twelve");
            NumberString.Add("Thirteen");
            NumberString.Add("Fourteen");
            NumberString.Add("Fifteen");
            NumberString.Add("Sixteen");
            NumberString.Add("Seventeen");
            NumberString.Add("Eighteen");
            NumberString.Add("Nineteen");
            NumberString.Add("Twenty");

            Tens = new List<string>();
            Tens.Add("Zero");
            Tens.Add("Ten");
            Tens.Add("Twenty");
            Tens.Add("Thirty");
            Tens.Add("Forty");
            Tens.Add("Fifty");
            Tens.Add("Sixty");
            Tens.Add("Seventy");
            Tens.Add("Eighty");
            Tens.Add("Ninety");
            Tens.Add("Hundred");
        }

        /// <summary>
        /// Worked example with Millions on, Decimals 2, and Denomination set, for 125.50: the whole
        /// part is "One Hundred Twenty Five". GetDecimals gives 50, spelled "Fifty". The result is
        /// "*** &lt;CurrencyName&gt; One Hundred Twenty Five and &lt;Denomination&gt; Fifty ***".
        /// </summary>
        public static string AmountInString(decimal Amount)
        {
            StringBuilder S = StringFromAmount(Amount);

            if (Settings.Global.Decimals > 0)
            {
                int D = GetDecimals(Amount);
                // A zero fraction adds nothing, so 125.00 reads only the whole part.
                if (D > 0)
                {
                    // div is the denominator for the ratio form, e.g. 100 when Decimals is 2.
                    int div = (int)Math.Pow(10, Settings.Global.Decimals);
                    S.Append(" and ");

                    if (!string.IsNullOrEmpty(Settings.Country.Denomination))
                    {
                        S.Append(Settings.Country.Denomination + " ");
                        S.Append(StringFromAmount(D));
                    }
                    else
                    {
                        // Padding keeps leading zeros in the numerator: 125.05 gives D = 5,
                        // written "05/100".
                        S.Append(D.ToString().PadLeft(Settings.Global.Decimals, '0'));
                        S.Append("/");
                        S.Append(div.ToString());
                    }
                }
            }

            // The currency name goes in front when a denomination is spelled out, and at the end
            // after a ratio fraction.
            if (!string.IsNullOrEmpty(Settings.Country.Denomination))
            {
                S.Insert(0, Settings.Global.CurrencyName + " ");
            }
            else
            {
                S.Append(" " + Settings.Global.CurrencyName);
            }

            S.Insert(0, "*** ");
            S.Append(" ***");
            return S.ToString();
        }

        /// <summary>
        /// Only the integer part is spelled. The final units step casts to int, which drops any
        /// fraction. Each nonzero group is appended with a single space separator. An amount below
        /// 1 yields "Zero".
        /// </summary>
        private static StringBuilder StringFromAmount(decimal Amount)
        {
            decimal B = 1000000000;
            decimal M = 1000000;
            decimal C = 10000000;
            decimal L = 100000;
            decimal T = 1000;
            decimal H = 100;
            decimal I = 10;

            StringBuilder S = new StringBuilder();

            // Indian grouping, e.g. 1234567: Crore 0, Lakh 12, Thousand 34, Hundred 5, tens 6,
            // units 7. This gives "Twelve Lakh Thirty Four Thousand Five Hundred Sixty Seven".
            if (!Settings.Millions)
            {
                int D;
                D = GetNumber(Amount, C);
                Amount = Amount - (C * D);
                int L1 = GetNumber(Amount, L);
                Amount = Amount - (L * L1);
                int T1 = GetNumber(Amount, T);
                Amount = Amount - (T * T1);
                int H1 = GetNumber(Amount, H);
                Amount = Amount - (H * H1);
                int I1 = 0;
                // Remainders up to 19 stay whole so that NumberString supplies the teen word
                // directly. Only 20 to 99 is split into tens plus units.
                if (Amount > 19)
                {
                    I1 = GetNumber(Amount, I);
                    Amount = Amount - (I * I1);
                }

                if (D > 0)
                {
                    // Group counts can exceed 99, so each is spelled by recursing. For example,
                    // 234 Thousand becomes "Two Hundred Thirty Four Thousand".
                    S.Append(StringFromAmount(D).ToString() + " Crore");
                }

                if (L1 > 0)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(StringFromAmount(L1).ToString() + " Lakh");
                }

                if (T1 > 0)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(StringFromAmount(T1).ToString() + " Thousand");
                }

                if (H1 > 0)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(NumberString[H1] + " Hundred");
                }

                if (I1 > 0)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(Tens[I1]);
                }

                // After the tens step the remainder is below 10, or below 20 when tens were
                // skipped, so the index is always inside NumberString.
                if (Math.Floor(Amount) >= 1)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(NumberString[(int)Amount]);
                }

                // Reached only when every group and the remainder were zero, so 0 and 0.75 both
                // read "Zero".
                if (S.Length == 0) { S.Append(NumberString[0]); }
            }
            else
            {
                // International grouping, e.g. 1234567 gives "One Million Two Hundred Thirty Four
                // Thousand Five Hundred Sixty Seven".
                int D;
                D = GetNumber(Amount, B);
                Amount = Amount - (B * D);
                int M1 = GetNumber(Amount, M);
                Amount = Amount - (M * M1);
                int T1 = GetNumber(Amount, T);
                Amount = Amount - (T * T1);
                int H1 = GetNumber(Amount, H);
                Amount = Amount - (H * H1);
                int I1 = 0;
                if (Amount > 19)
                {
                    I1 = GetNumber(Amount, I);
                    Amount = Amount - (I * I1);
                }

                if (D > 0)
                {
                    S.Append(StringFromAmount(D).ToString() + " Billion");
                }

                if (M1 > 0)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(StringFromAmount(M1).ToString() + " Million");
                }

                if (T1 > 0)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(StringFromAmount(T1).ToString() + " Thousand");
                }

                if (H1 > 0)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(NumberString[H1] + " Hundred");
                }

                if (I1 > 0)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(Tens[I1]);
                }

                if (Math.Floor(Amount) >= 1)
                {
                    if (S.Length > 0) { S.Append(" "); }
                    S.Append(NumberString[(int)Amount]);
                }

                if (S.Length == 0) { S.Append(NumberString[0]); }
            }

            return S;
        }

        /// <summary>
        /// Integer quotient by truncation. For 1234567 / 100000 = 12.34567, "F10" gives
        /// "12.3456700000". Dropping the last 11 characters (the separator and ten digits) leaves
        /// "12".
        /// </summary>
        public static int GetNumber(decimal Amount, decimal Divisor)
        {
            // Amount.ToString(F10) works for whole, decimal may not, returning e.10 for large Numbers
            string S = (Amount / Divisor).ToString("F10");
            return int.Parse(S.Substring(0, S.Length - 11));
        }

        public static int GetDecimals(decimal Amount)
        {
            string S = Amount.ToString("F4");
            // "F4" always yields four fractional digits, and the first Decimals of them are kept.
            // With Decimals 2, 125.5 becomes "125.5000", then "50", then 50.
            return int.Parse(S.Substring(S.Length - 4, Settings.Global.Decimals));
        }
    }
}
