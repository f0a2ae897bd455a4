/*
 * Loads one production order and its planning into the window and sets the editing state. The
 * order row fills the caption and the ended and approved flags, and the bill of materials row
 * supplies the quantity that scales defaults. Saved machine and raw material planning is used when
 * present; otherwise lines are derived from the bill of materials, scaled to the order quantity,
 * and the window is marked changed. All queries share one command and connection, and the finally
 * block sets buttons and resets both grids whatever the outcome.
 */
using System;
using System.Windows;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Miscellaneous
{
    public partial class Planning : Window
    {
        /// <summary>
        /// Returns true only when the order and its bill of materials were both found and every row
        /// loaded.
        /// </summary>
        public  async   Task<bool>
        ReadDataAsync()
        {
            bool                Success = false;
            SqlConnection       Connection = null;
            DataTable           Table;
            DataRow             Row;
            SqlCommand          Command;
            int                 BOM, Goods, Batch;
            decimal             Quantity, BOMQuantity, Factor;

            // Starts in the ended state so that a failure anywhere below leaves the grids
            // read-only; the real flags are set once the order row is read.
            this.IsEnded = true;
            this.IsApproved = false;
            ApproveButton.IsEnabled = false;
            OKButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;
            SaveButton.Visibility = Visibility.Visible;
            // The lists are cleared in place rather than replaced, keeping the instances the grids
            // were started with.
            this.RawMaterials.Clear();
            this.Machines.Clear();

            this.StartWait();

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                string str = "SELECT *, ONEX.GETGOODSNAME(GOODS) AS GNAME, ONEX.GETBATCHNAME(BATCH) AS BNAME, ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNAME FROM ONEX.PRODUCTION WHERE ID = @PRODUCTION";
                Command = new SqlCommand(str, Connection);
                Command.CommandTimeout = 0;
                Command.Parameters.AddWithValue("@PRODUCTION", Production);
                Table = await AsyncSQL.GetTable( new SqlDataAdapter(Command));
                // Only exactly one matching row continues; otherwise the "not found" exception is
                // thrown below.
                if (Table.Rows.Count == 1)
                {
                    Row = Table.Rows[0];

                    BOM = (int)Row["PRODBOM"];
                    Goods = (int)Row["GOODS"];
                    Batch = (int)Row["BATCH"];

                    Caption.Text  = "Production Order : " + (string)Row["NAME"];
                    Caption.Text += "\nItem : " + (string)Row["GNAME"];
                    if (!string.IsNullOrEmpty((string)Row["BNAME"]))
                        Caption.Text += " ( " + (string)Row["BNAME"] + " )";
                    Quantity = (decimal)Row["QUANTITY"];
                    Caption.Text += "\nQuantity : " + Quantity.ToString(Settings.Global.NumberFormat) + " " + (string)Row["UNAME"];
                    Caption.Text += "\nStart Date : " + ((DateTime)Row["STARTED"]).ToString(Settings.Global.DateFormatString);
                    if (Row["PROJECTED"] != DBNull.Value)
                        Caption.Text += "\nDate Expected to Complete : " + ((DateTime)Row["PROJECTED"]).ToString(Settings.Global.DateFormatString);
                    if (Row["ENDED"] != DBNull.Value)
                    {
                        Caption.Text += "\nDate Completed : " + ((DateTime)Row["ENDED"]).ToString(Settings.Global.DateFormatString);
                        IsEnded = true;
                    }
                    else
                    {
                        Caption.Text += "\nDate Completed : ( Not Completed )";
                        IsEnded = false;
                    }
                    // Any APPROVED value other than Y counts as not approved.
                    IsApproved = (string)Row["APPROVED"] == "Y" ? true : false;

                    // The command is reused for every following query, so @PRODUCTION stays bound
                    // and @BOM is added once here.
                    Command.Parameters.AddWithValue("@BOM", BOM);
                    str = "SELECT ID, QUANTITY FROM ONEX.PRODBOM WHERE ID = @BOM;";
                    Command.CommandText = str;
                    Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // A missing bill of materials ends the load with an error, because BOMQuantity
                    // is needed to scale the defaults.
                    if (Table.Rows.Count == 1)
                    {
                        Row = Table.Rows[0];
                        BOMQuantity = (decimal)Row["QUANTITY"];
                    }
                    else
                    {
                        throw new DorlenoException("Bill of Materials\nfor this Production Order is not available !");
                    }

                    str = "SELECT *, ONEX.GETMACHINENAME(MACHINE) AS MNAME FROM ONEX.PRODUCTIONMACHINE WHERE PRODUCTION = @PRODUCTION";
                    Command.CommandText = str;
                    Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // No saved machine rows means defaults from the bill of materials, each scaled
                    // by order quantity over BOM quantity and truncated to whole minutes: 25
                    // minutes with a BOM of 10 and an order of 7 gives 17.5, stored as 17. When
                    // BOM rows exist, a zero BOM quantity makes the division throw and the catch
                    // reports it.
                    if (Table.Rows.Count == 0)
                    {
                        str = "SELECT *, ONEX.GETMACHINENAME(MACHINE) AS MNAME FROM ONEX.BOMMACHINE WHERE PRODBOM = @BOM";
                        Command.CommandText = str;
                        Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                        foreach (DataRow TRow in Table.Rows)
                        {
                            TRow["MINUTES"] = (int)((decimal)(int)TRow["MINUTES"] * (Quantity / BOMQuantity));
                        }
                        // IsChanged is set only when defaults exist, so derived minutes must be
                        // saved before Approve proceeds.
                        if (Table.Rows.Count > 0)
                            IsChanged = true;
                    }
                    foreach (DataRow TRow in Table.Rows)
                        Machines.Add(new Machine { Id = (int)TRow["MACHINE"], Name = (string)TRow["MNAME"], Minutes = (int)TRow["MINUTES"] });

                    str = "SELECT *, ONEX.GETGOODSNAME (GOODS) AS GNAME, ONEX.GETBATCHNAME(BATCH) AS BNAME, ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNAME FROM ONEX.PRODLINES WHERE PRODUCTION = @PRODUCTION";
                    Command.CommandText = str;
                    Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Raw material defaults follow the same fallback, taking each line's COST as
                    // its rate.
                    if (Table.Rows.Count == 0)
                    {
                        str = "SELECT *, ONEX.GETGOODSNAME (GOODS) AS GNAME, ONEX.GETBATCHNAME(BATCH) AS BNAME, ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNAME, ONEX.GETANYRATE(GOODS, BATCH, 'O') AS COST, ONEX.GETGOODSCONVERSION(GOODS, BATCH) AS CF FROM ONEX.PRODBOMLINES WHERE PRODBOM = @BOM";
                        Command.CommandText = str;
                        Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                        foreach (DataRow TRow in Table.Rows)
                        {
                            decimal TQuantity = (decimal)TRow["QUANTITY"];
                            // For lines flagged DIVISION Y the BOM quantity is divided by the
                            // goods conversion factor, with 0 treated as 1 so the division cannot
                            // fail.
                            if ((string)TRow["DIVISION"] == "Y")
                            {
                                Factor = (decimal)TRow["CF"];
                                Factor = Factor != decimal.Zero ? Factor : decimal.One;
                                TQuantity = TQuantity / Factor;
                            }
                            // Worked example: a line of 12 with DIVISION Y and CF 12 becomes 1; an
                            // order of 25 on a BOM of 10 then gives 2.5, and at cost 40 the amount
                            // is 100. Both results are rounded with RateRoundOff.
                            Factor = Quantity / BOMQuantity;
                            TRow["RATE"] = TRow["COST"];
                            TRow["QUANTITY"] = Rounding.GetRounded(TQuantity * Factor, Settings.Global.RateRoundOff);
                            TRow["AMOUNT"] = Rounding.GetRounded((decimal)TRow["RATE"] * (decimal)TRow["QUANTITY"], Settings.Global.RateRoundOff);
                        }
                        // Set even when the BOM has no raw material lines, unlike the machine
                        // branch.
                        this.IsChanged = true;
                    }
                    // Saved and derived rows supply the same columns, so both paths produce the
                    // same RawMaterial fields.
                    foreach (DataRow TRow in Table.Rows)

                        RawMaterials.Add(new RawMaterial { 
                            Goods = (int)TRow["GOODS"], 
                            GoodsName = (string)TRow["GNAME"], 
                            Batch = (int)TRow["BATCH"],
                            BatchName = (string)TRow["BNAME"], 
                            InOut = (string)TRow["INOUT"],
                            Scrap = (string)TRow["SCRAP"],
                            Unit = (string)TRow["UNAME"], 
                            Quantity = (decimal)TRow["QUANTITY"], 
                            Rate = (decimal)TRow["RATE"], 
                            Amount = (decimal)TRow["AMOUNT"] });
                }
                else
                {
                    throw new DorlenoException("Could not find the Production Order !");
                }

                Success = true;
            }

            catch (Exception Error)
            {
                Success = false;
                // Forces the locked state so the grids refuse edits after a partial load.
                this.IsEnded = true;
                this.Invalidate();
                ExceptionMessage.ShowError(Error, this.Title);
            }

            finally
            {
                // Runs on success and failure: the connection is closed, the wait overlay removed
                // and the buttons set from the final flags.
                ConnectionString.CloseConnection(Connection);

                this.StopWait();
                // Ended or approved orders show only OK; editable ones show Save and Cancel and
                // hide OK.
                if (this.IsEnded || this.IsApproved)
                {
                    SaveButton.Visibility = Visibility.Collapsed;
                    CancelButton.Visibility = Visibility.Collapsed;
                }
                else
                    OKButton.Visibility = Visibility.Collapsed;
                Approved.IsChecked = IsApproved;
                // Approve is enabled only for an open, unapproved order, and machine allocation
                // only after approval.
                if (!IsEnded && !IsApproved)
                    ApproveButton.IsEnabled = true;
                AllocationButton.IsEnabled = IsApproved;

                // Reset is called after the lists are refilled and the flags set.
                this.ProMachineGrid.Reset();
                this.ProRawGrid.Reset();

                this.PushFocus();
            }

            return Success;
        }
    }
}
