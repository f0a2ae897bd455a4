/*
 * Lays out a DataTable as fixed-width text lines and paginates them for WPF printing.
 * TablePrinting holds the rows, the PrintColumn list and the caption strings. It builds header and
 * row strings in which every column is padded or cut to its width, with one space between columns.
 * TablePrinter, a DocumentPaginator, measures font line heights to decide how many rows fit on a
 * page. For each requested page it draws the captions, rules, header, that page's slice of rows
 * and a footer as text onto a DrawingVisual.
 */
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Dorleno
{
    public class TablePrinting
    {
        /// <summary>
        /// Each element must be a PrintColumn, because the loops cast every item to it and any
        /// other object throws InvalidCastException.
        /// </summary>
        public List<object> Columns;
        public DataTable T;
        public string CaptionString;
        public string SubCaptionString;
        public string TimeString;
        
        public TablePrinting(List<object> cols, DataTable t, string caption, string subCaption, string time)
        {
            Columns = cols;
            T = t;
            CaptionString = caption;
            SubCaptionString = subCaption;
            TimeString = time;
        }
        /// <summary>
        /// Counts characters, not pixels: the widths of all columns plus one for each gap between
        /// neighbours, so widths 10, 8 and 5 give 25. GetPage uses this count as the length of the
        /// dashed rules around the header and rows.
        /// </summary>
        public static int GetLineWidth(List<object> Columns)
        {
            int totalWidth = 0;
            foreach (PrintColumn Column in Columns)
            {
                if (totalWidth > 0)
                {
                    totalWidth++; // add one extra for gap between columns
                }
                totalWidth += Column.Width;
            }
            return totalWidth;
        }

        public int GetLineWidth()
        {
            return GetLineWidth(Columns);
        }
        /// <summary>
        /// Numeric columns are right-aligned and all others left-aligned, each padded or cut to
        /// exactly Width characters. A header at or above the width is cut; with a width of 5, a
        /// numeric "Quantity" keeps "ntity" and a text one keeps "Quant".
        /// </summary>
        public static string GetHeaderString(List<object> Columns)
        {
            bool first = true;
            System.Text.StringBuilder strb = new System.Text.StringBuilder();
            foreach (PrintColumn Column in Columns)
            {
                string tmpStr = Column.Header.Trim();
                if (tmpStr.Length < Column.Width)
                {
                    if (Column.Column.DataType == DGridDataType.Integer || Column.Column.DataType == DGridDataType.Decimal)
                    {
                        tmpStr = tmpStr.PadLeft(Column.Width, ' ');

                    }
                    else
                    {
                        tmpStr = tmpStr.PadRight(Column.Width, ' ');
                    }
                }
                else
                {
                    // trauncate
                    if (Column.Column.DataType == DGridDataType.Integer || Column.Column.DataType == DGridDataType.Decimal)
                    {
                        // A numeric header that is too long keeps its rightmost characters,
                        // so the visible ends stay right-aligned.
                        tmpStr = tmpStr.Substring(tmpStr.Length - Column.Width, Column.Width);
                    }
                    else
                    {
                        tmpStr = tmpStr.Substring(0, Column.Width);
                    }
                }
                // One space goes before every column except the first, matching the gaps counted
                // by GetLineWidth.
                strb.Append((first ? "" : " ") + tmpStr);
                first = false;
            }
            return strb.ToString();
        }
        public string GetHeaderString()
        {
            return GetHeaderString(Columns);
        }
        
        /// <summary>
        /// Builds the line for zero-based row i. DBNull values, and column types other than String,
        /// Integer, Decimal and DateTime, print as blanks padded to Width. Decimal and DateTime
        /// values use the column's FormatString. Alignment follows GetHeaderString, but overflow
        /// differs for numbers: 12345 in a width of 4 prints as "####", while a value exactly Width
        /// long is kept.
        /// </summary>
        public static string GetRowString(List<object> Columns, DataTable T, int i)
        {
            bool first = true;
            System.Text.StringBuilder strb = new System.Text.StringBuilder();
            DataRow row = T.Rows[i];
            foreach (PrintColumn Column in Columns)
            {
                string tmpStr = "";
                if (row[Column.Column.FieldName] != DBNull.Value)
                {
                    switch (Column.Column.DataType)
                    {
                        case DGridDataType.String:
                            tmpStr = (string)row[Column.Column.FieldName];
                            break;
                        case DGridDataType.Integer:
                            tmpStr = row[Column.Column.FieldName].ToString();
                            break;
                        case DGridDataType.Decimal:
                            tmpStr = ((decimal)row[Column.Column.FieldName]).ToString(Column.Column.FormatString);
                            break;
                        case DGridDataType.DateTime:
                            tmpStr = ((DateTime)row[Column.Column.FieldName]).ToString(Column.Column.FormatString);
                            break;
                        default:
                            break;
                    }
                }
                if (tmpStr.Length < Column.Width)
                {
                    if (Column.Column.DataType == DGridDataType.Integer || Column.Column.DataType == DGridDataType.Decimal)
                    {
                        tmpStr = tmpStr.PadLeft(Column.Width, ' ');
                    }
                    else
                    {
                        tmpStr = tmpStr.PadRight(Column.Width, ' ');
                    }
                }
                else
                {
                    // trauncate
                    if (Column.Column.DataType == DGridDataType.Integer || Column.Column.DataType == DGridDataType.Decimal)
                    {
                        // Numeric values that are too long print as a run of '#' filling the
                        // column, so no digits are shown that would misstate the value.
                        if (tmpStr.Length > Column.Width) tmpStr = new string('#', Column.Width);
                    }
                    else
                    {
                        tmpStr = tmpStr.Substring(0, Column.Width);
                    }
                }
                strb.Append((first ? "" : " ") + tmpStr);
                first = false;
            }
            return strb.ToString();
        }
        public string GetRowString(int i)
        {
            return GetRowString(Columns, T, i);
        }
    }

    /// <summary>
    /// Pairs a grid column with a print width in characters, 10 unless set. Header and ID read
    /// through to the wrapped DGridColumn.
    /// </summary>
    public class PrintColumn
    {
        public DGridColumn Column;
        public int Width { get; set; } = 10;
        public string Header
        {
            get
            {
                return Column.Header;
            }
        }
        public string ID
        {
            get
            {
                return Column.ColumnID;
            }
        }

        public PrintColumn(DGridColumn column)
        {
            Column = column;
        }
    }

    /// <summary>
    /// Page geometry is in WPF device-independent units. Pagination runs once, in the constructor,
    /// so PageCount and RowsPerPage do not follow later changes to PageSize, font sizes or Margin
    /// unless PaginateData is called again.
    /// </summary>
    public class TablePrinter : DocumentPaginator
    {
        /// <summary>
        /// Alignment is done by padding with spaces, so columns line up on paper only if this font
        /// gives every character the same advance width.
        /// </summary>
        public string FontName = Settings.FixedFont;
        public double Margin;
        public double HeaderFontSize = (double)Settings.CaptionFontSize;
        public double BodyFontSize = (double)Settings.BodyFontSize;
        public SolidColorBrush Brush = Brushes.Black;
        public TablePrinting T;
        public int RowsPerPage;
        private Size pageSize;
        private int pageCount;
               
        public override Size PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                pageSize = value;
            }
        }
        public override int PageCount
        {
            get
            {
                return pageCount;
            }
        }

        public TablePrinter(TablePrinting t, Size pageSize)
        {
            T = t;
            // Scales Settings.PageMargin by 96, the number of device-independent units per inch.
            // It has to be set before PaginateData, which subtracts it.
            Margin = 96 * (double)Settings.PageMargin;
            PageSize = pageSize;
            PaginateData();
        }
        /// <summary>
        /// The available height is the page height minus top and bottom margins and one bold
        /// caption line at HeaderFontSize. Dividing that by one body line height and dropping the
        /// fraction gives a line count, and seven more lines are then taken off. A page 1056 units
        /// high with a 48 margin leaves 960, and a 20-unit caption line leaves 940. With 15-unit
        /// body lines that gives 62, then 55 rows per page, so 120 rows make 3 pages and an empty
        /// table makes 0.
        /// </summary>
        public void PaginateData()
        {
            // calculate rowsperpage;
            double heightUsed = PageSize.Height - (Margin * 2);
            FormattedText ft = GetFormattedText("A", HeaderFontSize, true);
            heightUsed -= ft.Height; // caption
            ft = GetFormattedText("A");
            RowsPerPage = (int)(heightUsed / ft.Height);
            RowsPerPage -= 7;

            pageCount = (int)Math.Ceiling(T.T.Rows.Count / (double)RowsPerPage);
        }

        private FormattedText GetFormattedText(string text)
        {
            return GetFormattedText(text, BodyFontSize);
        }
        #region-----------------Formatting------------------


        /// <summary>
        /// Bold means ExtraBold here. Text is always measured and drawn with the en-US culture,
        /// left to right, at a pixels-per-dip value of 1.0, so the line heights PaginateData
        /// measures are the ones GetPage draws with.
        /// </summary>
        public FormattedText
            GetFormattedText(string Text, double fontsize,
                              bool IsBold = false, bool IsItalic = false)
        {
            //translate the logical font weight selections into real font weights   
            FontWeight weightToUse = FontWeights.Normal;

            if (IsBold) weightToUse = FontWeights.ExtraBold;

            FontStyle styleToUse = FontStyles.Normal;

            if (IsItalic) styleToUse = FontStyles.Italic;

            Typeface fontToUse = new Typeface(new FontFamily(FontName),
                styleToUse, weightToUse, FontStretches.Normal);

            // make the formatted text object
            return new FormattedText(
                             Text,
                             CultureInfo.GetCultureInfo("en-us"),
                             System.Windows.FlowDirection.LeftToRight,
                             fontToUse,
                             fontsize,
                             Brush,
                             1.0);
        }
        #endregion

        #region --------------DocumentPaginator Interface--------------
        /// <summary>
        /// Pagination is finished in the constructor, so the count is final from the start.
        /// </summary>
        public override bool IsPageCountValid
        {
            get
            {
                return true;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get
            {
                // No source document is exposed; Source is always null.
                return null;
            }
        }
        /// <summary>
        /// PageNumber is zero-based. Every page repeats the same head: Settings.Name, the bold
        /// caption, the sub-caption, and the column header between two dashed rules. Up to
        /// RowsPerPage rows follow, starting at PageNumber * RowsPerPage; with 55 rows per page,
        /// index 2 shows rows 110 to 164. A closing rule and a footer with the one-based page
        /// number and TimeString end the page.
        /// </summary>
        public override DocumentPage GetPage(int PageNumber)
        {
            // make the page visual using DrawingVisual
            DrawingVisual dv = new DrawingVisual();

            // render the data onto the page
            using (DrawingContext dc = dv.RenderOpen())
            {
                #region ----------------Rendering-----------------
                Point p = new Point(Margin, Margin);

                FormattedText ft = GetFormattedText(Settings.Name);
                dc.DrawText(ft, p);
                p.Y += ft.Height;

                // print caption
                ft = GetFormattedText(T.CaptionString, HeaderFontSize, true);
                dc.DrawText(ft, p);
                p.Y += ft.Height;

                // print sub-caption   
                ft = GetFormattedText(T.SubCaptionString);
                dc.DrawText(ft, p);
                p.Y += ft.Height;

                // print -- 
                ft = GetFormattedText(new string('-', T.GetLineWidth()));
                dc.DrawText(ft, p);
                p.Y += ft.Height;

                ft = GetFormattedText(T.GetHeaderString());
                dc.DrawText(ft, p);
                p.Y += ft.Height;

                ft = GetFormattedText(new string('-', T.GetLineWidth()));
                dc.DrawText(ft, p);
                p.Y += ft.Height;

                // main body
                int startIndex = PageNumber * RowsPerPage;
                int targetIndex = startIndex + RowsPerPage;
                for (int Row = startIndex; Row < targetIndex; Row++)
                {
                    // Ends the loop once the table runs out, so the last page can be shorter than
                    // the others.
                    if (Row > T.T.Rows.Count - 1)
                    {
                        break;
                    }
                    ft = GetFormattedText(T.GetRowString(Row));
                    dc.DrawText(ft, p);
                    p.Y += ft.Height;
                }
                // print ending --------------- 
                ft = GetFormattedText(new string('-', T.GetLineWidth()));
                dc.DrawText(ft, p);
                p.Y += ft.Height;
                
                // page number
                ft = GetFormattedText("Page Number : " + (PageNumber + 1).ToString() + "  [ " + T.TimeString + " ]", 10);
                dc.DrawText(ft, p);
                #endregion
            }
            // The full page size serves as the visual's size, bleed box and content box.
            return new DocumentPage(dv, pageSize, new Rect(pageSize), new Rect(pageSize));
        }
        #endregion
    }
}
