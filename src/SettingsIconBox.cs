/*
 * Draws one of many fixed 20 by 20 icons, chosen by the SettingsIconType dependency property,
 * entirely in OnRender through DrawingContext calls. OnRender paints Background, clips to the box,
 * runs the branch for the current icon type, then pops that clip, so every branch must keep its
 * own pushes and pops paired. Several branches share drawing through private helpers (van,
 * document, arcs, bars, dot grid), and those helpers read the element's own Fill and Stroke
 * properties, which a branch assigns just before the call. Fill and Stroke are written during
 * rendering and are registered without AffectsRender. They therefore act as shared working state:
 * whatever one render leaves in them is what a later branch sees if it reads them without
 * assigning them first.
 */
#region USING_DIRECTIVES

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion USING_DIRECTIVES

namespace Dorleno
{
    public class SettingsIconBox : FrameworkElement
    {
        /// <summary>
        /// A change to the icon type re-runs OnRender because of AffectsRender; Organization is the
        /// icon drawn when nothing else is set.
        /// </summary>
        public static DependencyProperty SettingsIconTypeProperty = DependencyProperty.Register("SettingsIconType", typeof(SettingsIconType), typeof(SettingsIconBox), new FrameworkPropertyMetadata(SettingsIconType.Organization, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Painted over the whole 20 by 20 box before any icon shape, so a change to it triggers a
        /// redraw.
        /// </summary>
        public static DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(SettingsIconBox), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Registered without AffectsRender, so setting it, including the sets OnRender makes
        /// itself, does not schedule another render. Many branches and the van and document helpers
        /// treat it as a working brush. Default is Transparent.
        /// </summary>
        public static DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(SettingsIconBox), new FrameworkPropertyMetadata(Brushes.Transparent));
        /// <summary>
        /// Like Fill, it has no AffectsRender flag and defaults to DarkSlateGray. It is overwritten
        /// by many branches during rendering and read by DrawDocument(dc) and DrawGoods.
        /// </summary>
        public static DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(SettingsIconBox), new FrameworkPropertyMetadata(Brushes.DarkSlateGray));
        /// <summary>
        /// Defaults to "B" and is flagged AffectsRender, so any change invalidates the visual and
        /// OnRender runs again.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SettingsIconBox), new FrameworkPropertyMetadata("B", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// CLR wrapper over SettingsIconTypeProperty; bindings, styles and animations set the
        /// dependency property directly without passing through this setter.
        /// </summary>
        public SettingsIconType SettingsIconType
        {
            get
            {
                return (SettingsIconType)GetValue(SettingsIconTypeProperty);
            }
            set
            {
                SetValue(SettingsIconTypeProperty, value);
            }
        }

        public Brush Background
        {
            get
            {
                return (Brush)GetValue(BackgroundProperty);
            }
            set
            {
                SetValue(BackgroundProperty, value);
            }
        }

        public Brush Fill
        {
            get
            {
                return (Brush)GetValue(FillProperty);
            }
            set
            {
                SetValue(FillProperty, value);
            }
        }

        public Brush Stroke
        {
            get
            {
                return (Brush)GetValue(StrokeProperty);
            }
            set
            {
                SetValue(StrokeProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Fixes the element at 20 by 20, the size every hard-coded coordinate in OnRender assumes.
        /// It also turns off keyboard focus, snaps edges to device pixels and applies the shared
        /// tooltip show duration from CommonProperties.
        /// </summary>
        public SettingsIconBox()
        {
            Width = 20;
            Height = 20;
            Focusable = false;
            SnapsToDevicePixels = true;

            ToolTipService.SetShowDuration(this, CommonProperties.ToolTipDuration);
        }

        /// <summary>
        /// Every coordinate below is in a fixed 20 by 20 space and does not scale with Width or
        /// Height. The text branches centre with ActualWidth and ActualHeight, which equal 20 only
        /// while layout keeps the constructor's size. An icon type with no branch gets only the
        /// Background.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // The background goes down first so each icon is painted over it; a null Background
            // leaves this rectangle undrawn.
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            // This clip is removed by the single Pop after the switch. Each branch must pop
            // exactly what it pushes, or that final Pop would remove a different entry and leave
            // this clip on the stack.
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, 20, 20)));

            // Locals shared by all branches; each branch assigns the ones it uses before reading
            // them.
            Pen P;
            PathGeometry Path;
            PathFigure pf;
            ArcSegment Seg;
            PathFigureCollectionConverter CC;
            CombinedGeometry CG;
            FormattedText FT;
            double Angle;

            switch (SettingsIconType)
            {
                case SettingsIconType.ChangeGroup:
                    // Rounded square with a horizontal gradient, overlaid by two groups of three
                    // white lines. The first line of each group runs from 4 to 12, and the other
                    // two are indented to run from 8 to 16.
                    dc.DrawRoundedRectangle(LGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, new Point(0, 0), new Point(1, 0)), null, new Rect(0, 0, 20, 20), 4, 4);

                    // Lines sit on half-unit y values: a 1-unit pen centred on y = 4.5 covers
                    // exactly the band from 4 to 5, so it fills one whole row instead of
                    // straddling two.
                    P = new Pen(Brushes.White, 1);
                    dc.DrawLine(P, new Point(4, 4.5), new Point(12, 4.5));
                    dc.DrawLine(P, new Point(8, 6.5), new Point(16, 6.5));
                    dc.DrawLine(P, new Point(8, 8.5), new Point(16, 8.5));

                    dc.DrawLine(P, new Point(4, 11.5), new Point(12, 11.5));
                    dc.DrawLine(P, new Point(8, 13.5), new Point(16, 13.5));
                    dc.DrawLine(P, new Point(8, 15.5), new Point(16, 15.5));
                    break;

                case SettingsIconType.General:
                    // The outer disc colour depends on Settings.IsDark. The smaller disc in
                    // Settings.Global.BorderBackground punches a hole of radius 3.75 in the
                    // middle.
                    dc.DrawEllipse(Settings.IsDark ? Brushes.Chocolate : Brushes.SaddleBrown, null, new Point(10, 10), 10, 10);
                    dc.DrawEllipse(Settings.Global.BorderBackground, null, new Point(10, 10), 3.75, 3.75);

                    P = new Pen(Settings.Global.BorderBackground, 1);
                    // i takes 0, 60, ..., 360, which is seven calls; 360 gives the same rotation
                    // as 0, so six distinct bars show. Each bar is a horizontal line ending at x =
                    // 10, 3.25 units above centre (10 - 6.75), rotated about (10, 10).
                    for (double i = 0; i <= 360; i += 60.00)
                    {
                        DrawBars(dc, i, P);
                    }
                    break;

                case SettingsIconType.PropertySystem:
                    // Same six-line pattern as ChangeGroup, without the backing square, stroked
                    // with Settings.Global.LabelBrush.
                    P = new Pen(Settings.Global.LabelBrush, 1);
                    dc.DrawLine(P, new Point(4, 4.5), new Point(12, 4.5));
                    dc.DrawLine(P, new Point(8, 6.5), new Point(16, 6.5));
                    dc.DrawLine(P, new Point(8, 8.5), new Point(16, 8.5));

                    dc.DrawLine(P, new Point(4, 11.5), new Point(12, 11.5));
                    dc.DrawLine(P, new Point(8, 13.5), new Point(16, 13.5));
                    dc.DrawLine(P, new Point(8, 15.5), new Point(16, 15.5));

                    break;

                case SettingsIconType.FontsizeColors:
                    // Five discs of radius 4, one at the centre and one in each corner. Corner
                    // centres sit at 4 or 16, so each disc just touches the box edges (4 - 4 = 0,
                    // 16 + 4 = 20) and none is cut by the clip.
                    dc.DrawEllipse(RGBrush.GetBrush(Colors.White, Colors.Gold, 0.7, new Point(0.7, 0.3)), null, new Point(10, 10), 4, 4);
                    dc.DrawEllipse(RGBrush.GetBrush(Colors.White, Colors.Green, 0.7, new Point(0.7, 0.3)), null, new Point(4, 4), 4, 4);
                    dc.DrawEllipse(RGBrush.GetBrush(Colors.White, Colors.DarkBlue, 0.7, new Point(0.7, 0.3)), null, new Point(16, 16), 4, 4);
                    dc.DrawEllipse(RGBrush.GetBrush(Colors.White, Colors.Red, 0.7, new Point(0.7, 0.3)), null, new Point(4, 16), 4, 4);
                    dc.DrawEllipse(RGBrush.GetBrush(Colors.White, Colors.DodgerBlue, 0.7, new Point(0.7, 0.3)), null, new Point(16, 4), 4, 4);
                    break;

                case SettingsIconType.CountryState:
                    // The -18 degree rotation about the centre tilts the whole globe. It is the
                    // second of the two Pops at the end of this branch.
                    dc.PushTransform(new RotateTransform(-18, 10, 10));
                    // Writes the Fill dependency property during rendering; the value stays in
                    // Fill after this render.
                    Fill = RGBrush.GetBrush(Colors.AliceBlue, Colors.DeepSkyBlue, 0.45, new Point(0.7, 0.3));
                    P = new Pen(Settings.Global.BorderBackground, 0.4);
                    
                    dc.DrawEllipse(Fill, null, new Point(10, 10), 10, 10);
                    // Clips to the disc so the parts of the arcs that curve outside the circle do
                    // not show. This is the first of the two Pops.
                    dc.PushClip(new EllipseGeometry(new Point(10, 10), 10, 10));
                    // Four open arcs. Top to bottom sweeping clockwise goes round the right side,
                    // and bottom to top clockwise goes round the left, giving two meridians bowing
                    // apart. The y = 5 arc sweeps counterclockwise and dips downward; the y = 15
                    // arc sweeps clockwise and rises, so both parallels bow toward the equator.
                    Path = new PathGeometry();
                    pf = new PathFigure();
                    pf.StartPoint = new Point(10, 0);
                    Seg = new ArcSegment();
                    Seg.Point = new Point(10, 20);
                    Seg.Size = new Size(40, 20);
                    Seg.IsLargeArc = false;
                    Seg.SweepDirection = SweepDirection.Clockwise;
                    pf.Segments.Add(Seg);
                    Path.Figures.Add(pf);

                    pf = new PathFigure();
                    pf.StartPoint = new Point(10, 20);
                    Seg = new ArcSegment();
                    Seg.Point = new Point(10, 0);
                    Seg.Size = new Size(40, 20);
                    Seg.IsLargeArc = false;
                    Seg.SweepDirection = SweepDirection.Clockwise;
                    pf.Segments.Add(Seg);
                    Path.Figures.Add(pf);

                    pf = new PathFigure();
                    pf.StartPoint = new Point(0, 5);
                    Seg = new ArcSegment();
                    Seg.Point = new Point(20, 5);
                    Seg.Size = new Size(30, 20);
                    Seg.IsLargeArc = false;
                    Seg.SweepDirection = SweepDirection.Counterclockwise;
                    pf.Segments.Add(Seg);
                    Path.Figures.Add(pf);

                    pf = new PathFigure();
                    pf.StartPoint = new Point(0, 15);
                    Seg = new ArcSegment();
                    Seg.Point = new Point(20, 15);
                    Seg.Size = new Size(30, 20);
                    Seg.IsLargeArc = false;
                    Seg.SweepDirection = SweepDirection.Clockwise;
                    pf.Segments.Add(Seg);
                    Path.Figures.Add(pf);

                    // The disc's own brush fills the geometry, so against the disc only the
                    // 0.4-wide outlines stand out.
                    dc.DrawGeometry(Fill, P, Path);

                    dc.DrawLine(P, new Point(0, 10), new Point(20, 10));
                    dc.DrawLine(P, new Point(10, 0), new Point(10, 20));
                    
                    // Pops run in reverse push order: the disc clip first, then the rotation.
                    dc.Pop();
                    dc.Pop();
                    break;

                case SettingsIconType.Taxation:
                case SettingsIconType.GST:
                    // Taxation and GST share one columned building. The colour first follows
                    // Settings.IsDark, then GST overrides it with OrangeRed.
                    Fill = Settings.IsDark ? Brushes.Chocolate : Brushes.SaddleBrown;
                    if (SettingsIconType == SettingsIconType.GST)
                        Fill = Brushes.OrangeRed;

                    Path = new PathGeometry();
                    // The converter parses path mini-language strings; each string is drawn as its
                    // own filled geometry in Fill.
                    CC = new PathFigureCollectionConverter();
                    // Top strip from 0 to 3.5 with a peak at (10, 0), then a lintel, a base slab
                    // and a plinth, each as a thin closed band.
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 0,3.5 L 0,3 10,0 20,3 20,3.5 0,3.5 0,3");
                    dc.DrawGeometry(Fill, null, Path);

                    Path = new PathGeometry();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 2,4 L 18,4 18,5 2,5 2,4 18,4");
                    dc.DrawGeometry(Fill, null, Path);

                    Path = new PathGeometry();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 0,20 L 20,20 20,18.5 0,18.5 0,20 20,20");
                    dc.DrawGeometry(Fill, null, Path);

                    Path = new PathGeometry();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 2,18 L 18,18 18,17 2,17 2,18 18,18");
                    dc.DrawGeometry(Fill, null, Path);

                    Path = new PathGeometry();
                    // Four columns, each 2 wide, at left edges 2, 6.67, 11.33 and 16, spanning 2
                    // to 18. The 8 units left over form three gaps of 2.67, so each left edge
                    // steps by 4.67.
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 2,5.5 L 4,5.5 4,16.5 2,16.5 2,5.5 4,5.5");
                    dc.DrawGeometry(Fill, null, Path);

                    Path = new PathGeometry();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 6.67,5.5 L 8.67,5.5 8.67,16.5 6.67,16.5 6.67,5.5 8.67,5.5");
                    dc.DrawGeometry(Fill, null, Path);

                    Path = new PathGeometry();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 11.33,5.5 L 13.33,5.5 13.33,16.5 11.33,16.5 11.33,5.5 13.33,5.5");
                    dc.DrawGeometry(Fill, null, Path);

                    Path = new PathGeometry();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 16,5.5 L 18,5.5 18,16.5 16,16.5 16,5.5 18,5.5");
                    dc.DrawGeometry(Fill, null, Path);
                    break;

                case SettingsIconType.GoodsDefaults:
                    // Disc with nine teeth and a hub: a gear-like figure over the disc.
                    dc.DrawEllipse(RGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, 0.7, new Point(0.7, 0.3)), null, new Point(10, 10), 10, 10);

                    // Angle takes 0, 40, ..., 320, which is nine teeth at the top edge, each
                    // rotated into place. Each rotation is pushed and popped inside the loop, so
                    // rotations never accumulate.
                    for (Angle = 0; Angle < 360; Angle += 40)
                    {
                        dc.PushTransform(new RotateTransform(Angle, 10, 10));
                        dc.DrawEllipse(Settings.Global.BorderBackground, null, new Point(10, 0), 1.5, 2);
                        dc.Pop();
                    }
                    // A hub disc and a thin ring of radius 4.5 around it, both in
                    // Settings.Global.BorderBackground; the ring's Transparent fill lets the disc
                    // show through.
                    dc.DrawEllipse(Settings.Global.BorderBackground, null, new Point(10, 10), 2.5, 2.5);

                    P = new Pen(Settings.Global.BorderBackground, 0.5);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 4.5, 4.5);
                    break;

                case SettingsIconType.HSN:
                    // Four radius-9 discs centred one unit inside each edge midpoint; the box clip
                    // trims them to the 20 by 20 area. The two side discs are drawn last at half
                    // opacity, so where they overlap the top and bottom discs they tint them
                    // rather than cover them.
                    dc.DrawEllipse(Brushes.DarkGreen, null, new Point(10, 1), 9, 9);
                    dc.DrawEllipse(Brushes.DarkGreen, null, new Point(10, 19), 9, 9);
                    // PushOpacity applies to every draw call until the matching Pop.
                    dc.PushOpacity(0.5);
                    dc.DrawEllipse(Brushes.LightGreen, null, new Point(1, 10), 9, 9);
                    dc.DrawEllipse(Brushes.LightGreen, null, new Point(19, 10), 9, 9);
                    dc.Pop();
                    break;

                case SettingsIconType.UQC:
                    // Green rounded square crossed by twelve thin white lines, one per 30 degrees
                    // from 0 to 330.
                    Fill = Brushes.Green;
                    dc.DrawRoundedRectangle(Fill, null, new Rect(0, 0, 20, 20), 3, 3);
                    P = new Pen(AllColors.White, 0.5);
                    for (Angle = 0; Angle < 360; Angle += 30)
                    {
                        dc.PushTransform(new RotateTransform(Angle, 10, 10));
                        // At zero rotation the line overhangs each side by 2 units. The clip cuts
                        // it at the box edge, so the ends never stop short inside the square.
                        dc.DrawLine(P, new Point(-2, 5), new Point(22, 5));
                        dc.Pop();
                    }
                    break;

                case SettingsIconType.Unit:
                    // Dial: a rounded square in Settings.Global.BorderBackground behind a gradient
                    // disc, with tick marks, a needle and a hub.
                    dc.DrawRoundedRectangle(Settings.Global.BorderBackground, null, new Rect(0, 0, 20, 20), 4, 4);
                    Fill = LGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, new Point(0, 0), new Point(1, 0));
                    dc.DrawEllipse(Fill, null, new Point(10, 10), 10, 10);

                    P = new Pen(Settings.Global.BorderBackground, 1);
                    for (Angle = 0; Angle < 360; Angle += 30)
                    {
                        // The condition skips 150, 180 and 210, so 9 of the 12 ticks are drawn.
                        // The tick at the top, rotated by 180, would land at the bottom, so the
                        // gap is centred on the bottom of the dial.
                        if (Angle < 150 || Angle > 210)
                        {
                            dc.PushTransform(new RotateTransform(Angle, 10, 10));
                            dc.DrawLine(P, new Point(10, 4), new Point(10, 2));
                            dc.Pop();
                        }
                    }

                    // Needle from just below centre up to y = 4.5, stopping half a unit short of
                    // the tick ring; the hub disc covers its pivot.
                    dc.DrawLine(P, new Point(10, 12), new Point(10, 4.5));
                    dc.DrawEllipse(Settings.Global.BorderBackground, null, new Point(10, 10), 1.25, 1.25);
                    break;

                case SettingsIconType.PCT:
                    // Dark body 18 wide, inset by 1 on each side, with a white display bar and a
                    // keypad.
                    Fill = Brushes.DarkSlateGray;
                    dc.DrawRoundedRectangle(Fill, null, new Rect(1, 0, 18, 20), 3, 3);
                    Fill = Brushes.White;

                    dc.DrawRectangle(Fill, null, new Rect(3, 2.75, 14, 2.5));

                    // x takes 3, 7, 11, 15 and y takes 7.25, 11.25, 15.25, giving a 4 by 3 grid of
                    // twelve 2-unit squares with 2-unit gaps. The last column ends at 17, lining
                    // up with the display bar's right edge (3 + 14).
                    for (double x = 3; x <= 15; x += 4)
                    {
                        for (double y = 7.25; y <= 15.25; y += 4)
                        {
                            dc.DrawRectangle(Fill, null, new Rect(x, y, 2, 2));
                        }
                    }
                    break;

                case SettingsIconType.Subdocument:
                    // DrawDocument(dc) reads Stroke, set here, and Fill, which this branch leaves
                    // as it is.
                    Stroke = Brushes.Chocolate;
                    DrawDocument(dc);
                    break;

                case SettingsIconType.AccessControl:
                    // Stroke is used as the fill brush for all four pieces in this branch.
                    Stroke = RGBrush.GetBrush(Colors.Gold, Colors.DarkGoldenrod, 0.5, new Point(0.7, 0.3));
                    CG = new CombinedGeometry();
                    // Exclude subtracts an ellipse centred on the rectangle's top-left corner,
                    // which bites a curved notch out of that corner. The second piece mirrors this
                    // at (18, 0) on its top-right corner.
                    CG.Geometry1 = new RectangleGeometry(new Rect(2, 0, 7.75, 9.75));
                    CG.Geometry2 = new EllipseGeometry(new Point(2, 0), 6.5, 3);
                    CG.GeometryCombineMode = GeometryCombineMode.Exclude;
                    // Filling the plain rectangle through the combined clip produces the notched
                    // shape; the clip is popped straight after.
                    dc.PushClip(CG);
                    dc.DrawRectangle(Stroke, null, new Rect(2, 0, 7.75, 9.75));
                    dc.Pop();

                    CG = new CombinedGeometry();
                    CG.Geometry1 = new RectangleGeometry(new Rect(10.25, 0, 7.75, 9.75));
                    CG.Geometry2 = new EllipseGeometry(new Point(18, 0), 6.5, 3);
                    CG.GeometryCombineMode = GeometryCombineMode.Exclude;
                    dc.PushClip(CG);
                    dc.DrawRectangle(Stroke, null, new Rect(10.25, 0, 7.75, 9.75));
                    dc.Pop();

                    // Lower pieces are one 8 by 10 ellipse drawn twice, clipped to the lower-left
                    // and lower-right quadrants. Like the upper rectangles, which stop at 9.75 and
                    // start at 10.25, they leave half-unit gaps that split the figure into four
                    // pieces.
                    dc.PushClip(new RectangleGeometry(new Rect(0, 10.25, 9.75, 9.75)));
                    dc.DrawEllipse(Stroke, null, new Point(10, 10), 8, 10);
                    dc.Pop();

                    dc.PushClip(new RectangleGeometry(new Rect(10.25, 10.25, 9.75, 9.75)));
                    dc.DrawEllipse(Stroke, null, new Point(10, 10), 8, 10);
                    dc.Pop();
                    break;

                case SettingsIconType.PriceCategory:
                    // Four figures, each a large disc as the body and a small disc above it. The
                    // bottom pair is centred on the bottom edge, so the box clip keeps only their
                    // upper halves.
                    Stroke = Brushes.Green;
                    dc.DrawEllipse(Stroke, null, new Point(5, 20), 5, 5);
                    dc.DrawEllipse(Stroke, null, new Point(5, 12.5), 2.5, 2.5);

                    Stroke = Brushes.DarkCyan;
                    dc.DrawEllipse(Stroke, null, new Point(15, 20), 5, 5);
                    dc.DrawEllipse(Stroke, null, new Point(15, 12.5), 2.5, 2.5);

                    // Clips the top pair to the upper half, so their bodies, centred on y = 10,
                    // stop at the midline and do not overlap the bottom pair's heads.
                    dc.PushClip(new RectangleGeometry(new Rect(0, 0, 20, 10)));
                    Stroke = Brushes.DarkOrange;
                    dc.DrawEllipse(Stroke, null, new Point(5, 10), 5, 5);
                    dc.DrawEllipse(Stroke, null, new Point(5, 2.5), 2.5, 2.5);

                    Stroke = Brushes.SaddleBrown;
                    dc.DrawEllipse(Stroke, null, new Point(15, 10), 5, 5);
                    dc.DrawEllipse(Stroke, null, new Point(15, 2.5), 2.5, 2.5);
                    dc.Pop();
                    break;

                case SettingsIconType.AccountSet:

                    // White outline shape on a rounded square: a small filled block, a stem
                    // downward, two prongs upward and a crossbar at y = 7.5.
                    dc.DrawRoundedRectangle(RGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, 0.7, new Point(0.7, 0.3)), null, new Rect(0, 0, 20, 20), 4, 4);
                    Stroke = Brushes.White;
                    P = new Pen(Stroke, 1.5);
                    // Both the fill brush and the 1.5 pen are white, so the block reads as solid
                    // with slightly rounded, thickened edges.
                    dc.DrawRoundedRectangle(Stroke, P, new Rect(7, 8, 6, 4), 0.5, 0.5);
                    dc.DrawLine(P, new Point(10, 12), new Point(10, 18));
                    dc.DrawLine(P, new Point(8, 6.5), new Point(8, 3));
                    dc.DrawLine(P, new Point(12, 6.5), new Point(12, 3));
                    P = new Pen(Stroke, 1);
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 5,7.5 L 15,7.5");
                    dc.DrawGeometry(Stroke, P, Path);

                    break;

                case SettingsIconType.Locations:
                    Fill = Brushes.Chocolate;
                    P = new Pen(Fill, 1);
                    dc.DrawEllipse(Fill, null, new Point(10, 10), 2, 2);
                    for (Angle = 0; Angle < 360; Angle += 45)
                    {
                        dc.PushTransform(new RotateTransform(Angle, 10, 10));
                        dc.DrawEllipse(Fill, null, new Point(10, 2.5), 2, 2);
                        dc.DrawLine(P, new Point(10, 7.5), new Point(10, 5));
                        dc.Pop();
                    }
                    break;

                case SettingsIconType.Attributes:
                    // Two rounded rectangles make a frame. Three half-unit slider tracks are
                    // centred at x = 6, 10 and 14, with knobs at alternating heights 12, 8 and 12.
                    dc.DrawRoundedRectangle(Settings.Global.BorderBackground, null, new Rect(0, 0, 20, 20), 3, 3);
                    Fill = Brushes.Chocolate;
                    P = new Pen(Fill, 0.5);
                    dc.DrawRoundedRectangle(Settings.Global.BorderBackground, P, new Rect(2, 2, 16, 16), 3, 3);

                    dc.DrawRectangle(Fill, null, new Rect(5.75, 5, 0.5, 10));
                    dc.DrawRectangle(Fill, null, new Rect(9.75, 5, 0.5, 10));
                    dc.DrawRectangle(Fill, null, new Rect(13.75, 5, 0.5, 10));

                    dc.DrawEllipse(Fill, null, new Point(6, 12), 1.5, 1.5);
                    dc.DrawEllipse(Fill, null, new Point(10, 8), 1.5, 1.5);
                    dc.DrawEllipse(Fill, null, new Point(14, 12), 1.5, 1.5);
                    break;

                case SettingsIconType.Schemes:
                case SettingsIconType.CategorySchemes:
                    // The two types differ only in colour. Four 9.5 squares are separated by a
                    // 1-unit gap, and a white square at one-third opacity is centred over the
                    // seam.
                    Fill = (SettingsIconType == SettingsIconType.Schemes) ? Brushes.OrangeRed : Brushes.DodgerBlue;
                    dc.DrawRoundedRectangle(Fill, null, new Rect(0, 0, 9.5, 9.5), 3, 3);
                    dc.DrawRoundedRectangle(Fill, null, new Rect(10.5, 0, 9.5, 9.5), 3, 3);
                    dc.DrawRoundedRectangle(Fill, null, new Rect(0, 10.5, 9.5, 9.5), 3, 3);
                    dc.DrawRoundedRectangle(Fill, null, new Rect(10.5, 10.5, 9.5, 9.5), 3, 3);
                    dc.PushOpacity(0.33);
                    dc.DrawRoundedRectangle(Brushes.White, null, new Rect(4, 4, 12, 12), 3, 3);
                    dc.Pop();
                    break;

                case SettingsIconType.BarCode:
                    // Bars of widths 0.5 to 2 are drawn as vertical lines; each pen is centred on
                    // its x, so a 2-wide bar at 5.05 covers 4.05 to 6.05.
                    Stroke = AllColors.LabelBrush;
                    P = new Pen(Stroke, 0.5);

                    dc.DrawLine(P, new Point(0.5, 0), new Point(0.5, 20));
                    dc.DrawLine(P, new Point(19.5, 0), new Point(19.5, 20));
                    dc.DrawLine(P, new Point(12.25, 0), new Point(12.25, 20));

                    P = new Pen(Stroke, 1);
                    dc.DrawLine(P, new Point(2.5, 0), new Point(2.5, 20));
                    dc.DrawLine(P, new Point(17.5, 0), new Point(17.5, 20));

                    P = new Pen(Stroke, 2);
                    dc.DrawLine(P, new Point(5.05, 0), new Point(5.05, 20));
                    dc.DrawLine(P, new Point(14.95, 0), new Point(14.95, 20));

                    P = new Pen(Stroke, 0.5);
                    dc.DrawLine(P, new Point(7.9, 0), new Point(7.9, 20));

                    P = new Pen(Stroke, 1.5);
                    dc.DrawLine(P, new Point(10.15, 0), new Point(10.15, 20));

                    // The white strip covers the bottom of the bars. The size-3 text is centred in
                    // the span from x = 5 to 15: with a width of 8 it starts at 5 + (10 - 8) / 2 =
                    // 6.
                    dc.DrawRectangle(AllColors.White, null, new Rect(3.5, 16.5, 13, 3.5));
                    FT = Utility.GetFormattedText("587 172", Stroke, FontStyles.Normal, FontWeights.UltraLight, FlowDirection.LeftToRight, "Arial", 3);
                    dc.DrawText(FT, new Point(5 + (10 - FT.Width) / 2, 17));
                    break;

                case SettingsIconType.Organization:
                    // Alternating discs build two rings. OrangeRed at radius 10 over background at
                    // 6.5 leaves an outer ring 3.5 thick; OrangeRed at 5.5 over background at 2.75
                    // leaves an inner ring.
                    dc.DrawEllipse(Brushes.OrangeRed, null, new Point(10, 10), 10, 10);
                    dc.DrawEllipse(Settings.Global.BorderBackground, null, new Point(10, 10), 6.5, 6.5);

                    dc.DrawEllipse(Brushes.OrangeRed, null, new Point(10, 10), 5.5, 5.5);
                    dc.DrawEllipse(Settings.Global.BorderBackground, null, new Point(10, 10), 2.75, 2.75);

                    P = new Pen(Settings.Global.BorderBackground, 1);
                    // r takes 30, 90, ..., 330; the next value, 390, fails the test, so six lines
                    // are drawn. Each runs from the centre to the bottom edge before rotation, and
                    // the lines cut both rings into six segments in the background colour.
                    for (double r = 30; r <= (360); r += 60)
                    {
                        dc.PushTransform(new RotateTransform(r, 10, 10));
                        dc.DrawLine(P, new Point(10, 10), new Point(10, 20));
                        dc.Pop();
                    }
                    break;

                case SettingsIconType.Narration:
                    P = new Pen(AllColors.LabelBrush, 0.5);
                    // The 0.5 pen is inset by half a unit, so the outline stays inside the 20 by
                    // 20 clip.
                    dc.DrawRoundedRectangle(Settings.Global.BorderBackground, P, new Rect(0.5, 0.5, 19, 19), 4, 4);

                    dc.DrawEllipse(Brushes.DodgerBlue, null, new Point(10, 10), 8, 6);
                    // The ellipse spans x 2 to 18; the rectangle from 4 to 16 covers its middle,
                    // leaving only two blue side caps.
                    dc.DrawRectangle(Settings.Global.BorderBackground, null, new Rect(4, 2, 12, 16));
                    FT = Utility.GetFormattedText("a", AllColors.LabelBrush, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 18);
                    // The letter is centred in the box, then lifted 1.25 units.
                    dc.DrawText(FT, new Point((ActualWidth - FT.Width) / 2, ((ActualHeight - FT.Height) / 2) - 1.25));

                    break;

                case SettingsIconType.Series:
                    // Three size-9 italic numerals staggered across the box, the middle one lower.
                    FT = Utility.GetFormattedText("1", Settings.Global.LabelBrush, FontStyles.Italic, FontWeights.ExtraLight, FlowDirection.LeftToRight, "Arial", 9);
                    dc.DrawText(FT, new Point(2, 2));

                    FT = Utility.GetFormattedText("2", Settings.Global.LabelBrush, FontStyles.Italic, FontWeights.ExtraLight, FlowDirection.LeftToRight, "Arial", 9);
                    dc.DrawText(FT, new Point(7, 7));

                    FT = Utility.GetFormattedText("3", Settings.Global.LabelBrush, FontStyles.Italic, FontWeights.ExtraLight, FlowDirection.LeftToRight, "Arial", 9);
                    dc.DrawText(FT, new Point(14, 2));
                    break;

                case SettingsIconType.TaxationDefaults:
                    // Two thin rings around the centre, with radii 6 and 3.
                    P = new Pen(Brushes.Brown, 0.5);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 6, 6);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 3, 3);

                    FT = Utility.GetFormattedText("T", Brushes.Brown, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 10);
                    for (Angle = 0; Angle < 360; Angle += 120)
                    {
                        dc.PushTransform(new RotateTransform(Angle, 10, 10));
                        // y = ActualHeight / 2 - FT.Height puts the bottom of the text on the
                        // horizontal centre line, so before rotation the letter sits just above
                        // centre. Rotating by 0, 120 and 240 spreads three copies evenly around
                        // it.
                        dc.DrawText(FT, new Point((ActualWidth - FT.Width) / 2, (ActualHeight / 2) - FT.Height));
                        dc.Pop();
                    }
                    break;

                case SettingsIconType.EWAY:
                    Fill = RGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, 0.7, new Point(0.7, 0.3));
                    P = new Pen(Fill, 1);
                    // Radius 9.5 leaves half a unit of Background around the disc.
                    dc.DrawEllipse(Fill, null, new Point(10, 10), 9.5, 9.5);
                    FT = Utility.GetFormattedText("e", Brushes.White, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 18);
                    dc.DrawText(FT, new Point((ActualWidth - FT.Width) / 2, ((ActualHeight - FT.Height) / 2) - 1.3));
                    break;

                case SettingsIconType.DocNames:
                    // Fill and Stroke both come from Settings.Global.GeneralHighlight.
                    Fill = Settings.Global.GeneralHighlight;
                    Stroke = Settings.Global.GeneralHighlight;
                    P = new Pen(Stroke, 2);
                    // A 2-wide pen on a 14 by 18 rectangle makes a frame.
                    dc.DrawRectangle(Brushes.Transparent, P, new Rect(3, 1, 14, 18));
                    P = new Pen(Stroke, 0.25);
                    // y takes 4 through 16, drawing thirteen 0.25-high rules from x = 5 to 15.
                    for (double y = 4; y < 17; y++)
                    {
                        dc.DrawRectangle(Stroke, null, new Rect(5, y, 10, 0.25));
                    }
                    // A square in Settings.Global.White covers part of the rules. The highlight
                    // square drawn over it is flush with its right edge, leaving a white margin on
                    // the left, top and bottom.
                    dc.DrawRectangle(Settings.Global.White, null, new Rect(9, 3.5, 6, 6));
                    dc.DrawRectangle(Fill, null, new Rect(10.5, 4, 4.5, 4.5));
                    break;

                case SettingsIconType.Payments:
                case SettingsIconType.PointsCard:
                case SettingsIconType.PayModes:
                    // The card face is a fixed light grey that does not follow Settings.IsDark.
                    dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(255, 232, 232, 232)), null, new Rect(1, 4, 18, 12), 2, 2);
                    dc.DrawRectangle(Brushes.DarkKhaki, null, new Rect(2.5, 9.5, 1.5, 1.5));
                    // PointsCard gets "Members"; Payments and PayModes get "Payments".
                    FT = Utility.GetFormattedText(SettingsIconType == SettingsIconType.PointsCard ? "Members" : "Payments", Brushes.DarkSlateGray, FontStyles.Italic, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 2.25);
                    dc.DrawText(FT, new Point(2.5, 6));

                    FT = Utility.GetFormattedText("1234 5678 9012 3456", Brushes.DarkSlateGray, FontStyles.Normal, FontWeights.UltraLight, FlowDirection.LeftToRight, "Arial", 1.5);
                    // The card number is centred across the full width: x = (20 - FT.Width) / 2.
                    dc.DrawText(FT, new Point((20 - FT.Width) / 2, 12));
                    break;

                case SettingsIconType.Movement:
                    // Gradient rounded square carrying two white arrows.
                    dc.DrawRoundedRectangle(LGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, new Point(0, 0), new Point(1, 0)), null, new Rect(0, 0, 20, 20), 4, 4);

                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    // Closed arrow shape with its head tip at (3, 6.5) and the shaft reaching x =
                    // 17, pointing left in the upper half.
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 8,3 L 3,6.5 8,10 8,7.5 17,7.5 17,5.5 8,5.5 8,3 3,6.5");
                    dc.DrawGeometry(Brushes.White, null, Path);

                    // The same geometry rotated 180 degrees about the centre gives a
                    // right-pointing arrow in the lower half, with its tip at (17, 13.5).
                    dc.PushTransform(new RotateTransform(180, 10, 10));
                    dc.DrawGeometry(Brushes.White, null, Path);
                    dc.Pop();
                    break;

                case SettingsIconType.NoteReason:
                    // Stroke is set first because both DrawDocument(dc) and the letter read it.
                    Stroke = Brushes.DarkCyan;


                    // The document is drawn at 30% opacity; the Pop comes before the letter, so
                    // the letter draws at full strength.
                    dc.PushOpacity(0.3);
                    DrawDocument(dc);
                    dc.Pop();

                    FT = Utility.GetFormattedText("R", Stroke, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 12);
                    // Centred, then shifted 2 units left.
                    dc.DrawText(FT, new Point((ActualWidth - FT.Width) / 2 - 2, (ActualHeight - FT.Height) / 2));

                    break;


                case SettingsIconType.Today:

                    // Large numeral at the left with small text running up the right side.
                    Stroke = Brushes.DarkCyan;

                    FT = Utility.GetFormattedText("4", Stroke, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 14);
                    dc.DrawText(FT, new Point(2, (ActualHeight - FT.Height) / 2));

                    FT = Utility.GetFormattedText("JANUARY", Stroke, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 3);

                    // The rotation of -90 degrees about (15, 10) makes the text read bottom to
                    // top. The draw point is in the rotated frame and uses Height, not
                    // ActualHeight.
                    dc.PushTransform(new RotateTransform(-90, 15, 10));
                    dc.DrawText(FT, new Point((14 - FT.Width / 2 + 1), (Height - FT.Height) / 2));
                    dc.Pop();
                    break;

                case SettingsIconType.FinYear:
                case SettingsIconType.NewYear:
                case SettingsIconType.DeleteYear:

                    // A Transparent fill, unlike a null one, takes part in hit testing, so the
                    // whole box responds even though the dots cover little of it.
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));

                    // x takes 1, 4, ..., 19 (seven columns) and y takes 7, 10, ..., 19 (five
                    // rows). The result is 7 header dots, 4 dots in row 7, 21 in rows 10 to 16 and
                    // 5 in row 19, which is 37 in all.
                    for (double x = 1; x <= 19; x += 3)
                    {
                        for (double y = 7; y <= 19; y += 3)
                        {
                            // At y = 7 a header dot is drawn 4 units higher, at y = 3, for every
                            // column.
                            if (y == 7)
                            {
                                Stroke = Brushes.OrangeRed;
                                if (SettingsIconType != SettingsIconType.DeleteYear)
                                {
                                    Stroke = Brushes.DarkCyan;

                                    if (x == 1 && SettingsIconType == SettingsIconType.FinYear)
                                        Stroke = Brushes.OrangeRed;
                                }

                                dc.DrawEllipse(Stroke, null, new Point((x), y - 4), 1, 1);
                                // Columns 1, 4 and 7 skip the row-7 dot, leaving a notch at the
                                // top left of the grid.
                                if (x < 10)
                                    continue;
                            }
                            // The last row stops after x = 13, so columns 16 and 19 have no bottom
                            // dot.
                            if (y == 19 && x > 13)
                                continue;

                            // Colour rule, also used for the header dots: DeleteYear makes every
                            // dot OrangeRed; otherwise dots are DarkCyan, except that FinYear
                            // turns the x = 1 column OrangeRed.
                            Stroke = Brushes.OrangeRed;
                            if (SettingsIconType != SettingsIconType.DeleteYear)
                            {
                                Stroke = Brushes.DarkCyan;

                                if (x == 1 && SettingsIconType == SettingsIconType.FinYear)
                                    Stroke = Brushes.OrangeRed;
                            }

                            dc.DrawEllipse(Stroke, null, new Point((x), y), 1, 1);
                        }
                    }
                    break;

                case SettingsIconType.Transporter:
                    // DrawVan reads Fill, so Fill must be assigned before the call.
                    Fill = Brushes.Red;
                    DrawVan(dc);
                    break;

                case SettingsIconType.ShippingMethod:
                    // A trapezoid hull from y = 12 to 16 and a triangular sail whose mast edge is
                    // at x = 10.
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));

                    Fill = Brushes.Red;
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 0,12 L 3,16 17,16 20,12 0,12");
                    dc.DrawGeometry(Fill, null, Path);

                    Path = new PathGeometry();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 10,11 L 10,2 3,11 10,11");

                    dc.DrawGeometry(Fill, null, Path);
                    break;

                case SettingsIconType.Charge:
                    // Gradient runs diagonally from the top-left corner to the bottom-right
                    // corner.
                    Fill = LGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, new Point(0, 0), new Point(1, 1));

                    dc.DrawEllipse(Fill, null, new Point(10, 10), 10, 10);
                    P = new Pen(Brushes.White, 0.5);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 8, 8);

                    // Horizontal bar at y = 8, then the same bar rotated 90 degrees about its
                    // midpoint (10, 8) to make a cross. A third bar at y = 13 sits below it.
                    P = new Pen(Brushes.White, 2);
                    dc.DrawLine(P, new Point(7, 8), new Point(13, 8));
                    dc.PushTransform(new RotateTransform(90, 10, 8));
                    dc.DrawLine(P, new Point(7, 8), new Point(13, 8));
                    dc.Pop();

                    dc.DrawLine(P, new Point(7, 13), new Point(13, 13));

                    break;

                case SettingsIconType.Salesman:
                    // White head and shoulders on a DarkGoldenrod rounded square.
                    Fill = Brushes.DarkGoldenrod;
                    Stroke = Brushes.White;

                    dc.DrawRoundedRectangle(Fill, null, new Rect(0, 0, 20, 20), 4, 4);

                    dc.DrawEllipse(Stroke, null, new Point(10, 6.5), 3, 3);

                    // The chord from x = 4 to 16 is 12, more than the 11-unit diameter a 5.5
                    // radius allows. The arc's radii are scaled up until it fits, giving a half
                    // circle of radius 6 that rises above the chord (clockwise from left to
                    // right).
                    Path = new PathGeometry();
                    pf = new PathFigure();
                    pf.StartPoint = new Point(4, 16);
                    Seg = new ArcSegment();
                    Seg.Point = new Point(16, 16);
                    Seg.Size = new Size(5.5, 5.5);
                    Seg.IsLargeArc = false;
                    Seg.SweepDirection = SweepDirection.Clockwise;
                    pf.Segments.Add(Seg);
                    Path.Figures.Add(pf);
                    dc.DrawGeometry(Stroke, null, Path);

                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    // A triangle in the background colour cuts a V collar into the shoulders; the
                    // thin white line below it runs down from the V.
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 7,9.5 L 10,15 13,9.5 7,9.5 10,15");
                    dc.DrawGeometry(Fill, null, Path);

                    P = new Pen(Stroke, 0.75);
                    dc.DrawLine(P, new Point(10, 10.5), new Point(10, 16));

                    break;

                case SettingsIconType.Route:
                    // Settings.Global.BorderBackground fills the whole box first, so the pin's
                    // hole is drawn in a matching colour.
                    dc.DrawRectangle(Settings.Global.BorderBackground, null, new Rect(0, 0, 20, 20));
                    dc.DrawEllipse(Brushes.OrangeRed, null, new Point(10, 7), 6, 7);

                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    // The triangle runs from the ellipse's widest row (y = 7, x 4 to 16) down to a
                    // tip at the bottom centre.
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 10,20 L 4,7 16,7 10,20");

                    P = new Pen(Settings.Global.BorderBackground, 1);
                    dc.DrawGeometry(Brushes.OrangeRed, null, Path);
                    // A thin ring in the background colour marks the pin's hole.
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 6), 3, 3);
                    break;

                case SettingsIconType.Image:
                    // Open zigzag stroked with no fill, with a small dot above and to the right.
                    Stroke = Settings.Global.HighlightTextBoxBrush;
                    P = new Pen(Stroke, 0.75);
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 2,14 L 8,6 12,14 16,10 18,14");
                    dc.DrawGeometry(null, P, Path);
                    dc.DrawEllipse(Stroke, null, new Point(13, 7), 1.25, 1.25);
                    break;

                case SettingsIconType.Print:
                    // The open outline is filled, which closes it implicitly into the body shape.
                    // Two light grey sheets overlap it, one above and one below.
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 6,15 L 2,15 2,9 18,9 18,15 14,15");
                    dc.DrawGeometry(Brushes.Chocolate, null, Path);

                    dc.DrawRectangle(Brushes.LightGray, null, new Rect(new Point(6, 12), new Size(8, 5)));
                    dc.DrawRectangle(Brushes.LightGray, null, new Rect(new Point(6, 3), new Size(8, 6)));
                    break;

                case SettingsIconType.Designer:
                    // Same geometry as Print, in SaddleBrown.
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 6,15 L 2,15 2,9 18,9 18,15 14,15");
                    dc.DrawGeometry(Brushes.SaddleBrown, null, Path);

                    dc.DrawRectangle(Brushes.LightGray, null, new Rect(new Point(6, 12), new Size(8, 5)));
                    dc.DrawRectangle(Brushes.LightGray, null, new Rect(new Point(6, 3), new Size(8, 6)));
                    break;

                case SettingsIconType.DeleteTrans:
                    // A red ring with two diagonals, made by rotating one horizontal line by -45
                    // and by 45 degrees about the centre.
                    P = new Pen(Brushes.Red, 1.5);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 9, 9);

                    dc.PushTransform(new RotateTransform(-45, 10, 10));
                    dc.DrawLine(P, new Point(4, 10), new Point(16, 10));
                    dc.Pop();

                    dc.PushTransform(new RotateTransform(45, 10, 10));
                    dc.DrawLine(P, new Point(4, 10), new Point(16, 10));
                    dc.Pop();
                    break;

                case SettingsIconType.InvoiceType:
                    // The rounded square is inset half a unit. A large T sits left of centre and a
                    // small T right of centre and lower.
                    dc.DrawRoundedRectangle(LGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, new Point(0, 0), new Point(1, 0)), null, new Rect(0.5, 0.5, 19, 19), 4, 4);
                    FT = Utility.GetFormattedText("T", Brushes.White, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 11);
                    dc.DrawText(FT, new Point(((ActualWidth - FT.Width) / 2) - 1.5, (ActualHeight - FT.Height) / 2));

                    FT = Utility.GetFormattedText("T", Brushes.White, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 7);
                    dc.DrawText(FT, new Point(((ActualWidth - FT.Width) / 2) + 1.75, (ActualHeight - FT.Height) / 2 + 1.5));
                    break;

                case SettingsIconType.Units:
                    // Columns of 3-unit squares at x = 2, 6, 10 and 14 hold 4, 3, 2 and 3 squares,
                    // all resting on the row at y = 14.
                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(2, 2, 3, 3));
                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(2, 6, 3, 3));
                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(2, 10, 3, 3));
                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(2, 14, 3, 3));

                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(6, 6, 3, 3));
                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(6, 10, 3, 3));
                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(6, 14, 3, 3));

                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(10, 10, 3, 3));
                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(10, 14, 3, 3));

                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(14, 6, 3, 3));
                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(14, 10, 3, 3));
                    dc.DrawRectangle(Brushes.DeepSkyBlue, null, new Rect(14, 14, 3, 3));
                    break;

                case SettingsIconType.Despatch:
                    // The van is drawn in Settings.Global.GeneralHighlight, then a white
                    // right-pointing arrow with its tip at (10, 9) goes over the cargo box.
                    Fill = Settings.Global.GeneralHighlight;
                    DrawVan(dc);
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 3,8 L 7,8 7,6 10,9 7,12, 7,10 3,10 3,8 7,8");
                    dc.DrawGeometry(Brushes.White, null, Path);
                    break;

                case SettingsIconType.Email:
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    // Closed dart shape with its point at (18, 10) and a notch at (14, 10), filled
                    // with Settings.Global.IconColor.
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 2,3 L 6,9.25 14,10 6,10.75 2,17 18,10 2,3 6,9");
                    dc.DrawGeometry(Settings.Global.IconColor, null, Path);
                    break;

                case SettingsIconType.Import:
                case SettingsIconType.Export:
                case SettingsIconType.AccountImport:
                case SettingsIconType.StockImport:
                case SettingsIconType.TransImport:
                case SettingsIconType.BatchImport:
                case SettingsIconType.JournalImport:
                    // Pen colour by type: Export and TransImport OrangeRed, Import Green,
                    // AccountImport SaddleBrown, StockImport DodgerBlue, BatchImport
                    // Settings.Global.LabelBrush, and JournalImport, the only type left over,
                    // Chocolate.
                    P = new Pen(SettingsIconType == SettingsIconType.Export ? Brushes.OrangeRed : SettingsIconType == SettingsIconType.Import ?
                        Brushes.Green : SettingsIconType == SettingsIconType.AccountImport ? Brushes.SaddleBrown : 
                        SettingsIconType == SettingsIconType.StockImport ? Brushes.DodgerBlue : SettingsIconType == SettingsIconType.BatchImport ? Settings.Global.LabelBrush : SettingsIconType == SettingsIconType.TransImport ? Brushes.OrangeRed : Brushes.Chocolate, 2);

                    // Full box minus a 6 by 10 strip from x = 7 to 13. This clips the tray's top
                    // edge where the shaft passes through.
                    CG = new CombinedGeometry();
                    CG.Geometry1 = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
                    CG.Geometry2 = new RectangleGeometry(new Rect(7, 0, 6, 10));
                    CG.GeometryCombineMode = GeometryCombineMode.Exclude;

                    dc.PushClip(CG);
                    dc.DrawRoundedRectangle(null, P, new Rect(1, 7, 18, 11), 3, 3);
                    dc.Pop();

                    // Shaft from y = 2 to 13, crossing the gap in the tray.
                    dc.DrawLine(P, new Point(10, 2), new Point(10, 13));
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    // Export puts the arrowhead at the top, pointing up; every other type puts it
                    // at the bottom, pointing down into the tray.
                    if (SettingsIconType == SettingsIconType.Export)
                        Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 7.5,4.5 L 10,2 12.5,4.5");
                    else
                        Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 7.5,10.5 L 10,13 12.5,10.5");

                    dc.DrawGeometry(null, P, Path);
                    break;

                case SettingsIconType.Net:
                    // Same globe geometry as CountryState, with a Transparent fill and
                    // Settings.Global.LabelBrush outlines only.
                    dc.PushTransform(new RotateTransform(-18, 10, 10));
                    Fill = Brushes.Transparent;
                    P = new Pen(Settings.Global.LabelBrush, 0.5);

                    // Radius 9.75 with a 0.5 pen puts the outer edge at exactly 10, inside both
                    // the box and the radius-10 clip.
                    dc.DrawEllipse(Fill, P, new Point(10, 10), 9.75, 9.75);
                    dc.PushClip(new EllipseGeometry(new Point(10, 10), 10, 10));

                    Path = new PathGeometry();
                    pf = new PathFigure();
                    pf.StartPoint = new Point(10, 0);
                    Seg = new ArcSegment();
                    Seg.Point = new Point(10, 20);
                    Seg.Size = new Size(40, 20);
                    Seg.IsLargeArc = false;
                    Seg.SweepDirection = SweepDirection.Clockwise;
                    pf.Segments.Add(Seg);
                    Path.Figures.Add(pf);

                    pf = new PathFigure();
                    pf.StartPoint = new Point(10, 20);
                    Seg = new ArcSegment();
                    Seg.Point = new Point(10, 0);
                    Seg.Size = new Size(40, 20);
                    Seg.IsLargeArc = false;
                    Seg.SweepDirection = SweepDirection.Clockwise;
                    pf.Segments.Add(Seg);
                    Path.Figures.Add(pf);

                    pf = new PathFigure();
                    pf.StartPoint = new Point(0, 5);
                    Seg = new ArcSegment();
                    Seg.Point = new Point(20, 5);
                    Seg.Size = new Size(30, 20);
                    Seg.IsLargeArc = false;
                    Seg.SweepDirection = SweepDirection.Counterclockwise;
                    pf.Segments.Add(Seg);
                    Path.Figures.Add(pf);

                    pf = new PathFigure();
                    pf.StartPoint = new Point(0, 15);
                    Seg = new ArcSegment();
                    Seg.Point = new Point(20, 15);
                    Seg.Size = new Size(30, 20);
                    Seg.IsLargeArc = false;
                    Seg.SweepDirection = SweepDirection.Clockwise;
                    pf.Segments.Add(Seg);
                    Path.Figures.Add(pf);

                    dc.DrawGeometry(Fill, P, Path);

                    dc.DrawLine(P, new Point(0, 10), new Point(20, 10));
                    dc.DrawLine(P, new Point(10, 0), new Point(10, 20));

                    dc.Pop();
                    dc.Pop();


                    break;

                case SettingsIconType.Parking:
                    // Same van as Transporter, in Chocolate.
                    Fill = Brushes.Chocolate;
                    DrawVan(dc);

                    break;

                case SettingsIconType.Activation:
                    // The ring is filled with whatever Fill currently holds: its default, a
                    // caller's value, or one left by an earlier render.
                    P = new Pen(AllColors.HighlightTextBoxBrush, 1.75);
                    dc.DrawEllipse(Fill, P, new Point(10, 10), 8, 8);

                    // The clip is pushed after the rotation, so its rectangle is in the rotated
                    // frame; only the part of the rounded bar inside it shows. The two Pops remove
                    // the clip and then the rotation.
                    dc.PushTransform(new RotateTransform(-45, 8.5, 12.75));
                    dc.PushClip(new RectangleGeometry(new Rect(0, 9.5, 16.5, 11.5)));
                    dc.DrawRoundedRectangle(Brushes.Transparent, P, new Rect(8, 5, 20, 7.75), 1, 1);
                    dc.Pop();
                    dc.Pop();

                    break;

                case SettingsIconType.Document:
                    // Fill supplies the page colour, and the two-argument DrawDocument uses White
                    // or DarkSlateGray for the lines, chosen by Settings.IsDark.
                    Fill = Settings.Global.ButtonBackground;
                    DrawDocument(dc, (Settings.IsDark ? Brushes.White : Brushes.DarkSlateGray));
                    break;

                case SettingsIconType.Local:
                    Stroke = Brushes.DarkCyan;

                    // Large glyph at the left, vertically centred.
                    FT = Utility.GetFormattedText("अ", Stroke, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 14);
                    dc.DrawText(FT, new Point(1, (ActualHeight - FT.Height) / 2));

                    FT = Utility.GetFormattedText("Language", Stroke, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 3);

                    dc.PushTransform(new RotateTransform(-90, 15, 10));
                    // Same layout as Today, with the rotated text's x based on 15 instead of 14.
                    dc.DrawText(FT, new Point((15 - FT.Width / 2 + 1), (Height - FT.Height) / 2));
                    dc.Pop();
                    break;

                case SettingsIconType.Production:
                    // Same gear as GoodsDefaults, with a different gradient and
                    // Settings.Global.LightDark for teeth, hub and ring.
                    Fill = RGBrush.GetBrush(Colors.Orange, Colors.OrangeRed, 0.4, new Point(0.7, 0.3));
                    dc.DrawEllipse(Fill, null, new Point(10, 10), 10, 10);

                    for (Angle = 0; Angle < 360; Angle += 40)
                    {
                        dc.PushTransform(new RotateTransform(Angle, 10, 10));
                        dc.DrawEllipse(Settings.Global.LightDark, null, new Point(10, 0), 1.5, 2);
                        dc.Pop();
                    }
                    dc.DrawEllipse(Settings.Global.LightDark, null, new Point(10, 10), 2.5, 2.5);

                    P = new Pen(Settings.Global.LightDark, 0.5);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 4.5, 4.5);
                    break;

                case SettingsIconType.AutoGen:
                    // When Settings.IsDark is true, the circle is filled and the pen has a null
                    // brush, so no outline is drawn; otherwise there is no fill and only the navy
                    // outline shows.
                    Fill = (Settings.IsDark ? Brushes.OrangeRed : null);
                    P = new Pen((Settings.IsDark ? null : Brushes.Navy), 1);

                    dc.DrawEllipse(Fill, P, new Point(10, 10), 9, 9);
                    FT = Utility.GetFormattedText("972", (Settings.IsDark ? Brushes.White : Brushes.Navy), FontStyles.Normal, FontWeights.DemiBold, FlowDirection.LeftToRight, "Arial", 7);
                    // Centred, then nudged 0.2 units down.
                    dc.DrawText(FT, new Point(((ActualWidth - FT.Width) / 2), ((ActualHeight - FT.Height) / 2) + 0.2));
                    break;

                case SettingsIconType.TaxSlab:
                    // Six white lines, each across the full width from 4 to 16, in two groups of
                    // three on an OrangeRed rounded square.
                    dc.DrawRoundedRectangle(Brushes.OrangeRed, null, new Rect(0, 0, 20, 20), 4, 4);
                    P = new Pen(Brushes.White, 1);
                    dc.DrawLine(P, new Point(4, 4.5), new Point(16, 4.5));
                    dc.DrawLine(P, new Point(4, 6.5), new Point(16, 6.5));
                    dc.DrawLine(P, new Point(4, 8.5), new Point(16, 8.5));

                    dc.DrawLine(P, new Point(4, 11.5), new Point(16, 11.5));
                    dc.DrawLine(P, new Point(4, 13.5), new Point(16, 13.5));
                    dc.DrawLine(P, new Point(4, 15.5), new Point(16, 15.5));
                    break;

                case SettingsIconType.Budgets:
                    // Draws only the dot grid; see DrawBudget.
                    DrawBudget(dc);
                    break;

                case SettingsIconType.Warehouse:
                    Fill = Settings.Global.HighlightTextBoxBrush;
                    P = new Pen(Fill, 1);

                    // The Transparent rectangle makes the whole box hit-testable.
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    // Stepped body from x = 0 to 14 and y = 7 to 16, with a 1-unit-wide outlined
                    // shape above it.
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 0,16 L 0,7 6,7, 6,11 14,11 14,16 0,16");
                    dc.DrawGeometry(Fill, null, Path);
                    Path = new PathGeometry();
                    CC = new PathFigureCollectionConverter();
                    Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 1,12 1,2, 7,2 12,12 1,12");
                    dc.DrawGeometry(Brushes.Transparent, P, Path);

                    // Each wheel is a disc in Settings.Global.White with a smaller disc in Fill
                    // centred on it, leaving a light rim.
                    dc.DrawEllipse(Settings.Global.White, null, new Point(3, 16), 2.5, 2.5);
                    dc.DrawEllipse(Fill, null, new Point(3, 16), 1.5, 1.5);

                    dc.DrawEllipse(Settings.Global.White, null, new Point(11, 16), 2.5, 2.5);
                    dc.DrawEllipse(Fill, null, new Point(11, 16), 1.5, 1.5);

                    dc.DrawRectangle(Fill, null, new Rect(15, 4, 0.5, 11));
                    dc.DrawRectangle(Fill, null, new Rect(14, 15, 6, 0.5));
                    dc.DrawRectangle(Fill, null, new Rect(7, 9, 2, 1));
                    dc.DrawRectangle(Fill, null, new Rect(16, 6, 4, 8.5));
                    // y takes 7.5, 9.5, 11.5 and 13.5, drawing four light stripes across the block
                    // at x = 16 to 20.
                    for (double y = 7.5; y <= 14; y += 2)
                    {
                        dc.DrawRectangle(Settings.Global.White, null, new Rect(16, y, 4, 0.5));
                    }
                    break;

                case SettingsIconType.Rupee:
                    // The colour depends on Settings.IsDark; the layout matches Local, with a
                    // glyph at the left and tiny rotated text at the right.
                    Stroke = Settings.IsDark ? Brushes.DodgerBlue : Brushes.DarkCyan;

                    FT = Utility.GetFormattedText("₹", Stroke, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 14);
                    dc.DrawText(FT, new Point(1, (ActualHeight - FT.Height) / 2));

                    FT = Utility.GetFormattedText("|| shubh labh ||", Stroke, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 2);

                    dc.PushTransform(new RotateTransform(-90, 15, 10));
                    dc.DrawText(FT, new Point((15 - FT.Width / 2 + 1), (Height - FT.Height) / 2));
                    dc.Pop();
                    break;

                case SettingsIconType.RFID:
                    P = new Pen(Settings.IsDark ? Brushes.Yellow : Brushes.SaddleBrown, 1);

                    // Arcs of radius 4, 7 and 10 around (10, 15) run from 220 to 320 degrees, a
                    // 100-degree fan centred straight up. For radius 10 the ends are about (2.34,
                    // 8.57) and (17.66, 8.57).
                    double start = 220;
                    double end = 320;

                    Point center = new Point(10, 15);
                    DrawArc(dc, P, center, 4, start, end);
                    DrawArc(dc, P, center, 7, start, end);
                    DrawArc(dc, P, center, 10, start, end);
                    dc.DrawEllipse(Settings.IsDark ? Brushes.Yellow : Brushes.SaddleBrown, null, center, 1, 1);
                    break;
            }

            dc.Pop();
        }

        /// <summary>
        /// Strokes an open circular arc between two angles in degrees, with no fill.
        /// </summary>
        protected void DrawArc(DrawingContext dc, Pen p, Point center, double radius, double startAngle, double endAngle)
        {
            // The y axis points down, so angles grow clockwise on screen: 0 is to the right and
            // 270 is straight up.
            double startRad = startAngle * Math.PI / 180;
            double endRad = endAngle * Math.PI / 180;

            Point start = new Point(center.X + radius * Math.Cos(startRad), center.Y + radius * Math.Sin(startRad));
            // With IsLargeArc false, the span from startAngle to endAngle must be at most 180
            // degrees; for a larger span the shorter arc between the two points is drawn. The
            // clockwise sweep matches increasing angle.
            ArcSegment arcSegment = new ArcSegment(new Point(center.X + radius * Math.Cos(endRad), center.Y + radius * Math.Sin(endRad)), new Size(radius, radius), 0, false, SweepDirection.Clockwise, true);

            // The figure stays open and the brush passed below is null, so only the stroke
            // appears.
            PathFigure pathFigure = new PathFigure(start, new PathSegment[] { arcSegment }, false);
            PathGeometry pathGeometry = new PathGeometry(new PathFigure[] { pathFigure });

            dc.DrawGeometry(null, p, pathGeometry);
        }

        /// <summary>
        /// Fills a white circular segment: an open figure that is filled closes along the chord, so
        /// the area between chord and arc is painted, with no outline.
        /// </summary>
        public void DrawSegment(DrawingContext dc, Point center, double radius, double startAngle, double endAngle)
        {
            // Convert angles to radians
            double startAngleRad = startAngle * Math.PI / 180.0;
            double endAngleRad = endAngle * Math.PI / 180.0;

            // Calculate start and end points of the arc
            Point startPoint = new Point(center.X + radius * Math.Cos(startAngleRad), center.Y + radius * Math.Sin(startAngleRad));
            Point endPoint = new Point(center.X + radius * Math.Cos(endAngleRad), center.Y + radius * Math.Sin(endAngleRad));

            // Create PathFigure and add ArcSegment
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = startPoint;
            // The large-arc flag is set when the span exceeds 180 degrees, so spans up to 360
            // sweep the correct way round.
            ArcSegment arcSegment = new ArcSegment(endPoint, new Size(radius, radius), 0, endAngle - startAngle > 180, SweepDirection.Clockwise, true);
            pathFigure.Segments.Add(arcSegment);

            // Create PathGeometry and add PathFigure
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);

            // Draw PathGeometry
            dc.DrawGeometry(Brushes.White, null, pathGeometry);
        }

        /// <summary>
        /// Van shape that reads Fill; the Transporter, Despatch and Parking branches set Fill
        /// before calling it.
        /// </summary>
        private void DrawVan(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));
            // Cargo box from x = 0 to 11 and cab from 11.5 to 20, leaving a half-unit gap between
            // them.
            dc.DrawRectangle(Fill, null, new Rect(0, 3, 11, 12));

            PathGeometry Path = new PathGeometry();
            PathFigureCollectionConverter CC = new PathFigureCollectionConverter();
            Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 11.5,15 L 11.5,5 15.5,5 18.5,10 20,10 20,15 11.5,15");
            dc.DrawGeometry(Fill, null, Path);

            Pen P = new Pen(Fill, 1);

            Path = new PathGeometry();
            CC = new PathFigureCollectionConverter();
            Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 13,10 L 13,5.5 15.5,5.5 18.5,10 13,10");
            // The window is in Settings.Global.BorderBackground, outlined with a 1-unit Fill pen.
            dc.DrawGeometry(Settings.Global.BorderBackground, P, Path);
            // Each wheel is a background disc of radius 2.5 on the body's bottom edge at y = 15,
            // with a Fill ring of radius 1.5 inside it.
            dc.DrawEllipse(Settings.Global.BorderBackground, null, new Point(4, 15), 2.5, 2.5);
            dc.DrawEllipse(Brushes.Transparent, P, new Point(4, 15), 1.5, 1.5);

            dc.DrawEllipse(Settings.Global.BorderBackground, null, new Point(16, 15), 2.5, 2.5);
            dc.DrawEllipse(Brushes.Transparent, P, new Point(16, 15), 1.5, 1.5);
        }

        /// <summary>
        /// Page with ruled lines and a pencil, drawn in Stroke over a page filled with Fill;
        /// callers set Stroke first.
        /// </summary>
        private void DrawDocument(DrawingContext dc)
        {
            Pen P = new Pen(Stroke, 2);
            // A 2-wide pen outlines a 12 by 16 page; the five ruled lines below use a 0.5 pen.
            dc.DrawRectangle(Fill, P, new Rect(2, 2, 12, 16));

            P = new Pen(Stroke, 0.5);
            dc.DrawLine(P, new Point(4, 6), new Point(12, 6));
            dc.DrawLine(P, new Point(4, 8), new Point(12, 8));
            dc.DrawLine(P, new Point(4, 10), new Point(12, 10));
            dc.DrawLine(P, new Point(4, 12), new Point(12, 12));
            dc.DrawLine(P, new Point(4, 14), new Point(12, 14));

            // The -30 degree rotation about (12.75, 9.6) tilts the pencil across the page edge; it
            // is popped before returning, so the caller's stack is unchanged.
            dc.PushTransform(new RotateTransform(-30, 12.75, 9.6));
            dc.DrawEllipse(Stroke, P, new Point(18, 9), 1, 1);
            dc.DrawRectangle(Stroke, P, new Rect(8, 8, 10, 2));

            PathGeometry Path = new PathGeometry();
            PathFigureCollectionConverter CC = new PathFigureCollectionConverter();
            // The tip is a triangle from the shaft's end edge at x = 8 to its point at (6, 9).
            Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 8,8 L 8,10 6,9 8,8, 8,10");
            dc.DrawGeometry(Stroke, P, Path);
            dc.Pop();
        }

        /// <summary>
        /// Writes B into the Stroke dependency property, then uses it for every outline here.
        /// </summary>
        private void DrawGoods(DrawingContext dc, Brush B)
        {
            Stroke = B;
            PathGeometry Path = new PathGeometry();
            PathFigureCollectionConverter CC = new PathFigureCollectionConverter();
            // Open cart outline filled with Fill, which closes it implicitly, and stroked 1.5
            // wide. Two ring wheels and two lines inside the basket follow.
            Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 3,3 L 6,3 8,13 16,13, 17,7");
            Pen P = new Pen(Stroke, 1.5);

            dc.DrawGeometry(Fill, P, Path);

            P = new Pen(Stroke, 0.5);
            dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 16), 1.5, 1.5);
            dc.DrawEllipse(Brushes.Transparent, P, new Point(15, 16), 1.5, 1.5);

            P = new Pen(Stroke, 0.5);
            dc.DrawLine(P, new Point(8.5, 9), new Point(15.5, 9));
            dc.DrawLine(P, new Point(9.25, 10.75), new Point(14.75, 10.75));
        }

        /// <summary>
        /// Rotates about the box centre for one line only; the Pop keeps successive calls from
        /// compounding.
        /// </summary>
        private void DrawBars(DrawingContext dc, double Angle, Pen P)
        {
            dc.PushTransform(new RotateTransform(Angle, 10, 10));
            dc.DrawLine(P, new Point(0, 6.75), new Point(10, 6.75));
            dc.Pop();
        }

        /// <summary>
        /// A narrow arc from x = 7.8 to 12.2 at y = 2 with radii 4 by 12. Sweeping counterclockwise
        /// from left to right, it dips down into the box; it is filled white, stroked with P and
        /// rotated by Angle about the centre.
        /// </summary>
        private void DrawArc(DrawingContext dc, double Angle, Pen P)
        {
            PathGeometry Path = new PathGeometry();
            PathFigure pf = new PathFigure();
            ArcSegment Seg = new ArcSegment();

            pf.StartPoint = new Point(7.8, 2);
            Seg.Point = new Point(12.2, 2);
            Seg.Size = new Size(4, 12);
            Seg.IsLargeArc = false;
            Seg.SweepDirection = SweepDirection.Counterclockwise;

            pf.Segments.Add(Seg);
            Path.Figures.Add(pf);
            dc.PushTransform(new RotateTransform(Angle, 10, 10));
            dc.DrawGeometry(Brushes.White, P, Path);
            dc.Pop();
        }

        /// <summary>
        /// Page with a folded top-right corner, filled with Fill; text lines are in B.
        /// </summary>
        private void DrawDocument(DrawingContext dc, SolidColorBrush B)
        {
            PathGeometry Path = new PathGeometry();
            PathFigureCollectionConverter CC = new PathFigureCollectionConverter();
            // The outline runs down the left side, across the bottom and up the right side to y =
            // 5, then diagonally to (14, 0), which cuts off the corner.
            Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 1,0 L 1,20 19,20, 19,5 14,0 0,0");
            dc.DrawGeometry(Fill, null, Path);

            Path = new PathGeometry();
            CC = new PathFigureCollectionConverter();
            // Grey fold triangle inset half a unit inside the cut corner.
            Path.Figures = (PathFigureCollection)CC.ConvertFromString("M 18.5,5 L 14,0.5 14,5, 18.5,5");
            dc.DrawGeometry(Brushes.Gray, null, Path);

            Pen P = new Pen(B, 0.5);

            // A short heading line, four full-width lines and a short line at the bottom right.
            dc.DrawRectangle(B, null, new Rect(3, 4, 7, 1));
            dc.DrawRectangle(B, null, new Rect(3, 7, 14, 1));
            dc.DrawRectangle(B, null, new Rect(3, 9, 14, 1));
            dc.DrawRectangle(B, null, new Rect(3, 11, 14, 1));
            dc.DrawRectangle(B, null, new Rect(3, 13, 14, 1));
            dc.DrawRectangle(B, null, new Rect(13, 15, 4, 1));
            // A vertical strip in Fill over the lines at x = 12 to 13, from y = 7 to 17, splits
            // each full line into pieces of 9 (3 to 12) and 4 (13 to 17).
            dc.DrawRectangle(Fill, null, new Rect(12, 7, 1, 10));
        }

        /// <summary>
        /// Fan of seven 8 by 16 cards, each rotated about (10, 17) near their bottom centre.
        /// </summary>
        public void DrawGeneral(DrawingContext dc, SolidColorBrush B)
        {
            Pen P = new Pen(B, 0.5);

            // Left cards go down at -21, -14 and -7, then right cards at 21, 14 and 7, each drawn
            // from the outside in so cards nearer the centre overlap outer ones. The upright card
            // at 0 comes last, on top, filled with B and marked with a white dot.
            for (double r = -21; r <= -7.00; r += 7)
            {
                dc.PushTransform(new RotateTransform(r, 10, 17));
                dc.DrawRectangle(Brushes.White, P, new Rect(6, 1, 8, 16));
                dc.Pop();
            }

            for (double r = 21; r >= 0; r -= 7)
            {
                dc.PushTransform(new RotateTransform(r, 10, 17));
                if (r > 0)
                    dc.DrawRectangle(Brushes.White, P, new Rect(6, 1, 8, 16));
                else
                {
                    dc.DrawRectangle(B, null, new Rect(6, 1, 8, 16));
                    dc.DrawEllipse(Brushes.White, null, new Point(10, 9), 2, 2);
                }
                dc.Pop();
            }
        }

        /// <summary>
        /// A Transparent rectangle makes the whole box hit-testable. X and Y each take 4, 8, 12 and
        /// 16, giving a 4 by 4 grid of sixteen OrangeRed dots of radius 1.5.
        /// </summary>
        public void DrawBudget(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));

            for (double Y = 4; Y <= 16; Y += 4)
            {
                for (double X = 4; X <= 16; X += 4)
                {
                    Brush B = Brushes.OrangeRed;
                    dc.DrawEllipse(B, null, new Point(X, Y), 1.5, 1.5);
                }
            }
        }
    }
}
