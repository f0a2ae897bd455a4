/*
 * Loads measurement units from ONEX.UNIT and answers lookups by ID against GeneralLists.Units. On
 * a miss it falls back to GetOne, which queries on its own connection, caches the row and throws
 * DorlenoException when it reads none. RebuildUnits reloads the whole cached list. IsNonDecimal
 * and GetDecimals combine a unit's Dual flag with a goods batch's Conversion to decide how many
 * decimal places a quantity takes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class MeasurementUnit
    {
        public int ID { get; set; }
        public string Unit { get; set; }
        public string Division { get; set; }
        public decimal Conversion { get; set; }
        public int UQC { get; set; }
        public bool Dual { get; set; }

        public static void GetUnits(SqlConnection Connection, List<MeasurementUnit> Units)
        {
            Units.Clear();
            string mSQL = "SELECT * FROM ONEX.UNIT";
            SqlCommand mCommand = new SqlCommand(mSQL, Connection);
            DataSet mDataSet = new DataSet();
            SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
            mAdapter.Fill(mDataSet, "T");
            foreach (DataRow R in mDataSet.Tables["T"].Rows)
            {
                MeasurementUnit mUnit = new MeasurementUnit();
                ReadRow(R, mUnit);
                Units.Add(mUnit);
            }
        }
        /// <summary>
        /// DUAL is stored as text: exactly "Y" sets Dual, any other string clears it, and NULL
        /// throws InvalidCastException like the other direct casts.
        /// </summary>
        public static void ReadRow(DataRow R, MeasurementUnit U)
        {
            U.ID = (int)R["ID"];
            U.Unit = (string)R["UNIT"];
            U.Division = (string)R["DIVISION"];
            U.Conversion = (decimal)R["CONVERSION"];
            U.UQC = (int)R["UQC"];
            U.Dual = (string)R["DUAL"] == "Y" ? true : false;
        }
        /// <summary>
        /// True only when the unit is Dual and Utility.IsDual accepts the batch's Conversion, so
        /// non-Dual units always give false. G and G.Batch are dereferenced only when Dual is set.
        /// </summary>
        public bool IsNonDecimal(GoodsObject G)
        {
            if (Dual && Utility.IsDual(G.Batch.Conversion))
                return true;
            return false;
        }
        /// <summary>
        /// Counts decimal places as the truncated base-10 log of the batch Conversion: 100 gives
        /// Log10 = 2, so 2 decimals, and 250 gives about 2.40, which truncates to 2. Non-Dual units
        /// and those that IsNonDecimal accepts return 0.
        /// </summary>
        public int GetDecimals(GoodsObject G)
        {
            if (Dual && !IsNonDecimal(G))
                return (int)Math.Log10((double)G.Batch.Conversion);
            return 0;
        }
        /// <summary>
        /// Reloads GeneralLists.Units on a fresh connection. Errors are shown, not rethrown.
        /// Because GetUnits clears first, a failure can leave the cache empty or partly filled, and
        /// later lookups then fall back to GetOne one ID at a time.
        /// </summary>
        public static void RebuildUnits()
        {
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                MeasurementUnit.GetUnits(mConnection, GeneralLists.Units);
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(mConnection);
            }
        }
        /// <summary>
        /// Returns the cached unit or the result of GetOne, and never null, since GetOne throws
        /// when the ID has no row.
        /// </summary>
        public static MeasurementUnit GetUnit(int ID)
        {
            foreach (MeasurementUnit A in GeneralLists.Units)
            {
                if (A.ID == ID)
                {
                    return A;
                }
            }
            return GetOne(ID);
        }
        /// <summary>
        /// Uses the unit's Unit text, not Division, as the name written to the selection box and
        /// returned.
        /// </summary>
        public static string GetUnit(EntitySelectionBox E)
        {
            foreach (MeasurementUnit A in GeneralLists.Units)
            {
                if (A.ID == E.ID)
                {
                    E.EntityName = A.Unit;
                    E.Entity = A;
                    return A.Unit;
                }
            }
            var Unit = MeasurementUnit.GetOne(E.ID);
            E.EntityName = Unit.Unit;
            E.Entity = Unit;
            return Unit.Unit;
        }
        /// <summary>
        /// IsDivision picks the Division text over Unit. Cache misses go to GetOne and so throw
        /// DorlenoException for unknown IDs.
        /// </summary>
        public static string GetUnitName(int ID, bool IsDivision)
        {
            foreach (MeasurementUnit A in GeneralLists.Units)
            {
                if (A.ID == ID)
                {
                    return IsDivision ? A.Division : A.Unit;
                }
            }
            var Unit = MeasurementUnit.GetOne(ID);
            return IsDivision ? Unit.Division : Unit.Unit;
        }
        /// <summary>
        /// A unit counts as having a division exactly when its Dual flag is set; an unknown ID
        /// throws from GetOne.
        /// </summary>
        public static bool HasDivision(int ID)
        {
            foreach (MeasurementUnit A in GeneralLists.Units)
            {
                if (A.ID == ID)
                {
                    return A.Dual;
                }
            }
            var Unit = MeasurementUnit.GetOne(ID);
            return Unit.Dual;
        }
        public static MeasurementUnit GetOne(int ID)
        {
            MeasurementUnit Unit = null;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                string mSQL = "SELECT * FROM ONEX.UNIT WHERE ID = @ID;";
                SqlCommand mCommand = new SqlCommand(mSQL, mConnection);
                mCommand.Parameters.AddWithValue("@ID", ID);
                DataSet mDataSet = new DataSet();
                SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
                mAdapter.Fill(mDataSet, "T");
                // Only a single matching row counts as found. Otherwise Unit stays null, and the
                // throw below is reached after the finally block closes the connection.
                if (mDataSet.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = mDataSet.Tables["T"].Rows[0];
                    Unit = new MeasurementUnit();
                    ReadRow(R, Unit);
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(mConnection);
            }

            // Appending to GeneralLists.Units makes later lookups for this ID hit the cache.
            if (Unit != null)
                GeneralLists.Units.Add(Unit);
            else
                throw new DorlenoException("Could not read data !");
            return Unit;
        }
    }
}
