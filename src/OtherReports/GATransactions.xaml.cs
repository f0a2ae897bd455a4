/*
 * Builds a working table named by TableName in the ONEX schema, fills it with posted inventory
 * lines of one document type within a date range, and shows it in a grid. Window_Loaded drops and
 * recreates the table from TableSql, then StartGrid binds the grid columns to it. If the caller
 * marked Params as ready, the filters are copied in and the query runs at once.
 * GetTransactionsAsync empties the table and refills it with the INSERT from GetSql, whose filters
 * come from the checked radio button, the Location field and the Goods and Account boxes. View and
 * Margin read hidden fields of the current grid row to open the document or load its margin table.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for GATransactions.xaml
    /// </summary>
    public partial class GATransactions : Window
    {
        /// <summary>
        /// Set by the caller before the window loads, because Window_Loaded reads IsMargin and
        /// IsReady from it.
        /// </summary>
        public ReportParams Params;
        /// <summary>
        /// Location filter used by GetSql; 0 means all locations, because the LOCATION condition is
        /// added only when this is above 0.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Computed once per window, so the drop, create, delete, insert and grid browse all target
        /// the same ONEX table.
        /// </summary>
        string TableName = Utility.GetReportTableName("T");
        bool Started = false;
        public GATransactions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// Prepares labels, permissions and the working table, then optionally runs the report from
        /// Params; the table must exist before StartGrid binds the grid to it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                // Without the permission the location chooser is hidden, and Location keeps the
                // value Settings.Location gave it.
                if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                {
                    ChangeLocation.Visibility = Visibility.Collapsed;
                }
                AddContextMenu();
                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Settings.EndDate;
                // Each radio button's Name is the key passed to Document.GetDocument, so renaming
                // a button in XAML changes which document type it stands for.
                SUI.Content = Document.GetDocument(SUI.Name).Name;
                DNI.Content = Document.GetDocument(DNI.Name).Name;
                CNI.Content = Document.GetDocument(CNI.Name).Name;
                SUO.Content = Document.GetDocument(SUO.Name).Name;
                DNO.Content = Document.GetDocument(DNO.Name).Name;
                CNO.Content = Document.GetDocument(CNO.Name).Name;
                MarginButton.Visibility = Params.IsMargin ? Visibility.Visible : Visibility.Collapsed;
                Connection = ConnectionString.GetConnection();
                // Dropping an existing table first lets the CREATE TABLE from TableSql run on
                // every open without failing on an existing object.
                var Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
                Command.ExecuteNonQuery();
                Command.CommandText = TableSql();
                Command.ExecuteNonQuery();
                StartGrid();
            }
            catch (Exception ex)
            {
                // A load failure invalidates the window, so the IsValid check below skips the
                // automatic run.
                this.Invalidate();
                this.TopPanel.IsEnabled = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs on success and failure; Connection is still null here if GetConnection
                // threw.
                ConnectionString.CloseConnection(Connection);
            }
            // Filters are copied before GetTransactionsAsync because GetSql reads the radio
            // buttons, Location, Goods and Account when it builds the query.
            if (this.IsValid() && Params.IsReady)
            {
                From.OriginalDate = Params.From;
                To.OriginalDate = Params.To;
                ReturnValue R = new ReturnValue { ID = Params.Location, Name = Params.LocationName };
                SetLocation(R);
                SetDocument(Params.Document);
                Goods.ID = Params.Goods;
                Goods.EntityName = Params.GoodsName;
                Account.ID = Params.Account;
                Account.EntityName = Params.AccountName;
                // Not awaited, so Started is set while the query may still be running; errors are
                // shown inside the method.
                GetTransactionsAsync();
            }
            Started = true;
        }
        /// <summary>
        /// Returns the document ID of the checked radio button, or 0 if none is checked, in which
        /// case GetSql filters on DOCUMENT = 0. All buttons share one GroupName, so at most one is
        /// checked.
        /// </summary>
        public int GetDocument()
        {
            int ID = 0;
            if (SUI.IsChecked.GetValueOrDefault())
            {
                ID = Document.GetDocument(SUI.Name).ID;
            }
            if (DNI.IsChecked.GetValueOrDefault())
            {
                ID = Document.GetDocument(DNI.Name).ID;
            }
            if (CNI.IsChecked.GetValueOrDefault())
            {
                ID = Document.GetDocument(CNI.Name).ID;
            }
            if (SUO.IsChecked.GetValueOrDefault())
            {
                ID = Document.GetDocument(SUO.Name).ID;
            }
            if (DNO.IsChecked.GetValueOrDefault())
            {
                ID = Document.GetDocument(DNO.Name).ID;
            }
            if (CNO.IsChecked.GetValueOrDefault())
            {
                ID = Document.GetDocument(CNO.Name).ID;
            }
            return ID;
        }
        /// <summary>
        /// Checks the button whose document ID matches; sharing a GroupName unchecks the others. If
        /// no button matches, the previous selection stays.
        /// </summary>
        public void SetDocument(int ID)
        {
            if (Document.GetDocument(SUI.Name).ID == ID)
            {
                SUI.IsChecked = true;
            }
            if (Document.GetDocument(DNI.Name).ID == ID)
            {
                DNI.IsChecked = true;
            }
            if (Document.GetDocument(CNI.Name).ID == ID)
            {
                CNI.IsChecked = true;
            }
            if (Document.GetDocument(SUO.Name).ID == ID)
            {
                SUO.IsChecked = true;
            }
            if (Document.GetDocument(DNO.Name).ID == ID)
            {
                DNO.IsChecked = true;
            }
            if (Document.GetDocument(CNO.Name).ID == ID)
            {
                CNO.IsChecked = true;
            }
        }
        public void PushFocus()
        {
            GAGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }
        /// <summary>
        /// Closes only on a Yes answer; on No, focus goes back to the grid.
        /// </summary>
        public void ExitWindow()
        {
            if (AlertBox.MessageBoxEx(this.Title + "\nAre you sure you want to exit !", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
            {
                this.Close();
            }
            else
            {
                PushFocus();
            }
        }
        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }
        /// <summary>
        /// Opens the location dialog modally, seeded with the current Location; the dialog writes
        /// its result into the same ReturnValue object, and a cancel leaves Location unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetValue = new ReturnValue();
            Locations.LocationSelection Selection = new Locations.LocationSelection();
            RetValue.ID = Location;
            Selection.RetParams = RetValue;
            Selection.Owner = this;
            Selection.ShowDialog();
            if (!RetValue.Cancelled)
            {
                SetLocation(RetValue);
            }
        }
        /// <summary>
        /// Updates the filter and its label only; the grid keeps the old data until the report is
        /// run again.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }
        /// <summary>
        /// The two menu options are told apart in Menu_Click by their Tag strings.
        /// </summary>
        private void AddContextMenu()
        {
            var MediaConverter = new System.Windows.Media.FontFamilyConverter();
            var Menu = new ContextMenu();
            MenuItem Option;
            Option = new MenuItem();
            Option.Header = "Select a Location";
            // CommonProperties.FontFamily is a string, so it is converted to a FontFamily for each
            // item.
            Option.FontFamily = (System.Windows.Media.FontFamily)MediaConverter.ConvertFromString(CommonProperties.FontFamily);
            Option.Tag = "Select";
            Option.Click += Menu_Click;
            Menu.Items.Add(Option);
            Option = new MenuItem();
            Option.Header = "Select All Locations";
            Option.FontFamily = (System.Windows.Media.FontFamily)MediaConverter.ConvertFromString(CommonProperties.FontFamily);
            Option.Tag = "All";
            Option.Click += Menu_Click;
            Menu.Items.Add(Option);
            ChangeLocation.ContextMenu = Menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any Tag other than "Select" is treated as the all-locations option.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                // ID 0 removes the location condition in GetSql, which is what makes this "All".
                ReturnValue ret = new ReturnValue();
                ret.ID = 0;
                ret.Name = "All";
                SetLocation(ret);
            }
        }
        /// <summary>
        /// Builds an INSERT ... SELECT with no column list. The 14 selected values must match the
        /// table's columns after the identity ID, in the order TableSql creates them.
        /// </summary>
        public string GetSql()
        {
            // QUANTITY is kept as stored when DIVISION is 'Y', otherwise divided by CONVERSION
            // when that is positive, else by 1. For example, 24 with CONVERSION 12 and DIVISION
            // 'N' gives 2, and with CONVERSION 0 gives 24. AMOUNT and DISCOUNT are 0 unless
            // AMDPOSTED is 'Y'. NET is 0 unless AMDPOSTED or TAXPOSTED is 'Y'.
            string SQL = "INSERT INTO ONEX." + TableName +
                " SELECT T.ID AS TRANS, CONCAT(T.DATESORT, T.NUMBER) AS SORTCOL, T.DATE, T.NUMBER," +
                " T.DOCUMENT, T.ACCOUNT, I.GOODS, I.DIVISION, IIF(I.DIVISION = 'Y', I.QUANTITY, I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)) AS QUANTITY," +
                " I.FREE, CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END AS AMOUNT, CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END AS DISCOUNT," +
                " CASE WHEN I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y' THEN I.NET ELSE 0 END AS NET, '' AS BLANK " +
                "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID ";
            // Both date bounds are inclusive and come in as parameters. The document ID is
            // appended as integer text.
            SQL += "WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END" +
                    " AND T.DOCUMENT = " + GetDocument().ToString();
            // Account, goods and location conditions are added only for IDs above 0, so a 0 in any
            // of them means no filter on that field.
            if (Account.ID > 0)
            {
                SQL += " AND T.ACCOUNT = " + Account.ID.ToString();
            }
            if (Goods.ID > 0)
            {
                SQL += " AND IV.GOODS = " + Goods.ID.ToString();
            }
            if (Location > 0)
            {
                SQL += " AND IV.LOCATION = " + Location.ToString();
            }
            // Orders by SORTCOL, the date-sort value joined with the number, which is also the
            // grid's sort column.
            SQL += " ORDER BY SORTCOL;";
            return SQL;
        }
        /// <summary>
        /// ID is the identity clustered key that the grid uses as its primary key. SORTCOL holds up
        /// to 30 characters and NUMBER up to 20.
        /// </summary>
        public string TableSql()
        {
            return "CREATE TABLE ONEX." + TableName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', DOCUMENT INT DEFAULT 0, ACCOUNT INT DEFAULT 0, GOODS INT DEFAULT 0, DIVISION CHAR(1), QUANTITY DECIMAL(18,4) DEFAULT 0, FREE CHAR(1) DEFAULT 'N', " +
                   "AMOUNT DECIMAL(18,4) DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0, NET DECIMAL(18,4) DEFAULT 0, BLANK VARCHAR(1) DEFAULT '')";
        }
        /// <summary>
        /// Each FieldName must be a column of the working table or the alias produced by the
        /// column's Function. Hidden columns keep TRANS, DOCUMENT, SORTCOL and ID available for
        /// sorting, keys, View and Margin.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.String,
                Header = "Customer or Supplier",
                Footer = "",
                FieldName = "PARTY",
                Function = "ONEX.GETACCOUNT (" + "ACCOUNT" + ") AS PARTY"
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.String,
                Header = "Goods or Service",
                Footer = "",
                FieldName = "GS",
                Function = "ONEX.GETGOODSNAME (" + "GOODS" + ") AS GS"
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNIT",
                Function = "ONEX.GETGOODSUNITNAME (" + "GOODS" + ", DIVISION) AS UNIT"
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, GAGrid)
            {
                Header = "F",
                ToolTip = "Free of Cost",
                Footer = "",
                FieldName = "FREE",
                GetBool = (string b) => b == "Y" ? true : false,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Discount",
                Footer = "",
                FieldName = "DISCOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Net",
                Footer = "",
                FieldName = "NET",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.String,
                Header = "",
                ToolTip = "",
                Footer = "",
                FieldName = "BLANK",
                FillGrid = true
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "SORTCOL",
                IsSortColumn = true,
                Hidden = true
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "T",
                Footer = "",
                FieldName = "TRANS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "D",
                Footer = "",
                FieldName = "DOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GAGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GAGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GAGrid.Columns.Add(Column);
            // Binds the grid to the working table; GetTransactionsAsync later refills that table
            // and resets the grid.
            GAGrid.BrowseData = new SQLBrowse(GAGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            GAGrid.Start();
        }
        /// <summary>
        /// Disables both panels while it empties and refills the working table. It returns true
        /// only if both statements ran. Panels, the wait icon and the message are restored in
        /// finally, whatever happened.
        /// </summary>
        public async Task<bool> GetTransactionsAsync()
        {
            bool Success = false;
            // Disable button
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try
            {
                // Validations
                if (DateExtension.GetJustDate(From.Date.Value.Date) > DateExtension.GetJustDate(To.Date.Value.Date))
                {
                    throw new DorlenoException("Invalid Period !");
                }
                // Get data into Table
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
                // A timeout of 0 lets both the delete and the insert run without a time limit.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                // The same command is reused, so the parameters are added only after the DELETE,
                // which needs none.
                Command.CommandText = GetSql();
                Command.Parameters.AddWithValue("@BEGIN", From.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@END", To.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@NET", "N");
                await Command.ExecuteNonQueryAsync();
                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            if (Success)
            {
                // The grid is reset and rebuilt only on success, so it rereads the refilled table.
                GAGrid.Reset();
                // PARTY gets width 3 when an account filter is set and 0 otherwise; GS follows the
                // goods filter the same way.
                if (Account.ID > 0)
                {
                    GAGrid.GetColumn("PARTY").Width = 3;
                }
                else
                {
                    GAGrid.GetColumn("PARTY").Width = 0;
                }
                if (Goods.ID > 0)
                {
                    GAGrid.GetColumn("GS").Width = 3;
                }
                else
                {
                    GAGrid.GetColumn("GS").Width = 0;
                }
                GAGrid.RebuildGrid();
                // The status box shows the time of the last successful refresh.
                StatusBox.Text = Utility.GetUpdatedTime();
                PushFocus();
            }
            return Success;
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited; errors are shown and the panels restored inside GetTransactionsAsync.
            GetTransactionsAsync();
        }
        /// <summary>
        /// Opens the document of the current row from its hidden TRANS and DOCUMENT values. A
        /// missing value raises DataReadError, shown as a message. With no rows nothing opens, and
        /// focus returns to the grid in every case.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (GAGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int Document = 0;
                    FieldValue value = GAGrid.GetCurrentFieldValue("TRANS");
                    if (value.Present)
                    {
                        Trans = (int)value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    value = GAGrid.GetCurrentFieldValue("DOCUMENT");
                    if (value.Present)
                    {
                        Document = (int)value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Both IDs must be positive before the document viewer is called.
                    if (Trans > 0 && Document > 0)
                    {
                        // Dorleno.Document is written in full because the local int Document
                        // hides the class name here.
                        DocumentView.ViewDocument(Dorleno.Document.GetDocument(Document), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
        public void ShowMargin(object sender, RoutedEventArgs e)
        {
            ShowMarginAsync();
        }
        /// <summary>
        /// Reads TRANS, DOCUMENT, DATE and NUMBER from the current row and loads the margin rows
        /// for TRANS into a DataTable. The dialog opens only after the connection is closed and the
        /// panels are re-enabled. With no rows, Success stays false and no dialog opens.
        /// </summary>
        public async Task<bool> ShowMarginAsync()
        {
            bool Success = false;
            int Trans = 0;
            int Document = 0;
            DateTime Date = DateTime.Now;
            string Number = "";
            DataTable MT = null;
            // Disable button
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try
            {
                if (GAGrid.HasRows())
                {
                    FieldValue value = GAGrid.GetCurrentFieldValue("TRANS");
                    if (value.Present)
                    {
                        Trans = (int)value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    value = GAGrid.GetCurrentFieldValue("DOCUMENT");
                    if (value.Present)
                    {
                        Document = (int)value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    value = GAGrid.GetCurrentFieldValue("DATE");
                    if (value.Present)
                    {
                        Date = (DateTime)value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    value = GAGrid.GetCurrentFieldValue("NUMBER");
                    if (value.Present)
                    {
                        Number = (string)value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Connection = await ConnectionString.GetConnectionAsync();
                    // The margin query text comes from ReportsSQL.DocumentMargin for this
                    // transaction, with no time limit on it.
                    SqlCommand Command = new SqlCommand(ReportsSQL.DocumentMargin(Trans), Connection);
                    Command.Parameters.AddWithValue("@NET", "N");
                    Command.CommandTimeout = 0;
                    MT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    Success = true;
                }
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            if (Success)
            {
                DispDocMargin Disp = new DispDocMargin();
                Disp.T = MT;
                // The header shows the document name, the row's date in the global date format and
                // its number on three lines.
                Disp.Info.Text = "Document : " + Dorleno.Document.GetDocument(Document).Name +
                "\nDate : " + Date.ToString(Settings.Global.DateFormatString) +
                "\nNumber : " + Number;
                Disp.Owner = this;
                Disp.ShowDialog();
            }
            // Focus returns to the grid whether or not the dialog was shown.
            PushFocus();
            return Success;
        }
    }
}
