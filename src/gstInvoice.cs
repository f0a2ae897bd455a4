/*
 * Builds the GST e-invoice and e-way bill payload from a DocumentData read and turns it into JSON.
 * ReadData creates DocumentData, awaits its asynchronous read, then FillData copies transaction,
 * seller, buyer, dispatch, ship, export and e-way values into the nested sections. FillData also
 * builds one gstItem per INVTRANS row and adds up the invoice totals. GetJson serializes the whole
 * object graph with Newtonsoft.Json, and every public property becomes a JSON field. FillData
 * appends to ItemList, so calling it twice on one object repeats every item.
 */
using Newtonsoft.Json;
using System.Data;

namespace Dorleno
{
    public class gstInvoice
    {

        public string Version { get; set; } = @"1.1";
        public gstTransactionDetails TranDtls { get; set; } = new gstTransactionDetails();
        public gstDocumentDetails DocDtls { get; set; } = new gstDocumentDetails();
        public gstSellerDetails SellerDtls { get; set; } = new gstSellerDetails();
        public gstBuyerDetails BuyerDtls { get; set; } = new gstBuyerDetails();
        public gstDespatchDetails DispDtls { get; set; } = new gstDespatchDetails();
        public gstShipDetails ShipDtls { get; set; } = new gstShipDetails();
        public List<gstItem> ItemList { get; set; } = new List<gstItem>();
        public gstValueDetails ValDtls { get; set; } = new gstValueDetails();
        public gstPaymentDetails PayDtls { get; set; } = new gstPaymentDetails();
        public gstReferenceDetails RefDtls { get; set; } = new gstReferenceDetails();
        public List<gstAdditionalDocumentDetails> AddlDocDtls { get; set; } = new List<gstAdditionalDocumentDetails>();
        public gstExportDetails ExpDtls { get; set; } = new gstExportDetails();
        public gstEWayDetails EwbDtls { get; set; } = new gstEWayDetails();
        
       
        /// <summary>
        /// This field is static, so changing it changes the date text produced for every invoice.
        /// </summary>
        public static string Separator = @"/";

        /// <summary>
        /// One empty additional-document entry is added so that AddlDocDtls is never an empty list
        /// when serialized.
        /// </summary>
        public gstInvoice()
        {
            AddlDocDtls.Add(new gstAdditionalDocumentDetails());
        }

        /// <summary>
        /// Day and month are padded to two digits, so day 7 of month 9 becomes 07/09/ followed by
        /// the year as written.
        /// </summary>
        public static string GetDate(DateTime Date)
        {
            return Date.Day.ToString().PadLeft(2, '0') + (Separator) + Date.Month.ToString().PadLeft(2, '0') + (Separator) + Date.Year.ToString();
        }

        /// <summary>
        /// Null or empty input returns 0. Otherwise the trimmed text must parse as an int, so "
        /// 123456 " gives 123456, while "12A" or whitespace-only text throws.
        /// </summary>
        public static int GetPIN(string Pin)
        {
            int PinCode = 0;
            if (!string.IsNullOrEmpty(Pin) && !int.TryParse(Pin.Trim(), out PinCode))
            {
                throw new DorlenoException(@"Invalid PIN !");
            }
            return PinCode;
        }

        #region Read

        /// <summary>
        /// FillData runs whatever the asynchronous read returns, and the caller gets only the
        /// read's flag.
        /// </summary>
        public async Task<bool> ReadData(int ID, bool isEwayBill = false)
        {

            DocumentData D = new DocumentData(ID, isEwayBill);
            var result = await D.ReadDataAsync();
            FillData(D);
            return result;
        }


        /// <summary>
        /// Columns read with a direct (string), (DateTime) or (int) cast must hold a value, because
        /// a DBNull there throws InvalidCastException.
        /// </summary>
        public void FillData(DocumentData D)
        {


            this.TranDtls.SupTyp = D.GetSupplyType();
            this.TranDtls.RegRev = D.IsRCM ? @"Y" : @"N";
            // An empty ECOM value leaves EcmGstin at its default, so the field is not set.
            if (((string)D.TransInfoRow[@"ECOM"]) is var TIN && !string.IsNullOrEmpty(TIN))
            {
                this.TranDtls.EcmGstin = TIN;
            }

            // A supply typed as interstate whose state equals the seller's own state ID is marked
            // as IGST on an intra-state supply.
            if (D.SupplyTypeID == SupplyTypeID.INTERSTATE && D.State.ID == Settings.StateId)
            {
                this.TranDtls.IgstOnIntra = @"Y";
            }

            this.DocDtls.Typ = D.GetDocumentType();
            this.DocDtls.No = (string)D.TransRow["NUMBER"];
            this.DocDtls.Dt = GetDate((DateTime)D.TransRow["DATE"]);

            this.SellerDtls.Gstin = Settings.TIN;
            this.SellerDtls.LglNm = Settings.Name;


            // CA is true when the address is empty, so the block runs only for a non-empty
            // address.
            if (string.IsNullOrEmpty(Settings.AddressA) is var CA && !CA)
            {
                this.SellerDtls.Addr1 = Settings.AddressA;
            }

            if (string.IsNullOrEmpty(Settings.AddressB) is var CB && !CB)
            {
                this.SellerDtls.Addr2 = Settings.AddressB;
            }

            this.SellerDtls.Loc = Settings.City;
            this.SellerDtls.Pin = GetPIN(Settings.Pin);
            this.SellerDtls.Stcd = Settings.State.Code;


            // Without a despatch row, the goods are shown as dispatched from the seller's own name
            // and address.
            if (D.DespatchRow == null)
            {
                this.DispDtls.Nm = this.SellerDtls.LglNm;
                this.DispDtls.Addr1 = this.SellerDtls.Addr1;
                this.DispDtls.Addr2 = this.SellerDtls.Addr2;
                this.DispDtls.Loc = this.SellerDtls.Loc;
                this.DispDtls.Pin = this.SellerDtls.Pin;
                this.DispDtls.Stcd = this.SellerDtls.Stcd;
            }
            else
            {
                this.DispDtls.Nm = (string)D.DespatchRow[@"COMPANY"];
                this.DispDtls.Addr1 = (string)D.DespatchRow[@"ADDRESSA"];
                this.DispDtls.Addr2 = (string)D.DespatchRow[@"ADDRESSB"];
                this.DispDtls.Loc = (string)D.DespatchRow[@"CITY"];
                this.DispDtls.Pin = GetPIN((string)D.DespatchRow[@"PIN"]);
                this.DispDtls.Stcd = D.DespatchState.Code;
            }



            this.BuyerDtls.Gstin = (string)D.TransRow[@"TIN"];
            this.BuyerDtls.LglNm = (string)D.TransRow[@"PARTY"];

            if (((string)D.TransInfoRow[@"ADDRESSA"]) is var BA && !string.IsNullOrEmpty(BA))
            {
                this.BuyerDtls.Addr1 = BA;
            }
            if (((string)D.TransInfoRow[@"ADDRESSB"]) is var BB && !string.IsNullOrEmpty(BB))
            {
                this.BuyerDtls.Addr2 = BB;
            }

            this.BuyerDtls.Loc = (string)D.TransInfoRow[@"CITY"];
            this.BuyerDtls.Pin = GetPIN((string)D.TransInfoRow[@"PIN"]);
            // The place of supply and the buyer state code both come from the document's state.
            this.BuyerDtls.Pos = D.State.Code;
            this.BuyerDtls.Stcd = D.State.Code;




            // Ship-to starts as a copy of the buyer, and each non-empty SHIP column below replaces
            // one field.
            this.ShipDtls.Gstin = this.BuyerDtls.Gstin;
            this.ShipDtls.LglNm = this.BuyerDtls.LglNm;
            this.ShipDtls.TrdNm = this.BuyerDtls.TrdNm;
            this.ShipDtls.Addr1 = this.BuyerDtls.Addr1;
            this.ShipDtls.Addr2 = this.BuyerDtls.Addr2;
            this.ShipDtls.Loc = this.BuyerDtls.Loc;
            this.ShipDtls.Pin = this.BuyerDtls.Pin;
            this.ShipDtls.Stcd = this.BuyerDtls.Stcd;

            if (((string)D.TransInfoRow[@"SHIPTIN"]) is var STIN && !string.IsNullOrEmpty(STIN))
            {
                this.ShipDtls.Gstin = STIN;
            }
            if ((string)D.TransInfoRow[@"SHIPNAME"] is var SNme && !string.IsNullOrEmpty(SNme))
            {
                this.ShipDtls.LglNm = SNme;
            }
            if (((string)D.TransInfoRow[@"SHIPADDRESSA"]) is var SA && !string.IsNullOrEmpty(SA))
            {
                this.ShipDtls.Addr1 = SA;
            }
            if (((string)D.TransInfoRow[@"SHIPADDRESSB"]) is var SB && !string.IsNullOrEmpty(SB))
            {
                this.ShipDtls.Addr2 = SB;
            }
            if (((string)D.TransInfoRow[@"SHIPCITY"]) is var SC && !string.IsNullOrEmpty(SC))
            {
                this.ShipDtls.Loc = SC;
            }
            if (((string)D.TransInfoRow[@"SHIPPIN"]) is var SP && !string.IsNullOrEmpty(SP))
            {
                this.ShipDtls.Pin = GetPIN(SP);
            }

            // The ship state changes only when a ship name is given and ShipState exists; a
            // separate ship address alone keeps the buyer's state code.
            if ((!string.IsNullOrEmpty(SNme)) && D.ShipState != null)
            {
                this.ShipDtls.Stcd = D.ShipState.Code;
            }

            // Export details are filled only for export supplies, and the currency and two-letter
            // country code come from D.Country.
            if (D.SupplyTypeID == SupplyTypeID.EXPORT)
            {
                this.ExpDtls.ShipBNo = (string)D.TransInfoRow[@"BILLNUMBER"];
                // A DBNull bill date leaves ShipBDt unset instead of throwing.
                if (D.TransInfoRow[@"BILLDATE"] != DBNull.Value)
                {
                    this.ExpDtls.ShipBDt = GetDate((DateTime)D.TransInfoRow[@"BILLDATE"]);
                }
                this.ExpDtls.Port = (string)D.TransInfoRow[@"PORT"];
                this.ExpDtls.RefClm = (string)D.TransRow[@"REFUND"];
                this.ExpDtls.ForCur = D.Country.ISOCurrencySymbol;
                this.ExpDtls.CntCode = D.Country.ISOTwoCode;
            }

            // The preceding-document reference repeats this document's own number and date, and
            // index 0 must already exist or this line throws.
            this.RefDtls.PrecDocDtls[0].InvNo = this.DocDtls.No;
            this.RefDtls.PrecDocDtls[0].InvDt = this.DocDtls.Dt;

            if (D.IsEwayBill)
            {
                if (D.Transporter != null)
                {
                    this.EwbDtls.TransId = D.Transporter.TransIN;
                    this.EwbDtls.TransName = D.Transporter.Name;
                }
                // Distance is set only when the column has a value; the as casts below give null
                // for DBNull instead of throwing.
                if (D.TransInfoRow[@"DISTANCE"] != DBNull.Value) this.EwbDtls.Distance = (int)D.TransInfoRow[@"DISTANCE"];
                this.EwbDtls.TransDocNo = D.TransInfoRow[@"TRANSDOC"] as string;
                if (D.TransInfoRow["TRANSDATE"] != DBNull.Value)
                {
                    this.EwbDtls.TransDocDt = GetDate((DateTime)D.TransInfoRow[@"TRANSDATE"]);
                }
                this.EwbDtls.VehNo = D.TransInfoRow[@"VEHICLE"] as string;
                // The vehicle type defaults to R and is replaced by the trimmed short name when a
                // vehicle type is present.
                this.EwbDtls.VehType = @"R";
                if (D.VehicleType != null)
                {
                    this.EwbDtls.VehType = D.VehicleType.ShortName.Trim();
                }
                // ToString turns a DBNull ship method into an empty string.
                this.EwbDtls.TransMode = D.TransInfoRow[@"SHIPMETHOD"].ToString();
            }



            decimal CGST, SGST, IGST, CESS, STCS, NADCS;
            decimal TVAL, AVAL, DSCT;
            decimal ROFF, BVAL;
            // These running totals start at zero and are filled by the loop below; ROFF collects
            // each item's leftover charge.
            CGST = DSCT = NADCS = SGST = IGST = CESS = STCS = TVAL = AVAL = ROFF = BVAL = 0;


            foreach (DataRow IR in D.INVTRANS.Rows)
            {
                // Numeric fields start at 0 and are filled below; IsServc is "N" when GS is "G"
                // and "Y" for any other value.
                gstItem I = new gstItem
                {
                    SlNo = ((int)IR[@"SNO"]).ToString(),
                    PrdDesc = IR[@"NAME"].ToString(),
                    IsServc = (string)IR[@"GS"] == @"G" ? "N" : "Y",
                    HsnCd = ((string)IR[@"HSN"]),
                    Unit = (string)IR[@"UQC"],
                    UnitPrice = 0,
                    Qty = 0,
                    TotAmt = 0,
                    Discount = 0,
                    AssAmt = 0,
                    GstRt = 0,
                    CgstAmt = 0,
                    SgstAmt = 0,
                    IgstAmt = 0,
                    OthChrg = 0
                };


                decimal QTY = (decimal)IR[@"QUANTITY"];
                decimal AMT = (decimal)IR[@"AMOUNT"];
                decimal DST = (decimal)IR[@"DISCOUNT"];

     
                decimal TAB = (decimal)IR[@"TAXABLE"];
                bool Taxable = (string)IR[@"TAXED"] == @"Y" ? true : false;
                bool Posted = (string)IR[@"TAXPOSTED"] == "Y" ? true : false;

                I.Qty = QTY;


                // Only rows not marked free carry amount, discount and unit price; a free row
                // records its quantity as FreeQty, and its money fields stay 0.
                if ((string)IR[@"FREE"] == "N")
                {

                    I.TotAmt = AMT;
                    I.Discount = DST;
                    // OthChrg is used here as a running sum of amount minus discount plus each
                    // tax. It becomes the leftover charge after the loop body.
                    I.OthChrg = I.TotAmt - I.Discount;

                    // A quantity of 0 or less leaves UnitPrice at 0 instead of dividing by zero.
                    if (QTY > 0)
                    {
                        I.UnitPrice = AMT / QTY;
                    }

                    DSCT += DST;

                    TVAL = TVAL + AMT - DST;

                }
                else
                    I.FreeQty = QTY;

                // The assessable amount and its total count only rows whose tax is posted.
                if (Posted)
                {

                    I.AssAmt = TAB;
                    AVAL += TAB;
                }

                // Tax amounts are read only for taxed rows, and each non-null tax adds to both the
                // item's running sum and the invoice total.
                if (Taxable)
                {
                    if (IR[@"GST"] != DBNull.Value)
                        I.GstRt = (decimal)IR[@"GST"];

                    if (IR[@"CGST"] != DBNull.Value)
                    {
                        I.CgstAmt = (decimal)IR[@"CGST"];
                        CGST = CGST + I.CgstAmt.Value;
                        I.OthChrg = I.OthChrg + I.CgstAmt;
                    }

                    if (IR[@"SGST"] != DBNull.Value)
                    {
                        I.SgstAmt = (decimal)IR[@"SGST"];
                        SGST = SGST + I.SgstAmt.Value;
                        I.OthChrg = I.OthChrg + I.SgstAmt;
                    }

                    if (IR[@"IGST"] != DBNull.Value)
                    {
                        I.IgstAmt = (decimal)IR[@"IGST"];
                        IGST = IGST + I.IgstAmt.Value;
                        I.OthChrg = I.OthChrg + I.IgstAmt;
                    }

                    // Cess columns are found by the tax type's column name, and the rate sits in
                    // the same name with the suffix _P; if the lookup finds no type, that cess is
                    // skipped.
                    TaxType TC = TaxType.GetGstTaxType(GstType.Cess);
                    if (TC != null)
                    {
                        if (IR[TC.ColumnName] != DBNull.Value)
                        {
                            if (IR[TC.ColumnName + @"_P"] != DBNull.Value)
                                I.CesRt = (decimal)IR[TC.ColumnName + @"_P"];
                            I.CesAmt = (decimal)IR[TC.ColumnName];
                            CESS = CESS + I.CesAmt.Value;

                            I.OthChrg = I.OthChrg + I.CesAmt;
                        }
                    }
                    TC = TaxType.GetGstTaxType(GstType.StateCess);
                    if (TC != null)
                    {
                        if (IR[TC.ColumnName] != DBNull.Value)
                        {
                            if (IR[TC.ColumnName + @"_P"] != DBNull.Value)
                                I.StateCesRt = (decimal)IR[TC.ColumnName + @"_P"];
                            I.StateCesAmt = (decimal)IR[TC.ColumnName];
                            STCS = STCS + I.StateCesAmt.Value;

                            I.OthChrg = I.OthChrg + I.StateCesAmt;
                        }
                    }

                    TC = TaxType.GetGstTaxType(GstType.NonAdvolCess);
                    if (TC != null)
                    {
                        if (IR[TC.ColumnName] != DBNull.Value)
                        {
                            I.CesNonAdvlAmt = (decimal)IR[TC.ColumnName];
                            NADCS = NADCS + I.CesNonAdvlAmt.Value;

                            I.OthChrg = I.OthChrg + I.CesNonAdvlAmt;
                        }
                    }


                }

                I.TotItemVal = (decimal)IR[@"NET"];
                // The leftover is the net minus everything already counted. For example, amount
                // 1000, discount 100 and CGST and SGST of 45 each give 990, so a NET of 992 leaves
                // 2 as OthChrg.
                I.OthChrg = I.TotItemVal - I.OthChrg;
                ROFF = ROFF + I.OthChrg.Value;

                this.ItemList.Add(I);
            }

            this.ValDtls.AssVal = AVAL;
            this.ValDtls.CgstVal = CGST;
            this.ValDtls.SgstVal = SGST;
            this.ValDtls.IgstVal = IGST;
            // Ad valorem cess and non-ad valorem cess are reported together as one cess value.
            this.ValDtls.CesVal = CESS + NADCS;
            this.ValDtls.StCesVal = STCS;
            this.ValDtls.Discount = DSCT;
            // The invoice's other charges are the sum of the per-item leftovers.
            this.ValDtls.OthChrg = ROFF;
            this.ValDtls.RndOffAmt = BVAL;
            // The invoice total is taken directly from the transaction's AMOUNT, not added up from
            // the items.
            this.ValDtls.TotInvVal = (decimal)D.TransRow[@"AMOUNT"];
        }


        #endregion

        /// <summary>
        /// Indented output is the default, and Formatting.None gives compact JSON.
        /// </summary>
        public static string GetJson(gstInvoice I, Formatting F = Formatting.Indented)
        {
            return JsonConvert.SerializeObject(I, F);
        }
    }
}
