/*
 * Shows and edits one stored short address, chosen by Params.ID, which the caller must set along
 * with IsReadOnly before the window loads. Loading reads the ONEX.SHORTADDRESS row into the fields
 * and looks up the country's label for its state level. It then shows a State picker for the home
 * country in Settings.Global, or a free-text state name for any other country. Copy and paste move
 * all fields through the shared StickyBoard, so an address can be carried between windows. Save
 * writes every field through ONEX.SHORTADDRESSWRITE and sets Params.Done to tell the caller a
 * change was stored.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Miscellaneous
{
    public partial class ShortAddress : Window
    {
        /// <summary>
        /// Supplied by the caller: ID selects the row to show and save, IsReadOnly locks the form,
        /// and Done becomes true after a successful save.
        /// </summary>
        public IOParams            Params;
        
        /// <summary>
        /// Stays false until Window_Loaded has filled the fields, so Country_Changed ignores
        /// changes raised while the stored country is being loaded.
        /// </summary>
        public bool                Started;
                
        public ShortAddress()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) 
        {
            try
            {
                // ReadData catches its own errors, so this catch covers failures in the State and
                // Country lookups.
                ReadData();
                State.ReadData();
                Country.ReadData();
            }
            catch(Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Set even when loading failed, so country changes are handled from here on.
            Started = true;

            // Read-only mode disables all input and replaces Save, Cancel, copy and paste with a
            // single OK button.
            if(Params.IsReadOnly)
            {
                InputGrid.IsEnabled = false;
                CopyView.Visibility = Visibility.Collapsed;
                PasteView.Visibility = Visibility.Collapsed;
                CancelButton.Visibility = Visibility.Collapsed;
                SaveButton.Visibility = Visibility.Collapsed;
                OKButton.Visibility = Visibility.Visible;
            }

            ShortName.Focus();
        }

        /// <summary>
        /// Uses the caller's open connection and leaves closing it to the caller; a failed lookup
        /// is shown and marks the window invalid, but the caller carries on.
        /// </summary>
        public void GetStateType(SqlConnection Connection)
        {
          try
          {
              Country TheCountry = Dorleno.Country.GetCountry(Country.ID, Connection, null);
              StateCaption.Text = TheCountry.StateType;
          }
          catch(Exception Ex)
          {
              this.Invalidate();
              ExceptionMessage.ShowError(Ex, this.Title);
          }
        }

        /// <summary>
        /// The home country uses the State picker by ID, and any other country uses the free-text
        /// StateName box; exactly one of the two is visible.
        /// </summary>
        public void SetStateVisibility()
        {
            if (Country.ID != Settings.Global.CountryId)
            {
                StateName.Visibility = Visibility.Visible;
                State.Visibility = Visibility.Collapsed;
            }
            else
            {
                State.Visibility = Visibility.Visible;
                StateName.Visibility = Visibility.Collapsed;
            }
        }

        public void ReadData()
        {
          SqlConnection Connection = null;
          try
          {
            Connection = ConnectionString.GetConnection();

            string SQLText = "SELECT * FROM ONEX.SHORTADDRESS " +
                                    "WHERE ID = " + Params.ID.ToString() + ";";
            
            SqlCommand Command = new SqlCommand(
                                 SQLText,
                                 Connection);

            DataSet set = new DataSet();
            SqlDataAdapter adpt = new SqlDataAdapter(Command); 
            adpt.Fill(set, "T");
            DataTable Table = set.Tables["T"]; 
            // Exactly one row must match; zero rows throws "Address is not available now !", which
            // is caught below and shown.
            if (Table.Rows.Count == 1)
            {
                DataRow      Row = (DataRow)Table.Rows[0];
                
                // Each column is cast directly, so every one must hold a non-null value of the
                // matching type.
                ShortName.Text = (string)Row["NAME"];
                Company.Text = (string)Row["COMPANY"];
                AddressA.Text = (string)Row["ADDRESSA"];
                AddressB.Text = (string)Row["ADDRESSB"];
                City.Text = (string)Row["CITY"];
                State.ID = (int)Row["STATE"];
                StateName.Text = (string)Row["STATENAME"];
                Country.ID = (int)Row["COUNTRY"];
                Pin.Text = (string)Row["PIN"];
                Phone.Text = (string)Row["PHONE"];
                Mobile.Text = (string)Row["MOBILE"];
                EMail.Text = (string)Row["EMAIL"];

                // Runs after Country.ID is filled, so the caption and the visible state control
                // match the stored country.
                GetStateType(Connection);
                SetStateVisibility();
            }
            else
              throw new DorlenoException("Address is not available now !");
          }
          catch(Exception Ex)
          {
              this.Invalidate();
              ExceptionMessage.ShowError(Ex, this.Title);
          }
          finally
          {
              ConnectionString.CloseConnection(Connection);
          }
        }

        public void   CopyAddress()
        {
          // All text fields are trimmed before they are stored; state and country are copied as
          // IDs.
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

        public void   PasteAddress()
        {
          ShortName.Text = StickyBoard.Name;
          Company.Text = StickyBoard.Company;
          AddressA.Text = StickyBoard.Ada;
          AddressB.Text = StickyBoard.Adb;
          City.Text = StickyBoard.City;
          State.ID = StickyBoard.State;
          // The State control is reloaded only for a positive ID, while Country is always reloaded
          // after its ID is set.
          if(StickyBoard.State > 0)
            State.ReadData();  
          StateName.Text = StickyBoard.StateName; 
          Country.ID = StickyBoard.Country;
          Country.ReadData();
          Pin.Text = StickyBoard.Pin;
          Phone.Text = StickyBoard.Phone;
          Mobile.Text = StickyBoard.Mobile;
          EMail.Text = StickyBoard.eMail;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Country_Changed(object sender, RoutedEventArgs e) 
        {
            if (Started)
            {
                SqlConnection Connection = null;
                try
                {
                    Connection = ConnectionString.GetConnection();

                    GetStateType(Connection);

                    // Moving to another country clears the picked state. Moving back to the home
                    // country clears the typed name and restores the default state from
                    // Settings.Global.
                    if (Country.ID != Settings.Global.CountryId)
                    {
                        State.ID = 0;
                        State.EntityName = "";
                    }
                    else
                    {
                        StateName.Text = ""; 
                        State.ID = Settings.Global.StateId;
                        State.EntityName = Settings.Global.StateName;
                    }
                    SetStateVisibility();
                }
                catch(Exception Ex)
                {
                    this.Invalidate(); 
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
          if(this.IsValid())
          {
            SqlConnection Connection = null;
            try
            {
                // The name passes through GetValidatedSQLText and is trimmed before the empty
                // check, so a name of only spaces is refused.
                string  FieldName = Utility.GetValidatedSQLText(ShortName.Text).Trim();
                if(string.IsNullOrEmpty(FieldName))
                    throw new DorlenoException("Name is empty !");

                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("EXEC ONEX.SHORTADDRESSWRITE @OPERATOR, " +
                                                         "@SESSION, " +
                                                         "@ID, " +
                                                         "@NAME, " +
                                                         "@COMPANY, " +
                                                         "@ADDRESSA, " +
                                                         "@ADDRESSB, " +
                                                         "@CITY, " +
                                                         "@STATE, " +
                                                         "@STATENAME, " +
                                                         "@COUNTRY, " +
                                                         "@PIN, " +
                                                         "@PHONE, " +
                                                         "@MOBILE, " +
                                                         "@EMAIL;",
                                                     Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // Params.ID tells the procedure which row to write.
                Command.Parameters.AddWithValue("@ID", Params.ID);
                Command.Parameters.AddWithValue("@NAME", FieldName);
                Command.Parameters.AddWithValue("@COMPANY", Utility.GetValidatedSQLText(Company.Text).Trim());
                Command.Parameters.AddWithValue("@ADDRESSA", Utility.GetValidatedSQLText(AddressA.Text).Trim());
                Command.Parameters.AddWithValue("@ADDRESSB", Utility.GetValidatedSQLText(AddressB.Text).Trim());
                Command.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(City.Text).Trim());
                Command.Parameters.AddWithValue("@STATE", State.ID);
                Command.Parameters.AddWithValue("@STATENAME", Utility.GetValidatedSQLText(StateName.Text).Trim());
                Command.Parameters.AddWithValue("@COUNTRY", Country.ID);
                Command.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(Pin.Text).Trim());
                Command.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(Phone.Text).Trim());
                Command.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                Command.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(EMail.Text).Trim());
                Command.ExecuteNonQuery();
                
                // Reached only if ExecuteNonQuery did not throw, so Done marks an address that was
                // stored.
                Params.Done = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // A successful save closes the window; after a failure the form stays open with focus
            // on the name.
            if(Params.Done)
              this.Close();
            else
              ShortName.Focus();
          }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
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
