/*
 * Carries values between a caller and the code it calls. Every member is public and mutable, and
 * most start at zero, empty or false, so a caller fills in only what it uses and reads back what
 * was set.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Dorleno
{
    public class IOParams
    {
        //ID
        public int ID = 0;
        public int OldID = 0;
        public int ParentID = 0;
        public int Account = 0;
        public int Goods = 0;
        public int GoodsGroup = 0;
        public int Decimals = 0;
        public int Country = 0;
        public int Unit = 0;
        public int PCT = 0;
        public int People = 0;
        public int Document = 0;
        public int MainTax = 0;
        public int State = 0;
        public int ListOrder = 0;
        public int Machine = 0;
        public int Production = 0;
        public int RetID = 0;
        public int Location = 0;
        public int Warehouse = 0;
        public int Expdays = 0;
        public int Batch = 0;
        /// <summary>
        /// Copies starts at 1, not 0 like the other counts.
        /// </summary>
        public int Copies = 1;

        //Decimal
        public decimal ConversionFactor = 0;
        public decimal Rate = 0;
        public decimal Amount = 0;
        public decimal Exchange = 0;
        public decimal Cess = 0;
        public decimal SpecialCess = 0;
        public decimal Quantity = 0;
        public decimal Purchase = 0;
        public decimal Sale = 0;
        public decimal Mrp = 0;
        public decimal Cost = 0;
        public decimal Wholesale = 0;
        public decimal Cardsale = 0;

        //DateTime
        public DateTime Date;
        /// <summary>
        /// From and To, like Date, are not nullable and hold DateTime.MinValue until set; Started
        /// and Ended are null when unset.
        /// </summary>
        public DateTime From;
        public DateTime To;
        public DateTime? Started;
        public DateTime? Ended;


        //String
        public string Name { get; set; } = "";
        /// <summary>
        /// Name and ShortName are properties rather than fields, so WPF data binding can reach
        /// them; the fields here cannot be bound.
        /// </summary>
        public string ShortName { get; set; } = "";
        public string Code = "";
        public string Type = "";
        public string Side = "";
        public string Description = "";
        public string Sql = "";
        public string Title = "";
        public string BinNumber = "";
        public string Number = "";
        public string CaptionOne = "";
        public string InputOne = "";
        public string CaptionTwo = "";
        public string InputTwo = "";
        /// <summary>
        /// RateType starts as A, the only string here with a non-empty default.
        /// </summary>
        public string RateType = "A";
        public string Mobile = "";
        public string eMail = "";
        public string Subject = "";
        public string Schedule = "";
        public string UnitName = "";
        public string BatchName = "";
        public string LocationName = "";
        public string GoodsName = "";
        public string ParentType = "";
        public string Mode = "";
        public string WarehouseName = "";        

        //Bool
        public bool IsCancelled = true;
        /// <summary>
        /// IsCancelled, above, starts true, so the result reads as cancelled unless the called code
        /// clears it.
        /// </summary>
        public bool TaxIncluded = false;
        public bool BreakUp = false;
        public bool ForeignCurrency = false;
        public bool IsTrading = false;
        public bool IsBuiltIn = false;
        public bool IsReadOnly = false;
        public bool Done = false;       
        public bool IsRate = false;
        public bool IsNew = false;
        public bool IsTotal = false;

        /// <summary>
        /// WHTType defaults to Receipt and ErrorResult to NoError; CurrentDocument, NameTable,
        /// GeneralClasses and Row start null.
        /// </summary>
        public WHTTypes WHTType = WHTTypes.Receipt;
        public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;

        //Object

        public Document CurrentDocument;
        public NameTable NameTable;
        public CallMode CallMode;

        //Data

        public List<GeneralClass> GeneralClasses;

        //DataRow

        public DataRow Row;
    }
}
