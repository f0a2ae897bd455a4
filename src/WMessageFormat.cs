/*
 * Loads message-format rows from ONEX.MESSAGEFORMATS, ordered by ID, into a caller-supplied list,
 * with one object per row. GetCurrentWMFormat reads Settings.MFormats instead. It uses the
 * selected index of the WMessages control on Settings.FullModeWindow.Board directly as the
 * position in that list, so the two must stay in the same order.
 */
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    public class WMessageFormat
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ServiceId { get; set; }
        public string ContentId { get; set; }
        public string Variables { get; set; }
        public string AccessToken { get; set; }
        public string PhoneId { get; set; }
        public string TemplateName { get; set; }
        public string LangId { get; set; }
        public string GivenFileName { get; set; }

        public static void GetMessageFormats(SqlConnection Connection, List<WMessageFormat> MFormats)
        {
            // The list is cleared first, so reloading replaces its entries rather than duplicating
            // them.
            MFormats.Clear();
            SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.MESSAGEFORMATS ORDER BY ID;", Connection);
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(ds, "T");
            foreach (DataRow dr in ds.Tables["T"].Rows)
            {
                WMessageFormat M = new WMessageFormat();
                ReadRow(dr, M);
                MFormats.Add(M);
            }
        }

        /// <summary>
        /// Each column is cast directly to int or string, so a DBNull value throws
        /// InvalidCastException. Several properties take columns with other names: ServiceId from
        /// MESSAGEID, TemplateName from TEMPLATE and GivenFileName from FILENAME.
        /// </summary>
        public static void ReadRow(DataRow R, WMessageFormat M)
        {
            M.ID = (int)R["ID"];
            M.Name = (string)R["NAME"];
            M.ServiceId = (string)R["MESSAGEID"];
            M.ContentId = (string)R["CONTENTID"];
            M.Variables = (string)R["VARIABLES"];
            M.AccessToken = (string)R["ACCESSTOKEN"];
            M.PhoneId = (string)R["PHONEID"];
            M.TemplateName = (string)R["TEMPLATE"];
            M.LangId = (string)R["LANGID"];
            M.GivenFileName = (string)R["FILENAME"];
        }

        public static WMessageFormat? GetCurrentWMFormat()
        {
            // An empty list returns null without reading the selection.
            if (Settings.MFormats.Count > 0)
            {
                return Settings.MFormats[Settings.FullModeWindow.Board.WMessages.SelectedIndex];
            }
            return null;
        }

    }
}
