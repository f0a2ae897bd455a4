/*
 * Shows the TextFields list supplied by the owning window in a grid and lets the user add, edit or
 * delete fields. New and Edit open NewEditTextField on the same TextFields and PrintFields, and
 * when the dialog reports Done the grid moves to the field it returns; Delete removes the current
 * field through the grid. TextFields must be assigned before the window loads, since StartGrid
 * binds the grid to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
namespace Dorleno.Designers
{
    /// <summary>
    /// Interaction logic for TextFieldList.xaml
    /// </summary>
    public partial class TextFieldList : Window
    {
        /// <summary>
        /// The caller's own list instance, assigned by reference, so the owning form sees what is
        /// added or removed here.
        /// </summary>
        public List<object> TextFields;

        /// <summary>
        /// Passed unchanged to NewEditTextField.
        /// </summary>
        public List<PrintField> PrintFields;

        public TextFieldList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartGrid();
        }

        private void PushFocus()
        {
            this.FieldListGrid.Focus();
        }

        /// <summary>
        /// Mouse-button handler that closes the window just as the Close button does.
        /// </summary>
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds seven columns bound by FieldName to Number, Name, FieldWidth, DisplayDecimals,
        /// PrintCode, DisplayAlignment and PropertyName of each TextField, then binds TextFields
        /// and starts the grid.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, FieldListGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "#";
            Column.ToolTip = "Field Number";
            Column.FieldName = "Number";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            FieldListGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, FieldListGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Field";
            Column.Footer = "";
            Column.FieldName = "Name";
            Column.FillGrid = true;
            FieldListGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, FieldListGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Width";
            Column.Footer = "";
            Column.ToolTip = "Field Width";
            Column.FieldName = "FieldWidth";
            Column.CoerceInteger = Utility.CoerceInteger;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            FieldListGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, FieldListGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Dec";
            Column.Footer = "";
            Column.ToolTip = "Decimals";
            Column.FieldName = "DisplayDecimals";
            Column.CoerceInteger = Utility.CoerceInteger;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            FieldListGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, FieldListGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "P";
            Column.ToolTip = "Print Control Code";
            Column.FieldName = "PrintCode";
            // PrintCode shows checked only for the string Y; any other value, including null,
            // shows unchecked.
            Column.GetBool = delegate (string g)
            {
                if (g == "Y")
                {
                    return true;
                }
                return false;
            };
            // Mouse clicks do not toggle the box.
            Column.AllowMouseClick = false;
            Column.VerticalContentAlignment = VerticalAlignment.Center;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            FieldListGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, FieldListGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Alignment";
            Column.Footer = "";
            Column.FieldName = "DisplayAlignment";
            FieldListGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, FieldListGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Property Name";
            Column.Footer = "";
            Column.FieldName = "PropertyName";
            FieldListGrid.Columns.Add(Column);

            FieldListGrid.BrowseData = new BrowseList(FieldListGrid, TextFields);
            
            FieldListGrid.Start();
        }

        /// <summary>
        /// No TextField is set before showing, unlike Edit; after Done the grid moves to
        /// Window.TextField.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NewEditTextField Window = new NewEditTextField();
                Window.TextFields = TextFields;
                Window.PrintFields = PrintFields;
                Window.Owner = this;
                Window.ShowDialog();
                if (Window.Done == true)
                {
                    FieldListGrid.RepositionObjectRow(Window.TextField);
                }
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, this.Title);
            }
           PushFocus();
        }

        /// <summary>
        /// Opens the dialog on the current field; it needs a row, so nothing opens on an empty
        /// grid.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (FieldListGrid.HasRows() == true)
            {
                try
                {
                    NewEditTextField Window = new NewEditTextField();
                    Window.TextField = (TextField)FieldListGrid.GetCurrentDataObject();
                    Window.TextFields = TextFields;
                    Window.PrintFields = PrintFields;
                    Window.Owner = this;
                    Window.ShowDialog();
                    if (Window.Done == true)
                    {
                        FieldListGrid.RepositionObjectRow(Window.TextField);
                    }
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Removes the current field through RepositionDeleteObject; on an empty grid nothing is
        /// removed.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (FieldListGrid.HasRows())
            {
                try
                {
                    TextField Row = (TextField)FieldListGrid.GetCurrentDataObject();
                    FieldListGrid.RepositionDeleteObject(Row);
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, this.Title);
                }
            }
            PushFocus();
        }
    }
}
