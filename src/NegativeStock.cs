/*
 * Runs pre-save checks for a GenBox document: running stock per goods and batch, serial-number
 * stock, serial counts per line, and production lines against a bill of materials. Each returns
 * true to let the save go on and false to stop it, showing database errors through
 * ExceptionMessage and most rule failures through AlertBox. CheckStock and CheckSerialStock also
 * write values read from the database back onto the GenBox, as Stamp and SerialStamp. Instances
 * exist only inside CheckStock, where each accumulates the quantities of one goods-and-batch pair.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Windows;
using Dorleno.Documents;

namespace Dorleno
{
    public class NegativeStock
    {
        /// <summary>
        /// Accumulator fields for one goods-and-batch pair, filled and read only inside CheckStock.
        /// </summary>
        private int Goods;
        private string GoodsName;
        private int Batch;
        private string BatchName;
        private decimal OldQuantity;
        private decimal Quantity;
        private decimal Conversion;
        private bool IsNegative;

        /// <summary>
        /// Returns true when the check is skipped or when no pair would go negative, and false on a
        /// database error or any negative result. The check runs only for Regular documents whose
        /// Balance is "Y", and is skipped for new or derived documents with DType SUI, CNI, CNO or
        /// STI.
        /// </summary>
        public static bool CheckStock(GenBox G)
        {
            bool DoCheck = false;
            bool Done = true;
            if (G.DocumentClass == DocumentClass.Regular)
            {
                if (G.Document.Balance == "Y")
                {
                    DoCheck = true;
                    if (G.Mode == DocumentEditMode.New || G.Mode == DocumentEditMode.Derive)
                    {
                        if (G.Document.DType == "SUI" || G.Document.DType == "CNI" || G.Document.DType == "CNO" || G.Document.DType == "STI")
                        {
                            DoCheck = false;
                        }
                    }
                }
            }
            if (DoCheck)
            {
                Done = false;
                List<NegativeStock> Stocks = new List<NegativeStock>();

                // Only lines whose goods have Type "G" and are tracked take part. Lines sharing
                // goods ID and batch ID merge into one entry, so two lines of one batch with
                // quantities 3 and 2 are checked once as 5.
                foreach (InvetoryObject obj in G.MainList)
                {
                    if (obj.HasGoods)
                    {
                        if ((obj.Goods.Type == "G") &&
                           (obj.Goods.IsTracked == true))
                        {
                            NegativeStock Stock = null;

                            foreach (NegativeStock NS in Stocks)
                            {
                                if ((NS.Goods == obj.Goods.ID) && (NS.Batch == obj.Goods.Batch.ID))
                                {
                                    Stock = NS;
                                    break;
                                }
                            }

                            if (Stock == null)
                            {
                                Stock = new NegativeStock();

                                Stock.Goods = obj.Goods.ID;
                                Stock.GoodsName = obj.Name;
                                Stock.Batch = obj.Goods.Batch.ID;
                                Stock.BatchName = obj.Goods.Batch.Name;
                                // A conversion of zero or less is stored as 1.
                                Stock.Conversion = obj.Goods.Batch.Conversion > 0 ? obj.Goods.Batch.Conversion : 1;
                                Stocks.Add(Stock);
                            }
                            Stock.Quantity += obj.quantity;
                            Stock.OldQuantity += obj.OldQuantity;
                        }
                    }
                }
                SqlConnection Connection = null;
                try
                {
                    // BILLDATE is the document date; in edit mode MINDATE is the previous date and
                    // BASEDATE the earlier of the two. Moving a document from the 10th to the 15th
                    // gives MINDATE and BASEDATE the 10th; moving it from the 20th to the 15th
                    // gives MINDATE the 20th and BASEDATE the 15th. For other modes all three
                    // equal BILLDATE.
                    DateTime BILLDATE = G.DocDate.Date.Value.Date.GetJustDate();
                    DateTime MINDATE = BILLDATE;
                    DateTime BASEDATE = BILLDATE;
                    if (G.Mode == DocumentEditMode.Edit)
                    {
                        MINDATE = ((DateTime)G.OldDate).GetJustDate();
                        if (MINDATE < BILLDATE)
                        {
                            BASEDATE = MINDATE;
                        }
                    }
                    decimal Balance;

                    Connection = ConnectionString.GetConnection();
                    // The stamp is read before any stock query and stays on G even if later steps
                    // fail.
                    SqlCommand Command = new SqlCommand("SELECT ONEX.GETSTAMP();", Connection);
                    G.Stamp = (string)Command.ExecuteScalar();

                    Command.CommandText = "SELECT ONEX.ISGRBNEGATIVE(@GOODS, @BATCH, @LOCATION, @OLDQUANTITY, @OLDDATE, @NEWQUANTITY, @NEWDATE, @BEGIN, @END);";
                    // Parameters are later set by position, so this order matters: index 0 is
                    // goods, 1 batch, 3 old quantity and 5 new quantity.
                    Command.Parameters.AddWithValue("@GOODS", 0);
                    Command.Parameters.AddWithValue("@BATCH", 0);
                    Command.Parameters.AddWithValue("@LOCATION", G.Location);
                    Command.Parameters.AddWithValue("@OLDQUANTITY", 0.0m);
                    Command.Parameters.AddWithValue("@OLDDATE", MINDATE);
                    Command.Parameters.AddWithValue("@NEWQUANTITY", 0.0m);
                    Command.Parameters.AddWithValue("@NEWDATE", BILLDATE);
                    Command.Parameters.AddWithValue("@BEGIN", BASEDATE);
                    Command.Parameters.AddWithValue("@END", Settings.EndAllDate.Value.Date.GetJustDate());

                    foreach (NegativeStock NS in Stocks)
                    {
                        Command.Parameters[0].Value = NS.Goods;
                        Command.Parameters[1].Value = NS.Batch;
                        // Old quantity is set only in edit mode and otherwise stays 0. Both
                        // quantities are negated when Movement is "O", so a 5-unit entry is sent
                        // as -5.
                        if (G.Mode == DocumentEditMode.Edit)
                        {
                            Balance = NS.OldQuantity;
                            if (G.Document.Movement == "O")
                            {
                                Balance *= -1;
                            }
                            Command.Parameters[3].Value = Balance;
                        }
                        Balance = NS.Quantity;
                        if (G.Document.Movement == "O")
                        {
                            Balance *= -1;
                        }
                        Command.Parameters[5].Value = Balance;
                        // A result of "Y" marks the pair as negative; any other string counts as
                        // not negative.
                        NS.IsNegative = ((string)Command.ExecuteScalar() == "Y") ? true : false;
                    }
                    Done = true;
                }
                catch (Exception Error)
                {
                    Done = false;
                    ExceptionMessage.ShowError(Error, "Negative Stock");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // Any negative pair turns Done false, and the warning lists only those pairs'
                // goods names, numbered from 1.
                if (Done)
                {
                    foreach (NegativeStock NS in Stocks)
                    {
                        if (NS.IsNegative)
                        {
                            Done = false;
                        }
                    }
                    if (Done == false)
                    {
                        int Index = 0;
                        StringBuilder SB = new StringBuilder();
                        SB.AppendLine("Running stock of the following");
                        SB.AppendLine("item(s) may fall below zero on saving !");
                        SB.AppendLine("");
                        foreach (NegativeStock NS in Stocks)
                        {
                            if (NS.IsNegative)
                            {
                                SB.AppendLine((++Index).ToString() + ". " + NS.GoodsName);
                            }
                        }
                        AlertBox.MessageBoxEx(SB.ToString(), "Negative Stock", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            return Done;
        }

        /// <summary>
        /// Returns true when the check is skipped and after a successful procedure call; false only
        /// on a database error. SerialStamp is set to "X" first, so it keeps "X" when skipped or
        /// when the call fails before its output is read.
        /// </summary>
        public static bool CheckSerialStock(GenBox G)
        {
            bool CheckCount = false;
            bool Done = true;
            int ParentTrans = 0;
            DataTable SIDs = new DataTable();
            G.SerialStamp = "X";

            if (G.DocumentClass == DocumentClass.Regular)
            {
                if (G.Document.Balance == "Y")
                {
                    CheckCount = true;
                }
            }
            if (CheckCount)
            {
                // The single int column ID is sent below as the structured @IDS parameter, one row
                // per serial item of every line.
                SIDs.Columns.Add(new DataColumn("ID", typeof(int)));

                foreach (InvetoryObject obj in G.MainList)
                {
                    if (obj.HasGoods)
                    {
                        if (obj.Goods.HasItems)
                        {
                            foreach (ItemObject item in obj.Goods.Items)
                            {
                                DataRow dr = SIDs.NewRow();
                                dr["ID"] = item.ID;
                                SIDs.Rows.Add(dr);
                            }
                        }
                    }
                }

                // New and derived documents with no serial items skip the call; edit mode always
                // calls it, even with an empty list, passing ParentId as @TRANS, which is 0 in
                // other modes.
                if (G.Mode == DocumentEditMode.New || G.Mode == DocumentEditMode.Derive)
                {
                    if (SIDs.Rows.Count == 0)
                    {
                        CheckCount = false;
                    }
                }
            }

            if (CheckCount)
            {
                Done = false;

                if (G.Mode == DocumentEditMode.Edit)
                {
                    ParentTrans = G.ParentId;
                }

                SqlConnection Connection = null;

                try
                {
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand("ONEX.VALDATESNOSTOCK @OPERATOR, @SESSION, @IDS, @TRANS, @INOUT, @GUID OUTPUT;", Connection);
                    // A timeout of 0 lets the procedure run without a client-side time limit.
                    Command.CommandTimeout = 0;
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.Add("@IDS", SqlDbType.Structured);
                    Command.Parameters["@IDS"].TypeName = "ONEX.IDTYPE";
                    Command.Parameters["@IDS"].Value = SIDs;
                    Command.Parameters.AddWithValue("@TRANS", ParentTrans);
                    Command.Parameters.AddWithValue("@INOUT", G.Document.Movement);
                    // The output @GUID, up to 50 characters, becomes G.SerialStamp.
                    Command.Parameters.Add("@GUID", SqlDbType.VarChar, 50);
                    Command.Parameters["@GUID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    G.SerialStamp = (string)Command.Parameters["@GUID"].Value;
                    Done = true;
                }
                catch (Exception Error)
                {
                    Done = false;
                    ExceptionMessage.ShowError(Error, "Serial Numbers");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
            return Done;
        }

        public static string GetSerialStamp(int Trans)
        {
            string Stamp = "N";

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("ONEX.GETSERIALSTAMP @OPERATOR, @SESSION, @TRANS, @GUID OUTPUT;", Connection);
                Command.CommandTimeout = 0;
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TRANS", Trans);
                Command.Parameters.Add("@GUID", SqlDbType.VarChar, 50);
                Command.Parameters["@GUID"].Direction = ParameterDirection.Output;
                Command.ExecuteNonQuery();
                Stamp = (string)Command.Parameters["@GUID"].Value;
            }
            catch (Exception Error)
            {
                Stamp = "N";
                ExceptionMessage.ShowError(Error, "Serial Numbers");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Stamp;
        }

        /// <summary>
        /// Applies only when Document.ID is below 15. For each line whose goods carry serial items,
        /// the count of selected items must equal the quantity; quantity 3 with 2 items fails, as
        /// does a null quantity or an empty item list. Only the first failing line is reported
        /// before returning false.
        /// </summary>
        public static bool CountSerialNumbers(GenBox G)
        {
            bool Done = true;
            if (G.Document.ID < 15)
            {
                foreach (InvetoryObject obj in G.MainList)
                {
                    if (obj.HasGoods)
                    {
                        if (obj.Goods.HasItems)
                        {
                            if (obj.Goods.Items.Count == 0 || ((obj.Quantity == null) ? true : ((decimal)obj.Goods.Items.Count != obj.Quantity.Value)))
                            {
                                AlertBox.MessageBoxEx(obj.Name + "\n" + "Please select Serial Number(s) for this Item !", "Serial Numbers", MessageBoxButton.OK, MessageBoxImage.Warning);
                                Done = false;
                                break;
                            }
                        }
                    }
                }
            }
            return Done;
        }

        /// <summary>
        /// Applies to Regular STI or STO documents with Balance "Y" and a BOM ID above zero;
        /// otherwise returns true. Each line with goods must match a PRODLINES row of the BOM, read
        /// with INOUT "I" for STI and "O" for STO. A line with no match returns false without a
        /// message here.
        /// </summary>
        public static bool ValidProductionMaterials(GenBox G)
        {
            bool Valid = true;
            if (G.Document.DType == "STI" || G.Document.DType == "STO")
            {
                if (G.DocumentClass == DocumentClass.Regular)
                {
                    if (G.Document.Balance == "Y")
                    {
                        if (G.GeneralPanel.BOM.ID > 0)
                        {
                            DataTable T = null;
                            SqlConnection Connection = null;
                            try
                            {
                                string InOut = G.Document.DType == "STI" ? "I" : "O";
                                Connection = ConnectionString.GetConnection();
                                SqlCommand Command = new SqlCommand("SELECT GOODS, BATCH FROM ONEX.PRODLINES WHERE INOUT = @INOUT AND PRODUCTION = @PRODUCTION;", Connection);
                                Command.Parameters.AddWithValue("@INOUT", InOut);
                                Command.Parameters.AddWithValue("@PRODUCTION", G.GeneralPanel.BOM.ID);
                                Command.CommandTimeout = 0;
                                DataSet DS = new DataSet();
                                SqlDataAdapter DA = new SqlDataAdapter(Command);
                                DA.Fill(DS, "T");
                                T = DS.Tables["T"];
                            }
                            catch (Exception Error)
                            {
                                Valid = false;
                                ExceptionMessage.ShowError(Error, "Production Order");
                            }
                            finally
                            {
                                ConnectionString.CloseConnection(Connection);
                            }
                            // After a query error Valid is already false, so T, still null, is
                            // never read.
                            if (Valid)
                            {
                                foreach (InvetoryObject obj in G.MainList)
                                {
                                    if (obj.HasGoods)
                                    {
                                        bool GoodsFound = false;
                                        // A row batch of 0 accepts any batch of that goods;
                                        // otherwise the batch IDs must be equal.
                                        foreach (DataRow dr in T.Rows)
                                        {
                                            int Goods = (int)dr["GOODS"];
                                            int Batch = (int)dr["BATCH"];
                                            if (obj.Goods.ID == Goods)
                                            {
                                                if (Batch == 0)
                                                {
                                                    GoodsFound = true;
                                                }
                                                else if (Batch == obj.Goods.Batch.ID)
                                                {
                                                    GoodsFound = true;
                                                }
                                            }
                                            if (GoodsFound)
                                            {
                                                break;
                                            }
                                        }
                                        // For STI the BOM's own goods is also accepted, with the
                                        // same batch rule applied to BOM.Batch.
                                        if (GoodsFound == false && (G.Document.DType == "STI") && (obj.Goods.ID == G.GeneralPanel.BOM.Goods))
                                        {
                                            if (G.GeneralPanel.BOM.Batch == 0)
                                            {
                                                GoodsFound = true;
                                            }
                                            else if (G.GeneralPanel.BOM.Batch == obj.Goods.Batch.ID)
                                            {
                                                GoodsFound = true;
                                            }
                                        }
                                        if (GoodsFound == false)
                                        {
                                            Valid = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return Valid;
        }
    }
}
