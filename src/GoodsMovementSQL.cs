/*
 * Creates a work table in the ONEX schema named by Movement, fills its per-goods columns from the
 * ONEX.GOODSMOVEMENT function, and reads back one total per selected document. The constructor
 * picks the documents. CreateTable drops and recreates the table, so it must run before
 * GetMovementsAsync. GetMovementsAsync only updates rows already in the table, matched on GOODS,
 * and inserts none. It then sums the column named by each document's DType plus "A" and stores the
 * sums in Totals.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class GoodsMovementSQL
    {
        /// <summary>
        /// Documents taken from Settings.Documents, kept in their original order; that order fixes
        /// the order of the SUM columns and of the Totals entries.
        /// </summary>
        public List<Document> Documents;
        public string Movement = "";
        /// <summary>
        /// Keys are DType + "A". GetMovementsAsync replaces the whole dictionary on each call, and
        /// it stays empty if the sum query does not return exactly one row.
        /// </summary>
        public Dictionary<string, decimal> Totals;

        public GoodsMovementSQL(string movement)
        {
            Movement = movement;

            Documents = new List<Document>();
            Totals = new Dictionary<string, decimal>();

            // Both bounds are exclusive, so IDs 4 through 11 are kept and IDs 3 and 12 are
            // skipped.
            foreach (var Document in Settings.Documents)
                if ((Document.ID > 3) && (Document.ID < 12))
                    Documents.Add(Document);
        }

        public void CreateTable(SqlConnection Connection)
        {
            // Dropping first keeps the CREATE TABLE below from failing when the name already
            // exists; OBJECT_ID with 'U' matches user tables only. A CommandTimeout of 0 lets both
            // statements run without a time limit.
            var Command = new SqlCommand("IF OBJECT_ID('ONEX." + Movement + "','U') IS NOT NULL DROP TABLE ONEX." + Movement + "; ", Connection);
            Command.CommandTimeout = 0;
            Command.ExecuteNonQuery();

            Command.CommandText = BuildMovementReport();
            Command.ExecuteNonQuery();
        }

        public string BuildMovementReport()
        {
            // Every decimal column defaults to 0, so a column that no later UPDATE sets reads 0
            // rather than NULL.
            return "CREATE TABLE ONEX." + Movement + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', CODE VARCHAR(50) DEFAULT '', UNIT INT DEFAULT 0, TYPE CHAR(1) DEFAULT '', MAINTAX INT DEFAULT 0, OSTOCK DECIMAL(18,4) DEFAULT 0, OVALUE DECIMAL(18,4) DEFAULT 0, SUIQ DECIMAL(18,4) DEFAULT 0, SUIA DECIMAL(18,4) DEFAULT 0, DNIQ DECIMAL(18,4) DEFAULT 0, DNIA DECIMAL(18,4) DEFAULT 0, CNIQ DECIMAL(18,4) DEFAULT 0, CNIA DECIMAL(18,4) DEFAULT 0, SUOQ DECIMAL(18,4) DEFAULT 0, SUOA DECIMAL(18,4) DEFAULT 0, DNOQ DECIMAL(18,4) DEFAULT 0, DNOA DECIMAL(18,4) DEFAULT 0, CNOQ DECIMAL(18,4) DEFAULT 0, CNOA DECIMAL(18,4) DEFAULT 0, STIQ DECIMAL(18,4) DEFAULT 0, STIA DECIMAL(18,4) DEFAULT 0, STOQ DECIMAL(18,4) DEFAULT 0, STOA DECIMAL(18,4) DEFAULT 0, CSTOCK DECIMAL(18,4) DEFAULT 0, CVALUE DECIMAL(18,4) DEFAULT 0)";
        }

        public async Task<bool> GetMovementsAsync(SqlConnection Connection, int Location, System.DateTime Begin, System.DateTime End)
        {
            // The INNER JOIN means a row whose GOODS has no match in the function result keeps its
            // current values, which are 0 straight after CreateTable.
            var Sql = "UPDATE ONEX." + Movement + " SET SUIQ = M.SUIQ, SUIA = M.SUIA, DNIQ = M.DNIQ, DNIA = M.DNIA, CNIQ = M.CNIQ, CNIA = M.CNIA, SUOQ = M.SUOQ, SUOA = M.SUOA, DNOQ = M.DNOQ, DNOA = M.DNOA, CNOQ = M.CNOQ, CNOA = M.CNOA, STIQ = M.STIQ, STIA = M.STIA, STOQ = M.STOQ, STOA = M.STOA FROM ONEX." + Movement + " AS R INNER JOIN ONEX.GOODSMOVEMENT(@LOCATION, @BEGIN, @END) AS M ON R.GOODS = M.GOODS;";

            var Command = new SqlCommand(Sql, Connection);
            Command.CommandTimeout = 0;

            Command.CommandText = Sql;
            Command.Parameters.AddWithValue("@LOCATION", Location);
            Command.Parameters.AddWithValue("@BEGIN", Begin);
            Command.Parameters.AddWithValue("@END", End);
            await Command.ExecuteNonQueryAsync();

            Totals = new Dictionary<string, decimal>();

            // The same command is reused for the sum query, which takes no parameters, so the
            // three bound above are removed.
            Command.Parameters.Clear();
            Sql = "SELECT ";

            // FirstTime stops a leading comma. For example, two documents with DType "X" and "Y"
            // build "SELECT SUM(XA) AS XA ,SUM(YA) AS YA  FROM ONEX." followed by the table name.
            var FirstTime = true;
            foreach (var Document in Documents)
            {
                var Name = Document.DType + "A";
                Sql += (FirstTime ? "" : ",") + "SUM(" + Name + ") AS " + Name + " ";
                FirstTime = false;
            }
            Sql += " FROM ONEX." + Movement;
            Command.CommandText = Sql;

            var Adapter = new SqlDataAdapter(Command);
            var Table = await AsyncSQL.GetTable(Adapter);

            // An aggregate with no GROUP BY gives one row. SUM over an empty table returns NULL,
            // which the DBNull check turns into 0.
            if (Table.Rows.Count == 1)
            {
                var Row = Table.Rows[0];
                foreach (var Document in Documents)
                {
                    decimal Value = 0;
                    var ColumnName = Document.DType + "A";
                    if (Row[ColumnName] != System.DBNull.Value)
                        Value = (decimal)Row[ColumnName];

                    // Dictionary.Add throws on a duplicate key, so two selected documents with the
                    // same DType raise an ArgumentException here.
                    Totals.Add(ColumnName, Value);
                }
            }

            // The result is true whenever no exception was thrown.
            return true;
        }
    }
}
