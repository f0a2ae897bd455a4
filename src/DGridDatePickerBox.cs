/*
 * Body cell drawn by the default style keyed by its type. For a DateTime column, the inherited
 * GetData also fills Date.
 */
using System.Windows;

namespace Dorleno
{
    public class DGridDatePickerBox : DGridBodyCell // http://www.java2s.com/Code/CSharp/XAML/ControlTemplateExample.htm
    {
        static DGridDatePickerBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DGridDatePickerBox), new FrameworkPropertyMetadata(typeof(DGridDatePickerBox)));
        }

        public DGridDatePickerBox(DGridColumn column) : base(column)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
