/*
 * Lists parked document headers from ONEX.ITHEAD in a grid, filtered by the three-state Converted
 * checkbox. Items shows the current document's detail lines as a fixed-width text preview. Select
 * loads the current header and its ONEX.ITDETAIL rows into ParkedDoc and marks the header USED =
 * 'Y', all in one serializable transaction. ParkedDoc is public so the code that opened the window
 * can read it after Close. Its IsValid flag tells that code whether a usable document was loaded.
 * Started keeps the checkbox handler from filtering before Window_Loaded has built the grid.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Dorleno.Printing;

namespace Dorleno.Imports
{
    /// <summary>
    /// Interaction logic for ParkedTrans.xaml
    /// </summary>
    public partial class ParkedTrans : Window
    {
        /// <summary>
        /// Created in Window_Loaded and filled only by ReadDocument.
        /// </summary>
        public ParkedDocument ParkedDoc;

        /// <summary>
        /// Set at the end of Window_Loaded, even when loading failed.
        /// </summary>
        private bool Started = false;

        public ParkedTrans()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ParkedDoc = new ParkedDocument();

                StartGrid();
                SetFilter();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            Started = true;
            PushFocus();
        }    

        /// <summary>
        /// The ID column is the primary key that ReadDocument and Items_Click read from the current
        /// row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn c;

            c = new DGridColumn(DGridColumnType.TextBox, ParkGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            c.IsPrimaryKey = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            ParkGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, ParkGrid);
            c.DataType = DGridDataType.DateTime;
            c.Header = "Date";
            c.Footer = "";
            c.FieldName = "DATE";
            c.FormatString = Settings.Global.DateFormatString;
            ParkGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, ParkGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Number";
            c.Footer = "";
            c.FieldName = "NUMBER";
            ParkGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.CheckBox, ParkGrid);
            c.Header = "C";
            c.ToolTip = "Converted";
            c.Footer = "";
            c.FieldName = "USED";
            // USED holds "Y" or "N"; only "Y" shows as checked, so any other value, including an
            // empty one, shows unchecked.
            c.GetBool = delegate(String Value)
            {
                if (Value == "Y")
                    return true;
                else
                    return false;
            };
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            ParkGrid.Columns.Add(c);
            
            c = new DGridColumn(DGridColumnType.TextBox, ParkGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Particulars";
            c.Footer = "";
            c.FieldName = "PART";
            c.FillGrid = true;
            // This column is computed from the header's ACCOUNT through the SQL function rather
            // than read as a stored field.
            c.Function = "ONEX.GETACCOUNT(ACCOUNT)";
            ParkGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, ParkGrid);
            c.DataType = DGridDataType.String;
            c.Header = "S";
            c.Footer = "";
            // Hidden column that supplies the grid's sort order.
            c.FieldName = "ITSORT";
            c.IsSortColumn = true;
            c.Hidden = true;
            ParkGrid.Columns.Add(c);

            ParkGrid.BrowseData = new SQLBrowse(ParkGrid, ConnectionString.Database, "ONEX.ITHEAD");
            ParkGrid.Start();
        }

        private void PushFocus()
        {
            ParkGrid.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Does nothing when the grid is empty; otherwise ParkedDoc is left with IsValid true only
        /// for a document that has detail rows and was claimed successfully.
        /// </summary>
        private void ReadDocument()
        {
            if (ParkGrid.HasRows())
            {
                SqlConnection SQLCon = null;
                SqlTransaction SQLTrans = null;
                try
                {
                    int ID = 0;

                    FieldValue F = ParkGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        ID = (int)F.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    SQLCon = ConnectionString.GetConnection();
                    // Serializable keeps the header row and its details fixed from the first read
                    // until commit, so the USED update matches what was read.
                    SQLTrans = SQLCon.BeginTransaction(IsolationLevel.Serializable);

                    SqlCommand SQLCmd = new SqlCommand("SELECT * FROM ONEX.ITHEAD WHERE ID = @ID;", SQLCon);
                    SQLCmd.Parameters.AddWithValue("@ID", ID);
                    SQLCmd.Transaction = SQLTrans;

                    DataSet DS = new DataSet();

                    SqlDataAdapter DA = new SqlDataAdapter(SQLCmd);
                    DA.Fill(DS, "T");

                    DataTable DT = DS.Tables["T"];

                    // Any row count other than one means the document no longer exists as listed.
                    if (DT.Rows.Count == 1)
                    {
                        DataRow DR = DT.Rows[0];

                        ParkedDoc.Date = (DateTime)DR["DATE"];
                        ParkedDoc.Number = (String)DR["NUMBER"];
                        ParkedDoc.Account = (int)DR["ACCOUNT"];
                        // Any value other than "N" counts as converted, e.g. "Y" gives true; this
                        // is the state before this call marks it.
                        ParkedDoc.IsConverted = (((String)DR["USED"]) == "N") ? false : true;

                        // The same command, with its @ID parameter and transaction, is reused for
                        // the detail query and then the update.
                        SQLCmd.CommandText = "SELECT * FROM ONEX.ITDETAIL WHERE ITHEAD = @ID;";

                        DS = new DataSet();

                        DA = new SqlDataAdapter(SQLCmd);
                        DA.Fill(DS, "G");

                        ParkedDoc.Details = DS.Tables["G"];

                        // The header is marked used even when it was already converted; the update
                        // must touch exactly one row, or the transaction is rolled back.
                        SQLCmd.CommandText = "UPDATE ONEX.ITHEAD SET USED = 'Y' " +
                            "WHERE ID = @ID; ";

                        if (SQLCmd.ExecuteNonQuery() == 1)
                        {
                            // A header with no detail rows is still marked used and committed, but
                            // ParkedDoc does not become valid.
                            if (ParkedDoc.Details.Rows.Count > 0)
                            {
                                ParkedDoc.IsValid = true;
                            }

                            SQLTrans.Commit();
                            // Clearing SQLTrans tells the catch block there is nothing left to
                            // roll back.
                            SQLTrans = null;
                        }
                        else
                        {
                            throw new DorlenoException("Selected Document is not available now !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Selected Document is not available now !");
                    }
                }
                catch (Exception ex)
                {
                    // A rollback error is shown on its own, and then the original error is shown
                    // as well.
                    if (SQLTrans != null)
                    {
                        try
                        {
                            SQLTrans.Rollback();
                            SQLTrans = null;
                        }
                        catch (Exception EX)
                        {
                            ExceptionMessage.ShowError(EX, "Error : Rollback");
                        }
                    }

                    ParkedDoc.IsValid = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(SQLCon);
                }

                // A document that was already converted before this read needs a second
                // confirmation; No clears IsValid, so the caller gets no document.
                if (ParkedDoc.IsValid && ParkedDoc.IsConverted)
                {
                    MessageBoxResult MsgResult = AlertBox.MessageBoxEx("Date : " + ParkedDoc.Date.ToString(Settings.Global.DateFormatString) + "\n" +
                        "Number : " + ParkedDoc.Number + "\n" +
                        "Tried to convert this document before !\n\n" +
                        "Try again ?", "Convert Document", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (MsgResult == MessageBoxResult.No)
                        ParkedDoc.IsValid = false;
                }
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // The window closes whether or not a document was loaded, so the caller must check
            // ParkedDoc.IsValid.
            ReadDocument();

            Close();
        }

        public void SetFilter()
        {
            // The old CONV condition is dropped first so conditions never pile up. Indeterminate
            // (null) adds none and shows every document; checked gives USED = 'Y'; unchecked gives
            // USED = 'N'.
            ParkGrid.RemoveWhere("CONV", true);

            if (Converted.IsChecked.HasValue)
            {
                String Filter = "USED = '" + (Converted.IsChecked.GetValueOrDefault() == true ? "Y" : "N") + "'";
                ParkGrid.AddWhere("CONV", Filter);
            }

            // The grid is reset after the where clause changes so the new condition is used.
            ParkGrid.Reset();
            PushFocus();
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            // The XAML sets IsChecked, so a click can arrive before the grid exists; Window_Loaded
            // applies the first filter itself.
            if (Started)
                SetFilter();
        }

        /// <summary>
        /// Reads the current document's detail lines, writes them as a fixed-width table to
        /// Park.TXT in the data path, and previews that file.
        /// </summary>
        private void Items_Click(object sender, RoutedEventArgs e)
        {
            if (ParkGrid.HasRows())
            {
                bool Start = false;
                DataTable DT = null;

                SqlConnection SQLCon = null;

                try
                {
                    int ID = 0;

                    FieldValue F = ParkGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        ID = (int)F.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    SQLCon = ConnectionString.GetConnection();

                    // NAME comes from ONEX.GETGOODSNAME applied to each line's GOODS column; all
                    // ITDETAIL columns follow it.
                    SqlCommand SQLCmd = new SqlCommand("SELECT ONEX.GETGOODSNAME(GOODS) AS NAME, I.* " +
                        "FROM ONEX.ITDETAIL AS I " +
                        "WHERE I.ITHEAD = @ID;", SQLCon);
                    SQLCmd.Parameters.AddWithValue("@ID", ID);

                    DataSet DS = new DataSet();

                    SqlDataAdapter DA = new SqlDataAdapter(SQLCmd);
                    DA.Fill(DS, "T");

                    DT = DS.Tables["T"];

                    Start = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(SQLCon);
                }

                // Start is true only when the query succeeded; otherwise the error has already
                // been shown and no preview opens.
                if (Start)
                {
                    System.Text.StringBuilder SB = new System.Text.StringBuilder();
                    // The name is padded to 50 and each number right-aligned to 15, with single
                    // spaces between; e.g. "Rice" becomes "Rice" plus 46 spaces. Longer names are
                    // not cut and push the later columns right.
                    SB.Append("Item".PadRight(50, ' '));
                    SB.Append(' ');
                    SB.Append("Quantity".PadLeft(15, ' '));
                    SB.Append(' ');
                    SB.Append("Rate".PadLeft(15, ' '));
                    SB.Append(' ');
                    SB.AppendLine("Discount".PadLeft(15, ' '));

                    foreach (DataRow DR in DT.Rows)
                    {
                        SB.Append(((String)DR["NAME"]).PadRight(50, ' '));
                        SB.Append(' ');
                        // Quantity, rate and discount are all formatted with QuantityFormat.
                        SB.Append(((decimal)DR["QUANTITY"]).ToString(Settings.Global.QuantityFormat).PadLeft(15, ' '));
                        SB.Append(' ');
                        SB.Append(((decimal)DR["RATE"]).ToString(Settings.Global.QuantityFormat).PadLeft(15, ' '));
                        SB.Append(' ');
                        SB.AppendLine(((decimal)DR["DISCOUNT"]).ToString(Settings.Global.QuantityFormat).PadLeft(15, ' '));
                    }

                    // A fixed file name, overwritten by every preview.
                    String File = Settings.Global.DataPath + "\\Park.TXT";

                    try
                    {
                        Printer.CheckDataPath();

                        System.IO.File.WriteAllText(File, SB.ToString());

                        TextPrintPreview TPP = new TextPrintPreview();
                        TPP.Title = "Items";
                        TPP.FileName = File;
                        TPP.Owner = this;
                        TPP.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, "Error");
                    }
                }
            }

            // Focus returns to the grid whether or not a preview was shown.
            PushFocus();
        }                             
    }
}
