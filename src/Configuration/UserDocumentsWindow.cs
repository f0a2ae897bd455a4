/*
 * Shows, for each document in Settings.Documents, how many transactions and what total amount fall
 * under each type: regular, draft, template, deleted and pending. Window_Loaded builds one
 * DocumentCount per document and sets up the grid over that list through StartGrid. It then starts
 * GetCountAsync, which runs the query from GetSql, writes the results into the matching
 * DocumentCount entries and refreshes the grid. The caller sets the filter fields before the
 * window loads. A positive Session counts transactions tied to that session. Otherwise the
 * From..To range applies, narrowed to one Operator when that is positive. The window can be closed
 * only after the count has finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{    
    public partial class UserDocuments : Window
    {        
        /// <summary>
        /// Zero or less means no operator filter; the value is used in the date-range query.
        /// </summary>
        public int Operator;
        /// <summary>
        /// A positive value switches GetSql to the session query and ignores the date range.
        /// </summary>
        public int Session;        
        /// <summary>
        /// Holds DocumentCount objects typed as object so the list can be handed to BrowseList;
        /// GetCountAsync writes into these same objects.
        /// </summary>
        public List<object> CountList;
        public DateTime From = DateTime.Now;
        public DateTime To = DateTime.Now;
        /// <summary>
        /// Set in the finally block of GetCountAsync; both close handlers check it, so the window
        /// cannot be closed while the query is pending.
        /// </summary>
        public bool Finished;

        public UserDocuments()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list must exist before StartGrid, because the grid's BrowseList wraps it.
                CountList = new List<object>();
                foreach (Document Document in Settings.Documents)
                {
                    CountList.Add(new DocumentCount { ID = Document.ID, Name = Document.Name });
                }
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Called outside the try, so counting starts even if building the grid failed. The
            // task is not awaited, so Window_Loaded returns while the query runs.
            GetCountAsync();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            if (Finished)
            {
                Close();
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (Finished)
            {
                Close();
            }
        }  

        public void PushFocus()
        {
            UserDocumentGrid.Focus();
        }

        /// <summary>
        /// Builds one name column followed by a count column and an amount column for each of the
        /// five types, in the order regular, draft, template, deleted, pending. Each FieldName
        /// binds to a DocumentCount property of the same name. Amount columns take their decimals
        /// and number format from Settings.Global. BrowseData must be set before Start is called.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Document";
            Column.FieldName = "Name";
            Column.FillGrid = true;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Regular";
            Column.ToolTip = "Number of Documents";
            Column.FieldName = "RegularCount";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceInteger = Utility.CoerceInteger;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "RegularAmount";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Draft";
            Column.ToolTip = "Number of Documents";
            Column.FieldName = "DraftCount";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceInteger = Utility.CoerceInteger;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "DraftAmount";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Template";
            Column.ToolTip = "Number of Documents";
            Column.FieldName = "TemplateCount";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceInteger = Utility.CoerceInteger;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "TemplateAmount";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Deleted";
            Column.ToolTip = "Number of Documents";
            Column.FieldName = "DeletedCount";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceInteger = Utility.CoerceInteger;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "DeletedAmount";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Pendig";
            Column.ToolTip = "Number of Documents";
            Column.FieldName = "PendingCount";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceInteger = Utility.CoerceInteger;
            UserDocumentGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, UserDocumentGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "PendingAmount";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            UserDocumentGrid.Columns.Add(Column);
            UserDocumentGrid.BrowseData = new BrowseList(UserDocumentGrid, CountList);
            UserDocumentGrid.Start();
        }

        public string GetSql()
        {
            string Sql = "";
            if (Session > 0)
            {
                Sql = "SELECT T.TYPE, T.DOCUMENT, COUNT(*) AS DCOUNT, SUM(T.AMOUNT) AS TOTAL FROM " +
                        "ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS " +
                        "WHERE I.CSESSION = @SESSION OR I.DSESSION = @SESSION " +
                        "GROUP BY T.TYPE, T.DOCUMENT;";
            }
            else
            {
                Sql = "SELECT T.TYPE, T.DOCUMENT, COUNT(*) AS DCOUNT, SUM(T.AMOUNT) AS TOTAL FROM " +
                        "ONEX.TRANS AS T WHERE T.DATE >= @FROM AND T.DATE <= @TO";
                if (Operator > 0)
                {
                    // Keeps only transactions for which ONEX.OPERATORDOCUMENT returns 'Y';
                    // GetCountAsync binds @OPERATOR under the same Operator > 0 test.
                    Sql = Sql + " AND ONEX.OPERATORDOCUMENT(ID, @OPERATOR) = 'Y'";
                }
                // The space keeps GROUP BY separate from the preceding word.
                Sql = Sql + ' ' + "GROUP BY T.TYPE, T.DOCUMENT;";
            }
            return Sql;
        }

        public async Task<bool> GetCountAsync()
        {            
            bool DoneCount = false;

            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(GetSql(), Connection);
                // No time limit, since the grouped count may scan many transactions.
                Command.CommandTimeout = 0;
                // Parameters follow the GetSql branches. @OPERATOR is added whenever Operator is
                // positive, and the session query simply does not reference it.
                if (Session == 0)
                {
                    Command.Parameters.AddWithValue("@FROM", From);
                    Command.Parameters.AddWithValue("@TO", To);
                }
                if (Session > 0)
                {
                    Command.Parameters.AddWithValue("@SESSION", Session);
                }
                if (Operator > 0)
                {
                    Command.Parameters.AddWithValue("@OPERATOR", Operator);
                }
                DataTable Data = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                foreach (DataRow Row in Data.Rows)
                {
                    // The casts expect a string type code, int ids and counts, and a decimal
                    // total. A NULL TOTAL cannot be cast to decimal, so it throws and ends in the
                    // catch block.
                    string DocType = (string)Row["TYPE"];
                    int DocID = (int)Row["DOCUMENT"];
                    int DocCount = (int)Row["DCOUNT"];
                    decimal DocTotal = (decimal)Row["TOTAL"];
                    // Each row is matched against the whole list by document ID; rows with no
                    // matching entry are ignored. Type codes map as R regular, F draft, T
                    // template, D deleted and P pending, and any other code is skipped. For
                    // example, the row ("F", 7, 3, 150.00) sets DraftCount 3 and DraftAmount
                    // 150.00 on the entry with ID 7.
                    foreach (DocumentCount DocTemp in CountList)
                    {
                        if (DocTemp.ID == DocID)
                        {
                            switch (DocType)
                            {
                                case "R":
                                    DocTemp.RegularCount = DocCount;
                                    DocTemp.RegularAmount = DocTotal;
                                    break;
                                case "F":
                                    DocTemp.DraftCount = DocCount;
                                    DocTemp.DraftAmount = DocTotal;
                                    break;
                                case "T":
                                    DocTemp.TemplateCount = DocCount;
                                    DocTemp.TemplateAmount = DocTotal;
                                    break;
                                case "D":
                                    DocTemp.DeletedCount = DocCount;
                                    DocTemp.DeletedAmount = DocTotal;
                                    break;
                                case "P":
                                    DocTemp.PendingCount = DocCount;
                                    DocTemp.PendingAmount = DocTotal;
                                    break;
                            }
                        }
                    }
                }
                DoneCount = true;
            }
            catch (Exception ex)
            {
                DoneCount = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                // Set even after a failure, so the user can still close the window.
                Finished = true;
            }

            // Reset redraws the grid from CountList. It runs after a failure too, showing whatever
            // was filled before the error.
            UserDocumentGrid.Reset();
            PushFocus();
            return DoneCount;
        }
    }
}
