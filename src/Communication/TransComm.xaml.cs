/*
 * Lists receipt-type transactions ('R') in a database-backed grid and runs electronic invoice
 * (IRN) and eWay Bill actions on the selected row. Window_Loaded fills the filter controls, opens
 * the window's shared SqlConnection and calls StartGrid, which builds the columns and the initial
 * filter. Each action follows the same path: a click handler confirms with the user and calls
 * GetTrans, which returns the row ID and sets DocNumber. An async method then shows the wait
 * panel, reads DocumentData, and dispatches to a MIL-prefixed method when the configured API is
 * CommAPI.MILIndia. Those methods fetch a token, call the service, save results, write the
 * response file and offer to show it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Controls;
using ZXing.Windows.Compatibility;
using System.Windows.Markup;
using Dorleno.Printing;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Communication
{
    /// <summary>
    /// Interaction logic for TransComm.xaml
    /// </summary>
    public partial class TransComm : Window, IComponentConnector
    {
        /// <summary>
        /// Location ID used by GetFilter; 0 means every location, which is what the "Select All
        /// Locations" menu sets.
        /// </summary>
        public int Location;
        /// <summary>
        /// Full path of Response.json, set in Window_Loaded. Every portal call that does not ask
        /// for a path overwrites this one file with its raw response.
        /// </summary>
        public string FileName = "";
        /// <summary>
        /// PDF path for the downloaded eInvoice; each new download replaces the previous file.
        /// </summary>
        public string EInvoiceFileName = "";
        public string EwayFileName = "";
        /// <summary>
        /// Document number of the row last read by GetTrans. The JSON and download handlers pass it
        /// to JsonHelp.GetJsonFullPath, so GetTrans must run first.
        /// </summary>
        public string DocNumber = "";
        /// <summary>
        /// Results of the two-field GetInput dialog. The eWay cancel and vehicle-update methods
        /// read them later as the reason and the remarks.
        /// </summary>
        public string InputOne = "";
        public string InputTwo = "";
        /// <summary>
        /// Key of the single WHERE entry given to SQLBrowse. Refresh_Click replaces this entry
        /// rather than adding a new one.
        /// </summary>
        public string FilterName = "FILTER";
        /// <summary>
        /// Document types offered in TTypes: only IDs 4 to 9 and 13 to 14 from Settings.Documents.
        /// </summary>
        private List<Document> Documents;
        /// <summary>
        /// Tax-system supply types plus a trailing "(All Supply Types)" entry with ID 0, which
        /// GetFilter treats as no supply-type filter.
        /// </summary>
        private List<SupplyType> SupplyTypes;
        /// <summary>
        /// Date-sort strings that GetDateSort fills from the database; GetFilter uses them as the
        /// DATESORT range.
        /// </summary>
        public string FromDate;
        public string ToDate;
        /// <summary>
        /// Connection opened in Window_Loaded and shared by the grid and GetDateSort.
        /// Window_Closing closes it.
        /// </summary>
        private SqlConnection Connection;
        /// <summary>
        /// eInvoice provider chosen in EnableControls; the IRN methods act only when it equals
        /// CommAPI.MILIndia.
        /// </summary>
        private CommAPI CommAPI;
        /// <summary>
        /// eWay Bill provider, checked separately from CommAPI by the eWay Bill methods.
        /// </summary>
        private CommAPI eWayAPI;
        /// <summary>
        /// Parameters supplied by the caller before the window loads. Window_Loaded reads From, To
        /// and ID from them and would fail if they were null.
        /// </summary>
        public ReportParams Params;
        public bool Started;
        public TransComm()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Setup runs in a fixed order: data paths, then the filter controls, then the connection,
        /// and StartGrid last, because GetFilter reads TTypes, SupplyType and Location and
        /// GetDateSort needs the connection. Any exception is shown and setup stops there, but
        /// EnableControls, Started and PushFocus still run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                HelpBox.ToolTip = Document.GetVisuals();
                // Makes sure the JSON folder exists before the response path is built on it; the
                // PDF folder is handled the same way two lines below.
                JsonHelp.CheckDataPath();
                FileName = Settings.Global.JSONPath + "\\Response.json";
                PDFPrinting.CheckDataPath();
                EInvoiceFileName = Settings.Global.PDFPath + "\\Invoice.pdf";
                EwayFileName = Settings.Global.PDFPath + "\\Eway.pdf";
                From.OriginalDate = Params.From;
                To.OriginalDate = Params.To;
                AddContextMenu();
                Documents = new List<Document>();
                // Keeps only document IDs 5–9 and 13–14 in the list. For example, IDs 3, 4, 10, 12
                // and 15 are all dropped, because both range checks are strict.
                foreach (Document d in Settings.Documents)
                {
                    if (d.ID > 3 && d.ID < 10)
                        Documents.Add(d);
                    if (d.ID > 12 && d.ID < 15)
                        Documents.Add(d);
                }
                TTypes.ItemsSource = Documents;
                // Defaults to the fourth entry in the list; the loop moves the selection to the
                // entry whose ID matches Params.ID, if one exists.
                int k = 3;
                for (int i = 0; i < Documents.Count; i++)
                {
                    if (Documents[i].ID == Params.ID)
                        k = i;
                }
                TTypes.SelectedIndex = k;
                SupplyTypes = new List<SupplyType>();
                foreach (SupplyType s in Settings.TaxSystem.SupplyTypes)
                {
                    SupplyTypes.Add(s);
                }
                // The "all" entry is added last and selected by default. It has ID 0, so GetFilter
                // adds no SUPPLYTYPE condition for it.
                SupplyTypes.Add(new SupplyType() { ID = 0, Name = "(All Supply Types)" });
                this.SupplyType.ItemsSource = SupplyTypes;
                this.SupplyType.SelectedIndex = SupplyTypes.Count - 1;
                Location = Settings.Location;
                LocationName.Text = Settings.Global.LocationName;
                Connection = ConnectionString.GetConnection();
                // Must come after Connection is set, because StartGrid builds the filter through
                // GetDateSort, which runs queries on that connection.
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            EnableControls();
            Started = true;
            PushFocus();
        }

        public void PushFocus()
        {
            TransCommGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ConnectionString.CloseConnection(Connection);
        }

        public void ExitWindow()
        {
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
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
        /// Opens the location picker with the current location preselected. The dialog writes its
        /// choice into the shared ReturnValue, and SetLocation runs only when that choice is not
        /// cancelled.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetValue = new ReturnValue();
            Locations.LocationSelection locations = new Locations.LocationSelection();
            RetValue.ID = Location;
            locations.RetParams = RetValue;
            locations.Owner = this;
            locations.ShowDialog();
            if (!RetValue.Cancelled)
                SetLocation(RetValue);
        }

        /// <summary>
        /// Changes only the stored ID and the label. The grid keeps its old rows until
        /// Refresh_Click rebuilds the filter.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Builds the right-click menu for the location label. The Tag values "Select" and "All"
        /// are how Menu_Click tells the two items apart.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter f = new FontFamilyConverter();
            ContextMenu c = new ContextMenu();
            MenuItem m = new MenuItem();
            m.Header = "Select a Location";
            m.FontFamily = (FontFamily)f.ConvertFromString(CommonProperties.FontFamily);
            m.Tag = "Select";
            m.Click += Menu_Click;
            c.Items.Add(m);
            m = new MenuItem();
            m.Header = "Select All Locations";
            m.FontFamily = (FontFamily)f.ConvertFromString(CommonProperties.FontFamily);
            m.Tag = "All";
            m.Click += Menu_Click;
            c.Items.Add(m);
            ChangeLocation.ContextMenu = c;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        /// <summary>
        /// Any tag other than "Select" sets location 0 with the name "All", and GetFilter then
        /// drops the LOCATION condition.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
                GetLocation();
            else
            {
                ReturnValue RetValue = new ReturnValue();
                RetValue.ID = 0;
                RetValue.Name = "All";
                SetLocation(RetValue);
            }
        }

        /// <summary>
        /// Reads both provider choices first, so the MIL checks in the action methods have a value.
        /// A panel is enabled only when the user has the DocumentCRUD/PriceUpdate permission and
        /// the matching setting is on.
        /// </summary>
        public void EnableControls()
        {
            CommAPI = DocumentConsoleControl.GeteInvoiceAPI();
            eWayAPI = DocumentConsoleControl.GeteWayBillAPI();
            if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.PriceUpdate))
            {
                if (Settings.EInvoice)
                {
                    eInvoicePanel.IsEnabled = true;
                }
                if (Settings.EWay)
                {
                    eWayPanel.IsEnabled = true;
                }
            }
            // The amount checkbox is enabled only for a positive limit, and its caption shows the
            // limit in the global number format.
            if (Settings.EWayLimit > 0)
            {
                eWayLimit.Content = "Amount > " + Settings.EWayLimit.ToString(Settings.Global.NumberFormat);
                eWayLimit.IsEnabled = true;
            }
            // Runs last so that it overrides the permission checks above: below PremiumCA both
            // panels end disabled whatever the permissions.
            if (!RegUser.EqualOrAbove(UserModes.PremiumCA))
            {
                eInvoicePanel.IsEnabled = false;
                eWayPanel.IsEnabled = false;
            }
        }

        /// <summary>
        /// Columns with a Function are computed by the SQL expression given, aliased to FieldName.
        /// GetTrans and Manual_Update read the FieldNames "ID", "NUMBER" and "DATE" back from the
        /// current row, so those names must stay in step.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn c = new DGridColumn(DGridColumnType.TextBox, TransCommGrid);
            c.DataType = DGridDataType.DateTime;
            c.Header = "Date";
            c.Footer = "";
            c.FieldName = "DATE";
            c.FormatString = Settings.Global.DateFormatString;
            TransCommGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, TransCommGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Number";
            c.Footer = "";
            c.FieldName = "NUMBER";
            TransCommGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.IconBox, TransCommGrid);
            c.Header = "L";
            c.Footer = "";
            c.ToolTip = "Locked";
            c.FieldName = "LICON";
            // Turns the LOCKED flag into the 'Yes'/'No' value the icon column displays.
            c.Function = "CASE WHEN LOCKED = 'Y' THEN 'Yes' ELSE 'No' END AS LICON";
            c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            TransCommGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, TransCommGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Particulars";
            c.Footer = "";
            c.FieldName = "PART";
            c.Function = "ONEX.GETTRANSACCOUNT (ACCOUNT, MIXED) AS PART";
            TransCommGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, TransCommGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Doc. Amount";
            c.ToolTip = "Document Amount";
            c.Footer = "";
            c.FieldName = "DOCA";
            c.Function = "ONEX.GETDOCAMOUNT(ID) AS DOCA";
            c.Width = 108;
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            TransCommGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.IconBox, TransCommGrid);
            c.Header = "E";
            c.Footer = "";
            c.ToolTip = "Sent Email";
            c.FieldName = "MICON";
            c.Function = "CASE WHEN EMAIL = 'Y' THEN 'EMail' ELSE 'None' END AS MICON";
            c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            TransCommGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, TransCommGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Name";
            c.Footer = "";
            c.FieldName = "CUSTOMER";
            c.Function = "ONEX.GETTRANSNAME(ID) AS CUSTOMER";
            TransCommGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.IconBox, TransCommGrid);
            c.Header = "I";
            c.Footer = "";
            c.ToolTip = "Generated IRN";
            c.FieldName = "IICON";
            // Shows whether the database reports an IRN for the row; it changes after generate or
            // cancel because each action method calls RepositionRefresh.
            c.Function = "CASE WHEN ONEX.EINVOICED(ID) = 'Y' THEN 'Yes' ELSE 'No' END AS IICON";
            c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            TransCommGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, TransCommGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Ack. Number";
            c.Footer = "";
            c.FieldName = "ACKNO";
            c.Function = "ONEX.ACKNO(ID) AS ACKNO";
            TransCommGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, TransCommGrid);
            c.DataType = DGridDataType.String;
            c.Header = "eWay Bill Number";
            c.Footer = "";
            c.FieldName = "EWAY";
            c.Function = "ONEX.EWAYBILLNO(ID) AS EWAY";
            TransCommGrid.Columns.Add(c);

            // Hidden column that sets the grid's sort order.
            c = new DGridColumn(DGridColumnType.TextBox, TransCommGrid);
            c.DataType = DGridDataType.String;
            c.Header = "SORT";
            c.Footer = "";
            c.FieldName = "TRANSORT";
            c.IsSortColumn = true;
            c.Hidden = true;
            TransCommGrid.Columns.Add(c);

            // Hidden primary key. GetTrans reads it to identify the selected transaction for every
            // action.
            c = new DGridColumn(DGridColumnType.TextBox, TransCommGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            c.IsPrimaryKey = true;
            c.Hidden = true;
            c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            TransCommGrid.Columns.Add(c);

            // The filter is built once here and stored under FilterName; later changes go through
            // Refresh_Click.
            string Filter = GetFilter();

            Dictionary<string, string> Wheres = new Dictionary<string, string>();
            Wheres.Add(FilterName, Filter);

            TransCommGrid.BrowseData = new SQLBrowse(TransCommGrid,
                                       ConnectionString.Database,
                                       "ONEX.TRANS",
                                       Connection,
                                       Wheres);
            TransCommGrid.Start();
        }

        /// <summary>
        /// Builds the WHERE text by appending conditions to the fixed type and document test. For
        /// example, document 5, location 2 and every other control left at its default gives "TYPE
        /// = 'R' AND DOCUMENT = 5 AND LOCATION = 2" followed by the DATESORT range.
        /// </summary>
        public string GetFilter()
        {
            string Filter = "TYPE = 'R' AND DOCUMENT = " + ((Document)TTypes.SelectedValue).ID;
            if (Location > 0)
            {
                Filter = Filter + " AND LOCATION = " + Location;
            }
            // Supply type 0 is the "(All Supply Types)" entry, so it adds no condition.
            if (((SupplyType)this.SupplyType.SelectedValue).ID != 0)
            {
                Filter = Filter + " AND SUPPLYTYPE = " + ((SupplyType)this.SupplyType.SelectedValue).ID;
            }
            if (Account.ID > 0)
            {
                Filter = Filter + " AND ACCOUNT = " + Account.ID;
            }
            if (Route.ID > 0)
            {
                Filter = Filter + " AND ROUTE = " + Route.ID;
            }
            // Registered is three-state: null adds nothing, true adds REGISTERED = 'Y' and false
            // adds 'N'.
            if (Registered.IsChecked.HasValue)
            {
                Filter = Filter + " AND REGISTERED = '" + (Registered.IsChecked.Value ? "Y" : "N") + "'";
            }
            // If the date-sort lookup fails, the error is shown and the date range is left out of
            // the filter rather than using stale dates.
            if (GetDateSort())
            {
                Filter = Filter + " AND DATESORT >= '" + FromDate + "' AND DATESORT <= '" + ToDate + "'";
            }
            if (eWayLimit.IsChecked.GetValueOrDefault())
            {
                // The limit is written with four decimals, so a limit of 50000 becomes "AMOUNT >
                // 50000.0000".
                Filter = Filter + " AND AMOUNT > " + Settings.EWayLimit.ToString("F4");
            }
            return Filter;
        }

        /// <summary>
        /// Uses one command for both dates: the first call converts From.Date, then the same
        /// parameter is set to To.Date and run again. Returns false, with the error shown, if
        /// either call throws.
        /// </summary>
        public bool GetDateSort()
        {
            bool Done = false;
            try
            {
                SqlCommand Cmd = new SqlCommand("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                Cmd.Parameters.AddWithValue("@DATE", From.Date);
                FromDate = (string)Cmd.ExecuteScalar();
                Cmd.Parameters[0].Value = To.Date;
                ToDate = (string)Cmd.ExecuteScalar();
                Done = true;
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, Title);
            }
            return Done;
        }

        /// <summary>
        /// Rebuilds the filter from the current controls, replaces the stored WHERE entry and
        /// reloads the grid.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            string Filter = GetFilter();
            TransCommGrid.AddWhere(FilterName, Filter);
            TransCommGrid.Reset();
        }

        /// <summary>
        /// Returns the selected row's ID, or 0 when the grid is empty, a field is missing, or the
        /// document is locked outside view mode. Any failure is shown to the user. As a side effect
        /// it sets DocNumber.
        /// </summary>
        public int GetTrans(bool IsViewMode = false)
        {
            int ID = 0;
            if (TransCommGrid.HasRows())
            {
                try
                {
                    FieldValue Field = TransCommGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                        ID = (int)Field.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Field = TransCommGrid.GetCurrentFieldValue("NUMBER");
                    if (Field.Present)
                        DocNumber = (string)Field.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Only actions that change the portal data pass IsViewMode as false. For those,
                    // a locked document is refused and 0 is returned.
                    if (!IsViewMode)
                        if (DocumentUtility.IsLocked(ID))
                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                }
                catch (Exception e)
                {
                    ID = 0;
                    ExceptionMessage.ShowError(e, "Transaction");
                }
            }
            return ID;
        }

        /// <summary>
        /// View-only access, so locked documents can still be opened.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            int RegTrans = GetTrans(true);
            if (RegTrans > 0)
                DocumentView.ViewDocument((Document)TTypes.SelectedValue, DocumentClass.Regular, RegTrans, this, true);
            PushFocus();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            int RegTrans = GetTrans(true);
            if (RegTrans > 0)
                PrintDocument(RegTrans);
            PushFocus();
        }

        /// <summary>
        /// Reads the recipient data first. The email is recorded as sent only when the data is
        /// valid and printing with it reports success.
        /// </summary>
        private void Email_Click(object sender, RoutedEventArgs e)
        {
            int RegTrans = GetTrans(true);
            if (RegTrans > 0)
            {
                TransSMSEmail SE = new TransSMSEmail(RegTrans);
                SE.ReadData();
                if (SE.IsValid && PrintDocument(RegTrans, false, SE))
                {
                    SentEmail(RegTrans);
                    // RepositionRefresh reloads the grid while keeping the current row, so the
                    // email icon updates in place.
                    TransCommGrid.RepositionRefresh();
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Wraps DocumentUtility.Print so that a thrown error becomes a shown message and a false
        /// result.
        /// </summary>
        public bool PrintDocument(int ID, bool DefaultAction = false, TransSMSEmail SE = null)
        {
            bool Done = false;
            try
            {
                Done = DocumentUtility.Print(ID, this, DefaultAction, SE);
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, "Print or Email");
            }
            return Done;
        }

        /// <summary>
        /// Records the sent email on a separate connection that the finally block closes, so the
        /// grid's shared connection is not used for it.
        /// </summary>
        private bool SentEmail(int ID)
        {
            bool Done = false;
            SqlConnection connection = null;
            try
            {
                connection = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC ONEX.SENTEMAIL @OPERATOR, @SESSION, @TRANS; ", connection);
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@TRANS", ID);
                Cmd.ExecuteNonQuery();
                Done = true;
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, "Email");
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }
            return Done;
        }

        /// <summary>
        /// Disables the panels and hides both PDF links for the length of an operation. StopWait
        /// does not show the links again; they reappear only if the running operation downloads a
        /// PDF.
        /// </summary>
        public void StartWait()
        {
            TopPanel.IsEnabled = false;
            SidePanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            InvoiceLink.Visibility = Visibility.Hidden;
            EwayLink.Visibility = Visibility.Hidden;
            Wait.StartWait();
            WaitPanel.Visibility = Visibility.Visible;
        }

        public void StopWait()
        {
            Wait.StopWait();
            TopPanel.IsEnabled = true;
            SidePanel.IsEnabled = true;
            BottomPanel.IsEnabled = true;
            WaitPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The extra eWay prompt appears only for CommAPI.MILIndia; for any other provider the IRN
        /// request goes ahead without eWay data.
        /// </summary>
        private void Generate_IRN(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure you want to generate IRN\nfor the selected document ?", "IRN",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                int RegTrans = GetTrans();
                if (RegTrans > 0)
                {
                    bool IsEwayBill = false;
                    if (CommAPI == CommAPI.MILIndia)
                        IsEwayBill = AlertBox.MessageBoxEx("Generate eWay Bill also ?", Title,
                                     MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
                    // Not awaited, so this handler returns at once. GenerateIRNAsync reports its
                    // own errors and always restores the window in its finally block.
                    GenerateIRNAsync(RegTrans, IsEwayBill);
                }
            }
        }

        /// <summary>
        /// Requests a token and stores it in the static mileInvoice.Token. When the request reports
        /// success but the token is empty, it throws with the service's error_description. A false
        /// result returns false with no message.
        /// </summary>
        public async Task<bool> GetMILTokenAsync()
        {
            mileInvoice M = new mileInvoice();
            bool Done = await M.GetTokenAsync();
            if (Done)
                if (string.IsNullOrEmpty(mileInvoice.Token))
                    throw new DorlenoException(M.error_description);
            return Done;
        }

        /// <summary>
        /// DocumentData is built with IsEwayBill so the eWay fields are read only when asked for.
        /// If the provider is not CommAPI.MILIndia, Done stays true after reading the data but
        /// nothing is sent. The wait panel is always cleared and the grid refreshed, even on error.
        /// </summary>
        public async Task<bool> GenerateIRNAsync(int ID, bool IsEwayBill)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID, IsEwayBill);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    if (CommAPI == CommAPI.MILIndia)
                        Done = await MILGenerateIRNAsync(ID, D, IsEwayBill);
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        /// <summary>
        /// When the status is "Success", it saves the IRN details and downloads the PDFs whose
        /// links were returned. The raw response is written and a summary is shown whatever the
        /// status. For example, a success with an invoice PDF reports "IRN Generated.", the PDF
        /// path and the response path.
        /// </summary>
        public async Task<bool> MILGenerateIRNAsync(int ID, DocumentData D, bool IsEwayBill)
        {
            bool Done = false;
            bool IsInvoicePdf = false;
            bool IsEwayPdf = false;
            Done = await GetMILTokenAsync();
            if (Done)
            {
                milInvoice I = new milInvoice();
                I.FillData(D);
                mileInvoice M = new mileInvoice();
                Done = await M.GetIRNAsync(I);
                if (Done)
                {
                    if (M.status == "Success")
                    {
                        // The fifth argument, the cancel date, is empty here; MILCancelIRNAsync
                        // uses the same slot for the cancel date.
                        JsonHelp.SaveIRN(ID, M.AckNo.ToString(), M.AckDt, M.Irn, "", M.SignedQRCode);
                        if (!string.IsNullOrEmpty(M.EinvoicePdf))
                        {
                            IsInvoicePdf = await PDFPrinting.DownloadPDFAsync(M.EinvoicePdf, EInvoiceFileName);
                            if (IsInvoicePdf)
                                InvoiceLink.Visibility = Visibility.Visible;
                        }
                        // eWay Bill details are saved only when they were requested, even if the
                        // response contains them.
                        if (IsEwayBill)
                        {
                            JsonHelp.SaveEWB(ID, M.EwbNo, M.EwbDt, M.EwbValidTill);
                            if (!string.IsNullOrEmpty(M.EwaybillPdf))
                            {
                                IsEwayPdf = await PDFPrinting.DownloadPDFAsync(M.EwaybillPdf, EwayFileName);
                                if (IsEwayPdf)
                                    EwayLink.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    // Written for every response the call accepted, including failures, so the
                    // user can always inspect what came back.
                    File.WriteAllText(FileName, M.Response);
                    string Message = M.status == "Success" ? "IRN Generated.\n" : "Failed !\n";
                    if (!string.IsNullOrEmpty(M.errorMessage))
                        Message = Message + "\n" + M.errorMessage;
                    if (!string.IsNullOrEmpty(M.error_description))
                        Message = Message + "\n" + M.error_description;
                    if (IsInvoicePdf)
                        Message = Message + "\nSaved eInvoice to\n" + EInvoiceFileName;
                    if (IsEwayPdf)
                        Message = Message + "\nSaved eWay Bill to\n" + EwayFileName;
                    Message = Message + "\nSaved response to\n" + FileName + "\n\nView Response ?";
                    if (AlertBox.MessageBoxEx(Message, "Generate IRN",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "Response JSON";
                        Txt.FileName = FileName;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            return Done;
        }

        private void Cancel_IRN(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure you want to cancel\nthe selected IRN ?", "IRN",
                              MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                int RegTrans = GetTrans();
                if (RegTrans > 0)
                    CancelIRNAsync(RegTrans);
            }
        }

        /// <summary>
        /// Loads the document without eWay data and refuses, with a shown message, any document
        /// that has no stored IRN.
        /// </summary>
        public async Task<bool> CancelIRNAsync(int ID)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    if (string.IsNullOrEmpty(D.IRN))
                        throw new DorlenoException("IRN not available !!!");
                    if (CommAPI == CommAPI.MILIndia)
                        Done = await MILCancelIRNAsync(ID, D);
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        /// <summary>
        /// The request carries the cached token, the subscriber ID and the stored IRN. On success
        /// the acknowledgement, IRN and QR fields are saved as empty and only the cancel date is
        /// kept.
        /// </summary>
        public async Task<bool> MILCancelIRNAsync(int ID, DocumentData D)
        {
            bool Done = false;
            Done = await GetMILTokenAsync();
            if (Done)
            {
                milCancelInvoice I = new milCancelInvoice();
                I.access_token = mileInvoice.Token;
                I.user_gstin = Settings.Global.eInvoiceSubscriber;
                I.irn = D.IRN;
                mileInvoice M = new mileInvoice();
                Done = await M.CancelIRNAsync(I);
                if (Done)
                {
                    if (M.status == "Success")
                        JsonHelp.SaveIRN(ID, "", "", "", M.CancelDate, "");
                    File.WriteAllText(FileName, M.Response);
                    string Message = M.status == "Success" ? "IRN Cancelled." : "Failed !";
                    if (!string.IsNullOrEmpty(M.errorMessage))
                        Message = Message + "\n" + M.errorMessage;
                    if (!string.IsNullOrEmpty(M.error_description))
                        Message = Message + "\n" + M.error_description;
                    Message = Message + "\nSaved response to\n" + FileName + "\n\nView Response ?";
                    if (AlertBox.MessageBoxEx(Message, "Cancel IRN",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "Response JSON";
                        Txt.FileName = FileName;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            return Done;
        }

        private void IrnEway_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure to you want to\ngenerate eWay Bill from IRN ?", "eWay Bill",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                int RegTrans = GetTrans();
                if (RegTrans > 0)
                    GenerateEwayIRNAsync(RegTrans);
            }
        }

        /// <summary>
        /// Needs eWay data (true) and an existing IRN, because the eWay Bill is generated from that
        /// IRN.
        /// </summary>
        public async Task<bool> GenerateEwayIRNAsync(int ID)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID, true);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    if (string.IsNullOrEmpty(D.IRN))
                        throw new DorlenoException("IRN not available !!!");
                    if (CommAPI == CommAPI.MILIndia)
                        Done = await MILEwayIRNAsync(ID, D);
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        /// <summary>
        /// On success it saves the eWay number, date and validity and downloads the eWay PDF when a
        /// link was returned. The response file and summary follow whatever the status.
        /// </summary>
        public async Task<bool> MILEwayIRNAsync(int ID, DocumentData D)
        {
            bool Done = false;
            Done = await GetMILTokenAsync();
            if (Done)
            {
                milIrnEWay I = new milIrnEWay();
                I.FillData(D);
                mileInvoice M = new mileInvoice();
                Done = await M.GetEwayIrnAsync(I);
                if (Done)
                {
                    if (M.status == "Success")
                    {
                        JsonHelp.SaveEWB(ID, M.EwbNo, M.EwbDt, M.EwbValidTill);
                        if (!string.IsNullOrEmpty(M.EwaybillPdf))
                        {
                            bool IsEwayPdf = await PDFPrinting.DownloadPDFAsync(M.EwaybillPdf, EwayFileName);
                            if (IsEwayPdf)
                                EwayLink.Visibility = Visibility.Visible;
                        }
                    }
                    File.WriteAllText(FileName, M.Response);
                    string Message = M.status == "Success" ? "eWay Bill Generated." : "Failed !";
                    if (!string.IsNullOrEmpty(M.errorMessage))
                        Message = Message + "\n" + M.errorMessage;
                    if (!string.IsNullOrEmpty(M.error_description))
                        Message = Message + "\n" + M.error_description;
                    Message = Message + "\nSaved response to\n" + FileName + "\n\nView Response ?";
                    if (AlertBox.MessageBoxEx(Message, "Generate eWay Bill",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "Response JSON";
                        Txt.FileName = FileName;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            return Done;
        }

        /// <summary>
        /// Opens the last downloaded eInvoice PDF with the program the shell has registered for PDF
        /// files. If the file is not present, nothing happens.
        /// </summary>
        private void Show_eInvoice(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(EInvoiceFileName))
                    Process.Start(new ProcessStartInfo(EInvoiceFileName) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Show_eWay(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(EwayFileName))
                    Process.Start(new ProcessStartInfo(EwayFileName) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        /// <summary>
        /// Uses GetTrans in change mode, so a locked document is refused before the manual-update
        /// dialog opens. The grid is refreshed after the dialog closes, whatever the user did in
        /// it.
        /// </summary>
        private void Manual_Update(object sender, RoutedEventArgs e)
        {
            int RegTrans = GetTrans();
            if (RegTrans > 0)
            {
                try
                {
                    IOParams T = new IOParams();
                    T.ID = RegTrans;
                    FieldValue Field = TransCommGrid.GetCurrentFieldValue("DATE");
                    if (Field.Present)
                        T.Date = (DateTime)Field.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Field = TransCommGrid.GetCurrentFieldValue("NUMBER");
                    if (Field.Present)
                        T.Number = (string)Field.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    TCManual W = new TCManual();
                    W.Params = T;
                    W.Owner = this;
                    W.ShowDialog();
                    TransCommGrid.RepositionRefresh();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Update");
                }
            }
            PushFocus();
        }

        /// <summary>
        /// GetTrans runs before GetJsonFullPath because the path is derived from the DocNumber it
        /// sets.
        /// </summary>
        private void GetInvoice_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure to you want to\ndownload eInvoice ?", "eInvoice",
                             MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                int RegTrans = GetTrans();
                if (RegTrans > 0)
                {
                    string FullPath = JsonHelp.GetJsonFullPath(DocNumber, this);
                    GetInvoiceAsync(RegTrans, FullPath);
                }
            }
        }

        /// <summary>
        /// Requires a stored IRN, since the eInvoice is fetched by IRN.
        /// </summary>
        public async Task<bool> GetInvoiceAsync(int ID, string FullPath)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    if (string.IsNullOrEmpty(D.IRN))
                        throw new DorlenoException("IRN not available !!!");
                    if (CommAPI == CommAPI.MILIndia)
                        Done = await MILGetInvoiceAsync(ID, D, FullPath);
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        /// <summary>
        /// On success it saves the IRN details, and saves eWay details only when the response has
        /// an eWay number. The response goes to the chosen FullPath, not to Response.json.
        /// </summary>
        public async Task<bool> MILGetInvoiceAsync(int ID, DocumentData D, string FullPath)
        {
            bool Done = false;
            Done = await GetMILTokenAsync();
            if (Done)
            {
                mileInvoice M = new mileInvoice();
                Done = await M.GetInvoiceAsync(D.IRN);
                if (Done)
                {
                    if (M.status == "Success")
                    {
                        JsonHelp.SaveIRN(ID, M.AckNo.ToString(), M.AckDt, M.Irn, "", M.SignedQRCode);
                        if (!string.IsNullOrEmpty(M.EwbNo))
                            JsonHelp.SaveEWB(ID, M.EwbNo, M.EwbDt, M.EwbValidTill);
                    }
                    File.WriteAllText(FullPath, M.Response);
                    string Message = M.status == "Success" ? "Downloaded eInvoice.\n" : "Failed !\n";
                    if (!string.IsNullOrEmpty(M.errorMessage))
                        Message = Message + "\n" + M.errorMessage;
                    if (!string.IsNullOrEmpty(M.error_description))
                        Message = Message + "\n" + M.error_description;
                    Message = Message + "\nSaved response to\n" + FullPath + "\n\nView Response ?";
                    if (AlertBox.MessageBoxEx(Message, "Download eInvoice",
                         MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "Response JSON";
                        Txt.FileName = FullPath;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            return Done;
        }

        /// <summary>
        /// View mode, so a locked document can still be exported: the JSON is built locally and
        /// nothing is sent to the service.
        /// </summary>
        private void eInvoice_JSON(object sender, RoutedEventArgs e)
        {
            int RegTrans = GetTrans(true);
            if (RegTrans > 0)
            {
                bool IsEwayBill = false;
                if (AlertBox.MessageBoxEx("Include eWay Bill data ?", Title,
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    IsEwayBill = true;
                string FullPath = JsonHelp.GetJsonFullPath(DocNumber, this);
                GenerateInvoiceJsonAsync(RegTrans, IsEwayBill, FullPath);
            }
        }

        /// <summary>
        /// Fills a gstInvoice from the document data and writes it as indented JSON to FullPath,
        /// overwriting any file already there. The user is then offered a preview.
        /// </summary>
        public async Task<bool> GenerateInvoiceJsonAsync(int ID, bool IsEwayBill, string FullPath)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID, IsEwayBill);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    gstInvoice Invoice = new gstInvoice();
                    Invoice.FillData(D);
                    string JSON = gstInvoice.GetJson(Invoice, Formatting.Indented);
                    File.WriteAllText(FullPath, JSON);
                    if (AlertBox.MessageBoxEx("Saved JSON to\n" + FullPath + "\n\nView JSON ?", "JSON",
                                  MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "eInvoice JSON";
                        Txt.FileName = FullPath;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        private void eWay_JSON(object sender, RoutedEventArgs e)
        {
            int RegTrans = GetTrans(true);
            if (RegTrans > 0)
            {
                string FullPath = JsonHelp.GetJsonFullPath(DocNumber, this);
                GenerateEwayJsonAsync(RegTrans, FullPath);
            }
        }

        /// <summary>
        /// Same flow as GenerateInvoiceJsonAsync, but always reads eWay data and serializes an
        /// ewayBill instead.
        /// </summary>
        public async Task<bool> GenerateEwayJsonAsync(int ID, string FullPath)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID, true);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    ewayBill EWB = new ewayBill();
                    EWB.FillData(D);
                    string JSON = ewayBill.GetJson(EWB, Formatting.Indented);
                    File.WriteAllText(FullPath, JSON);
                    if (AlertBox.MessageBoxEx("Saved JSON to\n" + FullPath + "\n\nView JSON ?", "JSON",
                                  MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "eWay Bill JSON";
                        Txt.FileName = FullPath;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        /// <summary>
        /// Clears both inputs first, so a cancelled dialog or an error leaves them empty. The
        /// callers then skip the operation, since they require both inputs to be non-empty.
        /// </summary>
        public void GetInput(string CaptionOne, string CaptionTwo)
        {
            InputOne = "";
            InputTwo = "";
            try
            {
                IOParams I = new IOParams();
                I.CaptionOne = CaptionOne;
                I.CaptionTwo = CaptionTwo;
                UserInput U = new UserInput();
                U.Params = I;
                U.Owner = this;
                U.ShowDialog();
                if (!I.IsCancelled)
                {
                    InputOne = I.InputOne;
                    InputTwo = I.InputTwo;
                }
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, Title);
            }
        }

        /// <summary>
        /// Clears the static eWay token and its Expires value, so the next GetEwayTokenAsync starts
        /// from an empty cached token.
        /// </summary>
        private void Reset_Eway(object sender, RoutedEventArgs e)
        {
            mileWayBill.Token = "";
            mileWayBill.Expires = 0;
            AlertBox.MessageBoxEx("Reset successful !", "Reset",
                                 MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Reset_Einvoice(object sender, RoutedEventArgs e)
        {
            mileInvoice.Token = "";
            mileInvoice.Expires = 0;
            AlertBox.MessageBoxEx("Reset successful !", "Reset",
                                 MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Generate_Eway(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure you want to generate\neWay Bill for the selected document ?", "eWay Bill",
                              MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                int RegTrans = GetTrans();
                if (RegTrans > 0)
                    GenerateEwayAsync(RegTrans);
            }
        }

        /// <summary>
        /// Same pattern as GetMILTokenAsync, but for the static mileWayBill.Token used by every
        /// eWay Bill call.
        /// </summary>
        public async Task<bool> GetEwayTokenAsync()
        {
            mileWayBill I = new mileWayBill();
            bool Done = await I.GetTokenAsync();
            if (Done)
                if (string.IsNullOrEmpty(mileWayBill.Token))
                    throw new DorlenoException(I.error_description);
            return Done;
        }

        /// <summary>
        /// Chooses the provider with eWayAPI, not CommAPI, and reads the document with eWay data.
        /// </summary>
        public async Task<bool> GenerateEwayAsync(int ID)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID, true);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    if (eWayAPI == CommAPI.MILIndia)
                        Done = await MILGenerateEwayAsync(ID, D);
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        /// <summary>
        /// On success it saves the eWay details and downloads the PDF from the returned url. The
        /// summary shows the service's message and alert text.
        /// </summary>
        public async Task<bool> MILGenerateEwayAsync(int ID, DocumentData D)
        {
            bool Done = false;
            bool IsEwayPdf = false;
            Done = await GetEwayTokenAsync();
            if (Done)
            {
                milBill E = new milBill();
                E.FillData(D);
                mileWayBill W = new mileWayBill();
                Done = await W.GenerateEwayAsync(E);
                if (Done)
                {
                    if (W.status == "Success")
                    {
                        JsonHelp.SaveEWB(ID, W.ewayBillNo.ToString(), W.ewayBillDate, W.validUpto);
                        if (!string.IsNullOrEmpty(W.url))
                        {
                            string Https = "https://";
                            if (W.url.IndexOf(Https) < 0)
                                W.url = Https + W.url;
                            IsEwayPdf = await PDFPrinting.DownloadPDFAsync(W.url, EwayFileName);
                            if (IsEwayPdf)
                                EwayLink.Visibility = Visibility.Visible;
                        }
                    }
                    File.WriteAllText(FileName, W.Response);
                    string Message = W.status == "Success" ? "eWay Bill Generated.\n" : "Failed !\n";
                    if (!string.IsNullOrEmpty(W.message))
                        Message = Message + "\n" + W.message;
                    if (!string.IsNullOrEmpty(W.alert))
                        Message = Message + "\n" + W.alert;
                    if (IsEwayPdf)
                        Message = Message + "\nSaved eWay Bill to\n" + EwayFileName;
                    Message = Message + "\nSaved response to\n" + FileName + "\n\nView Response ?";
                    if (AlertBox.MessageBoxEx(Message, "Generate eWay Bill",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "Response JSON";
                        Txt.FileName = FileName;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            return Done;
        }

        /// <summary>
        /// Cancelling needs both a reason and remarks; if either is left empty, nothing is sent.
        /// </summary>
        private void Cancel_eWayBill(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure you want to cancel\nthe selected eWay Bill ?", "eWay Bill",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                int RegTrans = GetTrans();
                if (RegTrans > 0)
                {
                    GetInput("Reason for Cancel", "Remarks");
                    if (!string.IsNullOrEmpty(InputOne) && !string.IsNullOrEmpty(InputTwo))
                        CancelEwayAsync(RegTrans);
                }
            }
        }

        /// <summary>
        /// Refuses, with a shown message, a document that has no stored eWay Bill number.
        /// </summary>
        public async Task<bool> CancelEwayAsync(int ID)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    if (string.IsNullOrEmpty(D.EwbNo))
                        throw new DorlenoException("eWay Bill not available !!!");
                    if (eWayAPI == CommAPI.MILIndia)
                        Done = await MILCancelEwayAsync(ID, D);
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        /// <summary>
        /// The reason and remarks come from the InputOne and InputTwo values set by GetInput just
        /// before. On success the stored eWay number, date and validity are saved as empty.
        /// </summary>
        public async Task<bool> MILCancelEwayAsync(int ID, DocumentData D)
        {
            bool Done = false;
            Done = await GetEwayTokenAsync();
            if (Done)
            {
                mileWayCancel I = new mileWayCancel();
                I.access_token = mileWayBill.Token;
                I.userGstin = Settings.Global.eWaySubscriber;
                I.eway_bill_number = D.EwbNo;
                I.reason_of_cancel = InputOne;
                I.cancel_remark = InputTwo;
                mileWayBill W = new mileWayBill();
                Done = await W.CancelEwayAsync(I);
                if (Done)
                {
                    if (W.status == "Success")
                        JsonHelp.SaveEWB(ID, "", "", "");
                    File.WriteAllText(FileName, W.Response);
                    string Message = W.status == "Success" ? "eWay Bill Cancelled.\n" : "Failed !\n";
                    if (!string.IsNullOrEmpty(W.message))
                        Message = Message + "\n" + W.message;
                    Message = Message + "\nSaved response to\n" + FileName + "\n\nView Response ?";
                    if (AlertBox.MessageBoxEx(Message, "Cancel eWay Bill",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "Response JSON";
                        Txt.FileName = FileName;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            return Done;
        }

        /// <summary>
        /// GetTrans must run first here as well, because GetJsonFullPath uses the DocNumber it
        /// sets.
        /// </summary>
        private void GetEway_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure to you want to\ndownload eWay Bill ?", "eWay Bill",
                             MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                int RegTrans = GetTrans();
                if (RegTrans > 0)
                {
                    string FullPath = JsonHelp.GetJsonFullPath(DocNumber, this);
                    GetEwayAsync(RegTrans, FullPath);
                }
            }
        }

        /// <summary>
        /// Passes false explicitly, so only the stored eWay number is needed and not the full eWay
        /// data.
        /// </summary>
        public async Task<bool> GetEwayAsync(int ID, string FullPath)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID, false);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    if (string.IsNullOrEmpty(D.EwbNo))
                        throw new DorlenoException("eWay Bill not available !!!");
                    if (eWayAPI == CommAPI.MILIndia)
                        Done = await MILGetEwayAsync(ID, D, FullPath);
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        /// <summary>
        /// Saves the returned eWay details only when the status is "Success". Any non-empty status,
        /// successful or not, is added as its own line in the message.
        /// </summary>
        public async Task<bool> MILGetEwayAsync(int ID, DocumentData D, string FullPath)
        {
            bool Done = false;
            Done = await GetEwayTokenAsync();
            if (Done)
            {
                mileWayBill W = new mileWayBill();
                Done = await W.GetEwayAsync(D.EwbNo);
                if (Done)
                {
                    if (W.status == "Success")
                        JsonHelp.SaveEWB(ID, W.ewayBillNo.ToString(), W.ewayBillDate, W.validUpto);
                    File.WriteAllText(FullPath, W.Response);
                    string Message = W.status == "Success" ? "Downloaded eWay Bill.\n" : "Failed !\n";
                    if (!string.IsNullOrEmpty(W.message))
                        Message = Message + "\n" + W.message;
                    if (!string.IsNullOrEmpty(W.status))
                        Message = Message + "\nStatus : " + W.status;
                    Message = Message + "\nSaved response to\n" + FullPath + "\n\nView Response ?";
                    if (AlertBox.MessageBoxEx(Message, "Download eWay Bill",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "Response JSON";
                        Txt.FileName = FullPath;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            return Done;
        }

        private void Update_eWayBill(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure you want to update\nvehicle details of the selected eWay Bill ?", "eWay Bill",
                              MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                int RegTrans = GetTrans();
                if (RegTrans > 0)
                {
                    GetInput("Reason for Update", "Remarks");
                    if (!string.IsNullOrEmpty(InputOne) && !string.IsNullOrEmpty(InputTwo))
                        UpdateEwayAsync(RegTrans);
                }
            }
        }

        /// <summary>
        /// Refuses a document without an eWay number before any token is requested.
        /// </summary>
        public async Task<bool> UpdateEwayAsync(int ID)
        {
            bool Done = false;
            try
            {
                StartWait();
                DocumentData D = new DocumentData(ID);
                Done = await D.ReadDataAsync();
                if (Done)
                {
                    if (string.IsNullOrEmpty(D.EwbNo))
                        throw new DorlenoException("eWay Bill not available !!!");
                    if (eWayAPI == CommAPI.MILIndia)
                        Done = await MILUpdateEwayAsync(ID, D);
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
                TransCommGrid.RepositionRefresh();
            }
            return Done;
        }

        /// <summary>
        /// Vehicle data is filled from the document, and the reason code and reason come from
        /// GetInput. Unlike the generate path, a success saves no eWay fields and only downloads
        /// the updated PDF.
        /// </summary>
        public async Task<bool> MILUpdateEwayAsync(int ID, DocumentData D)
        {
            bool Done = false;
            bool IsEwayPdf = false;
            Done = await GetEwayTokenAsync();
            if (Done)
            {
                mileWayVehicle M = new mileWayVehicle();
                M.FillData(D);
                M.reason_code_for_vehicle_updation = InputOne;
                M.reason_for_vehicle_updation = InputTwo;
                mileWayBill W = new mileWayBill();
                Done = await W.EwayVehicleAsync(M);
                if (Done)
                {
                    if (W.status == "Success")
                    {
                        if (!string.IsNullOrEmpty(W.url))
                        {
                            string Https = "https://";
                            if (W.url.IndexOf(Https) < 0)
                                W.url = Https + W.url;
                            IsEwayPdf = await PDFPrinting.DownloadPDFAsync(W.url, EwayFileName);
                            if (IsEwayPdf)
                                EwayLink.Visibility = Visibility.Visible;
                        }
                    }
                    File.WriteAllText(FileName, W.Response);
                    string Message = W.status == "Success" ? "Vehicle details updated.\n" : "Failed !\n";
                    if (!string.IsNullOrEmpty(W.message))
                        Message = Message + "\n" + W.message;
                    if (IsEwayPdf)
                        Message = Message + "\nSaved eWay Bill to\n" + EwayFileName;
                    Message = Message + "\nSaved response to\n" + FileName + "\n\nView Response ?";
                    if (AlertBox.MessageBoxEx(Message, "Update Vehicle Details",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        TextPrintPreview Txt = new TextPrintPreview();
                        Txt.Title = "Response JSON";
                        Txt.FileName = FileName;
                        Txt.Owner = this;
                        Txt.ShowDialog();
                    }
                }
            }
            return Done;
        }

        private void Get_eWay_Token(object sender, RoutedEventArgs e)
        {
            Get_EwayTokenAsync();
        }

        /// <summary>
        /// Acts only for CommAPI.MILIndia. It gets a token and, when that works, ensures the data
        /// folder exists through Printer.CheckDataPath. It then writes the token to Token.TXT and
        /// shows it. The grid is not refreshed because no document changes.
        /// </summary>
        public async Task<bool> Get_EwayTokenAsync()
        {
            bool Done = false;
            try
            {
                StartWait();
                if (eWayAPI == CommAPI.MILIndia)
                {
                    Done = await GetEwayTokenAsync();
                    if (Done)
                    {
                        string F = Settings.Global.DataPath + "\\Token.TXT";
                        Printer.CheckDataPath();
                        File.WriteAllText(F, mileWayBill.Token);
                        AlertBox.MessageBoxEx("Access Token is\n" + mileWayBill.Token + "\n\nThis is saved to file\n" + F,
                                "Access Token", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                StopWait();
            }
            return Done;
        }
    }
}
