/*
 * Loads attributes from ONEX.ATTRIBUTE, then their allowed values from ONEX.ATTRIBUTEDOMAIN. Each
 * value row is attached to the attribute whose ID equals its ATTRIBUTE column. Both queries run on
 * the caller's connection, which this code neither opens nor closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;


namespace Dorleno
{
    public class AttributeDomainObject
    {
        public int ID { get; set; }
        public int Attribute { get; set; }
        public string Name { get; set; }
    }
    public class AttributeObject
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Initialised per instance so that GetAttributes can add domain values without a null
        /// check.
        /// </summary>
        public List<AttributeDomainObject> Domain = new List<AttributeDomainObject>();

        public static void GetAttributes(SqlConnection Connection, List<AttributeObject> Attributes)
        {
            Attributes.Clear();
            string mSQL = "SELECT * FROM ONEX.ATTRIBUTE";
            SqlCommand mCommand = new SqlCommand(mSQL, Connection);

            DataSet mDataSet = new DataSet();
            SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
            mAdapter.Fill(mDataSet, "T");
            foreach (DataRow R in mDataSet.Tables["T"].Rows)
            {
                AttributeObject A = new AttributeObject();
                A.ID = (int)R["ID"];
                A.Name = (string)R["NAME"];
                Attributes.Add(A);
            }

            // The same command is reused with new text. Attributes must be loaded first, because
            // domain rows are matched against the list filled above.
            mCommand.CommandText = "SELECT * FROM ONEX.ATTRIBUTEDOMAIN";
            mDataSet = new DataSet();
            mAdapter = new SqlDataAdapter(mCommand);
            mAdapter.Fill(mDataSet, "T");
            foreach (DataRow R in mDataSet.Tables["T"].Rows)
            {
                AttributeDomainObject D = new AttributeDomainObject();
                D.ID = (int)R["ID"];
                D.Attribute = (int)R["ATTRIBUTE"];
                D.Name = (string)R["NAME"];
                // A domain row goes to the first attribute with a matching ID; a row whose
                // ATTRIBUTE matches none is dropped without error.
                foreach (AttributeObject A in Attributes)
                {
                    if (D.Attribute == A.ID)
                    {
                        A.Domain.Add(D);
                        break;
                    }
                }
            }
        }

    }
}
