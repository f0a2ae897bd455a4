/*
 * Footer cell drawn by the default style keyed by its type. GetData shows the column's Footer text
 * and touches nothing else.
 */
using System.Windows;

namespace Dorleno
{
    public class DGridFooter : DGridHeaderFooterCell // http://www.java2s.com/Code/CSharp/XAML/ControlTemplateExample.htm
    {
        static DGridFooter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DGridFooter), new FrameworkPropertyMetadata(typeof(DGridFooter)));
        }

        public DGridFooter(DGridColumn column) : base(column)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public override void GetData()
        {
            base.GetData();

            Text = Column.Footer;
        }
    }
}
