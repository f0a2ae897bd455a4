/*
 * A body cell for path columns that registers its own default style key; DGridColumn.CreateCells
 * supplies its Geometry and StrokeThickness.
 */
using System.Windows;
using System.Windows.Media.Effects;

namespace Dorleno
{
    public class DGridPathBox : DGridBodyCell
    {
        static DGridPathBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DGridPathBox), new FrameworkPropertyMetadata(typeof(DGridPathBox)));
        }
        public DGridPathBox(DGridColumn column) : base(column) { }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
