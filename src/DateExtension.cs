/*
 * Extension methods that turn dates into text, numbers and period bounds. Most are pure
 * calculations on the date parts: sortable yyyyMMdd integers and their reversed form, SQL date
 * text, month, Sunday-to-Saturday week and calendar-quarter ranges, and a minute count from 1
 * January 2020 with its inverse. GetMonth and GetQuarter build on MonthBegin and MonthEnd, and the
 * string forms build on the number forms. Only GetSQLDateSort reaches the database, taking a
 * connection from ConnectionString and handing it back to CloseConnection whatever the outcome.
 */
using Microsoft.Data.SqlClient;
using System;

namespace Dorleno
{
    public static class DateExtension
    {
        /// <summary>
        /// Fixed English names, so month text does not follow the current culture; index 0 is
        /// January.
        /// </summary>
        public static string[] MonthNames = {"January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        public static string GetMonthName(this DateTime Date)
        {
            return MonthNames[Date.Month-1];
        }

        public static DateTime GetJustDate(this DateTime Date)
        {
            // Drops the time of day; the result's Kind is Unspecified.
            return new DateTime(Date.Year, Date.Month, Date.Day);
        }

        public static string GetJustDateSQL(this DateTime Date)
        {
            // Parts are not zero-padded: 5 March 2024 gives "2024-3-5", the form DateFromSQLString
            // reads back.
            return Date.Year + "-" + Date.Month + "-" + Date.Day;
        }

        public static int GetDateNumber(this DateTime Date)
        {
            // Joins the year with a two-digit month and day, then parses: 5 March 2024 gives
            // 20240305, so numeric order follows date order.
            return int.Parse(Date.Year + Date.Month.ToString().PadLeft(2, '0') + Date.Day.ToString().PadLeft(2, '0'));
        }

        public static string GetDateString(this DateTime Date)
        {
            return (GetDateNumber(Date)).ToString().Trim();
        }

        public static int GetReverseDateNumber(this DateTime Date)
        {
            var date = Date.Year + Date.Month.ToString().PadLeft(2, '0') + Date.Day.ToString().PadLeft(2, '0');
            // Subtracting from 99999999 reverses the order so later dates sort first: 20240305
            // gives 79759694.
            return 99999999 - int.Parse(date);
        }

        public static string GetReverseDateString(this DateTime Date)
        {
            return (GetReverseDateNumber(Date)).ToString().Trim();
        }

        public static string DateFromParts(this DateTime Date)
        {
            // Builds DATEFROMPARTS call text for a SQL statement: 5 March 2024 gives
            // DATEFROMPARTS(2024,3,5).
            return "DATEFROMPARTS(" + Date.Year + "," + Date.Month + "," + Date.Day + ")";
        }

        /// <summary>
        /// One part of a date for a label field: "DD" and "MM" two digits, "MMM" the first three
        /// letters of the month name, "YY" and "YYYY" the year; 5 March 2024 gives 05, 03, Mar,
        /// 24 and 2024. No date, or another part, gives "".
        /// </summary>
        public static string DatePart(this DateTime? Date, string Part)
        {
            if (Date == null) return "";
            DateTime D = Date.Value;
            switch (Part)
            {
                case "DD": return D.Day.ToString().PadLeft(2, '0');
                case "MM": return D.Month.ToString().PadLeft(2, '0');
                case "MMM": return D.GetMonthName().Substring(0, 3);
                case "YY": return (D.Year % 100).ToString().PadLeft(2, '0');
                case "YYYY": return D.Year.ToString();
                default: return "";
            }
        }

        public static DateTime MonthBegin(this DateTime Date)
        {
            return new DateTime(Date.Year, Date.Month, 1);
        }

        public static DateTime MonthEnd(this DateTime Date)
        {
            // Day 28 exists in every month, so step forward until the month changes, then back one
            // day: February 2024 goes 28, 29, 1 March and returns 29 February.
            var DT = new DateTime(Date.Year, Date.Month, 28);
            var Curr = DT.Month;
            while (DT.Month == Curr)
            {
                DT = DT.AddDays(1);
            }
            DT = DT.AddDays(-1);
            return DT;
        }

        public static void GetWeek(this DateTime Date, out DateTime Start, out DateTime End)
        {
            Start = Date;
            // DayOfWeek 0 is Sunday; walking back up to six days finds the week's Sunday, and both
            // bounds keep the time of day from Date.
            while (Start.DayOfWeek != 0)
            {
                Start = Start.AddDays(-1);
            }
            End = Start;
            while (End.DayOfWeek != System.DayOfWeek.Saturday)
            {
                End = End.AddDays(1);
            }
        }

        public static void GetMonth(this DateTime Date, out DateTime Start, out DateTime End)
        {
            Start= Date.MonthBegin();
            End = Date.MonthEnd();
        }
        
        public static void GetQuarter(this DateTime Date,out DateTime Start, out DateTime End)
        {
            int iStart = 0;
            int iEnd = 0;
            // Months 10 to 12 fall to the default; each quarter is fixed by its first and last
            // month.
            switch (Date.Month)
            {
                case 1:
                case 2:
                case 3:
                    iStart = 1;
                    iEnd = 3;
                    break;
                case 4:
                case 5:
                case 6:
                    iStart = 4;
                    iEnd = 6;
                    break;
                case 7:
                case 8:
                case 9:
                    iStart = 7;
                    iEnd = 9;
                    break;
                default:
                    iStart = 10;
                    iEnd = 12;
                    break;
            }
            Start = new DateTime(Date.Year, iStart, 1);
            // Day 28 of the quarter's last month is always valid, and MonthEnd moves it to that
            // month's last day.
            End = (new DateTime(Date.Year, iEnd, 28)).MonthEnd();
        }

        public static string GetSQLDateSort(this DateTime Date)
        {
            var DateSort = "";
            SqlConnection conn = null;
            // The sort text comes from a database function, with the date passed as a parameter.
            string stmt = "SELECT ONEX.GETDATESORT(@DATE);";
            try
            {
                conn = ConnectionString.GetConnection();
                var cmd = new SqlCommand(stmt, conn);
                cmd.Parameters.AddWithValue("@DATE", Date);
                DateSort=(string)cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                // Any failure is reported through ExceptionMessage and yields an empty string; the
                // finally block closes the connection on both paths.
                DateSort = "";
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
            return DateSort;
        }

        public static int DateToMoment(this DateTime Date)
        {
            var DD = new DateTime(2020, 1, 1);
            // Minutes since midnight on 1 January 2020, seconds dropped: 2 January 2020 01:30
            // gives 1440 + 90 = 1530; earlier dates give negative counts.
            return (int)(new DateTime(Date.Year, Date.Month, Date.Day, Date.Hour, Date.Minute, 0) - DD).TotalMinutes;
        }

        public static DateTime MomentToDate(int Minutes)
        {
            var DD = new DateTime(2020, 1, 1);
            // Undoes DateToMoment by splitting into hours and minutes; 1530 becomes 25 hours 30
            // minutes, landing on 2 January 2020 01:30.
            int Hours = (int)Math.Floor(Minutes / 60.0);
            int Mins = Minutes % 60;
            TimeSpan TS = new TimeSpan(Hours, Mins, 0);
            return DD + TS;
        }

        public static string GetTime(this int InMinutes)
        {
            var Hours = (int)Math.Floor(InMinutes / 60.0); 
            // Hours do not wrap at 24: 125 gives "02:05" and 1530 gives "25:30".
            return Hours.ToString().PadLeft(2, '0') + ":" + (InMinutes%60).ToString().PadLeft(2, '0');
        }

        public static int TimeToMinutes(DateTime Date)
        {
            // Minutes since midnight of the same day; 13:45 gives 825.
            return Date.Hour * 60 + Date.Minute;
        }

        public static DateTime DateFromSQLString(this string ds)
        {
            var DT = DateTime.Now;
            // Expects year, month and day separated by '-', as GetJustDateSQL writes them; any
            // other part count throws, as do int.Parse and the DateTime constructor on bad
            // numbers, so the DateTime.Now start value is never returned.
            var parts = ds.Split(new char[] { '-' });
            if (parts.Length == 3)
            {
                DT = new DateTime(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
            }
            else throw new Exception("Invalid date format !");
            return DT;
        }
    }
}
