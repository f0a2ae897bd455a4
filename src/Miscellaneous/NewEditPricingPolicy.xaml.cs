/*
 * Shows a dialog for creating a pricing policy or renaming an existing one, driven by the caller's
 * IOParams. On load, a positive Params.ID switches the window to edit mode and GetData fills the
 * name from ONEX.PRICINGPOLICY. Save_Click sends the trimmed name to the ONEX.NEWEDITPRICINGPOLICY
 * procedure. For a new record it copies the generated key back into Params.ID. It then sets
 * Params.Done and closes, so the caller can read the result from Params after the window shuts.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Windows.Input;
namespace Dorleno.Miscellaneous;

public partial class NewEditPricingPolicy : Window
{
    /// <summary>
    /// Must be assigned before the window loads, because Window_Loaded and Save_Click both read
    /// Params.ID.
    /// </summary>
    public IOParams Params;

    public NewEditPricingPolicy()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try 
        {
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
            ex.ShowError(Title);
        }
        // Runs even when loading failed, so the name box always gets focus.
        Policy.Focus();
    }

    public void GetData()
    {
        SqlConnection Con = null;
        try
        {
            Con = ConnectionString.GetConnection();
            SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.PRICINGPOLICY WHERE ID = @ID;", Con);
            Cmd.Parameters.AddWithValue("@ID", Params.ID);
            DataSet Ds = new DataSet();
            SqlDataAdapter Da = new SqlDataAdapter(Cmd);
            Da.Fill(Ds, "T");
            DataTable Tbl = Ds.Tables["T"];
            
            // Exactly one row is expected; a missing record becomes an error shown to the user
            // instead of an empty form.
            if (Tbl.Rows.Count == 1)
            {
                Policy.Text = (String)Tbl.Rows[0]["NAME"];
            }
            else
            {
                throw new DorlenoException("Selected\nPricing Policy\nis not available now !");
            }
        }
        catch (Exception ex)
        {
            this.Invalidate();
            ex.ShowError(Title);
        }
        finally
        {
            // In finally so the connection is released on success and on error; Con is still null
            // if GetConnection itself threw.
            ConnectionString.CloseConnection(Con);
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
            SqlConnection Con = null;
            try
            {
                // Trimming after validation means a name of only spaces is rejected as empty.
                String AName = Utility.GetValidatedSQLText(Policy.Text).Trim();
                if (String.IsNullOrEmpty(AName))
                {
                    throw new DorlenoException("Name is empty !");
                }

                Con = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC ONEX.NEWEDITPRICINGPOLICY @OPERATOR, @SESSION, @ID, @NAME, @NID OUTPUT; ", Con);
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@ID", Params.ID);
                Cmd.Parameters.AddWithValue("@NAME", AName);
                Cmd.Parameters.Add("@NID", SqlDbType.Int);
                Cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                Cmd.ExecuteNonQuery();

                // Only a new record, with ID 0, takes its key from the output parameter; an edit
                // keeps the ID it was opened with.
                if (Params.ID == 0)
                {
                    Params.ID = (Int32)Cmd.Parameters["@NID"].Value;
                }
                
                // Reached only when the procedure call succeeded; any exception leaves Done false,
                // so the window stays open and focus returns to the name.
                Params.Done = true;
            }
            catch (Exception ex)
            {
                ex.ShowError(Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
            }

            if (Params.Done)
            {
                Close();
            }
            else
            {
                Policy.Focus();
            }
        }
    }
}
