/*
 * Creates and later drops this database's views and functions by running SQL text through one
 * SqlCommand that the caller supplies. The text comes from builder methods of this partial class
 * and from CommonSQL. CreateViewsSQLAsync sets CommandText and awaits ExecuteNonQueryAsync for
 * each statement before it moves on, so the objects are built strictly in sequence.
 * RemoveViewsSQLAsync works the same way with removal statements. The command, with whatever
 * connection and transaction the caller attached, is the only shared state, and it is left holding
 * the last statement's text. A failing statement throws out of the method, so earlier steps stay
 * applied and later ones never run.
 */
namespace Dorleno;

public static partial class ViewsSQL
{
	/// <summary>
	/// Each builder's text runs as its own batch through a separate ExecuteNonQueryAsync call. This
	/// matters for definitions such as CREATE VIEW or CREATE FUNCTION, which SQL Server accepts
	/// only as the sole statement in a batch, so the texts cannot be joined into one CommandText.
	/// Where one object's SQL names another, the named object must come earlier in this list.
	/// </summary>
	public static async Task<bool> CreateViewsSQLAsync(Microsoft.Data.SqlClient.SqlCommand Command)
	{
		Command.CommandText = AccountView();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = GoodsView();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = BatchView();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = SalesmanView();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = DocumentView();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = LocationView();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = HeaderView();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = DetailsView();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = IncomeExpense();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = WalkIns();
		await Command.ExecuteNonQueryAsync();
		// This runs before the DOCUMENTS call below because that call's extra column text calls
		// ONEX.UDOCNAME(D.ID).
		Command.CommandText = UDocName();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = DailyIncomeOrExpense();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Accounts();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Items();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Batches();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Categories();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Manufacturers();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = HSNs();
		await Command.ExecuteNonQueryAsync();
		// The four Documents calls differ only in their arguments: a plural name, a singular name,
		// and a comparison fragment such as "<= 11" or "= 14" passed as raw SQL text. Only the
		// first call passes an extra select-list fragment. That fragment ends in a comma and a
		// space so it can sit in front of further columns.
		Command.CommandText = Documents("DOCUMENTS", "DOCUMENT", "<= 11", "ONEX.UDOCNAME(D.ID) AS TYPE, ");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Documents("DELIVERIES", "DELIVERY", "= 14");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Documents("PURCHASEORDERS", "PURCHASEORDER", "= 15");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Documents("SALESORDERS", "SALESORDER", "= 16");
		await Command.ExecuteNonQueryAsync();
		// Each DocumentItems call reuses the comparison fragment of its matching Documents call
		// and passes that call's singular name last. For example, DELIVERYITEMS gets "= 14" and
		// "DELIVERY", which pair with the DELIVERIES call. Changing a document filter means
		// editing both calls.
		Command.CommandText = DocumentItems("DOCUMENTITEMS", "DOCUMENTITEM", "<= 11", "DOCUMENT");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = DocumentItems("DELIVERYITEMS", "DELIVERYITEM", "= 14", "DELIVERY");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = DocumentItems("PURCHASEORDERITEMS", "PURCHASEORDERITEM", "= 15", "PURCHASEORDER");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = DocumentItems("SALESORDERITEMS", "SALESORDERITEM", "= 16", "SALESORDER");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = DocumentAccounts();
		await Command.ExecuteNonQueryAsync();
		// Bills takes its filter as a complete parenthesised predicate on T.DOCUMENT, so the
		// builder's query must supply an alias T. RECEIVABLES matches documents 7 or 8 and
		// PAYABLES matches 4 or 6, and both pass DUEAMOUNT as the last argument.
		Command.CommandText = Bills("RECEIVABLES", "(T.DOCUMENT = 7 OR T.DOCUMENT = 8)", "RECEIVABLE", "DUEAMOUNT");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Bills("PAYABLES", "(T.DOCUMENT = 4 OR T.DOCUMENT = 6)", "PAYABLE", "DUEAMOUNT");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Salesmans();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Routes();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Locations();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = SubAccounts();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Margins();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = AccountBalances();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = ItemBalances();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = BatchBalances();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Addresses();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = ItemMovements();
		await Command.ExecuteNonQueryAsync();
		// The second argument is the OR of the third and fourth. SELLERS gets "T.DOCUMENT = 4 OR
		// T.DOCUMENT = 5", then "T.DOCUMENT = 4" and "T.DOCUMENT = 5" on their own. Any change to
		// a document number has to be made in both places.
		Command.CommandText = BuyersSellers("SELLERS", "T.DOCUMENT = 4 OR T.DOCUMENT = 5", "T.DOCUMENT = 4", "T.DOCUMENT = 5");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = BuyersSellers("BUYERS", "T.DOCUMENT = 7 OR T.DOCUMENT = 9", "T.DOCUMENT = 7", "T.DOCUMENT = 9");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = TurboFIFO();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = NegativeStock();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = StoresLedger();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = ProfitOrLoss();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = Profit();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = AgingStock();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = TurboFIFOOne();
		await Command.ExecuteNonQueryAsync();
		// The Deno variants run last, after TurboFIFO, NegativeStock and StoresLedger, whose names
		// they extend.
		Command.CommandText = TurboFIFODeno();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = NegativeStockDeno();
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = StoresLedgerDeno();
		await Command.ExecuteNonQueryAsync();
		// This is the only way the method returns, and it never returns false. Any failure reaches
		// the caller as an exception from ExecuteNonQueryAsync instead.
		return true;
	}

	/// <summary>
	/// Every removal goes through a CommonSQL helper picked for the kind of object: view, inline
	/// table-valued function, table-valued function or plain function. Some names carry an ONEX. or
	/// DBO. schema prefix and others are bare. The order does not mirror the order of creation.
	/// </summary>
	public static async Task<bool> RemoveViewsSQLAsync(Microsoft.Data.SqlClient.SqlCommand Command)
	{
		Command.CommandText = CommonSQL.RemoveViewSQL("ONEX.ACV");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ONEX.MATV");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ONEX.BATV");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ONEX.SMV");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ONEX.DOCV");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ONEX.LOCV");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ONEX.HEADERV");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ONEX.DETAILV");
		await Command.ExecuteNonQueryAsync();
		// DAILYINCOMEOREXPENSE, SELLERS, BUYERS and ITEMMOVEMENTS go through the inline
		// table-valued function remover, unlike the views around them.
		Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("DAILYINCOMEOREXPENSE");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("SELLERS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("BUYERS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ITEMMOVEMENTS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ACCOUNTS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ITEMS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("BATCHES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("CATEGORIES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("MANUFACTURERS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("HSNS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("DOCUMENTS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("DOCUMENTITEMS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("DELIVERIES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("DELIVERYITEMS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("PURCHASEORDERS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("PURCHASEORDERITEMS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("SALESORDERS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("SALESORDERITEMS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("DOCUMENTACCOUNTS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("RECEIVABLES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("PAYABLES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("SALESMANS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ROUTES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("LOCATIONS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("SUBACCOUNTS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("MARGINS");
		await Command.ExecuteNonQueryAsync();
		// ACCOUNTBALANCES is passed both to RemoveViewSQL and, next, to
		// RemoveInlineTableValuedFunctionSQL, so this name is targeted under both object kinds.
		Command.CommandText = CommonSQL.RemoveViewSQL("ACCOUNTBALANCES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ACCOUNTBALANCES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ITEMBALANCES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("BATCHBALANCES");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveViewSQL("ADDRESSES");
		await Command.ExecuteNonQueryAsync();
		// ONEX.UDOCNAME is removed only after the DOCUMENTS view, whose column text calls it, has
		// already been dropped further up.
		Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.UDOCNAME");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("WALKINS");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.INCOMEEXPENSE");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("TURBOFIFO");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("NEGATIVESTOCK");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("STORESLEDGER");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("PROFIT_OR_LOSS_STATEMENT");
		await Command.ExecuteNonQueryAsync();
		// Within this closing group DBO.PROFIT alone uses RemoveFunctionSQL; the others use the
		// table-valued function remover.
		Command.CommandText = CommonSQL.RemoveFunctionSQL("DBO.PROFIT");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("DBO.AGEING_STOCK");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("DBO.TURBOFIFOONE");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("DBO.TURBOFIFODENO");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("DBO.NEGATIVESTOCKDENO");
		await Command.ExecuteNonQueryAsync();
		Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("DBO.STORESLEDGERDENO");
		await Command.ExecuteNonQueryAsync();
		// As in creation, true is the only result. A failed removal surfaces as an exception,
		// leaving the objects after it in place.
		return true;
	}
}
