/*
 * Models the lines of a text print form kept in a shared list, where SetAsBodyRow makes one line a
 * body row that spans several printed rows. Each object keeps a reference to its list. Every add,
 * insert, delete or body-row change renumbers the whole list, so Row holds each line's first
 * printed row. Every element must be a TextFormObject, because the loops cast each one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Dorleno
{
    public class TextFormObject
    {
        /// <summary>
        /// Shared with every other line of the same form; ReNumber and the body-row methods walk
        /// all of it.
        /// </summary>
        public List<object> List;
        public string Line { get; set; } = "";
        public int Row { get; set; }
        public string Body { get; set; } = "N";
        public int Rows { get; set; }

        public static TextFormObject AddObject(List<object> list)
        {
            var t = new TextFormObject() { List = list };
            list.Add(t);
            t.ReNumber();
            return t;
        }

        public static TextFormObject InsertObject(List<object> list, int Index)
        {
            var t = new TextFormObject() { List = list };
            list.Insert(Index, t);
            t.ReNumber();
            return t;
        }

        /// <summary>
        /// Removes O by reference and returns the index to select next: the same index, or the
        /// previous one when the last item was removed. Deleting the only item, or an object not in
        /// the list, returns -1.
        /// </summary>
        public static int DeleteObject(List<object> list, object O)
        {
            int Deleted = -1;
            for (int i = 0; i < list.Count; i++)
            {
                var o = list[i];
                if (o == O)
                {
                    Deleted = i;
                    list.Remove(O);
                    break;
                }
            }
            //  Renumber
            if (list.Count > 0)
            {
                if (Deleted >= list.Count)
                    Deleted--;
                // Since all elements share the list, any of them can renumber it; the first one is
                // used.
                var t = (TextFormObject)list[0];
                t.ReNumber();
            }
            else
                Deleted = -1;
            return Deleted;
        }

        /// <summary>
        /// Ordinary lines take one row each and the body line takes Rows rows: lines N, then Y with
        /// Rows 3, then N get rows 1, 2 and 5.
        /// </summary>
        public void ReNumber()
        {
            int NextRow = 1;
            for (int i = 0; i < List.Count; i++)
            {
                var o = List[i];
                var t = (TextFormObject)o;
                if (t.Body == "N")
                    t.Row = NextRow++;
                else
                {
                    t.Row = NextRow;
                    NextRow += t.Rows;
                }
            }
        }

        public void SetAsBodyRow()
        {
            // Body status is cleared from every line first, so only this line ends up as the body
            // row, starting with a span of one row.
            for (int i = 0; i < List.Count; i++)
            {
                var o = List[i];
                var t = (TextFormObject)o;
                t.Body = "N";
                t.Rows = 0;
            }
            Body = "Y";
            Rows = 1;
            ReNumber();
        }

        public void RemoveAsBodyRow()
        {
            for (int i = 0; i < List.Count; i++)
            {
                var o = List[i];
                var t = (TextFormObject)o;
                t.Body = "N";
                t.Rows = 0;
            }
            ReNumber();
        }

        public void SetRows(int rows)
        {
            // Ignored unless this line is the body row.
            if (Body == "Y")
            {
                Rows = rows;
                ReNumber();
            }
        }

        public void WriteData(DataTable T, bool NoPageBreak)
        {
            DataRow Row = PrintData.AddDocumentTableRow(T);
            Row["LINE"] = Line;
            Row["BODY"] = Body;
            Row["ROWS"] = Rows;
            // The flag is stored inverted: NoPageBreak true writes N.
            Row["PAGEBREAK"] = NoPageBreak ? "N" : "Y";
        }

        public void ReadData(DataRow R)
        {
            // Row and the page-break flag are not restored here; Row is set only by ReNumber.
            Line = (string)R["LINE"];
            Body = (string)R["BODY"];
            Rows = (int)R["ROWS"];
        }
    }
}
