/*
 * Body cell shown through a check-box template. A click, when the grid is Editable and has a
 * ProcessCheckBoxData callback, copies the box state and the row object onto the column and hands
 * the column to that callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    public class DGridCheckBox : DGridBodyCell // http://www.java2s.com/Code/CSharp/XAML/ControlTemplateExample.htm
    {
        static DGridCheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DGridCheckBox), new FrameworkPropertyMetadata(typeof(DGridCheckBox)));
        }

        public DGridCheckBox(DGridColumn column) : base(column)
        {
            // A CheckBox click bubbles as Button.ClickEvent, so this single handler on the cell
            // catches clicks from the template.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(Click));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private void Click(object sender, RoutedEventArgs e)
        {
            if (Column.Grid.Editable)
            {
                if (Column.Grid.ProcessCheckBoxData != null)
                {
                    // The template must contain a part named CellCheckBox, or FindName returns
                    // null.
                    Column.IsChecked = ((CheckBox)Template.FindName("CellCheckBox", this)).IsChecked;
                    Column.DataRow = Column.Grid.BrowseData.GetRow(Row);

                    Column.Grid.ProcessCheckBoxData(Column);
                }
            }
        }
    }
}
