/*
 * A WPF window that shows a per-salesman or per-route summary of documents over a date range, with
 * drill-down windows for the selected row. On load it fills the document-type list, copies the
 * period from Params, builds the SATransactionsSQL helper, calls its CreateTable and then builds
 * the grid columns bound to the "ONEX." + Params.Report source. Refresh copies the controls back
 * into Params through SetParams, runs SQL.GetTransactions and resets the grid. The Transactions
 * and Goods buttons copy the current row's SAID and NAME into SQL.Params and hand the same SQL
 * object to the SATransactions or SAGoods window. Params must be assigned before the window loads.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.Salesman
{
    public partial class SAReport : Window
    {
        /// <summary>
        /// Supplied by the caller before showing the window; Window_Loaded reads Caption, Type,
        /// From, To and Location from it, and StartGrid reads Report.
        /// </summary>
        public SAParam Params;
        /// <summary>
        /// Built once in Window_Loaded from Params and then passed as-is to the SATransactions and
        /// SAGoods windows.
        /// </summary>
        public SATransactionsSQL SQL;
        /// <summary>
        /// The document types offered in the TTypes list, filtered from Settings.Documents on load.
        /// </summary>
        public ObservableCollection<Document> Documents;

        public SAReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Users without the ChangeLocation permission never see the location selector, so they
            // keep the location already in Params.
            if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                ChangeLocation.Visibility = Visibility.Collapsed;

            this.Title = Params.Caption;
            // Report type "S" uses the salesman settings icon. Every other type uses the route icon.
            IBox.SettingsIconType = Params.Type == "S" ? SettingsIconType.Salesman : SettingsIconType.Route;

            Documents = new ObservableCollection<Document>();

            // Keeps only documents with IDs 5 through 11 (strictly greater than 3 and less than
            // 12), in the order Settings.Documents gives them.
            foreach (Document D in Settings.Documents)
                if (D.ID > 3 && D.ID < 12)
                    Documents.Add(D);

            TTypes.ItemsSource = Documents;
            // Selects the fourth entry of the filtered list; if Settings.Documents holds IDs 4 to
            // 11 in order, that is ID 7.
            TTypes.SelectedIndex = 3;

            From.OriginalDate = Params.From;
            To.OriginalDate = Params.To;

            AddContextMenu();

            // Created before the try block so the handlers have an SQL object even when the table
            // or grid setup below fails.
            SQL = new SATransactionsSQL(Params);

            SqlConnection Cnn = null;

            try
            {
                // CreateTable must succeed before StartGrid, because the grid browses the report
                // source as soon as it starts.
                Cnn = ConnectionString.GetConnection();
                SQL.CreateTable(Cnn);
                StartGrid();
            }
            catch (Exception Ex)
            {
                // On failure the top panel is disabled, so no report can be run against a table
                // that was not created.
                TopPanel.IsEnabled = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // Runs on success and failure alike; Cnn is still null here if GetConnection
                // threw.
                ConnectionString.CloseConnection(Cnn);
            }
        }

        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        //------------------------------------------------------------------------------

        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();

            Dorleno.Locations.LocationSelection Selection = new Dorleno.Locations.LocationSelection();

            // Seeds the dialog with the current location; the dialog returns its choice through
            // the same ReturnValue object.
            R.ID = Params.Location;

            Selection.RetParams = R;
            Selection.Owner = this;
            Selection.ShowDialog();

            // A cancelled dialog leaves Params and the displayed name unchanged.
            if (!R.Cancelled)
                SetLocation(R);
        }

        //------------------------------------------------------------------------------

        public void SetLocation(ReturnValue R)
        {
            // Params.Location is set only here, not in SetParams, so the location survives each
            // refresh.
            Params.Location = R.ID;
            LocationName.Text = R.Name;
            Params.LocationName = R.Name;
        }

        //------------------------------------------------------------------------------

        private void AddContextMenu()
        {
            // Both menu items use the application-wide font from CommonProperties, converted from
            // its string form.
            FontFamilyConverter FFC = new FontFamilyConverter();


            ContextMenu ChangeLocMenu = new ContextMenu();

            MenuItem Item = new MenuItem();

            Item.Header = "Select a Location";
            Item.FontFamily = (FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            // The Tag tells Menu_Click which item was clicked: "Select" opens the dialog and "All"
            // resets the location.
            Item.Tag = "Select";
            Item.Click += Menu_Click;

            ChangeLocMenu.Items.Add(Item);

            Item = new MenuItem();

            Item.Header = "Select All Locations";
            Item.FontFamily = (FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "All";
            Item.Click += Menu_Click;

            ChangeLocMenu.Items.Add(Item);

            ChangeLocation.ContextMenu = ChangeLocMenu;
            ChangeLocation.ToolTip = "Select Location."
                   + "\nTo display a menu of options right click here.";

        }

        //------------------------------------------------------------------------------

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" falls through to the all-locations branch.
            if (((MenuItem)sender).Tag as string == "Select")
                GetLocation();
            else
            {
                ReturnValue R = new ReturnValue();

                // ID 0 with the name "All" is what the "Select All Locations" item stores in
                // Params.
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }

        //------------------------------------------------------------------------------

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        //------------------------------------------------------------------------------

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        //------------------------------------------------------------------------------

        public void ConfirmClosing()
        {
            // Yes closes the window; No returns focus to the grid so keyboard use can continue.
            if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                this.Close();
            else
                PushFocus();
        }

        //------------------------------------------------------------------------------

        public void PushFocus()
        {
            SAGrid.Focus();
        }

        //--------------------------------------------------------------------------

        private void Filter_Documents(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This local Params shadows the window's Params field, so the field is reached
                // through this.Params below.
                PropertyParams Params = new PropertyParams("Items", this.Params.InputXML);

                Dorleno.PropertySystem.GetProperty Wnd =
                    new PropertySystem.GetProperty();

                Wnd.IOParams = Params;

                Wnd.Owner = this;
                Wnd.ShowDialog();

                // The dialog's output is kept as the next input, so reopening the filter shows the
                // previous selection.
                this.Params.InputXML = Params.OutputXML;

                // FilterProperties holds the same XML without its outer wrapper and trimmed; for
                // example "<Properties><P/></Properties>" becomes "<P/>".
                this.Params.FilterProperties = Params.OutputXML;
                this.Params.FilterProperties = this.Params.FilterProperties.Replace("<Properties>", "");
                this.Params.FilterProperties = this.Params.FilterProperties.Replace("</Properties>", "");
                this.Params.FilterProperties = this.Params.FilterProperties.Trim();
            }
            catch (Exception Ex)
            {
                // On any error both the input and the filter are cleared, so no half-applied
                // filter remains.
                this.Params.InputXML = "";
                this.Params.FilterProperties = "";
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        //--------------------------------------------------------------------------

        public void SetParams()
        {
            // Copies the current state of the controls into Params; the report and drill-down
            // actions each call this before they read Params.
            Params.Document = (Document)TTypes.SelectedValue;

            // Dates are reduced to their date part, so the period covers whole days.
            Params.From = From.Date.Value.Date.GetJustDate();
            Params.To = To.Date.Value.Date.GetJustDate();
            Params.LocationName = LocationName.Text;

            Params.Salesman = Salesman.ID;
            Params.SalesmanName = Salesman.EntityName;

            Params.Consultant = Consultant.ID;
            Params.ConsultantName = Consultant.EntityName;
        }

        //------------------------------------------------------------------------------

        public async Task<bool> GetReportAsync()
        {
            // Success is returned to the caller; the grid reset below runs whether the query
            // succeeded or not.
            bool Success = false;

            // Every control that can start another query is disabled until the finally block
            // re-enables it, so only one query runs at a time.
            TopPanel.IsEnabled = false;
            TButton.IsEnabled = false;
            IButton.IsEnabled = false;
            Packing.IsEnabled = false;
            Batch.IsEnabled = false;

            Wait.StartWait();

            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;

            try
            {
                SetParams();

                // Checked after SetParams because the dates come from the controls; equal dates
                // are allowed and give a one-day period.
                if (Params.From > Params.To)
                    throw new DorlenoException("Invalid Period !");

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("", Connection);
                // A timeout of 0 lets the command run with no time limit, since report queries may
                // be long.
                Command.CommandTimeout = 0;

                // The command starts with empty text and SQL.GetTransactions works with it on the
                // open connection.
                await SQL.GetTransactions(Command);

                Success = true;
            }
            catch (Exception Ex)
            {
                Success = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                TButton.IsEnabled = true;
                IButton.IsEnabled = true;
                Packing.IsEnabled = true;
                Batch.IsEnabled = true;
            }

            // Reset reloads the grid from the report source, and Updated shows when this refresh
            // happened.
            SAGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            PushFocus();

            return Success;
        }

        //------------------------------------------------------------------------------

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited; GetReportAsync catches and shows its own errors.
            GetReportAsync();
        }

        //------------------------------------------------------------------------------

        public void StartGrid()
        {
            // Builds every column; the FieldName values must match the column names that the
            // report source returns.
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, SAGrid);

            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            // FillGrid lets the name column take up the spare width.
            Col.FillGrid = true;

            SAGrid.Columns.Add(Col);

            //-------------------------------

            Col = new DGridColumn(DGridColumnType.TextBox, SAGrid);

            Col.DataType = DGridDataType.Integer;
            Col.Header = "#";
            Col.ToolTip = "Number of Documents";
            Col.Footer = "";
            Col.FieldName = "DOCS";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;

            SAGrid.Columns.Add(Col);

            //-------------------------------

            Col = new DGridColumn(DGridColumnType.TextBox, SAGrid);

            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Amount";
            Col.Footer = "";
            Col.FieldName = "AMOUNT";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;

            SAGrid.Columns.Add(Col);

            //-------------------------------

            Col = new DGridColumn(DGridColumnType.TextBox, SAGrid);

            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Discount";
            Col.Footer = "";
            Col.FieldName = "DPOSTED";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;

            SAGrid.Columns.Add(Col);

            //-------------------------------

            Col = new DGridColumn(DGridColumnType.TextBox, SAGrid);

            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Taxable";
            Col.Footer = "";
            Col.FieldName = "TAXABLE";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;

            SAGrid.Columns.Add(Col);

            //-------------------------------

            foreach (TaxType T in Settings.TaxSystem.TaxTypes)
            {
                // One decimal column per tax type, named "T" plus the type ID; for example tax
                // type 2 reads field "T2" and shows the type's ShortName as its header.
                string Field = "T" + T.ID.ToString();

                Col = new DGridColumn(DGridColumnType.TextBox, SAGrid);

                Col.DataType = DGridDataType.Decimal;
                Col.Header = T.ShortName;
                Col.Footer = "";
                Col.FieldName = Field;
                Col.FormatString = Settings.Global.NumberFormat;
                Col.CoerceDecimal = Utility.CoerceDecimal;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;

                SAGrid.Columns.Add(Col);
            }

            //-------------------------------

            Col = new DGridColumn(DGridColumnType.TextBox, SAGrid);

            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Net";
            Col.Footer = "";
            Col.FieldName = "NET";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;

            SAGrid.Columns.Add(Col);


            //-------------------------------
            Col = new DGridColumn(DGridColumnType.TextBox, SAGrid);

            Col.DataType = DGridDataType.Integer;
            Col.Header = "SAID";
            Col.Footer = "";
            Col.FieldName = "SAID";
            // Hidden, but the Transactions and Goods handlers read it from the current row to pick
            // the drill-down target.
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;

            SAGrid.Columns.Add(Col);
            //-------------------------------

            Col = new DGridColumn(DGridColumnType.TextBox, SAGrid);

            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // The hidden ID is the grid's primary key, which identifies each row.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;

            SAGrid.Columns.Add(Col);

            // Columns must all be added before BrowseData is set and Start is called.
            SAGrid.BrowseData = new SQLBrowse(SAGrid, ConnectionString.Database, "ONEX." + Params.Report);

            SAGrid.Start();
        }

        //------------------------------------------------------------------------------
        
        private void Transactions_Click(object sender, RoutedEventArgs e)
        {
            // Nothing opens unless the window validates and the grid has a current row to read.
            if (this.IsValid() && SAGrid.HasRows())
            {
                try
                {
                    SetParams();

                    FieldValue V = SAGrid.GetCurrentFieldValue("SAID");

                    // A missing SAID or NAME in the current row raises DataReadError, which is
                    // shown by the catch below.
                    if (V.Present)
                        SQL.Params.SAID = (int)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    V = SAGrid.GetCurrentFieldValue("NAME");

                    if (V.Present)
                        SQL.Params.SAName = (string)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    SATransactions Wnd = new SATransactions();

                    // The detail window gets the same SQL object, which now carries the selected
                    // SAID and SAName.
                    Wnd.SQL = SQL;
                    Wnd.Owner = this;
                    Wnd.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            // Focus returns to the grid whether the window opened, failed or was skipped.
            PushFocus();
        }

        //------------------------------------------------------------------------------
        
        private void Goods_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && SAGrid.HasRows())
            {
                try
                {
                    SetParams();

                    // Checkbox states that are null count as unchecked.
                    Params.IsSum = Packing.IsChecked.GetValueOrDefault() ? true : false;
                    Params.IsBatch = Batch.IsChecked.GetValueOrDefault() ? true : false;

                    FieldValue V = SAGrid.GetCurrentFieldValue("SAID");

                    if (V.Present)
                        SQL.Params.SAID = (int)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    V = SAGrid.GetCurrentFieldValue("NAME");

                    if (V.Present)
                        SQL.Params.SAName = (string)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Not awaited: this handler's PushFocus runs as soon as the query starts
                    // waiting, and GetGoodsReportAsync handles its own errors and opens the goods
                    // window later.
                    GetGoodsReportAsync();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            PushFocus();
        }

        //------------------------------------------------------------------------------

        public async Task<bool> GetGoodsReportAsync()
        {
            bool Success = false;

            TopPanel.IsEnabled = false;
            TButton.IsEnabled = false;
            IButton.IsEnabled = false;
            Packing.IsEnabled = false;
            Batch.IsEnabled = false;

            Wait.StartWait();

            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;

            try
            {
                // This method does not call SetParams; it relies on Goods_Click having already
                // filled Params and SQL.Params.
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("", Connection);
                Command.CommandTimeout = 0;

                // FillGoodsReport runs with no command timeout, under the same control lockout as
                // GetReportAsync.
                await SQL.FillGoodsReport(Command);

                Success = true;
            }
            catch (Exception Ex)
            {
                Success = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                TButton.IsEnabled = true;
                IButton.IsEnabled = true;
                Packing.IsEnabled = true;
                Batch.IsEnabled = true;
            }

            // The goods window opens only after a successful fill; failures were already shown in
            // the catch above.
            if (Success)
            {
                try
                {
                    SAGoods Wnd = new SAGoods();

                    Wnd.SQL = SQL;
                    Wnd.Owner = this;
                    Wnd.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            // Returns focus to the grid after the goods window closes or the fill fails.
            PushFocus();
            return Success;
        }
    }
}
