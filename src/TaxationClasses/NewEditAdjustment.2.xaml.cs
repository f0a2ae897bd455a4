/*
 * Dialog that creates or edits one tax adjustment, made of a name plus two radio pairs: IN or OUT,
 * and INC or DEC. A positive Params.ID loads the row from ONEX.TAXADJUSTMENT in GetData and sets
 * one button of each pair. Save_Click passes the name and two one-letter codes to the
 * ONEX.NEWEDITADJUSTMENT procedure. It then sets Params.Done and, for a new record, sets Params.ID
 * from @NID.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
  {
  public partial class NewEditAdjustment : Window
    {
    public IOParams Params;
    public NewEditAdjustment()
      {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
      }
    private void Window_Loaded(object sender, RoutedEventArgs e)
      {
      try
        {
        // Only a positive ID loads data; otherwise no radio button is set here.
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
      Adjustment.Focus();
      }
    public void GetData()
      {
      SqlConnection SQLCn = null;
      try
        {
        SQLCn = ConnectionString.GetConnection();
        SqlCommand cmd = new("SELECT * FROM ONEX.TAXADJUSTMENT WHERE ID = @ID;", SQLCn);
        cmd.Parameters.AddWithValue("@ID", Params.ID);
        DataSet ds = new();
        SqlDataAdapter da = new(cmd);
        da.Fill(ds, "T");
        DataTable dt = ds.Tables["T"];
        if (dt.Rows.Count == 1)
          {
          Adjustment.Text = (string)dt.Rows[0]["NAME"];
          // Only the exact code "I" selects IN or INC; any other stored value selects OUT or DEC.
          if ((string)dt.Rows[0]["INOUT"] == "I") { IN.IsChecked = true; } else { OUT.IsChecked = true; }
          if ((string)dt.Rows[0]["CHANGE"] == "I") { INC.IsChecked = true; } else { DEC.IsChecked = true; }
          }
        else
          {
          throw new DorlenoException("Selected Tax Adjustment is not available now !");
          }
        }
      catch (Exception ex)
        {
        this.Invalidate();
        ExceptionMessage.ShowError(ex, this.Title);
        }
      finally
        {
        ConnectionString.CloseConnection(SQLCn);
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
      if (this.IsValid())
        {
        SqlConnection SQLCn = null;
        try
          {
          string Name = Utility.GetValidatedSQLText(Adjustment.Text).Trim();
          // Checked after trimming, so a blank or space-only name stops before any connection is
          // opened.
          if (string.IsNullOrEmpty(Name)) { throw new DorlenoException("Name is empty !"); }
          SQLCn = ConnectionString.GetConnection();
          SqlCommand cmd = new("EXEC ONEX.NEWEDITADJUSTMENT @OPERATOR, @SESSION, @ID, @NAME, @INOUT, @CHANGE, @NID OUTPUT; ", SQLCn);
          cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
          cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
          cmd.Parameters.AddWithValue("@ID", Params.ID);
          cmd.Parameters.AddWithValue("@NAME", Name);
          cmd.Parameters.AddWithValue("@INOUT", IN.IsChecked == true ? "I" : "O");
          cmd.Parameters.AddWithValue("@CHANGE", INC.IsChecked == true ? "I" : "D");
          cmd.Parameters.Add("@NID", SqlDbType.Int);
          cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
          cmd.ExecuteNonQuery();
          // @NID is read only for a new record; an edit keeps the ID it was opened with.
          if (Params.ID == 0) { Params.ID = (int)cmd.Parameters["@NID"].Value; }
          Params.Done = true;
          }
        catch (Exception ex)
          {
          ExceptionMessage.ShowError(ex, this.Title);
          }
        finally
          {
          ConnectionString.CloseConnection(SQLCn);
          }
        // If the procedure call failed, the error has already been shown, the window stays open
        // and focus returns to the name box.
        if (Params.Done) { Close(); return; }
        Adjustment.Focus();
        }
      }
    }
  }
