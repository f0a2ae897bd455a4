/*
 * Shows the serial-numbered items recorded for one goods at the operator's current location, and
 * lets the user add or remove them. The caller fills Params before showing the window;
 * Window_Loaded builds the grid and filters it by that goods and location. Add_Click opens
 * ItemSelection with a ReturnValue, and if the user picked an item it runs ONEX.SAVEITEMOS and
 * moves the grid to that item. Remove_Click runs ONEX.DELETEITEMOS for the current row's ID. Both
 * handlers touch the grid only after the stored procedure has succeeded.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Finance;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods;


public partial class ItemOB : Window
{
    /// <summary>
    /// Must be assigned before the window is shown, because Window_Loaded reads Goods and GoodsId
    /// from it and Add_Click copies GoodsId, Goods and Type into the selection dialog.
    /// </summary>
    public GoodsOpeningBalance Params;
    public bool Started;


    public ItemOB()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Goods.Text = Params.Goods;

        try
        {
            StartGrid();
            // Limits the grid to this goods at the current location, registered under the key
            // "GD". For example, GoodsId 7 and Location 3 give "GOODS  = 7 AND LOCATION = 3".
            string Where = "GOODS  = " + Params.GoodsId.ToString() + " AND LOCATION = " + Settings.Location.ToString();
            ItemGrid.AddWhere("GD", Where);
            ItemGrid.Reset();
        }
        catch (Exception Ex)
        {
            // A failed load marks the window through WinExtension.Invalidate, which is the same
            // state that Add_Click and Remove_Click test with WinExtension.IsValid before they
            // reach the database.
            WinExtension.Invalidate(this);
            ExceptionMessage.ShowError(Ex, Title);
        }
        Started = true;
        PushFocus();
    }

    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    public void PushFocus()
    {
        ItemGrid.Focus();
    }

    // item grid

    public void StartGrid()
    {
        // The hidden integer ID column is the primary key. GetCurrentFieldValue("ID") in
        // Remove_Click and RepositionNew with an ID string in Add_Click both depend on it.
        DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ItemGrid);
        Column.DataType = DGridDataType.String;
        Column.Header = "Name";
        Column.Footer = "";
        Column.FieldName = "NAME";
        Column.IsSortColumn = true;
        Column.FillGrid = true;
        ItemGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, ItemGrid);
        Column.DataType = DGridDataType.Integer;
        Column.Header = "ID";
        Column.Footer = "";
        Column.FieldName = "ID";
        Column.IsPrimaryKey = true;
        Column.Hidden = true;
        Column.HorizontalContentAlignment = HorizontalAlignment.Right;
        ItemGrid.Columns.Add(Column);

        ItemGrid.BrowseData = new SQLBrowse(ItemGrid, ConnectionString.Database, "ONEX.ITEM", null, null);
        ItemGrid.Start();
    }

    private void Add_Click(object sender, RoutedEventArgs e)
    {
        if (WinExtension.IsValid(this))
        {
            ItemSelection ItemWin = new ItemSelection();
            // This local shadows the field, so from here on this.Params is the opening-balance
            // record and Params is the dialog's result.
            ReturnValue Params = new ReturnValue();
            Params.Goods = this.Params.GoodsId;
            Params.GoodsName = this.Params.Goods;
            Params.Type = this.Params.Type;
            ItemWin.RetParams = Params;
            ItemWin.Owner = this;
            ItemWin.ShowDialog();

            // ItemSelection sets Cancelled to false only when a row is actually selected. Closing
            // the dialog any other way leaves the value ReturnValue started with.
            if (!Params.Cancelled)
            {
                bool Completed = false;
                SqlConnection Conn = null;

                try
                {
                    // CloseConnection in the finally block also runs when GetConnection throws, in
                    // which case Conn is still null.
                    Conn = ConnectionString.GetConnection();

                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.SAVEITEMOS @OPERATOR, @SESSION, @ID, @GOODS, @LOCATION; ", Conn);
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@ID", Params.ID);
                    Cmd.Parameters.AddWithValue("@GOODS", this.Params.GoodsId);
                    Cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Cmd.ExecuteNonQuery();
                    Completed = true;
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
                // The grid moves to the new item only after the save succeeded, so a failed save
                // leaves the current row where it was.
                if (Completed)
                {
                    ItemGrid.RepositionNew(Params.ID.ToString());
                }
            }
        }
        PushFocus();
    }

    private void Remove_Click(object sender, RoutedEventArgs e)
    {
        if (WinExtension.IsValid(this) && ItemGrid.HasRows())
        {
            bool Completed = false;
            SqlConnection Conn = null;

            try
            {
                // The ID comes from the hidden primary-key column of the current row. If no value
                // is present, the code throws DataReadError, which the catch below reports.
                FieldValue PK = ItemGrid.GetCurrentFieldValue("ID");
                if (PK.Present)
                {
                    int ID = (int)PK.Value;

                    Conn = ConnectionString.GetConnection();

                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.DELETEITEMOS @OPERATOR, @SESSION, @ID, @LOCATION; ", Conn);
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@ID", ID);
                    Cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Cmd.ExecuteNonQuery();
                    Completed = true;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }
            if (Completed)
            {
                // RepositionDelete is called only after DELETEITEMOS returned without an error.
                ItemGrid.RepositionDelete();
            }
        }
        PushFocus();
    }
}
