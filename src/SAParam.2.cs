/*
 * Carries the options for a salesman or route sales report: document, date range, location and
 * filters, with defaults read from Settings on creation. SATransactionsSQL also writes its work
 * table names here. Type "S" groups by salesman, and any other value switches Caption and FTName
 * to route.
 */
using System;

namespace Dorleno
{
    public class SAParam
    {
        public Document Document;
        public string Transactions;
        public string Report;
        public string GoodsReport;
        public int SAID;
        public int Salesman;
        public int Consultant;
        public string Type = "S";
        public DateTime From = Settings.StartDate!.Value;
        public DateTime To = Utility.GetReportDate();
        public int Location = Settings.Location;
        public string LocationName = Settings.Global.LocationName;
        public string InputXML = "";
        public string FilterProperties = "";
        public string SAName = "";
        public bool IsSum = true;
        public bool IsBatch = true;
        public string SalesmanName = "";
        public string ConsultantName = "";
        public string Caption { get { return Type == "S" ? "Salesman" : "Route or Area"; } }
        public string FTName { get { return Type == "S" ? "SALESMAN" : "ROUTE"; } }
    }
}
