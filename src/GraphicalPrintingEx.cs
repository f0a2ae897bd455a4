/*
 * Lays out a tabular print form from PrintData onto one WPF Canvas, page by page, and serves those
 * pages as a DocumentPaginator that is either written to an XPS file for preview or sent through a
 * PrintDialog. The constructor reads form-wide sizes from the first control row and counts pages
 * by running ConfigurePage over all line rows. It then shifts body and footer control tops so they
 * are measured from the page top. Each GetPage clears the canvas, and RenderControls draws the
 * header controls, the body controls once per line row in the page's range, and the footer placed
 * just below the last row. Page progress lives in shared state (CurrentPage, BeginRow, Delta and
 * PrintData.ControlData, which each control is loaded into before drawing), so pages must be
 * requested in order from the first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Xps.Packaging;
using Dorleno.Printing;
namespace Dorleno
{
    public class GraphicalPrintingEx : DocumentPaginator, IDisposable
    {
        /// <summary>
        /// Form-wide sizes copied in the constructor from the first control row; BodyHeight is what
        /// remains of the page for line rows.
        /// </summary>
        private double Header, RowHeight, BodyHeight, Footer, LeftMargin, TopMargin, BottomMargin;
        /// <summary>
        /// MarginX and MarginY are the margins plus the DeltaX/DeltaY offsets; every drawn
        /// coordinate starts from them.
        /// </summary>
        private double DeltaX = 0.0, DeltaY = 0.0, MarginX = 0.0, MarginY = 0.0;
        /// <summary>
        /// PrintForm* values come from the form; HeaderStart, FooterEnd and the footer segment are
        /// recomputed for each page by ConfigurePage and RenderControls.
        /// </summary>
        private double PrintFormHeaderStart = 0.0, PrintFormFooterEnd = 0.0, HeaderStart = 0.0, FooterEnd = 0.0, PageOffset, FooterOffset, FooterSegmentStart, FooterSegmentEnd;
        /// <summary>
        /// Vertical offset of the current body row within the page, raised by RowHeight per row;
        /// after the body loop it holds the height of all rows printed on the page.
        /// </summary>
        private double Delta = 0.0;
        /// <summary>
        /// RowsPerPage is the first page's capacity, floor(BodyHeight / RowHeight); Pages equals
        /// PageCount and is what IsPrintable tests against.
        /// </summary>
        public int RowsPerPage, StartPage, EndPage, Pages;
        private double pageWidth;
        public bool BuildDocumentPages;

        public double PageWidth
        {
            get { return pageWidth; }
            set { pageWidth = value; }
        }

        private double pageHeight;

        public double PageHeight
        {
            get { return pageHeight; }
            set { pageHeight = value; }
        }

        /// <summary>
        /// Shares its backing fields with PageWidth and PageHeight, so setting either one changes
        /// the same values.
        /// </summary>
        public override Size PageSize
        {
            get { return new Size(pageWidth, pageHeight); }
            set
            {
                pageWidth = value.Width;
                pageHeight = value.Height;
            }
        }

        private int pageCount;
        public override int PageCount { get { return pageCount; } }
        /// <summary>
        /// BeginRow..EndRow is the inclusive range of PrintData.Lines indexes for the page being
        /// laid out; RenderControls advances BeginRow row by row.
        /// </summary>
        private int currentPage, nextPage, BeginRow, EndRow, FileCount;
        /// <summary>
        /// Setting the page also writes the "PageNumber" print field when the form has one, and
        /// moves NextPage along with it.
        /// </summary>
        public int CurrentPage
        {
            get { return currentPage; }
            set
            {
                currentPage = value;
                PrintField @field = PrintData.GetPrintField("PageNumber");
                if (@field != null)
                {
                    @field.IntegerValue = currentPage;
                }
                NextPage = currentPage + 1;

            }
        }

        /// <summary>
        /// Keeps the "NextPageNumber" print field, when present, equal to the page after
        /// CurrentPage.
        /// </summary>
        public int NextPage
        {
            get { return nextPage; }
            set
            {
                nextPage = value;
                PrintField @field = PrintData.GetPrintField("NextPageNumber");
                if (@field != null)
                {
                    @field.IntegerValue = nextPage;
                }
            }
        }

        /// <summary>
        /// One canvas is reused for every page; GetPageFrame clears it before drawing the next one.
        /// </summary>
        public Canvas Canvas;
        public System.Windows.Controls.PrintDialog PrintDialog;

        public PrintData PrintData;
        public ConfigureDocumentPages ConfigureDocumentPages;
      
        /// <summary>
        /// Sets EndRow and FooterEnd for the page that starts at BeginRow. After the first page the
        /// header is trimmed by PrintFormHeaderStart and that height goes to the body. When more
        /// rows follow and the form sets PrintFormFooterEnd, the footer is shortened to that height
        /// and the body gains the difference, less one row. Example: BodyHeight 500, RowHeight 20,
        /// page 1, BeginRow 0, 100 lines, Footer 100, PrintFormFooterEnd 40: first 25 rows, then
        /// (500+100-40-20)/20 = 27 rows, and 0+27+1 &lt; 100, so EndRow 26 with a 40-high footer.
        /// </summary>
        private void ConfigurePage()
        {
            HeaderStart = 0.0;
            FooterEnd = 0.0;           
            int MaxLine = PrintData.Lines.Rows.Count;
            if (CurrentPage > 1)
            {
                HeaderStart = PrintFormHeaderStart;
            }
            // On a later page with PrintFormHeaderStart 60 and BodyHeight 500, the body becomes
            // 560, that is 28 rows of 20.
            double PageBodyHeight = BodyHeight + HeaderStart;
            int NumOfRows = Convert.ToInt32(Math.Floor(PageBodyHeight / RowHeight));
            EndRow = BeginRow + NumOfRows - 1;
            if (EndRow + 1 < MaxLine)// More rows to print ...
            {
                if (PrintFormFooterEnd > 0)
                {
                    PageBodyHeight = PageBodyHeight + Footer - PrintFormFooterEnd - RowHeight;
                    NumOfRows = Convert.ToInt32(Math.Floor(PageBodyHeight / RowHeight));
                    // The shorter footer is used only if at least two rows would still remain
                    // after this page; otherwise EndRow and the full footer stay as first
                    // computed.
                    if (BeginRow + NumOfRows + 1 < MaxLine)// More than one row afterwards :), adjust number of rows and footer.
                    {
                        EndRow = BeginRow + NumOfRows - 1;
                        FooterEnd = PrintFormFooterEnd;
                    }
                }
            }
            else// Reached end of lines.
            {
                // Last page: it holds whatever rows remain, even if fewer than fit, and FooterEnd
                // stays 0 so RenderControls uses the full Footer.
                EndRow = MaxLine - 1;
            }
        }
        /// <summary>
        /// True only when the form's FullFirstPage value is exactly "Y"; it makes a one-page print
        /// place its footer as if the body were full.
        /// </summary>
        private bool FullFirstPage = true;
        /// <summary>
        /// QR code and barcode streams backing the bitmaps on the current page; DisposeStreams
        /// closes them.
        /// </summary>
        public List<MemoryStream> Streams = new List<MemoryStream>();
        /// <summary>
        /// Throws DorlenoException when there are no controls, no body controls, no lines, a zero
        /// row height, or a page too small for one row. Copy == 1 moves the body and footer TOP
        /// values in PrintData.Controls in place. Building a second instance on the same PrintData
        /// moves them again.
        /// </summary>
        public GraphicalPrintingEx(System.Windows.Controls.PrintDialog printDialog, PrintData printData, int Copy = 1, bool buildDocumentPages=false, ConfigureDocumentPages configureDocumentPages=null)// in order to print one copy of printing form
        {
            PrintDialog = printDialog;
            PrintData = printData;
            this.BuildDocumentPages = buildDocumentPages;
            this.ConfigureDocumentPages = configureDocumentPages;
           
            // Page size is the dialog's printable area, so the static entry points apply
            // ReadPageSetup to the dialog before constructing.
            PageWidth = PrintDialog.PrintableAreaWidth;
            PageHeight = PrintDialog.PrintableAreaHeight;
            Canvas = new Canvas();
            Canvas.Width = PageSize.Width;
            Canvas.Height = PageSize.Height;
            if (PrintData.Controls.Rows.Count == 0)
            {
                throw new DorlenoException("Can not print !\nNo data to print.");
            }
            // Loads the first control row into the shared ControlData so its form-wide values can
            // be copied into the fields below.
            PrintData.ControlData.ReadData(PrintData.Controls.Rows[0]);
            Header = PrintData.ControlData.Header;
            RowHeight = PrintData.ControlData.RowHeight;
            Footer = PrintData.ControlData.Footer;
            LeftMargin = PrintData.ControlData.LeftMargin;
            TopMargin = PrintData.ControlData.TopMargin;
            BottomMargin = PrintData.ControlData.BottomMargin;
            DeltaX = PrintData.ControlData.DeltaX;
            DeltaY = PrintData.ControlData.DeltaY;
            MarginX = LeftMargin + DeltaX;
            MarginY = TopMargin + DeltaY;
            PrintFormHeaderStart = PrintData.ControlData.HeaderStart;
            PrintFormFooterEnd = PrintData.ControlData.FooterEnd;
            FullFirstPage = PrintData.ControlData.FullFirstPage == "Y" ? true : false; 
            // Example: PageHeight 1056, MarginY 40, Header 200, Footer 150, BottomMargin 40 gives
            // a body of 626, or 31 rows of 20.
            BodyHeight = PageHeight - (MarginY + Header + Footer + BottomMargin);          
            // Without page breaks the page grows to hold every line row, e.g. 45 rows of 20 make a
            // 900-high body and one tall page.
            if (Settings.IsPageBreak == false)
            {
                BodyHeight = PrintData.Lines.Rows.Count * RowHeight;
                PageHeight = BodyHeight + Header + Footer + MarginY + BottomMargin;
                Canvas.Height = PageSize.Height;
                 
            }
            if (BodyHeight < 0 || (PrintData.Lines.Rows.Count > 0 && BodyHeight < RowHeight))
            {
                throw new DorlenoException("Can not print !\nPage size is too small to print.");
            }
            if (!IsNoBody() && PrintData.Lines.Rows.Count > 0)
            {
                if (RowHeight == 0)
                {
                    throw new DorlenoException("Can not print !\nHeight of a row in the body is zero.");
                }
                RowsPerPage = Convert.ToInt32(Math.Floor(BodyHeight / RowHeight));
                BeginRow = 0;
                EndRow = 0;
                pageCount = 0;
                CurrentPage = 1;
                // Dry run of the pagination: each pass is one page, CurrentPage makes
                // ConfigurePage trim the header from page 2 on, and it ends once the last line
                // index is reached. Example: 100 rows, body 500, RowHeight 20,
                // PrintFormHeaderStart 60, no footer trimming: rows 0-24, 25-52, 53-80, 81-99, so
                // four pages.
                do
                {
                    ConfigurePage();
                    pageCount++;
                    BeginRow = EndRow + 1;
                    CurrentPage++;           
                }
                while (EndRow < PrintData.Lines.Rows.Count - 1);
                // Rewinds to row 0 and page 1 so rendering repeats the same split; the CurrentPage
                // setter also resets the page number fields.
                BeginRow = 0;
                EndRow = 0;
                this.StartPage = 1;
                this.EndPage = pageCount;
                this.Pages = PageCount;
                CurrentPage = this.StartPage;
                if(BuildDocumentPages)
                {
                    // Done after RowsPerPage is known and before the first page's field values are
                    // gathered; it receives the first-page row capacity, not the per-page counts.
                    PrintHelper.BuildDocumentPages(this.PrintData.Lines, this.RowsPerPage, ConfigureDocumentPages);
                }
                // Prepares document field values for page 1; RenderControls repeats this for each
                // following page.
                PrintHelper.GetDocumentFieldValues(this.PrintData, 1, RowsPerPage);
            }
            else
            {
                throw new DorlenoException("Can not print !\nNo body part or no rows to print !");
            }
            if (Copy == 1)
            {
                // Moves body tops down by Header and footer tops by Header + BodyHeight. With
                // Header 200 and BodyHeight 626, a body TOP of 5 becomes 205 and a footer TOP of
                // 10 becomes 836; AddLabel later removes BodyHeight again and adds Delta so the
                // footer follows the last row.
                foreach (DataRow C in PrintData.Controls.Rows)
                {
                
                    if ((string)C["PART"] != "H" || (string)C["TYPE"] == "W")             //Don't modify header part---TRUE if header(Watermark is inserted in Heder part.)
                    {
                        if ((string)C["PART"] == "B")
                        {
                            C["TOP"] = (double)C["TOP"] + Header;
                        }
                        if ((string)C["PART"] == "F")
                        {
                            C["TOP"] = (double)C["TOP"] + Header + BodyHeight;
                        }
                        PrintData.ControlData.ReadData(C);
                        
                    }
                }
            }
        }
        /// <summary>
        /// True when no control row has PART "B", including when there are no control rows.
        /// </summary>
        public bool IsNoBody()
        {
            bool NoBody = true;
            foreach (DataRow C in PrintData.Controls.Rows)
            {
                if ((string)C["PART"] == "B")
                {
                    NoBody = false;
                    break;
                }
            }
            return NoBody;
        }

        /// <summary>
        /// No source document; the pages exist only as what GetPage draws.
        /// </summary>
        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        /// <summary>
        /// The page count is fixed in the constructor, so it is always reported as final.
        /// </summary>
        public override bool IsPageCountValid
        {
            get { return true; }
        }

        /// <summary>
        /// The Page argument is not read: the page drawn is whatever CurrentPage and BeginRow point
        /// to, and RenderControls advances both. The same Canvas is returned each time and is
        /// cleared by the next call.
        /// </summary>
        public override DocumentPage GetPage(int Page)
        {
            GetPageFrame(Page);
            return new DocumentPage(Canvas, PageSize, new Rect(PageSize), new Rect(PageSize));
        }

        /// <summary>
        /// Clears the previous page's visuals and streams, draws the current page, then measures
        /// and arranges the canvas at page size so the visual has a layout when it is printed.
        /// </summary>
        public void GetPageFrame(int Page)
        {
            Dispose();
            RenderControls();
            Canvas.UpdateLayout();
            Canvas.Measure(new Size(PageWidth, PageHeight));
            Canvas.Arrange(new Rect(0, 0, PageWidth, PageHeight));
        }

        /// <summary>
        /// Draws one page in three passes: header controls, then the body controls for each line
        /// row with Delta moving down one RowHeight per row, then footer and TYPE "L"/"R" controls.
        /// Ends by moving CurrentPage on and fetching field values for the next page.
        /// </summary>
        public void RenderControls()//done line by line !
        {
            Delta = 0.0;           
            ConfigurePage();
            // This reduces to HeaderStart: 0 on page 1 and PrintFormHeaderStart on later pages,
            // the height cut from the top of the header.
            PageOffset = Header - (Header - HeaderStart);
            // ConfigurePage sets FooterEnd only when it shortens the footer; in all other cases
            // the full Footer height is used.
            FooterEnd = FooterEnd > 0 ? FooterEnd : Footer;
            foreach (DataRow C in PrintData.Controls.Rows)//Only those in Header part, don't specify W type 
            {
                if (((string)C["TYPE"] != "L" && (string)C["TYPE"] != "R") && (string)C["PART"] == "H")
                {
                    PrintControl(C);
                }
            }
            for (int i = BeginRow; i <= EndRow; i++)
            {
                DataRow L = PrintData.Lines.Rows[i];               
                // A line row that carries a line description or a first serial value prints only
                // those controls; the row's other body controls are left out.
                bool LD = L[PrintHelper.LineDescription] != DBNull.Value && !string.IsNullOrEmpty((string)L[PrintHelper.LineDescription]);
                bool SL = L[PrintHelper.SerialList[0]] != DBNull.Value && !string.IsNullOrEmpty((string)L[PrintHelper.SerialList[0]]);
                foreach (DataRow C in PrintData.Controls.Rows)//only those in Body part !
                {

                    if ((string)C["PART"] == "B" && (string)C["TYPE"] != "W")
                    {  
                        bool IsOtherControl = true;                      
                        if (C["NAME"] != DBNull.Value && (string)C["NAME"] == PrintHelper.LineDescription)
                        {
                            IsOtherControl = false;
                        }
                        if (C["NAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)C["NAME"]))
                        {
                            IsOtherControl = false;
                        }
                        if (C["PROPERTYNAME"] != DBNull.Value && PrintHelper.SerialList.Contains((string)C["PROPERTYNAME"]))
                        {
                            IsOtherControl = false;
                        }
                        // With description or serial text, each matching control is drawn only
                        // when its own column in the line row has a value.
                        if(LD || SL)
                        {
                            if (LD && (C["NAME"] as string) == PrintHelper.LineDescription && !string.IsNullOrEmpty((string)L[PrintHelper.LineDescription]))
                            {
                                PrintControl(C, L);
                            }
                            if (SL && PrintHelper.SerialList.Contains(C["NAME"] as string) && !string.IsNullOrEmpty(L[(string)C["NAME"]] as string))
                            {
                                PrintControl(C, L);
                            }
                            if (SL && PrintHelper.SerialList.Contains(C["PROPERTYNAME"] as string) && !string.IsNullOrEmpty(L[(string)C["PROPERTYNAME"]] as string))
                            {
                                PrintControl(C, L);
                            }
                        }
                        else if (IsOtherControl)
                        {
                            PrintControl(C, L);
                        }
                    }
                }
                // Advancing BeginRow here leaves it on the first row of the next page once the
                // loop ends, which is where the next ConfigurePage starts.
                BeginRow = BeginRow + 1;
                Delta = Delta + RowHeight;
            }
            // On a single full first page, the footer sits below a full body's worth of rows
            // instead of right under the last printed row.
            if (FullFirstPage && CurrentPage == 1 && PageCount == 1)
            {
                Delta = RowsPerPage * RowHeight;
            }
            FooterOffset = MarginY + (Header - HeaderStart) + Delta + FooterEnd;
            // Footer controls on pages other than the last print only if their top falls in
            // [FooterSegmentStart, FooterSegmentStart + FooterEnd), the band just below the rows.
            FooterSegmentStart = MarginY + (Header - HeaderStart)  + Delta;  
            FooterSegmentEnd = FooterSegmentStart + FooterEnd;              
            foreach (DataRow C in PrintData.Controls.Rows)//all those in footer part      
            {
                // TYPE "L" and "R" controls from every part are drawn in this pass, once Delta
                // holds the full height of the printed rows that AddLine and AddRectangle use for
                // their "F" points.
                if ((string)C["PART"] == "F" || (string)C["TYPE"] == "L" || (string)C["TYPE"] == "R")
                {
                    PrintControl(C);
                }                                
            }        
            // The setter also updates the page number fields before values for the page after this
            // one are gathered.
            CurrentPage++;
            PrintHelper.GetDocumentFieldValues(this.PrintData, this.CurrentPage, RowsPerPage);
        }

        /// <summary>
        /// Reads the loaded control's Pages codes: "F" prints on page 1, "L" on the last page, and
        /// "M" on pages strictly between, so "M" has no effect with fewer than three pages. On a
        /// one-page print either "F" or "L" is enough; with none of the three, the control never
        /// prints.
        /// </summary>
        public bool IsPrintable()
        {
            bool PP = false;
            if (CurrentPage == 1 && PrintData.ControlData.Pages.IndexOf("F") >= 0)
            {
                PP = true;
            }
            if (CurrentPage == Pages && PrintData.ControlData.Pages.IndexOf("L") >= 0)
            {
                PP = true;
            }
            if (Pages > 2 && CurrentPage > 1 && CurrentPage < Pages && PrintData.ControlData.Pages.IndexOf("M") >= 0)
            {
                PP = true;
            }
            return PP;
        }
        /// <summary>
        /// Draws one control row; lineRow is null in the header and footer passes and is the
        /// current line row in the body pass.
        /// </summary>
        public void PrintControl(DataRow C, DataRow lineRow = null)
        {
          
            // Every Add* method reads only the shared ControlData, so the row has to be loaded
            // here before any drawing.
            PrintData.ControlData.ReadData(C);           
            if (IsPrintable())
            {
                switch (PrintData.ControlData.Type)//help method!
                {
                    case PrintControlType.Text:
                        {
                            AddLabel(PrintData.ControlData.Text);
                            break;
                        }
                    case PrintControlType.Field:
                        {
                            string fieldValue = this.PrintData.GetPrintFieldValue(this.PrintData.ControlData, lineRow);                         
                            // Fields drawn as check boxes produce no output in this branch.
                            if (this.PrintData.ControlData.DrawCheckBox == false)
                            {
                                AddLabel(fieldValue);
                            }
                            break;
                        }
                    case PrintControlType.Line:
                        {
                            AddLine();
                            break;
                        }
                    case PrintControlType.Rectangle:
                        {
                            AddRectangle();
                            break;
                        }
                    case PrintControlType.Image:
                    case PrintControlType.Watermark:
                        // Outside the body the picture comes from the control itself; in the body
                        // it comes from the current line row.
                        if (lineRow == null)
                        {                                                  
                            bool Watermark = PrintData.ControlData.Type == PrintControlType.Watermark;
                            AddImage(Watermark , true);
                        }
                        else
                        {                            
                            if (this.PrintData.ControlData.Picture == PrintHelper.Image)//use image file name
                            {
                                string fileName = "";
                            
                                // A PICTURE value that is a URL is used as it is; otherwise the
                                // image file is looked up from the row's GOODS id.
                                if(Utility.IsUrl((string)lineRow["PICTURE"]))
                                {
                                    fileName = (string)lineRow["PICTURE"];
                                }
                                else
                                {
                                    int GD = (int)lineRow["GOODS"];
                                    fileName = ImageHelper.GetImageFile(ImageEntity.Goods, GD);
                                }
                              
                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    AddGoodsImage(fileName);
                                }
                            }
                            else//use image 
                            {                            
                                // The line row's column named by PropertyName supplies the text
                                // for a QR code or barcode; a missing column or empty value draws
                                // nothing.
                                string propertyValue = lineRow.Table.Columns.Contains(PrintData.ControlData.PropertyName) ? lineRow[PrintData.ControlData.PropertyName].ToString() : "";
                                if (!string.IsNullOrEmpty(propertyValue))
                                {
                                    this.AddGoodsImage("", propertyValue);
                                }
                            }
                        }
                        break;
                    default://not to do with
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Builds a borderless, zero-padding label with the control's font, size, colours and
        /// alignment, then places it on the canvas. Alignment values other than the three handled
        /// in each direction leave the Label's default.
        /// </summary>
        public void AddLabel(string Text)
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
            L.Content = new TextBlock
            {
                Text = Text,
                TextWrapping = PrintData.ControlData.MultiLine ? TextWrapping.Wrap : TextWrapping.NoWrap
            };
            if (PrintData.ControlData.HorizontalAlignment == HorizontalAlignment.Left)
            {
                L.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            }
            if (PrintData.ControlData.HorizontalAlignment == HorizontalAlignment.Center)
            {
                L.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            }
            if (PrintData.ControlData.HorizontalAlignment == HorizontalAlignment.Right)
            {
                L.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            }
            if (PrintData.ControlData.VerticalAlignment == VerticalAlignment.Top)
            {
                L.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
            }
            if (PrintData.ControlData.VerticalAlignment == VerticalAlignment.Center)
            {
                L.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            }
            if (PrintData.ControlData.VerticalAlignment == VerticalAlignment.Bottom)
            {
                L.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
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
            double T = MarginY + PrintData.ControlData.Top;            
            // Header and body labels are shifted up by the trimmed header height; body labels also
            // move down by Delta for the current row.
            if (PrintData.ControlData.Part != PrintPagePart.Footer)
            {
                T = T - PageOffset;
                if (PrintData.ControlData.Part == PrintPagePart.Body)
                {
                    T = T + Delta;
                }
                // Header controls that lie within the trimmed part on later pages end up above
                // MarginY and are skipped.
                if (T >= MarginY)
                {
                    Canvas.SetTop(L, T);
                    if (PrintData.ControlData.Angle > 0)
                    {
                        // Positive angles only, rotating about the label's top-left corner.
                        L.RenderTransform = new RotateTransform(PrintData.ControlData.Angle, 0, 0); 
                    }
                    Canvas.Children.Add(L);
                }
            }
            else
            {
                // TOP already includes Header + BodyHeight, so this yields MarginY + original top
                // + Header - HeaderStart + Delta, placing the footer just below the last printed
                // row.
                T = T - PageOffset - BodyHeight + Delta;
                if (Printable(T))
                {                   
                    Canvas.SetTop(L, T);
                    if (PrintData.ControlData.Angle > 0)
                    {
                        L.RenderTransform = new RotateTransform(PrintData.ControlData.Angle, 0, 0);
                    }
                    Canvas.Children.Add(L);                   
                }
            }
        }
        /// <summary>
        /// On the last page every footer position prints; on other pages only positions inside the
        /// shortened footer band do.
        /// </summary>
        private bool Printable(double Top)
        {
            bool P = false;
            if (CurrentPage == PageCount)
            {
                P = true;
            }
            else if (Top >= FooterSegmentStart && Top < FooterSegmentEnd)
            {
                P = true;
            }
            return P;
        }
        /// <summary>
        /// Endpoints marked "H" are measured from the page top; other endpoints are measured from
        /// below the printed rows using the field Delta, not the parameter. Both ends must pass
        /// their visibility test. Example: MarginY 40, Header 200, Delta 300, FYA 5, PageOffset 0
        /// gives Y1 = 545.
        /// </summary>
        public void AddLine(double Delta = 0.0)
        {
            Line L = new Line();
            L.Stroke = PrintData.ControlData.Foreground;
            L.StrokeThickness = PrintData.ControlData.Thickness;
            if (PrintData.ControlData.StartPoint == "H")
            {
                L.X1 = MarginX + PrintData.ControlData.HXA;
                L.Y1 = MarginY + PrintData.ControlData.HYA;
                L.Y1 = L.Y1 - PageOffset;
            }
            else
            {
                L.X1 = MarginX + PrintData.ControlData.FXA;
                L.Y1 = MarginY + (Header) + this.Delta + PrintData.ControlData.FYA;
                L.Y1 = L.Y1 - PageOffset;
            }
            if (PrintData.ControlData.EndPoint == "H")
            {
                L.X2 = MarginX + PrintData.ControlData.HXB;
                L.Y2 = MarginY + PrintData.ControlData.HYB;
                L.Y2 = L.Y2 - PageOffset;
            }
            else
            {
                L.X2 = MarginX + PrintData.ControlData.FXB;
                L.Y2 = MarginY + (Header) + this.Delta + PrintData.ControlData.FYB;
                L.Y2 = L.Y2 - PageOffset;
            }
            bool P = false;
            if (PrintData.ControlData.StartPoint == "H")
            {
                P = L.Y1 >= MarginY;
            }
            else
            {
                P = Printable(L.Y1);
            }
            if (P)
            {
                if (PrintData.ControlData.EndPoint == "H")
                {
                    P = L.Y2 >= MarginY;
                }
                else
                {
                    P = Printable(L.Y2);
                }
            }
            if (P)
            {
                Canvas.Children.Add(L);
            }
        }
        /// <summary>
        /// A rectangle with both corners "H" uses header coordinates only. One from "H" to another
        /// end point reaches down to below the printed rows, and one starting elsewhere lies
        /// entirely below them.
        /// </summary>
        public void AddRectangle(double Delta = 0.0)
        {
            Rectangle R = new Rectangle();
            R.Stroke = PrintData.ControlData.Foreground;
            R.StrokeThickness = PrintData.ControlData.Thickness;
            R.Fill = Brushes.Transparent;
            double Left = 0.0, Top = 0.0, Width = 0, Height = 0.0;
            if (PrintData.ControlData.StartPoint == "H")
            {
                Left = MarginX + PrintData.ControlData.HXA;
                Top = MarginY + PrintData.ControlData.HYA;
                if (PrintData.ControlData.EndPoint == "H")
                {
                    Width = PrintData.ControlData.HXB - PrintData.ControlData.HXA;
                    Height = PrintData.ControlData.HYB - PrintData.ControlData.HYA;
                }
                else
                {
                    Width = PrintData.ControlData.FXB - PrintData.ControlData.HXA;
                    // Example: Header 200, HYA 80, Delta 300, FYB 10 give a height of 430, so the
                    // bottom edge lands where AddLine would put that end point.
                    Height = (Header) - PrintData.ControlData.HYA + this.Delta + PrintData.ControlData.FYB;
                }
                Top = Top - PageOffset;
            }
            else
            {
                Left = MarginX + PrintData.ControlData.FXA;
                Top = MarginY + (Header) + this.Delta + PrintData.ControlData.FYA;
                Top = Top - PageOffset;
                Width = PrintData.ControlData.FXB - PrintData.ControlData.FXA;
                Height = PrintData.ControlData.FYB - PrintData.ControlData.FYA;
            }
            R.Width = Width;
            R.Height = Height;
            // Only rectangles that do not start at "H" are tested with Printable; the rest are
            // always added.
            bool P = true;
            if (PrintData.ControlData.StartPoint == "F")
            {
                P = Printable(Top);
            }
            if (P)
            {
                Canvas.SetLeft(R, Left);
                Canvas.SetTop(R, Top);
                Canvas.Children.Add(R);
            }
        }
        /// <summary>
        /// Draws a picture control from the header or footer pass: a check box icon, a URL or
        /// data-path image, or a QR code or barcode of a field value. The result is fitted into the
        /// control box, or into the whole page inside the margins for a watermark. PrintControl
        /// always passes IsChecked as true.
        /// </summary>
        public void AddImage(bool Watermark = false, bool IsChecked = true)
        {
            if (!string.IsNullOrEmpty(PrintData.ControlData.Picture) || this.PrintData.ControlData.DrawCheckBox == true)
            {
                bool Flag = false;
                Image I = new Image();
                if (this.PrintData.ControlData.DrawCheckBox)
                {                   
                    I.Source = IconBox.GetCheckIcon(IsChecked);
                    I.Width = PrintData.ControlData.Width;
                    I.Height = PrintData.ControlData.Height;
                    Canvas.SetLeft(I, MarginX + PrintData.ControlData.Left);
                    // Footer icons are lifted by BodyHeight plus the header trim to undo the
                    // constructor's shift; other icons use their top plus Delta as they are.
                    Canvas.SetTop(I, MarginY + PrintData.ControlData.Top + Delta - (PrintData.ControlData.Part == PrintPagePart.Footer ? BodyHeight + PageOffset : 0.0));
                    Flag = true;
                }
                else
                {
                    BitmapImage B = null;
                    if (PrintData.ControlData.Picture != PrintHelper.QRCode && PrintData.ControlData.Picture != PrintHelper.Barcode)//use image file name
                    {
                        if (Utility.IsUrl(PrintData.ControlData.Picture))
                        {
                            B = Utility.GetImage(PrintData.ControlData.Picture);
                        }
                        else
                        {
                            // Local pictures are looked up by lower-cased name under the data
                            // path; a missing file triggers a download before the bitmap is loaded
                            // from that path.
                            string FullPath = Settings.Global.DataPath + "\\" + PrintData.ControlData.Picture.ToLower();
                            if (!File.Exists(FullPath))
                            {
                                ImageData.DownloadImage(PrintData.ControlData.Picture);//download image if file not exists !
                            }
                            B = new BitmapImage();
                            B.BeginInit();
                            B.UriSource = new Uri(FullPath, System.UriKind.RelativeOrAbsolute);
                            B.EndInit();
                        }
                    }
                    else
                    {
                        MemoryStream MS = null;
                        if (PrintData.ControlData.Picture == PrintHelper.QRCode)
                        {
                            MS = QRCodeHelper.GetQRCodeImage(PrintData.GetPrintFieldValue(PrintData.ControlData.PropertyName));
                        }
                        else
                        {
                            MS = BarcodeHelper.GetBarcodeImage(PrintData.GetPrintFieldValue(PrintData.ControlData.PropertyName),
                                PrintData.ControlData.Width, PrintData.ControlData.Height);
                        }
                        if (MS != null)
                        {
                            // The stream must stay open while the bitmap may still read it, so it
                            // is kept for DisposeStreams.
                            Streams.Add(MS);
                            B = new BitmapImage();                       
                            B.BeginInit();
                            B.StreamSource = MS;
                            B.EndInit();                           
                        }
                    }
                    if (B != null)
                    {
                        I.Source = B;                       
                        double Y = MarginY + PrintData.ControlData.Top - PageOffset;
                        if (PrintData.ControlData.Part == PrintPagePart.Footer)//These may be a single or more pages
                        {
                            // Footer images follow the last printed row, in the same way as footer
                            // labels.
                            Y = Y - BodyHeight + Delta;
                        }
                        Rect TargetRect = new Rect(MarginX + PrintData.ControlData.Left, Y, PrintData.ControlData.Width, PrintData.ControlData.Height);
                        if (Watermark)
                        {
                            TargetRect = new Rect(MarginX, MarginY, PageSize.Width - 2 * MarginX, PageSize.Height - 2 * MarginY);
                        }
                        Rect ImageRect = GetImageRect(B, TargetRect);
                        I.Width = ImageRect.Width;
                        I.Height = ImageRect.Height;
                        // Header images are dropped when their fitted top is above MarginY; other
                        // images must pass the footer band test in Printable.
                        if (PrintData.ControlData.Part == PrintPagePart.Header)//These may be a single or more pages
                        {
                            if (ImageRect.Y >= MarginY)
                            {
                                Canvas.SetLeft(I, ImageRect.X);
                                Canvas.SetTop(I, ImageRect.Y);
                                Flag = true;
                            }
                        }
                        else if (Printable(ImageRect.Y))
                        {
                            Canvas.SetLeft(I, ImageRect.X);
                            Canvas.SetTop(I, ImageRect.Y);
                            Flag = true;
                        }
                    }
                }
                if (Flag)
                {
                    I.Opacity = PrintData.ControlData.Opacity;
                    if (PrintData.ControlData.Angle > 0)
                    {
                        I.RenderTransform = new RotateTransform(PrintData.ControlData.Angle, 0, 0);
                    }
                    Canvas.Children.Add(I);
                }
            }
        }
        /// <summary>
        /// Draws a body row image from a file name or URL, or a QR code or barcode of the given
        /// text, at the current row's position. A local file that does not exist draws nothing.
        /// Text is encoded as a QR code only when the control's Picture is the QR code value,
        /// otherwise as a barcode; if both arguments are given, the text image replaces the file
        /// image.
        /// </summary>
        public void AddGoodsImage(String FileName = "", String QBText = "")
        { 
            bool Flag = false;
            Image I = new Image();
            BitmapImage B = null;
            if (!string.IsNullOrEmpty(FileName))
            {
                if (Utility.IsUrl(FileName))
                {
                    B = Utility.GetImage(FileName);
                }
                else if (File.Exists(FileName))
                {
                    B = new BitmapImage();
                    B.BeginInit();
                    B.UriSource = new Uri(FileName, System.UriKind.RelativeOrAbsolute);
                    B.EndInit();
                }
            }
            if (!string.IsNullOrEmpty(QBText))
            {
                MemoryStream MS = null;
                if (PrintData.ControlData.Picture == PrintHelper.QRCode)
                {
                    MS = QRCodeHelper.GetQRCodeImage(QBText);
                }
                else
                {
                    MS = BarcodeHelper.GetBarcodeImage(QBText, PrintData.ControlData.Width, PrintData.ControlData.Height);
                }
                if (MS != null)
                {
                    Streams.Add(MS);
                    B = new BitmapImage();                  
                    B.BeginInit();
                    B.StreamSource = MS;
                    B.EndInit();                   
                }
            }           
            if (B != null)
            {
                I.Source = B;               
                // Uses the row offset Delta with no visibility test, since body rows always lie
                // within the page.
                double Y = MarginY + PrintData.ControlData.Top + Delta - PageOffset;
                Rect TargetRect = new Rect(MarginX + PrintData.ControlData.Left, Y, PrintData.ControlData.Width, PrintData.ControlData.Height);
                Rect ImageRect = GetImageRect(B, TargetRect);
                I.Width = ImageRect.Width;
                I.Height = ImageRect.Height;
                Canvas.SetLeft(I, ImageRect.X);
                Canvas.SetTop(I, ImageRect.Y);             
                Flag = true;
            }                              
            if (Flag)
            {
                I.Opacity = PrintData.ControlData.Opacity;
                if (PrintData.ControlData.Angle > 0)
                {
                    I.RenderTransform = new RotateTransform(PrintData.ControlData.Angle, 0, 0);
                }
                Canvas.Children.Add(I);
            }
        }
        /// <summary>
        /// Fits the image into the box keeping its aspect ratio and centres it on the short axis.
        /// Example: a 200x100 image in a 100x100 box has ratio 2 &gt; 1, so height = 100/200*100 =
        /// 50 and Y moves down 25.
        /// </summary>
        public Rect GetImageRect(System.Windows.Media.ImageSource imageSource, Rect SourceRect)
        {
            double imageWidth = imageSource.Width / imageSource.Height;
            double sourceWidth = SourceRect.Width / SourceRect.Height;
            Rect DestRect = new Rect(SourceRect.X, SourceRect.Y, SourceRect.Width, SourceRect.Height);
            if (imageWidth > sourceWidth)
            {
                DestRect.Height = (SourceRect.Width / imageSource.Width) * imageSource.Height;
                DestRect.Y = SourceRect.Y + ((SourceRect.Height - DestRect.Height) / 2);
            }
            else
            {
                DestRect.Width = (SourceRect.Height / imageSource.Height) * imageSource.Width;
                DestRect.X = SourceRect.X + ((SourceRect.Width - DestRect.Width) / 2);
            }
            return DestRect;
        }
        /// <summary>
        /// Writes every page to the XPS file in the data path, replacing any existing one, and
        /// optionally reopens it read-only in a modal preview window. Errors are shown to the user
        /// and not rethrown.
        /// </summary>
        public void PrintXPS(bool Preview = false, System.Windows.Window window = null)
        {
            XpsDocument XD = null;
            Printer.CheckDataPath();
            string file = Settings.Global.DataPath + "\\" + Printer.XPSFileName;
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                XD = new XpsDocument(file, FileAccess.ReadWrite);
                // The writer pulls pages through GetPage, which renders them in sequence from the
                // state the constructor left.
                XpsDocument.CreateXpsDocumentWriter(XD).Write(this);
                XD.Close();
                XD = null;
                if (Preview)//preview before actual print
                {
                    XD = new XpsDocument(file, FileAccess.Read);
                    FixedDocumentSequence FDS = XD.GetFixedDocumentSequence();
                    PrintPreview PrintPreviewForm = new PrintPreview();
                    PrintPreviewForm.Document = FDS;
                    if (window != null)
                    {
                        PrintPreviewForm.Owner = window;
                    }
                    PrintPreviewForm.ShowDialog();
                    XD.Close();
                    XD = null;
                }
                return;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Print");
                return;
            }
            finally
            {
                // Closes the document if an exception left it open.
                if (XD != null)
                {
                    XD.Close();
                    XD = null;
                }
            }
        }


        /// <summary>
        /// Constructor errors such as a page too small are thrown from here, since only PrintXPS
        /// catches and shows exceptions.
        /// </summary>
        public static void Preview(PrintData printData, System.Windows.Window window = null, System.Windows.Controls.PrintDialog printDialog = null,
            bool buildDocumentPages = false, ConfigureDocumentPages configureDocumentPages = null)
        {
            System.Windows.Controls.PrintDialog printdialog = printDialog != null ? printDialog : new System.Windows.Controls.PrintDialog();
            Printer.ReadPageSetup(printdialog, "XPS");
            using (GraphicalPrintingEx GP = new GraphicalPrintingEx(printdialog, printData, 1, buildDocumentPages, configureDocumentPages))
            {
                GP.PrintXPS(true, window);
            }
        }

        /// <summary>
        /// Sends the pages to the dialog's selected printer after applying the "PDF" page setup;
        /// the paginator is disposed once printing returns.
        /// </summary>
        public static void PrintToPDF(PrintData printData,  string Caption, System.Windows.Controls.PrintDialog printDialog = null,
            bool buildDocumentPages = false, ConfigureDocumentPages configureDocumentPages = null)
        {
            System.Windows.Controls.PrintDialog printdialog = printDialog != null ? printDialog : new System.Windows.Controls.PrintDialog();
            Printer.ReadPageSetup(printdialog, "PDF");
            using (GraphicalPrintingEx GP = new GraphicalPrintingEx(printdialog, printData, 1, buildDocumentPages, configureDocumentPages))
            {
                printdialog.PrintDocument(GP, Caption);
            }
        }
        /// <summary>
        /// Called at the start of each page as well as at the end, so it only clears drawn content
        /// and streams and keeps the paginator usable.
        /// </summary>
        public void Dispose()
        {
            Canvas.Children.Clear();
            DisposeStreams();
        }
        /// <summary>
        /// Closes every stream kept for generated images and empties the list, so each page starts
        /// with none.
        /// </summary>
        public void DisposeStreams()
        {
            if (Streams != null)
            {
                foreach (MemoryStream MS in Streams)
                {
                    MS.Close();
                    MS.Dispose();
                }
                Streams.Clear();
            }
        }
    }
}
