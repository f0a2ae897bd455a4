/*
 * Turns database rows and the state of open GenBox and FinBox documents into plain objects,
 * DataTables and lists of display rows. SchemeObject, DepositObject and ChargeObject read ONEX
 * tables through a SqlConnection the caller passes in. The GetTable methods flatten per-line GST,
 * charge and bill data into DataTables, where TRANS and INVTRANS are always written as 0. The
 * wrapper classes expose nullable values for grids, so a zero or negative amount shows as null.
 * ForeignCurrencyObjects builds ledger-style rows and converts them by the exchange rate, and
 * BillParams collects the inputs needed for bill allocation.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Dorleno.Documents;

namespace Dorleno
{
/// <summary>
/// One row of ONEX.SCHEME, plus the card holder's usage for it. Fill it with ReadScheme, or with
/// ReadDataRow from a row that has the same column names.
/// </summary>
public class SchemeObject
{
    public int ID { get; set; }
    public int Goods { get; set; }
    public DateTime BeginDate { get; set; }
    public DateTime EndDate { get; set; }
    public bool CardHolder { get; set; }
    public SchemeType SchemeType { get; set; }
    public int OtherGoods { get; set; }
    public decimal Quantity { get; set; }
    public decimal MinQuantity { get; set; }
    public decimal MaxQuantity { get; set; }
    public bool IsSingleBill { get; set; }
    public decimal RateA { get; set; }
    public decimal RateB { get; set; }
    public decimal RateC { get; set; }
    public decimal Discount { get; set; }
    public decimal Used { get; set; }
    
    /// <summary>
    /// Becomes true only at the end of ReadDataRow. ReadScheme resets it to false before it
    /// queries.
    /// </summary>
    public bool IsValid { get; set; }
    
    /// <summary>
    /// Loads the scheme with the given ID. Zero or several matching rows throw DorlenoException,
    /// and a NULL column makes ReadDataRow's casts throw. So any normal return gives true, because
    /// ReadDataRow sets IsValid last.
    /// </summary>
    public bool ReadScheme(int scheme, SqlConnection Connection, int Card)
    {
        ID = scheme;
        IsValid = false;                
        
        // SELECT * is enough because ReadDataRow picks columns by name, not by position.
        SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.SCHEME WHERE ID = " + ID.ToString() + ";", Connection);
        DataSet dataSet = new DataSet();
        SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
        dataAdapter.Fill(dataSet, "T");
        
        if (dataSet.Tables["T"].Rows.Count == 1)
        {
            ReadDataRow(dataSet.Tables["T"].Rows[0]);
            
            // Card usage is loaded only for a cardholder on a multi-bill rate (RateDiscount) scheme that has
            // no minimum and a positive maximum cap. In every other case Used keeps whatever value
            // it had before.
            if (Card > 0 && (!IsSingleBill) && SchemeType == SchemeType.RateDiscount && MinQuantity == decimal.Zero && MaxQuantity > decimal.Zero)
            {
                // Reuses the same command object and only swaps its text, so it keeps the
                // connection it was built with.
                cmd.CommandText = "SELECT SUM(QUANTITY) FROM ONEX.CARDSCHEME WHERE CARDHOLDER = " + Card.ToString() + " AND SCHEME = " + ID.ToString();
                
                // SqlDataAdapter.Fill closes the connection again if it had to open it, while
                // ExecuteScalar needs an open connection. So this query works only when the caller
                // passes a connection that is already open. SUM over no matching rows gives NULL,
                // which arrives as DBNull.Value.
                object result = cmd.ExecuteScalar();

                if (result != DBNull.Value)
                {
                    // The unboxing cast needs SUM(QUANTITY) to come back as a decimal. Any other
                    // column type throws InvalidCastException.
                    Used = (decimal)result;
                }                
            }                                                               
        }
        else
        {
            throw new DorlenoException("Invalid Scheme !");
        }

        return IsValid;
    }
    
    /// <summary>
    /// Maps each column onto a property. SRATEA to SRATEC feed RateA to RateC, and SRATED feeds
    /// Discount. Each cast needs the column's exact CLR type: for example, an int column read as
    /// decimal throws.
    /// </summary>
    public void ReadDataRow(DataRow R)
    {
        ID = (int)R["ID"];
        Goods = (int)R["GOODS"];
        BeginDate = (DateTime)R["BEGINDATE"];
        EndDate = (DateTime)R["ENDDATE"];
        // Any value other than "Y" counts as false, and any TYPE other than "R" is read as
        // QuantityDiscount. A NULL in any of these columns makes the cast throw.
        CardHolder = (string)R["CARDHOLDER"] == "Y" ? true : false;
        SchemeType = (string)R["TYPE"] == "R" ? SchemeType.RateDiscount : SchemeType.QuantityDiscount;
        OtherGoods = (int)R["OTHERGOODS"];
        Quantity = (decimal)R["QUANTITY"];
        MinQuantity = (decimal)R["MINQUANTITY"];
        MaxQuantity = (decimal)R["MAXQUANTITY"];
        IsSingleBill = (string)R["SINGLEBILL"] == "Y" ? true : false;
        RateA = (decimal)R["SRATEA"];
        RateB = (decimal)R["SRATEB"];
        RateC = (decimal)R["SRATEC"];
        Discount = (decimal)R["SRATED"];            
        IsValid = true;
    }    
}
/// <summary>
/// One deposit account linked to a goods item, with the account's name.
/// </summary>
public class DepositObject
{
    public int Account { get; set; }
    
    public string Name { get; set; }
    
    public decimal Amount { get; set; }
    
    /// <summary>
    /// Builds a new list with one entry per GOODSDEPOSIT row for the goods. The inner join drops
    /// deposits whose account has no ONEX.ACCOUNT row. A goods item with no deposits gives an empty
    /// list, not null.
    /// </summary>
    public static List<DepositObject> ReadDeposits(int goods, SqlConnection Connection)
    {
        List<DepositObject> Items = new List<DepositObject>();
        
        SqlCommand cmd = new SqlCommand("SELECT G.ACCOUNT, G.AMOUNT, A.NAME FROM ONEX.GOODSDEPOSIT AS G INNER JOIN ONEX.ACCOUNT AS A ON G.ACCOUNT = A.ID WHERE G.GOODS = " + goods.ToString() + ";", Connection);
        DataSet dataSet = new DataSet();
        SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
        dataAdapter.Fill(dataSet, "T");
        
        foreach (DataRow R in dataSet.Tables["T"].Rows)
        {
            DepositObject dr = new DepositObject();
            dr.Account = (int)R["ACCOUNT"];
            dr.Name = (string)R["NAME"];
            dr.Amount = (decimal)R["AMOUNT"];
            Items.Add(dr);
        }
        
        return Items;
    }
} 
/// <summary>
/// One tax type's figures for one inventory line. Entries whose Valid is false are skipped by both
/// GetTable methods and by GSTObjectWrapper.GetGSTObjectWrappers.
/// </summary>
public class GSTObject
{
	/// <summary>
	/// A public field with no initializer, so it starts false. This constructor never sets it.
	/// </summary>
	public bool Valid;
	    
	public TaxType TaxType { get; set; }
    
    public int Account { get; set; }
    
    public decimal Rate { get; set; }
    
    public decimal Taxable { get; set; }
    
    public decimal Tax { get; set; }
    
    public decimal ITC { get; set; }
    
    /// <summary>
    /// Only TaxType is set here. Rate, Taxable, Tax and ITC start at zero.
    /// </summary>
    public GSTObject(TaxType T, GenBox G)
    {
    	TaxType = T;
    }
    
    /// <summary>
    /// Builds a table with one row per valid GST entry of each line that has goods. For example, a
    /// line with SNO 3 that holds valid CGST and SGST entries adds two rows, both with SNO 3. Lines
    /// without goods and invalid entries add nothing.
    /// </summary>
    public static DataTable GetTable(GenBox G)
    {
        DataTable Table = new DataTable();
        
        DataColumn col = new DataColumn("SNO", System.Type.GetType("System.Int32"));
        Table.Columns.Add(col);
        
        col = new DataColumn("TRANS", System.Type.GetType("System.Int32"));
        Table.Columns.Add(col);
                        
        col = new DataColumn("INVTRANS", System.Type.GetType("System.Int32"));
        Table.Columns.Add(col);
        
        col = new DataColumn("TAXTYPE", System.Type.GetType("System.Int32"));
        Table.Columns.Add(col);
        
        col = new DataColumn("RATE", System.Type.GetType("System.Decimal"));
        Table.Columns.Add(col);
        
        col = new DataColumn("TAXABLE", System.Type.GetType("System.Decimal"));
        Table.Columns.Add(col);
        
        col = new DataColumn("TAX", System.Type.GetType("System.Decimal"));
        Table.Columns.Add(col);
        
        col = new DataColumn("ITC", System.Type.GetType("System.Decimal"));
        Table.Columns.Add(col);
        
        foreach (InvetoryObject I in G.MainList)
        {
            if (I.HasGoods)
            {
                foreach (GSTObject T in I.GSTS)
                {
                    if (T.Valid)
                    {
                        DataRow R = Table.NewRow();
                        R["SNO"] = I.SNO;
                        R["TRANS"] = 0;
                        R["INVTRANS"] = 0;
                        // Stores the tax type's numeric ID, not the TaxType object.
                        R["TAXTYPE"] = T.TaxType.ID;
                        R["RATE"] = T.Rate;
                        R["TAXABLE"] = T.Taxable;
                        R["TAX"] = T.Tax;
                        R["ITC"] = T.ITC;
                        
                        Table.Rows.Add(R);
                    }
                }
            }
        }
                
        return Table;
    }

    /// <summary>
    /// Builds one row per line that has goods. Each selected candidate tax type adds one decimal
    /// column, named by its FieldName. Two selected candidates with the same FieldName, or one that
    /// reuses NAME, AMOUNT, TAXABLE or RATE, make Columns.Add throw DuplicateNameException.
    /// </summary>
    public static DataTable GetDisplayTable(GenBox G)
    {
        DataTable Table = new DataTable();

        DataColumn col = new DataColumn("NAME", System.Type.GetType("System.String"));
        Table.Columns.Add(col);

        col = new DataColumn("AMOUNT", System.Type.GetType("System.Decimal"));
        Table.Columns.Add(col);

        col = new DataColumn("TAXABLE", System.Type.GetType("System.Decimal"));
        Table.Columns.Add(col);

        col = new DataColumn("RATE", System.Type.GetType("System.String"));
        Table.Columns.Add(col);

        foreach (CandidateTaxType cand in G.TaxTypesList)
        {
            if (cand.Selected)
            {
                col = new DataColumn(cand.FieldName, System.Type.GetType("System.Decimal"));
                Table.Columns.Add(col);
            }
        }

        foreach (InvetoryObject I in G.MainList)
        {
            if (I.HasGoods)
            {
                DataRow R = Table.NewRow();
                R["NAME"] = I.Name;
                R["AMOUNT"] = I.Amount.Value;
                R["TAXABLE"] = I.Taxable;
                R["RATE"] = I.MainTax;

                // A tax column stays DBNull on a row when the line has no valid GST entry of that
                // type. Only the first valid match is written, because the loop breaks after it.
                foreach (CandidateTaxType cand in G.TaxTypesList)
                {
                    if (cand.Selected)
                    {
                        foreach (GSTObject T in I.GSTS)
                        {
                            if (T.TaxType == cand.TaxType && T.Valid)
                            {
                                R[cand.FieldName] = T.Tax;
                                break;
                            }
                        }
                    }
                }
                
                Table.Rows.Add(R);
            }
        }

        return Table;
    }    
}
/// <summary>
/// Wraps one GSTObject for a grid. Each numeric property returns null unless the stored value is
/// above zero, so zero cells show blank.
/// </summary>
public class GSTObjectWrapper
{
    public InvetoryObject I { get; set; }
    
    public GSTObject GST { get; set; }
    
    /// <summary>
    /// Reads through GST.TaxType, so a wrapper built with a null GST or a GST without a TaxType
    /// throws here.
    /// </summary>
    public string Name { get { return GST.TaxType.ShortName; } }
    
    public decimal? Taxable 
    { 
        get 
        { 
            if (GST.Taxable > decimal.Zero) 
            { 
                return GST.Taxable; 
            } 
            
            return null; 
        } 
    }
    public decimal? Rate 
    { 
        get 
        { 
            if (GST.Rate > decimal.Zero) 
            { 
                return GST.Rate; 
            } 
            
            return null; 
        } 
    }        
    public decimal? Tax 
    { 
        get 
        { 
            if (GST.Tax > decimal.Zero) 
            { 
                return GST.Tax; 
            } 
            
            return null; 
        } 
    }
    public decimal? ITC 
    { 
        get 
        { 
            if (GST.ITC > decimal.Zero) 
            { 
                return GST.ITC; 
            } 
            
            return null; 
        } 
    }
        
    public GSTObjectWrapper(InvetoryObject i, GSTObject g)
    {
        I = i;
        GST = g;
    }
    
    /// <summary>
    /// Returns wrappers only for the line's valid GST entries, in their list order, typed as object
    /// for binding.
    /// </summary>
    public static List<object> GetGSTObjectWrappers(InvetoryObject I)
    {
        List<object> List = new List<object>();
		        
        foreach (GSTObject GST in I.GSTS)
        {
            if (GST.Valid)
            {
                List.Add(new GSTObjectWrapper(I, GST));
            }
        }

        return List;
    }
} 
/// <summary>
/// One charge account applied to a goods line. ReadCharges fills Account, Name and Rate from
/// ONEX.GOODSTAX; Base and Amount are set elsewhere.
/// </summary>
public class ChargeObject
{
    public int Account { get; set; }
    
    public string Name { get; set; }
    
    public decimal Base { get; set; }
    
    public decimal Rate { get; set; }
    
    public decimal Amount { get; set; }

    /// <summary>
    /// "A" is shown as Add by both wrappers. Any other value, including null, is shown as Deduct.
    /// </summary>
    public string Effect { get; set; } = "A";

    /// <summary>
    /// Adds to the list the caller passes in rather than making a new one. Calling it twice on the
    /// same list adds every charge twice. New entries keep Base and Amount at zero.
    /// </summary>
    public static void ReadCharges(int goods, List<ChargeObject> Charges, SqlConnection Connection)
    {
        SqlCommand cmd = new SqlCommand("SELECT G.ACCOUNT, G.RATE, A.NAME FROM ONEX.GOODSTAX AS G INNER JOIN ONEX.ACCOUNT AS A ON G.ACCOUNT = A.ID WHERE G.GOODS = " + goods.ToString() + ";", Connection);
        DataSet dataSet = new DataSet();
        SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
        dataAdapter.Fill(dataSet, "T");
        
        foreach (DataRow R in dataSet.Tables["T"].Rows)
        {
            ChargeObject dr = new ChargeObject();
            dr.Account = (int)R["ACCOUNT"];
            dr.Name = (string)R["NAME"];
            dr.Rate = (decimal)R["RATE"];
            Charges.Add(dr);
        }
    }
        
    /// <summary>
    /// Builds one row per charge whose Amount is above zero, on each line that has goods. Charges
    /// with zero or negative amounts are left out of the table.
    /// </summary>
    public static DataTable GetTable(GenBox G)
    {
        DataTable Table = new DataTable();
        
        DataColumn col = new DataColumn("SNO", System.Type.GetType("System.Int32"));                               
        Table.Columns.Add(col);
        
        col = new DataColumn("TRANS", System.Type.GetType("System.Int32"));
        Table.Columns.Add(col);
        
        col = new DataColumn("INVTRANS", System.Type.GetType("System.Int32"));
        Table.Columns.Add(col);
        
        col = new DataColumn("ACCOUNT", System.Type.GetType("System.Int32"));
        Table.Columns.Add(col);
        
        col = new DataColumn("BASE", System.Type.GetType("System.Decimal"));                               
        Table.Columns.Add(col);
        
        col = new DataColumn("RATE", System.Type.GetType("System.Decimal"));                               
        Table.Columns.Add(col);
        
        col = new DataColumn("AMOUNT", System.Type.GetType("System.Decimal"));                               
        Table.Columns.Add(col);
        
        col = new DataColumn("EFFECT", System.Type.GetType("System.String"));
        Table.Columns.Add(col);
                        
        foreach (InvetoryObject I in G.MainList)
        {
            if (I.HasGoods)
            {
                foreach (ChargeObject C in I.Goods.Charges)
                {                    
                    if (C.Amount > decimal.Zero)
                    {                                                                       
                        DataRow R = Table.NewRow();
                        R["SNO"] = I.SNO;
                        R["TRANS"] = 0;
                        R["INVTRANS"] = 0;
                        R["ACCOUNT"] = C.Account;
                        R["BASE"] = C.Base;
                        R["RATE"] = C.Rate;
                        R["AMOUNT"] = C.Amount;
                        R["EFFECT"] = C.Effect;
                
                        Table.Rows.Add(R);
                    }
                }
            }
        }
                
        return Table;
    }
}
/// <summary>
/// Returns the account ID that ChargeWrapper matches against ChargeObject.Account.
/// </summary>
public delegate int GetCharge();
/// <summary>
/// Gives one row per inventory line for a single charge account, chosen by the GetCharge delegate.
/// Each property searches the line's charges again, so a change to the charges or to the delegate's
/// result shows up on the next read.
/// </summary>
public class ChargeWrapper
{
	public GetCharge GetCharge;
	
    public InvetoryObject I { get; set; }
    
    public string Name { get { return I.Name; } }
    
    public decimal? Base 
    { 
        get 
        { 
            ChargeObject C = GetChargeObject();
            
            if (C != null)
            {
                if (C.Base > decimal.Zero)
                {
                    return C.Base;
                }
            }                                
            
            return null; 
        } 
    }
    
    /// <summary>
    /// A stored positive Rate wins. Otherwise the rate is worked out as Amount * 100 / Base and
    /// rounded by Settings.Global.RateRoundOff. For example, Amount 18 on Base 200 gives 9. The
    /// result is null when there is no charge, or when Base or Amount is not positive.
    /// </summary>
    public decimal? Rate 
    { 
        get 
        { 
            ChargeObject C = GetChargeObject();
            
            if (C != null)
            {
                if (C.Rate > decimal.Zero)
                {
                    return C.Rate; 
                }
                else if (C.Base > decimal.Zero && C.Amount > decimal.Zero)
                {
                    return Rounding.GetRounded(C.Amount * 100 / C.Base, Settings.Global.RateRoundOff);
                }
            }                
            
            return null; 
        } 
    }
    
    public decimal? Amount 
    { 
        get 
        { 
            ChargeObject C = GetChargeObject();
            
            if (C != null)
            {
                if (C.Amount > decimal.Zero)
                {
                    return C.Amount; 
                }  
            }                                
            
            return null; 
        } 
    }
    
    /// <summary>
    /// Returns an empty string when the line has no matching charge or the charge's Amount is not
    /// positive.
    /// </summary>
    public string Effect
    {
    	get
    	{
            ChargeObject C = GetChargeObject();
            
            if (C != null)
            {
                if (C.Amount > decimal.Zero)
                {
                    return C.Effect == "A" ? "Add" : "Deduct";
                }                
            }                                
            
            return "";
    	}
    }
        
    /// <summary>
    /// Returns the first charge on the line whose Account equals the delegate's result, or null
    /// when none does. The delegate is called again on every pass of the loop.
    /// </summary>
    public ChargeObject GetChargeObject()
    {
        foreach (ChargeObject C in I.Goods.Charges)
        {
            if (C.Account == GetCharge())
            {
                return C;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Makes one wrapper per line that has goods. All of them share the same delegate, so they all
    /// show the same charge account.
    /// </summary>
    public static List<object> GetList(GenBox G, GetCharge g)
    {
        List<object> List = new List<object>();
		        
        foreach (InvetoryObject I in G.MainList)
        {
            if (I.HasGoods)
            {
                List.Add(new ChargeWrapper(I, g));
            }
        }

        return List;
    }
    
    public ChargeWrapper(InvetoryObject i, GetCharge g)
    {
        I = i;
        GetCharge = g;
    }
} 
/// <summary>
/// Wraps one ChargeObject of one line. Unlike ChargeWrapper, it holds the charge directly instead
/// of searching for it by account.
/// </summary>
public class ChargeObjectWrapper
{
    public InvetoryObject I { get; set; }
    
    public ChargeObject Charge { get; set; }
    
    public string Name { get { return Charge.Name; } }
    
    public decimal? Base 
    { 
        get 
        { 
            if (Charge.Base > decimal.Zero) 
            { 
                return Charge.Base; 
            } 
            
            return null; 
        } 
    }
    /// <summary>
    /// Follows the same rule as ChargeWrapper.Rate: a positive stored Rate first, then Amount * 100
    /// / Base when both are above zero, then null.
    /// </summary>
    public decimal? Rate 
    { 
        get 
        { 
             if (Charge.Rate > decimal.Zero)
             {
                 return Charge.Rate; 
             }
             else if (Charge.Base > decimal.Zero && Charge.Amount > decimal.Zero)
             {
                 return Rounding.GetRounded(Charge.Amount * 100 / Charge.Base, Settings.Global.RateRoundOff);
             }
            
            return null; 
        } 
    }        
    public decimal? Amount 
    { 
        get 
        { 
            if (Charge.Amount > decimal.Zero) 
            { 
                return Charge.Amount; 
            } 
            
            return null; 
        } 
    }
    
    public string Effect
    {
    	get
    	{
            if (Charge.Amount > decimal.Zero)
            {
                return Charge.Effect == "A" ? "Add" : "Deduct";
            }  
            
            return "";
    	}
    }
    
    /// <summary>
    /// Always returns the fixed text "Edit", whatever the charge holds.
    /// </summary>
    public string Taxable { get { return "Edit"; } }
        
    public ChargeObjectWrapper(InvetoryObject i, ChargeObject c)
    {
        I = i;
        Charge = c;
    }
    
    /// <summary>
    /// Adds every charge on the line, including those whose Amount is zero. Their numeric cells
    /// show blank through the null-returning properties.
    /// </summary>
    public static List<object> GetChargeObjectWrappers(InvetoryObject I)
    {
        List<object> List = new List<object>();
		        
        foreach (ChargeObject C in I.Goods.Charges)
        {
            List.Add(new ChargeObjectWrapper(I, C));            
        }

        return List;
    }
} 
/// <summary>
/// One row of the foreign-currency view. All money fields are nullable, so a side with no amount
/// can stay empty.
/// </summary>
public class ForeignCurrencyObject
{
    public string Name { get; set; }
    
    public decimal? Rate { get; set; }
    
    public decimal? Amount { get; set; }
                
    public decimal? Debit { get; set; }
    
    public decimal? Credit { get; set; }
    
    public decimal? Discount { get; set; }
    
    public decimal? Taxable { get; set; }
    
    public decimal? Net { get; set; }
    
    /// <summary>
    /// Builds the rows in a fixed order: goods lines, then charges, then GST rows, then other rows
    /// with a positive Account, then round-off. After that it divides every money field by the
    /// exchange rate.
    /// </summary>
    public static List<object> ForeignCurrencyObjects(GenBox G)
    {                
        List<object> Items = new List<object>();
        ForeignCurrencyObject I;
        
        foreach (InvetoryObject R in G.MainList)
        {
            if (R.HasGoods)
            {
                I = new ForeignCurrencyObject();
                I.Name = R.Name;
                
                // IsChecked is a nullable bool, so both null and false count as unchecked. An
                // unchecked line is still added, but with only its Name set.
                if (G.TaxPanel.AmountPost.IsChecked == true)
                {
                    I.Rate = GenBoxSupport.GetValue(R.Rate);
                    I.Amount = GenBoxSupport.GetValue(R.Amount);
                    
                    // When MainSide is "D" the line's amount goes to Credit, otherwise to Debit.
                    // The same side rule is used for round-off below.
                    if (G.Document.MainSide == "D")
                    {
                        I.Credit = GenBoxSupport.GetValue(I.Amount);
                    }
                    else
                    {
                        I.Debit = GenBoxSupport.GetValue(I.Amount);
                    }
    
                    I.Discount = GenBoxSupport.GetValue(R.Discount);
                    I.Taxable = R.Taxable;
                    I.Net = R.Net;
                }
                
                Items.Add(I);
            }
        }
        
        foreach (FinanceObject F in G.ChargeList)
        {
            I = new ForeignCurrencyObject();
            I.Name = F.Name;
            // Debit + Credit is null if either side is null, because lifted decimal addition gives
            // null. Amount is divided by the exchange rate below, like the other money fields.
            I.Amount = F.Debit + F.Credit;
            I.Debit = F.Debit;
            I.Credit = F.Credit;
            Items.Add(I);
        }

        foreach (FinanceObject F in G.GSTList)
        {
            I = new ForeignCurrencyObject();
            I.Name = F.Name;
            I.Amount = F.Debit + F.Credit;
            I.Debit = F.Debit;
            I.Credit = F.Credit;
            Items.Add(I);
        }

        foreach (FinanceObject F in G.OtherList)
        {
            // Rows with an Account of zero or less are left out.
            if (F.Account > 0)
            {
                I = new ForeignCurrencyObject();
                I.Name = F.Name;
                I.Amount = F.Debit + F.Credit;
                I.Debit = F.Debit;
                I.Credit = F.Credit;
                Items.Add(I);
            }
        }

        // Adds a round-off row only when the amount is not zero, always as a positive amount. The
        // sign picks the side. With MainSide "D", +0.40 goes to Credit and -0.40 to Debit; with
        // any other MainSide, +0.40 goes to Debit.
        if (G.RoundOff.Amount != decimal.Zero)
        {
           I = new ForeignCurrencyObject();
           I.Name = SpecialAccount.GetSpecialAccount(SpecialAccountType.RoundOff).Name;
           I.Amount = Math.Abs(G.RoundOff.Amount);

            if (G.Document.MainSide == "D")
            {
                if (G.RoundOff.Amount > decimal.Zero)
                {
                    I.Credit = I.Amount;
                }
                else
                {
                    I.Debit = I.Amount;
                }
            }
            else
            {
                if (G.RoundOff.Amount < decimal.Zero)
                {
                    I.Credit = I.Amount;
                }
                else
                {
                    I.Debit = I.Amount;
                }
            }

            Items.Add(I);
        }

        decimal Exchange = G.GeneralPanel.Exchange.Amount;

        // divide local currency amounts with exchange rate to get ForeignCurrency amounts
        if (Exchange > decimal.Zero)
        {
            foreach (ForeignCurrencyObject R in Items)
            {
                // Works on every row, so a field that was never set still passes through
                // GenBoxSupport.GetValue. For example, an Amount of 8300 at an exchange rate of 83
                // becomes 100. When Exchange is zero or less the loop is skipped, and all values
                // stay in local currency.
                R.Rate = GenBoxSupport.GetValue(R.Rate) / Exchange;                
                R.Amount = GenBoxSupport.GetValue(R.Amount) / Exchange;
                R.Debit = GenBoxSupport.GetValue(R.Debit) / Exchange;
                R.Credit = GenBoxSupport.GetValue(R.Credit) / Exchange;
                R.Discount = GenBoxSupport.GetValue(R.Discount) / Exchange;
                R.Taxable = GenBoxSupport.GetValue(R.Taxable) / Exchange;
                R.Net = GenBoxSupport.GetValue(R.Net) / Exchange;               
            }
        }
         
        return Items;
    }
} 

#region Bills

/// <summary>
/// One bill that a payment can be set against. Of its fields, only Bill, Payment and Allocation
/// reach the table that GetTable builds.
/// </summary>
public class BillObject
{
    public int Bill { get; set; }                        
    public int Payment { get; set; }
    
    public DateTime Date { get; set; }
    public DateTime DueDate { get; set; }
    
    public string Number { get; set; }
    public string DocumentName { get; set; }
    
    public decimal Amount { get; set; }
    public decimal Balance { get; set; }
    public decimal Allocation { get; set; }
    
    public decimal Discount { get; set; }
    public decimal Percent { get; set; }
    
    public string Customer { get; set; }
	
	/// <summary>
	/// Each object in the list is cast to BillObject by the foreach, so any other type throws
	/// InvalidCastException. The AMOUNT column takes Allocation, not Amount.
	/// </summary>
	public static DataTable GetTable(List<object> Bills)
	{
        DataTable Table = new DataTable();
        
        DataColumn col = new DataColumn("BILL", System.Type.GetType("System.Int32"));
        Table.Columns.Add(col);
        
        col = new DataColumn("PAYMENT", System.Type.GetType("System.Int32"));
        Table.Columns.Add(col);
        
        col = new DataColumn("AMOUNT", System.Type.GetType("System.Decimal"));
        Table.Columns.Add(col);
                        
        foreach (BillObject I in Bills)
        {
            DataRow R = Table.NewRow();
            R["BILL"] = I.Bill;
            R["PAYMENT"] = I.Payment;
            R["AMOUNT"] = I.Allocation;
            
            Table.Rows.Add(R);
        }
                
        return Table;
	}
}
/// <summary>
/// Gathers what bill allocation needs, from either a GenBox or a FinBox document, under the same
/// field names.
/// </summary>
public class BillParams
{
    public int Account;
    public int People;
    public int ParentId;
    
    public string Party = "";
    public DateTime Date = DateTime.Now;
    public int CreditPeriod;
    public decimal Amount;
    public decimal PriorPeriod;
    public bool Skip;

    public bool IsViewMode;
    
    public Document Document;
    public DocumentEditMode DocumentEditMode;
    /// <summary>
    /// Reads through Document, which only the constructors set.
    /// </summary>
    public bool IsBill { get { return Document.IsBill; } }

    public List<object> Bills;
    
    /// <summary>
    /// People is the subaccount ID only when it has a control account, otherwise 0. ParentId is
    /// kept only in Edit mode.
    /// </summary>
    public BillParams(GenBox G)
    {
        Account = G.Account.ID;
        People = G.People.ControlAccount > 0 ? G.People.ID : 0;
        ParentId = (G.Mode == DocumentEditMode.Edit) ? G.ParentId : 0;

        Party = G.Account.EntityName;
        Date = G.DocDate.Date.Value;
        CreditPeriod = G.EntityObjects.Account.CreditPeriod;
        Amount = G.Net;
        PriorPeriod = G.EntityObjects.Account.PriorPeriod;
        // Skip is true when the account is not bill-allocated.
        Skip = !G.EntityObjects.Account.BillAllocated;
        
        DocumentEditMode = G.Mode;
        Document = G.Document;
        
        // Keeps the account's own Bills list, not a copy, so changes made through BillParams.Bills
        // reach the account.
        Bills = G.EntityObjects.Account.Bills;
        IsViewMode = G.IsViewMode;
    }

    public BillParams(FinBox F)
    {
        Account = F.PartyAccount.ID;
        People = F.Subaccount.ControlAccount > 0 ? F.Subaccount.ID : 0;
        ParentId = (F.Mode == DocumentEditMode.Edit) ? F.ParentId : 0;

        Party = F.PartyAccount.EntityName;
        Date = F.DocDate.Date.Value;
        CreditPeriod = F.CreditPeriod;
        Amount = F.Net;
        PriorPeriod = F.PriorPeriod;
        Skip = !F.BillAllocated;
        
        DocumentEditMode = F.Mode;
        Document = F.Document;
        
        Bills = F.Bills;
        IsViewMode = F.IsViewMode;
    }
    
    /// <summary>
    /// Returns the IDs of the two document types whose bills offset this one. For example, SUI or
    /// CNI gives the IDs of PAY and DNI, and CNO or REC gives those of SUO and DNO. Any other type
    /// gives an array of two zeros.
    /// </summary>
    public int[] GetDocIDs()
    {
        switch (Document.DType)
        {
            case "SUI":
            case "CNI":
                return [Document.GetDocument("PAY").ID, Document.GetDocument("DNI").ID];                
            case "PAY":
            case "DNI":
                return [Document.GetDocument("SUI").ID, Document.GetDocument("CNI").ID];                           
            case "SUO":
            case "DNO":
                return [Document.GetDocument("REC").ID, Document.GetDocument("CNO").ID];                                           
            case "CNO":
            case "REC":
                return [Document.GetDocument("SUO").ID, Document.GetDocument("DNO").ID];                
            default:
                return new int[2];
        }                
    }
}

#endregion

#region Order
/// <summary>
/// One code and quantity in an order.
/// </summary>
public class OrderItem
{
    public string Code
    {
        get; set;
    }
    public decimal Quantity
    {
        get; set;
    }
    public bool IsDivision
    {
        get; set;
    }
    public string Free
    {
        get; set;
    }

    /// <summary>
    /// When left out, isDivision is false and free is "N".
    /// </summary>
    public OrderItem(string code, decimal quantity, bool isDivision = false, string free = "N")
    {
        this.Code = code;
        this.Quantity = quantity;
        this.IsDivision = isDivision;
        this.Free = free;
    }
}
#endregion
}
