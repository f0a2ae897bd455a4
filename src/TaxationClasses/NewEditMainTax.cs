/*
 * Provides the window for creating or editing a main tax and its component rates, one per non-cess
 * tax type. On load, GetData fills the shared table T with every non-cess tax type and any rate
 * already stored for Params.ID. For an existing record it also fills the name, rate and account
 * set. StartComponentGrid then shows T in a grid where only the rate column gets a number editor,
 * through ProcessKey and ProcessData. Save_Click sends the header fields and the positive rates
 * from T to one stored procedure. It then writes the resulting ID and Done back into Params for
 * the caller.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
    public partial class NewEditMainTax : Window
    {
        /// <summary>
        /// Holds one row per non-cess tax type with ID, NAME and RATE; the component grid is built
        /// over it, and GetCoTaxes reads the rates from it at save time.
        /// </summary>
        DataTable T;
        /// <summary>
        /// Set by the caller before loading; an ID above zero selects edit mode, and Save_Click
        /// writes back the assigned ID and sets Done on success.
        /// </summary>
        public IOParams Params;
        bool Started = false;

        public NewEditMainTax()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GetData();
                // AccountSet.ID is filled inside GetData, so ReadData must come after it; a failed
                // read marks the window invalid but loading continues.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    if (!AccountSet.ReadData())
                        this.Invalidate();
                }
                else
                    Title = "New " + Title;
                // The grid is started after GetData because it binds to the table T that GetData
                // fills.
                StartComponentGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Set outside the try, so it becomes true even when loading failed.
            Started = true;
            MainTaxName.Focus();
        }

        public void GetData()
        {
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                // The left join keeps every non-cess tax type even when no component row exists
                // for this main tax, and the CASE turns the missing rate into 0; a type with no
                // stored rate therefore appears with 0 and can be given one in the grid.
                string Text = "SELECT T.ID, T.NAME, CASE WHEN C.RATE IS NULL THEN 0 ELSE C.RATE END AS RATE FROM " +
                    "(SELECT * FROM ONEX.TAXTYPE WHERE CESS = 'N') AS T LEFT OUTER JOIN " +
                    "(SELECT * FROM ONEX.COMPONENTTAX WHERE MAINTAX = @ID) AS C " +
                    "ON T.ID = C.TAXTYPE;";
                SqlCommand cmd = new SqlCommand(Text, cn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(cmd);
                DA.Fill(DS, "T");
                T = DS.Tables["T"];
                // The header row is read only in edit mode, reusing the same command and its @ID
                // parameter with new text.
                if (Params.ID > 0)
                {
                    Text = "SELECT * FROM ONEX.MAINTAX WHERE ID = @ID; ";
                    cmd.CommandText = Text;
                    DS = new DataSet();
                    DA = new SqlDataAdapter(cmd);
                    DA.Fill(DS, "T");
                    DataTable R = DS.Tables["T"];
                    // Exactly one row is expected; zero or several rows throw, and the catch below
                    // shows the message and invalidates the window.
                    if (R.Rows.Count == 1)
                    {
                        MainTaxName.Text = (string)R.Rows[0]["NAME"];
                        TaxRate.OriginalAmount = (decimal)R.Rows[0]["RATE"];
                        AccountSet.ID = (Int32)R.Rows[0]["ACCOUNTSET"];
                    }
                    else
                        throw new DorlenoException("Selected GST or VAT Rate is not available now !");
                }
            }
            catch (Exception ex)
            {
                // Errors are shown here and not rethrown, so Window_Loaded still goes on to the
                // account set and the grid.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }
        }

        private void StartComponentGrid()
        {
            // NAME fills the remaining grid width, while RATE gets a fixed width of 72 and shows
            // three decimals, right-aligned.
            DGridColumn NAME = new DGridColumn(DGridColumnType.TextBox, ComponentGrid);
            NAME.DataType = DGridDataType.String;
            NAME.Header = "Name";
            NAME.Footer = "";
            NAME.FieldName = "NAME";
            NAME.FillGrid = true;
            ComponentGrid.Columns.Add(NAME);
            DGridColumn RATE = new DGridColumn(DGridColumnType.TextBox, ComponentGrid);
            RATE.DataType = DGridDataType.Decimal;
            RATE.Header = "Rate";
            RATE.Footer = "";
            RATE.FieldName = "RATE";
            RATE.Width = 72;
            RATE.FormatString = "F3";
            RATE.Decimals = 3;
            RATE.HorizontalContentAlignment = HorizontalAlignment.Right;
            ComponentGrid.Columns.Add(RATE);
            // The key and data handlers are assigned before Start so the grid has them from its
            // first use.
            ComponentGrid.BrowseData = new BrowseTable(ComponentGrid, T);
            ComponentGrid.ProcessKey = ProcessKey;
            ComponentGrid.ProcessData = ProcessData;
            ComponentGrid.Start();
        }

        /// <summary>
        /// Switches the editor to a number box only when an edit key or Enter is pressed on the
        /// RATE column; no edit mode is set here for NAME. Returns true only for Enter.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool RetVal = false;
            DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];
            DataRow R = Grid.BrowseData.GetRow(Grid.CurrentRow);
            bool EditAllowed = DGrid.IsEditKey(Key);
            if (EditAllowed || Key == Key.Enter)
            {
                if (Column.FieldName == "RATE")
                    ComponentGrid.SetEditMode(DGridEditBoxType.NumberBox);
                if (Key == Key.Enter)
                    RetVal = true;
            }
            return RetVal;
        }

        /// <summary>
        /// Copies the number box amount into RATE of the row being edited; any other column is left
        /// unchanged, and the result is always true.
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
        /// Builds the table-valued parameter from T with only rates above zero. For example, types
        /// with rates 5, 0 and 2.5 give two rows, so setting a rate to 0 leaves that type out of
        /// the save.
        /// </summary>
        private DataTable GetCoTaxes()
        {
            DataTable PT = CommonSQL.GetParamsTable();
            foreach (DataRow R in T.Rows)
            {
                if ((decimal)R["RATE"] > 0.0M)
                {
                    DataRow r = PT.NewRow();
                    r["ID"] = R["ID"];
                    r["RATE"] = R["RATE"];
                    PT.Rows.Add(r);
                }
            }
            return PT;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection cn = null;
                try
                {                    
                    string Name = Utility.GetValidatedSQLText(MainTaxName.Text).Trim();                   
                    if (string.IsNullOrEmpty(Name))
                        throw new DorlenoException("Legal Name is empty !");
                    DataTable PT = GetCoTaxes();
                    cn = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITMAINTAX @OPERATOR, @SESSION, @ID, @NAME, @RATE, " +
                        "@ACCOUNTSET, @COTAXES, @NID OUTPUT", cn);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", Name);
                    cmd.Parameters.AddWithValue("@RATE", TaxRate.Amount);
                    cmd.Parameters.AddWithValue("@ACCOUNTSET", AccountSet.ID);
                    // Passed as a structured parameter of type ONEX.PARAMSTABLE, whose shape must
                    // match the ID and RATE columns filled by GetCoTaxes.
                    cmd.Parameters.Add("@COTAXES", SqlDbType.Structured);
                    cmd.Parameters["@COTAXES"].TypeName = "ONEX.PARAMSTABLE";
                    cmd.Parameters["@COTAXES"].Value = PT;
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    if (Params.ID == 0)
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(cn);
                }
                // After a caught error Done stays as it was, so the window stays open with focus
                // on the name for correction.
                if (Params.Done)
                    Close();
                else
                    MainTaxName.Focus();
            }
        }
    }
}
