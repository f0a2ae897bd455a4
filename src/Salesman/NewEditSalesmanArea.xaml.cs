/*
 * Creates or edits one record, either a route/area or a salesman, depending on the AreaSalesman
 * field. Both kinds share the same inputs: a name, a decimal labelled Distance (3 decimals) for
 * areas or Commission (2 decimals) for salesmen, and an Active check. On load, a positive
 * Params.ID switches to edit mode and GetData fills the inputs from ONEX.ROUTE or ONEX.SALESMAN.
 * Save sends every value to ONEX.NEWEDITAREASALESMAN, stores a newly issued ID in Params and sets
 * Params.Done before closing. Callers set Params and AreaSalesman before the window loads.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Salesman
{
    public partial class NewEditSalesmanArea : Window
    {
        public string Caption
        {
            get
            {
                return (AreaSalesman == AreaSalesman.Area ? "Route or Area" : "Salesman");
            }
        }
        /// <summary>
        /// The caller supplies ID, where a positive value means edit and anything else means new.
        /// Save_Click writes Done back, and for a new record it also writes the ID.
        /// </summary>
        public IOParams Params;
        public AreaSalesman AreaSalesman = AreaSalesman.Salesman;
        public NewEditSalesmanArea()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DistComCaption.Text = (AreaSalesman == AreaSalesman.Area ? "Distance" : "Commission");
                DistCom.Decimals = (AreaSalesman == AreaSalesman.Area ? 3 : 2);
                // A negative ID also gets the "New" title, but Save_Click stores the returned @NID
                // only when ID is exactly 0.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Caption;
                    GetData();
                }
                else
                    Title = "New " + Caption;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Reached even after a load error, so the name box always gets focus.
            SAName.Focus();
        }

        /// <summary>
        /// Expects exactly one row; zero rows raise the "not available" message and the window is
        /// invalidated. NAME is cast to string and the amount column to decimal, and ACTIVE ticks
        /// the box only for "Y". A DBNull in any of these makes a cast throw, which is caught here.
        /// </summary>
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // The table name comes from one of two fixed literals, and only the ID goes in as
                // a parameter.
                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX." + (AreaSalesman == AreaSalesman.Area ? "ROUTE" : "SALESMAN") + " WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet Ds = new DataSet();
                new SqlDataAdapter(Command).Fill(Ds, "T");
                DataTable Dt = Ds.Tables["T"];

                if (Dt.Rows.Count == 1)
                {
                    SAName.Text = (string)Dt.Rows[0]["NAME"];
                    DistCom.OriginalAmount = (decimal)Dt.Rows[0][(AreaSalesman == AreaSalesman.Area ? "DISTANCE" : "COMMISSION")];
                    Active.IsChecked = ((string)Dt.Rows[0]["ACTIVE"] == "Y" ? true : false);
                }
                else
                    throw new DorlenoException("Selected " + Caption + "\nis not available now !");

            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on success and on failure. Connection is still null here if GetConnection
                // itself threw.
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The name is validated and trimmed first, and an empty result throws before any
        /// connection is opened.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    string _SAName = Utility.GetValidatedSQLText(SAName.Text).Trim();

                    if (string.IsNullOrEmpty(_SAName))
                        throw new DorlenoException("Name is empty !");

                    Connection = ConnectionString.GetConnection();
                    // The procedure's arguments are positional, so the parameter order in this
                    // text must match the procedure. @NID is the output that carries a new
                    // record's ID.
                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITAREASALESMAN @OPERATOR, @SESSION, @ID, @SA, @NAME, @DISCOM, @STATE, @COUNTRY, @ACTIVE, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@SA", (AreaSalesman == AreaSalesman.Area ? "A" : "S"));
                    Command.Parameters.AddWithValue("@NAME", _SAName);
                    Command.Parameters.AddWithValue("@DISCOM", DistCom.Amount);
                    Command.Parameters.AddWithValue("@STATE", Settings.StateId);
                    Command.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                    Command.Parameters.AddWithValue("@ACTIVE", (Active.IsChecked.Value ? "Y" : "N"));
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                    Command.ExecuteNonQuery();

                    // Only a new record takes the returned ID. For example, saving a new salesman
                    // whose @NID comes back as 42 sets Params.ID to 42, while edits keep their ID.
                    if (Params.ID == 0)
                        Params.ID = (int)Command.Parameters["@NID"].Value;

                    // Set only after ExecuteNonQuery returns without throwing. On an error, Done
                    // keeps its earlier value, which decides below whether the window closes or
                    // focus returns to the name.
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
                if (Params.Done)
                    Close();
                else
                    SAName.Focus();
            }
        }
    }
}
