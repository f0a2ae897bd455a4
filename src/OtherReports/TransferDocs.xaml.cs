/*
 * A window that lists transfer documents between locations over a date range and shows the goods
 * on a chosen document. Each document has a source side (TRANS rows with DOCUMENT 11) and, where
 * one exists, the destination side (DOCUMENT 10 rows linked by SDID). SourceLocation and
 * DestinationLocation act as optional filters: they are set through a selection dialog or a
 * context menu, and 0 means all locations. Refresh runs GetDocumentsAsync, which refills DocList,
 * the list the grid browses, and then resets the grid. View runs GetGoodsAsync on the current row,
 * which merges the item lines of both sides by goods and batch and passes the result to a view
 * dialog. Every database call runs between StartWait and StopWait, which disable and then
 * re-enable the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for TransferDocs.xaml
    /// </summary>
    public partial class TransferDocs : Window
    {
        /// <summary>
        /// Location ID used as a query filter. 0 is both the default and the value set by "Select
        /// All Locations", and it leaves the location condition out of the SQL.
        /// </summary>
        int SourceLocation;
        int DestinationLocation;

        /// <summary>
        /// The grid keeps the reference passed to BrowseList in StartGrid, so this list is cleared
        /// and refilled in place rather than reassigned.
        /// </summary>
        List<object> DocList;
        public TransferDocs()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must exist before StartGrid runs, because StartGrid hands this instance to
                // BrowseList.
                DocList = new List<object>();

                AddSourceContextMenu();
                AddDestinationContextMenu();

                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs whether or not the setup above failed.
            PushFocus();
        }
        private void SChange_Location(object sender, MouseButtonEventArgs e)
        {
            GetSLocation();
        }
        private void DChange_Location(object sender, MouseButtonEventArgs e)
        {
            GetDLocation();
        }
        /// <summary>
        /// The dialog receives the current ID through the shared ReturnValue and writes its choice
        /// back into the same object. The filter changes only when the dialog was not cancelled, so
        /// cancelling keeps the previous location.
        /// </summary>
        private void GetSLocation()
        {
            ReturnValue RV = new ReturnValue();
            Dorleno.Locations.LocationSelection LS = new Dorleno.Locations.LocationSelection();

            RV.ID = SourceLocation;
            LS.RetParams = RV;
            LS.Owner = this;
            LS.ShowDialog();

            if (RV.Cancelled == false)
            {
                SetSLocation(RV);
            }
        }
        /// <summary>
        /// Same as GetSLocation, but for the destination filter.
        /// </summary>
        private void GetDLocation()
        {
            ReturnValue RV = new ReturnValue();
            Dorleno.Locations.LocationSelection LS = new Dorleno.Locations.LocationSelection();

            RV.ID = DestinationLocation;
            LS.RetParams = RV;
            LS.Owner = this;
            LS.ShowDialog();

            if (RV.Cancelled == false)
            {
                SetDLocation(RV);
            }
        }
        /// <summary>
        /// Stores the ID that GetDocumentsAsync reads when it builds its query, and shows the name
        /// beside it.
        /// </summary>
        public void SetSLocation(ReturnValue R)
        {
            SourceLocation = R.ID;
            SLocation.Text = R.Name;
        }
        public void SetDLocation(ReturnValue R)
        {
            DestinationLocation = R.ID;
            DLocation.Text = R.Name;
        }

        /// <summary>
        /// The two menu items share one handler, SMenu_Click, which tells them apart by Tag.
        /// </summary>
        private void AddSourceContextMenu()
        {
            FontFamilyConverter FC = new FontFamilyConverter();
            ContextMenu CM = new ContextMenu();
            MenuItem MI;

            MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += new RoutedEventHandler(SMenu_Click);
            CM.Items.Add(MI);

            MI = new MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "All";
            MI.Click += new RoutedEventHandler(SMenu_Click);
            CM.Items.Add(MI);

            SChange.ContextMenu = CM;
            SChange.ToolTip = "Select Source Location.\nTo display a menu of options right click here.";
        }
        private void AddDestinationContextMenu()
        {
            FontFamilyConverter FC = new FontFamilyConverter();
            ContextMenu CM = new ContextMenu();
            MenuItem MI;

            MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += new RoutedEventHandler(DMenu_Click);
            CM.Items.Add(MI);

            MI = new MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "All";
            MI.Click += new RoutedEventHandler(DMenu_Click);
            CM.Items.Add(MI);

            DChange.ContextMenu = CM;
            DChange.ToolTip = "Select Destination Location.\nTo display a menu of options right click here.";
        }
        /// <summary>
        /// Tag "Select" opens the dialog. Any other tag (here "All") sets ID 0 with the name "All",
        /// which drops the source condition from both subqueries.
        /// </summary>
        private void SMenu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetSLocation();
            }
            else
            {
                ReturnValue RV = new ReturnValue();

                RV.ID = 0;
                RV.Name = "All";
                SetSLocation(RV);
            }
        }
        private void DMenu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetDLocation();
            }
            else
            {
                ReturnValue RV = new ReturnValue();

                RV.ID = 0;
                RV.Name = "All";
                SetDLocation(RV);
            }
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            TDocGrid.Focus();
        }
        /// <summary>
        /// Disabling the whole window blocks further clicks while a query is running. StopWait
        /// undoes each step.
        /// </summary>
        private void StartWait()
        {
            Wait.StartWait();
            IsEnabled = false;
            Message.Visibility = Visibility.Visible;
        }
        private void StopWait()
        {
            IsEnabled = true;
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Must run once, before any data is loaded. Each column's FieldName must match a property
        /// of the objects in DocList. The first five columns show the source side and the last four
        /// the destination side. The icon column between them has FillGrid set.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn DC;

            DC = new DGridColumn(DGridColumnType.TextBox, TDocGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Date";
            DC.Footer = "";
            DC.FieldName = "SDate";
            TDocGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, TDocGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Number";
            DC.Footer = "";
            DC.FieldName = "SNumber";
            TDocGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, TDocGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Location";
            DC.Footer = "";
            DC.FieldName = "SLocation";
            TDocGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, TDocGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "User";
            DC.Footer = "";
            DC.FieldName = "SOperator";
            TDocGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, TDocGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Destination";
            DC.Footer = "";
            DC.FieldName = "Destination";
            TDocGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.IconBox, TDocGrid);
            DC.Header = "";
            DC.FieldName = "Goes";
            DC.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            DC.FillGrid = true;
            TDocGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, TDocGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Date";
            DC.Footer = "";
            DC.FieldName = "DDate";
            TDocGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, TDocGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Number";
            DC.Footer = "";
            DC.FieldName = "DNumber";
            TDocGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, TDocGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Location";
            DC.Footer = "";
            DC.FieldName = "DLocation";
            TDocGrid.Columns.Add(DC);

            DC = new DGridColumn(DGridColumnType.TextBox, TDocGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "User";
            DC.Footer = "";
            DC.FieldName = "DOperator";
            TDocGrid.Columns.Add(DC);

            TDocGrid.BrowseData = new BrowseList(TDocGrid, DocList);
            TDocGrid.Start();
        }

        /// <summary>
        /// The task is not awaited. GetDocumentsAsync reports its own errors.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            GetDocumentsAsync();
        }
        /// <summary>
        /// Builds a filtered query, checks the period and locations, and maps each result row to a
        /// StockTransferDocument in DocList. It returns false after showing any error.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GetDocumentsAsync()
        {
            bool Result = false;
            SqlConnection Connection = null;

            try
            {
                StartWait();

                // Cleared before the query runs, so after a failure the grid shows only the rows
                // added before the error.
                DocList.Clear();

                string Sql;

                Sql = "SELECT O.ID AS SID, O.DATE AS SDATE, O.NUMBER AS SNUMBER, " +
                      "ONEX.GETLOCATION(O.LOCATION) AS SLOCATION, " +                
                      "ONEX.GETLOCATION(O.DLOC) AS DESTINATION, " +
                      "ONEX.GETUSERNAME(O.OPER) AS SOPERATOR, " +
                      "I.ID AS DID, I.DATE AS DDATE, I.NUMBER AS DNUMBER, " +
                      "ONEX.GETLOCATION(I.LOCATION) AS DLOCATION, " +
                      "ONEX.GETUSERNAME(I.OPER) AS DOPERATOR " +
                      "FROM (SELECT * FROM ONEX.TRANS " +
                      "WHERE TYPE = 'R' AND DOCUMENT = 11 " + (SourceLocation > 0 ? "AND LOCATION = @SLOC " : "") +
                      "AND DATE >= @FROM AND DATE <= @TO AND TLOC = 'Y'" + (DestinationLocation > 0 ? " AND DLOC = @DLOC" : "") + ") AS O " +
                      "LEFT OUTER JOIN (SELECT * FROM ONEX.TRANS " +
                      "WHERE TYPE = 'R' AND DOCUMENT = 10 AND TLOC = 'Y' AND SDID > 0" + (SourceLocation > 0 ? " AND DLOC = @SLOC" : "")+ (DestinationLocation > 0 ? " AND LOCATION = @DLOC" : "") + ") AS I " +
                      "ON O.ID = I.SDID;";

                // The connection opens before validation. The exceptions thrown below go to the
                // catch, and the finally still closes the connection.
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);

                DateTime D1;
                DateTime D2;

                D1 = From.Date.Value.GetJustDate();
                D2 = To.Date.Value.GetJustDate();

                if (D1 > D2)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                // Rejected only when both locations are specific and equal. "All" on both sides (0
                // and 0) is allowed.
                if (SourceLocation > 0 && DestinationLocation > 0 && SourceLocation == DestinationLocation)
                {
                    throw new DorlenoException("Source and Destination Locations are the same !");
                }

                Command.Parameters.AddWithValue("@FROM", D1);
                Command.Parameters.AddWithValue("@TO", D2);
                // Both location parameters are always added. When their clause was left out of the
                // SQL, the parameter is simply unused.
                Command.Parameters.AddWithValue("@SLOC", SourceLocation);
                Command.Parameters.AddWithValue("@DLOC", DestinationLocation);

                Command.CommandText = Sql;

                DataTable DT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in DT.Rows)
                {
                    StockTransferDocument STD = new StockTransferDocument();

                    // Source columns are cast directly. A null in any of them throws
                    // InvalidCastException, which the catch below reports.
                    STD.SId = (int)R["SID"];
                    STD.SDate = ((DateTime)R["SDATE"]).ToString(Settings.Global.DateFormatString);
                    STD.SNumber = (string)R["SNUMBER"];
                    STD.SLocation = (string)R["SLOCATION"];
                    STD.SOperator = (string)R["SOPERATOR"];
                    STD.Destination = (string)R["DESTINATION"];

                    // Destination columns can be DBNull because of the LEFT JOIN, so they become 0
                    // or "". A DId of 0 tells GetGoodsAsync to skip the destination query.
                    STD.DId = R["DID"] != DBNull.Value ? (int)R["DID"] : 0;
                    if (R["DDATE"] != DBNull.Value)
                    {
                        STD.DDate = ((DateTime)R["DDATE"]).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        STD.DDate = "";
                    }
                    STD.DNumber = R["DNUMBER"] != DBNull.Value ? (string)R["DNUMBER"] : "";
                    STD.DLocation = R["DLOCATION"] != DBNull.Value ? (string)R["DLOCATION"] : "";
                    STD.DOperator = R["DOPERATOR"] != DBNull.Value ? (string)R["DOPERATOR"] : "";

                    DocList.Add(STD);
                }

                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                // Always closes the connection, re-enables the window and resets the grid so it
                // shows the current contents of DocList.
                ConnectionString.CloseConnection(Connection);

                StopWait();
                TDocGrid.Reset();
                PushFocus();
            }

            return Result;
        }

        /// <summary>
        /// Runs only when the grid has a current row to read. The task is not awaited, and errors
        /// are handled inside it.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (TDocGrid.HasRows() == true)
            {
                StockTransferDocument STD = (StockTransferDocument)TDocGrid.GetCurrentDataObject();
                GetGoodsAsync(STD);
            }
            PushFocus();
        }
        /// <summary>
        /// Builds AGoods with one row per goods/batch pair, holding the total SENT from the source
        /// document and the total RECEIVED from the destination document. The table is shown in
        /// ViewStockTransfer only when both queries and the merge succeed.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GetGoodsAsync(StockTransferDocument STD)
        {
            bool Result = false;
            DataTable AGoods = new DataTable();
            DataColumn DC;

            DC = new DataColumn("GOODS", typeof(int));
            AGoods.Columns.Add(DC);

            DC = new DataColumn("BATCH", typeof(int));
            AGoods.Columns.Add(DC);

            DC = new DataColumn("GNAME", typeof(string));
            AGoods.Columns.Add(DC);

            DC = new DataColumn("BNAME", typeof(string));
            AGoods.Columns.Add(DC);

            DC = new DataColumn("UNIT", typeof(string));
            AGoods.Columns.Add(DC);

            DC = new DataColumn("SENT", typeof(decimal));
            AGoods.Columns.Add(DC);

            DC = new DataColumn("RECEIVED", typeof(decimal));
            AGoods.Columns.Add(DC);

            SqlConnection Connection = null;

            try
            {
                StartWait();

                string Sql;

                // QUANTITY is divided by CONVERSION unless CONVERSION is 0. For example, 24 with a
                // conversion of 12 gives 2, and 24 with a conversion of 0 stays 24. Lines come
                // back in SNO order, which sets the order in which new AGoods rows are created.
                Sql = "SELECT I.GOODS, I.BATCH, G.NAME AS GNAME, B.NAME AS BNAME, U.UNIT, " +
                      "IIF(I.CONVERSION = 0, IV.QUANTITY, IV.QUANTITY / I.CONVERSION) AS QUANTITY " +
                      "FROM ONEX.INVTRANS AS IV " +
                      "INNER JOIN ONEX.INVENTORY AS I ON IV.INVENTORY = I.ID " +
                      "INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID " +
                      "INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID " +
                      "INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                      "WHERE IV.TRANS = @TRANS " +
                      "ORDER BY IV.SNO;";

                Connection = await ConnectionString.GetConnectionAsync();

                DataTable DT = null;
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.Parameters.AddWithValue("@TRANS", STD.SId);

                // The same command is reused for the destination document by changing only the
                // @TRANS value. It runs only when a linked destination document exists.
                DataTable ST = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                if (STD.DId > 0)
                {
                    Command.Parameters["@TRANS"].Value = STD.DId;
                    DT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                }

                // A linear search finds the existing AGoods row for this goods/batch pair, so
                // repeated lines add up. For example, two lines for goods 5 batch 2 with
                // quantities 3 and 4 give SENT 7.
                foreach (DataRow SR in ST.Rows)
                {
                    int Goods = (int)SR["GOODS"];
                    int Batch = (int)SR["BATCH"];

                    DataRow R = null;
                    foreach (DataRow RR in AGoods.Rows)
                    {
                        if ((int)RR["GOODS"] == Goods && (int)RR["BATCH"] == Batch)
                        {
                            R = RR;
                            break;
                        }
                    }

                    if (R == null)
                    {
                        R = AGoods.NewRow();

                        R["GOODS"] = Goods;
                        R["GNAME"] = SR["GNAME"];
                        R["BATCH"] = Batch;
                        R["BNAME"] = SR["BNAME"];
                        R["UNIT"] = SR["UNIT"];
                        R["SENT"] = 0m;
                        R["RECEIVED"] = 0m;

                        AGoods.Rows.Add(R);
                    }

                    // QUANTITY must arrive as decimal. Any other type, or a null, makes the cast
                    // throw, and the catch reports it.
                    R["SENT"] = (decimal)R["SENT"] + (decimal)SR["QUANTITY"];
                }

                if(DT != null)
                {
                    foreach (DataRow DR in DT.Rows)
                    {
                        int Goods = (int)DR["GOODS"];
                        int Batch = (int)DR["BATCH"];

                        DataRow R = null;
                        foreach (DataRow RR in AGoods.Rows)
                        {
                            if ((int)RR["GOODS"] == Goods && (int)RR["BATCH"] == Batch)
                            {
                                R = RR;
                                break;
                            }
                        }

                        // An item that appears only on the destination side gets a new row, which
                        // keeps SENT at 0 so the difference stays visible.
                        if (R == null)
                        {
                            R = AGoods.NewRow();

                            R["GOODS"] = Goods;
                            R["GNAME"] = DR["GNAME"];
                            R["BATCH"] = Batch;
                            R["BNAME"] = DR["BNAME"];
                            R["UNIT"] = DR["UNIT"];
                            R["SENT"] = 0m;
                            R["RECEIVED"] = 0m;

                            AGoods.Rows.Add(R);
                        }

                        R["RECEIVED"] = (decimal)R["RECEIVED"] + (decimal)DR["QUANTITY"];
                    }
                }

                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                // Runs before the dialog opens, so the connection is closed and the window
                // re-enabled while the dialog is shown.
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }

            // The dialog opens only after both queries and the merge succeeded. Errors from the
            // dialog itself are reported separately and also make the method return false.
            if (Result == true)
            {
                try
                {
                    ViewStockTransfer VST = new ViewStockTransfer();

                    VST.Result = AGoods;
                    VST.STD = STD;

                    VST.Owner = this;

                    VST.ShowDialog();
                }
                catch (Exception ex)
                {
                    Result = false;
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }

            PushFocus();

            return Result;
        }
    }
}
