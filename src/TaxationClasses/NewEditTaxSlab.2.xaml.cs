/*
 * Lets the user create or edit one tax slab: a name plus up to four tiers, each pairing a starting
 * limit with a selected tax. Params must be assigned before the window loads. A positive Params.ID
 * loads the existing row into the controls through GetData, and zero starts a blank entry. Save
 * runs IsValid and CheckValidity, then calls the ONEX.NEWEDITTAXSLAB procedure. On success it
 * writes a newly issued ID back into Params and sets Params.Done, so the opener can read both
 * after the window closes.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.TaxationClasses
{
    /// <summary>
    /// Interaction logic for NewEditTaxSlab.xaml
    /// </summary>
    public partial class NewEditTaxSlab : Window
    {
        /// <summary>
        /// Carries the slab ID in, where 0 means a new slab, and carries the resulting ID and the
        /// Done flag back out.
        /// </summary>
        public IOParams Params { get; set; }
        public NewEditTaxSlab()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A positive ID means editing, so the stored values are loaded. Any other value
                // leaves the controls blank for a new slab.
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
            catch (Exception exc)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(exc, Title);
            }
            // This sits outside the try, so the name box gets focus even after a load failure.
            TaxSlab.Focus();
        }
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // Looks up the row by parameterized ID; exactly one row is expected.
                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.TAXSLAB WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet Data = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(Data, "T");
                DataTable table = Data.Tables["T"];
                // A missing row and a duplicate row both fall to the throw, which the catch below
                // turns into an error message.
                if (table.Rows.Count == 1)
                {
                    // These direct casts throw InvalidCastException if a column holds DBNull, and
                    // the catch reports it.
                    TaxSlab.Text = (string)table.Rows[0]["NAME"];
                    LimitA.OriginalAmount = (decimal)table.Rows[0]["STARTA"];
                    // The ID must be set before ReadData so each tax selector loads the matching
                    // tax.
                    TaxA.ID = (int)table.Rows[0]["TAXA"];
                    TaxA.ReadData();
                    LimitB.OriginalAmount = (decimal)table.Rows[0]["STARTB"];
                    TaxB.ID = (int)table.Rows[0]["TAXB"];
                    TaxB.ReadData();
                    LimitC.OriginalAmount = (decimal)table.Rows[0]["STARTC"];
                    TaxC.ID = (int)table.Rows[0]["TAXC"];
                    TaxC.ReadData();
                    LimitD.OriginalAmount = (decimal)table.Rows[0]["STARTD"];
                    TaxD.ID = (int)table.Rows[0]["TAXD"];
                    TaxD.ReadData();
                }
                else
                {
                    throw new DorlenoException("Selected " + Settings.Global.TaxSystem + " Slabs is not available now !");
                }
            }
            catch (Exception exc)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                // Runs on success and failure alike. Connection is still null here if
                // GetConnection itself threw.
                ConnectionString.CloseConnection(Connection);
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Tiers B to D must form an unbroken run. Once a tier counts as empty, every later tier
        /// must have a zero limit and no tax. Each filled tier needs a tax and a limit strictly
        /// above the last accepted limit. Example: B limit 1000 tax set and C limit 500 tax set
        /// fails because 500 &lt;= 1000. Leaving B empty and giving C a limit of 2000 also fails.
        /// </summary>
        private bool CheckValidity()
        {
            bool Empty = false;
            bool Status = true;
            decimal OldAmount;
            OldAmount = 0.00M;
            // Tier A is judged only by its tax; with no tax in A, all later tiers must be blank.
            if (TaxA.ID == 0)
            {
                Empty = true;
            }
            if (Empty)
            {
                if (LimitB.Amount > 0.00M || TaxB.ID > 0)
                {
                    Status = false;
                }
            }
            else
            {
                // A tier is empty only when both its limit and its tax are unset. Empty is never
                // reset to false, so every tier after the first empty one goes through the
                // must-be-blank branch.
                if (LimitB.Amount == 0.00M && TaxB.ID == 0)
                {
                    Empty = true;
                }
            }
            if (!Empty && Status)
            {
                // OldAmount starts at 0, so B's limit must be positive.
                if (LimitB.Amount <= OldAmount || TaxB.ID == 0)
                {
                    Status = false;
                }
                else
                {
                    OldAmount = LimitB.Amount;
                }
            }
            if (Empty)
            {
                if (LimitC.Amount > 0.00M || TaxC.ID > 0)
                {
                    Status = false;
                }
            }
            else
            {
                if (LimitC.Amount == 0.00M && TaxC.ID == 0)
                {
                    Empty = true;
                }
            }
            if (!Empty && Status)
            {
                if (LimitC.Amount <= OldAmount || TaxC.ID == 0)
                {
                    Status = false;
                }
                else
                {
                    OldAmount = LimitC.Amount;
                }
            }
            if (Empty)
            {
                if (LimitD.Amount > 0.00M || TaxD.ID > 0)
                {
                    Status = false;
                }
            }
            else
            {
                if (LimitD.Amount == 0.00M && TaxD.ID == 0)
                {
                    Empty = true;
                }
            }
            if (!Empty && Status)
            {
                if (LimitD.Amount <= OldAmount || TaxD.ID == 0)
                {
                    Status = false;
                }
                else
                {
                    OldAmount = LimitC.Amount;
                }
            }
            // One generic warning covers every failed rule; the caller just sees false.
            if (!Status)
            {
                AlertBox.MessageBoxEx("Invalid input !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return Status;
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The && short-circuits, so CheckValidity and its warning run only after IsValid
            // passes.
            if (this.IsValid() && CheckValidity())
            {
                SqlConnection Connection = null;
                try
                {
                    // The name is validated and trimmed before the emptiness check. An empty name
                    // throws, the catch shows it, and Params.Done is never set.
                    String T = Utility.GetValidatedSQLText(TaxSlab.Text).Trim();
                    if (string.IsNullOrEmpty(T))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITTAXSLAB @OPERATOR, @SESSION, @ID, @NAME, @LA, @TA, @LB, @TB, @LC, @TC, @LD, @TD, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@NAME", T);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@LA", LimitA.Amount);
                    Command.Parameters.AddWithValue("@TA", TaxA.ID);
                    Command.Parameters.AddWithValue("@LB", LimitB.Amount);
                    Command.Parameters.AddWithValue("@TB", TaxB.ID);
                    Command.Parameters.AddWithValue("@LC", LimitC.Amount);
                    Command.Parameters.AddWithValue("@TC", TaxC.ID);
                    Command.Parameters.AddWithValue("@LD", LimitD.Amount);
                    Command.Parameters.AddWithValue("@TD", TaxD.ID);
                    // @NID is an output parameter that receives the ID the procedure assigns.
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // Only a new slab takes the returned ID; an edit keeps its existing ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }
                    // This is reached only after ExecuteNonQuery succeeds, so Done signals a
                    // completed save.
                    Params.Done = true;
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // On success the window closes. Otherwise it stays open with focus on the name for
                // correction.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    TaxSlab.Focus();
                }
            }
        }
    }
}
