/*
 * Lets a caller pick one price calculation method from a grid over ONEX.PRICETABLE and returns its
 * ID and name in RetParams. The caller sets RetParams before showing the window, and an ID above 0
 * pre-positions the grid on that entry. Enter or the Select button copy ID and NAME into
 * RetParams, set Cancelled to false and close the window. Escape, Cancel and Close shut it without
 * touching RetParams. New_PCT_Click opens the PCT maintenance window and afterwards moves the grid
 * to any entry created there.
 */
namespace Dorleno.Goods;

using System;
using System.Windows;
using System.Windows.Input;
using Dorleno.Strings;

/// <summary>
/// Interaction logic for PCTSelection.xaml
/// </summary>
public partial class PCTSelection : Window
{
    /// <summary>
    /// Must be assigned before the window loads, because Window_Loaded reads RetParams.ID. This
    /// window only ever sets Cancelled to false, so a close without selecting leaves the caller's
    /// own value in place.
    /// </summary>
    public ReturnValue RetParams { get; set; }

    public PCTSelection()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            StartGrid();

            // Zero or a negative ID means no entry is pre-selected.
            if (RetParams.ID > 0)
            {
                PCTGrid.RepositionNew(RetParams.ID.ToString());
            }
        }
        catch (Exception Excep)
        {
            this.Invalidate();
            ExceptionMessage.ShowError(Excep, this.Title);
        }

        PushFocus();
    }

    public void StartGrid()
    {
        DGridColumn Col;

        Col = new DGridColumn(DGridColumnType.TextBox, PCTGrid);
        Col.DataType = DGridDataType.String;
        Col.Header = "Name";
        Col.Footer = "";
        Col.FieldName = "NAME";
        Col.IsSortColumn = true;
        Col.Width = 300;
        PCTGrid.Columns.Add(Col);

        Col = new DGridColumn(DGridColumnType.TextBox, PCTGrid);
        Col.DataType = DGridDataType.Integer;
        Col.Header = "ID";
        Col.Footer = "";
        Col.FieldName = "ID";
        Col.IsPrimaryKey = true;
        Col.Hidden = true;
        Col.HorizontalContentAlignment = HorizontalAlignment.Right;
        PCTGrid.Columns.Add(Col);

        // Set before Start, alongside the data source, so the grid passes its keys to ProcessKey.
        PCTGrid.ProcessKey = ProcessKey;
        PCTGrid.BrowseData = new SQLBrowse(PCTGrid, ConnectionString.Database, "ONEX.PRICETABLE");

        PCTGrid.Start();
    }

    /// <summary>
    /// Returns true only for Enter and Escape, which this window handles itself; every other key
    /// returns false.
    /// </summary>
    public bool ProcessKey(DGrid Grid, Key Key)
    {
        bool Done = false;

        switch (Key)
        {
            case Key.Enter:
                Select();
                Done = true;
                break;
            case Key.Escape:
                Cancel();
                Done = true;
                break;
        }

        return Done;
    }

    private void Select()
    {
        if (this.IsValid() && PCTGrid.HasRows())
        {
            try
            {
                FieldValue FVal = PCTGrid.GetCurrentFieldValue("ID");
                if (FVal.Present)
                {
                    RetParams.ID = (int)FVal.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                // A missing ID or NAME throws before Cancelled is cleared, so the window stays
                // open and the error is shown.
                FVal = PCTGrid.GetCurrentFieldValue("NAME");
                if (FVal.Present)
                {
                    RetParams.Name = (string)FVal.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                RetParams.Cancelled = false;
                Close();
            }
            catch (Exception Excep)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Excep, this.Title);
            }
        }
    }

    private void Cancel()
    {
        Close();
    }

    public void PushFocus()
    {
        PCTGrid.Focus();
    }

    private void Close_Click(object sender, MouseButtonEventArgs e)
    {
        Cancel();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Cancel();
    }

    private void Select_Click(object sender, RoutedEventArgs e)
    {
        Select();
        PushFocus();
    }

    private void New_PCT_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            PCT Wind = new()
            {
                Owner = this
            };
            Wind.ShowDialog();

            // LastID is 0 when nothing was created in the PCT window; the grid is then refreshed
            // instead, to pick up edits or deletions made there.
            if (Wind.LastID > 0)
            {
                PCTGrid.RepositionNew(Wind.LastID.ToString());
            }
            else
            {
                PCTGrid.RepositionRefresh();
            }
        }
        catch (Exception Excep)
        {
            ExceptionMessage.ShowError(Excep, "Error");
        }

        PushFocus();
    }
}
