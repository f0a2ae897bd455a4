/*
 * A body cell for icon columns. When clicked in a table-backed grid, it stores the clicked row's
 * DataRow on its column and passes the column to the grid's ProcessIconData callback. The static
 * constructor makes WPF use the default style keyed to this exact type.
 */
using System.Windows.Input;
using System.Windows;

namespace Dorleno
{
    public class DGridIconBox : DGridBodyCell
    {
        static DGridIconBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DGridIconBox), new FrameworkPropertyMetadata(typeof(DGridIconBox)));
        }
        public DGridIconBox(DGridColumn column) : base(column)
        {
            AddHandler(MouseDownEvent, new MouseButtonEventHandler(IconBox_MouseDown));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private void IconBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens for other BrowseSource values, for a row with no data, or when no
            // callback is set.
            if (Column.Grid.BrowseData.BrowseSource == BrowseSource.Table)
            {
                if (Column.Grid.BrowseData.GetRow(Row) != null)
                {
                    Column.DataRow = Column.Grid.BrowseData.GetRow(Row);
                    if (Column.Grid.ProcessIconData != null)
                    {
                        Column.Grid.ProcessIconData(Column);
                    }
                }
            }
        }

    }
}
