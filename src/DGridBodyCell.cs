/*
 * Loads one body cell's value from the grid's BrowseData for the row in Row and turns it into the
 * display properties that the cell's template binds to. GetData picks the BrowseData getter that
 * matches the column's DataType. The column's optional coercion delegate may then adjust the value
 * or hide it, and the result is formatted into Text. After that, the grid's optional row and cell
 * callbacks decide whether the cell is hidden. The outcome lands in EndOfList and HiddenCell,
 * while the raw value stays in the public Source fields until the next call.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Dorleno
{
    public class DGridBodyCell : DGridCell
    {
        public DGridBodyCell(DGridColumn column) : base(column)
        {
        }

        public override void GetData()
        {
            base.GetData();

            // The getter's return value is taken as the end-of-list flag, and HideCell comes back
            // by ref when the source blanks this one cell.
            bool EndOfList = false;
            bool HideCell = false;

            switch (Column.DataType)
            {
                case DGridDataType.String:
                    EndOfList = Column.Grid.BrowseData.GetString(Column.FieldName, Row, ref SourceString, ref HideCell);
                    // Either flag clears text, check, brush and icon, so nothing from an earlier
                    // call stays visible.
                    if (!EndOfList && !HideCell)
                    {
                        // Coercion changes only the displayed Text; IsChecked, Brush and the icon
                        // still read the raw SourceString.
                        if (Column.CoerceString != null)
                        {
                            Text = Column.CoerceString(SourceString);
                        }
                        else
                        {
                            Text = SourceString;
                        }

                        if (Column.GetBool != null)
                        {
                            IsChecked = Column.GetBool(SourceString);
                        }

                        if (Column.ColumnType == DGridColumnType.PathBox)
                        {
                            Brush = DGrid.GetBrush(Column.BrushType, SourceString);
                        }

                        if (Column.ColumnType == DGridColumnType.IconBox)
                        {
                            // With no icon type on the column, the value itself picks the icon
                            // type. Otherwise the column fixes type and text and the value only
                            // picks the state, and an empty value shows no icon.
                            if (Column.IconType == IconType.None)
                            {
                                IconType = DGrid.GetIconType(SourceString);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(SourceString))
                                {
                                    IconType = Column.IconType;
                                    IconText = Column.IconText;
                                    IconState = DGrid.GetIconState(SourceString);
                                }
                                else
                                {
                                    IconType = IconType.None;
                                }
                            }
                        }
                    }
                    else
                    {
                        Text = "";
                        IsChecked = false;
                        Brush = Brushes.Transparent;
                        IconType = IconType.None;
                    }
                    break;

                case DGridDataType.Integer:
                    EndOfList = Column.Grid.BrowseData.GetInteger(Column.FieldName, Row, ref SourceInteger, ref HideCell);
                    // Coercion runs only on a present, visible value, and it may change the value
                    // or set HideCell, which the next check honours.
                    if (!EndOfList && !HideCell && Column.CoerceInteger != null)
                    {
                        Column.CoerceInteger(ref SourceInteger, ref HideCell);
                    }

                    if (!EndOfList && !HideCell)
                    {
                        if (!string.IsNullOrEmpty(Column.FormatString))
                        {
                            // For example, a FormatString of "N0" turns 1234567 into "1,234,567"
                            // under an en-US culture.
                            Text = SourceInteger.ToString(Column.FormatString);
                        }
                        else
                        {
                            Text = SourceInteger.ToString();
                        }
                    }
                    else
                    {
                        Text = "";
                    }
                    break;

                case DGridDataType.Decimal:
                    EndOfList = Column.Grid.BrowseData.GetDecimal(Column.FieldName, Row, ref SourceDecimal, ref HideCell);
                    if (!EndOfList && !HideCell && Column.CoerceDecimal != null)
                    {
                        Column.CoerceDecimal(ref SourceDecimal, ref HideCell);
                    }

                    if (!EndOfList && !HideCell)
                    {
                        if (!string.IsNullOrEmpty(Column.FormatString))
                        {
                            // Without a format, the decimal keeps its own scale, so 3.50m prints
                            // "3.50" and 3.5m prints "3.5".
                            Text = SourceDecimal.ToString(Column.FormatString);
                        }
                        else
                        {
                            Text = SourceDecimal.ToString();
                        }
                    }
                    else
                    {
                        Text = "";
                    }
                    break;

                case DGridDataType.DateTime:
                    EndOfList = Column.Grid.BrowseData.GetDateTime(Column.FieldName, Row, ref SourceDateTime, ref HideCell);
                    if (!EndOfList && !HideCell && Column.CoerceDateTime != null)
                    {
                        Column.CoerceDateTime(ref SourceDateTime, ref HideCell);
                    }

                    if (!EndOfList && !HideCell)
                    {
                        if (!string.IsNullOrEmpty(Column.FormatString))
                        {
                            Text = SourceDateTime.ToString(Column.FormatString);
                        }
                        else
                        {
                            // With no format, only the current culture's short date is shown, but
                            // Date below still receives the full value including the time.
                            Text = SourceDateTime.ToShortDateString();
                        }

                        Date = SourceDateTime;
                    }
                    else
                    {
                        Text = "";
                    }
                    break;
            }

            // Past the end the cell is always hidden. Otherwise the row callback is asked first,
            // and the cell callback only if the row stays visible; both receive the row object
            // rather than the index.
            bool AHideRow = EndOfList;
            if (!EndOfList && !HideCell)
            {
                if (Column.Grid.IsHiddenRow != null)
                {
                    AHideRow = Column.Grid.IsHiddenRow(Column.Grid.BrowseData.GetRow(Row));
                }

                if (!AHideRow && Column.Grid.IsHiddenCell != null)
                {
                    AHideRow = Column.Grid.IsHiddenCell (Column.Grid.BrowseData.GetRow(Row), Column);
                }
            }

            // The this. prefix is needed because the local EndOfList shadows the property of the
            // same name.
            this.EndOfList = EndOfList;
            this.HiddenCell = AHideRow;

            // When HideCell is set but EndOfList is not, the callbacks were skipped and AHideRow
            // is still false, so the cell is forced hidden here.
            if (HideCell)
            {
                HiddenCell = true;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // DrawBorder affects render, so toggling it reruns this method. The 2-unit pen is
            // centred on the edge, so 1 unit lies inside the cell, and the Transparent fill,
            // unlike null, keeps the whole rectangle hit-testable.
            Pen Pen = new Pen(DrawBorder ? Brushes.Black : Brushes.Transparent, 2);
            Rect Rectangle = new Rect(0, 0, ActualWidth, ActualHeight);

            dc.DrawRectangle(Brushes.Transparent, Pen, Rectangle);
        }

        /// <summary>
        /// This is the index passed to the BrowseData getters and GetRow; it is not set in this
        /// class and must be assigned before GetData.
        /// </summary>
        public int Row;

        /// <summary>
        /// These fields are passed by ref to the getters and keep their contents between calls;
        /// only the one matching the column's DataType is used.
        /// </summary>
        public string SourceString = "";
        public int SourceInteger;
        public decimal SourceDecimal;
        public DateTime SourceDateTime = DateTime.Now;
    }
}
