/*
 * Lets the user create or edit a named tax slab made of up to four rows, each an amount threshold
 * paired with a tax. The caller sets Params before the window is shown. A positive Params.ID makes
 * Window_Loaded fill the form through GetData, while zero starts a blank slab. Save_Click runs the
 * form's own checks and then CheckValidity, and passes all four rows to ONEX.NEWEDITTAXSLAB. For a
 * new slab it copies the returned ID back into Params, and it sets Params.Done so the caller can
 * tell that the save went through.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.Windows;

namespace Dorleno.TaxationClasses
{

    public partial class NewEditTaxSlab : Window
    {
        public NewEditTaxSlab()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Shared with the caller: it supplies ID (0 for a new slab) and reads ID and Done back
        /// after the window closes.
        /// </summary>
        public IOParams Params { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Params must be assigned before the window loads; a positive ID selects edit mode
                // and a database read.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Settings.Global.TaxSystem + " Slabs";
                    GetData();
                }
                else
                {
                    Title = "New " + Settings.Global.TaxSystem + " Slabs";
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            // Focus is set whether or not loading succeeded.
            TaxSlab.Focus();
        }

        public void GetData()
        {
            SqlConnection SqlCon = null;
            try
            {
                SqlCon = ConnectionString.GetConnection();

                SqlCommand SqlCmd = new SqlCommand("SELECT * FROM ONEX.TAXSLAB WHERE ID = @ID;", SqlCon);
                SqlCmd.Parameters.AddWithValue("@ID", Params.ID);

                DataSet DataDS = new DataSet();

                new SqlDataAdapter(SqlCmd).Fill(DataDS, "T");

                DataTable TableT = DataDS.Tables["T"];

                // Exactly one row must match; a missing slab raises an error that the catch below
                // reports after invalidating the window.
                if (TableT.Rows.Count == 1)
                {
                    TaxSlab.Text = (string)TableT.Rows[0]["NAME"];
                    LimitA.OriginalAmount = (decimal)TableT.Rows[0]["STARTA"];
                    // ID is set before ReadData so each selection box loads the tax it now points
                    // to; the casts assume these columns are never null.
                    TaxA.ID = (int)TableT.Rows[0]["TAXA"];
                    TaxA.ReadData();
                    LimitB.OriginalAmount = (decimal)TableT.Rows[0]["STARTB"];
                    TaxB.ID = (int)TableT.Rows[0]["TAXB"];
                    TaxB.ReadData();
                    LimitC.OriginalAmount = (decimal)TableT.Rows[0]["STARTC"];
                    TaxC.ID = (int)TableT.Rows[0]["TAXC"];
                    TaxC.ReadData();
                    LimitD.OriginalAmount = (decimal)TableT.Rows[0]["STARTD"];
                    TaxD.ID = (int)TableT.Rows[0]["TAXD"];
                    TaxD.ReadData();
                }
                else
                {
                    throw new DorlenoException("Selected " + Settings.Global.TaxSystem + " Slabs is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(SqlCon);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private bool CheckValidity()
        {
            // Zero becomes true at the first empty row, which is row A when it has no tax, or a
            // later row with no amount and no tax. Every row after that must also be empty, so the
            // rows in use stay contiguous from the top. Previous holds the last accepted threshold
            // and starts at 0, so a used LimitB must be positive. Example: B = 1000 and C = 500,
            // both with taxes, fails because 500 <= 1000. B empty and C = 2000 fails as a gap.
            bool Zero = false;
            bool Valid = true;
            decimal Previous = 0;

            if (TaxA.ID == 0) Zero = true;

            if (Zero)
            {
                if (LimitB.Amount > 0 || TaxB.ID > 0) Valid = false;
            }
            else if (LimitB.Amount == 0 && TaxB.ID == 0) Zero = true;
            if (!Zero && Valid)
            {
                if (LimitB.Amount <= Previous || TaxB.ID == 0) Valid = false;
                else Previous = LimitB.Amount;
            }

            if (Zero)
            {
                if (LimitC.Amount > 0 || TaxC.ID > 0) Valid = false;
            }
            else if (LimitC.Amount == 0 && TaxC.ID == 0) Zero = true;
            if (!Zero && Valid)
            {
                if (LimitC.Amount <= Previous || TaxC.ID == 0) Valid = false;
                else Previous = LimitC.Amount;
            }

            if (Zero)
            {
                if (LimitD.Amount > 0 || TaxD.ID > 0) Valid = false;
            }
            else if (LimitD.Amount == 0 && TaxD.ID == 0) Zero = true;
            if (!Zero && Valid)
            {
                if (LimitD.Amount <= Previous || TaxD.ID == 0) Valid = false;
                else Previous = LimitC.Amount;
            }

            // A single warning covers every failed rule, without saying which row broke it.
            if (!Valid) AlertBox.MessageBoxEx("Invalid input !", Title, MessageBoxButton.OK, MessageBoxImage.Warning, false);

            return Valid;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Because of short-circuiting, CheckValidity and its alert run only when the window's
            // own field checks pass.
            if (this.IsValid() && CheckValidity())
            {
                SqlConnection SqlCon = null;
                try
                {
                    // The name is cleaned and then trimmed, so a name made only of whitespace is
                    // rejected here.
                    string name = Utility.GetValidatedSQLText(TaxSlab.Text).Trim();
                    if (string.IsNullOrEmpty(name)) throw new DorlenoException("Name is empty !");

                    SqlCon = ConnectionString.GetConnection();

                    SqlCommand SqlCmd = new SqlCommand("EXEC ONEX.NEWEDITTAXSLAB @OPERATOR, @SESSION, @ID, @NAME, @LA, @TA, @LB, @TB, @LC, @TC, @LD, @TD, @NID OUTPUT; ", SqlCon);

                    SqlCmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    SqlCmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    SqlCmd.Parameters.AddWithValue("@NAME", name);
                    SqlCmd.Parameters.AddWithValue("@ID", Params.ID);
                    SqlCmd.Parameters.AddWithValue("@LA", LimitA.Amount);
                    SqlCmd.Parameters.AddWithValue("@TA", TaxA.ID);
                    SqlCmd.Parameters.AddWithValue("@LB", LimitB.Amount);
                    SqlCmd.Parameters.AddWithValue("@TB", TaxB.ID);
                    SqlCmd.Parameters.AddWithValue("@LC", LimitC.Amount);
                    SqlCmd.Parameters.AddWithValue("@TC", TaxC.ID);
                    SqlCmd.Parameters.AddWithValue("@LD", LimitD.Amount);
                    SqlCmd.Parameters.AddWithValue("@TD", TaxD.ID);
                    SqlCmd.Parameters.Add("@NID", SqlDbType.Int);
                    SqlCmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    SqlCmd.ExecuteNonQuery();
                    // Only a new slab takes the generated @NID; an edited slab keeps the ID it was
                    // opened with.
                    if (Params.ID == 0) Params.ID = (int)SqlCmd.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(SqlCon);
                }

                // Done is set only when the procedure ran without an exception; otherwise the
                // window stays open with focus on the name so the user can retry.
                if (Params.Done) this.Close();
                else TaxSlab.Focus();
            }
        }
    }
}
