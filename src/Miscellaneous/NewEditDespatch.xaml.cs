/*
 * Adds or edits one despatch address with its contact and tax details. On load, the read-only
 * country box is filled from the global settings. An existing record (Params.ID above zero) is
 * read by ID into every field, while a new one preselects the global default state. Save passes
 * all trimmed fields plus the selected state ID to one stored procedure that handles both insert
 * and update. For new records it copies the procedure's output key into Params, which the caller
 * must set before the window loads.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
    {
    public partial class NewEditDespatch : System.Windows.Window
        {
        /// <summary>
        /// A property here, unlike the fields in the sibling dialogs. ID selects edit or new, and
        /// Done tells the caller a save succeeded.
        /// </summary>
        public IOParams Params { get; set; }

        public NewEditDespatch()
            {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            }

        #region EVENTS
        private void Window_Loaded(object sender, RoutedEventArgs e)
            {
            try
                {
                // Country is display only: it is filled here in both modes and is never read back
                // or saved.
                Country.Text = Settings.Global.CountryName;
                if (Params.ID > 0)
                    {
                    Title = "Edit " + Title;
                    // ReadData catches its own errors, so the outer catch only sees failures
                    // raised before it.
                    ReadData();
                    }
                else
                    {
                    Title = "New " + Title;
                    // A new address starts on Settings.Global.StateId. ReadMemoryData(true) is
                    // called after every State.ID assignment, here and in ReadData, always in that
                    // order.
                    State.ID = Settings.Global.StateId;
                    State.ReadMemoryData(true);
                    }
                }
            catch (Exception Ex)
                {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
                }
            DespatchName.Focus();
            }
        #endregion 

        #region METHODS
        public void ReadData()
            {
            SqlConnection cn = null;
            try
                {
                cn = ConnectionString.GetConnection();
                SqlCommand Cm = new ("SELECT * FROM ONEX.DESPATCH WHERE ID = @ID", cn);
                Cm.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new ();
                SqlDataAdapter DA = new (Cm);
                DA.Fill(DS, "T");
                DataTable DT = DS.Tables["T"];
                // Exactly one row is required. Zero rows raise the not-available message through
                // the same catch, which marks the window invalid.
                if (DT.Rows.Count == 1)
                    {
                    DataRow Row = DT.Rows[0];
                    DespatchName.Text = (string)Row["NAME"];
                    Company.Text = (string)Row["COMPANY"];
                    AddressA.Text = (string)Row["ADDRESSA"];
                    AddressB.Text = (string)Row["ADDRESSB"];
                    City.Text = (string)Row["CITY"];
                    // STATE is read as an int into the selection box's ID, the same value Save
                    // later sends back as @STATE.
                    State.ID = (int)Row["STATE"];
                    State.ReadMemoryData(true);
                    Pin.Text = (string)Row["PIN"];
                    Phone.Text = (string)Row["PHONE"];
                    Mobile.Text = (string)Row["MOBILE"];
                    EMail.Text = (string)Row["EMAIL"];
                    Tin.Text = (string)Row["TIN"];
                    PAN.Text = (string)Row["PAN"];
                    }
                else
                    throw new DorlenoException("Selected Despatch Address is not available now !");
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
        private void Save_Click(object sender, RoutedEventArgs e)
            {
            if (WinExtension.IsValid(this))
                {
                SqlConnection cn = null;
                try
                    {
                    string Name = Utility.GetValidatedSQLText(DespatchName.Text).Trim();
                    // Only the name is required. The other text fields are sent even when trimming
                    // leaves them empty.
                    if (string.IsNullOrEmpty(Name))
                        throw new DorlenoException("Name is empty !");
                    cn = ConnectionString.GetConnection();
                    SqlCommand Cm = new ("EXEC ONEX.NEWEDITDESPATCH @OPERATOR, @SESSION, @ID, @NAME, @COMPANY, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @PIN, @PHONE, @MOBILE, @EMAIL, @TIN, @PAN, @NID OUTPUT;", cn);
                    Cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cm.Parameters.AddWithValue("@ID", Params.ID);
                    Cm.Parameters.AddWithValue("@NAME", Name);
                    Cm.Parameters.AddWithValue("@COMPANY", Utility.GetValidatedSQLText(Company.Text).Trim());
                    Cm.Parameters.AddWithValue("@ADDRESSA", Utility.GetValidatedSQLText(AddressA.Text).Trim());
                    Cm.Parameters.AddWithValue("@ADDRESSB", Utility.GetValidatedSQLText(AddressB.Text).Trim());
                    Cm.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(City.Text).Trim());
                    Cm.Parameters.AddWithValue("@STATE", State.ID);
                    Cm.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(Pin.Text).Trim());
                    Cm.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(Phone.Text).Trim());
                    Cm.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    Cm.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(EMail.Text).Trim());
                    Cm.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(Tin.Text).Trim());
                    Cm.Parameters.AddWithValue("@PAN", Utility.GetValidatedSQLText(PAN.Text).Trim());
                    Cm.Parameters.Add("@NID", SqlDbType.Int);
                    Cm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Cm.ExecuteNonQuery();
                    // For a new address, an @NID of 120 becomes Params.ID; an edit keeps its
                    // existing ID.
                    if (Params.ID == 0)
                        Params.ID = (int)Cm.Parameters["@NID"].Value;
                    // Set only after the procedure returns. Any error leaves Done at the caller's
                    // value, so the window stays open with focus on the name.
                    Params.Done = true;
                    }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
                finally { ConnectionString.CloseConnection(cn); }
                if (Params.Done) Close();
                else DespatchName.Focus();
                }
            }

        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }
        #endregion
        }
    }
