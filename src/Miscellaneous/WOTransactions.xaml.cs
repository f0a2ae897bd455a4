/*
 * Lists one work order's transactions from the DataTable supplied in Params.T. The title and the
 * amount column headers follow Params.Type. View opens the current row's document. For type "SUO",
 * Summary runs a summary query for each transaction, merges the resulting rows by TYPE and ID into
 * DS, loads the goods groups and passes both tables to a WOISummary dialog. While the queries run,
 * StartWait disables the window and StopWait always re-enables it.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using static Dorleno.Utility;

namespace Dorleno.Miscellaneous;

/// <summary>
/// Interaction logic for WOTransactions.xaml
/// </summary>
public partial class WOTransactions : Window
{
    /// <summary>
    /// Must be set before the window loads: Type, Name and T are all read in Window_Loaded and
    /// StartGrid.
    /// </summary>
    public ReportParams Params;


    public WOTransactions()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    /// <summary>
    /// Rebuilt by BuildTable each time a summary is read, so totals never carry over from an
    /// earlier run.
    /// </summary>
    DataTable DS = null;

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Title += " - ";
        // Example: Type "SUO" gives the title "Work Order Transactions - Invoices and Returns" and
        // shows the Summary button. Any type not listed leaves the title ending in " - ".
        switch (Params.Type)
        {
            case "STO":
                Title += "Issues and Returns";
                break;

            case "REC":
                Title += "Receipts and Refunds";
                break;

            case "SUO":
                Title += "Invoices and Returns";
                Summary.Visibility = Visibility.Visible;
                break;

            case "ETM":
                Title += "Estimates";
                break;
        }
        WOName.Text = Params.Name;
        HelpBox.ToolTip = Document.GetVisuals();
        StartGrid();
        PushFocus();
    }

    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    public void PushFocus()
    {
        WOTGrid.Focus();
    }

    public void StartGrid()
    {
        DGridColumn col;

        col = new(DGridColumnType.TextBox, WOTGrid)
        {
            DataType = DGridDataType.DateTime,
            Header = "Date",
            Footer = "",
            FieldName = "DATE",
            FormatString = Settings.Global.DateFormatString
        };
        WOTGrid.Columns.Add(col);

        col = new(DGridColumnType.TextBox, WOTGrid)
        {
            DataType = DGridDataType.String,
            Header = "Type",
            ToolTip="Document Type",
            Footer = "",
            FieldName = "DTYPE"
        };
        WOTGrid.Columns.Add(col);

        col = new(DGridColumnType.TextBox, WOTGrid)
        {
            DataType = DGridDataType.String,
            Header = "Number",
            Footer = "",
            FieldName = "NUMBER"
        };
        WOTGrid.Columns.Add(col);


        col = new(DGridColumnType.TextBox, WOTGrid)
        {
            DataType = DGridDataType.String,
            Header = "Particulars",
            Footer = "",
            FieldName = "PART",
            FillGrid = true
        };
        WOTGrid.Columns.Add(col);

        // The header follows the type: "STO" gives Issues, "REC" Receipts, "SUO" Invoices and
        // anything else Estimates.
        col = new(DGridColumnType.TextBox, WOTGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = Params.Type == "STO" ? "Issues" : Params.Type == "REC" ? "Receipts" : Params.Type == "SUO" ? "Invoices" : "Estimates",
            Footer = "",
            FieldName = "DEBIT",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        WOTGrid.Columns.Add(col);

        // Only "REC" gets Refunds; every other type, including unlisted ones, shows Returns.
        col = new(DGridColumnType.TextBox, WOTGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = Params.Type == "STO" ? "Returns" : Params.Type == "REC" ? "Refunds" : "Returns",
            Footer = "",
            FieldName = "CREDIT",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        WOTGrid.Columns.Add(col);

        // The grid browses the in-memory table in Params.T and runs no query. That table must also
        // hold TRANS and DOCUMENT, which View and the summary read.
        WOTGrid.BrowseData = new BrowseTable(WOTGrid, Params.T);
        WOTGrid.Start();
    }

    private void View_Click(object sender, RoutedEventArgs e)
    {
        if (WOTGrid.HasRows())
        {
            try
            {
                DataRow dr = WOTGrid.GetCurrentDataRow();
                int ID = (int)dr["TRANS"];
                int D = (int)dr["DOCUMENT"];
                // The document opens only when both the transaction and the document IDs are above
                // zero; otherwise the click does nothing but refocus the grid.
                if (ID > 0 && D > 0)
                {
                    DocumentView.ViewDocument(Document.GetDocument(D), DocumentClass.Regular, ID, this, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
        PushFocus();
    }

    private void Summary_Click(object sender, RoutedEventArgs e)
    {
        ReadDocumentSummary();
    }

    /// <summary>
    /// Disables the whole window and shows the wait icon. StopWait undoes both, and
    /// ReadDocumentSummary calls it in a finally block, so the window is re-enabled even after a
    /// failure.
    /// </summary>
    public void StartWait()
    {
        IsEnabled = false;
        WaitPanel.Visibility = Visibility.Visible;
        Wait.StartWait();
    }

    public void StopWait()
    {
        Wait.StopWait();
        WaitPanel.Visibility = Visibility.Hidden;
        IsEnabled = true;
    }

    /// <summary>
    /// Builds the empty aggregate table: one row per TYPE and ID pair, with running DEBIT and
    /// CREDIT totals.
    /// </summary>
    public void BuildTable()
    {
        DS = new();

        DataColumn dc;
        dc = new("TYPE", typeof(string));
        DS.Columns.Add(dc);

        dc = new("ID", typeof(int));
        DS.Columns.Add(dc);

        dc = new("NAME", typeof(string));
        DS.Columns.Add(dc);

        dc = new("GOODSGROUP", typeof(int));
        DS.Columns.Add(dc);

        dc = new("DEBIT", typeof(decimal));
        DS.Columns.Add(dc);

        dc = new("CREDIT", typeof(decimal));
        DS.Columns.Add(dc);
    }
    
    public void ReadDocumentSummary()
    {
        bool OK = false;
        DataTable GS = null;
        StartWait();
        SqlConnection C = null;
        try
        {
            BuildTable();
            C = ConnectionString.GetConnection();

            SqlCommand cm = new(DocumentUtility.DocumentSummary(), C);

            foreach (DataRow td in Params.T.Rows)
            {
                int ID = (int)td["TRANS"];

                // One command is reused for every transaction, so its parameters are cleared
                // before each new @TRANS value.
                cm.Parameters.Clear();

                cm.Parameters.AddWithValue("@TRANS", ID);

                SqlDataAdapter da = new(cm);

                DataSet rs = new();
                da.Fill(rs, "T");

                DataRowCollection R = rs.Tables["T"].Rows;

                foreach (DataRow r in R)
                {
                    string TYPE = (string)r["TYPE"];
                    int ITEM = (int)r["ID"];
                    string NAME = (string)r["NAME"];

                    DataRow dr = null;

                    // Finds an existing row for this TYPE and ID by linear search. Example: two
                    // transactions that each return type X with ID 5, with DEBIT 10 and 4 and
                    // CREDIT 0 and 1, end up as one row with DEBIT 14 and CREDIT 1. NAME and
                    // GOODSGROUP come from the first occurrence.
                    foreach (DataRow d in DS.Rows)
                    {
                        if ((string)d["TYPE"] == TYPE && (int)d["ID"] == ITEM)
                        {
                            dr = d;
                            break;
                        }
                    }
                    if (dr == null)
                    {
                        dr = DS.NewRow();
                        dr["Type"] = TYPE;
                        dr["ID"] = ITEM;
                        dr["NAME"] = NAME;
                        dr["GOODSGROUP"] = r["GOODSGROUP"];
                        dr["DEBIT"] = 0;
                        dr["CREDIT"] = 0;
                        DS.Rows.Add(dr);
                    }

                    dr["DEBIT"] = (decimal)dr["DEBIT"] + (decimal)r["DEBIT"];
                    dr["CREDIT"] = (decimal)dr["CREDIT"] + (decimal)r["CREDIT"];
                }
            }

            //get the goods groups
            cm.CommandText = "SELECT * FROM ONEX.GOODSGROUP ORDER BY NAME;";
            // The same command and connection are reused for the goods-group list, so the @TRANS
            // parameter is cleared first.
            cm.Parameters.Clear();

            SqlDataAdapter da1 = new(cm);
            DataSet rs1 = new();
            da1.Fill(rs1, "T");

            GS = rs1.Tables["T"];

            OK = true;
        }
        catch (Exception ex)
        {
            OK = false;
            ExceptionMessage.ShowError(ex, Title);
        }
        finally
        {
            // The connection is closed and the wait state ended whether or not the queries
            // succeeded.
            ConnectionString.CloseConnection(C);
            StopWait();
        }
        // The summary dialog opens only when every query succeeded; after a failure the error has
        // already been shown and only focus returns to the grid.
        if (OK)
        {
            try
            {
                new WOISummary
                {
                    WOName = { Text = WOName.Text },
                    T = DS,
                    G = GS,
                    Owner = this
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
        PushFocus();
    }
}
