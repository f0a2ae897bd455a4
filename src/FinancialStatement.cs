/*
 * Computes income, expense, asset and liability amounts per account and per group for one date
 * range, and pairs two such ranges for comparison. A FinancialStatement copies the shared group
 * and account tables, runs stored procedures on a single connection to fill temp tables and return
 * stock figures, and reads the results into Summary and Adjustments. BuildReport then writes each
 * account's AMOUNT and rolls it up the group hierarchy. TwoYears and TwoPeriods derive the
 * matching range one year back, call Finalisation.InitAsync, and build the previous statement
 * before the current one, stopping at the first failure. Errors are shown to the user and returned
 * as false rather than thrown.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;

namespace Dorleno
{
	public class FinancialStatement
	{
		public string FieldName { get; set; }
		public string Description
		{
			get
			{
				// Joins the range and caption, as in "<From> To <To> (Current)", using the global
				// date format.
				return From.ToString(Settings.Global.DateFormatString) + " To " + To.ToString(Settings.Global.DateFormatString) + " (" + Caption + ")";
			}
		}
		public DateTime From { get; set; } = Settings.StartDate.Value;
		public DateTime To { get; set; } = Settings.EndDate.Value;
		/// <summary>
		/// Takes the first three letters of the start and end month names, joined by a hyphen, so
		/// April to March gives "Apr-Mar".
		/// </summary>
		public string Caption { get; set; } = DateExtension.GetMonthName(Settings.StartDate.Value).Substring(0, 3) + "-" + DateExtension.GetMonthName(Settings.EndDate.Value).Substring(0, 3);
		public DataTable Accounts;
		public DataTable Groups;
		public DataTable Summary;
		public DataTable Adjustments;
		public decimal OpeningStock;
		public decimal ClosingStock;
		/// <summary>
		/// These differences come back from STOCKDIFFERENCE. BuildReport seeds PANDLOpening with
		/// PreviousDifference and PANDLCurrent with CurrentDifference.
		/// </summary>
		public decimal PreviousDifference;		
		public decimal CurrentDifference;		
		/// <summary>
		/// These hold the profit and loss parts in debit-positive form while BuildReport runs, and
		/// are negated at its end so that a profit reads positive. PANDLClosing is the sum of the
		/// other three.
		/// </summary>
		public decimal PANDLOpening;
		public decimal PANDLCurrent;
		public decimal PANDLAppropriations;
		public decimal PANDLClosing;
		/// <summary>
		/// True when From equals the start of the first financial year. In that case income and
		/// expense openings stay in the account amounts instead of moving into PANDLOpening.
		/// </summary>
		public bool IsBeginAll;
		/// <summary>
		/// Guards ReverseAdjustments so that Summary is adjusted at most once.
		/// </summary>
		public bool Reversed;
		/// <summary>
		/// Requires Finalisation.InitAsync to have loaded its tables. Clone copies only the schema
		/// and Utility.CopyTable supplies the rows, which gives each statement its own table
		/// objects to accumulate AMOUNT in.
		/// </summary>
		public FinancialStatement()
		{
			FieldName = "C" + Finalisation.FieldCounter.ToString();
			Finalisation.FieldCounter++;
			Accounts = Finalisation.Accounts.Clone();
			Utility.CopyTable(Finalisation.Accounts, Accounts);
			Groups = Finalisation.Groups.Clone();
			Utility.CopyTable(Finalisation.Groups, Groups);
		}		
		/// <summary>
		/// Returns null when no #ACCOUNTS row carries the account.
		/// </summary>
		public DataRow GetSummaryRow(int Account)
		{			
			foreach (DataRow R in Summary.Rows)
			{
				if ((int)R["ACCOUNT"] == Account)
					return R;
			}
			return null;
		}
		public DataRow GetGroupRow(int Group)
		{
			foreach (DataRow R in Groups.Rows)
			{
				if ((int)R["ID"] == Group)
					return R;
			}
			return null;
		}
		/// <summary>
		/// Top-level groups have PARENT 0. Returns the first one whose REPORTSIDE code matches the
		/// side, or null if none does.
		/// </summary>
		public DataRow GetTopMostRow(ReportSide RS)
		{
			foreach (DataRow R in Groups.Rows)
			{
				if ((int)R["PARENT"] == 0)
				{
					if (RS == ReportSide.Asset && (string)R["REPORTSIDE"] == "A")
						return R;
					if (RS == ReportSide.Liability && (string)R["REPORTSIDE"] == "L")
						return R;
					if (RS == ReportSide.Income && (string)R["REPORTSIDE"] == "I")
						return R;
					if (RS == ReportSide.Expenditure && (string)R["REPORTSIDE"] == "E")
						return R;
				}
			}
			return null;
		}
		public DataRow GetInventoryRow()
		{
			foreach (DataRow R in Accounts.Rows)
			{				
				if ((string)R["TYPE"] == "I")
					return R;
			}
			return null;
		}
		public bool IsInventoryRow(DataRow R)
		{
			if ((string)R["TYPE"] == "I")
				return true;
			return false;
		}
		public DataRow GetPandLRow()
		{
			foreach (DataRow R in Accounts.Rows)
			{
				if ((string)R["TYPE"] == "A")
					return R;
			}
			return null;
		}
		public bool IsPANDLRow(DataRow R)
		{
			if ((string)R["TYPE"] == "A")
				return true;
			return false;
		}
		/// <summary>
		/// Any code other than A, L and I, including a blank, is treated as Expenditure.
		/// </summary>
		public ReportSide GetReportSide(DataRow G)
		{
			switch ((string)G["REPORTSIDE"])
			{
				case "A": return ReportSide.Asset;
				case "L": return ReportSide.Liability;
				case "I": return ReportSide.Income;
				default: return ReportSide.Expenditure;
			}
		}
		public async Task<bool> Get_ValueAsync()
		{
			bool isReady = false;
			SqlConnection Connection = null;
			try
			{
				// Compared with the first entry in Settings.FinYears, time of day included.
				IsBeginAll = (From == Settings.FinYears[0].StartDate) ? true : false;
				Connection = await ConnectionString.GetConnectionAsync();
				SqlCommand Command = new SqlCommand("", Connection);
				Command.CommandTimeout = 0;
				// The temp tables are created first on this connection because the procedures and
				// the later SELECTs use them. They vanish when the connection closes in finally.
				Command.CommandText = ValuationSQL.StockTable();
				await Command.ExecuteNonQueryAsync();
				Command.CommandText = ValuationSQL.InventoryTable();
				await Command.ExecuteNonQueryAsync();
				Command.CommandText = Finalisation.AccountTable();
				await Command.ExecuteNonQueryAsync();
				Command.CommandText = FinalisationSQL.AdjustmentsTable();
				await Command.ExecuteNonQueryAsync();
				Command.CommandText = "EXEC ONEX.STOCKDIFFERENCE @OPERATOR, @SESSION, @FROM, @TO, @VALUATION, @DECIMALS, @CLOSING OUTPUT, @OLD OUTPUT, @NEW OUTPUT, @OPENING OUTPUT; ";
				Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				Command.Parameters.AddWithValue("@FROM", From.GetJustDate());
				Command.Parameters.AddWithValue("@TO", To.GetJustDate());
				Command.Parameters.AddWithValue("@VALUATION", Settings.GoodsSetting.Valuation);
				Command.Parameters.AddWithValue("@DECIMALS", Settings.Global.Decimals);
				// Decimal output parameters need an explicit precision and scale; 18,4 matches the
				// decimal columns of #ACCOUNTS.
				Command.Parameters.Add("@CLOSING", SqlDbType.Decimal);
				Command.Parameters["@CLOSING"].Precision = 18;
				Command.Parameters["@CLOSING"].Scale = 4;
				Command.Parameters["@CLOSING"].Direction = ParameterDirection.Output;
				Command.Parameters.Add("@OLD", SqlDbType.Decimal);
				Command.Parameters["@OLD"].Precision = 18;
				Command.Parameters["@OLD"].Scale = 4;
				Command.Parameters["@OLD"].Direction = ParameterDirection.Output;
				Command.Parameters.Add("@NEW", SqlDbType.Decimal);
				Command.Parameters["@NEW"].Precision = 18;
				Command.Parameters["@NEW"].Scale = 4;
				Command.Parameters["@NEW"].Direction = ParameterDirection.Output;
				Command.Parameters.Add("@OPENING", SqlDbType.Decimal);
				Command.Parameters["@OPENING"].Precision = 18;
				Command.Parameters["@OPENING"].Scale = 4;
				Command.Parameters["@OPENING"].Direction = ParameterDirection.Output;
				await Command.ExecuteNonQueryAsync();
				ClosingStock = (decimal)Command.Parameters["@CLOSING"].Value;
				PreviousDifference = (decimal)Command.Parameters["@OLD"].Value;
				CurrentDifference = (decimal)Command.Parameters["@NEW"].Value;
				OpeningStock = (decimal)Command.Parameters["@OPENING"].Value;
				// The command is reused, so its parameters are cleared before the next procedure
				// adds the same names again, and cleared again before the plain SELECTs.
				Command.Parameters.Clear();
				Command.CommandText = "EXEC ONEX.ACCOUNTSNET @OPERATOR, @SESSION, @FROM, @TO; ";
				Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				Command.Parameters.AddWithValue("@FROM", From.GetJustDate());
				Command.Parameters.AddWithValue("@TO", To.GetJustDate());
				await Command.ExecuteNonQueryAsync();
				Command.Parameters.Clear();
				Command.CommandText = "SELECT * FROM #ACCOUNTS;";
				Summary = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				Command.CommandText = "SELECT * FROM #ADJUSTMENTS";
				Adjustments = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				// Every database read finishes before this call, so BuildReport works only on
				// in-memory tables.
				isReady = await DrawReportAsync();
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
		public Task<bool> DrawReportAsync()
		{
			// Runs the synchronous build on the thread pool so the awaiting caller is not blocked.
			return Task.Run(() => { return BuildReport(); });
		}
		public bool BuildReport()
		{
			// Amounts are worked debit-positive: debit minus credit for income and expense,
			// CLOSING for assets, with signs flipped for sides shown credit-positive. Example with
			// IsBeginAll true: an income account with debit 100 and credit 600 gives -500, adds
			// -500 to PANDLCurrent and is stored as 500. An expense with debit 300 adds 300, so
			// the accounts net to -200.
			DataRow G = null, R;
			PANDLOpening = PreviousDifference;
			PANDLCurrent = CurrentDifference;
			foreach (DataRow A in Accounts.Rows)
			{
				G = GetGroupRow((int)A["AGROUP"]);
				ReportSide RS = GetReportSide(G);
				DataRow SR = GetSummaryRow((int)A["ID"]);
				decimal Amount = 0;
				if (!IsPANDLRow(A))
				{
					if (IsInventoryRow(A))
					{
						Amount = ClosingStock;
					}
					else
					{
						if (RS == ReportSide.Income)
						{
							// Outside the first year, income and expense openings move into
							// PANDLOpening; in the first year they stay in the account's amount.
							if (!IsBeginAll)
								PANDLOpening += (decimal)SR["OPENING"];
							else
								Amount = (decimal)SR["OPENING"];
							Amount += (decimal)SR["DEBIT"] - (decimal)SR["CREDIT"];
							PANDLCurrent += Amount;
							// Income balances are credit-heavy, so negating them shows income as
							// positive.
							Amount *= -1;
						}
						if (RS == ReportSide.Expenditure)
						{
							if (!IsBeginAll)
								PANDLOpening += (decimal)SR["OPENING"];
							else
								Amount = (decimal)SR["OPENING"];
							Amount += (decimal)SR["DEBIT"] - (decimal)SR["CREDIT"];
							PANDLCurrent += Amount;
						}
						if (RS == ReportSide.Asset)
							Amount = (decimal)SR["CLOSING"];
						// Liabilities likewise carry credit CLOSING balances and are negated.
						if (RS == ReportSide.Liability)
							Amount = -1 * (decimal)SR["CLOSING"];
					}
					A["AMOUNT"] = Amount;
					// Every group on the path up to the top level receives the same amount.
					Bubble(G, Amount);
				}
				else
				{
					// For the profit and loss account, its opening joins PANDLOpening and its own
					// movement becomes the appropriations. It gets no AMOUNT here because its
					// closing is computed after the loop.
					PANDLOpening += (decimal)SR["OPENING"];
					PANDLAppropriations = (decimal)SR["DEBIT"] - (decimal)SR["CREDIT"];
					continue;
				}
			}
			R = GetPandLRow();
			// Continuing the example with a CurrentDifference of 50: PANDLCurrent is 50 - 200 =
			// -150 before the flip and 150 after. With zero opening and appropriations,
			// PANDLClosing is 150.
			PANDLClosing = PANDLOpening + PANDLCurrent + PANDLAppropriations;
			PANDLOpening *= -1;
			PANDLCurrent *= -1;
			PANDLAppropriations *= -1;
			PANDLClosing *= -1;
			R["AMOUNT"] = PANDLClosing;
			G = GetGroupRow((int)R["AGROUP"]);
			Bubble(G, PANDLClosing);
			G = GetTopMostRow(ReportSide.Expenditure);
			// Adding CurrentDifference cancels the copy inside the flipped PANDLCurrent. In the
			// example the top expenditure group gains 50 + 150 = 200, the net of the income and
			// expense accounts alone, which takes it from 300 to 500 to match income.
			G["AMOUNT"] = (decimal)G["AMOUNT"] + CurrentDifference + PANDLCurrent;
			return true;
		}
		/// <summary>
		/// The recursive roll-up stops at a group whose PARENT is 0 or less.
		/// </summary>
		public void Bubble(DataRow G, decimal Amount)
		{
			G["AMOUNT"] = (decimal)G["AMOUNT"] + Amount;
			int P = (int)G["PARENT"];
			if (P > 0)
				Bubble(GetGroupRow(P), Amount);
		}
		/// <summary>
		/// Each adjustment row's debit and credit are subtracted from every Summary row of the same
		/// account, and CLOSING drops by debit minus credit. For example, debit 40 and credit 10
		/// lower CLOSING by 30. Only Summary changes; account and group AMOUNT values are left as
		/// they are.
		/// </summary>
		public void ReverseAdjustments()
		{
			if (!Reversed)
			{
				foreach (DataRow A in Adjustments.Rows)
				{
					int ID = (int)A["ACCOUNT"];
					decimal Debit = (decimal)A["DEBIT"];
					decimal Credit = (decimal)A["CREDIT"];
					foreach (DataRow R in Summary.Rows)
					{
						if ((int)R["ACCOUNT"] == ID)
						{
							R["DEBIT"] = (decimal)R["DEBIT"] - Debit;
							R["CREDIT"] = (decimal)R["CREDIT"] - Credit;
							R["CLOSING"] = (decimal)R["CLOSING"] - Debit + Credit;
						}
					}
				}
				Reversed = true;
			}
		}
	}
	/// <summary>
	/// Compares the span from a financial year's start up to a date with the matching span one year
	/// earlier.
	/// </summary>
	public class TwoYears
	{
		public DateTime CurrentDate;
		public DateTime PreviousDate;
		public FinancialYear CurrentYear;
		public FinancialYear PreviousYear;
		public FinancialStatement PreviousFS;
		public FinancialStatement CurrentFS;
		public TwoYears(DateTime currentDate)
		{
			CurrentDate = currentDate;
			CurrentYear = null;
			PreviousYear = null;
			// Starting on day 1 of the same month a year back and stepping forward finds the same
			// day number. If that day does not exist, the loop runs into the next month and the
			// line below steps back one day, so 29 February maps to 28 February.
			PreviousDate = new DateTime(CurrentDate.Year - 1, CurrentDate.Month, 1);
			while (PreviousDate.Month == CurrentDate.Month && PreviousDate.Day < CurrentDate.Day)
			{
				PreviousDate = PreviousDate.AddDays(1);
			}
			if (PreviousDate.Month != CurrentDate.Month)
				PreviousDate = PreviousDate.AddDays(-1);
			// A year contains a date when start <= date <= end. If several years match, the last
			// one in Settings.FinYears wins; if none matches, the field stays null.
			foreach (FinancialYear FY in Settings.FinYears)
			{
				if (FY.StartDate <= PreviousDate && FY.EndDate >= PreviousDate)
				{
					PreviousYear = FY;
				}
				if (FY.StartDate <= CurrentDate && FY.EndDate >= CurrentDate)
				{
					CurrentYear = FY;					
				}
			}
		}
		public async Task<bool> DrawReportAsync()
		{
			bool isReady = false;
			try
			{
				// The shared tables must load first because both statement constructors copy them.
				isReady = await Finalisation.InitAsync();
				if (isReady)
				{
					isReady = false;
					// With no previous year, only the current statement is built, and that still
					// counts as success.
					if (PreviousYear != null)
					{
						PreviousFS = new FinancialStatement
						{
							From = PreviousYear.StartDate,
							To = PreviousDate,
							Caption = "Previous"
						};
						isReady = await PreviousFS.Get_ValueAsync();
					}
					else
						isReady = true;
					if (isReady)
					{
						isReady = false;
						// A null CurrentYear makes reading StartDate throw, which the catch
						// reports by returning false.
						CurrentFS = new FinancialStatement
						{
							From = CurrentYear.StartDate,
							To = CurrentDate,
							Caption = "Current"
						};
						isReady = await CurrentFS.Get_ValueAsync();
					}
				}
			}
			catch (Exception Ex)
			{
				isReady = false;
				ExceptionMessage.ShowError(Ex, "Error");
			}
			return isReady;
		}
	}
	/// <summary>
	/// Compares any range with the same range shifted back one year, using the same day-matching
	/// rule as TwoYears.
	/// </summary>
	public class TwoPeriods
	{
		public DateTime CurrentFrom;
		public DateTime CurrentTo;
		public DateTime PreviousFrom;
		public DateTime PreviousTo;
		public FinancialYear CurrentYear;
		public FinancialYear PreviousYear;
		public FinancialStatement PreviousFS;
		public FinancialStatement CurrentFS;
		public TwoPeriods(DateTime currentFrom, DateTime currentTo)
		{
			CurrentFrom = currentFrom;
			CurrentTo = currentTo;
			CurrentYear = null;
			PreviousYear = null;
			PreviousFrom = new DateTime(CurrentFrom.Year - 1, CurrentFrom.Month, 1);
			while (PreviousFrom.Month == CurrentFrom.Month && PreviousFrom.Day < CurrentFrom.Day)
				PreviousFrom = PreviousFrom.AddDays(1);
			if (PreviousFrom.Month != CurrentFrom.Month)
				PreviousFrom = PreviousFrom.AddDays(-1);
			PreviousTo = new DateTime(CurrentTo.Year - 1, CurrentTo.Month, 1);
			while (PreviousTo.Month == CurrentTo.Month && PreviousTo.Day < CurrentTo.Day)
				PreviousTo = PreviousTo.AddDays(1);
			if (PreviousTo.Month != CurrentTo.Month)
				PreviousTo = PreviousTo.AddDays(-1);
			foreach (FinancialYear FY in Settings.FinYears)
			{
				// The previous year is set only when the shifted range is in order and lies wholly
				// inside one financial year.
				if (PreviousFrom <= PreviousTo && FY.StartDate <= PreviousFrom && FY.EndDate >= PreviousTo)
				{
					PreviousYear = FY;
				}
				if (CurrentFrom <= CurrentTo && FY.StartDate <= CurrentFrom && FY.EndDate >= CurrentTo)
				{
					CurrentYear = FY;
				}
			}
		}
		/// <summary>
		/// Unlike TwoYears, both statements use the given ranges directly rather than starting at a
		/// financial year's start.
		/// </summary>
		public async Task<bool> DrawReportAsync()
		{
			bool isReady = false;
			try
			{
				isReady = await Finalisation.InitAsync();
				if (isReady)
				{
					isReady = false;
					if (PreviousYear != null)
					{
						PreviousFS = new FinancialStatement
						{
							From = PreviousFrom,
							To = PreviousTo,
							Caption = "Previous"
						};
						isReady = await PreviousFS.Get_ValueAsync();
					}
					else
						isReady = true;
					if (isReady)
					{
						isReady = false;
						CurrentFS = new FinancialStatement
						{
							From = CurrentFrom,
							To = CurrentTo,
							Caption = "Current"
						};
						isReady = await CurrentFS.Get_ValueAsync();
					}
				}
			}
			catch (Exception Ex)
			{
				isReady = false;
				ExceptionMessage.ShowError(Ex, "Error");
			}
			return isReady;
		}
	}
}
