/*
 * Manages POS payment methods and the expense account used for redeeming points. On load, the
 * Account picker takes its ID from Settings.Redeem and reads its data when that ID is positive,
 * and then the grid over ONEX.POSPAYMENTS is built. New and Edit swap the main grid for an inline
 * editor panel, NEBorder, with an Id of 0 meaning a new record. Save calls a stored procedure that
 * returns the record ID, and ReturnToMain then restores the grid before it is repositioned.
 * Save_Redeem stores the chosen account through another procedure and mirrors it into
 * Settings.Redeem.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    /// <summary>
    /// Interaction logic for SpecialAccounts.xaml
    /// </summary>
    public partial class SpecialAccounts : Window
    {
        private int Id;
        /// <summary>
        /// Set to true at the end of Window_Loaded, even when loading failed.
        /// </summary>
        private bool Started;
        public SpecialAccounts()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A Redeem of 0 or less is still assigned to the picker, but ReadData is skipped.
                Account.ID = Settings.Redeem;
                if (Settings.Redeem > 0)
                    Account.ReadData();

                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            Started = true;
            // The editor panel starts hidden, so only the grid shows until New or Edit is used.
            NEBorder.Visibility = Visibility.Hidden;
            PushFocus();

        }

        private void StartWait()
        {
            // Disabling the whole window blocks input while the wait indicator shows, and StopWait
            // re-enables it.
            this.IsEnabled = false;
            Wait.StartWait();
        }
        private void StopWait()
        {
            this.IsEnabled = true;
            Wait.StopWait();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        public void PushFocus()
        {
            POSPayGrid.Focus();
        }

        #region DGrid

        public void StartGrid()
        {
            DGridColumn col;
            col = new DGridColumn(DGridColumnType.TextBox, POSPayGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name";
            col.Footer = "";
            col.FieldName = "NAME";
            col.IsSortColumn = true;
            col.FillGrid = true;
            POSPayGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, POSPayGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Mode";
            col.Footer = "";
            col.FieldName = "MODE";
            POSPayGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, POSPayGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Account";
            col.Footer = "";
            col.FieldName = "ANAME";
            // ANAME is not read straight from a table column; its values come from the SQL
            // expression given in Function, applied to ACCOUNT.
            col.Function = @"ONEX.GETACCOUNT(ACCOUNT) AS ANAME";
            POSPayGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, POSPayGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Type";
            col.Footer = "";
            col.FieldName = "TYPE";
            POSPayGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, POSPayGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID";
            col.Footer = "";
            col.FieldName = "ID";
            col.IsPrimaryKey = true;
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            POSPayGrid.Columns.Add(col);

            POSPayGrid.BrowseData = new SQLBrowse(POSPayGrid, ConnectionString.Database, "ONEX.POSPAYMENTS", null, null);
            POSPayGrid.Start();
        }

        #endregion

        #region New, Edit, Cancel, Save
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Setting Id to 0 marks the editor as creating a new record for Save_Click.
                    Id = 0;
                    TCaption.Text = "New POS Payment Method";
                    ResetControls();
                    MoveToMode();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            else
            {
                // When the window is invalid, New only refocuses the grid.
                PushFocus();
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && POSPayGrid.HasRows())
            {
                try
                {
                    // Id is cleared first, so a failed read leaves no stale ID behind.
                    Id = 0;
                    FieldValue Fid = POSPayGrid.GetCurrentFieldValue("ID");
                    if (Fid.Present)
                    {
                        Id = (int)Fid.Value;
                        TCaption.Text = "Edit POS Payment Method";
                        ResetControls();
                        // GetData opens the editor through MoveToMode only when the row is found.
                        GetData();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            else
            {
                PushFocus();
            }
        }
        /// <summary>
        /// Clears the editor: the name and type are emptied, Cash becomes the default method and
        /// the account picker is reset.
        /// </summary>
        private void ResetControls()
        {
            DName.Text = "";
            Method.Text = "Cash";
            Type.Text = "";
            PAccount.ResetData();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }
        /// <summary>
        /// Leaves edit mode. It clears Id and the editor fields, re-enables the main grid, and
        /// hides and disables the editor panel.
        /// </summary>
        private void ReturnToMain()
        {
            Id = 0;
            ResetControls();
            MainGrid.IsEnabled = true;
            NEBorder.IsEnabled = false;
            NEBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Enters edit mode by disabling the main grid so that input goes only to the editor, then
        /// puts focus in the name box.
        /// </summary>
        private void MoveToMode()
        {
            MainGrid.IsEnabled = false;
            NEBorder.IsEnabled = true;
            NEBorder.Visibility = Visibility.Visible;
            DName.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Success = false;
            int NId = 0;
            SqlConnection DBC = null;
            try
            {
                // The empty check runs on the validated, trimmed name, and that same value is what
                // gets saved.
                string SName = DName.Text.GetValidatedSQLText().Trim();
                if (string.IsNullOrEmpty(SName))
                {
                    throw new DorlenoException("Name is empty !");
                }
                if (string.IsNullOrEmpty(Method.Text.Trim()))
                {
                    throw new DorlenoException("Method is empty !");
                }
                // A PAccount.ID of 0 means no account is chosen.
                if (PAccount.ID == 0)
                {
                    throw new DorlenoException("Account is not selected !");
                }

                DBC = ConnectionString.GetConnection();
                SqlCommand DBCOM = new SqlCommand("EXEC ONEX.NEWEDITPOSPAYMENT @OPERATOR, @SESSION, @ID, @NAME, @MODE, @TYPE, @ACCOUNT, @NID OUTPUT; ", DBC);
                DBCOM.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                DBCOM.Parameters.AddWithValue("@SESSION", Settings.Session);
                DBCOM.Parameters.AddWithValue("@ID", Id);
                DBCOM.Parameters.AddWithValue("@NAME", SName);
                DBCOM.Parameters.AddWithValue("@MODE", Method.Text.Trim());
                DBCOM.Parameters.AddWithValue("@TYPE", Type.Text.Trim());
                DBCOM.Parameters.AddWithValue("@ACCOUNT", PAccount.ID);
                // @NID is an output parameter. After execution it holds the record ID from the
                // procedure, read as an int, and it becomes the key passed to RepositionNew for a
                // new record.
                DBCOM.Parameters.Add("@NID", SqlDbType.Int);
                DBCOM.Parameters["@NID"].Direction = ParameterDirection.Output;

                DBCOM.ExecuteNonQuery();
                NId = (int)DBCOM.Parameters["@NID"].Value;

                Success = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(DBC);
            }
            if (Success)
            {
                // IsNew must be captured before ReturnToMain, because ReturnToMain resets Id to 0
                // and every save would then look new.
                bool IsNew = Id == 0;

                ReturnToMain();
                if (IsNew)
                {
                    POSPayGrid.RepositionNew((NId).ToString());
                }
                else
                {
                    POSPayGrid.RepositionRefresh();
                }
                PushFocus();
            }
            else
            {
                // On failure the editor stays open, with focus back on the name field.
                DName.Focus();
            }
        }

        /// <summary>
        /// Loads one payment method by Id into the editor and opens the editor. Zero rows, or more
        /// than one, raise an error that is shown to the user; on any failure the editor stays
        /// closed and focus returns to the grid.
        /// </summary>
        public void GetData() // GET DATA FOR EDIT
        {
            bool Success = false;
            SqlConnection DBC = null;
            try
            {
                DBC = ConnectionString.GetConnection();
                SqlCommand DBCmd = new SqlCommand("SELECT * FROM ONEX.POSPAYMENTS WHERE ID = @ID;", DBC);
                DBCmd.Parameters.AddWithValue("@ID", Id);
                DataSet DS = new DataSet();
                SqlDataAdapter DBDA = new SqlDataAdapter(DBCmd);
                DBDA.Fill(DS, "T");
                DataTable DT;
                DT = DS.Tables["T"];
                if (DT.Rows.Count == 1)
                {
                    // The direct casts expect NAME, MODE and TYPE as strings and ACCOUNT as an
                    // int.
                    DName.Text = ((string)DT.Rows[0]["NAME"]);
                    Method.Text = ((string)DT.Rows[0]["MODE"]);
                    Type.Text = ((string)DT.Rows[0]["TYPE"]);
                    // The ID is assigned before ReadData so the picker loads that account's
                    // details.
                    PAccount.ID = ((int)DT.Rows[0]["ACCOUNT"]);
                    PAccount.ReadData();
                    MoveToMode();
                    Success = true;
                }
                else
                    throw new DorlenoException("Selected POS Payment Method\nis not available now !");
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(DBC);
            }
            if (!Success)
                PushFocus();
        }
        #endregion

        /// <summary>
        /// Saves the Account picker's ID as the redeem account. Settings.Redeem is updated only
        /// after the procedure returns without error, so the setting matches what was stored.
        /// </summary>
        private void Save_Redeem(object sender, RoutedEventArgs e)
        {
            bool Success = false;
            SqlConnection DBC = null;
            try
            {
                DBC = ConnectionString.GetConnection();
                SqlCommand DBCOM = new SqlCommand("EXEC ONEX.SAVEREDEEM @OPERATOR, @SESSION, @REDEEM; ", DBC);
                DBCOM.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                DBCOM.Parameters.AddWithValue("@SESSION", Settings.Session);
                DBCOM.Parameters.AddWithValue("@REDEEM", Account.ID);
                DBCOM.ExecuteNonQuery();
                Settings.Redeem = Account.ID;
                Success = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(DBC);
            }
            if (Success)
            {
                AlertBox.MessageBoxEx("Saved\nExpense Account ( Redeem Points ).", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }


    }
}
