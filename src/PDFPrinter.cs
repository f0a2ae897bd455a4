/*
 * Renders a print layout held in PrintData to a PDF file with PdfSharpCore. The constructor reads
 * layout metrics from the first control row, works out body height, rows per page, the page count
 * and a checked page range, and moves body and footer control tops down to page positions. Print
 * then calls PrintPage for each page in the range; PrintPage adds a PdfPage and an XGraphics, and
 * RenderControls draws the controls outside the body once and the body controls once per line row.
 * Every draw step first loads its control row into the shared PrintData.ControlData through
 * ReadData, and the Add methods read their geometry and style from there, so that call order
 * matters. Layout values are in device-independent pixels and are scaled to PDF points at 72/96.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using COLOR = PdfSharpCore.Drawing.XColor;
using RECT = System.Windows.Rect;
using SIZE = System.Windows.Size;


namespace Dorleno
{
    #region PDFPrinter

    /// <summary>
    /// An instance changes the TOP values of the shared control rows when Copy is 1. A second
    /// instance built over the same PrintData therefore needs another Copy value, or the body and
    /// footer controls are shifted twice.
    /// </summary>
    public class PDFPrinter : IDisposable
    {
        /// <summary>
        /// Layout metrics in device-independent pixels. The constructor fills them from the first
        /// control row, and BodyHeight is derived from them.
        /// </summary>
        double Header;            // Header height
        double RowHeight;         // Body row height
        double BodyHeight;        // Body height
        double Footer;            // Footer height
        double LeftMargin;        // LeftMargin
        double TopMargin;         // TopMargin
        double BottomMargin;      // BottomMargin
        /// <summary>
        /// DeltaX and DeltaY are offsets added to the margins. The resulting MarginX and MarginY
        /// are the origin that every draw method measures from.
        /// </summary>
        double DeltaX;            // DeltaX
        double DeltaY;            // DeltaY
        double MarginX;           // MarginX = LeftMargin + DeltaX
        double MarginY;           // MarginY = TopMargin + DeltaY

        /// <summary>
        /// RowsPerPage is floor(BodyHeight / RowHeight). It stays 0 when the layout has no body
        /// control or there are no lines, and then RenderControls draws no body rows.
        /// </summary>
        public int RowsPerPage;   // Rows per page
        public int StartPage;     // Start page number
        public int EndPage;       // End page number 
        /// <summary>
        /// Pages keeps the full document page count after pageCount has been narrowed to the
        /// selected range. IsPrintable compares CurrentPage against it to find the last page.
        /// </summary>
        public int Pages;         // Number or pages to print

        double pageWidth;
        /// <summary>
        /// When true, the constructor lets PrintHelper.BuildDocumentPages rearrange the lines for
        /// RowsPerPage before pages are counted.
        /// </summary>
        public bool BuildDocumentPages;
        public double PageWidth                // Page width
        {
            get { return pageWidth; }
            set { pageWidth = value; }
        }

        double pageHeight;
        public double PageHeight               // Page height
        {
            get { return pageHeight; }
            set { pageHeight = value; }
        }

        /// <summary>
        /// Combines width and height. AddImage reads it to size the watermark area.
        /// </summary>
        public SIZE PageSize                   // Page size
        {
            get { return new SIZE(pageWidth, pageHeight); }
            set
            {
                pageWidth = value.Width;
                pageHeight = value.Height;
            }
        }

        /// <summary>
        /// After the constructor this is the number of pages that will actually be printed, EndPage
        /// - StartPage + 1, not the document total.
        /// </summary>
        int pageCount;
        public int PageCount
        {
            get { return pageCount; }
        }

        int currentPage;
        /// <summary>
        /// Setting this also writes the value into the PageNumber print field when the layout has
        /// one, and sets NextPage to one more. PrintData must therefore be assigned before the
        /// first set.
        /// </summary>
        public int CurrentPage               // Current printing page        
        {
            get { return currentPage; }
            set
            {
                currentPage = value;
                var curPageField = PrintData.GetPrintField("PageNumber");
                if (curPageField != null)
                    curPageField.IntegerValue = currentPage;
                NextPage = CurrentPage + 1;
            }
        }

        int nextPage;
        /// <summary>
        /// Mirrors the value into the NextPageNumber print field when that field exists.
        /// </summary>
        public int NextPage                  // Next printing page
        {
            get { return nextPage; }
            set
            {
                nextPage = value;
                var nextPageField = PrintData.GetPrintField("NextPageNumber");
                if (nextPageField != null)
                    nextPageField.IntegerValue = nextPage;
            }
        }

        public PrintDialog PrintDialog;
        public PrintData PrintData;

        /// <summary>
        /// Passed through unchanged to PrintHelper.BuildDocumentPages.
        /// </summary>
        public ConfigureDocumentPages ConfigureDocumentPages = null;

        /// <summary>
        /// Counter for unique temporary file names. Downloads pre-increment it and GetFileName
        /// post-increments it, so each file gets a new number.
        /// </summary>
        public int FileCount = 1;

        // Method

        public PDFPrinter(PrintDialog printDialog, PrintData printData, int Copy = 1, bool buildDocumentPages = false, ConfigureDocumentPages configureDocumentPages = null)
        {
            // The constructor order matters: the dialog and data are stored, the first control row
            // is read as the layout settings, then page geometry, paging, the page range and the
            // control shifting follow. The PdfDocument is created last.
            Streams = new List<MemoryStream>();

            PrintDialog = printDialog;
            PrintData = printData;
            BuildDocumentPages = buildDocumentPages;
            ConfigureDocumentPages = configureDocumentPages;
            // The page starts as the printable area of the WPF print dialog, in device-independent
            // pixels.
            PageWidth = PrintDialog.PrintableAreaWidth;   // Page width
            PageHeight = PrintDialog.PrintableAreaHeight; // Page height

            // Row 0 of Controls carries the header, row and footer heights and the margins, so an
            // empty control table cannot be laid out.
            if (PrintData.Controls.Rows.Count == 0)
                throw new DorlenoException("Can not print !\nNo data to print.");
            PrintData.ControlData.ReadData(PrintData.Controls.Rows[0]);
            Header = PrintData.ControlData.Header;           // Header height
            RowHeight = PrintData.ControlData.RowHeight;     // Body row height
            Footer = PrintData.ControlData.Footer;           // Footer height
            LeftMargin = PrintData.ControlData.LeftMargin;   // LeftMargin
            TopMargin = PrintData.ControlData.TopMargin;     // TopMargin
            BottomMargin = PrintData.ControlData.BottomMargin; // BottomMargin
            DeltaX = PrintData.ControlData.DeltaX;           // DeltaX
            DeltaY = PrintData.ControlData.DeltaY;           // DeltaY
            MarginX = LeftMargin + DeltaX;                   // MarginX
            MarginY = TopMargin + DeltaY;                    // MarginY

            // Example: PageHeight 1056, TopMargin 30 + DeltaY 10 = MarginY 40, Header 200, Footer
            // 100, BottomMargin 40 gives BodyHeight 1056 - 380 = 676.
            BodyHeight = PageHeight - (MarginY + Header + Footer + BottomMargin); // Body height

            // Without page breaks the body grows to hold every line on one tall page. For example,
            // 50 lines of 20 give a body of 1000, and PageHeight is rebuilt around it. RowsPerPage
            // later becomes 50, so one page results.
            if (!Settings.IsPageBreak)
            {
                BodyHeight = PrintData.Lines.Rows.Count * RowHeight;
                PageHeight = BodyHeight + Header + Footer + MarginY + BottomMargin; // Page height
            }

            // Rejects a negative body, or a body shorter than one row when there are lines. Either
            // would make RowsPerPage 0, and the page count below divides by it.
            if (BodyHeight < 0 || (PrintData.Lines.Rows.Count > 0 && BodyHeight < RowHeight))
                throw new DorlenoException("Can not print !\nPage size is too small to print.");

            // Paging applies only when some control belongs to the body and there are lines.
            // Otherwise the document is a single page.
            if (!IsNoBody() && PrintData.Lines.Rows.Count > 0)
            {
                // Needed because a body of 676 passes the check above when RowHeight is 0, and 676
                // / 0 is infinity, which Convert.ToInt32 cannot turn into a row count.
                if (RowHeight == 0)
                    throw new DorlenoException("Can not print !\nHeight of a row in the body is zero.");
                // Example: 676 / 20 = 33.8, floored to 33 rows per page.
                RowsPerPage = Convert.ToInt32(Math.Floor(BodyHeight / RowHeight));   // Rows per page

                if(BuildDocumentPages)
                    PrintHelper.BuildDocumentPages(PrintData.Lines, RowsPerPage, ConfigureDocumentPages);

                // Computes the document field values for page 1, before any user page range is
                // applied.
                PrintHelper.GetDocumentFieldValues(PrintData, 1, RowsPerPage);

                // Ceiling division. For example, 70 lines at 33 per page is 2 with remainder 4, so
                // 3 pages.
                pageCount = PrintData.Lines.Rows.Count / RowsPerPage;
                if ((PrintData.Lines.Rows.Count % RowsPerPage) > 0)
                    pageCount++;
                StartPage = 1;
                EndPage = pageCount;
            }
            else
            {
                pageCount = 1;
                StartPage = 1;
                EndPage = 1;
            }
            // Pages records the document total here, before the range below shrinks pageCount.
            Pages = PageCount;

            // Validate PageRange

            if (PrintDialog.PageRangeSelection == PageRangeSelection.UserPages)
            {
                // A user range must be ascending and lie within 1..EndPage. With 3 pages, a range
                // of 2-5 throws, while 2-3 is accepted.
                if (PrintDialog.PageRange.PageFrom > PrintDialog.PageRange.PageTo ||
                    PrintDialog.PageRange.PageFrom < StartPage ||
                    PrintDialog.PageRange.PageTo > EndPage)
                    throw new DorlenoException("Can not print !\nInvalid page range selection.");
                StartPage = PrintDialog.PageRange.PageFrom;
                EndPage = PrintDialog.PageRange.PageTo;
            }
            // Example: a range of 2-3 leaves pageCount at 2.
            pageCount = EndPage - StartPage + 1;

            // Calc PageNumber & NextPageNumber

            CurrentPage = StartPage;   // Current page 
            // When printing starts after page 1, the field values are recomputed for the start
            // page, so page-dependent fields begin with the right values.
            if (StartPage != 1)
                PrintHelper.GetDocumentFieldValues(PrintData, StartPage, RowsPerPage);

            // Shift Y position of each Control with PART = "B"  

            if (Copy == 1)
            {
                // Body control tops are made relative to the page by adding Header, and footer
                // tops by adding Header + BodyHeight. For example, with Header 200 and BodyHeight
                // 676, a body TOP of 5 becomes 205 and a footer TOP of 10 becomes 886. Header
                // controls are left as they are. The rows are changed in place, which is why this
                // runs only for Copy 1.
                foreach (DataRow C in PrintData.Controls.Rows)
                {
                    if (((string)C["PART"] != "H") || ((string)C["TYPE"] == "W"))
                    {
                        if ((string)C["PART"] == "B")
                            C["TOP"] = (double)C["TOP"] + Header;
                        if ((string)C["PART"] == "F")
                            C["TOP"] = (double)C["TOP"] + Header + BodyHeight;
                        PrintData.ControlData.ReadData(C);
                    }
                }
            }

            // Created last, so no document exists if any check above throws. PrintPage adds one
            // page to it per call.
            pdfDocument = new PdfDocument();
        }

        /// <summary>
        /// Scans the controls and stops at the first one whose PART is "B". It returns true when
        /// none is found, including for an empty table.
        /// </summary>
        public bool IsNoBody()                               // Is no body 
        {
            bool noBody = true;
            foreach (DataRow C in PrintData.Controls.Rows)
                if ((string)C["PART"] == "B")
                {
                    noBody = false;
                    break;
                }
            return noBody;
        }

        /// <summary>
        /// Renders StartPage..EndPage into pdfDocument, saves it to pdffile and releases it. Any
        /// exception is shown to the user and reported as false instead of being thrown.
        /// </summary>
        public bool Print(string pdffile)
        {
            bool Printed = false;
            try
            {
                // RenderControls draws from CurrentPage, which starts at StartPage and is advanced
                // once per page, so it stays in step with this loop.
                for (int page = StartPage; page <= EndPage; page++)
                    PrintPage(page);
                // Save the document...

                pdfDocument.Save(pdffile);
                pdfDocument.Dispose();
                pdfDocument.Close();
                pdfDocument = null;

                Printed = true;
            }
            catch (Exception e)
            {
                Printed = false;
                ExceptionMessage.ShowError(e, "PDF Printing");
            }
            finally
            {
                // Runs whether or not the save succeeded.
                GC.Collect();
            }
            return Printed;
        }

        /// <summary>
        /// Each page gets its own PdfPage and a new XGraphics in the shared xGraphics field, which
        /// every Add method draws on. DisposeStreams runs before and after the page.
        /// </summary>
        public void PrintPage(int Page)
        {
            Dispose();
            PdfPage page = pdfDocument.AddPage();
            xGraphics = XGraphics.FromPdfPage(page);

            RenderControls(page);

            Dispose();
        }


        /// <summary>
        /// Draws in two passes. First come controls outside the body, plus type "W" controls, at
        /// their fixed positions with Delta 0. Then, for every line in this page's slice, each
        /// remaining body control is drawn with Delta set to that line's offset.
        /// </summary>
        public void RenderControls(PdfPage page)
        {
            // Print all objects outside the body

            foreach (DataRow C in PrintData.Controls.Rows)
                if (((string)C["PART"] != "B") || ((string)C["TYPE"] == "W"))
                    PrintControl(C);

            // Print body of each page       

            // Calc FirstIndex            

            int FirstIndex = (CurrentPage - 1) * RowsPerPage;

            // Calc LastIndex

            int LastIndex = FirstIndex + RowsPerPage - 1;
            // The last page may be short. With 70 lines at 33 per page, page 3 starts at index 66,
            // and its computed end of 98 is clamped to 69.
            if (LastIndex >= PrintData.Lines.Rows.Count)
                LastIndex = PrintData.Lines.Rows.Count - 1;

            // Print objects considering serial control

            double YPosition = 0;
            // YPosition starts at 0 and grows by RowHeight per line, so the k-th line of the page
            // is drawn k × RowHeight below the body control's TOP.
            for (int i = FirstIndex; i <= LastIndex; i++)
            {
                DataRow lineRow = PrintData.Lines.Rows[i];

                // DBNull is checked before the string cast, because casting DBNull to string
                // throws. The serial test looks only at the first column in SerialList.
                bool hasLineDescription = (lineRow[PrintHelper.LineDescription] != DBNull.Value) && !String.IsNullOrEmpty((string)lineRow[PrintHelper.LineDescription]);
                bool hasSerialNumber = (lineRow[PrintHelper.SerialList[0]] != DBNull.Value) && !string.IsNullOrEmpty((string)lineRow[PrintHelper.SerialList[0]]);

                foreach (DataRow C in PrintData.Controls.Rows)
                {
                    if ((string)C["PART"] == "B" && (string)C["TYPE"] != "W")
                    {
                        // Is LineDescription or SN show

                        bool printable = true;
                        // Controls bound to the line description or to a serial column are marked
                        // not printable. They then appear only on rows that carry such a value,
                        // through the branch below.
                        if (C["NAME"] != DBNull.Value && (string)C["NAME"] == PrintHelper.LineDescription)
                            printable = false;

                        if (C["NAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)C["NAME"]))
                            printable = false;

                        if (C["PROPERTYNAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)C["PROPERTYNAME"]))
                            printable = false;

                        // LineDescription & SNA have priority

                        if (hasLineDescription | hasSerialNumber)
                        {
                            // When a row has a description or a serial number, only the controls
                            // bound to those columns are drawn for it and every other body control
                            // is skipped. The row then shows just that text at the body position.
                            if (hasLineDescription && (C["NAME"] as string) == PrintHelper.LineDescription && !string.IsNullOrEmpty((string)lineRow[PrintHelper.LineDescription]))
                                PrintControl(C, lineRow, YPosition);

                            // For serial controls, the column named by the control's NAME (or, on
                            // the next check, its PROPERTYNAME) must hold a non-empty string in
                            // this row.
                            if (hasSerialNumber && PrintHelper.SerialList.Contains(C["NAME"] as string) && !string.IsNullOrEmpty(lineRow[(string)C["NAME"]] as string))
                                PrintControl(C, lineRow, YPosition);

                            if (hasSerialNumber && PrintHelper.SerialList.Contains(C["PROPERTYNAME"] as string) && !string.IsNullOrEmpty(lineRow[(string)C["PROPERTYNAME"]] as string))
                                PrintControl(C, lineRow, YPosition);
                        }
                        else if (printable)
                            PrintControl(C, lineRow, YPosition);
                    }
                }
                // The row offset grows only after every body control has been drawn for this line.
                YPosition = YPosition + RowHeight; // Shift Y
            }

            // Advancing CurrentPage also updates NextPage and both page number fields. The field
            // values are then recomputed so the next page's header and footer read the right data.
            CurrentPage++;

            PrintHelper.GetDocumentFieldValues(PrintData, CurrentPage, RowsPerPage);

        }

        /// <summary>
        /// ControlData.Pages is a string of flags: F prints on the first page, L on the last, and M
        /// on pages in between. With Pages = 3, page 2 needs M. A one-page document counts as both
        /// first and last. With two pages no page is a middle page, and a control with no flag
        /// never prints.
        /// </summary>
        public bool IsPrintable()                   // Check whether control is printable or not
        {
            bool printable = false;

            if (CurrentPage == 1 && PrintData.ControlData.Pages.IndexOf("F") >= 0)
                printable = true;
            if (CurrentPage == Pages && PrintData.ControlData.Pages.IndexOf("L") >= 0)
                printable = true;
            if (Pages > 2 && CurrentPage > 1 && CurrentPage < Pages && PrintData.ControlData.Pages.IndexOf("M") >= 0)
                printable = true;
            return printable;
        }

        // scale functions

        public double ScaleToPDFFontSize(double size)  // Font size : dip to points
        {
            // 96 device-independent pixels and 72 points both make one inch. For example, a 12 dip
            // font becomes 9 pt.
            return size * 72d / 96d;
        }

        public double ScaleToPDFX(double size)  // dip -> X points
        {
            return size * 72d / 96d;
        }

        public double ScaleToPDFY(double size)  // dip -> Y points
        {
            return size * 72d / 96d;
        }

        public double ScaleToPDF(double size)  // dip -> points     (For any direction)
        {
            return size * 72d / 96d;
        }

        // Control functions

        public XFont GetFont(string fontname, double fontsize)  // Get XFont 
        {
            // The style comes from the ControlData currently loaded, so ReadData must have run for
            // this control first. Bold and italic together give BoldItalic.
            XFont Font = null;
            if (PrintData.ControlData.IsBold || PrintData.ControlData.IsItalic)
            {
                if (PrintData.ControlData.IsBold && PrintData.ControlData.IsItalic)
                    Font = new XFont(fontname, ScaleToPDFFontSize(fontsize), XFontStyle.BoldItalic);
                else if (PrintData.ControlData.IsBold)
                    Font = new XFont(fontname, ScaleToPDFFontSize(fontsize), XFontStyle.Bold);
                else
                    Font = new XFont(fontname, ScaleToPDFFontSize(fontsize), XFontStyle.Italic);
            }
            else
                Font = new XFont(fontname, ScaleToPDFFontSize(fontsize));
            return Font;
        }

        /// <summary>
        /// Loads C into ControlData, then draws it according to its type, but only when IsPrintable
        /// allows it on the current page. Delta is the vertical offset in dips for body rows.
        /// </summary>
        public void PrintControl(DataRow C, DataRow lineRow = null, double Delta = 0)  // Print control          
        {
            PrintData.ControlData.ReadData(C);

            if (IsPrintable())
                switch (PrintData.ControlData.Type)
                {
                    case PrintControlType.Text: // Text
                        AddText(PrintData.ControlData.Text, PrintData.ControlData.Forecolor, PrintData.ControlData.Backcolor, Delta);
                        break;
                    case PrintControlType.Field: // Field
                        // With a line row the value comes from that row, otherwise from document
                        // data. Check box fields produce no text here.
                        string V = PrintData.GetPrintFieldValue(PrintData.ControlData, lineRow);
                        if (!PrintData.ControlData.DrawCheckBox)
                            AddText(V, PrintData.ControlData.Forecolor, PrintData.ControlData.Backcolor, Delta);
                        break;
                    case PrintControlType.Line: // Line                         
                        AddLine(Delta);
                        break;
                    case PrintControlType.Rectangle: // Rectangle 
                        AddRectangle(Delta);
                        break;
                    case PrintControlType.Image: // Image
                    case PrintControlType.Watermark: // Watermark
                        // Without a line row, the image comes from the control's own Picture, or
                        // the whole page is used for a watermark. With a row, the image comes from
                        // the row itself.
                        if (lineRow == null)               // Purposes of each Control with no LineRow are not image!               
                        {
                            bool Watermark = PrintData.ControlData.Type == PrintControlType.Watermark;
                            AddImage(Delta, Watermark);
                        }
                        else
                        {
                            if (PrintData.ControlData.Picture == PrintHelper.Image)
                            {
                                string filename = "";
                                // The row must have PICTURE and GOODS columns. A URL is downloaded
                                // to a file numbered by ++FileCount. Otherwise the GOODS key is
                                // looked up through ImageHelper.
                                if (Utility.IsUrl((string)lineRow["PICTURE"]))
                                {
                                    string url = (string)lineRow["PICTURE"];
                                    filename = Utility.DownloadFile(url, ++FileCount);
                                }
                                else
                                {
                                    int key = (int)lineRow["GOODS"];
                                    string path = ImageHelper.GetImageFile(ImageEntity.Goods, key);
                                    filename = path;
                                }

                                // Nothing is drawn when no file was found or the download gave no
                                // path.
                                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                                    AddImage(Delta, false, filename);
                            }
                            else
                            {
                                // A missing PropertyName column yields empty text, which skips
                                // drawing. Otherwise the column value is rendered as a QR code or
                                // barcode.
                                string txt = lineRow.Table.Columns.Contains(PrintData.ControlData.PropertyName) ? lineRow[PrintData.ControlData.PropertyName].ToString() : "";
                                if (!String.IsNullOrEmpty(txt))
                                    AddQBImage(Delta, txt);
                            }
                        }
                        break;
                }
        }

        /// <summary>
        /// The position is margin + control Left/Top + Delta, converted to points. For example,
        /// MarginX 30 + Left 100 = 130 dip, which is 97.5 pt. The text is laid out inside the w × h
        /// box using the control's alignment.
        /// </summary>
        public void AddText(string Text, string Forecolor, string Backcolor, double Delta = 0)  // Text     
        {
            double w = ScaleToPDFX(PrintData.ControlData.Width);
            double h = ScaleToPDFY(PrintData.ControlData.Height);

            double Xd = ScaleToPDFX(MarginX + PrintData.ControlData.Left);
            double Yd = ScaleToPDFY(MarginY + PrintData.ControlData.Top + Delta);

            XFont xFont = GetFont(PrintData.ControlData.FontName, PrintData.ControlData.FontSize);

            double Xvs = Xd;
            double Yvs = Yd;

            // For a positive angle the origin is moved to the box corner and rotated, so the box
            // turns about its top-left corner. Negative angles are drawn unrotated.
            if (PrintData.ControlData.Angle > 0)
            {
                xGraphics.TranslateTransform(Xd, Yd);
                Xd = 0;
                Yd = 0;
                xGraphics.RotateTransform(PrintData.ControlData.Angle);
            }

            // A "White" background is swapped for "Transparent", which GetXBrush turns into alpha
            // 0, so the fill does not show. The text brush uses the control's opacity.
            xGraphics.DrawRectangle(GetXBrush((Backcolor == "White") ? "Transparent" : Backcolor), Xd, Yd, w, h);
            xGraphics.DrawString(Text, xFont, GetXBrush(Forecolor, PrintData.ControlData.Opacity), new XRect(Xd, Yd, w, h), GetTextAlignment());

            // The transforms are undone in reverse order using the saved corner Xvs/Yvs, so later
            // controls draw unrotated.
            if (PrintData.ControlData.Angle > 0)
            {
                xGraphics.RotateTransform(-1 * PrintData.ControlData.Angle);
                xGraphics.TranslateTransform(-1 * Xvs, -1 * Yvs);
            }
        }

        /// <summary>
        /// Each endpoint is anchored either to the header zone ("H"), measured from MarginY, or to
        /// the footer zone, measured from the footer's top. For example, MarginY 40 + Header 200 +
        /// BodyHeight 676 + FYA 10 puts the start at 926 dip.
        /// </summary>
        public void AddLine(double Delta = 0)                                                                 // Line
        {
            double Xs = 0, Ys = 0, Xe = 0, Ye = 0;
            if (PrintData.ControlData.StartPoint == "H")
            {
                Xs = (MarginX + PrintData.ControlData.HXA);
                Ys = (MarginY + PrintData.ControlData.HYA);
            }
            else
            {
                Xs = (MarginX + PrintData.ControlData.FXA);
                Ys = (MarginY + Header + BodyHeight + PrintData.ControlData.FYA);
            }
            if (PrintData.ControlData.EndPoint == "H")
            {
                Xe = (MarginX + PrintData.ControlData.HXB);
                Ye = (MarginY + PrintData.ControlData.HYB);
            }
            else
            {
                Xe = (MarginX + PrintData.ControlData.FXB);
                Ye = (MarginY + Header + BodyHeight + PrintData.ControlData.FYB);
            }

            Xs = ScaleToPDFX(Xs);
            Ys = ScaleToPDFY(Ys);
            Xe = ScaleToPDFX(Xe);
            Ye = ScaleToPDFY(Ye);

            // Pen width is converted with the same 72/96 factor as the coordinates.
            double Thick = ScaleToPDF(PrintData.ControlData.Thickness);

            XPen Pen = new XPen(GetXColor(PrintData.ControlData.Forecolor), Thick);
            xGraphics.DrawLine(Pen, Xs, Ys, Xe, Ye);
        }

        /// <summary>
        /// A rectangle from a header point to a footer point spans the body. For example, Header
        /// 200 with HYA 180, BodyHeight 676 and FYB 20 gives a height of 20 + 676 + 20 = 716 dip. A
        /// footer start point always takes its end from the footer coordinates.
        /// </summary>
        public void AddRectangle(double Delta = 0)                                                                 // Rectangle
        {
            double W = 0, H = 0, X = 0, Y = 0;
            if (PrintData.ControlData.StartPoint == "H")
            {
                X = (MarginX + PrintData.ControlData.HXA);
                Y = (MarginY + PrintData.ControlData.HYA);
                if (PrintData.ControlData.EndPoint == "H")
                {
                    W = PrintData.ControlData.HXB - PrintData.ControlData.HXA;
                    H = PrintData.ControlData.HYB - PrintData.ControlData.HYA;
                }
                else // EndPoint = F
                {
                    W = PrintData.ControlData.FXB - PrintData.ControlData.HXA;
                    H = (Header - PrintData.ControlData.HYA) + BodyHeight + PrintData.ControlData.FYB;
                }
            }
            else // StartPoint = F
            {
                X = (MarginX + PrintData.ControlData.FXA);
                Y = (MarginY + Header + BodyHeight + PrintData.ControlData.FYA);
                W = PrintData.ControlData.FXB - PrintData.ControlData.FXA;
                H = PrintData.ControlData.FYB - PrintData.ControlData.FYA;
            }
            X = ScaleToPDFX(X);
            Y = ScaleToPDFY(Y);
            W = ScaleToPDFX(W);
            H = ScaleToPDFY(H);

            double Thick = ScaleToPDF(PrintData.ControlData.Thickness);

            XPen Pen = new XPen(GetXColor(PrintData.ControlData.Forecolor), Thick);
            xGraphics.DrawRectangle(Pen, X, Y, W, H);
        }

        /// <summary>
        /// Picks an image source: the control's Picture as a URL or as a file under DataPath, a QR
        /// code or barcode generated from a print field, or a goods file passed in by the caller.
        /// The image is fitted into the control box, or for a watermark into the page less twice
        /// each margin.
        /// </summary>
        public void AddImage(double Delta = 0, bool Watermark = false, string GoodsFile = "") // Image qb or goods (Picture is not empty)     
        {
            if (!String.IsNullOrEmpty(PrintData.ControlData.Picture) || !String.IsNullOrEmpty(GoodsFile))  // Picture is not empty
            {
                double W = (PrintData.ControlData.Width);
                double H = (PrintData.ControlData.Height);
                double X = (MarginX + PrintData.ControlData.Left);
                double Y = (MarginY + PrintData.ControlData.Top + Delta);

                RECT rect = new RECT(X, Y, W, H);

                if (Watermark)
                    rect = new RECT(MarginX,
                                    MarginY,
                                    PageSize.Width - 2 * MarginX,
                                    PageSize.Height - 2 * MarginY);

                string filename = "";

                // QRCode and Barcode picture values mean the image is generated rather than loaded
                // from a file.
                if (PrintData.ControlData.Picture != PrintHelper.QRCode && PrintData.ControlData.Picture != PrintHelper.Barcode)
                {
                    if (String.IsNullOrEmpty(GoodsFile))         // GoodsFile is empty
                    {
                        if(Utility.IsUrl(PrintData.ControlData.Picture))
                        {
                            string url = PrintData.ControlData.Picture;
                            filename = Utility.DownloadFile(url, ++FileCount);
                        }
                        else 
                        {
                          // A plain picture name is lower-cased and looked up under the data path.
                          filename = Settings.Global.DataPath + "\\" + PrintData.ControlData.Picture.ToLower();
                        }

                        // When the file is not there, ImageData.DownloadImage is asked for it by
                        // picture name, and the same path is used afterwards.
                        if (!File.Exists(filename))         // Download
                            ImageData.DownloadImage(PrintData.ControlData.Picture);
                    }
                    else
                        filename = GoodsFile;   // Is Goods Image
                }
                else
                {
                    // The generated code image is written to a temporary PNG, because the drawing
                    // below loads images from a file. An empty name from a failed write skips
                    // drawing.
                    MemoryStream memoryStream = null;
                    if (PrintData.ControlData.Picture == PrintHelper.QRCode)
                        memoryStream = QRCodeHelper.GetQRCodeImage(PrintData.GetPrintFieldValue(PrintData.ControlData.PropertyName));
                    else
                        memoryStream = BarcodeHelper.GetBarcodeImage(PrintData.GetPrintFieldValue(PrintData.ControlData.PropertyName), PrintData.ControlData.Width, PrintData.ControlData.Height);

                    if (memoryStream != null)
                    {
                        filename = WriteToFile(memoryStream);
                        memoryStream.Close();
                        memoryStream.Dispose();
                        memoryStream = null;
                    } 
                }

                if (!String.IsNullOrEmpty(filename))         // image file exists
                {
                    XImage bmiMessage = XImage.FromFile(filename);

                    // Fits the image into the box while keeping its aspect ratio; see
                    // GetImageRect.
                    RECT rect1 = GetImageRect(bmiMessage.Size, rect);

                    X = ScaleToPDFX(rect1.X);
                    Y = ScaleToPDFY(rect1.Y);
                    W = ScaleToPDFX(rect1.Width);
                    H = ScaleToPDFY(rect1.Height);

                    double Xvs = X;
                    double Yvs = Y;

                    if (PrintData.ControlData.Angle > 0)
                    {
                        xGraphics.TranslateTransform(X, Y);
                        X = 0;
                        Y = 0;
                        xGraphics.RotateTransform(PrintData.ControlData.Angle);
                    }

                    xGraphics.DrawImage(bmiMessage, X, Y, W, H);

                    if (PrintData.ControlData.Angle > 0)
                    {
                        xGraphics.RotateTransform(-1 * PrintData.ControlData.Angle);
                        xGraphics.TranslateTransform(-1 * Xvs, -1 * Yvs);
                    }
                    bmiMessage.Dispose();
                    // Only generated code images are deleted. Picture files and downloaded files
                    // stay on disk.
                    if (PrintData.ControlData.Picture == PrintHelper.QRCode || PrintData.ControlData.Picture == PrintHelper.Barcode)
                        File.Delete(filename);
                } // if (!String.IsNullOrEmpty(filename))
            } // if (!String.IsNullOrEmpty(ControlData.Picture) || !String.IsNullOrEmpty(GoodsFile))
        }

        /// <summary>
        /// Does the same as AddImage's generated-code branch, but the encoded text comes from the
        /// caller, Picture chooses between QR code and barcode, and the temporary file is always
        /// deleted after drawing.
        /// </summary>
        public void AddQBImage(double Delta = 0, string QBText = "")
        {
            if (!String.IsNullOrEmpty(QBText))
            {
                double W = PrintData.ControlData.Width;
                double H = PrintData.ControlData.Height;
                double X = (MarginX + PrintData.ControlData.Left);
                double Y = (MarginY + PrintData.ControlData.Top + Delta);

                RECT rect = new RECT(X, Y, W, H);

                // Write image to file

                string filename = "";
                MemoryStream memoryStream = null;
                if (PrintData.ControlData.Picture == PrintHelper.QRCode)
                    memoryStream = QRCodeHelper.GetQRCodeImage(QBText);
                else
                    memoryStream = BarcodeHelper.GetBarcodeImage(QBText, PrintData.ControlData.Width, PrintData.ControlData.Height);

                if (memoryStream != null)
                {
                    filename = WriteToFile(memoryStream);
                    memoryStream.Close();
                    memoryStream.Dispose();
                    memoryStream = null;
                }

                if (!String.IsNullOrEmpty(filename))         // image file exists
                {
                    XImage bmiMessage = XImage.FromFile(filename);

                    RECT rect1 = GetImageRect(bmiMessage.Size, rect);

                    X = ScaleToPDFX(rect1.X);
                    Y = ScaleToPDFY(rect1.Y);
                    W = ScaleToPDFX(rect1.Width);
                    H = ScaleToPDFY(rect1.Height);

                    double Xvs = X;
                    double Yvs = Y;

                    if (PrintData.ControlData.Angle > 0)
                    {
                        xGraphics.TranslateTransform(X, Y);
                        X = 0;
                        Y = 0;
                        xGraphics.RotateTransform(PrintData.ControlData.Angle);
                    }

                    xGraphics.DrawImage(bmiMessage, X, Y, W, H);

                    if (PrintData.ControlData.Angle > 0)
                    {
                        xGraphics.RotateTransform(-1 * PrintData.ControlData.Angle);
                        xGraphics.TranslateTransform(-1 * Xvs, -1 * Yvs); // shift image to origin
                    }
                    bmiMessage.Dispose();
                    File.Delete(filename);
                } // if (!String.IsNullOrEmpty(filename))
            }
        }

        public string GetFileName()
        {
            // Builds DataPath\qbf{FileCount}o{Operator}.png and then increments FileCount. For
            // example, FileCount 3 gives qbf3o… and leaves 4, so each call names a new file.
            return Settings.Global.DataPath + "\\qbf" + (FileCount++).ToString() + "o" + Settings.Operator.ToString() + ".png";
        }

        /// <summary>
        /// Makes sure the data path exists, replaces any file of the same name and writes the whole
        /// stream. On failure it shows the error and returns an empty name, which callers treat as
        /// nothing to draw.
        /// </summary>
        private string WriteToFile(MemoryStream m)
        {
            string filename = GetFileName();
            try
            {
                Printer.CheckDataPath();
                if (File.Exists(filename))
                    File.Delete(filename);
                using (FileStream file = new FileStream(filename, FileMode.Create, System.IO.FileAccess.Write))
                    m.WriteTo(file);

            }
            catch (Exception ex)
            {
                filename = "";
                ExceptionMessage.ShowError(ex, "Error");
            }

            return filename;
        }

        /// <summary>
        /// Scales the image to fit the box without distortion and centers it. For a 200×100 image
        /// (ratio 2) in a 100×100 box, the width 100 × 2 = 200 is too wide, so it becomes 100×50 at
        /// Y + 25. For a 100×200 image (ratio 0.5) the result is 50×100 at X + 25. Equal ratios
        /// keep the box unchanged.
        /// </summary>
        public RECT GetImageRect(XSize size, RECT SourceRect) // Find image rectangle        
        {
            RECT Rect = new RECT(SourceRect.X,
                                 SourceRect.Y,
                                 SourceRect.Width,
                                 SourceRect.Height);

            double SA = (size.Width / size.Height);
            double SS = (SourceRect.Width / SourceRect.Height);

            if (SA != SS)
                Rect.Width = SourceRect.Height * SA;

            if (Rect.Width > SourceRect.Width)
            {
                Rect.Width = SourceRect.Width;
                Rect.Height = SourceRect.Width / SA;
            }

            Rect.X = SourceRect.X + ((SourceRect.Width - Rect.Width) / 2);
            Rect.Y = SourceRect.Y + ((SourceRect.Height - Rect.Height) / 2);

            return Rect;
        }


        #region IDisposable Support

        /// <summary>
        /// The document and the current page's graphics are shared by Print, PrintPage and every
        /// Add method. xGraphics is replaced for each page.
        /// </summary>
        public PdfDocument pdfDocument = null;
        public XGraphics xGraphics = null;

        /// <summary>
        /// Dispose and DisposeStreams dispose every stream in this list and then empty it, leaving
        /// the list usable.
        /// </summary>
        public List<MemoryStream> Streams;

        /// <summary>
        /// Releases the contents of Streams. PrintPage calls it around each page, and Print
        /// releases the document separately.
        /// </summary>
        public void Dispose()
        {
            DisposeStreams();
        }

        public void DisposeStreams()
        {
            if (Streams != null)
            {
                foreach (MemoryStream MS in Streams)
                {
                    MS.Dispose();
                    MS.Close();
                }

                Streams.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Maps the control's horizontal and vertical alignment to one of nine PdfSharpCore
        /// formats. An unlisted vertical value falls back to centered vertically, and an unlisted
        /// horizontal value falls back to CenterLeft.
        /// </summary>
        public XStringFormat GetTextAlignment()
        {
            switch (PrintData.ControlData.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    switch (PrintData.ControlData.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            return XStringFormats.TopLeft;
                        case VerticalAlignment.Center:
                            return XStringFormats.CenterLeft;
                        case VerticalAlignment.Bottom:
                            return XStringFormats.BottomLeft;
                        default:
                            return XStringFormats.CenterLeft;
                    }
                case HorizontalAlignment.Center:
                    switch (PrintData.ControlData.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            return XStringFormats.TopCenter;
                        case VerticalAlignment.Center:
                            return XStringFormats.Center;
                        case VerticalAlignment.Bottom:
                            return XStringFormats.BottomCenter;
                        default:
                            return XStringFormats.Center;
                    }
                case HorizontalAlignment.Right:
                    switch (PrintData.ControlData.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            return XStringFormats.TopRight;
                        case VerticalAlignment.Center:
                            return XStringFormats.CenterRight;
                        case VerticalAlignment.Bottom:
                            return XStringFormats.BottomRight;
                        default:
                            return XStringFormats.CenterRight;
                    }
            }
            return XStringFormats.CenterLeft;
        }

        /// <summary>
        /// Looks the color name up in AllColors.ColorStrings. Unknown names give black. Alpha is
        /// 255 × opacity, truncated: 0.5 gives 127. "Transparent" forces alpha 0.
        /// </summary>
        public XBrush GetXBrush(string BrushColor, double opacity = 1)
        {
            opacity = (BrushColor == "Transparent") ? 0 : opacity;

            System.Windows.Media.Color Color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            int index = AllColors.ColorStrings.IndexOf(BrushColor);
            if (index >= 0)
                Color = AllColors.Colors[index];

            return new XSolidBrush(XColor.FromArgb((byte)(255 * opacity), Color.R, Color.G, Color.B));
        }

        /// <summary>
        /// Uses the same color lookup as GetXBrush but returns a plain XColor, which AddLine and
        /// AddRectangle use for pens.
        /// </summary>
        public COLOR GetXColor(string BrushColor, double opacity = 1)
        {
            opacity = (BrushColor == "Transparent") ? 0 : opacity;

            System.Windows.Media.Color Color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            int index = AllColors.ColorStrings.IndexOf(BrushColor);
            if (index >= 0)
                Color = AllColors.Colors[index];

            return XColor.FromArgb((byte)(255 * opacity), Color.R, Color.G, Color.B);
        }

        /// <summary>
        /// Static helper that builds PDFPath\name.pdf, with "Doc" plus the operator number as the
        /// default name; "Invoice" becomes PDFPath\Invoice.pdf. Errors are shown and produce an
        /// empty string.
        /// </summary>
        public static string GetFile(string filename = "")
        {
            string file = "";
            try
            {
                PDFPrinting.CheckDataPath();
                file = Settings.Global.PDFPath + "\\" + (String.IsNullOrEmpty(filename) ? "Doc" + Settings.Operator.ToString() : filename) + ".pdf";
            }
            catch (Exception exception)
            {
                file = "";
                ExceptionMessage.ShowError(exception, "PDF File");
            }
            return file;
        }
    }
    #endregion

}
