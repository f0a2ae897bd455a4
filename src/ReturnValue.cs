/*
 * A mutable result bag that called code fills and its caller reads back. It holds identifiers,
 * amounts, dates, flags, names, a Key value and references to related objects. Each is a public
 * member whose default marks it unset.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using Dorleno.Accounts;
using Dorleno.Documents;

namespace Dorleno
{
    public class ReturnValue
    {
        //Int
        public int ID = 0;
        public int MainTax = 0;
        public int HSN = 0;
        public int Goods = 0;
        public int Batch = 0;
        public int Document = 0;
        public int Account = 0;
        public int ControlAccount = 0;
        public int ShortAddress = 0;
        public int AccountSet = 0;
        public int POSAddress = 0;
        public int Address = 0;
        public int Unit = 0;
        public int Location = 0;
        public int PCT = 0;
        public int StateId = 0;
        public int People = 0;
        public int ControlId = 0;
        public int Warehouse = 0;
        public int Region = 0;

        //Decimal
        public decimal Rate = 0;
        public decimal Distance = 0;
        public decimal Commission = 0;
        public decimal Cess = 0;
        public decimal SpecialCess = 0;
        public decimal CHFactor = 0;
        public decimal Points = 0;

        //DateTime
        public DateTime? ReportDate;
        /// <summary>
        /// The nullable dates are null when unset; Date is not nullable and stays DateTime.MinValue
        /// until assigned.
        /// </summary>
        public DateTime? Started;
        public DateTime? Ended;
        public DateTime? AltDate;
        public DateTime Date;

        //Bool
        public bool Cancelled = true;
        /// <summary>
        /// Cancelled, above, starts true, so a result reads as cancelled until cleared; TaxIncluded
        /// has no initializer and starts false.
        /// </summary>
        public bool TaxIncluded;
        public bool IsControl = false;
        public bool IsSpecialControl = false;
        public bool Done = false;
        public bool IsCash = false;        
        public bool IsBatch = false;
        public bool IsApproved = false;

        //String
        public string Name = "";
        public string Code = "";
        public string Type = "";
        public string Charge = "";
        public string Cash = "";
        public string GoodsName = "";
        public string Narration = "";
        public string Report = "";
        public string AccountName = "";
        /// <summary>
        /// AllowedTypes starts as O, unlike the other strings, which start empty.
        /// </summary>
        public string AllowedTypes = "O";
        public string StateName = "";
        public string FileName = "";
        public string InOut = "";
        public string Number = "";
        public string AltNumber = "";
        public string WarehouseName = "";
        public string Filter = "";

        /// <summary>
        /// Key starts as Key.None until set.
        /// </summary>
        public Key Key;
        public AddressType AddressType;

        //Return Values

        public JWPBNTypes JWPBNType;
        public EWAYIOVCTypes EWAYIOVCType;
        /// <summary>
        /// The selection box type defaults to Goods; JWPBNType and EWAYIOVCType have no
        /// initializer.
        /// </summary>
        public EntitySelectionBoxType EntitySelectionBoxType = EntitySelectionBoxType.Goods;


        //Object

        public NameTable NameTable;
        /// <summary>
        /// NameTable, SubDocument, GenBox and GetGeneralClasses start null, so a reader must check
        /// them before use.
        /// </summary>
        public SubDocument SubDocument;
        public GenBox GenBox;

        //List

        public List<GeneralClass> GetGeneralClasses;
    }
}
