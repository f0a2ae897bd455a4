/*
 * Collects a document's header fields, item lines and DEBIT/CREDIT rows, then saves them in one
 * call to the ONEX.OLGENBOXNG stored procedure. The constructor builds the two DataTables that the
 * caller fills. WriteGenBoxAsync checks the date and the card, points and redemption values,
 * cleans the text fields, renumbers rows, sends the tables as table-valued parameters and reads
 * back the new id and number. GetQuantity is a separate helper that scales a quantity by a factor
 * and drops the fraction.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Globalization;

namespace Dorleno
{
    public class GenBoxDirect
    {
        public int id;
        /// <summary>
        /// Location and date take their values from Settings when the object is created, not when
        /// it is written.
        /// </summary>
        public int location = Settings.Location;

        public int document;
        public int subdocument;
        public int account;
        public int salesman;
        public int route;
        public int people;
        public int employee;
        public int state;
        public int tillno;

        public DateTime date = Settings.Global.Today.Value;

        public string number = "";
        public string name = "";
        public string ada = "";
        public string adb = "";
        public string city = "";
        public string pin = "";

        public string mobile = "";
        public string tin = "";
        public string pan = "";

        public string refnumber = "";
        public DateTime? refdate;
        public string onumber = "";
        public DateTime? odate;
        public DataTable lines;
        public DataTable others;
        public int card;
        public int derive;
        public int paytype;
        public decimal points;
        public decimal redeemed;
        public string redeemamount = "";
        public decimal ramount;
        private decimal savings;
        public string payid = "";

        public GenBoxDirect()
        {
            // others is sent as ONEX.DRCRTYPE and lines as ONEX.OLGENBOXTYPE. Table-valued
            // parameters match columns by position, so the order and types here must follow those
            // server types.
            others =  new DataTable();

            DataColumn Col = new DataColumn("SNO", typeof(int));
            others.Columns.Add(Col);

            Col = new DataColumn("ACCOUNT", typeof(int));
            others.Columns.Add(Col);

            Col = new DataColumn("DEBIT", typeof(decimal));
            others.Columns.Add(Col);

            Col = new DataColumn("CREDIT", typeof(decimal));
            others.Columns.Add(Col);

            Col = new DataColumn("COUPON", typeof(int));
            others.Columns.Add(Col);

            Col = new DataColumn("SERIES", typeof(string));
            others.Columns.Add(Col);

            Col = new DataColumn("POSPAY", typeof(int));
            others.Columns.Add(Col);

            lines = new DataTable();

            Col = new DataColumn("SNO", typeof(int));
            lines.Columns.Add(Col);

            Col = new DataColumn("GOODS", typeof(int));
            lines.Columns.Add(Col);

            Col = new DataColumn("BARCODE", typeof(string));
            lines.Columns.Add(Col);

            Col = new DataColumn("BATCH", typeof(int));
            lines.Columns.Add(Col);

            Col = new DataColumn("BATCHNUMBER", typeof(string));
            lines.Columns.Add(Col);

            Col = new DataColumn("QUANTITY", typeof(decimal));
            lines.Columns.Add(Col);

            Col = new DataColumn("FREE", typeof(string));
            lines.Columns.Add(Col);

            Col = new DataColumn("RATE", typeof(decimal));
            lines.Columns.Add(Col);

            Col = new DataColumn("DISCOUNT", typeof(decimal));
            lines.Columns.Add(Col);

            Col = new DataColumn("NARRATION", typeof(string));
            lines.Columns.Add(Col);

        }

        /// <summary>
        /// Rewrites SNO as 1..n in current row order on every call, so gaps from removed rows or
        /// values set by the caller do not reach the server.
        /// </summary>
        private void Renumber()
        {
            for (int k = 0; k < others.Rows.Count; k++)
            {
                others.Rows[k]["SNO"] = k + 1;
            }

            for (int k = 0; k < lines.Rows.Count; k++)
            {
                lines.Rows[k]["SNO"] = k + 1;
            }
        }

        public async Task<Tuple<bool, int, string>> WriteGenBoxAsync()
        {
            // This local number shadows the field: this.number is the caller's number sent in, and
            // the local receives the number the procedure assigns.
            int trans = 0;
            string number = "";
            bool OK = false;
            SqlConnection Connection = null;

            try
            {
                // Both bounds are inclusive. A DorlenoException thrown here is caught below like
                // any other error, so a failed check is reported and returned as false.
                if (date < Settings.Global.StartDate || date > Settings.Global.EndDate)
                {
                    throw new DorlenoException("Order date does not\nbelong to the current financial year !");

                }

                if (card == 0)
                {
                    if (points > 0 || redeemed > 0)
                    {
                        throw new DorlenoException("Invalid points or redempton !");
                    }
                }

                // Redemption amount and redeemed value must both be zero or both be set: ramount
                // 50 with redeemed 0 fails, and so does ramount 0 with redeemed 10.
                if (ramount > 0 && redeemed == 0)
                {
                    throw new DorlenoException("Invalid points or redempton !");
                }

                if (ramount == 0 && redeemed > 0)
                {
                    throw new DorlenoException("Invalid points or redempton !");
                }

                // The cleaned values are written back to the fields, so the object keeps them
                // after the call, even when the write later fails.
                this.number = Utility.GetValidatedSQLText(this.number);
                this.name = Utility.GetValidatedSQLText(name);
                this.ada = Utility.GetValidatedSQLText(ada);
                this.adb = Utility.GetValidatedSQLText(adb);
                this.city = Utility.GetValidatedSQLText(city);
                this.pin = Utility.GetValidatedSQLText(pin);
                this.mobile = Utility.GetValidatedSQLText(mobile);
                this.tin = Utility.GetValidatedSQLText(tin);
                this.pan = Utility.GetValidatedSQLText(pan);
                this.refnumber = Utility.GetValidatedSQLText(refnumber);
                this.payid = Utility.GetValidatedSQLText(payid);


                // others may be empty; only lines must have rows.
                if (lines.Rows.Count == 0)
                {
                    throw new DorlenoException("No valid lines !");
                }

                Renumber();

                Connection = await ConnectionString.GetConnectionAsync();
                int Round = Settings.Global.Decimals;

                string Command = "EXEC ONEX.OLGENBOXNG @OPERATOR, @SESSION, @PARENT, @DOCUMENT, @SUBDOCUMENT, @LOCATION, @DATE, @REVERSEDATE, @ACCOUNT, @SALESMAN, @ROUTE, "
                    + "@PEOPLE, @EMPLOYEE, @ROUND, @UNUMBER, @UNAME, @UADA, @UADB, @UCITY, @USTATE, @UPIN, @UMOBILE, @UTIN, @UPAN, @ODATE, @ONUMBER, @TILLNO, "
                    + "@CARD, @POINTS, @REDEEMED, @RAMOUNT, @SAVINGS, @MPOSPAY, @PAYID, @DERIVE, @INVTRANS, @DRCR, @NID OUTPUT, @NNUMBER OUTPUT;";

                SqlCommand SC = new SqlCommand(Command, Connection);
                // Zero means no timeout: the call waits for the procedure however long it runs.
                SC.CommandTimeout = 0;
                // Parameter names must match the EXEC text; @PARENT carries id and @MPOSPAY
                // carries paytype.
                SC.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                SC.Parameters.AddWithValue("@SESSION", Settings.Session);
                SC.Parameters.AddWithValue("@PARENT", id);
                SC.Parameters.AddWithValue("@DOCUMENT", document);
                SC.Parameters.AddWithValue("@SUBDOCUMENT", subdocument);
                SC.Parameters.AddWithValue("@LOCATION", location);
                SC.Parameters.AddWithValue("@DATE", date.GetJustDate());
                SC.Parameters.AddWithValue("@REVERSEDATE", date.GetJustDate().GetReverseDateString());
                SC.Parameters.AddWithValue("@ACCOUNT", account);
                SC.Parameters.AddWithValue("@SALESMAN", salesman);
                SC.Parameters.AddWithValue("@ROUTE", route);
                SC.Parameters.AddWithValue("@PEOPLE", people);
                SC.Parameters.AddWithValue("@EMPLOYEE", employee);
                SC.Parameters.AddWithValue("@ROUND", Round);
                SC.Parameters.AddWithValue("@UNUMBER", this.number);
                SC.Parameters.AddWithValue("@UNAME", name);
                SC.Parameters.AddWithValue("@UADA", ada);
                SC.Parameters.AddWithValue("@UADB", adb);
                SC.Parameters.AddWithValue("@UCITY", city);
                SC.Parameters.AddWithValue("@USTATE", state);
                SC.Parameters.AddWithValue("@UPIN", pin);
                SC.Parameters.AddWithValue("@UMOBILE", mobile);
                SC.Parameters.AddWithValue("@UTIN", tin);
                SC.Parameters.AddWithValue("@UPAN", pan);
                // A missing order date is sent as DBNull, so the procedure receives SQL NULL.
                SC.Parameters.AddWithValue("@ODATE", odate == null ? DBNull.Value : odate.Value.GetJustDate());
                SC.Parameters.AddWithValue("@ONUMBER", onumber);
                SC.Parameters.AddWithValue("@TILLNO", tillno);
                SC.Parameters.AddWithValue("@CARD", card);
                SC.Parameters.AddWithValue("@POINTS", points);
                SC.Parameters.AddWithValue("@REDEEMED", redeemed);
                SC.Parameters.AddWithValue("@RAMOUNT", ramount);
                SC.Parameters.AddWithValue("@SAVINGS", savings);
                SC.Parameters.AddWithValue("@MPOSPAY", paytype);
                SC.Parameters.AddWithValue("@PAYID", payid);
                SC.Parameters.AddWithValue("@DERIVE", derive);
                SC.Parameters.Add("@INVTRANS", SqlDbType.Structured);
                SC.Parameters["@INVTRANS"].TypeName = "ONEX.OLGENBOXTYPE";
                SC.Parameters["@INVTRANS"].Value = lines;
                SC.Parameters.Add("@DRCR", SqlDbType.Structured);
                SC.Parameters["@DRCR"].TypeName = "ONEX.DRCRTYPE";
                SC.Parameters["@DRCR"].Value = others;
                SC.Parameters.Add("@NID", SqlDbType.Int);
                SC.Parameters["@NID"].Direction = ParameterDirection.Output;
                // Size 20 caps the returned number at 20 characters.
                SC.Parameters.Add("@NNUMBER", SqlDbType.VarChar, 20);
                SC.Parameters["@NNUMBER"].Direction = ParameterDirection.Output;
                await SC.ExecuteNonQueryAsync();

                // Output values are read only after ExecuteNonQueryAsync completes. A NULL output
                // makes these casts throw, which ends in the catch with a false result.
                trans = (int)SC.Parameters["@NID"].Value;
                number = (string)SC.Parameters["@NNUMBER"].Value;
                OK = true;
            }
            catch (Exception Ex)
            {
                // On any failure the result is (false, 0, "") once the error has gone to
                // ShowError.
                OK = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                // Runs on every path, including failures before the connection was obtained, when
                // Connection is still null.
                ConnectionString.CloseConnection(Connection);
            }

            return new Tuple<bool, int, string>(OK, trans, number);
        }

        public static decimal GetQuantity(decimal Quantity, decimal Conversion)
        {
            // A Conversion of zero or less counts as 1. The product is written with six decimals
            // in invariant culture and cut at the point, which truncates the fraction: 2.5 × 12
            // gives 30, 1.75 × 3 = 5.25 gives 5, and -1.5 gives -1.
            string S = (Quantity * (Conversion > 0 ? Conversion : 1)).ToString("F6", CultureInfo.InvariantCulture).Trim();
            // Rounding to six places happens before the cut, so 0.9999996 becomes 1.000000 and
            // returns 1.
            return decimal.Parse(S[..S.IndexOf(".")], CultureInfo.InvariantCulture);
        }
    }
}
