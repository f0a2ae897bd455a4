/*
 * Lists an item's opening-balance break-up rows for the current location, and for its batch when
 * the item is batched, in a grid browsed from ONEX.GDBAL, and lets the user add, edit or delete
 * them. New and Edit set Params.ID and clear Params.Done, then hand Params to a GoodsOB dialog;
 * after it closes, Done and ID decide how the grid is repositioned. Delete runs ONEX.DELETEGOODSOS
 * on the current row's ID and then removes the row from the grid. Every handler ends by returning
 * focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class GoodsOBBreakUp : Window
    {
        /// <summary>
        /// Item, batch, unit and conversion data supplied by the opener; ID and Done are
        /// overwritten on each New or Edit.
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
                    Batch.Text = Params.Batch;
                else
                {
                    BatchCaption.Visibility = Visibility.Collapsed;
                    Batch.Visibility = Visibility.Collapsed;
                }
                // Columns and the row filter are built before any row is shown, so a failure here
                // leaves the window invalidated with an empty grid.
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Runs even when loading failed, so the grid always gets focus.
            PushFocus();
        }

        public void PushFocus()
        {
            GoodsOBGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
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
            // The SQL expression yields 'U' for each row, so CoerceString shows the main unit name
            // from Params.Unit.
            Col.Function = "'U' AS UNIT";
            Col.CoerceString = (g) => g == "U" ? Params.Unit : Params.Division;
            Col.FillGrid = true;
            GoodsOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Quantity";
            Col.Footer = "";
            Col.FieldName = "QTY";
            // Stored quantity is in sub units, and dividing by the conversion shows main units:
            // with conversion 12, a QUANTITY of 30 shows as 2.5.
            Col.Function = "QUANTITY / " + Params.Conversion.ToString() + " AS QTY";
            Col.Width = 108;
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            GoodsOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Value";
            Col.Footer = "";
            Col.FieldName = "AMOUNT";
            Col.Width = 108;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            GoodsOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Sort";
            Col.Footer = "";
            Col.FieldName = "SORTCOL";
            // Hidden column that sets the row order.
            Col.IsSortColumn = true;
            Col.Hidden = true;
            GoodsOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsOBGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // Hidden key read by Edit and Delete and passed to RepositionNew.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            GoodsOBGrid.Columns.Add(Col);

            GoodsOBGrid.BrowseData = new SQLBrowse(GoodsOBGrid, ConnectionString.Database, "ONEX.GDBAL", null, null);
            GoodsOBGrid.Start();

            // The batch condition is added only for batched items, so a non-batched item matches
            // on goods and location alone; Reset then reloads with this filter.
            GoodsOBGrid.AddWhere("GBLO", "GOODS = "+ Params.GoodsId + (Params.IsBatch ? " AND BATCH = " + Params.BatchId : "") + " AND LOCATION = " + Settings.Location);
            GoodsOBGrid.Reset();
        }

        void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
        private void New_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // ID 0 tells GoodsOB this is a new entry, and Done starts false so a cancelled
                    // dialog leaves the grid untouched.
                    Params.ID = 0;
                    Params.Done = false;
                    // Only the Edit button carries this tag; if the current row has no ID,
                    // DataReadError is raised before the dialog opens.
                    if ((String)((Button)sender).Tag == "Edit")
                    {
                        FieldValue Val = GoodsOBGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                            Params.ID = (Int32)Val.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    new Dorleno.Goods.GoodsOB() { Params = this.Params, Owner = this }.ShowDialog();
                    // Done is set only by a successful save in GoodsOB; a positive ID moves to
                    // that row, otherwise the grid is refreshed.
                    if (Params.Done)
                    {
                        if (Params.ID > 0)
                            GoodsOBGrid.RepositionNew(Params.ID.ToString());
                        else
                            GoodsOBGrid.RepositionRefresh();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsOBGrid.HasRows())
            {
                Boolean IsDeleted = false;
                SqlConnection Conn = null;
                // Holds the result returned by ShowError, so the code after the catch can see
                // which error was reported.
                ErrorReturnResult Err = ErrorReturnResult.NoError;
                try
                {
                    FieldValue Val = GoodsOBGrid.GetCurrentFieldValue("ID");
                    if (Val.Present)
                    {
                        Int32 ID = (Int32)Val.Value;
                        Conn = ConnectionString.GetConnection();
                        SqlCommand Cmd = new SqlCommand("EXEC ONEX.DELETEGOODSOS @OPERATOR, @SESSION, @ID; ", Conn);
                        Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Cmd.Parameters.AddWithValue("@ID", ID);
                        Cmd.ExecuteNonQuery();
                        IsDeleted = true;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception ex)
                {
                    Err = ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
                // A GoodsOSRowDeleted result is treated like a successful delete, so the grid
                // still drops the row after that error.
                if (IsDeleted || Err == ErrorReturnResult.GoodsOSRowDeleted)
                {
                    GoodsOBGrid.RepositionDelete();
                }
            }
            // Focus returns to the grid whether or not anything was deleted.
            PushFocus();
        }

    }
}
