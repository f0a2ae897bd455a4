/*
 * Supports a DGrid with two helpers: a dialog that edits the grid's find parameters for one
 * column, and an exporter that copies grid rows into a typed DataTable. The dialog shows the
 * editor for the column's data type and preloads it from the grid's FindParam; on Set it stores
 * the value, rebuilds FindString and calls SQLFind. ReadData builds Table from ActiveColumns,
 * fills it from whichever source BrowseData holds, then appends an optional footer row. An SQL
 * source is first read in full into SQLTable, laid out by Grid.Columns, then copied into Table by
 * field name, and each cell write passes through the column's optional coerce callback.
 */
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno
{
    /// <summary>
    /// DGrid SearchSet Class
    /// </summary>
    public partial class DGridFindSet : Window
    {
        /// <summary>
        /// Column whose find value is edited; its Grid owns the FindParam, FindString and
        /// EnableFind state that this window changes.
        /// </summary>
        private DGridColumn Column;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dGridColumn">Column object</param>
        public DGridFindSet(DGridColumn dGridColumn)
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);//字体
            Column = dGridColumn;
            // Initialize reads Column, so the field must be assigned before this call.
            Initialize();
        }

        /// <summary>
        /// Inialize
        /// </summary>
        public void Initialize()
        {
            ColumnName.Text = Column.DisplayHeader;
            // Today's date is the default, and a saved DateTimeValue below replaces it when one
            // exists.
            DateBox.SelectedDate = DateTime.Now;
            // Width is cleared before the type switch, so only a String column gets the fixed
            // width of 200.
            StringBox.ClearValue(WidthProperty);
            switch (Column.DataType)
            {
                case DGridDataType.String:
                    StringBox.Visibility = Visibility.Visible;
                    StringBox.Width = 200D;
                    break;
                case DGridDataType.Integer:
                    NumberBox.Visibility = Visibility.Visible;
                    break;
                case DGridDataType.Decimal:
                    NumberBox.Decimals = 3;
                    NumberBox.Visibility = Visibility.Visible;
                    break;
                case DGridDataType.DateTime:
                    DateBox.Visibility = Visibility.Visible;
                    break;
            }
            // Saved values load only when the grid already has a FindParam, and only the field for
            // this column's type is read. An Integer column therefore shows the last IntegerValue
            // even if that search ran on another column.
            if (Column.Grid.FindParam != null)
                switch (Column.DataType)
                {
                    case DGridDataType.String:
                        StringBox.Text = Column.Grid.FindParam.StringValue;
                        break;
                    case DGridDataType.Integer:
                        NumberBox.OriginalAmount = Column.Grid.FindParam.IntegerValue;
                        break;
                    case DGridDataType.Decimal:
                        NumberBox.OriginalAmount = Column.Grid.FindParam.DecimalValue;
                        break;
                    case DGridDataType.DateTime:
                        DateBox.SelectedDate = Column.Grid.FindParam.DateTimeValue;
                        break;
                    default:
                        break;
                }
            StringBox.Focus();
        }

        /// <summary>
        /// Click cancel event handler
        /// </summary>
        /// <param name="sender">Raising the event</param>
        /// <param name="e">Event parameters</param>
        private void Cancel(object sender, RoutedEventArgs e)
        {
            // Cancelling turns searching off on the grid but leaves FindParam and FindString as
            // they were.
            Column.Grid.EnableFind = false;
            Close();
        }

        /// <summary>
        /// Click set event handler
        /// </summary>
        /// <param name="sender">Raising the event</param>
        /// <param name="e">Event parameters</param>
        private void Set(object sender, RoutedEventArgs e)
        {
            // Only String and DateTime inputs are checked for emptiness; Integer and Decimal take
            // whatever the number box holds.
            if (Column.DataType == DGridDataType.String)
            {
                if (string.IsNullOrEmpty(StringBox.Text))
                {
                    MessageBox.Show("No value to find !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // When the text fails this check, the method returns, the window stays open and
                // the grid is left unchanged.
                if (!Utility.IsValidSQLText(StringBox.Text)) return;
            }
            if (Column.DataType == DGridDataType.DateTime && DateBox.SelectedDate == null)
            {
                MessageBox.Show("No value to find !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // An existing FindParam is reused and pointed at this column, so values stored for
            // other data types by earlier searches remain in it.
            if (Column.Grid.FindParam == null)
                Column.Grid.FindParam = new DGridFind(Column);
            else
                Column.Grid.FindParam.Column = Column;
            switch (Column.DataType)
            {
                case DGridDataType.String:
                    Column.Grid.FindParam.StringValue = StringBox.Text;
                    break;
                case DGridDataType.Integer:
                    Column.Grid.FindParam.IntegerValue = (int)NumberBox.Amount;
                    break;
                case DGridDataType.Decimal:
                    Column.Grid.FindParam.DecimalValue = NumberBox.Amount;
                    break;
                case DGridDataType.DateTime:
                    // This cast never meets null, because an empty date was rejected above.
                    Column.Grid.FindParam.DateTimeValue = (DateTime)DateBox.SelectedDate;
                    break;
                default:
                    break;
            }
            // FindString is rebuilt from the value just stored, EnableFind is set before SQLFind
            // is called, and the window closes only after that call returns.
            Column.Grid.FindString = Column.Grid.FindParam.GetFindString();
            Column.Grid.EnableFind = true;
            Column.Grid.SQLFind();
            this.Close();
            
        }
    }

    /// <summary>
    /// Export to Excel Class
    /// </summary>
    public class DGridExport
    {
        /// <summary>
        /// String of title
        /// </summary>
        public string Title;

        /// <summary>
        /// Grid object
        /// </summary>
        public DGrid Grid;

        /// <summary>
        /// DataTable
        /// </summary>
        public System.Data.DataTable Table;
        /// <summary>
        /// Holds every row of an SQL source, with one column per Grid.Columns entry;
        /// GetSQLRowsAsync fills it and FillFromTable then copies the active columns into Table.
        /// </summary>
        public System.Data.DataTable SQLTable; // SQL里的表

        /// <summary>
        /// List of Headers
        /// </summary>
        public List<string> Headers;

        /// <summary>
        /// Data type
        /// </summary>
        public List<DGridDataType> DataTypes;

        /// <summary>
        /// If footer
        /// </summary>
        public bool IsFooter;

        /// <summary>
        /// If valid
        /// </summary>
        public bool Valid = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="grid">Grid object</param>
        /// <param name="title">Title string</param>
        public DGridExport(DGrid grid, string title)
        {
            Grid = grid;
            Title = title;
        }

        /// <summary>
        /// Read DGrid to Excel
        /// </summary>
        /// <returns>Return Task</returns>
        public async Task<bool> ReadData()
        {
            // Valid is reset so that a failure in an earlier export does not carry over;
            // GetSQLRowsAsync and the catch below set it to false.
            Valid = true;
            try
            {
                // Table is recreated on each call, so repeated exports never append to rows from
                // an earlier run.
                CreateTable();
                // Table
                if (Grid.BrowseData is BrowseList)
                    FillFromList(((BrowseList)Grid.BrowseData).List);
                else if (Grid.BrowseData is SQLBrowse)
                {
                    // SQL data is read into SQLTable first; if that read failed, the copy is
                    // skipped, but the footer is still added to the empty table.
                    await GetSQLRowsAsync();
                    if (Valid)
                        FillFromTable(SQLTable);
                }
                else if (Grid.BrowseData is BrowseTable)
                    FillFromTable(((BrowseTable)Grid.BrowseData).Table);
                // The footer is added for every source, including one that matches none of the
                // three types above, which leaves Table with no data rows.
                AddFooter();
            }
            catch (Exception e)
            {
                // Any exception from building or filling the table ends the export and is shown to
                // the user. Examples are a cast that does not match a column's data type, or a
                // field name missing from the source.
                Valid = false;
                ExceptionMessage.ShowError(e, Title);
            }
            return Valid;
        }

        /// <summary>
        /// Create new DataTable
        /// </summary>
        public void CreateTable()
        {
            // Headers and DataTypes are rebuilt in step with Table's columns, so index i in each
            // list describes Table column i.
            Table = new System.Data.DataTable();
            Headers = new List<string>();
            DataTypes = new List<DGridDataType>();
            for (int index = 0; index < Grid.ActiveColumns.Count; index++)
            {
                DGridColumn column = Grid.ActiveColumns[index];//DGridColumn
                // Columns are named by FieldName, which is how FillFromTable and the Save methods
                // address cells later; two active columns with the same FieldName would make
                // Columns.Add throw.
                System.Data.DataColumn dataColumn = new System.Data.DataColumn(column.FieldName);
                switch (column.DataType)
                {
                    case DGridDataType.String:
                        dataColumn.DataType = typeof(string);
                        break;
                    case DGridDataType.DateTime:
                        dataColumn.DataType = typeof(DateTime);
                        break;
                    case DGridDataType.Integer:
                        dataColumn.DataType = typeof(int);
                        break;
                    case DGridDataType.Decimal:
                        dataColumn.DataType = typeof(decimal);
                        break;
                    // An unlisted data type leaves the DataColumn at its default type, string.
                    default:
                        break;
                }
                Table.Columns.Add(dataColumn);
                // Spaces in the header become hyphens, so "Unit Price" becomes "Unit-Price".
                Headers.Add(column.Header.Replace(' ', '-'));
                DataTypes.Add(column.DataType);
            }
        }

        /// <summary>
        /// Save String data
        /// </summary>
        /// <param name="R">DataRow object</param>
        /// <param name="C">Column object</param>
        /// <param name="StringData">String data</param>
        public void SaveString(DataRow R, DGridColumn C, string StringData)
        {
            // CoerceString, when set, can rewrite the text before it is stored; it also applies to
            // footer text.
            if (C.CoerceString != null)
            {
                StringData = C.CoerceString(StringData);
            }
            R[C.FieldName] = StringData;
        }

        /// <summary>
        /// Save Integer data
        /// </summary>
        /// <param name="R">DataRow object</param>
        /// <param name="C">Column object</param>
        /// <param name="IntegerData">Integer data</param>
        public void SaveInteger(DataRow R, DGridColumn C, int IntegerData)
        {
            // Field starts false. A CoerceInteger callback can change the value through ref, or
            // set Field to true, which skips the write and leaves the cell as DBNull.
            bool Field = false;
            if (C.CoerceInteger != null)
                C.CoerceInteger(ref IntegerData, ref Field);
            if (!Field)
                R[C.FieldName] = IntegerData;
        }

        /// <summary>
        /// Save Decimal data
        /// </summary>
        /// <param name="R">DataRow object</param>
        /// <param name="C">Column object</param>
        /// <param name="DecimalData">Decimal data</param>
        public void SaveDecimal(DataRow R, DGridColumn C, decimal DecimalData)
        {
            // Same rule as SaveInteger: CoerceDecimal may adjust the value, or set Field to skip
            // the cell.
            bool Field = false;
            if (C.CoerceDecimal != null)
                C.CoerceDecimal(ref DecimalData, ref Field);
            if (!Field)
                R[C.FieldName] = DecimalData;
        }

        /// <summary>
        /// Save DateTime data
        /// </summary>
        /// <param name="R">DataRow object</param>
        /// <param name="C">Column object</param>
        /// <param name="DateTimeData">DateTime data</param>
        public void SaveDateTime(DataRow R, DGridColumn C, DateTime DateTimeData)
        {
            // Same rule for DateTime values through CoerceDateTime.
            bool Field = false;
            if (C.CoerceDateTime != null)
                C.CoerceDateTime(ref DateTimeData, ref Field);
            if (!Field)
                R[C.FieldName] = DateTimeData;
        }

        /// <summary>
        /// Fill the Table from Table
        /// </summary>
        /// <param name="t">table</param>
        public void FillFromTable(System.Data.DataTable t)
        {
            // Rows are copied in source order, and each source row adds one row, even when all of
            // its cells are null.
            for (int row = 0; row < t.Rows.Count; row++)
            {
                System.Data.DataRow R = Table.NewRow();
                for (int index = 0; index < Grid.ActiveColumns.Count; index++)
                    switch (Grid.ActiveColumns[index].DataType)
                    {
                        case DGridDataType.String:
                            // Cells are looked up by FieldName, so the source table must contain
                            // every active column's name. DBNull cells are skipped and stay empty.
                            // Other values are unboxed by direct cast, so their runtime type must
                            // match the declared data type exactly; for example, a long in an
                            // Integer column throws.
                            if (t.Rows[row][Grid.ActiveColumns[index].FieldName] != DBNull.Value)
                                SaveString(R, Grid.ActiveColumns[index], (string)t.Rows[row][Grid.ActiveColumns[index].FieldName]);
                            break;
                        case DGridDataType.Integer:
                            if (t.Rows[row][Grid.ActiveColumns[index].FieldName] != DBNull.Value)
                                SaveInteger(R, Grid.ActiveColumns[index], (int)t.Rows[row][Grid.ActiveColumns[index].FieldName]);
                            break;
                        case DGridDataType.Decimal:
                            if (t.Rows[row][Grid.ActiveColumns[index].FieldName] != DBNull.Value)
                                SaveDecimal(R, Grid.ActiveColumns[index], (decimal)t.Rows[row][Grid.ActiveColumns[index].FieldName]);
                            break;
                        case DGridDataType.DateTime:
                            if (t.Rows[row][Grid.ActiveColumns[index].FieldName] != DBNull.Value)
                                SaveDateTime(R, Grid.ActiveColumns[index], (DateTime)t.Rows[row][Grid.ActiveColumns[index].FieldName]);
                            break;
                        default:
                            break;
                    }
                Table.Rows.Add(R);
            }
        }

        /// <summary>
        /// Adding Footer
        /// </summary>
        public void AddFooter()
        {
            // This first pass only decides whether a footer row is needed: at least one active
            // column must have a non-empty Footer and must not be a DateTime column.
            IsFooter = false;
            for (int index = 0; index < Grid.ActiveColumns.Count; index++)
            {
                DGridColumn Column = Grid.ActiveColumns[index];
                if (!string.IsNullOrEmpty(Column.Footer) && Column.DataType != DGridDataType.DateTime)
                {
                    IsFooter = true;
                    break;
                }
            }
            if (IsFooter)
            {
                System.Data.DataRow R = Table.NewRow();
                // INT and DEC receive the parsed footer value for the current column.
                int INT = 0; decimal DEC = 0;
                for (int index = 0; index < Grid.ActiveColumns.Count; index++)
                {
                    DGridColumn Column = Grid.ActiveColumns[index];
                    // A String footer is stored as text. Integer and Decimal footers are parsed
                    // first and left empty when parsing fails; for example, "1250.50" fills a
                    // Decimal column but not an Integer one. DateTime footers are never written.
                    if (!string.IsNullOrEmpty(Column.Footer))
                        switch (Column.DataType)
                        {
                            case DGridDataType.String:
                                SaveString(R, Column, Column.Footer);
                                break;
                            case DGridDataType.Integer:
                                if (int.TryParse(Column.Footer, out INT))
                                    SaveInteger(R, Column, INT);
                                break;
                            case DGridDataType.Decimal:
                                // decimal.TryParse uses the current culture, so the decimal
                                // separator in Footer must match it.
                                if (decimal.TryParse(Column.Footer, out DEC))
                                    SaveDecimal(R, Column, DEC);
                                break;
                            default:
                                break;
                        }
                }
                Table.Rows.Add(R);
            }
        }

        // Get value
        public object GetValue(object o, string FieldName)
        {
            // Reads a public property by name through reflection; when no such property exists,
            // GetProperty returns null and this line throws, which ReadData catches.
            return o.GetType().GetProperty(FieldName).GetValue(o);
        }

        /// <summary>
        /// Fill the Table from List
        /// </summary>
        /// <param name="l">List</param>
        public void FillFromList(List<object> l)
        {
            // Each list item becomes one row, and GetValue runs twice per cell: once for the null
            // check and once for the value.
            for (int index1 = 0; index1 < l.Count; index1++)
            {
                System.Data.DataRow R = Table.NewRow();
                for (int index2 = 0; index2 < Grid.ActiveColumns.Count; index2++)
                    if (GetValue(l[index1], Grid.ActiveColumns[index2].FieldName) != null)
                        switch (Grid.ActiveColumns[index2].DataType)
                        {
                            case DGridDataType.String:
                                // Values are unboxed by direct cast, so each property's type must
                                // match the column's data type; a null property value leaves the
                                // cell empty.
                                SaveString(R, Grid.ActiveColumns[index2], (string)GetValue(l[index1], Grid.ActiveColumns[index2].FieldName));
                                break;
                            case DGridDataType.Integer:
                                SaveInteger(R, Grid.ActiveColumns[index2], (int)GetValue(l[index1], Grid.ActiveColumns[index2].FieldName));
                                break;
                            case DGridDataType.Decimal:
                                SaveDecimal(R, Grid.ActiveColumns[index2], (decimal)GetValue(l[index1], Grid.ActiveColumns[index2].FieldName));
                                break;
                            case DGridDataType.DateTime:
                                SaveDateTime(R, Grid.ActiveColumns[index2], (DateTime)GetValue(l[index1], Grid.ActiveColumns[index2].FieldName));
                                break;
                            default:
                                break;
                        }
                Table.Rows.Add(R);
            }
        }

        /// <summary>
        /// Create new SQLTable
        /// </summary>
        public void CreateSQLTable()
        {
            SQLTable = new System.Data.DataTable();
            // All Grid.Columns are used here, not just ActiveColumns, because AddRow maps reader
            // ordinal i to Grid.Columns[i].
            for (int index = 0; index < Grid.Columns.Count; index++)
            {
                DGridColumn column = Grid.Columns[index];
                System.Data.DataColumn dataColumn = new System.Data.DataColumn(column.FieldName);
                switch (column.DataType)
                {
                    case DGridDataType.String:
                        dataColumn.DataType = typeof(string);
                        break;
                    case DGridDataType.DateTime:
                        dataColumn.DataType = typeof(DateTime);
                        break;
                    case DGridDataType.Integer:
                        dataColumn.DataType = typeof(int);
                        break;
                    case DGridDataType.Decimal:
                        dataColumn.DataType = typeof(decimal);
                        break;
                    default:
                        break;
                }
                SQLTable.Columns.Add(dataColumn);
            }
        }

        /// <summary>
        /// Get SQL Rows
        /// </summary>
        /// <returns>Return Task</returns>
        public async Task<bool> GetSQLRowsAsync()
        {
            CreateSQLTable(); // 创建一个空表
            SQLBrowse Data = (SQLBrowse)Grid.BrowseData;
            SqlDataReader Reader = null;
            try
            {
                SqlCommand SqlCommand = new SqlCommand();
                SqlCommand.Connection = Data.Connection;
                // A CommandTimeout of 0 lets the command run without a time limit while it reads
                // every row.
                SqlCommand.CommandTimeout = 0;
                // SqlAll is a format string; its placeholders decide where the empty first
                // argument, the browse's columns, table, sort column, bounds, primary key and
                // filter are placed.
                SqlCommand.CommandText = string.Format(SQLBrowse.SqlAll, "", Data.StringOfColumns, Data.TableName,
                    Data.SortColumn, SQLBrowse.StringMin, Data.PrimaryKey, SQLBrowse.PKMin, Data.Where); // Export data from beginng to the end
                Reader = await SqlCommand.ExecuteReaderAsync();
                while (await Reader.ReadAsync())
                    AddRow(Reader); // 一行一行添加数据
            }
            catch (Exception e)
            {
                // A failed query or row read marks the export invalid and is reported through the
                // grid's SQLError instead of being rethrown, so ReadData skips the copy.
                Valid = false;
                Grid.SQLError(e);
            }
            finally
            {
                // The reader is closed whether the loop finished or failed.
                if (Reader != null) Reader.Close();
            }
            return Valid;
        }

        /// <summary>
        /// Add Data Row
        /// </summary>
        /// <param name="Reader">table reader</param>
        public void AddRow(SqlDataReader Reader)
        {
            System.Data.DataRow R = SQLTable.NewRow(); // 创建行
            // Cells are read by ordinal, so the query's column order must line up with
            // Grid.Columns.
            for (int index = 0; index < Grid.Columns.Count; index++)
            {
                // A DBNull cell is copied as is. Other cells use the typed getter for the column's
                // data type, which throws InvalidCastException when the SQL type differs; for
                // example, a bigint read by GetInt32.
                if (Reader[index] != DBNull.Value)
                    switch (Grid.Columns[index].DataType)
                    {
                        case DGridDataType.String:
                            R[index] = Reader.GetString(index);
                            break;
                        case DGridDataType.DateTime:
                            R[index] = Reader.GetDateTime(index);
                            break;
                        case DGridDataType.Integer:
                            R[index] = Reader.GetInt32(index);
                            break;
                        case DGridDataType.Decimal:
                            R[index] = Reader.GetDecimal(index);
                            break;
                        // An unlisted data type leaves the cell unset.
                        default:
                            break;
                    }
                else
                    R[index] = Reader[index];
            }
            SQLTable.Rows.Add(R); // 添加一行
        }
    }
}
