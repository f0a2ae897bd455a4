/*
 * Creates or edits one label form, made of a name and free text. Params is assigned by the caller
 * before the window loads and selects the mode: an ID above zero loads that row from
 * ONEX.PRINTFORM, and zero starts a blank form. Save sends the inputs to ONEX.NEWEDITLABEL and
 * writes the result back into Params. A list of barcode fields lets the user copy one to the
 * clipboard and paste it into the text.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Printing;

public partial class NewEditBarForm
{
  public IOParams Params;

  public NewEditBarForm()
  {
    InitializeComponent();
    CommonProperties.SetWindowProperties(this);
  }

  private void Window_Loaded(object sender, RoutedEventArgs e)
  {
    Fields.ItemsSource = PrintHelper.GetBarcodeFields();
    Fields.SelectedIndex = 0;
    try
    {
      // With the XAML title "Label Form", an ID of 5 gives "Edit Label Form" and an ID of 0 gives
      // "New Label Form".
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
    FormName.Focus();
  }

  public void GetData()
  {
    SqlConnection connection = null;
    try
    {
      connection = ConnectionString.GetConnection();
      var selectCommand = new SqlCommand("SELECT * FROM ONEX.PRINTFORM WHERE ID = @ID;", connection);
      selectCommand.Parameters.AddWithValue("@ID", Params.ID);
      var dataSet = new DataSet();
      new SqlDataAdapter(selectCommand).Fill(dataSet, "T");
      var dataTable = dataSet.Tables["T"];
      // Zero rows or more than one row raise the error below, and it is caught here rather than in
      // Window_Loaded.
      if (dataTable.Rows.Count == 1)
      {
        FormName.Text = (string)dataTable.Rows[0]["NAME"];
        FormText.Text = (string)dataTable.Rows[0]["FORMTEXT"];
      }
      else
      {
        throw new DorlenoException("Selected Label Form is not available now !");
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
      // The name is trimmed after validation, so a name of only spaces counts as empty.
      var validatedSqlText = Utility.GetValidatedSQLText(FormName.Text).Trim();
      if (string.IsNullOrEmpty(validatedSqlText))
      {
        throw new DorlenoException("Name is empty !");
      }
      connection = ConnectionString.GetConnection();
      var command =
        new SqlCommand("EXEC ONEX.NEWEDITLABEL @OPERATOR, @SESSION, @ID, @NAME, @TEXT, @NID OUTPUT; ", connection);
      command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
      command.Parameters.AddWithValue("@SESSION", Settings.Session);
      command.Parameters.AddWithValue("@ID", Params.ID);
      command.Parameters.AddWithValue("@NAME", validatedSqlText);
      command.Parameters.AddWithValue("@TEXT", FormText.Text);
      command.Parameters.Add("@NID", SqlDbType.Int);
      command.Parameters["@NID"].Direction = ParameterDirection.Output;
      command.ExecuteNonQuery();
      // Only a new record takes the procedure's @NID, and an edit keeps its existing ID.
      if (Params.ID == 0)
      {
        Params.ID = (int)command.Parameters["@NID"].Value;
      }

      // Done is reached only after ExecuteNonQuery returns, so any failure leaves Done unchanged
      // and keeps the form open with focus on the name.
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
      FormName.Focus();
    }
  }

  private void Field_Copy(object sender, RoutedEventArgs e)
  {
    // Copies the Field of the selected entry, and Window_Loaded selects the first entry in
    // advance.
    Clipboard.Clear();
    Clipboard.SetText(((BarcodeField)Fields.SelectedValue).Field);
  }
}
