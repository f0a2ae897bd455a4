/*
 * Shows a window listing names with their net amounts (credit minus debit) taken from the
 * caller-set table T, with the grand total in the amount column's footer. On load it defines the
 * SUMMARY columns, binds SUMMARY to the grid in StartGrid, then fills it in DrawReport; Refresh
 * reruns DrawReport on the same bound table. T, and G for grouped mode, must be set before the
 * window loads, since DrawReport reads them directly. Rows of type "A" come after rows of type "G"
 * in both modes; rows of other types are skipped.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
	public partial class WOISummary : Window
	{
	    /// <summary>
	    /// Rows are read by TYPE (string), NAME, CREDIT and DEBIT (decimal), plus GOODSGROUP (int)
	    /// in grouped mode.
	    /// </summary>
	    public DataTable T = null;
		/// <summary>
		/// Group list whose int ID is matched against T's GOODSGROUP and whose NAME labels the
		/// merged rows.
		/// </summary>
		public DataTable G = null;
		public DataTable SUMMARY = null;

		public WOISummary()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{
		    // Created only here and bound once in StartGrid; DrawReport clears and refills it, so
		    // the grid keeps the same source.
		    SUMMARY = new DataTable();
            DataColumn Col = new DataColumn("NAME", Type.GetType("System.String"));
		    SUMMARY.Columns.Add(Col);

            Col = new DataColumn("TYPE", Type.GetType("System.String"));
            SUMMARY.Columns.Add(Col);

            Col = new DataColumn("ID", Type.GetType("System.Int32"));
            SUMMARY.Columns.Add(Col);

            Col = new DataColumn("AMOUNT", Type.GetType("System.Decimal"));
            SUMMARY.Columns.Add(Col);

            // SUMMARY must exist before StartGrid binds it, and the grid columns must exist before
            // DrawReport sets the AMOUNT footer.
            StartGrid();
			DrawReport();
			PushFocus();
		}

		void Window_Close(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

        private void DrawReport()
        {
			try
			{
                decimal Total = 0.00M;
                // Clearing first lets Refresh rebuild the list instead of appending to it.
                SUMMARY.Rows.Clear();

                // An indeterminate (null) check state is not equal to false, so it takes the
                // grouped branch.
                if (Grouped.IsChecked == false)
                {
                    foreach (DataRow R in T.Rows)
                    {
                        if ((string)R["TYPE"] == "G")
                        {
                            DataRow SRow = SUMMARY.NewRow();
                            SRow["NAME"] = R["NAME"];
                            decimal Amount = (decimal)R["CREDIT"] - (decimal)R["DEBIT"];
                            SRow["AMOUNT"] = Amount;
                            Total += Amount;
                            SUMMARY.Rows.Add(SRow);
                        }
                    }

                    foreach (DataRow R in T.Rows)
                    {
                        if ((string)R["TYPE"] == "A")
                        {
                            DataRow SRow = SUMMARY.NewRow();
                            SRow["NAME"] = R["NAME"];
                            decimal Amount = (decimal)R["CREDIT"] - (decimal)R["DEBIT"];
                            SRow["AMOUNT"] = Amount;
                            Total += Amount;
                            SUMMARY.Rows.Add(SRow);
                        }
                    }
                }
                else
                {
                    // Adds one zero-amount header row per group in G that has at least one "G" row
                    // in T, in G's order; the break keeps it to one row per group.
                    foreach (DataRow PREF in G.Rows)
                    {
                        foreach (DataRow R in T.Rows)
                        {
                            if ((string)R["TYPE"] == "G" && (int)R["GOODSGROUP"] == (int)PREF["ID"])
                            {
                                DataRow SRow = SUMMARY.NewRow();
                                SRow["NAME"] = PREF["NAME"];
                                SRow["TYPE"] = "G";
                                SRow["ID"] = R["GOODSGROUP"];
                                SRow["AMOUNT"] = 0;
                                SUMMARY.Rows.Add(SRow);
                                break;
                            }
                        }
                    }

                    // Each "G" row adds its net to the first summary row with the matching ID. For
                    // example, two rows in group 5 with 100/30 and 20/0 credit/debit produce one
                    // row of 90.
                    foreach (DataRow R in T.Rows)
                    {
                        if ((string)R["TYPE"] == "G")
                        {
                            DataRow GRow = null;
                            foreach (DataRow RSUM in SUMMARY.Rows)
                            {
                                if ((string)RSUM["TYPE"] == "G" && (int)R["GOODSGROUP"] == (int)RSUM["ID"])
                                {
                                    GRow = RSUM;
                                    break;
                                }
                            }

                            // A goods group missing from G gets a separate row for every T row,
                            // named from T; its type "N" keeps the lookup above from ever merging
                            // into it.
                            if (GRow == null)
                            {
                                GRow = SUMMARY.NewRow();
                                GRow["NAME"] = R["NAME"];
                                GRow["TYPE"] = "N";
                                GRow["ID"] = 0;
                                GRow["AMOUNT"] = 0;
                                SUMMARY.Rows.Add(GRow);
                            }

                            // The total takes in every net amount, whether the row was merged or
                            // not.
                            decimal Amount = (decimal)R["CREDIT"] - (decimal)R["DEBIT"];
                            GRow["AMOUNT"] = (decimal)GRow["AMOUNT"] + Amount;
                            Total += Amount;
                        }
                    }

                    foreach (DataRow R in T.Rows)
                    {
                        if ((string)R["TYPE"] == "A")
                        {
                            DataRow SRow = SUMMARY.NewRow();
                            SRow["NAME"] = R["NAME"];
                            decimal Amount = (decimal)R["CREDIT"] - (decimal)R["DEBIT"];
                            SRow["AMOUNT"] = Amount;
                            Total += Amount;
                            SUMMARY.Rows.Add(SRow);
                        }
                    }
                }

                WOISGrid.GetColumn("AMOUNT").Footer = Total.ToString(Settings.Global.NumberFormat);
                WOISGrid.ResetGrid();
			}
			catch (Exception Except)
			{
				// If an exception occurs before the footer is set, the footer keeps its previous
				// value.
				ExceptionMessage.ShowError(Except, this.Title);
			}
		}

		void Exit_Click (object sender, RoutedEventArgs e)
		{
			Close();
		}

		public void PushFocus()
		{
            WOISGrid.Focus();
		}

		public void StartGrid()
		{
			DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, WOISGrid);
			Col.DataType = DGridDataType.String;
			Col.Header = "Particulars";
			Col.Footer = "";
			Col.FieldName = "NAME";
			Col.FillGrid = true;
			WOISGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, WOISGrid);
			Col.DataType = DGridDataType.Decimal;
			Col.Header = "Amount";
			Col.Footer = "T O T A L";
			Col.FieldName = "AMOUNT";
			Col.FormatString = Settings.Global.NumberFormat;
			Col.CoerceDecimal = Utility.CoerceDecimal;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			WOISGrid.Columns.Add(Col);
			
			// The grid displays SUMMARY's rows, so refilling the table in DrawReport and then
			// calling ResetGrid updates the display.
			WOISGrid.BrowseData = new BrowseTable(WOISGrid, SUMMARY);
			WOISGrid.Start();
		}

        /// <summary>
        /// Rebuilds using the current state of the Grouped box.
        /// </summary>
        void Refresh_Click(object sender, RoutedEventArgs e)
        {
            DrawReport();
            PushFocus();
        }
    }
}
