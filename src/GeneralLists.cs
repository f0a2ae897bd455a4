/*
 * Keeps application-wide lookup lists loaded from tables in the ONEX schema and resolves IDs
 * against them. ReadGeneralLists takes a SqlConnection and calls each type's static loader. Each
 * loader clears the shared list it is given, refills it from a full SELECT through a DataSet, and
 * maps every row with that type's ReadRow. Several lookups search the cached list first and, on a
 * miss, call GetOne, which reads one row by ID over its own connection, appends it to the same
 * cached list and throws DorlenoException when no single row comes back. The VehicleType lookups
 * and Transport.GetTransporter(int) search only the cache. The static constructor creates every
 * list before any of this runs.
 */
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;

namespace Dorleno
{
    /// <summary>
    /// A process-wide cache of reference lists. Each list is one shared instance that the loaders
    /// clear and refill in place, so code holding a reference to a list sees reloaded contents
    /// rather than a copy.
    /// </summary>
    public static class GeneralLists
    {
        /// <summary>
        /// Backing fields for the public properties below. The static constructor gives each one an
        /// empty list, so none is null unless a caller assigns null through a setter.
        /// </summary>
        static List<InvoiceType> invoiceTypes;
        static List<DocName> docNames;
        static List<PrintForm> printForms;
        static List<CountryType> countryTypes;
        static List<StateType> stateTypes;
        static List<State> states;
        static List<Transport> transporters;
        static List<VehicleType> vehicletypes;
        static List<ShipMethod> shipMethods;
        static List<SalesMan> salesMen;
        static List<Area> routes;
        static List<MeasurementUnit> units;
        static List<AccountsSet> accountSets;
        static List<AttributeObject> attributes;
        static List<SpecialAccount> specialAccounts;
        static List<MovementType> movementTypes;
        static List<TopAccount> topAccounts;
        static List<PropertyListItem> propertyList;
        static List<DespatchAddress> despatchAddresses;
        static List<PaymentMode> paymentModes;
        static List<EwayType> ewayTypes;
        static List<CancelReason> reasons;



        /// <summary>
        /// The setters replace a whole list. ReadGeneralLists, the lookups and the GetOne methods
        /// all go through these getters, so a replaced list is the one they clear, fill, search and
        /// append to.
        /// </summary>
        public static List<InvoiceType> InvoiceTypes { get => invoiceTypes; set => invoiceTypes = value; }
        public static List<DocName> DocNames { get => docNames; set => docNames = value; }
        public static List<PrintForm> PrintForms { get => printForms; set => printForms = value; }
        public static List<CountryType> CountryTypes { get => countryTypes; set => countryTypes = value; }
        public static List<StateType> StateTypes { get => stateTypes; set => stateTypes = value; }
        public static List<State> States { get => states; set => states = value; }
        public static List<Transport> Transporters { get => transporters; set => transporters = value; }
        public static List<VehicleType> VehicleTypes { get => vehicletypes; set => vehicletypes = value; }
        public static List<ShipMethod> ShipMethods { get => shipMethods; set => shipMethods = value; }
        public static List<SalesMan> SalesMen { get => salesMen; set => salesMen = value; }
        public static List<Area> Routes { get => routes; set => routes = value; }
        public static List<MeasurementUnit> Units { get => units; set => units = value; }
        public static List<AccountsSet> AccountsSets { get => accountSets; set => accountSets = value; }
        public static List<AttributeObject> Attributes { get => attributes; set => attributes = value; }
        public static List<SpecialAccount> SpecialAccounts { get => specialAccounts; set => specialAccounts = value; }
        public static List<MovementType> MovementTypes { get => movementTypes; set => movementTypes = value; }
        public static List<TopAccount> TopAccounts { get => topAccounts; set => topAccounts= value; }
        public static List<PropertyListItem> PropertyList { get => propertyList; set => propertyList= value; }
        public static List<DespatchAddress> DespatchAddresses { get => despatchAddresses; set => despatchAddresses = value; }
        public static List<PaymentMode> PaymentModes { get => paymentModes; set => paymentModes = value; }
        public static List<EwayType> EwayTypes { get => ewayTypes; set => ewayTypes = value; }
        public static List<CancelReason> Reasons { get => reasons; set => reasons = value; }

        /// <summary>
        /// Creates every list empty before first use. Without this, the loaders' Clear calls and
        /// the lookups' foreach loops would throw NullReferenceException on a null list.
        /// </summary>
        static GeneralLists()
        {
            InvoiceTypes = new List<InvoiceType>();
            DocNames = new List<DocName>();
            PrintForms = new List<PrintForm>();
            CountryTypes = new List<CountryType>();
            StateTypes = new List<StateType>();
            States = new List<State>();
            Transporters = new List<Transport>();
            VehicleTypes = new List<VehicleType>();
            ShipMethods = new List<ShipMethod>();
            SalesMen = new List<SalesMan>();
            Routes = new List<Area>();
            Units = new List<MeasurementUnit>();
            AccountsSets = new List<AccountsSet>();
            Attributes = new List<AttributeObject>();
            SpecialAccounts = new List<SpecialAccount>();
            MovementTypes = new List<MovementType>();
            TopAccounts = new List<TopAccount>();
            PropertyList = new List<PropertyListItem>();
            DespatchAddresses = new List<DespatchAddress>(); 
            PaymentModes = new List<PaymentMode>();
            EwayTypes = new List<EwayType>();
            Reasons = new List<CancelReason>();
        }

        /// <summary>
        /// Reloads the lists in a fixed order using the caller's connection. SqlDataAdapter.Fill
        /// opens a closed connection and closes it again, so this works with either state, at one
        /// round trip per list. Each loader clears its list before querying. If one query throws,
        /// that list is left empty, the exception leaves this method, and the lists later in the
        /// order keep their earlier contents.
        /// </summary>
        public static void ReadGeneralLists(SqlConnection Connection)
        {
            InvoiceType.GetInvoiceTypes(Connection, InvoiceTypes);
            DocName.GetDocNames(Connection, DocNames);
            PrintForm.GetPrintForms(Connection, PrintForms);
            CountryType.GetCountryTypes(Connection, CountryTypes);
            StateType.GetStateTypes(Connection, StateTypes);
            // States are filled by StateList, which holds the loader for State objects.
            StateList.GetStateList(Connection, States);
            Transport.GetTransporters(Connection, Transporters);
            VehicleType.GetVehicleTypes(Connection, VehicleTypes);
            ShipMethod.GetShipMethods(Connection, ShipMethods);
            SalesMan.GetSalesMen(Connection, SalesMen);
            Area.GetRoutes(Connection, Routes);
            MeasurementUnit.GetUnits(Connection, Units);
            AccountsSet.GetAccountSets(Connection, AccountsSets);
            AttributeObject.GetAttributes(Connection, Attributes);
            SpecialAccount.GetSpecialAccounts(Connection, SpecialAccounts);
            MovementType.GetMovementTypes(Connection, MovementTypes);
            TopAccount.GetTopAccounts(Connection, TopAccounts);
            PropertyListItem.GetPropertyList(Connection, PropertyList);
            DespatchAddress.GetDespatchAddresses(Connection, DespatchAddresses);
            // PaymentModes is loaded only when Settings.IsValidVersion(5, 10) returns true.
            // Otherwise its list is neither cleared nor refilled and keeps what it held, which is
            // empty on a first load.
            if (Settings.IsValidVersion(5, 10))
                PaymentMode.GetPaymentModes(Connection, PaymentModes);
            EwayType.GetEwayTypes(Connection, EwayTypes);
            CancelReason.GetReasons(Connection, Reasons );
        }
        /// <summary>
        /// Builds a new collection on every call, so a caller may edit its copy without affecting
        /// others. The 24 .NET custom format strings form three groups of eight: day first, month
        /// first and year first. Each group has dash and dot separators, numeric (MM) or
        /// abbreviated-name (MMM) months, and four- or two-digit years. MMM output depends on the
        /// formatting culture.
        /// </summary>
        public static ObservableCollection<string> AllDateFormats()
        {
            return new ObservableCollection<string>()
            {
                "dd-MM-yyyy",
                "dd-MMM-yyyy",
                "dd-MM-yy",
                "dd-MMM-yy",
                "dd.MM.yyyy",
                "dd.MMM.yyyy",
                "dd.MM.yy",
                "dd.MMM.yy",
                "MM-dd-yyyy",
                "MMM-dd-yyyy",
                "MM-dd-yy",
                "MMM-dd-yy",
                "MM.dd.yyyy",
                "MMM.dd.yyyy",
                "MM.dd.yy",
                "MMM.dd.yy",
                "yyyy-MM-dd",
                "yyyy-MMM-dd",
                "yy-MM-dd",
                "yy-MMM-dd",
                "yyyy.MM.dd",
                "yyyy.MMM.dd",
                "yy.MM.dd",
                "yy.MMM.dd",
            };
        }
    }
    
    /// <summary>
    /// An ID and name pair read from ONEX.DOCNAME, with a loader, row mapper and cached name
    /// lookup.
    /// </summary>
    public class DocName
    {
        public int ID { get; set; }
        public string Name{ get; set; }
     
        
        /// <summary>
        /// Clears the caller's list and adds one DocName per row of ONEX.DOCNAME. Rows come in the
        /// order the server returns them, since the query has no ORDER BY.
        /// </summary>
        public static void GetDocNames(SqlConnection Connection,List<DocName> DocNames)
        {
            DocNames.Clear();
            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.DOCNAME", Connection);

            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(C);
            // The table name "T" is only the key used to take the filled DataTable back out of the
            // DataSet.
            DA.Fill(DS, "T");
            foreach (DataRow R in DS.Tables["T"].Rows)
            {
                DocName D = new DocName();
                ReadRow(R, D);
                DocNames.Add(D);
            }
        }
        /// <summary>
        /// Copies ID and NAME by direct cast. A NULL NAME arrives as DBNull and makes the string
        /// cast throw InvalidCastException. A missing column makes the indexer throw
        /// ArgumentException.
        /// </summary>
        public static void ReadRow(DataRow R, DocName D)
        {
            D.ID = (int)R["ID"];
            D.Name = (string)R["NAME"];
        }
        
        /// <summary>
        /// Searches the cached list linearly. On a miss, GetOne fetches the row and appends it, so
        /// a second call with the same ID is answered from the cache. An ID with no row makes
        /// GetOne throw DorlenoException instead of returning null.
        /// </summary>
        public static string GetDocName(int ID)
        {
            foreach (DocName T in GeneralLists.DocNames)
                if (T.ID == ID)
                    return T.Name;

            return GetOne(ID).Name;
        }
        /// <summary>
        /// Reads one DocName by ID over a new connection from ConnectionString, separate from the
        /// one given to GetDocNames, and closes it in the finally block. Any exception is shown to
        /// the user and then dropped, leaving D null, so the caller sees only the DorlenoException
        /// thrown afterwards. A found row is appended without checking for an existing entry, so
        /// calling this directly for a cached ID adds a second entry.
        /// </summary>
        public static DocName GetOne(int ID)
        {
            DocName D = null;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("SELECT * FROM ONEX.DOCNAME WHERE ID = "+ID.ToString()+";", Connection);


                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(C);
                DA.Fill(DS, "T");

                // Exactly one row is required. Zero rows (an unknown ID) or more than one row
                // leave D null and lead to the throw below.
                if (DS.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = DS.Tables["T"].Rows[0];
                    D = new DocName();
                    DocName.ReadRow(R, D);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // The append and the throw come after the connection is closed and outside the try, so
            // this DorlenoException is not caught and shown by the handler above.
            if (D != null) 
                GeneralLists.DocNames.Add(D);
            else
                throw new DorlenoException("Could not read data !");
            return D;
        }

        
    }
    /// <summary>
    /// A print layout row from ONEX.PRINTFORM, holding its name, report name, Document value and a
    /// one-letter type code.
    /// </summary>
    public class PrintForm
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Report { get; set; }
        public int Document { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Maps the Type code for display. Exactly "G" gives "Graphical"; any other value gives
        /// "Text", including null, lowercase "g" and a padded "G ".
        /// </summary>
        public string FormType
        {
            get
            {
                if (Type == "G")
                    return "Graphical";
                else
                    return "Text";
            }
        }
    
        
        /// <summary>
        /// Follows the same clear-then-fill steps as GetDocNames, over ONEX.PRINTFORM.
        /// </summary>
        public static void GetPrintForms(SqlConnection Connection, List<PrintForm> PrintForms)
        {
            PrintForms.Clear();
            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.PRINTFORM", Connection);

            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(C);
            DA.Fill(DS, "T");
            foreach (DataRow R in DS.Tables["T"].Rows)
            {
                PrintForm P = new PrintForm();
                ReadRow(R, P);
                PrintForms.Add(P);
            }
        }
        /// <summary>
        /// All five columns are cast directly. A NULL in any of them throws InvalidCastException
        /// and ends the whole GetPrintForms load, leaving the list holding only the rows mapped
        /// before it.
        /// </summary>
        public static void ReadRow(DataRow R, PrintForm P)
        {
            P.ID = (int)R["ID"];
            P.Name = (string)R["NAME"];
            P.Report = (string)R["REPORT"];
            P.Document = (int)R["DOCUMENT"];
            P.Type = (string)R["TYPE"];
        }
        
        /// <summary>
        /// Returns only the form's Name, not the PrintForm. On a cache miss, GetOne loads and
        /// caches the row or throws.
        /// </summary>
        public static string GetPrintForm(int ID)
        {
            foreach (PrintForm T in GeneralLists.PrintForms)
                if (T.ID == ID)
                    return T.Name;

            return GetOne(ID).Name;
        }
        /// <summary>
        /// Same pattern as DocName.GetOne. A successful fetch is appended to
        /// GeneralLists.PrintForms, and a missing or duplicated row throws DorlenoException after
        /// any error message has been shown.
        /// </summary>
        public static PrintForm GetOne(int ID)
        {
            PrintForm P = null;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("SELECT * FROM ONEX.PRINTFORM WHERE ID = "+ID.ToString()+";", Connection);


                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(C);
                DA.Fill(DS, "T");

                if (DS.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = DS.Tables["T"].Rows[0];
                    P = new PrintForm();
                    PrintForm.ReadRow(R, P);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // The entry goes into whichever list GeneralLists.PrintForms holds at this moment, so
            // a list replaced through the setter receives it.
            if (P != null) GeneralLists.PrintForms.Add(P);
            else
                throw new DorlenoException("Could not read data !");
            return P;
        }
    }
    /// <summary>
    /// An ID and name pair from ONEX.COUNTRYTYPE, loaded, mapped and looked up the same way as
    /// DocName.
    /// </summary>
    public class CountryType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        
        
        public static void GetCountryTypes(SqlConnection Connection, List<CountryType> CountryTypes)
        {
            CountryTypes.Clear();
            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.COUNTRYTYPE", Connection);

            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(C);
            DA.Fill(DS, "T");
            foreach (DataRow R in DS.Tables["T"].Rows)
            {
                CountryType C1 = new CountryType();
                // The loop variable is C1 because C already names the SqlCommand in this method.
                ReadRow(R, C1 );
                CountryTypes.Add(C1);
            }
        }
        
        public static void ReadRow(DataRow R,CountryType C)
        {
            C.ID = (int)R["ID"];
            C.Name = (string)R["NAME"];
        }
        
        /// <summary>
        /// Returns the cached name or, on a miss, the name that GetOne loads and caches. An unknown
        /// ID throws DorlenoException.
        /// </summary>
        public static string GetCountryType(int ID)
        {
            foreach (CountryType T in GeneralLists.CountryTypes)
                if (T.ID == ID)
                    return T.Name;

            return GetOne(ID).Name;
        }
        /// <summary>
        /// Appends the fetched row to GeneralLists.CountryTypes. Zero or several matching rows
        /// throw DorlenoException.
        /// </summary>
        public static CountryType GetOne(int ID)
        {
            CountryType C = null;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // In GetOne the names are the other way round: C is the result and C1 is the
                // command.
                SqlCommand C1 = new SqlCommand("SELECT * FROM ONEX.COUNTRYTYPE WHERE ID = "+ID.ToString()+";", Connection);


                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(C1);
                DA.Fill(DS, "T");

                if (DS.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = DS.Tables["T"].Rows[0];
                    C = new CountryType();
                    CountryType.ReadRow(R, C);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (C != null) GeneralLists.CountryTypes.Add(C);
            else
                throw new DorlenoException("Could not read data !");
            return C;
        }
    }
    /// <summary>
    /// An ID and name pair from ONEX.STATETYPE, with the same load and lookup steps as DocName.
    /// </summary>
    public class StateType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        
        
        public static void GetStateTypes(SqlConnection Connection, List<StateType> StateTypes)
        {
            StateTypes.Clear();
            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.STATETYPE", Connection);

            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(C);
            DA.Fill(DS, "T");
            foreach (DataRow R in DS.Tables["T"].Rows)
            {
                StateType P = new StateType();
                ReadRow(R, P);
                StateTypes.Add(P);
            }
        }
        public static void ReadRow(DataRow R, StateType S)
        {
            S.ID = (int)R["ID"];
            S.Name = (string)R["NAME"];
        }
        
        /// <summary>
        /// Answers from the cache when it can. Otherwise it goes through GetOne, which appends the
        /// row so the next call for that ID hits the cache.
        /// </summary>
        public static string GetStateType(int ID)
        {
            foreach (StateType T in GeneralLists.StateTypes)
                if (T.ID == ID)
                    return T.Name;

            return GetOne(ID).Name;
        }
        /// <summary>
        /// Appends the fetched row to GeneralLists.StateTypes. Zero or several matching rows throw
        /// DorlenoException.
        /// </summary>
        public static StateType GetOne(int ID)
        {
            StateType S = null;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("SELECT * FROM ONEX.STATETYPE WHERE ID = "+ID.ToString()+";", Connection);


                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(C);
                DA.Fill(DS, "T");

                if (DS.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = DS.Tables["T"].Rows[0];
                    S = new StateType();
                    StateType.ReadRow(R, S);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (S != null) GeneralLists.StateTypes.Add(S);
            else
                throw new DorlenoException("Could not read data !");
            return S;
        }
    }
    /// <summary>
    /// Has no instance members. It only holds the loader, mapper and lookup that fill
    /// GeneralLists.States from ONEX.STATE.
    /// </summary>
    public class StateList
    {
        
        public static void GetStateList(SqlConnection Connection, List<State> States)
        {
            States.Clear();
            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.STATE", Connection);

            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(C);
            DA.Fill(DS, "T");
            foreach (DataRow R in DS.Tables["T"].Rows)
            {
                State D = new State();
                ReadRow(R, D);
                States.Add(D);
            }
        }
        /// <summary>
        /// Copies five columns. CODE, SHORTNAME and TYPE are read as strings, and a NULL in any of
        /// them throws on the cast.
        /// </summary>
        public static void ReadRow(DataRow R, State S)
        {
            S.ID = (int)R["ID"];
            S.Name = (string)R["NAME"];
            S.Code = (string)R["CODE"];
            S.ShortName = (string)R["SHORTNAME"];
            S.Type = (string)R["TYPE"];
        }

        /// <summary>
        /// Resolves E.ID, writes the state's name, code and object back into the selection box, and
        /// also returns the name. On a cache miss, GetOne throws DorlenoException for an unknown ID
        /// before E is touched. In that case E keeps its previous EntityName, EntityCode and
        /// Entity.
        /// </summary>
        public static string GetState(EntitySelectionBox E)
        {
            foreach (State T in GeneralLists.States)
                if (T.ID == E.ID)
                {
                    E.EntityName = T.Name;
                    E.EntityCode = T.Code;
                    E.Entity = T;
                    return T.Name;
                }
            State Tr = GetOne(E.ID);
            E.EntityName = Tr.Name;
            E.EntityCode = Tr.Code;
            E.Entity = Tr;
            return Tr.Name;
        }
        /// <summary>
        /// Appends the fetched row to GeneralLists.States. Zero or several matching rows throw
        /// DorlenoException.
        /// </summary>
        public static State GetOne(int ID)
        {
            State D = null;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("SELECT * FROM ONEX.STATE WHERE ID = " + ID.ToString() + ";", Connection);


                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(C);
                DA.Fill(DS, "T");

                if (DS.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = DS.Tables["T"].Rows[0];
                    D = new State();
                    StateList.ReadRow(R, D);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (D != null) GeneralLists.States.Add(D);
            else
                throw new DorlenoException("Could not read data !");
            return D;
        }
    }
    /// <summary>
    /// A transporter row from ONEX.TRANSPORTER with its name and its TransIN and Vehicle strings.
    /// </summary>
    public class Transport
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string TransIN { get; set; }
        public string Vehicle { get; set; }
        
        public static void GetTransporters(SqlConnection Connection, List<Transport> Transporters)
        {
            Transporters.Clear();
            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.TRANSPORTER", Connection);

            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(C);
            DA.Fill(DS, "T");
            foreach (DataRow R in DS.Tables["T"].Rows)
            {
                Transport A = new Transport();
                ReadRow(R, A);
                Transporters.Add(A);
            }
        }
        /// <summary>
        /// All four columns are cast directly, so a NULL TRANSIN or VEHICLE throws
        /// InvalidCastException during the load.
        /// </summary>
        public static void ReadRow(DataRow R,Transport T)
        {
            T.ID =(int) R["ID"];
            T.Name =(string) R["NAME"];
            T.TransIN = (string)R["TRANSIN"];
            T.Vehicle = (string) R["VEHICLE"];
        }

        /// <summary>
        /// Works like StateList.GetState but sets only EntityName and Entity on the box, leaving
        /// EntityCode unchanged. A miss falls back to GetOne, which throws before E is changed if
        /// the ID has no row.
        /// </summary>
        public static string GetTransporter(EntitySelectionBox E)
        {
            foreach (Transport T in GeneralLists.Transporters)
                if (T.ID == E.ID)
                {
                    E.EntityName = T.Name;
                    E.Entity = T;
                    return T.Name;
                }
            Transport Tr= GetOne(E.ID);
            E.EntityName = Tr.Name;
            E.Entity = Tr;
            return Tr.Name;
        }
        
        /// <summary>
        /// Appends the fetched row to GeneralLists.Transporters. Zero or several matching rows
        /// throw DorlenoException.
        /// </summary>
        public static Transport GetOne(int ID)
        {
            Transport T = null;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("SELECT * FROM ONEX.TRANSPORTER WHERE ID = "+ID.ToString()+";", Connection);


                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(C);
                DA.Fill(DS, "T");

                if (DS.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = DS.Tables["T"].Rows[0];
                    T = new Transport();
                    Transport.ReadRow(R, T);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (T != null) GeneralLists.Transporters.Add(T);
            else
                throw new DorlenoException("Could not read data !");
            return T;
        }

        /// <summary>
        /// A lookup that uses only the cache. Unlike the EntitySelectionBox overload it never
        /// queries the database, and it returns null for an ID not yet loaded, so callers have to
        /// check for null.
        /// </summary>
        public static Transport GetTransporter(int ID)
        {
            foreach(Transport R in GeneralLists.Transporters )
                if(R.ID==ID )
                    return R;
            return null;
        }
    }

    /// <summary>
    /// A vehicle type from ONEX.VEHICLETYPE. It has no GetOne, so its lookups answer only from the
    /// loaded list.
    /// </summary>
    public class VehicleType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        
        public static void GetVehicleTypes(SqlConnection Connection,List<VehicleType>VehicleTypes)
        {
            VehicleTypes.Clear();
            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.VEHICLETYPE", Connection);

            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(C);
            DA.Fill(DS, "T");
            foreach (DataRow R in DS.Tables["T"].Rows)
            {
                VehicleType V = new VehicleType();
                ReadRow(R, V);
                VehicleTypes.Add(V);
            }
        }
        /// <summary>
        /// NAME is trimmed, so stored trailing spaces do not reach callers. SHORTNAME is read only
        /// when the result set has that column. DataColumnCollection returns null for an unknown
        /// name, so without the column ShortName stays null instead of the indexer throwing.
        /// </summary>
        public static void ReadRow(DataRow R, VehicleType V)
        {
            V.ID = (int)R["ID"];
            V.Name = ((string)R["NAME"]).Trim();
            if(R.Table.Columns["SHORTNAME"]!=null )
                V.ShortName = (string)R["SHORTNAME"];
        }
        /// <summary>
        /// Returns the cached object, or null when the ID is not loaded. There is no database
        /// fallback.
        /// </summary>
        public static VehicleType GetVehicleType(int ID)
        {
            foreach (VehicleType T in GeneralLists.VehicleTypes)
                if (T.ID == ID)
                    return T;
            return null;
        }

        /// <summary>
        /// Returns an empty string rather than null for an unknown ID, so the result can be shown
        /// without a null check.
        /// </summary>
        public static string GetVehicleTypeName(int ID)
        {
            foreach (VehicleType T in GeneralLists.VehicleTypes)
                if (T.ID == ID)
                    return T.Name;
            return "";
        }
    }
    /// <summary>
    /// An ID and name pair from ONEX.MOVEMENTTYPE, loaded and resolved like the other types here.
    /// </summary>
    public class MovementType
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public static void GetMovementTypes (SqlConnection Connection,List<MovementType> MovementTypes)
        {
            MovementTypes.Clear();
            SqlCommand C = new SqlCommand("SELECT * FROM ONEX.MOVEMENTTYPE", Connection);

            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(C);
            DA.Fill(DS, "T");
            foreach (DataRow R in DS.Tables["T"].Rows)
            {
                MovementType M = new MovementType();
                ReadRow(R, M);
                MovementTypes.Add(M);
            }
        }
        public static void ReadRow(DataRow R, MovementType M)
        {
            M.ID = (int)R["ID"];
            M.Name = (string)R["NAME"];
        }

        /// <summary>
        /// Writes the name and object into the selection box, leaving EntityCode unchanged. A cache
        /// miss loads through GetOne, which throws for an unknown ID before E is changed.
        /// </summary>
        public static string GetMovementType(EntitySelectionBox E)
        {
            foreach (MovementType M in GeneralLists.MovementTypes)
                if (M.ID == E.ID)
                {
                    E.EntityName = M.Name;
                    E.Entity = M;
                    return M.Name;
                }
            MovementType Mt = GetOne(E.ID);
            E.EntityName = Mt.Name;
            E.Entity = Mt;
            return Mt.Name;
        }
        
        /// <summary>
        /// Appends the fetched row to GeneralLists.MovementTypes. Zero or several matching rows
        /// throw DorlenoException.
        /// </summary>
        public static MovementType GetOne(int ID)
        {
            MovementType T = null;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("SELECT * FROM ONEX.MOVEMENTTYPE WHERE ID = "+ID.ToString()+";", Connection);


                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(C);
                DA.Fill(DS, "T");

                if (DS.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = DS.Tables["T"].Rows[0];
                    T = new MovementType();
                    MovementType.ReadRow(R, T);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // Appends after the connection is closed, as in DocName.GetOne. The throw here is what
            // reaches the caller, even when the query itself failed and was already reported
            // above.
            if (T != null) GeneralLists.MovementTypes.Add(T);
            else
                throw new DorlenoException("Could not read data !");
            return T;
        }
    }
}
