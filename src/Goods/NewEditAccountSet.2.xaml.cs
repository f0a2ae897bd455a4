/*
 * Creates or edits an account-set record: a name plus six linked IDs held by the SUI, DNI, CNI,
 * SUO, DNO and CNO controls. A positive Params.ID loads the row, then each control reads its own
 * data. Save runs a stored procedure that handles both cases and writes the new ID and a Done flag
 * back into Params for the caller.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditAccountSet : Window
    {
        /// <summary>
        /// Caller sets this before showing. ID 0 means new and a positive ID means edit. After a
        /// save, Done is true and ID holds the record's ID.
        /// </summary>
        public IOParams Params;
        //----
        public NewEditAccountSet()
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
                    Title = ("Edit " + Title);
                    // GetData catches its own errors, so the ReadData calls below still run even
                    // if loading failed.
                    GetData();
                    // Runs after GetData has set each control's ID. A false result invalidates the
                    // window, which Save_Click tests before saving.
                    if (!SUI.ReadData()) this.Invalidate();
                    if (!DNI.ReadData()) this.Invalidate();
                    if (!CNI.ReadData()) this.Invalidate();
                    if (!SUO.ReadData()) this.Invalidate();
                    if (!DNO.ReadData()) this.Invalidate();
                    if (!CNO.ReadData()) this.Invalidate();
                }
                else Title = ("New " + Title);
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, Title);
            }
            SetName.Focus();
        }
        /// <summary>
        /// Loads the name and six link IDs for Params.ID. Any failure invalidates the window and
        /// shows the error, and the connection is closed in every case.
        /// </summary>
        public void GetData()
        {
            SqlConnection Cn = null;
            try
            {
                Cn = ConnectionString.GetConnection();
                SqlCommand Cm = new SqlCommand("SELECT NAME, SUI, DNI, CNI, SUO, DNO, CNO FROM ONEX.ACCOUNTSET WHERE ID = @ID;", Cn);
                Cm.Parameters.AddWithValue("@ID", Params.ID);
                //----
                DataSet Ds = new DataSet(); SqlDataAdapter Da = new SqlDataAdapter(Cm);
                Da.Fill(Ds, "T"); DataTable Dt = Ds.Tables["T"];
                // Exactly one row is required. No row raises an error that the catch below turns
                // into an invalid window.
                if (Dt.Rows.Count == 1)
                {
                    // Direct casts throw on DBNull, and the catch below handles that. The record
                    // with ID 1 also has its name made read-only.
                    SetName.Text = (string)Dt.Rows[0]["NAME"];
                    SUI.ID = (int)Dt.Rows[0]["SUI"];
                    DNI.ID = (int)Dt.Rows[0]["DNI"];
                    CNI.ID = (int)Dt.Rows[0]["CNI"];
                    SUO.ID = (int)Dt.Rows[0]["SUO"];
                    DNO.ID = (int)Dt.Rows[0]["DNO"];
                    CNO.ID = (int)Dt.Rows[0]["CNO"];
                    //-----
                    if (Params.ID == 1) SetName.IsReadOnly = true;
                }
                else throw new DorlenoException("Selected Document to Account Links\nis not available now !");
            }
            catch (Exception x) { this.Invalidate(); ExceptionMessage.ShowError(x, this.Title); }
            finally { ConnectionString.CloseConnection(Cn); }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Cn = null;
                try
                {
                    // The text is passed through GetValidatedSQLText and trimmed, so
                    // whitespace-only input counts as empty.
                    string NAME = Utility.GetValidatedSQLText(SetName.Text).Trim();
                    if (string.IsNullOrEmpty(NAME)) throw new DorlenoException("Name is empty !");
                    //-----
                    Cn = ConnectionString.GetConnection();
                    // One procedure serves both modes: @ID 0 creates a record, and @NID returns
                    // its ID.
                    SqlCommand Cm = new SqlCommand("EXEC ONEX.NEWEDITACCOUNTSET @OPERATOR, @SESSION, @ID, @NAME, @SUI, @DNI, @CNI, @SUO, @DNO, @CNO, @NID OUTPUT; ", Cn);
                    Cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cm.Parameters.AddWithValue("@ID", Params.ID);
                    Cm.Parameters.AddWithValue("@NAME", NAME);
                    Cm.Parameters.AddWithValue("@SUI", SUI.ID);
                    Cm.Parameters.AddWithValue("@DNI", DNI.ID);
                    Cm.Parameters.AddWithValue("@CNI", CNI.ID);
                    Cm.Parameters.AddWithValue("@SUO", SUO.ID);
                    Cm.Parameters.AddWithValue("@DNO", DNO.ID);
                    Cm.Parameters.AddWithValue("@CNO", CNO.ID);
                    Cm.Parameters.Add("@NID", SqlDbType.Int);
                    Cm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    //-----
                    Cm.ExecuteNonQuery();
                    //-----
                    if (Params.ID == 0) Params.ID = (int)Cm.Parameters["@NID"].Value;
                    // Reached only when the procedure succeeds. On an edit, ID is unchanged. After
                    // the connection closes, Done decides between closing and refocusing the name.
                    Params.Done = true;
                }
                catch (Exception x) { ExceptionMessage.ShowError(x, Title); }
                finally { ConnectionString.CloseConnection(Cn); }
                //----
                if (Params.Done) Close(); else SetName.Focus();
            }
        }
    }
}
