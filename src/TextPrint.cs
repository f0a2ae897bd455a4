/*
 * Renders a line-based print template and its data rows into a text file, page by page. The
 * constructor finds the template's body line and works out rows per page, the total page count and
 * the requested page range. Print walks the pages; for each template line ParseRow splits the text
 * at '#n' field markers into text and field tokens, and Expand writes them, resolving fields
 * through ReadTextField, IsPrintable and GetFieldValue. The body line is written once per row
 * slot, with CurrentRow set to that data row. PrintData.ControlData is shared state that
 * ReadTextField loads and the later steps read, and setting CurrentPage also updates the
 * PageNumber and NextPageNumber fields.
 */
using System.Data;
using System.IO;

namespace Dorleno
{
    public class TextPrinting
    {
        // all line feed characters are \r\n
        public char[] LineFeed = ['\r', '\n'];

        // each block is printed page-by-page
        public int RowsPerPage;
        /// <summary>
        /// Index of the first template row marked BODY "Y", or -1 when there is none.
        /// </summary>
        public int BodyRow = -1;
        public bool HasBody;
        public int StartPage;
        public int EndPage;
        /// <summary>
        /// Total page count of the whole document, kept after pageCount is narrowed to the selected
        /// range. IsPrintable compares against it to find the last page.
        /// </summary>
        public int Pages;
        private int pageCount = 0;
        public int PageCount { get { return pageCount; } }
        private int currentPage = 0;
        /// <summary>
        /// Setting the page also writes it into the "PageNumber" print field and moves NextPage one
        /// ahead, which updates "NextPageNumber", so template fields track the page being written.
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                currentPage = value;
                PrintField? fld = PrintData.GetPrintField("PageNumber");
                if (fld != null)
                {
                    fld.IntegerValue = currentPage;
                }
                NextPage = currentPage + 1;
            }
        }
        private int nextPage = 0;
        public int NextPage
        {
            get
            {
                return nextPage;
            }
            set
            {
                nextPage = value;
                PrintField? fld = PrintData.GetPrintField("NextPageNumber");
                if (fld != null)
                {
                    fld.IntegerValue = nextPage;
                }
            }
        }
        public string FileName; // output is printed into this file
        public bool Preview;
        public bool BuildDocumentPages;
        public BinaryWriter? Writer;

        public DataRow? CurrentRow; // current data row
        public PrintData PrintData;
        public ConfigureDocumentPages? ConfigureDocumentPages;
        /// <summary>
        /// Throws when the template has no lines. Only the first template row's PAGEBREAK is read,
        /// and any value but "Y" puts all data rows on one page. With a body, the page count is the
        /// number of data rows divided by ROWS and rounded up, so 23 rows at 10 per page give 3.
        /// With no body, or with no data rows, there is 1 page.
        /// </summary>
        public TextPrinting(PrintData printData, int startPage = 0, int endPage = 0, bool preview = false, bool buildDocumentPages = false, ConfigureDocumentPages? configureDocumentPages = null)
        {
            Preview = preview;
            BuildDocumentPages = buildDocumentPages;
            ConfigureDocumentPages = configureDocumentPages;

            PrintData = printData;

            pageCount = 1;
            StartPage = 1;
            EndPage = 1;
            if (PrintData.Document.Rows.Count == 0)
            {
                throw new DorlenoException("Can not print !\nSelected Print Form has no contents.");
            }

            // is page break is used ?
            bool noPageBreak = ((string)PrintData.Document.Rows[0]["PAGEBREAK"] == "Y" ? false : true);


            //--this determines if there is a body definition in the report
            // a page definition must have only one body. If there is any definition
            // after "body" line, those will be printed after printing the body
            for (int i = 0; i < PrintData.Document.Rows.Count; i++)
            {
                if ((string)PrintData.Document.Rows[i]["BODY"] == "Y")
                {
                    BodyRow = i;
                    RowsPerPage = (int)PrintData.Document.Rows[i]["ROWS"];
                    HasBody = true;
                    break;
                }
            }

            if (HasBody)
            {
                if (noPageBreak)
                {
                    RowsPerPage = PrintData.Lines.Rows.Count;
                }

                if (PrintData.Lines.Rows.Count > 0)
                {
                    if (BuildDocumentPages)
                    {
                        PrintHelper.BuildDocumentPages(PrintData.Lines, RowsPerPage, ConfigureDocumentPages);
                    }
                    PrintHelper.GetDocumentFieldValues(PrintData, 1, RowsPerPage); // for counting

                    pageCount = PrintData.Lines.Rows.Count / RowsPerPage;
                    if ((PrintData.Lines.Rows.Count % RowsPerPage) > 0)
                    {
                        pageCount++;
                    }
                }
                EndPage = pageCount;
            }
            Pages = PageCount;
            // A positive startPage needs startPage <= endPage <= the total, so a start given
            // without an end throws, while startPage 0 prints every page. With 5 pages, a range of
            // 2 to 4 gives a PageCount of 3 while Pages stays 5.
            if (startPage > 0)
            {
                if (startPage <= EndPage && endPage <= EndPage && startPage <= endPage)
                {
                    StartPage = startPage;
                    EndPage = endPage;
                }
                else
                {
                    throw new DorlenoException("Can not print !\nInvalid page range selection.");
                }
            }
            pageCount = EndPage - StartPage + 1;
            CurrentPage = StartPage;
        }
        /// <summary>
        /// Writes to Printer.TextFileName under the data path, replacing any earlier file, in the
        /// encoding from Settings.DEncoding. If anything throws, the error is shown and false is
        /// returned; the writer is closed in all cases.
        /// </summary>
        public bool Print()
        {
            bool Result = false;
            Writer = null;
            try
            {
                Printer.CheckDataPath();
                //-- Get a file name to save the file
                FileName = Settings.Global.DataPath + @"\" + Printer.TextFileName;

                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }

                Writer = new BinaryWriter(File.Open(FileName, FileMode.Create), Utility.GetEncoding(Settings.DEncoding));

                CurrentPage = StartPage;
                PrintHelper.GetDocumentFieldValues(PrintData, CurrentPage, RowsPerPage);

                while (CurrentPage <= EndPage)
                {
                    int body_startrow = 0;
                    int body_endrow = 0;
                    CurrentRow = null;
                    if (HasBody)
                    {
                        // This page's rows start at (CurrentPage - 1) * RowsPerPage and end
                        // RowsPerPage - 1 later or at the last data row. Page 3 of 23 rows at 10
                        // per page covers rows 20 to 22.
                        body_startrow = (CurrentPage - 1) * RowsPerPage;
                        body_endrow = body_startrow + RowsPerPage - 1;
                        if (body_endrow >= PrintData.Lines.Rows.Count)
                        {
                            body_endrow = PrintData.Lines.Rows.Count - 1;
                        }
                    }

                    //-- extract the lines, parse it, expand and write to file
                    for (int i = 0; i < PrintData.Document.Rows.Count; i++)
                    {
                        // Template lines are parsed afresh on every page, and each parse loads
                        // field definitions into ControlData through AddToken.
                        List<PrintDocumentToken> Line = ParseRow(i);
                        if (HasBody && i == BodyRow)
                        {
                            // body
                            for (int j = 0; j < RowsPerPage; j++)
                            {
                                if ((body_startrow + j) <= body_endrow)
                                {
                                    CurrentRow = PrintData.Lines.Rows[body_startrow + j];
                                }
                                else
                                {
                                    CurrentRow = null;
                                }
                                Expand(Line);
                            }
                        }
                        else
                        {
                            Expand(Line);
                        }
                    }

                    CurrentPage++;
                    // Field values are refreshed for the next page before the loop test, which
                    // also happens once after EndPage.
                    PrintHelper.GetDocumentFieldValues(PrintData, CurrentPage, RowsPerPage);
                }
                Writer.Close();
                // Cleared after closing so the finally block does not close the writer a second
                // time.
                Writer = null;
                Result = true;

            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, "Printing");
            }
            finally
            {
                if (Writer != null)
                {
                    Writer.Close();
                }
            }
            return Result;
        }
        public void Expand(List<PrintDocumentToken> Tokens)
        {
            // Text tokens are written as they are. For a field token, GetFieldValue runs first
            // because its ReadTextField call loads the ControlData that the print-code test reads.
            // A print-code field writes control characters from PrintCode and Printer only when
            // not previewing, and nothing in preview; any other field writes its value. Every call
            // ends the line with CR LF.
            foreach (PrintDocumentToken i in Tokens)
            {
                if (i.PrintDocumentTokenType == PrintDocumentTokenType.Text)
                {
                    Char[] tmp = i.Text.ToCharArray();
                    Writer.Write(tmp);
                }
                else
                {
                    string FieldValue = GetFieldValue(i.Number);
                    if (PrintData.ControlData.IsPrintCode)
                    {
                        if (!Preview)
                        {
                            string ctrlCode = PrintCode.GetPrintCode(PrintData.ControlData.Name);
                            if (!string.IsNullOrEmpty(ctrlCode))
                            {
                                Char[]? charArray = Printer.GetPrintControlCode(ctrlCode);
                                if (charArray != null)
                                {
                                    Writer.Write(charArray);
                                }
                            }
                        }
                    }
                    else
                    {
                        Char[] tmp = FieldValue.ToCharArray();
                        Writer.Write(tmp);
                    }
                }
            }
            Writer.Write(LineFeed);
        }
        public string GetFieldValue(int Number)
        {
            // Throws if the number has no text field definition. A field that is not printable on
            // this page becomes spaces of its FieldWidth, which keeps later columns in place,
            // while a hidden print-code field becomes an empty string.
            string Result = "";
            if (ReadTextField(Number))
            {
                if (IsPrintable())
                {
                    Result = PrintData.GetPrintFieldValue(PrintData.ControlData, CurrentRow);
                }
                else
                {
                    if (!PrintData.ControlData.IsPrintCode)
                    {
                        Result = new string(' ', PrintData.ControlData.FieldWidth);
                    }
                }
            }
            else
            {
                throw new DorlenoException("Invalid Field Number !");
            }
            return Result;
        }
        public bool ReadTextField(int Number)
        {
            // Finds the first TextFields row with this NUMBER and loads it into the shared
            // PrintData.ControlData, which the callers then read. When nothing matches it returns
            // false and leaves ControlData untouched.
            bool Result = false;
            for (int i = 0; i < PrintData.TextFields.Rows.Count; i++)
            {
                if ((int)PrintData.TextFields.Rows[i]["NUMBER"] == Number)
                {
                    PrintData.ControlData.ReadTextField(PrintData.TextFields.Rows[i]);
                    Result = true;
                    break;
                }
            }
            return Result;
        }
        public bool IsPrintable()
        {
            // Reads the field's Pages flags: "F" prints on page 1, "L" on the document's last
            // page, and "M" on pages strictly between, which exist only with more than 2 pages.
            // With 5 pages an "M" field prints on pages 2 to 4, and with 1 page either "F" or "L"
            // prints it. Pages counts the whole document, so a narrowed range still treats the
            // document's last page as the last.
            bool ret = false;
            if (CurrentPage == 1)
            {
                if (PrintData.ControlData.Pages.IndexOf("F") >= 0)
                {
                    ret = true;
                }
            }
            if (CurrentPage == Pages && PrintData.ControlData.Pages.IndexOf("L") >= 0)
            {
                ret = true;
            }
            if (Pages > 2 && CurrentPage > 1 && CurrentPage < Pages && PrintData.ControlData.Pages.IndexOf("M") >= 0)
            {
                ret = true;
            }
            return ret;
        }
        public List<PrintDocumentToken> ParseRow(int Row)
        {
            // Splits the template line at each '#' marker. The two characters after the marker are
            // tried first as a positive number, then one: "#12" is field 12, "#07" is field 7, and
            // in "#5 " the two characters trim to "5" so the one-digit form takes it. A '#'
            // without a positive digit after it throws. AddToken returns the text after the
            // consumed field, and the search restarts in that text; any leftover text becomes the
            // last text token.
            string marker = "#";
            List<PrintDocumentToken> Tokens = new List<PrintDocumentToken>();

            string Line = (string)PrintData.Document.Rows[Row]["LINE"];
            int pos = Line.IndexOf(marker);
            while (pos >= 0)
            {
                // 2 digit
                int num = 0;
                bool found = false;
                string tmpStr = "";
                if (Line.Length >= pos + 3)
                {
                    tmpStr = Line.Substring(pos + 1, 2).Trim();
                    if (tmpStr.Length == 2 && int.TryParse(tmpStr, out num) && num > 0)
                    {
                        Line = AddToken(Line, pos, 2, num, Tokens);
                        found = true;
                    }
                }
                if (!found)
                {
                    // 1 digit
                    tmpStr = Line.Substring(pos + 1, 1).Trim();
                    if (tmpStr.Length == 1 && int.TryParse(tmpStr, out num) && num > 0)
                    {
                        Line = AddToken(Line, pos, 1, num, Tokens);
                        found = true;
                    }
                }
                if (!found)
                {
                    throw new DorlenoException("Invalid Field Number !");
                }
                pos = Line.IndexOf(marker);
            }
            if (Line.Length > 0)
            {
                Tokens.Add(new PrintDocumentToken(PrintDocumentTokenType.Text, Line, 0));
            }
            return Tokens;
        }
        public string AddToken(string Line, int Pos, int Chars, int Number, List<PrintDocumentToken> Tokens)
        {
            // Adds the text before the marker and a field token, then drops as many template
            // characters as the field occupies. For a non-code field that is the marker plus its
            // digits, or FieldWidth when that is larger. In "Qty #12    Unit" with field 12 of
            // width 6, the marker sits at 4, six characters go, and " Unit" remains. Print-code
            // fields consume only their marker and digits, and a width past the end uses up the
            // rest of the line.
            int width = 0;
            if (Pos > 0)
            {
                Tokens.Add(new PrintDocumentToken(PrintDocumentTokenType.Text, Line.Substring(0, Pos), 0));
            }
            Tokens.Add(new PrintDocumentToken(PrintDocumentTokenType.Field, "", Number));
            if (ReadTextField(Number))
            {
                if (!PrintData.ControlData.IsPrintCode)
                {
                    width = PrintData.ControlData.FieldWidth;
                }
            }
            else
            {
                throw new DorlenoException("Invalid Field Number !");
            }
            // Chars has the number of digits for the field id which has 2 or 1
            // number is the converted field id number from string
            int charOffset = 1 + Chars; // this is the number of chars used in the document to enter id

            if (width > charOffset) // width is the field width set in the configuration
            {
                charOffset = width;
            }
            Pos += charOffset;
            Pos = Math.Min(Line.Length, Pos);

            return Line.Substring(Pos);
        }
    }

    /// <summary>
    /// Text tokens carry literal text with Number 0, and field tokens carry empty text and the
    /// field number. ToString shows spaces as '*' so padding stays visible.
    /// </summary>
    public class PrintDocumentToken
    {
        public string Text;
        public int Number;
        public PrintDocumentTokenType PrintDocumentTokenType;
        public PrintDocumentToken(PrintDocumentTokenType printDocumentTokenType, string text, int number)
        {
            PrintDocumentTokenType = printDocumentTokenType;
            Text = text;
            Number = number;
        }
        public override string ToString()
        {
            return "Type : " + PrintDocumentTokenType.ToString() + " Text : " + Text.Replace(' ', '*') + " Number : " + Number.ToString();
        }
    }
}
