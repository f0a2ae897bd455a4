/*
 * Sets up a second grid for sound-alike name searches over the same table as a source grid. The
 * constructor picks the source grid's sort and primary-key columns. StartGrid copies those two
 * into the target grid, gives it its own SQLBrowse on the same database, table, connection and
 * where set, and starts it. FindName then filters that grid by SOUNDEX match; it does nothing
 * until StartGrid has succeeded.
 */
using System;

namespace Dorleno
{
    public class SoundexParams
    {
        public static string SoundexKey = "SOUNDEX";
        public string Header { get; set; }
        public DGrid SourceGrid;
        public DGridColumn PrimaryKey;
        public DGridColumn SortColumn;
        public bool Started;

        public SoundexParams(DGrid sourceGrid)
        {
            SourceGrid = sourceGrid;

            foreach (DGridColumn C in SourceGrid.Columns)
            {
                // If several columns are flagged, the last one wins. With none, the fields stay
                // null and StartGrid fails into SQLError.
                if (C.IsSortColumn) 
                { 
                    SortColumn = C;
                    Header = C.Header;
                }

                if (C.IsPrimaryKey) { PrimaryKey = C; }
            }
        }

        public void StartGrid(DGrid Grid)
        {
            try
            {
                DGridColumn SC = new DGridColumn(DGridColumnType.TextBox, Grid);
                
                SC.DataType = SortColumn.DataType;
                SC.Header = SortColumn.Header;
                SC.Footer = SortColumn.Footer;
                SC.FieldName = SortColumn.FieldName;
                SC.FillGrid = true;
                SC.ColumnID = "N";
                SC.IsSortColumn = true;
                SC.HorizontalContentAlignment = SortColumn.HorizontalContentAlignment;
                Grid.Columns.Add(SC);

                DGridColumn PC = new DGridColumn(DGridColumnType.TextBox, Grid);
                PC.DataType = PrimaryKey.DataType;
                PC.Header = PrimaryKey.Header;
                PC.Footer = PrimaryKey.Footer;
                PC.FieldName = PrimaryKey.FieldName;
                PC.FormatString = PrimaryKey.FormatString;
                PC.ColumnID = "P";
                PC.IsPrimaryKey = true;
                PC.HorizontalContentAlignment = PrimaryKey.HorizontalContentAlignment;
                Grid.Columns.Add(PC);

                // Rows are ordered by the copied sort column, whose ColumnID is N.
                Grid.ColumnOrder = "N";

                SQLBrowse SB = (SQLBrowse)SourceGrid.BrowseData;
                Grid.BrowseData = new SQLBrowse(Grid, SB.DataBase, SB.TableName, SB.Connection, SB.WhereSet);
                Grid.Start();

                Started = true;

            }
            catch (Exception Ex) { Grid.SQLError(Ex); }
        }

        public void FindName(string Name, DGrid Grid)
        {
            if (Started)
            {
                try
                {
                    // An empty name removes the filter keyed SOUNDEX. Otherwise that filter is
                    // set, with quotes doubled, so it's becomes SOUNDEX('it''s').
                    if (String.IsNullOrEmpty(Name))
                    {
                        Grid.RemoveWhere(SoundexKey, true);
                    }
                    else 
                    {
                        Grid.AddWhere(SoundexKey, "SOUNDEXCODE = SOUNDEX('" + Name.Replace("'", "''") + "')");
                    }

                    Grid.Reset();
                }
                catch (Exception Ex) { Grid.SQLError(Ex); }
            }

        }
    }
}
