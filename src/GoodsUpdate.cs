/*
 * Imports goods updates from a comma-separated text file into a DataTable, checks each row against
 * the database, then writes the changes back. BuildTable must create the table's columns before
 * ReadData runs, because GetNewRow fills columns by name. ReadData parses and checks the file,
 * adding rows through GetNewRow, and then calls ValidateAsync, which looks up each item and vendor
 * and records their IDs and any error in the row. Update then reads those IDs to build UPDATE,
 * DELETE and INSERT statements for each row. Failures are caught and shown through
 * ExceptionMessage.ShowError, and each step reports success as a bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Data;
using Microsoft.Data.SqlClient;


namespace Dorleno;

public class GoodsUpdate
{
    public string FileName { get; set; } = "";
    /// <summary>
    /// Help text appended to every header error so the user sees which column names are accepted;
    /// it lists the same names as ValidColumns.
    /// </summary>
    public static string ValidColumnNames = "Mandatory Columns :\nNAME or CODE" +
                "\n\nOptional Columns :" +
                "\nVENDORCODE, VENDORNAME, DESCRIPTION, LONGNAME, LABELNAME, URL," +
                "\nEXPIREDAYS, HEADER, CAPTION" +
                "\n\nAllowed Values :" +
                "\nEXPIREDAYS : Number of Days to Expire" +
                "\nLABELNAME : Name on Barcode Label" +
                "\nURL : Item image Url" +
                "\nDESCRIPTION : Item Description. Use character # for line breaks" +
                "\nHEADER : Description Header" +
                "\nCAPTION : Image Caption";
    /// <summary>
    /// Running serial number for rows made by GetNewRow; ReadData resets it to 0, and blank input
    /// lines don't use up a number, so SNO can differ from the line's position in the file.
    /// </summary>
    public int SNO = 0;
    /// <summary>
    /// One-based position in T of the row last matched by IsNamePresent or IsCodePresent, or 0 when
    /// the last search found nothing.
    /// </summary>
    public int Repeat = 0;
    /// <summary>
    /// Count of lookup failures in ValidateAsync. Only ReadData resets it, so calling ValidateAsync
    /// again without ReadData adds to the earlier count.
    /// </summary>
    public int Errors = 0;
    /// <summary>
    /// Result of the last ReadData: true only when the file parsed and every row passed
    /// ValidateAsync.
    /// </summary>
    public bool IsValid = false;
    /// <summary>
    /// Header names accepted in the file's first line, compared after trimming and upper-casing;
    /// each has a matching case in ReadData's switch.
    /// </summary>
    public List<string> ValidColumns = new()
    {
        "NAME",
        "CODE",
        "VENDORCODE",
        "VENDORNAME",
        "DESCRIPTION",
        "LONGNAME",
        "LABELNAME",
        "URL",
        "EXPIREDAYS",
        "HEADER",
        "CAPTION"
    };
    /// <summary>
    /// Rows read from the file plus their lookup and update results; BuildTable replaces it with a
    /// table that has the needed columns.
    /// </summary>
    public DataTable T = new();

    /// <summary>
    /// Returns true only if the whole file parses and validates; any problem throws a
    /// DorlenoException that the catch below shows to the user, leaving IsValid false. Rows added
    /// before the failure stay in T.
    /// </summary>
    public async Task<bool> ReadData(string fileName)
    {
        FileName = fileName;
        // Reset state left by any earlier import so the rows, counts and result describe only this
        // file.
        T.Rows.Clear();
        IsValid = false;
        Errors = 0;
        SNO = 0;

        // Header names in file order; the name at index i is the column that the i-th
        // comma-separated field of each data line belongs to.
        List<string> Columns = [];

        try
        {
            if (!File.Exists(FileName))
            {
                throw new DorlenoException("File\n" + FileName + "\ndoes not exist !");
            }

            string[] Lines = File.ReadAllLines(FileName);
            // An empty file, or one with only a header line, has no rows to import.
            if (Lines.Length <= 1)
            {
                throw new DorlenoException("No Data !");
            }

            // Fields are split on commas with no quoting, so no value can itself contain a comma.
            char[] Separators = [','];
            string[] Words = Lines[0].Split(Separators);
            // Every header field must be a known column and appear once; an empty field, such as
            // the one after a trailing comma in NAME, is rejected as an invalid name.
            for (int i = 0; i < Words.Length; i++)
            {
                string Column = Words[i].Trim().ToUpper();
                if (ValidColumns.Contains(Column))
                {
                    if (!Columns.Contains(Column))
                    {
                        Columns.Add(Column);
                    }
                    else
                    {
                        throw new DorlenoException(Column + "\nColumn is repeated !\n\n" + ValidColumnNames);
                    }
                }
                else
                {
                    throw new DorlenoException(Column + "\nInvalid column name !\n\n" + ValidColumnNames);
                }
            }

            if (Columns.Count == 0)
            {
                throw new DorlenoException("No valid column(s)\nor the first row does not contain column captions !\n\n" + ValidColumnNames);
            }
        
            // An item must be identifiable by at least one of NAME or CODE.
            if (!Columns.Contains("NAME") && !Columns.Contains("CODE"))
            {
                throw new DorlenoException("Mandatory column(s) missing !\n\n" + ValidColumnNames);
            }

            // Starts at 1 to skip the header; LineNo is the zero-based index, so an error on the
            // third line of the file is reported as Line : 2.
            for (int LineNo = 1; LineNo < Lines.Length; LineNo++)
            {
                string Line = Lines[LineNo].Trim();
                // Blank lines are skipped without creating a row.
                if (!string.IsNullOrEmpty(Line))
                {
                    Words = Line.Split(Separators);
                    // The field count must match the header exactly; with a header NAME,CODE the
                    // line ABC,12,X has three fields and is rejected.
                    if (Words.Length != Columns.Count)
                    {
                        throw new DorlenoException("Line : " + LineNo.ToString() + "\nMissing or excess column(s) !");
                    }

                    // The row is added to T here, before its fields are checked, so a later error
                    // on this line leaves a partly filled row in T.
                    DataRow R = GetNewRow();
                    int EXPIREDAYS = 0;

                    for (int i = 0; i < Columns.Count; i++)
                    {
                        string Value = Words[i].Trim();
                        switch (Columns[i])
                        {
                            case "NAME":
                                // An empty NAME keeps the default empty string; only a non-empty
                                // name is checked against the 50-character limit.
                                Value = Utility.GetValidatedSQLText(Value).Trim();
                                if (Value.Length > 0)
                                {
                                    if (Value.Length > 50)
                                    {
                                        throw new DorlenoException("Line : " + LineNo.ToString() + "\n" + Value + "\nName is more than 50 characters !");
                                    }
                                    R["NAME"] = Value;
                                }
                                break;

                            case "CODE":
                                // Same handling as NAME but with a 20-character limit.
                                Value = Utility.GetValidatedSQLText(Value).Trim();
                                if (Value.Length > 0)
                                {
                                    if (Value.Length > 20)
                                    {
                                        throw new DorlenoException("Line : " + LineNo.ToString() + "\n" + Value + "\nCode is more than 20 characters !");
                                    }
                                    R["CODE"] = Value;
                                }
                                break;

                            case "VENDORCODE":
                                Value = Utility.GetValidatedSQLText(Value).Trim();
                                R["VENDORCODE"] = Value;
                                break;

                            case "VENDORNAME":
                                Value = Utility.GetValidatedSQLText(Value).Trim();
                                R["VENDORNAME"] = Value;
                                break;

                            case "DESCRIPTION":
                                Value = Utility.GetValidatedSQLText(Value).Trim().Replace(',', ' ');
                                // Each # becomes a line break, so a#b is stored as two lines.
                                Value = Value.Replace("#", "\n");
                                R["DESCRIPTION"] = Value;
                                break;

                            case "LONGNAME":
                                Value = Utility.GetValidatedSQLText(Value).Trim().Replace(',', ' ');
                                R["LONGNAME"] = Value;
                                break;

                            case "LABELNAME":
                                Value = Utility.GetValidatedSQLText(Value).Trim().Replace(',', ' ');
                                R["LABELNAME"] = Value;
                                break;

                            case "URL":
                                Value = Utility.GetValidatedSQLText(Value).Trim().Replace(',', ' ');
                                R["URL"] = Value;
                                break;

                            case "EXPIREDAYS":
                                // An empty field keeps the default 0; anything int.TryParse
                                // rejects, such as 10.5, stops the import. Negative numbers are
                                // accepted here.
                                if (Value.Length > 0)
                                {
                                    if (int.TryParse(Value, out EXPIREDAYS))
                                    {
                                        R["EXPIREDAYS"] = EXPIREDAYS;
                                    }
                                    else
                                    {
                                        throw new DorlenoException("Line : " + LineNo.ToString() + "\nInvalid EXPIREDAYS !");
                                    }
                                }
                                break;

                            case "HEADER":
                                Value = Utility.GetValidatedSQLText(Value).Trim().Replace(',', ' ');
                                R["HEADER"] = Value;
                                break;

                            case "CAPTION":
                                Value = Utility.GetValidatedSQLText(Value).Trim().Replace(',', ' ');
                                R["CAPTION"] = Value;
                                break;
                        }
                    }

                    // Having both columns in the header is not enough: each line needs a value in
                    // at least one of them.
                    if (string.IsNullOrEmpty((string)R["NAME"]) && string.IsNullOrEmpty((string)R["CODE"])) 
                    {
                        throw new DorlenoException("Line : " + LineNo.ToString() + "\nNAME and CODE are empty !");
                    }
                }
            }

            // Parsing succeeded, so the rows are checked against the database and that check
            // decides the result.
            IsValid = await ValidateAsync();
        }
        catch (Exception e)
        {
            IsValid = false;
            ExceptionMessage.ShowError(e, "Error in import data !");
        }

        return IsValid;
    }

    /// <summary>
    /// Case-insensitive search of T by NAME; stored names are trimmed and upper-cased but the
    /// argument is only upper-cased, so spaces around it prevent a match. Sets Repeat to the
    /// 1-based position of the first match, for example 3 when the third row matches.
    /// </summary>
    public bool IsNamePresent(string Goods)
    {
        bool IsPresent = false;
        Repeat = 0;

        Goods = Goods.ToUpper();
        if (!string.IsNullOrEmpty(Goods))
        {
            for (int i = 0; i < T.Rows.Count; i++)
            {
                if (((string)T.Rows[i]["NAME"]).Trim().ToUpper() == Goods)
                {
                    IsPresent = true;
                    Repeat = i + 1;
                    break;
                }
            }
        }

        return IsPresent;
    }

    /// <summary>
    /// Works like IsNamePresent but searches the CODE column.
    /// </summary>
    public bool IsCodePresent(string Code)
    {
        bool IsPresent = false;
        Repeat = 0;

        Code = Code.ToUpper();
        if (!string.IsNullOrEmpty(Code))
        {
            for (int i = 0; i < T.Rows.Count; i++)
            {
                if (((string)T.Rows[i]["CODE"]).Trim().ToUpper() == Code)
                {
                    IsPresent = true;
                    Repeat = i + 1;
                    break;
                }
            }
        }

        return IsPresent;
    }

    /// <summary>
    /// Looks up each row's item and, when given, its vendor. An item is found by CODE when present
    /// and otherwise by NAME; a vendor by VENDORCODE before VENDORNAME. Exactly one match fills the
    /// ID and replaces the row's name and code with the database values; zero or several matches
    /// mark the row as an error. Returns true only when Errors is 0.
    /// </summary>
    public async Task<bool> ValidateAsync()
    {
        // Local result that shadows the IsValid field; ReadData stores it into the field.
        bool IsValid = false;
        SqlConnection Connection = null;

        try
        {
            // Clear the results of any earlier validation so each row is judged afresh.
            foreach (DataRow R in T.Rows)
            {
                R["GOODSID"] = 0;
                R["VENDORID"] = 0;
                R["ERROR"] = "N";
                R["MESSAGE"] = "";
                R["UPDATED"] =  "N";
            }
            
            Connection = await ConnectionString.GetConnectionAsync();
            // One command serves every lookup, so its parameters are cleared before each query; a
            // CommandTimeout of 0 lets a query run without a time limit.
            SqlCommand Command = new("", Connection) { CommandTimeout = 0 };

            foreach (DataRow R in T.Rows)
            {
                if (string.IsNullOrEmpty((string)R["NAME"]) && string.IsNullOrEmpty((string)R["CODE"]))
                {
                    R["ERROR"] = "Y";
                    R["MESSAGE"] = "Item NAME and CODE are empty";
                    Errors++;
                }
                else
                {
                    Command.Parameters.Clear();
                    if (!string.IsNullOrEmpty((string)R["CODE"]))
                    {
                        Command.CommandText = "SELECT ID, NAME, CODE FROM ONEX.GOODS WHERE CODE = @VALUE";
                        Command.Parameters.AddWithValue("@VALUE", ((string)R["CODE"]).Trim());
                    }
                    else
                    {
                        Command.CommandText = "SELECT ID, NAME, CODE FROM ONEX.GOODS WHERE NAME = @VALUE";
                        Command.Parameters.AddWithValue("@VALUE", ((string)R["NAME"]).Trim());
                    }

                    DataTable Tbl = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Requiring exactly one row rejects ambiguous matches, such as a NAME shared
                    // by two items, as well as missing ones.
                    if (Tbl.Rows.Count == 1) 
                    {
                        R["GOODSID"] = (int)Tbl.Rows[0]["ID"];
                        R["NAME"] = (string)Tbl.Rows[0]["NAME"];
                        R["CODE"] = (string)Tbl.Rows[0]["CODE"];
                    }
                    else
                    {
                        R["ERROR"] = "Y";
                        R["MESSAGE"] = "Item not found or repeated";
                        Errors++;
                    }
                }

                // The vendor is looked up even when the item failed; a row with both failures adds
                // 2 to Errors and keeps only the vendor message.
                if (!string.IsNullOrEmpty((string)R["VENDORCODE"]) || !string.IsNullOrEmpty((string)R["VENDORNAME"]))
                {
                    Command.Parameters.Clear();
                    if (!string.IsNullOrEmpty((string)R["VENDORCODE"]))
                    {
                        Command.CommandText = "SELECT ID, NAME, CODE FROM ONEX.ACCOUNT WHERE CODE = @VALUE";
                        Command.Parameters.AddWithValue("@VALUE", ((string)R["VENDORCODE"]).Trim());
                    }
                    else
                    {
                        Command.CommandText = "SELECT ID, NAME, CODE FROM ONEX.ACCOUNT WHERE NAME = @VALUE";
                        Command.Parameters.AddWithValue("@VALUE", ((string)R["VENDORNAME"]).Trim());
                    }

                    DataTable Tbl = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Zero or several matching accounts both give the Vendor not found message.
                    if (Tbl.Rows.Count == 1)
                    {
                        R["VENDORID"] = (int)Tbl.Rows[0]["ID"];
                        R["VENDORNAME"] = (string)Tbl.Rows[0]["NAME"];
                        R["VENDORCODE"] = (string)Tbl.Rows[0]["CODE"];
                    }
                    else
                    {
                        R["ERROR"] = "Y";
                        R["MESSAGE"] = "Vendor not found";
                        Errors++;
                    }
                }
            }

            IsValid = Errors <= 0;
        }
        catch (Exception e)
        {
            IsValid = false;
            ExceptionMessage.ShowError(e, "Error in import data !");
        }
        finally
        {
            ConnectionString.CloseConnection(Connection);
        }

        return IsValid;
    }

    /// <summary>
    /// Writes each row's values using the GOODSID and VENDORID set by ValidateAsync; it checks
    /// neither the row's ERROR flag nor the IsValid field, so it relies on a successful validation.
    /// The first failing statement ends the loop, skips the remaining rows and returns false.
    /// </summary>
    public async Task<bool> Update()
    {
        bool IsUpdated = false;
        SqlConnection Connection = null;

        try
        {
            Connection = await ConnectionString.GetConnectionAsync();
            SqlCommand Command = new("", Connection) { CommandTimeout = 0 };

            foreach (DataRow R in T.Rows)
            {
                // DataExists records whether a SET clause has been added, both to place the comma
                // separators and to skip a statement with nothing to set.
                bool DataExists = false;
                string Header = (string)R["HEADER"];
                string Caption = (string)R["CAPTION"];

                Command.Parameters.Clear();
                string S = "UPDATE ONEX.GOODS SET ";
                if (!string.IsNullOrEmpty((string)R["LONGNAME"]))
                {
                    S += "LONGNAME = @LONGNAME ";
                    Command.Parameters.AddWithValue("@LONGNAME", (string)R["LONGNAME"]);
                    DataExists = true;
                }

                // A URL goes to PICTURE only when there is no CAPTION; with a CAPTION it is stored
                // as an image entry further down instead.
                if (string.IsNullOrEmpty(Caption) && !string.IsNullOrEmpty((string)R["URL"]))
                {
                    if (DataExists) S += ", ";
                    S += "PICTURE = @PICTURE ";
                    Command.Parameters.AddWithValue("@PICTURE", (string)R["URL"]);
                    DataExists = true;
                }

                // Only positive day counts are written, so 0 or a negative value leaves EXPDAYS
                // unchanged. Integers come from int columns and go into the SQL text directly,
                // while strings use parameters: with LONGNAME set and 30 days for item 12 the text
                // is UPDATE ONEX.GOODS SET LONGNAME = @LONGNAME , EXPDAYS = 30 WHERE ID = 12;
                if ((int)R["EXPIREDAYS"] > 0)
                {
                    if (DataExists) S += ", ";
                    S += "EXPDAYS = " + ((int)R["EXPIREDAYS"]).ToString() + " ";
                    DataExists = true;
                }

                if (DataExists)
                {
                    S += "WHERE ID = " + ((int)R["GOODSID"]).ToString() + ";";
                    Command.CommandText = S;
                    await Command.ExecuteNonQueryAsync();
                }

                DataExists = false;
                Command.Parameters.Clear();
                // The second statement updates the item's GOODSINFO row: the vendor, the label
                // name into DESCRIPTION, and the description into LONGTEXT only when no HEADER is
                // given.
                S = "UPDATE ONEX.GOODSINFO SET ";
                if ((int)R["VENDORID"] > 0)
                {
                    S += "VENDOR = " + ((int)R["VENDORID"]).ToString() + " ";
                    DataExists = true;
                }

                if (!string.IsNullOrEmpty((string)R["LABELNAME"]))
                {
                    if (DataExists) S += ", ";
                    S += "DESCRIPTION = @LABELNAME ";
                    Command.Parameters.AddWithValue("@LABELNAME", (string)R["LABELNAME"]);
                    DataExists = true;
                }

                if (string.IsNullOrEmpty(Header) && !string.IsNullOrEmpty((string)R["DESCRIPTION"]))
                {
                    if (DataExists) S += ", ";
                    S += "LONGTEXT = @LONGTEXT ";
                    Command.Parameters.AddWithValue("@LONGTEXT", (string)R["DESCRIPTION"]);
                    DataExists = true;
                }

                if (DataExists)
                {
                    S += "WHERE GOODS = " + ((int)R["GOODSID"]).ToString() + ";";
                    Command.CommandText = S;
                    await Command.ExecuteNonQueryAsync();
                }

                // With a HEADER the description is stored as a type D entry keyed by item and
                // header; deleting first means a re-import replaces that entry instead of adding a
                // second one with the same header. The same @HEADER and @DECIMG parameters serve
                // both statements.
                if (!string.IsNullOrEmpty(Header) && !string.IsNullOrEmpty((string)R["DESCRIPTION"]))
                {
                    Command.Parameters.Clear();
                    Command.Parameters.AddWithValue("@HEADER", Header);
                    Command.Parameters.AddWithValue("@DECIMG", (string)R["DESCRIPTION"]);

                    S = "DELETE FROM ONEX.GOODSDECIMG WHERE TYPE = 'D' AND GOODS = " + ((int)R["GOODSID"]).ToString() +
                        " AND HEADER = @HEADER;";
                    Command.CommandText = S;
                    await Command.ExecuteNonQueryAsync();

                    S = "INSERT INTO ONEX.GOODSDECIMG (TYPE, GOODS, HEADER, DECIMG) VALUES ('D', " +
                        ((int)R["GOODSID"]).ToString() + ", @HEADER, @DECIMG);";
                    Command.CommandText = S;
                    await Command.ExecuteNonQueryAsync();
                }

                if (!string.IsNullOrEmpty(Caption) && !string.IsNullOrEmpty((string)R["URL"]))
                {
                    Command.Parameters.Clear();
                    Command.Parameters.AddWithValue("@HEADER", Caption);
                    Command.Parameters.AddWithValue("@DECIMG", (string)R["URL"]);

                    S = "DELETE FROM ONEX.GOODSDECIMG WHERE TYPE = 'I' AND GOODS = " + ((int)R["GOODSID"]).ToString() +
                        " AND HEADER = @HEADER;";
                    Command.CommandText = S;
                    await Command.ExecuteNonQueryAsync();

                    S = "INSERT INTO ONEX.GOODSDECIMG (TYPE, GOODS, HEADER, DECIMG) VALUES ('I', " +
                        ((int)R["GOODSID"]).ToString() + ", @HEADER, @DECIMG);";
                    Command.CommandText = S;
                    await Command.ExecuteNonQueryAsync();
                }

                // Set only after all of the row's statements succeed, so after an exception the
                // rows marked Y show how far the run got.
                R["UPDATED"] = "Y";
            }

            IsUpdated = true;
        }
        catch (Exception Ex)
        {
            IsUpdated = false;
            ExceptionMessage.ShowError(Ex, "Error in importing data !");
        }
        finally
        {
            ConnectionString.CloseConnection(Connection);
        }

        return IsUpdated;
    }

    /// <summary>
    /// Creates a new table, discarding any earlier rows, and must run before ReadData or GetNewRow.
    /// After SNO come the file's columns, and the last five columns hold lookup and update results.
    /// </summary>
    public void BuildTable()
    {
        T = new DataTable() { TableName = "UPDATEGOODS" };

        DataColumn C = new("SNO", typeof(int));
        T.Columns.Add(C);
        C = new("NAME", typeof(string));
        T.Columns.Add(C);
        C = new("CODE", typeof(string));
        T.Columns.Add(C);
        C = new("VENDORCODE", typeof(string));
        T.Columns.Add(C);
        C = new("VENDORNAME", typeof(string));
        T.Columns.Add(C);
        C = new("DESCRIPTION", typeof(string));
        T.Columns.Add(C);
        C = new("LONGNAME", typeof(string));
        T.Columns.Add(C);
        C = new("LABELNAME", typeof(string));
        T.Columns.Add(C);
        C = new("URL", typeof(string));
        T.Columns.Add(C);
        C = new("EXPIREDAYS", typeof(int));
        T.Columns.Add(C);
        C = new("HEADER", typeof(string));
        T.Columns.Add(C);
        C = new("CAPTION", typeof(string));
        T.Columns.Add(C);
        C = new("GOODSID", typeof(int));
        T.Columns.Add(C);
        C = new("VENDORID", typeof(int));
        T.Columns.Add(C);
        C = new("ERROR", typeof(string));
        T.Columns.Add(C);
        C = new("MESSAGE", typeof(string));
        T.Columns.Add(C);
        C = new("UPDATED", typeof(string));
        T.Columns.Add(C);
    }

    /// <summary>
    /// Adds a row to T with the next serial number and every column set to a default: an empty
    /// string, 0, or N for the flags. Without these defaults the fields would hold DBNull and the
    /// (string) and (int) casts elsewhere would throw.
    /// </summary>
    public DataRow GetNewRow()
    {
        SNO++;
        DataRow NewRow = T.NewRow();
        NewRow["SNO"] = SNO;
        NewRow["NAME"] = "";
        NewRow["CODE"] = "";
        NewRow["VENDORCODE"] = "";
        NewRow["VENDORNAME"] = "";
        NewRow["DESCRIPTION"] = "";
        NewRow["LONGNAME"] = "";
        NewRow["LABELNAME"] = "";
        NewRow["URL"] = "";
        NewRow["EXPIREDAYS"] = 0;
        NewRow["HEADER"] = "";
        NewRow["CAPTION"] = "";
        NewRow["GOODSID"] = 0;
        NewRow["VENDORID"] = 0;
        NewRow["ERROR"] = "N";
        NewRow["MESSAGE"] = "";
        NewRow["UPDATED"] = "N";
        T.Rows.Add(NewRow);
        return NewRow;
    }
}
