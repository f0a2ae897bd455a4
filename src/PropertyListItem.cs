/*
 * Holds property definitions and the values entered against them. GetPropertyList loads
 * definitions from ONEX.PROPERTY, upper-casing names and mapping one-letter type codes to
 * EntityPropertyType; the lookups then search GeneralLists.PropertyList by ID or name. SetValues
 * parses an XML fragment of P elements, each with an I (property ID) and a V (value) child. It
 * normalises each value to its property's type and stores it on the matching item in
 * GeneralLists.PropertyList. SetRowValues applies the same conversion but writes the result into a
 * DataRow column chosen by the property's Description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows;



namespace Dorleno
{
    //----------------------------------------------------
    public class PropertyListItem
    {
        //------------------------------------------------
       public int ID { set; get; }
       public string Name { set; get; }
       //-------------------------------------------------
       public EntityPropertyType EntityPropertyType { set; get; }
       /// <summary>
       /// Number of decimal places used when SetValues or SetRowValues formats a NumberBox value.
       /// </summary>
       public int Decimals { set; get; }
       /// <summary>
       /// Current value as display text: a formatted number, a date string, "Y"/"N" for check
       /// boxes, or trimmed text; empty means unset.
       /// </summary>
       public string Value { set; get; }
       public string Description { set; get; }
       //-------------------------------------------------

        // Static Methods
        //-------------------------------------------------
       public static void GetPropertyList(SqlConnection Connection,List<PropertyListItem> PropertyList)
        {
            PropertyList.Clear();
            SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.PROPERTY;",Connection);
            DataSet Ds = new DataSet();
            SqlDataAdapter Dp = new SqlDataAdapter(Cmd);
            Dp.Fill(Ds,"T");
            foreach (DataRow r in Ds.Tables["T"].Rows )
            {
                PropertyListItem PI = new PropertyListItem();
                PI.ID = (int)r["ID"];
                // Names are stored upper-cased, which is why the name lookups upper-case their
                // argument before comparing.
                PI.Name = ((string)r["NAME"]).ToUpper();
                // An unrecognised TYPE code throws and stops the load, leaving the list holding
                // only the rows read before it.
                switch((string)r["TYPE"])
                {
                    case "T" : PI.EntityPropertyType = EntityPropertyType.TextBox; break;
                    case "L" : PI.EntityPropertyType = EntityPropertyType.ListBox; break;
                    case "N" : PI.EntityPropertyType = EntityPropertyType.NumberBox; break;
                    case "D" : PI.EntityPropertyType = EntityPropertyType.DateBox; break;
                    case "C" : PI.EntityPropertyType = EntityPropertyType.CheckBox; break;
                    default: throw new DorlenoException("Invalid property !");
                }

                // DECIMALS and DESCRIPTION are cast directly, so a NULL in either throws
                // InvalidCastException.
                PI.Decimals = (int)r["DECIMALS"];
                PI.Description = (string)r["DESCRIPTION"];
                // Value starts empty; SetValues fills it later.
                PI.Value = "";
                PropertyList.Add(PI);
            }
        }
        //-----------------------------
        public static PropertyListItem GetPropertyListItem(int Id)
        {
            foreach (PropertyListItem pli in GeneralLists.PropertyList)
            {
                if (pli.ID == Id) return pli;
            }
            return null;
        }
//-----------------------------
        public static PropertyListItem GetPropertyListItem(string name)
        {
            // ToUpper makes the match case-insensitive against the upper-cased stored names; a
            // null name throws NullReferenceException.
            name = name.ToUpper();
            foreach (PropertyListItem pli in GeneralLists.PropertyList)
            {
                if (pli.Name == name) return pli;
            }
            return null;
        }
//------------
        public static string GetValue(string name)
        {
            name = name.ToUpper();
            foreach (PropertyListItem pli in GeneralLists.PropertyList)
            {
                // An unknown name returns an empty string, the same result as a known property
                // with no value.
                if (pli.Name == name) return pli.Value;
            }
            return "";
        }
        //-----------------
        public static void ResetValues()
        {
            // Clears every value in GeneralLists.PropertyList so that a following SetValues starts
            // from blank.
            foreach (PropertyListItem pli in GeneralLists.PropertyList)
            {
                pli.Value = "";
            }
        }
        //-----------------
       public static void SetValues(string xml,bool Reset=true)
        {
            // With Reset false, properties absent from the XML keep their previous values, so
            // values from several fragments can be merged.
            if(Reset) ResetValues();
            if (!string.IsNullOrEmpty(xml))
            {
                try
                {
                    // Descendants finds P elements at any depth; a malformed document throws here
                    // and is reported by the catch below.
                    var query = from p in XDocument.Parse(xml).Descendants("P") select p;
                    foreach (XElement n in query)
                    {
                        XElement I = n.Element("I");
                        XElement V = n.Element("V");
                        if (I != null && !string.IsNullOrEmpty(I.Value) && V != null && !string.IsNullOrEmpty(V.Value))
                        {
                            int propid = 0;
                            if (int.TryParse(I.Value, out propid))
                            {
                                PropertyListItem PI = GetPropertyListItem(propid);
                                if (PI != null)
                                {
                                    // Convert to type
                                    switch (PI.EntityPropertyType)
                                    {
                                        case EntityPropertyType.TextBox: PI.Value = V.Value.Trim(); break;
                                        case EntityPropertyType.NumberBox:
                                            {
                                                decimal dval = 0;
                                                if (decimal.TryParse(V.Value, out dval))
                                                {
                                                    // Rounds to the property's decimals: Decimals 2 and
                                                    // V "3.14159" give format "F2" and Value "3.14".
                                                    // Text that does not parse leaves Value unchanged.
                                                    PI.Value = dval.ToString("F" + PI.Decimals.ToString());
                                                }
                                            } 
                                            break;
                                        case EntityPropertyType.DateBox:
                                            {
                                                DateTime dt;
                                                if (Utility.TryGetDateFromString(V.Value, out dt))
                                                {
                                                    // Dates are re-rendered in
                                                    // Settings.Global.DateFormatString; when
                                                    // Utility.TryGetDateFromString fails, Value is left
                                                    // unchanged.
                                                    PI.Value = dt.ToString(Settings.Global.DateFormatString);
                                                }
                                            } break;
                                        case EntityPropertyType.ListBox: PI.Value = V.Value.Trim(); break;
                                        case EntityPropertyType.CheckBox:
                                            {
                                                bool b;
                                                if (bool.TryParse(V.Value, out b))
                                                {
                                                    // bool.TryParse accepts only true/false text in any
                                                    // case, stored as "Y" or "N". Text such as "1" or
                                                    // "Y" fails and leaves Value unchanged.
                                                    PI.Value = b ? "Y" : "N";
                                                }
                                            } break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, including a bad XML parse, stops processing at that point;
                    // items already set keep their new values and the user sees a message.
                    MessageBox.Show("Properties : Data is invalid !", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        //---------------
        public static void SetRowValues(string xml, DataRow I)
        {
            // Unlike SetValues, nothing is reset and the Value fields in GeneralLists.PropertyList
            // are not touched; results go only into the row.
            if (!string.IsNullOrEmpty(xml))
            {
                try
                {
                    var query = from p in XDocument.Parse(xml).Descendants("P") select p;
                    foreach (XElement n in query)
                    {
                        XElement IdElem = n.Element("I");
                        XElement V = n.Element("V");
                        if (IdElem != null && !string.IsNullOrEmpty(IdElem.Value) && V != null && !string.IsNullOrEmpty(V.Value))
                        {
                            int propid = 0;
                            if (int.TryParse(IdElem.Value, out propid))
                            {
                                PropertyListItem PI = GetPropertyListItem(propid);
                                if (PI != null)
                                {
                                    // t stays empty when the value fails to parse, so the row
                                    // column is then set to an empty string.
                                    string t = "";
                                    // Convert to type
                                    switch (PI.EntityPropertyType)
                                    {
                                        case EntityPropertyType.TextBox: t = V.Value.Trim(); break;
                                        case EntityPropertyType.NumberBox:
                                            {
                                                decimal dval = 0;
                                                if (decimal.TryParse(V.Value, out dval))
                                                {
                                                    // Same formatting as SetValues: Decimals 0 and
                                                    // "12.6" give format "F0" and "13".
                                                    t = dval.ToString("F" + PI.Decimals.ToString());
                                                }
                                            } break;
                                        case EntityPropertyType.DateBox:
                                            {
                                                DateTime dt;
                                                if (Utility.TryGetDateFromString(V.Value, out dt))
                                                {
                                                    t = dt.ToString(Settings.Global.DateFormatString);
                                                }
                                            } break;
                                        case EntityPropertyType.ListBox: t = V.Value.Trim(); break;
                                        case EntityPropertyType.CheckBox:
                                            {
                                                bool b;
                                                if (bool.TryParse(V.Value, out b))
                                                {
                                                    t = b ? "Y" : "N";
                                                }
                                                break;
                                            }
                                    }
                                    // Only properties whose Description is one of these three
                                    // texts are written, into PONE, PTWO or PTHREE; others are
                                    // converted and then dropped. The row must have these columns,
                                    // otherwise the indexer throws and the catch below reports
                                    // invalid data.
                                    if(PI.Description == "Property-One") I["PONE"] = t;
                                    if( PI.Description == "Property-Two") I["PTWO"] = t;
                                    if( PI.Description == "Property-Three") I["PTHREE"] = t;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // An error stops processing; columns already set for earlier P elements keep
                    // their values.
                    MessageBox.Show("Properties : Data is invalid !", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

    }
}
