/*
 * Creates or edits one goods movement type, a record that holds only a name. On load, a positive
 * Params.ID switches the window to edit mode: the XAML title gets an Edit prefix and GetData reads
 * the row from ONEX.MOVEMENTTYPE into the Movement box; otherwise the title gets a New prefix.
 * Save trims and checks the name, then calls ONEX.NEWEDITMOVEMENT with the operator and session
 * from Settings. On insert it takes the generated ID from the @NID output, and it sets Params.Done
 * when the call succeeds. Params is the only state that load and save share.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditMovement
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads Params.ID first;
        /// Save_Click later writes the new ID and the Done flag into it.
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
                // Any ID above zero means edit. For example, ID 7 turns the XAML title Goods
                // Movement Type into Edit Goods Movement Type before the name is loaded.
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
                // GetData catches its own exceptions, so only failures outside it reach this
                // handler, such as Params not being assigned.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Runs whether loading succeeded or failed, so the name box always gets focus.
            Movement.Focus();
        }

        public void GetData()
        {
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                SqlCommand cmd = new("SELECT * FROM ONEX.MOVEMENTTYPE WHERE ID = @ID;", conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new();
                SqlDataAdapter adp = new(cmd);
                _ = adp.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                // Exactly one row is required. Zero rows, such as a type removed after the list
                // was shown, and more than one row both lead to the not-available message.
                if (dt.Rows.Count == 1)
                {
                    // If NAME is DBNull, this cast throws InvalidCastException, which the catch
                    // below shows under the window title.
                    Movement.Text = (string)dt.Rows[0]["NAME"];
                }
                else
                {
                    throw new DorlenoException("Selected\nGoods Movement Type\nis not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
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
                SqlConnection conn = null;
                try
                {
                    // Trim runs on the result of GetValidatedSQLText, so outer spaces are dropped
                    // before the empty check; for example, "  Sales  " is saved as "Sales".
                    string nName = Utility.GetValidatedSQLText(Movement.Text).Trim();
                    if (string.IsNullOrEmpty(nName))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    else
                    {
                        conn = ConnectionString.GetConnection();
                        // The procedure gets ID 0 for an insert or the existing ID for an update,
                        // and it reports the row ID through @NID.
                        SqlCommand cmd = new("EXEC ONEX.NEWEDITMOVEMENT @OPERATOR, @SESSION, @ID, @NAME, @NID OUTPUT; ", conn);
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", Params.ID);
                        cmd.Parameters.AddWithValue("@NAME", nName);
                        cmd.Parameters.Add("@NID", SqlDbType.Int);
                        cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                        _ = cmd.ExecuteNonQuery();
                        // Only an insert reads @NID; when editing, Params.ID already holds the
                        // right value.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)cmd.Parameters["@NID"].Value;
                        }
                        // Set only after the procedure returns without an exception. The check
                        // after finally then closes the window on success, or keeps it open with
                        // focus back on the name.
                        Params.Done = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }

                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    Movement.Focus();
                }
            }
        }
    }
}
