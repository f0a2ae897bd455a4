using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Dorleno
{
#if COPY_ELSEWHERE // both enums are built from Salesman/Dorleno.cs
    public enum IconType { None, Text, Image };

    public enum IconState { None, Blank, Due, DueSoon, ActionRequired, Completed, Archived, Edit, Deleted, Spot, Stock };
#endif

    /// <summary>
    /// Base of every grid cell; a cell is bound to one column and fetches its value in GetData.
    /// </summary>
    public class DGridCell : Control
    {
        /// <summary>
        /// Registered in the static constructor because the fields are assigned here rather than in
        /// initializers; they must exist before any instance is built.
        /// </summary>
        static DGridCell()
        {
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DGridCell), new FrameworkPropertyMetadata(""));
            IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(DGridCell), new FrameworkPropertyMetadata(false));
            DateProperty = DependencyProperty.Register("Date", typeof(DateTime), typeof(DGridCell), new FrameworkPropertyMetadata(DateTime.MinValue));
            // Reuses existing properties through AddOwner so styles and templates can share the
            // same property identity.
            TextWrappingProperty = TextBox.TextWrappingProperty.AddOwner(typeof(DGridCell));
            // Properties marked AffectsRender cause OnRender to run again when they change.
            DrawBorderProperty = DependencyProperty.Register("DrawBorder", typeof(bool), typeof(DGridCell), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
            ContentMarginProperty = DGrid.ContentMarginProperty.AddOwner(typeof(DGridCell));
            EndOfListProperty = DependencyProperty.Register("EndOfList", typeof(bool), typeof(DGridCell), new FrameworkPropertyMetadata(true));
            HiddenCellProperty = DependencyProperty.Register("HiddenCell", typeof(bool), typeof(DGridCell), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
            GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(DGridCell), new FrameworkPropertyMetadata(null));
            StrokeThicknessProperty = Shape.StrokeThicknessProperty.AddOwner(typeof(DGridCell));
            BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(DGridCell), new FrameworkPropertyMetadata(Brushes.Transparent));
            IconTypeProperty = DependencyProperty.Register("IconType", typeof(IconType), typeof(DGridCell), new FrameworkPropertyMetadata(IconType.None, FrameworkPropertyMetadataOptions.AffectsRender));
            IconTextProperty = DependencyProperty.Register("IconText", typeof(string), typeof(DGridCell), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
            IconStateProperty = DependencyProperty.Register("IconState", typeof(IconState), typeof(DGridCell), new FrameworkPropertyMetadata(IconState.None, FrameworkPropertyMetadataOptions.AffectsRender));
            IsCurrentProperty = DependencyProperty.Register("IsCurrent", typeof(bool), typeof(DGridCell), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        /// <summary>
        /// Copies alignment and margin from the column once; later changes to the column are not
        /// picked up.
        /// </summary>
        public DGridCell(DGridColumn column)
        {
            Column = column;

            HorizontalContentAlignment = column.HorizontalContentAlignment;
            VerticalContentAlignment = column.VerticalContentAlignment;
            ContentMargin = column.Grid.ContentMargin;

            // Cells take no keyboard focus; mouse and touch input is passed on to the grid
            // instead.
            IsTabStop = false;
            Focusable = false;

            MouseLeftButtonDown += DGridCell_MouseLeftButtonDown;
            MouseWheel += DGridCell_MouseWheel;
            ContextMenuOpening += DGridCell_ContextMenuOpening;
            TouchDown += DGridCell_TouchDown;

            // Lets the context menu open even when the cell is disabled.
            ContextMenuService.SetShowOnDisabled(this, true);
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        public DateTime Date
        {
            get
            {
                return (DateTime)GetValue(DateProperty);
            }
            set
            {
                SetValue(DateProperty, value);
            }
        }

        public TextWrapping TextWrapping
        {
            get
            {
                return (TextWrapping)GetValue(TextWrappingProperty);
            }
            set
            {
                SetValue(TextWrappingProperty, value);
            }
        }

        public bool DrawBorder
        {
            get
            {
                return (bool)GetValue(DrawBorderProperty);
            }
            set
            {
                SetValue(DrawBorderProperty, value);
            }
        }

        public Thickness ContentMargin
        {
            get
            {
                return (Thickness)GetValue(ContentMarginProperty);
            }
            set
            {
                SetValue(ContentMarginProperty, value);
            }
        }

        public bool EndOfList
        {
            get
            {
                return (bool)GetValue(EndOfListProperty);
            }
            set
            {
                SetValue(EndOfListProperty, value);
            }
        }

        public bool HiddenCell
        {
            get
            {
                return (bool)GetValue(HiddenCellProperty);
            }
            set
            {
                SetValue(HiddenCellProperty, value);
            }
        }

        public Geometry Geometry
        {
            set
            {
                SetValue(GeometryProperty, value);
            }
            get
            {
                return (Geometry)GetValue(GeometryProperty);
            }
        }

        public double StrokeThickness
        {
            set
            {
                SetValue(StrokeThicknessProperty, value);
            }
            get
            {
                return (double)GetValue(StrokeThicknessProperty);
            }
        }

        public Brush Brush
        {
            set
            {
                SetValue(BrushProperty, value);
            }
            get
            {
                return (Brush)GetValue(BrushProperty);
            }
        }

        public IconType IconType
        {
            set
            {
                SetValue(IconTypeProperty, value);
            }
            get
            {
                return (IconType)GetValue(IconTypeProperty);
            }
        }

        public string IconText
        {
            set
            {
                SetValue(IconTextProperty, value);
            }
            get
            {
                return (string)GetValue(IconTextProperty);
            }
        }

        public IconState IconState
        {
            set
            {
                SetValue(IconStateProperty, value);
            }
            get
            {
                return (IconState)GetValue(IconStateProperty);
            }
        }

        public bool IsCurrent
        {
            set
            {
                SetValue(IsCurrentProperty, value);
            }
            get
            {
                return (bool)GetValue(IsCurrentProperty);
            }
        }

        /// <summary>
        /// Overridden by subclasses to load the value for this cell; the base does nothing.
        /// </summary>
        public virtual void GetData()
        {
        }

        /// <summary>
        /// Input is forwarded only while the grid is interactive, so a non-interactive grid ignores
        /// wheel, click and touch on cells.
        /// </summary>
        private void DGridCell_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Column.Grid.IsInteractive)
            {
                Column.Grid.CellMouseWheel(sender, e);
            }
        }

        private void DGridCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Column.Grid.IsInteractive)
            {
                Column.Grid.CellMouseLeftButtonDown(sender, e);
            }
        }

        /// <summary>
        /// While editing, the grid's context menu is suppressed by marking the event handled.
        /// </summary>
        private void DGridCell_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (Column.Grid.IsEditMode)
            {
                e.Handled = true;

                return;
            }

            Column.Grid.AddContextMenu();
        }

        private void DGridCell_TouchDown(object sender, TouchEventArgs e)
        {
            if (Column.Grid.IsInteractive)
            {
                Column.Grid.CellTouchDown(sender, e);
            }
        }

        public DGridColumn Column;

        public static DependencyProperty TextProperty;
        public static DependencyProperty IsCheckedProperty;
        public static DependencyProperty DateProperty;
        public static DependencyProperty TextWrappingProperty;
        public static DependencyProperty DrawBorderProperty;
        public static DependencyProperty ContentMarginProperty;
        public static DependencyProperty EndOfListProperty;
        public static DependencyProperty HiddenCellProperty;

        public static DependencyProperty GeometryProperty;
        public static DependencyProperty StrokeThicknessProperty;
        public static DependencyProperty BrushProperty;
        public static DependencyProperty IconTypeProperty;
        public static DependencyProperty IconTextProperty;
        public static DependencyProperty IconStateProperty;

        public static DependencyProperty IsCurrentProperty;
    }
}
