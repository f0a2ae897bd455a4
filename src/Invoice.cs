// The file generally contains classes that represent a request call body for either generating e-invoice or generating eway bill
//This is the main class that contains all the data for call body

using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dorleno
{
    /// <summary>
    /// Request body for generating an e-invoice or an e-way bill. FillData fills it from a
    /// DocumentData. Nested objects are created up front, so empty sections are still sent.
    /// </summary>
    public class milInvoice
    {
        public string access_token { get; set; }//Required (String)
        public string user_gstin { get; set; }//Required (String)
        public string data_source { get; set; }//Required (String)
        public milTransactionDetails transaction_details { get; set; } = new milTransactionDetails();//Required (Object)
        public milDocumentDetails document_details { get; set; } = new milDocumentDetails();//Required (Object)
        public milSellerDetails seller_details { get; set; } = new milSellerDetails();//Required (Object)
        public milBuyerDetails buyer_details { get; set; } = new milBuyerDetails();//Required (Object)
        public milDespatchDetails dispatch_details { get; set; } = new milDespatchDetails();//Required (Object)
        public milShipDetails ship_details { get; set; } = new milShipDetails();//Optional (Object)
        public milExportDetails export_details { get; set; } = new milExportDetails();//Required (Object)
        public milPaymentDetails payment_details { get; set; } = new milPaymentDetails();//Optional (Object)
        public milReferenceDetails reference_details { get; set; } = new milReferenceDetails();//Optional (Object)
        public List<milAdditionalDocumentDetails> additional_document_details { get; set; } = new List<milAdditionalDocumentDetails>();//Optional (Array of object(s))
        public milValueDetails value_details { get; set; } = new milValueDetails();//Required (Object)
        public milEWayDetails ewaybill_details { get; set; } = new milEWayDetails();//Required (Object)
        public List<milItem> item_list { get; set; } = new List<milItem>();//Required (Array of object(s))

        /// <summary>
        /// Always starts with one empty additional document entry, so the array is never empty.
        /// </summary>
        public milInvoice()
        {
            additional_document_details.Add(new milAdditionalDocumentDetails());
        }

        /// <summary>
        /// A public static field, so changing it changes every date this class formats.
        /// </summary>
        public static String Separator = "/";
        /// <summary>
        /// Formats as dd/mm/yyyy from the date parts. Example: 5 March 2024 gives "05/03/2024". The
        /// year is not padded, so years below 1000 come out shorter.
        /// </summary>
        public static String GetDate(DateTime Date)
        {
            return Date.Day.ToString().PadLeft(2, '0')
                  + Separator + Date.Month.ToString().PadLeft(2, '0')
                  + Separator + Date.Year.ToString();
        }

        /// <summary>
        /// Null, empty or unset PIN gives 0. Text that does not parse after trimming throws, so one
        /// bad postal code stops the whole fill. Example: " 560001 " gives 560001 and "56A001"
        /// throws.
        /// </summary>
        public static int GetPIN(String Pin)
        {
            int Result = 0;
            // Result is 0 when the string is empty, because TryParse is never reached.
            if (!String.IsNullOrEmpty(Pin) && !int.TryParse(Pin.Trim(), out Result)) throw new DorlenoException("Invalid PIN !");
            return Result;
        }

        /// <summary>
        /// Fills every section in order. Later sections copy fields already set, so dispatch reads
        /// the seller and ship reads the buyer. Call this once per instance, because items are
        /// appended to item_list.
        /// </summary>
        public void FillData(DocumentData D)
        {
            //Access Token & Username
            access_token = mileInvoice.Token;//Required as per Application Interface
            user_gstin = Settings.Global.eInvoiceSubscriber;//Required ((GST IN that is registered for the above token))
            data_source = "erp";//Required (use only “erp”)

            //Transaction Detalis Section
            transaction_details.supply_type = D.GetSupplyType();//Required (Please see Codes & API Reference->Transaction Details Codes->Supply Type)
            transaction_details.charge_type = D.IsRCM ? "Y" : "N";//Required (Please see Codes & API Reference->Transaction Details Codes->Reverse Charge/Normal)
            // Interstate supply to a buyer in the seller's own state is flagged as IGST on
            // intra-state supply. The default stays "N".
            if (D.SupplyTypeID == SupplyTypeID.INTERSTATE && D.State.ID == Settings.StateId)
            {  //Optional (Please see Codes & API Reference->Transaction Details Codes->IGST on Intra (Yes/No))
                transaction_details.igst_on_intra = "Y";
            }
            // A direct cast, so DBNull in ECOM throws. Only a non-empty value is sent, and
            // otherwise ecommerce_gstin stays null.
            String EGSTIN = (String)D.TransInfoRow["ECOM"];
            if ((!String.IsNullOrEmpty(EGSTIN)))
            {
                transaction_details.ecommerce_gstin = EGSTIN;//(Optional for e-invoice, user can provide the E-Commerce GSTIN in case of E-Commerce transactions, if recorded in ERP database)
            }
            //Document Details Section
            document_details.document_type = D.GetDocumentType();//Required (Please see Codes & API Reference->Document Details Codes->Document Type)
            document_details.document_number = (String)D.TransRow["NUMBER"];//Required (TransTableWithNumber.Number)
            // The day and month are zero-padded by GetDate. This uses the stored DateTime as is,
            // with no time-zone conversion.
            document_details.document_date = GetDate((DateTime)D.TransRow["DATE"]);//Required (DateTime in dd/mm/yyyy format based on IST (i.e., +05:30 GMT), Must be within 2 days/30 days for invoices/e-way bill of current date respectively .)

            //Seller Details Section          
            seller_details.gstin = Settings.TIN;//MANDATORY if Supply Type is Div-3 & 26
            seller_details.legal_name = Settings.Name;//Required ( Legal Name of the Seller )
            //trade_name (Optional ( Trade Name of the Seller ))
            String Address = Settings.AddressA;
            if (!String.IsNullOrEmpty(Address)) seller_details.address1 = Address;
            Address = Settings.AddressB;
            if (!String.IsNullOrEmpty(Address)) seller_details.address2 = Address;
            seller_details.location = Settings.City;//Required ( Location of the Seller )
            seller_details.pincode = GetPIN(Settings.Pin);//(Optional (Pincode to calculate distance))
            seller_details.state_code = Settings.State.Code;//Required (State Code of the Seller)
            //bank_detail (Optional (Object) ( bank details of the seller ))
            //bank_account_number (Optional (String, Please provide a valid account no as per GST standards))
            //payee_name (Optional (String))
            //service_provider_number (Optional (String, Valid only for Insurance Services, if user_gstin belongs to Insurance Company provide provider Code (not applicable in GST)))

            //	Dispatch Details Section  (Required)
            if (D.DespatchRow == null)
            {
                dispatch_details.company_name = seller_details.legal_name;//Required (Company Name from which shipped  OR Location of Consignor/Dispatcher )
                dispatch_details.address1 = seller_details.address1;//Required (Address Details 1 from where shipped or from dispatches )
                dispatch_details.address2 = seller_details.address2;//Optional (Address Details 2 from where shipped  or from dispatches)
                dispatch_details.location = seller_details.location;//Required (Location)
                dispatch_details.pincode = seller_details.pincode;//Optional (Pincode from Where Shipped OR From Dispatches)
                dispatch_details.state_code = seller_details.state_code;//Required (Please see Codes & API Reference->GSTIN Codes->State Codes)
            }
            else
            {
                dispatch_details.company_name = (String)D.DespatchRow["COMPANY"];//Required (Company Name from which shipped  OR Location of Consignor/Dispatcher )
                dispatch_details.address1 = (String)D.DespatchRow["ADDRESSA"];//Required (Address Details 1 from where shipped or from dispatches )
                dispatch_details.address2 = (String)D.DespatchRow["ADDRESSB"];//Optional (Address Details 2 from where shipped  or from dispatches)
                dispatch_details.location = (String)D.DespatchRow["CITY"];//Required (Location)
                // A direct cast, so DBNull in PIN throws rather than giving 0.
                dispatch_details.pincode = GetPIN((String)D.DespatchRow["PIN"]);//Optional (Pincode from Where Shipped OR From Dispatches)
                dispatch_details.state_code = D.DespatchState.Code;//Required (Please see Codes & API Reference->GSTIN Codes->State Codes)
            }
            //Buyer Details Section

            buyer_details.gstin = (String)D.TransRow["TIN"];//MANDATORY if Supply Type is Div-1 & 26 
            buyer_details.legal_name = (String)D.TransRow["PARTY"];//Required (Buyer Legal Name)
            //trade_name (Optional (Buyer Trade Name))
            Address = (String)D.TransInfoRow["ADDRESSA"];
            if (!String.IsNullOrEmpty(Address)) buyer_details.address1 = Address;
            Address = (String)D.TransInfoRow["ADDRESSB"];
            if (!String.IsNullOrEmpty(Address)) buyer_details.address2 = Address;
            buyer_details.location = (String)D.TransInfoRow["CITY"];//Required (Buyer Location)
            buyer_details.pincode = GetPIN((String)D.TransInfoRow["PIN"]);//Optional (Buyer Pincode)
            buyer_details.place_of_supply = D.State.Code;//Required (Mandatory for interstate transactions)
            buyer_details.state_code = D.State.Code;//Reqd (Please see Codes & API Reference->GSTIN Codes->State Codes)
            //service_registration_number = (Optional ( Service Registration Number in case reciever is insuarance co. not in GST))
            //place_of_supply (Optional,  Mandatory for interstate transactions.)

            //Copy BuyerDetails into ShipDetails
            ship_details.gstin = buyer_details.gstin;//(Optional)    GSTIN of Ship to Party. If not specified, will be same as Bill to Party.
            ship_details.legal_name = buyer_details.legal_name;//(Optional)    Legal Name of Ship to Party. If not specified, will be same as Legal Name.
            // trade_name is never set on the buyer here, so this copies null.
            ship_details.trade_name = buyer_details.trade_name;//(Optional)    Trade Name of Ship to Party. If not specified, will be same as Trade Name.
            ship_details.address1 = buyer_details.address1;//(Optional)  Address Line 1 for Ship to Party. If not specified, will be same as Bill To Party.
            ship_details.address2 = buyer_details.address2;//(Optional)  Address Line 2 for Ship to Party. If not specified, will be same as Bill To Party.
            ship_details.location = buyer_details.location;//(Optional)  Location for Ship to Party. If not specified, will be same as Bill To Party.
            ship_details.pincode = buyer_details.pincode;//(Optional)  Pincode for Ship to Party. If not specified, will be same as Bill To Party.
            ship_details.state_code = buyer_details.state_code;//(Optional)  State Code for Ship to Party. If not specified, will be same as Bill To Party.

            {
                String SGSTIN = (String)D.TransInfoRow["SHIPTIN"];
                if (!String.IsNullOrEmpty(SGSTIN))
                {
                    ship_details.gstin = SGSTIN;
                }
                String SNAME = (String)D.TransInfoRow["SHIPNAME"];
                if (!String.IsNullOrEmpty(SNAME))
                {
                    ship_details.legal_name = SNAME;
                }
                Address = (String)D.TransInfoRow["SHIPADDRESSA"];
                if ((!String.IsNullOrEmpty(Address)))
                {
                    ship_details.address1 = Address;
                }
                Address = (String)D.TransInfoRow["SHIPADDRESSB"];
                if ((!String.IsNullOrEmpty(Address)))
                {
                    ship_details.address2 = Address;
                }
                String SCITY = (String)D.TransInfoRow["SHIPCITY"];
                if (!String.IsNullOrEmpty(SCITY))
                {
                    ship_details.location = SCITY;
                }
                String SPIN = (String)D.TransInfoRow["SHIPPIN"];
                if (!String.IsNullOrEmpty(SPIN))
                {
                    ship_details.pincode = GetPIN(SPIN);
                }
                // The ship state replaces the buyer state only when a ship name is also given. A
                // ship address without a name keeps the buyer's state code.
                if (!String.IsNullOrEmpty(SNAME) && D.ShipState != null)
                {
                    ship_details.state_code = D.ShipState.Code;
                }
            }

            //Export Details Section
            if (D.SupplyTypeID == SupplyTypeID.EXPORT)
            {
                export_details.ship_bill_number = (String)D.TransInfoRow["BILLNUMBER"];
                // A DBNull bill date leaves ship_bill_date null. BILLNUMBER, REFUND and PORT are
                // cast directly and throw on DBNull.
                if (D.TransInfoRow["BILLDATE"] != DBNull.Value)
                    export_details.ship_bill_date = GetDate((DateTime)D.TransInfoRow["BILLDATE"]);//(DateTime in dd/mm/yyyy format based on IST (i.e., +05:30 GMT), Required only if Supply Type is E (export))
                //country_code (Required (ISO Two Letter Code, This value should not be “IN”))
                export_details.country_code = D.Country.ISOTwoCode;
                //foreign_currency (Required , Please see Codes & API Reference->Export Details Codes->Foreign Currency.)
                export_details.foreign_currency = D.Country.ISOCurrencySymbol;//Required (ISO 3 letter code for currency, This value should not be “INR” )
                //refund_claim (Required, as provided by Govt of India)
                export_details.refund_claim = (String)D.TransRow["REFUND"];
                //port_code (Required only if Supply Type is E (export) Please see Codes & API Reference->Transaction Details Codes->Supply Type)
                export_details.port_code = (String)D.TransInfoRow["PORT"];
            }

            //Payment Details Section  (Optional)
            //payment_terms (Optional  For consent based invoicing , MANDATORY for insuarance services)
            //payment_detail_additional (Optional (String, Length 0-999  For Insurance Services this field should contain email-id’s of agent and insurer (if any) in comma separated. For example: agent@example.com,insurer@example.com))
            //creditor_name (Optional (String, Length 3-100; For Insurance Services please provide Creditor Name))
            //advance_amount (Optional (Decimal,  Length upto 12 Integer digits and 2 decimal digits))
            //credit_day (Optional (For Insurance Services only Integer values allowed))

            //Reference Details Section (optional)

            //Preceding Document Details Section
            reference_details.preceding_document_details[0].reference_of_original_invoice = document_details.document_number;
            reference_details.preceding_document_details[0].preceding_invoice_date = document_details.document_date;

            //Eway Bill Details
            if (D.IsEwayBill)
            {
                if (D.Transporter != null)
                {
                    ewaybill_details.transporter_id = D.Transporter.TransIN;
                    ewaybill_details.transporter_name = D.Transporter.Name;
                }
                // ToString turns DBNull into an empty string, and a DBNull DISTANCE, TRANSDOC or
                // VEHICLE leaves the matching field null.
                ewaybill_details.transportation_mode = D.TransInfoRow["SHIPMETHOD"].ToString();
                if (D.TransInfoRow["DISTANCE"] != DBNull.Value) ewaybill_details.transportation_distance = (int)D.TransInfoRow["DISTANCE"];
                ewaybill_details.transporter_document_number = D.TransInfoRow["TRANSDOC"] as String;
                if (D.TransInfoRow["TRANSDATE"] != DBNull.Value)
                    ewaybill_details.transporter_document_date = GetDate((DateTime)D.TransInfoRow["TRANSDATE"]);
                ewaybill_details.vehicle_number = D.TransInfoRow["VEHICLE"] as String;
                // "R" is the default and is replaced only when a vehicle type is set.
                ewaybill_details.vehicle_type = "R";
                if (D.VehicleType != null)
                {
                    ewaybill_details.vehicle_type = D.VehicleType.ShortName.Trim();
                }
            }

            //Value Details Section
            decimal _SGST = 0, _CGST = 0, _IGST = 0, _CESS = 0, _STATECESS = 0, _CSNADVOL = 0, _DISCOUNT = 0, _CHARGE = 0, _ASSESABLE = 0, _RNDOFF = 0;
            foreach (System.Data.DataRow DR in D.INVTRANS.Rows)
            {//value_details (Object (Must be inside item_list)):
                milItem militem = new milItem();
                militem.item_serial_number = ((int)DR["SNO"]).ToString();//Required (String (length 1-10), Value should be serial item number starting by 1)
                militem.product_description = DR["NAME"].ToString();//Required (String, Length 3-300)
                // Any GS value other than "G" is sent as a service.
                militem.is_service = (String)DR["GS"] == "G" ? "N" : "Y";//Required (Y for Service / N for Goods, “N” value is to be used in case of exports under 27A and SEZ supplies under 27B3B )
                militem.hsn_code = (String)DR["HSN"];//Required (HSN Code(s) should be valid as per the goods and services classification as officer gazetted by CBIC. Company Specific HSN codes are not permitted (Up to 8 numeric digits, 4 digits in case of annual turnover upto Rs. 5 Crores).
                //bar_code (Optional (Unique barcode, valid barcode as per GS1 standards ))
                //serial_number (Optional (Serial Number, must be a valid assigned serial number as per GS1 standards ))
                //free_quantity (Optional (Free Quantity, Only 3 decimal places numbers are allowed (i.e., XXXXXXXXX.YYY), all subsequent decimal places will be ignored. Defaults to “ZERO” if blank.))
                militem.unit = (String)DR["UQC"];
                //batch_details (Optional (Object) (Provide batch details only if the product is having an expiry date as per law; Every batch should have an expiry date as applicable under laws, still if it is not having expiry date for any reason then current date may be captured.))
                //attribute_details (Optional (Object) (Any Attributes like Best Before no. etc))
                decimal? Qty = (decimal)DR["QUANTITY"];//	Required but Blank if Rated/Exempt Ticked as “BLANK” 	(Only 3 decimal places numbers are allowed (i.e., XXXXXXXXX.YYY), all subsequent decimal places will be ignored.)
                decimal? Amount = (decimal)DR["AMOUNT"];
                decimal? Discount = (decimal)DR["DISCOUNT"];
                decimal? Taxable = (decimal)DR["TAXABLE"];
                // TAXED, TAXPOSTED, FREE and GS are compared as exact strings. Any value other
                // than "Y" (or "N" for FREE, "G" for GS) takes the other branch.
                Boolean IfTaxed = ((String)DR["TAXED"]) == "Y" ? true : false;
                Boolean TaxPosted = ((String)DR["TAXPOSTED"]) == "Y" ? true : false;
                militem.unit_price = 0;
                militem.quantity = Qty;
                militem.total_amount = 0;
                militem.discount = 0;
                militem.assessable_value = 0;
                militem.gst_rate = 0;
                militem.cgst_amount = 0;
                militem.sgst_amount = 0;
                militem.igst_amount = 0;
                // Every line starts from zero, so free or untaxed lines still send numeric fields
                // instead of omitting them.
                militem.other_charge = 0;
                //Invoice Item_List Quantity Mode Must
                if ((String)DR["FREE"] == "N")
                {//Item is Not in Complementary (Not Free) Mode from Invoice Form
                    militem.total_amount = Amount;//Required (Total Amount = Unit Price x Quantity (Upto 3 Decimal Quantity and Upto 2 Decimal Value))
                    militem.discount = Discount;
                    // This is not the reported other charge yet. It is a running sum of the line's
                    // pre-tax value, and the tax amounts below are added to it before it becomes
                    // the residual at the end of the loop.
                    militem.other_charge = militem.total_amount - militem.discount;//Required (Total Amount = Unit Price x Quantity - Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
                    // Only guards against division by zero or negative quantity. With Qty 0 the
                    // unit price stays 0 while total_amount still carries Amount.
                    if (Qty > 0)
                    {
                        // Example: Amount 1000 for Qty 3 gives 333.333..., which the three-decimal
                        // converter on unit_price then formats.
                        militem.unit_price = Amount / Qty;//Required but Blank if Rated/Exempt Ticked as “BLANK” (Up to 2 decimal points with upto 12 Integer digits (IN INR))
                    }
                    _DISCOUNT += (decimal)Discount;
                    _CHARGE += (decimal)Amount - (decimal)Discount;
                }
                else { militem.free_quantity = Qty; }
                // Assessable value is reported only when TAXPOSTED is "Y". Otherwise it stays 0,
                // and the line's taxable part is not counted in _ASSESABLE.
                if (TaxPosted)
                {//Taxable Amount is Posted
                    militem.assessable_value = Taxable;//Required but Blank if Rated/Exempt Ticked as “BLANK” Up to 2 decimal points with upto 12 Integer digits (IN INR))
                    _ASSESABLE += (decimal)Taxable;//Summary of Assessable Item
                }
                // Taxes are read only for lines marked TAXED "Y". A DBNull column leaves that
                // amount at 0 and keeps it out of both the totals and the residual.
                if (IfTaxed)
                {//Item is Taxed
                    if (DR["GST"] != DBNull.Value)
                        militem.gst_rate = (decimal)DR["GST"];//Required but Blank if Rated/Exempt/NA Ticked as “BLANK” (Max 3 decimal points with upto 3 Integer digits (not in Rupees))
                    if (DR["CGST"] != DBNull.Value)
                    {
                        militem.cgst_amount = (decimal)DR["CGST"];//Optional but Blank if Rated/Exempt/NA Ticked as “BLANK” (Upto 2 decimal points with upto 12 Integer digits (IN INR))
                        _CGST += (decimal)militem.cgst_amount;//Summary of CGST
                        militem.other_charge += militem.cgst_amount;//Required (Total Amount = Unit Price x Quantity - Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
                    }
                    if (DR["SGST"] != DBNull.Value)
                    {
                        militem.sgst_amount = (decimal)DR["SGST"];//Optional but Blank if Rated/Exempt/NA Ticked as “BLANK” (Upto 2 decimal points with upto 12 Integer digits (IN INR))
                        _SGST += (decimal)militem.sgst_amount;//Summary of SGST
                        militem.other_charge += militem.sgst_amount;//Required (Total Amount = Unit Price x Quantity - Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
                    }
                    if (DR["IGST"] != DBNull.Value)
                    {
                        militem.igst_amount = (decimal)DR["IGST"];//Optional but Blank if Rated/Exempt/NA Ticked as “BLANK”( Up to 2 decimal points with upto 12 Integer digits (IN INR))
                        _IGST += (decimal)militem.igst_amount;//Summary of IGST
                        militem.other_charge += militem.igst_amount;//Required (Total Amount = Unit Price x Quantity - Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
                    }

                    // Cess columns are looked up by tax type, so the row column names depend on
                    // that mapping. A null result means that cess kind is not configured and is
                    // skipped. A rate is read from the same name with a "_P" suffix, and the
                    // amount can be sent without a rate.
                    var _CESSCOL = TaxType.GetGstTaxType(GstType.Cess);//Optional ( Atleast One Should be Available)
                    if (_CESSCOL != null && DR[_CESSCOL.ColumnName] != DBNull.Value)
                    {
                        if (DR[_CESSCOL.ColumnName + "_P"] != DBNull.Value)
                        {
                            militem.cess_rate = (decimal)DR[_CESSCOL.ColumnName + "_P"];//Basic Rate not Amount )
                        }
                        militem.cess_amount = (decimal)DR[_CESSCOL.ColumnName];//Up to 2 decimal points with upto 12 Integer digits (IN INR))
                        _CESS += (decimal)militem.cess_amount;//Summary of Cess
                        militem.other_charge += militem.cess_amount;//Required (Total Amount = Unit Price x Quantity - Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
                    }
                    _CESSCOL = TaxType.GetGstTaxType(GstType.StateCess);//Optional ( Atleast One Should be Available)
                    if (_CESSCOL != null && DR[_CESSCOL.ColumnName] != DBNull.Value)
                    {
                        if (DR[_CESSCOL.ColumnName + "_P"] != DBNull.Value)
                        {
                            militem.state_cess_rate = (decimal)DR[_CESSCOL.ColumnName + "_P"];//Basic Rate not Amount )
                        }
                        militem.state_cess_amount = (decimal)DR[_CESSCOL.ColumnName];//Blank if NA.  (Up to 2 decimal points with upto 12 Integer digits (IN INR)) 
                        _STATECESS += (decimal)militem.state_cess_amount;//Summary of State Cess
                        militem.other_charge += militem.state_cess_amount;//Required (Total Amount = Unit Price x Quantity - Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
                    }
                    // Non-advol cess has no rate column and sends an amount only.
                    _CESSCOL = TaxType.GetGstTaxType(GstType.NonAdvolCess);//Optional ( Atleast One Should be Available)
                    if (_CESSCOL != null && DR[_CESSCOL.ColumnName] != DBNull.Value)
                    {
                        militem.cess_nonadvol_amount = (decimal)DR[_CESSCOL.ColumnName];//Present will be the Column where NA Col is Mapped Up to 2 decimal points with upto 12 Integer digits (IN INR)
                        _CSNADVOL += (decimal)militem.cess_nonadvol_amount;//Summary of Non Advol Ces
                        militem.other_charge += militem.cess_nonadvol_amount;//Required (Total Amount = Unit Price x Quantity - Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
                    }
                }
                militem.total_item_value = (decimal)DR["NET"];//	Required (Total Amount = Unit Price x Quantity(Upto 3 Decimal Quantity and Upto 2 Decimal Value)- Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
                // Reuses other_charge: it still holds the taxable part plus every tax added above,
                // so NET minus that sum leaves only the residual. Example: NET 1180.40 with amount
                // 1000, discount 0 and CGST/SGST 90 each gives 1180.40 - 1180 = 0.40 as the line's
                // other charge.
                militem.other_charge = militem.total_item_value - militem.other_charge;//Required (Total Amount = Unit Price x Quantity - Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
                // Per-line residuals are summed here and sent as total_other_charge below. Free
                // lines contribute their whole NET (minus any posted tax) because their running
                // sum starts at zero.
                _RNDOFF += (decimal)militem.other_charge;//Total Round OFF 

                //batch_details  (Optional (Object) (Provide batch details only if the product is having an expiry date as per law; Every batch should have an expiry date as applicable under laws, still if it is not having expiry date for any reason then current date may be captured.))
                //name //Optional  (Alphanumeric  (Length:2-20),  Input by user or optional , Forms, must be a valid batch name/no. as per GST standards)
                //expiry_date //Optional   (ddmmyyyy or dd/mm/yyyy, must be a valid expiry date as per GST standards Forms //Optional (ddmmyyyy or dd/mm/yyyy, must be a valid expiry date as per GST standards Forms 
                //warranty_date //Optional   (ddmmyyyy or dd/mm/yyyy, must be a valid warranty expiry date as per GST standards Forms 
                //attribute_details  (Optional (Object) (Any Attributes like Best Before no. etc))
                //item_attribute_details //Optional (Alphanumeric(Length:2-10),, Could be Best Before No or as per GST standards Forms
                //item_attribute_value //Optional (Alphanumeric,  Could be Best Before No or as per GST standards Forms
                item_list.Add(militem);
            }

            // Totals come only from the per-line sums above, so an empty item table sends all
            // zeros.
            value_details.total_assessable_value = _ASSESABLE;//Required  (Blank if Rated/Exempt Ticked as “BLANK” )  Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal Point]
            value_details.total_cgst_value = _CGST;//Required  (Blank if Rated/Exempt/NA Ticked as “BLANK” )   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
            value_details.total_sgst_value = _SGST;//Required  (Blank if Rated/Exempt/NA Ticked as “BLANK” )   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
            value_details.total_igst_value = _IGST;//Required  (Blank if Rated/Exempt/NA Ticked as “BLANK” )   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
            value_details.total_cess_value = _CESS + _CSNADVOL;//Required  (Blank if Rated/Exempt/NA Ticked as “BLANK” )   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
            value_details.total_cess_value_of_state = _STATECESS;//Required  (Blank if NA)   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
            // Sent as 0 even though line discounts are summed into _DISCOUNT. Neither _DISCOUNT
            // nor _CHARGE is sent in the request.
            value_details.total_discount = 0;//Optional   
            // Holds the summed per-line residuals, not a header charge. Round off is therefore
            // sent as 0 and is already inside this figure.
            value_details.total_other_charge = _RNDOFF;//Required  (Blank if NA) Total Invoice Value – Total Item Amounts– Round OFF* (Exempted from Summation Validation)
            value_details.round_off_amount = 0;//Optional 
            // Taken from the stored document total, not recomputed from the lines, so it can
            // differ from the line NET sum.
            value_details.total_invoice_value = (decimal)D.TransRow["AMOUNT"];//Required  (TotalAmount) total_item_amount + cgst_amount + sgst_amount + igst_amount + cess_amount + state_cess_amount
            //total_invoice_value_additional_currency //Required if applicable as per exchange rate as published by IndianCustoms, Else "NA" Upto 2 decimal


        }
    }
    /// <summary>
    /// Holds defaults that apply unless FillData overrides them: "B2B", charge "N" and IGST on
    /// intra-state "N".
    /// </summary>
    public class milTransactionDetails
    {
        public String supply_type { get; set; } = "B2B";//Required (INTRASTATE or INTERSTATE or REVERSECHARGE or EXPORT or DEEMEDEXPORT)
        public String charge_type { get; set; } = "N";//Required (Y or N)
        public String igst_on_intra { get; set; } = "N";//Optional (Y or N)
        public String ecommerce_gstin { get; set; }//Optional for e-invoice, user can provide the E-Commerce GSTIN in case of E-Commerce transactions, if recorded in ERP database
    }
    public class milDocumentDetails
    {
        public String document_type { get; set; }//Required (INV or CHL)
        public String document_number { get; set; }//Required (Minimum 3 and 30 alphanumeric characters are allowed. – and / are also allowed.No other special character allowed.)
        public String document_date { get; set; }//Required (DateTime in dd/mm/yyyy format based on IST (i.e., +05:30 GMT), Must be within 2 days/30 days for invoices/e-way bill of current date respectively .)
    }
    /// <summary>
    /// One invoice line. The two- and three-decimal converters control how each amount is written
    /// to JSON.
    /// </summary>
    public class milItem
    {
        public String item_serial_number { get; set; }//Required (String (length 1-10), Value should be serial item number starting by 1)
        public String product_description { get; set; }//Required (String, Length 3-300)
        public String is_service { get; set; }//Required (Y for Service / N for Goods, “N” value is to be used in case of exports under 27A and SEZ supplies under 27B3B )
        public String hsn_code { get; set; }//Required (HSN Code(s) should be valid as per the goods and services classification as officer gazetted by CBIC. Company Specific HSN codes are not permitted (Up to 8 numeric digits, 4 digits in case of annual turnover upto Rs. 5 Crores).
        public String bar_code { get; set; }//Optional (Unique barcode, valid barcode as per GS1 standards )
        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? quantity { get; set; }//Required but Blank if Rated/Exempt Ticked as “BLANK” (Only 3 decimal places numbers are allowed (i.e., XXXXXXXXX.YYY), all subsequent decimal places will be ignored.)
        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? free_quantity { get; set; }//Optional (Free Quantity, Only 3 decimal places numbers are allowed (i.e., XXXXXXXXX.YYY), all subsequent decimal places will be ignored. Defaults to “ZERO” if blank.)
        public milBatchDetails batch_details { get; set; } = new milBatchDetails();//Optional (Object) (Provide batch details only if the product is having an expiry date as per law; Every batch should have an expiry date as applicable under laws, still if it is not having expiry date for any reason then current date may be captured.)
        public milAttributeDetails attribute_details { get; set; } = new milAttributeDetails();//Optional (Object) (Any Attributes like Best Before no. etc)
        public String unit { get; set; }
        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? unit_price { get; set; }//Required but Blank if Rated/Exempt Ticked as “BLANK” (Up to 2 decimal points with upto 12 Integer digits (IN INR))
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_amount { get; set; }//Required (Total Amount = Unit Price x Quantity (Upto 3 Decimal Quantity and Upto 2 Decimal Value))
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? pre_tax_value { get; set; }//Optional (Where Scheme is Applicable)
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? discount { get; set; }//Optional (Where Scheme is Applicable)
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? other_charge { get; set; }//Required (Total Amount = Unit Price x Quantity - Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? assessable_value { get; set; }//Required but Blank if Rated/Exempt Ticked as “BLANK” Up to 2 decimal points with upto 12 Integer digits (IN INR))
        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? gst_rate { get; set; }//Required but Blank if Rated/Exempt/NA Ticked as “BLANK” (Max 3 decimal points with upto 3 Integer digits (not in Rupees))
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? igst_amount { get; set; }//Optional but Blank if Rated/Exempt/NA Ticked as “BLANK”( Up to 2 decimal points with upto 12 Integer digits (IN INR))
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? cgst_amount { get; set; }//Optional but Blank if Rated/Exempt/NA Ticked as “BLANK” (Upto 2 decimal points with upto 12 Integer digits (IN INR))
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? sgst_amount { get; set; }//Optional but Blank if Rated/Exempt/NA Ticked as “BLANK” (Upto 2 decimal points with upto 12 Integer digits (IN INR))
        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? cess_rate { get; set; }//Optional but Blank if Rated/Exempt/NA Ticked as “BLANK” (Basic Rate not Amount )
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? cess_amount { get; set; }//Optional but Blank if Rated/Exempt/NA Ticked as “BLANK” (Upto 2 decimal points with upto 12 Integer digits (IN INR))
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? cess_nonadvol_amount { get; set; }//Optional but Blank if Rated/Exempt/NA Ticked as “BLANK” (Up to 2 decimal points with upto 12 Integer digits (IN INR))
        [JsonConverter(typeof(ThreeDecimalJSONConverter))]
        public decimal? state_cess_rate { get; set; }//Optional (Blank if NA) (Basic Rate not Amount )
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? state_cess_amount { get; set; }//Optional (Blank if NA)  (Up to 2 decimal points with upto 12 Integer digits (IN INR))
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? state_cess_nonadvol_amount { get; set; }//Optional (Blank if NA) (Up to 2 decimal points with upto 12 Integer digits (IN INR))
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_item_value { get; set; }//	Required (Total Amount = Unit Price x Quantity(Upto 3 Decimal Quantity and Upto 2 Decimal Value)- Discount + Other Charges (Upto 5 Decimal Exempted from Summation Validation))

        public String order_line_reference { get; set; } //Optional , Keep same as sno. (as per GST standards).//Optional , Keep same as sno. (as per GST standards).
        public String country_origin { get; set; }  // //Optional  , Two Letter code for country origin as in GST Official code (GST standards lists).
        public String product_serial_number { get; set; }  //Optional , Input by user or optional , as per GST standards Forms //Optional , as per GST standards Forms 
    }
    public class milBatchDetails
    {
        public String name { get; set; }//Optional  (Alphanumeric  (Length:2-20),  Input by user or optional , Forms, must be a valid batch name/no. as per GST standards)
        public String expiry_date { get; set; }//Optional   (ddmmyyyy or dd/mm/yyyy, must be a valid expiry date as per GST standards Forms //Optional (ddmmyyyy or dd/mm/yyyy, must be a valid expiry date as per GST standards Forms 
        public String warranty_date { get; set; }//Optional   (ddmmyyyy or dd/mm/yyyy, must be a valid warranty expiry date as per GST standards Forms 
    }
    public class milAttributeDetails
    {
        public String item_attribute_details { get; set; }//Optional (Alphanumeric(Length:2-10),, Could be Best Before No or as per GST standards Forms
        public String item_attribute_value { get; set; }//Optional (Alphanumeric,  Could be Best Before No or as per GST standards Forms
    }

    public class milValueDetails
    {
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_assessable_value { get; set; }//Required  (Blank if Rated/Exempt Ticked as “BLANK” )  Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal Point]
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_cgst_value { get; set; }//Required  (Blank if Rated/Exempt/NA Ticked as “BLANK” )   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_sgst_value { get; set; }//Required  (Blank if Rated/Exempt/NA Ticked as “BLANK” )   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_igst_value { get; set; }//Required  (Blank if Rated/Exempt/NA Ticked as “BLANK” )   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_cess_value { get; set; }//Required  (Blank if Rated/Exempt/NA Ticked as “BLANK” )   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_cess_value_of_state { get; set; }//Required  (Blank if NA)   Exempted from Summation Validation, Summarizes the Amount in Each Items with [Amount In INR in Upto 12 Integer Digits and 2 Decimal]
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_discount { get; set; }//Optional   0
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_other_charge { get; set; }//Required  (Blank if NA) Total Invoice Value – Total Item Amounts– Round OFF* (Exempted from Summation Validation)
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_invoice_value { get; set; }//Required  (TotalAmount) total_item_amount + cgst_amount + sgst_amount + igst_amount + cess_amount + state_cess_amount
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? round_off_amount { get; set; }//Optional  0
        [JsonConverter(typeof(TwoDecimalJSONConverter))]
        public decimal? total_invoice_value_additional_currency { get; set; }//Required if applicable as per exchange rate as published by IndianCustoms, Else "NA" Upto 2 decimal
    }
    public class milReferenceDetails
    {
        public String invoice_remarks { get; set; }//(Optional (String, Length 3-100))
        public milDocumentPeriodDetails document_period_details { get; set; } = new milDocumentPeriodDetails();//(Optional (Object, To be provided if invoice is issued for a supplier over a period))
        public List<milPreceedingDocumentDetails> preceding_document_details { get; set; } = new List<milPreceedingDocumentDetails>();//(Optional (Array of object(s), To be provided if invoice is issued against some preceding delivery challan(s) or invoice(s)))
        public List<milContractDetails> contract_details { get; set; } = new List<milContractDetails>();

        /// <summary>
        /// Seeds one preceding document and one contract entry. FillData writes into the first
        /// preceding entry by index.
        /// </summary>
        public milReferenceDetails()
        {
            preceding_document_details.Add(new milPreceedingDocumentDetails());
            contract_details.Add(new milContractDetails());
        }


    }
    public class milDocumentPeriodDetails
    {
        public String invoice_period_start_date { get; set; }//(Optional (DateTime in dd/mm/yyyy format based on IST (i.e., +05:30 GMT))
        public String invoice_period_end_date { get; set; }//(Optional (DateTime in dd/mm/yyyy format based on IST (i.e., +05:30 GMT))
    }
    public class milPreceedingDocumentDetails
    {
        /// <summary>
        /// Defaults to an empty string, so the field is sent as "" rather than null when it is not
        /// filled.
        /// </summary>
        public String reference_of_original_invoice { get; set; } = "";//(Required (String, Length 3-20))
        public String preceding_invoice_date { get; set; } = "";//(Required if reference_of_original_invoice is provided ,  DateTime in dd/mm/yyyy format based on IST (i.e., +05:30 GMT))
        public String other_reference { get; set; }//(Optional (String, Length 3-20))
    }
    public class milAdditionalDocumentDetails
    {

        public String supporting_document_url { get; set; }//(Optional (String, Length 3-200))
        public String supporting_document { get; set; }//(Optional (String, Length 3-300))
        public String additional_information { get; set; }//(Optional (String, Length 3-300))
    }
}
