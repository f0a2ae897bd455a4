/*
 * Dialog that creates or edits one supply type row, driven by the Params object the caller sets
 * before showing it. A positive Params.ID loads the row from ONEX.SUPPLYTYPE into the two text
 * boxes. Save_Click sends both texts, with the operator and session, to the ONEX.NEWEDITSUPPLYTYPE
 * procedure. A successful save sets Params.Done. For a new record it also stores the id returned
 * through @NID in Params.ID, which is how the caller learns the outcome.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
  {
  public partial class EditSupplyType : Window
    {
    /// <summary>
    /// Read for ID on load and on save, and written back with the new ID and Done after a
    /// successful save.
    /// </summary>
    public IOParams Params;
    public EditSupplyType()
      {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
      }
    private void Window_Loaded(object sender, RoutedEventArgs e)
      {
      try
        {
        // Only a positive ID counts as an existing record; zero or a negative value opens an empty
        // form.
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
      SType.Focus();
      }
    public void GetData()
      {
      SqlConnection SQLCn = null;
      try
        {
        SQLCn = ConnectionString.GetConnection();
        SqlCommand cmd = new("SELECT * FROM ONEX.SUPPLYTYPE WHERE ID = @ID;", SQLCn);
        cmd.Parameters.AddWithValue("@ID", Params.ID);
        DataSet ds = new();
        SqlDataAdapter da = new(cmd);
        da.Fill(ds, "T");
        DataTable dt = ds.Tables["T"];
        // Zero rows or more than one means the record cannot be shown, so the exception below is
        // raised and reported by this method's own catch.
        if (dt.Rows.Count == 1)
          {
          SType.Text = (string)dt.Rows[0]["NAME"];
          SName.Text = (string)dt.Rows[0]["DESCRIPTION"];
          }
        else
          {
          throw new DorlenoException("Selected Supply Type is not available now !");
          }
        }
      catch (Exception ex)
        {
        this.Invalidate();
        ExceptionMessage.ShowError(ex, this.Title);
        }
      finally
        {
        // Runs on success and on error; SQLCn may still be null here if GetConnection threw.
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
          string Name = Utility.GetValidatedSQLText(SType.Text).Trim();
          // Checked after trimming, so a name of only spaces is rejected before any connection is
          // opened.
          if (string.IsNullOrEmpty(Name)) { throw new DorlenoException("Legal Name is empty !"); }
          SQLCn = ConnectionString.GetConnection();
          SqlCommand cmd = new("EXEC ONEX.NEWEDITSUPPLYTYPE @OPERATOR, @SESSION, @ID, @NAME, @DESCRIPTION, @NID OUTPUT; ", SQLCn);
          cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
          cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
          cmd.Parameters.AddWithValue("@ID", Params.ID);
          cmd.Parameters.AddWithValue("@NAME", Name);
          cmd.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(SName.Text).Trim());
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
        // After a failed save Done is not set here, so the window stays open and focus goes back
        // to the name box.
        if (Params.Done) { Close(); return; }
        SType.Focus();
        }
      }
    }
  }
