/*
 * Maps a scrolling grid window onto a data source and moves a cursor through it. Browse sets out
 * the contract with inert defaults. BrowseTable implements it over a DataTable, and BrowseList
 * reuses that navigation over a List<object> by overriding Rows, HasRows and the per-cell readers.
 * Two cursors are kept in step: CurrentRow indexes the data and Grid.CurrentRow indexes the
 * visible grid row, so CurrentRow - Grid.CurrentRow is the data index shown in the grid's first
 * row. Every read by visible row goes through that offset, and the moves update both cursors
 * before the grid redraws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.Arm;
using System.Windows;

namespace Dorleno
{
    /// <summary>
    /// Base browse whose members return zero, false or null, so a grid bound to it shows no rows
    /// and refuses every move until a subclass overrides them.
    /// </summary>
    public class Browse
    {
        /// <summary>
        /// Index of the current item in the data source, as opposed to Grid.CurrentRow, which is
        /// the highlighted row inside the visible window.
        /// </summary>
        public int CurrentRow;
        public DGrid Grid;
        public BrowseSource BrowseSource;

        /// <summary>
        /// Retourne le nombre de Rows
        /// </summary>
        public virtual int Rows
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Retourne true si on a des lignes
        /// </summary>
        public virtual bool HasRows
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne la ligne courante
        /// </summary>
        public virtual DataRow? CurrentDataRow
        {
            get
            {
                return null;
            }
        }


        public virtual bool SetRow(int Row)
        {
            return false;
        }
        public virtual DataRow? GetRow(int Row)
        {
            return null;
        }

        /// <summary>
        /// The base readers return true, which the overrides use to mean the requested row is
        /// outside the data, so an unbound browse reports every cell as missing.
        /// </summary>
        public virtual bool GetString(string fieldName, int row, ref string? StringData, ref bool IsNull)
        {
            return true;
        }
        public virtual bool GetInteger(string fieldName, int row, ref int IntegerData, ref bool IsNull)
        {
            return true;
        }
        public virtual bool GetDecimal(string fieldName, int row, ref decimal DecimalData, ref bool IsNull)
        {
            return true;
        }
        public virtual bool GetDateTime(string fieldName, int row, ref DateTime DateTimeData, ref bool IsNull)
        {
            return true;
        }
        public virtual bool IsDesiredRow(int row, DGridIsDesiredRow? dGridIsDesiredRow)
        {
            return false;
        }
        public virtual DGridRowColor? GetRowColor(int row, DGridColumn? column, DGridGetRowColor? dGridGetRowColor)
        {
            return null;
        }
        public virtual bool Reset()
        {
            return false;

        }
        public virtual bool Up()
        {
            return false;

        }
        public virtual bool Down()
        {
            return false;

        }
        public virtual bool PageUp(bool FromBottom = false)
        {
            return false;

        }
        public virtual bool PageDown()
        {
            return false;

        }
        public virtual bool Top()
        {
            return false;

        }
        public virtual bool Bottom()
        {
            return false;

        }
        public virtual bool Right()
        {
            return false;

        }
        public virtual bool Left()
        {
            return false;

        }
        public virtual bool Home()
        {
            return false;

        }
        public virtual bool End()
        {
            return false;

        }
    }

    /// <summary>
    /// Browse over a DataTable; the navigation methods here are also inherited unchanged by
    /// BrowseList, which only swaps the row count and cell access.
    /// </summary>
    public class BrowseTable : Browse
    {
        public DataTable Table;

        #region Properties
        /// <summary>
        /// Retourne le nombre de Rows
        /// </summary>
        public override int Rows
        {
            get
            {
                return Table.Rows.Count;
            }
        }

        /// <summary>
        /// Retourne true si on a des lignes
        /// </summary>
        public override bool HasRows
        {
            get
            {
                return this.Rows > 0;
            }
        }

        /// <summary>
        /// Retourne la ligne courante
        /// </summary>
        public override DataRow CurrentDataRow
        {
            get
            {
                return this.Table.Rows[CurrentRow];
            }
        }

        /// <summary>
        /// Retourne la ligne courante de la Grid
        /// </summary>
        public int GridCurrentRow
        {
            get
            {
                return this.Grid.CurrentRow;
            }
        }

        /// <summary>
        /// Retourne la colonne courante de la Grid
        /// </summary>
        public int GridCurrentColumn
        {
            get
            {
                return this.Grid.CurrentColumn;
            }
        }

        /// <summary>
        /// Retourne true si on est sur la dernière ligne
        /// </summary>
        public bool IsLastRow
        {
            get
            {
                // With 5 rows, CurrentRow 4 gives 4+1 == 5, so this is true; an empty table is
                // never on its last row.
                return this.HasRows && this.CurrentRow+1 == this.Rows;
            }
        }

        /// <summary>
        /// Retourne true si on est sur la première ligne
        /// </summary>
        public bool IsFirstRow
        {
            get
            {
                return this.HasRows && this.CurrentRow == 0;
            }
        }
        #endregion

        #region BrowseTable

        /// <summary>
        /// Crée un browse pour une présentation en mode Table DataTable
        /// </summary>
        public BrowseTable(DGrid grid, DataTable table)
        {
            this.Grid = grid;
            this.Table = table;
            BrowseSource = BrowseSource.Table;
        }
        #endregion

        #region Functions

        /// <summary>
        /// Positionne une ligne du Browse
        /// </summary>
        public override bool SetRow(int row)
        {
            // Translates a visible grid row into a data index: with the grid cursor on visible row
            // 3 over data row 10, visible row 5 gives 5 - 3 + 10 = 12.
            int P = row - Grid.CurrentRow + CurrentRow;
            if (this.Rows > 0 && P < Rows)
            {
                CurrentRow = P;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne une ligne du Browse
        /// </summary>
        public override DataRow? GetRow(int Row)
        {
            // Same visible-to-data translation as SetRow; a row beyond the data yields null, which
            // lets the grid paint empty lines below the last row.
            int P = Row - Grid.CurrentRow + CurrentRow;
            if (this.Rows > 0 && P < Rows)
            {
                return this.Table.Rows[P];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Retourne une Data string d'une ligne
        /// sans changer la ligne courante
        /// </summary>
        public override bool GetString(string fieldName, int row, ref string? StringData, ref bool IsNull)
        {
            // Cleared first so a caller reusing its flag does not keep a stale null from a
            // previous cell.
            IsNull = false;
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                // A database NULL is reported through IsNull and leaves StringData untouched; the
                // cast below expects the column to hold strings.
                if (this.Table.Rows[P][fieldName] != DBNull.Value)
                {
                    StringData = (string)this.Table.Rows[P][fieldName];
                }
                else
                {
                    IsNull = true;
                }
                // False means the row existed and the out values are meaningful; true means the
                // visible row maps past the end of the table.
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Retourne une Data integer d'une ligne
        /// sans changer la ligne courante
        /// </summary>
        public override bool GetInteger(string fieldName, int row, ref int IntegerData, ref bool IsNull)
        {
            IsNull = false;
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                if (this.Table.Rows[P][fieldName] != DBNull.Value)
                {
                    // The cast requires the stored value to be a boxed int; any other numeric type
                    // in the column throws.
                    IntegerData = (int)this.Table.Rows[P][fieldName];
                }
                else
                {
                    IsNull = true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Retourne une Data date d'une ligne
        /// sans changer la ligne courante
        /// </summary>
        public override bool GetDateTime(string fieldName, int row, ref DateTime DateTimeData, ref bool IsNull)
        {
            IsNull = false;
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                if (this.Table.Rows[P][fieldName] != DBNull.Value)
                {
                    // The cast requires the column to store DateTime values.
                    DateTimeData = (DateTime)this.Table.Rows[P][fieldName];
                }
                else
                {
                    IsNull = true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Retourne une Data decimale d'une ligne
        /// sans changer la ligne courante
        /// </summary>
        public override bool GetDecimal(string fieldName, int row, ref decimal DecimalData, ref bool IsNull)
        {
            IsNull = false;
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                if (this.Table.Rows[P][fieldName] != DBNull.Value)
                {
                    // The cast requires the column to store decimal values.
                    DecimalData = (decimal)this.Table.Rows[P][fieldName];
                }
                else
                {
                    IsNull = true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Retourne true si la ligne passe la verification externe pour une DataRow d'une DataTable
        /// </summary>
        public override bool IsDesiredRow(int row, DGridIsDesiredRow dGridIsDesiredRow)
        {
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                // The caller's predicate decides; rows past the data are never desired.
                return dGridIsDesiredRow(Table.Rows[P]);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne le type de présentation d'une ligne si applicable pour une DataRow d'une DataTable
        /// </summary>
        public override DGridRowColor GetRowColor(int row, DGridColumn column, DGridGetRowColor dGridGetRowColor)
        {
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {

                // The caller's delegate chooses the colouring from the DataRow and column; null
                // means no special colouring, which is also the answer for rows past the data.
                return dGridGetRowColor(Table.Rows[P], column);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Retourne à la première ligne 
        /// </summary>
        public override bool Reset()
        {
            // Both cursors go to zero so the window starts at the first data row; on an empty
            // table nothing changes and false is returned.
            bool Result = false;
            if (HasRows)
            {
                CurrentRow = 0;
                Grid.CurrentRow = 0;
                Result = true;
            }
            return Result;
        }

        /// <summary>
        /// Retourne false si dernière ligne 
        /// </summary>
        public override bool Down()
        {
            // The data cursor always advances one row, but the grid cursor only moves while it is
            // above the last visible row; after that the window scrolls under a fixed highlight.
            if (Rows > 0 && CurrentRow < Rows - 1)
            {
                CurrentRow += 1;
                if (Grid.CurrentRow < Grid.Rows - 1)
                {
                    Grid.CurrentRow += 1;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne false si première ligne 
        /// </summary>
        public override bool Up()
        {
            // Mirror of Down: once the highlight sits on the first visible row, further moves
            // scroll the window up instead of moving the highlight.
            if (Rows > 0 && CurrentRow > 0)
            {
                CurrentRow -= 1;
                if (Grid.CurrentRow > 0)
                {
                    Grid.CurrentRow -= 1;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne false si dernière colonne 
        /// </summary>
        public override bool Right()
        {
            // Column moves are refused on an empty source even though they only touch the grid's
            // column cursor.
            if (Rows > 0)
            {
                // The column cursor ranges over Grid.ActiveColumns, so with 4 active columns it
                // stops at index 3.
                if (Grid.CurrentColumn < Grid.ActiveColumns.Count - 1)
                {
                    Grid.CurrentColumn += 1;
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne false si première colonne 
        /// </summary>
        public override bool Left()
        {
            if (Rows > 0)
            {
                if (Grid.CurrentColumn > 0)
                {
                    Grid.CurrentColumn -= 1;
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne false si première colonne 
        /// </summary>
        public override bool Home()
        {
            // Returns false when already on column 0, so callers can tell whether anything moved.
            if (Rows > 0)
            {
                if (Grid.CurrentColumn > 0)
                {
                    Grid.CurrentColumn = 0;
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne false si dernière colonne 
        /// </summary>
        public override bool End()
        {
            if (Rows > 0)
            {
                // Jumps straight to the last active column; with 4 active columns the cursor
                // becomes 3.
                if (Grid.CurrentColumn < Grid.ActiveColumns.Count - 1)
                {
                    Grid.CurrentColumn = Grid.ActiveColumns.Count -1;
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne false si dernière ligne 
        /// </summary>
        public override bool PageDown()
        {
            // P is the last data index; PageDown is refused when already there.
            int P = Rows - 1;
            if (this.Rows > 0 && this.CurrentRow < P)
            {
                // A full page fits: the data cursor moves by the grid height and the grid cursor
                // stays put, so the window scrolls by one page. With 50 rows and a 10-row grid,
                // CurrentRow 20 becomes 30.
                if (this.CurrentRow + this.Grid.Rows <= P)
                {
                    this.CurrentRow += this.Grid.Rows;
                }
                else
                {
                    // StartRow and EndRow are the data indexes currently shown in the first and
                    // last visible rows.
                    var StartRow = this.CurrentRow - this.Grid.CurrentRow;
                    var EndRow   = this.CurrentRow + (this.Grid.Rows - this.Grid.CurrentRow - 1);
                    // When the last data row is already within the window, only the highlight
                    // moves: CurrentRow 45 on visible row 4 gives StartRow 41, EndRow 50, so the
                    // grid cursor becomes 49 - 41 = 8.
                    if (EndRow >= P)
                    {
                        this.Grid.CurrentRow = P - StartRow;
                    }
                    else
                    {
                        // Otherwise the grid cursor is set from how far the last data row lies
                        // beyond EndRow: CurrentRow 40 on visible row 5 of a 10-row grid gives
                        // EndRow 44, so the grid cursor becomes 49 - 44 - 1 = 4.
                        this.Grid.CurrentRow = P - EndRow - 1;
                    }
                    this.CurrentRow = P;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retourne false si première ligne 
        /// </summary>
        public override bool PageUp(bool FromBottom = false)
        {
            bool Result = false;
            if (Rows > 0)
            {
                if (!FromBottom)
                {
                    if (this.CurrentRow > 0)
                    {
                        // Moving back a full page is only done when it keeps CurrentRow -
                        // Grid.CurrentRow at zero or more, i.e. the window never starts before
                        // data row 0. CurrentRow 30 on a 10-row grid with the cursor on visible
                        // row 4 becomes 20.
                        if (this.CurrentRow - this.Grid.Rows >= Grid.CurrentRow)
                        {
                            this.CurrentRow -= this.Grid.Rows;
                        }
                        else
                        {
                            // Too close to the top for a full page, so both cursors snap to the
                            // first row.
                            this.Grid.CurrentRow = 0;
                            this.CurrentRow = 0;
                        }
                        Result = true;
                    }
                }
                else
                {
                    // FromBottom jumps to the last data row and puts the highlight as low as the
                    // data allows: 5 rows in a 10-row grid put it on visible row 4, 50 rows on
                    // visible row 9.
                    this.CurrentRow = this.Rows -1;
                    this.Grid.CurrentRow = Math.Min(this.Rows, this.Grid.Rows) - 1;
                    Result = true;
                }
            }
            return Result;

        }
        #endregion

        /// <summary>
        /// Effacer la ligne courante
        /// </summary>
        public bool DeleteTableRow()
        {
            // Removes the row under the data cursor, then repairs both cursors before redrawing;
            // an empty table only resets the grid.
            if (this.HasRows)
            {
                this.Table.Rows.Remove(this.CurrentDataRow);
                if (this.Rows > 0)
                {
                    // If the deleted row was the last one, the cursor steps back onto the new last
                    // row.
                    if (this.CurrentRow > 0 && this.CurrentRow > (this.Rows-1))
                    {
                        this.CurrentRow--;
                    }
                    // Keeps the grid cursor no greater than the data cursor so the window's first
                    // row, CurrentRow - Grid.CurrentRow, never becomes negative.
                    if (this.Grid.CurrentRow > this.CurrentRow)
                    {
                        this.Grid.CurrentRow = this.CurrentRow;
                    }
                    this.Grid.RefreshGrid();
                }
                else
                {
                    this.Grid.Reset();
                }
                return true;
            }
            this.Grid.Reset();
            return false;
        }

        /// <summary>
        /// Se posiitonner sur la ligne désirée
        /// </summary>
        public bool RepositionTableRow(int Row)
        {
            // Row is a data index; it is accepted only below Rows, and anything else resets the
            // grid and returns false.
            if (this.HasRows && Row < this.Rows)
            {
                this.CurrentRow = Row;
                if (this.Grid.CurrentRow > this.CurrentRow)
                {
                    this.Grid.CurrentRow = this.CurrentRow;
                }
                this.Grid.RefreshGrid();
                return true;
            }
            this.Grid.Reset();
            return false;
        }



        /// <summary>
        /// Se posiitonner sur la ligne désirée
        /// </summary>
        public void RepositionTableNewRow(DataRow Row)
        {
            // The row is appended first so Rows already counts it when the cursors are placed on
            // the new last row.
            this.Table.Rows.Add(Row);
            // Must run before CurrentRow changes: NextEmptyGridRow measures the distance from the
            // old data cursor to the end of the data.
            this.Grid.CurrentRow = this.NextEmptyGridRow();
            this.CurrentRow = this.Rows-1;
            this.Grid.RefreshGrid();
        }

        /// <summary>
        /// On recherche la première ligne vide (après la dernière position connue des gammes si possible)
        /// </summary>
        public int NextEmptyGridRow()
        {
            // Moves the grid cursor down one visible row for each data row between CurrentRow and
            // the last row, stopping at the bottom of the grid. With the grid cursor on 2,
            // CurrentRow 5 and 9 rows, the loop runs for 5, 6 and 7 and returns 5.
            int Result = this.Grid.CurrentRow;
            for(int I = CurrentRow; I < Rows-1; I++)
            {
                if (Result >= this.Grid.Rows-1)
                {
                    break;
                }
                Result++;
            }
            return Result;
        }

    }

    /// <summary>
    /// Browse over a List&lt;object&gt;; Rows and HasRows read the list, so the inherited Down, Up,
    /// paging and column moves work unchanged, while cells are read by property name via
    /// reflection.
    /// </summary>
    public class BrowseList : BrowseTable
    {
        public List<Object> List;

        /// <summary>
        /// Retourne le nombre de Rows
        /// </summary>
        public override int Rows
        {
            get
            {
                return List.Count;
            }
        }

        /// <summary>
        /// Retourne true si on a des lignes
        /// </summary>
        public override bool HasRows
        {
            get
            {
                return Rows > 0;
            }
        }

        /// <summary>
        /// Retourne la ligne courante
        /// </summary>
        public Object CurrentDataObject
        {
            get
            {
                return List[CurrentRow];
            }
        }

        #region BrowseList

        /// <summary>
        /// Crée un browse pour une présentation en mode List
        /// </summary>
        public BrowseList(DGrid grid, List<object> list) : base(grid,null)
        {
            this.List = list;
            this.BrowseSource = BrowseSource.List;
        }

        /// <summary>
        /// Retourne l'index d'un object de la liste
        /// </summary>
        public int GetObjectRow(Object O)
        {
            int Result = -1;
            // Matches by reference, not by Equals, and returns the first match or -1 when the
            // object is not in the list.
            for (int I = 0; I < this.List.Count; I++)
            {
                if (this.List[I] == O)
                {
                    Result = I;
                    break;
                }
            }
            return Result;
        }


        /// <summary>
        /// Se posiitonner sur la ligne désirée
        /// </summary>
        public bool RepositionObjectRow(Object O)
        {
            if (this.HasRows)
            {
                int Row = this.GetObjectRow(O);
                // A -1 from GetObjectRow fails this test, so an unknown object resets the grid and
                // returns false.
                if (Row >= 0 && Row < this.Rows)
                {
                    this.CurrentRow = Row;
                    // Same clamp as in the table browse, keeping the window's first data row at
                    // zero or more.
                    if (this.Grid.CurrentRow > this.CurrentRow)
                    {
                        this.Grid.CurrentRow = this.CurrentRow;
                    }
                    this.Grid.RefreshGrid();
                    return true;
                }
            }
            this.Grid.Reset();
            return false;
        }



        /// <summary>
        /// Se posiitonner sur la ligne désirée
        /// </summary>
        public void RepositionObjectNewRow()
        {
            this.Grid.CurrentRow = this.NextEmptyGridRow();
            this.CurrentRow = this.Rows-1;
            this.Grid.RefreshGrid();
        }


        /// <summary>
        /// Reads the named public instance property of the object through reflection; the property
        /// name must match the field name used by the column.
        /// </summary>
        public object GetValue(Object o, String FieldName)
        {
            return o.GetType().GetProperty(FieldName).GetValue(o);
        }


        /// <summary>
        /// Retourne une Data string d'une ligne
        /// sans changer la ligne courante
        /// </summary>
        public override bool GetString(string fieldName, int row, ref string? StringData, ref bool IsNull)
        {
            IsNull = false;
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                // A null property value is reported through IsNull; otherwise the value must be a
                // string for the cast below.
                if (GetValue(List[P], fieldName) is not null)
                {
                    StringData = (string)GetValue(List[P], fieldName);
                }
                else
                {
                    IsNull = true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Retourne une Data integer d'une ligne
        /// sans changer la ligne courante
        /// </summary>
        public override bool GetInteger(string fieldName, int row, ref int IntegerData, ref bool IsNull)
        {
            IsNull = false;
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                if (GetValue(List[P], fieldName) is not null)
                {
                    // The unboxing cast requires the property to hold an int.
                    IntegerData = (int)GetValue(List[P], fieldName);
                }
                else
                {
                    IsNull = true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Retourne une Data date d'une ligne
        /// sans changer la ligne courante
        /// </summary>
        public override bool GetDateTime(string fieldName, int row, ref DateTime DateTimeData, ref bool IsNull)
        {
            IsNull = false;
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                if (GetValue(List[P], fieldName) is not null)
                {
                    // The unboxing cast requires the property to hold a DateTime.
                    DateTimeData = (DateTime)GetValue(List[P], fieldName);
                }
                else
                {
                    IsNull = true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Retourne une Data decimale d'une ligne
        /// sans changer la ligne courante
        /// </summary>
        public override bool GetDecimal(string fieldName, int row, ref decimal DecimalData, ref bool IsNull)
        {
            IsNull = false;
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                if (GetValue(List[P], fieldName) is not null)
                {
                    // The unboxing cast requires the property to hold a decimal.
                    DecimalData = (decimal)GetValue(List[P], fieldName);
                }
                else
                {
                    IsNull = true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Retourne le type de présentation d'une ligne si applicable pour un objet de la liste
        /// </summary>
        public override DGridRowColor GetRowColor(int row, DGridColumn column, DGridGetRowColor dGridGetRowColor)
        {
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                // The delegate receives the list object itself, where the table browse passes a
                // DataRow, so one delegate must handle the kind of source bound to the grid.
                return dGridGetRowColor(List[P], column);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Retourne true si la ligne passe la verification externe pour un objet de la liste
        /// </summary>
        public override bool IsDesiredRow(int row, DGridIsDesiredRow dGridIsDesiredRow)
        {
            int P = row - Grid.CurrentRow + CurrentRow;
            if (Rows > 0 && P < Rows)
            {
                // The predicate likewise receives the list object rather than a DataRow.
                return dGridIsDesiredRow(List[P]);
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
