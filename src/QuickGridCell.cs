/*
 * A light templated control that serves as one cell in QuickGrid's fixed pool and exposes a Text
 * dependency property for its template to show. Each cell keeps a reference to its owning grid and
 * passes mouse-wheel turns on to that grid's NavigateAsync, so scrolling over any cell moves the
 * grid one row. Cells take no keyboard focus and are skipped by Tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno
{
    public class QuickGridCell : Control
    {
        /// <summary>
        /// The default value is an empty string, so Text is never null unless set to null.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(QuickGridCell), new FrameworkPropertyMetadata(""));
        static QuickGridCell()
        {
            // Points the default style key at this type, so the cell's appearance comes from a
            // style keyed by QuickGridCell.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QuickGridCell), new FrameworkPropertyMetadata(typeof(QuickGridCell)));

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public QuickGrid QGrid;

        public QuickGridCell(string text, QuickGrid qgrid)
        {
            Text = text;
            QGrid = qgrid;
            VerticalContentAlignment = VerticalAlignment.Center;
            IsTabStop = false;
            Focusable = false;
            // The handler needs QGrid, which is set just above, so every cell must be created with
            // its owning grid.
            MouseWheel += QuickGridCell_MouseWheel;
            Padding = new Thickness(6, 2, 6, 2);
        }

        public void SetAlignment(HorizontalAlignment halign)
        {
            HorizontalContentAlignment = halign;
        }

        /// <summary>
        /// Positive Delta scrolls up one row and any other value scrolls down. NavigateAsync
        /// ignores calls made while a draw is still running.
        /// </summary>
        private async void QuickGridCell_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                await QGrid.NavigateAsync("Up");
            }
            else
            {
                await QGrid.NavigateAsync("Down");
            }

        }

    }

}
