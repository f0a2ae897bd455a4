/*
 * Holds one parked document read back from the ONEX.ITHEAD and ONEX.ITDETAIL tables that
 * TransImportHelper.SaveDataAsync fills, and replays it into a Documents.GenBox. GetNextAsync
 * claims the first header still marked USED = 'N' by setting it to 'Y' inside one serializable
 * transaction. It also loads that header's detail rows and returns a flag that stays true when no
 * unused header was found. The caller then passes a valid result to ImportParkedDoc or
 * ImportParkedDocAsync. Both set the party, date and number on the box before adding each detail
 * row through GenBoxImport.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Tuple_PDOC = System.Tuple<bool, Dorleno.ParkedDocument>;

namespace Dorleno
{
    public class ParkedDocument
    {
        public DateTime Date { get; set; }
        public string Number { get; set; }
        public int Account { get; set; }

        public DataTable Details { get; set; }

        /// <summary>
        /// IsValid is set only when the header was claimed and has at least one detail row, and
        /// GetNextAsync clears it again if the user declines a retry; IsConverted reflects the USED
        /// flag read from the header row.
        /// </summary>
        public bool IsValid { get; set; }
        public bool IsConverted { get; set; }

        /// <summary>
        /// The account ID is assigned before SelectParty so the party is picked from it, then date
        /// and number are set. This differs from ImportParkedDocAsync only in the third
        /// GenBoxImport argument and in not awaiting ImportAsync.
        /// </summary>
        public void ImportParkedDoc(Documents.GenBox G)
        {
            try
            {
                G.Account.ID = Account;
                G.SelectParty();
                G.DocDate.OriginalDate = Date;
                G.DocNo.Text = Number;

                var Import = new GenBoxImport(G, true, false)
                {
                    IsPrimary = false
                };

                // GOODS, BATCH, QUANTITY, DISCOUNT and RATE come from ONEX.ITDETAIL, whose INT and
                // DECIMAL(18,4) columns match the int and decimal casts here.
                foreach (DataRow R in Details.Rows)
                {
                    Import.AddItem((int)R["GOODS"], (int)R["BATCH"], (decimal)R["QUANTITY"], 0.0M, "N", "N", (decimal)R["DISCOUNT"], (decimal)R["RATE"], 0, "");
                }

                Import.ImportAsync(false, 0, false, true);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        /// <summary>
        /// Errors from setting up the box or from the import are shown to the user and swallowed,
        /// and the method then still completes with true.
        /// </summary>
        public async Task<bool> ImportParkedDocAsync(Documents.GenBox G)
        {
            try
            {
                G.Account.ID = Account;
                G.SelectParty();
                G.DocDate.OriginalDate = Date;
                G.DocNo.Text = Number;

                var Import = new GenBoxImport(G, true, true)
                {
                    IsPrimary = false
                };

                foreach (DataRow R in Details.Rows)
                {
                    Import.AddItem((int)R["GOODS"], (int)R["BATCH"], (decimal)R["QUANTITY"], 0.0M, "N", "N", (decimal)R["DISCOUNT"], (decimal)R["RATE"], 0, "");
                }

                await Import.ImportAsync(false, 0, false, true);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            return true;
        }

        /// <summary>
        /// Used inside the error message in GetNextAsync: Number "A12" gives " (A12)", with the
        /// leading space separating it from the preceding word, and an empty Number gives "".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Number))
            {
                return " (" + Number + ")";
            }
            else
            {
                return "";
            }
        }

        public static async Task<Tuple_PDOC> GetNextAsync()
        {
            // IsLast starts true and turns false only when an unused header ID is returned, so a
            // caller looping over documents can stop once it stays true.
            var IsLast = true;

            var PDOC = new ParkedDocument();

            SqlConnection Connection = null;
            SqlTransaction SaveTransaction = null;

            try
            {
                var Id = 0;
                Connection = await ConnectionString.GetConnectionAsync();
                // Serializable isolation keeps the chosen header locked between the SELECT and the
                // UPDATE below, so two sessions cannot claim the same document.
                SaveTransaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                var CmdText = "SELECT TOP(1) ID FROM ONEX.ITHEAD WHERE USED = 'N';";
                SqlCommand Command = new(CmdText, Connection)
                {
                    Transaction = SaveTransaction
                };

                var Obj = await Command.ExecuteScalarAsync();
                // ExecuteScalarAsync returns null when no row has USED = 'N'; Id then stays 0 and
                // the remaining queries are skipped.
                if (Obj != null)
                {
                    Id = (int)Obj;
                    IsLast = false;
                }

                if (Id > 0)
                {
                    CmdText = "SELECT * FROM ONEX.ITHEAD WHERE ID = " + Id + ";";
                    Command.CommandText = CmdText;
                    var Tab = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    if (Tab.Rows.Count == 1)
                    {
                        var R = Tab.Rows[0];
                        PDOC.Date = (DateTime)R["DATE"];
                        PDOC.Number = (string)R["NUMBER"];
                        PDOC.Account = (int)R["ACCOUNT"];
                        PDOC.IsConverted = (string)R["USED"] != "N";

                        Command.CommandText = "SELECT * FROM ONEX.ITDETAIL WHERE ITHEAD = " + Id + ";";
                        var T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        PDOC.Details = T;

                        // The header is marked used before any import takes place, and the claim
                        // is committed only when exactly one row was updated.
                        Command.CommandText = "UPDATE ONEX.ITHEAD SET USED = 'Y' WHERE ID = " + Id + "; ";
                        if (await Command.ExecuteNonQueryAsync() == 1)
                        {
                            // A header with no detail rows is still claimed and committed, but
                            // IsValid stays false so it is not imported.
                            if (PDOC.Details.Rows.Count > 0)
                            {
                                PDOC.IsValid = true;
                            }
                            SaveTransaction.Commit();
                            SaveTransaction = null;
                        }
                        else
                        {
                            throw new DorlenoException("One Document " + PDOC + " is not readable now !\nSkipping it.");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("One Document is not readable now !");
                    }
                }
            }
            catch (Exception ex)
            {
                // Rolling back leaves the header at USED = 'N', so a later call can pick it up
                // again.
                if (SaveTransaction != null)
                {
                    try
                    {
                        SaveTransaction.Rollback();
                        SaveTransaction = null;
                    }
                    catch (Exception ex1)
                    {
                        ExceptionMessage.ShowError(ex1, "Error : Rollback");
                    }
                }
                ExceptionMessage.ShowError(ex, "Import Documents");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Asks before replaying a document flagged as converted; answering No clears IsValid
            // so the caller skips it.
            if (PDOC.IsValid && PDOC.IsConverted)
            {
                var R = AlertBox.MessageBoxEx("Date : " + PDOC.Date.ToString(Settings.Global.DateFormatString) +
                                "\nNumber : " + PDOC.Number +
                                "\nTried to convert this document before !\n\n" +
                                "Try again ?", "Convert Document", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (R == MessageBoxResult.No)
                {
                    PDOC.IsValid = false;
                }
            }

            return new Tuple_PDOC(IsLast, PDOC);
        }
    }
}
