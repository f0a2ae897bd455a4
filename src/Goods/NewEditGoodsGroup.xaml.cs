/*
 * Shows a modal form that creates or edits a goods category with a name, a parent category, an HSN
 * selection, a display flag and a picture text. When Params.ID is positive, Window_Loaded calls
 * GetData to load the row and then asks both selection boxes to ReadData. Save_Click passes the
 * fields to ONEX.NEWEDITGOODSGROUP, stores the returned number in Params.ID for a new category and
 * sets Params.Done, which decides whether the window closes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class NewEditGoodsGroup : Window
    {
        /// <summary>
        /// Supplied by the caller. ID 0 means a new category, and after a save ID and Done carry
        /// the result back.
        /// </summary>
        public IOParams Params;

        public NewEditGoodsGroup()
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
                    this.Title = "Edit " + this.Title;

                    // GetData sets Groups.ID and HSN.ID, so it must run before the two ReadData
                    // calls.
                    GetData();

                    // A false result from either box invalidates the form but does not stop the
                    // load.
                    if (!this.Groups.ReadData())
                    {
                        this.Invalidate();
                    }

                    if (!this.HSN.ReadData())
                    {
                        this.Invalidate();
                    }
                }
                else
                {
                    // A new category skips loading, so both selection boxes keep the state they
                    // start with.
                    this.Title = "New " + this.Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            this.Group.Focus();
        }

        public void GetData()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand cmd = new("SELECT NAME, PARENT, DISPLAY, HSN, PICTURE FROM ONEX.GOODSGROUP WHERE ID = " + Params.ID.ToString() + ";", Connection);

                DataSet DataSet = new();
                SqlDataAdapter DataAdapter = new(cmd);
                DataAdapter.Fill(DataSet, "T");

                DataTable dt = DataSet.Tables["T"];

                if (dt.Rows.Count == 1)
                {
                    this.Group.Text = (string)dt.Rows[0]["NAME"];
                    // Only IDs are set here, and the boxes are read afterwards in Window_Loaded.
                    this.Groups.ID = (int)dt.Rows[0]["PARENT"];
                    this.HSN.ID = (int)dt.Rows[0]["HSN"];
                    // The flag is stored as text, and only "Y" checks the box. Any other value
                    // clears it.
                    this.Display.IsChecked = (((string)dt.Rows[0]["DISPLAY"] == "Y") ? true : false);
                    this.Picture.Text = (string)dt.Rows[0]["PICTURE"];
                }
                else
                {
                    // Caught just below, which invalidates the form and shows the message.
                    throw new DorlenoException("Selected category is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            base.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection connection = null;

                try
                {
                    // Trim runs after the validation call, so a name made only of spaces is
                    // rejected below. That exception is caught in this method, so nothing is sent.
                    string Name = Utility.GetValidatedSQLText(this.Group.Text).Trim();

                    if (string.IsNullOrEmpty(Name))
                    {
                        throw new DorlenoException("Category name is empty !");
                    }

                    connection = ConnectionString.GetConnection();
                    SqlCommand cmd = new("EXEC ONEX.NEWEDITGOODSGROUP @OPERATOR, @SESSION, @ID, @GROUPNAME, @PARENT, @DISPLAY, @HSN, @PICTURE, @NID OUTPUT; ", connection);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@GROUPNAME", Name);
                    cmd.Parameters.AddWithValue("@PARENT", this.Groups.ID);
                    // Unchecked and indeterminate (null) both save as "N", which matches the "Y"
                    // test in GetData.
                    cmd.Parameters.AddWithValue("@DISPLAY", (this.Display.IsChecked.GetValueOrDefault() ? "Y" : "N"));
                    cmd.Parameters.AddWithValue("@HSN", this.HSN.ID);
                    // The picture text is only trimmed before it is sent.
                    cmd.Parameters.AddWithValue("@PICTURE", this.Picture.Text.Trim());
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    // An edit keeps its ID, and only a new category takes the number returned in
                    // @NID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(connection);
                }

                // Checked after the connection closes. If the save failed, the form stays open
                // with focus back on the name.
                if (Params.Done)
                {
                    base.Close();
                }
                else
                {
                    this.Group.Focus();
                }
            }
        }
    }
}
