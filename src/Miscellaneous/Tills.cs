/*
 * A maintenance window for the tills at one location. It shows a grid of tills with computed
 * balance, current user, login time, customer count and sales, plus two overlay panels that take
 * turns with the grid. NEBorder creates or edits a till through ONEX.NEWEDITTILL, and BBorder
 * resets, deposits to or withdraws from the till's cash through ONEX.TILLCASH or
 * ONEX.TILLDELTACASH. The fields Id, Location and Mode carry state between handlers: New, Edit, R,
 * D or W set them, Save_Click or Amount_Click use them, and ReturnToMain clears Id and hides both
 * panels. Choosing another location through the picker re-filters the grid.
 */
using System;

using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class Tills : Window
    {
        /// <summary>
        /// Database ID of the till being edited or adjusted. A value of 0 tells Save_Click to
        /// insert a new till, and ReturnToMain resets it to 0.
        /// </summary>
        private int Id;
        /// <summary>
        /// Location whose tills are listed and which is sent to every stored procedure. It starts
        /// from Settings.Location and changes only through SetLocation.
        /// </summary>
        public int Location;
        private bool Started;

        /// <summary>
        /// Cash action picked by R_Click, D_Click or W_Click: "R" resets the balance, "D" deposits
        /// and "W" withdraws. Amount_Click treats any value other than "R" or "D" as a withdrawal.
        /// </summary>
        private string Mode = "R";

        public Tills()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddContextMenu();

                Location = Settings.Location;
                LocationName.Text = Settings.Global.LocationName;

                StartGrid();
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Both panels start hidden, so only the grid takes input until New, Edit or a cash
            // button opens one of them.
            Started = true;

            NEBorder.Visibility = Visibility.Hidden;
            BBorder.Visibility = Visibility.Hidden;

            PushFocus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location picker modally with the current location preselected. ShowDialog
        /// blocks until the picker closes, and the new location is applied only when the picker
        /// cleared Cancelled.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();
            Locations.LocationSelection LS = new Locations.LocationSelection();

            R.ID = Location;

            LS.RetParams = R;
            LS.Owner = this;

            LS.ShowDialog();

            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        /// <summary>
        /// Updates the location and its label, then re-filters the grid so it shows only that
        /// location's tills.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            SetFilter();
        }

        /// <summary>
        /// Builds a right-click menu on ChangeLocation with one item. Menu_Click recognises that
        /// item by its Tag "Select", and the item's font comes from CommonProperties.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FFC = new FontFamilyConverter();

            ContextMenu CM = new ContextMenu();

            MenuItem MI;

            MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += Menu_Click;
            CM.Items.Add(MI);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if (((MenuItem)sender).Tag as string == "Select")
            {
                GetLocation();
            }
        }

        /// <summary>
        /// Disables the whole window while database work runs. Each database handler calls StopWait
        /// in its finally block, so the window is always re-enabled.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();
        }

        private void StopWait()
        {
            IsEnabled = true;
            Wait.StopWait();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            TillGrid.Focus();
        }

        public void StartGrid()
        {
            // Columns with a Function are filled by database expressions evaluated for each row
            // from the till's ID, or from OPERATOR for the user name. NAME is a hidden sort
            // column, and ID is the hidden primary key used to reposition the grid after a save.
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "Till";
            Col.Footer = "";
            Col.FieldName = "NUMBER";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, TillGrid);
            Col.Header = "A";
            Col.ToolTip = "In Use";
            Col.Footer = "";
            Col.FieldName = "ACTIVE";
            // The box is ticked only for exactly "Y". Any other value, including "y" or null,
            // shows as unticked.
            Col.GetBool = delegate (string S) { return S == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            TillGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Balance";
            Col.ToolTip = "Cash Balance at Till";
            Col.Footer = "";
            Col.FieldName = "BALANCE";
            Col.Function = "ONEX.TILLBALANCE(ID) AS BALANCE";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Current User";
            Col.Footer = "";
            Col.FieldName = "TILLUSER";
            Col.Function = "ONEX.GETUSERNAME(OPERATOR) AS TILLUSER";
            Col.FillGrid = true;
            TillGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Logged In";
            Col.Footer = "";
            Col.FieldName = "TIMESTAMP";
            Col.Function = "ONEX.GETTILLLOGIN(ID) AS TIMESTAMP";
            Col.FormatString = Settings.Global.DateTimeFormatString;
            TillGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "Customers";
            Col.ToolTip = "Number of customers\nduring the current session";
            Col.Footer = "";
            Col.FieldName = "INVOICES";
            Col.Function = "ONEX.TILLCOUNT(ID) AS INVOICES";
            Col.CoerceInteger = Utility.CoerceInteger;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Sales";
            Col.ToolTip = "Total sales\nduring the current session";
            Col.Footer = "";
            Col.FieldName = "COLLECTION";
            Col.Function = "ONEX.TILLCOLLECTION(ID) AS COLLECTION";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.Hidden = true;
            TillGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(Col);

            TillGrid.BrowseData = new SQLBrowse(TillGrid, ConnectionString.Database, "ONEX.TILL", null, null);

            TillGrid.Start();

            // The filter is applied after Start because SetFilter resets and reloads the grid.
            SetFilter();
        }

        public void SetFilter()
        {
            string F;

            // Unlike the selection window, there is no ACTIVE condition, so tills that are not in
            // use are listed as well. For example, location 3 gives "LOCATION = 3".
            F = "LOCATION = " + Location.ToString();

            TillGrid.AddWhere("FILTER", F);
            TillGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Setting Id to 0 marks the next save as an insert. The caption names the location, the
        /// inputs are reset to defaults and the edit panel opens.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    Id = 0;
                    TCaption.Text = "New Till ( " + LocationName.Text + " )";
                    ResetControls();
                    MoveToTill();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Takes the current row's ID and loads the record through GetData, which opens the panel
        /// only if the row is still found. If the window is invalid or the grid is empty, only the
        /// grid is refocused.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && TillGrid.HasRows())
            {
                try
                {
                    Id = 0;

                    FieldValue FV = TillGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        Id = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    TCaption.Text = "Edit Till ( " + LocationName.Text + " )";
                    ResetControls();
                    GetData();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Defaults are till number 0, in use ticked and amount 0. This runs both when a panel
        /// opens and in ReturnToMain.
        /// </summary>
        private void ResetControls()
        {
            TillNo.OriginalAmount = 0.00M;
            InUse.IsChecked = true;

            Amount.OriginalAmount = 0.00M;
        }

        /// <summary>
        /// Clears Id, re-enables the grid, and disables and hides both panels, which returns the
        /// window to browsing.
        /// </summary>
        private void ReturnToMain()
        {
            Id = 0;

            ResetControls();

            MainGrid.IsEnabled = true;
            NEBorder.IsEnabled = false;
            BBorder.IsEnabled = false;
            NEBorder.Visibility = Visibility.Hidden;
            BBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the till panel and disables both the grid and the cash panel, so only one area
        /// takes input at a time.
        /// </summary>
        private void MoveToTill()
        {
            MainGrid.IsEnabled = false;
            BBorder.IsEnabled = false;
            NEBorder.IsEnabled = true;
            BBorder.Visibility = Visibility.Hidden;
            NEBorder.Visibility = Visibility.Visible;

            TillNo.Focus();
        }

        /// <summary>
        /// Same switch as MoveToTill but for the cash panel, with focus on the amount field.
        /// </summary>
        private void MoveToAmount()
        {
            MainGrid.IsEnabled = false;
            NEBorder.IsEnabled = false;
            BBorder.IsEnabled = true;
            NEBorder.Visibility = Visibility.Hidden;
            BBorder.Visibility = Visibility.Visible;

            Amount.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool OK = false;
            int NId = 0;

            SqlConnection Conn = null;

            try
            {
                StartWait();

                // The decimal-to-int cast truncates toward zero, so 12.7 becomes 12 and 0.5
                // becomes 0, which the range check then rejects. Values too large for int throw,
                // and that exception is shown by the catch below.
                int X = (int)TillNo.Amount;

                if (X < 1 || X > 999)
                {
                    throw new DorlenoException("Invalid Till number !\nPlease select a number from 1 to 999.");
                }

                Conn = ConnectionString.GetConnection();

                // One procedure handles both insert and update: @ID is 0 for a new till or the
                // edited till's ID. The @NID output is read back into NId and, for a new till,
                // used to move the grid to the new row.
                SqlCommand Com = new SqlCommand("EXEC ONEX.NEWEDITTILL @OPERATOR, @SESSION, @LOCATION, @ID, @NUMBER, @ACTIVE, @NID OUTPUT; ", Conn);

                Com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Com.Parameters.AddWithValue("@SESSION", Settings.Session);
                Com.Parameters.AddWithValue("@LOCATION", Location);
                Com.Parameters.AddWithValue("@ID", Id);
                Com.Parameters.AddWithValue("@NUMBER", X);
                // Stored as "Y" or "N" to match the ACTIVE test the grid's checkbox column uses.
                Com.Parameters.AddWithValue("@ACTIVE", InUse.IsChecked.Value ? "Y" : "N");

                Com.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                Com.Parameters["@NID"].Direction = System.Data.ParameterDirection.Output;

                Com.ExecuteNonQuery();

                // Casting to int requires the procedure to set @NID. A database null would throw
                // here, the error would be shown and the panel would stay open.
                NId = (int)Com.Parameters["@NID"].Value;

                OK = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // Conn may still be null here if the failure came before GetConnection.
                ConnectionString.CloseConnection(Conn);

                StopWait();
            }

            if (OK)
            {
                // Whether this was a new till must be captured before ReturnToMain, because
                // ReturnToMain sets Id back to 0.
                bool New = Id == 0;
                ReturnToMain();
                if (New)
                {
                    // A new till is located by its returned ID, while an edited till is refreshed
                    // in place.
                    TillGrid.RepositionNew(NId.ToString());
                }
                else
                {
                    TillGrid.RepositionRefresh();
                }
                PushFocus();
            }
            else
            {
                // On failure the panel stays open and focus returns to the till number for
                // correction.
                TillNo.Focus();
            }
        }

        /// <summary>
        /// Loads the till row by Id with a parameterised query into a DataTable. Exactly one row
        /// fills the inputs and opens the edit panel. Any other count raises the "not available"
        /// error, invalidates the window and leaves the grid focused.
        /// </summary>
        public void GetData()
        {
            bool OK = false;

            SqlConnection Conn = null;

            try
            {
                StartWait();

                Conn = ConnectionString.GetConnection();

                SqlCommand Com = new SqlCommand("SELECT * FROM ONEX.TILL WHERE ID = @ID;", Conn);
                Com.Parameters.AddWithValue("@ID", Id);

                System.Data.DataSet DS = new System.Data.DataSet();
                SqlDataAdapter SDA = new SqlDataAdapter(Com);

                SDA.Fill(DS, "T");

                System.Data.DataTable DT = DS.Tables["T"];

                if (DT.Rows.Count == 1)
                {
                    // NUMBER is read as an int and widened to the decimal amount control. ACTIVE
                    // is compared with "Y" as in the grid.
                    TillNo.OriginalAmount = (int)DT.Rows[0]["NUMBER"];
                    InUse.IsChecked = ((string)DT.Rows[0]["ACTIVE"]) == "Y";
                    MoveToTill();
                    OK = true;
                }
                else
                {
                    throw new DorlenoException("Selected Till\nis not available now !");
                }
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);

                StopWait();
            }

            if (!OK)
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Sets Id from the current row and writes the till number and location into the cash panel
        /// caption. Id stays 0 when the window is invalid, the grid is empty or a field is missing,
        /// and the callers only open the panel when Id is greater than 0.
        /// </summary>
        private void GetId()
        {
            Id = 0;

            if (WinExtension.IsValid(this) && TillGrid.HasRows())
            {
                try
                {
                    FieldValue FV1 = TillGrid.GetCurrentFieldValue("ID");
                    FieldValue FV2 = TillGrid.GetCurrentFieldValue("NUMBER");

                    if (FV1.Present && FV2.Present)
                    {
                        Id = (int)FV1.Value;
                        int Num = (int)FV2.Value;

                        BCaption.Text = "Number : " + Num.ToString() + "\nLocation : " + LocationName.Text;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// The R, D and W handlers differ only in the Mode they set and in which confirm button is
        /// visible, so the panel shows the single button for the chosen action.
        /// </summary>
        private void R_Click(object sender, RoutedEventArgs e)
        {
            GetId();
            if (Id > 0)
            {
                Mode = "R";
                RButton.Visibility = Visibility.Visible;
                DButton.Visibility = Visibility.Collapsed;
                WButton.Visibility = Visibility.Collapsed;

                MoveToAmount();
            }
            else
            {
                PushFocus();
            }
        }

        private void D_Click(object sender, RoutedEventArgs e)
        {
            GetId();
            if (Id > 0)
            {
                Mode = "D";
                RButton.Visibility = Visibility.Collapsed;
                DButton.Visibility = Visibility.Visible;
                WButton.Visibility = Visibility.Collapsed;

                MoveToAmount();
            }
            else
            {
                PushFocus();
            }
        }

        private void W_Click(object sender, RoutedEventArgs e)
        {
            GetId();
            if (Id > 0)
            {
                Mode = "W";
                RButton.Visibility = Visibility.Collapsed;
                DButton.Visibility = Visibility.Collapsed;
                WButton.Visibility = Visibility.Visible;

                MoveToAmount();
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Checks the amount, builds a confirmation message for the chosen Mode, and only after a
        /// Yes sends either the absolute balance or a signed change to the database.
        /// </summary>
        private void Amount_Click(object sender, RoutedEventArgs e)
        {
            bool OK = false;

            SqlConnection Conn = null;

            try
            {
                StartWait();

                decimal Amt = Amount.Amount;

                // Zero is accepted only for a reset, so a balance can be set to 0, while a deposit
                // or withdrawal needs a non-zero amount. Negative amounts are not checked here.
                if (Mode != "R" && Amt == 0.00M)
                {
                    throw new DorlenoException("Invalid amount !");
                }

                // The connection is opened before the confirmation and stays open while the
                // message box waits. The finally block closes it whatever the answer.
                Conn = ConnectionString.GetConnection();

                // A reset sends the new balance as @CASH. A deposit or withdrawal instead uses
                // TILLDELTACASH with a signed @DELTA.
                string Com1 = "EXEC ONEX.TILLCASH @OPERATOR, @SESSION, @LOCATION, @TILL, @CASH; ";
                
                if (Mode != "R")
                {
                    Com1 = "EXEC ONEX.TILLDELTACASH @OPERATOR, @SESSION, @LOCATION, @TILL, @DELTA; ";
                }

                // For Mode "D" and an amount of 50, the message reads "Deposit amount", then 50 in
                // the number format, then " to the Till.", then the question.
                string Msg = Mode == "R" ? "Reset Till Balance to" : Mode == "D" ? "Deposit amount" : "Withdraw amount";

                Msg += "\n" + Amt.ToString(Settings.Global.NumberFormat);

                switch (Mode)
                {
                    case "R":
                        Msg += ".";
                        break;
                    case "D":
                        Msg += " to the Till.";
                        break;
                    default:
                        Msg += " from the Till.";
                        break;
                }

                Msg += "\n\nAre you sure you want to continue ?";

                // Answering No leaves OK false, so nothing is sent, the panel stays open and focus
                // returns to Amount.
                if (AlertBox.MessageBoxEx(Msg, Mode == "R" ? "Reset" : Mode == "D" ? "Deposit" : "Withdraw", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    SqlCommand Com = new SqlCommand(Com1, Conn);

                    Com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Com.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Com.Parameters.AddWithValue("@LOCATION", Location);
                    Com.Parameters.AddWithValue("@TILL", Id);
                    if (Mode == "R")
                    {
                        Com.Parameters.AddWithValue("@CASH", Amt);
                    }
                    else
                    {
                        // A withdrawal negates the amount and a deposit keeps its sign, so
                        // withdrawing 20 sends -20 and depositing 20 sends 20.
                        Com.Parameters.AddWithValue("@DELTA", Mode != "W" ? Amt : -1 * Amt);
                    }

                    Com.ExecuteNonQuery();

                    OK = true;
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);

                StopWait();
            }

            // On success the window goes back to the grid and refreshes the current row so the
            // computed balance shows the change.
            if (OK)
            {
                ReturnToMain();
                TillGrid.RepositionRefresh();
                PushFocus();
            }
            else
            {
                Amount.Focus();
            }

        }
    }
}
