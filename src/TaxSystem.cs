/*
 * Loads tax configuration tables from SQL Server into in-memory lists and uses them to work out
 * the taxes due on an amount. GetTaxSystem fills the lists through one shared command. GetTaxRates
 * picks the active tax types linked to a supply type and direction and gives each a rate from
 * MainTaxes or ComponentTaxes, or a cess rate or amount. GetTaxes then sets each rate's account
 * and validity, and CalculateTaxes resolves the amounts in passes, because one tax can be based on
 * another. Loaders and static lookups read and write the static Settings.TaxSystem rather than the
 * instance passed around, so links only land on this instance when it is that object.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace Dorleno;

public class TaxSystem
{
    private List<SupplyType> supplyTypes;

    private List<Relation> relations;

    private List<TaxType> taxTypes;

    private List<TaxBase> taxBases;

    private List<SupplyTypeTaxType> supplyTypeTaxTypes;

    private List<MainTax> mainTaxes;

    private List<ComponentTax> componentTaxes;
    /// <summary>
    /// TaxType.GetTaxTypes resets these three on Settings.TaxSystem and sets them from the last
    /// loaded tax type with Cess "Y" and CessType "S"; IsSpecialCess stays false when no such type
    /// exists.
    /// </summary>
    public string SpecialCess = "";

    public bool IsSpecialCess;

    public string SpecialCessShort = "";

    /// <summary>
    /// Set by GetTaxSystem when more than one tax type has Cess "N"; GetTaxRates then takes a
    /// separate rate per tax type from ComponentTaxes instead of the single main-tax rate.
    /// </summary>
    public bool HasComponents;

    public List<SupplyType> SupplyTypes
	{
		get
		{
			return supplyTypes;
		}
		set
		{
			supplyTypes = value;
		}
	}

	public List<Relation> Relations
	{
		get
		{
			return relations;
		}
		set
		{
			relations = value;
		}
	}

	public List<TaxType> TaxTypes
	{
		get
		{
			return taxTypes;
		}
		set
		{
			taxTypes = value;
		}
	}

	public List<TaxBase> TaxBases
	{
		get
		{
			return taxBases;
		}
		set
		{
			taxBases = value;
		}
	}

	public List<SupplyTypeTaxType> SupplyTypeTaxTypes
	{
		get
		{
			return supplyTypeTaxTypes;
		}
		set
		{
			supplyTypeTaxTypes = value;
		}
	}

	public List<MainTax> MainTaxes
	{
		get
		{
			return mainTaxes;
		}
		set
		{
			mainTaxes = value;
		}
	}

	public List<ComponentTax> ComponentTaxes
	{
		get
		{
			return componentTaxes;
		}
		set
		{
			componentTaxes = value;
		}
	}

	public TaxSystem()
    {
        SupplyTypes = new List<SupplyType>();
        Relations = new List<Relation>();
        TaxTypes = new List<TaxType>();
        TaxBases = new List<TaxBase>();
        SupplyTypeTaxTypes = new List<SupplyTypeTaxType>();
        MainTaxes = new List<MainTax>();
        ComponentTaxes = new List<ComponentTax>();
    }

    /// <summary>
    /// Each loader clears its list before filling it, so a repeat call replaces the data rather
    /// than appending. The loaders share one command and overwrite its CommandText in turn. Tax
    /// types must load before tax bases, because GetTaxBases attaches each base to an already
    /// loaded tax type. SqlDataAdapter.Fill opens a closed connection for the query and closes it
    /// again.
    /// </summary>
    public void GetTaxSystem(SqlConnection Connection)
    {
        
        SqlCommand Command = new SqlCommand();
        Command.Connection = Connection;
        HasComponents = false;
        int SplCessCount = 0;
        SupplyType.GetSupplyTypes(Command, SupplyTypes);
        Relation.GetRelations(Command, Relations);
        TaxType.GetTaxTypes(Command, TaxTypes);
        TaxBase.GetTaxBases(Command, TaxBases);
        SupplyTypeTaxType.GetSupplyTypeTaxTypes(Command, SupplyTypeTaxTypes);
        MainTax.GetMainTaxes(Command, MainTaxes);
        ComponentTax.GetComponentTaxes(Command, ComponentTaxes);

        // Example: with two tax types marked Cess "N", the count is 2 and component rates are
        // used; with one, the count is 1 and that type takes the main-tax rate.
        foreach(TaxType TT in TaxTypes)
        {
            if (TT.Cess == "N") SplCessCount++;
        }
        if (SplCessCount > 1)
        {
            HasComponents = true;
        }
    }

    /// <summary>
    /// Computes taxes on an amount of 100 and sums them, so the total equals a percentage; for
    /// example, two valid rates of 9 give 18. Rates whose account is 0 or whose type is not
    /// selected stay invalid and add 0, and rounding uses Settings.Global.TaxRoundOff. The same
    /// InOut value picks both the applicable types and the account side.
    /// </summary>
    public static decimal GetTaxPercent(int MainTax, decimal Cess, decimal SplCess, int SupplyType = 2, string InOut = "O")
    {
        decimal Tax = 0;
        foreach (TaxRate TR in Settings.TaxSystem.GetTaxes(SupplyType, MainTax, Cess, SplCess, InOut, InOut, CandidateTaxType.GetAllTaxTypes(), 100))
        {
            Tax += TR.Tax;
        }
        return Tax;
    }

    /// <summary>
    /// InOut selects which tax types apply, and TaxInOut selects whether the inward or outward
    /// account is posted. A rate becomes Valid only when that account is positive and a selected
    /// entry in TaxTypes matches its tax type. The foreach casts each object in TaxTypes to
    /// CandidateTaxType, so any element of another type throws InvalidCastException.
    /// </summary>
    public List<TaxRate> GetTaxes(int SupplyType, int MainTax, decimal Cess, decimal SplCess, string InOut, string TaxInOut, List<object> TaxTypes, decimal Amount, ManualCess manualCess = null)
    {
        List<TaxRate> Rates = GetTaxRates(SupplyType, MainTax, Cess, SplCess, InOut, manualCess);
        foreach (TaxRate TR in Rates)
        {
            TR.Account = TaxInOut == "I" ? TR.TaxType.InwAccount : TR.TaxType.OutAccount;
            if (TR.Account > 0)
            {
                foreach (CandidateTaxType CTR in TaxTypes)
                {
                    if (CTR.Selected && TR.TaxType == CTR.TaxType)
                    {
                        TR.Valid = true;
                        break;
                    }
                }
            }
        }
        // Invalid rates are skipped by CalculateTaxes, so they come back with Tax 0.
        CalculateTaxes(Rates, Amount);
        return Rates;
    }

    /// <summary>
    /// Runs passes over the valid rates until each one is Done. A rate is computed in a pass only
    /// when all its bases resolve. A base of type "A" adds Amount. Any other base adds the Tax of
    /// the first other valid rate posting to the same account, or nothing if no valid rate posts
    /// there. If that rate is not yet Done, this rate waits for a later pass. Two rates based on
    /// each other's accounts never resolve and end in the exception.
    /// </summary>
    public void CalculateTaxes(List<TaxRate> Rates, decimal Amount)
    {
        int DeadlockCount = 0;
        bool Completed = false;
        while (!Completed)
        {
            foreach (TaxRate t in Rates)
            {
                bool Deadlock;
                if (t.Valid && !t.Done)
                {
                    t.Taxable = 0;
                    // This flag stays true while every base seen so far resolves, and turns false
                    // when a base depends on a rate not yet Done.
                    Deadlock = true;
                    foreach (TaxBase BaseTax in t.TaxType.TaxBases)
                    {
                        // Example: with Amount 100, a base "A" plus a base on the account of a
                        // finished rate with Tax 18 gives Taxable 118.
                        if (BaseTax.Type == "A")
                        {
                            t.Taxable += Amount;
                        }
                        else
                        {
                            foreach (TaxRate BR in Rates)
                            {
                                if (BR != t)
                                {
                                    if (BR.Valid)
                                    {
                                        if (BR.Account == BaseTax.Account)
                                        {
                                            // The break after the first matching rate means only
                                            // one rate per base account is ever added.
                                            if (BR.Done)
                                            {
                                                t.Taxable += BR.Tax;
                                                break;
                                            }
                                            else
                                            {
                                                Deadlock = false;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Scanning stops at the first waiting base; the partial Taxable is
                        // discarded, because the next pass resets it to 0 before trying again.
                        if (!Deadlock)
                        {
                            break;
                        }
                    }
                    if (Deadlock)
                    {
                        // Example: Taxable 118 at Rate 5 gives 5.9 before rounding.
                        t.Tax = Rounding.GetRounded(t.Taxable * t.Rate / 100, Settings.Global.TaxRoundOff);
                        // For cess types, a positive manual amount replaces the computed tax as a
                        // fixed figure. A "Q" rate is created with Rate 0, so its computed tax is
                        // 0 and only the manual amount gives it a value.
                        if (t.TaxType.Cess == "Y")
                        {
                            switch (t.TaxType.CessType)
                            {
                                case "D":
                                    {
                                        t.Tax = t.ManualCess.DefaultCess > 0 ? t.ManualCess.DefaultCess : t.Tax;
                                        break;
                                    }
                                case "S":
                                    {
                                        t.Tax = t.ManualCess.StateCess > 0 ? t.ManualCess.StateCess : t.Tax;
                                        break;
                                    }
                                case "Q":
                                    {
                                        t.Tax = t.ManualCess.NonAdvolCess > 0 ? t.ManualCess.NonAdvolCess : t.Tax;
                                        break;
                                    }
                            }
                        }
                        t.Done = true;
                    }
                }
            }
            Completed = true;
            foreach (TaxRate t in Rates)
            {
                if (t.Valid && !t.Done)
                {
                    Completed = false;
                    break;
                }
            }
            // The counter rises after every pass, including one that finishes, so any calculation
            // needing 51 or more passes throws.
            DeadlockCount++;
            if (DeadlockCount > 50)
            {
                throw new DorlenoException(Settings.Global.TaxSystem + " Calculation.\nDeadlock detected !!!\n\nVerify " + Settings.Global.TaxSystem + " Settings.");
            }
        }
    }

    /// <summary>
    /// Returns fresh TaxRate objects with Valid false and Account 0, in the order of GetTaxTypes.
    /// When MainTax is 0 or less, the list is empty. Tax types with a zero rate, and with no manual
    /// amount for cess types, are left out.
    /// </summary>
    public List<TaxRate> GetTaxRates(int SupplyType, int MainTax, decimal Cess = 0, decimal SplCess = 0, string InOut = "O", ManualCess manualCess = null)
    {
        TaxRate SplCessTaxRate = null;
        TaxRate StateCessTaxRate = null;
        TaxRate NonAdvolCessTaxRate = null;

        List<TaxRate> Rates = new List<TaxRate>();
        if (MainTax > 0)
        {
            // Sums only the non-cess rates, for the Settings.MinGST check on the state cess below.
            decimal GSTRate = 0;
            List<TaxType> TaxTypes = GetTaxTypes(SupplyType, InOut);
            foreach (TaxType T in TaxTypes)
            {
                decimal rate = 0;
                if (T.Cess == "N")
                {
                    // Without components, every non-cess type gets the full main rate. That is
                    // safe only because HasComponents false means at most one such type exists.
                    if (!HasComponents)
                    {
                        rate = GetMainRate(MainTax);
                    }
                    else
                    {
                        rate = GetComponentRate(MainTax, T);
                    }
                    if (rate > 0)
                    {
                        Rates.Add(new TaxRate(T, rate));
                        GSTRate += rate;
                    }
                }
                else
                {
                    decimal manualTaxRate = 0;
                    switch (T.CessType)
                    {
                        case "D": // Default Cess
                            // A positive Cess argument overrides the tax type's own Rate. For
                            // example, Cess 0 with T.Rate 1 gives rate 1. The rate is still added
                            // at 0 when a positive manual amount was given.
                            rate = Cess > 0 ? Cess : T.Rate;
                            if(manualCess != null && manualCess.DefaultCess > 0)
                            {
                                manualTaxRate = manualCess.DefaultCess;
                            }
                            if (rate > 0 || manualTaxRate > 0)
                            {
                                SplCessTaxRate = new TaxRate(T, rate);
                                SplCessTaxRate.ManualCess.DefaultCess = manualTaxRate;
                                Rates.Add(SplCessTaxRate);
                            }
                            break;
                        case "S": // Spl Cess
                            // Same rule as the default cess, with SplCess overriding the tax
                            // type's Rate.
                            rate = SplCess > 0 ? SplCess : T.Rate;
                            if (manualCess != null && manualCess.StateCess > 0)
                            {
                                manualTaxRate = manualCess.StateCess;
                            }
                            if (rate > 0 || manualTaxRate > 0)
                            {
                                StateCessTaxRate = new TaxRate(T, rate);
                                StateCessTaxRate.ManualCess.StateCess = manualTaxRate;
                                Rates.Add(StateCessTaxRate);
                            }
                            break;
                        case "Q": // Non-Advol Cess
                            // This cess has no percentage, so it is added only when a positive
                            // manual amount exists.
                            if (manualCess != null && manualCess.NonAdvolCess > 0)
                            {
                                manualTaxRate = manualCess.NonAdvolCess;
                            }
                            if (manualTaxRate > 0)
                            {
                                NonAdvolCessTaxRate = new TaxRate(T, 0) ;
                                NonAdvolCessTaxRate.ManualCess.NonAdvolCess = manualTaxRate;
                                Rates.Add(NonAdvolCessTaxRate);
                            }
                            break;
                    }
                }
            }
            // When Settings.MinGST is positive and the non-cess rates total less than it, the
            // state cess is dropped. For example, with MinGST 12, a total of 5 removes it and a
            // total of 18 keeps it. Only the last "S" rate created is held here.
            if (StateCessTaxRate != null)
            {
                if (Settings.MinGST > 0)
                {
                    if (GSTRate < Settings.MinGST)
                    {
                        Rates.Remove(StateCessTaxRate);
                    }
                }
            }
        }
        return Rates;
    }

    /// <summary>
    /// Takes the rate of the first MainTax whose ID matches, or 0 if none does.
    /// </summary>
    public decimal GetMainRate(int MainTax)
    {
        decimal rate = 0;
        foreach (MainTax T in MainTaxes)
        {
            if (T.ID == MainTax)
            {
                rate = T.Rate;
                break;
            }
        }
        return rate;
    }

    /// <summary>
    /// There is no break, so when several entries match, the last one wins; the result is 0 when
    /// none match.
    /// </summary>
    public decimal GetComponentRate(int MainTax, TaxType taxType)
    {
        decimal rate = 0;
        foreach (ComponentTax CT in ComponentTaxes)
        {
            if (CT.TaxType == taxType.ID && CT.MainTax == MainTax)
            {
                rate = CT.Rate;
            }
        }
        return rate;
    }

    /// <summary>
    /// Keeps the order of this.TaxTypes. That order fixes the order of the rates list and so the
    /// order in which CalculateTaxes tries them within a pass.
    /// </summary>
    public List<TaxType> GetTaxTypes(int SupplyType, string InOut)
    {
        List<TaxType> TaxTypes = new List<TaxType>();
        foreach (TaxType t in this.TaxTypes)
        {
            if (t.Active == "Y")
            {
                if (IsTaxTypeApplied(SupplyType, t.ID, InOut))
                {
                    TaxTypes.Add(t);
                }
            }
        }
        return TaxTypes;
    }

    /// <summary>
    /// Any single matching link with the right direction flag is enough. An InOut value other than
    /// "I" or "O" always gives false.
    /// </summary>
    public bool IsTaxTypeApplied(int SupplyType, int TaxType, string InOut)
    {
        foreach (SupplyTypeTaxType STT in SupplyTypeTaxTypes)
        {
            if (STT.SupplyType == SupplyType)
            {
                if (STT.TaxType == TaxType)
                {
                    if ((InOut == "I" && STT.Inwards == "Y") || (InOut == "O" && STT.Outwards == "Y"))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}

/// <summary>
/// A working record for one calculation: GetTaxRates sets TaxType and Rate; GetTaxes sets Account
/// and Valid; CalculateTaxes sets Taxable, Tax and Done. Each instance gets its own ManualCess with
/// zero amounts, so its default is to use the computed tax.
/// </summary>
public class TaxRate
{
    public TaxType TaxType;

    public int Account;

    public decimal Rate;

    public decimal Taxable;

    public decimal Tax;

    public bool Done;

    public bool Valid;

    public ManualCess ManualCess = new ManualCess();

    
    public TaxRate(TaxType t, decimal r)
    {
        this.TaxType = t;
        Rate = r;
    }
}

public class SupplyType
{
    public int ID { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public SupplyType()
    {
            
    }

    /// <summary>
    /// Column values are cast directly, so a NULL in any read column throws InvalidCastException.
    /// </summary>
    public static void GetSupplyTypes(SqlCommand Command, List<SupplyType> SupplyTypes)
    {
        SupplyTypes.Clear();
        Command.CommandText = "SELECT * FROM ONEX.SUPPLYTYPE";
        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter(Command);
        da.Fill(ds, "T");
        foreach (DataRow dr in ds.Tables["T"].Rows)
        {
            SupplyType s = new SupplyType();
            s.ID = (int)dr["ID"];
            s.Name = (string)dr["NAME"];
            s.Description = (string)dr["DESCRIPTION"];
            SupplyTypes.Add(s);
        }
    }

    /// <summary>
    /// Reads Settings.TaxSystem, not a passed list, and returns an empty string when no ID matches.
    /// </summary>
    public static string GetSupplyType(int ID)
    {
        foreach (SupplyType t in Settings.TaxSystem.SupplyTypes)
        {
            if (t.ID == ID)
            {
                return t.Name;
            }
        }
        return "";
    }

    /// <summary>
    /// Returns null when no ID matches in Settings.TaxSystem.
    /// </summary>
    public static SupplyType GetSupplyTypeObject(int ID)
    {
        foreach (SupplyType t in Settings.TaxSystem.SupplyTypes)
        {
            if (t.ID == ID)
            {
                return t;
            }
        }
        return null;
    }
}

public class Relation
{
    public int ID { get; set; }

    public string Name { get; set; }

    public Relation()
	{
        
    }

    /// <summary>
    /// Same pattern as GetSupplyTypes: the list is cleared, then filled, and NULL columns throw on
    /// the cast.
    /// </summary>
    public static void GetRelations(SqlCommand Command, List<Relation> Relations)
    {
        Relations.Clear();
        Command.CommandText = "SELECT * FROM ONEX.RELATION";
        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter(Command);
        da.Fill(ds, "T");
        foreach (DataRow dr in ds.Tables["T"].Rows)
        {
            Relation r = new Relation();
            r.ID = (int)dr["ID"];
            r.Name = (string)dr["NAME"];
            Relations.Add(r);
        }
    }

    public static string GetRelation(int ID)
    {
        foreach (Relation r in Settings.TaxSystem.Relations)
        {
            if (r.ID == ID)
            {
                return r.Name;
            }
        }
        return "";
    }
}

public class TaxType
{
	public int ID { get; set; }

    public string Name { get; set; }

    public string ShortName { get; set; }

    public string Active { get; set; }

    public string Cess { get; set; }

    public string CessType { get; set; }

    public string CessAdd { get; set; }

    public decimal Rate { get; set; }

    public int InwAccount { get; set; }

    public string InwAccountName { get; set; }

    public int OutAccount { get; set; }

    public string OutAccountName { get; set; }

    public decimal TaxAmount { get; set; }

    public List<TaxBase> TaxBases = new List<TaxBase>();

    public string FieldName
    {
        get
        {
            // Example: ID 7 gives "FLD7" here and "T7" from SQLField.
            return "FLD" + ID.ToString();
        }
    }

    public string ColumnName
    {
        get 
        { 
            return GetColumnName(ShortName); 
        }
    }

    public string SQLField
    {
        get 
        {
            return "T" + ID.ToString();
        }
    }

    public TaxType()
	{
                
    }

    /// <summary>
    /// Example: " Cess Amt " becomes "Cess_Amt"; a null column throws NullReferenceException.
    /// </summary>
    public static string GetColumnName(string column)
    {
        return column.Trim().Replace(' ', '_');
    }

    /// <summary>
    /// The query adds the inward and outward account names through ONEX.GETACCOUNT. The
    /// special-cess flags are reset first, so a reload without an "S" cess type clears them.
    /// </summary>
    public static void GetTaxTypes(SqlCommand Command, List<TaxType> TaxTypes)
    {
        Settings.TaxSystem.IsSpecialCess = false;
        Settings.TaxSystem.SpecialCess = "";
        Settings.TaxSystem.SpecialCessShort = "";
        TaxTypes.Clear();
        Command.CommandText = "SELECT TAXTYPE.*, ONEX.GETACCOUNT(INACCOUNT) AS INNAME, ONEX.GETACCOUNT(OUTACCOUNT) AS OUTNAME FROM ONEX.TAXTYPE";
        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter(Command);
        da.Fill(ds, "T");
        foreach (DataRow dr in ds.Tables["T"].Rows)
        {
            TaxType t = new TaxType();
            t.ID = (int)dr["ID"];
            t.Name = (string)dr["NAME"];
            t.ShortName = (string)dr["SHORTNAME"];
            t.Active = (string)dr["ACTIVE"];
            t.Cess = (string)dr["CESS"];
            t.CessType = (string)dr["CESSTYPE"];
            t.CessAdd = (string)dr["CESSADD"];
            t.Rate = (decimal)dr["RATE"];
            t.InwAccount = (int)dr["INACCOUNT"];
            t.InwAccountName = (string)dr["INNAME"];
            t.OutAccount = (int)dr["OUTACCOUNT"];
            t.OutAccountName = (string)dr["OUTNAME"];
            TaxTypes.Add(t);
            if(t.Cess == "Y" && t.CessType == "S")
            {
                Settings.TaxSystem.IsSpecialCess = true;
                Settings.TaxSystem.SpecialCess = t.Name;
                Settings.TaxSystem.SpecialCessShort = t.ShortName;
            }
        }
    }

    public static TaxType GetTaxType(int Id)
    {
        foreach (TaxType t in Settings.TaxSystem.TaxTypes)
        {
            if (t.ID == Id)
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>
    /// Zeroes TaxAmount on every tax type held by Settings.TaxSystem.
    /// </summary>
    public static void ResetTaxAmount()
    {
        foreach (TaxType t in Settings.TaxSystem.TaxTypes)
        {
            t.TaxAmount = 0;
        }
    }

    /// <summary>
    /// Any type whose Cess is not "Y" maps to GST. A cess type with a CessType other than "S" or
    /// "Q" maps to plain Cess.
    /// </summary>
    public GstType GetGstType()
    {
        GstType Type = GstType.GST;
        if (Cess == "Y")
        {
            Type = GstType.Cess;
            if (CessType == "S")
            {
                Type = GstType.StateCess;
            }
            if (CessType == "Q")
            {
                Type = GstType.NonAdvolCess;
            }
        }
        return Type;
    }

    /// <summary>
    /// Returns the first tax type in load order with that GstType, or null.
    /// </summary>
    public static TaxType GetGstTaxType(GstType type)
    {
        TaxType t = null;
        foreach (TaxType taxTy in Settings.TaxSystem.TaxTypes)
        {
            if (taxTy.GetGstType() == type)
            {
                t = taxTy;
                break;
            }
        }
        return t;
    }
}

public class TaxBase
{
    public int ID { get; set; }

    public int TaxType { get; set; }

    public string Type { get; set; }

    public int Account { get; set; }

    public TaxBase()
	{

    }

    /// <summary>
    /// Each base is attached to the matching tax types in Settings.TaxSystem. This needs those
    /// types loaded first, and a base with no matching type is kept only in the flat list.
    /// CalculateTaxes reads these attached lists, not TaxBases.
    /// </summary>
    public static void GetTaxBases(SqlCommand Command, List<TaxBase> TaxBases)
    {
        TaxBases.Clear();
        Command.CommandText = "SELECT * FROM ONEX.TAXBASE";
        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter(Command);
        da.Fill(ds, "T");
        foreach (DataRow dr in ds.Tables["T"].Rows)
        {
            TaxBase tb = new TaxBase();
            tb.ID = (int)dr["ID"];
            tb.TaxType = (int)dr["TAXTYPE"];
            tb.Type = (string)dr["TYPE"];
            tb.Account = (int)dr["ACCOUNT"];
            TaxBases.Add(tb);
            foreach (TaxType taxTy in Settings.TaxSystem.TaxTypes)
            {
                if(taxTy.ID == tb.TaxType)
                {
                    taxTy.TaxBases.Add(tb);
                }
            }
        }
    }
}

public class SupplyTypeTaxType
{
	public int SupplyType { get; set; }

    public int TaxType { get; set; }

    public string Inwards { get; set; }

    public string Outwards { get; set; }

    public SupplyTypeTaxType()
	{
		
    }

    /// <summary>
    /// Rows are copied as they are; IsTaxTypeApplied later scans this list for a supply type, tax
    /// type and direction flag of "Y".
    /// </summary>
    public static void GetSupplyTypeTaxTypes(SqlCommand Command, List<SupplyTypeTaxType> SupplyTypeTaxTypes)
    {
        SupplyTypeTaxTypes.Clear();
        Command.CommandText = "SELECT * FROM ONEX.SUPPLYTYPETAXTYPE";
        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter(Command);
        da.Fill(ds, "T");
        foreach (DataRow dr in ds.Tables["T"].Rows)
        {
            SupplyTypeTaxType stt = new SupplyTypeTaxType();
            stt.SupplyType = (int)dr["SUPPLYTYPE"];
            stt.TaxType = (int)dr["TAXTYPE"];
            stt.Inwards = (string)dr["INWARDS"];
            stt.Outwards = (string)dr["OUTWARDS"];
            SupplyTypeTaxTypes.Add(stt);
        }
    }
}

public class MainTax
{
    public int ID { get; set; }

    public string Name { get; set; }

    public decimal Rate { get; set; }

    public int AccountSet { get; set; }

    public MainTax()
	{
		
    }

    /// <summary>
    /// Same pattern as the other loaders; Rate feeds GetMainRate when components are not used.
    /// </summary>
    public static void GetMainTaxes(SqlCommand Command, List<MainTax> MainTaxes)
    {
        MainTaxes.Clear();
        Command.CommandText = "SELECT * FROM ONEX.MAINTAX";
        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter(Command);
        da.Fill(ds, "T");
        foreach (DataRow dr in ds.Tables["T"].Rows)
        {
            MainTax m = new MainTax();
            m.ID = (int)dr["ID"];
            m.Name = (string)dr["NAME"];
            m.Rate = (decimal)dr["RATE"];
            m.AccountSet = (int)dr["ACCOUNTSET"];
            MainTaxes.Add(m);
        }
    }

    /// <summary>
    /// On a match, copies name, rate, account set and the object itself into E and returns the
    /// name; otherwise E is left unchanged and an empty string is returned.
    /// </summary>
    public static string GetMainTax(EntitySelectionBox E)
    {
        foreach (MainTax h in Settings.TaxSystem.MainTaxes)
        {
            if (h.ID == E.ID)
            {
                E.EntityName = h.Name;
                E.Rate = h.Rate;
                E.AccountSet = h.AccountSet;
                E.Entity = h;
                return h.Name;
            }
        }
        return "";
    }

    public static string GetMainTax(int ID)
    {
        foreach (MainTax t in Settings.TaxSystem.MainTaxes)
        {
            if (t.ID == ID)
            {
                return t.Name;
            }
        }
        return "";
    }

    public static MainTax GetMainTaxObject(int ID)
    {
        foreach (MainTax t in Settings.TaxSystem.MainTaxes)
        {
            if (t.ID == ID)
            {
                return t;
            }
        }
        return null;
    }

}

public class ComponentTax
{
	public int TaxType { get; set; }

    public int MainTax { get; set; }

    public decimal Rate { get; set; }

    public ComponentTax()
	{
        
    }

    /// <summary>
    /// Each row gives one tax type's rate under one main tax, read by GetComponentRate.
    /// </summary>
    public static void GetComponentTaxes(SqlCommand Command, List<ComponentTax> ComponentTaxes)
    {
        ComponentTaxes.Clear();
        Command.CommandText = "SELECT * FROM ONEX.COMPONENTTAX";
        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter(Command);
        da.Fill(ds, "T");
        foreach (DataRow dr in ds.Tables["T"].Rows)
        {
            ComponentTax m = new ComponentTax();
            m.TaxType = (int)dr["TAXTYPE"];
            m.MainTax = (int)dr["MAINTAX"];
            m.Rate = (decimal)dr["RATE"];
            ComponentTaxes.Add(m);
        }
    }
}

/// <summary>
/// Fixed cess amounts: in CalculateTaxes, a positive value replaces the computed tax of the
/// matching cess type, and 0 keeps the computed tax.
/// </summary>
public class ManualCess
{
    public decimal DefaultCess { get; set; }
    public decimal StateCess { get; set; }
    public decimal NonAdvolCess { get; set; }

    public ManualCess(decimal defaultCess = 0, decimal stateCess = 0, decimal nonAdvolCess = 0)
    {
        DefaultCess = defaultCess;
        StateCess = stateCess;
        NonAdvolCess = nonAdvolCess;
    }
}
