/*
 * Lets the user pick a CSV file of transactions, reads it through TransImportHelper, and then
 * either parks the transactions or helps deal with what is missing. Select_File disables Import
 * and Missing, stores the path and starts ReadFileAsync, which builds a new helper for that file;
 * the helper's Missing flag decides which button comes on. Missing_Click writes the helper's
 * missing list to a text file and previews it. Add_Batches creates each BatchCodes entry as a new
 * batch through ImportBatchAsync and then asks the user to read the file again. Import_Data leaves
 * saving to the helper's SaveDataAsync.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Dorleno.Printing;

namespace Dorleno.Imports;

public partial class TransImport : Window
{
    private string FileName = "";
    /// <summary>
    /// Replaced on every read. Missing, Import and Add Batches all act on the most recent helper,
    /// so they only work after a read.
    /// </summary>
    private TransImportHelper TIHelper;

    public TransImport()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        FinYear.Text = "Period : " + Settings.StartDate.Value.ToString(Settings.Global.DateFormatString) + " to " + Settings.EndDate.Value.ToString(Settings.Global.DateFormatString);
        HelpBox.ToolTip = TransImportHelper.GetColumnNames();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Select_File(object sender, RoutedEventArgs e)
    {
        try
        {
            // Both buttons are disabled before the dialog opens, so even a cancelled pick leaves
            // them off until a later read succeeds.
            ImportButton.IsEnabled = false;
            MissingButton.IsEnabled = false;
            string fileName = Utility.FileExplorer(this, true, "CSV");
            if (!string.IsNullOrEmpty(fileName))
            {
                FileName = fileName;
                ImportFile.Text = FileName;
                _ = ReadFileAsync();
            }
        }
        catch (Exception ex)
        {
            _ = ExceptionMessage.ShowError(ex, "Error");
        }
    }

    private void StartWait()
    {
        Message.Visibility = Visibility.Visible;
        Wait.StartWait();
    }

    private void StopWait()
    {
        Wait.StopWait();
        Message.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// After a good read, either Import is enabled (nothing missing) or Missing is, but never both.
    /// Select File is enabled again once the read has finished.
    /// </summary>
    private async Task<bool> ReadFileAsync()
    {
        bool Done = false;
        StartWait();
        try
        {
            SelectFile.IsEnabled = false;
            // A fresh helper per file keeps no missing items or batch codes from an earlier file.
            TIHelper = new TransImportHelper(FileName);
            Done = await TIHelper.ReadFileAsync();
            if (Done)
            {
                if (TIHelper.Missing)
                {
                    MissingButton.IsEnabled = true;
                    // AddBatches is only ever made visible here; it stays visible for later reads.
                    if (TIHelper.BatchCodes.Count > 0)
                        AddBatches.Visibility = Visibility.Visible;
                }
                else
                    ImportButton.IsEnabled = true;
            }
        }
        catch (Exception ex)
        {
            Done = false;
            _ = ExceptionMessage.ShowError(ex, "Error");
        }
        finally
        {
            StopWait();
            SelectFile.IsEnabled = true;
        }
        return Done;
    }

    private void Missing_Click(object sender, RoutedEventArgs e)
    {
        // The file name is fixed, so each preview overwrites the previous list.
        var File = Settings.Global.DataPath + "\\Missing.TXT";
        try
        {
            Printer.CheckDataPath();
            System.IO.File.WriteAllText(File, TIHelper.GetMissing());
            TextPrintPreview PrintView = new()
            {
                Title = "Missing Items",
                FileName = File,
                Owner = this
            };
            PrintView.ShowDialog();
        }
        catch (Exception ex)
        {
            _ = ExceptionMessage.ShowError(ex, "Error");
        }
    }

    private void Import_Data(object sender, RoutedEventArgs e)
    {
        if (AlertBox.MessageBoxEx("Existing parked transactions, if any,\nwill be overwritten by the contents of\n" + FileName + "\n\nAre you sure you want to proceed ?", "Import and Park Transactions", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            ImportButton.IsEnabled = false;
            // The task is not awaited. Import stays disabled, so the same data cannot be parked
            // twice without another read.
            _ = TIHelper.SaveDataAsync();
        }
    }

    private void Add_Batches(object sender, RoutedEventArgs e)
    {
        if (AlertBox.MessageBoxEx("Create missing batches ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            _ = ImportBatchAsync();
    }

    public async Task<bool> ImportBatchAsync()
    {
        bool Done = false;
        // The whole window is disabled while batches are created, which blocks every button.
        IsEnabled = false;
        Wait.StartWait();
        Message.Text = "Processing. Please wait . . .";
        Message.Visibility = Visibility.Visible;

        int Count = TIHelper.BatchCodes.Count;
        int Counter = 0;
        SqlConnection Connection = null;

        try
        {
            Connection = await ConnectionString.GetConnectionAsync();
            for (int i = 0; i < Count; i++)
            {
                // The goods ID comes from Item1 and the batch name from Item3 of each entry.
                Done = await SaveBatchAsync(TIHelper.BatchCodes[i].Item1, TIHelper.BatchCodes[i].Item3, Connection);
                if (Done)
                    Counter++;
            }
            Message.Text = "Created " + Counter.ToString() + " of " + Count.ToString() + " Missing Batches";
            // This is set to true even when some batches failed; the counter in the message shows
            // how many succeeded.
            Done = true;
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
            IsEnabled = true;
            _ = AlertBox.MessageBoxEx(Message.Text + "\n\nRetry import.", Caption.Text, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        return Done;
    }

    public async Task<bool> SaveBatchAsync(int Goods, string BatchName, SqlConnection Connection)
    {
        bool R = false;
        try
        {
            SqlCommand Command = new("", Connection);

            // An entry with no goods ID or an empty name skips both database calls, yet R is still
            // set to true, so it is counted as created.
            if (Goods > 0 && !string.IsNullOrEmpty(BatchName))
            {
                // The new batch takes the conversion of the item's unit.
                Command.CommandText = "SELECT U.CONVERSION FROM ONEX.UNIT AS U INNER JOIN ONEX.GOODS AS G ON U.ID = G.UNIT WHERE G.ID = " + Goods.ToString();
                decimal Conversion = (decimal)await Command.ExecuteScalarAsync();

                // ID 0 is passed with all rates at zero and the batch marked active. The new ID is
                // returned through @NID.
                Command.CommandText = "EXEC ONEX.NEWEDITBATCH @OPERATOR, @SESSION, @GOODS, @ID, @NAME, @CODE, @MANDATE, @EXPDATE, @CONVERSION, @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, @SRATED, @ACTIVE, @NID OUTPUT; ";
                _ = Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                _ = Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                _ = Command.Parameters.AddWithValue("@GOODS", Goods);
                _ = Command.Parameters.AddWithValue("@ID", 0);
                _ = Command.Parameters.AddWithValue("@NAME", BatchName);
                _ = Command.Parameters.AddWithValue("@CODE", "");
                _ = Command.Parameters.AddWithValue("@MANDATE", DBNull.Value);
                _ = Command.Parameters.AddWithValue("@EXPDATE", DBNull.Value);
                _ = Command.Parameters.AddWithValue("@CONVERSION", Conversion);
                _ = Command.Parameters.AddWithValue("@PRATE", 0);
                _ = Command.Parameters.AddWithValue("@MRP", 0);
                _ = Command.Parameters.AddWithValue("@COSTRATE", 0);
                _ = Command.Parameters.AddWithValue("@SRATEA", 0);
                _ = Command.Parameters.AddWithValue("@SRATEB", 0);
                _ = Command.Parameters.AddWithValue("@SRATEC", 0);
                _ = Command.Parameters.AddWithValue("@SRATED", 0);
                _ = Command.Parameters.AddWithValue("@ACTIVE", "Y");
                _ = Command.Parameters.Add("@NID", SqlDbType.Int);
                Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                await Command.ExecuteNonQueryAsync();

                _ = (int)Command.Parameters["@NID"].Value;
            }
            R = true;
        }
        catch (Exception)
        {
            R = false;
        }
        return R;
    }
}
