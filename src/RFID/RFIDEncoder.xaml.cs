/*
 * Reads keystrokes from a keyboard-style scanner, collects them into a code, and when a timer
 * fires, finds the matching goods record and writes a newly numbered EPC to an RFID tag over USB.
 * Window_Loaded connects the device and creates the timer. Window_KeyDown appends characters and
 * starts the timer on the first key. Timer_Tick takes the collected text and passes it to
 * WriteEPCAsync. The code buffer and the startedreading flag are shared by the key handler and the
 * tick.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.RFID
{
    public partial class RFIDEncoder : Window
    {
        #region Variables ...

        /// <summary>
        /// Created in Window_Loaded and used by WriteEPCAsync to write the tag and by CloseWindow
        /// to disconnect.
        /// </summary>
        RFIDService rfid;
        /// <summary>
        /// Created only when the device connects; Window_KeyDown checks connected before starting
        /// it, so it is never used while null.
        /// </summary>
        public DispatcherTimer timer;
        /// <summary>
        /// True from the first key of a scan until the tick, so the timer starts once per scan and
        /// its interval counts from the first character.
        /// </summary>
        bool startedreading = false;
        bool connected = false;
        string code = "";

        #endregion Variables

        #region Constructor ...

        public RFIDEncoder()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                rfid = new RFIDService();
                connected = rfid.ConnectUSB();

                if (connected == false)
                {
                    Message.Text = "Could not connect to the device !";
                }
                else
                {
                    timer = new DispatcherTimer();
                    // Interval is Settings.BarReadDelay milliseconds; with 200, every key arriving
                    // within 200 ms of the first one becomes part of the same code.
                    timer.Interval = new TimeSpan(0, 0, 0, 0, Settings.BarReadDelay);
                    timer.Tick += Timer_Tick;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        #endregion Constructor

        #region Title Bar ...

        private void CloseWindow()
        {
            // Disconnect is called only when ConnectUSB reported success.
            if (connected == true)
            {
                rfid.Disconnect();
            }

            this.Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            CloseWindow();
        }

        #endregion Title Bar

        #region Menu ...

        public void StartWait()
        {
            Message.Text = "Processing. Please wait . . .";
            Wait.StartWait();
            this.Cursor = Cursors.Wait;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Text = "";
            this.Cursor = Cursors.Arrow;
        }

        #endregion Menu

        #region Read ...

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are collected only while the device is connected, and only keys that
            // DGrid.IsEditKey accepts.
            if (connected == true && DGrid.IsEditKey(e.Key) == true)
            {
                if (startedreading == false)
                {
                    timer.Start();
                    startedreading = true;
                }

                code = code + DGrid.GetKeyChar(e.Key);
                Barcode.Text = code;
            }

            // Every key is marked handled, even when it is not collected, so no key reaches other
            // controls in the window.
            e.Handled = true;
        }

        private async void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer here makes the tick run once per scan; the flag and buffer are
            // reset before the await, so keys typed during the write start a new scan.
            timer.Stop();
            startedreading = false;
            string barcode = code.Trim();
            code = "";

            if (string.IsNullOrEmpty(barcode) == false)
            {
                await WriteEPCAsync(barcode);
            }
        }

        #endregion Read

        #region EPC ...

        /// <summary>
        /// Returns true on every path; errors are shown through ExceptionMessage instead of being
        /// passed to the caller.
        /// </summary>
        public async Task<bool> WriteEPCAsync(string gcode)
        {
            SqlConnection connection = null;

            try
            {
                StartWait();

                this.Goods.Text = "";
                this.EPC.Text = "";

                // Zero means no match yet; each following lookup runs only while goods is still
                // zero.
                int goods = 0;
                string gtin = "";
                int filter = 0;
                int partition = 0;
                int sno = 0;

                connection = await ConnectionString.GetConnectionAsync();

                String sql = "SELECT * FROM ONEX.GOODS WHERE CODE = @CODE;";
                SqlCommand command = new SqlCommand(sql, connection);
                // A CommandTimeout of 0 lets the query run with no time limit.
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@CODE", gcode);

                DataTable table = await AsyncSQL.GetTable(new SqlDataAdapter(command));

                // A match counts only when exactly one row comes back; zero or several rows leave
                // goods at 0 and fall through to the next lookup.
                if (table.Rows.Count == 1)
                {
                    goods = (int)table.Rows[0]["ID"];
                }

                if (goods == 0)
                {
                    sql = "SELECT * FROM ONEX.BARCODE WHERE CODE = @CODE;";
                    // The same command is reused, so the @CODE parameter is still bound to the
                    // scanned text.
                    command.CommandText = sql;

                    table = await AsyncSQL.GetTable(new SqlDataAdapter(command));

                    if (table.Rows.Count == 1)
                    {
                        goods = (int)table.Rows[0]["GOODS"];
                    }
                }

                if (goods == 0)
                {
                    sql = "SELECT * FROM ONEX.GOODS WHERE GTIN = @CODE;";
                    command.CommandText = sql;

                    table = await AsyncSQL.GetTable(new SqlDataAdapter(command));

                    if (table.Rows.Count == 1)
                    {
                        goods = (int)table.Rows[0]["ID"];
                    }
                }

                if (goods > 0)
                {
                    // The @CODE parameter stays on the command, but this text does not use it.
                    sql = "SELECT NAME, RFID, GTIN, FILTER, PARTITION FROM ONEX.GOODS WHERE ID = " + goods.ToString() + ";";
                    command.CommandText = sql;

                    table = await AsyncSQL.GetTable(new SqlDataAdapter(command));

                    if (table.Rows.Count == 1)
                    {
                        this.Goods.Text = (string)table.Rows[0]["NAME"];

                        // The item must have its RFID column set to "Y"; any other value raises
                        // the "not enabled" error.
                        if ((string)table.Rows[0]["RFID"] == "Y")
                        {
                            gtin = (string)table.Rows[0]["GTIN"];
                            filter = (int)table.Rows[0]["FILTER"];
                            partition = (int)table.Rows[0]["PARTITION"];

                            sql = "EXEC ONEX.GETSNORANGE @OPERATOR, @SESSION, @GOODS, @BATCH, @COUNT, @BSNO OUTPUT, @ESNO OUTPUT; ";
                            command.CommandText = sql;
                            // Clearing removes @CODE so that only the procedure's own parameters
                            // are sent.
                            command.Parameters.Clear();
                            command.CommandTimeout = 0;

                            command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            command.Parameters.AddWithValue("@GOODS", goods);
                            command.Parameters.AddWithValue("@BATCH", 0);
                            // A count of 1 reserves a range of one serial; only the start value
                            // @BSNO is read back.
                            command.Parameters.AddWithValue("@COUNT", 1);
                            command.Parameters.Add("@BSNO", SqlDbType.Int).Direction = ParameterDirection.Output;
                            command.Parameters.Add("@ESNO", SqlDbType.Int).Direction = ParameterDirection.Output;

                            await command.ExecuteNonQueryAsync();

                            sno = (int)command.Parameters["@BSNO"].Value;

                            EPCResult epc = RFIDDecoder.GetEPC(gtin, sno, 0, filter, partition);

                            if (epc.IsValid == true)
                            {
                                // The EPC is shown before the write, so it stays visible if
                                // WriteEPC throws.
                                this.EPC.Text = epc.EPC;

                                rfid.WriteEPC(epc.EPC);
                            }
                            else
                            {
                                throw new DorlenoException("Could not generate EPC !");
                            }
                        }
                        else
                        {
                            throw new Exception("RFID is not enabled\nfor the selected item !");
                        }
                    }
                    else
                    {
                        throw new Exception("Could not read data !");
                    }
                }
                else
                {
                    throw new Exception("Item not found !");
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs on every path, including lookup errors and thrown messages, so the
                // connection is closed and the wait state always ends.
                ConnectionString.CloseConnection(connection);
                StopWait();
            }

            return true;
        }

        #endregion EPC
    }
}
