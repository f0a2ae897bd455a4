/*
 * Reads a comma-separated accounts file into an in-memory DataTable named IMPORT, with one row for
 * each non-blank data line, and checks each value as it goes. The constructor builds the table
 * schema once. ReadData then clears the rows, checks the header against ValidColumns, and for each
 * data line takes a defaulted row from GetNewRow and overwrites the fields the file supplies.
 * IsPresent finds duplicate names by scanning rows already added and records the clashing row in
 * Repeat. Any failure is shown through ExceptionMessage and makes both ReadData's result and
 * IsValid false.
 */
using System.Data;
using System.IO;

namespace Dorleno;

public class AccountsImport
{
    /// <summary>
    /// Holds every parsed row. Its columns come from BuildTable, and rows are added only through
    /// GetNewRow, so a row is already in T before its fields are checked.
    /// </summary>
    public DataTable T;
    /// <summary>
    /// SNO numbers rows from 1 in the order they are added. IsPresent sets Repeat to the matching
    /// row's position plus one, which equals that row's SNO.
    /// </summary>
    public int SNO, Repeat;
    /// <summary>
    /// Mirrors ReadData's last result: it stays false until a whole file passes and goes back to
    /// false on any thrown error.
    /// </summary>
    public bool IsValid;

    public string FileName { get; set; }

    /// <summary>
    /// Header cells must come from this list and are matched after trimming and uppercasing, so '
    /// name ' counts as NAME. Any cell outside the list stops the import, including an empty cell
    /// left by a trailing comma.
    /// </summary>
    public List<string> ValidColumns = ["NAME", "CODE", "GROUPNAME", "DEBIT", "CREDIT", "ADA", "ADB", "CITY", "STATE",
        "COUNTRY", "PIN", "MOBILE", "TIN", "BILL", "SALESMAN", "ROUTE", "CREDITPERIOD", "CREDITLIMIT"];

    public AccountsImport(string fileName)
    {
        FileName = fileName;

        // The schema must exist before ReadData runs, because ReadData only clears rows and never
        // rebuilds columns.
        BuildTable();
    }

    /// <summary>
    /// Returns true only when every data line passes. The first failing check throws, the catch
    /// shows the message and false is returned, and rows added before the failure stay in T.
    /// Messages give the line's index in the file, so the first line after the header is reported
    /// as Line : 1, and blank lines still count.
    /// </summary>
    public bool ReadData()
    {
        IsValid = false;

        // Clearing the rows and resetting SNO lets ReadData run again on the same instance, with
        // numbering starting over at 1.
        T.Rows.Clear();
        SNO = 0;

        var valids = new List<string>();

        try
        {
            if (!File.Exists(FileName)) throw new DorlenoException("File\n" + FileName + "\ndoes not exist !");

            var lines = File.ReadAllLines(FileName);

            // An empty file, or one that holds only the header line, is rejected.
            if (lines.Length <= 1) throw new DorlenoException("No Data !");

            var splitter = new char[] { ',' };

            // The header is split on commas with no quote handling. The position of each name in
            // valids gives the index of its value in every data line.
            var columns = lines[0].Split(splitter);

            for (int i = 0; i < columns.Length; i++)
            {
                var column = columns[i].Trim().ToUpper();

                if (ValidColumns.Contains(column))
                {
                    // A name that appears twice, as in NAME,CODE,name, throws at the second
                    // occurrence because both forms normalise to NAME.
                    if (!valids.Contains(column))
                        valids.Add(column);
                    else
                        throw new DorlenoException(column + "\nColumn is repeated !" + GetColumnNames());
                }
                else
                    throw new DorlenoException(column + "\nInvalid column name !" + GetColumnNames());
            }

            if (valids.Count == 0) throw new DorlenoException("No valid column !" + GetColumnNames());

            // NAME is the one mandatory column; every other column falls back to the defaults set
            // in GetNewRow.
            if (!valids.Contains("NAME")) throw new DorlenoException("Mandatory column(s) missing !" + GetColumnNames());

            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i].Trim();

                // Blank or whitespace-only lines are skipped without creating a row, but they
                // still advance i.
                if (!String.IsNullOrEmpty(line))
                {
                    columns = line.Split(splitter);

                    // Each data line must have exactly as many cells as the header. A value that
                    // contains a comma splits into an extra cell and fails here.
                    if (columns.Length != valids.Count) throw new DorlenoException("Line : " + i + "\nMissing or excess column(s) !");

                    // The row is added to T here, before its values are read, so it takes the next
                    // SNO even if a later check on this line throws.
                    var r = GetNewRow();

                    decimal DT = default;
                    decimal CR;
                    int P = 0;

                    for (int c = 0; c < valids.Count; c++)
                    {
                        // Each cell is trimmed before it is matched, so ' 100 ' parses as 100.
                        var s = columns[c].Trim();

                        switch (valids[c])
                        {
                            case "NAME":
                                // The name goes through GetValidatedSQLText and is trimmed again
                                // before the length and duplicate checks, so the 50-character
                                // limit applies to the processed text.
                                s = Utility.GetValidatedSQLText(s).Trim();

                                if (s.Length > 0)
                                {
                                    if (s.Length > 50) throw new DorlenoException("Line : " + i + "\n" + s + "\nName is more than 50 characters !");

                                    // The current row is already in T with an empty NAME, so it
                                    // cannot match itself. The comparison ignores case: 'Cash'
                                    // after 'CASH' throws and reports the earlier row's SNO.
                                    if (!IsPresent(s))
                                        r["NAME"] = s;
                                    else
                                        throw new DorlenoException("Line : " + i + "\n" + s + "\nThis account is repeated !\n(Line : " + Repeat + ")");
                                }
                                else
                                    throw new DorlenoException("Line : " + i + "\nNAME is empty !");
                                break;

                            case "CODE":
                                s = Utility.GetValidatedSQLText(s).Trim();
                                r["CODE"] = s;
                                break;

                            // GROUPNAME, SALESMAN and ROUTE are stored trimmed but are not passed
                            // through GetValidatedSQLText, and they may be empty.
                            case "GROUPNAME":            
                                r["GROUPNAME"] = s;
                                break;

                            case "DEBIT":
                                // An empty DEBIT keeps the default 0 from GetNewRow, while a
                                // non-numeric value such as 'abc' throws.
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out DT))
                                        r["DEBIT"] = DT;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid DEBIT !");
                                }
                                // else 0
                                break;

                            case "CREDIT":
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out DT))
                                        r["CREDIT"] = DT;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid CREDIT !");
                                }
                                // else 0
                                break;

                            case "ADA":
                                s = Utility.GetValidatedSQLText(s).Trim();
                                r["ADA"] = s;
                                break;

                            case "ADB":
                                s = Utility.GetValidatedSQLText(s).Trim();
                                r["ADB"] = s;
                                break;

                            case "CITY":
                                s = Utility.GetValidatedSQLText(s).Trim();
                                r["CITY"] = s;
                                break;

                            case "STATE":
                                s = Utility.GetValidatedSQLText(s).Trim();
                                r["STATE"] = s;
                                break;

                            case "COUNTRY":
                                s = Utility.GetValidatedSQLText(s).Trim();
                                r["COUNTRY"] = s;
                                break;

                            case "PIN":
                                s = Utility.GetValidatedSQLText(s).Trim();
                                r["PIN"] = s;
                                break;

                            case "MOBILE":
                                s = Utility.GetValidatedSQLText(s).Trim();
                                r["MOBILE"] = s;
                                break;

                            case "TIN":
                                s = Utility.GetValidatedSQLText(s).Trim();
                                r["TIN"] = s;
                                break;

                            case "BILL":
                                // Only Y, in any case, turns billing on: 'y' is stored as Y, while
                                // 'yes' or an empty cell is stored as N.
                                s = Utility.GetValidatedSQLText(s).Trim().ToUpper();
                                r["BILL"] = (s == "Y" ? s : "N");
                                break;

                            case "SALESMAN":
                                r["SALESMAN"] = s;
                                break;

                            case "ROUTE":
                                r["ROUTE"] = s;
                                break;

                            case "CREDITPERIOD":
                                // An empty CREDITPERIOD keeps 0. A value must parse as a whole
                                // number, so '30.5' is rejected.
                                if (s.Length > 0)
                                {
                                    if (Int32.TryParse(s, out P))
                                        r["CREDITPERIOD"] = P;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid CREDITPERIOD !");
                                }
                                break;

                            case "CREDITLIMIT":
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out DT))
                                        r["CREDITLIMIT"] = DT;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid CREDITLIMIT !");
                                }
                                // else 0
                                break;
                        }
                    }

                    // The balance check reads its values back from the row, so a DEBIT or CREDIT
                    // column missing from the file counts as 0.
                    var DR = (decimal)r["DEBIT"];
                    CR = (decimal)r["CREDIT"];

                    // A line may carry a debit or a credit, but not both above zero: DEBIT 100
                    // with CREDIT 0 passes, while DEBIT 100 with CREDIT 50 throws.
                    if ((DR > 0) && (CR > 0)) throw new DorlenoException("Line : " + i + "\nInvalid Opening Balance !\nDEBIT and CREDIT are present.");
                }
            }

            IsValid = true;
        }
        catch (Exception ex)
        {
            IsValid = false;

            // Errors are shown to the user here instead of propagating, so callers learn of a
            // failure only through the return value and IsValid.
            ExceptionMessage.ShowError(ex, "Error");
        }

        return IsValid;
    }

    /// <summary>
    /// Scans every row added so far and compares its trimmed, uppercased NAME with the uppercased
    /// argument. It stops at the first match and stores that row's position plus one in Repeat;
    /// with no match, Repeat stays 0.
    /// </summary>
    public bool IsPresent(string Account)
    {
        bool result = false;

        Repeat = 0;

        Account = Account.ToUpper();

        for (int i = 0; i < T.Rows.Count; i++)
        {
            if (((string)T.Rows[i]["NAME"]).Trim().ToUpper() == Account)
            {
                result = true;
                Repeat = i + 1;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Creates a fresh table, discarding any earlier one. Besides the file columns it holds SNO and
    /// columns such as GROUPID, STATEID, REGISTERED, IMPORT and ERROR, which ReadData never sets,
    /// so they keep the defaults from GetNewRow.
    /// </summary>
    public void BuildTable()
    {
        T = new DataTable();
        T.TableName = "IMPORT";

        var c = new DataColumn("SNO", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("NAME", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("CODE", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("GROUPNAME", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("DEBIT", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("CREDIT", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("GROUPID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("ADA", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("ADB", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("CITY", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("STATE", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("STATEID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("COUNTRY", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("COUNTRYID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("PIN", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("MOBILE", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("TIN", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("REGISTERED", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("BILL", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("SALESMAN", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("SALESMANID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("ROUTE", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("ROUTEID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("CREDITPERIOD", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("CREDITLIMIT", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("IMPORT", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("OPEN", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("ADDRESS", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("BILLWISE", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("ERROR", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("MESSAGE", typeof(System.String));
        T.Columns.Add(c);
    }

    /// <summary>
    /// Gives every column a non-null default, so later casts such as (decimal)r["DEBIT"] succeed
    /// even when the file omits that column. STATEID and COUNTRYID start from Settings rather than
    /// from 0. SNO is incremented first, so the first row gets 1, and the row is added to T before
    /// it is returned.
    /// </summary>
    public DataRow GetNewRow()
    {
        SNO++;

        var r = T.NewRow();

        r["SNO"] = SNO;
        r["NAME"] = "";
        r["CODE"] = "";
        r["GROUPNAME"] = "";
        r["DEBIT"] = 0m;
        r["CREDIT"] = 0m;
        r["GROUPID"] = 0;
        r["ADA"] = "";
        r["ADB"] = "";
        r["CITY"] = "";
        r["STATE"] = "";
        r["STATEID"] = Settings.StateId;
        r["COUNTRY"] = "";
        r["COUNTRYID"] = Settings.CountryId;
        r["PIN"] = "";
        r["MOBILE"] = "";
        r["TIN"] = "";
        r["REGISTERED"] = "N";
        r["BILL"] = "N";
        r["SALESMAN"] = "";
        r["SALESMANID"] = 0;
        r["ROUTE"] = "";
        r["ROUTEID"] = 0;
        r["CREDITPERIOD"] = 0;
        r["CREDITLIMIT"] = 0;
        r["IMPORT"] = "N";
        r["OPEN"] = "N";
        r["ADDRESS"] = "N";
        r["BILLWISE"] = "N";
        r["ERROR"] = "N";
        r["MESSAGE"] = "";

        T.Rows.Add(r);

        return r;
    }

    /// <summary>
    /// This text is appended to header errors to list the accepted columns. It is fixed text and is
    /// not built from ValidColumns.
    /// </summary>
    public static string GetColumnNames()
    {
        return "\n\nMandatory Columns :\nNAME\n\n" +
            "Optional Columns :\nCODE, GROUPNAME, DEBIT, CREDIT\n" +
            "ADA, ADB, CITY, STATE, COUNTRY, PIN, MOBILE, TIN, BILL, SALESMAN, ROUTE, " +
            "CREDITPERIOD, CREDITLIMIT\n" +
            "\nBILL : Y - Enable Bill Payment Tracking";
    }
}
