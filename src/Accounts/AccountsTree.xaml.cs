/*
 * Shows the account group tree next to a list of accounts that belong to no existing group. Each
 * grid browses a temporary table: StartGrid fills #T from the tree procedure on one connection and
 * #TT from a query on a second. SQL Server temporary tables live only as long as the connection
 * that created them, so both connections stay open while the window is open. CloseConnections runs
 * on every close path. RowColor styles top-level rows and account rows through one shared colour
 * object.
 */
using Microsoft.Data.SqlClient;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    public partial class AccountsTree : Window
    {
        // Private variables

        private SqlConnection ConnectionOne;
        /// <summary>
        /// ConnectionOne holds #T and this one holds #TT. Closing either drops its table, so both
        /// must stay open until CloseConnections.
        /// </summary>
        private SqlConnection ConnectionTwo;
        /// <summary>
        /// One instance, aimed only at the LONGNAME column, is changed and returned by RowColor for
        /// every styled row.
        /// </summary>
        private DGridRowColor GridRowColor;

        // Constructors

        public AccountsTree()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // Private methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GridRowColor = new();
            GridRowColor.Targets.Add("LONGNAME");

            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // This same connection is passed to the SQLBrowse below, since #T exists only on it.
            ConnectionOne = ConnectionString.GetConnection();

            SqlCommand SelectCommand = new(
            "CREATE TABLE #T (TID INT IDENTITY PRIMARY KEY, ID INT , NAME VARCHAR(100) DEFAULT '', "
            + "GROUPID INT DEFAULT 0, ORDINAL VARCHAR(200) DEFAULT '', LEVEL INT DEFAULT 0, TYPE VARCHAR(1) DEFAULT ''); "
            , ConnectionOne);

            _ = SelectCommand.ExecuteNonQuery();

            // INSERT ... EXEC needs the procedure's result columns in this order: ID, NAME,
            // GROUPID, ORDINAL, LEVEL, TYPE. TID is numbered by the identity column.
            SelectCommand.CommandText = "INSERT INTO #T (ID, NAME, GROUPID, ORDINAL, LEVEL, TYPE) EXEC ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTTREE" : "ACCOUNTSTREE") + ";";

            _ = SelectCommand.ExecuteNonQuery();

            // Indents four spaces per level below the first: LEVEL 3 puts eight spaces before
            // NAME, and LEVEL 1 puts none.
            DGridColumn _LongName = new(DGridColumnType.TextBox, Tree)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "LONGNAME",
                Function = "REPLICATE('    ',(LEVEL - 1)) + NAME",
                Width = 440,
                FillGrid = true
            };
            Tree.Columns.Add(_LongName);

            // The box is ticked only for TYPE "A".
            DGridColumn _IsAccount = new(DGridColumnType.CheckBox, Tree)
            {
                Header = "A",
                Footer = "",
                ToolTip = "Account",
                FieldName = "TYPE",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                GetBool = t =>
                {
                    if (t == "A")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            };
            Tree.Columns.Add(_IsAccount);

            // The hidden ORDINAL column is the sort key, so rows appear in the order the tree
            // procedure assigns.
            DGridColumn _Ordinal = new(DGridColumnType.TextBox, Tree)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "ORDINAL",
                Hidden = true,
                IsSortColumn = true
            };
            Tree.Columns.Add(_Ordinal);

            DGridColumn _ID = new(DGridColumnType.TextBox, Tree)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "TID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            Tree.Columns.Add(_ID);

            DGridColumn _GroupId = new(DGridColumnType.TextBox, Tree)
            {
                DataType = DGridDataType.Integer,
                Header = "GID",
                Footer = "",
                FieldName = "GROUPID",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            Tree.Columns.Add(_GroupId);

            Tree.BrowseData = new SQLBrowse(Tree, ConnectionString.Database, "#T", ConnectionOne, null);
            Tree.GetRowColor = new DGridGetRowColor(RowColor);

            Tree.Start();

            ConnectionTwo = ConnectionString.GetConnection();

            // Takes accounts whose group ID matches no group row (the left join finds nothing) and
            // whose type isn't "A". Only the name is kept, numbered by TID.
            new SqlCommand("CREATE TABLE #TT (TID INT IDENTITY PRIMARY KEY, NAME VARCHAR(100) DEFAULT ''); " +
                             "INSERT INTO #TT (NAME) SELECT A.NAME FROM ONEX.ACCOUNT AS A LEFT OUTER JOIN " +
                             (Settings.AccountGrouping == "B" ? "ONEX.ACCOUNTGROUP" : "ONEX.ACCOUNTSGROUP") + " AS G ON " + (Settings.AccountGrouping == "B" ? "A.ACCOUNTGROUP" : "A.ACCOUNTSGROUP") + " = G.ID WHERE G.ID IS NULL AND A.TYPE != 'A';",
                             ConnectionTwo
                             ).ExecuteNonQuery();

            DGridColumn _Name = new(DGridColumnType.TextBox, Ungrouped)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                Width = 300,
                IsSortColumn = true
            };
            Ungrouped.Columns.Add(_Name);

            DGridColumn _UID = new(DGridColumnType.TextBox, Ungrouped)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "TID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            Ungrouped.Columns.Add(_UID);

            Ungrouped.BrowseData = new SQLBrowse(Ungrouped, ConnectionString.Database, "#TT", ConnectionTwo, null);

            Ungrouped.Start();
        }

        /// <summary>
        /// Rows with GROUPID 0 get the highlight brush in upright text. Type "A" rows inside a
        /// group get the entity colour in italics. All other rows return null and keep the default
        /// style.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            System.Data.DataRow row = (System.Data.DataRow)o;

            string sType = (string)row["TYPE"];
            int iGroup = (int)row["GROUPID"];

            if (iGroup == 0)
            {
                GridRowColor.Foreground = Settings.Global.HighlightTextBoxBrush;
                GridRowColor.IsItalic = false;
                return GridRowColor;
            }
            else
            {
                if (sType == "A")
                {
                    GridRowColor.Foreground = AllColors.EntityNameColor;
                    GridRowColor.IsItalic = true;
                    return GridRowColor;
                }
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
            Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            CloseConnections();
            Close();
        }

        /// <summary>
        /// Close_Click and Window_Close call this before Close, and Window_Closing calls it again,
        /// so it runs however the window is closed.
        /// </summary>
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
