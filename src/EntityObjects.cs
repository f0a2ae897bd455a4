/*
 * Loads a customer account from the ONEX tables, together with one billing (POS) address and one
 * shipping address, into three objects that share one EntityObjects hub, and then pushes that data
 * into the panels of a GenBox. AccountObject.ReadAccount is the entry point. It clears the GenBox
 * account, bill-to and ship-to state, reads the ACCOUNT and ACCOUNTINFO rows, and then fills the
 * BillToObject and ShipToObject siblings through the shared back-reference. Only after a fully
 * successful read does it ask the panels to read the new data, and the bill-to step ends by
 * choosing a supply type. The static helpers run single-value lookups on the caller's connection,
 * joining the caller's transaction when one is given.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Controls;

using Dorleno.Documents;
namespace Dorleno
{
    /// <summary>
    /// Hub that owns the account, bill-to and ship-to objects and the GenBox they write into. Each
    /// child keeps a reference back to it, so the Country and GenBox set here are what every child
    /// sees.
    /// </summary>
    public class EntityObjects
    {
        public AccountObject Account { get; set; }
        public BillToObject BillTo { get; set; }
        public ShipToObject ShipTo { get; set; }
        /// <summary>
        /// Starts as Settings.Country. ReadAccount resets it to that value on every call and
        /// replaces it only when the account's country differs from Settings.CountryId.
        /// </summary>
        public Country Country { get; set; }
        public GenBox GenBox { get; set; }

        /// <summary>
        /// The child objects are built before GenBox is assigned. Their constructors only store
        /// this reference, so they must not reach for GenBox while being constructed.
        /// </summary>
        public EntityObjects(GenBox genBox)
        {
            Account = new AccountObject(this);
            BillTo = new BillToObject(this);
            ShipTo = new ShipToObject(this);

            Country = Settings.Country;
            this.GenBox = genBox;
        }

        /// <summary>
        /// Clears account-level data in GenBoxSupport and the address and general panels.
        /// ReadAccount calls this before any query, so a rejected account leaves these panels
        /// cleared rather than showing the previous account.
        /// </summary>
        public void ResetAccountData()
        {
            GenBoxSupport.ResetAccountData(GenBox);
            GenBox.AddressPanel.ResetAccountData();
            GenBox.GeneralPanel.ResetAccountData();
        }

        /// <summary>
        /// Zero in GenBox.BillTo stands for no billing address; ReadAccount later writes the real
        /// ID only after every read has succeeded.
        /// </summary>
        public void ResetBillToData()
        {
            GenBox.BillTo = 0;
            GenBox.AddressPanel.ResetBillToData();
        }

        /// <summary>
        /// Same pattern as the bill-to reset, but on the delivery panel, with GenBox.ShipTo set to
        /// zero.
        /// </summary>
        public void ResetShipToData()
        {
            GenBox.ShipTo = 0;
            GenBox.DeliveryPanel.ResetShipToData();
        }

        /// <summary>
        /// Fans the freshly loaded account out to GenBoxSupport and four panels. ReadAccount calls
        /// it only when IsValid is true, before the bill-to and ship-to reads.
        /// </summary>
        public void ReadAccountData()
        {
            GenBoxSupport.ReadAccountData(GenBox);
            GenBox.AddressPanel.ReadAccountData();
            GenBox.DeliveryPanel.ReadAccountData();
            GenBox.GeneralPanel.ReadAccountData();
            GenBox.NarrationPanel.ReadAccountData();
        }

        /// <summary>
        /// SetSupplyType runs last because it reads GenBox.State and the account's IsForeign and
        /// PartyType, so it sees whatever state GenBox holds after the bill-to reads above.
        /// </summary>
        public void ReadBillToData()
        {
            GenBoxSupport.ReadBillToData(GenBox);
            GenBox.AddressPanel.ReadBillToData();
            GenBox.DeliveryPanel.ReadBillToData();

            SetSupplyType();
        }

        /// <summary>
        /// A ship-to change touches only the delivery panel; the supply type is not recomputed
        /// here.
        /// </summary>
        public void ReadShipToData() { GenBox.DeliveryPanel.ReadShipToData(); }

        /// <summary>
        /// Chooses the SupplyTypes entry by matching its ID and selecting its position, not by
        /// assigning an ID. Tourist is cleared first, so only the domestic DEX branch can leave it
        /// checked. When no matching entry exists, SelectedIndex keeps its previous value.
        /// </summary>
        public void SetSupplyType()
        {
            GenBox.TaxPanel.Tourist.IsChecked = false;

            if(GenBox.EntityObjects.Account.IsForeign)
            {
                for(int i=0; i < Settings.Global.SupplyTypes.Count; i++)
                {
                    if(Settings.Global.SupplyTypes[i].ID == (int)SupplyTypeID.EXPORT)
                    {
                        GenBox.SupplyTypes.SelectedIndex = i;
                        break;
                    }
                }

                // ToUpper makes the country-name match case-insensitive, so "India" and "india"
                // both take this branch.
                if (Settings.Global.CountryName.ToUpper() == "INDIA")
                {
                    // The loop has no break, so if several states carry Code "96", ReadData runs
                    // for each of them and the last match is the one left in GenBox.State.
                    foreach (Dorleno.State state in GeneralLists.States)
                    {
                        if (state.Code == "96")
                        {
                            GenBox.State.ID = state.ID;
                            GenBox.State.ReadData();
                        }
                    }
                }
            }
            else
            {
                // SEZ and SEZD parties get the SEZ entry and return at once. The state comparison
                // and the DEX check below are skipped, so Tourist stays unchecked.
                if (GenBox.EntityObjects.Account.PartyType == "SEZ" || GenBox.EntityObjects.Account.PartyType == "SEZD")
                {
                    for (int i = 0; i < Settings.Global.SupplyTypes.Count; i++)
                    {
                        if (Settings.Global.SupplyTypes[i].ID == (int)SupplyTypeID.SEZ)
                        {
                            GenBox.SupplyTypes.SelectedIndex = i;
                            return;
                        }
                    }
                    return;
                }

                // Worked example: with GenBox.State.ID 7 and Settings.StateId 7 the type is
                // INTRASTATE; with a state ID of 9 it becomes INTERSTATE.
                SupplyTypeID type = SupplyTypeID.INTRASTATE;
                if (GenBox.State.ID != Settings.StateId)
                    type = SupplyTypeID.INTERSTATE;
                else
                    type = SupplyTypeID.INTRASTATE;

                for (int i = 0; i < Settings.Global.SupplyTypes.Count; i++)
                {
                    if (Settings.Global.SupplyTypes[i].ID == (int)type)
                    {
                        GenBox.SupplyTypes.SelectedIndex = i;
                        break;
                    }
                }

                // Only a domestic, non-SEZ account with PartyType "DEX" ends with Tourist checked.
                if (GenBox.EntityObjects.Account.PartyType == "DEX")
                {
                    GenBox.TaxPanel.Tourist.IsChecked = true;
                }
                else
                {
                    GenBox.TaxPanel.Tourist.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// ExecuteScalar yields null when no row matches, and the string cast accepts that. Both a
        /// missing row and an empty name come back as "", never null.
        /// </summary>
        public static string GetPaymentTerm(int id, SqlConnection Connection, SqlTransaction ReadTransaction = null)
        {
            string Str = "SELECT NAME FROM ONEX.PAYMENTTERM WHERE ID = @ID";
            SqlCommand Command = new SqlCommand(Str, Connection);
            Command.Parameters.AddWithValue("@ID", id);
            if (ReadTransaction != null)
                Command.Transaction = ReadTransaction;
            string s = (string)Command.ExecuteScalar();
            if (!string.IsNullOrEmpty(s))
                return s;
            return "";
        }

        /// <summary>
        /// Same lookup shape as GetPaymentTerm, applied to the narration TEMPLATE column; it
        /// returns "" when nothing is found.
        /// </summary>
        public static string GetNarration(int id, SqlConnection Connection, SqlTransaction ReadTransaction = null)
        {
            string Str = "SELECT TEMPLATE FROM ONEX.NARRATION WHERE ID = @ID";
            SqlCommand Command = new SqlCommand(Str, Connection);
            Command.Parameters.AddWithValue("@ID", id);
            if (ReadTransaction != null)
                Command.Transaction = ReadTransaction;
            string s = (string)Command.ExecuteScalar();
            if (!string.IsNullOrEmpty(s))
                return s;
            return "";
        }

        /// <summary>
        /// Returns the ID of one POS address belonging to the account, or 0 when the account has
        /// none. ReadAccount treats 0 as no billing address.
        /// </summary>
        public static int GetDefaultPOSAddress(int Account, SqlConnection Connection, SqlTransaction ReadTransaction = null)
        {
            string Str = "SELECT TOP(1) ID FROM ONEX.POSADDRESS WHERE ACCOUNT = @ACCOUNT";
            SqlCommand Command = new SqlCommand(Str, Connection);
            Command.Parameters.AddWithValue("@ACCOUNT", Account);
            if (ReadTransaction != null)
                Command.Transaction = ReadTransaction;
            object i = Command.ExecuteScalar();
            if (i != null)
                return (int)i;
            return 0;
        }

        /// <summary>
        /// Asks the database function GETSCHEMEID for the scheme of a goods and state pair. The
        /// result is unboxed directly to int, and 0 is returned when ExecuteScalar gives null.
        /// </summary>
        public static int GetScheme(int Goods, int State, SqlConnection Connection, SqlTransaction ReadTransaction = null)
        {
            string Str = "SELECT ONEX.GETSCHEMEID(@GOODS, @STATE)";
            SqlCommand Command = new SqlCommand(Str, Connection);
            Command.Parameters.AddWithValue("@GOODS", Goods);
            Command.Parameters.AddWithValue("@STATE", State);
            if (ReadTransaction != null)
                Command.Transaction = ReadTransaction;
            object i = Command.ExecuteScalar();
            if (i != null)
                return (int)i;
            return 0;
        }
    }

    /// <summary>
    /// One account, built from its ACCOUNT row plus its ACCOUNTINFO row. Text flags are mapped so
    /// that only "Y" becomes true and any other value becomes false.
    /// </summary>
    public class AccountObject
    {
        public EntityObjects         EntityObjects;
        public int                   ID { get; set; }
        public string                Name { get; set; }
        public bool                  Active { get; set; }
        public string                Type { get; set; }
        public bool                  Charge { get; set; }
        public int                   PriceCategory { get; set; }
        public int                   PricingPolicy { get; set; }
        public string                PartyType { get; set; }
        public bool                  ForeignCurrency { get; set; }

        public int                   PaymentTerm { get; set; }
        public decimal               Discount { get; set; }
        public decimal               CreditLimit { get; set; }
        public int                   Salesman { get; set; }
        public decimal               Commission { get; set; }
        public int                   Route { get; set; }
        public bool                  Billwise { get; set; }
        public int                   CreditPeriod { get; set; }
        public bool                  Subaccount { get; set; }
        public bool                  SplControl { get; set; }
        public int                   ControlId { get; set; }
        public int                   Country { get; set; }
        public bool                  Agency { get; set; }
        public string                Remarks { get; set; }

        public List<object>         Bills;
        /// <summary>
        /// Set by ReadAccount when the account's Country differs from Settings.CountryId.
        /// SetSupplyType reads it to choose EXPORT.
        /// </summary>
        public bool                 IsForeign;
        public bool                 BillAllocated { get; set; }
        public decimal              PriorPeriod { get; set; }

        /// <summary>
        /// ReadAccount assigns this only when PaymentTerm is above zero and does not clear it
        /// otherwise.
        /// </summary>
        public string               PaymentTermString = "";
        /// <summary>
        /// True only after both rows are read, the account is active and not a special control
        /// account, and any requested bill-to and ship-to addresses have loaded.
        /// </summary>
        public bool                 IsValid { get; set; }

        public AccountObject(EntityObjects entityObjects)
        {
            this.EntityObjects = entityObjects;
            Bills = new List<object>();
        }

        /// <summary>
        /// The flow is: reset, read ACCOUNT, read ACCOUNTINFO, read bill-to and ship-to, then
        /// update the panels. It returns IsValid. Example: a subaccount called with
        /// GetDefaultBillTo true and billTo 0 keeps billTo 0, because the subaccount flag turns off
        /// the default lookup.
        /// </summary>
        public bool ReadAccount(int id, SqlConnection Connection, int billTo, int shipTo, bool GetDefaultBillTo, SqlTransaction ReadTransaction = null)
        {
            this.ID = id;
            // Put back to the home country first, so a previously loaded foreign account's country
            // does not carry over to this one.
            this.EntityObjects.Country = Settings.Country;

            this.EntityObjects.ResetAccountData();
            this.EntityObjects.ResetBillToData();
            this.EntityObjects.ResetShipToData();

            this.IsForeign = false;
            this.IsValid = false;

            // Every rejection inside this block, whether from a DorlenoException or a database
            // error, is shown to the user and swallowed, so callers see only a false return and
            // never an exception.
            try
            {
                string str = "SELECT * FROM ONEX.ACCOUNT WHERE ID = @ID;";

                SqlCommand Command = new SqlCommand(str, Connection);
                Command.Transaction = ReadTransaction;
                Command.Parameters.AddWithValue("@ID", this.ID);

                DataSet DataSet = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);

                Adapter.Fill(DataSet, "T");

                DataRow drow;
                // Zero rows or more than one row both end as "Invalid Account !".
                if (DataSet.Tables["T"].Rows.Count == 1)
                {
                    drow = DataSet.Tables["T"].Rows[0];

                    // An inactive account is rejected before any field is copied, so the
                    // properties still hold whatever they had before.
                    if ((string)drow["ACTIVE"] != "Y")
                    {
                        throw (new DorlenoException((string)drow["NAME"] + "\nis not enabled.\n\nCan not select this account here !"));
                    }

                    Name                = (string)drow["NAME"];
                    Active              = (((string)drow["ACTIVE"] == "Y") ? true : false);
                    Type                = (string)drow["TYPE"];
                    Charge              = (((string)drow["CHARGE"] == "Y") ? true : false);
                    PriceCategory       = (int)drow["PRICECATEGORY"];
                    PricingPolicy       = (int)drow["PRICINGPOLICY"];
                    PartyType           = ((string)drow["PARTYTYPE"]).Trim();
                    ForeignCurrency     = ((string)drow["FOREIGNCURRENCY"] == "Y" ? true : false);
                }
                else
                    throw (new DorlenoException("Invalid Account !")); 

                // The same Command is reused, so the @ID parameter and the transaction carry over.
                // Here @ID is matched against the ACCOUNT column instead of ID.
                str = "SELECT * FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ID;";
                Command.CommandText = str;

                // A new DataSet keeps table "T" holding only the ACCOUNTINFO result, so the row
                // count below is not mixed with the first query.
                DataSet = new DataSet();
                Adapter = new SqlDataAdapter(Command);

                Adapter.Fill(DataSet, "T");

                if (DataSet.Tables["T"].Rows.Count == 1)
                {
                    drow = DataSet.Tables["T"].Rows[0];

                    PaymentTerm     = (int)drow["PAYMENTTERM"];
                    Discount        = (decimal)drow["DISCOUNT"];
                    CreditLimit     = (decimal)drow["CREDITLIMIT"];
                    Salesman        = (int)drow["SALESMAN"];
                    Commission      = (decimal)drow["COMMISSION"];
                    Route           = (int)drow["ROUTE"];
                    Billwise        = (((string)drow["BILLWISE"] == "Y") ? true : false);
                    CreditPeriod    = (int)drow["CREDITPERIOD"];
                    // Worked example: a stored period of 0 with Settings.CreditPeriod 30 gives 30.
                    // A stored 45 stays 45. A stored 0 with a setting of 0 stays 0.
                    if (CreditPeriod == 0 && Settings.CreditPeriod > 0)
                        CreditPeriod = Settings.CreditPeriod;
                    Subaccount      = (((string)drow["SUBACCOUNT"] == "Y") ? true : false);
                    SplControl      = (((string)drow["SPLCONTROL"] == "Y") ? true : false);
                    ControlId       = (int)drow["CONTROLID"];
                    Country         = (int)drow["COUNTRY"];
                    Agency          = (((string)drow["AGENCY"] == "Y") ? true : false);
                    Remarks         = (string)drow["REMARKS"];

                    // A subaccount never takes the default POS address, so only the caller's
                    // billTo is used for it.
                    if (Subaccount)
                        GetDefaultBillTo = false;

                    // This rejection comes after the ACCOUNTINFO fields are already copied, so
                    // they hold this account's values even though IsValid stays false.
                    if (SplControl)
                    {
                        throw (new DorlenoException(Name + "\nis a Special Control Account.\n\nCan not select this here !"));
                    }

                    if(PaymentTerm > 0)
                    {
                        PaymentTermString = EntityObjects.GetPaymentTerm(PaymentTerm, Connection, ReadTransaction);
                    }
                    // Worked example: Country 5 against Settings.CountryId 1 marks the account
                    // foreign and loads country 5 into EntityObjects.Country.
                    if(Country != Settings.CountryId)
                    {
                        IsForeign = true;
                        this.EntityObjects.Country = Dorleno.Country.GetCountry(Country, Connection, ReadTransaction);
                    }

                    // When requested, the default address replaces the caller's billTo, including
                    // replacing it with 0 if the account has no POS address.
                    if (GetDefaultBillTo)
                        billTo = Dorleno.EntityObjects.GetDefaultPOSAddress(this.ID, Connection, ReadTransaction);

                    // ReadBillTo and ReadShipTo throw when the address is missing. The outer catch
                    // shows that error, IsValid stays false, and the whole account is rejected.
                    if (billTo > 0)
                        this.EntityObjects.BillTo.ReadBillTo(billTo, Connection, ReadTransaction);

                    if (shipTo > 0)
                        this.EntityObjects.ShipTo.ReadShipTo(shipTo, Connection, ReadTransaction);

                    // GenBox receives the address IDs only after both reads have succeeded; until
                    // then the earlier resets leave them at 0.
                    this.EntityObjects.GenBox.BillTo = billTo;
                    this.EntityObjects.GenBox.ShipTo = shipTo;

                    this.IsValid = true;
                }
                else
                    throw (new DorlenoException("Invalid Account !"));

            }
            catch (Exception e)
            { ExceptionMessage.ShowError(e, "Select Account"); }

            // The panels are refreshed only on success, in this order: account, then bill-to
            // (which also sets the supply type), then ship-to. The bill-to and ship-to reads run
            // even when their ID is 0.
            if (this.IsValid)
            {
                EntityObjects.ReadAccountData();
                EntityObjects.ReadBillToData();
                EntityObjects.ReadShipToData();
            }

            return this.IsValid;
        }
    }

    /// <summary>
    /// One POSADDRESS row. Its values are copied as they are, and only "Y" in REGISTERED or
    /// COMPOSIT becomes true.
    /// </summary>
    public class BillToObject
    {
        public EntityObjects        EntityObjects;
        public int                  ID { get; set; }
        public int                  Account { get; set; }
        public int                  People { get; set; }
        public string               TinName { get; set; }
        public string               Tin { get; set; }
        public string               PAN { get; set; }
        public bool                 Registered { get; set; }
        public bool                 Composit { get; set; }
        public int                  Relation { get; set; }
        public int                  ShipMethod { get; set; }
        public int                  Transporter { get; set; }
        public string               AddressA { get; set; }
        public string               AddressB { get; set; }
        public string               City { get; set; }
        public int                  State { get; set; }
        public string               StateName { get; set; }
        public string               Pin { get; set; }
        public string               Phone { get; set; }
        public string               Mobile { get; set; }
        public string               LicenceA { get; set; }
        public string               LicenceB { get; set; }

        public bool                 IsValid { get; set; }

        public BillToObject(EntityObjects entityObjects)
        {
            this.EntityObjects = entityObjects;
        }

        /// <summary>
        /// Throws DorlenoException unless exactly one POS address has this ID, so it never returns
        /// false. ID is set before the query, so it keeps the requested value even after a failure.
        /// </summary>
        public bool ReadBillTo(int id, SqlConnection Connection, SqlTransaction ReadTransaction = null)
        {
            this.ID = id;
            this.IsValid = false;

            string str = "SELECT * FROM ONEX.POSADDRESS WHERE ID = @ID;";
            SqlCommand Command = new SqlCommand(str, Connection);
            Command.Transaction = ReadTransaction;
            Command.Parameters.AddWithValue("@ID", this.ID);

            DataSet DataSet = new DataSet();
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);

            Adapter.Fill(DataSet, "T");

            DataRow drow;
            // Any result other than exactly one row throws instead of returning, so a caller
            // outside a try block has to handle DorlenoException.
            if (DataSet.Tables["T"].Rows.Count == 1)
            {
                drow = DataSet.Tables["T"].Rows[0];

                Account                 = (int)drow["ACCOUNT"];
                this.People             = (int)drow["PEOPLE"];
                this.TinName            = (string)drow["TINNAME"];
                this.Tin                = (string)drow["TIN"];
                this.PAN                = (string)drow["PAN"];
                this.Registered         = (((string)drow["REGISTERED"] == "Y") ? true : false);
                this.Composit           = (((string)drow["COMPOSIT"] == "Y") ? true : false);
                this.Relation           = (int)drow["RELATION"];
                this.ShipMethod         = (int)drow["SHIPMETHOD"];
                this.Transporter        = (int)drow["TRANSPORTER"];
                this.AddressA           = (string)drow["ADDRESSA"];
                this.AddressB           = (string)drow["ADDRESSB"];
                this.City               = (string)drow["CITY"];
                this.State              = (int)drow["STATE"];
                this.StateName          = (string)drow["STATENAME"];
                this.Pin                = (string)drow["PIN"];
                this.Phone              = (string)drow["PHONE"];
                this.Mobile             = (string)drow["MOBILE"];
                this.LicenceA           = (string)drow["LICENCEA"];
                this.LicenceB           = (string)drow["LICENCEB"];

                this.IsValid            = true;
            }
            else
                throw (new DorlenoException("Invalid Billing Address !"));

            return this.IsValid;
        }
    }

    /// <summary>
    /// One ADDRESS row, a different table from the billing address. It adds Name and Country and
    /// has no registration, relation, phone or licence fields.
    /// </summary>
    public class ShipToObject
    {
        public EntityObjects            EntityObjects;
        public int                      ID { get; set; }
        public string                   Name { get; set; }
        public int                      Account { get; set; }

        public int                      People { get; set; }
        public string                   TinName { get; set; }
        public string                   Tin { get; set; }
        public string                   PAN { get; set; }
        public int                      ShipMethod { get; set; }
        public int                      Transporter { get; set; }
        public string                   AddressA { get; set; }
        public string                   AddressB { get; set; }
        public string                   City { get; set; }
        public int                      State { get; set; }
        public string                   StateName { get; set; }
        public int                      Country { get; set; }
        public string                   Pin { get; set; }
        public string                   Mobile { get; set; }


        public bool                     IsValid { get; set; }

        public ShipToObject(EntityObjects entityObjects)
        {
            this.EntityObjects = entityObjects;
        }

        /// <summary>
        /// Throws DorlenoException unless exactly one ADDRESS row has this ID, so a normal return
        /// is always true. ID is set before the query, so it keeps the requested value after a
        /// failure.
        /// </summary>
        public bool ReadShipTo(int id, SqlConnection Connection, SqlTransaction ReadTransaction = null)
        {
            this.ID = id;
            this.IsValid = false;

            string str = "SELECT * FROM ONEX.ADDRESS WHERE ID = @ID;";
            SqlCommand Command = new SqlCommand(str, Connection);
            Command.Transaction = ReadTransaction;
            Command.Parameters.AddWithValue("@ID", this.ID);

            DataSet DataSet = new DataSet();
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);

            Adapter.Fill(DataSet, "T");

            DataRow drow;
            if (DataSet.Tables["T"].Rows.Count == 1)
            {
                drow = DataSet.Tables["T"].Rows[0];
                // The query filters on this ID, so reassigning it from the row leaves the
                // requested value unchanged.
                ID                      = (int)drow["ID"];
                Name                    = (string)drow["NAME"];
                Account                 = (int)drow["ACCOUNT"];
                this.People             = (int)drow["PEOPLE"];
                this.TinName            = (string)drow["TINNAME"];
                this.Tin                = (string)drow["TIN"];
                this.PAN                = (string)drow["PAN"];
                this.ShipMethod         = (int)drow["SHIPMETHOD"];
                this.Transporter        = (int)drow["TRANSPORTER"];
                this.AddressA           = (string)drow["ADDRESSA"];
                this.AddressB           = (string)drow["ADDRESSB"];
                this.City               = (string)drow["CITY"];
                this.State              = (int)drow["STATE"];
                this.StateName          = (string)drow["STATENAME"];
                this.Country            = (int)drow["COUNTRY"];
                this.Pin                = (string)drow["PIN"];
                this.Mobile             = (string)drow["MOBILE"];

                this.IsValid            = true;
            }
            else
                throw (new DorlenoException("Invalid Shipping Address !"));

            return this.IsValid;
        }
    }


}
