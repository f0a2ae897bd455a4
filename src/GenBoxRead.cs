/*
 * Loads a saved document into a GenBox editor, checks the editor's state before saving, and writes
 * the document back. ReadDocument opens one serializable transaction on G.Connection and runs the
 * per-table readers in a fixed order. Each reader fills fields and lists on G and throws a
 * DorlenoException built by GetErrorMsg when an expected row is missing or does not match.
 * ReadInvTrans builds G.MainList, so the charge, GST, item and note readers, which attach their
 * rows to MainList lines by InvTrans, must run after it. GenBoxValidate asks the user to confirm
 * warnings and sets G.Negative, G.Stamp and G.SerialStamp. GenBoxWrite sends those values and the
 * rest of the document as table-valued parameters to one stored procedure on a separate
 * connection.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Documents;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Dorleno
{
    /// <summary>
    /// GenBox read and write procedures.
    /// </summary>
    public static class GenBoxRead
    {
        /// <summary>
        /// Standard message when deleted / altered transactions are encountered in GenBox.
        /// </summary>
        /// <param name="Stage">Document Read Stage.</param>
        /// <returns>Error Message.</returns>
        public static string GetErrorMsg(string Stage)
        {
            // The stage name sits on its own line between brackets, so GetErrorMsg("Batch") puts
            // "[ Batch ]" on the second line of the message. The readers pass this text to
            // DorlenoException when a row they need is absent or cannot be matched to a line.
            return "Could not read data !\n[ " + Stage + " ]\nOriginal Document might have been altered or deleted.\n\nClose Document and Refresh grid.";
        }

        /// <summary>
        /// Read Document Entries.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadDocument(GenBox G, int Trans)
        {
            // R gates each later stage, so a stage runs only if every earlier stage returned true.
            // Most readers either return true or throw, so a failure usually reaches the catch
            // below rather than leaving R false.
            bool R = false;
            SqlTransaction ReadTransaction = null;
            try
            {
                // Serializable isolation holds range locks until Commit or Rollback, so all the
                // separate queries below see one consistent snapshot of the document. Every
                // command in the readers sets Command.Transaction to this object, because
                // SqlClient rejects a command on a connection that has a pending local transaction
                // unless the command is enlisted in it.
                ReadTransaction = G.Connection.BeginTransaction(IsolationLevel.Serializable);

                // ReadTrans must run first. It sets G.Location, which ReadInvTrans uses in its
                // queries, and it sets the account's BillAllocated flag, which decides below
                // whether bills are read.
                R = await ReadTrans(G, Trans, ReadTransaction);

                if (R)
                    R = await ReadTransInfo(G, Trans, ReadTransaction);

                if (R)
                    R = await ReadTaxTrans(G, Trans, ReadTransaction);

                // ReadInvTrans rebuilds G.MainList. The four readers after it look up lines in
                // that list by InvTrans and throw if no line matches, so they must not run before
                // it.
                if (R)
                    R = await ReadInvTrans(G, Trans, ReadTransaction);

                if (R)
                    R = await ReadChargeTrans(G, Trans, ReadTransaction);

                if (R)
                    R = await ReadGSTTrans(G, Trans, ReadTransaction);

                if (R)
                    R = await ReadItemTrans(G, Trans, ReadTransaction);

                if (R)
                    R = await ReadNoteTrans(G, Trans, ReadTransaction);

                if (R)
                    R = await ReadFinTrans(G, Trans, ReadTransaction);

                // BillAllocated comes from the BILL column, or is forced to true by ReadTrans for
                // derived billwise documents. Documents without payment tracking therefore skip
                // the bill query entirely.
                if (R && G.EntityObjects.Account.BillAllocated)
                {
                    R = await ReadBills(G, Trans, ReadTransaction);
                }

                // The advance details are read by the tax panel's own method, which gets the same
                // connection and transaction so that it sees the same snapshot.
                if (R)
                    R = await G.TaxPanel.AdvanceGST.ReadAdvance(G.Connection, Trans, ReadTransaction);

                // Commit runs whenever no exception occurred, even if a stage returned false. The
                // variable is then cleared so that the finally block does not try to roll back a
                // finished transaction.
                ReadTransaction.Commit();
                ReadTransaction = null;
            }
            catch (Exception E)
            {
                // Every exception is shown to the user here, including DorlenoException texts from
                // GetErrorMsg, and the method reports false. The error is not rethrown to the
                // caller.
                R = false;
                _ = ExceptionMessage.ShowError(E, "Reading Data");
            }
            finally
            {
                // A non-null transaction at this point means an exception skipped Commit. Rolling
                // back releases the serializable locks. A failure during rollback is shown but not
                // rethrown, so the method still returns false.
                if (ReadTransaction is not null)
                {
                    try
                    {
                        ReadTransaction.Rollback();
                    }
                    catch (Exception E)
                    {
                        _ = ExceptionMessage.ShowError(E, "Reading Data");
                    }
                }
            }
            return R;
        }

        /// <summary>
        /// Read Transaction.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadTrans(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            bool R = false;
            // Reads the header row from TRANS by its primary ID. Exactly one row is expected; zero
            // rows means the document was deleted after the grid was loaded.
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.TRANS WHERE ID = " + Trans + ";", G.Connection);
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            // Any row count other than one goes to the else branch and throws the "Transaction"
            // stage message.
            if (T.Rows.Count == 1)
            {
                // The header columns below are cast directly, with no DBNull checks. The code
                // relies on them being non-null, unlike the dates handled in ReadTransInfo.
                G.Till = (int)T.Rows[0]["TILL"];
                G.Employee = (int)T.Rows[0]["EMPLOYEE"];
                // The stored TYPE column is converted to a document class and must equal the class
                // the caller expected. If the stored class has changed, for example after
                // conversion to another class, the read stops here.
                G.ParentDocumentClass = Document.GetDocumentClass((string)T.Rows[0]["TYPE"]);
                if (G.ParentDocumentClass != G.ExpectedParentDocumentClass)
                    throw new DorlenoException("Original (Parent) document is not available now !");
                G.ParentDocument = Dorleno.Document.GetDocument((int)T.Rows[0]["DOCUMENT"]);
                G.ParentSubDocument = Dorleno.SubDocument.GetSubDocument((int)T.Rows[0]["SUBDOCUMENT"]);
                // The subdocument is copied from the stored record unless this is a derive. It is
                // also copied when deriving from a Draft, Template or Pending record. In any other
                // derive, the subdocument already chosen for the new document is kept.
                if (G.Mode != DocumentEditMode.Derive ||
                    (G.ParentDocumentClass == DocumentClass.Draft || G.ParentDocumentClass == DocumentClass.Template || G.ParentDocumentClass == DocumentClass.Pending))
                {
                    G.SubDocument = G.ParentSubDocument;
                }
                // Also applicable to derived document
                G.EntityObjects.Account.ReadAccount((int)T.Rows[0]["ACCOUNT"], G.Connection, (int)T.Rows[0]["BILLTO"], (int)T.Rows[0]["SHIPTO"], false, ReadTransaction);
                G.Location = (int)T.Rows[0]["LOCATION"];
                G.DocDate.Date = (System.DateTime)T.Rows[0]["DATE"];
                // OldDate keeps the stored date only when editing, so the original date is still
                // available after the user changes DocDate.
                if (G.Mode == DocumentEditMode.Edit)
                {
                    G.OldDate = G.DocDate.Date;
                }
                // A derived document does not take the source's number. ReadTrans copies the
                // source's date and number into RefDate and RefNo instead, further below.
                if (G.Mode != DocumentEditMode.Derive)
                {
                    G.DocNo.Text = (string)T.Rows[0]["NUMBER"];
                }
                G.PrintPanel.DocName.ID = (int)T.Rows[0]["DOCNAME"];
                // These flags are stored as "Y"/"N" strings. Any value other than "Y", including
                // lowercase, reads as false.
                G.EntityObjects.Account.BillAllocated = ((string)T.Rows[0]["BILL"] == "Y") ? true : false;
                G.EntityObjects.Account.CreditPeriod = (int)T.Rows[0]["CREDITPERIOD"];
                if (G.Mode == DocumentEditMode.Edit)
                {
                    // PriorPeriod is only restored when editing an existing document. New and
                    // derived documents keep whatever the account read set.
                    G.EntityObjects.Account.PriorPeriod = (decimal)T.Rows[0]["PRIORPERIOD"];
                }
                G.PrintPanel.PrintForm.ID = (int)T.Rows[0]["PRINTFORM"];
                G.PrintPanel.ToPrint.IsChecked = ((string)T.Rows[0]["TOPRINT"] == "Y") ? true : false;
                // The flag is inverted: MIXED "Y" clears IDOnly, and any other value checks it.
                G.IDOnly.IsChecked = ((string)T.Rows[0]["MIXED"] == "Y") ? false : true;
                G.SetSupplyType((int)T.Rows[0]["SUPPLYTYPE"]);
                G.AddressPanel.Relation.ID = (int)T.Rows[0]["RELATION"];
                G.People.ID = (int)T.Rows[0]["PEOPLE"];
                G.Salesman.ID = (int)T.Rows[0]["SALESMAN"];
                G.Route.ID = (int)T.Rows[0]["ROUTE"];
                G.Card.ID = (int)T.Rows[0]["CARDHOLDER"];
                G.Consultant.ID = (int)T.Rows[0]["CONSULTANT"];
                G.GeneralPanel.JobWork.ID = (int)T.Rows[0]["JOBWORK"];
                G.GeneralPanel.WorkOrder.ID = (int)T.Rows[0]["WORKORDER"];
                G.GeneralPanel.Project.ID = (int)T.Rows[0]["PROJECT"];
                G.GeneralPanel.BOM.ID = (int)T.Rows[0]["BOM"];
                G.GeneralPanel.MovementType.ID = (int)T.Rows[0]["MOVEMENTTYPE"];
                G.GeneralPanel.NoteReason.ID = (int)T.Rows[0]["NOTEREASON"];
                G.GeneralPanel.InvoiceType.ID = (int)T.Rows[0]["INVOICETYPE"];
                G.GeneralPanel.PriceCategory.ID = (int)T.Rows[0]["PRICECATEGORY"];
                G.GeneralPanel.Exchange.OriginalAmount = (decimal)T.Rows[0]["EXCHANGE"];
                G.TaxPanel.TaxAdjustment.ID = (int)T.Rows[0]["TAXADJUSTMENT"];
                G.TaxPanel.TaxRule.ID = (int)T.Rows[0]["TAXRULE"];
                G.TaxPanel.Taxable.IsChecked = ((string)T.Rows[0]["TAXABLE"] == "Y") ? true : false;
                G.TaxPanel.AmountPost.IsChecked = ((string)T.Rows[0]["AMOUNTPOST"] == "Y") ? true : false;
                G.TaxPanel.TaxPost.IsChecked = ((string)T.Rows[0]["TAXPOST"] == "Y") ? true : false;
                G.TaxPanel.TaxFree.IsChecked = ((string)T.Rows[0]["TAXFREE"] == "Y") ? true : false;
                G.TaxPanel.Revised.IsChecked = ((string)T.Rows[0]["REVISED"] == "Y") ? true : false;
                G.TaxPanel.Missing.IsChecked = ((string)T.Rows[0]["MISSING"] == "Y") ? true : false;
                G.TaxPanel.Refund.IsChecked = ((string)T.Rows[0]["REFUND"] == "Y") ? true : false;
                // "I" checks Inwards and any other value checks Outwards. The opposite box is not
                // cleared here.
                if ((string)T.Rows[0]["INOUT"] == "I")
                {
                    G.TaxPanel.Inwards.IsChecked = true;
                }
                else
                {
                    G.TaxPanel.Outwards.IsChecked = true;
                }
                G.TaxPanel.MainTax.ID = (int)T.Rows[0]["MAINTAX"];
                G.TaxPanel.AltTax.IsChecked = ((string)T.Rows[0]["ALTTAX"] == "Y") ? true : false;
                G.Registered.IsChecked = ((string)T.Rows[0]["REGISTERED"] == "Y") ? true : false;
                G.Composition.IsChecked = ((string)T.Rows[0]["COMPOSIT"] == "Y") ? true : false;
                G.TaxPanel.Tourist.IsChecked = ((string)T.Rows[0]["TOURIST"] == "Y") ? true : false;
                G.TaxPanel.ZeroRate.IsChecked = ((string)T.Rows[0]["ZERORATE"] == "Y") ? true : false;
                G.TaxPanel.Exempt.IsChecked = ((string)T.Rows[0]["EXEMPT"] == "Y") ? true : false;
                G.RCM.IsChecked = ((string)T.Rows[0]["RCM"] == "Y") ? true : false;
                G.TaxPanel.DailyLimit.IsChecked = ((string)T.Rows[0]["DAILYLIMIT"] == "Y") ? true : false;
                G.TaxPanel.ITC.IsChecked = ((string)T.Rows[0]["ITC"] == "Y") ? true : false;
                G.GSTIN.Text = (string)T.Rows[0]["TIN"];
                G.State.ID = (int)T.Rows[0]["STATE"];
                G.SalesType.ID = (int)T.Rows[0]["SALETYPE"];
                // RDocument, RId and SeqNo are kept on G as plain values; nothing in this file
                // shows them or uses them again.
                G.RDocument = (int)T.Rows[0]["RDOCUMENT"];
                G.RId = (int)T.Rows[0]["RID"];
                G.SeqNo = (int)T.Rows[0]["SEQNO"];
                G.Received.OriginalAmount = (decimal)T.Rows[0]["RECEIVED"];
                G.CustomerName.Text = (string)T.Rows[0]["NAME"];
                G.NarrationPanel.Description.Text = (string)T.Rows[0]["DESCRIPTION"];
                // These lookups must follow the ID assignments above, because each one loads its
                // details from the ID that was just set. Some use ReadMemoryData with RaiseEvent
                // and others use ReadData.
                G.PrintPanel.DocName.ReadMemoryData(RaiseEvent: true);
                G.PrintPanel.PrintForm.ReadMemoryData(RaiseEvent: true);
                G.AddressPanel.Relation.ReadMemoryData(RaiseEvent: true);
                G.People.ReadData();
                G.Salesman.ReadMemoryData(RaiseEvent: true);
                G.Route.ReadMemoryData(RaiseEvent: true);
                G.Card.ReadData();
                G.Consultant.ReadData();
                G.GeneralPanel.JobWork.ReadData();
                G.GeneralPanel.WorkOrder.ReadData();
                G.GeneralPanel.Project.ReadData();
                G.GeneralPanel.BOM.ReadData();
                G.GeneralPanel.MovementType.ReadMemoryData(RaiseEvent: true);
                G.GeneralPanel.NoteReason.ReadData();
                G.GeneralPanel.InvoiceType.ReadData();
                G.GeneralPanel.PriceCategory.ReadMemoryData(RaiseEvent: true);
                G.TaxPanel.TaxAdjustment.ReadData();
                G.TaxPanel.TaxRule.ReadData();
                G.TaxPanel.MainTax.ReadMemoryData(RaiseEvent: true);
                G.State.ReadMemoryData(RaiseEvent: true);
                G.SalesType.ReadData();
                // The inter-location transfer values are kept on G so that GenBoxWrite can send
                // them back unchanged as @TLOC, @DLOC, @OPER and @SDID.
                G.InterLocTransfer.Tloc = ((string)T.Rows[0]["TLOC"] == "Y") ? true : false;
                G.InterLocTransfer.Dloc = (int)T.Rows[0]["DLOC"];
                G.InterLocTransfer.Oper = (int)T.Rows[0]["OPER"];
                G.InterLocTransfer.Sdid = (int)T.Rows[0]["SDID"];
                // When deriving, the source's own date and number become the reference date and
                // number of the new document.
                if (G.Mode == DocumentEditMode.Derive)
                {
                    G.RefDate.Date = (System.DateTime)T.Rows[0]["DATE"];
                    G.RefNo.Text = (string)T.Rows[0]["NUMBER"];
                }
                // For a derived Regular document whose type has Balance "Y" and a billwise
                // account, bill allocation is forced on even if the source had BILL "N".
                // ReadDocument then loads bills for it.
                if (G.EntityObjects.Account.Billwise &&
                    G.DocumentClass == DocumentClass.Regular &&
                    G.Document.Balance == "Y" &&
                    G.Mode == DocumentEditMode.Derive)
                    G.EntityObjects.Account.BillAllocated = true;
                R = true;
            }
            else
            {
                throw new DorlenoException(GetErrorMsg("Transaction"));
            }
            return R;
        }

        /// <summary>
        /// Read Transaction Info.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadTransInfo(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            bool R = false;
            // TRANSINFO holds the extended header, one row per transaction. A missing row is
            // reported as the "Transaction Details" stage.
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.TRANSINFO WHERE TRANS = " + Trans + ";", G.Connection);
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count == 1)
            {
                // In derive mode, RefDate and RefNo were already filled from the source's date and
                // number by ReadTrans, so the stored reference values are not allowed to overwrite
                // them.
                if (G.Mode != DocumentEditMode.Derive)
                {
                    // Date columns in this table may be null. A null date leaves the control's
                    // current value in place rather than clearing it. String columns are cast
                    // directly and are expected to be non-null.
                    if (T.Rows[0]["REFDATE"] != System.DBNull.Value)
                        G.RefDate.Date = (System.DateTime)T.Rows[0]["REFDATE"];
                    // An empty stored reference number does not overwrite RefNo.
                    if (!string.IsNullOrEmpty((string)T.Rows[0]["REFNUMBER"]))
                        G.RefNo.Text = (string)T.Rows[0]["REFNUMBER"];
                }
                if (T.Rows[0]["ORDDATE"] != System.DBNull.Value)
                    G.OrdDate.Date = (System.DateTime)T.Rows[0]["ORDDATE"];
                G.OrdNo.Text = (string)T.Rows[0]["ORDNUMBER"];
                if (T.Rows[0]["ORIDATE"] != System.DBNull.Value)
                    G.TaxPanel.OriDate.Date = (System.DateTime)T.Rows[0]["ORIDATE"];
                G.TaxPanel.OriNumber.Text = (string)T.Rows[0]["ORINUMBER"];
                if (T.Rows[0]["OINVDATE"] != System.DBNull.Value)
                    G.GeneralPanel.OInvDate.Date = (System.DateTime)T.Rows[0]["OINVDATE"];
                G.GeneralPanel.OInvNumber.Text = (string)T.Rows[0]["OINVNUMBER"];
                if (T.Rows[0]["EXPECTED"] != System.DBNull.Value)
                    G.GeneralPanel.Expected.Date = (System.DateTime)T.Rows[0]["EXPECTED"];
                G.GeneralPanel.Commission.OriginalAmount = (decimal)T.Rows[0]["COMMISSION"];
                G.GeneralPanel.Cheque.Text = (string)T.Rows[0]["CHEQUE"];
                G.GeneralPanel.Bank.Text = (string)T.Rows[0]["BANK"];
                // LastPoints and LastRedeemed keep the stored values next to the editable ones.
                // GenBoxValidate shows LastRedeemed as the original redemption in edit mode.
                G.LastPoints = (decimal)T.Rows[0]["POINTS"];
                G.GeneralPanel.Points.OriginalAmount = G.LastPoints;
                G.Redeemed = (decimal)T.Rows[0]["REDEEMED"];
                G.LastRedeemed = G.Redeemed;
                G.TaxPanel.Ecom.Text = (string)T.Rows[0]["ECOM"];
                G.TaxPanel.Port.Text = (string)T.Rows[0]["PORT"];
                if (T.Rows[0]["BILLDATE"] != System.DBNull.Value)
                    G.TaxPanel.BillDate.Date = (System.DateTime)T.Rows[0]["BILLDATE"];
                G.TaxPanel.BillNumber.Text = (string)T.Rows[0]["BILLNUMBER"];
                G.TaxPanel.ImportPermit.Text = (string)T.Rows[0]["IMPORTPERMIT"];
                G.ManualDiscount = (string)T.Rows[0]["MANUALDISCOUNT"];
                G.Discount = (decimal)T.Rows[0]["DISCOUNT"];
                G.AddressPanel.AddressA.Text = (string)T.Rows[0]["ADDRESSA"];
                G.AddressPanel.AddressB.Text = (string)T.Rows[0]["ADDRESSB"];
                G.AddressPanel.City.Text = (string)T.Rows[0]["CITY"];
                G.AddressPanel.StateName.Text = (string)T.Rows[0]["STATENAME"];
                G.AddressPanel.Pin.Text = (string)T.Rows[0]["PIN"];
                G.AddressPanel.Phone.Text = (string)T.Rows[0]["PHONE"];
                G.AddressPanel.LicenceA.Text = (string)T.Rows[0]["LICENCEA"];
                G.AddressPanel.LicenceB.Text = (string)T.Rows[0]["LICENCEB"];
                G.AddressPanel.PAN.Text = (string)T.Rows[0]["PAN"];
                // The stored despatch value is an ID, not a list position.
                // DespatchAddress.GetIndex converts it to the index of the matching combo entry.
                G.DeliveryPanel.Despatch.SelectedIndex = DespatchAddress.GetIndex((int)T.Rows[0]["DESPATCH"]);
                if (T.Rows[0]["DELIVERY"] != System.DBNull.Value)
                {
                    // Date and time of day are split across two controls, each padded to two
                    // digits. For example, a delivery at 9:05 fills Hour with "09" and Minute with
                    // "05".
                    System.DateTime D = (System.DateTime)T.Rows[0]["DELIVERY"];
                    G.DeliveryPanel.Delivery.Date = D;
                    G.DeliveryPanel.DeliveryTime.Hour.Text = D.Hour.ToString().PadLeft(2, '0');
                    G.DeliveryPanel.DeliveryTime.Minute.Text = D.Minute.ToString().PadLeft(2, '0');
                }
                G.DeliveryPanel.ShipName.Text = (string)T.Rows[0]["SHIPNAME"];
                G.DeliveryPanel.ShipTin.Text = (string)T.Rows[0]["SHIPTIN"];
                G.DeliveryPanel.ShipAddressA.Text = (string)T.Rows[0]["SHIPADDRESSA"];
                G.DeliveryPanel.ShipAddressB.Text = (string)T.Rows[0]["SHIPADDRESSB"];
                G.DeliveryPanel.ShipCity.Text = (string)T.Rows[0]["SHIPCITY"];
                G.DeliveryPanel.ShipState.ID = (int)T.Rows[0]["SHIPSTATE"];
                G.DeliveryPanel.ShipStateName.Text = (string)T.Rows[0]["SHIPSTATENAME"];
                G.DeliveryPanel.ShipCountry.ID = (int)T.Rows[0]["SHIPCOUNTRY"];
                G.DeliveryPanel.ShipPin.Text = (string)T.Rows[0]["SHIPPIN"];
                G.DeliveryPanel.ShipPhone.Text = (string)T.Rows[0]["SHIPPHONE"];
                G.DeliveryPanel.ShipMethod.ID = (int)T.Rows[0]["SHIPMETHOD"];
                G.DeliveryPanel.Transporter.ID = (int)T.Rows[0]["TRANSPORTER"];
                // Distance is an int column but is assigned through OriginalAmount like the
                // decimal Weight below it.
                G.DeliveryPanel.Distance.OriginalAmount = (int)T.Rows[0]["DISTANCE"];
                G.DeliveryPanel.Weight.OriginalAmount = (decimal)T.Rows[0]["WEIGHT"];
                G.DeliveryPanel.Vehicle.Text = (string)T.Rows[0]["VEHICLE"];
                G.DeliveryPanel.TransDoc.Text = (string)T.Rows[0]["TRANSDOC"];
                if (T.Rows[0]["TRANSDATE"] != System.DBNull.Value)
                    G.DeliveryPanel.TransDate.Date = (System.DateTime)T.Rows[0]["TRANSDATE"];
                G.DeliveryPanel.EWAY.Text = (string)T.Rows[0]["EWAY"];
                G.DeliveryPanel.InOut.ID = (int)T.Rows[0]["EWAYINOUT"];
                G.DeliveryPanel.VehicleType.ID = (int)T.Rows[0]["VEHICLETYPE"];
                G.DeliveryPanel.EwayCancel.ID = (int)T.Rows[0]["EWAYCANCELREASON"];
                G.NarrationPanel.PaymentTerm.Text = (string)T.Rows[0]["PAYMENTTERM"];
                G.NarrationPanel.Narration.Text = (string)T.Rows[0]["NARRATION"];
                // When PROPERTIES is null, XMLProperties keeps its current value. GenBoxWrite
                // later sends it as XML, or as DBNull when empty.
                if (T.Rows[0]["PROPERTIES"] != System.DBNull.Value)
                    G.XMLProperties = (string)T.Rows[0]["PROPERTIES"];
                // As in ReadTrans, the delivery lookups load their details only after all the IDs
                // have been assigned above.
                G.DeliveryPanel.ShipState.ReadMemoryData(RaiseEvent: true);
                G.DeliveryPanel.ShipCountry.ReadData();
                G.DeliveryPanel.ShipMethod.ReadMemoryData(RaiseEvent: true);
                G.DeliveryPanel.Transporter.ReadMemoryData(RaiseEvent: true);
                G.DeliveryPanel.InOut.ReadData();
                G.DeliveryPanel.VehicleType.ReadData();
                G.DeliveryPanel.EwayCancel.ReadData();
                R = true;
            }
            else
            {
                throw new DorlenoException(GetErrorMsg("Transaction Details"));
            }
            return R;
        }

        /// <summary>
        /// Read Tax Transaction.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadTaxTrans(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            // Having no tax-type rows is valid: an empty list is passed on and no error is raised.
            // For example, rows with TAXTYPE 3 and 7 give the list [3, 7].
            List<int> TT = new List<int>();
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.TAXTRANS WHERE TRANS = " + Trans + ";", G.Connection);
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    TT.Add((int)X["TAXTYPE"]);
                }
            }
            G.SetTaxTypes(TT);
            return true;
        }

        /// <summary>
        /// Read Inventory Transactions.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadInvTrans(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            bool R = false;
            //
            // Read Goods.
            //
            List<GoodsObject> LG = new List<GoodsObject>();
            // Goods rows for this transaction come from the query built by GoodsObject.GetSql,
            // using the location read by ReadTrans. Each row becomes a GoodsObject that invoice
            // lines are matched to later.
            SqlCommand Command = new SqlCommand(GoodsObject.GetSql(Goods: 0, Location: G.Location, Trans: Trans), G.Connection);
            // One command and one adapter are reused for three queries by changing CommandText.
            // The transaction assignment carries over to each of them.
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    GoodsObject GO = new GoodsObject();
                    GO.ReadDataRow(G, X);
                    LG.Add(GO);
                }
            }
            else
            {
                // A document with no goods rows is treated as altered or deleted.
                throw new DorlenoException(GetErrorMsg("Goods"));
            }
            //
            // Read Batches.
            //
            Command.CommandText = BatchObject.GetSql(Goods: 0, Batch: 0, Location: G.Location, Trans: Trans);
            T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    BatchObject BO = new BatchObject();
                    BO.ReadDataRow(X);
                    // The location price is read for each batch inside the same transaction, so
                    // this costs one extra round trip per batch row.
                    await BO.ReadLocationPriceAsync((int)X["GOODS"], G.Location, G.Connection, ReadTransaction);
                    bool Found = false;
                    foreach (GoodsObject GO in LG)
                    {
                        if (GO.InvTrans == BO.InvTrans)
                        {
                            GO.Batch = BO;
                            Found = true;
                            break;
                        }
                    }
                    // A batch whose InvTrans matches no goods row means the stored rows no longer
                    // belong together, so the read stops.
                    if (!Found)
                    {
                        throw new DorlenoException(GetErrorMsg("Batch"));
                    }
                }
            }
            else
            {
                // Having no batch rows at all is an error as well, because GetInventoryObject
                // requires every line's goods to carry a batch.
                throw new DorlenoException(GetErrorMsg("Batch"));
            }
            //
            // Invoice Lines.
            //
            G.MainList.Clear();
            // Lines are read in SNO order. The ACCOUNTNAME column computed here is what
            // GetInventoryObject reads into AccountName.
            Command.CommandText = "SELECT I.*, ONEX.GETACCOUNT(I.ACCOUNT) AS ACCOUNTNAME FROM ONEX.INVTRANS AS I WHERE TRANS = " + Trans + " ORDER BY I.SNO;";
            T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    G.MainList.Add(GetInventoryObject(G, X, LG));
                }
                // ReNumber and SetTotalTax run once, after the whole list is loaded, rather than
                // once for each line.
                InvetoryObject.ReNumber(G.MainList);
                G.SetTotalTax(null);
                R = true;
            }
            else
            {
                throw new DorlenoException(GetErrorMsg("Inventory"));
            }
            return R;
        }

        /// <summary>
        /// Inventory Row Read procedure.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="R">Datarow to Read.</param>
        /// <param name="LG">Goods list.</param>
        /// <returns>InventoryObject</returns>
        public static InvetoryObject GetInventoryObject(GenBox G, DataRow R, List<GoodsObject> LG)
        {
            // The line is linked to the GoodsObject instance from LG, not to a copy. Later writes
            // through LineObject.Goods, such as the batch cost rate, change that shared object.
            InvetoryObject LineObject = new InvetoryObject(G);
            LineObject.InvTrans = (int)R["ID"];
            // The first goods object with a matching InvTrans decides: if it has no batch, the
            // read fails even when a later entry would have one.
            foreach (GoodsObject GD in LG)
            {
                if (GD.InvTrans == LineObject.InvTrans)
                {
                    if (GD.Batch is not null)
                    {
                        LineObject.Goods = GD;
                        break;
                    }
                    else
                    {
                        throw new DorlenoException(GetErrorMsg("Missing Batch"));
                    }
                }
            }
            // A line whose InvTrans matches no goods row cannot be shown, so it ends the read.
            if (LineObject.Goods == null)
                throw new DorlenoException("Could not find Goods or Service !");
            LineObject.Goods.IsDivision = ((string)R["DIVISION"] == "Y") ? true : false;
            // OldQuantity keeps the loaded quantity beside the editable one.
            LineObject.quantity = (decimal)R["QUANTITY"];
            LineObject.OldQuantity = LineObject.quantity;
            LineObject.appliedRate = (decimal)R["APPLIEDRATE"];
            LineObject.Goods.IsTaxIncluded = ((string)R["TAXINCLUDED"] == "Y") ? true : false;
            LineObject.Free = (string)R["FREE"];
            LineObject.Replaced = (string)R["REPLACED"];
            LineObject.amount = (decimal)R["AMOUNT"];
            LineObject.ndiscount = (decimal)R["DISCOUNT"];
            LineObject.ADiscount = (decimal)R["ADISCOUNT"];
            LineObject.percent = (decimal)R["DPERCENT"];
            LineObject.Taxable = (decimal)R["TAXABLE"];
            LineObject.DPosted = (decimal)R["DPOSTED"];
            LineObject.Net = (decimal)R["NET"];
            LineObject.Scheme = (string)R["SCHEME"];
            LineObject.DefaultCess = (decimal)R["DEFAULTCESS"];
            LineObject.StateCess = (decimal)R["STATECESS"];
            LineObject.NonAdvolCess = (decimal)R["NONADVOLCESS"];
            LineObject.NoStock = (string)R["NOSTOCK"];
            LineObject.Goods.MainTax = (int)R["MAINTAX"];
            LineObject.FullITC = ((string)R["FULLITC"] == "Y") ? true : false;
            LineObject.ManualRate = (string)R["MANUALRATE"];
            LineObject.ManualDiscount = (string)R["MANUALDISCOUNT"];
            LineObject.ManualLink = (string)R["MANUALLINK"];
            LineObject.ManualTaxable = (string)R["MANUALTAXABLE"];
            LineObject.FirstAttribute = (int)R["FIRSTAT"];
            LineObject.SecondAttribute = (int)R["SECONDAT"];
            LineObject.IsTaxed = ((string)R["TAXED"] == "Y") ? true : false;
            LineObject.Account = (int)R["ACCOUNT"];
            LineObject.AccountName = (string)R["ACCOUNTNAME"];
            LineObject.DeltaValue = (decimal)R["DELTAVALUE"];
            LineObject.Ordered = (decimal)R["ORDERED"];
            LineObject.CostRate = (decimal)R["COSTRATE"];
            // COSTRATE is written to the line and also to the shared batch, replacing the cost
            // rate that BatchObject.ReadDataRow loaded earlier.
            LineObject.Goods.Batch.CostRate = (decimal)R["COSTRATE"];
            LineObject.OldCostRate = (decimal)R["OLDCOSTRATE"];
            LineObject.MRP = (decimal)R["MRP"];
            LineObject.SRate = (decimal)R["SRATE"];
            LineObject.Expenses = (decimal)R["EXPENSES"];
            LineObject.Narration = (string)R["NARRATION"];
            LineObject.Counted = (int)R["COUNTED"];
            return LineObject;
        }

        /// <summary>
        /// Read Charge Transactions.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadChargeTrans(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            // Having no charge rows is valid. Each row that exists must belong to a line in
            // MainList, and its account name comes from GETACCOUNT as the NAME column.
            SqlCommand Command = new SqlCommand("SELECT C.*, ONEX.GETACCOUNT(C.ACCOUNT) AS NAME FROM ONEX.CHARGETRANS AS C WHERE TRANS = " + Trans + ";", G.Connection);
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    ChargeObject CO = new ChargeObject();
                    CO.Account = (int)X["ACCOUNT"];
                    CO.Name = (string)X["NAME"];
                    CO.Base = (decimal)X["BASE"];
                    CO.Rate = (decimal)X["RATE"];
                    CO.Amount = (decimal)X["AMOUNT"];
                    CO.Effect = (string)X["EFFECT"];
                    bool Found = false;
                    // The charge is added to the goods of the first line whose InvTrans matches.
                    // If no line matches, the "Charges" stage error is raised.
                    foreach (InvetoryObject IO in G.MainList)
                    {
                        if (IO.InvTrans == (int)X["INVTRANS"])
                        {
                            IO.Goods.Charges.Add(CO);
                            Found = true;
                            break;
                        }
                    }
                    if (!Found)
                    {
                        throw new DorlenoException(GetErrorMsg("Charges"));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Read GST Transactions.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadGSTTrans(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.GSTTRANS WHERE TRANS = " + Trans + ";", G.Connection);
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    // Only rows with ITC above zero are applied. Rows with zero or negative ITC
                    // are skipped without any lookup or error.
                    int TaxType = (int)X["TAXTYPE"];
                    decimal TaxITC = (decimal)X["ITC"];
                    if (TaxITC > 0)
                    {
                        bool Found = false;
                        foreach (InvetoryObject Inv in G.MainList)
                        {
                            if (Inv.InvTrans == (int)X["INVTRANS"])
                            {
                                // The matching line must already hold a GSTObject for this tax
                                // type; this reader only sets the ITC value on it and does not
                                // create entries.
                                foreach (GSTObject GST in Inv.GSTS)
                                {
                                    if (GST.TaxType.ID == TaxType)
                                    {
                                        GST.ITC = TaxITC;
                                        Found = true;
                                        break;
                                    }
                                }
                                // The search stops at the first line with a matching InvTrans,
                                // whether or not that line holds the tax type. If it does not,
                                // Found stays false and the stage error names the configured tax
                                // system.
                                break;
                            }
                        }
                        if (!Found)
                        {
                            throw new DorlenoException(GetErrorMsg(Settings.Global.TaxSystem));
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Read Item Transactions.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadItemTrans(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            // The inner join with ITEM supplies NAME, CODE and COUNTED. Item-transaction rows
            // whose item no longer exists are dropped by the join rather than reported.
            SqlCommand Command = new SqlCommand("SELECT T.*, I.NAME, I.CODE, I.COUNTED FROM ONEX.ITEMTRANS AS T INNER JOIN ONEX.ITEM AS I ON T.ITEM = I.ID " +
                " WHERE TRANS = " + Trans + ";", G.Connection);
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    bool Found = false;
                    foreach (InvetoryObject IO in G.MainList)
                    {
                        if (IO.InvTrans == (int)X["INVTRANS"])
                        {
                            // A fresh ItemObject is made for each row and added to the goods of
                            // the first line with a matching InvTrans, so one line can collect
                            // several items.
                            ItemObject IT = new ItemObject();
                            IT.ID = (int)X["ITEM"];
                            IT.Name = (string)X["NAME"];
                            IT.Code = (string)X["CODE"];
                            IT.InvTrans = (int)X["INVTRANS"];
                            IT.Counted = (string)X["COUNTED"];
                            IO.Goods.Items.Add(IT);
                            Found = true;
                            break;
                        }
                    }
                    if (!Found)
                    {
                        throw new DorlenoException(GetErrorMsg("Units of Items"));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Read Note Transactions.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadNoteTrans(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.NOTETRANS WHERE TRANS = " + Trans + ";", G.Connection);
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    bool Found = false;
                    foreach (InvetoryObject IO in G.MainList)
                    {
                        if (IO.InvTrans == (int)X["INVTRANS"])
                        {
                            // Each line holds one note. If several rows point to the same line,
                            // the last one read replaces the earlier ones.
                            IO.Notes = (string)X["NOTE"];
                            Found = true;
                            break;
                        }
                    }
                    if (!Found)
                    {
                        throw new DorlenoException(GetErrorMsg("Item Description"));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Read Finance Transactions.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadFinTrans(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            int SubAccount = 0;
            // OtherList is cleared first, so it holds only the entries of the document now being
            // read. The join with ACCOUNT supplies the account name and its CASH flag.
            G.OtherList.Clear();
            SqlCommand Command = new SqlCommand("SELECT F.*, A.NAME AS NAME, A.CASH AS CASH FROM ONEX.FINTRANS AS F " +
                " INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID " +
                " WHERE F.TRANS = " + Trans + ";", G.Connection);
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    //
                    // Other Entries.
                    //
                    if ((string)X["TYPE"] == "O" && (string)X["AUTOMATIC"] == "N")
                    {
                        FinanceObject FO = new FinanceObject();
                        FO.Account = (int)X["ACCOUNT"];
                        FO.Name = (string)X["NAME"];
                        FO.Debit = (decimal)X["DEBIT"];
                        FO.Credit = (decimal)X["CREDIT"];
                        FO.Expense = (string)X["EXPENSE"];
                        FO.Cash = (string)X["CASH"];
                        G.OtherList.Add(FO);
                    }
                    //
                    // Party Entry.
                    //
                    if ((string)X["TYPE"] == FinanceObject.GetRowType(FinanceRowType.Party))
                    {
                        if ((string)X["RECONCILED"] == "Y")
                        {
                            G.GeneralPanel.Reconciled.IsChecked = true;
                            // RECONDATE is cast directly, so it is expected to be set whenever
                            // RECONCILED is "Y".
                            G.GeneralPanel.ReconDate.Date = (System.DateTime)X["RECONDATE"];
                        }
                        if ((int)X["SUBACCOUNT"] > 0)
                        {
                            SubAccount = (int)X["SUBACCOUNT"];
                        }
                    }
                }
                // The subaccount is set and looked up once, after the loop, and only when some
                // party row had a positive value.
                if (SubAccount > 0)
                {
                    G.GeneralPanel.Subaccount.ID = SubAccount;
                    G.GeneralPanel.Subaccount.ReadData();
                }
            }
            return true;
        }

        /// <summary>
        /// Read Bills.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <param name="Trans">Transaction ID to read.</param>
        /// <param name="ReadTransaction">SQL Transaction in which ReadDocument Reading Procedures are running.</param>
        /// <returns>Boolean True if read correctly.</returns>
        public static async System.Threading.Tasks.Task<bool> ReadBills(GenBox G, int Trans, SqlTransaction ReadTransaction)
        {
            // The bill list is cleared before reading, so rereading does not append duplicates.
            G.EntityObjects.Account.Bills.Clear();
            // Bill-type documents list the payments allocated against them, and other documents
            // list the bills they settle. The ID column goes into Payment or Bill to match the
            // query used.
            string Query = "SELECT * FROM ONEX.GETPAYMENTS(" + G.Account.ID + ", " + Trans + ");";
            if (!G.Document.IsBill)
                Query = "SELECT * FROM ONEX.GETBILLS(" + G.Account.ID + ", " + Trans + ");";
            SqlCommand Command = new SqlCommand(Query, G.Connection);
            Command.Transaction = ReadTransaction;
            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
            DataTable T = await AsyncSQL.GetTable(Adapter);
            if (T.Rows.Count > 0)
            {
                foreach (DataRow X in T.Rows)
                {
                    BillObject BO = new BillObject();
                    if (G.Document.IsBill)
                    {
                        BO.Payment = (int)X["ID"];
                    }
                    else
                    {
                        BO.Bill = (int)X["ID"];
                    }
                    BO.Date = (System.DateTime)X["DATE"];
                    BO.Number = (string)X["NUMBER"];
                    BO.DocumentName = (string)X["NAME"];
                    // Bill documents use the document date as the due date. Others add the row's
                    // credit period, so a date of 1 March with CREDITPERIOD 30 gives a due date of
                    // 31 March.
                    BO.DueDate = BO.Date;
                    if (!G.Document.IsBill)
                    {
                        BO.DueDate = BO.Date.AddDays((int)X["CREDITPERIOD"]);
                    }
                    BO.Amount = (decimal)X["AMOUNT"];
                    BO.Balance = (decimal)X["BALANCE"];
                    BO.Allocation = (decimal)X["ALLOCATION"];
                    G.EntityObjects.Account.Bills.Add(BO);
                }
            }
            return true;
        }

        /// <summary>
        /// GenBox write procedure.
        /// </summary>
        /// <param name="G">GenBox object.</param>
        /// <returns>DocumentToken with Transaction ID and number.</returns>
        public static DocumentToken GenBoxWrite(GenBox G)
        {
            // T is returned even when saving fails. In that case the error has been shown, ID and
            // Number were not taken from output parameters, and G.Saved was not set by this call.
            DocumentToken T = new DocumentToken();
            MemoryStream PM = null;
            SqlConnection X = null;
            try
            {
                // Saving uses its own connection rather than G.Connection. The finally block
                // closes it on every path.
                X = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("EXEC ONEX.SAVEGENBOX @OPERATOR, @SESSION, @DOCUMENT, @SUBDOCUMENT, @MODE, @PARENT, @PARENTTYPE, @TYPE, @MULTIDERIVED, @LOCATION, @TILL, @EMPLOYEE, @FINYEAR, @DATE, @REVERSEDATE, @NUMBER, @SERIES, @UPDATE, @INOUT, @NEGATIVE, @TLOC, @DLOC, @OPER, @SDID," +
                    "@INVTRANS, @GSTTRANS, @CHARGETRANS, @ITEMTRANS, @FINTRANS, @TRANS, @TRANSINFO, @DERIVE, @NOTDERIVE, @TAXTYPES, @BILL, @ADVANCE, @NOTETRANS, @PROPERTIES, @STAMP, @SERIALSTAMP, " +
                    "@COMPLETED, @NID OUTPUT, @NNUMBER OUTPUT; ", X);
                // A CommandTimeout of 0 makes SqlClient wait without limit for the stored
                // procedure to finish.
                Command.CommandTimeout = 0;
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@DOCUMENT", G.Document.ID);
                Command.Parameters.AddWithValue("@SUBDOCUMENT", G.SubDocument.ID);
                Command.Parameters.AddWithValue("@MODE", Document.GetDocumentEditModeString(G.Mode));
                Command.Parameters.AddWithValue("@PARENT", G.ParentId);
                Command.Parameters.AddWithValue("@PARENTTYPE", Document.GetDocumentClassString(G.ParentDocumentClass));
                Command.Parameters.AddWithValue("@TYPE", Document.GetDocumentClassString(G.DocumentClass));
                // MULTIDERIVED is "N" when there is no parent document; otherwise it follows the
                // parent's IsMultiDerived flag.
                Command.Parameters.AddWithValue("@MULTIDERIVED", G.ParentDocument is not null ? G.ParentDocument.IsMultiDerived ? "Y" : "N" : "N");
                Command.Parameters.AddWithValue("@LOCATION", G.Location);
                Command.Parameters.AddWithValue("@TILL", G.Till);
                Command.Parameters.AddWithValue("@EMPLOYEE", G.Employee);
                Command.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                // DocDate must hold a value. A null date throws at Value, which is caught below
                // and shown as a document error.
                Command.Parameters.AddWithValue("@DATE", G.DocDate.Date.Value);
                Command.Parameters.AddWithValue("@REVERSEDATE", G.DocDate.Date.Value.GetReverseDateString());
                Command.Parameters.AddWithValue("@NUMBER", G.DocNo.Text);
                Command.Parameters.AddWithValue("@SERIES", G.SubDocument.Series);
                // @UPDATE is "Y" only for a Regular document whose type has Balance "Y". Drafts,
                // templates and other classes are sent with "N".
                if (G.Document.Balance == "Y" && G.DocumentClass == DocumentClass.Regular)
                {
                    Command.Parameters.AddWithValue("@UPDATE", "Y");
                }
                else
                {
                    Command.Parameters.AddWithValue("@UPDATE", "N");
                }
                Command.Parameters.AddWithValue("@INOUT", G.Document.Movement);
                Command.Parameters.AddWithValue("@NEGATIVE", G.Negative);
                Command.Parameters.AddWithValue("@TLOC", (G.InterLocTransfer.Tloc) ? "Y" : "N");
                Command.Parameters.AddWithValue("@DLOC", G.InterLocTransfer.Dloc);
                Command.Parameters.AddWithValue("@OPER", G.InterLocTransfer.Oper);
                Command.Parameters.AddWithValue("@SDID", G.InterLocTransfer.Sdid);
                // Each detail list is sent as a table-valued parameter. TypeName must name the
                // matching user-defined table type on the server, and the GetTable helpers build
                // the DataTable rows from G.
                Command.Parameters.Add("@INVTRANS", SqlDbType.Structured);
                Command.Parameters["@INVTRANS"].TypeName = "ONEX.INVENTORYTYPE";
                Command.Parameters["@INVTRANS"].Value = InvetoryObject.GetTable(G);
                Command.Parameters.Add("@GSTTRANS", SqlDbType.Structured);
                Command.Parameters["@GSTTRANS"].TypeName = "ONEX.GSTTYPE";
                Command.Parameters["@GSTTRANS"].Value = GSTObject.GetTable(G);
                Command.Parameters.Add("@CHARGETRANS", SqlDbType.Structured);
                Command.Parameters["@CHARGETRANS"].TypeName = "ONEX.CHARGETYPE";
                Command.Parameters["@CHARGETRANS"].Value = ChargeObject.GetTable(G);
                Command.Parameters.Add("@ITEMTRANS", SqlDbType.Structured);
                Command.Parameters["@ITEMTRANS"].TypeName = "ONEX.ITEMTYPE";
                Command.Parameters["@ITEMTRANS"].Value = ItemObject.GetTable(G);
                Command.Parameters.Add("@FINTRANS", SqlDbType.Structured);
                Command.Parameters["@FINTRANS"].TypeName = "ONEX.FINANCETYPE";
                Command.Parameters["@FINTRANS"].Value = FinanceObject.GetTable(G, false);
                Command.Parameters.Add("@TRANS", SqlDbType.Structured);
                Command.Parameters["@TRANS"].TypeName = "ONEX.TRANSTYPE";
                Command.Parameters["@TRANS"].Value = TransObject.GetTransTable(G);
                Command.Parameters.Add("@TRANSINFO", SqlDbType.Structured);
                Command.Parameters["@TRANSINFO"].TypeName = "ONEX.TRANSINFOTYPE";
                Command.Parameters["@TRANSINFO"].Value = TransObject.GetTransInfoTable(G);
                Command.Parameters.Add("@DERIVE", SqlDbType.Structured);
                Command.Parameters["@DERIVE"].TypeName = "ONEX.IDTYPE";
                Command.Parameters["@DERIVE"].Value = Document.GetDeriveFromTable(G.Document);
                Command.Parameters.Add("@NOTDERIVE", SqlDbType.Structured);
                Command.Parameters["@NOTDERIVE"].TypeName = "ONEX.IDTYPE";
                Command.Parameters["@NOTDERIVE"].Value = Document.GetDeriveNotFromTable(G.Document);
                Command.Parameters.Add("@TAXTYPES", SqlDbType.Structured);
                Command.Parameters["@TAXTYPES"].TypeName = "ONEX.IDTYPE";
                Command.Parameters["@TAXTYPES"].Value = G.GetTaxTypes();
                Command.Parameters.Add("@BILL", SqlDbType.Structured);
                Command.Parameters["@BILL"].TypeName = "ONEX.BILLTYPE";
                Command.Parameters["@BILL"].Value = BillObject.GetTable(G.EntityObjects.Account.Bills);
                Command.Parameters.Add("@ADVANCE", SqlDbType.Structured);
                Command.Parameters["@ADVANCE"].TypeName = "ONEX.ADVANCETYPE";
                Command.Parameters["@ADVANCE"].Value = G.TaxPanel.AdvanceGST.GetTable();
                Command.Parameters.Add("@NOTETRANS", SqlDbType.Structured);
                Command.Parameters["@NOTETRANS"].TypeName = "ONEX.NOTETYPE";
                Command.Parameters["@NOTETRANS"].Value = InvetoryObject.GetNoteTable(G);
                //
                // X M L
                //
                if (!string.IsNullOrEmpty(G.XMLProperties))
                {
                    PM = new MemoryStream(Encoding.Unicode.GetBytes(G.XMLProperties));
                    SqlXml XML = new SqlXml(PM);
                    Command.Parameters.AddWithValue("@PROPERTIES", XML);
                }
                else
                {
                    Command.Parameters.AddWithValue("@PROPERTIES", DBNull.Value);
                }
                // Stamp and SerialStamp carry the values that GenBoxValidate and its stock checks
                // left on G.
                Command.Parameters.AddWithValue("@STAMP", G.Stamp);
                Command.Parameters.AddWithValue("@SERIALSTAMP", G.SerialStamp);
                Command.Parameters.AddWithValue("@COMPLETED", (bool)G.Commit.IsChecked ? "Y" : "N");
                // The procedure returns the new transaction ID and its document number, which can
                // be up to 20 characters long, through these output parameters.
                Command.Parameters.Add("@NID", SqlDbType.Int);
                Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@NNUMBER", SqlDbType.VarChar, 20);
                Command.Parameters["@NNUMBER"].Direction = ParameterDirection.Output;
                Command.ExecuteNonQuery();
                // Output parameters can only be read after ExecuteNonQuery has finished. They
                // become the token's ID and Number.
                T.ID = (int)Command.Parameters["@NID"].Value;
                T.Number = (string)Command.Parameters["@NNUMBER"].Value;
                G.SetCurrentDate();
                // When Ohead is positive, the same command and connection are reused for a second
                // procedure call after the parameters are cleared. If this call fails, the main
                // save has already run, T holds the new ID, and G.Saved stays false.
                if (G.Ohead > 0)
                {
                    Command.Parameters.Clear();
                    Command.CommandText = "EXEC ONEX.OLPOPROCESSED @OHEAD";
                    Command.Parameters.AddWithValue("@OHEAD", G.Ohead);
                    Command.ExecuteNonQuery();
                }
                // Saved is set only after every call in the try block has succeeded.
                G.Saved = true;
            }
            catch (Exception E)
            {
                _ = ExceptionMessage.ShowError(E, "Document");
            }
            finally
            {
                ConnectionString.CloseConnection(X);
                if (PM is not null)
                {
                    PM.Close();
                }
            }
            return T;
        }

        /// <summary>
        /// Validate all conditions for Saving Document in GenBox.
        /// </summary>
        /// <param name="G">GenBox to Validate.</param>
        /// <returns>Boolean True if Validated.</returns>
        public static bool GenBoxValidate(GenBox G)
        {
            // Result stays false unless every check passes. Each failure, including the user
            // answering No to a prompt, throws a DorlenoException that the catch shows. Negative
            // is reset to "N" on each run and is set to "Y" only by the outgoing stock check
            // below.
            bool Result = false;
            G.Negative = "N";
            try
            {
                if (G.Account.ID == 0)
                    throw new DorlenoException("Account ( Party ) is not selected !");
                // A positive ExternalAccount setting limits documents to that one account.
                if (Settings.ExternalAccount > 0)
                {
                    if (G.Account.ID != Settings.ExternalAccount)
                        throw new DorlenoException("Invalid Account ( Party ) !");
                }
                // With AutoSaveParkedDocs on, the payment-tracking prompts are skipped and bill
                // allocation is switched off. Otherwise, the prompts appear only while the Bill
                // control is visible.
                if (!Settings.Global.AutoSaveParkedDocs)
                {
                    if (G.Bill.Visibility == System.Windows.Visibility.Visible)
                    {
                        if (G.EntityObjects.Account.BillAllocated)
                        {
                            // An allocated account with an empty bill list, or an account never
                            // allocated, asks for confirmation rather than blocking the save.
                            if (G.EntityObjects.Account.Bills.Count == 0)
                                if (AlertBox.MessageBoxEx("Payment Tracking (Bill by Bill) is not done !\nAre you sure you want to save this document ?",
                                    "Payment Tracking", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    throw new DorlenoException(ExceptionMessage.ReEnterString);
                        }
                        else
                        {
                            if (AlertBox.MessageBoxEx("You skipped Payment Tracking (Bill by Bill) !\nAre you sure you want to save this document ?",
                                "Payment Tracking", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                throw new DorlenoException(ExceptionMessage.ReEnterString);
                        }
                    }
                }
                else
                {
                    G.EntityObjects.Account.BillAllocated = false;
                }
                // A party from another country must use supply type 4 and fails outright
                // otherwise. Parties in the home country go through the state and registration
                // checks instead.
                if (Settings.CountryId != G.EntityObjects.Country.ID)
                {
                    if (((SupplyType)G.SupplyTypes.SelectedItem).ID != 4)
                    {
                        throw new DorlenoException("Supply Type is not " + SupplyType.GetSupplyTypeObject(4).Description + " !");
                    }
                }
                else
                {
                    if (G.State.ID == 0)
                    {
                        throw new DorlenoException(Settings.Global.StateType + " is not selected !");
                    }
                    // Supply type 3 skips the state comparison. For other types, a party in the
                    // home state that is not on type 2 asks before overriding. A party in another
                    // state that is on type 2 is rejected.
                    if (((SupplyType)G.SupplyTypes.SelectedItem).ID != 3)
                    {
                        if (G.State.ID == Settings.StateId)
                        {
                            if (((SupplyType)G.SupplyTypes.SelectedItem).ID != 2)
                            {
                                if (AlertBox.MessageBoxEx("Supply Type is not " + SupplyType.GetSupplyTypeObject(2).Description + " !\nAre you sure you want to override it ?",
                                    "Supply Type", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    throw new DorlenoException(ExceptionMessage.ReEnterString);
                            }
                        }
                        else
                        {
                            if (((SupplyType)G.SupplyTypes.SelectedItem).ID == 2)
                            {
                                throw new DorlenoException("Supply Type can not be " + SupplyType.GetSupplyTypeObject(2).Description + " !");
                            }
                        }
                    }
                    //
                    // Registered or Not.
                    //
                    if ((bool)G.Registered.IsChecked || (bool)G.Composition.IsChecked)
                    {
                        if (string.IsNullOrEmpty(G.GSTIN.Text))
                            throw new DorlenoException(G.TINName.Content + " is empty !");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(G.GSTIN.Text))
                            throw new DorlenoException("Unregistered party.\n" + G.TINName.Content + " should be empty !");
                    }
                    if ((bool)G.Composition.IsChecked)
                    {
                        if (G.Registered.IsChecked == false)
                            throw new DorlenoException("Party is not Registered\nbut opted Composition Scheme !");
                    }
                    //
                    // Compare Sale Type and Document.
                    //
                    string ErrorText = null;
                    if (!Settings.Global.AutoSaveParkedDocs)
                    {
                        if (G.SupplyTypes.SelectedItem is SupplyType ST)
                        {
                            if (ST.ID != G.SubDocument.SupplyType)
                            {
                                ErrorText = "\nSelected Supply Type is not " + SupplyType.GetSupplyType(G.SubDocument.SupplyType) + " !";
                            }
                        }
                    }
                    // The subdocument's Registered code "R", "U" or "C" is compared with the
                    // party's Registered and Composition boxes. Each mismatch adds one line to the
                    // message.
                    if (G.SubDocument.Registered == "R")
                    {
                        if (G.Registered.IsChecked == false)
                        {
                            ErrorText += "\nSelected Party is not Registered !";
                        }
                    }
                    if (G.SubDocument.Registered == "U")
                    {
                        if (G.Registered.IsChecked == true)
                        {
                            ErrorText += "\nSelected Party is Registered !";
                        }
                    }
                    if (G.SubDocument.Registered == "C")
                    {
                        if (G.Composition.IsChecked == false)
                        {
                            ErrorText += "\nSelected Party has not opted Composition Scheme !";
                        }
                    }
                    //
                    // Show error message.
                    //
                    if (!string.IsNullOrEmpty(ErrorText))
                    {
                        // All mismatches are shown in one prompt headed by the subdocument name.
                        // Answering No stops the save.
                        ErrorText = "Subdocument\n" + G.SubDocument.Name + ErrorText + "\n\nAre you sure you want to save this document ?";
                        if (AlertBox.MessageBoxEx(ErrorText, "Save Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                    }
                }
                if (!Settings.Global.AutoSaveParkedDocs)
                {
                    // A missing date or number only asks for confirmation. When both are present,
                    // an original invoice date later than the document date, compared by date
                    // only, is a hard error.
                    if (G.Document.ID == 5 || G.Document.ID == 6 || G.Document.ID == 8 || G.Document.ID == 9)
                        // Credit Note or Debit Note (Sales / Purchase)
                        if (G.GeneralPanel.OInvDate.Date == null || string.IsNullOrEmpty(G.GeneralPanel.OInvNumber.Text))
                        {
                            if (AlertBox.MessageBoxEx(G.Document.Name + "\nNo reference to Original Invoice !\n\nAre you sure you want to save this document ?",
                                "Save Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                throw new DorlenoException(ExceptionMessage.ReEnterString);
                        }
                        else
                        {
                            if (((DateTime)G.GeneralPanel.OInvDate.Date).GetJustDate() > ((DateTime)G.DocDate.Date).GetJustDate())
                                throw new DorlenoException("Original Invoice Date\ncan not be later than\n" + G.Document.Name + " Date !");
                        }
                }
                // Transactions counts lines with goods and StockTransactions counts those with
                // NoStock "Y". ADiscount sums the special discount that the points prompt shows at
                // the end.
                int Transactions = 0;
                int StockTransactions = 0;
                decimal ADiscount = 0;
                foreach (InvetoryObject Row in G.MainList)
                {
                    // Lines without goods are skipped by every check in this loop.
                    if (Row.HasGoods)
                    {
                        Transactions++;
                        if (Row.NoStock == "Y")
                            StockTransactions++;
                        // A zero quantity is allowed only when ManualTaxable is not "N" and
                        // Taxable is non-zero. For example, quantity 0 with ManualTaxable "Y" and
                        // Taxable 50 passes. A non-free line with a quantity must have a non-zero
                        // amount.
                        if (Row.quantity == 0)
                        {
                            if (Row.ManualTaxable == "N" || Row.Taxable == 0)
                                throw new DorlenoException(Row.Name + "\nQuantity is zero !");
                        }
                        else
                        {
                            if (Row.Free == "N" && Row.amount == 0)
                                throw new DorlenoException(Row.Name + "\nAmount is zero !");
                        }
                        if (Row.Free == "Y")
                        {
                            if (Row.NDiscount > 0 || Row.ADiscount > 0)
                                throw new DorlenoException(Row.Name + "\nFree Issue. Discount is not allowed !");
                        }
                        ADiscount += Row.ADiscount;
                        if (Row.Taxable < 0)
                            throw new DorlenoException(Row.Name + "\nTaxable is less than zero !");
                        if (Row.Account == 0)
                            throw new DorlenoException(Row.Name + "\nAccount is not selected !");
                        // Stock and expiry checks run only for outgoing Regular documents that are
                        // new, whose type has Balance "Y", and whose date equals Settings.Today.
                        // Edited and back-dated documents skip both checks.
                        if (G.Document.Movement == "O" && G.DocumentClass == DocumentClass.Regular && G.Mode == DocumentEditMode.New && G.Document.Balance == "Y" && G.DocDate.Date == Settings.Today)
                        {
                            // This per-line check applies when RunStock is off, the subdocument
                            // disallows negative stock, and the line is tracked goods of type "G".
                            // It also sets G.Negative to "Y".
                            if (!Settings.RunStock)
                                if (G.SubDocument.Negative == "N")
                                    if (Row.Goods.Type == "G" && Row.Goods.IsTracked)
                                    {
                                        G.Negative = "Y";
                                        // The quantity is rounded to four decimals through its
                                        // string form before the comparison. For example, 1.23456
                                        // becomes 1.2346, so a batch stock of 1.2 goes below zero
                                        // and the save fails.
                                        decimal Quantity = decimal.Parse(Row.QuantityInUnit.ToString("F4"));
                                        decimal Stock = Row.Goods.Batch.Stock;
                                        Stock -= Quantity;
                                        if (Stock < 0)
                                            throw new DorlenoException(Row.Name + "\nNot enough quantity in stock !");
                                    }
                            //
                            // Batch Expiry Warning.
                            //
                            if (Row.Goods.Batch.ExpDate is not null)
                            {
                                // A batch that expires on or before the document date counts as
                                // expired and needs confirmation.
                                if (Row.Goods.Batch.ExpDate <= G.DocDate.Date)
                                {
                                    if (AlertBox.MessageBoxEx(Row.Name + "\nBatch expired !\nAre you sure you want to save this document ?",
                                        "Save Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                        throw new DorlenoException(ExceptionMessage.ReEnterString);
                                }
                                else // Batch not expired.
                                {
                                    // ExpiryStop is checked before ExpiryWarn, and the warning is
                                    // considered only when the stop window did not match. For
                                    // example, a document dated 1 January with ExpiryStop 30 and
                                    // expiry on 20 January triggers the stop prompt.
                                    if (G.SubDocument.ExpiryStop > 0 && ((DateTime)G.DocDate.Date).AddDays(G.SubDocument.ExpiryStop) >= Row.Goods.Batch.ExpDate)
                                    {
                                        if (AlertBox.MessageBoxEx(Row.Name + "\nBatch will expire within " + G.SubDocument.ExpiryStop + " days !\nAre you sure you want to save this document ?",
                                            "Save Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                                    }
                                    else if (G.SubDocument.ExpiryWarn > 0)
                                    {
                                        if (((DateTime)G.DocDate.Date).AddDays(G.SubDocument.ExpiryWarn) >= Row.Goods.Batch.ExpDate)
                                            if (AlertBox.MessageBoxEx(Row.Name + "\nBatch will expire within " + G.SubDocument.ExpiryWarn + " days !\nAre you sure you want to save this document ?",
                                                "Save Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                                throw new DorlenoException(ExceptionMessage.ReEnterString);
                                    }
                                }
                            }
                        }
                        //
                        // MRP Check.
                        //
                        if (Settings.MRPCheck)
                        {
                            // With MRPCheck on, sales-type lines (DType "SUO" or "DNO") that are
                            // not division or free, whose batch has a positive MRP and which have
                            // a net rate, must not sell above MRP. For example, MRP 100 with a net
                            // rate of 105 fails.
                            if (G.Document.DType == "SUO" || G.Document.DType == "DNO") // Sales.
                            {
                                if (!Row.Goods.IsDivision)
                                {
                                    if (Row.Free == "N")
                                    {
                                        if (Row.Goods.Batch.MRP > 0)
                                        {
                                            if (Row.NetRate.HasValue)
                                            {
                                                if (Row.Goods.Batch.MRP < Row.NetRate.Value)
                                                {
                                                    throw new DorlenoException(Row.SNO + ". " + Row.Name +
                                                        "\nNet Sale Price : " + Row.NetRate.Value.ToString(Settings.Global.NumberFormat) +
                                                        "\nM.R.P. : " + Row.Goods.Batch.MRP.ToString(Settings.Global.NumberFormat) +
                                                        "\n\nNet Sale Price is greater than M.R.P. !");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                G.CheckSchemed();
                //
                // Has any Finance Entries.
                //
                bool HasEntries = false;
                // HasEntries is true if any manual finance row has an account or a non-zero debit
                // or credit. It decides whether the stock-document prompt below mentions non-tax
                // postings.
                foreach (FinanceObject Row in G.OtherList)
                {
                    if (Row.Account > 0 || Row.Debit > 0 || Row.Credit > 0)
                    {
                        HasEntries = true;
                        break;
                    }
                }
                // At least one line with goods is required, and a negative document total is
                // rejected. A zero total only asks for confirmation further below.
                if (Transactions == 0)
                    throw new DorlenoException("No valid row(s) !");
                if (G.Net < 0)
                    throw new DorlenoException("Total amount is less than zero !");
                //
                // INVENTORY Alert Messages.
                //
                if (G.Document.DType == "STI" || G.Document.DType == "STO")
                {
                    if (G.GeneralPanel.BOM.ID == 0)
                        if (AlertBox.MessageBoxEx("Production Order is not selected !\nAre you sure you want to save this document ?",
                            "Save Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                    if (((!HasEntries) && G.Net == 0) && ((bool)G.TaxPanel.Taxable.IsChecked == false && (bool)G.TaxPanel.AmountPost.IsChecked == false && (bool)G.TaxPanel.TaxPost.IsChecked == false))
                    {
                        //
                        // Its OK.
                        //
                    }
                    else
                    {
                        StringBuilder T = new StringBuilder();
                        T.AppendLine("The Document you are saving is");
                        T.AppendLine(G.Document.Name + ".");
                        T.AppendLine("Please check the following before saving.");
                        T.AppendLine("");
                        if (G.Net != 0)
                            T.AppendLine("Total amount is NOT zero !");
                        if ((bool)G.TaxPanel.Taxable.IsChecked)
                            T.AppendLine("Taxable transaction !");
                        if ((bool)G.TaxPanel.TaxPost.IsChecked)
                            T.AppendLine("Tax Amounts are posted to Accounts !");
                        if (HasEntries || (bool)G.TaxPanel.AmountPost.IsChecked)
                            T.AppendLine("Non-Tax Amounts are posted to Accounts !");
                        T.AppendLine("");
                        T.AppendLine("Are you sure you want to save this document ?");
                        if (AlertBox.MessageBoxEx(T.ToString(), "Save Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                    }
                    //
                    // Production Order Validation.
                    //
                    if (G.GeneralPanel.BOM.ID > 0)
                    {
                        //
                        // Is the Item in the Expected List.
                        //
                        foreach (InvetoryObject Row in G.MainList)
                        {
                            if (Row.HasGoods)
                                if (Row.Goods.ID == G.GeneralPanel.BOM.Goods)
                                {
                                    if (G.Document.DType == "STO")
                                    {
                                        throw new DorlenoException("Selected Production Order\nis for the Item " + Row.Name + ".\n\nCan not select it for issue here !");
                                    }
                                    if (G.GeneralPanel.BOM.Batch > 0)
                                    {
                                        if (Row.Goods.Batch.ID != G.GeneralPanel.BOM.Batch)
                                        {
                                            throw new DorlenoException("Selected Production Order\nis for a specific " + Settings.BatchCaption +
                                                "\nof the Item " + Row.Name + "\n\nPlease select the matching " + Settings.BatchCaption + ".");
                                        }
                                    }
                                }
                        }
                        //
                        // Start Date.
                        //
                        if (G.DocDate.Date.Value.GetJustDate() < G.GeneralPanel.BOM.Started.Value)
                        {
                            throw new DorlenoException("Selected Production Order\n" + G.GeneralPanel.BOM.EntityName +
                                "\nstarted only on " + G.GeneralPanel.BOM.Started.Value.ToString(Settings.Global.DateFormatString) + " !");
                        }
                        //
                        // End Date
                        //
                        if (G.GeneralPanel.BOM.Ended is not null)
                            if (G.DocDate.Date.Value.GetJustDate() > G.GeneralPanel.BOM.Ended.Value)
                            {
                                throw new DorlenoException("Selected Production Order\n" + G.GeneralPanel.BOM.EntityName +
                                    "\ncompleted on " + G.GeneralPanel.BOM.Ended.Value.ToString(Settings.Global.DateFormatString) + " !");
                            }
                        //
                        // Is the Production Order Approved.
                        //
                        if (!G.GeneralPanel.BOM.IsApproved)
                            throw new DorlenoException("Selected Production Order\n" + G.GeneralPanel.BOM.EntityName + "\nis not approved yet !");
                        //
                        // Check for imaginary Items and Materials.
                        //
                        if (!NegativeStock.ValidProductionMaterials(G))
                            throw new DorlenoException("One or more items selected in this\ndocument are not present in the Production Order Planning !");
                    }
                }
                else
                {
                    // Documents other than the two stock types only ask for confirmation when the
                    // total is zero.
                    if (G.Net == 0)
                        if (AlertBox.MessageBoxEx("Total amount is zero !\nAre you sure you want to save this document ?",
                            "Save Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                }
                //
                // Zero-Stock Item Lines.
                //
                if (StockTransactions > 0)
                    if (AlertBox.MessageBoxEx("P L E A S E   N O T E\n\n" + StockTransactions + " row(s) out of " + Transactions + " row(s) in this Document\n" +
                        "are NOT going to update their inventory !!!\n\nAre you sure you want to save this document ?", "Save Document",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        throw new DorlenoException(ExceptionMessage.ReEnterString);
                //
                // Sub-Account must be Work Order Person
                //
                if (G.Document.DType == "SUO" || G.Document.DType == "DNO" || G.Document.DType == "CNO" || G.Document.DType == "ETM")
                {
                    if (G.GeneralPanel.WorkOrder.ID > 0)
                    {
                        if (G.GeneralPanel.WorkOrder.People > 0)
                        {
                            if (G.GeneralPanel.Subaccount.ID != G.GeneralPanel.WorkOrder.People)
                            {
                                throw new DorlenoException("Select the Subaccount (Customer)\nLinked to Work Order to Continue Saving !");
                            }
                        }
                    }
                }
                //
                // If Control Account ( Salesman / Customer )
                // Subaccount must be selected.
                //
                if (G.EntityObjects.Account.Subaccount)
                {
                    if (G.People.ID == 0 || G.People.ControlAccount != G.EntityObjects.Account.ID)
                    {
                        throw new DorlenoException(G.EntityObjects.Account.Name + "\nis a Control Account.\n" +
                            "Select a " + G.CVLabel.Content.ToString().Replace("_", "") + " under it to continue saving !");
                    }
                }
                //
                // INVENTORY Transactions.
                //
                G.Stamp = "X";
                if (Settings.RunStock)
                {
                    if (!NegativeStock.CheckStock(G))
                    {
                        throw new DorlenoException(ExceptionMessage.ReEnterString);
                    }
                }
                //
                // Serial or Batch Number.
                //
                G.SerialStamp = "X";
                if (!NegativeStock.CheckSerialStock(G))
                {
                    throw new DorlenoException(ExceptionMessage.ReEnterString);
                }
                if (!NegativeStock.CountSerialNumbers(G))
                {
                    throw new DorlenoException(ExceptionMessage.ReEnterString);
                }
                // The prompt appears when points are redeemed now or were redeemed before. Values
                // are shown with four decimals, so 12.5 appears as "12.5000", and the original
                // redemption is shown only in edit mode.
                if (G.Redeemed > 0 || G.LastRedeemed > 0)
                {
                    string Confirm = "Points Redeemed : " + G.Redeemed.ToString("F4");
                    if (G.Mode == DocumentEditMode.Edit)
                        Confirm += "\nPoints Redeemed (original) : " + G.LastRedeemed.ToString("F4");
                    Confirm += "\nSpecial Discount (total) : " + ADiscount.ToString(Settings.Global.NumberFormat);
                    Confirm += "\n\nAre you sure you want to save this document ?";
                    if (AlertBox.MessageBoxEx(Confirm, "Save Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        throw new DorlenoException(ExceptionMessage.ReEnterString);
                }
                Result = true;
            }
            catch (Exception E)
            {
                Result = false;
                _ = ExceptionMessage.ShowError(E, "Error");
            }
            return Result;
        }
    }
}
