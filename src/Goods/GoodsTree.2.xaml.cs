/*
 * Shows the goods group tree with its goods as one indented list, plus a second list of goods
 * whose group matches no row in ONEX.GOODSGROUP. StartGrid fills the session temp tables #T and
 * #TT on two separate connections, and each grid browses its table through the connection that
 * created it, because a local temp table exists only on the connection that created it. Both
 * connections are therefore kept open for the window's life and closed through CloseConnections
 * from the close button, the close icon and the Closing event.
 */
using System;
using System.Windows;
using System.Data.Common;
using System.ComponentModel;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
	public partial class GoodsTree : Window
	{
		/// <summary>
		/// ConnectionOne holds #T for Tree and ConnectionTwo holds #TT for Ungrouped; each must
		/// stay open while its grid reads.
		/// </summary>
		private SqlConnection ConnectionOne;
		private SqlConnection ConnectionTwo;
		/// <summary>
		/// One row style object is shared and returned by RowColor for every goods or service row.
		/// </summary>
		private DGridRowColor GridRowColor;

		public GoodsTree()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.GridRowColor = new DGridRowColor();
			this.GridRowColor.Targets.Add("LONGNAME");
			try {
				this.StartGrid();
			}
			catch (Exception x) {
				ExceptionMessage.ShowError(x, this.Title);
			}
			this.PushFocus();
		}

		public void StartGrid()
		{
			this.ConnectionOne = ConnectionString.GetConnection();
			// TID gives each tree row its own key, and ORDINAL is the text the tree is sorted by.
			var Command = new SqlCommand("CREATE TABLE #T (TID INT IDENTITY PRIMARY KEY, ID INT , NAME VARCHAR(100) DEFAULT '', GROUPID INT DEFAULT 0, ORDINAL VARCHAR(200) DEFAULT '', LEVEL INT DEFAULT 0, TYPE VARCHAR(1) DEFAULT ''); ", this.ConnectionOne) as DbCommand;
			Command.ExecuteNonQuery();

			// The procedure's result columns must come in the order of this insert list.
			Command.CommandText = "INSERT INTO #T (ID, NAME, GROUPID, ORDINAL, LEVEL, TYPE) EXEC ONEX.GOODSTREE;";
			Command.ExecuteNonQuery();

			var N = new DGridColumn(DGridColumnType.TextBox, this.Tree);
			N.DataType = DGridDataType.String;
			N.Header = "Particulars";
			N.Footer = "";
			N.FieldName = "LONGNAME";
			// Each level past the first adds four spaces of indent, so LEVEL 3 gives eight leading
			// spaces.
			N.Function = @"REPLICATE('    ',(LEVEL - 1)) + NAME";
			N.Width = 440;
			N.FillGrid = true;
			this.Tree.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.IconBox, this.Tree);
			N.Header = "T";
			N.Footer = "";
			N.ToolTip = "Goods or Service";
			N.FieldName = "ICON";
			N.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
			N.HorizontalContentAlignment = HorizontalAlignment.Center;
			this.Tree.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.Tree);
			N.DataType = DGridDataType.String;
			N.Header = "Name";
			N.Footer = "";
			N.FieldName = "ORDINAL";
			// Hidden, but as the sort column it fixes the display order from the procedure's
			// ORDINAL strings.
			N.IsSortColumn = true;
			N.Hidden = true;
			this.Tree.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.Tree);
			N.DataType = DGridDataType.Integer;
			N.Header = "ID";
			N.Footer = "";
			N.FieldName = "TID";
			N.IsPrimaryKey = true;
			N.Hidden = true;
			N.HorizontalContentAlignment = HorizontalAlignment.Right;
			this.Tree.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.Tree);
			N.DataType = DGridDataType.Integer;
			N.Header = "GID";
			N.Footer = "";
			N.FieldName = "GROUPID";
			N.Hidden = true;
			N.HorizontalContentAlignment = HorizontalAlignment.Right;
			this.Tree.Columns.Add(N);

			this.Tree.BrowseData = new SQLBrowse(this.Tree, ConnectionString.Database, "#T", this.ConnectionOne, null);
			this.Tree.GetRowColor = this.RowColor;
			this.Tree.Start();

			this.ConnectionTwo = ConnectionString.GetConnection();
			// The left join keeps goods with no matching group row, so #TT holds goods whose
			// GOODSGROUP is null or points to a missing group.
			Command = new SqlCommand("CREATE TABLE #TT (TID INT IDENTITY PRIMARY KEY, NAME VARCHAR(100) DEFAULT ''); INSERT INTO #TT (NAME) SELECT G.NAME FROM ONEX.GOODS AS G LEFT OUTER JOIN ONEX.GOODSGROUP AS X ON G.GOODSGROUP = X.ID WHERE X.ID IS NULL;", this.ConnectionTwo) as DbCommand;
			Command.ExecuteNonQuery();

			N = new DGridColumn(DGridColumnType.TextBox, this.Ungrouped);
			N.DataType = DGridDataType.String;
			N.Header = "Name";
			N.Footer = "";
			N.FieldName = "NAME";
			N.Width = 300;
			N.IsSortColumn = true;
			this.Ungrouped.Columns.Add(N);

			N = new DGridColumn(DGridColumnType.TextBox, this.Ungrouped);
			N.DataType = DGridDataType.Integer;
			N.Header = "ID";
			N.Footer = "";
			N.FieldName = "TID";
			N.IsPrimaryKey = true;
			N.Hidden = true;
			N.HorizontalContentAlignment = HorizontalAlignment.Right;
			this.Ungrouped.Columns.Add(N);

			this.Ungrouped.BrowseData = new SQLBrowse(this.Ungrouped, ConnectionString.Database, "#TT", this.ConnectionTwo, null);
			this.Ungrouped.Start();
		}

		public DGridRowColor RowColor(object o, DGridColumn column)
		{
			var DataRow = (System.Data.DataRow)o;
			// Goods and service rows are drawn italic in the entity name colour; group rows, whose
			// ICON is 'None', return null.
			if ((string)DataRow["ICON"] == "Goods" || (string)DataRow["ICON"] == "Service") {
				this.GridRowColor.Foreground = AllColors.EntityNameColor;
				this.GridRowColor.IsItalic = true;
				return this.GridRowColor;
			}
			return null;
		}

		private void PushFocus()
		{
			this.Tree.Focus();
		}

		private void CloseConnections()
		{
			// Close_Click and Window_Close call this and then Close, which raises Closing and
			// calls it again, so each connection is passed to CloseConnection twice on those
			// paths.
			ConnectionString.CloseConnection(this.ConnectionOne);
			ConnectionString.CloseConnection(this.ConnectionTwo);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.CloseConnections();
			this.Close();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			this.CloseConnections();
		}

		private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.CloseConnections();
			this.Close();
		}
	}
}
