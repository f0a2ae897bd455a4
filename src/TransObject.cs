/*
 * Snapshots a GenBox form into two single-row DataTables: GetTransTable takes header codes, party
 * and tax flags and totals, and GetTransInfoTable takes reference numbers, dates, addresses,
 * delivery and narration. Each method declares its columns first, then fills one row straight from
 * the form's panels and controls, with TRANS set to 0 in both. Checkbox states become "Y"/"N"
 * strings (INOUT uses "I"/"O"), lookup selectors are stored by ID, and empty dates become DBNull.
 * Neither method writes back to the GenBox, and both read every panel directly, so the form must
 * be fully built before either is called.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls.Primitives;
using Dorleno.Documents;

namespace Dorleno
{
    public static class TransObject
    {
        /// <summary>
        /// Renaming a column here means renaming its assignment below, because indexing a DataRow
        /// by an unknown column name throws; a value that can't be converted to the column's type
        /// also throws on assignment.
        /// </summary>
        public static DataTable GetTransTable(GenBox G)
        {
            var T = new DataTable();
            var C = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("DOCNAME", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("BILL", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("CREDITPERIOD", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("PRIORPERIOD", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("PRINTFORM", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("TOPRINT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("LOCKED", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("MIXED", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("SUPPLYTYPE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("RELATION", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("PEOPLE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("SALESMAN", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("ROUTE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("CARDHOLDER", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("CONSULTANT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("JOBWORK", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("WORKORDER", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("PROJECT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("BOM", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("MOVEMENTTYPE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("NOTEREASON", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("INVOICETYPE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("PRICECATEGORY", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("EXCHANGE", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("TAXADJUSTMENT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("TAXRULE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("TAXABLE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("AMOUNTPOST", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("TAXPOST", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("TAXFREE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("REVISED", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("MISSING", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("REFUND", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("INOUT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("MAINTAX", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("ALTTAX", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("REGISTERED", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("COMPOSIT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("TOURIST", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ZERORATE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("EXEMPT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("RCM", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("DAILYLIMIT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ITC", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("TIN", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("STATE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("COUNTRY", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("RECEIVED", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("BILLTO", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("SHIPTO", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("SALETYPE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("RDOCUMENT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("RID", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("SEQNO", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("DESCRIPTION", typeof(string));
            T.Columns.Add(C);
            // NewRow only shapes the row to this schema; the row joins the table at Rows.Add,
            // after every column has been set.
            var R = T.NewRow();
            R["TRANS"] = 0;
            // DOCNAME and PRINTFORM store the selected print panel entries by their ID, which is
            // why both columns are int.
            R["DOCNAME"] = G.PrintPanel.DocName.ID;
            // BILL, CREDITPERIOD and PRIORPERIOD come from G.EntityObjects.Account, while ACCOUNT
            // below is read from G.Account, a separate property.
            R["BILL"] = G.EntityObjects.Account.BillAllocated ? "Y" : "N";
            R["CREDITPERIOD"] = G.EntityObjects.Account.CreditPeriod;
            R["PRIORPERIOD"] = G.EntityObjects.Account.PriorPeriod;
            R["PRINTFORM"] = G.PrintPanel.PrintForm.ID;
            // IsChecked is nullable here, and GetValueOrDefault turns a null state into false, so
            // such a box is saved as "N"; every Y/N flag below uses the same mapping.
            R["TOPRINT"] = G.PrintPanel.ToPrint.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["LOCKED"] = G.SubDocument.Locked ? "Y" : "N";
            R["MIXED"] = G.IsMixed ? "Y" : "N";
            // SelectedItem is cast to SupplyType, so a supply type must be selected: null gives a
            // NullReferenceException and any other item type an InvalidCastException.
            R["SUPPLYTYPE"] = ((SupplyType)G.SupplyTypes.SelectedItem).ID;
            R["RELATION"] = G.AddressPanel.Relation.ID;
            R["ACCOUNT"] = G.Account.ID;
            R["PEOPLE"] = G.People.ID;
            R["SALESMAN"] = G.Salesman.ID;
            R["ROUTE"] = G.Route.ID;
            R["CARDHOLDER"] = G.Card.ID;
            R["CONSULTANT"] = G.Consultant.ID;
            // JobWork, WorkOrder, Project and BOM are stored only while their selector is Visible;
            // Hidden or Collapsed gives 0, so a value left in a hidden selector is dropped. For
            // example, a collapsed Project selector holding ID 12 writes 0.
            R["JOBWORK"] = G.GeneralPanel.JobWork.Visibility == Visibility.Visible ? G.GeneralPanel.JobWork.ID : 0;
            R["WORKORDER"] = G.GeneralPanel.WorkOrder.Visibility == Visibility.Visible ? G.GeneralPanel.WorkOrder.ID : 0;
            R["PROJECT"] = G.GeneralPanel.Project.Visibility == Visibility.Visible ? G.GeneralPanel.Project.ID : 0;
            R["BOM"] = G.GeneralPanel.BOM.Visibility == Visibility.Visible ? G.GeneralPanel.BOM.ID : 0;
            // These four are stored whatever their visibility, unlike the four above.
            R["MOVEMENTTYPE"] = G.GeneralPanel.MovementType.ID;
            R["NOTEREASON"] = G.GeneralPanel.NoteReason.ID;
            R["INVOICETYPE"] = G.GeneralPanel.InvoiceType.ID;
            R["PRICECATEGORY"] = G.GeneralPanel.PriceCategory.ID;
            // EXCHANGE stores the Exchange control's Amount as a decimal, with no rounding here.
            R["EXCHANGE"] = G.GeneralPanel.Exchange.Amount;
            R["TAXADJUSTMENT"] = G.TaxPanel.TaxAdjustment.ID;
            R["TAXRULE"] = G.TaxPanel.TaxRule.ID;
            R["TAXABLE"] = G.TaxPanel.Taxable.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["AMOUNTPOST"] = G.TaxPanel.AmountPost.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["TAXPOST"] = G.TaxPanel.TaxPost.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["TAXFREE"] = G.TaxPanel.TaxFree.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["REVISED"] = G.TaxPanel.Revised.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["MISSING"] = G.TaxPanel.Missing.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["REFUND"] = G.TaxPanel.Refund.IsChecked.GetValueOrDefault() ? "Y" : "N";
            // INOUT is "I" when Inwards is checked and "O" otherwise, including a null state,
            // rather than Y/N.
            R["INOUT"] = G.TaxPanel.Inwards.IsChecked.GetValueOrDefault() ? "I" : "O";
            R["MAINTAX"] = G.TaxPanel.MainTax.ID;
            R["ALTTAX"] = G.TaxPanel.AltTax.IsChecked.GetValueOrDefault() ? "Y" : "N";
            // REGISTERED, COMPOSIT and RCM read checkboxes on G itself rather than on TaxPanel.
            R["REGISTERED"] = G.Registered.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["COMPOSIT"] = G.Composition.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["TOURIST"] = G.TaxPanel.Tourist.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["ZERORATE"] = G.TaxPanel.ZeroRate.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["EXEMPT"] = G.TaxPanel.Exempt.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["RCM"] = G.RCM.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["DAILYLIMIT"] = G.TaxPanel.DailyLimit.IsChecked.GetValueOrDefault() ? "Y" : "N";
            R["ITC"] = G.TaxPanel.ITC.IsChecked.GetValueOrDefault() ? "Y" : "N";
            // TIN is stored exactly as typed; unlike PAN in the info table, it is not trimmed.
            R["TIN"] = G.GSTIN.Text;
            R["STATE"] = G.State.ID;
            // COUNTRY comes from G.EntityObjects, while STATE comes from G.State.
            R["COUNTRY"] = G.EntityObjects.Country.ID;
            // AMOUNT takes the form's Net value and RECEIVED the Received control's amount; both
            // go into decimal columns.
            R["AMOUNT"] = G.Net;
            R["RECEIVED"] = G.Received.Amount;
            R["BILLTO"] = G.BillTo;
            R["SHIPTO"] = G.ShipTo;
            R["SALETYPE"] = G.SalesType.ID;
            // RDOCUMENT, RID and SEQNO are copied from the form's own properties, not from
            // controls.
            R["RDOCUMENT"] = G.RDocument;
            R["RID"] = G.RId;
            R["SEQNO"] = G.SeqNo;
            // NAME and DESCRIPTION take the customer name and description text as typed.
            R["NAME"] = G.CustomerName.Text;
            R["DESCRIPTION"] = G.NarrationPanel.Description.Text;
            // The returned table always has exactly one row.
            T.Rows.Add(R);
            return T;
        }

        /// <summary>
        /// Builds the detail table, with TRANS set to 0 as in GetTransTable. Date columns are typed
        /// DateTime and take DBNull for empty pickers, and text columns take control text
        /// untrimmed, except PAN.
        /// </summary>
        public static DataTable GetTransInfoTable(GenBox G)
        {
            var T = new DataTable();
            var C = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("REFDATE", typeof(DateTime));
            T.Columns.Add(C);
            C = new DataColumn("REFNUMBER", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ORDDATE", typeof(DateTime));
            T.Columns.Add(C);
            C = new DataColumn("ORDNUMBER", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ORIDATE", typeof(DateTime));
            T.Columns.Add(C);
            C = new DataColumn("ORINUMBER", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("OINVDATE", typeof(DateTime));
            T.Columns.Add(C);
            C = new DataColumn("OINVNUMBER", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("EXPECTED", typeof(DateTime));
            T.Columns.Add(C);
            C = new DataColumn("COMMISSION", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("CHEQUE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("BANK", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("CSESSION", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("POINTS", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("REDEEMED", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("ECOM", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PORT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("BILLDATE", typeof(DateTime));
            T.Columns.Add(C);
            C = new DataColumn("BILLNUMBER", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("IMPORTPERMIT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("MANUALDISCOUNT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("DISCOUNT", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("ADDRESSA", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ADDRESSB", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("CITY", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("STATENAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PIN", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PHONE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("LICENCEA", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("LICENCEB", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PAN", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("DESPATCH", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("DELIVERY", typeof(DateTime));
            T.Columns.Add(C);
            C = new DataColumn("SHIPNAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("SHIPTIN", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("SHIPADDRESSA", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("SHIPADDRESSB", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("SHIPCITY", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("SHIPSTATE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("SHIPSTATENAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("SHIPCOUNTRY", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("SHIPPIN", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("SHIPPHONE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("SHIPMETHOD", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("TRANSPORTER", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("DISTANCE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("WEIGHT", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("VEHICLE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("TRANSDOC", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("TRANSDATE", typeof(DateTime));
            T.Columns.Add(C);
            C = new DataColumn("EWAY", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("EWAYINOUT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("VEHICLETYPE", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("EWAYCANCELREASON", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("PAYMENTTERM", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("NARRATION", typeof(string));
            T.Columns.Add(C);
            var R = T.NewRow();
            R["TRANS"] = 0;
            // Date is nullable. Both branches are cast to object because a conditional needs one
            // result type and DateTime and DBNull share none, so an empty picker is stored as
            // DBNull rather than as a default date. Every date column below follows this pattern
            // except DELIVERY.
            R["REFDATE"] = G.RefDate.Date.HasValue ? (object)G.RefDate.Date.Value : (object)System.DBNull.Value;
            R["REFNUMBER"] = G.RefNo.Text;
            R["ORDDATE"] = G.OrdDate.Date.HasValue ? (object)G.OrdDate.Date.Value : (object)System.DBNull.Value;
            R["ORDNUMBER"] = G.OrdNo.Text;
            R["ORIDATE"] = G.TaxPanel.OriDate.Date.HasValue
                ? (object)G.TaxPanel.OriDate.Date.Value
                : (object)System.DBNull.Value;
            R["ORINUMBER"] = G.TaxPanel.OriNumber.Text;
            R["OINVDATE"] = G.GeneralPanel.OInvDate.Date.HasValue
                ? (object)G.GeneralPanel.OInvDate.Date.Value
                : (object)System.DBNull.Value;
            R["OINVNUMBER"] = G.GeneralPanel.OInvNumber.Text;
            R["EXPECTED"] = G.GeneralPanel.Expected.Date.HasValue
                ? (object)G.GeneralPanel.Expected.Date.Value
                : (object)System.DBNull.Value;
            R["COMMISSION"] = G.GeneralPanel.Commission.Amount;
            R["CHEQUE"] = G.GeneralPanel.Cheque.Text;
            R["BANK"] = G.GeneralPanel.Bank.Text;
            // CSESSION is the global Settings.Session; apart from the constant TRANS, it is the
            // only value in either table not read from the GenBox.
            R["CSESSION"] = Settings.Session;
            // POINTS and REDEEMED are kept only when a card is chosen (Card.ID > 0); otherwise
            // both are 0, so Points of 50 with Card.ID 0 is stored as 0.
            R["POINTS"] = G.Card.ID > 0 ? G.GeneralPanel.Points.Amount : 0.0m;
            R["REDEEMED"] = G.Card.ID > 0 ? G.Redeemed : 0.0m;
            R["ECOM"] = G.TaxPanel.Ecom.Text;
            R["PORT"] = G.TaxPanel.Port.Text;
            R["BILLDATE"] = G.TaxPanel.BillDate.Date.HasValue ? (object)G.TaxPanel.BillDate.Date.Value : (object)System.DBNull.Value;
            R["BILLNUMBER"] = G.TaxPanel.BillNumber.Text;
            R["IMPORTPERMIT"] = G.TaxPanel.ImportPermit.Text;
            // MANUALDISCOUNT and DISCOUNT come from form properties, not controls.
            R["MANUALDISCOUNT"] = G.ManualDiscount;
            R["DISCOUNT"] = G.Discount;
            R["ADDRESSA"] = G.AddressPanel.AddressA.Text;
            R["ADDRESSB"] = G.AddressPanel.AddressB.Text;
            R["CITY"] = G.AddressPanel.City.Text;
            R["STATENAME"] = G.AddressPanel.StateName.Text;
            R["PIN"] = G.AddressPanel.Pin.Text;
            R["PHONE"] = G.AddressPanel.Phone.Text;
            R["LICENCEA"] = G.AddressPanel.LicenceA.Text;
            R["LICENCEB"] = G.AddressPanel.LicenceB.Text;
            // PAN is the only text value trimmed, so " X1 " is stored as "X1".
            R["PAN"] = G.AddressPanel.PAN.Text.Trim();
            // SelectedValue is cast to DespatchAddress, so a despatch address must be selected, or
            // reading ID throws.
            R["DESPATCH"] = ((DespatchAddress)G.DeliveryPanel.Despatch.SelectedValue).ID;
            // DELIVERY joins the picker's date with the hour and minute typed in DeliveryTime,
            // with seconds set to 0: a date with Hour "14" and Minute "30" becomes that day at
            // 14:30:00. int.Parse throws on empty or non-numeric text, and the DateTime
            // constructor throws if the hour is outside 0–23 or the minute is outside 0–59.
            if (G.DeliveryPanel.Delivery.Date.HasValue)
            {
                // Rebuilding from Year, Month and Day discards any time of day the picker's value
                // already had.
                var V = G.DeliveryPanel.Delivery.Date.Value;
                V = new DateTime(V.Year, V.Month, V.Day, int.Parse(G.DeliveryPanel.DeliveryTime.Hour.Text),
                    int.Parse(G.DeliveryPanel.DeliveryTime.Minute.Text), 0);
                R["DELIVERY"] = V;
            }
            else
            {
                // Without a delivery date, the time boxes are not read at all.
                R["DELIVERY"] = System.DBNull.Value;
            }

            R["SHIPNAME"] = G.DeliveryPanel.ShipName.Text;
            R["SHIPTIN"] = G.DeliveryPanel.ShipTin.Text;
            R["SHIPADDRESSA"] = G.DeliveryPanel.ShipAddressA.Text;
            R["SHIPADDRESSB"] = G.DeliveryPanel.ShipAddressB.Text;
            R["SHIPCITY"] = G.DeliveryPanel.ShipCity.Text;
            // SHIPSTATE and SHIPCOUNTRY are stored by ID, next to SHIPSTATENAME as free text.
            R["SHIPSTATE"] = G.DeliveryPanel.ShipState.ID;
            R["SHIPSTATENAME"] = G.DeliveryPanel.ShipStateName.Text;
            R["SHIPCOUNTRY"] = G.DeliveryPanel.ShipCountry.ID;
            R["SHIPPIN"] = G.DeliveryPanel.ShipPin.Text;
            R["SHIPPHONE"] = G.DeliveryPanel.ShipPhone.Text;
            R["SHIPMETHOD"] = G.DeliveryPanel.ShipMethod.ID;
            R["TRANSPORTER"] = G.DeliveryPanel.Transporter.ID;
            // Casting the decimal amount to int drops the fraction toward zero, so 12.9 becomes 12
            // and -3.7 becomes -3; a value outside the int range throws OverflowException.
            R["DISTANCE"] = (int)G.DeliveryPanel.Distance.Amount;
            R["WEIGHT"] = G.DeliveryPanel.Weight.Amount;
            // VEHICLE, TRANSDOC and EWAY are copied as typed text; TRANSDATE follows the nullable
            // date pattern.
            R["VEHICLE"] = G.DeliveryPanel.Vehicle.Text;
            R["TRANSDOC"] = G.DeliveryPanel.TransDoc.Text;
            R["TRANSDATE"] = G.DeliveryPanel.TransDate.Date.HasValue ? (object)G.DeliveryPanel.TransDate.Date.Value : (object)System.DBNull.Value;
            R["EWAY"] = G.DeliveryPanel.EWAY.Text;
            // EWAYINOUT, VEHICLETYPE and EWAYCANCELREASON are selector IDs, stored like the other
            // lookups.
            R["EWAYINOUT"] = G.DeliveryPanel.InOut.ID;
            R["VEHICLETYPE"] = G.DeliveryPanel.VehicleType.ID;
            R["EWAYCANCELREASON"] = G.DeliveryPanel.EwayCancel.ID;
            // PAYMENTTERM and NARRATION come from the narration panel, as DESCRIPTION does in the
            // header table.
            R["PAYMENTTERM"] = G.NarrationPanel.PaymentTerm.Text;
            R["NARRATION"] = G.NarrationPanel.Narration.Text;
            // As in GetTransTable, the result has exactly one row.
            T.Rows.Add(R);
            return T;
        }
    }
}
