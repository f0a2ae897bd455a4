/*
 * Shows one saved short address, read from ONEX.SHORTADDRESS by Params.ID, and saves changes
 * through the ONEX.SHORTADDRESSWRITE procedure. For the home country (Settings.Global.CountryId)
 * the state is picked with the State selector. For any other country the state is typed into
 * StateName, and the caption comes from that country's StateType. Copy and Paste move every field
 * through the static StickyBoard, so an address copied in one window can be pasted into another.
 * Params must be set before the window loads, and when Params.IsReadOnly is true the inputs are
 * disabled and only OK remains.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using static System.Collections.Specialized.BitVector32;

namespace Dorleno.Miscellaneous
{
    public partial class ShortAddress : Window
    {
        /// <summary>
        /// Must be assigned before the window loads; its ID selects the record, and Done is set
        /// after a successful save.
        /// </summary>
        public IOParams Params = null;
        /// <summary>
        /// Becomes true at the end of Window_Loaded, and Country_Changed does nothing until then,
        /// so the state loaded from the record is not reset while the form is being filled.
        /// </summary>
        public bool Started = false;
        public ShortAddress()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // ReadData shows its own errors, so the State and Country selectors still read
                // their data after a failed record read.
                ReadData();
                State.ReadData();
                Country.ReadData();
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, this.Title);
            }
            // Started is set even when loading failed, so later country changes are still handled.
            Started = true;
            // In read-only mode the inputs are disabled and the copy, paste, cancel and save
            // controls are hidden, which leaves OK as the only way to close.
            if (Params.IsReadOnly)
            {
                InputGrid.IsEnabled = false;
                CopyView.Visibility = Visibility.Hidden;
                PasteView.Visibility = Visibility.Hidden;
                CancelButton.Visibility = Visibility.Hidden;
                SaveButton.Visibility = Visibility.Hidden;
                OKButton.Visibility = Visibility.Visible;
            }
            ShortName.Focus();
        }
        /// <summary>
        /// Uses the open connection passed in by ReadData or Country_Changed to look up the
        /// selected country and show its state type as the state caption; lookup errors are shown
        /// here and are not passed on to the caller.
        /// </summary>
        public void GetStateType(SqlConnection Connection)
        {
            try
            {
                Dorleno.Country c = Dorleno.Country.GetCountry(Country.ID, Connection);
                StateCaption.Text = c.StateType;
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, this.Title);
            }
        }
        /// <summary>
        /// Only one of the two overlapping controls in row 5 is visible at a time; for example,
        /// when Country.ID equals Settings.Global.CountryId the State selector shows and StateName
        /// hides, and for any other country it is the reverse.
        /// </summary>
        public void SetStateVisibility()
        {
            if (Country.ID != Settings.Global.CountryId)
            {
                StateName.Visibility = Visibility.Visible;
                State.Visibility = Visibility.Hidden;
            }
            else
            {
                State.Visibility = Visibility.Visible;
                StateName.Visibility = Visibility.Hidden;
            }
        }
        public void ReadData()
        {
            SqlConnection oCon = null;
            try
            {
                oCon = ConnectionString.GetConnection();
                string strQuery = "SELECT * FROM ONEX.SHORTADDRESS WHERE ID = @ID;";
                SqlCommand cmd = new SqlCommand(strQuery, oCon);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                // Any row count other than exactly one, including none, raises the "not available"
                // error, which the catch below shows.
                if (dt.Rows.Count == 1)
                {
                    DataRow row = dt.Rows[0];
                    ShortName.Text = (string)row["NAME"];
                    Company.Text = (string)row["COMPANY"];
                    AddressA.Text = (string)row["ADDRESSA"];
                    AddressB.Text = (string)row["ADDRESSB"];
                    City.Text = (string)row["CITY"];
                    State.ID = (int)row["STATE"];
                    StateName.Text = (string)row["STATENAME"];
                    Country.ID = (int)row["COUNTRY"];
                    Pin.Text = (string)row["PIN"];
                    Phone.Text = (string)row["PHONE"];
                    Mobile.Text = (string)row["MOBILE"];
                    EMail.Text = (string)row["EMAIL"];
                    // The caption and the visibility are set only after Country.ID has been filled
                    // from the row, because both depend on it.
                    GetStateType(oCon);
                    SetStateVisibility();
                }
                else
                {
                    throw new DorlenoException("Address is not available now !");
                }
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally 
            {
                // The connection is closed after the read whether it succeeded or failed.
                ConnectionString.CloseConnection(oCon);
            }
        }
        /// <summary>
        /// Each text field is trimmed before it is stored; State and Country are stored as IDs.
        /// </summary>
        public void CopyAddress()
        {
            StickyBoard.Name = ShortName.Text.Trim();
            StickyBoard.Company = Company.Text.Trim();
            StickyBoard.Ada = AddressA.Text.Trim();
            StickyBoard.Adb = AddressB.Text.Trim();
            StickyBoard.City = City.Text.Trim();
            StickyBoard.State = State.ID;
            StickyBoard.StateName = StateName.Text.Trim();
            StickyBoard.Country = Country.ID;
            StickyBoard.Pin = Pin.Text.Trim();
            StickyBoard.Phone = Phone.Text.Trim();
            StickyBoard.Mobile = Mobile.Text.Trim();
            StickyBoard.eMail = EMail.Text.Trim();
        }
        public void PasteAddress()
        {
            ShortName.Text = StickyBoard.Name;
            Company.Text = StickyBoard.Company;
            AddressA.Text = StickyBoard.Ada;
            AddressB.Text = StickyBoard.Adb;
            City.Text = StickyBoard.City;
            State.ID = StickyBoard.State;
            // A State of 0 means no state is selected, as Country_Changed sets for foreign
            // countries, so the selector reads its data only for a real ID.
            if(StickyBoard.State > 0)
            {
                State.ReadData();
            }
            StateName.Text = StickyBoard.StateName;
            Country.ID = StickyBoard.Country;
            // Country is always read again, since every pasted address carries a country ID.
            Country.ReadData();
            Pin.Text = StickyBoard.Pin;
            Phone.Text = StickyBoard.Phone;
            Mobile.Text = StickyBoard.Mobile;
            EMail.Text = StickyBoard.eMail;
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Country_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SqlConnection oCon = null;
                try
                {
                    oCon = ConnectionString.GetConnection();
                    // The state caption is refreshed from the newly chosen country before the
                    // state fields are reset.
                    GetStateType(oCon);
                    if (Country.ID != Settings.Global.CountryId)
                    {
                        // A foreign country clears the selected state, leaving StateName free for
                        // typed text.
                        State.ID = 0;
                        State.EntityName = "";
                    }
                    else
                    {
                        // Switching back to the home country clears the typed state name and
                        // preselects the global default state.
                        StateName.Text = "";
                        State.ID = Settings.Global.StateId;
                        State.EntityName = Settings.Global.StateName;
                    }
                    SetStateVisibility();
                }
                catch (Exception E)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(E, this.Title);
                }
                finally
                { 
                    ConnectionString.CloseConnection(oCon); 
                }
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection oCon = null;
                try
                {
                    string NAME = Utility.GetValidatedSQLText(ShortName.Text).Trim();
                    // The name is checked after validation and trimming, so a name made only of
                    // spaces is rejected before any connection opens.
                    if(string.IsNullOrEmpty(NAME))
                        throw new DorlenoException("Name is empty !");
                    oCon = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.SHORTADDRESSWRITE @OPERATOR, @SESSION, @ID, @NAME, @COMPANY, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @STATENAME, @COUNTRY, @PIN, @PHONE, @MOBILE, @EMAIL;", oCon);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // Params.ID identifies the record that is written.
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", NAME);
                    cmd.Parameters.AddWithValue("@COMPANY", Utility.GetValidatedSQLText(Company.Text).Trim());
                    cmd.Parameters.AddWithValue("@ADDRESSA", Utility.GetValidatedSQLText(AddressA.Text).Trim());
                    cmd.Parameters.AddWithValue("@ADDRESSB", Utility.GetValidatedSQLText(AddressB.Text).Trim());
                    cmd.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(City.Text).Trim());
                    // State and Country are sent as IDs and StateName as text; both state values
                    // are written whichever control is visible.
                    cmd.Parameters.AddWithValue("@STATE", State.ID);
                    cmd.Parameters.AddWithValue("@STATENAME", Utility.GetValidatedSQLText(StateName.Text).Trim());
                    cmd.Parameters.AddWithValue("@COUNTRY", Country.ID);
                    cmd.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(Pin.Text).Trim());
                    cmd.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(Phone.Text).Trim());
                    cmd.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    cmd.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(EMail.Text).Trim());
                    cmd.ExecuteNonQuery();
                    // Done is set only after ExecuteNonQuery returns without error, so a failed
                    // save does not set it.
                    Params.Done = true;
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(oCon);
                }
                // On success the window closes; otherwise focus returns to the name so the user
                // can correct the entry and save again.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    ShortName.Focus();
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Copy_Address(object sender, MouseButtonEventArgs e)
        {
            CopyAddress();
        }

        private void Paste_Address(object sender, MouseButtonEventArgs e)
        {
            PasteAddress();
        }
    }
}
