/*
 * Lists ONEX.TRANS rows whose TYPE is 'R' in a browse grid, filtered by a date range, an optional
 * location, a document type and a person. Window_Loaded sets the default dates and the document
 * list, then StartGrid defines the columns and attaches an SQLBrowse using the WHERE clause from
 * GetFilters. Refresh rebuilds that clause from the current controls and swaps it into the grid
 * under the single key FilterKey. The Location field, set by the location dialog or the context
 * menu, is read again on each rebuild. View opens the selected row's document using the hidden ID
 * and DOCUMENT columns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
    public partial class CustomerTransactions
    {
        /// <summary>
        /// Current location filter; 0 means all locations, because GetFilters adds a LOCATION
        /// condition only when this is above zero.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Highest document ID offered in the type list; Window_Loaded keeps only IDs above 3 up to
        /// this value.
        /// </summary>
        public int DocumentMax = 9;
        /// <summary>
        /// Key under which the grid holds this window's WHERE clause, so Refresh can remove it and
        /// add the new one in its place.
        /// </summary>
        public string FilterKey = "TRANSFILT";
        private List<Document> Documents;
        /// <summary>
        /// Set at the end of Window_Loaded, after StartGrid has been attempted; Refresh ignores
        /// clicks until then.
        /// </summary>
        public bool Started;

        public CustomerTransactions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without the change-location permission the location control is hidden, so neither
            // its dialog nor its context menu can change Location.
            if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                ChangeLocation.Visibility = Visibility.Hidden;

            HelpBox.ToolTip = Document.GetVisuals();
            From.OriginalDate = DateExtension.GetJustDate(((DateTime)Settings.StartDate).Date);
            DateTime NowDate = DateExtension.GetJustDate(DateTime.Now);
            // To defaults to today while today lies inside the period; otherwise it falls back to
            // the period end, so a past period shows its full range.
            if (NowDate >= Settings.StartDate && NowDate <= Settings.EndDate)
                To.OriginalDate = NowDate;
            else
                To.OriginalDate = DateExtension.GetJustDate(((DateTime)Settings.EndDate).Date);

            AddContextMenu();
            Documents = new List<Document>();
            // Only documents with IDs above 3 and up to DocumentMax are listed; with DocumentMax 9
            // the list holds at most six types, IDs 4 to 9.
            foreach (Document D in Settings.Documents)
            {
                if (D.ID > 3 && D.ID <= DocumentMax)
                    Documents.Add(D);
            }
            
            TTypes.ItemsSource = Documents;
            // Index 3 is the fourth listed document, which is ID 7 when IDs 4 to 9 are all present
            // and in order.
            TTypes.SelectedIndex = 3;
            // A failure building the grid is reported, but Started still becomes true and the
            // window stays open.
            try
            {
                StartGrid();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }

            Started = true;
            PushFocus();
        }

        public void PushFocus()
        {
            CustomerTransGrid.Focus();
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
        /// Asks for confirmation; answering No keeps the window open and returns focus to the grid.
        /// </summary>
        public void ExitWindow()
        {
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                Close();
            else
                PushFocus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location dialog seeded with the current Location through a shared ReturnValue
        /// that the dialog fills in; a cancelled dialog leaves Location and its label unchanged.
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
                SetLocation(RetValue);
        }

        /// <summary>
        /// Only stores the location and its name; the grid is not refiltered until Refresh runs
        /// GetFilters again.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Builds the right-click menu on the location control; each item's Tag tells Menu_Click
        /// which action to take.
        /// </summary>
        private void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter Converter = new System.Windows.Media.FontFamilyConverter();
            System.Windows.Controls.ContextMenu Menu = new System.Windows.Controls.ContextMenu();
            System.Windows.Controls.MenuItem MenuItem = new System.Windows.Controls.MenuItem();
            MenuItem.Header = "Select a Location";
            MenuItem.FontFamily = (System.Windows.Media.FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "Select";
            MenuItem.Click += Menu_Click;
            Menu.Items.Add(MenuItem);

            MenuItem = new System.Windows.Controls.MenuItem();
            MenuItem.Header = "Select All Locations";
            MenuItem.FontFamily = (System.Windows.Media.FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "All";
            MenuItem.Click += Menu_Click;
            Menu.Items.Add(MenuItem);
            ChangeLocation.ContextMenu = Menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" means all locations: Location 0 with the name "All"
            // drops the location condition from the next filter.
            if ((string)((System.Windows.Controls.MenuItem)sender).Tag == "Select")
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
        /// Defines every column first and only then attaches the data source and starts the grid. A
        /// column with a Function is filled by that SQL expression instead of a plain field. The
        /// hidden columns carry the sort key and the two keys that View_Click reads.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn ColumnData = new DGridColumn(DGridColumnType.TextBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.DateTime;
            ColumnData.Header = "Date";
            ColumnData.Footer = "";
            ColumnData.FieldName = "DATE";
            ColumnData.FormatString = Settings.Global.DateFormatString;
            CustomerTransGrid.Columns.Add(ColumnData);

            ColumnData = new DGridColumn(DGridColumnType.TextBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.String;
            ColumnData.Header = "Type";
            ColumnData.ToolTip = "Document Type";
            ColumnData.Footer = "";
            ColumnData.FieldName = "DTYPE";
            ColumnData.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
            CustomerTransGrid.Columns.Add(ColumnData);

            ColumnData = new DGridColumn(DGridColumnType.CheckBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.String;
            ColumnData.Header = "L";
            ColumnData.Footer = "";
            ColumnData.ToolTip = "Locked";
            ColumnData.FieldName = "LOCKED";
            // The checkbox is ticked only for the stored value "Y"; any other value shows it
            // unticked.
            ColumnData.GetBool = B => { return B == "Y" ? true : false; };
            ColumnData.HorizontalContentAlignment = HorizontalAlignment.Center;
            CustomerTransGrid.Columns.Add(ColumnData);

            ColumnData = new DGridColumn(DGridColumnType.TextBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.String;
            ColumnData.Header = "Number";
            ColumnData.Footer = "";
            ColumnData.FieldName = "NUMBER";
            CustomerTransGrid.Columns.Add(ColumnData);

            ColumnData = new DGridColumn(DGridColumnType.TextBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.String;
            ColumnData.Header = "Particulars";
            ColumnData.Footer = "";
            ColumnData.FieldName = "PART";
            ColumnData.Function = "ONEX.GETTRANSACCOUNT (ACCOUNT, MIXED) AS PART";
            CustomerTransGrid.Columns.Add(ColumnData);

            ColumnData = new DGridColumn(DGridColumnType.TextBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.Decimal;
            ColumnData.Header = "Amount";
            ColumnData.Footer = "";
            ColumnData.FieldName = "AMOUNT";
            ColumnData.FormatString = Settings.Global.NumberFormat;
            ColumnData.HorizontalContentAlignment = HorizontalAlignment.Right;
            CustomerTransGrid.Columns.Add(ColumnData);

            ColumnData = new DGridColumn(DGridColumnType.TextBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.String;
            ColumnData.Header = "Name";
            ColumnData.Footer = "";
            ColumnData.FieldName = "CUSTOMER";
            ColumnData.Function = "ONEX.GETTRANSNAME(ID) AS CUSTOMER";
            CustomerTransGrid.Columns.Add(ColumnData);

            ColumnData = new DGridColumn(DGridColumnType.TextBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.String;
            ColumnData.Header = "SORT";
            ColumnData.Footer = "";
            ColumnData.FieldName = "TRANSORT";
            // Rows are ordered by the hidden TRANSORT, the same field that GetFilters compares
            // against the date range.
            ColumnData.IsSortColumn = true;
            ColumnData.Hidden = true;
            CustomerTransGrid.Columns.Add(ColumnData);

            ColumnData = new DGridColumn(DGridColumnType.TextBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.Integer;
            ColumnData.Header = "D";
            ColumnData.Footer = "";
            ColumnData.FieldName = "DOCUMENT";
            ColumnData.Hidden = true;
            ColumnData.HorizontalContentAlignment = HorizontalAlignment.Right;
            CustomerTransGrid.Columns.Add(ColumnData);

            ColumnData = new DGridColumn(DGridColumnType.TextBox, CustomerTransGrid);
            ColumnData.DataType = DGridDataType.Integer;
            ColumnData.Header = "ID";
            ColumnData.Footer = "";
            ColumnData.FieldName = "ID";
            // ID is the row key; View_Click reads it together with DOCUMENT to open the
            // transaction.
            ColumnData.IsPrimaryKey = true;
            ColumnData.Hidden = true;
            ColumnData.HorizontalContentAlignment = HorizontalAlignment.Right;
            CustomerTransGrid.Columns.Add(ColumnData);
            // The date lookup inside GetFilters needs From and To, which Window_Loaded sets before
            // calling StartGrid.
            Dictionary<string, string> Filter = GetFilters();
            CustomerTransGrid.BrowseData = new SQLBrowse(CustomerTransGrid, ConnectionString.Database, "ONEX.TRANS", null, Filter);
            CustomerTransGrid.Start();
        }

        /// <summary>
        /// Builds the WHERE clause for the grid. Each date becomes a TRANSORT key through one call
        /// to the database function ONEX.GETDATESORT, both on a single connection that the finally
        /// block closes. If either lookup fails, the error is shown and an empty dictionary is
        /// returned, which Refresh treats as no new filter.
        /// </summary>
        public Dictionary<string, string> GetFilters()
        {
            string DateFrom = "";
            string DateTo = "";
            bool Success = false;
            Dictionary<string, string> Filters = new Dictionary<string, string>();
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command1 = new SqlCommand("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                Command1.Parameters.AddWithValue("@DATE", From.Date);
                DateFrom = (string)Command1.ExecuteScalar();
                // The upper key comes from the day after To and is compared with <, so the whole
                // To day is included: From 1 April and To 30 April give the keys for 1 April and 1
                // May.
                Command1.Parameters[0].Value = ((DateTime)To.Date).Date.AddDays(1);
                DateTo = (string)Command1.ExecuteScalar();
                Success = true;
            }
            catch (Exception e)
            {
                Success = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (Success)
            {
                StringBuilder Builder = new StringBuilder("TYPE = 'R' AND TRANSORT >= '" + DateFrom + "' AND TRANSORT < '" + DateTo + "'");
                // Location 0 adds no location condition.
                if (Location > 0)
                    Builder.Append(" AND LOCATION = " + Location);

                // A document ID of 0 adds no document condition; any other selection restricts
                // rows to that document type.
                if (((Document)TTypes.SelectedValue).ID != 0)
                    Builder.Append(" AND DOCUMENT = " + ((Document)TTypes.SelectedValue).ID);

                // A People.ID of 0 leaves the person unrestricted.
                if (People.ID != 0)
                    Builder.Append(" AND PEOPLE = " + People.ID);

                Filters.Add(FilterKey, Builder.ToString());
            }
            
            return Filters;
        }

        /// <summary>
        /// Replaces the grid's filter under FilterKey and reloads. When GetFilters fails, the
        /// previous filter and rows stay as they were.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Dictionary<string, string> Filters = GetFilters();
                if (Filters.Count > 0)
                {
                    CustomerTransGrid.RemoveWhere(FilterKey, true);
                    CustomerTransGrid.AddWhere(FilterKey, Filters[FilterKey]);
                    CustomerTransGrid.Reset();
                }
            }
            PushFocus();
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // On an empty grid nothing opens and only focus is restored.
            if (CustomerTransGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    int DocumentID = 0;
                    DocumentClass TDocumentClass = DocumentClass.Regular;
                    // Both hidden keys must be readable from the current row; a missing one throws
                    // DataReadError, which the catch below shows.
                    FieldValue FValue = CustomerTransGrid.GetCurrentFieldValue("ID");
                    if (FValue.Present)
                        ID = (int)FValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    FValue = CustomerTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FValue.Present)
                        DocumentID = (int)FValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // The viewer opens only when both IDs are positive; zero or negative values
                    // are skipped without a message.
                    if (ID > 0 && DocumentID > 0)
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), TDocumentClass, ID, this, true);
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }
            PushFocus();
        }
    }
}
