/*
 * Builds and holds two shared field catalogues for print layouts, one for documents and one for
 * account ledgers. Each catalogue is a PrintData whose Fields list names every value a template
 * can show, with its page part, value type and description. The static constructor fills both
 * catalogues once, takes label text from Settings at that moment, and ends each build by sorting
 * the list by field name. Callers then write values into the shared field objects:
 * ReadCommonFields copies the company details from Settings, and the Clear methods reset values
 * between print jobs. Both catalogues are static and changed in place, so every caller sees and
 * changes the same field objects.
 */
using System.Collections.Generic;
using System.Data;

namespace Dorleno;

/// <summary>
/// All state is static, so values written for one print job stay visible to every other caller
/// until they are cleared or overwritten.
/// </summary>
public static class PrintDataSet
{
	/// <summary>
	/// A public static string that is neither const nor readonly, so any code can reassign the
	/// printer name it holds, and later readers see the new value.
	/// </summary>
	public static string PDF = "Microsoft Print to PDF";
	
	/// <summary>
	/// Static field initializers run before the static constructor body, so this instance already
	/// exists when BuildDocumentPrintData replaces its ControlData and Fields.
	/// </summary>
	public static PrintData DocumentData = new PrintData();
	/// <summary>
	/// Created empty here for the same reason, then filled by BuildLedgerPrintData inside the
	/// static constructor.
	/// </summary>
	public static PrintData LedgerData = new PrintData();

	/// <summary>
	/// C# runs this once, before the first use of any static member, so the catalogues are filled
	/// even if a caller first reads PDF or calls ClearLedgerData. The Settings text used in
	/// descriptions is read at this moment, so later changes to values such as
	/// Settings.Global.StateType do not reach the labels unless a Build method is called again. If
	/// either builder throws, the runtime raises TypeInitializationException, and the class stays
	/// unusable for the rest of the application domain.
	/// </summary>
	static PrintDataSet()
	{
		BuildDocumentPrintData();
		BuildLedgerPrintData();
	}
	
	/// <summary>
	/// Sets the four value slots of every document field to null but keeps each field's name, type,
	/// page part and description, so the catalogue can be reused without a rebuild. The company
	/// header fields are wiped too, so ReadCommonFields has to run again afterwards if those values
	/// should print. ControlData is not touched.
	/// </summary>
	public static void ClearDocumentData()
	{
		// The loop changes only the field objects and never the list itself, so enumerating while
		// resetting is fine.
		foreach(PrintField field in DocumentData.Fields)
		{
			// All four slots are cleared whatever the field's declared type is, so a value written
			// to the wrong slot is removed as well.
			field.StringValue = null;
			field.IntegerValue = null;
			field.DecimalValue = null;
			field.DateValue = null;
		}
	}

	/// <summary>
	/// Performs the same reset as ClearDocumentData on the ledger catalogue. The two catalogues
	/// hold separate field objects, so clearing one leaves the other's values as they were.
	/// </summary>
	public static void ClearLedgerData()
	{
		foreach(PrintField field in LedgerData.Fields)
		{
			field.StringValue = null;
			field.IntegerValue = null;
			field.DecimalValue = null;
			field.DateValue = null;
		}
	}

	/// <summary>
	/// Appends twelve company fields, all Header and String, to the given PrintData, whose Fields
	/// list must already exist. Both builders call it right after creating a fresh list, so each
	/// catalogue gets its own objects. Calling it twice on the same PrintData would append a second
	/// field for each of the twelve names.
	/// </summary>
	public static void AddCommonFields(PrintData printData)
	{
		// Every common field passes false as the last constructor argument.
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyName", "Company : Name", false));
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyAddress1", "Company : Address Line 1", false));
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyAddress2", "Company : Address Line 2", false));
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyCity", "Company : City Name", false));
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyPin", "Company : Pin Number", false));
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyPhone", "Company : Phone Number", false));
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyEmail", "Company : e-Mail Address", false));
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyWebsite", "Company : Website Address", false));
		// The label is built from Settings.Global.StateType when this runs. For example, a
		// StateType of "Province" gives "Company : Province Name". The field name stays
		// CompanyState whatever the label says.
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyState", "Company : " + Settings.Global.StateType + " Name", false));
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyCountry", "Company : Country Name", false));
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyCurrency", "Company : Currency Name", false));
		// The label suffix comes from Settings.Global.CountryTINName at build time, while the
		// value written later by ReadCommonFields comes from Settings.TIN.
		printData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CompanyTIN", "Company : " + Settings.Global.CountryTINName, false));
	}

	/// <summary>
	/// Copies the current company details from Settings into the StringValue of the twelve fields
	/// that AddCommonFields created, finding each one by name. It depends on those names being
	/// present, so it must run after a build. Because both Clear methods null these values again,
	/// it also has to run after any clear for the header to show company data.
	/// </summary>
	public static void ReadCommonFields(PrintData printData)
	{
		// Only the name, state, country and currency are read from Settings.Global. The address,
		// contact and TIN values are read from members directly on Settings.
		printData.GetPrintField("CompanyName").StringValue = Settings.Global.CompanyName;
		printData.GetPrintField("CompanyAddress1").StringValue = Settings.AddressA;
		printData.GetPrintField("CompanyAddress2").StringValue = Settings.AddressB;
		printData.GetPrintField("CompanyCity").StringValue = Settings.City;
		printData.GetPrintField("CompanyPin").StringValue = Settings.Pin;
		printData.GetPrintField("CompanyPhone").StringValue = Settings.Phone;
		printData.GetPrintField("CompanyEmail").StringValue = Settings.EMail;
		printData.GetPrintField("CompanyWebsite").StringValue = Settings.Website;
		// The label of this field was fixed at build time from StateType, while the value is read
		// now from StateName. The two therefore reflect Settings at different moments.
		printData.GetPrintField("CompanyState").StringValue = Settings.Global.StateName;
		printData.GetPrintField("CompanyCountry").StringValue = Settings.Global.CountryName;
		printData.GetPrintField("CompanyCurrency").StringValue = Settings.Global.CurrencyName;
		// Only StringValue is set on each company field. Their integer, decimal and date slots
		// keep whatever they held before.
		printData.GetPrintField("CompanyTIN").StringValue = Settings.TIN;
	}

	/// <summary>
	/// Rebuilds the document catalogue from scratch. It appends 12 common fields, 180 fixed fields,
	/// four fields per tax type, two more per main tax for each tax type whose Cess is "N", and 16
	/// non-party account fields, then sorts by name. Example: 3 tax types, 2 of them with Cess "N",
	/// and 4 main taxes give 3×4 + 2×4×2 = 28 tax fields, so 208 + 28 = 236 fields in total.
	/// </summary>
	public static void BuildDocumentPrintData()
	{
		// Assigning a new ControlData throws away any control settings made since the last build.
		DocumentData.ControlData = new ControlData();
		// A new list replaces the old one instead of being cleared, so a caller still holding the
		// previous Fields list keeps the old objects and their values and will not see the rebuilt
		// set.
		DocumentData.Fields = new List<PrintField>();

		// The common fields go in first, but the Sort at the end places them among the others by
		// name, so their position here does not last.
		AddCommonFields(DocumentData);

		// The order of the Add calls below has no lasting effect, because the final Sort
		// rearranges everything by name.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "BlankField", "Blank Field", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Integer, "Id", "Document Id", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Property", "Value of a Property", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "PrintCopy", "Print Copy Name", false));
		// PageNumber sits in the Header while NextPageNumber below sits in the Footer, so a
		// template can show both numbers on the same page.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Integer, "PageNumber", "Page Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Integer, "NextPageNumber", "Next Page Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "AccountAmount", "Amount Posted : Select Account Using Code)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Document", "Document Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Location", "Location Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Integer, "Till", "Till Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Date, "Date", "Document Date", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Number", "Document Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "LocalNumber", "Document Number in Local Language", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "FormName", "Form Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Party", "Party Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CustomerCash", "Customer Name", false));
		// CustomerCash, CustomerName and the Header field Name further down are three separate
		// string fields. Each is filled on its own, and clearing resets all three.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CustomerName", "Casual Customer/Customer/Party Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Salesman", "Salesman Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Route", "Route or Area Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "PointsCard", "Points Card Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Consultant", "Consultant Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "JobWork", "Job Work Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "WorkOrder", "Work Order Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Project", "Project Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "BOM", "Bill of Material Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Movement", "Goods Movement Type", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Reason", "Reason for Debit or Credit Note", false));
		// Unlike CompanyTIN, this label has no "Company : " prefix. Templates tell the party value
		// from the company value only by field name.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "TIN", Settings.Global.CountryTINName + " (Party)", false));
		// State and StateCode both take their label prefix from Settings.Global.StateType at build
		// time, the same source used for CompanyState and ShipToState.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "State", Settings.Global.StateType + " Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "StateCode", Settings.Global.StateType + " Code", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Country", "Country Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "Amount", "Invoice/Document Amount", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "AmountInWords", "Invoice/Document Amount in Words", false));
		// This Header field "Name" and the Body field "NAME" below differ only in case. The
		// culture-aware sort still treats them as different strings, so both entries survive next
		// to each other.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Name", "Casual Customer", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Transporter", "Transporter Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "UserName", "User Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Date, "ReferenceDate", "Reference Date", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "ReferenceNumber", "Reference Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Date, "OrderDate", "Order Date", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "OrderNumber", "Order Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "PayMode", "Payment Mode", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Description", "Description or Reference", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Cheque", "Cheque or Transaction Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "BankDetails", "Bank Details", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "Points", "Points Collected", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Address1", "Address Line 1", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Address2", "Address Line 2", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "City", "City Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Pin", "Pin Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Phone", "Phone Number", false));
		// DeliveryDate is a Date field, but DeliveryTime on the next line is a String, so the time
		// is stored as already formatted text.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Date, "DeliveryDate", "Delivery Date", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "DeliveryTime", "Delivery Time", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "ShipToName", "Ship To : Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "ShipToAddress1", "Ship To : Address Line 1", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "ShipToAddress2", "Ship To : Address Line 2", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "ShipToCity", "Ship To : City Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "ShipToState", "Ship To : " + Settings.Global.StateType + " Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "ShipToCountry", "Ship To : Country Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "ShipToPin", "Ship To : Pin Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "ShipToPhone", "Ship To : Phone Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "Vehicle", "Vehicle Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "TransporterDocument", "Transporter Document Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Date, "TransporterDate", "Transporter Document Date", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "PaymentTerm", "Payment Terms", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "Narration", "Full Narration", false));
		// The description is the text of Settings.LicenceA itself, and the same holds for LicenceB
		// below. Whatever that setting holds at build time becomes the label.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "LicenceA", Settings.LicenceA, false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "LicenceB", Settings.LicenceB, false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "CashBankName", "Cash or Bank Account Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Decimal, "CashBankAmount", "Cash or Bank Amount", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "RoundOffAmount", "Round Off Amount", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "Message", "Message", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Integer, "CreditPeriod", "Credit Period", false));
		// MRPNet here and the Body field MRPNET below differ only in case, as do GSTTotal and
		// GSTTOTAL. In each pair one is a Footer total and the other a per-row value.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "MRPNet", "Value in M.R.P. - Net Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "MRPTotal", "Value in M.R.P. Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "TaxableTotal", "Taxable Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NDiscountTotal", "Normal Discount Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "ADiscountTotal", "Special Discount Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "DiscountTotal", "Discount Total", false));
		// The field name stays GSTTotal whatever tax system is set. For example, a TaxSystem of
		// "VAT" gives the label "VAT Total" for this same field.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "GSTTotal", Settings.Global.TaxSystem + " Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "TaxTotal", "Tax Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "AmountTotal", "Amount Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "Received", "Amount Received", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "Balance", "Balance to be Paid", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "BalanceBefore", "Balance before this Transaction", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "BalanceAfter", "Balance after this Transaction", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "IRN", "IRN - Invoice Registration Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "AckNo", "eInvoice - Ack. Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "SignedQRCode", "Signed QRCode", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "EwbNo", "eWay Bill Number", false));
		// This is the first Body field in the list. Body entries carry per-line values, and most
		// of their descriptions end in "(Row)".
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Integer, "SNO", "Serial Number", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "GoodsAmount", "Amount of Goods - Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "GoodsNet", "Net of Goods - Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "ServicesAmount", "Amount of Services - Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "ServicesNet", "Net of Services - Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "IOTotal", "Inventory Inwards or Outwards Amount - Total", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NonTaxableTotal", "Total of Non-Taxable Amount", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "QTotal", "Total of Quantities", false));
		// PrepDate and PrepTime are String fields, unlike the Date-typed Date or ReferenceDate, so
		// callers store preformatted text in StringValue.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "PrepDate", "Date Prepared", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "PrepTime", "Time Prepared", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "SDLocation", "Source or Destination Location Name", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "RCM", "Reverse Charge", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "PAN", "PAN (Permanent Account Number)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "EFT", "Electronic Fund Transfer Id", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "ACCOUNTNAME", "Account Name (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "ACCOUNTCODE", "Account Code (Row)", false));
		// The ledger catalogue also defines DEBIT and CREDIT, but as separate PrintField objects,
		// so values written here never appear in ledger prints.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "DEBIT", "Debit (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "CREDIT", "Credit (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "MEMO", "Narration (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "DebitTotal", "Total of Debits", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "CreditTotal", "Total of Credits", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "NAME", "Goods or Service Name (Row)", false));
		// The field name comes from PrintHelper.LineDescription rather than a literal, so it takes
		// whatever value that member holds when the build runs.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, PrintHelper.LineDescription, "Goods or Service Description (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "CODE", "Goods or Service Code (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "PARTNUMBER", "Part Number (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "NATIVE", "Item Name in Local Language (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "CATEGORY", "Category (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "GS", "Goods or Service (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "HSN", "HSN Code or SAC (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "UNIT", "Unit Name (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "CONVERSION", "Conversion Factor (Row)", false));
		// TAX is typed String even though it holds a percentage, while most numeric row fields
		// around it are Decimal.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "TAX", Settings.Global.TaxSystem + " Percent (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "QUANTITY", "Quantity (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "RATE", "Rate (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "RATEAD", "Rate after Discount (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "RATEIT", Settings.Global.TaxSystem + " Inclusive Rate (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "AMOUNT", "Amount (Row)", false));
		// FREE and SCHEME are the only fields in this catalogue that pass true as the last
		// constructor argument.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "FREE", "Free of Cost Issue (Row)", true));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "BATCH", "Batch Name (Row)", false));
		// MANDATE and EXPDATE are the only Date-typed Body fields in this catalogue.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Date, "MANDATE", "Date of Manufacture (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Date, "EXPDATE", "Date of Expiry (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "NDISCOUNT", "Normal Discount (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "ADISCOUNT", "Special Discount (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "DISCOUNT", "Total Discount (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "NET", "Net Amount (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "MRP", "Maximum Retail Price (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "TAXABLE", "Taxable Amount (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "PACKING", "Quantity in Packing Units (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "ATTRIBUTEA", "First Attribute (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "ATTRIBUTEB", "Second Attribute (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SCHEME", "Free Goods or Service Scheme (Row)", true));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "MRPNET", "Value in M.R.P - Net (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "INMRP", "Value in M.R.P (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "GSTTOTAL", "Total " + Settings.Global.TaxSystem + " (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "TAXTOTAL", "Total Tax (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "BIN", "Bin Number (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "COMPANY", Settings.Global.Manufacturer + " Short (Row)", false));
		// DIVISION is a Decimal quantity, while DIVISIONNAME on the next line carries the matching
		// unit division text.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "DIVISION", "Quantity in Division (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "DIVISIONNAME", "Unit Division Name (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "MRPU", "M.R.P. (Unit) (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "COSTRATEU", "Cost (Unit) (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "OLDCOSTRATEU", "Previous Cost (Unit) (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "SRATEU", "Sale Rate (Unit) (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "SALECOST", "Margin : Sale Rate - Cost (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "SALECOSTP", "Margin % : Sale Rate - Cost (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "MRPCOST", "Margin : M.R.P. - Cost (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "MRPCOSTP", "Margin % : M.R.P. - Cost (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "MRPPCOST", "Margin : M.R.P. - Previous Cost (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "MRPPCOSTP", "Margin % : M.R.P. - Previous Cost (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "IORATE", "Inventory Inwards or Outwards Rate (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "IOAMOUNT", "Inventory Inwards or Outwards Amount (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALNO", "Item Serial Number (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "DOCDETAIL", "Item Serial Number - Document Details (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "PONE", "Item Property - One (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "PTWO", "Item Property - Two (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "PTHREE", "Item Property - Three (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "NETRATE", "Net Rate (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "BRAND", "Brand Name (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "P_COST", "Cost - Purchase (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "P_SALES", "Sale Value - Purchase (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "P_MARGIN", "Margin - Purchase (Row)", false));
		// Ten serial number columns, lettered A to J, each a separate String field. A value that
		// needs more columns has no further slot here.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALA", "Serial Number Column 1 (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALB", "Serial Number Column 2 (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALC", "Serial Number Column 3 (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALD", "Serial Number Column 4 (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALE", "Serial Number Column 5 (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALF", "Serial Number Column 6 (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALG", "Serial Number Column 7 (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALH", "Serial Number Column 8 (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALI", "Serial Number Column 9 (Row)", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "SERIALJ", "Serial Number Column 10 (Row)", false));

		// Iterates Settings.TaxSystem.TaxTypes as it stands at build time. With no tax types the
		// loop adds nothing, and the catalogue holds only the 208 fixed fields.
		foreach(TaxType taxType in Settings.TaxSystem.TaxTypes)
		{
			// The row field is named exactly taxType.ColumnName. For a column name "X", the next
			// three lines add "X_Total", "X_Taxable" and "X_P".
			DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, taxType.ColumnName, Settings.Global.TaxSystem + " Component " + taxType.Name + " (Row)", false));
			// The _Total and _Taxable fields go in the Footer, while the plain column and the _P
			// percent field are Body row values.
			DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, taxType.ColumnName + "_Total", "Total of " + Settings.Global.TaxSystem + " Component " + taxType.Name, false));
			DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, taxType.ColumnName + "_Taxable", "Total of Taxable Amount of " + Settings.Global.TaxSystem + " Component " + taxType.Name, false));
			DocumentData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, taxType.ColumnName + "_P", Settings.Global.TaxSystem + " Component " + taxType.Name + " %", false));

			// The test is an exact, case-sensitive string match, so a Cess of "n" or null takes
			// the other branch and adds no per-rate fields. A null does not throw, because == on
			// strings accepts null.
			if(taxType.Cess == "N")
			{
				// Nested over every main tax, so each tax type whose Cess is "N" gains two fields
				// per main tax. For example, 4 main taxes add 8 fields per such tax type.
				foreach(MainTax mainTax in Settings.TaxSystem.MainTaxes)
				{
					// The name embeds the main tax ID and the label embeds its rate formatted with
					// "F2". For example, column name "X", ID 2 and rate 18 give "X_2_Total",
					// labelled with "X 18.00%". The decimal separator follows the current culture,
					// so some cultures print "18,00".
					DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, taxType.ColumnName + "_" + mainTax.ID.ToString() + "_Total", "Total of " + Settings.Global.TaxSystem + " Component " + taxType.Name + " " + mainTax.Rate.ToString("F2") + "%", false));
					// Uses the same ID-based naming as the line above, with the _Taxable suffix,
					// so each rate has a matching total and taxable pair.
					DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, taxType.ColumnName + "_" + mainTax.ID.ToString() + "_Taxable", "Total of Taxable Amount of " + Settings.Global.TaxSystem + " Component " + taxType.Name + " " + mainTax.Rate.ToString("F2") + "%", false));
				}
			}
		}

		// Eight fixed name and amount pairs numbered 1 to 8. A ninth non-party account would need
		// new Add calls, since nothing here generates them.
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "NonPartyAccountName_1", "Non-Party Account Name - 1", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NonPartyAccountAmount_1", "Non-Party Account Amount - 1", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "NonPartyAccountName_2", "Non-Party Account Name - 2", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NonPartyAccountAmount_2", "Non-Party Account Amount - 2", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "NonPartyAccountName_3", "Non-Party Account Name - 3", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NonPartyAccountAmount_3", "Non-Party Account Amount - 3", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "NonPartyAccountName_4", "Non-Party Account Name - 4", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NonPartyAccountAmount_4", "Non-Party Account Amount - 4", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "NonPartyAccountName_5", "Non-Party Account Name - 5", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NonPartyAccountAmount_5", "Non-Party Account Amount - 5", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "NonPartyAccountName_6", "Non-Party Account Name - 6", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NonPartyAccountAmount_6", "Non-Party Account Amount - 6", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "NonPartyAccountName_7", "Non-Party Account Name - 7", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NonPartyAccountAmount_7", "Non-Party Account Amount - 7", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.String, "NonPartyAccountName_8", "Non-Party Account Name - 8", false));
		DocumentData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Decimal, "NonPartyAccountAmount_8", "Non-Party Account Amount - 8", false));
		
		// Sorts the whole list by name as the last step, so every field from the common set, the
		// fixed list and the tax loop ends up in one ordered sequence. Anything appended after
		// this call is not in order.
		DocumentData.Fields.Sort(ComparePrintFields);
	}

	/// <summary>
	/// Orders fields by Name with String.CompareTo, which compares culture-sensitively rather than
	/// by character code. For example, "BlankField" sorts before "BOM" because 'l' is compared with
	/// 'o' ignoring case at first, whereas an ordinal comparison would put "BOM" first because 'O'
	/// has a lower code than 'l'.
	/// </summary>
	public static int ComparePrintFields(PrintField x, PrintField y)
	{
		// A null Name on x throws NullReferenceException, while a null Name on y makes CompareTo
		// return a positive value. List.Sort is not stable, so fields with equal names would keep
		// no defined relative order.
		return x.Name.CompareTo(y.Name);
	}

	/// <summary>
	/// Each call builds a separate DataTable with no columns or rows, so callers never share a
	/// table instance.
	/// </summary>
	public static DataTable GetDocumentTable()
	{
		return new DataTable();
	}

	/// <summary>
	/// Rebuilds the ledger catalogue. It adds the common fields and five ledger header fields, lets
	/// PrintHelper.AddDocumentFields add its generic fields, relabels some of those for ledger use,
	/// adds nine row fields and sorts the result. As with the document build, earlier values and
	/// ControlData are discarded.
	/// </summary>
	public static void BuildLedgerPrintData()
	{
		LedgerData.ControlData = new ControlData();
		// A fresh list again, so any reference to the previous LedgerData.Fields keeps pointing at
		// the old objects.
		LedgerData.Fields = new List<PrintField>();

		AddCommonFields(LedgerData);

		// BlankField, PageNumber and NextPageNumber are defined here again as separate objects
		// from the document catalogue's fields of the same names.
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.String, "BlankField", "Blank Field", false));
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Integer, "PageNumber", "Page Number", false));
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Footer, PrintFieldType.Integer, "NextPageNumber", "Next Page Number", false));
		// From and To are Header Date fields, so their values go in DateValue rather than
		// StringValue.
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Date, "From", "Ledger : From", false));
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Header, PrintFieldType.Date, "To", "Ledger : To", false));

		// The lookups that follow expect this call to have added fields named STRINGA to STRINGF,
		// DECIMALA and DECIMALB, so the relabelling has to come after it.
		PrintHelper.AddDocumentFields(LedgerData.Fields);

		// Only Description changes. The field keeps its generic name STRINGA, so templates still
		// bind to that name while users see "Account Name".
		LedgerData.GetPrintField("STRINGA").Description = "Account Name";
		LedgerData.GetPrintField("STRINGB").Description = "Address Line 1";
		LedgerData.GetPrintField("STRINGC").Description = "Address Line 2";
		LedgerData.GetPrintField("STRINGD").Description = "City";
		LedgerData.GetPrintField("STRINGE").Description = "PIN";
		// STRINGF is labelled as the full address, separate from the single-part address fields
		// STRINGB to STRINGE.
		LedgerData.GetPrintField("STRINGF").Description = "Full Address";

		// Dr and Cr Totals on Footer
		PrintField printField = LedgerData.GetPrintField("DECIMALA");
		// These edits change the object already in LedgerData.Fields, because GetPrintField hands
		// back that instance and the result is not re-added.
		printField.Description = "Debit Total";
		// Only PagePart is changed. The field type stays whatever AddDocumentFields gave it.
		printField.PagePart = PrintPagePart.Footer;

		printField = LedgerData.GetPrintField("DECIMALB");
		printField.Description = "Credit Total";
		printField.PagePart = PrintPagePart.Footer;

		// -- ledger table specific columns
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Date, "DATE", "Document Date (Row)", false));
		// DTYPE and NUMBER hold the type and number of the document behind each ledger row, both
		// as text.
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "DTYPE", "Document Type (Row)", false));
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "NUMBER", "Document Number (Row)", false));
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "PART", "Particulars (Row)", false));
		// These per-row DEBIT and CREDIT values are separate from DECIMALA and DECIMALB, which
		// were moved to the Footer above to carry the totals.
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "DEBIT", "Debit (Row)", false));
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "CREDIT", "Credit (Row)", false));
		// BALANCE is a Decimal and DRCR is a String, so the running balance and its side are
		// written to different value slots of two fields.
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.Decimal, "BALANCE", "Running Balance (Row)", false));
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "DRCR", "Side of Running Balance (Row)", false));
		// Upper-case CHEQUE here is a ledger row field and unrelated to the document catalogue's
		// "Cheque" header field.
		LedgerData.Fields.Add(new PrintField(PrintPagePart.Body, PrintFieldType.String, "CHEQUE", "Cheque Number (Row)", false));

		// Sorts after all additions, so the fields from AddDocumentFields and the ledger row
		// fields are merged into one name-ordered list by ComparePrintFields.
		LedgerData.Fields.Sort(ComparePrintFields);
	}

	/// <summary>
	/// Like GetDocumentTable, each call builds a separate DataTable with no columns or rows, so
	/// callers never share a table instance.
	/// </summary>
	public static DataTable GetLedgerTable()
	{
		return new DataTable();
	}
}
