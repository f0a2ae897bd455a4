/*
 * Shows the rows of a report table, named by TableName, in a read-only grid of date, number,
 * source, account, salesman and quantity, and opens the document behind the selected row. The grid
 * is built and started from Window_Loaded, so TableName has to be assigned before the window
 * loads. The hidden TRANS and DOCUMENT columns carry the keys that View_Click reads to open the
 * document. Both close paths ask for confirmation, and focus returns to the grid after each
 * action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using Dorleno;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for CommittedTrans.xaml
    /// </summary>
    public partial class CommittedTrans : System.Windows.Window
    {
        /// <summary>
        /// Must be set by the caller before the window is shown, because StartGrid reads it when
        /// Loaded fires and prefixes it with the ONEX schema.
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
                // Any error while building columns or starting the browse is shown with the window
                // title and is not rethrown from the Loaded handler.
                StartGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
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
        /// asks confirmation before closing
        /// </summary>
        public void ConfirmClosing()
        {
            // On No the window stays open and focus goes back to the grid, so keyboard work can
            // continue.
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                Close();
            else
                PushFocus();
        }

        /// <summary>
        /// Give over the focus to grid
        /// </summary>
        public void PushFocus()
        {
            COMSTGrid.Focus();
        }

        /// <summary>
        /// Start the Grid control
        /// </summary>
        public void StartGrid()
        {
            // One DGridColumn object is built, configured and added for each column in turn, so
            // the order of these blocks is the order of the columns. Each FieldName must name a
            // column of the ONEX report table.
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Date";
            Col.Footer = "";
            Col.FieldName = "DATE";
            Col.FormatString = Settings.Global.DateFormatString;
            COMSTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Number";
            Col.Footer = "";
            Col.FieldName = "NUMBER";
            COMSTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Source";
            Col.Footer = "";
            Col.FieldName = "SOURCE";
            // SOURCE is given as a SQL CASE expression. TYPE 'S' shows as Sales Order, and every
            // other TYPE value, NULL included because it falls to ELSE, shows as Online.
            Col.Function = "CASE WHEN TYPE = 'S' THEN 'Sales Order' ELSE 'Online' END AS SOURCE";
            COMSTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Account";
            Col.Footer = "";
            Col.FieldName = "CUSTOMER";
            // Only the Account column has FillGrid set.
            Col.FillGrid = true;
            COMSTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Salesman";
            Col.Footer = "";
            Col.FieldName = "SALESMAN";
            COMSTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Quantity";
            Col.Footer = "";
            Col.FieldName = "QUANTITY";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMSTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "S";
            Col.Footer = "";
            // This hidden column is the one marked as the sort column.
            Col.FieldName = "SORTCOL";
            Col.IsSortColumn = true;
            Col.Hidden = true;
            COMSTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "TID";
            Col.Footer = "";
            // Hidden; View_Click reads it as the transaction key.
            Col.FieldName = "TRANS";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMSTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "DID";
            Col.Footer = "";
            Col.FieldName = "DOCUMENT";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMSTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMSTGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // The hidden ID column is the only one marked as the primary key.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMSTGrid.Columns.Add(Col);

            // The browse source is attached and started only after all columns are added, reading
            // ONEX.TableName over the configured database connection.
            COMSTGrid.BrowseData = new SQLBrowse(COMSTGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            COMSTGrid.Start();
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid nothing is read, but focus is still returned below.
            if (COMSTGrid.HasRows())
            {
                try
                {
                    // Retrieves the selected Cell Data as a Field Value
                    int TransactionID = 0;
                    int DocumentID = 0;
                    // The document is always opened with the Regular class.
                    DocumentClass Class = DocumentClass.Regular;

                    // A key missing from the current row raises DataReadError, which the catch
                    // below shows to the user.
                    FieldValue F = COMSTGrid.GetCurrentFieldValue("TRANS");
                    if (F.Present)
                        TransactionID = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = COMSTGrid.GetCurrentFieldValue("DOCUMENT");
                    if (F.Present)
                        DocumentID = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // The document opens only when both keys are positive; a zero key skips the
                    // view without any message.
                    if ((TransactionID > 0) && (DocumentID > 0))
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), Class, TransactionID, this, true);
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            PushFocus();
        }
    }
}
