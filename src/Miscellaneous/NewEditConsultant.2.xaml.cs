/*
 * Shows a dialog to add or edit one consultant record. Window_Loaded reads Params.ID: a positive
 * ID means edit mode, and GetData fills the fields from the database; otherwise the form starts
 * blank. Save_Click sends the fields to one stored procedure that covers both cases. For a new
 * record it writes the returned key back into Params, then sets Params.Done and closes. Params
 * must be assigned before the window loads, since both handlers read it.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Dorleno;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for NewEditConsultant.xaml
    /// </summary>
    public partial class NewEditConsultant : Window
    {
        #region  Properties & Declarations

        /// <summary>
        /// Carries input and result: ID selects new (0) or edit mode on the way in, and ID and Done
        /// hold the outcome on the way out.
        /// </summary>
        public IOParams Params;

        #endregion

        public NewEditConsultant()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any ID above zero is treated as an existing record, and the title gets a prefix,
                // so "Consultant" becomes "Edit Consultant".
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                {
                    Title = "New " + Title;
                }

                // The profession caption and field are made visible only when Settings.Delivery is
                // anything other than "D".
                if (Settings.Delivery != "D")
                {
                    PCaption.Visibility = Visibility.Visible;
                    Profession.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs after the catch, so focus moves to the name field even when loading failed.
            Consultant.Focus();
        }

        /// <summary>
        /// GetData handles its own errors, so a missing record is reported here and the form stays
        /// open with whatever fields were already set.
        /// </summary>
        public void GetData()
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = ConnectionString.GetConnection();

                // CREATE COMMAND OBJECT
                SqlCommand myCommand = new("SELECT * FROM ONEX.CONSULTANT WHERE ID = @ID;", myConnection);
                myCommand.Parameters.AddWithValue("@ID", Params.ID);

                // FILL IN VALUES OBTAINED BY COMMAND OBJECT TO BE SET IN A DATASET
                DataSet myDataSet = new();
                SqlDataAdapter myAdapter = new(myCommand);
                myAdapter.Fill(myDataSet, "T");

                // CREATE A DATASET AFTER ALL THE ROWS OF TABLE T ARE STORED IN IT
                DataTable myDataTable = myDataSet.Tables["T"];

                // Exactly one row is required; zero rows, for example a record deleted meanwhile,
                // or several rows raise the error below.
                if (myDataTable.Rows.Count == 1)
                {
                    // These are direct casts, so a DBNull in NAME or PROFESSION fails the cast and
                    // is reported through the catch below.
                    Consultant.Text = (string)myDataTable.Rows[0]["NAME"];
                    Profession.Text = (string)myDataTable.Rows[0]["PROFESSION"];

                    // ACTIVE is stored as "Y" or "N"; any value other than "Y" leaves the box
                    // unchecked.
                    Active.IsChecked = ((string)myDataTable.Rows[0]["ACTIVE"] == "Y" ? true : false);
                }
                else
                {
                    throw new DorlenoException("Selected Consultant is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(myConnection);
            }
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection myConnection = null;

                try
                {
                    string S;

                    // The name is validated and trimmed before the empty check, so a name of only
                    // spaces is rejected.
                    S = Utility.GetValidatedSQLText(Consultant.Text).Trim();

                    if (string.IsNullOrEmpty(S))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    myConnection = ConnectionString.GetConnection();

                    string sql = "EXEC ONEX.NEWEDITCONSULTANT @OPERATOR, @SESSION, @ID, @NAME, @PROFESSION, @ACTIVE, @NID OUTPUT; ";

                    // CREATE COMMAND OBJECT
                    SqlCommand myCommand = new(sql, myConnection);

                    // SET PARAMETERS
                    myCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    myCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    myCommand.Parameters.AddWithValue("@ID", Params.ID);
                    myCommand.Parameters.AddWithValue("@NAME", S);
                    myCommand.Parameters.AddWithValue("@PROFESSION", Utility.GetValidatedSQLText(Profession.Text).Trim());
                    // IsChecked is nullable; an indeterminate state would throw at .Value and be
                    // shown by the catch.
                    myCommand.Parameters.AddWithValue("@ACTIVE", Active.IsChecked.Value ? "Y" : "N");
                    myCommand.Parameters.Add("@NID", SqlDbType.Int);
                    myCommand.Parameters["@NID"].Direction = ParameterDirection.Output;

                    myCommand.ExecuteNonQuery();

                    // The procedure returns the new key through @NID; an edit keeps its existing
                    // ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)myCommand.Parameters["@NID"].Value;
                    }

                    // Reached only when ExecuteNonQuery did not throw, so Done marks a completed
                    // save.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(myConnection);
                }

                // On failure the window stays open and focus returns to the name so the user can
                // correct it.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    Consultant.Focus();
                }
            }
        }
    }
}
