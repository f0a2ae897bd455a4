/*
 * Creates or edits a named account set made of six entity links and reports the outcome through
 * the caller's IOParams. A positive Params.ID means edit mode: GetData loads the name and the six
 * link IDs from ONEX.ACCOUNTSET, and then each selection box reads its own data. Save checks the
 * name, calls ONEX.NEWEDITACCOUNTSET, records the new ID for a fresh set and sets Done, which the
 * caller reads once the dialog closes. Failures are shown to the user, and a failed load
 * invalidates the window, which Save checks through IsValid.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditAccountSet : Window
    {
        /// <summary>
        /// Must be assigned before the window loads. ID 0 means a new set, and Done stays at the
        /// caller's value until a save succeeds.
        /// </summary>
        public IOParams Params;

        public NewEditAccountSet()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region WINDOW EVENTS

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Zero or a negative ID opens the dialog in new mode with the boxes left empty.
                if (Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    // GetData runs first so the six boxes hold the stored IDs before their
                    // ReadData calls. GetData handles its own errors, so the ReadData calls still
                    // run after a failed load.
                    GetData(); 
                    // Every box is read even if an earlier one fails, and any false result
                    // invalidates the window so Save is skipped.
                    if (!SUI.ReadData())
                    {
                        this.Invalidate();
                    }
                    if (!DNI.ReadData())
                    {
                        this.Invalidate();
                    }
                    if (!CNI.ReadData())
                    {
                        this.Invalidate();
                    }
                    if (!SUO.ReadData())
                    {
                        this.Invalidate();
                    }
                    if (!DNO.ReadData())
                    {
                        this.Invalidate();
                    }
                    if (!CNO.ReadData())
                    {
                        this.Invalidate();
                    }
                }
                else 
                {
                    this.Title = "New " + this.Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            SetName.Focus();
        }

        /// <summary>
        /// Exactly one row must match. Zero rows, several rows or a database error are shown here
        /// rather than thrown to the caller, and the window is invalidated.
        /// </summary>
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT NAME, SUI, DNI, CNI, SUO, DNO, CNO FROM ONEX.ACCOUNTSET WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");
                DataTable T = DS.Tables["T"];
                if (T.Rows.Count == 1)
                {
                    // Each column maps to the selection box with the same name.
                    SetName.Text = (string)T.Rows[0]["NAME"];
                    SUI.ID = (int)T.Rows[0]["SUI"];
                    DNI.ID = (int)T.Rows[0]["DNI"];
                    CNI.ID = (int)T.Rows[0]["CNI"];
                    SUO.ID = (int)T.Rows[0]["SUO"];
                    DNO.ID = (int)T.Rows[0]["DNO"];
                    CNO.ID = (int)T.Rows[0]["CNO"];
                    // The set with ID 1 has its name locked, while its six links stay editable.
                    if (Params.ID == 1)
                    {
                        SetName.IsReadOnly = true;
                    }
                }
                else
                {
                    throw new DorlenoException("Selected Document to Account Links\nis not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs on every path, including when GetConnection failed and Connection is still
                // null.
                ConnectionString.CloseConnection(Connection);
            }
        }

        #endregion

        #region BUTTON/FIXED_BUTTON EVENTS

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Save is skipped entirely when the window is invalid. Otherwise the name is checked
        /// before any connection is opened, and the dialog stays open on any error.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    // Trimming happens after validation, so a name of only spaces, such as "   ",
                    // becomes empty and is rejected.
                    string Name = Utility.GetValidatedSQLText(SetName.Text).Trim();
                    if (string.IsNullOrEmpty(Name))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITACCOUNTSET @OPERATOR, @SESSION, @ID, @NAME, @SUI, @DNI, @CNI, @SUO, @DNO, @CNO, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // @ID carries 0 for a new set, and @NID is read back only in that case.
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@NAME", Name);
                    Command.Parameters.AddWithValue("@SUI", SUI.ID);
                    Command.Parameters.AddWithValue("@DNI", DNI.ID);
                    Command.Parameters.AddWithValue("@CNI", CNI.ID);
                    Command.Parameters.AddWithValue("@SUO", SUO.ID);
                    Command.Parameters.AddWithValue("@DNO", DNO.ID);
                    Command.Parameters.AddWithValue("@CNO", CNO.ID);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // An existing set keeps its ID; only a new set takes the output value.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // Done decides the outcome: a successful save closes the dialog, and a failure
                // keeps it open with focus on the name.
                if (Params.Done) { this.Close(); } else { SetName.Focus(); }
            }
        }
        #endregion
    }
}
