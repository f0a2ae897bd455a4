/*
 * Loads the save and delete session history of one transaction and writes it as formatted text
 * into the Info control. Params must be assigned before the window loads, because its ID keys both
 * queries and its name, date and number head the text. Window_Loaded starts GetSessions, which
 * shows a wait indicator and runs two queries on one connection. It then closes the connection and
 * enables OK whether or not they succeeded, and only after that renders the header, one block per
 * session row, and the coupon list.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
    public partial class SessionsInfo : Window
    {
        /// <summary>
        /// Supplied by the caller, which must set it before the window loads; ID is read by both
        /// queries, and DocumentName, Date and Number form the header.
        /// </summary>
        public ReportParams Params;

        public SessionsInfo()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited, so this handler returns while the queries run;
            // GetSessions renders its own result when they finish.
            GetSessions();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns true only when both queries complete; on failure the error is shown and Info
        /// gets a fixed error line instead of session details.
        /// </summary>
        public async Task<bool> GetSessions()
        {
            bool success = false;
            DataTable TransactionInfoTable = null;
            DataTable TransactionCouponsTable = null;

            // The message and wait indicator stay up until the finally block, which hides them on
            // success and on failure alike.
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();

            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                // The 'C' branch finds the session that saved the transaction through
                // TRANSINFO.CSESSION, and adds the till and the employee as "EMPNO ( NAME )". The
                // 'D' branch uses DSESSION and takes DELDATE as its timestamp. Both join the
                // session with an inner join, so a transaction with no delete session yields only
                // the 'C' row, and UNION drops identical rows.
                string SqlString = "SELECT 'C' AS TYPE, O.NAME, S.LOGIN, S.LOGOUT, S.MACHINE, M.TIMESTAMP AS TIMESTAMP, ONEX.GETTILLNO(M.TILL) AS TILLNO, IIF(E.NAME IS NOT NULL, E.EMPNO + ' ( ' + E.NAME + ' )', NULL) AS EMPLOYEE FROM ONEX.TRANS AS M INNER JOIN ONEX.TRANSINFO AS T ON M.ID = T.TRANS INNER JOIN ONEX.SESSION AS S ON T.CSESSION = S.ID INNER JOIN ONEX.OPERATOR AS O ON S.OPERATOR = O.ID LEFT OUTER JOIN ONEX.EMPLOYEE AS E ON M.EMPLOYEE = E.ID WHERE M.ID = @TRANS " +
                                    "UNION " +
                                    "SELECT 'D' AS TYPE, O.NAME, S.LOGIN, S.LOGOUT, S.MACHINE, T.DELDATE AS TIMESTAMP, NULL AS TILLNO, NULL AS EMPLOYEE FROM ONEX.TRANSINFO AS T INNER JOIN ONEX.TRANS AS M ON T.TRANS = M.ID INNER JOIN ONEX.SESSION AS S ON T.DSESSION = S.ID INNER JOIN ONEX.OPERATOR AS O ON S.OPERATOR = O.ID WHERE M.ID = @TRANS; ";

                SqlCommand Command = new SqlCommand(SqlString, Connection);
                Command.Parameters.AddWithValue("@TRANS", Params.ID);
                TransactionInfoTable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                SqlString = "SELECT C.NUMBER, F.SERIES FROM ONEX.FINTRANS AS F INNER JOIN ONEX.COUPON AS C ON F.COUPON = C.ID WHERE F.TRANS = @TRANS;";

                // The same command object is reused, so the old parameter is cleared before @TRANS
                // is added again for the coupon query.
                Command.CommandText = SqlString;
                Command.Parameters.Clear();
                Command.Parameters.AddWithValue("@TRANS", Params.ID);
                TransactionCouponsTable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                // OK is enabled here so the window can be closed even after an error.
                OKButton.IsEnabled = true;
            }

            if (success)
            {
                var LabelTextBrush = AllColors.LabelBrush;
                var ValueTextBrush = Settings.Global.HighlightTextBoxBrush;

                // The document name uses the highlight brush; the date, the number and every
                // detail line below use the label brush.
                Info.AddText("Document : " + Params.DocumentName, valueBrush: ValueTextBrush)
                    .AddLineBreak().AddText("Date : " + Params.Date.ToString(Settings.Global.DateFormatString), valueBrush: LabelTextBrush)
                    .AddLineBreak().AddText("Number : " + Params.Number, valueBrush: LabelTextBrush);

                foreach (DataRow row in TransactionInfoTable.Rows)
                {
                    // Any TYPE other than 'C' is rendered by the else branch as a deletion block.
                    if ((string)row["TYPE"] == "C")
                    {
                        Info.AddLineBreak().AddLineBreak().AddText("Saved", valueBrush: ValueTextBrush);

                        if (row["NAME"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("User : " + (string)row["NAME"], valueBrush: LabelTextBrush);
                        }

                        if (row["TIMESTAMP"] != DBNull.Value)
                        {
                            // Long date and long time strings follow the current culture, unlike
                            // login and logout, which use the configured DateTimeFormatString.
                            Info.AddLineBreak().AddText("Last Saved on : " + ((DateTime)row["TIMESTAMP"]).ToLongDateString() + " " + ((DateTime)row["TIMESTAMP"]).ToLongTimeString(), valueBrush: LabelTextBrush);
                        }

                        if (row["LOGIN"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("Login : " + ((DateTime)row["LOGIN"]).ToString(Settings.Global.DateTimeFormatString), valueBrush: LabelTextBrush);
                        }

                        if (row["LOGOUT"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("Logout : " + ((DateTime)row["LOGOUT"]).ToString(Settings.Global.DateTimeFormatString), valueBrush: LabelTextBrush);
                        }

                        if (row["MACHINE"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("Computer : " + (string)row["MACHINE"], valueBrush: LabelTextBrush);
                        }

                        // A till number is printed only when present and above zero, so a zero or
                        // negative value is left out.
                        if (row["TILLNO"] != DBNull.Value && (int)row["TILLNO"] > 0)
                        {
                            Info.AddLineBreak().AddText("Till Number : " + ((int)row["TILLNO"]).ToString(), valueBrush: LabelTextBrush);
                        }

                        if (row["EMPLOYEE"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("Employee : " + (string)row["EMPLOYEE"], valueBrush: LabelTextBrush);
                        }

                        // Coupons are listed inside each saved block, so they appear once per 'C'
                        // row and not at all when no 'C' row came back.
                        if (TransactionCouponsTable != null && TransactionCouponsTable.Rows.Count > 0)
                        {
                            Info.AddLineBreak().AddLineBreak().AddText("Coupons", valueBrush: ValueTextBrush);

                            foreach (DataRow CouponRow in TransactionCouponsTable.Rows)
                            {
                                string CouponInfo = (string)CouponRow["NUMBER"];

                                // Series is appended only when it is neither null nor empty. For
                                // example, number A12 with series S1 prints "A12 (Series : S1)",
                                // and with an empty series prints just "A12".
                                if (CouponRow["SERIES"] != DBNull.Value && !string.IsNullOrEmpty((string)CouponRow["SERIES"]))
                                {
                                    CouponInfo += " (Series : " + (string)CouponRow["SERIES"] + ")";
                                }

                                Info.AddLineBreak().AddText(CouponInfo, valueBrush: LabelTextBrush);
                            }
                        }
                    }
                    else
                    {
                        Info.AddLineBreak().AddLineBreak().AddText("Deleted", valueBrush: ValueTextBrush);

                        if (row["NAME"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("User : " + (string)row["NAME"], valueBrush: LabelTextBrush);
                        }

                        if (row["TIMESTAMP"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("Deleted or Edited on : " + ((DateTime)row["TIMESTAMP"]).ToLongDateString() + " " + ((DateTime)row["TIMESTAMP"]).ToLongTimeString(), valueBrush: LabelTextBrush);
                        }

                        if (row["LOGIN"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("Login : " + ((DateTime)row["LOGIN"]).ToString(Settings.Global.DateTimeFormatString), valueBrush: LabelTextBrush);
                        }

                        if (row["LOGOUT"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("Logout : " + ((DateTime)row["LOGOUT"]).ToString(Settings.Global.DateTimeFormatString), valueBrush: LabelTextBrush);
                        }

                        if (row["MACHINE"] != DBNull.Value)
                        {
                            Info.AddLineBreak().AddText("Computer : " + (string)row["MACHINE"], valueBrush: LabelTextBrush);
                        }

                        if (row["TILLNO"] != DBNull.Value && (int)row["TILLNO"] > 0)
                        {
                            Info.AddLineBreak().AddText("Till Number : " + ((int)row["TILLNO"]).ToString(), valueBrush: LabelTextBrush);
                        }
                    }
                }
            }
            else
            {
                // Replaces the whole text of Info, so nothing partial is shown after a failure.
                Info.Text = "Error reading data !!!";
            }

            return success;
        }
    }
}
