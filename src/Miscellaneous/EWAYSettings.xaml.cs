/*
 * Loads the e-invoice and e-way bill settings into the two credential tabs. It saves them back
 * with one stored-procedure call that takes a table-valued parameter built row by row. Three more
 * tabs each hold a DGrid over a lookup table. Each grid is started the first time its tab gets
 * focus, then browses through one connection opened at load and closed at unload. The New, Edit
 * and Delete buttons of all three grids share the NewItem, EditItem and DeleteItem helpers, which
 * take the grid and its NameTable. The in-memory Settings values change only after the save call
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Data.SqlClient;
using Microsoft.Win32;

namespace Dorleno.Miscellaneous
{
    public partial class EWAYSettings : Window
    {
        /// <summary>
        /// Set at the end of Window_Loaded; the tab focus handlers do nothing until then, so no
        /// grid is started before CommonConnection exists.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// Each of these three flags makes its tab's StartGrid run once. TabItem.GotFocus also
        /// bubbles up when focus moves between controls inside the tab, so without the flag the
        /// columns would be added again on every focus change.
        /// </summary>
        private bool OTStarted = false;
        private bool VTStarted = false;
        private bool CRStarted = false;

        /// <summary>
        /// Holds the settings rows to be sent; Save_Click clears and refills it on every save, so
        /// rows never carry over from one save to the next.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Shared by the SQLBrowse of every started grid and kept open for the window's lifetime;
        /// delete and save open their own connections instead.
        /// </summary>
        private SqlConnection CommonConnection;

        public EWAYSettings()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ETIN.Text = "Subscriber " + Settings.Global.TINName;
                WTIN.Text = "Subscriber " + Settings.Global.TINName;

                T = Settings.SettingTable();

                // Must be set before any StartGrid call, which hands it to SQLBrowse.
                CommonConnection = ConnectionString.GetConnection();

                EInvoice.IsChecked = Settings.EInvoice;
                EUserName.Text = Settings.E_UserName;
                EPassword.Password = Settings.E_Password;
                EClientID.Text = Settings.E_ClientID;
                EClientSecret.Password = Settings.E_ClientSecret;
                ESubscriber.Text = Settings.ESubscriber;
                EAPI.Text = Settings.E_API;

                EWay.IsChecked = Settings.EWay;
                WUserName.Text = Settings.W_UserName;
                WPassword.Password = Settings.W_Password;
                WClientID.Text = Settings.W_ClientID;
                WClientSecret.Password = Settings.W_ClientSecret;
                WSubscriber.Text = Settings.WSubscriber;
                WAPI.Text = Settings.W_API;                
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Must come before the focus call below: focusing the first tab raises OT_GotFocus,
            // which starts the EWAY type grid only once Started is true.
            Started = CommonConnection != null;
            ((TabItem)MainTab.Items[0]).Focus();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Still null when Window_Loaded threw before the connection was obtained.
            if (CommonConnection != null)
            {
                ConnectionString.CloseConnection(CommonConnection);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds a lookup grid with NAME, then SHORTNAME for vehicle types only, then ID as the
        /// primary key. It then points the grid at the ONEX table that NameTableProperties names
        /// for the given NameTable, over CommonConnection. Called once per grid from the tab focus
        /// handlers.
        /// </summary>
        public void StartGrid(DGrid grid, NameTable nameTable)
        {
            DGridColumn dgridField;

            dgridField = new DGridColumn(DGridColumnType.TextBox, grid);
            dgridField.DataType = DGridDataType.String;
            dgridField.Header = "Name";
            dgridField.Footer = "";
            dgridField.FieldName = "NAME";
            dgridField.FillGrid = true;
            dgridField.IsSortColumn = true;
            grid.Columns.Add(dgridField);

            if (nameTable == NameTable.VehicleType)
            {
                dgridField = new DGridColumn(DGridColumnType.TextBox, grid);
                dgridField.DataType = DGridDataType.String;
                dgridField.Header = "S";
                dgridField.ToolTip = "Short Name";
                dgridField.Footer = "";
                dgridField.FieldName = "SHORTNAME";
                grid.Columns.Add(dgridField);
            }

            dgridField = new DGridColumn(DGridColumnType.TextBox, grid);
            dgridField.DataType = DGridDataType.Integer;
            dgridField.Header = "ID";
            dgridField.Footer = "";
            dgridField.FieldName = "ID";
            // EditItem and DeleteItem read this column from the current row, and NewItem
            // repositions the grid using the ID string the dialog returns.
            dgridField.IsPrimaryKey = true;
            dgridField.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            grid.Columns.Add(dgridField);

            grid.BrowseData = new SQLBrowse(grid, ConnectionString.Database, "ONEX." + NameTableProperties.GetTableName(nameTable), CommonConnection);
            // Columns and BrowseData have to be set before Start.
            grid.Start();
        }

        /// <summary>
        /// Opens NewEditName with only the NameTable set; when the dialog reports Done, the ID it
        /// returned moves the grid to the new row. Focus goes back to the grid whether or not
        /// anything was added.
        /// </summary>
        private void NewItem(DGrid grid, NameTable nameTable)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams oParams = new IOParams();
                    oParams.NameTable = nameTable;

                    NewEditName dlgNewEdit = new NewEditName();
                    dlgNewEdit.Params = oParams;
                    dlgNewEdit.Owner = this;
                    dlgNewEdit.ShowDialog();

                    if (oParams.Done)
                    {
                        grid.RepositionNew(oParams.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            grid.Focus();
        }

        /// <summary>
        /// Uses the same dialog as NewItem, but preloaded with the current row's ID; on Done the
        /// grid refreshes in place. Does nothing on an empty grid.
        /// </summary>
        private void EditItem(DGrid grid, NameTable nameTable)
        {
            if (this.IsValid() && grid.HasRows())
            {
                try
                {
                    IOParams oParams = new IOParams();

                    FieldValue fv = grid.GetCurrentFieldValue("ID");

                    if (fv.Present)
                    {
                        // The unboxing cast needs the ID value to be a boxed int; any other type
                        // throws and is reported by the catch below.
                        oParams.ID = (int)fv.Value;
                    }
                    else
                    {
                        // A row with no ID value is reported as a read error and not edited.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    oParams.NameTable = nameTable;

                    NewEditName dlgNewEdit = new NewEditName();
                    dlgNewEdit.Params = oParams;
                    dlgNewEdit.Owner = this;
                    dlgNewEdit.ShowDialog();

                    if (dlgNewEdit.Params.Done)
                    {
                        grid.RepositionRefresh();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            grid.Focus();
        }

        /// <summary>
        /// Reads ID and NAME from the current row and asks for confirmation before calling
        /// Delete_Item. A missing value in either column is reported as a read error.
        /// </summary>
        private void DeleteItem(DGrid grid, NameTable nameTable)
        {
            string EntityName = NameTableProperties.GetTitle(nameTable);

            if (this.IsValid() && grid.HasRows())
            {
                try
                {
                    int ID = 0;
                    string Name = "";

                    FieldValue fv = grid.GetCurrentFieldValue("ID");

                    if (fv.Present)
                    {
                        ID = (int)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    fv = grid.GetCurrentFieldValue("NAME");

                    if (fv.Present)
                    {
                        Name = (string)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The prompt shows the entity title and the item name on separate lines; any
                    // answer but Yes leaves the row untouched.
                    if (AlertBox.MessageBoxEx("Delete\n" + EntityName + "\n" + Name + " ?", "Delete " + EntityName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Delete_Item(grid, EntityName, nameTable, ID);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            grid.Focus();
        }

        /// <summary>
        /// Deletes through ONEX.DELETENAMETABLE on a fresh connection, passing operator, session,
        /// the table abbreviation, the entity title and the ID. The grid drops the row only when
        /// Result is still NoError after the call.
        /// </summary>
        private void Delete_Item(DGrid grid, string EntityName, NameTable nameTable, int ID)
        {
            ErrorReturnResult Result = ErrorReturnResult.NoError;

            SqlConnection Con = null;

            string SQLCommand = "EXEC ONEX.DELETENAMETABLE @OPERATOR, @SESSION, @TABLE, @ENTITY, @ID; ";

            try
            {
                Con = ConnectionString.GetConnection();

                SqlCommand Com = new SqlCommand(SQLCommand, Con);
                // Zero removes the command time limit, so the call waits as long as the procedure
                // runs.
                Com.CommandTimeout = 0;
                Com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Com.Parameters.AddWithValue("@SESSION", Settings.Session);
                Com.Parameters.AddWithValue("@TABLE", NameTableProperties.GetAbbrevation(nameTable));
                Com.Parameters.AddWithValue("@ENTITY", EntityName);
                Com.Parameters.AddWithValue("@ID", ID);
                Com.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Result = ExceptionMessage.ShowError(Ex, EntityName);
            }
            finally
            {
                // Runs on both paths; Con is still null if GetConnection threw.
                ConnectionString.CloseConnection(Con);
            }

            if (Result == ErrorReturnResult.NoError)
            {
                grid.RepositionDelete();
            }
        }

        /// <summary>
        /// Starts the EWAY type grid on its first focus; the VT_ and CR_ handlers below follow the
        /// same pattern for vehicle types and cancellation reasons.
        /// </summary>
        private void OT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Started && !OTStarted)
            {
                StartGrid(OTGrid, NameTable.EWAYType);
                OTStarted = true;
            }
        }

        private void OT_New(object sender, RoutedEventArgs e)
        {
            NewItem(OTGrid, NameTable.EWAYType);
        }

        private void OT_Edit(object sender, RoutedEventArgs e)
        {
            EditItem(OTGrid, NameTable.EWAYType);
        }

        private void OT_Delete(object sender, RoutedEventArgs e)
        {
            DeleteItem(OTGrid, NameTable.EWAYType);
        }

        private void VT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Started && !VTStarted)
            {
                // Vehicle types are the only table that gets the extra SHORTNAME column.
                StartGrid(VTGrid, NameTable.VehicleType);
                VTStarted = true;
            }
        }

        private void VT_New(object sender, RoutedEventArgs e)
        {
            NewItem(VTGrid, NameTable.VehicleType);
        }

        private void VT_Edit(object sender, RoutedEventArgs e)
        {
            EditItem(VTGrid, NameTable.VehicleType);
        }

        private void VT_Delete(object sender, RoutedEventArgs e)
        {
            DeleteItem(VTGrid, NameTable.VehicleType);
        }

        private void CR_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Started && !CRStarted)
            {
                StartGrid(CRGrid, NameTable.EWAYCancelReason);
                CRStarted = true;
            }
        }

        private void CR_New(object sender, RoutedEventArgs e)
        {
            NewItem(CRGrid, NameTable.EWAYCancelReason);
        }

        private void CR_Edit(object sender, RoutedEventArgs e)
        {
            EditItem(CRGrid, NameTable.EWAYCancelReason);
        }

        private void CR_Delete(object sender, RoutedEventArgs e)
        {
            DeleteItem(CRGrid, NameTable.EWAYCancelReason);
        }

        /// <summary>
        /// Rebuilds T with fourteen property rows, seven per service, numbers them, and sends the
        /// table to ONEX.ECOMMSETTING. The same trimmed values are copied into Settings, and the
        /// update time is shown, only when that call succeeds. A failed save therefore leaves the
        /// in-memory settings as they were.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Status = false;

            SqlConnection Con = null;

            try
            {
                // Clearing first keeps rows from an earlier save from being sent again.
                T.Rows.Clear();

                // Check boxes are stored as "Y" or "N" in a "B" row; an indeterminate box counts
                // as unchecked.
                AddRow("EInvoice", "B", EInvoice.IsChecked.GetValueOrDefault() ? "Y" : "N");
                // Text and password values are trimmed here, matching the values copied into
                // Settings below.
                AddRow("E_UserName", "S", EUserName.Text.Trim());
                AddRow("E_Password", "S", EPassword.Password.Trim());
                AddRow("E_ClientID", "S", EClientID.Text.Trim());
                AddRow("E_ClientSecret", "S", EClientSecret.Password.Trim());
                AddRow("ESubscriber", "S", ESubscriber.Text.Trim());
                AddRow("E_API", "S", EAPI.Text.Trim());

                AddRow("EWay", "B", EWay.IsChecked.GetValueOrDefault() ? "Y" : "N");
                AddRow("W_UserName", "S", WUserName.Text.Trim());
                AddRow("W_Password", "S", WPassword.Password.Trim());
                AddRow("W_ClientID", "S", WClientID.Text.Trim());
                AddRow("W_ClientSecret", "S", WClientSecret.Password.Trim());
                AddRow("WSubscriber", "S", WSubscriber.Text.Trim());
                AddRow("W_API", "S", WAPI.Text.Trim());

                // Must follow the last AddRow so that every row gets its COUNTER.
                RowNumber();

                string SQLCommand = "EXEC ONEX.ECOMMSETTING @OPERATOR, @SESSION, @SETTING;";

                Con = ConnectionString.GetConnection();

                SqlCommand Com = new SqlCommand(SQLCommand, Con);
                Com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Com.Parameters.AddWithValue("@SESSION", Settings.Session);

                Com.Parameters.Add("@SETTING", SqlDbType.Structured);
                // A Structured parameter needs the server table type's name; ADO.NET matches T's
                // columns to that type's columns by position.
                Com.Parameters["@SETTING"].TypeName = "ONEX.SETTINGTYPE";
                Com.Parameters["@SETTING"].Value = T;
                Com.ExecuteNonQuery();

                // Reached only if ExecuteNonQuery did not throw.
                Status = true;
            }
            catch (Exception Ex)
            {
                Status = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
            }

            if (Status)
            {
                Settings.EInvoice = EInvoice.IsChecked.Value;
                Settings.E_UserName = EUserName.Text.Trim();
                Settings.E_Password = EPassword.Password.Trim();
                Settings.E_ClientID = EClientID.Text.Trim();
                Settings.E_ClientSecret = EClientSecret.Password.Trim();
                Settings.ESubscriber = ESubscriber.Text.Trim();
                Settings.E_API = EAPI.Text.Trim();

                Settings.EWay = EWay.IsChecked.Value;
                Settings.W_UserName = WUserName.Text.Trim();
                Settings.W_Password = WPassword.Password.Trim();
                Settings.W_ClientID = WClientID.Text.Trim();
                Settings.W_ClientSecret = WClientSecret.Password.Trim();
                Settings.WSubscriber = WSubscriber.Text.Trim();
                Settings.W_API = WAPI.Text.Trim();

                StatusBox.Text = Utility.GetUpdatedTime();                
            }
        }

        /// <summary>
        /// Appends one row to T. PROPERTY and TYPE are always set, and the type code picks the
        /// single value column that gets filled, leaving the others unset. "C", "S" and "B" take
        /// CSBValue, "I" takes IntegerValue, "M" takes DecimalValue and "D" takes DateValue. For
        /// example, AddRow("E_API", "S", "x") fills STRINGVALUE with "x"; an unknown code fills no
        /// value column.
        /// </summary>
        public void AddRow(string Property, string Type, string CSBValue = "", int IntegerValue = 0, decimal DecimalValue = 0, DateTime? DateValue = null)
        {
            DataRow dr;

            dr = T.NewRow();

            dr["PROPERTY"] = Property;
            dr["TYPE"] = Type;

            switch (Type)
            {
                case "C":
                    dr["CHARVALUE"] = CSBValue;
                    break;

                case "S":
                    dr["STRINGVALUE"] = CSBValue;
                    break;

                case "B":
                    dr["BOOLEANVALUE"] = CSBValue;
                    break;

                case "I":
                    dr["INTEGERVALUE"] = IntegerValue;
                    break;

                case "M":
                    dr["DECIMALVALUE"] = DecimalValue;
                    break;

                case "D":
                    // A "D" row with no DateValue throws here, because Value is read from a null
                    // DateTime?.
                    dr["DATETIMEVALUE"] = DateValue.Value;
                    break;
            }

            T.Rows.Add(dr);
        }

        /// <summary>
        /// Writes 1, 2, 3 and so on into COUNTER in row order; with the fourteen rows from
        /// Save_Click, the last row gets 14. An empty table is left as it is.
        /// </summary>
        public void RowNumber()
        {
            int Number = 0;

            for (int Row = 0; Row < T.Rows.Count; Row++)
            {
                T.Rows[Row]["COUNTER"] = ++Number;
            }
        }
    }
}
