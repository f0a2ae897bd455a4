/*
 * Draws one of many small vector icons straight onto the element in OnRender, with the IconType
 * property choosing which set of shapes to draw and no template or child visuals involved. The
 * brush, text, state, counter and date properties feed that drawing, and most are registered with
 * AffectsRender so a change triggers a redraw. Several branches write Fill, Stroke, Text or
 * ToolTip back onto the element while drawing, so after a render those values reflect the chosen
 * icon rather than what a caller set. Private helpers draw rotated parts about the centre (10,10)
 * and shared shapes such as pages and fanned receipts. The wait spinner runs by animating Counter
 * between StartWait and StopWait, and setting Position makes SetDatePart switch IconType to Day,
 * Month or Year from the country date format. Two static methods build standalone DrawingImages
 * from the same kind of geometry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Dorleno
{
    /// <summary>
    /// All drawing coordinates assume a 20 by 20 box: the constructor fixes Width and Height at 20,
    /// and OnRender clips every case to the rectangle (0,0,20,20), so any shape reaching past that
    /// square is cut off.
    /// </summary>
    public class IconBox : FrameworkElement
    {
        /// <summary>
        /// Eight opacity steps from full to invisible. The Wait case indexes them by Counter modulo
        /// the array length, so neighbouring dots get successive values and form a fading trail;
        /// StartWait and StopWait derive their counter range from Length (8 × 100 = 800), so
        /// changing the number of entries changes both the trail and the cycle.
        /// </summary>
        public static double[] Opacities = new double[] { 1, 0.9, 0.75, 0.6, 0.4, 0.2, 0.1, 0 };
        /// <summary>
        /// Set by StartWait and cleared by StopWait. While it is false the Wait case draws every
        /// dot at opacity 0, so the icon shows nothing even though it still renders.
        /// </summary>
        public bool WaitStarted;
        /// <summary>
        /// Lets the Close case reset DynamicFill and DynamicStroke on its first render only; on
        /// later renders those values are left to the mouse handlers, so a hover colour survives
        /// redraws.
        /// </summary>
        public bool Started;

        /// <summary>
        /// Default comes from AllColors.LabelBrush; only the RightArrow and LeftArrow cases read
        /// this brush, as the fill of their triangles.
        /// </summary>
        public static DependencyProperty IconForegroundProperty = DependencyProperty.Register("IconForeground", typeof(Brush), typeof(IconBox), new FrameworkPropertyMetadata(AllColors.LabelBrush, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Read only by the List, NumPad and Counter cases, which paint the whole 20 by 20 square
        /// with it before drawing their dots.
        /// </summary>
        public static DependencyProperty IconBackgroundProperty = DependencyProperty.Register("IconBackground", typeof(Brush), typeof(IconBox), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Painted behind every icon except Lead at the start of OnRender; the Lock, New and
        /// Soundex cases also use it as a fill inside their shapes.
        /// </summary>
        public static DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(IconBox), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Hover fill for the Close icon. The mouse handlers and the first Close render set it, and
        /// AffectsRender makes each change redraw the icon.
        /// </summary>
        public Brush DynamicFill
        {
            get { return (Brush)GetValue(DynamicFillProperty); }
            set { SetValue(DynamicFillProperty, value); }
        }
        public static DependencyProperty DynamicFillProperty = DependencyProperty.Register("DynamicFill", typeof(Brush), typeof(IconBox), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Hover pen colour for the Close cross, swapped to white on mouse enter and back to the
        /// label brush on leave.
        /// </summary>
        public Brush DynamicStroke
        {
            get { return (Brush)GetValue(DynamicStrokeProperty); }
            set { SetValue(DynamicStrokeProperty, value); }
        }
        public static DependencyProperty DynamicStrokeProperty = DependencyProperty.Register("DynamicStroke", typeof(Brush), typeof(IconBox), new FrameworkPropertyMetadata(AllColors.LabelBrush, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush IconForeground {
            set { SetValue(IconForegroundProperty, value); }
            get { return (Brush)GetValue(IconForegroundProperty); }
        }
        public Brush IconBackground {
            set { SetValue(IconBackgroundProperty, value); }
            get { return (Brush)GetValue(IconBackgroundProperty); }
        }
        public Brush Background {
            set { SetValue(BackgroundProperty, value); }
            get { return (Brush)GetValue(BackgroundProperty); }
        }
        /// <summary>
        /// Selects the branch of the switch in OnRender. Its default is List, it is registered with
        /// AffectsRender so changing it redraws, and SetDatePart overwrites it whenever Position is
        /// greater than 0.
        /// </summary>
        public IconType IconType {
            set { SetValue(IconTypeProperty, value); }
            get { return (IconType)GetValue(IconTypeProperty); }
        }

        /// <summary>
        /// Unlike most properties, Fill is registered without AffectsRender. Many branches assign
        /// it during render, so a caller's Fill shows only for types that read it without assigning
        /// it first, such as Lock, User, Key and Image.
        /// </summary>
        public Brush Fill {
            set { SetValue(FillProperty, value); }
            get { return (Brush)GetValue(FillProperty); }
        }

        /// <summary>
        /// Brush for the spinner dots, DodgerBlue by default. It has no AffectsRender flag, so a
        /// new value shows at the next redraw, for example the next animated Counter tick.
        /// </summary>
        public Brush WaitColor {
            set { SetValue(WaitColorProperty, value); }
            get { return (Brush)GetValue(WaitColorProperty); }
        }

        /// <summary>
        /// Also registered without AffectsRender, and overwritten during render by many cases,
        /// including Goods, Service, Edit, Search, Account and Check.
        /// </summary>
        public Brush Stroke {
            set { SetValue(StrokeProperty, value); }
            get { return (Brush)GetValue(StrokeProperty); }
        }

        /// <summary>
        /// Width of the general pen WP that OnRender builds before the switch, and of the pens in
        /// cases such as Settings, Delete, Activation and Bill; defaults to 1.5.
        /// </summary>
        public double StrokeWidth {
            set { SetValue(StrokeWidthProperty, value); }
            get { return (double)GetValue(StrokeWidthProperty); }
        }

        /// <summary>
        /// Animated by StartWait. Because it is registered with AffectsRender, each new animated
        /// value redraws the element, and the Wait case turns the value into the spinner phase with
        /// a modulo.
        /// </summary>
        public int Counter {
            set { SetValue(CounterProperty, value); }
            get { return (int)GetValue(CounterProperty); }
        }

        /// <summary>
        /// Defaults to "B". AllocationStatus, Character and Symbol draw it centred; the
        /// Help-family, Caution and Remark cases assign it during render, so a caller's value does
        /// not show for those types.
        /// </summary>
        public string Text {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        /// <summary>
        /// Chooses the colour and tooltip suffix in the AllocationStatus case; any value other than
        /// Partial or Full draws red.
        /// </summary>
        public IconState State {
            set { SetValue(StateProperty, value); }
            get { return (IconState)GetValue(StateProperty); }
        }

        /// <summary>
        /// Put before the allocation wording in the AllocationStatus tooltip, for example "Bill :
        /// Fully Allocated" with the default value.
        /// </summary>
        public string Description {
            set { SetValue(DescriptionProperty, value); }
            get { return (string)GetValue(DescriptionProperty); }
        }

        /// <summary>
        /// Null means the Day, Month and Year cases show the matching part of DateTime.Now, read
        /// again on each render.
        /// </summary>
        public DateTime? Date {
            set { SetValue(DateProperty, value); }
            get { return (DateTime?)GetValue(DateProperty); }
        }

        /// <summary>
        /// Values 1, 2 and 3 pick which field of the country date format this box shows. The change
        /// callback runs SetDatePart, which leaves IconType alone for 0 or below.
        /// </summary>
        public int Position {
            set { SetValue(PositionProperty, value); }
            get { return (int)GetValue(PositionProperty); }
        }

        /// <summary>
        /// Defaults to true. When it is false, the Goods case and the SelectColumn, ContraEntry and
        /// StockTransfer case first draw a rounded ButtonBackground tile behind the shape.
        /// </summary>
        public bool NoBackground {
            set { SetValue(NoBackgroundProperty, value); }
            get { return (bool)GetValue(NoBackgroundProperty); }
        }

        public static DependencyProperty IconTypeProperty = DependencyProperty.Register("IconType", typeof(IconType), typeof(IconBox), new FrameworkPropertyMetadata(IconType.List, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Fill, WaitColor, Stroke and StrokeWidth carry no AffectsRender flag, so setting any of
        /// them alone does not invalidate the visual; OnRender's own assignments to Fill and Stroke
        /// therefore do not schedule another render.
        /// </summary>
        public static DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(IconBox), new FrameworkPropertyMetadata(Brushes.Transparent));
        public static DependencyProperty WaitColorProperty = DependencyProperty.Register("WaitColor", typeof(Brush), typeof(IconBox), new FrameworkPropertyMetadata(Brushes.DodgerBlue));
        public static DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(IconBox), new FrameworkPropertyMetadata(Brushes.DarkSlateGray));
        public static DependencyProperty StrokeWidthProperty = DependencyProperty.Register("StrokeWidth", typeof(double), typeof(IconBox), new FrameworkPropertyMetadata(1.5));
        /// <summary>
        /// Counter defaults to 0, which with WaitStarted false draws the spinner with every dot
        /// invisible.
        /// </summary>
        public static DependencyProperty CounterProperty = DependencyProperty.Register("Counter", typeof(int), typeof(IconBox), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(IconBox), new FrameworkPropertyMetadata("B", FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(IconState), typeof(IconBox), new FrameworkPropertyMetadata(IconState.None, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(IconBox), new FrameworkPropertyMetadata("Bill", FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime?), typeof(IconBox), new FrameworkPropertyMetadata((DateTime?)null, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// OnPositionChanged is attached here, so every change to Position goes through SetDatePart
        /// and may switch IconType.
        /// </summary>
        public static DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(int), typeof(IconBox), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender, OnPositionChanged));
        public static DependencyProperty NoBackgroundProperty = DependencyProperty.Register("NoBackground", typeof(bool), typeof(IconBox), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The property is registered on IconBox, so obj is an IconBox here. SetDatePart may change
        /// IconType, and that redraws through its AffectsRender flag.
        /// </summary>
        private static void OnPositionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as IconBox).SetDatePart();
        }

        /// <summary>
        /// Builds the same globe-and-swoosh image as the Dorleno case of OnRender as a standalone
        /// DrawingImage. It is for use outside an IconBox, for example as a window or menu image.
        /// </summary>
        public static DrawingImage GetIcon()
        {
            // A circle of radius 10 centred at (10,10) covers the whole 20 by 20 area, as the
            // Dorleno case in OnRender does.
            EllipseGeometry e1 = new EllipseGeometry();
            e1.Center = new Point(10, 10);
            e1.RadiusX = 10;
            e1.RadiusY = 10;

            GeometryDrawing gd1 = new GeometryDrawing();
            // Radial shading with its highlight toward the upper right, matching the on-screen
            // Dorleno icon.
            gd1.Brush = RGBrush.GetBrush(Colors.Beige, Colors.Gray, 0.5, new Point(0.8, 0.2));
            // No pen, so the circle's edge is only where its shading ends.
            gd1.Pen = null;
            gd1.Geometry = e1;

            DrawingGroup dg = new DrawingGroup();
            dg.Children.Add(gd1);


            // The control points lie well above and below the circle, giving an S-shaped curve
            // from (-1,10) to (21,10) that starts and ends one unit outside the circle, so the
            // white line crosses its edge.
            BezierSegment arc = new BezierSegment();
            arc.Point1 = new Point(7.5, -5);
            arc.Point2 = new Point(12.5, 25);
            arc.Point3 = new Point(21, 10);

            PathFigure figure = new PathFigure();
            figure.StartPoint = new Point(-1, 10);
            figure.Segments.Add(arc);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(figure);

            GeometryDrawing gd = new GeometryDrawing();
            // The curve is an open figure; the transparent brush fills nothing, so only the 1-wide
            // white pen line shows.
            gd.Brush = Brushes.Transparent;
            gd.Pen = new Pen(Brushes.White, 1);
            gd.Geometry = pathGeometry;

            dg.Children.Add(gd);

            // The object initializer replaces the drawing passed to the constructor with the whole
            // group, so the image holds both the circle and the curve. A DrawingImage takes its
            // size from the drawing's bounds, which the curve pushes slightly past the 0–20 range.
            return new DrawingImage(gd) { Drawing = dg };
        }

        /// <summary>
        /// Builds a 20 by 20 checkbox image, with the check mark drawn only when IsChecked is true,
        /// which it is by default.
        /// </summary>
        public static DrawingImage GetCheckIcon(Boolean IsChecked = true)
        {
            DrawingGroup dg = new DrawingGroup();

            // An invisible rectangle covering (0,0)–(20,20) fixes the drawing's bounds, so checked
            // and unchecked images come out the same size and the box stays at the same offset;
            // without it the bounds would shrink to the inner box.
            GeometryDrawing gd = new GeometryDrawing();
            gd.Brush = Brushes.Transparent;
            gd.Pen = new Pen(Brushes.Transparent, 1);
            RectangleGeometry r1 = new RectangleGeometry(new Rect(0, 0, 20, 20));
            gd.Geometry = r1;
            dg.Children.Add(gd);

            gd = new GeometryDrawing();
            gd.Brush = Brushes.GhostWhite;
            gd.Pen = new Pen(Brushes.SaddleBrown, 0.5);
            // Inner box inset by 2 on each side with corner radius 4, filled GhostWhite with a
            // thin SaddleBrown edge.
            RectangleGeometry r2 = new RectangleGeometry(new Rect(2, 2, 16, 16), 4, 4);
            gd.Geometry = r2;
            dg.Children.Add(gd);

            // The long stroke runs from (8.5,13.5) up to (14,7) and the short one from (8.75,13.5)
            // to (5.25,11.25). Their 2-wide pens overlap at the bottom so the check reads as one
            // joined mark.
            if (IsChecked)
            {
                gd = new GeometryDrawing();
                gd.Brush = Brushes.Transparent;
                gd.Pen = new Pen(Brushes.SaddleBrown, 2);
                LineGeometry l1 = new LineGeometry();
                l1.StartPoint = new Point(8.5, 13.5);
                l1.EndPoint = new Point(14, 7);
                gd.Geometry = l1;
                dg.Children.Add(gd);

                gd = new GeometryDrawing();
                gd.Brush = Brushes.Transparent;
                gd.Pen = new Pen(Brushes.SaddleBrown, 2);
                LineGeometry l2 = new LineGeometry();
                l2.StartPoint = new Point(8.75, 13.5);
                l2.EndPoint = new Point(5.25, 11.25);
                gd.Geometry = l2;
                dg.Children.Add(gd);
            }
            // As in GetIcon, the initializer swaps in the whole group, so the image includes the
            // frame and every stroke added above.
            return new DrawingImage(gd) { Drawing = dg };
        }

        /// <summary>
        /// Sets the fixed size and the bindings and events each instance needs; drawing itself
        /// happens only in OnRender.
        /// </summary>
        public IconBox()
        {
            // Matches the 20-unit coordinates used throughout OnRender. The Slide, TreePlus and
            // TreeMinus cases later change the size to 16 while rendering.
            Width = 20;
            Height = 20;
            // Not focusable, so keyboard navigation passes over the icon.
            Focusable = false;
            // Snapping to device pixels keeps the thin straight lines sharp at this small size.
            SnapsToDevicePixels = true;
            // IsEnabled follows IsInteractive on the nearest DGrid ancestor (AncestorLevel 1).
            // Outside such an ancestor the binding finds no source and IsEnabled keeps its
            // default.
            SetBinding(IsEnabledProperty, new Binding("IsInteractive")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DGrid), 1)
            });
            // How long tooltips stay open comes from CommonProperties, shared with whatever else
            // reads that value.
            ToolTipService.SetShowDuration(this, CommonProperties.ToolTipDuration);
            // Only MouseEnter and MouseLeave change the drawing, and only for the Close icon.
            this.Loaded += IconBox_Loaded;
            this.MouseEnter += IconBox_MouseEnter;
            this.MouseLeave += IconBox_MouseLeave;
        }
        /// <summary>
        /// Restores the resting Close colours: a transparent background and a label-coloured cross.
        /// Both are AffectsRender properties, so the icon redraws.
        /// </summary>
        private void IconBox_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.IconType == IconType.Close)
            {
                this.DynamicFill = Brushes.Transparent;
                DynamicStroke = AllColors.LabelBrush;
            }
        }

        /// <summary>
        /// Hover look for the Close icon: red tile, white cross. Other icon types ignore hover.
        /// </summary>
        private void IconBox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.IconType == IconType.Close)
            {
                this.DynamicFill = Brushes.Red;
                this.DynamicStroke = Brushes.White;
            }
        }
        void IconBox_Loaded(object sender, RoutedEventArgs e)
        {
            var Cr = this.IconType;
        }
        /// <summary>
        /// Draws in fixed coordinates regardless of ActualWidth and ActualHeight, except where text
        /// is centred or a clip is computed from them, so text and shapes line up only when the box
        /// is laid out at 20 by 20.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // General pen used by cases that do not build their own, such as Lock, Mail,
            // Notification, Connection, Update, Right, Left, Next, Previous and Soundex; several
            // other cases replace it.
            Pen WP = new Pen(Settings.Global.DarkSlateGray, StrokeWidth);
            // Only the Color case uses this, reusing one variable for each of its four squares.
            Rect R;
            // The background goes down before the clip and the switch, so every icon sits on
            // Background except Lead, which stays transparent.
            dc.DrawRectangle(this.IconType == IconType.Lead ? Brushes.Transparent : Background, null, new Rect(new Point(0, 0), new Size(20, 20)));
            // This clip is removed by the single dc.Pop() after the switch. Each case must
            // therefore pop everything it pushes, or that final Pop removes the wrong entry and
            // the clip stays in force.
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, 20, 20)));


            // There is no default branch: an IconType without a case draws only the background
            // rectangle.
            switch (this.IconType)
            {
                // Three vertical lines at x 7, 10 and 13; the middle one is raised to span 3–15
                // while the outer ones span 7–17.
                case IconType.Lead:
                    WP = new Pen(Brushes.DodgerBlue, 1);
                    dc.DrawLine(WP, new Point(7, 7), new Point(7, 17));
                    dc.DrawLine(WP, new Point(10, 3), new Point(10, 15));
                    dc.DrawLine(WP, new Point(13, 7), new Point(13, 17));
                    break;
                // The same circle and curve that GetIcon builds; the two look alike only as long
                // as their coordinates are edited together.
                case IconType.Dorleno:
                    EllipseGeometry e1 = new EllipseGeometry();
                    e1.Center = new Point(10, 10);
                    e1.RadiusX = 10;
                    e1.RadiusY = 10;
                    dc.DrawGeometry(RGBrush.GetBrush(Colors.Beige, Colors.Gray, 0.5, new Point(0.8, 0.2)), null, e1);

                    BezierSegment arc = new BezierSegment();
                    arc.Point1 = new Point(7.5, -5);
                    arc.Point2 = new Point(12.5, 25);
                    arc.Point3 = new Point(21, 10);

                    PathFigure figure = new PathFigure();
                    figure.StartPoint = new Point(-1, 10);
                    figure.Segments.Add(arc);

                    PathGeometry pathGeometry = new PathGeometry();
                    pathGeometry.Figures.Add(figure);

                    dc.DrawGeometry(Brushes.Transparent, new Pen(Brushes.White, 1), pathGeometry);
                    break;
                // Lock body 10 by 6 at (5,9), with shackle posts at x 7 and 13 running up to y
                // 4.5. The arc from (7,5) to (13,5) has radius 5 over a 6-wide chord, so it bulges
                // up by 5 − √(25 − 9) = 1, topping out at y 4 and overlapping the posts by half a
                // unit.
                case IconType.Lock:
                    dc.DrawRectangle(this.Fill, WP, new Rect(new Point(5, 9), new Size(10, 6)));
                    dc.DrawLine(WP, new Point(7, 9), new Point(7, 4.5));
                    dc.DrawLine(WP, new Point(13, 9), new Point(13, 4.5));
                    PathGeometry pg = new PathGeometry();
                    PathFigure pf = new PathFigure();
                    pf.StartPoint = new Point(7, 5);
                    ArcSegment arcSegment = new ArcSegment();
                    arcSegment.Point = new Point(13, 5);
                    arcSegment.Size = new Size(5, 5);
                    arcSegment.IsLargeArc = false;
                    arcSegment.SweepDirection = SweepDirection.Clockwise;
                    pf.Segments.Add(arcSegment);
                    pg.Figures.Add(pf);
                    dc.DrawGeometry(this.Background, WP, pg);
                    break;
                // Fill is reassigned on every render, so a caller's Fill is replaced. The white
                // plus is two bars, 8 by 2 and 2 by 8, both centred on (10,10).
                case IconType.ZoomIn:
                    this.Fill = RGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, 0.4, new Point(0.7, 0.3));
                    dc.DrawEllipse(this.Fill, null, new Point(10, 10), 10, 10);
                    dc.DrawRectangle(Brushes.White, null, new Rect(6, 9, 8, 2));
                    dc.DrawRectangle(Brushes.White, null, new Rect(9, 6, 2, 8));
                    break;
                // Same disc as ZoomIn with only the horizontal bar, 7 wide from x 6.5 to 13.5.
                case IconType.ZoomOut:
                    this.Fill = RGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, 0.4, new Point(0.7, 0.3));
                    dc.DrawEllipse(this.Fill, null, new Point(10, 10), 10, 10);
                    dc.DrawRectangle(Brushes.White, null, new Rect(6.5, 9, 7, 2));
                    break;
                // House-shaped envelope with its peak at (10,4). The path goes over its first edge
                // again at the end, so the starting corner gets a line join rather than two loose
                // line ends; many paths below end the same way.
                case IconType.Mail:
                    // Locals such as pg1, pfcc, p and P1 are declared in one case and reused in
                    // later ones; C# scopes them to the whole switch, and each case assigns them
                    // before reading, so moving or removing a declaring case breaks later cases at
                    // compile time.
                    PathGeometry pg1 = new PathGeometry();
                    PathFigureCollectionConverter pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 3,8 L 3,16 17,16, 17,8 10,4 3,8 3,16");
                    dc.DrawGeometry(this.Fill, WP, pg1);
                    PathGeometry pg2 = new PathGeometry();
                    PathFigureCollectionConverter pfcc1 = new PathFigureCollectionConverter();
                    pg2.Figures = (PathFigureCollection)pfcc1.ConvertFromString("M 5,9 L 10,12 15,9 5,9 10,12");
                    dc.DrawGeometry(Brushes.DarkSlateGray, WP, pg2);
                    // ToolTips are assigned while rendering, so they take effect after the first
                    // draw, and types that set none keep whatever an earlier render or a caller
                    // assigned.
                    this.ToolTip = "e-Mail";
                    break;
                // The outline has a cut corner from (12,4) to (16,8). The two open white sub-paths
                // have no pen, and filling treats each as closed, which gives the two solid
                // panels.
                case IconType.Save:
                    Pen p = new Pen(this.Stroke, 0.75);
                    PathGeometry pg3 = new PathGeometry();
                    PathFigureCollectionConverter pfcc2 = new PathFigureCollectionConverter();
                    pg3.Figures = (PathFigureCollection)pfcc2.ConvertFromString("M 4,4 L 4,16 16,16, 16,8 12,4 4,4 4,16");
                    dc.DrawGeometry(Brushes.DarkCyan, null, pg3);
                    PathGeometry pg4 = new PathGeometry();
                    PathFigureCollectionConverter pfcc3 = new PathFigureCollectionConverter();
                    pg4.Figures = (PathFigureCollection)pfcc3.ConvertFromString("M 11.5,5 L 11.5,8 8,8 8,5 M 13,15 L 13,12 7,12 7,15");
                    dc.DrawGeometry(Brushes.White, null, pg4);
                    break;
                // WP is nulled so the squares get no outline. Four 6 by 6 squares sit at 3–9 and
                // 11–17 on each axis, leaving a 2-unit gap between them.
                case IconType.Color:
                    WP = null;
                    R = new Rect(3, 3, 6, 6);
                    dc.DrawRectangle(Brushes.Red, WP, R);
                    R = new Rect(3, 11, 6, 6);
                    dc.DrawRectangle(Brushes.Gold, WP, R);
                    R = new Rect(11, 3, 6, 6);
                    dc.DrawRectangle(Brushes.Green, WP, R);
                    R = new Rect(11, 11, 6, 6);
                    dc.DrawRectangle(Brushes.DodgerBlue, WP, R);
                    this.ToolTip = "Choose Color";
                    break;
                // WP becomes a thin DarkCyan pen for the two paper sheets. The open body path is
                // filled as if closed, and the lower sheet is drawn after it so it overlaps the
                // body.
                case IconType.Print:
                    WP = new Pen(Brushes.DarkCyan, 0.25);
                    PathGeometry pg5 = new PathGeometry();
                    PathFigureCollectionConverter pfcc4 = new PathFigureCollectionConverter();
                    pg5.Figures = (PathFigureCollection)pfcc4.ConvertFromString("M 6,15 L 2,15 2,9 18,9 18,15 14,15");
                    dc.DrawGeometry(Settings.Global.SaddleBrown, null, pg5);
                    dc.DrawRectangle(Brushes.LightGray, WP, new Rect(new Point(6, 12), new Size(8, 5)));
                    dc.DrawRectangle(Brushes.LightGray, WP, new Rect(new Point(6, 3), new Size(8, 6)));
                    break;
                // Fill comes from the caller; with its Transparent default only the white head and
                // shoulders show. The arc's 12-wide chord equals its diameter, so it is a half
                // disc from (4,16) to (16,16) rising to y 10.
                case IconType.User:
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));
                    dc.DrawEllipse(this.Fill, null, new Point(10, 10), 10, 10);
                    dc.DrawEllipse(Brushes.White, null, new Point(10, 6.5), 3, 3);
                    PathGeometry pg6 = new PathGeometry();
                    PathFigure pf1 = new PathFigure();
                    pf1.StartPoint = new Point(4, 16);
                    ArcSegment arcSegment1 = new ArcSegment();
                    arcSegment1.Point = new Point(16, 16);
                    arcSegment1.Size = new Size(6, 6);
                    arcSegment1.IsLargeArc = false;
                    arcSegment1.SweepDirection = SweepDirection.Clockwise;
                    pf1.Segments.Add(arcSegment1);
                    pg6.Figures.Add(pf1);
                    dc.DrawGeometry(Brushes.White, null, pg6);
                    break;
                // The whole globe is rotated −18° about the centre, and the circular clip keeps
                // the long meridian arcs inside it. The two Pops at the end remove the clip, then
                // the rotation, leaving the stack balanced.
                case IconType.Net:
                    dc.PushTransform(new RotateTransform(-18, 10, 10));
                    this.Fill = Brushes.Transparent;
                    Pen P1 = new Pen(Settings.Global.LabelBrush, 0.5);
                    dc.DrawEllipse(this.Fill, P1, new Point(10, 10), 9.75, 9.75);
                    dc.PushClip(new EllipseGeometry(new Point(10, 10), 10, 10));
                    // The two meridians go from top to bottom on 40 by 20 ellipses, one bowing
                    // each way. The latitude from (0,5) sweeps counterclockwise and the one from
                    // (0,15) clockwise, so both bow toward the equator at y 10.
                    PathGeometry pg7 = new PathGeometry();
                    PathFigure pf2 = new PathFigure();
                    pf2.StartPoint = new Point(10, 0);
                    ArcSegment arcSegment2 = new ArcSegment();
                    arcSegment2.Point = new Point(10, 20);
                    arcSegment2.Size = new Size(40, 20);
                    arcSegment2.IsLargeArc = false;
                    arcSegment2.SweepDirection = SweepDirection.Clockwise;
                    pf2.Segments.Add(arcSegment2);
                    pg7.Figures.Add(pf2);
                    pf2 = new PathFigure();
                    pf2.StartPoint = new Point(10, 20);
                    arcSegment2 = new ArcSegment();
                    arcSegment2.Point = new Point(10, 0);
                    arcSegment2.Size = new Size(40, 20);
                    arcSegment2.IsLargeArc = false;
                    arcSegment2.SweepDirection = SweepDirection.Clockwise;
                    pf2.Segments.Add(arcSegment2);
                    pg7.Figures.Add(pf2);
                    pf2 = new PathFigure();
                    pf2.StartPoint = new Point(0, 5);
                    arcSegment2 = new ArcSegment();
                    arcSegment2.Point = new Point(20, 5);
                    arcSegment2.Size = new Size(30, 20);
                    arcSegment2.IsLargeArc = false;
                    arcSegment2.SweepDirection = SweepDirection.Counterclockwise;
                    pf2.Segments.Add(arcSegment2);
                    pg7.Figures.Add(pf2);
                    pf2 = new PathFigure();
                    pf2.StartPoint = new Point(0, 15);
                    arcSegment2 = new ArcSegment();
                    arcSegment2.Point = new Point(20, 15);
                    arcSegment2.Size = new Size(30, 20);
                    arcSegment2.IsLargeArc = false;
                    arcSegment2.SweepDirection = SweepDirection.Clockwise;
                    pf2.Segments.Add(arcSegment2);
                    pg7.Figures.Add(pf2);
                    dc.DrawGeometry(this.Fill, P1, pg7);
                    dc.DrawLine(P1, new Point(0, 10), new Point(20, 10));
                    dc.DrawLine(P1, new Point(10, 0), new Point(10, 20));
                    dc.Pop();
                    dc.Pop();
                    break;
                // A 2.5-radius hub plus eight DrawArc notches at 0, 45 … 315 degrees. The loop
                // stops below 360 so no notch is drawn twice; the colour follows Settings.IsDark.
                case IconType.Settings:
                    WP = new Pen(Settings.IsDark ? Brushes.Chocolate : Brushes.SaddleBrown, this.StrokeWidth);
                    dc.DrawEllipse(Brushes.Transparent, WP, new Point(10, 10), 2.5, 2.5);
                    for (double i = 0; i < 360; i += 45)
                    {
                        DrawArc(dc, i, WP);
                    }
                    break;
                // Stroke is reassigned to the golden brush on each render, so the wheel and basket
                // lines always use it whatever the caller set. The path draws the handle and
                // basket line of the cart.
                case IconType.Goods:
                    if (!this.NoBackground) dc.DrawRoundedRectangle(Settings.Global.ButtonBackground, null, new Rect(new Point(0, 0), new Size(20, 20)), 4, 4);
                    this.Stroke = AllColors.GoldenBrush;
                    PathGeometry pg8 = new PathGeometry();
                    PathFigureCollectionConverter pfcc5 = new PathFigureCollectionConverter();
                    pg8.Figures = (PathFigureCollection)pfcc5.ConvertFromString("M 3,3 L 6,3 8,13 16,13, 17,7");
                    WP = new Pen(AllColors.GoldenBrush, 2);
                    dc.DrawGeometry(this.Fill, WP, pg8);
                    P1 = new Pen(Stroke, 0.5);
                    dc.DrawEllipse(Brushes.Transparent, P1, new Point(10, 16), 1.5, 1.5);
                    dc.DrawEllipse(Brushes.Transparent, P1, new Point(15, 16), 1.5, 1.5);
                    P1 = new Pen(Stroke, 0.5);
                    dc.DrawLine(P1, new Point(8.5, 9), new Point(15.5, 9));
                    dc.DrawLine(P1, new Point(9.25, 10.75), new Point(14.75, 10.75));
                    break;
                // In the path, points after an M with no command letter are implicit line
                // segments. The drawing is rotated +45° and a second part −45° about the centre,
                // so the two tools cross.
                case IconType.Service:
                    this.Stroke = AllColors.GoldenBrush;
                    WP = new Pen(Stroke, StrokeWidth);
                    PathGeometry pg9 = new PathGeometry();
                    PathFigureCollectionConverter pfcc6 = new PathFigureCollectionConverter();
                    pg9.Figures = (PathFigureCollection)pfcc6.ConvertFromString("M 8.5,3 8.5,4 9.5,5 10.5,5 11.5,4 11.5,3 M 10,5 L 10,15 M 8.5,17 L 8.5,16 9.5,15 10.5,15 11.5,16 11.5,17");
                    dc.PushTransform(new RotateTransform(45, 10, 10));
                    dc.DrawGeometry(this.Fill, WP, pg9);
                    dc.Pop();
                    dc.PushTransform(new RotateTransform(-45, 10, 10));
                    dc.DrawRectangle(Stroke, null, new Rect(new Point(8.5, 13), new Size(3, 5)));
                    Pen P2 = new Pen(Stroke, 1);
                    dc.DrawLine(P2, new Point(10, 13), new Point(10, 5));
                    P2 = new Pen(Stroke, 2);
                    dc.DrawLine(P2, new Point(10, 5), new Point(10, 3));
                    dc.Pop();
                    break;
                // The loop runs 0, 40 … 360, ten bars with the first and last coinciding, so nine
                // distinct spokes. The radius-8 disc drawn next hides them except for their tips
                // between radius 8 and 9.5, which show as teeth.
                case IconType.Options:
                    this.Stroke = Settings.Global.GeneralHighlight;
                    P1 = new Pen(Stroke, 3);
                    for (double i = 0; i <= 360; i += 40)
                    {
                        DrawLongerBar(dc, i, P1);
                    }
                    dc.DrawEllipse(Stroke, null, new Point(10, 10), 8, 8);
                    dc.DrawEllipse(Settings.Global.White, null, new Point(10, 10), 2.5, 2.5);
                    P1 = new Pen(Settings.Global.White, 0.5);
                    dc.DrawEllipse(Brushes.Transparent, P1, new Point(10, 10), 4.5, 4.5);
                    break;
                // The clip rounds off the striped panel. Stripes sit at i + 0.3 for i = 2, 4 … 16:
                // eight bars 1.4 high. The two Pops remove the opacity and then the clip.
                case IconType.Export:
                    dc.PushClip(new RectangleGeometry(new Rect(1, 2, 18, 16), 3, 3));
                    for (double i = 2; i < 18; i += 2)
                    {
                        dc.DrawRectangle(Brushes.Green, null, new Rect(1, i + 0.3, 18, 1.4));
                    }
                    FormattedText ft = Utility.GetFormattedText("X", Brushes.White, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Times New Roman", 12);
                    dc.PushOpacity(0.85);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    dc.Pop();
                    dc.Pop();
                    this.ToolTip = "Export";
                    break;
                // Front page is a closed 8 by 10 rectangle filled with Settings.Global.White; the
                // second sub-path is an open L-shape, the edge of a back page showing above and
                // right of it.
                case IconType.Copy:
                    P1 = new Pen(Settings.Global.LabelBrush, 1);
                    PathGeometry pg10 = new PathGeometry();
                    PathFigureCollectionConverter pfcc7 = new PathFigureCollectionConverter();
                    pg10.Figures = (PathFigureCollection)pfcc7.ConvertFromString("M 4,8 L 4,18 12,18 12,8 4,8 4,18 M 9,6 L 9,3 17,3, 17,13 14,13");
                    dc.DrawGeometry(Settings.Global.White, P1, pg10);
                    break;
                // A large arc from (8,6) to (12,6) with radius 6 goes the long way round, leaving
                // a 4-unit gap at the top through which the vertical line from y 3 to 11 passes.
                case IconType.Reset:
                    P1 = new Pen(Settings.Global.SaddleBrown, 2);
                    PathGeometry pg11 = new PathGeometry();
                    PathFigure pf3 = new PathFigure();
                    pf3.StartPoint = new Point(8, 6);
                    ArcSegment arcSegment3 = new ArcSegment();
                    arcSegment3.Point = new Point(12, 6);
                    arcSegment3.Size = new Size(6, 6);
                    arcSegment3.IsLargeArc = true;
                    arcSegment3.SweepDirection = SweepDirection.Counterclockwise;
                    pf3.Segments.Add(arcSegment3);
                    pg11.Figures.Add(pf3);
                    dc.DrawGeometry(this.Fill, P1, pg11);
                    dc.DrawLine(P1, new Point(10, 3), new Point(10, 11));
                    this.ToolTip = "Reset";
                    break;
                // Three 16 by 5 boxes stacked at y 0.5, 7.5 and 14.5, each with a short line at x
                // 13–16 through its middle.
                case IconType.Server:
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 2,0.5 L 18,0.5 18,5.5 2,5.5 2,0.5 18,0.5 M 2,7.5 L 18,7.5 18,12.5 2,12.5 2,7.5 18,7.5 M 2,14.5 L 18,14.5 18,19.5 2,19.5 2,14.5 18,14.5 M 13,3.5 L 16,3.5 M 13,10.5 L 16,10.5 M 13,17.5 L 16,17.5");
                    P1 = new Pen(Settings.Global.DarkSlateGray, 1);
                    dc.DrawGeometry(this.Fill, P1, pg1);
                    this.ToolTip = "Server";
                    break;
                // Bubble body plus a small triangular tail below its left side, both solid
                // DodgerBlue.
                case IconType.Message:
                    dc.DrawRoundedRectangle(Brushes.DodgerBlue, null, new Rect(4, 4, 12, 9), 2, 2);
                    PathGeometry pg12 = new PathGeometry();
                    PathFigureCollectionConverter pfcc8 = new PathFigureCollectionConverter();
                    pg12.Figures = (PathFigureCollection)pfcc8.ConvertFromString("M 6,13 L 10,13, 6,16.5 6,13 10,13");
                    dc.DrawGeometry(Brushes.DodgerBlue, null, pg12);
                    break;
                // A triangular flag filled with Stroke and outlined with the general pen, plus a
                // pole from (4,4) down to (8,18).
                case IconType.Notification:
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 4,4 L 16,4 6.25,12 4,4 16,4");
                    dc.DrawGeometry(Stroke, WP, pg1);

                    dc.DrawLine(WP, new Point(4, 4), new Point(8, 18));
                    this.ToolTip = "Notifications";
                    break;
                // Page outline with a folded corner, filled with Background and outlined with a
                // 1-wide Stroke pen.
                case IconType.New:
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 5,4 L 5,16 15,16, 15,8 12,4 5,4 5,16 M 12,4 L 12,8 15,8");
                    p = new Pen(Stroke, 1);
                    dc.DrawGeometry(Background, p, pg1);
                    break;
                // The pivot ring sits at (10,12); each blade and its handle ring is rotated ±38°
                // about that pivot, so the blades open symmetrically.
                case IconType.Cut:
                    Pen SP = new Pen(Stroke, 0.1);
                    Pen P3 = new Pen(Stroke, 1);
                    dc.DrawEllipse(Fill, P3, new Point(10, 12), 1.5, 1.5);
                    dc.PushTransform(new RotateTransform(-38, 10, 12));
                    dc.DrawEllipse(Fill, P3, new Point(10, 16.75), 2.25, 2.25);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 9,10 L 9,5 10,2 11,2 11,10 9,10 9,5");
                    dc.DrawGeometry(Stroke, SP, pg1);
                    dc.Pop();
                    dc.PushTransform(new RotateTransform(38, 10, 12));
                    dc.DrawEllipse(Fill, P3, new Point(10, 16.75), 2.25, 2.25);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 9,10 L 9,2 10,2 11,5 11,10 9,10 9,2");
                    dc.DrawGeometry(Stroke, SP, pg1);
                    dc.Pop();
                    this.ToolTip = "Cut";
                    break;
                // A SaddleBrown board with a WhiteSmoke sheet and five ruled lines; the pencil is
                // rotated −30° about (12.75,9.6) to lie across the sheet.
                case IconType.Edit:
                    this.Stroke = Brushes.DarkSlateGray;
                    dc.DrawRectangle(Brushes.SaddleBrown, null, new Rect(1, 1, 14, 18));
                    dc.DrawRectangle(Brushes.WhiteSmoke, null, new Rect(3, 3, 10, 14));
                    P1 = new Pen(Stroke, 0.5);
                    dc.DrawLine(P1, new Point(4, 6), new Point(12, 6));
                    dc.DrawLine(P1, new Point(4, 8), new Point(12, 8));
                    dc.DrawLine(P1, new Point(4, 10), new Point(12, 10));
                    dc.DrawLine(P1, new Point(4, 12), new Point(12, 12));
                    dc.DrawLine(P1, new Point(4, 14), new Point(12, 14));
                    dc.PushTransform(new RotateTransform(-30, 12.75, 9.6));
                    dc.DrawEllipse(Stroke, P1, new Point(18, 9), 1, 1);
                    dc.DrawRectangle(Stroke, P1, new Rect(8, 8, 10, 2));
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 8,8 L 8,10 6,9 8,8, 8,10");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    dc.Pop();
                    break;
                // The clip removes a 4 by 3 slot at (16,8.5) from the radius-4 head at (15,10),
                // which shows as the jaw opening. The two Pops remove the clip and then the
                // rotation.
                case IconType.Wrench:
                    P1 = new Pen(Stroke, 0.5);
                    dc.PushTransform(new RotateTransform(-40, 10, 10));
                    CombinedGeometry cg = new CombinedGeometry();
                    cg.Geometry1 = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
                    cg.Geometry2 = new RectangleGeometry(new Rect(16, 8.5, 4, 3));
                    cg.GeometryCombineMode = GeometryCombineMode.Exclude;
                    dc.PushClip(cg);
                    dc.DrawRectangle(Stroke, P1, new Rect(1.5, 8.5, 14, 3));
                    dc.DrawEllipse(Stroke, P1, new Point(1.5, 10), 1.3, 1.5);
                    dc.DrawEllipse(Stroke, P1, new Point(15, 10), 4, 4);
                    dc.Pop();
                    dc.Pop();
                    break;
                // The radius-3 inner arc is clipped to the rectangle (0,0,12,8), so only its
                // upper-left quarter shows as a highlight. The handle is rotated −45° about the
                // lens centre, with a thicker pen for its last three units.
                case IconType.Search:
                    Stroke = Settings.Global.SaddleBrown;
                    P1 = new Pen(Stroke, 0.75);
                    dc.DrawEllipse(null, P1, new Point(10, 8), 5, 5);
                    dc.PushClip(new RectangleGeometry(new Rect(0, 0, 12, 8)));
                    dc.DrawEllipse(null, P1, new Point(10, 8), 3, 3);
                    dc.Pop();

                    dc.PushTransform(new RotateTransform(-45, 10, 8));
                    P1 = new Pen(Stroke, 1);
                    dc.DrawLine(P1, new Point(10, 13), new Point(10, 19));

                    P1 = new Pen(Stroke, 1.75);
                    dc.DrawLine(P1, new Point(10, 16), new Point(10, 19));

                    dc.Pop();
                    break;
                // Delete and Error share one drawing: a red circle of radius 9 and two 12-long
                // diagonals made by rotating one horizontal line ±45°.
                case IconType.Delete:
                case IconType.Error:
                    WP = new Pen(Brushes.Red, StrokeWidth);
                    dc.DrawEllipse(Brushes.Transparent, WP, new Point(10, 10), 9, 9);
                    dc.PushTransform(new RotateTransform(-45, 10, 10));
                    dc.DrawLine(WP, new Point(4, 10), new Point(16, 10));
                    dc.Pop();
                    dc.PushTransform(new RotateTransform(45, 10, 10));
                    dc.DrawLine(WP, new Point(4, 10), new Point(16, 10));
                    dc.Pop();
                    break;
                // Two solid puffs plus a third above them drawn at 70% opacity, so the overlap
                // shows lighter.
                case IconType.Cloud:
                    dc.DrawEllipse(Brushes.DodgerBlue, null, new Point(6, 12), 6, 5);
                    dc.DrawEllipse(Brushes.DodgerBlue, null, new Point(13, 13), 5, 4);
                    dc.PushOpacity(0.7);
                    dc.DrawEllipse(Brushes.DodgerBlue, null, new Point(10, 8), 6, 5);
                    dc.Pop();
                    break;
                // Example with Counter 10: Pos = 10 % 8 = 2, so the dot at 360° gets 0.75, 315°
                // gets 0.6, and after index 7 Pos wraps to 0, giving 90° full opacity. As Counter
                // grows the fully opaque dot moves clockwise with the fading trail behind it. The
                // ninth step, at 0°, lands on the top dot again with the index it started with.
                case IconType.Wait:
                    int Pos = Counter % Opacities.Length;
                    for (double i = 360; i >= 0; i -= 45)
                    {
                        DrawCircle(dc, i, WaitColor, WaitStarted ? Opacities[Pos] : 0);
                        if (++Pos >= Opacities.Length) Pos = 0;
                    }
                    break;
                // Right and Left are the same filled triangle mirrored, tip at x 13 or 7, outlined
                // with the general pen.
                case IconType.Right:
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 7,6 L 13,10 7,14 7,6, 13,10");
                    dc.DrawGeometry(Settings.Global.DarkSlateGray, WP, pg1);
                    break;
                case IconType.Left:
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 13,6 L 7,10 13,14 13,6, 7,10");
                    dc.DrawGeometry(Settings.Global.DarkSlateGray, WP, pg1);
                    break;
                // A large arc from (15,8) to (15,12) leaves a 4-unit gap on the right. The
                // arrowhead is rotated −40° about its tip at (15,8) and nudged 0.2 right; the two
                // Pops undo the rotation and then the shift.
                case IconType.Refresh:
                    PathGeometry pg13 = new PathGeometry();
                    PathFigure pf4 = new PathFigure();
                    pf4.StartPoint = new Point(15, 8);
                    ArcSegment arcSegment4 = new ArcSegment();
                    arcSegment4.Point = new Point(15, 12);
                    arcSegment4.Size = new Size(6, 6);
                    arcSegment4.IsLargeArc = true;
                    arcSegment4.SweepDirection = SweepDirection.Counterclockwise;
                    pf4.Segments.Add(arcSegment4);
                    pg13.Figures.Add(pf4);
                    P1 = new Pen(Settings.Global.SaddleBrown, 2);
                    dc.DrawGeometry(Brushes.Transparent, P1, pg13);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 15,8 L 13.25,6 16.75,6 15,8 13.25,6");
                    dc.PushTransform(new TranslateTransform(0.2, 0));
                    dc.PushTransform(new RotateTransform(-40, 15, 8));
                    dc.DrawGeometry(Stroke, P1, pg1);
                    dc.Pop();
                    dc.Pop();
                    break;
                // Arrow from y 17 up to its head at y 5, with a bar at y 3 above it; GoBottom
                // below is the same shape flipped vertically.
                case IconType.GoTop:
                    P1 = new Pen(Settings.Global.SaddleBrown, 2);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 10,5 L 10,17 M 7,9 L 10,5 13,9 7,9 10,5");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    dc.DrawLine(P1, new Point(6, 3), new Point(14, 3));
                    this.ToolTip = "Go Top";
                    break;
                case IconType.GoBottom:
                    P1 = new Pen(Settings.Global.SaddleBrown, 2);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 10,15 L 10,3 M 7,11 L 10,15 13,11 7,11 10,15");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    dc.DrawLine(P1, new Point(6, 17), new Point(14, 17));
                    this.ToolTip = "Go Bottom";
                    break;
                // Down and Up reuse the GoBottom and GoTop arrows without the bar, drawn with the
                // label brush instead of SaddleBrown.
                case IconType.Down:
                    P1 = new Pen(Settings.Global.LabelBrush, 2);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 10,15 L 10,3 M 7,11 L 10,15 13,11 7,11 10,15");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    break;
                case IconType.Up:
                    P1 = new Pen(Settings.Global.LabelBrush, 2);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 10,5 L 10,17 M 7,9 L 10,5 13,9 7,9 10,5");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    break;
                // Two arrows: the upper points right along y 7 and the lower points left along y
                // 13. StockTransfer alone uses an OrangeRed pen.
                case IconType.SelectColumn:
                case IconType.ContraEntry:
                case IconType.StockTransfer:
                    if (!this.NoBackground) dc.DrawRoundedRectangle(Settings.Global.ButtonBackground, null, new Rect(new Point(0, 0), new Size(20, 20)), 4, 4);
                    P1 = new Pen(this.IconType == IconType.StockTransfer ? Brushes.OrangeRed : Settings.Global.SaddleBrown, 2);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 6,7 L 18,7 M 18,7 L 16,5 16,9 18,7 16,5");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 14,13 L 2,13 M 2,13 L 4,11 4,15 2,13 4,11");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    break;
                // Plug body 6 by 4 with a cord down to y 18 and two prongs up to y 3; the last
                // line is a 1-wide crossbar at y 7.5.
                case IconType.Connection:
                    dc.DrawRoundedRectangle(Stroke, WP, new Rect(7, 8, 6, 4), 0.5, 0.5);
                    dc.DrawLine(WP, new Point(10, 12), new Point(10, 18));
                    dc.DrawLine(WP, new Point(8, 6.5), new Point(8, 3));
                    dc.DrawLine(WP, new Point(12, 6.5), new Point(12, 3));
                    WP = new Pen(Stroke, 1);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 5,7.5 L 15,7.5");
                    dc.DrawGeometry(Stroke, WP, pg1);
                    this.ToolTip = "Connection";
                    break;
                // Stroke is reassigned to red on each render. A ring at (6,10) sends three arrows
                // to the right, the second and third rotated −45° and +45° about the ring's
                // centre; Bill and Status below draw the same figure.
                case IconType.BreakUp:
                    dc.DrawRoundedRectangle(Brushes.Transparent, null, new Rect(new Point(0, 0), new Size(20, 20)), 4, 4);
                    this.Stroke = Brushes.Red;
                    P1 = new Pen(Stroke, StrokeWidth);
                    dc.DrawEllipse(this.Fill, P1, new Point(6, 10), 5, 5);
                    dc.DrawEllipse(Stroke, null, new Point(6, 10), 2, 2);
                    dc.DrawLine(P1, new Point(11, 10), new Point(17, 10));
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 16,8.5 L 16,11.5 18,10 16,8.5 16,11.5");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    dc.PushTransform(new RotateTransform(-45, 6, 10));
                    dc.DrawLine(P1, new Point(11, 10), new Point(17, 10));
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 16,8.5 L 16,11.5 18,10 16,8.5 16,11.5");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    dc.Pop();
                    dc.PushTransform(new RotateTransform(45, 6, 10));
                    dc.DrawLine(P1, new Point(11, 10), new Point(17, 10));
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 16,8.5 L 16,11.5 18,10 16,8.5 16,11.5");
                    dc.DrawGeometry(Stroke, P1, pg1);
                    dc.Pop();
                    break;
                // Open chevron pointing right with a transparent fill; Previous is its mirror
                // image.
                case IconType.Next:
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 7,6 L 13,10 7,14");
                    dc.DrawGeometry(Brushes.Transparent, WP, pg1);
                    this.ToolTip = "Next";
                    break;
                case IconType.Previous:
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 13,6 L 7,10 13,14");
                    dc.DrawGeometry(Brushes.Transparent, WP, pg1);
                    this.ToolTip = "Previous";
                    break;
                // A speaker shape and three clockwise arcs on chords 4, 8 and 12 high with radii
                // 2.6, 5 and 8, each bowing to the right; the arcs are filled with Background.
                case IconType.Soundex:
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 2,7 L 5,7 8,3 8,17 5,13 2,13 2,7 5,7");
                    dc.DrawGeometry(Brushes.Transparent, WP, pg1);

                    pg13 = new PathGeometry();
                    pf4 = new PathFigure();
                    pf4.StartPoint = new Point(10, 8);
                    arcSegment4 = new ArcSegment();
                    arcSegment4.Point = new Point(10, 12);
                    arcSegment4.Size = new Size(2.6, 2.6);
                    arcSegment4.IsLargeArc = false;
                    arcSegment4.SweepDirection = SweepDirection.Clockwise;
                    pf4.Segments.Add(arcSegment4);
                    pg13.Figures.Add(pf4);
                    pf4 = new PathFigure();
                    pf4.StartPoint = new Point(12, 6);
                    arcSegment4 = new ArcSegment();
                    arcSegment4.Point = new Point(12, 14);
                    arcSegment4.Size = new Size(5, 5);
                    arcSegment4.IsLargeArc = false;
                    arcSegment4.SweepDirection = SweepDirection.Clockwise;
                    pf4.Segments.Add(arcSegment4);
                    pg13.Figures.Add(pf4);
                    pf4 = new PathFigure();
                    pf4.StartPoint = new Point(14, 4);
                    arcSegment4 = new ArcSegment();
                    arcSegment4.Point = new Point(14, 16);
                    arcSegment4.Size = new Size(8, 8);
                    arcSegment4.IsLargeArc = false;
                    arcSegment4.SweepDirection = SweepDirection.Clockwise;
                    pf4.Segments.Add(arcSegment4);
                    pg13.Figures.Add(pf4);
                    dc.DrawGeometry(Background, WP, pg13);
                    this.ToolTip = "Find Similar Sounding Names";
                    break;
                // Eight short rays at 0, 45 … 315 degrees, each running from 3 to 8 units out from
                // the centre.
                case IconType.Focus:
                    P1 = new Pen(Settings.Global.SaddleBrown, 2);
                    for (int i = 0; i < 8; i++)
                    {
                        DrawLine(dc, i * 45, P1);
                    }
                    this.ToolTip = "Current Keyboard Focus";
                    break;
                // Four empty 7 by 7 squares in a 2-by-2 grid with a 2-unit gap; SelectAll draws
                // the same squares filled light blue.
                case IconType.SelectNone:
                    P1 = new Pen(Stroke, 1);
                    dc.DrawRectangle(Brushes.Transparent, P1, new Rect(2, 2, 7, 7));
                    dc.DrawRectangle(Brushes.Transparent, P1, new Rect(11, 2, 7, 7));
                    dc.DrawRectangle(Brushes.Transparent, P1, new Rect(2, 11, 7, 7));
                    dc.DrawRectangle(Brushes.Transparent, P1, new Rect(11, 11, 7, 7));
                    break;
                case IconType.SelectAll:
                    P1 = new Pen(Brushes.DodgerBlue, 1);
                    dc.DrawRectangle(Brushes.LightBlue, P1, new Rect(2, 2, 7, 7));
                    dc.DrawRectangle(Brushes.LightBlue, P1, new Rect(11, 2, 7, 7));
                    dc.DrawRectangle(Brushes.LightBlue, P1, new Rect(2, 11, 7, 7));
                    dc.DrawRectangle(Brushes.LightBlue, P1, new Rect(11, 11, 7, 7));
                    break;
                // The check mark is a rounded rectangle rotated −45° and clipped to
                // (0,9.5,16.5,11.5), so only two of its sides stay visible; Activation and Tick
                // use the same method.
                case IconType.Pass:
                    P1 = new Pen(Brushes.White, 2);
                    dc.DrawEllipse(Brushes.DodgerBlue, null, new Point(10, 10), 9, 9);
                    dc.PushTransform(new RotateTransform(-45, 8.5, 12.75));
                    dc.PushClip(new RectangleGeometry(new Rect(0, 9.5, 16.5, 11.5)));
                    dc.DrawRoundedRectangle(Brushes.Transparent, P1, new Rect(8, 5, 20, 7.75), 1, 1);
                    dc.Pop();
                    dc.Pop();
                    break;
                // A plus rotated −45° about the centre, which gives an orange-red X.
                case IconType.Fail:
                    P1 = new Pen(Brushes.OrangeRed, 2);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 10,4 L 10,16 M 4,10 L 16,10");
                    dc.PushTransform(new RotateTransform(-45, 10, 10));
                    dc.DrawGeometry(Brushes.Transparent, P1, pg1);
                    dc.Pop();
                    break;
                // C starts red so any State not matched below still draws red. Each branch also
                // sets the tooltip from Description, and Text is centred on the disc.
                case IconType.AllocationStatus:
                    Color C = Colors.Red;
                    switch (this.State)
                    {
                        case IconState.None:
                            C = Colors.Red;
                            this.ToolTip = Description + " : Not Allocated";
                            break;
                        case IconState.Partial:
                            C = Colors.Yellow;
                            this.ToolTip = Description + " : Partially Allocated";
                            break;
                        case IconState.Full:
                            C = Colors.Green;
                            this.ToolTip = Description + " : Fully Allocated";
                            break;
                    }
                    dc.DrawEllipse(new SolidColorBrush(C), null, new Point(10, 10), 9, 9);
                    ft = Utility.GetFormattedText(this.Text, Brushes.White, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 12);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    break;
                // The top pieces are rectangles with an elliptical bite taken from their outer top
                // corner; the bottom pieces are quarters of an 8 by 10 ellipse clipped to each
                // bottom quadrant. All four leave a 1-unit gap at 9.5–10.5 on both axes.
                case IconType.Security:
                    CombinedGeometry cg1 = new CombinedGeometry();
                    cg1.Geometry1 = new RectangleGeometry(new Rect(2, 0, 7.5, 9.5));
                    cg1.Geometry2 = new EllipseGeometry(new Point(2, 0), 6.5, 3);
                    cg1.GeometryCombineMode = GeometryCombineMode.Exclude;
                    dc.PushClip(cg1);
                    dc.DrawRectangle(Stroke, null, new Rect(2, 0, 7.5, 9.5));
                    dc.Pop();

                    cg1 = new CombinedGeometry();
                    cg1.Geometry1 = new RectangleGeometry(new Rect(10.5, 0, 7.5, 9.5));
                    cg1.Geometry2 = new EllipseGeometry(new Point(18, 0), 6.5, 3);
                    cg1.GeometryCombineMode = GeometryCombineMode.Exclude;
                    dc.PushClip(cg1);
                    dc.DrawRectangle(Stroke, null, new Rect(10.5, 0, 7.5, 9.5));
                    dc.Pop();

                    dc.PushClip(new RectangleGeometry(new Rect(0, 10.5, 9.5, 9.5)));
                    dc.DrawEllipse(Stroke, null, new Point(10, 10), 8, 10);
                    dc.Pop();

                    dc.PushClip(new RectangleGeometry(new Rect(10.5, 10.5, 9.5, 9.5)));
                    dc.DrawEllipse(Stroke, null, new Point(10, 10), 8, 10);
                    dc.Pop();
                    this.ToolTip = "Access Control";
                    break;
                // A green ring with the same clipped, rotated rounded rectangle as Pass forming
                // the check mark.
                case IconType.Activation:
                    WP = new Pen(Brushes.Green, StrokeWidth);
                    dc.DrawEllipse(this.Fill, WP, new Point(10, 10), 8, 8);
                    dc.PushTransform(new RotateTransform(-45, 8.5, 12.75));
                    dc.PushClip(new RectangleGeometry(new Rect(0, 9.5, 16.5, 11.5)));
                    dc.DrawRoundedRectangle(Brushes.Transparent, WP, new Rect(8, 5, 20, 7.75), 1, 1);
                    dc.Pop();
                    dc.Pop();
                    break;
                // The union of two bands, y 0–8 and 12–20, cuts a 4-unit strip out of the circle
                // at each side. The arrowheads are rotated −29° at the right and left cut ends so
                // they follow the ring.
                case IconType.Update:
                    cg = new CombinedGeometry();
                    cg.Geometry1 = new RectangleGeometry(new Rect(0, 0, 20, 8));
                    cg.Geometry2 = new RectangleGeometry(new Rect(0, 12, 20, 8));
                    cg.GeometryCombineMode = GeometryCombineMode.Union;
                    dc.PushClip(cg);
                    dc.DrawEllipse(this.Fill, WP, new Point(10, 10), 8, 8);
                    dc.Pop();
                    pg8 = new PathGeometry();
                    pfcc5 = new PathFigureCollectionConverter();
                    pg8.Figures = (PathFigureCollection)pfcc5.ConvertFromString("M 16,5 L 18,8 20,5");
                    dc.PushTransform(new RotateTransform(-29, 18, 8));
                    dc.DrawGeometry(Brushes.Transparent, WP, pg8);
                    dc.Pop();
                    pg8 = new PathGeometry();
                    pfcc5 = new PathFigureCollectionConverter();
                    pg8.Figures = (PathFigureCollection)pfcc5.ConvertFromString("M 0,15 L 2,12 4,15");
                    dc.PushTransform(new RotateTransform(-29, 2, 12));
                    dc.DrawGeometry(Brushes.Transparent, WP, pg8);
                    dc.Pop();
                    this.ToolTip = "Update";
                    break;
                case IconType.Keyboard:
                    dc.DrawRoundedRectangle(Brushes.Black, null, new Rect(0, 4, 20, 12), 2, 2);
                    P1 = new Pen(Brushes.White, 1);
                    // String.Format puts each row's y value into every {0}, giving eight 1-unit
                    // keys from x 2.5 to 17.5 in that row.
                    String s = "M 2.5,{0} L 3.5,{0} M 4.5,{0} L 5.5,{0} M 6.5,{0} L 7.5,{0} M 8.5,{0} L 9.5,{0} M 10.5,{0} L 11.5,{0} M 12.5,{0} L 13.5,{0} M 14.5,{0} L 15.5,{0} M 16.5,{0} L 17.5,{0}";
                    double Y = 0;
                    // The loop runs v = 7, 9, 11, 13: four rows of keys. Y keeps the last value,
                    // 13, for the extra keys drawn after it.
                    for (double v = 7; v < 15; v += 2)
                    {
                        pg8 = new PathGeometry();
                        pfcc5 = new PathFigureCollectionConverter();
                        pg8.Figures = (PathFigureCollection)pfcc5.ConvertFromString(String.Format(s, v));
                        dc.DrawGeometry(Brushes.Transparent, P1, pg8);
                        Y = v;
                    }
                    // With Y = 13 these lines lie on row 11 and the space bar on row 13, drawn
                    // over the keys already there.
                    dc.DrawLine(P1, new Point(2.5, Y - 2), new Point(5.5, Y - 2));
                    dc.DrawLine(P1, new Point(14.5, Y - 2), new Point(17.5, Y - 2));
                    dc.DrawLine(P1, new Point(4.5, Y), new Point(15.5, Y));
                    this.ToolTip = "Keyboard";
                    break;
                // The rotation is pushed before the clip so the clip turns with the key. The clip
                // removes the slot (5,8.5,10,3) from the bow so the shaft runs into it. The first
                // Pop drops only the clip; the rest of the key is still drawn rotated until the
                // last Pop.
                case IconType.Key:
                    P1 = new Pen(Settings.Global.DarkSlateGray, 1);
                    cg = new CombinedGeometry();
                    cg.Geometry1 = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
                    cg.Geometry2 = new RectangleGeometry(new Rect(5, 8.5, 10, 3));
                    cg.GeometryCombineMode = GeometryCombineMode.Exclude;
                    dc.PushTransform(new RotateTransform(45, 10, 10));
                    dc.PushClip(cg);
                    dc.DrawEllipse(Fill, P1, new Point(5.5, 10), 5, 5);
                    dc.Pop();
                    dc.DrawEllipse(Fill, new Pen(Stroke, 0.35), new Point(5.5, 10), 3.85, 3.85);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 9.9,8.5 L 19,8.5 20,9.75 20,10.25 19,11.5 18,11.5 17,10.5 16,11.5 15,11.5 14,10.5 13,11.5 9.9,11.5");
                    dc.DrawGeometry(Brushes.Transparent, P1, pg1);
                    dc.DrawEllipse(Fill, P1, new Point(4.5, 10), 1.5, 1.5);
                    dc.Pop();
                    break;
                // A frame with two mountain outlines and a small disc at (14,7); the frame is
                // filled with the caller's Fill.
                case IconType.Image:
                    WP = new Pen(Brushes.DarkCyan, 1.5);
                    dc.DrawRectangle(this.Fill, WP, new Rect(new Point(2, 4), new Size(16, 12)));

                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 2,11 L 6,8 14,16");
                    dc.DrawGeometry(Brushes.Transparent, WP, pg1);

                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 11,12 L 14,10 18,14");
                    dc.DrawGeometry(Brushes.Transparent, WP, pg1);

                    dc.DrawEllipse(Brushes.DarkCyan, null, new Point(14, 7), 1.5, 1.5);
                    break;

                // The union of the lower half and the upper-left quarter shows three quarters of
                // the green disc. The blue quarter is clipped to the upper right and shifted 1.5
                // right and up, so that slice looks pulled out; the halves are taken from
                // ActualWidth and ActualHeight, which match the centre only at 20 by 20.
                case IconType.PieChart:
                    cg = new CombinedGeometry();
                    cg.Geometry1 = new RectangleGeometry(new Rect(0, ActualHeight / 2, ActualWidth, ActualHeight / 2));
                    cg.Geometry2 = new RectangleGeometry(new Rect(0, 0, ActualWidth / 2, ActualHeight / 2));
                    cg.GeometryCombineMode = GeometryCombineMode.Union;
                    dc.PushClip(cg);
                    dc.DrawEllipse(Brushes.Green, null, new Point(10, 10), 8, 8);
                    dc.Pop();

                    dc.PushTransform(new TranslateTransform(1.5, -1.5));
                    dc.PushClip(new RectangleGeometry(new Rect(ActualWidth / 2, 0, ActualWidth / 2, ActualHeight / 2)));
                    dc.DrawEllipse(Brushes.DodgerBlue, null, new Point(10, 10), 8, 8);
                    dc.Pop();
                    dc.Pop();
                    break;
                // Four 3-wide bars standing on y 18 with heights 6, 16, 10 and 13.
                case IconType.BarChart:
                    dc.DrawRectangle(Brushes.DodgerBlue, null, new Rect(4, 12, 3, 6));
                    dc.DrawRectangle(Brushes.Chocolate, null, new Rect(7, 2, 3, 16));
                    dc.DrawRectangle(Brushes.LightGreen, null, new Rect(10, 8, 3, 10));
                    dc.DrawRectangle(Brushes.OrangeRed, null, new Rect(13, 5, 3, 13));
                    break;
                // A blue disc, a white ring and a white triangle pointing up; Restore draws the
                // same triangle rotated 180° so it points down.
                case IconType.Backup:
                    P1 = new Pen(Brushes.White, 1);
                    dc.DrawEllipse(Brushes.DodgerBlue, null, new Point(10, 10), 9.25, 9.25);
                    dc.DrawEllipse(Brushes.Transparent, P1, new Point(10, 10), 8, 8);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 7,11.5 L 13,11.5 10,7.5 7,11.5 13,11.5");
                    P1 = new Pen(Brushes.White, 0.25);
                    dc.DrawGeometry(Brushes.White, P1, pg1);
                    this.ToolTip = "Backup";
                    break;
                case IconType.Restore:
                    P1 = new Pen(Brushes.White, 1);
                    dc.DrawEllipse(Brushes.DodgerBlue, null, new Point(10, 10), 9.25, 9.25);
                    dc.DrawEllipse(Brushes.Transparent, P1, new Point(10, 10), 8, 8);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 7,11.5 L 13,11.5 10,7.5 7,11.5 13,11.5");
                    P1 = new Pen(Brushes.White, 0.25);
                    dc.PushTransform(new RotateTransform(180, 10, 10));
                    dc.DrawGeometry(Brushes.White, P1, pg1);
                    dc.Pop();
                    this.ToolTip = "Restore";
                    break;
                case IconType.Help:
                case IconType.Information:
                case IconType.Exclamation:
                case IconType.Rate:
                case IconType.Question:
                case IconType.Batches:
                    // The inner switch only picks the letter; every branch also clears ToolTip.
                    // Because Text is written here, a caller's Text is replaced for these six
                    // types.
                    switch (this.IconType)
                    {
                        case IconType.Help:
                        case IconType.Question:
                            this.Text = "?";
                            this.ToolTip = null;
                            break;
                        case IconType.Information:
                            this.Text = "i";
                            this.ToolTip = null;
                            break;
                        case IconType.Exclamation:
                            this.Text = "!";
                            this.ToolTip = null;
                            break;
                        case IconType.Rate:
                            this.Text = "R";
                            this.ToolTip = null;
                            break;
                        case IconType.Batches:
                            this.Text = "B";
                            this.ToolTip = null;
                            break;
                    }
                    // Rate gets an orange fill and the rest a blue one; Fill is written on each
                    // render, so a caller's Fill is replaced.
                    if (this.IconType == IconType.Rate) this.Fill = RGBrush.GetBrush(Colors.DarkOrange, Colors.OrangeRed, 0.7, new Point(0.7, 0.3));
                    else this.Fill = RGBrush.GetBrush(Colors.DodgerBlue, Colors.DarkBlue, 0.7, new Point(0.7, 0.3));
                    dc.DrawEllipse(this.Fill, null, new Point(10, 10), 9.25, 9.25);
                    P1 = new Pen(Brushes.White, 1);
                    dc.DrawEllipse(Brushes.Transparent, P1, new Point(10, 10), 8, 8);
                    ft = Utility.GetFormattedText(this.Text, Brushes.White, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 10);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    break;
                // Unlike the Help family, this case keeps the caller's Text and uses Stroke as the
                // disc colour.
                case IconType.Character:
                    P1 = new Pen(Brushes.White, 1);
                    dc.DrawEllipse(Stroke, null, new Point(10, 10), 9.25, 9.25);
                    dc.DrawEllipse(Brushes.Transparent, P1, new Point(10, 10), 8, 8);
                    ft = Utility.GetFormattedText(this.Text, Brushes.White, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 10);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    break;
                // A 3-wide red ring of radius 6.5 with a diagonal through it, made by rotating a
                // horizontal line −45°.
                case IconType.Stop:
                    P1 = new Pen(Brushes.Red, 3);
                    dc.DrawEllipse(Brushes.Transparent, P1, new Point(10, 10), 6.5, 6.5);
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 3.5,10 L 16.5,10");
                    dc.PushTransform(new RotateTransform(-45, 10, 10));
                    dc.DrawGeometry(Brushes.Transparent, P1, pg1);
                    dc.Pop();
                    break;
                // A pin drawn lying sideways with its point at the left; UnPin draws the same
                // shapes rotated −90°.
                case IconType.Pin:
                    P1 = new Pen(Stroke, 1);
                    dc.DrawRoundedRectangle(Stroke, P1, new Rect(10, 8, 6, 4), 0.5, 0.5);
                    dc.DrawLine(P1, new Point(9.5, 6), new Point(9.5, 14));
                    dc.DrawLine(P1, new Point(4, 10), new Point(10, 10));
                    this.ToolTip = "Pin";
                    break;
                case IconType.UnPin:
                    P1 = new Pen(Stroke, 1);
                    dc.PushTransform(new RotateTransform(-90, 10, 10));
                    dc.DrawRoundedRectangle(Stroke, P1, new Rect(10, 8, 6, 4), 0.5, 0.5);
                    dc.DrawLine(P1, new Point(9.5, 6), new Point(9.5, 14));
                    dc.DrawLine(P1, new Point(4, 10), new Point(10, 10));
                    dc.Pop();
                    this.ToolTip = "Unpin";
                    break;
                // Stroke is replaced on each render by a diagonal LGBrush gradient that frames the
                // ledger; the five rows use a separate blue pen.
                case IconType.Account:
                    Stroke = LGBrush.GetBrush(Colors.Peru, Colors.SaddleBrown, new Point(0, 0), new Point(1, 1));
                    P1 = new Pen(Stroke, 2);
                    dc.DrawRectangle(Brushes.Transparent, P1, new Rect(3, 2, 14, 15));
                    P1 = new Pen(Brushes.DodgerBlue, 1);
                    dc.DrawLine(P1, new Point(5, 5.5), new Point(15, 5.5));
                    dc.DrawLine(P1, new Point(5, 7.5), new Point(15, 7.5));
                    dc.DrawLine(P1, new Point(5, 9.5), new Point(15, 9.5));
                    dc.DrawLine(P1, new Point(5, 11.5), new Point(15, 11.5));
                    dc.DrawLine(P1, new Point(5, 13.5), new Point(15, 13.5));
                    break;
                // Four squares in the corners; the white centre square is drawn last so it covers
                // their inner corners. The pen colour follows Settings.IsDark.
                case IconType.General:
                    P1 = new Pen(Settings.IsDark ? Brushes.Chocolate : Stroke, 2);
                    dc.DrawRectangle(Brushes.Transparent, P1, new Rect(1, 1, 7, 7));
                    dc.DrawRectangle(Brushes.Transparent, P1, new Rect(11, 1, 7, 7));
                    dc.DrawRectangle(Brushes.Transparent, P1, new Rect(1, 11, 7, 7));
                    dc.DrawRectangle(Brushes.Transparent, P1, new Rect(11, 11, 7, 7));
                    dc.DrawRectangle(Brushes.White, P1, new Rect(6, 6, 7, 7));
                    break;
                // Stroke is reassigned to SaddleBrown. The shackle is drawn first so the 7 by 6
                // body covers its lower half; a white hole and a line form the keyhole.
                case IconType.RoundLock:
                    this.Stroke = Brushes.SaddleBrown;
                    WP = new Pen(this.Stroke, 2);
                    dc.DrawRoundedRectangle(Brushes.White, WP, new Rect(6.25, 1, 7.5, 10), 3, 3);
                    dc.DrawEllipse(Stroke, null, new Point(10, 12), 7, 6);
                    dc.DrawEllipse(Brushes.White, null, new Point(10, 12), 1.5, 1.5);
                    WP = new Pen(Brushes.White, 1);
                    dc.DrawLine(WP, new Point(10, 12), new Point(10, 16));
                    break;
                case IconType.Close:
                    // On the first render the hover colours are reset and Started is set, so later
                    // renders keep whatever the mouse handlers set.
                    if (!this.Started)
                    {
                        this.DynamicFill = Brushes.Transparent;
                        DynamicStroke = AllColors.LabelBrush;
                        this.Started = true;
                    }
                    dc.DrawRoundedRectangle(this.DynamicFill, null, new Rect(0, 0, 20, 20), 3, 3);
                    P1 = new Pen(DynamicStroke, 1);
                    dc.DrawLine(P1, new Point(5.5, 5.5), new Point(14.5, 14.5));
                    dc.DrawLine(P1, new Point(5.5, 14.5), new Point(14.5, 5.5));
                    this.ToolTip = "Close Window";
                    break;
                // DeleteRow is a plain X; AddRow below is the matching plus, each made of two
                // lines.
                case IconType.DeleteRow:
                    P1 = new Pen(Settings.Global.HighlightTextBoxBrush, 1.5);
                    dc.DrawLine(P1, new Point(6, 6), new Point(14, 14));
                    dc.DrawLine(P1, new Point(6, 14), new Point(14, 6));
                    break;
                case IconType.Day:
                case IconType.Month:
                case IconType.Year:
                    LinearGradientBrush lb = LGBrush.GetBrush(Colors.DodgerBlue, Colors.DarkBlue, new Point(0, 0), new Point(1, 0));
                    dc.DrawRoundedRectangle(lb, null, new Rect(2, 2, 16, 16), 3, 3);
                    string s1 = "";
                    switch (this.IconType)
                    {
                        case IconType.Day:
                            // When Date is null the current date is read on every render. Day 5
                            // gives "5", which PadLeft below turns into "05".
                            s1 = (Date.HasValue ? Date.Value.Day : DateTime.Now.Day).ToString();
                            break;
                        case IconType.Month:
                            s1 = (Date.HasValue ? Date.Value.Month : DateTime.Now.Month).ToString();
                            break;
                        case IconType.Year:
                            // Substring(2, 2) keeps the last two digits of a four-digit year, so
                            // 2024 gives "24"; it expects a four-digit year.
                            s1 = (Date.HasValue ? Date.Value.Year : DateTime.Now.Year).ToString().Substring(2, 2);
                            break;
                    }
                    s1 = s1.PadLeft(2, '0');
                    ft = Utility.GetFormattedText(s1, Brushes.White, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 9);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    break;
                case IconType.Add:
                    dc.DrawRoundedRectangle(Brushes.DarkCyan, null, new Rect(0, 0, 20, 20), 3, 3);
                    dc.DrawRectangle(Brushes.White, null, new Rect(9, 5, 2, 10));
                    dc.DrawRectangle(Brushes.White, null, new Rect(5, 9, 10, 2));
                    break;
                case IconType.AddRow:
                    P1 = new Pen(Settings.Global.LabelBrush, 1.5);
                    dc.DrawLine(P1, new Point(10, 5.5), new Point(10, 14.5));
                    dc.DrawLine(P1, new Point(5.5, 10), new Point(14.5, 10));
                    break;
                case IconType.Remove:
                    dc.DrawRoundedRectangle(Brushes.DarkCyan, null, new Rect(0, 0, 20, 20), 3, 3);
                    dc.PushTransform(new RotateTransform(45, 10, 10));
                    dc.DrawRectangle(Brushes.White, null, new Rect(9, 5, 2, 10));
                    dc.DrawRectangle(Brushes.White, null, new Rect(5, 9, 10, 2));
                    dc.Pop();
                    break;
                // x and y each take 4, 8, 12, 16, a 4 by 4 grid of dots. The test x > 8 || y > 4
                // fails only at (4,4) and (8,4): List leaves those two out and NumPad draws them
                // orange-red.
                case IconType.List:
                case IconType.NumPad:
                    dc.DrawRectangle(IconBackground, null, new Rect(0, 0, 20, 20));
                    for (double x = 4; x <= 16; x += 4)
                    {
                        for (double y = 4; y <= 16; y += 4)
                        {
                            if (x > 8 || y > 4) dc.DrawEllipse(Settings.Global.LabelBrush, null, new Point(x, y), 1.5, 1.5);
                            else if (this.IconType == IconType.NumPad)
                            {
                                dc.DrawEllipse(Brushes.OrangeRed, null, new Point(x, y), 1.5, 1.5);
                            }
                        }
                    }
                    break;
                // Fill is forced to DodgerBlue. A ring holds a filled arrowhead whose notched base
                // sits at y 14.
                case IconType.PriceUpdate:
                    Fill = Brushes.DodgerBlue;
                    dc.DrawEllipse(Brushes.Transparent, new Pen(Fill, 1.5), new Point(10, 10), 9.25, 9.25);
                    PathGeometry Pg;
                    Pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    Pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 10,4 L 15,14 10,11 5,14 10,4 5,14");
                    dc.DrawGeometry(Fill, null, Pg);
                    break;
                // The triangle's top and bottom corners are flattened by the extra points. Text is
                // set to "!" and nudged 1.75 down so it sits in the wide lower part of the
                // triangle.
                case IconType.Caution:
                    Pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    Pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 9.5,2 L 10.5,2 17.75,17.25, 17.25,18 2.75,18 2.25,17.25 9.5,2 10.5,2");
                    Pen P = new Pen(Brushes.Black, 0.75);
                    dc.DrawGeometry(Brushes.Gold, P, Pg);

                    Text = "!";
                    ft = Utility.GetFormattedText(Text, Brushes.Black, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 10);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2) + 1.75));
                    break;
                // A solid arrow shape pointing right with a notched tail; EMail further down uses
                // a narrower variant.
                case IconType.SendMessage:
                    Pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    Pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 2,3 L 6,9.25 14,10 6,10.75 2,17 18,10 2,3 6,9.25");
                    dc.DrawGeometry(Brushes.DodgerBlue, null, Pg);
                    break;
                // Lines at x = 1, 4 … 19: seven vertical Chocolate strokes.
                case IconType.Bulk:
                    P = new Pen(Brushes.Chocolate, 1);
                    for (double x = 1; x <= 19; x += 3)
                    {
                        dc.DrawLine(P, new Point(x, 2), new Point(x, 18));
                    }
                    break;
                case IconType.Table:
                    Fill = Brushes.DarkCyan;
                    dc.DrawRectangle(Fill, null, new Rect(0, 0, 20, 20));
                    P = new Pen(Brushes.White, 0.5);
                    // y runs 4.5, 6.5 … 14.5: six white rows. The two Fill-coloured strips drawn
                    // next cut them into three columns.
                    for (double y = 4.5; y <= 15; y += 2)
                    {
                        dc.DrawRectangle(Brushes.White, null, new Rect(3, y, 14, 1));
                    }
                    dc.DrawRectangle(Fill, null, new Rect(9, 4.5, 1, 12));
                    dc.DrawRectangle(Fill, null, new Rect(13, 4.5, 1, 12));
                    break;
                // Show and Hide differ only in the outer colour of the radius-7 disc.
                case IconType.Show:
                    dc.DrawEllipse(RGBrush.GetBrush(Colors.White, Colors.OrangeRed, 0.5, new Point(0.7, 0.3)), null, new Point(10, 10), 7, 7);
                    break;
                case IconType.Hide:
                    dc.DrawEllipse(RGBrush.GetBrush(Colors.White, Colors.DarkCyan, 0.5, new Point(0.7, 0.3)), null, new Point(10, 10), 7, 7);
                    break;
                case IconType.Slide:
                    // Width and Height are changed during render, so the next layout pass gives
                    // the element a 16 by 16 slot.
                    this.Width = 16;
                    this.Height = 16;
                    Stroke = Settings.Global.GeneralHighlight;
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 6.5,8 L 1.5,3 4.5,3 9.5,8 4.5,13 1.5,13 6.5,8");
                    // The same chevron is drawn twice, shifted 2.5 right and 2.5 left, giving a
                    // double chevron; each translation is popped before the next.
                    dc.PushTransform(new TranslateTransform(2.5, 0));
                    dc.DrawGeometry(Stroke, null, pg);
                    dc.Pop();
                    dc.PushTransform(new TranslateTransform(-2.5, 0));
                    dc.DrawGeometry(Stroke, null, pg);
                    dc.Pop();
                    break;
                case IconType.Collapse:
                    dc.DrawRoundedRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20), 3, 3);
                    P1 = new Pen(Brushes.DarkCyan, 1.75);
                    cg = new CombinedGeometry();
                    cg.Geometry1 = new RectangleGeometry(new Rect(0, 0, 20, 20));
                    cg.Geometry2 = new RectangleGeometry(new Rect(8.5, 0, 3, 20));
                    cg.GeometryCombineMode = GeometryCombineMode.Exclude;
                    dc.PushClip(cg);
                    // Rings at radius 4, 6.25 and 8.5; the next value, 10.75, fails the test. The
                    // clip removes a 3-wide vertical strip at x 8.5–11.5, splitting each ring into
                    // two arcs.
                    for (double rx = 4; rx < 10; rx += 2.25)
                    {
                        dc.DrawEllipse(Brushes.Transparent, P1, new Point(10, 10), rx, rx);
                    }
                    dc.Pop();
                    break;
                case IconType.Remark:
                    // Text is forced to "!" before being measured, so a caller's Text does not
                    // show for this type.
                    this.Text = "!";
                    Stroke = LGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, new Point(0, 0), new Point(1, 0));
                    P = new Pen(Stroke, 1.5);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 9.25, 9.25);
                    dc.DrawEllipse(Stroke, null, new Point(10, 10), 7.5, 7.5);
                    ft = Utility.GetFormattedText(this.Text, Brushes.White, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 10);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    break;
                // Same figure as BreakUp, orange-red for Bill and blue for Status; only Bill sets
                // a tooltip.
                case IconType.Bill:
                case IconType.Status:
                    dc.DrawRoundedRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20), 4, 4);
                    Stroke = this.IconType == IconType.Bill ? Brushes.OrangeRed : Brushes.DodgerBlue;
                    WP = new Pen(Stroke, StrokeWidth);
                    dc.DrawEllipse(this.Fill, WP, new Point(6, 10), 5, 5);
                    dc.DrawEllipse(Stroke, null, new Point(6, 10), 2, 2);
                    dc.DrawLine(WP, new Point(11, 10), new Point(17, 10));
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 16,8.5 L 16,11.5 18,10 16,8.5 16,11.5");
                    dc.DrawGeometry(Stroke, WP, pg1);
                    dc.PushTransform(new RotateTransform(-45, 6, 10));
                    dc.DrawLine(WP, new Point(11, 10), new Point(17, 10));
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 16,8.5 L 16,11.5 18,10 16,8.5 16,11.5");
                    dc.DrawGeometry(Stroke, WP, pg1);
                    dc.Pop();
                    dc.PushTransform(new RotateTransform(45, 6, 10));
                    dc.DrawLine(WP, new Point(11, 10), new Point(17, 10));
                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 16,8.5 L 16,11.5 18,10 16,8.5 16,11.5");
                    dc.DrawGeometry(Stroke, WP, pg1);
                    dc.Pop();
                    if (this.IconType == IconType.Bill) this.ToolTip = "Bill Payment Tracking";
                    break;
                // Fill is forced to SaddleBrown. Three thin slider tracks in a rounded frame, with
                // knobs at heights 12, 8 and 12.
                case IconType.Attributes:
                    dc.DrawRoundedRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20), 3, 3);
                    this.Fill = Settings.Global.SaddleBrown;
                    Pen Pe = new Pen(this.Fill, 0.5);
                    dc.DrawRoundedRectangle(Brushes.Transparent, Pe, new Rect(2, 2, 16, 16), 3, 3);
                    dc.DrawRectangle(this.Fill, null, new Rect(5.75, 5, 0.5, 10));
                    dc.DrawRectangle(this.Fill, null, new Rect(9.75, 5, 0.5, 10));
                    dc.DrawRectangle(this.Fill, null, new Rect(13.75, 5, 0.5, 10));
                    dc.DrawEllipse(this.Fill, null, new Point(6, 12), 1.5, 1.5);
                    dc.DrawEllipse(this.Fill, null, new Point(10, 8), 1.5, 1.5);
                    dc.DrawEllipse(this.Fill, null, new Point(14, 12), 1.5, 1.5);
                    break;
                // DrawDocument reads Fill for the page, so Fill is set here first; Purchase, Sales
                // and PlainDocument follow the same order.
                case IconType.Document:
                    this.Fill = Brushes.DarkCyan;
                    this.DrawDocument(dc, Brushes.White);
                    break;
                case IconType.PriceList:
                    dc.DrawRoundedRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20), 3, 3);
                    // Rows at y 3, 6, 9, 12 and 15: five rows, each with a 9-wide bar and a 3-wide
                    // bar.
                    for (double rxx = 3; rxx <= 15; rxx += 3)
                    {
                        dc.DrawRectangle(AllColors.LabelBrush, null, new Rect(3, rxx, 9, 1));
                        dc.DrawRectangle(AllColors.LabelBrush, null, new Rect(14, rxx, 3, 1));
                    }
                    break;
                // Fill is forced to red. A truck built from a filled cab-and-bed path, an outlined
                // load, two wheels and a DarkCyan door at the back.
                case IconType.LandedCost:
                    this.Fill = Brushes.Red;
                    P = new Pen(Fill, 1);
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 0,16 L 0,7 6,7, 6,11 14,11 14,16 0,16");
                    dc.DrawGeometry(Fill, null, pg);
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 1,12 1,2, 7,2 12,12 1,12");
                    dc.DrawGeometry(Brushes.Transparent, P, pg);
                    dc.DrawEllipse(Settings.Global.White, null, new Point(3, 16), 2.5, 2.5);
                    dc.DrawEllipse(Fill, null, new Point(3, 16), 1.5, 1.5);
                    dc.DrawEllipse(Settings.Global.White, null, new Point(11, 16), 2.5, 2.5);
                    dc.DrawEllipse(Fill, null, new Point(11, 16), 1.5, 1.5);
                    dc.DrawRectangle(Fill, null, new Rect(15, 4, 0.5, 11));
                    dc.DrawRectangle(Fill, null, new Rect(14, 15, 6, 0.5));
                    dc.DrawRectangle(Brushes.DarkCyan, null, new Rect(16, 6, 4, 8.5));
                    dc.DrawRectangle(Fill, null, new Rect(7, 9, 2, 1));
                    break;
                // A grey ring around a ButtonBackground disc with "Ex" centred in 8-point text.
                case IconType.Exclusive:
                    this.Fill = Settings.Global.ButtonBackground;
                    P = new Pen(Brushes.Gray, 1);
                    dc.DrawEllipse(null, P, new Point(10, 10), 8.5, 8.5);
                    dc.DrawEllipse(Fill, null, new Point(10, 10), 7, 7);
                    ft = Utility.GetFormattedText("Ex", Settings.Global.LabelBrush, FontStyles.Normal, FontWeights.Normal, FlowDirection.LeftToRight, "Arial", 8);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    break;
                case IconType.Purchase:
                    this.Fill = Brushes.DarkOliveGreen;
                    this.DrawDocument(dc, Brushes.White);
                    break;
                case IconType.Sales:
                    this.Fill = Settings.Global.ButtonBackground;
                    this.DrawDocument(dc, Settings.IsDark ? Brushes.White : Brushes.DarkSlateGray);
                    break;
                case IconType.Locations:
                    this.Fill = Brushes.Chocolate;
                    WP = new Pen(Fill, 1);
                    dc.DrawEllipse(Fill, null, new Point(10, 10), 2, 2);
                    // Eight dots, each 7.5 units from the centre, with spokes running from 2.5 to
                    // 5 units out; each rotation is popped in the same pass.
                    for (double Ang = 0; Ang < 360; Ang += 45)
                    {
                        dc.PushTransform(new RotateTransform(Ang, 10, 10));
                        dc.DrawEllipse(Fill, null, new Point(10, 2.5), 2, 2);
                        dc.DrawLine(WP, new Point(10, 7.5), new Point(10, 5));
                        dc.Pop();
                    }
                    break;
                // Same three-quarter and pulled-out-slice layout as PieChart, in khaki and grey,
                // with a 1-unit shift.
                case IconType.Margin:
                    cg1 = new CombinedGeometry();
                    cg1.Geometry1 = new RectangleGeometry(new Rect(0, ActualHeight / 2, ActualWidth, ActualHeight / 2));
                    cg1.Geometry2 = new RectangleGeometry(new Rect(0, 0, ActualWidth / 2, ActualHeight / 2));
                    cg1.GeometryCombineMode = GeometryCombineMode.Union;
                    dc.PushClip(cg1);
                    dc.DrawEllipse(Brushes.DarkKhaki, null, new Point(10, 10), 8, 8);
                    dc.Pop();

                    dc.PushTransform(new TranslateTransform(1, -1));
                    dc.PushClip(new RectangleGeometry(new Rect(ActualWidth / 2, 0, ActualWidth / 2, ActualHeight / 2)));
                    dc.DrawEllipse(Brushes.Gray, null, new Point(10, 10), 8, 8);
                    dc.Pop();
                    dc.Pop();
                    break;
                // Receipt and Payment differ only in the brush for the front receipt; Payment's
                // depends on Settings.IsDark.
                case IconType.Receipt:
                    this.DrawRecPay(dc, Brushes.DarkOliveGreen);
                    break;
                case IconType.Payment:
                    this.DrawRecPay(dc, !Settings.IsDark ? Brushes.DarkGreen : Settings.Global.ButtonBackground);
                    break;
                // DrawJournal reads Fill, so Journal and File assign it first: teal here, a
                // diagonal gradient for File.
                case IconType.Journal:
                    this.Fill = Brushes.Teal;
                    this.DrawJournal(dc);
                    break;
                case IconType.File:
                    this.Fill = LGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, new Point(0, 0), new Point(1, 1));
                    DrawJournal(dc);
                    break;
                // Three dots joined by thin lines from the left dot to the two on the right.
                case IconType.MultiUser:
                    this.Fill = Settings.Global.GeneralHighlight;
                    P = new Pen(Fill, 0.5);
                    dc.DrawEllipse(Fill, null, new Point(5, 10), 3, 3);
                    dc.DrawEllipse(Fill, null, new Point(15, 5), 3, 3);
                    dc.DrawEllipse(Fill, null, new Point(15, 15), 3, 3);
                    dc.DrawLine(P, new Point(5, 10), new Point(15, 5));
                    dc.DrawLine(P, new Point(5, 10), new Point(15, 15));
                    break;
                case IconType.SingleUser:
                    this.Fill = Settings.Global.GeneralHighlight;
                    P = new Pen(Fill, 0.25);
                    dc.DrawEllipse(Fill, null, new Point(10, 10), 3, 3);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 8, 8);
                    break;
                // Same pencil as Edit, on a DarkCyan board, without the ruled lines.
                case IconType.Reconcile:
                    Stroke = Brushes.DarkSlateGray;
                    dc.DrawRectangle(Brushes.DarkCyan, null, new Rect(1, 1, 14, 18));
                    dc.DrawRectangle(Brushes.WhiteSmoke, null, new Rect(3, 3, 10, 14));
                    P = new Pen(Stroke, 0.5);
                    dc.PushTransform(new RotateTransform(-30, 12.75, 9.6));
                    dc.DrawEllipse(Stroke, P, new Point(18, 9), 1, 1);
                    dc.DrawRectangle(Stroke, P, new Rect(8, 8, 10, 2));
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 8,8 L 8,10 6,9 8,8, 8,10");
                    dc.DrawGeometry(Stroke, P, pg);
                    dc.Pop();
                    break;
                // Three bars of heights 6, 13 and 8 resting on a 16-wide base bar.
                case IconType.Alignment:
                    dc.DrawRoundedRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20), 3, 3);
                    Fill = Brushes.SaddleBrown;
                    dc.DrawRectangle(Fill, null, new Rect(2, 16, 16, 2));
                    dc.DrawRectangle(Fill, null, new Rect(3, 9, 4, 6));
                    dc.DrawRectangle(Fill, null, new Rect(8, 2, 4, 13));
                    dc.DrawRectangle(Fill, null, new Rect(13, 7, 4, 8));
                    break;
                // Keeps the caller's Stroke and Fill: a short bar in Stroke and a tall bar in
                // Fill.
                case IconType.Size:
                    dc.DrawRoundedRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20), 3, 3);
                    dc.DrawRectangle(Stroke, null, new Rect(5, 9, 4, 9));
                    dc.DrawRectangle(Fill, null, new Rect(11, 2, 4, 16));
                    break;
                // Four orange-red tiles with a 1-unit gap, overlaid by a white square at 33%
                // opacity that lightens their inner corners.
                case IconType.Schemes:
                    Fill = Brushes.OrangeRed;
                    dc.DrawRoundedRectangle(Fill, null, new Rect(0, 0, 9.5, 9.5), 3, 3);
                    dc.DrawRoundedRectangle(Fill, null, new Rect(10.5, 0, 9.5, 9.5), 3, 3);
                    dc.DrawRoundedRectangle(Fill, null, new Rect(0, 10.5, 9.5, 9.5), 3, 3);
                    dc.DrawRoundedRectangle(Fill, null, new Rect(10.5, 10.5, 9.5, 9.5), 3, 3);
                    dc.PushOpacity(0.33);
                    dc.DrawRoundedRectangle(Brushes.White, null, new Rect(4, 4, 12, 12), 3, 3);
                    dc.Pop();
                    break;
                // Expand draws the triangle pointing right; Contract below turns the same triangle
                // 45° about the centre.
                case IconType.Expand:
                    this.DrawTriangle(dc, Settings.Global.LabelBrush, new Pen(Settings.IsDark ? Settings.Global.LabelBrush : Brushes.Gainsboro, 1));
                    break;
                case IconType.Contract:
                    dc.PushTransform(new RotateTransform(45, 10, 10));
                    this.DrawTriangle(dc, Settings.Global.LabelBrush, new Pen(Settings.IsDark ? Settings.Global.LabelBrush : Brushes.Gainsboro, 1));
                    dc.Pop();
                    break;
                case IconType.NewYear:
                case IconType.FinYear:
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));
                    for (double x = 1; x <= 19; x += 3)
                    {
                        // x takes seven columns, 1 to 19, and y five rows, 7 to 19. On row 7 a dot
                        // is drawn 4 higher, at y 3, in every column, and the row-7 dot itself is
                        // skipped for x 1, 4 and 7; on row 19, x 16 and 19 are skipped.
                        for (double y = 7; y <= 19; y += 3)
                        {
                            if (y == 7)
                            {
                                Stroke = Brushes.OrangeRed;
                                if (this.IconType == IconType.FinYear)
                                {
                                    // For FinYear the first column is orange-red and the rest
                                    // DarkCyan; NewYear keeps every dot orange-red.
                                    Stroke = x == 1 ? Brushes.OrangeRed :  Brushes.DarkCyan;
                                }

                                dc.DrawEllipse(Stroke, null, new Point(x, y - 4), 1, 1);
                                if (x < 10) continue;
                            }
                            if (y == 19 && x > 13)
                            {
                                continue;
                            }
                            Stroke = Brushes.OrangeRed;
                            if (this.IconType == IconType.FinYear)
                            {
                                Stroke = x == 1 ? Brushes.OrangeRed : Brushes.DarkCyan;
                            }
                            dc.DrawEllipse(Stroke, null, new Point(x, y), 1, 1);
                        }
                    }
                    break;
                case IconType.DirectConnect:
                    dc.DrawEllipse(Brushes.DarkKhaki, null, new Point(10, 10), 10, 10);
                    dc.DrawEllipse(Settings.Global.WinBackground, null, new Point(10, 10), 3.75, 3.75);
                    WP = new Pen(Settings.Global.WinBackground, 1);
                    // i runs 0, 60 … 360: seven bars with the first and last coinciding. Each bar
                    // is a 10-long chord 3.25 above the centre, cut in the window background
                    // colour across the khaki disc.
                    for (double i = 0; i <= 360; i += 60)
                    {
                        DrawBars(dc, i, WP);
                    }
                    break;
                case IconType.Copies:
                    P = new Pen(Settings.Global.LabelBrush, 0.5);
                    Fill = Settings.Global.ButtonBackground;
                    // Pages at x = 3, 6, 9, each shifted down with x, so the three 10 by 12 sheets
                    // step diagonally; later ones are drawn over earlier ones.
                    for (double x = 3; x <= 9; x += 3)
                    {
                        dc.DrawRectangle(Fill, P, new Rect(x, x - 2, 10, 12));
                    }
                    break;
                // Fill is assigned three times in this case; only the last value, used for the
                // ball, shows, while the first two feed the frame and nothing.
                case IconType.Bin:
                    Fill = Brushes.Transparent;
                    P = new Pen(Settings.Global.LabelBrush, 0.5);
                    dc.DrawRoundedRectangle(Fill, P, new Rect(0.5, 0.5, 19, 19), 2, 2);
                    Fill = Brushes.Gray;
                    dc.DrawRectangle(Brushes.White, P, new Rect(new Point(5.5, 4.5), new Size(9, 2)));
                    Fill = RGBrush.GetBrush(Colors.White, Colors.Gray, 0.7, new Point(0.7, 0.3));
                    dc.DrawEllipse(Fill, null, new Point(10, 12.5), 3, 3);
                    break;
                case IconType.Session:
                    Stroke = Brushes.White;
                    dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, 20, 20));
                    P = new Pen(Stroke, 0.5);
                    Pen P4 = new Pen(Brushes.Black, 1);
                    // Twelve ticks at 30° steps; those at multiples of 90 use the 1-wide pen P4
                    // and the rest the thin pen P.
                    for (double i = 0; i < 360; i += 30)
                    {
                        dc.PushTransform(new RotateTransform(i, 10, 10));
                        dc.DrawLine(i % 90 == 0 ? P4 : P, new Point(10, 0), new Point(10, 2));
                        dc.Pop();
                    }
                    // The two hands are separate rotations, 310° for the long one and 60° for the
                    // short one, each popped straight away.
                    dc.PushTransform(new RotateTransform(310, 10, 10));
                    dc.DrawLine(P4, new Point(10, 12), new Point(10, 4.5));
                    dc.Pop();
                    dc.PushTransform(new RotateTransform(60, 10, 10));
                    dc.DrawLine(P4, new Point(10, 12), new Point(10, 6));
                    dc.Pop();
                    break;
                case IconType.DynamicFilter:
                    // The funnel path becomes a clip, and evenly spaced diagonal lines inside it
                    // make a hatched funnel; Filter further down draws the same thing.
                    Stroke = Settings.IsDark ? Brushes.Yellow : Brushes.DarkSlateGray;
                    P = new Pen(Stroke, 0.5);
                    dc.DrawRoundedRectangle(null, P, new Rect(1, 1, 18, 18), 4, 4);
                    P = new Pen(Stroke, 0.5);
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 4,5 L 16,5 16,7 11,10 11,17 9,16 9,10, 4,7 4,5 16,5");
                    dc.PushClip(pg);
                    // Lines from (0,i) to (i,0) cover the upper-left half and lines from (20,i) to
                    // (i,20) the lower-right half. At i = 20 the second line would collapse to the
                    // single point (20,20), which i < 19 skips.
                    for (double i = 0; i <= 20; i += 2)
                    {
                        dc.DrawLine(P, new Point(0, i), new Point(i, 0));
                        if (i < 19) dc.DrawLine(P, new Point(20, i), new Point(i, 20));
                    }
                    dc.Pop();
                    break;
                case IconType.Taxation:
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(1, 1, 18, 18));
                    Fill = Settings.Global.SaddleBrown;
                    // One converter serves every path in this case. The pediment, two beams and
                    // four columns at x 2, 6.67, 11.33 and 16 are each filled without a pen.
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 0,3.5 L 0,3 10,0 20,3 20,3.5 0,3.5 0,3");
                    dc.DrawGeometry(Fill, null, pg);
                    pg = new PathGeometry();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 2,4 L 18,4 18,5 2,5 2,4 18,4");
                    dc.DrawGeometry(Fill, null, pg);
                    pg = new PathGeometry();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 0,20 L 20,20 20,18.5 0,18.5 0,20 20,20");
                    dc.DrawGeometry(Fill, null, pg);
                    pg = new PathGeometry();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 2,18 L 18,18 18,17 2,17 2,18 18,18");
                    dc.DrawGeometry(Fill, null, pg);
                    pg = new PathGeometry();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 2,5.5 L 4,5.5 4,16.5 2,16.5 2,5.5 4,5.5");
                    dc.DrawGeometry(Fill, null, pg);
                    pg = new PathGeometry();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 6.67,5.5 L 8.67,5.5 8.67,16.5 6.67,16.5 6.67,5.5 8.67,5.5");
                    dc.DrawGeometry(Fill, null, pg);
                    pg = new PathGeometry();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 11.33,5.5 L 13.33,5.5 13.33,16.5 11.33,16.5 11.33,5.5 13.33,5.5");
                    dc.DrawGeometry(Fill, null, pg);
                    pg = new PathGeometry();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 16,5.5 L 18,5.5 18,16.5 16,16.5 16,5.5 18,5.5");
                    dc.DrawGeometry(Fill, null, pg);
                    break;
                case IconType.Charge:
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(1, 1, 18, 18));
                    Fill = LGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, new Point(0, 0), new Point(1, 1));
                    dc.DrawEllipse(Fill, null, new Point(10, 10), 10, 10);
                    P = new Pen(Brushes.White, 0.5);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 8, 8);
                    P = new Pen(Brushes.White, 2);
                    // The horizontal bar is drawn twice, the second time rotated 90° about (10,8)
                    // to make a cross; the lone bar at y 13 sits below it.
                    dc.DrawLine(P, new Point(7, 8), new Point(13, 8));
                    dc.PushTransform(new RotateTransform(90, 10, 8));
                    dc.DrawLine(P, new Point(7, 8), new Point(13, 8));
                    dc.Pop();
                    dc.DrawLine(P, new Point(7, 13), new Point(13, 13));
                    break;
                // The check comes from a rounded rectangle rotated −45° about (5,15) and clipped
                // so only its lower and left sides remain.
                case IconType.Tick:
                    P = new Pen(AllColors.LabelBrush, 2);
                    dc.PushTransform(new RotateTransform(-45, 5, 15));
                    dc.PushClip(new RectangleGeometry(new Rect(0, 10.75, 18.5, 10)));
                    dc.DrawRoundedRectangle(Brushes.Transparent, P, new Rect(7, 6, 20, 10), 1, 1);
                    dc.Pop();
                    dc.Pop();
                    break;
                // A rotated filled rectangle partly covered by a second one in the window
                // background colour, leaving an L-shaped check inside a ring of Stroke.
                case IconType.TickBox:
                    P = new Pen(Stroke, 2);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 9, 9);
                    dc.PushTransform(new RotateTransform(-45, 9, 12.5));
                    dc.DrawRoundedRectangle(Stroke, null, new Rect(8, 8.5, 8, 5), 1, 1);
                    dc.DrawRoundedRectangle(AllColors.WinBackground, null, new Rect(10, 8, 8, 3.5), 1, 1);
                    dc.Pop();
                    break;
                // The Print shape with fixed colours and no outlines on the sheets.
                case IconType.GridPrint:
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 6,15 L 2,15 2,9 18,9 18,15 14,15");
                    dc.DrawGeometry(Brushes.SaddleBrown, null, pg);
                    dc.DrawRectangle(Brushes.LightGray, null, new Rect(new Point(6, 12), new Size(8, 5)));
                    dc.DrawRectangle(Brushes.LightGray, null, new Rect(new Point(6, 3), new Size(8, 6)));
                    break;
                case IconType.EMail:
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 3,4 L 6,9.25 13,10 6,10.75 3,16 17,10 3,4 6,9.25");
                    dc.DrawGeometry(Brushes.DodgerBlue, null, pg);
                    break;
                // The framed box of No below, plus a check made like TickBox's from a SaddleBrown
                // bar partly covered by a White one.
                case IconType.Yes:
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));
                    P = new Pen(Settings.Global.SaddleBrown, 1);
                    dc.DrawRoundedRectangle(Brushes.Transparent, P, new Rect(2, 2, 16, 16), 3, 3);
                    dc.PushTransform(new RotateTransform(-45, 9, 12.5));
                    dc.DrawRoundedRectangle(Settings.Global.SaddleBrown, null, new Rect(8, 8.75, 8, 4.75), 1, 1);
                    dc.DrawRoundedRectangle(Settings.Global.White, null, new Rect(10, 8, 8, 3.5), 1, 1);
                    dc.Pop();
                    break;
                case IconType.No:
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));
                    P = new Pen(Settings.Global.SaddleBrown, 1);
                    dc.DrawRoundedRectangle(Brushes.Transparent, P, new Rect(2, 2, 16, 16), 3, 3);
                    break;
                // The Copy geometry turned 180° about the centre.
                case IconType.Paste:
                    P1 = new Pen(Settings.Global.LabelBrush, 1);
                    pg10 = new PathGeometry();
                    pfcc7 = new PathFigureCollectionConverter();
                    pg10.Figures = (PathFigureCollection)pfcc7.ConvertFromString("M 4,8 L 4,18 12,18 12,8 4,8 4,18 M 9,6 L 9,3 17,3, 17,13 14,13");
                    dc.PushTransform(new RotateTransform(180, 10, 10));
                    dc.DrawGeometry(Settings.Global.White, P1, pg10);
                    dc.Pop();
                    break;
                case IconType.Notes:
                    dc.DrawRoundedRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20), 3, 3);
                    for (double y = 3.75; y <= 15.75; y += 3)
                    {
                        // Rows at y 3.75 and 6.75 are 9 wide; rows at 9.75, 12.75 and 15.75 are 14
                        // wide.
                        if (y <= 7.5)
                        {
                            dc.DrawRectangle(Brushes.DodgerBlue, null, new Rect(3, y, 9, 1));
                        }
                        else
                        {
                            dc.DrawRectangle(Brushes.DodgerBlue, null, new Rect(3, y, 14, 1));
                        }
                    }
                    break;
                // Same hub and eight notches as Settings, using the caller's Stroke instead of a
                // theme colour.
                case IconType.DocSel:
                    WP = new Pen(Stroke, StrokeWidth);
                    dc.DrawEllipse(Brushes.Transparent, WP, new Point(10, 10), 2.5, 2.5);
                    for (double i = 0; i < 360; i += 45)
                    {
                        DrawArc(dc, i, WP);
                    }
                    break;
                case IconType.Upload:
                case IconType.Download:
                    WP = new Pen(Stroke, 2);
                    // Excluding (7,0,6,10) from the clip opens a 6-wide gap in the top of the
                    // tray, through which the arrow line passes.
                    cg1 = new CombinedGeometry();
                    cg1.Geometry1 = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
                    cg1.Geometry2 = new RectangleGeometry(new Rect(7, 0, 6, 10));
                    cg1.GeometryCombineMode = GeometryCombineMode.Exclude;
                    dc.PushClip(cg1);
                    dc.DrawRoundedRectangle(null, WP, new Rect(1, 7, 18, 11), 3, 3);
                    dc.Pop();
                    dc.DrawLine(WP, new Point(10, 2), new Point(10, 13));

                    pg1 = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    // Upload puts the arrowhead at the top of the line, y 2; Download puts it at
                    // the bottom, y 13.
                    if (this.IconType == IconType.Upload)
                    {
                        pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 7.5,4.5 L 10,2 12.5,4.5");
                    }
                    else
                    {
                        pg1.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 7.5,10.5 L 10,13 12.5,10.5");
                    }
                    dc.DrawGeometry(null, WP, pg1);
                    break;
                case IconType.Select:
                    P1 = new Pen(Stroke, 1);
                    dc.DrawRoundedRectangle(null, P1, new Rect(1, 1, 18, 18), 3, 3);
                    // Rows at y 5.75, 8.75, 11.75 and 14.75: four bullet dots, each with a line
                    // from x 7 to 16.
                    for (double y = 5.75; y <= 15; y += 3)
                    {
                        dc.DrawEllipse(Stroke, null, new Point(5, y), 1, 1);
                        dc.DrawLine(P1, new Point(7, y), new Point(16, y));
                    }
                    break;
                // RightArrow and LeftArrow fill the same triangles as Right and Left with
                // IconForeground and no pen.
                case IconType.RightArrow:
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 7,6 L 13,10 7,14 7,6, 13,10");
                    dc.DrawGeometry(IconForeground, null, pg);
                    break;
                case IconType.LeftArrow:
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 13,6 L 7,10 13,14 13,6, 7,10");
                    dc.DrawGeometry(IconForeground, null, pg);
                    break;
                // A baseline at y 10 with bars above it and one bar hanging below, from y 12 to
                // 16.
                case IconType.DoubleBar:
                    WP = new Pen(Settings.Global.BorderBrush, 0.5);
                    dc.DrawLine(WP, new Point(0, 10), new Point(20, 10));
                    dc.DrawRectangle(Brushes.Chocolate, null, new Rect(3, 5, 3, 7));
                    dc.DrawRectangle(Brushes.Chocolate, null, new Rect(7, 2, 3, 10));
                    dc.DrawRectangle(Brushes.Chocolate, null, new Rect(11, 12, 3, 4));
                    dc.DrawRectangle(Brushes.Chocolate, null, new Rect(15, 7, 3, 5));
                    break;
                // The first point after M is an implicit line, so the figure opens with a short
                // stub at the top right; a second sub-path adds the matching stub at the bottom.
                case IconType.Totals:
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 16,6 15.5,5.5 L 5.5,5.5 10.5,10.5 5.5,15.5 15.5,15.5 16,15 M 16,15 L 15.5,15.5");
                    P = new Pen(Settings.Global.SaddleBrown, 2);
                    dc.DrawGeometry(null, P, pg);
                    break;
                case IconType.Clock:
                    P = new Pen(Settings.Global.SaddleBrown, 1);
                    // Twelve hour ticks from the edge to 2.5 inside it; the long hand points up
                    // and the short hand is rotated 120°.
                    for (double Ang = 0; Ang < 360; Ang += 30)
                    {
                        dc.PushTransform(new RotateTransform(Ang, 10, 10));
                        dc.DrawLine(P, new Point(10, 0), new Point(10, 2.5));
                        dc.Pop();
                    }
                    dc.DrawLine(P, new Point(10, 12), new Point(10, 3.5));
                    dc.PushTransform(new RotateTransform(120, 10, 10));
                    dc.DrawLine(P, new Point(10, 12), new Point(10, 5.5));
                    dc.Pop();
                    break;
                // Two orange-red triangles pointing outward, left and right, with a 2-unit gap
                // between them.
                case IconType.Damaged:
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 2,10 L 9,4 9,16 2,10");
                    dc.DrawGeometry(Brushes.OrangeRed, null, pg);
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 18,10 L 11,4 11,16 18,10");
                    dc.DrawGeometry(Brushes.OrangeRed, null, pg);
                    break;
                // Same truck as LandedCost in the highlight colour, with white stripes on the back
                // door.
                case IconType.Warehouse:
                    Fill = Settings.Global.HighlightTextBoxBrush;
                    P = new Pen(Fill, 1);
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 0,16 L 0,7 6,7, 6,11 14,11 14,16 0,16");
                    dc.DrawGeometry(Fill, null, pg);
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 1,12 1,2, 7,2 12,12 1,12");
                    dc.DrawGeometry(Brushes.Transparent, P, pg);
                    dc.DrawEllipse(Settings.Global.White, null, new Point(3, 16), 2.5, 2.5);
                    dc.DrawEllipse(Fill, null, new Point(3, 16), 1.5, 1.5);
                    dc.DrawEllipse(Settings.Global.White, null, new Point(11, 16), 2.5, 2.5);
                    dc.DrawEllipse(Fill, null, new Point(11, 16), 1.5, 1.5);
                    dc.DrawRectangle(Fill, null, new Rect(15, 4, 0.5, 11));
                    dc.DrawRectangle(Fill, null, new Rect(14, 15, 6, 0.5));
                    dc.DrawRectangle(Fill, null, new Rect(7, 9, 2, 1));
                    dc.DrawRectangle(Fill, null, new Rect(16, 6, 4, 8.5));
                    // Stripes at y 7.5, 9.5, 11.5 and 13.5, each 0.5 high, across the door at x
                    // 16–20.
                    for (double j = 7.5; j <= 14; j += 2)
                    {
                        dc.DrawRectangle(Settings.Global.White, null, new Rect(16, j, 4, 0.5));
                    }
                    break;
                case IconType.TreePlus:
                case IconType.TreeMinus:
                    // As with Slide, Width and Height change to 16 during render, and the tile is
                    // drawn on a 16-unit grid centred at (8,8).
                    Width = 16;
                    Height = 16;
                    dc.DrawRoundedRectangle(Settings.Global.ExpanderBackground, null, new Rect(0, 0, 16, 16), 3, 3);
                    WP = new Pen(Settings.Global.LabelBrush, 1);
                    dc.DrawLine(WP, new Point(5, 8), new Point(11, 8));
                    if (this.IconType == IconType.TreePlus)
                    {
                        dc.DrawLine(WP, new Point(8, 5), new Point(8, 11));
                    }
                    break;
                // Draws Text alone, centred, in 12-point Calibri with the highlight brush.
                case IconType.Symbol:
                    ft = Utility.GetFormattedText(this.Text, Settings.Global.HighlightTextBoxBrush, FontStyles.Normal, FontWeights.DemiBold, FlowDirection.LeftToRight, "Calibri", 12);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    break;
                case IconType.AI:
                    // The light theme draws a chip with pins around an 11 by 11 body labelled
                    // "AI"; the dark theme draws a plain disc with tiny text.
                    if (!Settings.IsDark)
                    {
                        this.Fill = Settings.Global.IconColor;
                        this.Stroke = this.Fill;
                        P = new Pen(Stroke, 0.5);
                        dc.DrawEllipse(null, P, new Point(2.5, 6.75), 1, 1);
                        dc.DrawEllipse(null, P, new Point(2.5, 13.25), 1, 1);
                        dc.DrawLine(P, new Point(3.25, 6.75), new Point(4.5, 6.75));
                        dc.DrawLine(P, new Point(3.25, 13.25), new Point(4.5, 13.25));
                        dc.DrawLine(P, new Point(2.75, 10), new Point(4.5, 10));
                        dc.DrawEllipse(null, P, new Point(17.5, 6.75), 1, 1);
                        dc.DrawEllipse(null, P, new Point(17.5, 13.25), 1, 1);
                        dc.DrawLine(P, new Point(16.75, 6.75), new Point(15.5, 6.75));
                        dc.DrawLine(P, new Point(16.75, 13.25), new Point(15.5, 13.25));
                        dc.DrawLine(P, new Point(17.25, 10), new Point(15.5, 10));
                        dc.DrawEllipse(null, P, new Point(5, 3), 1, 1);
                        dc.DrawEllipse(null, P, new Point(5, 17), 1, 1);
                        dc.DrawEllipse(null, P, new Point(15, 3), 1, 1);
                        dc.DrawEllipse(null, P, new Point(15, 17), 1, 1);
                        dc.DrawLine(P, new Point(6, 3), new Point(7.5, 3));
                        dc.DrawLine(P, new Point(14, 3), new Point(12.25, 3));
                        dc.DrawLine(P, new Point(7.25, 3), new Point(7.25, 4.5));
                        dc.DrawLine(P, new Point(12.5, 3), new Point(12.5, 4.5));

                        dc.DrawLine(P, new Point(6, 17), new Point(7.5, 17));
                        dc.DrawLine(P, new Point(14, 17), new Point(12.25, 17));
                        dc.DrawLine(P, new Point(7.25, 17), new Point(7.25, 15.5));
                        dc.DrawLine(P, new Point(12.5, 17), new Point(12.5, 15.5));

                        dc.DrawLine(P, new Point(10, 2.75), new Point(10, 4.5));
                        dc.DrawLine(P, new Point(10, 17.25), new Point(10, 15.5));

                        P = new Pen(Stroke, 1);
                        dc.DrawRoundedRectangle(this.Fill, null, new Rect(4.5, 4.5, 11, 11), 2, 2);
                        ft = Utility.GetFormattedText("AI", Settings.IsDark ? Brushes.White : Brushes.White, FontStyles.Normal, FontWeights.Normal, FlowDirection.LeftToRight, "Arial", 4);
                        dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    }
                    else
                    {
                        this.Fill = Settings.IsDark ? Brushes.DarkSlateBlue : Brushes.DarkSlateGray;
                        dc.DrawEllipse(this.Fill, null, new Point(10, 10), 7, 7);
                        ft = Utility.GetFormattedText("AI", Brushes.White, FontStyles.Normal, FontWeights.Normal, FlowDirection.LeftToRight, "Arial", 3);
                        dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    }
                    break;
                // Fill and Stroke are both reassigned from the theme; the ring and the text use
                // Fill.
                case IconType.FIFO:
                    this.Fill = Settings.IsDark ? Brushes.White : Brushes.DarkSlateGray;
                    this.Stroke = Settings.IsDark ? Brushes.DarkSlateBlue : Brushes.DarkSlateGray;
                    P = new Pen(Fill, 0.25);
                    dc.DrawEllipse(null, P, new Point(10, 10), 7, 7);
                    ft = Utility.GetFormattedText("FIFO", this.Fill, FontStyles.Normal, FontWeights.ExtraBold, FlowDirection.LeftToRight, "Arial", 3.25);
                    dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, ((ActualHeight - ft.Height) / 2)));
                    break;
                case IconType.Coupon:
                    // A ticket shape with three overlapping orange-red rings and two lines of very
                    // small text placed at fixed points rather than centred.
                    dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(0xFF, 0xE8, 0xE8, 0xE8)), null, new Rect(1, 4, 18, 12), 2, 2);
                    P1 = new Pen(Brushes.OrangeRed, 0.2);
                    dc.DrawEllipse(null, P1, new Point(3.5, 10), 1, 1);
                    dc.DrawEllipse(null, P1, new Point(4.5, 10), 1, 1);
                    dc.DrawEllipse(null, P1, new Point(5.5, 10), 1, 1);
                    ft = Utility.GetFormattedText("Coupon", Brushes.DarkSlateGray, FontStyles.Italic, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 2.25);
                    dc.DrawText(ft, new Point(2.5, 6));
                    ft = Utility.GetFormattedText("DWI 123456789", Brushes.DarkSlateGray, FontStyles.Normal, FontWeights.UltraLight, FlowDirection.LeftToRight, "Arial", 1.5);
                    dc.DrawText(ft, new Point(2.5, 12));
                    break;
                case IconType.Calculator:
                    // Fill is replaced on each render with a theme-dependent radial brush for the
                    // nine dots.
                    if (!Settings.IsDark) this.Fill = RGBrush.GetBrush(Colors.White, Colors.DarkOliveGreen, 0.7, new Point(0.7, 0.3));
                    else this.Fill = RGBrush.GetBrush(Colors.White, Colors.Goldenrod, 0.7, new Point(0.7, 0.3));
                    // A 3 by 3 grid of dots at 4, 10 and 16 on each axis.
                    dc.DrawEllipse(this.Fill, null, new Point(4, 4), 2, 2);
                    dc.DrawEllipse(this.Fill, null, new Point(4, 10), 2, 2);
                    dc.DrawEllipse(this.Fill, null, new Point(4, 16), 2, 2);
                    dc.DrawEllipse(this.Fill, null, new Point(10, 4), 2, 2);
                    dc.DrawEllipse(this.Fill, null, new Point(10, 10), 2, 2);
                    dc.DrawEllipse(this.Fill, null, new Point(10, 16), 2, 2);
                    dc.DrawEllipse(this.Fill, null, new Point(16, 4), 2, 2);
                    dc.DrawEllipse(this.Fill, null, new Point(16, 10), 2, 2);
                    dc.DrawEllipse(this.Fill, null, new Point(16, 16), 2, 2);
                    break;
                case IconType.Filter:
                    Stroke = Settings.IsDark ? Brushes.Yellow : Brushes.DarkSlateGray;
                    P = new Pen(Stroke, 0.5);
                    dc.DrawRoundedRectangle(null, P, new Rect(1, 1, 18, 18), 4, 4);
                    P = new Pen(Stroke, 0.5);
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 4,5 L 16,5 16,7 11,10 11,17 9,16 9,10, 4,7 4,5 16,5");
                    dc.PushClip(pg);
                    for (double i = 0; i <= 20; i += 2)
                    {
                        dc.DrawLine(P, new Point(0, i), new Point(i, 0));
                        if (i < 19) dc.DrawLine(P, new Point(20, i), new Point(i, 20));
                    }
                    dc.Pop();
                    break;
                case IconType.Counter:
                    dc.DrawRectangle(IconBackground, null, new Rect(0, 0, 20, 20));
                    // The inner loop breaks after one dot at x 5 and after two at x 10 and runs
                    // all three at x 15, giving 1 + 2 + 3 = 6 dots in a staircase.
                    for (double x = 5; x <= 15; x += 5)
                    {
                        int i = 0;
                        for (double y = 5; y <= 15; y += 5)
                        {
                            dc.DrawEllipse(Brushes.OrangeRed, null, new Point(x, y), 1.5, 1.5);
                            i++;
                            if (x == 5 && i >= 1 || x == 10 && i >= 2) break;
                        }
                    }
                    break;
                // Two groups of three lines; the second and third line in each group are indented
                // to x 8.
                case IconType.Hierarchy:
                    P1 = new Pen(Settings.Global.LabelBrush, 1);
                    dc.DrawLine(P1, new Point(4, 4.5), new Point(12, 4.5));
                    dc.DrawLine(P1, new Point(8, 6.5), new Point(16, 6.5));
                    dc.DrawLine(P1, new Point(8, 8.5), new Point(16, 8.5));
                    dc.DrawLine(P1, new Point(4, 11.5), new Point(12, 11.5));
                    dc.DrawLine(P1, new Point(8, 13.5), new Point(16, 13.5));
                    dc.DrawLine(P1, new Point(8, 15.5), new Point(16, 15.5));
                    break;
                // The "%" is nudged 0.3 right and down from the computed centre.
                case IconType.Discount:
                    P1 = new Pen(Settings.Global.LabelBrush, 1);
                    dc.DrawEllipse(null, P1, new Point(10, 10), 9.5, 9.5);
                    ft = Utility.GetFormattedText("%", Settings.Global.LabelBrush, FontStyles.Normal, FontWeights.Bold, FlowDirection.LeftToRight, "Arial", 10);
                    dc.DrawText(ft, new Point(((ActualWidth - ft.Width) / 2) + 0.3, ((ActualHeight - ft.Height) / 2) + 0.3));
                    break;
                // Stroke follows the theme. A ring of radius 8.5 with an open check path drawn
                // with a 1-wide pen.
                case IconType.Check:
                    Stroke = Settings.IsDark ? Brushes.Yellow : Brushes.SaddleBrown;
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 20, 20));
                    P = new Pen(Stroke, 1);
                    dc.DrawEllipse(Brushes.Transparent, P, new Point(10, 10), 8.5, 8.5);
                    pg = new PathGeometry();
                    pfcc = new PathFigureCollectionConverter();
                    pg.Figures = (PathFigureCollection)pfcc.ConvertFromString("M 6,11 L 8.5,14 L 14.25,7");
                    P = new Pen(Stroke, 1);
                    dc.DrawGeometry(null, P, pg);
                    break;
                case IconType.Processed:
                    Stroke = Settings.IsDark ? Brushes.DodgerBlue : Brushes.SaddleBrown;
                    P = new Pen(Stroke, 2);
                    dc.DrawEllipse(null, P, new Point(10, 10), 8, 8);
                    // Eight thick lines from the centre, in the background colour of each theme,
                    // cut notches through the outer ring; the two thinner rings drawn afterwards
                    // cross those cuts.
                    P = new Pen(Settings.IsDark ? Brushes.Black : Brushes.White, 3);
                    for (double i = 0; i < 360; i += 45)
                    {
                        dc.PushTransform(new RotateTransform(i, 10, 10));
                        dc.DrawLine(P, new Point(10, 10), new Point(10, 0));
                        dc.Pop();
                    }
                    P = new Pen(Stroke, 1);
                    dc.DrawEllipse(null, P, new Point(10, 10), 6.5, 6.5);
                    dc.DrawEllipse(null, P, new Point(10, 10), 3, 3);
                    break;
                // One horizontal line for Minus; Plus adds the vertical line.
                case IconType.Plus:
                case IconType.Minus:
                    WP = new Pen(Settings.IsDark ? Brushes.Chocolate : Brushes.SaddleBrown, 1.5);
                    dc.DrawLine(WP, new Point(5, 10), new Point(15, 10));
                    if (this.IconType == IconType.Plus)
                    {
                        dc.DrawLine(WP, new Point(10, 5), new Point(10, 15));
                    }
                    break;
                case IconType.Barcode:
                    // Stroke becomes the label brush. Bars of pen widths 0.5, 2 and 1.5 at fixed x
                    // positions, with a white strip along the bottom.
                    Stroke = AllColors.LabelBrush;
                    P = new Pen(Stroke, 0.5);
                    dc.DrawLine(P, new Point(2.5, 2), new Point(2.5, 18));
                    dc.DrawLine(P, new Point(17.5, 2), new Point(17.5, 18));
                    dc.DrawLine(P, new Point(12.25, 2), new Point(12.25, 18));
                    P = new Pen(Stroke, 2);
                    dc.DrawLine(P, new Point(5.05, 2), new Point(5.05, 18));
                    dc.DrawLine(P, new Point(14.95, 2), new Point(14.95, 18));
                    P = new Pen(Stroke, 0.5);
                    dc.DrawLine(P, new Point(7.9, 2), new Point(7.9, 18));
                    P = new Pen(Stroke, 1.5);
                    dc.DrawLine(P, new Point(10.15, 2), new Point(10.15, 18));
                    dc.DrawRectangle(AllColors.White, null, new Rect(3.5, 14.5, 13, 3.5));
                    ft = Utility.GetFormattedText("587 172", Stroke, FontStyles.Normal, FontWeights.UltraLight, FlowDirection.LeftToRight, "Arial", 3);
                    // The label is centred in the 10-unit span that starts at x 5, then drawn at y
                    // 15 inside the white strip.
                    dc.DrawText(ft, new Point(5 + ((10 - ft.Width)/2), 15));
                    break;
                case IconType.PlainDocument:
                    Fill = Settings.Global.FullDark;
                    this.DrawDocument(dc, Settings.IsDark ? Brushes.White : Brushes.DarkSlateGray);
                    break;
                case IconType.SalesTeam:
                    // The fill gradient depends on the theme.
                    if (Settings.IsDark) Fill = LGBrush.GetBrush(Colors.Silver, Colors.GhostWhite, new Point(0, 0), new Point(1, 0));
                    else Fill = LGBrush.GetBrush(Colors.Gray, Colors.DarkSlateGray, new Point(0, 0), new Point(1, 0));
                    double w = 8;
                    double x1 = 2;
                    for (double y = 2; y <= 18; y += 2)
                    {
                        // y runs 2, 4 … 18: nine bars. x1 goes up 2 per row while y ≤ 10 (4, 6 …
                        // 12) and back down after (10, 8 … 4), so the 8-wide bars form a chevron
                        // pointing right.
                        if (y > 10) x1 -= 2; else x1 += 2;
                        dc.DrawRectangle(Fill, null, new Rect(x1, y - 0.5, w, 1));
                    }
                    break;
            }
            // Removes the clip pushed before the switch, so every case above must leave its own
            // pushes popped.
            dc.Pop();
        }

        /// <summary>
        /// A filled right-pointing triangle 5 wide and 8 high centred on the box, outlined with the
        /// given pen.
        /// </summary>
        public void DrawTriangle(DrawingContext dc, Brush B, Pen P)
        {
            PathGeometry pg1 = new PathGeometry();
            PathFigureCollectionConverter pf1 = new PathFigureCollectionConverter();
            pg1.Figures = (PathFigureCollection)pf1.ConvertFromString("M 7.5,6 L 12.5,10 7.5,14 7.5,6, 12.5,10");
            dc.DrawGeometry(B, P, pg1);
        }
        /// <summary>
        /// A 10-long line from x 0 to the centre's x at y 6.75, rotated about the centre, so each
        /// call cuts a chord 3.25 above the centre at the given angle.
        /// </summary>
        void DrawBars(DrawingContext dc, Double Angle, Pen P)
        {
            dc.PushTransform(new RotateTransform(Angle, 10, 10));
            dc.DrawLine(P, new Point(0, 6.75), new Point(10, 6.75));
            dc.Pop();
        }
        /// <summary>
        /// Draws a page in the current Fill, so callers set Fill first. With VerticalLines, which
        /// both callers leave at true, two Fill strips at x 9 and 13 split the five white rows into
        /// columns.
        /// </summary>
        void DrawJournal(DrawingContext dc, Boolean VerticalLines = true)
        {
            PathGeometry pg1 = new PathGeometry();
            PathFigureCollectionConverter pf1 = new PathFigureCollectionConverter();

            pg1.Figures = (PathFigureCollection)pf1.ConvertFromString("M 1,0 L 1,20 19,20, 19,5 14,0 0,0");
            dc.DrawGeometry(Fill, null, pg1);

            pg1 = new PathGeometry();
            pf1 = new PathFigureCollectionConverter();
            pg1.Figures = (PathFigureCollection)pf1.ConvertFromString("M 18.5,5 L 14,0.5 14,5, 18.5,5");
            // The folded corner is filled Lavender over the page's cut corner at the top right.
            dc.DrawGeometry(Brushes.Lavender, null, pg1);

            dc.DrawRectangle(Brushes.White, null, new Rect(3, 7, 14, 1));
            dc.DrawRectangle(Brushes.White, null, new Rect(3, 9, 14, 1));
            dc.DrawRectangle(Brushes.White, null, new Rect(3, 11, 14, 1));
            dc.DrawRectangle(Brushes.White, null, new Rect(3, 13, 14, 1));
            dc.DrawRectangle(Brushes.White, null, new Rect(3, 15, 14, 1));
            if (VerticalLines)
            {
                dc.DrawRectangle(Fill, null, new Rect(9, 7, 1, 10));
                dc.DrawRectangle(Fill, null, new Rect(13, 7, 1, 10));
            }
        }
        /// <summary>
        /// Rotations about (10,17) fan the receipts out from near the bottom. The first loop draws
        /// white sheets at −21, −14 and −7 degrees, the second at 21, 14 and 7, and its last pass,
        /// x = 0, draws the upright front receipt in B with a white dot, on top of the others.
        /// </summary>
        public void DrawRecPay(DrawingContext dc, SolidColorBrush B)
        {
            Pen P = new Pen(B, 0.5);
            for (double x = -21; x <= -7; x += 7)
            {
                dc.PushTransform(new RotateTransform(x, 10, 17));
                dc.DrawRectangle(Brushes.White, P, new Rect(6, 1, 8, 16));
                dc.Pop();
            }
            for (double x = 21; x >= 0; x -= 7)
            {
                dc.PushTransform(new RotateTransform(x, 10, 17));
                if (x > 0) dc.DrawRectangle(Brushes.White, P, new Rect(6, 1, 8, 16));
                else
                {
                    dc.DrawRectangle(B, null, new Rect(6, 1, 8, 16));
                    dc.DrawEllipse(Brushes.White, null, new Point(10, 9), 2, 2);
                }
                dc.Pop();
            }
        }
        /// <summary>
        /// Like DrawJournal, this reads Fill for the page, so callers assign it first; B colours
        /// the text rows, and a Fill strip at x 12 breaks the rows from y 7 to 17.
        /// </summary>
        void DrawDocument(DrawingContext dc, SolidColorBrush B)
        {
            PathGeometry pg1 = new PathGeometry();
            PathFigureCollectionConverter pf1 = new PathFigureCollectionConverter();
            pg1.Figures = (PathFigureCollection)pf1.ConvertFromString("M 1,0 L 1,20 19,20, 19,5 14,0 0,0");
            dc.DrawGeometry(Fill, null, pg1);

            pg1 = new PathGeometry();
            pf1 = new PathFigureCollectionConverter();
            pg1.Figures = (PathFigureCollection)pf1.ConvertFromString("M 18.5,5 L 14,0.5 14,5, 18.5,5");
            dc.DrawGeometry(Brushes.Gray, null, pg1);

            // A short heading row, four full rows, then a short total row at the bottom right.
            dc.DrawRectangle(B, null, new Rect(3, 4, 7, 1));
            dc.DrawRectangle(B, null, new Rect(3, 7, 14, 1));
            dc.DrawRectangle(B, null, new Rect(3, 9, 14, 1));
            dc.DrawRectangle(B, null, new Rect(3, 11, 14, 1));
            dc.DrawRectangle(B, null, new Rect(3, 13, 14, 1));
            dc.DrawRectangle(B, null, new Rect(13, 15, 4, 1));
            dc.DrawRectangle(Fill, null, new Rect(12, 7, 1, 10));
        }
        void DrawLines(DrawingContext dc, Pen WP, Double Top)
        {
            dc.DrawLine(WP, new Point(5, Top), new Point(15, Top));
        }
        /// <summary>
        /// The arc from (8,2) to (12,2) has radius 2 on a 4-wide chord, a half circle; sweeping
        /// counterclockwise it bows down toward the centre. Rotated copies around the hub give the
        /// notched outline used by Settings and DocSel.
        /// </summary>
        void DrawArc(DrawingContext dc, Double Angle, Pen P)
        {
            PathGeometry pg1 = new PathGeometry();

            PathFigure pf = new PathFigure();
            pf.StartPoint = new Point(8, 2);
            ArcSegment arcSegment = new ArcSegment();
            arcSegment.Point = new Point(12, 2);
            arcSegment.Size = new Size(2, 2);
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Counterclockwise;
            pf.Segments.Add(arcSegment);
            pg1.Figures.Add(pf);

            dc.PushTransform(new RotateTransform(Angle, 10, 10));
            dc.DrawGeometry(Brushes.Transparent, P, pg1);
            dc.Pop();
        }
        /// <summary>
        /// Opacity is pushed before the rotation and both are popped in reverse order. The dot sits
        /// 7 units above the centre, so rotated copies form a ring.
        /// </summary>
        void DrawCircle(DrawingContext dc, Double Angle, Brush B, Double Opacity)
        {
            dc.PushOpacity(Opacity);
            dc.PushTransform(new RotateTransform(Angle, 10, 10));
            dc.DrawEllipse(B, null, new Point(10, 3), 1.75, 1.75);
            dc.Pop();
            dc.Pop();
        }

        /// <summary>
        /// Sets WaitStarted first so the first animated frame already draws visible dots. Counter
        /// runs linearly from 0 to 800 over 200 seconds and repeats: 4 counts a second, so the
        /// spinner steps 45° four times a second and turns fully every 2 seconds.
        /// </summary>
        public void StartWait()
        {
            WaitStarted = true;
            Int32Animation aniFrame = new Int32Animation();
            aniFrame.Duration = new Duration(new TimeSpan(0, 0, 0, 200));
            aniFrame.From = 0;
            aniFrame.To = Opacities.Length * 100;
            aniFrame.RepeatBehavior = RepeatBehavior.Forever;
            // The animation value takes precedence over Counter's local value until it is removed
            // in StopWait.
            this.BeginAnimation(IconBox.CounterProperty, aniFrame);
        }
        /// <summary>
        /// Removing the animation returns Counter to its base value. The following assignment
        /// always changes it, 0 to 800 or anything else to 0, so the AffectsRender redraw happens
        /// and shows the dots hidden now that WaitStarted is false; 800 % 8 = 0, the same phase as
        /// 0.
        /// </summary>
        public void StopWait()
        {
            WaitStarted = false;
            this.BeginAnimation(IconBox.CounterProperty, null);
            this.Counter = (this.Counter == 0 ? Opacities.Length * 100 : 0);
        }

        void DrawBar(DrawingContext dc, Double Angle, Pen P)
        {
            dc.PushTransform(new RotateTransform(Angle, 10, 10));
            dc.DrawLine(P, new Point(10, 10), new Point(10, 18));
            dc.Pop();
        }

        void DrawLongerBar(DrawingContext dc, Double Angle, Pen P)
        {
            dc.PushTransform(new RotateTransform(Angle, 10, 10));
            dc.DrawLine(P, new Point(10, 10), new Point(10, 19.5));
            dc.Pop();
        }

        /// <summary>
        /// A ray from 3 to 8 units below the centre, rotated to the given angle; the Focus case
        /// calls it for each of its eight rays.
        /// </summary>
        void DrawLine(DrawingContext dc, Double Angle, Pen P)
        {
            dc.PushTransform(new RotateTransform(Angle, 10, 10));
            dc.DrawLine(P, new Point(10, 13), new Point(10, 18));
            dc.Pop();
        }

        /// <summary>
        /// Turns Position into Day, Month or Year by where Y, M and D first appear in the
        /// upper-cased format. For "dd/MM/yyyy", dp = 0, mp = 3, yp = 6: Position 1 stays Day, 2
        /// finds M between D and Y and gives Month, 3 finds Y last and gives Year.
        /// </summary>
        public void SetDatePart()
        {
            if (this.Position > 0)
            {
                IconType PD = IconType.Day;
                string S = Settings.Country.DateFormat.ToUpper();
                // IndexOf returns −1 for a missing letter, which then compares as earlier than
                // every other field.
                int yp = S.IndexOf('Y');
                int mp = S.IndexOf('M');
                int dp = S.IndexOf('D');
                // Positions above 3 match no case and fall through with Day, the default assigned
                // above.
                switch (Position)
                {
                    case 1:
                        if (yp < mp && yp < dp) PD = IconType.Year;
                        if (mp < yp && mp < dp) PD = IconType.Month;
                        break;
                    case 2:
                        if (yp > mp && yp < dp || yp > dp && yp < mp) PD = IconType.Year;
                        if (mp > yp && mp < dp || mp > dp && mp < yp) PD = IconType.Month;
                        break;
                    case 3:
                        if (yp > mp && yp > dp) PD = IconType.Year;
                        if (mp > yp && mp > dp) PD = IconType.Month;
                        break;
                }
                // Setting IconType redraws the icon through its AffectsRender flag.
                this.IconType = PD;
            }
        }
    }
}
