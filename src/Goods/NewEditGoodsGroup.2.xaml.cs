/*
 * Creates or edits a goods group (category): its name, parent group, HSN reference, display flag
 * and picture text. When Params.ID is positive, loading prefixes the title with "Edit" and calls
 * GetData, which fills the fields and sets Groups.ID and HSN.ID. After that each selector's
 * ReadData runs, and a false result marks the window through Invalidate. Save_Click sends every
 * value to ONEX.NEWEDITGOODSGROUP, takes a new record's ID from @NID and sets Params.Done so the
 * caller can tell the save succeeded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows.Input;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for NewEditGoodsGroup.xaml
    /// </summary>
    public partial class NewEditGoodsGroup
    {
        /// <summary>
        /// Shared with the caller: ID is read on load, and ID and Done are written back on a
        /// successful save.
        /// </summary>
        public IOParams Params;
        public NewEditGoodsGroup()
        {
            InitializeComponent();
            //Generic window properties must be set using this method call
            CommonProperties.SetWindowProperties(this);
        }

        //Executed when the window is loading
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Params.ID > 0)
                {
                    // Prefixes the window's current title, so a title X becomes "Edit X", or "New
                    // X" below.
                    Title = "Edit " + Title;
                    GetData();
                    // Runs after GetData has set Groups.ID and HSN.ID; for new groups neither
                    // ReadData call is made.
                    if (!Groups.ReadData())
                    {
                        this.Invalidate();
                    }
                    if (!HSN.ReadData())
                    {
                        this.Invalidate();
                    }
                }
                else
                {
                    Title = "New " + Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(Title);
            }
            Group.Focus();
        }

        //Get data for selected category
        public void GetData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                // Only these five columns are read; PARENT and HSN are cast to int, so a DBNull in
                // either throws and is reported by the catch.
                SqlCommand command = new SqlCommand("SELECT NAME, PARENT, DISPLAY, HSN, PICTURE FROM ONEX.GOODSGROUP WHERE ID = " + Params.ID.ToString() + ";", Conn);
                DataSet Data = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(Data, "T");
                DataTable Table = Data.Tables["T"];
                if (Table.Rows.Count == 1)
                {
                    Group.Text = (string)Table.Rows[0]["NAME"];
                    Groups.ID = (int)Table.Rows[0]["PARENT"];
                    HSN.ID = (int)Table.Rows[0]["HSN"];
                    // Only the exact string "Y" checks the box; "N", "y" or any other value leaves
                    // it unchecked.
                    Display.IsChecked = (string)Table.Rows[0]["DISPLAY"] == "Y" ? true : false;
                    Picture.Text = (string)Table.Rows[0]["PICTURE"];
                }
                else
                {
                    throw new DorlenoException("Selected category is not available now !");
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                Ex.ShowError(Title);
            }
            finally
            {
                // Runs even when GetConnection threw, in which case Conn is still null.
                ConnectionString.CloseConnection(Conn);
            }
        }

        //Close window when the mouse is up
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        //Close window without saving anything if user cancels an transaction
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //Save an category
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // When IsValid returns false nothing is saved and the window stays open.
            if (this.IsValid())
            {
                SqlConnection Conn = null;
                try
                {
                    // The name is validated and trimmed; if the result is empty, the error is
                    // raised before any connection is opened.
                    string GroupText = Group.Text.GetValidatedSQLText().Trim();
                    if (string.IsNullOrEmpty(GroupText))
                    {
                        throw new DorlenoException("Category name is empty !");
                    }
                    Conn = ConnectionString.GetConnection();
                    SqlCommand command = new SqlCommand("EXEC ONEX.NEWEDITGOODSGROUP @OPERATOR, @SESSION, @ID, @GROUPNAME, @PARENT, @DISPLAY, @HSN, @PICTURE, @NID OUTPUT; ", Conn);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@GROUPNAME", GroupText);
                    // Sends whatever Groups.ID and HSN.ID currently hold, so unchanged selectors
                    // keep the values loaded by GetData.
                    command.Parameters.AddWithValue("@PARENT", Groups.ID);
                    // IsChecked is a nullable bool, so an indeterminate state (null) is saved as
                    // "N", matching how GetData reads the flag back.
                    command.Parameters.AddWithValue("@DISPLAY", Display.IsChecked == true ? "Y" : "N");
                    command.Parameters.AddWithValue("@HSN", HSN.ID);
                    // The picture text is only trimmed; unlike the name, it does not go through
                    // GetValidatedSQLText.
                    command.Parameters.AddWithValue("@PICTURE", Picture.Text.Trim());
                    command.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                    command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    // Only a new record (ID 0) takes its ID from @NID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)command.Parameters["@NID"].Value;
                    }
                    // Set only after ExecuteNonQuery returns; an exception skips it, so the window
                    // stays open and focus returns to Group.
                    Params.Done = true;
                }
                catch (Exception Ex)
                {
                    Ex.ShowError(Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    Group.Focus();
                }
            }
        }
    }
}
