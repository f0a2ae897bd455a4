/*
 * Edits or creates one row in one of several simple name tables, chosen by Params.NameTable. That
 * table choice supplies the window title, the table read in edit mode and the abbreviation passed
 * to ONEX.NEWEDITNAMETABLE. Window_Loaded picks new or edit from Params.ID and calls GetData for
 * edits. Save_Click checks the name, runs the procedure and writes the new ID and Done back into
 * Params. Only the vehicle type table uses the short name field, which becomes editable just for
 * it.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditName : Window
    {
        /// <summary>
        /// The opener must fill ID and NameTable before the window loads; ID and Done are written
        /// back after a successful save.
        /// </summary>
        public IOParams Params;

        public NewEditName()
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
                    // The title is built entirely from the table's own title text, so one window
                    // serves every name table.
                    Title = "Edit " + NameTableProperties.GetTitle(Params.NameTable);
                    GetData();
                }
                else
                    Title = "New " + NameTableProperties.GetTitle(Params.NameTable);

                // ShortName stays read-only for every other table; GetData also unlocks it when it
                // loads a vehicle type.
                if (Params.NameTable == NameTable.VehicleType)
                    ShortName.IsReadOnly = false;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            ItemName.Focus();
        }

        public void GetData()
        {
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                // The table name is joined into the SQL text from NameTableProperties, so only the
                // ID is a parameter. The chosen table must exist under ONEX with ID and NAME
                // columns.
                SqlCommand command = new("SELECT * FROM ONEX." + NameTableProperties.GetTableName(Params.NameTable) +
                    " WHERE ID = @ID;", cn);
                command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new();
                SqlDataAdapter aptr = new(command);
                aptr.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                if (dt.Rows.Count == 1)
                {
                    ItemName.Text = (string)dt.Rows[0]["NAME"];
                    // SHORTNAME is read only for vehicle types, so the other tables need no such
                    // column.
                    if (Params.NameTable == NameTable.VehicleType)
                    {
                        ShortName.Text = (string)dt.Rows[0]["SHORTNAME"];
                        ShortName.IsReadOnly = false;
                    }
                }
                else
                    throw new DorlenoException("Selected\n" + NameTableProperties.GetTitle(Params.NameTable) + "\nis not available now !");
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
                    sTemp = Utility.GetValidatedSQLText(ItemName.Text).Trim();
                    if (string.IsNullOrEmpty(sTemp))
                        throw new DorlenoException("Name is empty !");

                    cn = ConnectionString.GetConnection();
                    SqlCommand command = new("EXEC ONEX.NEWEDITNAMETABLE @OPERATOR, @SESSION, @TABLE, @ID, @NAME, " +
                        "@SHORTNAME, @NID OUTPUT; ", cn);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // The procedure receives the table as an abbreviation, not as the table name
                    // that GetData queries.
                    command.Parameters.AddWithValue("@TABLE", NameTableProperties.GetAbbrevation(Params.NameTable));
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@NAME", sTemp);
                    // The short name is always sent, even for tables where the field stayed
                    // read-only. It may be empty, because it is not checked the way the name is.
                    command.Parameters.AddWithValue("@SHORTNAME", Utility.GetValidatedSQLText(ShortName.Text).Trim());
                    command.Parameters.Add("@NID", SqlDbType.Int);
                    command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    // A new record takes its ID from @NID, and Done is set only once the procedure
                    // returns without error.
                    if (Params.ID == 0)
                        Params.ID = (int)command.Parameters["@NID"].Value;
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
                    ItemName.Focus();
            }
        }
    }
}
