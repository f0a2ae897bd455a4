using System;
using System.Globalization;

namespace Dorleno.Printing
{
    /// <summary>
    /// One part of a label date for the template tags &lt;PDD&gt;, &lt;PMMM&gt;, &lt;EYYYY&gt;, ...:
    /// DD day, MM month number, MMM month abbreviation, YY two-digit year, YYYY full year.
    /// A date that is not there gives an empty text.
    /// </summary>
    public static class LabelDateParts
    {
        public static string DatePart(this DateTime? date, string part)
        {
            if (date == null) return "";
            DateTime D = (DateTime)date;
            switch (part)
            {
                case "DD": return D.ToString("dd", CultureInfo.InvariantCulture);
                case "MM": return D.ToString("MM", CultureInfo.InvariantCulture);
                case "MMM": return D.ToString("MMM", CultureInfo.InvariantCulture);
                case "YY": return D.ToString("yy", CultureInfo.InvariantCulture);
                case "YYYY": return D.ToString("yyyy", CultureInfo.InvariantCulture);
                default: return "";
            }
        }
    }
}
