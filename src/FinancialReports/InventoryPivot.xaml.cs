/*
 * Turns a caller-supplied valuation table T into the rows shown in the grid, grouped by the key
 * named in Column. The caller must set Column, Date and T before the window loads. In T, column 0
 * holds the group key, beside decimal OVALUE and CVALUE. For the flat groupings, each T row
 * becomes one PT row whose name comes from settings lists or a database lookup. For GOODSGROUP,
 * the category tree is loaded into TPT, Bubble adds each T row's values to its category and every
 * ancestor, and Drill copies the tree depth-first into PT with indented names. StartGrid then
 * binds PT to PivotGrid.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    public partial class InventoryPivot : Window
    {
        /// <summary>
        /// Grouping key; a value other than the five handled leaves PT empty and the grid shows no
        /// rows.
        /// </summary>
        public string Column;
        /// <summary>
        /// Closing date, used here only in the closing-value column tooltip.
        /// </summary>
        public DateTime Date;
        /// <summary>
        /// Source rows: the key in column 0 is read as a string for GOODSTYPE and as an int for
        /// every other grouping.
        /// </summary>
        public System.Data.DataTable T;
        /// <summary>
        /// Rows shown in the grid, in the order they are added.
        /// </summary>
        public System.Data.DataTable PT;
        /// <summary>
        /// Working copy of the category tree with accumulated totals, filled only for GOODSGROUP.
        /// </summary>
        public System.Data.DataTable TPT;

        public InventoryPivot()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the XAML elements already exist when shared
            // window settings are applied.
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The result table
            PT = new System.Data.DataTable();
            System.Data.DataColumn C = new System.Data.DataColumn("NAME", typeof(string));
            PT.Columns.Add(C);
            C = new System.Data.DataColumn("OVALUE", typeof(decimal));
            PT.Columns.Add(C);
            C = new System.Data.DataColumn("CVALUE", typeof(decimal));
            PT.Columns.Add(C);
            // The tree table
            TPT = new System.Data.DataTable();
            C = new System.Data.DataColumn("NAME", typeof(string));
            TPT.Columns.Add(C);
            C = new System.Data.DataColumn("OVALUE", typeof(decimal));
            TPT.Columns.Add(C);
            C = new System.Data.DataColumn("CVALUE", typeof(decimal));
            TPT.Columns.Add(C);
            C = new System.Data.DataColumn("ID", typeof(int));
            TPT.Columns.Add(C);
            C = new System.Data.DataColumn("PARENT", typeof(int));
            TPT.Columns.Add(C);

            // PT and TPT are created above because BuildPivot and its helpers add rows to them; a
            // failure here invalidates the window and shows the error, and focus is still pushed
            // afterwards.
            try
            {
                BuildPivot();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        public void BuildPivot()
        {
            // Serial columns
            if (Column == "GOODSTYPE")
                foreach (System.Data.DataRow R in T.Rows)
                {
                    System.Data.DataRow NR = PT.NewRow();
                    // The string key is passed to Lists.GetGoodsType for the display name.
                    NR["NAME"] = Lists.GetGoodsType((string)R[0]);
                    NR["OVALUE"] = R["OVALUE"];
                    NR["CVALUE"] = R["CVALUE"];
                    PT.Rows.Add(NR);
                }
            else if (Column == "LOCATION")
                foreach (System.Data.DataRow R in T.Rows)
                {
                    System.Data.DataRow NR = PT.NewRow();
                    int I = (int)R[0];
                    // The placeholder is kept when no configured location has a matching ID.
                    NR["NAME"] = "(No Location)";
                    foreach (var i in Settings.InventoryLocations)
                        if (i.ID == I)
                        { NR["NAME"] = i.Name; break; }
                    NR["OVALUE"] = R["OVALUE"];
                    NR["CVALUE"] = R["CVALUE"];
                    PT.Rows.Add(NR);
                }
            else if (Column == "MAINTAX")
                foreach (System.Data.DataRow R in T.Rows)
                {
                    System.Data.DataRow NR = PT.NewRow();
                    int I = (int)R[0];
                    // The placeholder label takes its wording from the configured tax system name.
                    NR["NAME"] = "(No " + Settings.Global.TaxSystem + ")";
                    foreach (var i in Settings.TaxSystem.MainTaxes)
                        if (i.ID == I)
                        { NR["NAME"] = i.Name; break; }
                    NR["OVALUE"] = R["OVALUE"];
                    NR["CVALUE"] = R["CVALUE"];
                    PT.Rows.Add(NR);
                }
            else if (Column == "GOODSCOMPANY")
            {
                bool Fetched = false;
                // This local T shadows the field, so inside this block T is the manufacturer list
                // and this.T is the source data.
                System.Data.DataTable T = default;
                SqlConnection CN = null;
                try
                {
                    CN = ConnectionString.GetConnection();
                    SqlCommand CM = new SqlCommand("SELECT ID, NAME FROM ONEX.GOODSCOMPANY;", CN);
                    System.Data.DataSet DS = new System.Data.DataSet();
                    SqlDataAdapter AD = new SqlDataAdapter(CM);
                    AD.Fill(DS, "M");
                    T = DS.Tables["M"];
                    // The flag is set only after the fill succeeds, so a failed query shows the
                    // error and leaves PT empty for this grouping instead of throwing.
                    Fetched = true;
                }
                catch (Exception EX)
                {
                    Fetched = false;
                    ExceptionMessage.ShowError(EX, this.Title);
                }
                finally
                {
                    // Runs on success and failure alike, so the connection is closed either way.
                    ConnectionString.CloseConnection(CN);
                }
                if (Fetched)
                    foreach (System.Data.DataRow R in this.T.Rows)
                    {
                        System.Data.DataRow NR = this.PT.NewRow();
                        int Id = (int)R[0];
                        NR["NAME"] = "(No " + Settings.Global.Manufacturer + ")";
                        // A linear scan runs for each source row, so the cost grows with source
                        // rows times manufacturers.
                        foreach (System.Data.DataRow Rw in T.Rows)
                            if ((int)Rw["ID"] == Id)
                            { NR["NAME"] = Rw["NAME"]; break; }
                        NR["OVALUE"] = R["OVALUE"];
                        NR["CVALUE"] = R["CVALUE"];
                        this.PT.Rows.Add(NR);
                    }
            }
            // Tree columns
            else if (Column == "GOODSGROUP")
            {
                bool Fetched = false;
                // Again a shadowing local: the category list, not the source data.
                System.Data.DataTable T = null;
                SqlConnection CN = null;
                try
                {
                    CN = ConnectionString.GetConnection();
                    SqlCommand CM = new SqlCommand("SELECT ID, NAME, PARENT FROM ONEX.GOODSGROUP;", CN);
                    System.Data.DataSet DS = new System.Data.DataSet();
                    SqlDataAdapter AD = new SqlDataAdapter(CM);
                    AD.Fill(DS, "G");
                    T = DS.Tables["G"];
                    Fetched = true;
                }
                catch (Exception EX)
                {
                    Fetched = false;
                    ExceptionMessage.ShowError(EX, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(CN);
                }
                if (Fetched)
                {
                    // Every category is copied with zero totals so that Bubble has a value to add
                    // to.
                    foreach (System.Data.DataRow R in T.Rows)
                    {
                        System.Data.DataRow TR = TPT.NewRow();
                        TR["ID"] = R["ID"];
                        TR["NAME"] = R["NAME"];
                        TR["PARENT"] = R["PARENT"];
                        TR["OVALUE"] = 0;
                        TR["CVALUE"] = 0;
                        TPT.Rows.Add(TR);
                    }
                    // Each source row is matched by ID against the tree rows.
                    foreach (System.Data.DataRow R in this.T.Rows)
                    {
                        int Id = (int)R[0];
                        bool Found = false;
                        foreach (System.Data.DataRow TR in TPT.Rows)
                        {
                            if ((int)TR["ID"] == Id)
                            {
                                Bubble(TR, (decimal)R["OVALUE"], (decimal)R["CVALUE"]);
                                Found = true;
                                break;
                            }
                        }
                        // Each unmatched source row adds its own "(No Category)" root with ID 0,
                        // so two unmatched keys give two such rows.
                        if (!Found)
                        {
                            System.Data.DataRow NR = TPT.NewRow();
                            NR["ID"] = 0;
                            NR["PARENT"] = 0;
                            NR["NAME"] = "(No Category)";
                            NR["OVALUE"] = R["OVALUE"];
                            NR["CVALUE"] = R["CVALUE"];
                            TPT.Rows.Add(NR);
                        }
                    }
                    // Roots are rows with PARENT 0, drilled in TPT order. Example: A(ID 1, PARENT
                    // 0) and B(ID 2, PARENT 1), with source values 10/20 on B, give B = 10/20 and
                    // A = 10/20, so PT reads "A" then "     B", both showing 10/20.
                    foreach (System.Data.DataRow R in TPT.Rows)
                        if ((int)R["PARENT"] == 0)
                        {
                            Drill(R);
                        }
                }
            }
        }

        /// <summary>
        /// Adds the values to this row, then recurses into every row whose ID equals its PARENT.
        /// Example: 5 added to C(3, parent 2) also reaches B(2, parent 1) and A(1, parent 0), where
        /// the recursion stops because PARENT is not above 0.
        /// </summary>
        public void Bubble(System.Data.DataRow R, decimal OValue, decimal CValue)
        {
            R["OVALUE"] = (decimal)R["OVALUE"] + OValue;
            R["CVALUE"] = (decimal)R["CVALUE"] + CValue;
            int I = (int)R["PARENT"];
            if (I > 0)
                foreach (System.Data.DataRow Ro in TPT.Rows)
                {
                    if ((int)Ro["ID"] == I)
                    {
                        Bubble(Ro, OValue, CValue);
                    }
                }
        }

        public void Drill(System.Data.DataRow R, int Level = 0)
        {
            // Appends this row before its children, so parents always precede their descendants in
            // PT.
            System.Data.DataRow NR = PT.NewRow();
            // The indent is five spaces per level, so a grandchild at Level 2 gets ten spaces.
            NR["NAME"] = new string(' ', Level * 5) + (string)R["NAME"];
            NR["OVALUE"] = R["OVALUE"];
            NR["CVALUE"] = R["CVALUE"];
            PT.Rows.Add(NR);
            // Every child is found by a full scan of TPT, so the walk costs rows squared; the
            // children keep TPT order.
            foreach (System.Data.DataRow C in TPT.Rows)
            {
                // Sometimes 'No Category' do have 'No Category' children hence no cycle.
                // The criteria here cycle childs without the actual parent
                //    or cycles childs of 'No Category'
                // It will cycle childs of a category having category (0, 'No Category')
                //    because they are not 'No Category' themselves
                if ((int)R["ID"] != 0 && (int)C["PARENT"] == (int)R["ID"])
                {
                    Drill(C, Level + 1);
                }
            }
        }

        public void StartGrid()
        {
            // Assign Columns.
            DGridColumn C = null;
            // Each column's FieldName binds it to the PT column of the same name.
            C = new DGridColumn(DGridColumnType.TextBox, PivotGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            PivotGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, PivotGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Op.Val";
            // The opening tooltip shows the configured start date, while the closing one shows
            // Date.
            C.ToolTip = "Opening Value\n" + Settings.StartDate.Value.ToLongDateString();
            C.Footer = "";
            C.FieldName = "OVALUE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            PivotGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, PivotGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Value";
            C.ToolTip = "Closing Value\n" + Date.ToLongDateString();
            C.Footer = "";
            C.FieldName = "CVALUE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            PivotGrid.Columns.Add(C);

            // Create browse table.
            PivotGrid.BrowseData = new BrowseTable(PivotGrid, PT);

            // Start grid.
            PivotGrid.Start();
        }

        private void PushFocus()
        {
            // Gives the grid keyboard focus; it runs after a failed load as well.
            PivotGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        { Close(); }

        /// <summary>
        /// Handler for the Close button declared in the XAML.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        { Close(); }
    }
}
