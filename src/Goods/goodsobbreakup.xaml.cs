/*
 * Lists the dated opening stock entries of an item, and its batch when batch-tracked, at the
 * current location, and lets the user add, edit or delete them. StartGrid defines the grid columns
 * and binds them to ONEX.GDBAL, filtered to the item and location. New and Edit share the Params
 * object with a GoodsOB dialog, set Params.ID to choose between a new entry and the selected one,
 * and read Params.Done afterwards to decide how to refresh the grid. Delete runs
 * ONEX.DELETEGOODSOS for the ID of the selected row.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsOBBreakUp.xaml
    /// </summary>
    public partial class GoodsOBBreakUp : Window
    {
        /// <summary>
        /// Set by the caller before ShowDialog and passed unchanged to each GoodsOB dialog, which
        /// writes its Done flag.
        /// </summary>
        public GoodsOpeningBalance Params;
        public GoodsOBBreakUp()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Goods.Text = Params.Goods;
                if (Params.IsBatch)
                {
                    Batch.Text = Params.Batch;
                }
                else
                {
                    BatchCaption.Visibility = Visibility.Collapsed;
                    Batch.Visibility = Visibility.Collapsed;
                }
                StartGrid();
            }
            catch (System.Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }
            // Focus moves to the grid even when loading failed.
            PushFocus();
        }
        public void PushFocus()
        {
            GoodsOBGrid.Focus();
        }
        /// <summary>
        /// All columns are defined before the browse source is attached and Start is called; the
        /// item, batch and location filter is added after Start and before Reset.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Date";
            Col.Footer = "";
            Col.FieldName = "DATE";
            Col.FormatString = Settings.Country.DateFormat;
            GoodsOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Unit";
            Col.Footer = "";
            Col.FieldName = "UNIT";
            // Every row yields the literal 'U', so CoerceString always shows Params.Unit; the
            // Division name would appear only for another value.
            Col.Function = "'U' AS UNIT";
            Col.CoerceString = ((string s) =>
            {
                return (s == "U") ? Params.Unit : Params.Division;
            });
            Col.FillGrid = true;
            GoodsOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Quantity";
            Col.Footer = "";
            Col.FieldName = "QTY";
            // Quantities are stored in sub units and shown in main units, so 30 at conversion 12
            // displays as 2.5.
            Col.Function = "QUANTITY / " + Params.Conversion.ToString() + " AS QTY";
            Col.Width = 108;
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Value";
            Col.Footer = "";
            Col.FieldName = "AMOUNT";
            Col.Width = 108;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Sort";
            Col.Footer = "";
            // SORTCOL orders the rows, and the hidden ID key is what Edit and Delete read from the
            // current row.
            Col.FieldName = "SORTCOL";
            Col.IsSortColumn = true;
            Col.Hidden = true;
            GoodsOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsOBGrid.Columns.Add(Col);

            GoodsOBGrid.BrowseData = new SQLBrowse(GoodsOBGrid, ConnectionString.Database, "ONEX.GDBAL", null, null);

            GoodsOBGrid.Start();

            // Batch is filtered only for batch-tracked items; otherwise the condition covers every
            // batch value at the location.
            GoodsOBGrid.AddWhere("GBLO", "GOODS = " + Params.GoodsId.ToString() + (Params.IsBatch ? " AND BATCH = " + Params.BatchId.ToString() : "") + " AND LOCATION = " + Settings.Location.ToString());

            GoodsOBGrid.Reset();

        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void New_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    // ID and Done are reset before each dialog so values from an earlier edit
                    // carry nothing into the next one; an ID of 0 marks a new entry.
                    Params.ID = 0;
                    Params.Done = false;
                    // Edit needs a current row with an ID. Without one the read error is raised
                    // and no dialog opens.
                    if ((string)((Button)sender).Tag == "Edit")
                    {
                        FieldValue Fld = GoodsOBGrid.GetCurrentFieldValue("ID");
                        if (Fld.Present)
                        {
                            Params.ID = (int)Fld.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }

                    // GoodsOB preloads stored figures only when Params.ID is 0 and the OBBreakUp
                    // setting is off, so an edited entry opens without preloaded figures.
                    GoodsOB goodsOBe = new GoodsOB()
                    {
                        Params = Params,
                        Owner = this,
                    };
                    goodsOBe.ShowDialog();
                    // An edit repositions on its own ID. A new entry leaves ID at 0, so the grid
                    // is refreshed in place instead.
                    if (Params.Done)
                    {
                        if (Params.ID > 0)
                        {
                            GoodsOBGrid.RepositionNew(Params.ID.ToString());
                        }
                        else
                        {
                            GoodsOBGrid.RepositionRefresh();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the grid has no rows.
            if (WinExtension.IsValid(this) && GoodsOBGrid.HasRows())
            {
                bool Deleted = false;
                SqlConnection conn = null;
                ErrorReturnResult Result = ErrorReturnResult.NoError;

                try
                {
                    FieldValue Fld = GoodsOBGrid.GetCurrentFieldValue("ID");
                    if (Fld.Present)
                    {
                        int Id = (int)Fld.Value;

                        conn = ConnectionString.GetConnection();
                        SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETEGOODSOS @OPERATOR, @SESSION, @ID; ", conn);
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", Id);
                        cmd.ExecuteNonQuery();

                        Deleted = true;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (System.Exception ex)
                {
                    // The result ShowError returns is kept for the check below.
                    Result = ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }

                // The grid row is removed after a successful delete, and also when ShowError
                // reports GoodsOSRowDeleted.
                if (Deleted || Result == ErrorReturnResult.GoodsOSRowDeleted)
                {
                    GoodsOBGrid.RepositionDelete();
                }
            }
            PushFocus();
        }
    }
}
