/*
 * Lays out a report, described by control rows and line rows in a PrintData, onto one Canvas page
 * by page as a WPF DocumentPaginator. The constructor takes the page size from the PrintDialog,
 * reads margins and section heights from the first control row, works out rows per page and the
 * page range, and shifts body and footer control tops into page coordinates. Each GetPage call
 * clears the Canvas and closes the previous page's streams, then RenderControls draws the header
 * and footer controls plus the body controls for that page's slice of lines, and advances
 * CurrentPage. The page drawn is chosen by CurrentPage rather than by the requested number, so
 * pages come out in call order starting from StartPage. PrintXPS, Preview and PrintToPDF feed the
 * paginator to an XPS writer or to the print dialog.
 */
using Dorleno.Printing;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Shapes;
using System.Windows.Xps.Packaging;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Collections.Generic;
using System.Windows.Media.TextFormatting;

namespace Dorleno
{
    /// <summary>
    /// Dispose only clears the shared Canvas and closes generated image streams, and GetPageFrame
    /// also calls it before each page, so an instance stays usable after Dispose.
    /// </summary>
    public class GraphicalPrinting : DocumentPaginator, IDisposable
    {
        #region Properties

        // Page data
        double pageWidth;
        public double PageWidth
        {
            get { return pageWidth; }
            set { pageWidth = value; }
        }

        double pageHeight;
        public double PageHeight
        {
            get { return pageHeight; }
            set { pageHeight = value; }
        }
        /// <summary>
        /// Reads and writes the same two fields as PageWidth and PageHeight. Without page breaks
        /// the constructor grows PageHeight so that every line fits on one page.
        /// </summary>
        public override System.Windows.Size PageSize
        {
            get
            {
                return new Size(pageWidth, pageHeight);
            }
            set
            {
                pageWidth = value.Width;
                pageHeight = value.Height;
            }
        }

        // Pages
        double Header;      // Header height
        double RowHeight;   // Row Height
        /// <summary>
        /// Either the space left between the top offset, header, footer and bottom margin, or,
        /// without page breaks, the line count times RowHeight.
        /// </summary>
        double BodyHeight;  // Body height = row height * rows per page
        double Footer;       // Footer height
        /// <summary>
        /// Stays 0 when there is no body control or no line, and RenderControls then draws no
        /// lines, because the first row is 0 and the last row is -1.
        /// </summary>
        public int RowsPerPage;
        /// <summary>
        /// StartPage and EndPage form a 1-based inclusive range that starts as the whole document
        /// and is narrowed to a user page range when one is chosen.
        /// </summary>
        public int StartPage;
        public int EndPage;
        /// <summary>
        /// Total page count before any range narrowing, so IsPrintable's first and last page tests
        /// follow document numbering.
        /// </summary>
        public int Pages;


        // Margins
        double LeftMargin;
        double TopMargin;
        double BottomMargin;
        double DeltaX;
        double DeltaY;
        /// <summary>
        /// MarginX and MarginY are the origin added to every control coordinate; for example
        /// LeftMargin 20 plus DeltaX 5 gives MarginX 25.
        /// </summary>
        double MarginX;
        double MarginY;

        /// <summary>
        /// Number of pages in the selected range, which is what PageCount reports to the writer.
        /// </summary>
        private int pageCount;
        private int currentPage;
        private int nextPage;
        /// <summary>
        /// Incremented before each use in GetFileName so every generated name differs within one
        /// instance.
        /// </summary>
        private int FileCount;

        public bool BuildDocumentPages;

        public Canvas Canvas;
        public PrintDialog PrintDialog;
        public PrintData PrintData;
        public ConfigureDocumentPages ConfigureDocumentPages;

        /// <summary>
        /// Memory streams behind QR code and barcode bitmaps, kept open until DisposeStreams so the
        /// bitmaps can still read them while the page is written.
        /// </summary>
        public List<MemoryStream> Streams;

        public override int PageCount
        {
            get { return pageCount; }
        }

        /// <summary>
        /// The setter copies the value into the PageNumber print field and sets NextPage to one
        /// more, so page 3 gives PageNumber 3 and NextPageNumber 4. PrintData must be set before
        /// the first assignment.
        /// </summary>
        public int CurrentPage
        {
            get { return currentPage; }
            set
            {
                currentPage = value;
                PrintField printField = PrintData.GetPrintField("PageNumber");
                if (printField != null)
                {
                    printField.IntegerValue = currentPage;
                }
                NextPage = currentPage + 1;
            }
        }

        public int NextPage
        {
            get { return nextPage; }
            set
            {
                nextPage = value;
                PrintField printField = PrintData.GetPrintField("NextPageNumber");
                if (printField != null)
                {
                    printField.IntegerValue = nextPage;
                }
            }
        }

        #endregion

        #region Class Functions

        // Constructor
        public GraphicalPrinting(PrintDialog printDialog, PrintData printData, int Copy = 1, bool buildDocumentPages = false, ConfigureDocumentPages configureDocumentPages = null)
        {
            Streams = new List<MemoryStream>();

            // Get page settings
            PrintDialog = printDialog;
            PrintData = printData;
            BuildDocumentPages = buildDocumentPages;
            ConfigureDocumentPages = configureDocumentPages;

            // Page size comes from the dialog's printable area, so callers load any page setup
            // into the dialog before constructing.
            PageWidth = PrintDialog.PrintableAreaWidth;
            PageHeight = PrintDialog.PrintableAreaHeight;

            // Scaling of the control based on the given page's size.
            Canvas = new Canvas();
            Canvas.Width = PageSize.Width;
            Canvas.Height = PageSize.Height;

            // The first control row supplies the layout settings read just below, so an empty
            // control table is rejected here.
            if (PrintData.Controls.Rows.Count == 0)
            {
                throw new DorlenoException("Can not print !\nNo data to print.");
            }

            // ReadData loads the row into the shared ControlData, and the following lines copy the
            // section heights and margins from it.
            PrintData.ControlData.ReadData(PrintData.Controls.Rows[0]);

            // Page data
            Header = PrintData.ControlData.Header;
            RowHeight = PrintData.ControlData.RowHeight;
            Footer = PrintData.ControlData.Footer;

            // Margins
            LeftMargin = PrintData.ControlData.LeftMargin;
            TopMargin = PrintData.ControlData.TopMargin;
            BottomMargin = PrintData.ControlData.BottomMargin;
            DeltaX = PrintData.ControlData.DeltaX;
            DeltaY = PrintData.ControlData.DeltaY;
            MarginX = LeftMargin + DeltaX;
            MarginY = TopMargin + DeltaY;

            // Body Height
            BodyHeight = PageHeight - (MarginY + Header + Footer + BottomMargin);
            // Without page breaks the body is sized to hold every line, e.g. 30 lines of 20 give
            // 600. The page and Canvas are stretched to match, so rows per page later equals the
            // line count and one page results.
            if (!Settings.IsPageBreak)
            {
                BodyHeight = PrintData.Lines.Rows.Count * RowHeight;
                PageHeight = BodyHeight + Header + Footer + MarginY + BottomMargin;
                Canvas.Height = PageSize.Height;
            }

            // Rows Per Page

            if (BodyHeight < 0 || (PrintData.Lines.Rows.Count > 0 && BodyHeight < RowHeight))
            {
                throw new DorlenoException("Can not print !\nPage size is too small to print.");
            }

            // Pagination by rows applies only when at least one control has PART "B" and there is
            // at least one line. Otherwise the document is a single page.
            if (!IsNoBody() && PrintData.Lines.Rows.Count > 0)
            {
                // Guards the division below, which sets the number of whole rows that fit.
                if (RowHeight == 0)
                {
                    throw new DorlenoException("Can not print !\nHeight of a row in the body is zero.");
                }
                // For example 740 / 20 gives 37 rows per page; a remainder of space is left
                // unused.
                RowsPerPage = Convert.ToInt32(Math.Floor(BodyHeight / RowHeight));

                if (buildDocumentPages)
                {
                    // Runs before the page count is computed, with the same Lines table and
                    // rows-per-page value.
                    PrintHelper.BuildDocumentPages(PrintData.Lines, RowsPerPage, ConfigureDocumentPages);
                }

                // Set Page Number for the first page
                PrintHelper.GetDocumentFieldValues(PrintData, 1, RowsPerPage);

                // Ceiling division: 75 lines at 37 per page give 2 with remainder 1, so 3 pages.
                pageCount = PrintData.Lines.Rows.Count / RowsPerPage;
                if (PrintData.Lines.Rows.Count % RowsPerPage > 0)
                    pageCount++;
                StartPage = 1; EndPage = pageCount;
            }
            else
            {
                pageCount = StartPage = EndPage = 1;
            }
            // Saved before pageCount is narrowed to the user range below.
            Pages = PageCount;


            // A user range must lie within 1..EndPage and be ascending. For 3 pages, 2 to 3 is
            // accepted, while 4 to 4 or 3 to 2 throws.
            if (PrintDialog.PageRangeSelection == PageRangeSelection.UserPages)
            {
                if (PrintDialog.PageRange.PageFrom > PrintDialog.PageRange.PageTo ||
                    PrintDialog.PageRange.PageFrom < StartPage || PrintDialog.PageRange.PageTo > EndPage)
                {
                    throw new DorlenoException("Can not print !\nInvalid page range selection.");
                }
                StartPage = PrintDialog.PageRange.PageFrom;
                EndPage = PrintDialog.PageRange.PageTo;
            }

            // For example range 2 to 3 gives a PageCount of 2, while the full document keeps 3.
            pageCount = EndPage - StartPage + 1;

            // Start printing from the given page.
            CurrentPage = StartPage;
            // Field values for page 1 were already computed above; any other start page needs them
            // recomputed before its first render.
            if (StartPage != 1)
            {
                PrintHelper.GetDocumentFieldValues(PrintData, StartPage, RowsPerPage);
            }

            // Converts section-relative tops to page coordinates in place in the DataRows: "B"
            // rows move down by Header, "F" rows by Header plus BodyHeight. For example a footer
            // TOP of 10 with Header 100 and BodyHeight 740 becomes 850. Rows with PART "H" and a
            // TYPE other than "W" are left as they are, and a Copy other than 1 skips the shift
            // entirely.
            if (Copy == 1)  // Adjust results for header and footer
            {
                foreach (DataRow C in PrintData.Controls.Rows)
                {
                    if ((string)C["PART"] != "H" || (string)C["TYPE"] == "W")
                    {
                        if ((string)C["PART"] == "B")
                        {
                            C["TOP"] = (double)C["TOP"] + Header;
                        }
                        if ((string)C["PART"] == "F")
                        {
                            C["TOP"] = (double)C["TOP"] + Header + BodyHeight;
                        }
                        // ControlData is reloaded from each shifted row, so it ends holding the
                        // last shifted row.
                        PrintData.ControlData.ReadData(C);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when no control row has PART "B", including when the control table is
        /// empty.
        /// </summary>
        public bool IsNoBody()
        {
            bool B = true;
            foreach (DataRow C in PrintData.Controls.Rows)
            {
                if ((string)C["PART"] == "B")
                {
                    B = false;
                    break;
                }
            }
            return B;
        }

        /// <summary>
        /// No source document is exposed; the paginator itself is handed to the XPS writer or the
        /// print dialog.
        /// </summary>
        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        /// <summary>
        /// The count is fully computed in the constructor, so writers can rely on PageCount from
        /// the start.
        /// </summary>
        public override bool IsPageCountValid
        {
            get { return true; }
        }

        /// <summary>
        /// Every page returns the same Canvas instance, so each page's visual is rebuilt on the
        /// next call; bleed and content boxes both cover the whole page.
        /// </summary>
        public override DocumentPage GetPage(int Page)
        {
            GetPageFrame(Page);
            return new DocumentPage(Canvas, PageSize, new Rect(PageSize), new Rect(PageSize));
        }

        /// <summary>
        /// Dispose must run first to remove the previous page's children and close its streams.
        /// Measure and Arrange at page size then lay the children out, because the Canvas is not
        /// hosted in a window.
        /// </summary>
        public void GetPageFrame(int Page)
        {
            Dispose();
            RenderControls();
            Canvas.UpdateLayout();
            Canvas.Measure(new Size(PageWidth, PageHeight));
            Canvas.Arrange(new Rect(0, 0, PageWidth, PageHeight));
        }

        // Print the objects in a page
        public void RenderControls()
        {
            // Header & Footer
            foreach (DataRow C in PrintData.Controls.Rows)
            {
                // Every control that is not "B", plus "B" controls with TYPE "W", is drawn once
                // per page with no row offset.
                if ((string)C["PART"] != "B" || (string)C["TYPE"] == "W")
                {
                    PrintControl(C);
                }
            }

            // Get the first row; Starting row to print in this page
            int CurrentRow = (CurrentPage - 1) * RowsPerPage;

            // Get the last row; Ending row to print in this page
            int EndingRow = CurrentRow + RowsPerPage - 1;
            // Clamps the last page. For example with 75 lines at 37 per page, page 3 starts at row
            // 74 and its computed end of 110 is cut to 74.
            if (EndingRow >= PrintData.Lines.Rows.Count)
            {
                EndingRow = PrintData.Lines.Rows.Count - 1;
            }

            // Grows by RowHeight per line so each line's body controls sit below the previous
            // ones. Their tops already include Header from the constructor.
            double Delta = 0;

            // Loop thru the lines
            for (int rc = CurrentRow; rc <= EndingRow; rc++)
            {
                DataRow lineRow = PrintData.Lines.Rows[rc];

                // The description column and the first serial column must exist in Lines and hold
                // strings, because the row indexer and the casts read them directly.
                bool HasDescription = lineRow[PrintHelper.LineDescription] != DBNull.Value && !string.IsNullOrEmpty((string)lineRow[PrintHelper.LineDescription]);
                bool HasSerial= lineRow[PrintHelper.SerialList[0]] != DBNull.Value && !string.IsNullOrEmpty((string)lineRow[PrintHelper.SerialList[0]]);

                foreach (DataRow C in PrintData.Controls.Rows)
                {
                    if ((string)C["PART"] == "B" && (string)C["TYPE"] != "W")
                    {
                        // Description and serial controls default to not printing, so an ordinary
                        // line skips them.
                        bool IsPrintRequired = true;                        

                        if (C["NAME"] != DBNull.Value && (string)C["NAME"] == PrintHelper.LineDescription)
                        {
                            IsPrintRequired = false;
                        }

                        if (C["NAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)C["NAME"]))
                        {
                            IsPrintRequired = false;
                        }

                        if (C["PROPERTYNAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)C["PROPERTYNAME"]))
                        {
                            IsPrintRequired = false;
                        }

                        // When a line has a description or a first serial value, only the
                        // description control and the serial controls whose own column is
                        // non-empty are drawn; every other body control is left out for that line.
                        if (HasDescription || HasSerial)
                        {
                            if (HasDescription && (C["NAME"] as string) == PrintHelper.LineDescription && !string.IsNullOrEmpty((string)lineRow[PrintHelper.LineDescription]))
                            {
                                PrintControl(C, lineRow, Delta);
                            }

                            if (HasSerial)
                            {
                                if (C["NAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)C["NAME"]) && !string.IsNullOrEmpty(lineRow[(string)C["NAME"]] as string))
                                {
                                    PrintControl(C, lineRow, Delta);
                                }
                                if (C["PROPERTYNAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)C["PROPERTYNAME"]) && !string.IsNullOrEmpty(lineRow[(string)C["PROPERTYNAME"]] as string))
                                {
                                    PrintControl(C, lineRow, Delta);
                                }
                            }
                        }
                        else
                        {
                            if (IsPrintRequired)
                                PrintControl(C, lineRow, Delta);
                        }
                    }
                }
                // Advances after all controls of the line, so the next line starts one row lower.
                Delta += RowHeight;
            }
            // Advanced after drawing so the next GetPage draws the following slice. The setter
            // also refreshes the page number fields before the document fields are recomputed for
            // the new page.
            CurrentPage++;

            PrintHelper.GetDocumentFieldValues(PrintData, CurrentPage, RowsPerPage);
        }

        /// <summary>
        /// Checks the current control's Pages flags against CurrentPage and Pages. With one page,
        /// page 1 is both first and last. "M" applies only to pages strictly between first and
        /// last, so never when there are two pages or fewer. An empty Pages string never prints.
        /// </summary>
        public bool IsPrintable() // F = First, M = Middle; L = Last
        {
            bool Printable = false;
            if (CurrentPage == 1 && PrintData.ControlData.Pages.IndexOf("F") >= 0)
            {
                Printable = true;
            }
            if (CurrentPage == Pages && PrintData.ControlData.Pages.IndexOf("L") >= 0)
            {
                Printable = true;
            }
            if (Pages > 2 && CurrentPage > 1 && CurrentPage < Pages && PrintData.ControlData.Pages.IndexOf("M") >= 0)
            {
                Printable = true;
            }
            return Printable;
        }

        // Print control
        public void PrintControl(DataRow C, DataRow lineRow = null, double Delta = 0)
        {
            // Every Add method reads the shared ControlData, so the control row has to be loaded
            // before dispatching.
            PrintData.ControlData.ReadData(C);

            if (IsPrintable())
            {
                switch (PrintData.ControlData.Type)
                {
                    case PrintControlType.Text:
                        AddLabel(PrintData.ControlData.Text, Delta);
                        break;

                    case PrintControlType.Field:
                        // lineRow is null for header and footer controls, so the value there comes
                        // from document-level fields.
                        string value = PrintData.GetPrintFieldValue(PrintData.ControlData, lineRow);
                        if (!PrintData.ControlData.DrawCheckBox)
                        {
                            AddLabel(value, Delta);
                        }
                        else
                        {                            
                            // The check box is drawn checked only when the value is exactly "Y".
                            AddImage(Delta, false, value == "Y" ? true : false);
                        }
                        break;

                    case PrintControlType.Line:
                        AddLine(Delta);
                        break;

                    case PrintControlType.Rectangle:
                        AddRectangle(Delta);
                        break;

                    case PrintControlType.Image:
                    case PrintControlType.Watermark:
                        // Header and footer images draw the control's configured picture, and a
                        // watermark is stretched to the page area inside the margins.
                        if (lineRow == null)
                        {
                            var watermark = PrintData.ControlData.Type == PrintControlType.Watermark;
                            AddImage(Delta, watermark, true);
                        }
                        else
                        {
                            // A picture equal to PrintHelper.Image means a per-line image: a URL
                            // in the PICTURE column is used directly, otherwise a file is looked
                            // up from the GOODS id. Both columns must exist in Lines.
                            if (PrintData.ControlData.Picture == PrintHelper.Image)
                            {
                                string fileName = "";
                                if (Utility.IsUrl((string)lineRow["PICTURE"]))
                                {
                                    fileName = (string)lineRow["PICTURE"];
                                }
                                else
                                {
                                    int goods = (int)lineRow["GOODS"];
                                    fileName = ImageHelper.GetImageFile(ImageEntity.Goods, goods);
                                }
                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    AddGoodsImage(Delta, fileName);
                                }
                            }
                            else
                            {
                                // Otherwise the line's value in the property column, if that
                                // column exists, is rendered as a QR code or barcode by
                                // AddGoodsImage.
                                string text = lineRow.Table.Columns.Contains(PrintData.ControlData.PropertyName) ? lineRow[PrintData.ControlData.PropertyName].ToString() : "";
                                if (!string.IsNullOrEmpty(text))
                                {
                                    AddGoodsImage(Delta, "", text);
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a plain TextBlock that always wraps, with no vertical alignment or opacity,
        /// unlike AddLabel. Alignments other than Left, Right and Center keep the default.
        /// </summary>
        public void AddTextBlock(string Text, double Delta = 0)
        {
            TextBlock TB = new TextBlock();
            TB.TextWrapping = TextWrapping.Wrap;
            TB.Margin = new Thickness(0);
            TB.Padding = new Thickness(0);
            TB.FontFamily = PrintData.ControlData.FontFamily;
            TB.FontSize = PrintData.ControlData.FontSize;
            TB.Width = PrintData.ControlData.Width;
            TB.Height = PrintData.ControlData.Height;
            TB.Foreground = PrintData.ControlData.Foreground;
            TB.Background = PrintData.ControlData.Background;
            TB.Text = Text;
            if (PrintData.ControlData.HorizontalAlignment == HorizontalAlignment.Left)
            {
                TB.TextAlignment = TextAlignment.Left;
            }
            if (PrintData.ControlData.HorizontalAlignment == HorizontalAlignment.Right)
            {
                TB.TextAlignment = TextAlignment.Right;
            }
            if (PrintData.ControlData.HorizontalAlignment == HorizontalAlignment.Center)
            {
                TB.TextAlignment = TextAlignment.Center;
            }
            if (PrintData.ControlData.IsBold)
            {
                TB.FontWeight = FontWeights.Bold;
            }

            if (PrintData.ControlData.IsItalic)
            {
                TB.FontStyle = FontStyles.Italic;
            }

            Canvas.SetLeft(TB, MarginX + PrintData.ControlData.Left);
            Canvas.SetTop(TB, MarginY + PrintData.ControlData.Top + Delta);
            if (PrintData.ControlData.Angle > 0)
            {
                TB.RenderTransform = new RotateTransform(PrintData.ControlData.Angle, 0, 0);
            }

            Canvas.Children.Add(TB); // Add to printing page
        }

        /// <summary>
        /// A Label wraps a TextBlock so the content can be aligned on both axes while MultiLine
        /// controls wrapping. The position is the margin origin plus the control's Left and Top
        /// plus the row offset.
        /// </summary>
        public void AddLabel(string Text, double Delta = 0)
        {
            Label L = new Label();
            L.Padding = new Thickness(0);
            L.Margin = new Thickness(0);
            L.BorderThickness = new Thickness(0);
            L.FontFamily = PrintData.ControlData.FontFamily;
            L.FontSize = PrintData.ControlData.FontSize;
            L.Width = PrintData.ControlData.Width;
            L.Height = PrintData.ControlData.Height;
            L.Foreground = PrintData.ControlData.Foreground;
            L.Background = PrintData.ControlData.Background;
            L.Content = new TextBlock()
            {
                Text = Text,
                TextWrapping = PrintData.ControlData.MultiLine ? TextWrapping.Wrap : TextWrapping.NoWrap
            };

            if (PrintData.ControlData.HorizontalAlignment == HorizontalAlignment.Left)
            {
                L.HorizontalContentAlignment = HorizontalAlignment.Left;
            }
            if (PrintData.ControlData.HorizontalAlignment == HorizontalAlignment.Right)
            {
                L.HorizontalContentAlignment = HorizontalAlignment.Right;
            }
            if (PrintData.ControlData.HorizontalAlignment == HorizontalAlignment.Center)
            {
                L.HorizontalContentAlignment = HorizontalAlignment.Center;
            }

            if (PrintData.ControlData.VerticalAlignment == VerticalAlignment.Top)
            {
                L.VerticalContentAlignment = VerticalAlignment.Top;
            }
            if (PrintData.ControlData.VerticalAlignment == VerticalAlignment.Bottom)
            {
                L.VerticalContentAlignment = VerticalAlignment.Bottom;
            }
            if (PrintData.ControlData.VerticalAlignment == VerticalAlignment.Center)
            {
                L.VerticalContentAlignment = VerticalAlignment.Center;
            }

            if (PrintData.ControlData.IsBold)
            {
                L.FontWeight = FontWeights.Bold;
            }

            if (PrintData.ControlData.IsItalic)
            {
                L.FontStyle = FontStyles.Italic;
            }

            L.Opacity = PrintData.ControlData.Opacity;

            Canvas.SetLeft(L, MarginX + PrintData.ControlData.Left);
            Canvas.SetTop(L, MarginY + PrintData.ControlData.Top + Delta);
            // Only a positive Angle rotates, around the control's top-left corner; zero and
            // negative angles leave it upright.
            if (PrintData.ControlData.Angle > 0)
            {
                L.RenderTransform = new RotateTransform(PrintData.ControlData.Angle, 0, 0);
            }
          
            Canvas.Children.Add(L); // Add to printing page
        }        

        // Add line
        public void AddLine(double Delta = 0)
        {
            Line L = new Line();
            L.Stroke = PrintData.ControlData.Foreground;
            L.StrokeThickness = PrintData.ControlData.Thickness;
            // A point marked "H" is measured from the margin origin; any other value is measured
            // from the top of the footer, at MarginY + Header + BodyHeight. For example FYA 5 with
            // MarginY 50, Header 100 and BodyHeight 740 gives Y1 = 895.
            if (PrintData.ControlData.StartPoint == "H")
            {
                L.X1 = MarginX + PrintData.ControlData.HXA;
                L.Y1 = MarginY + PrintData.ControlData.HYA;
            }
            else
            {
                L.X1 = MarginX + PrintData.ControlData.FXA;
                L.Y1 = MarginY + Header + BodyHeight + PrintData.ControlData.FYA;
            }
            if (PrintData.ControlData.EndPoint == "H")
            {
                L.X2 = MarginX + PrintData.ControlData.HXB;
                L.Y2 = MarginY + PrintData.ControlData.HYB;
            }
            else
            {
                L.X2 = MarginX + PrintData.ControlData.FXB;
                L.Y2 = MarginY + Header + BodyHeight + PrintData.ControlData.FYB;
            }
            Canvas.Children.Add(L); // Add to printing page
        }

        // Add Rectangle
        public void AddRectangle(double Delta = 0)
        {
            Rectangle R = new Rectangle();
            R.Stroke = PrintData.ControlData.Foreground;
            R.StrokeThickness = PrintData.ControlData.Thickness;
            // A transparent fill means only the outline is drawn.
            R.Fill = Brushes.Transparent;
       
            double X = 0;
            double Y = 0;
            double W = 0;
            double H = 0;
            
            // With both points "H" the box lies in header coordinates. Starting at "H" and ending
            // elsewhere spans from the header point to the footer point, e.g. Header 100, HYA 10,
            // BodyHeight 740 and FYB 20 give a height of 850. Starting elsewhere places the box
            // wholly in footer coordinates.
            if (PrintData.ControlData.StartPoint == "H")
            {
                X = MarginX + PrintData.ControlData.HXA;
                Y = MarginY + PrintData.ControlData.HYA;
                if (PrintData.ControlData.EndPoint == "H")
                {
                    W = PrintData.ControlData.HXB - PrintData.ControlData.HXA;
                    H = PrintData.ControlData.HYB - PrintData.ControlData.HYA;
                }
                else
                {
                    W = PrintData.ControlData.FXB - PrintData.ControlData.HXA;
                    H = Header - PrintData.ControlData.HYA + BodyHeight + PrintData.ControlData.FYB;
                }
            }
            else
            {
                X = MarginX + PrintData.ControlData.FXA;
                Y = MarginY + Header + BodyHeight + PrintData.ControlData.FYA;
                W = PrintData.ControlData.FXB - PrintData.ControlData.FXA;
                H = PrintData.ControlData.FYB - PrintData.ControlData.FYA;
            }
            R.Width = W;
            R.Height = H;
            Canvas.SetLeft(R, X);
            Canvas.SetTop(R, Y);
            Canvas.Children.Add(R);
        }

        // Add picture
        public void AddImage(double Delta = 0, bool Watermark = false, bool IsChecked = true)
        {
            // Draws nothing unless the control names a picture or is in check box mode.
            if (!string.IsNullOrEmpty(PrintData.ControlData.Picture) || PrintData.ControlData.DrawCheckBox)
            {
                bool added = false;
                Image PP = new Image();
                if (PrintData.ControlData.DrawCheckBox)
                {
                    // The check icon is sized straight to the control box, with no aspect fitting.
                    PP.Source = IconBox.GetCheckIcon(IsChecked);
                    PP.Width = PrintData.ControlData.Width;
                    PP.Height = PrintData.ControlData.Height;
                    Canvas.SetLeft(PP, MarginX + PrintData.ControlData.Left);
                    Canvas.SetTop(PP, MarginY + PrintData.ControlData.Top + Delta);
                    added = true;
                }
                else
                {
                    BitmapImage BitmapImage = null;
                    // The QRCode and Barcode markers generate an image from the field named by
                    // PropertyName; any other picture is a URL or a file name.
                    if (PrintData.ControlData.Picture != PrintHelper.QRCode && PrintData.ControlData.Picture != PrintHelper.Barcode)
                    {
                        if (Utility.IsUrl(PrintData.ControlData.Picture))
                        {
                            BitmapImage = Utility.GetImage(PrintData.ControlData.Picture);
                        }
                        else
                        {
                            // Local pictures are looked up in the data folder under the
                            // lower-cased name, and a download is attempted first when the file is
                            // missing.
                            string File = Settings.Global.DataPath + "\\" + PrintData.ControlData.Picture.ToLower();
                            if (!System.IO.File.Exists(File))
                            {
                                ImageData.DownloadImage(PrintData.ControlData.Picture);
                            }
                            BitmapImage = new BitmapImage();
                            BitmapImage.BeginInit();
                            BitmapImage.UriSource = new Uri(File, UriKind.RelativeOrAbsolute);
                            BitmapImage.EndInit();
                        }
                    }
                    else
                    {
                        MemoryStream m = null;
                        if (PrintData.ControlData.Picture == PrintHelper.QRCode)
                        {
                            m = QRCodeHelper.GetQRCodeImage(PrintData.GetPrintFieldValue(PrintData.ControlData.PropertyName));
                        }
                        else
                        {
                            m = BarcodeHelper.GetBarcodeImage(PrintData.GetPrintFieldValue(PrintData.ControlData.PropertyName), PrintData.ControlData.Width, PrintData.ControlData.Height);
                        }

                        if (m != null)
                        {
                            BitmapImage = new BitmapImage();
                            BitmapImage.BeginInit();
                            BitmapImage.StreamSource = m;
                            BitmapImage.EndInit();
                            // Kept so DisposeStreams can close it after the page has been written.
                            Streams.Add(m);
                        }
                    }

                    if(BitmapImage != null)
                    {
                        PP.Source = BitmapImage;
                        Rect Rect = new Rect(MarginX + PrintData.ControlData.Left, MarginY + PrintData.ControlData.Top + Delta, PrintData.ControlData.Width, PrintData.ControlData.Height);
                        // A watermark replaces the control box with the page minus MarginX and
                        // MarginY on every side, e.g. an 800-wide page with MarginX 25 gives a
                        // width of 750.
                        if (Watermark)
                        {
                            Rect = new Rect(MarginX, MarginY, PageSize.Width - 2*MarginX, PageSize.Height - 2*MarginY);
                        }
                        // Fits the bitmap inside the box while keeping its aspect ratio.
                        Rect rect = GetImageRect(BitmapImage, Rect);
                        PP.Width = rect.Width;
                        PP.Height = rect.Height;                        
                        Canvas.SetLeft(PP, rect.X);
                        Canvas.SetTop(PP, rect.Y);
                        added = true;
                    }                    
                }



                // Opacity and rotation apply only when an image was actually produced.
                if (added)
                {
                    PP.Opacity = PrintData.ControlData.Opacity;
                    if (PrintData.ControlData.Angle > 0)
                    {
                        PP.RenderTransform = new RotateTransform(PrintData.ControlData.Angle, 0, 0);
                    }
                    Canvas.Children.Add(PP); // Add to printing page
                }                
            }
        }

        /// <summary>
        /// Combines the data folder, the incremented counter and the operator, e.g. counter 1 and
        /// operator 7 give DataPath\qbf1o7o.png.
        /// </summary>
        public string GetFileName()
        {
            return Settings.Global.DataPath + @"\qbf" + (++FileCount).ToString() + "o" + Settings.Operator.ToString() + "o.png";
        }

        /// <summary>
        /// Write memory stream to file
        /// </summary>
        /// <param name="m"></param>        
        private bool WriteToFile(MemoryStream m)
        {
            // Returns true once the stream has been written, and false after showing the error.
            // Any existing file of the same name is deleted first.
            bool IsWarning = false;
            string File = GetFileName();
            try
            {
                Printer.CheckDataPath();
                if (System.IO.File.Exists(File))
                {
                    System.IO.File.Delete(File);
                }

                using (var fileStream = new FileStream(File, FileMode.Create, FileAccess.Write))
                {
                    m.WriteTo(fileStream);
                }
                IsWarning = true;
            }
            catch (Exception ex)
            {
                IsWarning = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            return IsWarning;
        }

        // Add goods picture
        public void AddGoodsImage(double Delta = 0, string FileName = "", string QBText = "")
        {
            bool added = false;
            Image PP = new Image();
            BitmapImage BitmapImage = null;
            // A local path is loaded only when the file exists; unlike AddImage, no download is
            // tried here.
            if(!string.IsNullOrEmpty(FileName))
            {
                if (Utility.IsUrl(FileName))
                {
                    BitmapImage = Utility.GetImage(FileName);
                }
                else
                {
                    if (System.IO.File.Exists(FileName))
                    {
                        BitmapImage = new BitmapImage();
                        BitmapImage.BeginInit();
                        BitmapImage.UriSource = new Uri(FileName, UriKind.RelativeOrAbsolute);
                        BitmapImage.EndInit();
                    }
                }
            }

            // When code text is given, the generated image replaces any image loaded from
            // FileName.
            if (!string.IsNullOrEmpty(QBText))
            {
                MemoryStream m = null;
                // Uses a QR code when the control's picture is the QRCode marker, and a barcode
                // sized to the control box otherwise.
                if (PrintData.ControlData.Picture == PrintHelper.QRCode)
                {
                    m = QRCodeHelper.GetQRCodeImage(QBText);
                }
                else
                {
                    m = BarcodeHelper.GetBarcodeImage(QBText, PrintData.ControlData.Width, PrintData.ControlData.Height);
                }
                if (m != null)
                {
                    BitmapImage = new BitmapImage();
                    BitmapImage.BeginInit();
                    BitmapImage.StreamSource = m;
                    BitmapImage.EndInit();
                    Streams.Add(m);
                }
            }


            if (BitmapImage != null)
            {
                PP.Source = BitmapImage;
                Rect Rect = new Rect(MarginX + PrintData.ControlData.Left, MarginY + PrintData.ControlData.Top + Delta, PrintData.ControlData.Width, PrintData.ControlData.Height);
                Rect rect = GetImageRect(BitmapImage, Rect);
                PP.Width = rect.Width;
                PP.Height = rect.Height;
                Canvas.SetLeft(PP, rect.X);
                Canvas.SetTop(PP, rect.Y);
                added = true;
            }

            if (added)
            {
                PP.Opacity = PrintData.ControlData.Opacity;
                if (PrintData.ControlData.Angle > 0)
                {
                    PP.RenderTransform = new RotateTransform(PrintData.ControlData.Angle, 0, 0);
                }
                Canvas.Children.Add(PP); // Add to printing page
            }
        }

        /// <summary>
        /// Letterboxes the image inside the box, keeping its ratio and centring it. For example a
        /// 200x100 image in a 100x100 box has ratio 2 against 1, so the height becomes 100 / 200 *
        /// 100 = 50 and Y moves down by 25. Equal ratios take the else branch and keep the width.
        /// </summary>
        public Rect GetImageRect(ImageSource imageSource, Rect SourceRect)
        {
            var imageWidth = imageSource.Width;
            var imageHeight = imageSource.Height;

            var imageRatio = imageWidth / imageHeight;
            var controlRatio = SourceRect.Width / SourceRect.Height;

            var result = new Rect(SourceRect.X, SourceRect.Y, SourceRect.Width, SourceRect.Height);
            if (imageRatio > controlRatio)
            {
                //height of the image must be recalculated
                result.Height = SourceRect.Width / imageWidth * imageHeight;
                result.Y = SourceRect.Y + (SourceRect.Height - result.Height) / 2;
            }
            else
            {
                //width of the image must be recalculated
                result.Width = SourceRect.Height / imageHeight * imageWidth;
                result.X = SourceRect.X + (SourceRect.Width - result.Width) / 2;
            }
            return result;
        }

        /// <summary>
        /// Writes every page to an XPS file in the data folder, replacing any earlier file, and can
        /// show it in a preview window. Errors are shown to the user and not rethrown, and the
        /// finally block closes whichever package is still open.
        /// </summary>
        public void PrintXPS(bool Preview = false, Window window = null)
        {
            XpsDocument doc = null;        
            Printer.CheckDataPath();
            var File = Settings.Global.DataPath + "\\" + Printer.XPSFileName;
            try
            {
                if (System.IO.File.Exists(File))
                {
                    System.IO.File.Delete(File);
                }
                doc = new XpsDocument(File, FileAccess.ReadWrite);
                // The writer pulls pages through GetPage, so CurrentPage walks from StartPage
                // through EndPage here.
                XpsDocument.CreateXpsDocumentWriter(doc).Write(this);
                // Closed before being reopened read-only for the preview, so the written file is
                // complete.
                doc.Close();
                doc = null;
                if (Preview)
                {
                    doc = new XpsDocument(File, FileAccess.Read);
                    // The package stays open while the preview shows the sequence, because its
                    // pages are loaded on demand.
                    FixedDocumentSequence DocSeq = doc.GetFixedDocumentSequence();
                    PrintPreview PrintPreview = new PrintPreview();
                    PrintPreview.Document = DocSeq;
                    if (window != null)
                    {
                        PrintPreview.Owner = window;
                    }
                    PrintPreview.ShowDialog();
                    doc.Close();
                    doc = null;
                }

            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Print");
            }
            finally
            {
                if (doc != null)
                {
                    doc.Close();
                    doc = null;
                }
            }
        }

        /// <summary>
        /// Page setup is loaded into the dialog before construction because the constructor reads
        /// its printable area and page range. The using declaration clears the Canvas and streams
        /// once the preview closes.
        /// </summary>
        public static void Preview(PrintData printData, Window window = null, PrintDialog printDialog = null, bool buildDocumentPages = false, ConfigureDocumentPages configureDocumentPages = null)
        {
            var dialog = printDialog != null ? printDialog : new PrintDialog();
            Printer.ReadPageSetup(dialog, "XPS");
            using GraphicalPrinting GPrint = new GraphicalPrinting(dialog, printData, 1, buildDocumentPages, configureDocumentPages);
            GPrint.PrintXPS(true, window);
        }

        /// <summary>
        /// Same setup as Preview but with the PDF page setup, and the pages go straight to the
        /// dialog's printer under the given caption.
        /// </summary>
        public static void PrintToPDF(PrintData printData, string Caption, PrintDialog printDialog = null, bool buildDocumentPages = false, ConfigureDocumentPages configureDocumentPages = null)
        {
            var dialog = printDialog != null ? printDialog : new PrintDialog();
            Printer.ReadPageSetup(dialog, "PDF");
            using var GPrint = new GraphicalPrinting(dialog, printData, 1, buildDocumentPages, configureDocumentPages);
            dialog.PrintDocument(GPrint, Caption);
        }

        /// <summary>
        /// Can be called repeatedly, since GetPageFrame calls it before every page as well as the
        /// using blocks at the end.
        /// </summary>
        public void Dispose()
        {
            Canvas.Children.Clear();
            DisposeStreams();
        }

        /// <summary>
        /// Empties the list after closing so a later call does not close the same streams again.
        /// </summary>
        public void DisposeStreams()
        {
            if (Streams != null)
            {
                foreach (var stream in Streams)
                {
                    stream.Close();
                    stream.Dispose();
                }
                Streams.Clear();
            }
        }

        #endregion
    }
}
