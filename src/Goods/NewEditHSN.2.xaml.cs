/*
 * Creates or edits an HSN code record: its code, its name and its main tax and UQC references.
 * When Params.ID is positive, loading calls GetData, which joins the tax and unit tables so both
 * selectors get an ID and, when one exists, a display name. HSNSAC_Click opens a modal list from
 * which the code can be picked. Save_Click sends the values to ONEX.NEWEDITHSN, takes a new
 * record's ID from @NID and sets Params.Done for the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows.Input;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for NewEditHSN.xaml
    /// </summary>
    public partial class NewEditHSN
    {
        /// <summary>
        /// Shared with the caller: ID is read on load, and ID and Done are written back on a
        /// successful save.
        /// </summary>
        public IOParams Params;
        public NewEditHSN()
        {
            InitializeComponent();
            //Generic window properties must be set using this method call
            CommonProperties.SetWindowProperties(this);
        }

        //Executed when the window is loading
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Params.ID > 0)
                {
                    // Prefixes the window's current title, so a title X becomes "Edit X", or "New
                    // X" below.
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
            HSN.Focus();
        }

        //Get data for selected HSN code
        public void GetData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                // The LEFT JOINs keep the HSN row even when its MAINTAX or UQC has no matching
                // row; in that case MAINTAXNAME or UQCUNIT comes back as DBNull.
                SqlCommand command = new SqlCommand("SELECT H.HSN, H.HSNNAME, H.MAINTAX, M.NAME AS MAINTAXNAME, H.UQC, Q.UNIT AS UQCUNIT FROM ONEX.HSN AS H LEFT JOIN ONEX.MAINTAX AS M ON H.MAINTAX = M.ID LEFT JOIN ONEX.UQC AS Q ON H.UQC = Q.ID WHERE H.ID = " + Params.ID.ToString() + ";", Conn);
                DataSet Data = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(Data, "T");
                DataTable Table = Data.Tables["T"];
                if (Table.Rows.Count == 1)
                {
                    HSN.Text = (string)Table.Rows[0]["HSN"];
                    HSNName.Text = (string)Table.Rows[0]["HSNNAME"];
                    // MAINTAX and UQC must be non-null ints for these casts to work; only the
                    // joined names are checked for DBNull.
                    MainTax.ID = (int)Table.Rows[0]["MAINTAX"];
                    if(Table.Rows[0]["MAINTAXNAME"] != DBNull.Value)
                    {
                        // A missing name leaves the selector's EntityName as it was, while its ID
                        // is still set.
                        MainTax.EntityName = (string)Table.Rows[0]["MAINTAXNAME"];
                    }
                    UQC.ID = (int)Table.Rows[0]["UQC"];
                    if (Table.Rows[0]["UQCUNIT"] != DBNull.Value)
                    {
                        UQC.EntityName = (string)Table.Rows[0]["UQCUNIT"];
                    }
                }
                else
                {
                    // Zero or several rows for the ID are reported through the catch below, which
                    // also invalidates the window.
                    throw new DorlenoException("Selected HSN Code is not available now !");
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                Ex.ShowError(Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }
        }

        //Close window when the mouse is up
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        //Close window without saving anything if user cancels an transaction
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //Save an HSN
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // When IsValid returns false nothing is saved and the window stays open.
            if (this.IsValid())
            {
                SqlConnection Conn = null;
                try
                {
                    // The code is validated and trimmed; if the result is empty, the error is
                    // raised before any connection is opened.
                    string HSNText = HSN.Text.GetValidatedSQLText().Trim();
                    if (string.IsNullOrEmpty(HSNText))
                    {
                        throw new DorlenoException("HSN Code is empty !");
                    }
                    Conn = ConnectionString.GetConnection();
                    SqlCommand command = new SqlCommand("EXEC ONEX.NEWEDITHSN @OPERATOR, @SESSION, @ID, @HSN, @HSNNAME, @MAINTAX, @UQC, @NID OUTPUT; ", Conn);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@HSN", HSNText);
                    command.Parameters.AddWithValue("@HSNNAME", HSNName.Text.GetValidatedSQLText().Trim());
                    // The selectors' current IDs are sent as they stand, so unchanged ones keep
                    // the values loaded by GetData.
                    command.Parameters.AddWithValue("@MAINTAX", MainTax.ID);
                    command.Parameters.AddWithValue("@UQC", UQC.ID);                     
                    command.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                    command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    // Only a new record (ID 0) takes its ID from @NID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)command.Parameters["@NID"].Value;
                    }
                    // Set only after ExecuteNonQuery returns; on an exception the window stays
                    // open and focus returns to the code box.
                    Params.Done = true;
                }
                catch (Exception Ex)
                {
                    Ex.ShowError(Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    HSN.Focus();
                }
            }
        }

        //Get HSN from the static list
        private void HSNSAC_Click(object sender, RoutedEventArgs e)
        {
            // The dialog writes its result into this object through RetParams; ShowDialog blocks
            // until it closes, and only then are Cancelled and Code read.
            ReturnValue SelectedHSN = new ReturnValue();
            HSNSACSelection HSNSAC = new HSNSACSelection() {RetParams = SelectedHSN, Owner = this };
            HSNSAC.ShowDialog();
            // A cancelled pick leaves the current code untouched; otherwise only the code is
            // copied, and the name and selectors are not changed.
            if(!SelectedHSN.Cancelled)
            {
                this.HSN.Text = SelectedHSN.Code;
            }
        }
    }
}
