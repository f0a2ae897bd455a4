/*
 * Builds the JSON request body for generating an e-way bill from one stored document. ReadData
 * loads a DocumentData by ID and passes it to FillData. FillData fills the header and assigns
 * consignor and consignee according to the document's movement. It also sets the transaction type,
 * copies the transport details, and turns each goods row into a mileWayItem while summing the tax
 * totals. FillData reads mileWayBill.Token, so a token must be obtained first, and the filled
 * object is then serialized by mileWayBill.GenerateEwayAsync.
 */
using System.Data;

using Newtonsoft.Json;

namespace Dorleno;

public class milBill
{
	public static string Separator = "/";

	public string access_token { get; set; } = "";
	public string userGstin { get; set; } = "";

	public string supply_type { get; set; } = "";
	public string sub_supply_type { get; set; } = "";
	public string sub_supply_description { get; set; } = "";
	public string document_type { get; set; } = "";
	public string document_number { get; set; } = "";
	public string document_date { get; set; } = "";

	/// <summary>
	/// On the party side FillData overwrites these GSTIN fields only with a non-empty TIN, so a
	/// party without one keeps "URP".
	/// </summary>
	public string gstin_of_consignor { get; set; } = "URP";
	public string legal_name_of_consignor { get; set; } = "";
	public string address1_of_consignor { get; set; } = "";
	public string address2_of_consignor { get; set; } = "";
	public string place_of_consignor { get; set; } = "";
	public int pincode_of_consignor { get; set; }
	public string state_of_consignor { get; set; } = "";
	public string actual_from_state_name { get; set; } = "";

	public string gstin_of_consignee { get; set; } = "URP";
	public string legal_name_of_consignee { get; set; } = "";
	public string address1_of_consignee { get; set; } = "";
	public string address2_of_consignee { get; set; } = "";
	public string place_of_consignee { get; set; } = "";
	public int pincode_of_consignee { get; set; }
	public string state_of_supply { get; set; } = "";
	public string actual_to_state_name { get; set; } = "";

	/// <summary>
	/// Default 1 is kept unless FillData finds a ship-to party or a despatch row. Nothing is reset
	/// between calls, so FillData is meant to run once per object.
	/// </summary>
	public int transaction_type { get; set; } = 1;
	public string transporter_id { get; set; } = "";
	public string transporter_name { get; set; } = "";
	public string transporter_document_number { get; set; } = "";
	public string transporter_document_date { get; set; } = "";
	public string transportation_mode { get; set; } = "";
	public string transportation_distance { get; set; } = "";

	public string vehicle_number { get; set; } = "";
	/// <summary>
	/// Kept when the document's VEHICLETYPE is zero or less.
	/// </summary>
	public string vehicle_type { get; set; } = "Regular";
	public int generate_status { get; set; } = 1;
	public string data_source { get; set; } = "erp";

	public string user_ref { get; set; } = "";
	public string location_code { get; set; } = "";
	public string eway_bill_status { get; set; } = "";
	public string auto_print { get; set; } = "Y";
	public string EWB_print_type { get; set; } = "d";
	/// <summary>
	/// Read from Settings when the instance is created, not when FillData runs; a null or empty
	/// setting gives an empty string.
	/// </summary>
	public string email { get; set; } = !string.IsNullOrEmpty(Settings.EMail) ? Settings.EMail : "";
	public List<mileWayItem> itemList { get; set; } = new List<mileWayItem>();

	/// <summary>
	/// The amount fields stay null until FillData sets them, and each is written through
	/// TwoDecimalJSONConverter.
	/// </summary>
	[JsonConverter(typeof(TwoDecimalJSONConverter))]
	public decimal? other_value { get; set; }

	[JsonConverter(typeof(TwoDecimalJSONConverter))]
	public decimal? total_invoice_value { get; set; }

	[JsonConverter(typeof(TwoDecimalJSONConverter))]
	public decimal? taxable_amount { get; set; }

	[JsonConverter(typeof(TwoDecimalJSONConverter))]
	public decimal? cgst_amount { get; set; }

	[JsonConverter(typeof(TwoDecimalJSONConverter))]
	public decimal? sgst_amount { get; set; }

	[JsonConverter(typeof(TwoDecimalJSONConverter))]
	public decimal? igst_amount { get; set; }

	[JsonConverter(typeof(TwoDecimalJSONConverter))]
	public decimal? cess_amount { get; set; }

	[JsonConverter(typeof(TwoDecimalJSONConverter))]
	public decimal? cess_nonadvol_value { get; set; }

	public static string GetDate(DateTime Date)
	{
		// Day and month are padded to two digits and the year is written in full, joined by
		// milInvoice.Separator: day 5 of month 3 gives "05", the separator, "03", the separator,
		// then the year.
		return Date.Day.ToString().PadLeft(2, '0') + milInvoice.Separator
			+ Date.Month.ToString().PadLeft(2, '0') + milInvoice.Separator
			+ Date.Year.ToString();
	}

	/// <summary>
	/// Null or empty input gives 0; text that is not an integer throws DorlenoException.
	/// Surrounding spaces are trimmed.
	/// </summary>
	public static int GetPIN(string Pin)
	{
		int Result = 0;
		if (!string.IsNullOrEmpty(Pin) && !int.TryParse(Pin.Trim(), out Result))
		{
			throw new DorlenoException("Invalid PIN !");
		}
		return Result;
	}

	/// <summary>
	/// Same rule as GetPIN: null or empty gives 0, and trimmed text must parse as an int or
	/// DorlenoException is thrown. TryParse is skipped for empty input, so Result stays 0.
	/// </summary>
	public static int GetHSN(string HSN)
	{
		int Result = 0;
		if (!string.IsNullOrEmpty(HSN) && !int.TryParse(HSN.Trim(), out Result))
		{
			throw new DorlenoException("Invalid HSN Code/SAC !");
		}
		return Result;
	}

	/// <summary>
	/// Same parsing rule as GetPIN and GetHSN, with its own error text.
	/// </summary>
	public static int GetStateCode(string StateCode)
	{
		int Result = 0;
		if (!string.IsNullOrEmpty(StateCode) && !int.TryParse(StateCode.Trim(), out Result))
		{
			throw new DorlenoException("Invalid State Code !");
		}
		return Result;
	}

	/// <summary>
	/// Serializes with Newtonsoft.Json, indented unless the caller passes another Formatting.
	/// </summary>
	public static string GetJson(ewayBill E, Formatting F = Formatting.Indented)
	{
		return JsonConvert.SerializeObject(E, F);
	}

	/// <summary>
	/// FillData runs whatever ReadDataAsync returns, so the caller must check the returned flag
	/// before trusting the filled fields.
	/// </summary>
	public async Task<bool> ReadData(int ID)
	{
		DocumentData D = new DocumentData(ID, true);
		var result = await D.ReadDataAsync();
		FillData(D);
		return result;
	}

	public void FillData(DocumentData D)
	{
		// Empty unless mileWayBill.GetTokenAsync has already stored a token.
		access_token = mileWayBill.Token;

		userGstin = Settings.Global.eWaySubscriber;

		// Movement "O" means outward, with the own firm from Settings as consignor and the party
		// as consignee. Any other value is treated as inward and the two roles swap.
		supply_type = D.Document.Movement == "O" ? "Outward" : "Inward";
		sub_supply_type = EwayType.GetEwayTypeName((int)D.TransInfoRow["EWAYINOUT"]);
		document_type = InvoiceType.GetInvoiceName((int)D.TransRow["INVOICETYPE"]);
		document_number = (string)D.TransRow["NUMBER"];
		document_date = GetDate((DateTime)D.TransRow["DATE"]);

		if (D.Document.Movement == "O")
		{
			gstin_of_consignor = Settings.TIN;
			legal_name_of_consignor = Settings.Name;
			string AddA = Settings.AddressA;
			if (!string.IsNullOrEmpty(AddA))
			{
				address1_of_consignor = AddA;
			}
			string AddB = Settings.AddressB;
			if (!string.IsNullOrEmpty(AddB))
			{
				address2_of_consignor = AddB;
			}
			place_of_consignor = Settings.City;
			pincode_of_consignor = GetPIN(Settings.Pin);
			state_of_consignor = Settings.State.Code;

			actual_from_state_name = state_of_consignor;

			// A ship-to name plus a resolved ShipState marks an outward bill as type 2; the
			// ship-to state itself goes into actual_to_state_name further down.
			if (!string.IsNullOrEmpty((string)D.TransInfoRow["SHIPNAME"]) && D.ShipState != null)
			{
				transaction_type = 2;
			}

			if (D.DespatchRow != null)
			{
				// A despatch row turns 1 into 3 and 2 into 4, and the actual from-state becomes
				// the despatch state; for example, ship-to plus despatch gives 4.
				transaction_type = (transaction_type == 1) ? 3 : 4;
				actual_from_state_name = D.DespatchState.Code;
			}
		}
		else
		{
			// Inward: the party's transaction rows supply the consignor details, and empty address
			// lines leave the defaults empty.
			if (!string.IsNullOrEmpty((string)D.TransRow["TIN"]))
			{
				gstin_of_consignor = (string)D.TransRow["TIN"];
			}

			legal_name_of_consignor = (string)D.TransRow["PARTY"];
			string AddA = (string)D.TransInfoRow["ADDRESSA"];
			if (!string.IsNullOrEmpty(AddA))
			{
				address1_of_consignor = AddA;
			}
			string AddB = (string)D.TransInfoRow["ADDRESSB"];
			if (!string.IsNullOrEmpty(AddB))
			{
				address2_of_consignor = AddB;
			}
			place_of_consignor = (string)D.TransInfoRow["CITY"];
			pincode_of_consignor = GetPIN((string)D.TransInfoRow["PIN"]);
			state_of_consignor = D.State.Code;
			actual_from_state_name = state_of_consignor;

		}

		if (D.Document.Movement == "O")
		{
			if (!string.IsNullOrEmpty((string)D.TransRow["TIN"]))
			{
				gstin_of_consignee = (string)D.TransRow["TIN"];
			}

			legal_name_of_consignee = (string)D.TransRow["PARTY"];
			string AddA = (string)D.TransInfoRow["ADDRESSA"];
			if (!string.IsNullOrEmpty(AddA))
			{
				address1_of_consignee = AddA;
			}
			string AddB = (string)D.TransInfoRow["ADDRESSB"];
			if (!string.IsNullOrEmpty(AddB))
			{
				address2_of_consignee = AddB;
			}
			place_of_consignee = (string)D.TransInfoRow["CITY"];
			pincode_of_consignee = GetPIN((string)D.TransInfoRow["PIN"]);
			state_of_supply = D.State.Code;
			actual_to_state_name = state_of_supply;

			if (!string.IsNullOrEmpty((string)D.TransInfoRow["SHIPNAME"]) && D.ShipState != null)
			{
				actual_to_state_name = D.ShipState.Code;
			}
		}
		else
		{
			gstin_of_consignee = Settings.TIN;
			legal_name_of_consignee = Settings.Name;
			string AddA = Settings.AddressA;
			if (!string.IsNullOrEmpty(AddA))
			{
				address1_of_consignee = AddA;
			}
			string AddB = Settings.AddressB;
			if (!string.IsNullOrEmpty(AddB))
			{
				address2_of_consignee = AddB;
			}
			place_of_consignee = Settings.City;
			pincode_of_consignee = GetPIN(Settings.Pin);
			state_of_supply = Settings.State.Code;
			actual_to_state_name = state_of_supply;

			// Inward ship-to only sets type 2. There is no despatch branch here, so types 3 and 4
			// arise only for outward documents.
			if (!string.IsNullOrEmpty((string)D.TransInfoRow["SHIPNAME"]) && D.ShipState != null)
			{
				transaction_type = 2;
				actual_to_state_name = D.ShipState.Code;
			}
		}

		transportation_mode = ShipMethod.GetShipMethod((int)D.TransInfoRow["SHIPMETHOD"]);
		// A DBNull or non-int DISTANCE makes Distance null, and a null int? turns into an empty
		// string.
		int? Distance = D.TransInfoRow["DISTANCE"] as int?;
		transportation_distance = Distance.ToString();

		if (D.Transporter != null)
		{
			transporter_name = D.Transporter.Name.Trim();
			transporter_id = D.Transporter.TransIN.Trim();
		}
		// The as casts give null for DBNull, so transporter document number and vehicle number can
		// be serialized as null rather than empty.
		transporter_document_number = D.TransInfoRow["TRANSDOC"] as string;
		if (D.TransInfoRow["TRANSDATE"] != DBNull.Value)
		{
			transporter_document_date = GetDate((DateTime)D.TransInfoRow["TRANSDATE"]);
		}

		vehicle_number = D.TransInfoRow["VEHICLE"] as string;
		int VehType = (int)D.TransInfoRow["VEHICLETYPE"];
		if (VehType > 0)
		{
			vehicle_type = VehicleType.GetVehicleTypeName(VehType);
		}

		decimal Taxable = 0;
		decimal CGST = 0;
		decimal SGST = 0;
		decimal IGST = 0;
		decimal CESS = 0;
		decimal CESSNA = 0;

		// Only rows whose GS is "G" become items; other rows add nothing to itemList or to the
		// totals. Items are appended, so a second FillData on the same object lists them twice.
		foreach (DataRow R in D.INVTRANS.Rows)
		{
			if ((string)R["GS"] != "G") continue;

			mileWayItem Item = new mileWayItem();

			Item.product_name = R["NAME"].ToString();
			Item.product_description = R["NAME"].ToString();
			Item.hsn_code = (string)R["HSN"];
			Item.unit_of_product = (string)R["UQC"];

			decimal Quantity = (decimal)R["QUANTITY"];
			decimal T_Amount = (decimal)R["TAXABLE"];
			bool IsTaxed = ((string)R["TAXED"] == "Y") ? true : false;
			bool Posted = ((string)R["TAXPOSTED"] == "Y") ? true : false;

			Item.quantity = Quantity;
			Item.taxable_amount = 0;
			Item.sgst_rate = 0;
			Item.cgst_rate = 0;
			Item.igst_rate = 0;
			Item.cess_rate = 0;
			Item.cessNonAdvol = 0;

			// TAXPOSTED decides whether the row's taxable value counts. When it is not "Y", the
			// item shows 0 and the value ends up in other_value instead.
			if (Posted)
			{
				Item.taxable_amount = T_Amount;
				Taxable += T_Amount;
			}

			// Taxes are read only for rows marked TAXED "Y". SGST, CGST, IGST and cess each need
			// both their amount and their _P rate column non-null; otherwise the item keeps rate 0
			// and nothing is added.
			if (IsTaxed)
			{
				decimal TaxAmount = 0;

				if (R["SGST"] != DBNull.Value && R["SGST_P"] != DBNull.Value)
				{
					Item.sgst_rate = (decimal)R["SGST_P"];
					TaxAmount = (decimal)R["SGST"];
					SGST += TaxAmount;
				}

				if (R["CGST"] != DBNull.Value && R["CGST_P"] != DBNull.Value)
				{
					Item.cgst_rate = (decimal)R["CGST_P"];
					TaxAmount = (decimal)R["CGST"];
					CGST += TaxAmount;
				}

				if (R["IGST"] != DBNull.Value && R["IGST_P"] != DBNull.Value)
				{
					Item.igst_rate = (decimal)R["IGST_P"];
					TaxAmount = (decimal)R["IGST"];
					IGST += TaxAmount;
				}

				// The cess column is looked up by GstType and its rate column is that name plus
				// "_P"; a null TaxType skips cess.
				TaxType GstTax = TaxType.GetGstTaxType(GstType.Cess);
				if (GstTax != null && R[GstTax.ColumnName] != DBNull.Value && R[GstTax.ColumnName + "_P"] != DBNull.Value)
				{
					Item.cess_rate = (decimal)R[GstTax.ColumnName + "_P"];
					TaxAmount = (decimal)R[GstTax.ColumnName];
					CESS += TaxAmount;
				}

				// Non-advalorem cess needs only its amount column, which is stored on the item and
				// summed.
				GstTax = TaxType.GetGstTaxType(GstType.NonAdvolCess);
				if (GstTax != null && R[GstTax.ColumnName] != DBNull.Value)
				{
					Item.cessNonAdvol = (decimal)R[GstTax.ColumnName];
					CESSNA += (decimal)Item.cessNonAdvol;
				}
			}

			itemList.Add(Item);
		}

		taxable_amount = Taxable;
		cgst_amount = CGST;
		sgst_amount = SGST;
		igst_amount = IGST;
		cess_amount = CESS;
		cess_nonadvol_value = CESSNA;
		total_invoice_value = (decimal)D.TransRow["AMOUNT"];

		// other_value is whatever the document AMOUNT holds beyond the summed taxable and tax
		// values: AMOUNT 1180.40 with taxable 1000, CGST 90 and SGST 90 gives 0.40.
		other_value = Taxable + CGST + SGST + IGST + CESS + CESSNA;
		other_value = total_invoice_value - other_value;
	}
}
