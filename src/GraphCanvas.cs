/*
 * A drawing surface whose OnRender hands its DrawingContext to the DrawGraph delegate, so the
 * owning control decides what is drawn. Incrementing Render forces a redraw because that property
 * is registered with AffectsRender.
 */
using System.Windows;
using System.Windows.Media;

namespace Dorleno
{
    public class GraphCanvas : FrameworkElement
    {
        public static DependencyProperty GraphProperty = DependencyProperty.Register("Graph", typeof(DynamicGraph), typeof(GraphCanvas), new FrameworkPropertyMetadata((DynamicGraph)null));
        public static DependencyProperty RenderProperty = DependencyProperty.Register("Render", typeof(int), typeof(GraphCanvas), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public DynamicGraph Graph
        {
            get { return (DynamicGraph)GetValue(GraphProperty); }
            set { SetValue(GraphProperty, value); }
        }

        public int Render
        {
            get { return (int)GetValue(RenderProperty); }
            set { SetValue(RenderProperty, value); }
        }

        /// <summary>
        /// Assigned by the owning control; while it is null, OnRender draws nothing.
        /// </summary>
        public DrawGraph DrawGraph;

        protected override void OnRender(DrawingContext dc)
        {
            // Nothing is drawn until Graph is set.
            if (Graph != null && dc != null)
            {
                DrawGraph?.Invoke(dc);
            }
        }
    }
}
