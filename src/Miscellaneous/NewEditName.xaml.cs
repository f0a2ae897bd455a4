/*
 * Creates or edits an entry in one of several simple name tables, chosen by Params.NameTable.
 * NameTableProperties turns that value into three things: the window title, the ONEX table that
 * GetData reads, and the abbreviation passed as @TABLE to ONEX.NEWEDITNAMETABLE. Only the vehicle
 * type table uses the short name. Its box is read-only from the XAML and is unlocked only for that
 * table, and SHORTNAME is read only there. A positive ID means edit; ID 0 means insert, with the
 * new ID taken from @NID. Params.Done marks a successful save.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditName
    {
        /// <summary>
        /// Both ID and NameTable must be set before the window loads, because every title, query
        /// and procedure argument depends on NameTable.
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
                    // The XAML sets no Title, so the whole title comes from the table: the Edit or
                    // New prefix plus the text from GetTitle.
                    Title = "Edit " + NameTableProperties.GetTitle(Params.NameTable);
                    GetData();
                }
                else
                {
                    Title = "New " + NameTableProperties.GetTitle(Params.NameTable);
                }
                // Runs in both new and edit mode, so a new vehicle type can also get a short name;
                // for every other table the box stays read-only.
                if (Params.NameTable == NameTable.VehicleType)
                {
                    ShortName.IsReadOnly = false;
                }
            }
            catch (Exception ex)
            {
                // GetData handles its own errors, so this catch covers the title lookups and the
                // read-only switch.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Focus moves to the name box even if loading failed.
            ItemName.Focus();
        }

        public void GetData()
        {
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                // A table name cannot be passed as a SQL parameter, so the name from GetTableName
                // is joined into the query text while the ID stays a parameter.
                SqlCommand cmd = new("SELECT * FROM ONEX." + NameTableProperties.GetTableName(Params.NameTable) + " WHERE ID = @ID;", conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new();
                SqlDataAdapter adp = new(cmd);
                _ = adp.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                // Zero rows or more than one row both end in the not-available message, which is
                // built from the same title text.
                if (dt.Rows.Count == 1)
                {
                    ItemName.Text = (string)dt.Rows[0]["NAME"];
                    // SHORTNAME is read only for vehicle types, so other tables are never required
                    // to have that column.
                    if (Params.NameTable == NameTable.VehicleType)
                    {
                        ShortName.Text = (string)dt.Rows[0]["SHORTNAME"];
                        ShortName.IsReadOnly = false;
                    }
                }
                else
                {
                    throw new DorlenoException("Selected\n" + NameTableProperties.GetTitle(Params.NameTable) + "\nis not available now !");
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
                SqlConnection conn = null;
                try
                {
                    string nName = Utility.GetValidatedSQLText(ItemName.Text).Trim();
                    if (string.IsNullOrEmpty(nName))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    else
                    {
                        conn = ConnectionString.GetConnection();
                        SqlCommand cmd = new("EXEC ONEX.NEWEDITNAMETABLE @OPERATOR, @SESSION, @TABLE, @ID, @NAME, @SHORTNAME, @NID OUTPUT; ", conn);
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        // The procedure receives the abbreviation rather than the table name, so
                        // all name tables share one procedure.
                        cmd.Parameters.AddWithValue("@TABLE", NameTableProperties.GetAbbrevation(Params.NameTable));
                        cmd.Parameters.AddWithValue("@ID", Params.ID);
                        cmd.Parameters.AddWithValue("@NAME", nName);
                        // Sent for every table. For tables other than vehicle types, the read-only
                        // box holds no loaded text, so an empty string is normally sent.
                        cmd.Parameters.AddWithValue("@SHORTNAME", Utility.GetValidatedSQLText(ShortName.Text).Trim());
                        cmd.Parameters.Add("@NID", SqlDbType.Int);
                        cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                        _ = cmd.ExecuteNonQuery();
                        // On insert, the ID produced by the procedure is copied back into
                        // Params.ID; on edit the ID is already known.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)cmd.Parameters["@NID"].Value;
                        }
                        // Reached only when ExecuteNonQuery did not throw, so Done tells the check
                        // below whether to close the window.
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

                // When saving failed, the window stays open and focus returns to the name so the
                // entry can be corrected.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    ItemName.Focus();
                }
            }
        }
    }
}
