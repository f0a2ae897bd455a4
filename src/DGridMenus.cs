/*
 * Supports DGrid record navigation and searching. DGridRedraw works out which row, key and name
 * the grid should select after a refresh, insert or delete, falling back to neighbouring rows when
 * the record is gone. SoundexParams copies the source grid's sort and primary key columns into a
 * second grid, then filters that grid by SQL SOUNDEX on a typed name. DGridSQLParam carries a
 * single typed parameter value for a named column.
 */
namespace Dorleno
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public class DGridRedraw
	{
		public string Key = "";
		public string Name = "";
		public int Row;
		public DGridRedrawReason Reason = DGridRedrawReason.Refresh;
		public DGridRedrawAction Action;

		private DGrid Grid;
		private SQLBrowse BrowseData;

		/// <summary>
		/// Row comes from the grid's current row. For Refresh and Delete, the name and key are read
		/// from that row of the browse table, overriding the key argument. Search skips Initialize,
		/// leaving Name empty and Action at its default.
		/// </summary>
		public DGridRedraw(DGrid grid, string key = "", DGridRedrawReason reason = DGridRedrawReason.Refresh)
		{
			this.Grid = grid;
			this.BrowseData = (SQLBrowse)this.Grid.BrowseData;
			this.Key = key;
			this.Reason = reason;
			this.Row = this.Grid.CurrentRow;

			if(this.Reason == DGridRedrawReason.Refresh || this.Reason == DGridRedrawReason.Delete)
			{
				var Current = this.BrowseData.Table.Rows[this.Row];
				this.Name = (string)Current[this.BrowseData.SortColumn];
				this.Key = Current[this.BrowseData.PrimaryKey].ToString();
			}

			if(this.Reason != DGridRedrawReason.Search)
				this.Initialize();
		}

		public void Initialize()
		{
			// Insert and Refresh look the name up again by key; an empty result means no record
			// with that key exists.
			if(this.Reason == DGridRedrawReason.Insert || this.Reason == DGridRedrawReason.Refresh)
				this.Name = this.BrowseData.GetName(this.Key);

			if(this.Reason == DGridRedrawReason.Insert)
			{
				// A missing inserted record leaves nothing to select; otherwise the target row
				// moves one below the current row, unless the current row is the grid's last row.
				if(string.IsNullOrEmpty(this.Name))
					this.Action = DGridRedrawAction.DoNothing;
				else if(this.BrowseData.Rows > 0 && this.Grid.CurrentRow < this.Grid.Rows-1)
					this.Row = this.Grid.CurrentRow+1;
			}

			// A refreshed record that can no longer be found is handled as a deletion.
			if(this.Reason == DGridRedrawReason.Refresh && string.IsNullOrEmpty(this.Name))
				this.Reason = DGridRedrawReason.Delete;

			if(this.Reason == DGridRedrawReason.Delete)
			{
				// Selection moves to the row after the deleted one, else the one before. For
				// example, with 10 browse rows, row 3 picks row 4 and row 9 picks row 8. With only
				// row 0 left, the browse object fills this instance through GetPreviousRow.
				if(this.Row+1 < this.BrowseData.Rows)
				{
					var Next = this.BrowseData.Table.Rows[this.Row+1];
					this.Name = (string)Next[this.BrowseData.SortColumn];
					this.Key = Next[this.BrowseData.PrimaryKey].ToString();
				}
				else if(this.Row > 0)
				{
					var Previous = this.BrowseData.Table.Rows[this.Row-1];
					this.Name = (string)Previous[this.BrowseData.SortColumn];
					this.Key = Previous[this.BrowseData.PrimaryKey].ToString();
				}
				else
					this.BrowseData.GetPreviousRow(this);
			}
		}
	}

	public class SoundexParams
	{
		public DGrid SourceGrid;

		public DGridColumn PrimaryKey;
		public DGridColumn SortColumn;

		/// <summary>
		/// Set only after StartGrid finishes without an exception; FindName does nothing until
		/// then.
		/// </summary>
		public bool Started = false;

		/// <summary>
		/// Names the filter in the grid's where set, so each search replaces the previous one and
		/// an empty search can remove it.
		/// </summary>
		public static string SoundexKey = "SOUNDEX";

		public string Header {get; set;}

		/// <summary>
		/// If several columns are flagged, the last sort column and the last primary key in column
		/// order win.
		/// </summary>
		public SoundexParams(DGrid sourceGrid)
		{
			this.SourceGrid = sourceGrid;
			foreach(DGridColumn C in this.SourceGrid.Columns)
			{
				if(C.IsSortColumn)
				{
					this.SortColumn = C;
					this.Header = C.Header;
				}

				if(C.IsPrimaryKey)
					this.PrimaryKey = C;
			}
		}

		public void StartGrid(DGrid Grid)
		{
			try
			{
				// The search grid gets two text columns copied from the source grid: the sort
				// column with ID "N" and the primary key with ID "P", and it is ordered by "N".
				var SC = new DGridColumn(DGridColumnType.TextBox, Grid);
				SC.DataType = this.SortColumn.DataType;
				SC.Header = this.SortColumn.Header;
				SC.Footer = this.SortColumn.Footer;
				SC.FieldName = this.SortColumn.FieldName;
				SC.FillGrid = true;
				SC.ColumnID = "N";
				SC.IsSortColumn = true;
				SC.HorizontalContentAlignment = this.SortColumn.HorizontalContentAlignment;
				Grid.Columns.Add(SC);

				var PK = new DGridColumn(DGridColumnType.TextBox, Grid);
				PK.DataType = this.PrimaryKey.DataType;
				PK.Header = this.PrimaryKey.Header;
				PK.Footer = this.PrimaryKey.Footer;
				PK.FieldName = this.PrimaryKey.FieldName;
				PK.FormatString = this.PrimaryKey.FormatString;
				PK.ColumnID = "P";
				PK.IsPrimaryKey = true;
				PK.HorizontalContentAlignment = this.PrimaryKey.HorizontalContentAlignment;
				Grid.Columns.Add(PK);

				Grid.ColumnOrder = "N";

				var T = (SQLBrowse)this.SourceGrid.BrowseData;
				// The new browse reads the same database, table, connection and where set as the
				// source grid.
				Grid.BrowseData = new SQLBrowse(Grid, T.DataBase, T.TableName, T.Connection, T.WhereSet);
				Grid.Start();

				this.Started = true;
			}
			catch(System.Exception ex) {Grid.SQLError(ex);}
		}

		public void FindName(string Name, DGrid Grid)
		{
			if(this.Started)
				try
				{
					// An empty name drops the filter. Otherwise rows are matched where SOUNDEXCODE
					// equals the SQL SOUNDEX of the name, with single quotes doubled inside the
					// literal. Reset reloads the grid in both cases.
					if(string.IsNullOrEmpty(Name))
						Grid.RemoveWhere(SoundexKey, true);
					else
						Grid.AddWhere(SoundexKey, "SOUNDEXCODE = SOUNDEX('"+Name.Replace("'", "''")+"')");

					Grid.Reset();
				}
				catch(System.Exception ex) {Grid.SQLError(ex);}
		}
	}

	/// <summary>
	/// Each typed setter also records its type, so the last property set decides GridDataType.
	/// </summary>
	public class DGridSQLParam
	{
		public DGridDataType GridDataType = DGridDataType.String;
		public string ColumnName = "";
		private char c = 'A';
		public char C
		{
			get {return this.c;}
			set {this.c = value; this.GridDataType = DGridDataType.Char;}
		}
		private string s = "";
		public string S
		{
			get {return this.s;}
			set {this.s = value; this.GridDataType = DGridDataType.String;}
		}
		private int i = 0;
		public int I
		{
			get {return this.i;}
			set {this.i = value; this.GridDataType = DGridDataType.Integer;}
		}
		private decimal m = 0;
		public decimal M
		{
			get {return this.m;}
			set {this.m = value; this.GridDataType = DGridDataType.Decimal;}
		}
		/// <summary>
		/// Defaults to the time the object is created.
		/// </summary>
		private System.DateTime d = System.DateTime.Now;
		public System.DateTime D
		{
			get {return this.d;}
			set {this.d = value; this.GridDataType = DGridDataType.DateTime;}
		}

		public DGridSQLParam(string columnName)
		{
			this.ColumnName = columnName;
		}
	}
}
