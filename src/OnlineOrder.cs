/*
 * Holds one online order's header values and a DataTable of its lines, and copies a chosen order
 * into an open document. ImportOrder shows the OnlineOrders dialog and hands a valid exported
 * order to ImportOrderAsync, which adds the lines to the GenBox through GenBoxImport and then sets
 * the party according to UserType. ImportReceiptAsync does the same for a FinBox with the
 * OnlineReceipts dialog, filling date, narration, bank, party and amount.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class OnlineOrder
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string UserType { get; set; }
        public int UserId { get; set; }
        public int Account { get; set; }
        public string Status { get; set; }
        public bool Urgent { get; set; }
        public DateTime Date { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public int Bank { get; set; }
        public decimal Amount { get; set; }
        public string BankName { get; set; }
        public DataTable T { get; set; }
        public bool IsBatch { get; set; }
        public bool IsExport { get; set; }
        /// <summary>
        /// Starts false; the import methods act on an order only when this is true and the dialog's
        /// IsExported is set.
        /// </summary>
        public bool IsValid { get; set; } = false;

        public OnlineOrder(bool isExport)
        {
            IsExport = isExport;
        }

        public static void ImportOrder(Documents.GenBox G)
        {
            try
            {
                Documents.OnlineOrders OLO = new Documents.OnlineOrders();
                OLO.IsExport = true;
                OLO.Owner = G.DashBoard.Owner;
                OLO.ShowDialog();
                if (OLO.IsExported && OLO.Order.IsValid)
                {
                    // ImportOrderAsync catches and shows its own errors, so failures inside it do
                    // not reach the catch below.
                    ImportOrderAsync(G, OLO);
                }
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Error");
            }
        }

        public async static Task<bool> ImportOrderAsync(Documents.GenBox G, Documents.OnlineOrders OLO)
        {
            bool Done = false;
            try
            {
                GenBoxImport I = new GenBoxImport(G, true, false);
                // Each order row supplies goods, batch, quantity and rate; the other AddItem
                // arguments are the same for every line.
                foreach (DataRow dr in OLO.Order.T.Rows)
                {
                    I.AddItem((int)dr["GOODS"], (int)dr["BATCHNO"], (decimal)dr["QUANTITY"], 0.0m, "N", "N", 0.0m, (decimal)dr["RATE"], 0, "");
                }
                Done = await I.ImportAsync(false, OLO.Order.Id, false, true);
                if (Done)
                {
                    // The party is set only after a successful import. "A" uses UserId as the
                    // account, "C" and "P" load a card or a person by UserId, and "S" takes the
                    // account from Account and the salesman from UserId; any other value leaves
                    // the party unchanged.
                    switch (OLO.Order.UserType)
                    {
                        case "A":
                            G.Account.ID = OLO.Order.UserId;
                            G.SelectParty();
                            break;
                        case "C":
                            G.Card.ID = OLO.Order.UserId;
                            G.Card.ReadData();
                            G.CardSelected();
                            break;
                        case "P":
                            G.People.ID = OLO.Order.UserId;
                            G.People.ReadData();
                            G.PeopleSelected();
                            break;
                        case "S":
                            G.Account.ID = OLO.Order.Account;
                            G.SelectParty();
                            G.Salesman.ID = OLO.Order.UserId;
                            G.Salesman.ReadMemoryData(true);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Error");
            }
            return Done;
        }

        /// <summary>
        /// PartySelectedAsync runs once after the bank is set and again after party and amount are
        /// set, and Ohead is assigned last. The method returns true in every case, including a
        /// cancelled dialog or a caught error.
        /// </summary>
        public async static Task<bool> ImportReceiptAsync(Documents.FinBox F)
        {
            try
            {
                Documents.OnlineReceipts OLR = new Documents.OnlineReceipts();
                OLR.IsExport = true;
                OLR.Owner = F.DashBoard.Owner;
                OLR.ShowDialog();
                if (OLR.IsExported && OLR.Order.IsValid)
                {
                    F.DocDate.Date = OLR.Order.Date.GetJustDate();
                    F.Narration.Text = OLR.Order.Message;
                    F.CashAccount.ID = OLR.Order.Bank;
                    F.CashAccount.EntityName = OLR.Order.BankName;
                    await F.PartySelectedAsync();
                    F.PartyAccount.ID = OLR.Order.Account;
                    F.PartyAccount.EntityName = OLR.Order.Name;
                    F.CashAmount.OriginalAmount = OLR.Order.Amount;
                    await F.PartySelectedAsync();
                    F.UpdateDisplay();
                    F.PushFocus();
                    F.Ohead = OLR.Order.Id;
                }
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Error");
            }
            return true;
        }
    }
}
