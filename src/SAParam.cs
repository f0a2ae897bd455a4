/*
 * Holds the options and working table names for a sales report by salesman or by route; Type "S"
 * selects salesman and any other value selects route. Dates and location are read from Settings
 * and Utility when an instance is created, and SATransactionsSQL fills in the three table names.
 */
using System;

namespace Dorleno
{
    public class SAParam
    {
        public string Type = "S";
        public string Caption { get { return Type == "S" ? "Salesman" : "Route or Area"; } }
        /// <summary>
        /// Used both as the TRANS column name and as the name of the table joined for display
        /// names.
        /// </summary>
        public string FTName { get { return Type == "S" ? "SALESMAN" : "ROUTE"; } }

        public DateTime From = Settings.StartDate.Value;
        public DateTime To = Utility.GetReportDate();
        public int Location = Settings.Location;
        public string LocationName = Settings.Global.LocationName;

        public string InputXML = "";
        public string FilterProperties = "";

        public Document Document;
        public string Transactions;
        public string Report;
        public string GoodsReport;

        public int SAID;
        public int Salesman;
        public int Consultant;
        public string SAName = "";

        public bool IsSum = true;
        public bool IsBatch = true;
        public string SalesmanName = "";
        public string ConsultantName = "";
    }
}
