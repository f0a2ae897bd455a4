/*
 * Decides where a grid should land after a redraw, as a Row index plus the Key and Name of that
 * record. The constructor reads the current row and, for Refresh or Delete, that row's sort-column
 * value and primary key. Initialize then checks the record through BrowseData and moves the target
 * when the record was deleted or newly added. With Search, the constructor skips Initialize.
 */
using System;
using System.Data;

namespace Dorleno
{
    public class DGridRedraw
    {
        public int Row;
        public string Key = "";
        public string Name = "";
        public DGridRedrawAction Action;
        public DGridRedrawReason Reason = DGridRedrawReason.Refresh;

        private DGrid Grid;
        private SQLBrowse BrowseData;

        public DGridRedraw(DGrid grid, string key = "", DGridRedrawReason reason = DGridRedrawReason.Refresh)
        {
            Grid = grid;
            BrowseData = (SQLBrowse)Grid.BrowseData;
            Key = key;
            Reason = reason;
            Row = Grid.CurrentRow;

            if (Reason == DGridRedrawReason.Refresh || Reason == DGridRedrawReason.Delete)
            {
                DataRow R = BrowseData.Table.Rows[Row];

                Name = (string)R[BrowseData.SortColumn];
                Key = R[BrowseData.PrimaryKey].ToString();
            }

            if (Reason != DGridRedrawReason.Search) 
            {
                Initialize();
            }
        }

        public void Initialize()
        {
            if (Reason == DGridRedrawReason.New || Reason == DGridRedrawReason.Refresh) 
            {
                Name = BrowseData.GetName(Key);
            }

            if (Reason == DGridRedrawReason.New)
            {
                if (string.IsNullOrEmpty(Name)) 
                {
                    Action = DGridRedrawAction.DoNothing;
                } 
                else
                {
                    // CurrentRow 3 with Grid.Rows 10 gives Row 4; on the last grid row, Row stays
                    // where it is.
                    if (BrowseData.Rows > 0 && Grid.CurrentRow < (Grid.Rows - 1))
                    {
                        Row = Grid.CurrentRow + 1; //CurrentRow is zero based
                    }
                }
            }

            // An empty name on Refresh means the record is gone, so it is handled as a Delete
            // below.
            if (Reason == DGridRedrawReason.Refresh && string.IsNullOrEmpty(Name))
            {
                Reason = DGridRedrawReason.Delete;
            }

            // The next row is preferred, then the previous one: with Row 9 of 10 rows, row 8 is
            // taken; with no neighbour, GetPreviousRow receives this object.
            if (Reason == DGridRedrawReason.Delete)
            {
                if (Row + 1 < BrowseData.Rows)
                {
                    DataRow R = BrowseData.Table.Rows[Row + 1];

                    Name = (string)R[BrowseData.SortColumn];
                    Key = R[BrowseData.PrimaryKey].ToString();
                    return;
                }

                if (Row > 0)
                {
                    DataRow R = BrowseData.Table.Rows[Row - 1];

                    Name = (string)R[BrowseData.SortColumn];
                    Key = R[BrowseData.PrimaryKey].ToString();
                    return;
                }

                BrowseData.GetPreviousRow(this);
            }
        }
    }
}
