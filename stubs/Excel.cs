// Stand-in for Microsoft.Office.Interop.Excel: the interop drives Excel itself, a host program that is not served
// as a package. It holds only the types and members that the grid export (ExportTable) calls, and hands the
// workbook to NPOI: values, merged title rows, fonts, alignment, number formats, borders, fills and column widths
// are kept per cell and written by SaveAs as a binary .XLS file. Showing the workbook (Visible = true) saves it to
// a temporary .XLS and opens that with the program the shell has for it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Workbooks Workbooks { get; }
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        void Quit();
    }

    public class ApplicationClass : _Application
    {
        private bool visible;
        public Workbooks Workbooks { get; } = new();
        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                if (value)
                    foreach (var Book in Workbooks.Books)
                    {
                        string F = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".XLS");
                        Book.Write(F);
                        Process.Start(new ProcessStartInfo(F) { UseShellExecute = true });
                    }
            }
        }
        /// <summary>
        /// DisplayAlerts is only stored here and changes nothing, whereas in Excel false suppresses
        /// its prompts and messages.
        /// </summary>
        public bool DisplayAlerts { get; set; } = true;
        /// <summary>
        /// Quit does nothing in this stub, unlike Excel, where it closes the application.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Books = new();
        /// <summary>
        /// Template is ignored here, whereas in Excel it names the file or kind of workbook to
        /// start from.
        /// </summary>
        public Workbook Add(object Template)
        {
            var Book = new Workbook();
            Books.Add(Book);
            return Book;
        }
    }

    public class Workbook
    {
        public Sheets Worksheets { get; } = new();
        // Only the binary workbook format (xlExcel8) is asked for.
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local) => Write((string)Filename);
        /// <summary>
        /// Close does nothing here, unlike Excel, which closes the workbook; the book stays in
        /// Books, so setting Visible later still writes and opens it.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook) { }

        internal void Write(string FileName)
        {
            var Book = new HSSFWorkbook();
            for (int i = 0; i < Worksheets.List.Count; i++)
                Worksheets.List[i].WriteTo(Book, "Sheet" + (i + 1));
            using var Stream = File.Create(FileName);
            Book.Write(Stream);
        }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> List = new() { new Worksheet() };
        /// <summary>
        /// Only numeric indexes work here; Excel also takes a sheet name, which makes
        /// Convert.ToInt32 throw in this stub.
        /// </summary>
        public object this[object Index] => List[Convert.ToInt32(Index) - 1];
    }

    /// <summary>A cell's value and look, as the export sets them.</summary>
    internal class CellData
    {
        public object Value;
        public string FontName, NumberFormat;
        public double? FontSize;
        public bool Bold;
        public int? FontColor, Fill;
        public XlHAlign? Align;
        public XlBorderWeight? Top, Bottom;
    }

    public class Worksheet
    {
        internal readonly Dictionary<(int Row, int Col), CellData> Data = new();
        internal readonly List<(int Row1, int Col1, int Row2, int Col2)> Merged = new();
        internal readonly Dictionary<int, double> Widths = new();

        public Range Cells => new(this, 1, 1, int.MaxValue, int.MaxValue);

        /// <summary>A range between two cells in A1 form, e.g. get_Range("A1", "D1").</summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            var (R1, C1) = Address((string)Cell1);
            var (R2, C2) = Address((string)(Cell2 ?? Cell1));
            return new Range(this, Math.Min(R1, R2), Math.Min(C1, C2), Math.Max(R1, R2), Math.Max(C1, C2));
        }

        private static (int Row, int Col) Address(string A1)
        {
            int Col = 0, i = 0;
            for (; i < A1.Length && char.IsLetter(A1[i]); i++)
                Col = Col * 26 + char.ToUpperInvariant(A1[i]) - 'A' + 1;
            return (int.Parse(A1.Substring(i), CultureInfo.InvariantCulture), Col);
        }

        internal CellData Cell(int Row, int Col)
        {
            if (!Data.TryGetValue((Row, Col), out var D))
                Data[(Row, Col)] = D = new CellData();
            return D;
        }

        /// <summary>A cell that a merged area covers, other than its top left one, holds no value.</summary>
        internal bool Covered(int Row, int Col) => Merged.Any(M => Row >= M.Row1 && Row <= M.Row2 && Col >= M.Col1 && Col <= M.Col2
            && (Row != M.Row1 || Col != M.Col1));

        internal void WriteTo(HSSFWorkbook Book, string Name)
        {
            ISheet Sheet = Book.CreateSheet(Name);
            var Styles = new Dictionary<string, ICellStyle>();
            foreach (var ((R, C), D) in Data)
            {
                IRow Row = Sheet.GetRow(R - 1) ?? Sheet.CreateRow(R - 1);
                ICell Cell = Row.CreateCell(C - 1);
                // Text is read as Excel reads what is typed: numbers and year/month/day dates become values.
                bool IsDate = false;
                if (D.Value is string S)
                {
                    if (double.TryParse(S, NumberStyles.Float, CultureInfo.CurrentCulture, out double N))
                        Cell.SetCellValue(N);
                    else if (DateTime.TryParseExact(S, "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime T))
                    {
                        Cell.SetCellValue(T);
                        IsDate = true;
                    }
                    else
                        Cell.SetCellValue(S);
                }
                else if (D.Value != null)
                    Cell.SetCellValue(Convert.ToDouble(D.Value, CultureInfo.InvariantCulture));
                string Format = D.NumberFormat ?? (IsDate ? "yyyy/mm/dd" : null);
                string Key = string.Join("|", D.FontName, D.FontSize, D.Bold, D.FontColor, D.Fill, D.Align, Format, D.Top, D.Bottom);
                if (!Styles.TryGetValue(Key, out var Style))
                    Styles[Key] = Style = NewStyle(Book, D, Format);
                Cell.CellStyle = Style;
            }
            foreach (var M in Merged)
                Sheet.AddMergedRegion(new CellRangeAddress(M.Row1 - 1, M.Row2 - 1, M.Col1 - 1, M.Col2 - 1));
            foreach (var (C, W) in Widths)
                Sheet.SetColumnWidth(C - 1, (int)Math.Min(255, Math.Ceiling(W)) * 256);
        }

        private static ICellStyle NewStyle(HSSFWorkbook Book, CellData D, string Format)
        {
            ICellStyle Style = Book.CreateCellStyle();
            IFont Font = Book.CreateFont();
            if (D.FontName != null)
                Font.FontName = D.FontName;
            if (D.FontSize != null)
                Font.FontHeightInPoints = D.FontSize.Value;
            Font.IsBold = D.Bold;
            if (D.FontColor != null)
                Font.Color = Palette(Book, D.FontColor.Value);
            Style.SetFont(Font);
            if (D.Align != null)
                Style.Alignment = D.Align switch
                {
                    XlHAlign.xlHAlignCenter => NPOI.SS.UserModel.HorizontalAlignment.Center,
                    XlHAlign.xlHAlignRight => NPOI.SS.UserModel.HorizontalAlignment.Right,
                    _ => NPOI.SS.UserModel.HorizontalAlignment.Left
                };
            if (Format != null)
                Style.DataFormat = Book.CreateDataFormat().GetFormat(Format);
            if (D.Top != null)
                Style.BorderTop = D.Top == XlBorderWeight.xlMedium ? BorderStyle.Medium : BorderStyle.Thin;
            if (D.Bottom != null)
                Style.BorderBottom = D.Bottom == XlBorderWeight.xlMedium ? BorderStyle.Medium : BorderStyle.Thin;
            if (D.Fill != null)
            {
                Style.FillForegroundColor = Palette(Book, D.Fill.Value);
                Style.FillPattern = FillPattern.SolidForeground;
            }
            return Style;
        }

        // The binary format holds colours in a fixed palette: an OLE colour (0xBBGGRR) takes the nearest one.
        private static short Palette(HSSFWorkbook Book, int Ole) =>
            Book.GetCustomPalette().FindSimilarColor((byte)(Ole & 255), (byte)(Ole >> 8 & 255), (byte)(Ole >> 16 & 255)).Indexed;
    }

    public class Range
    {
        internal readonly Worksheet Sheet;
        internal readonly int Row1, Col1, Row2, Col2;

        internal Range(Worksheet Sheet, int Row1, int Col1, int Row2, int Col2)
        {
            this.Sheet = Sheet;
            this.Row1 = Row1;
            this.Col1 = Col1;
            this.Row2 = Row2;
            this.Col2 = Col2;
        }

        internal void Each(Action<CellData> Set)
        {
            for (int r = Row1; r <= Row2; r++)
                for (int c = Col1; c <= Col2; c++)
                    Set(Sheet.Cell(r, c));
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get => Sheet.Cell(Row1 + Convert.ToInt32(RowIndex) - 1, Col1 + Convert.ToInt32(ColumnIndex) - 1).Value;
            set => Sheet.Cell(Row1 + Convert.ToInt32(RowIndex) - 1, Col1 + Convert.ToInt32(ColumnIndex) - 1).Value = value;
        }
        public object FormulaR1C1
        {
            get => Sheet.Cell(Row1, Col1).Value;
            set
            {
                // The value is kept as given, so a formula string is written out as text, where
                // Excel would enter it as a formula.
                for (int r = Row1; r <= Row2; r++)
                    for (int c = Col1; c <= Col2; c++)
                        if (!Sheet.Covered(r, c))
                            Sheet.Cell(r, c).Value = value;
            }
        }
        public object HorizontalAlignment { get => Sheet.Cell(Row1, Col1).Align; set => Each(D => D.Align = (XlHAlign)value); }
        public object NumberFormat { get => Sheet.Cell(Row1, Col1).NumberFormat; set => Each(D => D.NumberFormat = (string)value); }
        public Font Font => new(this);
        public Borders Borders => new(this);
        public Interior Interior => new(this);
        public Range Columns => this;
        /// <summary>
        /// Across is ignored, so the whole range becomes one merged area, whereas in Excel true
        /// merges each row on its own.
        /// </summary>
        public void Merge(object Across) => Sheet.Merged.Add((Row1, Col1, Row2, Col2));

        /// <summary>Widens each column of the range to its longest value, in characters of an 11 point font.</summary>
        public object AutoFit()
        {
            // Widths here only grow from any width already set, while Excel's AutoFit can also
            // narrow a column.
            for (int c = Col1; c <= Col2; c++)
            {
                double Width = Sheet.Widths.TryGetValue(c, out double W) ? W : 0;
                for (int r = Row1; r <= Row2; r++)
                    if (Sheet.Data.TryGetValue((r, c), out var D) && D.Value != null && !Sheet.Merged.Any(M => M.Col1 != M.Col2
                        && r >= M.Row1 && r <= M.Row2 && c >= M.Col1 && c <= M.Col2))
                        Width = Math.Max(Width, (Convert.ToString(D.Value).Length + 2) * (D.FontSize ?? 11) / 11);
                Sheet.Widths[c] = Width;
            }
            return null;
        }
    }

    public class Font
    {
        private readonly Range Range;
        internal Font(Range Range) => this.Range = Range;
        /// <summary>
        /// These getters, like those of Borders and Interior, give null, unlike Excel, which
        /// returns the current setting.
        /// </summary>
        public object Name { get => null; set => Range.Each(D => D.FontName = (string)value); }
        public object Size { get => null; set => Range.Each(D => D.FontSize = Convert.ToDouble(value, CultureInfo.InvariantCulture)); }
        public object Bold { get => null; set => Range.Each(D => D.Bold = (bool)value); }
        public object Color { get => null; set => Range.Each(D => D.FontColor = Convert.ToInt32(value)); }
    }

    public class Borders
    {
        private readonly Range Range;
        internal Borders(Range Range) => this.Range = Range;
        public Border this[XlBordersIndex Index] => new(Range, Index);
    }

    /// <summary>The top or bottom edge of a range: its first or last row of cells.</summary>
    public class Border
    {
        private readonly Range Range;
        private readonly XlBordersIndex Index;
        internal Border(Range Range, XlBordersIndex Index)
        {
            this.Range = Range;
            this.Index = Index;
        }
        private void Edge(Func<XlBorderWeight?, XlBorderWeight?> Set)
        {
            int r = Index == XlBordersIndex.xlEdgeTop ? Range.Row1 : Range.Row2;
            for (int c = Range.Col1; c <= Range.Col2; c++)
            {
                var D = Range.Sheet.Cell(r, c);
                if (Index == XlBordersIndex.xlEdgeTop)
                    D.Top = Set(D.Top);
                else
                    D.Bottom = Set(D.Bottom);
            }
        }
        /// <summary>
        /// The value is ignored: any assignment draws a thin line where the edge has none, so it
        /// cannot remove a border as Excel's xlLineStyleNone does.
        /// </summary>
        public object LineStyle { get => null; set => Edge(W => W ?? XlBorderWeight.xlThin); }
        public object Weight { get => null; set => Edge(W => (XlBorderWeight)value); }
    }

    public class Interior
    {
        private readonly Range Range;
        internal Interior(Range Range) => this.Range = Range;
        public object Color { get => null; set => Range.Each(D => D.Fill = Convert.ToInt32(value)); }
    }

    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlBordersIndex { xlEdgeTop = 8, xlEdgeBottom = 9 }
    public enum XlLineStyle { xlContinuous = 1 }
    public enum XlBorderWeight { xlThin = 2, xlMedium = -4138 }
    public enum XlFileFormat { xlExcel8 = 56 }
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2 }
}
