/*
 * Provides a dialog that creates or edits a role whose permissions are stored as six integer
 * bitmasks, one per area: accounts, goods, groups, documents, document operations and general
 * features. When the window loads, it labels the per-document checkboxes from Settings.Documents.
 * If Params.ID is positive, it reads the role row into the bitmask fields. SetACL then shows each
 * bit as a checkbox. On save, GetACL writes the checkbox states back into the same fields bit by
 * bit, and the ONEX.NEWEDITROLE procedure stores them. The fields are the only state shared
 * between loading, display and saving, so SetACL must run after GetData, and GetACL must run
 * before the procedure's parameters are filled.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows.Controls;

namespace Dorleno.Users
{
    public partial class NewEditRole
    {
        /// <summary>
        /// Each permission field is a bitmask of AccessToken values, with one bit per checkbox.
        /// They stay 0 for a new role unless set before the window loads, so SetACL then shows
        /// every box unchecked.
        /// </summary>
        public int Account;
        public int Goods;
        public int Groups;
        public int Document;
        public int DocumentCRUD;
        public int General;

        /// <summary>
        /// ID selects the mode: a positive value edits that role and 0 creates one. After a
        /// successful save, ID holds the role's key and Done is true.
        /// </summary>
        public IOParams Params;

        public NewEditRole()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The newline splits the help text over two lines in the text box.
            HelpBox.Text = "Other Entities represent\nNew/Edit/Delete of Consultants, Customer Cards, Jobs, Work Orders, Projects, Customers etc.";
            DX.Content = "Change " + Settings.Global.TaxSystem;

            // Checkboxes in DocPanel are matched to document types by the name "D" followed by the
            // document's ID. A document whose checkbox is missing is skipped without error, and a
            // checkbox with no matching document keeps its own caption.
            for (int i = 0; i < Settings.Documents.Count; i++)
            {
                string csName = "D" + Settings.Documents[i].ID;
                foreach (FrameworkElement fe in DocPanel.Children)
                {
                    if (fe.GetType() == typeof(CheckBox))
                    {
                        CheckBox cb = (CheckBox)fe;
                        if (cb.Name == csName)
                        {
                            cb.Content = Settings.Documents[i].Name;
                        }
                    }
                }
            }

            try
            {
                // Any exception from reading Params or loading the role lands in the catch below.
                // The focus and SetACL calls after the try still run, so the form opens with
                // whatever bits the fields hold.
                if (Params.ID > 0)
                {
                    Caption.Text = "Edit " + Caption.Text;
                    GetData();
                }
                else
                {
                    Caption.Text = "New " + Caption.Text;
                }
            }
            catch (Exception ex)       
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            
            Role.Focus();
            SetACL();
        }

        /// <summary>
        /// Expects exactly one row for Params.ID. No row, several rows, or a NULL in a cast column
        /// ends in the catch, which shows the error and invalidates the window while the fields
        /// keep their earlier values.
        /// </summary>
        public void GetData()
        {
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand command = new("SELECT * FROM ONEX.ROLE WHERE ID = @ID;", cn);
                command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new();
                SqlDataAdapter da = new(command);
                // The adapter opens no connection itself here; it uses the one from GetConnection,
                // which the finally block closes.
                da.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                if (dt.Rows.Count == 1)
                {
                    // The direct casts need the columns to be non-null and of the matching type. A
                    // DBNull would raise an InvalidCastException, which the catch handles.
                    Role.Text = (string)dt.Rows[0]["NAME"];
                    Account = (int)dt.Rows[0]["ACCOUNT"];
                    Goods = (int)dt.Rows[0]["GOODS"];
                    Groups = (int)dt.Rows[0]["GROUPS"];
                    Document = (int)dt.Rows[0]["DOCUMENT"];
                    DocumentCRUD = (int)dt.Rows[0]["DOCUMENTCRUD"];
                    General = (int)dt.Rows[0]["GENERAL"];
                }
                else throw new DorlenoException("Selected Role is not available now !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }
        }

        /// <summary>
        /// A box is checked when the AND of its field with the token is non-zero. For example, a
        /// field of 5 with a token of 4 gives 4, so the box is checked, while a token of 2 gives 0,
        /// so it is unchecked.
        /// </summary>
        public void SetACL()
        {
            AN.IsChecked = ((Account & (int)AccessToken.New) > 0);
            AE.IsChecked = ((Account & (int)AccessToken.Edit) > 0);
            AD.IsChecked = ((Account & (int)AccessToken.Delete) > 0);

            MN.IsChecked = ((Goods & (int)AccessToken.New) > 0);
            ME.IsChecked = ((Goods & (int)AccessToken.Edit) > 0);
            MD.IsChecked = ((Goods & (int)AccessToken.Delete) > 0);

            GN.IsChecked = ((Groups & (int)AccessToken.New) > 0);
            GE.IsChecked = ((Groups & (int)AccessToken.Edit) > 0);
            GD.IsChecked = ((Groups & (int)AccessToken.Delete) > 0);

            DN.IsChecked = ((DocumentCRUD & (int)AccessToken.New) > 0);
            DE.IsChecked = ((DocumentCRUD & (int)AccessToken.Edit) > 0);
            DD.IsChecked = ((DocumentCRUD & (int)AccessToken.Delete) > 0);
            // Rate, Tax and the other document-level tokens share the DocumentCRUD mask with New,
            // Edit and Delete, so their AccessToken values must not overlap within that mask.
            DR.IsChecked = ((DocumentCRUD & (int)AccessToken.Rate) > 0);
            DX.IsChecked = ((DocumentCRUD & (int)AccessToken.Tax) > 0);
            DU.IsChecked = ((DocumentCRUD & (int)AccessToken.Discount) > 0);
            DT.IsChecked = ((DocumentCRUD & (int)AccessToken.Date) > 0);
            DS.IsChecked = ((DocumentCRUD & (int)AccessToken.SupplyType) > 0);
            DM.IsChecked = ((DocumentCRUD & (int)AccessToken.Margin) > 0);
            DL.IsChecked = ((DocumentCRUD & (int)AccessToken.Unlock) > 0);
            DI.IsChecked = ((DocumentCRUD & (int)AccessToken.PriceUpdate) > 0);
            DO.IsChecked = ((DocumentCRUD & (int)AccessToken.NoStock) > 0);

            for (int i = 0; i < Settings.Documents.Count; i++)
            {
                string csName = "D" + Settings.Documents[i].ID;
                foreach (FrameworkElement fe in DocPanel.Children)
                {
                    if (fe.GetType() == typeof(CheckBox))
                    {
                        CheckBox cb = (CheckBox)fe;
                        if (cb.Name == csName)
                        {
                            // Each document type's own DocumentType value is used as the bit in
                            // Document. This mask also carries the Administrator and
                            // RestrictedReports tokens below, so those values must not collide
                            // with any document type.
                            cb.IsChecked = ((Document & (int)Settings.Documents[i].DocumentType) > 0);
                        }
                    }
                }
            }

            RD.IsChecked = ((Document & (int)AccessToken.Administrator) > 0);
            XD.IsChecked = ((Document & (int)AccessToken.RestrictedReports) > 0);

            // PriceUpdate, RestrictedReports and Administrator also appear in other masks. The
            // same token value means a separate permission in each field, and each field is read
            // independently.
            OP.IsChecked = ((General & (int)AccessToken.PriceUpdate) > 0);
            OC.IsChecked = ((General & (int)AccessToken.ViewRates) > 0);
            OD.IsChecked = ((General & (int)AccessToken.DesignDocument) > 0);
            OL.IsChecked = ((General & (int)AccessToken.ChangeLocation) > 0);
            OM.IsChecked = ((General & (int)AccessToken.FullMode) > 0);
            OS.IsChecked = ((General & (int)AccessToken.SaveStock) > 0);
            OR.IsChecked = ((General & (int)AccessToken.Reports) > 0);
            OF.IsChecked = ((General & (int)AccessToken.FinancialStatements) > 0);
            OG.IsChecked = ((General & (int)AccessToken.ColumnSelection) > 0);
            OY.IsChecked = ((General & (int)AccessToken.FinYear) > 0);
            OE.IsChecked = ((General & (int)AccessToken.GeneralCRUD) > 0);
            ON.IsChecked = ((General & (int)AccessToken.SendMessage) > 0);
            OV.IsChecked = ((General & (int)AccessToken.MessageLog) > 0);
            RR.IsChecked = ((General & (int)AccessToken.RestrictedReports) > 0);
            WH.IsChecked = ((General & (int)AccessToken.Warehouse) > 0);
            ST.IsChecked = ((General & (int)AccessToken.SalesTeam) > 0);
            OA.IsChecked = ((General & (int)AccessToken.Administrator) > 0);
        }

        /// <summary>
        /// Works in place of SetACL in reverse. Only bits tied to a checkbox are set or cleared, so
        /// any other bits loaded from the database keep their values. Each checkbox must hold true
        /// or false, because a null IsChecked makes .Value throw, and Save_Click's catch would then
        /// report it.
        /// </summary>
        public void GetACL()
        {
            SetBit(ref Account, AccessToken.New, AN.IsChecked.Value);
            SetBit(ref Account, AccessToken.Edit, AE.IsChecked.Value);
            SetBit(ref Account, AccessToken.Delete, AD.IsChecked.Value);

            SetBit(ref Goods, AccessToken.New, MN.IsChecked.Value);
            SetBit(ref Goods, AccessToken.Edit, ME.IsChecked.Value);
            SetBit(ref Goods, AccessToken.Delete, MD.IsChecked.Value);

            SetBit(ref Groups, AccessToken.New, GN.IsChecked.Value);
            SetBit(ref Groups, AccessToken.Edit, GE.IsChecked.Value);
            SetBit(ref Groups, AccessToken.Delete, GD.IsChecked.Value);

            SetBit(ref DocumentCRUD, AccessToken.New, DN.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.Edit, DE.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.Delete, DD.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.Rate, DR.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.Tax, DX.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.Discount, DU.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.Date, DT.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.SupplyType, DS.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.Margin, DM.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.Unlock, DL.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.PriceUpdate, DI.IsChecked.Value);
            SetBit(ref DocumentCRUD, AccessToken.NoStock, DO.IsChecked.Value);

            for (int i = 0; i < Settings.Documents.Count; i++)
            {
                string csName = "D" + Settings.Documents[i].ID;
                foreach (FrameworkElement fe in DocPanel.Children)
                {
                    if (fe.GetType() == typeof(CheckBox))
                    {
                        CheckBox cb = (CheckBox)fe;
                        if (cb.Name == csName)
                        {
                            // The int DocumentType is cast to AccessToken only so it can pass
                            // through SetBit; the bit value is unchanged.
                            SetBit(ref Document, (AccessToken)Settings.Documents[i].DocumentType, cb.IsChecked.Value);
                        }
                    }
                }
            }

            SetBit(ref Document, AccessToken.Administrator, RD.IsChecked.Value);
            SetBit(ref Document, AccessToken.RestrictedReports, XD.IsChecked.Value);

            SetBit(ref General, AccessToken.PriceUpdate, OP.IsChecked.Value);
            SetBit(ref General, AccessToken.ViewRates, OC.IsChecked.Value);
            SetBit(ref General, AccessToken.DesignDocument, OD.IsChecked.Value);
            SetBit(ref General, AccessToken.ChangeLocation, OL.IsChecked.Value);
            SetBit(ref General, AccessToken.FullMode, OM.IsChecked.Value);
            SetBit(ref General, AccessToken.SaveStock, OS.IsChecked.Value);
            SetBit(ref General, AccessToken.Reports, OR.IsChecked.Value);
            SetBit(ref General, AccessToken.FinancialStatements, OF.IsChecked.Value);
            SetBit(ref General, AccessToken.ColumnSelection, OG.IsChecked.Value);
            SetBit(ref General, AccessToken.FinYear, OY.IsChecked.Value);
            SetBit(ref General, AccessToken.GeneralCRUD, OE.IsChecked.Value);
            SetBit(ref General, AccessToken.SendMessage, ON.IsChecked.Value);
            SetBit(ref General, AccessToken.MessageLog, OV.IsChecked.Value);
            SetBit(ref General, AccessToken.RestrictedReports, RR.IsChecked.Value);
            SetBit(ref General, AccessToken.Warehouse, WH.IsChecked.Value);
            SetBit(ref General, AccessToken.SalesTeam, ST.IsChecked.Value);
            SetBit(ref General, AccessToken.Administrator, OA.IsChecked.Value);
        }

        /// <summary>
        /// Setting ORs the token into the mask, and clearing ANDs the mask with the token's
        /// complement. For example, with a mask of 5, setting 2 gives 7, and clearing 4 gives 5
        /// &amp; ~4 = 1. The field is passed by ref, so the caller's field itself changes.
        /// </summary>
        public void SetBit(ref int Entity, AccessToken Token, bool IsSet)
        {
            if (IsSet)
                Entity = Entity | (int)Token;
            else
            {
                int i = ~(int)Token;
                Entity = Entity & i;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Save proceeds only when the window's validation passes; otherwise nothing is sent.
            if (this.IsValid())
            {
                SqlConnection cn = null;
                try
                {
                    // The masks must be rebuilt from the checkboxes before the procedure's
                    // parameters copy them.
                    GetACL();
                    string rolename = Utility.GetValidatedSQLText(Role.Text).Trim();
                    // A blank name, after trimming, never reaches the database. The throw is shown
                    // by the catch, Done stays unchanged, and focus returns to the name box.
                    if (string.IsNullOrEmpty(rolename)) throw new DorlenoException("Name is empty !");

                    cn = ConnectionString.GetConnection();
                    SqlCommand command = new(
                        "EXEC ONEX.NEWEDITROLE @OPERATOR, @SESSION, @ID, @NAME, @ACCOUNT, @GOODS, @GROUPS, @DOCUMENT, @DOCUMENTCRUD, @GENERAL" +
                        ", @NID OUTPUT; ", cn);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // An ID of 0 tells the procedure to insert a role; a positive ID updates that
                    // role.
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@NAME", rolename);
                    command.Parameters.AddWithValue("@ACCOUNT", Account);
                    command.Parameters.AddWithValue("@GOODS", Goods);
                    command.Parameters.AddWithValue("@GROUPS", Groups);
                    command.Parameters.AddWithValue("@DOCUMENT", Document);
                    command.Parameters.AddWithValue("@DOCUMENTCRUD", DocumentCRUD);
                    command.Parameters.AddWithValue("@GENERAL", General);
                    // The output parameter is declared with an explicit type so the key of a new
                    // role can be read back after execution.
                    command.Parameters.Add("@NID", SqlDbType.Int);
                    command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();

                    // The returned key is copied only for a new role, so an edited role keeps its
                    // ID.
                    if (Params.ID == 0)
                        Params.ID = (int)command.Parameters["@NID"].Value;
                    // This line is reached only if every earlier step succeeded. Any exception
                    // skips it, and the window stays open.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(cn);
                }

                // The window closes only after a successful save. After a failure the user stays
                // on the form with the name box focused, so the entry can be corrected and saved
                // again.
                if (Params.Done)
                    Close();
                else
                    Role.Focus();
            }
        }
    }
}
