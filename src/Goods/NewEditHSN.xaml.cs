/*
 * Shows a modal form that creates or edits an HSN code record with a description, a main tax and a
 * UQC. For a positive Params.ID, GetData loads the record and both linked names in one query, then
 * fills the text and selection boxes. The code can be typed or picked through HSNSAC_Click, which
 * opens a selection dialog. Save_Click sends the fields to ONEX.NEWEDITHSN, records the returned
 * number for a new entry and sets Params.Done so the window closes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class NewEditHSN : Window
    {
        /// <summary>
        /// Supplied by the caller. ID 0 means a new code, and ID and Done return the outcome.
        /// </summary>
        public IOParams Params;

        public NewEditHSN()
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
                    this.Title = "Edit " + this.Title;

                    // GetData catches its own errors, so a failed load shows its message there and
                    // the form still opens.
                    GetData();
                }
                else
                {
                    this.Title = "New " + this.Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            this.HSN.Focus();
        }

        public void GetData()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                // The LEFT JOINs keep the row even when MAINTAX or UQC has no matching record, so
                // the two name columns can be null while the IDs are still set.
                SqlCommand cmd = new("SELECT H.HSN, H.HSNNAME, H.MAINTAX, M.NAME AS MAINTAXNAME, H.UQC, Q.UNIT AS UQCUNIT FROM ONEX.HSN AS H LEFT JOIN ONEX.MAINTAX AS M ON H.MAINTAX = M.ID LEFT JOIN ONEX.UQC AS Q ON H.UQC = Q.ID WHERE H.ID = " + Params.ID.ToString() + ";", Connection);

                DataSet DataSet = new();
                SqlDataAdapter DataAdapter = new(cmd);
                DataAdapter.Fill(DataSet, "T");

                DataTable dt = DataSet.Tables["T"];

                if (dt.Rows.Count == 1)
                {
                    this.HSN.Text = (string)dt.Rows[0]["HSN"];
                    this.HSNName.Text = (string)dt.Rows[0]["HSNNAME"];
                    this.MainTax.ID = (int)dt.Rows[0]["MAINTAX"];
                    // A null name leaves the box's EntityName as it was, and only the ID is set.
                    if (dt.Rows[0]["MAINTAXNAME"] != DBNull.Value)
                    {
                        this.MainTax.EntityName = (string)dt.Rows[0]["MAINTAXNAME"];
                    }
                    this.UQC.ID = (int)dt.Rows[0]["UQC"];
                    if (dt.Rows[0]["UQCUNIT"] != DBNull.Value)
                    {
                        this.UQC.EntityName = (string)dt.Rows[0]["UQCUNIT"];
                    }
                }
                else
                {
                    // Caught just below, which invalidates the form and shows the message.
                    throw new DorlenoException("Selected HSN Code is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            base.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection connection = null;

                try
                {
                    // Only the code is required. A blank or space-only code is rejected below, the
                    // exception is caught in this method and nothing is sent.
                    string Code = Utility.GetValidatedSQLText(this.HSN.Text).Trim();

                    if (string.IsNullOrEmpty(Code))
                    {
                        throw new DorlenoException("HSN Code is empty !");
                    }

                    connection = ConnectionString.GetConnection();
                    SqlCommand cmd = new("EXEC ONEX.NEWEDITHSN @OPERATOR, @SESSION, @ID, @HSN, @HSNNAME, @MAINTAX, @UQC, @NID OUTPUT; ", connection);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@HSN", Code);
                    // The description may be empty, because it has no check of its own.
                    cmd.Parameters.AddWithValue("@HSNNAME", Utility.GetValidatedSQLText(this.HSNName.Text).Trim());
                    cmd.Parameters.AddWithValue("@MAINTAX", this.MainTax.ID);
                    cmd.Parameters.AddWithValue("@UQC", this.UQC.ID);
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    // An edit keeps its ID, and only a new record takes the number returned in
                    // @NID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(connection);
                }

                // Checked after finally, so the connection is closed first. On failure the form
                // stays open with focus on the code.
                if (Params.Done)
                {
                    base.Close();
                }
                else
                {
                    this.HSN.Focus();
                }
            }
        }

        /// <summary>
        /// ShowDialog blocks until the selection window closes, so RetParams is read only
        /// afterwards. Only a choice that was not cancelled replaces the typed code, and the
        /// description is left unchanged.
        /// </summary>
        private void HSNSAC_Click(object sender, RoutedEventArgs e)
        {
            ReturnValue RetParams = new();
            new HSNSACSelection() { RetParams = RetParams, Owner = this }.ShowDialog();

            if (!RetParams.Cancelled)
            {
                this.HSN.Text = RetParams.Code;
            }
        }
    }
}
