/*
 * Handles the disk and database side of JSON exchanges. SaveIRN and SaveEWB store the
 * invoice-registration and e-way-bill results returned for a transaction through stored
 * procedures. GetJsonFullPath lets the user choose where a JSON response file goes. JsonFolder is
 * shared static state: it starts from Settings.Global.JSONPath and is replaced by each folder the
 * user confirms, so later dialogs open there.
 */
using Newtonsoft.Json;
using ZXing;
using ZXing.Common;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public static class JsonHelp
   {

        /// <summary>
        /// Creates the current JsonFolder if it is missing. GetJsonFullPath calls it before the
        /// dialog opens so that the default folder exists.
        /// </summary>
        public static void CheckDataPath()
        {
            if (!Directory.Exists(JsonFolder))
            {
                Directory.CreateDirectory(JsonFolder);
            }
        }

        /// <summary>
        /// Passes the operator and session from Settings along with the transaction ID to
        /// ONEX.SAVEIRN. Any failure is shown, then followed by a warning that tells the user to
        /// copy the values from the saved response file. The return value tells the caller whether
        /// the database write succeeded.
        /// </summary>
        public static bool SaveIRN(int ID, string AckNo, string AckDate, string IRN, string CancelDate, string QRCode)
        {
            bool Cont = false;
            SqlConnection C = null;

            try
            {
                C = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC ONEX.SAVEIRN @OPERATOR, @SESSION, @TRANS, @ACKNO, @ACKDATE, @IRN, @CANCELDATE, @QRCODE; ", C);
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@TRANS", ID);
                Cmd.Parameters.AddWithValue("@ACKNO", AckNo);
                Cmd.Parameters.AddWithValue("@ACKDATE", AckDate);
                Cmd.Parameters.AddWithValue("@IRN", IRN);
                Cmd.Parameters.AddWithValue("@CANCELDATE", CancelDate);
                Cmd.Parameters.AddWithValue("@QRCODE", QRCode);

                Cmd.ExecuteNonQuery();
                Cont = true;
            }
            catch (Exception ex)
            {
                Cont = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                // Runs even when GetConnection itself threw, in which case C is still null.
                ConnectionString.CloseConnection(C);
            }

            if (!Cont)
            {
                MessageBox.Show("Could not write to disk !" + "\n" + "Save data manually from Response saved to file.", "IRN", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return Cont;
        }

        /// <summary>
        /// Works like SaveIRN, but for ONEX.SAVEEWB with the e-way-bill number, date and validity.
        /// </summary>
        public static bool SaveEWB(int ID, string EwbNo, string EwbDate, string EwbValid)
        {
            bool Cont = false;
            SqlConnection C = null;

            try
            {
                C = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC ONEX.SAVEEWB @OPERATOR, @SESSION, @TRANS, @EWBNO, @EWBDATE, @EWBVALID; ", C);
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@TRANS", ID);
                Cmd.Parameters.AddWithValue("@EWBNO", EwbNo);
                Cmd.Parameters.AddWithValue("@EWBDATE", EwbDate);
                Cmd.Parameters.AddWithValue("@EWBVALID", EwbValid);

                Cmd.ExecuteNonQuery();
                Cont = true;
            }
            catch (Exception ex)
            {
                Cont = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(C);
            }

            if (!Cont)
            {
                MessageBox.Show("Could not write to disk !" + "\n" + "Save data manually from Response saved to file.", "eWay Bill", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return Cont;
        }

        /// <summary>
        /// Static field initialized from Settings.Global.JSONPath when the type is first used.
        /// GetJsonFullPath overwrites it.
        /// </summary>
        public static string JsonFolder = Settings.Global.JSONPath;

        /// <summary>
        /// Builds "&lt;folder&gt;\&lt;name&gt;.json", defaulting the name to "Response". If the
        /// dialog is cancelled, the default path is kept. Any existing file at the final path is
        /// deleted, so the caller writes a fresh file. On error the message is shown and the path
        /// built so far is still returned.
        /// </summary>
        public static string GetJsonFullPath(string FileName, Window Owner)
        {
            if (string.IsNullOrEmpty(FileName)) { FileName = "Response"; }
            string F = JsonFolder + @"\" + FileName + ".json";

            try
            {
                CheckDataPath();

                var fd = new Miscellaneous.FileFolder();
                fd.FileName = FileName;
                fd.FolderName = JsonFolder;
                fd.Owner = Owner;
                fd.ShowDialog();

                if (!fd.IsCancelled)
                {
                    FileName = fd.FileName;
                    // Storing the chosen folder in the static field makes it the starting folder
                    // for every later call.
                    JsonFolder = fd.FolderName;

                    F = JsonFolder + @"\" + FileName + ".json";
                }

                if (File.Exists(F))
                {
                    File.Delete(F);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            return F;
        }
     }
}
