/*
 * Carries one typed value for the column named in ColumnName, with a char, string, int, decimal or
 * DateTime each in its own backing field. Each setter records its type in GridDataType, so the
 * getter matching that type is the one holding the value.
 */
namespace Dorleno
{
    public class DGridSQLParam
    {
        public char C { get { return c; }
            set 
            {
                c = value;
                GridDataType = DGridDataType.Char;
            }
        }

        public string S { get { return s; } 
            set
            {
                s = value;
                GridDataType = DGridDataType.String;
            }
        }

        public int I { get { return i; }
            set
            {
                i = value;
                GridDataType = DGridDataType.Integer;
            }
        }

        public decimal M { get { return m; } 
            set
            {
                m = value;
                GridDataType = DGridDataType.Decimal;
            }
        }

        public System.DateTime D { get { return d; }
            set
            {
                d = value;
                GridDataType = DGridDataType.DateTime;
            }
        }	
        
        private char c = 'A';
        private string s = "";
        private int i;
        private decimal m;
        private System.DateTime d = System.DateTime.Now;
        public DGridDataType GridDataType = DGridDataType.String;
        public string ColumnName = "";
        public DGridSQLParam(string columnName)
        {
            ColumnName = columnName;
        }
    }
}
