/*
 * Manages the cash tills of one location: a grid lists each till with values computed per till in
 * the database, and two overlay panels, one for adding or editing a till and one for entering a
 * cash amount, take over the window while the main grid is disabled. The Id and Mode fields carry
 * the chosen till and the kind of cash action from the button that opens a panel to the handler
 * that later runs the stored procedure. Location starts from the global settings and drives both
 * the grid filter and every procedure call.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Data.SqlTypes;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Timers;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for Tills.xaml
    /// </summary>
    public partial class Tills : Window
    {
        /// <summary>
        /// Id of the till being worked on; 0 means none is selected, and Save_Click treats 0 as a
        /// request to create a new till.
        /// </summary>
        int Id = 0;
        /// <summary>
        /// Kind of cash action for the amount panel: "R" sets the balance, "D" adds to it, and any
        /// other value, set as "W", subtracts from it.
        /// </summary>
        string Mode = "R";
        public int Location = 0;
        bool Started = false;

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
                // default location
                Location = Settings.Location;
                LocationName.Text = Settings.Global.LocationName;
                // StartGrid ends with SetFilter, which reads Location, so Location must be set
                // before this call.
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            Started = true;

            // Both overlay panels are hidden here even when loading failed, so the window always
            // opens on the till list.
            NEBorder.Visibility = Visibility.Hidden;
            BBorder.Visibility = Visibility.Hidden;
            PushFocus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The same ReturnValue object is handed to the location dialog and read after ShowDialog
        /// returns; its ID is preset to the current location, and its ID and Name are applied only
        /// when the dialog leaves Cancelled false.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetParams = new ReturnValue();
            Dorleno.Locations.LocationSelection LSel = new Dorleno.Locations.LocationSelection();
            RetParams.ID = this.Location;
            LSel.RetParams = RetParams;
            LSel.Owner = this;
            LSel.ShowDialog();
            if (!RetParams.Cancelled)
            {
                SetLocation(RetParams);
            }
        }

        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            SetFilter();
        }

        /// <summary>
        /// Builds a one-item right-click menu for the location icon; the item's Tag "Select" is
        /// what Menu_Click checks to open the location dialog.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FFC = new FontFamilyConverter();
            ContextMenu RClickMenu = new ContextMenu();

            MenuItem Item1 = new MenuItem();
            Item1.Header = "Select a Location";
            Item1.FontFamily = (FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            Item1.Tag = "Select";
            Item1.Click += new RoutedEventHandler(Menu_Click);
            RClickMenu.Items.Add(Item1);

            // Assign to SettingsIconBox
            this.ChangeLocation.ContextMenu = RClickMenu;
            this.ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";

        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
        }

        /// <summary>
        /// Disables the whole window and shows the wait icon while a database call runs; every
        /// caller pairs it with StopWait in a finally block, so the window is re-enabled even when
        /// the call throws.
        /// </summary>
        private void StartWait()
        {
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
            TillGrid.Focus();
        }

        /// <summary>
        /// Defines the till grid: NUMBER, ACTIVE and the hidden NAME and ID come straight from
        /// ONEX.TILL, while balance, current user, customer count and sales are computed per row by
        /// the database functions given in Function, each taking the till ID or operator. The
        /// hidden ID column is the primary key that Edit, Reset, Deposit and Withdraw read from the
        /// current row and that RepositionNew uses to find a saved till.
        /// </summary>
        public void StartGrid()
        {

            DGridColumn DGC = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "Till";
            DGC.Footer = "";
            DGC.FieldName = "NUMBER";
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.CheckBox, TillGrid);
            DGC.Header = "A";
            DGC.ToolTip = "In Use";
            DGC.Footer = "";
            DGC.FieldName = "ACTIVE";
            // ACTIVE is stored as "Y" or "N"; only "Y" ticks the box, so any other value shows as
            // not in use.
            DGC.GetBool = delegate(string In) { return  In == "Y" ? true : false; };
            DGC.HorizontalContentAlignment = HorizontalAlignment.Center;
            TillGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Balance";
            DGC.ToolTip = "Cash Balance at Till";
            DGC.Footer = "";
            DGC.FieldName = "BALANCE";
            DGC.Function = "ONEX.TILLBALANCE(ID) AS BALANCE";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = delegate(ref decimal In, ref bool IsNull)
            {
                Utility.CoerceDecimal(ref In, ref IsNull);
            };
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Current User";
            DGC.Footer = "";
            DGC.FieldName = "TILLUSER";
            DGC.Function = "ONEX.GETUSERNAME(OPERATOR) AS TILLUSER";
            DGC.FillGrid = true;
            TillGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            DGC.DataType = DGridDataType.DateTime;
            DGC.Header = "Logged In";
            DGC.Footer = "";
            DGC.FieldName = "TIMESTAMP";
            // Column comes from a function
            DGC.Function = "ONEX.GETTILLLOGIN(ID) AS TIMESTAMP";
            DGC.FormatString = Settings.Global.DateTimeFormatString;
            TillGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "Customers";
            DGC.ToolTip = "Number of customers\nduring the current session";
            DGC.Footer = "";
            DGC.FieldName = "INVOICES";
            DGC.Function = "ONEX.TILLCOUNT(ID) AS INVOICES";
            DGC.CoerceInteger = delegate(ref int In, ref bool IsNull)
            {
                Utility.CoerceInteger(ref In, ref IsNull);
            };
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Sales";
            DGC.ToolTip = "Total sales\nduring the current session";
            DGC.Footer = "";
            DGC.FieldName = "COLLECTION";
            DGC.Function = "ONEX.TILLCOLLECTION(ID) AS COLLECTION";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = delegate(ref decimal In, ref bool IsNull)
            {
                Utility.CoerceDecimal(ref In, ref IsNull);
            };
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Name";
            DGC.Footer = "";
            DGC.FieldName = "NAME";
            // The hidden NAME column sets the sort order of the list.
            DGC.IsSortColumn = true;
            DGC.Hidden = true;
            TillGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TillGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "ID";
            DGC.Footer = "";
            DGC.FieldName = "ID";
            DGC.IsPrimaryKey = true;
            DGC.Hidden = true;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillGrid.Columns.Add(DGC);

            // Browsing over ONEX.TILL is set up after all columns have been added; SetFilter then
            // restricts the rows to the current location.
            TillGrid.BrowseData = new SQLBrowse(TillGrid, ConnectionString.Database, "ONEX.TILL", null, null);
            TillGrid.Start();
            SetFilter();
        }

        public void SetFilter()
        {
            // Location is an int, so the clause is built from a number, e.g. location 3 gives
            // "LOCATION = 3"; the same key "FILTER" is used on every call and the grid is reset to
            // reload with it.
            string Where = "LOCATION = " + Location.ToString();
            TillGrid.AddWhere("FILTER", Where);
            TillGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Id is set to 0 so that Save_Click creates a till instead of updating one; the panel
        /// starts from the ResetControls defaults, a till number of 0 that Save rejects until it is
        /// changed, and In Use ticked.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    Id = 0;
                    TCaption.Text = "New Till ( " + LocationName.Text + " )";
                    ResetControls();
                    MoveToTill();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Takes the ID of the highlighted row and loads that till through GetData, which opens the
        /// edit panel only after the row has been read back; if the row has no ID value the error
        /// is shown and Id stays 0.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && TillGrid.HasRows())
            {
                try
                {
                    Id = 0;
                    FieldValue F = TillGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        Id = (int)F.Value;
                        TCaption.Text = "Edit Till ( " + LocationName.Text + " )";
                        ResetControls();
                        GetData();
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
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
        /// Default panel values: till number 0, In Use ticked and amount 0.
        /// </summary>
        void ResetControls()
        {
            TillNo.OriginalAmount = 0;
            InUse.IsChecked = true;
            Amount.OriginalAmount = 0;
        }

        /// <summary>
        /// Closes whichever overlay is open and re-enables the main grid; it also clears Id, so a
        /// caller that still needs to know whether the till was new must read Id first.
        /// </summary>
        void ReturnToMain()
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
        /// Only one overlay is enabled and visible at a time, since both are centred on top of the
        /// main grid, and the main grid is disabled so it can't take input behind the panel.
        /// </summary>
        void MoveToTill()
        {
            MainGrid.IsEnabled = false;
            BBorder.IsEnabled = false;
            NEBorder.IsEnabled = true;
            BBorder.Visibility = Visibility.Hidden;
            NEBorder.Visibility = Visibility.Visible;
            TillNo.Focus();
        }

        void MoveToAmount()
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
            bool Ok = false;
            int Id2 = 0;
            SqlConnection Conn = null;
            try
            {
                StartWait();
                // Numbers outside 1 to 999 are rejected before any connection is opened, e.g. 0 or
                // 1000 shows the message and leaves the panel open with focus on the till number.
                int TNo = (int)TillNo.Amount;
                if (TNo < 1 || TNo > 999)
                {
                    throw new DorlenoException("Invalid Till number !\nPlease select a number from 1 to 999.");
                }
                Conn = ConnectionString.GetConnection();
                // One procedure handles both cases: @ID is 0 for a new till or the edited till's
                // ID, and @NID returns the ID of the saved row, which is needed to move the grid
                // to a newly created till.
                string Sql = "EXEC ONEX.NEWEDITTILL @OPERATOR, @SESSION, @LOCATION, @ID, @NUMBER, @ACTIVE, @NID OUTPUT; ";
                SqlCommand Cmd = new SqlCommand(Sql, Conn);
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@LOCATION", this.Location);
                Cmd.Parameters.AddWithValue("@ID",  this.Id);
                Cmd.Parameters.AddWithValue("@NUMBER", TNo);
                // In Use is stored as "Y" or "N", matching the ACTIVE column read by the grid and
                // by GetData.
                Cmd.Parameters.AddWithValue("@ACTIVE", InUse.IsChecked.Value ? "Y" : "N");
                Cmd.Parameters.Add("@NID", SqlDbType.Int);
                Cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                Cmd.ExecuteNonQuery();
                Id2 = (int)Cmd.Parameters["@NID"].Value;
                Ok = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
                StopWait();
            }
            if (Ok)
            {
                // Whether the till was new must be read before ReturnToMain, which resets Id to 0;
                // afterwards a new till is located by its returned ID, while an edited one is
                // refreshed in place.
                bool New = this.Id == 0;
                ReturnToMain();
                if (New)
                {
                    TillGrid.RepositionNew(Id2.ToString());
                }
                else
                {
                    TillGrid.RepositionRefresh();
                }
                PushFocus();
            }
            else
            {
                TillNo.Focus();
            }
        }

        /// <summary>
        /// Reads the till with the current Id and fills the edit panel from it; exactly one row is
        /// required, otherwise the till is reported as unavailable. The panel opens only on
        /// success, and on failure focus returns to the grid.
        /// </summary>
        public void GetData()
        {
            bool Ok = false;
            SqlConnection Conn = null;
            try
            {
                StartWait();
                Conn = ConnectionString.GetConnection();
                string Sql = "SELECT * FROM ONEX.TILL WHERE ID = @ID;";
                SqlCommand Cmd = new SqlCommand(Sql, Conn);
                Cmd.Parameters.AddWithValue("@ID", this.Id);
                DataSet DSet = new DataSet();
                SqlDataAdapter DAdapt = new SqlDataAdapter(Cmd);
                DAdapt.Fill(DSet, "T");
                DataTable DTable = DSet.Tables["T"];
                if (DTable.Rows.Count == 1)
                {
                    TillNo.OriginalAmount = (int)DTable.Rows[0]["NUMBER"];
                    InUse.IsChecked = ((string)DTable.Rows[0]["ACTIVE"]) == "Y";
                    MoveToTill();
                    Ok = true;
                }
                else
                {
                    throw new DorlenoException ("Selected Till\nis not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
                StopWait();
            }
            if (!Ok)
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Sets Id from the highlighted row and writes the till number and location name into the
        /// amount panel caption. Id is cleared first, so when there is no row, the window isn't
        /// valid or a value is missing, Id stays 0 and the Reset, Deposit and Withdraw handlers
        /// don't open the panel.
        /// </summary>
        void GetId()
        {
            Id = 0;
            if (this.IsValid() && TillGrid.HasRows())
            {
                try
                {
                    FieldValue F = TillGrid.GetCurrentFieldValue("ID");
                    FieldValue F2 = TillGrid.GetCurrentFieldValue("NUMBER");
                    if (F.Present && F2.Present)
                    {
                        // for row id
                        Id = (int)F.Value;
                        int TNum = (int)F2.Value;
                        BCaption.Text = "Number : " + TNum.ToString() +
                            "\nLocation : " + LocationName.Text;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch(Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Reset, Deposit and Withdraw differ only in Mode and in which of the three confirm
        /// buttons is shown; all three buttons share Amount_Click, which reads Mode to pick the
        /// action.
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

        private void Amount_Click(object sender, RoutedEventArgs e)
        {
            bool Ok = false;
            SqlConnection Conn = null;
            try
            {
                StartWait();

                // The amount is sent in full, including cents, e.g. 12.75 stays 12.75.
                decimal amt = Amount.Amount;
                // A reset may set the balance to 0, but a deposit or withdrawal of 0 is refused.
                if (Mode != "R" && amt == 0)
                {
                    throw new DorlenoException("Invalid amount !");
                }
                // Reset calls ONEX.TILLCASH with the new balance; deposit and withdrawal call
                // ONEX.TILLDELTACASH with a signed change instead.
                Conn = ConnectionString.GetConnection();
                string Sql = "EXEC ONEX.TILLCASH @OPERATOR, @SESSION, @LOCATION, @TILL, @CASH; ";
                if (Mode != "R")
                {
                    Sql = "EXEC ONEX.TILLDELTACASH @OPERATOR, @SESSION, @LOCATION, @TILL, @DELTA; ";
                }

                // Builds the confirmation text, e.g. a deposit of 50 reads "Deposit amount", then
                // the amount in the configured number format and " to the Till.", followed by the
                // question.
                string Msg = (Mode == "R" ? "Reset Till Balance to" : (Mode == "D" ? "Deposit amount" : "Withdraw amount"));
                Msg = Msg + "\n" + amt.ToString(Settings.Global.NumberFormat);
                switch (Mode)
                {
                    case "R":
                        Msg = Msg + ".";
                        break;
                    case "D":
                        Msg = Msg + " to the Till.";
                        break;
                    default:
                        Msg = Msg + " from the Till.";
                        break;
                }
                Msg += "\n\nAre you sure you want to continue ?";

                // The connection is already open when the question is asked; answering No leaves
                // Ok false, so the panel stays open with focus on the amount, and the finally
                // block still closes the connection.
                if (AlertBox.MessageBoxEx(Msg, (Mode == "R" ? "Reset" : (Mode == "D" ? "Deposit" : "Withdraw")),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                {
                    SqlCommand Cmd = new SqlCommand(Sql, Conn);
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@LOCATION", this.Location);
                    Cmd.Parameters.AddWithValue("@TILL", this.Id);
                    if (Mode == "R")
                    {
                        Cmd.Parameters.AddWithValue("@CASH", amt);
                    }
                    else
                    {
                        // A withdrawal is sent as a negative change, e.g. withdrawing 50 passes
                        // -50, while a deposit of 50 passes 50.
                        Cmd.Parameters.AddWithValue("@DELTA", Mode == "W" ? (decimal)(-1) * amt : amt);
                    }
                    Cmd.ExecuteNonQuery();
                    Ok = true;
                    
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
                StopWait();
            }
            // On success the panel is closed and the current row refreshed so the new balance
            // shows.
            if (Ok)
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
