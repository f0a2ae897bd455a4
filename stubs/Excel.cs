// Stand-in for Microsoft.Office.Interop.Excel. Excel is a host program that is not served as a package
// and does not run here; this file holds only the types and members that the program calls.
// Starting Excel (new ApplicationClass()) fails with a message, so an export to Excel ends as an error.
using System;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Workbooks Workbooks { get; }
        bool Visible { get; set; }
        void Quit();
    }

    public class ApplicationClass : _Application
    {
        public ApplicationClass()
        {
            throw new NotSupportedException("Microsoft Excel is not available on this computer !");
        }
        public Workbooks Workbooks { get; } = new();
        public bool Visible { get; set; }
        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Add(object Template) => new();
    }

    public class Workbook
    {
        public Sheets Worksheets { get; } = new();
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local) { }
        public void Close(object SaveChanges, object Filename, object RouteWorkbook) { }
    }

    public class Sheets
    {
        public object this[object Index] => new Worksheet();
    }

    public class Worksheet
    {
        public Range Cells { get; } = new();
        public Range get_Range(object Cell1, object Cell2) => new();
    }

    public class Range
    {
        public object this[object RowIndex, object ColumnIndex] { get => null; set { } }
        public object FormulaR1C1 { get; set; }
        public object HorizontalAlignment { get; set; }
        public object NumberFormat { get; set; }
        public Font Font { get; } = new();
        public Borders Borders { get; } = new();
        public Interior Interior { get; } = new();
        public Range Columns => this;
        public void Merge(object Across) { }
        public object AutoFit() => null;
    }

    public class Font
    {
        public object Name { get; set; }
        public object Size { get; set; }
        public object Bold { get; set; }
        public object Color { get; set; }
    }

    public class Borders
    {
        public Border this[XlBordersIndex Index] => new();
    }

    public class Border
    {
        public object LineStyle { get; set; }
        public object Weight { get; set; }
    }

    public class Interior
    {
        public object Color { get; set; }
    }

    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlBordersIndex { xlEdgeTop = 8, xlEdgeBottom = 9 }
    public enum XlLineStyle { xlContinuous = 1 }
    public enum XlBorderWeight { xlMedium = -4138 }
    public enum XlFileFormat { xlExcel8 = 56 }
    public enum XlSaveAsAccessMode { xlShared = 2 }
}
