/*
 * Edits the names of up to eight payment modes, kept in ONEX.PAYMODE under IDs 1 to 8 and shown in
 * the boxes PMA to PMH. On load, GetData reads every row ordered by ID and puts each name into the
 * box for its ID. Save_Click opens a connection and binds operator and session. AddParameters then
 * checks the names and binds @A to @H, and ONEX.SAVEPM runs once for the whole set. The window
 * closes only after that call returns; any error is shown and the window stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.PaymentTerm
{
    /// <summary>
    /// Interaction logic for PaymentModes.xaml
    /// </summary>
    public partial class PaymentModes : Window
    {
        public PaymentModes()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GetData();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Focus goes to the first box even when loading failed.
            PMA.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // SELECT * is used, but only the ID and NAME columns are read; ID must come back
                // as an int for the cast below.
                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.PAYMODE ORDER BY ID;",Connection);
                DataSet Data = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(Data,"T");
                DataTable Table = Data.Tables["T"];
                for (int i = 0; i < Table.Rows.Count; ++i)
                {
                    DataRow Row = Table.Rows[i];
                    // Rows map to boxes by ID, 1 filling PMA up to 8 filling PMH; a row with any
                    // other ID has no case and is skipped, and a box with no matching row keeps
                    // whatever text it had.
                    switch ((int)Row["ID"])
                    {
                        case 1:
                            {
                                // A NULL NAME fails this string cast, and the error is reported by
                                // the catch below.
                                PMA.Text = (string)Row["NAME"];
                                break;
                            }
                        case 2:
                            {
                                PMB.Text = (string)Row["NAME"];
                                break;
                            }
                        case 3:
                            {
                                PMC.Text = (string)Row["NAME"];
                                break;
                            }
                        case 4:
                            {
                                PMD.Text = (string)Row["NAME"];
                                break;
                            }
                        case 5:
                            {
                                PME.Text = (string)Row["NAME"];
                                break;
                            }
                        case 6:
                            {
                                PMF.Text = (string)Row["NAME"];
                                break;
                            }
                        case 7:
                            {
                                PMG.Text = (string)Row["NAME"];
                                break;
                            }
                        case 8:
                            {
                                PMH.Text = (string)Row["NAME"];
                                break;
                            }
                    }
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        public void AddParameters(SqlCommand Command)
        {
            bool AllowNull = false;
            // The first mode is required; if it is empty, nothing is bound and the error goes up
            // to Save_Click.
            string MyName = PMA.Text.Trim();
            if (String.IsNullOrEmpty(MyName))
                throw new DorlenoException("First item can not be empty !");
            Command.Parameters.AddWithValue("@A", MyName);
            MyName = PMB.Text.Trim();
            // Example: with PMA "Cash", PMB empty and PMC "Card", AllowNull turns true at PMB, and
            // PMC, being filled, throws "No empty item in between !". With PMA "Cash", PMB "Card"
            // and the rest empty, the check passes.
            if (String.IsNullOrEmpty(MyName))
            {
                AllowNull = true;
            }
            else
            {
                if (AllowNull)
                    throw new DorlenoException("No empty item in between !");
            }
            // Empty boxes are still bound, as empty strings, so once the checks pass SAVEPM
            // receives all eight values.
            Command.Parameters.AddWithValue("@B", MyName);
            MyName = PMC.Text.Trim();
            if (String.IsNullOrEmpty(MyName))
            {
                AllowNull = true;
            }
            else
            {
                if (AllowNull)
                    throw new DorlenoException("No empty item in between !");
            }
            Command.Parameters.AddWithValue("@C", MyName);
            MyName = PMD.Text.Trim();
            if (String.IsNullOrEmpty(MyName))
            {
                AllowNull = true;
            }
            else
            {
                if (AllowNull)
                    throw new DorlenoException("No empty item in between !");
            }
            Command.Parameters.AddWithValue("@D", MyName);
            MyName = PME.Text.Trim();
            if (String.IsNullOrEmpty(MyName))
            {
                AllowNull = true;
            }
            else
            {
                if (AllowNull)
                    throw new DorlenoException("No empty item in between !");
            }
            Command.Parameters.AddWithValue("@E", MyName);
            MyName = PMF.Text.Trim();
            if (String.IsNullOrEmpty(MyName))
            {
                AllowNull = true;
            }
            else
            {
                if (AllowNull)
                    throw new DorlenoException("No empty item in between !");
            }
            Command.Parameters.AddWithValue("@F", MyName);
            MyName = PMG.Text.Trim();
            if (String.IsNullOrEmpty(MyName))
            {
                AllowNull = true;
            }
            else
            {
                if (AllowNull)
                    throw new DorlenoException("No empty item in between !");
            }
            Command.Parameters.AddWithValue("@G", MyName);
            MyName = PMH.Text.Trim();
            if (String.IsNullOrEmpty(MyName))
            {
                AllowNull = true;
            }
            else
            {
                if (AllowNull)
                    throw new DorlenoException("No empty item in between !");
            }
            // When a check throws, some parameters are already on Command; it is abandoned,
            // because Save_Click catches the error before executing.
            Command.Parameters.AddWithValue("@H", MyName);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // Set only after ExecuteNonQuery returns, so any failure, validation included,
                // keeps the window open.
                bool Saved = false;
                SqlConnection Connection = null;
                try
                {
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand(
                        "EXEC ONEX.SAVEPM " +
                        "@OPERATOR, " + 
                        "@SESSION, " + 
                        "@A, " +
                        "@B, " +
                        "@C, " +
                        "@D, " +
                        "@E, " +
                        "@F, " +
                        "@G, " +
                        "@H; ", Connection);

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // AddParameters runs inside the try after the connection is open, so a
                    // validation error is shown through the catch and the finally still closes the
                    // connection.
                    AddParameters(Command);
                    Command.ExecuteNonQuery();
                    Saved = true;
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                if(Saved)
                {
                    this.Close();
                }
                else
                {
                    // After a failure the cursor returns to the first mode box.
                    PMA.Focus();
                }
            }
        }
    }
}
