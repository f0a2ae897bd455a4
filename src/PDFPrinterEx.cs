/*
 * Renders a print form from PrintData into a multi-page PDF using PdfSharpCore. The form is a set
 * of control rows for header, body, footer, lines, rectangles, images and watermarks, plus a table
 * of line rows. The constructor reads the layout sizes from the first control row, counts pages by
 * running ConfigurePage once per page, and writes the body and footer control tops shifted down by
 * the header height. Print calls PrintPage for each page, and each page runs RenderControls:
 * header controls first, body controls once per line row while Delta grows by RowHeight, then
 * footer, line and rectangle controls placed below the last row. Every drawing method reads the
 * shared PrintData.ControlData that PrintControl loads from the current control row, and
 * CurrentPage drives both page filtering and the page-number fields.
 */
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;

namespace Dorleno
{
    public class PDFPrinterEx : IDisposable
    {
        double Header;
        double RowHeight;
        double BodyHeight;
        double Footer;
        double LeftMargin;
        double TopMargin;
        double BottomMargin;
        double DeltaX;
        double DeltaY;
        double MarginX;
        double MarginY;

        /// <summary>
        /// Form-level limits read in the constructor. On pages after the first, the header area
        /// above PrintFormHeaderStart is skipped. When PrintFormFooterEnd is above zero, pages that
        /// are not last show only that much of the footer.
        /// </summary>
        double PrintFormHeaderStart;
        double PrintFormFooterEnd;
        /// <summary>
        /// Per-page values written by ConfigurePage. HeaderStart is 0 on page 1 and
        /// PrintFormHeaderStart afterwards. FooterEnd is PrintFormFooterEnd when the short footer
        /// is used, otherwise 0 until RenderControls replaces it with Footer.
        /// </summary>
        double HeaderStart;
        double FooterEnd;
        /// <summary>
        /// Equal to HeaderStart once RenderControls computes it; header and body content is moved
        /// up by this amount.
        /// </summary>
        double PageOffset;

        double FooterOffset;

        /// <summary>
        /// Vertical band, before PDF scaling, where footer content may be drawn on a page that is
        /// not the last; the private Printable method tests against it.
        /// </summary>
        double FooterSegmentStart;
        double FooterSegmentEnd;

        /// <summary>
        /// Running height of the line rows drawn so far on the current page; body controls are
        /// offset down by it, and the footer follows it.
        /// </summary>
        double Delta;
        /// <summary>
        /// Number of rows that fit in BodyHeight, rounded down; it is passed to the document field
        /// and page-building helpers, and it sizes a single-page footer when FullFirstPage is set.
        /// </summary>
        public int RowsPerPage;
        public int StartPage;
        public int EndPage;
        public int Pages;

        public double PageWidth { get { return pageWidth; } set { pageWidth = value; } }
        public double PageHeight { get { return pageHeight; } set { pageHeight = value; } }

        public Size PageSize { get { return new Size(pageWidth, pageHeight); } set { pageWidth = value.Width; pageHeight = value.Height; } }

        double pageWidth;
        public bool BuildDocumentPages = false;
        double pageHeight;
        int pageCount;

        public int PageCount
        {
            get
            {
                return pageCount;
            }
        }
        int currentPage;

        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                currentPage = value;
                // Keeps the "PageNumber" print field, when the form has one, equal to the page
                // being computed or drawn, so page-dependent text uses the current value.
                var pageNumber = PrintData.GetPrintField("PageNumber");
                if (pageNumber != null)
                { pageNumber.IntegerValue = currentPage; }
                // NextPage is always kept at CurrentPage + 1, and its setter updates the
                // "NextPageNumber" field in the same way.
                NextPage = currentPage + 1;
            }
        }

        int nextPage;

        public int NextPage
        {
            get
            {
                return nextPage;
            }
            set
            {
                nextPage = value;
                var nextPageNumber = PrintData.GetPrintField("NextPageNumber");
                if (nextPageNumber != null)
                { nextPageNumber.IntegerValue = nextPage; }
            }
        }

        /// <summary>
        /// Inclusive indexes into PrintData.Lines for the current page. RenderControls advances
        /// BeginRow row by row, so after a page BeginRow is already EndRow + 1 for the next
        /// ConfigurePage call.
        /// </summary>
        int BeginRow;
        int EndRow;

        public PrintDialog PrintDialog;
        public PrintData PrintData;

        /// <summary>
        /// Chooses the row range for the page at BeginRow and sets HeaderStart and FooterEnd. The
        /// constructor calls it once per page to count pages, and RenderControls calls it again
        /// while drawing, so both must see the same BeginRow and CurrentPage sequence to agree.
        /// </summary>
        void ConfigurePage()
        {
            HeaderStart = 0;
            FooterEnd = 0;

            int row_count = PrintData.Lines.Rows.Count;

            // Later pages reclaim the header space above PrintFormHeaderStart, so the body gets
            // that much more height.
            if (CurrentPage > 1)
            { HeaderStart = PrintFormHeaderStart; }

            double body_height = BodyHeight + HeaderStart;
            // For example, body_height 200 and RowHeight 20 give 10 rows, and EndRow = BeginRow +
            // 9.
            int Rows_Per_Page = Convert.ToInt32(Math.Floor(body_height / RowHeight));

            EndRow = BeginRow + Rows_Per_Page - 1;
            // Taken only when rows remain after this page; otherwise the page takes all remaining
            // rows and uses the full footer.
            if ((EndRow + 1) < row_count)
            {
                if (PrintFormFooterEnd > 0)
                {
                    // Trades the footer space below PrintFormFooterEnd, minus one row of slack,
                    // for more rows. For example, 200 + (80 - 30 - 20) = 230 gives 11 rows instead
                    // of 10.
                    body_height += (Footer - PrintFormFooterEnd - RowHeight);
                    Rows_Per_Page = Convert.ToInt32(Math.Floor(body_height / RowHeight));

                    // The short footer is kept only if rows still remain after the enlarged page;
                    // otherwise EndRow and FooterEnd keep their first values.
                    if ((BeginRow + Rows_Per_Page + 1) < row_count)
                    {
                        EndRow = BeginRow + Rows_Per_Page - 1;
                        FooterEnd = PrintFormFooterEnd;
                    }
                }

            }
            else
            { EndRow = row_count - 1; }
        }
        public ConfigureDocumentPages ConfigureDocumentPages;

        /// <summary>
        /// Memory streams owned by this instance; Dispose and DisposeStreams dispose them and empty
        /// the list.
        /// </summary>
        public List<System.IO.MemoryStream> Streams = new List<System.IO.MemoryStream>();

        // Create a new PDF document
        public PdfDocument pdfDocument;
        public XGraphics xGraphics;

        /// <summary>
        /// Counter used to make downloaded and generated image file names distinct; it is
        /// incremented before each download and after each GetFileName call.
        /// </summary>
        public int FileCount = 1;

        /// <summary>
        /// When set and the document has one page, the footer is pushed to the bottom of the full
        /// body area instead of directly below the last row.
        /// </summary>
        bool FullFirstPage = true;

        /// <summary>
        /// Throws DorlenoException when there are no controls, the page is too small, the row
        /// height is zero, or there is no body or no rows. PageWidth and PageHeight come from the
        /// dialog's printable area.
        /// </summary>
        public PDFPrinterEx(PrintDialog printDialog, PrintData printData, int Copy = 1, bool buildDocumentPages = false,
                ConfigureDocumentPages configureDocumentPages = null)
        {
            PrintDialog = printDialog;
            PrintData = printData;
            BuildDocumentPages = buildDocumentPages;
            ConfigureDocumentPages = configureDocumentPages;

            // Page size comes from the dialog's printable area, and the PDF scaling later treats
            // it as 96 units per inch.
            PageWidth = PrintDialog.PrintableAreaWidth;
            PageHeight = PrintDialog.PrintableAreaHeight;

            if (PrintData.Controls.Rows.Count == 0)
            { throw new DorlenoException("Can not print !\nNo data to print."); }

            // The first control row holds the form-wide settings: header, footer and row heights,
            // margins, print offsets and the header and footer limits.
            PrintData.ControlData.ReadData(PrintData.Controls.Rows[0]);

            Header = PrintData.ControlData.Header;
            RowHeight = PrintData.ControlData.RowHeight;
            Footer = PrintData.ControlData.Footer;
            LeftMargin = PrintData.ControlData.LeftMargin;
            TopMargin = PrintData.ControlData.TopMargin;
            BottomMargin = PrintData.ControlData.BottomMargin;
            DeltaX = PrintData.ControlData.DeltaX;
            DeltaY = PrintData.ControlData.DeltaY;
            // Origin for every drawn control: the margin plus the DeltaX/DeltaY print offset.
            MarginX = LeftMargin + DeltaX;
            MarginY = TopMargin + DeltaY;

            PrintFormHeaderStart = PrintData.ControlData.HeaderStart;
            PrintFormFooterEnd = PrintData.ControlData.FooterEnd;

            FullFirstPage = PrintData.ControlData.FullFirstPage == "Y" ? true : false;

            // The height left for rows after top margin, header, footer and bottom margin. For
            // example, 1100 - (40 + 200 + 150 + 30) = 680.
            BodyHeight = PageHeight - (MarginY + Header + Footer + BottomMargin);

            // Without page breaks the page is resized to hold every row, so the document becomes
            // one tall page. For example, 30 rows of 20 give a 600 body.
            if (!Settings.IsPageBreak)
            {
                BodyHeight = PrintData.Lines.Rows.Count * RowHeight;
                PageHeight = BodyHeight + Header + Footer + MarginY + BottomMargin;
            }

            // Rejects a negative body, and a body shorter than one row when there are rows;
            // ConfigurePage needs at least one row per page, or its loop could not advance.
            if (BodyHeight < 0 || PrintData.Lines.Rows.Count > 0 && BodyHeight < RowHeight)
            { throw new DorlenoException("Can not print !\nPage size is too small to print."); }

            if (!IsNoBody() && PrintData.Lines.Rows.Count > 0)
            {
                if (RowHeight == 0)
                { throw new DorlenoException("Can not print !\nHeight of a row in the body is zero."); }

                // RowHeight is known non-zero here, so the division is defined.
                RowsPerPage = Convert.ToInt32(Math.Floor(BodyHeight / RowHeight));

                BeginRow = 0;
                EndRow = 0;

                pageCount = 0;
                // The page-count loop below reuses ConfigurePage with a changing CurrentPage, so
                // page 1 and later pages get their different header allowances.
                CurrentPage = 1;
                // Each pass consumes the rows ConfigurePage chose and starts the next page after
                // them; it stops once the last row index has been placed.
                do
                {
                    ConfigurePage();

                    pageCount++;
                    BeginRow = EndRow + 1;
                    CurrentPage++;
                }
                while (EndRow < PrintData.Lines.Rows.Count - 1);

                // Resets the row cursor and page number that the counting loop changed, so
                // rendering starts again at row 0 on page 1.
                BeginRow = 0;
                EndRow = 0;
                StartPage = 1;
                EndPage = pageCount;
                Pages = PageCount;
                CurrentPage = StartPage;

                if (BuildDocumentPages)
                { PrintHelper.BuildDocumentPages(PrintData.Lines, RowsPerPage, ConfigureDocumentPages); }

                // Fills the document-level field values for page 1 before any page is rendered;
                // RenderControls refreshes them for each following page.
                PrintHelper.GetDocumentFieldValues(PrintData, 1, RowsPerPage);
            }
            else
            { throw new DorlenoException("Can not print !\nNo body part or no rows to print !"); }

            // The header-height shift is written into the control DataRows themselves, so it is
            // applied only when Copy is 1 and stays in PrintData afterwards.
            if (Copy == 1)
            {
                foreach (DataRow r in PrintData.Controls.Rows)
                {
                    // Covers every body and footer control, plus header watermarks, which get no
                    // shift but are still read.
                    if ((string)r["PART"] != "H" || (string)r["TYPE"] == "W")
                    {
                        if ((string)r["PART"] == "B")
                        { r["TOP"] = (Double)r["TOP"] + Header; }
                        // Footer tops move below the header and the full body; AddText, AddImage
                        // and AddQBImage later subtract BodyHeight and add Delta so the footer
                        // follows the last drawn row.
                        if ((string)r["PART"] == "F")
                        { r["TOP"] = (Double)r["TOP"] + Header + BodyHeight; }
                        PrintData.ControlData.ReadData(r);
                    }
                }
            }

            pdfDocument = new PdfDocument();
        }

        /// <summary>
        /// Returns true only when no control row has PART "B"; an empty control table also returns
        /// true.
        /// </summary>
        public bool IsNoBody()
        {
            bool b = true;
            foreach (DataRow r in PrintData.Controls.Rows)
            {
                if ((string)r["PART"] == "B")
                {
                    b = false;
                    break;
                }
            }
            return b;
        }

        /// <summary>
        /// Renders pages StartPage to EndPage, saves to pdffile, and releases the document. It
        /// returns false, after showing the error, when any step throws. pdfDocument is null after
        /// a successful save, so the same instance cannot print again.
        /// </summary>
        public bool Print(string pdffile)
        {
            bool r = false;


            try
            {
                for (int p = StartPage; p <= EndPage; p++)
                {
                    PrintPage(p);
                }

                pdfDocument.Save(pdffile);
                pdfDocument.Dispose();
                pdfDocument.Close();
                pdfDocument = null;

                r = true;
            }
            catch (Exception ex)
            {
                r = false;
                Dorleno.ExceptionMessage.ShowError(ex, "PDF Printing");
            }
            finally
            {
                GC.Collect();
            }

            return r;
        }

        public void PrintPage(int Page)
        {
            // Dispose only clears the memory streams; the PDF document stays open across pages.
            Dispose();

            // Create an empty page
            PdfPage page = pdfDocument.AddPage();

            // Get an XGraphics object for drawing
            xGraphics = XGraphics.FromPdfPage(page);

            // RenderControls uses the xGraphics field just assigned and advances CurrentPage, so
            // pages must be printed in order.
            RenderControls(page);

            Dispose();

        }

        public void RenderControls(PdfPage page)
        {
            Delta = 0;

            // Sets BeginRow, EndRow, HeaderStart and FooterEnd for this page; every later step
            // depends on them.
            ConfigurePage();

            // Works out to HeaderStart. For example, Header 100 and HeaderStart 40 give 100 - 60 =
            // 40, which lifts header content so the skipped part falls above the margin and is not
            // drawn.
            PageOffset = Header - (Header - HeaderStart);

            // Uses the short footer from ConfigurePage when it was chosen, otherwise the whole
            // footer height.
            FooterEnd = FooterEnd > 0 ? FooterEnd : Footer;

            {
                foreach (DataRow w in PrintData.Controls.Rows)
                {
                    // Line and rectangle controls are skipped here even in the header, because
                    // they may reach into the footer and are drawn after the body.
                    if ((string)w["TYPE"] != "L" && (string)w["TYPE"] != "R"
                            && (string)w["PART"] == "H")
                        PrintControl(w);
                }
            }

            for (int p = BeginRow; p <= EndRow; p++)
            {
                DataRow row = PrintData.Lines.Rows[p];

                // A row with a description or a first serial value is a text-only row: only the
                // description and serial controls with non-empty values print on it.
                bool HasDescription = row[PrintHelper.LineDescription] != DBNull.Value
                    && !string.IsNullOrEmpty((string)row[PrintHelper.LineDescription]);

                bool HasSerial = row[PrintHelper.SerialList[0]] != DBNull.Value
                    && !string.IsNullOrEmpty((string)row[PrintHelper.SerialList[0]]);


                // Body watermarks are excluded; each remaining body control is drawn once per row,
                // offset by Delta.
                foreach (DataRow r in PrintData.Controls.Rows)
                {
                    if ((string)r["PART"] == "B" && (string)r["TYPE"] != "W")
                    {
                        bool PrintIt = true;
                        // In ordinary rows, description and serial controls are suppressed, so
                        // they appear only on their own rows.
                        if (r["NAME"] != DBNull.Value && (string)r["NAME"] == PrintHelper.LineDescription)
                        { PrintIt = false; }
                        if (r["NAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)r["NAME"]))
                        { PrintIt = false; }
                        if (r["PROPERTYNAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)r["PROPERTYNAME"]))
                        { PrintIt = false; }

                        if (HasDescription || HasSerial)
                        {
                            if (HasDescription && (r["NAME"] as string) == PrintHelper.LineDescription &&
                                    !string.IsNullOrEmpty(row[PrintHelper.LineDescription] as string))
                                PrintControl(r, row);
                            if (HasSerial && PrintHelper.SerialList.Contains(r["NAME"] as string)
                                && !string.IsNullOrEmpty(row[(string)r["NAME"]] as string))
                                PrintControl(r, row);
                            if (HasSerial && PrintHelper.SerialList.Contains(r["PROPERTYNAME"] as string)
                                && !string.IsNullOrEmpty(row[(string)r["PROPERTYNAME"]] as string))
                                PrintControl(r, row);
                        }
                        else
                        {
                            if (PrintIt)
                                PrintControl(r, row);
                        }
                    }
                }
                // Advancing BeginRow here leaves it at EndRow + 1, which the next ConfigurePage
                // call expects.
                BeginRow++;
                Delta += RowHeight;
            }

            // For a single-page document, this places the footer as if the page were full of rows.
            if (FullFirstPage == true && CurrentPage == 1 && PageCount == 1)
            { Delta = RowsPerPage * RowHeight; }

            FooterOffset = MarginY + (Header - HeaderStart) + Delta + FooterEnd;
            // The footer band starts right after the last drawn row, adjusted by the skipped
            // header space, and is FooterEnd tall.
            FooterSegmentStart = MarginY + (Header - HeaderStart) + Delta;
            FooterSegmentEnd = FooterSegmentStart + FooterEnd;

            foreach (DataRow r in PrintData.Controls.Rows)
            {
                // Footer controls, and all line and rectangle controls from any part, are drawn
                // last, so Delta already holds the final row height.
                if ((string)r["PART"] == "F" || (string)r["TYPE"] == "L"
                        || (string)r["TYPE"] == "R")
                    PrintControl(r);
            }

            // Moves to the next page and refreshes document field values for it, so the next
            // page's fields are ready before it renders.
            CurrentPage++;

            PrintHelper.GetDocumentFieldValues(PrintData, CurrentPage, RowsPerPage);

        }

        /// <summary>
        /// Page filter from the control's Pages string: "F" first page, "L" last page, "M" pages
        /// between them (only possible with more than 2 pages). A control with none of these
        /// letters is never drawn; "FL" on 3 pages draws on pages 1 and 3 only.
        /// </summary>
        public bool IsPrintable()
        {
            bool r = false;

            if (CurrentPage == 1 && PrintData.ControlData.Pages.IndexOf("F") >= 0)
            { r = true; }

            if (CurrentPage == Pages && PrintData.ControlData.Pages.IndexOf("L") >= 0)
            { r = true; }

            if (Pages > 2 && CurrentPage > 1 && CurrentPage < Pages && PrintData.ControlData.Pages.IndexOf("M") >= 0)
            { r = true; }

            return r;
        }

        public double ScaleToPDFFontSize(double size)
        {
            // Converts 96-per-inch units into 72-per-inch PDF points. For example, 96 becomes 72
            // and 12 becomes 9. The X, Y and plain variants below use the same formula.
            return (size * 72) / 96;
        }

        public double ScaleToPDFX(double size)
        {
            return (size * 72) / 96;
        }

        public double ScaleToPDFY(double size)
        {
            return (size * 72) / 96;
        }
        public double ScaleToPDF(double size)
        {
            return (size * 72) / 96;
        }

        public XFont GetFont(string fontname, double fontsize)
        {
            XFont r = null;

            // Builds the font from the bold and italic flags of the control currently loaded into
            // ControlData, with the size converted to points.
            if (PrintData.ControlData.IsBold || PrintData.ControlData.IsItalic)
            {
                if (PrintData.ControlData.IsBold && PrintData.ControlData.IsItalic)
                { r = new XFont(fontname, ScaleToPDFFontSize(fontsize), XFontStyle.BoldItalic); }
                else if (PrintData.ControlData.IsBold)
                { r = new XFont(fontname, ScaleToPDFFontSize(fontsize), XFontStyle.Bold); }
                else
                { r = new XFont(fontname, ScaleToPDFFontSize(fontsize), XFontStyle.Italic); }
            }
            else
            { r = new XFont(fontname, ScaleToPDFFontSize(fontsize)); }

            return r;
        }

        /// <summary>
        /// Allows everything on the last page. On other pages it allows only a top that falls
        /// inside the footer band, so footer parts below the band are cut off. Top must already be
        /// in PDF points.
        /// </summary>
        private bool Printable(double Top)
        {
            bool r = false;

            if (CurrentPage == PageCount)
            { r = true; }

            else if (Top >= ScaleToPDFY(FooterSegmentStart) && Top < ScaleToPDFY(FooterSegmentEnd))
            { r = true; }

            return r;
        }

        public void PrintControl(DataRow C, DataRow lineRow = null, double Delta = 0)
        {
            // Loads this control row into the shared ControlData; every Add method reads from it,
            // so this must precede any drawing.
            PrintData.ControlData.ReadData(C);

            if (IsPrintable())
            {
                switch (PrintData.ControlData.Type)
                {
                    case PrintControlType.Text:
                        AddText(PrintData.ControlData.Text, PrintData.ControlData.Forecolor, PrintData.ControlData.Backcolor);
                        break;
                    case PrintControlType.Field:
                        {
                            // The field value is fetched even for check boxes, but check boxes
                            // draw nothing here.
                            string text = PrintData.GetPrintFieldValue(PrintData.ControlData, lineRow);
                            if (PrintData.ControlData.DrawCheckBox)
                                break;
                            else
                                AddText(text, PrintData.ControlData.Forecolor, PrintData.ControlData.Backcolor);
                            break;
                        }
                    case PrintControlType.Line:
                        AddLine();
                        break;
                    case PrintControlType.Rectangle:
                        AddRectangle();
                        break;
                    case PrintControlType.Image:
                    case PrintControlType.Watermark:
                        // Without a line row it is a form image or watermark. With a line row, the
                        // picture comes from that row: a goods image or a QR code or barcode built
                        // from a line column.
                        if (lineRow == null)
                        {
                            bool watermark = PrintData.ControlData.Type == PrintControlType.Watermark;
                            AddImage(watermark);
                        }
                        else
                        {
                            if (PrintData.ControlData.Picture == PrintHelper.Image)
                            {
                                string imageFile = "";

                                // A URL in PICTURE is downloaded to a numbered file; otherwise the
                                // image is looked up by the row's GOODS id. Nothing is drawn if no
                                // file results.
                                if (Utility.IsUrl((string)lineRow["PICTURE"]))
                                    imageFile = Utility.DownloadFile(((string)lineRow["PICTURE"]), ++FileCount);
                                else
                                {
                                    int goods = (int)lineRow["GOODS"];
                                    imageFile = ImageHelper.GetImageFile(ImageEntity.Goods, goods);
                                }
                                if (!string.IsNullOrEmpty(imageFile) && File.Exists(imageFile))
                                {
                                    AddImage(false, imageFile);
                                }
                            }
                            else
                            {
                                // A missing column yields empty text, and empty text draws no
                                // code.
                                string QBText = lineRow.Table.Columns.Contains(PrintData.ControlData.PropertyName) ?
                                 lineRow[PrintData.ControlData.PropertyName].ToString() : "";

                                if (!string.IsNullOrEmpty(QBText))
                                    AddQBImage(QBText);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public void AddText(string Text, string Forecolor, string Backcolor)
        {
            double width = ScaleToPDFX(PrintData.ControlData.Width);
            double height = ScaleToPDFY(PrintData.ControlData.Height);

            // Position is the margin origin plus the control's offset, converted to points
            // together.
            double X = ScaleToPDFX(MarginX + PrintData.ControlData.Left);
            double Y = ScaleToPDFY(MarginY + PrintData.ControlData.Top);

            bool Printable = false;

            if (PrintData.ControlData.Part != PrintPagePart.Footer)
            {
                // Header and body controls move up by the skipped header space, and body controls
                // also move down by the rows already drawn. Anything pushed above the top margin
                // is dropped.
                Y -= ScaleToPDFY(PageOffset);

                if (PrintData.ControlData.Part == PrintPagePart.Body)
                { Y += ScaleToPDFY(Delta); }

                if (Y >= ScaleToPDFY(MarginY))
                { Printable = true; }

            }
            else
            {
                // Undoes the BodyHeight added in the constructor and adds Delta, so the footer
                // text sits right after the last row. The footer band then decides whether it
                // shows.
                Y += ScaleToPDFY((Delta - BodyHeight) - PageOffset);
                Printable = this.Printable(Y);
            }
            if (Printable)
            {

                XFont font = GetFont(PrintData.ControlData.FontName, PrintData.ControlData.FontSize);

                double Xt = X;
                double Yt = Y;
                // For rotated text the origin moves to the control's corner and rotates there; the
                // transforms are undone in reverse order below, so later controls are not
                // affected.
                if (PrintData.ControlData.Angle > 0)
                {
                    xGraphics.TranslateTransform(X, Y);
                    X = 0;
                    Y = 0;
                    xGraphics.RotateTransform(PrintData.ControlData.Angle);
                }


                // A white background is painted fully transparent; other colors fill the box
                // before the text is drawn over it.
                xGraphics.DrawRectangle(GetXBrush(Backcolor == "White" ? "Transparent" : Backcolor), X, Y, width, height);
                xGraphics.DrawString(Text, font, GetXBrush(Forecolor, PrintData.ControlData.Opacity),
                    new XRect(X, Y, width, height), GetTextAlignment());

                if (PrintData.ControlData.Angle > 0)
                {
                    xGraphics.RotateTransform(-1 * PrintData.ControlData.Angle);
                    xGraphics.TranslateTransform(-1 * (Xt), -1 * (Yt));
                }

            }
        }

        public void AddLine()
        {
            double Xl = 0;
            double Yl = 0;
            double XA = 0;
            double YA = 0;

            // An end point marked "H" uses header coordinates. Any other end point is measured
            // from below the header plus the rows drawn, so it follows the body length.
            if (PrintData.ControlData.StartPoint == "H")
            {
                Xl = MarginX + PrintData.ControlData.HXA;
                Yl = MarginY + PrintData.ControlData.HYA;
                Yl -= PageOffset;
            }
            else
            {
                Xl = MarginX + PrintData.ControlData.FXA;
                Yl = MarginY + Header + Delta + PrintData.ControlData.FYA;
                Yl -= PageOffset;
            }

            if (PrintData.ControlData.EndPoint == "H")
            {
                XA = MarginX + PrintData.ControlData.HXB;
                YA = MarginY + PrintData.ControlData.HYB;
                YA -= PageOffset;
            }
            else
            {
                XA = MarginX + PrintData.ControlData.FXB;
                YA = MarginY + Header + Delta + PrintData.ControlData.FYB;
                YA -= PageOffset;
            }

            bool Printable = false;

            // Both ends must pass: header points must stay at or below the top margin, and other
            // points must lie in the footer band or be on the last page.
            if (PrintData.ControlData.StartPoint == "H")
            { Printable = Yl >= MarginY; }
            else
            { Printable = this.Printable(ScaleToPDFY(Yl)); }

            if (Printable)
            {
                if (PrintData.ControlData.EndPoint == "H")
                { Printable = YA >= MarginY; }
                else
                { Printable = this.Printable(ScaleToPDFY(YA)); }
            }

            if (Printable)
            {
                double width = ScaleToPDF(PrintData.ControlData.Thickness);

                Xl = ScaleToPDFX(Xl);
                Yl = ScaleToPDFY(Yl);
                XA = ScaleToPDFX(XA);
                YA = ScaleToPDFY(YA);

                XPen lPen = new XPen(GetXColor(PrintData.ControlData.Forecolor), width);

                xGraphics.DrawLine(lPen, Xl, Yl, XA, YA);
            }
        }
        public void AddRectangle()
        {
            double Xl = 0;
            double Yl = 0;
            double w = 0;
            double h = 0;

            // A header-start rectangle measures its size from its header or footer end point. For
            // example, Header 100, HYA 20, Delta 200 and FYB 30 give a height of 100 - 20 + 200 +
            // 30 = 310.
            if (PrintData.ControlData.StartPoint == "H")
            {
                Xl = MarginX + PrintData.ControlData.HXA;
                Yl = MarginY + PrintData.ControlData.HYA;

                if (PrintData.ControlData.EndPoint == "H")
                {
                    w = PrintData.ControlData.HXB - PrintData.ControlData.HXA;
                    h = PrintData.ControlData.HYB - PrintData.ControlData.HYA;
                }
                else
                {
                    w = PrintData.ControlData.FXB - PrintData.ControlData.HXA;
                    h = Header - PrintData.ControlData.HYA + Delta + PrintData.ControlData.FYB;
                }

                Yl -= PageOffset;
            }
            else
            {
                Xl = MarginX + PrintData.ControlData.FXA;
                Yl = MarginY + Header + Delta + PrintData.ControlData.FYA;
                w = PrintData.ControlData.FXB - PrintData.ControlData.FXA;
                Yl -= PageOffset;
                h = PrintData.ControlData.FYB - PrintData.ControlData.FYA;
            }

            // Only rectangles that start in the footer are checked against the footer band;
            // header-start rectangles are always drawn.
            bool Printable = true;

            if (PrintData.ControlData.StartPoint == "F")
            { Printable = this.Printable(ScaleToPDFY(Yl)); }

            if (Printable)
            {
                double lineWidth = ScaleToPDF(PrintData.ControlData.Thickness);

                Xl = ScaleToPDFX(Xl);
                Yl = ScaleToPDFY(Yl);
                w = ScaleToPDFX(w);
                h = ScaleToPDFY(h);

                XPen lPen = new XPen(GetXColor(PrintData.ControlData.Forecolor), lineWidth);

                xGraphics.DrawRectangle(lPen, Xl, Yl, w, h);
            }
        }

        public void AddImage(bool Watermark = false, string GoodsFile = "")
        {
            // Runs when either the control names a picture or a goods file is supplied. Positions
            // here stay unscaled until after fitting.
            if ((!string.IsNullOrEmpty(PrintData.ControlData.Picture)) || !string.IsNullOrEmpty(GoodsFile))
            {
                double Width = PrintData.ControlData.Width;
                double Height = PrintData.ControlData.Height;
                double X = MarginX + PrintData.ControlData.Left;

                double Y = MarginY + PrintData.ControlData.Top;

                if (PrintData.ControlData.Part != PrintPagePart.Footer)
                {
                    Y -= PageOffset;
                    if (PrintData.ControlData.Part == PrintPagePart.Body)
                    { Y += Delta; }
                }
                else
                {
                    Y += Delta;
                    Y -= (BodyHeight + PageOffset);
                }

                Rect destRect = new Rect(X, Y, Width, Height);

                // A watermark ignores the control box and fills the page inside the margins, with
                // MarginX and MarginY used on both sides.
                if (Watermark)
                { destRect = new Rect(MarginX, MarginY, (PageSize.Width - 2 * MarginX), (PageSize.Height - 2 * MarginY)); }

                string filename = "";

                // Named pictures are read from a goods file, a downloaded URL, or DataPath plus
                // the lowercase picture name. QR codes and barcodes are generated from the print
                // field named by PropertyName and written to a temporary file.
                if (PrintData.ControlData.Picture != PrintHelper.QRCode && PrintData.ControlData.Picture != PrintHelper.Barcode)
                {
                    if (string.IsNullOrEmpty(GoodsFile))
                    {
                        if (Utility.IsUrl(PrintData.ControlData.Picture))
                            filename = Utility.DownloadFile(PrintData.ControlData.Picture, ++FileCount);
                        else
                            filename = Settings.Global.DataPath + @"\" + PrintData.ControlData.Picture.ToLower();

                        if (!File.Exists(filename))
                        { ImageData.DownloadImage(PrintData.ControlData.Picture); }
                    }
                    else
                    { filename = GoodsFile; }
                }
                else
                {
                    MemoryStream m = null;
                    if (PrintData.ControlData.Picture == PrintHelper.QRCode)
                    { m = QRCodeHelper.GetQRCodeImage(PrintData.GetPrintFieldValue(PrintData.ControlData.PropertyName)); }
                    else
                    { m = BarcodeHelper.GetBarcodeImage(PrintData.GetPrintFieldValue(PrintData.ControlData.PropertyName), PrintData.ControlData.Width, PrintData.ControlData.Height); }

                    if (m != null)
                    {
                        filename = WriteToFile(m);
                        m.Close();
                        m.Dispose();
                        m = null;
                    }
                }

                if (!string.IsNullOrEmpty(filename))
                {
                    XImage image = XImage.FromFile(filename);

                    // Fits the image inside the control box with its aspect ratio kept, centered
                    // in the box.
                    Rect rectSource = GetImageRect(image.Size, destRect);

                    bool Printable = false;
                    if (PrintData.ControlData.Part == PrintPagePart.Header)
                    {
                        if (Watermark || Y >= MarginY)
                        { Printable = true; }
                    }
                    else
                    {
                        // Body images always draw; footer images need the footer band or the last
                        // page, tested with the unfitted top.
                        if (Watermark || PrintData.ControlData.Part == PrintPagePart.Body || this.Printable(ScaleToPDFY(Y)))
                        { Printable = true; }
                    }

                    if (Printable)
                    {
                        X = ScaleToPDFX(rectSource.X);
                        Y = ScaleToPDFY(rectSource.Y);
                        Width = ScaleToPDFX(rectSource.Width);
                        Height = ScaleToPDFY(rectSource.Height);

                        double Xr = X;
                        double Yr = Y;

                        if (PrintData.ControlData.Angle > 0)
                        {
                            xGraphics.TranslateTransform(X, Y);
                            X = 0;
                            Y = 0;
                            xGraphics.RotateTransform(PrintData.ControlData.Angle);
                        }
                        xGraphics.DrawImage(image, X, Y, Width, Height);
                        if (PrintData.ControlData.Angle > 0)
                        {
                            xGraphics.RotateTransform(-1 * PrintData.ControlData.Angle);
                            xGraphics.TranslateTransform(-1 * (Xr), -1 * (Yr));
                        }
                    }
                    image.Dispose();
                    // Generated QR and barcode files are deleted after use; named picture files
                    // are kept.
                    if (PrintData.ControlData.Picture == PrintHelper.QRCode || PrintData.ControlData.Picture == PrintHelper.Barcode)
                    { File.Delete(filename); }
                }
            }
        }

        /// <summary>
        /// Draws a QR code or barcode, as chosen by the control's Picture, from text taken from a
        /// line row. Placement, fitting and rotation work as in AddImage, and the temporary image
        /// file is always deleted afterwards.
        /// </summary>
        public void AddQBImage(string QBText = "")
        {
            if (!string.IsNullOrEmpty(QBText))
            {
                double Width = PrintData.ControlData.Width;
                double Height = PrintData.ControlData.Height;
                double X = MarginX + PrintData.ControlData.Left;

                double Y = MarginY + PrintData.ControlData.Top;

                if (PrintData.ControlData.Part != PrintPagePart.Footer)
                {
                    Y -= PageOffset;
                    if (PrintData.ControlData.Part == PrintPagePart.Body)
                    { Y += Delta; }
                }
                else
                {
                    Y += Delta;
                    Y -= (BodyHeight + PageOffset);
                }

                Rect destRect = new Rect(X, Y, Width, Height);

                string filename = "";

                MemoryStream m = null;
                if (PrintData.ControlData.Picture == PrintHelper.QRCode)
                { m = QRCodeHelper.GetQRCodeImage(QBText); }
                else
                { m = BarcodeHelper.GetBarcodeImage(QBText, PrintData.ControlData.Width, PrintData.ControlData.Height); }

                if (m != null)
                {
                    filename = WriteToFile(m);
                    m.Close();
                    m.Dispose();
                    m = null;
                }

                if (!string.IsNullOrEmpty(filename))
                {
                    XImage image = XImage.FromFile(filename);

                    Rect rectSource = GetImageRect(image.Size, destRect);

                    bool Printable = false;
                    if (PrintData.ControlData.Part == PrintPagePart.Header)
                    {
                        if (Y >= MarginY)
                        { Printable = true; }
                    }
                    else
                    {
                        if (PrintData.ControlData.Part == PrintPagePart.Body || this.Printable(ScaleToPDFY(Y)))
                        { Printable = true; }
                    }

                    if (Printable)
                    {
                        X = ScaleToPDFX(rectSource.X);
                        Y = ScaleToPDFY(rectSource.Y);
                        Width = ScaleToPDFX(rectSource.Width);
                        Height = ScaleToPDFY(rectSource.Height);

                        double Xr = X;
                        double Yr = Y;

                        if (PrintData.ControlData.Angle > 0)
                        {
                            xGraphics.TranslateTransform(X, Y);
                            X = 0;
                            Y = 0;
                            xGraphics.RotateTransform(PrintData.ControlData.Angle);
                        }
                        xGraphics.DrawImage(image, X, Y, Width, Height);
                        if (PrintData.ControlData.Angle > 0)
                        {
                            xGraphics.RotateTransform(-1 * PrintData.ControlData.Angle);
                            xGraphics.TranslateTransform(-1 * (Xr), -1 * (Yr));
                        }
                    }
                    image.Dispose();
                    File.Delete(filename);
                }
            }
        }

        public string GetFileName()
        { return Settings.Global.DataPath + @"\qbf" + FileCount++ + @"o" + Settings.Operator + ".png"; }

        /// <summary>
        /// Writes the stream to a fresh numbered PNG, replacing any existing file. On any failure
        /// it shows the error and returns an empty name, which makes callers skip drawing.
        /// </summary>
        private string WriteToFile(MemoryStream m)
        {
            string filename = GetFileName();

            try
            {
                Printer.CheckDataPath();
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                using (FileStream outStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    m.WriteTo(outStream);
                }
            }
            catch (Exception ex)
            {
                filename = "";
                Dorleno.ExceptionMessage.ShowError(ex, "Error");
            }

            return filename;
        }

        /// <summary>
        /// Scales the image to the box height, then shrinks it to the box width if it is too wide,
        /// and centers it. For example, a 200x100 image in a 100x100 box becomes 100x50 at Y + 25,
        /// and a 50x100 image becomes 50x100 at X + 25.
        /// </summary>
        public Rect GetImageRect(XSize size, Rect SourceRect)
        {
            Rect r = new Rect(SourceRect.X, SourceRect.Y, SourceRect.Width, SourceRect.Height);

            double assignedRatio = size.Width / size.Height;
            double availableRatio = SourceRect.Width / SourceRect.Height;

            if (assignedRatio != availableRatio)
                r.Width = SourceRect.Height * assignedRatio;

            if (r.Width > SourceRect.Width)
            {
                r.Width = SourceRect.Width;
                r.Height = SourceRect.Width / assignedRatio;
            }

            r.X = SourceRect.X + ((SourceRect.Width - r.Width) / 2);
            r.Y = SourceRect.Y + ((SourceRect.Height - r.Height) / 2);

            return r;
        }

        /// <summary>
        /// Disposes only the memory streams in Streams; pdfDocument and xGraphics are left
        /// untouched.
        /// </summary>
        public void Dispose()
        {
            DisposeStreams();
        }
        public void DisposeStreams()
        {
            if (Streams != null)
            {
                foreach (System.IO.MemoryStream m in Streams)
                {
                    m.Dispose();
                    m.Close();
                }
                Streams.Clear();
            }
        }

        public XStringFormat GetTextAlignment()
        {
            // Maps the control's horizontal and vertical alignment to a PdfSharp format. Any
            // unmatched value falls back to the centered form of that row, and an unmatched
            // horizontal alignment gives CenterLeft.
            switch (PrintData.ControlData.HorizontalAlignment)
            {
                case System.Windows.HorizontalAlignment.Left:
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
                case System.Windows.HorizontalAlignment.Center:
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
                case System.Windows.HorizontalAlignment.Right:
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
        /// Looks up the named color and falls back to black when the name is unknown. The alpha is
        /// 255 times opacity, truncated, so 0.5 gives 127, and "Transparent" always gives 0.
        /// </summary>
        public XBrush GetXBrush(string BrushColor, double opacity = 1.0)
        {
            opacity = BrushColor == "Transparent" ? 0 : opacity;
            System.Windows.Media.Color C = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            int idx = AllColors.ColorStrings.IndexOf(BrushColor);
            if (idx >= 0)
            {
                C = AllColors.Colors[idx];
            }
            return new XSolidBrush(XColor.FromArgb((Byte)(255 * opacity), C.R, C.G, C.B)); ;
        }

        /// <summary>
        /// Same lookup as GetXBrush, but returns the color for pens instead of a brush.
        /// </summary>
        public XColor GetXColor(string BrushColor, double opacity = 1.0)
        {
            opacity = BrushColor == "Transparent" ? 0 : opacity;
            System.Windows.Media.Color C = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            int idx = AllColors.ColorStrings.IndexOf(BrushColor);
            if (idx >= 0)
            {
                C = AllColors.Colors[idx];
            }
            return XColor.FromArgb((Byte)(255 * opacity), C.R, C.G, C.B);
        }

        /// <summary>
        /// Builds the output PDF path under PDFPath, with the default name "Doc" plus the operator
        /// plus ".pdf". Any existing file is deleted first, so saving starts fresh. On error it
        /// shows the message and returns an empty string.
        /// </summary>
        public static string GetFile(string filename = "")
        {
            string file = "";
            try
            {
                PDFPrinting.CheckDataPath();

                file = Settings.Global.PDFPath + @"\" + (string.IsNullOrEmpty(filename) ? "Doc" + Settings.Operator + ".pdf" : filename);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                file = "";
                Dorleno.ExceptionMessage.ShowError(ex, "PDF File");
            }
            return file;
        }
    }
}
