/*
 * Reads a comma-separated goods file into an in-memory DataTable named IMPORT, checking each value
 * and then cross-checking fields within each row. The constructor builds the schema. ReadData
 * clears the rows, checks the header against ValidColumns, requires NAME and UNIT, and fills a
 * defaulted row from GetNewRow for each non-blank line. IsNamePresent and IsCodePresent look for
 * duplicates among rows already added and leave the clashing row's position in Repeat for the
 * error text. The first failure is shown through ExceptionMessage and makes ReadData return false.
 */
using System.Data;
using System.IO;

namespace Dorleno;

public class GoodsImport
{
    /// <summary>
    /// Rows enter only through GetNewRow, which adds each row before its values are checked.
    /// </summary>
    public DataTable T;
    /// <summary>
    /// SNO numbers rows from 1 in the order they are added. Repeat is set by IsNamePresent or
    /// IsCodePresent, whichever ran last, to the matching row's position plus one, which is that
    /// row's SNO.
    /// </summary>
    public int SNO, Repeat;
    /// <summary>
    /// Mirrors ReadData's last result and is reset to false at the start of each call and on any
    /// error.
    /// </summary>
    public bool IsValid;

    public string FileName { get; set; }

    /// <summary>
    /// Header cells are matched after trimming and uppercasing. Any other cell, including an empty
    /// one, stops the import with the list from GetColumnNames.
    /// </summary>
    public List<string> ValidColumns = ["NAME", "CODE", "TYPE", "BATCH", "SERIES", "IT", "UNIT", "HSN", "TAX", "CESS", "PURCHASE", "SALE",
        "MRP", "COST", "QUANTITY", "AMOUNT", "CATEGORY", "COMPANY", "PUNIT", "PFACTOR", "WHOLE", "CARD"];

    public GoodsImport(string fileName)
    {
        FileName = fileName;

        // The schema must exist before ReadData runs, because ReadData only clears rows.
        BuildTable();
    }

    /// <summary>
    /// Returns true only when every non-blank line passes both its per-field and cross-field
    /// checks. On the first failure the catch shows the message and returns false, and the rows
    /// added so far, including the failing one, remain in T. Line numbers in messages are indexes
    /// in the file, with the header at 0, and skipped blank lines still count.
    /// </summary>
    public bool ReadData()
    {
        IsValid = false;

        // Resetting the rows and SNO lets the same instance read a file again, with numbering
        // starting over at 1.
        T.Rows.Clear();
        SNO = 0;

        var valids = new List<string>();

        try
        {
            if (!File.Exists(FileName)) throw new DorlenoException("File\n" + FileName + "\ndoes not exist !");

            var lines = File.ReadAllLines(FileName);

            // A file with no lines, or with only a header, is rejected before any column is
            // checked.
            if (lines.Length <= 1) throw new DorlenoException("No Data !");

            var splitter = new char[] { ',' };

            // The header is split on commas with no quote handling, and each name's position in
            // valids is the index of its value on every data line.
            var columns = lines[0].Split(splitter);

            for (int i = 0; i < columns.Length; i++)
            {
                var column = columns[i].Trim().ToUpper();

                if (ValidColumns.Contains(column))
                {
                    // A repeated header name, even in a different case, throws at its second
                    // occurrence.
                    if (!valids.Contains(column))
                        valids.Add(column);
                    else
                        throw new DorlenoException(column + "\nColumn is repeated !" + GetColumnNames());
                }
                else
                    throw new DorlenoException(column + "\nInvalid column name !" + GetColumnNames());
            }

            if (valids.Count == 0) throw new DorlenoException("No valid column !" + GetColumnNames());

            // Both NAME and UNIT must appear in the header, and UNIT must also be non-empty on
            // every line.
            if (!valids.Contains("NAME") || !valids.Contains("UNIT"))
                throw new DorlenoException("Mandatory column(s) missing !" + GetColumnNames());

            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i].Trim();

                // Blank lines create no row but still advance i.
                if (!string.IsNullOrEmpty(line))
                {
                    columns = line.Split(splitter);

                    // The cell count must equal the header count exactly, so a value that contains
                    // a comma fails here.
                    if (columns.Length != valids.Count) throw new DorlenoException("Line : " + i + "\nMissing or excess column(s) !");

                    // The row is added to T before any value is read, so it takes an SNO and stays
                    // in T even if this line then fails.
                    var r = GetNewRow();

                    decimal D = default;

                    for (int c = 0; c < valids.Count; c++)
                    {
                        // Cells are trimmed before parsing or comparison.
                        var s = columns[c].Trim();

                        switch (valids[c])
                        {
                            case "NAME":
                                // The name is passed through GetValidatedSQLText and trimmed again
                                // before the 50-character limit is checked.
                                s = Utility.GetValidatedSQLText(s).Trim();

                                if (s.Length > 0)
                                {
                                    if (s.Length > 50) throw new DorlenoException("Line : " + i + "\n" + s + "\nName is more than 50 characters !");

                                    // When Settings.RepName is true, the duplicate check is
                                    // skipped and repeated names are accepted. Otherwise a
                                    // case-insensitive match with an earlier row throws and cites
                                    // that row's SNO. The current row still has an empty NAME, so
                                    // it never matches itself.
                                    if (Settings.RepName || !IsNamePresent(s))
                                        r["NAME"] = s;
                                    else
                                        throw new DorlenoException("Line : " + i + "\n" + s + "\nThis item is repeated !\n(Line : " + Repeat + ")");
                                }
                                else
                                    throw new DorlenoException("Line : " + i + "\nNAME is empty !");
                                break;

                            case "CODE":
                                s = Utility.GetValidatedSQLText(s).Trim();

                                // CODE is optional on each line: an empty value keeps the default
                                // empty string and is not checked. A non-empty code must be at
                                // most 20 characters and unique regardless of case, so 'a1' after
                                // 'A1' throws.
                                if (s.Length > 0)
                                {
                                    if (s.Length > 20) throw new DorlenoException("Line : " + i + "\n" + s + "\nCode is more than 20 characters !");

                                    if (!IsCodePresent(s))
                                        r["CODE"] = s;
                                    else
                                        throw new DorlenoException("Line : " + i + "\n" + s + "\nThis item Code is repeated !\n(Line : " + Repeat + ")");
                                }
                                break;

                            // CATEGORY, COMPANY and HSN are stored trimmed as given and may be
                            // empty.
                            case "CATEGORY":
                                r["CATEGORY"] = s;
                                break;

                            case "COMPANY":
                                r["COMPANY"] = s;
                                break;

                            case "TYPE":
                                // The comparison is case-sensitive, so 'g' throws; an empty TYPE
                                // keeps the default G.
                                if (s.Length > 0)
                                {
                                    if ((s == "G") || (s == "S"))
                                        r["TYPE"] = s;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nTYPE can be G or S only !");
                                }
                                // else G
                                break;

                            case "BATCH":
                                // BATCH, SERIES and IT follow the same rule: an empty cell keeps
                                // N, and any other value must be an uppercase Y or N, so 'y'
                                // throws.
                                if (s.Length > 0)
                                {
                                    if ((s == "Y") || (s == "N"))
                                        r["BATCH"] = s;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nBATCH can be Y or N only !");
                                }
                                // else N
                                break;

                            case "SERIES":
                                if (s.Length > 0)
                                {
                                    if ((s == "Y") || (s == "N"))
                                        r["SERIES"] = s;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nSERIES can be Y or N only !");
                                }
                                // else N
                                break;

                            case "IT":
                                if (s.Length > 0)
                                {
                                    if ((s == "Y") || (s == "N"))
                                        r["IT"] = s;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nIT can be Y or N only !");
                                }
                                // else N
                                break;

                            case "UNIT":
                                // UNIT is mandatory on every line as well as in the header.
                                if (s.Length > 0)
                                    r["UNIT"] = s;
                                else
                                    throw new DorlenoException("Line : " + i + "\nUNIT is empty !");
                                break;

                            case "HSN":
                                r["HSN"] = s;
                                break;

                            case "TAX":
                                // An empty TAX, or a file without a TAX column, leaves the DBNull
                                // default from GetNewRow. CESS and the prices default to 0
                                // instead.
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                        r["TAX"] = D;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid TAX !");
                                }
                                break;

                            case "CESS":
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                        r["CESS"] = D;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid CESS !");
                                }
                                // else 0
                                break;

                            case "PURCHASE":
                                // PURCHASE, SALE, MRP, COST, QUANTITY and AMOUNT accept any
                                // decimal, including negatives, and an empty cell keeps 0.
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                        r["PURCHASE"] = D;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid PURCHASE !");
                                }
                                // else 0
                                break;

                            case "SALE":
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                        r["SALE"] = D;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid SALE !");
                                }
                                // else 0
                                break;

                            case "MRP":
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                        r["MRP"] = D;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid MRP !");
                                }
                                // else 0
                                break;

                            case "COST":
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                        r["COST"] = D;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid Cost !");
                                }
                                // else 0
                                break;

                            case "QUANTITY":
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                        r["QUANTITY"] = D;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid QUANTITY !");
                                }
                                // else 0
                                break;

                            case "AMOUNT":
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                        r["AMOUNT"] = D;
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid AMOUNT !");
                                }
                                // else 0
                                break;

                            case "PUNIT":
                                // An empty PUNIT leaves the default empty string.
                                if (s.Length > 0) r["PUNIT"] = s;
                                break;

                            case "PFACTOR":
                                // A packing factor must parse and be at least 1: '12' is stored,
                                // '0.5' throws, and an empty cell keeps the default 1.
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                    {
                                        if (D >= 1)
                                            r["PFACTOR"] = D;
                                        else
                                            throw new DorlenoException("Line : " + i + "\nPFACTOR should be >= 1 !");
                                    }
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid PFACTOR !");
                                }
                                // else 1
                                break;

                            case "WHOLE":
                                // WHOLE and CARD must parse and be zero or more; '-1' throws with
                                // the same message as a non-number.
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                    {
                                        if (D >= 0)
                                            r["WHOLE"] = D;
                                        else
                                            throw new DorlenoException("Line : " + i + "\nInvalid WHOLE !");
                                    }
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid WHOLE !");
                                }
                                // else 0
                                break;

                            case "CARD":
                                if (s.Length > 0)
                                {
                                    if (decimal.TryParse(s, out D))
                                    {
                                        if (D >= 0)
                                            r["CARD"] = D;
                                        else
                                            throw new DorlenoException("Line : " + i + "\nInvalid CARD !");
                                    }
                                    else
                                        throw new DorlenoException("Line : " + i + "\nInvalid CARD !");
                                }
                                // else 0
                                break;
                        }
                    }

                    // The cross-field checks read back from the row, so fields the file leaves out
                    // take part with their defaults: TYPE G, BATCH and SERIES N, and QUANTITY and
                    // AMOUNT 0.
                    string TY = (string)r["TYPE"];
                    string BA = (string)r["BATCH"];
                    string SE = (string)r["SERIES"];
                    decimal QT = (decimal)r["QUANTITY"];
                    decimal AM = (decimal)r["AMOUNT"];

                    // A service, TYPE S, can be neither batch-wise nor series-wise.
                    if ((TY == "S") && (BA == "Y")) throw new DorlenoException("Line : " + i + "\nService can not be maintained batch-wise !");

                    if ((TY == "S") && (SE == "Y")) throw new DorlenoException("Line : " + i + "\nService can not be maintained series-wise !");

                    // Batch-wise items cannot carry opening stock in this import. This check runs
                    // before the batch-and-series test, so BATCH Y, SERIES Y with QUANTITY 5
                    // reports the batch-wise message first.
                    if (BA == "Y")
                    {
                        if ((QT != 0) || (AM != 0)) throw new DorlenoException("Line : " + i + "\nThis item is maintained batch-wise.\nCan not import Opening Stock here !");
                    }

                    if (SE == "Y")
                    {
                        if ((QT != 0) || (AM != 0)) throw new DorlenoException("Line : " + i + "\nThis item is maintained series-wise.\nCan not import Opening Stock here !");
                    }

                    // An item cannot be both batch-wise and series-wise. This is reached only when
                    // quantity and amount are both zero, since otherwise an earlier check throws.
                    if ((BA == "Y") && (SE == "Y")) throw new DorlenoException("Line : " + i + "\nThis item is maintained batch and series-wise !");

                    // A service passing the earlier checks has BATCH and SERIES N, so this check
                    // is what rejects any opening stock on it.
                    if (TY == "S")
                    {
                        if ((QT != 0) || (AM != 0)) throw new DorlenoException("Line : " + i + "\nThis item is service.\nCan not import Opening Stock !");
                    }

                    // Opening quantity and amount must be given together: QUANTITY 10 with AMOUNT
                    // 0 throws, as does QUANTITY 0 with AMOUNT 250, while both zero pass.
                    if ((QT > 0) && (AM == 0)) throw new DorlenoException("Line : " + i + "\nQUANTITY is not zero but AMOUNT is zero !");

                    if ((QT == 0) && (AM > 0)) throw new DorlenoException("Line : " + i + "\nQUANTITY is zero but AMOUNT is not zero !");

                    // ICON is set only after every check on the line passes, so the row left by a
                    // failing line keeps 'None'.
                    r["ICON"] = ((string)r["TYPE"] == "G" ? "Goods" : "Service");
                }
            }

            IsValid = true;
        }
        catch (Exception ex)
        {
            IsValid = false;

            // Errors are shown here instead of propagating, so callers see a failure only through
            // the return value and IsValid.
            ExceptionMessage.ShowError(ex, "Error");
        }

        return IsValid;
    }

    /// <summary>
    /// Scans every row added so far and compares its trimmed, uppercased NAME with the uppercased
    /// argument. The first match sets Repeat to its position plus one and stops the scan; with no
    /// match, Repeat is 0.
    /// </summary>
    public bool IsNamePresent(string Goods)
    {
        bool result = false;

        Repeat = 0;

        Goods = Goods.ToUpper();

        for (int i = 0; i < T.Rows.Count; i++)
        {
            if (((string)T.Rows[i]["NAME"]).Trim().ToUpper() == Goods)
            {
                result = true;
                Repeat = i + 1;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Works like IsNamePresent but on CODE. The empty-string guard means an empty code never
    /// counts as present, so any number of rows may leave CODE blank.
    /// </summary>
    public bool IsCodePresent(string Code)
    {
        bool result = false;

        Repeat = 0;

        Code = Code.ToUpper();

        if (!string.IsNullOrEmpty(Code))
        {
            for (int i = 0; i < T.Rows.Count; i++)
            {
                if (((string)T.Rows[i]["CODE"]).Trim().ToUpper() == Code)
                {
                    result = true;
                    Repeat = i + 1;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Creates a fresh table, replacing any earlier one. Besides the file columns it holds SNO,
    /// CONVERSION, the ID columns, IMPORT, OPEN, PACKING, ERROR, MESSAGE and ICON; of these,
    /// ReadData sets only ICON.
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
        c = new DataColumn("CATEGORY", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("COMPANY", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("TYPE", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("BATCH", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("SERIES", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("IT", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("UNIT", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("HSN", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("TAX", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("CESS", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("PURCHASE", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("SALE", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("MRP", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("COST", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("WHOLE", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("CARD", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("QUANTITY", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("AMOUNT", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("CONVERSION", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("PUNIT", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("PFACTOR", typeof(System.Decimal));
        T.Columns.Add(c);
        c = new DataColumn("CATID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("COMID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("BATCHID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("UNITID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("HSNID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("TAXID", typeof(System.Int32));
        T.Columns.Add(c);
        c = new DataColumn("IMPORT", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("OPEN", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("PACKING", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("ERROR", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("MESSAGE", typeof(System.String));
        T.Columns.Add(c);
        c = new DataColumn("ICON", typeof(System.String));
        T.Columns.Add(c);
    }

    /// <summary>
    /// Sets the defaults that the per-field rules fall back on: TYPE G, BATCH, SERIES and IT N,
    /// PFACTOR 1, and 0 for the other numbers. TAX is DBNull and PACKING is not assigned, so both
    /// read as DBNull. SNO is incremented before use, so the first row gets 1, and the row is added
    /// to T before it is returned.
    /// </summary>
    public DataRow GetNewRow()
    {
        SNO++;

        var r = T.NewRow();

        r["SNO"] = SNO;
        r["NAME"] = "";
        r["CODE"] = "";
        r["CATEGORY"] = "";
        r["COMPANY"] = "";
        r["TYPE"] = "G";
        r["BATCH"] = "N";
        r["SERIES"] = "N";
        r["IT"] = "N";
        r["UNIT"] = "";
        r["HSN"] = "";
        r["TAX"] = DBNull.Value;
        r["CESS"] = 0m;
        r["PURCHASE"] = 0m;
        r["SALE"] = 0m;
        r["MRP"] = 0m;
        r["COST"] = 0m;
        r["WHOLE"] = 0m;
        r["CARD"] = 0m;
        r["QUANTITY"] = 0m;
        r["AMOUNT"] = 0m;
        r["CONVERSION"] = 0m;
        r["PUNIT"] = "";
        r["PFACTOR"] = 1m;
        r["CATID"] = 0;
        r["COMID"] = 0;
        r["BATCHID"] = 0;
        r["UNITID"] = 0;
        r["HSNID"] = 0;
        r["TAXID"] = 0;
        r["IMPORT"] = "N";
        r["OPEN"] = "N";
        r["ERROR"] = "N";
        r["MESSAGE"] = "";
        r["ICON"] = "None";

        T.Rows.Add(r);

        return r;
    }

    /// <summary>
    /// This text is appended to header errors. It is written by hand rather than built from
    /// ValidColumns, and the IT line embeds Settings.Global.TaxSystem at the moment the message is
    /// built.
    /// </summary>
    public static string GetColumnNames()
    {
        return "\n\nMandatory Columns :\nNAME, UNIT\n\n" +
            "Optional Columns :\nCODE, CATEGORY, COMPANY, TYPE, BATCH, SERIES, IT, HSN, TAX, CESS, \n" +
            "PUCHASE, SALE, MRP, COST, QUANTITY, AMOUNT, PUNIT, PFACTOR\n" +
            $"\nAllowed Values :\nTYPE (Goods or Service) : G or S - Default Value is G\n" +
            "BATCH (Maintain Batch-wise) : Y or N - Default Value is N\n" +
            "SERIES (Maintain Series-wise) : Y or N - Default Value is N\n" +
            $"IT (Sale Price is Inclusive of {Settings.Global.TaxSystem}) : Y or N - Default Value is N\n" +
            "PUNIT and PFACTOR : Packing Unit and its Conversion Factor, which should be >= 1\n" +
            "WHOLE : Wholesale Price\nCARD : Card Sale Price (Special Price)";
    }
}
