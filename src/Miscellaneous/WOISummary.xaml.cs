/*
 * Builds a profit summary from the work-order lines in T and the goods groups in G, and shows it
 * in WOISGrid with the net total in the amount footer. Window_Loaded first gives SUMMARY its
 * columns, then StartGrid binds the grid to that table, then DrawReport fills it. Refresh reruns
 * DrawReport. SUMMARY stays the same object throughout, so DrawReport clears and refills it rather
 * than replacing it. T and G are read but never written here.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class WOISummary : Window
    {
        /// <summary>
        /// Rows need TYPE ("G" goods or "A" account), NAME, decimal CREDIT and DEBIT, and for goods
        /// an int GOODSGROUP; a DBNull in any cast column throws into DrawReport's catch.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// Goods groups matched by int ID, shown by NAME.
        /// </summary>
        public DataTable G;
        /// <summary>
        /// Bound to the grid through BrowseTable, so it must keep its identity across refreshes.
        /// </summary>
        public DataTable SUMMARY;
        
        public WOISummary()
        {
            InitializeComponent();
            
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The columns must exist before StartGrid wraps the table, and StartGrid must run
            // before DrawReport sets the grid footer.
            SUMMARY = new DataTable();
            var C = new DataColumn("NAME", typeof(string)); 
            SUMMARY.Columns.Add(C);
            C = new DataColumn("TYPE", typeof(string));
            SUMMARY.Columns.Add(C);
            C = new DataColumn("ID", typeof(int));
            SUMMARY.Columns.Add(C);
            C = new DataColumn("AMOUNT", typeof(decimal));
            SUMMARY.Columns.Add(C);

            StartGrid();
            
            DrawReport();
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        
        /// <summary>
        /// Goods rows are always added before account rows, and PL sums every net. Example: goods
        /// credit 500, debit 200 gives 300; account debit 120 gives -120; the footer shows 180.
        /// </summary>
        private void DrawReport()
        {
            try
            {
                DataRow R;
                decimal PL;

                PL = 0;
                SUMMARY.Rows.Clear();
                // An indeterminate (null) check state is not false, so it takes the grouped
                // branch.
                if (Grouped.IsChecked == false)
                {
                    foreach (DataRow R1 in T.Rows)
                    {
                        if ((string)R1["TYPE"] == "G")
                        {
                            R = SUMMARY.NewRow();
                            R["NAME"] = R1["NAME"];
                            var AMOUNT = (decimal)R1["CREDIT"] - (decimal)R1["DEBIT"];
                            R["AMOUNT"] = AMOUNT;
                            PL += AMOUNT;
                            SUMMARY.Rows.Add(R);
                        }
                    }
                    
                    foreach (DataRow R1 in T.Rows)
                    {
                        if ((string)R1["TYPE"] == "A")
                        {
                            R = SUMMARY.NewRow();
                            R["NAME"] = R1["NAME"];
                            var AMOUNT = (decimal)R1["CREDIT"] - (decimal)R1["DEBIT"];
                            R["AMOUNT"] = AMOUNT;
                            PL += AMOUNT;
                            SUMMARY.Rows.Add(R);
                        }
                    }
                }
                else
                {
                    // Adds one zero-amount row per group that has at least one goods line, in G's
                    // order; the break stops duplicates, and groups with no lines get no row.
                    foreach (DataRow GroupRow in G.Rows)
                    {
                        foreach (DataRow R1 in T.Rows)
                        {
                            if ((string)R1["TYPE"] == "G" && (int)R1["GOODSGROUP"] == (int)GroupRow["ID"])
                            {
                                R = SUMMARY.NewRow();
                                R["NAME"] = GroupRow["NAME"];
                                R["TYPE"] = "G";
                                R["ID"] = R1["GOODSGROUP"];
                                R["AMOUNT"] = 0m;
                                SUMMARY.Rows.Add(R);
                                break;
                            }
                        }
                    }

                    // Account rows are only added after this pass because they leave TYPE as
                    // DBNull, and the string cast on SR["TYPE"] would throw on them.
                    foreach (DataRow R1 in T.Rows)
                    {
                        if ((string)R1["TYPE"] == "G")
                        {
                            DataRow GR = null;
                            foreach (DataRow SR in SUMMARY.Rows)
                            {
                                if ((string)SR["TYPE"] == "G" && (int)R1["GOODSGROUP"] == (int)SR["ID"])
                                {
                                    GR = SR;
                                    break;
                                }
                            }
                            // A goods line whose group is not in G gets its own row typed "N".
                            // That type never matches the "G" test, so two such lines with the
                            // same group give two rows, not one.
                            if (GR == null)
                            {
                                GR = SUMMARY.NewRow();
                                GR["NAME"] = R1["NAME"];
                                GR["TYPE"] = "N";
                                GR["ID"] = 0;
                                GR["AMOUNT"] = 0m;
                                SUMMARY.Rows.Add(GR);
                            }
                            var AMOUNT = (decimal)R1["CREDIT"] - (decimal)R1["DEBIT"];
                            GR["AMOUNT"] = (decimal)GR["AMOUNT"] + AMOUNT;
                            PL += AMOUNT;
                        }
                    }
                    
                    foreach (DataRow R1 in T.Rows)
                    {
                        if ((string)R1["TYPE"] == "A")
                        {
                            R = SUMMARY.NewRow();
                            R["NAME"] = R1["NAME"];
                            var AMOUNT = (decimal)R1["CREDIT"] - (decimal)R1["DEBIT"];
                            R["AMOUNT"] = AMOUNT;
                            PL += AMOUNT;
                            SUMMARY.Rows.Add(R);
                        }
                    }
                }

                // Replaces the "T O T A L" footer set in StartGrid with the formatted sum.
                WOISGrid.GetColumn("AMOUNT").Footer = PL.ToString(Settings.Global.NumberFormat);

                WOISGrid.ResetGrid();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            WOISGrid.Focus();
        }

        /// <summary>
        /// The name column fills the spare width and the amount column is right-aligned with the
        /// global number format.
        /// </summary>
        public void StartGrid()
        {
            var C = new DGridColumn(DGridColumnType.TextBox, WOISGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            WOISGrid.Columns.Add(C);
            
            C = new DGridColumn(DGridColumnType.TextBox, WOISGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "T O T A L";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOISGrid.Columns.Add(C);

            // SUMMARY must already exist here, which holds only when this runs from Window_Loaded.
            WOISGrid.BrowseData = new BrowseTable(WOISGrid, SUMMARY);
            WOISGrid.Start();
        }

        /// <summary>
        /// Reruns the whole build, so toggling Grouped takes effect only after this click.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            DrawReport();
            PushFocus();
        }
    }
}
