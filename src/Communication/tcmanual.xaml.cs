/*
 * Shows and edits the ACKNO, IRN, QR code, EWB and cancellation fields stored for one transaction,
 * identified by Params.ID. On load the window shows the document number and date from Params, and
 * ReadData fills the other fields from ONEX.TRANSCOMM. Save_Click writes them all back through
 * ONEX.SAVEIRNEWB and closes the window once that succeeds. Each database call opens its own
 * connection and releases it in a finally block.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Dorleno.Communication
{
    public partial class TCManual : Window
    {
        /// <summary>
        /// Set by the caller before showing; its ID keys both the read and the save, and its Done
        /// flag is set after a successful save.
        /// </summary>
        public IOParams Params { get; set; }


        public TCManual()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }


        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void QR_Change(object sender, MouseButtonEventArgs e)
        {
            // The QR code box stays read-only until this handler unlocks it and moves focus there
            // for editing.
            QRCode.IsReadOnly = false;
            QRCode.Focus();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Number.Text = Params.Number;
                // Number and date come from Params rather than the database, so they appear even
                // when ReadData finds no row.
                Date.OriginalDate = Params.Date;

                ReadData();
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }
        }


        public void ReadData()
        {
            SqlConnection con = null;

            try
            {
                con = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.TRANSCOMM WHERE TRANS = @TRANS", con);
                cmd.Parameters.AddWithValue("@TRANS", Params.ID);
                DataSet ds = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(cmd);
                DA.Fill(ds, "T");

                DataTable dt = ds.Tables["T"];

                // Fields are filled only when exactly one row matches; with none or several, the
                // boxes keep their current contents.
                if (dt.Rows.Count == 1)
                {
                    DataRow row = dt.Rows[0];

                    // Each column is cast straight to string, so a NULL in any of them throws into
                    // the catch below, leaving earlier boxes filled and later ones unchanged.
                    AckNo.Text = (string)row["ACKNO"];
                    AckDate.Text = (string)row["ACKDATE"];
                    IRN.Text = (string)row["IRN"];
                    QRCode.Text = (string)row["QRCODE"];
                    CancelDate.Text = (string)row["CANCELDATE"];
                    eWay.Text = (string)row["EWBNO"];
                    eWayDate.Text = (string)row["EWBDATE"];
                    eWayValid.Text = (string)row["EWBVALID"];
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);
            }
        }


        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection con = null;

                try
                {
                    con = ConnectionString.GetConnection();

                    // All eleven values are passed as parameters; the text fields are trimmed, and
                    // blank ones are sent as empty strings.
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.SAVEIRNEWB @OPERATOR, @SESSION, @TRANS, @ACKNO, @ACKDATE, @IRN, @QRCODE, @EWBNO, @EWBDATE, @EWBVALID, @CANCELDATE; ", con);

                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@TRANS", Params.ID);
                    cmd.Parameters.AddWithValue("@ACKNO", AckNo.Text.Trim());
                    cmd.Parameters.AddWithValue("@ACKDATE", AckDate.Text.Trim());
                    cmd.Parameters.AddWithValue("@IRN", IRN.Text.Trim());
                    cmd.Parameters.AddWithValue("@QRCODE", QRCode.Text.Trim());
                    cmd.Parameters.AddWithValue("@EWBNO", eWay.Text.Trim());
                    cmd.Parameters.AddWithValue("@EWBDATE", eWayDate.Text.Trim());
                    cmd.Parameters.AddWithValue("@EWBVALID", eWayValid.Text.Trim());
                    cmd.Parameters.AddWithValue("@CANCELDATE", CancelDate.Text.Trim());

                    cmd.ExecuteNonQuery();
                    // Set only after the procedure runs without throwing; the close below comes
                    // after finally has released the connection.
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

                if (Params.Done) Close();
            }
        }


        private void View_QRCode(object sender, RoutedEventArgs e)
        {
            try
            {
                // The caption joins the trimmed document number with Params.Date formatted by the
                // global date format string; Owner ties the dialog to this window, and ShowDialog
                // blocks until it closes.
                QRCodeViewer qrcode = new QRCodeViewer
                {
                    QRCodeText = QRCode.Text,
                    Caption = { Text = "Document : " + Params.Number.Trim() + " : " + Params.Date.ToString(Settings.Global.DateFormatString) },
                    Owner = this
                };

                qrcode.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
    }
}
