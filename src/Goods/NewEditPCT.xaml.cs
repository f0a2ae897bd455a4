/*
 * Shows a dialog that creates or edits a price calculation method: a name, a base of cost or
 * margin, and four percentage rates. A positive Params.ID loads the stored row through GetData,
 * and zero starts a new record. Save_Click requires a name, encodes the base as "M" or "C", passes
 * the four rate amounts to ONEX.NEWEDITPCT, stores the returned key for a new record in Params.ID
 * and sets Params.Done before closing.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;

namespace Dorleno.Goods
{
    public partial class NewEditPCT : Window
    {
        /// <summary>
        /// Assigned by the opener before the window is shown; Window_Loaded reads ID, and a
        /// successful save leaves Done true and ID set.
        /// </summary>
        public IOParams Params = null;

        public NewEditPCT()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                {
                    Title = "New " + Title;
                }
            }
            catch (Exception ex)
            {
                // GetData reports its own errors, so this catch covers reading Params.
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }

            PCTName.Focus();
        }

        public void GetData()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT NAME, BASE, PERCENTA, PERCENTB, PERCENTC, PERCENTD FROM ONEX.PRICETABLE WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);

                DataSet DS = new DataSet();

                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");

                DataTable Table = DS.Tables["T"];
                if (Table.Rows.Count == 1)
                {
                    PCTName.Text = (string)Table.Rows[0]["NAME"];

                    // Only "M" selects Margin; any other base leaves Cost checked, because the
                    // markup starts with Cost selected.
                    if ((string)Table.Rows[0]["BASE"] == "M")
                    {
                        Margin.IsChecked = true;
                    }
                   
                    // Each rate column must hold a decimal value, since a NULL fails the cast and
                    // is reported below. Loading fills OriginalAmount, while Save_Click sends
                    // Amount.
                    RateAP.OriginalAmount = (decimal)Table.Rows[0]["PERCENTA"];
                    RateBP.OriginalAmount = (decimal)Table.Rows[0]["PERCENTB"];
                    RateCP.OriginalAmount = (decimal)Table.Rows[0]["PERCENTC"];
                    RateDP.OriginalAmount = (decimal)Table.Rows[0]["PERCENTD"];
                }
                else
                {
                    // Reached when the ID matches no row or more than one row.
                    throw new DorlenoException("Selected\nPrice Calculation Method\nis not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;

                try
                {
                    String pctname = Utility.GetValidatedSQLText(this.PCTName.Text).Trim();
                    if (String.IsNullOrEmpty(pctname))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    Connection = ConnectionString.GetConnection();

                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITPCT @OPERATOR, @SESSION, @ID, @NAME, @BASE, @PERCENTA, @PERCENTB, @PERCENTC, @PERCENTD, @NID OUTPUT; ", Connection);

				    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@NAME", pctname);
                    // Maps the radio pair back to the stored code: Margin checked gives "M", and
                    // anything else, including a null state, gives "C".
                    Command.Parameters.AddWithValue("@BASE", this.Margin.IsChecked.GetValueOrDefault() ? "M" : "C");
                    // The rates are sent as the boxes' Amount values with no range check here, so
                    // whatever the boxes accept reaches the procedure.
                    Command.Parameters.AddWithValue("@PERCENTA", this.RateAP.Amount);
                    Command.Parameters.AddWithValue("@PERCENTB", this.RateBP.Amount);
                    Command.Parameters.AddWithValue("@PERCENTC", this.RateCP.Amount);
                    Command.Parameters.AddWithValue("@PERCENTD", this.RateDP.Amount);
                    
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                    Command.ExecuteNonQuery();

                    // Only a new record takes the key returned in @NID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                // Done is set only after the procedure succeeds, so a failure keeps the dialog
                // open and returns focus to the name box.
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    this.PCTName.Focus();
                }
            }
        }
    }
}
