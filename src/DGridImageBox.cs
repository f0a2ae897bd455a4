/*
 * A body cell for image columns that only registers its own default style key, so WPF applies the
 * style defined for DGridImageBox.
 */
using System.Windows;
using System.Windows.Media.Effects;

namespace Dorleno
{
    public class DGridImageBox : DGridBodyCell
    {
        static DGridImageBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DGridImageBox), new FrameworkPropertyMetadata(typeof(DGridImageBox)));
        }
        public DGridImageBox(DGridColumn column) : base(column) { }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
