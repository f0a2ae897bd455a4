/*
 * Maps each of four NameTable values to its table name, its display title and a two-letter
 * abbreviation through three parallel switch statements. A value without a case gets an empty
 * string from all three methods, so a new NameTable member needs a case in each switch.
 */
using System.Xml;

namespace Dorleno
{
    public static class NameTableProperties
    {
        /// <summary>
        /// The name carries no schema prefix; NameTable.VehicleType gives "VEHICLETYPE".
        /// </summary>
        public static string GetTableName(NameTable nameTable)
        {
            string TableName = "";
            switch (nameTable)
            {
                case NameTable.DocName:
                    TableName = "DOCNAME";
                    break;
                case NameTable.EWAYCancelReason:
                    TableName = "EWAYCANCELREASON";
                    break;
                case NameTable.EWAYType:
                    TableName = "EWAYTYPE";
                    break;
                case NameTable.VehicleType:
                    TableName = "VEHICLETYPE";
                    break;
            }
            return TableName;
        }

        public static string GetTitle(NameTable nameTable)
        {
            string Title = "";
            switch (nameTable)
            {
                case NameTable.DocName:
                    Title = "Form Name";
                    break;
                case NameTable.EWAYCancelReason:
                    Title = "Cancel Reason";
                    break;
                case NameTable.EWAYType:
                    Title = "Supply Subtype";
                    break;
                case NameTable.VehicleType:
                    Title = "Vehicle Type";
                    break;
            }
            return Title;
        }

        /// <summary>
        /// Each abbreviation is two capital letters; EWAYCancelReason gives "CR".
        /// </summary>
        public static string GetAbbrevation(NameTable nameTable)
        {
            string Abbrevation = "";
            switch (nameTable)
            {
                case NameTable.DocName:
                    Abbrevation = "DN";
                    break;
                case NameTable.EWAYCancelReason:
                    Abbrevation = "CR";
                    break;
                case NameTable.EWAYType:
                    Abbrevation = "ET";
                    break;
                case NameTable.VehicleType:
                    Abbrevation = "VT";
                    break;
            }
            return Abbrevation;
        }
    }
}
