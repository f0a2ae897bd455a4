using Microsoft.Data.SqlClient;
using Dorleno.Documents;
using Dorleno.Printing;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;

namespace Dorleno
{
    /// <summary>
    /// Main Engine for Transactions
    /// </summary>
    public static class DocumentUtility
    {
        /// <summary>
        /// Method to directly print a Form
        /// </summary>
        /// <param name="Trans">Transaction ID to Print</param>
        /// <param name="owner">Link to the Owner Form</param>
        /// <param name="PrintForm">Print Form ID</param>
        /// <returns>True if success, else false</returns>
        public static bool DirectPrint(int Trans, Window owner, int PrintForm)
        {
            PrintParams Params = new PrintParams
            {
                ID = Trans,
                DefaultAction = true,
                PrintForm = PrintForm
            };

            try
            {
                // ShowDialog blocks until the print form closes, so Params holds the outcome when
                // it is read below.
                PrintDocument PD = new PrintDocument { Params = Params, Owner = owner };
                PD.ShowDialog();
            }
            catch (System.Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Print Document");
            }

            // Reports Printed, whereas Print reports SentEmail.
            return Params.Printed;
        }

        /// <summary>
        /// Method to print a Form
        /// </summary>
        /// <param name="Trans">Transaction ID to Print</param>
        /// <param name="owner">Link to the Owner Form</param>
        /// <param name="DefaultAction">True if autoprinting or false if asking for info to print</param>
        /// <param name="SE">SMSAndEmail Details for Auto Emailing on Save</param>
        /// <returns>True if success, else false</returns>
        public static bool Print(int Trans, Window owner, bool DefaultAction = false, TransSMSEmail SE = null)
        {
            PrintParams Params = new PrintParams
            {
                ID = Trans,
                DefaultAction = DefaultAction,
                TransSMSEmail = SE
            };

            try
            {
                PrintDocument PD = new PrintDocument { Params = Params, Owner = owner };
                PD.ShowDialog();
            }
            catch (System.Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Print Document");
            }

            // Returns whether an email was sent, not whether printing succeeded.
            return Params.SentEmail;
        }

        /// <summary>
        /// Checks for document locking. Also check for if the document is deleted
        /// </summary>
        /// <param name="ID">Transaction ID</param>
        /// <param name="Derive">True for deriving which has to be locked in future</param>
        /// <returns>True if locked else false</returns>
        public static bool IsLocked(int ID, bool Derive = false)
        {
            // Starts as true so every failed path, including a connection error, counts as locked.
            bool ReturnValue = true;
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.TRANS WHERE ID = " + ID.ToString() + ";", Connection);
                DataSet DataSet = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DataSet, "T");

                DataTable T = DataSet.Tables["T"];

                // Zero rows, or a duplicate ID giving more than one, both report the transaction
                // as unavailable.
                if (T.Rows.Count == 1)
                {
                    // Check for Delete
                    if ((string)T.Rows[0]["TYPE"] == "D")
                    {
                        throw new DorlenoException("Selected\nTransaction is deleted !");
                    }

                    // Check for Lock
                    if ((string)T.Rows[0]["LOCKED"] == "Y")
                    {
                        throw new DorlenoException("Selected\nTransaction is locked !");
                    }

                    // Check for Approved
                    Document D = Document.GetDocument((int)T.Rows[0]["DOCUMENT"]);

                    // Deriving needs approval only when approval is switched on, while editing is
                    // barred once approved whether or not approval is on.
                    if (Derive)
                    {
                        if (Settings.Approval && (string)T.Rows[0]["APPROVED"] == "N")
                        {
                            throw new DorlenoException("Selected\n" + D.Name + "\ndocument has to be approved first before deriving !");
                        }
                    }
                    else if ((string)T.Rows[0]["APPROVED"] == "Y")
                    {
                        throw new DorlenoException("Selected\n" + D.Name + "\ndocument is approved. Can not alter it !");
                    }

                    // Check for Processed or Invoiced
                    if ((int)T.Rows[0]["DOCUMENT"] == 16 && (string)T.Rows[0]["INVOICED"] == "Y")
                    {
                        throw new DorlenoException("Selected Sales Order has been\ninvoiced or delivered. Can not alter it !");
                    }

                    // Processed blocks editing, deleting and deriving alike, so it is tested
                    // whatever Derive is.
                    if ((string)T.Rows[0]["PROCESSED"] == "Y")
                    {
                        throw new DorlenoException("Selected\n" + D.Name + "\nhas been Processed completely !.\nCan not Edit, Delete or Derive it now.");
                    }
                }
                else
                {
                    throw new DorlenoException("Selected Transaction is not available now !");
                }

                // Reached only when none of the checks threw.
                ReturnValue = false;
            }
            catch (System.Exception ex)
            {
                ReturnValue = true;
                ExceptionMessage.ShowError(ex, "Transaction");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return ReturnValue;
        }

        /// <summary>
        /// Method to show Session Info
        /// </summary>
        /// <param name="G">General Document</param>
        /// <param name="F">Financial Document</param>
        public static void Session_Info(Window parent, GenBox G = null, FinBox F = null)
        {
            try
            {
                ReportParams Params = new ReportParams();

                if (G != null)
                {
                    Params.ID = G.ParentId;
                    Params.Date = G.DocDate.Date.Value.Date;
                    Params.Number = G.DocNo.Text;
                    Params.DocumentName = G.Document.Name;
                }
                else
                {
                    Params.ID = F.ParentId;
                    Params.Date = F.DocDate.Date.Value.Date;
                    Params.Number = F.DocNo.Text;
                    Params.DocumentName = F.Document.Name;
                }

                Params.IsReady = true;
                SessionsInfo SI = new SessionsInfo { Params = Params, Owner = parent };
                SI.ShowDialog();
            }
            catch (System.Exception ex)
            {
                ExceptionMessage.ShowError(ex, "User Information");
            }
        }

        /// <summary>
        /// Gets Document Counts for an Operator
        /// </summary>
        /// <param name="Document">Document ID</param>
        /// <param name="report">Report Type</param>
        /// <returns>Tuple of Boolean : True on success False on Failure, Integer : No of Documents, Decimal : Amount, DateTime : Start Date, DateTime : End Date</returns>
        public static async Task<Tuple<bool, int, decimal, DateTime, DateTime>> GetCounts(int Document, ReportDuration report)
        {
            bool IsSuccess = false;
            int Count = 0;
            decimal Amount = 0;

            // Every range starts at today; Session keeps these values until it swaps them for the
            // login date below.
            DateTime TODAY = Settings.Today.Value.GetJustDate();
            DateTime BD = TODAY;
            DateTime ED = TODAY;

            if (report == ReportDuration.Week) { TODAY.GetWeek(out BD, out ED); }
            if (report == ReportDuration.Month) { BD = TODAY.MonthBegin(); ED = TODAY.MonthEnd(); }
            if (report == ReportDuration.Quarter) { TODAY.GetQuarter(out BD, out ED); }
            // Year means the configured period from StartDate to EndDate, not the calendar year.
            if (report == ReportDuration.Year) { BD = Settings.StartDate.Value.GetJustDate(); ED = Settings.EndDate.Value.GetJustDate(); }

            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection);

                // Session counts by login session rather than by date, so BD and ED only carry the
                // login time back to the caller.
                if (report == ReportDuration.Session)
                {
                    BD = Settings.LoggedIn;
                    ED = Settings.LoggedIn;

                    // Documents above 3 are totalled by GETDOCAMOUNT, lower ones by the stored
                    // AMOUNT column.
                    Command.CommandText = "SELECT COUNT(*) AS DOCS, SUM(IIF(@DOCUMENT > 3, ONEX.GETDOCAMOUNT(T.ID), T.AMOUNT)) AS TOTAL FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS WHERE DOCUMENT = @DOCUMENT AND TYPE = 'R' AND LOCATION = @LOCATION AND I.CSESSION = @SESSION;";
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                }
                else
                {
                    Command.CommandText = "SELECT COUNT(*) AS DOCS, SUM(IIF(@DOCUMENT > 3, ONEX.GETDOCAMOUNT(ID), AMOUNT)) AS TOTAL FROM ONEX.TRANS WHERE DOCUMENT = @DOCUMENT AND TYPE = 'R' AND DATE >= @BEGIN AND DATE <= @END AND LOCATION = @LOCATION;";
                    Command.Parameters.AddWithValue("@BEGIN", BD);
                    Command.Parameters.AddWithValue("@END", ED);
                }

                Command.Parameters.AddWithValue("@DOCUMENT", Document);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);

                DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                if (T.Rows.Count == 1)
                {
                    DataRow R = T.Rows[0];

                    // SUM gives NULL when no rows match, so Count and Amount stay 0 in that case.
                    if (R["DOCS"] != DBNull.Value) { Count = (int)R["DOCS"]; }
                    if (R["TOTAL"] != DBNull.Value) { Amount = (decimal)R["TOTAL"]; }

                    IsSuccess = true;
                }
                else
                {
                    throw new DorlenoException("Read error. Please try later !");
                }
            }
            catch (System.Exception ex)
            {
                IsSuccess = false;
                ExceptionMessage.ShowError(ex, "Count");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // BD and ED are returned even on failure so the caller can still show the period.
            return new Tuple<bool, int, decimal, DateTime, DateTime>(IsSuccess, Count, Amount, BD, ED);
        }

        /// <summary>
        /// Document Summary to display on Entry
        /// </summary>
        /// <returns>SQL for Document Summary</returns>
        public static string DocumentSummary()
        {
            // Takes a @TRANS parameter. Goods rows put their net value on the side opposite the
            // document's main side: with MAINSIDE 'C' it goes to DEBIT.
            return "DECLARE @SIDE CHAR(1); " +
                "SELECT @SIDE = D.MAINSIDE FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID WHERE T.ID = @TRANS; " +
                "SELECT 'G' AS TYPE, I.GOODS AS ID, ONEX.GETGOODSNAME(I.GOODS) AS NAME, G.GOODSGROUP, IIF(@SIDE = 'C', I.NET, 0) AS DEBIT, IIF(@SIDE = 'D', I.NET, 0) AS CREDIT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID WHERE I.TRANS = @TRANS " +
                "UNION ALL " +
                "SELECT 'A' AS TYPE, F.ACCOUNT AS ID, ONEX.GETACCOUNT(F.ACCOUNT) AS NAME, 0, F.DEBIT AS DEBIT, F.CREDIT AS CREDIT FROM ONEX.FINTRANS AS F WHERE F.TRANS = @TRANS AND ((F.TYPE = 'R') OR (F.TYPE = 'O' AND F.AUTOMATIC = 'N'));";
        }
    }
}
