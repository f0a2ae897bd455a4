/*
 * Loads the details used for a transaction's SMS or email notice from the database function
 * ONEX.SMSEMAIL. Construct it with the transaction id, then call ReadData, then check IsValid
 * before using the other properties. A read error is shown to the user rather than thrown.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class TransSMSEmail
    {
        #region Fields

        /// <summary>
        /// The same text is used for the missing-row exception and as the title when any read error
        /// is shown.
        /// </summary>
        private string ErrorMessage = @"Error reading data !";

        #endregion

        #region Properties

        public int Trans { get; set; }
        public bool IsMessage { get; set; }
        public DateTime Date { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public string Card { get; set; }
        public decimal Points { get; set; }
        public string Mobile { get; set; }
        public string EMail { get; set; }

        /// <summary>
        /// Set to true only by a successful ReadData and never reset, so on a new object it stays
        /// false after a failed read.
        /// </summary>
        public bool IsValid { get; set; }

        #endregion

        #region Constructor

        public TransSMSEmail(int trans, bool isMessage = false)
        {
            Trans = trans;
            IsMessage = isMessage;

        }

        #endregion

        #region Read Data 

        /// <summary>
        /// Opens a connection, fills a DataSet from the function's result, and copies its single
        /// row into the properties.
        /// </summary>
        public void ReadData()
        {
            SqlConnection SqlCon = null;
            try
            {
                SqlCon = ConnectionString.GetConnection();
                // The transaction id is written into the query text as its decimal form, so
                // ONEX.SMSEMAIL(42) is queried for Trans 42.
                SqlCommand SqlCmd = new SqlCommand(@"SELECT * FROM ONEX.SMSEMAIL(" + this.Trans.ToString() + ");", SqlCon);
                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(SqlCmd);
                DA.Fill(DS, "T");
                DataTable DT = DS.Tables["T"];
                // Zero rows or more than one row both count as failure and throw into the catch
                // below.
                if (DT.Rows.Count == 1)
                {
                    DataRow R = DT.Rows[0];
                    // These are direct casts, so a DBNull or a value of another type in any column
                    // throws InvalidCastException, which the catch below reports.
                    this.Date = (DateTime)R[@"DATE"];
                    this.Number = (string)R[@"NUMBER"];
                    this.Name = (string)R[@"NAME"];
                    this.Amount = (decimal)R[@"AMOUNT"];
                    this.Card = (string)R[@"CARD"];
                    this.Points = (decimal)R[@"POINTS"];
                    this.Mobile = ((string)R[@"MOBILE"]).Trim();
                    this.EMail = ((string)R[@"EMAIL"]).Trim();
                }
                else
                {
                    throw new DorlenoException(this.ErrorMessage);
                }
                // This is reached only after every property has been assigned without error.
                IsValid = true;
            }
            catch (Exception X)
            {
                ExceptionMessage.ShowError(X, ErrorMessage);
            }
            finally
            {
                // The connection is handed back to ConnectionString.CloseConnection on both
                // success and failure.
                ConnectionString.CloseConnection(SqlCon);
            }
        }
        #endregion
    }
}
