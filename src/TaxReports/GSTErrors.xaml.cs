/*
 * Reports documents that break tax rules over a chosen period, such as invalid tax IDs, wrong
 * supply types, misplaced tax amounts, missing invoice references and HSN rate mismatches. Refresh
 * copies the ticked checks and the chosen state into fields, then BuildTaxMatrixAsync fills a
 * report table in the database and loads the chosen document type's lines into TM. BuildReport
 * then runs on a worker thread, splits TM into runs of lines that share a TRANS, and passes each
 * run to CheckError. CheckError adds a row to T, the grid's source, for each failing document;
 * that row keeps the run's TM row range, which Detail, View and Edit later read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Media = System.Windows.Media;
namespace Dorleno.TaxReports
{
    /// <summary>
    /// Interaction logic for GSTErrors.xaml
    /// </summary>
    public partial class GSTErrors : Window
    {
        public GSTErrors()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// State captured at Refresh. A line whose STATE equals it must use the intrastate supply
        /// type, and any other home-country state must use interstate.
        /// </summary>
        private int StateId;
        /// <summary>
        /// The Is* flags copy the check boxes at Refresh, so CheckError, which runs on a worker
        /// thread, reads these fields and never touches the WPF controls.
        /// </summary>
        private bool IsGSTIN;
        private bool IsSupplyType;
        private bool IsRegistered;
        private bool IsComponent;
        private bool IsReference;
        private bool IsHSN;
        private bool IsHSNTax;
        private bool IsGoodsTax;
        private bool IsGSTLimit;
        /// <summary>
        /// Location ID passed to TaxMatrix.BuildTaxMatrixAsync; 0 stands for "All", as set by
        /// Menu_Click and State_Changed.
        /// </summary>
        public int Location;
        /// <summary>
        /// Name of the database report table that TaxMatrix.BuildTaxMatrixAsync fills and that the
        /// SELECT in BuildTaxMatrixAsync reads back under the ONEX schema.
        /// </summary>
        private string TableName = Utility.GetReportTableName("A");
        /// <summary>
        /// Result table bound to the grid: one row per failing document, built with the columns of
        /// BuildTable.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Raw tax matrix lines, ordered by TRANSORT, TRANS and SNO, plus an empty LERROR column
        /// that CheckError fills per line; T's STARTROW and ENDROW index into this table.
        /// </summary>
        private DataTable TM;
        /// <summary>
        /// Source of the tax types that apply to a supply type and direction, used by the component
        /// check.
        /// </summary>
        private TaxTypeSet TTS;
        /// <summary>
        /// Becomes true at the end of Window_Loaded, even when grid setup failed.
        /// </summary>
        public bool Started = false;


        /// <summary>
        /// Sets captions from the country settings and document names, picks the default period,
        /// then builds T and the grid; no data is loaded until Refresh.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Settings.Country.TaxSystem + " " + Title;
            HelpBox.ToolTip = Document.GetVisuals();
            AddContextMenu();
            SetPeriod();
            SUI.Content = Document.GetDocument(SUI.Name).Name;
            DNI.Content = Document.GetDocument(DNI.Name).Name;
            CNI.Content = Document.GetDocument(CNI.Name).Name;
            SUO.Content = Document.GetDocument(SUO.Name).Name;
            DNO.Content = Document.GetDocument(DNO.Name).Name;
            CNO.Content = Document.GetDocument(CNO.Name).Name;
            GSTIN.Content = Settings.Country.TINName;
            Component.Content = Settings.Country.TaxSystem + " Components";
            HSNTax.Content = Settings.Country.TaxSystem + " Rate of HSN Code/SAC";
            GoodsTax.Content = Settings.Country.TaxSystem + " Rate of Goods or Service";
            GSTLimit.Content = Settings.Global.TaxSystem + " within Tolerable Difference";
            TTS = new TaxTypeSet();
            try
            {
                // BuildTable must run before StartGrid, because StartGrid binds the grid to T; if
                // either fails the window is invalidated rather than left half built.
                this.BuildTable();
                this.StartGrid();
            }
            catch (Exception)
            {
                this.Invalidate();
            }

            Started = true;
        }

        /// <summary>
        /// Sets From and To to one whole calendar month. The current date is first clamped into the
        /// StartAllDate to EndAllDate range, and the month before that date is chosen. For example,
        /// on the 15th the back loop moves 15 days to the last day of the prior month, and From
        /// becomes the 1st of that month.
        /// </summary>
        public void SetPeriod()
        {
            int t = 0;
            DateTime j = DateExtension.GetJustDate(DateTime.Now);
            if (j > Settings.EndAllDate.Value)
            {
                j = Settings.EndAllDate.Value;
            }

            // If today is before the data starts, move to StartAllDate and then forward to the
            // first day of the next month, so the back step below lands on the last day of
            // StartAllDate's own month.
            if (j < Settings.StartAllDate.Value)
            {
                j = Settings.StartAllDate.Value;
                t = j.Month;
                while (t == j.Month)
                {
                    j = j.AddDays(1);
                }
            }

            // Step back one day at a time until the month changes, which reaches the last day of
            // the previous month.
            t = j.Month;
            while (t == j.Month)
            {
                j = j.AddDays(-1);
            }

            To.OriginalDate = j;
            From.OriginalDate = new DateTime(j.Year, j.Month, 1);
        }

        /// <summary>
        /// Returns the document ID of the checked document option. The checks run in a fixed order,
        /// so if more than one is checked the last one in that order wins; with none checked the
        /// result is 0 and the query in BuildTaxMatrixAsync matches DOCUMENT = 0.
        /// </summary>
        public int GetDocument()
        {
            int Doc = 0;
            if (SUI.IsChecked.GetValueOrDefault())
                Doc = Document.GetDocument(SUI.Name).ID;
            if (DNI.IsChecked.GetValueOrDefault())
                Doc = Document.GetDocument(DNI.Name).ID;
            if (CNI.IsChecked.GetValueOrDefault())
                Doc = Document.GetDocument(CNI.Name).ID;
            if (SUO.IsChecked.GetValueOrDefault())
                Doc = Document.GetDocument(SUO.Name).ID;
            if (DNO.IsChecked.GetValueOrDefault())
                Doc = Document.GetDocument(DNO.Name).ID;
            if (CNO.IsChecked.GetValueOrDefault())
                Doc = Document.GetDocument(CNO.Name).ID;
            return Doc;
        }

        /// <summary>
        /// Defines T's schema. TRANS, DOCUMENT, STARTROW and ENDROW get no grid column but are read
        /// back from the current row by View, Detail and Edit.
        /// </summary>
        public void BuildTable()
        {
            this.T = new DataTable();
            DataColumn C = new DataColumn("TRANS", typeof(int));
            this.T.Columns.Add(C);
            C = new DataColumn("DOCUMENT", typeof(int));
            this.T.Columns.Add(C);
            C = new DataColumn("DATE", typeof(DateTime));
            this.T.Columns.Add(C);
            C = new DataColumn("DTYPE", typeof(string));
            this.T.Columns.Add(C);
            C = new DataColumn("LOCKED", typeof(string));
            this.T.Columns.Add(C);
            C = new DataColumn("NUMBER", typeof(string));
            this.T.Columns.Add(C);
            C = new DataColumn("PARTY", typeof(string));
            this.T.Columns.Add(C);
            C = new DataColumn("AMOUNT", typeof(decimal));
            this.T.Columns.Add(C);
            C = new DataColumn("ERROR", typeof(string));
            this.T.Columns.Add(C);
            // STARTROW and ENDROW hold the inclusive range of TM rows that make up the document,
            // which lets Detail_Click list its lines.
            C = new DataColumn("STARTROW", typeof(int));
            this.T.Columns.Add(C);
            C = new DataColumn("ENDROW", typeof(int));
            this.T.Columns.Add(C);
        }

        public void PushFocus()
        {
            this.GSTErrorGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.ExitWindow();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.ExitWindow();
        }

        /// <summary>
        /// Closes only after a Yes answer; otherwise focus returns to the grid.
        /// </summary>
        public void ExitWindow()
        {
            if (AlertBox.MessageBoxEx(this.Title + "\nAre you sure you want to exit !", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.Close();
                return;
            }

            PushFocus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            this.GetLocation();
        }

        /// <summary>
        /// Opens the location picker with the current Location preselected. A pick is kept only
        /// when its state matches the State control; a pick from another state is refused with a
        /// message, and Location stays unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();
            Locations.LocationSelection D = new Locations.LocationSelection();
            R.ID = this.Location;
            D.RetParams = R;
            D.Owner = this;
            D.ShowDialog();
            if (!R.Cancelled)
            {
                if (R.StateId == this.State.ID)
                {
                    this.SetLocation(R);
                    return;
                }
                else
                {
                    MessageBox.Show("Location : " + R.Name + " [ " + R.StateName + " ]\n" + Settings.Global.StateType + " : " + this.State.EntityName + ".\n\nCan not select this Location !", "Location", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
        }

        /// <summary>
        /// Stores the ID that the next Refresh passes to the tax matrix build and shows the name.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            this.Location = R.ID;
            this.LocationName.Text = R.Name;
        }

        /// <summary>
        /// Gives the location control a right click menu. Each item's Tag tells Menu_Click what to
        /// do: "Select" opens the picker and any other tag resets to All.
        /// </summary>
        private void AddContextMenu()
        {
            Media.FontFamilyConverter fc = new Media.FontFamilyConverter();
            ContextMenu CM = new ContextMenu();
            MenuItem MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (Media.FontFamily)fc.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += new RoutedEventHandler(this.Menu_Click);
            CM.Items.Add(MI);
            MI = new MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (Media.FontFamily)fc.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "All";
            MI.Click += new RoutedEventHandler(this.Menu_Click);
            CM.Items.Add(MI);
            this.ChangeLocation.ContextMenu = CM;
            this.ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        /// <summary>
        /// A non-"Select" tag resets the location to ID 0, named "All".
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                this.GetLocation();
                return;
            }

            ReturnValue R = new ReturnValue();
            R.ID = 0;
            R.Name = "All";
            this.SetLocation(R);
        }

        /// <summary>
        /// A new state resets the location to All, because the location chosen before may belong to
        /// the old state, which GetLocation would refuse.
        /// </summary>
        private void State_Changed(object sender, RoutedEventArgs e)
        {
            ReturnValue R = new ReturnValue();
            R.ID = 0;
            R.Name = "All";
            this.SetLocation(R);
        }

        /// <summary>
        /// Adds the visible grid columns in display order, each bound to a T column through
        /// FieldName, and then attaches T as the browse data.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, this.GSTErrorGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.Footer = "";
            C.FieldName = "DATE";
            C.FormatString = Settings.Global.DateFormatString;
            this.GSTErrorGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, this.GSTErrorGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Type";
            C.ToolTip = "Document Type";
            C.Footer = "";
            C.FieldName = "DTYPE";
            this.GSTErrorGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, this.GSTErrorGrid);
            C.DataType = DGridDataType.String;
            C.Header = "L";
            C.Footer = "";
            C.ToolTip = "Locked";
            C.FieldName = "LOCKED";
            // LOCKED holds "Y" or another string; only "Y" shows as a ticked box.
            C.GetBool = delegate (string b)
            {
                return (b == "Y" ? true : false);
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.GSTErrorGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, this.GSTErrorGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = "";
            C.FieldName = "NUMBER";
            this.GSTErrorGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, this.GSTErrorGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "";
            C.FieldName = "PARTY";
            this.GSTErrorGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, this.GSTErrorGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.GSTErrorGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, this.GSTErrorGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Error or Aberration";
            C.Footer = "";
            C.FieldName = "ERROR";
            C.FillGrid = true;
            C.DGridColumnProperties = new DGridCellProperties();
            // Error texts are shown in orange red italics so they stand apart from the document
            // data.
            C.DGridColumnProperties.Foreground = Media.Brushes.OrangeRed;
            C.DGridColumnProperties.IsItalic = true;
            this.GSTErrorGrid.Columns.Add(C);

            // The grid browses T itself, so BuildReport refills the same table object and
            // BuildTaxMatrixAsync calls Reset to show the new rows.
            this.GSTErrorGrid.BrowseData = new BrowseTable(this.GSTErrorGrid, T);
            this.GSTErrorGrid.Start();
        }

        /// <summary>
        /// Rebuilds the report. The panels are disabled and the wait indicator shown for the whole
        /// run, and the finally block restores them whatever happens. The period is checked first,
        /// then the server fills TableName and the chosen document's lines are read into TM.
        /// BuildReport runs off the UI thread, and any exception is shown as an error and returns
        /// false.
        /// </summary>
        public async Task<bool> BuildTaxMatrixAsync()
        {
            bool Success = false;
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;

            try
            {
                // Date
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw new DorlenoException("Invalid Period !");
                }
                Connection = await ConnectionString.GetConnectionAsync();
                 Success = await TaxMatrix.BuildTaxMatrixAsync(StateId, Location, From.Date.Value.Date, To.Date.Value.Date, Connection, TableName);

                // Success is reset so that a failure in loading TM or in drawing leaves it false.
                if (Success)
                {
                    Success = false;
                    SqlDataAdapter Adapter = new SqlDataAdapter();
                    // LERROR starts as an empty string on every line, so Detail_Click shows no
                    // text for lines that passed, and CheckError writes a message only for failing
                    // lines.
                    SqlCommand Command = new SqlCommand("SELECT T.*, '' AS LERROR FROM ONEX." + TableName + " AS T WHERE T.DOCUMENT = " + GetDocument().ToString() + " ORDER BY T.TRANSORT, T.TRANS, T.SNO;", Connection);
                    Command.CommandTimeout = 0;
                    Adapter.SelectCommand = Command;
                    this.TM = await AsyncSQL.GetTable(Adapter);
                    Success = await this.DrawReportAsync();
                }
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // The connection is closed here on every path, including the invalid period case,
                // where Connection is still null.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            // The grid is reset and the time stamp updated only after a full success, so a failed
            // run leaves the last status text.
            if (Success)
            {
                GSTErrorGrid.Reset();
                StatusBox.Text = Utility.GetUpdatedTime();
            }
            PushFocus();
            return Success;
        }

        /// <summary>
        /// Runs BuildReport on a thread pool thread; it touches only T, TM and the fields copied at
        /// Refresh, not WPF controls.
        /// </summary>
        public Task<bool> DrawReportAsync()
        {
            return Task.Run<bool>(delegate ()
            {
                return this.BuildReport();
            });
        }

        /// <summary>
        /// Splits TM into documents. It relies on the ORDER BY, which keeps the lines of one TRANS
        /// together: a new TRANS value closes the current run and CheckError checks it. For
        /// example, TRANS values 5,5,7,7,7 give CheckError(0,1), then CheckError(2,4) after the
        /// loop.
        /// </summary>
        public bool BuildReport()
        {
            this.T.Rows.Clear();
            int StartRow = 0;
            int EndRow = StartRow;
            int RowCount = this.TM.Rows.Count;
            // With no rows the loop never runs and the RowCount check below skips the final
            // CheckError, so T stays empty.
            int LastTransaction = RowCount > 0 ? (int)TM.Rows[0]["TRANS"] : 0;
            for (int Rows = 0; Rows < RowCount; Rows++)
            {
                // A change of TRANS means the previous run of rows is complete.
                if ((int)TM.Rows[Rows]["TRANS"] != LastTransaction)
                {
                    this.CheckError(StartRow, EndRow);
                    StartRow = Rows;
                    EndRow = Rows;
                    LastTransaction = (int)TM.Rows[StartRow]["TRANS"];
                }
                else
                {
                    EndRow = Rows;
                }
            }
            // The loop only checks a run when the next one begins, so the last run is checked
            // here.
            if (RowCount > 0)
            {
                this.CheckError(StartRow, EndRow);
            }

            return true;
        }
        /// <summary>
        /// Runs the enabled checks on one document, whose lines are TM rows StartRow..EndRow. The
        /// checks are chained through Valid, so the first failing check stops the rest, and its
        /// Possibility text becomes the document's error. Only a document that fails gets a row in
        /// T.
        /// </summary>
        public void CheckError(int StartRow, int EndRow)
        {
            bool Valid = true;
            string Possibility = "";
            // Taxability is read from the document's first line and applies to every line in the
            // component check.
            bool IsTaxable = TaxMatrix.IsTaxed(TM.Rows[StartRow]);

            // Check TIN
            if (Valid && IsGSTIN)
            {
                // CheckGSTIN reports an empty TIN as valid; a missing TIN on a registered party is
                // caught by the Registered check below.
                Valid = CheckGSTIN(StartRow, EndRow);
                if (!Valid)
                {
                    Possibility = "Invalid " + Settings.Country.TINName;
                }
            }

            // Check SupplyType
            if (Valid && IsSupplyType)
            {
                // Set before the tests but shown only if Valid turns false below. A failure appends
                // the expected supply type in brackets.
                Possibility = "Invalid Supply Type";
                int SupplyTypeId = (int)TM.Rows[StartRow]["SUPPLYTYPE"];
                // A party country other than the home country must use the export supply type.
                if (Settings.CountryId != (int)TM.Rows[StartRow]["COUNTRY"])
                {
                    if (SupplyTypeId != (int)SupplyTypeID.EXPORT)
                    {
                        Valid = false;
                        Possibility = Possibility + " [ " + Dorleno.SupplyType.GetSupplyTypeObject(((int)SupplyTypeID.EXPORT)).Description + " ]";
                    }
                }
                else
                {
                    // STATE 0 means no state was entered; its message replaces the Invalid Supply
                    // Type text.
                    if ((int)TM.Rows[StartRow]["STATE"] == 0)
                    {
                        Valid = false;
                        Possibility = Settings.Global.StateType + " is not selected";
                    }

                    // Export is not forced to a state based type here, so a home-country party
                    // marked as export passes this check.
                    if (Valid && SupplyTypeId != (int)SupplyTypeID.EXPORT)
                    {
                        if ((int)TM.Rows[StartRow]["STATE"] == this.StateId)
                        {
                            if (SupplyTypeId != (int)SupplyTypeID.INTRASTATE)
                            {
                                Valid = false;
                                Possibility = Possibility + " [ " + Dorleno.SupplyType.GetSupplyTypeObject(((int)SupplyTypeID.INTRASTATE)).Description + " ]";
                            }
                        }
                        else
                        {
                            if (SupplyTypeId != (int)SupplyTypeID.INTERSTATE)
                            {
                                Valid = false;
                                Possibility = Possibility + " [ " + Dorleno.SupplyType.GetSupplyTypeObject(((int)SupplyTypeID.INTERSTATE)).Description + " ]";
                            }
                        }
                    }
                }
            }

            // Check Registered
            if (Valid && IsRegistered && Settings.CountryId == (int)TM.Rows[StartRow]["COUNTRY"])
            {
                // The Registered check runs only for home-country parties. A registered or
                // composition party needs a TIN, a composition party must also be registered, and
                // an unregistered party with no composition must have no TIN.
                string GSTIN = ((string)TM.Rows[StartRow]["TIN"]).Trim();
                if ((string)TM.Rows[StartRow]["REGISTERED"] == "Y" || (string)TM.Rows[StartRow]["COMPOSIT"] == "Y")
                {
                    if (String.IsNullOrEmpty(GSTIN))
                    {
                        Valid = false;
                        Possibility = "No " + Settings.Global.TINName;
                    }
                    if (Valid && (string)TM.Rows[StartRow]["REGISTERED"] == "N" && (string)TM.Rows[StartRow]["COMPOSIT"] == "Y")
                    {
                        Valid = false;
                        Possibility = "Party is NOT Registered but opted for Composition Scheme";
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(GSTIN))
                    {
                        Valid = false;
                        Possibility = "Unregistered Party but " + Settings.Global.TINName + " is present";
                    }
                }
            }

            // Check Component
            if (Valid && IsComponent)
            {
                // LTT lists the tax types allowed for this supply type and the document's in or
                // out direction.
                int Document = (int)TM.Rows[StartRow]["DOCUMENT"];
                int SupplyType = (int)TM.Rows[StartRow]["SUPPLYTYPE"];
                List<TaxType> LTT = TTS.GetTaxTypes(SupplyType, Dorleno.Document.GetDocument(Document).InOut, true);
                // Every line is checked and marked with its own LERROR, even after a failure.
                // Possibility therefore ends up holding the last message written in this block,
                // which is what the document row shows.
                for (int R = StartRow; R <= EndRow; R++)
                {
                    bool TaxFlag = true;
                    DataRow D = TM.Rows[R];
                    // Every configured tax type is compared for the line. TaxAmount is that tax's amount
                    // and Rate is the line's rate, with null read as 0.
                    foreach (TaxType T in Settings.TaxSystem.TaxTypes)
                    {
                        decimal TaxAmount = 0;
                        decimal Rate = 0;
                        if (D[T.SQLField] != System.DBNull.Value)
                        {
                            TaxAmount = (decimal)D[T.SQLField];
                        }
                        if (D["GST"] != System.DBNull.Value)
                        {
                            Rate = (decimal)D["GST"];
                        }
                        // On a document that is not taxable, any positive amount in any tax field
                        // fails the line.
                        if (!IsTaxable)
                        {
                            if (TaxAmount > 0)
                            {
                                TaxFlag = false;
                                Possibility = "Not taxable";
                                D["LERROR"] = Possibility;
                            }
                        }
                        else
                        {
                            // Test not taxable rows
                            if (TaxAmount > 0)
                            {
                                // These two tests do not stop later tax types from running, so a
                                // later tax field can overwrite the line's LERROR with its own
                                // message.
                                if (TaxMatrix.IsNonGST(D))
                                {
                                    TaxFlag = false;
                                    Possibility = "Non-" + Settings.Global.TaxSystem + " Supply";
                                    D["LERROR"] = Possibility;
                                }
                                if (TaxFlag && !TaxMatrix.IsTaxableRow(D))
                                {
                                    TaxFlag = false;
                                    Possibility = "Not taxable";
                                    D["LERROR"] = Possibility;
                                }
                            }
                            if (TaxFlag)
                            {
                                if (TaxAmount > 0)
                                {
                                    // A positive amount for a tax type missing from LTT fails the
                                    // line, for example a tax type not in LTT for that supply
                                    // type.
                                    bool f = false;
                                    foreach (TaxType TT in LTT)
                                    {
                                        if (TT.ID == T.ID)
                                        {
                                            f = true;
                                            break;
                                        }
                                    }
                                    if (!f)
                                    {
                                        TaxFlag = false;
                                        Possibility = T.ShortName + " is present";
                                        D["LERROR"] = Possibility;
                                    }
                                }
                                // For an allowed non-cess tax type on a taxable line, the rate and
                                // the amount must agree: a rate of 12 with a zero amount is "NOT
                                // present", and a rate of 0 with a positive amount is "present".
                                if (TaxFlag && !TaxMatrix.IsNonGST(D) && TaxMatrix.IsTaxableRow(D))
                                {
                                    foreach (TaxType TT in LTT)
                                    {
                                        if (TT.Cess == "N" && TT.ID == T.ID)
                                        {
                                            if (Rate > 0 && (TaxAmount == 0))
                                            {
                                                TaxFlag = false;
                                                Possibility = T.ShortName + " is NOT present";
                                                D["LERROR"] = Possibility;
                                            }
                                            if (TaxFlag && (Rate == 0) && (TaxAmount > 0))
                                            {
                                                TaxFlag = false;
                                                Possibility = T.ShortName + " is present";
                                                D["LERROR"] = Possibility;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // GSTLimit Difference
                    if (TaxFlag && IsGSTLimit)
                    {
                        // The tolerance check runs only when this line passed the component tests
                        // and is taxable and not marked non-GST.
                        if (IsTaxable && TaxMatrix.IsTaxableRow(D) && !TaxMatrix.IsNonGST(D))
                        {
                            decimal TaxRate = new decimal(0);
                            if (D["GST"] != System.DBNull.Value)
                            {
                                TaxRate = (decimal)D["GST"];
                            }
                            decimal Taxable = TaxMatrix.GetTaxable(D);
                            decimal TaxFieldsTotal = new decimal(0);
                            // Cess fields are left out of the sum because GST holds only the main
                            // rate, so the total is compared against Taxable times that rate.
                            foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
                            {
                                if (TT.Cess == "N")
                                {
                                    // Not checking cess fields
                                    if (D[TT.SQLField] != System.DBNull.Value)
                                    {
                                        TaxFieldsTotal = TaxFieldsTotal + (decimal)D[TT.SQLField];
                                    }
                                }
                            }
                            // Lines with no rate and no tax amount are skipped.
                            if (TaxRate > 0 || TaxFieldsTotal > 0)
                            {
                                // Example: taxable 1000 at 18 gives 180 after rounding; with tax
                                // fields totalling 179.40 the difference is 0.60, which fails if
                                // Settings.GSTLimit is 0.50.
                                decimal GSTOnTaxable = Rounding.GetRounded(Taxable * TaxRate / 100, Settings.Global.TaxRoundOff);
                                decimal GSTDiff = Math.Abs(TaxFieldsTotal - GSTOnTaxable);
                                if (GSTDiff > Settings.GSTLimit)
                                {
                                    TaxFlag = false;
                                    Possibility = Settings.Global.TaxSystem + " Exceeded tolerable difference [ " + GSTDiff.ToString(Settings.Global.NumberFormat) + " ]";
                                    D["LERROR"] = Possibility;
                                }
                            }
                        }
                    }

                    // Prepare Error
                    if (!TaxFlag)
                    {
                        // Valid is only ever set to false here, so one failing line fails the
                        // whole document.
                        Valid = TaxFlag;
                    }
                }
            }

            // Check Reference
            if (Valid && IsReference)
            {
                // Only documents that are debit or credit notes are checked. They need the
                // original invoice date and a non-empty number, and then a non-zero note reason.
                int Document = (int)TM.Rows[StartRow]["DOCUMENT"];
                int NoteReasonId = (int)TM.Rows[StartRow]["NOTEREASON"];
                if (Document.GetDocument()?.DCNote == true)
                {
                    if (TM.Rows[StartRow]["OINVDATE"] == System.DBNull.Value || TM.Rows[StartRow]["OINVNUMBER"] == System.DBNull.Value || String.IsNullOrEmpty((string)TM.Rows[StartRow]["OINVNUMBER"]))
                    {
                        Valid = false;
                        Possibility = "No reference to original Invoice [ Date and Number ]";
                    }
                    if (Valid && NoteReasonId == 0)
                    {
                        Valid = false;
                        Possibility = "No reason for Debit/Credit Note";
                    }
                }
            }

            // Check HSN Codes
            if (Valid && (IsHSN || IsHSNTax || IsGoodsTax))
            {
                // Each line is checked. IsHSN requires an HSN code, and the rate checks apply only
                // to candidate lines not marked non-GST, comparing the line's MAINTAX with the HSN
                // code's rate and with the goods rate.
                for (int R = StartRow; R <= EndRow; R++)
                {
                    bool TaxFlag = true;
                    DataRow D = TM.Rows[R];
                    if (IsHSN)
                    {
                        // GOODSHSN is read as an int with no null check, so the matrix is expected
                        // to supply 0 when there is no code.
                        if ((int)D["GOODSHSN"] == 0)
                        {
                            TaxFlag = false;
                            Possibility = "No HSN Code/SAC";
                            D["LERROR"] = Possibility;
                        }
                    }
                    if (TaxFlag && TaxMatrix.IsCandidateRow(D) && !TaxMatrix.IsNonGST(D))
                    {
                        int Main = 0;
                        if (D["MAINTAX"] != System.DBNull.Value)
                        {
                            Main = (int)D["MAINTAX"];
                        }
                        if (IsHSNTax)
                        {
                            int HSNMain = 0;
                            if (D["HSNMAINTAX"] != System.DBNull.Value)
                            {
                                HSNMain = (int)D["HSNMAINTAX"];
                            }
                            // An HSN code with no main tax, which is 0 after a null, is not
                            // compared.
                            if ((HSNMain > 0) && (Main != HSNMain))
                            {
                                TaxFlag = false;
                                Possibility = Settings.Country.TaxSystem + " Rate of HSN Code/SAC is Different";
                                D["LERROR"] = Possibility;
                            }
                        }
                        if (TaxFlag && IsGoodsTax)
                        {
                            int GoodsMain = 0;
                            if (D["GOODSMAINTAX"] != System.DBNull.Value)
                            {
                                GoodsMain = (int)D["GOODSMAINTAX"];
                            }
                            // The goods rate is always compared, with null read as 0; for example
                            // MAINTAX 3 against a goods rate of 0 fails.
                            if ((Main != GoodsMain))
                            {
                                TaxFlag = false;
                                Possibility = Settings.Country.TaxSystem + " Rate of Goods or Service is Different";
                                D["LERROR"] = Possibility;
                            }
                        }
                    }
                    // Prepare Error
                    if (!TaxFlag)
                    {
                        // As in the component check, one failing line fails the document, and the
                        // last message written stays in Possibility.
                        Valid = TaxFlag;
                    }
                }
            }

            // Add an Error
            if (!Valid)
            {
                // The document's header values come from its first line; DTYPE is looked up from
                // the document definition and AMOUNT is the document total.
                DataRow D = TM.Rows[StartRow];
                DataRow R = this.T.NewRow();
                R["TRANS"] = D["TRANS"];
                R["DOCUMENT"] = D["DOCUMENT"];
                R["DATE"] = D["DATE"];
                R["DTYPE"] = Dorleno.Document.GetDocument((int)D["DOCUMENT"]).DType;
                R["LOCKED"] = D["LOCKED"];
                R["NUMBER"] = D["NUMBER"];
                R["PARTY"] = D["PARTY"];
                R["AMOUNT"] = D["DOCAMOUNT"];
                R["ERROR"] = Possibility;
                // The TM range is stored so Detail_Click can show this document's lines with their
                // LERROR texts.
                R["STARTROW"] = StartRow;
                R["ENDROW"] = EndRow;
                this.T.Rows.Add(R);
            }
        }

        /// <summary>
        /// Validates the first line's TIN against its state code only when the country name is
        /// India, compared in upper case, and the TIN is not empty; in every other case the TIN
        /// passes.
        /// </summary>
        public bool CheckGSTIN(int StartRow, int EndRow)
        {
            bool Valid = true;
            string TIN = ((string)TM.Rows[StartRow]["TIN"]).Trim();
            string StateCode = ((string)TM.Rows[StartRow]["STATECODE"]).Trim();
            if (!String.IsNullOrEmpty(TIN) && Settings.Global.CountryName.ToUpper() == "INDIA")
            {
                Valid = ValidateTIN.India(TIN, StateCode);
            }
            return Valid;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The options are copied into fields here because BuildReport later reads them on a
            // worker thread.
            StateId = State.ID;
            IsGSTIN = GSTIN.IsChecked.Value;
            IsSupplyType = SupplyType.IsChecked.Value;
            IsRegistered = Registered.IsChecked.Value;
            IsComponent = Component.IsChecked.Value;
            IsReference = Reference.IsChecked.Value;
            IsHSN = HSN.IsChecked.Value;
            IsHSNTax = HSNTax.IsChecked.Value;
            IsGoodsTax = GoodsTax.IsChecked.Value;
            IsGSTLimit = GSTLimit.IsChecked.Value;
            // The task is not awaited; BuildTaxMatrixAsync handles its own errors and restores the
            // UI itself.
            BuildTaxMatrixAsync();
        }

        /// <summary>
        /// Opens the selected failing document. Null or non-positive TRANS or DOCUMENT values leave
        /// the IDs at 0, and then nothing opens.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (GSTErrorGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int Doc = 0;
                    DataRow D = GSTErrorGrid.GetCurrentDataRow();
                    if (D["TRANS"] != System.DBNull.Value && (int)D["TRANS"] > 0)
                    {
                        Trans = (int)D["TRANS"];
                    }
                    if (D["DOCUMENT"] != System.DBNull.Value && (int)D["DOCUMENT"] > 0)
                    {
                        Doc = (int)D["DOCUMENT"];
                    }
                    if (Trans > 0 && Doc > 0)
                    {
                        // The final argument is true here and false in Edit_Click.
                        DocumentView.ViewDocument(Document.GetDocument(Doc), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Shows a dialog that lists the selected document's lines from TM, each with its own error
        /// text.
        /// </summary>
        private void Detail_Click(object sender, RoutedEventArgs e)
        {
            if (GSTErrorGrid.HasRows())
            {
                try
                {
                    DataTable Detail = new DataTable();
                    DataColumn C = new DataColumn("SNO", typeof(int));
                    Detail.Columns.Add(C);
                    C = new DataColumn("GOODS", typeof(int));
                    Detail.Columns.Add(C);
                    C = new DataColumn("GOODSNAME", typeof(string));
                    Detail.Columns.Add(C);
                    C = new DataColumn("FREE", typeof(string));
                    Detail.Columns.Add(C);
                    C = new DataColumn("AMOUNT", typeof(decimal));
                    Detail.Columns.Add(C);
                    C = new DataColumn("ERROR", typeof(string));
                    Detail.Columns.Add(C);
                    DataRow D = GSTErrorGrid.GetCurrentDataRow();
                    // These indexes point into the current TM; T and TM are rebuilt together on
                    // each refresh, so the range matches the rows loaded with it.
                    int StartRow = (int)D["STARTROW"];
                    int EndRow = (int)D["ENDROW"];
                    for (int R = StartRow; R <= EndRow; R++)
                    {
                        DataRow DR = Detail.NewRow();
                        DR["SNO"] = TM.Rows[R]["SNO"];
                        DR["GOODS"] = TM.Rows[R]["GOODS"];
                        DR["GOODSNAME"] = TM.Rows[R]["GOODSNAME"];
                        DR["FREE"] = TM.Rows[R]["FREE"];
                        // The line amount comes from TaxMatrix.GetAmount and not from a stored
                        // column.
                        DR["AMOUNT"] = TaxMatrix.GetAmount(TM.Rows[R]);
                        DR["ERROR"] = TM.Rows[R]["LERROR"];
                        Detail.Rows.Add(DR);
                    }
                    int Doc = (int)D["DOCUMENT"];
                    DateTime DT = (DateTime)D["DATE"];
                    string Number = (string)D["NUMBER"];
                    GSTErrorDetails G = new GSTErrorDetails();
                    G.Detail.Text = Document.GetDocument(Doc).Name + "\nDate : " + DT.ToString(Settings.Global.DateFormatString) + "\nNumber : " + Number;
                    G.T = Detail;
                    G.Owner = this;
                    G.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// A document can be edited only if access control allows editing, its date lies within
        /// Settings.StartDate to Settings.EndDate, and Settings.Global.NoOpenDocuments is true.
        /// </summary>
        public bool IsEditable(DateTime Date)
        {
            bool Editable = AccessControl.IsDocumentEditable();
            if (Editable)
            {
                if (Date < Settings.StartDate || Date > Settings.EndDate)
                {
                    Editable = false;
                }
                if (Editable)
                {
                    Editable = Settings.Global.NoOpenDocuments;
                }
            }
            return Editable;
        }
        /// <summary>
        /// Requires both the permission for this document type and the general edit permission;
        /// either denial shows "Access Denied !" and returns false.
        /// </summary>
        public bool GetPermission(int Document)
        {
            bool Permission = AccessControl.HasPermission(AccessEntity.Document, (AccessToken)(Dorleno.Document.GetDocument(Document).DocumentType));
            if (Permission)
            {
                Permission = AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Edit);
            }
            if (!Permission)
            {
                MessageBox.Show("Access Denied !", "Transaction", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return Permission;
        }

        /// <summary>
        /// Opens the selected document for editing after its checks pass. The report is not rebuilt
        /// afterwards, so a positive result from ViewDocument prompts the user to Refresh.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (GSTErrorGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int Doc = 0;
                    DataRow D = GSTErrorGrid.GetCurrentDataRow();
                    Trans = (int)D["TRANS"];
                    Doc = (int)D["DOCUMENT"];
                    DateTime DT = (DateTime)D["DATE"];
                    // A locked document or one with missing IDs is skipped with no message; only a
                    // failed IsEditable check explains itself, and GetPermission shows its own
                    // denial.
                    if (!DocumentUtility.IsLocked(Trans, false) && Trans > 0 && Doc > 0)
                    {
                        if (IsEditable(DT))
                        {
                            if (GetPermission(Doc))
                            {
                                if (DocumentView.ViewDocument(Document.GetDocument(Doc), DocumentClass.Regular, Trans, this, false) > 0)
                                {
                                    MessageBox.Show("Please click on Refresh to update report.", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Access Denied or\nDocuments are open elsewhere or\nDate is out of range !", "Transaction", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
    }
}
