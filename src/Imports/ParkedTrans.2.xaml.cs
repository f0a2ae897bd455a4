/*
 * Lists parked transaction headers from ONEX.ITHEAD in a grid, filtered by their converted flag,
 * and lets the user either preview a header's detail items or select it for conversion.
 * Window_Loaded creates ParkedDoc, builds the grid columns and applies the filter, then sets
 * Started so filter clicks take effect. Select_Click runs ReadDocument, which loads the current
 * header and its ONEX.ITDETAIL rows into the public ParkedDoc and marks the header used inside one
 * serializable transaction, then closes the window with the result left in ParkedDoc. Items_Click
 * reads the same detail rows, adding goods names, and shows them as a fixed-width text report
 * through a print preview.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Imports
{
    public partial class ParkedTrans : Window
    {
        /// <summary>
        /// Filled by ReadDocument; IsValid ends true only when the header was found, its USED
        /// update hit one row, it has at least one detail row, and the user did not decline a
        /// repeat conversion.
        /// </summary>
        public ParkedDocument ParkedDoc;
        /// <summary>
        /// Keeps Filter_Click from calling SetFilter before the grid has been built in
        /// Window_Loaded.
        /// </summary>
        private bool Started;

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
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            // Set even when loading failed.
            Started = true;
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            // The ID column is the key that ReadDocument and Items_Click read from the current
            // row.
            Column = new DGridColumn(DGridColumnType.TextBox, ParkGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ParkGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ParkGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            ParkGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ParkGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            ParkGrid.Columns.Add(Column);

            // Only "Y" shows as checked; "N" or any other value shows unchecked.
            Column = new DGridColumn(DGridColumnType.CheckBox, ParkGrid)
            {
                Header = "C",
                ToolTip = "Converted",
                Footer = "",
                FieldName = "USED",
                GetBool = delegate (string Value)
                {
                    return (Value == "Y") ? true : false;
                },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            ParkGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ParkGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "PART",
                FillGrid = true,
                Function = "ONEX.GETACCOUNT(ACCOUNT)"
            };
            ParkGrid.Columns.Add(Column);

            // Hidden column that supplies the sort order.
            Column = new DGridColumn(DGridColumnType.TextBox, ParkGrid)
            {
                DataType = DGridDataType.String,
                Header = "S",
                Footer = "",
                FieldName = "ITSORT",
                IsSortColumn = true,
                Hidden = true
            };
            ParkGrid.Columns.Add(Column);

            ParkGrid.BrowseData = new SQLBrowse(ParkGrid, ConnectionString.Database, "ONEX.ITHEAD", null, null);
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

        private void ReadDocument()
        {
            // Does nothing without rows, so ParkedDoc keeps its current state.
            if (ParkGrid.HasRows())
            {
                SqlConnection Cnn = null;
                SqlTransaction Tran = null;
                try
                {
                    int ID = 0;
                    FieldValue RValue = ParkGrid.GetCurrentFieldValue("ID");
                    if (RValue.Present)
                    {
                        ID = (int)RValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Cnn = ConnectionString.GetConnection();
                    // Serializable isolation keeps the header and detail rows read here from being
                    // changed by another session until the USED flag is committed.
                    Tran = Cnn.BeginTransaction(IsolationLevel.Serializable);

                    SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.ITHEAD WHERE ID = " + ID.ToString() + ";", Cnn);
                    // SqlClient requires a command on a connection with an open transaction to be
                    // enlisted in it; the same command object is reused for the next two
                    // statements.
                    Cmd.Transaction = Tran;
                    DataSet DSet = new DataSet();
                    SqlDataAdapter Adapter = new SqlDataAdapter(Cmd);
                    Adapter.Fill(DSet, "T");
                    DataTable GotHead = DSet.Tables["T"];
                    // Zero rows means the header no longer exists, for example after another user
                    // removed it.
                    if (GotHead.Rows.Count == 1)
                    {
                        DataRow HRow = GotHead.Rows[0];
                        ParkedDoc.Date = (DateTime)HRow["DATE"];
                        ParkedDoc.Number = (string)HRow["NUMBER"];
                        ParkedDoc.Account = (int)HRow["ACCOUNT"];
                        // The reverse of the grid's test: any value other than "N" counts as
                        // converted.
                        ParkedDoc.IsConverted = ((string)HRow["USED"] == "N") ? false : true;

                        Cmd.CommandText = "SELECT * FROM ONEX.ITDETAIL WHERE ITHEAD = " + ID.ToString() + ";";
                        DSet = new DataSet();
                        Adapter = new SqlDataAdapter(Cmd);
                        Adapter.Fill(DSet, "G");
                        ParkedDoc.Details = DSet.Tables["G"];

                        Cmd.CommandText = "UPDATE ONEX.ITHEAD SET USED = 'Y' WHERE ID = " + ID.ToString() + "; ";
                        // ExecuteNonQuery returns the affected row count; anything but 1 means the
                        // header vanished between the read and the update.
                        if (Cmd.ExecuteNonQuery() == 1)
                        {
                            // A header with no detail rows is still marked used and committed, but
                            // IsValid is not set true.
                            if (ParkedDoc.Details.Rows.Count > 0)
                            {
                                ParkedDoc.IsValid = true;
                            }
                            Tran.Commit();
                            // Cleared so the catch block does not try to roll back a committed
                            // transaction.
                            Tran = null;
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
                catch (Exception Ex)
                {
                    // A failed rollback is reported separately; the original error is still shown
                    // after it.
                    if (Tran is not null)
                    {
                        try
                        {
                            Tran.Rollback();
                            Tran = null;
                        }
                        catch (Exception Ex2)
                        {
                            ExceptionMessage.ShowError(Ex2, "Error : Rollback");
                        }
                    }
                    ParkedDoc.IsValid = false;
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    // Closes the connection on success and failure alike.
                    ConnectionString.CloseConnection(Cnn);
                }

                // IsConverted holds the flag as read before this update, so it is true only for a
                // header converted earlier; answering No invalidates the document, though the flag
                // stays committed as 'Y'.
                if (ParkedDoc.IsValid && ParkedDoc.IsConverted)
                {
                    if (AlertBox.MessageBoxEx("Date : " + ParkedDoc.Date.ToString(Settings.Global.DateFormatString) + "\nNumber : " + ParkedDoc.Number + "\nTried to convert this document before !\n\nTry again ?", "Convert Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        ParkedDoc.IsValid = false;
                    }
                }
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            ReadDocument();
            // The window closes whatever ReadDocument found; the outcome is read from
            // ParkedDoc.IsValid.
            Close();
        }

        public void SetFilter()
        {
            // The old clause is removed first so only one CONV clause is ever applied.
            ParkGrid.RemoveWhere("CONV", true);
            // A null IsChecked, the third state, applies no clause and lists both used and unused
            // headers; checked gives USED = 'Y', unchecked gives USED = 'N'.
            if (Converted.IsChecked.HasValue)
            {
                string SQLString = "USED = '" + ((bool)Converted.IsChecked ? "Y" : "N") + "'";
                ParkGrid.AddWhere("CONV", SQLString);
            }
            ParkGrid.Reset();
            PushFocus();
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        private void Items_Click(object sender, RoutedEventArgs e)
        {
            if (ParkGrid.HasRows())
            {
                bool Done = false;
                DataTable Dt = null;
                SqlConnection Cnn = null;
                try
                {
                    int ID = 0;
                    FieldValue RValue = ParkGrid.GetCurrentFieldValue("ID");
                    if (RValue.Present)
                    {
                        ID = (int)RValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Cnn = ConnectionString.GetConnection();

                    // NAME comes from ONEX.GETGOODSNAME for each goods row; this read runs without
                    // a transaction and does not change USED.
                    SqlCommand Cmd = new SqlCommand("SELECT ONEX.GETGOODSNAME(GOODS) AS NAME, I.* FROM ONEX.ITDETAIL AS I WHERE I.ITHEAD = " + ID.ToString() + ";", Cnn);
                    DataSet DSet = new DataSet();
                    SqlDataAdapter Adapter = new SqlDataAdapter(Cmd);
                    Adapter.Fill(DSet, "T");
                    Dt = DSet.Tables["T"];
                    Done = true;
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Cnn);
                }

                if (Done)
                {
                    // Fixed-width layout: item padded right to 50, then quantity, rate and
                    // discount padded left to 15, each separated by one space, so a line is 98
                    // characters; PadRight does not shorten names over 50, which pushes the other
                    // columns along.
                    StringBuilder Text = new StringBuilder();

                    Text.Append("Item".PadRight(50, ' '));
                    Text.Append(' ');
                    Text.Append("Quantity".PadLeft(15, ' '));
                    Text.Append(' ');
                    Text.Append("Rate".PadLeft(15, ' '));
                    Text.Append(' ');
                    Text.AppendLine("Discount".PadLeft(15, ' '));
                    foreach (DataRow Row in Dt.Rows)
                    {
                        Text.Append(((string)Row["NAME"]).PadRight(50, ' '));
                        Text.Append(' ');
                        Text.Append(((decimal)Row["QUANTITY"]).ToString(Settings.Global.QuantityFormat).PadLeft(15, ' '));
                        Text.Append(' ');
                        Text.Append(((decimal)Row["RATE"]).ToString(Settings.Global.QuantityFormat).PadLeft(15, ' '));
                        Text.Append(' ');
                        Text.AppendLine(((decimal)Row["DISCOUNT"]).ToString(Settings.Global.QuantityFormat).PadLeft(15, ' '));
                    }

                    // Fixed file name, overwritten on each preview.
                    string TextFile = Settings.Global.DataPath + "\\Park.TXT";
                    try
                    {
                        Printer.CheckDataPath();
                        File.WriteAllText(TextFile, Text.ToString());

                        Printing.TextPrintPreview View = new Printing.TextPrintPreview();
                        {
                            View.Title = "Items";
                            View.FileName = TextFile;
                        }
                        View.Owner = this;
                        View.ShowDialog();
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, "Error");
                    }
                }
            }

            // Runs whether or not there were rows or an error occurred.
            PushFocus();
        }
    }
}
