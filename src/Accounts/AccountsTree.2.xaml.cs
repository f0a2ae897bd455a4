/*
 * Shows the account group tree and, in a second grid, the accounts that belong to no group, each
 * grid reading from a temporary table. StartGrid fills #T from the ACCOUNTTREE or ACCOUNTSTREE
 * procedure on one connection and #TT from a left join on another. Each grid's SQLBrowse is given
 * the connection that created its table, because a # table exists only in the session that made
 * it. Both connections stay open while the window is shown and are closed by CloseConnections,
 * which Close_Click, Window_Close and Window_Closing each call. RowColor styles rows whose GROUPID
 * is 0 and rows of type "A".
 */
using System;
using System.ComponentModel;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Data;

namespace Dorleno.Accounts
{
    /// <summary>
    /// Interaction logic for AccountsTree.xaml
    /// </summary>
    public partial class AccountsTree : Window
    {
        /// <summary>
        /// Holds #T for the Tree grid, so it must stay open as long as that grid can browse.
        /// </summary>
        SqlConnection ConnectionOne;
        /// <summary>
        /// Holds #TT for the Ungrouped grid, for the same reason.
        /// </summary>
        SqlConnection ConnectionTwo;

        /// <summary>
        /// A single instance aimed at the LONGNAME column, reused for every row that RowColor
        /// styles.
        /// </summary>
        DGridRowColor GridRowColor;

        public AccountsTree()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GridRowColor = new DGridRowColor();
            GridRowColor.Targets.Add("LONGNAME");

            try
            {
                StartGrid();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, this.Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            ConnectionOne = ConnectionString.GetConnection();

            // TID is an identity column, so each inserted row gets its own key whatever IDs the
            // procedure returns.
            SqlCommand cmd1 = new SqlCommand("CREATE TABLE #T (TID INT IDENTITY PRIMARY KEY, ID INT " +
                ", NAME VARCHAR(100) DEFAULT '', GROUPID INT DEFAULT 0, ORDINAL VARCHAR(200) DEFAULT '', " +
                "LEVEL INT DEFAULT 0, TYPE VARCHAR(1) DEFAULT ''); ", ConnectionOne);
            cmd1.ExecuteNonQuery();

            // Group tree
            cmd1.CommandText = "INSERT INTO #T (ID, NAME, GROUPID, ORDINAL, LEVEL, TYPE) EXEC " + 
                "ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTTREE" : "ACCOUNTSTREE") + ";";
            // INSERT ... EXEC maps by position, so the procedure's result must list ID, NAME,
            // GROUPID, ORDINAL, LEVEL and TYPE in that order.
            cmd1.ExecuteNonQuery();

            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, Tree);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "LONGNAME";
            // Indents four spaces per level below level 1: LEVEL 1 gives no indent and LEVEL 3
            // gives eight spaces before NAME.
            Column.Function = "REPLICATE('    ',(LEVEL - 1)) + NAME";
            Column.Width = 440;
            Column.FillGrid = true;
            Tree.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, Tree);
            Column.Header = "A";
            Column.Footer = "";
            Column.ToolTip = "Account";
            Column.FieldName = "TYPE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            // Checked only for rows whose TYPE is "A".
            Column.GetBool = delegate (string t) { return t == "A" ? true : false ; };
            Tree.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, Tree);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "ORDINAL";
            // The hidden ORDINAL column fixes the display order, so the tree is laid out by the
            // ordinal strings the procedure returns.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            Tree.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, Tree);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "TID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Tree.Columns.Add(Column);
            
            Column = new DGridColumn(DGridColumnType.TextBox, Tree);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            Column.FieldName = "GROUPID";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Tree.Columns.Add(Column);

            // ConnectionOne is passed in because #T lives only in that session.
            Tree.BrowseData = new Dorleno.SQLBrowse(Tree, ConnectionString.Database, "#T", ConnectionOne, null);
            Tree.GetRowColor = RowColor;
            Tree.Start();


            ConnectionTwo = ConnectionString.GetConnection();

            // Ungrouped accounts
            SqlCommand cmd2 = new SqlCommand("CREATE TABLE #TT (TID INT IDENTITY PRIMARY KEY, NAME VARCHAR(100) DEFAULT ''); " +
                "INSERT INTO #TT (NAME) SELECT A.NAME FROM ONEX.ACCOUNT AS A LEFT OUTER JOIN " + 
                (Settings.AccountGrouping == "B" ? "ONEX.ACCOUNTGROUP" : "ONEX.ACCOUNTSGROUP") +" AS G ON " + 
                (Settings.AccountGrouping == "B" ? "A.ACCOUNTGROUP" : "A.ACCOUNTSGROUP") + " = G.ID WHERE " +
                "G.ID IS NULL AND A.TYPE != 'A';", ConnectionTwo);
            // Collects names of accounts whose group ID matches no group row, excluding accounts
            // of TYPE 'A'.
            cmd2.ExecuteNonQuery();

            Column = new DGridColumn(DGridColumnType.TextBox, Ungrouped);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.Width = 300;
            Column.IsSortColumn = true;
            Ungrouped.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, Ungrouped);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "TID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Ungrouped.Columns.Add(Column);

            // ConnectionTwo is passed in for the same reason as ConnectionOne for #T.
            Ungrouped.BrowseData = new Dorleno.SQLBrowse(Ungrouped, ConnectionString.Database, "#TT", ConnectionTwo, null);
            Ungrouped.Start();
        }

        /// <summary>
        /// The GROUPID test comes first, so a row with GROUPID 0 gets the highlight even if its
        /// type is "A". Rows that are neither return null.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow R = (DataRow)o;

            if ((int)R["GROUPID"] == 0)
            {
                GridRowColor.Foreground = Settings.Global.HighlightTextBoxBrush;
                // IsItalic is set on every return because the shared instance keeps whatever the
                // previous row left in it.
                GridRowColor.IsItalic = false;
                return GridRowColor;
            }

            if ((string)R["TYPE"] == "A")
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

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseConnections();
            this.Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            CloseConnections();
            this.Close();
        }

        public void CloseConnections()
        {
            ConnectionString.CloseConnection(ConnectionOne);
            ConnectionString.CloseConnection(ConnectionTwo);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            CloseConnections();
        }
    }
}
