/*
 * Lets the caller pick one brand or, when RetParams.Type is not "B", one sale type belonging to
 * RetParams.Document. The caller passes RetParams in with Type, Document and, optionally, a
 * current ID to position on. A confirmed choice writes ID and Name into that same object and
 * clears Cancelled before closing. Cancel closes without touching RetParams, so the caller sees
 * whatever Cancelled value it passed in. In the grid, Enter and Escape act as Select and Cancel
 * through ProcessKey.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Dorleno.Utility;
namespace Dorleno.Goods;
public partial class BrandSelection : Window
{
    private string EntityName = "";
    /// <summary>
    /// Must be set before loading: Type, Document and ID are read from it on load, and ID, Name and
    /// Cancelled are written to it by Select.
    /// </summary>
    public ReturnValue RetParams;
    public BrandSelection()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        EntityName = RetParams.Type == "B" ? "Brand" : "Document Type";
        Title = "Select " + EntityName;
        try
        {
            StartGrid();
            if (RetParams.Type != "B")
                SetFilter();
            // Only a positive ID is passed to RepositionNew to position on the caller's current
            // choice; zero or below leaves the grid where it started.
            if (RetParams.ID > 0)
                BSGrid.RepositionNew(RetParams.ID.ToString());
        }
        catch (Exception ex)
        {
            this.Invalidate();
            ExceptionMessage.ShowError(ex, Title);
        }
        PushFocus();
    }
    private void SetFilter()
    {
        string SC_Doc = "DOCUMENT  = " + RetParams.Document.ToString();
        BSGrid.AddWhere("DOC", SC_Doc);
        BSGrid.Reset();
    }
    public void StartGrid()
    {
        DGridColumn Col;
        Col = new DGridColumn(DGridColumnType.TextBox, BSGrid)
        {
            DataType = DGridDataType.String,
            Header = "Name",
            Footer = "",
            FieldName = "NAME",
            IsSortColumn = true,
            Width = 300
        };
        BSGrid.Columns.Add(Col);
        Col = new DGridColumn(DGridColumnType.TextBox, BSGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "ID",
            Footer = "",
            FieldName = "ID",
            IsPrimaryKey = true,
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        BSGrid.Columns.Add(Col);
        // Routes the grid's key presses through ProcessKey below.
        BSGrid.ProcessKey = ProcessKey;
        string SC_Table = RetParams.Type == "B" ? "ONEX.BRAND" : "ONEX.SALETYPE";
        BSGrid.BrowseData = new SQLBrowse(BSGrid, ConnectionString.Database, SC_Table, null, null);
        BSGrid.Start();
    }

    /// <summary>
    /// Returns true only for Enter and Escape, reporting those keys as handled; every other key
    /// returns false.
    /// </summary>
    public bool ProcessKey(DGrid Grid, Key Key)
    {
        bool KeyDone;

        KeyDone = false;
        switch (Key)
        {
            case Key.Enter:
                Select();
                KeyDone = true;
                break;
            case Key.Escape:
                Cancel();
                KeyDone = true;
                break;
        }

        return KeyDone;
    }

    /// <summary>
    /// Reads ID and then NAME from the current row, raising a read error if either is missing. If
    /// NAME is missing, ID has already been written but Cancelled is left unchanged and the window
    /// stays open.
    /// </summary>
    private void Select()
    {
        if (this.IsValid() && BSGrid.HasRows()){
            try {
                FieldValue Val = BSGrid.GetCurrentFieldValue("ID");
                if (Val.Present)
                    RetParams.ID = (int)Val.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                Val = BSGrid.GetCurrentFieldValue("NAME");
                if (Val.Present)
                    RetParams.Name = (string)Val.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                RetParams.Cancelled = false;
                Close();
            }
            catch (Exception ex) {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
        }
    }

    private void Cancel()
    {
        Close();
    }

    public void PushFocus()
    {
        BSGrid.Focus();
    }

    private void Close_Click(object sender, MouseButtonEventArgs e) {
        Cancel();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) { 
        Cancel();
    }

    private void Select_Click(object sender, RoutedEventArgs e) {
        Select();
        PushFocus();
    }

    /// <summary>
    /// Runs Select only when Settings.AutoSelect is on, the grid has rows and the current row's ID
    /// equals the given ID.
    /// </summary>
    public void TrySelect(int ID){
        if (Settings.AutoSelect){
            if (this.IsValid() && BSGrid.HasRows()){
                try {
                    FieldValue Val = BSGrid.GetCurrentFieldValue("ID");
                    if (Val.Present && (int)Val.Value == ID)
                        Select();
                }
                catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }
    }
}
