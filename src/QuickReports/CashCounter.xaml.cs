/*
 * Shows the receipts (TYPE 'R') for the current location, the selected till and one chosen day in
 * a grid that reads ONEX.TRANS through a SQL browse, narrowed further by the document selector
 * (TType) and the payment selector (PType). Window_Loaded reads the till, opens the connection and
 * calls StartGrid, which builds the columns and sets the first WHERE clause from GetFilter. After
 * loading, any change of selector, date or till, the F5 key and the Refresh button all go through
 * Refresh, which rebuilds the clause and resets the grid. Open, Edit and View first call GetTrans,
 * which fills the shared TransId, Document and DocumentClass fields from the current row. After an
 * edit, RepositionGrid either jumps to the saved row or reloads the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for CashCounter
    /// </summary>
    public partial class CashCounter : Window
    {
        /// <summary>
        /// Key under which the WHERE clause is passed to the browse in StartGrid and later given to
        /// the grid again by SetFilters.
        /// </summary>
        public string FilterName = "FILTER";
        /// <summary>
        /// Set by GetDateSort to the database's sort key for the chosen day; ToDate gets the same
        /// value, so the date range covers exactly one day.
        /// </summary>
        public string FromDate;
        public string ToDate;
        /// <summary>
        /// Opened in Window_Loaded before StartGrid, because GetFilter (through GetDateSort) and
        /// RepositionGrid query it directly.
        /// </summary>
        private SqlConnection Connection;
        /// <summary>
        /// Filled by GetTrans from the current row; 0 means no usable row, and the button handlers
        /// check this before acting.
        /// </summary>
        private int TransId;
        private Document Document;
        private DocumentClass DocumentClass;
        /// <summary>
        /// Set only after the load attempt, so selection and date events raised while the window is
        /// still being built do not query a grid that has no columns yet.
        /// </summary>
        private bool Started;

        public CashCounter()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Editing is allowed only when documents are editable for the user and the
                // NoOpenDocuments setting is also true.
                bool Valid = AccessControl.IsDocumentEditable();

                if (Valid)
                    Valid = Settings.Global.NoOpenDocuments;

                EditButton.IsEnabled = Valid;

                // The till must be read before StartGrid, since GetFilter adds a TILL condition
                // only when Till.ID is greater than 0.
                Till.ID = Settings.Till;
                Till.ReadData();

                Connection = ConnectionString.GetConnection();

                StartGrid();
            }

            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, Title);
            }

            // Set outside the try, so Refresh is enabled even if loading failed, and later
            // refreshes show their own errors.
            Started = true;
            PushFocus();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            CounterGrid.Focus();
        }

        /// <summary>
        /// Column order matches the index comments; the hidden ID, DOCUMENT and TYPE columns are
        /// read back by field name in GetTrans and must stay, and columns with a Function get their
        /// value from that SQL expression instead of a stored field.
        /// </summary>
        public void StartGrid()
        {
            // Date (0)
            DGridColumn Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString,
            };
            CounterGrid.Columns.Add(Column);

            // Number (1)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER",
            };
            CounterGrid.Columns.Add(Column);

            // Particulars (2)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "PART",
                Function = "ONEX.GETTRANSACCOUNT (ACCOUNT, MIXED) AS PART",
                FillGrid = true,
            };
            CounterGrid.Columns.Add(Column);

            // Amount (3)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CounterGrid.Columns.Add(Column);

            // Paid (4)
            Column = new(DGridColumnType.CheckBox, CounterGrid)
            {
                DataType = DGridDataType.String,
                Header = "P",
                Footer = "",
                ToolTip = "Paid",
                FieldName = "PAID",
                Function = "IIF(RECEIVED > 0,'Y','N') AS PAID",
                GetBool = static b => b == "Y" ? true : false,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            CounterGrid.Columns.Add(Column);

            // Received (5)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Received",
                Footer = "",
                FieldName = "RECEIVED",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CounterGrid.Columns.Add(Column);

            // Overs/Shorts (6)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Balance",
                Footer = "",
                FieldName = "RETAMT",
                Function = "(RECEIVED - AMOUNT) AS RETAMT",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CounterGrid.Columns.Add(Column);

            // Sorting (7)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "TRANSORT",
                IsSortColumn = true,
                Hidden = true,
            };
            CounterGrid.Columns.Add(Column);

            // SUBDOCUMENT (8)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "SD",
                Footer = "",
                FieldName = "SUBDOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CounterGrid.Columns.Add(Column);

            // Account (9)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "AC",
                Footer = "",
                FieldName = "ACCOUNT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CounterGrid.Columns.Add(Column);

            // ID (10)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CounterGrid.Columns.Add(Column);

            // LID (11)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "LID",
                Footer = "",
                FieldName = "LID",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CounterGrid.Columns.Add(Column);

            // DOCUMENT (12)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "DOC",
                Footer = "",
                FieldName = "DOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CounterGrid.Columns.Add(Column);

            // Document Class (13)
            Column = new(DGridColumnType.TextBox, CounterGrid)
            {
                DataType = DGridDataType.String,
                Header = "C",
                ToolTip = "Document Class",
                Footer = "",
                FieldName = "TYPE",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            CounterGrid.Columns.Add(Column);

            // Building the filter here already runs the date query, so Connection must be open by
            // this point.
            var Filter = GetFilter();
            Dictionary<string, string> Filters = new() { { FilterName, Filter } };

            CounterGrid.ProcessKey = ProcessKey;
            CounterGrid.BrowseData = new SQLBrowse(CounterGrid, ConnectionString.Database,
                "ONEX.TRANS", Connection, Filters);
            CounterGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter, which does nothing else, and for F5, which refreshes; every
        /// other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Result = false;

            switch (Key)
            {
                case Key.Enter:
                    Result = true;
                    break;

                case Key.F5:
                    Refresh();
                    Result = true;
                    break;
            }

            return Result;
        }

        private void Refresh()
        {
            if (Started)
            {
                try
                {
                    // The grid is reset only when SetFilters accepted a non-empty clause.
                    if (SetFilters())
                        CounterGrid.Reset();
                }
                catch (Exception Error)
                {
                    ExceptionMessage.ShowError(Error, Title);
                }

                PushFocus();
            }
        }

        public bool SetFilters()
        {
            string Filter = GetFilter();

            if (!string.IsNullOrEmpty(Filter))
            {
                CounterGrid.AddWhere(FilterName, Filter);
                return true;
            }

            return false;
        }

        public string GetFilter()
        {
            // Example: TType index 0, location 3 and till 5 give "TYPE = 'R' AND LOCATION = 3 AND
            // DOCUMENT = 7 AND TILL = 5"; any other TType index selects DOCUMENT = 9, and a till
            // of 0 or less drops the TILL part.
            string Filter = $"TYPE = 'R' AND LOCATION = {Settings.Location}" +
                $" AND DOCUMENT = {(TType.SelectedIndex == 0 ? 7 : 9)}" +
                $"{(Till.ID > 0 ? " AND TILL = " + Till.ID.ToString() : "")}";

            // PType index 0 adds nothing, index 1 keeps rows with RECEIVED > 0, and any higher
            // index keeps rows with RECEIVED = 0.
            if (PType.SelectedIndex > 0)
                Filter += $" AND RECEIVED {(PType.SelectedIndex == 1 ? "> 0" : "= 0")}";

            // When the date lookup fails, the date condition is left out, so the clause no longer
            // limits the rows to one day.
            if (GetDateSort())
                Filter += $" AND DATESORT >= '{FromDate}' AND DATESORT <= '{ToDate}'";

            return Filter;
        }

        /// <summary>
        /// Asks the database function for the sort key of the date picked in Today and stores it in
        /// both FromDate and ToDate; on any error it shows the message and returns false.
        /// </summary>
        public bool GetDateSort()
        {
            bool Result = false;

            try
            {
                SqlCommand Add = new("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                Add.Parameters.AddWithValue("@DATE", Today.Date);

                FromDate = (string)Add.ExecuteScalar();

                ToDate = FromDate;
                Result = true;
            }
            catch (Exception Error)
            {
                Result = false;
                ExceptionMessage.ShowError(Error, Title);
            }

            return Result;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void Till_Selected(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void Today_DateChanged(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void TType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Refresh();
        }

        private void PType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Clears TransId and Document first, then reads ID, DOCUMENT and TYPE from the current
        /// row, throwing a read error if any of them is missing. Unless IsView is set, a locked
        /// transaction also throws. Any error is shown and TransId is set back to 0, so the calling
        /// handler does nothing.
        /// </summary>
        public void GetTrans(bool IsView = false)
        {
            TransId = 0;
            Document = null;

            if (CounterGrid.HasRows())
            {
                try
                {
                    FieldValue Data = CounterGrid.GetCurrentFieldValue("ID");

                    if (Data.Present)
                        TransId = (int)Data.Value;

                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Data = CounterGrid.GetCurrentFieldValue("DOCUMENT");

                    if (Data.Present)
                        Document = Dorleno.Document.GetDocument((int)Data.Value);

                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Data = CounterGrid.GetCurrentFieldValue("TYPE");

                    if (Data.Present)
                        DocumentClass = Dorleno.Document.GetDocumentClass((string)Data.Value);

                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // The lock check is skipped for view-only access, so locked transactions can
                    // still be viewed.
                    if (!IsView && DocumentUtility.IsLocked(TransId, false))
                        throw new DorlenoException(ExceptionMessage.ReEnterString);
                }

                catch (Exception Error)
                {
                    TransId = 0;
                    Document = null;
                    ExceptionMessage.ShowError(Error, "Transaction");
                }
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            GetTrans();

            if (TransId > 0)
            {
                try
                {
                    // Opens the payment dialog modally for the selected transaction; after it
                    // closes, the grid is refreshed around the current position.
                    BillPayment DocumentWindow = new() { TID = TransId, Owner = this };
                    DocumentWindow.ShowDialog();

                    if (DocumentWindow.Paid)
                        CounterGrid.RepositionRefresh();

                    else
                        CounterGrid.RepositionRefresh();
                }

                catch (Exception Error)
                {
                    ExceptionMessage.ShowError(Error, Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Needs Document set by a successful GetTrans. It checks two things in turn: permission
        /// for the document type (its DocumentType cast to a token), then the requested
        /// create/read/update/delete token. It tells the user when access is denied.
        /// </summary>
        public bool GetPermission(AccessToken Token)
        {
            bool Valid = AccessControl.HasPermission(AccessEntity.Document,
                (AccessToken)Document.DocumentType);

            if (Valid)
                Valid = AccessControl.HasPermission(AccessEntity.DocumentCRUD, Token);

            if (!Valid)
                MessageBox.Show("Access Denied !", "Transaction", MessageBoxButton.OK,
                    MessageBoxImage.Information);

            return Valid;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            GetTrans();

            // Short-circuiting makes sure the permission check, which reads Document, runs only
            // after a row was read.
            if (TransId > 0 && GetPermission(AccessToken.Edit))
            {
                try
                {
                    // A positive return is taken as the ID of the saved transaction and is used to
                    // move the grid to it.
                    int ReturnID = DocumentView.ViewDocument(this.Document, this.DocumentClass,
                        TransId, this);

                    if (ReturnID > 0)
                        RepositionGrid(ReturnID);
                }

                catch (Exception Error)
                {
                    ExceptionMessage.ShowError(Error, Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Reads the type, date and received amount of the saved transaction and decides whether it
        /// still fits the current selection. Reset starts as true and becomes false only for a type
        /// 'R' row dated on the selected day whose paid state matches PType. Then the grid moves to
        /// that ID; otherwise the grid reloads. Example: with PType 1 and RECEIVED 0, Reset stays
        /// true and the grid reloads; with RECEIVED 50 the grid goes to the row.
        /// </summary>
        public void RepositionGrid(int ReturnID)
        {
            DateTime EntryDate = DateTime.Now;
            string DocType = "";
            decimal Paid = 0;
            bool Reset = true;
            bool Valid = false;

            try
            {
                SqlCommand GetData = new("SELECT TYPE, DATE, RECEIVED FROM " +
                    "ONEX.TRANS WHERE ID = @ID;", Connection);
                GetData.Parameters.AddWithValue("@ID", ReturnID);
                SqlDataAdapter Added = new(GetData);
                DataSet Data = new();

                Added.Fill(Data, "T");

                DataTable Table = Data.Tables["T"];

                // Anything other than exactly one row leaves Valid false, which leads to a full
                // reset.
                if (Table.Rows.Count == 1)
                {
                    DataRow Row = Table.Rows[0];

                    EntryDate = (DateTime)Row["DATE"];
                    DocType = (string)Row["TYPE"];
                    Paid = (decimal)Row["RECEIVED"];

                    Valid = true;
                }
            }

            catch (Exception Error)
            {
                Valid = false;
                ExceptionMessage.ShowError(Error, Title);
            }

            if (Valid && DocType == "R")
            {
                if (EntryDate == Today.Date.Value)
                {
                    if (PType.SelectedIndex > 0)
                    {
                        // With "paid" selected, the row stays visible only if Paid > 0; with
                        // "unpaid" selected, a positive Paid means it has left the list.
                        if (PType.SelectedIndex == 1)
                            Reset = !(Paid > 0);

                        else
                            Reset = Paid > 0 ? true : false;
                    }

                    else
                        Reset = false;
                }
            }

            if (Reset)
                CounterGrid.Reset();

            else
                CounterGrid.RepositionNew(ReturnID.ToString());
        }

        /// <summary>
        /// View-only access: GetTrans(true) skips the lock check, no permission is checked, and any
        /// ID the viewer returns is ignored.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            GetTrans(true);

            if (TransId > 0)
            {
                try
                {
                    DocumentView.ViewDocument(this.Document, this.DocumentClass,
                        TransId, this, true);
                }

                catch (Exception Error)
                {
                    ExceptionMessage.ShowError(Error, Title);
                }
            }

            PushFocus();
        }
    }
}
