/*
 * Builds a new in-memory DataTable of fixed entries. Each entry names a table in TABLENAME, a
 * comma-plus-space separated column list in COLNAMES and a second list in INCNAMES. Each call
 * creates and returns a fresh table, so a caller can modify it without affecting any other caller.
 */
using System.Data;

namespace Dorleno;

public static class IndexClasses
{
	/// <summary>
	/// The three string columns are added before any row, because assigning a DataRow value by
	/// column name requires that column to exist. No primary key or unique constraint is set, so
	/// repeated TABLENAME values are allowed; the result holds 24 rows in insertion order.
	/// </summary>
	public static DataTable GetIndexTable()
	{
		DataTable dataTable = new DataTable();
		DataColumn column = new DataColumn("TABLENAME", typeof(string));
		dataTable.Columns.Add(column);
		column = new DataColumn("COLNAMES", typeof(string));
		dataTable.Columns.Add(column);
		column = new DataColumn("INCNAMES", typeof(string));
		dataTable.Columns.Add(column);
		DataRow dataRow = dataTable.NewRow();
		// ACCOUNT appears twice, once with NAME and once with CODE, so a lookup keyed on TABLENAME
		// alone would merge or lose one of them.
		dataRow["TABLENAME"] = "ACCOUNT";
		dataRow["COLNAMES"] = "NAME";
		// Entries with nothing in INCNAMES store an empty string rather than DBNull, so a consumer
		// testing for DBNull will not treat them as missing.
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "ACCOUNT";
		dataRow["COLNAMES"] = "CODE";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "ADBAL";
		// Multi-column entries keep their order inside the string; ADBAL, for example, yields
		// "ACCOUNT, DATE", and splitting on the comma leaves a leading space on DATE unless it is
		// trimmed.
		dataRow["COLNAMES"] = "ACCOUNT, DATE";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "AYBAL";
		dataRow["COLNAMES"] = "ACCOUNT, FINYEAR";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "GOODS";
		dataRow["COLNAMES"] = "NAME";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "GOODS";
		dataRow["COLNAMES"] = "CODE";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "BATCH";
		dataRow["COLNAMES"] = "GOODS";
		// BATCH is the first entry with a non-empty INCNAMES, listing eight names.
		dataRow["INCNAMES"] = "CONVERSION, PRATE, MRP, COSTRATE, SRATEA, SRATEB, SRATEC, SRATED";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "INVENTORY";
		dataRow["COLNAMES"] = "GOODS";
		dataRow["INCNAMES"] = "BATCH, LOCATION, CONVERSION, OSTOCK, OVALUE, STOCK";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "GDBAL";
		dataRow["COLNAMES"] = "INVENTORY";
		// GDBAL has INVENTORY in COLNAMES, and its INCNAMES repeats GOODS, BATCH and LOCATION
		// alongside six more names.
		dataRow["INCNAMES"] = "GOODS, BATCH, LOCATION, TYPE, TRANS, DATE, SIDE, QUANTITY, AMOUNT";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "TRANSCOMM";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		// Like ACCOUNT, GOODS, FINTRANS and BILL, TRANS has two entries that differ in COLNAMES;
		// its second entry carries ten names in INCNAMES.
		dataRow["TABLENAME"] = "TRANS";
		dataRow["COLNAMES"] = "TRANSORT";
		dataRow["INCNAMES"] = "ID, DATESORT, DOCUMENT, TYPE, LOCATION";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "TRANS";
		dataRow["COLNAMES"] = "DATE";
		dataRow["INCNAMES"] = "DOCUMENT, TYPE, LOCATION, BALANCE, ACCOUNT, PEOPLE, SALESMAN, ROUTE, CARDHOLDER, CONSULTANT";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "TRANSINFO";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "FINTRANS";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "FINTRANS";
		// This second FINTRANS entry pairs two columns and has the longest INCNAMES list, with
		// twelve names.
		dataRow["COLNAMES"] = "ACCOUNT, DATESORT";
		dataRow["INCNAMES"] = "DOCUMENT, TRANS, TRANSTYPE, DATE, TRANSORT, NUMBER, OACCOUNT, DEBIT, CREDIT, RECONCILED, RECONDATE, NARRATION";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "INVTRANS";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "GOODS, BATCH, INVENTORY";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "ITEMTRANS";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "CHARGETRANS";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "GSTTRANS";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "ADVANCE";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "TAXTRANS";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "NOTETRANS";
		dataRow["COLNAMES"] = "TRANS";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "BILL";
		// BILL has one entry whose COLNAMES equals its own table name and a second entry for
		// PAYMENT.
		dataRow["COLNAMES"] = "BILL";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		dataRow = dataTable.NewRow();
		dataRow["TABLENAME"] = "BILL";
		dataRow["COLNAMES"] = "PAYMENT";
		dataRow["INCNAMES"] = "";
		dataTable.Rows.Add(dataRow);
		// The caller owns the returned table; nothing here keeps a reference to it.
		return dataTable;
	}
}
