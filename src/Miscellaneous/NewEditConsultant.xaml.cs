/*
 * Adds or edits one consultant record. When the caller's Params.ID is above zero, the row is read
 * by ID into the form; otherwise the form starts blank with Active checked. Saving runs one stored
 * procedure for both cases, passing the operator, the session and the trimmed fields. For a new
 * record it copies the generated ID back into Params. Params must be assigned before the window
 * loads, and Params.Done tells the caller whether a save went through.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
    {
    public partial class NewEditConsultant : System.Windows.Window
        {
        /// <summary>
        /// Shared with the caller: ID above zero means edit and zero means new, and on a new save
        /// it receives the generated key; Done reports a completed save.
        /// </summary>
        public IOParams Params;
        
        public NewEditConsultant()
            {
            InitializeComponent();
            CommonProperties.SetWindowProperties (this);
            }

        #region EVENTS
        private void Window_Loaded(object sender, RoutedEventArgs e)
            {
            try
                {
                // The XAML title is prefixed, so an existing record shows "Edit Consultant" and a
                // new one shows "New Consultant". Later error messages use this prefixed title.
                if (Params.ID > 0)
                    {
                    Title = "Edit " + Title;
                    GetData();
                    }
                else
                    {
                    Title = "New " + Title;
                    }
                // The profession caption and box start collapsed in the XAML and are shown for
                // every Settings.Delivery value except "D". The value is still loaded and saved
                // while hidden.
                if (Settings.Delivery != "D")
                    PCaption.Visibility = Profession.Visibility = Visibility.Visible;
                }
            catch (Exception Ex)
                {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
                }
            Consultant.Focus();
            }
        #endregion


        #region METHODS
        public void GetData()
            {
            SqlConnection cn = null;
            try
                {
                cn = ConnectionString.GetConnection();
                SqlCommand Cm = new ("SELECT * FROM ONEX.CONSULTANT WHERE ID = @ID;", cn);
                Cm.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new ();
                SqlDataAdapter DA = new (Cm);
                DA.Fill(DS, "T");
                DataTable DT = DS.Tables["T"];
                // Zero or several rows are reported through the same catch as a database error,
                // which also marks the window invalid.
                if (DT.Rows.Count == 1)
                    {
                    Consultant.Text = (string)DT.Rows[0]["NAME"];
                    Profession.Text = (string)DT.Rows[0]["PROFESSION"];
                    Active.IsChecked = (string)DT.Rows[0]["ACTIVE"] == "Y" ? true : false;
                    }
                else
                    throw new DorlenoException("Selected Consultant is not available now !");
                }
            catch (Exception Ex)
                {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
                }
            finally
                {
                ConnectionString.CloseConnection(cn);
                }
            }
        #endregion

        #region CONTROL EVENTS
        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }
        private void Save_Click(object sender, RoutedEventArgs e)
            {
            if (WinExtension.IsValid(this))
                {
                SqlConnection cn = null;
                try
                    {
                    string Name = Utility.GetValidatedSQLText(Consultant.Text).Trim();
                    // Checked after trimming and before a connection opens, so a blank name never
                    // reaches the database.
                    if (string.IsNullOrEmpty(Name))
                        throw new DorlenoException("Name is empty !");
                    cn = ConnectionString.GetConnection();
                    SqlCommand Cm = new ("EXEC ONEX.NEWEDITCONSULTANT @OPERATOR, @SESSION, @ID, @NAME, @PROFESSION, @ACTIVE, @NID OUTPUT; ", cn);
                    Cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cm.Parameters.AddWithValue("@ID", Params.ID);
                    Cm.Parameters.AddWithValue("@NAME", Name);
                    Cm.Parameters.AddWithValue("@PROFESSION", Utility.GetValidatedSQLText(Profession.Text).Trim());
                    Cm.Parameters.AddWithValue("@ACTIVE", Active.IsChecked.Value ? "Y" : "N");
                    Cm.Parameters.Add("@NID", SqlDbType.Int);
                    Cm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Cm.ExecuteNonQuery();
                    // Only a new record takes the output key: saving with ID 0 and an @NID of 57
                    // leaves Params.ID at 57, while an edit keeps its ID.
                    if (Params.ID == 0)
                        Params.ID = (int)Cm.Parameters["@NID"].Value;
                    // Set only after the procedure returns without error. On failure Done keeps
                    // the caller's value, the message is shown and focus returns to the name box.
                    Params.Done = true;
                    }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
                finally { ConnectionString.CloseConnection(cn); }
                if (Params.Done) Close();
                else Consultant.Focus();
                }
            }
        #endregion
        }
    }
