using Microsoft.Data.SqlClient;
using Dorleno.Goods;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Dorleno.Printing
{
    public partial class PrintBarcode : Window
    {
        #region Variables

        DataTable T;
        PrintDialog printDialog;
        ObservableCollection<PrintForm> PrintForms;
        ObservableCollection<string> SNOs = new ObservableCollection<string>();
        public int Trans;
        public DataTable P;
        DataTable I;
        decimal XOffSet;
        bool IsEPC;
        bool Started;
        #endregion

        #region Boot Functions

        public PrintBarcode()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                printDialog = new PrintDialog();
                PrintForms = new ObservableCollection<PrintForm>();
                Forms.ItemsSource = PrintForms;
                SList.ItemsSource = SNOs;
                Labels.OriginalAmount = Settings.LabelCount;
                Offset.OriginalAmount = Settings.LabelOffset;
                // The table must exist before StartGrid binds the grid to it and before
                // GetDataAsync fills it.
                BuildTable();
                StartGrid();
                await GetFormsAsync();
                await GetDataAsync();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // The panels are hidden even when loading fails, and only then is the window marked as
            // started.
            SettingsBorder.Visibility = Visibility.Collapsed;
            SerialBorder.Visibility = Visibility.Collapsed;
            Started = true;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            BLGrid.Focus();
        }

        private void StartWait()
        {
            this.IsEnabled = false;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Wait.StopWait();
            this.IsEnabled = true;

        }
        #endregion

        #region Barcode Data

        private void BuildTable()
        {
            T = new DataTable();
            DataColumn D = new DataColumn("INVTRANS", typeof(int));
            T.Columns.Add(D);
            D = new DataColumn("GOODS", typeof(int));
            T.Columns.Add(D);
            D = new DataColumn("NAME", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("CODE", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("BATCH", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("ITEM", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("RFID", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("GTIN", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("FILTER", typeof(int));
            T.Columns.Add(D);
            D = new DataColumn("PARTITION", typeof(int));
            T.Columns.Add(D);
            D = new DataColumn("PACKING", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("EXPDAYS", typeof(int));
            T.Columns.Add(D);
            D = new DataColumn("UNIT", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("HSN", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("COMPANY", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("SHORTNAME", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("LOCAL", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("DESCRIPTION", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("LONGTEXT", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("BID", typeof(int));
            T.Columns.Add(D);
            D = new DataColumn("BNAME", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("BCODE", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("BSNO", typeof(int));
            T.Columns.Add(D);
            D = new DataColumn("EXPDATE", typeof(DateTime));
            T.Columns.Add(D);
            D = new DataColumn("MANDATE", typeof(DateTime));
            T.Columns.Add(D);
            D = new DataColumn("PRICE", typeof(decimal));
            T.Columns.Add(D);
            D = new DataColumn("MRP", typeof(decimal));
            T.Columns.Add(D);
            D = new DataColumn("COUNT", typeof(int));
            T.Columns.Add(D);
            D = new DataColumn("SELECTED", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("SNO", typeof(int));
            T.Columns.Add(D);
        }

        public async Task<bool> GetDataAsync()
        {
            bool Done = false;
            SqlConnection connection = null;

            try
            {
                StartWait();
                // Label count per line is the quantity divided by the unit conversion, rounded up.
                // Example: 25 units at 12 per pack gives 3 labels. A conversion of 0 or less uses
                // the raw quantity.
                string sql = "SELECT I.ID AS INVTRANS, I.GOODS, I.BATCH," + 
                    " CONVERT(INT, CEILING(IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY))) AS COUNT" +
                    " FROM ONEX.INVTRANS AS I INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE I.TRANS = @TRANS;";
                connection = await ConnectionString.GetConnectionAsync();
                SqlCommand command = new SqlCommand(sql, connection);
                command.CommandTimeout = 0;

                if (Trans > 0)
                {
                    command.Parameters.AddWithValue("@TRANS", Trans);
                    P = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                    // SNO numbers each line's serial items from 1 in item order, which is the
                    // counter GetSerialNumber matches against.
                    sql = "SELECT CONVERT(INT, ROW_NUMBER() OVER(PARTITION BY I.INVTRANS ORDER BY I.ITEM)) AS SNO, I.INVTRANS, T.ID, T.CODE " +
                        " FROM ONEX.ITEMTRANS AS I INNER JOIN ONEX.ITEM AS T ON I.ITEM = T.ID WHERE I.TRANS = @TRANS;";
                    command.CommandText = sql;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@TRANS", Trans);
                    I = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                }
                else
                {
                    // Without a transaction, an empty serial table with the same columns is built
                    // so serial numbers can be added by hand through the Serial Numbers panel.
                    I = new DataTable();
                    DataColumn D = new DataColumn("SNO", typeof(int));
                    I.Columns.Add(D);
                    D = new DataColumn("INVTRANS", typeof(int));
                    I.Columns.Add(D);
                    D = new DataColumn("ID", typeof(int));
                    I.Columns.Add(D);
                    D = new DataColumn("CODE", typeof(string));
                    I.Columns.Add(D);
                }

                sql = @"SELECT R.INVTRANS, R.GOODS, G.NAME AS NAME, G.CODE, G.BATCH, G.ITEM, G.RFID, G.GTIN, 
                G.FILTER, G.PARTITION, G.OUNIT AS PACKING, G.EXPDAYS, U.UNIT, 
                IIF(H.HSN IS NULL, '', H.HSN) HSN, IIF(C.NAME IS NULL, '', C.NAME) AS COMPANY, IIF(C.SHORTNAME IS NULL, '', C.SHORTNAME) AS SHORTNAME, 
                I.UNAME AS LOCAL, I.DESCRIPTION AS DESCRIPTION, I.LONGTEXT AS LONGTEXT,
                IIF(B.ID IS NULL, 0, B.ID) AS BID, IIF(B.NAME IS NULL, '', B.NAME) BNAME, IIF(B.CODE IS NULL, '', B.CODE) BCODE, B.BSNO, 
                IIF(B.EXPDATE IS NULL, NULL, B.EXPDATE) EXPDATE, IIF(B.MANDATE IS NULL, NULL, B.MANDATE) MANDATE, 
                IIF(B.SRATEA IS NULL, 0, B.SRATEA) PRICE, IIF(B.MRP IS NULL, 0, B.MRP) MRP, R.COUNT, 'Y' AS SELECTED, 0 AS SNO
                FROM ONEX.GOODS AS G INNER JOIN @ROWS AS R ON R.GOODS = G.ID 
                INNER JOIN ONEX.GOODSINFO AS I ON I.GOODS = G.ID
                INNER JOIN ONEX.UNIT AS U ON U.ID = G.UNIT
                LEFT OUTER JOIN ONEX.BATCH AS B ON B.ID = R.BATCH AND B.GOODS = G.ID
                LEFT OUTER JOIN ONEX.GOODSCOMPANY AS C ON C.ID = G.GOODSCOMPANY
                LEFT OUTER JOIN ONEX.HSN AS H ON H.ID = G.HSN;";
                command.CommandText = sql;
                command.Parameters.Clear();
                command.Parameters.Add("@ROWS", SqlDbType.Structured);
                command.Parameters["@ROWS"].TypeName = "ONEX.LABELTYPE";
                // P must have the column layout of ONEX.LABELTYPE. When Trans is 0, P is whatever
                // the caller assigned before the window loaded.
                command.Parameters["@ROWS"].Value = P;
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(command)), T);

                for (int i = 0; i < T.Rows.Count; i++)
                {
                    T.Rows[i]["SNO"] = i + 1;
                }
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopWait();
            }

            if (Done)
            {
                BLGrid.Reset();

                // Hand-picked serial numbers are allowed only for a single serial-numbered row
                // opened without a transaction, because the panel always works on row 0.
                if (Trans == 0)
                {
                    if (T.Rows.Count == 1 && (string)T.Rows[0]["ITEM"] == "Y")
                    {
                        AddButton.IsEnabled = true;
                    }
                }
            }
            PushFocus();
            return Done;
        }

        public async Task<bool> GetFormsAsync()
        {
            bool done = false;
            SqlConnection connection = null;

            try
            {
                StartWait();
                PrintForms.Clear();
                connection = await ConnectionString.GetConnectionAsync();
                SqlCommand command = new SqlCommand("SELECT ID, NAME FROM ONEX.PRINTFORM WHERE REPORT = 'R' ORDER BY NAME;", connection);
                command.CommandTimeout = 0;
                DataTable forms = await AsyncSQL.GetTable(new SqlDataAdapter(command));

                foreach (DataRow row in forms.Rows)
                {
                    PrintForms.Add(new PrintForm { ID = (int)row["ID"], Name = (string)row["NAME"] });
                }
                done = true;
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopWait();
            }
            if (PrintForms.Count > 0)
            {
                Forms.SelectedIndex = 0;
            }
            // Printing and preview need a form, so those buttons are enabled only when at least
            // one form is loaded.
            PrintLabelButton.IsEnabled = PrintForms.Count > 0;
            PrintRFIDButton.IsEnabled = PrintForms.Count > 0;
            ViewButton.IsEnabled = PrintForms.Count > 0;
            return done;
        }

        private async void Barcode_Forms(object sender, RoutedEventArgs e)
        {
            try
            {
                BarForms BForms = new BarForms();
                BForms.Owner = this;
                BForms.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // The list is reloaded even if the forms dialog failed, so it picks up any forms that
            // were added or removed.
            await GetFormsAsync();
        }

        private void Print_Settings(object sender, RoutedEventArgs e)
        {
            bool ? b = printDialog.ShowDialog();

            if (b == true)
            {
                Printer.BarcodePrinter = printDialog.PrintQueue.Name;
            }
        }
        #endregion

        #region Grid and General

        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "No.";
            C.ToolTip = "Serial Number";
            C.FieldName = "SNO";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, BLGrid);
            C.Header = "L";
            C.ToolTip = "Selected to Print Labels";
            C.Footer = "";
            C.FieldName = "SELECTED";
            C.GetBool = delegate (string yn)
            {
                if (yn == "Y")
                {
                    return true;
                }
                return false;
            };
            C.AllowMouseClick = false;
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "Count";
            C.ToolTip = "Number of Labels";
            C.FieldName = "COUNT";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, BLGrid);
            C.Header = "B";
            C.ToolTip = Settings.BatchCaption + " Maintained";
            C.Footer = "";
            C.FieldName = "BATCH";
            C.GetBool = delegate (string yn)
            {
                if (yn == "Y")
                {
                    return true;
                }
                return false;
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, BLGrid);
            C.Header = "S";
            C.ToolTip = "Serial Numbered";
            C.Footer = "";
            C.FieldName = "ITEM";
            C.GetBool = delegate (string yn)
            {
                if (yn == "Y")
                {
                    return true;
                }
                return false;
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
            C.DataType = DGridDataType.String;
            C.Header = Settings.BatchCaption;
            C.Footer = "";
            C.FieldName = "BNAME";
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Price";
            C.ToolTip = Settings.SellingRates.SaleRateA;
            C.Footer = "";
            C.FieldName = "PRICE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            C.CoerceDecimal = CoerceRate;
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "M.R.P.";
            C.ToolTip = "Maximum Retail Price";
            C.Footer = "";
            C.FieldName = "MRP";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            C.CoerceDecimal = CoerceRate;
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, BLGrid);
            C.Header = "R";
            C.ToolTip = "RFID Enabled";
            C.Footer = "";
            C.FieldName = "RFID";
            C.GetBool = delegate (string yn)
            {
                if (yn == "Y")
                {
                    return true;
                }
                return false;
            };
            C.AllowMouseClick = false;
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            BLGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
            C.DataType = DGridDataType.String;
            C.Header = "GTIN";
            C.Footer = "";
            C.FieldName = "GTIN";
            BLGrid.Columns.Add(C);
            BLGrid.BrowseData = new BrowseTable(BLGrid, T);
            BLGrid.ProcessKey = GridProcessKey;
            BLGrid.ProcessData = ProcessData;
            BLGrid.Start();
        }

        // ************ Column Events ***********

        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            // A zero price or MRP is shown as empty rather than 0.
            if (Rate == 0)
            {
                IsNull = true;
            }
        }

        // ************ Grid Events ***********

        public bool GridProcessKey(DGrid grid, System.Windows.Input.Key key)
        {
            bool Handled = false;
            DGridColumn C = grid.ActiveColumns[grid.CurrentColumn];
            DataRow R = grid.GetCurrentDataRow();

            if (R != null)
            {
                try
                {
                    bool EditKey = DGrid.IsEditKey(key);

                    // Alt combinations are not treated as editing keys, so Alt shortcuts keep
                    // working.
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))  // Alt
                    {
                        EditKey = false;
                    }

                    if (EditKey || key == Key.Enter)
                    {
                        switch (C.FieldName)
                        {
                            case "SELECTED":

                                if (key == Key.Enter || key == Key.Space)
                                {
                                    if ((string)R["SELECTED"] == "Y")
                                    {
                                        R["SELECTED"] = "N";
                                    }
                                    else
                                    {
                                        R["SELECTED"] = "Y";
                                    }
                                    Handled = true;
                                }
                                break;

                            case "COUNT":

                                // Serial-numbered goods only get a warning, so the count can still
                                // be edited by hand.
                                if ((string)R["ITEM"] == "Y")
                                {
                                    AlertBox.MessageBoxEx(R["NAME"] + "\nis Serial Numbered !\nPlease click on Add button to select Serial Numbers\nif Serial Number is printed on labels.", "Serial Number", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                                grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 0, key);
                                Handled = true;
                                break;
                        }
                    }

                    if (key == Key.Enter)
                    {
                        Handled = true;
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Error");
                }
                grid.RefreshGrid();
            }
            return Handled;
        }

        public bool ProcessData(DGrid Grid, DGridEditBoxType EditType)
        {
            // Negative counts are ignored and leave the old value in place.
            if (Grid.EditColumn.FieldName == "COUNT" && Grid.NumberBox.Amount >= 0)
            {
                Grid.EditRow["COUNT"] = Grid.NumberBox.Amount;
            }
            return true;
        }
        #endregion

        #region Settings

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Global.IsAdministrator)
            {
                SettingsBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
                Labels.Focus();
            }
            else
            {
                AlertBox.MessageBoxEx("Access Denied !", "Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            PushFocus();
        }

        private void Return_Main(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        private void ReturnToMain()
        {
            GridPanel.IsEnabled = true;
            SettingsBorder.Visibility = Visibility.Collapsed;
            SerialBorder.Visibility = Visibility.Collapsed;
            BLGrid.RefreshGrid();
            PushFocus();
        }

        private void Save_Settings(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            SqlConnection connection = null;

            try
            {
                // Both the label count and the offset must be positive before they are stored on
                // the server and in memory.
                if (Labels.Amount <= 0 || Offset.Amount <= 0)
                {
                    throw new DorlenoException("Invalid values !");
                }
                connection = ConnectionString.GetConnection();
                SqlCommand command = new SqlCommand("EXEC ONEX.LABELSETTINGS @OPERATOR, @SESSION, @COUNT, @OFFSET; ", connection);
                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // The label count is truncated to a whole number, while the offset keeps its
                // decimals.
                command.Parameters.AddWithValue("@COUNT", (int)Labels.Amount);
                command.Parameters.AddWithValue("@OFFSET", Offset.Amount);
                command.ExecuteNonQuery();
                Settings.LabelCount = (int)Labels.Amount;
                Settings.LabelOffset = Offset.Amount;
                Done = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }
            if (Done)
            {
                AlertBox.MessageBoxEx("Saved settings !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
                ReturnToMain();
            }
            PushFocus();
        }
        #endregion

        #region Print Form

        /// <summary>
        /// This fills the template placeholders for one label. Counter selects the serial number by
        /// its position, and SNumber is the RFID serial. When IsEPC is set, the template must be
        /// able to produce a valid EPC, or the method throws.
        /// </summary>
        private string ParseFields(string Body, DataRow R, int Counter, int SNumber)
        {
            string Format = "";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    Format = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    Format = "yyyy-MM";
                    break;
                default:
                    Format = Settings.Country.DateFormat;
                    break;
            }

            string Name = ((string)R["NAME"]).Trim();
            
            if (((string)R["DESCRIPTION"]).Trim().Length > 0)
            {
                Name = ((string)R["DESCRIPTION"]).Trim();
            }

            // Names longer than the BarcodeLabel setting are cut to that many characters.
            Name = Name.Length > Settings.BarcodeLabel ? Name.Substring(0, Settings.BarcodeLabel) : Name;
            Body = Body.Replace("<NAME>", Name);
            Body = Body.Replace("<CODE>", ((string)R["CODE"]).Trim());
            Body = Body.Replace("<LOCAL>", ((string)R["LOCAL"]).Trim());
            Body = Body.Replace("<UNIT>", ((string)R["UNIT"]).Trim());
            Body = Body.Replace("<HSN>", ((string)R["HSN"]).Trim());
            string Batch = ((string)R["BNAME"]).Trim();
            // The default batch name is printed blank, and it also keeps the batch code out of
            // FULLCODE.
            if (Batch.ToLower() ==  GlobalStrings.DefaultBatch.ToLower())
            {
                Batch = "";
            }
            Body = Body.Replace("<BATCH>", Batch);
            string Company = ((string)R["COMPANY"]).Trim();
            
            if (((string)R["SHORTNAME"]).Trim().Length > 0)
            {
                Company = ((string)R["SHORTNAME"]).Trim();
            }
            Body = Body.Replace("<MANUFACTURER>", Company);
            Body = Body.Replace("<PACKING>", ((string)R["PACKING"]).Trim());
            DateTime? PackingDate = PackDate.Date;
            Body = Body.Replace("<PACKINGDATE>", PackingDate == null ? "" : ((DateTime)PackingDate).ToString(Format));
            DateTime? ManDate = null; 
            if (R["MANDATE"] != DBNull.Value)
            {
                ManDate = (DateTime)R["MANDATE"];
            }
            DateTime? ExpDate = null;
            if (R["EXPDATE"] != DBNull.Value)
            {
                ExpDate = (DateTime)R["EXPDATE"]; 
            }
            int ExpDays = (int)R["EXPDAYS"];
            // A stored expiry date wins. Otherwise the expiry days are counted from the
            // manufacture date, or else from the packing date. Example: a manufacture date of 1
            // March with 90 days gives 30 May.
            if (ExpDate == null && ExpDays > 0)
            {
                if (ManDate != null)
                {
                    ExpDate = ((DateTime)ManDate).AddDays(ExpDays);
                }
                else if (PackingDate != null)
                {
                    ExpDate = ((DateTime)PackingDate).AddDays(ExpDays);
                }
            }
            
            Body = Body.Replace("<MANUFACTUREDATE>", ManDate == null ? "" : ((DateTime)ManDate).ToString(Format));
            Body = Body.Replace("<EXPIRYDATE>", ExpDate == null ? "" : ((DateTime)ExpDate).ToString(Format));
            decimal Price = (decimal)R["PRICE"];
            // A zero price or MRP prints as blank rather than as 0.
            Body = Body.Replace("<PRICE>", Price > 0 ? Price.ToString(Settings.Global.NumberFormat) : "");
            decimal MRP = (decimal)R["MRP"];
            Body = Body.Replace("<MRP>", MRP > 0 ? MRP.ToString(Settings.Global.NumberFormat) : "");
            Body = Body.Replace("<DESCRIPTION>", ((string)R["LONGTEXT"]).Trim());
            Body = Body.Replace("<COPIES>", ((int)R["COUNT"]).ToString());
            // FULLCODE is the goods code followed by the batch code, unless the batch is blank.
            string FullCode = ((string)R["CODE"]).Trim() + (string.IsNullOrEmpty(Batch) ? "" : ((string)R["BCODE"]).Trim());
            Body = Body.Replace("<FULLCODE>", FullCode);
            string LongText = ((string)R["LONGTEXT"]).Trim();

            // Text typed into the box replaces the stored long text on every label in this run.
            if (!string.IsNullOrEmpty(LText.Text))
            {
                LongText = LText.Text.Trim();
            }

            List<string> LT = Utility.GetLines(LongText);
            
            // The text is padded to six lines so LINEA through LINEF always have a value. Lines
            // after the sixth are not printed.
            while (LT.Count < 6)
            {
                LT.Add("");
            }
            
            Body = Body.Replace("<LINEA>", LT[0]);
            Body = Body.Replace("<LINEB>", LT[1]);
            Body = Body.Replace("<LINEC>", LT[2]);
            Body = Body.Replace("<LINED>", LT[3]);
            Body = Body.Replace("<LINEE>", LT[4]);
            Body = Body.Replace("<LINEF>", LT[5]);
            Body = Body.Replace("<SERIALNUMBER>", GetSerialNumber(R, Counter));
            Body = Body.Replace("<OFFSET>", XOffSet.ToString("F0"));

            // Serial-numbered goods take the EPC serial from the item ID of their matching serial
            // number, which overrides the reserved number passed in. If no serial matches, the
            // value is 0.
            if (IsEPC)
            {
                if ((string)R["ITEM"] == "Y")
                {
                    SNumber = GetSerialNumberId(R, Counter);
                }
                // The batch serial goes into the EPC only for batch-maintained goods. Any other
                // goods pass 0.
                EPCResult EPC = RFIDDecoder.GetEPC((string)R["GTIN"], SNumber, (string)R["BATCH"] == "Y" ? (int)R["BSNO"] : 0, (int)R["FILTER"], (int)R["PARTITION"]);
                
                if (EPC.IsValid)
                {
                    Body = Body.Replace("<EPC>", EPC.EPC);
                }
                else
                {
                    // One label whose EPC cannot be built stops the whole print run. Jobs already
                    // sent to the printer stay printed.
                    throw new DorlenoException("Could not generate EPC for\n" + (string)R["NAME"] + " !");   
                }
            }
            return Body;
        }

        /// <summary>
        /// This returns the code of the Counter-th serial number of the row's stock transaction
        /// line, or an empty string if there is none.
        /// </summary>
        private string GetSerialNumber(DataRow R, int Counter)
        {
            string SNumber = "";
            int Trans = (int)R["INVTRANS"];

            if (I != null && I.Rows.Count > 0)
            {
                foreach (DataRow X in I.Rows)
                {
                    if ((int)X["INVTRANS"] == Trans && (int)X["SNO"] == Counter)
                    {
                        SNumber = (string)X["CODE"];
                        break;
                    }
                }
            }
            return SNumber;
        }

        /// <summary>
        /// This works like GetSerialNumber but returns the item ID, with 0 meaning no match.
        /// </summary>
        private int GetSerialNumberId(DataRow R, int Counter)
        {
            int Id = 0;
            int Trans = (int)R["INVTRANS"];

            if (I != null && I.Rows.Count > 0)
            {
                foreach (DataRow X in I.Rows)
                {
                    if ((int)X["INVTRANS"] == Trans && (int)X["SNO"] == Counter)
                    {
                        Id = (int)X["ID"];
                        break;
                    }
                }
            }
            return Id;
        }

        private string GetFormText()
        {
            string Form = "";
            if (PrintForms.Count > 0)
            {
                SqlConnection connection = null;
                try
                {
                    connection = ConnectionString.GetConnection();
                    SqlCommand command = new SqlCommand("SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = @ID", connection);
                    // This uses the selected form. SelectedIndex is set to 0 whenever forms exist,
                    // so with no forms loaded the lookup is skipped and an empty form is returned.
                    command.Parameters.AddWithValue("@ID", PrintForms[Forms.SelectedIndex].ID);
                    Form = (string)command.ExecuteScalar();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(connection);
                }
            }
            return Form;
        }
        #endregion

        #region Printer Functions

        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (BLGrid.HasRows())
            {
                try
                {
                    DataRow Row = BLGrid.GetCurrentDataRow();
                    string Form = GetFormText();
                    if (!string.IsNullOrEmpty(Form))
                    {
                        // The preview shows the current row as its first label, with no reserved
                        // RFID serial.
                        Form = ParseFields(Form, Row, 1, 0);  // Always View First Found !
                        AlertBox.MessageBoxEx(Form, "Label Output", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }
        private async Task<List<Tuple<int, DataRow, int>>> GetLabelsAsync()
        {
            List<Tuple<int, DataRow, int>> Labels = new List<Tuple<int, DataRow, int>>();

            foreach (DataRow R in T.Rows)
            {
                if ((string)R["SELECTED"] == "Y")
                {
                    int Count = (int)R["COUNT"];

                    if (Count > 0)
                    {
                        bool AddLabel = true; // For EPC, under REFID
                        int SNO = 0;

                        if (IsEPC)
                        {
                            if ((string)R["RFID"] == "Y" && !string.IsNullOrEmpty((string)R["GTIN"]))
                            {
                                // Only goods without their own serial numbers get a reserved
                                // range. Serial-numbered goods take the item ID from the serial
                                // table in ParseFields instead.
                                if ((string)R["ITEM"] == "N")
                                {
                                    // The server is asked to reserve COUNT numbers for this goods
                                    // and batch. The reservation is made before the confirmation
                                    // prompt, so choosing No afterwards still leaves the range
                                    // reserved.
                                    Tuple<bool, int, int> Result = await GetSNORangeAsync(R); // BSNO to ESNO
                                    if (!Result.Item1)
                                    {
                                        throw new DorlenoException("Error reading Serial Numbers !");
                                    }
                                    SNO = Result.Item2;
                                }
                            }
                            else
                            {
                                // In RFID mode, rows not marked RFID or with an empty GTIN are
                                // dropped without a message, so the confirmed count can be lower
                                // than the selected total.
                                AddLabel = false;
                            }
                        }

                        if (AddLabel)
                        {
                            for (int i = 1; i <= Count; i++)
                            {
                                // For RFID output each copy takes the next number from the range
                                // the server reserved, starting at BSNO. Example: BSNO 501 with
                                // COUNT 3 gives 501, 502, 503. Plain labels always pass 0.
                                int G = IsEPC ? SNO++ : 0;  // ++ for EPC during Print
                                Labels.Add(new Tuple<int, DataRow, int>(i, R, G));
                            }
                        }
                    }
                }
            }
            return Labels;
        }

        public async Task<Tuple<bool, int, int>> GetSNORangeAsync(DataRow R) 
        {
            bool Done = false;
            int BSNO = 0;
            int ESNO = 0;
            SqlConnection connection = null;

            try
            {
                string sql = "EXEC ONEX.GETSNORANGE @OPERATOR, @SESSION, @GOODS, @BATCH, @COUNT, @BSNO OUTPUT, @ESNO OUTPUT; ";
                
                connection = await ConnectionString.GetConnectionAsync();
                SqlCommand command = new SqlCommand(sql, connection);
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                command.Parameters.AddWithValue("@SESSION", Settings.Session);
                command.Parameters.AddWithValue("@GOODS", (int)R["GOODS"]);
                command.Parameters.AddWithValue("@BATCH", (string)R["BATCH"] == "Y" ? (int)R["BID"] : 0);
                command.Parameters.AddWithValue("@COUNT", (int)R["COUNT"]);
                command.Parameters.Add("@BSNO", SqlDbType.Int);
                command.Parameters["@BSNO"].Direction = ParameterDirection.Output;
                command.Parameters.Add("@ESNO", SqlDbType.Int);
                command.Parameters["@ESNO"].Direction = ParameterDirection.Output;
                await command.ExecuteNonQueryAsync();
                BSNO = (int)command.Parameters["@BSNO"].Value;
                ESNO = (int)command.Parameters["@ESNO"].Value;
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }
            return new Tuple<bool, int, int>(Done, BSNO, ESNO);
        }

        private async void Print_Labels(object sender, RoutedEventArgs e)
        {
            IsEPC = false;
            await PrintAsync();
        }


        private async void Print_EPC(object sender, RoutedEventArgs e)
        {
            IsEPC = true;
            await PrintAsync();
            IsEPC = false;
        }


        private async Task<bool> PrintAsync()
        {
            bool Done = false;
            string StartTag = "<BODY>";
            string EndTag = "</BODY>";

            try
            {
                StartWait();
                string LabelForm = GetFormText();

                if (!string.IsNullOrEmpty(LabelForm))
                {
                    List<Tuple<int, DataRow, int>> Labels = await GetLabelsAsync();
                    if (Labels.Count > 0)
                    {
                        if (AlertBox.MessageBoxEx("Print " + Labels.Count.ToString() + " label(s) ?", "Print", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            string Header = "";
                            string Body = "";
                            string Footer = "";

                            // Several labels share one print job only for plain labels with more
                            // than one label per row. RFID labels always go out one job per label,
                            // because each one carries its own EPC.
                            if (!IsEPC && Settings.LabelCount > 1)
                            {
                                int StartBody = LabelForm.IndexOf(StartTag);
                                int EndBody = LabelForm.IndexOf(EndTag);

                                // The body must sit between one start tag and an end tag that
                                // follows it. Text before the start tag becomes the header and
                                // text after the end tag becomes the footer, and both are sent
                                // once per row of labels.
                                if (StartBody >= 0 && EndBody > StartBody)
                                {
                                    if (StartBody > 0)
                                    {
                                        Header = LabelForm.Substring(0, StartBody);
                                    }
                                    Body = LabelForm.Substring(StartBody + StartTag.Length, EndBody - StartBody - StartTag.Length);
                                    
                                    if (LabelForm.Length > EndBody + EndTag.Length)
                                    {
                                        Footer = LabelForm.Substring(EndBody + EndTag.Length);
                                    }

                                    string Output = Header;
                                    XOffSet = 0;
                                    int C = 0;

                                    foreach (var L in Labels)  // Item1 is COUNTER, Item2 is ROW, Item3 is EPC
                                    {
                                        // Item1 is the label's 1-based position within its row's
                                        // count, so the serial lookup for the n-th copy of a row
                                        // finds the n-th serial number of that stock transaction
                                        // line.
                                        Output += ParseFields(Body, L.Item2, L.Item1, L.Item3);   // ITEM1 to SNO
                                        C++;
                                        // XOffSet is read through the OFFSET field of the next
                                        // label, so the first label in a row gets 0 and each one
                                        // after it moves by LabelOffset. Example: with an offset
                                        // of 50 and 3 per row, the values are 0, 50, 100.
                                        XOffSet += Settings.LabelOffset;

                                        if (C == Settings.LabelCount)
                                        {
                                            Output += Footer;
                                            await SendToPrinter(Output);
                                            Output = Header;
                                            XOffSet = 0;
                                            C = 0;
                                        }
                                    }

                                    // A last row that is only partly filled is still sent with its
                                    // footer. Example: 7 labels at 3 per row make jobs of 3, 3 and
                                    // 1.
                                    if (C > 0)
                                    {
                                        Output += Footer;
                                        await SendToPrinter(Output);
                                    }
                                    Done = true;
                                }
                                else
                                {
                                    throw new DorlenoException("Could not find\nbody part in the Label Form !");
                                }    
                            }
                            else
                            {
                                // When the form is used as a single label, the body tags are
                                // removed so they never reach the printer as text.
                                LabelForm = LabelForm.Replace(StartTag, "");
                                LabelForm = LabelForm.Replace(EndTag, "");
                                foreach (var L in Labels)  // Item1 is COUNTER, Item2 is ROW
                                {
                                    string Output = ParseFields(LabelForm, L.Item2, L.Item1, L.Item3); 
                                    await SendToPrinter(Output);
                                }
                                Done = true;
                            }
                        }
                    }
                    else
                    {
                        throw new DorlenoException("No labels to print !");
                    }
                }
                else
                {
                    throw new DorlenoException("Label Form is empty !");
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                StopWait();
            }

            if (Done)
            {
                AlertBox.MessageBoxEx("Print completed !", "Print", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
            return Done;
        }

        /// <summary>
        /// The output is written through a file in ASCII, so characters outside that range do not
        /// reach the printer as typed. The file is replaced on every call.
        /// </summary>
        private async Task<bool> SendToPrinter(string Output)
        {
            Printer.CheckDataPath();
            string TestFile = Settings.Global.DataPath + "\\Label.txt";

            if (File.Exists(TestFile))
            {
                File.Delete(TestFile);
            }
            using (BinaryWriter writer = new BinaryWriter(File.Open(TestFile, FileMode.Create), System.Text.Encoding.ASCII))
            {
                char[] Chars = Output.ToCharArray();
                writer.Write(Chars);
                writer.Close();
                RawPrinter.SendFileToPrinter(Printer.BarcodePrinter, TestFile);
            }
            // This short pause spaces out the jobs sent to the printer queue.
            await Task.Delay(100);
            return true;
        }
        #endregion

        #region Serial Numbers

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReturnValue RetParams = new ReturnValue();
                RetParams.Goods = (int)T.Rows[0]["GOODS"];
                RetParams.GoodsName = (string)T.Rows[0]["NAME"];
                Dorleno.Goods.SNOSelection GItems = new Dorleno.Goods.SNOSelection { RetParams = RetParams, Owner = this };
                GItems.ShowDialog();
                if (!RetParams.Cancelled)
                {
                    // Check if already selected
                    foreach (DataRow R in I.Rows)
                    {
                        if ((int)R["ID"] == RetParams.ID)
                        {
                            throw new DorlenoException(R["CODE"] + "\nis already selected !"); 
                        }
                    }
                    DataRow NewRow = I.NewRow();
                    // Hand-added serials all use line 1. This matches only if the single row's
                    // INVTRANS is 1 in the P the caller supplied.
                    NewRow["INVTRANS"] = 1;
                    NewRow["ID"] = RetParams.ID;
                    NewRow["CODE"] = RetParams.Code;
                    I.Rows.Add(NewRow);
                    RedrawList();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        private void ReNumber()
        {
            for (int i = 0; i < I.Rows.Count; i++)
            {
                I.Rows[i]["SNO"] = i + 1;
            }
        }

        private void Add_SNO(object sender, RoutedEventArgs e)
        {
            GName.Text = (string)T.Rows[0]["NAME"];
            GridPanel.IsEnabled = false;
            SerialBorder.Visibility = Visibility.Visible;
        }

        private void SClose_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (I.Rows.Count > 0 && SList.SelectedIndex >= 0)
            {
                // The list and the table are rebuilt in the same order, so the list index points
                // to the same table row.
                I.Rows.Remove(I.Rows[SList.SelectedIndex]);
                RedrawList();
            }
        }

        private void RedrawList()
        {
            // The label count follows the number of chosen serials, and ReNumber keeps SNO in the
            // 1-based sequence that the label counter matches.
            T.Rows[0]["COUNT"] = I.Rows.Count;
            ReNumber();
            SNOs.Clear();
            foreach (DataRow R in I.Rows)
            {
                SNOs.Add((string)R["CODE"]);
            }
            if (I.Rows.Count > 0)
            {
                SList.SelectedIndex = SNOs.Count - 1;
            }
        }
        #endregion
    }
}
