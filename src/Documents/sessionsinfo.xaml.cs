/*
 * Loads and shows the history of one transaction, chosen by Params.ID: who saved it and who
 * deleted it, with login and logout, computer, till, employee and the coupons used. When the
 * window loads, GetSessions runs two queries on one connection. The first is a union of saving and
 * deleting session rows; the second lists coupons. It then writes labelled lines into the Info
 * text block. The wait icon and message show only while the queries run, and OK is enabled
 * afterwards whether the read worked or not.
 */
using System;
using System.Windows;

using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows.Media;

using System.Threading.Tasks;

namespace Dorleno.Documents
{
    public partial class SessionsInfo : Window
    {
        /// <summary>
        /// Must be set before the window loads: ID drives both queries, and DocumentName, Date and
        /// Number form the heading.
        /// </summary>
        public ReportParams Params;

        public SessionsInfo()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ************************ Form Events *****************************

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // GetSessions is started without awaiting, so the handler returns at its first await
            // while the queries run; errors are handled inside GetSessions.
            GetSessions();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // ***************** Get Sessions Data ***********************

        public async Task<bool> GetSessions()
        {
            // Becomes true only when both queries complete, and then chooses the formatted report
            // over the error line.
            bool Result = false;
            DataTable Table = null;
            DataTable SubTable = null;

            Message.Visibility = Visibility.Visible;
            Wait.StartWait();

            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                // The first half gives 'C' rows through TRANSINFO.CSESSION, with the time, till
                // and employee taken from TRANS. The second gives 'D' rows through DSESSION, with
                // DELDATE as the time and NULL till and employee. Inner joins drop a half whose
                // session is not set, and UNION also drops identical rows.
                string SQL = "SELECT 'C' AS TYPE, O.NAME, S.LOGIN, S.LOGOUT, S.MACHINE, M.TIMESTAMP AS TIMESTAMP, ONEX.GETTILLNO(M.TILL) AS TILLNO, IIF(E.NAME IS NOT NULL, E.EMPNO + ' ( ' + E.NAME + ' )', NULL) AS EMPLOYEE FROM ONEX.TRANS AS M INNER JOIN ONEX.TRANSINFO AS T ON M.ID = T.TRANS INNER JOIN ONEX.SESSION AS S ON T.CSESSION = S.ID INNER JOIN ONEX.OPERATOR AS O ON S.OPERATOR = O.ID LEFT OUTER JOIN ONEX.EMPLOYEE AS E ON M.EMPLOYEE = E.ID WHERE M.ID = @TRANS " +
                             "UNION SELECT 'D' AS TYPE, O.NAME, S.LOGIN, S.LOGOUT, S.MACHINE, T.DELDATE AS TIMESTAMP, NULL AS TILLNO, NULL AS EMPLOYEE FROM ONEX.TRANSINFO AS T INNER JOIN ONEX.TRANS AS M ON T.TRANS = M.ID INNER JOIN ONEX.SESSION AS S ON T.DSESSION = S.ID INNER JOIN ONEX.OPERATOR AS O ON S.OPERATOR = O.ID WHERE M.ID = @TRANS; ";

                SqlCommand Command = new SqlCommand(SQL, Connection);
                // Params.ID is read inside the try, so a missing Params ends in the catch and its
                // error message.
                Command.Parameters.AddWithValue("@TRANS", Params.ID);

                Table = await new SqlDataAdapter(Command).GetTable(); ;

                // Get Coupon Information

                SQL = "SELECT C.NUMBER, F.SERIES FROM ONEX.FINTRANS AS F INNER JOIN ONEX.COUPON AS C ON F.COUPON = C.ID WHERE F.TRANS = @TRANS;";

                // The same command and open connection are reused; parameters are cleared and
                // @TRANS bound again for the coupon query.
                Command.CommandText = SQL;
                Command.Parameters.Clear();
                Command.Parameters.AddWithValue("@TRANS", Params.ID);

                SubTable = await new SqlDataAdapter(Command).GetTable(); ;
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on success and failure alike: the connection closes, the wait ends and OK
                // becomes usable, so the window can always be closed.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                OKButton.IsEnabled = true;
            }

            if (Result)
            {
                SolidColorBrush Brush = AllColors.LabelBrush;
                SolidColorBrush HBrush = Settings.Global.HighlightTextBoxBrush;

                // The document name uses the highlight brush; the date, in the global date format,
                // and the number use the label brush.
                Info.AddText("Document : " + Params.DocumentName, brush: HBrush)
                    .AddLineBreak()
                    .AddText("Date : " + Params.Date.ToString(Settings.Global.DateFormatString), brush: Brush)
                    .AddLineBreak()
                    .AddText("Number : " + Params.Number, brush: Brush);

                foreach (DataRow DR in Table.Rows)
                {
                    // 'C' marks the saving session and 'D' the deleting one; any value other than
                    // 'C' falls into the delete branch.
                    if ((string)DR["TYPE"] == "C")
                    {
                        Info.AddLineBreak()
                            .AddLineBreak()
                            .AddText("Saved", brush: HBrush);

                        if (DR["NAME"] != DBNull.Value)
                        {
                            Info.AddLineBreak()
                            .AddText("User : " + (string)DR["NAME"], brush: Brush);
                        }

                        if (DR["TIMESTAMP"] != DBNull.Value)
                        {
                            // Uses the culture's long date and long time joined by a space, unlike
                            // the global format used for login and logout.
                            Info.AddLineBreak()
                            .AddText("Last Saved on : " + ((DateTime)DR["TIMESTAMP"]).ToLongDateString() + " " + ((DateTime)DR["TIMESTAMP"]).ToLongTimeString(), brush: Brush);
                        }

                        if (DR["LOGIN"] != DBNull.Value)
                        {
                            Info.AddLineBreak()
                            .AddText("Login : " + ((DateTime)DR["LOGIN"]).ToString(Settings.Global.DateTimeFormatString), brush: Brush);
                        }

                        if (DR["LOGOUT"] != DBNull.Value)
                        {
                            Info.AddLineBreak()
                            .AddText("Logout : " + ((DateTime)DR["LOGOUT"]).ToString(Settings.Global.DateTimeFormatString), brush: Brush);
                        }

                        if (DR["MACHINE"] != DBNull.Value)
                        {
                            Info.AddLineBreak()
                            .AddText("Computer : " + (string)DR["MACHINE"], brush: Brush);
                        }

                        // The till line appears only when GETTILLNO returned a positive number;
                        // NULL or zero leaves it out.
                        if (DR["TILLNO"] != DBNull.Value && (int)DR["TILLNO"] > 0)
                        {
                            Info.AddLineBreak()
                            .AddText("Till Number : " + ((int)DR["TILLNO"]).ToString(), brush: Brush);
                        }

                        // EMPLOYEE is built in SQL as the number followed by the name in spaced
                        // brackets, and is NULL when the left join finds no employee name.
                        if (DR["EMPLOYEE"] != DBNull.Value)
                        {
                            Info.AddLineBreak()
                            .AddText("Employee : " + (string)DR["EMPLOYEE"], brush: Brush);
                        }


                        // Coupons

                        if (SubTable != null && SubTable.Rows.Count > 0)
                        {
                            // The coupon block sits inside the 'C' branch, so coupons are written
                            // after each saved entry and not at all when no 'C' row exists.
                            Info.AddLineBreak()
                            .AddLineBreak()
                            .AddText("Coupons", brush: HBrush);

                            foreach (DataRow DC in SubTable.Rows)
                            {
                                string C = (string)DC["NUMBER"];

                                // A series is appended only when it is present and not empty; for
                                // example, number 1001 with series A gives 1001 (Series : A).
                                if (DC["SERIES"] != DBNull.Value && !string.IsNullOrEmpty((string)DC["SERIES"]))
                                {
                                    C += " (Series : " + (string)DC["SERIES"] + ")";
                                }

                                Info.AddLineBreak()
                                .AddText(C, brush: Brush);
                            }
                        }
                    }
                    else
                    {
                        Info.AddLineBreak()
                            .AddLineBreak()
                            .AddText("Deleted", brush: HBrush);

                        if (DR["NAME"] != DBNull.Value)
                        {
                            Info.AddLineBreak()
                                .AddText("User : " + (string)DR["NAME"], brush: Brush);
                        }

                        if (DR["TIMESTAMP"] != DBNull.Value)
                        {
                            // For 'D' rows TIMESTAMP is TRANSINFO.DELDATE, the delete or edit
                            // time.
                            Info.AddLineBreak()
                                .AddText("Deleted or Edited on : " + ((DateTime)DR["TIMESTAMP"]).ToLongDateString() + " " + ((DateTime)DR["TIMESTAMP"]).ToLongTimeString(), brush: Brush);
                        }

                        if (DR["LOGIN"] != DBNull.Value)
                        {
                            Info.AddLineBreak()
                                .AddText("Login : " + ((DateTime)DR["LOGIN"]).ToString(Settings.Global.DateTimeFormatString), brush: Brush);
                        }

                        if (DR["LOGOUT"] != DBNull.Value)
                        {
                            Info.AddLineBreak()
                                .AddText("Logout : " + ((DateTime)DR["LOGOUT"]).ToString(Settings.Global.DateTimeFormatString), brush: Brush);
                        }

                        if (DR["MACHINE"] != DBNull.Value)
                        {
                            Info.AddLineBreak()
                                .AddText("Computer : " + (string)DR["MACHINE"], brush: Brush);
                        }

                        if (DR["TILLNO"] != DBNull.Value && (int)DR["TILLNO"] > 0)
                        {
                            Info.AddLineBreak()
                                .AddText("Till Number : " + ((int)DR["TILLNO"]).ToString(), brush: Brush);
                        }
                    }

                }
            }
            else
            {
                // Replaces Info's text with one error line; the exception itself was already shown
                // by the catch.
                Info.Text = "Error reading data !!!";
            }

            return Result;
        }
    }
}
