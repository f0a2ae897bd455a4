/*
 * Lets the user pick a CSV file of item codes, quantities and amounts, checks every line against
 * the GOODS and BATCH tables, and then writes each item as opening stock for the current location.
 * Select_File stores the path and starts ReadFileAsync. ReadFileAsync opens a connection and hands
 * it to ReadDataAsync, which fills the shared Stock list; the Import button is enabled only when
 * that read succeeds. Import_Click asks for confirmation and runs ImportStockAsync, which sends
 * each Stock entry through SaveOpenAsync on one connection and reports how many were saved.
 * Window_Loaded must create Stock before any read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Imports;

public partial class StockImport : Window
{
    private string FileName = "";
    /// <summary>
    /// Header names accepted in the file. Headers are trimmed and upper-cased before matching, so "
    /// code" is accepted, and any other name rejects the whole file.
    /// </summary>
    public List<string> ValidColumns = new() { "CODE", "QUANTITY", "AMOUNT" };
    /// <summary>
    /// Items that passed the last read. Cleared at the start of each read and consumed by
    /// ImportStockAsync.
    /// </summary>
    private List<ImportStockItem> Stock;
    /// <summary>
    /// Set by IsCodePresent to the 1-based position in Stock of an earlier matching code, for the
    /// duplicate-code message.
    /// </summary>
    private int Repeat = 0;
    private int SNO;
    private bool IsValid;

    public StockImport()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // ReadFileAsync and IsCodePresent both use Stock, so it has to exist before the first file
        // is selected.
        Stock = [];

        LocationName.Text = Settings.Global.LocationName;
        HelpBox.ToolTip = "Format of CSV Import File\nColumns : CODE, QUANTITY and AMOUNT";
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Select_File(object sender, RoutedEventArgs e)
    {
        try
        {
            string fileName = Utility.FileExplorer(this, true, "CSV");
            if (!string.IsNullOrEmpty(fileName))
            {
                FileName = fileName;
                ImportFile.Text = FileName;
                // The task is not awaited. ReadFileAsync shows its own errors, so failures during
                // the read do not reach the catch below.
                _ = ReadFileAsync();
            }
        }
        catch (Exception ex)
        {
            _ = ExceptionMessage.ShowError(ex, "Error");
        }
    }

    public async Task<bool> ReadFileAsync()
    {
        bool Done = false;
        SqlConnection Connection = null;

        // On success, finally enables only Import, so Select File stays off; on failure, Select
        // File comes back instead.
        SelectFile.IsEnabled = false;
        ImportFile.IsEnabled = false;
        // Clearing prevents items from a previously read file being mixed into this one.
        Stock.Clear();
        SNO = 0;

        Wait.StartWait();
        Message.Text = "Processing. Please wait . . .";
        Message.Visibility = Visibility.Visible;

        try
        {
            // ReadDataAsync closes this connection in its own finally as well as the finally
            // below.
            Connection = await ConnectionString.GetConnectionAsync();
            Done = await ReadDataAsync(Connection);
        }
        catch (Exception ex)
        {
            Done = false;
            ConnectionString.CloseConnection(Connection);
            _ = ExceptionMessage.ShowError(ex, Title);
        }
        finally
        {
            ConnectionString.CloseConnection(Connection);
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            // For example, three valid data lines give "3 Items available for import."
            if (Done)
            {
                Message.Text = Stock.Count.ToString() + " Items available for import.";
                Message.Visibility = Visibility.Visible;
                ImportButton.IsEnabled = true;
            }
            else
                SelectFile.IsEnabled = true;
        }

        return Done;
    }

    public async Task<bool> ReadDataAsync(SqlConnection Connection)
    {
        // Every exception path leaves IsValid false, so the caller sees the read as failed.
        IsValid = false;
        List<string> Columns = [];

        try
        {
            // One command is reused for every lookup. A CommandTimeout of 0 lets each query wait
            // without a time limit.
            SqlCommand Command = new("", Connection) { CommandTimeout = 0 };

            if (!File.Exists(FileName))
                throw new DorlenoException("File\n" + FileName + "\ndoes not exist !");
            var Lines = File.ReadAllLines(FileName);
            // At least one line after the header is required, so an empty file or a header-only
            // file is rejected.
            if (Lines.Length <= 1)
                throw new DorlenoException("No Data !");

            // Fields are split at every comma without regard to quotes. A value containing a comma
            // therefore yields an extra field, and the line fails the column-count check.
            char[] SplitChar = [','];
            var Line = Lines[0].Split(SplitChar);
            // Every header field must be a valid, unrepeated name. A trailing comma, as in
            // "CODE,QUANTITY,AMOUNT,", produces an empty name and is rejected as invalid.
            for (int i = 0; i < Line.Length; i++)
            {
                string ColumnName = Line[i].Trim().ToUpper();
                if (ValidColumns.Contains(ColumnName))
                {
                    if (!Columns.Contains(ColumnName))
                        Columns.Add(ColumnName);
                    else
                        throw new DorlenoException(ColumnName + "\nColumn is repeated !");
                }
                else
                    throw new DorlenoException(ColumnName + "\nInvalid column name !");
            }
            if (Columns.Count == 0)
                throw new DorlenoException("No valid column !");
            // Combined with the checks above, this means the header has exactly these three
            // columns, in any order.
            if (!Columns.Contains("CODE") || !Columns.Contains("QUANTITY") || !Columns.Contains("AMOUNT"))
                throw new DorlenoException("Required column(s) missing !" + GoodsImport.GetColumnNames());

            // n starts at 1, so error messages count data lines from 1 after the header. Blank
            // lines are skipped but still counted.
            for (int n = 1; n < Lines.Length; n++)
            {
                string Record = Lines[n].Trim();
                if (!string.IsNullOrEmpty(Record))
                {
                    Line = Record.Split(SplitChar);
                    // Each record must have exactly as many fields as the header.
                    if (Line.Length != Columns.Count)
                        throw new DorlenoException("Line : " + n.ToString() + "\nMissing or excess column(s) !");
                    ImportStockItem S = new();
                    decimal Value = 0;
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        string Word = Line[i].Trim();
                        switch (Columns[i])
                        {
                            case "CODE":
                                // The 20-character limit is checked after the text has passed
                                // through GetValidatedSQLText and been trimmed.
                                Word = Utility.GetValidatedSQLText(Word).Trim();
                                if (Word.Length > 0)
                                {
                                    if (Word.Length <= 20)
                                    {
                                        // The duplicate test ignores case. Repeat gives the
                                        // earlier item's position in the message.
                                        if (!IsCodePresent(Word))
                                            S.Code = Word;
                                        else
                                            throw new DorlenoException("Line : " + n.ToString() + "\n" + Word + "\nThis item Code is repeated !\n(Line : " + Repeat.ToString() + ")");
                                    }
                                    else
                                        throw new DorlenoException("Line : " + n.ToString() + "\n" + Word + "\nCode is more than 20 characters !");
                                }
                                else
                                    throw new DorlenoException("Line : " + n.ToString() + "\nCODE is empty !");
                                break;
                            case "QUANTITY":
                                // An empty field is skipped here. The check after the column loop
                                // rejects the line if Quantity is still zero.
                                if (Word.Length > 0)
                                {
                                    // Parsing uses the current culture. Only values above zero are
                                    // accepted, so "0" or "-5" is rejected.
                                    if (decimal.TryParse(Word, out Value))
                                    {
                                        if (Value > 0)
                                            S.Quantity = Value;
                                        else
                                            throw new DorlenoException("Line : " + n.ToString() + "\nInvalid QUANTITY !");
                                    }
                                    else
                                        throw new DorlenoException("Line : " + n.ToString() + "\nInvalid QUANTITY !");
                                }
                                break;
                            case "AMOUNT":
                                // As with QUANTITY, an empty AMOUNT is skipped here and caught by
                                // the zero check after the loop.
                                if (Word.Length > 0)
                                {
                                    if (decimal.TryParse(Word, out Value))
                                    {
                                        if (Value > 0)
                                            S.Amount = Value;
                                        else
                                            throw new DorlenoException("Line : " + n.ToString() + "\nInvalid AMOUNT !");
                                    }
                                    else
                                        throw new DorlenoException("Line : " + n.ToString() + "\nInvalid AMOUNT !");
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // This catches a blank QUANTITY or AMOUNT, which the switch leaves unset.
                    if (S.Quantity == 0 || S.Amount == 0)
                        throw new DorlenoException("Line : " + n.ToString() + "\nInvalid QUANTITY or AMOUNT !");

                    Command.CommandText = "SELECT ID, NAME, TYPE, BATCH, ITEM, DEFBATCH FROM ONEX.GOODS WHERE CODE = @CODE";
                    // Parameters are cleared because the same command carries the previous line's
                    // @CODE.
                    Command.Parameters.Clear();
                    Command.Parameters.AddWithValue("@CODE", S.Code);
                    DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Exactly one GOODS row must match the code; no match and several matches are
                    // both rejected.
                    if (Table.Rows.Count == 1)
                    {
                        DataRow R = Table.Rows[0];
                        string Name = (string)R["NAME"];

                        // Only TYPE "G" items qualify, and only if they are not tracked by batch
                        // or series (BATCH and ITEM both "N").
                        if ((string)R["TYPE"] != "G")
                            throw new DorlenoException("Line : " + n.ToString() + "\n" + Name + "\nThis item is a service.\nCan not import Opening Stock !");
                        if ((string)R["BATCH"] != "N" || (string)R["ITEM"] != "N")
                            throw new DorlenoException("Line : " + n.ToString() + "\n" + Name + "\nThis item is maintained batch-wise or series-wise !");

                        S.Goods = (int)R["ID"];

                        // Stock is booked to the item's default batch. That batch's CONVERSION is
                        // read here and scales the quantity later in SaveOpenAsync.
                        S.Batch = (int)R["DEFBATCH"];
                        Command.CommandText = "SELECT CONVERSION FROM ONEX.BATCH WHERE ID = " + S.Batch.ToString() + ";";
                        object Obj = Command.ExecuteScalar();
                        // A null result means no BATCH row has that ID.
                        if (Obj != null)
                            S.Conversion = (decimal)Obj;
                        else
                            throw new DorlenoException("Line : " + n.ToString() + "\n" + Name + "\nDefault batch is not available !");
                    }
                    else
                        throw new DorlenoException("Line : " + n.ToString() + "\nNo such item with this code exists !");

                    // An item is added only after every check on its line has passed.
                    Stock.Add(S);
                }
            }
            IsValid = true;
        }
        catch (Exception ex)
        {
            // The first bad line stops the whole read, and only that one error is shown.
            ConnectionString.CloseConnection(Connection);
            IsValid = false;
            _ = ExceptionMessage.ShowError(ex, "Error");
        }
        finally
        {
            ConnectionString.CloseConnection(Connection);
        }

        return IsValid;
    }

    /// <summary>
    /// Case-insensitive linear search of Stock. For example, if Stock holds "ab1" at index 2, then
    /// "AB1" returns true and Repeat becomes 3. An empty code returns false and leaves Repeat at 0.
    /// </summary>
    public bool IsCodePresent(string Code)
    {
        bool R = false;
        Repeat = 0;
        Code = Code.ToUpper();

        if (!string.IsNullOrEmpty(Code))
            for (int i = 0; i < Stock.Count; i++)
                if (Stock[i].Code.ToUpper() == Code)
                {
                    R = true;
                    Repeat = i + 1;
                    break;
                }

        return R;
    }

    private void Import_Click(object sender, RoutedEventArgs e)
    {
        if (Stock.Count > 0)
        {
            // The warning states that existing opening stock for these items at the current
            // location will be replaced.
            if (AlertBox.MessageBoxEx(Caption.Text + "\nLocation : " + Settings.Global.LocationName + "\nCurrent opening stock of the items in the import file\nfor the selected location will be overwritten !\n\nAre you sure to proceed ?", Caption.Text, MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
                _ = ImportStockAsync();
        }
        else
            _ = AlertBox.MessageBoxEx("Nothing to import !", Caption.Text, MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    public async Task<bool> ImportStockAsync()
    {
        bool Done = false;
        // Neither button is enabled again afterwards, so a further import needs the window to be
        // reopened.
        SelectFile.IsEnabled = false;
        ImportButton.IsEnabled = false;
        Wait.StartWait();
        Message.Text = "Processing. Please wait . . .";
        Message.Visibility = Visibility.Visible;

        int Count = Stock.Count;
        int Counter = 0;
        SqlConnection Connection = null;

        try
        {
            Connection = await ConnectionString.GetConnectionAsync();
            // Each item is saved separately. SaveOpenAsync catches its own errors, so one failure
            // does not stop the loop, and Done ends as the result of the last item only.
            for (int i = 0; i < Stock.Count; i++)
            {
                Done = await SaveOpenAsync(Stock[i], Connection);
                if (Done)
                    Counter++;
            }
            // For example, one failed save out of ten shows "Imported 9 of 10 Items".
            Message.Text = "Imported " + Counter.ToString() + " of " + Count.ToString() + " Items";
        }
        catch (Exception ex)
        {
            Done = false;
            ConnectionString.CloseConnection(Connection);
            Message.Text = ex.Message;
            _ = ExceptionMessage.ShowError(ex, Title);
        }
        finally
        {
            ConnectionString.CloseConnection(Connection);
            Wait.StopWait();
            // The summary, or the error text set in catch, is shown either way.
            _ = AlertBox.MessageBoxEx(Message.Text, Caption.Text, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        return Done;
    }

    /// <summary>
    /// Writes one item's opening stock for the current location through the stored procedure. Any
    /// error gives false and is shown; the caller only counts it.
    /// </summary>
    public async Task<bool> SaveOpenAsync(ImportStockItem S, SqlConnection Connection)
    {
        bool R = false;
        try
        {
            SqlCommand Command = new("", Connection);

            Command.CommandText = "EXEC ONEX.SAVEGOODSOS @OPERATOR, @SESSION, @GOODS, @BATCH, @LOCATION, @CONVERSION, @QUANTITY, @AMOUNT; ";
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@GOODS", S.Goods);
            Command.Parameters.AddWithValue("@BATCH", S.Batch);
            Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
            Command.Parameters.AddWithValue("@CONVERSION", S.Conversion);
            // Quantity is converted using the batch conversion, and a conversion of zero or less
            // counts as 1. For example, 5 at conversion 12 gives 60 before rounding. The
            // conversion itself is also sent.
            decimal Quantity = Rounding.GetRounded(S.Quantity * (S.Conversion > 0 ? S.Conversion : 1), RoundedFormats.Quantity);
            Command.Parameters.AddWithValue("@QUANTITY", Quantity);
            Command.Parameters.AddWithValue("@AMOUNT", S.Amount);
            await Command.ExecuteNonQueryAsync();
            R = true;
        }
        catch (Exception ex)
        {
            R = false;
            _ = ExceptionMessage.ShowError(ex, Title);
        }
        return R;
    }
}
