/*
 * Shows the goods group hierarchy in one grid, and goods whose group matches no group row in
 * another. Each grid reads a temporary table that is filled when the window loads. A #table exists
 * only on the connection that created it, so each grid gets its own connection, kept in
 * ConnectionOne or ConnectionTwo and passed to its SQLBrowse. Both connections stay open until the
 * window closes. RowColor sets apart rows whose TYPE marks them as goods or services.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class GoodsTree : Window
    {
        /// <summary>
        /// ConnectionOne owns #T for Tree, and ConnectionTwo owns #TT for Ungrouped. Both are null
        /// until StartGrid opens them.
        /// </summary>
        private SqlConnection ConnectionOne = null;
        private SqlConnection ConnectionTwo = null;
        /// <summary>
        /// One shared instance is returned by RowColor for every matching row. It is created in
        /// Window_Loaded, before StartGrid installs RowColor.
        /// </summary>
        private DGridRowColor GridRowColor = null;

        public GoodsTree()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GridRowColor = new DGridRowColor();

            // Targets lists LONGNAME, the indented name column.
            GridRowColor.Targets.Add("LONGNAME");

            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            ConnectionOne = ConnectionString.GetConnection();

            // The identity column TID gives every row a key of its own, and the grid uses TID as
            // its primary key instead of ID.
            DbCommand Command = new SqlCommand("CREATE TABLE #T (TID INT IDENTITY PRIMARY KEY, ID INT , NAME VARCHAR(100) DEFAULT '', GROUPID INT DEFAULT 0, ORDINAL VARCHAR(200) DEFAULT '', LEVEL INT DEFAULT 0, TYPE VARCHAR(1) DEFAULT ''); ", ConnectionOne);

            Command.ExecuteNonQuery();

            // INSERT ... EXEC requires the procedure's result columns to arrive in the order ID,
            // NAME, GROUPID, ORDINAL, LEVEL, TYPE.
            Command.CommandText = "INSERT INTO #T (ID, NAME, GROUPID, ORDINAL, LEVEL, TYPE) EXEC ONEX.GOODSTREE;";

            Command.ExecuteNonQuery();

            // Name

            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, Tree);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "LONGNAME";
            // Indents by four spaces per level below the first. For example, LEVEL 1 adds nothing
            // and LEVEL 3 adds eight spaces before NAME.
            Column.Function = "REPLICATE('    ',(LEVEL - 1)) + NAME";
            Column.Width = 440;
            Column.FillGrid = true;
            Tree.Columns.Add(Column);

            // Goods or Service

            Column = new DGridColumn(DGridColumnType.IconBox, Tree);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            Column.Function =
                "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            Tree.Columns.Add(Column);

            // Ordinal

            Column = new DGridColumn(DGridColumnType.TextBox, Tree);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "ORDINAL";
            // Rows are ordered by the hidden ORDINAL text from the procedure, not by the displayed
            // name.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            Tree.Columns.Add(Column);

            // ID

            Column = new DGridColumn(DGridColumnType.TextBox, Tree);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "TID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Tree.Columns.Add(Column);

            // GroupID

            Column = new DGridColumn(DGridColumnType.TextBox, Tree);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            Column.FieldName = "GROUPID";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Tree.Columns.Add(Column);

            // Browser

            Tree.BrowseData =
                new SQLBrowse(
                    Tree,
                    ConnectionString.Database,
                    "#T",
                    ConnectionOne);

            Tree.GetRowColor = RowColor;

            Tree.Start();

            ConnectionTwo = ConnectionString.GetConnection();

            // A LEFT OUTER JOIN with X.ID IS NULL keeps goods whose GOODSGROUP matches no
            // ONEX.GOODSGROUP row, including a NULL GOODSGROUP.
            DbCommand Command2 = new SqlCommand("CREATE TABLE #TT (TID INT IDENTITY PRIMARY KEY, NAME VARCHAR(100) DEFAULT ''); INSERT INTO #TT (NAME) SELECT G.NAME FROM ONEX.GOODS AS G LEFT OUTER JOIN ONEX.GOODSGROUP AS X ON G.GOODSGROUP = X.ID WHERE X.ID IS NULL;", ConnectionTwo);

            Command2.ExecuteNonQuery();

            // Name

            Column = new DGridColumn(DGridColumnType.TextBox, Ungrouped);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.Width = 300;
            Column.IsSortColumn = true;
            Ungrouped.Columns.Add(Column);

            // ID

            Column = new DGridColumn(DGridColumnType.TextBox, Ungrouped);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "TID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Ungrouped.Columns.Add(Column);

            // Browser

            Ungrouped.BrowseData =
                new SQLBrowse(
                    Ungrouped,
                    ConnectionString.Database,
                    "#TT",
                    ConnectionTwo);

            Ungrouped.Start();
        }

        /// <summary>
        /// The ICON value comes from a CASE that always yields text, so the string cast holds.
        /// Goods and Service rows get the entity name colour in italics. Any other row returns
        /// null, leaving it unstyled. The same object is filled identically each time, so sharing
        /// it does not mix rows.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            System.Data.DataRow Row = (System.Data.DataRow)o;

            if (((string)Row["ICON"] == "Goods") || ((string)Row["ICON"] == "Service"))
            {
                GridRowColor.Foreground = AllColors.EntityNameColor;

                GridRowColor.IsItalic = true;

                return GridRowColor;
            }

            return null;
        }

        private void PushFocus()
        {
            Tree.Focus();
        }

        /// <summary>
        /// Close_Click and Window_Close call this and then Close, which raises Closing and calls it
        /// again. CloseConnection therefore receives each connection twice, and may receive null if
        /// StartGrid failed before opening one.
        /// </summary>
        private void CloseConnections()
        {
            ConnectionString.CloseConnection(ConnectionOne);
            ConnectionString.CloseConnection(ConnectionTwo);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseConnections();
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseConnections();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            CloseConnections();
            this.Close();
        }
    }
}
