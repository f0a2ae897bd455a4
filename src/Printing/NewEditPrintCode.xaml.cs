/*
 * Creates or edits one printer control code, made of a name, the code text and a description.
 * Params is assigned before the window loads: an ID above zero loads that row from
 * ONEX.PRINTERCODE through GetData, and zero starts blank. Save checks the name and the code in
 * turn, stops at the first failure and shows its message. Only after both checks pass does it call
 * ONEX.NEWEDITPRINTERCODE and write the new ID and Done back into Params.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Printing;

public partial class NewEditPrintCode
{
  public IOParams Params;

  public NewEditPrintCode()
  {
    InitializeComponent();
    CommonProperties.SetWindowProperties(this);
  }

  private void Window_Loaded(object sender, RoutedEventArgs e)
  {
    try
    {
      // With the XAML title "Print Control Code", an ID of 3 gives "Edit Print Control Code".
      if (Params.ID > 0)
      {
        Title = "Edit " + Title;
        GetData();
      }
      else
      {
        Title = "New " + Title;
      }
    }
    catch (Exception ex)
    {
      this.Invalidate();
      ExceptionMessage.ShowError(ex, Title);
    }
    CodeName.Focus();
  }

  public void GetData()
  {
    SqlConnection connection = null;
    try
    {
      connection = ConnectionString.GetConnection();
      var selectCommand = new SqlCommand("SELECT * FROM ONEX.PRINTERCODE WHERE ID = @ID;", connection);
      selectCommand.Parameters.AddWithValue("@ID", Params.ID);
      var dataSet = new DataSet();
      new SqlDataAdapter(selectCommand).Fill(dataSet, "T");
      var dataTable = dataSet.Tables["T"];
      // Exactly one row must match, and otherwise the error below is shown here and the fields
      // stay empty.
      if (dataTable.Rows.Count == 1)
      {
        CodeName.Text = (string)dataTable.Rows[0]["NAME"];
        Code.Text = (string)dataTable.Rows[0]["CONTROLCODE"];
        Description.Text = (string)dataTable.Rows[0]["DESCRIPTION"];
      }
      else
      {
        throw new DorlenoException("Selected Print Control Code is not available now !");
      }
    }
    catch (Exception ex)
    {
      this.Invalidate();
      ExceptionMessage.ShowError(ex, Title);
    }
    finally
    {
      // This also runs when GetConnection threw, in which case connection is still null.
      ConnectionString.CloseConnection(connection);
    }
  }

  private void Window_Close(object sender, MouseButtonEventArgs e)
  {
    Close();
  }

  private void Cancel_Click(object sender, RoutedEventArgs e)
  {
    Close();
  }

  private void Save_Click(object sender, RoutedEventArgs e)
  {
    if (!this.IsValid())
    {
      return;
    }
    SqlConnection connection = null;
    try
    {
      var NameText = Utility.GetValidatedSQLText(CodeName.Text).Trim();
      if (string.IsNullOrEmpty(NameText))
      {
        throw new DorlenoException("Name is empty !");
      }
      // Each character is uppercased and looked up in DGrid.ColumnIDs, so for "ab1" the strings
      // "A", "B" and "1" must all be found or the save is refused.
      for (var index = 0; index < NameText.Length; ++index)
      {
        if (DGrid.ColumnIDs.IndexOf(NameText.Substring(index, 1).ToUpper()) < 0)
        {
          throw new DorlenoException("Letters and numbers are only allowed for name !");
        }
      }
      var CodeText = Code.Text.Trim();
      // The conversion serves only as a check, and a null or empty result stops the save with
      // Printer.ErrorMsg.
      var printControlCode = Printer.GetPrintControlCode(CodeText);
      if ((printControlCode == null) || (printControlCode.Length == 0))
      {
        throw new DorlenoException(Printer.ErrorMsg);
      }
      var DescriptionText = Utility.GetValidatedSQLText(Description.Text).Trim();
      connection = ConnectionString.GetConnection();
      var command =
        new SqlCommand(
          "EXEC ONEX.NEWEDITPRINTERCODE @OPERATOR, @SESSION, @ID, @NAME, @CONTROLCODE, @DESCRIPTION, @NID OUTPUT; ",
          connection);
      command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
      command.Parameters.AddWithValue("@SESSION", Settings.Session);
      command.Parameters.AddWithValue("@ID", Params.ID);
      command.Parameters.AddWithValue("@NAME", NameText);
      // The trimmed text as typed is stored here, not the converted control code.
      command.Parameters.AddWithValue("@CONTROLCODE", CodeText);
      command.Parameters.AddWithValue("@DESCRIPTION", DescriptionText);
      command.Parameters.Add("@NID", SqlDbType.Int);
      command.Parameters["@NID"].Direction = ParameterDirection.Output;
      command.ExecuteNonQuery();
      // Only a new record takes the procedure's @NID, and an edit keeps its existing ID.
      if (Params.ID == 0)
      {
        Params.ID = (int)command.Parameters["@NID"].Value;
      }

      // Done is set only after the procedure returns, so any failure keeps the window open and
      // puts focus back on the name.
      Params.Done = true;
    }
    catch (Exception ex)
    {
      ExceptionMessage.ShowError(ex, Title);
    }
    finally
    {
      ConnectionString.CloseConnection(connection);
    }

    if (Params.Done)
    {
      Close();
    }
    else
    {
      CodeName.Focus();
    }
  }
}
