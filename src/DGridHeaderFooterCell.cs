/*
 * Common base for header and footer cells; it adds nothing to DGridCell.
 */
using System.Windows;

namespace Dorleno
{
    public class DGridHeaderFooterCell : DGridCell
    {
        public DGridHeaderFooterCell(DGridColumn column) : base(column)
        {
        }
    }
}
