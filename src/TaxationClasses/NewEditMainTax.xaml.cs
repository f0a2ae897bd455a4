/*
 * Lets a user create or edit a main tax rate together with its component rates and linked account
 * set. Window_Loaded first calls GetData, which reads every non-cess tax type with this main tax's
 * component rate and, for an existing record, its name, rate and account set. It then builds the
 * component grid over that table. ProcessKey and ProcessData make only the rate column editable
 * and write the typed amount straight into the shared table T. Save_Click filters T through
 * GetCoTaxes and sends everything to one stored procedure. Params must be set before the window
 * loads, and Save_Click records the new ID and success back into it.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
    /// <summary>
    /// Interaction logic for NewEditMainTax.xaml
    /// </summary>
    public partial class NewEditMainTax : Window
    {
        /// <summary>
        /// Tax types with their component rates for this main tax; GetData fills it, the grid edits
        /// it in place, and GetCoTaxes reads it back at save.
        /// </summary>
        private DataTable T;

        /// <summary>
        /// ID 0 means a new record and a positive ID an existing one; Save_Click writes the new ID
        /// and Done back here.
        /// </summary>
        public IOParams Params;
        private bool Started = false;

        public NewEditMainTax()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GetData();

                // GetData has already run, so in edit mode AccountSet.ID is set before ReadData is
                // called here, and T is filled before StartComponentGrid binds it.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    // A failed account set read invalidates the window, but the grid is still
                    // built.
                    if(!AccountSet.ReadData())
                    {
                        this.Invalidate();
                    }
                }
                else
                {
                    Title = "New " + Title;
                }

                StartComponentGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            Started = true;
            MainTaxName.Focus();
        }

        public void GetData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                // The left join keeps every tax type with CESS = 'N' and turns a missing component
                // row into rate 0; e.g. types A, B and C with only B at 2.5 for this main tax give
                // A 0, B 2.5, C 0.
                string Query = "SELECT T.ID, T.NAME, CASE WHEN C.RATE IS NULL THEN 0 ELSE C.RATE END AS RATE " +
    "FROM (SELECT * FROM ONEX.TAXTYPE WHERE CESS = 'N') AS T " +
    "LEFT OUTER JOIN (SELECT * FROM ONEX.COMPONENTTAX WHERE MAINTAX = @ID) AS C ON T.ID = C.TAXTYPE;";

                SqlCommand Cmd = new SqlCommand(Query, Conn);
                Cmd.Parameters.AddWithValue("@ID", Params.ID);

                DataSet Tables = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Cmd);
                Adapter.Fill(Tables, "T");

                T = Tables.Tables["T"];

                // The same command, still carrying its @ID parameter, is reused to read the header
                // row.
                if (Params.ID > 0)
                {
                    Query = "SELECT * FROM ONEX.MAINTAX WHERE ID = @ID; ";

                    Cmd.CommandText = Query;
                    Tables = new DataSet();
                    Adapter = new SqlDataAdapter(Cmd);
                    Adapter.Fill(Tables, "T");
                    DataTable ST = Tables.Tables["T"];

                    // Zero rows or more than one row is reported as unavailable.
                    if (ST.Rows.Count == 1)
                    {
                        MainTaxName.Text = (string)ST.Rows[0]["NAME"];
                        TaxRate.OriginalAmount = (decimal)ST.Rows[0]["RATE"];
                        AccountSet.ID = (int) ST.Rows[0]["ACCOUNTSET"];
                    }
                    else
                    {
                        throw new DorlenoException("Selected GST or VAT Rate is not available now !");
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are shown here and not rethrown, so Window_Loaded goes on to build the
                // grid.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }
        }

        private void StartComponentGrid()
        {
            DGridColumn Column;

            // ProcessKey opens an editor only for the RATE column.
            Column = new DGridColumn(DGridColumnType.TextBox, ComponentGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true
            };
            ComponentGrid.Columns.Add(Column);

            // Rates are shown and entered with three decimals, e.g. 2.5 shows as 2.500.
            Column = new DGridColumn(DGridColumnType.TextBox, ComponentGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Rate",
                Footer = "",
                FieldName = "RATE",
                Width = 72,
                FormatString = "F3",
                Decimals = 3,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ComponentGrid.Columns.Add(Column);

            // The grid browses T directly, so amounts written by ProcessData change the same rows
            // that GetCoTaxes reads at save.
            ComponentGrid.BrowseData = new BrowseTable(ComponentGrid, T);
            ComponentGrid.ProcessKey = ProcessKey;
            ComponentGrid.ProcessData = ProcessData;
            ComponentGrid.Start();
        }

        /// <summary>
        /// Any edit key, or Enter, on the rate column opens a number box editor; the result is true
        /// only for Enter, on any column.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;

            DGridColumn C = Grid.ActiveColumns[Grid.CurrentColumn];
            DataRow R = Grid.BrowseData.GetRow(Grid.CurrentRow);
            bool EditK = DGrid.IsEditKey(Key);

            if (EditK || Key == Key.Enter)
            {
                if (C.FieldName == "RATE")
                {
                    ComponentGrid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, Key.None);
                }

                if (Key == Key.Enter)
                    Done = true;
            }
            return Done;
        }

        /// <summary>
        /// Copies the number box amount into the edited row's RATE and always returns true.
        /// </summary>
        public bool ProcessData(DGrid Grid, DGridEditBoxType EditType)
        {
            if (Grid.EditColumn.FieldName == "RATE")
            {
                Grid.EditRow["RATE"] = Grid.NumberBox.Amount;
            }
            return true;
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
        /// The local T is the parameter table, while this.T is the grid data. Only rates above zero
        /// are sent, so in the A, B, C example only B at 2.5 becomes a row.
        /// </summary>
        private DataTable GetCoTaxes()
        {
            DataTable T = CommonSQL.GetParamsTable();
            foreach(DataRow R in this.T.Rows)
            {
               if( (decimal)R["RATE"] > 0)
               {
                    DataRow NewRow = T.NewRow();
                    NewRow["ID"] = R["ID"];
                    NewRow["RATE"] = R["RATE"];
                    T.Rows.Add(NewRow);
               }
            }
            return T;
        }

        /// <summary>
        /// Nothing happens unless IsValid returns true.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Conn = null;
                try
                {
                    // An empty name throws inside the try, so the message is shown, Done is not
                    // set and focus returns to the name box.
                    string MTName = Utility.GetValidatedSQLText(MainTaxName.Text).Trim();
                    if (string.IsNullOrEmpty(MTName))
                    {
                        throw new DorlenoException("Legal Name is empty !");
                    }

                    DataTable CoTaxes = GetCoTaxes();

                    Conn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.NEWEDITMAINTAX @OPERATOR, @SESSION, @ID, @NAME, @RATE, @ACCOUNTSET, @COTAXES, @NID OUTPUT", Conn);

                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                    Cmd.Parameters.AddWithValue("@ID", Params.ID);
                    Cmd.Parameters.AddWithValue("@NAME", MTName);
                    Cmd.Parameters.AddWithValue("@RATE", TaxRate.Amount);
                    Cmd.Parameters.AddWithValue("@ACCOUNTSET", AccountSet.ID);

                    // Component rates go as a table-valued parameter of type ONEX.PARAMSTABLE,
                    // with one ID and RATE row per component.
                    Cmd.Parameters.Add("@COTAXES", SqlDbType.Structured);
                    Cmd.Parameters["@COTAXES"].TypeName = "ONEX.PARAMSTABLE";
                    Cmd.Parameters["@COTAXES"].Value = CoTaxes;

                    Cmd.Parameters.Add("@NID", SqlDbType.Int);
                    Cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                    Cmd.ExecuteNonQuery();

                    // The output @NID is read only for a new record; an edited record keeps its
                    // existing ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Cmd.Parameters["@NID"].Value;
                    }
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }

                // The window closes only after a save that set Done; otherwise it stays open for
                // correction.
                if (Params.Done)
                    Close();
                else
                    MainTaxName.Focus();
            }
        }
    }
}
