/*
 * Body cell drawn by the default style keyed by its type. All data loading and border drawing come
 * from DGridBodyCell.
 */
using System.Windows;

namespace Dorleno
{
    public class DGridTextBox : DGridBodyCell // http://www.java2s.com/Code/CSharp/XAML/ControlTemplateExample.htm
    {
        static DGridTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DGridTextBox), new FrameworkPropertyMetadata(typeof(DGridTextBox)));
        }

        public DGridTextBox(DGridColumn column) : base(column)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
