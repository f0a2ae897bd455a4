/*
 * Request body for the vehicle-number update, filled from a stored document by FillData and
 * serialized by mileWayBill.EwayVehicleAsync. It takes the current Token, so a token must exist
 * first.
 */
using Newtonsoft.Json;

namespace Dorleno;

public class mileWayVehicle
{
	public string access_token { get; set; } = "";
	public string userGstin { get; set; } = "";
	public long eway_bill_number { get; set; }

	public string vehicle_number { get; set; } = "";
	public string vehicle_type { get; set; } = "";

	public string place_of_consignor { get; set; } = "";
	public string state_of_consignor { get; set; } = "";

	public string reason_code_for_vehicle_updation { get; set; } = "";
	public string reason_for_vehicle_updation { get; set; } = "";

	public string transporter_document_number { get; set; } = "";
	public string transporter_document_date { get; set; } = "";
	public string mode_of_transport { get; set; } = "";

	public string data_source { get; set; } = "erp";

	public void FillData(DocumentData D)
	{
		access_token = mileWayBill.Token;

		userGstin = Settings.Global.eWaySubscriber;
		// long.Parse throws when the document's EwbNo is empty or not a number, so FillData needs
		// a document that already has an e-way bill.
		eway_bill_number = long.Parse(D.EwbNo);

		vehicle_number = D.TransInfoRow["VEHICLE"] as string;
		int VehType = (int)D.TransInfoRow["VEHICLETYPE"];
		if (VehType > 0)
		{
			vehicle_type = VehicleType.GetVehicleTypeName(VehType);
		}

		// Outward documents take the firm's own city and state, inward ones the party's. The state
		// goes out as an upper-case name, whereas milBill sends the state code.
		if (D.Document.Movement == "O")
		{
			place_of_consignor = Settings.City;
			state_of_consignor = Settings.State.Name.ToUpper();
		}
		else
		{
			place_of_consignor = (string)D.TransInfoRow["CITY"];
			state_of_consignor = D.State.Name.ToUpper();
		}

		transporter_document_number = D.TransInfoRow["TRANSDOC"] as string;
		if (D.TransInfoRow["TRANSDATE"] != DBNull.Value)
		{
			transporter_document_date = milBill.GetDate((DateTime)D.TransInfoRow["TRANSDATE"]);
		}

		mode_of_transport = ShipMethod.GetShipMethod((int)D.TransInfoRow["SHIPMETHOD"]);
	}
}
