/*
 * Prints barcode labels for one goods item from a WPF window. On load it reads the label forms,
 * the item's batches and the item's descriptive fields from SQL Server, using Params.Goods and
 * Params.Batch. The Started flag holds back the selection and date handlers while batch data is
 * being copied into the controls. Print and View both load the selected form's template with
 * GetFormText, then ParseFields replaces placeholder tokens in FormText with current control
 * values. Printing writes each result as ASCII to one file and sends that file raw to the barcode
 * printer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Printing
{
    public partial class PrintLabel
    {
        /// <summary>
        /// Supplies Goods, Batch and Copies; it must be set before the window loads, since
        /// Window_Loaded and the Get methods read it.
        /// </summary>
        public IOParams Params;
        public ObservableCollection<PrintForm> PrintForms;

        public PrintLabel()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            try
            {
                // One dialog is shared by Print_Click and Options_MouseDown to choose the barcode
                // printer.
                printDialog = new PrintDialog();
                PrintForms = new ObservableCollection<PrintForm>();
                Forms.ItemsSource = PrintForms;

                // BatchList must exist before GetBatches, which clears and refills it.
                BatchList = new ObservableCollection<BatchItem>();
                Batches.ItemsSource = BatchList;

                // Order matters: GetForms selects a form and sets the button states, GetBatches
                // picks a batch and copies its dates and rates, and GetFields then fills the goods
                // fields and ExpDays.
                GetForms();
                GetBatches();
                GetFields();

                // Gives the right panel the left panel's rendered height.
                RightPanel.Height = LeftPanel.ActualHeight;
                Copies.OriginalAmount = (decimal)Params.Copies;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        public void StopWait()
        {
            Wait.Visibility = Visibility.Collapsed;
            Wait.StopWait();
        }

        public void GetFields()
        {
            // Declared outside the try so the finally block can close it.
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                // The inner join to GOODSINFO drops goods that have no info row, so no fields
                // change for them. The left join to GOODSCOMPANY leaves COMPANY and SHORTNAME as
                // DBNull when the goods has no company.
                SqlCommand cmd = new SqlCommand("SELECT G.NAME AS GOODSNAME, G.CODE, G.OUNIT, G.EXPDAYS, C.NAME AS COMPANY, C.SHORTNAME, I.DESCRIPTION AS DESCRIPTION, I.LONGTEXT AS ITEMDESCRIPTION, ONEX.GETHSN(G.HSN) AS HSN FROM ONEX.GOODS AS G INNER JOIN ONEX.GOODSINFO AS I ON G.ID = I.GOODS LEFT OUTER JOIN ONEX.GOODSCOMPANY AS C ON G.GOODSCOMPANY = C.ID WHERE G.ID = @GOODS;", conn);
                cmd.Parameters.AddWithValue("@GOODS", Params.Goods);

                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "T");

                DataTable dt = ds.Tables["T"];
                // Only the first row is used, and an empty result leaves every field as it was.
                if(dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];

                    // A non-empty info DESCRIPTION is shown in place of the goods name.
                    if(!string.IsNullOrEmpty((string)dr["DESCRIPTION"]))
                        Goods.Text = (string)dr["DESCRIPTION"];
                    else
                        Goods.Text = (string)dr["GOODSNAME"];

                    Code.Text = (string)dr["CODE"];

                    HSN.Text = (string)dr["HSN"];

                    Packing.Text = (string)dr["OUNIT"];

                    // COMPANY is tested for DBNull because of the left join. A non-empty short
                    // name wins over the full name.
                    if(dr["COMPANY"] != DBNull.Value)
                    {
                        if(!string.IsNullOrEmpty((string)dr["SHORTNAME"]))
                            Man.Text = (string)dr["SHORTNAME"];
                        else
                            Man.Text = (string)dr["COMPANY"];
                    }

                    // An empty long text leaves the Description box unchanged.
                    if(!string.IsNullOrEmpty((string)dr["ITEMDESCRIPTION"]))
                        Description.Text = (string)dr["ITEMDESCRIPTION"];

                    // ManDate_Changed uses ExpDays to derive the expiry date, and a value of zero
                    // or less turns that off.
                    ExpDays = (int)dr["EXPDAYS"];
                }
            }
            catch(Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
        }

        public void GetForms()
        {
            // Cleared first so the reload after BarForms closes does not duplicate entries.
            PrintForms.Clear();
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                // Only forms whose REPORT column is 'R' are offered.
                SqlCommand cmd = new SqlCommand("SELECT ID, NAME FROM ONEX.PRINTFORM WHERE REPORT = 'R';", conn);

                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "T");

                foreach(DataRow dr in ds.Tables["T"].Rows)
                    PrintForms.Add(new PrintForm()
                    {
                        ID = (int)dr["ID"],
                        Name = (string)dr["NAME"]
                    });
            }
            catch(Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
            Forms.SelectedIndex = 0;
            // With no forms loaded, Print and View stay disabled, so GetFormText is not reached
            // with an empty list.
            PrintButton.IsEnabled = PrintForms.Count > 0;
            ViewButton.IsEnabled = PrintForms.Count > 0;
        }

        public ObservableCollection<BatchItem> BatchList { get; set; }
        public void GetBatches()
        {
            // Batch_Selected is held back while the list is cleared and refilled.
            Started = false;
            BatchList.Clear();
            // Defaults to the first row, which has the latest expiry because of ORDER BY EXPDATE
            // DESC.
            int index = 0;
            // A goods id of zero or less skips the query and leaves the list empty.
            if(Params.Goods > 0)
            {
                SqlConnection conn = null;
                try
                {
                    conn = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.BATCH WHERE GOODS = @GOODS ORDER BY EXPDATE DESC;", conn);
                    cmd.Parameters.AddWithValue("@GOODS", Params.Goods);
                    DataSet ds = new DataSet();
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(ds, "T");
                    foreach(DataRow dr in ds.Tables["T"].Rows)
                    {
                        BatchList.Add(new BatchItem()
                        {
                            ID = (int)dr["ID"],
                            Name = (string)dr["NAME"],
                            Code = (string)dr["CODE"],
                            Expiry = dr["EXPDATE"] == DBNull.Value ? null : (DateTime?)dr["EXPDATE"],
                            Manufacture = dr["MANDATE"] == DBNull.Value ? null : (DateTime?)dr["MANDATE"],
                            SRATEA = (decimal)dr["SRATEA"],
                            MRP = (decimal)dr["MRP"]
                        });
                        // Selects the batch asked for in Params; for example, if it is the third
                        // row read, index becomes 2.
                        if(Params.Batch > 0)
                            if(Params.Batch == (int)dr["ID"])
                                index = BatchList.Count - 1;
                    }
                }
                catch(Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }
            }
            Batches.SelectedIndex = index;
            Started = true;
            // Called directly because selection changes were ignored while Started was false.
            GetBatchFields();
        }

        public void GetBatchFields()
        {
            // With no batches, the date and rate controls keep their current values.
            if(BatchList.Count > 0)
            {
                // Stops ManDate_Changed from overwriting the batch's own expiry with manufacture
                // date plus ExpDays.
                Started = false;
                BatchItem BI = BatchList[Batches.SelectedIndex];

                // Each date is cleared first so a batch without that date does not keep the
                // previous batch's value.
                ExpDate.ClearDate();
                if(BI.Expiry != null)
                    ExpDate.Date = BI.Expiry;

                ManDate.ClearDate();
                if(BI.Manufacture != null)
                    ManDate.Date = BI.Manufacture;

                Sale.OriginalAmount = BI.SRATEA;
                MRP.OriginalAmount = BI.MRP;
                Started = true;
            }
        }

        private void Batch_Selected(Object sender, SelectionChangedEventArgs e)
        {
            if(Started)
                GetBatchFields();
        }

        /// <summary>
        /// Entry i fills &lt;SERIALNUMBER&gt; on the i-th label printed.
        /// </summary>
        public List<string> SerialNumbers { get; set; }
        /// <summary>
        /// Set when the template contains &lt;COPIES&gt;; the count then goes into the label text
        /// and only one job is sent.
        /// </summary>
        public bool IsCopyField;
        /// <summary>
        /// Gates Batch_Selected and ManDate_Changed while controls are filled in code.
        /// </summary>
        public bool Started;

        /// <summary>
        /// An Index of -1, as used by the preview, leaves &lt;SERIALNUMBER&gt; untouched.
        /// </summary>
        private void ParseFields(int Index = -1)
        {
            string format = "";
            // MonthYear gives "MM-yyyy", YearMonth gives "yyyy-MM", and any other setting uses the
            // country format.
            switch(Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    format = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    format = "yyyy-MM";
                    break;
                default:
                    format = Settings.Country.DateFormat;
                    break;
            }

            string goods = Goods.Text.Trim();
            // The name is cut to Settings.BarcodeLabel characters; with a limit of 20, a
            // 30-character name keeps its first 20.
            goods = goods.Length > Settings.BarcodeLabel ? goods.Substring(0, Settings.BarcodeLabel) : goods;

            FormText = FormText.Replace("<NAME>", goods);
            FormText = FormText.Replace("<CODE>", Code.Text.Trim());
            FormText = FormText.Replace("<HSN>", HSN.Text.Trim());
            BatchItem batch = Batches.SelectedIndex >= 0 && Batches.SelectedIndex < BatchList.Count ? BatchList[Batches.SelectedIndex] : null;
            string batchName = batch == null ? "" : batch.Name.Trim();
            // A batch named GlobalStrings.DefaultBatch prints as empty, and its code is also left
            // out of <FULLCODE>.
            FormText = FormText.Replace("<BATCH>", batchName == GlobalStrings.DefaultBatch ? "" : batchName);
            FormText = FormText.Replace("<MANUFACTURER>", Man.Text.Trim());
            FormText = FormText.Replace("<PACKING>", Packing.Text.Trim());
            FormText = FormText.Replace("<PACKINGDATE>", PackDate.Date.HasValue ? PackDate.Date.Value.ToString(format) : "");
            FormText = FormText.Replace("<EXPIRYDATE>", ExpDate.Date.HasValue ? ExpDate.Date.Value.ToString(format) : "");
            FormText = FormText.Replace("<MANUFACTUREDATE>", ManDate.Date.HasValue ? ManDate.Date.Value.ToString(format) : "");
            // A price of zero or less leaves the token empty.
            FormText = FormText.Replace("<PRICE>", Sale.Amount > 0 ? Sale.Amount.ToString(Settings.Global.NumberFormat) : "");
            FormText = FormText.Replace("<MRP>", MRP.Amount > 0 ? MRP.Amount.ToString(Settings.Global.NumberFormat) : "");
            FormText = FormText.Replace("<DESCRIPTION>", Description.Text.Trim());
            FormText = FormText.Replace("<COPIES>", ((int)Copies.Amount).ToString());
            // Goods code followed by batch code; goods "A12" with batch code "07" gives "A1207".
            FormText = FormText.Replace("<FULLCODE>", Code.Text.Trim() + (batch == null || batchName == GlobalStrings.DefaultBatch ? "" : batch.Code.Trim()));

            // Padded to six entries so <LINEA> through <LINEF> each get a value, and lines after
            // the sixth are not used.
            List<string> lines = Utility.GetLines(Description.Text.Trim());
            while(lines.Count < 6)
                lines.Add("");

            FormText = FormText.Replace("<LINEA>", lines[0]);
            FormText = FormText.Replace("<LINEB>", lines[1]);
            FormText = FormText.Replace("<LINEC>", lines[2]);
            FormText = FormText.Replace("<LINED>", lines[3]);
            FormText = FormText.Replace("<LINEE>", lines[4]);
            FormText = FormText.Replace("<LINEF>", lines[5]);

            // The serial token is replaced only when Index points inside SerialNumbers; otherwise
            // it stays in the text.
            if(Index >= 0 && SerialNumbers != null)
                if(Index < SerialNumbers.Count)
                    FormText = FormText.Replace("<SERIALNUMBER>", SerialNumbers[Index]);
        }

        /// <summary>
        /// Holds the raw template, then the parsed text after ParseFields edits it in place.
        /// </summary>
        public string FormText = "";
        public PrintDialog printDialog;

        private void Print_Click(Object sender, RoutedEventArgs e)
        {
            // With no printer remembered, the dialog asks for one. Cancelling leaves it empty, and
            // nothing prints.
            if(string.IsNullOrEmpty(Printer.BarcodePrinter))
            {
                if(printDialog.ShowDialog() == true)
                    Printer.BarcodePrinter = printDialog.PrintQueue.Name;
            }

            if(!string.IsNullOrEmpty(Printer.BarcodePrinter))
            {
                try
                {
                    if(GetFormText())
                    {
                        // Keeps the unparsed template, because ParseFields rewrites FormText on
                        // each pass.
                        string FT = FormText;
                        int copies = (int)Copies.Amount;
                        // Checked on the template before ParseFields replaces the token.
                        IsCopyField = FormText.IndexOf("<COPIES>") >= 0;
                        // With 5 copies and no <COPIES> token, five labels are sent with serial
                        // indexes 0 to 4. With the token, one label carrying "5" is sent.
                        int iterate = this.IsCopyField ? 1 : copies;
                        if(iterate == 0)
                            throw new DorlenoException("Number of Copies is Zero !");
                        Printer.CheckDataPath();
                        // The same file is deleted and rewritten for every label.
                        string filename = Settings.Global.DataPath + "\\" + "Barcode.txt";
                        for(int i = 0; i < iterate; i++)
                        {
                            if(File.Exists(filename))
                                File.Delete(filename);
                            // Write(char[]) writes the characters in ASCII with no length prefix,
                            // and characters outside ASCII become '?'.
                            using(BinaryWriter bw = new(File.Open(filename, FileMode.Create), System.Text.Encoding.ASCII))
                            {
                                FormText = FT;
                                ParseFields(i);
                                char[] array = FormText.ToCharArray();
                                bw.Write(array);
                                // Closed before sending so the whole text is on disk when
                                // RawPrinter reads the file.
                                bw.Close();
                                RawPrinter.SendFileToPrinter(Printer.BarcodePrinter, filename);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        private void View_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                if(GetFormText())
                {
                    // The preview passes no index, so <SERIALNUMBER> stays visible as a token.
                    ParseFields();
                    PreviewBox.Text = FormText;
                }
            }
            catch(Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        /// <summary>
        /// Resets FormText, then loads the selected form's template; on failure it shows the error
        /// and returns false.
        /// </summary>
        private bool GetFormText()
        {
            bool success = false;
            FormText = "";
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand("SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = @ID", conn);
                cmd.Parameters.AddWithValue("@ID", PrintForms[Forms.SelectedIndex].ID);
                FormText = (string)cmd.ExecuteScalar();
                success = true;
            }
            catch(Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
            return success;
        }

        private void Options_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            // Lets the user replace the remembered barcode printer.
            if(printDialog.ShowDialog() == true)
                Printer.BarcodePrinter = printDialog.PrintQueue.Name;
        }

        private void Barcode_Forms(Object sender, RoutedEventArgs e)
        {
            try
            {
                new BarForms()
                {
                    Owner = this
                }.ShowDialog();
            }
            catch(Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Reloads the form list after the editor closes, even if it threw, so any changes show
            // up.
            GetForms();
        }

        public int ExpDays;

        /// <summary>
        /// With ExpDays 180, setting a manufacture date puts the expiry 180 days later. Clearing
        /// the manufacture date clears the expiry, and nothing happens while Started is false.
        /// </summary>
        private void ManDate_Changed(Object sender, RoutedEventArgs e)
        {
            if(Started)
            {
                if(ExpDays > 0)
                {
                    if(ManDate.Date != null)
                        ExpDate.Date = ManDate.Date.Value.AddDays(ExpDays);
                    else
                        ExpDate.ClearDate();
                }
            }
        }
    }
}
