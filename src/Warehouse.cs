/*
 * Pricing, margin and warehouse lookup helpers that share the global settings for rounding and
 * rate names. GetRatesFromPCT asks a database procedure for four selling rates derived from a cost
 * and an MRP, then rounds them. RateAndMargin takes such rates with purchase or cost figures and
 * lays out one DataTable row per price, with margins before and after GST. GoodsOpeningBalance
 * only holds data. WarehouseMethods fills the shared list of warehouse transaction kinds and maps
 * each warehouse transaction type to its numbering series in Settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    #region Rates, Margins, Openings

    /// <summary>
    /// Result of a rate calculation: the inputs echoed back, four rounded rates and two flags.
    /// Error marks an exception and Success marks the procedure's own "Y" answer, so both can be
    /// false at once.
    /// </summary>
    public class RatesFromPCT
    {
        public decimal Cost;
        public decimal MRP;
        public decimal RateA;
        public decimal RateB;
        public decimal RateC;
        public decimal RateD;
        public bool Error;
        public bool Success;

        /// <summary>
        /// Always returns an object, even on failure; in that case Error is true and any rate not
        /// yet read stays zero.
        /// </summary>
        public static RatesFromPCT GetRatesFromPCT(int PCT, decimal cost, decimal mrp)
        {
            RatesFromPCT c = new RatesFromPCT();
            c.Cost = cost;
            c.MRP = mrp;
            SqlConnection connection = null;
            try
            {
                connection = ConnectionString.GetConnection();
                SqlCommand command = new SqlCommand("EXEC ONEX.GETRATESFROMPCT @ID, @COST, @MRP, @SUCCESS OUTPUT, @RATEA OUTPUT, @RATEB OUTPUT, @RATEC OUTPUT, @RATED OUTPUT; ", connection);
                command.Parameters.AddWithValue("@ID", PCT);
                command.Parameters.AddWithValue("@COST", c.Cost);
                command.Parameters.AddWithValue("@MRP", c.MRP);
                // Success is a one-character flag, and only "Y" counts as success below.
                command.Parameters.Add("@SUCCESS", SqlDbType.Char, 1);
                command.Parameters["@SUCCESS"].Direction = ParameterDirection.Output;
                // Precision 18 and scale 4 are set on each decimal output so the returned rates
                // keep four decimal places.
                command.Parameters.Add("@RATEA", SqlDbType.Decimal);
                command.Parameters["@RATEA"].Direction = ParameterDirection.Output;
                command.Parameters["@RATEA"].Precision = 18;
                command.Parameters["@RATEA"].Scale = 4;
                command.Parameters.Add("@RATEB", SqlDbType.Decimal);
                command.Parameters["@RATEB"].Direction = ParameterDirection.Output;
                command.Parameters["@RATEB"].Precision = 18;
                command.Parameters["@RATEB"].Scale = 4;
                command.Parameters.Add("@RATEC", SqlDbType.Decimal);
                command.Parameters["@RATEC"].Direction = ParameterDirection.Output;
                command.Parameters["@RATEC"].Precision = 18;
                command.Parameters["@RATEC"].Scale = 4;
                command.Parameters.Add("@RATED", SqlDbType.Decimal);
                command.Parameters["@RATED"].Direction = ParameterDirection.Output;
                command.Parameters["@RATED"].Precision = 18;
                command.Parameters["@RATED"].Scale = 4;

                command.ExecuteNonQuery();
                // A NULL output comes back as DBNull and the cast throws, landing in the catch
                // with Error set. Success is read last, so it stays false whenever any rate fails
                // to read.
                c.RateA = Rounding.GetRounded((decimal)command.Parameters["@RATEA"].Value, Settings.Global.RateRoundOff);
                c.RateB = Rounding.GetRounded((decimal)command.Parameters["@RATEB"].Value, Settings.Global.RateRoundOff);
                c.RateC = Rounding.GetRounded((decimal)command.Parameters["@RATEC"].Value, Settings.Global.RateRoundOff);
                c.RateD = Rounding.GetRounded((decimal)command.Parameters["@RATED"].Value, Settings.Global.RateRoundOff);
                c.Success = (string)command.Parameters["@SUCCESS"].Value == "Y" ? true : false;
            }
            catch (Exception ex)
            {
                c.Error = true;
                ExceptionMessage.ShowError(ex, "Price Calculation Method");
            }
            finally { ConnectionString.CloseConnection(connection); }
            return c;
        }

    }

    /// <summary>
    /// Plain data row for a goods opening balance; its string properties start empty rather than
    /// null.
    /// </summary>
    public class GoodsOpeningBalance
    {
        public int ID { get; set; }
        public int GoodsId { get; set; }
        public string Goods { get; set; } = "";
        public int BatchId { get; set; }
        public string Batch { get; set; } = "";
        public decimal Conversion { get; set; }
        public int UnitId { get; set; }
        public string Unit { get; set; } = "";
        public string Division { get; set; } = "";
        public int PCT { get; set; }
        public bool IsBatch { get; set; }
        public string Type { get; set; } = "";
        public int LocationId { get; set; }
        public string Location { get; set; } = "";
        public bool Done { get; set; }
    }

    /// <summary>
    /// Builds a price comparison table: one base row for purchase or cost, then a row for each
    /// positive selling rate and for MRP. Each of those rows shows its margin against the base both
    /// without and with GST.
    /// </summary>
    public class RateAndMargin
    {
        public string Goods = "";
        public string Batch = "";
        public int MainTax;
        public decimal Cess;
        public decimal SplCess;
        public int SupplyType = 2;
        public decimal Purchase;
        public decimal RateA;
        public decimal RateB;
        public decimal RateC;
        public decimal RateD;
        public decimal Cost;
        public decimal MRP;
        /// <summary>
        /// Holds a percent, not an amount, and is reused. FillTable first sets it to the inward
        /// rate for the purchase row, then to the outward rate that AddSaleRateRow reads.
        /// </summary>
        public decimal GST;
        /// <summary>
        /// Set only by FillTable when IsPurchase is true; it is the base for the GST-inclusive
        /// margins.
        /// </summary>
        public decimal PurchasePlusGST;
        public bool IsPurchase = true;
        public bool IsTaxIncluded;

        public DataTable T;

        /// <summary>
        /// The columns are fixed here; PERCENT and GPERCENT stay DBNull in any row whose base is
        /// zero.
        /// </summary>
        public RateAndMargin()
        {
            T = new DataTable();
            DataColumn r;
            r = new DataColumn("NAME", typeof(string));
            T.Columns.Add(r);
            r = new DataColumn("RATE", typeof(decimal));
            T.Columns.Add(r);
            r = new DataColumn("MARGIN", typeof(decimal));
            T.Columns.Add(r);
            r = new DataColumn("PERCENT", typeof(decimal));
            T.Columns.Add(r);
            r = new DataColumn("GST", typeof(decimal));
            T.Columns.Add(r);
            r = new DataColumn("TOTAL", typeof(decimal));
            T.Columns.Add(r);
            r = new DataColumn("GMARGIN", typeof(decimal));
            T.Columns.Add(r);
            r = new DataColumn("GPERCENT", typeof(decimal));
            T.Columns.Add(r);
        }

        public void FillTable()
        {
            // Clearing first lets FillTable run again after fields change without duplicating
            // rows.
            T.Rows.Clear();
            GST = TaxSystem.GetTaxPercent(MainTax, Cess, SplCess, SupplyType, "I");
            DataRow r = T.NewRow();
            if (IsPurchase)
            {
                r["NAME"] = "Purchase";
                r["RATE"] = Purchase;
                // Example: Purchase 100 at 18% inward gives GST 18 and PurchasePlusGST 118.
                r["GST"] = Rounding.GetRounded((Purchase * GST) / 100, Settings.Global.TaxRoundOff);
                PurchasePlusGST = (decimal)r["RATE"] + (decimal)r["GST"];
                r["TOTAL"] = PurchasePlusGST;
                T.Rows.Add(r);
            }
            else
            {
                // The cost row carries no tax figures, and PurchasePlusGST is left as it was,
                // because the sale rows then use Cost for both bases.
                r["NAME"] = "Cost";
                r["RATE"] = Cost;
                T.Rows.Add(r);
            }

            // Must come after the base row: the purchase row needed the inward percent, while the
            // sale rows need the outward one.
            GST = TaxSystem.GetTaxPercent(MainTax, Cess, SplCess, SupplyType, "O");

            // Zero or negative rates produce no row; the row names come from the configured
            // selling-rate labels.
            if (RateA > 0)
                AddSaleRateRow(Settings.Global.SellingRates.SaleRateA, RateA);
            if (RateB > 0)
                AddSaleRateRow(Settings.Global.SellingRates.SaleRateB, RateB);
            if (RateC > 0)
                AddSaleRateRow(Settings.Global.SellingRates.SaleRateC, RateC);
            if (RateD > 0)
                AddSaleRateRow(Settings.Global.SellingRates.SaleRateD, RateD);
            if (MRP > 0)
                AddSaleRateRow("M.R.P.", MRP, true);
        }

        private void AddSaleRateRow(string Name, decimal Rate, bool MRP = false)
        {
            // MRP is always treated as tax-inclusive; other rates follow IsTaxIncluded.
            bool IncludeTax = true;
            if(!MRP)
                IncludeTax = IsTaxIncluded;
            decimal Base = IsPurchase ? Purchase : Cost;
            decimal GrossRate = Rate;
            // Strips the tax out of an inclusive price: 236 at 18% gives 236*18/118 = 36, so
            // GrossRate is 200.
            if (IncludeTax)
                GrossRate = Rate - Rounding.GetRounded((Rate * GST) / (100 + GST), Settings.Global.TaxRoundOff);

            DataRow r = T.NewRow();
            r["NAME"] = Name;
            r["RATE"] = GrossRate;
            // Margin is the pre-tax rate against Purchase or Cost. Continuing the example with
            // Purchase 100, MARGIN is 100 and PERCENT is 100.
            r["MARGIN"] = (decimal)r["RATE"] - Base;
            if (Base > 0)
                r["PERCENT"] = ((decimal)r["MARGIN"] * 100) / Base;
            // The GST amount is added on top for an exclusive rate and extracted from it for an
            // inclusive one, so TOTAL is always the tax-inclusive price.
            if (!IncludeTax)
                r["GST"] = Rounding.GetRounded((Rate * GST) / 100, Settings.Global.TaxRoundOff);
            else
                r["GST"] = Rounding.GetRounded((Rate * GST) / (100 + GST), Settings.Global.TaxRoundOff);
            if (!IncludeTax)
                r["TOTAL"] = (decimal)r["RATE"] + (decimal)r["GST"];
            else
                r["TOTAL"] = Rate;
            // The GST-inclusive comparison uses Rate as passed, against PurchasePlusGST or Cost:
            // 236 - 118 gives GMARGIN 118 and GPERCENT 100.
            Base = IsPurchase ? PurchasePlusGST : Cost;
            r["GMARGIN"] = Rate - Base;
            if (Base > 0)
                r["GPERCENT"] = ((decimal)r["GMARGIN"] * 100) / Base;

            T.Rows.Add(r);
        }
    }

    #endregion

    /// <summary>
    /// Warehouse helpers that read and write shared lists and series numbers in Settings.
    /// </summary>
    public static class WarehouseMethods
    {
        public enum storagetypes { bin, rack, isle, storagelocation, warehouse }
        /// <summary>
        /// Five codes in the same order as the five storagetypes members, so a member's position
        /// matches its letter.
        /// </summary>
        public static List<string> WTypes = new() { "B", "R", "I", "S", "W" };
        /// <summary>
        /// Clearing first makes repeat calls rebuild the list instead of appending duplicate IDs
        /// 101 to 105.
        /// </summary>
        public static void BuildWTransactions()
        {
            Settings.WTransactions.Clear();
            Settings.WTransactions.Add(new GeneralClass() { ID = 101, Name = "Receipt" });
            Settings.WTransactions.Add(new GeneralClass() { ID = 102, Name = "Put Away List" });
            Settings.WTransactions.Add(new GeneralClass() { ID = 103, Name = "Picking List" });
            Settings.WTransactions.Add(new GeneralClass() { ID = 104, Name = "Warehouse Transfer Inwards" });
            Settings.WTransactions.Add(new GeneralClass() { ID = 105, Name = "Warehouse Transfer Outwards" });
        }
        /// <summary>
        /// Returns the series number for a warehouse transaction type from Settings; any value
        /// outside the five handled cases yields 0.
        /// </summary>
        public static int GetSeries(WHTTypes wHTType)
        {
            int Series = 0;
            switch (wHTType)
            {
                case WHTTypes.Receipt:
                    Series = Settings.RECTrans;
                    break;
                case WHTTypes.PutAway:
                    Series = Settings.PTAList;
                    break;
                case WHTTypes.Picking:
                    Series = Settings.PICList;
                    break;
                case WHTTypes.Inwards:
                    Series = Settings.INWTrans;
                    break;
                case WHTTypes.Outwards:
                    Series = Settings.OUTTrans;
                    break;
            }
            return Series;
        }
    }
}
