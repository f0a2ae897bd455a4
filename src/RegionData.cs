/*
 * Wraps a RegionInfo with a stored date format, an LCID string and a decimal count. The name and
 * ISO code properties read straight from Region, while the DateFormat getter passes the stored
 * text through GetDateFormat's check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dorleno
{
    public class RegionData
    {
        public RegionInfo Region { get; set; }
        string dateFormat = "";
        public string LCID = "";
        public string DateFormat
        {
            get { return GetDateFormat(); }
            set { dateFormat = value; }
        }
        public string Name { get { return Region.EnglishName; } }
        public string ISOTwoCode { get { return Region.TwoLetterISORegionName; } }
        public string ISOThreeCode { get { return Region.ThreeLetterISORegionName; } }
        public int Decimals;

        public string GetDateFormat()
        {
            bool bsafe = true;
            string dateformat="yyyy-MM-dd";

            List<string> designators = new List<string>(new[] { "y", "M", "d", "-", ".", "/", " " });
            // Each character must be y, M, d, '-', '.', '/' or space; "dd/MM/yyyy" passes, "dd
            // MMM, yyyy" fails on the comma and yields "yyyy-MM-dd", and an empty format passes as
            // empty.
            for (int i = 0; i < dateFormat.Length; i++)
            {
                if (!designators.Contains(dateFormat.Substring(i, 1)))
                {
                    bsafe = false;
                    break;
                }
            }
            if (bsafe) dateformat = dateFormat;
            return dateformat;
        }
    }
}
