/*
 * Creates or edits a tax type: it loads every supply type with its inward and outward flags for
 * this tax type, the entries that make up the taxable amount, and, when editing, the tax type's
 * own fields. It then lets the user change them in two grids and the form controls. Window_Loaded
 * runs GetData before building the grids, because both grids are bound to the TS and BASE tables
 * that GetData fills. Checkbox edits and the Add, Charge and Remove buttons change those tables in
 * memory only. Save_Click checks them, turns them into table-valued parameters and sends
 * everything in one stored-procedure call, then reports the result through Params.Done and
 * Params.ID.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows.Controls;
using Dorleno.Accounts;

namespace Dorleno.TaxationClasses
{
    public partial class NewEditTaxType : Window
    {
        /// <summary>
        /// One row per supply type as loaded by GetData, with ID, NAME, INW, OUTW and DESCRIPTION;
        /// INW and OUTW hold 'Y' or 'N', and the supply grid edits them in place.
        /// </summary>
        private DataTable TS;
        /// <summary>
        /// Entries of the taxable amount, each with TYPE, ACCOUNT and TYPENAME; Add_Click adds the
        /// one TYPE 'A' row with ACCOUNT 0, and Charge_Click adds TYPE 'C' rows that name an
        /// account.
        /// </summary>
        private DataTable BASE;

        /// <summary>
        /// Supplied by the caller and read in Window_Loaded and GetData, so it must be set before
        /// the window loads: ID 0 means a new tax type and a positive ID names the one to edit.
        /// Save_Click writes back ID and Done.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Becomes true at the end of Window_Loaded, whether or not loading raised an error.
        /// </summary>
        private bool Started = false;

        public NewEditTaxType()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The cess checkbox label is prefixed with the configured tax system name.
            Cess.Content = Settings.Global.TaxSystem + " Cess";
            SetHelp();

            try
            {
                // Must come first: it fills TS and BASE, which the grids below bind to, and sets
                // the account IDs that the ReadData calls then resolve. It catches its own errors,
                // so a failure there does not reach the catch below.
                GetData();

                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    // Account details are read only when editing, after GetData has set their IDs;
                    // a false result invalidates the window, which Save_Click checks through
                    // IsValid.
                    if (InwAccount.ReadData() == false) this.Invalidate();
                    if (OutwAccount.ReadData() == false) this.Invalidate();
                }
                else
                {
                    Title = "New " + Title;
                }

                StartSupplyGrid();
                StartBaseGrid();
                EnableControls();
            }
            catch (Exception E)
            {
                // Any error while building the form invalidates the window, so Save_Click will do
                // nothing; Started and the focus are still set afterwards.
                this.Invalidate();
                ExceptionMessage.ShowError(E, Title);
            }
            Started = true;
            TaxType.Focus();
        }

        private void SetHelp()
        {
            // Builds the help tooltip as a single TextBlock by chaining text runs and line breaks;
            // headings are blue and the explanations are black.
            HelpBox.ToolTip =
            new TextBlock().AddLineBreak().AddText("Please Note", FontStyles.Normal, FontWeights.ExtraLight, Brushes.Black, 14, "Arial", null)
                           .AddLineBreak().AddLineBreak()
                           .AddText("Tax Account ( Inwards/Outwards )", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11, "Arial", null)
                           .AddLineBreak().AddText("Select account for posting tax amounts.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null)
                           .AddLineBreak().AddLineBreak()
                           .AddText("Rate of Cess", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11, "Arial", null).AddLineBreak()
                           .AddText("You can enter global rate of cess here. This is overridden by", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null).AddLineBreak()
                           .AddText("any specific rate set to Goods or Services.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null)
                           .AddLineBreak().AddLineBreak()
                           .AddText("Additional Cess", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11, "Arial", null).AddLineBreak()
                           .AddText("This is to indicate that this cess is an additional one to normal cess.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null)
                           .AddLineBreak().AddLineBreak()
                           .AddText("Added to Normal Cess", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11, "Arial", null).AddLineBreak()
                           .AddText("Check this box if the ", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null)
                           .AddText("Additional Cess", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11, "Arial", null)
                           .AddText(" is not independent and", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null)
                           .AddLineBreak().AddText("its rate is added to normal cess.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null)
                           .AddLineBreak().AddLineBreak()
                           .AddText("Taxable Amount", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11, "Arial", null).AddLineBreak()
                           .AddText("The sum of items in the list that are", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null).AddLineBreak()
                           .AddText("available in a transaction is used as the Taxable Amount.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11, "Arial", null)
                           .AddLineBreak();
        }

        /// <summary>
        /// Runs up to three queries over one connection, reusing one command by changing its text.
        /// Supply types go into TS, taxable-amount entries with account names go into BASE, and,
        /// for a positive Params.ID, the tax type row is copied into the controls. Any error,
        /// including a missing tax type, is caught here, invalidates the window and is shown. The
        /// connection is closed in finally either way.
        /// </summary>
        public void GetData()
        {
            SqlConnection SQLConnection = null;

            try
            {
                SQLConnection = ConnectionString.GetConnection();
                // The left join keeps every supply type, and the CASE turns a supply type with no
                // link to this tax type into 'N'. That is why later code can cast INW and OUTW to
                // string without testing for DBNull.
                string SQL = "SELECT S.ID, S.NAME, " +
                             "CASE WHEN T.INWARDS IS NULL THEN 'N' ELSE T.INWARDS END AS INW, " +
                             "CASE WHEN T.OUTWARDS IS NULL THEN 'N' ELSE T.OUTWARDS END AS OUTW, " +
                             "S.DESCRIPTION FROM ONEX.SUPPLYTYPE AS S LEFT OUTER JOIN " +
                             "(SELECT * FROM ONEX.SUPPLYTYPETAXTYPE WHERE TAXTYPE = " + Params.ID.ToString() + ") AS T ON S.ID = T.SUPPLYTYPE;";
                SqlCommand Command = new SqlCommand(SQL, SQLConnection);

                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(Command);
                DA.Fill(DS, "T");
                TS = DS.Tables["T"];

                // A base row whose ACCOUNT matches no account row gets GlobalStrings.TaxableAmount
                // as its display name, which is the same text that Add_Click gives the TYPE 'A'
                // row.
                SQL = "SELECT T.TYPE, T.ACCOUNT, CASE WHEN A.NAME IS NULL THEN '" + GlobalStrings.TaxableAmount + "' ELSE A.NAME END AS TYPENAME " +
                      "FROM (SELECT * FROM ONEX.TAXBASE WHERE TAXTYPE = " + Params.ID.ToString() + ") AS T " +
                      "LEFT OUTER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID; ";
                Command.CommandText = SQL;

                DS = new DataSet();
                DA = new SqlDataAdapter(Command);
                DA.Fill(DS, "T");
                BASE = DS.Tables["T"];

                // Only an existing tax type has a record to copy into the controls; for ID 0 the
                // controls keep their defaults.
                if (Params.ID > 0)
                {
                    SQL = "SELECT * FROM ONEX.TAXTYPE WHERE ID = " + Params.ID.ToString() + ";";
                    Command.CommandText = SQL;

                    DS = new DataSet();
                    DA = new SqlDataAdapter(Command);
                    DA.Fill(DS, "T");
                    DataTable TYPE = DS.Tables["T"];

                    // Exactly one row is expected; zero rows throws, and the catch below turns
                    // that into an invalid window and an error message.
                    if (TYPE.Rows.Count == 1)
                    {
                        TaxType.Text = (string)TYPE.Rows[0]["NAME"];
                        ShortName.Text = (string)TYPE.Rows[0]["SHORTNAME"];
                        Active.IsChecked = (string)TYPE.Rows[0]["ACTIVE"] == "Y" ? true : false;
                        Cess.IsChecked = (string)TYPE.Rows[0]["CESS"] == "Y" ? true : false;
                        // CESSTYPE 'D' selects index 0, 'S' selects 1, and any other value selects
                        // 2; Save_Click maps index 2 back to 'Q'.
                        CessType.SelectedIndex = (string)TYPE.Rows[0]["CESSTYPE"] == "D" ? 0 : ((string)TYPE.Rows[0]["CESSTYPE"] == "S" ? 1 : 2);
                        // If Cess ends up unchecked, EnableControls, run later in Window_Loaded,
                        // overwrites this rate with 0.00.
                        CessRate.OriginalAmount = (decimal)TYPE.Rows[0]["RATE"];
                        InwAccount.ID = (int)TYPE.Rows[0]["INACCOUNT"];
                        OutwAccount.ID = (int)TYPE.Rows[0]["OUTACCOUNT"];
                    }
                    else
                    {
                        throw new DorlenoException("Selected Tax Type is not available now !");
                    }
                }
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(SQLConnection);
            }
        }

        private void StartSupplyGrid()
        {
            DGridColumn NewColumn = new DGridColumn(DGridColumnType.TextBox, STGrid);
            NewColumn.DataType = DGridDataType.String;
            NewColumn.Header = "Name";
            NewColumn.Footer = "";
            NewColumn.FieldName = "DESCRIPTION";
            NewColumn.FillGrid = true;
            STGrid.Columns.Add(NewColumn);

            NewColumn = new DGridColumn(DGridColumnType.CheckBox, STGrid);
            NewColumn.Header = "I";
            NewColumn.ToolTip = "Supplies Inwards";
            NewColumn.Footer = "";
            NewColumn.FieldName = "INW";
            // Only "Y" shows as checked; "N" or any other text shows as unchecked.
            NewColumn.GetBool = (string B) => { return B == "Y" ? true : false; };
            NewColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            STGrid.Columns.Add(NewColumn);

            NewColumn = new DGridColumn(DGridColumnType.CheckBox, STGrid);
            NewColumn.Header = "O";
            NewColumn.ToolTip = "Supplies Outwards";
            NewColumn.Footer = "";
            NewColumn.FieldName = "OUTW";
            NewColumn.GetBool = (string B) => { return B == "Y" ? true : false; };
            NewColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            STGrid.Columns.Add(NewColumn);

            // The grid browses TS itself, so checkbox edits land in the same rows that
            // GetSupplyTypes and Save_Click read.
            STGrid.BrowseData = new BrowseTable(STGrid, TS);
            STGrid.ProcessCheckBoxData = new DGridProcessCheckBoxData(ProcessCheckBoxData);
            STGrid.Start();
        }

        /// <summary>
        /// Writes a toggled checkbox back to its TS row as 'Y' or 'N', the same encoding that
        /// GetData produces and Save_Click tests; a null IsChecked counts as unchecked. Other field
        /// names leave the row unchanged, but the grid is still refreshed and true is returned.
        /// </summary>
        public bool ProcessCheckBoxData(DGridColumn Column)
        {
            switch (Column.FieldName)
            {
                case "INW":
                    Column.DataRow["INW"] = Column.IsChecked == true ? "Y" : "N";
                    break;
                case "OUTW":
                    Column.DataRow["OUTW"] = Column.IsChecked == true ? "Y" : "N";
                    break;
            }
            Column.Grid.RefreshGrid();
            return true;
        }

        /// <summary>
        /// One display column over BASE; Add_Click, Charge_Click and Remove_Click change BASE and
        /// then call Reset so the grid shows the change.
        /// </summary>
        private void StartBaseGrid()
        {
            DGridColumn NewColumn = new DGridColumn(DGridColumnType.TextBox, TaxableGrid);
            NewColumn.DataType = DGridDataType.String;
            NewColumn.Header = "Particulars";
            NewColumn.Footer = "";
            NewColumn.FieldName = "TYPENAME";
            NewColumn.FillGrid = true;
            TaxableGrid.Columns.Add(NewColumn);

            TaxableGrid.BrowseData = new BrowseTable(TaxableGrid, BASE);
            TaxableGrid.Start();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The cess checkbox handlers rerun EnableControls so the rate field follows the checkbox
        /// state.
        /// </summary>
        private void Cess_Checked(object sender, RoutedEventArgs e)
        {
            EnableControls();
        }

        private void Cess_UnChecked(object sender, RoutedEventArgs e)
        {
            EnableControls();
        }

        private void SpecialCess_Checked(object sender, RoutedEventArgs e)
        {
            EnableControls();
        }

        private void SpecialCess_UnChecked(object sender, RoutedEventArgs e)
        {
            EnableControls();
        }

        /// <summary>
        /// Unchecking Cess clears the rate to 0.00 as well as disabling it, so a rate typed earlier
        /// is lost if the box is unchecked and checked again.
        /// </summary>
        private void EnableControls()
        {
            if (Cess.IsChecked == true)
            {
                CessRate.IsEnabled = true;
            }
            else
            {
                CessRate.OriginalAmount = 0.00M;
                CessRate.IsEnabled = false;
            }
        }

        /// <summary>
        /// Adds the TYPE 'A' entry only when BASE has none. For example, a first click adds a row
        /// with ACCOUNT 0 and the TaxableAmount caption, and a second click only shows the
        /// information message.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            bool Found = false;

            foreach (DataRow Row in BASE.Rows)
            {
                if ((string)Row["TYPE"] == "A")
                {
                    Found = true;
                    break;
                }
            }

            if (!Found)
            {
                DataRow Row = BASE.NewRow();
                Row["TYPE"] = "A";
                Row["ACCOUNT"] = 0;
                Row["TYPENAME"] = GlobalStrings.TaxableAmount;
                BASE.Rows.Add(Row);
                TaxableGrid.Reset();
            }
            else
            {
                MessageBox.Show(GlobalStrings.TaxableAmount + "\nis already added to the Taxable Amount !", Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Removes the grid's current row from BASE; the HasRows guard avoids acting on an empty
        /// grid.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (TaxableGrid.HasRows())
            {
                DataRow Row = TaxableGrid.BrowseData.CurrentDataRow;
                BASE.Rows.Remove(Row);
                TaxableGrid.Reset();
            }
        }

        /// <summary>
        /// Opens AccountSelection modally with a shared ReturnValue and acts only if
        /// RetParams.Cancelled is false afterwards. Each account can appear once as a TYPE 'C'
        /// entry: choosing account 15 twice adds one row, then shows the "already added" message.
        /// </summary>
        private void Charge_Click(object sender, RoutedEventArgs e)
        {
            ReturnValue RetParams = new ReturnValue();
            AccountSelection Dialog = new AccountSelection();
            Dialog.RetParams = RetParams;
            Dialog.Owner = this;
            Dialog.ShowDialog();

            if (RetParams.Cancelled == false)
            {
                bool Found = false;

                foreach (DataRow Row in BASE.Rows)
                {
                    if ((string)Row["TYPE"] == "C" && (int)Row["ACCOUNT"] == RetParams.ID)
                    {
                        Found = true;
                        break;
                    }
                }

                if (!Found)
                {
                    DataRow Row = BASE.NewRow();
                    Row["TYPE"] = "C";
                    Row["ACCOUNT"] = RetParams.ID;
                    Row["TYPENAME"] = RetParams.Name;
                    BASE.Rows.Add(Row);
                    TaxableGrid.Reset();
                }
                else
                {
                    MessageBox.Show(RetParams.Name + "\nis already added to the Taxable Amount !", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Copies into a parameter table only the supply types with at least one flag set, keeping
        /// ID and both flags. Given rows (1,Y,N), (2,N,N) and (3,N,Y), only IDs 1 and 3 are sent.
        /// </summary>
        private DataTable GetSupplyTypes()
        {
            DataTable Table = CommonSQL.GetParamsTable();

            foreach (DataRow Row in TS.Rows)
            {
                if ((string)Row["INW"] == "Y" || (string)Row["OUTW"] == "Y")
                {
                    DataRow NewRow = Table.NewRow();
                    NewRow["ID"] = Row["ID"];
                    NewRow["INWARDS"] = Row["INW"];
                    NewRow["OUTWARDS"] = Row["OUTW"];
                    Table.Rows.Add(NewRow);
                }
            }
            return Table;
        }

        /// <summary>
        /// Copies every BASE entry's TYPE and ACCOUNT; TYPENAME is for display only and is not
        /// sent.
        /// </summary>
        private DataTable GetTaxable()
        {
            DataTable Table = CommonSQL.GetParamsTable();

            foreach (DataRow Row in BASE.Rows)
            {
                DataRow NewRow = Table.NewRow();
                NewRow["TYPE"] = Row["TYPE"];
                NewRow["ACCOUNT"] = Row["ACCOUNT"];
                Table.Rows.Add(NewRow);
            }
            return Table;
        }

        /// <summary>
        /// Does nothing on an invalid window. Each check throws a DorlenoException, which the catch
        /// shows while leaving the window open: both names non-empty, at least one supply flag, an
        /// account for each direction in use, and a non-empty base. Then one stored-procedure call
        /// saves everything, and Params.Done decides whether to close.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection SQLConnection = null;

                try
                {
                    // Trimming happens after GetValidatedSQLText, so a name made only of spaces
                    // counts as empty.
                    string TAXTYPE = Utility.GetValidatedSQLText(TaxType.Text).Trim();
                    if (TAXTYPE == "") throw new DorlenoException("Legal Name is empty !");

                    string SHORTNAME = Utility.GetValidatedSQLText(ShortName.Text).Trim();
                    if (SHORTNAME == "") throw new DorlenoException("Short Name is empty !");

                    bool Inward = false;
                    bool Outward = false;

                    // Either direction may be switched on by a different row, so the whole table
                    // is scanned for any 'Y' in each column.
                    foreach (DataRow Row in TS.Rows)
                    {
                        if ((string)Row["INW"] == "Y")
                        {
                            Inward = true;
                        }

                        if ((string)Row["OUTW"] == "Y")
                        {
                            Outward = true;
                        }
                    }

                    if (!Inward && !Outward) throw new DorlenoException("No\nApplicable Supply Type\nselected !");
                    // An account is required only for a direction in use: with only inward flags
                    // set, OutwAccount.ID may stay 0.
                    if (Inward && InwAccount.ID == 0) throw new DorlenoException("Tax Account ( Inwards )\nnot selected !");
                    if (Outward && OutwAccount.ID == 0) throw new DorlenoException("Tax Account ( Outwards )\nnot selected !");
                    if (BASE.Rows.Count == 0) throw new DorlenoException("Taxable Amount is empty !");

                    DataTable TYPES = GetSupplyTypes();
                    DataTable TAXABLE = GetTaxable();

                    SQLConnection = ConnectionString.GetConnection();
                    SqlCommand Command =
                    new SqlCommand("EXEC ONEX.NEWEDITTAXTYPE @OPERATOR, @SESSION, @ID, @NAME, @SHORTNAME, @ACTIVE, " +
                                   "@CESS, @CESSTYPE, @RATE, @INACCOUNT, @OUTACCOUNT, @SUPPLYTYPES, @TAXABLE, @NID OUTPUT", SQLConnection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@NAME", TAXTYPE);
                    Command.Parameters.AddWithValue("@SHORTNAME", SHORTNAME);
                    Command.Parameters.AddWithValue("@ACTIVE", Active.IsChecked == true ? "Y" : "N");
                    Command.Parameters.AddWithValue("@CESS", Cess.IsChecked == true ? "Y" : "N");

                    // A cess type is sent only when Cess is checked: index 0 gives 'D', 1 gives
                    // 'S' and any other index gives 'Q'. Otherwise an empty string is sent.
                    if (Cess.IsChecked == true)
                    {
                        Command.Parameters.AddWithValue("@CESSTYPE", CessType.SelectedIndex == 0 ? "D" : (CessType.SelectedIndex == 1 ? "S" : "Q"));
                    }
                    else
                    {
                        Command.Parameters.AddWithValue("@CESSTYPE", "");
                    }

                    Command.Parameters.AddWithValue("@RATE", CessRate.Amount);
                    Command.Parameters.AddWithValue("@INACCOUNT", InwAccount.ID);
                    Command.Parameters.AddWithValue("@OUTACCOUNT", OutwAccount.ID);

                    // Both lists are passed as structured parameters of the same server table
                    // type, built by GetSupplyTypes and GetTaxable.
                    Command.Parameters.Add("@SUPPLYTYPES", SqlDbType.Structured);
                    Command.Parameters["@SUPPLYTYPES"].TypeName = "ONEX.PARAMSTABLE";
                    Command.Parameters["@SUPPLYTYPES"].Value = TYPES;

                    Command.Parameters.Add("@TAXABLE", SqlDbType.Structured);
                    Command.Parameters["@TAXABLE"].TypeName = "ONEX.PARAMSTABLE";
                    Command.Parameters["@TAXABLE"].Value = TAXABLE;

                    // The procedure returns the record's ID through this output parameter.
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                    Command.ExecuteNonQuery();

                    // For a new tax type the ID from @NID is handed back to the caller; when
                    // editing, Params.ID is kept. Done is set only when ExecuteNonQuery returns
                    // without throwing.
                    if (Params.ID == 0) Params.ID = (int)Command.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(SQLConnection);
                }

                // After a failed save the window stays open and focus returns to the name field so
                // the user can correct it.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    TaxType.Focus();
                }
            }
        }
    }
}
