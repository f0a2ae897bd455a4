/*
 * Loads the account groups and the accounts that every financial statement starts from into static
 * tables. Each table gets an AMOUNT column set to zero, and every account is checked to point at
 * an existing group. InitAsync must succeed before any FinancialStatement is constructed, because
 * the constructor copies these two tables and takes the next FieldCounter value. The other helpers
 * map two-letter ROWTYPE codes to ReportRowType and scan a report table for the first row of a
 * given kind, returning null when none matches. Close resets the counter and drops both shared
 * tables.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;

namespace Dorleno
{
	public static class Finalisation
	{
		/// <summary>
		/// Numbers each statement's field name: the first statement built after Close gets "C1",
		/// the next "C2", and so on.
		/// </summary>
		public static int FieldCounter = 1;
		public static DataTable Accounts;
		public static DataTable Groups;
		public static async Task<bool> InitAsync()
		{
			bool isReady = false;
			SqlConnection Connection = null;
			try
			{
				Connection = await ConnectionString.GetConnectionAsync();
				// A Settings.AccountGrouping of "B" selects the ACCOUNTGROUP table, and any other
				// value selects ACCOUNTSGROUP. The account query below makes the same choice for
				// its AGROUP column, so groups and accounts stay matched. EXPAND is a constant 0
				// column.
				string Sql = "SELECT ID, NAME, PARENT, REPORTSIDE, TOTAL, SCHEDULE, 0 AS EXPAND FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " ORDER BY LISTORDER;";
				SqlCommand Command = new SqlCommand(Sql, Connection);
				Command.CommandTimeout = 0;
				Groups = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				DataColumn DC = new DataColumn("AMOUNT", typeof(decimal));
				Groups.Columns.Add(DC);
				foreach (DataRow R in Groups.Rows)
					R["AMOUNT"] = 0;
				Sql = "SELECT ID, NAME, TYPE, " + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " AS AGROUP FROM ONEX.ACCOUNT ORDER BY NAME;";
				Command.CommandText = Sql;
				Accounts = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				DC = new DataColumn("AMOUNT", typeof(decimal));
				Accounts.Columns.Add(DC);
				foreach (DataRow R in Accounts.Rows)
					R["AMOUNT"] = 0;
				// Each account needs an AGROUP above zero that equals some group ID. The first
				// account that fails throws, the catch shows the message, and InitAsync returns
				// false even though both tables are already assigned.
				foreach (DataRow RR in Accounts.Rows)
				{
					bool good = false;
					int AG = (int)RR["AGROUP"];
					if (AG > 0)
					{
						foreach (DataRow R in Groups.Rows)
						{
							if ((int)R["ID"] == AG)
								good = true;
						}
					}
					if (!good)
						throw new DorlenoException((string)RR["NAME"] + "\ndoes not belong to any Account Group !");
				}
				isReady = true;

			}
			catch (Exception Ex)
			{
				isReady = false;
				ExceptionMessage.ShowError(Ex, "Error");
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
			}
			return isReady;
		}
		public static string AccountTable()
		{
			// #ACCOUNTS is a session temp table, so it exists only on the connection that runs
			// this text. FinancialStatement.Get_ValueAsync creates it and reads it back on that
			// same connection.
			return "CREATE TABLE #ACCOUNTS (SNO INT DEFAULT 0, ACCOUNT INT DEFAULT 0, OPENING DECIMAL(18,4) DEFAULT 0, DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0, CLOSING DECIMAL(18,4) DEFAULT 0)";
		}
		public static ReportRowType GetReportRowType(DataRow R)
		{
			switch ((string)R["ROWTYPE"])
			{
				case "AA": return ReportRowType.Account;
				case "GG": return ReportRowType.Group;
				case "IT": return ReportRowType.IncomeTotal;
				case "ET": return ReportRowType.ExpenseTotal;
				case "AT": return ReportRowType.AssetTotal;
				case "LT": return ReportRowType.LiabilityTotal;
				case "DI": return ReportRowType.DifferenceInInventories;
				case "PP": return ReportRowType.ProfitForThePeriod;
				case "OB": return ReportRowType.OpeningBalance;
				case "AP": return ReportRowType.Appropriations;
				case "CB": return ReportRowType.ProfitCarriedToBalanceSheet;
				case "OI": return ReportRowType.OpeningStock;
				case "CI": return ReportRowType.ClosingStock;
				// Any code not listed, including one in a different letter case, maps to Other.
				default: return ReportRowType.Other;
			}
		}
		/// <summary>
		/// Linear scan: when several rows share a kind, only the first is returned.
		/// </summary>
		public static DataRow GetRow(DataTable T, ReportRowType reportRowType)
		{
			foreach (DataRow R in T.Rows)
			{
				if (GetReportRowType(R) == reportRowType)
					return R;
			}
			return null;
		}
		public static DataRow GetAccountRow(DataTable T, int Account)
		{
			foreach (DataRow R in T.Rows)
			{
				if (GetReportRowType(R) == ReportRowType.Account && (int)R["ACCOUNT"] == Account)
					return R;
			}
			return null;
		}
		public static DataRow GetGroupRow(DataTable T, int Group)
		{
			foreach (DataRow R in T.Rows)
			{
				// Report tables carry the group id in a GROUP column, unlike the Groups table,
				// which keys groups by ID.
				if (GetReportRowType(R) == ReportRowType.Group && (int)R["GROUP"] == Group)
					return R;
			}
			return null;
		}
		/// <summary>
		/// TYPE "I" marks the inventory account here and TYPE "A" marks the profit and loss account
		/// in GetPandLRow, the same codes FinancialStatement tests.
		/// </summary>
		public static DataRow GetInventoryRow(DataTable T)
		{
			foreach (DataRow R in T.Rows)
			{
				if (GetReportRowType(R) == ReportRowType.Account && (string)R["TYPE"] == "I")
					return R;
			}
			return null;
		}
		public static DataRow GetPandLRow(DataTable T)
		{
			foreach (DataRow R in T.Rows)
			{
				if (GetReportRowType(R) == ReportRowType.Account && (string)R["TYPE"] == "A")
					return R;
			}
			return null;
		}
		public static void Close()
		{
			FieldCounter = 1;
			Groups = null;			
			Accounts = null;
		}
	}
}
