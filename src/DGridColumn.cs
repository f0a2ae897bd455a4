/*
 * Describes one grid column and owns its visual cells: an optional header, an optional footer and
 * one body cell per grid row, all placed as children of the grid's Board canvas. The expected
 * order is CreateCells to build and attach the cells, then GetData to load content and
 * ClearWidthsAndHeights to reset sizing, then DrawHeaderAndFooter and DrawCell for each row to
 * position and colour them. GetData and the reset dereference HeaderCell and FooterCell whenever
 * the grid shows them, so CreateCells must run first. Body cells are built once and reused on
 * every redraw, so DrawCell resets fonts before layering its colour rules. Those rules read
 * grid-wide state such as CurrentRow, CurrentColumn, the row predicates and BrowseData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleno
{
    public class DGridColumn
    {
        /// <summary>
        /// Compared with Grid.CurrentColumn in DrawCell to find the current cell.
        /// </summary>
        public int Column;
        public string ColumnID = "";
        public DGridColumnType ColumnType;
        private DGridDataType dataType = DGridDataType.String;
        public string FormatString = "";
        public string FieldName = "";
        public string EditField = "";
        public string Header { get; set; } = "";
        public string LongHeader = "";
        public string Footer = "";
        public string ToolTip = "";
        public HorizontalAlignment HorizontalContentAlignment;
        public VerticalAlignment VerticalContentAlignment = VerticalAlignment.Center;
        public TextWrapping TextWrapping = TextWrapping.NoWrap;
        private int decimals;
        /// <summary>
        /// Requested fixed width; 0 lets cells size to their content.
        /// </summary>
        public double Width;
        public double MinWidth;
        /// <summary>
        /// Width actually used when drawing. DrawCell and DrawHeaderAndFooter collapse the cells
        /// when it is zero or less.
        /// </summary>
        public double AppliedWidth;
        public bool Fill;
        public bool FillGrid;
        public bool IsSortColumn;
        public bool IsPrimaryKey;
        public bool IsSQLTablePrimaryKey;
        public bool AllowMouseClick = true;
        public bool Hidden;
        public bool IsCurrent;
        public bool? IsChecked = false;
        /// <summary>
        /// Set by icon cells to the clicked row just before ProcessIconData runs, so it holds the
        /// last clicked row.
        /// </summary>
        public DataRow DataRow;
        public IconType IconType;
        public string IconText = "";
        public Geometries GeometryName;
        public double StrokeThickness;
        public string Function = "";
        /// <summary>
        /// Returns the first non-empty of LongHeader, Header and FieldName. For example, an empty
        /// LongHeader with Header "Qty" gives "Qty". FieldName is returned as is, even when it is
        /// empty.
        /// </summary>
        public string DisplayHeader
        {
            get
            {
                if (!string.IsNullOrEmpty(LongHeader))
                {
                    return LongHeader;
                }
                else
                if (!string.IsNullOrEmpty(Header))
                {
                    return Header;
                }
                else
                {
                    return FieldName;
                }
            }
        }
        /// <summary>
        /// Turns an empty or null ToolTip into null, so an element given this value shows no
        /// tooltip instead of an empty one.
        /// </summary>
        public string ToolTipString
        {
            get
            {
                if (string.IsNullOrEmpty(ToolTip))
                {
                    return null;
                }
                else
                {
                    return ToolTip;
                }
            }
        }
        /// <summary>
        /// Created lazily by CreateCells, and only while the grid shows a header; null before that.
        /// </summary>
        public DGridHeader HeaderCell;
        public DGridFooter FooterCell;
        /// <summary>
        /// Indexed by visual row number, from 0 to Grid.Rows - 1.
        /// </summary>
        public List<DGridBodyCell> ColumnCells;
        public DGridGetBool GetBool;
        public DGridCoerceString CoerceString;
        public DGridCoerceInteger CoerceInteger;
        public DGridCoerceDecimal CoerceDecimal;
        public DGridCoerceDateTime CoerceDateTime;
        public DGridCellProperties DGridColumnProperties;
        public DGridCondition Condition;
        public Func<string> FunctionDelegate;
        public DGridBrushType BrushType = DGridBrushType.Radial;
        public DGridDataType DataType
        {
            get
            {
                return dataType;
            }
            // Choosing Decimal rewrites FormatString as fixed-point with the current Decimals, for
            // example "F2" for Decimals 2. A custom FormatString set earlier is lost. Other types
            // leave FormatString alone.
            set
            {
                dataType = value;
                if (dataType == DGridDataType.Decimal)
                {
                    FormatString = "F" + Decimals.ToString();
                }
            }
        }
        public int Decimals
        {
            get
            {
                return decimals;
            }
            // Rewrites FormatString whatever the DataType, so Decimals 3 on a String column still
            // yields "F3". To keep a custom FormatString, set it after DataType and Decimals.
            set
            {
                decimals = value;
                FormatString = "F" + decimals.ToString();
            }
        }
        public DGrid Grid;
        /// <summary>
        /// For CheckBox columns, grid must be non-null, because GetBool is bound to the grid's own
        /// GetBool. Other column types leave GetBool null.
        /// </summary>
        public DGridColumn(DGridColumnType columnType, DGrid grid)
        {
            ColumnType = columnType;
            Grid = grid;
            ColumnCells = new List<DGridBodyCell>();
            if (ColumnType == DGridColumnType.CheckBox)
            {
                GetBool = new DGridGetBool(Grid.GetBool);
            }
        }
        public void SetToolTip(string toolTip)
        {
            ToolTip = toolTip;
            if (HeaderCell != null)
            {
                HeaderCell.ToolTip = ToolTip;
            }
        }
        public void CreateCells()
        {
            if (Grid.ShowHeader)
            {
                // The header is built once and kept across calls, and later calls only re-add it.
                // The Board must therefore have been cleared of it first, since WPF refuses to add
                // an element that already has a parent.
                if (HeaderCell == null)
                {
                    HeaderCell = new DGridHeader(this);
                    HeaderCell.Text = Header;
                    if (!string.IsNullOrEmpty(ToolTip))
                    {
                        HeaderCell.ToolTip = ToolTip;
                    }
                    // ZIndex 1 keeps header and footer above body cells, which stay at the default
                    // 0, wherever they overlap on the canvas.
                    Panel.SetZIndex(HeaderCell, 1);
                }
                Grid.Board.Children.Add(HeaderCell);
            }
            if (Grid.ShowFooter)
            {
                if (FooterCell == null)
                {
                    FooterCell = new DGridFooter(this);
                    FooterCell.Text = Footer;
                    Panel.SetZIndex(FooterCell, 1);
                }
                Grid.Board.Children.Add(FooterCell);
            }
            // Body cells are made only while the list is empty. If Grid.Rows grows later, the list
            // keeps its old length, yet ClearWidthsAndHeights, HideCell and DrawCell index it by
            // row.
            if (ColumnCells.Count == 0)
            {
                for (int Row = 0; Row < Grid.Rows; Row++)
                {
                    switch (ColumnType)
                    {
                        case DGridColumnType.TextBox:
                            DGridTextBox dGridText = new DGridTextBox(this);
                            // A fixed Width also applies the column's TextWrapping. With Width 0,
                            // the cell sizes to its content and keeps its own default wrapping.
                            if (Width > 0)
                            {
                                dGridText.Width = Width;
                                dGridText.TextWrapping = TextWrapping;
                            }
                            if (MinWidth > 0)
                            {
                                dGridText.MinWidth = MinWidth;
                            }
                            dGridText.Row = Row;
                            ColumnCells.Add(dGridText);
                            break;
                        case DGridColumnType.CheckBox:
                            DGridCheckBox dGridCheck = new DGridCheckBox(this);
                            if (Width > 0)
                            {
                                dGridCheck.Width = Width;
                                dGridCheck.TextWrapping = TextWrapping;
                            }
                            if (MinWidth > 0)
                            {
                                dGridCheck.MinWidth = MinWidth;
                            }
                            dGridCheck.Row = Row;
                            // A column that disallows mouse clicks disables its check boxes, so
                            // values show but cannot be toggled.
                            if (!AllowMouseClick)
                            {
                                dGridCheck.IsEnabled = false;
                            }
                            ColumnCells.Add(dGridCheck);
                            break;
                        case DGridColumnType.DatePickerBox:
                            DGridDatePickerBox dGridDatePicker = new DGridDatePickerBox(this);
                            if (Width > 0)
                            {
                                dGridDatePicker.Width = Width;
                            }
                            if (MinWidth > 0)
                            {
                                dGridDatePicker.MinWidth = MinWidth;
                            }
                            dGridDatePicker.Row = Row;
                            ColumnCells.Add(dGridDatePicker);
                            break;
                        case DGridColumnType.ImageBox:
                            DGridImageBox dGridImage = new DGridImageBox(this);
                            if (Width > 0)
                            {
                                dGridImage.Width = Width;
                            }
                            if (MinWidth > 0)
                            {
                                dGridImage.MinWidth = MinWidth;
                            }
                            dGridImage.Row = Row;
                            ColumnCells.Add(dGridImage);
                            break;
                        case DGridColumnType.PathBox:
                            DGridPathBox dGridPath = new DGridPathBox(this);
                            // Each path cell gets the geometry looked up by GeometryName and the
                            // column's stroke thickness.
                            dGridPath.Geometry = GeometryFactory.GetGeometry(GeometryName);
                            if (Width > 0)
                            {
                                dGridPath.Width = Width;
                            }
                            if (MinWidth > 0)
                            {
                                dGridPath.MinWidth = MinWidth;
                            }
                            dGridPath.Row = Row;
                            dGridPath.StrokeThickness = StrokeThickness;
                            ColumnCells.Add(dGridPath);
                            break;
                        case DGridColumnType.IconBox:
                            DGridIconBox dGridIcon = new DGridIconBox(this);
                            if (Width > 0)
                            {
                                dGridIcon.Width = Width;
                            }
                            if (MinWidth > 0)
                            {
                                dGridIcon.MinWidth = MinWidth;
                            }
                            dGridIcon.Row = Row;
                            ColumnCells.Add(dGridIcon);
                            break;
                    }
                }
            }
            // Every body cell, new or kept, is attached to the Board again on each call.
            foreach (DGridBodyCell columnCell in ColumnCells)
            {
                Grid.Board.Children.Add(columnCell);
            }
        }
        /// <summary>
        /// Each header, footer and body cell loads its own content. HeaderCell and FooterCell must
        /// exist whenever the grid shows them.
        /// </summary>
        public void GetData()
        {
            if (Grid.ShowHeader)
            {
                HeaderCell.GetData();
            }
            if (Grid.ShowFooter)
            {
                FooterCell.GetData();
            }
            foreach (DGridBodyCell cell in ColumnCells)
            {
                cell.GetData();
            }
        }
        /// <summary>
        /// Before a new layout pass, every cell returns to visible, not current, normal style and
        /// natural height. Width 0 clears any local width so the cell measures to its content; any
        /// other Width pins it, so Width 80 gives every cell 80.
        /// </summary>
        public void ClearWidthsAndHeights()
        {
            if (Grid.ShowHeader)
            {
                HeaderCell.Visibility = Visibility.Visible;
                HeaderCell.IsCurrent = false;
            }
            if (Grid.ShowFooter)
            {
                FooterCell.Visibility = Visibility.Visible;
                FooterCell.IsCurrent = false;
            }
            if (Width == 0)
            {
                if (Grid.ShowHeader)
                {
                    HeaderCell.ClearValue(FrameworkElement.WidthProperty);
                }
                if (Grid.ShowFooter)
                {
                    FooterCell.ClearValue(FrameworkElement.WidthProperty);
                }
            }
            else
            {
                if (Grid.ShowHeader)
                {
                    HeaderCell.Width = Width;
                }
                if (Grid.ShowFooter)
                {
                    FooterCell.Width = Width;
                }
            }
            for (int Row = 0; Row < Grid.Rows; Row++)
            {
                // The cast requires every body cell to be a DGridCell, and the loop needs at least
                // Grid.Rows entries in ColumnCells.
                DGridCell cell = (DGridCell)ColumnCells[Row];
                cell.Visibility = Visibility.Visible;
                cell.FontStyle = FontStyles.Normal;
                cell.IsCurrent = false;
                cell.ClearValue(FrameworkElement.HeightProperty);
                if (Width == 0)
                {
                    cell.ClearValue(FrameworkElement.WidthProperty);
                }
                else
                {
                    cell.Width = Width;
                }
            }
        }
        /// <summary>
        /// Places header and footer at Left and at their own tops on the Board canvas, stretched to
        /// AppliedWidth. A zero AppliedWidth or a hidden header or footer row collapses them. The
        /// null checks cover cells that were never created.
        /// </summary>
        public void DrawHeaderAndFooter(double HeaderTop, double FooterTop, double Left)
        {
            if (Grid.ShowHeader && AppliedWidth > 0)
            {
                HeaderCell.Visibility = Visibility.Visible;
                Canvas.SetLeft(HeaderCell, Left);
                Canvas.SetTop(HeaderCell, HeaderTop);
                HeaderCell.Width = AppliedWidth;
            }
            else
            {
                if (HeaderCell != null)
                {
                    HeaderCell.Visibility = Visibility.Collapsed;
                }
            }
            if (Grid.ShowFooter && AppliedWidth > 0)
            {
                FooterCell.Visibility = Visibility.Visible;
                Canvas.SetLeft(FooterCell, Left);
                Canvas.SetTop(FooterCell, FooterTop);
                FooterCell.Width = AppliedWidth;
            }
            else
            {
                if (FooterCell != null)
                {
                    FooterCell.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Positions one row's cell and colours it in layers, each overriding the last: base or
        /// alternating colours, column properties, row properties for rows matching
        /// DGridIsDesiredRow, the column Condition, then current-row marking or GetRowColor. When
        /// AppliedWidth is zero or less, the cell is only collapsed.
        /// </summary>
        public void DrawCell(int Row, double Top, double Left)
        {
            DGridBodyCell cell = ColumnCells[Row];
            if (AppliedWidth > 0)
            {
                Canvas.SetTop(cell, Top);
                Canvas.SetLeft(cell, Left);
                cell.Width = AppliedWidth;
                // Reset on every draw, because the reused cell would otherwise keep the previous
                // draw's bold or italic.
                cell.DrawBorder = false;
                cell.FontStyle = FontStyles.Normal;
                cell.FontWeight = FontWeights.Normal;
                if (Grid.AlternateRows)
                {
                    // Alternation follows the visual row index: rows 0, 2 and 4 take the even
                    // colours, and row 3 takes the odd ones.
                    if (Row % 2 == 0)
                    {
                        cell.Foreground = Grid.EvenRowForeground;
                        cell.Background = Grid.EvenRowBackground;
                    }
                    else
                    {
                        cell.Foreground = Grid.OddRowForeground;
                        cell.Background = Grid.OddRowBackground;
                    }
                }
                else
                {
                    cell.Foreground = Grid.CellForeground;
                    cell.Background = Grid.CellBackground;
                }
                if (DGridColumnProperties != null)
                {
                    if (DGridColumnProperties.IsForeground)
                    {
                        cell.Foreground = DGridColumnProperties.Foreground;
                    }
                    if (DGridColumnProperties.IsBackground)
                    {
                        cell.Background = DGridColumnProperties.Background;
                    }
                    if (DGridColumnProperties.IsItalic)
                    {
                        cell.FontStyle = FontStyles.Italic;
                    }
                    if (DGridColumnProperties.IsBold)
                    {
                        cell.FontWeight = FontWeights.Bold;
                    }
                }
                if (!cell.HiddenCell)
                {
                    // Row properties apply only when the predicate and the properties are both set
                    // and BrowseData reports that this row matches.
                    if (Grid.DGridIsDesiredRow != null)
                    {
                        if (Grid.DGridRowProperties != null)
                        {
                            if (Grid.BrowseData.IsDesiredRow(Row, Grid.DGridIsDesiredRow))
                            {
                                if (Grid.DGridRowProperties.IsForeground)
                                {
                                    cell.Foreground = Grid.DGridRowProperties.Foreground;
                                }
                                if (Grid.DGridRowProperties.IsBackground)
                                {
                                    cell.Background = Grid.DGridRowProperties.Background;
                                }
                                if (Grid.DGridRowProperties.IsItalic)
                                {
                                    cell.FontStyle = FontStyles.Italic;
                                }
                                if (Grid.DGridRowProperties.IsBold)
                                {
                                    cell.FontWeight = FontWeights.Bold;
                                }
                            }
                        }
                    }
                }
                // Records whether the Condition coloured the cell, so current-row highlighting
                // below leaves it alone.
                bool isPainted = false;
                if (!cell.HiddenCell)
                {
                    if (Condition != null)
                    {
                        // The Condition gets the value in the slot for this column's type, with
                        // zero, a default DateTime or null in the others. DateTime values are
                        // passed without their time of day. Any other DataType leaves isPainted
                        // false.
                        switch (DataType)
                        {
                            case DGridDataType.Integer:
                                isPainted = Condition.SelectCell(cell.SourceInteger, 0, new DateTime(), null);
                                break;
                            case DGridDataType.Decimal:
                                isPainted = Condition.SelectCell(0, cell.SourceDecimal, new DateTime(), null);
                                break;
                            case DGridDataType.DateTime:
                                isPainted = Condition.SelectCell(0, 0, cell.SourceDateTime.Date, null);
                                break;
                            case DGridDataType.String:
                                isPainted = Condition.SelectCell(0, 0, new DateTime(), cell.SourceString);
                                break;
                        }
                        if (isPainted)
                        {
                            // Only foreground and background are replaced; bold and italic from
                            // earlier layers stay.
                            cell.Foreground = Condition.CellProperties.Foreground;
                            cell.Background = Condition.CellProperties.Background;
                        }
                    }
                }
                // A condition-painted cell keeps its colours. Otherwise the current row takes the
                // grid's row colours, with DGridColors row-cell colours on the current column, and
                // every other row goes through GetRowColor.
                if (Grid.HighlightCurrentRow)
                {
                    if (!isPainted)
                    {
                        if (Grid.CurrentRow == Row)
                        {
                            cell.Foreground = Grid.RowForeground;
                            cell.Background = Grid.RowBackground;
                            if (Column == Grid.CurrentColumn)
                            {
                                cell.Foreground = DGridColors.RowCellForeground;
                                cell.Background = DGridColors.RowCellBackground;
                            }
                        }
                        else
                        {
                            if (Grid.GetRowColor != null)
                            {
                                PaintCell(cell, Row);
                            }
                        }
                    }
                }
                else
                {
                    // Without row highlighting, only the current cell is marked, and only when it
                    // is not EndOfList. GetRowColor colours applied afterwards override that mark.
                    if (!cell.EndOfList)
                    {
                        if (Row == Grid.CurrentRow)
                        {
                            if (Column == Grid.CurrentColumn)
                            {
                                cell.Foreground = DGridColors.RowCellForeground;
                                cell.Background = DGridColors.RowCellBackground;
                            }
                        }
                    }
                    if (!cell.HiddenCell)
                    {
                        if (!cell.EndOfList)
                        {
                            if (Grid.GetRowColor != null)
                            {
                                PaintCell(cell, Row);
                            }
                        }
                    }
                }
            }
            else
            {
                cell.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The cell stays collapsed until ClearWidthsAndHeights makes it visible; DrawCell does
        /// not.
        /// </summary>
        public void HideCell(int Row)
        {
            ColumnCells[Row].Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Asks BrowseData for the GetRowColor result for this row and column, and a null result
        /// means no colouring. A result applies only if its targets include this column's
        /// FieldName, and each of its four flags switches its own attribute.
        /// </summary>
        public void PaintCell(DGridBodyCell Cell, int Row)
        {
            DGridRowColor rowColor = Grid.BrowseData.GetRowColor(Row, Cell.Column, Grid.GetRowColor);
            if (rowColor != null)
            {
                if (rowColor.IsInTargets(Cell.Column.FieldName))
                {
                    if (rowColor.ForeColor)
                    {
                        Cell.Foreground = rowColor.Foreground;
                    }
                    if (rowColor.BackColor)
                    {
                        Cell.Background = rowColor.Background;
                    }
                    if (rowColor.IsItalic)
                    {
                        Cell.FontStyle = FontStyles.Italic;
                    }
                    if (rowColor.IsBold)
                    {
                        Cell.FontWeight = FontWeights.Bold;
                    }
                }
            }
        }
    }
}
