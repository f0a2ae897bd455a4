/*
 * Draws the grid's small 20 by 20 toolbar buttons. Each subclass sets a tooltip and paints its own
 * vector glyph in OnRender. The shared base constructor fixes the size and keeps the boxes out of
 * keyboard focus and tab order. It also binds IsEnabled to the IsInteractive property of the
 * nearest DGrid ancestor, so every box is enabled or disabled along with its grid. Each OnRender
 * first fills the whole square with Background and then strokes the glyph, mostly with a
 * DarkSlateGray pen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Dorleno
{
    /// <summary>
    /// Holds only the setup shared by the glyph boxes and draws nothing itself.
    /// </summary>
    public class DGridBox : Control
    {
        public DGridBox()
        {
            // The 20 by 20 size matches the hard-coded coordinates in every OnRender. Changing the
            // size without changing those coordinates leaves the glyph in the top-left 20 units.
            Width = 20;
            Height = 20;
            Focusable = false;
            IsTabStop = false;
            SnapsToDevicePixels = true;
            // FindAncestor walks up the visual tree to the first DGrid. Until the box sits inside
            // one, the binding has no source and IsEnabled keeps its default value.
            Binding binding = new Binding();
            binding.Path = new PropertyPath("IsInteractive");
            RelativeSource relativeSource = new RelativeSource();
            relativeSource.Mode = RelativeSourceMode.FindAncestor;
            relativeSource.AncestorType = typeof(DGrid);
            binding.RelativeSource = relativeSource;
            SetBinding(IsEnabledProperty, binding);
        }
    }
    public class DGridColorBox : DGridBox
    {
        public DGridColorBox() : base()
        {
            ToolTip = "Highlight Cells";
        }
        protected override void OnRender(DrawingContext dc)
        {
            // Filling the full square with a non-null Background lets the whole box, not just the
            // glyph strokes, receive mouse input.
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            // A null pen fills the squares with no outline.
            Pen p = null;
            // Squares of size 6 at offsets 3 and 11 leave a 2-unit gap between them (3 + 6 = 9,
            // next starts at 11) and a 3-unit margin on every edge (11 + 6 = 17).
            Rect r = new Rect(3, 3, 6, 6); dc.DrawRectangle(Brushes.Red, p, r);
            r = new Rect(3, 11, 6, 6); dc.DrawRectangle(Brushes.Gold, p, r);
            r = new Rect(11, 3, 6, 6); dc.DrawRectangle(Brushes.Lime, p, r);
            r = new Rect(11, 11, 6, 6); dc.DrawRectangle(Brushes.DodgerBlue, p, r);
        }
    }
    public class DGridSearchBox : DGridBox
    {
        public DGridSearchBox() : base()
        {
            ToolTip = "Search";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            Pen p = new Pen(Brushes.DarkSlateGray, 1.5);
            // The lens is a circle of radius 4 centred at (8, 9), filled with Background so its
            // inside matches the backdrop.
            dc.DrawEllipse(Background, p, new Point(8, 9), 4, 4);
            // The handle starts about 3.3 units from the lens centre, inside the 1.5-wide stroke
            // band (3.25 to 4.75). Lens and handle therefore join without a gap, and the handle
            // runs down-right to (14, 16).
            dc.DrawLine(p, new Point(10.15, 11.5), new Point(14, 16));
        }
    }
    public class DGridRefreshBox : DGridBox
    {
        public DGridRefreshBox() : base()
        {
            ToolTip = "Refresh Table";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            Pen p = new Pen(Brushes.DarkSlateGray, 1.5);
            PathGeometry g = new PathGeometry();
            PathFigure f = new PathFigure();
            f.StartPoint = new Point(9, 6);
            // The arc runs from (9, 6) to (11, 6) with radius 5, large and counterclockwise. It
            // goes the long way below the 2-unit chord, giving a circle centred near (10, 10.9),
            // since sqrt(25 - 1) is about 4.9, with a small gap at the top.
            ArcSegment seg = new ArcSegment();
            seg.Point = new Point(11, 6);
            seg.Size = new Size(5, 5);
            seg.IsLargeArc = true;
            seg.SweepDirection = SweepDirection.Counterclockwise;
            f.Segments.Add(seg);
            g.Figures.Add(f);
            // The second figure is an open corner (4, 6) to (8, 6) to (8, 10), drawn as the
            // arrowhead just left of the gap.
            PathFigure f2 = new PathFigure();
            f2.StartPoint = new Point(4, 6);
            LineSegment seg2 = new LineSegment();
            seg2.Point = new Point(8, 6);
            f2.Segments.Add(seg2);
            LineSegment seg3 = new LineSegment();
            seg3.Point = new Point(8, 10);
            f2.Segments.Add(seg3);
            g.Figures.Add(f2);
            // WPF fills open figures as if closed, so the fill uses Background to stay invisible
            // against the backdrop.
            dc.DrawGeometry(Background, p, g);
        }
    }
    public class DGridExportBox : DGridBox
    {
        public DGridExportBox() : base()
        {
            ToolTip = "Export Table";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            Pen p = new Pen(Brushes.DarkSlateGray, 1.5);
            PathGeometry g = new PathGeometry();
            PathFigureCollectionConverter converter = new PathFigureCollectionConverter();
            // The first subpath outlines a page from (5, 4) down to (5, 16), across to (15, 16),
            // up to (15, 8) and diagonally to (12, 4), cutting off the top-right corner. The
            // second subpath draws the fold, (12, 4) to (12, 8) to (15, 8).
            g.Figures = (PathFigureCollection)converter.ConvertFromString("M 5,4 L 5,16 15,16, 15,8 12,4 5,4 M 12,4 L 12,8 15,8");
            dc.DrawGeometry(Background, p, g);
        }
    }
    public class DGridSelectColumnsBox : DGridBox
    {
        public DGridSelectColumnsBox() : base()
        {
            ToolTip = "Select Columns";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            Pen p = new Pen(Brushes.DarkSlateGray, 1);
            PathGeometry g = new PathGeometry();
            PathFigureCollectionConverter converter = new PathFigureCollectionConverter();
            // Three outlined bars, each 3 wide and 12 high, start at x 5, 10 and 15 with 2-unit
            // gaps. The 1-unit pen keeps the three outlines apart.
            g.Figures = (PathFigureCollection)converter.ConvertFromString("M 5,4 L 5,16 8,16, 8,4 5,4 M 10,4 L 10,16 13,16, 13,4 10,4 M 15,4 L 15,16 18,16, 18,4 15,4");
            dc.DrawGeometry(Background, p, g);
        }
    }
    public class DGridTopBox : DGridBox
    {
        public DGridTopBox() : base()
        {
            ToolTip = "Go Top";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            Pen p = new Pen(Brushes.DarkSlateGray, 1.5);
            // The shaft runs from y 16 up to the tip at (10, 6), where two head strokes meet, and
            // a bar at y 5 sits just above the tip.
            dc.DrawLine(p, new Point(10, 6), new Point(10, 16));
            dc.DrawLine(p, new Point(7, 10), new Point(10, 6));
            dc.DrawLine(p, new Point(13, 10), new Point(10, 6));
            dc.DrawLine(p, new Point(6, 5), new Point(14, 5));
        }
    }
    public class DGridBottomBox : DGridBox
    {
        public DGridBottomBox() : base()
        {
            ToolTip = "Go Bottom";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            Pen p = new Pen(Brushes.DarkSlateGray, 1.5);
            // This is the Top glyph mirrored: the tip is at (10, 14) and the bar at y 15 sits just
            // below it.
            dc.DrawLine(p, new Point(10, 4), new Point(10, 14));
            dc.DrawLine(p, new Point(7, 10), new Point(10, 14));
            dc.DrawLine(p, new Point(13, 10), new Point(10, 14));
            dc.DrawLine(p, new Point(6, 15), new Point(14, 15));
        }
    }
    public class DGridLeftBox : DGridBox
    {
        public DGridLeftBox() : base()
        {
            ToolTip = "Move Left";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            Pen p = new Pen(Brushes.DarkSlateGray, 1.5);
            // A chevron with its vertex at (7, 10) and arms reaching back to x 13 at y 6 and y 14.
            dc.DrawLine(p, new Point(13, 6), new Point(7, 10));
            dc.DrawLine(p, new Point(7, 10), new Point(13, 14));
        }
    }
    public class DGridRightBox : DGridBox
    {
        public DGridRightBox() : base()
        {
            ToolTip = "Move Right";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            Pen p = new Pen(Brushes.DarkSlateGray, 1.5);
            // The mirror of the left chevron, with its vertex at (13, 10).
            dc.DrawLine(p, new Point(7, 6), new Point(13, 10));
            dc.DrawLine(p, new Point(13, 10), new Point(7, 14));
        }
    }
    public class DGridSoundexBox : DGridBox
    {
        public DGridSoundexBox() : base()
        {
            ToolTip = "Find Similar Sounding Names";
        }
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            Pen p = new Pen(Brushes.DarkSlateGray, 1.5);
            // Six lines form a speaker: a box spanning x 2 to 5 and y 7 to 13, and a cone widening
            // to a vertical edge at x 8 from y 3 to 17.
            dc.DrawLine(p, new Point(2, 7), new Point(5, 7));
            dc.DrawLine(p, new Point(2, 13), new Point(5, 13));
            dc.DrawLine(p, new Point(2, 7), new Point(2, 13));
            dc.DrawLine(p, new Point(5, 7), new Point(8, 3));
            dc.DrawLine(p, new Point(5, 13), new Point(8, 17));
            dc.DrawLine(p, new Point(8, 3), new Point(8, 17));
            // Three small clockwise arcs of radius 2.6, 5 and 8 span vertical chords of 4, 8 and
            // 12 units at x 10, 12 and 14. Each bows to the right, so they read as widening sound
            // waves.
            PathGeometry g = new PathGeometry();
            PathFigure f = new PathFigure();
            f.StartPoint = new Point(10, 8);
            ArcSegment seg = new ArcSegment();
            seg.Point = new Point(10, 12);
            seg.Size = new Size(2.6, 2.6);
            seg.IsLargeArc = false;
            seg.SweepDirection = SweepDirection.Clockwise;
            f.Segments.Add(seg);
            g.Figures.Add(f);
            // New figure and segment objects are made for each arc, because the earlier ones are
            // already held by g.Figures.
            f = new PathFigure();
            f.StartPoint = new Point(12, 6);
            seg = new ArcSegment();
            seg.Point = new Point(12, 14);
            seg.Size = new Size(5, 5);
            seg.IsLargeArc = false;
            seg.SweepDirection = SweepDirection.Clockwise;
            f.Segments.Add(seg);
            g.Figures.Add(f);
            f = new PathFigure();
            f.StartPoint = new Point(14, 4);
            seg = new ArcSegment();
            seg.Point = new Point(14, 16);
            seg.Size = new Size(8, 8);
            seg.IsLargeArc = false;
            seg.SweepDirection = SweepDirection.Clockwise;
            f.Segments.Add(seg);
            g.Figures.Add(f);
            dc.DrawGeometry(Background, p, g);
        }
    }
}
