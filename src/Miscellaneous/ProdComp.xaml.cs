/*
 * Shows how much of a produced item and of each of its raw materials went into each bill of
 * materials (BOM), as a grid and a bar-style graph. The caller sets Goods and Result before the
 * window loads. Window_Loaded folds Result into one table row per BOM and collects every other
 * goods id as a raw material for GoodsList. GetData then refills that table's value columns for
 * either the produced item or the selected raw material, and redraws the graph from the field
 * picked by the checked option. The Started flag keeps the selection and option handlers from
 * calling GetData until loading has finished.
 */
using Dorleno;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous ;

    /// <summary>
    /// Interaction logic for ProdComp.xaml
    /// </summary>
    public partial class ProdComp : Window
    {
        /// <summary>
        /// Id of the produced item. Result rows with this GOODS value describe the product, and all
        /// other rows become raw materials.
        /// </summary>
        public int Goods;
        /// <summary>
        /// Must hold int BOM and GOODS, string NAME, SHORTNAME and GOODSNAME, and decimal value
        /// columns, because Window_Loaded and GetData cast them directly.
        /// </summary>
        public DataTable Result;
        /// <summary>
        /// Stays false while loading, so the SelectionChanged raised by setting SelectedIndex runs
        /// no GetData before the grid exists. It also stays false if loading fails.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// One row per distinct BOM. GetData overwrites the UNIT and value columns each time.
        /// </summary>
        private DataTable T;

        /// <summary>
        /// Distinct non-product goods, in the order they are first met in Result. It is bound to
        /// GoodsList.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<GeneralClass> RawMaterials = new System.Collections.ObjectModel.ObservableCollection<GeneralClass>();

        public ProdComp()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                T = new DataTable();

                DataColumn dcBOM = new DataColumn("BOM", typeof(int)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("NAME", typeof(string)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("SHORTNAME", typeof(string)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("STARTED", typeof(DateTime)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("ENDED", typeof(DateTime)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("DAYS", typeof(int)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("UNIT", typeof(string)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("QUANTITY", typeof(decimal)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("AMOUNT", typeof(decimal)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("UQTY", typeof(decimal)); T.Columns.Add(dcBOM);
                dcBOM = new DataColumn("UAMT", typeof(decimal)); T.Columns.Add(dcBOM);

                // Uses a linear search per row. For example, rows (BOM 5, goods 10), (BOM 5, goods
                // 20) and (BOM 6, goods 20) with Goods 10 give T rows for BOMs 5 and 6 and a
                // RawMaterials list of [20].
                foreach (DataRow R in Result.Rows)
                {
                    int B = (int)R["BOM"];

                    DataRow TR = null;

                    foreach (DataRow T1 in T.Rows)
                    {
                        if ((int)T1["BOM"] == B)
                        {
                            TR = T1;
                            break;
                        }
                    }

                    // The BOM's name and dates come from the first Result row with that BOM. Later
                    // rows for the same BOM do not change them.
                    if (TR == null)
                    {
                        TR = T.NewRow();
                        TR["BOM"] = R["BOM"];
                        TR["NAME"] = R["NAME"];
                        TR["SHORTNAME"] = R["SHORTNAME"];
                        TR["STARTED"] = R["STARTED"];
                        TR["ENDED"] = R["ENDED"];
                        TR["DAYS"] = R["DAYS"];
                        T.Rows.Add(TR);
                    }

                    // The product itself is left out, so the list holds only raw materials.
                    if ((int)R["GOODS"] != Goods)
                    {
                        GeneralClass G = null;

                        foreach (GeneralClass G1 in RawMaterials)
                        {
                            if (G1.ID == (int)R["GOODS"])
                            {
                                G = G1;
                                break;
                            }
                        }

                        if (G == null)
                        {
                            G = new GeneralClass();

                            G.ID = (int)R["GOODS"];
                            G.Name = (string)R["GOODSNAME"];

                            RawMaterials.Add(G);
                        }
                    }
                }

                GoodsList.ItemsSource = RawMaterials;
                GoodsList.SelectedIndex = 0;


                // StartGrid must run first, because it binds T to the grid, and GetData then
                // resets that grid.
                StartGrid();
                GetData();

                Started = true;
            }
            catch (Exception Ex)
            {
                // Started is left false here, so later selection and option changes do nothing.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }
      

        /// <summary>
        /// Builds the columns in display order. Each FieldName must match a column of T, and
        /// BrowseTable binds the grid to T itself, so GetData's writes into T appear after
        /// POCGrid.Reset.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            POCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Short";
            Col.Footer = "";
            Col.FieldName = "SHORTNAME";
            POCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Started";
            Col.ToolTip = "Date Started";
            Col.Footer = "";
            Col.FieldName = "STARTED";
            Col.FormatString = Settings.Global.DateFormatString;
            POCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Ended";
            Col.ToolTip = "Date Ended";
            Col.Footer = "";
            Col.FieldName = "ENDED";
            Col.FormatString = Settings.Global.DateFormatString;
            POCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "Days";
            Col.Footer = "";
            Col.FieldName = "DAYS";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            POCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Unit";
            Col.Footer = "";
            Col.FieldName = "UNIT";
            POCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Quantity";
            Col.ToolTip = "Total Quantity";
            Col.Footer = "";
            Col.FieldName = "QUANTITY";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            POCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "per Unit";
            Col.ToolTip = "Quantity per Unit Production";
            Col.Footer = "";
            Col.FieldName = "UQTY";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            POCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Amount";
            Col.ToolTip = "Total Amount";
            Col.Footer = "";
            Col.FieldName = "AMOUNT";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            POCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, POCGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "per Unit";
            Col.Footer = "";
            Col.ToolTip = "Amount per Unit Production";
            Col.FieldName = "UAMT";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            POCGrid.Columns.Add(Col);

            POCGrid.BrowseData = new BrowseTable(POCGrid, T);
            POCGrid.Start();
        }

        /// <summary>
        /// Returns focus to the grid. GetData calls this even after an error.
        /// </summary>
        private void PushFocus()
        {
            POCGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Switching what the graph shows only refreshes the data after loading has finished.
        /// </summary>
        private void Graph_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                GetData();
            }
        }

        private void GoodsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                GetData();
            }
        }

        /// <summary>
        /// Rebuilds the per-BOM values and the graph for the goods chosen by the option buttons.
        /// </summary>
        private void GetData()
        {
            try
            {
                string Field = "";
                DataRow NR;
                // This local shadows the Goods field. The product id is read explicitly through
                // this.Goods.
                int Goods = 0;

                // Clears every BOM first, so a BOM with no row for the chosen goods shows an empty
                // unit and zero values.
                foreach (DataRow NR1 in T.Rows)
                {
                    NR1["UNIT"] = "";
                    NR1["QUANTITY"] = 0;
                    NR1["AMOUNT"] = 0;
                    NR1["UQTY"] = 0;
                    NR1["UAMT"] = 0;
                }

                Goods = 0;

                // The PQ and PP options show the produced item. All other options show the raw
                // material selected in GoodsList.
                if (PQ.IsChecked == true || PP.IsChecked == true)
                {
                    Goods = this.Goods;
                    ProductionGraph.CaptionText = FC.Text;
                }
                else
                {
                    Goods = 0;

                    // With no raw materials, Goods stays 0, so rows are copied only if Result has
                    // a GOODS value of 0.
                    if (RawMaterials.Count > 0)
                    {
                        Goods = ((GeneralClass)GoodsList.SelectedValue).ID;
                    }

                    ProductionGraph.CaptionText = CC.Text;
                }

                // For a matching row, the BOM's UNIT and value columns are copied into T. If
                // Result has two rows with the same BOM and goods, the later row wins.
                foreach (DataRow DR in Result.Rows)
                {
                    if ((int)DR["GOODS"] == Goods)
                    {
                        int BOM = (int)DR["BOM"];

                        foreach (DataRow NR1 in T.Rows)
                        {
                            // T holds each BOM once, so the search stops at the first hit.
                            if ((int)NR1["BOM"] == BOM)
                            {
                                NR1["UNIT"] = DR["UNIT"];
                                NR1["QUANTITY"] = DR["QUANTITY"];
                                NR1["AMOUNT"] = DR["AMOUNT"];
                                NR1["UQTY"] = DR["UQTY"];
                                NR1["UAMT"] = DR["UAMT"];
                                break;
                            }
                        }
                    }
                }

                // These checks run in order and a later match overrides an earlier one. For
                // example, PQ gives QUANTITY and GA gives AMOUNT. One of these options must be
                // checked, or Field stays empty and the column lookup below throws into the catch.
                if (PQ.IsChecked == true || GQ.IsChecked == true)
                {
                    Field = "QUANTITY";
                }

                if (PP.IsChecked == true || UA.IsChecked == true)
                {
                    Field = "UAMT";
                }

                if (GA.IsChecked == true)
                {
                    Field = "AMOUNT";
                }

                if (UQ.IsChecked == true)
                {
                    Field = "UQTY";
                }

                // The graph gets one point per BOM, in T's order, with SHORTNAME on X. A DBNull
                // value, which can only come from Result, is plotted as 0. Any other value must be
                // a boxed decimal for the cast to succeed.
                ProductionGraph.T.Rows.Clear();

                foreach (DataRow R in T.Rows)
                {
                    NR = ProductionGraph.T.NewRow();
                    NR["X"] = (string)R["SHORTNAME"];
                    NR["Y"] = R[Field] != DBNull.Value ?  (decimal)R[Field] : 0;
                    ProductionGraph.T.Rows.Add(NR);
                }

                // Redraws the grid from T, which was changed in place above.
                POCGrid.Reset();

                ProductionGraph.PaintGraph();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Runs after the catch, so the grid regains focus whether or not the refresh
            // succeeded.
            PushFocus();
        }
    }
