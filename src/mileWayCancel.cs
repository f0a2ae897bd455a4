/*
 * Request body for CancelEwayAsync: the caller fills token, GSTIN and bill number, while reason
 * code and remark keep fixed defaults.
 */
using Newtonsoft.Json;

namespace Dorleno;

public class mileWayCancel
{
	public string access_token { get; set; } = "";
	public string userGstin { get; set; } = "";
	public string eway_bill_number { get; set; } = "";
	public string reason_of_cancel { get; set; } = "1";
	public string cancel_remark { get; set; } = "Wrong entry";
	public string data_source { get; set; } = "erp";
}
