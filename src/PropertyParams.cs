/*
 * Loads an entity's custom property values and turns them into display strings for a dialog. The
 * constructors record the entity type and ID, and SetTableIDName maps the type letter to the table
 * and key column that ReadProperties queries. ReadProperties first loads every property definition
 * into T, then reads the entity's PROPERTIES XML into InputXML. SetPropertiesFromXML walks the P
 * elements in that XML and hands each ID/value pair to SetProperty, which finds the definition row
 * in T and stores a formatted value in PropertySet according to its TYPE. T must be filled and
 * PropertySet created before SetPropertiesFromXML runs.
 */
using Microsoft.Data.SqlClient;
using System.Collections;
using System.Data;
using System.Windows;
using System.Xml.Linq;
using Dorleno.PropertySystem;

namespace Dorleno
{
    public class PropertyParams
    {
        public int ID;
        public int Goods;
        public int SubDocument;

        public bool Done = false;
        public bool ReadWriteToDisk = false;
        public bool HasValidData = false;

        public string Name = "";
        public DataTable T = null;
        public DataTable L = null;
        public string EntityType = "";
        public string IDName = "ID";
        public string TableName = "";
        /// <summary>
        /// Maps a property NAME to its formatted display value. Only the ID-based constructors
        /// create it (the five-parameter one only when id &gt; 0), and Add on it throws if a name
        /// is already present.
        /// </summary>
        public Dictionary<string, string> PropertySet;
        public string InputXML = "";
        public string OutputXML = "";
        public List<EntityProperty> Properties = [];

        /// <summary>
        /// From Gridview Selection or Form
        /// </summary>
        /// <param name="t"></param>
        /// <param name="inputXML"></param>
        public PropertyParams(DataTable t, string inputXML = "")
        {
            T = t;
            InputXML = inputXML;
            // An empty selection leaves HasValidData false.
            if (T.Rows.Count > 0)
            {
                HasValidData = true;
            }
        }
        public PropertyParams(string name, string inputXML)
        {
            Name = name;
            // Marks the data as coming straight from XML with EntityType "X", which SetTableIDName
            // has no case for. HasValidData is set without checking the XML.
            EntityType = "X";
            InputXML = inputXML;
            HasValidData = true;
        }
        public PropertyParams(string name, string entityType = "", int id = 0, int goods = 0, int subDocument = 0)
        {
            Name = name;
            EntityType = entityType;
            ID = id;
            Goods = goods;
            SubDocument = subDocument;
            // With no positive ID there is no row to read, so TableName stays empty and
            // PropertySet stays null.
            if (ID > 0)
            {
                SetTableIDName();
                ReadWriteToDisk = true;
                PropertySet = [];
            }
        }
        public PropertyParams(string entityType, int id)
        {
            EntityType = entityType;
            ID = id;
            SetTableIDName();
            PropertySet = [];
        }
        /// <summary>
        /// Maps the entity type letter to the table holding its PROPERTIES column and to the key
        /// column that ID is matched against. Types "J", "W", "P" and "B" keep IDName at its
        /// initial "ID". An unlisted type leaves TableName empty and IDName unchanged.
        /// </summary>
        public void SetTableIDName()
        {
            switch (EntityType)
            {
                case "A":
                    TableName = "ACCOUNTINFO";
                    IDName = "ACCOUNT";
                    break;
                case "G":
                    TableName = "GOODSINFO";
                    IDName = "GOODS";
                    break;
                case "S":
                    TableName = "GOODSINFO";
                    IDName = "GOODS";
                    break;
                case "J":
                    TableName = "PRODUCTION";
                    break;
                case "W":
                    TableName = "WORKORDER";
                    break;
                case "P":
                    TableName = "PROJECT";
                    break;
                case "U":
                    TableName = "ITEMINFO";
                    IDName = "ITEM";
                    break;
                case "B":
                    TableName = "BATCH";
                    break;
                case "D":
                    TableName = "TRANSINFO";
                    IDName = "TRANS";
                    break;
                default:
                    break;
            }
        }
        public bool ReadProperties()
        {
            // Returns true only if definitions exist, the entity row has a non-null PROPERTIES
            // value and the XML parses; only then is the ShowProperties dialog opened with this
            // object and PropertySet. Database errors are reported and give false, and the
            // connection is closed in every case.
            bool Result = false;
            SqlConnection? cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                string q = "SELECT ID, NAME, TYPE, DECIMALS FROM ONEX.PROPERTY ORDER BY NAME;";

                SqlCommand cmd = new(q, cn);
                DataSet ds = new();
                using (SqlDataAdapter da = new(cmd))
                {
                    // Property definitions (ID, NAME, TYPE, DECIMALS) land in T, which SetProperty
                    // later scans to type each value.
                    da.Fill(ds, "T");
                }
                T = ds.Tables["T"];
                if (T.Rows.Count > 0)
                {
                    // The same command is reused. Only TableName and IDName from SetTableIDName
                    // are spliced into the text, while the ID itself goes in as a parameter.
                    q = $"SELECT PROPERTIES FROM ONEX.{TableName} WHERE {IDName} = @ID;";
                    cmd.CommandText = q;
                    cmd.Parameters.AddWithValue("@ID", ID);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first matching row is read. A missing row or a null PROPERTIES
                        // column leaves Result false and skips parsing.
                        if (dr.HasRows)
                        {
                            dr.Read();
                            if (dr["PROPERTIES"] != DBNull.Value)
                            {
                                InputXML = (string)dr["PROPERTIES"];
                                Result = true;
                            }
                        }
                    }
                    if (Result)
                    {
                        Result = SetPropertiesFromXML();
                    }
                }
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }
            // The dialog is opened only after the finally block has closed the connection.
            if (Result)
            {
                try
                {
                    ShowProperties form = new()
                    {
                        Params = this,
                        PropertySet = PropertySet
                    };
                    form.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            return Result;
        }
        /// <summary>
        /// Parse input xml document & set the property set
        /// <P>
        /// <I>ID</I>
        /// <V>Value</V>
        /// </P>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool SetPropertiesFromXML()
        {
            bool Result = false;
            if (!string.IsNullOrEmpty(InputXML))
            {
                try
                {
                    XDocument doc = XDocument.Parse(InputXML);
                    IEnumerable<XElement> props = from p
                                                  in doc.Descendants("P")
                                                  select p;
                    foreach (XElement element in props)
                    {
                        XElement? ID = element.Element("I");
                        XElement? Value = element.Element("V");
                        if (ID != null && !string.IsNullOrEmpty((string?)ID))
                        {
                            if (Value != null && !string.IsNullOrEmpty((string?)Value))
                            {
                                SetProperty((string)ID, (string)Value);
                            }
                        }
                    }
                    Result = true;
                }
                catch (Exception ex)
                {
                    Result = false;
                    PropertyGrid.LastXMLError = ex.Message + "\n" + ex.StackTrace;
                    MessageBox.Show("Properties : Data is invalid !", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            return Result;
        }
        /// <summary>
        /// Add to property set
        /// </summary>
        /// <param name="IDString"> Property Name</param>
        /// <param name="ValueString"> propety value</param>
        public void SetProperty(string IDString, string ValueString)
        {
            // IDs that are not integers are ignored, and an ID with no row in T adds nothing. The
            // value is stored under the definition's NAME: types "T" and "L" verbatim, "N"
            // reformatted to DECIMALS places (with DECIMALS 2, "12.5" becomes "12.50"), "D" parsed
            // by Utility.GetDateFromString and written in the global date format, and "C" as "Yes"
            // or "No" from a bool string such as "True". Values that fail to parse, and unknown
            // types, are dropped.
            if (int.TryParse(IDString, out int ID))
            {
                foreach (DataRow r in T.Rows)
                {
                    if ((int)r["ID"] == ID)
                    {
                        switch ((string)r["TYPE"])
                        {
                            case "T":
                                PropertySet.Add((string)r["NAME"], ValueString);
                                break;
                            case "N":
                                // decimal.TryParse follows the current culture, so the decimal
                                // separator accepted from the XML depends on it.
                                if (decimal.TryParse(ValueString, out decimal d))
                                {
                                    PropertySet.Add((string)r["NAME"], d.ToString("F" + r["DECIMALS"].ToString()));
                                }
                                break;
                            case "D":
                                if (!string.IsNullOrEmpty(ValueString))
                                {
                                    PropertySet.Add((string)r["NAME"], Utility.GetDateFromString(ValueString).ToString(Settings.Global.DateFormatString));
                                }
                                break;
                            case "L":
                                PropertySet.Add((string)r["NAME"], ValueString);
                                break;
                            case "C":
                                if (bool.TryParse(ValueString, out bool b))
                                {
                                    PropertySet.Add((string)r["NAME"], b ? "Yes" : "No");
                                }
                                break;
                            default:
                                break;
                        }
                        // Stops the scan at the first matching definition, so later rows with the
                        // same ID are never used.
                        break;
                    }
                }
            }
        }
    }
}
