/*
 * Defines the serializable shapes for GST invoice and e-way bill data, and builds an e-way bill
 * from a stored document. ReadData loads a DocumentData by ID and hands it to FillData. FillData
 * maps the transaction row, its info row and the company Settings into one Bill, walks the
 * inventory rows to add goods items and running tax totals, then appends that Bill to billLists.
 * The static helpers turn dates into day/month/year strings and turn PIN, HSN and state-code text
 * into integers, throwing DorlenoException on non-numeric text. GetJson serializes the whole
 * ewayBill, so FillData must have run first for any bill to appear.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno {
    /// <summary>
    /// Line of a GST invoice. Quantities, prices and rates use ThreeDecimalJSONConverter and money
    /// amounts use TwoDecimalJSONConverter. Every numeric field is nullable, so an unset value
    /// stays null.
    /// </summary>
    public class gstItem {
        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? Qty { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? FreeQty { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? UnitPrice { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? TotAmt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? Discount { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? PreTaxVal { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? AssAmt { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? GstRt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? IgstAmt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? CgstAmt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? SgstAmt { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? CesRt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? CesAmt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? CesNonAdvlAmt { get; set; }

        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? StateCesRt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? StateCesAmt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? StateCesNonAdvlAmt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? OthChrg { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? TotItemVal { get; set; }

        public string SlNo { get; set; }
        public string PrdDesc { get; set; }
        public string IsServc { get; set; }
        public string HsnCd { get; set; }
        public string Barcde { get; set; }
        public string Unit { get; set; }
        public string OrdLineRef { get; set; }
        public string OrgCntry { get; set; }
        public string PrdSlNo { get; set; }
        /// <summary>
        /// Batch and attribute holders start as new, empty objects, so callers can set their
        /// members without null checks.
        /// </summary>
        public gstBatchDetails BchDtls { get; set; } = new gstBatchDetails();
        public List<gstAttributeDetails> AttribDtls { get; set; } = new List<gstAttributeDetails>();
    }

    public class gstBatchDetails {
        public string Nm { get; set; }
        public string ExpDt { get; set; }
        public string WrDt { get; set; }
    }

    public class gstAttributeDetails {
        public string Nm { get; set; }
        public string Val { get; set; }
    }

    /// <summary>
    /// Invoice-level totals; every amount here goes through the two-decimal converter.
    /// </summary>
    public class gstValueDetails {
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? AssVal { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? CgstVal { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? SgstVal { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? IgstVal { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? CesVal { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? StCesVal { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? Discount { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? OthChrg { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? RndOffAmt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? TotInvVal { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? TotInvValFc { get; set; }
    }

    public class gstPaymentDetails {
        public string Nm { get; set; }
        public string AccDet { get; set; }
        public string Mode { get; set; }
        public string FinInsBr { get; set; }
        public string PayTerm { get; set; }
        public string PayInstr { get; set; }
        public string CrTrn { get; set; }
        public string DirDr { get; set; }
        /// <summary>
        /// Nullable, so an unset credit period stays null rather than becoming 0.
        /// </summary>
        public int? CrDay { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? PaidAmt { get; set; }

        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? PaymtDue { get; set; }
    }

    public class gstReferenceDetails {
        public string InvRm { get; set; }
        public gstDocumentPeriodDetails DocPerdDtls { get; set; } = new gstDocumentPeriodDetails();
        public List<gstPreceedingDocumentDetails> PrecDocDtls { get; set; } = new List<gstPreceedingDocumentDetails>();
        public List<gstContractDetails> ContrDtls { get; set; } = new List<gstContractDetails>();

        /// <summary>
        /// Seeds one empty preceding-document entry and one empty contract entry, so each list
        /// holds a single element even when nothing is filled in.
        /// </summary>
        public gstReferenceDetails() {
            PrecDocDtls.Add(new gstPreceedingDocumentDetails());
            ContrDtls.Add(new gstContractDetails());
        }
    }

    public class gstDocumentPeriodDetails {
        public string InvStDt { get; set; }
        public string InvEndDt { get; set; }
    }

    public class gstPreceedingDocumentDetails {
        public string OthRefNo { get; set; }
        /// <summary>
        /// InvNo and InvDt default to empty strings while OthRefNo starts null, so the seeded entry
        /// carries two empty strings and one null.
        /// </summary>
        public string InvNo { get; set; } = "";
        public string InvDt { get; set; } = "";
    }

    public class gstContractDetails {
        public string RecAdvRefr { get; set; }
        public string RecAdvDt { get; set; }
        public string TendRefr { get; set; }
        public string ContrRefr { get; set; }
        public string ExtRefr { get; set; }
        public string ProjRefr { get; set; }
        public string PORefr { get; set; }
        public string PORefDt { get; set; }
    }

    public class gstAdditionalDocumentDetails {
        public string Url { get; set; }
        public string Docs { get; set; }
        public string Info { get; set; }
    }

    public class gstExportDetails {
        public string ShipBNo { get; set; }
        public string ShipBDt { get; set; }
        public string Port { get; set; }
        public string RefClm { get; set; }
        public string ForCur { get; set; }
        public string CntCode { get; set; }
        /// <summary>
        /// Unlike the other amounts in these classes, ExpDuty has no converter attribute, so
        /// Json.NET writes it with its default decimal formatting.
        /// </summary>
        public decimal? ExpDuty { get; set; }
    }

    public class gstEWayDetails {
        public string TransId { get; set; }
        public string TransName { get; set; }
        public int? Distance { get; set; }
        public string TransDocNo { get; set; }
        public string TransDocDt { get; set; }
        public string VehNo { get; set; }
        public string VehType { get; set; }
        public string TransMode { get; set; }
    }

    /// <summary>
    /// Root object for e-way bill JSON: a version string plus the bills that FillData builds. Each
    /// FillData call appends one Bill, so reusing an instance accumulates bills.
    /// </summary>
    public class ewayBill {
        public string version { get; set; } = "1.0.1020";
        public List<Bill> billLists { get; set; } = new List<Bill>();

        /// <summary>
        /// Every GetDate call reads this shared static, so changing it alters all date strings
        /// produced afterward.
        /// </summary>
        public static string Separator = "/";
        /// <summary>
        /// Pads day and month to two digits and appends the year unpadded: day 5 and month 3 give
        /// "05/03/" followed by the year.
        /// </summary>
        public static string GetDate(DateTime Date) { return Date.Day.ToString().PadLeft(2, '0') + Separator + Date.Month.ToString().PadLeft(2, '0') + Separator + Date.Year.ToString(); }

        /// <summary>
        /// Null or empty text yields 0. Other text is trimmed and must parse as an int, so " 123456
        /// " gives 123456 while "12A" throws DorlenoException.
        /// </summary>
        public static int GetPIN(string Pin) {
            int PinNum = 0;
            if (!string.IsNullOrEmpty(Pin) && !int.TryParse(Pin.Trim(), out PinNum))
                throw new DorlenoException("Invalid PIN !");
            return PinNum;
        }

        /// <summary>
        /// Same rule as GetPIN, so a stored code "0401" becomes 401 and loses its leading zero.
        /// </summary>
        public static int GetHSN(string HSN) {
            int HSNNum = 0;
            if (!string.IsNullOrEmpty(HSN) && !int.TryParse(HSN.Trim(), out HSNNum))
                throw new DorlenoException("Invalid HSN Code/SAC !");
            return HSNNum;
        }

        /// <summary>
        /// Same rule again: empty gives 0 and non-numeric text throws.
        /// </summary>
        public static int GetStateCode(string StateCode) {
            int Code = 0;
            if (!string.IsNullOrEmpty(StateCode) && !int.TryParse(StateCode.Trim(), out Code))
                throw new DorlenoException("Invalid State Code !");
            return Code;
        }

        /// <summary>
        /// Indented by default; pass Formatting.None for compact output.
        /// </summary>
        public static string GetJson(ewayBill E, Formatting F = Formatting.Indented) { return JsonConvert.SerializeObject(E, F); }

        /// <summary>
        /// Reads the document with the second constructor argument set to true, then runs FillData
        /// whatever ReadDataAsync returned. The returned flag is only that read result.
        /// </summary>
        public async Task<bool> ReadData(int ID) {
            DocumentData D = new DocumentData(ID, true);
            bool Done = await D.ReadDataAsync();
            FillData(D);
            return Done;
        }

        /// <summary>
        /// Builds one Bill from D and appends it to billLists. The casts assume TransRow,
        /// TransInfoRow and the inventory rows hold the columns used here with the expected types;
        /// a missing column or a cell of another type throws.
        /// </summary>
        public void FillData(DocumentData D) {
            Bill b = new Bill();
            // The user GSTIN is always the company's own TIN, whichever way the goods move.
            b.userGstin = Settings.TIN;
            b.supplyType = D.Document.Movement;
            b.subSupplyType = (int)D.TransInfoRow["EWAYINOUT"];
            b.docType = (string)D.TransRow["DOCTYPE"];
            b.docNo = (string)D.TransRow["NUMBER"];
            b.docDate = GetDate((DateTime)D.TransRow["DATE"]);

            // Movement "O" puts the company on the sending side. Any other value makes the party
            // the sender and the company the receiver, through the else branches.
            if (b.supplyType == "O") {
                b.fromGstin = Settings.TIN;
                b.fromTrdName = Settings.Name;
                string SetAddA = Settings.AddressA;
                if (!string.IsNullOrEmpty(SetAddA)) { b.fromAddr1 = SetAddA; }

                string SetAddB = Settings.AddressB;
                if (!string.IsNullOrEmpty(SetAddB)) { b.fromAddr2 = SetAddB; }

                b.fromPlace = Settings.City;
                b.fromPincode = GetPIN(Settings.Pin);
                b.fromStateCode = GetStateCode(Settings.State.Code);
                b.actualFromStateCode = b.fromStateCode;

                // transType starts at 1 from Bill. A ship-to name together with a resolved ship
                // state raises it to 2.
                if (!string.IsNullOrEmpty((string)D.TransInfoRow["SHIPNAME"]) && D.ShipState != null) { b.transType = 2; }
                if (D.DespatchRow != null) {
                    // Despatch details combine with the current value: 1 becomes 3 and 2 becomes
                    // 4. The actual from-state then switches to the despatch state.
                    b.transType = b.transType == 1 ? 3 : 4;
                    b.actualFromStateCode = GetStateCode(D.DespatchState.Code);
                }
            } else {
                // An empty party TIN leaves the Bill default "URP" in place.
                if (!string.IsNullOrEmpty((string)D.TransRow["TIN"])) { b.fromGstin = (string)D.TransRow["TIN"]; }
                b.fromTrdName = (string)D.TransRow["PARTY"];
                string AddA = (string)D.TransInfoRow["ADDRESSA"];
                if (!string.IsNullOrEmpty(AddA)) { b.fromAddr1 = AddA; }
                string AddB = (string)D.TransInfoRow["ADDRESSB"];
                if (!string.IsNullOrEmpty(AddB)) { b.fromAddr2 = AddB; }
                b.fromPlace = (string)D.TransInfoRow["CITY"];
                b.fromPincode = GetPIN((string)D.TransInfoRow["PIN"]);
                b.fromStateCode = GetStateCode(D.State.Code);
                b.actualFromStateCode = b.fromStateCode;
            }
            // Outward case, where the party is the receiver. A ship-to address changes only
            // actualToStateCode here, because transType was already set above.
            if (b.supplyType == "O") {
                if (!string.IsNullOrEmpty((string)D.TransRow["TIN"])) { b.toGstin = (string)D.TransRow["TIN"]; }
                b.toTrdName = (string)D.TransRow["PARTY"];
                string AddA = (string)D.TransInfoRow["ADDRESSA"];
                if (!string.IsNullOrEmpty(AddA)) { b.toAddr1 = AddA; }
                string AddB = (string)D.TransInfoRow["ADDRESSB"];
                if (!string.IsNullOrEmpty(AddB)) { b.toAddr2 = AddB; }
                b.toPlace = (string)D.TransInfoRow["CITY"];
                b.toPincode = GetPIN((string)D.TransInfoRow["PIN"]);
                b.toStateCode = GetStateCode(D.State.Code);
                b.actualToStateCode = b.toStateCode;
                if (!string.IsNullOrEmpty((string)D.TransInfoRow["SHIPNAME"]) && D.ShipState != null) {
                    b.actualToStateCode = GetStateCode(D.ShipState.Code);
                }
            } else {
                b.toGstin = Settings.TIN;
                b.toTrdName = Settings.Name;
                string SetAddA = Settings.AddressA;
                if (!string.IsNullOrEmpty(SetAddA)) { b.toAddr1 = SetAddA; }

                string SetAddB = Settings.AddressB;
                if (!string.IsNullOrEmpty(SetAddB)) { b.toAddr2 = SetAddB; }

                b.toPlace = Settings.City;
                b.toPincode = GetPIN(Settings.Pin);
                b.toStateCode = GetStateCode(Settings.State.Code);
                b.actualToStateCode = b.toStateCode;
                // Inward case: ship-to details set transType to 2 here, and despatch details are
                // not consulted on this path.
                if (!string.IsNullOrEmpty((string)D.TransInfoRow["SHIPNAME"]) && D.ShipState != null) {
                    b.transType = 2;
                    b.actualToStateCode = GetStateCode(D.ShipState.Code);
                }
            }

            b.transMode = (int)D.TransInfoRow["SHIPMETHOD"];
            // A DBNull or non-int distance becomes 0 through the as/?? pattern.
            b.transDistance = D.TransInfoRow["DISTANCE"] as int? ?? 0;
            // Transporter name and ID are trimmed, and they keep their empty-string defaults when
            // there is no transporter.
            if (D.Transporter != null) {
                b.transporterName = D.Transporter.Name.Trim();
                b.transporterId = D.Transporter.TransIN.Trim();
            }
            // "as string" turns DBNull into null, which replaces the empty-string default;
            // vehicleNo below works the same way.
            b.transDocNo = D.TransInfoRow["TRANSDOC"] as string;
            // transDocDate stays empty when no transport date is stored.
            if (D.TransInfoRow["TRANSDATE"] != DBNull.Value) {
                b.transDocDate = GetDate((DateTime)D.TransInfoRow["TRANSDATE"]);
            }
            b.vehicleNo = D.TransInfoRow["VEHICLE"] as string;
            b.vehicleType = ((string)D.TransInfoRow["VEHTYPE"]).Trim();

            // Running totals across goods rows; after the loop they become the Bill's header
            // values.
            decimal TotalValue = 0;
            decimal CgstValue = 0;
            decimal SgstValue = 0;
            decimal IgstValue = 0;
            decimal Cess = 0;
            decimal NonAdvolVal = 0;

            int Index = 0;
            // HSNMaxIndex holds the HSN code of the item with the largest taxable amount seen so
            // far, not an item position.
            int HSNMaxIndex = 0;
            decimal MaxValue = 0;

            foreach (DataRow set in D.INVTRANS.Rows) {
                // Only goods rows (GS = "G") become items. Index counts just these rows, so itemNo
                // runs 1, 2, 3 over goods only.
                if ((string)set["GS"] == "G") {
                    ewayItem I = new ewayItem();
                    Index++;
                    I.itemNo = Index;
                    I.productName = set["NAME"].ToString();
                    I.productDesc = set["NAME"].ToString();
                    I.hsnCode = GetHSN((string)set["HSN"]);

                    I.qtyUnit = (string)set["UQC"];
                    decimal Qty = (decimal)set["QUANTITY"];
                    decimal Amount = (decimal)set["TAXABLE"];

                    bool TAXED = (string)set["TAXED"] == "Y" ? true : false;
                    bool TAXPOSTED = (string)set["TAXPOSTED"] == "Y" ? true : false;

                    // The taxable amount and every rate start at 0, so untaxed or unposted items
                    // serialize zeros rather than nulls.
                    I.quantity = Qty;
                    I.taxableAmount = 0;
                    I.sgstRate = 0;
                    I.cgstRate = 0;
                    I.igstRate = 0;
                    I.cessRate = 0;
                    I.cessNonAdvol = 0;

                    // Only tax-posted rows get a taxable amount and add to totalValue; other rows
                    // keep 0.
                    if (TAXPOSTED) {
                        I.taxableAmount = Amount;
                        TotalValue += Amount;
                    }

                    // Tax cells are read only for TAXED rows. Each GST component is taken only
                    // when both its amount cell and its _P rate cell are present.
                    if (TAXED) {
                        decimal TotalTaxAmt = 0;
                        if (set["SGST"] != DBNull.Value && set["SGST_P"] != DBNull.Value) {
                            I.sgstRate = (decimal)set["SGST_P"];
                            TotalTaxAmt = (decimal)set["SGST"];
                            SgstValue += TotalTaxAmt;
                        }

                        if (set["CGST"] != DBNull.Value && set["CGST_P"] != DBNull.Value) {
                            I.cgstRate = (decimal)set["CGST_P"];
                            TotalTaxAmt = (decimal)set["CGST"];
                            CgstValue += TotalTaxAmt;
                        }

                        if (set["IGST"] != DBNull.Value && set["IGST_P"] != DBNull.Value) {
                            I.igstRate = (decimal)set["IGST_P"];
                            TotalTaxAmt = (decimal)set["IGST"];
                            IgstValue += TotalTaxAmt;
                        }

                        // TaxType supplies the cess column name, and the rate sits in that name
                        // plus "_P". A null TaxType skips cess entirely.
                        TaxType T = TaxType.GetGstTaxType(GstType.Cess);

                        if (T != null && set[T.ColumnName] != DBNull.Value && set[T.ColumnName + "_P"] != DBNull.Value) {
                            I.cessRate = (decimal)set[T.ColumnName + "_P"];
                            TotalTaxAmt = (decimal)set[T.ColumnName];
                            Cess += TotalTaxAmt;
                        }

                        // Non-ad-valorem cess is read from an amount column only; no rate is
                        // taken.
                        T = TaxType.GetGstTaxType(GstType.NonAdvolCess);

                        if (T != null && set[T.ColumnName] != DBNull.Value) {
                            I.cessNonAdvol = (decimal)set[T.ColumnName];
                            NonAdvolVal += I.cessNonAdvol.Value;
                        }
                    }

                    // Using >= lets later items win ties, and it lets a first item worth 0 set the
                    // HSN while MaxValue is still 0. Amounts 0, 100, 100 end with the third item's
                    // HSN. With no goods rows, mainHsnCode stays 0.
                    if (I.taxableAmount >= MaxValue) {
                        HSNMaxIndex = I.hsnCode;
                        MaxValue = I.taxableAmount.Value;
                    }

                    b.itemList.Add(I);
                }
            }

            b.mainHsnCode = HSNMaxIndex;
            b.totalValue = TotalValue;
            b.cgstValue = CgstValue;
            b.sgstValue = SgstValue;
            b.igstValue = IgstValue;
            b.cessValue = Cess;
            b.TotNonAdvolVal = NonAdvolVal;
            // totInvValue is the document AMOUNT, taken as stored and not summed from the items.
            b.totInvValue = (decimal)D.TransRow["AMOUNT"];

            // OthValue is whatever the invoice amount holds beyond taxable value and taxes. AMOUNT
            // 1200 with taxable 1000, CGST 90 and SGST 90 gives 1200 − 1180 = 20. It turns
            // negative if the item sums exceed AMOUNT.
            b.OthValue = TotalValue + CgstValue + SgstValue + IgstValue + Cess + NonAdvolVal;
            b.OthValue = b.totInvValue - b.OthValue;

            billLists.Add(b);
        }
    }
}
