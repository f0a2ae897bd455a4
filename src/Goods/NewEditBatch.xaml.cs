/*
 * Creates a new batch record for a goods item, or edits an existing one, using the Params object
 * the caller supplies. On load it sets the title and which sections are enabled or visible from
 * Params.ID, Settings and access permissions. GetData then reads the unit's conversion factor,
 * plus either the stored batch row (edit) or the goods row's prices (new). Save_Click validates
 * the input, derives the batch name under SimpleBatch, and runs ONEX.NEWEDITBATCH then
 * ONEX.BATCHATTRIBUTES on one connection, setting Params.Done only when both succeed. The Started
 * flag keeps UpdateRates and Man_Changed idle until loading has finished filling the fields.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditBatch
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads it at once;
        /// Save_Click writes ID and Done back into it so the caller can read the result.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Stays false until Window_Loaded has loaded data and applied permissions; UpdateRates and
        /// Man_Changed do nothing while it is false.
        /// </summary>
        private bool Started;

        public NewEditBatch()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetHelp();
            try
            {
                GoodsName.Text = Params.Name;
                GoodsIcon.IconType = Params.Type == "S"
                    ? IconType.Service
                    : IconType.Goods;

                // An ID above zero means an existing batch is being edited; zero means a new one.
                // Editing disables the conversion section, matching the help tooltip that says the
                // factor cannot be changed once saved.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    ConBorder.IsEnabled = false;
                    // The price lock only applies when editing and only to non-administrators; a
                    // new batch always keeps these borders enabled here.
                    if (!Settings.Global.IsAdministrator && Settings.LockRate)
                    {
                        PRateBorder.IsEnabled = false;
                        RateABorder.IsEnabled = false;
                        RateBBorder.IsEnabled = false;
                        RateCBorder.IsEnabled = false;
                        RateDBorder.IsEnabled = false;
                        CostBorder.IsEnabled = false;
                        MRPBorder.IsEnabled = false;
                    }
                }
                else
                {
                    Title = "New " + Title;
                }

                // GetData fills Params.ConversionFactor from the unit, so the zero check below has
                // to come after it. GetData reports its own errors, so execution continues here
                // even when it fails.
                GetData();

                // A unit whose conversion is zero has no factor to enter, so the section is
                // hidden; Save_Click also skips the non-zero conversion check in that case.
                if (Params.ConversionFactor == 0)
                {
                    ConBorder.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs even when the block above threw, so permissions, visibility and focus are still
            // applied. Hidden rather than Collapsed keeps the layout space of PRate and Cost.
            PRate.Visibility = AccessControl.HasPermission(AccessEntity.General, AccessToken.ViewRates)
                ? Visibility.Visible
                : Visibility.Hidden;

            Cost.Visibility = AccessControl.HasPermission(AccessEntity.General, AccessToken.ViewRates)
                ? Visibility.Visible
                : Visibility.Hidden;

            // The PriceUpdate permission controls editing of all seven price boxes, separately
            // from ViewRates; under LockRate on edit their borders may already be disabled.
            PRate.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
            Cost.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
            RateA.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
            RateB.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
            RateC.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
            RateD.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
            MRP.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);

            // Set only after data and permissions are in place, so later changes count as user
            // edits.
            Started = true;

            // In every SimpleBatch mode except Manual, Save_Click either derives the name (Sale,
            // MRP) or fills in a default (Automatic), so the name input is hidden.
            if (Settings.SimpleBatch && Settings.Global.BatchName != Dorleno.BatchName.Manual)
            {
                NameBorder.Visibility = Visibility.Collapsed;
            }

            if (!Settings.UseManDate)
            {
                ManBorder.Visibility = Visibility.Collapsed;
            }

            if (!Settings.UseExpiry)
            {
                ExpiryBorder.Visibility = Visibility.Collapsed;
            }

            // This can hide a conversion section that the zero-factor check left visible, and it
            // also hides the help icon that explains the factor.
            if (!Settings.VarCon)
            {
                ConBorder.Visibility = Visibility.Collapsed;
                HelpViewBox.Visibility = Visibility.Collapsed;
            }

            // Without IsRate, focus goes to the first visible field among name, expiry and
            // purchase rate.
            if (!Params.IsRate)
            {
                if (NameBorder.Visibility == Visibility.Visible)
                {
                    BatchName.Focus();
                }
                else if (ExpiryBorder.Visibility == Visibility.Visible)
                {
                    ExpDate.Focus();
                }
                else
                {
                    PRate.Focus();
                }
            }
            else
            {
                var done = false;

                // P, M, O and A focus PRate, MRP, Cost and RateA directly; B, C and D only take
                // focus when their border is visible. Any other letter, or a hidden B–D border,
                // leaves done false, for example "C" with RateCBorder collapsed falls back to
                // PRate.
                switch (Params.RateType)
                {
                    case "P":
                        PRate.Focus();
                        done = true;
                        break;
                    case "M":
                        MRP.Focus();
                        done = true;
                        break;
                    case "O":
                        Cost.Focus();
                        done = true;
                        break;
                    case "A":
                        RateA.Focus();
                        done = true;
                        break;
                    case "B":
                        if (RateBBorder.Visibility != Visibility.Visible)
                        {
                            break;
                        }

                        RateB.Focus();
                        done = true;
                        break;
                    case "C":
                        if (RateCBorder.Visibility != Visibility.Visible)
                        {
                            break;
                        }

                        RateC.Focus();
                        done = true;
                        break;
                    case "D":
                        if (RateDBorder.Visibility != Visibility.Visible)
                        {
                            break;
                        }

                        RateD.Focus();
                        done = true;
                        break;
                }

                if (!done)
                {
                    PRate.Focus();
                }
            }

            // The attributes panel starts hidden; Attribute_Down shows it.
            BAT.Visibility = Visibility.Hidden;
        }

        private void SetHelp()
        {
            // The nested calls run from the inside out: the innermost call creates the blue
            // heading and a line break, and each outer call appends the next run, so the text
            // reads heading, "once saved, can ", red "NOT", then the rest.
            HelpBox.ToolTip = InlinesBuilder.AddText(
                InlinesBuilder.AddText(
                    InlinesBuilder.AddText(
                        InlinesBuilder.AddLineBreak(InlinesBuilder.AddText(new TextBlock(), "Conversion Factor",
                            FontStyles.Normal, FontWeights.Heavy, Brushes.DodgerBlue, 11, "Arial")),
                        "once saved, can ", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial"),
                    "NOT", FontStyles.Normal, FontWeights.Heavy, Brushes.Red, 11, "Arial"),
                " be changed later.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial");
        }

        /// <summary>
        /// The unit's conversion is always read as CF. On edit a single query also returns the
        /// batch columns; on a new batch a second query on the same command copies the goods
        /// prices.
        /// </summary>
        public void GetData()
        {
            SqlConnection con = null;

            try
            {
                con = ConnectionString.GetConnection();

                // For a new batch this returns one row only when the unit exists.
                var txt = "SELECT CONVERSION AS CF FROM ONEX.UNIT WHERE ID = " + Params.Unit + "; ";

                if (Params.ID > 0)
                {
                    // Returns the unit conversion as a subselect alongside the batch columns, so
                    // one round trip gives both; an unknown batch ID returns no rows.
                    txt =
                        "SELECT NAME, CODE, MANDATE, EXPDATE, CONVERSION, (SELECT CONVERSION FROM ONEX.UNIT WHERE ID = " +
                        Params.Unit + ") AS CF, PRATE, MRP, COSTRATE, SRATEA, SRATEB, SRATEC, SRATED, ACTIVE, BLENGTH, BWIDTH, BHEIGHT, BWEIGHT, BVOLUME FROM ONEX.BATCH WHERE ID = " +
                        Params.ID + ";";
                }

                var cmd = new SqlCommand(txt, con);
                var ds = new DataSet();
                var da = new SqlDataAdapter(cmd);
                da.Fill(ds, "T");
                var dt = ds.Tables["T"];

                // Anything other than exactly one row with a non-null CF throws, is caught below
                // and invalidates the window. For example, an unknown unit on a new batch gives
                // zero rows and the "not available" message.
                if (dt.Rows.Count == 1 && dt.Rows[0]["CF"] != DBNull.Value)
                {
                    var dr = dt.Rows[0];
                    Params.ConversionFactor = (decimal)dr["CF"];
                    // Starts from the unit factor; on edit it is replaced by the batch's stored
                    // CONVERSION only when both are positive. Unit CF 12 with stored 10 shows 10;
                    // unit CF 0 keeps 0.
                    Conversion.OriginalAmount = Params.ConversionFactor;

                    if (Params.ID > 0)
                    {
                        BatchName.Text = (string)dr["NAME"];
                        BatchCode.Text = (string)dr["CODE"];
                        if (dr["MANDATE"] != DBNull.Value)
                        {
                            ManDate.Date = (DateTime)dr["MANDATE"];
                        }

                        if (dr["EXPDATE"] != DBNull.Value)
                        {
                            ExpDate.Date = (DateTime)dr["EXPDATE"];
                        }

                        if (Params.ConversionFactor > 0 && (decimal)dr["CONVERSION"] > 0)
                        {
                            Conversion.OriginalAmount = (decimal)dr["CONVERSION"];
                        }

                        PRate.OriginalAmount = (decimal)dr["PRATE"];
                        MRP.OriginalAmount = (decimal)dr["MRP"];
                        Cost.OriginalAmount = (decimal)dr["COSTRATE"];
                        RateA.OriginalAmount = (decimal)dr["SRATEA"];
                        RateB.OriginalAmount = (decimal)dr["SRATEB"];
                        RateC.OriginalAmount = (decimal)dr["SRATEC"];
                        RateD.OriginalAmount = (decimal)dr["SRATED"];
                        // ACTIVE is text; Save_Click writes "Y" or "N", and any other value reads
                        // as unchecked.
                        Active.IsChecked = (string)dr["ACTIVE"] == "Y";

                        // BAT takes its attribute values from the same row, which is why BLENGTH
                        // through BVOLUME are in the edit query.
                        BAT.AttributeInit(dr);
                    }
                }
                else
                {
                    throw new DorlenoException("Batch or Unit data is not available now !");
                }

                // A new batch starts with the prices held on its goods record.
                if (Params.ID == 0)
                {
                    // Reuses the command and its open connection with new text.
                    cmd.Parameters.Clear();
                    txt = "SELECT * FROM ONEX.GOODS WHERE ID = " + Params.Goods + ";";

                    cmd.CommandText = txt;
                    ds = new DataSet();
                    da = new SqlDataAdapter(cmd);
                    da.Fill(ds, "T");
                    dt = ds.Tables["T"];

                    if (dt.Rows.Count == 1)
                    {
                        var dr = dt.Rows[0];
                        PRate.OriginalAmount = (decimal)dr["PRATE"];
                        MRP.OriginalAmount = (decimal)dr["MRP"];
                        Cost.OriginalAmount = (decimal)dr["COSTRATE"];
                        RateA.OriginalAmount = (decimal)dr["SRATEA"];
                        RateB.OriginalAmount = (decimal)dr["SRATEB"];
                        RateC.OriginalAmount = (decimal)dr["SRATEC"];
                    }
                    else
                    {
                        throw new DorlenoException("Selected Item is not available now !");
                    }
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on every path, including when GetConnection itself threw and con is still
                // null.
                ConnectionString.CloseConnection(con);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Invalid input returns before any connection is opened.
            if (!this.IsValid())
            {
                return;
            }

            SqlConnection con = null;

            try
            {
                var name = Utility.GetValidatedSQLText(BatchName.Text).Trim();

                if (Settings.SimpleBatch)
                {
                    // In Sale mode the name becomes RateA formatted with NumberFormat, so RateA
                    // 125.5 with format "0.00" gives "125.50"; a zero rate is rejected first, and
                    // MRP mode works the same way.
                    if (Settings.Global.BatchName == Dorleno.BatchName.Sale)
                    {
                        if (RateA.Amount == 0)
                        {
                            throw new DorlenoException(Settings.SellingRates.SaleRateA + " Price is zero !");
                        }

                        name = RateA.Amount.ToString(Settings.Global.NumberFormat);
                    }
                    else if (Settings.Global.BatchName == Dorleno.BatchName.MRP)
                    {
                        if (MRP.Amount == 0)
                        {
                            throw new DorlenoException("M.R.P. is zero !");
                        }

                        name = MRP.Amount.ToString(Settings.Global.NumberFormat);
                    }
                    else if (Settings.Global.BatchName == Dorleno.BatchName.Automatic)
                    {
                        // Automatic only fills an empty name with the current timestamp, so an
                        // edited batch keeps the name loaded by GetData.
                        if (string.IsNullOrEmpty(name))
                        {
                            name = DateTime.Now.ToString(Settings.Global.DateTimeFormatString);
                        }
                    }
                }

                // In Manual mode, or without SimpleBatch, a typed name is required.
                if (string.IsNullOrEmpty(name))
                {
                    throw new DorlenoException("Name is empty !");
                }

                var code = Utility.GetValidatedSQLText(BatchCode.Text).Trim();

                // A non-zero conversion is only required when the unit itself has a factor.
                if (Params.ConversionFactor > 0 && Conversion.Amount == 0)
                {
                    throw new DorlenoException("Conversion Factor can not be zero !");
                }

                // Both dates are optional and are compared only when both are set; equal dates
                // pass.
                if (ManDate.Date.HasValue && ExpDate.Date.HasValue && ExpDate.Date < ManDate.Date)
                {
                    throw new DorlenoException("Date of Expiry can not be\nearlier than Date of Manufacture !");
                }

                // With Expdays set on the goods, expiry is derived as the manufacture date plus
                // that many days, so 180 gives a date 180 days later. This runs after the date
                // comparison, but a positive Expdays can only move expiry later.
                if (ManDate.Date.HasValue && Params.Expdays > 0)
                {
                    ExpDate.OriginalDate = ((DateTime)ManDate.Date).AddDays(Params.Expdays);
                }

                con = ConnectionString.GetConnection();

                // Both insert and update use one procedure; @NID is read back only when Params.ID
                // is zero.
                var txt = "EXEC ONEX.NEWEDITBATCH @OPERATOR, @SESSION, @GOODS, @ID, @NAME, @CODE, @MANDATE, " +
                          "@EXPDATE, @CONVERSION, @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, @SRATED, @ACTIVE, @NID OUTPUT; ";

                var cmd = new SqlCommand(txt, con);

                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@GOODS", Params.Goods);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                cmd.Parameters.AddWithValue("@NAME", name);
                cmd.Parameters.AddWithValue("@CODE", code);
                // Unset dates are sent as DBNull.Value so the parameter is still supplied.
                cmd.Parameters.AddWithValue("@MANDATE", (object)ManDate.Date ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@EXPDATE", (object)ExpDate.Date ?? DBNull.Value);

                cmd.Parameters.AddWithValue("@CONVERSION", Conversion.Amount);
                cmd.Parameters.AddWithValue("@PRATE", PRate.Amount);
                cmd.Parameters.AddWithValue("@MRP", MRP.Amount);
                cmd.Parameters.AddWithValue("@COSTRATE", Cost.Amount);
                cmd.Parameters.AddWithValue("@SRATEA", RateA.Amount);
                cmd.Parameters.AddWithValue("@SRATEB", RateB.Amount);
                cmd.Parameters.AddWithValue("@SRATEC", RateC.Amount);
                cmd.Parameters.AddWithValue("@SRATED", RateD.Amount);
                // Stores the same "Y"/"N" text that GetData reads back.
                cmd.Parameters.AddWithValue("@ACTIVE", Active.IsChecked!.Value ? "Y" : "N");

                cmd.Parameters.Add("@NID", SqlDbType.Int);
                cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();

                if (Params.ID == 0)
                {
                    // Writing the new ID back lets the attribute call target the new row. It also
                    // means a retry after a failed attribute save goes down the edit path.
                    Params.ID = (int)cmd.Parameters["@NID"].Value;
                }

                // The attribute procedure runs on the same command with its parameters rebuilt;
                // BAT.SaveValues adds the dimension values.
                txt = "EXEC ONEX.BATCHATTRIBUTES @OPERATOR, @SESSION, @ID, @BLENGTH, @BWIDTH, @BHEIGHT, @BWEIGHT, @BVOLUME; ";

                cmd.CommandText = txt;
                cmd.Parameters.Clear();

                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                cmd.Parameters.AddWithValue("@ID", Params.ID);

                BAT.SaveValues(cmd);
                cmd.ExecuteNonQuery();

                // Done is set only once both procedure calls have completed.
                Params.Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);
            }

            // On failure the dialog stays open with focus on the name so the user can correct it
            // and retry.
            if (Params.Done)
            {
                Close();
            }
            else
            {
                BatchName.Focus();
            }
        }

        private void Conversion_Down(object sender, MouseButtonEventArgs e)
        {
            // Clicking the icon enables the conversion box and hides the icon that was clicked.
            Conversion.IsEnabled = true;
            ((IconBox)sender).Visibility = Visibility.Hidden;
        }

        public void UpdateRates()
        {
            // Only runs after loading, with a positive PCT and Cost. RatesFromPCT derives the
            // rates from PCT, cost and MRP; on success the four sale rates are overwritten and
            // PCTIcon is shown, while PRate, MRP and Cost are left as they are.
            if (Started && Params.PCT > 0 && Cost.Amount > 0)
            {
                var pct = RatesFromPCT.GetRatesFromPCT(Params.PCT, Cost.Amount, MRP.Amount);
                if (pct.Success)
                {
                    RateA.OriginalAmount = pct.RateA;
                    RateB.OriginalAmount = pct.RateB;
                    RateC.OriginalAmount = pct.RateC;
                    RateD.OriginalAmount = pct.RateD;
                    PCTIcon.ToolTip = "Rates are updated\nusing Price Calculation Method";
                    PCTIcon.Visibility = Visibility.Visible;
                }
            }
        }

        private void CostMRP_NumberBoxLeave(object sender, RoutedEventArgs e)
        {
            // Each time this handler fires, the sale rates are recomputed through UpdateRates.
            UpdateRates();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // SetEscaped is called before closing; Params.Done is left unchanged, so the
                // caller sees no save.
                this.SetEscaped();
                Close();
            }
        }

        private void Man_Changed(object sender, RoutedEventArgs e)
        {
            // With Expdays set, expiry follows the manufacture date and is cleared along with it.
            // Because Started is false during loading, stored dates are not overwritten while
            // GetData runs.
            if (Started && Params.Expdays > 0)
            {
                if (ManDate.Date.HasValue)
                {
                    ExpDate.Date = ((DateTime)ManDate.Date).AddDays(Params.Expdays);
                }
                else
                {
                    ExpDate.ClearDate();
                }
            }
        }

        private void Attribute_Down(object sender, MouseButtonEventArgs e)
        {
            // MainPanel stays disabled while the attributes panel is open; BAT_Attribute enables
            // it again.
            BAT.Visibility = Visibility.Visible;
            MainPanel.IsEnabled = false;
            BAT.BLength.Focus();
        }

        private void Margin_Down(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The values are read at click time, so unsaved edits in the boxes are included;
                // the margin dialog is modal and owned by this window.
                var rates = new RateAndMargin
                {
                    Goods = Params.Name,
                    Batch = BatchName.Text,
                    MainTax = Params.MainTax,
                    Cess = Params.Cess,
                    SplCess = Params.SpecialCess,
                    Purchase = PRate.Amount,
                    RateA = RateA.Amount,
                    RateB = RateB.Amount,
                    RateC = RateC.Amount,
                    RateD = RateD.Amount,
                    Cost = Cost.Amount,
                    MRP = MRP.Amount,
                    IsTaxIncluded = Params.TaxIncluded
                };
                var margin = new RateMargin
                {
                    Margin = rates,
                    Owner = this
                };
                margin.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void BAT_Attribute(object sender, RoutedEventArgs e)
        {
            // Raised by BAT, this re-enables the main panel that Attribute_Down disabled.
            MainPanel.IsEnabled = true;
        }
    }
}
