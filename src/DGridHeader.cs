/*
 * Header cell drawn by the default style keyed by its type. GetData shows the column's Header text
 * and touches nothing else.
 */
using System.Windows;

namespace Dorleno
{
    public class DGridHeader : DGridHeaderFooterCell // http://www.java2s.com/Code/CSharp/XAML/ControlTemplateExample.htm
    {
        static DGridHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DGridHeader), new FrameworkPropertyMetadata(typeof(DGridHeader)));
        }

        public DGridHeader(DGridColumn column) : base(column)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public override void GetData()
        {
            base.GetData();

            Text = Column.Header;
        }
    }
}
