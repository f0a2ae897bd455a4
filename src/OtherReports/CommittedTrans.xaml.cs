/*
 * Shows a browse of committed sales-order and online transactions read from a table in the ONEX
 * schema, and opens the source document of the chosen row. StartGrid runs when the window loads:
 * it defines the columns and hands them to an SQLBrowse over ONEX.TableName, so TableName has to
 * be set before the window is shown. View reads the hidden TRANS and DOCUMENT values of the
 * current row and passes them to DocumentView. Both ways of closing ask for confirmation first.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    public partial class CommittedTrans : Window
    {
        /// <summary>
        /// Table name without the ONEX prefix. It is read only once, in StartGrid during Loaded, so
        /// changing it after the window has loaded has no effect.
        /// </summary>
        public string TableName = "";

        public CommittedTrans()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure while defining the columns or opening the browse is shown with the
                // window title and does not escape the Loaded handler.
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title); 
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// The title-bar close and the Exit button both come here; answering No keeps the window
        /// open and returns keyboard focus to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            MessageBoxResult Result = AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (Result == MessageBoxResult.Yes)
                this.Close();
            else
                PushFocus();
        }

        public void PushFocus()
        {
            COMSTGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            COMSTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            COMSTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Source";
            Column.Footer = "";
            Column.FieldName = "SOURCE";
            // Computed column: TYPE 'S' shows as Sales Order and every other TYPE value shows as
            // Online.
            Column.Function = "CASE WHEN TYPE = 'S' THEN 'Sales Order' ELSE 'Online' END AS SOURCE";
            COMSTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Account";
            Column.Footer = "";
            Column.FieldName = "CUSTOMER";
            Column.FillGrid = true;
            COMSTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Salesman";
            Column.Footer = "";
            Column.FieldName = "SALESMAN";
            COMSTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal; 
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMSTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "S";
            Column.Footer = "";
            Column.FieldName = "SORTCOL";
            // Hidden but marked as the sort column, so rows are ordered by SORTCOL without it
            // being displayed.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            COMSTGrid.Columns.Add(Column);

            // TRANS and DOCUMENT stay hidden but present in each row, because View_Click reads
            // them to open the source document.
            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "TID";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMSTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "DID";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMSTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMSTGrid.Columns.Add(Column);

            // All columns must be added before the browse is created and Start is called; the
            // table name gets its ONEX schema prefix here.
            COMSTGrid.BrowseData = new SQLBrowse(COMSTGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            COMSTGrid.Start();
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid nothing is read, and focus still returns to the grid below.
            if(COMSTGrid.HasRows())
            {
                try
                {
                    int TID = 0;
                    int DID = 0;
                    DocumentClass DocClass = DocumentClass.Regular;
                    FieldValue Field = COMSTGrid.GetCurrentFieldValue("TRANS");
                    // A row without a TRANS or DOCUMENT value raises DataReadError, which the
                    // catch below shows to the user.
                    if (Field.Present) TID = (int)Field.Value; else throw new DorlenoException(ErrorStrings.DataReadError);
                    Field = COMSTGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Field.Present) DID = (int)Field.Value; else throw new DorlenoException(ErrorStrings.DataReadError);
                    // A zero in either ID means nothing is opened and no message is shown, e.g.
                    // TRANS 15 with DOCUMENT 0.
                    if (TID > 0 && DID > 0)
                    {
                        // The document definition is looked up by DID and shown as a Regular
                        // document for transaction TID, with this window passed along.
                        DocumentView.ViewDocument(Document.GetDocument(DID), DocClass, TID, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title); 
                }
            }
            PushFocus();
        }
    }
}
