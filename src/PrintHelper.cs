/*
 * Supplies the field catalogue and text helpers used when printing documents and labels.
 * BarcodeField pairs a placeholder tag with a readable description, and PrintField holds one named
 * value whose GetValue turns it into text using a ControlData's format, zero suppression, start
 * position and fixed width. For multi-document tables, BuildDocumentPages pads with blank rows so
 * each document starts on a page boundary, and GetDocumentFieldValues then loads page-level fields
 * from the first row of a page. Static members hold shared font sizes, spacing, orientation,
 * output mode and serial column names. SavePrintMetricsAsync stores font and margin settings in
 * the database and, only on success, in Settings.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Dorleno
{
    /// <summary>
    /// A placeholder tag paired with the text shown to users for it, as produced by
    /// GetBarcodeFields.
    /// </summary>
    public class BarcodeField
    {
        public string Field { get; set; }

        public string Description { get; set; }
    }

    public static class PrintHelper
    {
        /// <summary>
        /// Builds a new list on every call, so a caller may change the returned list without
        /// affecting later calls. Entries keep the order listed here, and the &lt;BODY&gt; and
        /// &lt;/BODY&gt; tags appear as a separate pair alongside the value placeholders.
        /// </summary>
        public static List<BarcodeField> GetBarcodeFields()
        {
            return new List<BarcodeField>()
            {
                new BarcodeField() { Field = "<NAME>", Description = "Item Name" },

                new BarcodeField() { Field = "<CODE>", Description = "Item Code" },

                new BarcodeField() { Field = "<UNIT>", Description = "Unit" },

                new BarcodeField() { Field = "<LOCAL>", Description = "Item Name in Local Language" },

                new BarcodeField() { Field = "<HSN>", Description = "HSN/SAC" },

                new BarcodeField() { Field = "<BATCH>", Description = "Batch Name" },

                new BarcodeField() { Field = "<MANUFACTURER>", Description = "Manufacturer Name" },

                new BarcodeField() { Field = "<PACKING>", Description = "Packing" },

                new BarcodeField() { Field = "<PACKINGDATE>", Description = "Date of Packing" },

                new BarcodeField() { Field = "<EXPIRYDATE>", Description = "Date of Expiry" },

                new BarcodeField() { Field = "<MANUFACTUREDATE>", Description = "Date of Manufacture" },

                new BarcodeField() { Field = "<PRICE>", Description = "Sale Price" },

                new BarcodeField() { Field = "<MRP>", Description = "Maximum Retail Price" },

                new BarcodeField() { Field = "<DESCRIPTION>", Description = "Description" },

                new BarcodeField() { Field = "<LINEA>", Description = "Description Line 1" },

                new BarcodeField() { Field = "<LINEB>", Description = "Description Line 2" },

                new BarcodeField() { Field = "<LINEC>", Description = "Description Line 3" },

                new BarcodeField() { Field = "<LINED>", Description = "Description Line 4" },

                new BarcodeField() { Field = "<LINEE>", Description = "Description Line 5" },

                new BarcodeField() { Field = "<LINEF>", Description = "Description Line 6" },

                new BarcodeField() { Field = "<COPIES>", Description = "Number of Copies" },

                new BarcodeField() { Field = "<FULLCODE>", Description = "Item Code Concatenated with Batch Code" },

                new BarcodeField() { Field = "<SERIALNUMBER>", Description = "Serial Number" },

                new BarcodeField() { Field = "<EPC>", Description = "Electronic Product Code" },

                new BarcodeField() { Field = "<BODY>", Description = "Body : Begin" },

                new BarcodeField() { Field = "</BODY>", Description = "Body : End" },

                new BarcodeField() { Field = "<OFFSET>", Description = "Label X Offset" }
            };
        }

        /// <summary>
        /// Letter suffixes shared by AddDocumentFields and GetDocumentFieldValues; field and column
        /// names are a type prefix plus a suffix, for example "STRINGA" or "DECIMALF".
        /// </summary>
        public static string[] Suffixes = { "A", "B", "C", "D", "E", "F" };

        /// <summary>
        /// Appends two header fields per suffix, a string and a decimal, so twelve fields in all,
        /// named so that GetDocumentFieldValues finds them by the same column names.
        /// </summary>
        public static void AddDocumentFields(List<PrintField> Fields)
        {
            foreach (string Suffix in Suffixes)
            {
                Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String,
                    "STRING" + Suffix, "Page Text Fields (" + Suffix + ")"));

                Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Decimal,
                    "DECIMAL" + Suffix, "Page Decimal Fields (" + Suffix + ")"));
            }
        }

        public static string LineDescription = "ROWDESC";         

        /// <summary>
        /// Loads page-level values from the first data row of a page, where CurrentPage counts from
        /// 1. For each suffix it tries four prefixes (STRING, DECIMAL, INTEGER, DATE); a field
        /// found by name is cleared, then filled only if the table has that column and the cell is
        /// not DBNull. The casts expect string, decimal, int and DateTime columns; any other column
        /// type throws InvalidCastException.
        /// </summary>
        public static void GetDocumentFieldValues(PrintData printData, int CurrentPage, int RowsPerPage)
        {
            if (printData.Lines != null)
            {
                DataTable T = printData.Lines;

                // First row of the page: CurrentPage 3 with RowsPerPage 20 gives row index 40.
                int I = (CurrentPage - 1) * RowsPerPage;

                // When the page starts past the last row, no field is touched, so values from the
                // previous page stay in place.
                if (I < T.Rows.Count)
                {
                    foreach (string Suffix in Suffixes)
                    {
                        string ColumnName = "STRING" + Suffix;

                        PrintField P = printData.GetPrintField(ColumnName);

                        if (P != null)
                        {
                            // Cleared before the column check, so a missing column or a null cell
                            // leaves the field empty instead of keeping the previous page's value.
                            P.ResetData();

                            if (T.Columns[ColumnName] != null)
                            {
                                if (T.Rows[I][ColumnName] != DBNull.Value)
                                {
                                    P.StringValue = (string)T.Rows[I][ColumnName];
                                }
                            }
                        }

                        ColumnName = "DECIMAL" + Suffix;

                        P = printData.GetPrintField(ColumnName);

                        if (P != null)
                        {
                            P.ResetData();

                            if (T.Columns[ColumnName] != null)
                            {
                                if (T.Rows[I][ColumnName] != DBNull.Value)
                                {
                                    P.DecimalValue = (decimal)T.Rows[I][ColumnName];
                                }
                            }
                        }

                        ColumnName = "INTEGER" + Suffix;

                        P = printData.GetPrintField(ColumnName);

                        if (P != null)
                        {
                            P.ResetData();

                            if (T.Columns[ColumnName] != null)
                            {
                                if (T.Rows[I][ColumnName] != DBNull.Value)
                                {
                                    P.IntegerValue = (int)T.Rows[I][ColumnName];
                                }
                            }
                        }

                        ColumnName = "DATE" + Suffix;

                        P = printData.GetPrintField(ColumnName);

                        if (P != null)
                        {
                            P.ResetData();

                            if (T.Columns[ColumnName] != null)
                            {
                                if (T.Rows[I][ColumnName] != DBNull.Value)
                                {
                                    P.DateValue = (DateTime)T.Rows[I][ColumnName];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pads a table of one or more documents, each closed by a row whose ENDDOC is "Y", so
        /// every document after the first starts on a new page. Any exception, including the format
        /// checks, is shown with ExceptionMessage.ShowError and not rethrown, so the caller
        /// continues with the table as far as it got. An empty table is left alone and the callback
        /// is not called.
        /// </summary>
        public static void BuildDocumentPages(DataTable T, int RowsPerPage, ConfigureDocumentPages configureDocumentPages = null)
        {
            try
            {
                if (T.Rows.Count > 0)
                {
                    if (T.Columns["ENDDOC"] == null)
                    {
                        throw new DorlenoException("Invalid Document Format.");
                    }

                    if (T.Rows[T.Rows.Count - 1]["ENDDOC"] == DBNull.Value ||
                        (string)T.Rows[T.Rows.Count - 1]["ENDDOC"] != "Y")
                    {
                        throw new DorlenoException("Invalid Document Format.");
                    }

                    int I = 0;

                    bool Done = false;

                    while (!Done)
                    {
                        for (int J = I; J < T.Rows.Count; J++)
                        {
                            I++;

                            if (T.Rows[J]["ENDDOC"] != DBNull.Value)
                            {
                                if ((string)T.Rows[J]["ENDDOC"] == "Y")
                                {
                                    if (I != T.Rows.Count)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        Done = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!Done)
                        {
                            // Inserts blank rows directly after the document's last row until the
                            // next row index is a multiple of RowsPerPage. With RowsPerPage 10 and
                            // a document ending at index 6 (I = 7), rows go in at 7, 8 and 9, and
                            // the next document starts at index 10. New rows are all DBNull,
                            // including ENDDOC, so later scans pass over them.
                            while (I % RowsPerPage != 0)
                            {
                                DataRow R = T.NewRow();
                                T.Rows.InsertAt(R, I);
                                I++;
                            }
                        }
                    }

                    // Runs only after padding, so the callback sees the final page layout.
                    if (configureDocumentPages != null)
                    {
                        configureDocumentPages(T, RowsPerPage);
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        /// <summary>
        /// Shared size constants; GetFormattedText does not read them and falls back to
        /// Settings.PrintFontSize instead.
        /// </summary>
        public static double LargeFontSize = 16;

        public static double MediumFontSize = 13.5;

        public static double SmallFontSize = 11;

        public static double TinyFontSize = 9;

        public static double RowSpace = 2;

        public static double ColumnSpace = 6;

        public static double LighterText = 0.7;

        public static string QRCode = "QRCode";

        public static string Barcode = "Barcode";

        public static string Image = "Image";

        /// <summary>
        /// Builds WPF FormattedText in the Settings.PrintFont family. A font size of 0 means
        /// Settings.PrintFontSize, and a null brush means black. The weight flags are checked in
        /// the order bold, extra bold, thin, so the last true one wins: IsBold and IsThin together
        /// give UltraLight. The culture is fixed to en-US and pixels per dip to 1.0, so the result
        /// does not depend on the machine's culture.
        /// </summary>
        public static FormattedText GetFormattedText(string Text, double fontsize = 0, Brush brush = null, bool IsBold = false, bool IsItalic = false, FlowDirection flowDirection = FlowDirection.LeftToRight, bool IsExtraBold = false, bool IsThin = false)
        {
            if(fontsize == 0)
            {
                fontsize = (double)Settings.PrintFontSize;
            }

            if(brush == null)
            {
                brush = Brushes.Black;
            }

            System.Windows.FontWeight FW = System.Windows.FontWeights.Normal;

            if (IsBold)
            {
                FW = System.Windows.FontWeights.Bold;
            }

            if (IsExtraBold)
            {
                FW = System.Windows.FontWeights.ExtraBold;
            }

            if (IsThin)
            {
                FW = System.Windows.FontWeights.UltraLight;
            }

            System.Windows.FontStyle FS = System.Windows.FontStyles.Normal;

            if (IsItalic)
            {
                FS = System.Windows.FontStyles.Italic;
            }

            System.Windows.Media.Typeface T =
                    new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily(Settings.PrintFont), FS, FW, System.Windows.FontStretches.Normal);

            return new FormattedText(Text, CultureInfo.GetCultureInfo("en-us"), flowDirection, T, fontsize, brush, 1.0d);
        }

        public static System.Printing.PageOrientation Orientation = System.Printing.PageOrientation.Portrait;

        public static PrintOutput PrintOutput = PrintOutput.Preview;

        /// <summary>
        /// Ten column names, SERIALA through SERIALJ, kept in order.
        /// </summary>
        public static List<string> SerialList = new List<string>()
        {
            "SERIALA", "SERIALB", "SERIALC", "SERIALD", "SERIALE", "SERIALF", "SERIALG", "SERIALH", "SERIALI", "SERIALJ"
        };

        /// <summary>
        /// Runs ONEX.PRINTMETRICS on the caller's command with the operator and session from
        /// Settings. Parameters are cleared first because the command may be reused. Settings are
        /// updated only after the command succeeds, so in-memory values never differ from what was
        /// saved; on failure the error is shown and false is returned.
        /// </summary>
        public static async Task<bool> SavePrintMetricsAsync(SqlCommand Command, string font, decimal size, decimal margin, decimal rmargin)
        {
            bool Status = false;

            try
            {
                Command.Parameters.Clear();

                Command.CommandText = "EXEC ONEX.PRINTMETRICS @OPERATOR, @SESSION, @FONT, @SIZE, @MARGIN, @RMARGIN; ";

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);

                Command.Parameters.AddWithValue("@SESSION", Settings.Session);

                Command.Parameters.AddWithValue("@FONT", font);

                Command.Parameters.AddWithValue("@SIZE", size);

                Command.Parameters.AddWithValue("@MARGIN", margin);

                Command.Parameters.AddWithValue("@RMARGIN", rmargin);

                await Command.ExecuteNonQueryAsync();

                Status = true;
            }
            catch (Exception Ex)
            {
                Status = false;

                ExceptionMessage.ShowError(Ex, "Print");
            }

            if(Status)
            {
                Settings.PrintFont = font;

                Settings.PrintFontSize = size;

                Settings.PrintMargin = margin;

                Settings.PrintRightMargin = rmargin;
            }

            return Status;
        }
    }

    /// <summary>
    /// One named printable value. Only the slot matching FieldType is read by GetValue, and
    /// PagePart records where on the page the field belongs.
    /// </summary>
    public class PrintField
    {
        public string Name { get; set; }

        public PrintPagePart PagePart;

        public PrintFieldType FieldType;

        public string Description { get; set; } = "";

        public bool IsCheckBox;

        /// <summary>
        /// Wraps the description in brackets, for example "[ Item Name ]", or returns an empty
        /// string when there is none.
        /// </summary>
        public string DisplayDescription
        {
            get
            {
                if (string.IsNullOrEmpty(Description))
                    return "";

                else
                    return "[ " + Description + " ]";
            }
        }

        public string Location { get { return PagePart.ToString(); } }

        public static string[] DateFormatStrings { get; set; } = { "Default", "MM/yyyy", "MM/yy", "yyyy/MM", "yy/MM" };

        public static string[] Alignments { get; set; } = { "Left", "Centre", "Right" };

        public string StringValue;

        public int? IntegerValue;

        public decimal? DecimalValue;

        public DateTime? DateValue;

        public PrintField(PrintPagePart pagePart, PrintFieldType fieldType, string name, string description, bool isCheckBox = false)
        {
            PagePart = pagePart;

            FieldType = fieldType;

            Name = name;

            Description = description;

            IsCheckBox = isCheckBox;
        }

        /// <summary>
        /// Clears all four value slots, so GetValue then yields an empty result before any
        /// text-field padding.
        /// </summary>
        public void ResetData()
        {
            StringValue = null;

            IntegerValue = null;

            DecimalValue = null;

            DateValue = null;
        }

        /// <summary>
        /// Converts the stored value to text. Strings are trimmed. Integers and decimals are left
        /// empty when NonZero is set and the value is zero. Dates use ControlData.FormatString, or
        /// Settings.Country.DateFormat when that is empty. Image and PrintCode fields always give
        /// an empty value here. Text fields are then cut and padded to a fixed width.
        /// </summary>
        public string GetValue(ControlData controlData)
        {
            string Result = "";

            string DateFormat = controlData.FormatString;

            bool NonZero = controlData.NonZero;

            int Decimals = controlData.Decimals;

            switch (FieldType)
            {
                case PrintFieldType.String:
                    if (!string.IsNullOrEmpty(StringValue))
                    {
                        Result = StringValue.Trim();
                    }

                    break;


                case PrintFieldType.Integer:

                    if (IntegerValue != null)
                    {
                        if (!NonZero)
                        {
                            Result = IntegerValue.ToString();
                        }

                        else if (IntegerValue != 0)
                        {
                            Result = IntegerValue.ToString();
                        }
                    }

                    break;



                case PrintFieldType.Decimal:

                    if (DecimalValue != null)
                    {
                        if (!NonZero)
                        {
                            // Decimals 0 to 3 give fixed-point with that many places (2 turns 12.5
                            // into "12.50"), 4 gives the "N" number format, and larger values give
                            // the "C" currency format, all in the current culture.
                            if (Decimals <= 3)
                                Result = DecimalValue.Value.ToString("F" + Decimals.ToString());

                            else if (Decimals == 4)
                                Result = DecimalValue.Value.ToString("N");

                            else
                                Result = DecimalValue.Value.ToString("C");
                        }

                        else if (DecimalValue != 0)
                        {
                            if (Decimals <= 3)
                                Result = DecimalValue.Value.ToString("F" + Decimals.ToString());

                            else if (Decimals == 4)
                                Result = DecimalValue.Value.ToString("N");

                            else
                                Result = DecimalValue.Value.ToString("C");
                        }
                    }

                    break;

                case PrintFieldType.Date:

                    if (DateValue != null)
                    {
                        DateTime D = DateValue.Value;

                        Result = (string.IsNullOrEmpty(DateFormat)) ? D.ToString(Settings.Country.DateFormat) : D.ToString(DateFormat);
                    }

                    break;

                case PrintFieldType.Image:

                    break;

                case PrintFieldType.PrintCode:

                    break;
            }

            // Start counts from 1: Start 3 drops the first two characters, and a value no longer
            // than that becomes empty.
            if (controlData.IsTextField)
            {
                if(controlData.Start > 1)
                {
                    int X = controlData.Start - 1; 

                    Result = (Result.Length > X) ? Result.Substring(X) : ""; 
                }
                
                switch (controlData.HorizontalAlignment)
                {
                    case System.Windows.HorizontalAlignment.Left:
                        // The result always has exactly FieldWidth characters; longer values keep
                        // their leading characters. With width 5, "AB" becomes "AB   ".
                        Result = Result.PadRight(controlData.FieldWidth, ' ').Substring(0, controlData.FieldWidth);
                        break;

                    case System.Windows.HorizontalAlignment.Right:
                        // With width 5, "AB" becomes "   AB".
                        Result = Result.PadLeft(controlData.FieldWidth, ' ').Substring(0, controlData.FieldWidth);
                        break;

                    default:
                        // Any alignment other than left or right is centred, with the odd extra
                        // space on the right: width 5 and "AB" give a shortage of 3, so one space
                        // before and two after.
                        int Shortage = controlData.FieldWidth - Result.Length;
                        if (Shortage > 0)
                        {
                            int Left = Shortage / 2;

                            int Right = Shortage - Left;

                            Result = new String(' ', Left) + Result + new String(' ', Right);
                        }
                        else
                        {
                            Result = Result.Substring(0, controlData.FieldWidth);
                        }
                        break;
                }
            }

            return Result;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name; returns the first match or null.
        /// </summary>
        public static PrintField GetPrintFieldObject(string name, List<PrintField> list)
        {
            foreach (PrintField P in list)
            {
                if (P.Name == name)
                    return P;
            }
            return null;
        }
    }
}
