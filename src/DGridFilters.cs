/*
 * Builds search text and a SQL WHERE fragment for finding a value in one grid column. DGridFind
 * keeps one value per data type and uses the one matching the column's DataType. GetFindString
 * renders it for display in the current culture, while GetFindCondition turns the column's field
 * or function into a comparison clause. FieldValue is a small holder for a value with presence and
 * null flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    public class DGridFind
    {
        public int                          IntegerValue;
        public decimal                      DecimalValue = 0.0m;
        public DateTime                     DateTimeValue = DateTime.Now.Date;
        public string?                      StringValue = "";
        public DGridColumn   Column;

        public DGridFind(DGridColumn dGridColumn)
        {
            this.Column = dGridColumn;
        }

        public string GetFindString()
        {
            string Result =  "";

            // Display text uses the current culture: decimals with three places and dates in short
            // date form.
            switch (Column.DataType)
            {
                case DGridDataType.String :
                {
                    Result = StringValue;
                    break;
                }
                case DGridDataType.Integer :
                {
                    Result = IntegerValue.ToString();
                    break;
                }
                case DGridDataType.Decimal :
                {
                    Result = DecimalValue.ToString("F3");
                    break;
                }
                case DGridDataType.DateTime :
                {
                    Result = DateTimeValue.Date.ToShortDateString();
                    break;
                }
            }
            return Result;
        }

        public string GetFindCondition()
        {
            // A non-empty Function takes precedence over FieldName as the SQL expression searched.
            string Result =  string.IsNullOrEmpty(Column.Function) ? Column.FieldName : Column.Function;

            // Si on a un alias, il faut le supprimer du champ de recherche
            if (Result.IndexOf(" AS ") >= 0)
            {
                // Keeps only the expression before " AS ", since an alias cannot be used in the
                // clause: "SUM(x) AS Total" becomes "SUM(x)".
                Result = Result.Substring(0, Result.IndexOf(" AS "));
            }
            // On prépare la recherche pour chercher les valeurs non NULL de la DBDataBase
            switch (Column.DataType)
            {
                case DGridDataType.String :
                {
                    // Partial match: single quotes are doubled, so O'Brien gives LIKE
                    // '%O''Brien%'.
                    Result += " LIKE '%" + GetFindString()?.Replace("'", "''") + "%'";
                    break;
                }
                case DGridDataType.Integer :
                {
                    Result += " = " + GetFindString();
                    break;
                }
                case DGridDataType.Decimal :
                {
                    // Uses the invariant culture so the decimal separator is always a dot: 12.5
                    // gives = 12.500 regardless of the user's culture.
                    Result += " = " + DecimalValue.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                    break;
                }
                case DGridDataType.DateTime :
                {
                    // Replaces the whole clause, wrapping the expression in the database function
                    // and comparing it with the date rendered by GetSQLDateSort.
                    Result = "ONEX.GETDATESORT("+Result+")" + " = '" + DateTimeValue.GetSQLDateSort() + "'";
                    break;
                }
            }
            return Result;
        }

    }

    public class FieldValue
    {
        public bool    Present;
        public object? Value;
        public bool    IsNull;
    }
}
