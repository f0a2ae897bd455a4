/*
 * Holds report parameter objects, builds SQL text for a goods transaction table with one column
 * per tax type, loads batches for a goods item, and derives a unit rate for an inbound lot. The
 * tax columns come from Settings.TaxSystem.TaxTypes. TableSql and UpdateGSTSql therefore rely on
 * the same tax setup for their T-prefixed column names to line up.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;

namespace Dorleno
{
	public class ReportParams
	{
		/// <summary>
		/// new int() and new decimal() are 0, and new DateTime() is DateTime.MinValue, so unset
		/// ids, amounts and dates read as zero or the minimum date.
		/// </summary>
		public int ID = new int();
		public int Goods = new int();
		public int GoodsGroup = new int();
		public int Batch = new int();
		public int Location = new int();
		public int Document = new int();
		public int Account = new int();
		public int AccountGroup = new int();
		public string OSide = string.Empty;
		public string CSide = string.Empty;
		public string FromSQL = string.Empty;
		public string ToSQL = string.Empty;
		public string Name = string.Empty;
		public string Code = string.Empty;
		public string Type = string.Empty;
		public string Title = string.Empty;
		public string Number = string.Empty;
		public string AccountName = string.Empty;
		public string GoodsName = string.Empty;
		public string LocationName = string.Empty;
		public string PointsCardName = string.Empty;
		public string TransactionType = string.Empty;
		public string DocumentName = string.Empty;
		public string SalesmanName = string.Empty;
		public string ConsultantName = string.Empty;
		public string Mobile = string.Empty;
		public DateTime Date = new DateTime();
		public DateTime From = new DateTime();
		public DateTime To = new DateTime();
		public DateTime PeriodFrom = new DateTime();
		public DateTime PeriodTo = new DateTime();
		public decimal Points = new decimal();
		public decimal Balance = new decimal();
		public decimal Opening = new decimal();
		public decimal Closing = new decimal();
		public Boolean IsMargin = false;
		public bool IsReady = false;
		public DataTable T;
		public ReportParams()
		{
		}
	}
	public class RPParams
	{
		/// <summary>
		/// Date is taken from Utility.GetReportDate each time an instance is constructed.
		/// </summary>
		public string Type = "R";
		public int Salesman = new int();
		public DateTime Date = Utility.GetReportDate();
		public BillsType BillsType;
		public RPParams()
		{
		}
	}
	public static class GSTSql
	{
		public static string TableSql(string TableName)
		{
			// The tax columns are spliced in before NET. GSTFieldsSql ends each one with ", ", so
			// NET follows directly, and with no tax types the column list goes straight from
			// TAXPOSTED to NET.
			return "CREATE TABLE ONEX." + TableName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', DOCUMENT INT DEFAULT 0, ACCOUNT INT DEFAULT 0, INVTRANS INT DEFAULT 0, GOODS INT DEFAULT 0, DIVISION CHAR(1) DEFAULT '', CONVERSION DECIMAL(18,4) DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0, FREE CHAR(1) DEFAULT 'N', AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, MAINTAX INT DEFAULT 0, TAXPOSTED CHAR(1) DEFAULT 'Y', " + FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0)";
		}
		public static string TransactionsSql(int Goods,int Batch, int Location, int Document,int Account,string GSA,string Trading,int Company = 0)
		{
			// Amount figures are zeroed unless their posted flag is 'Y', and NET is kept when
			// either flag is 'Y'.
			return "SELECT T.ID AS TRANS, CONCAT(T.DATESORT, T.NUMBER) AS SORTCOL, T.DATE, T.NUMBER, T.DOCUMENT, T.ACCOUNT, I.ID, IV.GOODS, I.DIVISION, IV.CONVERSION, I.QUANTITY, I.FREE, CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END AS AMOUNT, CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END AS DPOSTED, CASE WHEN I.TAXPOSTED = 'Y' THEN I.TAXABLE ELSE 0 END AS TAXABLE, I.MAINTAX, I.TAXPOSTED, " +
						"CASE WHEN I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y' THEN I.NET ELSE 0 END AS NET " +
						"FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " + (GSA != "A" || Trading != "A" || Company > 0 ? "INNER JOIN ONEX.GOODS AS G ON IV.GOODS = G.ID " : "") +
						"WHERE T.TYPE = 'R' AND T.DATE >= @BEGIN AND T.DATE <= @END" + (Document > 0 ? " AND T.DOCUMENT = " + Document.ToString() : " AND T.BALANCE = 'Y'") + (Account > 0 ? " AND T.ACCOUNT = " + Account.ToString() : "") + (Goods > 0 ? " AND IV.GOODS = " + Goods.ToString() : "") + 
						 (Batch > 0 ? " AND IV.BATCH = " + Batch.ToString() : "") + (Location > 0 ? " AND IV.LOCATION = " + Location.ToString() : "") + 
						 (GSA != "A" ? " AND G.TYPE = '" + GSA?.Replace("'", "''") + "'" : "") + (Trading != "A" ? " AND G.TRADING = '" + Trading?.Replace("'", "''") + "'" : "") + (Company > 0 ? " AND G.GOODSCOMPANY = " + Company.ToString() : "") + ";";
		}
	}
	
	public static class FinancialFunctions
	{
		public static string GSTFieldsSql()
		{
			string S = "";
			foreach(TaxType T in Settings.TaxSystem.TaxTypes)
			{
				// Tax types with IDs 1 and 3 give "T1 DECIMAL(18,4) DEFAULT 0, T3 DECIMAL(18,4)
				// DEFAULT 0, "; an empty list gives an empty string.
				S = S + "T" + T.ID.ToString() + " DECIMAL(18,4) DEFAULT 0, ";
			}
			return S;
		}
		public static string UpdateGSTSql(TaxType T, string TableName)
		{
			// Rows with no GSTTRANS line of this tax type keep their current value. Matched rows
			// get the tax when TAXPOSTED is 'Y' and 0 otherwise.
			return "UPDATE " + TableName + " SET T" + T.ID.ToString() + " = CASE WHEN T.TAXPOSTED = 'Y' THEN G.TAX ELSE 0 END FROM " + TableName + " AS T INNER JOIN ONEX.GSTTRANS AS G ON T.INVTRANS = G.INVTRANS WHERE G.TAXTYPE = " + T.ID.ToString() + ";";
		}
	}
	
	public class BatchItem
	{
		public int ID { get; set; }
		public string Name { get; set; } = "(All Batches)";
		public string Code { get; set; } = "";
		public DateTime? Expiry { get; set; }
		public DateTime? Manufacture { get; set; }
		public decimal SRATEA { get; set; }
		public decimal MRP { get; set; }
		public decimal COSTRATE { get; set; }
		public decimal Conversion { get; set; }
		public string ExpiryString
		{
			get
			{
				if (!Expiry.HasValue)
					return "";
				return "Expiry : " + Expiry.Value.ToString(Settings.Global.DateFormatString);
			}
		}
		public string FullName
		{
			get
			{
				return Name + (Expiry.HasValue ? " ( Expires on : " + Expiry.Value.ToString(Settings.Global.DateFormatString) + " )" : "");
			}
		}
		/// <summary>
		/// Clears the collection first, and with AddNone puts the "(None)" placeholder with ID 0 at
		/// the top. A Goods of 0 or less leaves only that placeholder. Batches come newest expiry
		/// first when Settings.UseExpiry is set, otherwise by name.
		/// </summary>
		public static void GetBatches(int Goods, ObservableCollection<BatchItem> Batches, bool AddNone = true)
		{
			Batches.Clear();
			if (AddNone)
				Batches.Add(new BatchItem { ID = 0, Name = "(None)", COSTRATE = 0, Conversion = 0 });
			if (Goods > 0)
			{
				SqlConnection Connection = null;
				try
				{
					Connection = ConnectionString.GetConnection();
					SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.BATCH WHERE GOODS = " + Goods.ToString() + " ORDER BY " + (Settings.UseExpiry ? "EXPDATE DESC" : "NAME ASC") + ";", Connection);
					DataSet DS = new DataSet();
					SqlDataAdapter DA = new SqlDataAdapter(Command);
					DA.Fill(DS, "T");
					// A null EXPDATE becomes a null Expiry, so ExpiryString and FullName leave the
					// date out. If an error occurs partway, the items already added stay and the
					// message is shown.
					foreach (DataRow D in DS.Tables["T"].Rows)
						Batches.Add(new BatchItem { ID = (int)D["ID"], Name = (string)D["NAME"], Expiry = D["EXPDATE"] == DBNull.Value ? null : (DateTime?)D["EXPDATE"], COSTRATE = (decimal)D["COSTRATE"], Conversion = (decimal)D["CONVERSION"] });
				}
				catch (Exception ex) 
				{
					ExceptionMessage.ShowError(ex, "Batches");
				}
				finally
				{
					ConnectionString.CloseConnection(Connection);
				}
			}
		}
	}

	public class FIFOIn
	{
		public decimal Quantity;
		public decimal Amount;
		public decimal Rate;
		/// <summary>
		/// Rate is the amount per unit, so 10 units costing 250 give 25. A zero quantity throws
		/// DivideByZeroException.
		/// </summary>
		public FIFOIn(decimal Q, decimal A)
		{
			Quantity = Q;
			Amount = A;
			Rate = Amount / Quantity;
		}
	}
}
