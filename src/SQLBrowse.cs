/*
 * Pages a SQL Server table into a grid a screenful at a time by keyset paging: each query asks for
 * the rows just after or before the (sort value, primary key) pair of the first or last buffered
 * row, so only one page is ever held in Table. Queries are built by filling the static format
 * templates with the sort column, key column, column list and the combined extra filter in Where.
 * The synchronous navigation methods share one connection, command and reader. The async search
 * and reset paths open their own connection and use Counter to drop results from requests that a
 * newer request has overtaken.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Text;
using System.Windows;
using System.Threading.Tasks;

namespace Dorleno
{
    /// <summary>
    /// Holds one page of rows in Table, at most Grid.Rows of them, plus a cursor index into it.
    /// Each navigation either moves the cursor inside the buffer or runs a query and slides rows in
    /// at one end while evicting rows from the other. Initialize must run before any query, because
    /// it builds StringOfColumns, SortColumn, PrimaryKey and Where, which every template needs.
    /// </summary>
    public class SQLBrowse : BrowseTable
    {
        // SQL commands
        // Get all records between and not including previous Name/Key
        // Parameters : (TOP) [Columns] [Table] [Sort Column] [Previous Name/Key Where Right] [Sort Column] [AND Key OP][Key][Additional Where]
        //     Example: (SELECT TOP(100)) LastName, FirstName, Balance) (FROM Names) (LastName) ([Names.LastName = 'Last' AND Names.ID > 100) [Names.LastName > 'Last') (AND LastName LIKE '%Last%')
        public static string SQLDown = "SELECT TOP({0}) {1} FROM {2} WHERE ({3} = '{4}' AND {5} > {6} {7}) OR ({3} > '{4}' {7}) ORDER BY {3}, {5}";
        /// <summary>
        /// SQLUp mirrors SQLDown with the comparisons reversed and a descending order, so rows
        /// arrive nearest-first. Callers insert each row at the top of the table, which restores
        /// ascending order on screen.
        /// </summary>
        public static string SQLUp = "SELECT TOP({0}) {1} FROM {2} WHERE ({3} = '{4}' AND {5} < {6} {7}) OR ({3} < '{4}' {7}) ORDER BY {3} DESC, {5} DESC";

        // Get name of Key
        // Get Name of Record
        // Parameters : [Name] [Table] [Key] Key [Additional Where]
        //      Example : LastName Names ID 18 "AND FirstName LIKE '%xyz%'"
        public static string SQLGetName = "SELECT {0} FROM {1} WHERE {2} = {3} {4}";

        // Get Key of Name after repositioning    Can be Key or Key or Name as the starting place
        // Parameters : [Sort Column] [Table] [Primary Key] [Sort Column] [Sort Column] [Primary Key] [Key] [Sort Column] [AND Key OP ][Key][Additional Where]
        //      Example:   SELECT LastName, FirstName FROM (WITH NAMEQUERY(LastName) AS (SELECT LastName FROM Names WHERE ID = 18 AND FirstName LIKE '%xyz%') SELECT TOP(100) LastName, FirstName 
        //                     FROM Names WHERE (LastName = (SELECT LastName FROM NAMEQUERY) AND ID >= 18 AND FirstName LIKE '%xyz%') OR (LastName > (SELECT LastName FROM NAMEQUERY) AND FirstName LIKE '%xyz%') 
        //                     ORDER BY LastName, ID) AS NAME;
        public static string SQLKeyDown = "WITH NAMEQUERY ({3}) AS (SELECT {3} FROM {2} WHERE {4} = {5} {6}) SELECT TOP({0}) {1} FROM {2} WHERE ({3} = (SELECT {3} FROM NAMEQUERY) AND {4} >= {5} {6}) OR ({3} > (SELECT {3} FROM NAMEQUERY) {6}) ORDER BY {3}, {4}";
        /// <summary>
        /// SQLKeyDown first looks up the sort value of the row whose key is {5} and uses &gt;= on
        /// the key, so that row itself comes first in the result. SQLKeyUp uses a strict &lt; and
        /// returns only the rows before it, nearest-first. Both take the key as an unquoted
        /// literal, so it must be numeric text.
        /// </summary>
        public static string SQLKeyUp = "WITH NAMEQUERY ({3}) AS (SELECT {3} FROM {2} WHERE {4} = {5} {6}) SELECT TOP({0}) {1} FROM {2} WHERE ({3} = (SELECT {3} FROM NAMEQUERY) AND {4} < {5} {6}) OR ({3} < (SELECT {3} FROM NAMEQUERY) {6}) ORDER BY {3} DESC, {4} DESC";

        // Get Key of Name after Search
        // Parameters: [Primary Key][Table] [Sort Column] [Search String] [Additional Where]
        //      Example: SELECT TOP(1) ID FROM Names WHERE LastName LIKE 'Wi%' AND FirstName LIKE '%xyz%' ORDER BY LastName;
        public static string SQLGetKey = "SELECT TOP(1) {0} FROM {1} WHERE {2} LIKE '{3}%' {4} ORDER BY {2}";

        // Find Next
        // Parameters : [Columns] [Where Find Condition] [Table] [Sort Column] [PreviousSortValue][Primary Key][PrimaryKey] [OP][Where]
        public static string SQLFindDown = "SELECT TOP({0}) {5} FROM {2} WHERE ({3} = '{4}' AND {5} > {6} AND {1} {7}) OR ({3} > '{4}' AND {1} {7}) ORDER BY {3}, {5}";
        /// <summary>
        /// Both find templates return only the primary key column ({5}), with {0} as the row count.
        /// The find condition {1} is repeated in both OR branches, so it applies to rows that share
        /// the current sort value and to rows past it.
        /// </summary>
        public static string SQLFindUp = "SELECT TOP({0}) {5} FROM {2} WHERE ({3} = '{4}' AND {5} < {6} AND {1} {7}) OR ({3} < '{4}' AND {1} {7}) ORDER BY {3} DESC, {5} DESC";

        /// <summary>
        /// Passed as the TOP count when only the single next or previous row is wanted.
        /// </summary>
        public static string OneRow = "1";
        /// <summary>
        /// {0} is written directly against the column list with no separator, so any prefix passed
        /// there must carry its own trailing space.
        /// </summary>
        public static string SqlAll = "SELECT {0}{1} FROM {2} WHERE ({3} = '{4}' AND {5} > {6} {7}) OR ({3} > '{4}' {7}) ORDER BY {3}, {5}";
        /// <summary>
        /// Same argument layout as SQLKeyDown ({4} key column, {5} key value, {6} extra filter),
        /// but the sort value is supplied directly as the quoted {7} instead of being looked up
        /// through the NAMEQUERY CTE.
        /// </summary>
        public static string SqlKeyNameDown = "SELECT TOP({0}) {1} FROM {2} WHERE ({3} = '{7}' AND {4} >= {5} {6}) OR ({3} > '{7}' {6}) ORDER BY {3}, {4}";
        public static string SqlKeyNameUp = "SELECT TOP({0}) {1} FROM {2} WHERE ({3} = '{7}' AND {4} < {5} {6}) OR ({3} < '{7}' {6}) ORDER BY {3} DESC, {4} DESC";
        /// <summary>
        /// Starts at the first row whose sort value is at or after the text {4}, with {5} as the
        /// tie-breaking column. The Up form below uses a strict &lt; and descending order.
        /// </summary>
        public static string SqlSearchNameDown = "SELECT TOP({0}) {1} FROM {2} WHERE {3} >= '{4}' {6} ORDER BY {3}, {5}";
        public static string SqlSearchNameUp = "SELECT TOP({0}) {1} FROM {2} WHERE {3} < '{4}' {6} ORDER BY {3} DESC, {5} DESC";

        public static string SearchFilter = "SEARCHFILTER";

        // Internal values
        public string SortColumn = "";
        /// <summary>
        /// Filled by AddColumns from the flagged grid column; if several columns carry the flag,
        /// the last one wins. Every paging query orders by SortColumn and then PrimaryKey, so the
        /// pair must identify a row uniquely for paging to neither skip nor repeat rows.
        /// </summary>
        public string PrimaryKey = "";
        /// <summary>
        /// Set by AddColumns from the column flagged IsSQLTablePrimaryKey.
        /// </summary>
        public string SQLTablePrimaryKey;

        /// <summary>
        /// With StringMin these form the "before everything" position used by Reset: SQLDown then
        /// selects rows with an empty sort value only when their key exceeds 0, plus every row
        /// whose sort value is greater than the empty string.
        /// </summary>
        public static string PKMin = "0";
        public static string PKMax = int.MaxValue.ToString();
        public static string StringMin = "";
        /// <summary>
        /// StringMax and PKMax act as an upper sentinel for PageUp from the bottom, so SQLUp
        /// returns the last page of rows whose sort value compares below a run of 50 'z'
        /// characters.
        /// </summary>
        public static string StringMax = new string('z', 50);

        /// <summary>
        /// The prefix typed into the dynamic search box. AdjustDynamicSearchString trims it back to
        /// what the current row actually matches.
        /// </summary>
        public string DynamicSearchString = "";
        public string SearchString = "";
        public string StringOfColumns;
        /// <summary>
        /// One builder reused by GetStringOfColumns; it is cleared at the start of each call.
        /// </summary>
        public StringBuilder StringMaker = new StringBuilder();

        public string TableName;

        public string DataBase;
        /// <summary>
        /// Either empty or a run of "AND condition " pieces built by SetWhere, and appended as the
        /// last placeholder of every template. If no condition is ever added, it stays null, which
        /// string.Format renders as empty text.
        /// </summary>
        public string Where;
        /// <summary>
        /// Grid.Rows as text, used as the TOP count for a full page.
        /// </summary>
        public string AllRows;
        /// <summary>
        /// True only when Start opened Connection itself rather than receiving one from the caller.
        /// </summary>
        public bool CloseConnection = false;

        /// <summary>
        /// Connection, Command and Reader are shared by all the synchronous methods. Each query
        /// overwrites Reader, so only one reader may be open at a time, and each method closes it
        /// before returning.
        /// </summary>
        public SqlConnection Connection = null;
        public SqlCommand Command = null;
        public SqlDataReader Reader = null;

        /// <summary>
        /// Named extra filter conditions, keyed so that one can be replaced or removed later, for
        /// example the "KEYWORD" entry set by SetContainedStringFilter.
        /// </summary>
        public Dictionary<string, string> WhereSet = null;

        /// <summary>
        /// A redraw request reused by DynamicReposition. It is created only when AllowDynamicSearch
        /// is on.
        /// </summary>
        public DGridRedraw SearchParam = null;
        /// <summary>
        /// Shared between the async paths: a request captures Counter.Counter when it starts and
        /// applies its results only if the value is unchanged. It is created only when a dynamic
        /// search option is on, and the lock statements need it non-null.
        /// </summary>
        public DGridCounter Counter = null;

        public string SearchCondition
        {
            get
            {
                // For example, SortColumn LastName and SearchString O'Neil give LastName LIKE
                // '%O''Neil%'.
                return string.Format("{0} LIKE '%{1}%'", SortColumn, EscapeSql(SearchString));
            }
        }

        /// <summary>
        /// Initialize runs before Start because Start ends with Reset, which needs the table
        /// schema, column list and filter already built.
        /// </summary>
        public SQLBrowse(DGrid grid, string dataBase = "", string tableName = "", SqlConnection connection = null, Dictionary<string, string> Wheres = null) : base(grid, null)
        {
            BrowseSource = BrowseSource.SQL;
            Initialize(Wheres);
            Start(dataBase, tableName, connection);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; O'Neil
        /// becomes O''Neil. A null input gives null.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Builds the DataTable schema and the SELECT column list from Grid.Columns, sets up the
        /// dynamic search mode, and loads the caller's filters into WhereSet and Where.
        /// </summary>
        public void Initialize(Dictionary<string, string> Wheres)
        {
            AllRows = Grid.Rows.ToString();
            Table = new DataTable();
            AddColumns();
            StringOfColumns = GetStringOfColumns();
            WhereSet = new Dictionary<string, string>();
            if (Grid.AllowDynamicSearch)
            {
                // Prefix search and contained search are made exclusive here; when both are
                // requested, prefix search wins.
                Grid.AllowDynamicSearchContained = false;
                SearchParam = new DGridRedraw(Grid, "", DGridRedrawReason.Search);
            }
            // Either search mode needs the counter used by the async paths and shows the search
            // box.
            if (Grid.AllowDynamicSearch || Grid.AllowDynamicSearchContained)
            {
                Counter = new DGridCounter();
                Grid.ShowDynamicSearchBox = true;
            }
            if (Wheres != null)
            {
                foreach (var item in Wheres)
                {
                    AddWhere(item.Key, item.Value);

                }
            }
        }

        /// <summary>
        /// Binds the shared command to a connection, opening one from the configured connection
        /// string when none was passed, switches to DataBase if one is named, and loads the first
        /// page. Any failure is handed to Grid.SQLError rather than thrown, so construction
        /// completes even when the database cannot be reached.
        /// </summary>
        void Start(string dataBase = "", string tableName = "", SqlConnection connection = null)
        {
            try
            {
                DataBase = dataBase;
                TableName = tableName;
                Connection = connection;
                Command = new SqlCommand();
                if (Settings.DGridSQLIndefiniteWait)
                {
                    // A CommandTimeout of 0 makes SqlCommand wait without limit.
                    Command.CommandTimeout = 0;
                }
                if (Connection == null)
                {
                    Connection = new SqlConnection(ConnectionString.GetConnectionString());
                    Connection.Open();
                    CloseConnection = true;
                }
                Command.Connection = Connection;
                if (!string.IsNullOrEmpty(DataBase))
                {
                    // USE changes the database for the whole connection, so later queries name
                    // tables without a database prefix.
                    Command.CommandText = "USE " + DataBase;
                    Command.ExecuteNonQuery();
                }
                Reset();
            }
            catch (Exception exception)
            {
                Grid.SQLError(exception);
            }
        }

        /// <summary>
        /// Returns the index of the first entry in Grid.ActiveColumns with that field name, or -1
        /// when none matches. The index is into ActiveColumns, not into Grid.Columns or Table.
        /// </summary>
        public int GetColumnIndex(string fieldName)
        {
            int columnIndex = -1;
            for (int i = 0; i < Grid.ActiveColumns.Count; i++)
            {
                if (Grid.ActiveColumns[i].FieldName == fieldName)
                {
                    columnIndex = i;
                    break;
                }
            }
            return columnIndex;
        }

        /// <summary>
        /// Creates one DataTable column per grid column in the same order, because AddRow copies
        /// reader fields into row cells by position. Types outside the four handled cases keep the
        /// DataColumn default of string.
        /// </summary>
        public void AddColumns()
        {
            for (int i = 0; i < Grid.Columns.Count; i++)
            {
                DGridColumn c = Grid.Columns[i];
                DataColumn d = new DataColumn(c.FieldName);
                switch (c.DataType)
                {
                    case DGridDataType.String:
                        d.DataType = typeof(string);
                        break;
                    case DGridDataType.DateTime:
                        d.DataType = typeof(DateTime);
                        break;
                    case DGridDataType.Integer:
                        d.DataType = typeof(int);
                        break;
                    case DGridDataType.Decimal:
                        d.DataType = typeof(decimal);
                        break;
                }
                Table.Columns.Add(d);
                // A column may be both the sort column and a key column; the checks are
                // independent.
                if (c.IsSortColumn)
                {
                    SortColumn = c.FieldName;
                }
                if (c.IsPrimaryKey)
                {
                    PrimaryKey = c.FieldName;
                }
                if (c.IsSQLTablePrimaryKey)
                {
                    SQLTablePrimaryKey = c.FieldName;
                }
            }
        }

        /// <summary>
        /// Produces the SELECT list in Grid.Columns order, using a column's Function text in place
        /// of its field name when it has one. For example, LastName plus a second column with
        /// Function UPPER(FirstName) gives "LastName, UPPER(FirstName)". The order must match
        /// AddColumns, since results are read by index.
        /// </summary>
        public string GetStringOfColumns()
        {
            StringMaker.Clear();
            for (int i = 0; i < Grid.Columns.Count; i++)
            {
                if (i > 0)
                {
                    StringMaker.Append(", ");
                }
                if (string.IsNullOrEmpty(Grid.Columns[i].Function))
                {
                    StringMaker.Append(Grid.Columns[i].FieldName);
                }
                else
                {
                    StringMaker.Append(Grid.Columns[i].Function);
                }
            }
            return StringMaker.ToString();
        }

        /// <summary>
        /// Replaces any existing condition under the same key; removing it first keeps
        /// Dictionary.Add from throwing on a duplicate. Passing false defers the rebuild of Where
        /// to the single SetWhere call below. The new filter takes effect only on the next query.
        /// </summary>
        public void AddWhere(string Key, string Value)
        {
            RemoveWhere(Key, false);
            WhereSet.Add(Key, Value);
            SetWhere();
        }

        public void RemoveWhere(string Key, bool SetWhere = true)
        {
            if (WhereSet.ContainsKey(Key))
            {
                WhereSet.Remove(Key);
                if (SetWhere) this.SetWhere();
            }
        }

        /// <summary>
        /// Rebuilds Where from every stored condition, each prefixed with AND so the result can
        /// follow the template's own conditions. For example, conditions x = 1 and y &gt; 2 give
        /// "AND x = 1 AND y &gt; 2 ".
        /// </summary>
        public void SetWhere()
        {
            Where = "";
            foreach (var item in WhereSet.Values)
            {
                Where += "AND " + item + " ";
            }
        }

        public void WriteMessage(string Message)
        {
            Grid.WriteMessageOne(Message);
        }

        public void WriteDynamicSearchString()
        {
            Grid.DynamicSearchBox.Content = DynamicSearchString;
        }

        /// <summary>
        /// Copies the current record of the shared Reader into a new row of Table, appending it or
        /// inserting it at index 0. Reader field i must have the CLR type that Grid.Columns[i]
        /// declares, or the typed getter throws. Cells of types outside the switch are left at the
        /// row default.
        /// </summary>
        public void AddRow(bool AtTop = false)
        {
            DataRow r = Table.NewRow();
            for (int i = 0; i < Grid.Columns.Count; i++)
            {
                // Nulls are copied straight across, because the typed getters throw on DBNull.
                if (Reader[i] == DBNull.Value)
                {
                    r[i] = Reader[i];
                    continue;
                }
                switch (Grid.Columns[i].DataType)
                {
                    case DGridDataType.String:
                        r[i] = Reader.GetString(i);
                        break;
                    case DGridDataType.DateTime:
                        r[i] = Reader.GetDateTime(i);
                        break;
                    case DGridDataType.Integer:
                        r[i] = Reader.GetInt32(i);
                        break;
                    case DGridDataType.Decimal:
                        r[i] = Reader.GetDecimal(i);
                        break;
                }
            }
            if (!AtTop)
            {
                Table.Rows.Add(r);
            }
            else
            {
                Table.Rows.InsertAt(r, 0);
            }
        }

        /// <summary>
        /// Same copy as above, but from a reader passed in, so the async paths can fill Table
        /// without touching the shared Reader field.
        /// </summary>
        public void AddRow(SqlDataReader Reader, bool AtTop = false)
        {
            DataRow r = Table.NewRow();
            for (int i = 0; i < Grid.Columns.Count; i++)
            {
                if (Reader[i] == DBNull.Value)
                {
                    r[i] = Reader[i];
                    continue;
                }
                switch (Grid.Columns[i].DataType)
                {
                    case DGridDataType.String:
                        r[i] = Reader.GetString(i);
                        break;
                    case DGridDataType.DateTime:
                        r[i] = Reader.GetDateTime(i);
                        break;
                    case DGridDataType.Integer:
                        r[i] = Reader.GetInt32(i);
                        break;
                    case DGridDataType.Decimal:
                        r[i] = Reader.GetDecimal(i);
                        break;
                }
            }
            if (!AtTop)
            {
                Table.Rows.Add(r);
            }
            else
            {
                Table.Rows.InsertAt(r, 0);
            }
        }

        /// <summary>
        /// Fills the given table instead of the Table property, which lets RePositionAsync build a
        /// page in a clone while the visible table stays unchanged.
        /// </summary>
        public void AddRow(SqlDataReader Reader, DataTable Table, bool AtTop = false)
        {
            DataRow r = Table.NewRow();
            for (int i = 0; i < Grid.Columns.Count; i++)
            {
                if (Reader[i] == DBNull.Value)
                {
                    r[i] = Reader[i];
                    continue;
                }
                switch (Grid.Columns[i].DataType)
                {
                    case DGridDataType.String:
                        r[i] = Reader.GetString(i);
                        break;
                    case DGridDataType.DateTime:
                        r[i] = Reader.GetDateTime(i);
                        break;
                    case DGridDataType.Integer:
                        r[i] = Reader.GetInt32(i);
                        break;
                    case DGridDataType.Decimal:
                        r[i] = Reader.GetDecimal(i);
                        break;
                }
            }
            if (!AtTop)
            {
                Table.Rows.Add(r);
            }
            else
            {
                Table.Rows.InsertAt(r, 0);
            }
        }

        /// <summary>
        /// Returns the key of the row under the grid cursor as text, or an empty string when the
        /// cursor is outside the data; a null key also yields an empty string.
        /// </summary>
        public string GetCurrentPrimaryKey()
        {
            string primaryKey = "";
            FieldValue v = GetCurrentFieldValue(PrimaryKey);
            if (v.Present)
            {
                primaryKey = v.Value.ToString();
            }
            return primaryKey;
        }

        public string GetCurrentSortColumn()
        {
            string sortColumn = "";
            FieldValue v = GetCurrentFieldValue(SortColumn);
            if (v.Present)
            {
                sortColumn = v.Value.ToString();
            }
            return sortColumn;
        }

        /// <summary>
        /// Trims the typed prefix to the longest leading part, compared without regard to case,
        /// that matches the current row's sort value, and takes that part from the row's uppercased
        /// text. For example, typed "SMIX" on a row "Smith": S, SM and SMI match, SMIX differs from
        /// SMIT, so the string becomes "SMI". With no current row, or no matching first letter, it
        /// is cleared.
        /// </summary>
        public void AdjustDynamicSearchString()
        {
            if (Grid.AllowDynamicSearch)
            {
                if (DynamicSearchString.Length > 0)
                {
                    FieldValue v = GetCurrentFieldValue(SortColumn);
                    if (v.Present)
                    {
                        string text = v.Value.ToString().ToUpper();
                        int i = 0;
                        for (int r = 1; r <= text.Length && r <= DynamicSearchString.Length; r++)
                        {
                            if (text.Substring(0, r).ToUpper() != DynamicSearchString.Substring(0, r).ToUpper())
                            {
                                break;
                            }
                            i++;
                        }
                        if (i > 0)
                        {
                            DynamicSearchString = text.Substring(0, i);
                        }
                        else
                        {
                            DynamicSearchString = "";
                        }
                    }
                    else
                    {
                        DynamicSearchString = "";
                    }
                    WriteDynamicSearchString();
                }
            }
        }

        /// <summary>
        /// Sets the filter to rows whose sort column contains the search text, replacing the
        /// previous one. This only changes Where; the visible rows change at the next reload.
        /// </summary>
        public void SetContainedStringFilter()
        {
            string key = "KEYWORD";
            RemoveWhere(key);
            AddWhere(key, SortColumn + " LIKE '%" + EscapeSql(DynamicSearchString) + "%'");
        }

        // Table manipulation functions
        public override bool Reset()
        {
            // Reads the first page: StringMin and PKMin place the start before every row. The
            // cursor goes to row 0, and the reader is closed even if filling the table fails.
            Command.CommandText = string.Format(SQLDown, AllRows, StringOfColumns, TableName, SortColumn, StringMin, PrimaryKey, PKMin, Where);
            Reader = Command.ExecuteReader();
            try
            {
                Table.Rows.Clear();
                CurrentRow = 0;
                Grid.CurrentRow = 0;
                while (Reader.Read())
                {
                    AddRow();
                }
            }
            finally
            {
                Reader.Close();
            }
            return true;
        }

        /// <summary>
        /// Reloads the first page on its own connection using the Where passed in rather than the
        /// field, so it does not disturb the shared command. Results are applied only if no newer
        /// request has bumped Counter.Counter since this one captured Current. Errors go to
        /// Grid.SQLError, and the method returns true in every case.
        /// </summary>
        public async Task<bool> ResetAsync(int Current, string Where)
        {
            SqlConnection Connection = null;
            SqlDataReader Reader = null;
            try
            {
                Connection = new SqlConnection(ConnectionString.GetConnectionString());
                await Connection.OpenAsync();
                SqlCommand Command = new SqlCommand();
                Command.Connection = Connection;
                if (!string.IsNullOrEmpty(DataBase))
                {
                    Command.CommandText = "USE " + DataBase;
                    await Command.ExecuteNonQueryAsync();
                }
                Command.CommandText = string.Format(SQLDown, AllRows, StringOfColumns, TableName, SortColumn, StringMin, PrimaryKey, PKMin, Where);
                Reader = await Command.ExecuteReaderAsync();
                // The lock keeps two finishing requests from clearing and refilling Table at the
                // same time; Completed counts the requests that were applied.
                lock (Counter)
                {
                    if (Counter.Counter == Current)
                    {
                        CurrentRow = 0;
                        Grid.CurrentRow = 0;
                        Table.Rows.Clear();
                        while (Reader.Read())
                        {
                            AddRow(Reader);
                        }
                        Counter.Completed++;
                        Grid.RefreshGrid();
                    }
                }
            }
            catch (Exception exception)
            {
                Grid.SQLError(exception);
            }
            finally
            {
                if (Reader != null)
                {
                    Reader.Close();
                }
                if (Connection != null)
                {
                    Connection.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the cursor down one row. At the last buffered row it fetches the single row after
        /// that row's (sort value, key) pair. An empty table falls back to Reset. The cast of the
        /// sort value requires the sort column to hold a non-null string.
        /// </summary>
        public override bool Down()
        {
            bool down = false;
            if (HasRows)
            {
                if (CurrentRow < Rows - 1)
                {
                    CurrentRow++;
                    down = true;
                }
                else
                {
                    DataRow s = Table.Rows[Rows - 1];
                    string SortColumnValue = (string)s[SortColumn];
                    string PrimaryKeyValue = s[PrimaryKey].ToString();
                    string Command = string.Format(SQLDown, OneRow, StringOfColumns, TableName, SortColumn, EscapeSql(SortColumnValue), PrimaryKey, PrimaryKeyValue, Where);
                    this.Command.CommandText = Command;
                    Reader = this.Command.ExecuteReader();
                    if (Reader.Read())
                    {
                        // When the buffer is full, the top row is dropped so the table never
                        // exceeds Grid.Rows. For example, with 20 rows and the cursor on row 19,
                        // the fetched row becomes the new row 19.
                        if (Rows == Grid.Rows)
                        {
                            DataRow row = Table.Rows[0];
                            Table.Rows.Remove(row);
                        }
                        AddRow();
                        CurrentRow = Rows - 1;
                        down = true;
                    }
                    Reader.Close();
                }
                if (down)
                {
                    Grid.CurrentRow = CurrentRow;
                }
            }
            else
            {
                down = Reset();
            }
            return down;
        }

        /// <summary>
        /// Mirror of Down: at the top row it fetches the single row before it, evicts the bottom
        /// row when full, inserts at index 0, and keeps the cursor at 0. It returns false when the
        /// first row is already showing.
        /// </summary>
        public override bool Up()
        {
            bool up = false;
            if (HasRows)
            {
                if (CurrentRow > 0)
                {
                    CurrentRow--;
                    up = true;
                }
                else
                {
                    DataRow s = Table.Rows[0];
                    string SortColumnValue = (string)s[SortColumn];
                    string PrimaryKeyValue = s[PrimaryKey].ToString();
                    string Command = string.Format(SQLUp, OneRow, StringOfColumns, TableName, SortColumn, EscapeSql(SortColumnValue), PrimaryKey, PrimaryKeyValue, Where);
                    this.Command.CommandText = Command;
                    Reader = this.Command.ExecuteReader();
                    if (Reader.Read())
                    {
                        if (Rows == Grid.Rows)
                        {
                            DataRow row = Table.Rows[Rows - 1];
                            Table.Rows.Remove(row);
                        }
                        AddRow(true);
                        CurrentRow = 0;
                        up = true;
                    }
                    Reader.Close();
                }
                if (up)
                {
                    Grid.CurrentRow = CurrentRow;
                }
            }
            else
            {
                up = Reset();
            }
            return up;
        }

        /// <summary>
        /// Fetches up to a page of rows after the last buffered row; each row that arrives while
        /// the buffer is full evicts the top row, and deleted counts those evictions. A partly
        /// filled buffer is topped up first without evicting.
        /// </summary>
        public override bool PageDown()
        {
            bool pagedown = false;
            if (HasRows)
            {
                int deleted = 0;
                DataRow s = Table.Rows[Rows - 1];
                string SortColumnValue = (string)s[SortColumn];
                string PrimaryKeyValue = s[PrimaryKey].ToString();
                string Command = string.Format(SQLDown, AllRows, StringOfColumns, TableName, SortColumn, EscapeSql(SortColumnValue), PrimaryKey, PrimaryKeyValue, Where);
                this.Command.CommandText = Command;
                Reader = this.Command.ExecuteReader();
                while (Reader.Read())
                {
                    if (Rows == Grid.Rows)
                    {
                        DataRow row = Table.Rows[0];
                        Table.Rows.Remove(row);
                        deleted++;
                    }
                    AddRow();
                    pagedown = true;
                }
                Reader.Close();
                // With Grid.Rows 20: 7 new rows evict 7 and put the cursor on row 19. 20 new rows
                // replace the whole page and leave the cursor where it was on screen. No new rows
                // move the cursor to the last row if it is not there already, which still counts
                // as success.
                if (deleted < Grid.Rows)
                {
                    if (deleted > 0)
                    {
                        CurrentRow = Rows - 1;
                    }
                    else
                    {
                        if (CurrentRow < Rows - 1)
                        {
                            CurrentRow = Rows - 1;
                            pagedown = true;
                        }
                    }
                    Grid.CurrentRow = CurrentRow;
                }
            }
            else
            {
                pagedown = Reset();
            }
            return pagedown;
        }

        /// <summary>
        /// Mirror of PageDown, inserting fetched rows at the top. With FromBottom, it discards the
        /// buffer and reads the last page of the table using the StringMax/PKMax sentinels. Even
        /// FromBottom runs only when the table currently has rows; otherwise it falls back to
        /// Reset.
        /// </summary>
        public override bool PageUp(bool FromBottom = false)
        {
            bool pageup = false;
            if (Rows > 0)
            {
                int deleted = 0;
                string SortColumnValue, PrimaryKeyValue;
                if (!FromBottom)
                {
                    DataRow s = Table.Rows[0];
                    SortColumnValue = (string)s[SortColumn];
                    PrimaryKeyValue = s[PrimaryKey].ToString();
                }
                else
                {
                    // The table is cleared here, before the query, so every fetched row is
                    // inserted into an empty buffer and the newest-first rows end up in ascending
                    // order.
                    SortColumnValue = StringMax;
                    PrimaryKeyValue = PKMax;
                    Table.Rows.Clear();
                }
                string Command = string.Format(SQLUp, AllRows, StringOfColumns, TableName, SortColumn, EscapeSql(SortColumnValue), PrimaryKey, PrimaryKeyValue, Where);
                this.Command.CommandText = Command;
                Reader = this.Command.ExecuteReader();
                while (Reader.Read())
                {
                    if (Rows == Grid.Rows)
                    {
                        DataRow row = Table.Rows[Rows - 1];
                        Table.Rows.Remove(row);
                        deleted++;
                    }
                    AddRow(true);
                    pageup = true;
                }
                Reader.Close();
                if (!FromBottom)
                {
                    if (deleted < Grid.Rows)
                    {
                        if (deleted > 0)
                        {
                            CurrentRow = 0;
                        }
                        else
                        {
                            if (CurrentRow > 0)
                            {
                                CurrentRow = 0;
                                pageup = true;
                            }
                        }
                        Grid.CurrentRow = CurrentRow;
                    }
                }
                else
                {
                    if (Rows > 0)
                    {
                        CurrentRow = Rows - 1;
                        // After a bottom load, the cursor goes on the last row, which is also the
                        // last screen line when the page is full.
                        Grid.CurrentRow = Math.Min(Rows, Grid.Rows) - 1;
                    }
                    else
                    {
                        CurrentRow = 0;
                        Grid.CurrentRow = 0;
                    }
                    pageup = true;
                }
            }
            else
            {
                pageup = Reset();
            }
            return pageup;
        }

        /// <summary>
        /// For a Redraw action, rebuilds the page around the row with ReDraw.Key and puts the
        /// cursor on it. If that row cannot be found, or the action is Reset, it reloads from the
        /// start. Any other action leaves the table untouched and returns false.
        /// </summary>
        public bool RePosition(DGridRedraw ReDraw)
        {
            bool ItWorked = false;
            if (ReDraw.Action == DGridRedrawAction.Redraw)
            {
                Table.Rows.Clear();
                string Cond = string.Format(SQLKeyDown, AllRows, StringOfColumns, TableName, SortColumn, PrimaryKey, ReDraw.Key, Where);
                Command.CommandText = Cond;
                Reader = Command.ExecuteReader();
                while (Reader.Read())
                {
                    AddRow();
                }
                Reader.Close();
                if (Rows > 0)
                {
                    if (ReDraw.Row > 0)
                    {
                        string Ru = ReDraw.Row.ToString();
                        // Fetches up to ReDraw.Row rows before the target and prepends them,
                        // evicting from the bottom, so the target lands on screen row ReDraw.Row.
                        // For example, Grid.Rows 20 and Row 5: the first query puts the target at
                        // index 0, and five earlier rows push it to index 5.
                        Cond = string.Format(SQLKeyUp, Ru, StringOfColumns, TableName, SortColumn, PrimaryKey, ReDraw.Key, Where);
                        Command.CommandText = Cond;
                        Reader = Command.ExecuteReader();
                        while (Reader.Read())
                        {
                            if (Rows == Grid.Rows)
                            {
                                DataRow row = Table.Rows[Rows - 1];
                                Table.Rows.Remove(row);
                            }
                            AddRow(true);
                        }
                        Reader.Close();
                    }
                }
                if (Rows > 0)
                {
                    for (int i = 0; i < Rows; i++)
                    {
                        // Keys are compared as text, so ReDraw.Key must match the key column's
                        // ToString form exactly.
                        if (Table.Rows[i][PrimaryKey].ToString() == ReDraw.Key)
                        {
                            CurrentRow = i;
                            Grid.CurrentRow = i;
                            ItWorked = true;
                            break;
                        }
                    }
                }
                if (!ItWorked)
                {
                    // Changing the action here makes the Reset branch below run on this same call.
                    ReDraw.Action = DGridRedrawAction.Reset;
                }
            }
            if (ReDraw.Action == DGridRedrawAction.Reset)
            {
                ItWorked = Reset();
            }
            return ItWorked;
        }

        /// <summary>
        /// Returns the sort column value of the row with the given key, read as a string, or an
        /// empty string when no row matches under the current filter. The key is inserted unquoted.
        /// </summary>
        public string GetName(string Key)
        {
            string name = "";
            string Command = string.Format(SQLGetName, SortColumn, TableName, PrimaryKey, Key, Where);
            this.Command.CommandText = Command;
            Reader = this.Command.ExecuteReader();
            if (Reader.Read())
            {
                name = Reader.GetString(0);
            }
            Reader.Close();
            return name;
        }

        /// <summary>
        /// Moves ReDraw to the row just before its current (Name, Key) position in sort order. When
        /// no earlier row passes the filter, it marks the request for a Reset instead.
        /// </summary>
        public void GetPreviousRow(DGridRedraw ReDraw)
        {
            string SortColumnValue = ReDraw.Name;
            string PrimaryKeyValue = ReDraw.Key;
            string Command = string.Format(SQLUp, OneRow, StringOfColumns, TableName, SortColumn, EscapeSql(SortColumnValue), PrimaryKey, PrimaryKeyValue, Where);
            this.Command.CommandText = Command;
            Reader = this.Command.ExecuteReader();
            if (Reader.Read())
            {
                ReDraw.Key = Reader[PrimaryKey].ToString();
                ReDraw.Name = Reader[SortColumn].ToString();
            }
            else
            {
                ReDraw.Action = DGridRedrawAction.Reset;
            }
            Reader.Close();
        }

        /// <summary>
        /// Returns, as text, the key of the first row in sort order whose sort value starts with
        /// the given text under the current filter, or an empty string when none does. The key
        /// column is read as an Int32. Rows tied on the sort value have no defined order here.
        /// </summary>
        public string GetKey(string SearchString)
        {
            string key = "";
            string Command = string.Format(SQLGetKey, PrimaryKey, TableName, SortColumn, EscapeSql(SearchString), Where);
            this.Command.CommandText = Command;
            Reader = this.Command.ExecuteReader();
            if (Reader.Read())
            {
                key = Reader.GetInt32(0).ToString();
            }
            Reader.Close();
            return key;
        }

        /// <summary>
        /// Searches past the cursor's (sort value, key) position for the next row meeting the
        /// grid's find condition, then redraws the page around it and refreshes the grid. With no
        /// match, the page and cursor stay as they were and the method returns false.
        /// </summary>
        public bool FindNext()
        {
            bool ItWorked = false;
            if (HasRows)
            {
                string k = "";
                string p = GetCurrentPrimaryKey();
                string s = GetCurrentSortColumn();
                string Filter = Grid.FindParam.GetFindCondition();
                // OneRow fills the TOP count, and the filter goes in as {1}; the selected column
                // is the key, read as an Int32.
                string Command = string.Format(SQLFindDown, OneRow, Filter, TableName, SortColumn, EscapeSql(s), PrimaryKey, p, Where);
                this.Command.CommandText = Command;
                Reader = this.Command.ExecuteReader();
                if (Reader.Read())
                {
                    k = Reader.GetInt32(0).ToString();
                }
                Reader.Close();
                if (!string.IsNullOrEmpty(k))
                {
                    DGridRedraw re = new DGridRedraw(Grid, k, DGridRedrawReason.Search);
                    ItWorked = RePosition(re);
                    Grid.RefreshGrid();
                }
            }
            return ItWorked;
        }

        /// <summary>
        /// Mirror of FindNext, using SQLFindUp to take the nearest earlier matching row.
        /// </summary>
        public bool FindPrevious()
        {
            bool ItWorked = false;
            if (HasRows)
            {
                string k = "";
                string p = GetCurrentPrimaryKey();
                string s = GetCurrentSortColumn();
                string Filter = Grid.FindParam.GetFindCondition();
                string Command = string.Format(SQLFindUp, OneRow, Filter, TableName, SortColumn, EscapeSql(s), PrimaryKey, p, Where);
                this.Command.CommandText = Command;
                Reader = this.Command.ExecuteReader();
                if (Reader.Read())
                {
                    k = Reader.GetInt32(0).ToString();
                }
                Reader.Close();
                if (!string.IsNullOrEmpty(k))
                {
                    DGridRedraw re = new DGridRedraw(Grid, k, DGridRedrawReason.Search);
                    ItWorked = RePosition(re);
                    Grid.RefreshGrid();
                }
            }
            return ItWorked;
        }

        /// <summary>
        /// Jumps to the first row whose sort value starts with the typed text. It returns false
        /// without moving when nothing matches.
        /// </summary>
        public bool DynamicReposition(string SearchString)
        {
            bool success = false;
            SearchParam.Key = GetKey(SearchString);
            if (!string.IsNullOrEmpty(SearchParam.Key))
            {
                // Passing the current screen row keeps the cursor on the same line while the rows
                // around it change.
                SearchParam.Row = Grid.CurrentRow;
                success = RePosition(SearchParam);
            }
            return success;
        }

        /// <summary>
        /// Async form of DynamicReposition on a private connection and command, which the key
        /// lookup and the page load share in turn. The counter check between them skips the page
        /// load when a newer keystroke has started another request. Errors go to Grid.SQLError, and
        /// it returns true in every case.
        /// </summary>
        public async Task<bool> DynamicRepositionAsync(string SearchString, int Current)
        {
            SqlConnection Connection = null;
            try
            {
                Connection = new SqlConnection(ConnectionString.GetConnectionString());
                await Connection.OpenAsync();
                SqlCommand Command = new SqlCommand(); 
                Command.Connection = Connection;
                if (!string.IsNullOrEmpty(DataBase))
                {
                    Command.CommandText = "USE " + DataBase;
                    await Command.ExecuteNonQueryAsync();
                }
                string Key = await GetKeyAsync(SearchString, Connection, Command);
                bool IsCounterSame = false;
                // Only the comparison needs the lock; the awaited page load runs outside it, and
                // RePositionAsync checks the counter again before touching Table.
                lock (Counter)
                {
                    if (Counter.Counter == Current)
                    {
                        IsCounterSame = true;
                    }
                }
                if (IsCounterSame)
                {
                    if (!string.IsNullOrEmpty(Key))
                    {
                        await RePositionAsync(Current, Key, Connection, Command);
                    }
                    else
                    {
                        Grid.WriteMessageOne("No match !");
                    }
                }
            }
            catch (Exception exception)
            {
                Grid.SQLError(exception);
            }
            finally
            {
                if (Connection != null)
                {
                    Connection.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Same lookup as GetKey, run on the caller's command so the shared Command and Reader are
        /// not used.
        /// </summary>
        public async Task<string> GetKeyAsync(string SearchString, SqlConnection Connection, SqlCommand Command)
        {
            string Key = "";
            string Command1 = string.Format(SQLGetKey, PrimaryKey, TableName, SortColumn, EscapeSql(SearchString), Where);
            Command.CommandText = Command1;
            SqlDataReader Reader = await Command.ExecuteReaderAsync();
            if (Reader.Read())
            {
                Key = Reader.GetInt32(0).ToString();
            }
            Reader.Close();
            return Key;
        }

        /// <summary>
        /// Builds the page that starts at Key in a schema-only clone of Table, so the visible rows
        /// stay intact across the awaits. It swaps the clone in only if Counter.Counter still
        /// equals Current after each query. The reader is closed in the finally block whatever path
        /// is taken.
        /// </summary>
        public async Task<bool> RePositionAsync(int Current, string Key, SqlConnection Connection, SqlCommand Command)
        {
            bool Continue = false;
            SqlDataReader Reader = null;
            DataTable TClone = null;
            try
            {
                string Command1 = string.Format(SQLKeyDown, AllRows, StringOfColumns, TableName, SortColumn, PrimaryKey, Key, Where);
                Command.CommandText = Command1;
                Reader = await Command.ExecuteReaderAsync();
                lock (Counter)
                {
                    if (Counter.Counter == Current)
                    {
                        // DataTable.Clone copies the columns but no rows, giving an empty buffer
                        // with the same schema.
                        TClone = Table.Clone();
                        while (Reader.Read())
                        {
                            AddRow(Reader, TClone);
                        }
                        Reader.Close();
                        Continue = true;
                    }
                }
                if (Continue)
                {
                    if (Grid.CurrentRow > 0)
                    {
                        string Ru = Grid.CurrentRow.ToString();
                        Command1 = string.Format(SQLKeyUp, Ru, StringOfColumns, TableName, SortColumn, PrimaryKey, Key, Where);
                        Command.CommandText = Command1;
                        Reader = await Command.ExecuteReaderAsync();
                    }
                    // The counter is checked again because a newer request may have started during
                    // the second await; in that case neither Table nor the cursor changes.
                    lock (Counter)
                    {
                        if (Counter.Counter == Current)
                        {
                            // Table must be replaced before the prepend loop, because
                            // AddRow(Reader, true) writes into the Table property. The earlier
                            // rows are then inserted at the top of the new page, evicting from the
                            // bottom when it is full.
                            Table = TClone;
                            if (Grid.CurrentRow > 0)
                            {
                                while (Reader.Read())
                                {
                                    if (Rows == Grid.Rows)
                                    {
                                        DataRow row = Table.Rows[Rows - 1];
                                        Table.Rows.Remove(row);
                                    }
                                    AddRow(Reader, true);
                                }
                                Reader.Close();
                            }
                            CurrentRow = 0;
                            Grid.CurrentRow = 0;
                            bool ItWorked = false;
                            if (Rows > 0)
                            {
                                for (int i = 0; i < Rows; i++)
                                {
                                    if (Table.Rows[i][PrimaryKey].ToString() == Key)
                                    {
                                        CurrentRow = i;
                                        Grid.CurrentRow = i;
                                        ItWorked = true;
                                        break;
                                    }
                                }
                                // When the key row is missing from the result, the page is emptied
                                // rather than left around some other row.
                                if (!ItWorked)
                                {
                                    Table.Rows.Clear();
                                }
                            }
                            Counter.Completed++;
                            Grid.RefreshGrid();
                        }
                    }
                }
                return true;
            }
            finally
            {
                if (Reader != null)
                {
                    Reader.Close();
                }
            }
        }

        /// <summary>
        /// True when the table has rows and the index is below the row count.
        /// </summary>
        public bool IsInData(int Row)
        {
            if (HasRows && Row < Rows)
            {
                return true;
            }
            return false;
        }

        public bool IsCursorInData()
        {
            return IsInData(Grid.CurrentRow);
        }

        /// <summary>
        /// Uses the grid's cursor index, not the CurrentRow field, as the table index. It returns
        /// null when the cursor sits on an empty screen line past the data.
        /// </summary>
        public DataRow GetCurrentRow()
        {
            if (IsCursorInData())
            {
                return Table.Rows[Grid.CurrentRow];
            }
            return null;
        }

        /// <summary>
        /// Falls back to the last row when the cursor is past the data, and returns null only for
        /// an empty table.
        /// </summary>
        public DataRow GetCurrentOrLastRow()
        {
            DataRow r = GetCurrentRow();
            if (r == null && Rows > 0)
            {
                r = Table.Rows[Rows - 1];
            }
            return r;
        }

        /// <summary>
        /// Falls back to the first row when the cursor is past the data.
        /// </summary>
        public DataRow GetCurrentOrFirstRow()
        {
            DataRow r = GetCurrentRow();
            if (r == null && Rows > 0)
            {
                r = Table.Rows[0];
            }
            return r;
        }

        public override DataRow GetRow(int Row)
        {
            if (IsInData(Row))
            {
                return Table.Rows[Row];
            }
            return null;
        }

        /// <summary>
        /// Present is false when there is no current row; IsNull marks a database null in an
        /// existing row.
        /// </summary>
        public FieldValue GetCurrentFieldValue(string ColumnName)
        {
            FieldValue v = new FieldValue();
            DataRow r = GetCurrentRow();
            if (r != null)
            {
                v.Value = r[ColumnName];
                v.Present = true;
                v.IsNull = r[ColumnName] == DBNull.Value;
            }
            return v;
        }

        public void UpdateColumn(DGridSQLParam dGridSQLParam)
        {
            string param = "@PARAM";
            string p = GetCurrentPrimaryKey();
            if (!string.IsNullOrEmpty(p))
            {
                // Only the new value is parameterised; table, column and key are placed in the
                // text, and the key is unquoted.
                string q = "UPDATE " + TableName + " SET " + dGridSQLParam.ColumnName + " = " + param + " WHERE " + PrimaryKey + " = " + p + ";";
                try
                {
                    SqlCommand c = new SqlCommand(q, Connection);
                    switch (dGridSQLParam.GridDataType)
                    {
                        case DGridDataType.Char:
                            c.Parameters.AddWithValue(param, dGridSQLParam.C);
                            break;
                        case DGridDataType.String:
                            c.Parameters.AddWithValue(param, dGridSQLParam.S);
                            break;
                        case DGridDataType.Integer:
                            c.Parameters.AddWithValue(param, dGridSQLParam.I);
                            break;
                        case DGridDataType.Decimal:
                            c.Parameters.AddWithValue(param, dGridSQLParam.M);
                            break;
                        case DGridDataType.DateTime:
                            c.Parameters.AddWithValue(param, dGridSQLParam.D);
                            break;
                    }
                    c.ExecuteNonQuery();
                    DGridRedraw e = new DGridRedraw(Grid, p, DGridRedrawReason.Refresh);
                    // The new DGridRedraw carries the updated row's key; RePosition reloads
                    // according to the action that request holds.
                    RePosition(e);
                }
                catch (Exception exception)
                {
                    Grid.SQLError(exception);
                }
            }
        }
    }
}
