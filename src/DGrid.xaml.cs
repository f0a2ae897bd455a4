/*
 * Shows records from a browse source held in BrowseData (an SQL query, a DataTable or an object
 * list) as a fixed number of body rows drawn on the Board canvas, with optional header, footer,
 * toolbar and vertical scroll bar. The host fills Columns, sets BrowseData and then calls Start,
 * which assigns column IDs, picks the displayed columns from ColumnOrder, creates their cells and
 * paints once. Each PaintGrid loads data into the cells, measures row heights, chooses which rows
 * fit between BodyStart and BodyEnd, sizes columns to the board width and places every cell. Keys,
 * clicks, the wheel, the scroll bar and the toolbar buttons move the cursor in BrowseData and the
 * grid's CurrentRow and CurrentColumn, then repaint. Editing lays a text, number or combo box over
 * the current cell and passes the result to the host's ProcessData callback.
 */
using Dorleno.Documents;
using Dorleno.Printing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for DGrid.xaml
    /// </summary>
    public partial class DGrid : UserControl
    {
        #region Properties
        /// <summary>
        /// Dependency property identifiers, each registered once in the static constructor below;
        /// the accessors further down read and write them through GetValue and SetValue, so values
        /// can come from XAML, styles or bindings.
        /// </summary>
        public static DependencyProperty RowsProperty;
        public static DependencyProperty FixedColumnsProperty;
        public static DependencyProperty GridLineWidthProperty;
        public static DependencyProperty HighlightCurrentRowProperty;
        public static DependencyProperty AlternateRowsProperty;
        public static DependencyProperty ShowHeaderProperty;
        public static DependencyProperty ShowFooterProperty;
        public static DependencyProperty ShowToolbarProperty;
        public static DependencyProperty ContentMarginProperty;
        public static DependencyProperty AllowSearchProperty;
        public static DependencyProperty AllowDynamicSearchProperty;
        public static DependencyProperty AllowDynamicSearchContainedProperty;
        public static DependencyProperty ShowDynamicSearchBoxProperty;
        public static DependencyProperty ParentWindowProperty;
        public static DependencyProperty GridNameProperty;
        public static DependencyProperty EnableFindProperty;
        public static DependencyProperty FindStringProperty;
        public static DependencyProperty EditableProperty;
        public static DependencyProperty HasFocusProperty;
        public static DependencyProperty IsInteractiveProperty;
        public static DependencyProperty SoundexProperty;
        public static DependencyProperty ShowVerticalScrollBarProperty;
        public static DependencyProperty ManualSQLConnectionCloseProperty;
        public static DependencyProperty EvenRowForegroundProperty;
        public static DependencyProperty EvenRowBackgroundProperty;
        public static DependencyProperty OddRowForegroundProperty;
        public static DependencyProperty OddRowBackgroundProperty;
        public static DependencyProperty RowForegroundProperty;
        public static DependencyProperty RowBackgroundProperty;
        public static DependencyProperty CellForegroundProperty;
        public static DependencyProperty CellBackgroundProperty;
        public static DependencyProperty AllowShowGraphsProperty;
        public static DependencyProperty AllowColumnSelectionProperty;
        public static DependencyProperty SaltNameProperty;
        public static DependencyProperty UseWindowNameProperty;
        public static DependencyProperty GenBoxProperty;
        public static DependencyProperty UseFixedFontProperty;
        public static DependencyProperty UsePOSProperty;
        public static DependencyProperty UsePOSRowsProperty;

        /// <summary>
        /// Shared by every grid. SQLError stores the message and stack trace here only for
        /// SqlException or InvalidOperationException, so any other exception leaves the previous
        /// text in place.
        /// </summary>
        public static string LastSQLError;
        /// <summary>
        /// Key sets filled once in the static constructor; IsEditKey treats a key as an edit key
        /// only when it is in none of them.
        /// </summary>
        public static Key[] EditKeys;
        public static Key[] LockKeys;
        public static Key[] ShiftCtrlAltKeys;
        public static Key[] FunctionKeys;
        public static Key[] EnterEscapeKeys;
        public static Key[] NavigationKeys;
        /// <summary>
        /// The pool of one-character IDs that SetColumnIDs hands out. ColumnOrder is a string of
        /// these characters, so at most 36 columns can carry an ID.
        /// </summary>
        public static string ColumnIDs;

        /// <summary>
        /// Registers the grid's properties and sets its key sets; DGridCell's static constructor
        /// takes ContentMargin over from here. Row and cell brushes start from DGridColors.
        /// </summary>
        static DGrid()
        {
            // Number of body rows the grid shows. Start sizes RowHeights from this value, so it
            // has to be set before Start runs.
            RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(DGrid), new FrameworkPropertyMetadata(0));
            // Count of leftmost active columns that AdjustColumnWidths keeps at full width when
            // the board is too narrow; GetMinimumWidth also reserves room for them plus one more
            // column.
            FixedColumnsProperty = DependencyProperty.Register("FixedColumns", typeof(int), typeof(DGrid), new FrameworkPropertyMetadata(0));
            GridLineWidthProperty = DependencyProperty.Register("GridLineWidth", typeof(double), typeof(DGrid), new FrameworkPropertyMetadata(1.0));
            HighlightCurrentRowProperty = DependencyProperty.Register("HighlightCurrentRow", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            AlternateRowsProperty = DependencyProperty.Register("AlternateRows", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            ShowHeaderProperty = DependencyProperty.Register("ShowHeader", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            ShowFooterProperty = DependencyProperty.Register("ShowFooter", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            ShowToolbarProperty = DependencyProperty.Register("ShowToolbar", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            // The default left margin of 2 is what Start treats as untouched and replaces with (4,
            // 2, 4, 2); any other value the host sets is kept.
            ContentMarginProperty = DependencyProperty.Register("ContentMargin", typeof(Thickness), typeof(DGrid), new FrameworkPropertyMetadata(new Thickness(2)));
            AllowSearchProperty = DependencyProperty.Register("AllowSearch", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            AllowDynamicSearchProperty = DependencyProperty.Register("AllowDynamicSearch", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            // Start switches this on, and AllowDynamicSearch off, when Settings.DynFilter is set,
            // so typing filters rows instead of jumping to the nearest match.
            AllowDynamicSearchContainedProperty = DependencyProperty.Register("AllowDynamicSearchContained", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(false));
            ShowDynamicSearchBoxProperty = DependencyProperty.Register("ShowDynamicSearchBox", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(false));
            // Changing ParentWindow or GridName rebuilds GridFullName through SetName. SaltName
            // and UseWindowName have no callback, so a change to them shows in GridFullName only
            // at the next ParentWindow or GridName change.
            ParentWindowProperty = DependencyProperty.Register("ParentWindow", typeof(Window), typeof(DGrid), new FrameworkPropertyMetadata(null, OnParentWindowChanged));
            // Default grid name "NoName" keeps GridFullName buildable even when the host never
            // names the grid.
            GridNameProperty = DependencyProperty.Register("GridName", typeof(string), typeof(DGrid), new FrameworkPropertyMetadata("NoName", OnGridNameChanged));
            EnableFindProperty = DependencyProperty.Register("EnableFind", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            FindStringProperty = DependencyProperty.Register("FindString", typeof(string), typeof(DGrid), new FrameworkPropertyMetadata(""));
            EditableProperty = DependencyProperty.Register("Editable", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            HasFocusProperty = DependencyProperty.Register("HasFocus", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(false));
            IsInteractiveProperty = DependencyProperty.Register("IsInteractive", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            SoundexProperty = DependencyProperty.Register("Soundex", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(false));
            ShowVerticalScrollBarProperty = DependencyProperty.Register("ShowVerticalScrollBar", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            ManualSQLConnectionCloseProperty = DependencyProperty.Register("ManualSQLConnectionClose", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(false));
            EvenRowForegroundProperty = DependencyProperty.Register("EvenRowForeground", typeof(SolidColorBrush), typeof(DGrid), new FrameworkPropertyMetadata(DGridColors.EvenRowForeground));
            EvenRowBackgroundProperty = DependencyProperty.Register("EvenRowBackground", typeof(SolidColorBrush), typeof(DGrid), new FrameworkPropertyMetadata(DGridColors.EvenRowBackground));
            OddRowForegroundProperty = DependencyProperty.Register("OddRowForeground", typeof(SolidColorBrush), typeof(DGrid), new FrameworkPropertyMetadata(DGridColors.OddRowForeground));
            OddRowBackgroundProperty = DependencyProperty.Register("OddRowBackground", typeof(SolidColorBrush), typeof(DGrid), new FrameworkPropertyMetadata(DGridColors.OddRowBackground));
            RowForegroundProperty = DependencyProperty.Register("RowForeground", typeof(SolidColorBrush), typeof(DGrid), new FrameworkPropertyMetadata(DGridColors.RowForeground));
            RowBackgroundProperty = DependencyProperty.Register("RowBackground", typeof(SolidColorBrush), typeof(DGrid), new FrameworkPropertyMetadata(DGridColors.RowBackground));
            CellForegroundProperty = DependencyProperty.Register("CellForeground", typeof(SolidColorBrush), typeof(DGrid), new FrameworkPropertyMetadata(DGridColors.CellForeground));
            CellBackgroundProperty = DependencyProperty.Register("CellBackground", typeof(SolidColorBrush), typeof(DGrid), new FrameworkPropertyMetadata(DGridColors.CellBackground));
            AllowShowGraphsProperty = DependencyProperty.Register("AllowShowGraphs", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            AllowColumnSelectionProperty = DependencyProperty.Register("AllowColumnSelection", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            SaltNameProperty = DependencyProperty.Register("SaltName", typeof(string), typeof(DGrid), new FrameworkPropertyMetadata(""));
            // When true and a parent window is known, SetName puts the window title in front of
            // the grid name.
            UseWindowNameProperty = DependencyProperty.Register("UseWindowName", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));
            GenBoxProperty = DependencyProperty.Register("GenBox", typeof(GenBox), typeof(DGrid), new FrameworkPropertyMetadata(null));
            UseFixedFontProperty = DependencyProperty.Register("UseFixedFont", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(false));
            UsePOSProperty = DependencyProperty.Register("UsePOS", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(false));
            // Defaults to true, so in POS mode Rows is replaced by Settings.POSRows unless the
            // host turns this off.
            UsePOSRowsProperty = DependencyProperty.Register("UsePOSRows", typeof(bool), typeof(DGrid), new FrameworkPropertyMetadata(true));

            EditKeys = Utility.EditKeys;
            LockKeys = Utility.LockKeys;
            EnterEscapeKeys = Utility.EnterEscapeKeys;
            // The keys HandleKey moves by, besides Utility's arrows and Escape.
            NavigationKeys = [.. Utility.NavigationKeys, Key.PageUp, Key.PageDown, Key.Home, Key.End, Key.Tab];
            // Modifier keys on their own are kept out of IsEditKey: both Ctrl keys plus Utility's
            // shift and Alt keys.
            ShiftCtrlAltKeys = [.. Utility.ShiftKeys, Key.LeftCtrl, Key.RightCtrl, .. Utility.AltKeys];
            FunctionKeys = [Key.F1, Key.F2, Key.F3, Key.F4, Key.F5, Key.F6, Key.F7, Key.F8, Key.F9, Key.F10, Key.F11, Key.F12];
            // Letters come first, so on a grid with no preset IDs the first column gets "A", the
            // second "B", and so on.
            ColumnIDs = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        }


        /// <summary>
        /// String of ColumnIDs in display order; empty means every entry of Columns in list order.
        /// GetActiveColumns reads it, SetColumnIDs checks and if needed rebuilds it, and
        /// DGridReconfigure clears it.
        /// </summary>
        public string ColumnOrder
        {
            get { return columnOrder; }
            set { columnOrder = value; }
        }
        public string MandatoryColumn
        {
            get { return mandatoryColumn; }
            set { mandatoryColumn = value; }
        }
        /// <summary>
        /// Built by SetName with spaces turned into hyphens, e.g. window "Sales Orders", grid "Main
        /// Grid", salt "" gives "Sales-Orders-Main-Grid-".
        /// </summary>
        public string GridFullName { set; get; }

        /// <summary>
        /// Entering edit mode turns IsInteractive off, so DGridKeyDown and the arrow buttons ignore
        /// input while an edit box is open, and refreshes HasFocus so the grid still counts as
        /// focused although the edit box holds keyboard focus.
        /// </summary>
        public bool IsEditMode
        {
            get { return isEditMode; }
            set 
            { 
                isEditMode = value;
                IsInteractive = !IsEditMode;
                SetHasFocus();
            }
        }
        /// <summary>
        /// Columns holds every defined column; ActiveColumns is the displayed subset in ColumnOrder
        /// order, rebuilt by GetActiveColumns. CurrentColumn and DGridColumn.Column index
        /// ActiveColumns.
        /// </summary>
        public List<DGridColumn> Columns;
        public List<DGridColumn> ActiveColumns;
        /// <summary>
        /// Data source behind the grid. Many methods cast it to SQLBrowse, BrowseTable or
        /// BrowseList, so each of those calls works only when the source is that concrete type and
        /// throws InvalidCastException otherwise.
        /// </summary>
        public Browse BrowseData;
        /// <summary>
        /// Index of the visible row (0 to Rows - 1) into each column's ColumnCells, not the record
        /// index; BrowseData.CurrentRow tracks the record.
        /// </summary>
        public int CurrentRow; 
        public int CurrentColumn;
        /// <summary>
        /// First and last visible rows, chosen again by GetStartRow and GetEndRow on every paint
        /// and used to limit column width measurement.
        /// </summary>
        public int StartRow;
        public int EndRow;
        /// <summary>
        /// Valid only when BrowseData is an SQLBrowse.
        /// </summary>
        public Dictionary<string, string> WhereSet { get { return ((SQLBrowse)BrowseData).WhereSet; } }
        /// <summary>
        /// Whether the layout anchors StartRow at the top of the body or EndRow at its bottom; set
        /// by GetStartRow and read by GetEndRow and DrawCells.
        /// </summary>
        public DrawRows DrawRows;
        /// <summary>
        /// One height per visible row; allocated in Start with Rows entries and refilled by
        /// GetRowHeights on every paint.
        /// </summary>
        public double[] RowHeights;
        /// <summary>
        /// Canvas geometry in device-independent units: total board height and the top, bottom and
        /// height of the body area between header and footer. GetRowHeights computes them only
        /// before Started is set, so they stay fixed after the first paint.
        /// </summary>
        public double BoardHeight;
        public double BodyStart;
        public double BodyEnd;
        public double BodyHeight;
        /// <summary>
        /// Context menu actions keyed by the menu text; AddContextMenu makes one item per key and
        /// MenuAction finds the handler again by the clicked item's header.
        /// </summary>
        public Dictionary<string, DGridAction> Actions;
        public DGridCellProperties DGridRowProperties; 
        public DGridIsDesiredRow DGridIsDesiredRow;
        public DGridGetRowColor GetRowColor;
        /// <summary>
        /// Host callbacks. In this file AfterPaintAction runs at the end of every paint, ProcessKey
        /// receives keys through WatchKeys, ProcessData receives finished edits, and AddListRow and
        /// ClearListRow back the add and delete buttons.
        /// </summary>
        public DGridAfterPaintAction AfterPaintAction;
        public DGridProcessKey ProcessKey;
        public DGridProcessData ProcessData;
        public DGridProcessCheckBoxData ProcessCheckBoxData;
        public DGridProcessIconData ProcessIconData;
        public DGridDataAction AddListRow;
        public DGridDataAction ClearListRow;
        public DGridIsHiddenRow IsHiddenRow;
        public DGridIsHiddenCell IsHiddenCell;
        public DGridFind FindParam;
        /// <summary>
        /// Edit boxes created by Start only when Editable is true; SetEditMode, RemoveEditMode and
        /// BorderlessEdit use them, so they need an editable, started grid.
        /// </summary>
        public DGridEditTextBox TextBox;
        public DGridEditNumberBox NumberBox;
        public DGridEditComboBox ComboBox;
        /// <summary>
        /// Snapshot taken by SetEditMode and GetAmount: the DataRow for table sources or the object
        /// for list sources, and the column being edited, so ProcessData can find what was edited
        /// after the box closes.
        /// </summary>
        public DataRow EditRow;
        public object EditObject;
        public DGridColumn EditColumn;
        /// <summary>
        /// Set to true by SetToColumnName when it is given "Down" instead of a field name.
        /// </summary>
        public bool AddNewRow;

        private bool isEditMode;
        private string columnOrder = "";
        private string mandatoryColumn = "";
        /// <summary>
        /// False until Start finishes. While false, BoardSizeChanged does not repaint and
        /// GetRowHeights computes the board geometry; the first paint happens inside Start, so that
        /// geometry comes from it.
        /// </summary>
        public bool Started;
        /// <summary>
        /// Recomputed on every paint by GetMinimumWidth and GetMaximumWidth; BuildGrid copies
        /// MinimumWidth into the control's MinWidth.
        /// </summary>
        public double MinimumWidth = 100;
        public double MaximumWidth = 100;
        #endregion Properties

        #region Dependency Property Accessors
        /// <summary>
        /// Plain wrappers over the registered properties. WPF bindings and XAML set values through
        /// SetValue directly and skip these setters, so any logic placed here would not run for
        /// them.
        /// </summary>
        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }
        public int FixedColumns
        {
            get { return (int)GetValue(FixedColumnsProperty); }
            set { SetValue(FixedColumnsProperty, value); }
        }
        public double GridLineWidth
        {
            get { return (double)GetValue(GridLineWidthProperty); }
            set { SetValue(GridLineWidthProperty, value); }
        }
        public bool HighlightCurrentRow
        {
            get { return (bool)GetValue(HighlightCurrentRowProperty); }
            set { SetValue(HighlightCurrentRowProperty, value); }
        }
        public bool AlternateRows
        {
            get { return (bool)GetValue(AlternateRowsProperty); }
            set { SetValue(AlternateRowsProperty, value); }
        }
        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }
        public bool ShowFooter
        {
            get { return (bool)GetValue(ShowFooterProperty); }
            set { SetValue(ShowFooterProperty, value); }
        }
        public bool ShowToolbar
        {
            get { return (bool)GetValue(ShowToolbarProperty); }
            set { SetValue(ShowToolbarProperty, value); }
        }
        public Thickness ContentMargin
        {
            get { return (Thickness)GetValue(ContentMarginProperty); }
            set { SetValue(ContentMarginProperty, value); }
        }
        public bool AllowSearch
        {
            get { return (bool)GetValue(AllowSearchProperty); }
            set { SetValue(AllowSearchProperty, value); }
        }
        public bool AllowDynamicSearch
        {
            get { return (bool)GetValue(AllowDynamicSearchProperty); }
            set { SetValue(AllowDynamicSearchProperty, value); }
        }
        public bool AllowDynamicSearchContained
        {
            get { return (bool)GetValue(AllowDynamicSearchContainedProperty); }
            set { SetValue(AllowDynamicSearchContainedProperty, value); }
        }
        public bool ShowDynamicSearchBox
        {
            get { return (bool)GetValue(ShowDynamicSearchBoxProperty); }
            set { SetValue(ShowDynamicSearchBoxProperty, value); }
        }
        public Window ParentWindow
        {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }
        public string GridName
        {
            get { return (string)GetValue(GridNameProperty); }
            set { SetValue(GridNameProperty, value); }
        }
        public bool EnableFind
        {
            get { return (bool)GetValue(EnableFindProperty); }
            set { SetValue(EnableFindProperty, value); }
        }
        public string FindString
        {
            get { return (string)GetValue(FindStringProperty); }
            set { SetValue(FindStringProperty, value); }
        }
        public bool Editable
        {
            get { return (bool)GetValue(EditableProperty); }
            set { SetValue(EditableProperty, value); }
        }
        public bool HasFocus
        {
            get { return (bool)GetValue(HasFocusProperty); }
            set { SetValue(HasFocusProperty, value); }
        }
        public bool IsInteractive
        {
            get { return (bool)GetValue(IsInteractiveProperty); }
            set { SetValue(IsInteractiveProperty, value); }
        }
        public bool Soundex
        {
            get { return (bool)GetValue(SoundexProperty); }
            set { SetValue(SoundexProperty, value); }
        }
        public bool ShowVerticalScrollBar
        {
            get { return (bool)GetValue(ShowVerticalScrollBarProperty); }
            set { SetValue(ShowVerticalScrollBarProperty, value); }
        }
        public bool ManualSQLConnectionClose
        {
            get { return (bool)GetValue(ManualSQLConnectionCloseProperty); }
            set { SetValue(ManualSQLConnectionCloseProperty, value); }
        }
        public SolidColorBrush EvenRowForeground
        {
            get { return (SolidColorBrush)GetValue(EvenRowForegroundProperty); }
            set { SetValue(EvenRowForegroundProperty, value); }
        }
        public SolidColorBrush EvenRowBackground
        {
            get { return (SolidColorBrush)GetValue(EvenRowBackgroundProperty); }
            set { SetValue(EvenRowBackgroundProperty, value); }
        }
        public SolidColorBrush OddRowForeground
        {
            get { return (SolidColorBrush)GetValue(OddRowForegroundProperty); }
            set { SetValue(OddRowForegroundProperty, value); }
        }
        public SolidColorBrush OddRowBackground
        {
            get { return (SolidColorBrush)GetValue(OddRowBackgroundProperty); }
            set { SetValue(OddRowBackgroundProperty, value); }
        }
        public SolidColorBrush RowForeground
        {
            get { return (SolidColorBrush)GetValue(RowForegroundProperty); }
            set { SetValue(RowForegroundProperty, value); }
        }
        public SolidColorBrush RowBackground
        {
            get { return (SolidColorBrush)GetValue(RowBackgroundProperty); }
            set { SetValue(RowBackgroundProperty, value); }
        }
        public SolidColorBrush CellForeground
        {
            get { return (SolidColorBrush)GetValue(CellForegroundProperty); }
            set { SetValue(CellForegroundProperty, value); }
        }
        public SolidColorBrush CellBackground
        {
            get { return (SolidColorBrush)GetValue(CellBackgroundProperty); }
            set { SetValue(CellBackgroundProperty, value); }
        }
        public bool AllowShowGraphs
        {
            get { return (bool)GetValue(AllowShowGraphsProperty); }
            set { SetValue(AllowShowGraphsProperty, value); }
        }
        public bool AllowColumnSelection
        {
            get { return (bool)GetValue(AllowColumnSelectionProperty); }
            set { SetValue(AllowColumnSelectionProperty, value); }
        }
        public string SaltName
        {
            get { return (string)GetValue(SaltNameProperty); }
            set { SetValue(SaltNameProperty, value); }
        }
        public bool UseWindowName
        {
            get { return (bool)GetValue(UseWindowNameProperty); }
            set { SetValue(UseWindowNameProperty, value); }
        }
        public GenBox GenBox
        {
            get { return (GenBox)GetValue(GenBoxProperty); }
            set { SetValue(GenBoxProperty, value); }
        }
        public bool UseFixedFont
        {
            get { return (bool)GetValue(UseFixedFontProperty); }
            set { SetValue(UseFixedFontProperty, value); }
        }
        public bool UsePOS
        {
            get { return (bool)GetValue(UsePOSProperty); }
            set { SetValue(UsePOSProperty, value); }
        }
        public bool UsePOSRows
        {
            get { return (bool)GetValue(UsePOSRowsProperty); }
            set { SetValue(UsePOSRowsProperty, value); }
        }
        #endregion Dependency Property Accessors

        #region Static Methods
        /// <summary>
        /// True only for a key found in none of the sets, so Key.F2, Key.Tab or Key.LeftCtrl, which
        /// the static constructor puts in those sets, all give false.
        /// </summary>
        public static bool IsEditKey(Key key)
        {
            return
           !EditKeys.Contains(key) && !LockKeys.Contains(key)
                         && !ShiftCtrlAltKeys.Contains(key) && !FunctionKeys.Contains(key) && !EnterEscapeKeys.Contains(key)
                         && !NavigationKeys.Contains(key);
        }
        /// <summary>
        /// Maps top-row and numeric-pad digits to "0" to "9", e.g. Key.D7 and Key.NumPad7 both give
        /// "7"; any other key gives an empty string.
        /// </summary>
        public static string MapKeyToNumberString(Key key)
        {
            string numberString = "";
            switch (key)
            {
                case Key.D0:
                case Key.NumPad0:
                    numberString = "0";
                    break;
                case Key.D1:
                case Key.NumPad1:
                    numberString = "1";
                    break;
                case Key.D2:
                case Key.NumPad2:
                    numberString = "2";
                    break;
                case Key.D3:
                case Key.NumPad3:
                    numberString = "3";
                    break;
                case Key.D4:
                case Key.NumPad4:
                    numberString = "4";
                    break;
                case Key.D5:
                case Key.NumPad5:
                    numberString = "5";
                    break;
                case Key.D6:
                case Key.NumPad6:
                    numberString = "6";
                    break;
                case Key.D7:
                case Key.NumPad7:
                    numberString = "7";
                    break;
                case Key.D8:
                case Key.NumPad8:
                    numberString = "8";
                    break;
                case Key.D9:
                case Key.NumPad9:
                    numberString = "9";
                    break;
            }
            return numberString;
        }
        /// <summary>
        /// Keeps a one-character key name such as "A" unchanged, always upper case whatever the
        /// shift state; a longer name goes through MapKeyToNumberString, so "D7" gives "7" and
        /// "Space" gives an empty string.
        /// </summary>
        public static string GetKeyChar(Key key)
        {
            string S = key.ToString();
            if (S.Length > 1)
            {
                S = MapKeyToNumberString(key);
            }
            return S;
        }
        /// <summary>
        /// Both callbacks only rebuild GridFullName; the cast check skips objects that are not a
        /// DGrid.
        /// </summary>
        private static void OnParentWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DGrid dGrid = obj as DGrid;
            if (dGrid == null) return;
            SetName(dGrid);
        }
        private static void OnGridNameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DGrid dGrid = obj as DGrid;
            if (dGrid == null) return;
            SetName(dGrid);
        }
        /// <summary>
        /// Joins the window title (when there is a window and UseWindowName is set), GridName and
        /// SaltName with hyphens, each with spaces replaced by hyphens. Without a window: grid
        /// "Main Grid", salt "A" gives "Main-Grid-A".
        /// </summary>
        private static void SetName(DGrid dGrid)
        {
            if (dGrid.ParentWindow != null && dGrid.UseWindowName)
            {
                dGrid.GridFullName = dGrid.ParentWindow.Title.Replace(' ', '-') + "-" + dGrid.GridName.Replace(' ', '-') + "-" + dGrid.SaltName.Replace(' ', '-');
            }
            else
            {
                dGrid.GridFullName = dGrid.GridName.Replace(' ', '-') + "-" + dGrid.SaltName.Replace(' ', '-');
            }
        }
        /// <summary>
        /// Parses the colour text with ColorConverter, which accepts names such as "Red" and hex
        /// forms such as "#FF0000"; the radial type wraps the colour in an RGBrush. Null or empty
        /// text gives a transparent brush, while text ColorConverter cannot parse makes the call
        /// throw.
        /// </summary>
        public static Brush GetBrush(DGridBrushType BrushType, string Color)
        {
            if (!string.IsNullOrEmpty(Color))
            {
                if (BrushType == DGridBrushType.Radial)
                {
                    return new RGBrush((Color)ColorConverter.ConvertFromString(Color)).Brush;
                }
                else
                {
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString(Color));
                }
            }
            return Brushes.Transparent;
        }
        /// <summary>
        /// Parses an enum name; null, empty or unknown text gives IconType.None instead of an
        /// exception.
        /// </summary>
        public static IconType GetIconType(string iconType)
        {
            if (!string.IsNullOrEmpty(iconType))
            {
                IconType type = IconType.None;
                if (Enum.TryParse(iconType, out type))
                {
                    return type;
                }
            }
            return IconType.None;
        }
        /// <summary>
        /// Same rule as GetIconType: null, empty or unknown text gives IconState.None.
        /// </summary>
        public static IconState GetIconState(string iconState)
        {
            if (!string.IsNullOrEmpty(iconState))
            {
                IconState state = IconState.None;
                if (Enum.TryParse(iconState, out state))
                {
                    return state;
                }
            }
            return IconState.None;
        }
        #endregion Static Methods

        /// <summary>
        /// Called from the catch blocks around key handling, paging and find. It records the text
        /// for SQL-related exceptions, calls Invalidate on the parent window when there is one, and
        /// then shows the error dialog.
        /// </summary>
        public void SQLError(Exception ex)
        {
            if(ex is SqlException || ex is InvalidOperationException)
            {
                LastSQLError = ex.Message + "\n" + ex.StackTrace;
            }
            if (ParentWindow != null)
            {
                ParentWindow.Invalidate();
            }
            ExceptionMessage.ShowError(ex, "Error");
        }

        #region Public Functions - General
        /// <summary>
        /// HasFocus is true while editing or while the control itself is focused. IsFocused is
        /// false when a child element such as an edit box holds focus, so edit mode is checked
        /// separately.
        /// </summary>
        public void SetHasFocus()
        {
            if (IsEditMode || this.IsFocused)
            {
                HasFocus = true;
            }
            else
            {
                HasFocus = false;
            }
        }

        /// <summary>
        /// Only changes the SQLBrowse filter; nothing is reread until a reposition or reset runs.
        /// </summary>
        public void AddWhere(string Key, string Value)
        {
            ((SQLBrowse)BrowseData).AddWhere(Key, Value);
        }

        public void RemoveWhere(string Key, bool SetWhere = true)
        {
            ((SQLBrowse)BrowseData).RemoveWhere(Key, true);
        }

        /// <summary>
        /// Reads the first body cell of the first active column, so it needs at least one active
        /// column and cells created by Start; a cell flagged EndOfList there means the grid shows
        /// no records.
        /// </summary>
        public bool HasRows()
        {
            return !(ActiveColumns[0].ColumnCells[0].EndOfList);
        }

        /// <summary>
        /// Each of these accessors casts BrowseData: CurrentDataRow needs a BrowseTable,
        /// CurrentDataObject a BrowseList and field values an SQLBrowse.
        /// </summary>
        public DataRow GetCurrentDataRow()
        {
            return ((BrowseTable)BrowseData).CurrentDataRow;
        }
        public object GetCurrentDataObject()
        {
            return ((BrowseList)BrowseData).CurrentDataObject;
        }
        public FieldValue GetCurrentFieldValue(string FieldName)
        {
            return ((SQLBrowse)BrowseData).GetCurrentFieldValue(FieldName);
        }
        #endregion Public Functions - General

        #region Public Functions - Grid Paint
        /// <summary>
        /// Builds a redraw request carrying this grid, the new record's key and the New reason,
        /// lets SQLBrowse.RePosition move its cursor, then repaints.
        /// </summary>
        public void RepositionNew(string Key)
        {
            var B = (SQLBrowse)BrowseData;
            DGridRedraw R = new DGridRedraw(this, Key, DGridRedrawReason.New);
            B.RePosition(R);
            RefreshGrid();
        }
        /// <summary>
        /// With no rows shown there is nothing to keep the position on, so it skips RePosition and
        /// only repaints.
        /// </summary>
        public void RepositionRefresh()
        {
            if (HasRows())
            {
                var B = (SQLBrowse)BrowseData;
                DGridRedraw R = new DGridRedraw(this, "", DGridRedrawReason.Refresh);
                B.RePosition(R);
            }
            RefreshGrid();
        }
        /// <summary>
        /// The Delete reason carries an empty key; SQLBrowse.RePosition picks the new position and
        /// the grid repaints afterwards.
        /// </summary>
        public void RepositionDelete()
        {
            var B = (SQLBrowse)BrowseData;
            DGridRedraw R = new DGridRedraw(this, "", DGridRedrawReason.Delete);
            B.RePosition(R);
            RefreshGrid();
        }
        /// <summary>
        /// Same path as RepositionNew with the Search reason; FindBySoundex calls this with the
        /// chosen primary key.
        /// </summary>
        public void RepositionSearch(string Key)
        {
            var B = (SQLBrowse)BrowseData;
            DGridRedraw R = new DGridRedraw(this, Key, DGridRedrawReason.Search);
            B.RePosition(R);
            RefreshGrid();
        }
        /// <summary>
        /// Same as RepositionRefresh: reread at the current position, then repaint.
        /// </summary>
        public void ReadSQLDataAndRefreshGrid()
        {
            RepositionRefresh();
        }
        public DataTable GetTable()
        {
            return ((BrowseTable)BrowseData).Table;
        }
        /// <summary>
        /// BrowseTable only; the return value is whatever RepositionTableRow on the table browse
        /// reports.
        /// </summary>
        public bool RepositionTableRow(int Row)
        {
            return ((BrowseTable)BrowseData).RepositionTableRow(Row);            
        }
        public void RepositionTableNewRow(DataRow Row)
        {
            ((BrowseTable)BrowseData).RepositionTableNewRow(Row);
        }
        public bool RepositionObjectRow(object O)
        {
            return ((BrowseList)BrowseData).RepositionObjectRow(O);
        }
        public void RepositionObjectNewRow()
        {
            ((BrowseList)BrowseData).RepositionObjectNewRow();
        }
        /// <summary>
        /// Finds the index of O by reference, removes it and moves to the object now at that index,
        /// or to the last one if O was last. Example: five objects, delete index 4, four remain,
        /// index 4 is past the end so index 3 is shown. With one or no object left the grid is
        /// reset to the top instead.
        /// </summary>
        public void RepositionDeleteObject(object O)
        {
            int I = 0;
            List<object> Objects = ((BrowseList)BrowseData).List;
            for (int i = 0; i < Objects.Count; i++)
            {
                if (Objects[i] == O)
                {
                    I = i;
                    break;
                }
            }
            Objects.Remove(O);
            if (Objects.Count <= 1)
            {
                Reset();
                return;
            }
            if (I >= Objects.Count)
            {
                I = Objects.Count - 1;
            }
            RepositionObjectRow(Objects[I]);
        }
        /// <summary>
        /// BrowseTable only.
        /// </summary>
        public bool DeleteTableRow()
        {
            return ((BrowseTable)BrowseData).DeleteTableRow();
        }
        /// <summary>
        /// Refreshes every column's Function from its FunctionDelegate first, then rebuilds the SQL
        /// column string and rereads, so the reread uses the new column list.
        /// </summary>
        public void ResetColumnFields()
        {
            foreach (var C in Columns)
            {
                if (C.FunctionDelegate != null)
                {
                    C.Function = C.FunctionDelegate();
                }
            }
            ((SQLBrowse)BrowseData).StringOfColumns = ((SQLBrowse)BrowseData).GetStringOfColumns();
            ReadSQLDataAndRefreshGrid();
        }        
        /// <summary>
        /// Matches FieldName without regard to case, sets the footer of the first match only and
        /// repaints only when a column was found.
        /// </summary>
        public void SetFooter(string FieldName, string Footer)
        {
            foreach (var C in Columns)
            {
                if (C.FieldName.ToUpper() == FieldName.ToUpper())
                {
                    C.Footer = Footer;
                    RefreshGrid();
                    break;
                }
            }
        }
        #endregion Public Functions - Grid Paint

        #region Public FUnctons - Cell Painting
        /// <summary>
        /// InitializeComponent loads the XAML parts (Board, VBar, toolbar boxes) before Initialize
        /// applies common settings and creates the empty collections.
        /// </summary>
        public DGrid()
        {
            InitializeComponent();
            Initialize();
        }
        /// <summary>
        /// Applies CommonProperties defaults first and then creates new, empty lists, so calling it
        /// again drops any columns and actions added before.
        /// </summary>
        public void Initialize()
        {
            CommonProperties.SetDGridProperties(this);
            Columns = new List<DGridColumn>();
            ActiveColumns = new List<DGridColumn>();
            Actions = new Dictionary<string, DGridAction>();
        }
        /// <summary>
        /// Needs BrowseData and Columns set and the control placed in a window; run it once before
        /// any paint. It applies font and POS settings, creates edit boxes, limits search to SQL
        /// sources, allocates RowHeights, settles column IDs and order, and builds the grid.
        /// </summary>
        public void Start()
        {
            if (this.UseFixedFont)
            {
                this.FontFamily = new FontFamily(Settings.FixedFont);
            }

            // In POS mode the font size comes from settings, Rows from Settings.POSRows when
            // UsePOSRows is set, and the grid named "MainGrid" gets a fixed column order.
            if (this.UsePOS && Settings.IsPOS)
            {
                this.FontSize = (double)Settings.POSFontSize;
                if (this.UsePOSRows)
                {
                    this.Rows = Settings.POSRows;
                }

                if (this.GridName == "MainGrid")
                {
                    this.ColumnOrder = "ABCDEFHIJKLMNOR";
                }
            }

            // A left margin still at the registered default of 2 is widened to 4 on the left and
            // right; any other margin is left alone.
            if (ContentMargin.Left == 2)
            {
                ContentMargin = new Thickness(4, 2, 4, 2);
            }
            // Assigning ParentWindow runs OnParentWindowChanged, so GridFullName gains the window
            // title at this point.
            ParentWindow = Window.GetWindow(this);

            if (Editable)
            {
                TextBox = new DGridEditTextBox(this);
                NumberBox = new DGridEditNumberBox(this);
                NumberBox.MoveFocusTo = this;
                ComboBox = new DGridEditComboBox(this);
            }

            // Dynamic search and the refresh box work through SQLBrowse, so other sources lose
            // them here.
            if (!(BrowseData is SQLBrowse))
            {
                AllowSearch = false;
                AllowDynamicSearch = false;
                AllowDynamicSearchContained = false;
                RefreshBox.Visibility = Visibility.Collapsed;
            }
            // With Settings.DynFilter, prefix jumping is replaced by contained filtering.
            if (this.AllowDynamicSearch && Settings.DynFilter)
            {
                AllowDynamicSearch = false;
                AllowDynamicSearchContained = true;
            }
            // Sized from Rows at this point; GetRowHeights and the layout methods index it from 0
            // to Rows - 1.
            this.RowHeights = new double[this.Rows];
            // Order matters: the saved order is loaded first, SetColumnIDs then fills in missing
            // IDs and checks the order against them, and only then does BuildGrid read ColumnOrder
            // to choose the displayed columns.
            GetSavedColumnOrder();
            SetColumnIDs();
            BuildGrid();
            if (this.BrowseData.BrowseSource == BrowseSource.Table)
            {
                TFind.Visibility = Visibility.Visible;
            }

            EnablePOSControls();

            // Set last, so the first paint inside BuildGrid still computes the board geometry and
            // no size-change repaint runs before the cells exist.
            Started = true;
        }
        /// <summary>
        /// In POS mode with UsePOS the toolbar boxes are collapsed and the POS button panel is
        /// shown in their place.
        /// </summary>
        private void EnablePOSControls()
        {
            if (Settings.IsPOS && this.UsePOS)
            {
                SearchBox.Visibility = Visibility.Collapsed;
                ExportBox.Visibility = Visibility.Collapsed;
                ColorBox.Visibility = Visibility.Collapsed;
                GoTopBox.Visibility = Visibility.Collapsed;
                GoBottomBox.Visibility = Visibility.Collapsed;
                ResetBox.Visibility = Visibility.Collapsed;
                SelectColumnBox.Visibility = Visibility.Collapsed;
                GraphBox.Visibility = Visibility.Collapsed;
                RefreshBox.Visibility = Visibility.Collapsed;
                PrintBox.Visibility = Visibility.Collapsed;

                POSPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears the canvas, recomputes ActiveColumns, has each one create fresh cells, paints,
        /// and then applies the MinimumWidth found during the paint.
        /// </summary>
        public void BuildGrid()
        {
            Board.Children.Clear();
            GetActiveColumns();
            CreateCells();
            PaintGrid();
            this.MinWidth = MinimumWidth;
        }

        /// <summary>
        /// Data is loaded first so cells hold their new text, sizes are cleared so measurement
        /// starts fresh, then row heights, visible rows, column widths, placement, messages and
        /// scroll bar follow in that order because each step reads what the previous one produced.
        /// </summary>
        public void PaintGrid()
        {
            GetData();
            ClearWidthsAndHeights();
            // Forces measurement so the cells' ActualHeight and ActualWidth reflect the new
            // content before GetRowHeights reads them.
            Board.UpdateLayout();
            GetRowHeights();
            Board.Height = BoardHeight;
            // A second layout pass after the board height changes, before GetStartRow reads cell
            // positions.
            Board.UpdateLayout();
            // GetStartRow reads the current cell's Canvas top, which still holds its position from
            // the previous draw; that old position is how it tells whether the cursor left the
            // visible body.
            GetStartRow();
            GetEndRow();
            GetColumnWidths();
            DrawCells();
            AfterPaint();
            SetScrollValue();
        }
        /// <summary>
        /// Shows the record position one-based: Maximum is the record count and Value is
        /// BrowseData.CurrentRow + 1, e.g. record index 9 of 250 gives 10 and the tooltip "10 of
        /// 250". VBar_Scroll reverses this mapping. Nothing is done while the bar is hidden.
        /// </summary>
        public void SetScrollValue()
        {
            if (VBar.Visibility == Visibility.Visible)
            {
                if (BrowseData.HasRows)
                {
                    VBar.Maximum = BrowseData.Rows;
                    VBar.Value = BrowseData.CurrentRow + 1;
                    VBar.ToolTip = VBar.Value + " of " + BrowseData.Rows;
                }
                else
                {
                    VBar.Value = 0;
                    VBar.Maximum = 0;
                    VBar.ToolTip = null;
                }
            }
        }
        /// <summary>
        /// RebuildGrid recreates cells from scratch through BuildGrid; RefreshGrid below repaints
        /// the existing cells.
        /// </summary>
        public void RebuildGrid()
        {
            this.BuildGrid();
        }
        public void RefreshGrid()
        {
            PaintGrid();
        }
        /// <summary>
        /// Moves both the record cursor and the visible cursor to the first row and column, then
        /// repaints without rereading data; Reset rereads first.
        /// </summary>
        public void ResetGrid()
        {
            BrowseData.CurrentRow = 0;
            CurrentRow = 0;
            CurrentColumn = 0;
            RefreshGrid();            
        }
        /// <summary>
        /// BrowseData.Reset comes before ResetGrid so the repaint shows freshly loaded data from
        /// the top.
        /// </summary>
        public void Reset()
        {
            BrowseData.Reset();
            ResetGrid();
        }

        /// <summary>
        /// Ignored for table sources. Otherwise the grid is reset, the column is inserted at Index
        /// or appended when Index is -1 (four columns, -1 gives position 4), and IDs and order are
        /// rebuilt.
        /// </summary>
        public void AddColumn(DGridColumn C, int Index = -1)
        {
            if (this.BrowseData.BrowseSource != BrowseSource.Table)
            {
                Reset();
                Index = Index == -1 ? Columns.Count : Index;
                Columns.Insert(Index, C);
                DGridReconfigure();
            }
        }
        /// <summary>
        /// Ignored for table sources. A name that matches no column removes nothing, but the grid
        /// is still reset and reconfigured.
        /// </summary>
        public void DeleteColumn(string fieldName)
        {
            if (this.BrowseData.BrowseSource != BrowseSource.Table)
            {
                Reset();
                Columns.Remove(GetColumn(fieldName));
                DGridReconfigure();
            }
        }
        /// <summary>
        /// Clears ColumnOrder and every ColumnID so SetColumnIDs hands out IDs again in list order
        /// and rebuilds the order from the visible columns; the previous order is dropped.
        /// </summary>
        public void DGridReconfigure()
        {
            this.ColumnOrder = "";
            foreach (var c in Columns)
            {
                c.ColumnID = "";
            }

            SetColumnIDs();
            RebuildGrid();
        }

        /// <summary>
        /// The edit boxes exist only on an editable grid after Start, hence the Editable check;
        /// call it after Start.
        /// </summary>
        public void BorderlessEdit()
        {
            if (Editable)
            {
                this.TextBox.BorderThickness = new Thickness(0);
                this.TextBox.Padding = new Thickness(3);
                this.NumberBox.BorderThickness = new Thickness(0);
                this.NumberBox.Padding = new Thickness(3);
            }
        }
        #endregion Public Functions - Cell Painting

        #region Public FUnctions - Column and Cell Navigation
        /// <summary>
        /// Counts non-hidden columns. With two or more, SavedGridColumn applies the saved column
        /// settings; with one or none there is nothing to choose from, so the column-selection box
        /// is hidden.
        /// </summary>
        private void GetSavedColumnOrder()
        {
            int visibleColumns = 0;
            for (int i = 0; i < Columns.Count; i++)
            {
                if (!Columns[i].Hidden)
                {
                    visibleColumns++;
                }
            }
            if (visibleColumns > 1)
            {
                SavedGridColumn.GetSavedColumns(this);
            }
            else
            {
                SelectColumnBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match returning the first column found, or null; SetFooter, by
        /// contrast, ignores case.
        /// </summary>
        public DGridColumn GetColumn(string fieldName)
        {
            foreach (var c in Columns)
            {
                if (c.FieldName == fieldName)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// "None" does nothing and "Down" only sets AddNewRow. Any other value must name a column
        /// in Columns; the column is selected without a repaint.
        /// </summary>
        public void SetToColumnName(string fieldName)
        {
            if (fieldName != "None")
            {
                if (fieldName == "Down")
                {
                    this.AddNewRow = true;
                    return;
                }
                SetToColumn(GetColumn(fieldName).ColumnID);
            }
        }
        #endregion Public FUnctions - Column and Cell Navigation

        #region Public FUnctions - OnDemand Editing and Processing
        /// <summary>
        /// Acts only on the last row of a list source with an active keyboard source. A synthetic
        /// Down key goes through WatchKeys first, so the host's ProcessKey sees Down on the last
        /// row, and then HandleKey tries to move down.
        /// </summary>
        public void AddNewListItem()
        {
            if (((BrowseList)BrowseData).IsLastRow && Keyboard.PrimaryDevice != null && Keyboard.PrimaryDevice.ActiveSource != null)
            {
                KeyEventArgs E = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Down)
                {
                    RoutedEvent = Keyboard.KeyDownEvent
                };
                WatchKeys(this, E);
                HandleKey(Key.Down);
            }
        }
        /// <summary>
        /// Selects the column with that ID without repainting; an unknown ID leaves CurrentColumn
        /// unchanged.
        /// </summary>
        public void SetToColumn(string columnID)
        {
            for (int i = 0; i < ActiveColumns.Count; i++)
            {
                if (ActiveColumns[i].ColumnID == columnID)
                {
                    CurrentColumn = i;
                }
            }
        }
        /// <summary>
        /// Like SetToColumn, but repaints when the ID is found.
        /// </summary>
        public void MoveToColumn(string columnID)
        {
            for (int i = 0; i < ActiveColumns.Count; i++)
            {
                if (ActiveColumns[i].ColumnID == columnID)
                {
                    CurrentColumn = i;
                    RefreshGrid();
                }
            }
        }
        /// <summary>
        /// Same "None" rule as SetToColumnName; any other name must exist in Columns.
        /// </summary>
        public void MoveToColumnName(string fieldName)
        {
            if (fieldName != "None")
            {
                MoveToColumn(GetColumn(fieldName).ColumnID);
            }
        }
        /// <summary>
        /// The first pass checks that the name exists, so an unknown name changes nothing.
        /// Otherwise only that column is marked as the sort column, SQLBrowse gets the new sort
        /// field, and Reset rereads from the top.
        /// </summary>
        public void SetSortColumn(string FieldName)
        {
            bool ok = false;
            foreach (var C in Columns)
            {
                if (C.FieldName == FieldName)
                {
                    ok = true;
                }
            }
            if (ok)
            {
                foreach (var C in Columns)
                {
                    if (C.FieldName == FieldName)
                    {
                        C.IsSortColumn = true;
                    }
                    else
                    {
                        C.IsSortColumn = false;
                    }
                }
                ((SQLBrowse)BrowseData).SortColumn = FieldName;
                Reset();
            }
        }

        public void WriteMessageOne(string Message)
        {
            MessageOne.Text = Message;
        }

        public void WriteMessageTwo(string Message)
        {
            MessageTwo.Text = Message;
        }
        #endregion Public FUnctions - OnDemand Editing and Processing

        /// <summary>
        /// Clears the first message line, then writes "No rows" for an empty source. With dynamic
        /// search on, it compares the typed text with the start of the current record's sort value,
        /// ignoring case: "SMI" against "Smith" matches, while "SMY", or text longer than the
        /// value, writes "No match". The host's AfterPaintAction runs last.
        /// </summary>
        public void AfterPaint()
        {
            MessageOne.Text = "";
            if (!BrowseData.HasRows)
            {
                WriteMessageOne("No rows");
            }
            else
            {
                if (AllowDynamicSearch)
                {
                    string DynamicSearchString = GetDynamicSearchString();
                    if (!string.IsNullOrEmpty(DynamicSearchString))
                    {
                        string SortColumn = GetCurrentSortColumn();
                        if (DynamicSearchString.Length > SortColumn.Length || DynamicSearchString.ToUpper() != SortColumn.Substring(0, DynamicSearchString.Length).ToUpper())
                        {
                            WriteMessageOne("No match");
                        }
                    }
                }
            }
            if (AfterPaintAction != null)
            {
                AfterPaintAction(this);
            }
        }
        public string GetDynamicSearchString()
        {
            return ((SQLBrowse)BrowseData).DynamicSearchString;
        }
        /// <summary>
        /// Needs CurrentColumn below ActiveColumns.Count and CurrentRow below Rows.
        /// </summary>
        public DGridBodyCell GetCurrentCell()
        {
            return ActiveColumns[this.CurrentColumn].ColumnCells[this.CurrentRow];
        }
        public string GetCurrentPrimaryKey()
        {
            return ((SQLBrowse)BrowseData).GetCurrentPrimaryKey();
        }
        public string GetCurrentSortColumn()
        {
            return ((SQLBrowse)BrowseData).GetCurrentSortColumn();
        }
        /// <summary>
        /// Rebuilds ActiveColumns and numbers each one's Column to match its index there. Only the
        /// first column with FillGrid set gets Fill; the rest are cleared. With an empty
        /// ColumnOrder every entry of Columns is shown in list order; otherwise only columns whose
        /// IDs appear in ColumnOrder, in that order, so "CA" puts C at index 0 and A at index 1.
        /// </summary>
        public void GetActiveColumns()
        {
            int column = 0;
            bool foundFill = false;
            ActiveColumns.Clear();
            if (string.IsNullOrEmpty(this.ColumnOrder))
            {
                foreach (var C in Columns)
                {
                    C.Column = column;
                    if (foundFill)
                    {
                        C.Fill = false;
                    }
                    else
                    {
                        C.Fill = C.FillGrid;
                        if (C.Fill)
                        {
                            foundFill = true;
                        }
                    }
                    column++;
                    ActiveColumns.Add(C);
                }
            }
            else
            {
                foreach (var C in Columns)
                {
                        // -1 marks a column as not displayed until the order loop below gives it a
                        // position.
                        C.Column = -1;              
                }
                for (int i = 0; i < ColumnOrder.Length; i++)
                {
                    foreach (var C in Columns)
                    {
                        if (C.ColumnID == ColumnOrder.Substring(i, 1))
                        {
                            C.Column = column;
                            if (foundFill)
                            {
                                C.Fill = false;
                            }
                            else
                            {
                                C.Fill = C.FillGrid;
                                if (C.Fill)
                                {
                                    foundFill = true;
                                }
                            }
                            column++;
                            ActiveColumns.Add(C);
                            break;
                        }
                    }
                }
                // Columns left out of the order drop their header, footer and body cells.
                foreach (var C in Columns)
                {
                    if (C.Column == -1)
                    {
                        C.HeaderCell = null;
                        C.FooterCell = null;
                        C.ColumnCells.Clear();
                    }
                }
                // When an order is set and no shown column asked to fill, the last shown column
                // takes the spare width; this needs at least one shown column.
                if(!foundFill)
                {
                    ActiveColumns[ActiveColumns.Count - 1].Fill = true;
                }
            }
        }
        /// <summary>
        /// Three passes: reserve every preset ID, give free IDs to columns without one, then check
        /// ColumnOrder. A preset ID must be one character from ColumnIDs, and two columns with the
        /// same preset ID throw DorlenoException. Example: three columns, the second preset to "B":
        /// the first gets "A", the third "C".
        /// </summary>
        private void SetColumnIDs()
        {
            List<int> ColumnCode = new List<int>();
            for (int i = 0; i < ColumnIDs.Length; i++)
            {
                ColumnCode.Add(0);
            }
            for (int i = 0; i < Columns.Count; i++)
            {
                if (!string.IsNullOrEmpty(Columns[i].ColumnID))
                {
                    if (ColumnCode[ColumnIDs.IndexOf(Columns[i].ColumnID)] == 0)
                    {
                        ColumnCode[ColumnIDs.IndexOf(Columns[i].ColumnID)] = 1;
                    }
                    else
                    {
                        throw new DorlenoException("Invalid Grid column IDs !");
                    }
                }
            }

            for (int i = 0; i < Columns.Count; i++)
            {
                if (string.IsNullOrEmpty(Columns[i].ColumnID))
                {
                    for (int j = 0; j < ColumnCode.Count; j++)
                    {
                        if (ColumnCode[j] == 0)
                        {
                            Columns[i].ColumnID = ColumnIDs.Substring(j, 1);
                            ColumnCode[j] = 1;
                            break;
                        }
                    }
                }
            }

            // ColumnOrder is kept only if every character names an existing, non-hidden column; it
            // may still leave some visible columns out. Otherwise it is rebuilt from all visible
            // columns in list order, e.g. columns A, B (hidden), C with order "ACB" become "AC".
            bool SaveOrder = false;

            if (!string.IsNullOrEmpty(this.ColumnOrder))
            {
                for (int i = 0; i < ColumnOrder.Length; i++)
                {
                    bool Ok = false;
                    for (int j = 0; j < Columns.Count; j++)
                    {
                        if(Columns[j].ColumnID == ColumnOrder.Substring(i, 1))
                        {
                            if(Columns[j].Hidden)
                            {
                                // Finding the column hidden ends the search with Ok still false,
                                // which forces the rebuild.
                                break;                                
                            }
                            Ok = true;
                            break;
                        }
                    }
                    if (!Ok)
                    {
                        SaveOrder = true;
                        break;
                    }
                }
            }
            else
            {
                SaveOrder = true;
            }

            if (SaveOrder)
            {
                ColumnOrder = "";
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (!Columns[i].Hidden)
                    {
                        ColumnOrder += Columns[i].ColumnID;
                    }
                }
            }
        }

        public void CreateCells()
        {
            foreach (var C in ActiveColumns)
            {
                C.CreateCells();
            }
        }
        public void GetData()
        {
            foreach (var C in ActiveColumns)
            {
                C.GetData();
            }
        }
        /// <summary>
        /// Clears every active column's measured sizes and current flag, then marks the current
        /// column, its header and footer when shown, and the current body cell as current.
        /// </summary>
        public void ClearWidthsAndHeights()
        {
            foreach (var C in ActiveColumns)
            {
                C.ClearWidthsAndHeights();
                C.IsCurrent = false;
            }
            ActiveColumns[CurrentColumn].IsCurrent = true;
            if (ShowHeader)
            {
                ActiveColumns[CurrentColumn].HeaderCell.IsCurrent = true;
            }
            if (ShowFooter)
            {
                ActiveColumns[CurrentColumn].FooterCell.IsCurrent = true;
            }
            ActiveColumns[CurrentColumn].ColumnCells[CurrentRow].IsCurrent = true;
        }
        /// <summary>
        /// For each visible row, the tallest cell among columns other than date picker, image, path
        /// and icon columns sets the row height, and every cell in the row then takes that height.
        /// Before Start completes it also fixes the board geometry from the first wrapping text
        /// cell's height.
        /// </summary>
        public void GetRowHeights()
        {
            double WrapHeight = 0;
            for (int i = 0; i < RowHeights.Length; i++)
            {
                RowHeights[i] = 0;
            }
            for (int j = 0; j < Rows; j++)
            {
                foreach (var C in ActiveColumns)
                {
                    if (C.ColumnType != DGridColumnType.DatePickerBox && C.ColumnType != DGridColumnType.ImageBox && C.ColumnType != DGridColumnType.PathBox && C.ColumnType != DGridColumnType.IconBox)
                    {
                        if (C.ColumnCells[j].ActualHeight > RowHeights[j])
                        {
                            RowHeights[j] = C.ColumnCells[j].ActualHeight;
                        }

                        if (!Started)
                        {
                            // Only the first wrapping text cell found sets WrapHeight; with no
                            // such column it stays 0 and the body height below is just the grid
                            // lines.
                            if (WrapHeight == 0 && C.ColumnType == DGridColumnType.TextBox && C.TextWrapping == TextWrapping.Wrap)
                            {
                                WrapHeight = C.ColumnCells[j].ActualHeight;
                            }
                        }
                    }
                }
                foreach (var C in ActiveColumns)
                {
                    C.ColumnCells[j].Height = RowHeights[j];
                }
            }
            // Example: Rows 10, WrapHeight 20, GridLineWidth 1, header 22 high: BodyStart = 2 + 22
            // = 24, BodyHeight = 200 + 9 = 209, BodyEnd = 233, and a 22-high footer brings
            // BoardHeight to 233 + 2 + 22 = 257.
            if (!Started)
            {
                if (ShowHeader)
                {
                    BoardHeight = (2 * GridLineWidth) + ActiveColumns[0].HeaderCell.ActualHeight;
                }
                else
                {
                    BoardHeight = GridLineWidth;
                }
                BodyStart = BoardHeight;
                BodyHeight = (Rows * WrapHeight) + ((Rows - 1) * GridLineWidth);
                BodyEnd = BodyStart + BodyHeight;

                BoardHeight = BoardHeight + BodyHeight;
                if (ShowFooter)
                {
                    BoardHeight = BoardHeight + (2 * GridLineWidth) + ActiveColumns[0].FooterCell.ActualHeight;
                }
                else
                {
                    BoardHeight = BoardHeight + GridLineWidth;
                }
            }
        }
        /// <summary>
        /// Three cases: current row 0 draws from the top at row 0; a current cell whose old top is
        /// at or above BodyStart becomes the first row drawn from the top; a current cell whose
        /// bottom passes BodyEnd makes the layout run from the bottom. When the current cell is
        /// still inside the body, StartRow and DrawRows keep their previous values.
        /// </summary>
        public void GetStartRow()
        {
            bool ok = false;
            if (this.CurrentRow == 0)
            {
                StartRow = 0;
                DrawRows = DrawRows.FromTop;
                ok = true;
            }
            double Top = Canvas.GetTop(ActiveColumns[this.CurrentColumn].ColumnCells[this.CurrentRow]);
            if (!ok)
            {
                if (Top <= BodyStart)
                {
                    StartRow = this.CurrentRow;
                    DrawRows = DrawRows.FromTop;
                    ok = true;
                }
            }
            if (!ok)
            {
                if ((Top + RowHeights[this.CurrentRow]) > BodyEnd)
                {
                    DrawRows = DrawRows.FromBottom;
                    double BelowBody = BodyEnd;
                    StartRow = this.CurrentRow;
                    StartRow = this.CurrentRow;
                    while (StartRow >= 0)
                    {
                        BelowBody = BelowBody - RowHeights[StartRow];
                        if (BelowBody <= BodyStart)
                        {
                            break;
                        }
                        if (StartRow > 0)
                        {
                            BelowBody = BelowBody - GridLineWidth;
                        }
                        if (BelowBody <= BodyStart)
                        {
                            break;
                        }
                        StartRow--;
                    }
                    // Running out of rows before reaching BodyStart means every row fits, so
                    // drawing starts at row 0.
                    if (BelowBody > BodyStart)
                    {
                        StartRow = 0;
                    }
                }
            }
        }
        public void GetEndRow()
        {
            if (DrawRows == DrawRows.FromTop)
            {
                double Top = BodyStart;
                for (int row = StartRow; row < Rows; row++)
                {
                    EndRow = row;
                    Top = Top + RowHeights[row] + GridLineWidth;
                    if (Top >= BodyEnd)
                    {
                        break;
                    }
                }
            }
            else
            {
                // From the bottom, counting starts at the current cell's old top, pulled up so
                // that the current row ends exactly at BodyEnd when it would pass it.
                double Top = Canvas.GetTop(ActiveColumns[this.CurrentColumn].ColumnCells[this.CurrentRow]);
                if ((Top + RowHeights[this.CurrentRow]) > BodyEnd)
                {
                    Top = BodyEnd - RowHeights[this.CurrentRow];
                }
                for (int row = this.CurrentRow; row < Rows; row++)
                {
                    EndRow = row;
                    Top = Top + RowHeights[row];
                    if (Top >= BodyEnd)
                    {
                        break;
                    }
                    Top = Top + GridLineWidth;
                    if (Top >= BodyEnd)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Each column's AppliedWidth is the largest of its header width, footer width and set
        /// Width. Columns with Width 0 also measure every visible body cell from StartRow to
        /// EndRow, so their width follows the rows on screen. The limits are then computed and the
        /// widths fitted to the board.
        /// </summary>
        public void GetColumnWidths()
        {

            for (int i = 0; i < ActiveColumns.Count; i++)
            {
                ActiveColumns[i].AppliedWidth = 0;
                if (this.ShowHeader)
                {
                    ActiveColumns[i].AppliedWidth = Math.Max(ActiveColumns[i].AppliedWidth, ActiveColumns[i].HeaderCell.ActualWidth);
                }
                if (this.ShowFooter)
                {
                    ActiveColumns[i].AppliedWidth = Math.Max(ActiveColumns[i].AppliedWidth, ActiveColumns[i].FooterCell.ActualWidth);
                }
                ActiveColumns[i].AppliedWidth = Math.Max(ActiveColumns[i].AppliedWidth, ActiveColumns[i].Width);
            }

            for (int i = 0; i < ActiveColumns.Count; i++)
            {
                if (ActiveColumns[i].Width == 0)
                {
                    for (int j = StartRow; j <= EndRow; j++)
                    {
                        ActiveColumns[i].AppliedWidth = Math.Max(ActiveColumns[i].AppliedWidth, ActiveColumns[i].ColumnCells[j].ActualWidth);
                    }
                }
            }

            GetMinimumWidth();
            GetMaximumWidth();

            AdjustColumnWidths();
        }
        public void GetMinimumWidth()
        {
            int MinimumColumns = Math.Min(Math.Max(FixedColumns + 1, 2), ActiveColumns.Count); 
            MinimumWidth = (2 * BorderThickness.Left) + GridLineWidth;
            for (int i = 0; i < MinimumColumns; i++)
            {
                MinimumWidth += ActiveColumns[i].AppliedWidth + GridLineWidth;
            }
            MinimumWidth = Math.Max(MinimumWidth, 100);
        }
        /// <summary>
        /// The same sum over every active column: the width at which nothing needs shrinking.
        /// </summary>
        public void GetMaximumWidth()
        {
            int MaximumColumns = ActiveColumns.Count;
            MaximumWidth = (2 * BorderThickness.Left) + GridLineWidth;
            for (int i = 0; i < MaximumColumns; i++)
            {
                MaximumWidth += ActiveColumns[i].AppliedWidth + GridLineWidth;
            }
        }
        /// <summary>
        /// When the board is wider than all columns the spare width goes to the first Fill column.
        /// When narrower, the fixed columns keep their widths and the space left is given from the
        /// current column leftwards, so the current column stays visible; columns to its right keep
        /// their widths but lie past the board edge.
        /// </summary>
        public void AdjustColumnWidths()
        {
            bool ok;
            double Total;
            double Delta;

            ok = true;
            Total = GridLineWidth;
            for (int i = 0; i < ActiveColumns.Count; i++)
            {
                Total += ActiveColumns[i].AppliedWidth + GridLineWidth; 
            }
            Delta = Board.ActualWidth - Total;
            if (Delta >= 0)
            {
                ok = false;
                for (int i = 0; i < ActiveColumns.Count; i++)
                {
                    if (ActiveColumns[i].Fill)
                    {
                        ActiveColumns[i].AppliedWidth += Delta;
                        break;
                    }
                }
            }
            if (ok)
            {
                double StartWidth = GridLineWidth;
                for (int i = 0; i < this.FixedColumns; i++)
                {
                    StartWidth += ActiveColumns[i].AppliedWidth + GridLineWidth;
                }
                Delta = Board.ActualWidth - StartWidth - GridLineWidth;
                for (int i = this.CurrentColumn; i >= FixedColumns; i--)
                {
                    if (Delta <= 0)
                    {
                        ActiveColumns[i].AppliedWidth = 0;
                    }
                    else
                    {
                        if (Delta <= ActiveColumns[i].AppliedWidth)
                        {
                            ActiveColumns[i].AppliedWidth = Delta;
                            Delta = 0;
                        }
                        else
                        {
                            Delta -= ActiveColumns[i].AppliedWidth + GridLineWidth;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Headers and footers are placed first, then the body rows in the direction GetStartRow
        /// chose.
        /// </summary>
        public void DrawCells()
        {
            DrawHeadersAndFooters();
            if (DrawRows == DrawRows.FromTop)
            {
                DrawFromTop();
            }
            else
            {
                DrawFromBottom();
            }
        }
        /// <summary>
        /// Headers sit one line below the top and footers one line below BodyEnd. A column with
        /// AppliedWidth 0 adds no grid line, so hidden columns take no space.
        /// </summary>
        public void DrawHeadersAndFooters()
        {
            double Left = GridLineWidth;
            double Top = GridLineWidth;
            double BottomTop = BodyEnd + GridLineWidth;
            for (int i = 0; i < ActiveColumns.Count; i++)
            {
                ActiveColumns[i].DrawHeaderAndFooter(Top, BottomTop, Left);
                Left += ActiveColumns[i].AppliedWidth + (ActiveColumns[i].AppliedWidth > 0 ? GridLineWidth : 0);
            }
        }
        /// <summary>
        /// Rows from StartRow down are placed from BodyStart, each followed by a line; rows above
        /// StartRow are placed above BodyStart, outside the body area.
        /// </summary>
        public void DrawFromTop()
        {
            double Top = BodyStart;
            for (int row = StartRow; row < Rows; row++)
            {
                DrawCells(row, Top);
                Top = Top + RowHeights[row] + GridLineWidth;
            }
            Top = BodyStart;
            for (int row = StartRow - 1; row >= 0; row--)
            {
                Top = Top - RowHeights[row] - GridLineWidth;
                DrawCells(row, Top);
            }
        }
        /// <summary>
        /// EndRow ends at BodyEnd and rows are stacked upwards from it; rows after EndRow are
        /// placed below BodyEnd, outside the body area.
        /// </summary>
        public void DrawFromBottom()
        {
            double Top = BodyEnd;
            for (int row = EndRow; row >= 0; row--)
            {
                Top -= RowHeights[row];
                DrawCells(row, Top);
                Top -= GridLineWidth;
            }
            Top = BodyEnd + GridLineWidth;
            for (int row = this.EndRow + 1; row < Rows; row++)
            {
                DrawCells(row, Top);
                Top = Top + RowHeights[row] + GridLineWidth;

            }
        }
        /// <summary>
        /// Places one row across every active column, using the same left-edge rule as
        /// DrawHeadersAndFooters so body cells line up with headers.
        /// </summary>
        public void DrawCells(int Row, double Top)
        {
            double Left = GridLineWidth;
            for (int i = 0; i < ActiveColumns.Count; i++)
            {
                ActiveColumns[i].DrawCell(Row, Top, Left);
                Left += ActiveColumns[i].AppliedWidth + (ActiveColumns[i].AppliedWidth > 0 ? GridLineWidth : 0);
            }
        }
        public void HideCells(int Row)
        {
            for (int i = 0; i < ActiveColumns.Count; i++)
            {
                ActiveColumns[i].HideCell(Row);
            }
        }
        #region Utility
        /// <summary>
        /// Only the exact text "T" is true; "t", "True" and null all give false.
        /// </summary>
        public bool GetBool(string Input)
        {
            if (Input == "T")
            {
                return true;
            }
            return false;
        }
        #endregion Utility

        #region Events
        /// <summary>
        /// Before Start there are no cells or row heights to lay out, so size changes are ignored
        /// until then.
        /// </summary>
        private void BoardSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Started)
            {
                PaintGrid();
            }
        }

        /// <summary>
        /// Both focus events just recompute HasFocus.
        /// </summary>
        private void DGridGotFocus(object sender, RoutedEventArgs e)
        {
            SetHasFocus();
        }
        private void DGridLostFocus(object sender, RoutedEventArgs e)
        {
            SetHasFocus();
        }
        /// <summary>
        /// Prefix search takes precedence over contained search; with neither enabled the key is
        /// reported as unhandled.
        /// </summary>
        public bool RepositionKey(Key K)
        {
            if (this.AllowDynamicSearch)
            {
                return DynamicSearch(K);
            }
            else if (this.AllowDynamicSearchContained)
            {
                return DynamicSearchContained(K);
            }

            return false;
        }

        /// <summary>
        /// Ignored while IsInteractive is off, e.g. in edit mode. When both search flags are set,
        /// both handlers run and the contained one decides Handled. Keys no search takes go to
        /// HandleKey, and its exceptions are reported through SQLError.
        /// </summary>
        private void DGridKeyDown(object sender, KeyEventArgs e)
        {
            if (this.IsInteractive)
            {
                if (this.AllowDynamicSearch)
                {
                    e.Handled = DynamicSearch(e.Key);
                }
                if (this.AllowDynamicSearchContained)
                {
                    e.Handled = DynamicSearchContained(e.Key);
                }
                if (!e.Handled)
                {
                    try
                    {
                        e.Handled = HandleKey(e.Key);
                    }
                    catch (Exception ex)
                    {
                        SQLError(ex);
                    }
                }
            }
        }
        public bool DynamicSearch(Key Key)
        {
            int Counter = 0;

            bool verify = false;
            bool ok = false;
            string search = "";
            SQLBrowse B = (SQLBrowse)BrowseData;
            if (Key == Key.Back || Key == Key.Delete)
            {
                if (!string.IsNullOrEmpty(B.DynamicSearchString))
                {
                    B.SearchString = B.DynamicSearchString.Substring(0, B.DynamicSearchString.Length - 1);
                }
                ok = true;
            }
            else
            {
                string Input = "";
                if (DGridKeyConverter.ConvertKey(Key, out Input))
                {
                    B.SearchString = B.DynamicSearchString + Input;
                    verify = true;
                    ok = true;
                }
            }

            search = B.SearchString;
            if (ok)
            {
                B.DynamicSearchString = search;
                B.WriteDynamicSearchString();
            }

            if (ok)
            {
                if (verify)
                {
                    lock (B.Counter)
                    {
                        B.Counter.Counter++;
                        Counter = B.Counter.Counter;
                    }
                    B.DynamicRepositionAsync(search, Counter);
                }
                else
                {
                    this.RefreshGrid();
                }
            }

            return ok;
        }
        /// <summary>
        /// Same text handling as DynamicSearch, but the reposition runs synchronously before the
        /// repaint; Back and Delete only edit the text and do not repaint.
        /// </summary>
        public bool DynamicSearchSequential(Key Key)
        {
            bool ok = false;
            bool verify = false;

            SQLBrowse B = (SQLBrowse)BrowseData;
            if (Key == Key.Back || Key == Key.Delete)
            {
                ok = true;
                if (!string.IsNullOrEmpty(B.DynamicSearchString))
                {
                    B.SearchString = B.DynamicSearchString.Substring(0, B.DynamicSearchString.Length - 1);
                }
            }
            else
            {
                string Input = "";
                if (DGridKeyConverter.ConvertKey(Key, out Input))
                {
                    ok = true;
                    B.SearchString = B.DynamicSearchString + Input;
                    B.DynamicReposition(B.SearchString);
                    verify = true;
                }
            }

            if (ok)
            {
                B.DynamicSearchString = B.SearchString;
                B.WriteDynamicSearchString();
            }

            if (ok)
            {
                if (verify)
                {
                    RefreshGrid();
                }
            }

            return ok;
        }

        /// <summary>
        /// Filters instead of jumping. Back and Delete on non-empty text also requery. Under the
        /// lock the search condition is added to, or for empty text removed from, the where set,
        /// the full where clause is read and the counter raised, so the clause and the number
        /// belong together; ResetAsync then reloads with them. Back on empty text changes nothing
        /// but still counts as handled.
        /// </summary>
        public bool DynamicSearchContained(Key Key)
        {
            int Counter = 0;
            bool verify = false;
            bool ok = false;
            string search = "";

            SQLBrowse B = (SQLBrowse)BrowseData;
            if (Key == Key.Back || Key == Key.Delete)
            {

                if (!string.IsNullOrEmpty(B.DynamicSearchString))
                {
                    B.SearchString = B.DynamicSearchString.Substring(0, B.DynamicSearchString.Length - 1);
                    verify = true;
                }
                ok = true;
            }
            else
            {
                string Input = "";
                if (DGridKeyConverter.ConvertKey(Key, out Input))
                {
                    B.SearchString = B.DynamicSearchString + Input;
                    verify = true;
                    ok = true;
                }
            }

            if (ok)
            {
                B.DynamicSearchString = B.SearchString;
                B.WriteDynamicSearchString();
            }

            if (verify)
            {
                lock (B.Counter)
                {
                    if (string.IsNullOrEmpty(B.SearchString))
                    {
                        B.RemoveWhere(SQLBrowse.SearchFilter);
                    }
                    else
                    {
                        B.AddWhere(SQLBrowse.SearchFilter, B.SearchCondition);
                    }

                    search = B.Where;
                    B.Counter.Counter++;
                    Counter = B.Counter.Counter;
                }
                B.ResetAsync(Counter, search);
            }

            return ok;
        }

        /// <summary>
        /// Arrows, page keys, Home and End move the BrowseData cursor and always count as handled,
        /// even at a boundary, so they do not reach other handlers. Tab and other keys are not
        /// handled. A move repaints; no move passes the key to Utility.DGridNotMovedKey.
        /// </summary>
        public bool HandleKey(Key Key)
        {
            bool Moved = false;
            bool Handled = false;
            switch (Key)
            {
                case Key.Down:
                    Moved = BrowseData.Down();
                    Handled = true;
                    break;
                case Key.Up:
                    Moved = BrowseData.Up();
                    Handled = true;
                    break;
                case Key.PageDown:
                    Moved = BrowseData.PageDown();
                    Handled = true;
                    break;
                case Key.PageUp:
                    Moved = BrowseData.PageUp(false);
                    Handled = true;
                    break;
                case Key.Right:
                    Moved = BrowseData.Right();
                    Handled = true;
                    break;
                case Key.Left:
                    Moved = BrowseData.Left();
                    Handled = true;
                    break;
                case Key.Home:
                    Moved = BrowseData.Home();
                    Handled = true;
                    break;
                case Key.End:
                    Moved = BrowseData.End();
                    Handled = true;
                    break;
                case Key.Tab: break;
                default:
                    break;
            }

            if (Moved)
            {
                PaintGrid();
            }
            else
            {
                Utility.DGridNotMovedKey(Key);
            }

            return Handled;
        }
        /// <summary>
        /// "B" for a body cell, "H" for a header, "F" for any other DGridCell and "U" for anything
        /// else.
        /// </summary>
        public string FindCellUnderMouse(object sender)
        {
            string T = "U";
            if (sender is DGridCell)
            {
                if (sender is DGridBodyCell)
                {
                    T = "B";
                }
                else if (sender is DGridHeader)
                {
                    T = "H";
                }
                else
                {
                    T = "F";
                }
            }
            return T;
        }

        /// <summary>
        /// Touch and left mouse button go through the same PutFocus path.
        /// </summary>
        public void CellTouchDown(object sender, TouchEventArgs e)
        {
            PutFocus(sender);
        }
        public void CellMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PutFocus(sender);
        }

        /// <summary>
        /// Takes keyboard focus, then selects the clicked column and, for a body cell, also the row
        /// when BrowseData.SetRow accepts it; header and footer clicks change only the column. A
        /// click on the cell that was already current repaints and then pushes Enter through
        /// WatchKeys, so the host's ProcessKey treats the second click like Enter.
        /// </summary>
        private void PutFocus(object sender)
        {
            bool Moved = true;
            Focus();
            string Type = FindCellUnderMouse(sender);
            if (Type != "U")
            {
                switch (Type)
                {
                    case "B":
                        var B = (DGridBodyCell)sender;
                        if (this.CurrentColumn == B.Column.Column && this.CurrentRow == B.Row)
                        {
                            Moved = false;
                        }
                        this.CurrentColumn = B.Column.Column;
                        if (BrowseData.SetRow(B.Row))
                        {
                            this.CurrentRow = B.Row;
                        }
                        break;
                    case "H":
                        var C = (DGridHeader)sender;
                        this.CurrentColumn = C.Column.Column;
                        break;
                    case "F":
                        var CF = (DGridFooter)sender;
                        this.CurrentColumn = CF.Column.Column;
                        break;
                    default:
                        break;
                }
            }
            this.PaintGrid();
            if (!Moved)
            {
                PushKey(Key.Enter);
            }
        }

        /// <summary>
        /// One row per wheel event whatever the size of Delta; a positive Delta moves up.
        /// </summary>
        public void CellMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                HandleKey(Key.Up);
            }
            else
            {
                HandleKey(Key.Down);
            }
        }
        #endregion Events

        #region Control Functions
        /// <summary>
        /// Built once: only when the control has no context menu and there are actions. Actions
        /// added later do not appear. Each item uses the common font family.
        /// </summary>
        public void AddContextMenu()
        {
            if (this.ContextMenu == null && Actions.Count > 0)
            {
                this.ContextMenu = new ContextMenu();
                FontFamilyConverter FFC = new FontFamilyConverter();
                foreach (var A in Actions)
                {
                    MenuItem MI = new MenuItem();
                    MI.FontFamily = (FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
                    MI.Header = A.Key;
                    MI.Click += new RoutedEventHandler(MenuAction);
                    this.ContextMenu.Items.Add(MI);
                }
            }
        }

        /// <summary>
        /// The clicked item's header is the Actions key, so the handler receives the same text.
        /// </summary>
        private void MenuAction(object sender, RoutedEventArgs e)
        {
            var MenuHeader = (string)((MenuItem)e.Source).Header;
            DGridAction Action = null;
            if (Actions.TryGetValue(MenuHeader, out Action))
            {
                Action(MenuHeader, this);
            }
        }

        /// <summary>
        /// Only text columns can be highlighted; the modal condition dialog edits the column and
        /// the repaint after it closes shows the result. Other column types get a message and a
        /// beep.
        /// </summary>
        private void HighlightCells(object sender, MouseButtonEventArgs e)
        {
            if (ActiveColumns[this.CurrentColumn].ColumnType == DGridColumnType.TextBox)
            {
                DGridCellCondition CND = new DGridCellCondition(ActiveColumns[this.CurrentColumn]);
                CND.Owner = this.ParentWindow;
                CND.ShowDialog();
                RefreshGrid();
            }
            else
            {
                WriteMessageOne("Can not highlight cells in " + ActiveColumns[this.CurrentColumn].DisplayHeader + " column");
                Utility.Beep();
            }
        }

        /// <summary>
        /// The column selection dialog receives the grid itself and is shown modally.
        /// </summary>
        private void SelectColumns(object sender, MouseButtonEventArgs e)
        {
            DGridColumnSelection DG = new DGridColumnSelection(this);
            DG.Owner = ParentWindow;
            DG.ShowDialog();
        }

        private void GoBottom(object sender, MouseButtonEventArgs e)
        {
            Go_Bottom();
        }
        /// <summary>
        /// Calls BrowseData.PageUp with true; a false result beeps without repainting, and
        /// exceptions go to SQLError.
        /// </summary>
        public void Go_Bottom()
        {
            try
            {
                if (BrowseData.PageUp(true))
                {
                    RefreshGrid();
                }
                else
                {
                    Utility.Beep();
                }
            }
            catch (Exception ex)
            {
                SQLError(ex);
            }
        }
        private void GoTop(object sender, MouseButtonEventArgs e)
        {
            Go_Top();
        }
        /// <summary>
        /// Uses BrowseData.Reset but, unlike Reset, leaves CurrentRow and CurrentColumn unchanged;
        /// a false result beeps.
        /// </summary>
        public void Go_Top()
        {
            try
            {
                if (BrowseData.Reset())
                {
                    RefreshGrid();
                }
                else
                {
                    Utility.Beep();
                }
            }
            catch (Exception ex)
            {
                SQLError(ex);
            }
        }
        /// <summary>
        /// Toolbar reset rereads from the top; the refresh box below rereads at the current
        /// position.
        /// </summary>
        private void GridReset(object sender, MouseButtonEventArgs e)
        {
            this.Reset();
        }

        private void GridRefresh(object sender, MouseButtonEventArgs e)
        {
            RepositionRefresh();
        }

        /// <summary>
        /// The column buttons step one column and beep at either end without repainting.
        /// </summary>
        private void MoveRight(object sender, MouseButtonEventArgs e)
        {
            if (CurrentColumn < ActiveColumns.Count - 1)
            {
                CurrentColumn++;
                RefreshGrid();
            }
            else
            {
                Utility.Beep();
            }
        }

        private void MoveLeft(object sender, MouseButtonEventArgs e)
        {
            if (CurrentColumn > 0)
            {
                CurrentColumn--;
                RefreshGrid();
            }
            else
            {
                Utility.Beep();
            }
        }

        /// <summary>
        /// Find settings apply only to text columns; the dialog edits the current column.
        /// </summary>
        private void SetFind(object sender, MouseButtonEventArgs e)
        {
            if (ActiveColumns[this.CurrentColumn].ColumnType == DGridColumnType.TextBox)
            {
                DGridFindSet DFS = new DGridFindSet(ActiveColumns[this.CurrentColumn]);
                DFS.Owner = ParentWindow;
                DFS.ShowDialog();
            }
            else
            {
                WriteMessageOne("Can not search in " + ActiveColumns[this.CurrentColumn].DisplayHeader + " column");
                Utility.Beep();
            }
        }

        /// <summary>
        /// Shows the beginning-of-list message and beeps when SQLFindPrevious finds nothing or
        /// fails.
        /// </summary>
        private void FindPrevious(object sender, MouseButtonEventArgs e)
        {
            if (!SQLFindPrevious())
            {
                WriteMessageOne("Reached beginning of list!");
                Utility.Beep();
            }
        }

        /// <summary>
        /// SQLBrowse only; an exception is reported through SQLError and counts as not found.
        /// </summary>
        public bool SQLFindPrevious()
        {
            try
            {
                return ((SQLBrowse)BrowseData).FindPrevious();
            }
            catch (Exception ex)
            {
                SQLError(ex);
            }

            return false;
        }

        /// <summary>
        /// End-of-list counterpart of FindPrevious.
        /// </summary>
        private void FindNext(object sender, MouseButtonEventArgs e)
        {
            if (!SQLFindNext())
            {
                WriteMessageOne("Reached end of list!");
                Utility.Beep();
            }
        }

        /// <summary>
        /// SQLBrowse only; an exception is reported through SQLError and counts as not found.
        /// </summary>
        public bool SQLFindNext()
        {
            try
            {
                return ((SQLBrowse)BrowseData).FindNext();
            }
            catch (Exception ex)
            {
                SQLError(ex);
            }

            return false;
        }

        /// <summary>
        /// Searches forward first and backward only if that finds nothing; "Not found!" appears
        /// when both fail.
        /// </summary>
        public void SQLFind()
        {
            if (!(SQLFindNext() || SQLFindPrevious()))
            {
                WriteMessageOne("Not found!");
                Utility.Beep();
            }

        }
        #endregion Control Functions

        #region Grid Editing
        /// <summary>
        /// On unload the SQL connection is closed only when the host has not asked for manual
        /// closing, the browse is set to close its connection and a connection exists.
        /// </summary>
        private void GridUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.BrowseData is SQLBrowse)
            {
                SQLBrowse B = (SQLBrowse)BrowseData;
                if (!ManualSQLConnectionClose)
                {
                    if (B.CloseConnection)
                    {
                        if (B.Connection != null)
                        {
                            CloseSQLConnection();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Closes and clears the connection, so a second call finds null and does nothing.
        /// </summary>
        public void CloseSQLConnection()
        {
            if (this.BrowseData is SQLBrowse)
            {
                SQLBrowse B = (SQLBrowse)BrowseData;
                if (B.Connection != null)
                {
                    B.Connection.Close();
                    B.Connection = null;
                }
            }
        }

        /// <summary>
        /// Keys reach the host's ProcessKey only outside edit mode and only when the current cell
        /// holds a record rather than the end-of-list marker; its return value sets Handled.
        /// </summary>
        private void WatchKeys(object sender, KeyEventArgs e)
        {
            if (!this.IsEditMode && !this.GetCurrentCell().EndOfList)
            {
                if (ProcessKey != null)
                {
                    e.Handled = ProcessKey(this, e.Key);
                }
            }
        }
        /// <summary>
        /// Enters edit mode, snapshots the row or object and the column, and lays the chosen box
        /// over the current cell at the same canvas position and size before focusing it. With no
        /// EditField the box starts from the cell's shown value; otherwise from the raw field,
        /// which must hold a string for text and combo boxes, or an int or decimal for number
        /// boxes. Each box's LastKey starts at Key.A, not Escape, so RemoveEditMode processes the
        /// edit unless Escape ends it.
        /// </summary>
        public void SetEditMode(DGridEditBoxType BoxType = DGridEditBoxType.NumberBox, List<string> List = null, bool CustomDecimals = false, int Decimals = 0, Key Key = Key.None)
        {
            IsEditMode = true;
            if (this.BrowseData.BrowseSource == BrowseSource.Table)
            {
                this.EditRow = BrowseData.GetRow(this.CurrentRow);
            }
            else
            {
                EditObject = ((BrowseList)BrowseData).CurrentDataObject;
            }
            this.EditColumn = ActiveColumns[this.CurrentColumn];
            switch (BoxType)
            {
                case DGridEditBoxType.TextBox:
                    this.TextBox.LastKey = Key.A;
                    this.TextBox.Text = "";
                    if (string.IsNullOrEmpty(EditColumn.EditField))
                    {
                        this.TextBox.Text = this.GetCurrentCell().Text;
                    }
                    else
                    {
                        if (this.BrowseData.BrowseSource == BrowseSource.Table)
                        {
                            this.TextBox.Text = (string)this.EditRow[EditColumn.EditField];
                        }
                        else
                        {
                            this.TextBox.Text = (string)((BrowseList)BrowseData).GetValue(EditObject, EditColumn.EditField);
                        }
                    }
                    this.TextBox.SelectAll();
                    this.TextBox.Visibility = Visibility.Visible;
                    Canvas.SetTop(this.TextBox, Canvas.GetTop(GetCurrentCell()));
                    Canvas.SetLeft(this.TextBox, Canvas.GetLeft(GetCurrentCell()));
                    this.TextBox.Width = this.GetCurrentCell().ActualWidth;
                    this.TextBox.Height = this.GetCurrentCell().ActualHeight;
                    this.Board.Children.Add(this.TextBox);
                    this.TextBox.Focus();
                    break;
                case DGridEditBoxType.NumberBox:
                    this.NumberBox.LastKey = Key.A;
                    this.NumberBox.OriginalAmount = 0;
                    // Integer columns always edit with 0 decimals; other columns use the column's
                    // Decimals unless CustomDecimals supplies another count.
                    if (EditColumn.DataType == DGridDataType.Integer)
                    {
                        this.NumberBox.Decimals = 0;
                    }
                    else
                    {
                        if (!CustomDecimals)
                        {
                            this.NumberBox.Decimals = EditColumn.Decimals;
                        }
                        else
                        {
                            this.NumberBox.Decimals = Decimals;
                        }
                    }

                    if (string.IsNullOrEmpty(EditColumn.EditField))
                    {
                        this.NumberBox.OriginalAmount = EditColumn.DataType == DGridDataType.Integer ? Convert.ToDecimal(GetCurrentCell().SourceInteger) : GetCurrentCell().SourceDecimal;
                    }
                    else
                    {
                        if (this.BrowseData.BrowseSource == BrowseSource.Table)
                        {
                            if (EditColumn.DataType == DGridDataType.Integer)
                            {
                                this.NumberBox.OriginalAmount = Convert.ToDecimal((int)EditRow[EditColumn.EditField]);
                            }
                            else
                            {
                                this.NumberBox.OriginalAmount = (decimal)EditRow[EditColumn.EditField];
                            }
                        }
                        else
                        {
                            if (EditColumn.DataType == DGridDataType.Integer)
                            {
                                this.NumberBox.OriginalAmount = Convert.ToDecimal((int)((BrowseList)BrowseData).GetValue(EditObject, EditColumn.EditField));
                            }
                            else
                            {
                                this.NumberBox.OriginalAmount = (decimal)((BrowseList)BrowseData).GetValue(EditObject, EditColumn.EditField);
                            }
                        }
                    }

                    // The key that opened the box becomes its first digit, e.g. Key.NumPad4 gives
                    // "4"; a non-digit key gives an empty string.
                    if (Key != Key.None)
                    {
                        NumberBox.FirstKey = MapKeyToNumberString(Key);
                    }

                    this.NumberBox.Visibility = Visibility.Visible;
                    Canvas.SetTop(this.NumberBox, Canvas.GetTop(GetCurrentCell()));
                    Canvas.SetLeft(this.NumberBox, Canvas.GetLeft(GetCurrentCell()));
                    this.NumberBox.Width = this.GetCurrentCell().ActualWidth;
                    this.NumberBox.Height = this.GetCurrentCell().ActualHeight;
                    this.Board.Children.Add(this.NumberBox);
                    this.NumberBox.Focus();
                    break;
                case DGridEditBoxType.ComboBox:
                    this.ComboBox.LastKey = Key.A;
                    this.ComboBox.SelectedIndex = -1;
                    // The combo lists exactly the strings passed in; a current value not in List
                    // leaves nothing selected.
                    this.ComboBox.ItemsSource = List;
                    if (string.IsNullOrEmpty(EditColumn.EditField))
                    {
                        this.ComboBox.SelectedItem = this.GetCurrentCell().Text;
                    }
                    else
                    {
                        if (this.BrowseData.BrowseSource == BrowseSource.Table)
                        {
                            this.ComboBox.SelectedItem = ((string)this.EditRow[EditColumn.EditField]);
                        }
                        else
                        {
                            this.ComboBox.SelectedItem = ((string)((BrowseList)BrowseData).GetValue(EditObject, EditColumn.EditField));
                        }
                    }
                    this.ComboBox.Visibility = Visibility.Visible;
                    Canvas.SetTop(this.ComboBox, Canvas.GetTop(GetCurrentCell()));
                    Canvas.SetLeft(this.ComboBox, Canvas.GetLeft(GetCurrentCell()));
                    this.ComboBox.Width = this.GetCurrentCell().ActualWidth;
                    this.ComboBox.Height = this.GetCurrentCell().ActualHeight;
                    this.Board.Children.Add(this.ComboBox);
                    this.ComboBox.Focus();
                    break;
            }
        }
        /// <summary>
        /// Takes the same snapshot as SetEditMode but asks for the value in a modal NumPad dialog
        /// instead of an on-board box. The result is stored in NumberBox with LastKey Enter, or
        /// Escape on cancel, and RemoveEditMode then runs on its NumberBox path, so ProcessData
        /// sees it like a number box edit.
        /// </summary>
        public void GetAmount(string Caption, Window Parent, bool CustomDecimals = false, int Decimals = 0)
        {
            IsEditMode = true;
            if (this.BrowseData.BrowseSource == BrowseSource.Table)
            {
                this.EditRow = BrowseData.GetRow(this.CurrentRow);
            }
            else
            {
                EditObject = ((BrowseList)BrowseData).CurrentDataObject;
            }
            this.EditColumn = ActiveColumns[this.CurrentColumn];

            NumPad np = new NumPad();
            np.Caption = Caption;
            if (EditColumn.DataType == DGridDataType.Integer)
            {
                np.Decimals = 0;
            }
            else
            {
                if (!CustomDecimals)
                {
                    np.Decimals = EditColumn.Decimals;
                }
                else
                {
                    np.Decimals = Decimals;
                }
            }

            if (string.IsNullOrEmpty(EditColumn.EditField))
            {
                np.Amount = EditColumn.DataType == DGridDataType.Integer ? Convert.ToDecimal(GetCurrentCell().SourceInteger) : GetCurrentCell().SourceDecimal;
            }
            else
            {
                if (this.BrowseData.BrowseSource == BrowseSource.Table)
                {
                    if (EditColumn.DataType == DGridDataType.Integer)
                    {
                        np.Amount = Convert.ToDecimal((int)EditRow[EditColumn.EditField]);
                    }
                    else
                    {
                        np.Amount = (decimal)EditRow[EditColumn.EditField];
                    }
                }
                else
                {
                    if (EditColumn.DataType == DGridDataType.Integer)
                    {
                        np.Amount = Convert.ToDecimal((int)((BrowseList)BrowseData).GetValue(EditObject, EditColumn.EditField));
                    }
                    else
                    {
                        np.Amount = (decimal)((BrowseList)BrowseData).GetValue(EditObject, EditColumn.EditField);
                    }
                }
            }

            np.Owner = Parent;
            np.ShowDialog();
            if (!np.IsCancelled)
            {
                this.NumberBox.Amount = np.Amount;
                this.NumberBox.LastKey = Key.Enter;
            }
            else
            {
                this.NumberBox.LastKey = Key.Escape;
            }

            RemoveEditMode();
        }
        /// <summary>
        /// BoxType must name the box SetEditMode opened; it defaults to the number box. Edit mode
        /// ends first so the grid takes input again. The box is taken off the board, and unless its
        /// LastKey is Escape the host's ProcessData handles the value and returns whether the grid
        /// should repaint.
        /// </summary>
        public void RemoveEditMode(DGridEditBoxType BoxType = DGridEditBoxType.NumberBox)
        {
            bool Refresh = false;
            IsEditMode = false;
            switch (BoxType)
            {
                case DGridEditBoxType.TextBox:
                    Board.Children.Remove(TextBox);
                    this.TextBox.Visibility = Visibility.Collapsed;
                    if (this.TextBox.LastKey != Key.Escape)
                    {
                        if (ProcessData != null)
                        {
                            Refresh = ProcessData(this, DGridEditBoxType.TextBox);
                        }
                    }
                    break;
                case DGridEditBoxType.NumberBox:
                    // In POS mode with UsePOS the number box stays on the board and visible after
                    // the edit.
                    if (!Settings.IsPOS || !this.UsePOS)
                    {
                        Board.Children.Remove(NumberBox);
                        this.NumberBox.Visibility = Visibility.Collapsed;
                    }
                    if (this.NumberBox.LastKey != Key.Escape)
                    {
                        if (ProcessData != null)
                        {
                            Refresh = ProcessData(this, DGridEditBoxType.NumberBox);
                        }
                    }
                    break;
                case DGridEditBoxType.ComboBox:
                    Board.Children.Remove(ComboBox);
                    this.ComboBox.Visibility = Visibility.Collapsed;
                    if (this.ComboBox.LastKey != Key.Escape)
                    {
                        if (ProcessData != null)
                        {
                            Refresh = ProcessData(this, DGridEditBoxType.ComboBox);
                        }
                    }
                    break;
            }
            if (Refresh)
            {
                RefreshGrid();
            }
        }
        #endregion Grid Editing

        #region Control Events - Bottom Bar
        /// <summary>
        /// The Soundex dialog gets its parameters from this grid; a chosen primary key moves the
        /// grid to that record through RepositionSearch.
        /// </summary>
        private void FindBySoundex(object sender, MouseButtonEventArgs e)
        {
            DGridSoundex DS = new DGridSoundex(new SoundexParams(this));
            DS.Owner = ParentWindow;
            DS.ShowDialog();
            if (!string.IsNullOrEmpty(DS.PrimaryKey))
            {
                RepositionSearch(DS.PrimaryKey);
            }
        }

        /// <summary>
        /// The wait box is shown before its animation starts and hidden after it stops.
        /// </summary>
        public void StartWait()
        {
            this.WaitBox.Visibility = Visibility.Visible;
            this.WaitBox.StartWait();
        }
        public void StopWait()
        {
            this.WaitBox.StopWait();
            this.WaitBox.Visibility = Visibility.Collapsed;
        }
        #endregion Bottom Bar

        #region Scroll Events
        /// <summary>
        /// The scroll value is the one-based record number; it becomes the zero-based
        /// BrowseData.CurrentRow. The visible CurrentRow is lowered to it when larger, e.g.
        /// scrolling to 3 while CurrentRow is 5 sets both to 2. Out-of-range values only repaint.
        /// </summary>
        private void VBar_Scroll(object sender, ScrollEventArgs e)
        {
            int Row = (int)e.NewValue;
            if (BrowseData.HasRows && Row >= 1 && Row <= BrowseData.Rows)
            {
                Row--;
                BrowseData.CurrentRow = Row;
                if (Row < CurrentRow)
                {
                    CurrentRow = Row;
                }
            }
            RefreshGrid();
        }
        #endregion Scroll Events

        #region OnClick Events
        /// <summary>
        /// Each toolbar dialog gets this grid and the parent window as owner and is shown modally;
        /// graph, find and print errors are shown instead of propagating.
        /// </summary>
        private void ShowGraphs(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DGridGraphs Graphs = new DGridGraphs();
                Graphs.Grid = this;
                Graphs.Owner = ParentWindow;
                Graphs.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Graphs");
            }
        }

        private void ExportTable(object sender, MouseButtonEventArgs e)
        {
            ExportTable ET = new ExportTable();
            ET.Grid = this;
            ET.Owner = ParentWindow;
            ET.ShowDialog();
        }

        /// <summary>
        /// Window Top and Left are screen coordinates, so the find dialog opens at the top-left
        /// corner of the screen.
        /// </summary>
        private void TableFind_Up(object sender, MouseButtonEventArgs e)
        {
            try
            {
                FindInTable FIT = new FindInTable();
                FIT.TGrid = this;
                FIT.Owner = ParentWindow;
                FIT.Top = 0;
                FIT.Left = 0;
                FIT.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Find");
            }
        }

        private void Print_Grid(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DGridPrint P = new DGridPrint();
                P.GridToPrint = this;
                P.Owner = ParentWindow;
                P.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Print Grid");
            }
        }
        #endregion OnClick Events

        #region Button Events
        /// <summary>
        /// Navigation buttons act only while the grid is interactive, but always hand focus back to
        /// the grid so the keyboard keeps working after a click.
        /// </summary>
        private void Left_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsInteractive)
            {
                HandleKey(Key.Left);

            }
            this.Focus();
        }

        private void Right_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsInteractive)
            {
                HandleKey(Key.Right);
            }
            this.Focus();
        }

        /// <summary>
        /// Top, bottom and reset buttons do not check IsInteractive.
        /// </summary>
        private void Top_Click(object sender, RoutedEventArgs e)
        {
            Go_Top();
            this.Focus();
        }

        private void PageUp_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsInteractive)
            {
                HandleKey(Key.PageUp);
            }
            this.Focus();
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsInteractive)
            {
                HandleKey(Key.Up);
            }
            this.Focus();
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsInteractive)
            {
                HandleKey(Key.Down);
            }
            this.Focus();
        }

        private void PageDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsInteractive)
            {
                HandleKey(Key.PageDown);
            }
            this.Focus();
        }

        private void Bottom_Click(object sender, RoutedEventArgs e)
        {
            Go_Bottom();
            this.Focus();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
            this.Focus();
        }
        /// <summary>
        /// Add and delete buttons only call the host's AddListRow and ClearListRow delegates when
        /// set.
        /// </summary>
        private void Add_Row(object sender, RoutedEventArgs e)
        {
            if (AddListRow != null)
            {
                AddListRow(this);
            }
            this.Focus();
        }

        private void Delete_Row(object sender, RoutedEventArgs e)
        {
            if(ClearListRow != null)
            {
                ClearListRow(this);
            }
            this.Focus();
        }
        #endregion Button Events

        /// <summary>
        /// Builds a synthetic KeyDown with timestamp 0 and passes it only to WatchKeys, not to
        /// HandleKey or dynamic search, so just the host's ProcessKey sees it. Nothing happens
        /// without an active keyboard source.
        /// </summary>
        public void PushKey(Key key)
        {
            if (Keyboard.PrimaryDevice != null && Keyboard.PrimaryDevice.ActiveSource != null)
            {
                KeyEventArgs E = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, key)
                {
                    RoutedEvent = Keyboard.KeyDownEvent
                };
                WatchKeys(this, E);
            }
        }
    }
}
