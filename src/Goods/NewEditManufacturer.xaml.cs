/*
 * Shows a dialog that creates or edits a manufacturer record holding a name and a short name.
 * Window_Loaded reads Params.ID: a positive value fills the form through GetData, and zero leaves
 * it empty for a new record. Save_Click requires a name, passes both fields to
 * ONEX.NEWEDITGOODSCOMPANY, copies the returned key into Params.ID for a new record and sets
 * Params.Done before closing.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;

namespace Dorleno.Goods
{
    public partial class NewEditManufacturer : Window
    {
        /// <summary>
        /// Assigned by the opener before the window is shown; Window_Loaded reads ID, and a
        /// successful save leaves Done true and ID set.
        /// </summary>
        public IOParams Params = null;

        public NewEditManufacturer()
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

            Manufacturer.Focus();
        }

        public void GetData()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT NAME, SHORTNAME FROM ONEX.GOODSCOMPANY WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);

                DataSet DS = new DataSet();

                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");

                DataTable Table = DS.Tables["T"];
                // Exactly one row is expected; zero rows for an unknown ID falls into the
                // not-available error below.
                if (Table.Rows.Count == 1)
                {
                    Manufacturer.Text = (string)Table.Rows[0]["NAME"];
                    // A NULL short name fails this cast and is reported by the catch below.
                    ShortName.Text = (string)Table.Rows[0]["SHORTNAME"];
                }
                else
                {
                    // The entity word in the message comes from Settings.Global.Manufacturer
                    // rather than from fixed text.
                    throw new DorlenoException("Selected " + Settings.Global.Manufacturer + " is not available now !");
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
                    // Only the name is required; the short name may be empty and is still sent,
                    // trimmed.
                    String manufacturer = Utility.GetValidatedSQLText(this.Manufacturer.Text).Trim();
                    if (String.IsNullOrEmpty(manufacturer))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    Connection = ConnectionString.GetConnection();

                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITGOODSCOMPANY @OPERATOR, @SESSION, @ID, @COMPANYNAME, @SHORTNAME, @NID OUTPUT; ", Connection);

				    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@COMPANYNAME", manufacturer);
                    Command.Parameters.AddWithValue("@SHORTNAME", Utility.GetValidatedSQLText(this.ShortName.Text).Trim());
                    
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                    Command.ExecuteNonQuery();

                    // A new record takes its key from @NID; an edit keeps its existing ID.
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

                // Done is set only after the procedure runs without error, so a failed save keeps
                // the dialog open with focus on the name.
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    this.Manufacturer.Focus();
                }
            }
        }
    }
}
