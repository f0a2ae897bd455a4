/*
 * Restores a company database from a SQL Server backup file. Search_Click lets the user pick a
 * .BAK file, takes the source database name from its file name and looks it up in CompanyList,
 * which the caller must assign beforehand. Restore_Click confirms with the user and starts
 * RestoreCompanyNewAsync, which restores under the name from GetNextDatabase with its files moved
 * into the global data path; RestoreCompanyAsync instead restores over the source-named database.
 * Both show progress via Message and Wait and return whether the restore succeeded.
 */
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
 public partial class RestoreDatabase : Window
 {
  public string FileName = "";
  /// <summary>
  /// Left null when no CompanyList entry matched the backup's name.
  /// </summary>
  public CompanyData CompanyData;
  public System.Collections.ObjectModel.ObservableCollection<CompanyData> CompanyList;
  public RestoreDatabase()
  {
   InitializeComponent();
   CommonProperties.SetWindowProperties(this);
  }
  private void Window_Loaded(object sender, RoutedEventArgs e)
  {
  }
  private void Search_Click(object sender, RoutedEventArgs e)
  {
   try
   {
    // Reset first so a cancelled or rejected pick leaves nothing stale to restore.
    CompanyData = null;
    RestoreButton.IsEnabled = false;
    string Result = Utility.FileExplorer(this, true, "BAK");
    if (!string.IsNullOrEmpty(Result))
    {
     FileName = "";
     string BakFile = Result;
     // The backup file name must contain "COREBA". The part of the name from there on becomes
     // FileName.
     string BakName = System.IO.Path.GetFileName(BakFile);
     int BakPos = BakName.IndexOf("COREBA");
     if (BakPos >= 0)
     {
      FileName = BakName.Substring(BakPos);
     }
     else throw new DorlenoException("File name is invalid !");
     BackupFile.Text = BakFile;
     // Text before the first dot, uppercased: X_COREBA01.bak gives FileName COREBA01.bak and
     // Database COREBA01; with no dot, IndexOf returns -1 and Substring throws into the catch.
     Database.Text = FileName.Substring(0, FileName.IndexOf(".")).ToUpper();
     foreach (CompanyData Data in CompanyList)
     {
      if (Data.Database == Database.Text)
      {
       CompanyData = Data;
       break;
      }
     }
     // Enabled even when no company matched.
     RestoreButton.IsEnabled = true;
    }
   }
   catch (System.Exception Ex)
   {
    ExceptionMessage.ShowError(Ex, "Error");
   }
  }
  private void Exit_Click(object sender, RoutedEventArgs e)
  {
   Close();
  }
  private void Restore_Click(object sender, RoutedEventArgs e)
  {
   if (AlertBox.MessageBoxEx(
    "Database files will be saved in the folder\n"
     + Settings.Global.DataPath + "\n\nProceed to restore Company ? ",
    "Database Location", MessageBoxButton.YesNo, MessageBoxImage.Question
   ) == MessageBoxResult.Yes)
   {
    // Not awaited; the task reports its own outcome on screen.
    RestoreCompanyNewAsync();
   }
  }
  public async Task<bool> RestoreCompanyNewAsync()
  {
   bool Done = false;
   RestoreButton.IsEnabled = false;
   Message.Text = "Restoring Company. Please wait . . .";
   Wait.IconType = IconType.Wait;
   Wait.StartWait();
   ConnectionString.Database = "";
   SqlConnection Connection = null;
   try
   {
    Printer.CheckDataPath();
    string NewDatabase = CompanyData.GetNextDatabase(CompanyList);
    string MdfPath = Settings.Global.DataPath + "\\" + NewDatabase + ".mdf";
    string LdfPath = Settings.Global.DataPath + "\\" + NewDatabase + "_log.ldf";
    // MOVE addresses the backup's files by logical name, taken here as the source database name
    // and that name plus _log, so a backup with other logical names fails; STATS=1 reports
    // progress each percent and CHECKSUM verifies backup checksums.
    string Sql
     = "RESTORE DATABASE @NewDatabase"
     + " FROM DISK = @BackupFile"
     + " WITH MOVE @DataName TO @MdfPath"
     + ", MOVE @LogName TO @LdfPath, STATS=1, CHECKSUM;";
    Connection = await ConnectionString.GetConnectionAsync();
    SqlCommand DataCommand = new SqlCommand(Sql, Connection);
    DataCommand.Parameters.AddWithValue("@NewDatabase", NewDatabase);
    DataCommand.Parameters.AddWithValue("@BackupFile", BackupFile.Text);
    DataCommand.Parameters.AddWithValue("@DataName", Database.Text);
    DataCommand.Parameters.AddWithValue("@MdfPath", MdfPath);
    DataCommand.Parameters.AddWithValue("@LogName", Database.Text + "_log");
    DataCommand.Parameters.AddWithValue("@LdfPath", LdfPath);
    // Zero disables the command timeout, so a long restore is not cut off.
    DataCommand.CommandTimeout = 0;
    await DataCommand.ExecuteNonQueryAsync();
    Done = true;
   }
   catch (System.Exception Ex)
   {
    Done = false;
    ExceptionMessage.ShowError(Ex, Title);
   }
   finally
   {
    // Runs on both outcomes; Connection is still null here if connecting failed. RestoreButton
    // stays disabled until the next Search.
    ConnectionString.CloseConnection(Connection);
    Wait.StopWait();
    if (Done)
    {
     Message.Text = "Restore Company succeeded.";
     Wait.IconType = IconType.Pass;
    }
    else
    {
     Message.Text = "Restore Company failed !";
     Wait.IconType = IconType.Fail;
    }
   }
   return Done;
  }
  /// <summary>
  /// REPLACE overwrites any database already named Database.Text, and without MOVE the files go
  /// where the backup recorded them.
  /// </summary>
  public async Task<bool> RestoreCompanyAsync()
  {
   bool Done = false;
   RestoreButton.IsEnabled = false;
   Message.Text = "Restoring Company. Please wait . . .";
   Wait.IconType = IconType.Wait;
   Wait.StartWait();
   ConnectionString.Database = "";
   SqlConnection Connection = null;
   try
   {
    string Sql = "RESTORE DATABASE @Database FROM DISK = @BackupFile WITH REPLACE, STATS=1, CHECKSUM;";
    Connection = await ConnectionString.GetConnectionAsync();
    SqlCommand DataCommand = new SqlCommand(Sql, Connection);
    DataCommand.Parameters.AddWithValue("@Database", Database.Text);
    DataCommand.Parameters.AddWithValue("@BackupFile", BackupFile.Text);
    DataCommand.CommandTimeout = 0;
    await DataCommand.ExecuteNonQueryAsync();
    Done = true;
   }
   catch (System.Exception Ex)
   {
    Done = false;
    ExceptionMessage.ShowError(Ex, Title);
   }
   finally
   {
    ConnectionString.CloseConnection(Connection);
    Wait.StopWait();
    if (Done)
    {
     Message.Text = "Restore Company succeeded.";
     Wait.IconType = IconType.Pass;
    }
    else
    {
     Message.Text = "Restore Company failed !";
     Wait.IconType = IconType.Fail;
    }
   }
   return Done;
  }
 }
}
