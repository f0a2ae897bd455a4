/*
 * Dialog that edits one column's display condition: a comparison symbol, a value of the column's
 * type and a foreground and background brush. Initialize shows only the editor matching the
 * column's data type and pre-fills it from any existing condition. The colour rectangles are
 * painted through ColorSelector and copied into the condition's CellProperties when the user
 * confirms. Confirming writes into the column's condition, creating it if needed, and removing
 * sets it to null; both then close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Dorleno.Configuration;

namespace Dorleno
{
    /// <summary>
    /// Logique d'interaction pour DGridCellCondition.xaml
    /// </summary>
    public partial class DGridCellCondition : Window
    {
        private readonly DGridColumn Column;

        public DGridCellCondition(DGridColumn dGridColumn)
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            this.Column = dGridColumn;
            this.Initialize();
        }

        public void Initialize()
        {
            this.ColumnName.Text = Column.DisplayHeader;
            // The symbols come from a shared static list, so an existing condition's Symbol is the
            // same instance and can be selected by reference below.
            this.Symbols.ItemsSource = CompareSymbol.GetCompareSymbols(Column.DataType);
            this.Symbols.DisplayMemberPath="Text";
            // Defaults the date picker to now so a DateTime column opens with a date even without
            // a saved condition.
            this.DateBox.SelectedDate = DateTime.Now;
            switch (Column.DataType)
            {
                case DGridDataType.String :
                {
                    StringBox.Visibility = Visibility.Visible;
                    break;
                }
                case DGridDataType.Integer :
                {
                    NumberBox.Visibility = Visibility.Visible;
                    break;
                }
                case DGridDataType.Decimal :
                {
                    // Decimal columns reuse the numeric box with the column's number of decimals;
                    // integer columns leave the box's setting as it is.
                    NumberBox.Decimals = Column.Decimals;
                    NumberBox.Visibility = Visibility.Visible;
                    break;
                }
                case DGridDataType.DateTime :
                {
                    DateBox.Visibility = Visibility.Visible;
                    break;
                }
            }
            if (Column.Condition != null)
            {
                this.Symbols.SelectedItem = Column.Condition.Symbol;
                switch (Column.DataType)
                {
                    case DGridDataType.String :
                    {
                        this.StringBox.Text = Column.Condition.StringValue;
                        break;
                    }
                    case DGridDataType.Integer :
                    {
                        NumberBox.OriginalAmount = Column.Condition.IntegerValue;
                        break;
                    }
                    case DGridDataType.Decimal :
                    {
                        NumberBox.OriginalAmount = Column.Condition.DecimalValue;
                        break;
                    }
                    case DGridDataType.DateTime :
                    {
                        DateBox.SelectedDate = Column.Condition.DateTimeValue;
                        break;
                    }
                }
                // The rectangles hold the current brushes; they stay at their designer defaults
                // when no condition exists.
                this.FrontRect.Fill = Column.Condition.CellProperties.Foreground;
                this.BackRect.Fill = Column.Condition.CellProperties.Background;
            }
        }

        private void Rect_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SelectColor((Rectangle)sender);
            }
        }

        private void RectangleClick(object sender, MouseButtonEventArgs e)
        {
            SelectColor((Rectangle)sender);
        }

        public void SelectColor(Rectangle rectangle)
        {
            var colorSelect = new ColorSelector();
            colorSelect.ShowDialog();
            // A cancelled picker leaves the rectangle's previous brush in place.
            if (!colorSelect.IsCancelled)
            {   Color Couleur = new Color();
                // The picker's components are cast to byte, which keeps only the low 8 bits of
                // each.
                Couleur.A = (byte)colorSelect.A;
                Couleur.R = (byte)colorSelect.R;
                Couleur.G = (byte)colorSelect.G;
                Couleur.B = (byte)colorSelect.B;
                rectangle.Fill = new SolidColorBrush(Couleur);
            }
        }

        private void RemoveCondition(object sender, RoutedEventArgs e)
        {
            this.Column.Condition = null;
            this.Close();    
        }

        private void SetCondition(object sender, RoutedEventArgs e)
        {
            // Only string columns require a value; numeric and date editors always hold one.
            if (Column.DataType == DGridDataType.String && string.IsNullOrEmpty(this.StringBox.Text))
            {
                MessageBox.Show("No value to compare !", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (this.Symbols.SelectedItem == null)
            {
                MessageBox.Show("No comparison selected !", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (Column.Condition == null)
            {
                Column.Condition = new DGridCondition(Column);
            }
            Column.Condition.Symbol = (CompareSymbol)this.Symbols.SelectedItem;
            switch (Column.DataType)
            {
                case DGridDataType.String :
                {
                    Column.Condition.StringValue = this.StringBox.Text;
                    break;
                }
                case DGridDataType.Integer :
                {
                   // The numeric box's Amount goes through an int cast for integer columns.
                   Column.Condition.IntegerValue = (int)NumberBox.Amount;
                    break;
                }
                case DGridDataType.Decimal :
                {
                    Column.Condition.DecimalValue = NumberBox.Amount;
                    break;
                }
                case DGridDataType.DateTime :
                {
                    // An emptied date picker keeps the previously stored date instead of writing
                    // null.
                    Column.Condition.DateTimeValue = DateBox.SelectedDate ?? Column.Condition.DateTimeValue;
                    break;
                }
            }
            // Assigning through the properties also sets IsForeground and IsBackground, so both
            // brushes count as set once a condition is saved.
            Column.Condition.CellProperties.Foreground = FrontRect.Fill;
            Column.Condition.CellProperties.Background = BackRect.Fill;
            this.Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();                
        }


    }
}
