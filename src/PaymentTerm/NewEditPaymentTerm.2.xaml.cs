/*
 * Opens a dialog for entering a new payment term name or changing an existing one, driven by the
 * Params object the caller sets. On load, a positive Params.ID makes it an edit: the title gets
 * "Edit " in front and GetData reads the current NAME from ONEX.PAYMENTTERM into the Payment box.
 * Otherwise the title gets "New ". Save_Click sends operator, session, ID and the trimmed name to
 * ONEX.NEWEDITPAYMENTTERM. For a new term it stores the returned @NID as the ID, then sets
 * Params.Done and only then closes; errors are shown through ExceptionMessage and keep the window
 * open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.PaymentTerm
{
    /// <summary>
    /// Interaction logic for NewEditPaymentTerm.xaml
    /// </summary>
    public partial class NewEditPaymentTerm : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, since Window_Loaded reads its ID; Save_Click
        /// leaves the new ID and Done in it.
        /// </summary>
        public IOParams Params;
        public NewEditPaymentTerm()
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
                    this.Title = "Edit " + Title;
                    GetData();
                }
                else
                {
                    this.Title = "New " + Title;
                }
            }
            catch (Exception Ex)
            {
                // GetData handles its own errors, so this catch mainly covers a null Params; focus
                // is still moved to the box below.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            Payment.Focus();
        }

        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand(
                     "SELECT NAME " +
                     "FROM ONEX.PAYMENTTERM " +
                     "WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet Data = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(Data, "T");
                DataTable Table = Data.Tables["T"];
                // Exactly one row is expected for the ID; none or more than one raises the error
                // reported by the catch below.
                if (Table.Rows.Count == 1)
                {
                    Payment.Text = (string)Table.Rows[0]["NAME"];
                }
                else
                    throw new DorlenoException("Selected Payment Term is not available now !");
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

        private void Window_Close(object sender, MouseButtonEventArgs e)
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
                    // Trimming comes after Utility.GetValidatedSQLText, so a name of only spaces
                    // ends up empty and is rejected before any connection is opened.
                    string MyName = Utility.GetValidatedSQLText(Payment.Text).Trim();
                    if (String.IsNullOrEmpty(MyName))
                        throw new DorlenoException("Payment Term is empty !");
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand(
                        "EXEC ONEX.NEWEDITPAYMENTTERM " + 
                        "@OPERATOR, " + 
                        "@SESSION, " + 
                        "@ID, " + 
                        "@NAME, " + 
                        "@NID OUTPUT; ", Connection);

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@NAME", MyName);
                    // An int output parameter, read back below as the ID of a newly created term.
                    Command.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = System.Data.ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // Only a new term takes @NID; an edit keeps the ID it was opened with.
                    if(Params.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }
                    // Reached only when the procedure ran without an exception, so Done marks a
                    // saved term.
                    Params.Done = true;
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // On failure the error has already been shown, and the window stays open with
                // focus back in the name box.
                if(Params.Done)
                {
                    this.Close();
                }
                else
                {
                    Payment.Focus();
                }
            }
        }
    }
}
