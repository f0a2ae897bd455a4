/*
 * Installs and removes the database objects of a field-sales module, and offers one
 * password-folding helper. Each string method returns the CREATE text of one table type, function
 * or stored procedure in the ONEX schema. CreateSalesSQLAsync runs these texts in a fixed order on
 * one caller-owned SqlCommand, and RemoveSalesSQLAsync drops the objects through CommonSQL
 * helpers. Most procedures validate a session, check their inputs and write inside a serializable
 * transaction whose CATCH rolls back and rethrows, so callers receive the message text as a SQL
 * exception. Salesperson sessions go through S_VALIDATESESSION and partner users through
 * S_VALIDATEPARTNERSESSION, while a @SOURCE of 'D' switches many procedures to
 * ONEX.VALIDATESESSION.
 */
using Microsoft.Data.SqlClient;
using System.Text;
using System.Threading.Tasks;

namespace Dorleno
{
    /// <summary>
    /// Every member is static and either returns a constant SQL string or runs those strings, so
    /// the class holds no connection, cache or shared field. Calls can come in any order, with one
    /// exception: the two table types must exist before the procedures that take them as parameters
    /// are created.
    /// </summary>
    public static class SalesSQL
    {
        #region Creation SQL

        /// <summary>
        /// Runs the CREATE texts one by one on the caller's command, each in its own batch, because
        /// SQL Server requires CREATE FUNCTION and CREATE PROCEDURE to stand alone in a batch. The
        /// command must already have an open connection. This method starts no transaction of its
        /// own, so an exception from any statement propagates and leaves the objects created before
        /// it in place. A second run fails at the first object that already exists.
        /// </summary>
        public static async Task<bool> CreateSalesSQLAsync(SqlCommand Command)
        {
            // Name-lookup functions such as S_GETROUTE, S_GETSALESMAN, S_GETCATEGORY and
            // S_CITYNAME are created before the table-valued functions that call them, namely
            // S_REGIONTREE, S_FULLTREE, S_MSGSTAT and S_GEOTARGET.
            Command.CommandText = PartnerStock();
            await Command.ExecuteNonQueryAsync();

            // Both table types are created before S_UPDATECUSTOMERBALANCE, S_UPDATEPARTNERBALANCE
            // and S_ORDER, because SQL Server cannot create a procedure whose READONLY parameter
            // names a table type that does not exist yet.
            Command.CommandText = UpdateType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SOrderType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SalesmanAtRegion();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = RouteName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = RegionName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SalesmanName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CategoryName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CustomerName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = RegionTree();
            await Command.ExecuteNonQueryAsync();

            // S_TREE walks down the region hierarchy and S_UPLINE walks up it. Both are created
            // before the objects that use them: S_ONETL, S_TLFREGION, S_CUSTOMERINREGION,
            // NES_REGION and S_GETTARGET.
            Command.CommandText = DownTree();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UPLine();
            await Command.ExecuteNonQueryAsync();

            // S_ONETL must exist before NES_REGION, which ends every insert or update by calling
            // it with 0 to tidy leaders across the whole tree.
            Command.CommandText = OneTL();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = FullTree();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SalesmanTree();
            await Command.ExecuteNonQueryAsync();

            // S_PERIOD, S_VOC and S_AMOUNT each read one field of a single S_TARGET row chosen by
            // REX, REGION and a @TYPE switch, so they suit display of a saved target. S_GETTARGET
            // instead picks the target that applies to a salesperson, falling back to parent
            // regions.
            Command.CommandText = GetPeriod();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetVOC();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetAmount();
            await Command.ExecuteNonQueryAsync();

            // S_TLFREGION comes before S_TLFSALESMAN, whose body queries it twice per assigned
            // region.
            Command.CommandText = TLFRegion();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TLFSalesman();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetCity();
            await Command.ExecuteNonQueryAsync();

            // S_CUSTOMERREGION returns only the direct region of a customer's route. S_NEWCALL
            // uses it to require that the salesperson is assigned to exactly that region.
            Command.CommandText = CustomerRegion();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CityName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = PartnerName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CustomerLocation();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = HomeOrder();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = IsCall();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = Status();
            await Command.ExecuteNonQueryAsync();

            // S_CUSTOMERINREGION is created before S_GEOTARGET, which calls it for the region
            // filter on every candidate customer.
            Command.CommandText = CustomerInRegion();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CustomerInRoute();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OnLeave();
            await Command.ExecuteNonQueryAsync();

            // NES_USER runs under ONEX.VALIDATESESSION and manages the S_EXUSER logins of a
            // partner. The partner must exist, names are unique within the partner, a nonempty
            // USERID is unique across all partners, and each partner may have only one
            // ADMINISTRATOR 'Y'. With @ID 0 it inserts the user and then writes PASSWORD from
            // ONEX.PASSHASH over the new ID, a fixed default word and CDATE; the hash needs the ID
            // and CDATE, so it can only be written after the insert. Updates repeat the same
            // checks while excluding the row itself, and they leave the password untouched.
            Command.CommandText = NEExUser();
            await Command.ExecuteNonQueryAsync();

            // S_PARTNERLOGIN finds an S_EXUSER by USERID and password hash, and returns its ID,
            // NAME, PARTNER and a new SESSION. It refuses a blocked user, and it refuses
            // single-user mode, meaning any ONEX.OPERATOR row with SINGLEUSER 'Y'. A partner
            // session is a counter kept on the user row: login increments it, stamps LOGIN in
            // local time, clears LOGOUT and derives DATESORT from LOGIN. Example: a user at
            // SESSION 7 logs in and receives 8, so a client still holding 7 now fails validation.
            Command.CommandText = PartnerLogin();
            await Command.ExecuteNonQueryAsync();

            // S_VALIDATEPARTNERSESSION raises unless all of these hold: the user exists, SESSION
            // equals the caller's number, the user is not blocked, no operator holds single-user
            // mode, and LOGOUT is NULL. It opens no transaction. Callers run it inside their own
            // transaction, so its THROW lands in their CATCH and rolls back their work. The tests
            // run in that order, so a mismatched session number is reported before a block.
            Command.CommandText = ValidatePartnerSession();
            await Command.ExecuteNonQueryAsync();

            // S_UPDATEPARTNERPASSWORD validates the partner session first. It then requires the
            // stored hash to match the old password for the same user and session, and only then
            // writes the new hash from ID, ONEX.SUMASCII of the new password and CDATE. A wrong
            // old password and a missing row both raise the same generic message, and nothing is
            // changed.
            Command.CommandText = UpdatePartnerPassword();
            await Command.ExecuteNonQueryAsync();

            // S_PARTNERLOGOUT increments the user's SESSION and stamps LOGOUT in local time, which
            // makes any session number a client still holds invalid. The next S_PARTNERLOGIN
            // increments the counter again and clears LOGOUT. A user id with no row raises the
            // logout error and changes nothing.
            Command.CommandText = PartnerLogOut();
            await Command.ExecuteNonQueryAsync();

            // S_UPDATECUSTOMERBALANCE lets a partner user overwrite BALANCE on the customers of
            // that user's own partner, taking the rows from an S_UPDATETYPE list. The partner is
            // read from a non-blocked S_EXUSER row, and 0 means the user was not found. Each row
            // needs a balance of 0 or more and a customer carrying that PARTNER. One bad row
            // raises and rolls back every row already written in the same call.
            Command.CommandText = UpdateCustomerBalance();
            await Command.ExecuteNonQueryAsync();

            // S_UPDATEPARTNERBALANCE replaces partner stock lines. For each row the item must
            // exist, the batch must exist when BATCH is above 0, and the quantity must not be
            // negative. It deletes the S_STOCK row for that partner, item and batch and, when the
            // quantity is above 0, inserts it again with GETDATE(). A quantity of 0 therefore
            // removes the line, and repeating the same list gives the same stock. S_PARTNERSTOCK
            // later sums these rows.
            Command.CommandText = UpdatePartnerBalance();
            await Command.ExecuteNonQueryAsync();

            // S_LOGIN matches an S_SALESMAN by USERID and password hash, and refuses inactive
            // salespersons and single-user mode. It then inserts an S_SESSION row holding login
            // time, phone flag and coordinates. The new row's ID becomes both the @SESSION output
            // and the salesperson's SESSION column. S_VALIDATESESSION compares against that
            // column, so logging in on another device invalidates the earlier one. Example: a
            // login that creates session row 501 makes calls still carrying 498 fail as expired.
            Command.CommandText = Login();
            await Command.ExecuteNonQueryAsync();

            // S_LOGOUT sets the salesperson's SESSION to 0 and stamps LOGOUT on the matching
            // S_SESSION row. If either update touches no row, it raises and undoes both.
            // Afterwards S_VALIDATESESSION fails for the old number, and S_SAVETRACK silently
            // stops storing points.
            Command.CommandText = LogOut();
            await Command.ExecuteNonQueryAsync();

            // S_VALIDATESESSION raises unless all of these hold: the salesperson exists, the
            // caller's session equals S_SALESMAN.SESSION, no operator holds single-user mode, and
            // the S_SESSION row exists with LOGOUT NULL. It does not look at ACTIVE, so S_CHECKIN,
            // S_CHECKOUT and S_ORDER test ACTIVE separately. Like the partner check, it opens no
            // transaction, and its errors roll back the caller's transaction.
            Command.CommandText = ValidateSession();
            await Command.ExecuteNonQueryAsync();

            // S_GETSNO is created before S_NEWCALL and SR_MESSAGE, the two procedures that draw
            // numbers from it. They pass types 'T' and 'M', which keep separate monthly counters.
            Command.CommandText = GetSNO();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NECity();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = Address();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ETarget();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NEGLocation();
            await Command.ExecuteNonQueryAsync();

            // NES_REGION is created after S_UPLINE, S_TREE and S_ONETL, all of which it calls.
            Command.CommandText = NERegion();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NERoute();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NESalesman();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NEPartner();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NECustomer();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddRemoveRegion();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NECategory();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SRMessage();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = MDelDis();
            await Command.ExecuteNonQueryAsync();

            // For 'C' headers S_UPDATESTATUS accepts D, C, A and L. Cancelling to 'L' is allowed
            // from any status. Otherwise Created 'D' may go only to Committed 'C', 'C' may go to
            // 'A' or back to 'D', 'A' only back to 'C', and 'L' only to 'D'. Moving to 'C' or 'A'
            // also needs at least one S_DETAIL line. Example: an 'A' header set to 'D' fails,
            // while setting it to 'C' passes if it still has lines; a non-partner source still
            // cannot make that change when the customer has a partner.
            Command.CommandText = UpdateStatus();
            await Command.ExecuteNonQueryAsync();

            // A visit passes through these procedures in order. S_NEWCALL creates the header,
            // S_CHECKIN opens it, S_ORDER edits its lines while it is open, S_CHECKOUT closes it,
            // and S_UPDATESTATUS moves its status. Each later step tests the header state that the
            // earlier step left.
            Command.CommandText = NewCall();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = RouteVisit();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SetLeave();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NESlab();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = Settings();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UpdatePassword();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CheckIn();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CheckOut();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SOrder();
            await Command.ExecuteNonQueryAsync();

            // With CBASE 'S', S_COMMISSION drops the per-person rate and uses the slab table.
            // Example: with 'S' slabs at 0, 10000 and 50000 paying 1, 2 and 3 percent, sales of
            // 30000 pick 2 and pay 600, and sales of 9999 pick 1 and pay 99.99; sales below the
            // lowest threshold pay 0. A missing settings row leaves the default rate at 0 and the
            // base at 'P'. With 'G', SALES stays 0 and AMOUNT comes only from item rates.
            Command.CommandText = Commission();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveTrack();
            await Command.ExecuteNonQueryAsync();

            // S_GETTARGET is created after S_UPLINE, which it queries, and before S_READTARGET,
            // which calls it for each row.
            Command.CommandText = GetTarget();
            await Command.ExecuteNonQueryAsync();

            // S_READTARGET counts its range inclusively. DATEDIFF counts day boundaries, so a
            // range from the 1st to the 14th of a month gives 13 plus 1, or 14 days. Achieved
            // figures are filled by inner-join updates, so a salesperson with no matching headers
            // or customers keeps the default 0 rather than NULL.
            Command.CommandText = ReadTarget();
            await Command.ExecuteNonQueryAsync();

            // S_MSGSTAT reads the S_MAILBOX rows that SR_MESSAGE writes, matching SENDER against
            // its salesperson set and RECEIPIENT against its parameter.
            Command.CommandText = MSGStat();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GeoTarget();
            await Command.ExecuteNonQueryAsync();

            // S_BLOCKUSER sets BLOCKED to @BLOCKED, so the same call unblocks with 'N'. Only a
            // partner administrator may call it, no one may block themselves, and only users of
            // the caller's own partner can be changed; a user of another partner is reported as
            // not found. A blocked user then fails both S_PARTNERLOGIN and
            // S_VALIDATEPARTNERSESSION.
            Command.CommandText = BlockUser();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SetImported();
            await Command.ExecuteNonQueryAsync();

            // Always returns true when the method finishes. Every failure surfaces instead as an
            // exception from ExecuteNonQueryAsync, so the result cannot tell a caller which
            // objects exist.
            return true;
        }

        #endregion Creation SQL

        #region Remove SQL

        /// <summary>
        /// Drops most procedures first, then the table-valued and scalar functions, and the two
        /// table types last. SQL Server refuses to drop a table type while a procedure parameter
        /// still uses it, so S_ORDERTYPE and S_UPDATETYPE must come after S_ORDER,
        /// S_UPDATECUSTOMERBALANCE and S_UPDATEPARTNERBALANCE.
        /// </summary>
        public static async Task<bool> RemoveSalesSQLAsync(SqlCommand Command)
        {
            // Each step sets the text from the CommonSQL helper that matches the object's declared
            // kind. The table-valued helper is used for S_GEOTARGET, S_MSGSTAT, S_READTARGET,
            // S_SALESMANTREE, S_FULLTREE, S_REGIONTREE, S_TLFSALESMAN and S_COMMISSION. The inline
            // helper is used for S_TREE, S_UPLINE and S_TLFREGION.
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_SETIMPORTED");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_BLOCKUSER");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SR_MESSAGE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_CITY");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.US_ADDRESS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ES_TARGET");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_GLOCATION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_REGION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_ROUTE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_SALESMAN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_PARTNER");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_CUSTOMER");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_ADDREMOVEREGION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_CATEGORY");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_DELDIS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_UPDATESTATUS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_NEWCALL");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_ROUTEVISIT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_SETLEAVE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_NESLAB");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_SAVESETTING");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_LOGIN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_LOGOUT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_VALIDATESESSION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_UPDATEPASSWORD");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_CHECKIN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_CHECKOUT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_ORDER");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_SAVETRACK");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_UPDATECUSTOMERBALANCE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_UPDATEPARTNERBALANCE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_USER");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_PARTNERLOGIN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_UPDATEPARTNERPASSWORD");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_PARTNERLOGOUT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_VALIDATEPARTNERSESSION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.S_GEOTARGET");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.S_MSGSTAT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.S_READTARGET");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_GETTARGET");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_GETSNO");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.S_SALESMANTREE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.S_FULLTREE");
            await Command.ExecuteNonQueryAsync();          

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_ONETL");
            await Command.ExecuteNonQueryAsync();
            
            // S_TREE and S_UPLINE are dropped after S_GETTARGET, S_ONETL and NES_REGION, which
            // call them.
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.S_TREE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.S_UPLINE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.S_REGIONTREE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_GETSALESMAN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_GETCATEGORY");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_GETREGION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_GETROUTE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.SALESMANATREGION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_PERIOD");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_VOC");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_AMOUNT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_GETCITY");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_CUSTOMERREGION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_CITYNAME");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_PARTNERNAME");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_CUSTOMERLOCATION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_HOMEORDER");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_GETCUSTOMER");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_ISCALL");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_STATUS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_CUSTOMERINREGION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_CUSTOMERINROUTE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_ONLEAVE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.S_TLFSALESMAN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.S_TLFREGION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.S_COMMISSION");
            await Command.ExecuteNonQueryAsync();
            
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_PARTNERSTOCK");
            await Command.ExecuteNonQueryAsync();

            // The table types go last, after every procedure that declares a READONLY parameter of
            // them has been dropped.
            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.S_ORDERTYPE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.S_UPDATETYPE");
            await Command.ExecuteNonQueryAsync();
            
            // Like the creation method, returns true whenever no statement threw.
            return true;
        }

        #endregion Remove SQL

        #region Password Code

        /// <summary>
        /// Folds a password into an int: it weights each UTF-8 byte of the left-padded text by the
        /// factor for its position and adds the products. Example: "abc" pads to seventeen 'w'
        /// characters followed by 'a', 'b' and 'c'. The 'w' bytes (119) times the first seventeen
        /// factors (which total 1088) give 129472, and 97×65 + 98×52 + 99×44 gives 15757, so the
        /// result is 145229. A null Password throws NullReferenceException at PadLeft.
        /// </summary>
        public static int GetPassword(string Password)
        {
            // Holds one weight per position of the 20-character padded text. Indexing with i %
            // factors.Length starts again from the first weight for any byte beyond the twentieth.
            int[] factors = [56, 12, 78, 90, 2, 67, 17, 94, 32, 25, 42, 127, 79, 109, 99, 83, 76, 65, 52, 44];
            // PadLeft only lengthens, so a password of 20 or more characters is used whole and
            // never cut. A shorter one is prefixed with 'w' until it has 20 characters, so "abc"
            // and "wabc" give the same result.
            Password = Password.PadLeft(20, 'w');
            // UTF-8 encodes each non-ASCII character as two to four bytes. The byte array can
            // therefore exceed 20 even for a 20-character string, and byte positions then stop
            // lining up with characters.
            byte[] bytes = Encoding.UTF8.GetBytes(Password);
            int result = 0;
            // Runs from the last byte down to the first; since addition does not depend on order,
            // the direction does not change the result.
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                // Each term is at most 255 × 127 = 32385, so int overflow needs roughly 66,000
                // bytes of input. Beyond that the sum wraps silently under C#'s default unchecked
                // arithmetic.
                result += (bytes[i] * factors[i % factors.Length]);
            }
            return result;
        }

        #endregion

        #region Functions & Procedures

        // Returns Quantity of Stock - SQL ONLY
        public static string PartnerStock()
        {
            // Sums S_STOCK.QUANTITY for one partner and item. A @BATCH above 0 narrows the sum to
            // that batch, while 0 or less counts every batch. SUM over no rows yields NULL, which
            // COALESCE turns into 0, so an item the partner never stocked reads as 0. Example:
            // batches 3 and 4 holding 5 and 2 give 5 for @BATCH 3 and 7 for @BATCH 0.
            return
                "CREATE FUNCTION ONEX.S_PARTNERSTOCK (@PARTNER INT, @GOODS INT, @BATCH INT) RETURNS DECIMAL(18,4) AS " +
                "BEGIN " +
                "  DECLARE @QUANTITY DECIMAL(18,4) = 0; " +
                "  SELECT @QUANTITY = SUM(QUANTITY) FROM ONEX.S_STOCK " +
                "  WHERE PARTNER = @PARTNER AND GOODS = @GOODS AND IIF(@BATCH > 0, IIF(BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y'; " +
                "  SET @QUANTITY = COALESCE(@QUANTITY, 0); " +
                "  RETURN @QUANTITY; " +
                "END;";
        }

        // Set Header [ID] to [IMPORTED]
        public static string SetImported()
        {
            // Checks the session with ONEX.VALIDATESESSION, stamps the reference date and number
            // on ONEX.TRANSINFO row @TRANS, and sets IMPORTED to 'Y' on header @HEADER. Both
            // updates share one serializable transaction. With XACT_ABORT on, any error, including
            // a failed session check, rolls both back before THROW re-raises it. Neither update
            // tests @@ROWCOUNT, so an unknown @TRANS or @HEADER commits without an error. Once
            // IMPORTED is 'Y', S_UPDATESTATUS refuses every further status change on that header.
            return
                "CREATE PROCEDURE ONEX.S_SETIMPORTED (@OPERATOR INT, @SESSION INT, @TRANS INT, @HEADER INT, " +
                "@REFDATE DATETIME, @REFNUMBER VARCHAR(20)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  UPDATE ONEX.TRANSINFO SET REFDATE = @REFDATE, REFNUMBER = @REFNUMBER WHERE TRANS = @TRANS; " +
                "  UPDATE ONEX.S_HEADER SET IMPORTED ='Y' WHERE ID = @HEADER; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Home Orderer
        public static string HomeOrder()
        {
            // Returns 'Y' only when the header exists and its customer has an LACCOUNT above 0. A
            // missing header, a missing customer and an LACCOUNT of 0 all give 'N'. NES_CUSTOMER
            // removes an LACCOUNT from every other customer when it assigns it, so after that
            // procedure each LACCOUNT value marks a single customer.
            return
                "CREATE FUNCTION ONEX.S_HOMEORDER (@HEADER INT) RETURNS CHAR(1) AS " +
                "BEGIN " +
                "  DECLARE @HOME CHAR(1) = 'N'; " +
                "  IF EXISTS (SELECT H.ID FROM ONEX.S_HEADER AS H " +
                "  INNER JOIN ONEX.S_CUSTOMER AS C ON H.CUSTOMER = C.ID WHERE H.ID = @HEADER AND C.LACCOUNT > 0) " +
                "  BEGIN " +
                "    SET @HOME = 'Y'; " +
                "  END; " +
                "  RETURN @HOME; " +
                "END;";
        }

        // Get Customer Location
        public static string CustomerLocation()
        {
            // Returns the customer's LLOCATION. The variable starts NULL and COALESCE replaces it,
            // so an unknown customer or a NULL column gives 0. For customers saved with @SOURCE
            // 'D', NES_CUSTOMER requires a nonzero LLOCATION that exists in ONEX.LOCATION.
            return
                "CREATE FUNCTION ONEX.S_CUSTOMERLOCATION (@CUSTOMER INT) RETURNS INT AS " +
                "BEGIN " +
                "  DECLARE @LOCATION INT; " +
                "  SELECT @LOCATION = LLOCATION FROM ONEX.S_CUSTOMER WHERE ID = @CUSTOMER; " +
                "  SET @LOCATION = COALESCE(@LOCATION, 0); " +
                "  RETURN @LOCATION; " +
                "END;";
        }

        // Get Customer Name
        public static string CustomerName()
        {
            // Creates the lookup as S_GETCUSTOMER. An unknown id or a NULL name returns an empty
            // string rather than NULL, so expressions built from it keep a value. S_GETROUTE,
            // S_GETREGION, S_GETSALESMAN, S_GETCATEGORY, S_PARTNERNAME and S_CITYNAME follow the
            // same pattern.
            return
                "CREATE FUNCTION ONEX.S_GETCUSTOMER (@CUSTOMER INT) RETURNS VARCHAR(100) AS " +
                "BEGIN " +
                "  DECLARE @NAME VARCHAR(100); " +
                "  SELECT @NAME = NAME FROM ONEX.S_CUSTOMER WHERE ID = @CUSTOMER; " +
                "  SET @NAME = COALESCE(@NAME, ''); " +
                "  RETURN @NAME; " +
                "END;";
        }

        // User Block / Unblock
        public static string BlockUser()
        {
            // Create Procedure
            return
                "CREATE PROCEDURE ONEX.S_BLOCKUSER (@OPERATOR INT, @SESSION INT, @USER INT, @BLOCKED CHAR(1)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @PARTNER INT; DECLARE @ADMINISTRATOR CHAR(1); " +
                "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.S_VALIDATEPARTNERSESSION @OPERATOR, @SESSION; " +
                "  SELECT @PARTNER = PARTNER, @ADMINISTRATOR = ADMINISTRATOR FROM ONEX.S_EXUSER WHERE ID = @OPERATOR; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    THROW @ENO, 'Could not read data !', 51; " +
                "  END; " +
                "  IF @ADMINISTRATOR = 'N' " +
                "  BEGIN " +
                "    SET @ERROR = 'Access denied !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @USER = @OPERATOR " +
                "  BEGIN " +
                "    SET @ERROR = 'Can not block oneself !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  UPDATE ONEX.S_EXUSER SET BLOCKED = @BLOCKED WHERE ID = @USER AND PARTNER = @PARTNER; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    THROW @ENO, 'User is not found !', 51; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Customer Location per Radius
        public static string GeoTarget()
        {
            // Lists customers within @RADIUS metres of a point, using SRID 4326 geography, for
            // which STDistance returns metres; the distance is then cast to INT. @OWN 'A' keeps
            // all customers, 'Y' keeps only those with PARTNER 0, and any other value keeps only
            // partner customers. A positive @PARTNER, @ROUTE or @REGION narrows the list further;
            // the region test, through S_CUSTOMERINREGION, also accepts customers in child
            // regions. The inner joins drop customers that lack a 'C' geolocation row or an
            // address. Example: at @RADIUS 1000, a distance of 1000.7 m casts to 1000 and passes.
            return
               "CREATE FUNCTION ONEX.S_GEOTARGET (@REGION INT, @ROUTE INT, @OWN CHAR(1), @PARTNER INT, @LATITUDE DECIMAL(10,8), @LONGITUDE DECIMAL(11,8), @RADIUS INT) " +
               "RETURNS @RESULT TABLE (ID INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', RNAME VARCHAR(100) DEFAULT '', CNAME VARCHAR(100) DEFAULT '', MOBILE VARCHAR(20) DEFAULT '', " +
               "LATITUDE DECIMAL(10,8), LONGITUDE DECIMAL(11,8), DISTANCE INT DEFAULT 0, APPROVED CHAR(1), BLOCKED CHAR(1)) AS " +
               "BEGIN " +
               "  DECLARE @CURRENT GEOGRAPHY = GEOGRAPHY::Point(@LATITUDE, @LONGITUDE, 4326); " +
               "  INSERT INTO @RESULT (ID, NAME, RNAME, MOBILE, CNAME, LATITUDE, LONGITUDE, DISTANCE, APPROVED, BLOCKED) " +
               "  SELECT C.ID, C.NAME, ONEX.S_GETROUTE(C.ROUTE) AS RNAME, A.MOBILE, ONEX.S_CITYNAME(A.CITY) AS CNAME, " +
               "  G.LATITUDE, G.LONGITUDE, " +
               "  CAST(G.GEOLOCATION.STDistance(@CURRENT) AS INT) AS DISTANCE, " +
               "  C.APPROVED, C.BLOCKED " +
               "  FROM ONEX.S_CUSTOMER AS C " +
               "  INNER JOIN ONEX.S_GLOCATION AS G ON G.TYPE = 'C' AND G.ENTITY = C.ID " +
               "  INNER JOIN ONEX.S_ADDRESS AS A ON C.ADDRESS = A.ID " +
               "  WHERE IIF(@OWN != 'A', IIF(@OWN = 'Y', IIF(C.PARTNER = 0, 'Y', 'N'), IIF (C.PARTNER > 0, 'Y', 'N')), 'Y') = 'Y' " +
               "  AND IIF(@PARTNER > 0, IIF(C.PARTNER = @PARTNER, 'Y', 'N'), 'Y') = 'Y' " +
               "  AND IIF(@ROUTE > 0, IIF(C.ROUTE = @ROUTE, 'Y', 'N'), 'Y') = 'Y' " +
               "  AND IIF(@REGION > 0, ONEX.S_CUSTOMERINREGION(C.ID, @REGION), 'Y') = 'Y' " +
               "  AND CAST(G.GEOLOCATION.STDistance(@CURRENT) AS INT) <= @RADIUS; " +
               "  RETURN; " +
               "END; ";
        }

        // Partner Login
        public static string PartnerLogin()
        {
            // Create Procedure
            return
                "CREATE PROCEDURE ONEX.S_PARTNERLOGIN (@USERID VARCHAR(10), @PASSWORD VARCHAR(20), @USER INT OUTPUT, " +
                "@NAME VARCHAR(100) OUTPUT, @SESSION INT OUTPUT, @PARTNER INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @BLOCKED CHAR(1); DECLARE @COUNT INT = 0; " +
                "DECLARE @ENO INT = 99999;  SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  SELECT @USER = ID, @NAME = NAME, @BLOCKED = BLOCKED, @SESSION = SESSION, " +
                "  @PARTNER = PARTNER FROM ONEX.S_EXUSER " +
                "  WHERE USERID = @USERID AND PASSWORD = ONEX.PASSHASH(ID, ONEX.SUMASCII(@PASSWORD), CDATE); " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    THROW @ENO, 'Invalid User ID or Password !', 51; " +
                "  END; " +
                "  IF @BLOCKED = 'Y' " +
                "  BEGIN " +
                "    THROW @ENO, 'Access denied !', 51; " +
                "  END; " +
                "  SELECT @COUNT = COUNT(*) FROM ONEX.OPERATOR WHERE SINGLEUSER = 'Y'; " +
                "  SET @COUNT = COALESCE(@COUNT, 0); " +
                "  IF @COUNT > 0 " +
                "  BEGIN " +
                "    THROW @ENO, 'Data is in Single User Mode !\nContact your Data Administrator.', 51; " +
                "  END; " +
                "  SET @SESSION = @SESSION + 1; " +
                "  UPDATE ONEX.S_EXUSER SET SESSION = @SESSION, LOGIN = ONEX.TOLOCALDATETIME(GETDATE()), LOGOUT = NULL " +
                "  WHERE ID = @USER; " +
                "  UPDATE ONEX.S_EXUSER SET DATESORT = ONEX.GETDATESORT(LOGIN) WHERE ID = @USER; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Validate Partner User Session Procedure
        public static string ValidatePartnerSession()
        {
            // Create Procedure
            return
                "CREATE PROCEDURE ONEX.S_VALIDATEPARTNERSESSION (@USER INT, @CURSESSION INT) AS " +
                "SET NOCOUNT ON; " +
                "DECLARE @SESSION INT; DECLARE @LOGOUT DATETIME; DECLARE @BLOCKED CHAR(1); DECLARE @COUNT INT = 0; " +
                "DECLARE @ENO INT = 99999;" +
                "DECLARE @EMG VARCHAR(200) = 'Current session has expired !' + CHAR(10) + CHAR(13) + " +
                "'Can not update data with this session.' + CHAR(10) + CHAR(13) + 'Please exit application and login again to continue.'; " +
                "SELECT @SESSION = SESSION, @LOGOUT = LOGOUT, @BLOCKED = BLOCKED FROM ONEX.S_EXUSER WHERE ID = @USER; " +
                "IF @@ROWCOUNT = 0 " +
                "BEGIN " +
                "  THROW @ENO, 'User is not found !', 51; " +
                "END; " +
                "IF @SESSION != @CURSESSION " +
                "BEGIN " +
                "  THROW @ENO, @EMG, 51; " +
                "END; " +
                "IF @BLOCKED = 'Y' " +
                "BEGIN " +
                "  THROW @ENO, 'Access denied !', 51; " +
                "END; " +
                "SELECT @COUNT = COUNT(*) FROM ONEX.OPERATOR WHERE SINGLEUSER = 'Y'; " +
                "SET @COUNT = COALESCE(@COUNT, 0); " +
                "IF @COUNT > 0 " +
                "BEGIN " +
                "  THROW @ENO, 'Data is in Single User Mode !\nContact your Data Administrator.', 51; " +
                "END; " +
                "IF @LOGOUT IS NOT NULL " +
                "BEGIN " +
                "  THROW @ENO, @EMG, 51; " +
                "END; " +
                "RETURN; ";
        }

        // Update Partner Users's password
        public static string UpdatePartnerPassword()
        {
            // Create Procedure
            return
                "CREATE PROCEDURE ONEX.S_UPDATEPARTNERPASSWORD (@USER INT, @SESSION INT, @OPASSWORD VARCHAR(20), @NPASSWORD VARCHAR(20)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.S_VALIDATEPARTNERSESSION @USER, @SESSION; " +
                "  IF EXISTS (SELECT ID FROM ONEX.S_EXUSER WHERE ID = @USER " +
                "  AND SESSION = @SESSION AND PASSWORD = ONEX.PASSHASH(ID, ONEX.SUMASCII(@OPASSWORD), CDATE)) " +
                "  BEGIN " +
                "    UPDATE ONEX.S_EXUSER SET PASSWORD = ONEX.PASSHASH(ID, ONEX.SUMASCII(@NPASSWORD), CDATE) " +
                "    WHERE ID = @USER; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    THROW @ENO, 'Could not update password !', 51; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Partner Logout
        public static string PartnerLogOut()
        {
            // Update Session & LOGOUT Procedure
            return
                "CREATE PROCEDURE ONEX.S_PARTNERLOGOUT (@USER INT, @SESSION INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @EMG VARCHAR(100) = 'Could not logout properly !'; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  UPDATE ONEX.S_EXUSER SET SESSION = SESSION + 1, LOGOUT = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @USER; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    THROW @ENO, @EMG, 51; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Create / Update / Deactive Partner-User *
        public static string NEExUser()
        {
            // Create Procedure
            return
                "CREATE PROCEDURE ONEX.NES_USER (@OPERATOR INT, @SESSION INT, @PARTNER INT, @ID INT, " +
                "@NAME VARCHAR(100), @USERID VARCHAR(10), @BLOCKED CHAR(1), @ADMINISTRATOR CHAR(1), @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @T TABLE (ID INT); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  SELECT NAME FROM ONEX.S_PARTNER WHERE ID = @PARTNER; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid Partner !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_EXUSER WHERE PARTNER = @PARTNER AND NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @ADMINISTRATOR = 'Y' " +
                "    BEGIN " +
                "      IF EXISTS (SELECT ID FROM ONEX.S_EXUSER WHERE PARTNER = @PARTNER AND ADMINISTRATOR = 'Y') " +
                "      BEGIN " +
                "        SET @ERROR = 'There can be only one Administrator !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    IF LEN(@USERID) > 0 " +
                "    BEGIN " +
                "      IF EXISTS (SELECT ID FROM ONEX.S_EXUSER WHERE USERID = @USERID) " +
                "      BEGIN " +
                "        SET @ERROR = 'User Id already taken !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    INSERT INTO ONEX.S_EXUSER (PARTNER, NAME, USERID, BLOCKED, ADMINISTRATOR) " +
                "    OUTPUT INSERTED.ID INTO @T VALUES " +
                "    (@PARTNER, @NAME, @USERID, @BLOCKED, @ADMINISTRATOR); " +
                "    SELECT @NID = ID FROM @T; " +
                "    UPDATE ONEX.S_EXUSER SET PASSWORD = ONEX.PASSHASH(ID, ONEX.SUMASCII('salesteam'), CDATE) WHERE ID = @NID; " +
                "  END; " +
				"  ELSE " +
				"  BEGIN " +
				"    SELECT ID FROM ONEX.S_EXUSER WHERE PARTNER = @PARTNER AND NAME = @NAME AND ID != @ID; " +
				"    IF @@ROWCOUNT > 0 " +
				"    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
				"    END; " +
                "    IF @ADMINISTRATOR = 'Y' " +
                "    BEGIN " +
                "      IF EXISTS (SELECT ID FROM ONEX.S_EXUSER WHERE PARTNER = @PARTNER AND ID != @ID AND ADMINISTRATOR = 'Y') " +
                "      BEGIN " +
                "        SET @ERROR = 'There can be only one Administrator !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    IF LEN(@USERID) > 0 " +
                "    BEGIN " +
                "      IF EXISTS (SELECT ID FROM ONEX.S_EXUSER WHERE USERID = @USERID AND ID != @ID) " +
                "      BEGIN " +
                "        SET @ERROR = 'User Id already taken !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
				"    UPDATE ONEX.S_EXUSER SET NAME = @NAME, USERID = @USERID, BLOCKED = @BLOCKED, " +
                "    ADMINISTRATOR = @ADMINISTRATOR WHERE ID = @ID; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Update Balance for partner Customers
        public static string UpdateCustomerBalance()
        {
            // Create Procedure
            return
               "CREATE PROCEDURE ONEX.S_UPDATECUSTOMERBALANCE (@USER INT, @SESSION INT, @LIST ONEX.S_UPDATETYPE READONLY) AS " +
               "SET NOCOUNT ON; SET XACT_ABORT ON; " +
               "DECLARE @PARTNER INT = 0; DECLARE @COUNT INT = 0; DECLARE @COUNTER INT = 0; " +
               "DECLARE @CUSTOMER INT = 0; DECLARE @BALANCE DECIMAL(18,4) = 0; " +
               "DECLARE @ENO INT = 99999; " +
               "DECLARE @ERROR VARCHAR(200); " +
               "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
               "BEGIN TRY " +
               "  BEGIN TRANSACTION; " +
               "  EXEC ONEX.S_VALIDATEPARTNERSESSION @USER, @SESSION; " +
               "  SELECT @PARTNER = PARTNER FROM ONEX.S_EXUSER WHERE ID = @USER AND BLOCKED = 'N'; " +
               "  SET @PARTNER = COALESCE(@PARTNER, 0); " +
               "  IF @PARTNER = 0 " +
               "  BEGIN " +
               "    SET @ERROR = 'The user\ndoes not exist or is blocked !'; " +
               "    THROW @ENO, @ERROR, 51; " +
               "  END; " +
               "  /* BALANCE */ " +
               "  SELECT @COUNT = COUNT(*) FROM @LIST; " +
               "  SET @COUNTER = 0; " +
               "  WHILE @COUNTER < @COUNT " +
               "  BEGIN " +
               "    SET @COUNTER = @COUNTER + 1; " +
               "    SELECT @CUSTOMER = CUSTOMER, @BALANCE = BALANCE FROM @LIST WHERE SNO = @COUNTER; " +
               "    IF @BALANCE < 0 " +
               "    BEGIN " +
               "      SET @ERROR = 'Balance can not be less than zero !'; " +
               "      THROW @ENO, @ERROR, 51; " +
               "    END; " +
               "    SELECT NAME FROM ONEX.S_CUSTOMER WHERE ID = @CUSTOMER AND PARTNER = @PARTNER; " +
               "    IF @@ROWCOUNT = 0 " +
               "    BEGIN " +
               "      SET @ERROR = 'Customer is missing !'; " +
               "      THROW @ENO, @ERROR, 51; " +
               "    END; " +
               "    UPDATE ONEX.S_CUSTOMER SET BALANCE = @BALANCE WHERE ID = @CUSTOMER; " +
               "  END; " +
               "  COMMIT TRANSACTION; " +
               "END TRY BEGIN CATCH " +
               "  IF @@TRANCOUNT > 0 " +
               "  BEGIN " +
               "    ROLLBACK TRANSACTION; " +
               "  END; " +
               "  THROW; " +
               "END CATCH; " +
               "RETURN;";
        }

        // Update Partner Stock
        public static string UpdatePartnerBalance()
        {
            // Create Procedure
            return
               "CREATE PROCEDURE ONEX.S_UPDATEPARTNERBALANCE (@USER INT, @SESSION INT, @LIST ONEX.S_UPDATETYPE READONLY) AS " +
               "SET NOCOUNT ON; SET XACT_ABORT ON; " +
               "DECLARE @PARTNER INT = 0; DECLARE @COUNT INT = 0; DECLARE @COUNTER INT = 0; " +
               "DECLARE @GOODS INT = 0; DECLARE @BATCH INT = 0; DECLARE @QUANTITY DECIMAL(18,4) = 0; " +
               "DECLARE @ENO INT = 99999; " +
               "DECLARE @ERROR VARCHAR(200); " +
               "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
               "BEGIN TRY " +
               "  BEGIN TRANSACTION; " +
               "  EXEC ONEX.S_VALIDATEPARTNERSESSION @USER, @SESSION; " +
               "  SELECT @PARTNER = PARTNER FROM ONEX.S_EXUSER WHERE ID = @USER AND BLOCKED = 'N'; " +
               "  SET @PARTNER = COALESCE(@PARTNER, 0); " +
               "  IF @PARTNER = 0 " +
               "  BEGIN " +
               "    SET @ERROR = 'The user\ndoes not exist or is blocked !'; " +
               "    THROW @ENO, @ERROR, 51; " +
               "  END; " +
               "  /* BALANCE */ " +
               "  SELECT @COUNT = COUNT(*) FROM @LIST; " +
               "  SET @COUNTER = 0; " +
               "  WHILE @COUNTER < @COUNT " +
               "  BEGIN " +
               "    SET @COUNTER = @COUNTER + 1; " +
               "    SELECT @GOODS = GOODS, @BATCH = BATCH, @QUANTITY = QUANTITY FROM @LIST WHERE SNO = @COUNTER; " +
               "    SELECT NAME FROM ONEX.GOODS WHERE ID = @GOODS; " +
               "    IF @@ROWCOUNT = 0 " +
               "    BEGIN " +
               "      SET @ERROR = 'Item is missing !'; " +
               "      THROW @ENO, @ERROR, 51; " +
               "    END; " +
               "    IF @BATCH > 0 " +
               "    BEGIN " +
               "      SELECT NAME FROM ONEX.BATCH WHERE ID = @BATCH; " +
               "      IF @@ROWCOUNT = 0 " +
               "      BEGIN " +
               "        SET @ERROR = 'Batch is missing !'; " +
               "        THROW @ENO, @ERROR, 51; " +
               "      END; " +
               "    END; " +
               "    IF @QUANTITY < 0 " +
               "    BEGIN " +
               "      SET @ERROR = 'Quantity can not be less than zero !'; " +
               "      THROW @ENO, @ERROR, 51; " +
               "    END; " +
               "    DELETE FROM ONEX.S_STOCK WHERE PARTNER = @PARTNER AND GOODS = @GOODS AND BATCH = @BATCH; " +
               "    IF @QUANTITY > 0 " +
               "    BEGIN " +
               "      INSERT INTO ONEX.S_STOCK (PARTNER, GOODS, BATCH, QUANTITY, DATE) VALUES " +
               "      (@PARTNER, @GOODS, @BATCH, @QUANTITY, GETDATE()); " +
               "   END; " +
               "  END; " +
               "  COMMIT TRANSACTION; " +
               "END TRY BEGIN CATCH " +
               "  IF @@TRANCOUNT > 0 " +
               "  BEGIN " +
               "    ROLLBACK TRANSACTION; " +
               "  END; " +
               "  THROW; " +
               "END CATCH; " +
               "RETURN;";
        }

        // M Stat Function
        public static string MSGStat()
        {
            // Counts and totals the messages received by @RECEIPIENT between @FROM and @TO, both
            // ends included, with one row per sender and category. The sender set is built first.
            // A positive @REGION takes its assigned salespersons and zeroes @SALESMAN, so the
            // region wins when both are given. Otherwise a positive @SALESMAN is used alone, and
            // with both at 0 every salesperson is included. The inner join then drops senders
            // without messages in the range, and names are filled in last. Example: region 5 plus
            // salesman 7 reports only region 5's members.
            return
                "CREATE FUNCTION ONEX.S_MSGSTAT(@RECEIPIENT INT, @REGION INT, @SALESMAN INT, @FROM DATETIME, @TO DATETIME) " +
                "RETURNS @RESULT TABLE (SALESMAN INT DEFAULT 0, CATEGORY INT DEFAULT 0, MSGS INT DEFAULT 0, " +
                "AMOUNT DECIMAL(18,4) DEFAULT 0, SLMNAME VARCHAR(100) DEFAULT '', CATNAME VARCHAR(100) DEFAULT '') AS " +
                "BEGIN " +
                "  /* Get Salespersons */ " +
                "  DECLARE @T TABLE (SALESMAN INT DEFAULT 0); " +
                "  IF @REGION > 0 " +
                "  BEGIN " +
                "    SET @SALESMAN = 0; " +
                "    INSERT INTO @T (SALESMAN) SELECT SALESMAN FROM ONEX.S_REGIONSALESMAN WHERE REGION = @REGION; " +
                "  END; " +
                "  IF @SALESMAN > 0 " +
                "  BEGIN " +
                "    INSERT INTO @T (SALESMAN) VALUES (@SALESMAN); " +
                "  END; " +
                "  IF @REGION = 0 AND @SALESMAN = 0 " +
                "  BEGIN " +
                "    INSERT INTO @T (SALESMAN) SELECT ID FROM ONEX.S_SALESMAN; " +
                "  END; " +
                "  /* Get Stats */ " +
                "  INSERT INTO @RESULT (SALESMAN, CATEGORY, MSGS, AMOUNT) " +
                "  SELECT T.SALESMAN, M.CATEGORY, M.MSGS, M.AMOUNT " +
                "  FROM @T AS T INNER JOIN " +
                "  (SELECT SENDER AS SALESMAN, CATEGORY, COUNT(*) AS MSGS, SUM(AMOUNT) AS AMOUNT " +
                "  FROM ONEX.S_MAILBOX WHERE RECEIPIENT = @RECEIPIENT AND DATE >= @FROM AND DATE <= @TO " +
                "  GROUP BY SENDER, CATEGORY) AS M ON T.SALESMAN = M.SALESMAN; " +
                "  UPDATE @RESULT SET SLMNAME = ONEX.S_GETSALESMAN(SALESMAN), CATNAME = ONEX.S_GETCATEGORY(CATEGORY); " +
                "  RETURN; " +
                "END; ";
        }

        // TARGET READ
        public static string ReadTarget()
        {
            // Compares targets with achievements for the salespersons assigned directly to
            // @REGION, narrowed to @SALESMAN when that is nonzero. Each person keeps the target
            // S_GETTARGET picks and is dropped when it returns 0. Orders and amount come from 'C'
            // headers in status 'C', visits from 'O' headers in status 'D', and customers from
            // rows whose LEAD is the person. Targets are scaled by MULT, the range length in days
            // divided by 1, 7 or 30 for 'D', 'W' or any other period. Example: 14 days against a
            // monthly target of 30 visits gives MULT 0.4667 and a scaled target of 14.001.
            return
                "CREATE FUNCTION ONEX.S_READTARGET(@REGION INT, @SALESMAN INT, @FROM DATETIME, @TO DATETIME) " +
                "RETURNS @T TABLE(REGION INT DEFAULT 0, SALESMAN INT DEFAULT 0, TARGET INT DEFAULT 0, PERIOD CHAR(1) DEFAULT 'D', " +
                "VISITS DECIMAL(18,4) DEFAULT 0, ORDERS DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, CUSTOMERS DECIMAL(18,4) DEFAULT 0, " +
                "CVISITS DECIMAL(18,4) DEFAULT 0, CORDERS DECIMAL(18,4) DEFAULT 0, CAMOUNT DECIMAL(18,4) DEFAULT 0, CCUSTOMERS DECIMAL(18,4) DEFAULT 0, " +
                "MULT DECIMAL(18,4) DEFAULT 0) AS " +
                "BEGIN " +
                "  DECLARE @DAYS INT = 0; " +
                "  SET @DAYS = (DATEDIFF(day, @FROM, @TO) + 1); " +
                "  /* Get Salespersons */ " +
                "  INSERT INTO @T (REGION, SALESMAN) " +
                "  SELECT REGION, SALESMAN FROM ONEX.S_REGIONSALESMAN WHERE REGION = @REGION; " +
                "  IF @SALESMAN != 0 " +
                "  BEGIN " +
                "    DELETE FROM @T WHERE SALESMAN != @SALESMAN; " +
                "  END; " +
                "  /* Get Targets */ " +
                "  UPDATE @T SET TARGET = ONEX.S_GETTARGET(REGION, SALESMAN); " +
                "  DELETE FROM @T WHERE TARGET = 0; " +
                "  UPDATE T SET T.PERIOD = TT.PERIOD, T.VISITS = TT.VISITS, T.ORDERS = TT.ORDERS,  T.AMOUNT = TT.AMOUNT, T.CUSTOMERS = TT.CUSTOMERS FROM @T AS T " +
                "  INNER JOIN ONEX.S_TARGET AS TT ON T.TARGET = TT.ID; " +
                "  /* Get Orders */ " +
                "  UPDATE T SET T.CORDERS = H.ORDERS, T.CAMOUNT = H.AMOUNT " +
                "  FROM @T AS T INNER JOIN (SELECT SALESMAN, COUNT(*) AS ORDERS, SUM(AMOUNT) AS AMOUNT " +
                "  FROM ONEX.S_HEADER WHERE TYPE = 'C' AND STATUS = 'C' AND DATE >= @FROM AND DATE <= @TO " +
                "  GROUP BY SALESMAN) AS H ON T.SALESMAN = H.SALESMAN; " +
                "  /* Get Visits */ " +
                "  UPDATE T SET T.CVISITS = H.VISITS " +
                "  FROM @T AS T INNER JOIN (SELECT SALESMAN, COUNT(*) AS VISITS " +
                "  FROM ONEX.S_HEADER WHERE TYPE = 'O' AND STATUS = 'D' AND DATE >= @FROM AND DATE <= @TO " +
                "  GROUP BY SALESMAN) AS H ON T.SALESMAN = H.SALESMAN; " +
                "  /* Get Customers */ " +
                "  UPDATE T SET T.CCUSTOMERS = C.CUSTOMERS " +
                "  FROM @T AS T INNER JOIN (SELECT LEAD AS SALESMAN, COUNT(*) AS CUSTOMERS " +
                "  FROM ONEX.S_CUSTOMER WHERE LEAD > 0 AND CDATE >= @FROM AND CDATE <= @TO " +
                "  GROUP BY LEAD) AS C ON T.SALESMAN = C.SALESMAN; " +
                "  /* Scaling */ " +
                "  UPDATE @T SET MULT =  CAST((@DAYS / IIF(PERIOD = 'D', 1.0, IIF(PERIOD = 'W', 7.0, 30.0))) AS DECIMAL(18,4)); " +
                "  UPDATE @T SET VISITS = VISITS * MULT, ORDERS = ORDERS * MULT, AMOUNT = AMOUNT * MULT, CUSTOMERS = CUSTOMERS * MULT; " +
                "  RETURN; " +
                "END; ";
        }

        // Function returns Target ID
        public static string GetTarget()
        {
            // Picks the target that applies to a salesperson in a region, ignoring REX 'Y' rows.
            // An exact row for the region and salesperson wins. Otherwise S_UPLINE walks from the
            // region itself upward, and the region-wide row (SALESMAN 0) at the lowest LEVEL,
            // which is the nearest, is taken. Example: for salesperson 9 in region 12 under parent
            // 4, with no (12, 9) row, a (12, 0) row beats a (4, 0) row because 12 sits at LEVEL 1.
            // Returns 0 when nothing matches.
            return
                "CREATE FUNCTION ONEX.S_GETTARGET (@REGION INT, @SALESMAN INT) RETURNS INT AS " +
                "BEGIN " +
                "  DECLARE @TARGET INT = 0; " +
                "  SELECT @TARGET = COALESCE((SELECT ID FROM ONEX.S_TARGET " +
                "  WHERE REX = 'N' AND REGION = @REGION AND SALESMAN = @SALESMAN), 0); " +
                "  IF @TARGET = 0 " +
                "  BEGIN " +
                "    SELECT @TARGET = COALESCE((SELECT TOP(1) T.ID FROM ONEX.S_UPLINE(@REGION) AS U " +
                "    INNER JOIN ONEX.S_TARGET AS T ON T.REGION = U.ID AND T.SALESMAN = 0 " +
                "    WHERE T.REX = 'N' ORDER BY U.LEVEL ASC), 0); " +
                "  END; " +
                "  RETURN @TARGET; " +
                "END;";
        }

        // Save GPS location Salespersons
        public static string SaveTrack()
        {
            // Records one GPS point for the salesperson and copies it into the LATITUDE and
            // LONGITUDE kept on S_SALESMAN. Unlike S_CHECKIN and S_ORDER, it never calls
            // S_VALIDATESESSION and never raises for a bad session. Single-user mode, a closed or
            // unknown S_SESSION row, a session that is not the salesperson's current one, or an
            // inactive salesperson each make it commit without writing anything. Only database
            // errors reach the CATCH, so callers get no sign that a point was discarded.
            return
                "CREATE PROCEDURE ONEX.S_SAVETRACK (@OPERATOR INT, @SESSION INT, @LATITUDE DECIMAL(10,8), @LONGITUDE DECIMAL(11,8), @DISTANCE DECIMAL(18,4)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF (SELECT COALESCE(COUNT(*), 0) FROM ONEX.OPERATOR WHERE SINGLEUSER = 'Y') = 0 " +
                "  BEGIN " +
                "    IF EXISTS (SELECT ID FROM ONEX.S_SESSION WHERE ID = @SESSION AND LOGOUT IS NULL) " +
                "    BEGIN " +
                "      IF EXISTS (SELECT ID FROM ONEX.S_SALESMAN WHERE ID = @OPERATOR AND SESSION = @SESSION AND ACTIVE = 'Y') " +
                "      BEGIN " +
                "        INSERT INTO ONEX.S_TRACK (SALESMAN, SESSION, DATE, LATITUDE, LONGITUDE, DISTANCE) VALUES " +
                "        (@OPERATOR, @SESSION, ONEX.TOLOCALDATETIME(GETDATE()), @LATITUDE, @LONGITUDE, @DISTANCE); " +
                "        UPDATE ONEX.S_SALESMAN SET LATITUDE = @LATITUDE, LONGITUDE = @LONGITUDE WHERE ID = @OPERATOR; " +
                "      END; " +
                "    END; " +
                "  END;" +
           		"  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Commission
        public static string Commission()
        {
            // Reports commission per salesperson up to @DATE, choosing people as S_MSGSTAT does:
            // region members, one salesperson, or everyone. Only 'C' headers in status 'A' count,
            // dated after the person's NEWDATE (exclusive) and up to @DATE (inclusive). A NULL
            // NEWDATE becomes a fixed early date, so all history counts. With CBASE 'G', each
            // non-free line adds (QUANTITY × PRICE − DISCOUNT) × item SALESCOMMISSION / 100. Other
            // bases total header AMOUNT into SALES and pay SALES × rate / 100. The rate is the
            // person's COMMISSION, the settings default when that is 0, or a slab rate for 'S'.
            return
                "CREATE FUNCTION ONEX.S_COMMISSION(@REGION INT, @SALESMAN INT, @DATE DATETIME) RETURNS @RESULT TABLE(SALESMAN INT DEFAULT 0, " +
                "NAME VARCHAR(100) DEFAULT '', ACTIVE CHAR(1) DEFAULT 'Y', COMMISSION DECIMAL(18,4) DEFAULT 0, NEWDATE DATETIME, SALES DECIMAL(18,4) DEFAULT 0, " +
                "AMOUNT DECIMAL(18,4) DEFAULT 0) AS " +
                "BEGIN " +
                "  DECLARE @COMMISSION DECIMAL(18,4); " +
                "  DECLARE @BASE CHAR(1); " +
                "  SELECT @COMMISSION = COMMISSION, @BASE = CBASE FROM ONEX.S_SETTING WHERE ID = 1; " +
                "  SET @COMMISSION = COALESCE(@COMMISSION, 0); " +
                "  SET @BASE = COALESCE(@BASE, 'P'); " +
                "  DECLARE @SLAB TABLE (ID INT DEFAULT 0, RATE DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0); " +
                "  INSERT INTO @SLAB (ID, RATE, AMOUNT) SELECT ID, RATE, AMOUNT FROM ONEX.S_SLAB WHERE TYPE = 'S' ORDER BY AMOUNT; " +
                "  IF @REGION > 0 " +
                "  BEGIN " +
                "    SET @SALESMAN = 0; " +
                "    INSERT INTO @RESULT (SALESMAN, NAME, ACTIVE, COMMISSION, NEWDATE) " +
                "    SELECT S.ID, S.NAME, S.ACTIVE, S.COMMISSION, S.NEWDATE FROM ONEX.S_REGIONSALESMAN AS RS " +
                "    INNER JOIN ONEX.S_SALESMAN AS S ON RS.SALESMAN = S.ID " +
                "    WHERE RS.REGION = @REGION; " +
                "  END; " +
                "  IF @SALESMAN > 0 " +
                "  BEGIN " +
                "    INSERT INTO @RESULT (SALESMAN, NAME, ACTIVE, COMMISSION, NEWDATE) " +
                "    SELECT ID, NAME, ACTIVE, COMMISSION, NEWDATE FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN; " +
                "  END; " +
                "  IF @REGION = 0 AND @SALESMAN = 0 " +
                "  BEGIN " +
                "    INSERT INTO @RESULT (SALESMAN, NAME, ACTIVE, COMMISSION, NEWDATE) " +
                "    SELECT ID, NAME, ACTIVE, COMMISSION, NEWDATE FROM ONEX.S_SALESMAN; " +
                "  END; " +
                "  UPDATE @RESULT SET COMMISSION = @COMMISSION WHERE COMMISSION = 0; " +
                "  UPDATE @RESULT SET NEWDATE = '2000-01-01' WHERE NEWDATE IS NULL; " +
                "  IF @BASE != 'G' " +
                "  BEGIN " +
                "    UPDATE S " +
                "    SET S.SALES = COALESCE((SELECT SUM(H.AMOUNT) " +
                "    FROM ONEX.S_HEADER AS H WHERE H.SALESMAN = S.SALESMAN AND H.TYPE = 'C' AND H.STATUS = 'A' " +
                "    AND H.DATE > S.NEWDATE AND H.DATE <= @DATE), 0) " +
                "    FROM @RESULT AS S; " +
                "    IF @BASE = 'S' " +
                "    BEGIN " +
                "      UPDATE @RESULT SET COMMISSION = 0; " +
                "      UPDATE S " +
                "      SET S.COMMISSION = COALESCE((SELECT TOP(1) RATE FROM @SLAB AS B WHERE B.AMOUNT <= S.SALES " +
                "      ORDER BY B.AMOUNT DESC), 0) " +
                "      FROM @RESULT S; " +
                "   END; " +
                "    UPDATE @RESULT SET AMOUNT = ((SALES * COMMISSION) / 100); " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    UPDATE S " +
                "    SET S.AMOUNT = COALESCE((SELECT SUM((((D.QUANTITY * D.PRICE) - D.DISCOUNT) * G.SALESCOMMISSION) / 100) " +
                "    FROM ONEX.S_HEADER AS H " +
                "    INNER JOIN ONEX.S_DETAIL AS D ON D.HEADER = H.ID " +
                "    INNER JOIN ONEX.GOODS AS G ON D.GOODS = G.ID " +
                "    WHERE H.SALESMAN = S.SALESMAN AND H.TYPE = 'C' AND H.STATUS = 'A' " +
                "    AND H.DATE > S.NEWDATE AND H.DATE <= @DATE AND D.FREE = 'N'), 0) " +
                "    FROM @RESULT AS S; " +
                "  END; " +
                "  RETURN; " +
                "END; ";
        }

        // Update Stock Type
        public static string UpdateType()
        {
            // Defines the row shape shared by S_UPDATECUSTOMERBALANCE, which reads CUSTOMER and
            // BALANCE, and S_UPDATEPARTNERBALANCE, which reads GOODS, BATCH and QUANTITY. SNO must
            // run 1, 2, … n with no gaps or repeats. Both procedures loop a counter from 1 to the
            // row count and fetch the row WHERE SNO equals the counter. A missing number matches
            // no row, so the variables keep the previous row's values.
            return
                "CREATE TYPE ONEX.S_UPDATETYPE AS TABLE (SNO INT, CUSTOMER INT, GOODS INT, BATCH INT, QUANTITY DECIMAL(18,4), BALANCE DECIMAL(18,4)); ";
        }

        // Order Product Type
        public static string SOrderType()
        {
            // Defines the detail-line shape that S_ORDER takes as @DETAIL, under the same 1..n
            // rule for SNO. FREE 'N' lines add (QUANTITY × PRICE) − DISCOUNT to the header amount,
            // free lines add nothing, and TAX is stored but never added. NOTES becomes an empty
            // string when an insert into the type omits it.
            return
                "CREATE TYPE ONEX.S_ORDERTYPE AS TABLE (SNO INT, GOODS INT, BATCH INT, QUANTITY DECIMAL(18,4), FREE CHAR(1), PRICE DECIMAL(18,4), " +
                "DISCOUNT DECIMAL(18,4), TAX DECIMAL(18,4), NOTES VARCHAR(100) DEFAULT ''); ";
        }

        // Order
        public static string SOrder()
        {
            // Replaces the whole item list of a sales-call header and recomputes its AMOUNT. The
            // header must be type 'C', belong to the calling salesperson, be checked in but not
            // out, and be in status 'D'. The old lines are deleted first, so every call is a full
            // rewrite, and an empty @DETAIL leaves no lines and AMOUNT 0. Each line needs a
            // positive quantity and price, an existing item, and, when BATCH is above 0, a batch
            // of that item. Example: 2 × 50 less 10, plus a free 1 × 20, gives AMOUNT 90.
            return
                "CREATE PROCEDURE ONEX.S_ORDER (@OPERATOR INT, @SESSION INT, @ID INT, @DETAIL S_ORDERTYPE READONLY) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @COUNT INT = 0; DECLARE @COUNTER INT = 0; " +
                "DECLARE @GOODS INT = 0; DECLARE @BATCH INT = 0; DECLARE @QUANTITY DECIMAL(18,4) = 0; DECLARE @FREE CHAR(1) = 'N'; " +
                "DECLARE @PRICE DECIMAL(18,4) = 0; DECLARE @DISCOUNT DECIMAL(18,4) = 0; DECLARE @TAX DECIMAL(18,4) = 0; DECLARE @NOTES VARCHAR(100); " +
                "DECLARE @AMOUNT DECIMAL(18,4) = 0; " +
                "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF NOT EXISTS (SELECT ID FROM ONEX.S_SALESMAN WHERE ID = @OPERATOR AND ACTIVE = 'Y') " +
                "  BEGIN " +
                "    SET @ERROR = 'The user\ndoes not exist or is inactive !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF NOT EXISTS (SELECT ID FROM ONEX.S_HEADER WHERE ID = @ID AND TYPE = 'C' AND SALESMAN = @OPERATOR AND " +
                "  CHECKIN IS NOT NULL AND CHECKOUT IS NULL AND STATUS = 'D') " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid field visit\nor status is not Created\nor not checked in or already checked out !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  DELETE FROM ONEX.S_DETAIL WHERE HEADER = @ID; " +
                "  /* DETAILS */ " +
                "  SELECT @COUNT = COUNT(*) FROM @DETAIL; " +
                "  SET @COUNTER = 0; " +
                "  WHILE @COUNTER < @COUNT " +
                "  BEGIN " +
                "    SET @COUNTER = @COUNTER + 1; " +
                "    SELECT @GOODS = GOODS, @BATCH = BATCH, @QUANTITY = QUANTITY, @FREE = FREE, @PRICE = PRICE, @DISCOUNT = DISCOUNT, " +
                "       @TAX = TAX, @NOTES = NOTES FROM @DETAIL WHERE SNO = @COUNTER; " +
                "    IF @QUANTITY <= 0 OR @PRICE <= 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Quantity and price must be greater than zero !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    SELECT NAME FROM ONEX.GOODS WHERE ID = @GOODS; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Item is missing !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @BATCH > 0 " +
                "    BEGIN " +
                "      SELECT NAME FROM ONEX.BATCH WHERE ID = @BATCH AND GOODS = @GOODS; " +
                "      IF @@ROWCOUNT = 0 " +
                "      BEGIN " +
                "        SET @ERROR = 'Item Batch is missing !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    IF @FREE = 'N' " +
                "    BEGIN " +
                "       SET @AMOUNT = @AMOUNT + (@QUANTITY * @PRICE) - @DISCOUNT; " +
                "    END; " +
                "    INSERT INTO ONEX.S_DETAIL (HEADER, GOODS, BATCH, QUANTITY, FREE, PRICE, DISCOUNT, TAX, NOTES) VALUES " +
                "    (@ID, @GOODS, @BATCH, @QUANTITY, @FREE, @PRICE, @DISCOUNT, @TAX, @NOTES); " +
               "  END; " +
                "  UPDATE ONEX.S_HEADER SET AMOUNT = @AMOUNT WHERE ID = @ID; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Check In
        public static string CheckIn()
        {
            // Starts the visit on header @ID, which must belong to the salesperson, be in status
            // 'D' and not yet be checked in. With @PHONE 'N' and a GEOFENCE above 0 in settings
            // row 1, the point must lie within GEOFENCE metres of the customer's 'C' geolocation.
            // A customer without that row leaves the distance NULL, read as 0, so the check
            // passes, and @PHONE 'Y' skips it. Example: a fence of 200 against a distance of 350
            // fails, showing both numbers. It then stamps CHECKIN, PHONE and SESSION, stores the
            // point as a linked S_GVISIT row, and updates the salesperson's position.
            return
                "CREATE PROCEDURE ONEX.S_CHECKIN (@OPERATOR INT, @SESSION INT, @ID INT, @PHONE CHAR(1), @LATITUDE DECIMAL(10,8), @LONGITUDE DECIMAL(11,8)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @STATUS CHAR(1); DECLARE @GVISIT INT; DECLARE @T TABLE (ID INT); DECLARE @CUSTOMER INT; DECLARE @GEOFENCE INT; DECLARE @DISTANCE INT;" +
                "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF NOT EXISTS (SELECT ID FROM ONEX.S_SALESMAN WHERE ID = @OPERATOR AND ACTIVE = 'Y') " +
                "  BEGIN " +
                "    SET @ERROR = 'The user\ndoes not exist or is inactive !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF NOT EXISTS (SELECT ID FROM ONEX.S_HEADER WHERE ID = @ID AND SALESMAN = @OPERATOR AND CHECKIN IS NULL) " +
                "  BEGIN " +
                "    SET @ERROR = 'The selected field visit\ndoes not exist or is already checked in !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  SELECT @CUSTOMER = CUSTOMER, @STATUS = STATUS FROM ONEX.S_HEADER WHERE ID = @ID; " +
                "  IF @STATUS != 'D' " +
                "  BEGIN " +
                "    SET @ERROR = 'Field visit status must be Created to check-in !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @PHONE = 'N' " +
                "  BEGIN " +
                "    SELECT @GEOFENCE = GEOFENCE FROM ONEX.S_SETTING WHERE ID = 1; " +
                "    SET @GEOFENCE = COALESCE(@GEOFENCE, 0); " +
                "    IF @GEOFENCE > 0 " +
                "    BEGIN " +
                "      DECLARE @CURRENT GEOGRAPHY = GEOGRAPHY::Point(@LATITUDE, @LONGITUDE, 4326); " +
                "      SELECT @DISTANCE = CAST(GEOLOCATION.STDistance(@CURRENT) AS INT) " +
                "      FROM ONEX.S_GLOCATION WHERE TYPE = 'C' AND ENTITY = @CUSTOMER; " +
                "      SET @DISTANCE = COALESCE(@DISTANCE, 0); " +
                "      IF @DISTANCE > @GEOFENCE " +
                "      BEGIN " +
                "        SET @ERROR = 'Must check in within ' + LTRIM(RTRIM(STR(@GEOFENCE))) + " +
                "        ' meters !\n(Distance ' +  LTRIM(RTRIM(STR(@DISTANCE))) + ')'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "  END;" +
                "  UPDATE ONEX.S_HEADER SET CHECKIN = ONEX.TOLOCALDATETIME(GETDATE()), PHONE = @PHONE, " +
                "  SESSION = @SESSION WHERE ID = @ID; " +
                "  INSERT INTO ONEX.S_GVISIT (LATITUDE, LONGITUDE) OUTPUT INSERTED.ID INTO @T VALUES (@LATITUDE, @LONGITUDE); " +
                "  SELECT @GVISIT = ID FROM @T; " +
                "  UPDATE ONEX.S_HEADER SET GVISIT = @GVISIT WHERE ID = @ID; " +
                "  UPDATE ONEX.S_SALESMAN SET LATITUDE = @LATITUDE, LONGITUDE = @LONGITUDE WHERE ID = @OPERATOR;" +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Check Out
        public static string CheckOut()
        {
            // Ends the visit by stamping CHECKOUT on a header that the salesperson owns, that is
            // checked in and that is not yet checked out. Unlike S_CHECKIN it ignores STATUS.
            // Afterwards S_ORDER refuses to edit the lines and S_UPDATESTATUS refuses to change an
            // 'O' header, while 'C' headers can still change status.
            return
                "CREATE PROCEDURE ONEX.S_CHECKOUT (@OPERATOR INT, @SESSION INT, @ID INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF NOT EXISTS (SELECT ID FROM ONEX.S_SALESMAN WHERE ID = @OPERATOR AND ACTIVE = 'Y') " +
                "  BEGIN " +
                "    SET @ERROR = 'The user\ndoes not exist or is inactive !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF NOT EXISTS (SELECT ID FROM ONEX.S_HEADER WHERE ID = @ID AND SALESMAN = @OPERATOR AND CHECKIN IS NOT NULL AND CHECKOUT IS NULL) " +
                "  BEGIN " +
                "    SET @ERROR = 'The user is not checked in\nor is already checked out !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  UPDATE ONEX.S_HEADER SET CHECKOUT = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @ID; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Salesman on Leave
        public static string OnLeave()
        {
            // Returns 'Y' when S_LEAVE holds a row for the salesperson whose DATE equals @DATE
            // exactly. DATETIME values are compared whole, so a @DATE carrying a time of day
            // matches only a leave stored with that same time. S_SETLEAVE, S_ROUTEVISIT and
            // S_NEWCALL test leave with the same equality.
            return
                "CREATE FUNCTION ONEX.S_ONLEAVE (@SALESMAN INT, @DATE DATETIME) RETURNS CHAR(1) AS " +
                "BEGIN " +
                "  DECLARE @LEAVE CHAR(1) = 'N'; " +
                "  IF EXISTS (SELECT ID FROM ONEX.S_LEAVE WHERE SALESMAN = @SALESMAN AND DATE = @DATE) " +
                "  BEGIN " +
                "    SET @LEAVE = 'Y'; " +
                "  END; " +
                "  RETURN @LEAVE; " +
                "END;";
        }

        // Update Password
        public static string UpdatePassword()
        {
            // Changes a salesperson's password after S_VALIDATESESSION passes and the old password
            // checks out. The stored value must equal ONEX.PASSHASH of the row's ID, ONEX.SUMASCII
            // of @OPASSWORD and the row's CDATE, and the new value is built the same way from
            // @NPASSWORD. A wrong old password and an unknown salesperson raise the same message,
            // and nothing is changed.
            return
                "CREATE PROCEDURE ONEX.S_UPDATEPASSWORD (@SALESMAN INT, @SESSION INT, @OPASSWORD VARCHAR(20), @NPASSWORD VARCHAR(20)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.S_VALIDATESESSION @SALESMAN, @SESSION; " +
                "  IF EXISTS (SELECT ID FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN " +
                "  AND SESSION = @SESSION AND PASSWORD = ONEX.PASSHASH(ID, ONEX.SUMASCII(@OPASSWORD), CDATE)) " +
                "  BEGIN " +
                "    UPDATE ONEX.S_SALESMAN SET PASSWORD = ONEX.PASSHASH(ID, ONEX.SUMASCII(@NPASSWORD), CDATE) " +
                "    WHERE ID = @SALESMAN; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    THROW @ENO, 'Could not update password !', 51; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Salesperson Login
        public static string Login()
        {
            // Create Procedure
            return 
                "CREATE PROCEDURE ONEX.S_LOGIN (@USERID VARCHAR(10), @PASSWORD VARCHAR(20), @PHONE CHAR(1), @LATITUDE DECIMAL(10,8), " +
                "@LONGITUDE DECIMAL(11,8), @SALESMAN INT OUTPUT, @NAME VARCHAR(100) OUTPUT, @SESSION INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @COUNT INT = 0; DECLARE @T TABLE (ID INT); DECLARE @ACTIVE CHAR(1); " +
                "DECLARE @ENO INT = 99999; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  SELECT @SALESMAN = ID, @NAME = NAME, @ACTIVE = ACTIVE, @SESSION = SESSION FROM ONEX.S_SALESMAN " +
                "  WHERE USERID = @USERID AND " +
                "  PASSWORD = ONEX.PASSHASH(ID, ONEX.SUMASCII(@PASSWORD), CDATE); " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    THROW @ENO, 'Invalid User ID or Password !', 51; " +
                "  END; " +
                "  IF @ACTIVE = 'N' " +
                "  BEGIN " +
                "    THROW @ENO, 'Access denied !', 51; " +
                "  END; " +
                "  SELECT @COUNT = COUNT(*) FROM ONEX.OPERATOR WHERE SINGLEUSER = 'Y'; " +
                "  SET @COUNT = COALESCE(@COUNT, 0); " +
                "  IF @COUNT > 0 " +
                "  BEGIN " +
                "    THROW @ENO, 'Data is in Single User Mode !\nContact your Data Administrator.', 51; " +
                "  END; " +
                "  INSERT INTO ONEX.S_SESSION (SALESMAN, LOGIN, PHONE, LATITUDE, LONGITUDE) OUTPUT INSERTED.ID INTO @T VALUES " +
                "  (@SALESMAN, ONEX.TOLOCALDATETIME(GETDATE()), @PHONE, @LATITUDE, @LONGITUDE); " +
                "  SELECT @SESSION = ID FROM @T; " +
                "  UPDATE ONEX.S_SESSION SET DATESORT = ONEX.GETDATESORT(LOGIN) WHERE ID = @SESSION; " +
                "  UPDATE ONEX.S_SALESMAN SET SESSION = @SESSION WHERE ID = @SALESMAN; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Salespersont Logout
        public static string LogOut()
        {
            // Update Session & LOGOUT Procedure
            return
                "CREATE PROCEDURE ONEX.S_LOGOUT (@SALESMAN INT, @SESSION INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @EMG VARCHAR(100) = 'Could not logout properly !'; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  UPDATE ONEX.S_SALESMAN SET SESSION = 0 WHERE ID = @SALESMAN; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    THROW @ENO, @EMG, 51; " +
                "  END; " +
                "  UPDATE ONEX.S_SESSION SET LOGOUT = ONEX.TOLOCALDATETIME(GETDATE()) WHERE SALESMAN = @SALESMAN AND ID = @SESSION; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    THROW @ENO, @EMG, 51; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Validate Salesperson Session Procedure
        public static string ValidateSession()
        {
            // Create Procedure
            return
                "CREATE PROCEDURE ONEX.S_VALIDATESESSION (@SALESMAN INT, @CURSESSION INT) AS " +
                "SET NOCOUNT ON; DECLARE @SESSION INT; DECLARE @LOGOUT DATETIME; DECLARE @COUNT INT = 0; " +
                "DECLARE @ENO INT = 99999;" +
                "DECLARE @EMG VARCHAR(200) = 'Current session has expired !' + CHAR(10) + CHAR(13) + " +
                "'Can not update data with this session.' + CHAR(10) + CHAR(13) + 'Please exit application and login again to continue.'; " +
                "SELECT @SESSION = SESSION FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN; " +
                "IF @@ROWCOUNT = 0 " +
                "BEGIN " +
                "  THROW @ENO, 'User is not found !', 51; " +
                "END; " +
                "IF @SESSION != @CURSESSION " +
                "BEGIN " +
                "  THROW @ENO, @EMG, 51; " +
                "END; " +
                "SELECT @COUNT = COUNT(*) FROM ONEX.OPERATOR WHERE SINGLEUSER = 'Y'; " +
                "SET @COUNT = COALESCE(@COUNT, 0); " +
                "IF @COUNT > 0 " +
                "BEGIN " +
                "  THROW @ENO, 'Data is in Single User Mode !\nContact your Data Administrator.', 51; " +
                "END; " +
                "SELECT @LOGOUT = LOGOUT FROM ONEX.S_SESSION WHERE ID = @SESSION; " +
                "IF @@ROWCOUNT = 0 " +
                "BEGIN " +
                "  THROW @ENO, @EMG, 51; " +
                "END; " +
                "IF @LOGOUT IS NOT NULL " +
                "BEGIN " +
                "  THROW @ENO, @EMG, 51; " +
                "END; " +
                "RETURN; ";
        }

        // Save Settings
        public static string Settings()
        {
            // Overwrites settings row ID 1 after ONEX.VALIDATESESSION passes. S_COMMISSION reads
            // COMMISSION and CBASE from that row, and S_CHECKIN reads GEOFENCE from it. This
            // procedure never inserts the row, so if row 1 is absent the update touches nothing
            // and still commits. A GEOFENCE of 0 turns the check-in fence off.
            return
                "CREATE PROCEDURE ONEX.S_SAVESETTING (@OPERATOR INT, @SESSION INT, @CBASE CHAR(1), @DBASE CHAR(1), @COMMISSION DECIMAL(18,4), " +
                "@DISCOUNT DECIMAL(18,4), @GEOFENCE INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  UPDATE ONEX.S_SETTING SET CBASE = @CBASE, DBASE = @DBASE, COMMISSION = @COMMISSION, " +
                "  DISCOUNT = @DISCOUNT, GEOFENCE = @GEOFENCE WHERE ID = 1; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Slab Type, Add / Remove
        public static string NESlab()
        {
            // With @ACTION 'D' it removes slab @ID. Any other action upserts by TYPE and AMOUNT:
            // it deletes the row with that threshold and then inserts the new rate, so saves
            // through this procedure keep one rate per threshold for each type. S_COMMISSION reads
            // the type 'S' slabs. Example: saving ('S', 10000, 2.5) over an existing ('S', 10000,
            // 2) leaves only 2.5, under a new ID.
            return
                "CREATE PROCEDURE ONEX.S_NESLAB (@OPERATOR INT, @SESSION INT, @ACTION CHAR(1), @TYPE CHAR(1), @ID INT, @AMOUNT DECIMAL(18,4), " +
                "@RATE DECIMAL(18,4)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @ACTION = 'D' " +
                "  BEGIN " +
                "    DELETE FROM ONEX.S_SLAB WHERE ID = @ID; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    DELETE FROM ONEX.S_SLAB WHERE TYPE = @TYPE AND AMOUNT = @AMOUNT; " +
                "    INSERT INTO ONEX.S_SLAB (TYPE, AMOUNT, RATE) VALUES (@TYPE, @AMOUNT, @RATE); " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Salesman Leave
        public static string SetLeave()
        {
            // Toggles a leave day: an existing S_LEAVE row for the salesperson and exact @DATE is
            // deleted, and otherwise a row is added with @DESCRIPTION. Adding is refused while a
            // route visit or a sales-call header exists for that salesperson on that date;
            // S_ROUTEVISIT and S_NEWCALL refuse the reverse case. @SOURCE 'D' validates through
            // ONEX.VALIDATESESSION, and any other value through S_VALIDATESESSION, as in the other
            // @SOURCE procedures.
            return
                "CREATE PROCEDURE ONEX.S_SETLEAVE (@OPERATOR INT, @SESSION INT, @SOURCE CHAR(1), @SALESMAN INT, @DATE DATETIME, " +
                "@DESCRIPTION VARCHAR(100)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  IF EXISTS (SELECT ID FROM ONEX.S_LEAVE WHERE SALESMAN = @SALESMAN AND DATE = @DATE) " +
                "  BEGIN " +
                "    DELETE FROM ONEX.S_LEAVE WHERE SALESMAN = @SALESMAN AND DATE = @DATE; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    IF EXISTS (SELECT ID FROM ONEX.S_RVISIT WHERE SALESMAN = @SALESMAN AND DATE = @DATE) " +
                "    BEGIN " +
                "      SET @ERROR = 'Route Visit\nby the selected Salesperson exists for the date !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF EXISTS (SELECT ID FROM ONEX.S_HEADER WHERE SALESMAN = @SALESMAN AND DATE = @DATE) " +
                "    BEGIN " +
                "      SET @ERROR = 'Sales Call\nby the selected Salesperson exists for the date !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.S_LEAVE (SALESMAN, DATE, DESCRIPTION) VALUES (@SALESMAN, @DATE, @DESCRIPTION); " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Route Assign
        public static string RouteVisit()
        {
            // With @TYPE 'A' it plans a visit of @ROUTE by @SALESMAN on @DATE and refuses a
            // duplicate of the same date, route and salesperson. Any other @TYPE deletes that plan
            // and does not fail when none exists. For both actions the salesperson must be active
            // and not on leave for @DATE. VSORT stores the current server time as
            // 'yyyy.MM.dd.HH.mm.ss'; that fixed-width, largest-unit-first layout sorts correctly
            // as text.
            return
                "CREATE PROCEDURE ONEX.S_ROUTEVISIT (@OPERATOR INT, @SESSION INT, @SOURCE CHAR(1), @TYPE CHAR(1), @DATE DATETIME, " +
                "@ROUTE INT, @SALESMAN INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @VSORT VARCHAR(30); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  IF NOT EXISTS (SELECT ID FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN AND ACTIVE = 'Y') " +
                "  BEGIN " +
                "    SET @ERROR = 'The selected Salesperson\ndoes not exist or is inactive !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF EXISTS (SELECT ID FROM ONEX.S_LEAVE WHERE SALESMAN = @SALESMAN AND DATE = @DATE) " +
                "  BEGIN " +
                "    SET @ERROR = 'The selected Salesperson\nis on leave for the specified date !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @TYPE = 'A' " +
                "  BEGIN " +
                "    IF NOT EXISTS (SELECT ID FROM ONEX.S_RVISIT WHERE DATE = @DATE AND ROUTE = @ROUTE AND SALESMAN = @SALESMAN) " +
                "    BEGIN " +
                "      SET @VSORT = FORMAT(GETDATE(), 'yyyy.MM.dd.HH.mm.ss'); " +
                "      INSERT INTO ONEX.S_RVISIT (DATE, VSORT, ROUTE, SALESMAN) VALUES (@DATE, @VSORT, @ROUTE, @SALESMAN); " +
                "    END; " +
                "    ELSE " +
                "    BEGIN " +
                "      SET @ERROR = 'Route Visit\nby the selected Salesperson already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    DELETE FROM ONEX.S_RVISIT WHERE DATE = @DATE AND ROUTE = @ROUTE AND SALESMAN = @SALESMAN; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Create New Sales Call
        public static string NewCall()
        {
            // Creates a sales-call header and returns its ID in @NID. The salesperson must be
            // active, assigned to the exact region of the customer's route with no parent regions
            // counted, and not on leave; the customer must be approved and not blocked. The number
            // comes from S_GETSNO type 'T' for @DATE, and HSORT puts ONEX.GETDATESORT(@DATE) in
            // front of it. S_GETSNO's BEGIN and COMMIT only nest inside this transaction, so a
            // later rollback also undoes the counter increment. S_UPDATESTATUS later accepts only
            // types 'C' and 'O'.
            return
                "CREATE PROCEDURE ONEX.S_NEWCALL (@OPERATOR INT, @SESSION INT, @SOURCE CHAR(1), @TYPE CHAR(1), @DATE DATETIME, @SALESMAN INT, " +
                "@CUSTOMER INT, @PREPARED INT, @NOTES VARCHAR(500), @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @NUMBER VARCHAR(20); DECLARE @HSORT VARCHAR(30); DECLARE @T TABLE (ID INT); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  IF NOT EXISTS (SELECT ID FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN AND ACTIVE = 'Y') " +
                "  BEGIN " +
                "    SET @ERROR = 'The selected Salesperson\ndoes not exist or is inactive !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF NOT EXISTS (SELECT ID FROM ONEX.S_REGIONSALESMAN WHERE SALESMAN = @SALESMAN AND " +
                "  REGION = ONEX.S_CUSTOMERREGION(@CUSTOMER)) " +
                "  BEGIN " +
                "    SET @ERROR = 'The selected Salesperson\nand the Customer do not belong to the same Region !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF NOT EXISTS (SELECT NAME FROM ONEX.S_CUSTOMER WHERE ID = @CUSTOMER AND APPROVED = 'Y' AND BLOCKED = 'N') " +
                "  BEGIN " +
                "    SET @ERROR = 'The selected customer\ndoes not exist, is not approved, or is blocked !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF EXISTS (SELECT ID FROM ONEX.S_LEAVE WHERE SALESMAN = @SALESMAN AND DATE = @DATE) " +
                "  BEGIN " +
                "    SET @ERROR = 'The selected Salesperson\nis on leave for the specified date !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  EXEC ONEX.S_GETSNO 'T', @DATE, @NUMBER OUTPUT; " +
                "  SET @HSORT = ONEX.GETDATESORT(@DATE) + @NUMBER; " +
                "  INSERT INTO ONEX.S_HEADER (TYPE, DATE, SALESMAN, CUSTOMER, NUMBER, HSORT, PREPARED, NOTES) " +
                "  OUTPUT INSERTED.ID INTO @T VALUES " +
                "  (@TYPE, @DATE, @SALESMAN, @CUSTOMER, @NUMBER, @HSORT, @PREPARED, @NOTES); " +
                "  SELECT @NID = ID FROM @T; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Update Status
        public static string UpdateStatus()
        {
            // Changes a header's STATUS and NOTES, sets UPDATED from @SALESMAN and increments
            // EDITCOUNT. @SOURCE picks the session check: 'D' uses ONEX.VALIDATESESSION, 'A' uses
            // S_VALIDATESESSION, and 'P' uses S_VALIDATEPARTNERSESSION. A 'P' user may only set
            // 'L' or 'A', and only on customers of the user's own nonzero partner. Imported
            // headers, an unchanged status and types other than 'C' and 'O' are refused. On
            // partner customers, other sources cannot approve or leave 'A'. 'O' headers accept
            // only 'D' and 'L', and only before check-out.
            return
                "CREATE PROCEDURE ONEX.S_UPDATESTATUS (@OPERATOR INT, @SESSION INT, @SOURCE CHAR(1), @ID INT, @SALESMAN INT, " +
                "@STATUS CHAR(1), @NOTES VARCHAR(500)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @TYPE CHAR(1); DECLARE @CSTATUS CHAR(1); DECLARE @IMPORTED CHAR(1); " +
                "DECLARE @CUSTOMER INT; DECLARE @PARTNER INT; DECLARE @UPARTNER INT = 0; DECLARE @COUNT INT; " +
                "DECLARE @CHECKOUT DATETIME; " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF @SOURCE != 'D' AND @SOURCE != 'A' AND @SOURCE != 'P' " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid API source !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
				"  IF @SOURCE = 'P' " +
				"  BEGIN " +
				"    IF @STATUS != 'L' AND @STATUS != 'A' " +
				"    BEGIN " +
				"      SET @ERROR = 'Invalid status !'; " +
				"      THROW @ENO, @ERROR, 51; " +
				"    END; " +
				"  END; " +
                "  SELECT @TYPE = TYPE, @CSTATUS = STATUS, @IMPORTED = IMPORTED, @CUSTOMER = CUSTOMER, " +
                "  @CHECKOUT = CHECKOUT FROM ONEX.S_HEADER WHERE ID = @ID; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Could not read Field Visit !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  SELECT @PARTNER = PARTNER FROM ONEX.S_CUSTOMER WHERE ID = @CUSTOMER; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    THROW @ENO, 'Customer is not found !', 51; " +
                "  END; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  IF @SOURCE = 'A' " +
                "  BEGIN " +
                "    EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
				"  IF @SOURCE = 'P' " +
				"  BEGIN " +
				"    EXEC ONEX.S_VALIDATEPARTNERSESSION @OPERATOR, @SESSION; " +
                "    SELECT @UPARTNER = PARTNER FROM ONEX.S_EXUSER WHERE ID = @OPERATOR; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      THROW @ENO, 'Invalid user !', 51; " +
                "    END; " +
                "    IF @PARTNER = 0 OR @PARTNER != @UPARTNER " +
                "    BEGIN " +
                "      SET @ERROR = 'This Customer does not belongs to the partner !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
				"  END; " +
                "  IF @TYPE != 'C' AND @TYPE != 'O' " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid type !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @IMPORTED = 'Y' " +
                "  BEGIN " +
                "    SET @ERROR = 'Already imported !\nCannot change status now !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @SOURCE != 'P' AND @PARTNER > 0 " +
                "  BEGIN " +
                "    IF @CSTATUS = 'A' " +
                "    BEGIN " +
                "      SET @ERROR = 'Current status is Approved !\nOnly the Partner users are authorized to change status now.'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @STATUS = 'A' " +
                "    BEGIN " +
                "      SET @ERROR = 'This Customer belongs to a partner !\nOnly the Partner users are authorized to approve.'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @STATUS = @CSTATUS " +
                "  BEGIN " +
                "    SET @ERROR = 'No change in status !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  SELECT @COUNT = COUNT(*) FROM ONEX.S_DETAIL WHERE HEADER = @ID; " +
                "  IF @TYPE = 'C' " +
                "  BEGIN " +
                "    IF @STATUS != 'D' AND @STATUS != 'C' AND @STATUS != 'A' AND @STATUS != 'L' " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid status !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @STATUS != 'L' " +
                "    BEGIN " +
                "      IF @CSTATUS = 'D' AND @STATUS != 'C' " +
                "      BEGIN " +
                "        SET @ERROR = 'Current status is Created !\nCan be change to Committed or Cancelled only.'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "      IF @CSTATUS = 'C' AND @STATUS != 'A' AND @STATUS != 'D' " +
                "      BEGIN " +
                "        SET @ERROR = 'Current status is Committed !\nCan be change to Created, Approved or Cancelled only.'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "      IF @CSTATUS = 'A' AND @STATUS != 'C' " +
                "      BEGIN " +
                "        SET @ERROR = 'Current status is Approved !\nCan be change to Committed or Cancelled only.'; " +
                "        THROW @ENO, @ERROR, 51;   " +
                "      END; " +
                "      IF @CSTATUS = 'L' AND @STATUS != 'D' " +
                "      BEGIN " +
                "        SET @ERROR = 'Current status is cancelled !\nCan be changed to Created only.'; " +
                "        THROW @ENO, @ERROR, 51;   " +
                "      END; " +
                "      IF @COUNT = 0 AND (@STATUS = 'C' OR @STATUS = 'A') " +
                "      BEGIN " +
                "        SET @ERROR = 'No item is added to the order yet !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    IF @STATUS != 'D' AND @STATUS != 'L' " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid status !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @CHECKOUT IS NOT NULL " +
                "    BEGIN " +
                "      SET @ERROR = 'Checked out already !\nCan not change status now.'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  UPDATE ONEX.S_HEADER SET STATUS = @STATUS, NOTES = @NOTES, UPDATED = @SALESMAN, " +
                "  EDITCOUNT = EDITCOUNT + 1 WHERE ID = @ID; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "     ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Returns Status string by status code
        public static string Status()
        {
            // Maps the status codes used by S_UPDATESTATUS to words. Any other code, NULL
            // included, falls through every IIF and yields 'Unknown'.
            return
                "CREATE FUNCTION ONEX.S_STATUS (@STATUS CHAR(1)) RETURNS VARCHAR(50) AS " +
                "BEGIN " +
                "  DECLARE @STRING VARCHAR(50) = ''; " +
                "  SET @STRING = IIF(@STATUS = 'D', 'Created', IIF(@STATUS = 'C', 'Committed', " +
                "  IIF(@STATUS = 'A', 'Approved', IIF(@STATUS = 'L', 'Cancelled', 'Unknown')))); " +
                "  RETURN @STRING; " +
                "END;";
        }

        // Customer exists in Region
        public static string CustomerInRegion()
        {
            // Returns 'Y' when @REGION is the region of the customer's route or any ancestor of
            // it, because S_UPLINE lists that region and every parent above it. Example: for a
            // route in region 12 under 4 under 1, @REGION 4 gives 'Y' and a child region of 12
            // gives 'N'. A customer without a matching route, or whose route has region 0, gives
            // 'N'.
            return
                "CREATE FUNCTION ONEX.S_CUSTOMERINREGION (@CUSTOMER INT, @REGION INT) RETURNS CHAR(1) AS " +
                "BEGIN " +
                "  DECLARE @EXIST CHAR(1) = 'N'; " +
                "  DECLARE @CREGION INT; " +
                "  SELECT @CREGION = R.REGION FROM ONEX.S_CUSTOMER AS C " +
                "  INNER JOIN ONEX.S_ROUTE AS R ON C.ROUTE = R.ID WHERE C.ID = @CUSTOMER; " +
                "  SET @CREGION = COALESCE(@CREGION, 0); " +
                "  IF @CREGION > 0 " +
                "  BEGIN " +
                "    IF EXISTS (SELECT ID FROM ONEX.S_UPLINE(@CREGION) WHERE ID = @REGION) " +
                "    BEGIN " +
                "      SET @EXIST = 'Y'; " +
                "    END; " +
                "  END; " +
                "  RETURN @EXIST; " +
                "END;";
        }

        // Customer exists in Route
        public static string CustomerInRoute()
        {
            // Returns 'Y' only for an existing customer whose ROUTE equals @ROUTE; an unknown
            // customer gives 'N'.
            return
                "CREATE FUNCTION ONEX.S_CUSTOMERINROUTE (@CUSTOMER INT, @ROUTE INT) RETURNS CHAR(1) AS " +
                "BEGIN " +
                "  DECLARE @EXIST CHAR(1) = 'N'; " +
                "  IF EXISTS (SELECT ID FROM ONEX.S_CUSTOMER WHERE ID = @CUSTOMER AND ROUTE = @ROUTE) " +
                "  BEGIN " +
                "    SET @EXIST = 'Y'; " +
                "  END; " +
                "  RETURN @EXIST; " +
                "END;";
        }

        // Is Call on Date
        public static string IsCall()
        {
            // Returns 'Y' when the customer has any header, of any type or status, with DATE
            // between @FROM and @TO, both ends included.
            return
                "CREATE FUNCTION ONEX.S_ISCALL (@CUSTOMER INT, @FROM DATETIME, @TO DATETIME) RETURNS CHAR(1) AS " +
                "BEGIN " +
                "  DECLARE @CALL CHAR(1) = 'N'; " +
                "  IF EXISTS (SELECT ID FROM ONEX.S_HEADER WHERE CUSTOMER = @CUSTOMER AND DATE >= @FROM AND DATE <= @TO) " +
                "  BEGIN " +
                "    SET @CALL = 'Y'; " +
                "  END; " +
                "  RETURN @CALL; " +
                "END;";
        }

        // Partner Name
        public static string PartnerName()
        {
            // Returns an empty string for an unknown partner id. Partner 0, which S_GEOTARGET
            // treats as a company customer, therefore reads as empty unless a partner row with ID
            // 0 exists.
            return
                "CREATE FUNCTION ONEX.S_PARTNERNAME (@PARTNER INT) RETURNS VARCHAR(100) AS " +
                "BEGIN " +
                "  DECLARE @NAME VARCHAR(100); " +
                "  SELECT @NAME = NAME FROM ONEX.S_PARTNER WHERE ID = @PARTNER; " +
                "  SET @NAME = COALESCE(@NAME, ''); " +
                "  RETURN @NAME; " +
                "END;";
        }

        // City Name
        public static string CityName()
        {
            // Gives S_GEOTARGET's CNAME column; an unknown city id gives an empty string.
            return
                "CREATE FUNCTION ONEX.S_CITYNAME (@CITY INT) RETURNS VARCHAR(100) AS " +
                "BEGIN " +
                "  DECLARE @NAME VARCHAR(100); " +
                "  SELECT @NAME = NAME FROM ONEX.S_CITY WHERE ID = @CITY; " +
                "  SET @NAME = COALESCE(@NAME, ''); " +
                "  RETURN @NAME; " +
                "END;";
        }

        // Get City of Salesman & Customer & Partner
        public static string GetCity()
        {
            // Follows ADDRESS to S_ADDRESS.CITY for a salesperson ('S'), a customer ('C') or a
            // partner ('P'), and each branch maps a missing row to 0. Any other @TYPE runs no
            // branch and returns NULL rather than 0.
            return
                "CREATE FUNCTION ONEX.S_GETCITY (@TYPE CHAR(1), @ID INT) RETURNS INT AS " +
                "BEGIN " +
                "  DECLARE @CITY INT; " +
                "  IF @TYPE = 'S' " +
                "  BEGIN " +
                "    SELECT @CITY = A.CITY FROM ONEX.S_SALESMAN AS S " +
                "    INNER JOIN ONEX.S_ADDRESS AS A ON S.ADDRESS = A.ID WHERE S.ID = @ID; " +
                "    SET @CITY = COALESCE(@CITY, 0); " +
                "  END; " +
                "  IF @TYPE = 'C' " +
                "  BEGIN " +
                "    SELECT @CITY = A.CITY FROM ONEX.S_CUSTOMER AS C " +
                "    INNER JOIN ONEX.S_ADDRESS AS A ON C.ADDRESS = A.ID WHERE C.ID = @ID; " +
                "    SET @CITY = COALESCE(@CITY, 0); " +
                "  END; " +
                "  IF @TYPE = 'P' " +
                "  BEGIN " +
                "    SELECT @CITY = A.CITY FROM ONEX.S_PARTNER AS P " +
                "    INNER JOIN ONEX.S_ADDRESS AS A ON P.ADDRESS = A.ID WHERE P.ID = @ID; " +
                "    SET @CITY = COALESCE(@CITY, 0); " +
                "  END; " +
                "  RETURN @CITY; " +
                "END;";
        }

        // Customer Region
        public static string CustomerRegion()
        {
            // Returns the region of the customer's route, or 0 when the customer or route is
            // missing. Unlike S_CUSTOMERINREGION, it gives only the direct region and ignores
            // parent regions.
            return
                "CREATE FUNCTION ONEX.S_CUSTOMERREGION (@CUSTOMER INT) RETURNS INT AS " +
                "BEGIN " +
                "  DECLARE @REGION INT; " +
                "  SELECT @REGION = R.REGION FROM ONEX.S_CUSTOMER AS C " +
                "  INNER JOIN ONEX.S_ROUTE AS R ON C.ROUTE = R.ID WHERE C.ID = @CUSTOMER; " +
                "  SET @REGION = COALESCE(@REGION, 0); " +
                "  RETURN @REGION; " +
                "END;";
        }

        // Get Top Level Account of Salesman
        public static string TLFSalesman()
        {
            // Lists the nearest team leader above each place a salesperson works. One row per
            // S_REGIONSALESMAN assignment comes from S_TLFREGION of that region, queried twice for
            // its two columns. If the salesperson leads a region, that region's PARENT is looked
            // up as well, so a leader sees the leader above. With several led regions the variable
            // keeps one of their PARENT values, and a top-level region (PARENT 0) adds nothing.
            // When no region up the line has a leader, the subqueries yield NULL columns.
            return
                "CREATE FUNCTION ONEX.S_TLFSALESMAN(@SALESMAN INT) RETURNS @T TABLE(TLREGION INT, TEAMLEADER INT) AS " +
                "BEGIN " +
                "  DECLARE @REGION INT = 0; " +
                "  INSERT INTO @T (TLREGION, TEAMLEADER) " +
                "  SELECT (SELECT TLREGION FROM ONEX.S_TLFREGION(REGION)) AS TLREGION, " +
                "  (SELECT TEAMLEADER FROM ONEX.S_TLFREGION(REGION)) AS TEAMLEADER " +
                "  FROM ONEX.S_REGIONSALESMAN WHERE SALESMAN = @SALESMAN; " +
                "  SELECT @REGION = PARENT FROM ONEX.S_REGION WHERE SALESMAN = @SALESMAN; " +
                "  SET @REGION = COALESCE(@REGION, 0); " +
                "  IF @REGION > 0 " +
                "  BEGIN " +
                "    INSERT INTO @T (TLREGION, TEAMLEADER) " +
                "    SELECT (SELECT TLREGION FROM ONEX.S_TLFREGION(@REGION)) AS TLREGION, " +
                "    (SELECT TEAMLEADER FROM ONEX.S_TLFREGION(@REGION)) AS TEAMLEADER ; " +
                "  END; " +
                "  RETURN; " +
                "END; ";
        }

        // Get Top Level Account of Region
        public static string TLFRegion()
        {
            // Inline function that returns the nearest region at or above @REGION that has a team
            // leader: among S_UPLINE rows with SALESMAN above 0, it keeps the smallest LEVEL.
            // Example: for 12 (no leader) under 4 (leader 9) under 1 (leader 3), it returns LEVEL
            // 2, region 4 and leader 9. A region with its own leader returns itself, and a chain
            // with no leader returns no row.
            return
                "CREATE FUNCTION ONEX.S_TLFREGION (@REGION INT) RETURNS TABLE AS " +
                "RETURN SELECT @REGION AS REGION, ID AS TLREGION, SALESMAN AS TEAMLEADER, LEVEL FROM ONEX.S_UPLINE(@REGION) " +
                "WHERE LEVEL = (SELECT MIN(LEVEL) FROM ONEX.S_UPLINE(@REGION) WHERE SALESMAN > 0); ";
        }

        // Category Name
        public static string CategoryName()
        {
            // Gives S_MSGSTAT's CATNAME column; an unknown category id gives an empty string.
            return
                "CREATE FUNCTION ONEX.S_GETCATEGORY (@CATEGORY INT) RETURNS VARCHAR(100) AS " +
                "BEGIN " +
                "  DECLARE @NAME VARCHAR(100); " +
                "  SELECT @NAME = NAME FROM ONEX.S_CATEGORY WHERE ID = @CATEGORY; " +
                "  SET @NAME = COALESCE(@NAME, ''); " +
                "  RETURN @NAME; " +
                "END;";
        }

        // Returns Target Period
        public static string GetPeriod()
        {
            // Spells out the PERIOD of one target row. Rows are matched on REX and REGION. @TYPE
            // 'R' then keeps the region-wide row (SALESMAN 0), 'S' keeps the row for a positive
            // @SALESMAN, and any other type matches nothing. 'D', 'W' and 'M' become Daily, Weekly
            // and Monthly; no match or any other code gives an empty string. Example: ('N', 'S',
            // 12, 9) reads the row that ES_TARGET saved for region 12 and salesperson 9.
            return
                "CREATE FUNCTION ONEX.S_PERIOD (@REX CHAR(1), @TYPE CHAR(1), @REGION INT, @SALESMAN INT) RETURNS VARCHAR(10) AS " +
                "BEGIN " +
                "  DECLARE @RESULT VARCHAR(10) = ''; DECLARE @PERIOD CHAR(1) = ''; " +
                "  SELECT @PERIOD = PERIOD FROM ONEX.S_TARGET WHERE REX = @REX AND REGION = @REGION AND " +
                "  IIF(@TYPE = 'R' AND SALESMAN = 0, 'Y', IIF(@TYPE = 'S' AND SALESMAN > 0 AND SALESMAN = @SALESMAN, 'Y', 'N')) = 'Y'; " +
                "  SET @PERIOD = COALESCE(@PERIOD, ''); " +
                "  SET @RESULT = IIF(@PERIOD = 'D', 'Daily', IIF(@PERIOD = 'W', 'Weekly', IIF(@PERIOD = 'M', 'Monthly', ''))); " +
                "  RETURN @RESULT; " +
                "END;";
        }

        // Returns Target Visits, Orders or Customers
        public static string GetVOC()
        {
            // Chooses its row as S_PERIOD does. @VOC 'V' returns VISITS, 'O' returns ORDERS, and
            // any other value returns CUSTOMERS, so 'X' yields CUSTOMERS rather than 0. With no
            // matching row the preset 0 stays.
            return
                "CREATE FUNCTION ONEX.S_VOC (@REX CHAR(1), @VOC CHAR(1), @TYPE CHAR(1), @REGION INT, @SALESMAN INT) RETURNS INT AS " +
                "BEGIN " +
                "  DECLARE @RESULT INT = 0; " +
                "  SELECT @RESULT = IIF(@VOC = 'V', VISITS, IIF(@VOC = 'O', ORDERS, CUSTOMERS)) FROM ONEX.S_TARGET " +
                "  WHERE REX = @REX AND REGION = @REGION AND " +
                "  IIF(@TYPE = 'R' AND SALESMAN = 0, 'Y', IIF(@TYPE = 'S' AND SALESMAN > 0 AND SALESMAN = @SALESMAN, 'Y', 'N')) = 'Y'; " +
                "  SET @RESULT = COALESCE(@RESULT, 0); " +
                "  RETURN @RESULT; " +
                "END;";
        }

        // Returns Target Amount
        public static string GetAmount()
        {
            // Chooses its row as S_PERIOD does and returns the AMOUNT target. No matching row
            // gives 0, and COALESCE turns a NULL AMOUNT into 0 as well.
            return
                "CREATE FUNCTION ONEX.S_AMOUNT (@REX CHAR(1), @TYPE CHAR(1), @REGION INT, @SALESMAN INT) RETURNS DECIMAL(18,4) AS " +
                "BEGIN " +
                "  DECLARE @AMOUNT DECIMAL(18,4) = 0; " +
                "  SELECT @AMOUNT = AMOUNT FROM ONEX.S_TARGET WHERE REX = @REX AND REGION = @REGION AND " +
                "  IIF(@TYPE = 'R' AND SALESMAN = 0, 'Y', IIF(@TYPE = 'S' AND SALESMAN > 0 AND SALESMAN = @SALESMAN, 'Y', 'N')) = 'Y'; " +
                "  SET @AMOUNT = COALESCE(@AMOUNT, 0); " +
                "  RETURN @AMOUNT; " +
                "END;";
        }

        // Get Salesperson Tree
        public static string SalesmanTree()
        {
            // Builds the part of the sales tree that a salesperson leads. CTEA orders regions
            // within each parent by name through ONEX.ALPHADIGIT. CTEB starts at LEVEL 1 from the
            // regions @SALESMAN leads and descends while the parent belongs to @SALESMAN,
            // relabelling leaderless children (SALESMAN 0) as @SALESMAN. A child led by someone
            // else is listed but not expanded. Salesperson rows 'S' sit one level below the
            // regions belonging to @SALESMAN. ORDINAL joins parent and child ordinals into a path
            // string, so sorting by it yields the tree order.
            return
                "CREATE FUNCTION ONEX.S_SALESMANTREE (@SALESMAN INT) RETURNS @TREE TABLE(ID INT IDENTITY, TYPE CHAR(1), REGION INT, SALESMAN INT, " +
                "NAME VARCHAR(100), PARENT INT, LEVEL INT, ACTIVE CHAR(1) DEFAULT 'N', ORDINAL VARCHAR(500), TEAMLEADER VARCHAR(100), CODE VARCHAR(20) DEFAULT '') AS " +
                "BEGIN " +
                "  WITH CTES (REGION, SALESMAN, NAME, ACTIVE, ORDINAL, CODE) AS " +
                "  (SELECT RS.REGION, RS.SALESMAN, S.NAME, S.ACTIVE, " +
                "  CAST('-' + ONEX.ALPHADIGIT(ROW_NUMBER() OVER(PARTITION BY RS.REGION ORDER BY S.NAME)) AS VARCHAR(500)), S.CODE " +
                "  FROM ONEX.S_REGIONSALESMAN AS RS INNER JOIN ONEX.S_SALESMAN AS S ON RS.SALESMAN = S.ID), " +
                "  CTEA (ID, NAME, PARENT, SALESMAN, ORDINAL, TEAMLEADER) AS  " +
                "  (SELECT ID, NAME, PARENT, SALESMAN, " +
                "  CAST(ONEX.ALPHADIGIT(ROW_NUMBER() OVER(PARTITION BY PARENT ORDER BY NAME)) AS VARCHAR(500)), " +
                "  ONEX.S_GETSALESMAN(SALESMAN) FROM ONEX.S_REGION), " +
                "  CTEB (ID, NAME, PARENT, SALESMAN, ORDINAL, LEVEL, TEAMLEADER) AS " +
                "  (SELECT ID, NAME, PARENT, SALESMAN, ORDINAL, 1 AS LEVEL, TEAMLEADER " +
                "  FROM CTEA WHERE SALESMAN = @SALESMAN " +
                "  UNION ALL " +
                "  SELECT C.ID, C.NAME, C.PARENT, IIF(C.SALESMAN = 0, @SALESMAN, C.SALESMAN), " +
                "  CAST(P.ORDINAL + C.ORDINAL AS VARCHAR(500)), P.LEVEL + 1, C.TEAMLEADER " +
                "  FROM CTEA AS C INNER JOIN CTEB AS P ON C.PARENT = P.ID WHERE P.SALESMAN = @SALESMAN) " +
                "  INSERT INTO @TREE (TYPE, REGION, SALESMAN, NAME, PARENT, LEVEL, ACTIVE, ORDINAL, TEAMLEADER, CODE) " +
                "  SELECT 'R', ID, SALESMAN, NAME, PARENT, LEVEL, 'N', ORDINAL, TEAMLEADER, '' FROM CTEB " +
                "  UNION ALL " +
                "  SELECT 'S', S.REGION, S.SALESMAN, S.NAME, S.REGION, R.LEVEL + 1, S.ACTIVE, " +
                "  CAST(R.ORDINAL + S.ORDINAL AS VARCHAR(500)), '', S.CODE " +
                "  FROM CTES AS S INNER JOIN CTEB AS R ON S.REGION = R.ID " +
                "  WHERE R.SALESMAN = @SALESMAN; " +
                "  RETURN; " +
                "END; ";
        }

        // Get Full Sales Tree
        public static string FullTree()
        {
            // Flattens the whole hierarchy into TYPE, ID and PARENT rows: regions under their
            // parent, routes under their region, salespersons under each region they are assigned
            // to, and customers under their route. The customer step joins the 'O' rows already in
            // @T, so it must run after the routes are inserted. IDs from different tables can
            // repeat, so a row is identified by TYPE and ID together, and a salesperson in two
            // regions appears twice. @ACTIVE 'N' keeps inactive salespersons, while any other
            // value keeps only ACTIVE 'Y'.
            return
                "CREATE FUNCTION ONEX.S_FULLTREE(@ACTIVE CHAR(1)) RETURNS @T TABLE(TYPE CHAR(1), ID INT, PARENT INT, NAME VARCHAR(100), " +
                "TEAMLEADER VARCHAR(100) DEFAULT '', ACTIVE CHAR(1) DEFAULT 'Y') AS " +
                "BEGIN " +
                "  INSERT INTO @T (TYPE, ID, PARENT, NAME, TEAMLEADER) " +
                "  SELECT 'R', ID, PARENT, NAME, ONEX.S_GETSALESMAN(SALESMAN) FROM ONEX.S_REGION; " +
                "  INSERT INTO @T (TYPE, ID, PARENT, NAME) " +
                "  SELECT 'O', ID, REGION, NAME FROM ONEX.S_ROUTE; " +
                "  INSERT INTO @T (TYPE, ID, PARENT, NAME, ACTIVE) " +
                "  SELECT 'S', S.ID, RS.REGION, S.NAME, S.ACTIVE " +
                "  FROM ONEX.S_REGIONSALESMAN AS RS INNER JOIN ONEX.S_SALESMAN AS S ON RS.SALESMAN = S.ID " +
                "  WHERE IIF(@ACTIVE = 'N', 'Y', S.ACTIVE) = 'Y'; " +
                "  INSERT INTO @T (TYPE, ID, PARENT, NAME) " +
                "  SELECT 'C', C.ID, T.ID, C.NAME " +
                "  FROM ONEX.S_CUSTOMER AS C INNER JOIN @T AS T ON C.ROUTE = T.ID WHERE T.TYPE = 'O'; " +
                "  RETURN; " +
                "END; ";
        }

        // Is Salesman at Region
        public static string SalesmanAtRegion()
        {
            // Returns 'Y' only for a direct assignment to that exact region; an assignment to a
            // parent or child region does not count.
            return
                "CREATE FUNCTION ONEX.SALESMANATREGION (@REGION INT, @SALESMAN INT) RETURNS CHAR(1) AS " +
                "BEGIN " +
                "  DECLARE @AVAILABLE CHAR(1) = 'N'; " +
                "  IF EXISTS (SELECT ID FROM ONEX.S_REGIONSALESMAN WHERE REGION = @REGION AND SALESMAN = @SALESMAN) " +
                "  BEGIN " +
                "    SET @AVAILABLE = 'Y'; " +
                "  END; " +
                "  RETURN @AVAILABLE; " +
                "END;";
        }

        // Route Name
        public static string RouteName()
        {
            return
                "CREATE FUNCTION ONEX.S_GETROUTE (@ROUTE INT) RETURNS VARCHAR(100) AS " +
                "BEGIN " +
                "  DECLARE @NAME VARCHAR(100); " +
                "  SELECT @NAME = NAME FROM ONEX.S_ROUTE WHERE ID = @ROUTE; " +
                "  SET @NAME = COALESCE(@NAME, ''); " +
                "  RETURN @NAME; " +
                "END;";
        }

        // Region Name
        public static string RegionName()
        {
            return
                "CREATE FUNCTION ONEX.S_GETREGION (@REGION INT) RETURNS VARCHAR(100) AS " +
                "BEGIN " +
                "  DECLARE @NAME VARCHAR(100); " +
                "  SELECT @NAME = NAME FROM ONEX.S_REGION WHERE ID = @REGION; " +
                "  SET @NAME = COALESCE(@NAME, ''); " +
                "  RETURN @NAME; " +
                "END;";
        }

        // Salesman Name
        public static string SalesmanName()
        {
            // Supplies TEAMLEADER in the tree functions. Salesperson 0, meaning the region has no
            // leader of its own, gives an empty string unless a salesperson row with ID 0 exists.
            return
                "CREATE FUNCTION ONEX.S_GETSALESMAN (@SALESMAN INT) RETURNS VARCHAR(100) AS " +
                "BEGIN " +
                "  DECLARE @NAME VARCHAR(100); " +
                "  SELECT @NAME = NAME FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN; " +
                "  SET @NAME = COALESCE(@NAME, ''); " +
                "  RETURN @NAME; " +
                "END;";
        }

        // Get Region Tree
        public static string RegionTree()
        {
            // A positive @ID returns that region and everything under it. An @ID of 0 or less
            // starts from every top-level region (PARENT 0) and returns the whole forest. LEVEL is
            // 1 at each starting row and rises by one per generation, and TEAMLEADER holds the
            // leader's name or an empty string. The recursion relies on the hierarchy having no
            // cycles, which NES_REGION refuses to create.
            return
                "CREATE FUNCTION ONEX.S_REGIONTREE (@ID INT) RETURNS @TREE TABLE(ID INT, NAME VARCHAR(100), " +
                "PARENT INT, LEVEL INT, TEAMLEADER VARCHAR(100)) AS " +
                "BEGIN " +
                "  WITH CTE (ID, NAME, PARENT, LEVEL, TEAMLEADER) AS " +
                "  (SELECT ID, NAME, PARENT, 1 AS LEVEL, ONEX.S_GETSALESMAN(SALESMAN) AS TEAMLEADER " +
                "  FROM ONEX.S_REGION WHERE IIF(@ID > 0, IIF(ID = @ID, 'Y', 'N'), IIF(PARENT = 0, 'Y', 'N')) = 'Y' " +
                "  UNION ALL " +
                "  SELECT C.ID, C.NAME, C.PARENT, P.LEVEL + 1, ONEX.S_GETSALESMAN(C.SALESMAN) AS TEAMLEADER " +
                "  FROM ONEX.S_REGION AS C " +
                "  INNER JOIN CTE AS P ON C.PARENT = P.ID) " +
                "  INSERT INTO @TREE (ID, NAME, PARENT, LEVEL, TEAMLEADER) " +
                "  SELECT ID, NAME, PARENT, LEVEL, TEAMLEADER FROM CTE; " +
                "  RETURN; " +
                "END; ";
        }

        // Gets Tree Down
        public static string DownTree()
        {
            // Inline function that lists @ID and every region below it, with @ID at LEVEL 1.
            // Because the start region is included, NES_REGION's cycle check rejects both the
            // region itself and any descendant as a new parent, and S_ONETL excludes the start
            // region explicitly. An unknown @ID returns no rows.
            return
                "CREATE FUNCTION ONEX.S_TREE (@ID INT) RETURNS TABLE AS " +
                "RETURN WITH CTE(ID, NAME, LEVEL) AS " +
                "(SELECT ID, NAME, 1 AS LEVEL FROM ONEX.S_REGION WHERE ID = @ID " +
                "UNION ALL SELECT C.ID, C.NAME, P.LEVEL + 1 FROM ONEX.S_REGION AS C INNER JOIN CTE AS P ON C.PARENT = P.ID) " +
                "SELECT ID, NAME, LEVEL FROM CTE; ";
        }

        // Gets Tree Up
        public static string UPLine()
        {
            // Inline function that walks from @ID up through PARENT links, with @ID at LEVEL 1 and
            // each ancestor one level higher. The walk stops when PARENT matches no region, as 0
            // does for top-level regions. Example: 12 under 4 under 1 returns (12, 1), (4, 2) and
            // (1, 3). S_GETTARGET and S_TLFREGION rely on a lower LEVEL meaning a nearer region.
            return
                "CREATE FUNCTION ONEX.S_UPLINE (@ID INT) RETURNS TABLE AS " +
                "RETURN WITH CTE(ID, NAME, PARENT, SALESMAN, LEVEL) AS " +
                "(SELECT ID, NAME, PARENT, SALESMAN, 1 AS LEVEL FROM ONEX.S_REGION WHERE ID = @ID " +
                "UNION ALL SELECT P.ID, P.NAME, P.PARENT, P.SALESMAN, C.LEVEL + 1 FROM ONEX.S_REGION AS P INNER JOIN CTE AS C ON C.PARENT = P.ID) " +
                "SELECT ID, NAME, PARENT, SALESMAN, LEVEL FROM CTE; ";
        }

        // Salesman Add / Remove Region
        public static string AddRemoveRegion()
        {
            // @TYPE 'A' adds the salesperson to the region unless already assigned, so a repeated
            // call changes nothing. Any other @TYPE removes the assignment and succeeds even when
            // none exists. Neither branch checks that the region or the salesperson exists. This
            // table drives S_NEWCALL's region check, S_READTARGET, S_COMMISSION, S_MSGSTAT and
            // SR_MESSAGE's region recipients.
            return
                "CREATE PROCEDURE ONEX.S_ADDREMOVEREGION (@OPERATOR INT, @SESSION INT, @REGION INT, @SALESMAN INT, @TYPE CHAR(1)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @TYPE = 'A' " +
                "  BEGIN " +
                "    IF NOT EXISTS (SELECT ID FROM ONEX.S_REGIONSALESMAN WHERE REGION = @REGION AND SALESMAN = @SALESMAN) " +
                "    BEGIN " +
                "      INSERT INTO ONEX.S_REGIONSALESMAN (REGION, SALESMAN) VALUES (@REGION, @SALESMAN); " +
                "    END; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    DELETE FROM ONEX.S_REGIONSALESMAN WHERE REGION = @REGION AND SALESMAN = @SALESMAN; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // S Numbers
        public static string GetSNO()
        {
            // Hands out the next running number for @TYPE in the month of @DATE. It keeps one
            // counter row per type, year and month in S_SNO, creating the row at 0 on first use.
            // The number joins the year's last two digits, the first three letters of the
            // upper-case month name, and the counter zero-padded to eight digits. DATENAME follows
            // the session language. Example: the third 'T' number for a March date in a year
            // ending in 24 reads '24-MAR-00000003'.
            return
                "CREATE PROCEDURE ONEX.S_GETSNO (@TYPE CHAR(1), @DATE DATETIME, @NUMBER VARCHAR(20) OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @SNO INT = 0; DECLARE @PREFIX VARCHAR(20); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET @NUMBER = ''; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  SELECT @SNO = SNO FROM ONEX.S_SNO WHERE TYPE = @TYPE AND YEAR = DATEPART(YEAR, @DATE) AND " +
                "  MONTH = DATEPART(MONTH, @DATE); " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    INSERT INTO ONEX.S_SNO (TYPE, YEAR, MONTH) VALUES (@TYPE, DATEPART(YEAR, @DATE), DATEPART(MONTH, @DATE)); " +
                "    SET @SNO = 0; " +
                "  END; " +
                "  SET @SNO = @SNO + 1; " +
                "  UPDATE ONEX.S_SNO SET SNO = @SNO WHERE TYPE = @TYPE AND YEAR = DATEPART(YEAR, @DATE) AND MONTH = DATEPART(MONTH, @DATE); " +
                "  SET @PREFIX = SUBSTRING(LTRIM(RTRIM(STR(DATEPART(YEAR, @DATE)))), 3, 2); " +
                "  SET @PREFIX = @PREFIX + '-' + SUBSTRING(UPPER(DATENAME(MONTH, @DATE)), 1, 3) + '-'; " +
                "  SET @NUMBER = LTRIM(RTRIM(STR(@SNO))); " +
                "  SET @NUMBER = REPLICATE('0', 8 - LEN(@NUMBER)) + @NUMBER; " +
                "  SET @NUMBER = @PREFIX + @NUMBER; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Create / Update Cities * *
        public static string NECity()
        {
            // @ID 0 creates a city and returns its ID in @NID; any other @ID updates that city and
            // fails when it is gone. The state must exist, and names must be unique within a
            // state, with the update excluding its own row. Here and in most procedures, existence
            // checks are bare SELECTs tested through @@ROWCOUNT, so each one also sends a small
            // result set to the caller even with NOCOUNT on. @REGION is stored without a check.
            return
                "CREATE PROCEDURE ONEX.NES_CITY (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), " +
                "@REGION INT, @STATE INT, @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @T TABLE (ID INT); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  SELECT NAME FROM ONEX.STATE WHERE ID = @STATE; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid State or Province !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_CITY WHERE NAME = @NAME AND STATE = @STATE; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.S_CITY (NAME, REGION, STATE) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @REGION, @STATE); " +
                "    SELECT @NID = ID FROM @T; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_CITY WHERE NAME = @NAME AND STATE = @STATE AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    UPDATE ONEX.S_CITY SET NAME = @NAME, REGION = @REGION, STATE = @STATE WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'City is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Update Address * *
        public static string Address()
        {
            // Updates the contact fields of one S_ADDRESS row. With @SOURCE 'D', @ID is the
            // address itself. Any other source treats @ID as a customer and edits that customer's
            // ADDRESS, so those callers reach only customer addresses. The city must exist, and an
            // address row that no longer exists is reported. NES_REGION, NES_SALESMAN, NES_PARTNER
            // and NES_CUSTOMER create these rows, each starting with ADA '(None)'.
            return
                "CREATE PROCEDURE ONEX.US_ADDRESS (@OPERATOR INT, @SESSION INT, @SOURCE CHAR(1), @ID INT, "+
                "@ADA VARCHAR(100), @ADB VARCHAR(100), @CITY INT, @PIN VARCHAR(20), @MOBILE VARCHAR(20), " +
                "@PHONE VARCHAR(100), @CONTACT VARCHAR(100), @EMAIL VARCHAR(100), @TIN VARCHAR(20), @WEBSITE VARCHAR(100)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ADDRESS INT; " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "    SET @ADDRESS = @ID; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "    SELECT @ADDRESS = ADDRESS FROM ONEX.S_CUSTOMER WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "    SET @ERROR = 'Invalid Customer !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  SELECT NAME FROM ONEX.S_CITY WHERE ID = @CITY; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid City !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  UPDATE ONEX.S_ADDRESS SET ADA = @ADA, ADB = @ADB, CITY = @CITY, PIN = @PIN, MOBILE = @MOBILE, PHONE = @PHONE, " +
                "  CONTACT = @CONTACT, EMAIL = @EMAIL, TIN = @TIN, WEBSITE = @WEBSITE WHERE ID = @ADDRESS; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    THROW @ENO, 'Address is not available now !', 51; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Save Targets
        public static string ETarget()
        {
            // Saves or clears one target keyed by REGION, SALESMAN (0 for region-wide) and REX. A
            // region is required, and a salesperson target cannot be REX 'Y'. Setting all four
            // figures to 0 deletes the row, so zeros mean no target. Otherwise the region and
            // salesperson are checked, a bare key row is inserted if missing, and one update on
            // the same key writes PERIOD and the figures. S_GETTARGET and S_READTARGET use only
            // REX 'N' rows, while S_PERIOD, S_VOC and S_AMOUNT read either kind.
            return
                "CREATE PROCEDURE ONEX.ES_TARGET (@OPERATOR INT, @SESSION INT, @REGION INT, @SALESMAN INT, @REX CHAR(1), @PERIOD CHAR(1), " +
                "@VISITS INT, @ORDERS INT, @AMOUNT DECIMAL(18,4), @CUSTOMERS INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @REGION = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Please select a Region !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @SALESMAN > 0 AND @REX = 'Y' " +
                "  BEGIN " +
                "    SET @ERROR = 'Salesperson is selected.\nCan not be exclusive for a Region !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @VISITS = 0 AND @ORDERS = 0 AND @AMOUNT = 0 AND @CUSTOMERS = 0 " +
                "  BEGIN " +
                "    DELETE FROM ONEX.S_TARGET WHERE REGION = @REGION AND SALESMAN = @SALESMAN AND REX = @REX; " +
				"  END " +
				"  ELSE " +
				"  BEGIN " +
                "    SELECT NAME FROM ONEX.S_REGION WHERE ID = @REGION; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Region !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @SALESMAN > 0 " +
                "    BEGIN " +
                "      SELECT NAME FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN; " +
                "      IF @@ROWCOUNT = 0 " +
                "      BEGIN " +
                "        SET @ERROR = 'Invalid Salesman !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    SELECT AMOUNT FROM ONEX.S_TARGET WHERE REGION = @REGION AND SALESMAN = @SALESMAN AND REX = @REX; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      INSERT INTO ONEX.S_TARGET (REGION, SALESMAN, REX) VALUES (@REGION, @SALESMAN, @REX); " +
                "    END; " +
                "    UPDATE ONEX.S_TARGET SET PERIOD = @PERIOD, VISITS = @VISITS, ORDERS = @ORDERS, AMOUNT = @AMOUNT, " +
                "    CUSTOMERS = @CUSTOMERS WHERE REGION = @REGION AND SALESMAN = @SALESMAN AND REX = @REX; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Update Geolocations * *
        public static string NEGLocation()
        {
            // Moves the stored coordinates of a region ('R'), partner ('P') or customer ('C')
            // after checking that the entity exists; any other @TYPE skips that check. It only
            // updates, so the S_GLOCATION row must already exist. NES_REGION, NES_PARTNER and
            // NES_CUSTOMER create that row when they add an entity; without it the procedure
            // raises 'Missing Geolocation'.
            return
                "CREATE PROCEDURE ONEX.NES_GLOCATION (@OPERATOR INT, @SESSION INT, @SOURCE CHAR(1), @TYPE CHAR(1), " +
                "@ENTITY INT, @LATITUDE DECIMAL(10,8), @LONGITUDE DECIMAL(11,8)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  IF @TYPE = 'R' " +
                "  BEGIN " +
                "    SELECT NAME FROM ONEX.S_REGION WHERE ID = @ENTITY; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Region !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @TYPE = 'P' " +
                "  BEGIN " +
                "    SELECT NAME FROM ONEX.S_PARTNER WHERE ID = @ENTITY; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Partner !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @TYPE = 'C' " +
                "  BEGIN " +
                "    SELECT NAME FROM ONEX.S_CUSTOMER WHERE ID = @ENTITY; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Customer !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  UPDATE ONEX.S_GLOCATION SET LATITUDE = @LATITUDE, LONGITUDE = @LONGITUDE WHERE TYPE = @TYPE AND ENTITY = @ENTITY; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Missing Geolocation !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Create / Update Regions
        public static string NERegion()
        {
            // Creates or updates a region, returning a new ID in @NID. A top-level region (PARENT
            // 0) needs a team leader. A chosen leader must exist and must not already lead @PARENT
            // or any region above it, which S_UPLINE checks. Names are unique across all regions.
            // Creating adds a '(None)' address and an 'R' geolocation row, emptying @T between
            // OUTPUT captures so each SELECT reads one id. Updating rejects a parent found in
            // S_TREE(@ID), which includes the region itself, so no cycle can form. S_ONETL 0 then
            // runs over the whole tree.
            return
                "CREATE PROCEDURE ONEX.NES_REGION (@OPERATOR INT, @SESSION INT, @ID INT, @PARENT INT, @SALESMAN INT, @NAME VARCHAR(100), " +
                "@DESCRIPTION VARCHAR(500), @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ADDRESS INT = 0; DECLARE @T TABLE (ID INT); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @PARENT = 0 AND @SALESMAN = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Top level Region.\nMust have a Team Leader !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @SALESMAN > 0 " +
                "  BEGIN " +
                "    SELECT NAME FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Team Leader !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    /* Already Team Leader Here */ " +
                "    IF EXISTS (SELECT U.ID FROM ONEX.S_UPLINE(@PARENT) AS U INNER JOIN ONEX.S_REGION AS R ON U.ID = R.ID " +
                "    WHERE R.SALESMAN = @SALESMAN) " +
                "    BEGIN " +
                "      SET @ERROR = 'Need not select\nthe same Team Leader down here again !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_REGION WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.S_REGION (PARENT, SALESMAN, NAME, DESCRIPTION) OUTPUT INSERTED.ID INTO @T VALUES " +
                "    (@PARENT, @SALESMAN, @NAME, @DESCRIPTION); " +
                "    SELECT @NID = ID FROM @T; " +
                "    DELETE FROM @T; " +
                "    INSERT INTO ONEX.S_ADDRESS (ADA) OUTPUT INSERTED.ID INTO @T VALUES ('(None)'); " +
                "    SELECT @ADDRESS = ID FROM @T; " +
                "    UPDATE ONEX.S_REGION SET ADDRESS = @ADDRESS WHERE ID = @NID; " +
                "    INSERT INTO ONEX.S_GLOCATION (TYPE, ENTITY) VALUES ('R', @NID); " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_REGION WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    /* Cyclic */ " +
                "    IF @PARENT > 0 " +
                "    BEGIN " +
                "      IF EXISTS (SELECT ID FROM ONEX.S_TREE(@ID) WHERE ID = @PARENT) " +
                "      BEGIN " +
                "        SET @ERROR = 'Can not choose\na child or itself as the parent !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    UPDATE ONEX.S_REGION SET PARENT = @PARENT, SALESMAN = @SALESMAN, NAME = @NAME, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Region is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  /* Only One Team Leader Down the Line */ " +
                "  EXEC ONEX.S_ONETL 0; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Remove Duplicate Team Leaders Down the Line
        public static string OneTL()
        {
            // Recursively makes sure a salesperson leads at most one region on any downward path.
            // For each child of @PARENT, in ID order, a leader found there is removed from every
            // region below that child, the child itself excluded, and the procedure then calls
            // itself for the child. Example: region 4 led by 9 with a grandchild 20 also led by 9
            // leaves 20 with SALESMAN 0. Starting from 0 visits every top-level region. Each tree
            // level adds one nested call, and SQL Server allows at most 32.
            return
                "CREATE PROCEDURE ONEX.S_ONETL (@PARENT INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @SALESMAN INT; DECLARE @ID INT; DECLARE @CHILDREN TABLE (SNO INT, ID INT); DECLARE @COUNT INT; DECLARE @COUNTER INT; " +
                "INSERT INTO @CHILDREN SELECT ROW_NUMBER() OVER(ORDER BY ID) AS SNO, ID FROM ONEX.S_REGION WHERE PARENT = @PARENT; " +
                "SELECT @COUNT = COUNT(*) FROM @CHILDREN; " +
                "SET @COUNTER = 0; " +
                "WHILE @COUNTER < @COUNT " +
                "BEGIN " +
                "  SET @COUNTER = @COUNTER + 1; " +
                "  SET @ID = 0; " +
                "  SELECT @ID = ID FROM @CHILDREN WHERE SNO = @COUNTER; " +
                "  SET @SALESMAN = 0; " +
                "  SELECT @SALESMAN = SALESMAN FROM ONEX.S_REGION WHERE ID = @ID; " +
                "  IF @SALESMAN > 0 " +
                "  BEGIN " +
                "    UPDATE ONEX.S_REGION SET SALESMAN = 0 FROM ONEX.S_TREE(@ID) AS H INNER JOIN ONEX.S_REGION AS R ON H.ID = R.ID " +
                "    WHERE R.ID != @ID AND R.SALESMAN = @SALESMAN; " +
                "  END; " +
                "  EXEC ONEX.S_ONETL @ID; " +
                "END; " +
                "RETURN;";
        }

        // Create / Update Routes * *   
        public static string NERoute()
        {
            // Creates or updates a route under an existing region, with names unique across all
            // routes. When @LROUTE is above 0, it must exist in ONEX.ROUTE and is then cleared
            // from every other S_ROUTE, so one LROUTE value links to one route. After an insert,
            // @ID takes the new ID so that the clearing step spares the route just created.
            return
                "CREATE PROCEDURE ONEX.NES_ROUTE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), " +
                "@REGION INT, @LROUTE INT, @DESCRIPTION VARCHAR(500), @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @T TABLE (ID INT); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  SELECT NAME FROM ONEX.S_REGION WHERE ID = @REGION; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid Region!'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @LROUTE > 0 " +
                "  BEGIN " +
                "    SELECT NAME FROM ONEX.ROUTE WHERE ID = @LROUTE; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Route (LEAD) !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_ROUTE WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.S_ROUTE (NAME, REGION, LROUTE, DESCRIPTION) OUTPUT INSERTED.ID INTO @T " +
                "    VALUES (@NAME, @REGION, @LROUTE, @DESCRIPTION); " +
                "    SELECT @NID = ID FROM @T; " +
                "    SET @ID = @NID; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_ROUTE WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    UPDATE ONEX.S_ROUTE SET NAME = @NAME, REGION = @REGION, LROUTE = @LROUTE, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Route is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @LROUTE > 0 " +
                "  BEGIN " +
                "    UPDATE ONEX.S_ROUTE SET LROUTE = 0 WHERE LROUTE = @LROUTE AND ID != @ID; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Create / Update Salespersons
        public static string NESalesman()
        {
            // Creates or updates a salesperson. When @LSALESMAN is above 0, it must exist in
            // ONEX.SALESMAN and is afterwards cleared from every other salesperson, so each value
            // stays on one row. Names must be unique, and codes too when nonempty. A new row gets
            // a '(None)' address and a password hash that ONEX.PASSHASH builds from a fixed
            // default word. On update the old ACTIVE value is read first, so a switch from 'Y' to
            // 'N' can stamp DORMANT with the server time; reactivating leaves DORMANT unchanged.
            return
                "CREATE PROCEDURE ONEX.NES_SALESMAN (@OPERATOR INT, @SESSION INT, " +
                "@ID INT, @LSALESMAN INT, @NAME VARCHAR(100), @CODE VARCHAR(20), @ACTIVE CHAR(1), @USERID VARCHAR(10), " +
                "@DESCRIPTION VARCHAR(500), @COMMISSION DECIMAL(18,4), @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @LACTIVE CHAR(1); " +
                "DECLARE @ADDRESS INT = 0; DECLARE @T TABLE (ID INT); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @LSALESMAN > 0 " +
                "  BEGIN " +
                "    SELECT NAME FROM ONEX.SALESMAN WHERE ID = @LSALESMAN; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Salesman (LEAD) !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_SALESMAN WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF LEN(@CODE) > 0 " +
                "    BEGIN " +
                "      SELECT ID FROM ONEX.S_SALESMAN WHERE CODE = @CODE; " +
                "      IF @@ROWCOUNT > 0 " +
                "      BEGIN " +
                "        SET @ERROR = @CODE + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    INSERT INTO ONEX.S_SALESMAN (LSALESMAN, NAME, CODE, ACTIVE, USERID, DESCRIPTION, COMMISSION) " +
                "    OUTPUT INSERTED.ID INTO @T VALUES " +
                "    (@LSALESMAN, @NAME, @CODE, @ACTIVE, @USERID, @DESCRIPTION, @COMMISSION); " +
                "    SELECT @NID = ID FROM @T; " +
                "    SET @ID = @NID; " +
                "    DELETE FROM @T; " +
                "    INSERT INTO ONEX.S_ADDRESS (ADA) OUTPUT INSERTED.ID INTO @T VALUES ('(None)'); " +
                "    SELECT @ADDRESS = ID FROM @T; " +
                "    UPDATE ONEX.S_SALESMAN SET ADDRESS = @ADDRESS, PASSWORD = ONEX.PASSHASH(ID, ONEX.SUMASCII('salesteam'), CDATE) WHERE ID = @NID; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT @LACTIVE = ACTIVE FROM ONEX.S_SALESMAN WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Salesman is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    SELECT ID FROM ONEX.S_SALESMAN WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF LEN(@CODE) > 0 " +
                "    BEGIN " +
                "      SELECT ID FROM ONEX.S_SALESMAN WHERE CODE = @CODE AND ID != @ID; " +
                "      IF @@ROWCOUNT > 0 " +
                "      BEGIN " +
                "        SET @ERROR = @CODE + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    UPDATE ONEX.S_SALESMAN SET LSALESMAN = @LSALESMAN, NAME = @NAME, CODE = @CODE, " +
                "    ACTIVE = @ACTIVE, USERID = @USERID, DESCRIPTION = @DESCRIPTION, COMMISSION = @COMMISSION WHERE ID = @ID; " +
                "    IF @LACTIVE = 'Y' AND @ACTIVE = 'N' " +
                "    BEGIN " +
                "      UPDATE ONEX.S_SALESMAN SET DORMANT = GETDATE() WHERE ID = @ID; " +
                "    END; " +
                "  END; " +
                "  IF @LSALESMAN > 0 " +
                "  BEGIN " +
                "    UPDATE ONEX.S_SALESMAN SET LSALESMAN = 0 WHERE LSALESMAN = @LSALESMAN AND ID != @ID; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Create / Update Partners
        public static string NEPartner()
        {
            // Creates or updates a partner with a unique name. @REGION may be 0 and is checked
            // only when above 0. A new partner gets a '(None)' address and a 'P' geolocation row,
            // which S_GETCITY and NES_GLOCATION rely on later. Partner users are managed
            // separately by NES_USER.
            return
                "CREATE PROCEDURE ONEX.NES_PARTNER (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @REGION INT, @DESCRIPTION VARCHAR(500), @DISCOUNT DECIMAL(18,4), @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ADDRESS INT = 0; DECLARE @T TABLE (ID INT); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @REGION > 0 " +
                "  BEGIN " +
                "    SELECT NAME FROM ONEX.S_REGION WHERE ID = @REGION; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Region!'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_PARTNER WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.S_PARTNER (NAME, REGION, DESCRIPTION, DISCOUNT) OUTPUT INSERTED.ID INTO @T VALUES " +
                "    (@NAME, @REGION, @DESCRIPTION, @DISCOUNT); " +
                "    SELECT @NID = ID FROM @T; " +
                "    DELETE FROM @T; " +
                "    INSERT INTO ONEX.S_ADDRESS (ADA) OUTPUT INSERTED.ID INTO @T VALUES ('(None)'); " +
                "    SELECT @ADDRESS = ID FROM @T; " +
                "    UPDATE ONEX.S_PARTNER SET ADDRESS = @ADDRESS WHERE ID = @NID; " +
                "    INSERT INTO ONEX.S_GLOCATION (TYPE, ENTITY) VALUES ('P', @NID); " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_PARTNER WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    UPDATE ONEX.S_PARTNER SET NAME = @NAME, REGION = @REGION, " +
                "    DESCRIPTION = @DESCRIPTION, DISCOUNT = @DISCOUNT WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Partner is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Create / Update Customers * *
        public static string NECustomer()
        {
            // Creates or updates a customer. Source 'D' also requires a valid LLOCATION and
            // exactly one of LACCOUNT or PARTNER; other sources skip these rules. For every source
            // the route must exist, a partner or lead salesperson must exist when given, and
            // PRICECATEGORY must be 1 to 4. Names are unique. A new customer gets a '(None)'
            // address and a 'C' geolocation row, which S_CHECKIN's fence and S_GEOTARGET need. A
            // positive LACCOUNT is then cleared from every other customer; @ID is set to the new
            // ID first, so the new row keeps it.
            return
                "CREATE PROCEDURE ONEX.NES_CUSTOMER (@OPERATOR INT, @SESSION INT, @SOURCE CHAR(1), @ID INT, @LLOCATION INT, @LACCOUNT INT, @PARTNER INT, @ROUTE INT, " +
                "@PRICECATEGORY INT, @NAME VARCHAR(100), @CREDITLIMIT DECIMAL(18,4), @BALANCE DECIMAL(18,4), @APPROVED CHAR(1), @BLOCKED CHAR(1), " +
                "@DESCRIPTION VARCHAR(500), @LEAD INT, @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ADDRESS INT = 0; DECLARE @T TABLE (ID INT); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    IF @LLOCATION = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Please select a Location (LEAD) !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    SELECT NAME FROM ONEX.LOCATION WHERE ID = @LLOCATION; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Location (LEAD) !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @LACCOUNT > 0 AND @PARTNER > 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Can not be a Customer of the Company\nand of a Partner at the same time !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @LACCOUNT = 0 AND @PARTNER = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Must be a Customer of the Company or a Partner !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @LACCOUNT > 0 " +
                "    BEGIN " +
                "      SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @LACCOUNT; " +
                "      IF @@ROWCOUNT = 0 " +
                "      BEGIN " +
                "        SET @ERROR = 'Invalid Account (LEAD) !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "  END; " +
                "  IF @PARTNER > 0 " +
                "  BEGIN " +
                "    SELECT NAME FROM ONEX.S_PARTNER WHERE ID = @PARTNER; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Partner !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  SELECT NAME FROM ONEX.S_ROUTE WHERE ID = @ROUTE; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid Route !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @LEAD > 0 " +
                "  BEGIN " +
                "    SELECT NAME FROM ONEX.S_SALESMAN WHERE ID = @LEAD; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invalid Salesperson !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @PRICECATEGORY < 1 OR @PRICECATEGORY > 4 " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid Price Category !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_CUSTOMER WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.S_CUSTOMER (LLOCATION, LACCOUNT, PARTNER, ROUTE, NAME, PRICECATEGORY, " +
                "    CREDITLIMIT, BALANCE, APPROVED, BLOCKED, LEAD, DESCRIPTION) " +
                "    OUTPUT INSERTED.ID INTO @T VALUES " +
                "    (@LLOCATION, @LACCOUNT, @PARTNER, @ROUTE, @NAME, @PRICECATEGORY, " +
                "    @CREDITLIMIT, @BALANCE, @APPROVED, @BLOCKED, @LEAD, @DESCRIPTION); " +
                "    SELECT @NID = ID FROM @T; " +
                "    SET @ID = @NID; " +
                "    DELETE FROM @T; " +
                "    INSERT INTO ONEX.S_ADDRESS (ADA) OUTPUT INSERTED.ID INTO @T VALUES ('(None)'); " +
                "    SELECT @ADDRESS = ID FROM @T; " +
                "    UPDATE ONEX.S_CUSTOMER SET ADDRESS = @ADDRESS WHERE ID = @NID; " +
                "    INSERT INTO ONEX.S_GLOCATION (TYPE, ENTITY) VALUES ('C', @NID); " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_CUSTOMER WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    UPDATE ONEX.S_CUSTOMER SET LLOCATION = @LLOCATION, LACCOUNT = @LACCOUNT, PARTNER = @PARTNER, ROUTE = @ROUTE, " +
                "    NAME = @NAME, PRICECATEGORY = @PRICECATEGORY, CREDITLIMIT = @CREDITLIMIT, BALANCE = @BALANCE, " +
                "    APPROVED = @APPROVED, BLOCKED = @BLOCKED, LEAD = @LEAD, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Customer is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @LACCOUNT > 0 " +
                "  BEGIN " +
                "    UPDATE ONEX.S_CUSTOMER SET LACCOUNT = 0 WHERE LACCOUNT = @LACCOUNT AND ID != @ID; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Create / Update Message Categories
        public static string NECategory()
        {
            // Creates or updates a message category with a unique name and a PRIORITY; @ID 0
            // creates one and returns its ID in @NID. SR_MESSAGE stores the category on each
            // message, and S_MSGSTAT groups by it.
            return
                "CREATE PROCEDURE ONEX.NES_CATEGORY (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @PRIORITY CHAR(1), @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @T TABLE (ID INT); " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_CATEGORY WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.S_CATEGORY (NAME, PRIORITY) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @PRIORITY); " +
                "    SELECT @NID = ID FROM @T; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.S_CATEGORY WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    UPDATE ONEX.S_CATEGORY SET NAME = @NAME, PRIORITY = @PRIORITY WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Message Category is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Send SR Thread
        public static string SRMessage()
        {
            // Sends one message to a direct recipient, to every salesperson assigned to @REGION,
            // or to both; the sender must be a salesperson. All copies share one date, one
            // DATESORT and one 'M' number from S_GETSNO. @R numbers recipients from 1, with region
            // members after the direct recipient, and the loop skips anyone who is not an active
            // salesperson. A direct recipient who is also a region member is numbered twice and
            // gets two copies. @THREAD above 0 files each copy in that thread; otherwise each copy
            // starts its own thread under its own ID.
            return
                "CREATE PROCEDURE ONEX.SR_MESSAGE (@OPERATOR INT, @SESSION INT, @SOURCE CHAR(1), @SENDER INT, @RECEIPIENT INT, @REGION INT, " +
                "@THREAD INT, @CATEGORY INT, @TEXT VARCHAR(500), @AMOUNT DECIMAL(18,4)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @DATE DATETIME; DECLARE @DATESORT VARCHAR(20); DECLARE @NUMBER VARCHAR(20); " +
                "DECLARE @COUNT INT = 0; DECLARE @COUNTER INT = 0; DECLARE @ID INT = 0; DECLARE @NID INT = 0; " +
                "DECLARE @T TABLE (ID INT); DECLARE @R TABLE(SNO INT, ID INT);  " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  SELECT NAME FROM ONEX.S_SALESMAN WHERE ID = @SENDER; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Invalid sender !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  SET @DATE = GETDATE(); " +
                "  SET @DATESORT = FORMAT(@DATE, 'yyyy.MM.dd.HH.mm.ss'); " +
                "  EXEC ONEX.S_GETSNO 'M', @DATE, @NUMBER OUTPUT; " +
                "  IF @RECEIPIENT > 0 " +
                "  BEGIN " +
                "    INSERT INTO @R (SNO, ID) VALUES (1, @RECEIPIENT); " +
                "  END; " +
                "  IF @REGION > 0 " +
                "  BEGIN " +
                "    INSERT INTO @R (SNO, ID) " +
                "    SELECT ROW_NUMBER() OVER(ORDER BY ID) + IIF(@RECEIPIENT > 0, 1, 0), SALESMAN FROM ONEX.S_REGIONSALESMAN WHERE REGION = @REGION; " +
                "  END; " +
                "  SELECT @COUNT = COUNT(*) FROM @R; " +
                "  SET @COUNTER = 0; " +
                "  WHILE @COUNTER < @COUNT " +
                "  BEGIN " +
                "    SET @ID = 0; " +
                "    SET @NID = 0; " +
                "    SET @COUNTER = @COUNTER + 1; " +
                "    SELECT @ID = ID FROM @R WHERE SNO = @COUNTER; " +
                "    IF EXISTS (SELECT NAME FROM ONEX.S_SALESMAN WHERE ID = @ID AND ACTIVE = 'Y') " +
                "    BEGIN " +
                "      DELETE FROM @T; " +
                "      INSERT INTO ONEX.S_MAILBOX (DATE, DATESORT, CATEGORY, NUMBER, SENDER, RECEIPIENT, TEXT, AMOUNT) " +
                "      OUTPUT INSERTED.ID INTO @T VALUES " +
                "      (@DATE, @DATESORT, @CATEGORY, @NUMBER, @SENDER, @ID, @TEXT, @AMOUNT); " +
                "      SELECT @NID = ID FROM @T; " +
                "      IF @THREAD > 0 " +
                "      BEGIN " +
                "        UPDATE ONEX.S_MAILBOX SET THREAD = @THREAD WHERE ID = @NID; " +
                "      END; " +
                "      ELSE " +
                "      BEGIN " +
                "        UPDATE ONEX.S_MAILBOX SET THREAD = @NID WHERE ID = @NID; " +
                "      END; " +
                "    END; " +
                "  END; " +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        // Dismiss / Delete Messages *
        public static string MDelDis()
        {
            // @TYPE 'R' marks a message dismissed and 'D' deletes it; any other type changes
            // nothing but still commits. Non-'D' sources may act only on messages where they are
            // the recipient, while source 'D' may act on any message. A message that no longer
            // exists raises 'Message is not available now'.
            return
                "CREATE PROCEDURE ONEX.S_DELDIS (@OPERATOR INT, @SESSION INT, @SOURCE CHAR(1), @TYPE CHAR(1), @ID INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  IF @SOURCE = 'D' " +
                "  BEGIN " +
                "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    EXEC ONEX.S_VALIDATESESSION @OPERATOR, @SESSION; " +
                "    IF NOT EXISTS (SELECT CATEGORY FROM ONEX.S_MAILBOX WHERE ID = @ID AND RECEIPIENT = @OPERATOR) " +
                "    BEGIN " +
                "      SET @ERROR = 'Message is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @TYPE = 'R' " +
                "  BEGIN " +
                "    UPDATE ONEX.S_MAILBOX SET DISMISS = 'Y' WHERE ID = @ID;  " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Message is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END; " +
                "  IF @TYPE = 'D' " +
                "  BEGIN " +
                "    DELETE FROM ONEX.S_MAILBOX WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Message is not available now !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "  END;" +
                "  COMMIT TRANSACTION; " +
                "END TRY BEGIN CATCH " +
                "  IF @@TRANCOUNT > 0 " +
                "  BEGIN " +
                "    ROLLBACK TRANSACTION; " +
                "  END; " +
                "  THROW; " +
                "END CATCH; " +
                "RETURN;";
        }

        #endregion Functions & Procedures

    }
}
