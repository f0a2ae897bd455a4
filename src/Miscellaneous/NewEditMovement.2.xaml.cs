/*
 * Edits or creates one goods movement type record. On load, Params.ID decides between a new and an
 * edit form, and edit mode reads the current name from ONEX.MOVEMENTTYPE. Save sends the trimmed
 * name to the ONEX.NEWEDITMOVEMENT procedure. Results go back through Params, which receives the
 * new ID on insert and has Done set on success. Each database step shows its own error message and
 * closes its connection in a finally block.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditMovement : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads Params.ID straight
        /// away. An ID above 0 means edit, and a successful save writes the new ID and Done back
        /// into this field.
        /// </summary>
        public IOParams Params;

        public NewEditMovement()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // An ID of 0 opens an empty form, and only a positive ID loads the stored row.
                if (Params.ID > 0)
                {
                    // Prefixes the title already set on the window, so a title of "Movement Type"
                    // would become "Edit Movement Type".
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                    Title = "New " + Title;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Sits outside the try block, so the name box gets focus even when loading failed.
            Movement.Focus();
        }

        public void GetData()
        {
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand command = new("SELECT * FROM ONEX.MOVEMENTTYPE WHERE ID = @ID;", cn);
                command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new();
                SqlDataAdapter aptr = new(command);
                aptr.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                // Exactly one row is required. Zero rows becomes a DorlenoException, which the
                // catch below reports like any database error.
                if (dt.Rows.Count == 1)
                    Movement.Text = (string)dt.Rows[0]["NAME"];
                else
                    throw new DorlenoException("Selected\nGoods Movement Type\nis not available now !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally { ConnectionString.CloseConnection(cn); }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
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
                string sTemp;
                SqlConnection cn = null;
                try
                {
                    sTemp = Utility.GetValidatedSQLText(Movement.Text).Trim();
                    // A name that is empty after trimming stops the save before any connection is
                    // opened.
                    if (string.IsNullOrEmpty(sTemp))
                        throw new DorlenoException("Name is empty !");

                    cn = ConnectionString.GetConnection();
                    SqlCommand command = new("EXEC ONEX.NEWEDITMOVEMENT @OPERATOR, @SESSION, @ID, @NAME, @NID OUTPUT; ", cn);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@NAME", sTemp);
                    command.Parameters.Add("@NID", SqlDbType.Int);
                    command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    // Only a new record takes the ID returned in @NID; an edit keeps its existing
                    // ID.
                    if (Params.ID == 0)
                        Params.ID = (int)command.Parameters["@NID"].Value;
                    // Set only after ExecuteNonQuery returns, so any failure above leaves Done
                    // unchanged and the window stays open with focus back on the name.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally { ConnectionString.CloseConnection(cn); }
                if (Params.Done)
                    Close();
                else
                    Movement.Focus();
            }
        }
    }
}
