/*
 * Drawing surface for a LineGraph: it fills its area with Background and then hands the
 * DrawingContext to Graph.Render, so all chart drawing lives in LineGraph.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno {
    public class LineGraphBoard : FrameworkElement {
        public static DependencyProperty BackgroundProperty;
        public Brush Background {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public static DependencyProperty GraphProperty;
        public LineGraph Graph {
            get {
                return (LineGraph)GetValue(GraphProperty);
            }
            set {
                SetValue(GraphProperty, value);
            }
        }

        public static DependencyProperty RenderProperty;
        /// <summary>
        /// Registered with AffectsRender, like Background, so any change invalidates the visual;
        /// LineGraph increments it only to trigger OnRender.
        /// </summary>
        public int Render {
            get { return (int)GetValue(RenderProperty); }
            set { SetValue(RenderProperty, value); }
        }

        static LineGraphBoard() {
            BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(LineGraphBoard), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));
            GraphProperty = DependencyProperty.Register("Graph", typeof(LineGraph), typeof(LineGraphBoard), new FrameworkPropertyMetadata(null));
            RenderProperty = DependencyProperty.Register("Render", typeof(int), typeof(LineGraphBoard), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        /// <summary>
        /// The graph passed in must already hold its items, as OnRender calls straight back into
        /// it.
        /// </summary>
        public LineGraphBoard(LineGraph graph) {
            Graph = graph;
            MouseDown += LineGraphBoard_MouseDown;
        }

        /// <summary>
        /// A click anywhere on the board recolours through GetColors, which does nothing unless
        /// AutoColor is on.
        /// </summary>
        private void LineGraphBoard_MouseDown(object sender, MouseButtonEventArgs e) {
            Graph.GetColors();
        }

        protected override void OnRender(DrawingContext dc) {
            dc.DrawRectangle(Background, null, new Rect(RenderSize));
            Graph.Render(dc);
        }
    }
}
