/*
 * Describes one field of a text print form, using single-letter codes for page part, alignment,
 * pages and print code, and copies it to and from a DataTable row. TablesToString packs a lines
 * table and a fields table into one string of marked XML sections, followed by a hash of
 * everything before it. StringToTables reverses this and rejects the string unless the recomputed
 * hash matches.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;

namespace Dorleno
{
    public class TextField
    {
        public int Number { get; set; }
        public string PagePart { get; set; } = "H";
        public string Name { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public string AccountCode { get; set; } = "";
        public int FieldWidth { get; set; }
        public int Start { get; set; } = 1;
        public int Decimals { get; set; } = Settings.Global.Decimals;
        public string FormatString { get; set; }= "";
        public string NonZero { get; set; } = "N";
        public string HAlignment { get; set; }= "L";
        public string Pages { get; set; } = "FML";
        public string PrintCode { get; set; } = "N";
        // Storage
        public static string LinesStart = "<LINES>";
        public static string LinesEnd = "</LINES>";
        public static string FieldsStart = "<FIELDS>";
        public static string FieldsEnd = "</FIELDS>";
        public static string HashStart = "<HASH>";
        public static string HashEnd = "</HASH>";

        
        // Display Stuff
        public int DisplayDecimals
        {
            get
            {
                // Decimals apply only when PrintCode is N; any other code displays 0.
                if (PrintCode == "N")
                    return Decimals;
                else
                    return 0;
            }
        }
        public string DisplayAlignment
        {
            get
            {
                // Maps the L, R and C codes to display words; unknown codes, and any PrintCode
                // other than N, show an empty string.
                if (PrintCode == "N")
                {
                    switch (HAlignment)
                    {
                        case "L": return "Left";
                        case "R": return "Right";
                        case "C": return "Centre";
                        default: return "";
                    }
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Null sorts before any field and two nulls compare equal; non-null arguments must be
        /// TextField or the cast throws. Otherwise fields order by Number ascending.
        /// </summary>
        public static int CompareByNumber(object x, object y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                else
                    return -1;
            }
            var x1 = (TextField)x;
            var y1 = (TextField)y;

            if (y == null)
                return 1;
            else
                return x1.Number.CompareTo(y1.Number);
        }

        public void WriteData(DataTable T)
        {
            // The row comes from PrintData.AddTextFieldTableRow, and these column names must match
            // the ones ReadData reads back.
            DataRow Row = PrintData.AddTextFieldTableRow(T);
            Row["NUMBER"] = Number;
            Row["PART"] = PagePart;
            Row["NAME"] = Name;
            Row["PROPERTYNAME"] = PropertyName;
            Row["ACCOUNTCODE"] = AccountCode;
            Row["FIELDWIDTH"] = FieldWidth;
            Row["START"] = Start;
            Row["DECIMALS"] = Decimals;
            Row["FORMATSTRING"] = FormatString;
            Row["NONZERO"] = NonZero;
            Row["HALIGNMENT"] = HAlignment;
            Row["PAGES"] = Pages;
            Row["PRINTCODE"] = PrintCode;
        }

        public void ReadData(DataRow R)
        {
            // Direct casts throw if a column is DBNull or holds another type, so the row must come
            // from a table with these typed columns.
            Number = (int)R["NUMBER"];
            PagePart = (string)R["PART"];
            Name = (string)R["NAME"];
            PropertyName = (string)R["PROPERTYNAME"];
            AccountCode = (string)R["ACCOUNTCODE"];
            FieldWidth = (int)R["FIELDWIDTH"];
            Start = (int)R["START"];
            Decimals = (int)R["DECIMALS"];
            FormatString = (string)R["FORMATSTRING"];
            NonZero = (string)R["NONZERO"];
            HAlignment = (string)R["HALIGNMENT"];
            Pages = (string)R["PAGES"];
            PrintCode = (string)R["PRINTCODE"];
        }

        /// <summary>
        /// The resulting layout is &lt;LINES&gt;lines xml&lt;/LINES&gt;&lt;FIELDS&gt;fields
        /// xml&lt;/FIELDS&gt;&lt;HASH&gt;h&lt;/HASH&gt;. Each table is written with its schema so
        /// ReadXml can rebuild typed columns.
        /// </summary>
        public static string TablesToString(DataTable Lines, DataTable Fields)
        {
            var sb = new StringBuilder();
            sb.Append(LinesStart);
            var writer = new StringWriter();
            Lines.WriteXml(writer, XmlWriteMode.WriteSchema);
            sb.Append(writer.ToString());
            writer.Close();
            sb.Append(LinesEnd);
            sb.Append(FieldsStart);
            writer = new StringWriter();
            Fields.WriteXml(writer, XmlWriteMode.WriteSchema);
            sb.Append(writer.ToString());
            sb.Append(FieldsEnd);
            writer.Close();
            //  Hash contents
            var Hash = Utility.ComputeHash(sb.ToString());
            sb.Append(HashStart + Hash + HashEnd);
            return sb.ToString();
        }
        /// <summary>
        /// Returns (success, Lines, Fields). On failure the error is shown to the user and the
        /// tables may be empty or partly filled.
        /// </summary>
        public static Tuple<bool, DataTable, DataTable> StringToTables(string Data)
        {
            bool Done = false;
            var Lines = new DataTable();
            var Fields = new DataTable();
            string ErrorMessage = "Invalid Print Form !";
            try
            {
                int S = Data.IndexOf(HashStart);
                if (S >= 0)
                {
                    S += HashStart.Length;
                    // If the end marker is missing, IndexOf returns -1 and E goes negative, so the
                    // string is rejected.
                    var E = Data.IndexOf(HashEnd) - S;
                    if (E > 0)
                    {
                        // Test Hash
                        var text = Data.Substring(S, E);
                        // The hash is recomputed over everything before <HASH>, which is exactly
                        // what TablesToString hashed.
                        Data = Data.Substring(0, Data.IndexOf(HashStart));
                        var Hash = Utility.ComputeHash(Data);
                        if (text == Hash)
                        {
                            // The lines section is taken to start at the very beginning, so the
                            // string must begin with <LINES>.
                            S = LinesStart.Length;
                            E = Data.IndexOf(LinesEnd) - S;
                            if (E > 0)
                            {
                                var reader = new StringReader(Data.Substring(S, E));
                                Lines.ReadXml(reader);
                                reader.Close();
                                S = Data.IndexOf(FieldsStart);
                                // FieldsStart must follow the lines section; an index of 0 is
                                // refused.
                                if (S > 0)
                                {
                                    S += FieldsStart.Length;
                                    E = Data.IndexOf(FieldsEnd) - S;
                                    if (E > 0)
                                    {
                                        reader = new StringReader(Data.Substring(S, E));
                                        Fields.ReadXml(reader);
                                        reader.Close();
                                        Done = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // Every failed check ends here, so the user sees the same message whichever step
                // failed.
                if (!Done)
                    throw new DorlenoException(ErrorMessage);
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            return new Tuple<bool, DataTable, DataTable>(Done, Lines, Fields);
        }

    }
}
